/*
 * Builds the in-memory tables behind several report queries of this data reader: node details, a
 * per-node monthly availability matrix for an SLM group, a property list, a group list and an
 * inventory caption. It also holds helpers that read archive series and reduce them to single
 * aggregate values. Each report method fills m_datatable row by row, adds it to m_dataset and
 * points m_ie at its rows, so the method that ran last decides what that shared enumerator walks.
 * Availability work goes through a CSlmAvail instance prepared by availInit. Time windows come
 * either from StartTimeUtc/EndTimeUtc or from local monthly periods converted to UTC with
 * currentTimeZone.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using NMRCBase;
using NMDB;
using NMDatabaseInformationExtension;

using Microsoft.ReportingServices.DataProcessing;

using WMDL = RT.WMDL;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
    {

        #region general methods

        /// <summary>
        /// Maps a raw number to the label of the first entry in _displayRanges whose inclusive
        /// range [ao[10536], ao[10537]] contains it. Type 6 only considers entries whose 10539
        /// value is 11, and types 11 and 39 only consider entries marked 15. Any other type never
        /// matches.
        /// </summary>
        internal string getDisplayValue(double rawvalue, int type)
        {
            // Order matters: when ranges overlap, the earlier entry in _displayRanges wins.
            foreach (AttrObject ao in _displayRanges)
            {
                // The type check comes first, so for type 6 an entry with any other 10539 value is
                // skipped without being range-tested.
                if (type == 6 && (int)ao[10539] == 11)
                {
                    if (IsBetween(rawvalue, (double)ao[10536], (double)ao[10537]))
                    {
                        return (string)ao[10538];
                    }
                }
                else if (type == 11 || type == 39)
                {
                    // Both the marker and the range must match. Otherwise the loop moves on to the
                    // next entry instead of stopping.
                    if ((int)ao[10539] == 15 && IsBetween(rawvalue, (double)ao[10536], (double)ao[10537]))
                    {
                        return (string)ao[10538];
                    }
                }
            }

            // Returned when no entry matches, and also when _displayRanges is empty or the type is
            // not 6, 11 or 39.
            return "no Size";
        }

        /// <summary>
        /// Inclusive on both ends: with lowest 10 and highest 20, the values 10 and 20 both count
        /// as between, and 20.5 does not.
        /// </summary>
        private bool IsBetween<T>(T value, T lowest, T highest) where T : IComparable
        {
            return Comparer<T>.Default.Compare(lowest, value) <= 0 && Comparer<T>.Default.Compare(highest, value) >= 0;
        }

        private void getNodeDetails()
        {
            try
            {
                // Column names here are the field names the report reads, and each one is filled
                // from the matching Node property below.
                m_datatable = new DataTable("HT_NODEDETAILS");
                m_datatable.Columns.Add("P_ID", typeof(System.Int32));
                m_datatable.Columns.Add("P_NAME", typeof(System.String));
                m_datatable.Columns.Add("P_TITLE", typeof(System.String));
                m_datatable.Columns.Add("P_DESCRIPTION", typeof(System.String));
                m_datatable.Columns.Add("P_CLASS", typeof(System.String));
                m_datatable.Columns.Add("P_POLLADDRESS", typeof(System.String));
                m_datatable.Columns.Add("P_MACADDRESS", typeof(System.String));
                m_datatable.Columns.Add("P_GROUPS", typeof(System.String));
                m_datatable.Columns.Add("P_DEPARTMENT", typeof(System.String));
                m_datatable.Columns.Add("P_LOCATION", typeof(System.String));
                m_datatable.Columns.Add("P_FUNCTIONGROUP", typeof(System.String));
                m_datatable.Columns.Add("P_COSTCENTER", typeof(System.String));

                // Falls back to 0 when @nodeid is absent or DBNull.
                int nodeId = 0;
                string idList;
                DsDataParameter paramNodeID = m_parameters.GetByName("@nodeid");
                if (paramNodeID != null && !Convert.IsDBNull(paramNodeID.Value))
                {
                    nodeId = System.Convert.ToInt32(paramNodeID.Value);
                }

                // A non-empty IDLIST overrides @nodeid, and it must hold one integer, since the
                // whole string goes through Convert.ToInt32; "12,13" would throw a
                // FormatException.
                getRunParameter("IDLIST", out idList, pParamList);
                if (idList != "")
                {
                    nodeId = System.Convert.ToInt32(idList);
                }
                // The node is fetched only after the id has been settled, so it reflects whichever
                // source won.
                Node calvenexNode = Node.getNode(srv, nodeId);

                m_dataRow = m_datatable.NewRow();
                m_dataRow["P_ID"] = calvenexNode.Id;
                m_dataRow["P_NAME"] = calvenexNode.Name;
                m_dataRow["P_TITLE"] = calvenexNode.Title;
                m_dataRow["P_DESCRIPTION"] = calvenexNode.Description;
                m_dataRow["P_CLASS"] = calvenexNode.Class;
                m_dataRow["P_POLLADDRESS"] = calvenexNode.PollAddress;
                m_dataRow["P_MACADDRESS"] = calvenexNode.MacAddress;
                m_dataRow["P_GROUPS"] = calvenexNode.Groups;
                m_dataRow["P_DEPARTMENT"] = calvenexNode.Department;
                m_dataRow["P_LOCATION"] = calvenexNode.Location;
                m_dataRow["P_FUNCTIONGROUP"] = calvenexNode.FunctionGroup;
                m_dataRow["P_COSTCENTER"] = calvenexNode.CostCenter;

                m_datatable.Rows.Add(m_dataRow);

                // Add the new dataTable to the DataSet.
                m_dataset.Tables.Add(m_datatable);
                // Points the shared row enumerator at this table, as every report method here does
                // after adding its table.
                m_ie = m_datatable.Rows.GetEnumerator();


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #region Avail Methodes

        /// <summary>
        /// Walks the availability hierarchy down from the top level to collect the node objects
        /// under one SLM group, mapping object id to its 1330 value. The dictionary keeps the first
        /// name seen for an id, so objects reachable through several rings appear once.
        /// </summary>
        private Dictionary<int, string> GetNodeIds4SLMGroup(int SLMGroupId)
        {
            Dictionary<int, string> dicResult = new Dictionary<int, string>();
            CSlmAvail SLAvail = null;
            // availInit replaces the null reference with a connected, configured instance, which
            // must exist before CalcAvail is called.
            availInit(ref SLAvail);
            SLAvail.CalcAvail(StartTimeUtc, EndTimeUtc, 0, 0);
            // Each GetIds call follows the CalcAvail for the level it reads: level 0 here, then
            // level 1 per group and level 2 per node further down.
            AttrVector parentRingIdVetor = SLAvail.GetIds(1);

            AttrGetFilter awetgetfilter = new AttrGetFilter();
            AttrCndFilter awetcndfilter = new AttrCndFilter();

            awetgetfilter.ObjectType = (int)OTYPE.ot_group;
            // Requests properties 1, 1589, 16 and 1418 of group objects whose id is in the list
            // just returned.
            awetgetfilter.Props(1, 1589, 16, 1418);
            awetcndfilter[1].eq(parentRingIdVetor);

            AttrVector pSLObjList = srv.get(awetgetfilter, awetcndfilter);

            // A group qualifies when either its own id or its 1589 value equals the requested id,
            // so matching on 1589 also picks up groups linked to it.
            foreach (AttrObject oSlO in pSLObjList)
            {
                if ((int)oSlO[1] == SLMGroupId || (int)oSlO[1589] == SLMGroupId)
                {
                    // Recomputed per qualifying group so the following GetIds(2) returns that
                    // group's children rather than those of the previous one.
                    SLAvail.CalcAvail(StartTimeUtc, EndTimeUtc, 1, (int)oSlO[1]);
                    AttrVector ringChildIds = SLAvail.GetIds(2);

                    AttrGetFilter awetgetfilter_Node = new AttrGetFilter();
                    AttrCndFilter awetcndfilter_Node = new AttrCndFilter();

                    // Only node objects are kept from the child ids, and they are ordered
                    // descending by property 16.
                    awetgetfilter_Node.ObjectType = (int)OTYPE.ot_node;
                    awetgetfilter_Node.Props(1);
                    awetgetfilter_Node.add_to_sortlist(16, SORT.DESC);
                    awetcndfilter_Node[1].eq(ringChildIds);

                    AttrVector ringObjList = new AttrVector();
                    ringObjList = srv.get(awetgetfilter_Node, awetcndfilter_Node);

                    // Each node triggers its own level-2 calculation, and its GetIds(2) result is
                    // the id list looked up next.
                    foreach (AttrObject oNsO in ringObjList)
                    {     
                        SLAvail.CalcAvail(StartTimeUtc, EndTimeUtc, 2, (int)oNsO[1]);

                        AttrVector childIds = SLAvail.GetIds(2);

                        // get Groups by Node Object Ids
                        AttrGetFilter awget2 = new AttrGetFilter();
                        awget2.Props(1, 1330, 1537);

                        // A fresh shared-buffer connection is made for every node in the loop.
                        SharedBuffer SPGlobal = NMDB.SharedBufferFactory.connect(srv, "SharedBufferServerNode");
                        AttrVector aObjList = SPGlobal.get_objects(childIds, awget2);

                        foreach (AttrObject oO in aObjList)
                        {
                            // Objects whose 1537 value is 4 are left out, and an id already added
                            // keeps its first name instead of throwing on a duplicate key.
                            if ((int)oO[1537] != 4 && !dicResult.ContainsKey((int)oO[1]))
                                dicResult.Add((int)oO[1], (string)oO[1330]);
                        }
                    }
                }
            }

            return dicResult;
        }

        /// <summary>
        /// Splits the local reporting window into month-sized periods for the availability matrix.
        /// </summary>
        private List<GroupingPeriod> GetGroupingPeriods()
        {
            List<GroupingPeriod> result = new List<GroupingPeriod>();
            {
                // Counts calendar months between the local start and end, ignoring days. A start
                // of 15 Jan and an end of 1 Apr give |12*0 + 1 - 4| = 3 periods.
                int monthSpan = Math.Abs((12 * (StartTimeLocal.Year - EndTimeLocal.Year)) + StartTimeLocal.Month - EndTimeLocal.Month);
                for (int iSpan = 0; iSpan < monthSpan; iSpan++)
                {
                    // Only the first period keeps the original start day. Later periods start
                    // on the first of their month, so a start of 15 Jan gives 1 Feb and 1 Mar.
                    DateTime monthStartDate = iSpan == 0 ? StartTimeLocal : new DateTime(StartTimeLocal.Year, StartTimeLocal.Month, 1).AddMonths(iSpan);
                    // Each period ends at the first of the following month, so the first period
                    // runs 15 Jan to 1 Feb and the later ones cover whole months.
                    DateTime monthEndDate = new DateTime(monthStartDate.Year, monthStartDate.Month, 1).AddMonths(1);

                    GroupingPeriod oPeriod = new GroupingPeriod()
                    {
                        Starttime = monthStartDate,
                        Endtime = monthEndDate
                    };

                    result.Add(oPeriod);
                }
            }

            return result;
        }
        #endregion
        #endregion

        #region Methods

        #region REPORT QUERY METHODS

        /// <summary>
        /// returns availabilty for each type and each node of the SLAGroup
        /// </summary>

        private void getAvailMatrix()
        {
            try
            {
                // Produces HT_AVAILMATRIX with one row per node and monthly period, holding the
                // availability percentage of that node over that period. Three nodes and two
                // periods give six rows.
                m_datatable = new DataTable("HT_AVAILMATRIX");
                m_datatable.Columns.Add("Id", typeof(System.Int32));
                m_datatable.Columns.Add("Name", typeof(System.String));
                m_datatable.Columns.Add("Starttime", typeof(System.DateTime));
                m_datatable.Columns.Add("Endtime", typeof(System.DateTime));
                m_datatable.Columns.Add("Value", typeof(System.Double));

                // Separate from the instance GetNodeIds4SLMGroup creates internally, so the
                // per-period calculations below do not disturb the one used for the hierarchy
                // walk.
                CSlmAvail slAvail = null;
                availInit(ref slAvail);

                double availVal;
                {
                    string idString;
                    int slmGroupId = 0;

                    // The run parameter must be present. If it is present but empty, the group id
                    // stays 0 and the lookup still runs with 0.
                    if (getRunParameter("slmgroupid", out idString, pParamList))
                    {
                        if (idString != "") { slmGroupId = System.Convert.ToInt32(idString); }


                        // Nodes are collected once for the whole window before the per-period
                        // loop.
                        Dictionary<int, string> dicNodes = GetNodeIds4SLMGroup(slmGroupId);

                        List<GroupingPeriod> listPeriodSplit = GetGroupingPeriods();

                        foreach (KeyValuePair<int, string> kvpNode in dicNodes)
                        {
                            foreach (GroupingPeriod period in listPeriodSplit)
                            {
                                // Periods are held in local time, so both bounds are converted to
                                // UTC before the calculation. The period's own level-2 result is
                                // then read for that node.
                                slAvail.CalcAvail(currentTimeZone.ToUniversalTime(period.Starttime), currentTimeZone.ToUniversalTime(period.Endtime), 2, kvpNode.Key);
                                availVal = slAvail.GetPercentage(2, kvpNode.Key);

                                m_dataRow = m_datatable.NewRow();
                                m_dataRow["Id"] = kvpNode.Key;
                                m_dataRow["Name"] = kvpNode.Value;
                                // "StartTime" differs in case from the column "Starttime";
                                // DataColumnCollection name lookup falls back to a
                                // case-insensitive match, so the value lands in that column.
                                m_dataRow["StartTime"] = period.Starttime;
                                m_dataRow["Endtime"] = period.Endtime;
                                m_dataRow["Value"] = availVal;

                                m_datatable.Rows.Add(m_dataRow);
                            }
                        }


                        // Add the new DataTable to the DataSet.
                        m_dataset.Tables.Add(m_datatable);
                        // Only reached when the run parameter exists, so the enumerator is reset
                        // only in that case.
                        m_ie = m_datatable.Rows.GetEnumerator();
                    }
                    else
                    {
                        // The error is logged and the method returns without adding a table, so
                        // m_dataset and m_ie keep whatever a previous query left.
                        logfile.errorLog("No SLM Group id found! Missing Reportrun Parameter slmgroupid. ", LOG_CAT, "getAvailMatrix", 0);
                        return;
                    }


                }
            }
            catch (Exception ex)
            {
                logfile.errorLog(ex.ToString(), LOG_CAT, "getAvailMatrix", 0);
                throw ex;
            }
        }


        /// <summary>
        /// returns a datatable with all possible properties for arch values
        /// </summary>
        private void getProperties()
        {
            // Produces HT_PROPERTIELIST, a list of id/name pairs offered as archive properties,
            // with two fixed entries ahead of those read from the server.
            m_datatable = new DataTable("HT_PROPERTIELIST");
            DataColumn[] keys = new DataColumn[1];
            DataColumn column = new DataColumn("Id", typeof(System.Int32));
            m_datatable.Columns.Add(column);
            m_datatable.Columns.Add("Name", typeof(System.String));
            // Making Id the primary key is what lets Rows.Contains look rows up by id further
            // down, and it also makes a duplicate id throw on Add.
            keys[0] = m_datatable.Columns["Id"];
            m_datatable.PrimaryKey = keys;

            AttrGetFilter awetgetfilter = new AttrGetFilter();
            AttrCndFilter awetcndfilter = new AttrCndFilter();

            // Queries objects of type 64 whose 262 value is 4, reading 16 as the name and 261 as
            // the id, ordered by 16.
            awetgetfilter.ObjectType = 64;
            awetgetfilter.Props(16, 261);

            awetcndfilter[262].eq(4);
            awetgetfilter.add_to_sortlist(16);

            AttrVector polldef = srv.get(awetgetfilter, awetcndfilter);

            // The two fixed rows go in before the query results, so ids 4711 and 1597 keep these
            // names even if the server returns the same ids.
            m_dataRow = m_datatable.NewRow();
            m_dataRow["Id"] = 4711;
            m_dataRow["Name"] = "Availability";
            m_datatable.Rows.Add(m_dataRow);
            m_dataRow = m_datatable.NewRow();
            m_dataRow["Id"] = 1597;
            m_dataRow["Name"] = "Response Time";
            m_datatable.Rows.Add(m_dataRow);

            foreach (AttrObject oObj in polldef)
            {
                // Several server objects can share one 261 value; only the first one (in sort
                // order of 16) supplies the name.
                if (m_datatable.Rows.Contains((int)oObj[261]) == false)
                {
                    m_dataRow = m_datatable.NewRow();

                    m_dataRow["Id"] = (int)oObj[261];

                    m_dataRow["Name"] = (string)oObj[16];

                    m_datatable.Rows.Add(m_dataRow);
                }
            }

            // Add the new DataTable to the DataSet.
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();

        }

        private void getGroups(AttrVector vctId)
        {
            // Produces HT_GROUPLIST with the groups selected by their 36908 value against vctId,
            // named by prefixing each group name with its 36909 value.
            m_datatable = new DataTable("HT_GROUPLIST");
            m_datatable.Columns.Add("Id", typeof(System.Int32));
            m_datatable.Columns.Add("Name", typeof(System.String));

            SharedBuffer SPGlobal = NMDB.SharedBufferFactory.connect(srv, "SharedBufferServerGroup");

            AttrGetFilter awetgetfilter = new AttrGetFilter();
            AttrCndFilter awetcndfilter = new AttrCndFilter();

            // Both 1330 and 36909 are needed, since the displayed name combines them.
            awetgetfilter.Props(1, 1330, 36909);

            awetcndfilter[36908].contains(vctId);

            AttrVector groups = SPGlobal.get_objects(0, awetgetfilter, awetcndfilter);
            AttrVector sortedGroups = new AttrVector();
            // Copies into new objects so the combined name can be stored in 1330 and used as the
            // sort key without changing the fetched objects.
            foreach (AttrObject ao in groups)
            {
                AttrObject item = new AttrObject();
                item[1] = (int)ao[1];
                // A 36909 value of "x" and a 1330 value of "y" give "x/y".
                item[1330] = ((string)ao[36909] + "/" + (string)ao[1330]);
                sortedGroups.push_back(item);
            }

            // Rows are added in the order of the combined string, so the table is ordered by
            // prefix first and by group name second.
            sortedGroups.sort(new ObjectPred(1330));
            foreach (AttrObject obj in sortedGroups)
            {
                m_dataRow = m_datatable.NewRow();
                m_dataRow["Id"] = (int)obj[1];
                m_dataRow["Name"] = (string)obj[1330];
                m_datatable.Rows.Add(m_dataRow);
            }


            // Add the new DataTable to the DataSet.
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Returns the ids of the groups whose 36908 value contains groupId, followed by groupId
        /// itself. The result is never empty, even when no group matches.
        /// </summary>
        private AttrVector getGroupSubGroupIds(int groupId)
        {
            SharedBuffer SPGlobal = NMDB.SharedBufferFactory.connect(srv, "SharedBufferServerGroup");

            AttrGetFilter awetgetfilter = new AttrGetFilter();
            awetgetfilter.Props(1);

            AttrCndFilter awetcndfilter = new AttrCndFilter();

            AttrVector dataIds = new AttrVector();
            awetcndfilter[36908].contains(groupId);

            AttrVector groups = SPGlobal.get_objects(0, awetgetfilter, awetcndfilter);

            foreach (AttrObject ao in groups)
            {
                // Matching ids keep the buffer's order, and groupId is appended after them as the
                // last element.
                dataIds.push_back((int)ao[1]);
            }
            // add the group id to the list of included Group ids
            dataIds.push_back(groupId);

            return dataIds;
        }

        /// <summary>
        /// Returns the group itself plus every group whose 36908 value contains it, each with 1330
        /// overwritten by "36909/16" and the vector sorted by that string.
        /// </summary>
        private AttrVector getGroupSubGroupPaths(int groupId)
        {
            SharedBuffer SPGlobal = NMDB.SharedBufferFactory.connect(srv, "SharedBufferServerGroup");

            AttrGetFilter awetgetfilter = new AttrGetFilter();
            awetgetfilter.Props(1, 16, 36909);

            AttrCndFilter cnd_1 = new AttrCndFilter();
            AttrCndFilter cnd_2 = new AttrCndFilter();
            cnd_1[36908].contains(groupId);
            cnd_2[1].eq(groupId);
            // The OR brings the group itself into the result alongside the matching groups, which
            // a contains condition alone would not include.
            cnd_1 = cnd_1.OR(cnd_2);


            AttrVector groupPath = SPGlobal.get_objects(0, awetgetfilter, cnd_1);

            foreach (AttrObject ao in groupPath)
            {
                // This writes into the fetched objects themselves, which are then returned, so
                // callers see the combined value in 1330 rather than the original.
                ao[1330] = ao[36909] + "/" + ao[16];
            }

            groupPath.sort(new ObjectPred(1330));

            return groupPath;
        }

        /// <summary>
        /// Reads one poll's archive rows over [StartTimeUtc, EndTimeUtc) and returns min, max,
        /// weighted average and the sum of weighted values through the out parameters.
        /// </summary>
        private void getAggregatedValuesFromSeries(int pollId, int propId, out double avg, out double min, out double max, out double sum)
        {

            AttrVector aRowVec;

            AttrObject filter = new AttrObject();
            filter[1621] = pollId;
            ArchiveView archiveView;
            // Property 1597 is served from archive view 12800, and every other property from 8320.
            if (propId != 1597)
                archiveView = Archive.connect(srv).create_av(8320, filter);
            else
                archiveView = Archive.connect(srv).create_av(12800, filter);

            // Property 1573 is the timestamp both filters use, and sorting on it returns rows in
            // time order.
            AttrGetFilter propertyFilter = new AttrGetFilter();
            propertyFilter = propertyFilter.Props(1573);
            propertyFilter.add_to_sortlist(1573);
            AttrCndFilter fromDateFilter = new AttrCndFilter();
            // The lower bound is inclusive (ge) and the upper bound exclusive (ls), so a row
            // stamped exactly at EndTimeUtc is left out.
            fromDateFilter[1573].ge(StartTimeUtc);

            AttrCndFilter toDateFilter = new AttrCndFilter();
            toDateFilter[1573].ls(EndTimeUtc);

            int propValue = 0;
            int propWeight = 0;
            // Only properties the view's info lists are requested. When several candidates exist,
            // the one listed last decides propWeight or propValue.
            foreach (AttrObject arc in archiveView.info)
            {
                if ((int)arc[1] == 1592)
                {
                    // 1592 and 1559 are both candidates for the weight, and either one replaces
                    // the other if it appears later in info.
                    propertyFilter = propertyFilter.Props(1592);
                    propWeight = 1592;
                }
                if ((int)arc[1] == 1559)
                {
                    propertyFilter = propertyFilter.Props(1559);
                    propWeight = 1559;
                }
                // 1312 is the fallback value column, and it is replaced by propId itself when
                // propId also appears in info.
                if ((int)arc[1] == 1312)
                {
                    propertyFilter = propertyFilter.Props(1312);
                    propValue = 1312;
                }
                if ((int)arc[1] == propId)
                {
                    propertyFilter = propertyFilter.Props(propId);
                    propValue = propId;
                }
            }

            // Combines the two bounds into a single condition for the load call below.
            toDateFilter = fromDateFilter.AND(toDateFilter);

            // Loads the selected columns, then reads every row from index 0 up to max_size.
            archiveView.load(propertyFilter, toDateFilter);
            aRowVec = archiveView.get_objects_at(0, archiveView.max_size);
            avg = 0;
            min = 0;
            max = 0;
            sum = 0;
            int nrow = 0;
            double total = 0;
            // Rows whose value is missing or not a value type are skipped entirely and count
            // toward none of the results.
            foreach (AttrObject rows in aRowVec)
            {
                if (rows[propValue] != null && rows[propValue].GetType().IsValueType)
                {
                    double nValue = (double)rows[propValue];
                    // The first valid value seeds min, so min reflects real data instead of the
                    // initial 0; max starts at 0 and is only raised.
                    if (nrow++ == 0) min = nValue;
                    if (nValue < min) min = nValue;
                    if (nValue > max) max = nValue;
                    // Only rows that also carry a weight contribute to the average and to sum.
                    // Rows without a weight still affect min and max.
                    if (rows[propWeight] != null && rows[propWeight].GetType().IsValueType)
                    {
                        double weight = (double)rows[propWeight];
                        total += weight;
                        avg += weight * nValue;
                        sum += nValue;
                    }
                }
            }
            // Weighted mean: values 10 with weight 1 and 20 with weight 3 give (10 + 60) / 4 =
            // 17.5.
            avg = avg / total;
        }

        /// <summary>
        /// Reduces a series from getArchiveSeries to one number according to aggregateFunction:
        /// 1793 and 1792 read per-row extrema columns, 1794 is a weighted mean and 13583 a plain
        /// sum. unitPercent excludes values outside 0..maxPercentageValue.
        /// </summary>
        private double getAggregatedValue(int aggregateFunction, int propId, AttrVector series, bool unitPercent = false)
        {
            double returnValue = 0;
            // An empty series gives 0 for every function.
            if (series.Count > 0)
            {
                AttrObject result = (AttrObject)series[0];
                // 1597 has no value column of its own here, so its values are read from 1312,
                // matching the column getArchiveSeries selects for it.
                int sPropId = (propId == 1597) ? 1312 : propId;
                int propWeight = 0;
                // Only the first row's keys are inspected. 1592 stops the search and wins over
                // 1559, which is kept only when 1592 is absent.
                foreach (int key in result.Keys)
                {
                    if (key == 1592)
                    {
                        propWeight = key;
                        break;
                    }
                    if (key == 1559)
                    {
                        propWeight = key;
                    }
                }

                // The extrema branch runs only when the first row carries the aggregate column,
                // which getArchiveSeries adds when called with getExtrema.
                if (result.ContainsKey(aggregateFunction))
                {
                    // Maximum over rows of each row's 1793 value. It starts from 0, so the result
                    // is never negative.
                    if (aggregateFunction == 1793)
                    {
                        foreach (AttrObject rows in series)
                        {
                            if (rows[sPropId] != null && rows[sPropId].GetType().IsValueType)
                            {
                                double value = (double)rows[aggregateFunction];
                                int nValues = (int)rows[1425];
                                // A zero extreme over at most one sample (1425 ≤ 1) is replaced by
                                // the row's plain value, so single-sample rows report their actual
                                // reading.
                                if (value == 0 && nValues <= 1)
                                {
                                    value = (double)rows[sPropId];
                                }
                                if (value > returnValue)
                                {
                                    // In percent mode an out-of-range candidate is skipped, so a
                                    // row reading 150 with a limit of 100 cannot become the
                                    // maximum.
                                    if (unitPercent && (value < 0 || value > maxPercentageValue))
                                        continue;
                                    returnValue = value;
                                }
                            }
                        }
                    }
                    // Minimum over rows of each row's 1792 value, seeded from the first row's
                    // plain value rather than from its 1792 column.
                    if (aggregateFunction == 1792)
                    {
                        if (result[sPropId] == null || !result[sPropId].GetType().IsValueType)
                            returnValue = 0;
                        else
                        {
                            // Seeding from real data lets the minimum go above 0. A first row of
                            // 40 followed by extremes 35 and 50 gives 35.
                            returnValue = (double)result[sPropId];
                            foreach (AttrObject rows in series)
                            {
                                if (rows[sPropId] != null && rows[sPropId].GetType().IsValueType)
                                {
                                    double value = (double)rows[aggregateFunction];
                                    int nValues = (int)rows[1425];
                                    if (value == 0 && nValues <= 1)
                                    {
                                        value = (double)rows[sPropId];
                                    }
                                    if (value < returnValue)
                                    {
                                        if (unitPercent && (value < 0 || value > maxPercentageValue))
                                            continue;
                                        returnValue = value;
                                    }
                                }
                            }
                            // The seed itself is not range-checked inside the loop, so this final
                            // check turns an out-of-range result into 0 in percent mode.
                            if (unitPercent && (returnValue < 0 || returnValue > maxPercentageValue))
                                returnValue = 0;
                        }

                    }
                }
                else
                {
                    // Reached only when the first row lacks the aggregate column, so 1794 and
                    // 13583 work on plain values.
                    if (aggregateFunction == 1794)
                    {
                        // Without a weight column found in the first row there is nothing to
                        // weight by, so the function returns 0 at once.
                        if (propWeight == 0 || sPropId == 0)
                            return 0;
                        double sum = 0;
                        double totalWeight = 0;
                        foreach (AttrObject rowObj in series)
                        {
                            if (rowObj[sPropId] != null && rowObj[sPropId].GetType().IsValueType)
                            {
                                double value = (double)rowObj[sPropId];
                                if (unitPercent && (value < 0 || value > maxPercentageValue))
                                    continue;
                                if (rowObj[propWeight] != null && rowObj[propWeight].GetType().IsValueType)
                                {
                                    double weight = (double)rowObj[propWeight];
                                    sum += value * weight;
                                    totalWeight += weight;
                                }
                            }
                        }
                        // Values 50 and 100, each with weight 2, give 300 / 4 = 75. When no
                        // weights were added, the sum is divided by the full row count instead.
                        if (totalWeight > 0)
                            returnValue = sum / totalWeight;
                        else
                            returnValue = sum / series.Count;
                    }
                    // 13583 adds up the plain values of every row holding one, with no weighting
                    // and no range filter.
                    if (aggregateFunction == 13583)
                    {
                        // Percent-based series never produce a sum; they return 0.
                        if (sPropId == 0 || unitPercent)
                            return 0;
                        double value = 0;
                        foreach (AttrObject rowObj in series)
                        {
                            if (rowObj[sPropId] != null && rowObj[sPropId].GetType().IsValueType)
                            {
                                value += (double)rowObj[sPropId];
                            }
                        }
                        returnValue = value;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Loads one poll's archive series over [StartTimeUtc, EndTimeUtc) and reports through
        /// pValue which column holds the values. An empty vector is returned when the view offers
        /// neither 1312 nor propId.
        /// </summary>
        private AttrVector getArchiveSeries(int pollId, int propId, out int pValue, bool getExtrema = false)
        {
            AttrObject filter = new AttrObject();
            filter[1621] = pollId;
            // For 1597 the view is not narrowed by property, matching the separate view 12800
            // chosen below.
            if (propId != 1597)
            {
                filter[261] = propId;
            }
            // Sets 1559 to a zero duration and 1425 to the history limit as part of the view's
            // filter.
            filter[1559] = (DURATION)0;

            // A non-positive limit is replaced by N_SERIES in the field itself, so later calls see
            // the default too.
            if (maxNHistValues <= 0) maxNHistValues = N_SERIES;
            filter[1425] = maxNHistValues;

            ArchiveView archiveView;
            if (propId != 1597)
                archiveView = Archive.connect(srv).create_av(8320, filter);
            else
                archiveView = Archive.connect(srv).create_av(12800, filter);



            AttrGetFilter propertyFilter = new AttrGetFilter();
            propertyFilter = propertyFilter.Props(1573);
            propertyFilter.add_to_sortlist(1573);
            AttrCndFilter fromDateFilter = new AttrCndFilter();
            fromDateFilter[1573].ge(StartTimeUtc);

            AttrCndFilter toDateFilter = new AttrCndFilter();
            toDateFilter[1573].ls(EndTimeUtc);

            // As in getAggregatedValuesFromSeries, the last of 1312 or propId present in info
            // becomes the value column.
            pValue = 0;
            foreach (AttrObject arc in archiveView.info)
            {
                if ((int)arc[1] == 1592)
                {
                    propertyFilter = propertyFilter.Props(1592);
                }
                if ((int)arc[1] == 1559)
                {
                    propertyFilter = propertyFilter.Props(1559);
                }
                if ((int)arc[1] == 1312)
                {
                    propertyFilter = propertyFilter.Props(1312);
                    pValue = 1312;
                }
                if ((int)arc[1] == propId)
                {
                    propertyFilter = propertyFilter.Props(propId);
                    pValue = propId;
                }
            }
            // Returning early skips the load when there is no value column to read.
            if (pValue == 0)
            {
                return new AttrVector();
            }

            // Adds the 1793, 1792 and 1425 columns that the extrema branch of getAggregatedValue
            // reads.
            if (getExtrema)
            {
                propertyFilter = propertyFilter.Props(1793, 1792, 1425);
            }

            // Combines the inclusive lower bound with the exclusive upper bound, giving the
            // half-open window [StartTimeUtc, EndTimeUtc).
            toDateFilter = fromDateFilter.AND(toDateFilter);

            archiveView.load(propertyFilter, toDateFilter);
            return archiveView.get_objects_at(0, archiveView.max_size);
        }

        /// <summary>
        /// Finds the time zone id for the current user from the "sys_gmtminoffset" setting, falling
        /// back to the entry stored for 0, and then to 26 when no zone matches.
        /// </summary>
        private int GetUserTimeZoneId()
        {
            AttrGetFilter awetgetfilter = new AttrGetFilter(9605);
            AttrCndFilter awetcndfilter = new AttrCndFilter();

            // Both conditions must hold: the setting name and the owner id from getUserDataId().
            awetcndfilter[9499].eq(getUserDataId());
            awetcndfilter[9574].eq("sys_gmtminoffset");

            AttrVector vecSettings = srv.get(awetgetfilter, awetcndfilter);

            // Only the owner condition is replaced, so the second query asks for the same setting
            // stored under 0.
            if (vecSettings.Count == 0)
            {
                awetcndfilter[9499].eq(0);
                vecSettings = srv.get(awetgetfilter, awetcndfilter);
            }

            foreach (AttrObject ao in vecSettings)
            {
                awetgetfilter = new AttrGetFilter(9824);
                awetcndfilter = new AttrCndFilter();

                // The setting's 9575 value is converted to an int and matched against 10613 of the
                // zone objects.
                awetcndfilter[10613].eq(System.Convert.ToInt32(ao[9575]));

                // This overload is iterated as ints, and the first id found ends the method at
                // once.
                AttrVector zones = srv.get(1, awetgetfilter, awetcndfilter);
                foreach (int zone in zones)
                {
                    return zone;
                }
            }

            // Reached when neither query returns a setting or no zone matches the stored value.
            return 26;
        }

        /// <summary>
        /// Builds currentTimeZone from the zone object with the given id. When no zone matches, the
        /// constructor receives null.
        /// </summary>
        private void SetTimeZoneInformation(int timeZoneId)
        {
            AttrGetFilter awetgetfilter = new AttrGetFilter(9824);
            AttrCndFilter awetcndfilter = new AttrCndFilter();

            awetcndfilter[1].eq(timeZoneId);
            AttrObject ao = null;
            AttrVector zones = srv.get(awetgetfilter, awetcndfilter);
            if (zones != null && zones.Count > 0)
                ao = (AttrObject)zones[0];

            // getAvailMatrix relies on this field to convert its local periods to UTC, so it has
            // to be set before that method runs.
            currentTimeZone = new TimeZoneInformation(ao);
        }

        /// <summary>
        /// Loads the percent limit, history limit and history aggregation mode from run parameters
        /// or stored report parameters. Each value goes through Convert.ToInt32, which throws on
        /// non-numeric text.
        /// </summary>
        private void SetGlobalVariables()
        {
            // maxPercentageValue only ever comes from the stored report parameter, and an empty
            // value leaves the field unchanged.
            string res = getReportParValueFromDB("maxpercentagevalue");

            if (res != "")
            {
                maxPercentageValue = Convert.ToInt32(res);
            }

            // A present run parameter suppresses the stored value even when it is empty.
            if (getRunParameter("maxnhistvalues", out res, pParamList))
            {
                // Only fills a still-unset limit, so a positive value set earlier is kept.
                if (res != "" && maxNHistValues <= 0)
                {
                    maxNHistValues = Convert.ToInt32(res);
                }
            }
            else
            {
                res = getReportParValueFromDB("maxnhistvalues");
                if (res != "" && maxNHistValues <= 0)
                {
                    maxNHistValues = Convert.ToInt32(res);
                }
            }

            // Unlike the history limit, aggrModeHist is overwritten whenever a non-empty value is
            // found.
            if (getRunParameter("aggrmodehist", out res, pParamList))
            {
                if (res != "")
                {
                    aggrModeHist = Convert.ToInt32(res);
                }
            }
            else
            {
                res = getReportParValueFromDB("aggrmodehist");
                if (res != "")
                {
                    aggrModeHist = Convert.ToInt32(res);
                }
            }
        }

        /// <summary>
        /// Parses a separated list of integers into an AttrVector. "3,1,2" gives [3, 1, 2], or [1,
        /// 2, 3] when sort is true.
        /// </summary>
        internal AttrVector getIdVctFstr(string s, string sep = ",", bool sort = false)
        {
            AttrVector vector = new AttrVector();
            // Only the first character of sep is used. An empty piece such as the one in "1,,2",
            // or an empty s, makes Convert.ToInt32 throw a FormatException.
            foreach (string substr in s.Split(sep[0]))
            {
                vector.push_back(System.Convert.ToInt32(substr));
            }

            // Sorting happens after all pieces are parsed, so the input order does not need to be
            // sorted.
            if (sort) vector.sort();

            return vector;
        }

        /// <summary>
        /// Same split as getIdVctFstr but keeps the pieces as strings. Empty pieces are kept, so
        /// "a,,b" gives three entries.
        /// </summary>
        internal AttrVector getStrVctFstr(string s, string sep = ",", bool sort = false)
        {
            AttrVector vector = new AttrVector();
            foreach (string substr in s.Split(sep[0]))
            {
                vector.push_back(substr);
            }
            if (sort) vector.sort();

            return vector;
        }
        /// <summary>
        /// Connects a CSlmAvail to nmdbsrvname and applies the report's maintenance and user
        /// restriction settings. Callers pass null and receive the new instance through ref.
        /// </summary>
        private void availInit(ref CSlmAvail PAvail)
        {
            PAvail = CSlmAvail.connect(nmdbsrvname, 0);

            #region Avail-Flag

            string tmp = "";
            PAvail.IgnoreMaintenance = false;

            // Maintenance is ignored only when the run parameter is exactly "1"; any other value
            // or its absence leaves it false.
            if (getRunParameter("ignoreMaintenance", out tmp, pParamList) && tmp == "1")
                PAvail.IgnoreMaintenance = true;
            #endregion

            AttrVector idVector = null;
            // A positive result from check4UserCnd restricts availability to that user id. Zero or
            // a negative result leaves the restriction unset.
            int res = check4UserCnd(out idVector);
            if (res > 0)
            {
                PAvail.UserIdRestriction = res;
            }
        }

        /// <summary>
        /// Looks up the report run with id reportrunref and builds a user from its 9484 value,
        /// filling in that user's time zone info.
        /// </summary>
        private WMDL.User getUserObject(int reportrunref)
        {
            WMDL.User oUsr = null;
            AttrGetFilter getFilter = new AttrGetFilter();
            AttrCndFilter cndFilterReportRun = new AttrCndFilter();

            getFilter.ObjectType = 9489;
            getFilter.Props(9484);
            cndFilterReportRun[1].eq(reportrunref);

            // Returns null when no report run matches.
            AttrVector v = srv.get(getFilter, cndFilterReportRun);
            if (v.size() > 0)
            {
                // When several rows match, each one builds a user and the last one is returned.
                foreach (AttrObject obj in v)
                {
                    oUsr = WMDL.UserFactory.InitBySupporter((int)obj[9484]);
                    WMDL.Common.getUsrTimezoneInfo(ref oUsr);

                }
                return oUsr;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Produces HT_INVENTORYCAPTION, a one-row summary of the report run's object, status,
        /// source and object-type parameters.
        /// </summary>
        private void getInventoryCaption(int reportrunId)
        {
            String info = String.Empty;
            // Defaults used when the run has no matching parameter: status 0, source -1 (cast
            // unchecked into the enum) and object type 0.
            WMDL.ChangeHistFilter.HistStatus status = (WMDL.ChangeHistFilter.HistStatus)0;
            WMDL.Common.Source source = unchecked((WMDL.Common.Source)(-1));
            SB_CHANGE_HIST_OBJ_TYPE objectType = (SB_CHANGE_HIST_OBJ_TYPE)0;
            m_datatable = new DataTable("HT_INVENTORYCAPTION");
            m_datatable.Columns.Add("P_OBJECT", typeof(System.String));
            m_datatable.Columns.Add("P_STATUS", typeof(System.String));
            m_datatable.Columns.Add("P_SOURCE", typeof(System.String));
            m_datatable.Columns.Add("P_OBJECTTYPE", typeof(System.String));

            AttrGetFilter getFilter = new AttrGetFilter();
            AttrCndFilter cndFilter = new AttrCndFilter();

            getFilter.ObjectType = (int)NM.ObjectType.REPORTRUN;
            cndFilter[(int)NM.reportruns.ID].eq(reportrunId);

            // Every parameter row of the run is read, and each row is matched by its parameter
            // name.
            AttrVector v = srv.get(getFilter, cndFilter);

            for (int i = 0; i < v.size(); i++)
            {
                // If a name appears more than once, the last row read sets the value.
                switch ((string)((AttrObject)v[i])[(int)NM.reportruns.REPORTPARNAME])
                {
                    case "IDLIST":
                        // obj_type selects how the IDLIST value is read. For "1" it is passed on
                        // as a string of group ids, for "2" as a single integer node id, and any
                        // other type leaves info empty.
                        getRunParameter("obj_type", out String idType, pParamList);
                        switch (idType)
                        {
                            // Groups 
                            case "1":
                                info = GetGroupNamesFromSB(Convert.ToString(((AttrObject)v[i])[(int)NM.reportruns.REPORTPARVALUE]));
                                break;
                            case "2":
                                info = GetNodeNameFromSB(Convert.ToInt32(((AttrObject)v[i])[(int)NM.reportruns.REPORTPARVALUE]));
                                break;
                            default:
                                break;
                        }
                        break;
                    case "Status":
                        // The stored value goes through Convert.ToInt32 and is cast to the enum
                        // without a range check.
                        status = (WMDL.ChangeHistFilter.HistStatus)Convert.ToInt32(((AttrObject)v[i])[(int)NM.reportruns.REPORTPARVALUE]);
                        break;
                    case "Source":
                        source = (WMDL.Common.Source)Convert.ToInt32(((AttrObject)v[i])[(int)NM.reportruns.REPORTPARVALUE]);
                        break;
                    case "ot":
                        objectType = (SB_CHANGE_HIST_OBJ_TYPE)Convert.ToInt32(((AttrObject)v[i])[(int)NM.reportruns.REPORTPARVALUE]);
                        break;
                    default:
                        break;
                }
            }

            // Exactly one row is written, whether or not any parameter rows were found.
            m_dataRow = m_datatable.NewRow();
            m_dataRow["P_OBJECT"] = info;
            m_dataRow["P_STATUS"] = status;
            m_dataRow["P_SOURCE"] = source;
            m_dataRow["P_OBJECTTYPE"] = objectType;
            m_datatable.Rows.Add(m_dataRow);

            // Add the new DataTable to the DataSet.
            m_dataset.Tables.Add(m_datatable);
            // Makes this caption table the one the shared row enumerator walks, as the other
            // report methods do for theirs.
            m_ie = m_datatable.Rows.GetEnumerator();
        }
        #endregion


        #endregion
    }
}
