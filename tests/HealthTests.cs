using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static CALVENEX.RS.Extensions.Tests.ReportRunner;

namespace CALVENEX.RS.Extensions.Tests
{
	/// <summary>
	/// HT_HEALTHDETAIL, HT_HEALTHAVG and HT_PROPSEQHEALTH. The data: window 30.11.2026 08:00-13:00 UTC, so the health
	/// grid (300 steps) is one minute. Node 10 "Alpha" is SNMP-managed (down 12:00-13:00, 80 %), node 20 "Beta" is
	/// not (its poll 22 down 12:30-13:00, poll 23 in alert 12:00-12:30: 90 %), node 30 "Gamma" is SNMP-managed and
	/// down 08:00-11:00 (40 %). Each of Alpha and Beta has a host, CPU and memory poll (property 29), an ICMP poll
	/// (1597) and a port poll (13312), each with samples at 08:00:30 and 08:01:30, booked to the grid points 08:00 and
	/// 08:01. Weights: interface 20, CPU 10, memory 10, response time 20 (percent).
	/// </summary>
	public class HealthTests
	{
		private static string Date(string time)
		{
			return "{\"$date\":\"2026-11-30T" + time + "Z\"}";
		}

		private static string RunPar(string name, string value)
		{
			return Obj(9490, null, "\"9636\":1,\"16\":\"" + name + "\",\"1312\":\"" + value + "\"");
		}

		private static string Node(int id, string name, string title, int availMode, string descr)
		{
			return Obj(8192, null, "\"1\":" + id + ",\"16\":\"" + name + "\",\"1330\":\"" + title + "\",\"30110\":0,\"30112\":" + availMode
				+ ",\"30111\":{\"30120\":\"" + descr + "\",\"30121\":\"Ops\",\"30122\":\"Berlin\",\"30123\":6}");
		}

		/// <summary>A poll of the node: kind 1 host, 2 CPU, 3 memory (state value 29), "icmp" or "port"; th its thresholds (1564).</summary>
		private static string Poll(int id, int node, string nodeName, string kind, string name, string mo, string th)
		{
			string props = "\"1\":" + id + ",\"1536\":" + node + ",\"37113\":" + node + ",\"37120\":\"" + nodeName + "\",\"1330\":\"" + name
				+ "\",\"36969\":\"" + mo + "\",\"36970\":60,\"30110\":0,\"30160\":\"" + name + "\",\"30161\":\"" + mo + "\",\"1564\":[" + th
				+ "],\"NM.Severity\":6";
			if (kind == "icmp")
			{
				props += ",\"37117\":true";
			}
			else if (kind == "port")
			{
				props += ",\"262\":5";
			}
			else
			{
				props += ",\"37116\":1,\"37115\":" + kind + ",\"12343\":[{\"1565\":29}]";
			}
			return Obj(8320, "SharedBufferServerPoll", props);
		}

		private static string State(int id, int level, int state, string from, string to)
		{
			return Obj(30097, null, "\"1593\":" + id + ",\"1594\":" + level + ",\"1394\":" + state + ",\"1633\":" + Date(from) + ",\"1634\":" + Date(to));
		}

		private static string Samples(int poll, int prop, double first, double second)
		{
			return Obj(1791, null, "\"1621\":" + poll + ",\"261\":" + prop + ",\"1573\":" + Date("08:00:30") + ",\"1312\":" + Num(first)) + ","
				+ Obj(1791, null, "\"1621\":" + poll + ",\"261\":" + prop + ",\"1573\":" + Date("08:01:30") + ",\"1312\":" + Num(second));
		}

		private static string Num(double d)
		{
			return d.ToString("0.0###", CultureInfo.InvariantCulture);
		}

		private static string Data(string linkAvail, string thrld, params string[] extra)
		{
			List<string> o = new List<string>
			{
				RunPar("STARTTIME", "30.11.2026 08:00:00"), RunPar("ENDTIME", "30.11.2026 13:00:00"), RunPar("timezoneid", "0"),
				RunPar("weightAvailability", "30"), RunPar("weightCPU", "10"), RunPar("weightInterface", "20"),
				RunPar("weightMemory", "10"), RunPar("weightResponsetime", "20"), RunPar("maxResponsetime", "1000"),
				RunPar("dispThrld", thrld), RunPar("dispHealthOverview", "true"), RunPar("dispLinkAvailinAvail", linkAvail),
				Obj(9689, null, "\"9574\":\"severity2HealthMapping\",\"9575\":\"WP\""),
				// NA, OK, WARNING, MINOR, MAJOR, CRITICAL: the code scores a sample with 100 minus the weight.
				Obj(9689, null, "\"9574\":\"severityWeights\",\"9575\":\"100;100;75;50;25;0\""),
				Obj(24832, null, "\"1\":29,\"16\":\"Load\",\"17\":\"Load in percent\",\"1613\":2"),
				Obj(24832, null, "\"1\":277,\"16\":\"Response time\",\"17\":\"ICMP response time\",\"1613\":0"),
				Node(10, "alpha", "Alpha", 1, "Core router"), Node(20, "beta", "Beta", 0, "File server"), Node(30, "gamma", "Gamma", 1, "Edge switch"),
				Poll(11, 10, "alpha", "1", "host", "Host", ""),
				// WARNING (4) from 50, CRITICAL (1) from 90.
				Poll(12, 10, "alpha", "2", "cpu", "CPU", "{\"1565\":29,\"12341\":[{\"1555\":4,\"1566\":50.0},{\"1555\":1,\"1566\":90.0}]}"),
				Poll(13, 10, "alpha", "3", "mem", "Memory", ""),
				Poll(14, 10, "alpha", "icmp", "ping", "ICMP", "{\"1565\":1597,\"12341\":[{\"1566\":200.0}]}"),
				Poll(15, 10, "alpha", "port", "eth0", "Gi0/1", ""),
				Poll(21, 20, "beta", "1", "host", "Host", ""), Poll(22, 20, "beta", "2", "cpu", "CPU", ""),
				Poll(23, 20, "beta", "3", "mem", "Memory", ""), Poll(24, 20, "beta", "icmp", "ping", "ICMP", ""),
				Poll(25, 20, "beta", "port", "eth0", "Gi0/1", ""),
				State(10, 2, 0, "12:00:00", "13:00:00"), State(30, 2, 0, "08:00:00", "11:00:00"),
				State(22, 3, 0, "12:30:00", "13:00:00"), State(23, 3, 3, "12:00:00", "12:30:00"),
				Samples(11, 29, 20, 40), Samples(12, 29, 60, 95), Samples(13, 29, 50, 300), Samples(14, 1597, 50, 400), Samples(15, 13312, 10, 30),
				Samples(21, 29, 10, 30), Samples(22, 29, 40, 80), Samples(23, 29, 20, 60), Samples(24, 1597, 100, 500), Samples(25, 13312, 5, 15),
				// Before the window: not read.
				Obj(1791, null, "\"1621\":22,\"261\":29,\"1573\":" + Date("07:59:30") + ",\"1312\":99.0")
			};
			o.AddRange(extra);
			return "{\"objects\":[" + string.Join(",", o) + "]}";
		}

		private static List<Dictionary<string, object>> Run(string json, string reportType)
		{
			// HT_HEALTHAVG and HT_PROPSEQHEALTH wait for a static flag that HT_HEALTHDETAIL sets: never wait forever.
			Task<List<Dictionary<string, object>>> run = Task.Run(() => ReportRunner.Run(json, "@REPORTTYPE=" + reportType, "@reportrunref=1"));
			Assert.True(run.Wait(TimeSpan.FromSeconds(60)), reportType + " did not finish");
			return run.Result;
		}

		private static List<Dictionary<string, object>> Of(List<Dictionary<string, object>> rows, int id)
		{
			return rows.Where(r => (int)r["P_ID"] == id).ToList();
		}

		[Fact]
		public void HealthDetailGivesTheTimelineOfTheSnmpNodeAndOfEachPollOfTheOtherNode()
		{
			List<Dictionary<string, object>> rows = Run(Data("false", "80"), "HT_HEALTHDETAIL");

			// 300 series states each: Alpha's own, then Beta's five polls in id order; Gamma is under half available.
			Assert.Equal(new object[] { 10, 21, 22, 23, 24, 25 }, rows.Select(r => r["P_ID"]).Distinct().ToArray());
			Assert.All(new int[] { 10, 21, 22, 23, 24, 25 }, id => Assert.Equal(300, Of(rows, id).Count));

			List<Dictionary<string, object>> alpha = Of(rows, 10);
			Assert.Equal("Alpha", alpha[0]["P_NAME"]);
			Assert.Equal("Core router", alpha[0]["P_DESCR"]);
			Assert.Equal("Ops", alpha[0]["P_CONTACT"]);
			Assert.Equal("Berlin", alpha[0]["P_LOCATION"]);
			Assert.Equal("Correlation Availability", alpha[0]["P_TITLE"]);
			Assert.Equal(80d, alpha[0]["P_PAVAIL"]);
			Assert.Equal(80d.ToString("0.00") + " %", alpha[0]["P_NAVAIL"]);
			Assert.Equal(new DateTime(2026, 11, 30, 8, 1, 0), alpha[1]["P_TIMESTAMP"]);
			Assert.Equal(new DateTime(2026, 11, 30, 12, 59, 0), alpha[299]["P_TIMESTAMP"]);
			// 08:00: host 0.2 * 20 %, CPU 60 is WARNING (0.1 * 25 %), memory 0.1 * 50 %, response 0.2 * 50/200.
			Assert.Equal(1 - 0.04 - 0.025 - 0.05 - 0.05, (double)alpha[0]["P_VALUE"], 9);
			Assert.Equal(1d, alpha[2]["P_VALUE"]);
			Assert.Equal(1d, alpha[239]["P_VALUE"]);
			// Down from 12:00.
			Assert.Equal(0d, alpha[240]["P_VALUE"]);

			List<Dictionary<string, object>> cpu = Of(rows, 22);
			Assert.Equal("Beta", cpu[0]["P_NAME"]);
			Assert.Equal("CPU; cpu", cpu[0]["P_TITLE"]);
			Assert.Equal(90d.ToString("0.00") + " %", cpu[0]["P_NAVAIL"]);
			Assert.Equal(90d, cpu[0]["P_PAVAIL"]);
			Assert.Equal(100d, Of(rows, 23)[0]["P_PAVAIL"]);
			// 08:00: host 0.2 * 10 %, CPU 0.1 * 40 %, memory 0.1 * 20 %, response 0.2 * 100/1000 (maxResponsetime).
			Assert.Equal(1 - 0.02 - 0.04 - 0.02 - 0.02, (double)cpu[0]["P_VALUE"], 9);
			Assert.Equal(1d, cpu[269]["P_VALUE"]);
			Assert.Equal(0d, cpu[270]["P_VALUE"]);
			// In alert 12:00-12:30: counts as full.
			Assert.Equal(1d, Of(rows, 23)[250]["P_VALUE"]);
		}

		[Fact]
		public void EachSampleIsScoredWithItsOwnValue()
		{
			List<Dictionary<string, object>> rows = Run(Data("false", "80"), "HT_HEALTHDETAIL");

			// 08:01: Alpha host 0.2 * 40 %, CPU 95 is CRITICAL (0.1 * 100 %), memory 300 is above
			// maxPercentageValue (all 0.1), response 400 above the 200 threshold (all 0.2); not the 08:00 values again.
			Assert.Equal(1 - 0.08 - 0.1 - 0.1 - 0.2, (double)Of(rows, 10)[1]["P_VALUE"], 9);
			// Beta: host 0.2 * 30 %, CPU 0.1 * 80 %, memory 0.1 * 60 %, response 0.2 * 500/1000.
			Assert.Equal(1 - 0.06 - 0.08 - 0.06 - 0.1, (double)Of(rows, 21)[1]["P_VALUE"], 9);
		}

		[Fact]
		public void SnmpNodeUnderHalfAvailableIsDroppedOnlyWithoutLinkAvailability()
		{
			List<Dictionary<string, object>> without = Run(Data("false", "80"), "HT_HEALTHDETAIL");
			List<Dictionary<string, object>> with = Run(Data("true", "80"), "HT_HEALTHDETAIL");

			Assert.Equal(300, Of(without, 10).Count);
			Assert.Empty(Of(without, 30));
			List<Dictionary<string, object>> gamma = Of(with, 30);
			Assert.Equal(300, gamma.Count);
			Assert.Equal(40d, gamma[0]["P_PAVAIL"]);
			Assert.Equal(0d, gamma[179]["P_VALUE"]);
			Assert.Equal(1d, gamma[180]["P_VALUE"]);
		}

		[Fact]
		public void HealthAvgListsTheAveragesOfTheLastHealthDetail()
		{
			string json = Data("false", "80");
			Run(json, "HT_HEALTHDETAIL");
			List<Dictionary<string, object>> rows = Run(json, "HT_HEALTHAVG");

			Assert.Equal(new object[] { "Alpha", "Beta", "Gamma" }, rows.Select(r => r["P_NAME"]).ToArray());
			// Port, CPU and memory: the average sample; response time: the average plus the average share of the
			// threshold (Alpha (50 + 400) / 2 + (25 + 100) / 2, Beta (100 + 500) / 2 + (10 + 50) / 2).
			Assert.Equal(new double[] { 30, 77.5, 175, 287.5 }, Slots(rows[0]).Take(4));
			Assert.Equal(new double[] { 20, 60, 40, 330 }, Slots(rows[1]).Take(4));
			// Alpha: the mean of its 300 states (08:00 and 08:01 scored, 238 more normal, 60 down); no availability slot.
			Assert.Equal((0.835 + 0.52 + 238) / 300, Slots(rows[0])[4], 9);
			Assert.Equal(0d, Slots(rows[0])[5]);
			// Beta: the weighted health of its node (0.3 * 0.9 + 0.2 * 0.8 + 0.1 * 0.4 + 0.1 * 0.6 + 0.2 * 0); availability 90 %.
			Assert.Equal(53d, Slots(rows[1])[4], 9);
			Assert.Equal(90d, Slots(rows[1])[5], 9);
			// Gamma was dropped before it was scored.
			Assert.Equal(new double[6], Slots(rows[2]));

			// Alpha in alert 09:00-10:00: those 60 states count as full health, out of 300 as before.
			json = Data("false", "80", State(10, 2, 3, "09:00:00", "10:00:00"));
			Run(json, "HT_HEALTHDETAIL");
			Assert.Equal((0.835 + 0.52 + 238) / 300, Slots(Run(json, "HT_HEALTHAVG")[0])[4], 9);
		}

		private static double[] Slots(Dictionary<string, object> row)
		{
			return new string[] { "P_AVG_PORT", "P_AVG_CPU", "P_AVG_MEM", "P_AVG_RESPT", "P_AVG_HEALTH", "P_AVG_AVAIL" }.Select(c => (double)row[c]).ToArray();
		}

		[Fact]
		public void PropSeqHealthListsTheHistoryOfThePollsOfNodesBelowTheThreshold()
		{
			string json = Data("false", "80");
			Run(json, "HT_HEALTHDETAIL");
			List<Dictionary<string, object>> rows = Run(json, "HT_PROPSEQHEALTH");

			// Beta (health 53 < 80): every poll it was scored with, two samples each; Alpha is SNMP-managed.
			Assert.Equal(new object[] { "21_29", "21_29", "22_29", "22_29", "23_29", "23_29", "24_1597", "24_1597", "25_13312", "25_13312" },
				rows.Select(r => r["P_ID"]).ToArray());
			Assert.All(rows, r => Assert.Equal("beta", r["P_NODENAME"]));
			Dictionary<string, object> cpu = rows[3];
			Assert.Equal("CPU; cpuLoad", cpu["P_NAME"]);
			Assert.Equal("Load in percent", cpu["P_PROPDESCR"]);
			Assert.Equal(new DateTime(2026, 11, 30, 8, 1, 30), cpu["P_TIMESTAMP"]);
			Assert.Equal(80d, cpu["P_VALUE"]);
			Assert.Equal(new object[] { 80d, 40d, 60d, 0d }, new object[] { cpu["P_MAXIMUM"], cpu["P_MINIMUM"], cpu["P_AVERAGE"], cpu["P_SUM"] });
			Dictionary<string, object> ping = rows[6];
			Assert.Equal("ICMP; pingResponse time", ping["P_NAME"]);
			Assert.Equal(new object[] { 100d, 500d, 100d, 300d, 600d }, new object[] { ping["P_VALUE"], ping["P_MAXIMUM"], ping["P_MINIMUM"], ping["P_AVERAGE"], ping["P_SUM"] });

			Run(Data("false", "0"), "HT_HEALTHDETAIL");
			Assert.Empty(Run(Data("false", "0"), "HT_PROPSEQHEALTH"));
		}
	}
}
