// Stand-in for the monitoring client's AttrObject: one object of the database, its properties keyed by an int id or a
// string name. An absent property reads as null; values keep their stored type.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NMDB
{
	public class AttrObject : IDisposable
	{
		private readonly Dictionary<object, object> values = new Dictionary<object, object>();

		public dynamic this[int key]
		{
			get { return Get(key); }
			set { Set(key, value); }
		}

		public dynamic this[string key]
		{
			get { return Get(key); }
			set { Set(key, value); }
		}

		public dynamic this[Enum key]
		{
			get { return Get(Convert.ToInt32(key)); }
			set { Set(Convert.ToInt32(key), value); }
		}

		public IEnumerable<int> Keys
		{
			get { return values.Keys.OfType<int>().ToList(); }
		}

		public bool ContainsKey(int key)
		{
			return values.ContainsKey(key);
		}

		public void Dispose()
		{
		}

		internal object Get(object key)
		{
			object value;
			return values.TryGetValue(key, out value) ? value : null;
		}

		internal void Set(object key, object value)
		{
			values[key] = value;
		}

		/// <summary>A copy that the caller may change without touching the store.</summary>
		internal AttrObject Copy()
		{
			AttrObject copy = new AttrObject();
			foreach (KeyValuePair<object, object> kv in values)
			{
				copy.values[kv.Key] = Values.Copy(kv.Value);
			}
			return copy;
		}
	}

	/// <summary>Compares and copies property values the way the database does: numbers by value, whatever their type.</summary>
	internal static class Values
	{
		internal static object Copy(object value)
		{
			if (value is AttrObject o)
			{
				return o.Copy();
			}
			if (value is AttrVector v)
			{
				return v.Copy();
			}
			if (value is AttrBin b)
			{
				return b.Copy();
			}
			return value;
		}

		internal static object Normalize(object value)
		{
			if (value is Enum)
			{
				return Convert.ToInt64(value);
			}
			return value;
		}

		private static bool IsNumber(object v)
		{
			return v is int || v is long || v is double || v is float || v is short || v is byte || v is decimal || v is uint || v is ulong;
		}

		internal static new bool Equals(object a, object b)
		{
			a = Normalize(a);
			b = Normalize(b);
			if (a == null || b == null)
			{
				return a == null && b == null;
			}
			if (IsNumber(a) && IsNumber(b))
			{
				return Convert.ToDouble(a) == Convert.ToDouble(b);
			}
			return a.Equals(b);
		}

		/// <summary>Orders two values; null first, numbers by value, strings ordinally.</summary>
		internal static int Compare(object a, object b)
		{
			a = Normalize(a);
			b = Normalize(b);
			if (a == null || b == null)
			{
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			}
			if (IsNumber(a) && IsNumber(b))
			{
				return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
			}
			if (a is string sa && b is string sb)
			{
				return string.CompareOrdinal(sa, sb);
			}
			if (a is IComparable ca && a.GetType() == b.GetType())
			{
				return ca.CompareTo(b);
			}
			return string.CompareOrdinal(a.ToString(), b.ToString());
		}

		/// <summary>The values a condition argument stands for: the elements of a vector or list, else the value itself.</summary>
		internal static List<object> Flatten(object arg)
		{
			List<object> list = new List<object>();
			if (arg is System.Collections.IEnumerable e && !(arg is string))
			{
				foreach (object item in e)
				{
					list.AddRange(Flatten(item));
				}
			}
			else
			{
				list.Add(arg);
			}
			return list;
		}
	}
}
