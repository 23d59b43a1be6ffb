// Stand-in for the monitoring client's get filter: object type, the properties asked for, sort list, joins,
// aggregation and Top. The stand-in returns whole objects, so the property list only records what is asked for.
using System;
using System.Collections.Generic;

namespace NMDB
{
	public enum SORT
	{
		ASC = 1,
		AS = 1,
		ASCENDING = 1,
		SORT_UP = 1,
		eSortAscending = 1,
		DESC = 2,
		DS = 2,
		nmsort_desc = 2
	}

	public enum AGGR
	{
		SUM = 1,
		/// <summary>Summed like SUM: the code treats it as the group's total (see Query.Aggregate).</summary>
		MX = 2
	}

	public static class NATIVE
	{
		public enum SORT
		{
			ENABLED = 1,
			NATIVE_SORT_ASCENT = 1
		}
	}

	/// <summary>A property index; ints and the AttrProp ids convert to it.</summary>
	public struct PropIndex_t
	{
		private readonly int value;

		private PropIndex_t(int value)
		{
			this.value = value;
		}

		public static explicit operator PropIndex_t(int value)
		{
			return new PropIndex_t(value);
		}

		public static implicit operator int(PropIndex_t index)
		{
			return index.value;
		}
	}

	public class AttrGetFilter
	{
		internal const int GroupKey = 10;

		internal readonly List<object> PropList = new List<object>();
		internal readonly List<KeyValuePair<int, bool>> SortList = new List<KeyValuePair<int, bool>>();
		internal readonly List<Join> Joins = new List<Join>();
		internal readonly Dictionary<int, int> Aggregation = new Dictionary<int, int>();

		public AttrGetFilter()
		{
		}

		public AttrGetFilter(int objectType)
		{
			ObjectType = objectType;
		}

		public AttrGetFilter(int objectType, ValueType[] props)
		{
			ObjectType = objectType;
			Props(props);
		}

		public int ObjectType { get; set; }

		/// <summary>How many objects a get returns at most; 0 for all.</summary>
		public int Top { get; set; }

		/// <summary>The aggregation of a property: (AGGR)10 makes it a group key, AGGR.SUM and AGGR.MX aggregate it.</summary>
		public AGGR this[int prop]
		{
			get { return (AGGR)Aggregation[prop]; }
			set { Aggregation[prop] = (int)value; }
		}

		public AttrGetFilter Props(params object[] props)
		{
			foreach (object p in Values.Flatten(props))
			{
				PropList.Add(p is string ? p : (object)Convert.ToInt32(p is PropIndex_t pi ? (int)pi : p));
			}
			return this;
		}

		public void add_to_sortlist(int prop)
		{
			add_to_sortlist(prop, SORT.ASC);
		}

		public void add_to_sortlist(int prop, int direction)
		{
			add_to_sortlist(prop, (SORT)direction);
		}

		public void add_to_sortlist(int prop, SORT direction)
		{
			SortList.Add(new KeyValuePair<int, bool>(prop, direction == SORT.DESC));
		}

		/// <summary>
		/// Puts under <paramref name="handle"/> of each result the objects of <paramref name="child"/> whose
		/// <paramref name="childKey"/> equals the result's <paramref name="parentKey"/> (or is one of its values);
		/// <paramref name="inner"/> drops results without any.
		/// </summary>
		public void join(int handle, int parentKey, AttrGetFilter child, int childKey, AttrCndFilter childCnd, bool inner)
		{
			Joins.Add(new Join { Handle = handle, ParentKey = parentKey, Child = child, ChildKey = childKey, ChildCnd = childCnd, Inner = inner });
		}

		public void clear()
		{
			PropList.Clear();
			SortList.Clear();
			Joins.Clear();
			Aggregation.Clear();
			ObjectType = 0;
			Top = 0;
		}

		internal class Join
		{
			internal int Handle;
			internal int ParentKey;
			internal AttrGetFilter Child;
			internal int ChildKey;
			internal AttrCndFilter ChildCnd;
			internal bool Inner;
		}
	}
}
