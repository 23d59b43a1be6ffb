// The host's part, as Reporting Services plays it: open the extension's connection, create a command, add one
// parameter per report parameter, execute the reader and print the columns and every row.
// Usage: dotnet run --project example -- DATAFILE NAME=VALUE...   (for example @REPORTTYPE=HT_NODEGROUPLIST);
// NAME:int=VALUE and NAME:datetime=VALUE pass typed values (see SetTyped). An argument "+" starts another dataset
// of the same report, with its own parameters: the datasets run one after another in this one process, as Reporting
// Services runs the datasets of a report (HT_HEALTHDETAIL + HT_HEALTHAVG + HT_PROPSEQHEALTH need that).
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
			for (int first = 1; first <= args.Length; first++)
			{
				int last = Array.IndexOf(args, "+", first);
				last = last < 0 ? args.Length : last;
				if (first > 1)
				{
					Console.WriteLine();
				}
				RunDataset(connection, args, first, last);
				first = last;
			}
			connection.Close();
		}
		return 0;
	}

	/// <summary>Runs one dataset with the parameters args[first..last) and prints its columns and rows.</summary>
	private static void RunDataset(DsConnectionWrapper connection, string[] args, int first, int last)
	{
		IDbCommand command = connection.CreateCommand();
		command.CommandText = "report";
		for (int i = first; i < last; i++)
		{
			int eq = args[i].IndexOf('=');
			IDataParameter parameter = command.CreateParameter();
			parameter.ParameterName = eq < 0 ? args[i] : args[i].Substring(0, eq);
			parameter.Value = eq < 0 ? "" : args[i].Substring(eq + 1);
			SetTyped(parameter);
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
					object value = reader.GetValue(i);
					cells[i] = value is byte[] bytes ? Convert.ToBase64String(bytes) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
				}
				Console.WriteLine(string.Join("\t", cells));
			}
		}
	}

	/// <summary>
	/// A typed report parameter, as Reporting Services passes one: NAME:int=5 gives an int, NAME:int=5,6 a
	/// multi-value parameter of ints (Values), NAME:datetime=2026-03-01T00:00:00 a DateTime. Other names stay strings.
	/// </summary>
	private static void SetTyped(IDataParameter parameter)
	{
		int colon = parameter.ParameterName.IndexOf(':');
		if (colon < 0)
		{
			return;
		}
		string type = parameter.ParameterName.Substring(colon + 1).ToLowerInvariant();
		string text = (string)parameter.Value;
		parameter.ParameterName = parameter.ParameterName.Substring(0, colon);
		if (type == "datetime")
		{
			parameter.Value = DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
		}
		else if (type == "int" && text.Contains(','))
		{
			string[] parts = text.Split(',');
			object[] values = new object[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				values[i] = int.Parse(parts[i], System.Globalization.CultureInfo.InvariantCulture);
			}
			((IDataMultiValueParameter)parameter).Values = values;
			parameter.Value = values[0];
		}
		else if (type == "int")
		{
			parameter.Value = int.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
		}
		else
		{
			throw new ArgumentException("unknown parameter type " + type + " (int, datetime)");
		}
	}
}
