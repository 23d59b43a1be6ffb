/*
 * Builds a tabular overview of generated reports for a report data extension. It fills the
 * DataTable held by a shared DsDataReader with one row per generated report returned by an NMDB
 * attribute query. getReportsOverviewDataset first has prepareReportOverviewDataset create the
 * columns, then builds a get filter with three joins (report definition, run parameters, provided
 * formats) and a condition filter driven by run parameters. It runs the query and turns each
 * result into a row with a derived name, format list, status text and interval. The reader must
 * already hold the server, parameter list, date window, log and dataset this code reads.
 */
using System;
using System.Data;
using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
	/// <summary>
	/// Fills the reader's table, row, dataset and enumerator fields, so it works only through the
	/// DsDataReader passed to the constructor.
	/// </summary>
	class DsReportsReporting
	{
		/// <summary>
		/// Attribute id of the generated report object: the key for the parameter and format joins,
		/// the target of the report-definition join, and the value copied into P_ID.
		/// </summary>
		private const int ATTR_ID = 1;
		/// <summary>
		/// Attribute id on the joined parameter objects that the parameter join matches against
		/// ATTR_ID.
		/// </summary>
		private const int ATTR_PARAM_REF = 9636;
		/// <summary>
		/// Attribute id on the joined format objects that the format join matches against ATTR_ID.
		/// </summary>
		private const int ATTR_FORMAT_REF = 9576;

		DsDataReader reader;
		public DsReportsReporting(DsDataReader r)
		{
			reader = r;
		}

        /// <summary>
        /// Maps a generated report's state id to display text; any id outside -1..2, for example 3,
        /// yields "undefined".
        /// </summary>
        static private string statusId2str(int statusId)
        {
            switch (statusId)
            {
                case -1: return "Error" ;
                case 0: return "Report Completed";
                case 1: return "Report Not Completed ! Data Prepared";
                case 2: return "Report Not Completed ! Data Prepared and Calculated";
                default: return "undefined";
            }
        }

		/// <summary>
		/// Replaces the reader's current table, so it must run before rows are created. The column
		/// types must agree with the casts in getReportsOverviewDataset; P_TYPE, for example, is an
		/// int because it takes the report reference.
		/// </summary>
		void prepareReportOverviewDataset()
		{
			reader.m_datatable = new DataTable("HT_REPORTS_GENERATED_OVERVIEW");
            reader.m_datatable.Columns.Add("P_ID", typeof(int));
            reader.m_datatable.Columns.Add("P_INTERVAL", typeof(string));
            reader.m_datatable.Columns.Add("P_STARTTIME", typeof(DateTime));
            reader.m_datatable.Columns.Add("P_ENDTIME", typeof(DateTime));
			reader.m_datatable.Columns.Add("P_CREATED", typeof(DateTime));
			reader.m_datatable.Columns.Add("P_TYPE", typeof(int));
			reader.m_datatable.Columns.Add("P_NAME", typeof(string));
			reader.m_datatable.Columns.Add("P_TITLE", typeof(string));
			reader.m_datatable.Columns.Add("P_DESCRIPTION", typeof(string));
            reader.m_datatable.Columns.Add("P_ATTRIBUTE", typeof(string));
            reader.m_datatable.Columns.Add("P_RENDERFORMAT", typeof(string));
            reader.m_datatable.Columns.Add("P_STATUS", typeof(string));
           
		} //  prepareReportOverviewDataset()

		

		public void getReportsOverviewDataset()
		{
			reader.logfile.infoLog ("getReportsOverviewDataset() started", reader.LOG_CAT, "DsReportsReporting", 0);
			prepareReportOverviewDataset();
			// The main query targets generated-report objects under their owner id and reads the
			// listed properties, which the row-building loop later casts directly.
			AttrGetFilter lGet = new AttrGetFilter(); 
			lGet.ObjectType = NMDB.NMDBConst.nmot_ht_reports_sched_has_gene_rep;
			lGet.Props(NMDB.NMDBConst.ap_owner_id,
				new ValueType[]{
								   NMDB.NMDBConst.ap_rep_report_ref,
								   NMDB.NMDBConst.ap_general_state_id,
                                   NMDB.NMDBConst.ap_general_starttime,
                                   NMDB.NMDBConst.ap_general_endtime,
                                   NMDB.NMDBConst.ap_general_interval,
								   NMDB.NMDBConst.ap_general_realized,
                                   NMDB.NMDBConst.ap_general_schedlastrun,
                                   NMDB.NMDBConst.ap_general_schedinterval,
                                   NMDB.NMDBConst.ap_general_scheduled  
                               }
				);

            // lContract gathers every condition on the generated reports themselves and is finally
            // ANDed with the end-of-window condition. lContractInner stays empty, so the report
            // join adds no condition of its own.
            AttrCndFilter lContract = new AttrCndFilter();
		    AttrCndFilter lContractInner = new AttrCndFilter();
             // Joins each generated report to its report definition through the report reference;
             // the loop reads only the alias from these joined objects.
             lGet.join(
                NMDBConst.obl_ht_reports_sched_has_gene_rep_contract,
                NMDBConst.ap_rep_report_ref,
                new AttrGetFilter(NMDBConst.nmot_ht_reports, new ValueType[]{}),
                ATTR_ID,
                lContractInner, true
                );


			AttrCndFilter lPropertyNameFilter  = new AttrCndFilter();
			// Limits joined parameters to the seven aliases the loop below recognizes; the list is
			// split on commas.
			lPropertyNameFilter[NMDB.NMDBConst.ap_general_alias].eq(reader.getStrVctFstr("contractref,sid,nodename,businesssystemname,reference,reporttitle,reportdescription",",",false));
			string searchtext="";
			reader.getRunParameter("searchtext",out searchtext, reader.pParamList);
			if (searchtext != "") 
			{
				// Turns the user text into a LIKE-style pattern, e.g. "abc*def" becomes
				// "%abc%def%".
				searchtext = "%"+searchtext.Replace('*','%')+"%";
				lPropertyNameFilter[NMDB.NMDBConst.ap_string_value].match(searchtext);
			}
			// The parameter join's last argument is true only when a search text was given, so the
			// match condition is tied to that case.
			lGet.join(
				NMDB.NMDBConst.obl_ht_reports_sched_has_gene_rep_has_param, 
				ATTR_ID,
                new AttrGetFilter(NMDB.NMDBConst.nmot_ht_reports_sched_has_param, new ValueType[]{}),
				ATTR_PARAM_REF, lPropertyNameFilter, searchtext != ""  
				);
            
            // Joins the provided render formats with an empty condition and false as the last
            // argument.
            lGet.join(
                NMDBConst.obl_ht_reports_has_prov_formats,
                ATTR_ID,
                new AttrGetFilter(NMDBConst.nmot_ht_reports_has_prov_formats, new ValueType[]{}),
                ATTR_FORMAT_REF, new AttrCndFilter(), false
                );

			string ReportRunType="";
			reader.getRunParameter("scheduledNONscheduled",out ReportRunType,reader.pParamList);
			string ReportRunStates="";
			reader.getRunParameter("reportrunstate",out ReportRunStates,reader.pParamList);

            // The three run-type values are checked separately and at most one can match; any
            // other value adds neither a run-type condition nor a sort order.
            if (ReportRunType == "0")
            {
                // "0" keeps only unscheduled reports whose state id is in the comma list from
                // "reportrunstate", newest realization first.
                lContract[NMDB.NMDBConst.ap_general_scheduled].eq(0);
                lContract[NMDB.NMDBConst.ap_general_state_id].eq(reader.getIdVctFstr(ReportRunStates, ",", false));
                
                lGet.add_to_sortlist(NMDB.NMDBConst.ap_general_realized, NMDB.SORT.nmsort_desc);
            }
            if (ReportRunType == "1")
            {
                // "1" keeps only scheduled reports, sorted by last scheduled run, newest first.
                lContract[NMDBConst.ap_general_scheduled].eq(1);
                lGet.add_to_sortlist(NMDB.NMDBConst.ap_general_schedlastrun, NMDB.SORT.nmsort_desc);
            }

            if (ReportRunType == "2")
            {
                // "2" keeps reports that are scheduled OR in one of the requested states. The OR
                // is ANDed onto lContract so later conditions can still be added to it.
                AttrCndFilter cndscheduled = new AttrCndFilter();
                cndscheduled[NMDBConst.ap_general_scheduled].eq(1);
                AttrCndFilter cndState = new AttrCndFilter();
                cndState[NMDB.NMDBConst.ap_general_state_id].eq(reader.getIdVctFstr(ReportRunStates, ",", false));
                 lContract = lContract.AND(cndscheduled.OR(cndState));
               
                 lGet.add_to_sortlist(NMDBConst.ap_general_realized, NMDB.SORT.nmsort_desc);
            }
			string ReportAutoId="";
			reader.getRunParameter("searchreportref",out ReportAutoId,reader.pParamList);
			// "0" means no report filter; otherwise the value is a comma list of report reference
			// ids.
			if (ReportAutoId != "0") 
			{
				lContract[NMDB.NMDBConst.ap_rep_report_ref].eq(reader.getIdVctFstr(ReportAutoId,",",false));
			}
			// The realization time must lie in the reader's window: at least dtStart here, and
			// compared with dtEnd through the separate filter ANDed in at the query.
			lContract[NMDB.NMDBConst.ap_general_realized].ge(reader.dtStart);
			AttrCndFilter lContractEnd = new AttrCndFilter();
			lContractEnd[NMDB.NMDBConst.ap_general_realized].ls(reader.dtEnd);
			
			AttrVector lGeneratedReports = reader.srv.get(lGet, (lContract.AND(lContractEnd)));
			string lPropertyName="";
			string lPropertyTitle="";
			string lPropertyDescription="";
            string lRenderFormat = "";
            string lStatusMsg = "";
			// Each result becomes exactly one row; the per-report accumulators are reset first so
			// values never leak from the previous report.
			foreach (AttrObject gGeneratedReport in lGeneratedReports)
			{
                lStatusMsg = "";
				reader.m_dataRow = reader.m_datatable.NewRow();
				reader.m_dataRow["P_ID"] = (int)gGeneratedReport[ATTR_ID];
				reader.m_dataRow["P_TYPE"] = (int)gGeneratedReport[NMDB.NMDBConst.ap_rep_report_ref]; 
                 // If several definitions are joined the last alias wins; with none, P_NAME stays
                 // null.
                 foreach (AttrObject ReportProp in (AttrVector)gGeneratedReport[NMDB.NMDBConst.obl_ht_reports_sched_has_gene_rep_contract])
                {
                    reader.m_dataRow["P_NAME"] = (string)ReportProp[NMDB.NMDBConst.ap_general_alias];
                }
                
				lPropertyName="";
				lPropertyTitle="";
				lPropertyDescription="";
				// Aliases are compared in lower case. Title and description are kept separately,
				// while the name-like keys overwrite each other, so the last one processed wins.
				// An sid of "4711" gives "SID:4711".
				foreach (AttrObject ReportAttr in (AttrVector)gGeneratedReport[NMDB.NMDBConst.obl_ht_reports_sched_has_gene_rep_has_param])
				{
					string mKey = (string)ReportAttr[NMDB.NMDBConst.ap_general_alias];
					if (mKey.ToLower() == "reportdescription" )
					{
						lPropertyDescription = (string)ReportAttr[NMDB.NMDBConst.ap_string_value];
					}
					if (mKey.ToLower() == "reporttitle" )
					{
						lPropertyTitle = (string)ReportAttr[NMDB.NMDBConst.ap_string_value];
					}
					if (mKey.ToLower() == "sid" )
					{
						lPropertyName = "SID:"+(string)ReportAttr[NMDB.NMDBConst.ap_string_value];
					}
					if (mKey.ToLower() == "nodename" )
					{
						lPropertyName = "Node:"+(string)ReportAttr[NMDB.NMDBConst.ap_string_value];
					}
					if (mKey.ToLower() == "businesssystemname" )
					{
						lPropertyName = "Business System:"+(string)ReportAttr[NMDB.NMDBConst.ap_string_value];
					}
					if (mKey.ToLower() == "reference" )
					{
						lPropertyName = (string)ReportAttr[NMDB.NMDBConst.ap_string_value];
					}
				} //  foreach (AttrObject ReportAttr in
               lRenderFormat = "";
               // Each format object appends tags; HTML is added once per object when any of mhtml,
               // excel, image or rgbimage is present. Several format objects can therefore repeat
               // tags.
               foreach (AttrObject gRenderFormat in (AttrVector)gGeneratedReport[NMDBConst.obl_ht_reports_has_prov_formats])
               {
                   lRenderFormat += System.Convert.IsDBNull(gRenderFormat[NMDBConst.ap_format_pdf     ]) ? "" : ",PDF" ;
                   if (!System.Convert.IsDBNull(gRenderFormat[NMDBConst.ap_format_mhtml   ]) ||
                       !System.Convert.IsDBNull(gRenderFormat[NMDBConst.ap_format_excel   ]) ||
                       !System.Convert.IsDBNull(gRenderFormat[NMDBConst.ap_format_image   ]) ||
                       !System.Convert.IsDBNull(gRenderFormat[NMDBConst.ap_format_rgbimage])
                       )
                       lRenderFormat += ",HTML";
                   lRenderFormat += System.Convert.IsDBNull(gRenderFormat[NMDBConst.ap_format_xml ]) ? "" : ",XML" ;
                   lRenderFormat += System.Convert.IsDBNull(gRenderFormat[NMDBConst.ap_format_tiff]) ? "" : ",TIF" ;
                   lRenderFormat += System.Convert.IsDBNull(gRenderFormat[NMDBConst.ap_format_xls ]) ? "" : ",XLS" ;
                   lRenderFormat += System.Convert.IsDBNull(gRenderFormat[NMDBConst.ap_format_csv ]) ? "" : ",CSV" ;
               
               }

               // Every tag starts with a comma, so the first one is dropped, e.g. ",PDF,XML"
               // becomes "PDF,XML". An empty string stays empty.
               if (lRenderFormat.Length > 0)
                   lRenderFormat = lRenderFormat.Substring(1);
               reader.m_dataRow["P_RENDERFORMAT"] = lRenderFormat;


               // Schedule text is built only when a last-run time exists and the scheduled flag is
               // 1; otherwise the state text from statusId2str is used.
               if (!System.Convert.IsDBNull(gGeneratedReport[NMDB.NMDBConst.ap_general_schedlastrun]) && (int)gGeneratedReport[NMDBConst.ap_general_scheduled]== 1)
                {
                    lStatusMsg = "Scheduled Report:\n";
                    DateTime scheduledtime = (DateTime)gGeneratedReport[NMDBConst.ap_general_schedlastrun];
                    string DayOfWeek = "";
                    // Converts the DayOfWeek enum value to an English day name for the weekly
                    // case.
                    switch((int)scheduledtime.DayOfWeek) 
                    {
                        case 0: DayOfWeek = "Sunday"; break;
                        case 1: DayOfWeek = "Monday"; break;
                        case 2: DayOfWeek = "Tuesday"; break;
                        case 3: DayOfWeek = "Wednesday"; break;
                        case 4: DayOfWeek = "Thursday"; break;
                        case 5: DayOfWeek = "Friday"; break;
                        case 6: DayOfWeek = "Saturday"; break;
                    }

                    // Interval codes 1 to 7 select the wording; any other code gives "Undefined
                    // Schedule Type".
                    switch ((int)gGeneratedReport[NMDBConst.ap_general_schedinterval])
                    {
                        case 1: lStatusMsg +=
                            "daily at " + scheduledtime.TimeOfDay + " o'clock"; break;
                        case 2: lStatusMsg += "weekly on " +
                            DayOfWeek + " at "+  scheduledtime.TimeOfDay; break;
                        case 3: lStatusMsg +=
                            "monthly on the first day of a month at "+
                                scheduledtime.TimeOfDay; break;
                        case 4: lStatusMsg +=
                            "quarterly always on the first day of a quarter at "+
                                scheduledtime.TimeOfDay; break;
                        case 5: lStatusMsg +=
                            "run once"; break;
                        case 6: lStatusMsg +=
                            "yearly always on the first day of a year at "+
                                scheduledtime.TimeOfDay; break;
                        case 7: lStatusMsg +=
                            "Every half year always on the first day of a half-year at "+
                                scheduledtime.TimeOfDay; break;
                        default: lStatusMsg +=
                            "Undefined Schedule Type" ;
                            break;
                    }

                    // The schedlastrun value read above is the time shown under the "Next Run"
                    // label.
                    lStatusMsg += "\nNext Run:\n" + scheduledtime;
                    reader.m_dataRow["P_STATUS"] = lStatusMsg;
                }
                else
                {
                    reader.m_dataRow["P_STATUS"] = statusId2str((int)gGeneratedReport[NMDBConst.ap_general_state_id]);
                }

				// Name fallback: with title "A" and empty description the name is "A-"; with both
				// empty it is "No Attribute Defined !".
				if (lPropertyName == "")
				{
					if (lPropertyTitle != "" || lPropertyDescription != "")
					{
						lPropertyName = lPropertyTitle +"-" + lPropertyDescription;
					}
					else
					{
						lPropertyName = "No Attribute Defined !" ;
					}
				}
				reader.m_dataRow["P_ATTRIBUTE"] = lPropertyName;
				reader.m_dataRow["P_TITLE"] = lPropertyTitle;
				reader.m_dataRow["P_DESCRIPTION"] = lPropertyDescription;
				string Intervall;
				DateTime starttime;
				DateTime endtime;

                Intervall = (string)gGeneratedReport[NMDB.NMDBConst.ap_general_interval];
                starttime = (DateTime)gGeneratedReport[NMDB.NMDBConst.ap_general_starttime];
                endtime = (DateTime)gGeneratedReport[NMDB.NMDBConst.ap_general_endtime];
			
				// An empty interval is shown as "Not Defined !". Because of that, it can never
				// reach the "xday" branch.
				if (Intervall == "")
				{
					Intervall="Not Defined !";
				}
				// "xday" shows the whole days between start and end, e.g. a start on the 1st and
				// an end on the 8th at the same time gives "7 days".
				if (Intervall == "xday")
				{
					TimeSpan ts = endtime - starttime;
					reader.m_dataRow["P_INTERVAL"] = ts.Days+" days";
				}
				else
				{
					reader.m_dataRow["P_INTERVAL"] = Intervall;
				}
				reader.m_dataRow["P_STARTTIME"] = starttime;
				reader.m_dataRow["P_ENDTIME"] = endtime;
				reader.m_dataRow["P_CREATED"] = (DateTime)gGeneratedReport[NMDB.NMDBConst.ap_general_realized];
				
				

				reader.m_datatable.Rows.Add(reader.m_dataRow);
			}//  foreach (AttrObject gGeneratedReport in
			// Publishes the table in the reader's dataset and resets its row enumerator, from
			// which the reader then serves the rows.
			reader.m_dataset.Tables.Add(reader.m_datatable);
			reader.m_ie = reader.m_datatable.Rows.GetEnumerator();
			reader.logfile.infoLog ("getReportsOverviewDataset() finished", reader.LOG_CAT, "DsReportsReporting", 0);
		} //  getReportsOverviewDataset()

	}//  class DsReportsReporting
}//  namespace CALVENEX.RS.Extensions.DataExtensions
