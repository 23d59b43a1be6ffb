// Stand-in for the monitoring client's AttrVector: a list of values (ints, strings, objects, dates) as the database
// returns them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NMDB
{
	public class AttrVector : IEnumerable
	{
		private List<object> items = new List<object>();

		public int Count
		{
			get { return items.Count; }
		}

		public dynamic this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		public int size()
		{
			return items.Count;
		}

		public void Add(object value)
		{
			items.Add(value);
		}

		public void push_back(object value)
		{
			items.Add(value);
		}

		public bool Contains(object value)
		{
			return find(value) >= 0;
		}

		/// <summary>The index of the first element equal to value, or -1.</summary>
		public int find(object value)
		{
			for (int i = 0; i < items.Count; i++)
			{
				if (Values.Equals(items[i], value))
				{
					return i;
				}
			}
			return -1;
		}

		public void clear()
		{
			items.Clear();
		}

		public void merge(AttrVector other)
		{
			items.AddRange(other.items);
		}

		public void merge_sorted(AttrVector other)
		{
			items.AddRange(other.items);
			sort();
		}

		/// <summary>Drops each element equal to the one before it.</summary>
		public void unique()
		{
			List<object> kept = new List<object>();
			foreach (object item in items)
			{
				if (kept.Count == 0 || !Values.Equals(kept[kept.Count - 1], item))
				{
					kept.Add(item);
				}
			}
			items = kept;
		}

		public void sort()
		{
			items.Sort(Values.Compare);
		}

		public void sort(ObjectPred pred)
		{
			List<object> sorted = new List<object>(items);
			items.Clear();
			items.AddRange(StableSort(sorted, pred.Compare));
		}

		public void reverse()
		{
			items.Reverse();
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		internal static List<object> StableSort(List<object> list, Comparison<object> cmp)
		{
			List<KeyValuePair<int, object>> indexed = new List<KeyValuePair<int, object>>();
			for (int i = 0; i < list.Count; i++)
			{
				indexed.Add(new KeyValuePair<int, object>(i, list[i]));
			}
			indexed.Sort((a, b) =>
			{
				int c = cmp(a.Value, b.Value);
				return c != 0 ? c : a.Key.CompareTo(b.Key);
			});
			return indexed.ConvertAll(kv => kv.Value);
		}

		internal AttrVector Copy()
		{
			AttrVector copy = new AttrVector();
			foreach (object item in items)
			{
				copy.items.Add(Values.Copy(item));
			}
			return copy;
		}
	}

	/// <summary>Orders objects by one property, ascending.</summary>
	public class ObjectPred
	{
		private readonly int prop;

		public ObjectPred(int prop)
		{
			this.prop = prop;
		}

		internal int Compare(object a, object b)
		{
			return Values.Compare((a as AttrObject)?.Get(prop), (b as AttrObject)?.Get(prop));
		}
	}

	/// <summary>Binary property value (images), read like a stream.</summary>
	public class AttrBin
	{
		private readonly byte[] data;
		private int position;

		internal AttrBin(byte[] data)
		{
			this.data = data;
		}

		public long Length
		{
			get { return data.Length; }
		}

		/// <summary>A fresh value over the same bytes, read from the start.</summary>
		internal AttrBin Copy()
		{
			return new AttrBin(data);
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			int n = Math.Max(0, Math.Min(count, data.Length - position));
			Array.Copy(data, position, buffer, offset, n);
			position += n;
			return n;
		}
	}
}
