/*
 * Builds the report tables that this data reader serves, one builder per report kind, from the
 * poller's shared buffer and from direct server queries. Every builder reads the IDLIST run
 * parameter, creates a fresh DataTable in m_datatable, fills it through m_dataRow, adds it to
 * m_dataset and finally points m_ie at that table's rows, so whichever builder ran last decides
 * what the reader enumerates. The history builders take an iInitType where 1 selects objects whose
 * P_TARGET_NODE_REF equals each listed id and 2 selects objects whose P_GROUPLIDS contain it.
 * Aggregate figures come from getAggregatedValuesFromSeries, and ReportContent switches become
 * per-row hide flags rather than dropping rows.
 */
using Microsoft.ReportingServices.DataProcessing;
using System;
using System.Data;
using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
    {
        #region .Datasets Data
        /// <summary>
        /// Produces HT_PROPSINGLE rows, one per kept archive sample of each detected MO property on
        /// enabled SNMP objects, unlike GetPropertyDataSetSum which yields one aggregated row per
        /// property. For each polled object it sets up the unit map, walks P_DETECTED_MO, pulls
        /// each property's series with getArchiveSeries and keeps the samples that pass the value
        /// and percentage checks. iInitType values other than 1 and 2 add no conditions to the
        /// query.
        /// </summary>
        void GetPropertyDataSet(Int32 iInitType)
        {
            Boolean bHide = false;
            String sGroups = "";
            // IDLIST is a comma separated id list, and empty or "All" is replaced by the full list
            // from getAllHistGroupID. For example "12,15" splits into two entries and drives two
            // queries. With iInitType 1 or 2 each entry goes through Convert.ToInt32, so a
            // trailing comma yields an empty entry that throws FormatException, while surrounding
            // spaces are accepted.
            getRunParameter("IDLIST", out sGroups, pParamList);
            if (sGroups == "" || sGroups == "All")
            {
                sGroups = getAllHistGroupID();
            }
            String[] aGrp = sGroups.Split(',');

            // Rows below are written by column name, so a name that differs from the ones added
            // here throws ArgumentException when the row is filled.
            m_datatable = new DataTable("HT_PROPSINGLE");
            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_ID", typeof(string));
            m_datatable.Columns.Add("P_NODE_ID", typeof(Int32));
            m_datatable.Columns.Add("P_TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add("P_VALUE", typeof(Double));
            m_datatable.Columns.Add("P_HIDE", typeof(bool));

            // When the PROP section is switched off the rows are still built, only flagged through
            // P_HIDE, so the table keeps the same rows and columns.
            if (ReportContent("PROP", pParamList) == false)
            {
                bHide = true;
            }

            // Objects come from the buffer the poller fills rather than from a server query, and
            // this one connection serves every group id in the loop.
            NMDB.SharedBuffer sharedBuffer = SharedBufferFactory.connect(srv,"SharedBufferServerPoll");//lettura dati poller

            for (Int32 iGrp = 0; iGrp <= aGrp.GetUpperBound(0); iGrp++)
            {
                // Filters are created anew for each group, so conditions set for the previous
                // group id do not carry over into this query.
                AttrGetFilter pGetFilter = new AttrGetFilter();
                AttrCndFilter pCndFilter = new AttrCndFilter();

                // The attributes read from pNo below (ID 1, node name, name, target node, display
                // name and the detected MO list) are the ones requested here.
                pGetFilter.Props(1, 37120/*P_NODENAME*/, 1330/*P_NAME*/, 1536/*P_TARGET_NODE_REF*/, 36969/*P_DISPLAY_NAME*/, 12343/*P_DETECTED_MO*/);
                // Type 1 matches objects whose target node is the listed id, type 2 objects whose
                // group list contains it. Both also require the SNMP object type and the enabled
                // state.
                if (iInitType == 1)
                {
                    pCndFilter[1536/*P_TARGET_NODE_REF*/].eq(Convert.ToInt32(aGrp[iGrp]));
                    pCndFilter[262/*P_OBJECT_TYPE_TAG*/].eq(7/*SNMP_OBJ*/);
                    pCndFilter[8564/*P_ENABLED*/].eq(2/*EVA_ENABLED*/);
                }
                else if (iInitType == 2)
                {
                    pCndFilter[37204/*P_GROUPLIDS*/].contains(Convert.ToInt32(aGrp[iGrp]));
                    pCndFilter[262/*P_OBJECT_TYPE_TAG*/].eq(7/*SNMP_OBJ*/);
                    pCndFilter[8564/*P_ENABLED*/].eq(2/*EVA_ENABLED*/);
                }
            
                AttrVector pNodeVector = sharedBuffer.get_objects(0, pGetFilter, pCndFilter);//siccome a noi serve solo l'ultimo
                //campione quello caricato dal poller e' sufficiente
                foreach (AttrObject pNo in pNodeVector)
                {
                    //trovare l'unitA di misura====================
                    setMappedUnitsByPollref((Int32)pNo[1/*ID*/]);
                    //==============================================

                    String sOName = "";
                    // The object label is built from P_NAME and P_DISPLAY_NAME once per object and
                    // reused for all of its properties.
                    sOName = getMOsP_NAME((String)pNo[1330/*P_NAME*/], (String)pNo[36969/*P_DISPLAY_NAME*/]);
                 
                    // Each detected MO entry supplies the P_PROP_ID used to find the series and
                    // the P_PROP_NAME that ends the row name.
                    foreach (AttrObject pMOObject in (AttrVector)pNo[12343/*P_DETECTED_MO*/])
                    {
                        
                        Int32 iArcKindAttrib;
                        Int32 iPollref = (Int32)pNo[1/*ID*/];
                        Int32 iPropId = (Int32)pMOObject[261/*P_PROP_ID*/];

                        // getArchiveSeries returns the samples for this object and property, and
                        // reports through iArcKindAttrib which attribute of each sample holds the
                        // value.
                        AttrVector pArcs = getArchiveSeries(iPollref, iPropId, out iArcKindAttrib, false);

                        foreach(AttrObject pO in pArcs)
                        {
                            // Samples whose value attribute is missing or is not a value type are
                            // skipped, so they produce no row.
                            if (pO[iArcKindAttrib] != null && pO[iArcKindAttrib].GetType().IsValueType)
                            {
                                Double dVal = (Double)pO[iArcKindAttrib];

                                // The row is created before the range test, and a rejected
                                // sample's row is never added to Rows and is dropped.
                                m_dataRow = m_datatable.NewRow();

                                //eliminare i valori oltre il massimo consentito, si fa un check solo sulle %%, la percentuale non puo essere negativa..
                                Boolean bPercent = false;
                                String strUnits = "";

                                // The unit comes from propIds2Units, filled per object by
                                // setMappedUnitsByPollref above. A property without an entry keeps
                                // an empty unit and is never treated as a percentage.
                                if (propIds2Units.ContainsKey(iPropId))
                                {
                                    strUnits = propIds2Units[iPropId];
                                }

                                if (strUnits == "%")
                                {
                                    bPercent = true;
                                }
                                // Only "%" values are range checked: they must lie between 0 and
                                // maxPercentageValue inclusive. With a limit of 100, 100 is kept
                                // while 100.5 and -1 are dropped. Values in other units pass
                                // regardless of sign or size.
                                if (bPercent == false || (dVal >= 0 && dVal <= maxPercentageValue))
                                {
                                    m_dataRow["P_VALUE"] = dVal;
                                    DateTime aDt = (DateTime)pO[1573/*P_LAST_MSMT_TIME*/];

                                    // The sample's P_LAST_MSMT_TIME is converted with
                                    // currentTimeZone.ToLocalTime before it is stored.
                                    m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(aDt);

                                    // Type 2 names start with the node name: node "R1", object
                                    // label "Port1" and property "Load" give "R1 Port1 Load",
                                    // while type 1 gives "Port1 Load".
                                    if (iInitType == 2)
                                    {
                                        m_dataRow["P_NAME"] = (String)pNo[37120/*P_NODENAME*/] + " " + sOName + " " + (String)pMOObject[37222/*P_PROP_NAME*/];
                                    }
                                    else
                                    {
                                        m_dataRow["P_NAME"] = sOName + " " + (String)pMOObject[37222/*P_PROP_NAME*/];
                                    }
                                    // P_ID joins object ID and property id with an underscore, so
                                    // object 42 and property 7 give "42_7". This keeps rows of
                                    // different properties on the same object apart.
                                    m_dataRow["P_ID"] = Convert.ToString(pNo[1/*ID*/]) + "_" + Convert.ToString(pMOObject[261/*P_PROP_ID*/]);
                                    m_dataRow["P_NODE_ID"] = (Int32)pNo[1536/*P_TARGET_NODE_REF*/];
                                    m_dataRow["P_HIDE"] = bHide;
                                    m_datatable.Rows.Add(m_dataRow);
                                }
                            }
                        }
                    }
                }
            }

            // DataTableCollection.Add throws DuplicateNameException if m_dataset already holds a
            // table with this name, so a builder can run only once per dataset.
            m_dataset.Tables.Add(m_datatable);

            // m_ie now enumerates this table's rows and replaces any enumerator set by an earlier
            // builder.
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Produces HT_PERFSINGLESUM rows, one per interface object. Each row holds rounded max,
        /// min and average for three properties (IC_IN, IF_ERROR_IN, IC_INOCTETS), plus a sum for
        /// the octets only. Unlike the property builders it sets no enabled-state condition.
        /// </summary>
        void GetPerformanceDataSetSum(Int32 iInitType)
        {
            Boolean bHideP = false;
            Boolean bHideC = false;
            String sGroups = "";
            getRunParameter("IDLIST", out sGroups, pParamList);
            if (sGroups == "" || sGroups == "All")
            {
                sGroups = getAllHistGroupID();
            }
            String[] aGrp = sGroups.Split(',');

            m_datatable = new DataTable("HT_PERFSINGLESUM");
            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_NODE_NAME", typeof(string));
            m_datatable.Columns.Add("P_NODE_ID", typeof(Int32));
            m_datatable.Columns.Add("P_EFF_INTERVAL", typeof(Int32));
            m_datatable.Columns.Add("P_UTIL_MAX", typeof(Double));
            m_datatable.Columns.Add("P_UTIL_MIN", typeof(Double));
            m_datatable.Columns.Add("P_UTIL_AVG", typeof(Double));
            m_datatable.Columns.Add("P_ERROR_MAX", typeof(Double));
            m_datatable.Columns.Add("P_ERROR_MIN", typeof(Double));
            m_datatable.Columns.Add("P_ERROR_AVG", typeof(Double));
            m_datatable.Columns.Add("P_OCTETS_MAX", typeof(Double));
            m_datatable.Columns.Add("P_OCTETS_MIN", typeof(Double));
            m_datatable.Columns.Add("P_OCTETS_AVG", typeof(Double));
            m_datatable.Columns.Add("P_OCTETS_SUM", typeof(Double));
            m_datatable.Columns.Add("P_HIDE_PERF", typeof(bool));
            m_datatable.Columns.Add("P_HIDE_CAP", typeof(bool));

            // Performance and capacity parts have separate content switches, which gives two hide
            // columns on the same row.
            if (ReportContent("PERF_SUM", pParamList) == false)
            {
                bHideP = true;
            }
            if (ReportContent("CAP_SUM", pParamList) == false)
            {
                bHideC = true;
            }
            Int32 iGrp;
            AttrVector pResult = new AttrVector();
            AttrGetFilter pGetFilter = new AttrGetFilter();
            // These filters are created outside the group loop, so the same objects are configured
            // again for each group id, whereas GetPropertyDataSet makes new ones per group.
            AttrCndFilter pCndFilter = new AttrCndFilter();

            NMDB.SharedBuffer sharedBuffer = SharedBufferFactory.connect(srv,"SharedBufferServerPoll");//lettura dati poller

            for (iGrp = 0; iGrp <= aGrp.GetUpperBound(0); iGrp++)
            {
                pGetFilter.Props(1, 37120/*P_NODENAME*/, 1330/*P_NAME*/, 36970/*P_EFFECTIVE_POLLING_INTERVAL*/, 1536/*P_TARGET_NODE_REF*/, 36969/*P_DISPLAY_NAME*/);
                if (iInitType == 1)
                {

                    pCndFilter[1536/*P_TARGET_NODE_REF*/].eq(Convert.ToInt32(aGrp[iGrp]));
                    pCndFilter[262/*P_OBJECT_TYPE_TAG*/].eq(5/*IFACE_OBJ*/);

                }
                else if (iInitType == 2)
                {
                    pCndFilter[37204/*P_GROUPLIDS*/].contains(Convert.ToInt32(aGrp[iGrp]));
                    pCndFilter[262/*P_OBJECT_TYPE_TAG*/].eq(5/*IFACE_OBJ*/);
                }
                pResult = sharedBuffer.get_objects(0, pGetFilter, pCndFilter);
                foreach (AttrObject pO in pResult)
                {
                    m_dataRow = m_datatable.NewRow();

                    String sOName = "";
                    sOName = getMOsP_NAME((String)pO[1330/*P_NAME*/], (String)pO[36969/*P_DISPLAY_NAME*/]);

                    // Type 2 names put the node name first, separated by a comma, as in
                    // "R1,Port1", and type 1 uses the object label alone. P_NODE_NAME is filled in
                    // both cases.
                    if (iInitType == 2)
                    {
                        m_dataRow["P_NAME"] = (String)pO[37120/*P_NODENAME*/] + "," + sOName;
                    }
                    else
                    {
                        m_dataRow["P_NAME"] = sOName;
                    }

                    m_dataRow["P_NODE_NAME"] = (String)pO[37120/*P_NODENAME*/];

                    m_dataRow["P_NODE_ID"] = (Int32)pO[1536/*P_TARGET_NODE_REF*/];
                    m_dataRow["P_EFF_INTERVAL"] = pO[36970/*P_EFFECTIVE_POLLING_INTERVAL*/];
                    Double dAvg = 0.0;
                    Double dMin = 0.0;
                    Double dMax = 0.0;
                    Double dSum = 0.0;
                    // getAggregatedValuesFromSeries is called once per property on the object ID.
                    // Each result is rounded to two decimals, so an average of 12.3456 is stored
                    // as 12.35.
                    getAggregatedValuesFromSeries((Int32)pO[1/*ID*/], 13312/*IC_IN*/, out dAvg, out dMin, out dMax, out dSum);
                    m_dataRow["P_UTIL_MAX"] = Math.Round(dMax, 2);
                    m_dataRow["P_UTIL_MIN"] = Math.Round(dMin, 2);
                    m_dataRow["P_UTIL_AVG"] = Math.Round(dAvg, 2);
                    dSum = dMax = dMin = dAvg = 0.0;
                    getAggregatedValuesFromSeries((Int32)pO[1/*ID*/], 13392/*IF_ERROR_IN*/, out dAvg, out dMin, out dMax, out dSum);
                    m_dataRow["P_ERROR_MAX"] = Math.Round(dMax, 2);
                    m_dataRow["P_ERROR_MIN"] = Math.Round(dMin, 2);
                    m_dataRow["P_ERROR_AVG"] = Math.Round(dAvg, 2);
                    dSum = dMax = dMin = dAvg = 0.0;
                    getAggregatedValuesFromSeries((Int32)pO[1/*ID*/], 13315/*IC_INOCTETS*/, out dAvg, out dMin, out dMax, out dSum);
                    m_dataRow["P_OCTETS_MAX"] = Math.Round(dMax, 2);
                    m_dataRow["P_OCTETS_MIN"] = Math.Round(dMin, 2);
                    // Only the octet series fills a sum column; the sums returned by the other two
                    // calls are not stored.
                    m_dataRow["P_OCTETS_SUM"] = Math.Round(dSum, 2);
                    m_dataRow["P_OCTETS_AVG"] = Math.Round(dAvg, 2);
                    m_dataRow["P_HIDE_PERF"] = bHideP;
                    m_dataRow["P_HIDE_CAP"] = bHideC;
                    m_datatable.Rows.Add(m_dataRow);
                }
            }
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Produces HT_RESPSINGLESUM rows, one per object that matches the node or group id and has
        /// P_ACTIVE true. The name always carries the node name and a comma, whatever iInitType is,
        /// and the aggregates are taken on a single property per object.
        /// </summary>
        void GetResponseDataSetSum(Int32 iInitType)
        {
            Boolean bHide = false;
            String sGroups = "";
            getRunParameter("IDLIST", out sGroups, pParamList);
            if (sGroups == "" || sGroups == "All")
            {
                sGroups = getAllHistGroupID();
            }
            String[] aGrp = sGroups.Split(',');

            m_datatable = new DataTable("HT_RESPSINGLESUM");
            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_NODE_NAME", typeof(string));
            m_datatable.Columns.Add("P_NODE_ID", typeof(Int32));
            m_datatable.Columns.Add("P_EFF_INTERVAL", typeof(Int32));
            m_datatable.Columns.Add("P_RESPONSE_MAX", typeof(Double));
            m_datatable.Columns.Add("P_RESPONSE_MIN", typeof(Double));
            m_datatable.Columns.Add("P_RESPONSE_AVG", typeof(Double));
            m_datatable.Columns.Add("P_HIDE", typeof(bool));

            if (ReportContent("RESP_SUM", pParamList) == false)
            {
                bHide = true;
            }

            Int32 iGrp;
            AttrVector pResult = new AttrVector();
            AttrGetFilter pGetFilter = new AttrGetFilter();
            AttrCndFilter pCndFilter = new AttrCndFilter();

            NMDB.SharedBuffer sharedBuffer = SharedBufferFactory.connect(srv,"SharedBufferServerPoll");//lettura dati poller

            for (iGrp = 0; iGrp <= aGrp.GetUpperBound(0); iGrp++)
            {
                pGetFilter.Props(1, 37120/*P_NODENAME*/, 1330/*P_NAME*/, 36970/*P_EFFECTIVE_POLLING_INTERVAL*/, 1536/*P_TARGET_NODE_REF*/, 36969/*P_DISPLAY_NAME*/);

                // P_ACTIVE true is the only other condition and no object type is required, so any
                // active object of the node or group is included.
                if (iInitType == 1)
                {
                    pCndFilter[1536/*P_TARGET_NODE_REF*/].eq(Convert.ToInt32(aGrp[iGrp]));
                    pCndFilter[1597/*P_ACTIVE*/].eq(true);//active rule
                }
                else if (iInitType == 2)
                {
                    pCndFilter[37204/*P_GROUPLIDS*/].contains(Convert.ToInt32(aGrp[iGrp]));
                    pCndFilter[1597/*P_ACTIVE*/].eq(true);//active rule
                }
                pResult = sharedBuffer.get_objects(0, pGetFilter, pCndFilter);
                foreach (AttrObject pO in pResult)
                {
                    m_dataRow = m_datatable.NewRow();

                    m_dataRow["P_NAME"] = (String)pO[37120/*P_NODENAME*/] + "," + getMOsP_NAME((String)pO[1330/*P_NAME*/], (String)pO[36969/*P_DISPLAY_NAME*/]);
                    m_dataRow["P_NODE_NAME"] = (String)pO[37120/*P_NODENAME*/];

                    m_dataRow["P_NODE_ID"] = (Int32)pO[1536/*P_TARGET_NODE_REF*/];
                    m_dataRow["P_EFF_INTERVAL"] = pO[36970/*P_EFFECTIVE_POLLING_INTERVAL*/];
                    Double dAvg = 0.0;
                    Double dMin = 0.0;
                    Double dMax = 0.0;
                    Double dSum = 0.0;
                    getAggregatedValuesFromSeries((Int32)pO[1/*ID*/], 1597, out dAvg, out dMin, out dMax, out dSum);
                    m_dataRow["P_RESPONSE_MAX"] = Math.Round(dMax, 2);
                    m_dataRow["P_RESPONSE_AVG"] = Math.Round(dAvg, 2);
                    m_dataRow["P_RESPONSE_MIN"] = Math.Round(dMin, 2);
                    m_dataRow["P_HIDE"] = bHide;
                    m_datatable.Rows.Add(m_dataRow);
                }
            }
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Produces HT_SEQSUM rows, one per sequence found for each enabled RPING object. Nodes
        /// come from the shared buffer. For each node a second query through srv.get fetches its
        /// SEQ objects joined to MO entries, and each sequence's P_PROP_ID selects the series
        /// passed to getAggregatedValuesFromSeries.
        /// </summary>
        void GetSequenceDataSetSum(Int32 iInitType)
        {
            Boolean bHide = false;


            String sGroups = "";
            getRunParameter("IDLIST", out sGroups, pParamList);
            if (sGroups == "" || sGroups == "All")
            {
                sGroups = getAllHistGroupID();
            }
            String[] aGrp = sGroups.Split(',');

            DataColumn MyDataColumn;

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            m_datatable = new DataTable("HT_SEQSUM");

            MyDataColumn = new DataColumn("P_NAME", typeof(string));
            // Add the Column to the DataColumnCollection.
            m_datatable.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn("P_NODE_NAME", typeof(string));
            m_datatable.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn("P_NODE_ID", typeof(Int32));
            m_datatable.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn("P_EFF_INTERVAL", typeof(Int32));
            m_datatable.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn("P_SEQUENCE_MAX", typeof(Double));
            m_datatable.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn("P_SEQUENCE_MIN", typeof(Double));
            m_datatable.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn("P_SEQUENCE_AVG", typeof(Double));
            m_datatable.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn("P_HIDE", typeof(bool));
            m_datatable.Columns.Add(MyDataColumn);

            if (ReportContent("SEQSUM", pParamList) == false)
            {
                bHide = true;
            }

            NMDB.SharedBuffer sharedBuffer = SharedBufferFactory.connect(srv,"SharedBufferServerPoll");//lettura dati poller

            for (Int32 iGrp = 0; iGrp <= aGrp.GetUpperBound(0); iGrp++)
            {
                AttrGetFilter pGetFilter = new AttrGetFilter();
                AttrCndFilter pCndFilter = new AttrCndFilter();
                // The MO filters are used only in the per-node join; they are created per group
                // and cleared per node.
                AttrGetFilter pGetFilterMOInfo = new AttrGetFilter();
                AttrCndFilter pCndFilterMOInfo = new AttrCndFilter();

                pGetFilter.Props(1, 37120/*P_NODENAME*/, 1330/*P_NAME*/, 1536/*P_TARGET_NODE_REF*/, 36970/*P_EFFECTIVE_POLLING_INTERVAL*/, 36969/*P_DISPLAY_NAME*/);
                if (iInitType == 1)
                {
                    pCndFilter[1536/*P_TARGET_NODE_REF*/].eq(Convert.ToInt32(aGrp[iGrp]));
                    pCndFilter[262/*P_OBJECT_TYPE_TAG*/].eq(6/*RPING_OBJ*/);
                    pCndFilter[8564/*P_ENABLED*/].eq(2/*EVA_ENABLED*/);
                }
                else if (iInitType == 2)
                {
                    pCndFilter[37204/*P_GROUPLIDS*/].contains(Convert.ToInt32(aGrp[iGrp]));
                    pCndFilter[262/*P_OBJECT_TYPE_TAG*/].eq(6/*RPING_OBJ*/);
                    pCndFilter[8564/*P_ENABLED*/].eq(2/*EVA_ENABLED*/);
                }
                AttrVector pNodeVector = sharedBuffer.get_objects(0, pGetFilter, pCndFilter);//siccome a noi serve solo l'ultimo
                //campione quello caricato dal poller e' sufficiente
                foreach (AttrObject pNo in pNodeVector)
                {
                    //rset per il Get, reset filtri di ricerca
                    pGetFilter.clear();
                    // Together with the clear above, this wipes the node query's conditions and
                    // the previous node's settings, so each per-node query starts from empty
                    // filters. Without it the RPING and enabled conditions would still be set on
                    // the filters used for SEQ objects.
                    pCndFilter.clear();
                    pGetFilterMOInfo.clear();
                    pCndFilterMOInfo.clear();
                    pGetFilter.ObjectType = 12536/*SEQ*/;
                    pGetFilterMOInfo.ObjectType = 64/*MO*/;
                    // Sequences are picked by P_INV_SEQUENCE_REF equal to the node object's ID.
                    pCndFilter[1621/*P_INV_SEQUENCE_REF*/].eq((Int32)pNo[1/*ID*/]);
                    pCndFilterMOInfo[261/*P_PROP_ID*/].neq(1573);
                    // The join links MO objects whose P_PROP_ID matches the sequence's P_PROP_ID,
                    // restricted by pCndFilterMOInfo. The rows below read only the sequence's own
                    // P_NAME and P_PROP_ID.
                    pGetFilter.join(1041/*RELATED*/, 261/*P_PROP_ID*/, pGetFilterMOInfo, 261/*P_PROP_ID*/, pCndFilterMOInfo, true);

                    // Unlike the node query, this one goes to srv rather than the shared buffer.
                    AttrVector pMOVector = srv.get(pGetFilter, pCndFilter);

                    String sOName = "";
                    sOName = getMOsP_NAME((String)pNo[1330/*P_NAME*/], (String)pNo[36969/*P_DISPLAY_NAME*/]);
                    foreach (AttrObject pMo in pMOVector)
                    {
                        m_dataRow = m_datatable.NewRow();
                        if (iInitType == 2)
                        {
                            // Type 2 names are node name, object label and sequence name separated
                            // by spaces, and type 1 drops the node name.
                            m_dataRow["P_NAME"] = (String)pNo[37120/*P_NODENAME*/] + " " + sOName + " " + (String)pMo[1330/*P_NAME*/];
                        }
                        else
                        {
                            m_dataRow["P_NAME"] = sOName + " " + (String)pMo[1330/*P_NAME*/];
                        }
                        
                        m_dataRow["P_NODE_NAME"] = (String)pNo[37120/*P_NODENAME*/];
                        m_dataRow["P_NODE_ID"] = (Int32)pNo[1536/*P_TARGET_NODE_REF*/];
                        m_dataRow["P_EFF_INTERVAL"] = pNo[36970/*P_EFFECTIVE_POLLING_INTERVAL*/];
                        Double dAvg = 0.0;
                        Double dMin = 0.0;
                        Double dMax = 0.0;
                        Double dSum = 0.0;
                        // The series is addressed by the node object's ID and the sequence's
                        // P_PROP_ID, so each sequence of the same node gets its own aggregates.
                        getAggregatedValuesFromSeries((Int32)pNo[1/*ID*/], (Int32)pMo[261/*P_PROP_ID*/], out dAvg, out dMin, out dMax, out dSum);
                        m_dataRow["P_SEQUENCE_MAX"] = Math.Round(dMax, 2);
                        m_dataRow["P_SEQUENCE_AVG"] =Math.Round(dAvg, 2);
                        m_dataRow["P_SEQUENCE_MIN"] = Math.Round(dMin,2);
                        m_dataRow["P_HIDE"] = bHide;
                        m_datatable.Rows.Add(m_dataRow);
                    }
                }
            }

            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Produces HT_PROPSUM rows, one per detected MO property on enabled SNMP objects, with
        /// rounded average, min and max from getAggregatedValuesFromSeries and the node's polling
        /// interval. Unlike GetPropertyDataSet it makes no unit or percentage check and reads no
        /// individual samples.
        /// </summary>
        void GetPropertyDataSetSum(Int32 iInitType)
        {
            Boolean bHide = false;
            String sGroups = "";
            getRunParameter("IDLIST", out sGroups, pParamList);
            if (sGroups == "" || sGroups == "All")
            {
                sGroups = getAllHistGroupID();
            }
            String[] aGrp = sGroups.Split(',');

            m_datatable = new DataTable("HT_PROPSUM");
            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_NODE_NAME", typeof(string));
            m_datatable.Columns.Add("P_NODE_ID", typeof(Int32));
            m_datatable.Columns.Add("P_EFF_INTERVAL", typeof(Int32));
            m_datatable.Columns.Add("P_PROP_MAX", typeof(Double));
            m_datatable.Columns.Add("P_PROP_MIN", typeof(Double));
            m_datatable.Columns.Add("P_PROP_AVG", typeof(Double));
            m_datatable.Columns.Add("P_HIDE", typeof(bool));

            if (ReportContent("PROPSUM", pParamList) == false)
            {
                bHide = true;
            }

            NMDB.SharedBuffer sharedBuffer = SharedBufferFactory.connect(srv,"SharedBufferServerPoll");//lettura dati poller

            for (Int32 iGrp = 0; iGrp <= aGrp.GetUpperBound(0); iGrp++)
            {
                AttrGetFilter pGetFilter = new AttrGetFilter();
                AttrCndFilter pCndFilter = new AttrCndFilter();

                pGetFilter.Props(1, 37120/*P_NODENAME*/, 1330/*P_NAME*/, 1536/*P_TARGET_NODE_REF*/, 36970/*P_EFFECTIVE_POLLING_INTERVAL*/, 36969/*P_DISPLAY_NAME*/, 12343/*P_DETECTED_MO*/);
                if (iInitType == 1)
                {
                    pCndFilter[1536/*P_TARGET_NODE_REF*/].eq(Convert.ToInt32(aGrp[iGrp]));
                    pCndFilter[262/*P_OBJECT_TYPE_TAG*/].eq(7/*SNMP_OBJ*/);
                    pCndFilter[8564/*P_ENABLED*/].eq(2/*EVA_ENABLED*/);
                }
                else if (iInitType == 2)
                {
                    pCndFilter[37204/*P_GROUPLIDS*/].contains(Convert.ToInt32(aGrp[iGrp]));
                    pCndFilter[262/*P_OBJECT_TYPE_TAG*/].eq(7/*SNMP_OBJ*/);
                    pCndFilter[8564/*P_ENABLED*/].eq(2/*EVA_ENABLED*/);
                }
                AttrVector pNodeVector = sharedBuffer.get_objects(0, pGetFilter, pCndFilter);
                foreach (AttrObject pNo in pNodeVector)
                {
                    String sOName = "";
                    sOName = getMOsP_NAME((String)pNo[1330/*P_NAME*/], (String)pNo[36969/*P_DISPLAY_NAME*/]);
                    // Each detected MO gives one row. Its property id selects the series, and its
                    // P_PROP_NAME ends the row name.
                    foreach (AttrObject pMOObject in (AttrVector)pNo[12343/*P_DETECTED_MO*/])
                    {
                        m_dataRow = m_datatable.NewRow();

                        if (iInitType == 2)
                        {
                            m_dataRow["P_NAME"] = (String)pNo[37120/*P_NODENAME*/] + " " + sOName + " " + (String)pMOObject[37222/*P_PROP_NAME*/];
                        }
                        else
                        {
                            m_dataRow["P_NAME"] = sOName + " " + (String)pMOObject[37222/*P_PROP_NAME*/];
                        }

                        m_dataRow["P_NODE_NAME"] = (String) pNo[37120/*P_NODENAME*/];
                        m_dataRow["P_NODE_ID"] = (Int32)pNo[1536/*P_TARGET_NODE_REF*/];
                        m_dataRow["P_EFF_INTERVAL"] = pNo[36970/*P_EFFECTIVE_POLLING_INTERVAL*/];
                        Double dAvg = 0.0;
                        Double dMin = 0.0;
                        Double dMax = 0.0;
                        Double dSum = 0.0;
                        // Values are rounded to two decimals, so a minimum of 0.004 is stored as
                        // 0.
                        getAggregatedValuesFromSeries((Int32)pNo[1/*ID*/], (Int32)pMOObject[261/*P_PROP_ID*/], out dAvg, out dMin, out dMax, out dSum);
                        m_dataRow["P_PROP_AVG"] = Math.Round(dAvg, 2);
                        m_dataRow["P_PROP_MIN"] = Math.Round(dMin,2);
                        m_dataRow["P_PROP_MAX"] = Math.Round(dMax,2);
                        m_dataRow["P_HIDE"] = bHide;
                        m_datatable.Rows.Add(m_dataRow);
                    }
                }
            }
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Builds HT_GROUPLIST. For "All" or an empty IDLIST it returns one synthetic row named
        /// "All" instead of querying the groups.
        /// </summary>
        void GetGroupList()
        {
            String sGroups = "";
            getRunParameter("IDLIST", out sGroups, pParamList);
            if (sGroups == "" || sGroups == "All")
            {
                // Create new DataColumn, set DataType, ColumnName and add to DataTable.
                m_datatable = new DataTable("HT_GROUPLIST");

                m_datatable.Columns.Add("P_NAME", typeof(string));
                m_datatable.Columns.Add("P_DESCR", typeof(string));

                m_dataRow = m_datatable.NewRow();
                m_dataRow["P_NAME"] = "All";
                m_dataRow["P_DESCR"] = "All";
                  m_datatable.Rows.Add(m_dataRow);

                m_dataset.Tables.Add(m_datatable);
                m_ie = m_datatable.Rows.GetEnumerator();
                // The early return skips the server query, with the table and enumerator already
                // set.
                return;
            }
            // Each listed id must be an integer, and Convert.ToInt32 throws FormatException
            // otherwise, for example on the empty entry in "3,,4".
            String[] aGrp = sGroups.Split(',');

            NMDB.AttrVector pGroupVector = new NMDB.AttrVector();
            Int32 iGrp;

            for (iGrp = 0; iGrp <= aGrp.GetUpperBound(0); iGrp++)
            {
                pGroupVector.push_back(Convert.ToInt32(aGrp[iGrp]));
            }
            NMDB.AttrGetFilter pGetFilter = new NMDB.AttrGetFilter();
            NMDB.AttrCndFilter pCndFilter = new NMDB.AttrCndFilter();
            pGetFilter.ObjectType = 8224/*GROUP*/;
            pGetFilter.Props(16/*NAME*/, 17/*ATTRIB_INFO*/);
            // The whole id vector goes into one eq condition, so a single srv.get call serves all
            // listed groups; ids that match no GROUP object produce no row.
            pCndFilter[1/*ID*/].eq(pGroupVector);
            NMDB.AttrVector pNodeVector = srv.get(pGetFilter, pCndFilter);

            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            m_datatable = new DataTable("HT_GROUPLIST");

            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_DESCR", typeof(string));

            // Rows follow the order srv.get returns and hold each group's NAME and ATTRIB_INFO.
            foreach (NMDB.AttrObject pO in pNodeVector)
            {
                m_dataRow = m_datatable.NewRow();
                m_dataRow["P_NAME"] = (String)pO[16/*NAME*/];
                m_dataRow["P_DESCR"] = (String)pO[17/*ATTRIB_INFO*/];
                m_datatable.Rows.Add(m_dataRow);
            }

            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }


        /// <summary>
        /// Builds NF_ROUTERSTAT from NFR records joined to their DEVICE. With bSummary true it asks
        /// the server for sums of bytes, packets and flow counts and emits them without timestamps.
        /// Otherwise it reads single records sorted by P_NETFLOWREF and time, passes them through
        /// CompressRouterResult and fills P_TIMESTAMP and P_TIME. P_COMPRESS carries whether
        /// compression happened and holds the same value on every row.
        /// </summary>
        void NF_ROUTERSTAT(Boolean bSummary)
        {
            String sGroups = "";
            getRunParameter("IDLIST", out sGroups, pParamList);

            AttrGetFilter pGetFilter = new AttrGetFilter();
            NMDB.AttrCndFilter pCndFilter = new NMDB.AttrCndFilter();

            AttrGetFilter pChildGetFilter = new AttrGetFilter();
            NMDB.AttrCndFilter pChildCndFilter = new NMDB.AttrCndFilter();

            pGetFilter.ObjectType = 17724/*NFR*/;

            // The time range condition is added only when bNoTimeCnd is false; otherwise records
            // of any time are read.
            if (bNoTimeCnd == false)
            {
                pCndFilter[1573/*P_LAST_MSMT_TIME*/].range(StartTimeUtc, EndTimeUtc);// end
            }
            if (bSummary == true)
            {
                // In summary mode P_NETFLOWREF gets N_AGGREGATION_ONLY cast to AGGR, and the three
                // counters get AGGR.SUM.
                pGetFilter[17798/*P_NETFLOWREF*/] = (AGGR)N_AGGREGATION_ONLY;
                pGetFilter[13315/*P_BYTES_IN*/] = AGGR.SUM;
                pGetFilter[13318/*P_PACKETS_IN*/] = AGGR.SUM;
                pGetFilter[17810/*P_FLOW_COUNT*/] = AGGR.SUM;
            }
            // Sorting by P_NETFLOWREF first and time second keeps each router's records together
            // and in time order. CompressRouterResult also receives the records keyed on
            // P_NETFLOWREF.
            pGetFilter.add_to_sortlist(17798/*P_NETFLOWREF*/, SORT.ASC);
            pGetFilter.add_to_sortlist(1573/*P_LAST_MSMT_TIME*/, SORT.ASC);

            pChildGetFilter.ObjectType = 17723/*DEVICE*/;
            // Only the exact string "All" removes the device condition. Unlike the history
            // builders, an empty IDLIST is passed to GetNodeIdFromGroupList.
            if (sGroups != "All")
            {
                pChildCndFilter[17791/*P_DEVICE_ID*/].eq(GetNodeIdFromGroupList(sGroups));
            }

            // The join attaches, under RELATED, the DEVICE whose ID equals the record's
            // P_NETFLOWREF, and the device condition above limits which devices match.
            pGetFilter.join(1041/*RELATED*/, 17798/*P_NETFLOWREF*/, pChildGetFilter, 1/*ID*/, pChildCndFilter, true);
            AttrVector result = srv.get(pGetFilter, pCndFilter);
            AttrVector compResult;
            Boolean bCompress = false;
            // Summary results are used as they come, and bCompress stays false.
            if (bSummary == true)
            {
                compResult = result;
            }
            else
            {
                compResult = CompressRouterResult(result, 17798/*P_NETFLOWREF*/, out bCompress);
            }
            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            DataColumn myDataColumn;
            m_datatable = new DataTable("NF_ROUTERSTAT");

            myDataColumn = new DataColumn("P_NAME", typeof(string));
            // Add the Column to the DataColumnCollection.
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_NETFLOWREF", typeof(Int32));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_TIME", typeof(Int32));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_OCTETS", typeof(long));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_FRAMES", typeof(long));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_FLOWCOUNT", typeof(long));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_COMPRESS", typeof(bool));
            m_datatable.Columns.Add(myDataColumn);

            long lTempL = 0;
            foreach (AttrObject pO in compResult)
            {
                m_dataRow = m_datatable.NewRow();
                // Only the first related DEVICE is read, for its P_DEVICE_NAME.
                AttrVector pCh = (AttrVector)pO[1041/*RELATED*/];
                AttrObject pD = (AttrObject)pCh[0];
            
                m_dataRow["P_NAME"] = (String)pD[17790/*P_DEVICE_NAME*/];

                // Summary rows leave P_TIMESTAMP and P_TIME unset, so those cells hold DBNull.
                if (bSummary == false)
                {
                    DateTime utcTime = (DateTime)pO[1573/*P_LAST_MSMT_TIME*/];
                    m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(utcTime);
                    m_dataRow["P_TIME"] = (Int32)pO[1550/*P_TIME_IN*/];
                }


                // The counters are unboxed directly to long, which needs them to be boxed long
                // values.
                lTempL = (long)pO[13318/*P_PACKETS_IN*/];
                m_dataRow["P_FRAMES"] = lTempL;

                lTempL = (long)pO[17810/*P_FLOW_COUNT*/];
                m_dataRow["P_FLOWCOUNT"] = lTempL;

                lTempL = (long)pO[13315/*P_BYTES_IN*/];
                m_dataRow["P_OCTETS"] = lTempL;

                m_dataRow["P_NETFLOWREF"] = (Int32)pO[17798/*P_NETFLOWREF*/];
                // bCompress is one flag for the whole result and is copied into every row.
                m_dataRow["P_COMPRESS"] = bCompress;
                m_datatable.Rows.Add(m_dataRow);
            }
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Builds NF_SINGLEROUTERDEV for one device. IDLIST must be a single integer device id, so
        /// "All" or a comma list makes Convert.ToInt32 throw FormatException. The time range is
        /// always applied, records are sorted by time only, and the result always passes through
        /// CompressRouterResult; the columns match NF_ROUTERSTAT.
        /// </summary>
        void NF_SINGLEROUTERDEV()
        {
            String sGroups = "";
            getRunParameter("IDLIST", out sGroups, pParamList);

            Int32 iDeviceId = Convert.ToInt32(sGroups);

            AttrGetFilter pGetFilter = new AttrGetFilter();
            NMDB.AttrCndFilter pCndFilter = new NMDB.AttrCndFilter();

            AttrGetFilter pChildGetFilter = new AttrGetFilter();
            NMDB.AttrCndFilter pChildCndFilter = new NMDB.AttrCndFilter();

            pGetFilter.ObjectType = 17724/*NFR*/;

            pCndFilter[1573/*P_LAST_MSMT_TIME*/].range(StartTimeUtc, EndTimeUtc);// end
            pGetFilter.add_to_sortlist(1573/*P_LAST_MSMT_TIME*/, SORT.ASC);

            pChildGetFilter.ObjectType = 17723/*DEVICE*/;
            // The device condition is P_DEVICE_ID equal to the parsed id, and the join attaches
            // that device under RELATED.
            pChildCndFilter[17791/*P_DEVICE_ID*/].eq(iDeviceId);
            pGetFilter.join(1041/*RELATED*/, 17798/*P_NETFLOWREF*/, pChildGetFilter, 1/*ID*/, pChildCndFilter, true);
            AttrVector result = srv.get(pGetFilter, pCndFilter);
            AttrVector compResult;
            Boolean bCompress = false;
            // Unlike NF_ROUTERSTAT there is no summary path, so P_TIMESTAMP and P_TIME are filled
            // on every row.
            compResult = CompressRouterResult(result, 17798/*P_NETFLOWREF*/, out bCompress);
  
            // Create new DataColumn, set DataType, ColumnName and add to DataTable.
            DataColumn myDataColumn;
            m_datatable = new DataTable("NF_SINGLEROUTERDEV");

            myDataColumn = new DataColumn("P_NAME", typeof(string));
            // Add the Column to the DataColumnCollection.
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_NETFLOWREF", typeof(Int32));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_TIMESTAMP", typeof(DateTime));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_TIME", typeof(Int32));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_OCTETS", typeof(long));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_FRAMES", typeof(long));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_FLOWCOUNT", typeof(long));
            m_datatable.Columns.Add(myDataColumn);

            myDataColumn = new DataColumn("P_COMPRESS", typeof(bool));
            m_datatable.Columns.Add(myDataColumn);

            long lTempL = 0;
            foreach (AttrObject pO in compResult)
            {
                m_dataRow = m_datatable.NewRow();
                AttrVector pCh = (AttrVector)pO[1041/*RELATED*/];
                AttrObject pD = (AttrObject)pCh[0];

                m_dataRow["P_NAME"] = (String)pD[17790/*P_DEVICE_NAME*/];

                // The measurement time is converted with currentTimeZone.ToLocalTime, as in the
                // other tables.
                DateTime utcTime = (DateTime)pO[1573/*P_LAST_MSMT_TIME*/];
                m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(utcTime);
                m_dataRow["P_TIME"] = (Int32)pO[1550/*P_TIME_IN*/];

                lTempL = (long)pO[13318/*P_PACKETS_IN*/];
                m_dataRow["P_FRAMES"] = lTempL;

                lTempL = (long)pO[17810/*P_FLOW_COUNT*/];
                m_dataRow["P_FLOWCOUNT"] = lTempL;

                lTempL = (long)pO[13315/*P_BYTES_IN*/];
                m_dataRow["P_OCTETS"] = lTempL;

                m_dataRow["P_NETFLOWREF"] = (Int32)pO[17798/*P_NETFLOWREF*/];
                m_dataRow["P_COMPRESS"] = bCompress;
                m_datatable.Rows.Add(m_dataRow);
            }
            // The table has its own name, so it can sit beside NF_ROUTERSTAT in m_dataset, and
            // m_ie now points at its rows.
            m_dataset.Tables.Add(m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }
        #endregion

    }
}
