/*
 * Builds the in-memory tables behind the business view reports of this data reader: member lists,
 * availability per time frame, a traffic-light summary, up/down state charts and tables, and a
 * group, node and poll availability tree. Each top-level Get method reads IDs and thresholds from
 * the run parameters or query parameters, queries the server or its shared buffers, and fills a
 * new m_datatable through the shared m_dataRow field. Finished tables are added to m_dataset, and
 * m_ie is pointed at their rows, which is how the reader then walks them. getAvailGroups,
 * GetAvailNodeSum and GetAvailPollSum append to a table the caller has already put in m_datatable.
 */
using System;
using Microsoft.ReportingServices.DataProcessing;
using System.Data;
using NMDB;
using System.Globalization;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
    {
        private void GetBusDetail()
        {
            string sIdList;
            string[] sIds = new string[0];

            // read parameters

            DsDataParameter param = m_parameters.GetByName("@nodeid");
            if (param != null && Convert.IsDBNull(param.Value) == false)
            {
                sIds = new string[1];
                sIds[0] = param.Value.ToString();
            }
            else
            {
                getRunParameter("IDLIST", out sIdList, this.pParamList);
                // An empty IDLIST leaves no views, and the report gives an empty table.
                if (sIdList != "")
                {
                    // Entries must be integer text with nothing empty between commas, because each
                    // one is later passed to Convert.ToInt32, which throws on anything else.
                    sIds = sIdList.Split(',');
                }
            }


            // create data source

            m_datatable = new DataTable("HT_BUSDETAIL");
            // P_ID holds the view ID, not the member ID, so all rows of one view share it and can
            // be grouped by it.
            m_datatable.Columns.Add("P_ID", typeof(int));
            m_datatable.Columns.Add("P_BUSNAME", typeof(string));
            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_DESCR", typeof(string));
            m_datatable.Columns.Add("P_CONTACT", typeof(string));
            m_datatable.Columns.Add("P_LOCATION", typeof(string));
            m_datatable.Columns.Add("P_TYPE", typeof(string));

            // The filter, condition and result vector are created once and reused for every query
            // below. Each query clears them first, so no props or conditions from an earlier query
            // remain.
            AttrGetFilter pFilter = new AttrGetFilter();
            AttrCndFilter pCond = new AttrCndFilter();

            AttrVector nodeVector = new AttrVector();

            // loop over businessviews

            for (int i = 0; i <= sIds.GetUpperBound(0); i++)
            {
                nodeVector.clear();
                pFilter.clear();
                pCond.clear();

                // get dynamic and static members of this BV

                pFilter.ObjectType = (int)OTYPE.ot_node;
                // Requests attributes 8577 and 8576, which are each read below as a vector of
                // member objects, plus 1330, which becomes the view name. The condition on
                // attribute 1 picks the view whose ID is this entry.
                pFilter.Props(8577, new ValueType[] { 8576, 1330 });
                pCond[1].eq(Convert.ToInt32(sIds[i]));

                // This node buffer connection is also used for the dynamic member lookup further
                // down, so it must stay in scope for both queries.
                SharedBuffer sb = SharedBufferFactory.connect(srv, "SharedBufferServerNode");
                nodeVector = sb.get_objects(0, pFilter, pCond);

                AttrVector dynMembers = new AttrVector();
                AttrVector staMembers = new AttrVector();

                // If the lookup returns several objects, the name of the last one is kept and
                // their member lists are merged. If it returns none, the view yields no rows.
                string sBVname = "";

                // loop over members of this BV

                foreach(AttrObject bv in nodeVector)
                {
                    sBVname = (string)bv[1330];

                    // dynamic members are nodes IDs

                    foreach (AttrObject member in (AttrVector)bv[8577])
                    {
                        // Only attribute 1593 of each member entry is kept, as an integer ID for
                        // the follow-up query.
                        dynMembers.push_back(Convert.ToInt32(member[1593]));
                    }

                    // static members are managed objects

                    foreach (AttrObject member in (AttrVector)bv[8576])
                    {
                        staMembers.push_back(Convert.ToInt32(member[1593]));
                    }
                }

                // Views without dynamic members issue no second node query and add no rows here.
                if (dynMembers.size() > 0)
                {
                    nodeVector.clear();
                    pFilter.clear();
                    pCond.clear();

                    pFilter.ObjectType = (int)OTYPE.ot_node;
                    pFilter.Props(1, new ValueType[] { 1330, 
                        17, 37026,37028,37325});
                    // eq with a vector matches any node whose attribute 1 is in the collected ID
                    // list, so all dynamic members are fetched in one call.
                    pCond[1].eq(dynMembers);

                    nodeVector = sb.get_objects(0, pFilter, pCond);
                    // Sorting by attribute 1330, the value placed in P_NAME, puts members in name
                    // order within each view.
                    nodeVector.sort(new ObjectPred(1330));

                    foreach (AttrObject member in nodeVector)
                    {
                        m_dataRow = m_datatable.NewRow();
                        m_dataRow["P_ID"] = Convert.ToInt32(sIds[i]);
                        m_dataRow["P_BUSNAME"] = sBVname;
                        m_dataRow["P_NAME"] = (string)member[1330];
                        m_dataRow["P_DESCR"] = (string)member[17];
                        m_dataRow["P_CONTACT"] =(string)member[37026];
                        m_dataRow["P_LOCATION"] =(string)member[37028]; 

                        // Attribute 37325 sets the label: 7 gives "System Views", 4 gives
                        // "Business Views", and every other value falls back to "Nodes".
                        if ((int)member[37325] == 7)
                        {
                            m_dataRow["P_TYPE"] = "System Views";
                        }
                        else if((int)member[37325] == 4)
                        {
                            m_dataRow["P_TYPE"] = "Business Views";
                        }
                        else{
                            m_dataRow["P_TYPE"] = "Nodes";
                        }
                        m_datatable.Rows.Add(m_dataRow);
                    }
                }

                // process static members


                {if (staMembers.size() > 0)
                    {
                        nodeVector.clear();
                        pFilter.clear();
                        pCond.clear();

                        // Static members are objects of type 8480, fetched through a separate
                        // shared buffer connection with only attributes 1330 and 17 requested. For
                        // that reason, contact and location are written as empty strings.
                        pFilter.ObjectType = 8480;
                        pFilter.Props(1, new ValueType[] { 1330, 17 });
                        pCond[1].eq(staMembers);

                        SharedBuffer sb2 = SharedBufferFactory.connect(srv, "SharedBufferServerSubtype");
                        nodeVector = sb2.get_objects(0, pFilter, pCond);
                        nodeVector.sort(new ObjectPred(1330));

                        foreach (AttrObject member in nodeVector)
                        {
                            m_dataRow = m_datatable.NewRow();
                            m_dataRow["P_ID"] = Convert.ToInt32(sIds[i]);
                            m_dataRow["P_BUSNAME"] = sBVname;
                            m_dataRow["P_NAME"] = (string)member[1330];
                            m_dataRow["P_DESCR"] = (string)member[17];
                            m_dataRow["P_CONTACT"] = "";
                            m_dataRow["P_LOCATION"] = ""; 
                            m_dataRow["P_TYPE"] = "Managed Objects";
                            m_datatable.Rows.Add(m_dataRow);
                        }
                    }
                }

            }   // loop all businessviews

            // The table is added and m_ie reset only after all rows exist, because the reader
            // enumerates the table through m_ie. A second call on the same m_dataset would throw,
            // since a DataSet rejects two tables with the same name.
            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = m_datatable.Rows.GetEnumerator();
        }


        /// <summary>
        /// Computes each view's availability for every time frame from CreateDateList(iFrameMode)
        /// and maps it to a traffic-light level, giving one row per view and frame. Rows carry
        /// local start and end times, plus the day, calendar week, month and weekday numbers of
        /// both ends for grouping.
        /// </summary>
        private void GetBusAvailFrameTraffic(int iFrameMode)
        {
            // EndTimeUtc is pulled back one second while the frame list is built and restored at
            // the very end. Both steps must stay paired, or later methods see a shifted end time.
            EndTimeUtc = EndTimeUtc.AddSeconds(-1);


            AttrVector DateVector = CreateDateList(iFrameMode);

            // readparameter

            string IDList = "";
            getRunParameter("IDLIST", out IDList, this.pParamList);
  
            // IDLIST must hold at least one integer ID here. It is not checked for emptiness as in
            // GetBusDetail, and Split on an empty string yields one empty entry that
            // Convert.ToInt32 rejects.
            string[] IDs = IDList.Split(',');
            int iBV;

            string param;
            double WarngSevThrld;
            getRunParameter("warngSevThrld", out param, this.pParamList);
            // Thresholds are percentages parsed with German number rules, so "95,5" reads as 95.5.
            WarngSevThrld = Convert.ToDouble(param, new CultureInfo("de-DE"));
            double FatalSevThrld;
            getRunParameter("fatalSevThrld", out param, this.pParamList);
            FatalSevThrld = Convert.ToDouble(param, new CultureInfo("de-DE"));


            CSlmAvail pAvail = null;
            // availInit supplies the calculator through the ref parameter. One instance is reused
            // for every view and frame, and each CalcAvail call must come before the GetPercentage
            // that reads its result.
            availInit(ref pAvail);

            m_datatable = new DataTable("HT_BUSTRAFFIC");
            m_datatable.Columns.Add("P_ID", typeof(int));
            m_datatable.Columns.Add("P_MODE", typeof(int));
            m_datatable.Columns.Add("P_NAME", typeof(string));
            m_datatable.Columns.Add("P_LEVEL", typeof(string));
            m_datatable.Columns.Add("P_SAVAIL", typeof(string));
            m_datatable.Columns.Add("P_NAVAIL", typeof(double));
            m_datatable.Columns.Add("P_STARTTIME", typeof(System.DateTime));
            m_datatable.Columns.Add("P_ENDTIME", typeof(System.DateTime));
            m_datatable.Columns.Add("P_SDAYN", typeof(int));
            m_datatable.Columns.Add("P_SWEEKN", typeof(int));
            m_datatable.Columns.Add("P_SMONTHN", typeof(int));
            m_datatable.Columns.Add("P_EDAYN", typeof(int));
            m_datatable.Columns.Add("P_EWEEKN", typeof(int));
            m_datatable.Columns.Add("P_EMONTHN", typeof(int));
            m_datatable.Columns.Add("P_SDAYCODE", typeof(int));
            m_datatable.Columns.Add("P_EDAYCODE", typeof(int));

            for (iBV = 0; iBV <= IDs.GetUpperBound(0); iBV++)
            {
                // Nodename
                string sNodeName = GetNodeNameFromSB(Convert.ToInt32(IDs[iBV]));

                foreach (AttrObject elem in DateVector)
                {
                    pAvail.CalcAvail((DateTime)elem[1041], (DateTime)elem[1042], 2, Convert.ToInt32(IDs[iBV]));
                    // A non-negative result is treated as a fraction and scaled by 100 below
                    // before it is compared with the percentage thresholds. Negative results are
                    // codes handled by the later branches.
                    double res = pAvail.GetPercentage(2, Convert.ToInt32(IDs[iBV]));
                    int iLevel;

                    if (res >= 0)
                    {
                        double dRes = res * 100;
                        string tmpres = dRes.ToString("0.00");
                        // The value is rounded to the two decimals that P_SAVAIL shows before the
                        // threshold test, e.g. 99.6 stays 99.6.
                        dRes = Convert.ToDouble(tmpres);
                        // With fatal 90 and warning 95, a result of 0.93456 becomes 93.46. That is
                        // not at or below 90 but is at or below 95, so the level is 2. A value
                        // equal to a threshold takes the worse level.
                        if (dRes <= FatalSevThrld)
                        {
                            iLevel = 3;
                        }
                        else if (dRes <= WarngSevThrld)
                        {
                            iLevel = 2;
                        }
                        else
                        {
                            iLevel = 1;
                        }
                    }
                    else if (res == -0.25)
                    {
                        iLevel = -1;
                    }
                    else if (res == -0.5)
                    {
                        iLevel = -2;
                    }
                    else
                    {
                        iLevel = -3;
                    }

                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_ID"] = Convert.ToInt32(IDs[iBV]);
                    // An empty name from GetNodeNameFromSB is replaced with a fixed label, so
                    // every row has a P_NAME.
                    if (sNodeName != "")
                    {
                        m_dataRow["P_NAME"] = sNodeName;
                    }
                    else
                    {
                        m_dataRow["P_NAME"] = "Unknown Business View";
                    }

                    m_dataRow["P_MODE"] = iFrameMode;
                    m_dataRow["P_LEVEL"] = iLevel;
                    m_dataRow["P_SAVAIL"] = FormatStrAvailabilityValue(res);
                    // P_NAVAIL keeps the raw value, negative codes included, while P_LEVEL carries
                    // the mapped level.
                    m_dataRow["P_NAVAIL"] = res;
                    // Frame bounds stay in UTC for the calculation and are converted to
                    // currentTimeZone only for display and for the calendar fields below.
                    m_dataRow["P_STARTTIME"] = currentTimeZone.ToLocalTime((DateTime)elem[1041]);
                    m_dataRow["P_ENDTIME"] = currentTimeZone.ToLocalTime((DateTime)elem[1042]);

                    DateTime dt = currentTimeZone.ToLocalTime((DateTime)elem[1041]);
                    m_dataRow["P_SDAYN"] = dt.Day;
                    m_dataRow["P_SWEEKN"] = CalendarWeek(dt);
                    m_dataRow["P_SMONTHN"] = dt.Month;
                    // DayOfWeek counts from Sunday as 0 to Saturday as 6.
                    m_dataRow["P_SDAYCODE"] = (int)dt.DayOfWeek; ;

                    dt = currentTimeZone.ToLocalTime((DateTime)elem[1042]);
                    m_dataRow["P_EDAYN"] = dt.Day;
                    m_dataRow["P_EWEEKN"] = CalendarWeek(dt);
                    m_dataRow["P_EMONTHN"] = dt.Month;
                    m_dataRow["P_EDAYCODE"] = (int)dt.DayOfWeek; ;

                    m_datatable.Rows.Add(m_dataRow);
                }
            }
            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = m_datatable.Rows.GetEnumerator();
        
            EndTimeUtc = EndTimeUtc.AddSeconds(1);
        }

        /// <summary>
        /// Writes one row per view over the whole StartTimeUtc to EndTimeUtc period. It uses the
        /// same threshold parameters and level codes as the per-frame report and takes the view
        /// name from GetNodeNameFromSB.
        /// </summary>
        private void GetBusAvailTrafficLight()
        {
            string IDList = "";
            getRunParameter("IDLIST", out IDList, this.pParamList);
            string[] IDs = IDList.Split(',');

            string param;
            double WarngSevThrld;
            getRunParameter("warngSevThrld", out param, this.pParamList);
            WarngSevThrld = Convert.ToDouble(param, new CultureInfo("de-DE"));
            double FatalSevThrld;
            getRunParameter("fatalSevThrld", out param, this.pParamList);
            FatalSevThrld = Convert.ToDouble(param, new CultureInfo("de-DE"));

            CSlmAvail pAvail = null;
            availInit(ref pAvail);

            m_datatable = new DataTable("HT_BUSTRAFFICLIGHT");
            m_datatable.Columns.Add("P_ID", typeof(int));
            m_datatable.Columns.Add("P_BUSNAME", typeof(string));
            m_datatable.Columns.Add("P_LEVEL", typeof(string));
            m_datatable.Columns.Add("P_SAVAIL", typeof(string));
            m_datatable.Columns.Add("P_NAVAIL", typeof(double));

            for (int iBV = 0; iBV <= IDs.GetUpperBound(0); iBV++)
            {
                pAvail.CalcAvail(StartTimeUtc, EndTimeUtc, 2, Convert.ToInt32(IDs[iBV]));
                double availabilityResult = pAvail.GetPercentage(2, Convert.ToInt32(IDs[iBV]));
                double res = availabilityResult;
                int iLevel;

                // Same level rules as the per-frame report, but here the percentage is compared
                // unrounded, not at two decimals. The raw fraction kept in res is what ends up in
                // the row.
                if (availabilityResult >= 0)
                {
                    // Example: with fatal 90 and warning 95, a raw 0.95004 becomes 95.004, which
                    // is above 95, so the level is 1. The rounded per-frame test would see 95.00
                    // and give level 2.
                    availabilityResult *= 100;
                    if (availabilityResult <= FatalSevThrld)
                    {
                        iLevel = 3;
                    }
                    else if (availabilityResult <= WarngSevThrld)
                    {
                        iLevel = 2;
                    }
                    else
                    {
                        iLevel = 1;
                    }
                }
                else if (availabilityResult == -0.25)
                {
                    iLevel = -1;
                }
                else if (availabilityResult == -0.5)
                {
                    iLevel = -2;
                }
                else
                {
                    iLevel = -3;
                }
                m_dataRow = m_datatable.NewRow();
                m_dataRow["P_ID"] = Convert.ToInt32(IDs[iBV]);
                m_dataRow["P_LEVEL"] = iLevel;
                m_dataRow["P_SAVAIL"] = FormatStrAvailabilityValue(res);
                m_dataRow["P_NAVAIL"] = res;
                m_dataRow["P_BUSNAME"] = GetNodeNameFromSB(Convert.ToInt32(IDs[iBV]));
                m_datatable.Rows.Add(m_dataRow);
            }

            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Builds step-chart points of each view's up/down state over the report period. Each state
        /// interval becomes two rows with the same value, one at its start and one at its end, so
        /// the chart draws flat segments. When there are more than N_SERIES states, the sampled
        /// states from GetAllSeriesStates are plotted instead, one row each at evenly spaced times.
        /// </summary>
        private void GetBusAvailUpDownChart()
        {
            string IDList;
            getRunParameter("IDLIST", out IDList, this.pParamList);
            string[] IDs = IDList.Split(',');

            CSlmAvail pAvail  = null;
            availInit(ref pAvail);

            m_datatable = new DataTable("HT_AVAILBUSCHART");
            m_datatable.Columns.Add("P_ID", typeof(int));
            m_datatable.Columns.Add("P_BUSNAME", typeof(string));
            m_datatable.Columns.Add("P_SAVAIL", typeof(string));
            m_datatable.Columns.Add("P_NAVAIL", typeof(double));
            m_datatable.Columns.Add("P_VALUE", typeof(int));
            m_datatable.Columns.Add("P_TIMESTAMP", typeof(System.DateTime));

            for (int iBV = 0; iBV <= IDs.GetUpperBound(0); iBV++)
            {
                pAvail.CalcAvail(StartTimeUtc, EndTimeUtc, 2, Convert.ToInt32(IDs[iBV]));
                // The overall percentage is computed once per view and repeated on every row in
                // P_NAVAIL and P_SAVAIL.
                double availResult = pAvail.GetPercentage(2, Convert.ToInt32(IDs[iBV]));

                AttrVector states = new AttrVector();
                bool interpolated = false;

                // if too many states, simply save interpolated data points for plotting 
                // to prevent clutter

                if (pAvail.GetAvailStateCount(2, Convert.ToInt32(IDs[iBV])) > N_SERIES)
                {
                    AttrVector iStates = pAvail.GetAllSeriesStates(2, Convert.ToInt32(IDs[iBV]), N_SERIES);
                    foreach(int iState in iStates)
                    {
                        // Sampled entries are plain integers, so each is wrapped in an object with
                        // only attribute 1394 set. This lets the loop below read every state the
                        // same way.
                        AttrObject interpolState = new AttrObject();
                        interpolState[1394] = iState;
                        states.push_back(interpolState);
                    }
                    interpolated = true;
                }
                else
                {
                    states = pAvail.GetAvailStates(2, Convert.ToInt32(IDs[iBV]));
                }

                // dtLast carries the previous interval's end between iterations. Its DateTime.Now
                // start value only fills the variable before the first interval.
                DateTime dtLast = DateTime.Now;
                int n = 0;
                foreach (AttrObject avstate in states)
                {
                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_ID"] = Convert.ToInt32(IDs[iBV]);
                    m_dataRow["P_BUSNAME"] = GetNodeNameFromSB(Convert.ToInt32(IDs[iBV]));

                    DateTime dt;
                    if (interpolated)
                    {
                        // Point n sits at the fraction n / N_SERIES of the period, computed in OLE
                        // Automation days. With N_SERIES of 4, the first point (n = 0) is at the
                        // start and the third (n = 2) lands halfway between start and end.
                        dt = DateTime.FromOADate(StartTimeUtc.ToOADate() + ((n++ / (double)N_SERIES) * (EndTimeUtc.ToOADate() - StartTimeUtc.ToOADate())));
                    }
                    else
                    {
                        dt = (DateTime)avstate[1633];
                        // When an interval starts exactly where the previous one ended, its start
                        // row is moved 5 seconds later, so the end row and the start row do not
                        // share a timestamp.
                        if (dt== dtLast)
                        {
                            dt = dt.AddSeconds(5);
                        }
                    }
                    m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(dt);
                    m_dataRow["P_NAVAIL"] = availResult;
                    m_dataRow["P_SAVAIL"] = FormatStrAvailabilityValue(availResult);

                    int state = (int)avstate[1394];

                    // States outside 0 to 3 are written as 0 on the start row.
                    if (state < 0 || state > 3)
                    {
                        m_dataRow["P_VALUE"] = 0;
                    }
                    else
                    {
                        m_dataRow["P_VALUE"] = state;
                    }
                    m_datatable.Rows.Add(m_dataRow);
                    // Only real intervals get a closing row at attribute 1634, and dtLast is set
                    // from it for the next interval's comparison.
                    if (!interpolated)
                    {
                        m_dataRow = m_datatable.NewRow();
                        m_dataRow["P_ID"] = Convert.ToInt32(IDs[iBV]);
                        m_dataRow["P_BUSNAME"] = GetNodeNameFromSB(Convert.ToInt32(IDs[iBV]));
                        m_dataRow["P_NAVAIL"] = availResult;
                        m_dataRow["P_SAVAIL"] = FormatStrAvailabilityValue(availResult);
                        dtLast = dt = (DateTime)avstate[1634];
                        m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(dt);
                        m_dataRow["P_VALUE"] = state;
                        m_datatable.Rows.Add(m_dataRow);
                    }


                }
            }

            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Lists every up/down interval of each view with local start and end times, adding a
        /// description from getBuDescrByMaintDtls for intervals in state 2. For each view, a filler
        /// row with P_ID -1, no times and value 0 or 2 is added whenever that value is missing.
        /// Each view therefore has at least one row of value 0 and one of value 2, and a view with
        /// no states gets just the two fillers.
        /// </summary>
        private void GetBusAvailUpDownTable()
        {
            string IDList;
            getRunParameter("IDLIST", out IDList, this.pParamList);
            string[] IDs = IDList.Split(',');

            CSlmAvail pAvail = null;
            availInit(ref pAvail);

            m_datatable = new DataTable("HT_AVAILBUSTABLE");
            m_datatable.Columns.Add("P_ID", typeof(int));
            m_datatable.Columns.Add("P_BUSNAME", typeof(string));
            m_datatable.Columns.Add("P_DESCRIPTION", typeof(string));
            m_datatable.Columns.Add("P_VALUE", typeof(int));
            m_datatable.Columns.Add("P_STARTTIME", typeof(System.DateTime));
            m_datatable.Columns.Add("P_ENDTIME", typeof(System.DateTime));

            for (int iBV = 0; iBV <= IDs.GetUpperBound(0); iBV++)
            {
                int objId = Convert.ToInt32(IDs[iBV]);
                string busName = GetNodeNameFromSB(objId);
                pAvail.CalcAvail(StartTimeUtc, EndTimeUtc, 2, Convert.ToInt32(IDs[iBV]));
                // GetAvailStates reads the result of the CalcAvail call just before it, so the two
                // must stay in this order for each view.
                AttrVector states = pAvail.GetAvailStates(2, Convert.ToInt32(IDs[iBV]));

                if (states.Count > 0)
                {
                    bool has0state = false;
                    bool has2state = false;
                    foreach (AttrObject avstate in states)
                    {

                        m_dataRow = m_datatable.NewRow();
                        m_dataRow["P_ID"] = objId;
                        m_dataRow["P_BUSNAME"] = busName;
                        int state = (int)avstate[1394];
                        String buDescr = "";
                        if (state == 2)
                        {
                            buDescr = getBuDescrByMaintDtls(objId, (DateTime)avstate[1633], (DateTime)avstate[1634]);
                        }
                        m_dataRow["P_DESCRIPTION"] = buDescr;
                        m_dataRow["P_VALUE"] = state;
                        m_dataRow["P_STARTTIME"] = currentTimeZone.ToLocalTime((DateTime)avstate[1633]);
                        m_dataRow["P_ENDTIME"] = currentTimeZone.ToLocalTime((DateTime)avstate[1634]);

                        m_datatable.Rows.Add(m_dataRow);

                        if (state == 0)
                        {
                            has0state = true;
                        }

                        if (state == 2)
                        {
                            has2state = true;
                        }
                    }

                    if (has0state == false)
                    {
                        m_dataRow = m_datatable.NewRow();
                        m_dataRow["P_ID"] = -1;
                        m_dataRow["P_VALUE"] = 0;
                        m_dataRow["P_BUSNAME"] = busName;
                        m_datatable.Rows.Add(m_dataRow);
                    }

                    if (has2state == false)
                    {
                        m_dataRow = m_datatable.NewRow();
                        m_dataRow["P_ID"] = -1;
                        m_dataRow["P_VALUE"] = 2;
                        m_dataRow["P_BUSNAME"] = busName;
                        m_datatable.Rows.Add(m_dataRow);
                    }
                }
                else
                {
                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_ID"] = -1;
                    m_dataRow["P_VALUE"] = 0;
                    m_dataRow["P_BUSNAME"] = busName;
                    m_datatable.Rows.Add(m_dataRow);

                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_ID"] = -1;
                    m_dataRow["P_VALUE"] = 2;
                    m_dataRow["P_BUSNAME"] = busName;
                    m_datatable.Rows.Add(m_dataRow);
                }
            }

            this.m_dataset.Tables.Add(m_datatable);
            this.m_ie = m_datatable.Rows.GetEnumerator();
        }

        /// <summary>
        /// Looks up objects of type 12512 whose attribute 1593 equals objId, whose attribute 1594
        /// equals 2, and whose attribute 1573 matches the two-element vector of interval start and
        /// end. It returns attribute 17 of the first hit. No hit or a DBNull value gives an empty
        /// string, and if several objects match, only the first one returned is used.
        /// </summary>
        private string getBuDescrByMaintDtls(int objId, System.DateTime starttime, System.DateTime endtime)
        {
            AttrGetFilter pFilter = new AttrGetFilter();
            AttrCndFilter pCond = new AttrCndFilter();
            AttrVector states;

            pFilter.ObjectType = 12512;
            pFilter.Props(17);
            pCond[1593].eq(objId);
            pCond[1594].eq(2);
            AttrVector zeitraumVector = new AttrVector();
            zeitraumVector.push_back(starttime);
            zeitraumVector.push_back(endtime);
            pCond[1573].eq(zeitraumVector);
            states = new AttrVector();
            states = srv.get(pFilter, pCond);
            if (states.size() > 0)
            {
                object objDescr = ((AttrObject)states[0])[17];
                if (Convert.IsDBNull(objDescr) == false)
                {
                    return (string)objDescr;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Writes one summary row per matching group and recurses into its child groups, depth
        /// first. With bCheckId true, only the group whose attribute 1 equals nId matches, which
        /// starts the tree at one root. The recursive calls pass false, so they match groups whose
        /// attribute 1589 equals the parent's ID. The caller must already have set m_datatable to a
        /// table with every column written here.
        /// </summary>
        private void getAvailGroups(CSlmAvail PAvail, AttrVector groupVector, int nIdParent, int nIndent, string sParents, double dTotalAvail, bool bCheckId, int nId, bool SLMavail = false, bool showNodes = true)
        {
            foreach (AttrObject oGroup in groupVector)
            {
                if ((bCheckId == false && (int)oGroup[1589] == nIdParent) ||
                    (bCheckId == true && (int)oGroup[1] == nId))
                {
                    string sName = oGroup[1418].ToString();
                    // Each level appends the trimmed name, attribute 16 and a slash to the
                    // parents' path. A root "Sites" with an empty attribute 16 gives "Sites/", and
                    // its child "North" becomes "Sites/North/".
                    string sFullName = sParents + sName.Trim() + oGroup[16] + '/';

                    double dAvail = PAvail.GetPercentage(1, (int)oGroup[1]);

                    string sAvailBar = "";
                    // The bar is sized from dTotalAvail, which is passed unchanged down the
                    // recursion. The loop runs while j is below 50 times that value, so 0.9 gives
                    // 45 blocks and 0.905 gives 46.
                    for (int j = 0; j < ((50 * dTotalAvail)); j++)
                    {
                        sAvailBar += '█';
                    }

                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_NAME"] = "Total";
                    // Only the root call, with bCheckId true, records its path in P_OVERALLNAME,
                    // and descendants get "All".
                    if (bCheckId == true)
                    {
                        m_dataRow["P_OVERALLNAME"] = sFullName;
                    }
                    else
                    {
                        m_dataRow["P_OVERALLNAME"] = "All";
                    }

                    m_dataRow["P_GNAME"] = sFullName;
                    m_dataRow["P_ID"] = 0;
                    // P_GROUPID takes the current iUniqueId. In the non-SLM branch,
                    // GetAvailNodeSum stamps its node rows with the same value before the counter
                    // is incremented, which ties a group's row to its nodes.
                    m_dataRow["P_GROUPID"] = this.iUniqueId;
                    m_dataRow["P_OBJECTTYPE"] = 1;        //groups are 1
                    m_dataRow["P_VALUE"] = FormatStrAvailabilityValue(dAvail);
                    m_dataRow["P_DVALUE"] = dAvail;
                    m_dataRow["P_SVALUE"] = FormatAvailabilityValue(dTotalAvail);
                    m_dataRow["P_WEIGHT"] = -1;

                    // Zero or negative availability, including the negative codes, shows no bar.
                    if (dAvail <= 0)
                    {
                        m_dataRow["P_AVAILBAR"] = "";
                    }
                    else
                    {
                        m_dataRow["P_AVAILBAR"] = sAvailBar;
                    }
                    m_datatable.Rows.Add(m_dataRow);

                    // In the SLM branch, GetAvailBVSum runs only where showNodes is true. The
                    // recursive call passes false, so descendants get group rows only, and
                    // iUniqueId is not advanced in this branch.
                    if (SLMavail == true)
                    {
                        if (showNodes == true)
                        {
                            GetAvailBVSum((int)oGroup[1], sFullName.Trim());
                        }
                        getAvailGroups(PAvail, groupVector, (int)oGroup[1], nIndent + 1, sFullName, dTotalAvail, false, 0, true, false);
                    }
                    else
                    {
                        // Node rows are written under the current iUniqueId, and the counter moves
                        // on before child groups are visited, so each group gets its own ID.
                        GetAvailNodeSum((int)oGroup[1], sFullName.Trim());
                        iUniqueId++;

                        getAvailGroups(PAvail, groupVector, (int)oGroup[1], nIndent + 1, sFullName, dTotalAvail, false, 0, false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one row for each poll of a node whose attribute 8322 is false. The row holds the
        /// poll's own availability, the node's weight and the node's availability in P_SVALUE. A
        /// fresh calculator is run at level 2 for the node, and its level 3 IDs select the polls to
        /// fetch.
        /// </summary>
        private void GetAvailPollSum(int iNodeId, int iWeight, string sGroupName)
        {
            CSlmAvail PAvail = null;
            availInit(ref PAvail);

            PAvail.CalcAvail(StartTimeUtc, EndTimeUtc, 2, iNodeId);
            AttrVector Members = PAvail.GetIds(3);

            AttrGetFilter Filter = new AttrGetFilter();
            Filter.clear();

            Filter.ObjectType = (int)OTYPE.ot_poll;
            Filter.Props(1, new ValueType[] { 1330, 1592, 8322, 36969, 36968, 8322 });

            SharedBuffer pBuffer = SharedBufferFactory.connect(srv, "SharedBufferServerPoll");
            // Polls are fetched by ID list from the poll shared buffer, so only polls counted in
            // this node's calculation appear.
            AttrVector PollObjects = pBuffer.get_objects(Members, Filter);

            double dNodeAvail = PAvail.GetPercentage(2, iNodeId);

            foreach (AttrObject PollObject in PollObjects)
            {
                if ((bool)PollObject[8322] == false)
                {
                    double dAvail = PAvail.GetPercentage(3, (int)PollObject[1]);

                    m_dataRow = m_datatable.NewRow();
                    m_dataRow["P_NAME"] = (string)PollObject[36968];
                    m_dataRow["P_MONAME"] = getMOsP_NAME((string)PollObject[1330], (string)PollObject[36969]);
                    m_dataRow["P_GNAME"] = sGroupName;
                    m_dataRow["P_VALUE"] = FormatStrAvailabilityValue(dAvail);
                    m_dataRow["P_DVALUE"] = dAvail;
                    m_dataRow["P_OBJECTTYPE"] = 3;        //monitors are 3
                    m_dataRow["P_WEIGHT"] = iWeight;
                    m_dataRow["P_SVALUE"] = FormatAvailabilityValue(dNodeAvail);
                    // P_ID is the node ID here, while node rows carry the group ID, so poll rows
                    // group under their node.
                    m_dataRow["P_ID"] = iNodeId;

                    m_datatable.Rows.Add(m_dataRow);
                }
            }
        }

        /// <summary>
        /// Adds one row per node of a group, sorted ascending by attribute 16, and then hands each
        /// node to GetAvailPollSum so its poll rows follow directly after it. Its own calculator
        /// runs at level 1 for the group, and the level 2 IDs select the nodes.
        /// </summary>
        private void GetAvailNodeSum(int iGroupId, string sGroupName)
        {
            CSlmAvail PAvail = null;
            availInit(ref PAvail); 

            PAvail.CalcAvail(StartTimeUtc, EndTimeUtc, 1, iGroupId);
            AttrVector Members = PAvail.GetIds(2);

            AttrGetFilter Filter = new AttrGetFilter();
            AttrCndFilter Cond = new AttrCndFilter();
            Filter.ObjectType = (int)OTYPE.ot_node;
            Filter.Props(1, new ValueType[] { 16, 1592, 1329, 17 });
            Filter.add_to_sortlist(16, SORT.SORT_UP);
            Cond[1].eq(Members);
            AttrVector Nodes = new AttrVector();
            Nodes = srv.get(Filter, Cond);

            foreach (AttrObject Node in Nodes)
            {
                double dAvail = PAvail.GetPercentage(2, (int)Node[1]);

                // The group's percentage does not depend on the node, so every node row of the
                // group gets the same P_SVALUE.
                double nodeAvail = PAvail.GetPercentage(1, iGroupId);
                string sAvailBar = "";
                // Here the bar follows the node's own availability: 0.5 gives 25 blocks, and any
                // value at or below zero gives none.
                for (int j = 0; j < ((50 * dAvail)); j++)
                {
                    sAvailBar += '█';
                }

                 m_dataRow = m_datatable.NewRow();
                 string entry = "";
                 // Attribute 1329 is used as the name when set, and an empty one falls back to
                 // attribute 16, the sort key.
                 if ((string)Node[1329] == "")
                 {
                     entry = (string)Node[16];
                 }
                 else
                 {
                     entry = (string)Node[1329];
                 }
                 m_dataRow["P_NAME"] = entry;
                 m_dataRow["P_GNAME"] = sGroupName;
                 m_dataRow["P_VALUE"] = FormatStrAvailabilityValue(dAvail);
                 m_dataRow["P_DVALUE"] = dAvail;
                 m_dataRow["P_SVALUE"] = FormatAvailabilityValue(nodeAvail);
                 m_dataRow["P_ID"] = iGroupId;
                 m_dataRow["P_GROUPID"] = this.iUniqueId;
                 m_dataRow["P_OBJECTTYPE"] = 2;        //nodes are 2
                 // The node's weight, attribute 1592, goes into P_WEIGHT and is also passed to
                 // GetAvailPollSum for its poll rows.
                 m_dataRow["P_WEIGHT"] = Node[1592];
                 m_dataRow["P_AVAILBAR"] = sAvailBar;
                 m_dataRow["P_DESCRIPTION"] = Node[17];

                 m_datatable.Rows.Add(m_dataRow);

                GetAvailPollSum((int)Node[1], (int)Node[1592], sGroupName);
            }
        }
    }
}
