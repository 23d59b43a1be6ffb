// Stand-in for NMDB.Archive and NMDB.ArchiveView, the monitoring server's history archive and its views on the
// history samples. The archive is the store's history samples: objects of type 1791 (Archive.SampleType), one per
// sample, {1621: poll id, 261: property id, 1573: time (DateTime, UTC), 1312: value (double)}, optionally with
// 1559 (the seconds the sample stands for, double), 1592 (a weight, double), 1793 / 1792 (its maximum / minimum,
// double) and 1425 (the number of raw values it holds, int). A view serves them as they are stored: the 1425 limit
// and the 1559 duration of the view filter are not applied (nothing is consolidated).
using System;
using System.Collections.Generic;
using System.Linq;

namespace NMDB
{
	public class Archive
	{
		/// <summary>The object type of a history sample in the store.</summary>
		internal const int SampleType = 1791;

		/// <summary>The view type of the generic poll archive (one column per property id).</summary>
		internal const int GenericView = 8320;

		/// <summary>The view type of the response-time archive: the samples of property 1597, served under 1312.</summary>
		internal const int ResponseTimeView = 12800;

		internal const int ResponseTimeProp = 1597;

		private readonly Server server;

		private Archive(Server server)
		{
			this.server = server;
		}

		public static Archive connect(Server srv)
		{
			return new Archive(srv);
		}

		/// <summary>
		/// A view on the samples of the poll filter[1621]: for view type 12800 those of property 1597, for every other
		/// type those of every other property, or of filter[261] only when the filter names one.
		/// </summary>
		public ArchiveView create_av(int viewType, AttrObject filter)
		{
			object pollId = filter.Get(1621);
			object propId = filter.Get(261);
			bool responseTime = viewType == ResponseTimeView;
			List<AttrObject> samples = new List<AttrObject>();
			foreach (StoredObject o in Store.Objects)
			{
				if (o.Type != SampleType || !Values.Equals(o.Props.Get(1621), pollId))
				{
					continue;
				}
				bool isResponseTime = Values.Equals(o.Props.Get(261), ResponseTimeProp);
				if (responseTime != isResponseTime)
				{
					continue;
				}
				if (!responseTime && propId != null && !Values.Equals(o.Props.Get(261), propId))
				{
					continue;
				}
				samples.Add(o.Props);
			}
			return new ArchiveView(responseTime, samples, PollingInterval(pollId));
		}

		/// <summary>The effective polling interval (36970, seconds) of the poll, the duration of a sample that gives none.</summary>
		private double PollingInterval(object pollId)
		{
			AttrCndFilter cnd = new AttrCndFilter();
			cnd[1].eq(pollId);
			foreach (AttrObject poll in SBPoll.connect(server).get_objects(new AttrGetFilter(), cnd))
			{
				if (poll.Get(36970) != null)
				{
					return Convert.ToDouble(poll.Get(36970));
				}
			}
			return 0.0;
		}
	}

	public class ArchiveView
	{
		private const int TimeProp = 1573;
		private const int ValueProp = 1312;
		private const int DurationProp = 1559;
		private const int WeightProp = 1592;
		private const int MaximumProp = 1793;
		private const int MinimumProp = 1792;
		private const int CountProp = 1425;

		private readonly List<AttrObject> rows = new List<AttrObject>();
		private readonly List<int> columns = new List<int>();
		private List<object> loaded = new List<object>();

		/// <summary>
		/// One row per sample, in time order: 1573 the time, the value under the sample's property id (under 1312 in
		/// the response-time view), 1559 its duration (its own, else the poll's polling interval), 1592 when the sample
		/// has one, 1793 / 1792 / 1425 its own or, for a single value, the value, the value and 1.
		/// </summary>
		internal ArchiveView(bool responseTime, List<AttrObject> samples, double pollingInterval)
		{
			bool weighted = false;
			SortedSet<int> valueColumns = new SortedSet<int>();
			foreach (AttrObject sample in samples)
			{
				object value = Number(sample.Get(ValueProp));
				int column = responseTime ? ValueProp : Convert.ToInt32(sample.Get(261));
				valueColumns.Add(column);
				AttrObject row = new AttrObject();
				row.Set(TimeProp, sample.Get(TimeProp));
				row.Set(column, value);
				row.Set(DurationProp, Number(sample.Get(DurationProp)) ?? pollingInterval);
				if (sample.Get(WeightProp) != null)
				{
					row.Set(WeightProp, Number(sample.Get(WeightProp)));
					weighted = true;
				}
				row.Set(MaximumProp, Number(sample.Get(MaximumProp)) ?? value);
				row.Set(MinimumProp, Number(sample.Get(MinimumProp)) ?? value);
				row.Set(CountProp, sample.Get(CountProp) != null ? Convert.ToInt32(sample.Get(CountProp)) : 1);
				rows.Add(row);
			}
			List<object> sorted = AttrVector.StableSort(rows.Cast<object>().ToList(), (a, b) => Values.Compare(((AttrObject)a).Get(TimeProp), ((AttrObject)b).Get(TimeProp)));
			rows = sorted.Cast<AttrObject>().ToList();
			if (rows.Count > 0)
			{
				columns.Add(DurationProp);
				if (weighted)
				{
					columns.Add(WeightProp);
				}
				columns.AddRange(valueColumns);
				columns.Add(MaximumProp);
				columns.Add(MinimumProp);
				columns.Add(CountProp);
			}
		}

		/// <summary>Archive values are doubles, whichever number the data file wrote.</summary>
		private static object Number(object value)
		{
			if (value is int || value is long)
			{
				return Convert.ToDouble(value);
			}
			return value;
		}

		/// <summary>The archives of the view, one object each ([1] the property id).</summary>
		public AttrVector info
		{
			get
			{
				AttrVector result = new AttrVector();
				foreach (int column in columns)
				{
					AttrObject archive = new AttrObject();
					archive.Set(1, column);
					result.push_back(archive);
				}
				return result;
			}
		}

		/// <summary>The number of rows the last load found.</summary>
		public int max_size
		{
			get { return loaded.Count; }
		}

		/// <summary>Finds the rows that meet the condition, sorted as the filter says (whole rows; Props only names them).</summary>
		public void load(AttrGetFilter filter, AttrCndFilter condition)
		{
			List<StoredObject> population = rows.Select(r => new StoredObject { Props = r }).ToList();
			loaded = Query.Run(population, filter, condition).Cast<object>().ToList();
		}

		/// <summary>Copies of the loaded rows from start on, at most count of them.</summary>
		public AttrVector get_objects_at(int start, int count)
		{
			AttrVector result = new AttrVector();
			for (int i = Math.Max(0, start); i < loaded.Count && i < start + count; i++)
			{
				result.push_back(((AttrObject)loaded[i]).Copy());
			}
			return result;
		}
	}
}
