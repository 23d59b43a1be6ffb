/*
 * Builds the in-memory tables behind three discovery reports. Each method creates a DataTable with
 * a fixed column set in dataReader.m_datatable, fills it row by row through dataReader.m_dataRow,
 * adds the finished table to dataReader.m_dataset and points dataReader.m_ie at its rows, so these
 * shared reader fields are overwritten on every call. The default-configuration report queries a
 * shared buffer directly, while the scan and monitor reports take lists from DiscoveryScan and
 * DiscoveryScanTopMonitorDetail. On an exception the method logs and rethrows, and the table is
 * not added to the dataset, although m_datatable already refers to the partial table.
 */
using System;
using System.Collections.Generic;
using System.Data;

using NMDB;

using CALVENEX.RS.Extensions.Resources;

namespace CALVENEX.RS.Extensions.DataExtensions
{
	internal static class DsDiscoveryReporting
	{
		/// <summary>
		/// Produces one row per configuration object found under the returned top-scan objects;
		/// with two top-scan objects holding one and two configurations, the table gets three rows.
		/// </summary>
		internal static void getDefaultConfigurationOverviewDataSet(DsDataReader dataReader)
		{
			try
			{
				dataReader.logfile.infoLog("getDefaultConfigurationOverviewDataSet() started", dataReader.LOG_CAT, "DsPolicyManagerReporting", 0);

				#region Datatable settings
				dataReader.m_datatable = new DataTable("HT_DISCOVERY_CONFIGURATION_OVERVIEW");
				dataReader.m_datatable.Columns.Add("Communities", typeof(string));
				dataReader.m_datatable.Columns.Add("SNMPTimeout", typeof(int));
				dataReader.m_datatable.Columns.Add("SNMPRetries", typeof(int));
				dataReader.m_datatable.Columns.Add("PingTimeout", typeof(int));
				dataReader.m_datatable.Columns.Add("PingRetries", typeof(int));
				dataReader.m_datatable.Columns.Add("MaximumNumberOfParallellRequests", typeof(int));
				dataReader.m_datatable.Columns.Add("MaximumLinesPerRequest", typeof(int));
				dataReader.m_datatable.Columns.Add("NumberOfSequentialPollingAddresses", typeof(int));
				dataReader.m_datatable.Columns.Add("MaximumRequestDuration", typeof(int));
				dataReader.m_datatable.Columns.Add("DetectSNMPV2", typeof(bool));
				dataReader.m_datatable.Columns.Add("DetectSNMPV3", typeof(bool));
				dataReader.m_datatable.Columns.Add("DetectWMI", typeof(bool));
				#endregion

				// Connects to a named shared buffer on dataReader.srv; every object read below
				// comes from the single get_objects call on it.
				SharedBuffer sbPollServer = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerTopScan");

				#region Filters
				// Props is given the configuration-vector id and the HICONF attribute ids that the
				// loop below reads from each configuration.
				AttrGetFilter topScanFilter = new AttrGetFilter();
				topScanFilter.Props((int)HyNetMan.HITOPSCAN_ai.hitopscanDefaultHICONF_vai,
					(int)HyNetMan.HICONF_ai.HICONF_SNMPGetCommunities_vai,
					(int)HyNetMan.HICONF_ai.HICONF_SNMPTimeout_vai,
					(int)HyNetMan.HICONF_ai.HICONF_SNMPRetries_vai,
					(int)HyNetMan.HICONF_ai.HICONF_PingTimeout_vai,
					(int)HyNetMan.HICONF_ai.HICONF_PingRetries_vai,
					(int)HyNetMan.HICONF_ai.HICONF_PingRequest_vai,
					(int)HyNetMan.HICONF_ai.HICONF_MaxReq_vai,
					(int)HyNetMan.HICONF_ai.HICONF_PingsAtTime_vai,
					(int)HyNetMan.HICONF_ai.HICONF_MaximumRequestDuration_vai,
					(int)HyNetMan.HICONF_ai.HICONF_SNMPDetectV2_vai,
					(int)HyNetMan.HICONF_ai.HICONF_SNMPDetectV3_vai,
					(int)HyNetMan.HICONF_ai.HICONF_WMIDetect_vai);
				// is_in is applied on the base-type attribute with the default-configuration base
				// type as its only value, and the condition goes to get_objects together with the
				// get filter.
				AttrCndFilter topScanCondition = new AttrCndFilter();
				topScanCondition[(int)HyNetMan.HITOPSCAN_ai.hiconfBase_vai_BaseType_vai].is_in((int)HyNetMan.TOPSCANBASETYPE.TopScanBaseType_DefaultHICONF_vai);
				#endregion

				#region Database request
				AttrVector topScanDefaultHICONFs = sbPollServer.get_objects((int)HyNetMan.PS_ai.psTopSharedScan_vai, topScanFilter, topScanCondition);
				foreach (AttrObject attrTopScanDefaultHICONF in topScanDefaultHICONFs)
				{
					// Each top-scan object carries a vector of configuration objects; a top-scan
					// object whose vector is empty contributes no rows.
					foreach (AttrObject attrDefaultHICONF in (AttrVector)attrTopScanDefaultHICONF[(int)HyNetMan.HITOPSCAN_ai.hitopscanDefaultHICONF_vai])
					{
						// Add new row in the datatable
						dataReader.m_dataRow = dataReader.m_datatable.NewRow();

						#region Loop through configurations
						// Each community is followed by a newline and one space is appended at the
						// end: communities a and b give a, newline, b, newline, space, and an
						// empty vector gives a single space, so the column is never an empty
						// string.
						string communities = string.Empty;
						foreach (AttrObject attrCommunity in (AttrVector)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_SNMPGetCommunities_vai])
						{
							communities += (string)attrCommunity[(int)HyNetMan.HICONF_ai.HICONF_SNMPGetCommunities_vai] + "\n";
						}
						dataReader.m_dataRow["Communities"] = communities + " ";
						// Any cast here that fails throws into the catch block, before the table
						// is added to m_dataset.
						dataReader.m_dataRow["SNMPTimeout"] = (int)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_SNMPTimeout_vai];
						dataReader.m_dataRow["SNMPRetries"] = (int)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_SNMPRetries_vai];
						dataReader.m_dataRow["PingTimeout"] = (int)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_PingTimeout_vai];
						dataReader.m_dataRow["PingRetries"] = (int)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_PingRetries_vai];
						dataReader.m_dataRow["MaximumNumberOfParallellRequests"] = (int)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_PingRequest_vai];
						dataReader.m_dataRow["MaximumLinesPerRequest"] = (int)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_MaxReq_vai];
						dataReader.m_dataRow["NumberOfSequentialPollingAddresses"] = (int)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_PingsAtTime_vai];
						dataReader.m_dataRow["MaximumRequestDuration"] = (int)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_MaximumRequestDuration_vai];
						// The bool flag becomes 0 or 1 through Convert.ToInt32 and is cast to
						// YesNo before being stored in the bool column.
						dataReader.m_dataRow["DetectSNMPV2"] = (YesNo)Convert.ToInt32((bool)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_SNMPDetectV2_vai]);
						dataReader.m_dataRow["DetectSNMPV3"] = (YesNo)Convert.ToInt32((bool)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_SNMPDetectV3_vai]);
						dataReader.m_dataRow["DetectWMI"] = (YesNo)Convert.ToInt32((bool)attrDefaultHICONF[(int)HyNetMan.HICONF_ai.HICONF_WMIDetect_vai]);
						#endregion

						// Add the row to the datatable
						dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
					}
				}
				#endregion

				// DataSet.Tables.Add throws DuplicateNameException if m_dataset already holds a
				// table of this name, so each report method expects to run once per dataset.
				dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
				// m_ie is set only after every row is in place, so the enumerator covers the
				// complete table.
				dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

				dataReader.logfile.infoLog("getDefaultConfigurationOverviewDataSet() finished", dataReader.LOG_CAT, "DsPolicyManagerReporting", 0);
			}
			catch (Exception ex)
			{
				// The full exception text is logged before rethrowing, so the caller of the reader
				// still sees the failure.
				dataReader.logfile.errorLog(ex.ToString(), dataReader.LOG_CAT, "getDiscoveryScanOverviewDataSet", 0);

				throw ex;
			}
		}

		/// <summary>
		/// Fetches all scans through DiscoveryScan.getDiscoveryScans and flattens them: a scan of
		/// type Profile gives one row of scan fields, while any other scan gives one row per top
		/// action, each repeating the scan fields beside that action's fields.
		/// </summary>
		internal static void getDiscoveryScanOverviewDataSet(DsDataReader dataReader)
		{
			try
			{
				dataReader.logfile.infoLog("getDiscoveryScanOverviewDataSet() started", dataReader.LOG_CAT, "DsPolicyManagerReporting", 0);

				#region Datatable settings
				dataReader.m_datatable = new DataTable("HT_DISCOVERYSCAN_OVERVIEW");
				dataReader.m_datatable.Columns.Add("Id", typeof(int));
				dataReader.m_datatable.Columns.Add("Description", typeof(string));
				dataReader.m_datatable.Columns.Add("Site", typeof(string));
				dataReader.m_datatable.Columns.Add("Owner", typeof(string));
				dataReader.m_datatable.Columns.Add("Status", typeof(string));
				dataReader.m_datatable.Columns.Add("Starttime", typeof(DateTime));
				dataReader.m_datatable.Columns.Add("Endtime", typeof(DateTime));
				dataReader.m_datatable.Columns.Add("Duration", typeof(double));
				dataReader.m_datatable.Columns.Add("DurationString", typeof(string));
				dataReader.m_datatable.Columns.Add("Type", typeof(string));
				dataReader.m_datatable.Columns.Add("Range", typeof(string));
				dataReader.m_datatable.Columns.Add("TopScanActionId", typeof(int));
				dataReader.m_datatable.Columns.Add("TopScanActionTimeouts", typeof(int));
				dataReader.m_datatable.Columns.Add("TopScanActionActionId", typeof(int));
				dataReader.m_datatable.Columns.Add("TopScanActionAction", typeof(string));
				dataReader.m_datatable.Columns.Add("TopScanActionStarttime", typeof(DateTime));
				dataReader.m_datatable.Columns.Add("TopScanActionEndtime", typeof(DateTime));
				dataReader.m_datatable.Columns.Add("TopScanActionRequests", typeof(int));
				dataReader.m_datatable.Columns.Add("TopScanActionErrors", typeof(int));
				dataReader.m_datatable.Columns.Add("TopScanActionDuration", typeof(double));
				dataReader.m_datatable.Columns.Add("TopScanActionDurationString", typeof(string));
				#endregion

				// The whole scan list is fetched before any row is built; an exception in
				// getDiscoveryScans reaches the catch block with the table still empty.
				List<DiscoveryScan> topScans = DiscoveryScan.getDiscoveryScans(dataReader);

				#region Loop through the topscans
				foreach (DiscoveryScan topScan in topScans)
				{
					// If this is a profile add a single row for the scan
					if (topScan.Type == "Profile")
					{
						// Profile rows leave every TopScanAction column unset, so those cells hold
						// DBNull in the report.
						dataReader.m_dataRow = dataReader.m_datatable.NewRow();

						addTopScanRowColumns(dataReader, topScan);

						// Add the row to the datatable
						dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
					}
					else
					{
						// A non-profile scan with three top actions yields three rows sharing the
						// same Id, Description and other scan columns; one with no top actions
						// yields no row at all.
						foreach (DiscoveryScanTopActionDetail topAction in topScan.TopScanActions)
						{
							// Add new row in the datatable
							dataReader.m_dataRow = dataReader.m_datatable.NewRow();

							#region TopScan fields
							// Scan columns are written before action columns into the same row;
							// both helpers write through dataReader.m_dataRow, so it must hold the
							// fresh row when they run.
							addTopScanRowColumns(dataReader, topScan);
							#endregion

							#region TopScanAction fields
							addTopScanActionRowColumns(dataReader, topAction);
							#endregion

							// Add the row to the datatable
							dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
						}
					}
				}
				#endregion

				dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
				dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

				dataReader.logfile.infoLog("getDiscoveryScanOverviewDataSet() finished", dataReader.LOG_CAT, "DsPolicyManagerReporting", 0);
			}
			catch (Exception ex)
			{
				dataReader.logfile.errorLog(ex.ToString(), dataReader.LOG_CAT, "getDiscoveryScanOverviewDataSet", 0);

				throw ex;
			}
		}

		/// <summary>
		/// Builds one row per entry from DiscoveryScanTopMonitorDetail.getTopMonitorDetails,
		/// copying each property into its column with no filtering or grouping; an empty list gives
		/// an empty table that is still added to the dataset.
		/// </summary>
		internal static void getDiscoveryScanMonitorOverviewDataSet(DsDataReader dataReader)
		{
			try
			{
				dataReader.logfile.infoLog("getDiscoveryScanMonitorOverviewDataSet() started", dataReader.LOG_CAT, "DsPolicyManagerReporting", 0);

				#region Datatable settings
				dataReader.m_datatable = new DataTable("HT_DISCOVERYSCAN_MONITOR_OVERVIEW");
				dataReader.m_datatable.Columns.Add("Id", typeof(int));
				dataReader.m_datatable.Columns.Add("TopScanId", typeof(int));
				dataReader.m_datatable.Columns.Add("TopScan", typeof(string));
				dataReader.m_datatable.Columns.Add("Starttime", typeof(DateTime));
				dataReader.m_datatable.Columns.Add("Duration", typeof(double));
				dataReader.m_datatable.Columns.Add("DurationString", typeof(string));
				dataReader.m_datatable.Columns.Add("StatusId", typeof(int));
				dataReader.m_datatable.Columns.Add("NodeId", typeof(int));
				dataReader.m_datatable.Columns.Add("NodeName", typeof(string));
				dataReader.m_datatable.Columns.Add("Address", typeof(string));
				dataReader.m_datatable.Columns.Add("ActionId", typeof(int));
				dataReader.m_datatable.Columns.Add("ActionDescription", typeof(string));
				dataReader.m_datatable.Columns.Add("Description", typeof(string));
				#endregion

				List<DiscoveryScanTopMonitorDetail> topMonitorDetails = DiscoveryScanTopMonitorDetail.getTopMonitorDetails(dataReader);

				foreach (DiscoveryScanTopMonitorDetail topMonitor in topMonitorDetails)
				{
					dataReader.m_dataRow = dataReader.m_datatable.NewRow();
					dataReader.m_dataRow["Id"] = topMonitor.Id;
					dataReader.m_dataRow["TopScanId"] = topMonitor.TopScanId;
					// The TopScan column takes the scan description, and ActionDescription takes
					// the Action property.
					dataReader.m_dataRow["TopScan"] = topMonitor.TopScanDescription;
					dataReader.m_dataRow["Starttime"] = topMonitor.StartTime;
					dataReader.m_dataRow["Duration"] = topMonitor.Duration;
					dataReader.m_dataRow["DurationString"] = topMonitor.DurationString;
					dataReader.m_dataRow["StatusId"] = topMonitor.StatusId;
					dataReader.m_dataRow["NodeId"] = topMonitor.NodeID;
					dataReader.m_dataRow["NodeName"] = topMonitor.NodeName;
					dataReader.m_dataRow["Address"] = topMonitor.Address;
					dataReader.m_dataRow["ActionId"] = topMonitor.ActionId;
					dataReader.m_dataRow["ActionDescription"] = topMonitor.Action;
					dataReader.m_dataRow["Description"] = topMonitor.Description;

					dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
				}

				dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
				dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

				dataReader.logfile.infoLog("getDiscoveryScanMonitorOverviewDataSet() finished", dataReader.LOG_CAT, "DsPolicyManagerReporting", 0);
			}
			catch (Exception ex)
			{
				dataReader.logfile.errorLog(ex.ToString(), dataReader.LOG_CAT, "getDiscoveryScanMonitorOverviewDataSet", 0);

				throw ex;
			}
		}
		/// <summary>
		/// Writes the scan-level columns into dataReader.m_dataRow, which the caller must have set
		/// to a new row of the scan overview table; both scan-overview row shapes use it.
		/// </summary>
		private static void addTopScanRowColumns(DsDataReader dataReader, DiscoveryScan scan)
		{
			dataReader.m_dataRow["Id"] = scan.Id;
			dataReader.m_dataRow["Description"] = scan.Description;
			dataReader.m_dataRow["Site"] = scan.Site;
			dataReader.m_dataRow["Owner"] = scan.Owner;
			dataReader.m_dataRow["Status"] = scan.Status;
			dataReader.m_dataRow["Starttime"] = scan.Starttime;
			dataReader.m_dataRow["Endtime"] = scan.Endtime;
			dataReader.m_dataRow["Duration"] = scan.Duration;
			dataReader.m_dataRow["DurationString"] = scan.DurationString;
			dataReader.m_dataRow["Type"] = scan.Type;
			dataReader.m_dataRow["Range"] = scan.Range;
		}

		/// <summary>
		/// Writes only the TopScanAction columns into whichever row dataReader.m_dataRow holds;
		/// those columns exist only in the scan overview table.
		/// </summary>
		private static void addTopScanActionRowColumns(DsDataReader dataReader, DiscoveryScanTopActionDetail topAction)
		{
			dataReader.m_dataRow["TopScanActionId"] = topAction.Id;
			dataReader.m_dataRow["TopScanActionTimeouts"] = topAction.Timeouts;
			dataReader.m_dataRow["TopScanActionActionId"] = topAction.ActionId;
			dataReader.m_dataRow["TopScanActionAction"] = topAction.Action;
			dataReader.m_dataRow["TopScanActionStarttime"] = topAction.StartTime;
			dataReader.m_dataRow["TopScanActionEndtime"] = topAction.EndTime;
			dataReader.m_dataRow["TopScanActionRequests"] = topAction.Requests;
			dataReader.m_dataRow["TopScanActionErrors"] = topAction.Errors;
			dataReader.m_dataRow["TopScanActionDuration"] = topAction.Duration;
			dataReader.m_dataRow["TopScanActionDurationString"] = topAction.DurationString;
		}
	}
}
