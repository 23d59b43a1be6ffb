/*
 * Reads managed objects from the subtype shared-buffer server, optionally limited to given node
 * ids and optionally leaving out installed-software objects, and builds a ManagedObjectInstance
 * for each. Each object's nested MO.Properties vector becomes a list of ManagedObjectProperty
 * entries, and for a few object types the Size property also gets a display text from the reader.
 * Exceptions are rethrown to the caller.
 */
using NMDB;
using System;
using System.Collections.Generic;
using CALVENEX.RS.Extensions.DataExtensions;

namespace CALVENEX.RS.Extensions
{
    /// <summary>
    /// One property of a managed object: its label, text value, numeric raw value, the owning
    /// object type and an optional display text.
    /// </summary>
    class ManagedObjectProperty
    {
        private int _id;
        private string _property;
        private string _value;
        private double _rawValue;
        private string _moType;
        private int _moTypeId;
        private string _displayValue;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Property
        {
            get { return _property; }
            set { _property = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public double RawValue
        {
            get { return _rawValue; }
            set { _rawValue = value; }
        }

        public string MoType
        {
            get { return _moType; }
            set { _moType = value; }
        }

        public int MoTypeId
        {
            get { return _moTypeId; }
            set { _moTypeId = value; }
        }
        
        public string DisplayValue
        {
            get { return _displayValue; }
            set { _displayValue = value; }
        }

        /// <summary>
        /// Copies the fields of one nested property object with strict casts, so a raw value that
        /// is not a double or a missing type id throws. DisplayValue is set only when the type id
        /// is 6, 11 or 39 and the label is exactly "Size"; in every other case it stays null.
        /// </summary>
        internal static ManagedObjectProperty getManagedObjectProperty(DsDataReader reader, NMDB.AttrObject obj)
        {
            try
            {
                ManagedObjectProperty mop = new ManagedObjectProperty();
                mop.Id = (int)obj[AttrID.NM_PROP_ID];
                mop.Property = (string)obj[AttrID.MSG_PROP_PROPERTY_LABEL];
                mop.Value = (string)obj[AttrID.NM_PROP_PROPERTY_VALUE];
                mop.RawValue = (double)obj[AttrID.NM_PROP_RAW_VALUE];
                mop.MoType = (string)obj[AttrID.XML_PROP_MO_OBJECT_TYPE_LABEL];
                mop.MoTypeId = (int)obj[AttrID.NM_PROP_OBJ_TYPE];

                if (mop.MoTypeId == 6 || mop.MoTypeId == 11 || mop.MoTypeId == 39)
                {
                    if (mop.Property == "Size")
                        mop.DisplayValue = reader.getDisplayValue(mop.RawValue, mop.MoTypeId);
                }

                return mop;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
    /// <summary>
    /// A managed object with its descriptive strings, the node it belongs to and its list of
    /// properties.
    /// </summary>
    class ManagedObjectInstance
    {
        /// <summary>
        /// Created with the instance so getManagedObjectInstances can add properties without a null
        /// check; the setter can replace the list.
        /// </summary>
        List<ManagedObjectProperty> _properties = new System.Collections.Generic.List<ManagedObjectProperty>();
        private int _id;
        private string _name;
        private string _description;
        private string _title;
        private string _autoName;
        private string _speed;
        private string _connector;
        private string _duplex;
        private string _vlan;
        private string _type;
        private int _nodeId;
        private string _nodeTitle;
        private string _moGroups;


        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        
        public string AutoName
        {
            get { return _autoName; }
            set { _autoName = value; }
        }
        
        public string Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }
        
        public string Connector
        {
            get { return _connector; }
            set { _connector = value; }
        }
        
        public string Duplex
        {
            get { return _duplex; }
            set { _duplex = value; }
        }
        
        public string Vlan
        {
            get { return _vlan; }
            set { _vlan = value; }
        }
        
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
        
        public int NodeId
        {
            get { return _nodeId; }
            set { _nodeId = value; }
        }
        
        public string NodeTitle
        {
            get { return _nodeTitle; }
            set { _nodeTitle = value; }
        }

        public string MoGroups
        {
            get { return _moGroups; }
            set { _moGroups = value; }
        }

        internal List<ManagedObjectProperty> Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        /// <summary>
        /// nodeId works as a filter list: empty means no node restriction, otherwise only objects
        /// whose node id is in it. getSoftwareInstalled set to false adds a neq clause that leaves
        /// out objects of type MO_TYPE_SW_INSTALLED, and true leaves them in; when both clauses
        /// apply they are joined with AND.
        /// </summary>
        internal static List<ManagedObjectInstance> getManagedObjectInstances(DsDataReader reader, NMDB.AttrVector nodeId, bool getSoftwareInstalled)
        {
            try
            {
                List<ManagedObjectInstance> instances = new System.Collections.Generic.List<ManagedObjectInstance>();

                NMDB.SharedBuffer sb = NMDB.SharedBufferFactory.connect(reader.srv, DsDBConstants.SERVER_SUBTYPE);

                NMDB.AttrGetFilter filter = new AttrGetFilter();
                // The request mixes AttrID constants, the numeric PROP_SI_IMPORT_TITLE key and
                // literal dotted names; the reads below use the same keys, so a field added there
                // belongs in this list as well.
                filter.Props(AttrID.NM_PROP_ID,
                            AttrID.NM_PROP_NAME,
                            AttrID.NM_PROP_DESC,
                            AttrID.NM_PROP_MO_TITLE,
                            DsDBConstants.PROP_SI_IMPORT_TITLE,
                            "SI.Speed",
                            "SI.Connector",
                            "SI.Duplex",
                            "SI.Vlan",
                            AttrID.NM_PROP_OBJECT_TYPE,
                            AttrID.NM_PROP_NODE_ID,
                            "Ext.Node.title",
                            "Ext.OG.Names",
                            "MO.Properties",
                            AttrID.MSG_PROP_MO_CLASS_ID);

                AttrVector moObjects;

                NMDB.AttrCndFilter condition = new AttrCndFilter();
                // When getSoftwareInstalled is true, the condition stays without a clause and is
                // still passed to get_objects.
                if(!getSoftwareInstalled)
                    condition[AttrID.NM_PROP_OBJECT_TYPE].neq(DsDBConstants.MO_TYPE_SW_INSTALLED);

                // With node ids given, the node clause is ANDed onto whatever the software clause
                // left; for nodes 3 and 5 with software excluded, the query asks for type not
                // equal to MO_TYPE_SW_INSTALLED and node in 3, 5.
                if (nodeId.size() == 0)
                {
                    moObjects = sb.get_objects(filter, condition);
                }
                else
                {
                    AttrCndFilter nodeCondition = new AttrCndFilter();
                    nodeCondition[AttrID.NM_PROP_NODE_ID].is_in(nodeId);

                    condition = condition.AND(nodeCondition);

                    moObjects = sb.get_objects(filter, condition);
                }

                foreach (NMDB.AttrObject moObject in moObjects)
                {
                    ManagedObjectInstance instance = new ManagedObjectInstance();
                    instance.Id = (int)moObject[AttrID.NM_PROP_ID];
                    instance.Name = (string)moObject[AttrID.NM_PROP_NAME];
                    instance.Description = (string)moObject[AttrID.NM_PROP_DESC];
                    instance.Title = (string)moObject[AttrID.NM_PROP_MO_TITLE];
                    instance.AutoName = (string)moObject[DsDBConstants.PROP_SI_IMPORT_TITLE];
                    instance.Speed = (string)moObject["SI.Speed"];
                    instance.Connector = (string)moObject["SI.Connector"];
                    instance.Duplex = (string)moObject["SI.Duplex"];
                    instance.Vlan = (string)moObject["SI.Vlan"];
                    // The object type is turned into text with Convert.ToString instead of a cast,
                    // so a non-string value such as an integer type code is stored in its string
                    // form.
                    instance.Type = Convert.ToString(moObject[AttrID.NM_PROP_OBJECT_TYPE]);
                    instance.NodeId = (int)moObject[AttrID.NM_PROP_NODE_ID];
                    instance.NodeTitle = (string)moObject["Ext.Node.title"];
                    instance.MoGroups = (string)moObject["Ext.OG.Names"];
                    
                    // MO.Properties is cast to AttrVector and each entry goes through
                    // getManagedObjectProperty with the same reader, so a failure on one property
                    // aborts the whole list.
                    foreach (NMDB.AttrObject p in (NMDB.AttrVector)moObject["MO.Properties"])
                    {
                        instance.Properties.Add(ManagedObjectProperty.getManagedObjectProperty(reader, p));
                    }
                    
                    instances.Add(instance);
                }

                return instances;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
