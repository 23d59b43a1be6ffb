/*
 * Tests the node-group list report and two parts of the data extension: the parameter collection
 * and the connection's command. The list report runs through ReportRunner over a JSON store of
 * four groups, and the other tests build DsDataParameterCollection and DsConnectionWrapper
 * directly.
 */
using System;
using System.Collections.Generic;
using CALVENEX.RS.Extensions.DataExtensions;
using Microsoft.ReportingServices.DataProcessing;
using Xunit;

namespace CALVENEX.RS.Extensions.Tests
{
	public class BuildTests
	{
		private static string Group(int id, string name, int root, string path)
		{
			return "{\"type\":8224,\"buffers\":[\"SharedBufferServerGroup\"],\"props\":{\"1\":" + id + ",\"1330\":\"" + name
				+ "\",\"36908\":[" + root + "],\"36909\":\"" + path + "\"}}";
		}

		[Fact]
		public void NodeGroupListGivesThePathsOfTheNodeGroupsSorted()
		{
			string json = "{\"objects\":[" + Group(3, "Zeta", -1, "/Custom") + "," + Group(4, "Alpha", -9, "/Location") + ","
				+ Group(5, "Beta", -1, "/Custom") + "," + Group(6, "Servers", -6, "/MO") + "]}";

			List<Dictionary<string, object>> rows = ReportRunner.Run(json, "@REPORTTYPE=HT_NODEGROUPLIST");

			// Group 6, with root -6, is left out. The others are sorted by path, so Beta (5) comes
			// before Zeta (3).
			Assert.Equal(new object[] { 5, 3, 4 }, rows.ConvertAll(r => r["Id"]));
			Assert.Equal(new object[] { "/Custom/Beta", "/Custom/Zeta", "/Location/Alpha" }, rows.ConvertAll(r => r["Name"]));
		}

		[Fact]
		public void ParameterCollectionRefusesUnnamedParametersAndFindsNamesWhateverTheirCase()
		{
			DsDataParameterCollection parameters = new DsDataParameterCollection();
			Assert.Throws<ArgumentException>(() => parameters.Add(new DsDataParameter()));

			DsDataParameter reportType = new DsDataParameter("@ReportType", "HT_NODEGROUPLIST");
			parameters.Add(new DsDataParameter("@uuid", ""));
			parameters.Add(reportType);

			// Both GetByName and the indexer find @ReportType under @REPORTTYPE.
			Assert.Same(reportType, parameters.GetByName("@REPORTTYPE"));
			Assert.Same(reportType, parameters["@REPORTTYPE"]);
		}

		[Fact]
		public void ExecuteReaderNeedsAnOpenConnection()
		{
			DsConnectionWrapper connection = new DsConnectionWrapper();
			IDbCommand command = connection.CreateCommand();

			// The connection is never opened, so ExecuteReader throws.
			Assert.Throws<InvalidOperationException>(() => command.ExecuteReader(CommandBehavior.SingleResult));
		}
	}
}
