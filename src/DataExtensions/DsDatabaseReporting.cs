/*
 * Builds the single result table of a report query from a shared buffer of the monitoring server.
 * Each method replaces the reader's table with a new named one, copies one row per buffer object
 * into it, attaches it to the reader's dataset and points the reader's row enumerator at that
 * table. The reader object carries all state between these steps (server connection, log, table,
 * current row, dataset, enumerator), so srv, logfile and m_dataset must already be set, and the
 * reader then serves the rows through m_ie.
 */
using System;
using System.Data;

using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
	/// <summary>
	/// Fills the reader's table, dataset and row enumerator with the SQL Server instance of the
	/// monitoring database and with its databases.
	/// Shared buffers and properties read (string keys, as the SC buffers use them):
	///   "SharedBufferServerSQLServer", one object per instance:
	///     "SQL.Instance.Name" string, "SQL.Instance.Version" string, "SQL.Instance.Edition" string
	///   "SharedBufferServerDatabase", one object per database:
	///     "DB.Name" string, "DB.Size" double (size in MB), "DB.Status" string
	/// </summary>
	internal static class DsDatabaseReporting
	{
		/// <summary>
		/// These keys serve both the get filter's property list and the lookups on each returned
		/// object, so renaming one here changes both sides at once.
		/// </summary>
		private const string PROP_SQL_INSTANCE_NAME = "SQL.Instance.Name";
		private const string PROP_SQL_INSTANCE_VERSION = "SQL.Instance.Version";
		private const string PROP_SQL_INSTANCE_EDITION = "SQL.Instance.Edition";
		private const string PROP_DB_NAME = "DB.Name";
		private const string PROP_DB_SIZE = "DB.Size";
		private const string PROP_DB_STATUS = "DB.Status";

		internal static void getSQLServerOverviewDataSet(DsDataReader dataReader)
		{
			try
			{
				dataReader.logfile.infoLog("getSQLServerOverviewDataSet() started", dataReader.LOG_CAT, "DsDatabaseReporting", 0);

				dataReader.m_datatable = new DataTable("HT_SQLSERVER_OVERVIEW");
				dataReader.m_datatable.Columns.Add("Name", typeof(string));
				dataReader.m_datatable.Columns.Add("Version", typeof(string));
				dataReader.m_datatable.Columns.Add("Edition", typeof(string));

				SharedBuffer sbSQLServer = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerSQLServer");
				AttrGetFilter filterSQLServer = new AttrGetFilter();
				filterSQLServer.Props(PROP_SQL_INSTANCE_NAME, PROP_SQL_INSTANCE_VERSION, PROP_SQL_INSTANCE_EDITION);
				// Offset 0 and a condition filter with no conditions set ask for the buffer's
				// objects without narrowing them down.
				AttrVector vecSQLServer = sbSQLServer.get_objects(0, filterSQLServer, new AttrCndFilter());
				foreach (AttrObject attrSQLServer in vecSQLServer)
				{
					dataReader.m_dataRow = dataReader.m_datatable.NewRow();
					dataReader.m_dataRow["Name"] = (string)attrSQLServer[PROP_SQL_INSTANCE_NAME];
					dataReader.m_dataRow["Version"] = (string)attrSQLServer[PROP_SQL_INSTANCE_VERSION];
					dataReader.m_dataRow["Edition"] = (string)attrSQLServer[PROP_SQL_INSTANCE_EDITION];
					dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
				}

				// The table is attached and the enumerator taken only after the loop, so the
				// enumerator walks every row added above; a dataset that already holds a table of
				// this name rejects it with DuplicateNameException.
				dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
				dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

				dataReader.logfile.infoLog("getSQLServerOverviewDataSet() finished", dataReader.LOG_CAT, "DsDatabaseReporting", 0);
			}
			catch (Exception ex)
			{
				dataReader.logfile.errorLog(ex.ToString(), dataReader.LOG_CAT, "getSQLServerOverviewDataSet", 0);
				// throw; rethrows with the original stack trace, so the host still sees the
				// failure after it has been logged under this method's name.
				throw;
			}
		}

		internal static void getDatabasesOverviewDataSet(DsDataReader dataReader)
		{
			try
			{
				dataReader.logfile.infoLog("getDatabasesOverviewDataSet() started", dataReader.LOG_CAT, "DsDatabaseReporting", 0);

				dataReader.m_datatable = new DataTable("HT_DATABASES_OVERVIEW");
				dataReader.m_datatable.Columns.Add("Name", typeof(string));
				dataReader.m_datatable.Columns.Add("Size", typeof(double));
				dataReader.m_datatable.Columns.Add("Status", typeof(string));

				SharedBuffer sbDatabase = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerDatabase");
				AttrGetFilter filterDatabase = new AttrGetFilter();
				filterDatabase.Props(PROP_DB_NAME, PROP_DB_SIZE, PROP_DB_STATUS);
				AttrVector vecDatabase = sbDatabase.get_objects(0, filterDatabase, new AttrCndFilter());
				foreach (AttrObject attrDatabase in vecDatabase)
				{
					dataReader.m_dataRow = dataReader.m_datatable.NewRow();
					dataReader.m_dataRow["Name"] = (string)attrDatabase[PROP_DB_NAME];
					dataReader.m_dataRow["Size"] = Convert.ToDouble((object)attrDatabase[PROP_DB_SIZE]);
					dataReader.m_dataRow["Status"] = (string)attrDatabase[PROP_DB_STATUS];
					dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
				}

				dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
				dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

				dataReader.logfile.infoLog("getDatabasesOverviewDataSet() finished", dataReader.LOG_CAT, "DsDatabaseReporting", 0);
			}
			catch (Exception ex)
			{
				dataReader.logfile.errorLog(ex.ToString(), dataReader.LOG_CAT, "getDatabasesOverviewDataSet", 0);
				throw;
			}
		}
	}
}
