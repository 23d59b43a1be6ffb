// Stand-in for the monitoring client's condition filter: one condition per property, combined with AND (terms marked
// Or() form an OR group), and whole filters combined with AND / OR.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace NMDB
{
	public class AttrCndFilter
	{
		private readonly List<AttrCondition> terms = new List<AttrCondition>();
		private AttrCndFilter left;
		private AttrCndFilter right;
		private bool isOr;

		public AttrCondition this[int key]
		{
			get { return Term(key); }
		}

		public AttrCondition this[string key]
		{
			get { return Term(key); }
		}

		public AttrCondition this[Enum key]
		{
			get { return Term(Convert.ToInt32(key)); }
		}

		private AttrCondition Term(object key)
		{
			AttrCondition term = terms.FirstOrDefault(t => Equals(t.Key, key));
			if (term == null)
			{
				term = new AttrCondition(key);
				terms.Add(term);
			}
			return term;
		}

		public AttrCndFilter AND(AttrCndFilter other)
		{
			return new AttrCndFilter { left = this, right = other };
		}

		public AttrCndFilter OR(AttrCndFilter other)
		{
			return new AttrCndFilter { left = this, right = other, isOr = true };
		}

		public void clear()
		{
			terms.Clear();
			left = null;
			right = null;
		}

		internal bool Matches(AttrObject o)
		{
			List<AttrCondition> set = terms.Where(t => t.Kind != null).ToList();
			bool own = set.Where(t => !t.IsOr).All(t => t.Matches(o));
			List<AttrCondition> ors = set.Where(t => t.IsOr).ToList();
			if (ors.Count > 0)
			{
				own = own && ors.Any(t => t.Matches(o));
			}
			if (left == null)
			{
				return own;
			}
			bool combined = isOr ? (left.Matches(o) || right.Matches(o)) : (left.Matches(o) && right.Matches(o));
			return own && combined;
		}
	}

	/// <summary>The condition on one property; setting another replaces it.</summary>
	public class AttrCondition
	{
		internal readonly object Key;
		internal string Kind;
		internal object[] Args;
		internal bool IsOr;

		internal AttrCondition(object key)
		{
			Key = key;
		}

		private AttrCondition Set(string kind, params object[] args)
		{
			Kind = kind;
			Args = args;
			return this;
		}

		public AttrCondition eq(object value) { return Set("eq", value); }
		public AttrCondition neq(object value) { return Set("neq", value); }
		public AttrCondition ge(object value) { return Set("ge", value); }
		public AttrCondition ls(object value) { return Set("ls", value); }
		public AttrCondition range(object from, object to) { return Set("range", from, to); }
		public AttrCondition contains(object value, params object[] more) { return Set("contains", value, more); }
		public AttrCondition is_in(params object[] values) { return Set("in", (object)values); }

		/// <summary>The object's property <paramref name="prop"/> is one of <paramref name="values"/> (the term's own property is not tested).</summary>
		public AttrCondition is_in(int prop, object[] values) { return Set("propin", prop, values); }
		public AttrCondition is_not_in(params object[] values) { return Set("notin", (object)values); }
		public AttrCondition match(string pattern) { return Set("match", pattern); }
		public AttrCondition regex_match(string pattern) { return Set("regex", pattern); }

		/// <summary>Joins this condition to the others of its filter with OR instead of AND.</summary>
		public AttrCondition Or()
		{
			IsOr = true;
			return this;
		}

		/// <summary>Joins this condition to the others with the given operator: 0 AND, 1 OR.</summary>
		public AttrCondition add_operator(int op)
		{
			IsOr = op == 1;
			return this;
		}

		internal bool Matches(AttrObject o)
		{
			object value = o.Get(Key);
			switch (Kind)
			{
				case "eq":
					return IsSet(Args[0]) ? Values.Flatten(Args[0]).Any(a => Values.Equals(value, a)) : Same(value, Args[0]);
				case "neq":
					return IsSet(Args[0]) ? !Values.Flatten(Args[0]).Any(a => Values.Equals(value, a)) : !Same(value, Args[0]);
				case "ge":
					return value != null && Values.Compare(value, Args[0]) >= 0;
				case "ls":
					return value != null && Values.Compare(value, Args[0]) < 0;
				case "range":
					return value != null && Values.Compare(value, Args[0]) >= 0 && Values.Compare(value, Args[1]) < 0;
				case "contains":
					List<object> wanted = Values.Flatten(Args);
					return value is AttrVector v && Values.Flatten(v).Any(x => wanted.Any(w => Values.Equals(x, w)));
				case "in":
					return Values.Flatten(Args[0]).Any(a => Values.Equals(value, a));
				case "propin":
					return Values.Flatten(Args[1]).Any(a => Values.Equals(o.Get(Args[0]), a));
				case "notin":
					return !Values.Flatten(Args[0]).Any(a => Values.Equals(value, a));
				case "match":
					string like = "^" + Regex.Escape((string)Args[0]).Replace("%", ".*").Replace("_", ".") + "$";
					return value != null && Regex.IsMatch(value.ToString(), like, RegexOptions.IgnoreCase | RegexOptions.Singleline);
				case "regex":
					return value != null && Regex.IsMatch(value.ToString(), (string)Args[0]);
			}
			return true;
		}

		/// <summary>
		/// Equality of a property value and a condition value. The server converts the condition value to the
		/// property's type, so a number compares equal to the text of that number ("5" to 5).
		/// </summary>
		private static bool Same(object value, object arg)
		{
			string text = arg as string ?? value as string;
			object other = arg is string ? value : arg;
			if (text != null && (other is int || other is long || other is double)
				&& double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number))
			{
				return Convert.ToDouble(other) == number;
			}
			return Values.Equals(value, arg);
		}

		private static bool IsSet(object arg)
		{
			return arg is System.Collections.IEnumerable && !(arg is string);
		}
	}
}
