/*
 * Lists users or report layout profiles from the monitoring database as the reader's result table.
 * Each method asks the server (srv.get) for the objects of one type with a numeric property list
 * and a sort on name (16), turns each returned object into one row of a freshly created table,
 * then attaches that table to the reader's dataset and points m_ie at its rows, using the same
 * shared reader state as the other dataset builders.
 */
using System;
using System.Data;

using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
	/// <summary>
	/// Fills the reader's table, dataset and row enumerator with one row per user (user data, type 9472)
	/// or per report layout profile (type 9686).
	/// </summary>
	internal static class DsUserReporting
	{
		internal static void getUserOverviewDataSet(DsDataReader dataReader)
		{
			try
			{
				dataReader.logfile.infoLog("getUserOverviewDataSet() started", dataReader.LOG_CAT, "DsUserReporting", 0);

				dataReader.m_datatable = new DataTable("HT_USER_OVERVIEW");
				dataReader.m_datatable.Columns.Add("Id", typeof(int));
				dataReader.m_datatable.Columns.Add("Name", typeof(string));
				dataReader.m_datatable.Columns.Add("UserLevel", typeof(string));
				dataReader.m_datatable.Columns.Add("GroupIds", typeof(string));

				// user data t9472: #1 id, #16 name, #9540 user level, #1376 group ids
				AttrGetFilter filterUser = new AttrGetFilter();
				filterUser.ObjectType = CinemaOTNode.O_USER;
				filterUser.Props(1, 16, 9540, 1376);
				filterUser.add_to_sortlist(16, NMDB.SORT.eSortAscending);
				// The condition filter has no conditions set, so only the object type narrows the
				// result.
				AttrVector vecUser = dataReader.srv.get(filterUser, new AttrCndFilter());
				foreach (AttrObject attrUser in vecUser)
				{
					dataReader.m_dataRow = dataReader.m_datatable.NewRow();
					// (int) unboxes, so an Id stored as anything but a boxed int throws
					// InvalidCastException and the whole dataset fails through the catch below.
					dataReader.m_dataRow["Id"] = (int)attrUser[1];
					dataReader.m_dataRow["Name"] = (string)attrUser[16];
					// The enum's ToString gives the member name, or the bare number when UserLevel
					// has no member with that value; a missing 9540 makes the unboxing throw.
					dataReader.m_dataRow["UserLevel"] = Convert.ToString((UserLevel)(int)attrUser[9540]);

					string groupIds = "";
					AttrVector vecGroupIds = (AttrVector)attrUser[1376];
					// A user with no 1376 value, or an empty one, gets an empty string; ids 3 and
					// 7 give "3,7", joined with commas and no spaces.
					if (vecGroupIds != null)
					{
						foreach (int nGroupId in vecGroupIds)
						{
							groupIds += (groupIds.Length > 0 ? "," : "") + nGroupId.ToString();
						}
					}
					dataReader.m_dataRow["GroupIds"] = groupIds;
					dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
				}

				dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
				dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

				dataReader.logfile.infoLog("getUserOverviewDataSet() finished", dataReader.LOG_CAT, "DsUserReporting", 0);
			}
			catch (Exception ex)
			{
				dataReader.logfile.errorLog(ex.ToString(), dataReader.LOG_CAT, "getUserOverviewDataSet", 0);
				throw;
			}
		}

		internal static void getProfileOverviewDataSet(DsDataReader dataReader)
		{
			try
			{
				dataReader.logfile.infoLog("getProfileOverviewDataSet() started", dataReader.LOG_CAT, "DsUserReporting", 0);

				dataReader.m_datatable = new DataTable("HT_PROFILE_OVERVIEW");
				dataReader.m_datatable.Columns.Add("Id", typeof(int));
				dataReader.m_datatable.Columns.Add("Name", typeof(string));
				dataReader.m_datatable.Columns.Add("Default", typeof(bool));

				// report layout profile t9686: #1 id, #16 name, #10375 rlp_default (1 = default profile)
				AttrGetFilter filterProfile = new AttrGetFilter();
				filterProfile.ObjectType = 9686;
				filterProfile.Props(1, 16, 10375);
				filterProfile.add_to_sortlist(16, NMDB.SORT.eSortAscending);
				AttrVector vecProfile = dataReader.srv.get(filterProfile, new AttrCndFilter());
				foreach (AttrObject attrProfile in vecProfile)
				{
					dataReader.m_dataRow = dataReader.m_datatable.NewRow();
					dataReader.m_dataRow["Id"] = (int)attrProfile[1];
					dataReader.m_dataRow["Name"] = (string)attrProfile[16];
					// The null test comes first because unboxing a missing value would throw; so a
					// missing or 0 rlp_default gives false, and only 1 gives true.
					dataReader.m_dataRow["Default"] = (attrProfile[10375] != null && (int)attrProfile[10375] == 1);
					dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
				}

				dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
				dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

				dataReader.logfile.infoLog("getProfileOverviewDataSet() finished", dataReader.LOG_CAT, "DsUserReporting", 0);
			}
			catch (Exception ex)
			{
				dataReader.logfile.errorLog(ex.ToString(), dataReader.LOG_CAT, "getProfileOverviewDataSet", 0);
				throw;
			}
		}
	}
}
