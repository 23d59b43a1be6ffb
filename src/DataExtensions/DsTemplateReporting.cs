/*
 * Loads node, managed-object and poll templates from shared-buffer servers into plain objects for
 * reporting. A node template gathers the ids in its child arrays and calls the MO template loader
 * with them; the MO loader in the same way calls the poll template loader. The poll template
 * loader attaches threshold sets whose items are sorted by index. Group and class references are
 * resolved through NMGroup and NMClass lookups. Each loader takes an optional id vector: null
 * loads every template, a vector restricts the query to those ids. Errors are logged and rethrown
 * at each loader, so a failure deep in the chain is logged once for every level it passes through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    /// <summary>
    /// Report model for one node template together with its resolved MO templates, node groups and
    /// classes.
    /// </summary>
    class NodeTemplate
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private String _name;

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private String _description;

        public String Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private String _status;

        public String Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private List<MOTemplate> _moTemplates = new List<MOTemplate>();

        public List<MOTemplate> MoTemplates
        {
            get { return _moTemplates; }
            set { _moTemplates = value; }
        }

        private List<NMGroup> _nodeGroups = new List<NMGroup>();

        public List<NMGroup> NodeGroups
        {
            get { return _nodeGroups; }
            set { _nodeGroups = value; }
        }

        private List<NMClass> _nmClasses = new List<NMClass>();

        public List<NMClass> NmClasses
        {
            get { return _nmClasses; }
            set { _nmClasses = value; }
        }

        /// <summary>
        /// Passing null loads every node template with no id condition.
        /// </summary>
        internal static List<NodeTemplate> getNodeTemplates(DsDataReader dataReader)
        {
            return getNodeTemplates(dataReader, null);
        }

        internal static List<NodeTemplate> getNodeTemplates(DsDataReader dataReader, AttrVector ids)
        {
            try
            {
                List<NodeTemplate> nodeTemplates = new List<NodeTemplate>();
                SharedBuffer sb = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerNodeTemplate");

                var filter = new AttrGetFilter();
                // NmClassAttr.ID is requested alongside the template properties; it is the key
                // read from each element of the class array further down.
                filter.Props(1, ObjTemplateAttr.NAME, ObjTemplateAttr.DESC, ObjTemplateAttr.TEMPLATE_ENABLED,
                            ObjTemplateAttr.OBJ_TEMPLATE_ARR, ObjTemplateAttr.POLL_CONF_TEMPLATE_ARR, ObjTemplateAttr.NODE_GROUP_ARR,
                            ObjTemplateAttr.NMCLASS_ARR, NmClassAttr.ID);
                AttrVector aVector;

                // A non-null vector becomes an equality condition on the template id. Null takes
                // the unfiltered branch, so null and an explicit id list are the only two modes.
                if (ids != null)
                {
                    var cond = new AttrCndFilter();
                    cond[ObjTemplateAttr.ID].eq(ids);
                    aVector = sb.get_objects(0, filter, cond);
                }
                else
                {
                    aVector = sb.get_objects(0, filter);
                }

                foreach (AttrObject attribute in aVector)
                {
                    var nodeTemplate = new NodeTemplate();

                    var nodeGroup = new AttrVector();
                    // The group array is cast to AttrVector and the id of each element is
                    // collected. The groups are then resolved in one lookup per template instead
                    // of one per group.
                    foreach (AttrObject a in (AttrVector)attribute[ObjTemplateAttr.NODE_GROUP_ARR])
                    {
                        nodeGroup.Add((int)a[NodeGroupAttr.ID]);
                    }
                    nodeTemplate.NodeGroups = NMGroup.getNMGroupsbyId(dataReader, nodeGroup);

                    var nmClass = new AttrVector();
                    foreach (AttrObject a in (AttrVector)attribute[ObjTemplateAttr.NMCLASS_ARR])
                    {
                        nmClass.Add((int)a[NmClassAttr.ID]);
                    }

                    nodeTemplate.NmClasses = NMClass.getNMClassbyId(dataReader, nmClass);

                    nodeTemplate.Id = (int)attribute[ObjTemplateAttr.ID];
                    nodeTemplate.Name = (string)attribute[ObjTemplateAttr.NAME];
                    nodeTemplate.Description = (string)attribute[ObjTemplateAttr.DESC];
                    // The enabled flag is turned into 0 or 1, cast to Status and rendered as that
                    // member's name; for example true becomes 1 and then the name of the Status
                    // member with value 1.
                    nodeTemplate.Status = Convert.ToString((Status)Convert.ToInt32((bool)attribute[ObjTemplateAttr.TEMPLATE_ENABLED]));

                    var motId = new AttrVector();
                    foreach (AttrObject a in (AttrVector)(attribute[ObjTemplateAttr.OBJ_TEMPLATE_ARR]))
                    {
                        // Collects each child element's value under key 8598 as an id.
                        // getMOTemplates then runs its own query, which in turn queries poll
                        // templates, so every node template triggers a whole chain of nested
                        // lookups.
                        motId.Add((int)a[8598]);
                    }
                    nodeTemplate.MoTemplates = MOTemplate.getMOTemplates(dataReader, motId);

                    nodeTemplates.Add(nodeTemplate);
                }

                return nodeTemplates;
            }
            catch (Exception e)
            {
                // Logs with "getNodeTemplates" as the source and rethrows, so callers still
                // receive the exception.
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, "getNodeTemplates"); throw e;
            }
        }
    }

    /// <summary>
    /// Report model for one managed-object template with its poll templates, groups, classes and
    /// type name.
    /// </summary>
    class MOTemplate
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private String _name;

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private String _description;

        public String Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private String _status;

        public String Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private String _moType;

        public String MoType
        {
            get { return _moType; }
            set { _moType = value; }
        }

        private List<PollTemplate> _pollTemplates = new List<PollTemplate>();

        public List<PollTemplate> PollTemplates
        {
            get { return _pollTemplates; }
            set { _pollTemplates = value; }
        }

        private List<NMGroup> _moGroups = new List<NMGroup>();

        internal List<NMGroup> MoGroups
        {
            get { return _moGroups; }
            set { _moGroups = value; }
        }

        private List<NMClass> _nmClasses = new List<NMClass>();

        internal List<NMClass> NmClasses
        {
            get { return _nmClasses; }
            set { _nmClasses = value; }
        }

        internal static List<MOTemplate> getMOTemplates(DsDataReader dataReader)
        {
            return getMOTemplates(dataReader, null);
        }

        /// <summary>
        /// Mirrors the node template loader against the MO template buffer: optional id filter,
        /// group and class resolution, then nested poll templates.
        /// </summary>
        internal static List<MOTemplate> getMOTemplates(DsDataReader dataReader, NMDB.AttrVector ids)
        {
            try
            {
                List<MOTemplate> moTemplates = new List<MOTemplate>();
                SharedBuffer sb = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerMOTemplate");

                var filter = new AttrGetFilter();
                filter.Props(1, MoTemplateAttr.NAME, MoTemplateAttr.DESC, MoTemplateAttr.TEMPLATE_ENABLED,
                            MoTemplateAttr.MO_TYPE, MoTemplateAttr.POLL_CONF_TEMPLATE_ARR,
                            MoTemplateAttr.NMCLASS_ARR, MoTemplateAttr.MO_GROUP_ARR, NmClassAttr.ID);

                AttrVector aVector;
                if (ids != null)
                {
                    var cond = new AttrCndFilter();
                    cond[MoTemplateAttr.ID].eq(ids);
                    aVector = sb.get_objects(0, filter, cond);
                }
                else
                {
                    aVector = sb.get_objects(0, filter);
                }

                foreach (AttrObject attribute in aVector)
                {
                    var moTemplate = new MOTemplate();

                    // Group ids here are read with MoGroupAttr.ID, unlike the NodeGroupAttr.ID key
                    // used for node templates.
                    var moGroup = new AttrVector();
                    foreach (AttrObject a in (AttrVector)attribute[MoTemplateAttr.MO_GROUP_ARR])
                    {
                        moGroup.Add((int)a[MoGroupAttr.ID]);
                    }
                    moTemplate.MoGroups = NMGroup.getNMGroupsbyId(dataReader, moGroup);

                    var nmClass = new AttrVector();
                    foreach (AttrObject a in (AttrVector)attribute[MoTemplateAttr.NMCLASS_ARR])
                    {
                        nmClass.Add((int)a[NmClassAttr.ID]);
                    }

                    moTemplate.NmClasses = NMClass.getNMClassbyId(dataReader, nmClass);

                    moTemplate.Id = (int)attribute[MoTemplateAttr.ID];
                    moTemplate.Name = (string)attribute[MoTemplateAttr.NAME];
                    moTemplate.Description = (string)attribute[MoTemplateAttr.DESC];
                    moTemplate.Status = Convert.ToString((Status)Convert.ToInt32((bool)attribute[MoTemplateAttr.TEMPLATE_ENABLED]));
                    // The type name comes from a separate managed-object query made once for every
                    // MO template.
                    moTemplate.MoType = getMOTypeName(dataReader, (int)attribute[MoTemplateAttr.MO_TYPE]);

                    var pollId = new AttrVector();
                    foreach (AttrObject a in (AttrVector)(attribute[MoTemplateAttr.POLL_CONF_TEMPLATE_ARR]))
                    {
                        // Uses the same 8598 key as the node loader to collect child ids, which
                        // are passed to getPollTemplates as its id filter.
                        pollId.Add((int)a[8598]);
                    }
                    moTemplate.PollTemplates = PollTemplate.getPollTemplates(dataReader, pollId);

                    moTemplates.Add(moTemplate);
                }

                return moTemplates;
            }
            catch (Exception e)
            {
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, "getMOTemplates"); throw e;
            }
        }

        /// <summary>
        /// Queries managed objects whose TYPE equals id and returns their TYPE_NAME. It returns an
        /// empty string when nothing matches.
        /// </summary>
        internal static string getMOTypeName(DsDataReader dataReader, int id)
        {
            string moType = string.Empty;
            var sb = SBClManagedObject.connect(dataReader.srv);
            var filter = new AttrGetFilter();
            filter.Props(ManagedObjectAttr.TYPE_NAME);
            var condition = new AttrCndFilter();
            condition[ManagedObjectAttr.TYPE].eq(id);

            AttrVector attributes = sb.get_objects(filter, condition);
            // When several objects match, each iteration overwrites moType, so the name of the
            // last returned object wins.
            foreach (AttrObject attribute in attributes)
            {
                moType = (string)attribute[ManagedObjectAttr.TYPE_NAME];
            }

            return moType;
        }
    }

    /// <summary>
    /// Report model for one poll configuration and the threshold sets attached to it.
    /// </summary>
    class PollTemplate
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private String _caption;

        public String Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        private String _comment;

        public String Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        private String _alias;

        public String Alias
        {
            get { return _alias; }
            set { _alias = value; }
        }

        private String _pollingType;

        public String PollingType
        {
            get { return _pollingType; }
            set { _pollingType = value; }
        }

        private String _status;

        public String Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private List<ThresholdSet> _thresholdSets = new List<ThresholdSet>();

        public List<ThresholdSet> ThresholdSets
        {
            get { return _thresholdSets; }
            set { _thresholdSets = value; }
        }

        internal static List<PollTemplate> getPollTemplates(DsDataReader dataReader)
        {
            return getPollTemplates(dataReader, null);
        }

        /// <summary>
        /// Unlike the other loaders, this queries the server directly by object type rather than
        /// through a named shared buffer, and only includes the CONFIGURATION and TEMPLATE poll
        /// types.
        /// </summary>
        internal static List<PollTemplate> getPollTemplates(DsDataReader dataReader, AttrVector ids)
        {
            try
            {
                List<PollTemplate> pollTemplates = new List<PollTemplate>();
                AttrGetFilter filter = new AttrGetFilter();
                filter.ObjectType = SBType.POLLCONF;
                AttrCndFilter cond = new AttrCndFilter();
                AttrVector pollType = new AttrVector();
                pollType.Add(PollType.CONFIGURATION);
                pollType.Add(PollType.TEMPLATE);
                // An equality condition given a vector of two types selects configurations whose
                // poll type matches either entry.
                cond[PollConfAttr.POLL_TYPE].eq(pollType);
                if (ids != null)
                {
                    var cond1 = new AttrCndFilter();
                    cond1[ObjMemberAttr.ID].eq(ids);
                    // AND returns the combined condition, which must be assigned back; otherwise
                    // the id restriction would be lost.
                    cond = cond.AND(cond1);
                }
                var aVector = dataReader.srv.get(filter, cond);
                foreach (AttrObject a in aVector)
                {
                    // Caption, comment and alias fall back to "" when the stored value is DBNull.
                    // The status name is lower-cased, but the polling type name keeps its enum
                    // casing.
                    PollTemplate pollTemplate = new PollTemplate()
                    {
                        Id = (int)a[ObjMemberAttr.ID],
                        Caption = Convert.IsDBNull(a[PollConfAttr.CAPTION]) == true ? "" : (string)a[PollConfAttr.CAPTION],
                        Comment = Convert.IsDBNull(a[PollConfAttr.COMMENT]) == true ? "" : (string)a[PollConfAttr.COMMENT],
                        Alias = Convert.IsDBNull(a[PollConfAttr.ALIAS]) == true ? "" : (string)a[PollConfAttr.ALIAS],
                        PollingType = Convert.ToString((PollType)(int)a[PollConfAttr.POLL_TYPE]),
                        Status = Convert.ToString((PollStatus)(int)a[PollConfAttr.STATUS]).ToLower()
                    };
                    
                    AttrVector thresId = new AttrVector();

                    // filter and cond are reassigned for the threshold queries; the outer query
                    // has already run, so this only affects the lookups for the current
                    // configuration.
                    filter = new AttrGetFilter();
                    filter.ObjectType = SBType.THRESHOLD_INST;
                    filter.Props(ThresholdAttr.THRESHOLD);
                    cond = new AttrCndFilter();
                    // Finds the threshold instances bound to this configuration's id and collects
                    // the threshold each one references.
                    cond[ThresholdAttr.CONFIG_ID].eq((int)a[ObjMemberAttr.ID]);
                    var attributes = dataReader.srv.get(filter, cond);
                    if (attributes.size() > 0)
                    {
                        foreach (AttrObject attr in attributes)
                        {
                            thresId.Add((int)attr[ThresholdAttr.THRESHOLD]);
                        }
                    }

                    // A new connection to the threshold buffer is opened for every poll
                    // configuration in the loop.
                    SharedBuffer sb = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerThreshold");

                    filter = new AttrGetFilter();
                    // The item-level keys are requested together with the set keys so the nested
                    // item array comes back with trigger, reset, severity and index values filled
                    // in.
                    filter.Props(1, ThresholdAttr.NAME, ThresholdAttr.THRESHOLD_ITEM_ARR, ThresholdItemAttr.TRIGGER_VALUE,
                                ThresholdItemAttr.RESET_VALUE, ThresholdItemAttr.THRESHOLD, ThresholdItemAttr.SEVERITY, 
                                ThresholdItemAttr.INDEX);
                    cond = new AttrCndFilter();
                    cond[ObjMemberAttr.ID].eq(thresId);
                   
                    AttrVector thresAttr = sb.get_objects(0, filter, cond);

                    foreach (AttrObject attr in thresAttr)
                    {
                        ThresholdSet thresholdSet = new ThresholdSet()
                        {
                            Id = (int)attr[ObjMemberAttr.ID],
                            Caption = (string)attr[ThresholdAttr.NAME]
                        };

                        // Each set's items arrive as a nested vector and are converted one by one
                        // below.
                        AttrVector thresholdAttr = (AttrVector)attr[ThresholdAttr.THRESHOLD_ITEM_ARR];

                        foreach (AttrObject threshold in thresholdAttr)
                        {
                            // Trigger and reset values are cast to double and severity is mapped
                            // to a colour name through getSeverityColor.
                            ThresholdSetItem thresholdSetItem = new ThresholdSetItem()
                            {
                                Id = (int)threshold[ObjMemberAttr.ID],
                                TriggerValue = (double)threshold[ThresholdItemAttr.TRIGGER_VALUE],
                                ResetValue = (double)threshold[ThresholdItemAttr.RESET_VALUE],
                                Threshold = (string)threshold[ThresholdItemAttr.THRESHOLD],
                                Color = ThresholdSetItem.getSeverityColor((int)threshold[ThresholdItemAttr.SEVERITY]),
                                Index = (int)threshold[ThresholdItemAttr.INDEX]
                            };
                            
                            thresholdSet.Items.Add(thresholdSetItem);
                        }

                        // Sorts items ascending by Index, so stored indexes 3, 1, 2 come out as 1,
                        // 2, 3. List.Sort is not stable, so items with equal indexes may appear in
                        // any order.
                        thresholdSet.Items.Sort((item1, item2) => item1.Index.CompareTo(item2.Index));

                        pollTemplate.ThresholdSets.Add(thresholdSet);
                    }
                    pollTemplates.Add(pollTemplate);
                }

                return pollTemplates;
            }
            catch (Exception e)
            {
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, "getPollTemplates"); throw e;
            }
        }
    }

    /// <summary>
    /// One threshold item of a set, holding its trigger and reset values, label, display colour and
    /// sort index.
    /// </summary>
    class ThresholdSetItem
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private double _triggerValue;

        public double TriggerValue
        {
            get { return _triggerValue; }
            set { _triggerValue = value; }
        }

        private double _resetValue;

        public double ResetValue
        {
            get { return _resetValue; }
            set { _resetValue = value; }
        }

        private String _threshold;

        public String Threshold
        {
            get { return _threshold; }
            set { _threshold = value; }
        }

        private String _color;

        public String Color
        {
            get { return _color; }
            set { _color = value; }
        }

        private int _index;

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Maps a severity value to a colour name used for display. For example, a value that casts
        /// to CRITICAL yields "red"; any value that is not one of the listed members falls back to
        /// "gray".
        /// </summary>
        internal static string getSeverityColor(int severity)
        {
            string color = "gray";

            switch ((NMDB.SEVERITY)severity)
            {
                case NMDB.SEVERITY.CRITICAL:
                    color = "red";
                    break;
                case NMDB.SEVERITY.MAJOR:
                    color = "yellow";
                    break;
                case NMDB.SEVERITY.MINOR:
                    color = "magenta";
                    break;
                case NMDB.SEVERITY.INFORMATIONAL:
                    color = "blue";
                    break;
                case NMDB.SEVERITY.FATAL:
                    color = "cyan";
                    break;
                case NMDB.SEVERITY.NORMAL:
                    color = "green";
                    break;
                case NMDB.SEVERITY.UNKNOWN:
                    color = "gray";
                    break;
                default:
                    color = "gray";
                    break;
            }

            return color;
        }
    }
}
