/*
 * Builds JSON object documents by joining strings, runs each one through ReportRunner.Run under a
 * single report type, and checks the returned rows column by column. O wraps a type number, an
 * optional buffer name and a props object, and D wraps UTC timestamps. The other helpers, all
 * built on O except Step, shape particular objects. Run always puts the same two objects ahead of
 * the test's own and always passes report run 1, so the time shift and the event-filter user chain
 * depend on it. ScheduleData, TemplateData, EventFilterData and DiscoveryData are shared by
 * several tests, so editing one changes what each test using it expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace CALVENEX.RS.Extensions.Tests
{
	/// <summary>
	/// The system documentation reports: licences, schedules, users, databases, settings, poll server, templates,
	/// events, generated reports and discovery. Every run has report run 1 in a time zone one hour east of UTC.
	/// </summary>
	public class SystemDocTests
	{
		/// <summary>
		/// Joins the parts with no escaping or validation, so buffer must already be JSON-safe and
		/// props must be a complete JSON object text. A null buffer drops the buffers key entirely;
		/// any other value becomes a one-element array, e.g. O(0, "X", "{}") gives
		/// {"type":0,"buffers":["X"],"props":{}}.
		/// </summary>
		private static string O(int type, string buffer, string props)
		{
			return "{\"type\":" + type + (buffer == null ? "" : ",\"buffers\":[\"" + buffer + "\"]") + ",\"props\":" + props + "}";
		}

		/// <summary>
		/// Wraps a name and value pair in a type-9490 object under fixed numeric keys, with a
		/// constant 1 beside them. The value is always written as a quoted string, so numbers such
		/// as the timezone id and lists such as "1, 3" reach the runner as text, and a value
		/// containing a quote would break the JSON.
		/// </summary>
		private static string RunPar(string name, string value)
		{
			return O(9490, null, "{\"9636\":1,\"16\":\"" + name + "\",\"1312\":\"" + value + "\"}");
		}

		/// <summary>
		/// Passes the text through unchanged inside a $date wrapper, so callers give ISO UTC times
		/// ending in Z; fractional seconds such as .500 survive and later show up in the
		/// millisecond parts of duration strings.
		/// </summary>
		private static string D(string utc)
		{
			return "{\"$date\":\"" + utc + "\"}";
		}

		/// <summary>
		/// Every test goes through here, so the two leading objects are present in every run; the
		/// test's objects follow in the order given and are joined with commas into the single
		/// objects array.
		/// </summary>
		private static List<Dictionary<string, object>> Run(string reportType, params string[] objects)
		{
			List<string> all = new List<string>();
			// Together with the timezoneid parameter below, this fixed object goes with the
			// one-hour shift most tests expect, e.g. a task run at 02:00 UTC is asserted as 03:00;
			// changing either one moves all those assertions.
			all.Add(O(9824, null, "{\"1\":5,\"10613\":60}"));
			all.Add(RunPar("timezoneid", "5"));
			all.AddRange(objects);
			// The report type and run reference are passed as two separate "@name=value" strings;
			// report run 1 is also the id that EventFilterData ties to user 7.
			return ReportRunner.Run("{\"objects\":[" + string.Join(",", all) + "]}", "@REPORTTYPE=" + reportType, "@reportrunref=1");
		}

		/// <summary>
		/// ConvertAll keeps row order, so each assertion checks order as well as values; a missing
		/// column makes the dictionary indexer throw KeyNotFoundException, which fails the test
		/// instead of yielding null. Because values are boxed, expected literals must have the same
		/// runtime type, e.g. 2048.0 rather than 2048 for a double column.
		/// </summary>
		private static List<object> Col(List<Dictionary<string, object>> rows, string column)
		{
			return rows.ConvertAll(r => r[column]);
		}

		[Fact]
		public void LicenceOverviewListsEachLicensedProduct()
		{
			// Two licence objects with ids 1 and 2; the rows come back in that order, with each
			// prop mapped to its own column.
			List<Dictionary<string, object>> rows = Run("HT_LICENSEOVERVIEW",
				O(0, "SharedBufferServerLicense", "{\"62100\":1,\"62201\":\"NetMan\",\"62202\":250,\"62203\":\"LIC-1\",\"62204\":\"SYS-A\"}"),
				O(0, "SharedBufferServerLicense", "{\"62100\":2,\"62201\":\"SLA\",\"62202\":50,\"62203\":\"LIC-2\",\"62204\":\"SYS-B\"}"));

			Assert.Equal(new object[] { 1, 2 }, Col(rows, "Id"));
			Assert.Equal(new object[] { "NetMan", "SLA" }, Col(rows, "Name"));
			Assert.Equal(new object[] { 250, 50 }, Col(rows, "Count"));
			Assert.Equal(new object[] { "LIC-1", "LIC-2" }, Col(rows, "Serial"));
			Assert.Equal(new object[] { "SYS-A", "SYS-B" }, Col(rows, "SystemCode"));
			// Neither input carries a version, yet both rows expect "3.0", so this value comes
			// from the report itself rather than from the data.
			Assert.Equal(new object[] { "3.0", "3.0" }, Col(rows, "Version"));
		}

		/// <summary>
		/// Two applications (10 with two tasks, 11 with one), three tasks, and two schedules: 20
		/// links tasks 102 and 100 in that order, and 21 links none. The schedule test relies on
		/// both the reversed link order and the empty list.
		/// </summary>
		private static string[] ScheduleData()
		{
			return new string[]
			{
				O(0, "SharedBufferServerSCApplication", "{\"NM.ID\":10,\"NM.Object.Name\":\"Backup\",\"SC.Application.Task.Count\":2,\"SC.Application.Task.Next\":\"Nightly copy\"}"),
				O(0, "SharedBufferServerSCApplication", "{\"NM.ID\":11,\"NM.Object.Name\":\"Reports\",\"SC.Application.Task.Count\":1,\"SC.Application.Task.Next\":\"Monthly\"}"),
				Task(100, 10, "Nightly copy", true, "2026-03-01T02:00:00Z", "2026-03-02T02:00:00Z"),
				Task(101, 11, "Monthly", false, "2026-02-01T06:00:00Z", "2026-04-01T06:00:00Z"),
				Task(102, 10, "Weekly copy", true, "2026-02-26T03:00:00Z", "2026-03-05T03:00:00Z"),
				O(0, "SharedBufferServerSCSchedule", "{\"NM.ID\":20,\"NM.Object.Name\":\"Every night\",\"SC.Schedule.Type\":1,\"SC.Schedule.Repeat\":7,\"SC.ScheduleStatus\":true,\"SC.ExecNext\":" + D("2026-03-02T02:00:00Z") + ",\"SC.Task.IDs\":[102,100]}"),
				O(0, "SharedBufferServerSCSchedule", "{\"NM.ID\":21,\"NM.Object.Name\":\"Spare\",\"SC.Schedule.Type\":2,\"SC.Schedule.Repeat\":0,\"SC.ScheduleStatus\":false,\"SC.ExecNext\":" + D("2026-03-03T00:00:00Z") + ",\"SC.Task.IDs\":[]}")
			};
		}

		/// <summary>
		/// The description is always the name plus " task", and active becomes a bare JSON boolean;
		/// e.g. Task(102, ..., "Weekly copy", ...) yields the "Weekly copy task" description
		/// checked later.
		/// </summary>
		private static string Task(int id, int application, string name, bool active, string last, string next)
		{
			return O(0, "SharedBufferServerSCTask", "{\"NM.ID\":" + id + ",\"SC.Application.ID\":" + application + ",\"NM.Object.Name\":\"" + name
				+ "\",\"SC.TaskDescription\":\"" + name + " task\",\"SC.TaskStatus\":" + (active ? "true" : "false") + ",\"SC.ExecLast\":" + D(last)
				+ ",\"SC.ExecNext\":" + D(next) + ",\"SC.ExecInfo\":\"ok\",\"SC.Owner.Comment\":\"admin\"}");
		}

		[Fact]
		public void ApplicationTaskOverviewJoinsEachTaskToItsApplicationInLocalTime()
		{
			// Rows follow task id (100, 101, 102), and each task repeats its application's name,
			// task count and next-task text, so tasks 100 and 102 both show Backup's 2 and
			// "Nightly copy".
			List<Dictionary<string, object>> rows = Run("HT_SCHEDULESERVER_APP_TASK_OVERVIEW", ScheduleData());

			Assert.Equal(new object[] { 100, 101, 102 }, Col(rows, "TaskId"));
			// The column key is spelled exactly as the runner emits it; changing the spelling here
			// alone would make the lookup throw.
			Assert.Equal(new object[] { 10, 11, 10 }, Col(rows, "AppliactionId"));
			Assert.Equal(new object[] { "Backup", "Reports", "Backup" }, Col(rows, "ApplicationName"));
			Assert.Equal(new object[] { 2, 1, 2 }, Col(rows, "ApplicationCount"));
			Assert.Equal(new object[] { "Nightly copy", "Monthly", "Nightly copy" }, Col(rows, "ApplicationNextTask"));
			Assert.Equal(new object[] { true, false, true }, Col(rows, "TaskActive"));
			// Task 100 last ran at 02:00 UTC, which the one-hour shift turns into 03:00.
			Assert.Equal(new DateTime(2026, 3, 1, 3, 0, 0), rows[0]["TaskLastExecution"]);
			// The application objects carry no execution time, so this is task 102's next run,
			// 03:00 UTC shown as 04:00.
			Assert.Equal(new DateTime(2026, 3, 5, 4, 0, 0), rows[2]["ApplicationNextExecution"]);
			Assert.Equal("Weekly copy task", rows[2]["TaskDescription"]);
		}

		[Fact]
		public void ScheduleTaskOverviewGivesARowPerLinkedTaskAndOneForATasklessSchedule()
		{
			// Schedule 20 lists task 102 before task 100, yet the rows give Nightly copy (100)
			// first, so linked tasks are not emitted in list order. Schedule 21 has an empty list
			// and still gets one row, with the placeholder task name.
			List<Dictionary<string, object>> rows = Run("HT_SCHEDULESERVER_SCHEDULE_TASK_OVERVIEW", ScheduleData());

			Assert.Equal(new object[] { 20, 20, 21 }, Col(rows, "ScheduleId"));
			Assert.Equal(new object[] { "Nightly copy", "Weekly copy", "No Task found" }, Col(rows, "TaskName"));
			Assert.Equal(new object[] { 7, 7, 0 }, Col(rows, "ScheduleRepeat"));
			Assert.Equal(new object[] { true, true, false }, Col(rows, "ScheduleActive"));
			// Schedule 20's next run is 02:00 UTC, shown as 03:00.
			Assert.Equal(new DateTime(2026, 3, 2, 3, 0, 0), rows[0]["ScheduleNextExecution"]);
			// Row 1 is task 102, whose last run at 03:00 UTC shows as 04:00.
			Assert.Equal(new DateTime(2026, 2, 26, 4, 0, 0), rows[1]["TaskLastExecution"]);
			// For the taskless row the task columns hold DBNull.Value, not null or false.
			Assert.Equal(DBNull.Value, rows[2]["TaskActive"]);
		}

		[Fact]
		public void UserOverviewListsUsersByNameWithLevelAndGroups()
		{
			// The input lists operator1 (id 7) before admin (id 1), and the rows come back
			// reversed. Name order and id order agree here, so the test cannot tell which of the
			// two the rows are sorted by.
			List<Dictionary<string, object>> rows = Run("HT_USER_OVERVIEW",
				O(9472, null, "{\"1\":7,\"16\":\"operator1\",\"9540\":9,\"1376\":[3,4]}"),
				O(9472, null, "{\"1\":1,\"16\":\"admin\",\"9540\":0,\"1376\":[]}"));

			Assert.Equal(new object[] { 1, 7 }, Col(rows, "Id"));
			Assert.Equal(new object[] { "admin", "operator1" }, Col(rows, "Name"));
			// In this data the level value 0 becomes "SuperUser" and 9 becomes "Operator".
			Assert.Equal(new object[] { "SuperUser", "Operator" }, Col(rows, "UserLevel"));
			// Group ids are joined with commas and no spaces; an empty array gives an empty
			// string, not DBNull.
			Assert.Equal(new object[] { "", "3,4" }, Col(rows, "GroupIds"));
		}

		[Fact]
		public void ProfileOverviewMarksTheDefaultProfile()
		{
			// Ids 31 and 32 come back as 32, 31 while the names come back alphabetically, so the
			// rows are ordered by name here, not by id.
			List<Dictionary<string, object>> rows = Run("HT_PROFILE_OVERVIEW",
				O(9686, null, "{\"1\":31,\"16\":\"Standard\",\"10375\":1}"),
				O(9686, null, "{\"1\":32,\"16\":\"Compact\",\"10375\":0}"));

			Assert.Equal(new object[] { 32, 31 }, Col(rows, "Id"));
			Assert.Equal(new object[] { "Compact", "Standard" }, Col(rows, "Name"));
			// The flag value 1 reads as true and 0 as false.
			Assert.Equal(new object[] { false, true }, Col(rows, "Default"));
		}

		[Fact]
		public void SqlServerOverviewListsTheInstances()
		{
			// "\\\\" in C# source is two backslashes in the JSON text, which JSON reads as one, so
			// the expected name "DB1\\NETMAN" holds a single backslash.
			List<Dictionary<string, object>> rows = Run("HT_SQLSERVER_OVERVIEW",
				O(0, "SharedBufferServerSQLServer", "{\"SQL.Instance.Name\":\"DB1\\\\NETMAN\",\"SQL.Instance.Version\":\"16.0.1000\",\"SQL.Instance.Edition\":\"Standard\"}"),
				O(0, "SharedBufferServerSQLServer", "{\"SQL.Instance.Name\":\"DB2\",\"SQL.Instance.Version\":\"15.0.2000\",\"SQL.Instance.Edition\":\"Express\"}"));

			// Rows keep input order.
			Assert.Equal(new object[] { "DB1\\NETMAN", "DB2" }, Col(rows, "Name"));
			Assert.Equal(new object[] { "16.0.1000", "15.0.2000" }, Col(rows, "Version"));
			Assert.Equal(new object[] { "Standard", "Express" }, Col(rows, "Edition"));
		}

		[Fact]
		public void DatabasesOverviewListsTheDatabases()
		{
			// The first object comes back before the second although the second's name sorts
			// earlier, so rows keep input order here.
			List<Dictionary<string, object>> rows = Run("HT_DATABASES_OVERVIEW",
				O(0, "SharedBufferServerDatabase", "{\"DB.Name\":\"NetMan\",\"DB.Size\":512.5,\"DB.Status\":\"ONLINE\"}"),
				O(0, "SharedBufferServerDatabase", "{\"DB.Name\":\"Archive\",\"DB.Size\":2048,\"DB.Status\":\"OFFLINE\"}"));

			Assert.Equal(new object[] { "NetMan", "Archive" }, Col(rows, "Name"));
			// The size 2048 is a JSON integer but comes back as the double 2048.0, so both rows
			// share one type.
			Assert.Equal(new object[] { 512.5, 2048.0 }, Col(rows, "Size"));
			Assert.Equal(new object[] { "ONLINE", "OFFLINE" }, Col(rows, "Status"));
		}

		/// <summary>
		/// The value is inserted raw, so the caller supplies a JSON literal: "1", "false", or a
		/// quoted "\"NM-01\"".
		/// </summary>
		private static string Setting(string buffer, int id, string name, string value)
		{
			return O(0, buffer, "{\"1\":" + id + ",\"17\":\"" + name + "\",\"1312\":" + value + "}");
		}

		[Fact]
		public void DefaultSettingsListTheSettingsOfEachCategoryInOrder()
		{
			const string Int = "SharedBufferServerGlobalInt";
			const string Bool = "SharedBufferServerGlobalBool";
			// Nine settings are supplied across three buffers; the report picks specific buffer
			// and id pairs rather than every object, and Int 25 has no place in the output.
			List<Dictionary<string, object>> rows = Run("HT_DEFAULT_SETTINGS_OVERVIEW",
				Setting(Int, 2, "Ping method", "1"),
				Setting(Int, 1, "Availability check", "2"),
				Setting(Int, 18, "Poll interval", "300"),
				Setting(Int, 4, "Maximum actions", "10"),
				Setting(Int, 24, "Policy limit", "500"),
				Setting(Int, 25, "Not listed", "1"),
				Setting(Bool, 2, "Log alerts to database", "false"),
				Setting(Bool, 1, "Clean up history folders", "true"),
				Setting("SharedBufferServerGlobalStr", 1, "Application id", "\"NM-01\""));

			// The category order is fixed by the report, not by input: Polling (Int 1, Int 18),
			// Alerting (Int 4, Bool 2), Application (Str 1), Policy (Int 24), Common (Int 2, Bool
			// 1).
			Assert.Equal(new object[] { "Polling", "Polling", "Alerting", "Alerting", "Application", "Policy", "Common", "Common" }, Col(rows, "Category"));
			Assert.Equal(new object[] { "Availability check", "Poll interval", "Maximum actions", "Log alerts to database", "Application id", "Policy limit", "Ping method", "Clean up history folders" }, Col(rows, "Name"));
			// Every value becomes a string: Int 1 with value 2 is shown as "SNMP", booleans as
			// "Yes" and "No", the string setting loses its quotes, and Int 2 keeps its raw "1".
			Assert.Equal(new object[] { "SNMP", "300", "10", "No", "NM-01", "500", "1", "Yes" }, Col(rows, "Value"));
		}

		/// <summary>
		/// Builds a type-61001 poll object. The comment is always the caption plus " check", and a
		/// lowercase copy of the caption goes alongside, so PollConf(301, 1, "Disk", 2) yields the
		/// comment "Disk check".
		/// </summary>
		private static string PollConf(int id, int pollType, string caption, int status)
		{
			return O(61001, null, "{\"1\":" + id + ",\"61131\":" + pollType + ",\"61132\":\"" + caption + "\",\"61133\":\"" + caption + " check\",\"61134\":\"" + caption.ToLowerInvariant() + "\",\"61135\":" + status + "}");
		}

		[Fact]
		public void PollServerOverviewShowsEachLimitAndTheCountsOfThePollServer()
		{
			// Two limit settings, a poll-interval setting and five poll objects go in; the output
			// has seven rows, two policy-configuration rows followed by five current-values rows.
			List<Dictionary<string, object>> rows = Run("HT_POLLSERVER_OVERVIEW",
				O(0, "SharedBufferServerGlobalInt", "{\"1\":50,\"16\":\"Template poll limit\",\"61501\":61521,\"61511\":2000}"),
				O(0, "SharedBufferServerGlobalInt", "{\"1\":51,\"16\":\"Logical MO limit\",\"61501\":61522,\"61512\":800}"),
				O(0, "SharedBufferServerGlobalInt", "{\"1\":18,\"16\":\"Poll interval\",\"1312\":300}"),
				PollConf(1, 2, "A", 1), PollConf(2, 2, "B", 1), PollConf(3, 2, "C", 2), PollConf(4, 1, "D", 1), PollConf(5, 1, "E", 0));

			// Values are strings throughout; the current-values rows mix plain counts with "count
			// / limit" text, pairing 2000 with the template poll limit and 800 with the logical MO
			// limit.
			Assert.Equal(new object[] { "Policy Configuration", "Policy Configuration", "Current Values", "Current Values", "Current Values", "Current Values", "Current Values" }, Col(rows, "Type"));
			// Take(2) checks only the first two names, so the names of the current-values rows are
			// left unchecked.
			Assert.Equal(new object[] { "Template poll limit", "Logical MO limit" }, Col(rows, "Name").Take(2));
			// The logical MO limit row shows its own limit (issue 10, slip 17).
			Assert.Equal(new object[] { "2000", "800", "2 / 2000", "1", "3", "2 / 800", "-1" }, Col(rows, "Value"));
		}

		/// <summary>
		/// Builds one linked graph: poll objects 300 to 302; a link object pairing poll 300 with
		/// threshold set 400; set 400 with two items and an empty set 410; two managed-object
		/// types; two classes; four groups; MO templates 500 and 501 pointing to polls, classes and
		/// groups; and node templates 800 and 801 pointing to MO templates, groups and classes.
		/// Seven tests read different paths through this same data.
		/// </summary>
		private static string[] TemplateData()
		{
			// Item 401 triggers at 90 and resets at 80; item 402 does so at 70 and 60. Although
			// 401 is listed first, the reports put 402 first and colour it blue, and 401 yellow.
			const string Item401 = "{\"1\":401,\"61151\":90.0,\"61152\":80.0,\"61153\":\"> 90\",\"61154\":2,\"61155\":2}";
			const string Item402 = "{\"1\":402,\"61151\":70.0,\"61152\":60.0,\"61153\":\"> 70\",\"61154\":4,\"61155\":1}";
			return new string[]
			{
				PollConf(300, 2, "CPU", 1),
				PollConf(301, 1, "Disk", 2),
				PollConf(302, 3, "Other", 1),
				O(61002, null, "{\"61142\":300,\"61141\":400}"),
				O(0, "SharedBufferServerThreshold", "{\"1\":400,\"16\":\"CPU levels\",\"61143\":[" + Item401 + "," + Item402 + "]}"),
				O(0, "SharedBufferServerThreshold", "{\"1\":410,\"16\":\"Unused\",\"61143\":[]}"),
				O(0, "SharedBufferServerManagedObject", "{\"61121\":7,\"61122\":\"Processor\"}"),
				O(0, "SharedBufferServerManagedObject", "{\"61121\":8,\"61122\":\"Filesystem\"}"),
				O(0, "SharedBufferServerClass", "{\"1\":600,\"16\":\"Windows\",\"36909\":\"/Classes\",\"61501\":42}"),
				O(0, "SharedBufferServerClass", "{\"1\":601,\"16\":\"Linux\",\"36909\":\"/Classes\",\"61501\":43}"),
				O(0, "SharedBufferServerGroup", "{\"1\":700,\"16\":\"Servers\",\"36909\":\"/MO\"}"),
				O(0, "SharedBufferServerGroup", "{\"1\":701,\"16\":\"Storage\",\"36909\":\"/MO\"}"),
				O(0, "SharedBufferServerGroup", "{\"1\":702,\"16\":\"Windows\",\"36909\":\"/Custom\"}"),
				O(0, "SharedBufferServerGroup", "{\"1\":703,\"16\":\"Linux\",\"36909\":\"/Custom\"}"),
				O(0, "SharedBufferServerMOTemplate", "{\"1\":500,\"16\":\"Windows MO\",\"61111\":\"Windows processors\",\"61112\":true,\"61113\":7,\"61114\":[{\"8598\":300}],\"61115\":[{\"1\":600}],\"61116\":[{\"1\":700}]}"),
				O(0, "SharedBufferServerMOTemplate", "{\"1\":501,\"16\":\"Linux MO\",\"61111\":\"Linux disks\",\"61112\":false,\"61113\":8,\"61114\":[{\"8598\":300},{\"8598\":301}],\"61115\":[{\"1\":601}],\"61116\":[{\"1\":701},{\"1\":700}]}"),
				O(0, "SharedBufferServerNodeTemplate", "{\"1\":800,\"16\":\"Windows server\",\"61101\":\"All Windows\",\"61102\":true,\"61103\":[{\"8598\":500}],\"61104\":[],\"61105\":[{\"1\":702}],\"61106\":[{\"1\":600}]}"),
				O(0, "SharedBufferServerNodeTemplate", "{\"1\":801,\"16\":\"Linux server\",\"61101\":\"All Linux\",\"61102\":false,\"61103\":[{\"8598\":501}],\"61104\":[],\"61105\":[{\"1\":703},{\"1\":702}],\"61106\":[{\"1\":601},{\"1\":600}]}")
			};
		}

		[Fact]
		public void PollTemplatesOverviewGivesARowPerThresholdItemInIndexOrderAndAGrayRowWithoutSets()
		{
			// Poll 300 gives one row per item of set 400; poll 301 has no set and still gets a
			// single row; poll 302, the only type-3 object, gives none.
			List<Dictionary<string, object>> rows = Run("HT_POLLTEMPLATES_OVERVIEW", TemplateData());

			Assert.Equal(new object[] { 300, 300, 301 }, Col(rows, "Id"));
			// Type 2 shows as "TEMPLATE" and type 1 as "CONFIGURATION"; status 1 shows as "active"
			// and 2 as "exceeded".
			Assert.Equal(new object[] { "TEMPLATE", "TEMPLATE", "CONFIGURATION" }, Col(rows, "PollingType"));
			Assert.Equal(new object[] { "active", "active", "exceeded" }, Col(rows, "Status"));
			Assert.Equal(new object[] { "CPU check", "CPU check", "Disk check" }, Col(rows, "Comment"));
			// The setless row holds DBNull.Value in every threshold column, while its colour below
			// is the string "gray".
			Assert.Equal(new object[] { 400, 400, DBNull.Value }, Col(rows, "ThresholdsetId"));
			Assert.Equal(new object[] { "CPU levels", "CPU levels", DBNull.Value }, Col(rows, "ThresholdsetCaption"));
			Assert.Equal(new object[] { 70.0, 90.0, DBNull.Value }, Col(rows, "ThresholdsetItemTriggerValue"));
			Assert.Equal(new object[] { 60.0, 80.0, DBNull.Value }, Col(rows, "ThresholdsetItemResetValue"));
			Assert.Equal(new object[] { "> 70", "> 90", DBNull.Value }, Col(rows, "ThresholdsetItemThresholdValue"));
			Assert.Equal(new object[] { "blue", "yellow", "gray" }, Col(rows, "ThresholdsetItemColor"));
		}

		[Fact]
		public void MOTemplatesOverviewGivesARowPerPollTemplateThresholdItem()
		{
			// MO template 501 names polls 300 and 301 but still yields only two rows, both for
			// 300; unlike in the poll overview, the setless poll 301 adds nothing here.
			List<Dictionary<string, object>> rows = Run("HT_MOTEMPLATES_OVERVIEW", TemplateData());

			Assert.Equal(new object[] { 500, 500, 501, 501 }, Col(rows, "Id"));
			// The boolean true shows as "active" and false as "stopped".
			Assert.Equal(new object[] { "active", "active", "stopped", "stopped" }, Col(rows, "Status"));
			// The type numbers 7 and 8 resolve through the managed-object objects to "Processor"
			// and "Filesystem".
			Assert.Equal(new object[] { "Processor", "Processor", "Filesystem", "Filesystem" }, Col(rows, "MOType"));
			Assert.Equal(new object[] { 300, 300, 300, 300 }, Col(rows, "PollTemplateId"));
			Assert.Equal(new object[] { "> 70", "> 90", "> 70", "> 90" }, Col(rows, "ThresholdsetItemThresholdValue"));
			Assert.Equal("Linux disks", rows[2]["Description"]);
		}

		[Fact]
		public void NodeTemplatesOverviewGivesARowPerMOTemplateThresholdItem()
		{
			// Each node template expands through its single MO template to the items of poll 300,
			// so both templates give two rows.
			List<Dictionary<string, object>> rows = Run("HT_NODETEMPLATES_OVERVIEW", TemplateData());

			Assert.Equal(new object[] { 800, 800, 801, 801 }, Col(rows, "Id"));
			Assert.Equal(new object[] { "active", "active", "stopped", "stopped" }, Col(rows, "Status"));
			Assert.Equal(new object[] { 500, 500, 501, 501 }, Col(rows, "MOTemplateId"));
			Assert.Equal(new object[] { "Windows MO", "Windows MO", "Linux MO", "Linux MO" }, Col(rows, "MOTemplateName"));
			Assert.Equal(new object[] { "Processor", "Processor", "Filesystem", "Filesystem" }, Col(rows, "MOTemplateMOType"));
			// Only poll 300 has threshold items, so every row names its caption.
			Assert.Equal(new object[] { "CPU", "CPU", "CPU", "CPU" }, Col(rows, "PollTemplateCaption"));
			Assert.Equal(new object[] { "blue", "yellow", "blue", "yellow" }, Col(rows, "ThresholdsetItemColor"));
		}

		[Fact]
		public void NodeGroupNodeTemplatesOverviewGivesARowPerGroupOfATemplate()
		{
			List<Dictionary<string, object>> rows = Run("HT_NODEGROUP_NODETEMPLATES_OVERVIEW", TemplateData());

			// Template 800 has group 702; 801 lists 703 before 702, yet its rows come out with 702
			// first.
			Assert.Equal(new object[] { 800, 801, 801 }, Col(rows, "Id"));
			Assert.Equal(new object[] { 702, 702, 703 }, Col(rows, "NodeGroupId"));
			// The name joins the group's path and name with a slash, e.g. "/Custom" and "Windows"
			// give "/Custom/Windows"; the path is what tells this group apart from the class with
			// the same name.
			Assert.Equal(new object[] { "/Custom/Windows", "/Custom/Windows", "/Custom/Linux" }, Col(rows, "NodeGroupName"));
		}

		[Fact]
		public void ClassNodeTemplatesOverviewNamesEachClassByItsPathAndName()
		{
			List<Dictionary<string, object>> rows = Run("HT_CLASS_NODETEMPLATES_OVERVIEW", TemplateData());

			// Node template 801 lists classes 601 then 600, and its rows come out with 600 first.
			Assert.Equal(new object[] { 800, 801, 801 }, Col(rows, "Id"));
			// The description comes from the node template and is repeated on each of its rows.
			Assert.Equal(new object[] { "All Windows", "All Linux", "All Linux" }, Col(rows, "Description"));
			Assert.Equal(new object[] { 600, 600, 601 }, Col(rows, "ClassId"));
			// The class is named by its name, not by its class id (issue 10, slip 16).
			Assert.Equal(new object[] { "/Classes/Windows", "/Classes/Windows", "/Classes/Linux" }, Col(rows, "ClassName"));
		}

		[Fact]
		public void MOGroupMOTemplatesOverviewGivesARowPerGroupOfATemplate()
		{
			List<Dictionary<string, object>> rows = Run("HT_MOGROUP_MOTEMPLATES_OVERVIEW", TemplateData());

			// MO template 501 lists groups 701 then 700; the rows give 700 first, and each name
			// joins path and name as in the node group report.
			Assert.Equal(new object[] { 500, 501, 501 }, Col(rows, "Id"));
			Assert.Equal(new object[] { 700, 700, 701 }, Col(rows, "MOGroupId"));
			Assert.Equal(new object[] { "/MO/Servers", "/MO/Servers", "/MO/Storage" }, Col(rows, "MOGroupName"));
		}

		[Fact]
		public void ClassMOTemplatesOverviewGivesARowPerClassOfATemplate()
		{
			List<Dictionary<string, object>> rows = Run("HT_CLASS_MOTEMPLATES_OVERVIEW", TemplateData());

			// Each MO template has exactly one class, so there is one row per template.
			Assert.Equal(new object[] { 500, 501 }, Col(rows, "Id"));
			Assert.Equal(new object[] { 600, 601 }, Col(rows, "ClassId"));
			Assert.Equal(new object[] { "/Classes/Windows", "/Classes/Linux" }, Col(rows, "ClassName"));
		}

		/// <summary>User 7 runs report 1; its event map 40 leads to the map filter whose use-action id is 900.</summary>
		private static string[] EventFilterData(params string[] more)
		{
			// The entries for user 8, map 41 and use-action 901 mirror the user's chain, so the
			// tests can check that filters and profiles attached to 901 are left out.
			List<string> objects = new List<string>
			{
				O(9489, null, "{\"1\":1,\"9484\":7}"),
				O(9728, null, "{\"1\":30,\"9728\":40,\"9484\":7}"),
				O(9728, null, "{\"1\":31,\"9728\":41,\"9484\":8}"),
				O(20480, null, "{\"1\":40}"),
				O(20480, null, "{\"1\":41}"),
				O(20496, null, "{\"1\":50,\"1574\":40,\"1554\":900}"),
				O(20496, null, "{\"1\":51,\"1574\":41,\"1554\":901}")
			};
			// Test-specific objects go after the chain.
			objects.AddRange(more);
			return objects.ToArray();
		}

		[Fact]
		public void EventCorrelationOverviewListsTheActionsOfTheUsersFilters()
		{
			// Shared by all three filters, so they differ only in name, comment, use-action id,
			// type value, filter id and actions.
			const string Fields = "\"16\":\"f\",\"1392\":0,\"1625\":true,\"1372\":false,\"25857\":\"*disk*\",\"25858\":\"/Servers\",\"25876\":\"srv*\",\"25907\":\"\"";
			// Log, scan and alarm actions, each with its own field set; the scan action's 70
			// matches the id of the first DiscoveryData scan.
			const string LogEvent = "{\"262\":2,\"25860\":1,\"1625\":true,\"17\":\"Log it\",\"1280\":\"\",\"36897\":4,\"25864\":[3,4],\"36890\":\"disk alarm\",\"25865\":true}";
			const string Scan = "{\"262\":17,\"25860\":2,\"1625\":false,\"17\":\"Rescan\",\"1280\":\"rescan now\",\"28753\":70}";
			const string Alarm = "{\"262\":4,\"25860\":1,\"1625\":true,\"17\":\"Alarm\",\"1280\":\"\",\"1556\":\"Disk!\",\"37214\":1,\"25900\":false}";
			// Passing DiscoveryData()[0] gives the scan action a top scan to name; filter 62 uses
			// 901 and must produce no rows.
			List<Dictionary<string, object>> rows = Run("HT_EVENT_CORRELATION_OVERVIEW", EventFilterData(
				DiscoveryData()[0],
				O(0, "SharedBufferServerEventFilter", "{\"1\":60," + Fields + ",\"17\":\"Disk full\",\"1280\":\"check disks\",\"1554\":900,\"262\":5,\"25856\":3,\"1598\":[" + LogEvent + "," + Scan + "]}"),
				O(0, "SharedBufferServerEventFilter", "{\"1\":61," + Fields + ",\"17\":\"Disk alarm\",\"1280\":\"\",\"1554\":900,\"262\":2147483647,\"25856\":4,\"1598\":[" + Alarm + "]}"),
				O(0, "SharedBufferServerEventFilter", "{\"1\":62," + Fields + ",\"17\":\"Other user\",\"1280\":\"\",\"1554\":901,\"262\":5,\"25856\":5,\"1598\":[" + Alarm + "]}")));

			// There is one row per action. Filter 60 has two actions, and only its first row
			// carries the filter's id and description, while the second holds DBNull.Value.
			Assert.Equal(new object[] { 60, DBNull.Value, 61 }, Col(rows, "P_ID"));
			// A type of int.MaxValue is shown as -1; 5 passes through.
			Assert.Equal(new object[] { 5, 5, -1 }, Col(rows, "P_TYPE"));
			Assert.Equal(new object[] { 3, 3, 4 }, Col(rows, "P_FILTERID"));
			// These are the actions' own numbers, not their positions.
			Assert.Equal(new object[] { 1, 2, 1 }, Col(rows, "P_ACTIONID"));
			Assert.Equal(new object[] { true, false, true }, Col(rows, "P_ACTIVE"));
			// A non-empty comment is appended on a new line after "Comment:"; with an empty one
			// only the name remains.
			Assert.Equal(new object[] { "Disk full\nComment:check disks", DBNull.Value, "Disk alarm" }, Col(rows, "P_DESCRIPTION"));
			// Only the log-event action carries a priority value, so the other rows hold
			// DBNull.Value.
			Assert.Equal(new object[] { 4, DBNull.Value, DBNull.Value }, Col(rows, "P_PRIORITY"));
			Assert.Equal("P4 / Warning - Blue", rows[0]["P_PRIORITYSTRING"]);
			// The log action has an empty comment and gets no Comment line. The scan action's text
			// names the description of the top scan found through its id 70. The bool is written
			// by .NET Boolean formatting as "True".
			Assert.Equal(new object[]
			{
				"Message:disk alarm\nClear Filters:3,4\nClear Duplicates:True",
				"Comment:rescan now\nScan Profile:Nightly scan",
				"Message:Disk!\nDisplay alarm window\nUse global default sound file setting"
			}, Col(rows, "P_ACTIONCOMMENT"));
		}

		[Fact]
		public void EventFilterShowsTheUsersFilterServerProfile()
		{
			// Profile 901 is listed before 900, but only 900, the user's use-action id, survives.
			List<Dictionary<string, object>> rows = Run("HT_EVENTFILTER", EventFilterData(
				O(0, "SharedBufferServerFltFilter", "{\"1\":901,\"16\":\"Other profile\",\"1564\":6,\"20521\":false}"),
				O(0, "SharedBufferServerFltFilter", "{\"1\":900,\"16\":\"Operations\",\"1564\":2,\"20521\":true}")));

			// Assert.Single fails unless exactly one row comes back.
			Dictionary<string, object> row = Assert.Single(rows);
			Assert.Equal(900, row["P_ID"]);
			Assert.Equal("Operations", row["P_PROFILENAME"]);
			Assert.Equal(true, row["P_INITACT"]);
			Assert.Equal(2, row["P_THRESHOLD"]);
			// The threshold 2 is shown as "2 / Critical - Yellow".
			Assert.Equal("2 / Critical - Yellow", row["P_THRESHOLDSTRING"]);
		}

		/// <summary>
		/// The status text is "Closed" for code 3 and "Opened" otherwise; the address ends in id %
		/// 100, e.g. 1001 gives 1; the filter id is always 900.
		/// </summary>
		private static string Ev(int id, string time, int severity, int status, string site)
		{
			return O(0, "SharedBufferServerEventLog", "{\"NM.ID\":" + id + ",\"NM.Time\":" + D(time) + ",\"NM.Severity\":" + severity
				+ ",\"NM.Type\":\"Threshold\",\"NM.Object.Type\":\"Node\",\"NM.Object.Name\":\"srv" + id + "\",\"NM.Short.Message\":\"message " + id
				+ "\",\"NM.Filter.ID\":900,\"MP.SubObject.Type\":\"CPU\",\"NM.SubObject\":\"cpu0\",\"NM.Assigned.User\":\"admin\",\"NM.Lock.Status\":\"Unlocked\""
				+ ",\"NM.Event.Status.Code\":" + status + ",\"NM.Event.Status\":\"" + (status == 3 ? "Closed" : "Opened")
				+ "\",\"NM.Log.Status\":\"Logged\",\"NM.Effective.Status\":\"Active\",\"Ext.Site\":\"" + site + "\",\"NM.Address\":\"10.0.0." + id % 100 + "\"}");
		}

		[Fact]
		public void EventsListTheEventsOfTheFrameWithAChosenStatus()
		{
			// The times are written day.month.year in local time, and the status list has a space
			// after the comma. Event 1001 at 08:00 UTC is inside. Event 1002 at 23:10 UTC the day
			// before becomes 00:10 local and is also inside, so the frame is compared in local
			// time. Event 1003 has status 2. Event 1004 at 23:30 UTC becomes 00:30 the next local
			// day, past the end.
			List<Dictionary<string, object>> rows = Run("HT_EVENTS",
				RunPar("STARTTIME", "01.03.2026 00:00:00"), RunPar("ENDTIME", "02.03.2026 00:00:00"), RunPar("EventStatus", "1, 3"),
				Ev(1001, "2026-03-01T08:00:00Z", 4, 1, ""),
				Ev(1002, "2026-02-28T23:10:00Z", 0x12, 3, "Branch"),
				Ev(1003, "2026-03-01T09:00:00Z", 4, 2, ""),
				Ev(1004, "2026-03-01T23:30:00Z", 4, 1, ""));

			Assert.Equal(new object[] { 1001, 1002 }, Col(rows, "Id"));
			Assert.Equal(new object[] { new DateTime(2026, 3, 1, 9, 0, 0), new DateTime(2026, 3, 1, 0, 10, 0) }, Col(rows, "Timestamp"));
			// In this data severity 4 shows as the warning set and 0x12 as the critical set, each
			// with its own colour string.
			Assert.Equal(new object[] { "SEV_WARNING", "SEV_CRITICAL" }, Col(rows, "Priority"));
			Assert.Equal(new object[] { "P4 / Warning", "P2 / Critical" }, Col(rows, "PriorityString"));
			Assert.Equal(new object[] { "#609FF2", "#FFFD6B" }, Col(rows, "Color"));
			Assert.Equal(new object[] { "Opened", "Closed" }, Col(rows, "EventStatus"));
			// An empty site shows as "Local".
			Assert.Equal(new object[] { "Local", "Branch" }, Col(rows, "Site"));
			Assert.Equal(new object[] { "message 1001", "message 1002" }, Col(rows, "ShortMessage"));
		}

		/// <summary>
		/// Writes the nine format keys 60941 to 60949: 1 for each provided key and an explicit
		/// $dbnull for the rest. The test expects 60941 with 60948 to read "PDF,XLS" and 60943 with
		/// 60949 to read "HTML,CSV".
		/// </summary>
		private static string Formats(int generated, params int[] provided)
		{
			List<string> props = new List<string> { "\"9576\":" + generated };
			for (int format = 60941; format <= 60949; format++)
			{
				props.Add("\"" + format + "\":" + (provided.Contains(format) ? "1" : "{\"$dbnull\":true}"));
			}
			return O(60904, null, "{" + string.Join(",", props) + "}");
		}

		/// <summary>
		/// The start and end times and the 7 are the same for every run; a null lastRun becomes
		/// $dbnull instead of a date.
		/// </summary>
		private static string Generated(int id, int report, int state, string interval, string realized, string lastRun, int schedInterval, int scheduled)
		{
			return O(60902, null, "{\"1\":" + id + ",\"60921\":7,\"60922\":" + report + ",\"60923\":" + state + ",\"60924\":" + D("2026-03-01T00:00:00Z")
				+ ",\"60925\":" + D("2026-03-04T12:00:00Z") + ",\"60926\":\"" + interval + "\",\"60927\":" + D(realized) + ",\"60928\":"
				+ (lastRun == null ? "{\"$dbnull\":true}" : D(lastRun)) + ",\"60929\":" + schedInterval + ",\"60930\":" + scheduled + "}");
		}

		/// <summary>
		/// Each parameter is tied to a generated run by its id and holds one alias and one value,
		/// both as strings.
		/// </summary>
		private static string Param(int generated, string alias, string value)
		{
			return O(60903, null, "{\"9636\":" + generated + ",\"60931\":\"" + alias + "\",\"60932\":\"" + value + "\"}");
		}

		[Fact]
		public void ReportsGeneratedOverviewListsTheRunsOfTheFrameWithNameAttributeFormatsAndStatus()
		{
			// Runs 13 and 14 give no rows; 14 was realized after the frame end. Run 12 comes
			// before 11, so the later realized time comes first in this data.
			List<Dictionary<string, object>> rows = Run("HT_REPORTS_GENERATED_OVERVIEW",
				RunPar("STARTTIME", "01.03.2026 00:00:00"), RunPar("ENDTIME", "01.04.2026 00:00:00"),
				RunPar("scheduledNONscheduled", "2"), RunPar("reportrunstate", "0,-1"), RunPar("searchreportref", "0"),
				O(60901, null, "{\"1\":3,\"60931\":\"Availability\"}"),
				O(60901, null, "{\"1\":4,\"60931\":\"Inventory\"}"),
				Generated(11, 3, 0, "xday", "2026-03-05T10:00:00Z", null, 0, 0),
				Generated(12, 4, 1, "month", "2026-03-10T06:00:00Z", "2026-03-09T06:30:00Z", 2, 1),
				Generated(13, 3, 2, "day", "2026-03-20T06:00:00Z", null, 0, 0),
				Generated(14, 3, 0, "day", "2026-04-02T06:00:00Z", null, 0, 0),
				Param(11, "nodename", "srv1"), Param(11, "reporttitle", "Monthly"), Param(11, "other", "x"),
				Param(12, "reporttitle", "Weekly"), Param(12, "reportdescription", "All nodes"),
				Formats(11, 60941, 60948), Formats(12, 60943, 60949));

			Assert.Equal(new object[] { 4, 3 }, Col(rows, "P_TYPE"));
			Assert.Equal(new object[] { "Inventory", "Availability" }, Col(rows, "P_NAME"));
			// Run 12's title and description are joined with a hyphen. Run 11's node name gets a
			// "Node:" prefix, its title stays out of this column, and the "other" alias is
			// ignored.
			Assert.Equal(new object[] { "Weekly-All nodes", "Node:srv1" }, Col(rows, "P_ATTRIBUTE"));
			Assert.Equal(new object[] { "Weekly", "Monthly" }, Col(rows, "P_TITLE"));
			Assert.Equal(new object[] { "HTML,CSV", "PDF,XLS" }, Col(rows, "P_RENDERFORMAT"));
			// "month" passes through, while "xday" becomes "3 days".
			Assert.Equal(new object[] { "month", "3 days" }, Col(rows, "P_INTERVAL"));
			// The scheduled run gets a multi-line text whose next-run time is the last-run value
			// with no hour shift. That time is formatted through string concatenation in the
			// machine's current culture, so the expectation follows that culture. The completed
			// run gets a fixed phrase.
			Assert.Equal(new object[]
			{
				"Scheduled Report:\nweekly on Monday at 06:30:00\nNext Run:\n" + new DateTime(2026, 3, 9, 6, 30, 0),
				"Report Completed"
			}, Col(rows, "P_STATUS"));
			// Realized at 10:00 UTC and expected as 10:00, so this report's times are not shifted
			// the way the schedule reports' times are.
			Assert.Equal(new DateTime(2026, 3, 5, 10, 0, 0), rows[1]["P_CREATED"]);
		}

		/// <summary>
		/// Three top scans (70, 71, 72), two nodes and three findings; finding 92 points to node
		/// 2999, which no node object has.
		/// </summary>
		private static string[] DiscoveryData()
		{
			// The community list is an array of one-key objects; Config2's list is empty.
			const string Config1 = "{\"62101\":[{\"62101\":\"public\"},{\"62101\":\"private\"}],\"62102\":500,\"62103\":2,\"62104\":1000,\"62105\":3,\"62106\":10,\"62107\":20,\"62108\":5,\"62109\":60000,\"62110\":true,\"62111\":false,\"62112\":true}";
			const string Config2 = "{\"62101\":[],\"62102\":800,\"62103\":1,\"62104\":2000,\"62105\":1,\"62106\":4,\"62107\":8,\"62108\":2,\"62109\":30000,\"62110\":false,\"62111\":true,\"62112\":false}";
			// The first range has a start and an end, the second only a single address, and the
			// scan report prints them differently.
			const string Ranges = "[{\"39010\":1,\"39011\":\"10.0.0.1\",\"39012\":\"10.0.0.254\"},{\"39010\":3,\"39013\":\"192.168.1.5\"}]";
			// Step 1 runs 20 minutes and half a second; step 2 runs an hour, ten minutes and 15.25
			// seconds. Both feed the duration strings asserted below.
			string actions = "[" + Step(1, 12, "2026-03-01T01:00:00Z", "2026-03-01T01:20:00.500Z", 100, 1) + "," + Step(2, 13, "2026-03-01T01:20:00Z", "2026-03-01T02:30:15.250Z", 40, 0) + "]";
			return new string[]
			{
				O(28736, "SharedBufferServerTopScan", "{\"1\":70,\"16\":\"Nightly\",\"17\":\"Nightly scan\",\"1312\":\"Nightly scan\",\"39001\":\"\",\"39002\":\"admin\",\"39003\":\"Finished\",\"39004\":" + D("2026-03-01T01:00:00Z")
					+ ",\"39005\":" + D("2026-03-01T02:30:15.250Z") + ",\"39007\":1,\"39008\":" + Ranges + ",\"39009\":" + actions + ",\"62002\":1,\"62001\":[" + Config1 + "]}"),
				O(28736, "SharedBufferServerTopScan", "{\"1\":71,\"16\":\"Profile\",\"1312\":\"\",\"39001\":\"Branch\",\"39002\":\"ops\",\"39003\":\"Idle\",\"39004\":" + D("2026-03-02T00:00:00Z")
					+ ",\"39005\":" + D("2026-03-02T00:00:01Z") + ",\"39007\":3,\"39008\":[],\"39009\":[" + Step(3, 12, "2026-03-02T00:00:00Z", "2026-03-02T00:00:01Z", 1, 0) + "],\"62002\":1,\"62001\":[" + Config2 + "]}"),
				O(28736, "SharedBufferServerTopScan", "{\"1\":72,\"16\":\"Extrinsic\",\"1312\":\"\",\"39001\":\"\",\"39002\":\"\",\"39003\":\"\",\"39004\":" + D("2026-03-02T00:00:00Z")
					+ ",\"39005\":" + D("2026-03-02T00:00:01Z") + ",\"39007\":2,\"39008\":[],\"39009\":[],\"62002\":2,\"62001\":[" + Config2 + "]}"),
				O(8192, null, "{\"1\":2001,\"16\":\"srv7\",\"39024\":\"\"}"),
				O(8192, null, "{\"1\":2002,\"16\":\"srv8\",\"39024\":\"srv8 (instance)\"}"),
				Finding(90, 70, 2001, 1500.0, "New node found"),
				Finding(91, 71, 2002, 90061001.0, "Address changed"),
				Finding(92, 70, 2999, 10.0, "Node gone")
			};
		}

		private static string Step(int id, int action, string start, string stop, int attempts, int errors)
		{
			// The first value is derived as errors × 2, so a step with 1 error reports 2 timeouts
			// in the scan overview.
			return "{\"1\":" + id + ",\"39015\":" + errors * 2 + ",\"39016\":" + action + ",\"39004\":" + D(start) + ",\"39005\":" + D(stop) + ",\"39017\":" + attempts + ",\"39018\":" + errors + "}";
		}

		private static string Finding(int id, int scan, int node, double durationMs, string description)
		{
			// InvariantCulture keeps a dot as the decimal mark in the JSON on any machine; the
			// status id is id − 89 (90 gives 1), and the address ends in the id.
			return O(39101, null, "{\"1\":" + id + ",\"39019\":" + scan + ",\"39004\":" + D("2026-03-01T01:05:00Z") + ",\"39020\":"
				+ durationMs.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + ",\"39021\":" + (id - 89) + ",\"39022\":\"10.0.0." + id
				+ "\",\"39023\":" + node + ",\"39016\":12,\"1312\":\"" + description + "\"}");
		}

		[Fact]
		public void DiscoveryConfigurationOverviewListsTheDefaultConfigurations()
		{
			List<Dictionary<string, object>> rows = Run("HT_DISCOVERY_CONFIGURATION_OVERVIEW", DiscoveryData());

			// Each community ends with a newline and the text always ends in a space, so two
			// communities give "public\nprivate\n " and none gives " ". Only two rows come back
			// although all three scans carry a configuration; scan 72, whose value is 2 where the
			// others have 1, gives none.
			Assert.Equal(new object[] { "public\nprivate\n ", " " }, Col(rows, "Communities"));
			Assert.Equal(new object[] { 500, 800 }, Col(rows, "SNMPTimeout"));
			Assert.Equal(new object[] { 10, 4 }, Col(rows, "MaximumNumberOfParallellRequests"));
			Assert.Equal(new object[] { 20, 8 }, Col(rows, "MaximumLinesPerRequest"));
			Assert.Equal(new object[] { 5, 2 }, Col(rows, "NumberOfSequentialPollingAddresses"));
			Assert.Equal(new object[] { 60000, 30000 }, Col(rows, "MaximumRequestDuration"));
			Assert.Equal(new object[] { true, false }, Col(rows, "DetectSNMPV2"));
			Assert.Equal(new object[] { false, true }, Col(rows, "DetectSNMPV3"));
			Assert.Equal(new object[] { true, false }, Col(rows, "DetectWMI"));
		}

		[Fact]
		public void DiscoveryScanOverviewGivesARowPerScanStepAndOneForAProfile()
		{
			List<Dictionary<string, object>> rows = Run("HT_DISCOVERYSCAN_OVERVIEW", DiscoveryData());

			// Scan 70 has two steps and gives two rows. Scan 71 gets one row with DBNull.Value in
			// every step column, even though it has a step. Scan 72 gives none.
			Assert.Equal(new object[] { 70, 70, 71 }, Col(rows, "Id"));
			// An empty description becomes "No Description", and an empty site becomes "Local".
			Assert.Equal(new object[] { "Nightly scan", "Nightly scan", "No Description" }, Col(rows, "Description"));
			Assert.Equal(new object[] { "Local", "Local", "Branch" }, Col(rows, "Site"));
			// The numbers 1 and 3 read as "Scan" and "Profile".
			Assert.Equal(new object[] { "Scan", "Scan", "Profile" }, Col(rows, "Type"));
			Assert.Equal("10.0.0.1 - 10.0.0.254\n192.168.1.5\n", rows[0]["Range"]);
			Assert.Equal(new DateTime(2026, 3, 1, 2, 0, 0), rows[0]["Starttime"]);
			// 01:00:00 to 02:30:15.250 is 5,400,000 + 15,250 = 5,415,250 milliseconds, returned as
			// a double.
			Assert.Equal(5415250.0, rows[0]["Duration"]);
			// Hours, minutes, seconds and milliseconds are joined by colons, each part
			// zero-padded.
			Assert.Equal("01:30:15:250", rows[0]["DurationString"]);
			Assert.Equal(new object[] { 1, 2, DBNull.Value }, Col(rows, "TopScanActionId"));
			Assert.Equal(new object[] { 12, 13, DBNull.Value }, Col(rows, "TopScanActionActionId"));
			Assert.Equal(new object[] { 100, 40, DBNull.Value }, Col(rows, "TopScanActionRequests"));
			Assert.Equal(new object[] { 1, 0, DBNull.Value }, Col(rows, "TopScanActionErrors"));
			// These come from Step's errors × 2.
			Assert.Equal(new object[] { 2, 0, DBNull.Value }, Col(rows, "TopScanActionTimeouts"));
			Assert.Equal(new object[] { "00:20:00:500", "01:10:15:250", DBNull.Value }, Col(rows, "TopScanActionDurationString"));
		}

		[Fact]
		public void DiscoveryScanMonitorOverviewListsTheFindingsWithTheirNodeAndScan()
		{
			List<Dictionary<string, object>> rows = Run("HT_DISCOVERYSCAN_MONITOR_OVERVIEW", DiscoveryData());

			// Finding 92 is dropped because node 2999 does not exist.
			Assert.Equal(new object[] { 90, 91 }, Col(rows, "Id"));
			Assert.Equal(new object[] { 70, 71 }, Col(rows, "TopScanId"));
			Assert.Equal(new object[] { "Nightly scan", "No Description" }, Col(rows, "TopScan"));
			// srv7 has an empty second text and falls back to its name; srv8's non-empty one is
			// used.
			Assert.Equal(new object[] { "srv7", "srv8 (instance)" }, Col(rows, "NodeName"));
			Assert.Equal(new object[] { 2001, 2002 }, Col(rows, "NodeId"));
			// 1500 ms gives "00:00:01:500". 90,061,001 ms is 25 h 1 min 1.001 s, yet the hours
			// show as "01", so whole days drop out of the string.
			Assert.Equal(new object[] { "00:00:01:500", "01:01:01:001" }, Col(rows, "DurationString"));
			Assert.Equal(new object[] { 1, 2 }, Col(rows, "StatusId"));
			Assert.Equal(new object[] { "10.0.0.90", "10.0.0.91" }, Col(rows, "Address"));
			Assert.Equal(new object[] { "New node found", "Address changed" }, Col(rows, "Description"));
			// The fixed 01:05 UTC start shows as 02:05.
			Assert.Equal(new DateTime(2026, 3, 1, 2, 5, 0), rows[0]["Starttime"]);
		}
	}
}
