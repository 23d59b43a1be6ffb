// Stand-in for NMDatabaseInformationExtension.NMdb, the command interface of the monitoring server's database, and
// its Mapping. SendCommand runs a command of its small query language against the stand-in store:
//
//   GET [type=<object type>] [<property>=<value>]... [<name regex>]
//
// - type=N: the object type searched. Without it, the type the Mapping names; without that, the objectType argument.
// - <property>=<value>: the property is an int id, or a property name as stored ("NM.Object.Name"); "id" means 1 and
//   "name" means 16. The value is an int, a number, true/false, or a string. The property must equal the value; a
//   value of 0 or false also matches an object without that property (an absent flag or count reads as 0).
// - a last word without "=": a regular expression that the whole object name (property 16, or "NM.Object.Name")
//   must match, ignoring case.
// The result has one item per matching object, in store order; its Mapping is the object's id (property 1).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using NMDB;

namespace NMDatabaseInformationExtension
{
	public sealed class NMdb
	{
		private static readonly NMdb instance = new NMdb();

		private NMdb()
		{
		}

		public static NMdb Instance
		{
			get { return instance; }
		}

		public IEnumerable<MappedObject> SendCommand(string query, int objectType, Mapping mapping)
		{
			Command command = Command.Parse(query);
			int type = command.Type ?? (mapping != null && mapping.ObjectType != 0 ? mapping.ObjectType : objectType);
			AttrGetFilter filter = new AttrGetFilter(type);
			List<MappedObject> result = new List<MappedObject>();
			foreach (AttrObject o in Server.connect(false).get(filter, new AttrCndFilter()))
			{
				if (command.Matches(o) && o[1] != null)
				{
					result.Add(new MappedObject(Convert.ToInt32(o[1])));
				}
			}
			return result;
		}

		private class Command
		{
			internal int? Type;
			internal readonly List<KeyValuePair<object, object>> Conditions = new List<KeyValuePair<object, object>>();
			internal Regex Name;

			internal static Command Parse(string query)
			{
				string[] words = (query ?? "").Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0 || !string.Equals(words[0], "GET", StringComparison.OrdinalIgnoreCase))
				{
					throw new ArgumentException("NMdb command must start with GET: '" + query + "'");
				}
				Command command = new Command();
				for (int i = 1; i < words.Length; i++)
				{
					Match m = Regex.Match(words[i], @"^([A-Za-z_][\w.]*|\d+)=(.*)$");
					if (m.Success)
					{
						string key = m.Groups[1].Value;
						object value = Value(m.Groups[2].Value);
						if (string.Equals(key, "type", StringComparison.OrdinalIgnoreCase))
						{
							command.Type = Convert.ToInt32(value, CultureInfo.InvariantCulture);
						}
						else
						{
							command.Conditions.Add(new KeyValuePair<object, object>(Key(key), value));
						}
					}
					else if (i == words.Length - 1)
					{
						command.Name = new Regex("^(?:" + words[i] + ")$", RegexOptions.IgnoreCase);
					}
					else
					{
						throw new ArgumentException("NMdb command: '" + words[i] + "' is neither property=value nor the last word: '" + query + "'");
					}
				}
				return command;
			}

			private static object Key(string key)
			{
				if (int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out int id))
				{
					return id;
				}
				if (string.Equals(key, "id", StringComparison.OrdinalIgnoreCase))
				{
					return 1;
				}
				if (string.Equals(key, "name", StringComparison.OrdinalIgnoreCase))
				{
					return 16;
				}
				return key;
			}

			private static object Value(string text)
			{
				if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int i))
				{
					return i;
				}
				if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
				{
					return d;
				}
				if (bool.TryParse(text, out bool b))
				{
					return b;
				}
				return text.Trim('"', '\'');
			}

			internal bool Matches(AttrObject o)
			{
				foreach (KeyValuePair<object, object> condition in Conditions)
				{
					object stored = condition.Key is int id ? o[id] : o[(string)condition.Key];
					if (stored == null)
					{
						if (!IsZero(condition.Value))
						{
							return false;
						}
					}
					else if (!Same(stored, condition.Value))
					{
						return false;
					}
				}
				if (Name != null)
				{
					object name = o[16] ?? o["NM.Object.Name"];
					if (name == null || !Name.IsMatch(Convert.ToString(name, CultureInfo.InvariantCulture)))
					{
						return false;
					}
				}
				return true;
			}

			private static bool IsZero(object value)
			{
				return (value is int i && i == 0) || (value is double d && d == 0) || (value is bool b && !b);
			}

			private static bool Same(object stored, object value)
			{
				if (stored is bool sb)
				{
					return value is bool vb ? sb == vb : IsNumber(value) && Convert.ToDouble(value) == (sb ? 1 : 0);
				}
				if (IsNumber(stored) && IsNumber(value))
				{
					return Convert.ToDouble(stored) == Convert.ToDouble(value);
				}
				return string.Equals(Convert.ToString(stored, CultureInfo.InvariantCulture), Convert.ToString(value, CultureInfo.InvariantCulture), StringComparison.Ordinal);
			}

			private static bool IsNumber(object v)
			{
				return v is int || v is long || v is double || v is float || v is short || v is byte || v is decimal;
			}
		}
	}

	/// <summary>The object type whose objects an NMdb command maps to items.</summary>
	public class Mapping
	{
		public Mapping(int objectType)
		{
			ObjectType = objectType;
		}

		internal int ObjectType { get; private set; }
	}

	/// <summary>One object found by an NMdb command.</summary>
	public class MappedObject
	{
		internal MappedObject(int id)
		{
			Mapping = id;
		}

		/// <summary>The object's id (property 1).</summary>
		public int Mapping { get; private set; }
	}
}
