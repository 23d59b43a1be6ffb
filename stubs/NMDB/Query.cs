// Stand-in for the monitoring server's query engine: conditions, aggregation, joins, sort and Top over the store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NMDB
{
	internal static class Query
	{
		/// <summary>Runs a get over a population of stored objects: conditions, aggregation, join, sort, Top.</summary>
		internal static AttrVector Run(IEnumerable<StoredObject> population, AttrGetFilter filter, AttrCndFilter cnd)
		{
			List<StoredObject> pool = population.ToList();
			filter = filter ?? new AttrGetFilter();
			List<AttrObject> rows = pool
				.Where(o => filter.ObjectType == 0 || o.Type == filter.ObjectType)
				.Where(o => cnd == null || cnd.Matches(o.Props))
				.Select(o => o.Props.Copy())
				.ToList();
			rows = Aggregate(rows, filter);
			foreach (AttrGetFilter.Join join in filter.Joins)
			{
				IEnumerable<StoredObject> childPool = join.Child.ObjectType != 0 ? Store.Objects : pool;
				List<object> children = Run(childPool, join.Child, join.ChildCnd).Cast<object>().ToList();
				List<AttrObject> kept = new List<AttrObject>();
				foreach (AttrObject row in rows)
				{
					List<object> keys = Values.Flatten(row.Get(join.ParentKey));
					AttrVector matched = new AttrVector();
					foreach (AttrObject child in children)
					{
						if (keys.Any(k => Values.Equals(k, child.Get(join.ChildKey))))
						{
							matched.push_back(child.Copy());
						}
					}
					row.Set(join.Handle, matched);
					if (!join.Inner || matched.Count > 0)
					{
						kept.Add(row);
					}
				}
				rows = kept;
			}
			List<object> result = rows.Cast<object>().ToList();
			if (filter.SortList.Count > 0)
			{
				result = AttrVector.StableSort(result, (a, b) =>
				{
					foreach (KeyValuePair<int, bool> key in filter.SortList)
					{
						int c = Values.Compare(((AttrObject)a).Get(key.Key), ((AttrObject)b).Get(key.Key));
						if (c != 0)
						{
							return key.Value ? -c : c;
						}
					}
					return 0;
				});
			}
			if (filter.Top > 0)
			{
				result = result.Take(filter.Top).ToList();
			}
			AttrVector vector = new AttrVector();
			result.ForEach(vector.push_back);
			return vector;
		}

		/// <summary>
		/// Groups rows on the (AGGR)10 properties; a group row holds the keys and the aggregated properties. AGGR.SUM
		/// and AGGR.MX both add a property up, keeping its type (Int64 stays Int64): the netflow reports take MX as
		/// the group's total ("pre sum octets", DsDataReader.Netflow.cs), add and subtract these totals and divide them
		/// by the router's summed seconds.
		/// </summary>
		private static List<AttrObject> Aggregate(List<AttrObject> rows, AttrGetFilter filter)
		{
			if (filter.Aggregation.Count == 0)
			{
				return rows;
			}
			List<int> keys = filter.Aggregation.Where(a => a.Value == AttrGetFilter.GroupKey).Select(a => a.Key).ToList();
			List<AttrObject> result = new List<AttrObject>();
			foreach (IGrouping<string, AttrObject> group in rows.GroupBy(r => string.Join("\u0001", keys.Select(k => Convert.ToString(r.Get(k), System.Globalization.CultureInfo.InvariantCulture)))))
			{
				AttrObject first = group.First();
				AttrObject row = new AttrObject();
				foreach (int key in keys)
				{
					row.Set(key, first.Get(key));
				}
				foreach (KeyValuePair<int, int> aggr in filter.Aggregation.Where(a => a.Value != AttrGetFilter.GroupKey))
				{
					List<object> values = group.Select(r => r.Get(aggr.Key)).Where(v => v != null).ToList();
					row.Set(aggr.Key, Sum(values));
				}
				result.Add(row);
			}
			return result;
		}

		private static object Sum(List<object> values)
		{
			if (values.Any(v => v is double || v is float))
			{
				return values.Sum(v => Convert.ToDouble(v));
			}
			if (values.Any(v => v is long))
			{
				return values.Sum(v => Convert.ToInt64(v));
			}
			return values.Sum(v => Convert.ToInt32(v));
		}
	}
}
