/*
 * Builds flat ADO.NET tables for reports on poll templates, MO templates and node templates, on
 * their group and class memberships, and on poll-server limits, and leaves each result on a shared
 * DsDataReader. Each reporting method replaces dataReader.m_datatable with a new named table and
 * writes one row per leaf of a nested hierarchy (template, poll template, threshold set, threshold
 * item, or template and group/class). It then attaches the table to dataReader.m_dataset and sets
 * dataReader.m_ie to that table's row enumerator for the reader to walk. Template lists come from
 * the getPollTemplates, getMOTemplates and getNodeTemplates helpers, while NMGroup and NMClass
 * provide lookups that turn id vectors into id and path-name pairs through SharedBuffer queries.
 * The poll-server report combines configuration limits read from a SharedBuffer with live counters
 * fetched over a PollServer connection. Every method logs its start and finish, and on failure
 * logs the exception and rethrows it.
 */
using Microsoft.ReportingServices.DataProcessing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;

using NMDB;


namespace CALVENEX.RS.Extensions.DataExtensions
{
    /// <summary>
    /// The helpers hold no state of their own and write their results into fields of the
    /// DsDataReader passed in (m_datatable, m_dataRow, m_dataset, m_ie). The reader is therefore
    /// the only state shared between calls, and each call overwrites the m_datatable and m_ie left
    /// by the previous one.
    /// </summary>
    static class DsPolicyManagerReporting
    {

        /// <summary>
        /// overview on poll templates
        /// </summary>
        internal static void getPollTemplatesOverviewDataSet(DsDataReader dataReader)
        {
            // Emits one row per threshold item, with fallback rows so that every poll template
            // appears at least once. For example, a template with two threshold sets, one holding
            // three items and one empty, yields 3 + 1 = 4 rows, and a template with no threshold
            // sets yields exactly one row.
            try
            {
                // Start and finish messages are tagged with the declaring class name, whereas the
                // catch block tags errors with the method name.
                dataReader.logfile.infoLog("getPollTemplatesOverviewDataSet() started", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);

                // The table name is the key under which the table is found in m_dataset. Assigning
                // a new DataTable here drops the reader's reference to any table an earlier call
                // built, but that table remains in m_dataset.
                dataReader.m_datatable = new DataTable("HT_POLLTEMPLATES_OVERVIEW");
                dataReader.m_datatable.Columns.Add("Id", typeof(int));
                dataReader.m_datatable.Columns.Add("Caption", typeof(string));
                dataReader.m_datatable.Columns.Add("Comment", typeof(string));
                dataReader.m_datatable.Columns.Add("Alias", typeof(string));
                dataReader.m_datatable.Columns.Add("PollingType", typeof(string));
                dataReader.m_datatable.Columns.Add("Status", typeof(string));

                // In rows for templates without threshold sets, the threshold-set columns stay
                // DBNull because NewRow leaves unassigned columns at their default.
                dataReader.m_datatable.Columns.Add("ThresholdsetId", typeof(int));
                dataReader.m_datatable.Columns.Add("ThresholdsetCaption", typeof(string));

                // Trigger and reset values are stored as doubles and the threshold itself as text.
                // The DataRow setter converts assigned values to these column types and throws if
                // it cannot.
                dataReader.m_datatable.Columns.Add("ThresholdsetItemTriggerValue", typeof(double));
                dataReader.m_datatable.Columns.Add("ThresholdsetItemResetValue", typeof(double));
                dataReader.m_datatable.Columns.Add("ThresholdsetItemThresholdValue", typeof(string));
                dataReader.m_datatable.Columns.Add("ThresholdsetItemColor", typeof(string));

                // get poll templates
                List<PollTemplate> pollTemplates = PollTemplate.getPollTemplates(dataReader);

                // Every row below comes from this list, so an empty list still yields an empty
                // table that is attached to m_dataset. Each template takes one of three branches:
                // with items it emits one row per item, each empty threshold set gets one gray
                // fallback row, and a template with no threshold sets gets one gray fallback row
                // for the template alone.
                foreach (PollTemplate pollTemplate in pollTemplates)
                {
                    if (pollTemplate.ThresholdSets.Count > 0)
                    {
                        foreach (ThresholdSet thresholdSet in pollTemplate.ThresholdSets)
                        {
                            // An empty threshold set still gets a row, so its id and caption
                            // appear in the report even without items.
                            if (thresholdSet.Items.Count > 0)
                            {
                                foreach (ThresholdSetItem thresholdSetItem in thresholdSet.Items)
                                {
                                    // m_dataRow is reused as scratch space. NewRow returns a
                                    // detached row with this table's schema, and the row becomes
                                    // part of the table only at Rows.Add.
                                    dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                                    dataReader.m_dataRow["Id"] = pollTemplate.Id;
                                    dataReader.m_dataRow["Caption"] = pollTemplate.Caption;
                                    dataReader.m_dataRow["Comment"] = pollTemplate.Comment;
                                    dataReader.m_dataRow["Alias"] = pollTemplate.Alias;
                                    dataReader.m_dataRow["PollingType"] = pollTemplate.PollingType;
                                    dataReader.m_dataRow["Status"] = pollTemplate.Status;

                                    dataReader.m_dataRow["ThresholdsetId"] = thresholdSet.Id;
                                    dataReader.m_dataRow["ThresholdsetCaption"] = thresholdSet.Caption;

                                    dataReader.m_dataRow["ThresholdsetItemTriggerValue"] = thresholdSetItem.TriggerValue;
                                    dataReader.m_dataRow["ThresholdsetItemResetValue"] = thresholdSetItem.ResetValue;
                                    dataReader.m_dataRow["ThresholdsetItemThresholdValue"] = thresholdSetItem.Threshold;
                                    dataReader.m_dataRow["ThresholdsetItemColor"] = thresholdSetItem.Color;

                                    // Rows.Add attaches the filled row. A row created by NewRow
                                    // but never added does not appear in the table.
                                    dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
                                }
                            }
                            else
                            {
                                // Fallback row for an empty threshold set: the template and set
                                // columns are filled, and the trigger, reset and threshold columns
                                // stay DBNull.
                                dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                                dataReader.m_dataRow["Id"] = pollTemplate.Id;
                                dataReader.m_dataRow["Caption"] = pollTemplate.Caption;
                                dataReader.m_dataRow["Comment"] = pollTemplate.Comment;
                                dataReader.m_dataRow["Alias"] = pollTemplate.Alias;
                                dataReader.m_dataRow["PollingType"] = pollTemplate.PollingType;
                                dataReader.m_dataRow["Status"] = pollTemplate.Status;

                                dataReader.m_dataRow["ThresholdsetId"] = thresholdSet.Id;
                                dataReader.m_dataRow["ThresholdsetCaption"] = thresholdSet.Caption;

                                // The color gray marks rows that have no threshold item, which
                                // distinguishes them from rows whose color comes from a configured
                                // item.
                                dataReader.m_dataRow["ThresholdsetItemColor"] = "gray";

                                dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
                            }
                        }
                    }
                    else
                    {
                        // Fallback row for a template with no threshold sets: only the template
                        // columns and the color are set, so ThresholdsetId, ThresholdsetCaption
                        // and all item values stay DBNull.
                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                        dataReader.m_dataRow["Id"] = pollTemplate.Id;
                        dataReader.m_dataRow["Caption"] = pollTemplate.Caption;
                        dataReader.m_dataRow["Comment"] = pollTemplate.Comment;
                        dataReader.m_dataRow["Alias"] = pollTemplate.Alias;
                        dataReader.m_dataRow["PollingType"] = pollTemplate.PollingType;
                        dataReader.m_dataRow["Status"] = pollTemplate.Status;

                        dataReader.m_dataRow["ThresholdsetItemColor"] = "gray";

                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
                    }
                }

                // A DataSet rejects a second table with the same name by throwing
                // DuplicateNameException. Running this method twice against the same m_dataset
                // therefore fails here.
                dataReader.m_dataset.Tables.Add(dataReader.m_datatable);

                // m_ie is set last, after the table is complete and attached, and it replaces
                // whatever enumerator an earlier call left on the reader.
                dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

                dataReader.logfile.infoLog("getPollTemplatesOverviewDataSet() finished", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);
            }
            catch (Exception e)
            {
                // The full exception text is logged before rethrowing, so the failure reaches both
                // the log and the caller. m_datatable may then hold a partly filled table that was
                // never attached to m_dataset.
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, MethodBase.GetCurrentMethod().Name, 0);
                throw e;
            }
        }


        /// <summary>
        /// overview on mo templates
        /// </summary>
        internal static void getMOTemplatesOverviewDataSet(DsDataReader dataReader)
        {
            // Flattens MO templates down to threshold items, writing one row per combination of MO
            // template, poll template, threshold set and item. There are no fallback rows here, so
            // an MO template with no poll templates, or whose poll templates hold no threshold
            // items, contributes no rows. For example, one poll template with sets of 2 and 0
            // items gives 2 rows.
            try
            {
                dataReader.logfile.infoLog("getMOTemplatesOverviewDataSet() started", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);

                dataReader.m_datatable = new DataTable("HT_MOTEMPLATES_OVERVIEW");
                // Unprefixed columns describe the MO template itself; the prefixed groups that
                // follow repeat the poll template and threshold data on every row.
                dataReader.m_datatable.Columns.Add("Id", typeof(int));
                dataReader.m_datatable.Columns.Add("Name", typeof(string));
                dataReader.m_datatable.Columns.Add("Description", typeof(string));
                dataReader.m_datatable.Columns.Add("Status", typeof(string));
                dataReader.m_datatable.Columns.Add("MOType", typeof(string));

                // Poll template columns are prefixed so they do not collide with the MO template's
                // own Id and Status columns.
                dataReader.m_datatable.Columns.Add("PollTemplateId", typeof(int));
                dataReader.m_datatable.Columns.Add("PollTemplateCaption", typeof(string));
                dataReader.m_datatable.Columns.Add("PollTemplateComment", typeof(string));
                dataReader.m_datatable.Columns.Add("PollTemplateAlias", typeof(string));
                dataReader.m_datatable.Columns.Add("PollTemplatePollingType", typeof(string));
                dataReader.m_datatable.Columns.Add("PollTemplateStatus", typeof(string));

                // The threshold-set and item columns match the poll-template overview, so both
                // tables expose threshold data under the same names.
                dataReader.m_datatable.Columns.Add("ThresholdsetId", typeof(int));
                dataReader.m_datatable.Columns.Add("ThresholdsetCaption", typeof(string));

                dataReader.m_datatable.Columns.Add("ThresholdsetItemTriggerValue", typeof(double));
                dataReader.m_datatable.Columns.Add("ThresholdsetItemResetValue", typeof(double));
                dataReader.m_datatable.Columns.Add("ThresholdsetItemThresholdValue", typeof(string));
                dataReader.m_datatable.Columns.Add("ThresholdsetItemColor", typeof(string));

                // get mo templates
                List<MOTemplate> moTemplates = MOTemplate.getMOTemplates(dataReader);

                // Four nested loops; the row count is the number of threshold items reachable from
                // each MO template.
                foreach (MOTemplate moTemplate in moTemplates)
                {
                    foreach (PollTemplate pollTemplate in moTemplate.PollTemplates)
                    {
                        foreach (ThresholdSet thresholdSet in pollTemplate.ThresholdSets)
                        {                            
                            foreach (ThresholdSetItem thresholdSetItem in thresholdSet.Items)
                        {
                            // Each row follows the same NewRow, assign, Rows.Add sequence as the
                            // poll-template overview.
                            dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                            dataReader.m_dataRow["Id"] = moTemplate.Id;
                            dataReader.m_dataRow["Name"] = moTemplate.Name;
                            dataReader.m_dataRow["Description"] = moTemplate.Description;
                            dataReader.m_dataRow["Status"] = moTemplate.Status;
                            // DataRow column lookup by name falls back to a case-insensitive
                            // match, so "MoType" reaches the "MOType" column declared above.
                            dataReader.m_dataRow["MoType"] = moTemplate.MoType;

                            dataReader.m_dataRow["PollTemplateId"] = pollTemplate.Id;
                            dataReader.m_dataRow["PollTemplateCaption"] = pollTemplate.Caption;
                            dataReader.m_dataRow["PollTemplateComment"] = pollTemplate.Comment;
                            dataReader.m_dataRow["PollTemplateAlias"] = pollTemplate.Alias;
                            dataReader.m_dataRow["PollTemplatePollingType"] = pollTemplate.PollingType;
                            dataReader.m_dataRow["PollTemplateStatus"] = pollTemplate.Status;

                            dataReader.m_dataRow["ThresholdsetId"] = thresholdSet.Id;
                            dataReader.m_dataRow["ThresholdsetCaption"] = thresholdSet.Caption;

                            dataReader.m_dataRow["ThresholdsetItemTriggerValue"] = thresholdSetItem.TriggerValue;
                            dataReader.m_dataRow["ThresholdsetItemResetValue"] = thresholdSetItem.ResetValue;
                            dataReader.m_dataRow["ThresholdsetItemThresholdValue"] = thresholdSetItem.Threshold;
                            dataReader.m_dataRow["ThresholdsetItemColor"] = thresholdSetItem.Color;

                            dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);

                        }
                    }
                    }
                }

                // As in the other methods, adding this table to the same m_dataset a second time
                // throws because the name already exists.
                dataReader.m_dataset.Tables.Add(dataReader.m_datatable);

                // The reader iterates the finished row set through m_ie.
                dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

                dataReader.logfile.infoLog("getMOTemplatesOverviewDataSet() finished", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);
            }
            catch (Exception e)
            {
                // The exception is logged with this method's name and then rethrown to the caller.
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, MethodBase.GetCurrentMethod().Name, 0);
                throw e;
            }
        }


        /// <summary>
        /// overview on node templates
        /// </summary>
        internal static void getNodeTemplatesOverviewDataSet(DsDataReader dataReader)
        {
            // Adds one more level to the hierarchy: node template, MO template, poll template,
            // threshold set and item, with one row per item. The row count is the product of
            // branch sizes. For example, a node template with 2 MO templates, each holding 1 poll
            // template with one set of 3 items, gives 2 × 3 = 6 rows, and branches with no items
            // at any level contribute nothing.
            try
            {
                dataReader.logfile.infoLog("getNodeTemplatesOverviewDataSet() started", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);

                dataReader.m_datatable = new DataTable("HT_NODETEMPLATES_OVERVIEW");
                // The unprefixed columns carry the node template; MO and poll template values use
                // prefixed columns so each level keeps its own Id, Name and Status.
                dataReader.m_datatable.Columns.Add("Id", typeof(int));
                dataReader.m_datatable.Columns.Add("Name", typeof(string));
                dataReader.m_datatable.Columns.Add("Description", typeof(string));
                dataReader.m_datatable.Columns.Add("Status", typeof(string));

                dataReader.m_datatable.Columns.Add("MOTemplateId", typeof(int));
                dataReader.m_datatable.Columns.Add("MOTemplateName", typeof(string));
                dataReader.m_datatable.Columns.Add("MOTemplateDescription", typeof(string));
                dataReader.m_datatable.Columns.Add("MOTemplateStatus", typeof(string));
                dataReader.m_datatable.Columns.Add("MOTemplateMOType", typeof(string));

                dataReader.m_datatable.Columns.Add("PollTemplateId", typeof(int));
                dataReader.m_datatable.Columns.Add("PollTemplateCaption", typeof(string));
                dataReader.m_datatable.Columns.Add("PollTemplateComment", typeof(string));
                dataReader.m_datatable.Columns.Add("PollTemplateAlias", typeof(string));
                dataReader.m_datatable.Columns.Add("PollTemplatePollingType", typeof(string));
                dataReader.m_datatable.Columns.Add("PollTemplateStatus", typeof(string));

                dataReader.m_datatable.Columns.Add("ThresholdsetId", typeof(int));
                dataReader.m_datatable.Columns.Add("ThresholdsetCaption", typeof(string));

                dataReader.m_datatable.Columns.Add("ThresholdsetItemTriggerValue", typeof(double));
                dataReader.m_datatable.Columns.Add("ThresholdsetItemResetValue", typeof(double));
                dataReader.m_datatable.Columns.Add("ThresholdsetItemThresholdValue", typeof(string));
                dataReader.m_datatable.Columns.Add("ThresholdsetItemColor", typeof(string));

                // get node templates
                List<NodeTemplate> nodeTemplates = NodeTemplate.getNodeTemplates(dataReader);

                // Node templates without MO templates, poll templates, threshold sets or items
                // produce no rows, because no fallback row is written at any level.
                foreach (NodeTemplate nodeTemplate in nodeTemplates)
                {
                    foreach (MOTemplate moTemplate in nodeTemplate.MoTemplates)
                    {
                        foreach (PollTemplate pollTemplate in moTemplate.PollTemplates)
                        {
                            foreach (ThresholdSet thresholdSet in pollTemplate.ThresholdSets)  
                        {
                                foreach (ThresholdSetItem thresholdSetItem in thresholdSet.Items)
                        {
                            // A new detached row is created for each threshold item and filled
                            // from all four enclosing objects.
                            dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                            dataReader.m_dataRow["Id"] = nodeTemplate.Id;
                            dataReader.m_dataRow["Name"] = nodeTemplate.Name;
                            dataReader.m_dataRow["Description"] = nodeTemplate.Description;
                            dataReader.m_dataRow["Status"] = nodeTemplate.Status;

                            dataReader.m_dataRow["MOTemplateId"] = moTemplate.Id;
                            dataReader.m_dataRow["MOTemplateName"] = moTemplate.Name;
                            dataReader.m_dataRow["MOTemplateDescription"] = moTemplate.Description;
                            dataReader.m_dataRow["MOTemplateStatus"] = moTemplate.Status;
                            // The case-insensitive fallback of column lookup resolves
                            // "MOTemplateMoType" to the "MOTemplateMOType" column.
                            dataReader.m_dataRow["MOTemplateMoType"] = moTemplate.MoType;

                            dataReader.m_dataRow["PollTemplateId"] = pollTemplate.Id;
                            dataReader.m_dataRow["PollTemplateCaption"] = pollTemplate.Caption;
                            dataReader.m_dataRow["PollTemplateComment"] = pollTemplate.Comment;
                            dataReader.m_dataRow["PollTemplateAlias"] = pollTemplate.Alias;
                            dataReader.m_dataRow["PollTemplatePollingType"] = pollTemplate.PollingType;
                            dataReader.m_dataRow["PollTemplateStatus"] = pollTemplate.Status;

                            dataReader.m_dataRow["ThresholdsetId"] = thresholdSet.Id;
                            dataReader.m_dataRow["ThresholdsetCaption"] = thresholdSet.Caption;

                            dataReader.m_dataRow["ThresholdsetItemTriggerValue"] = thresholdSetItem.TriggerValue;
                            dataReader.m_dataRow["ThresholdsetItemResetValue"] = thresholdSetItem.ResetValue;
                            dataReader.m_dataRow["ThresholdsetItemThresholdValue"] = thresholdSetItem.Threshold;
                            dataReader.m_dataRow["ThresholdsetItemColor"] = thresholdSetItem.Color;

                            dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);

                        }
                    }
                    }
                    }
                }

                // The table is attached only after all nested loops finish, so the dataset never
                // holds a half-built node template table unless the add itself fails.
                dataReader.m_dataset.Tables.Add(dataReader.m_datatable);

                // Setting m_ie last leaves the reader positioned before the first row of this
                // table.
                dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

                dataReader.logfile.infoLog("getNodeTemplatesOverviewDataSet() finished", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown, so the caller sees the failure after it is
                // recorded.
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, MethodBase.GetCurrentMethod().Name, 0);
                throw e;
            }
        }

        /// <summary>
        /// overview on node templates and node groups
        /// </summary>
        internal static void getNodeGroupNodeTemplatesOverviewDataSet(DsDataReader dataReader)
        {
            // Lists node-template group memberships with one row per pair of node template and
            // group. A template in three groups gives three rows, and a template in no group gives
            // none.
            try
            {
                dataReader.logfile.infoLog("getNodeGroupNodeTemplatesOverviewDataSet() started", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);

                dataReader.m_datatable = new DataTable("HT_NODEGROUP_NODETEMPLATES_OVERVIEW");
                // Unlike the node template overview, this table has no Status column; it carries
                // only the template identity and the group id and name.
                dataReader.m_datatable.Columns.Add("Id", typeof(int));
                dataReader.m_datatable.Columns.Add("Name", typeof(string));
                dataReader.m_datatable.Columns.Add("Description", typeof(string));
				dataReader.m_datatable.Columns.Add("NodeGroupId", typeof(int));
                dataReader.m_datatable.Columns.Add("NodeGroupName", typeof(string));

                // get node templates
                List<NodeTemplate> nodeTemplates = NodeTemplate.getNodeTemplates(dataReader);

                foreach (NodeTemplate nodeTemplate in nodeTemplates)
                {
                    // NodeGroups holds NMGroup objects. When they are built by
                    // NMGroup.getNMGroupsbyId, their Name is a parent/name path.
                    foreach (NMGroup nodeGroup in nodeTemplate.NodeGroups)
                    {
                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                        dataReader.m_dataRow["Id"] = nodeTemplate.Id;
                        dataReader.m_dataRow["Name"] = nodeTemplate.Name;
                        dataReader.m_dataRow["Description"] = nodeTemplate.Description;

						dataReader.m_dataRow["NodeGroupId"] = nodeGroup.Id;
                        dataReader.m_dataRow["NodeGroupName"] = nodeGroup.Name;

                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
                    }
                }

                // The table is attached under its own name, so it can sit in the same m_dataset as
                // the other overview tables.
                dataReader.m_dataset.Tables.Add(dataReader.m_datatable);

                dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

                dataReader.logfile.infoLog("getNodeGroupNodeTemplatesOverviewDataSet() finished", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);
            }
            catch (Exception e)
            {
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, MethodBase.GetCurrentMethod().Name, 0);
                throw e;
            }
        }

        /// <summary>
        /// Lists node-template class assignments with one row per pair of node template and class.
        /// Templates without classes produce no rows.
        /// </summary>
        internal static void getClassNodeTemplatesOverviewDataset(DsDataReader dataReader)
        {
            dataReader.m_datatable = new DataTable("HT_CLASS_NODETEMPLATES_OVERVIEW");

            try
            {
                dataReader.logfile.infoLog("getClassNodeTemplatesOverviewDataset() started", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);

                dataReader.m_datatable = new DataTable("HT_CLASS_NODETEMPLATES_OVERVIEW");
                dataReader.m_datatable.Columns.Add("Id", typeof(int));
                dataReader.m_datatable.Columns.Add("Name", typeof(string));
                dataReader.m_datatable.Columns.Add("Description", typeof(string));
                dataReader.m_datatable.Columns.Add("ClassId", typeof(int));
                dataReader.m_datatable.Columns.Add("ClassName", typeof(string));

                // get node templates
                List<NodeTemplate> nodeTemplates = NodeTemplate.getNodeTemplates(dataReader);

                foreach (NodeTemplate nodeTemplate in nodeTemplates)
                {
                    // NmClasses holds NMClass objects, and ClassName receives the NMClass Name,
                    // which getNMClassbyId builds as parent/name.
                    foreach (NMClass nodeClass in nodeTemplate.NmClasses)
                    {
                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                        dataReader.m_dataRow["Id"] = nodeTemplate.Id;
                        dataReader.m_dataRow["Name"] = nodeTemplate.Name;
                        dataReader.m_dataRow["Description"] = nodeTemplate.Description;

                        dataReader.m_dataRow["ClassId"] = nodeClass.Id;
                        dataReader.m_dataRow["ClassName"] = nodeClass.Name;

                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
                    }
                }

                // The attached table and m_ie follow the same pattern as the other overview
                // methods.
                dataReader.m_dataset.Tables.Add(dataReader.m_datatable);

                dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

                dataReader.logfile.infoLog("getClassNodeTemplatesOverviewDataset() finished", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);
            }
            catch (Exception e)
            {
                // Errors are logged with the method name and rethrown.
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, MethodBase.GetCurrentMethod().Name, 0);
                throw e;
            }
        }

        /// <summary>
        /// overview on mo templates and mo groups
        /// </summary>
        internal static void getMOGroupMOTemplatesOverviewDataSet(DsDataReader dataReader)
        {
            // Lists MO-template group memberships with one row per pair of MO template and group.
            // MO templates in no group produce no rows.
            try
            {
                dataReader.logfile.infoLog("getMOGroupMOTemplatesOverviewDataSet() started", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);

                dataReader.m_datatable = new DataTable("HT_MOGROUP_MOTEMPLATES_OVERVIEW");
                dataReader.m_datatable.Columns.Add("Id", typeof(int));
                dataReader.m_datatable.Columns.Add("Name", typeof(string));
                dataReader.m_datatable.Columns.Add("Description", typeof(string));

                // Group columns are prefixed MOGroup, whereas the node-group overview uses
                // NodeGroup for the same kind of data.
                dataReader.m_datatable.Columns.Add("MOGroupId", typeof(int));
                dataReader.m_datatable.Columns.Add("MOGroupName", typeof(string));

                // get mo templates
                List<MOTemplate> moTemplates = MOTemplate.getMOTemplates(dataReader);

                foreach (MOTemplate moTemplate in moTemplates)
                {
                    // Each MoGroups entry is an NMGroup, so MOGroupName is whatever Name that
                    // object holds, a parent/name path when it is built by getNMGroupsbyId.
                    foreach (NMGroup moGroup in moTemplate.MoGroups)
                    {
                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                        dataReader.m_dataRow["Id"] = moTemplate.Id;
                        dataReader.m_dataRow["Name"] = moTemplate.Name;
                        dataReader.m_dataRow["Description"] = moTemplate.Description;

                        dataReader.m_dataRow["MOGroupId"] = moGroup.Id;
                        dataReader.m_dataRow["MOGroupName"] = moGroup.Name;

                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
                    }
                }

                // The table is attached once all memberships are written.
                dataReader.m_dataset.Tables.Add(dataReader.m_datatable);

                dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

                dataReader.logfile.infoLog("getMOGroupMOTemplatesOverviewDataSet() finished", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);
            }
            catch (Exception e)
            {
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, MethodBase.GetCurrentMethod().Name, 0);
                // The exception is rethrown after logging, so the reader never receives a partly
                // built membership table through m_ie.
                throw e;
            }
        }

        /// <summary>
        /// Lists MO-template class assignments with one row per pair of MO template and class,
        /// using the same columns as the node-template class overview.
        /// </summary>
        internal static void getClassMOTemplatesOverviewDataSet(DsDataReader dataReader)
        {
            try
            {
                dataReader.logfile.infoLog("getClassMOTemplatesOverviewDataSet() started", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);

                dataReader.m_datatable = new DataTable("HT_CLASS_MOTEMPLATES_OVERVIEW");
                dataReader.m_datatable.Columns.Add("Id", typeof(int));
                dataReader.m_datatable.Columns.Add("Name", typeof(string));
                dataReader.m_datatable.Columns.Add("Description", typeof(string));
                dataReader.m_datatable.Columns.Add("ClassId", typeof(int));
                dataReader.m_datatable.Columns.Add("ClassName", typeof(string));

                // get mo templates
                List<MOTemplate> moTemplates = MOTemplate.getMOTemplates(dataReader);

                foreach (MOTemplate moTemplate in moTemplates)
                {
                    // Class id and name come from the NMClass objects held by the MO template.
                    foreach (NMClass nodeClass in moTemplate.NmClasses)
                    {
                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                        dataReader.m_dataRow["Id"] = moTemplate.Id;
                        dataReader.m_dataRow["Name"] = moTemplate.Name;
                        dataReader.m_dataRow["Description"] = moTemplate.Description;

                        dataReader.m_dataRow["ClassId"] = nodeClass.Id;
                        dataReader.m_dataRow["ClassName"] = nodeClass.Name;

                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
                    }
                }

                // Adding this table to a dataset that already holds a table of the same name
                // throws.
                dataReader.m_dataset.Tables.Add(dataReader.m_datatable);

                dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

                dataReader.logfile.infoLog("getClassMOTemplatesOverviewDataSet() finished", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);
            }
            catch (Exception e)
            {
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, MethodBase.GetCurrentMethod().Name, 0);
                throw e;
            }
        }


        /// <summary>
        /// overview on PollServer status and configuration
        /// </summary>
        internal static void getPollServerOverviewDataSet(DsDataReader dataReader)
        {
            // Builds a three-column table of name, value and type. It first writes one "Policy
            // Configuration" row per configuration object read from the shared buffer, then five
            // "Current Values" rows computed from live PollServer counters. The limits read in the
            // first part feed the "count / limit" strings of the second part, so the configuration
            // query must run first.
            try
            {
                dataReader.logfile.infoLog("getPollServerOverviewDataSet() started", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);

                // All values are stored as text, so counts and "x / y" strings share one Value
                // column.
                dataReader.m_datatable = new DataTable("HT_POLLSERVER_OVERVIEW");
                dataReader.m_datatable.Columns.Add("Name", typeof(string));
                dataReader.m_datatable.Columns.Add("Value", typeof(string));
                dataReader.m_datatable.Columns.Add("Type", typeof(string));

                // get configuration attributes
                SharedBuffer cmdbApi = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerGlobalInt");
                AttrGetFilter _pollPropsFilter = new AttrGetFilter();
                // The loop below tells the two classes apart by CLASSID.
                _pollPropsFilter.Props(1, (int)ObjectProps.NAME, (int)ObjectProps.CLASSID,
                                          (int)AttrProps.POLLSERVER_TEMPLATE_POLL_LIMIT,
                                          (int)AttrProps.POLLSERVER_LOGICALMO_LIMIT);

                // Restricts the query to objects whose CLASSID is the POLLSERVER class or the
                // SERVER_GLOBAL_INT class.
                AttrCndFilter _condition = new AttrCndFilter();
                _condition[1].is_in((int)ObjectProps.CLASSID, new object[] { (int)_classIds.POLLSERVER,
                                    (int)_classIds.SERVER_GLOBAL_INT});

                // Each returned AttrObject carries the name, the class id and both requested limit
                // attributes.
                AttrVector datas = cmdbApi.get_objects(0, _pollPropsFilter, _condition);

                // Both limits default to 0, so if no object of the matching class comes back, the
                // later rows show "n / 0". If several objects share a class, the value from the
                // last one read wins.
                int templatePollLimit = 0;
                int logicalMoLimit = 0;

                foreach (AttrObject attr in datas)
                {
                    // POLLSERVER objects supply the template poll limit.
                    if ((int)attr[(int)ObjectProps.CLASSID] == (int)_classIds.POLLSERVER)
                    {
                        templatePollLimit = (int)attr[(int)AttrProps.POLLSERVER_TEMPLATE_POLL_LIMIT];

                    }
                    else if((int)attr[(int)ObjectProps.CLASSID] == (int)_classIds.SERVER_GLOBAL_INT)
                    {
                        // SERVER_GLOBAL_INT objects supply the logical MO limit.
                        logicalMoLimit = (int)attr[(int)AttrProps.POLLSERVER_LOGICALMO_LIMIT];
                    }

                    // Every returned object, whatever its class, also gets its own configuration
                    // row.
                    dataReader.m_dataRow = dataReader.m_datatable.NewRow();

                    dataReader.m_dataRow["Name"] = (string)attr[(int)ObjectProps.NAME];
                    dataReader.m_dataRow["Value"] = ((int)attr[(int)attr[(int)ObjectProps.CLASSID] == (int)_classIds.SERVER_GLOBAL_INT ? (int)AttrProps.POLLSERVER_LOGICALMO_LIMIT : (int)AttrProps.POLLSERVER_TEMPLATE_POLL_LIMIT]).ToString ();
                    dataReader.m_dataRow["Type"] = "Policy Configuration";

                    dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);

                }

                // get policy manager attributes
                dataReader.logfile.infoLog("getPollServerOverviewDataSet() connect to PollServer on host '"
                    + dataReader.nmdbsrvname + "'", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);
                // Connects to the PollServer on dataReader.nmdbsrvname rather than on
                // dataReader.srv. The using blocks dispose the connection and the info object once
                // the rows are built.
                using (PollServer ps = PollServer.connect(dataReader.nmdbsrvname, 0))
                {
                    using (AttrObject polServerInfos = new AttrObject())
                    {
                        // getPolicyInfo fills polServerInfos in place. The rows below read its
                        // counters by PolicyManagerAttributes index and cast them to int.
                        ps.getPolicyInfo(polServerInfos);

                        // For example, 80 active template poll entries with a template poll limit
                        // of 100 show as "80 / 100".
                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();
                        dataReader.m_dataRow["Name"] = "Number of active template based poll entries:";
                        dataReader.m_dataRow["Value"] = ((int)polServerInfos[(int)PolicyManagerAttributes.POLICY_TEMPLATEPOLLPOLICIES_ACTIVE]).ToString() + " / "
                            + templatePollLimit.ToString();
                        dataReader.m_dataRow["Type"] = "Current Values";
                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);

                        // The exceeded and total template counters are shown as bare numbers
                        // without a limit.
                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();
                        dataReader.m_dataRow["Name"] = "Number of 'Exceeded' template based poll entries:";
                        dataReader.m_dataRow["Value"] = ((int)polServerInfos[(int)PolicyManagerAttributes.POLICY_TEMPLATEPOLLPOLICIES_EXCEEDED]).ToString();
                        dataReader.m_dataRow["Type"] = "Current Values";
                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);

                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();
                        dataReader.m_dataRow["Name"] = "Total number of template based poll entries:";
                        dataReader.m_dataRow["Value"] = ((int)polServerInfos[(int)PolicyManagerAttributes.POLICY_TEMPLATEPOLLPOLICIES_TOTAL]).ToString();
                        dataReader.m_dataRow["Type"] = "Current Values";
                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);

                        // Pairs the explicit-policy total with logicalMoLimit; for example, 120
                        // against a limit of 150 shows as "120 / 150".
                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();
                        dataReader.m_dataRow["Name"] = "Number of poll entries resulting from policy definitions:";
                        dataReader.m_dataRow["Value"] = 
                            ((int)polServerInfos[(int)PolicyManagerAttributes.POLICY_ALLEXPLICITPOLICIES_TOTAL]).ToString() + " / "
                            + logicalMoLimit.ToString();
                        dataReader.m_dataRow["Type"] = "Current Values";
                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);

                        // The value is the explicit-policy total minus the template-poll total;
                        // for example, 120 − 100 shows as "20". The difference is written as is,
                        // with no lower bound at zero.
                        dataReader.m_dataRow = dataReader.m_datatable.NewRow();
                        dataReader.m_dataRow["Name"] = "Not created due to exceeded limit:";
                        dataReader.m_dataRow["Value"] = (
                            (int)polServerInfos[(int)PolicyManagerAttributes.POLICY_ALLEXPLICITPOLICIES_TOTAL]
                            - (int)polServerInfos[(int)PolicyManagerAttributes.POLICY_TEMPLATEPOLLPOLICIES_TOTAL]
                            ).ToString();
                        dataReader.m_dataRow["Type"] = "Current Values";
                        dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);

                        // Attaching the table and setting m_ie happen inside the using blocks. If
                        // connect or getPolicyInfo throws, the configuration rows already built
                        // never reach m_dataset.
                        dataReader.m_dataset.Tables.Add(dataReader.m_datatable);

                        dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

                        dataReader.logfile.infoLog("getPollServerOverviewDataSet() finished", dataReader.LOG_CAT, MethodBase.GetCurrentMethod().DeclaringType.Name, 0);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown, and the PollServer connection is disposed
                // by the using block as the exception leaves it.
                dataReader.logfile.errorLog(e.ToString(), dataReader.LOG_CAT, MethodBase.GetCurrentMethod().Name, 0);
                throw e;
            }
        }
    }

    /// <summary>
    /// Holds a group's id and display name. Name is a parent/name path when the object is built by
    /// getNMGroupsbyId.
    /// </summary>
    class NMGroup
    {
        private Int32 _id;
        public Int32 Id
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

        /// <summary>
        /// create nmgroups for given ids
        /// </summary>
        internal static List<NMGroup> getNMGroupsbyId(DsDataReader dataReader, AttrVector ids)
        {
            // The result follows the order returned by get_objects and is empty if the query
            // matches nothing.
            List<NMGroup> groups = new List<NMGroup>();

            // get nmgroups
            SharedBuffer moGroupsApi = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerGroup");
            AttrGetFilter _groupPropsFilter = new AttrGetFilter();
            // The filter requests ID, NAME and PARENT, and all three are read below.
            _groupPropsFilter.Props(1, (int)ObjectProps.ID, (int)ObjectProps.NAME, (int)ObjectProps.PARENT);

            AttrCndFilter _condition = new AttrCndFilter();
            // Matches group objects against the id vector the caller passes in.
            _condition[1].eq(ids);

            AttrVector moGroups = moGroupsApi.get_objects(0, _groupPropsFilter, _condition);

            foreach (AttrObject attr in moGroups)
            {
                NMGroup tmpGroup = new NMGroup();
                tmpGroup.Id = (int)attr[(int)ObjectProps.ID];
                // The display name joins parent and name with a slash; for example, parent "Core"
                // and name "Routers" give "Core/Routers". A null parent gives "/Routers" because
                // string concatenation treats null as empty.
                tmpGroup.Name = (string)attr[(int)ObjectProps.PARENT] + "/" + (string)attr[(int)ObjectProps.NAME];
                groups.Add(tmpGroup);
            }

            return groups;
        }
    }

    /// <summary>
    /// Holds a class's id and display name, read from the class area of the shared buffer.
    /// </summary>
    class NMClass
    {
        private Int32 _id;
        public Int32 Id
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

        /// <summary>
        /// create nmclass for given ids
        /// </summary>
        internal static List<NMClass> getNMClassbyId(DsDataReader dataReader, AttrVector ids)
        {
            List<NMClass> nmClasses = new List<NMClass>();

            // get nmclasses
            SharedBuffer nmClassesApi = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerClass");
            AttrGetFilter _classPropsFilter = new AttrGetFilter();
            _classPropsFilter.Props(1, (int)ObjectProps.CLASSID, (int)ObjectProps.PARENT, (int)ObjectProps.NAME);

            AttrCndFilter _condition = new AttrCndFilter();
            // Matches class objects against the id vector the caller passes in.
            _condition[1].eq(ids);

            AttrVector nodeClasses = nmClassesApi.get_objects(0, _classPropsFilter, _condition);

            foreach (AttrObject attr in nodeClasses)
            {
                NMClass tmpNmClass = new NMClass();
                tmpNmClass.Id = (int)attr[(int)ObjectProps.ID];
                // Class names are built like group names; for example, parent "Network" and name
                // "Switch" give "Network/Switch".
                tmpNmClass.Name = (string)attr[(int)ObjectProps.PARENT] + "/" + (string)attr[(int)ObjectProps.NAME];
                nmClasses.Add(tmpNmClass);
            }

            // An empty list comes back when no class object matches.
            return nmClasses;
        }
    }
}
