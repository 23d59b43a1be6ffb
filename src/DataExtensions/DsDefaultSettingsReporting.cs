/*
 * Builds a three-column report table of global default settings. The static entry point creates a
 * DataTable with string columns Category, Name and Value. It constructs a DefaultSetting, whose
 * constructor gathers entries from the shared-buffer servers, and writes one row per entry. It
 * then attaches the table to the reader's DataSet and leaves a row enumerator on the reader.
 * DefaultSetting is both the collector and the item type: the public constructor fills the list,
 * and the private parameterless one creates each entry. Rows follow the order polling, alerting,
 * application, policy, common.
 */
using System;
using System.Collections.Generic;
using System.Data;
using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    static class DsDefaultSettingsReporting
    {
        /// <summary>
        /// Overwrites the reader's m_datatable, m_dataRow, m_dataset contents and m_ie. The
        /// finished rows are reachable through m_ie once this returns, so the reader carries the
        /// result as shared state rather than a return value.
        /// </summary>
        internal static void getDefaultSettingsOverviewDataSet(DsDataReader dataReader)
        {
            try
            {
                dataReader.logfile.infoLog("getDefaultSettingsOverviewDataSet() started", dataReader.LOG_CAT, "DsDefaultSettingsReporting");

                // Every column is a string, so numeric and boolean settings must already be turned
                // into text by the DefaultSetting helpers, for example a true flag arrives here as
                // "Yes".
                dataReader.m_datatable = new DataTable("HT_DEFAULT_SETTINGS_OVERVIEW");
                dataReader.m_datatable.Columns.Add("Category", typeof(string));
                dataReader.m_datatable.Columns.Add("Name", typeof(string));
                dataReader.m_datatable.Columns.Add("Value", typeof(string));

                // All shared-buffer queries run inside this constructor call; a failure in any of
                // them jumps straight to the catch block with no partial rows added to the
                // DataSet.
                DefaultSetting defaultSetting = new DefaultSetting(dataReader);
                foreach (var defSetting in defaultSetting.DefaultSettings)
                {
                    // The reader's m_dataRow field is reused for each entry, so after the loop it
                    // still refers to the last row added.
                    dataReader.m_dataRow = dataReader.m_datatable.NewRow();
                    dataReader.m_dataRow["Category"] = defSetting.Category;
                    dataReader.m_dataRow["Name"] = defSetting.Name;
                    dataReader.m_dataRow["Value"] = defSetting.Value;

                    dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
                }

                // If m_dataset already holds a table named HT_DEFAULT_SETTINGS_OVERVIEW, adding
                // this one throws, so a second call on the same DataSet fails at this step.
                dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
                // The enumerator is taken only after every row is added; changing the Rows
                // collection afterwards would invalidate it for the next MoveNext.
                dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();
                dataReader.logfile.infoLog("getDefaultSettingsOverviewDataSet() finished", dataReader.LOG_CAT, "DsDefaultSettingsReporting");
            }
            catch (Exception e)
            {
                // Logs the full exception text under the reader's category before rethrowing.
                // m_datatable may already point at the new, partly filled table even though it was
                // never added to the DataSet.
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, "DsDefaultSettingsReporting"); throw e;
            }
        }
    }

    class DefaultSetting
    {
        /// <summary>
        /// Attribute keys read from every global buffer object: each query requests these three and
        /// every entry is built from the description and value keys.
        /// </summary>
        private const int ATTR_ID = 1;
        private const int ATTR_DESCRIPTION = 17;
        private const int ATTR_VALUE = 1312;

        private String name;

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        private string _value;

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private string _category;

        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Initialised inline, so entries made by the private constructor also carry an empty list
        /// that is never filled.
        /// </summary>
        private List<DefaultSetting> _defaultSettings = new List<DefaultSetting>();
        public List<DefaultSetting> DefaultSettings
        {
            get { return _defaultSettings; }
            set { _defaultSettings = value; }
        }

        /// <summary>
        /// The order of these calls fixes the row order in the report. Each helper opens its own
        /// buffer connection and returns a fresh list that is appended here.
        /// </summary>
        public DefaultSetting(DsDataReader dataReader)
        {
            _defaultSettings.AddRange(getPollingSettings(dataReader));
            _defaultSettings.AddRange(getAlertSettings(dataReader));
            _defaultSettings.AddRange(getApplicationSettings(dataReader));
            _defaultSettings.AddRange(getPolicySettings(dataReader));
            _defaultSettings.AddRange(getCommonSettings(dataReader));
        }

        /// <summary>
        /// Creates a single entry without running any query; only the helpers below use it.
        /// </summary>
        private DefaultSetting() { }

        private List<DefaultSetting> getPollingSettings(DsDataReader dataReader)
        {
            List<DefaultSetting> defaultSettings = new List<DefaultSetting>();
            SharedBuffer sb = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerGlobalInt");
            AttrGetFilter getFilter = new AttrGetFilter();
            getFilter.Props(ATTR_ID, ATTR_DESCRIPTION, ATTR_VALUE);
            AttrCndFilter condFilter = new AttrCndFilter();
            // Only objects whose id is one of these seven literal values are returned; id 1 gets
            // its value formatted differently in the switch below.
            condFilter[ATTR_ID].is_in(1, 22, 20, 19, 21, 23, 18);
            AttrVector aVector = sb.get_objects(0, getFilter, condFilter);

            foreach (AttrObject attribute in aVector)
            {
                DefaultSetting defSetting = new DefaultSetting();
                // For id 1 the integer value is cast to AV before conversion, so the text is that
                // enum's member name, or the bare number if no member matches. Every other id is
                // converted directly, so a stored value of 30 becomes "30".
                switch ((int)attribute[ATTR_ID])
                {                    
                    case 1:
                        defSetting.Name = (string)attribute[ATTR_DESCRIPTION];
                        // Assigns the backing field directly, which has the same effect as the
                        // Value setter used in the default branch.
                        defSetting._value = Convert.ToString((AV)(int)attribute[ATTR_VALUE]);
                        defSetting.Category = "Polling";
                        break;
                    default:
                        defSetting.Name = (string)attribute[ATTR_DESCRIPTION];
                        defSetting.Value = Convert.ToString(attribute[ATTR_VALUE]);
                        defSetting.Category = "Polling";
                        break;
                }
                
                defaultSettings.Add(defSetting);
            }

            return defaultSettings;
        }

        private List<DefaultSetting> getCommonSettings(DsDataReader dataReader)
        {
            List<DefaultSetting> defaultSettings = new List<DefaultSetting>();
            SharedBuffer sb = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerGlobalInt");
            AttrGetFilter getFilter = new AttrGetFilter();
            getFilter.Props(ATTR_ID, ATTR_DESCRIPTION, ATTR_VALUE);
            AttrCndFilter condFilter = new AttrCndFilter();
            // Selects two integer settings by their GlobalIntAttr constants, producing the numeric
            // part of the Common category.
            condFilter[ATTR_ID].is_in(GlobalIntAttr.OBJECTMGR_PING_METHOD, 
                GlobalIntAttr.OBJECTMGR_NODEID_TYPE);
            AttrVector aVector = sb.get_objects(0, getFilter, condFilter);

            foreach (AttrObject attribute in aVector)
            {
                DefaultSetting defSetting = new DefaultSetting();
                defSetting.Name = (string)attribute[ATTR_DESCRIPTION];
                defSetting.Value = Convert.ToString(attribute[ATTR_VALUE]);
                defSetting.Category = "Common";

                defaultSettings.Add(defSetting);
            }

            // Reconnects to the boolean buffer. getFilter is reused because the same three keys
            // apply, and condFilter is cleared so the integer ids from the first query do not also
            // restrict this one.
            sb = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerGlobalBool");
            condFilter.clear();
            condFilter[ATTR_ID].is_in(GlobalBoolAttr.OBJECTMGR_CLEANUP_HISTORY_DIRS);
            aVector.clear();
            aVector = sb.get_objects(0, getFilter, condFilter);

            foreach (AttrObject attribute in aVector)
            {
                DefaultSetting defSetting = new DefaultSetting();
                defSetting.Name = (string)attribute[ATTR_DESCRIPTION];
                
                // The boolean value is shown as "Yes" or "No" instead of the default True/False
                // text Convert.ToString would give.
                if ((bool)attribute[ATTR_VALUE])
                {
                    defSetting.Value = "Yes";
                }
                else
                {
                    defSetting.Value = "No";
                }
                
                defSetting.Category = "Common";

                defaultSettings.Add(defSetting);
            }

            return defaultSettings;
        }

        private List<DefaultSetting> getAlertSettings(DsDataReader dataReader)
        {
            // Same two-stage pattern as the common settings: three integer alert settings, then
            // one boolean flag from the boolean buffer, all under the Alerting category.
            List<DefaultSetting> defaultSettings = new List<DefaultSetting>();
            SharedBuffer sb = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerGlobalInt");
            AttrGetFilter getFilter = new AttrGetFilter();
            getFilter.Props(ATTR_ID, ATTR_DESCRIPTION, ATTR_VALUE);
            AttrCndFilter condFilter = new AttrCndFilter();
            condFilter[ATTR_ID].is_in(GlobalIntAttr.ALERT_MAX_ACTIONS, 
                GlobalIntAttr.ALERT_LOG_RETENTION_DAYS, GlobalIntAttr.ALERTING_POLICY_TIMEOUT_OFFSET);
            AttrVector aVector = sb.get_objects(0, getFilter, condFilter);

            foreach (AttrObject attribute in aVector)
            {
                DefaultSetting defSetting = new DefaultSetting();
                defSetting.Name = (string)attribute[ATTR_DESCRIPTION];
                defSetting.Value = Convert.ToString(attribute[ATTR_VALUE]);
                defSetting.Category = "Alerting";

                defaultSettings.Add(defSetting);
            }

            sb = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerGlobalBool");
            // Clearing the condition before adding the boolean id keeps the previous integer ids
            // out of this query.
            condFilter.clear();
            condFilter[ATTR_ID].is_in(GlobalBoolAttr.ALERT_LOG_TO_DB);
            aVector.clear();
            aVector = sb.get_objects(0, getFilter, condFilter);

            foreach (AttrObject attribute in aVector)
            {
                DefaultSetting defSetting = new DefaultSetting();
                defSetting.Name = (string)attribute[ATTR_DESCRIPTION];

                if ((bool)attribute[ATTR_VALUE])
                {
                    defSetting.Value = "Yes";
                }
                else
                {
                    defSetting.Value = "No";
                }
                defSetting.Category = "Alerting";

                defaultSettings.Add(defSetting);
            }

            return defaultSettings;
        }

        private List<DefaultSetting> getApplicationSettings(DsDataReader dataReader)
        {
            List<DefaultSetting> defaultSettings = new List<DefaultSetting>();
            // Reads from the string buffer. Convert.ToString turns a null value into an empty
            // string rather than failing.
            SharedBuffer sb = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerGlobalStr");
            AttrGetFilter getFilter = new AttrGetFilter();
            getFilter.Props(ATTR_ID, ATTR_DESCRIPTION, ATTR_VALUE);
            AttrCndFilter condFilter = new AttrCndFilter();
            condFilter[ATTR_ID].is_in(GlobalStrAttr.APP_UID, GlobalStrAttr.APP_MODE);
            AttrVector aVector = sb.get_objects(0, getFilter, condFilter);

            foreach (AttrObject attribute in aVector)
            {
                DefaultSetting defSetting = new DefaultSetting();
                defSetting.Name = (string)attribute[ATTR_DESCRIPTION];
                defSetting.Value = Convert.ToString(attribute[ATTR_VALUE]);
                defSetting.Category = "Application";

                defaultSettings.Add(defSetting);
            }
            return defaultSettings;
        }

        private List<DefaultSetting> getPolicySettings(DsDataReader dataReader)
        {
            List<DefaultSetting> defaultSettings = new List<DefaultSetting>();
            SharedBuffer sb = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerGlobalInt");
            AttrGetFilter getFilter = new AttrGetFilter();
            getFilter.Props(ATTR_ID, ATTR_DESCRIPTION, ATTR_VALUE);
            AttrCndFilter condFilter = new AttrCndFilter();
            // Only the two literal ids 24 and 26 are selected, and both become rows under the
            // Policy category.
            condFilter[ATTR_ID].is_in(24, 26);
            AttrVector aVector = sb.get_objects(0, getFilter, condFilter);

            foreach (AttrObject attribute in aVector)
            {
                DefaultSetting defSetting = new DefaultSetting();
                defSetting.Name = (string)attribute[ATTR_DESCRIPTION];
                defSetting.Value = Convert.ToString(attribute[ATTR_VALUE]);
                defSetting.Category = "Policy";

                defaultSettings.Add(defSetting);
            }
            return defaultSettings;
        }
    }
}
