/*
 * Puts one node's polls, samples, settings and run parameters into an in-memory JSON object store,
 * runs each history report over it through ReportRunner and checks the returned rows column by
 * column. Data assembles the objects, and Run passes them on with the report type and run
 * reference 1. The window is 1 March 00:00 to 2 March 00:00, so only the four samples from 08:00
 * to 08:15 count toward the expected values. The HISTORY tests use their own HistoryData instead,
 * and they pass typed parameters rather than run parameter objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static CALVENEX.RS.Extensions.Tests.ReportRunner;

namespace CALVENEX.RS.Extensions.Tests
{
	/// <summary>
	/// The history reports on one node (100, "router1") in group 50 with an interface poll 200 (utilisation 13312,
	/// errors 13392, octets 13315, response time 1597), an SNMP poll 201 (CPU 29, threshold "> 50" at severity 2)
	/// and an RPING poll 202 (step 30). Each series has one sample before the window, four inside
	/// (08:00, 08:05, 08:10, 08:15 on 1 March 2026) and one at its end, which the half-open window leaves out.
	/// </summary>
	public class HistoryTests
	{
		/// <summary>
		/// Apart from the given id, kind, title and name, each call writes the same fixed members,
		/// so all three polls belong to "router1" and the same groups. props is appended verbatim
		/// after a comma and must itself be JSON members.
		/// </summary>
		private static string Poll(int id, int kind, string title, string mo, string props)
		{
			return Obj(8320, "SharedBufferServerPoll", "\"1\":" + id + ",\"262\":" + kind + ",\"1330\":\"" + title + "\",\"36969\":\"" + mo
				+ "\",\"1536\":100,\"37204\":[50],\"36910\":[50],\"37268\":[60],\"37120\":\"router1\",\"8564\":2,\"36970\":300," + props);
		}

		/// <summary>Samples of one poll property: before the window, at 08:00, 08:05, 08:10, 08:15, and at the window's end.</summary>
		private static string Samples(int poll, int prop, params double[] values)
		{
			// The six times pair with the values by position, so a caller passes at most six
			// values, because a seventh would index past the array. The first time lies before the
			// window. The last one equals the window end and is left out.
			string[] times = { "2026-02-28T23:55:00Z", "2026-03-01T08:00:00Z", "2026-03-01T08:05:00Z", "2026-03-01T08:10:00Z", "2026-03-01T08:15:00Z", "2026-03-02T00:00:00Z" };
			// The invariant culture and the "0.0###" format write 40 as "40.0" and 18.75 as
			// "18.75" on any machine. The sample objects are joined with commas into one fragment,
			// which Data splices into the objects array.
			return string.Join(",", values.Select((v, i) => Obj(1791, null, "\"1621\":" + poll + ",\"261\":" + prop + ",\"1573\":{\"$date\":\"" + times[i] + "\"},\"1312\":" + v.ToString("0.0###", System.Globalization.CultureInfo.InvariantCulture))));
		}

		private static string Detail(int id, int poll, int prop, string name, string unit)
		{
			// The sequence and property tests read their step and property names and their units
			// ("Step 1", "ms", "%") from these records.
			return Obj(12536, null, "\"1\":" + id + ",\"1621\":" + poll + ",\"261\":" + prop + ",\"1330\":\"" + name + "\",\"1613\":\"" + unit + "\"");
		}

		/// <summary>A run parameter NAME=VALUE of run 1.</summary>
		private static string RunParam(string pair)
		{
			// Splitting at the first '=' keeps any later '=' inside the value. A pair without '='
			// gives -1 here, and Substring then throws ArgumentOutOfRangeException.
			int eq = pair.IndexOf('=');
			return Obj(9490, null, "\"9636\":1,\"16\":\"" + pair.Substring(0, eq) + "\",\"1312\":\"" + pair.Substring(eq + 1) + "\"");
		}

		private static string Data(params string[] runParams)
		{
			// STARTTIME and ENDTIME always come first, followed by the caller's parameters, each
			// turned into a parameter object of run 1.
			string runs = string.Join(",", new[] { "STARTTIME=01.03.2026 00:00:00", "ENDTIME=02.03.2026 00:00:00" }.Concat(runParams).Select(RunParam));
			// The run parameters are the last entries, and the JSON ends with "]}", which WithGap
			// relies on to append one more object.
			return "{\"objects\":[" + string.Join(",",
				Poll(200, 5, "eth0", "Gi0/1", "\"1597\":true,\"12336\":[]"),
				Poll(201, 7, "cpu", "CPU", "\"37115\":7,\"60501\":\"Processor\",\"12336\":[{\"261\":29,\"1330\":\"CPU Load\"}],"
					+ "\"12343\":[{\"261\":29,\"37222\":\"CPU Load\",\"60303\":0,\"60304\":[{\"60401\":2,\"60402\":50.0},{\"60401\":4,\"60402\":30.0}]}]"),
				Poll(202, 6, "ping", "RPING", "\"12336\":[]"),
				Detail(301, 201, 29, "CPU Load", "%"), Detail(302, 202, 30, "Step 1", "ms"),
				Obj(64, null, "\"261\":29"), Obj(64, null, "\"261\":30"),
				Obj(24832, null, "\"1\":29,\"16\":\"CPU Load\",\"17\":\"Processor load\",\"1613\":2"),
				Obj(9689, null, "\"9573\":1,\"9574\":\"maxpercentagevalue\",\"9575\":\"100\""),
				Samples(200, 13312, 40, 10, 30, 120, 20, 90), Samples(200, 13392, 5, 0, 1, 2, 3, 9),
				Samples(200, 13315, 9000, 1000, 3000, 4000, 2000, 7000), Samples(200, 1597, 99, 12, 18, 30, 15, 88),
				Samples(201, 29, 70, 25, 60, 140, 40, 80), Samples(202, 30, 9, 4, 6, 8, 5, 1),
				runs) + "]}";
		}

		private static List<Dictionary<string, object>> Run(string reportType, params string[] runParams)
		{
			// The run reference 1 matches the run id that RunParam writes into every parameter.
			return ReportRunner.Run(Data(runParams), "@REPORTTYPE=" + reportType, "@reportrunref=1");
		}

		/// <summary>The data with one more sample of the poll property, at 07:00 and without a value.</summary>
		private static string WithGap(string json, int poll, int prop)
		{
			// json.Length - 2 is the position just before the closing "]}", so the new sample
			// becomes the last element of the objects array. It has a poll, a property and a time
			// but no value member.
			return json.Insert(json.Length - 2, "," + Obj(1791, null, "\"1621\":" + poll + ",\"261\":" + prop + ",\"1573\":{\"$date\":\"2026-03-01T07:00:00Z\"}"));
		}

		private static object[] Column(List<Dictionary<string, object>> rows, string name)
		{
			// Indexing throws KeyNotFoundException when a row lacks the column, so a renamed
			// output column fails here instead of comparing nulls.
			return rows.Select(r => r[name]).ToArray();
		}

		private static object[] At(params int[] minutes)
		{
			// Minutes are counted from 08:00 on 1 March 2026, so At(0, 5, 10, 15) gives the four
			// in-window sample times. Each DateTime is boxed so that it compares against the
			// object values of the rows.
			return minutes.Select(m => (object)new DateTime(2026, 3, 1, 8, m, 0)).ToArray();
		}

		/// <summary>
		/// Each report runs once for the node (IDLIST 100) and once for the group (IDLIST 50). In
		/// the group variant, P_NAME is prefixed with the node name.
		/// </summary>
		[Theory]
		[InlineData("HT_PERFSINGLE", "100", "Gi0/1; eth0")]
		[InlineData("HT_PERFGROUP", "50", "router1,Gi0/1; eth0")]
		public void PerformanceListsTheInterfaceSamplesOfTheWindowWithUtilisationClampedToTheMaximum(string reportType, string ids, string name)
		{
			List<Dictionary<string, object>> rows = Run(reportType, "IDLIST=" + ids, "REPORTCONTENT=PERF_SING");

			Assert.Equal(At(0, 5, 10, 15), Column(rows, "P_TIMESTAMP"));
			// The in-window utilisation is 10, 30, 120, 20. The 120 is clamped to 100, the
			// maxpercentagevalue setting in Data, while the summary test below keeps the 120.
			Assert.Equal(new object[] { 10.0, 30.0, 100.0, 20.0 }, Column(rows, "P_UTIL"));
			Assert.Equal(new object[] { 0.0, 1.0, 2.0, 3.0 }, Column(rows, "P_ERROR"));
			Assert.Equal(new object[] { 1000.0, 3000.0, 4000.0, 2000.0 }, Column(rows, "P_OCTETS"));
			Assert.All(rows, r => Assert.Equal(300.0, r["P_INTERVAL"]));
			Assert.All(rows, r => Assert.Equal(name, r["P_NAME"]));
			// With REPORTCONTENT PERF_SING, the performance part is shown and the capacity part is
			// hidden.
			Assert.All(rows, r => Assert.Equal(new object[] { false, true }, new[] { r["P_HIDE_PERF"], r["P_HIDE_CAP"] }));
		}

		[Theory]
		[InlineData("HT_PERFSINGLESUM", "100", "Gi0/1; eth0")]
		[InlineData("HT_PERFGROUPSUM", "50", "router1,Gi0/1; eth0")]
		public void PerformanceSummaryGivesMaxMinAverageAndOctetSumOfTheWindow(string reportType, string ids, string name)
		{
			Dictionary<string, object> row = Assert.Single(Run(reportType, "IDLIST=" + ids));

			Assert.Equal(name, row["P_NAME"]);
			// P_EFF_INTERVAL is compared as the int 300, not the double 300.0. Assert.Equal on
			// objects fails when the boxed types differ.
			Assert.Equal(300, row["P_EFF_INTERVAL"]);
			// The summary does not clamp: the maximum is 120, the minimum 10, and the average (10
			// + 30 + 120 + 20) / 4 = 45.
			Assert.Equal(new object[] { 120.0, 10.0, 45.0 }, new[] { row["P_UTIL_MAX"], row["P_UTIL_MIN"], row["P_UTIL_AVG"] });
			// The errors 0, 1, 2, 3 average 6 / 4 = 1.5. The 5 before the window and the 9 at its
			// end are not counted.
			Assert.Equal(new object[] { 3.0, 0.0, 1.5 }, new[] { row["P_ERROR_MAX"], row["P_ERROR_MIN"], row["P_ERROR_AVG"] });
			// The octets add up to 1000 + 3000 + 4000 + 2000 = 10000, and their average is 10000 /
			// 4 = 2500.
			Assert.Equal(new object[] { 4000.0, 1000.0, 10000.0, 2500.0 },
				new[] { row["P_OCTETS_MAX"], row["P_OCTETS_MIN"], row["P_OCTETS_SUM"], row["P_OCTETS_AVG"] });
		}

		[Theory]
		[InlineData("HT_RESPSINGLE", "100", "Gi0/1; eth0")]
		[InlineData("HT_RESPGROUP", "50", "router1,Gi0/1; eth0")]
		public void ResponseTimesComeFromTheResponseTimeArchive(string reportType, string ids, string name)
		{
			List<Dictionary<string, object>> rows = Run(reportType, "IDLIST=" + ids);

			Assert.Equal(At(0, 5, 10, 15), Column(rows, "P_TIMESTAMP"));
			// These are the in-window samples of property 1597 of poll 200, not the utilisation
			// values.
			Assert.Equal(new object[] { 12.0, 18.0, 30.0, 15.0 }, Column(rows, "P_RESPONSETIME"));
			// P_ID holds the poll id 200 and P_NODE_ID the node id 100, both boxed as int.
			Assert.All(rows, r => Assert.Equal(new object[] { name, 200, 100 }, new[] { r["P_NAME"], r["P_ID"], r["P_NODE_ID"] }));

			// In the undefined archive mode (aggrmodehist 1) the maximum is listed, and a sample without one gives no row.
			rows = ReportRunner.Run(WithGap(Data("IDLIST=" + ids, "aggrmodehist=1"), 200, 1597), "@REPORTTYPE=" + reportType, "@reportrunref=1");
			// The added 07:00 sample has no value, and with it the rows are the same four as
			// without it.
			Assert.Equal(new object[] { 12.0, 18.0, 30.0, 15.0 }, Column(rows, "P_RESPONSETIME"));
		}

		[Theory]
		[InlineData("HT_RESPSINGLESUM", "100")]
		[InlineData("HT_RESPGROUPSUM", "50")]
		public void ResponseSummaryGivesMaxMinAndAverageOfTheWindow(string reportType, string ids)
		{
			Dictionary<string, object> row = Assert.Single(Run(reportType, "IDLIST=" + ids));

			Assert.Equal("router1,Gi0/1; eth0", row["P_NAME"]);
			// The average is (12 + 18 + 30 + 15) / 4 = 75 / 4 = 18.75. Both the single and the
			// group summary give the name with the node prefix.
			Assert.Equal(new object[] { 30.0, 12.0, 18.75 }, new[] { row["P_RESPONSE_MAX"], row["P_RESPONSE_MIN"], row["P_RESPONSE_AVG"] });
		}

		[Theory]
		[InlineData("HT_SEQSINGLE", "100", "RPING; ping Step 1")]
		[InlineData("HT_SEQGROUP", "50", "router1 RPING; ping Step 1")]
		public void SequencesListTheStepsOfTheRpingPolls(string reportType, string ids, string name)
		{
			List<Dictionary<string, object>> rows = Run(reportType, "IDLIST=" + ids);

			Assert.Equal(At(0, 5, 10, 15), Column(rows, "P_TIMESTAMP"));
			// These are the step samples of poll 202. P_ID is the detail record 302, not the poll.
			Assert.Equal(new object[] { 4.0, 6.0, 8.0, 5.0 }, Column(rows, "P_VALUE"));
			Assert.All(rows, r => Assert.Equal(new object[] { name, 302, 100 }, new[] { r["P_NAME"], r["P_ID"], r["P_NODE_ID"] }));
		}

		[Theory]
		[InlineData("HT_SEQSINGLESUM", "100", "RPING; ping Step 1")]
		[InlineData("HT_SEQGROUPSUM", "50", "router1 RPING; ping Step 1")]
		public void SequenceSummaryGivesMaxMinAndAverageOfEachStep(string reportType, string ids, string name)
		{
			Dictionary<string, object> row = Assert.Single(Run(reportType, "IDLIST=" + ids));

			Assert.Equal(name, row["P_NAME"]);
			// The step average is (4 + 6 + 8 + 5) / 4 = 23 / 4 = 5.75.
			Assert.Equal(new object[] { 8.0, 4.0, 5.75 }, new[] { row["P_SEQUENCE_MAX"], row["P_SEQUENCE_MIN"], row["P_SEQUENCE_AVG"] });
		}

		[Theory]
		[InlineData("HT_PROPSINGLE", "100", "CPU; cpu CPU Load")]
		[InlineData("HT_PROPGROUP", "50", "router1 CPU; cpu CPU Load")]
		public void PropertiesListTheDetectedPropertiesWithoutPercentagesAboveTheMaximum(string reportType, string ids, string name)
		{
			List<Dictionary<string, object>> rows = Run(reportType, "IDLIST=" + ids);

			// The 140 at 08:10 is above the maximum percentage of 100 and gives no row, so only
			// three timestamps remain.
			Assert.Equal(At(0, 5, 15), Column(rows, "P_TIMESTAMP"));
			Assert.Equal(new object[] { 25.0, 60.0, 40.0 }, Column(rows, "P_VALUE"));
			// P_ID joins the poll and the property as "201_29".
			Assert.All(rows, r => Assert.Equal(new object[] { name, "201_29", 100 }, new[] { r["P_NAME"], r["P_ID"], r["P_NODE_ID"] }));
		}

		[Theory]
		[InlineData("HT_PROPSINGLESUM", "100", "CPU; cpu CPU Load")]
		[InlineData("HT_PROPGROUPSUM", "50", "router1 CPU; cpu CPU Load")]
		public void PropertySummaryAggregatesEverySampleOfTheWindow(string reportType, string ids, string name)
		{
			Dictionary<string, object> row = Assert.Single(Run(reportType, "IDLIST=" + ids));

			Assert.Equal(name, row["P_NAME"]);
			// The summary keeps all four samples, the 140 included: (25 + 60 + 140 + 40) / 4 = 265
			// / 4 = 66.25.
			Assert.Equal(new object[] { 140.0, 25.0, 66.25 }, new[] { row["P_PROP_MAX"], row["P_PROP_MIN"], row["P_PROP_AVG"] });
		}

		[Fact]
		public void PropertyHistoryOfAPollPropertyPairDropsPercentagesAboveMaxPercentageValueAlsoFromItsAggregates()
		{
			// Here IDLIST names a poll;property pair rather than a node or a group.
			List<Dictionary<string, object>> rows = Run("HT_PROPSEQSINGLE", "IDLIST=201;29");

			Assert.Equal(At(0, 5, 15), Column(rows, "P_TIMESTAMP"));
			Assert.Equal(new object[] { 25.0, 60.0, 40.0 }, Column(rows, "P_VALUE"));
			Dictionary<string, object> row = rows[0];
			// Unlike the other property reports, P_NAME here has no space between the poll title
			// and the property name.
			Assert.Equal(new object[] { "router1", "CPU; cpuCPU Load", "CPU Load", "Processor load", "201_29" },
				new[] { row["P_NODENAME"], row["P_NAME"], row["P_PROPNAME"], row["P_PROPDESCR"], row["P_ID"] });
			// max and min skip 140 %; the average weighs the three others by their 300 s; a sum of percentages is 0.
			Assert.Equal(new object[] { 60.0, 25.0, 125.0 / 3, 0.0 }, new[] { row["P_MAXIMUM"], row["P_MINIMUM"], row["P_AVERAGE"], row["P_SUM"] });
		}

		[Theory]
		[InlineData("GRPLST", "dispList0=1")]
		[InlineData("LISTOL", "dispList0=1")]
		[InlineData("ALN1MP", "mergeProps0=1", "dispAllinOne0=1")]
		[InlineData("ALN1MO", "mergeProps0=0", "dispAllinOne0=1")]
		[InlineData("MRGPRP", "mergeProps0=1", "dispAllinOne0=0")]
		[InlineData("SINGLE", "mergeProps0=0", "dispAllinOne0=0")]
		[InlineData("PIECHT", "graphtype0=3")]
		public void PropertySequenceGraphListsTheSamplesWithThresholdSeverityAndViolationIntervals(string dest, params string[] display)
		{
			// The report type is "HT_PROPSEQ" + code + "0", and every display parameter ends in
			// the same index 0. clpropertyidlist and severityidlist choose property 29 at severity
			// 2, the threshold "> 50" on poll 201.
			List<Dictionary<string, object>> rows = Run("HT_PROPSEQ" + dest + "0", display.Concat(new[] { "IDLIST0=201;29", "clpropertyidlist=29", "severityidlist=2" }).ToArray());

			Assert.Equal(At(0, 5, 15), Column(rows, "P_TIMESTAMP"));
			Assert.Equal(new object[] { 25.0, 60.0, 40.0 }, Column(rows, "P_VALUE"));
			// Only 60 exceeds the threshold 50; the next archive entry (08:10, dropped as 140 %) is 300 s later.
			Assert.Equal(new object[] { 0.0, 300.0, 0.0 }, Column(rows, "P_VIOLATIONINTERVAL"));
			// Every row belongs to the same single diagram.
			Assert.Equal(new object[] { 1, 1, 1 }, Column(rows, "P_DIAGRAMCOUNT"));
			Dictionary<string, object> row = rows[0];
			// The aggregates drop the 140 here as well: the maximum is 60, the minimum 25, and the
			// average (25 + 60 + 40) / 3.
			Assert.Equal(new object[] { 60.0, 25.0, 125.0 / 3, 0.0 }, new[] { row["P_MAXIMUM"], row["P_MINIMUM"], row["P_AVERAGE"], row["P_SUM"] });
			// The threshold, operator, colour and severity come from poll 201's entry at severity
			// 2. The unit comes from detail record 301, and "Processor" from the poll.
			Assert.Equal(new object[] { 50.0, ">", "yellow", "Critical", "%", "Processor", "CPU Load", "201_29" },
				new[] { row["P_THRESHOLD"], row["P_OPERATOR"], row["P_COLOR"], row["P_SEVERITY"], row["P_UNIT"], row["P_SUBTYPE_AS_STRING"], row["P_PROPNAME"], row["P_ID"] });
		}

		[Fact]
		public void PropertySequenceGivesNoRowsToTheDisplaysItsParametersSwitchOff()
		{
			// Each call repeats a working display from the theory above with one parameter
			// changed: SINGLE with mergeProps0=1, LISTOL with dispList0=0, and PIECHT without
			// graphtype0=3.
			Assert.Empty(Run("HT_PROPSEQSINGLE0", "IDLIST0=201;29", "clpropertyidlist=29", "severityidlist=2", "mergeProps0=1"));
			Assert.Empty(Run("HT_PROPSEQLISTOL0", "IDLIST0=201;29", "clpropertyidlist=29", "severityidlist=2", "dispList0=0"));
			Assert.Empty(Run("HT_PROPSEQPIECHT0", "IDLIST0=201;29", "clpropertyidlist=29", "severityidlist=2"));
		}

		[Fact]
		public void PropertySequenceGivesNoRowsToAPropertyThatNeverViolatesAfterOneWithoutDetailRecord()
		{
			// 31 at severity 7 ("None") would list every sample but has no detail record on poll 201; 29 at severity 1 has no threshold.
			Assert.Empty(Run("HT_PROPSEQLISTOL0", "IDLIST0=201;31;29", "clpropertyidlist=31,29", "severityidlist=7,1"));
		}

		[Fact]
		public void PropertySequenceSkipsASampleWithoutValueAlsoWhenLookingForAViolation()
		{
			// WithGap adds a valueless 07:00 sample of poll 201, property 29, to a run that
			// otherwise lists 25, 60 and 40.
			List<Dictionary<string, object>> rows = ReportRunner.Run(WithGap(Data("IDLIST0=201;29", "clpropertyidlist=29", "severityidlist=2"), 201, 29), "@REPORTTYPE=HT_PROPSEQLISTOL0", "@reportrunref=1");

			Assert.Equal(new object[] { 25.0, 60.0, 40.0 }, Column(rows, "P_VALUE"));
		}

		[Fact]
		public void OnlyViolationsKeepTheIntervalToTheNextArchiveEntryAfterSkippedSamples()
		{
			// 25 is skipped as no violation, so the violating 60 is the first row but the second archive entry.
			List<Dictionary<string, object>> rows = Run("HT_PROPSEQLISTOL0", "IDLIST0=201;29", "clpropertyidlist=29", "severityidlist=2", "onlyThrshldViol0=1");

			Dictionary<string, object> row = Assert.Single(rows);
			// The interval is 300 s because it runs to the next archive entry at 08:10, not to the
			// next listed row.
			Assert.Equal(new object[] { 60.0, 300.0, ">" }, new[] { row["P_VALUE"], row["P_VIOLATIONINTERVAL"], row["P_OPERATOR"] });
		}

		[Fact]
		public void DynamicIdListFindsTheFirstClassPropertyPairOfMotProps()
		{
			// No IDLIST0 is given. DYNAMICIDLIST=1 makes the report work from motProps0, and the
			// rows equal those that IDLIST0=201;29 gives.
			List<Dictionary<string, object>> rows = Run("HT_PROPSEQLISTOL0", "DYNAMICIDLIST=1", "motProps0=7;29", "clpropertyidlist=29", "severityidlist=2");

			Assert.Equal(new object[] { 25.0, 60.0, 40.0 }, Column(rows, "P_VALUE"));
		}

		/// <summary>HISTORY takes its parameters typed, as Reporting Services passes them, and without "@".</summary>
		private static List<Dictionary<string, object>> History(string json, object properties)
		{
			// Apart from the report type, the keys have no "@". starttime and endtime are DateTime
			// values covering the same day as Data's window. The group ids are ints, and
			// properties is either an int or an object array.
			Dictionary<string, object> values = new Dictionary<string, object>
			{
				{ "@REPORTTYPE", "HISTORY" }, { "starttime", new DateTime(2026, 3, 1) }, { "endtime", new DateTime(2026, 3, 2) },
				{ "nodeGroupId", 50 }, { "moGroupIds", 60 }, { "properties", properties }, { "nodenamePattern", "rout" }, { "polltitlePattern", "" }
			};
			// This overload takes the typed values directly instead of NAME=VALUE strings.
			return ReportRunner.Run(json, values);
		}

		private static string HistoryData(string cpuSamples)
		{
			// There are no run parameters, threshold or settings objects here, so only the polls,
			// the definition of property 29 and the samples feed HISTORY. The caller supplies the
			// CPU samples so that each test can choose its own values.
			return "{\"objects\":[" + string.Join(",",
				Poll(200, 5, "eth0", "Gi0/1", "\"12336\":[{\"261\":13312,\"1330\":\"Utilization\"},{\"261\":13315,\"1330\":\"Octets\"}]"),
				Poll(201, 7, "cpu", "CPU", "\"12336\":[{\"261\":29,\"1330\":\"CPU Load\"}]"),
				Obj(24832, null, "\"1\":29,\"1613\":2"),
				Samples(200, 13312, 40, 10, 30, 120, 20, 90), Samples(200, 13315, 9000, 1000, 3000, 4000, 2000, 7000), cpuSamples) + "]}";
		}

		[Fact]
		public void HistoryListsTheChosenPropertiesOfThePollsOfTheNodeAndMoGroups()
		{
			// Choosing property 29 alone keeps the CPU rows and leaves out both interface
			// properties.
			List<Dictionary<string, object>> rows = History(HistoryData(Samples(201, 29, 70, 25, 60, 140, 40, 80)), 29);

			Assert.Equal(At(0, 5, 10, 15), Column(rows, "TIMESTAMP"));
			// The 140 stays because the default maximum of 250 applies.
			Assert.Equal(new object[] { 25.0, 60.0, 140.0, 40.0 }, Column(rows, "VALUE"));
			Dictionary<string, object> row = rows[0];
			Assert.Equal(new object[] { "router1", "cpu", "CPU Load" }, new[] { row["NODE_TITLE"], row["POLL_TITLE"], row["PROPERTY_TITLE"] });
			// HISTORY runs before the report settings are read, so maxPercentageValue is its default 250.
			Assert.Equal(new object[] { 140.0, 25.0, 66.25, 0.0 }, new[] { row["MAXIMUM"], row["MINIMUM"], row["AVERAGE"], row["SUM"] });
		}

		[Fact]
		public void HistoryCutsOffPercentagesAboveTheMaximumButNotOctets()
		{
			// The 260 at 08:10 is now above 250 and is dropped.
			List<Dictionary<string, object>> rows = History(HistoryData(Samples(201, 29, 70, 25, 260, 60, 40, 80)), new object[] { 29, 13315 });

			// Polls come sorted by node and poll title: cpu (29, "%" from its definition's unit code 2), then eth0 (13315, "B").
			Assert.Equal(new object[] { "CPU Load", "CPU Load", "CPU Load", "Octets", "Octets", "Octets", "Octets" }, Column(rows, "PROPERTY_TITLE"));
			// All four in-window octet values remain, because the octets are not percentages.
			Assert.Equal(new object[] { 25.0, 60.0, 40.0, 1000.0, 3000.0, 4000.0, 2000.0 }, Column(rows, "VALUE"));
			// The CPU aggregates skip the 260: the average is (25 + 60 + 40) / 3, and the sum of
			// percentages is 0.
			Assert.Equal(new object[] { 60.0, 25.0, 125.0 / 3, 0.0 }, new[] { rows[0]["MAXIMUM"], rows[0]["MINIMUM"], rows[0]["AVERAGE"], rows[0]["SUM"] });
			// For the octets, AVERAGE is 10000 / 4 = 2500 and SUM is 10000. Note that AVERAGE
			// precedes SUM in this array.
			Assert.Equal(new object[] { 4000.0, 1000.0, 2500.0, 10000.0 }, new[] { rows[3]["MAXIMUM"], rows[3]["MINIMUM"], rows[3]["AVERAGE"], rows[3]["SUM"] });
		}
	}
}
