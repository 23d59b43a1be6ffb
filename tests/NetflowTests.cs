/*
 * Builds JSON object stores of netflow routers, their traffic records, and the dynamic tables of
 * protocols, applications, talkers, ports and interface pairs. It then runs each NF_* report
 * through ReportRunner and compares whole columns. Run writes run 1's parameters, each helper
 * returns one or more objects as a JSON fragment, and each test joins the pieces it needs into
 * Report's objects array. Daily records cover 86400 s and hourly ones 3600 s, and the expected
 * P_TIME values are sums of these. The records at Day3 lie past the window end and appear in no
 * expected total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CALVENEX.RS.Extensions.Tests
{
	/// <summary>
	/// The NF_* reports on one netflow router (node 100, router object 500, netflow version 9) with two interfaces, a
	/// daily record on 2 March 2026 and hourly records on 3 March; the report window is 2-4 March (UTC).
	/// </summary>
	public class NetflowTests
	{
		/// <summary>
		/// Day1 is midnight, so its daily record starts exactly at the window start and is counted.
		/// </summary>
		private const string Day1 = "2026-03-02T00:00:00Z";
		private const string Day2At10 = "2026-03-03T10:00:00Z";
		private const string Day2At11 = "2026-03-03T11:00:00Z";
		/// <summary>
		/// Day3 lies after ENDTIME, 4 March 00:00, so every record stamped with it is left out of
		/// the results.
		/// </summary>
		private const string Day3 = "2026-03-04T10:00:00Z";

		private static string Obj(int type, string props, string buffer = null)
		{
			// A buffer name is written only when one is given, as for the node objects. props must
			// already be JSON members.
			return "{\"type\":" + type + (buffer == null ? "" : ",\"buffers\":[\"" + buffer + "\"]") + ",\"props\":{" + props + "}}";
		}

		private static string L(long value)
		{
			// Octet, frame and flow counts are written as $long, and the expected columns hold
			// long values such as 8000L.
			return "{\"$long\":" + value + "}";
		}

		private static string D(string utc)
		{
			// utc is written verbatim, so it must be an ISO time ending in "Z".
			return "{\"$date\":\"" + utc + "\"}";
		}

		/// <summary>Run 1 with the given IDLIST (and more NAME=VALUE run parameters) over 2-4 March, in UTC.</summary>
		private static string Run(string idList, params string[] more)
		{
			List<string> rows = new List<string>();
			// The window runs from 2 March to 4 March, and timezoneid=0 keeps it in UTC.
			foreach (string p in new[] { "IDLIST=" + idList, "STARTTIME=02.03.2026 00:00", "ENDTIME=04.03.2026 00:00", "timezoneid=0" }.Concat(more))
			{
				// Only kv[0] and kv[1] are used, so a value must not contain '='.
				string[] kv = p.Split('=');
				rows.Add(Obj(9490, "\"9636\":1,\"16\":\"" + kv[0] + "\",\"1312\":\"" + kv[1] + "\""));
			}
			return string.Join(",", rows);
		}

		/// <summary>A device-traffic record (type 17724) of a router.</summary>
		private static string Traffic(int router, string time, int seconds, long octets, long frames, long flows)
		{
			// seconds is the span the record covers, and the reports add it up into P_TIME.
			return Obj(17724, "\"17798\":" + router + ",\"1573\":" + D(time) + ",\"1550\":" + seconds + ",\"13315\":" + L(octets)
				+ ",\"13318\":" + L(frames) + ",\"17810\":" + L(flows));
		}

		/// <summary>Router 500 of node 100 (in node group 20) and router 600 of node 200 (in no group).</summary>
		private static string RouterObjects()
		{
			// Only node 100 has a node object with group 20, so IDLIST 20 selects router 500
			// alone.
			return string.Join(",",
				Obj(8192, "\"1\":100,\"16\":\"edge-router\",\"36910\":[20]", "SharedBufferServerNode"),
				Obj(17723, "\"1\":500,\"17791\":100,\"17790\":\"edge-router\",\"17794\":9"),
				Obj(17723, "\"1\":600,\"17791\":200,\"17790\":\"branch-router\",\"17794\":5"));
		}

		/// <summary>
		/// The routers with traffic: router 500 8000 on day 1 (daily), 1000 and 3000 on day 2 (hourly) and 5000 after
		/// the window; router 600 700 on day 2.
		/// </summary>
		private static string Routers()
		{
			// Router 500's traffic in the window is 8000 + 1000 + 3000 = 12000, which every
			// summary below gives as P_TRAFFIC.
			return string.Join(",", RouterObjects(),
				Traffic(500, Day1, 86400, 8000, 80, 8),
				Traffic(500, Day2At10, 3600, 1000, 10, 1),
				Traffic(500, Day2At11, 3600, 3000, 30, 3),
				Traffic(500, Day3, 3600, 5000, 50, 5),
				Traffic(600, Day2At10, 3600, 700, 7, 1));
		}

		/// <summary>The dynamic table (type 48) of the given name and object type.</summary>
		private static string Table(int type, string name)
		{
			return Obj(48, "\"1\":" + type + ",\"16\":\"" + name + "\"");
		}

		/// <summary>A row of a protocol or application table: key property, time, seconds, octets.</summary>
		private static string Usage(int type, int keyProp, int key, string time, int seconds, long octets)
		{
			return Obj(type, "\"" + keyProp + "\":" + key + ",\"1573\":" + D(time) + ",\"1550\":" + seconds + ",\"13315\":" + L(octets));
		}

		/// <summary>
		/// Protocols TCP (6: 5000 on day 1 daily, 600 and 400 on day 2) and UDP (17: 200 and 300 on day 2) in
		/// Netflow_TopNProtocol_9_100.
		/// </summary>
		private static string Protocols()
		{
			// TCP's octets in the window are 5000 + 600 + 400 = 6000, and UDP's are 200 + 300 =
			// 500.
			return string.Join(",", Table(7001, "Netflow_TopNProtocol_9_100"),
				Obj(60651, "\"1\":6,\"16\":\"TCP\",\"17\":\"Transmission Control\""),
				Obj(60651, "\"1\":17,\"16\":\"UDP\",\"17\":\"User Datagram\""),
				Usage(7001, 1747, 6, Day1, 86400, 5000), Usage(7001, 1747, 6, Day2At10, 3600, 600),
				Usage(7001, 1747, 6, Day2At11, 3600, 400), Usage(7001, 1747, 17, Day2At10, 3600, 200),
				Usage(7001, 1747, 17, Day2At11, 3600, 300));
		}

		/// <summary>Applications http (80: 3000 daily on day 1, 500 and 700 on day 2) and https (443: 900 on day 2).</summary>
		private static string Applications()
		{
			// http's octets in the window are 3000 + 500 + 700 = 4200, and https's are 900.
			return string.Join(",", Table(7002, "Netflow_Application_9_100"),
				Obj(60652, "\"1\":80,\"16\":\"http\",\"17\":\"Hypertext\""),
				Obj(60652, "\"1\":443,\"16\":\"https\",\"17\":\"Secure hypertext\""),
				Usage(7002, 272, 80, Day1, 86400, 3000), Usage(7002, 272, 80, Day2At10, 3600, 500),
				Usage(7002, 272, 80, Day2At11, 3600, 700), Usage(7002, 272, 443, Day2At10, 3600, 900));
		}

		/// <summary>A row with octets sum/in/out: a key part (props) and time, seconds.</summary>
		private static string Octets(int type, string key, string time, int seconds, long sum, long inOctets, long outOctets)
		{
			// key holds raw JSON members that identify the row, such as an IP address and a node
			// reference, or a port.
			return Obj(type, key + ",\"1573\":" + D(time) + ",\"1550\":" + seconds + ",\"13315\":" + L(sum) + ",\"13316\":" + L(inOctets)
				+ ",\"13317\":" + L(outOctets));
		}

		/// <summary>An interface-traffic row of Netflow_Interfaces_9_100: input and output interface, in and out octets.</summary>
		private static string Flow(string time, int seconds, int inIf, int outIf, long inOctets, long outOctets)
		{
			// Only in and out octets are written, with no sum member.
			return Obj(7005, "\"17806\":" + inIf + ",\"17807\":" + outIf + ",\"1573\":" + D(time) + ",\"1550\":" + seconds
				+ ",\"13316\":" + L(inOctets) + ",\"13317\":" + L(outOctets));
		}

		/// <summary>
		/// Interfaces 1 (10.1.0.0/24, LAN) and 2 (10.2.0.0/30, WAN) of node 100 and their traffic: 1->2 and 2->1 daily on
		/// day 1, 1->2 twice and the loop 2->2 hourly on day 2, and 1->2 after the window.
		/// </summary>
		private static string Interfaces()
		{
			return string.Join(",", Table(7005, "Netflow_Interfaces_9_100"),
				Obj(8480, "\"1\":801,\"17\":\"10.1.0.0/24\",\"1734\":\"LAN\""),
				Obj(8480, "\"1\":802,\"17\":\"10.2.0.0/30\",\"1734\":\"WAN\""),
				Obj(17730, "\"1\":901,\"17791\":100,\"1560\":1,\"1569\":801,\"60602\":\"Gi0/1\",\"17805\":1"),
				Obj(17730, "\"1\":902,\"17791\":100,\"1560\":2,\"1569\":802,\"60602\":\"Gi0/2\",\"17805\":2"),
				Flow(Day1, 86400, 1, 2, 1000000, 100000), Flow(Day1, 86400, 2, 1, 800000, 80000),
				Flow(Day2At10, 3600, 1, 2, 300000, 30000), Flow(Day2At11, 3600, 1, 2, 200000, 20000),
				Flow(Day2At10, 3600, 2, 2, 50000, 5000), Flow(Day3, 3600, 1, 2, 999, 999));
		}

		private static List<Dictionary<string, object>> Report(string reportType, params string[] objects)
		{
			// The objects are joined in the given order, and the report always runs for reference
			// 1.
			return ReportRunner.Run("{\"objects\":[" + string.Join(",", objects) + "]}", "@REPORTTYPE=" + reportType, "@reportrunref=1");
		}

		private static List<object> Col(List<Dictionary<string, object>> rows, string name)
		{
			// ConvertAll keeps the row order, so a column compares element by element with the
			// expected array.
			return rows.ConvertAll(r => r[name]);
		}

		[Fact]
		public void RouterStatListsTheRecordsOfTheGroupsRoutersWithTheHourlyOnesCompressedPerDay()
		{
			List<Dictionary<string, object>> rows = Report("NF_ROUTERSTAT", Run("20"), Routers());

			Assert.Equal(new object[] { "edge-router", "edge-router" }, Col(rows, "P_NAME"));
			// Day 2's hourly records at 10:00 and 11:00 collapse into one row stamped with the
			// earlier time, 10:00.
			Assert.Equal(new object[] { new DateTime(2026, 3, 2), new DateTime(2026, 3, 3, 10, 0, 0) }, Col(rows, "P_TIMESTAMP"));
			// The compressed day covers 3600 + 3600 = 7200 s and carries 1000 + 3000 = 4000
			// octets.
			Assert.Equal(new object[] { 86400, 7200 }, Col(rows, "P_TIME"));
			Assert.Equal(new object[] { 8000L, 4000L }, Col(rows, "P_OCTETS"));
			Assert.Equal(new object[] { 80L, 40L }, Col(rows, "P_FRAMES"));
			Assert.Equal(new object[] { 8L, 4L }, Col(rows, "P_FLOWCOUNT"));
			Assert.Equal(new object[] { 500, 500 }, Col(rows, "P_NETFLOWREF"));
			Assert.Equal(new object[] { true, true }, Col(rows, "P_COMPRESS"));
		}

		[Fact]
		public void RouterStatSumGivesEveryRoutersTotalsInTheWindow()
		{
			// "All" selects both routers, including router 600, whose node is in no group.
			List<Dictionary<string, object>> rows = Report("NF_ROUTERSTATSUM", Run("All"), Routers());

			Assert.Equal(new object[] { "edge-router", "branch-router" }, Col(rows, "P_NAME"));
			Assert.Equal(new object[] { 500, 600 }, Col(rows, "P_NETFLOWREF"));
			Assert.Equal(new object[] { 12000L, 700L }, Col(rows, "P_OCTETS"));
			Assert.Equal(new object[] { 120L, 7L }, Col(rows, "P_FRAMES"));
			Assert.Equal(new object[] { 12L, 1L }, Col(rows, "P_FLOWCOUNT"));
			// Totals have no single time, so the timestamp is DBNull.
			Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, Col(rows, "P_TIMESTAMP"));
			Assert.Equal(new object[] { false, false }, Col(rows, "P_COMPRESS"));
		}

		[Fact]
		public void SingleRouterDevListsTheRecordsOfTheOneDevice()
		{
			// IDLIST 200 is the node of router 600.
			List<Dictionary<string, object>> rows = Report("NF_SINGLEROUTERDEV", Run("200"), Routers());

			Dictionary<string, object> row = Assert.Single(rows);
			Assert.Equal("branch-router", row["P_NAME"]);
			Assert.Equal(new DateTime(2026, 3, 3, 10, 0, 0), row["P_TIMESTAMP"]);
			Assert.Equal(700L, row["P_OCTETS"]);
			Assert.Equal(3600, row["P_TIME"]);
			// A day with a single hourly record is not compressed.
			Assert.Equal(false, row["P_COMPRESS"]);
		}

		[Fact]
		public void ProtocolListsEachProtocolsTrafficPerDay()
		{
			List<Dictionary<string, object>> rows = Report("NF_PROTOCOL", Run("100"), Routers(), Protocols());

			// TCP gets two rows: the daily record of day 1 and day 2's 600 + 400. UDP gets one
			// day-2 row of 200 + 300.
			Assert.Equal(new object[] { "TCP", "TCP", "UDP" }, Col(rows, "P_NAME"));
			Assert.Equal(new object[] { "Transmission Control", "Transmission Control", "User Datagram" }, Col(rows, "P_DESCR"));
			Assert.Equal(new object[] { 6, 6, 17 }, Col(rows, "P_PROTOCOL"));
			Assert.Equal(new object[] { new DateTime(2026, 3, 2), new DateTime(2026, 3, 3, 10, 0, 0), new DateTime(2026, 3, 3, 10, 0, 0) }, Col(rows, "P_TIMESTAMP"));
			Assert.Equal(new object[] { 5000L, 1000L, 500L }, Col(rows, "P_OCTETS"));
			Assert.Equal(new object[] { 86400, 7200, 7200 }, Col(rows, "P_TIME"));
			Assert.Equal(new object[] { true, true, true }, Col(rows, "P_COMPRESS"));
		}

		[Fact]
		public void ProtocolSumGivesEachProtocolsTotalAndDailyExtremesLargestFirst()
		{
			List<Dictionary<string, object>> rows = Report("NF_PROTOCOLSUM", Run("100"), Routers(), Protocols());

			Assert.Equal(new object[] { "TCP", "UDP" }, Col(rows, "P_NAME"));
			Assert.Equal(new object[] { 6000L, 500L }, Col(rows, "P_OCTETS"));
			// TCP covers 86400 + 3600 + 3600 = 93600 s, and UDP covers 3600 + 3600 = 7200 s.
			Assert.Equal(new object[] { 93600, 7200 }, Col(rows, "P_TIME"));
			// P_TRAFFIC is router 500's total of 12000 in both rows.
			Assert.Equal(new object[] { 12000L, 12000L }, Col(rows, "P_TRAFFIC"));
			// TCP: the daily row of day 1 and the sum of the hourly rows of day 2; UDP's day 2 sums to 500.
			Assert.Equal(new object[] { 5000L, 500L }, Col(rows, "P_OCTETS_MAX"));
			Assert.Equal(new object[] { 1000L, 200L }, Col(rows, "P_OCTETS_MIN"));
		}

		[Fact]
		public void ApplicationListsOnlyTheChosenApplications()
		{
			// APPLIDLIST=443 keeps https alone, leaving out http.
			List<Dictionary<string, object>> rows = Report("NF_APPLICATION", Run("100", "APPLIDLIST=443"), Routers(), Applications());

			Dictionary<string, object> row = Assert.Single(rows);
			Assert.Equal("https", row["P_NAME"]);
			Assert.Equal(443, row["P_APPLICATION"]);
			Assert.Equal(900L, row["P_OCTETS"]);
			Assert.Equal(new DateTime(2026, 3, 3, 10, 0, 0), row["P_TIMESTAMP"]);
			Assert.Equal(false, row["P_COMPRESS"]);
		}

		[Fact]
		public void ApplicationSumGivesEachApplicationsTotalAndDailyExtremes()
		{
			List<Dictionary<string, object>> rows = Report("NF_APPLICATIONSUM", Run("100"), Routers(), Applications());

			Assert.Equal(new object[] { "http", "https" }, Col(rows, "P_NAME"));
			Assert.Equal(new object[] { 4200L, 900L }, Col(rows, "P_OCTETS"));
			Assert.Equal(new object[] { 3000L, 900L }, Col(rows, "P_OCTETS_MAX"));
			// http's smallest day is day 2, with 500 + 700 = 1200 octets.
			Assert.Equal(new object[] { 1200L, 900L }, Col(rows, "P_OCTETS_MIN"));
			// https has a single 3600 s record.
			Assert.Equal(new object[] { 93600, 3600 }, Col(rows, "P_TIME"));
			Assert.Equal(new object[] { 12000L, 12000L }, Col(rows, "P_TRAFFIC"));
		}

		[Fact]
		public void TopNTalkerGivesTheTwentyFiveLargestTalkersWithTheirTotals()
		{
			List<string> data = new List<string> { Run("100"), Routers(), Table(7003, "Netflow_TopNTalker_9_100"),
				Obj(64, "\"80\":7003,\"16\":\"NFIPAddr\",\"261\":60701"), Obj(64, "\"80\":7003,\"16\":\"NFNodeRef\",\"261\":60702"),
				Obj(8192, "\"1\":101,\"16\":\"web-server\""),
				Octets(7003, "\"60701\":\"10.1.0.5\",\"60702\":100", Day1, 86400, 7000, 4000, 3000),
				Octets(7003, "\"60701\":\"10.1.0.5\",\"60702\":100", Day2At10, 3600, 1000, 600, 400),
				Octets(7003, "\"60701\":\"10.1.0.5\",\"60702\":100", Day3, 3600, 9999, 9999, 0) };
			for (int i = 1; i <= 25; i++)
			{
				data.Add(Octets(7003, "\"60701\":\"10.2.0." + i + "\",\"60702\":101", Day2At10, 3600, 100 * i, 60 * i, 40 * i));
			}

			List<Dictionary<string, object>> rows = Report("NF_TOPNTALKER", data.ToArray());

			Assert.Equal(25, rows.Count);
			// The top talker has 7000 + 1000 = 8000 octets, in 4000 + 600 and out 3000 + 400, over
			// 86400 + 3600 s. Its Day3 record of 9999 is outside the window.
			Assert.Equal(new object[] { "edge-router", "10.1.0.5", 8000L, 4600L, 3400L, 90000 },
				new[] { "P_NAME", "P_IP", "P_OCTETS", "P_OCTETS_IN", "P_OCTETS_OUT", "P_TIME" }.Select(c => rows[0][c]));
			Assert.Equal(new object[] { "web-server", "10.2.0.25", 2500L, 1500L, 1000L, 3600 },
				new[] { "P_NAME", "P_IP", "P_OCTETS", "P_OCTETS_IN", "P_OCTETS_OUT", "P_TIME" }.Select(c => rows[1][c]));
			Assert.Equal("10.2.0.2", rows[24]["P_IP"]);
		}

		[Fact]
		public void TopNPortGivesThePortsByTotalOctets()
		{
			List<Dictionary<string, object>> rows = Report("NF_TOPNPORT", Run("100"), Routers(), Table(7004, "Netflow_TopNPort_9_100"),
				Obj(60653, "\"1\":80,\"16\":\"http\",\"17\":\"World Wide Web HTTP\""), Obj(60653, "\"1\":22,\"16\":\"ssh\",\"17\":\"Secure Shell\""),
				Octets(7004, "\"60601\":80", Day1, 86400, 6000, 5000, 1000), Octets(7004, "\"60601\":80", Day2At10, 3600, 1500, 1000, 500),
				Octets(7004, "\"60601\":22", Day2At10, 3600, 7000, 3500, 3500));

			// Port 80's 7500 octets exceed port 22's 7000.
			Assert.Equal(new object[] { 80, 22 }, Col(rows, "P_PORT"));
			Assert.Equal(new object[] { "World Wide Web HTTP", "Secure Shell" }, Col(rows, "P_DESCR"));
			// Port 80 has 6000 + 1500 = 7500 octets, in 5000 + 1000 and out 1000 + 500.
			Assert.Equal(new object[] { 7500L, 7000L }, Col(rows, "P_OCTETS"));
			Assert.Equal(new object[] { 6000L, 3500L }, Col(rows, "P_OCTETS_IN"));
			Assert.Equal(new object[] { 1500L, 3500L }, Col(rows, "P_OCTETS_OUT"));
			Assert.Equal(new object[] { 90000, 3600 }, Col(rows, "P_TIME"));
		}

		[Fact]
		public void If2IfMatrixMergesReversePairsAndKeepsTheLoopApart()
		{
			List<Dictionary<string, object>> rows = Report("NF_IF2IFMATRIX", Run("100"), Routers(), Interfaces());

			// 2->1 (in 800000, out 80000) is folded crosswise into 1->2 (in 1500000, out 150000) (11.cs:565-566).
			Assert.Equal(new object[] { 1, 2 }, Col(rows, "P_ID"));
			Assert.Equal(new object[] { "10.1.0.0/24 - LAN - 10.2.0.0/30 - WAN", "10.2.0.0/30 - WAN - 10.2.0.0/30 - WAN" }, Col(rows, "P_NAME"));
			Assert.Equal(new object[] { 1, 2 }, Col(rows, "P_INTERFACE1"));
			Assert.Equal(new object[] { 2, 2 }, Col(rows, "P_INTERFACE2"));
			// 1->2 alone has in 1000000 + 300000 + 200000 = 1500000, plus 2->1's out 80000, giving
			// 1580000. Its out is 150000 + 800000 = 950000.
			Assert.Equal(new object[] { 1580000L, 50000L }, Col(rows, "P_OCTETS_IN"));
			Assert.Equal(new object[] { 950000L, 5000L }, Col(rows, "P_OCTETS_OUT"));
			// The loop has 50000 + 5000 = 55000. The 999 at Day3 is left out.
			Assert.Equal(new object[] { 2530000L, 55000L }, Col(rows, "P_OCTETS_SUM"));
			// Divided by the router's 93600 seconds in the window.
			Assert.Equal(new object[] { 2530000.0 / 93600, 55000.0 / 93600 }, Col(rows, "P_OCTETS_AVG"));
			Assert.Equal(new object[] { 93600, 3600 }, Col(rows, "P_TIME"));
		}

		[Fact]
		public void IfSummaryGivesEachInterfacesInAndOutTotals()
		{
			List<Dictionary<string, object>> rows = Report("NF_IFSUMMARY", Run("100"), Routers(), Interfaces());

			// Interface 1: its input side (in 1500000, out 150000) plus its output side crosswise (in 800000, out 80000)
			// (11.cs:812-820); interface 2 likewise, less its own loop (in 50000, out 5000).
			Assert.Equal(new object[] { "10.1.0.0/24 - LAN", "10.2.0.0/30 - WAN" }, Col(rows, "P_NAME1"));
			Assert.Equal(new object[] { 1, 2 }, Col(rows, "P_INTERFACE1"));
			// Interface 2's input side (2->1 and the loop) has in 850000 and out 85000. Its output
			// side crosswise adds 150000 + 5000 to in and 1500000 + 50000 to out. Counting the
			// loop once gives 850000 + 155000 − 50000 = 955000 and 85000 + 1550000 − 5000 =
			// 1630000.
			Assert.Equal(new object[] { 1580000L, 955000L }, Col(rows, "P_OCTETS_IN"));
			Assert.Equal(new object[] { 950000L, 1630000L }, Col(rows, "P_OCTETS_OUT"));
			Assert.Equal(new object[] { 2530000L, 2585000L }, Col(rows, "P_OCTETS_SUM"));
			Assert.Equal(new object[] { 2530000.0 / 93600, 2585000.0 / 93600 }, Col(rows, "P_OCTETS_AVG"));
			Assert.Equal(new object[] { 180000, 190800 }, Col(rows, "P_TIME"));
		}

		[Fact]
		public void IfDevelopGivesEachInterfacesTrafficPerDayFromItsOwnSide()
		{
			List<Dictionary<string, object>> rows = Report("NF_IFDEVELOP", Run("100"), Routers(), Interfaces());

			Assert.Equal(new object[] { 1, 1, 2, 2 }, Col(rows, "P_INTERFACE"));
			Assert.Equal(new object[] { new DateTime(2026, 3, 2), new DateTime(2026, 3, 3, 10, 0, 0), new DateTime(2026, 3, 2), new DateTime(2026, 3, 3, 10, 0, 0) }, Col(rows, "P_TIMESTAMP"));
			// Interface 1 on day 1 has in 1000000 + 80000 and out 100000 + 800000. On day 2 only
			// 1->2 applies, with 300000 + 200000 in.
			Assert.Equal(new object[] { 1080000L, 500000L, 900000L, 55000L }, Col(rows, "P_OCTETS_IN"));
			Assert.Equal(new object[] { 900000L, 50000L, 1080000L, 550000L }, Col(rows, "P_OCTETS_OUT"));
			Assert.Equal(new object[] { 1980000L, 550000L, 1980000L, 605000L }, Col(rows, "P_OCTETS_SUM"));
			Assert.Equal(new object[] { 172800, 7200, 172800, 10800 }, Col(rows, "P_TIME"));
		}

		[Fact]
		public void If2IfDevelopGivesEachInterfacePairsTrafficPerDay()
		{
			List<Dictionary<string, object>> rows = Report("NF_IF2IFDEVELOP", Run("100"), Routers(), Interfaces());

			// The pairs 1->2, 2->1 and 2->2 keep separate ids here. Unlike in the matrix, the
			// reverse pairs are not merged.
			Assert.Equal(new object[] { 1, 1, 2, 3 }, Col(rows, "P_ID"));
			Assert.Equal(new object[] { "10.1.0.0/24 - LAN", "10.1.0.0/24 - LAN", "10.2.0.0/30 - WAN", "10.2.0.0/30 - WAN" }, Col(rows, "P_NAME1"));
			Assert.Equal(new object[] { "10.2.0.0/30 - WAN", "10.2.0.0/30 - WAN", "10.1.0.0/24 - LAN", "10.2.0.0/30 - WAN" }, Col(rows, "P_NAME2"));
			Assert.Equal(new object[] { 2, 2, 1, 2 }, Col(rows, "P_INTERFACE2"));
			Assert.Equal(new object[] { new DateTime(2026, 3, 2), new DateTime(2026, 3, 3, 10, 0, 0), new DateTime(2026, 3, 2), new DateTime(2026, 3, 3, 10, 0, 0) }, Col(rows, "P_TIMESTAMP"));
			Assert.Equal(new object[] { 1000000L, 500000L, 800000L, 50000L }, Col(rows, "P_OCTETS_IN"));
			Assert.Equal(new object[] { 100000L, 50000L, 80000L, 5000L }, Col(rows, "P_OCTETS_OUT"));
			// 1->2 on day 2 covers 3600 + 3600 s, and the loop covers one hour.
			Assert.Equal(new object[] { 86400, 7200, 86400, 3600 }, Col(rows, "P_TIME"));
		}

		[Fact]
		public void WithoutRouterTrafficInTheWindowTheAverageDividesByOne()
		{
			// A sum over no rows gives no row, so getRouterSumTime falls back to 1.
			List<Dictionary<string, object>> rows = Report("NF_IF2IFMATRIX", Run("100"), RouterObjects(), Interfaces());

			// Without traffic objects, each sum is divided by 1 and equals the matrix sums of
			// 2530000 and 55000.
			Assert.Equal(new object[] { 2530000.0, 55000.0 }, Col(rows, "P_OCTETS_AVG"));
		}
	}
}
