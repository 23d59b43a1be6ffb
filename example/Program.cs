// The host's part, as Reporting Services plays it: open the extension's connection, create a command, add one
// parameter per report parameter, execute the reader and print the columns and every row.
// Usage: dotnet run --project example -- DATAFILE NAME=VALUE...   (for example @REPORTTYPE=HT_NODEGROUPLIST)
using System;
using System.IO;
using CALVENEX.RS.Extensions.DataExtensions;
using Microsoft.ReportingServices.DataProcessing;

internal static class Program
{
	private static int Main(string[] args)
	{
		if (args.Length < 1)
		{
			Console.Error.WriteLine("usage: Example DATAFILE NAME=VALUE...");
			return 2;
		}
		Environment.SetEnvironmentVariable("NMDB_DATA", Path.GetFullPath(args[0]));

		using (DsConnectionWrapper connection = new DsConnectionWrapper())
		{
			connection.ConnectionString = "Data Source=localhost";
			connection.Open();
			IDbCommand command = connection.CreateCommand();
			command.CommandText = "report";
			for (int i = 1; i < args.Length; i++)
			{
				int eq = args[i].IndexOf('=');
				IDataParameter parameter = command.CreateParameter();
				parameter.ParameterName = eq < 0 ? args[i] : args[i].Substring(0, eq);
				parameter.Value = eq < 0 ? "" : args[i].Substring(eq + 1);
				command.Parameters.Add(parameter);
			}
			using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
			{
				string[] names = new string[reader.FieldCount];
				for (int i = 0; i < names.Length; i++)
				{
					names[i] = reader.GetName(i) + " (" + reader.GetFieldType(i).Name + ")";
				}
				Console.WriteLine(string.Join("\t", names));
				while (reader.Read())
				{
					string[] cells = new string[names.Length];
					for (int i = 0; i < cells.Length; i++)
					{
						cells[i] = Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture);
					}
					Console.WriteLine(string.Join("\t", cells));
				}
			}
			connection.Close();
		}
		return 0;
	}
}
