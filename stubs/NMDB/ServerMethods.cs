// Stand-in for NMDB.ServerMethods (change-history query of the monitoring server) and NMDB.AttrVectorViewer (the
// read-only view of the rows it returns).
//
// A change-history entry is a stored object of type 1828 with:
//   1     entry id (int)                      1549  time of the change (DateTime, UTC)
//   1830  id of the changed object (int)      1832  kind of the changed object (int, an SB_CHANGE_HIST_OBJ_TYPE)
//   1834  ids of the objects that contain the changed object, e.g. its groups (vector of int; may be absent)
//   1829  state (int, a ChangeHistFilter.HistStatus)        1628  source (int, a Common.Source)
//   81 object name, 1840 description, 1841 action, 10344 user name, 8530 user-entered time (strings)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RT.WMDL;

namespace NMDB
{
	public static class ServerMethods
	{
		internal const int ChangeHistType = 1828;
		internal const int PropTime = 1549;
		internal const int PropObjectId = 1830;
		internal const int PropObjectKind = 1832;
		internal const int PropContainers = 1834;
		internal const int PropStatus = 1829;
		internal const int PropSource = 1628;

		/// <summary>
		/// The change-history entries of the object <paramref name="id"/> of kind <paramref name="kind"/>: the entries
		/// about the object itself, and the entries about objects of another kind that it contains (its id is in their
		/// 1834). The filter keeps the entries with a time in [From, To) and, where its value is above 0, that source,
		/// state and kind of changed object. Ordered by time, then entry id. The user is accepted and not used: the
		/// stand-in keeps no per-user rights on the change history.
		/// </summary>
		public static AttrVectorViewer GetHistoryList(int id, SB_CHANGE_HIST_OBJ_TYPE kind, ChangeHistFilter filter, User user)
		{
			int kindValue = Convert.ToInt32(kind);
			List<AttrObject> rows = new List<AttrObject>();
			foreach (StoredObject so in Store.Objects.Where(o => o.Type == ChangeHistType))
			{
				AttrObject entry = so.Props;
				if (!BelongsTo(entry, id, kindValue) || !Passes(entry, filter))
				{
					continue;
				}
				rows.Add(entry.Copy());
			}
			List<AttrObject> sorted = rows
				.OrderBy(r => r.Get(PropTime), Comparer<object>.Create(Values.Compare))
				.ThenBy(r => r.Get(1), Comparer<object>.Create(Values.Compare))
				.ToList();
			return new AttrVectorViewer(sorted);
		}

		private static bool BelongsTo(AttrObject entry, int id, int kind)
		{
			if (Values.Equals(entry.Get(PropObjectId), id) && Values.Equals(entry.Get(PropObjectKind), kind))
			{
				return true;
			}
			return !Values.Equals(entry.Get(PropObjectKind), kind)
				&& entry.Get(PropContainers) is AttrVector containers && containers.Contains(id);
		}

		private static bool Passes(AttrObject entry, ChangeHistFilter filter)
		{
			if (filter == null)
			{
				return true;
			}
			if (!(entry.Get(PropTime) is DateTime time) || time < filter.From || time >= filter.To)
			{
				return false;
			}
			if (filter.Source > 0 && !Values.Equals(entry.Get(PropSource), filter.Source))
			{
				return false;
			}
			if (filter.Status > 0 && !Values.Equals(entry.Get(PropStatus), filter.Status))
			{
				return false;
			}
			if (filter.ObjType > 0 && !Values.Equals(entry.Get(PropObjectKind), filter.ObjType))
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>A read-only view of rows returned by a server method.</summary>
	public class AttrVectorViewer : IEnumerable<AttrVectorViewer.AttrVectorViewerItem>
	{
		private readonly List<AttrVectorViewerItem> items;

		internal AttrVectorViewer(IEnumerable<AttrObject> rows)
		{
			items = rows.Select(r => new AttrVectorViewerItem(r)).ToList();
		}

		public IEnumerator<AttrVectorViewerItem> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>One row of the view.</summary>
		public class AttrVectorViewerItem
		{
			private readonly AttrObject row;

			internal AttrVectorViewerItem(AttrObject row)
			{
				this.row = row;
			}

			/// <summary>The value of a property as stored, or null.</summary>
			public object GetProperty(int prop)
			{
				return row.Get(prop);
			}
		}
	}
}
