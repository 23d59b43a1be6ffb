/*
 * Runs the data extension's report types end to end through ReportRunner, on small JSON data files
 * built by the helpers below. O builds one stored object, Data wraps objects into the file, and P,
 * Frame, Group, Node, Mo, Module, Change, Definition and Poll build the kinds of objects a report
 * reads. Each test assembles a data set, runs one report type through Report or ReportRunner.Run,
 * and compares whole columns with Col. ReportRunner points an environment variable at each file
 * and clears a static map, which is why the assembly turns test parallelization off.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace CALVENEX.RS.Extensions.Tests
{
	/// <summary>
	/// Report runs (run parameters, time zone, time frame) and the node, inventory, group and caption report types.
	/// Data is written with ' for " (see J).
	/// </summary>
	public class RunReportsTests
	{
		private const int Run = 101;

		/// <summary>
		/// Swaps every single quote for a double quote, so no value in the data can hold an
		/// apostrophe.
		/// </summary>
		private static string J(string s)
		{
			return s.Replace('\'', '"');
		}

		/// <summary>
		/// Same shape as ReportRunner.Obj, but J is applied to the whole result, props and buffer
		/// included. For example, O(64, "'261':300") gives {"type":64,"props":{"261":300}}, and a
		/// null buffer leaves out the buffers array.
		/// </summary>
		private static string O(int type, string props, string buffer = null)
		{
			return J("{'type':" + type + (buffer == null ? "" : ",'buffers':['" + buffer + "']") + ",'props':{" + props + "}}");
		}

		/// <summary>
		/// Not passed through J, so its parts must already be converted, as O output is. A part may
		/// itself hold several comma-joined objects (Frame, Net), since the join uses commas too.
		/// </summary>
		private static string Data(params string[] objects)
		{
			return "{\"objects\":[" + string.Join(",", objects) + "]}";
		}

		/// <summary>A run parameter of run 101.</summary>
		private static string P(string name, string value)
		{
			// The value is always written as a JSON string, so numeric parameters such as "7"
			// reach the reader as text.
			return O(9490, "'9636':" + Run + ",'16':'" + name + "','1312':'" + value + "'");
		}

		/// <summary>Run 101 in Berlin time, March 2026 (UTC 28.02. 23:00 to 31.03. 22:00).</summary>
		private static string Frame()
		{
			// The timezoneid parameter names the zone object by its id 7. STARTTIME and ENDTIME
			// are local Berlin times written as day.month.year hour:minute.
			return O(9824, "'1':7,'16':'Europe/Berlin','10613':60") + "," + P("timezoneid", "7") + ","
				+ P("STARTTIME", "01.03.2026 0:0") + "," + P("ENDTIME", "01.04.2026 0:0");
		}

		/// <summary>
		/// The parents list and extra are spliced in raw: parents is a comma list such as "-10,10",
		/// and extra must begin with a comma. The name fills several keys, and the description is
		/// name + " group", which HT_GROUPLIST returns.
		/// </summary>
		private static string Group(int id, string name, string parents, string path, string extra = "")
		{
			return O(8224, "'1':" + id + ",'16':'" + name + "','17':'" + name + " group','1330':'" + name + "','36908':[" + parents
				+ "],'36909':'" + path + "','NM.ID':" + id + ",'NM.Object.Name':'" + name + "','NM.Group.Path':'" + path + "'" + extra,
				"SharedBufferServerGroup");
		}

		/// <summary>A node; refs are its GROUP_REF entries as "group:parent" pairs.</summary>
		private static string Node(int id, string name, string title, int classId, string className, string refs, string extra = "")
		{
			// Each space-separated ref becomes one entry object and adds its group id to the list
			// written both as a string and as an array. For example, "10:-10 11:-9" gives two
			// entries and the ids "10,11". An empty refs string gives a node in no group.
			List<string> entries = new List<string>();
			List<string> ids = new List<string>();
			foreach (string r in refs.Split(' ', StringSplitOptions.RemoveEmptyEntries))
			{
				// Splitting only on ':' lets the parent part be a comma list, as in "12:-10,10".
				string[] gp = r.Split(':');
				entries.Add("{'60007':" + gp[0] + ",'36908':[" + gp[1] + "]}");
				ids.Add(gp[0]);
			}
			// The title key is left empty when the title equals the name. The addresses come from
			// the id, so 1001 gives poll address 10.0.0.1.
			return O(8192, "'1':" + id + ",'16':'" + name + "','1329':'" + (title == name ? "" : title) + "','1330':'" + name
				+ "','60002':'" + title + "','37025':'" + name + " descr','36869':'" + className + "','1537':" + classId
				+ ",'36914':'10.0.0." + (id - 1000) + "','36916':'10.1.0." + (id - 1000) + "','60005':'mac" + id + "','60006':'"
				+ string.Join(",", ids) + "','60007':[" + string.Join(",", entries) + "],'36910':[" + string.Join(",", ids)
				+ "],'37026':'noc','37028':'room " + id + "'" + extra, "SharedBufferServerNode");
		}

		/// <summary>Groups 10 Core (department), 11 Berlin (location), 12 Backbone (under Core), 13 Interfaces (MO);
		/// nodes 1001 router1 (Core, Berlin), 1002 switch1 (Berlin), 1003 server1 (Backbone).</summary>
		private static string Net()
		{
			// Backbone lists both -10 and Core (10) as parents and carries the extra key pointing
			// at 10. That is how server1 is reached through Core in the department and
			// group-filter tests.
			return Group(10, "Core", "-10", "/Department") + "," + Group(11, "Berlin", "-9", "/Location") + ","
				+ Group(12, "Backbone", "-10,10", "/Department/Core", ",'37204':[10]") + "," + Group(13, "Interfaces", "-6", "/MO") + ","
				+ Node(1001, "router1", "Router One", 1, "Cisco", "10:-10 11:-9") + ","
				+ Node(1002, "switch1", "switch1", 1, "Cisco", "11:-9") + ","
				+ Node(1003, "server1", "Server One", 4, "Linux", "12:-10,10");
		}

		private static List<Dictionary<string, object>> Report(string json, string type, params string[] more)
		{
			List<string> parameters = new List<string> { "@REPORTTYPE=" + type };
			if (more.Length == 0)
			{
				parameters.Add("@reportrunref=" + Run);
			}
			parameters.AddRange(more);
			return ReportRunner.Run(json, parameters.ToArray());
		}

		private static List<object> Col(List<Dictionary<string, object>> rows, string column)
		{
			// The values of one column in row order. Row dictionaries ignore case, so the column
			// name's case does not matter, but a missing column throws.
			return rows.ConvertAll(r => r[column]);
		}

		/// <summary>A caption time as Date2String writes it (the code formats with the current culture).</summary>
		private static string Caption(DateTime t)
		{
			// In a custom pattern ':' is the culture's time separator while '.' is literal, so the
			// expected text follows the current culture the same way the report does.
			return t.ToString("dd.MM.yyyy HH:mm:ss");
		}

		[Fact]
		public void MoGroupListListsTheGroupsUnderTheMoRootsWithoutARun()
		{
			// Called without a run. Only group 13, whose parent is -6 and path /MO, is listed, and
			// its name comes back as path plus name.
			List<Dictionary<string, object>> rows = ReportRunner.Run(Data(Net()), "@REPORTTYPE=HT_MOGROUPLIST");

			Assert.Equal(new object[] { 13 }, Col(rows, "Id"));
			Assert.Equal(new object[] { "/MO/Interfaces" }, Col(rows, "Name"));
		}

		[Fact]
		public void PropertyListPutsTheFixedEntriesFirstThenTheArchivedPropertiesByName()
		{
			// Property 302 carries 1 instead of 4 in the same key and is left out. The two fixed
			// entries come first under their own names, so 1597 appears once as "Response Time",
			// not as "Ping"; the rest follow by name.
			string json = Data(O(64, "'261':301,'16':'Step time','262':4"), O(64, "'261':300,'16':'CPU load','262':4"),
				O(64, "'261':1597,'16':'Ping','262':4"), O(64, "'261':302,'16':'Hidden','262':1"));

			List<Dictionary<string, object>> rows = ReportRunner.Run(json, "@REPORTTYPE=HT_PROPERTYLIST");

			Assert.Equal(new object[] { 4711, 1597, 300, 301 }, Col(rows, "Id"));
			Assert.Equal(new object[] { "Availability", "Response Time", "CPU load", "Step time" }, Col(rows, "Name"));
		}

		[Fact]
		public void AllNodesGivesARowPerGroupOfTheNodesInTheLocation()
		{
			// router1 is in both Core and Berlin and gets one row per group, with only that
			// group's category filled. server1, in Backbone only, is outside location 11 and drops
			// out.
			List<Dictionary<string, object>> rows = Report(Data(Net(), Frame(), P("locationref", "11")), "HT_ALLNODES");

			Assert.Equal(new object[] { 1001, 1001, 1002 }, Col(rows, "P_ID"));
			Assert.Equal(new object[] { "/Department/Core", "not assigned", "not assigned" }, Col(rows, "P_DEPARTMENT"));
			Assert.Equal(new object[] { "not assigned", "/Location/Berlin", "/Location/Berlin" }, Col(rows, "P_LOCATION"));
			Assert.Equal(new object[] { "10,11", "10,11", "11" }, Col(rows, "P_GROUPS"));

			// Unfiltered, a node in no group is listed once, with no category.
			rows = Report(Data(Net(), Node(1004, "spare1", "spare1", 1, "Cisco", ""), Frame()), "HT_ALLNODES");
			// Without locationref, server1 is listed too, and the groupless spare1 comes last.
			Assert.Equal(new object[] { 1001, 1001, 1002, 1003, 1004 }, Col(rows, "P_ID"));
			Assert.Equal("not assigned", rows[4]["P_DEPARTMENT"]);
		}

		[Fact]
		public void NodeDetailsTakesTheNodeOfIdListBeforeNodeIdAndFilesItsGroupsByCategory()
		{
			// Extra parameters are passed, so @reportrunref must be given explicitly. The IDLIST
			// run parameter (1001) wins over @nodeid (1002).
			List<Dictionary<string, object>> rows = Report(Data(Net(), Frame(), P("IDLIST", "1001")), "HT_NODEDETAILS",
				"@reportrunref=" + Run, "@nodeid=1002");

			Dictionary<string, object> row = Assert.Single(rows);
			Assert.Equal(1001, row["P_ID"]);
			Assert.Equal("Router One", row["P_TITLE"]);
			Assert.Equal("10.0.0.1", row["P_POLLADDRESS"]);
			// Each category value ends with "\n" after the group path, and a category with no
			// group, such as cost center, is DBNull.
			Assert.Equal("/Department/Core\n", row["P_DEPARTMENT"]);
			Assert.Equal("/Location/Berlin\n", row["P_LOCATION"]);
			Assert.Equal(DBNull.Value, row["P_COSTCENTER"]);
		}

		[Fact]
		public void NeighboursListsTheNodesLinkedToTheNode()
		{
			// Each link object joins two nodes. 1001 is found in either position, and the
			// 1002–1003 link, which does not touch 1001, is not listed.
			string links = O(37130, "'37131':1001,'37132':1003") + "," + O(37130, "'37131':1002,'37132':1001") + ","
				+ O(37130, "'37131':1002,'37132':1003");

			List<Dictionary<string, object>> rows = Report(Data(Net(), Frame(), links), "HT_NEIGHBOURS",
				"@reportrunref=" + Run, "@nodeid=1001");

			// Rows come out as 1002 then 1003, not in the order of the links in the data.
			Assert.Equal(new object[] { 1002, 1003 }, Col(rows, "P_ID"));
			Assert.Equal(new object[] { "/Location/Berlin\n", DBNull.Value }, Col(rows, "P_LOCATION"));
			Assert.Equal(new object[] { DBNull.Value, "/Department/Core/Backbone\n" }, Col(rows, "P_DEPARTMENT"));
		}

		private static string Mo(int id, int node, int type, string props)
		{
			// An MO object of node node whose property list is spliced in raw, so props must
			// already use single quotes.
			return O(0, "'NM.ID':" + id + ",'NM.Name':'mo" + id + "','NM.Description':'d" + id + "','NM.MO.Title':'t" + id
				+ "','1734':'auto" + id + "','SI.Speed':'1G','SI.Connector':'RJ45','SI.Duplex':'full','SI.Vlan':'10','NM.Object.Type':"
				+ type + ",'NM.Node.ID':" + node + ",'Ext.Node.title':'n" + node + "','Ext.OG.Names':'Interfaces','MO.Properties':[" + props
				+ "]", "SharedBufferServerSubtype");
		}

		private static string MoProp(int id, string label, double raw, int type)
		{
			// InvariantCulture with "0.0###" keeps a '.' decimal point in the JSON whatever the
			// culture. For example, 2097152 is written as 2097152.0 and 15.2 as 15.2.
			return "{'NM.ID':" + id + ",'MSG.Property.Label':'" + label + "','NM.Property.Value':'v" + id + "','NM.Raw.Value':"
				+ raw.ToString("0.0###", System.Globalization.CultureInfo.InvariantCulture) + ",'XML.MO.ObjectType.Label':'Memory','NM.Obj.Type':" + type + "}";
		}

		[Fact]
		public void ManagedObjectInstancesGiveARowPerPropertyWithTheSizeRangeOfTheNodesMos()
		{
			// The three range objects are bounds, label and a type value. 2097152 exceeds the
			// first range's upper bound and is expected to get "over 1 GB", while "any RAM", which
			// also covers it, is not taken.
			string mos = Mo(5001, 1001, 11, MoProp(1, "Size", 2097152, 11) + "," + MoProp(2, "Vendor", 0, 11)) + ","
				+ Mo(5002, 1001, 17, MoProp(3, "Version", 15.2, 17)) + "," + Mo(5003, 1002, 11, MoProp(4, "Size", 512, 11)) + ","
				+ O(9789, "'10536':0.0,'10537':1048576.0,'10538':'up to 1 GB','10539':15") + ","
				+ O(9789, "'10536':0.0,'10537':1.0e12,'10538':'any RAM','10539':11") + ","
				+ O(9789, "'10536':1048576.0,'10537':1.0e12,'10538':'over 1 GB','10539':15");
			string json = Data(Net(), Frame(), mos);

			List<Dictionary<string, object>> rows = Report(json, "HT_MANAGEDOBJECTINSTANCES",
				"@reportrunref=" + Run, "@nodeid=1001", "@SoftwareInstalled=false");

			// Only 5001's two properties appear: 5002 (type 17) is absent with
			// @SoftwareInstalled=false, and 5003 belongs to 1002. Vendor, with raw value 0, gets
			// no display value.
			Assert.Equal(new object[] { 5001, 5001 }, Col(rows, "P_ID"));
			Assert.Equal(new object[] { 1, 2 }, Col(rows, "P_PROPERTYID"));
			Assert.Equal(new object[] { 2097152.0, 0.0 }, Col(rows, "P_PROPERTYRAWVALUE"));
			Assert.Equal(new object[] { "over 1 GB", DBNull.Value }, Col(rows, "P_PROPERTYDISPLAYVALUE"));
			Assert.Equal("auto5001", rows[0]["P_AUTONAME"]);
			Assert.Equal("1G", rows[0]["P_SPEED"]);

			// An IDLIST of several nodes: the MOs of each.
			rows = Report(Data(Net(), Frame(), mos, P("IDLIST", "1001,1002")), "HT_MANAGEDOBJECTINSTANCES",
				"@reportrunref=" + Run, "@SoftwareInstalled=false");
			// Without @nodeid, the IDLIST run parameter selects the nodes, and each node's MOs
			// follow in turn.
			Assert.Equal(new object[] { 5001, 5001, 5003 }, Col(rows, "P_ID"));
		}

		private static string Module(int id, int node, int active, string name, string serial)
		{
			// A module of node node with an active value. Its first list entry carries the serial;
			// the other two carry the values read back as object type ("WS-X") and another text.
			return O(0, "'1':" + id + ",'1536':" + node + ",'8564':" + active + ",'60201':[5],'37120':'n" + node + "','1330':'" + name
				+ "','36969':'auto-" + name + "','12343':[{'261':5,'60301':'" + serial + "'},{'261':6,'60301':'WS-X'},{'261':8,'60301':'12.2'}]",
				"SharedBufferServerSubtype");
		}

		[Fact]
		public void NodesWithMoPropertiesListsTheModulesWithASerialOfTheNodesInTheGroup()
		{
			// Extra node keys: a $date value and a list of three texts. The test reads back "Hall
			// 2", and "Gold" from "ciscomaint-Gold".
			string detail = ",'60101':{'$date':'2026-03-15T10:00:00Z'},'12343':[{'60302':[-9],'60301':'Hall 2'},"
				+ "{'60302':[-1],'60301':'Cisco'},{'60302':[-1],'60301':'ciscomaint-Gold'}]";
			string json = Data(Group(10, "Core", "-10", "/Department"), Group(12, "Backbone", "-10,10", "/Department/Core", ",'37204':[10]"),
				Group(11, "Berlin", "-9", "/Location", ",'37204':[3]"), Node(1001, "router1", "Router One", 1, "Cisco", "10:-10", detail), Node(1003, "server1", "Server One", 5, "Linux", "12:-10,10", detail),
				Node(1002, "switch1", "switch1", 1, "Cisco", "11:-9"), Frame(), P("IDLIST", "10"),
				Module(5101, 1001, 2, "Slot 2", "SN2"), Module(5102, 1003, 0, "Slot 1", "SN1"), Module(5103, 1001, 1, "Slot 3", "SN3"),
				Module(5104, 1001, 2, "Slot 4", ""), Module(5105, 1002, 2, "Slot 5", "SN5"));

			// IDLIST 10 selects Core and, through Backbone, server1, but not switch1, so 5105 is
			// absent. 5103 (active 1) and 5104 (empty serial) drop out, while active values 2 and
			// 0 are both kept.
			List<Dictionary<string, object>> rows = Report(json, "HT_NODESWITHMOPROPERTIES");

			Assert.Equal(new object[] { "Slot 2", "Slot 1" }, Col(rows, "P_MONAME"));
			Assert.Equal(new object[] { 1001, 1003 }, Col(rows, "P_NODE"));
			Assert.Equal(new object[] { "SN2", "SN1" }, Col(rows, "P_MOSERIALNUMBER"));
			Assert.Equal("Hall 2", rows[0]["P_SYSLOCATION"]);
			Assert.Equal("Gold", rows[0]["P_SLA"]);
			Assert.Equal("WS-X", rows[0]["P_MOOBJECTTYPE"]);
			// The $date at 10:00Z comes back as 10:00, not shifted to Berlin time.
			Assert.Equal(new DateTime(2026, 3, 15, 10, 0, 0), rows[0]["P_LASTACTIVE"]);
		}

		[Fact]
		public void NodeInventoryListsTheNodesByGroupOrByClass()
		{
			// Class 1 has a two-level path and class 4 a one-level path. phone1 has class 3, for
			// which no class object exists, and appears in neither layout.
			string classes = O(0, "'1':1,'16':'Cisco','36909':'Base/Network'", "SharedBufferServerClass") + ","
				+ O(0, "'1':4,'16':'Linux','36909':'Base'", "SharedBufferServerClass");
			string hidden = Node(1004, "phone1", "phone1", 3, "Phone", "11:-9");
			string json = Data(Net(), classes, hidden, Frame(), P("IDLIST_CLASS", "N/A"), P("IDLIST_GROUP", ""), P("LAYOUT", "2,0,1"));

			List<Dictionary<string, object>> byGroup = Report(json, "NI_LIST");

			// In group layout a node has one row per group and rows are ordered by node title.
			// P_GROUP holds the group name and P_GROUP_TITLE its full path.
			Assert.Equal(new object[] { "router1", "router1", "server1", "switch1" }, Col(byGroup, "P_NODE_TITLE"));
			Assert.Equal(new object[] { "Core", "Berlin", "Backbone", "Berlin" }, Col(byGroup, "P_GROUP"));
			Assert.Equal(new object[] { "/Department/Core", "/Location/Berlin", "/Department/Core/Backbone", "/Location/Berlin" },
				Col(byGroup, "P_GROUP_TITLE"));

			// Replace works only because "2,0,1" occurs nowhere in the data except the LAYOUT
			// value.
			List<Dictionary<string, object>> byClass = Report(json.Replace("2,0,1", "1,1,1"), "NI_LIST");

			Assert.Equal(new object[] { "router1", "server1", "switch1" }, Col(byClass, "P_NODE_TITLE"));
			Assert.Equal(new object[] { "Network", "Linux", "Network" }, Col(byClass, "P_GROUP_TITLE"));
			Assert.Equal(new object[] { 1, 1, 1 }, Col(byClass, "P_LISTTYPE"));
		}

		[Fact]
		public void GroupListGivesNameAndDescriptionOfTheListedGroups()
		{
			List<Dictionary<string, object>> rows = Report(Data(Net(), Frame(), P("IDLIST", "11,10")), "HT_GROUPLIST");

			// Rows come out as Core then Berlin, not in the IDLIST order 11,10.
			Assert.Equal(new object[] { "Core", "Berlin" }, Col(rows, "P_NAME"));
			Assert.Equal(new object[] { "Core group", "Berlin group" }, Col(rows, "P_DESCR"));

			// An empty IDLIST means all groups, as "All" does.
			Dictionary<string, object> all = Assert.Single(Report(Data(Net(), Frame(), P("IDLIST", "")), "HT_GROUPLIST"));
			Assert.Equal(new object[] { "All", "All" }, new[] { all["P_NAME"], all["P_DESCR"] });
		}

		[Fact]
		public void InventoryCaptionNamesTheGroupsAndTheFiltersOfTheRun()
		{
			string json = Data(Net(), Frame(), P("IDLIST", "11,10"), P("obj_type", "1"), P("Status", "2"), P("Source", "3"), P("ot", "2"));

			Dictionary<string, object> row = Assert.Single(Report(json, "HT_INVENTORYCAPTION"));

			// Unlike HT_GROUPLIST, the object caption keeps the IDLIST order, and the other three
			// filters turn their codes into words.
			Assert.Equal("Berlin,Core", row["P_OBJECT"]);
			Assert.Equal("Confirmed", row["P_STATUS"]);
			Assert.Equal("Import", row["P_SOURCE"]);
			Assert.Equal("Node", row["P_OBJECTTYPE"]);
		}

		private static string Change(int id, string utc, int obj, int kind, string extra = "")
		{
			// Every change gets the same values in the 1829 and 1628 keys, which the history
			// report shows as "New" and "Discovery". The description is "c" + id and the object
			// name "o" + obj.
			return O(1828, "'1':" + id + ",'1549':{'$date':'" + utc + "'},'1830':" + obj + ",'1832':" + kind + ",'1829':1,'1628':2,'81':'o"
				+ obj + "','1840':'c" + id + "','1841':'modify','10344':'admin','8530':'u" + id + "'" + extra);
		}

		[Fact]
		public void InventoryHistoryListGivesTheChangesOfTheNodeInTheLocalFrameOfTheRunsZone()
		{
			// The user's zone (New York) is overridden by timezoneid 7 (Berlin): March in Berlin is [28.02. 23:00, 31.03. 22:00) UTC.
			string userZone = O(9824, "'1':8,'16':'America/New_York','10613':-300") + ","
				+ O(9605, "'9499':0,'9574':'sys_gmtminoffset','9575':'-300'") + "," + O(9489, "'1':" + Run + ",'9484':42") + ","
				+ O(9472, "'1':42,'16':'admin'");
			// Change 1 (22:59:59Z) is just before the Berlin start and change 6 (22:30Z on the
			// 31st) just after the end, so both drop out, while 2 and 5 lie just inside. Change 3
			// is MO 5001, counted through its extra key naming node 1001, and change 4 belongs to
			// another node.
			string json = Data(Net(), Frame(), userZone, P("obj_type", "2"), P("IDLIST", "1001"), P("Status", "0"), P("Source", "0"),
				P("ot", "0"),
				Change(1, "2026-02-28T22:59:59Z", 1001, 2), Change(2, "2026-02-28T23:30:00Z", 1001, 2),
				Change(3, "2026-03-10T08:00:00Z", 5001, 3, ",'1834':[1001]"), Change(4, "2026-03-20T08:00:00Z", 1002, 2),
				Change(5, "2026-03-31T21:30:00Z", 1001, 2), Change(6, "2026-03-31T22:30:00Z", 1001, 2));

			List<Dictionary<string, object>> rows = Report(json, "HT_INVENTORYHISTORYLIST");

			Assert.Equal(new object[] { "c2", "c3", "c5" }, Col(rows, "P_DESCRIPTION"));
			// P_DATE keeps the UTC clock time; in Berlin this change falls at 00:30 on 1 March.
			Assert.Equal(new DateTime(2026, 2, 28, 23, 30, 0), rows[0]["P_DATE"]);
			Assert.Equal(new object[] { "New", "New", "New" }, Col(rows, "P_STATUS"));
			Assert.Equal(new object[] { "Discovery", "Discovery", "Discovery" }, Col(rows, "P_SOURCE"));
			Assert.Equal(new object[] { "o1001", "o5001", "o1001" }, Col(rows, "P_OBJECT"));
		}

		[Theory]
		[InlineData("HT_REPORTSTAT", "1001", 1, "Router One", "Performance Single Report")]
		[InlineData("HT_BUSSTAT", "1002", 1, "switch1", "Business Process Monitoring Report")]
		[InlineData("NF_REPORTSTAT", "1001,1002", 2, "Multi nodes", "Netflow Single Report")]
		[InlineData("HT_REPORTSTATGROUP", "1001", 1, "N/A", "Performance Group Report")]
		[InlineData("HT_AVAILSTAT", "10", 1, "Core", "Availability Group Report")]
		[InlineData("HT_SLMAVAILSTAT", "", 1, "All Groups", "Availability Group Report")]
		[InlineData("NI_STAT", "1001", 1, "All nodes", "Node Basic Inventory Report")]
		public void CaptionRowsNameTheObjectsTheFrameAndTheTitle(string type, string idList, int count, string name, string title)
		{
			// NF_REPORTSTAT with two ids gives one row per node, both named "Multi nodes".
			// HT_REPORTSTATGROUP shows "N/A" for a node id list, and an empty IDLIST for
			// HT_SLMAVAILSTAT gives "All Groups".
			List<Dictionary<string, object>> rows = Report(Data(Net(), Frame(), P("IDLIST", idList)), type);

			Assert.Equal(count, rows.Count);
			bool frameless = type == "NI_STAT";
			foreach (Dictionary<string, object> row in rows)
			{
				Assert.Equal(name, row["P_NAME"]);
				// The captions show the local values of STARTTIME and ENDTIME, not the UTC frame.
				Assert.Equal(frameless ? "n/a" : Caption(new DateTime(2026, 3, 1)), row["P_STARTTIME"]);
				Assert.Equal(frameless ? "n/a" : Caption(new DateTime(2026, 4, 1)), row["P_ENDTIME"]);
				Assert.Equal(title, row["P_REPORTTITLE"]);
			}
		}

		private static string Definition(int report, string guid, string start, string idList)
		{
			// A report definition carrying a $guid and three default parameters. The end default
			// is the same for every definition, and the two keys differ in case.
			return O(9488, "'1':" + report + ",'9999':{'$guid':'" + guid + "'}") + ","
				+ O(9689, "'9573':" + report + ",'9574':'STARTTIMEDEFAULT','9575':'" + start + "'") + ","
				+ O(9689, "'9573':" + report + ",'9574':'endtimedefault','9575':'31.03.2026 12:30'") + ","
				+ O(9689, "'9573':" + report + ",'9574':'IDLIST','9575':'" + idList + "'");
		}

		[Fact]
		public void ReportStatInUuidModeReadsTheDefaultsOfTheReportWithThatUuid()
		{
			// The two uuids differ only in their first block, and only report 50 has a timezoneid
			// default.
			string json = Data(Net(), O(9824, "'1':7,'16':'Europe/Berlin'"),
				Definition(50, "6f1c2b7e-3d4a-4c5b-9e8f-0a1b2c3d4e5f", "02.03.2026 8:0", "1001"),
				Definition(51, "00000000-3d4a-4c5b-9e8f-0a1b2c3d4e5f", "05.03.2026 8:0", "1002"),
				O(9689, "'9573':50,'9574':'timezoneid','9575':'7'"));

			// With @reportrunref=0 there is no run, so the report is found by @uuid and its
			// defaults are used. Report 50 gives Router One (1001) and 02.03.2026 08:00, and its
			// lower-case end key is read as well.
			List<Dictionary<string, object>> rows = ReportRunner.Run(json, "@REPORTTYPE=HT_REPORTSTAT", "@reportrunref=0",
				"@uuid=6f1c2b7e-3d4a-4c5b-9e8f-0a1b2c3d4e5f");

			Dictionary<string, object> row = Assert.Single(rows);
			Assert.Equal("Router One", row["P_NAME"]);
			Assert.Equal(Caption(new DateTime(2026, 3, 2, 8, 0, 0)), row["P_STARTTIME"]);
			Assert.Equal(Caption(new DateTime(2026, 3, 31, 12, 30, 0)), row["P_ENDTIME"]);
		}

		[Fact]
		public void PropertyCaptionGivesThePeriodAndGroupNamesForEachSection()
		{
			string json = Data(Net(), Frame(), P("nodegroupid", "11,10"), P("mogroupid", "13"), P("IDLIST2", "1001"));

			List<Dictionary<string, object>> rows = Report(json, "HT_PROPERTYCAPTION");

			// Sections come back as strings. The period uses minutes without seconds, and group
			// names keep the order of nodegroupid.
			Assert.Equal(new object[] { "0", "2" }, Col(rows, "P_SECTION"));
			Assert.Equal("01.03.2026 00:00 - 01.04.2026 00:00", rows[1]["P_PERIOD"]);
			Assert.Equal("Berlin,Core", rows[1]["P_NODEGROUP"]);
			Assert.Equal("Interfaces", rows[1]["P_MOGROUP"]);
		}

		private static string Poll(int id, int use, int active, bool response, string title)
		{
			// A poll of node 1001. use, active and the response flag decide which report sections
			// it joins.
			return O(0, "'1':" + id + ",'37120':'Router One','1330':'" + title + "','262':" + use + ",'8564':" + active + ",'1597':"
				+ (response ? "true" : "false") + ",'1536':1001", "SharedBufferServerPoll");
		}

		[Fact]
		public void AllSingleListsThePerformanceSequenceAndResponseEntriesOfTheNodes()
		{
			// Poll 7004 (active 1) does not appear, and of the two steps of 7002 only "Step 1"
			// does. CPU gets a summary row and a single row, and Ping gets two rows flagged as
			// response, though REPORTCONTENT lists only RESP_SUM for response.
			string json = Data(Net(), Frame(), P("IDLIST", "1001"), P("REPORTCONTENT", "PERF_SUM,PERF_SING,SEQ,RESP_SUM"),
				Poll(7001, 5, 2, false, "CPU"), Poll(7002, 6, 2, false, "Web check"), Poll(7003, 1, 2, true, "Ping"),
				Poll(7004, 5, 1, false, "Off"), O(12536, "'1':8001,'1621':7002,'261':300,'1330':'Step 1'"),
				O(12536, "'1':8002,'1621':7002,'261':1573,'1330':'Stamp'"), O(64, "'261':300,'16':'Step time','262':4"),
				O(64, "'261':1573,'16':'Time','262':4"));

			List<Dictionary<string, object>> rows = Report(json, "HT_ALLSINGLE");

			Assert.Equal(new object[] { "Summary (U/C)", "CPU", "Step 1", "Summary", "Ping" }, Col(rows, "P_TITLE"));
			Assert.Equal(new object[] { 7001, 7001, 7002, 7003, 7003 }, Col(rows, "P_ID"));
			// Only the single performance row appends "(U/C)" to the node title.
			Assert.Equal(new object[] { "Router One", "Router One(U/C)", "Router One", "Router One", "Router One" }, Col(rows, "P_NODE_TITLE"));
			Assert.Equal(new object[] { 0, 0, 1, 0, 0 }, Col(rows, "P_SEQUENCE"));
			Assert.Equal(new object[] { 0, 0, 0, 1, 1 }, Col(rows, "P_RESPONSE"));
			Assert.All(rows, r => Assert.Equal(true, r["P_HIDE"]));
		}

		[Theory]
		[InlineData("HT_LOGO_PAGE_HEADER", Run, "LOGO_PAGE_HEADER-6", new byte[] { 6, 1 })]
		[InlineData("HT_LOGO_FRONT_PAGE", Run, "LOGO_FRONT_PAGE-6", new byte[] { 6, 2 })]
		[InlineData("HT_LOGO_PAGE_FOOTER", 0, "LOGO_PAGE_FOOTER-5", new byte[] { 5, 3 })]
		public void LogosGiveTheImageOfTheRunsLayoutProfileOrOfTheDefault(string type, int run, string name, byte[] bytes)
		{
			// Both profiles hold all three images. Profile 5 has 1 in the 10375 key and profile 6
			// has 0, and the run names profile 6 as its layout profile.
			List<string> objects = new List<string> { Frame(), P("reportlayoutprofileref", "6"), O(9686, "'1':5,'10375':1"), O(9686, "'1':6,'10375':0") };
			string[] keys = { "LOGO_PAGE_HEADER", "LOGO_FRONT_PAGE", "LOGO_PAGE_FOOTER" };
			for (int profile = 5; profile <= 6; profile++)
			{
				for (int k = 0; k < keys.Length; k++)
				{
					// Each image is two bytes, profile and key index + 1, so the expected bytes
					// show which profile's image came back. With run 0 there is no run, and the
					// image comes from profile 5.
					string data = Convert.ToBase64String(new byte[] { (byte)profile, (byte)(k + 1) });
					objects.Add(O(9687, "'10362':" + profile + ",'10062':'" + keys[k] + "','16':'" + keys[k] + "-" + profile + "','10256':{'$bytes':'" + data + "'}"));
				}
			}

			// Rendered twice in one process, as the host does: the second read gives the image again.
			List<Dictionary<string, object>> rows = ReportRunner.Run(Data(objects.ToArray()),
				new Dictionary<string, object> { { "@REPORTTYPE", type }, { "@reportrunref", run.ToString() } }, 2);

			Dictionary<string, object> row = Assert.Single(rows);
			Assert.Equal(name, row["P_NAME"]);
			Assert.Equal(bytes, row["P_DATA"]);
		}

		/// <summary>The frame a schedule stands for, from today (UTC): the last day, week (Monday to Sunday), month or quarter.</summary>
		private static DateTime[] ScheduleFrame(string schedule, DateTime today)
		{
			// Both bounds are UTC midnights, and the returned end is one second before the next
			// frame begins.
			DateTime start;
			DateTime end;
			switch (schedule)
			{
				case "LD":
					start = today.AddDays(-1);
					end = today;
					break;
				case "LW":
					// Steps back to this week's Monday: Sunday (0) gives 6 days and Monday (1)
					// gives 0. On Wednesday 2026-03-11, (3 + 6) % 7 = 2, so end is 03-09 and start
					// 03-02.
					end = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
					start = end.AddDays(-7);
					break;
				case "LM":
					end = new DateTime(today.Year, today.Month, 1);
					start = end.AddMonths(-1);
					break;
				default:
					// The first month of the current quarter: for May, (5 - 1) / 3 * 3 + 1 = 4, so
					// end is 1 April and start 1 January. LQ and any other value take this branch.
					end = new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1);
					start = end.AddMonths(-3);
					break;
			}
			return new DateTime[] { start, end.AddSeconds(-1) };
		}

		[Theory]
		[InlineData("LD")]
		[InlineData("LW")]
		[InlineData("LM")]
		[InlineData("LQ")]
		public void ScheduledRunsReportTheLastFrameInTheUsersLocalTime(string schedule)
		{
			// No timezoneid: the user's zone is taken, here the default setting (user data 0) of 60 minutes, Berlin.
			string json = Data(O(9824, "'1':7,'16':'Europe/Berlin','10613':60"), O(9605, "'9499':0,'9574':'sys_gmtminoffset','9575':'60'"),
				P("EXECTIME", "1"), P("SCHEDULETIME", schedule), P("STARTTIME", "01.03.2026 0:0"));

			// Computed just before the run from the UTC date, the same frame the report is
			// expected to use.
			DateTime[] frame = ScheduleFrame(schedule, DateTime.UtcNow.Date);
			// P("STARTTIME") is present but plays no part in the expected frame, which comes only
			// from SCHEDULETIME.
			List<Dictionary<string, object>> rows = Report(json, "HT_REPORTSTATGROUP");

			TimeZoneInfo berlin = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
			Dictionary<string, object> row = Assert.Single(rows);
			// The expected captions are the UTC midnights shown in Berlin time, such as 01:00 in
			// winter, not local midnights.
			Assert.Equal(Caption(TimeZoneInfo.ConvertTimeFromUtc(frame[0], berlin)), row["P_STARTTIME"]);
			Assert.Equal(Caption(TimeZoneInfo.ConvertTimeFromUtc(frame[1], berlin)), row["P_ENDTIME"]);
		}
	}
}
