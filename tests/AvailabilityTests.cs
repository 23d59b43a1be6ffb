/*
 * Runs the availability and SLA report types through ReportRunner against an in-memory JSON object
 * store built from string helpers, then checks the returned rows column by column. Obj, Par,
 * Group, Node, Poll, State, Sample and Ticket each emit one JSON object. Base assembles the shared
 * data set, and Slm, Tickets and Thresholds add rule, ticket and threshold objects. Run joins the
 * objects into one {"objects":[...]} document and passes the report type and run reference 1 with
 * the current culture switched to invariant. Col, Doubles and Spans turn result rows into lists
 * that can be compared with expected arrays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace CALVENEX.RS.Extensions.Tests
{
	/// <summary>
	/// The availability and SLA reports (CSlmAvail). The data, window 01.03.2026 00:00-02.03.2026 00:00 UTC: group 10
	/// "Core" holds node 20 "alpha" (down from 28.02. 22:00 to 01.03. 02:00, so 2 h in the window: 22/24) and node 21
	/// "beta", whose poll 201 is in maintenance 10:00-14:00 with a down 11:00-12:00 inside it (100 %; 23/24 when
	/// maintenance is ignored). Group 12 "Services" holds business view 30 "Shop" (members alpha, beta and beta's
	/// managed object 301): down while alpha is, 22/24. Store order: group 12, group 10, beta, Shop, alpha.
	/// </summary>
	public class AvailabilityTests
	{
		/// <summary>
		/// Start of the default window. DateTime equality compares ticks only, so this matches
		/// returned timestamps whatever their Kind.
		/// </summary>
		private static readonly DateTime Day = new DateTime(2026, 3, 1);

		/// <summary>
		/// Emits one store object: the numeric type, a buffers array holding one
		/// SharedBufferServer-prefixed name when buffer is not null, and props spliced in raw.
		/// props must therefore already be valid comma-separated JSON members; Obj(1, null,
		/// "\"a\":2") gives {"type":1,"props":{"a":2}}.
		/// </summary>
		private static string Obj(int type, string buffer, string props)
		{
			return "{\"type\":" + type + (buffer == null ? "" : ",\"buffers\":[\"SharedBufferServer" + buffer + "\"]") + ",\"props\":{" + props + "}}";
		}

		/// <summary>
		/// Appends Z, so callers pass an ISO time without a zone and it is read as UTC.
		/// Date("2026-03-01T02:00:00") yields {"$date":"2026-03-01T02:00:00Z"}.
		/// </summary>
		private static string Date(string time)
		{
			return "{\"$date\":\"" + time + "Z\"}";
		}

		/// <summary>
		/// Name and value go in as JSON strings without escaping, so neither may contain a quote or
		/// backslash. Every parameter value, numbers and lists included, reaches the report as
		/// text.
		/// </summary>
		private static string Par(string name, string value)
		{
			return Obj(9490, null, "\"9636\":1,\"16\":\"" + name + "\",\"1312\":\"" + value + "\"");
		}

		/// <summary>
		/// The defaults give the one-day window the data is built for. Tests for weeks, months or
		/// the caption pass their own bounds, in whichever text format they exercise.
		/// </summary>
		private static string Window(string from = "2026-03-01 00:00", string to = "2026-03-02 00:00")
		{
			return Par("STARTTIME", from) + "," + Par("ENDTIME", to);
		}

		/// <summary>
		/// The name is written to two properties and the path is kept apart from it. The SLA detail
		/// test expects them joined as /SLA/Services.
		/// </summary>
		private static string Group(int id, string name, string path)
		{
			return Obj(8224, "Group", "\"1\":" + id + ",\"16\":\"" + name + "\",\"1330\":\"" + name + "\",\"36908\":[-1],\"36909\":\"" + path
				+ "\",\"1589\":0,\"1418\":\"\"");
		}

		/// <summary>
		/// group becomes the single id in the node's group list, and mode and type are each written
		/// to more than one property. Contact and location appear both flat and inside a nested
		/// object. extra is appended raw after the mode, so it must be empty or start with a comma.
		/// </summary>
		private static string Node(int id, string name, int group, int mode, string contact, string location, int type, string extra)
		{
			return Obj(8192, "Node", "\"1\":" + id + ",\"16\":\"" + name + "\",\"1330\":\"" + name + "\",\"1329\":\"\",\"17\":\"" + name
				+ " descr\",\"36910\":[" + group + "],\"1592\":1,\"1537\":" + type + ",\"37325\":" + type + ",\"37026\":\"" + contact
				+ "\",\"37028\":\"" + location + "\",\"60707\":{\"37025\":\"" + name + " descr\",\"37026\":\"" + contact + "\",\"37028\":\""
				+ location + "\"},\"60708\":" + mode + extra);
		}

		/// <summary>
		/// The instance name also forms the "instance ping" title, which is why alpha's poll
		/// appears as "alpha ping" in P_NAME. mo links the poll to its managed object id.
		/// </summary>
		private static string Poll(int id, int node, int mo, string instance)
		{
			return Obj(8320, "Poll", "\"1\":" + id + ",\"1536\":" + node + ",\"1330\":\"ping\",\"36969\":\"" + instance + "\",\"36968\":\""
				+ instance + " ping\",\"1592\":1,\"8322\":false,\"1537\":1,\"60709\":false,\"1569\":" + mo);
		}

		/// <summary>An availability-state record of object id at level: state from..to.</summary>
		private static string State(int id, int level, int state, string from, string to)
		{
			// from and to go through Date, so they must be ISO times. A record may reach outside
			// the window (alpha's starts on 28.02.), and the reports clip it.
			return Obj(30097, null, "\"1593\":" + id + ",\"1594\":" + level + ",\"1394\":" + state + ",\"1633\":" + Date(from) + ",\"1634\":" + Date(to));
		}

		/// <summary>
		/// Several tests expect rows in the order the objects are listed here, for example group 12
		/// before group 10 and node beta before alpha.
		/// </summary>
		private static string Base()
		{
			// Shop's extra lists nodes 20 and 21 under one property and managed object 301 under
			// another. Beta has both lists empty, and alpha has neither.
			return Group(12, "Services", "/SLA") + "," + Group(10, "Core", "/Custom") + ","
				+ Node(21, "beta", 10, 1, "Ben", "Hamburg", 1, ",\"8577\":[],\"8576\":[]") + ","
				+ Node(30, "Shop", 12, 2, "Desk", "DC", 4, ",\"8577\":[{\"1593\":20},{\"1593\":21}],\"8576\":[{\"1593\":301}]") + ","
				+ Node(20, "alpha", 10, 2, "Anna", "Berlin", 1, "") + ","
				+ Poll(200, 20, 300, "alpha") + "," + Poll(201, 21, 301, "beta") + ","
				+ State(20, 2, 0, "2026-02-28T22:00:00", "2026-03-01T02:00:00") + ","
				+ State(201, 3, 2, "2026-03-01T10:00:00", "2026-03-01T14:00:00") + ","
				+ State(201, 3, 0, "2026-03-01T11:00:00", "2026-03-01T12:00:00");
		}

		/// <summary>An SLA rule 1 for groups 10 and 12 with Day thresholds, two threshold types and its samples.</summary>
		private static string Slm()
		{
			// Rule 1, described as Avail 95, covers groups 10 and 12, and its threshold object
			// carries the red count 2, red percentage 95 and red seconds 3600 that HT_SLMDETAIL
			// returns. Of the five samples, the detail tests keep the two day samples of group 12
			// on 01.03. and Shop's day sample, but drop the one at 02.03. 00:00. Only
			// HT_SLMDETAIL1 returns the duration-1 sample at 05:00. Exceeded values 1, 2 and 6
			// come back as colors Red, Gold and LimeGreen.
			return Obj(30094, null, "\"30101\":1,\"1312\":\"Avail 95\",\"36910\":[10,12]") + ","
				+ Obj(30093, null, "\"30101\":1,\"30102\":2,\"30103\":2,\"30104\":95.0,\"30105\":3600,\"30106\":1,\"30107\":99.0,\"30108\":600") + ","
				+ Obj(30095, null, "\"30101\":1,\"30131\":1,\"16\":\"Availability\"") + ","
				+ Obj(30095, null, "\"30101\":1,\"30131\":2,\"16\":\"Downtime\"") + ","
				+ Sample(1, 12, 1, 2, "2026-03-01T00:00:00", "91.67", 1) + "," + Sample(1, 12, 2, 2, "2026-03-01T00:00:00", "7200.0", 2) + ","
				+ Sample(2, 30, 1, 2, "2026-03-01T00:00:00", "91.67", 1) + "," + Sample(1, 12, 1, 2, "2026-03-02T00:00:00", "100.0", 6) + ","
				+ Sample(1, 12, 1, 1, "2026-03-01T05:00:00", "95.0", 6);
		}

		/// <summary>
		/// An SLA sample of rule 1: state is the threshold type, while kind and obj give the object
		/// level and id. Duration 2 comes back as Day and 1 as Hour. value is written both as a
		/// number and as a string, so it must be a valid JSON number.
		/// </summary>
		private static string Sample(int kind, int obj, int state, int duration, string time, string value, int exceeded)
		{
			return Obj(30096, null, "\"30101\":1,\"30131\":" + state + ",\"1594\":" + kind + ",\"1593\":" + obj + ",\"30102\":" + duration + ",\"1573\":"
				+ Date(time) + ",\"30140\":" + value + ",\"30141\":\"" + value + "\",\"30142\":" + exceeded);
		}

		/// <summary>A ticket poll of status unit member 401, its history table and the value after the window's end.</summary>
		private static string Ticket(int id, string name, int prop, string value)
		{
			// The table entry's id is the poll id plus 60000, and the data row uses that same
			// number as its type, so the three objects are linked only by that sum. Ids 210 to 215
			// give tables 60210 to 60215.
			return Obj(8320, "Poll", "\"1\":" + id + ",\"1330\":\"" + name + "\",\"1569\":401,\"8564\":2") + ","
				+ Obj(60751, null, "\"1\":" + (id + 60000) + ",\"60701\":\"history\",\"1752\":" + id) + ","
				+ Obj(id + 60000, null, "\"1573\":" + Date("2026-03-02T01:00:00") + ",\"" + prop + "\":" + value);
		}

		/// <summary>
		/// The invariant culture keeps number and percentage texts such as "91.67 %" independent of
		/// the machine's settings.
		/// </summary>
		private static List<Dictionary<string, object>> Run(string reportType, params string[] objects)
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				return ReportRunner.Run("{\"objects\":[" + string.Join(",", objects) + "]}", "@REPORTTYPE=" + reportType, "@reportrunref=1");
			}
			finally
			{
				// Runs even when the report throws, so one failing test cannot leave the invariant
				// culture set for the others.
				CultureInfo.CurrentCulture = culture;
			}
		}

		/// <summary>
		/// Takes one column of every row, in order, and throws if a row lacks the column. The
		/// result is compared with object arrays, so the boxed type must match as well: an int 20
		/// does not equal a long 20.
		/// </summary>
		private static List<object> Col(List<Dictionary<string, object>> rows, string column)
		{
			return rows.ConvertAll(r => r[column]);
		}

		private static List<double> Doubles(List<Dictionary<string, object>> rows, string column)
		{
			return rows.ConvertAll(r => Math.Round(Convert.ToDouble(r[column]), 4));
		}

		/// <summary>
		/// Formats each row as id:value:start-end with day and time, e.g. "20:0:01 00:00-01 02:00"
		/// for alpha's down on the 1st from 00:00 to 02:00. The casts need both time columns to
		/// hold DateTime.
		/// </summary>
		private static List<string> Spans(List<Dictionary<string, object>> rows, string id, string value, string from, string to)
		{
			return rows.ConvertAll(r => r[id] + ":" + r[value] + ":" + ((DateTime)r[from]).ToString("dd HH:mm", CultureInfo.InvariantCulture)
				+ "-" + ((DateTime)r[to]).ToString("dd HH:mm", CultureInfo.InvariantCulture));
		}

		[Fact]
		public void AvailSumGivesTheGroupItsNodesAndTheirPolls()
		{
			List<Dictionary<string, object>> rows = Run("HT_AVAILSUM", Window(), Par("IDLIST", "10"), Base(),
				Obj(60802, null, "\"37113\":20,\"1\":10,\"16\":\"Core\",\"1589\":0,\"1418\":\"\""));

			// A total row for the group comes first, then each node followed by its poll. Alpha
			// comes before beta here although beta is stored first.
			Assert.Equal(new object[] { "Total", "alpha", "alpha ping", "beta", "beta ping" }, Col(rows, "P_NAME"));
			// Object types 1, 2 and 3 mark the group, node and poll rows.
			Assert.Equal(new object[] { 1, 2, 3, 2, 3 }, Col(rows, "P_OBJECTTYPE"));
			// With maintenance left out, the total equals alpha's 22/24 = 0.9167, because beta's
			// only down lies inside maintenance and is not counted.
			Assert.Equal(new double[] { 0.9167, 0.9167, 1, 1, 1 }, Doubles(rows, "P_DVALUE"));
			Assert.Equal("/Core/", rows[0]["P_GNAME"]);
			// P_SVALUE is the same share as a percentage: 100 * 22 / 24 = 91.6667.
			Assert.Equal(91.6667, Math.Round((double)rows[0]["P_SVALUE"], 4));
		}

		[Fact]
		public void IgnoreMaintenanceOneCountsTheDowntimeInsideMaintenanceAndZeroLeavesMaintenanceOut()
		{
			string pollStat = Obj(60802, null, "\"37113\":20,\"1\":10,\"16\":\"Core\",\"1589\":0,\"1418\":\"\"");

			List<Dictionary<string, object>> kept = Run("HT_AVAILSUM", Window(), Par("IDLIST", "10"), Par("ignoreMaintenance", "0"), Base(), pollStat);
			List<Dictionary<string, object>> ignored = Run("HT_AVAILSUM", Window(), Par("IDLIST", "10"), Par("ignoreMaintenance", "1"), Base(), pollStat);

			Assert.Equal(new double[] { 0.9167, 0.9167, 1, 1, 1 }, Doubles(kept, "P_DVALUE"));
			// Total 0.875 = 21/24: alpha's 2 h and beta's hour do not overlap, so the group is
			// down for 3 h. Beta and its poll drop to 23/24 = 0.9583, while alpha keeps 22/24.
			Assert.Equal(new double[] { 0.875, 0.9167, 1, 0.9583, 0.9583 }, Doubles(ignored, "P_DVALUE"));
			// P_VALUE is the total with two decimals and a space before the percent sign.
			Assert.Equal("87.50 %", ignored[0]["P_VALUE"]);
		}

		[Fact]
		public void AvailGrpDwnMaintListsDownAndMaintenanceOfEveryGroupNodeAndPoll()
		{
			// IDLIST "*": the node and poll lists come from the calculation over everything, not from the last group
			// (12 has only the view) or the last node (alpha, without polls in a state).
			List<Dictionary<string, object>> rows = Run("HT_AVAILGRPDWNMAINT", Window(), Par("IDLIST", "*"), Base());

			// P_VALUE 0 is down and 2 is maintenance, and each span is clipped to the window, so
			// alpha's record from 28.02. starts at 01 00:00. Both groups and view 30 take alpha's
			// down, and node beta takes its poll's maintenance.
			Assert.Equal(new string[] { "12:0:01 00:00-01 02:00", "10:0:01 00:00-01 02:00", "21:2:01 10:00-01 14:00", "30:0:01 00:00-01 02:00",
				"20:0:01 00:00-01 02:00", "201:2:01 10:00-01 14:00" }, Spans(rows, "P_ID", "P_VALUE", "P_STARTTIME", "P_ENDTIME"));
			// Groups come first, then nodes, then the poll, each in store order: group 12 before
			// 10, and beta before Shop before alpha.
			Assert.Equal(new object[] { 1, 1, 2, 2, 2, 3 }, Col(rows, "P_OBJECTTYPE"));
			// P_MONAME joins the node name and the poll's name with "; ".
			Assert.Equal("beta; ping", rows[5]["P_MONAME"]);
		}

		[Fact]
		public void AUserRestrictedToAGroupSeesOnlyThatGroupItsNodesAndTheirPolls()
		{
			// Report 1 belongs to user 7 (multi-user build), who may see group 10 only: group 12 and view 30 drop out.
			List<Dictionary<string, object>> rows = Run("HT_AVAILGRPDWNMAINT", Window(), Par("IDLIST", "*"), Base(),
				Obj(9489, null, "\"1\":1,\"9484\":7"), Obj(17696, null, "\"1\":4"), Obj(9472, null, "\"1\":7,\"9540\":1,\"1376\":[10]"));

			// The filter keeps the usual order: the group, its nodes in store order, then the
			// poll.
			Assert.Equal(new object[] { 10, 21, 20, 201 }, Col(rows, "P_ID"));
		}

		[Fact]
		public void SlmAvailGrpDwnMaintListsTheSlaGroupWithTheViewAndItsMembers()
		{
			List<Dictionary<string, object>> rows = Run("HT_SLMAVAILGRPDWNMAINT", Window(), Par("IDLIST", "12"), Base());

			// Group 12 gets the only group row; group 10 is absent, yet its nodes beta and alpha
			// appear beside view 30, with poll 201 last.
			Assert.Equal(new string[] { "12:0:01 00:00-01 02:00", "21:2:01 10:00-01 14:00", "30:0:01 00:00-01 02:00", "20:0:01 00:00-01 02:00",
				"201:2:01 10:00-01 14:00" }, Spans(rows, "P_ID", "P_VALUE", "P_STARTTIME", "P_ENDTIME"));
			// P_GNAME is the bare group name here, not the slash path that HT_AVAILSUM gives.
			Assert.Equal("Services", rows[0]["P_GNAME"]);
		}

		[Fact]
		public void AvailDetailGivesCorrelatedNodeStatesAndPollStatesWithContactAndLocation()
		{
			List<Dictionary<string, object>> rows = Run("HT_AVAILDETAIL", Window(), Par("IDLIST", "10"), Base());

			// Alpha is listed through its own node states, but beta only through its poll 201.
			Assert.Equal(new object[] { 20, 20, 20, 20, 201, 201, 201, 201, 201, 201 }, Col(rows, "P_ID"));
			// Each state gives a start row and an end row. Alpha is 0 until 02:00 and then 1. The
			// poll goes 1, then 2 for maintenance 10:00-14:00, then 1, and the down inside
			// maintenance does not appear.
			Assert.Equal(new object[] { 0, 0, 1, 1, 1, 1, 2, 2, 1, 1 }, Col(rows, "P_VALUE"));
			// The up state starts at 02:00:05, five seconds after the down state's end row at
			// 02:00.
			Assert.Equal(new object[] { Day, Day.AddHours(2), Day.AddHours(2).AddSeconds(5), Day.AddDays(1) },
				Col(rows, "P_TIMESTAMP").Take(4));
			// Downtime in seconds: 2 h = 7200.
			Assert.Equal(7200, Math.Round((double)rows[0]["P_DOWNTIME"]));
			// Alpha gives 100 * 22 / 24; the poll gives 100, because its down falls inside
			// maintenance.
			Assert.Equal(new double[] { 91.6667, 100 }, Doubles(new List<Dictionary<string, object>> { rows[0], rows[4] }, "P_PAVAIL"));
			Assert.Equal("beta; ping", rows[4]["P_TITLE"]);
			Assert.Equal(new object[] { "Anna", "Berlin", "Ben", "Hamburg" },
				new object[] { rows[0]["P_CONTACT"], rows[0]["P_LOCATION"], rows[4]["P_CONTACT"], rows[4]["P_LOCATION"] });
		}

		[Fact]
		public void SlmAvailDetailGivesTheViewItsMembersAndItsManagedObjects()
		{
			// View 30 is followed by its members 20 and 201 (beta's poll rather than beta), then
			// managed objects 300 and 301. Object 300 has two rows, and 301 has six because it
			// follows the maintenance.
			List<Dictionary<string, object>> rows = Run("HT_SLMAVAILDETAIL", Window(), Par("IDLIST", "12"), Base());

			Assert.Equal(new object[] { 30, 30, 30, 30, 20, 20, 20, 20, 201, 201, 201, 201, 201, 201, 300, 300, 301, 301, 301, 301, 301, 301 },
				Col(rows, "P_ID"));
			// The view's rows carry the view's own contact and location.
			Assert.Equal(new object[] { "Desk", "DC" }, new object[] { rows[0]["P_CONTACT"], rows[0]["P_LOCATION"] });
			// Managed object 301 takes its poll's states: 1, maintenance 2, then 1.
			Assert.Equal(new object[] { 1, 1, 2, 2, 1, 1 }, Col(rows, "P_VALUE").Skip(16));
			// Managed-object rows have object type 5.
			Assert.Equal(5, rows[16]["P_OBJECTTYPE"]);
		}

		[Fact]
		public void SlmAvailSumGivesTheGroupItsViewsTheirMembersAndManagedObjects()
		{
			List<Dictionary<string, object>> rows = Run("HT_SLMAVAILSUM", Window(), Par("IDLIST", "12"), Base());

			// Rows: the group total (1); view Shop (4) with members alpha and beta and itself (2)
			// and two managed objects (5); then alpha and beta, each as a view (4) with itself (2)
			// and its managed object (5).
			Assert.Equal(new object[] { 1, 4, 2, 2, 2, 5, 5, 4, 2, 5, 4, 2, 5 }, Col(rows, "P_OBJECTTYPE"));
			Assert.Equal(new object[] { "Total", "Shop", "Shop", "Shop", "Shop", "Shop", "Shop", "alpha", "alpha", "alpha", "beta", "beta", "beta" },
				Col(rows, "P_NAME"));
			// DBNull cells are mapped to null so they compare with the expected nulls. Managed
			// objects are named as poll title, a dash, then the node.
			Assert.Equal(new object[] { null, null, "alpha", "beta", "Shop", "alpha ping - alpha", "beta ping - beta" },
				Col(rows, "P_MONAME").Take(7).Select(v => v is DBNull ? null : v));
			// Rows tied to alpha or Shop carry 22/24, and rows tied only to beta carry 1.
			Assert.Equal(new double[] { 0.9167, 0.9167, 0.9167, 1, 0.9167, 1, 1, 0.9167, 0.9167, 1, 1, 1, 1 }, Doubles(rows, "P_DVALUE"));
		}

		[Fact]
		public void SlmGrpAvlPercentageGivesTheGroupShareForEachOfThreeHundredSlices()
		{
			List<Dictionary<string, object>> rows = Run("HT_SLMGRPAVLPERCENTAGE", Window(), Par("IDLIST", "10"), Base());

			// The one-day window is cut into 300 slices of 86400 / 300 = 288 s.
			Assert.Equal(300, rows.Count);
			Assert.Equal("Core", rows[0]["P_NAME"]);
			// Alpha's down 00:00-02:00 covers 7200 / 288 = 25 slices with value 0; the remaining
			// 275 are 1.
			Assert.Equal(Enumerable.Repeat(0d, 25).Concat(Enumerable.Repeat(1d, 275)), Doubles(rows, "P_VALUE"));
			// Slice 25 starts at 25 * 288 s = 7200 s = 02:00. The ticks are cut to whole seconds
			// first, so any fraction in the slice start is ignored.
			Assert.Equal(Day.AddHours(2), new DateTime(((DateTime)rows[25]["P_TIMESTAMP"]).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond));
		}

		[Fact]
		public void AvailPerfMoGivesTheStatesOfThePollsSelectedForAvailability()
		{
			// IDLIST0 holds poll;property pairs separated by commas, and only poll 201 yields rows
			// here.
			List<Dictionary<string, object>> rows = Run("HT_AVAILPERFMO0", Window(), Par("IDLIST0", "201;4711,200;1597"), Base());

			Assert.Equal(Enumerable.Repeat((object)201, 6), Col(rows, "P_ID"));
			Assert.Equal(new object[] { 1, 1, 2, 2, 1, 1 }, Col(rows, "P_VALUE"));
			// P_PAVAIL is 100 because the poll's down falls inside its maintenance.
			Assert.Equal(new object[] { "beta ping", "beta; ping", 100d }, new object[] { rows[0]["P_NAME"], rows[0]["P_TITLE"], rows[0]["P_PAVAIL"] });
			// No polls selected: an empty table.
			Assert.Empty(Run("HT_AVAILPERFMO0", Window(), Par("IDLIST0", ""), Base()));
		}

		/// <summary>
		/// 91.67 % is below fatal 95 and gives level 3, 97.62 % between the two gives 2, and 100 %
		/// gives 1.
		/// </summary>
		private static string Thresholds()
		{
			return Par("warngSevThrld", "99") + "," + Par("fatalSevThrld", "95");
		}

		[Fact]
		public void BusTrafficDayGivesTheLevelOfEachViewPerDay()
		{
			List<Dictionary<string, object>> rows = Run("HT_BUSTRAFFICDAY", Window(), Par("IDLIST", "30,21"), Thresholds(), Base());

			// Rows follow the IDLIST order: view 30 before node 21.
			Assert.Equal(new object[] { "Shop", "beta" }, Col(rows, "P_NAME"));
			Assert.Equal(new object[] { "3", "1" }, Col(rows, "P_LEVEL"));
			Assert.Equal(new object[] { "91.67 %", "100.00 %" }, Col(rows, "P_SAVAIL"));
			// The day ends at 23:59:59, not at the next midnight.
			Assert.Equal(Day.AddDays(1).AddSeconds(-1), rows[0]["P_ENDTIME"]);
		}

		[Fact]
		public void BusTrafficWeekGivesOneRowPerWholeWeek()
		{
			List<Dictionary<string, object>> rows = Run("HT_BUSTRAFFICWEEK", Window("2026-02-23 00:00", "2026-03-09 00:00"), Par("IDLIST", "30"),
				Thresholds(), Base());

			// 23.02. and 02.03.2026 are Mondays, so the window 23.02.-09.03. holds exactly two
			// weeks.
			Assert.Equal(new object[] { new DateTime(2026, 2, 23), new DateTime(2026, 3, 2) }, Col(rows, "P_STARTTIME"));
			// The first week contains alpha's whole 4 h down (28.02. 22:00-01.03. 02:00): 164 /
			// 168 h = 97.62 %.
			Assert.Equal(new object[] { "97.62 %", "100.00 %" }, Col(rows, "P_SAVAIL"));
			Assert.Equal(new object[] { "2", "1" }, Col(rows, "P_LEVEL"));
			// Week numbers 9 and 10 of 2026.
			Assert.Equal(new object[] { 9, 10 }, Col(rows, "P_SWEEKN"));
		}

		[Fact]
		public void BusTrafficMonthGivesOneRowPerMonth()
		{
			List<Dictionary<string, object>> rows = Run("HT_BUSTRAFFICMONTH", Window("2026-02-01 00:00", "2026-04-01 00:00"), Par("IDLIST", "30"),
				Thresholds(), Base());

			Assert.Equal(new object[] { new DateTime(2026, 2, 1), new DateTime(2026, 3, 1) }, Col(rows, "P_STARTTIME"));
			// February holds 2 h of alpha's down out of 672 h (670/672 = 99.70 %), and March the
			// other 2 h out of 744 h (742/744 = 99.73 %).
			Assert.Equal(new object[] { "99.70 %", "99.73 %" }, Col(rows, "P_SAVAIL"));
			// Both are at or below a warning threshold of 99.9 %.
			Assert.Equal(new object[] { "2", "2" }, Col(Run("HT_BUSTRAFFICMONTH", Window("2026-02-01 00:00", "2026-04-01 00:00"), Par("IDLIST", "30"),
				Par("warngSevThrld", "99,9"), Par("fatalSevThrld", "95"), Base()), "P_LEVEL"));
		}

		[Fact]
		public void BusTrafficLightGivesTheLevelOverTheWholeWindow()
		{
			List<Dictionary<string, object>> rows = Run("HT_BUSTRAFFICLIGHT", Window(), Par("IDLIST", "30,21"), Thresholds(), Base());

			Assert.Equal(new object[] { "Shop", "beta" }, Col(rows, "P_BUSNAME"));
			// Shop at 91.67 % is below fatal 95 and gets level 3; beta at 100 % gets level 1.
			Assert.Equal(new object[] { "3", "1" }, Col(rows, "P_LEVEL"));
			// P_NAVAIL is the plain fraction, 22/24 and 1.
			Assert.Equal(new double[] { 0.9167, 1 }, Doubles(rows, "P_NAVAIL"));
		}

		[Fact]
		public void WholeWindowInMaintenanceOrNotManagedGivesTheMarkers()
		{
			List<Dictionary<string, object>> rows = Run("HT_BUSTRAFFICLIGHT", Window(), Par("IDLIST", "21,22"), Thresholds(), Base(),
				Node(22, "gamma", 10, 2, "", "", 1, ""), State(201, 3, 2, "2026-03-01T00:00:00", "2026-03-02T00:00:00"),
				State(22, 2, 4, "2026-02-01T00:00:00", "2026-04-01T00:00:00"));

			// Node 21 is in maintenance for the whole window through its poll, giving level -1,
			// text M* and -0.25. Node 22's state 4 spans the whole window and gives -2, N/W* and
			// -0.5.
			Assert.Equal(new object[] { "-1", "-2" }, Col(rows, "P_LEVEL"));
			Assert.Equal(new object[] { "M*", "N/W*" }, Col(rows, "P_SAVAIL"));
			Assert.Equal(new object[] { -0.25, -0.5 }, Col(rows, "P_NAVAIL"));
		}

		[Fact]
		public void AvailBusChartDrawsEachStateFromItsStartToItsEnd()
		{
			List<Dictionary<string, object>> rows = Run("HT_AVAILBUSCHART", Window(), Par("IDLIST", "30"), Base());

			// Down from 00:00 to 02:00, then up from 02:00:05 to the window end.
			Assert.Equal(new object[] { 0, 0, 1, 1 }, Col(rows, "P_VALUE"));
			Assert.Equal(new object[] { Day, Day.AddHours(2), Day.AddHours(2).AddSeconds(5), Day.AddDays(1) }, Col(rows, "P_TIMESTAMP"));
			Assert.Equal("91.67 %", rows[0]["P_SAVAIL"]);
		}

		[Fact]
		public void AvailBusTableListsThePeriodsWithTheMaintenanceNote()
		{
			List<Dictionary<string, object>> rows = Run("HT_AVAILBUSTABLE", Window(), Par("IDLIST", "21"), Base(),
				Obj(12512, null, "\"1593\":21,\"1594\":2,\"1573\":" + Date("2026-03-01T10:00:00") + ",\"17\":\"Firmware\""));

			// Three periods for node 21, then a closing row with id -1 and value 0.
			Assert.Equal(new object[] { 21, 21, 21, -1 }, Col(rows, "P_ID"));
			Assert.Equal(new object[] { 1, 2, 1, 0 }, Col(rows, "P_VALUE"));
			// The node takes its poll's maintenance 10:00-14:00, and the down 11:00-12:00 inside
			// it does not split that period.
			Assert.Equal(new string[] { "21:1:01 00:00-01 10:00", "21:2:01 10:00-01 14:00", "21:1:01 14:00-02 00:00" },
				Spans(rows.Take(3).ToList(), "P_ID", "P_VALUE", "P_STARTTIME", "P_ENDTIME"));
			// The note timed 10:00 for object 21 is attached to the period starting at that time.
			Assert.Equal("Firmware", rows[1]["P_DESCRIPTION"]);
		}

		[Fact]
		public void StateRecordsAreClippedToTheWindowOnBothSides()
		{
			List<Dictionary<string, object>> rows = Run("HT_AVAILBUSTABLE", Window(), Par("IDLIST", "20"), Base(),
				State(20, 2, 2, "2026-03-01T23:00:00", "2026-03-02T03:00:00"));

			// Alpha's down is cut at 00:00 and the added maintenance 23:00-03:00 at 24:00, with
			// the up period 02:00-23:00 between them.
			Assert.Equal(new string[] { "20:0:01 00:00-01 02:00", "20:1:01 02:00-01 23:00", "20:2:01 23:00-02 00:00" },
				Spans(rows, "P_ID", "P_VALUE", "P_STARTTIME", "P_ENDTIME"));
		}

		[Fact]
		public void AvailBusDetailListsTheMembersOfTheView()
		{
			List<Dictionary<string, object>> rows = Run("HT_AVAILBUSDETAIL", Window(), Par("IDLIST", "30"), Base(),
				Obj(8480, "Subtype", "\"1\":301,\"1330\":\"beta eth0\",\"17\":\"uplink\""));

			// Nodes alpha and beta come from the view's node list, then managed object 301, named
			// from the added object with id 301.
			Assert.Equal(new object[] { "alpha", "beta", "beta eth0" }, Col(rows, "P_NAME"));
			Assert.Equal(new object[] { "Nodes", "Nodes", "Managed Objects" }, Col(rows, "P_TYPE"));
			Assert.Equal(new object[] { "Anna", "Berlin" }, new object[] { rows[0]["P_CONTACT"], rows[0]["P_LOCATION"] });
			// No views: an empty table.
			Assert.Empty(Run("HT_AVAILBUSDETAIL", Window(), Par("IDLIST", ""), Base()));
		}

		[Fact]
		public void AvailMatrixGivesEachNodeOfTheGroupPerCalendarMonth()
		{
			List<Dictionary<string, object>> rows = Run("HT_AVAILMATRIX", Window("2026-01-15 00:00", "2026-04-01 00:00"), Par("slmgroupid", "10"), Base(),
				State(20, 2, 0, "2026-02-05T00:00:00", "2026-02-05T12:00:00"));

			// Node 21 comes before node 20 (store order), each with three month rows. The first
			// month starts at the window start 15.01., not on the 1st.
			Assert.Equal(new object[] { 21, 21, 21, 20, 20, 20 }, Col(rows, "Id"));
			Assert.Equal(new object[] { new DateTime(2026, 1, 15), new DateTime(2026, 2, 1), new DateTime(2026, 3, 1) }, Col(rows, "Starttime").Skip(3));
			// February: 12 h on the 5th and 2 h on the 28th of 672 h; March: 2 h of 744 h.
			Assert.Equal(new double[] { 1, 1, 1, 1, Math.Round(658 / 672d, 4), Math.Round(742 / 744d, 4) }, Doubles(rows, "Value"));
		}

		[Fact]
		public void SlmCaptionGivesTheWindowGroupViewsAndContract()
		{
			// The window is given as dd.MM.yyyy here. Contract 500, named Gold, is linked to group
			// 12 by the second added object.
			List<Dictionary<string, object>> rows = Run("HT_SLMCAPTION", Window("01.03.2026 00:00", "02.03.2026 00:00"), Par("slmgroupid", "12"), Base(),
				Obj(30088, null, "\"1\":500,\"30447\":\"Gold\""), Obj(30091, null, "\"30002\":500,\"30162\":12,\"1594\":1"));

			Assert.Single(rows);
			// P_BVNAME puts a comma and a space after each view name, so one view gives "Shop, ".
			Assert.Equal(new object[] { Day, Day.AddDays(1), "Services", "Shop, ", "Gold" },
				new object[] { rows[0]["P_STARTTIME"], rows[0]["P_ENDTIME"], rows[0]["P_GROUPNAME"], rows[0]["P_BVNAME"], rows[0]["P_SLACONTRACT"] });
		}

		private static string SlmPars(string group)
		{
			// Threshold types 1 and 2 are passed as one comma list, with slmruleid 0 and dispbvs
			// 1, all as text.
			return Par("slmgroupid", group) + "," + Par("slmtypeid", "1,2") + "," + Par("slmruleid", "0") + "," + Par("dispbvs", "1");
		}

		[Fact]
		public void SlmDetailGivesTheDaySamplesOfTheGroupInTheWindowWithTheRuleThresholds()
		{
			List<Dictionary<string, object>> rows = Run("HT_SLMDETAIL", Window(), SlmPars("12"), Base(), Slm());

			// One row per threshold type for group 12's day sample on 01.03.
			Assert.Equal(new object[] { "Availability", "Downtime" }, Col(rows, "P_THRESHOLDTYPE"));
			Assert.Equal(new object[] { 91.67, 7200d }, Col(rows, "P_VALUE"));
			// The colors follow the samples' exceeded values 1 and 2.
			Assert.Equal(new object[] { "Red", "Gold" }, Col(rows, "P_COLOR"));
			// Duration 2 is shown as Day, and the threshold columns come from rule 1.
			Assert.Equal(new object[] { "Avail 95", 2, 95d, 3600, "Day", Day },
				new object[] { rows[0]["P_RULEDESCRIPTION"], rows[0]["P_REDCOUNT"], rows[0]["P_REDPERCENTAGE"], rows[0]["P_REDSECONDS"], rows[0]["P_DURATION"], rows[0]["P_TIMESTAMP"] });
		}

		[Fact]
		public void SlmDetailOfABlockDurationGivesItsSamplesAndNoThresholdsWhereTheRuleHasNone()
		{
			List<Dictionary<string, object>> rows = Run("HT_SLMDETAIL1", Window(), SlmPars("12"), Base(), Slm());

			Assert.Single(rows);
			// Missing thresholds come back as -1, an int for the count and a double for the
			// percentage.
			Assert.Equal(new object[] { "Hour", 95d, -1, -1d, "LimeGreen", Day.AddHours(5) },
				new object[] { rows[0]["P_DURATION"], rows[0]["P_VALUE"], rows[0]["P_REDCOUNT"], rows[0]["P_YELLOWPERCENTAGE"], rows[0]["P_COLOR"], rows[0]["P_TIMESTAMP"] });
		}

		[Fact]
		public void SlmRecDetailGivesEachGroupOnceAndThenItsViews()
		{
			List<Dictionary<string, object>> rows = Run("HT_SLMRECDETAIL2", Window(), SlmPars("12"), Base(), Slm());

			// Group 12's rows for both types come first with an empty P_BUSINESSVIEW, then view
			// Shop's sample.
			Assert.Equal(new object[] { "Availability", "Downtime", "Availability" }, Col(rows, "P_THRESHOLDTYPE"));
			// P_TITLE joins the group's path and name.
			Assert.Equal(new object[] { "/SLA/Services", "/SLA/Services", "/SLA/Services" }, Col(rows, "P_TITLE"));
			Assert.Equal(new object[] { "", "", "Shop" }, Col(rows, "P_BUSINESSVIEW"));
		}

		/// <summary>The status unit and its ticket polls; only its response-in-time poll unless all.</summary>
		private static string Tickets(bool all = true)
		{
			// Member 401 of the status unit is the id that every ticket poll points to. The four
			// count polls write property 60703, and the two target polls write 60704.
			return Obj(8192, "Node", "\"1\":40,\"1330\":\"Helpdesk\",\"36910\":[12],\"60705\":1,\"60706\":[{\"1593\":401}]") + ","
				+ Ticket(210, "p1_responseintime", 60703, "30.0") + (!all ? "" : "," + Ticket(211, "p1_responseouttime", 60703, "10.0") + ","
				+ Ticket(212, "p1_resolutionintime", 60703, "18.0") + "," + Ticket(213, "p1_resolutionouttime", 60703, "2.0") + ","
				+ Ticket(214, "p1_responsetarget", 60704, "4.0") + "," + Ticket(215, "p1_resolutiontarget", 60704, "8.0"));
		}

		[Fact]
		public void SlmTicketSumGivesTheCountsAfterTheWindowAndTheirShares()
		{
			List<Dictionary<string, object>> rows = Run("HT_SLMTICKETSUM", Window(), Par("slmgroupid", "12"), Tickets());

			Assert.Single(rows);
			// Resolution: 18 in time and 2 out gives 18 / 20 = 90 %. Response: 30 and 10 gives 30
			// / 40 = 75 %.
			Assert.Equal(new object[] { "Helpdesk", 18d, 2d, 90d, 30d, 10d, 75d },
				new object[] { rows[0]["P_NAME"], rows[0]["P_RESOLUTIONINTIME"], rows[0]["P_RESOLUTIONOUTTIME"], rows[0]["P_RESOLUTIONPERCENTAGE"],
					rows[0]["P_RESPONSEINTIME"], rows[0]["P_RESPONSEOUTTIME"], rows[0]["P_RESPONSEPERCENTAGE"] });

			// Without out-of-time and resolution polls those counts are 0.
			rows = Run("HT_SLMTICKETSUM", Window(), Par("slmgroupid", "12"), Tickets(false));
			// With no out-of-time counts both shares are 100 %, even for resolution, where both
			// counts are 0.
			Assert.Equal(new object[] { 0d, 0d, 100d, 30d, 0d, 100d },
				new object[] { rows[0]["P_RESOLUTIONINTIME"], rows[0]["P_RESOLUTIONOUTTIME"], rows[0]["P_RESOLUTIONPERCENTAGE"],
					rows[0]["P_RESPONSEINTIME"], rows[0]["P_RESPONSEOUTTIME"], rows[0]["P_RESPONSEPERCENTAGE"] });
		}

		[Fact]
		public void SlmTicketPrioritiesGivesARowForEachPriorityWithPolls()
		{
			List<Dictionary<string, object>> rows = Run("HT_SLMTICKETPRIORITIES", Window(), Par("slmgroupid", "12"), Tickets());

			Assert.Single(rows);
			// One row for priority 1. Targets 8 and 4 are the target polls' values, and the shares
			// match HT_SLMTICKETSUM.
			Assert.Equal(new object[] { 1, 8d, 4d, 75d, 90d },
				new object[] { rows[0]["P_PRIORITY"], rows[0]["P_RESOLUTIONTARGET"], rows[0]["P_RESPONSETARGET"], rows[0]["P_RESPONSEPERCENTAGE"],
					rows[0]["P_RESOLUTIONPERCENTAGE"] });
		}
	}
}
