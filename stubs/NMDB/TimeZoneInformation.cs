// Stand-in for NMDB.TimeZoneInformation: converts between UTC and the local time of a time-zone object (type 9824)
// of the database, with .NET's own time-zone data.
//
// A 9824 object names its zone in property 16 (the object name), as an IANA id ("Europe/Berlin") or a Windows id
// ("W. Europe Standard Time"); .NET resolves either. The code itself reads only property 1 (the zone id) and 10613
// (the offset in minutes that the "sys_gmtminoffset" setting is matched against); an object without a name is taken
// as a fixed zone of 10613 minutes east of UTC. A null object, or one with neither property, means UTC. A name that
// the system does not know is a data error and throws TimeZoneNotFoundException.
using System;

namespace NMDB
{
	public class TimeZoneInformation
	{
		internal const int ZoneNameProp = 16;
		internal const int ZoneOffsetMinutesProp = 10613;

		private readonly TimeZoneInfo zone;

		public TimeZoneInformation(AttrObject zoneObject)
		{
			zone = Resolve(zoneObject);
		}

		private static TimeZoneInfo Resolve(AttrObject zoneObject)
		{
			if (zoneObject == null)
			{
				return TimeZoneInfo.Utc;
			}
			object name = zoneObject.Get(ZoneNameProp);
			if (name is string id && id.Trim().Length > 0)
			{
				return TimeZoneInfo.FindSystemTimeZoneById(id.Trim());
			}
			object minutes = zoneObject.Get(ZoneOffsetMinutesProp);
			if (minutes != null)
			{
				TimeSpan offset = TimeSpan.FromMinutes(Convert.ToDouble(minutes));
				return TimeZoneInfo.CreateCustomTimeZone("GMT" + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm"), offset, null, null);
			}
			return TimeZoneInfo.Utc;
		}

		/// <summary>The local time of the zone at the given UTC time (its Kind is ignored).</summary>
		public DateTime ToLocalTime(DateTime utc)
		{
			DateTime local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), zone);
			return DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
		}

		/// <summary>
		/// The UTC time of a local time of the zone (its Kind is ignored). A local time that the clock skips when
		/// daylight saving time starts is taken as the same wall time after the jump.
		/// </summary>
		public DateTime ToUniversalTime(DateTime local)
		{
			DateTime wall = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
			if (zone.IsInvalidTime(wall))
			{
				foreach (TimeZoneInfo.AdjustmentRule rule in zone.GetAdjustmentRules())
				{
					if (rule.DateStart <= wall && wall <= rule.DateEnd)
					{
						wall = wall.Add(rule.DaylightDelta);
						break;
					}
				}
			}
			return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeToUtc(wall, zone), DateTimeKind.Utc);
		}
	}
}
