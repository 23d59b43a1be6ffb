/*
 * These partial-class methods fill the reader's shared output state. Each one builds a fresh
 * DataTable in m_datatable, adds it to m_dataset and points m_ie at that table's row enumerator,
 * so the rows of the most recently built table are the ones iterated next. The caption and SLM
 * detail methods query the server and a CSlmAvail calculator, then write one row per data point
 * for each rule and state type that the run parameters allow. GetHealthDetail reads weights and a
 * severity-to-score mapping, computes availability per node, and stores per-node values in the
 * static nodenamePercentages. getHealthAvg only turns nodenamePercentages into rows, so it
 * reflects whatever the last GetHealthDetail run left there.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using NMDB;
using NMDatabaseInformationExtension;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader
    {
        /// <summary>
        /// The switch in the detail methods compares these members against the raw integer in
        /// slmdata THRESHOLD_EXCEEDED, so each value must match what the data carries. Any value
        /// not listed here is coloured White.
        /// </summary>
        private enum SlmThresholdState
        {
            RED = 1,
            YELLOW = 2,
            OK = 6
        }

        /// <summary>
        /// Builds the single-row HT_SLMCAPTION table. It reads every parameter stored for the given
        /// report run and picks out start, end, group and business-view values by parameter name.
        /// </summary>
        private void getSLMCaption(Int32 reportrunId)
        {
            // Replaces m_datatable; a table built earlier stays reachable only through m_dataset.
            this.m_datatable = new DataTable("HT_SLMCAPTION");
            this.m_datatable.Columns.Add("P_STARTTIME", Type.GetType("System.DateTime"));
            this.m_datatable.Columns.Add("P_ENDTIME", Type.GetType("System.DateTime"));
            this.m_datatable.Columns.Add("P_GROUPNAME", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_BVNAME", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_SLACONTRACT", Type.GetType("System.String"));

            AttrGetFilter getFilterCaption = new AttrGetFilter();
            AttrCndFilter cndFilterCaption = new AttrCndFilter();
            getFilterCaption.ObjectType = (int)NM.ObjectType.REPORTRUN;
            // Each object returned for this report run id is one name/value pair, read through
            // REPORTPARNAME and REPORTPARVALUE.
            cndFilterCaption[(int)NM.reportruns.ID].eq(reportrunId);

            AttrVector avCaptionPars = this.srv.get(getFilterCaption, cndFilterCaption);
            // These defaults stay empty when a parameter is absent. A missing STARTTIME or ENDTIME
            // therefore passes an empty string to DateTime.Parse below, which throws
            // FormatException.
            String starttime = "";
            String endtime = "";
            String groupname = "";
            String bvname = "";
            String slacontract = "";
            AttrVector avGroups = new AttrVector();

            for (int i = 0; i < avCaptionPars.size(); i++)
            {
                // Names are compared case-sensitively, and a later pair with the same name
                // overwrites an earlier one.
                if ((String)avCaptionPars[i][(int)NM.reportruns.REPORTPARNAME] == "STARTTIME")
                {
                    starttime = (String)avCaptionPars[i][(int)NM.reportruns.REPORTPARVALUE];
                    // Widens a midnight time written as " 0:0" to " 00:00" before the string is
                    // parsed with this.culture.
                    starttime = starttime.Replace(" 0:0", " 00:00");
                }
                else if ((String)avCaptionPars[i][(int)NM.reportruns.REPORTPARNAME] == "ENDTIME")
                {
                    endtime = (String)avCaptionPars[i][(int)NM.reportruns.REPORTPARVALUE];
                    endtime = endtime.Replace(" 0:0", " 00:00");
                }
                else if ((String)avCaptionPars[i][(int)NM.reportruns.REPORTPARNAME] == "slmgroupid")
                {
                    // The group name is looked up with the raw parameter string, while the
                    // contract and member nodes use the same value converted to Int32. A
                    // non-numeric value makes Convert.ToInt32 throw.
                    groupname = this.GetGroupNamesFromSB((String)avCaptionPars[i][(int)NM.reportruns.REPORTPARVALUE]);
                    slacontract = GetContractNameByGroupId(Convert.ToInt32(avCaptionPars[i][(int)NM.reportruns.REPORTPARVALUE]));
                    avGroups = getNodeIdsbyGroupID(Convert.ToInt32(avCaptionPars[i][(int)NM.reportruns.REPORTPARVALUE]));
                    foreach (AttrObject nodeid in avGroups)
                    {
                        // Appends each member node's name followed by ", ". For nodes A and B the
                        // result is "A, B, ", including the trailing separator.
                        bvname = bvname + this.GetNodeNameFromSB((Int32)nodeid[(int)NM.devices.ID]) + ", ";
                    }
                }
                else if ((String)avCaptionPars[i][(int)NM.reportruns.REPORTPARNAME] == "slmbsnsviewid")
                {
                    // This assignment replaces bvname, whereas slmgroupid appends to it, so the
                    // final text depends on the order in which the parameters are returned.
                    bvname = this.GetNodeNameFromSB(Convert.ToInt32(avCaptionPars[i][(int)NM.reportruns.REPORTPARVALUE]));
                }
            }

            this.m_dataRow = this.m_datatable.NewRow();
            // Both times are parsed with the reader's culture and stored as DateTime values.
            this.m_dataRow["P_STARTTIME"] = DateTime.Parse(starttime, this.culture);
            this.m_dataRow["P_ENDTIME"] = DateTime.Parse(endtime, this.culture);
            this.m_dataRow["P_GROUPNAME"] = groupname;
            this.m_dataRow["P_BVNAME"] = bvname;
            this.m_dataRow["P_SLACONTRACT"] = slacontract;
            this.m_datatable.Rows.Add(m_dataRow);
            this.m_dataset.Tables.Add(m_datatable);
            // From here on, reading the reader walks this one caption row.
            this.m_ie = this.m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Returns the six red and yellow threshold properties of the RULE object that matches both
        /// the rule id and the block duration. Returns null when nothing matches, and callers then
        /// substitute -1 placeholders.
        /// </summary>
        private AttrObject getThresholds4Rule(Int32 ruleId, Int32 durationType)
        {
            AttrGetFilter getFilter = new AttrGetFilter();
            AttrCndFilter cndFilter = new AttrCndFilter();
            getFilter.ObjectType = (int)NM.ObjectType.RULE;
            getFilter.Props((Int32)NM.rules.REDCOUNT,
                                                        (Int32)NM.rules.REDPERCENTAGE,
                                                        (Int32)NM.rules.REDSECONDS,
                                                        (Int32)NM.rules.YELLOWCOUNT,
                                                        (Int32)NM.rules.YELLOWPERCENTAGE,
                                                        (Int32)NM.rules.YELLOWSECONDS);

            cndFilter[(Int32)NM.rules.RULEID].eq(ruleId);
            cndFilter[(Int32)NM.rules.BLOCKDURATION].eq(durationType);

            AttrVector avThresholds = this.srv.get(getFilter, cndFilter);
            if (avThresholds.size() > 0)
            {
                // If several rule objects match, only the first is used.
                return avThresholds[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the column schema shared by the SLM detail tables. With groupTitle true it adds
        /// P_TITLE and P_BUSINESSVIEW. Rows that set those columns can only be added to a table
        /// built with groupTitle true; otherwise the DataRow indexer throws ArgumentException.
        /// </summary>
        private void SLMDatasetInit(String datasetName, Boolean groupTitle)
        {
            this.m_datatable = new DataTable(datasetName);
            this.m_datatable.Columns.Add("P_RULEDESCRIPTION", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_THRESHOLDTYPE", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_REDCOUNT", Type.GetType("System.Int32"));
            this.m_datatable.Columns.Add("P_REDPERCENTAGE", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_REDSECONDS", Type.GetType("System.Int32"));
            this.m_datatable.Columns.Add("P_YELLOWCOUNT", Type.GetType("System.Int32"));
            this.m_datatable.Columns.Add("P_YELLOWPERCENTAGE", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_YELLOWSECONDS", Type.GetType("System.Int32"));
            this.m_datatable.Columns.Add("P_TIMESTAMP", Type.GetType("System.DateTime"));
            this.m_datatable.Columns.Add("P_DURATION", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_DURATIONTYPE", Type.GetType("System.Int32"));
            this.m_datatable.Columns.Add("P_VALUESTRING", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_VALUE", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_COLOR", Type.GetType("System.String"));
            if (groupTitle)
            {
                this.m_datatable.Columns.Add("P_TITLE", Type.GetType("System.String"));
                this.m_datatable.Columns.Add("P_BUSINESSVIEW", Type.GetType("System.String"));
            }
        }

        /// <summary>
        /// Builds the grouped SLM detail table. Its name carries the duration code, so 2 gives
        /// "HT_SLMRECDETAIL2". It emits rows for the chosen group and for each id returned by
        /// getGroupSubGroupIds, and optionally for each node of every group.
        /// </summary>
        private void getSLMDetailRecursive(Int32 durationtype)
        {
            this.SLMDatasetInit("HT_SLMRECDETAIL" + durationtype, true);

            CSlmAvail Slm = null;
            // availInit sets up the CSlmAvail that is passed by reference. The same instance is
            // then reused for every group and node below.
            availInit(ref Slm);

            String sParam = "";
            Int32 groupid = 0;
            // getRunParameter reports whether the parameter exists; without slmgroupid, groupid
            // stays 0.
            if (getRunParameter("slmgroupid", out sParam, pParamList))
                groupid = Convert.ToInt32(sParam);

            getRunParameter("slmtypeid", out sParam, pParamList);
            // The comma-separated slmtypeid list becomes the state-type filter. Unlike the rule
            // filter, it is always built and never left null.
            AttrVector slmTypeIDs = this.getIdVctFstr(sParam, ",", true);

            getRunParameter("slmruleid", out sParam, pParamList);
            AttrVector slmRuleIDs = null;
            // A rule parameter of "0" or "" leaves slmRuleIDs null, which the detail method treats
            // as "all rules".
            if (sParam != "0" && sParam != "")
            {
                slmRuleIDs = this.getIdVctFstr(sParam, ",", true);
            }

            Int32 dispbvs = 0;
            // Only the value 1 turns on the per-node rows; a missing parameter leaves dispbvs at
            // 0.
            if (getRunParameter("dispbvs", out sParam, pParamList))
                dispbvs = Convert.ToInt32(sParam);

            AttrVector groupIDs = this.getGroupSubGroupIds(groupid);

            foreach (Int32 slmgroupid in groupIDs)
            {
                // Group-level rows come first. A node id of 0 makes the detail method calculate
                // for the SLAGR object of this group.
                getSLMDetailAVObject(Slm, durationtype, slmgroupid, 0, slmTypeIDs, slmRuleIDs, true);
                if (dispbvs == 1)
                {
                    AttrVector nodeids = getNodeIdsbyGroupID(slmgroupid);
                    foreach (AttrObject av in nodeids)
                    {
                        // Each member node is then passed as the node id, which switches the
                        // calculation to SBNODE for that node. The group id is still set on the
                        // calculator and used for the P_TITLE text.
                        getSLMDetailAVObject(Slm, durationtype, slmgroupid, (Int32)av[(int)NM.devices.ID], slmTypeIDs, slmRuleIDs, true);
                    }
                }
            }
            // The table is added only after all groups are processed, so it holds the rows of
            // every group in loop order.
            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = this.m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Queries the node shared buffer for SLAPROV.STAT objects whose BV_GROUPID contains the
        /// group id, fetching only NM.devices.ID. Callers read that id from each returned object.
        /// </summary>
        private AttrVector getNodeIdsbyGroupID(Int32 groupid)
        {
            SharedBuffer sb = SharedBufferFactory.connect(srv, "SharedBufferServerNode");
            AttrGetFilter getFilter = new AttrGetFilter();
            AttrCndFilter cndFilter = new AttrCndFilter();

            getFilter.Props((Int32)NM.devices.ID);
            cndFilter[(Int32)NM.slmmapgroupstat.BV_GROUPID].contains(groupid);

            return sb.get_objects((Int32)NM.SLAPROV.STAT, getFilter, cndFilter);
        }

        /// <summary>
        /// Delegates with addTitle false, so P_TITLE and P_BUSINESSVIEW are written as empty
        /// strings; the target table still needs those columns.
        /// </summary>
        private void getSLMDetailAVObject(CSlmAvail PAvail, Int32 durationtype, Int32 slmgroupid, Int32 slmbsnsviewid, AttrVector slmTypeIds, AttrVector slmRuleIds)
        {
            this.getSLMDetailAVObject(PAvail, durationtype, slmgroupid, slmbsnsviewid, slmTypeIds, slmRuleIds, false);
        }

        /// <summary>
        /// Calculates SLM data for one group or node and appends rows to m_datatable. It produces
        /// one row per data point for each rule that passes slmRuleIds and each state type listed
        /// in slmTypeIds.
        /// </summary>
        private void getSLMDetailAVObject(CSlmAvail PAvail, Int32 durationtype, Int32 slmgroupid, Int32 slmbsnsviewid, AttrVector slmTypeIds, AttrVector slmRuleIds, Boolean addTitle)
        {
            String title = "";
            String bvTitle = "";
            // Titles are resolved only when asked for, and only for ids that are not 0; otherwise
            // they stay "".
            if (addTitle)
            {
                if (slmbsnsviewid != 0)
                {
                    bvTitle = this.GetNodeNameFromSB(slmbsnsviewid);
                }

                if (slmgroupid != 0)
                {
                    title = this.GetGroupPathNdNameFromSB(slmgroupid);
                }
            }
            // Group and block duration are set on the shared PAvail before CalcSLM, so every call
            // overwrites whatever the previous group or node left there.
            PAvail.SLMGroup = slmgroupid;

            PAvail.BlockDuration = durationtype;
            String duration = "";
            // Maps duration codes 0–7 to labels, for example 4 → "Month". Any other code still
            // produces rows, labelled "Error".
            switch (durationtype)
            {
                case 0:
                        duration = "Default";
                    break;

                case 1:
                    duration = "Hour";
                    break;
                case 2:
                    duration = "Day";
                    break;
                case 3:
                    duration = "Week";
                    break;
                case 4:
                    duration = "Month";
                    break;
                case 5:
                    duration = "Quarter";
                    break;
                case 6:
                    duration = "Half Year";
                    break;
                case 7:
                    duration = "Year";
                    break;
                default:
                    duration = "Error";
                    break;
            };

            Int32 statId;
            int objectId;
            // A node id that is not 0 wins over the group id. statId and objectId remember the
            // calculated object so that GetSLMData below reads data for the same object.
            if (slmbsnsviewid != 0)
            {
                PAvail.CalcSLM(this.StartTimeUtc, this.EndTimeUtc, (int)NM.object_Type_enum_Bsn.SBNODE, slmbsnsviewid);
                statId = slmbsnsviewid;
                objectId = (int)NM.object_Type_enum_Bsn.SBNODE;
            }
            else
            {
                PAvail.CalcSLM(this.StartTimeUtc, this.EndTimeUtc, (int)NM.object_Type_enum_Bsn.SLAGR, slmgroupid);
                statId = slmgroupid;
                objectId = (int)NM.object_Type_enum_Bsn.SLAGR;
            }

            AttrVector avRules = PAvail.GetRules();
            foreach (AttrObject avRule in avRules)
            {
                Int32 ruleid = (Int32)avRule[(Int32)NM.rules.RULEID];
                // find returns an index of 0 or more when the rule id is in the list, so the rule
                // passes the filter.
                if (slmRuleIds == null || slmRuleIds.find(ruleid) >= 0)
                {
                    // When no rule object exists for this rule and duration, every threshold
                    // becomes -1. The percentages use -1d so they match the Double columns.
                    var thresholds = this.getThresholds4Rule(ruleid, durationtype) ?? new AttrObject()
                                                          {
                                                              [(Int32) NM.rules.REDCOUNT] = -1,
                                                              [(Int32) NM.rules.REDPERCENTAGE] = -1d,
                                                              [(Int32) NM.rules.REDSECONDS] = -1,
                                                              [(Int32) NM.rules.YELLOWCOUNT] = -1,
                                                              [(Int32) NM.rules.YELLOWPERCENTAGE] = -1d,
                                                              [(Int32) NM.rules.YELLOWSECONDS] = -1
                                                          };

                    String ruledesc = (String)avRule[(Int32)NM.rules.RULEDESCRIPTION];
                    AttrVector avThresholdType = PAvail.GetTypes(ruleid);

                    AttrGetFilter slmdataFilter = new AttrGetFilter();
                    // One property filter is built per rule and reused for each of its state
                    // types.
                    slmdataFilter.Props((Int32)NM.slmdata.VALUE, (Int32)NM.slmdata.VALUESTRING);

                    foreach (AttrObject avType in avThresholdType)
                    {
                        // SLMPOSSIBLESTATE is the value matched against slmTypeIds; state types
                        // not in the list yield no rows.
                        Int32 possibleStatetype = (Int32)avType[(Int32)NM.slmavailtype.SLMPOSSIBLESTATE];
                        String thresholdtype = (String)avType[(Int32)NM.slmavailtype.NAME];
                        if (slmTypeIds.find(possibleStatetype) >= 0)
                        {
                            if (slmTypeIds.find(possibleStatetype) >= 0)
                            {

                                // Each returned data object becomes one row.
                                AttrVector avValues = PAvail.GetSLMData(ruleid, possibleStatetype, objectId, statId, slmdataFilter);
                                foreach (AttrObject avData in avValues)
                                {
                                    this.m_dataRow = this.m_datatable.NewRow();
                                    // TS is converted to the report's local time through
                                    // currentTimeZone before it is stored.
                                    this.m_dataRow["P_TIMESTAMP"] = this.currentTimeZone.ToLocalTime((DateTime)avData[(Int32)NM.slmdata.TS]);
                                    this.m_dataRow["P_RULEDESCRIPTION"] = ruledesc;
                                    this.m_dataRow["P_DURATIONTYPE"] = durationtype;
                                    this.m_dataRow["P_DURATION"] = duration;
                                    this.m_dataRow["P_THRESHOLDTYPE"] = thresholdtype;
                                    this.m_dataRow["P_REDCOUNT"] = thresholds[(Int32)NM.rules.REDCOUNT];
                                    this.m_dataRow["P_REDPERCENTAGE"] = thresholds[(Int32)NM.rules.REDPERCENTAGE];
                                    this.m_dataRow["P_REDSECONDS"] = thresholds[(Int32)NM.rules.REDSECONDS];
                                    this.m_dataRow["P_YELLOWCOUNT"] = thresholds[(Int32)NM.rules.YELLOWCOUNT];
                                    this.m_dataRow["P_YELLOWPERCENTAGE"] = thresholds[(Int32)NM.rules.YELLOWPERCENTAGE];
                                    this.m_dataRow["P_YELLOWSECONDS"] = thresholds[(Int32)NM.rules.YELLOWSECONDS];
                                    this.m_dataRow["P_VALUESTRING"] = (String)avData[(Int32)NM.slmdata.VALUESTRING];
                                    // The casts require VALUESTRING to be a string and VALUE to be
                                    // a boxed Double.
                                    this.m_dataRow["P_VALUE"] = (Double)avData[(Int32)NM.slmdata.VALUE];
                                    this.m_dataRow["P_TITLE"] = title;
                                    this.m_dataRow["P_BUSINESSVIEW"] = bvTitle;

                                    String color = "";
                                    // Maps the stored state to a colour name, for example 2 →
                                    // "Gold" and 6 → "LimeGreen"; any other value gives "White".
                                    switch ((Int32)avData[(Int32)NM.slmdata.THRESHOLD_EXCEEDED])
                                    {
                                        case (Int32)SlmThresholdState.RED:
                                            color = "Red";
                                            break;
                                        case (Int32)SlmThresholdState.YELLOW:
                                            color = "Gold";
                                            break;
                                        case (Int32)SlmThresholdState.OK:
                                            color = "LimeGreen";
                                            break;
                                        default:
                                            color = "White";
                                            break;
                                    };
                                    this.m_dataRow["P_COLOR"] = color;
                                    this.m_datatable.Rows.Add(m_dataRow);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds a single-object SLM detail table named "HT_SLMDETAIL" plus the duration code,
        /// without title columns. It covers the business-view node from slmbsnsviewid when that is
        /// set, and otherwise the group from slmgroupid.
        /// </summary>
        private void getSLMDetail(Int32 durationtype)
        {
            this.SLMDatasetInit("HT_SLMDETAIL" + durationtype, false);

            CSlmAvail Slm = null;
            // availInit prepares the calculator before any parameters are read.
            availInit(ref Slm);

            String sParam = "";
            Int32 groupid = 0;
            if (getRunParameter("slmgroupid", out sParam, pParamList))
                groupid = Convert.ToInt32(sParam);

            Int32 bvnodeid = 0;
            // A missing or zero slmbsnsviewid leaves bvnodeid at 0, which selects the group branch
            // below.
            if (getRunParameter("slmbsnsviewid", out sParam, pParamList))
                bvnodeid = Convert.ToInt32(sParam);

            getRunParameter("slmtypeid", out sParam, pParamList);
            AttrVector slmTypeIDs = this.getIdVctFstr(sParam, ",", true);

            getRunParameter("slmruleid", out sParam, pParamList);
            AttrVector slmRuleIDs = null;
            // As in the grouped variant, "0" or "" means no rule filter.
            if (sParam != "0" && sParam != "")
            {
                slmRuleIDs = this.getIdVctFstr(sParam, ",", true);
            }

            // The group is set on the calculator even when a node is calculated below.
            Slm.SLMGroup = groupid;
            Slm.BlockDuration = durationtype;
            String duration = "";
            // Same code-to-label mapping as the grouped variant; unknown codes become "Error".
            switch (durationtype)
            {
                case 0:
                    duration = "Default";
                    break;

                case 1:
                    duration = "Hour";
                    break;
                case 2:
                    duration = "Day";
                    break;
                case 3:
                    duration = "Week";
                    break;
                case 4:
                    duration = "Month";
                    break;
                case 5:
                    duration = "Quarter";
                    break;
                case 6:
                    duration = "Half Year";
                    break;
                case 7:
                    duration = "Year";
                    break;
                default:
                    duration = "Error";
                    break;
            };

            Int32 statId;
            int objectId;
            // The node id takes precedence over the group id. The chosen object is reused as
            // statId and objectId for the data query.
            if (bvnodeid != 0)
            {
                Slm.CalcSLM(this.StartTimeUtc, this.EndTimeUtc, (int)NM.object_Type_enum_Bsn.SBNODE, bvnodeid);
                statId = bvnodeid;
                objectId = (int)NM.object_Type_enum_Bsn.SBNODE;
            }
            else
            {
                Slm.CalcSLM(this.StartTimeUtc, this.EndTimeUtc, (int)NM.object_Type_enum_Bsn.SLAGR, groupid);
                statId = groupid;
                objectId = (int)NM.object_Type_enum_Bsn.SLAGR;
            }
            AttrVector avRules = Slm.GetRules();
            foreach (AttrObject avRule in avRules)
            {
                Int32 ruleid = (Int32)avRule[(Int32)NM.rules.RULEID];
                // A null rule filter admits every rule.
                if (slmRuleIDs == null || slmRuleIDs.find(ruleid) >= 0)
                {
                    // Rules without a matching threshold object get -1 in all six threshold
                    // columns.
                    var thresholds = this.getThresholds4Rule(ruleid, durationtype) ?? new AttrObject()
                                                          {
                                                              [(Int32) NM.rules.REDCOUNT] = -1,
                                                              [(Int32) NM.rules.REDPERCENTAGE] = -1d,
                                                              [(Int32) NM.rules.REDSECONDS] = -1,
                                                              [(Int32) NM.rules.YELLOWCOUNT] = -1,
                                                              [(Int32) NM.rules.YELLOWPERCENTAGE] = -1d,
                                                              [(Int32) NM.rules.YELLOWSECONDS] = -1
                                                          };

                    String ruledesc = (String)avRule[(Int32)NM.rules.RULEDESCRIPTION];
                    AttrVector avThresholdType = Slm.GetTypes(ruleid);

                    AttrGetFilter slmdataFilter = new AttrGetFilter();
                    slmdataFilter.Props((Int32)NM.slmdata.VALUE, (Int32)NM.slmdata.VALUESTRING);
                    foreach (AttrObject avType in avThresholdType)
                    {
                        Int32 possibleStatetype = (Int32)avType[(Int32)NM.slmavailtype.SLMPOSSIBLESTATE];
                        String thresholdtype = (String)avType[(Int32)NM.slmavailtype.NAME];
                        // State types whose possible state is not in the slmtypeid list are
                        // skipped.
                        if (slmTypeIDs.find(possibleStatetype) >= 0)
                        {
                            AttrVector avValues = Slm.GetSLMData(ruleid, possibleStatetype, objectId, statId, slmdataFilter);
                            foreach (AttrObject avData in avValues)
                            {
                                this.m_dataRow = this.m_datatable.NewRow();
                                // Timestamps are stored in the report's local time zone.
                                this.m_dataRow["P_TIMESTAMP"] = this.currentTimeZone.ToLocalTime((DateTime)avData[(Int32)NM.slmdata.TS]);
                                this.m_dataRow["P_RULEDESCRIPTION"] = ruledesc;
                                this.m_dataRow["P_DURATIONTYPE"] = durationtype;
                                this.m_dataRow["P_DURATION"] = duration;
                                this.m_dataRow["P_THRESHOLDTYPE"] = thresholdtype;
                                this.m_dataRow["P_REDCOUNT"] = thresholds[(Int32)NM.rules.REDCOUNT];
                                this.m_dataRow["P_REDPERCENTAGE"] = thresholds[(Int32)NM.rules.REDPERCENTAGE];
                                this.m_dataRow["P_REDSECONDS"] = thresholds[(Int32)NM.rules.REDSECONDS];
                                this.m_dataRow["P_YELLOWCOUNT"] = thresholds[(Int32)NM.rules.YELLOWCOUNT];
                                this.m_dataRow["P_YELLOWPERCENTAGE"] = thresholds[(Int32)NM.rules.YELLOWPERCENTAGE];
                                this.m_dataRow["P_YELLOWSECONDS"] = thresholds[(Int32)NM.rules.YELLOWSECONDS];
                                this.m_dataRow["P_VALUESTRING"] = (String)avData[(Int32)NM.slmdata.VALUESTRING];
                                this.m_dataRow["P_VALUE"] = (Double)avData[(Int32)NM.slmdata.VALUE];

                                String color = "";
                                // Same colour mapping as the grouped variant; values outside RED,
                                // YELLOW and OK become White.
                                switch ((Int32)avData[(Int32)NM.slmdata.THRESHOLD_EXCEEDED])
                                {
                                    case (Int32)SlmThresholdState.RED:
                                        color = "Red";
                                        break;
                                    case (Int32)SlmThresholdState.YELLOW:
                                        color = "Gold";
                                        break;
                                    case (Int32)SlmThresholdState.OK:
                                        color = "LimeGreen";
                                        break;
                                    default:
                                        color = "White";
                                        break;
                                };
                                this.m_dataRow["P_COLOR"] = color;
                                this.m_datatable.Rows.Add(m_dataRow);
                            }
                        }
                    }
                }
            }

            // The table is registered and its rows become the reader's current enumeration.
            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = this.m_datatable.Rows.GetEnumerator();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Builds HT_HEALTHAVG with one row per key in nodenamePercentages. Array slots 0–5 map in
        /// order to port, CPU, memory, response time, health and availability, and slots 4 and 5
        /// are written by GetHealthDetail.
        /// </summary>
        private void getHealthAvg()
        {
            this.m_datatable = new DataTable("HT_HEALTHAVG");
            this.m_datatable.Columns.Add("P_NAME", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_AVG_PORT", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_AVG_CPU", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_AVG_MEM", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_AVG_RESPT", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_AVG_HEALTH", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_AVG_AVAIL", Type.GetType("System.Double"));

            // The key is the node's display title, so nodes sharing a title share one entry and
            // one row.
            foreach (String nodename in nodenamePercentages.Keys)
            {
                this.m_dataRow = this.m_datatable.NewRow();
                this.m_dataRow["P_NAME"] = nodename;
                this.m_dataRow["P_AVG_PORT"] = nodenamePercentages[nodename][0];
                this.m_dataRow["P_AVG_CPU"] = nodenamePercentages[nodename][1];
                this.m_dataRow["P_AVG_MEM"] = nodenamePercentages[nodename][2];
                this.m_dataRow["P_AVG_RESPT"] = nodenamePercentages[nodename][3];
                this.m_dataRow["P_AVG_HEALTH"] = nodenamePercentages[nodename][4];
                this.m_dataRow["P_AVG_AVAIL"] = nodenamePercentages[nodename][5];
                this.m_datatable.Rows.Add(m_dataRow);
            }

            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = this.m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Health definition from the run parameter healthDefinition; "LA" selects the nodestatus-LAI path.
        /// </summary>
        private String healthDefinition = "";

        /// <summary>
        /// Current severity of one object (the caller asks for poll MOs by poll id), read from its
        /// "NM.Severity" property in the poll shared buffer; NA when there is none.
        /// </summary>
        private SEVERITY getSeverityForSingleWho(Int32 whoType, Int32 whoId)
        {
            // Builds a POLLMO query that matches the poll id and requests the severity property.
            AttrGetFilter getFilter = new AttrGetFilter();
            getFilter.ObjectType = (int)ObjectType.POLLMO;
            getFilter.Props((Int32)NM.pollmo.POLLID, DsDBConstants.NM_PROP_SEVERITY);
            AttrCndFilter cndFilter = new AttrCndFilter();
            cndFilter[(Int32)NM.pollmo.POLLID].eq(whoId);
            // The object type passed to get_objects is 0; the POLLMO type travels in the filter
            // instead.
            AttrVector vWho = SharedBufferFactory.connect(this.srv, "SharedBufferServerPoll").get_objects(0, getFilter, cndFilter);
            // Only the first match is used. A missing object or a null severity yields NA.
            if (vWho.size() > 0 && ((AttrObject)vWho[0])[DsDBConstants.NM_PROP_SEVERITY] != null)
            {
                return (SEVERITY)(int)((AttrObject)vWho[0])[DsDBConstants.NM_PROP_SEVERITY];
            }
            return SEVERITY.NA;
        }

        /// <summary>
        /// Computes node health and availability for the health detail report. It resets and
        /// refills the static nodenamePercentages and healthIdList, rows are added through
        /// addHealthDetailNode and addHealthDetailPollItem, and the table is registered at the end.
        /// </summary>
        private void GetHealthDetail()
        {
            // Static state is cleared first so values from an earlier run do not mix with this
            // one.
            DsDataReader.healthIdList = "";
            DsDataReader.nodenamePercentages = null;
            String sParam = "";
            this.getRunParameter("IDLIST", out sParam, this.pParamList);

            var sParamt = "";
            // Numeric parameters are parsed with de-DE rules, so a decimal comma is expected:
            // "12,5" → 12.5. Weights are then scaled by 0.01, so "25" → 0.25.
            var format = new CultureInfo("de-DE");
            this.getRunParameter("weightAvailability", out sParamt, this.pParamList);
            this.weightAvailability = 0.01 * Convert.ToDouble(sParamt,format);
            this.getRunParameter("weightCPU", out sParamt, this.pParamList);
            this.weightCPU = 0.01 * Convert.ToDouble(sParamt, format);
            this.getRunParameter("weightInterface", out sParamt, this.pParamList);
            this.weightInterface = 0.01 * Convert.ToDouble(sParamt, format);
            this.getRunParameter("weightMemory", out sParamt, this.pParamList);
            this.weightMemory = 0.01 * Convert.ToDouble(sParamt, format);
            this.getRunParameter("weightResponsetime", out sParamt, this.pParamList);
            this.weightResponsetime = 0.01 * Convert.ToDouble(sParamt, format);
            this.getRunParameter("maxResponsetime", out sParamt, this.pParamList);
            // maxResponsetime is kept in its given unit, without the 0.01 scaling.
            this.maxResponsetime = Convert.ToDouble(sParamt,format);
            this.getRunParameter("dispThrld", out sParamt, this.pParamList);
            // thrld is compared later against the node health value in slot 4, which is on a 0–100
            // scale.
            var thrld = Convert.ToDouble(sParamt,format);
            Boolean exbelow;
            this.getRunParameter("dispHealthdetailAll", out sParamt, this.pParamList);
            // A missing or unparseable flag leaves the Boolean false.
            Boolean.TryParse(sParamt, out exbelow);
            Boolean overview;
            this.getRunParameter("dispHealthOverview", out sParamt, this.pParamList);
            Boolean.TryParse(sParamt, out overview);
            Boolean inclLinkAvail;
            this.getRunParameter("dispLinkAvailinAvail", out sParamt, this.pParamList);
            Boolean.TryParse(sParamt, out inclLinkAvail);
            // The value stays in the healthDefinition field and chooses between the "LA" path and
            // the default path below.
            this.getRunParameter("healthDefinition", out this.healthDefinition, this.pParamList);
            
            // sev2Val turns a severity into a health score. For "WP" with six ';'-separated
            // weights, each score is 100 minus its weight; for example, an OK weight of "10" → 90.
            this.sev2Val = new Dictionary<SEVERITY, double>();
            var sType = getReportParValueFromDB("severity2HealthMapping");
            if (sType == "WP")
            {
                var sWghts = this.getReportParValueFromDB("severityWeights");
                var weights = sWghts.Split(';');
                // Any weight count other than six falls back to the fixed defaults, the same
                // values used when the mapping is not "WP".
                if (weights.Length == 6)
                {
                    this.sev2Val.Add(SEVERITY.NA, 100 - Convert.ToDouble(weights[0],format));
                    this.sev2Val.Add(SEVERITY.OK, 100 - Convert.ToDouble(weights[1],format));
                    this.sev2Val.Add(SEVERITY.WARNING, 100 - Convert.ToDouble(weights[2],format));
                    this.sev2Val.Add(SEVERITY.MINOR, 100 - Convert.ToDouble(weights[3],format));
                    this.sev2Val.Add(SEVERITY.MAJOR, 100 - Convert.ToDouble(weights[4],format));
                    this.sev2Val.Add(SEVERITY.CRITICAL, 100 - Convert.ToDouble(weights[5],format));
                }
                else
                {
                    this.sev2Val.Add(SEVERITY.NA, 100);
                    this.sev2Val.Add(SEVERITY.OK, 90);
                    this.sev2Val.Add(SEVERITY.WARNING, 75);
                    this.sev2Val.Add(SEVERITY.MINOR, 25);
                    this.sev2Val.Add(SEVERITY.MAJOR, 10);
                    this.sev2Val.Add(SEVERITY.CRITICAL, 0);
                }
            }
            else
            {
                this.sev2Val.Add(SEVERITY.NA, 100);
                this.sev2Val.Add(SEVERITY.OK, 90);
                this.sev2Val.Add(SEVERITY.WARNING, 75);
                this.sev2Val.Add(SEVERITY.MINOR, 25);
                this.sev2Val.Add(SEVERITY.MAJOR, 10);
                this.sev2Val.Add(SEVERITY.CRITICAL, 0);
            }

            // Creates a new dictionary for this run; node titles become its keys below.
            DsDataReader.nodenamePercentages = new Dictionary<String, double[]>();

            CSlmAvail slm = null;
            availInit(ref slm);
            // An empty or "*" IDLIST calculates across object type NONE with id 0. Otherwise
            // IDLIST must be a single numeric SLAGR id, or Convert.ToInt32 throws.
            if (sParam == "" || sParam == "*")
            {
                slm.CalcAvail(this.StartTimeUtc, this.EndTimeUtc, (Int32)object_Type_enum_Bsn.NONE, 0);
            }
            else
            {
                slm.CalcAvail(this.StartTimeUtc, this.EndTimeUtc, (Int32)object_Type_enum_Bsn.SLAGR, Convert.ToInt32(sParam));
            }

            // The ids of POLL type returned here are used as node ids for the device query and the
            // overview list.
            AttrVector avNodeids = slm.GetIds((Int32)object_Type_enum_Bsn.POLL);
            
            if (overview)
            {
                // In overview mode the per-node poll id lists are looked up and concatenated into
                // healthIdList in node order.
                this.healthPollidlistByNodeid = getHealthpollIdlistByNodeId(inclLinkAvail, avNodeids);
               
                foreach (Int32 nodeid in avNodeids)
                {
                    healthIdList += healthPollidlistByNodeid[nodeid];
                }
            }

            AttrGetFilter getFilterNodes = new AttrGetFilter();
            AttrCndFilter cndFilterNodes = new AttrCndFilter();
            getFilterNodes.ObjectType = (int)ObjectType.NODE;
            getFilterNodes.Props((Int32)NM.devices.ID, (Int32)NM.devices.NAME, (Int32)NM.devices.DELETED, (Int32)NM.devices.DEV_AVAIL, (Int32)NM.devices.DEVAVAILMODE, (Int32)NM.devices.FRIENDLYNAME);
            getFilterNodes.add_to_sortlist((Int32)NM.devices.NAME, (int)SORT.ASC);
            // Selects the calculated nodes, excluding devices marked DEL_DEVICE, sorted by name in
            // ascending order.
            cndFilterNodes[(int)NM.devices.ID].eq(avNodeids);
            cndFilterNodes[(int)NM.devices.DELETED].neq((int)DELETESTATE.DEL_DEVICE);

            this.m_datatable = new DataTable("HT_HEALTHDETAIL");
            this.m_datatable.Columns.Add("P_NAME", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_DESCR", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_CONTACT", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_LOCATION", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_NAVAIL", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_PAVAIL", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_TITLE", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_WEIGHT", Type.GetType("System.Int32"));
            this.m_datatable.Columns.Add("P_VALUE", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_TIMESTAMP", Type.GetType("System.DateTime"));
            this.m_datatable.Columns.Add("P_ID", Type.GetType("System.Int32"));

            AttrGetFilter getPollFilter = new AttrGetFilter();
            getPollFilter.ObjectType = (int)ObjectType.POLL;
            getPollFilter.Props((Int32)NM.polls.DEVICEID, (Int32)NM.polls.STATUS, (Int32)NM.polls.POLLTYPE, (Int32)NM.polls.PROPERTYID);
            AttrCndFilter cndPollFilter = new AttrCndFilter();
            cndPollFilter[(Int32)NM.polls.POLLTYPE].eq((Int32)POLL_TYPE.POLL_HEALTH);
            healthIdList = "";

            AttrVector avDevs = this.srv.get(getFilterNodes, cndFilterNodes);
            // Add nodestatusLais
            AttrVector nodeStatusLais = null;
            // In "LA" mode, the Mapping values of the tag definitions returned by the command
            // become the PROPERTYID filter. That filter is ANDed with the health poll type before
            // the polls are fetched.
            if (healthDefinition == "LA")
            {
                var lais =
                    NMdb.Instance.SendCommand("GET type=30047 deleted=0 .*nodestatuslai",
                                              (Int32) NMDB.ObjectType.TAGDEF, new Mapping(30047));
                cndPollFilter[(Int32)NM.polls.PROPERTYID].eq(lais.Select(lai=>(Int32)lai.Mapping).ToList());
                cndPollFilter[(Int32)NM.polls.PROPERTYID].add_operator((Int32)OpType.AND);
                nodeStatusLais = this.srv.get(getPollFilter, cndPollFilter);
            }
            AttrObject detail = new AttrObject();
            
            foreach (AttrObject avDev in avDevs)
            {
                
                String title;
                // The friendly name is used as the title unless it is empty, in which case the
                // device name is used.
                if (((String)avDev[(Int32)NM.devices.FRIENDLYNAME]) == "")
                {
                    title = (String)avDev[(Int32)NM.devices.NAME];
                }
                else
                {
                    title = (String)avDev[(Int32)NM.devices.FRIENDLYNAME];
                }

                // detail is the device's availability object. It supplies the HTML texts and,
                // further down, carries the SEVERITY value.
                detail = (AttrObject)avDev[(Int32)NM.devices.DEV_AVAIL];
                String htmlDescr = (String)detail[(Int32)NM.dev_availabilities.HTMLDESCR];
                String htmlContact = (String)detail[(Int32)NM.dev_availabilities.HTMLCONTACT];
                String htmlLocation = (String)detail[(Int32)NM.dev_availabilities.HTMLLOCATION];

                AttrVector pollMOids;
                Int32 availmode = (Int32)avDev[(Int32)NM.devices.DEVAVAILMODE];
                // Availability is recalculated for this node alone. The percentage is a fraction:
                // it is compared with 0.5 and later multiplied by 100.
                slm.CalcAvail(this.StartTimeUtc, this.EndTimeUtc, (Int32)object_Type_enum_Bsn.NODE, (int)avDev[(Int32)NM.devices.ID]);
                Double percentage = slm.GetPercentage((Int32)object_Type_enum_Bsn.NODE, (int)avDev[(Int32)NM.devices.ID]);

                // SNMP-mode nodes get a zeroed six-slot array. Unless dispLinkAvailinAvail is
                // true, a node below 0.5 availability is skipped before any row is added.
                if (availmode == (Int32)AVAILMODE.AVAIL_NODE_SNMP)
                {
                    DsDataReader.nodenamePercentages[title] = new double[] { 0, 0, 0, 0, 0, 0 };
                    // Ist verfuegbarkeit fuer die node aus und node unverfuegbar -> Datensatz ueberspringen
                    if(inclLinkAvail == false && percentage < 0.5)
                        continue;
                    addHealthDetailNode(slm, title, htmlDescr, htmlContact, htmlLocation, percentage, (int)avDev[(Int32)NM.devices.ID], (int)avDev[(Int32)NM.devices.DELETED]);
                }
                else
                {
                    // On the default path the POLLMO ids come from the latest calculation and
                    // doComputeHealthFactor is turned on. On the "LA" path they come from field 1
                    // of the first poll object fetched above, which exists only in that mode.
                    if (healthDefinition != "LA")
                    {
                        pollMOids = slm.GetIds((Int32)object_Type_enum_Bsn.POLLMO);
                        doComputeHealthFactor = true;
                    }
                    else
                    {
                        pollMOids = (AttrVector)nodeStatusLais[0][1];
                    }
                    getPollFilter.clear();
                    getPollFilter.ObjectType = (int)ObjectType.POLLMO;
                    getPollFilter.Props((Int32)NM.pollmo.POLLID, (Int32)NM.pollmo.DELETED, (Int32)NM.pollmo.PROPERTYID, (Int32)NM.pollmo.MATDESC);
                    SharedBuffer sb = SharedBufferFactory.connect(this.srv, "SharedBufferServerPoll");
                    // The poll MOs are fetched by id from the poll shared buffer, with property id
                    // and description for naming.
                    AttrVector pollMos = sb.get_objects(pollMOids, getPollFilter);
                    Double AvgHealth = 0;

                    // Prüfen ob ein Knoten nur aus einer pollMo besteht. Wenn ja, den Knoten besser 
                    // Wegfiltern wegem initialer CollectionPhase
                    if (pollMos.size() == 1)
                        continue;

                    foreach (AttrObject pollMo in pollMos)
                    {
                        if(pollMo == null) 
                            continue;
                        // The display name is derived from the MO's property id and material
                        // description.
                        String pollMODesc = getMOsP_NAME((String)pollMo[(Int32)NM.pollmo.PROPERTYID], (String)pollMo[(Int32)NM.pollmo.MATDESC]);
                        if (healthDefinition != "LA")
                        {
                            // The sev2Val score for the MO's current severity is written into
                            // detail just before each row is added. A severity outside the six
                            // mapped keys makes the dictionary indexer throw KeyNotFoundException.
                            detail[(Int32) NM.dev_availabilities.SEVERITY] = sev2Val[getSeverityForSingleWho((int)object_Type_enum_Bsn.POLLMO, (Int32)pollMo[(Int32)NM.pollmo.POLLID])];
                            addHealthDetailPollItem(slm, title, htmlDescr, htmlContact, htmlLocation, percentage, (int)avDev[(Int32)NM.devices.ID], (int)pollMo[(Int32)NM.pollmo.POLLID], pollMODesc, (int)avDev[(Int32)NM.devices.DELETED]);
                        }
                        else
                        {
                            // In "LA" mode the value returned for each MO is kept as AvgHealth, so
                            // after the loop it holds the value from the last MO.
                            AvgHealth = addHealthDetailPollItem(slm, title, htmlDescr, htmlContact, htmlLocation, percentage, (int)avDev[(Int32)NM.devices.ID], (int)pollMo[(Int32)NM.pollmo.POLLID], pollMODesc, (int)detail[(Int32)NM.dev_availabilities.SEVERITY]);
                        }
                        
                        
                    }

                    // With a non-zero AvgHealth, slot 4 is rescaled to a percentage of it: 40 with
                    // AvgHealth 80 → 50.
                    if (AvgHealth == 0)
                        DsDataReader.nodenamePercentages[title][4] = 0;
                    else
                        DsDataReader.nodenamePercentages[title][4] = DsDataReader.nodenamePercentages[title][4]*100/AvgHealth;

                    if (healthDefinition != "LA")
                    {
                        // On the default path slot 4 becomes the node's health factor times 100.
                        nodenamePercentages[title][4] = 100 * computeHealthFactorNode((int)avDev[(Int32)NM.devices.ID], nodenamePercentages[title]);
                    }
                    else if(healthDefinition == "LA")
                    {
                        // On the "LA" path slot 4 is taken from field 0 of the first fetched poll
                        // object.
                        nodenamePercentages[title][4] = Convert.ToDouble(nodeStatusLais[0][0]);
                    }
                    // Availability is stored as a percentage: 0.987 → 98.7.
                    nodenamePercentages[title][5] = percentage * 100;


                    if (overview)
                    {
                        // In overview mode a node whose health is under the threshold has its poll
                        // ids appended; for example, a threshold of 80 and a health of 65 →
                        // appended.
                        if (nodenamePercentages[title][4] < thrld)
                        {
                            healthIdList += healthPollidlistByNodeid[(int)avDev[(Int32)NM.devices.ID]];
                        }
                    }
                }
            }
            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = this.m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Builds HT_AVAILSUM from poll statistics of every node found in an overall availability
        /// calculation. Row creation is left to getAvailGroups.
        /// </summary>
        private void GetAvailSum()
        {
            String sParam = "";
            this.getRunParameter("IDLIST", out sParam, this.pParamList);

            CSlmAvail Slm = null;

            availInit(ref Slm);
            // Overall availability is calculated over object type NONE, and its percentage is read
            // with Int32.MaxValue as the id.
            Slm.CalcAvail(this.StartTimeUtc, this.EndTimeUtc, (int)object_Type_enum_Bsn.NONE, 0);
            double totalPercentage = Slm.GetPercentage((int)object_Type_enum_Bsn.NONE, Int32.MaxValue);
            AttrVector avNodeids = Slm.GetIds((Int32)object_Type_enum_Bsn.POLL);
            AttrGetFilter getFilter = new AttrGetFilter();
            AttrCndFilter cndFilter = new AttrCndFilter();

            getFilter.ObjectType = (int)ObjectType.POLLSTAT;
            getFilter.Props((Int32)NM.pollstat.DEVID, (Int32)NM.pollstat.OBJNAME, (Int32)NM.pollstat.PNAME);
            // The statistics are sorted by device, poll, parameter name and object name, so
            // getAvailGroups receives the rows of each device in a fixed order.
            getFilter.add_to_sortlist((Int32)NM.pollstat.DEVID, (int)SORT.ASC);
            getFilter.add_to_sortlist((Int32)NM.pollstat.POLLID, (int)SORT.ASC);
            getFilter.add_to_sortlist((Int32)NM.pollstat.PNAME, (int)SORT.ASC);
            getFilter.add_to_sortlist((Int32)NM.pollstat.OBJNAME, (int)SORT.ASC);

            // Only statistics of the node ids from the calculation are requested.
            cndFilter[(int)NM.pollstat.DEVID].eq(avNodeids);

            m_datatable = new DataTable("HT_AVAILSUM");
            this.m_datatable.Columns.Add("P_NAME", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_MONAME", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_GNAME", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_VALUE", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_DVALUE", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_SVALUE", Type.GetType("System.Double"));
            this.m_datatable.Columns.Add("P_OBJECTTYPE", Type.GetType("System.Int32"));
            this.m_datatable.Columns.Add("P_WEIGHT", Type.GetType("System.Int32"));
            this.m_datatable.Columns.Add("P_ID", Type.GetType("System.Int32"));
            this.m_datatable.Columns.Add("P_GROUPID", Type.GetType("System.Int32"));
            this.m_datatable.Columns.Add("P_AVAILBAR", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_OVERALLNAME", Type.GetType("System.String"));
            this.m_datatable.Columns.Add("P_DESCRIPTION", Type.GetType("System.String"));

            AttrVector avs = this.srv.get(getFilter, cndFilter);

            // An empty or "*" IDLIST calls getAvailGroups with false and id 0. Otherwise it passes
            // true and the numeric IDLIST value, which must parse as Int32.
            if (sParam == "" || sParam == "*")
            {
                getAvailGroups(Slm, avs, 0, 0, "/", totalPercentage, false, 0, false, true);
            }
            else
            {
                getAvailGroups(Slm, avs, 0, 0, "/", totalPercentage, true, Convert.ToInt32(sParam), false, true);
            }
            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = this.m_datatable.Rows.GetEnumerator();
        }
    }
}
