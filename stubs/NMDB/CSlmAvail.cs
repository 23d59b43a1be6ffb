// Stand-in for NMDB.CSlmAvail, the monitoring server's availability and SLA calculator. It computes from the store:
// the availability-state records of the objects (which object, which state, from, to), the membership of groups,
// nodes, business views, polls and managed objects, and the SLA rules, threshold types and samples.
//
// Levels: 0 everything, 1 group (type 8224), 2 node or business view (type 8192), 3 poll (type 8320), 5 managed
// object (the id a poll names in 1569). Membership: a group holds its subgroups (groups whose 1589 is the group or
// whose 36908 lists it) and the nodes whose 36910 lists it or one of those subgroups; a node holds its polls (1536,
// else 37113, is the node) and, as a business view, the nodes [1593] of its 8577 and the managed objects [1593] of its
// 8576; a poll holds its managed object; a managed object the polls that name it.
//
// A state record (type 30097) gives 1593 the object id, 1594 its level, 1394 the state, 1633 from and 1634 to (UTC;
// no 1634: still going). States: 0 down, 1 normal, 2 maintenance, 3 alert (available), any other (4) not managed.
// Where records of one object overlap, maintenance wins, then not managed, down, alert, normal; time that no record
// covers is normal. IgnoreMaintenance drops the maintenance records, so that what the other records say holds.
// An object without records of its own takes its state from its members: down if a measured member (state 0, 1 or 3)
// is down, else alert if one is in alert, else normal; with no measured member maintenance if one is in maintenance,
// else not managed; an object with neither records nor members is normal. The share available is the time normal or
// in alert over the time down, normal or in alert, within the window; with none of that time -0.25 when some of the
// window is maintenance, else -0.5 (not managed); -1 for an object outside the last calculation or an empty window.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NMDB
{
	public class CSlmAvail
	{
		/// <summary>Object type of an availability-state record.</summary>
		internal const int AvailStateType = 30097;
		/// <summary>Object type of an SLA rule: 30101 rule id, 1312 description, 36910 the SLA groups it applies to.</summary>
		internal const int SlmRuleType = 30094;
		/// <summary>Object type of a threshold type of a rule: 30101 rule id, 30131 possible state, 16 name.</summary>
		internal const int SlmTypeType = 30095;
		/// <summary>Object type of an SLA sample: 30101, 30131, 1594 object kind, 1593 object id, 30102 block duration, 1573 time, 30140 value, 30141 text, 30142 threshold exceeded.</summary>
		internal const int SlmDataType = 30096;

		private const int GroupType = 8224;
		private const int NodeType = 8192;
		private const int PollType = 8320;
		private const int UserType = 9472;

		private const int PropId = 1;
		private const int PropObjectRef = 1593;
		private const int PropObjectLevel = 1594;
		private const int PropState = 1394;
		private const int PropFrom = 1633;
		private const int PropTo = 1634;
		private const int PropParentGroup = 1589;
		private const int PropGroupAncestors = 36908;
		private const int PropNodeGroups = 36910;
		private const int PropPollNode = 1536;
		private const int PropPollHost = 37113;
		private const int PropPollMo = 1569;
		private const int PropDynamicMembers = 8577;
		private const int PropStaticMembers = 8576;
		private const int PropUserGroups = 1376;
		private const int PropRuleId = 30101;
		private const int PropBlockDuration = 30102;
		private const int PropPossibleState = 30131;
		private const int PropTime = 1573;
		private const int PropSlmValue = 30140;

		private const int Down = 0;
		private const int Normal = 1;
		private const int Maintenance = 2;
		private const int Alert = 3;
		private const int NotManaged = 4;

		private bool ignoreMaintenance;
		private int userIdRestriction;
		private int slmGroup;
		private int blockDuration;
		private string lastError = "";

		private DateTime calcStart;
		private DateTime calcEnd;
		private int calcLevel = -1;
		private Model model;
		private readonly Dictionary<int, SortedSet<int>> calcIds = new Dictionary<int, SortedSet<int>>();
		private readonly Dictionary<long, List<Segment>> timelines = new Dictionary<long, List<Segment>>();

		private DateTime slmStart;
		private DateTime slmEnd;

		private CSlmAvail()
		{
		}

		public static CSlmAvail connect(string server, int port)
		{
			return new CSlmAvail();
		}

		public bool IgnoreMaintenance
		{
			set { ignoreMaintenance = value; }
		}

		public int UserIdRestriction
		{
			set { userIdRestriction = value; }
		}

		public int SLMGroup
		{
			set { slmGroup = value; }
		}

		public int BlockDuration
		{
			set { blockDuration = value; }
		}

		/// <summary>Calculates the object and everything below it over [startUtc, endUtc); replaces the last calculation.</summary>
		public void CalcAvail(DateTime startUtc, DateTime endUtc, int level, int id)
		{
			lastError = "";
			calcStart = DateTime.SpecifyKind(startUtc, DateTimeKind.Utc);
			calcEnd = DateTime.SpecifyKind(endUtc, DateTimeKind.Utc);
			calcLevel = level;
			model = new Model(Store.Objects, userIdRestriction);
			calcIds.Clear();
			timelines.Clear();
			foreach (int l in new int[] { 1, 2, 3, 5 })
			{
				calcIds[l] = new SortedSet<int>();
			}
			if (level == 0)
			{
				foreach (int g in model.Groups.Keys)
				{
					Collect(1, g);
				}
				foreach (int n in model.Nodes.Keys)
				{
					Collect(2, n);
				}
			}
			else if (IsKnown(level, id))
			{
				Collect(level, id);
			}
			else
			{
				lastError = "object " + id + " of level " + level + " not found";
			}
		}

		/// <summary>The ids of the given level that the last calculation covered, ascending.</summary>
		public AttrVector GetIds(int level)
		{
			AttrVector ids = new AttrVector();
			SortedSet<int> set;
			if (calcIds.TryGetValue(level, out set))
			{
				foreach (int id in set)
				{
					ids.push_back(id);
				}
			}
			return ids;
		}

		/// <summary>The share of the window the object was available (0..1), or -0.25, -0.5, -1 (see the top).</summary>
		public double GetPercentage(int level, int id)
		{
			List<Segment> line = Timeline(level, id);
			if (line == null || calcEnd <= calcStart)
			{
				return -1;
			}
			double measured = 0;
			double available = 0;
			double maintenance = 0;
			double notManaged = 0;
			foreach (Segment s in line)
			{
				double seconds = (s.To - s.From).TotalSeconds;
				switch (s.State)
				{
					case Normal:
					case Alert:
						available += seconds;
						measured += seconds;
						break;
					case Down:
						measured += seconds;
						break;
					case Maintenance:
						maintenance += seconds;
						break;
					default:
						notManaged += seconds;
						break;
				}
			}
			if (measured > 0)
			{
				return available / measured;
			}
			if (maintenance > 0)
			{
				return -0.25;
			}
			return notManaged > 0 ? -0.5 : -1;
		}

		/// <summary>The state intervals of the object within the window: [1394] state, [1633] from, [1634] to (UTC).</summary>
		public AttrVector GetAvailStates(int level, int id)
		{
			AttrVector states = new AttrVector();
			List<Segment> line = Timeline(level, id);
			if (line != null)
			{
				foreach (Segment s in line)
				{
					AttrObject o = new AttrObject();
					o[PropState] = s.State;
					o[PropFrom] = s.From;
					o[PropTo] = s.To;
					states.push_back(o);
				}
			}
			return states;
		}

		public int GetAvailStateCount(int level, int id)
		{
			List<Segment> line = Timeline(level, id);
			return line == null ? 0 : line.Count;
		}

		/// <summary>The object's state at count evenly spaced times, the first at the window's start.</summary>
		public AttrVector GetAllSeriesStates(int level, int id, int count)
		{
			AttrVector states = new AttrVector();
			List<Segment> line = Timeline(level, id);
			if (line == null || line.Count == 0)
			{
				return states;
			}
			long span = (calcEnd - calcStart).Ticks;
			for (int i = 0; i < count; i++)
			{
				DateTime t = calcStart.AddTicks((long)(span * ((double)i / count)));
				Segment at = line.FirstOrDefault(s => s.From <= t && t < s.To) ?? line[line.Count - 1];
				states.push_back(at.State);
			}
			return states;
		}

		public string GetLastErrMsg()
		{
			return lastError;
		}

		/// <summary>Sets the window and the object (1 SLA group, 2 business view) of the SLA samples read next.</summary>
		public void CalcSLM(DateTime startUtc, DateTime endUtc, int objectType, int id)
		{
			lastError = "";
			slmStart = startUtc;
			slmEnd = endUtc;
			Model m = new Model(Store.Objects, userIdRestriction);
			bool known = objectType == 1 ? m.Groups.ContainsKey(id) : m.Nodes.ContainsKey(id);
			if (!known)
			{
				lastError = "SLA object " + id + " of kind " + objectType + " not found";
			}
		}

		/// <summary>The SLA rules of the SLM group (every rule when it is 0), by rule id.</summary>
		public AttrVector GetRules()
		{
			return Select(SlmRuleType, o => slmGroup == 0 || ListHolds(o.Get(PropNodeGroups), slmGroup), PropRuleId);
		}

		/// <summary>The threshold types of a rule, by possible state.</summary>
		public AttrVector GetTypes(int ruleId)
		{
			return Select(SlmTypeType, o => Values.Equals(o.Get(PropRuleId), ruleId), PropPossibleState);
		}

		/// <summary>The SLA samples of rule, state and object for the block duration, within the CalcSLM window, by time.</summary>
		public AttrVector GetSLMData(int ruleId, int state, int objectType, int id, AttrGetFilter filter)
		{
			AttrVector rows = Select(SlmDataType, o =>
				Values.Equals(o.Get(PropRuleId), ruleId) && Values.Equals(o.Get(PropPossibleState), state)
				&& Values.Equals(o.Get(PropObjectLevel), objectType) && Values.Equals(o.Get(PropObjectRef), id)
				&& Values.Equals(o.Get(PropBlockDuration) ?? 0, blockDuration)
				&& o.Get(PropTime) is DateTime ts && ts >= slmStart && ts < slmEnd, PropTime);
			foreach (AttrObject row in rows)
			{
				object value = row.Get(PropSlmValue);
				if (value != null && !(value is double))
				{
					row.Set(PropSlmValue, Convert.ToDouble(value));
				}
			}
			return rows;
		}

		private static AttrVector Select(int type, Func<AttrObject, bool> keep, int sortProp)
		{
			List<object> rows = Store.Objects.Where(o => o.Type == type && keep(o.Props)).Select(o => (object)o.Props.Copy()).ToList();
			AttrVector result = new AttrVector();
			AttrVector.StableSort(rows, (a, b) => Values.Compare(((AttrObject)a).Get(sortProp), ((AttrObject)b).Get(sortProp))).ForEach(result.push_back);
			return result;
		}

		private static bool ListHolds(object list, int id)
		{
			return Values.Flatten(list).Any(v => Values.Equals(v, id));
		}

		private bool IsKnown(int level, int id)
		{
			switch (level)
			{
				case 1:
					return model.Groups.ContainsKey(id) && model.GroupAllowed(id);
				case 2:
					return model.Nodes.ContainsKey(id) && model.NodeAllowed(id);
				case 3:
					return model.Polls.ContainsKey(id) && model.NodeAllowed(model.PollNode(id));
				case 5:
					return model.Mos.Contains(id);
				default:
					return false;
			}
		}

		/// <summary>Adds the object and everything below it to the ids of the calculation.</summary>
		private void Collect(int level, int id)
		{
			if (!IsKnown(level, id) || !calcIds[level].Add(id))
			{
				return;
			}
			switch (level)
			{
				case 1:
					foreach (int g in model.SubGroups(id))
					{
						Collect(1, g);
					}
					foreach (int n in model.GroupNodes(id))
					{
						Collect(2, n);
					}
					break;
				case 2:
					foreach (int n in model.MemberList(id, PropDynamicMembers))
					{
						Collect(2, n);
					}
					foreach (int mo in model.MemberList(id, PropStaticMembers))
					{
						Collect(5, mo);
					}
					foreach (int p in model.NodePolls(id))
					{
						Collect(3, p);
					}
					break;
				case 3:
					int? pollMo = model.PollMo(id);
					if (pollMo.HasValue)
					{
						calcIds[5].Add(pollMo.Value);
					}
					break;
				case 5:
					foreach (int p in model.MoPolls(id))
					{
						if (IsKnown(3, p))
						{
							calcIds[3].Add(p);
						}
					}
					break;
			}
		}

		/// <summary>The object's state intervals over the window, or null when the last calculation does not cover it.</summary>
		private List<Segment> Timeline(int level, int id)
		{
			if (model == null)
			{
				lastError = "no calculation";
				return null;
			}
			bool covered = level == 0 ? calcLevel == 0 : calcIds.ContainsKey(level) && calcIds[level].Contains(id);
			if (!covered)
			{
				lastError = "object " + id + " of level " + level + " is not part of the last calculation";
				return null;
			}
			return Line(level, level == 0 ? 0 : id, new HashSet<long>());
		}

		private List<Segment> Line(int level, int id, HashSet<long> path)
		{
			long key = ((long)level << 32) | (uint)id;
			List<Segment> line;
			if (timelines.TryGetValue(key, out line))
			{
				return line;
			}
			if (calcEnd <= calcStart)
			{
				return new List<Segment>();
			}
			List<AttrObject> records = level == 0 ? new List<AttrObject>() : model.Records(level, id);
			if (records.Count > 0)
			{
				line = FromRecords(records);
			}
			else
			{
				List<KeyValuePair<int, int>> members = Members(level, id);
				path.Add(key);
				List<List<Segment>> lines = members
					.Where(m => !path.Contains(((long)m.Key << 32) | (uint)m.Value))
					.Select(m => Line(m.Key, m.Value, path)).ToList();
				path.Remove(key);
				line = lines.Count > 0 ? Combine(lines) : new List<Segment> { new Segment(calcStart, calcEnd, Normal) };
			}
			timelines[key] = line;
			return line;
		}

		/// <summary>The objects whose states make up the state of an object without records of its own.</summary>
		private List<KeyValuePair<int, int>> Members(int level, int id)
		{
			List<KeyValuePair<int, int>> members = new List<KeyValuePair<int, int>>();
			switch (level)
			{
				case 0:
					members.AddRange(calcIds[2].Select(n => new KeyValuePair<int, int>(2, n)));
					break;
				case 1:
					HashSet<int> nodes = new HashSet<int>();
					foreach (int g in model.GroupTree(id))
					{
						nodes.UnionWith(model.GroupNodes(g).Where(model.NodeAllowed));
					}
					members.AddRange(nodes.OrderBy(n => n).Select(n => new KeyValuePair<int, int>(2, n)));
					break;
				case 2:
					members.AddRange(model.MemberList(id, PropDynamicMembers).Where(n => model.Nodes.ContainsKey(n)).Select(n => new KeyValuePair<int, int>(2, n)));
					members.AddRange(model.MemberList(id, PropStaticMembers).Select(m => new KeyValuePair<int, int>(5, m)));
					members.AddRange(model.NodePolls(id).Select(p => new KeyValuePair<int, int>(3, p)));
					break;
				case 5:
					members.AddRange(model.MoPolls(id).Select(p => new KeyValuePair<int, int>(3, p)));
					break;
			}
			return members;
		}

		private static int Rank(int state)
		{
			switch (state)
			{
				case Maintenance:
					return 5;
				case Down:
					return 3;
				case Alert:
					return 2;
				case Normal:
					return 1;
				default:
					return 4;
			}
		}

		/// <summary>The state intervals that an object's own records give within the window.</summary>
		private List<Segment> FromRecords(List<AttrObject> records)
		{
			List<Segment> clipped = new List<Segment>();
			foreach (AttrObject r in records)
			{
				int state = Convert.ToInt32(r.Get(PropState));
				if (ignoreMaintenance && state == Maintenance)
				{
					continue;
				}
				DateTime from = r.Get(PropFrom) is DateTime f ? f : DateTime.MinValue;
				DateTime to = r.Get(PropTo) is DateTime t ? t : DateTime.MaxValue;
				from = from < calcStart ? calcStart : from;
				to = to > calcEnd ? calcEnd : to;
				if (from < to)
				{
					clipped.Add(new Segment(from, to, state));
				}
			}
			return Sweep(clipped.Select(s => new List<Segment> { s }).ToList(), states =>
			{
				int best = Normal;
				foreach (int s in states)
				{
					if (Rank(s) > Rank(best))
					{
						best = s;
					}
				}
				return best;
			});
		}

		/// <summary>The state of a composite from the state intervals of its members.</summary>
		private List<Segment> Combine(List<List<Segment>> lines)
		{
			return Sweep(lines, states =>
			{
				List<int> measured = states.Where(s => s == Down || s == Normal || s == Alert).ToList();
				if (measured.Contains(Down))
				{
					return Down;
				}
				if (measured.Contains(Alert))
				{
					return Alert;
				}
				if (measured.Count > 0)
				{
					return Normal;
				}
				if (states.Contains(Maintenance))
				{
					return Maintenance;
				}
				return states.Count > 0 ? NotManaged : Normal;
			});
		}

		/// <summary>Cuts the window at every boundary, decides each piece from the states covering it, joins equal neighbours.</summary>
		private List<Segment> Sweep(List<List<Segment>> lines, Func<List<int>, int> decide)
		{
			SortedSet<DateTime> cuts = new SortedSet<DateTime> { calcStart, calcEnd };
			foreach (List<Segment> l in lines)
			{
				foreach (Segment s in l)
				{
					cuts.Add(s.From);
					cuts.Add(s.To);
				}
			}
			List<DateTime> points = cuts.ToList();
			List<Segment> result = new List<Segment>();
			for (int i = 0; i + 1 < points.Count; i++)
			{
				DateTime from = points[i];
				DateTime to = points[i + 1];
				List<int> states = new List<int>();
				foreach (List<Segment> l in lines)
				{
					foreach (Segment s in l)
					{
						if (s.From <= from && to <= s.To)
						{
							states.Add(s.State);
						}
					}
				}
				int state = decide(states);
				if (result.Count > 0 && result[result.Count - 1].State == state)
				{
					result[result.Count - 1].To = to;
				}
				else
				{
					result.Add(new Segment(from, to, state));
				}
			}
			return result;
		}

		private class Segment
		{
			internal DateTime From;
			internal DateTime To;
			internal readonly int State;

			internal Segment(DateTime from, DateTime to, int state)
			{
				From = DateTime.SpecifyKind(from, DateTimeKind.Utc);
				To = DateTime.SpecifyKind(to, DateTimeKind.Utc);
				State = state;
			}
		}

		/// <summary>The objects of the store that a calculation reads, indexed.</summary>
		private class Model
		{
			internal readonly Dictionary<int, AttrObject> Groups = new Dictionary<int, AttrObject>();
			internal readonly Dictionary<int, AttrObject> Nodes = new Dictionary<int, AttrObject>();
			internal readonly Dictionary<int, AttrObject> Polls = new Dictionary<int, AttrObject>();
			internal readonly HashSet<int> Mos = new HashSet<int>();
			private readonly Dictionary<long, List<AttrObject>> records = new Dictionary<long, List<AttrObject>>();
			private readonly HashSet<int> allowedGroups;

			internal Model(List<StoredObject> objects, int userId)
			{
				foreach (StoredObject o in objects)
				{
					object id = o.Props.Get(PropId);
					if (o.Type == AvailStateType)
					{
						object obj = o.Props.Get(PropObjectRef);
						object level = o.Props.Get(PropObjectLevel);
						if (obj != null && level != null)
						{
							long key = ((long)Convert.ToInt32(level) << 32) | (uint)Convert.ToInt32(obj);
							if (!records.ContainsKey(key))
							{
								records[key] = new List<AttrObject>();
							}
							records[key].Add(o.Props);
						}
						continue;
					}
					if (id == null)
					{
						continue;
					}
					int i = Convert.ToInt32(id);
					if (o.Type == GroupType)
					{
						Groups[i] = o.Props;
					}
					else if (o.Type == NodeType)
					{
						Nodes[i] = o.Props;
					}
					else if (o.Type == PollType)
					{
						Polls[i] = o.Props;
					}
				}
				foreach (int p in Polls.Keys)
				{
					int? mo = PollMo(p);
					if (mo.HasValue)
					{
						Mos.Add(mo.Value);
					}
				}
				foreach (int n in Nodes.Keys)
				{
					Mos.UnionWith(MemberList(n, PropStaticMembers));
				}
				if (userId > 0)
				{
					StoredObject user = objects.FirstOrDefault(o => o.Type == UserType && Values.Equals(o.Props.Get(PropId), userId));
					if (user != null)
					{
						allowedGroups = new HashSet<int>();
						foreach (object g in Values.Flatten(user.Props.Get(PropUserGroups)))
						{
							allowedGroups.UnionWith(GroupTree(Convert.ToInt32(g)));
						}
					}
				}
			}

			internal List<AttrObject> Records(int level, int id)
			{
				List<AttrObject> list;
				return records.TryGetValue(((long)level << 32) | (uint)id, out list) ? list : new List<AttrObject>();
			}

			internal bool GroupAllowed(int id)
			{
				return allowedGroups == null || allowedGroups.Contains(id);
			}

			internal bool NodeAllowed(int id)
			{
				if (allowedGroups == null)
				{
					return true;
				}
				AttrObject node;
				return Nodes.TryGetValue(id, out node) && Values.Flatten(node.Get(PropNodeGroups)).Any(g => g != null && allowedGroups.Contains(Convert.ToInt32(g)));
			}

			/// <summary>The direct and deeper subgroups of a group.</summary>
			internal IEnumerable<int> SubGroups(int id)
			{
				return Groups.Where(g => g.Key != id && (Values.Equals(g.Value.Get(PropParentGroup), id) || ListHolds(g.Value.Get(PropGroupAncestors), id)))
					.Select(g => g.Key).OrderBy(g => g).ToList();
			}

			/// <summary>The group and all groups below it.</summary>
			internal HashSet<int> GroupTree(int id)
			{
				HashSet<int> tree = new HashSet<int>();
				Stack<int> open = new Stack<int>();
				open.Push(id);
				while (open.Count > 0)
				{
					int g = open.Pop();
					if (tree.Add(g))
					{
						foreach (int sub in SubGroups(g))
						{
							open.Push(sub);
						}
					}
				}
				return tree;
			}

			internal IEnumerable<int> GroupNodes(int id)
			{
				return Nodes.Where(n => ListHolds(n.Value.Get(PropNodeGroups), id)).Select(n => n.Key).OrderBy(n => n).ToList();
			}

			internal IEnumerable<int> MemberList(int nodeId, int prop)
			{
				List<int> ids = new List<int>();
				AttrObject node;
				if (Nodes.TryGetValue(nodeId, out node))
				{
					foreach (object member in Values.Flatten(node.Get(prop)))
					{
						object id = member is AttrObject o ? o.Get(PropObjectRef) : member;
						if (id != null)
						{
							ids.Add(Convert.ToInt32(id));
						}
					}
				}
				return ids;
			}

			internal int PollNode(int pollId)
			{
				AttrObject poll;
				if (!Polls.TryGetValue(pollId, out poll))
				{
					return 0;
				}
				object node = poll.Get(PropPollNode) ?? poll.Get(PropPollHost);
				return node == null ? 0 : Convert.ToInt32(node);
			}

			internal int? PollMo(int pollId)
			{
				AttrObject poll;
				object mo = Polls.TryGetValue(pollId, out poll) ? poll.Get(PropPollMo) : null;
				return mo == null ? (int?)null : Convert.ToInt32(mo);
			}

			internal IEnumerable<int> NodePolls(int nodeId)
			{
				return Polls.Keys.Where(p => PollNode(p) == nodeId).OrderBy(p => p).ToList();
			}

			internal IEnumerable<int> MoPolls(int moId)
			{
				return Polls.Keys.Where(p => PollMo(p) == moId).OrderBy(p => p).ToList();
			}
		}
	}
}
