/*
 * Loads network nodes from an NMDB server into flat Node objects, either one node by id or many
 * nodes filtered by group references. Both loaders connect to the same shared buffer, request a
 * fixed list of attributes, copy the scalar attributes straight across, and then walk the node's
 * group references. A group's GROUP_PARENT_LIST decides which category string (Department,
 * Location, FunctionGroup, CostCenter, CustomGroup or Groups) receives the path that
 * Group.GetGroupPath builds for that group. The two loaders shape their output differently:
 * getNode merges all groups into one Node, while getAllNodes emits one Node per group reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALVENEX.RS.Extensions
{
    /// <summary>
    /// Plain data holder whose instances are only built by the two static loaders below, so the
    /// meaning of the category strings depends on which loader filled them.
    /// </summary>
    class Node
    {

        private int _id;
        private string _name;
        private string _title;
        private string _description;
        private string _class;
        private DateTime _created;
        private DateTime _lastChanged;
        private DateTime _lastActive;
        private string _pollAddress;
        private string _macAddress;
        /// <summary>
        /// Category fields start null; getNode only appends to the ones a group matches, so
        /// unmatched categories stay null there, while getAllNodes always sets them.
        /// </summary>
        private string _groups;
        private string _department;
        private string _location;
        private string _functionGroup;
        private string _costCenter;
        private string _customGroup;

        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }


        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        public string Title
        {
            set { _title = value; }
            get { return _title; }
        }

        public string Description
        {
            set { _description = value; }
            get { return _description; }
        }

        public string Class
        {
            set { _class = value; }
            get { return _class; }
        }

        public DateTime Created
        {
            set { _created = value; }
            get { return _created; }
        }

        public DateTime LastChanged
        {
            set { _lastChanged = value; }
            get { return _lastChanged; }
        }

        public DateTime LastActive
        {
            set { _lastActive = value; }
            get { return _lastActive; }
        }

        public string PollAddress
        {
            set { _pollAddress = value; }
            get { return _pollAddress; }
        }

        public string MacAddress
        {
            set { _macAddress = value; }
            get { return _macAddress; }
        }

        /// <summary>
        /// In getNode this collects paths of groups that matched none of the known parent markers;
        /// in getAllNodes it holds the raw GROUP_MEMBERSHIP_LIST string instead.
        /// </summary>
        public string Groups
        {
            set { _groups = value; }
            get { return _groups; }
        }

        /// <summary>
        /// May hold several newline-terminated paths when filled by getNode, or a single path or
        /// "not assigned" when filled by getAllNodes.
        /// </summary>
        public string Department
        {
            set { _department = value; }
            get { return _department; }
        }

        public string Location
        {
            set { _location = value; }
            get { return _location; }
        }
        public string FunctionGroup
        {
            set { _functionGroup = value; }
            get { return _functionGroup; }
        }
        public string CostCenter
        {
            set { _costCenter = value; }
            get { return _costCenter; }
        }
        public string CustomGroup
        {
            set { _customGroup = value; }
            get { return _customGroup; }
        }


        /// <summary>
        /// Internal so that callers outside the assembly get nodes only through the loaders.
        /// </summary>
        internal Node()
        { }

        /// <summary>
        /// Fetches the node whose ID equals nodeid and merges every group it belongs to into one
        /// Node, appending each group path plus "\n" to the matching category.
        /// </summary>
        internal static Node getNode(NMDB.Server srv, int nodeid)
        {
            try
            {
                NMDB.SharedBuffer shbNode = NMDB.SharedBufferFactory.connect(srv, "SharedBufferServerNode");
                NMDB.AttrGetFilter attrGetNode = new NMDB.AttrGetFilter();
                // GROUP_REF is needed for the group loop below; the other requested attributes
                // feed the property copies.
                ValueType[] nodeProps = { NMDB.AttrProp.ID,
                                            NMDB.AttrProp.NAME,
                                            NMDB.AttrProp.TITLE,
                                            NMDB.AttrProp.DESCRIPTION,
                                            NMDB.AttrProp.CLASS,
                                            NMDB.AttrProp.GROUP_MEMBERSHIP,
                                            NMDB.AttrProp.IP_ADDRESS,
                                            NMDB.AttrProp.ALT_ADDRESS,
                                            NMDB.AttrProp.ADDRESS,
                                            NMDB.AttrProp.MAC_ADDRESS,
                                            NMDB.AttrProp.GROUP_MEMBERSHIP_LIST,
                                            NMDB.AttrProp.GROUP_REF,
                                            NMDB.AttrProp.CLASS_LIST,
                                            NMDB.AttrProp.GROUP_PARENT_LIST
                                        };
                attrGetNode.Props(NMDB.AttrProp.NORMAL, nodeProps);
                NMDB.AttrCndFilter attrCndNode = new NMDB.AttrCndFilter();
                // Condition limits the query to objects whose ID equals nodeid; only the first
                // returned object is used.
                attrCndNode[NMDB.AttrProp.ID].eq(nodeid);
                NMDB.AttrVector v_Node = shbNode.get_objects(attrGetNode, attrCndNode);


                NMDB.AttrObject aoNode = (NMDB.AttrObject)v_Node[0];
                Node node = new Node();
                node.Id = (int)aoNode[NMDB.AttrProp.ID];
                node.Name = (string)aoNode[NMDB.AttrProp.NAME];
                node.Title = (string)aoNode[NMDB.AttrProp.TITLE];
                node.Description = (string)aoNode[NMDB.AttrProp.DESCRIPTION];
                node.Class = (string)aoNode[NMDB.AttrProp.CLASS];
                node.PollAddress = (string)aoNode[NMDB.AttrProp.ADDRESS];
                node.MacAddress = (string)aoNode[NMDB.AttrProp.MAC_ADDRESS];
                // Each element of GROUP_REF is an attribute object carrying its own GROUP_REF id
                // and GROUP_PARENT_LIST, which drive the category choice.
                foreach (NMDB.AttrObject o in (NMDB.AttrVector)aoNode[NMDB.AttrProp.GROUP_REF])
                {
                    var parentList = (NMDB.AttrVector)o[NMDB.AttrProp.GROUP_PARENT_LIST];

                    // The checks form an else-if chain tested in the order -10, -9, -3, -2, -1, so
                    // a group whose parent list holds several of these values lands only in the
                    // first matching category; reordering changes where such groups go.
                    if (parentList.Contains(-10))
                    {
                        // Appending with += works on the initially null string because C# treats
                        // null as empty in concatenation; a node in two such groups ends up with
                        // "pathA\npathB\n".
                        node.Department += Group.GetGroupPath(srv, (int)o[NMDB.AttrProp.GROUP_REF]) + "\n";

                    }
                    else if (parentList.Contains(-9))
                    {
                        node.Location += Group.GetGroupPath(srv, (int)o[NMDB.AttrProp.GROUP_REF]) + "\n";
                    }
                    else if (parentList.Contains(-3))
                    {
                        node.FunctionGroup += Group.GetGroupPath(srv, (int)o[NMDB.AttrProp.GROUP_REF]) + "\n";

                    }
                    else if (parentList.Contains(-2))
                    {
                        node.CostCenter += Group.GetGroupPath(srv, (int)o[NMDB.AttrProp.GROUP_REF]) + "\n";
                    }
                    else if (parentList.Contains(-1))
                    {
                        node.CustomGroup += Group.GetGroupPath(srv, (int)o[NMDB.AttrProp.GROUP_REF]) + "\n";
                    }
                    else
                    {
                        // Groups matching none of the five values fall through to the general
                        // Groups string.
                        node.Groups += Group.GetGroupPath(srv, (int)o[NMDB.AttrProp.GROUP_REF]) + "\n";
                    }


                };

                return node;
            }
            catch (Exception e)
            {
                throw (e);
            }


        }

        /// <summary>
        /// Returns nodes as a list of per-group rows, optionally restricted by up to three group
        /// ids; a zero argument means that category is not used as a filter.
        /// </summary>
        internal static List<Node> getAllNodes(NMDB.Server srv, int locationref, int costcenterref, int departmentref)
        {
            try
            {
                NMDB.AttrVector filterProp = new NMDB.AttrVector();
                // Example: locationref 5, costcenterref 0, departmentref 7 gives filterProp [5,
                // 7], which is then passed to the GROUP_REF_LIST condition.
                if (locationref != 0)
                    filterProp.Add(locationref);
                if (costcenterref != 0)
                    filterProp.Add(costcenterref);
                if (departmentref != 0)
                    filterProp.Add(departmentref);

                List<Node> nodeList = new List<Node>();
                NMDB.SharedBuffer shbNode = NMDB.SharedBufferFactory.connect(srv, "SharedBufferServerNode");
                NMDB.AttrGetFilter attrGetNode = new NMDB.AttrGetFilter();
                // Unlike getNode this also requests GROUP_REF_LIST, the attribute the filter
                // condition is built on.
                ValueType[] nodeProps = { NMDB.AttrProp.ID,
                                            NMDB.AttrProp.NAME,
                                            NMDB.AttrProp.TITLE,
                                            NMDB.AttrProp.DESCRIPTION,
                                            NMDB.AttrProp.CLASS,
                                            NMDB.AttrProp.GROUP_MEMBERSHIP,
                                            NMDB.AttrProp.IP_ADDRESS,
                                            NMDB.AttrProp.ALT_ADDRESS,
                                            NMDB.AttrProp.ADDRESS,
                                            NMDB.AttrProp.MAC_ADDRESS,
                                            NMDB.AttrProp.GROUP_MEMBERSHIP_LIST,
                                            NMDB.AttrProp.GROUP_REF,
                                            NMDB.AttrProp.CLASS_LIST,
                                            NMDB.AttrProp.GROUP_PARENT_LIST,
                                            NMDB.AttrProp.GROUP_REF_LIST
                                        };
                attrGetNode.Props(NMDB.AttrProp.NORMAL, nodeProps);

                NMDB.AttrVector v_Node;
                // With all three refs zero the query runs without a condition and returns every
                // object in the buffer.
                if (filterProp.size() == 0)
                {
                    v_Node = shbNode.get_objects(attrGetNode);
                }
                else
                {

                    NMDB.AttrCndFilter attrCndNode = new NMDB.AttrCndFilter();
                    // The empty object array is passed as the second argument of contains
                    // alongside the collected ids.
                    attrCndNode[NMDB.AttrProp.GROUP_REF_LIST].contains(filterProp, new object[0]);
                    v_Node = shbNode.get_objects(attrGetNode, attrCndNode);
                }

                foreach (NMDB.AttrObject aoNode in v_Node)
                {
                    // One Node is built per group reference, so a device in N groups yields N list
                    // entries with the same Id; each entry carries at most one resolved category
                    // and "not assigned" for the rest. A device in no group gets one entry with
                    // every category "not assigned".
                    NMDB.AttrVector grpRefs = (NMDB.AttrVector)aoNode[NMDB.AttrProp.GROUP_REF];
                    if (grpRefs.size() == 0)
                    {
                        // The placeholder group has an empty parent list, so every category check
                        // below fails and GetGroupPath is never called with its missing GROUP_REF.
                        NMDB.AttrObject noGroup = new NMDB.AttrObject();
                        noGroup[NMDB.AttrProp.GROUP_PARENT_LIST] = new NMDB.AttrVector();
                        grpRefs = new NMDB.AttrVector();
                        grpRefs.Add(noGroup);
                    }
                    foreach (NMDB.AttrObject grpo in grpRefs)
                    {
                        Node node = new Node();
                        // Node-level attributes are copied again for every group row, so rows for
                        // the same device differ only in their category fields.
                        node.Id = (int)aoNode[NMDB.AttrProp.ID];                        
                        node.Name = (string)aoNode[NMDB.AttrProp.NAME];
                        node.Title = (string)aoNode[NMDB.AttrProp.TITLE];
                        node.Description = (string)aoNode[NMDB.AttrProp.DESCRIPTION];
                        node.Class = (string)aoNode[NMDB.AttrProp.CLASS];
                        node.PollAddress = (string)aoNode[NMDB.AttrProp.ADDRESS];
                        node.MacAddress = (string)aoNode[NMDB.AttrProp.MAC_ADDRESS];
                        // Groups is taken directly from the node's membership list rather than
                        // built from paths, so it is identical across a device's rows.
                        node.Groups = (string)aoNode[NMDB.AttrProp.GROUP_MEMBERSHIP_LIST];
                        var parentList = (NMDB.AttrVector)grpo[NMDB.AttrProp.GROUP_PARENT_LIST];
                  
                        //nodes.Department
                        if (parentList.Contains(-10))
                        {
                            // Unlike getNode, each category is tested independently here rather
                            // than in an else-if chain, and each matched category receives one
                            // path without a trailing newline.
                            node.Department = Group.GetGroupPath(srv, (int)grpo[NMDB.AttrProp.GROUP_REF]);
                        }
                        else {
                            // Unmatched categories get the literal "not assigned" rather than
                            // null, so callers of this loader can rely on a non-null value for
                            // every category field except Groups.
                            node.Department = "not assigned";
                        }

                        //nodes.Location
                        if (parentList.Contains(-9))                           
                        {
                            node.Location = Group.GetGroupPath(srv, (int)grpo[NMDB.AttrProp.GROUP_REF]);                           
                        }
                      else
                        {
                            node.Location = "not assigned";
                        }

                        //nodes.FunctionGroup
                        if (parentList.Contains(-3))
                            node.FunctionGroup += Group.GetGroupPath(srv, (int)grpo[NMDB.AttrProp.GROUP_REF]);
                        else
                            node.FunctionGroup = "not assigned" ;

                        //nodes.CostCenter
                        if (parentList.Contains(-2))
                            node.CostCenter = Group.GetGroupPath(srv, (int)grpo[NMDB.AttrProp.GROUP_REF]);
                        else
                            node.CostCenter = "not assigned";

                        //nodes.CustomGroup
                        if (parentList.Contains(-1))
                            node.CustomGroup = Group.GetGroupPath(srv, (int)grpo[NMDB.AttrProp.GROUP_REF]);
                        else
                            node.CustomGroup = "not assigned";

                        // One row is added per group reference, including the placeholder, so a
                        // device contributes at least one row.
                        nodeList.Add(node);
                    }

                };

                // Rows appear in the order the buffer returned the nodes and, within a node, the
                // order of its GROUP_REF entries.
                return nodeList;
            }
            catch (Exception e)
            {
                throw (e);
            }
        }
    }
}
