/*
 * Builds report tables about event filtering and correlation from the object server reached
 * through a shared DsDataReader, and puts them into that reader's dataset. Each public method
 * replaces reader.m_datatable with a newly defined table and fills rows through reader.m_dataRow.
 * It then adds the table to reader.m_dataset and points reader.m_ie at its rows, so callers read
 * results from the reader, not from return values. The filter and correlation reports first
 * resolve the current user, with -1 mapped to the superuser account, and then the filter id linked
 * to that user through event maps, which selects the server objects to report. Correlation rows
 * come one per filter action, and fillEventActionDetails turns each action type's attributes into
 * readable text using small id-to-string helpers and two server lookups. All methods write the
 * reader's m_datatable and m_dataRow, so two of them running at once on one reader would overwrite
 * each other's table and row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    /// <summary>
    /// Keeps no state of its own besides the reader. Every table, row and enumerator it produces is
    /// stored on the reader passed to the constructor.
    /// </summary>
    class DsEventReporting
    {
        // object types
        private const int OBJTYPE_USER = 9472;
        private const int OBJTYPE_EV_FUNCS = 9728;
        private const int OBJTYPE_EV_MAP = 20480;
        private const int OBJTYPE_EV_FLTR = 20496;
        private const int OBJTYPE_MO_TYPE = 24704;
        private const int OBJTYPE_TOPSCAN = 28736;

        // general attributes
        private const int ATTR_ID = 1;
        private const int ATTR_NAME = 16;
        private const int ATTR_DISPLAY_NAME = 17;
        private const int ATTR_LENGTH = 256;
        private const int ATTR_TYPE = 262;
        private const int ATTR_COMMENT = 1280;
        private const int ATTR_VALUE = 1312;
        private const int ATTR_DISABLED = 1372;
        private const int ATTR_USE_ACTION_ID = 1554;
        private const int ATTR_ACTION = 1598;
        private const int ATTR_ACTIVE = 1625;
        private const int ATTR_USER_ID = 9484;
        private const int ATTR_EV_FUNCS_ID = 9728;
        private const int ATTR_VERSION = 36906;

        // event map / filter server attributes
        private const int ATTR_EVMAP_FUNCSV = 1041;
        private const int ATTR_EVMAP_FILTERV = 1042;
        private const int ATTR_EVFLTR_GROUP_ID = 1574;
        private const int ATTR_EVFLSERV_THRESHOLD = 1564;
        private const int ATTR_EVFLSERV_INITACT = 20521;

        // event filter attributes
        private const int ATTR_EVFILTER_FILTER_ID = 25856;
        private const int ATTR_EVFILTER_MSG_MATCH = 25857;
        private const int ATTR_EVFILTER_GROUP_MATCH = 25858;
        private const int ATTR_EVFILTER_NAME_MATCH = 25876;
        private const int ATTR_EVFILTER_INSTANCE_MATCH = 25907;

        // event action attributes
        private const int ATTR_EVACTION_ACTION_ID = 25860;
        private const int ATTR_EVACTION_SET_PRIORITY = 36897;
        private const int ATTR_EVACTION_SET_STATUS = 1541;
        private const int ATTR_EVACTION_BLOCK_TIME = 25861;
        private const int ATTR_EVACTION_EXEC_TYPE = 25862;
        private const int ATTR_EVACTION_USE_FILE_NODE = 25863;
        private const int ATTR_EVACTION_EXEC_ARG = 1434;
        private const int ATTR_EVACTION_EXEC_FILE = 1623;
        private const int ATTR_EVACTION_USE_EXEC_USER = 8551;
        private const int ATTR_EVACTION_EXEC_USER = 37148;
        private const int ATTR_EVACTION_EXEC_DOMAIN = 37147;
        private const int ATTR_EVACTION_FILE_NODE = 36886;
        private const int ATTR_EVACTION_FILTER_IDV = 25864;
        private const int ATTR_EVACTION_CLR_DUP = 25865;
        private const int ATTR_EVACTION_EVLOG_MSG = 36890;
        private const int ATTR_EVACTION_TRP_DESTINATION = 36902;
        private const int ATTR_EVACTION_TRP_COMMUNITY = 28785;
        private const int ATTR_EVACTION_TRP_MESSAGE = 36891;
        private const int ATTR_EVACTION_ALARM_MSG = 1556;
        private const int ATTR_EVACTION_ALARM_TYPE = 37214;
        private const int ATTR_EVACTION_USE_SPEC_SOUND = 25900;
        private const int ATTR_EVACTION_SOUND_FILE = 25901;
        private const int ATTR_EVACTION_SVC_NAME = 1370;
        private const int ATTR_EVACTION_SVC_NUM = 1418;
        private const int ATTR_EVACTION_SVC_MSG = 36892;
        private const int ATTR_EVACTION_MAIL_TO = 25874;
        private const int ATTR_EVACTION_MAIL_SUB = 36904;
        private const int ATTR_EVACTION_MAIL_MSG = 36893;
        private const int ATTR_EVACTION_MAIL_FROM_USER = 25872;
        private const int ATTR_EVACTION_MAIL_FROM_DOMAIN = 25873;
        private const int ATTR_EVACTION_MAIL_PRI = 36898;
        private const int ATTR_EVACTION_CHARSET = 1717;
        private const int ATTR_EVACTION_MAIL_SERVER = 25870;
        private const int ATTR_EVACTION_MAIL_PORT = 1582;
        private const int ATTR_EVACTION_MAIL_LOGIN = 25871;
        private const int ATTR_EVACTION_REMED_USER = 37130;
        private const int ATTR_EVACTION_REPVAL_V = 25880;
        private const int ATTR_EVACTION_REPVAL_ISINDEX = 25868;
        private const int ATTR_EVACTION_REPDB_CONNECTSTRING = 25866;
        private const int ATTR_EVACTION_REPDB_TAB_NAME = 1369;
        private const int ATTR_EVACTION_TOGGLE_FILTER_ID = 25877;
        private const int ATTR_EVACTION_VIT_PROJECT_ID = 1602;
        private const int ATTR_EVACTION_VIT_CATEGORY_ID = 1600;
        private const int ATTR_EVACTION_VIT_NODE_ID = 10057;
        private const int ATTR_EVACTION_VIT_SC_ID = 1813;
        private const int ATTR_EVACTION_VIT_NODE_NAME = 1536;
        private const int ATTR_EVACTION_VIT_DEF_OS = 1603;
        private const int ATTR_EVACTION_VIT_DEF_PRODUCT = 1604;
        private const int ATTR_EVACTION_VIT_DEF_KEYWORD1 = 1606;
        private const int ATTR_EVACTION_VIT_DEF_KEYWORD2 = 1607;
        private const int ATTR_EVACTION_VIT_DEF_KEYWORD3 = 1608;
        private const int ATTR_EVACTION_VIT_DEF_TITLE = 36905;
        private const int ATTR_EVACTION_VIT_DEF_TEXT = 36894;
        private const int ATTR_EVACTION_VIT_PRIORITY = 36899;
        private const int ATTR_EVACTION_VIT_USER = 1551;
        private const int ATTR_EVACTION_VIT_DEF_WF_ID = 10080;
        private const int ATTR_EVACTION_VIT_DEF_EMAIL = 1609;
        private const int ATTR_EVACTION_VIT_DEF_CID = 1601;
        private const int ATTR_EVACTION_GOTO_FILTER_ID = 36907;
        private const int ATTR_EVACTION_AUTOACK_MSG = 36895;
        private const int ATTR_EVACTION_FORWARD_HOST = 36903;
        private const int ATTR_EVACTION_FORWARD_MSG = 36896;
        private const int ATTR_EVACTION_FORWARD_NAME = 36887;
        private const int ATTR_EVACTION_FORWARD_TYPE = 36884;
        private const int ATTR_EVACTION_SETT_FILTER_ID = 1631;
        private const int ATTR_EVACTION_POLLACT_TARGETID = 25878;
        private const int ATTR_EVACTION_POLLACT_POLLTYPEID = 36885;
        private const int ATTR_EVACTION_POLLACT_GNAME = 36888;
        private const int ATTR_EVACTION_AUTH_TYPEID = 36883;
        private const int ATTR_EVACTION_AUTH_CASE_SENSITIVE = 25899;
        private const int ATTR_EVACTION_AUTH_MSG = 36889;
        private const int ATTR_EVACTION_AUTH_GROUPID = 1376;
        private const int ATTR_EVACTION_SCAN_PROFID = 28753;
        private const int ATTR_EVACTION_MOCTRL_TYPEID_OBJ = 8593;
        private const int ATTR_EVACTION_MOCTRL_OBJNAME = 8496;
        private const int ATTR_EVACTION_MOCTRL_POLLOB = 1621;

        // action ids and types
        private const int ACT_ACTION_SET = 1;
        /// <summary>
        /// ACT_EXECUTE has the same value as ACT_ACTION_SET, but they are compared against
        /// different attributes. ACT_ACTION_SET is tested against an action's
        /// ATTR_EVACTION_ACTION_ID, while ACT_EXECUTE through ACT_DROP are tested against its
        /// ATTR_TYPE.
        /// </summary>
        private const int ACT_EXECUTE = 1;
        private const int ACT_LOGEVENT = 2;
        private const int ACT_TRAP = 3;
        private const int ACT_ALARM = 4;
        private const int ACT_SERVICE = 5;
        private const int ACT_MAIL = 6;
        private const int ACT_REMEDY = 7;
        private const int ACT_DATABASE = 8;
        private const int ACT_DROP = 9;

        /// <summary>
        /// Value of a database field's ATTR_TYPE that fillEventActionDetails prints as "String,
        /// Length:n". Every other value is printed as "Integer".
        /// </summary>
        private const int DB_VARCHAR2 = 1;

        /// <summary>
        /// Shared reader that supplies the server connection srv, the current user id, the log and
        /// the m_datatable, m_dataRow, m_dataset and m_ie members that every report method writes
        /// into.
        /// </summary>
        private DsDataReader reader;
        
        public DsEventReporting(DsDataReader r)
        {
            // The reader is stored without a check, and every method dereferences it, so a null
            // reader fails on first use rather than here.
            reader = r;
        }

        /// <summary>
        /// Prepare Datatable for Correlation overview
        /// </summary>
        private void prepareEventCorrDataset()
        {
            // Replaces whatever table the reader held before. A previous table already added to
            // m_dataset stays in that dataset.
            this.reader.m_datatable = new DataTable("HT_EVENT_CORRELATION_OVERVIEW");

            // These column names must match the names written in fillEventActionDetails and
            // getEventCorrelationOverviewDataset, because indexing a DataRow by an unknown column
            // name throws ArgumentException.
            this.reader.m_datatable.Columns.Add("P_ID", typeof(int)); //filter id
            this.reader.m_datatable.Columns.Add("P_FILTERACTIVE", typeof(bool)); //filter enabled
            this.reader.m_datatable.Columns.Add("P_FILTERDISABLED", typeof(bool));
            this.reader.m_datatable.Columns.Add("P_ACTIVE", typeof(bool)); //action enabled
            this.reader.m_datatable.Columns.Add("P_TYPE", typeof(int));
            this.reader.m_datatable.Columns.Add("P_NAME", typeof(string));
            this.reader.m_datatable.Columns.Add("P_DESCRIPTION", typeof(string));
            this.reader.m_datatable.Columns.Add("P_COMMENT", typeof(string));
            this.reader.m_datatable.Columns.Add("P_PRIORITY", typeof(int));
            this.reader.m_datatable.Columns.Add("P_PRIORITYSTRING", typeof(string));
            this.reader.m_datatable.Columns.Add("P_FILTER", typeof(int));
            this.reader.m_datatable.Columns.Add("P_FILTERID", typeof(int));

            // The match-pattern columns are filled only on rows for the action set, so they stay
            // DBNull on rows for other actions.
            this.reader.m_datatable.Columns.Add("P_MESSAGEMATCH", typeof(string));
            this.reader.m_datatable.Columns.Add("P_GROUPMATCH", typeof(string));
            this.reader.m_datatable.Columns.Add("P_NAMEMATCH", typeof(string));
            this.reader.m_datatable.Columns.Add("P_MO_GROUPMATCH", typeof(string));
            this.reader.m_datatable.Columns.Add("P_ACTIONID", typeof(int));

            // The action columns are written for every row, one row per action.
            this.reader.m_datatable.Columns.Add("P_ACTIONDESCRIPTION", typeof(string));
            this.reader.m_datatable.Columns.Add("P_ACTIONCOMMENT", typeof(string));
            this.reader.m_datatable.Columns.Add("P_ACTIONMESSAGE", typeof(string));

        }

        /// <summary>
        /// Fill dataRow details
        /// </summary>
        /// <param name="eventFilter">Event Filter Attrobject</param>
        /// <param name="action">Event Action Attrobject</param>
        private void fillEventActionDetails(AttrObject eventFilter, AttrObject action)
        {
            // ATTR_TYPE picks which branch below builds P_ACTIONCOMMENT, while
            // ATTR_EVACTION_ACTION_ID decides whether the filter's own details are copied. Both
            // unboxing casts throw unless the attribute holds an int.
            int actionType = (int)action[ATTR_TYPE];
            int actionTypeId = (int)action[ATTR_EVACTION_ACTION_ID];
            //fill event filter details -> only for 1st actionSet or root actionset
            if (actionTypeId == ACT_ACTION_SET)
            {
                // Filter-level columns are written only for the action whose action id equals
                // ACT_ACTION_SET. Rows for the filter's other actions keep DBNull in P_ID,
                // P_DESCRIPTION, P_FILTER, P_COMMENT and the four match columns.
                reader.m_dataRow["P_ID"] = eventFilter[ATTR_ID];
                // The comment is appended after a newline and "Comment:" only when non-empty. For
                // example, display name "Disk" with comment "nightly" gives "Disk", a newline,
                // then "Comment:nightly", while an empty comment gives just "Disk".
                reader.m_dataRow["P_DESCRIPTION"] = (eventFilter[ATTR_DISPLAY_NAME] + (((string)eventFilter[ATTR_COMMENT]) != "" ? "\nComment:" + (string)eventFilter[ATTR_COMMENT] : ""));
                reader.m_dataRow["P_FILTER"] = eventFilter[ATTR_USE_ACTION_ID];

                reader.m_dataRow["P_COMMENT"] = (string)eventFilter[ATTR_COMMENT];

                reader.m_dataRow["P_MESSAGEMATCH"] = (string)eventFilter[ATTR_EVFILTER_MSG_MATCH];
                reader.m_dataRow["P_GROUPMATCH"] = (string)eventFilter[ATTR_EVFILTER_GROUP_MATCH];
                reader.m_dataRow["P_NAMEMATCH"] = (string)eventFilter[ATTR_EVFILTER_NAME_MATCH];
                reader.m_dataRow["P_MO_GROUPMATCH"] = (string)eventFilter[ATTR_EVFILTER_INSTANCE_MATCH];

            }

            //all actions in current actionset
            reader.m_dataRow["P_FILTERID"] = eventFilter[ATTR_EVFILTER_FILTER_ID];

            // Log-event priority is formatted with isStatus false. Values above 255 are therefore
            // divided by 256 and prefixed "S", and smaller ones are prefixed "P".
            if (actionType == ACT_LOGEVENT)
            {
                reader.m_dataRow["P_PRIORITY"] = action[ATTR_EVACTION_SET_PRIORITY];
                reader.m_dataRow["P_PRIORITYSTRING"] = prioId2SevStr((int)action[ATTR_EVACTION_SET_PRIORITY], false);
            }

            // Type 18 fills the priority columns from the status attribute instead. It uses
            // prioId2SevStr's default isStatus true, so no S or P prefix is added, and the branch
            // for type 18 further down builds its comment.
            if (actionType == 18)
            {
                reader.m_dataRow["P_PRIORITY"] = action[ATTR_EVACTION_SET_STATUS];
                reader.m_dataRow["P_PRIORITYSTRING"] = "Status:\n" + prioId2SevStr((int)action[ATTR_EVACTION_SET_STATUS]);
            }
            // The filter active/disabled flags, the action's active flag, action id and display
            // name are written on every row, whatever the action set.
            reader.m_dataRow["P_FILTERACTIVE"] = eventFilter[ATTR_ACTIVE]; //filter activ
            reader.m_dataRow["P_FILTERDISABLED"] = eventFilter[ATTR_DISABLED]; //filter disabled
            reader.m_dataRow["P_ACTIVE"] = action[ATTR_ACTIVE]; //action activ

            reader.m_dataRow["P_ACTIONID"] = action[ATTR_EVACTION_ACTION_ID];
            reader.m_dataRow["P_ACTIONDESCRIPTION"] = action[ATTR_DISPLAY_NAME];

            // This default comment stays only for types that no branch below handles, because each
            // matching branch overwrites it. For example, type 19 on filter 42 yields
            // "Type-Id:19", a tab, then " Ev.filtr-Id:42".
            reader.m_dataRow["P_ACTIONCOMMENT"] = "Type-Id:" + actionType + "\t Ev.filtr-Id:" + (int)eventFilter[ATTR_ID];


            // Lists file, arguments, optional run-as login and node, then the block time and three
            // flags taken from bits of execType. Bit 0x1 blocks calls with the same node name, 0x2
            // blocks calls with the same parameters, and 0x4 hides the window. For example,
            // execType 5 prints True, False, True.
            if (actionType == ACT_EXECUTE)
            {
                int execType = (int)action[ATTR_EVACTION_EXEC_TYPE];
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                    + "File:" + (string)action[ATTR_EVACTION_EXEC_FILE]
                            + "\nParameters:" + (string)action[ATTR_EVACTION_EXEC_ARG]
                            + "\n" + ((bool)action[ATTR_EVACTION_USE_EXEC_USER] ? "Use this Login (Domain/User) when running an executable:" + (string)action[ATTR_EVACTION_EXEC_USER] + "/" + (string)action[ATTR_EVACTION_EXEC_DOMAIN] : "No specific user when running an executable") + "\n"
                            + ((bool)action[ATTR_EVACTION_USE_FILE_NODE] ? "Always use this node when executing the file/macro:" + (string)action[ATTR_EVACTION_FILE_NODE] : "No specific node when executing file/macro:")
                            + "\nBlocking:"
                            + "\nNo duplicate calls for " + (int)action[ATTR_EVACTION_BLOCK_TIME] + " seconds."
                            + "\nBlock calls with same node name:" + ((execType & 0x0001) == 0x0001) + ".Block calls with same parameters:" + ((execType & 0x0002) == 0x0002)
                            + "\nHide program window on execution:" + ((execType & 0x0004) == 0x0004);
            }

            // Clear Filters lists the ids from ATTR_EVACTION_FILTER_IDV, joined by commas through
            // IdVct2String, and is left out when that vector is empty. Clear Duplicates is printed
            // as True or False in every log-event comment.
            if (actionType == ACT_LOGEVENT)
            {
                string filterIds = IdVct2String((AttrVector)action[ATTR_EVACTION_FILTER_IDV]);
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_EVLOG_MSG] != "" ? "Message:" + (string)action[ATTR_EVACTION_EVLOG_MSG] + "\n" : "")
                                + (filterIds != "" ? "Clear Filters:" + filterIds + "\n" : "")
                                + "Clear Duplicates:" + (bool)action[ATTR_EVACTION_CLR_DUP];
            }

            // Each part is added only when its string is non-empty, so a trap action with nothing
            // set yields an empty comment.
            if (actionType == ACT_TRAP)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_TRP_DESTINATION] != "" ? "Host:" + (string)action[ATTR_EVACTION_TRP_DESTINATION] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_TRP_COMMUNITY] != "" ? "Community:" + (string)action[ATTR_EVACTION_TRP_COMMUNITY] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_TRP_MESSAGE] != "" ? "Message:" + (string)action[ATTR_EVACTION_TRP_MESSAGE] + "\n" : "");
            }

            // The alarm type text comes from alarmTypeid2str, which yields "undefined" for ids
            // outside 0 to 2. The sound line ends with a newline only in the specific-file case.
            if (actionType == ACT_ALARM)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_ALARM_MSG] != "" ? "Message:" + (string)action[ATTR_EVACTION_ALARM_MSG] + "\n" : "")
                                + alarmTypeid2str((int)action[ATTR_EVACTION_ALARM_TYPE]) + "\n"
                                + ((bool)action[ATTR_EVACTION_USE_SPEC_SOUND] ? "Using specific sound file:" + (string)action[ATTR_EVACTION_SOUND_FILE] + "\n" : "Use global default sound file setting");
            }

            // Same optional-part pattern as traps: comment, service name, number and message each
            // appear only when non-empty.
            if (actionType == ACT_SERVICE)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_SVC_NAME] != "" ? "Service:" + (string)action[ATTR_EVACTION_SVC_NAME] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_SVC_NUM] != "" ? "Number:" + (string)action[ATTR_EVACTION_SVC_NUM] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_SVC_MSG] != "" ? "Message:" + (string)action[ATTR_EVACTION_SVC_MSG] + "\n" : "");
            }
            // Mail fields are printed even when empty. The priority goes through prioId2str (0
            // Low, 1 Normal, 2 High), and the port is unboxed as an int, so a non-int value
            // throws.
            if (actionType == ACT_MAIL)
            {
                string filterIds = IdVct2String((AttrVector)action[ATTR_EVACTION_FILTER_IDV]);
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + "To:" + (string)action[ATTR_EVACTION_MAIL_TO]
                                + "\nSubject:" + (string)action[ATTR_EVACTION_MAIL_SUB]
                                + "\nMessage Pattern:" + (string)action[ATTR_EVACTION_MAIL_MSG]
                                + "\nFrom:\"" + (string)action[ATTR_EVACTION_MAIL_FROM_USER] + "\" <"
                                + (string)action[ATTR_EVACTION_MAIL_FROM_DOMAIN] + ">"
                                + "\nPriority:" + prioId2str((int)action[ATTR_EVACTION_MAIL_PRI])
                                + "\nCharset:" + (string)action[ATTR_EVACTION_CHARSET]
                                + "\nSMTP. Server:" + (string)action[ATTR_EVACTION_MAIL_SERVER]
                                + "; Port(Def.25):" + (int)action[ATTR_EVACTION_MAIL_PORT]
                                + "; User ID:" + (string)action[ATTR_EVACTION_MAIL_LOGIN] + "\n";
            }
            // Remedy actions show only the optional comment and the optional remedy user.
            if (actionType == ACT_REMEDY)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_REMED_USER] != "" ? "RemedyUser:" + (string)action[ATTR_EVACTION_REMED_USER] + "\n" : "");
            }
            // Each element of ATTR_EVACTION_REPVAL_V becomes one line of field definitions. With
            // no elements, only the "Field definitions" header line remains.
            if (actionType == ACT_DATABASE)
            {
                string fieldDefinition = "Field definitions\n";
                // The foreach casts each vector element to AttrObject and throws
                // InvalidCastException if an element is of another type.
                foreach (AttrObject field in (AttrVector) action[ATTR_EVACTION_REPVAL_V])
                {
                    // The value type prints "String" with the field length only for DB_VARCHAR2,
                    // and "Integer" otherwise. The action on the value goes through
                    // actionTypeId2Str (0 Set, 1 Increment, 2 Decrement).
                    fieldDefinition += "Name:" + (string)field[ATTR_NAME]
                                        + ";Value:" + (string)field[ATTR_VALUE]
                                        + ";Is Index:" + (bool)field[ATTR_EVACTION_REPVAL_ISINDEX]
                                        + ";Value type:" + ((int)field[ATTR_TYPE] == DB_VARCHAR2 ? "String, Length:" + (int)field[ATTR_LENGTH] : "Integer")
                                        + ";Action type on value:" + actionTypeId2Str((int)field[ATTR_ACTION])
                                        + "\n";
                }
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                            + ((string)action[ATTR_EVACTION_REPDB_CONNECTSTRING] != "" ? "Connect string:" + (string)action[ATTR_EVACTION_REPDB_CONNECTSTRING] + "\n" : "")
                            + ((string)action[ATTR_EVACTION_REPDB_TAB_NAME] != "" ? "Table name:" + (string)action[ATTR_EVACTION_REPDB_TAB_NAME] + "\n" : "")
                            + fieldDefinition;
            }
            // Drop actions carry only the optional comment followed by a fixed note text.
            if(actionType == ACT_DROP)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                           + " Note: Please order ZALVAREX to fill in missing fields in this report. ";
            }
            // Prints the word from filterActionid2str, applied to this action's
            // ATTR_EVACTION_ACTION_ID, then the toggled filter id. Ids other than 3 or 4 print
            // "undefined".
            if (actionType == 10)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + filterActionid2str((int)action[ATTR_EVACTION_ACTION_ID])
                                + " Filter " + action[ATTR_EVACTION_TOGGLE_FILTER_ID];
            }
            // Builds two optional blocks first. One holds references (project, category, node, SC
            // system, node name) and the other more info (operating system, product, version,
            // keywords), each part present only when its string is non-empty.
            if (actionType == 11)
            {
                string filterIds = IdVct2String((AttrVector)action[ATTR_EVACTION_FILTER_IDV]);
                string references = "";
                references += (string)action[ATTR_EVACTION_VIT_PROJECT_ID] != "" ? "Project ID:" + (string)action[ATTR_EVACTION_VIT_PROJECT_ID] + "; " : "";
                references += (string)action[ATTR_EVACTION_VIT_CATEGORY_ID] != "" ? "Category ID:" + (string)action[ATTR_EVACTION_VIT_CATEGORY_ID] + "; " : "";
                references += (string)action[ATTR_EVACTION_VIT_NODE_ID] != "" ? "Node ID:" + (string)action[ATTR_EVACTION_VIT_NODE_ID] + "; " : "";
                references += (string)action[ATTR_EVACTION_VIT_SC_ID] != "" ? "SC System ID:" + (string)action[ATTR_EVACTION_VIT_SC_ID] + "; " : "";
                references += (string)action[ATTR_EVACTION_VIT_NODE_NAME] != "" ? "Node Name:" + (string)action[ATTR_EVACTION_VIT_NODE_NAME] + ";" : "";
                string moreinfo = "";
                moreinfo += (string)action[ATTR_EVACTION_VIT_DEF_OS] != "" ? "Operating system:" + (string)action[ATTR_EVACTION_VIT_DEF_OS] + ";" : "";
                moreinfo += (string)action[ATTR_EVACTION_VIT_DEF_PRODUCT] != "" ? "Product:" + (string)action[ATTR_EVACTION_VIT_DEF_PRODUCT] + ";" : "";
                moreinfo += (string)action[ATTR_VERSION] != "" ? "Version:" + (string)action[ATTR_VERSION] + ";" : "";
                // Keywords appear when the three keywords concatenated are non-empty, that is when
                // at least one is set. All three are then printed separated by spaces, empty ones
                // included.
                moreinfo += ((string)action[ATTR_EVACTION_VIT_DEF_KEYWORD1]) + ((string)action[ATTR_EVACTION_VIT_DEF_KEYWORD2]) + ((string)action[ATTR_EVACTION_VIT_DEF_KEYWORD3]) != "" ? "Keywords:" + ((string)action[ATTR_EVACTION_VIT_DEF_KEYWORD1]) + " " + ((string)action[ATTR_EVACTION_VIT_DEF_KEYWORD2]) + " " + ((string)action[ATTR_EVACTION_VIT_DEF_KEYWORD3]) + " " : "";
                // References are nested inside moreinfo, so the "Additional Info" block below
                // appears when either group has content.
                moreinfo += references != "" ? "\nReferences:\n" + references : "";

                // Subject, message, priority id, user, workflow id, e-mail and customer id are
                // printed even when empty, followed by the optional additional info.
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + "Subject:" + (string)action[ATTR_EVACTION_VIT_DEF_TITLE]
                                + "\nMessage Pattern:" + (string)action[ATTR_EVACTION_VIT_DEF_TEXT]
                                + "\nPriority ID:" + (int)action[ATTR_EVACTION_VIT_PRIORITY]
                                + "\nUser:" + (string)action[ATTR_EVACTION_VIT_USER]
                                + "\nWorkflow ID:" + (string)action[ATTR_EVACTION_VIT_DEF_WF_ID]
                                + "\nCustomer:"
                                + "\nE-Mail:" + (string)action[ATTR_EVACTION_VIT_DEF_EMAIL]
                                + "\nID:" + (string)action[ATTR_EVACTION_VIT_DEF_CID] + "\n"
                                +  (moreinfo != "" ? "Additional Info:\n" + moreinfo :"");
            }
            // Prints the goto filter number and, when non-empty, the auto-acknowledge message.
            if (actionType == 12)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + "Goto Filter #:" + (int)action[ATTR_EVACTION_GOTO_FILTER_ID] + "\n"
                                + ((string)action[ATTR_EVACTION_AUTOACK_MSG] != "" ? "Message:" + (string)action[ATTR_EVACTION_AUTOACK_MSG] + "\n" : "");
            }
            // The event type text comes from eventForwardTypeId2Str, which maps 0 to 5 and yields
            // "undefined" otherwise. Host, message and name are optional.
            if (actionType == 13)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_FORWARD_HOST] != "" ? "Host:" + (string)action[ATTR_EVACTION_FORWARD_HOST] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_FORWARD_MSG] != "" ? "Message:" + (string)action[ATTR_EVACTION_FORWARD_MSG] + "\n" : "")
                                + ((string)action[ATTR_EVACTION_FORWARD_NAME] != "" ? "Name:" + (string)action[ATTR_EVACTION_FORWARD_NAME] + "\n" : "")
                                + "Event Type:" + eventForwardTypeId2Str((int)action[ATTR_EVACTION_FORWARD_TYPE]) + "\n";
            }
            // Only type 14 changes P_ACTIONDESCRIPTION. It wraps the display name already written
            // above as "Action-Set:", a newline, the name and a newline, so it relies on that
            // earlier assignment. Here the filter number comes before the comment.
            if (actionType == 14)
            {
                reader.m_dataRow["P_ACTIONDESCRIPTION"] = "Action-Set:\n" + reader.m_dataRow["P_ACTIONDESCRIPTION"] + "\n";
                reader.m_dataRow["P_ACTIONCOMMENT"] = "Filter #:" + (int)action[ATTR_EVACTION_SETT_FILTER_ID] + "\n"
                                + ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "");
            }
            // Prints the target word (Enable, Disable, Reset), the poll type word (Node, Group)
            // and the group name, separated by spaces.
            if (actionType == 15)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                    + pollActionTargetid2str((int)action[ATTR_EVACTION_POLLACT_TARGETID]) + " " + pollTypeid2str((int)action[ATTR_EVACTION_POLLACT_POLLTYPEID]) + " " + (string)action[ATTR_EVACTION_POLLACT_GNAME];
            }
            // The group line uses reader.GetGroupPathNdNameFromSB on the authentication group id.
            // Case sensitivity is printed as True or False.
            if (actionType == 16)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + "Authentication Type:" + authTypeid2str((int)action[ATTR_EVACTION_AUTH_TYPEID])
                                + "\nCase Sensitive:" + (bool)action[ATTR_EVACTION_AUTH_CASE_SENSITIVE]
                                + "\nValue:" + (string)action[ATTR_VALUE]
                                + "\nMessage:" + (string)action[ATTR_EVACTION_AUTH_MSG]
                                + "\nGroup:" + reader.GetGroupPathNdNameFromSB((int)action[ATTR_EVACTION_AUTH_GROUPID]) + "\n";
            }
            // Each row of this type runs one server query through getTopScanDescById.
            if (actionType == 17)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + "Scan Profile:" + getTopScanDescById((int)action[ATTR_EVACTION_SCAN_PROFID]);
            }
            // Type 18 also queries the server for the managed object type name. Its status is
            // formatted without the S or P prefix, matching the priority columns set earlier.
            if (actionType == 18)
            {
                reader.m_dataRow["P_ACTIONCOMMENT"] = ((string)action[ATTR_COMMENT] != "" ? "Comment:" + (string)action[ATTR_COMMENT] + "\n" : "")
                                + "Managed Object Type:" + getMOtypebyTypeId((int)action[ATTR_EVACTION_MOCTRL_TYPEID_OBJ])
                                + "\nManaged Object Instance:" + (string)action[ATTR_EVACTION_MOCTRL_OBJNAME]
                                + "\nPoll Entry:" + (string)action[ATTR_EVACTION_MOCTRL_POLLOB]
                                + "\nStatus:" + prioId2SevStr((int)action[ATTR_EVACTION_SET_STATUS]);
            }
        }

        /// <summary>
        /// Turns a severity id into a "number / name - colour" label. With isStatus false, values
        /// above 255 are divided by 256 (integer division) and prefixed "S", and others are
        /// prefixed "P". For example, 768 becomes 3 with prefix S and is then matched against the
        /// SEVERITY values. With isStatus true no prefix is added. An id matching no SEVERITY case
        /// yields only the prefix, or an empty string.
        /// </summary>
        private static string prioId2SevStr(int prioId, bool isStatus=true)
        {
            string prioSev = "";
            
            //only status has higher value that 255
            if (isStatus == false)
            {
                if (prioId > 255)
                {
                    prioId = prioId / 256;
                    prioSev += "S";

                }
                else
                {
                    prioSev += "P";
                }
            }
            
            switch (prioId)
            {
                case (int)SEVERITY.SEV_FATAL:
                    prioSev += "1 / Fatal - Red";
                    break;
                case (int)SEVERITY.SEV_CRITICAL:
                    prioSev += "2 / Critical - Yellow";
                    break;
                case (int)SEVERITY.SEV_MINOR:
                    prioSev += "3 / Minor - Magenta";
                    break;
                case (int)SEVERITY.SEV_WARNING:
                    prioSev += "4 / Warning - Blue";
                    break;
                case (int)SEVERITY.SEV_HARMLESS:
                    prioSev += "5 / Harmless - Cyan";
                    break;
                case (int)SEVERITY.SEV_NORMAL:
                    prioSev += "6 / Normal - Green";
                    break;
                case (int)SEVERITY.SEV_INFORMATIVE:
                    prioSev += "7 / Info. - Clear";
                    break;
                case (int)SEVERITY.SEV_UNKNOWN:
                    prioSev += "->From Source Severity level";
                    break;
                default:
                    break;
            }
            return prioSev;
        }

        private string getTopScanDescById(int topscanId)
        {
            // Asks the server for the display name of scan profile objects whose ATTR_ID equals
            // topscanId.
            AttrGetFilter af_get = new AttrGetFilter();
            af_get.ObjectType = OBJTYPE_TOPSCAN;
            af_get.Props(ATTR_DISPLAY_NAME);

            AttrCndFilter af_cnd = new AttrCndFilter();
            af_cnd[ATTR_ID].eq(topscanId);

            AttrVector av = reader.srv.get(af_get, af_cnd);
            // The return inside the loop means only the first result is used. "undefined" is
            // returned when no object matches.
            foreach (AttrObject o in av)
            {
                return (string)o[ATTR_DISPLAY_NAME];   
            }
            return "undefined";
        }

        //Get target mapObject type description name by id
        private string getMOtypebyTypeId(int moTypeId)
        {
            // Same lookup pattern as getTopScanDescById, but on managed object type objects and
            // returning ATTR_NAME. The result is "undefined" when nothing matches.
            AttrGetFilter af_get = new AttrGetFilter();
            af_get.ObjectType = OBJTYPE_MO_TYPE;
            af_get.Props(ATTR_NAME);

            AttrCndFilter af_cnd = new AttrCndFilter();
            af_cnd[ATTR_ID].eq(moTypeId);

            AttrVector av = reader.srv.get(af_get, af_cnd);
            foreach (AttrObject o in av)
            {
                return (string)o[ATTR_NAME];
            }
            return "undefined";
        }


        /// <summary>
        /// Determine Priority Id to String
        /// </summary>
        /// <param name="prioId">int Priority Id</param>
        /// <returns>Priotity as String</returns>
        private string prioId2str(int prioId)
        {
            // Used for the mail priority. Any value other than 0, 1 or 2, negatives included,
            // prints "undefined".
            switch (prioId)
            {
                case 0:
                    return "Low";
                case 1:
                    return "Normal";
                case 2:
                    return "High";

                default:
                    return "undefined";
            }
        }
        /// <summary>
        /// Determine Action Type Id to String
        /// </summary>
        /// <param name="actionTypeid">int Action Type Id</param>
        /// <returns>Action type as String</returns>
        private string actionTypeId2Str(int actionTypeid)
        {
            // Used for each database field's ATTR_ACTION. Ids outside 0 to 2 give "undefined".
            switch (actionTypeid)
            {
                case 0:
                    return "Set"; 
                case 1:
                    return "Increment";

                case 2:
                    return "Decrement";

                default:
                    return "undefined";
            }
        }
        /// <summary>
        /// Determine Alarm Action Type Id to String
        /// </summary>
        /// <param name="alarmTypeid">int alarmTypeid</param>
        /// <returns>alarm action type as String</returns>
        private string alarmTypeid2str(int alarmTypeid)
        {
            // Used for the alarm action's ATTR_EVACTION_ALARM_TYPE. Unknown ids give "undefined".
            switch (alarmTypeid)
            {
                case 0:
                    return "Display alarm window and play sound file";
                case 1:
                    return "Display alarm window";
                case 2:
                    return "Play sound file";

                default:
                    return "undefined";
            }
        }
        /// <summary>
        /// Determine Filter Action Id to String
        /// </summary>
        /// <param name="filteractionId">int filteractionId</param>
        /// <returns>filter action type as String</returns>
        private string filterActionid2str(int filteractionId)
        {
            // Only 3 and 4 are mapped. The value passed in is the action id of a type-10 action,
            // not its type.
            switch (filteractionId)
            {
                case 3:
                    return "Enable";
                case 4:
                    return "Disable";

                default:
                    return "undefined";
            }
        }
        /// <summary>
        /// Determine Poll Type Id to String
        /// </summary>
        /// <param name="pollTypeid">int pollTypeid</param>
        /// <returns>poll type as String</returns>
        private string pollTypeid2str(int pollTypeid)
        {
            // Used for the poll type of a type-15 action. Only 0 and 1 are mapped.
            switch (pollTypeid)
            {
                case 0:
                    return "Node";
                case 1:
                    return "Group";

                default:
                    return "undefined";
            }
        }
        /// <summary>
        /// Determine Poll Action Id to String
        /// </summary>
        /// <param name="actionTargetid">int actionTargetid</param>
        /// <returns>poll action as String</returns>
        private string pollActionTargetid2str(int actionTargetid)
        {
            // Used for the target of a type-15 action. Only 0 to 2 are mapped.
            switch (actionTargetid)
            {
                case 0:
                    return "Enable";
                case 1:
                    return "Disable";
                case 2:
                    return "Reset";

                default:
                    return "undefined";
            }
        }
        /// <summary>
        /// Determine Event Forwarding Id to String
        /// </summary>
        /// <param name="evtfwdType">int evtfwdType</param>
        /// <returns>event forwarding type as String</returns>
        private string eventForwardTypeId2Str(int evtfwdType)
        {
            // Used for the forwarded event type of a type-13 action. Only 0 to 5 are mapped.
            switch (evtfwdType)
            {
                case 0:
                    return "Info";
                case 1:
                    return "Error";
                case 2:
                    return "Trigger";
                case 3:
                    return "Trap";
                case 4:
                    return "Warning";
                case 5:
                    return "Syslog";

                default:
                    return "undefined";
            }
        }
        /// <summary>
        /// Determine Authentification Id to String
        /// </summary>
        /// <param name="authTypeid">int authTypeid</param>
        /// <returns>authentication type as String</returns>
        private string authTypeid2str(int authTypeid)
        {
            // Used for the authentication type of a type-16 action. Only 0 to 2 are mapped.
            switch (authTypeid)
            {
                case 0:
                    return "Address";
                case 1:
                    return "Name";
                case 2:
                    return "Alias";

                default:
                    return "undefined";
            }
        }
        /// <summary>
        /// make id vector to a sting seperated by ,
        /// </summary>
        /// <param name="vct">IdVector</param>
        /// <returns>Idvector as String  Format:1,2,3,4</returns>
        private string IdVct2String(AttrVector vct)
        {
            // Prefixes every id with a comma and drops the first character, so [4, 7, 9] gives
            // ",4,7,9" and then "4,7,9". An empty vector returns an empty string directly, because
            // Substring(1) on an empty string would throw. Each element is unboxed as an int.
            string vctId = "";
            if (vct.Count > 0)
            {
                foreach (int id in vct)
                {
                    vctId += "," + id;
                }
                return vctId.Substring(1);
            }
            else
            {
                return ""; //empty vector
            }
        }

        /// <summary>
        /// Seek for fitlers behind the user
        /// is user = superuser?
        /// then super user id = 1 else user is -> return userId
        /// </summary>
        /// <param name="userId">userId to check -1 = no login</param>
        /// <returns>superuser id (normaly = 1)</returns>
        private int getFiltersUserId(int userId)
        {

            // Only -1 triggers a lookup, and any other id is returned unchanged. The lookup asks
            // for the ATTR_ID of user objects named "superuser" and uses it only when exactly one
            // matches. With zero or several matches, -1 is returned.
            if (userId == -1)
            {
                AttrGetFilter af_get = new AttrGetFilter();
                AttrCndFilter af_cnd = new AttrCndFilter();

                af_get.ObjectType = OBJTYPE_USER;

                af_cnd[ATTR_NAME].eq("superuser");
                AttrVector av = reader.srv.get(ATTR_ID, af_get, af_cnd);

                if (av.size() == 1)
                {
                    foreach (int id in av)
                    {
                        return id;
                    }
                    return 1;
                }
            }
            return userId;
        }


        /// <summary>
        /// Get eventfilterId from user 
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns>filter id</returns>
        private int getEventFilterIdByUserId(int userId)
        {
            // Stays 0 when no map with a filter is found, and callers then use 0 as the condition
            // value.
            int filterId = 0;
            AttrGetFilter af_get_m = new AttrGetFilter();
            af_get_m.ObjectType = OBJTYPE_EV_MAP;
            AttrGetFilter af_get_func = new AttrGetFilter();
            af_get_func.ObjectType = OBJTYPE_EV_FUNCS;
            AttrCndFilter af_cnd_func = new AttrCndFilter();
            af_cnd_func[ATTR_USER_ID].eq(userId);
            // The map query is joined to function objects restricted to ATTR_USER_ID equal to
            // userId, through ATTR_EVMAP_FUNCSV, ATTR_ID and ATTR_EV_FUNCS_ID.
            af_get_m.join(ATTR_EVMAP_FUNCSV, ATTR_ID, af_get_func, ATTR_EV_FUNCS_ID, af_cnd_func, true);
            AttrGetFilter af_get_f = new AttrGetFilter();
            af_get_f.ObjectType = OBJTYPE_EV_FLTR;
            // A second join, with an empty condition, adds filter objects to each map's
            // ATTR_EVMAP_FILTERV through ATTR_EVFLTR_GROUP_ID.
            af_get_m.join(ATTR_EVMAP_FILTERV, ATTR_ID, af_get_f, ATTR_EVFLTR_GROUP_ID, new AttrCndFilter(), true);

            AttrVector av = reader.srv.get(af_get_m, new AttrCndFilter());
            // Returns ATTR_USE_ACTION_ID of the first filter in the first map whose filter vector
            // is non-empty. Maps with empty vectors are skipped, and the order is whatever the
            // server returns.
            foreach (AttrObject map in av)
            {
                foreach (AttrObject fltr in (AttrVector)map[ATTR_EVMAP_FILTERV])
                {
                    return (int)fltr[ATTR_USE_ACTION_ID];
                }
            }
            return filterId;
        }

        /// <summary>
        /// Defines the filter profile table. Its column names must match those written in
        /// getEventFilterDataset.
        /// </summary>
        private void prepareEventFilterDataset()
        {
            this.reader.m_datatable = new DataTable("HT_EVENT_FILTER");
            this.reader.m_datatable.Columns.Add("P_ID", typeof(int)); //filter id
            this.reader.m_datatable.Columns.Add("P_INITACT", typeof(bool));
            this.reader.m_datatable.Columns.Add("P_THRESHOLD", typeof(int));
            this.reader.m_datatable.Columns.Add("P_THRESHOLDSTRING", typeof(string));
            this.reader.m_datatable.Columns.Add("P_PROFILENAME", typeof(string));

        }
        /// <summary>
        /// Fills HT_EVENT_FILTER with the filter server profile linked to the current user, read
        /// through SBFltFilter. It then exposes the table through m_dataset and m_ie.
        /// </summary>
        public void getEventFilterDataset()
        {
            reader.logfile.infoLog("getEventFilterDataset() started", reader.LOG_CAT, "DsEventReporting", 0);
            this.prepareEventFilterDataset();
            // The single row is created before the query and added after the loop. With several
            // matching objects the last one's values remain, and with none the row holds only
            // DBNull values.
            this.reader.m_dataRow = this.reader.m_datatable.NewRow();
         
            getEventFilterIdByUserId(getFiltersUserId(reader.getUserId()));
            AttrGetFilter af_get_EvflServ = new AttrGetFilter();
            SBFltFilter evflServ = SBFltFilter.connect(reader.srv);
            af_get_EvflServ.Props(ATTR_NAME, ATTR_EVFLSERV_THRESHOLD, ATTR_EVFLSERV_INITACT);
            AttrCndFilter af_cnd_EvflServ = new AttrCndFilter();
            // The condition selects the profile whose ATTR_ID equals the filter id derived from
            // the user. When that lookup finds nothing, the value compared is 0.
            af_cnd_EvflServ[ATTR_ID].eq(getEventFilterIdByUserId(getFiltersUserId(reader.getUserId())));
            AttrVector av = evflServ.get_objects(0, af_get_EvflServ, af_cnd_EvflServ);
            foreach (AttrObject o in av)
            {
                    this.reader.m_dataRow["P_ID"] = o[ATTR_ID];
                    this.reader.m_dataRow["P_PROFILENAME"] = o[ATTR_NAME];
                    this.reader.m_dataRow["P_INITACT"] = o[ATTR_EVFLSERV_INITACT];
                    this.reader.m_dataRow["P_THRESHOLD"] = o[ATTR_EVFLSERV_THRESHOLD];
                    // The threshold is formatted with isStatus true, so no S or P prefix is added.
                    this.reader.m_dataRow["P_THRESHOLDSTRING"] = prioId2SevStr((int)o[ATTR_EVFLSERV_THRESHOLD]);
            }
            this.reader.m_datatable.Rows.Add(this.reader.m_dataRow);
            // Adding a table whose name already exists in m_dataset throws DuplicateNameException,
            // so running this twice against the same dataset fails here.
            this.reader.m_dataset.Tables.Add(this.reader.m_datatable);
            // Consumers iterate m_ie, which starts before the first row, as every IEnumerator
            // does.
            this.reader.m_ie = this.reader.m_datatable.Rows.GetEnumerator();
            reader.logfile.infoLog("getEventFilterDataset() finished", reader.LOG_CAT, "DsEventReporting", 0);
        }
        /// <summary>
        /// Builds HT_EVENT_CORRELATION_OVERVIEW with one row per action of each event filter whose
        /// ATTR_USE_ACTION_ID equals the current user's filter id. Filters with no actions add no
        /// rows.
        /// </summary>
        public void getEventCorrelationOverviewDataset()
        {
            reader.logfile.infoLog("getEventCorrelationOverviewDataset() started", reader.LOG_CAT, "DsEventReporting", 0);
            this.prepareEventCorrDataset();
            AttrGetFilter af_get = new AttrGetFilter();
            SBEventFilter evFilter = SBEventFilter.connect(reader.srv);
            // Among the requested properties, ATTR_ACTION carries the vector of actions iterated
            // for each filter.
            af_get.Props(ATTR_NAME, ATTR_DISPLAY_NAME, ATTR_COMMENT, 1392
                , ATTR_USE_ACTION_ID, ATTR_TYPE
                , ATTR_ACTIVE, ATTR_DISABLED
                , ATTR_EVFILTER_FILTER_ID, ATTR_EVFILTER_MSG_MATCH
                , ATTR_EVFILTER_GROUP_MATCH, ATTR_EVFILTER_NAME_MATCH, ATTR_EVFILTER_INSTANCE_MATCH, ATTR_ACTION);

            AttrCndFilter af_cnd = new AttrCndFilter();
            // The user lookup runs once here, before the server query. A result of 0 still becomes
            // the condition value.
            af_cnd[ATTR_USE_ACTION_ID].eq(getEventFilterIdByUserId(getFiltersUserId(reader.getUserId())));

            AttrVector av = evFilter.get_objects(0, af_get, af_cnd);

            foreach (AttrObject eventFilter in av)
            {
                foreach (AttrObject action in (AttrVector)eventFilter[ATTR_ACTION])
                {
                    // A new row is made for each action. fillEventActionDetails writes into
                    // reader.m_dataRow, so the row must exist before that call.
                    reader.m_dataRow = reader.m_datatable.NewRow();

                    // An ATTR_TYPE of int.MaxValue is stored as -1 in P_TYPE, and any other value
                    // is copied as is.
                    if ((int)eventFilter[ATTR_TYPE] == int.MaxValue)
                        this.reader.m_dataRow["P_TYPE"] = -1;
                    else
                        this.reader.m_dataRow["P_TYPE"] = eventFilter[ATTR_TYPE];
                    
                    fillEventActionDetails(eventFilter, action);

                    this.reader.m_datatable.Rows.Add(reader.m_dataRow);
                }
            }
            this.reader.m_dataset.Tables.Add(reader.m_datatable);
            this.reader.m_ie = this.reader.m_datatable.Rows.GetEnumerator();
            reader.logfile.infoLog("getEventCorrelationOverviewDataset() finished", reader.LOG_CAT, "DsEventReporting", 0);
        }

        /// <summary>
        /// Builds HT_EVENTS from the list returned by Event.getEvents, one row per event in list
        /// order. The table is exposed through m_dataset and m_ie like the other reports.
        /// </summary>
        public void getEventsDataSet()
        {
            try
            {
                reader.logfile.infoLog("getEventsDataSet() started", reader.LOG_CAT, "DsEventReporting", 0);

                this.reader.m_datatable = new DataTable("HT_EVENTS");
                this.reader.m_datatable.Columns.Add("Id", typeof(int));
                this.reader.m_datatable.Columns.Add("Timestamp", typeof(DateTime));
                this.reader.m_datatable.Columns.Add("Priority", typeof(string));
                this.reader.m_datatable.Columns.Add("PriorityString", typeof(string));
                this.reader.m_datatable.Columns.Add("Color", typeof(string));
                this.reader.m_datatable.Columns.Add("Type", typeof(string));
                this.reader.m_datatable.Columns.Add("ObjectType", typeof(string));
                this.reader.m_datatable.Columns.Add("ObjectName", typeof(string));
                this.reader.m_datatable.Columns.Add("ShortMessage", typeof(string));
                this.reader.m_datatable.Columns.Add("FilterId", typeof(int));
                this.reader.m_datatable.Columns.Add("SubObjectType", typeof(string));
                this.reader.m_datatable.Columns.Add("SubObject", typeof(string));
                this.reader.m_datatable.Columns.Add("AssignedUser", typeof(string));
                this.reader.m_datatable.Columns.Add("LockStatus", typeof(string));
                this.reader.m_datatable.Columns.Add("EventStatus", typeof(string));
                this.reader.m_datatable.Columns.Add("LogStatus", typeof(string));
                this.reader.m_datatable.Columns.Add("EffStatus", typeof(string));
                this.reader.m_datatable.Columns.Add("Site", typeof(string));
                this.reader.m_datatable.Columns.Add("Address", typeof(string));

                List<Event> events = Event.getEvents(this.reader);

                foreach (Event evt in events)
                {
                    this.reader.m_dataRow = this.reader.m_datatable.NewRow();

                    // Each column is copied from the Event property of the same name. The DataRow
                    // indexer throws ArgumentException if a value cannot be converted to the
                    // column's type, for example a non-date Timestamp.
                    this.reader.m_dataRow["Id"] = evt.Id;
                    this.reader.m_dataRow["Timestamp"] = evt.Timestamp;
                    this.reader.m_dataRow["Priority"] = evt.Priority;
                    this.reader.m_dataRow["PriorityString"] = evt.PriorityString;
                    this.reader.m_dataRow["Color"] = evt.Color;
                    this.reader.m_dataRow["Type"] = evt.Type;
                    this.reader.m_dataRow["ObjectType"] = evt.ObjectType;
                    this.reader.m_dataRow["ObjectName"] = evt.ObjectName;
                    this.reader.m_dataRow["ShortMessage"] = evt.ShortMessage;
                    this.reader.m_dataRow["FilterId"] = evt.FilterId;
                    this.reader.m_dataRow["SubObjectType"] = evt.SubObjectType;
                    this.reader.m_dataRow["SubObject"] = evt.SubObject;
                    this.reader.m_dataRow["AssignedUser"] = evt.AssignedUser;
                    this.reader.m_dataRow["LockStatus"] = evt.LockStatus;
                    this.reader.m_dataRow["EventStatus"] = evt.EventStatus;
                    this.reader.m_dataRow["LogStatus"] = evt.LogStatus;
                    this.reader.m_dataRow["EffStatus"] = evt.EffStatus;
                    this.reader.m_dataRow["Site"] = evt.Site;
                    this.reader.m_dataRow["Address"] = evt.Address;
                    
                    this.reader.m_datatable.Rows.Add(this.reader.m_dataRow);
                }
                this.reader.m_dataset.Tables.Add(this.reader.m_datatable);
                this.reader.m_ie = this.reader.m_datatable.Rows.GetEnumerator();
                reader.logfile.infoLog("getEventsDataSet() finished", reader.LOG_CAT, "DsEventReporting", 0);
            }
            catch (Exception ex)
            {
                // Any failure is logged with its full text under the method name and then thrown
                // again to the caller. A failure while building rows leaves the partly filled
                // table in m_datatable without adding it to m_dataset.
                reader.logfile.errorLog(ex.ToString(), reader.LOG_CAT, "getEventsDataSet", 0);
                throw ex;
            }
        }
    }
}
