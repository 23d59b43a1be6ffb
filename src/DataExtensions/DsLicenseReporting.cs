/*
 * Builds the license overview table for a DsDataReader: one row per object returned from a named
 * shared buffer on dataReader.srv, with the finished table added to dataReader.m_dataset and
 * dataReader.m_ie pointed at its rows. Failures are logged and rethrown, and the table is then
 * left out of the dataset.
 */
using System;
using System.Data;

using NMDB;

using CALVENEX.RS.Extensions.Resources;

namespace CALVENEX.RS.Extensions.DataExtensions
{
	internal static class DsLicenseReporting
	{
		internal static void getLicenseOverviewDataSet(DsDataReader dataReader)
		{
			try
			{
				dataReader.logfile.infoLog("getLicenseOverviewDataSet() started", dataReader.LOG_CAT, "DsLicenseReporting", 0);

				dataReader.m_datatable = new DataTable("HT_LICENSEOVERVIEW");
				dataReader.m_datatable.Columns.Add("Id", typeof(int));
				dataReader.m_datatable.Columns.Add("Name", typeof(string));
				dataReader.m_datatable.Columns.Add("Version", typeof(string));
				dataReader.m_datatable.Columns.Add("Count", typeof(int));
				dataReader.m_datatable.Columns.Add("Date", typeof(DateTime));
				dataReader.m_datatable.Columns.Add("Serial", typeof(string));
				dataReader.m_datatable.Columns.Add("SystemCode", typeof(string));

				SharedBuffer dbLicense = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerLicense");
				AttrGetFilter filterLicense = new AttrGetFilter();
				// The filter lists the attributes read in the loop below: object id, product, node
				// count, license number and system code.
				filterLicense.Props(1,
					(int)HyNetMan.HICONF_ai.hiconfType_vai_ObjectId_vai,
					(int)HyNetMan.HICONF_LicensedProducts_ai.HICONF_LicensedProducts_Product_vai,
					(int)HyNetMan.HICONF_LicensedProducts_ai.HICONF_LicensedProducts_NumberOfNodes_vai,
					(int)HyNetMan.HICONF_LicensedProducts_ai.HICONF_LicensedProducts_LicenseNumber_vai,
					(int)HyNetMan.HICONF_LicensedProducts_ai.HICONF_LicensedProducts_SystemCode_vai);
				// Every object the query returns becomes a row; an empty result gives an empty
				// table that is still added and enumerated.
				AttrVector vecLicense = dbLicense.get_objects(0, filterLicense);
				foreach (AttrObject attrLicense in vecLicense)
				{
					dataReader.m_dataRow = dataReader.m_datatable.NewRow();
					// Each cast expects the attribute to hold a value of exactly that type; a
					// mismatch throws into the catch block before the table reaches the dataset.
					dataReader.m_dataRow["Id"] = (int)attrLicense[(int)HyNetMan.HICONF_LicensedProducts_ai.hiconfType_vai_ObjectId_vai];
					dataReader.m_dataRow["Name"] = (string)attrLicense[(int)HyNetMan.HICONF_LicensedProducts_ai.HICONF_LicensedProducts_Product_vai];
					// Version and Date are constants written to every row, not read from the
					// license object.
					dataReader.m_dataRow["Version"] = "3.0";
					dataReader.m_dataRow["Count"] = (int)attrLicense[(int)HyNetMan.HICONF_LicensedProducts_ai.HICONF_LicensedProducts_NumberOfNodes_vai];
					dataReader.m_dataRow["Date"] = new DateTime(2012, 12, 31);
					dataReader.m_dataRow["Serial"] = (string)attrLicense[(int)HyNetMan.HICONF_LicensedProducts_ai.HICONF_LicensedProducts_LicenseNumber_vai];
					dataReader.m_dataRow["SystemCode"] = (string)attrLicense[(int)HyNetMan.HICONF_LicensedProducts_ai.HICONF_LicensedProducts_SystemCode_vai];
					dataReader.m_datatable.Rows.Add(dataReader.m_dataRow);
				}

				dataReader.m_dataset.Tables.Add(dataReader.m_datatable);
				dataReader.m_ie = dataReader.m_datatable.Rows.GetEnumerator();

				dataReader.logfile.infoLog("getLicenseOverviewDataSet() finished", dataReader.LOG_CAT, "DsLicenseReporting", 0);
			}
			catch (Exception ex)
			{
				dataReader.logfile.errorLog(ex.ToString(), dataReader.LOG_CAT, "getLicenseOverviewDataSet", 0);

				throw ex;
			}
		}
	}
}
