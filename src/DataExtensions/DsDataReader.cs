/*
 * Serves report data through the Reporting Services IDataReader interface: it builds an in-memory
 * DataTable for the requested report type and then hands its rows out one at a time. The
 * constructor opens the server connection. LoadDataset then reads @REPORTTYPE and, for most types,
 * loads the stored run parameters for @reportrunref, fixes the time zone and the local and UTC
 * time frame, and dispatches to a builder method. The builders shown fill m_datatable, add it to
 * m_dataset and point m_ie at its rows, which Read, GetValue and the schema members then use. The
 * health report types coordinate across readers through the static allowSeqHealth2Proceed and
 * allowAvgHealth2Proceed flags.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Microsoft.ReportingServices.DataProcessing;
using NMDB;
using System.Collections.Generic;
using System.Threading;
using CALVENEX.RS.Extensions.DataExtensions;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader, IDisposable
    {
        const int OT_REPORTING_BUSINESS_VIEW = 4;
        const int N_SERIES = 300;
        /// <summary>
        /// LoadDataset copies this value into maxNHistValues when the dispCharts0 run parameter is
        /// "0".
        /// </summary>
        const int N_AGGREGATION_ONLY = 10;
        const int MAX_SECTION_COUNT = 5;
        const int MAX_SERIES_COUNT = 500;
        const int MAX_VALUE_COUNT = 100000;
        const int MAX_GRAPH_COUNT = 5;
        const int RESPONSETIME_CLASS_ID = 277; //NmCl_ResponsetimeMIBExtension

        const int SUMUP_PRIORITIES = -1;
        /// <summary>
        /// The five weight values add up to 0.4 + 0.2 + 0.1 + 0.1 + 0.2 = 1.0.
        /// </summary>
        double weightAvailability = 0.4;
        double weightInterface = 0.2;
        double weightCPU = 0.1;
        double weightMemory = 0.1;
        double weightResponsetime = 0.2;
        double maxResponsetime = 10000;
        double maxPercentageValue = 250;

        /// <summary>
        /// Within LoadDataset this is only assigned from N_AGGREGATION_ONLY, which gives 10 when
        /// dispCharts0 is "0"; otherwise it keeps whatever value it already had.
        /// </summary>
        int maxNHistValues;
        bool doComputeHealthFactor = true;
        int aggrModeHist;
        IDictionary<int, string> healthPollidlistByNodeid;
        IDictionary<SEVERITY, double> sev2Val;
        IDictionary<DateTime, double> valueAtDate;
        string sExecTimeFrame = "STARTEND";
        /// <summary>
        /// Scratch holder reused for several run parameters in turn, so its content only reflects
        /// the most recent getRunParameter call.
        /// </summary>
        string sTmpValue = "";
        /// <summary>
        /// STARTTIME and ENDTIME strings are parsed with the German date format, which puts the day
        /// first and uses dots between day, month and year.
        /// </summary>
        IFormatProvider culture = new System.Globalization.CultureInfo("de-DE", true).DateTimeFormat;
        // Our connection to the database
        private DsConnectionWrapper m_connection;
        private string m_cmdText;
        internal DsDataParameterCollection m_parameters;
        /// <summary>
        /// Created anew on every LoadDataset call; each builder adds its own table here, and
        /// ResultDataset exposes it.
        /// </summary>
        internal System.Data.DataSet m_dataset;
        /// <summary>
        /// Filled by loadDisplayRanges right before managed object instances are read, and exposed
        /// through DisplayRanges.
        /// </summary>
        private AttrVector _displayRanges;
        public System.Data.DataSet ResultDataset { get { return m_dataset; } set { m_dataset = value; } }
        public AttrVector DisplayRanges { get { return _displayRanges; } set {_displayRanges = value; } }
        /// <summary>
        /// The table whose columns FieldCount, GetName, GetFieldType and GetOrdinal describe; it is
        /// replaced by whichever builder runs.
        /// </summary>
        internal DataTable m_datatable;
        /// <summary>
        /// Scratch row reused by the builders while they fill m_datatable.
        /// </summary>
        internal DataRow m_dataRow;
        /// <summary>
        /// Enumerator over the rows of m_datatable, set last by each builder shown. While it is
        /// null, Read returns false.
        /// </summary>
        internal IEnumerator m_ie;
        /// <summary>
        /// Opened in the public constructor and used by every database lookup of this reader.
        /// </summary>
        internal NMDB.Server srv;
        /// <summary>
        /// Run parameters stored for the report run, looked up by name through getRunParameter.
        /// </summary>
        internal AttrVector pParamList;
        private string sReportType = "";
        private int iReportId;
        private Guid reportuuid;
        /// <summary>
        /// The local pair and the UTC pair below describe the same time frame. SetTimesLocal and
        /// SetTimesUtc derive one pair from the other.
        /// </summary>
        internal DateTime dtStart, dtEnd;
        private DateTime dtStartUtc, dtEndUtc;
        private bool bNoTimeCnd;
        /// <summary>
        /// Both time conversions go through this zone, so it has to be set before SetTimesLocal or
        /// SetTimesUtc runs.
        /// </summary>
        internal TimeZoneInformation currentTimeZone;
        internal string nmdbsrvname;
        internal NMRCBase.LogFile logfile = new NMRCBase.LogFile();
        internal string LOG_CAT = "DataSet";
        int displayModeMO = -1;
        int iUniqueId;

        internal DsDataReader()
        {
        }

        internal DsDataReader(string cmdText)
        {
        }

        internal DsDataReader(DsConnectionWrapper connection, string cmdText)
        {
            m_connection = connection;
        }

        /// <summary>
        /// The argument is converted to a string and parsed with the invariant culture and
        /// NumberStyles.Any. For example, "1,234.5" is numeric, and "12,5" also counts as numeric
        /// because the comma is read as a group separator, giving 125. A null argument becomes an
        /// empty string, which fails to parse.
        /// </summary>
        public static bool IsNumeric(Object Expression)
        {
            Double result;

            return double.TryParse(Convert.ToString(Expression),
                System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out result);
        }

        public DsDataReader(DsConnectionWrapper connection, string cmdText, DsDataParameterCollection parameters)
        {
            m_connection = connection;
            m_cmdText = cmdText;
            m_parameters = parameters;
            DsDataParameter p = m_parameters.GetByName("@nmdbsrvname");
            if (p != null) nmdbsrvname = p.Value.ToString();
            if (p != null)
                srv = NMDB.Server.connect(p.Value.ToString(), 0, true);
            else srv = NMDB.Server.connect(true);
        }

        /// <summary>
        /// The first call moves onto the first row, as IDataReader requires. It returns false when
        /// no builder has set m_ie or when the rows are used up.
        /// </summary>
        public bool Read()
        {
            return (m_ie != null && m_ie.MoveNext());
        }

        public int FieldCount
        {
            get { return this.m_datatable.Columns.Count; }
        }

        public string GetName(int i)
        {
            return this.m_datatable.Columns[i].ColumnName;
        }

        public Type GetFieldType(int i)
        {
            return this.m_datatable.Columns[i].DataType;
        }

        /// <summary>
        /// Reads from the row the enumerator currently points at, so it is only meaningful after
        /// Read has returned true.
        /// </summary>
        public object GetValue(int i)
        {
            return ((DataRow)m_ie.Current)[i];
        }

        /// <summary>
        /// The lookup uses DataColumnCollection name rules, which fall back to a case-insensitive
        /// match when no exact match exists.
        /// </summary>
        public int GetOrdinal(string name)
        {
            return m_datatable.Columns[name].Ordinal;
        }



        internal DateTime StartTimeLocal
        {
            get { return dtStart; }
        }

        internal DateTime EndTimeLocal
        {
            get { return dtEnd; }
        }

        /// <summary>
        /// Setting a UTC bound does not update dtStart or dtEnd; SetTimesLocal has to be called for
        /// the local pair to follow.
        /// </summary>
        internal DateTime StartTimeUtc
        {
            get { return dtStartUtc; }
            set { dtStartUtc = value; }
        }

        internal DateTime EndTimeUtc
        {
            get { return dtEndUtc; }
            set { dtEndUtc = value; }
        }

        /// <summary>
        /// Derives the local bounds from the UTC pair. LoadDataset calls it right after
        /// SetScheduleTimeFrame so that both pairs agree.
        /// </summary>
        private void SetTimesLocal()
        {
            dtStart = currentTimeZone.ToLocalTime(dtStartUtc);
            dtEnd = currentTimeZone.ToLocalTime(dtEndUtc);

        }
        /// <summary>
        /// The reverse direction: explicit STARTTIME and ENDTIME values are taken as local times of
        /// the chosen zone, and this derives their UTC bounds.
        /// </summary>
        private void SetTimesUtc()
        {
            dtStartUtc = currentTimeZone.ToUniversalTime(dtStart);
            dtEndUtc = currentTimeZone.ToUniversalTime(dtEnd);
        }

        /// <summary>
        /// Report types are checked as a chain of independent if statements, not else-if. Any
        /// exception is logged, both health flags are released, and the exception is rethrown to
        /// the caller.
        /// </summary>
        public void LoadDataset()
        {
            try { 
            DsDataParameter p = m_parameters.GetByName("@REPORTTYPE");
            this.sReportType = p.Value.ToString();

            // A fresh DataSet per load, so tables from an earlier load on the same reader are not
            // carried over.
            m_dataset = new System.Data.DataSet();
            // These first four report types need no run reference. They are handled before
            // @reportrunref is read, and when that parameter is absent LoadDataset returns right
            // after them.
            if (sReportType == "HT_NODEGROUPLIST")
            {
                // Report Nodegroup list
                AttrVector groups = new AttrVector();
                groups.Add(-1);
                groups.Add(-2);
                groups.Add(-3);
                groups.Add(-8);
                groups.Add(-9);
                groups.Add(-10);
                getGroups(groups);
            }

            if (sReportType == "HT_MOGROUPLIST")
            {
                // Report MOgroup list
                AttrVector groups = new AttrVector();
                groups.Add(-6);
                groups.Add(-7);
                getGroups(groups);
            }


            if (sReportType == "HT_PROPERTYLIST")
            {
                //property list
                getProperties();
            }

            if (sReportType == "HISTORY")
            {
                // Graph history by designed report
                getHistoryByDesign();
            }

            p = m_parameters.GetByName("@reportrunref");
            if (p == null) return;

            sTmpValue = p.Value.ToString();
            // A non-numeric reference throws FormatException, which the outer catch logs and
            // rethrows.
            iReportId = Convert.ToInt32(sTmpValue);

            // When @uuid is present but empty, no load message is logged at all; only the
            // missing-parameter case takes the else branch.
            p = m_parameters.GetByName("@uuid");
            if (p != null)
            {
                if (p.Value.ToString() != "")
                {
                    reportuuid = new Guid(p.Value.ToString());
                    logfile.infoLog("LoadDataset " + sReportType + " with reportrunref " + iReportId.ToString() + " and UUID " + reportuuid.ToString() + " on " + this.srv.ToString() + " " + nmdbsrvname, LOG_CAT, "LoadDataset", 0);
                }
            }
            else logfile.infoLog("LoadDataset " + sReportType + " with reportrunref " + iReportId.ToString() + " on " + this.srv.ToString() + " " + nmdbsrvname, LOG_CAT, "LoadDataset", 0);

            pParamList = new AttrVector();
            // pParamList is an out argument, so afterwards it holds the list produced by
            // getRunParameterFromDB.
            getRunParameterFromDB(iReportId, out pParamList, reportuuid);

            string tmpstr = String.Empty;
            // An empty timezoneid falls back to the user's zone id from GetUserTimeZoneId; any
            // other value must be an integer string.
            getRunParameter("timezoneid", out tmpstr, pParamList);
            int timezoneid = 0;
            if (tmpstr == "")
                timezoneid = GetUserTimeZoneId();
            else
                timezoneid = Convert.ToInt32(tmpstr);

            // Placed before the time-frame code, because the conversions below go through
            // currentTimeZone.
            SetTimeZoneInformation(timezoneid);

            // If EXECTIME is present, the frame comes from SCHEDULETIME. When EXECTIME is present
            // but SCHEDULETIME is missing, this method sets neither the local nor the UTC bounds.
            if (getRunParameter("EXECTIME", out sExecTimeFrame, pParamList))
            {
                if (getRunParameter("SCHEDULETIME", out sTmpValue, pParamList))
                {
                    SetScheduleTimeFrame(sTmpValue);
                    SetTimesLocal();
                }

            }
            else
            {

                // A missing value, or "snapshot" in any letter case, falls back to the fixed
                // DateTime built here. Any other text must match the de-DE format, or
                // DateTime.Parse throws.
                if (!getRunParameter("STARTTIME", out sTmpValue, pParamList))
                    this.dtStart = new DateTime(2000, 1, 1);
                else
                    if (sTmpValue.ToLower() == "snapshot")
                        this.dtStart = new DateTime(2000, 1, 1);
                    else
                        this.dtStart = DateTime.Parse(sTmpValue, this.culture);

                if (!getRunParameter("ENDTIME", out sTmpValue, pParamList))
                    this.dtEnd = new DateTime(2000, 1, 1);
                else
                    if (sTmpValue.ToLower() == "snapshot")
                        this.dtEnd = new DateTime(2000, 1, 1);
                    else
                        this.dtEnd = DateTime.Parse(sTmpValue, this.culture);

                // The explicit bounds were parsed as local times, so their UTC counterparts are
                // derived only after both are known.
                SetTimesUtc();
            }

            // For example, dispCharts0 = "0" sets maxNHistValues to 10; any other value, or a
            // missing parameter, leaves it unchanged.
            if (getRunParameter("dispCharts0", out sTmpValue, pParamList))
                if (sTmpValue == "0")
                    this.maxNHistValues = DsDataReader.N_AGGREGATION_ONLY;

            // These run once for every report type dispatched below, after the time zone and the
            // time frame are settled.
            SetGlobalVariables();
            AssignStaticPropertyId2Unit();
            if (sReportType == "HT_AVAILSTAT")
            {
                GetReportData(3 /*NODE*/, 4 /*AVAILABILITY*/);
            }

            if (sReportType == "HT_AVAILSUM")
            {
                GetAvailSum();
            }

            if (sReportType == "HT_AVAILGRPDWNMAINT")
            {
                GetGrpAvailUpDownTable();
            }

            if (sReportType == "HT_AVAILDETAIL")
            {
                this.GetAvailDetail();
            }

            if (sReportType == "HT_SLMAVAILSTAT")
            {
                GetReportData(3 /*NODE*/, 4 /*AVAILABILITY*/);
            }

            if (sReportType == "HT_SLMAVAILSUM")
            {
                this.GetSLMAvailSum();
            }

            if (sReportType == "HT_SLMAVAILGRPDWNMAINT")
            {
                GetGrpAvailUpDownTable();
            }

            if (sReportType == "HT_SLMAVAILDETAIL")
            {
                this.getSLMAvailDetail();
            }

            if (sReportType == "HT_SLMGRPAVLPERCENTAGE")
            {
                this.GetSLMGrpAvlPercentage();
            }

            // The text after the 14-character prefix is the interface id. For example,
            // "HT_AVAILPERFMO12" calls GetAvailMODynPerf(12). The length check keeps a bare prefix
            // out of this branch, and a non-numeric suffix throws.
            if ((sReportType.Length > 14) && (sReportType.Substring(0, 14) == "HT_AVAILPERFMO"))
            {
                // Property interface avail and perf chart
                int interfaceid = Convert.ToInt32(sReportType.Substring(14, sReportType.Length - 14));
                GetAvailMODynPerf(interfaceid);
            }

            // The flag is true for the summary variant and false for the priorities variant.
            if (sReportType == "HT_SLMTICKETSUM")
            {
                getSLMTicketData(true);
            }
            if (sReportType == "HT_SLMTICKETPRIORITIES")
            {
                getSLMTicketData(false);
            }

            // The day, week and month variants pass 0, 1 and 2.
            if (sReportType == "HT_BUSTRAFFICDAY")
            {
                GetBusAvailFrameTraffic(0);
            }

            if (sReportType == "HT_BUSTRAFFICWEEK")
            {
                GetBusAvailFrameTraffic(1);
            }

            if (sReportType == "HT_BUSTRAFFICMONTH")
            {
                GetBusAvailFrameTraffic(2);
            }

            if (sReportType == "HT_BUSTRAFFICLIGHT")
            {
                GetBusAvailTrafficLight();
            }

            if (sReportType == "HT_BUSSTAT")
            {
                GetReportData(1, 6);
            }

            if (sReportType == "HT_AVAILBUSCHART")
            {
                GetBusAvailUpDownChart();
            }

            if (sReportType == "HT_AVAILBUSTABLE")
            {
                GetBusAvailUpDownTable();
            }

            if (sReportType == "HT_AVAILBUSDETAIL")
            {
                GetBusDetail();
            }
            if (sReportType == "NF_REPORTSTAT")
            {
                GetReportData(1/*_TOTAl_NETWORK*/, 3/*_AVAILABILITY_BAND_*/);
            }

            // Across the NF_ROUTERSTAT, NF_PROTOCOL and NF_APPLICATION families, the SUM variant
            // passes true and the plain variant passes false.
            if (sReportType == "NF_ROUTERSTAT")
            {
                NF_ROUTERSTAT(false);
            }

            if (sReportType == "NF_SINGLEROUTERDEV")
            {
                NF_SINGLEROUTERDEV();
            }

            if (sReportType == "NF_ROUTERSTATSUM")
            {
                NF_ROUTERSTAT(true);
            }

            if (sReportType == "NF_PROTOCOL")
            {
                NF_PROTOCOL(false);
            }
            if (sReportType == "NF_PROTOCOLSUM")
            {
                NF_PROTOCOL(true);
            }

            if (sReportType == "NF_APPLICATION")
            {
                NF_APPLICATION(false);
            }
            if (sReportType == "NF_APPLICATIONSUM")
            {
                NF_APPLICATION(true);
            }

            if (sReportType == "NF_TOPNPORT")
            {
                NF_TOPNPORT();
            }

            if (sReportType == "NF_TOPNTALKER")
            {
                NF_TOPNTALKER();
            }

            if (sReportType == "NF_IFSUMMARY")
            {
                NF_IFSUMMARY();
            }

            if (sReportType == "NF_IFDEVELOP")
            {
                NF_IFDEVELOP();
            }

            if (sReportType == "NF_IF2IFMATRIX")
            {
                NF_IF2IFMATRIX();
            }

            if (sReportType == "NF_IF2IFDEVELOP")
            {
                NF_IF2IFDEVELOP();
            }

            if (sReportType == "HT_ALLSINGLE")
            {
                GetPropertiesSetSingle();
            }

            if (sReportType == "NI_STAT")
            {
                GetReportData(4, 5);
            }

            if (sReportType == "NI_LIST")
            {
                GetNodeInventory();
            }

            if (sReportType == "HT_GROUPLIST")
            {
                GetGroupList();
            }

            if (sReportType == "HT_REPORTSTAT")
            {
                GetReportData(1, 1);
            }

            if (sReportType == "HT_REPORTSTATGROUP")
            {
                GetReportData(2, 2);
            }

            // Across the PERF, RESP, SEQ and PROP families, the SINGLE variants pass 1 and the
            // GROUP variants pass 2.
            if (sReportType == "HT_PERFSINGLE")
            {
                GetPerformanceDataSetSingle(1);
            }

            if (sReportType == "HT_PERFGROUP")
            {
                GetPerformanceDataSetSingle(2);
            }

            if (sReportType == "HT_PERFSINGLESUM")
            {
                GetPerformanceDataSetSum(1);
            }

            if (sReportType == "HT_PERFGROUPSUM")
            {
                GetPerformanceDataSetSum(2);
            }

            if (sReportType == "HT_RESPSINGLE")
            {
                GetResponseDataSetSingle(1);
            }

            if (sReportType == "HT_RESPGROUP")
            {
                GetResponseDataSetSingle(2);
            }

            if (sReportType == "HT_RESPSINGLESUM")
            {
                GetResponseDataSetSum(1);
            }
            if (sReportType == "HT_RESPGROUPSUM")
            {
                GetResponseDataSetSum(2);
            }

            if (sReportType == "HT_SEQSINGLESUM")
            {
                GetSequenceDataSetSum(1);
            }

            if (sReportType == "HT_SEQGROUPSUM")
            {
                GetSequenceDataSetSum(2);
            }

            if (sReportType == "HT_PROPSINGLESUM")
            {
                GetPropertyDataSetSum(1);
            }

            if (sReportType == "HT_PROPGROUPSUM")
            {
                GetPropertyDataSetSum(2);
            }

            if (sReportType == "HT_SEQSINGLE")
            {
                GetSequenceDataSetSingle(1);
            }

            if (sReportType == "HT_SEQGROUP")
            {
                GetSequenceDataSetSingle(2);
            }

            if (sReportType == "HT_PROPSINGLE")
            {
                GetPropertyDataSet(1);
            }

            if (sReportType == "HT_PROPGROUP")
            {
                GetPropertyDataSet(2);
            }

            // Polls once per second until the static allowSeqHealth2Proceed flag is true. The
            // HT_HEALTHDETAIL branch sets it after GetHealthDetail, and the catch block sets it
            // after a failed load.
            if (sReportType == "HT_PROPSEQHEALTH")
            {
                while (!allowSeqHealth2Proceed)
                {
                    System.Threading.Thread.Sleep(1000);
                }

                // healthIdList is passed without its last character. When it is empty, an empty
                // string is passed instead, which also avoids a negative Substring length.
                if (healthIdList.Length > 0)
                {
                    GetPropertyDataSetSingle(healthIdList.Substring(0, healthIdList.Length - 1));
                }
                else
                {
                    GetPropertyDataSetSingle("");
                }
                // Clearing the flag makes the next HT_PROPSEQHEALTH reader wait again until
                // another HT_HEALTHDETAIL load finishes.
                lock (this)
                {
                    DsDataReader.allowSeqHealth2Proceed = false;
                }
            }

            if (sReportType == "HT_PROPSEQSINGLE")
            {
                GetPropertyDataSetSingle();
            }

            // The prefix "HT_PROPSEQ" is 10 characters long. The next 6 characters are the
            // destination and the node id starts at index 16. HT_PROPSEQHEALTH and
            // HT_PROPSEQSINGLE are exactly 16 characters long, so they never reach this branch.
            if ((sReportType.Length > 16) && (sReportType.Substring(0, 10) == "HT_PROPSEQ"))
            {
                int iNodeid = Convert.ToInt32(sReportType.Substring(16, sReportType.Length - 16));
                string sPropertyDestination = sReportType.Substring(10, 6);
                GetPropertyDataSetSingle(iNodeid, sPropertyDestination);
            }

            if (sReportType == "HT_NODESWITHMOPROPERTIES")
            {
                GetNodesWithMOProperties();
            }


            // Both flags are cleared before GetHealthDetail, so waiting HT_PROPSEQHEALTH and
            // HT_HEALTHAVG readers keep polling until it completes. They are set again afterwards,
            // or by the catch block if it throws.
            if (sReportType == "HT_HEALTHDETAIL")
            {
                lock (this)
                {
                    DsDataReader.allowSeqHealth2Proceed = DsDataReader.allowAvgHealth2Proceed = false;
                }
                GetHealthDetail();
                lock (this)
                {
                    DsDataReader.allowSeqHealth2Proceed = DsDataReader.allowAvgHealth2Proceed = true;
                }
            }

            // Waits in the same way for allowAvgHealth2Proceed, then clears it after getHealthAvg,
            // so each HT_HEALTHDETAIL load releases one pass.
            if (sReportType == "HT_HEALTHAVG")
            {
                while (!allowAvgHealth2Proceed)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                this.getHealthAvg();
                lock (this)
                {
                    allowAvgHealth2Proceed = false;
                }
            }

            // The suffix after the 12-character prefix is the aggregation argument. For example,
            // "HT_SLMDETAIL3" calls getSLMDetail(3). The bare type fails the length check and gets
            // 2 from the next branch.
            if (sReportType.Length > 12 && sReportType.Substring(0, 12) == "HT_SLMDETAIL")
            {
                int aggrfkt = Convert.ToInt32(sReportType.Substring(12, sReportType.Length - 12));
                getSLMDetail(aggrfkt);
            }

            if (sReportType == "HT_SLMDETAIL")
            {
                getSLMDetail(2);
            }

            // Same scheme with a 15-character prefix, but here a bare "HT_SLMRECDETAIL" matches
            // nothing.
            if (sReportType.Length > 15 && sReportType.Substring(0, 15) == "HT_SLMRECDETAIL")
            {
                int aggrfkt = Convert.ToInt32(sReportType.Substring(15, sReportType.Length - 15));
                getSLMDetailRecursive(aggrfkt);
            }

            if (sReportType == "HT_SLMCAPTION")
            {
                getSLMCaption(iReportId);
            }

            // The three logo report types differ only in the slot name passed to getBinaryImage.
            if (sReportType == "HT_LOGO_PAGE_HEADER")
            {
                getBinaryImage(iReportId, "LOGO_PAGE_HEADER");
            }

            if (sReportType == "HT_LOGO_FRONT_PAGE")
            {
                getBinaryImage(iReportId, "LOGO_FRONT_PAGE");
            }

            if (sReportType == "HT_LOGO_PAGE_FOOTER")
            {
                getBinaryImage(iReportId, "LOGO_PAGE_FOOTER");
            }

            if (sReportType == "HT_PROPERTYCAPTION")
            {
                getCaptionsPropertyReport(iReportId);
            }

            if (sReportType == "HT_INVENTORYHISTORYLIST")
            {
                // obj_type must be an integer string; an empty value makes Convert.ToInt32 throw
                // FormatException.
                getRunParameter("obj_type", out tmpstr, pParamList);
                GetHistoryList(Convert.ToInt32(tmpstr));
            }

            if (sReportType == "HT_INVENTORYCAPTION")
            {
                getInventoryCaption(iReportId);
            }

            // The overview report types below hand the whole reader to a helper class.
            if (sReportType == "HT_LICENSEOVERVIEW")
            {
                DsLicenseReporting.getLicenseOverviewDataSet(this);
            }

            if (sReportType == "HT_SCHEDULESERVER_APP_TASK_OVERVIEW")
            {
                DsScheduleServerReporting.getApplicationTaskOverviewDataSet(this);
            }

            if (sReportType == "HT_SCHEDULESERVER_SCHEDULE_TASK_OVERVIEW")
            {
                DsScheduleServerReporting.getScheduleTaskOverviewDataTable(this);
            }

            if (sReportType == "HT_USER_OVERVIEW")
            {
                DsUserReporting.getUserOverviewDataSet(this);
            }
            if (sReportType == "HT_PROFILE_OVERVIEW")
            {
                DsUserReporting.getProfileOverviewDataSet(this);
            }

            if (sReportType == "HT_SQLSERVER_OVERVIEW")
            {
                DsDatabaseReporting.getSQLServerOverviewDataSet(this);

            }

            if (sReportType == "HT_DATABASES_OVERVIEW")
            {
                DsDatabaseReporting.getDatabasesOverviewDataSet(this);
            }

            if (sReportType == "HT_DEFAULT_SETTINGS_OVERVIEW")
            {
                DsDefaultSettingsReporting.getDefaultSettingsOverviewDataSet(this);
            }

            if (sReportType == "HT_POLLSERVER_OVERVIEW")
            {
                DsPolicyManagerReporting.getPollServerOverviewDataSet(this);
            }

            if (sReportType == "HT_POLLTEMPLATES_OVERVIEW")
            {
                DsPolicyManagerReporting.getPollTemplatesOverviewDataSet(this);

            }

            if (sReportType == "HT_MOTEMPLATES_OVERVIEW")
            {
                DsPolicyManagerReporting.getMOTemplatesOverviewDataSet(this);
            }

            if (sReportType == "HT_NODETEMPLATES_OVERVIEW")
            {
                DsPolicyManagerReporting.getNodeTemplatesOverviewDataSet(this);


            }

            if (sReportType == "HT_NODEGROUP_NODETEMPLATES_OVERVIEW")
            {
                DsPolicyManagerReporting.getNodeGroupNodeTemplatesOverviewDataSet(this);
            }

            if (sReportType == "HT_CLASS_NODETEMPLATES_OVERVIEW")
            {
                DsPolicyManagerReporting.getClassNodeTemplatesOverviewDataset(this);
            }

            if (sReportType == "HT_MOGROUP_MOTEMPLATES_OVERVIEW")
            {
                DsPolicyManagerReporting.getMOGroupMOTemplatesOverviewDataSet(this);
            }

            if (sReportType == "HT_CLASS_MOTEMPLATES_OVERVIEW")
            {
                DsPolicyManagerReporting.getClassMOTemplatesOverviewDataSet(this);
            }

            // A new DsEventReporting is built for each call and receives this reader.
            if (sReportType == "HT_EVENT_CORRELATION_OVERVIEW")
            {
                DsEventReporting dER = new DsEventReporting(this);
                dER.getEventCorrelationOverviewDataset();
            }

            if (sReportType == "HT_EVENTFILTER")
            {
                DsEventReporting dER = new DsEventReporting(this);
                dER.getEventFilterDataset();
            }

            if (sReportType == "HT_EVENTS")
            {
                DsEventReporting dER = new DsEventReporting(this);
                dER.getEventsDataSet();
            }

            if (sReportType == "HT_MANAGEDOBJECTINSTANCES")
            {
                this.getManagedObjectInstances();
            }

            if (sReportType == "HT_REPORTS_GENERATED_OVERVIEW")
            {
                DsReportsReporting dRR = new DsReportsReporting(this);
                dRR.getReportsOverviewDataset();
            }

            if (sReportType == "HT_DISCOVERYSCAN_OVERVIEW")
            {
                DsDiscoveryReporting.getDiscoveryScanOverviewDataSet(this);
            }

            if (sReportType == "HT_DISCOVERY_CONFIGURATION_OVERVIEW")
            {
                DsDiscoveryReporting.getDefaultConfigurationOverviewDataSet(this);
            }

            if (sReportType == "HT_DISCOVERYSCAN_MONITOR_OVERVIEW")
            {
                DsDiscoveryReporting.getDiscoveryScanMonitorOverviewDataSet(this);
            }

            if (sReportType == "HT_AVAILMATRIX")
            {
                this.getAvailMatrix();
            }

            if (sReportType == "HT_NEIGHBOURS")
            {
                this.getNeighbours();
            }

            if (sReportType == "HT_NODEDETAILS")
            {
                this.getNodeDetails();
            }

            if (sReportType == "HT_ALLNODES")
            {
                this.getAllNodes();
            }

            }
        catch (Exception ex)
            {
                // The flags are released before rethrowing, so readers polling in the health
                // branches are not left waiting on a load that failed.
                logfile.errorLog(ex.ToString(), LOG_CAT, "LoadDataset", 0);
                DsDataReader.allowAvgHealth2Proceed = DsDataReader.allowSeqHealth2Proceed = true;
                throw ex;
            }
        }

        /// <summary>
        /// Lists nodes filtered by cost center, location and department taken from the run
        /// parameters. Any filter whose parameter is empty is passed to Node.getAllNodes as 0.
        /// </summary>
        private void getAllNodes()
        {
            int cc, loc, dept;
            string tmpstr;

            getRunParameter("costcenterref", out tmpstr, pParamList);
            if (tmpstr != "")
                cc = Convert.ToInt32(tmpstr);
            else
                cc = 0;

            getRunParameter("locationref", out tmpstr, pParamList);
            if (tmpstr != "")
                loc = Convert.ToInt32(tmpstr);
            else
                loc = 0;

            getRunParameter("departmentref", out tmpstr, pParamList);
            if (tmpstr != "")
                dept = Convert.ToInt32(tmpstr);
            else
                dept = 0;

            // The column names and types set here are what FieldCount, GetName and GetFieldType
            // report for this report type.
            this.m_datatable = new DataTable("HT_ALLNODES");
            this.m_datatable.Columns.Add("P_ID", typeof(Int32));
            this.m_datatable.Columns.Add("P_NAME", typeof(String));
            this.m_datatable.Columns.Add("P_TITLE", typeof(String));
            this.m_datatable.Columns.Add("P_DESCRIPTION", typeof(String));
            this.m_datatable.Columns.Add("P_CLASS", typeof(String));
            this.m_datatable.Columns.Add("P_POLLADDRESS", typeof(String));
            this.m_datatable.Columns.Add("P_MACADDRESS", typeof(String));
            this.m_datatable.Columns.Add("P_GROUPS", typeof(String));
            this.m_datatable.Columns.Add("P_DEPARTMENT", typeof(String));
            this.m_datatable.Columns.Add("P_LOCATION", typeof(String));
            this.m_datatable.Columns.Add("P_FUNCTIONGROUP", typeof(String));
            this.m_datatable.Columns.Add("P_COSTCENTER", typeof(String));

            // One row per node returned, in the order of the returned list.
            List<Node> nodeList = Node.getAllNodes(this.srv, loc, cc, dept);
            foreach (Node node in nodeList)
            {
                m_dataRow = m_datatable.NewRow();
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

            // The table is added and the enumerator created only after all rows exist, so Read
            // walks the complete set.
            this.m_dataset.Tables.Add(this.m_datatable);
            m_ie = m_datatable.Rows.GetEnumerator();
        }

        private void getManagedObjectInstances()
        {
            try { 
                this.m_datatable = new DataTable("HT_MANAGEDOBJECTINSTANCES");
                this.m_datatable.Columns.Add("P_ID", typeof(Int32));
                this.m_datatable.Columns.Add("P_NAME", typeof(String));
                this.m_datatable.Columns.Add("P_DESCRIPTION", typeof(String));
                this.m_datatable.Columns.Add("P_TITLE", typeof(String));
                this.m_datatable.Columns.Add("P_AUTONAME", typeof(String));
                this.m_datatable.Columns.Add("P_SPEED", typeof(String));
                this.m_datatable.Columns.Add("P_CONNECTOR", typeof(String));
                this.m_datatable.Columns.Add("P_DUPLEX", typeof(String));
                this.m_datatable.Columns.Add("P_VLAN", typeof(String));
                this.m_datatable.Columns.Add("P_NODEID", typeof(Int32));
                this.m_datatable.Columns.Add("P_NODETITLE", typeof(String));
                this.m_datatable.Columns.Add("P_MOGROUPS", typeof(String));
                this.m_datatable.Columns.Add("P_PROPERTYID", typeof(Int32));
                this.m_datatable.Columns.Add("P_PROPERTYNAME", typeof(String));
                this.m_datatable.Columns.Add("P_PROPERTYVALUE", typeof(String));
                this.m_datatable.Columns.Add("P_PROPERTYRAWVALUE", typeof(Double));
                this.m_datatable.Columns.Add("P_PROPERTYDISPLAYVALUE", typeof(String));
                this.m_datatable.Columns.Add("P_PROPERTYMOTYPE", typeof(String));
                this.m_datatable.Columns.Add("P_PROPERTYMOTYPEID", typeof(Int32));

                int cc, loc, dept;
                string tmpstr;
                bool bSoftwareInstalled = true;
                AttrVector nodeIdList = new AttrVector();
                DsDataParameter p;
                // A DBNull @nodeid is skipped; a present value must convert to an integer.
                p = m_parameters.GetByName("@nodeid");
                if (p != null)
                    if (!Convert.IsDBNull(p.Value))
                    {
                        int nodeid = Convert.ToInt32(p.Value);
                        nodeIdList.Add(nodeid);
                    }

                // @SoftwareInstalled stays true unless the parameter is present and non-null.
                p = m_parameters.GetByName("@SoftwareInstalled");
                if (p != null)
                    if (!Convert.IsDBNull(p.Value))
                        bSoftwareInstalled = Convert.ToBoolean(p.Value);

                getRunParameter("costcenterref", out tmpstr, pParamList);
                if (tmpstr != "")
                    cc = Convert.ToInt32(tmpstr);
                else
                    cc = 0;

                getRunParameter("locationref", out tmpstr, pParamList);
                if (tmpstr != "")
                    loc = Convert.ToInt32(tmpstr);
                else
                    loc = 0;

                getRunParameter("departmentref", out tmpstr, pParamList);
                if (tmpstr != "")
                    dept = Convert.ToInt32(tmpstr);
                else
                    dept = 0;

                string listOfidsByHost = "";
                getRunParameter("IDLIST", out listOfidsByHost, pParamList);
                // IDLIST holds one or more comma-separated node ids.
                if (listOfidsByHost != "")
                    foreach (string idByHost in listOfidsByHost.Split(','))
                        nodeIdList.Add(Convert.ToInt32(idByHost));

                // Filtered nodes are added only when at least one filter is non-zero. Contains
                // keeps them from duplicating ids already taken from @nodeid or IDLIST, but ids
                // from those two sources are not checked against each other.
                if (loc != 0 || cc != 0 || dept != 0)
                {
                    List<Node> nodeList = Node.getAllNodes(this.srv, loc, cc, dept);
                    foreach (Node node in nodeList)
                    {
                        if (!nodeIdList.Contains(node.Id))
                        {
                            nodeIdList.Add(node.Id);
                        }
                    }
                }
                // Display ranges are loaded just before the instances are fetched; the reader
                // itself is passed to that fetch, and DisplayRanges exposes the ranges.
                loadDisplayRanges();
                List<ManagedObjectInstance> monodeList = ManagedObjectInstance.getManagedObjectInstances(this ,nodeIdList, bSoftwareInstalled);
                      foreach (ManagedObjectInstance moNode in monodeList)
                {
                    foreach (ManagedObjectProperty property in moNode.Properties)
                    {
                        // The instance columns repeat on every property row, so an instance with
                        // three properties yields three rows. An instance with no properties
                        // yields none.
                        m_dataRow = m_datatable.NewRow();
                        m_dataRow["P_ID"] = moNode.Id;
                        m_dataRow["P_NAME"] = moNode.Name;
                        m_dataRow["P_DESCRIPTION"] = moNode.Description;
                        m_dataRow["P_TITLE"] = moNode.Title;
                        m_dataRow["P_AUTONAME"] = moNode.AutoName;
                        m_dataRow["P_SPEED"] = moNode.Speed;
                        m_dataRow["P_CONNECTOR"] = moNode.Connector;
                        m_dataRow["P_DUPLEX"] = moNode.Duplex;
                        m_dataRow["P_VLAN"] = moNode.Vlan;
                        m_dataRow["P_NODEID"] = moNode.NodeId;
                        m_dataRow["P_NODETITLE"] = moNode.NodeTitle;
                        m_dataRow["P_MOGROUPS"] = moNode.MoGroups;
                        m_dataRow["P_PROPERTYID"] = property.Id;
                        m_dataRow["P_PROPERTYNAME"] = property.Property;
                        m_dataRow["P_PROPERTYVALUE"] = property.Value;
                        m_dataRow["P_PROPERTYRAWVALUE"] = property.RawValue;
                        m_dataRow["P_PROPERTYMOTYPE"] = property.MoType;
                        m_dataRow["P_PROPERTYMOTYPEID"] = property.MoTypeId;
                        m_dataRow["P_PROPERTYDISPLAYVALUE"] = property.DisplayValue;
                        m_datatable.Rows.Add(m_dataRow);
                    }

                }

                // As in getAllNodes, the enumerator is created only after the table is complete.
                this.m_dataset.Tables.Add(this.m_datatable);
                m_ie = m_datatable.Rows.GetEnumerator();
            }
            catch(Exception ex)
            {
                logfile.errorLog(ex.ToString(),LOG_CAT,"getManagedObjectInstances()",0);
                throw ex;
            }
        }

        /// <summary>
        /// Replaces _displayRanges with a fresh query result on every call.
        /// </summary>
        private void loadDisplayRanges()
        {
            AttrGetFilter displaRangesFilter = new AttrGetFilter();
            displaRangesFilter.ObjectType = 9789;
            // The two sort keys are added in this order: range start first, then associated
            // property id.
            displaRangesFilter.add_to_sortlist(NmCl_DisplayRangeManager.DISPLAYRANGE_FROM);
            displaRangesFilter.add_to_sortlist(NmCl_DisplayRangeManager.ASSOCIATEDPROPERTYID);
            _displayRanges = this.srv.get(displaRangesFilter);
        }

    }

}
