/*
 * Builds the netflow report tables of the data reader. Each method reads a router id from the
 * IDLIST run parameter and gets that router's reference and netflow version from
 * getRouterIdentification. It then queries srv on a per-router object whose type is resolved by
 * name through getDynamicO, limited to StartTimeUtc through EndTimeUtc and joined to lookup
 * objects for names and descriptions. The results are copied row by row into a new DataTable.
 * Every method writes the shared fields m_datatable and m_dataRow, adds its table to m_dataset and
 * points m_ie at that table's rows, so m_ie enumerates the table from the latest call.
 */
using System;
using System.Data;
using NMDB;
using Microsoft.ReportingServices.Interfaces;
using Microsoft.ReportingServices.DataProcessing;
using Microsoft.Win32;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    public partial class DsDataReader : Microsoft.ReportingServices.DataProcessing.IDataReader
    {
		#region NF_QUERIES
        /// <summary>
        /// NF_PROTOCOL
        /// </summary>
        private void NF_PROTOCOL(Boolean bSummary)
		{
            // get and fp query the per-router netflow object and hold its time condition; get_p
            // and fp_p describe the protocol lookup joined onto it and its optional id condition.
            AttrGetFilter get_p = new AttrGetFilter();
            AttrCndFilter fp_p = new AttrCndFilter();
            AttrGetFilter get = new AttrGetFilter();
            AttrCndFilter fp = new AttrCndFilter();
			int dyno;
			String strName;
			String strID;
			int iRouterID;
			int iRouterRef;
			int iNetflowVer;

			strID = "";
			// IDLIST must hold a single integer: Convert.ToInt32 throws FormatException on a comma
			// list or other non-numeric text, so a multi-router selection fails here before any
			// query runs.
			getRunParameter("IDLIST", out strID, pParamList);
			iRouterID = Convert.ToInt32(strID);
			iRouterRef = 0;
			iNetflowVer = 0;
			strName = "";
			dyno = 0;
			// Fills iRouterRef and iNetflowVer for this router; the netflow version both gates the
			// query below and becomes part of the object name.
			getRouterIdentification(iRouterID, out iRouterRef, out iNetflowVer);

            //get total traffic
            Int64 iTotalTraffic = getTotalRouterTraffic();

			// Every column is created up front, so the schema does not depend on the branch taken.
			// Columns a branch does not set stay DBNull: P_TIMESTAMP in summary mode, and the min,
			// max and traffic columns in detail mode.
			m_datatable = new DataTable("NF_PROTOCOL");
			m_datatable.Columns.Add("P_NAME", typeof(System.String));
			m_datatable.Columns.Add("P_TIME", typeof(System.Int32));
            m_datatable.Columns.Add("P_PROTOCOL", typeof(System.Int32));
			m_datatable.Columns.Add("P_TIMESTAMP", typeof(System.DateTime));
            m_datatable.Columns.Add("P_DESCR", typeof(System.String));
            m_datatable.Columns.Add("P_OCTETS", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_MAX", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_MIN", typeof(Int64));
            m_datatable.Columns.Add("P_TRAFFIC", typeof(Int64));
            m_datatable.Columns.Add("P_COMPRESS", typeof(System.Boolean));

			// A router id or netflow version of zero or less skips the query, but the empty table
			// is still added, so the report gets its columns with no rows.
			if (iRouterID > 0 && iNetflowVer > 0)
			{
				// The object name is built from the netflow version and router id, so each router
				// and version reads its own recorded table.
				strName = "Netflow_TopNProtocol_" + iNetflowVer + "_" + iRouterID;
				// The resolved number becomes get.ObjectType, the object type the main query reads
				// from.
				dyno = getDynamicO(strName);

                get.ObjectType = dyno;
                // fp holds the conditions on the main object; here NS_TIME must lie between the
                // UTC start and end of the report.
                fp[(int)NsAttributes.NS_TIME].range(StartTimeUtc, EndTimeUtc);
                get_p.ObjectType = (int)NsObjects.NSO_IP_PROTOCOL;
                strID = "";
                getRunParameter("PROTIDLIST", out strID, pParamList);
                // "All" or an empty value leaves fp_p without an id condition, so every protocol
                // joins. Otherwise a list such as "3,5" becomes the vector [3, 5], and only
                // protocols whose NS_ID is in it match. Each entry goes through Convert.ToInt32,
                // so an empty entry, as in "3,,5", throws FormatException.
                if (strID != "All" && strID != "")
                {
                    AttrVector v = new AttrVector();
                    String[] sArray = strID.Split(',');
                    // GetUpperBound(0) is Length - 1, so the inclusive bound visits every entry,
                    // including the last.
                    for (int i = 0; i <= sArray.GetUpperBound(0); i++)
                        v.push_back(Convert.ToInt32(sArray[i]));
                    fp_p[(int)NsAttributes.NS_ID].eq(v);
                }
                // Asks the joined protocol objects for NS_NAME and NS_DESCR, the two values the
                // loop copies into P_NAME and P_DESCR.
                get_p.Props((int)NsAttributes.NS_NAME, new ValueType[] { 
                    (int)NsAttributes.NS_DESCR});

                // Orders results by protocol and then by time, both ascending, before they reach
                // the compress step.
                get.add_to_sortlist((int)NsAttributes.NS_PROTOCOL, SORT.AS);
                get.add_to_sortlist((int)NsAttributes.NS_TIME, SORT.AS);
                // Joins each traffic object to the protocol lookup by its NS_PROTOCOL value, with
                // fp_p as the lookup condition. Matches are stored on each result under
                // HND_NSPROTOCOL_NODE, the handle the loop reads back.
                get.join((int)NsAttributes.HND_NSPROTOCOL_NODE,
                    (int)NsAttributes.NS_PROTOCOL, get_p, 1, fp_p, true);

                // A single server call runs the main query together with the joined lookup and
                // returns a vector of AttrObject rows.
                AttrVector results = srv.get(get, fp);
                AttrVector dcResult;
                Boolean bCompressed = false;
                // Summary mode uses CompressRouterResultSum, and its rows must carry NF_OCTETS_MAX
                // and NF_OCTETS_MIN because the summary branch casts them. Detail mode uses
                // CompressRouterResult. Either call reports through bCompressed, and that one flag
                // is written to every row.
                if (bSummary)
                    dcResult = CompressRouterResultSum(results, (int)NsAttributes.NS_PROTOCOL, out bCompressed);
                else
                    dcResult = CompressRouterResult(results, (int)NsAttributes.NS_PROTOCOL, out bCompressed);

                Int64 iMax = 0;
                Int64 iMin = 0;
                Int64 iSum = 0;
                AttrVector av;
                AttrObject o2;
				// Writes one DataTable row per compressed result; an empty result leaves the table
				// with its columns and no rows.
				foreach (AttrObject o1 in dcResult)
				{
					m_dataRow = m_datatable.NewRow();
                    // Only the first joined protocol object supplies the name and description.
                    av = (AttrVector)o1[(int)NsAttributes.HND_NSPROTOCOL_NODE];
                    o2 = (AttrObject)av[0];
                    m_dataRow["P_NAME"] = (string)o2[(int)NsAttributes.NS_NAME];
                    m_dataRow["P_DESCR"] = (string)o2[(int)NsAttributes.NS_DESCR];
					m_dataRow["P_PROTOCOL"] = (int)o1[(int)NsAttributes.NS_PROTOCOL];
					m_dataRow["P_TIME"] = (int)o1[(int)NsAttributes.NF_TIME];
                    // Detail rows carry a per-interval timestamp, converted from the stored UTC
                    // time with currentTimeZone.ToLocalTime. Summary rows carry the max and min
                    // octets and the router total instead.
                    if (!bSummary)
                    {
                        DateTime dt = (DateTime)o1[(int)NsAttributes.NS_TIME];
                        m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(dt);
                    }
                    else
                    {
                        iMax = (Int64)o1[(int)NsAttributes.NF_OCTETS_MAX];
                        m_dataRow["P_OCTETS_MAX"] = iMax;
                        iMin = (Int64)o1[(int)NsAttributes.NF_OCTETS_MIN];
                        m_dataRow["P_OCTETS_MIN"] = iMin;
                        // iTotalTraffic is read once, before the table is built and before the
                        // router check, so each summary row repeats the same router total.
                        m_dataRow["P_TRAFFIC"] = iTotalTraffic;
                    }
                    iSum = (Int64)o1[(int)NsAttributes.NF_OCTETS_SUM];
					m_dataRow["P_OCTETS"] = iSum;
                    // The same compression flag goes on every row of this run.
                    m_dataRow["P_COMPRESS"] = bCompressed;
					m_datatable.Rows.Add(m_dataRow); 
				}
			}

			// The table is added even when the query was skipped, and m_ie is taken only after all
			// rows are in. m_dataset must not already hold a table with this name, because
			// DataTableCollection.Add throws DuplicateNameException for a repeated name.
			m_dataset.Tables.Add(m_datatable);
			m_ie = m_datatable.Rows.GetEnumerator();
		}

		/// <summary>
		/// NF_APPLICATION
		/// </summary>
        private void NF_APPLICATION(Boolean bSummary)
		{
            // Same flow as NF_PROTOCOL, except that the object holds per-router application
            // traffic, the lookup is the application object type and the id filter comes from
            // APPLIDLIST. Results are sorted, compressed and keyed by NS_APPLICATION.
            AttrGetFilter get_a = new AttrGetFilter();
            AttrCndFilter fp_a = new AttrCndFilter();
            AttrGetFilter get = new AttrGetFilter();
            AttrCndFilter fp = new AttrCndFilter();
			int dyno;
			String strName;
			String strID;
			int iRouterID;
			int iRouterRef;
			int iNetflowVer;
			
			strID = "";
			getRunParameter("IDLIST", out strID, pParamList);
			iRouterID = Convert.ToInt32(strID);
			iRouterRef = 0;
			iNetflowVer = 0;
			strName = "";
			dyno = 0;
			getRouterIdentification(iRouterID, out iRouterRef, out iNetflowVer);

            //get total traffic
            Int64 iTotalTraffic = getTotalRouterTraffic();

			m_datatable = new DataTable("NF_APPLICATION");
			m_datatable.Columns.Add("P_NAME", typeof(System.String));
			m_datatable.Columns.Add("P_TIME", typeof(System.Int32));
            m_datatable.Columns.Add("P_APPLICATION", typeof(System.Int32));
            m_datatable.Columns.Add("P_TIMESTAMP", typeof(System.DateTime));
            m_datatable.Columns.Add("P_DESCR", typeof(System.String));
            m_datatable.Columns.Add("P_OCTETS", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_MAX", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_MIN", typeof(Int64));
            m_datatable.Columns.Add("P_TRAFFIC", typeof(Int64));
            m_datatable.Columns.Add("P_COMPRESS", typeof(System.Boolean));

			if (iRouterID > 0 && iNetflowVer > 0)
			{
                // Each router and netflow version has its own application object, resolved by this
                // name.
                strName = "Netflow_Application_" + iNetflowVer + "_" + iRouterID;
				dyno = getDynamicO(strName);

                get.ObjectType = dyno;
                fp[(int)NsAttributes.NS_TIME].range(StartTimeUtc, EndTimeUtc);
                get_a.ObjectType = (int)NsObjects.NSO_APPLICATION;
                strID = "";
                // As with PROTIDLIST, "All" or an empty value means no application filter;
                // otherwise each comma-separated id must parse as an integer.
                getRunParameter("APPLIDLIST", out strID, pParamList);
                if (strID != "All" && strID != "")
                {
                    AttrVector v = new AttrVector();
                    String[] sArray = strID.Split(',');
                    for (int i = 0; i <= sArray.GetUpperBound(0); i++)
                        v.push_back(Convert.ToInt32(sArray[i]));
                    fp_a[(int)NsAttributes.NS_ID].eq(v);
                }
                get_a.Props((int)NsAttributes.NS_NAME, new ValueType[] { 
                    (int)NsAttributes.NS_DESCR});

                get.add_to_sortlist((int)NsAttributes.NS_APPLICATION, SORT.AS);
                get.add_to_sortlist((int)NsAttributes.NS_TIME, SORT.AS);
                // The application lookup is stored under HND_NSPROTOCOL_NODE, the same handle the
                // loop below reads, so the two must stay in step.
                get.join((int)NsAttributes.HND_NSPROTOCOL_NODE,
                    (int)NsAttributes.NS_APPLICATION, get_a, 1, fp_a, true);

                AttrVector results = srv.get(get, fp);
                AttrVector dcResult;
                Boolean bCompressed = false;
                // The compress calls receive NS_APPLICATION here in place of NS_PROTOCOL.
                if (bSummary)
                    dcResult = CompressRouterResultSum(results, (int)NsAttributes.NS_APPLICATION, out bCompressed);
                else
                    dcResult = CompressRouterResult(results, (int)NsAttributes.NS_APPLICATION, out bCompressed);

                Int64 iMax = 0;
                Int64 iMin = 0;
                Int64 iSum = 0;
                AttrVector av;
                AttrObject o2;
                foreach (AttrObject o1 in dcResult)
				{
					m_dataRow = m_datatable.NewRow();
                    av = (AttrVector)o1[(int)NsAttributes.HND_NSPROTOCOL_NODE];
                    o2 = (AttrObject)av[0];
                    m_dataRow["P_NAME"] = (string)o2[(int)NsAttributes.NS_NAME];
                    m_dataRow["P_DESCR"] = (string)o2[(int)NsAttributes.NS_DESCR];
					m_dataRow["P_APPLICATION"] = (int)o1[(int)NsAttributes.NS_APPLICATION];
					m_dataRow["P_TIME"] = (int)o1[(int)NsAttributes.NF_TIME];
                    // Detail and summary rows split as in NF_PROTOCOL: detail rows get a local
                    // timestamp, and summary rows get max, min and the router total.
                    if (!bSummary)
                    {
                        DateTime dt = (DateTime)o1[(int)NsAttributes.NS_TIME];
                        m_dataRow["P_TIMESTAMP"] = currentTimeZone.ToLocalTime(dt);
                    }
                    else
                    {
                        iMax = (Int64)o1[(int)NsAttributes.NF_OCTETS_MAX];
                        m_dataRow["P_OCTETS_MAX"] = iMax;
                        iMin = (Int64)o1[(int)NsAttributes.NF_OCTETS_MIN];
                        m_dataRow["P_OCTETS_MIN"] = iMin;
                        m_dataRow["P_TRAFFIC"] = iTotalTraffic;
                    }
                    iSum = (Int64)o1[(int)NsAttributes.NF_OCTETS_SUM];
					m_dataRow["P_OCTETS"] = iSum;
                    m_dataRow["P_COMPRESS"] = bCompressed;
					m_datatable.Rows.Add(m_dataRow); 
				}
			}

			// Adds the table, which is empty when the router check failed, and points m_ie at its
			// rows.
			m_dataset.Tables.Add(m_datatable);
			m_ie = m_datatable.Rows.GetEnumerator();
		}

		/// <summary>
		/// NF_TOPNTALKER
		/// </summary>
		private void NF_TOPNTALKER()
		{
            // Lists the hosts with the largest octet sums. Rows of the per-router talker object
            // are ordered by octet sum descending, capped at 25, and joined to node objects for a
            // name. get_n and fp_n describe that node lookup.
            AttrGetFilter get_n = new AttrGetFilter();
            AttrCndFilter fp_n = new AttrCndFilter();
            AttrGetFilter get = new AttrGetFilter();
            AttrCndFilter fp = new AttrCndFilter();
			int dyno;
			String strName;
			String strID;
			int iRouterID;
			int iRouterRef;
			int iNetflowVer;
			
			strID = "";
			// The same single-integer IDLIST rule applies as in the other reports.
			getRunParameter("IDLIST", out strID, pParamList);
			iRouterID = Convert.ToInt32(strID);
			iRouterRef = 0;
			iNetflowVer = 0;
			strName = "";
			dyno = 0;
			getRouterIdentification(iRouterID, out iRouterRef, out iNetflowVer);

			// This report has no summary mode, so there is no P_COMPRESS or timestamp column.
			m_datatable = new DataTable("NF_TOPNTALKER");
			m_datatable.Columns.Add("P_NAME", typeof(System.String));
            m_datatable.Columns.Add("P_IP", typeof(System.String));
			m_datatable.Columns.Add("P_OCTETS", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_IN", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_OUT", typeof(Int64));
            m_datatable.Columns.Add("P_TIME", typeof(System.Int32));

			if (iRouterID > 0 && iNetflowVer > 0)
			{
				strName = "Netflow_TopNTalker_" + iNetflowVer + "_" + iRouterID;
				dyno = getDynamicO(strName);

                get.ObjectType = dyno;
                fp[(int)NsAttributes.NS_TIME].range(StartTimeUtc, EndTimeUtc);
                // The address and node-reference fields are dynamic properties of this object, so
                // their attribute ids are looked up by name on dyno in each run instead of coming
                // from NsAttributes.
                int dynaddr = getDynamicP(dyno, "NFIPAddr");
                int nodedyn = getDynamicP(dyno, "NFNodeRef");

                // With the descending sort on NF_OCTETS_SUM, Top = 25 keeps the first 25 rows,
                // which are the ones with the largest sums.
                get.add_to_sortlist((int)NsAttributes.NF_OCTETS_SUM, SORT.DS);
                get.Top = 25;
                // The address and node reference are marked N_AGGREGATION_ONLY and the octet and
                // time fields AGGR.MX. The loop reads all of these back, with NF_TIME cast to
                // Int32.
                get[dynaddr] = (AGGR)N_AGGREGATION_ONLY;
                get[nodedyn] = (AGGR)N_AGGREGATION_ONLY;
                get[(int)NsAttributes.NF_OCTETS_SUM] = AGGR.MX;
                get[(int)NsAttributes.NF_OCTETS_IN] = AGGR.MX;
                get[(int)NsAttributes.NF_OCTETS_OUT] = AGGR.MX;
                get[(int)NsAttributes.NF_TIME] = AGGR.MX;

                // Node objects supply NS_ID and NS_NAME; only NS_NAME is copied into the table.
                get_n.ObjectType = (int)NsObjects.NSO_NODE;
                get_n.Props((int)NsAttributes.NS_ID, new ValueType[] {
                    (int)NsAttributes.NS_NAME});

                // Matches the talker's dynamic node reference to node objects and stores the
                // matches under HND_NSPROTOCOL_NODE.
                get.join((int)NsAttributes.HND_NSPROTOCOL_NODE,
                    nodedyn, get_n, 1, fp_n, true);

                AttrVector results = srv.get(get, fp);
				Int64 iTraffic = 0;
                AttrVector avNodes;
                AttrObject o1;

                foreach (AttrObject o in results)
				{
					m_dataRow = m_datatable.NewRow();
                    avNodes = (AttrVector)o[(int)NsAttributes.HND_NSPROTOCOL_NODE];
                    // A talker with no matching node keeps P_NAME as DBNull, but its address and
                    // traffic are still written.
                    if (avNodes.size() > 0)
                    {
                        o1 = (AttrObject)avNodes[0];
                        m_dataRow["P_NAME"] = (string)o1[(int)NsAttributes.NS_NAME];
                    }
                    // Reads the address through the dynamic id found above and copies it as a
                    // string.
                    m_dataRow["P_IP"] = (string)o[dynaddr];
                    iTraffic = (Int64)o[(int)NsAttributes.NF_OCTETS_SUM];
					m_dataRow["P_OCTETS"] = iTraffic;
                    iTraffic = (Int64)o[(int)NsAttributes.NF_OCTETS_IN];
                    m_dataRow["P_OCTETS_IN"] = iTraffic;
                    iTraffic = (Int64)o[(int)NsAttributes.NF_OCTETS_OUT];
                    m_dataRow["P_OCTETS_OUT"] = iTraffic;
                    m_dataRow["P_TIME"] = (Int32)o[(int)NsAttributes.NF_TIME];
					m_datatable.Rows.Add(m_dataRow); 
				}
			}

			// Adds the table and points m_ie at its rows; the table is empty when the router id or
			// version was not positive.
			m_dataset.Tables.Add(m_datatable);
			m_ie = m_datatable.Rows.GetEnumerator();
		}

		/// <summary>
		/// NF_TOPNPORT
		/// </summary>
		private void NF_TOPNPORT()
		{
            // Lists the application ports with the largest octet sums, each joined to the TCP/UDP
            // lookup for a description. get_p and fp_p describe that lookup, and fp_p is given no
            // condition.
            AttrGetFilter get_p = new AttrGetFilter();
            AttrCndFilter fp_p = new AttrCndFilter();
            AttrGetFilter get = new AttrGetFilter();
            AttrCndFilter fp = new AttrCndFilter();
			int dyno;
			String strName;
			String strID;
			int iRouterID;
			int iRouterRef;
			int iNetflowVer;
			
			strID = "";
			getRunParameter("IDLIST", out strID, pParamList);
			iRouterID = Convert.ToInt32(strID);
			iRouterRef = 0;
			iNetflowVer = 0;
			strName = "";
			dyno = 0;
			getRouterIdentification(iRouterID, out iRouterRef, out iNetflowVer);

			m_datatable = new DataTable("NF_TOPNPORT");
			m_datatable.Columns.Add("P_PORT", typeof(System.Int32));
            m_datatable.Columns.Add("P_DESCR", typeof(System.String));
			m_datatable.Columns.Add("P_OCTETS", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_IN", typeof(Int64));
            m_datatable.Columns.Add("P_OCTETS_OUT", typeof(Int64));
            m_datatable.Columns.Add("P_TIME", typeof(System.Int32));

			if (iRouterID > 0 && iNetflowVer > 0)
			{
                // Each router and netflow version has its own port object.
                strName = "Netflow_TopNPort_" + iNetflowVer + "_" + iRouterID;
				dyno = getDynamicO(strName);

                get.ObjectType = dyno;
                // Top = 25, together with the NF_OCTETS_SUM descending sort below, keeps the 25
                // rows with the largest sums.
                get.Top = 25;
                fp[(int)NsAttributes.NS_TIME].range(StartTimeUtc, EndTimeUtc);
                get_p.ObjectType = (int)NsObjects.NSO_TCP_UDP;
                get_p.Props((int)NsAttributes.NS_NAME, new ValueType[] { 
                    (int)NsAttributes.NS_DESCR});

                get.add_to_sortlist((int)NsAttributes.NF_OCTETS_SUM, SORT.DS);
                // NF_APPPORT is marked N_AGGREGATION_ONLY and the octet and time fields AGGR.MX,
                // as in the talker report.
                get[(int)NsAttributes.NF_APPPORT] = (AGGR)N_AGGREGATION_ONLY;
                get[(int)NsAttributes.NF_OCTETS_SUM] = AGGR.MX;
                get[(int)NsAttributes.NF_OCTETS_IN] = AGGR.MX;
                get[(int)NsAttributes.NF_OCTETS_OUT] = AGGR.MX;
                get[(int)NsAttributes.NF_TIME] = AGGR.MX;

                // Matches ports to TCP/UDP objects by NF_APPPORT and stores the matches under
                // HND_NSPROTOCOL_NODE.
                get.join((int)NsAttributes.HND_NSPROTOCOL_NODE,
                    (int)NsAttributes.NF_APPPORT, get_p, 1, fp_p, true);

                AttrVector results = srv.get(get, fp);
				Int64 iTraffic = 0;
                AttrVector avNodes;
                AttrObject o1;

                foreach (AttrObject o in results)
				{
					m_dataRow = m_datatable.NewRow();
                    avNodes = (AttrVector)o[(int)NsAttributes.HND_NSPROTOCOL_NODE];
                    // With no matching lookup object, P_DESCR stays DBNull while the port number
                    // and traffic are still written.
                    if (avNodes.size() > 0)
                    {
                        o1 = (AttrObject)avNodes[0];
                        m_dataRow["P_DESCR"] = (string)o1[(int)NsAttributes.NS_DESCR];
                    }
                    m_dataRow["P_PORT"] = (Int32)o[(int)NsAttributes.NF_APPPORT];
                    iTraffic = (Int64)o[(int)NsAttributes.NF_OCTETS_SUM];
					m_dataRow["P_OCTETS"] = iTraffic;
                    iTraffic = (Int64)o[(int)NsAttributes.NF_OCTETS_IN];
                    m_dataRow["P_OCTETS_IN"] = iTraffic;
                    iTraffic = (Int64)o[(int)NsAttributes.NF_OCTETS_OUT];
                    m_dataRow["P_OCTETS_OUT"] = iTraffic;
                    m_dataRow["P_TIME"] = (Int32)o[(int)NsAttributes.NF_TIME];
					m_datatable.Rows.Add(m_dataRow); 
				}
			}

			// Adds the table, empty when the router check failed, and points m_ie at its rows.
			m_dataset.Tables.Add(m_datatable);
			m_ie = m_datatable.Rows.GetEnumerator();
		}

		/// <summary>
		/// NF_IF2IFMATRIX
		/// </summary>
		private void NF_IF2IFMATRIX()
		{
			// Builds an interface-to-interface matrix. Traffic is read per input and output
			// interface pair, both ends are joined to the router's interface records for names,
			// and each pair is merged with its reverse pair so that both directions share one row.
			// Each row gets a running P_ID, names for each end and for the pair, in, out and total
			// octets, and an average over the router sum time.
			AttrGetFilter get = new AttrGetFilter();
			AttrCndFilter fp = new AttrCndFilter();
			AttrObject son1;
			AttrObject son2;
			int dyno;
			String strName;
			String strID;
			AttrVector results;
			AttrVector attrNodes;
			String strSubaddrText1;
			String strSubaddrText2;
			String strInterface;
			Int32 iInterface1;
			Int64 iOctetsSum;
			Int32 nRecCnt;
			Int64 iOctetsIn;
			Int64 iOctetsOut;
			Int64 iFinalOctetsIn;
			Int64 iFinalOctetsOut;
			int iRouterID;
			int iRouterRef;
			int iNetflowVer;

			strID = "";
			getRunParameter("IDLIST", out strID, pParamList);
			iRouterID = Convert.ToInt32(strID);
			iRouterRef = 0;
			iNetflowVer = 0;
			strName = "";
			dyno = 0;

			// P_ID numbers rows from 1 in output order, and P_NAME combines the names of both
			// ends.
			m_datatable = new DataTable("NF_IF2IFMATRIX");
            m_datatable.Columns.Add("P_ID", typeof(System.Int32));
			m_datatable.Columns.Add("P_NAME", typeof(System.String));
			m_datatable.Columns.Add("P_NAME1", typeof(System.String));
			m_datatable.Columns.Add("P_NAME2", typeof(System.String));
			m_datatable.Columns.Add("P_INTERFACE1", typeof(System.Int32));
			m_datatable.Columns.Add("P_INTERFACE2", typeof(System.Int32));
			m_datatable.Columns.Add("P_OCTETS_IN", typeof(Int64));
			m_datatable.Columns.Add("P_OCTETS_OUT", typeof(Int64));
			m_datatable.Columns.Add("P_OCTETS_AVG", typeof(double));
            m_datatable.Columns.Add("P_OCTETS_SUM", typeof(Int64));
            m_datatable.Columns.Add("P_TIME", typeof(System.Int32));
			
            // With bNoTimeCnd set, neither router identification nor any query runs, and the table
            // is added with no rows.
            if (!bNoTimeCnd)
            {
                // Unlike the other reports, identification happens only after the time check has
                // passed.
                getRouterIdentification(iRouterID, out iRouterRef, out iNetflowVer);

                if (iRouterID > 0 && iNetflowVer > 0)
                {
                    AttrGetFilter get_i = new AttrGetFilter();
                    AttrCndFilter fp_i = new AttrCndFilter();
                    AttrGetFilter get_n = new AttrGetFilter();
                    AttrCndFilter fp_n = new AttrCndFilter();
                    AttrGetFilter get_if = new AttrGetFilter();
                    AttrCndFilter fp_if = new AttrCndFilter();

                    strName = "Netflow_Interfaces_" + iNetflowVer + "_" + iRouterID;
                    dyno = getDynamicO(strName);

                    // get_i reads interface records sorted by time; fp_i limits them to records
                    // whose NS_ROUTER_REF equals the IDLIST router id. Each record is joined to
                    // its router node, and both interface joins below reuse get_i.
                    get_i.ObjectType = (int)NsObjects.NSO_NFROUTER_INT;
                    get_i.add_to_sortlist((int)NsAttributes.NS_TIME, SORT.AS);
                    fp_i[(int)NsAttributes.NS_ROUTER_REF].eq(iRouterID);
                    get_n.ObjectType = (int)NsObjects.NSO_ROUTER;
                    get_if.ObjectType = (int)NsObjects.NSO_INTERFACE;

                    get_i.join((int)NsAttributes.HND_NODE,
                        (int)NsAttributes.NODE_REF, get_n, 1, fp_n, true);

                    // The main query reads the per-router interface traffic object named above.
                    get.ObjectType = dyno;

                    //pre sum octets to speed up join
                    get[(int)NsAttributes.NF_INPUT_INT] = (AGGR)N_AGGREGATION_ONLY;
                    get[(int)NsAttributes.NF_OUTPUT_INT] = (AGGR)N_AGGREGATION_ONLY;
                    get[(int)NsAttributes.NF_OCTETS_IN] = AGGR.MX;
                    get[(int)NsAttributes.NF_OCTETS_OUT] = AGGR.MX;
                    get[(int)NsAttributes.NF_TIME] = AGGR.MX;

                    fp[(int)NsAttributes.NS_TIME].range(StartTimeUtc, EndTimeUtc);

                    // The input interface is matched to a record's NF_IFINDEX and stored under
                    // HND_NFINTERFACE. The output interface is matched the same way under
                    // HND_NFINTERFACE_REVERSE, so each result row carries the records of both
                    // ends.
                    get.join((int)NsAttributes.HND_NFINTERFACE,
                        (int)NsAttributes.NF_INPUT_INT, get_i, (int)NsAttributes.NF_IFINDEX, fp_i, true);

                    get.join((int)NsAttributes.HND_NFINTERFACE_REVERSE,
                        (int)NsAttributes.NF_OUTPUT_INT, get_i, (int)NsAttributes.NF_IFINDEX, fp_i, true);

                    // Runs the query; each result row holds an input and output interface pair
                    // with its octets and time.
                    results = srv.get(get, fp);

                    //Merge output octets into  input!
                    Int64 iInOut;
                    Int64 iOutIn;
                    // compressedresults keeps one row per interface pair and its reverse. Each row
                    // is compared with every kept row, so the work grows with the square of the
                    // row count.
                    AttrVector compressedresults = new AttrVector();
                    Boolean bFound;

                    foreach (AttrObject o1 in results)
                    {
                        bFound = false;
                        foreach (AttrObject o2 in compressedresults)
                        {
                            // A row is merged into the kept row of the reverse pair (its input is the
                            // kept row's output and its output the kept row's input); every other row
                            // is kept as its own interface pair.
                            if ((Int32)o2[(int)NsAttributes.NF_INPUT_INT] == (Int32)o1[(int)NsAttributes.NF_OUTPUT_INT] &&
                                (Int32)o2[(int)NsAttributes.NF_OUTPUT_INT] == (Int32)o1[(int)NsAttributes.NF_INPUT_INT])
                            {
                                //octets input = octets OUT from before !
                                //octets output = octets OUT from  input before!
                                bFound = true;
                                // Example: the kept row 1→2 has in 100 and out 10, and the later
                                // row 2→1 has in 40 and out 5. The kept row's out becomes 10 + 40
                                // = 50 and its in becomes 100 + 5 = 105, so the reverse row's
                                // values cross sides. The kept object is changed in place, and its
                                // NF_TIME is left unchanged.
                                iInOut = (Int64)o1[(int)NsAttributes.NF_OCTETS_IN];
                                iOutIn = (Int64)o1[(int)NsAttributes.NF_OCTETS_OUT];
                                iFinalOctetsIn = (Int64)o2[(int)NsAttributes.NF_OCTETS_IN];
                                iFinalOctetsOut = (Int64)o2[(int)NsAttributes.NF_OCTETS_OUT];
                                iFinalOctetsOut = iFinalOctetsOut + iInOut;
                                o2[(int)NsAttributes.NF_OCTETS_OUT] = iFinalOctetsOut;
                                iFinalOctetsIn = iFinalOctetsIn + iOutIn;
                                o2[(int)NsAttributes.NF_OCTETS_IN] = iFinalOctetsIn;
                                break;
                            }
                        }
                        // A row with no reverse partner among the kept rows is kept as it is; if
                        // its reverse comes later, the reverse is merged into it.
                        if (!bFound)
                            compressedresults.push_back(o1);
                    }

                    strSubaddrText1 = "";
                    strSubaddrText2 = "";
                    nRecCnt = 1;
                    Int32 iRecCount = 0;

                    //Cumulate results
                    foreach (AttrObject o1 in compressedresults)
                    {
                        // The name texts are reset for each row so that one row's subnet text
                        // cannot carry into the next.
                        strSubaddrText1 = "";
                        strSubaddrText2 = "";
                        nRecCnt = 1;
                        iOctetsSum = 0;
                        // iRecCount starts at 0 and is raised before use, so P_ID runs 1, 2, 3 in
                        // the order of compressedresults.
                        iRecCount++;

                        m_dataRow = m_datatable.NewRow();
                        // The divisor for the average is this router's sum time, fetched again for
                        // each row.
                        nRecCnt = getRouterSumTime(iRouterRef);

                        attrNodes = (AttrVector)o1[(int)NsAttributes.HND_NFINTERFACE];
                        // When joined interface records exist, getSubnetText builds both name
                        // parts from them.
                        if (attrNodes.size() > 0)
                        {
                            son1 = (AttrObject)attrNodes[0];
                            strInterface = son1[(int)NsAttributes.NF_IFNAME].ToString();
                            getSubnetText(attrNodes, out strSubaddrText1, out strSubaddrText2);
                        }

                        iInterface1 = (Int32)o1[(int)NsAttributes.NF_INPUT_INT];
                        m_dataRow["P_INTERFACE1"] = iInterface1;
                        // Without subnet text, the first part falls back to the interface number
                        // and the second to N/A; for example, input interface 7 with no record
                        // gives "IF 7 - N/A".
                        if (strSubaddrText1 == "")
                            strSubaddrText1 = "IF " + ((Int32)o1[(int)NsAttributes.NF_INPUT_INT]).ToString();

                        if (strSubaddrText2 == "")
                            strSubaddrText2 = "N/A";

                        m_dataRow["P_NAME1"] = strSubaddrText1 + " - " + strSubaddrText2;


                        strSubaddrText1 = "";
                        strSubaddrText2 = "";
                        // The output end uses the reverse join and falls back to NF_OUTPUT_INT in
                        // the same way.
                        attrNodes = (AttrVector)o1[(int)NsAttributes.HND_NFINTERFACE_REVERSE];
                        if (attrNodes.size() > 0)
                        {
                            son2 = (AttrObject)attrNodes[0];
                            strInterface = son2[(int)NsAttributes.NF_IFNAME].ToString();
                            getSubnetText(attrNodes, out strSubaddrText1, out strSubaddrText2);
                        }
                        if (strSubaddrText1 == "")
                            strSubaddrText1 = "IF " + ((Int32)o1[(int)NsAttributes.NF_OUTPUT_INT]).ToString();

                        if (strSubaddrText2 == "")
                            strSubaddrText2 = "N/A";

                        m_dataRow["P_NAME2"] = strSubaddrText1 + " - " + strSubaddrText2;
                        m_dataRow["P_INTERFACE2"] = (Int32)o1[(int)NsAttributes.NF_OUTPUT_INT];
                        m_dataRow["P_ID"] = iRecCount;
                        // Joins the two end names with " - ", giving for example "IF 7 - N/A - IF
                        // 9 - N/A" when neither end has a record.
                        m_dataRow["P_NAME"] = m_dataRow["P_NAME1"] + " - " + m_dataRow["P_NAME2"];

                        iOctetsIn = (Int64)o1[(int)NsAttributes.NF_OCTETS_IN];
                        m_dataRow["P_OCTETS_IN"] = iOctetsIn;
                        iOctetsSum = iOctetsIn;
                        iOctetsOut = (Int64)o1[(int)NsAttributes.NF_OCTETS_OUT];
                        m_dataRow["P_OCTETS_OUT"] = iOctetsOut;
                        iOctetsSum += iOctetsOut;
                        // The total is in plus out after the merge; in the example above, 105 + 50
                        // = 155. In the average below, a zero router sum time gives Infinity, or
                        // NaN when the total is also zero, rather than an exception.
                        m_dataRow["P_OCTETS_SUM"] = iOctetsSum;

                        // The sum is cast to double before the division, so the fraction is kept.
                        // For example, 1000 / 3 gives 333.33.
                        m_dataRow["P_OCTETS_AVG"] = (double)iOctetsSum / nRecCnt;
                        // P_TIME is the kept row's own NF_TIME, since the merge above does not add
                        // the reverse row's time.
                        m_dataRow["P_TIME"] = (Int32)o1[(int)NsAttributes.NF_TIME];
                        m_datatable.Rows.Add(m_dataRow); 
                    }
                }
            }
            // Reached in every case, so the table always lands in m_dataset, empty when the time
            // or router check skipped the query.
            m_dataset.Tables.Add(m_datatable);
			m_ie = m_datatable.Rows.GetEnumerator();
		}

		/// <summary>
		/// NF_IFSUMMARY
		/// </summary>
		private void NF_IFSUMMARY()
		{
			// Builds one traffic row per interface of the router from three queries, keyed by
			// input interface, by output interface, and by both. Output-side rows are folded into
			// the input row of the same interface. Traffic that entered and left through the same
			// interface is then taken off. Input rows are written first, followed by interfaces
			// that appeared only as output.
			AttrGetFilter get = new AttrGetFilter();
			AttrCndFilter fp = new AttrCndFilter();
			int dyno;
			String strName;
			String strID;
			AttrVector results_in;
			AttrVector results_out;
			AttrVector results_diff;
			AttrVector attrNodes;
			String strSubaddrText1;
			String strSubaddrText2;
			Int32 nRecCnt;
			Int32 iInterface1;
			Int64 iOctetsIn;
			Int64 iOctetsOut;
			Int64 iFinalOctetsIn;
			Int64 iFinalOctetsOut;
			int iRouterID;
			int iRouterRef;
			int iNetflowVer;

			strID = "";
			getRunParameter("IDLIST", out strID, pParamList);
			iRouterID = Convert.ToInt32(strID);
			iRouterRef = 0;
			iNetflowVer = 0;
			strName = "";
			dyno = 0;

			// Each row describes one interface: P_INTERFACE1 holds its number and P_NAME1 its
			// display name.
			m_datatable = new DataTable("NF_IFSUMMARY");
			m_datatable.Columns.Add("P_NAME1", typeof(System.String));
			m_datatable.Columns.Add("P_INTERFACE1", typeof(System.Int32));
			m_datatable.Columns.Add("P_OCTETS_IN", typeof(Int64));
			m_datatable.Columns.Add("P_OCTETS_OUT", typeof(Int64));
			m_datatable.Columns.Add("P_OCTETS_AVG", typeof(double));
			m_datatable.Columns.Add("P_OCTETS_SUM", typeof(Int64));
			m_datatable.Columns.Add("P_TIME", typeof(System.Int32));

            // As in the matrix report, a set bNoTimeCnd leaves the table empty and skips
            // identification.
            if (!bNoTimeCnd)
            {
                getRouterIdentification(iRouterID, out iRouterRef, out iNetflowVer);

                if (iRouterID > 0 && iNetflowVer > 0)
                {
                    AttrGetFilter get_i = new AttrGetFilter();
                    AttrCndFilter fp_i = new AttrCndFilter();
                    AttrGetFilter get_n = new AttrGetFilter();
                    AttrCndFilter fp_n = new AttrCndFilter();
                    AttrGetFilter get_if = new AttrGetFilter();
                    AttrCndFilter fp_if = new AttrCndFilter();
                    AttrObject son1;
                    String strInterface;
                    Int64 iOctetsSum;

                    strName = "Netflow_Interfaces_" + iNetflowVer + "_" + iRouterID;
                    dyno = getDynamicO(strName);

                    get_i.ObjectType = (int)NsObjects.NSO_NFROUTER_INT;
                    get_i.add_to_sortlist((int)NsAttributes.NS_TIME, SORT.AS);
                    // Limits the interface records to the IDLIST router and joins them to its
                    // router node; both queries that join records reuse get_i and fp_i.
                    fp_i[(int)NsAttributes.NS_ROUTER_REF].eq(iRouterID);
                    get_n.ObjectType = (int)NsObjects.NSO_ROUTER;
                    get_if.ObjectType = (int)NsObjects.NSO_INTERFACE;

                    get_i.join((int)NsAttributes.HND_NODE,
                        (int)NsAttributes.NODE_REF, get_n, 1, fp_n, true);

                    // The first query reads traffic keyed by input interface, with the record
                    // joined by NF_IFINDEX under HND_NFINTERFACE.
                    get.ObjectType = dyno;
                    get[(int)NsAttributes.NF_INPUT_INT] = (AGGR)N_AGGREGATION_ONLY;
                    get[(int)NsAttributes.NF_OCTETS_IN] = AGGR.MX;
                    get[(int)NsAttributes.NF_OCTETS_OUT] = AGGR.MX;
                    get[(int)NsAttributes.NF_TIME] = AGGR.MX;

                    fp[(int)NsAttributes.NS_TIME].range(StartTimeUtc, EndTimeUtc);

                    get.join((int)NsAttributes.HND_NFINTERFACE,
                        (int)NsAttributes.NF_INPUT_INT, get_i, (int)NsAttributes.NF_IFINDEX, fp_i, true);

                    results_in = srv.get(get, fp);

                    // get is cleared and rebuilt with its object type set again, so the input
                    // grouping and join do not stay on the filter. fp is kept, so the same time
                    // range applies.
                    get.clear();
                    get.ObjectType = dyno;
                    get[(int)NsAttributes.NF_OUTPUT_INT] = (AGGR)N_AGGREGATION_ONLY;
                    get[(int)NsAttributes.NF_OCTETS_IN] = AGGR.MX;
                    get[(int)NsAttributes.NF_OCTETS_OUT] = AGGR.MX;
                    get[(int)NsAttributes.NF_TIME] = AGGR.MX;

                    get.join((int)NsAttributes.HND_NFINTERFACE,
                        (int)NsAttributes.NF_OUTPUT_INT, get_i, (int)NsAttributes.NF_IFINDEX, fp_i, true);

                    results_out = srv.get(get, fp);

                    // The third query reads traffic keyed by both interfaces, without a join, and
                    // is used only to find same-interface pairs.
                    get.clear();
                    get.ObjectType = dyno;
                    get[(int)NsAttributes.NF_INPUT_INT] = (AGGR)N_AGGREGATION_ONLY;
                    get[(int)NsAttributes.NF_OUTPUT_INT] = (AGGR)N_AGGREGATION_ONLY;
                    get[(int)NsAttributes.NF_OCTETS_IN] = AGGR.MX;
                    get[(int)NsAttributes.NF_OCTETS_OUT] = AGGR.MX;
                    get[(int)NsAttributes.NF_TIME] = AGGR.MX;

                    results_diff = srv.get(get, fp);

                    //Merge output  octets into  input!
                    AttrVector results_notfound = new AttrVector();
                    // Rows of results_out that match no input row go into results_notfound and are
                    // later written as rows of their own.
                    Boolean bFound = false;
                    foreach (AttrObject o1 in results_out)
                    {
                        bFound = false;
                        foreach (AttrObject o2 in results_in)
                        {
                            // An output row matches the input row whose input interface equals its
                            // output interface, that is, the same interface seen from both sides.
                            if ((Int32)o2[(int)NsAttributes.NF_INPUT_INT] == (Int32)o1[(int)NsAttributes.NF_OUTPUT_INT])
                            {
                                bFound = true;
                                // Example: the input row for interface 4 has in 500, out 20 and
                                // time 3, and the output row for interface 4 has in 60, out 8 and
                                // time 2. The input row becomes out 20 + 60 = 80, in 500 + 8 = 508
                                // and time 3 + 2 = 5, changed in place inside results_in.
                                iOctetsIn = (Int64)o1[(int)NsAttributes.NF_OCTETS_IN];
                                iOctetsOut = (Int64)o1[(int)NsAttributes.NF_OCTETS_OUT];
                                iFinalOctetsIn = (Int64)o2[(int)NsAttributes.NF_OCTETS_IN];
                                iFinalOctetsOut = (Int64)o2[(int)NsAttributes.NF_OCTETS_OUT];
                                nRecCnt = (Int32)o1[(int)NsAttributes.NF_TIME];
                                iFinalOctetsOut += iOctetsIn;
                                o2[(int)NsAttributes.NF_OCTETS_OUT] = iFinalOctetsOut;
                                iFinalOctetsIn += iOctetsOut;
                                o2[(int)NsAttributes.NF_OCTETS_IN] = iFinalOctetsIn;
                                o2[(int)NsAttributes.NF_TIME] = (Int32)o2[(int)NsAttributes.NF_TIME] + nRecCnt;
                                break;
                            }
                        }
                        if (!bFound)
                            results_notfound.push_back(o1);
                    }

                    //Substract bypassed OUT->OUT offsets from current available
                    foreach (AttrObject o1 in results_diff)
                    {
                        // Only pairs whose input and output interface are the same take part; all
                        // other rows of results_diff are skipped.
                        if ((Int32)o1[(int)NsAttributes.NF_INPUT_INT] ==
                            (Int32)o1[(int)NsAttributes.NF_OUTPUT_INT])
                        {
                            foreach (AttrObject o2 in results_in)
                            {
                                if ((Int32)o2[(int)NsAttributes.NF_INPUT_INT] ==
                                    (Int32)o1[(int)NsAttributes.NF_INPUT_INT])
                                {
                                    // Continuing the example, a 4→4 pair with in 30, out 6 and
                                    // time 1 turns the merged row into in 508 - 30 = 478, out 80 -
                                    // 6 = 74 and time 5 + 1 = 6. This step runs after the merge,
                                    // so it works on merged values. A pair with no input row is
                                    // ignored, and rows in results_notfound are never adjusted.
                                    iOctetsIn = (Int64)o2[(int)NsAttributes.NF_OCTETS_IN];
                                    iOctetsOut = (Int64)o2[(int)NsAttributes.NF_OCTETS_OUT];
                                    iFinalOctetsIn = (Int64)o1[(int)NsAttributes.NF_OCTETS_IN];
                                    iFinalOctetsOut = (Int64)o1[(int)NsAttributes.NF_OCTETS_OUT];
                                    nRecCnt = (Int32)o1[(int)NsAttributes.NF_TIME];
                                    iOctetsIn -= iFinalOctetsIn;
                                    o2[(int)NsAttributes.NF_OCTETS_IN] = iOctetsIn;
                                    iOctetsOut -= iFinalOctetsOut;
                                    o2[(int)NsAttributes.NF_OCTETS_OUT] = iOctetsOut;
                                    o2[(int)NsAttributes.NF_TIME] = (Int32)o2[(int)NsAttributes.NF_TIME] + nRecCnt;
                                    break;
                                }
                            }
                        }
                    }

                    //Cumulate results for input...
                    iOctetsIn = 0;
                    iOctetsSum = 0;
                    nRecCnt = 1;

                    foreach (AttrObject o1 in results_in)
                    {
                        strSubaddrText1 = "";
                        strSubaddrText2 = "";
                        nRecCnt = 1;
                        iOctetsSum = 0;
                        m_dataRow = m_datatable.NewRow();
                        // The average divisor is getRouterSumTime for this router, fetched for
                        // each row.
                        nRecCnt = getRouterSumTime(iRouterRef);
                        attrNodes = (AttrVector)o1[(int)NsAttributes.HND_NFINTERFACE];
                        if (attrNodes.size() > 0)
                        {
                            son1 = (AttrObject)attrNodes[0];
                            strInterface = son1[(int)NsAttributes.NF_IFNAME].ToString();
                            getSubnetText(attrNodes, out strSubaddrText1, out strSubaddrText2);
                        }

                        // Input rows are named after NF_INPUT_INT and fall back to "IF n - N/A"
                        // when getSubnetText returns no text.
                        iInterface1 = (Int32)o1[(int)NsAttributes.NF_INPUT_INT];
                        m_dataRow["P_INTERFACE1"] = iInterface1;
                        if (strSubaddrText1 == "")
                            strSubaddrText1 = "IF " + ((Int32)o1[(int)NsAttributes.NF_INPUT_INT]).ToString();
                        if (strSubaddrText2 == "")
                            strSubaddrText2 = "N/A";
                        m_dataRow["P_NAME1"] = strSubaddrText1 + " - " + strSubaddrText2;

                        iOctetsIn = (Int64)o1[(int)NsAttributes.NF_OCTETS_IN];
                        m_dataRow["P_OCTETS_IN"] = iOctetsIn;
                        iOctetsSum = iOctetsIn;

                        iOctetsOut = (Int64)o1[(int)NsAttributes.NF_OCTETS_OUT];
                        m_dataRow["P_OCTETS_OUT"] = iOctetsOut;
                        iOctetsSum += iOctetsOut;
                        m_dataRow["P_OCTETS_SUM"] = iOctetsSum;
                        // As in the matrix report, the average divides by the router sum time in
                        // double, keeping the fraction.
                        m_dataRow["P_OCTETS_AVG"] = (double)iOctetsSum / nRecCnt;
                        m_dataRow["P_TIME"] = (Int32)o1[(int)NsAttributes.NF_TIME];
                        m_datatable.Rows.Add(m_dataRow);
                    }

                    // Interfaces seen only as output come after all input rows. They are named and
                    // numbered by NF_OUTPUT_INT and keep their own in and out octets unchanged.
                    foreach (AttrObject o1 in results_notfound)
                    {
                        strSubaddrText1 = "";
                        strSubaddrText2 = "";
                        nRecCnt = 1;
                        iOctetsSum = 0;
                        m_dataRow = m_datatable.NewRow();
                        nRecCnt = getRouterSumTime(iRouterRef);
                        attrNodes = (AttrVector)o1[(int)NsAttributes.HND_NFINTERFACE];
                        if (attrNodes.size() > 0)
                        {
                            son1 = (AttrObject)attrNodes[0];
                            strInterface = son1[(int)NsAttributes.NF_IFNAME].ToString();
                            getSubnetText(attrNodes, out strSubaddrText1, out strSubaddrText2);
                        }

                        iInterface1 = (Int32)o1[(int)NsAttributes.NF_OUTPUT_INT];
                        m_dataRow["P_INTERFACE1"] = iInterface1;
                        if (strSubaddrText1 == "")
                            strSubaddrText1 = "IF " + ((Int32)o1[(int)NsAttributes.NF_OUTPUT_INT]).ToString();
                        if (strSubaddrText2 == "")
                            strSubaddrText2 = "N/A";
                        m_dataRow["P_NAME1"] = strSubaddrText1 + " - " + strSubaddrText2;

                        iOctetsIn = (Int64)o1[(int)NsAttributes.NF_OCTETS_IN];
                        m_dataRow["P_OCTETS_IN"] = iOctetsIn;
                        iOctetsSum = iOctetsIn;
                        iOctetsOut = (Int64)o1[(int)NsAttributes.NF_OCTETS_OUT];
                        m_dataRow["P_OCTETS_OUT"] = iOctetsOut;
                        iOctetsSum += iOctetsOut;
                        m_dataRow["P_OCTETS_SUM"] = iOctetsSum;
                        // Same double average as above: a zero router sum time gives Infinity, or
                        // NaN when the total is also zero.
                        m_dataRow["P_OCTETS_AVG"] = (double)iOctetsSum / nRecCnt;
                        m_dataRow["P_TIME"] = (Int32)o1[(int)NsAttributes.NF_TIME];
                        m_datatable.Rows.Add(m_dataRow);
                    }
                }
            }
            // Runs in every case, so the table is always added, empty when the time or router
            // check skipped the queries.
            m_dataset.Tables.Add(m_datatable);
			m_ie = m_datatable.Rows.GetEnumerator();
		}
		#endregion
	}
}
