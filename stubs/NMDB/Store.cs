// Stand-in for the monitoring server's object database: an in-memory store, loaded from the JSON file that the
// environment variable NMDB_DATA names (format in README.md). Every connection of the client library works on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace NMDB
{
	internal class StoredObject
	{
		internal int Type;
		internal List<string> Buffers = new List<string>();
		internal AttrObject Props;
	}

	internal static class Store
	{
		private static readonly object sync = new object();
		private static string loadedPath;
		private static DateTime loadedStamp;
		private static List<StoredObject> objects = new List<StoredObject>();

		/// <summary>The stored objects; read again when NMDB_DATA names another file or the file changed.</summary>
		internal static List<StoredObject> Objects
		{
			get
			{
				lock (sync)
				{
					string path = Environment.GetEnvironmentVariable("NMDB_DATA");
					if (string.IsNullOrEmpty(path))
					{
						throw new InvalidOperationException("NMDB_DATA names no data file for the stand-in database");
					}
					DateTime stamp = File.GetLastWriteTimeUtc(path);
					if (path != loadedPath || stamp != loadedStamp)
					{
						objects = Load(File.ReadAllText(path));
						loadedPath = path;
						loadedStamp = stamp;
					}
					return objects;
				}
			}
		}

		internal static List<StoredObject> Load(string json)
		{
			List<StoredObject> result = new List<StoredObject>();
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				foreach (JsonElement o in doc.RootElement.GetProperty("objects").EnumerateArray())
				{
					StoredObject so = new StoredObject();
					if (o.TryGetProperty("type", out JsonElement t))
					{
						so.Type = t.GetInt32();
					}
					if (o.TryGetProperty("buffers", out JsonElement b))
					{
						foreach (JsonElement name in b.EnumerateArray())
						{
							so.Buffers.Add(name.GetString());
						}
					}
					so.Props = o.TryGetProperty("props", out JsonElement p) ? ToObject(p) : new AttrObject();
					result.Add(so);
				}
			}
			return result;
		}

		private static AttrObject ToObject(JsonElement e)
		{
			AttrObject ao = new AttrObject();
			foreach (JsonProperty prop in e.EnumerateObject())
			{
				ao.Set(Key(prop.Name), ToValue(prop.Value));
			}
			return ao;
		}

		private static object Key(string name)
		{
			return int.TryParse(name, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int id) ? (object)id : name;
		}

		internal static object ToValue(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Null:
					return null;
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					string raw = e.GetRawText();
					if (raw.IndexOfAny(new char[] { '.', 'e', 'E' }) >= 0)
					{
						return e.GetDouble();
					}
					if (e.TryGetInt32(out int i))
					{
						return i;
					}
					return e.GetInt64();
				case JsonValueKind.Array:
					AttrVector v = new AttrVector();
					foreach (JsonElement item in e.EnumerateArray())
					{
						v.push_back(ToValue(item));
					}
					return v;
				default:
					return Typed(e) ?? ToObject(e);
			}
		}

		private static object Typed(JsonElement e)
		{
			JsonElement v;
			if (e.TryGetProperty("$date", out v))
			{
				return DateTime.Parse(v.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
			}
			if (e.TryGetProperty("$long", out v))
			{
				return v.GetInt64();
			}
			if (e.TryGetProperty("$double", out v))
			{
				return v.GetDouble();
			}
			if (e.TryGetProperty("$guid", out v))
			{
				return Guid.Parse(v.GetString());
			}
			if (e.TryGetProperty("$bytes", out v))
			{
				return new AttrBin(Convert.FromBase64String(v.GetString()));
			}
			if (e.TryGetProperty("$dbnull", out v))
			{
				return DBNull.Value;
			}
			return null;
		}
	}
}
