/*
 * Builds the NetFlow interface traffic tables for this report data reader and supplies the lookup
 * and formatting helpers they and other report methods use. NF_IFDEVELOP and NF_IF2IFDEVELOP each
 * read a router node id from the IDLIST run parameter and resolve the router's reference and
 * NetFlow version. They then locate a per-router dynamic table named from those numbers, query it
 * through srv, fold the rows per day with CompressRouterResultIF, and fill m_datatable. That table
 * is added to m_dataset and exposed through the m_ie enumerator. Both rely on class state set
 * elsewhere: pParamList, StartTimeUtc, EndTimeUtc, currentTimeZone, srv and iReportId.
 */
using System;
using Microsoft.ReportingServices.DataProcessing;
using System.Data;
using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
    {
        /// <summary>
        /// Produces one row per interface per time slot, or per day once compressed. Every index
        /// found on either side of a flow is reported on its own, with each row turned so that the
        /// reported interface sits in property 17806. P_ID and P_NAME are never assigned here, so
        /// every row leaves them DBNull.
        /// </summary>
        private void NF_IFDEVELOP()
        {
            string tValue = "";
            // The boolean result is ignored, so a missing IDLIST entry is not detected here; a
            // value that is not an integer makes Convert.ToInt32 throw a FormatException.
            getRunParameter("IDLIST", out tValue, pParamList);
#pragma warning disable
            int iRouterNodeId = Convert.ToInt32(tValue);
           

            int iRouterRef = 0;
            int iNetflowVer = 0;

            string sDynTableName = "";
            int nDynTableObj = 0;

            // Replaces any earlier m_datatable; the columns below are the contract the report
            // reads, and the casts further down require the Int64 and Int32 types declared here.
            m_datatable = new DataTable("NF_IFDEVELOP");
            m_datatable.Columns.Add("P_ID", typeof(Int32));
            m_datatable.Columns.Add("P_TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_INTERFACE", typeof(Int32));
            m_datatable.Columns.Add("P_OCTETS_IN", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_OUT", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_SUM", typeof(Int64));
            m_datatable.Columns.Add("P_TIME", typeof(Int32));

            // getRouterIdentification leaves both outputs at 0 when no router object has this node
            // id, which the check below uses to skip every query.
            getRouterIdentification(iRouterNodeId, out iRouterRef, out iNetflowVer);

            // When either value is not positive, no query runs and an empty but fully shaped table
            // is still published, so the reader always has a table to enumerate.
            if (iRouterNodeId > 0 && iNetflowVer > 0)
            {
                AttrGetFilter dynTableListGetFilter = new AttrGetFilter();
                AttrCndFilter dynTableListCondFilter = new AttrCndFilter();

                AttrGetFilter routerIdListGetFilter = new AttrGetFilter();
                AttrCndFilter routerIdListCondFilter = new AttrCndFilter();

                AttrGetFilter ifIdListGetFilter = new AttrGetFilter();
                AttrCndFilter ifIdListCondFilter = new AttrCndFilter();

                AttrGetFilter getFilter = new AttrGetFilter();
                AttrCndFilter condFilter = new AttrCndFilter();

                AttrCndFilter inIfCondFilter = new AttrCndFilter();
                AttrCndFilter outIfCondFilter = new AttrCndFilter();

                //1. Tabellennamen einlesen
                sDynTableName = "Netflow_Interfaces_" + iNetflowVer.ToString() + "_" + iRouterNodeId.ToString();
                // The table name is built from version and node id; for example version 9 and node
                // 42 give "Netflow_Interfaces_9_42". getDynamicO returns 0 when no table of that
                // name is registered.
                nDynTableObj = getDynamicO(sDynTableName);

                //routerIdList aufstellen
                routerIdListGetFilter.ObjectType = 17730;				//NetflowDynamicHistLogTableO
                // Sub-filter over type 17730 objects sorted by start time and restricted to rows
                // whose property 17791 equals the router node id; it is reused by both joins into
                // getFilter below.
                routerIdListGetFilter.add_to_sortlist((PropIndex_t)AttrProp.eStartTimeUTC, SORT.ASC);

                routerIdListCondFilter[(PropIndex_t)17791].eq(iRouterNodeId);

                ifIdListGetFilter.ObjectType = 8480;			//NetflowInterfaceO

                dynTableListGetFilter.ObjectType = 17719;	//DynTableConfigO

                // Attaches type 8480 objects by matching property 1569 of these rows to their id,
                // with the empty ifIdListCondFilter as the join condition.
                routerIdListGetFilter.join((PropIndex_t)AttrProp.ePropAobjLst, (PropIndex_t)1569, ifIdListGetFilter,
                            (PropIndex_t)AttrProp.eId,//DynTableConfigO.Id								
                            ifIdListCondFilter, true);

                //2. Netflow-Report
                getFilter.ObjectType = nDynTableObj;

                // Both interface index properties are marked N_AGGREGATION_ONLY, the setting
                // getTotalRouterTraffic uses for grouping, so this first query is meant to return
                // the index pairs present in the table rather than traffic rows.
                getFilter[(PropIndex_t)17806] = (AGGR)N_AGGREGATION_ONLY;//In-IfIndex
                getFilter[(PropIndex_t)17807] = (AGGR)N_AGGREGATION_ONLY;//Out-IfIndex

                // The in-index side is joined through ePropAobjLst and the out-index side through
                // property 1042, both against property 1560 of the router sub-filter and its
                // node-id condition.
                getFilter.join((PropIndex_t)AttrProp.ePropAobjLst, (PropIndex_t)17806, routerIdListGetFilter,
                            (PropIndex_t)1560,
                            routerIdListCondFilter, true);
                getFilter.join((PropIndex_t)1042, (PropIndex_t)17807,routerIdListGetFilter,
                            (PropIndex_t)1560,
                            routerIdListCondFilter, true);

                // condFilter is still empty at this point, so this pair query is not limited to
                // the report time range.
                AttrVector vectorIfId = srv.get(getFilter, condFilter);
                AttrVector vectorHelp = new AttrVector();
                
          
                // Collects each interface index exactly once, whichever side it appears on, by a
                // linear scan of vectorHelp; for example rows (3,5), (5,7) and (3,7) give
                // vectorHelp 3, 5, 7.
                foreach (AttrObject row in vectorIfId)
                {
                    //IN-IF mit 17806
                    bool bFound = false;
                    foreach (int nHelpID in vectorHelp)
                    {
                        if ((int)(row[(PropIndex_t)17806]) == nHelpID)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    // Pushed only after the scan finds no match, which keeps vectorHelp free of
                    // duplicates and so keeps one block of report rows per interface.
                    if (bFound == false) vectorHelp.push_back((int)(row[(PropIndex_t)17806]));

                    //Out-IF mit 17807
                    bFound = false;
                    // Same duplicate scan for the out side, run after the in side was possibly
                    // pushed, so a row like (4,4) adds 4 only once.
                    foreach (int nHelpID in vectorHelp)
                    {
                        if ((int)(row[(PropIndex_t)17807]) == nHelpID)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound == false) vectorHelp.push_back((int)(row[(PropIndex_t)17807]));

                }

                //getFilter karen
                getFilter.clear();
                // getFilter.clear() drops the aggregation markers and joins of the pair query, so
                // ObjectType and the ascending start-time sort are set again; the date folding in
                // CompressRouterResultIF relies on that sort order.
                getFilter.ObjectType = nDynTableObj;
                getFilter.add_to_sortlist((PropIndex_t)AttrProp.eStartTimeUTC, SORT.ASC);
                //WHERE clause befüllen
                if (vectorHelp.size() > 0)
                {
                    // Runs one raw-row query per distinct interface index, so the number of server
                    // calls grows with the number of interfaces.
                    for (int iV = 0; iV < vectorHelp.size(); iV++)
                    {
                        int iVal = (int)vectorHelp[iV];

                        // All three condition filters are cleared each pass because the OR and AND
                        // results are assigned back into inIfCondFilter and condFilter; without
                        // this the previous interface's conditions would remain.
                        condFilter.clear();
                        inIfCondFilter.clear();
                        outIfCondFilter.clear();

                        inIfCondFilter[17806].eq(iVal);
                        outIfCondFilter[17807].eq(iVal);
                        // The final condition is start time within the report range AND (in-index
                        // = iVal OR out-index = iVal), so flows in both directions of the
                        // interface are fetched.
                        inIfCondFilter = inIfCondFilter.OR(outIfCondFilter);

                        condFilter[(PropIndex_t)(AttrProp.eStartTimeUTC)].range(StartTimeUtc, EndTimeUtc);
                        condFilter = condFilter.AND(inIfCondFilter);

                        //Query ausführen
                        vectorIfId.clear();
                        // vectorIfId now holds the raw rows of the current interface; the pair
                        // list is no longer needed because the loop walks vectorHelp.
                        vectorIfId = srv.get(getFilter, condFilter);
                        Int64 tOctetSumOnThisIF = 0;
                        Int64 tHelp = 0;

                        // Rows where iVal is the out-index are turned in place. For iVal 3, a row
                        // in=5, out=3, in-octets 100, out-octets 40 becomes in=3, out=5, in-octets
                        // 40, out-octets 100, so P_OCTETS_IN is always counted from iVal's side.
                        vectorIfId = SwapIFValues(vectorIfId, iVal);

                        bool bDailyCompress;
                        // Returns the rows unchanged unless some row spans 86400 seconds;
                        // otherwise rows sharing a UTC date are folded into one. The returned flag
                        // is not used further here.
                        AttrVector vectorIfTemp = CompressRouterResultIF(vectorIfId, out bDailyCompress);

                        foreach (AttrObject row in vectorIfTemp)
                        {

                            m_dataRow = m_datatable.NewRow();
                            getRouterSumTime(iRouterRef);

                            //Convert to ReportUserTimeZone
                            DateTime d = (DateTime)row[(PropIndex_t)AttrProp.eStartTimeUTC];
                            // The stored start time is UTC and is shifted into the report user's
                            // time zone only for display; day folding above already happened on
                            // UTC dates.
                            m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(d);
                            m_dataRow["P_INTERFACE"] = iVal;
                            // The casts require properties 13316 and 13317 to hold Int64 values; a
                            // row missing them throws InvalidCastException or
                            // NullReferenceException here.
                            tHelp = (Int64)row[13316];//In
                            m_dataRow["P_OCTETS_IN"] = tHelp;
                            tOctetSumOnThisIF = tHelp;
                            tHelp = (Int64)row[13317];//OUT Octet-Summe
                            m_dataRow["P_OCTETS_OUT"] = tHelp;
                            tOctetSumOnThisIF += tHelp;
                            //Summe
                            m_dataRow["P_OCTETS_SUM"] = tOctetSumOnThisIF;
                            // After daily folding this is the total of all merged slots on that
                            // date, e.g. 24 hourly rows give 86400.
                            m_dataRow["P_TIME"] = (int)row[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                            m_datatable.Rows.Add(m_dataRow);


                        }



                    }
                }
            }
            // Runs on both the filled and the empty path. DataSet.Tables.Add throws when m_dataset
            // already holds a table of the same name, so only one of these NF methods can fill a
            // given m_dataset.
            m_dataset.Tables.Add(m_datatable);
            // m_ie starts before the first row; the reader's row methods advance it.
            m_ie = m_datatable.Rows.GetEnumerator();



        }


        /// <summary>
        /// Produces one row per distinct (in, out) interface pair per time slot or day. P_ID
        /// numbers the pairs in query order, and two caption columns are built from objects linked
        /// to each pair row. The table gets the same name as in NF_IFDEVELOP.
        /// </summary>
        private void NF_IF2IFDEVELOP()
        {
            string tValue = "";
            getRunParameter("IDLIST", out tValue, pParamList);
#pragma warning disable
            int iRouterNodeId = Convert.ToInt32(tValue);

            int iRouterRef = 0;
            int iNetflowVer = 0;

            string sDynTableName = "";
            int nDynTableObj = 0;

            m_datatable = new DataTable("NF_IFDEVELOP");
            m_datatable.Columns.Add("P_ID", typeof(Int32));
            m_datatable.Columns.Add("P_TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add("P_NAME1", typeof(string));
            m_datatable.Columns.Add("P_NAME2", typeof(string));
            m_datatable.Columns.Add("P_INTERFACE1", typeof(Int32));
            m_datatable.Columns.Add("P_INTERFACE2", typeof(Int32));
            m_datatable.Columns.Add("P_OCTETS_IN", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_OUT", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_SUM", typeof(Int64));
            m_datatable.Columns.Add("P_TIME", typeof(Int32));

            // Zero outputs from getRouterIdentification again mean no router and lead straight to
            // the empty table.
            getRouterIdentification(iRouterNodeId, out iRouterRef, out iNetflowVer);

            if (iRouterNodeId > 0 && iNetflowVer > 0)
            {
                AttrCndFilter dynTableListCondFilter = new AttrCndFilter();

                AttrGetFilter routerIdListGetFilter = new AttrGetFilter();
                AttrCndFilter routerIdListCondFilter = new AttrCndFilter();

                AttrGetFilter iFAlleGetFilter = new AttrGetFilter();
                AttrCndFilter iFAlleCondFilter = new AttrCndFilter();

                AttrGetFilter ifIdListGetFilter = new AttrGetFilter();
                AttrCndFilter ifIdListCondFilter = new AttrCndFilter();

                AttrGetFilter getFilter = new AttrGetFilter();
                AttrCndFilter condFilter = new AttrCndFilter();

                //1. Tabellennamen einlesen
                sDynTableName = "Netflow_Interfaces_" + iNetflowVer.ToString() + "_" + iRouterNodeId.ToString();
                nDynTableObj = getDynamicO(sDynTableName);


                //routerIdList aufstellen
                routerIdListGetFilter.ObjectType = 17730;				//NetflowDynamicHistLogTableO
                // Same router sub-filter as in NF_IFDEVELOP: type 17730, ascending start time,
                // condition on property 17791 equal to the node id.
                routerIdListGetFilter.add_to_sortlist((PropIndex_t)AttrProp.eStartTimeUTC, SORT.ASC);

                routerIdListCondFilter[(PropIndex_t)17791].eq(iRouterNodeId);

                iFAlleGetFilter.ObjectType = 8480;			//NetflowInterfaceO

                ifIdListGetFilter.ObjectType = 17719;	//DynTableConfigO

                routerIdListGetFilter.join((PropIndex_t)AttrProp.ePropAobjLst, (PropIndex_t)1569, iFAlleGetFilter,
                            (PropIndex_t)AttrProp.eId,//DynTableConfigO.Id								
                            iFAlleCondFilter, true);

                //2. Netflow-Report
                getFilter.ObjectType = nDynTableObj;

                // Marks both index properties for aggregation only, so the first query yields the
                // interface pairs used as the outer loop.
                getFilter[(PropIndex_t)17806] = (AGGR)N_AGGREGATION_ONLY;//In-IfIndex
                getFilter[(PropIndex_t)17807] = (AGGR)N_AGGREGATION_ONLY;//Out-IfIndex

                getFilter.join((PropIndex_t)AttrProp.ePropAobjLst, (PropIndex_t)17806, routerIdListGetFilter,
                            (PropIndex_t)1560,
                            routerIdListCondFilter, true);
                getFilter.join((PropIndex_t)1042, (PropIndex_t)17807, routerIdListGetFilter,
                            (PropIndex_t)1560,
                            routerIdListCondFilter, true);

                // The pair query runs without a time condition, since condFilter is still empty
                // here.
                AttrVector vectorIfId = srv.get(getFilter, condFilter);
                //Neu: Getfilter karen
                getFilter.clear();
                // Cleared and rebuilt as a plain sorted query so the per-pair queries return raw
                // rows in start-time order for CompressRouterResultIF.
                getFilter.ObjectType = nDynTableObj;
                getFilter.add_to_sortlist((PropIndex_t)AttrProp.eStartTimeUTC, SORT.ASC);

                int iLoopCounter = 0;

                foreach (AttrObject row in vectorIfId)
                {
                    // Incremented before use, so the first pair gets P_ID 1, and every row of the
                    // same pair shares one value.
                    iLoopCounter++;

                    // Cleared each pass so only the current pair and time range filter the next
                    // query.
                    condFilter.clear();

                    ifIdListCondFilter.clear();
                    dynTableListCondFilter.clear();

                    // Matches the exact direction of the pair; unlike NF_IFDEVELOP no swap is
                    // applied, so 5→3 and 3→5 stay separate pairs.
                    condFilter[17806].eq((int)row[17806]);
                    condFilter[17807].eq((int)row[17807]);
                    condFilter[(PropIndex_t)(AttrProp.eStartTimeUTC)].range(StartTimeUtc, EndTimeUtc);
                    AttrVector vectorIfRows = srv.get(getFilter, condFilter);

               

                    Int64 tOctetSumOnThisIF = 0;
                    Int64 tHelp = 0;


                    bool bDailyCompress;
                    // Folds rows of the same UTC date only when some row spans 86400 seconds;
                    // otherwise every slot becomes its own report row.
                    AttrVector vectorIfTemp = CompressRouterResultIF(vectorIfRows, out bDailyCompress);

                    foreach (AttrObject row2 in vectorIfTemp)
                    {
                        String sCaption = "";
                        String sCaption2 = "";
                        m_dataRow = m_datatable.NewRow();
                        // Called for every output row with the router reference; the returned
                        // value is not stored.
                        getRouterSumTime(iRouterRef);
                       
                        // Captions come from the pair row, not from row2, so every time slot of a
                        // pair gets the same names; property 1041 of the pair row is read as a
                        // vector of linked objects.
                        AttrVector vInterface = (AttrVector)row[(PropIndex_t)1041];
                        if (vInterface.size() > 0)
                        {
                            AttrObject o = (AttrObject)vInterface[0];
                            string iid3 = o[(PropIndex_t)17805].ToString();
                            // getSubnetText reads only the first linked object; both captions stay
                            // empty when the vector is empty.
                            getSubnetText(vInterface, out sCaption, out sCaption2);
                        }
                        // Empty parts fall back to defaults, so a pair with no linked object shows
                        // "IF - N/A".
                        if (sCaption == "") sCaption = "IF";
                        if (sCaption2 == "") sCaption2 = "N/A";

                        m_dataRow["P_NAME1"] = sCaption + " - " + sCaption2;
                       
                        // The captions are reset, so an empty out-interface list gives the default
                        // caption and not the in-interface's.
                        sCaption = "";
                        sCaption2 = "";
                        // Second caption is taken from property 1042 of the pair row, the same
                        // property getFilter's second join uses.
                        vInterface = (AttrVector)row[(PropIndex_t)1042];
                        if (vInterface.size() > 0)
                        {
                            AttrObject o = (AttrObject)vInterface[0];
                            string iid4 = o[(PropIndex_t)17805].ToString();
                            getSubnetText(vInterface, out sCaption, out sCaption2);
                        }
                        if (sCaption == "") sCaption = "IF";
                        if (sCaption2 == "") sCaption2 = "N/A";

                        m_dataRow["P_NAME2"] = sCaption + " - " + sCaption2;

                        m_dataRow["P_ID"] = iLoopCounter;
                        //Convert to ReportUserTimeZone
                        DateTime d = (DateTime)row2[(PropIndex_t)AttrProp.eStartTimeUTC];
                        // UTC start time of the slot or folded day, converted to the report user's
                        // time zone.
                        m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(d);
                        m_dataRow["P_INTERFACE1"] = (int)row[17806];
                        // Interface indexes come from the pair row, so they match the condition
                        // the rows were fetched with.
                        m_dataRow["P_INTERFACE2"] = (int)row[17807];
                        tHelp = (Int64)row2[13316];//In
                        m_dataRow["P_OCTETS_IN"] = tHelp;
                        tOctetSumOnThisIF = tHelp;
                        tHelp = (Int64)row2[13317];//OUT Octet-Summe
                        m_dataRow["P_OCTETS_OUT"] = tHelp;
                        // For example 500 in-octets plus 300 out-octets gives a P_OCTETS_SUM of
                        // 800.
                        tOctetSumOnThisIF += tHelp;
                        //Summe
                        m_dataRow["P_OCTETS_SUM"] = tOctetSumOnThisIF;
                        m_dataRow["P_TIME"] = (int)row2[(PropIndex_t)AttrProp.eSysCatTimeSeconds];


                        m_datatable.Rows.Add(m_dataRow);


                    }

                }
            }
            // Same publishing step as NF_IFDEVELOP, with the same table name, so both methods
            // cannot fill one m_dataset.
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();



        }


        /// <summary>
        /// Uses only the first element of subVector: its property 1041 is taken as a vector, and
        /// from that vector's first object properties 17 and 1734 become the two name parts. An
        /// empty subVector leaves both parts empty.
        /// </summary>
        private void getSubnetText(AttrVector subVector, out string sIfNamePart1, out string sIfNamePart2)
        {
            sIfNamePart1 = "";
            sIfNamePart2 = "";

            foreach (AttrObject row in subVector)
            {
                AttrVector vectorSub = (AttrVector)row[(PropIndex_t)1041];
                AttrObject sub = (AttrObject)vectorSub[0];
                sIfNamePart1 = (string)sub[(PropIndex_t)17];
                sIfNamePart2 = (string)sub[(PropIndex_t)1734];
                break;
            }
        }

        /// <summary>
        /// Finds type 17723 objects whose property 17791 equals the node id. If several match, the
        /// loop keeps overwriting, so the last one returned sets both outputs; with none, both stay
        /// 0.
        /// </summary>
        private void getRouterIdentification(int iNodeId, out int iRouterRef, out int iNetflowVer)
        {
            AttrGetFilter netflowRouterListGetFilter = new AttrGetFilter();
            AttrCndFilter netflowRouterListCondFilter = new AttrCndFilter();

            iRouterRef = 0;
            iNetflowVer = 0;


            netflowRouterListGetFilter.ObjectType = 17723;              //NetflowRouterO
            netflowRouterListCondFilter[17791].eq(iNodeId);

            AttrVector netflowRouterVector = srv.get(netflowRouterListGetFilter, netflowRouterListCondFilter);
            if (netflowRouterVector.size() > 0)
            {
                foreach (AttrObject netflowRouterInstance in netflowRouterVector)
                {
                    iNetflowVer = (int)netflowRouterInstance[17794];//NetflowVersion
                    iRouterRef = (int)netflowRouterInstance[(PropIndex_t)AttrProp.eId];//NetflowRouterO.Id

                }
            }
        }

        /// <summary>
        /// Sums eSysCatTimeSeconds of type 17724 objects for the router reference. The sum is
        /// limited to the report time range unless bNoTimeCnd is set, and 1 rather than 0 is
        /// returned when no row comes back.
        /// </summary>
        private int getRouterSumTime(int iRouterRef)
        {
            AttrGetFilter netflowRouterSumTimeListGetFilter = new AttrGetFilter();
            AttrCndFilter netflowRouterSumTimeListCondFilter = new AttrCndFilter();


            netflowRouterSumTimeListGetFilter.ObjectType = 17724;				//NetflowRouterSumTimeO
            if (!bNoTimeCnd)
            {
                netflowRouterSumTimeListCondFilter[(PropIndex_t)AttrProp.eStartTimeUTC]
                    .range(StartTimeUtc, EndTimeUtc);
            }
            //Filtern (JOIN): where...
            netflowRouterSumTimeListCondFilter[17798].eq(iRouterRef);
            // AGGR.SUM on the seconds property makes the server return the total; only the first
            // returned row is read.
            netflowRouterSumTimeListGetFilter[(PropIndex_t)(AttrProp.eSysCatTimeSeconds)] = AGGR.SUM;

            AttrVector vectorNetflowRouterSumTime = srv.get(netflowRouterSumTimeListGetFilter, netflowRouterSumTimeListCondFilter);
            foreach (AttrObject row in vectorNetflowRouterSumTime)
            {
                return (int)row[(PropIndex_t)(AttrProp.eSysCatTimeSeconds)];
            }
            return 1;
        }

        /// <summary>
        /// Reads the IDLIST router node id the same way as the report methods. It returns the octet
        /// total in property 13315 of type 17724 objects within the report range for that router,
        /// or 0 when nothing matches.
        /// </summary>
        private Int64 getTotalRouterTraffic()
        {
            string tValue = "";
            getRunParameter("IDLIST", out tValue, pParamList);
#pragma warning disable
            int iRouterNodeId = Convert.ToInt32(tValue);

            AttrGetFilter getFilter = new AttrGetFilter();
            AttrCndFilter condFilter = new AttrCndFilter();

            AttrGetFilter routerListGetFilter = new AttrGetFilter();
            AttrCndFilter routerListCondFilter = new AttrCndFilter();

            // Grouping by property 17798 while summing 13315 gives one total per router reference;
            // the join below keeps only the router whose property 17791 equals the node id.
            getFilter.ObjectType = 17724;                     //NetflowRouterSumTimeO
            condFilter[(PropIndex_t)(AttrProp.eStartTimeUTC)].range(StartTimeUtc, EndTimeUtc);
            //Zusammenfassen:1) nach Router gruppieren
            getFilter[17798] = (AGGR)N_AGGREGATION_ONLY;//group

            //Zusammenfassen:2) Sum+Traffic-Werte
            getFilter[13315] = AGGR.SUM;

            routerListGetFilter.ObjectType = 17723;//NetflowRouterO
            //Filtern (JOIN): where...
            routerListCondFilter[17791].eq(iRouterNodeId);

            getFilter.join((PropIndex_t)AttrProp.ePropAobjLst, (PropIndex_t)17798, routerListGetFilter,
                        (PropIndex_t)(AttrProp.eId),//NetflowRouterO.RefId								
                        routerListCondFilter, true);

            AttrVector vectorIfId = srv.get(getFilter, condFilter);
            Int64 iSumOctet = 0;    //Gesamt Summe der Octets (vom Router) in Bytes
            foreach (AttrObject row in vectorIfId)
            {
                // Returns on the first group, so only one router's total is ever reported even if
                // the join matched several.
                iSumOctet = (Int64)row[(PropIndex_t)13315];//Gesamt Summe der Octets (vom Router)
                return iSumOctet;

            }
            return 0;
        }

        /// <summary>
        /// Merges consecutive rows with the same iGroupIdent value into the first row of each run,
        /// summing 13315 and seconds. It stores the largest and smallest daily traffic in
        /// properties 1042 and 1043, then returns the groups sorted by 13315 and reversed. Only
        /// adjacent rows merge, so vec must arrive ordered by group. Because aInstance refers to
        /// the row itself, those first rows inside vec are modified.
        /// </summary>
        private AttrVector CompressRouterResultSum(AttrVector vec, int iGroupIdent, out bool bCompress)
        {
            AttrVector res = new AttrVector();
            bCompress = false;
            // Becomes true once any group's first row spans 86400 seconds and is not reset for
            // later groups; it switches on the per-date accumulation of shorter rows below.
            bool bDailyCompress = false;
            DateTime dtDateOnly = new DateTime(2000, 1, 1);
            DateTime dtDateOnly2 = new DateTime(2000, 1, 1);

            int iLastIdent = -1;

            AttrObject aInstance = null;
            Int64 iSum = 0;
            Int64 iTmp = 0;
            Int64 iSumMaxOctets = 0;
            Int64 iSumMinOctets = 0;
            Int64 iOctetHelp = 0;
            Int64 iDailyTmp = 0;

            foreach (AttrObject row in vec)
            {
                // A change of group value closes the previous group; iLastIdent starts at -1 so
                // the first row only opens a group.
                if (iLastIdent != (int)row[iGroupIdent])
                {
                    if (iLastIdent != -1)
                    {
                        // The last day's sum is still waiting in iOctetHelp.
                        if (iOctetHelp > iSumMaxOctets) iSumMaxOctets = iOctetHelp;
                        if (iOctetHelp < iSumMinOctets) iSumMinOctets = iOctetHelp;
                        aInstance[(PropIndex_t)1042] = iSumMaxOctets;
                        aInstance[(PropIndex_t)1043] = iSumMinOctets;
                        res.push_back(aInstance);
                    }

                    dtDateOnly = (DateTime)row[(PropIndex_t)AttrProp.eStartTimeUTC];
                    dtDateOnly = dtDateOnly.Date;
                    aInstance = new AttrObject();
                    aInstance = row;
                    iLastIdent = (int)row[iGroupIdent];

                    // Max, min and the running day total all start from the first row's traffic.
                    // For example a first daily row of 500 sets all three to 500.
                    iSumMaxOctets = (Int64)aInstance[(PropIndex_t)13315];
                    iSumMinOctets = (Int64)aInstance[(PropIndex_t)13315];
                    iOctetHelp = (Int64)aInstance[(PropIndex_t)13315];

                    if ((int)row[(PropIndex_t)AttrProp.eSysCatTimeSeconds] == 86400)
                    {
                        bDailyCompress = true;
                    }
                }
                else
                {
                    //13315
                    iSum = (Int64)aInstance[(PropIndex_t)13315];
                    // Adds the row's traffic to the group total; Int64 arithmetic, so very large
                    // totals wrap silently outside a checked context.
                    iTmp = (Int64)row[(PropIndex_t)13315];
                    iSum = iSum + iTmp;
                    aInstance[(PropIndex_t)13315] = iSum;

                    //AttrProp.eSysCatTimeSeconds
                    int iSecs = (int)aInstance[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                    int iSecsCur = (int)row[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                    aInstance[(PropIndex_t)AttrProp.eSysCatTimeSeconds] =
                        iSecs + iSecsCur;

                    // A full-day row is compared directly. Tracing a group of daily 500, daily
                    // 700, then hourly 30 and 20 on a later date: max 700, min 50 from the hourly
                    // day, and 13315 ends at 1250.
                    if (iSecsCur == 86400)
                    {
                        bCompress = true;
                        if (iTmp > iSumMaxOctets) iSumMaxOctets = (Int64)row[(PropIndex_t)13315];
                        if (iTmp < iSumMinOctets) iSumMinOctets = (Int64)row[(PropIndex_t)13315];
                    }
                    else
                    {
                        // Shorter rows only count toward max and min when daily compression is
                        // active; without it the extremes come only from rows of 86400 seconds and
                        // the first row.
                        if (bDailyCompress)
                        {
                            dtDateOnly2 = (DateTime)row[(PropIndex_t)AttrProp.eStartTimeUTC];
                            dtDateOnly2 = dtDateOnly2.Date;

                            // Rows on the same UTC date accumulate; a new date first folds the
                            // finished day into max and min, then starts a new total.
                            if (dtDateOnly == dtDateOnly2)
                            {
                                iDailyTmp = (Int64)row[(PropIndex_t)13315];
                                iOctetHelp += iDailyTmp;
                            }
                            else
                            {
                                if (iOctetHelp > iSumMaxOctets) iSumMaxOctets = iOctetHelp;
                                if (iOctetHelp < iSumMinOctets) iSumMinOctets = iOctetHelp;
                                iOctetHelp = (Int64)row[(PropIndex_t)13315];
                                dtDateOnly = dtDateOnly2;
                            }
                        }
                    }
                }
            }
            // Closes the last group after the loop; aInstance stays null for an empty vec, which
            // then returns an empty result.
            if (aInstance != null)
            {
                if (iOctetHelp > iSumMaxOctets) iSumMaxOctets = iOctetHelp;
                if (iOctetHelp < iSumMinOctets) iSumMinOctets = iOctetHelp;
                aInstance[(PropIndex_t)1042] = iSumMaxOctets;
                aInstance[(PropIndex_t)1043] = iSumMinOctets;
                res.push_back(aInstance);
            }

            // Sorted by property 13315 with ObjectPred and then reversed, so the result is in the
            // opposite of ObjectPred's order.
            res.sort(new ObjectPred(13315));
            res.reverse();

            return res;
        }

         /// <summary>
         /// Returns vec itself with bCompress false unless some row spans 86400 seconds. Otherwise
         /// full-day rows pass through unchanged, and other rows merge with the open row when both
         /// the iGroupIdent value and the UTC start date match. Which properties are summed depends
         /// on iGroupIdent; for any value other than 1747, 272, 17798 or 17807, nothing is summed,
         /// so later rows of a run are simply dropped. Only adjacent rows merge.
         /// </summary>
         private AttrVector CompressRouterResult(AttrVector vec, int iGroupIdent, out bool bCompress)
        {
            bCompress = false;
            AttrVector res = new AttrVector();
            bool bDailyCompress = false;

            foreach (AttrObject row in vec)
            {
                if ((int)row[(PropIndex_t)AttrProp.eSysCatTimeSeconds] == 86400)
                {
                    bDailyCompress = true;
                    break;
                }
            }
            if (!bDailyCompress)
            {
                return vec;
            }

            bCompress = true;
            int iLastIdent = -1;
            DateTime dateOnly = new DateTime(2000, 1, 1);
            dateOnly = dateOnly.Date;
            DateTime dateCurrent;

            AttrObject aInstance = null;
            Int64 iSum = 0;
            Int64 iTmp = 0;
            foreach (AttrObject row in vec)
            {
                if ((int)row[(PropIndex_t)AttrProp.eSysCatTimeSeconds] == 86400)
                {
                    // Full-day rows are pushed at once while the open merged row waits, so a daily
                    // row can appear in the result before a merged row that began earlier in vec.
                    res.push_back(row);
                    continue;
                }

                // A new group value pushes the finished row and opens a new one from the current
                // row, which is then modified in place by later sums.
                if (iLastIdent != (int)row[iGroupIdent])
                {
                    if (iLastIdent != -1)
                    {
                        res.push_back(aInstance);
                    }
                    aInstance = new AttrObject();
                    aInstance = row;
                    iLastIdent = (int)row[iGroupIdent];
                    dateOnly = (DateTime)row[(PropIndex_t)AttrProp.eStartTimeUTC];
                    dateOnly = dateOnly.Date;
                    continue;
                }
                else
                {
                    dateCurrent = (DateTime)row[(PropIndex_t)AttrProp.eStartTimeUTC];
                    dateCurrent = dateCurrent.Date;
                    // Same group on a new UTC date also closes the row, so each output row covers
                    // one group on one date. For example hourly rows of group 4 on D1 and D2 give
                    // two rows.
                    if (dateCurrent != dateOnly)
                    {
                        res.push_back(aInstance);
                        aInstance = new AttrObject();
                        aInstance = row;
                        iLastIdent = (int)row[iGroupIdent];
                        dateOnly = (DateTime)row[(PropIndex_t)AttrProp.eStartTimeUTC];
                        dateOnly = dateOnly.Date;
                        continue;
                    }
                    
                }

                //Summieren nur werte für eindeutige Interfaces
                if ((iGroupIdent == 1747) || (iGroupIdent == 272))
                {
                    //13315:In+Out-Octets
                    iSum = (Int64)aInstance[(PropIndex_t)13315];
                    // For groups 1747 and 272 only total octets and seconds are added.
                    iTmp = (Int64)row[(PropIndex_t)13315];
                    iSum = iSum + iTmp;
                    aInstance[(PropIndex_t)13315] = iSum;

                    //AttrProp.eSysCatTimeSeconds
                    int iSecs = (int)aInstance[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                    int iSecsCur = (int)row[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                    aInstance[(PropIndex_t)AttrProp.eSysCatTimeSeconds] =
                        iSecs + iSecsCur;
                }
                //Summieren der Router-Werte im Interface-Report
                if (iGroupIdent == 17798)
                {
                    //13315:Sum from Rount-In+Out-Octets
                    iSum = (Int64)aInstance[(PropIndex_t)13315];
                    // Router grouping also adds properties 13318 and 17810, so those become plain
                    // sums of the merged rows.
                    iTmp = (Int64)row[(PropIndex_t)13315];
                    iSum = iSum + iTmp;
                    aInstance[(PropIndex_t)13315] = iSum;

                    //AttrProp.eSysCatTimeSeconds
                    int iSecs = (int)aInstance[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                    int iSecsCur = (int)row[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                    aInstance[(PropIndex_t)AttrProp.eSysCatTimeSeconds] =
                        iSecs + iSecsCur;

                    //13318:vom Router berechnete Inout-Datenrate
                    iSum = (Int64)aInstance[(PropIndex_t)13318];
                    iTmp = (Int64)row[(PropIndex_t)13318];
                    iSum = iSum + iTmp;
                    aInstance[(PropIndex_t)13318] = iSum;

                    //17810:bit per second
                    iSum = (Int64)aInstance[(PropIndex_t)17810];
                    iTmp = (Int64)row[(PropIndex_t)17810];
                    iSum = iSum + iTmp;
                    aInstance[(PropIndex_t)17810] = iSum;
                }
                //Summieren nur werte für eindeutige IN-Interfaces
                if ((iGroupIdent == 17807))
                {
                    //13316:Summe In-Octet von Router
                    iSum = (Int64)aInstance[(PropIndex_t)13316];
                    // For group 17807 in- and out-octets are summed separately; e.g. (100 in, 50
                    // out) plus (20 in, 10 out) gives 120 and 60, and 3600 s plus 3600 s gives
                    // 7200 s.
                    iTmp = (Int64)row[(PropIndex_t)13316];
                    iSum = iSum + iTmp;
                    aInstance[(PropIndex_t)13316] = iSum;
                    //13317:Summe Out-Octet von Router
                    iSum = (Int64)aInstance[(PropIndex_t)13317];
                    iTmp = (Int64)row[(PropIndex_t)13317];
                    iSum = iSum + iTmp;
                    aInstance[(PropIndex_t)13317] = iSum;

                    //AttrProp.eSysCatTimeSeconds
                    int iSecs = (int)aInstance[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                    int iSecsCur = (int)row[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                    aInstance[(PropIndex_t)AttrProp.eSysCatTimeSeconds] =
                        iSecs + iSecsCur;
                }
            }
            // Pushes the last open row; null only when every row was a full-day row or vec was
            // empty.
            if (aInstance != null)
            {
                res.push_back(aInstance);
            }

            return res;
        }

            /// <summary>
            /// Like CompressRouterResult but with no group key: once some row spans 86400 seconds,
            /// consecutive rows sharing a UTC start date fold into the first row of that date.
            /// 13316, 13317 and seconds are summed, and full-day rows are merged like any other.
            /// Days are cut at UTC midnight, and vec must be in date order because only adjacent
            /// rows merge.
            /// </summary>
            private AttrVector CompressRouterResultIF(AttrVector vec, out bool bCompress)
            {
                bCompress = false;
                AttrVector res = new AttrVector();
                bool bDailyCompress = false;

                foreach (AttrObject row in vec)
                {
                    if ((int)row[(PropIndex_t)AttrProp.eSysCatTimeSeconds] == 86400)
                    {
                        bDailyCompress = true;
                        break;
                    }
                }
                if (!bDailyCompress)
                {
                    return vec;
                }

                bCompress = true;
                DateTime dateCurrent;
                DateTime dateOnly = new DateTime(2000, 1, 1);
                dateOnly = dateOnly.Date;
                // bFirst stops an empty aInstance being pushed when the first date change is seen.
                bool bFirst = true;
                AttrObject aInstance = null;
                Int64 iSum = 0;
                Int64 iTmp = 0;
                foreach (AttrObject row in vec)
                {
                    dateCurrent = (DateTime)row[(PropIndex_t)AttrProp.eStartTimeUTC];
                    dateCurrent = dateCurrent.Date;
                    // A new date closes the previous day's row and opens the current row as the
                    // next day's accumulator, which is changed in place.
                    if (dateCurrent != dateOnly)
                    {
                        if (bFirst == false)
                        {
                            res.push_back(aInstance);
                        }
                        bFirst = false;
                        aInstance = new AttrObject();
                        aInstance = row;
                        dateOnly = (DateTime)row[(PropIndex_t)AttrProp.eStartTimeUTC];
                        dateOnly = dateOnly.Date;
                        continue;
                    }

                    //Summieren der Router-Werte im Interface-Report
                    //13316:Summe In-Octet von Router
                    iSum = (Int64)aInstance[(PropIndex_t)13316];
                    // Adds the row's in- and out-octets to the day's first row, so that row ends
                    // with the daily totals; for example 24 rows of 3600 s end with 86400 s.
                    iTmp = (Int64)row[(PropIndex_t)13316];
                    iSum = iSum + iTmp;
                    aInstance[(PropIndex_t)13316] = iSum;
                    //13317:Summe Out-Octet von Router
                    iSum = (Int64)aInstance[(PropIndex_t)13317];
                    iTmp = (Int64)row[(PropIndex_t)13317];
                    iSum = iSum + iTmp;
                    aInstance[(PropIndex_t)13317] = iSum;

                    //AttrProp.eSysCatTimeSeconds
                    int iSecs = (int)aInstance[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                    int iSecsCur = (int)row[(PropIndex_t)AttrProp.eSysCatTimeSeconds];
                    aInstance[(PropIndex_t)AttrProp.eSysCatTimeSeconds] =
                        iSecs + iSecsCur;



                }
                // Pushes the final day; an empty vec never reaches this point because the early
                // return hands it back unchanged.
                if (aInstance != null)
                {
                    res.push_back(aInstance);
                }

                return res;
            }


        /// <summary>
        /// For each row whose out-index equals iIFID, swaps in- and out-octets and the two index
        /// properties in place. The same vector is returned, so the caller's rows are changed. A
        /// row with the same index on both sides is swapped but looks unchanged in its indexes.
        /// </summary>
        private AttrVector SwapIFValues(AttrVector vec, int iIFID)
        {
            Int64 iHelpID;
            int iCounter;
            foreach (AttrObject row in vec)
            {
                if ((int)row[(PropIndex_t)17807] == iIFID)
                {
                    iHelpID = (Int64)row[(PropIndex_t)13316];
                    row[(PropIndex_t)13316] = row[(PropIndex_t)13317];
                    row[(PropIndex_t)13317] = iHelpID;
                    iCounter= (int)row[(PropIndex_t)17806];
                    row[(PropIndex_t)17806] = (int)row[(PropIndex_t)17807];
                    row[(PropIndex_t)17807] = iCounter;
                   
                }
            }

            return vec;
        }

        /// <summary>
        /// Non-negative values are scaled by 100, e.g. 0.973 gives 97.3. The two exact negative
        /// values -0.25 and -0.5 map to -1 and -2, and any other negative value or NaN falls
        /// through to -3.
        /// </summary>
        private double FormatAvailabilityValue(double dParam)
        {
            double dReturn;
            double dAvailValue = dParam;

            //simple availability
            if (dAvailValue >= 0)
            {
                //100x for relative count
                dReturn = (dAvailValue * 100);
            }
            //Transalte our magic values for graphical available mapping
            //Maintenance
            else if (dAvailValue == -0.25)
            {
                dReturn = -1;
            }
            //Not managed by Application
            else if (dAvailValue == -0.50)
            {
                dReturn = -2;
            }
            //undefined availability
            else
            {
                dReturn = -3;
            }
            return dReturn;

        }

        /// <summary>
        /// Text form of the same mapping, e.g. 0.973 gives "97.30 %". ToString("0.00") uses the
        /// current culture, so the decimal separator can be a comma. -0.25 gives "M*", -0.5 gives
        /// "N/W*", and any other negative value or NaN gives "N/D*".
        /// </summary>
        private string FormatStrAvailabilityValue(double dParam)
        {
            string sReturn;
            double dAvailValue = dParam;

            //simple availability
            if (dAvailValue >= 0)
            {
                //100x for relative count
                dAvailValue = dAvailValue * 100;
                sReturn = dAvailValue.ToString("0.00") + " %";
            }
            //Transalte our magic values for graphical available mapping
            //Maintenance
            else if (dAvailValue == -0.25)
            {
                sReturn = "M*";
            }
            //Not managed by Application
            else if (dAvailValue == -0.50)
            {
                sReturn = "N/W*";
            }
            //undefined availability
            else
            {
                sReturn = "N/D*";
            }
            return sReturn;
        }

        private string getAllHistGroupID()
        {
            string sReturn = "";
            // Queries the shared server group buffer for objects of type DynRegBBcId other than
            // eOidAll, fetching only their id. It joins the ids with commas without spaces, e.g.
            // "12,15,20", and returns an empty string when none match.
            SharedBuffer hGroupBuffer = SharedBufferFactory.connect(srv, "SharedBufferServerGroup");
            AttrVector groupHistVector = new AttrVector();
            AttrGetFilter groupHistGetFilter = new AttrGetFilter();
            groupHistGetFilter.Props((PropIndex_t)AttrProp.eId);
            AttrCndFilter groupHistCondFilter = new AttrCndFilter();
            groupHistCondFilter[(PropIndex_t)(AttrProp.eNmsType)].eq((int)Nmbbcmdefs.DefObjType.DynRegBBcId);
            groupHistCondFilter[(PropIndex_t)AttrProp.eId].neq((int)RbOid.eOidAll);
            groupHistVector = hGroupBuffer.get_objects((PropIndex_t)0, groupHistGetFilter, groupHistCondFilter);
            foreach (AttrObject rowGroup in groupHistVector)
            {
                // The first id is written without a leading comma; later ones are appended after
                // one.
                if (sReturn == "")
                {
                    sReturn = rowGroup[(PropIndex_t)AttrProp.eId].ToString();
                }
                else
                {
                    sReturn = sReturn + "," + rowGroup[(PropIndex_t)AttrProp.eId].ToString();
                }
            }
            return sReturn;
        }

        private int getDynamicO(string sTable)
        {
            AttrGetFilter dynTableGetFilter = new AttrGetFilter();
            // Looks up the id of the first type 48 object whose property 16 equals the table name;
            // 0 means not found.
            dynTableGetFilter.ObjectType = 48;//DynTableO
            dynTableGetFilter.Props((PropIndex_t)AttrProp.eId);
            AttrCndFilter dynTableCondFilter = new AttrCndFilter();
            dynTableCondFilter[16].eq(sTable);//TableName
            AttrVector vectorDynTable = srv.get(dynTableGetFilter, dynTableCondFilter);
            if (vectorDynTable.size() > 0)
            {
                return (int)((AttrObject)vectorDynTable[0])[(PropIndex_t)AttrProp.eId];
            }
            return 0;
        }

        private int getDynamicP(int nTable, string sColumn)
        {
            AttrGetFilter dynColListGetFilter = new AttrGetFilter();
            // Returns property 261 of the first type 64 object with property 80 equal to the table
            // id and property 16 equal to the column name, or 0 when no such object exists.
            dynColListGetFilter.ObjectType = 64;//DynColConfigO
            dynColListGetFilter.Props((PropIndex_t)261);

            AttrCndFilter dynColListCondFilter = new AttrCndFilter();
            dynColListCondFilter[80].eq(nTable);
            dynColListCondFilter[16].eq(sColumn);

            AttrVector vectorDynCol = srv.get(dynColListGetFilter, dynColListCondFilter);
            if (vectorDynCol.size() > 0)
            {
                return (int)((AttrObject)vectorDynCol[0])[(PropIndex_t)261];
            }
            return 0;
        }

        /// <summary>
        /// Loads run parameters into vectorParam and returns their count, 0 when none are found.
        /// With reportrunref 0 it reads type 9689 objects joined to type 9488 through property
        /// 9573, filtered by the reportuuid field; otherwise it reads type 9490 objects whose
        /// property 9636 equals reportrunref.
        /// </summary>
        public int getRunParameterFromDB(int reportrunref, out AttrVector vectorParam, Guid reportGuid)
        {
            AttrGetFilter runParamListGetFilter = new AttrGetFilter();
            AttrCndFilter runParamListCondFilter = new AttrCndFilter();
            
            // extended Report fetch parameter
            if (reportrunref == 0)
            {
                //RbReportO
                runParamListGetFilter.ObjectType = 9689;        //RbReport
                runParamListCondFilter[(PropIndex_t)9999].eq(reportuuid);
              
                runParamListGetFilter.join((PropIndex_t)AttrProp.ePropAobjLst, (PropIndex_t)9573,
                                        new AttrGetFilter((PropIndex_t)9488),//ReportRunO
                                        (PropIndex_t)1,//Id 
                                        runParamListCondFilter, true);
                // The condition on reportuuid is passed only through the join, so this call takes
                // the get filter alone.
                vectorParam = srv.get(runParamListGetFilter);

            }
            else
            {
                runParamListGetFilter.ObjectType = 9490;					//ReportRunParH (PropIndex_t)9636: ReportRunRef              
                runParamListCondFilter[(PropIndex_t)9636].eq(reportrunref);
                vectorParam = srv.get(runParamListGetFilter, runParamListCondFilter);

            }
            return vectorParam.size();
        }

        internal string getReportParValueFromDB(string parname)
        {
            AttrGetFilter runParamListGetFilter = new AttrGetFilter();
            AttrCndFilter runParamListCondFilter = new AttrCndFilter();

            // Returns property 9575 of the first type 9689 object whose property 9574 equals
            // parname, or an empty string when none match; with no report filter, the first match
            // from any report is used.
            runParamListGetFilter.ObjectType = 9689;        //RbReport
            runParamListCondFilter[9574].eq(parname);
            AttrVector vecRes = srv.get(runParamListGetFilter, runParamListCondFilter);
            if (vecRes.Count > 0)
            {
                return (string)((AttrObject)vecRes[0])[9575];  //ParValue
            }
            return "";

        }

        /// <summary>
        /// Same lookup, additionally restricted to objects whose property 9573 equals reportId.
        /// </summary>
        internal string getReportParValueFromDB(string parname, int reportId)
        {
            AttrGetFilter runParamListGetFilter = new AttrGetFilter();
            AttrCndFilter runParamListCondFilter = new AttrCndFilter();

            runParamListGetFilter.ObjectType = 9689;        //RbReport
            runParamListCondFilter[9574].eq(parname);
            runParamListCondFilter[9573].eq(reportId);
            AttrVector vecRes = srv.get(runParamListGetFilter, runParamListCondFilter);
            if (vecRes.Count > 0)
            {
                return (string)((AttrObject)vecRes[0])[9575];  //ParValue
            }
            return "";

        }

        /// <summary>
        /// Finds a parameter by name in vectorParam, case-insensitively, and returns true on the
        /// first match. A match with a null value still returns true with an empty string; no match
        /// returns false with an empty string.
        /// </summary>
        internal bool getRunParameter(string sName, out string sParamValue, AttrVector vectorParam)
        {
            sParamValue = "";

            // When iReportId is 0, names and values are read from properties 9574 and 9575;
            // otherwise from eName and eDescrString. The vector passed in must have the layout
            // that matches iReportId.
            if (iReportId == 0)
            {
                // Only the exact upper-case names STARTTIME and ENDTIME are redirected to their
                // DEFAULT variants, although the comparison below ignores case.
                if (sName == "STARTTIME")
                {
                    sName = "STARTTIMEDEFAULT";
                }
                else if (sName == "ENDTIME")
                {
                    sName = "ENDTIMEDEFAULT";
                }
          
                //Populate data view for all parameter (-1)
                foreach (AttrObject row in vectorParam)
                {
                  
                    if (((string)row[9574]).ToUpper() == sName.ToUpper())
                    {
                  
                        if (row[9575] != null)//ParValue
                        {
                            sParamValue = (string)row[9575];
                        }
                        else
                        {
                            sParamValue = "";
                        }
                        return true;
                    }
                }
            }
            else
            {
                foreach (AttrObject row in vectorParam)
                {
                    if (((string)row[(PropIndex_t)AttrProp.eName]).ToUpper() == sName.ToUpper())
                    {
                        if (row[(PropIndex_t)AttrProp.eDescrString] != null)
                        {
                            sParamValue = (string)row[(PropIndex_t)AttrProp.eDescrString];
                        }
                        else
                        {
                            sParamValue = "";
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        private string getMOsP_NAME(string pollTitle, string MOname)
        {
            string tValue = "";
            
            // displayModeMO caches the mode in a field, with -1 meaning not yet read. It is read
            // once from displayCaptionMO and later calls ignore changes to that parameter. A
            // non-numeric value makes Convert.ToInt32 throw, and a missing one selects 3.
            if (displayModeMO == -1)
            {
                if (getRunParameter("displayCaptionMO", out tValue, pParamList))
                {
                    displayModeMO = Convert.ToInt32(tValue);
                }
                else  //Default
                {
                    displayModeMO = 3;

                }
            }


            // With pollTitle "CPU" and MOname "srv1": mode 0 gives "CPU", 1 gives "srv1", 2 gives
            // "CPU; srv1", and 3 or any other value gives "srv1; CPU".
            switch (displayModeMO)
            {
                case 0: return pollTitle;
                case 1: return MOname;
                case 2: return pollTitle + "; " + MOname;
                case 3: return MOname + "; " + pollTitle;
                default:
                    return MOname + "; " + pollTitle;

            }
        }

    }
}
