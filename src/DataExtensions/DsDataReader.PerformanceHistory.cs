/*
 * Builds the DataTables behind the history reports of this reader: response times, interface
 * performance, property history per poll and property, and a history selected by report
 * parameters. It also holds helpers that turn groups or parameters into ID lists and map
 * properties to units. Each builder reads poll objects from a shared buffer and fetches an archive
 * series per poll and property through getArchiveSeries. It turns each archive item into a row
 * with its timestamp converted by currentTimeZone, then adds the table to m_dataset and points
 * m_ie at its rows. The builders all overwrite the shared fields m_datatable, m_dataRow and
 * propIds2Units, so one must finish before the next starts. Percentage values are checked against
 * maxPercentageValue, and aggrModeHist decides whether the maximum aggregate replaces the series'
 * own mode.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Microsoft.ReportingServices.DataProcessing;
using Microsoft.ReportingServices.Interfaces;

using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
    {
        /// <summary>
        /// Response Times
        /// </summary>
        /// <param name="iInitType">Initiation type (1 = filter by node, 2 = filter by group)</param>
        private void GetResponseDataSetSingle(int iInitType)
        {
            // Set when the RESP_SING content is switched off; rows are still built, and each
            // carries the flag in P_HIDE.
            bool bHideRow = false;
            string sIDs = "";
            // IDLIST holds comma-separated node or group ids, read according to iInitType; empty
            // or "All" falls back to the list from getAllHistGroupID, and a list such as "4,9"
            // gives two queries.
            getRunParameter("IDLIST", out sIDs, pParamList);
            if (sIDs == "" || sIDs == "All")
            {
                sIDs = getAllHistGroupID();
            }

            // The same shared buffer connection serves every id in the loop below.
            SharedBuffer sBuf = SharedBufferFactory.connect(srv, "SharedBufferServerPoll");

            // Split keeps empty pieces and each piece goes through Convert.ToInt32, so a list such
            // as "4,,9" or a non-numeric id throws FormatException.
            string[] values = sIDs.Split(',');

            // Create dataset for archive print report
            m_datatable = new DataTable("HT_RESPSINGLE");
            // Every row gets each of these columns; P_HIDE repeats bHideRow, so all rows of one
            // run carry the same value.
            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_NODE_ID", typeof(int));
            m_datatable.Columns.Add("P_ID", typeof(int));
            m_datatable.Columns.Add("P_TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add("P_RESPONSETIME", typeof(double));
            m_datatable.Columns.Add("P_HIDE", typeof(bool));

            // ReportContent decides from pParamList whether the RESP_SING part is shown; only the
            // hide flag depends on it, not which rows are built.
            if (!ReportContent("RESP_SING", pParamList))
            {
                bHideRow = true;
            }

            // Query available Poll Objects...
            AttrVector sobjs_avail = new AttrVector();

            AttrGetFilter getfilter = new AttrGetFilter();
            AttrCndFilter filter = new AttrCndFilter();

            // GetUpperBound(0) is Length - 1, so each id is visited once; the filter objects are
            // reused across ids, and each pass sets the same conditions again with the new id.
            for (int i = 0; i <= values.GetUpperBound(0); i++)
            {
                // Only the listed attributes are fetched for each poll; later code reads 1, 1330,
                // 36969, 37120 and 1536 from these objects, so a new read needs its id added here.
                getfilter.Props(1, 37120, 1330, 36970, 1536, 36969);

                // Distiguish between switch-node and other node init methods
                // Switch-Node
                if (iInitType == 1)
                {
                    // filter per NODE
                    filter[1536].eq(Convert.ToInt32(values[i]));
                    // filter polls with response time
                    filter[1597].eq(true);
                    sobjs_avail = sBuf.get_objects(0, getfilter, filter);
                }
                // Overview (Summary) and Archive node to property init
                else if (iInitType == 2)
                {
                    // filter per MOGROUPID
                    filter[37204].contains(Convert.ToInt32(values[i]));
                    // filter polls with response time
                    filter[1597].eq(true);
                    sobjs_avail = sBuf.get_objects(0, getfilter, filter);
                }
                // For an iInitType other than 1 or 2 no query runs and sobjs_avail stays the empty
                // vector, so the table stays empty.
                foreach (AttrObject pollReferenceObject in sobjs_avail)
                {
                    int aggrMode;

                    // aggrModeHist == 1 selects the undefined archive mode: getArchiveSeries is
                    // asked for it, and the values are then read under mode 1793 instead of the
                    // mode it reports.
                    bool isUndefined = false;
                    if (aggrModeHist == 1)
                    {
                        isUndefined = true;
                    }
                    
                    // The series is fetched by the poll's id (attribute 1) for property 1597;
                    // aggrMode comes back as the attribute key used below to read each item's
                    // value.
                    AttrVector pArchSeries = getArchiveSeries(
                        (Int32)pollReferenceObject[1],
                        1597, out aggrMode, isUndefined);

                    // necessary since getarchivevalues now only return undefined value
                    if (isUndefined)
                    {
                        aggrMode = 1793;
                    }

                    string moName = "";
                    // moName is built once per poll from its 1330 and 36969 strings and reused for
                    // every row of that poll.
                    moName = getMOsP_NAME(((string)pollReferenceObject[1330]), ((string)pollReferenceObject[36969]));

                    foreach (AttrObject pArchItem in pArchSeries)
                    {
                        // The undefined archive mode fills the series with items that hold no value;
                        // they give no row.
                        if (pArchItem[aggrMode] == null || !(pArchItem[aggrMode]).GetType().IsValueType) continue;

                        // m_dataRow is a shared field, so after the loops it still refers to the
                        // last row added.
                        m_dataRow = m_datatable.NewRow();

                        // Archive timestamps are unboxed as DateTime and converted with
                        // currentTimeZone, which has to be set before this method runs.
                        DateTime dt_local = (DateTime)pArchItem[1573];
                        m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(dt_local);

                        // Group mode prefixes the name with the poll's 37120 string and a comma,
                        // so 37120 "A" and moName "B" give "A,B"; node mode uses moName alone.
                        if (iInitType == 2)
                        {
                            m_dataRow["P_NAME"] = ((string)pollReferenceObject[37120]) + "," + moName;
                        }
                        else
                        {
                            m_dataRow["P_NAME"] = moName;
                        }

                        m_dataRow["P_ID"] = pollReferenceObject[1];
                        m_dataRow["P_NODE_ID"] = pollReferenceObject[1536];
                       
                        // Unboxing succeeds only for a boxed double; the check above rules out
                        // null and reference values, not other value types.
                        m_dataRow["P_RESPONSETIME"] = (double)pArchItem[aggrMode];
                        m_dataRow["P_HIDE"] = bHideRow;
                        m_datatable.Rows.Add(m_dataRow);

                    }

                }

            }
            // m_ie is taken after the last row is added, so it enumerates the complete table.
            m_dataset.Tables.Add(m_datatable);

            m_ie = m_datatable.Rows.GetEnumerator();

        }

        /// <summary>
        /// Performance
        /// </summary>
        /// <param name="iInitType">Initiation type (1 = filter by node, 2 = filter by group)</param>
        private void GetPerformanceDataSetSingle(int iInitType)
        {
            // Two independent flags come from PERF_SING and CAP_SING; they only set P_HIDE_PERF
            // and P_HIDE_CAP and never stop rows from being built.
            bool bHidePerformance = false;
            bool bHideCapacity = false;
            string sIDs = "";
            getRunParameter("IDLIST", out sIDs, pParamList);
            if (sIDs == "" || sIDs == "All")
            {
                sIDs = getAllHistGroupID();
            }

            SharedBuffer sBuf = SharedBufferFactory.connect(srv, "SharedBufferServerPoll");
            
            string[] values = sIDs.Split(',');
            
            m_datatable = new DataTable("HT_PERFSINGLE");

            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_ID", typeof(int));
            m_datatable.Columns.Add("P_TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add("P_UTIL", typeof(double));
            m_datatable.Columns.Add("P_ERROR", typeof(double));
            m_datatable.Columns.Add("P_OCTETS", typeof(double));
            m_datatable.Columns.Add("P_HIDE_PERF", typeof(bool));
            m_datatable.Columns.Add("P_HIDE_CAP", typeof(bool));
            // P_INTERVAL is filled from attribute 1559 of the archive item read last for the row.
            m_datatable.Columns.Add("P_INTERVAL", typeof(double));


            // IF PerformanceAll Hide Values
            if (!ReportContent("PERF_SING", pParamList))
            {
                bHidePerformance = true;
            }

            if (!ReportContent("CAP_SING", pParamList))
            {
                bHideCapacity = true;
            }


            // Query available Poll Objects...
            AttrVector sobjs_avail = new AttrVector();

            AttrGetFilter getfilter = new AttrGetFilter();
            AttrCndFilter filter = new AttrCndFilter();

            for (int i = 0; i <= values.GetUpperBound(0); i++)
            {
                // The fetched attributes leave out 1536, so unlike the response table this one has
                // no node column.
                getfilter.Props(1, 37120, 1330, 36970, 36969);

                // Distiguish between switch-node and other node init methods
                // Switch-Node
                if (iInitType == 1)
                {
                    // filter per NODE
                    filter[1536].eq(Convert.ToInt32(values[i]));
                    // filter per CLASSID - 5 is poll type interface
                    filter[262].eq(5);
                }
                // Overview (Summary) and Archive node to property init
                else if (iInitType == 2)
                {
                    // filter per MOGROUPID
                    filter[37204].contains(Convert.ToInt32(values[i]));
                    // filter per CLASSID - 5 is poll type interface
                    filter[262].eq(5);
                }

                // The query runs after the branch; with an iInitType other than 1 or 2 the filter
                // gains no conditions, so the first pass queries the buffer without any.
                sobjs_avail = sBuf.get_objects(0, getfilter, filter);

                foreach (AttrObject interfaceObject in sobjs_avail)
                {
                    int aggrMode;

                    // Attribute 1 of the interface poll is the reference passed for all three
                    // series.
                    Int32 ifPollref = (Int32)interfaceObject[1];

                    // Three series are fetched, for properties 13312, 13392 and 13315, and each
                    // item's value is then read under that same property id.
                    AttrVector pArchSeriesUtil = getArchiveSeries(ifPollref,
                            13312, out aggrMode, false);

                    AttrVector pArchSeriesError = getArchiveSeries(ifPollref,
                            13392, out aggrMode, false);

                    AttrVector pArchSeriesOctets = getArchiveSeries(ifPollref,
                            13315, out aggrMode, false);

                    // The utilization series sets the row count, one row per item, and the other
                    // two series are matched to it by position only; if it is empty the interface
                    // gives no rows even when the others hold data.
                    int pArchSize = pArchSeriesUtil.size();
                    for (int pArchKey = 0; pArchKey < pArchSize; pArchKey++)
                    {
                        m_dataRow = m_datatable.NewRow();

                        // UTIL
                        AttrObject perfIdObject = (AttrObject) pArchSeriesUtil[pArchKey];

                        string moName = "";
                        moName = getMOsP_NAME(((string)interfaceObject[1330]), ((string)interfaceObject[36969]));

                        if (iInitType == 2)
                        {
                            m_dataRow["P_NAME"] = ((string)interfaceObject[37120]) + "," + moName;
                        }
                        else
                        {
                            m_dataRow["P_NAME"] = moName;
                        }

                        m_dataRow["P_ID"] = (Int32)interfaceObject[1];


                        // Clamping example with maxPercentageValue 100: 130 becomes 100, and -5
                        // also becomes 100, since values on either side of the range map to the
                        // upper bound.
                        double tmpUtilVal = (double)(perfIdObject)[13312];
                        // Check for invalid/corrupt RRD data
                        if (tmpUtilVal < 0 || tmpUtilVal > maxPercentageValue)
                        {
                            tmpUtilVal = maxPercentageValue;
                        }

                        m_dataRow["P_UTIL"] = tmpUtilVal;


                        // ERROR
                        // Check for not polled interfaces/percenterrsize mismatch (fix)
                        if (pArchSeriesError.size() == 0 || pArchSeriesError.size() <= pArchKey)
                        {
                            m_dataRow["P_ERROR"] = 0;
                        }
                        else
                        {
                            perfIdObject = (AttrObject) pArchSeriesError[pArchKey];

                            double tmpErrorVal = (double)(perfIdObject)[13392];
                            // Check for invalid/corrupt RRD data
                            if (tmpErrorVal < 0 || tmpErrorVal > maxPercentageValue)
                            {
                                tmpErrorVal = maxPercentageValue;
                            }
                            m_dataRow["P_ERROR"] = tmpErrorVal;
                        }

                        // OCTETS
                        // Check for not polled interfaces/percenterrsize mismatch (fix)
                        if (pArchSeriesOctets.size() == 0 || pArchSeriesOctets.size() <= pArchKey)
                        {
                            m_dataRow["P_OCTETS"] = 0;
                        }
                        else
                        {
                            perfIdObject = (AttrObject) pArchSeriesOctets[pArchKey];

                            m_dataRow["P_OCTETS"] = (double) (perfIdObject)[13315];
                        }

                        // perfIdObject is the item read last for this row: the octets item if one
                        // exists, otherwise the error item, otherwise the utilization item;
                        // timestamp and interval both come from that item.
                        DateTime dt_local = (DateTime)perfIdObject[1573];
                        m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(dt_local);
                        m_dataRow["P_INTERVAL"] = ((double)perfIdObject[1559]);

                        m_dataRow["P_HIDE_PERF"] = bHidePerformance;
                        m_dataRow["P_HIDE_CAP"] = bHideCapacity;
                        m_datatable.Rows.Add(m_dataRow);
                    }
                }
            }

            m_dataset.Tables.Add(m_datatable);

            m_ie = m_datatable.Rows.GetEnumerator();


        }

        /// <summary>
        /// Property History / Capacity History
        /// </summary>
        private void GetPropertyDataSetSingle()
        {
            // Reads IDLIST from the run parameters and hands it on; the string overload takes such
            // a list directly.
            string sIdentList = "";
            getRunParameter("IDLIST", out sIdentList, pParamList);
            GetPropertyDataSetSingle(sIdentList);
        }

        /// <summary>
        /// Builds rows for each "pollref;propref" pair, so "12;13312,12;1597" gives two series for
        /// poll 12; a pair without a semicolon throws at id_pair[1].
        /// </summary>
        private void GetPropertyDataSetSingle(string sIdentList)
        {
            SharedBuffer sBuf = SharedBufferFactory.connect(srv, "SharedBufferServerPoll");

            string[] values = sIdentList.Split(',');

            // create dataset for single mode
            m_datatable = new DataTable("HT_PROPSEQSINGLE");
            m_datatable.Columns.Add("P_NODENAME", typeof(string));
            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_PROPNAME", typeof(string));
            m_datatable.Columns.Add("P_PROPDESCR", typeof(string));
            m_datatable.Columns.Add("P_ID", typeof(string));
            m_datatable.Columns.Add("P_TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add("P_VALUE", typeof(double));
            m_datatable.Columns.Add("P_MAXIMUM", typeof(double));
            m_datatable.Columns.Add("P_MINIMUM", typeof(double));
            m_datatable.Columns.Add("P_AVERAGE", typeof(double));
            m_datatable.Columns.Add("P_SUM", typeof(double));
            m_datatable.Columns.Add("P_HIDE", typeof(bool));

            // query availabe propertys with passed pollreference
            NMDB.AttrVector sobjs_avail = new NMDB.AttrVector();

            NMDB.AttrGetFilter getpropfilter = new NMDB.AttrGetFilter();
            NMDB.AttrCndFilter propfilter = new NMDB.AttrCndFilter();

            // Property definitions of object type 24832 are read directly from srv, fetching 1, 16
            // and 17; 16 and 17 become P_PROPNAME and P_PROPDESCR.
            getpropfilter.ObjectType = 24832;
            getpropfilter.Props(1, 16, 17);

            NMDB.AttrGetFilter getpollfilter = new NMDB.AttrGetFilter();
            // Poll lookups fetch the node title 37120, the 1330 and 36969 strings used for moName,
            // and 1536.
            getpollfilter.Props(1, 37120,
                1330,
                1536,
                36969);

            // An empty list splits into one empty string, so this test alone decides whether any
            // rows are built; the table is still added, empty.
            if (values[0] != "")
            {
                for (int i = 0; i <= values.GetUpperBound(0); i++)
                {
                    // IDList(string): string of articles (null terminated) {pollref};{poropretyref}, ...            
                    
                    // Split propertyref and get pollref
                    string[] id_pair = values[i].Split(';');

                    // propfilter serves both the definition and the poll queries, so it is cleared
                    // before each pair, and again before the poll query reuses it.
                    propfilter.clear();

                    // Parsing happens before any lookup, so a non-numeric property id throws
                    // before the table is added.
                    int propref = Convert.ToInt32(id_pair[1]);

                    // Get Property PropDef for prop
                    int classid = propref;

                    // Two property ids are looked up under other definition ids: 1597 under
                    // RESPONSETIME_CLASS_ID and 13312 under 29, while all others map to
                    // themselves; classid keys the unit lookup, but the archive is read with
                    // propref.
                    switch (classid)
                    {
                        case 1597:
                            classid = RESPONSETIME_CLASS_ID;
                            break;
                        case 13312:
                            classid = 29;
                            break;
                    }

                    propfilter[1].eq(classid);

                    // Only the first matching definition is used; with no match the pair is
                    // skipped without a row.
                    sobjs_avail = srv.get(getpropfilter, propfilter);

                    if (sobjs_avail.size() > 0)
                    {
                        NMDB.AttrObject prop_object = (NMDB.AttrObject)sobjs_avail[0];

                        // Get Poll (infos)
                        int pollref = Convert.ToInt32(id_pair[0]);

                        propfilter.clear();
                        propfilter[1].eq(pollref);
                        // The poll is looked up in the shared buffer by its id; if it is absent
                        // the pair gives no rows.
                        sobjs_avail = sBuf.get_objects(0, getpollfilter, propfilter);

                        if (sobjs_avail.size() > 0)
                        {
                            NMDB.AttrObject poll_object = (NMDB.AttrObject)sobjs_avail[0];

                            // Get Node (infos)
                            propfilter[1].eq(pollref);
                            sobjs_avail = sBuf.get_objects(0, getpollfilter, propfilter);

                            bool is1Percentage = false;
                            string classIDUnit = "";
                            // This rebuilds propIds2Units: the static units, overwritten with the
                            // poll-specific ones.
                            setMappedUnitsByPollref(pollref);

                            // A classid missing from the map leaves classIDUnit empty, which
                            // counts as neither a percentage nor bytes.
                            if (propIds2Units.ContainsKey(classid))
                            {
                                classIDUnit = propIds2Units[classid];
                            }
                            // Mark all zero values of data which are 1% = 000%
                            if (classIDUnit == "%")
                            {
                                is1Percentage = true;
                            }

                            string moName = "";
                            moName = getMOsP_NAME(((string)poll_object[1330]), ((string)poll_object[36969]));

                            int aggrMode;
                            // The last argument is true here, so the undefined mode is always
                            // requested, unlike the response table, which requests it only when
                            // aggrModeHist is 1.
                            AttrVector pArchSeriesUtil = getArchiveSeries(pollref, propref, out aggrMode, true);

                            // All four aggregates are computed over the whole series before the
                            // loop and written unchanged into every row of this pair;
                            // is1Percentage is passed to each.
                            double gmax = getAggregatedValue(1793, propref, pArchSeriesUtil, is1Percentage);
                            double gmin = getAggregatedValue(1792, propref, pArchSeriesUtil, is1Percentage);
                            double gavg = getAggregatedValue(1794, propref, pArchSeriesUtil, is1Percentage);
                            double gsum = getAggregatedValue(13583, propref, pArchSeriesUtil, is1Percentage);

                            // Use the maximum values if undefined archive option is selected and the series is large
                            if (aggrModeHist == 1 && classIDUnit != "B" && maxNHistValues < pArchSeriesUtil.Count)
                            {
                                aggrMode = 1793;
                            }

                            double tmpUtilVal;

                            
                            foreach (AttrObject pArchItem in pArchSeriesUtil)
                            {
                                // ArchiveSeries filled with zero values
                                // when aggregation flag is set to undefined, so check for
                                // non-existing values to prevent invalid .Net / SSRS values
                                if (pArchItem[aggrMode] != null && (pArchItem[aggrMode]).GetType().IsValueType)
                                {
                                    m_dataRow = m_datatable.NewRow();

                                    tmpUtilVal = (double)pArchItem[aggrMode];
                                    // Check for invalid/corrupt RRD data
                                    if (!is1Percentage || (tmpUtilVal >= 0 && tmpUtilVal <= maxPercentageValue))
                                    {
                                        m_dataRow["P_VALUE"] = tmpUtilVal;

                                        m_dataRow["P_MAXIMUM"] = gmax;
                                        m_dataRow["P_MINIMUM"] = gmin;
                                        m_dataRow["P_AVERAGE"] = gavg;
                                        m_dataRow["P_SUM"] = gsum;

                                        DateTime dt_local = (DateTime)pArchItem[1573];
                                        m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(dt_local);

                                        m_dataRow["P_NODENAME"] = (string)poll_object[37120];
                                        // P_NAME joins moName and the property name with no
                                        // separator, while P_ID is built from the raw pair as
                                        // "pollref_propref", e.g. "12_13312".
                                        m_dataRow["P_NAME"] = moName + (string)prop_object[16];
                                        m_dataRow["P_PROPNAME"] = (string)prop_object[16];
                                        m_dataRow["P_PROPDESCR"] = (string)prop_object[17];
                                        m_dataRow["P_ID"] = id_pair[0] + "_" + id_pair[1];

                                        m_datatable.Rows.Add(m_dataRow);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();

        }

        /// <summary>
        /// Rebuilds propIds2Units for one poll: the static units first, then the entries from
        /// objects of type 12536 whose 1621 equals this poll and whose 1613 unit is not empty,
        /// keyed by their 261 id.
        /// </summary>
        private void setMappedUnitsByPollref(Int32 pollref)
        {
            AttrGetFilter propFilter = new AttrGetFilter();
            AttrCndFilter cndFilter = new AttrCndFilter();

            propFilter.ObjectType = 12536;
            propFilter.Props(261, 1613);
            cndFilter[1613].neq("");
            cndFilter[1621].eq(pollref);

            // Each poll starts from the static units, so no poll keeps the units of the one before.
            propIds2Units = null;
            AssignStaticPropertyId2Unit();

            // Poll-specific entries overwrite static ones under the same key; "/CAPACITY/" values
            // are skipped, so for those keys the static unit stays if there is one.
            AttrVector pAttrList = srv.get(propFilter, cndFilter);

            foreach (AttrObject item in pAttrList)
            {
                if (((string)item[1613] != "/CAPACITY/"))
                {
                    propIds2Units[(int)item[261]] = ((string)item[1613]);
                }
            }

        }

        /// <summary>
        /// Builds the static property-to-unit map unless it is built. Later calls return at once, so
        /// the entries setMappedUnitsByPollref adds for its poll stay in place.
        /// </summary>
        private void AssignStaticPropertyId2Unit()
        {
            if (propIds2Units != null)
            {
                return;
            }

            AttrGetFilter propFilter = new AttrGetFilter();
            AttrCndFilter cndFilter = new AttrCndFilter();

            propFilter.ObjectType = 24832;
            propFilter.Props(1, 1613);
            // Only definitions with a nonzero 1613 code are fetched; that code is unboxed as int
            // and mapped to a unit string below.
            cndFilter[1613].neq(0);

            AttrVector pAttrList = new AttrVector();

            pAttrList = srv.get(propFilter, cndFilter);

            propIds2Units = new Dictionary<int, string>();
            foreach (AttrObject item in pAttrList)
            {
                // The response-time definition gets "ms" whatever its 1613 code is.
                if ((int)item[1] == RESPONSETIME_CLASS_ID)
                {
                    propIds2Units[(int)item[1]] = "ms";
                }

                else
                {
                    // Codes 3 and 5 both map to "bps", and codes other than 1 to 6 add no entry,
                    // so lookups for those properties find no unit.
                    switch ((int)item[1613])
                    {
                        case 1:
                            propIds2Units[(int)item[1]] = "°C";
                            break;
                        case 2:
                            propIds2Units[(int)item[1]] = "%";
                            break;
                        case 3:
                            propIds2Units[(int)item[1]] = "bps";
                            break;
                        case 4:
                            propIds2Units[(int)item[1]] = "B";
                            break;
                        case 5:
                            propIds2Units[(int)item[1]] = "bps";
                            break;
                        case 6:
                            propIds2Units[(int)item[1]] = "Hz";
                            break;
                        default:
                            break;
                    }
                }
            }

            // 13315 gets "B" when no definition supplied a unit for it, which also keeps it out of
            // the maximum switch in GetPropertyDataSetSingle.
            if (!propIds2Units.ContainsKey(13315))
            {
                propIds2Units.Add(13315, "B");
            }
        }

        /// <summary>
        /// Builds an IDLIST string of the form "pollref;prop;prop,pollref;prop" for polls of the
        /// given node group, keeping only the properties 29, 30, 91, 92 and 420.
        /// </summary>
        private string GetIdlistbyGroupId(int groupid)
        {

            string sDispInterface = "";
            getRunParameter("dispInterface", out sDispInterface, pParamList);
            
            AttrVector pAttrList = new AttrVector();
            AttrGetFilter propFilter = new AttrGetFilter();
            AttrCndFilter cndFilter = new AttrCndFilter();

            propFilter.Props(1, 12343);

            AttrVector pollTypes = new AttrVector();
            pollTypes.push_back(1);
            pollTypes.push_back(6);
            pollTypes.push_back(7);
            pollTypes.push_back(11);
            pollTypes.push_back(39);
            pollTypes.push_back(3);

            // All four conditions apply together: node group membership, a poll type from the
            // vector above, class 7 and the operational poll type.
            cndFilter[36910].contains(groupid);
            cndFilter[37115].eq(pollTypes);
            cndFilter[262].eq(7);
            cndFilter[8564].eq(CV.POLLTYPE_OPERATIONAL);

            SBPoll sBuf = SBPoll.connect(srv);

            SharedObjectFilter filter = sBuf.create_ObjectFilter(cndFilter);
            // Results are sorted ascending by 37120 and then 1330, which sets the order of entries
            // in the returned string and so the order in which the property builder reads them.
            SharedObjectIndex index = filter.create_ObjectIndex(37120, SORT.ASCENDING, NATIVE.SORT.ENABLED);
            index.push_sort(1330, SORT.ASCENDING, NATIVE.SORT.ENABLED);

            pAttrList = index.get_objects(0, propFilter, cndFilter);

            string returen_list = "";

            if (pAttrList.size() > 0)
            {
                foreach (AttrObject item in pAttrList)
                {

                    // headerlength is the length of "pollref;", so a longer string means that at
                    // least one property was added.
                    string single_returen_list = System.Convert.ToString(item[1]) + ";";

                    Int32 headerlength = single_returen_list.Length;

                    AttrVector nodePropertyList = (AttrVector)item[12343];

                    foreach (AttrObject nodePropertyItem in nodePropertyList)
                    {

                        Boolean flag = false;

                        // Example: poll 12 with properties 29, 55 and 420 builds "12;29;420;",
                        // whose trailing semicolon is cut before it is appended with a comma.
                        switch ((Int32)nodePropertyItem[261])
                        {
                            case 29:
                                 flag = true;
                                 break;
                            case 30:
                                 flag = true;
                                 break;
                            case 91:
                                 flag = true;
                                 break;
                            case 92:
                                 flag = true;
                                 break;
                            case 420:
                                 flag = true;
                                 break;
                            default:
                                 flag = false;
                                 break;
                        }
                        
                        if (flag)
                        {
                            single_returen_list = single_returen_list + System.Convert.ToString(nodePropertyItem[261]) + ";";
                        }
                        
                    }

                    // If poll has no properties to return
                    if (single_returen_list.Length > headerlength)
                    {
                        returen_list = returen_list + single_returen_list.Substring(0, single_returen_list.Length - 1) + ",";
                    }

                }

                // Only the final comma is trimmed; with no qualifying poll the result is "", which
                // GetPropertyDataSetSingle turns into an empty table.
                if (returen_list.Length > 0)
                {
                    returen_list = returen_list.Substring(0, returen_list.Length - 1);
                }
            }

            return returen_list;


        }

        /// <summary>
        /// Builds an IDLIST for page slot n from run parameters: the optional pair list
        /// motProps{n}, node ids, MO groups and node groups narrow the polls, and each poll then
        /// contributes either its matching pairs or the list clpropertyidlist{n}.
        /// </summary>
        private string GetDynamicIdList(int n)
        {
            AttrGetFilter getfilter = new AttrGetFilter();
            AttrCndFilter filter = new AttrCndFilter();
            getfilter.Props(1, 12336, 37115, 1597, 1596);

            //IDLIST(string): string of articles (null terminated) {pollref};{poropretyref}, ...
            //For all idlists on report page
            string idlist_params = "";
            // motProps{n} is read as "a;b,a;b"; the first part of each pair feeds the 37115
            // condition, and the whole trimmed pair is kept in idlist_strv for the property match
            // further down.
            getRunParameter("motProps" + n, out idlist_params, pParamList);

            AttrVector idlist_vct = new AttrVector();
            AttrVector idlist_strv = new AttrVector();
            //IF there are any idlists, create list
            if (idlist_params != "")
            {
                string[] value = idlist_params.Split(',');
                foreach (string item in value)
                {
                    idlist_strv.push_back(item.Trim());
                    string[] idpair = item.Split(';');
                    // The loop breaks after its first pass, so only idpair[0] is used;
                    // Convert.ToInt32 throws on a non-numeric first part.
                    for (int i = 0; i < idpair.Length; i++)
                    {
                        string pollref = idpair[i];
                        idlist_vct.push_back(Convert.ToInt32(pollref));	//add all polls into filter
                        break;
                    }
                }

                filter[37115].eq(idlist_vct);	//return only the specified polls and properties in the current filter use
            }
            idlist_strv.sort();

            string node_param = "";
            getRunParameter("noderef", out node_param, pParamList);
            // noderef lists node ids separated by commas, and each must parse as an int.
            if (node_param != "")
            {
                AttrVector nodeRef = new AttrVector();	//nodeRef is a vector of specific node numbers

                string[] value = node_param.Split(',');
                foreach (string item in value)
                {
                    nodeRef.push_back(Convert.ToInt32(item));
                }

                filter[1536].eq(nodeRef);	//return only the poll that belongs to that specific node number in the current filter use
            }

            string mo_params = "";
            getRunParameter("mogroupid", out mo_params, pParamList);
            if (mo_params != "")
            {
                // mogroupid here and nodegroupid below go through getIdVctFstr with a comma
                // separator and add containment conditions on 37268 and 36910.
                filter[37268].contains(getIdVctFstr(mo_params, ",", false));	//return polls that are in the more then one management object group defined here in the current filter use
            }

            string nodegroup_params = "";
            getRunParameter("nodegroupid", out nodegroup_params, pParamList);
            if (nodegroup_params != "")
            {
                filter[36910].contains(getIdVctFstr(nodegroup_params, ",", false));	//return polls that are in the more then one node group defined here in the current filter use
            }

            AttrCndFilter cnd_or = new AttrCndFilter();
            cnd_or[1596].eq(true);

            AttrCndFilter cnd_or1 = new AttrCndFilter();
            cnd_or1[1597].eq(true);

            AttrCndFilter cnd_or2 = new AttrCndFilter();
            cnd_or2[8564].eq(CV.POLLTYPE_OPERATIONAL);

            // The result is operational type OR 1596 true OR 1597 true, ANDed with every condition
            // set above, so a poll passes with any one of the three.
            cnd_or2 = cnd_or2.OR(cnd_or.OR(cnd_or1));

            filter = filter.AND(cnd_or2);	//can be combined with ANDs

            SBPoll sBuf = SBPoll.connect(srv);

            SharedObjectFilter sObjFilter = sBuf.create_ObjectFilter(filter);
            SharedObjectIndex sObjfIndex = sObjFilter.create_ObjectIndex(37120, SORT.ASCENDING, NATIVE.SORT.ENABLED);
            sObjfIndex.push_sort(1330, SORT.ASCENDING, NATIVE.SORT.ENABLED);

            AttrVector pAttrList = sObjfIndex.get_objects(0, getfilter, filter);

            string returen_list = "";

            if (pAttrList.size() > 0)
            {
                foreach (AttrObject pAttrObject in pAttrList)
                {
                    string single_returen_list = System.Convert.ToString(pAttrObject[1]) + ";";

                    Int32 headerlength = single_returen_list.Length;

                    // list returning only defined poll property ids (only usefull for web)
                    if (idlist_params != "")
                    {
                        // The match key is the poll's 37115 value joined with each property id:
                        // motProps "5;29" matches a poll whose 37115 is 5 and which lists property
                        // 29, adding "29;" to its entry.
                        string v_class_id = System.Convert.ToString(pAttrObject[37115]);
                        string v_propdef_ref = "";
                        AttrVector nodePropertyList = (AttrVector)pAttrObject[12336];
                        foreach (AttrObject item in nodePropertyList)
                        {
                            v_propdef_ref = System.Convert.ToString(item[261]);
                            if (idlist_strv.find(v_class_id + ";" + v_propdef_ref) > -1)
                            {
                                single_returen_list = single_returen_list + v_propdef_ref + ";";
                            }
                        }
                        //Special cases (availability and response time elements)
                        if (System.Convert.ToBoolean(pAttrObject[1596]) && idlist_strv.find(v_class_id + ";4711") > -1)
                            single_returen_list += "4711;";
                        if (System.Convert.ToBoolean(pAttrObject[1597]) && idlist_strv.find(v_class_id + ";1597") > -1)
                            single_returen_list += "1597;";
                        if (single_returen_list.Length > headerlength)
                        {
                            returen_list = returen_list + single_returen_list.Substring(0, single_returen_list.Length - 1) + ",";
                        }
                    }
                    //ELSE list returning the requested property ids
                    else
                    {
                        // Without motProps every poll gets the same tail: clpropertyidlist{n}
                        // "29,30" turns poll 12 into "12;29;30", and an empty parameter leaves
                        // "12;" with its semicolon.
                        string v_propidlist = "";
                        getRunParameter("clpropertyidlist" + n, out v_propidlist, pParamList);
                        returen_list = returen_list + single_returen_list + v_propidlist.Replace(',', ';') + ",";
                    }
                }
                // Only a trailing comma is removed; the length test keeps an empty string from
                // being indexed.
                if (returen_list.Length > 0 && returen_list[returen_list.Length - 1] == ',')
                    returen_list = returen_list.Substring(0, returen_list.Length - 1);
            }
            return returen_list;
        }

        /// <summary>
        /// Property History / Capacity History
        /// </summary>
        private void getHistoryByDesign()
        {
            m_datatable = new DataTable("HISTORY");
            m_datatable.Columns.Add("NODE_TITLE", typeof(string));
            m_datatable.Columns.Add("POLL_TITLE", typeof(string));
            m_datatable.Columns.Add("PROPERTY_TITLE", typeof(string));
            m_datatable.Columns.Add("TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add("MAXIMUM", typeof(double));
            m_datatable.Columns.Add("MINIMUM", typeof(double));
            m_datatable.Columns.Add("AVERAGE", typeof(double));
            m_datatable.Columns.Add("SUM", typeof(double));
            m_datatable.Columns.Add("VALUE", typeof(double));

            // Set timezone information/localization to given reporting service user context id
            SetTimeZoneInformation(GetUserTimeZoneId());

            // starttime and endtime are unboxed directly as DateTime, so both parameters must hold
            // values; SetTimesUtc then works from dtStart and dtEnd.
            dtStart = (DateTime)m_parameters.GetByName("starttime").Value;
            dtEnd = (DateTime)m_parameters.GetByName("endtime").Value;

            SetTimesUtc();

            int nodeGroupId = (int)m_parameters.GetByName("nodeGroupId").Value;

            AttrVector moGroupIds = new AttrVector();
            // A multi-value parameter fills Values; when Values is null the single Value is used
            // instead, and every entry must unbox as int.
            if (m_parameters.GetByName("moGroupIds").Values == null)
            {
                moGroupIds.push_back((int)m_parameters.GetByName("moGroupIds").Value);
            }
            else
            {
                object[] values = m_parameters.GetByName("moGroupIds").Values;
                foreach(object value in values)
                {
                    moGroupIds.push_back((int)value);
                }
            }


            AttrVector historyIds = new AttrVector();
            // properties follows the same single or multi-value rule, and the resulting ids are
            // what each poll's property list is matched against.
            if (m_parameters.GetByName("properties").Values == null)
            {
                historyIds.push_back((int)m_parameters.GetByName("properties").Value);
            }
            else
            {
                object[] historyPropertyIds = m_parameters.GetByName("properties").Values;
                foreach(object value in historyPropertyIds)
                {
                    historyIds.push_back((int)value);
                }
            }

            historyIds.sort();

            SBPoll sBuf = SBPoll.connect(srv);

            AttrGetFilter filterPoll = new AttrGetFilter();

            // Polls of object type 8320 are read with the node title, the poll title and the
            // property list 12336.
            filterPoll.ObjectType = 8320;
            filterPoll.Props(37120, 1330, 12336);

            AttrCndFilter cndFilter = new AttrCndFilter();
            cndFilter[8564].eq(CV.POLLTYPE_OPERATIONAL);
            cndFilter[36910].contains(nodeGroupId);
            cndFilter[37268].contains(moGroupIds);

            string nodeNamePattern = (string)m_parameters.GetByName("nodenamePattern").Value;
            // The patterns are placed inside ".*" unescaped, so they act as regular expressions:
            // "sw" matches any title containing sw, and an empty pattern matches all titles.
            cndFilter[37120].regex_match(".*" + nodeNamePattern + ".*");

            string pollTitlePattern = (string)m_parameters.GetByName("polltitlePattern").Value;
            cndFilter[1330].regex_match(".*" + pollTitlePattern + ".*");

            SharedObjectFilter sObjFilter = sBuf.create_ObjectFilter(cndFilter);
            SharedObjectIndex sObjfIndex = sObjFilter.create_ObjectIndex(37120, SORT.ASCENDING, NATIVE.SORT.ENABLED);
            sObjfIndex.push_sort(1330, SORT.ASCENDING, NATIVE.SORT.ENABLED);

            AttrVector pAttrList = sObjfIndex.get_objects(0, filterPoll, cndFilter);

            foreach (AttrObject item in pAttrList)
            {
                
                Int32 pollref = (Int32)item[1];

                // Each poll's property list is walked, and only properties found in historyIds
                // produce rows.
                AttrVector propertyList = ((AttrVector)item[12336]);
                foreach (AttrObject propertyItem in propertyList)
                {
                    Int32 propdefref = (Int32)propertyItem[261];
                    
                    if (historyIds.find(propdefref) > -1)
                    {
                        // As in GetPropertyDataSetSingle, only a "%" property is limited to
                        // 0..maxPercentageValue; HISTORY runs before the unit map is built.
                        AssignStaticPropertyId2Unit();
                        setMappedUnitsByPollref(pollref);
                        bool is1Percentage = propIds2Units.ContainsKey(propdefref) && propIds2Units[propdefref] == "%";

                        int aggrMode;
                        // Unlike GetPropertyDataSetSingle there is no classid mapping: propdefref
                        // serves for both the unit lookup and the archive read.
                        AttrVector pArchSeriesUtil = getArchiveSeries(pollref, propdefref, out aggrMode, true);

                        double gmax = getAggregatedValue(1793, propdefref, pArchSeriesUtil, is1Percentage);
                        double gmin = getAggregatedValue(1792, propdefref, pArchSeriesUtil, is1Percentage);
                        double gavg = getAggregatedValue(1794, propdefref, pArchSeriesUtil, is1Percentage);
                        double gsum = getAggregatedValue(13583, propdefref, pArchSeriesUtil, is1Percentage);

                        // Use the maximum values if undefined archive option is selected
                        if (aggrModeHist == 1)
                        {
                            // Here the switch to the maximum depends on aggrModeHist alone,
                            // without the size and unit tests used in GetPropertyDataSetSingle.
                            aggrMode = 1793;
                        }

                        double tmpUtilVal;

                        foreach (AttrObject pArchItem in pArchSeriesUtil)
                        {
                            // ArchiveSeries filled with zero values
                            // when aggregation flag is set to undefined, so check for
                            // non-existing values to prevent invalid .Net / SSRS values
                            if (pArchItem[aggrMode] != null && (pArchItem[aggrMode]).GetType().IsValueType)
                            {
                                tmpUtilVal = (double)pArchItem[aggrMode];

                                // The row is created before the range test; when the test fails it
                                // is never added, so that item gives no row.
                                m_dataRow = m_datatable.NewRow();

                                // Check for invalid/corrupt RRD data
                                if (!is1Percentage || (tmpUtilVal >= 0 && tmpUtilVal <= maxPercentageValue))
                                {
                                    m_dataRow["VALUE"] = tmpUtilVal;
                                    m_dataRow["MAXIMUM"] = gmax;
                                    m_dataRow["MINIMUM"] = gmin;
                                    m_dataRow["AVERAGE"] = gavg;
                                    m_dataRow["SUM"] = gsum;

                                    DateTime dt_local = (DateTime)pArchItem[1573];
                                    m_dataRow["TIMESTAMP"] = currentTimeZone.ToLocalTime(dt_local);
                                    m_dataRow["NODE_TITLE"] = (string)item[37120];
                                    m_dataRow["POLL_TITLE"] = (string)item[1330];
                                    // PROPERTY_TITLE reads 1330 of the property item, the same
                                    // attribute that supplies the poll title from the poll object.
                                    m_dataRow["PROPERTY_TITLE"] = (string)propertyItem[1330];

                                    m_datatable.Rows.Add(m_dataRow);
                                }
                            }

                        }



                    }
                }
            }
            // As in the other builders, the table is added and m_ie set only after every poll has
            // been processed.
            m_dataset.Tables.Add(m_datatable);

            m_ie = m_datatable.Rows.GetEnumerator();


        }
    }
}
