/*
 * Builds the DataTables behind the availability and SLM ticket reports, reading run parameters,
 * running availability calculations through CSlmAvail and fetching objects from the server or its
 * shared buffers. Each top-level method fills m_datatable, adds it to m_dataset and points m_ie at
 * its rows, so the reader walks whatever table was built last. The helper methods only append rows
 * to the current m_datatable and rely on a caller having created it with matching columns. Ticket
 * figures flow getSLMTicketData → getSLMTcktData4Property → getSLMquantity → getSLMPollProp →
 * GetHistoryTables. Node and monitored-object detail rows flow through FillDatasetAvaildetailNodes
 * and addDetailEntries.
 */
#region Using Directives

using System;
using System.Data;
using Microsoft.ReportingServices.DataProcessing;
using NMDB;
using System.Text.RegularExpressions;
using CALVENEX.RS.Extensions;

#endregion

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
    {
        #region Internal Methodes
        #region standard methods

        /// <summary>
        /// Builds an HT_AVAILDETAIL table for the polls in run parameter IDLIST plus grphI (for
        /// example IDLIST0 when grphI is 0), keeping only the polls selected by the loop below.
        /// </summary>
        private void GetAvailMODynPerf(int grphI)
        {
            string pollList = "";
            getRunParameter("IDLIST" + grphI, out pollList, pParamList);
            // Only graph 0 can replace its list with a dynamic one, and only when DYNAMICIDLIST is
            // exactly "1"; a missing parameter leaves the static list in place.
            if (grphI == 0)
            {
                string sDynamicPollListActiv;
                if (getRunParameter("DYNAMICIDLIST", out sDynamicPollListActiv, pParamList))
                {
                    if (sDynamicPollListActiv == "1")
                    {
                        pollList = GetDynamicIdList(0);
                    }
                }
            }
            AttrVector vecPolls4Avail = new AttrVector();
            string[] aPollSets = pollList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Entries are "id;item;item...", separated by commas; empty entries are skipped. An id
            // is kept when any item after it equals "4711". Each id is parsed before its items are
            // checked, so an empty or non-numeric id throws.
            for (int i = 0; i <= aPollSets.GetUpperBound(0); i++)
            {
                string[] aPollItems = aPollSets[i].Split(';');
                int iPollId = Convert.ToInt32(aPollItems[0]);
                for (int j = 1; j <= aPollItems.GetUpperBound(0); j++)
                {
                    if (aPollItems[j] == "4711")
                    {
                        vecPolls4Avail.push_back(iPollId);
                        break;
                    }
                }
            }
            // The table is created even when no poll qualifies, so the reader still gets an empty
            // HT_AVAILDETAIL table.
            prepareAvailDetailDataset("HT_AVAILDETAIL");
            if (vecPolls4Avail.size() > 0)
            {
                CSlmAvail availObj = null;
                // One calculation over the whole report interval with mode 0 and id 0 serves every
                // poll row added below.
                availInit(ref availObj);
                availObj.CalcAvail(this.StartTimeUtc, this.EndTimeUtc, 0, 0);
                Double PAvail = 0.0;

                // Load polls from shared buffer
                var pObject = SharedBufferFactory.connect(this.srv, "SharedBufferServerPoll");
                var pGetFilter = new AttrGetFilter();
                // The id vector is replaced by the fetched poll objects, so the loop below
                // iterates objects, not ids.
                vecPolls4Avail = pObject.get_objects(vecPolls4Avail, pGetFilter);
                String sPollDisplayName;
                foreach (AttrObject oPoll in vecPolls4Avail)
                {
                    sPollDisplayName = this.getMOsP_NAME((String)oPoll[(int)NMDB.PROPT.pt_name], (String)oPoll[(int)NMDB.PROPT.pt_instance]);
                    // PAvail is passed by reference to every call, so all rows share the same
                    // running value.
                    addDetailEntries(availObj, (String)oPoll[(int)NMDB.PROPT.pt_alias],
                                                                "", "", "", ref PAvail,
                                                                (int)oPoll[(int)PROPT.pt_id], sPollDisplayName, (int)oPoll[(int)NMDB.PROPT.pt_weight], 0,
                                                                NMDB.AVOT.xo_poll);
                }
            }
            m_dataset.Tables.Add(m_datatable);
            this.m_ie = m_datatable.Rows.GetEnumerator();
        }
        #endregion

        #region beta methods
        /// <summary>
        /// Returns the history-table records for a poll, ordered by how coarse each table is.
        /// Records are matched on property 1752 equal to the poll id, and a priority is written
        /// into each record before sorting.
        /// </summary>
        private NMDB.AttrVector GetHistoryTables(int pollId)
        {
            var oHFilter = new NMDB.AttrCndFilter();
            oHFilter[1752].eq(pollId);
            var oHGFilter = new NMDB.AttrGetFilter();
            oHGFilter.ObjectType = (int)NMDB.OTYPE.ot_hinfo;
            oHGFilter = oHGFilter.Props(1, (int)NMDB.PROPT.pt_table_hist, (int)NMDB.PROPT.pt_poll_id);
            NMDB.AttrVector vecHits = srv.get(oHGFilter, oHFilter);

            foreach (NMDB.AttrObject oHist in vecHits)
            {
                var sTable = oHist[(int)NMDB.PROPT.pt_table_hist] as String;
                // Priorities run 1 (archiveyear) to 5 (history), case-insensitively; a table with
                // any other name gets no priority here and keeps whatever pt_priority already
                // holds.
                switch (sTable.ToLower())
                {
                    case "archiveyear":
                        oHist[(int)NMDB.PROPT.pt_priority] = 1; break;
                    case "archivemonth":
                        oHist[(int)NMDB.PROPT.pt_priority] = 2; break;
                    case "archiveweek":
                        oHist[(int)NMDB.PROPT.pt_priority] = 3; break;
                    case "archiveday":
                        oHist[(int)NMDB.PROPT.pt_priority] = 4; break;
                    case "history":
                        oHist[(int)NMDB.PROPT.pt_priority] = 5; break;
                }
            }
            // Sorts by the priority just assigned, so coarser archives come first and the history
            // table comes last.
            vecHits.sort(new ObjectPred((int)NMDB.PROPT.pt_priority));
            return vecHits;
        }

        /// <summary>
        /// Sums, over all given poll ids, the last value of propId recorded just after the report
        /// end. Returns 0 when the list is empty or no poll has records in the window.
        /// </summary>
        private double getSLMPollProp(NMDB.AttrVector pollIds, NMDB.PROPT propId = NMDB.PROPT.pt_quantity)
        {
            double retVal = 0;
            foreach (int pollId in pollIds)
            {
                var vecHits = GetHistoryTables(pollId);
                var vecAll = new NMDB.AttrVector();
                // all History Tables
                foreach (NMDB.AttrObject oHist in vecHits)
                {
                    // Object Get Filter: 
                    var oGFilter = new NMDB.AttrGetFilter();
                    // The history record's pt_id is used as the object type to query, so each
                    // history table is read as its own object type.
                    oGFilter.ObjectType = (int)oHist[(int)NMDB.PROPT.pt_id];
                    oGFilter = oGFilter.Props((int)NMDB.PROPT.pt_time, (int)propId);
                    oGFilter.add_to_sortlist((int)NMDB.PROPT.pt_time);
                    var oCFilter = new NMDB.AttrCndFilter();
                    // The window starts at EndTimeUtc inclusive and ends before EndTimeUtc plus
                    // (dayofmonth * 24 + 6) hours: a dayofmonth of 3 gives a 78-hour window, an
                    // empty value gives 6 hours. A non-numeric value makes Convert.ToInt32 throw.
                    oCFilter[(int)NMDB.PROPT.pt_time].ge(this.EndTimeUtc);
                    var oCFilter2 = new NMDB.AttrCndFilter();
                    var sfDayOfMonth = this.getReportParValueFromDB("dayofmonth");
                    int iDayOfMonth = (string.IsNullOrEmpty(sfDayOfMonth) ? 0 : Convert.ToInt32(sfDayOfMonth));
                    oCFilter2[(int)NMDB.PROPT.pt_time].ls(this.EndTimeUtc.AddHours(iDayOfMonth * 24 + 6));
                    oCFilter = oCFilter.AND(oCFilter2);
                    var vecTables = srv.get(oGFilter, oCFilter);
                    // Results of all history tables are merged into one vector in table-priority
                    // order, each sorted by time.
                    vecAll.merge(vecTables);
                }
                // take last value: 
                if (vecAll.size() > 0)
                {
                    // Takes the element at the last index of the merged vector; a value whose text
                    // is empty counts as 0, anything else must be a Double.
                    var oLastRec = (AttrObject)vecAll[(vecAll.size() - 1)];
                    retVal += oLastRec[(int)propId].ToString() == "" ? 0 : (Double)oLastRec[(int)propId];
                }
            }
            return retVal;
        }

        /// <summary>
        /// Selects polls whose name ends with qName and returns the summed propId value of those
        /// polls from getSLMPollProp, or -1 when none match. With priority -1 every matching poll
        /// is used; otherwise only the first poll whose name carries that priority number.
        /// </summary>
        private double getSLMquantity(String qName, AttrVector polls, Int32 priority, NMDB.PROPT propId = NMDB.PROPT.pt_quantity)
        {
            var vecPolls = new AttrVector();

            foreach (AttrObject oPoll in polls)
            {
                var pollName = (String)oPoll[(int)NMDB.PROPT.pt_name];
                var lastIdxQuantity = pollName.LastIndexOf(qName);
                // LastIndexOf plus the Substring check means the name must end with qName; a name
                // that is exactly qName (index 0) never matches.
                if (lastIdxQuantity > 0 && pollName.Substring(lastIdxQuantity) == qName)
                {
                    if (priority == -1) vecPolls.push_back((int)oPoll[(int)NMDB.PROPT.pt_id]);
                    else
                    {
                        // Captures the last run of digits before qName, allowing non-digits in
                        // between: for "p2_responseintime" and priority 2 the group is "2" and the
                        // poll is taken; "p12_responseintime" yields 12, not 2.
                        var rxpPriority = new System.Text.RegularExpressions.Regex(@"(\d+)[^0-9]*" + qName + "$");
                        var match = rxpPriority.Match(pollName);
                        if (match.Success)
                        {
                            var pollPriority = Convert.ToInt32(match.Groups[1].Value);
                            if (pollPriority == priority)
                            {
                                vecPolls.push_back((int)oPoll[(int)NMDB.PROPT.pt_id]);
                                // The break stops after the first poll with the requested
                                // priority, so at most one poll counts per priority.
                                break;
                            }
                        }
                    }
                }
            }
            // -1 tells the caller that no poll matched, as opposed to a matched poll whose value
            // is 0.
            if (vecPolls.Count == 0) return -1;
            return getSLMPollProp(vecPolls, propId);
        }

        /// <summary>
        /// Creates the ticket table: HT_SLMTICKETSUM holds one summed row per status unit,
        /// HT_SLMTICKETPRIORITIES adds priority and target columns for one row per priority.
        /// </summary>
        private void prepareSLMTicketDataset(Boolean sumUpPriorities = true)
        {
            if (sumUpPriorities) this.m_datatable = new DataTable("HT_SLMTICKETSUM");
            else
            {
                this.m_datatable = new DataTable("HT_SLMTICKETPRIORITIES");
                m_datatable.Columns.Add("P_PRIORITY", typeof(Int32));
                m_datatable.Columns.Add("P_RESOLUTIONTARGET", typeof(Double));
                m_datatable.Columns.Add("P_RESPONSETARGET", typeof(Double));
            }

            m_datatable.Columns.Add("P_NAME", typeof(String));
            m_datatable.Columns.Add("P_RESOLUTIONINTIME", typeof(Double));
            m_datatable.Columns.Add("P_RESOLUTIONOUTTIME", typeof(Double));
            m_datatable.Columns.Add("P_RESOLUTIONPERCENTAGE", typeof(Double));
            m_datatable.Columns.Add("P_RESPONSEINTIME", typeof(Double));
            m_datatable.Columns.Add("P_RESPONSEOUTTIME", typeof(Double));
            m_datatable.Columns.Add("P_RESPONSEPERCENTAGE", typeof(Double));
        }

        /// <summary>
        /// Builds the ticket table for the status units whose property 36910 contains run parameter
        /// slmgroupid. A missing or non-numeric slmgroupid makes Convert.ToInt32 throw.
        /// </summary>
        private void getSLMTicketData(Boolean sumUpPriorities = true)
        {
            prepareSLMTicketDataset(sumUpPriorities);
            string group_id = "";
            getRunParameter("slmgroupid", out group_id, this.pParamList);
            //// Get some Status Units 
            var vecStatusUnits = new AttrVector();
            var oGFilter = new AttrGetFilter();
            var oCFilter = new AttrCndFilter();
            oGFilter.ObjectType = (int)OTYPE.ot_node;
            oGFilter.Props((int)PROPT.pt_collect, (int)PROPT.pt_members, (int)PROPT.pt_name);
            oCFilter[36910].contains(Convert.ToInt32(group_id));
            // Status units come from the node shared buffer through a filter part and a pt_name
            // index part built from the same condition filter.
            var sGetBusinessViews_ClientPart = SBNode.connect(srv);
            var sGetBusinessViews_SharedFilterPart = sGetBusinessViews_ClientPart.create_ObjectFilter(oCFilter);
            var sGetBusinessViews_SharedIndexPart = sGetBusinessViews_SharedFilterPart.create_ObjectIndex((int)PROPT.pt_name);
            vecStatusUnits = sGetBusinessViews_SharedIndexPart.get_objects(0, oGFilter, oCFilter);

            var sGetPOllDetailInfo = SBPoll.connect(srv);
            foreach (AttrObject oSU in vecStatusUnits)
            {
                // Each status unit's members carry, in property 1593, the ids that are matched
                // against property 1569 of the polls below.
                var vecPolls4SU = (AttrVector)oSU[(int)PROPT.pt_members];
                var idBuisnessViews = new AttrVector();
                foreach (AttrObject oId4BusinessView in vecPolls4SU)
                {
                    idBuisnessViews.push_back(oId4BusinessView[1593]); 
                }
                var pollResult = new AttrVector();
                oGFilter = new AttrGetFilter();
                oCFilter = new AttrCndFilter();
                oGFilter.ObjectType = (int)OTYPE.ot_poll;
                oGFilter.Props((int)PROPT.pt_name);
                oCFilter[1569].eq(idBuisnessViews);
                // Only polls whose property 8564 equals 2 are fetched.
                oCFilter[8564].eq(2);

                // One poll list per status unit is used for every quantity lookup for that unit.
                pollResult = sGetPOllDetailInfo.get_objects(0, oGFilter, oCFilter);
                if (sumUpPriorities) getSLMTcktData4Property(oSU, pollResult);
                else
                {
                    // Priorities 0 to 4 are each evaluated on their own, so a status unit can get
                    // up to five rows; a priority without a response-in-time poll adds none.
                    getSLMTcktData4Property(oSU, pollResult, 0);
                    getSLMTcktData4Property(oSU, pollResult, 1);
                    getSLMTcktData4Property(oSU, pollResult, 2);
                    getSLMTcktData4Property(oSU, pollResult, 3);
                    getSLMTcktData4Property(oSU, pollResult, 4);
                }
            }
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Adds one row for a status unit: response and resolution in/out-of-time quantities and
        /// their percentages. Priority -1 sums all priorities and leaves the priority and target
        /// columns empty.
        /// </summary>
        private void getSLMTcktData4Property(AttrObject busView, AttrVector polls, Int32 priority = -1)
        {
            var quantityResponseIn = this.getSLMquantity("responseintime", polls, priority, NMDB.PROPT.pt_quantity);
            // Only the missing response-in-time polls suppress the row. The other quantities count
            // as 0 when no poll matched (-1).
            if (quantityResponseIn < 0) return;
            var quantityResponseOut = Math.Max(0, this.getSLMquantity("responseouttime", polls, priority, NMDB.PROPT.pt_quantity));
            var responsePercentage = 100.0;
            if (quantityResponseIn + quantityResponseOut > 0)
            {
                // Percentage of in-time tickets: 8 in time and 2 late give 100 * 8 / 10 = 80; with
                // no tickets at all the value stays 100.
                responsePercentage = 100 * quantityResponseIn / (quantityResponseIn + quantityResponseOut);
            }
            var quantityResolutionIn = Math.Max(0, this.getSLMquantity("resolutionintime", polls, priority, NMDB.PROPT.pt_quantity));
            var quantityResolutionOut = Math.Max(0, this.getSLMquantity("resolutionouttime", polls, priority, NMDB.PROPT.pt_quantity));
            var resolutionPercentage = 100.0;
            if (quantityResolutionIn + quantityResolutionOut > 0)
            {
                resolutionPercentage = 100 * quantityResolutionIn / (quantityResolutionIn + quantityResolutionOut);
            }

            m_dataRow = m_datatable.NewRow();
            m_dataRow["P_NAME"] = busView[(int)PROPT.pt_name];
            if (priority != -1)
            {
                m_dataRow["P_PRIORITY"] = priority;
                // Targets read pt_ordinal instead of pt_quantity and are stored without Math.Max,
                // so -1 appears when no target poll matched that priority.
                m_dataRow["P_RESOLUTIONTARGET"] = this.getSLMquantity("resolutiontarget", polls, priority, NMDB.PROPT.pt_ordinal);
                m_dataRow["P_RESPONSETARGET"] = this.getSLMquantity("responsetarget", polls, priority, NMDB.PROPT.pt_ordinal);
            }
            m_dataRow["P_RESOLUTIONINTIME"] = quantityResolutionIn;
            m_dataRow["P_RESOLUTIONOUTTIME"] = quantityResolutionOut;
            m_dataRow["P_RESOLUTIONPERCENTAGE"] = resolutionPercentage;
            m_dataRow["P_RESPONSEINTIME"] = quantityResponseIn;
            m_dataRow["P_RESPONSEOUTTIME"] = quantityResponseOut;
            m_dataRow["P_RESPONSEPERCENTAGE"] = responsePercentage;
            m_datatable.Rows.Add(m_dataRow);
        }
        #endregion

        #region Alpha methods
        /// <summary>
        /// Builds a time series of the availability of the SLM group given in IDLIST, one row per
        /// slice of the report interval. An empty IDLIST uses id 0.
        /// </summary>
        private void GetSLMGrpAvlPercentage()
        {
            this.m_datatable = new DataTable("HT_SLMGRPAVLPERCENTAGE");
            m_datatable.Columns.Add("P_NAME", typeof(String));
            m_datatable.Columns.Add("P_ID", typeof(String));
            m_datatable.Columns.Add("P_TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add("P_VALUE", typeof(Double));
            string str_id = "";
            getRunParameter("IDLIST", out str_id, this.pParamList);

            Int32 i_id = 0;
            if (str_id != "") i_id = Convert.ToInt32(str_id);
            CSlmAvail availObj = null;
            availInit(ref availObj);
            var oldTime = this.StartTimeUtc;
            DateTime tempTime;
            
            // Global Sharedbuffer for SLM group infos
            var SBGroup = SharedBufferFactory.connect(this.srv, "SharedBufferServerGroup");
            var gobject_filter = new AttrGetFilter();
            gobject_filter.Props(16);
            // Property 16 of the shared-buffer group object supplies the name written into every
            // row.
            var group_info_obj = SBGroup.get_object(i_id, gobject_filter);
            string group_name = (string)group_info_obj[16];

            // The interval is cut into N_SERIES equal slices using OLE date numbers: with N_SERIES
            // 4 and a 4-hour interval, the slices end after 1, 2, 3 and 4 hours.
            for (Int32 i = 1; i <= N_SERIES; i++)
            {
                m_dataRow = m_datatable.NewRow();
                m_dataRow["P_NAME"] = group_name;
                m_dataRow["P_ID"] = i_id;

                tempTime = DateTime.FromOADate(this.StartTimeUtc.ToOADate() + ((Double)i / N_SERIES) * (this.EndTimeUtc.ToOADate() - this.StartTimeUtc.ToOADate()));
                // Each row is stamped with the start of its slice, converted to the report's local
                // time zone.
                m_dataRow["P_TIMESTAMP"] = this.currentTimeZone.ToLocalTime(oldTime);
                // Availability is recomputed for each slice alone, using mode 1 and the group id.
                availObj.CalcAvail(oldTime, tempTime, 1, i_id);
                m_dataRow["P_VALUE"] = availObj.GetPercentage(1, i_id);
                m_datatable.Rows.Add(m_dataRow);
                // The slice end becomes the next slice's start, so the slices join without gaps.
                oldTime = tempTime;
            }
            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = this.m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Appends one row per monitored object of a node, each carrying that object's percentage
        /// and, in P_SVALUE, the node's own percentage. It expects m_datatable to already have the
        /// HT_SLMAVAILSUM columns.
        /// </summary>
        private void GetAvailMOSum(Int32 iNodeId, Int32 iWeight, String sGroupName, String sNodeName)
        {
            CSlmAvail availObj = null;
            availInit(ref availObj);
            availObj.CalcAvail(StartTimeUtc, EndTimeUtc, 2, iNodeId);
            // The calculation for mode 2 and the node id gives the ids of kind 5, which are then
            // matched against property 1569 of the polls.
            AttrVector vecHitIds = availObj.GetIds(5);

            var oGFilter = new AttrGetFilter();
            oGFilter.ObjectType = (Int32)OTYPE.ot_poll;
            oGFilter.Props((Int32)PROPT.pt_id, (Int32)PROPT.pt_name, (Int32)PROPT.pt_instance, 1569, (Int32)PROPT.pt_alias);
            var oCFilter = new AttrCndFilter();
            oCFilter[1569].eq(vecHitIds);

            var sbMO = SharedBufferFactory.connect(this.srv, "SharedBufferServerPoll");
            var vecPolls = sbMO.get_objects(oGFilter, oCFilter);
            
            double dPercentage = availObj.GetPercentage(2, iNodeId);
            double dMOPercentage;
            
            foreach (AttrObject poll in vecPolls)
            {
                // The per-object percentage is looked up with the poll's property 1569, the same
                // id that selected the poll.
                dMOPercentage = availObj.GetPercentage(5, (int)poll[1569]);
                this.m_dataRow = this.m_datatable.NewRow();
                this.m_dataRow["P_NAME"] = sNodeName;
                this.m_dataRow["P_MONAME"] = (String)poll[(int)PROPT.pt_alias] + " - " + (String)poll[(int)PROPT.pt_instance];
                this.m_dataRow["P_GNAME"] = sGroupName;
                this.m_dataRow["P_VALUE"] = this.FormatStrAvailabilityValue(dMOPercentage);
                this.m_dataRow["P_DVALUE"] = dMOPercentage;
                this.m_dataRow["P_OBJECTTYPE"] = 5;
                this.m_dataRow["P_WEIGHT"] = iWeight;
                this.m_dataRow["P_SVALUE"] = this.FormatAvailabilityValue(dPercentage);
                this.m_dataRow["P_ID"] = iNodeId;
                this.m_datatable.Rows.Add(m_dataRow);
            }
        }
        
        /// <summary>
        /// Appends one row per node contained in a business view, with P_OBJECTTYPE 2 and, in
        /// P_SVALUE, the view's own percentage. It expects the HT_SLMAVAILSUM columns to exist in
        /// m_datatable.
        /// </summary>
        private void GetAvailBVnodeSum(Int32 iBVId, Int32 iWeight, String sGroupName, String sNodeName)
        {
            CSlmAvail availObj = null;
            availInit(ref availObj);
            availObj.CalcAvail(StartTimeUtc, EndTimeUtc, 2, iBVId);
            AttrVector vecNodeIds = availObj.GetIds(2);

            var oGFilter = new AttrGetFilter();
            oGFilter.clear();
            oGFilter.Props((Int32)PROPT.pt_id, (Int32)PROPT.pt_name);
            var sbNodes = SharedBufferFactory.connect(this.srv, "SharedBufferServerNode");
            // Node names are fetched from the node shared buffer by id; only pt_id and pt_name are
            // requested.
            var vecNodes = sbNodes.get_objects(vecNodeIds, oGFilter);
            double dPercentage = availObj.GetPercentage(2, iBVId);
            double dBVNodePercentage;

            foreach (AttrObject oNode in vecNodes)
            {
                dBVNodePercentage = availObj.GetPercentage(2, (int)oNode[(int)PROPT.pt_id]);
                this.m_dataRow = this.m_datatable.NewRow();
                this.m_dataRow["P_NAME"] = sNodeName;
                this.m_dataRow["P_MONAME"] = (String)oNode[(int)PROPT.pt_name];
                this.m_dataRow["P_GNAME"] = sGroupName;
                this.m_dataRow["P_VALUE"] = this.FormatStrAvailabilityValue(dBVNodePercentage);
                this.m_dataRow["P_DVALUE"] = dBVNodePercentage;
                this.m_dataRow["P_OBJECTTYPE"] = 2;
                this.m_dataRow["P_WEIGHT"] = iWeight;
                this.m_dataRow["P_SVALUE"] = this.FormatAvailabilityValue(dPercentage);
                this.m_dataRow["P_ID"] = iBVId;
                this.m_datatable.Rows.Add(m_dataRow);
            }
        }

        /// <summary>
        /// For a group, appends one row per business view, sorted by property 16, and right after
        /// each view row the rows of its nodes and monitored objects. Each view keeps its weight in
        /// P_WEIGHT and passes it on to those sub-rows.
        /// </summary>
        private void GetAvailBVSum(Int32 iGroupId, String sGroupName)
        {
            CSlmAvail availObj = null;
            availInit(ref availObj);
            // Mode 1 with the group id yields the ids of kind 2 used to query the business-view
            // nodes.
            availObj.CalcAvail(StartTimeUtc, EndTimeUtc, 1, iGroupId);
            AttrVector vecBVIds = availObj.GetIds(2);

            AttrGetFilter oGFilter = new AttrGetFilter();
            var oCFilter = new AttrCndFilter();

            oGFilter.ObjectType = (int)NMDB.OTYPE.ot_node;
            oGFilter.Props((int)NMDB.PROPT.pt_id,
                                                    16,
                                                    (int)NMDB.PROPT.pt_weight,
                                                    (int)NMDB.PROPT.pt_p_name);

            oGFilter.add_to_sortlist(16, NMDB.SORT.eSortAscending);
            oCFilter[(int)NMDB.PROPT.pt_id].eq(vecBVIds);

            var vecHits = srv.get(oGFilter, oCFilter);

            
            double groupPercentage = availObj.GetPercentage(1, iGroupId);
            double BVPercentage;
            string percentage;
            string name;

            foreach (AttrObject o_Hit in vecHits)
            {
                BVPercentage = availObj.GetPercentage(2, (int)o_Hit[(int)NMDB.PROPT.pt_id]);

                // bar of "Full block" characters, written as an escape sequence
                percentage = "";
                // Builds a text bar with one block per loop pass; the loop runs while i is below
                // 50 times the percentage, so 0.5 gives 25 blocks and 0.51 gives 26.
                for (var i = 0; i < (50.0 * BVPercentage); i++)
                {
                    percentage += '\u2588';
                }

                m_dataRow = m_datatable.NewRow();

                // An empty pt_p_name falls back to property 16 as the display name; the chosen
                // name also labels the view's sub-rows.
                if ((String)o_Hit[(int)NMDB.PROPT.pt_p_name] == "")
                {
                    name = (String)o_Hit[16];
                }
                else
                {
                    name = (String)o_Hit[(int)NMDB.PROPT.pt_p_name];
                }
                m_dataRow["P_NAME"] = name;
                m_dataRow["P_GNAME"] = sGroupName;
                m_dataRow["P_VALUE"] = FormatStrAvailabilityValue(BVPercentage);
                m_dataRow["P_DVALUE"] = BVPercentage;
                m_dataRow["P_SVALUE"] = FormatAvailabilityValue(groupPercentage);
                m_dataRow["P_ID"] = iGroupId;
                // P_GROUPID comes from the iUniqueId field, while P_ID holds the group id passed
                // in.
                m_dataRow["P_GROUPID"] = iUniqueId;
                m_dataRow["P_OBJECTTYPE"] = 4;
                m_dataRow["P_WEIGHT"] = o_Hit[(int)NMDB.PROPT.pt_weight];
                m_dataRow["P_AVAILBAR"] = percentage;
                this.m_datatable.Rows.Add(m_dataRow);

                // evaluate all member of this bus view
                GetAvailBVnodeSum((int)o_Hit[(int)NMDB.PROPT.pt_id], (int)o_Hit[(int)NMDB.PROPT.pt_weight], sGroupName, name);
                GetAvailMOSum((int)o_Hit[(int)NMDB.PROPT.pt_id], (int)o_Hit[(int)NMDB.PROPT.pt_weight], sGroupName, name);
            }
        }

        /// <summary>
        /// Builds HT_SLMAVAILSUM from the static groups found by a full availability calculation
        /// over the report interval; the row building itself is done by getAvailGroups.
        /// </summary>
        private void GetSLMAvailSum()
        {
            String IdList = "";
            getRunParameter("IDLIST", out IdList, this.pParamList);

            CSlmAvail availObj = null;
            availInit(ref availObj);
            availObj.CalcAvail(StartTimeUtc, EndTimeUtc, 0, 0);
            // The overall percentage is queried with mode 0 and Int32.MaxValue as the id and is
            // passed on as the total.
            var Avail_Total = availObj.GetPercentage(0, Int32.MaxValue);

            var vecGroupIds = availObj.GetIds((Int32)NMDB.AVOT.xo_static_group);

            var oGFilter = new NMDB.AttrGetFilter();
            var oCFilter = new NMDB.AttrCndFilter();

            oGFilter.ObjectType = (Int32)NMDB.OTYPE.ot_group;
            oGFilter.Props((Int32)NMDB.PROPT.pt_id, 1589, 16, (Int32)NMDB.PROPT.pt_criticality);
            // Groups are sorted by property 1589, then parent group, criticality and property 16.
            oGFilter.add_to_sortlist(1589, NMDB.SORT.eSortAscending);
            oGFilter.add_to_sortlist((Int32)NMDB.PROPT.pt_parent_grp, NMDB.SORT.eSortAscending);
            oGFilter.add_to_sortlist((Int32)NMDB.PROPT.pt_criticality, NMDB.SORT.eSortAscending);
            oGFilter.add_to_sortlist(16, NMDB.SORT.eSortAscending);

            oCFilter[(Int32)NMDB.PROPT.pt_id].eq(vecGroupIds);

            // The column set created here is the one that GetAvailBVSum, GetAvailBVnodeSum and
            // GetAvailMOSum fill.
            this.m_datatable = new DataTable("HT_SLMAVAILSUM");
            this.m_datatable.Columns.Add("P_NAME", typeof(String));
            this.m_datatable.Columns.Add("P_MONAME", typeof(String));
            this.m_datatable.Columns.Add("P_GNAME", typeof(String));
            this.m_datatable.Columns.Add("P_VALUE", typeof(String));
            this.m_datatable.Columns.Add("P_DVALUE", typeof(Double));
            this.m_datatable.Columns.Add("P_SVALUE", typeof(Double));
            this.m_datatable.Columns.Add("P_OBJECTTYPE", typeof(Int32));
            this.m_datatable.Columns.Add("P_WEIGHT", typeof(Int32));
            this.m_datatable.Columns.Add("P_ID", typeof(Int32));
            this.m_datatable.Columns.Add("P_GROUPID", typeof(Int32));
            this.m_datatable.Columns.Add("P_AVAILBAR", typeof(String));
            this.m_datatable.Columns.Add("P_OVERALLNAME", typeof(String));

            AttrVector oGetHits = srv.get(oGFilter, oCFilter);

            // IDLIST must be numeric here; an empty or "*" value makes Convert.ToInt32 throw.
            this.getAvailGroups(availObj, oGetHits, 0, 0, "/", Avail_Total, true, Convert.ToInt32(IdList), true, true);

            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = this.m_datatable.Rows.GetEnumerator();
        }
      
        /// <summary>
        /// Builds HT_SLMAVAILDETAIL with node rows followed by rows for the monitored objects of
        /// the type-4 nodes. An empty or "*" IDLIST calculates over everything, any other value is
        /// a group id.
        /// </summary>
        private void getSLMAvailDetail()
        {
            prepareAvailDetailDataset("HT_SLMAVAILDETAIL");

            CSlmAvail availObj = null;
            availInit(ref availObj);

            var IdList = "";
            getRunParameter("IDLIST", out IdList, this.pParamList);
            if (IdList == "" || IdList == "*")
            {
                availObj.CalcAvail(StartTimeUtc, EndTimeUtc, 0, 0);
            }
            else availObj.CalcAvail(StartTimeUtc, EndTimeUtc, 1, Convert.ToInt32(IdList));

            var vecNodeIds = availObj.GetIds(2);
            var gFilter = new AttrGetFilter();
            var cFilter = new AttrCndFilter();
            
            gFilter.ObjectType = (int)NMDB.OTYPE.ot_node;
            gFilter.Props((int)NMDB.PROPT.pt_id, 16, (int)NMDB.PROPT.pt_weight, (int)NMDB.PROPT.pt_device, (int)NMDB.PROPT.pt_avail_mode, (int)NMDB.PROPT.pt_p_name);
            gFilter.add_to_sortlist(16, NMDB.SORT.eSortAscending);
            cFilter[(int)NMDB.PROPT.pt_id].eq(vecNodeIds);
            // Only nodes with pt_type 4 among the calculated ids are fetched; their contained
            // nodes are collected below.
            cFilter[(int)NMDB.PROPT.pt_type].eq(4);

            var vecGroups = srv.get(gFilter, cFilter);
            var vecAllNodeIds = new AttrVector();
            foreach (AttrObject group in vecGroups)
            {
                availObj.CalcAvail(StartTimeUtc, EndTimeUtc, 2, (int)group[(int)NMDB.PROPT.pt_id]);

                var nodeIds = availObj.GetIds(2);
                // Each type-4 node is recalculated on its own to get its contained node ids,
                // merged in sorted order.
                vecAllNodeIds.merge_sorted(nodeIds);
            }
            vecAllNodeIds.merge_sorted(vecNodeIds);
            // The directly found node ids are merged in as well before duplicates are collapsed,
            // so a node reached both ways gets one set of rows.
            vecAllNodeIds.unique();

            // This call recreates m_datatable, so the node rows, and the object rows added below,
            // go into that new table.
            FillDatasetAvaildetailNodes(availObj, vecAllNodeIds, "HT_SLMAVAILDETAIL");

            AttrVector vecMonitorObjectIds;
            var availList = new AttrVector();
            foreach (AttrObject group in vecGroups)
            {
                // The calculation is redone per type-4 node because FillDatasetAvaildetailNodes
                // ran CalcAvail for each node, and GetIds reads the latest calculation.
                availObj.CalcAvail(StartTimeUtc, EndTimeUtc, 2, (int)group[(int)NMDB.PROPT.pt_id]);
                vecMonitorObjectIds = availObj.GetIds(5);
                availList.merge_sorted(vecMonitorObjectIds);
            }
            availList.unique();

            gFilter = new AttrGetFilter();
            gFilter.ObjectType = (int)NMDB.OTYPE.ot_poll;
            gFilter.Props((int)NMDB.PROPT.pt_id, (int)NMDB.PROPT.pt_name, (int)NMDB.PROPT.pt_instance, 1569, (int)NMDB.PROPT.pt_alias);
            cFilter = new AttrCndFilter();
            cFilter[1569].eq(availList);

            var sGetMonitoredObjectDetailInfo = SharedBufferFactory.connect(this.srv, "SharedBufferServerPoll");
            var vecHits4MOs = sGetMonitoredObjectDetailInfo.get_objects(gFilter, cFilter);

            double ts_percent = 0;
            foreach (AttrObject oPoll in vecHits4MOs)
            {
                // Object rows use the alias as name, the instance as description, property 1569 as
                // id, weight 1, node type 4 and object kind 5; ts_percent is shared by reference
                // across all of them.
                this.addDetailEntries(availObj, (String)oPoll[(int)NMDB.PROPT.pt_alias], (String)oPoll[(int)NMDB.PROPT.pt_instance], "","", ref ts_percent,
                            (Int32)oPoll[1569], (string)oPoll[(int) NMDB.PROPT.pt_name], 1, 4, 
                            (NMDB.AVOT)5);
            }
            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = this.m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Replaces m_datatable with an empty availability-detail table named dataSetName; the
        /// existing table is not added to m_dataset here.
        /// </summary>
        private void prepareAvailDetailDataset(String dataSetName = "HT_AVAILDETAIL")
        {
            this.m_datatable = new DataTable(dataSetName);
            m_datatable.Columns.Add("P_NAME", typeof(String));
            m_datatable.Columns.Add("P_DESCR", typeof(String));
            m_datatable.Columns.Add("P_CONTACT", typeof(String));
            m_datatable.Columns.Add("P_LOCATION", typeof(String));
            m_datatable.Columns.Add("P_NAVAIL", typeof(String));
            m_datatable.Columns.Add("P_PAVAIL", typeof(Double));
            m_datatable.Columns.Add("P_DOWNTIME", typeof(Double));
            m_datatable.Columns.Add("P_TITLE", typeof(String));
            m_datatable.Columns.Add("P_WEIGHT", typeof(Int32));
            m_datatable.Columns.Add("P_VALUE", typeof(Int32));
            m_datatable.Columns.Add("P_CLASS", typeof(Int32));
            m_datatable.Columns.Add("P_OBJECTTYPE", typeof(Int32));
            m_datatable.Columns.Add("P_TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add("P_ID", typeof(Int32));
        }

        /// <summary>
        /// Creates a fresh detail table and adds rows for each given node, sorted by property 16.
        /// Correlated nodes go through addDetailEntriesCorr, all other modes through one
        /// addDetailEntries call per poll.
        /// </summary>
        private void FillDatasetAvaildetailNodes(CSlmAvail PAvail, AttrVector vecNodeIds, String dataSetName = "HT_AVAILDETAIL")
        {
            var gFilter = new AttrGetFilter();
            var cFilter = new AttrCndFilter();
            
            gFilter.ObjectType = (int)NMDB.OTYPE.ot_node;
            gFilter.Props((int)NMDB.PROPT.pt_id, 16, (int)NMDB.PROPT.pt_weight, (int)NMDB.PROPT.pt_device, (int)NMDB.PROPT.pt_avail_mode, (int)NMDB.PROPT.pt_type, (int)NMDB.PROPT.pt_p_name);
            gFilter.add_to_sortlist(16, NMDB.SORT.eSortAscending);
            cFilter[(int)NMDB.PROPT.pt_id].eq(vecNodeIds);
            var vecGNodes = srv.get(gFilter, cFilter);
            
            prepareAvailDetailDataset(dataSetName);

            AttrObject oNodeInfo = new AttrObject();
            foreach (AttrObject oGNode in vecGNodes)
            {
                String name;
                if ((String)oGNode[(int)NMDB.PROPT.pt_p_name] == "")
                {
                    name = (String)oGNode[16];
                }
                else
                {
                    name = (String)oGNode[(int)NMDB.PROPT.pt_p_name];
                }

                var nodeType = (int)oGNode[(int)NMDB.PROPT.pt_type];

                // Description, location and contact are read from the node's pt_device object.
                oNodeInfo = (AttrObject)oGNode[(int)NMDB.PROPT.pt_device];
                var sDescription = (String)oNodeInfo[(int)NMDB.PROPT.pt_descr];
                var sLocation = (String)oNodeInfo[(int)NMDB.PROPT.pt_location];
                var sContact = (String)oNodeInfo[(int)NMDB.PROPT.pt_contact];
                var vecHits = new AttrVector();

                // PAvail is recalculated for each node in turn, so its state after this method
                // reflects the last node processed.
                PAvail.CalcAvail(StartTimeUtc, EndTimeUtc, 2, (int)oGNode[(int)PROPT.pt_id]);
                var dNodePercentage = PAvail.GetPercentage(2, (int)oGNode[(int)PROPT.pt_id]);

                if ((NMDB.AVAILMODE)oGNode[(int)PROPT.pt_avail_mode] == NMDB.AVAILMODE.av_correlated)
                {
                    addDetailEntriesCorr(PAvail, name, sDescription, sContact, sLocation, dNodePercentage, (Int32)oGNode[(int)PROPT.pt_id], (int)oGNode[(int)NMDB.PROPT.pt_weight], nodeType);
                }
                else // av_all || av_mixed || av_poll
                {
                    // Determine status for the last poll result without SLM restrictions
                    vecHits = PAvail.GetIds(3);
                    // The get filter is cleared and reused for polls after being used for the node
                    // query.
                    gFilter.clear();
                    gFilter.ObjectType = (int)NMDB.OTYPE.ot_poll;
                    gFilter.Props((int)NMDB.PROPT.pt_id, (int)NMDB.PROPT.pt_name, (int)NMDB.PROPT.pt_weight, (int)NMDB.PROPT.pt_hl_alarm, (int)NMDB.PROPT.pt_instance);
                    var sGetMonitoredObjectDetailInfo = SharedBufferFactory.connect(this.srv, "SharedBufferServerPoll");
                    var vecMOs = sGetMonitoredObjectDetailInfo.get_objects(vecHits, gFilter);

                    foreach (AttrObject oPoll in vecMOs)
                    {
                        // Polls with pt_hl_alarm set are labelled "Nodestatus"; others get a name
                        // built from their name and instance.
                        if ((bool)oPoll[(int)PROPT.pt_hl_alarm])
                        {
                            addDetailEntries(PAvail, name, sDescription, sContact, sLocation, ref dNodePercentage,
                            (Int32)oPoll[(int)NMDB.PROPT.pt_id],
                            "Nodestatus",
                            (int)oPoll[(int)NMDB.PROPT.pt_weight],
                            nodeType,
                            NMDB.AVOT.xo_poll);
                        }
                        else
                        {
                            string pollName = getMOsP_NAME((String)oPoll[(int)NMDB.PROPT.pt_name], (String)oPoll[(int)PROPT.pt_instance]);
                            addDetailEntries(PAvail, name, sDescription, sContact, sLocation, ref dNodePercentage,
                            (Int32)oPoll[(int)NMDB.PROPT.pt_id],
                                                pollName,
                                                (int)oPoll[(int)NMDB.PROPT.pt_weight],
                                                nodeType,
                                                NMDB.AVOT.xo_poll);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds HT_AVAILDETAIL for the nodes of the whole calculation (empty or "*" IDLIST) or of
        /// one group id. Unlike getSLMAvailDetail, it adds no contained nodes and no
        /// monitored-object rows.
        /// </summary>
        private void GetAvailDetail()
        {
            var IdList = "";
            getRunParameter("IDLIST", out IdList, this.pParamList);
            CSlmAvail availObj = null;
            availInit(ref availObj);
            if (IdList == "" || IdList == "*")
            {
                availObj.CalcAvail(StartTimeUtc, EndTimeUtc, 0, 0);
            }
            else availObj.CalcAvail(StartTimeUtc, EndTimeUtc, 1, Convert.ToInt32(IdList));
            
            var vecNodeIds = new AttrVector();
            vecNodeIds = availObj.GetIds(2);

            // The table is created inside this call, so it must run before the table is added to
            // m_dataset.
            FillDatasetAvaildetailNodes(availObj, vecNodeIds, "HT_AVAILDETAIL");

            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = this.m_datatable.Rows.GetEnumerator();
        }
        #endregion
        #endregion
    }
}
