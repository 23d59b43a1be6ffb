/*
 * Computes per-node health scores and writes availability and health rows for the report reader,
 * plus a neighbour list. Ident lists read from the shared poll buffer group each node's health
 * poll items. computeHealthFactor reads archive samples for those items, lowers the values of a
 * time grid (valueAtDate) laid over the report range in N_SERIES steps, and stores per-group
 * figures in the node's nodenamePercentages slots. addHealthDetailNode and addHealthDetailPollItem
 * build that grid, run the computation, then write one row per series state, using grid values for
 * normal intervals. The grid and slot arrays are instance fields, so each node's run overwrites
 * the previous one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Microsoft.ReportingServices.DataProcessing;

using RT.WMCL;

using NMRCBase;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
    {
        /// <summary>
        /// compute the additive value for nodes/pollitems
        /// </summary>
        private void computeHealthFactor(int nodeId, string sName, string sIdentList) {
            // The map records which poll items fed each node's score; it replaces the node's entry
            // of the overview list, which holds every node id.
            if (this.healthPollidlistByNodeid == null) {
                this.healthPollidlistByNodeid = new Dictionary<int, string>();
            }
            // Resetting the entry to empty means a second run for the same node replaces its
            // recorded poll items instead of extending them.
            this.healthPollidlistByNodeid[nodeId] = "";

            // Each comma group reads as "first;id;id...". The first element serves as the query id
            // of every poll id after it, and the group's position l picks the weight and the
            // nodenamePercentages slot. Example: "7;11;12" at position 1 gives poll ids 11 and 12
            // with query id 7, weighted by weightCPU. The slot arrays the callers here create hold
            // six entries, so a seventh group throws IndexOutOfRangeException.
            string[] arr = sIdentList.Split(new char[] { ',' });
            for (int l = 0; l <= arr.GetUpperBound(0); l++) {
                object[] logParam = new object[1];

                // Positions 0 to 3 carry the interface, CPU, memory and response-time weights, and
                // position 4 is zero. Only positions up to 3 reach weights[l] below, because the
                // sample loop stops at once for l above 3.
                double[] weights = new double[5] {
                                        this.weightInterface,
                                        this.weightCPU,
                                        this.weightMemory,
                                        this.weightResponsetime,
                                        0 * this.weightInterface
                                    };
                double weightsSum = 0;
                foreach (double val in weights) {
                    weightsSum += val;
                }
                
                // value sums the aggregated series value of every poll item in the group. For
                // position 3 it also adds the mean sample percentage of each item. It is divided
                // by the group's poll-id count when the group is done.
                double value = 0;

                // One buffer connection per group serves the threshold lookups of all that group's
                // poll items.
                NMDB.SharedBuffer buf = NMDB.SharedBufferFactory.connect(this.srv, "SharedBufferServerPoll");

                string[] spltPollIDs = arr[l].Split(new char[]{';'});
                // k starts at 1 because element 0 is the query id. GetUpperBound(0) equals the
                // poll-id count n, which later divides each deduction and the final value. A group
                // without ';' has n = 0, so this loop does nothing and the final 0 / 0 gives NaN.
                for (int k = 1; k <= spltPollIDs.GetUpperBound(0); k++) {
                    int pollID = Convert.ToInt32(spltPollIDs[k]);
                    int queryId = Convert.ToInt32(spltPollIDs[0]);

                    // Zero ids, such as the ";0" placeholder of an empty group, are left out of
                    // the record. They still run through the sample code below.
                    if (pollID != 0 && queryId != 0) {
                        this.healthPollidlistByNodeid[nodeId] += pollID + ";" + queryId + ",";
                    } 

                    NMDB.AttrVector vector = new NMDB.AttrVector();
                    NMDB.AttrGetFilter filter = new NMDB.AttrGetFilter();
                    NMDB.AttrCndFilter cndFilter = new NMDB.AttrCndFilter();
                    // Only property 1564 is fetched. When the poll item is found, vector is
                    // replaced by the list stored in that property, whose entries the threshold
                    // loops read. Otherwise vector stays the empty query result and no thresholds
                    // are read.
                    filter.Props(1564);
                    cndFilter[RT.WMCL.AttrMap.APAP_IDENT].eq(pollID);
                    vector = buf.get_objects(0, filter, cndFilter);
                    if (vector.Count > 0) {
                        NMDB.AttrObject pollAttrObj = (NMDB.AttrObject)vector[0];
                        vector = (NMDB.AttrVector)pollAttrObj[1564];
                    }

                    double percentageValue = 0;
                    logParam[0] = Convert.ToInt32(spltPollIDs[k]);

                    getAggregatedValuesFromSeries(pollID, queryId, out double aggregatedValue, out double dMin, out double dMax, out double dSum);
                    value += aggregatedValue;
                    IDictionary<NMDB.SEVERITY, double> severityValues = new Dictionary<NMDB.SEVERITY, double>();
                    // compareWeight is the 100% mark for response times. It starts at 1 and rises
                    // to the largest threshold (field 1566) of any definition with value type
                    // 1597. If none exceeds 1, it falls back to maxResponsetime. Example:
                    // thresholds 50 and 200 give 200.
                    double compareWeight = 1;
                    if (l == 3) {
                        foreach (NMDB.AttrObject o in vector) {
                            int v = (int)o[RT.WMCL.AttrMap.APAP_VALTYPE];
                            switch (v) {
                                case 1597:
                                    // custom linear threshold
                                    NMDB.AttrVector linearThreshold = new NMDB.AttrVector();
                                    linearThreshold = (NMDB.AttrVector)o[12341];
                                    for (int i = 0; i < linearThreshold.size(); i++) {
                                        NMDB.AttrObject linearThresObj = (NMDB.AttrObject)linearThreshold[i];
                                        double currentThresholdVal = (double)linearThresObj[1566];
                                        if (currentThresholdVal > compareWeight) {
                                            compareWeight = currentThresholdVal;
                                        }
                                    }
                                    break;
                            }
                        }
                        if (compareWeight == 1) {
                            compareWeight = this.maxResponsetime;
                        }
                    } else {
                        // For the other positions, each standard-state definition maps a severity
                        // (field 1555) to its threshold (field 1566). Dictionary.Add throws
                        // ArgumentException when the same severity appears twice, including across
                        // definitions.
                        foreach (NMDB.AttrObject o in vector) {
                            int v = (int)o[RT.WMCL.AttrMap.APAP_VALTYPE];
                            switch (v) {
                                case RT.WMCL.AttrMap.APVT_STATE:
                                    // standard threshold
                                    NMDB.AttrVector stateVector = new NMDB.AttrVector();
                                    stateVector = (NMDB.AttrVector)o[12341];
                                    for (int i = 0; i < stateVector.size(); i++) {
                                        NMDB.AttrObject stateObj = (NMDB.AttrObject)stateVector[i];
                                        severityValues.Add((NMDB.SEVERITY)stateObj[1555], (double)stateObj[1566]);
                                    }
                                    break;
                            }
                        }

                    }

                    // The grid keys become the bucket list, and the walk below treats them as
                    // ascending. An empty grid makes sortList[0] throw, so valueAtDate must be
                    // filled before this method runs.
                    List<DateTime> sortList = new List<DateTime>(this.valueAtDate.Keys);
                    DateTime gridTime = DateTime.UtcNow;
                    DateTime bucketTime = DateTime.UtcNow;
                    // iCurSampleIdx is the index of the next grid point to test. It only moves
                    // forward, so a sample that comes earlier than the current grid point is
                    // skipped rather than booked.
                    int iCurSampleIdx = 0;

                    // bucketTime and gridTime both start at the first grid point. A sample earlier
                    // than that point is therefore skipped, and the first booked sample that is
                    // not a grid key lands on it.
                    bucketTime = sortList[0];
                    gridTime = bucketTime;

                    // first Sample
                    int sampleIdx = 0;
                    // sampleIdx changes only when a sample is skipped, taking the number of
                    // earlier skips. The read check below compares it with the sample count.
                    int idxReset = 0;
                    int myValueCountSumSeries = 0;
                    int valueColumn = 0;
                    // valueColumn comes back from getArchiveSeries and selects the sample column
                    // read as the measured value.
                    NMDB.AttrVector vecSamples = getArchiveSeries(pollID, queryId, out valueColumn, false);

                    // setSlaValues
                    foreach (NMDB.AttrObject sample in vecSamples) {
                        // Positions above 3 book nothing into the grid. Their aggregated values
                        // still count in value, since that sum was taken before this loop.
                        if (l > 3) {
                            break;
                        }

                        // Trace with grid points g0 to g4: a first sample between g2 and g3 books
                        // to g0 (the gridTime held before the walk) and leaves iCurSampleIdx at 3.
                        // The next sample, between g3 and g4, books to g3. Once the walk has
                        // passed the last grid point, the next sample that is not a grid key ends
                        // the sample loop through the break below.
                        DateTime sampDate = (DateTime)sample[1573];
                        // A sample that lies exactly on a grid point is booked to bucketTime
                        // unchanged. Otherwise bucketTime becomes the last grid point before the
                        // sample, and iCurSampleIdx moves forward to the first grid point at or
                        // after it.
                        if (!this.valueAtDate.ContainsKey(sampDate)) {
                            if (gridTime < sampDate) {
                                bucketTime = gridTime;
                                // This break leaves the foreach over samples, not just the grid
                                // walk, so later samples of this poll item are not read.
                                if (iCurSampleIdx >= sortList.Count) {
                                    break;
                                }
                                do {
                                    gridTime = sortList[iCurSampleIdx];
                                    if (gridTime >= sampDate) {
                                        break;
                                    }
                                }
                                while (++iCurSampleIdx < sortList.Count);
                            } else {
                                // A sample earlier than the current grid point is skipped.
                                sampleIdx = idxReset++;
                                continue;
                            }
                        }


                        double doubleVal = 0;

                        // The value is read from the current sample at column valueColumn, as
                        // returned by getArchiveSeries.
                        if (vecSamples.Count > sampleIdx) {
                            doubleVal = (double)sample[valueColumn];

                            // myValueCountSumSeries counts the samples actually read for this poll
                            // item. It is the divisor of the response-time mean after the loop.
                            myValueCountSumSeries++;

                            if (l != 3) {
                                // Each poll item owns 1/n of the group's weight, where n is the
                                // group's poll-id count. A value below 0 or above
                                // maxPercentageValue deducts that whole share. Example: weight 0.3
                                // and two poll ids give -0.15 on the bucket.
                                if (doubleVal < 0 || doubleVal > this.maxPercentageValue) {
                                    this.valueAtDate[bucketTime] +=
                                        ((weights[l] * -1) / spltPollIDs.GetUpperBound(0));
                                } else {
                                    // With thresholds present, the raw percentage is replaced by
                                    // the sev2Val figure of the severity reached. sev starts at
                                    // SEV_NORMAL and moves to any reached severity that compares
                                    // lower in the enum, ending at the lowest one reached.
                                    if (severityValues.Count > 0) {
                                        var sev = NMDB.SEVERITY.SEV_NORMAL;
                                        foreach (var key in severityValues.Keys) {
                                            if (doubleVal >= severityValues[key] &&
                                                    sev > key) {
                                                        sev = key;
                                            }
                                        }
                                        doubleVal = Convert.ToDouble(this.sev2Val[sev]);
                                    }
                                    // Example: weight 0.2, two poll ids and a value of 50 deduct
                                    // 0.2 * 0.01 * 50 / 2 = 0.05, so a grid point starting at 1
                                    // drops to 0.95. Every sample booked to a bucket deducts, and
                                    // nothing clamps the result, so a busy bucket can fall below
                                    // 0.
                                    this.valueAtDate[bucketTime] +=
                                            (weights[l] * 0.01 * -doubleVal) / spltPollIDs.GetUpperBound(0);
                                }
                            } else {

                                // Response time is scaled against compareWeight: sampVal equals
                                // doubleVal / compareWeight, capped at 1. Example: compareWeight
                                // 200 and a sample of 50 give 1 - 150/200 = 0.25. That deducts
                                // weight * 0.25 / n and adds 25 to percentageValue.
                                double sampVal = 0;
                                if (doubleVal > compareWeight) {
                                    sampVal = 1;
                                } else {
                                    sampVal = 1d - (compareWeight - doubleVal) / compareWeight;
                                }
                                this.valueAtDate[bucketTime] +=
                                    (weights[l] * -sampVal) / spltPollIDs.GetUpperBound(0);

                                percentageValue += sampVal * 100;
                            }
                        }
                    }
                    // The mean of the sample percentages joins value for position 3. When no
                    // sample was read, this is 0.0 / 0, which gives NaN and carries into the slot.
                    if (l == 3) {
                            value += percentageValue / myValueCountSumSeries;
                    }



                }
                //add the values..
                nodenamePercentages[sName][l] = value / spltPollIDs.GetUpperBound(0);
            }
        }

        /// <summary>
        /// Health of a node from 0 to 1 when no poll item computed it: the port, CPU, memory and
        /// response-time slots (percentages, higher is worse) with the weights computeHealthFactor
        /// gives them, plus the node's availability over the report time with weightAvailability.
        /// </summary>
        private double computeHealthFactorNode(int nodeId, double[] slots) {
            double[] weights = new double[4] { this.weightInterface, this.weightCPU, this.weightMemory, this.weightResponsetime };
            NMDB.CSlmAvail PAvail = null;
            // PAvail starts null, so availInit must set it through the ref parameter or the next
            // call throws NullReferenceException. CalcAvail then covers StartTimeUtc to EndTimeUtc
            // for this node before GetPercentage reads it.
            availInit(ref PAvail);
            PAvail.CalcAvail(StartTimeUtc, EndTimeUtc, (int)NMDB.AVOT.AVOT_NODE, nodeId);
            double health = this.weightAvailability * PAvail.GetPercentage((int)NMDB.AVOT.AVOT_NODE, nodeId);
            for (int l = 0; l < weights.Length; l++) {
                // A slot that could not be computed (NaN) counts as no load.
                double load = double.IsNaN(slots[l]) ? 0 : Math.Min(100, Math.Max(0, slots[l]));
                // Each slot is clamped to 0..100 and adds weight * (1 - load/100). Example: weight
                // 0.2 with load 30 adds 0.14, load 150 adds 0, and NaN adds the full 0.2. slots
                // needs at least four entries.
                health += weights[l] * (1 - 0.01 * load);
            }
            return health;
        }

        /// <summary>
        /// Health poll items of each node as "pollId;queryId," entries, the form computeHealthFactor
        /// records and GetPropertyDataSetSingle reads; the port group (13312) only with inclLinkAvail.
        /// </summary>
        private IDictionary<int, string> getHealthpollIdlistByNodeId(bool inclLinkAvail, NMDB.AttrVector nodeIds) {
            // Groups come from getHealthIdentListbyNodeId, one set of buffer queries per node, and
            // each group's first element is taken as its query id. Groups with query id 0 are
            // skipped, and so is 13312 unless inclLinkAvail is set. Example:
            // "7;11;12,1597;0,13312;5" without inclLinkAvail gives "11;7,12;7,". The 1597 group
            // adds nothing because its only id is 0, and the trailing comma is kept.
            IDictionary<int, string> pollIdlistByNodeId = new Dictionary<int, string>();
            foreach (int nodeId in nodeIds) {
                string pollIdList = "";
                foreach (string group in this.getHealthIdentListbyNodeId(nodeId).Split(',')) {
                    string[] ids = group.Split(';');
                    int queryId = Convert.ToInt32(ids[0]);
                    if (queryId == 0 || (queryId == 13312 && !inclLinkAvail)) {
                        continue;
                    }
                    for (int k = 1; k < ids.Length; k++) {
                        if (Convert.ToInt32(ids[k]) != 0) {
                            pollIdList += ids[k] + ";" + queryId + ",";
                        }
                    }
                }
                pollIdlistByNodeId[nodeId] = pollIdList;
            }
            return pollIdlistByNodeId;
        }

        /// <summary>
        /// Builds a comma list for the node in which each entry begins with a poll id followed by
        /// fixed tags. In getHealthIdentListbyNodeId, by contrast, each group begins with a type
        /// value.
        /// </summary>
        private string getPropertyIdentListbyNodeId(int iNodeId) {            
            NMDB.SharedBuffer buf = NMDB.SharedBufferFactory.connect(this.srv, "SharedBufferServerPoll");
            NMDB.AttrVector vector = new NMDB.AttrVector();
            NMDB.AttrGetFilter filter = new NMDB.AttrGetFilter();
            NMDB.AttrCndFilter cndFilter = new NMDB.AttrCndFilter();
            string pollIdList = "";

            // Only the ident property is fetched, since each entry needs nothing else.
            filter.Props(AttrMap.APAP_IDENT);

            string sInterfaceEnabled = "";
            string sMemoryEnabled = "";
            string sProcessorEnabled = "";
            string sPortEnabled = "";

            // Memory, processor and port queries are included when their parameter is missing or
            // equals "1". The interface query needs its parameter present and equal to "1".
            // Example: with none of the four parameters set, the list is memory, processor and
            // host.
            bool intFound = this.getRunParameter("dispInterface", out sInterfaceEnabled,
                                this.pParamList);
            bool memoryFound = this.getRunParameter("dispMemory",
                                        out sMemoryEnabled, this.pParamList);
            bool cpuFound = this.getRunParameter("dispProcessor",
                                        out sProcessorEnabled, this.pParamList);
            bool portFound = this.getRunParameter("dispPort",
                                        out sPortEnabled, this.pParamList);

            List<int> list = new List<int>();
            if (intFound && sInterfaceEnabled == "1") {
                list.Add(RT.WMCL.AttrMap.APQT_INTERFACE);
            }
            if (memoryFound) {
                if (sMemoryEnabled == "1") {
                    list.Add(RT.WMCL.AttrMap.APQT_PROCESSOR_MEM);
                }
            } else {
                list.Add(RT.WMCL.AttrMap.APQT_PROCESSOR_MEM);
            }
            if (cpuFound) {
                if (sProcessorEnabled == "1") {
                    list.Add(RT.WMCL.AttrMap.APQT_PROCESSOR);
                }
            } else {
                list.Add(RT.WMCL.AttrMap.APQT_PROCESSOR);
            }

            if (portFound) {
                if (sPortEnabled == "1") {
                    list.Add(RT.WMCL.AttrMap.APQT_HOST);
                }
            } else {
                list.Add(RT.WMCL.AttrMap.APQT_HOST);
            }

            // The host and classify conditions stay set across the loop, while the 37115 condition
            // is set again for each query type.
            cndFilter[AttrMap.APAP_HOST_ID].eq(iNodeId);
            cndFilter[AttrMap.APAP_CLASSIFY].eq((int)RT.WMCL.AttrMap.APCT_RESPONSE_TIME);

            // get all downdetect items
            foreach (int queryType in list) {
                cndFilter[37115].eq(queryType);
                vector = buf.get_objects(0, filter, cndFilter);
                if(vector.size()>0) {
                    foreach (NMDB.AttrObject localPollObj in vector) {
                        // Each matching poll item adds ",ident;29;420", so the list starts with a
                        // comma that the return strips.
                        pollIdList += "," + ((int)localPollObj[RT.WMCL.AttrMap.APAP_IDENT]) + ";29;420";
                    }
                }
            }

            // The conditions are reset before the ICMP query, which then filters on host id and
            // the ICMP flag alone.
            cndFilter.clear();
            cndFilter[AttrMap.APAP_HOST_ID].eq(iNodeId);
            cndFilter[AttrMap.APAP_NODE_ICMP_ENABLED].eq(true);
            vector = buf.get_objects(0, filter, cndFilter);
            if (vector.size() > 0) {
                foreach (NMDB.AttrObject localPollObj in vector) {
                    pollIdList += "," + ((int)localPollObj[RT.WMCL.AttrMap.APAP_IDENT]) + ";1597";
                }
            }

            cndFilter.clear();
            cndFilter[AttrMap.APAP_HOST_ID].eq(iNodeId);
            // Port-adapter items are matched on property 262, a different key from the 37115 used
            // for the query types above.
            cndFilter[262].eq((int)RT.WMCL.AttrMap.APQT_PORT_ADAP);
            vector = buf.get_objects(0, filter, cndFilter);
            if (vector.size() > 0) {
                foreach (NMDB.AttrObject localPollObj in vector) {
                    pollIdList += "," + ((int)localPollObj[RT.WMCL.AttrMap.APAP_IDENT]) + ";13312";
                }
            }

            // Substring(1) strips the leading comma. A node with no matching items yields "0;0".
            return (pollIdList.Length > 0) ? pollIdList.Substring(1, pollIdList.Length - 1) : "0;0" ;
        }


        private void getNeighbours() {
            try {
                // The node id comes from the @nodeid parameter unless that is DBNull, and a
                // nonempty IDLIST run parameter overrides it. A non-numeric value makes
                // Convert.ToInt32 throw into the catch below.
                int nodeId = 0;
                string nodeIdIncoming;
                DsDataParameter param = m_parameters.GetByName("@nodeid");  // Get the requested parameter
                if (!Convert.IsDBNull(param.Value)) {
                    nodeId = Convert.ToInt32(param.Value);
                }
                this.getRunParameter("IDLIST", out nodeIdIncoming,
                            this.pParamList);
                if (nodeIdIncoming != "") {
                    nodeId = Convert.ToInt32(nodeIdIncoming);
                }
                // create column set
                m_datatable = new DataTable("HT_NEIGHBOURS");
                m_datatable.Columns.Add("P_ID", Type.GetType("System.Int32"));
                m_datatable.Columns.Add("P_NAME", Type.GetType("System.String"));
                m_datatable.Columns.Add("P_TITLE", Type.GetType("System.String"));
                m_datatable.Columns.Add("P_DESCRIPTION", Type.GetType("System.String"));
                m_datatable.Columns.Add("P_CLASS", Type.GetType("System.String"));
                m_datatable.Columns.Add("P_POLLADDRESS", Type.GetType("System.String"));
                m_datatable.Columns.Add("P_MACADDRESS", Type.GetType("System.String"));
                m_datatable.Columns.Add("P_GROUPS", Type.GetType("System.String"));
                m_datatable.Columns.Add("P_DEPARTMENT", Type.GetType("System.String"));
                m_datatable.Columns.Add("P_LOCATION", Type.GetType("System.String"));
                m_datatable.Columns.Add("P_FUNCTIONGROUP", Type.GetType("System.String"));
                m_datatable.Columns.Add("P_COSTCENTER", Type.GetType("System.String"));

                RT.WMCL.TreeServer t = new RT.WMCL.TreeServer();
                NMDB.AttrVector vector = new NMDB.AttrVector();
                // GetNeighbourNodes fills vector. Each entry's host id is then loaded as a full
                // Node, one lookup per neighbour.
                t.GetNeighbourNodes(-1, nodeId, vector);
                Node node = new Node();
                foreach (NMDB.AttrObject o in vector) {
                    m_dataRow = m_datatable.NewRow();
                    node = Node.getNode(srv, (int)o[RT.WMCL.AttrMap.APAP_HOST_ID]);
                    m_dataRow["P_ID"] = node.Id;
                    m_dataRow["P_NAME"] = node.Name;
                    m_dataRow["P_TITLE"] = node.Title;
                    m_dataRow["P_DESCRIPTION"] = node.Description;
                    m_dataRow["P_CLASS"] = node.Class;
                    m_dataRow["P_POLLADDRESS"] = node.PollAddress;
                    m_dataRow["P_MACADDRESS"] = node.MacAddress;
                    m_dataRow["P_GROUPS"] = node.Groups;
                    m_dataRow["P_DEPARTMENT"] = node.Department;
                    m_dataRow["P_LOCATION"] = node.Location;
                    m_dataRow["P_FUNCTIONGROUP"] = node.FunctionGroup;
                    m_dataRow["P_COSTCENTER"] = node.CostCenter;
                    m_datatable.Rows.Add(m_dataRow);
                }
                // Adding the table to m_dataset and pointing m_ie at its rows makes the reader
                // return these neighbour rows.
                m_dataset.Tables.Add(m_datatable);
                m_ie = m_datatable.Rows.GetEnumerator();
            } catch(Exception ex) {
                logfile.errorLog(ex.ToString(), LOG_CAT, "getNeighbours()", 0L);
                throw ex;
            }
        }

        private string getHealthIdentListbyNodeId(int iNodeId) {            
            NMDB.SharedBuffer buf = NMDB.SharedBufferFactory.connect(this.srv, "SharedBufferServerPoll");
            NMDB.AttrVector vector = new NMDB.AttrVector();
            NMDB.AttrGetFilter filter = new NMDB.AttrGetFilter();
            NMDB.AttrCndFilter cndFilter = new NMDB.AttrCndFilter();
            string pollIdList = "";
            // Properties 1 and 12343 are fetched, and 12343 holds the value definitions read
            // below.
            filter.Props(1, 12343);

            int[] iDescriptorArray;

            string sInterfaceEnabled = "";

            bool intFound = this.getRunParameter("dispInterface", out sInterfaceEnabled,
                                this.pParamList);

            // The interface type joins the list whenever dispInterface is present, whatever its
            // value. getPropertyIdentListbyNodeId also requires "1".
            if (intFound) {
                iDescriptorArray = new int[4] {
                                                RT.WMCL.AttrMap.APQT_HOST,
                                                RT.WMCL.AttrMap.APQT_PROCESSOR,
                                                RT.WMCL.AttrMap.APQT_PROCESSOR_MEM,
                                                RT.WMCL.AttrMap.APQT_INTERFACE
                                            };
            } else {
                iDescriptorArray = new int[3] { 
                                                RT.WMCL.AttrMap.APQT_HOST,
                                                RT.WMCL.AttrMap.APQT_PROCESSOR,
                                                RT.WMCL.AttrMap.APQT_PROCESSOR_MEM 
                                                };
            }


            cndFilter[AttrMap.APAP_HOST_ID].eq(iNodeId);
            cndFilter[AttrMap.APAP_CLASSIFY].eq((int)RT.WMCL.AttrMap.APCT_RESPONSE_TIME);
            //loop queryid array
            for (int i = 0; i <= iDescriptorArray.GetUpperBound(0); i++) {
                // Each query type adds at most one group: the value type of the first state or
                // state-string definition of the first matching poll item, then ";" and the ident
                // of every matching poll item. A type with no match adds nothing, so later groups
                // move up a position in computeHealthFactor. Example: host found, processor
                // missing and memory found give two groups before the fixed ones.
                cndFilter[37115].eq(iDescriptorArray[i]);
                vector = buf.get_objects(0, filter, cndFilter); 
                string tmpIdList = "";
                if(vector.size() > 0) {
                    NMDB.AttrObject attrObject = (NMDB.AttrObject)vector[0];
                    NMDB.AttrVector vecValueDefs = (NMDB.AttrVector)attrObject[12343];
                    foreach (NMDB.AttrObject o in vecValueDefs) {
                        int ivalType = (int)(o[RT.WMCL.AttrMap.APAP_VALTYPE]);
                        if (ivalType == RT.WMCL.AttrMap.APVT_STATE || ivalType == RT.WMCL.AttrMap.APVT_STATESTR) {
                            tmpIdList = Convert.ToString(o[RT.WMCL.AttrMap.APAP_VALTYPE]);
                        }
                        // The check sits inside the loop, so the first qualifying definition ends
                        // it. tmpIdList is reset for each query type, so a type without a match
                        // cannot reuse the previous type's value.
                        if(tmpIdList != "") {
                            pollIdList = pollIdList + "," + tmpIdList;
                            break;
                        }
                    }
                }
                if (tmpIdList != "" && vector.size() > 0) {
                    foreach (NMDB.AttrObject o in vector) {
                        pollIdList = pollIdList + ";" + (int)(o[RT.WMCL.AttrMap.APAP_IDENT]);
                    }
                }
            }

            // The ICMP and port-adapter groups are always appended, with ";0" when nothing
            // matches. The list therefore has between two and six groups and always starts with a
            // comma for Substring to strip. Example: no matches at all give "1597;0,13312;0".
            cndFilter.clear();
            cndFilter[AttrMap.APAP_HOST_ID].eq(iNodeId);
            cndFilter[AttrMap.APAP_NODE_ICMP_ENABLED].eq(true);
            vector = buf.get_objects(0, filter, cndFilter);
            pollIdList += ",1597";
            if (vector.Count > 0) {
                foreach (NMDB.AttrObject o in vector) {
                    pollIdList = pollIdList + ";" + (int)(o[RT.WMCL.AttrMap.APAP_IDENT]);
                }
            } else {
                pollIdList += ";0";
            }

            cndFilter.clear();
            cndFilter[AttrMap.APAP_HOST_ID].eq(iNodeId);
            cndFilter[262].eq((int)RT.WMCL.AttrMap.APQT_PORT_ADAP);
            vector = buf.get_objects(0, filter, cndFilter);
            pollIdList += ",13312";
            if (vector.Count > 0) {
                foreach (NMDB.AttrObject o in vector) {
                    pollIdList = pollIdList + ";" + (int)(o[RT.WMCL.AttrMap.APAP_IDENT]);
                }
            } else {
                pollIdList += ";0";
            }

            return pollIdList.Substring(1, pollIdList.Length - 1);
        }

        /// <summary>
        /// Returns the last entry not later than tmp, treating sortList as ascending. If the first
        /// entry is already later than tmp, tmp itself is returned. Example: entries 10:00, 10:15
        /// and 10:30 give 10:15 for 10:20 and 09:50 for 09:50. An empty list returns the earlier of
        /// UtcNow and tmp.
        /// </summary>
        private DateTime findNearestBefore(List<DateTime> sortList, DateTime tmp) {
            DateTime latest = sortList.Count > 0? sortList[0]: DateTime.UtcNow;
            foreach (DateTime dt in sortList) {
                if (dt > tmp) {
                    break;
                }
                latest = dt;
            }
            return latest < tmp ? latest : tmp;
        }

        /// <summary>
        /// Returns the first entry at or after tmp, or else tmp. Example: entries 10:00, 10:15 and
        /// 10:30 give 10:30 for 10:20 and 10:40 for 10:40. An empty list returns the later of
        /// UtcNow and tmp.
        /// </summary>
        private DateTime findNextAfter(List<DateTime> sortList, DateTime tmp) {
            DateTime latest = sortList.Count > 0 ? sortList[0] : DateTime.UtcNow;
            foreach (DateTime dt in sortList) {
                if (dt >= tmp) {
                    latest = dt;
                    break;
                }
            }
            return latest >= tmp ? latest : tmp;
        }

        // used for port and poll availability; returns how many poll items of the node have added
        // their average to the health slot so far, the divisor that makes that slot a percentage
        private double addHealthDetailPollItem(NMDB.CSlmAvail PAvail, string sName, string sDescr, string sContact,
                                 string sLocation, double dSAvail, int iNodeId, int iPollId,
                                 string sPollTitle, int iWeight) {
            // fPav is the poll item's overall percentage. vector holds N_SERIES series states, and
            // each becomes one row below.
            double fPav = PAvail.GetPercentage((int)NMDB.AVOT.AVOT_POLLITEM, iPollId);
            NMDB.AttrVector vector = PAvail.GetAllSeriesStates((int)NMDB.AVOT.AVOT_POLLITEM, iPollId, N_SERIES);

            // The health computation runs only while doComputeHealthFactor is set and states
            // exist. The flag is cleared at the end of the block, so later calls skip it and read
            // whatever valueAtDate already holds.
            if (this.doComputeHealthFactor && vector.Count > 0) {
                this.valueAtDate = new Dictionary<DateTime, double>();
                for (int i = 0; i < N_SERIES; i++) {
                    // Grid points are StartTimeUtc + i/N_SERIES of the range. The same formula is
                    // used for the row timestamps below, so ContainsKey matches exact keys.
                    // Changing the divisor in one place breaks the lookup.
                    DateTime dt = 
                        DateTime.FromOADate(
                                StartTimeUtc.ToOADate() +
                                    ((double)i / N_SERIES) *
                                        (EndTimeUtc.ToOADate() - StartTimeUtc.ToOADate()));
                    this.valueAtDate[dt] = 1;
                }
                // A new slot array is created for a name seen for the first time. An existing
                // array keeps its earlier slots.
                double[] newDoubleArr = new double[6];
                if (!nodenamePercentages.ContainsKey(sName)) {
                    nodenamePercentages.Add(sName, newDoubleArr);
                }

                // This pass runs to N_SERIES inclusive. It sets the same points to 1 again and
                // adds the end point StartTimeUtc plus the full range, so the grid holds N_SERIES
                // + 1 keys.
                for (int i = 0; i <= N_SERIES; i++) {
                    DateTime dt =
                        DateTime.FromOADate(
                                StartTimeUtc.ToOADate() +
                                    ((double)i / N_SERIES) *
                                        (EndTimeUtc.ToOADate() - StartTimeUtc.ToOADate()));
                    this.valueAtDate[dt] = 1;
                }
                // computeHealthFactor lowers these grid points and fills the name's slots before
                // the rows below read them. It needs both the grid and the slot array created just
                // above.
                this.computeHealthFactor(iNodeId, sName, this.getHealthIdentListbyNodeId(iNodeId));
                this.doComputeHealthFactor = false;
            }

            double pollItemPercentageSum = 0;
            int countVal = 0;
            int countValAny = 0;
            // States are unboxed to int. Row i gets the timestamp of grid point i, converted to
            // local time for display. A grid value of 1 is used when that key is absent.
            foreach(int iVal in vector){
                m_dataRow = m_datatable.NewRow();
                m_dataRow["P_NAME"] = sName.Trim();
                m_dataRow["P_ID"] = iPollId;
                m_dataRow["P_DESCR"] = sDescr;
                m_dataRow["P_LOCATION"] = sLocation;
                m_dataRow["P_CONTACT"] = sContact;
                m_dataRow["P_NAVAIL"] = FormatStrAvailabilityValue(dSAvail);
                m_dataRow["P_PAVAIL"] = FormatAvailabilityValue(fPav);
                m_dataRow["P_TITLE"] = sPollTitle;
                m_dataRow["P_WEIGHT"] = iWeight;

                // compute the date
                DateTime dt =
                        DateTime.FromOADate(
                                StartTimeUtc.ToOADate() +
                                    ((double)countValAny++ / N_SERIES) *
                                        (EndTimeUtc.ToOADate() - StartTimeUtc.ToOADate()));
                m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(dt);
                double compareConstant = 1;
                if (this.valueAtDate.ContainsKey(dt)) {
                    compareConstant = this.valueAtDate[dt];
                }

                // DOWN counts as 0, UNMANAGED and ALERT as 1, and NORMAL as the grid health. Any
                // other state writes 0 and stays out of the average. Example: normal at 0.8,
                // alert, down and one other state give (0.8 + 1 + 0) / 3 = 0.6.
                switch (iVal) {
                    case (int)NMDB.AVSTATE_POLL.DOWN:
                        m_dataRow["P_VALUE"] = 0;
                        countVal += 1;
                        break;
                    case (int)NMDB.AVSTATE_POLL.UNMANAGED:
                    case (int)NMDB.AVSTATE_POLL.ALERT:
                        m_dataRow["P_VALUE"] = 1d;
                        pollItemPercentageSum += 1;
                        countVal += 1;
                        break;
                    case (int)NMDB.AVSTATE_POLL.NORMAL:
                        m_dataRow["P_VALUE"] = compareConstant;
                        pollItemPercentageSum += compareConstant;
                        countVal += 1;
                        break;
                    default:
                        m_dataRow["P_VALUE"] = 0;
                        break;
                }
                m_datatable.Rows.Add(m_dataRow);
            }
            // nodenamePercentages must already hold sName here, or the lookup throws
            // KeyNotFoundException; the entry is only created above when the flag block runs. A
            // NaN slot is reset to 0 so the sum can grow.
            if (double.IsNaN(nodenamePercentages[sName][4])) {
                nodenamePercentages[sName][4] = 0;
            }
            if (countVal > 0) {
                // Slot 4 is also written by computeHealthFactor for a fifth ident group. When that
                // runs in this call it runs first, so this average is added on top. The count
                // rises only for items with at least one counted state.
                nodenamePercentages[sName][4] += pollItemPercentageSum/countVal;
                healthItemCountByName[sName] = (healthItemCountByName.ContainsKey(sName) ? healthItemCountByName[sName] : 0) + 1;
            }
            return healthItemCountByName.ContainsKey(sName) ? healthItemCountByName[sName] : 0;
        }

        /// <summary>
        /// Per node name, the number of poll items whose average was added into slot 4. It is
        /// stored as a double and returned by addHealthDetailPollItem.
        /// </summary>
        private IDictionary<string, double> healthItemCountByName = new Dictionary<string, double>();

        // used for nodes
        private void addHealthDetailNode(NMDB.CSlmAvail PAvail, string sName, string sDescr, string sContact,
                                 string sLocation, double dSAvail, int iNodeId, int iWeight) {
            // Unlike addHealthDetailPollItem, this method rebuilds the grid and runs
            // computeHealthFactor on every call, with no flag.
            double fPav = PAvail.GetPercentage((int)NMDB.AVOT.AVOT_NODE, iNodeId);
            NMDB.AttrVector vector = PAvail.GetAllSeriesStates((int)NMDB.AVOT.AVOT_NODE, iNodeId, N_SERIES);
            this.valueAtDate = new Dictionary<DateTime, double>();
            double[] newDoubleArr = new double[6];
            if (!nodenamePercentages.ContainsKey(sName)) {
                nodenamePercentages.Add(sName, newDoubleArr);
            }

            // N_SERIES + 1 grid points set to 1 cover the report range from start to end
            // inclusive. With N_SERIES = 4, a one-hour range gives points at 0, 15, 30, 45 and 60
            // minutes.
            for (int i = 0; i <= N_SERIES; i++) {
                DateTime dt =
                    DateTime.FromOADate(
                            StartTimeUtc.ToOADate() +
                                ((double)i / N_SERIES) *
                                    (EndTimeUtc.ToOADate() - StartTimeUtc.ToOADate()));
                this.valueAtDate[dt] = 1;
            }

            this.computeHealthFactor(iNodeId, sName, this.getHealthIdentListbyNodeId(iNodeId));

            double nodeSum = 0;
            int countValid = 0;
            int countValAny = 0;

            foreach(int iVal in vector){
                m_dataRow = m_datatable.NewRow();
                m_dataRow["P_NAME"] = sName.Trim();
                m_dataRow["P_ID"] = iNodeId;
                m_dataRow["P_DESCR"] = sDescr;
                m_dataRow["P_LOCATION"] = sLocation;
                m_dataRow["P_CONTACT"] = sContact;
                m_dataRow["P_NAVAIL"] = FormatStrAvailabilityValue(dSAvail);
                m_dataRow["P_PAVAIL"] = FormatAvailabilityValue(fPav);
                m_dataRow["P_TITLE"] = "Correlation Availability";
                m_dataRow["P_WEIGHT"] = iWeight;

                DateTime dt =
                        DateTime.FromOADate(
                                StartTimeUtc.ToOADate() +
                                    ((double)countValAny++ / N_SERIES) *
                                        (EndTimeUtc.ToOADate() - StartTimeUtc.ToOADate()));
                m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(dt);
                double compareConstant = 1;
                if (this.valueAtDate.ContainsKey(dt)) {
                    compareConstant = this.valueAtDate[dt];
                }

                // Down counts as 0. A state outside the four named cases writes 0 and stays out of
                // the average.
                switch (iVal) {
                    case (int)NMDB.AVSTATE_NODES.NODE_SEVERITY_DOWN:
                        m_dataRow["P_VALUE"] = 0;
                        countValid += 1;
                        break;
                    // Unmanaged and alert are drawn with value 2 and count as full health. Example:
                    // one normal at 0.8 and one alert give (0.8 + 1) / 2 = 0.9.
                    case (int)NMDB.AVSTATE_NODES.NODE_SEVERITY_UNMANAGED:
                    case (int)NMDB.AVSTATE_NODES.NODE_SEVERITY_ALERT:
                        // yellow
                        m_dataRow["P_VALUE"] = 2;
                        nodeSum += 1;
                        countValid += 1;
                        break;
                    case (int)NMDB.AVSTATE_NODES.NODE_SEVERITY_NORMAL:
                        m_dataRow["P_VALUE"] = compareConstant;
                        nodeSum += compareConstant;
                        countValid += 1;
                        break;
                    default:
                        m_dataRow["P_VALUE"] = 0;
                        break;
                }
                m_datatable.Rows.Add(m_dataRow);
            }
            // Slot 4 is overwritten with the node's average, replacing whatever it held, including
            // a value computeHealthFactor wrote for a fifth group. With no counted state, the slot
            // keeps its earlier value.
            if (countValid > 0) {
                nodenamePercentages[sName][4] = nodeSum/countValid;
            }
        }

        private void addDetailEntries(NMDB.CSlmAvail PAvail, string sName, string sDescr, string sContact,
                                 string sLocation, ref double dSAvail, int iObjId, string sTitle,
                                 int iWeight, int iNodeClass, NMDB.AVOT objType = 
                                                            NMDB.AVOT.AVOT_POLLITEM) {
            double fPav;
            double downtimeInSeconds = 0;
            // CalcAvail runs with the given object type before the percentage and interval states
            // are read, so both cover StartTimeUtc to EndTimeUtc.
            PAvail.CalcAvail(this.StartTimeUtc, this.EndTimeUtc, (int)objType, iObjId);
            fPav = PAvail.GetPercentage((int)objType, iObjId);
            NMDB.AttrVector vector = PAvail.GetAvailStates((int)objType, iObjId);

            // Downtime sums the length of every state-0 interval. The OADate difference is in
            // days, so multiplying by 86400 gives seconds. Example: 10:00 to 10:30 is about 0.0208
            // days, or 1800 seconds.
            foreach (NMDB.AttrObject o in vector) {
                if ((int)o[RT.WMCL.AttrMap.CSLM_DTX_STATE] == 0) {
                    DateTime fromTime = (DateTime)o[RT.WMCL.AttrMap.CSLM_DTX_AVAILFROM];
                    DateTime toTime = (DateTime)o[RT.WMCL.AttrMap.CSLM_DTX_AVAILTO];
                    downtimeInSeconds += (((toTime.ToOADate() - fromTime.ToOADate())) * 60 * 60 * 24);
                }
            }

            bool isSeries = false;
            // More than N_SERIES intervals are replaced, in the same vector, by N_SERIES series
            // states. Those objects carry only a state, so their timestamps come from the grid
            // formula below. Downtime was summed beforehand and still reflects the real intervals.
            if (vector.size() > N_SERIES) {
                NMDB.AttrVector seriesStates = PAvail.GetAllSeriesStates((int)objType, iObjId, N_SERIES);
                vector.clear();
                foreach (int i in seriesStates) {
                    NMDB.AttrObject o = new NMDB.AttrObject();
                    o[RT.WMCL.AttrMap.CSLM_DTX_STATE] = i;
                    vector.push_back(o);
                }
                isSeries = true;
            }
            // With no states the method returns before writing any row.
            if (vector.size() == 0) {
                PAvail.GetLastErrMsg();
                return;
            }
            int interval = 0;
            DateTime dtLast = System.DateTime.Now;
            // The "Nodestatus" title changes only the P_OBJECTTYPE column. The availability above
            // was computed with the type passed in.
            if (sTitle == "Nodestatus") {
                objType = NMDB.AVOT.AVOT_NODE;
            }
            foreach (NMDB.AttrObject o in vector) {
                m_dataRow = m_datatable.NewRow();
                m_dataRow["P_NAME"] = sName.Trim();
                m_dataRow["P_ID"] = iObjId;
                m_dataRow["P_DESCR"] = sDescr;
                m_dataRow["P_LOCATION"] = sLocation;
                m_dataRow["P_CONTACT"] = sContact;
                m_dataRow["P_NAVAIL"] = this.FormatStrAvailabilityValue(dSAvail);
                m_dataRow["P_PAVAIL"] = this.FormatAvailabilityValue(fPav);
                m_dataRow["P_TITLE"] = sTitle;
                m_dataRow["P_WEIGHT"] = iWeight;
                m_dataRow["P_CLASS"] = iNodeClass;
                m_dataRow["P_OBJECTTYPE"] = (int)objType;

                DateTime dt;
                if (isSeries) {
                    dt = DateTime.FromOADate(
                            StartTimeUtc.ToOADate() +
                                ((double)interval++ / N_SERIES) * (EndTimeUtc.ToOADate() - StartTimeUtc.ToOADate()));
                } else {
                    dt = (DateTime)o[RT.WMCL.AttrMap.CSLM_DTX_AVAILFROM];
                    // An interval that starts exactly where the previous one ended is moved 5
                    // seconds later. Its start row then does not share a timestamp with the
                    // previous end row.
                    if (dt == dtLast) {
                        dt = dt.AddSeconds(5);
                    }
                }
                m_dataRow["P_TIMESTAMP"] = this.currentTimeZone.ToLocalTime(dt);
                m_dataRow["P_DOWNTIME"] = downtimeInSeconds;
                int dtState = (int)o[RT.WMCL.AttrMap.CSLM_DTX_STATE];
                // States below 0 or above 3 are written as 0 in this start row.
                if (dtState < 0 || dtState > 3) {
                    m_dataRow["P_VALUE"] = 0;
                } else {
                    m_dataRow["P_VALUE"] = dtState;
                }

                m_datatable.Rows.Add(m_dataRow);
                // Outside series mode, each interval also gets an end row with the same state at
                // its AVAILTO time, so the chart draws a flat step. dtLast keeps that end for the
                // next interval's check.
                if (!isSeries) {
                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_NAME"] = sName.Trim();
                    m_dataRow["P_ID"] = iObjId;
                    m_dataRow["P_DESCR"] = sDescr;
                    m_dataRow["P_LOCATION"] = sLocation;
                    m_dataRow["P_CONTACT"] = sContact;
                    m_dataRow["P_NAVAIL"] = this.FormatStrAvailabilityValue(dSAvail);
                    m_dataRow["P_PAVAIL"] = this.FormatAvailabilityValue(fPav);
                    m_dataRow["P_TITLE"] = sTitle;
                    m_dataRow["P_WEIGHT"] = iWeight;
                    m_dataRow["P_CLASS"] = iNodeClass;
                    m_dataRow["P_OBJECTTYPE"] = (int)objType;
                    dtLast = dt = (DateTime)o[RT.WMCL.AttrMap.CSLM_DTX_AVAILTO];
                    m_dataRow["P_TIMESTAMP"] = this.currentTimeZone.ToLocalTime(dt);
                    m_dataRow["P_DOWNTIME"] = downtimeInSeconds;
                    m_dataRow["P_VALUE"] = dtState;
                    m_datatable.Rows.Add(m_dataRow);
                }
            }
        }

        // used by the node/correlation availability
        private void addDetailEntriesCorr(NMDB.CSlmAvail PAvail, string sName, string sDescr, string sContact,
                                 string sLocation, double dSAvail, int iNodeId, int iWeight, int iNodeClass) {
            double fPav;
            double downtimeInSeconds = 0;
            // Unlike addDetailEntries, this method runs no CalcAvail before reading PAvail.
            fPav = PAvail.GetPercentage((int)NMDB.AVOT.AVOT_NODE, iNodeId);
            NMDB.AttrVector vector = PAvail.GetAvailStates((int)NMDB.AVOT.AVOT_NODE, iNodeId);
            DateTime dt;

            // Downtime follows the rule of addDetailEntries: state-0 intervals, OADate days times
            // 86400, summed before any series swap.
            foreach (NMDB.AttrObject o in vector) {
                if ((int)o[RT.WMCL.AttrMap.CSLM_DTX_STATE] == 0) {
                    DateTime fromTime = (DateTime)o[RT.WMCL.AttrMap.CSLM_DTX_AVAILFROM];
                    DateTime toTime = (DateTime)o[RT.WMCL.AttrMap.CSLM_DTX_AVAILTO];
                    downtimeInSeconds += (((toTime.ToOADate() - fromTime.ToOADate())) * 60 * 60 * 24);
                }
            }

            bool isSeries = false;
            // There is no early return on an empty state list here; an empty vector simply
            // produces no rows.
            if (vector.size() > N_SERIES) {
                NMDB.AttrVector seriesStates = PAvail.GetAllSeriesStates((int)NMDB.AVOT.AVOT_NODE, iNodeId, N_SERIES);
                vector.clear();
                foreach (int i in seriesStates) {
                    NMDB.AttrObject o = new NMDB.AttrObject();
                    o[RT.WMCL.AttrMap.CSLM_DTX_STATE] = i;
                    vector.push_back(o);
                }
                isSeries = true;
            }
            int interval = 0;
            DateTime dtLast = DateTime.Now;
            foreach (NMDB.AttrObject o in vector) {
                m_dataRow = m_datatable.NewRow();
                m_dataRow["P_NAME"] = sName.Trim();
                m_dataRow["P_ID"] = iNodeId;
                m_dataRow["P_DESCR"] = sDescr;
                m_dataRow["P_LOCATION"] = sLocation;
                m_dataRow["P_CONTACT"] = sContact;
                m_dataRow["P_NAVAIL"] = this.FormatStrAvailabilityValue(dSAvail);
                m_dataRow["P_PAVAIL"] = this.FormatAvailabilityValue(fPav);
                m_dataRow["P_DOWNTIME"] = downtimeInSeconds;
                m_dataRow["P_TITLE"] = "Correlation Availability";
                m_dataRow["P_WEIGHT"] = iWeight;
                m_dataRow["P_CLASS"] = iNodeClass;
                m_dataRow["P_OBJECTTYPE"] = (int)NMDB.AVOT.AVOT_NODE;

                // Series rows take the timestamp of grid point interval. Interval rows take
                // AVAILFROM, moved 5 seconds later when it equals the previous end.
                if (isSeries) {
                    dt = DateTime.FromOADate(
                            this.StartTimeUtc.ToOADate() +
                                ((double)interval++ / N_SERIES) * (this.EndTimeUtc.ToOADate() - this.StartTimeUtc.ToOADate()));
                } else {
                    dt = (DateTime)o[RT.WMCL.AttrMap.CSLM_DTX_AVAILFROM];
                    if(dt == dtLast) {
                        dt = dt.AddSeconds(5);
                    }
                }
                m_dataRow["P_TIMESTAMP"] = this.currentTimeZone.ToLocalTime(dt);
                int dtState = (int)o[RT.WMCL.AttrMap.CSLM_DTX_STATE];
                if(dtState < 0 || dtState > 3) {
                    m_dataRow["P_VALUE"] = 0;
                } else {
                    m_dataRow["P_VALUE"] = dtState;
                }
                    
                m_datatable.Rows.Add(m_dataRow);

                // add current again to the end (raster the winchart)
                if (!isSeries) {
                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_NAME"] = sName.Trim();
                    m_dataRow["P_ID"] = iNodeId;
                    m_dataRow["P_DESCR"] = sDescr;
                    m_dataRow["P_LOCATION"] = sLocation;
                    m_dataRow["P_CONTACT"] = sContact;
                    m_dataRow["P_NAVAIL"] = this.FormatStrAvailabilityValue(dSAvail);
                    m_dataRow["P_PAVAIL"] = this.FormatAvailabilityValue(fPav);
                    m_dataRow["P_TITLE"] = "Correlation Availability";
                    m_dataRow["P_WEIGHT"] = iWeight;
                    m_dataRow["P_CLASS"] = iNodeClass;
                    m_dataRow["P_OBJECTTYPE"] = (int)NMDB.AVOT.AVOT_NODE;
                    dtLast = dt = (DateTime)o[RT.WMCL.AttrMap.CSLM_DTX_AVAILTO];
                    m_dataRow["P_TIMESTAMP"] = this.currentTimeZone.ToLocalTime(dt);
                    m_dataRow["P_DOWNTIME"] = downtimeInSeconds;
                    m_dataRow["P_VALUE"] = dtState;
                    m_datatable.Rows.Add(m_dataRow);
                }
            }
        }
    }
}
