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
		/// <summary>One stored object of the data file: its type, its buffer (or none) and its properties.</summary>
		internal static string Obj(int type, string buffer, string props)
		{
			return "{\"type\":" + type + (buffer == null ? "" : ",\"buffers\":[\"" + buffer + "\"]") + ",\"props\":{" + props + "}}";
		}

		internal static List<Dictionary<string, object>> Run(string json, params string[] parameters)
		{
			List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
			foreach (string p in parameters)
			{
				int eq = p.IndexOf('=');
				values.Add(new KeyValuePair<string, object>(p.Substring(0, eq), p.Substring(eq + 1)));
			}
			return Run(json, values);
		}

		/// <summary>
		/// Typed parameters, as Reporting Services passes them; an object[] is a multi-value parameter. The report runs
		/// <paramref name="times"/> times in this process, as the host renders it again; the last run's rows are returned.
		/// </summary>
		internal static List<Dictionary<string, object>> Run(string json, IEnumerable<KeyValuePair<string, object>> parameters, int times = 1)
		{
			string path = Path.Combine(Path.GetTempPath(), "nmdb-test-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(path, json);
			Environment.SetEnvironmentVariable("NMDB_DATA", path);
			// The unit map is built once per process from the data read first (AssignStaticPropertyId2Unit); each
			// data file here stands for a new process.
			typeof(DsDataReader).GetField("propIds2Units", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			try
			{
				List<Dictionary<string, object>> rows = null;
				for (int run = 0; run < times; run++)
				{
					rows = Execute(parameters);
				}
				return rows;
			}
			finally
			{
				File.Delete(path);
			}
		}

		private static List<Dictionary<string, object>> Execute(IEnumerable<KeyValuePair<string, object>> parameters)
		{
			DsConnectionWrapper connection = new DsConnectionWrapper();
			connection.Open();
			IDbCommand command = connection.CreateCommand();
			foreach (KeyValuePair<string, object> kv in parameters)
			{
				IDataParameter parameter = command.CreateParameter();
				parameter.ParameterName = kv.Key;
				if (kv.Value is object[] many)
				{
					((IDataMultiValueParameter)parameter).Values = many;
				}
				else
				{
					parameter.Value = kv.Value;
				}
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
	}
}
