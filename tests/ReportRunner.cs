using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CALVENEX.RS.Extensions.DataExtensions;
using Microsoft.ReportingServices.DataProcessing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALVENEX.RS.Extensions.Tests
{
	/// <summary>Runs a report as Reporting Services does, on a data file that the test writes.</summary>
	internal static class ReportRunner
	{
		internal static List<Dictionary<string, object>> Run(string json, params string[] parameters)
		{
			string path = Path.Combine(Path.GetTempPath(), "nmdb-test-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(path, json);
			Environment.SetEnvironmentVariable("NMDB_DATA", path);
			// The unit map is built once per process from the data read first (AssignStaticPropertyId2Unit); each
			// data file here stands for a new process.
			typeof(DsDataReader).GetField("propIds2Units", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			try
			{
				DsConnectionWrapper connection = new DsConnectionWrapper();
				connection.Open();
				IDbCommand command = connection.CreateCommand();
				foreach (string p in parameters)
				{
					int eq = p.IndexOf('=');
					IDataParameter parameter = command.CreateParameter();
					parameter.ParameterName = p.Substring(0, eq);
					parameter.Value = p.Substring(eq + 1);
					command.Parameters.Add(parameter);
				}
				IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult);
				List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
				while (reader.Read())
				{
					Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
					for (int i = 0; i < reader.FieldCount; i++)
					{
						row[reader.GetName(i)] = reader.GetValue(i);
					}
					rows.Add(row);
				}
				return rows;
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
