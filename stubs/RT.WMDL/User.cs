// Stand-in for RT.WMDL.User, RT.WMDL.UserFactory and RT.WMDL.Common of the monitoring web data layer: the user a
// report runs for (an object of type 9472 with that id) and the time zone the user's settings name.
using System;
using NMDB;

namespace RT.WMDL
{
	public class User
	{
		internal User(int id)
		{
			Id = id;
			TimeZone = new TimeZoneInformation(null);
		}

		/// <summary>The user id (property 1 of the type-9472 user object).</summary>
		internal int Id { get; private set; }

		/// <summary>The user's name (property 16 of the user object), or null when the store has no such user.</summary>
		internal string Name { get; set; }

		/// <summary>The user's time zone; UTC until Common.getUsrTimezoneInfo has read it.</summary>
		internal TimeZoneInformation TimeZone { get; set; }
	}

	public static class UserFactory
	{
		internal const int UserType = 9472;

		/// <summary>The user with the given id, named from its type-9472 object when the store has one.</summary>
		public static User InitBySupporter(int userId)
		{
			User user = new User(userId);
			AttrCndFilter cnd = new AttrCndFilter();
			cnd[1].eq(userId);
			foreach (AttrObject o in Server.connect(false).get(new AttrGetFilter(UserType), cnd))
			{
				user.Name = o[16] as string;
			}
			return user;
		}
	}

	public class Common
	{
		/// <summary>Where a change-history entry came from (property 1628 of the entry). Values up to 0 mean any source in a filter.</summary>
		public enum Source
		{
			All = 0,
			Manual = 1,
			Discovery = 2,
			Import = 3
		}

		internal const int UserDataType = 9484;
		internal const int SettingType = 9605;
		internal const int ZoneType = 9824;

		/// <summary>
		/// Reads the user's time zone as the report reader does: the user-data object (type 9484) whose 9484 is the
		/// user id, its "sys_gmtminoffset" setting (type 9605, 9499 = user-data id, 9574 = name, 9575 = value; the
		/// setting of user-data id 0 when the user has none), and the time-zone object (type 9824) whose 10613 equals
		/// that value. UTC when any link is missing. A null user stays null.
		/// </summary>
		public static void getUsrTimezoneInfo(ref User user)
		{
			if (user == null)
			{
				return;
			}
			Server srv = Server.connect(false);
			AttrCndFilter dataCnd = new AttrCndFilter();
			dataCnd[UserDataType].eq(user.Id);
			int dataId = -1;
			foreach (object id in srv.get(1, new AttrGetFilter(UserDataType), dataCnd))
			{
				dataId = Convert.ToInt32(id);
				break;
			}
			AttrObject setting = FindSetting(srv, dataId) ?? FindSetting(srv, 0);
			AttrObject zone = null;
			if (setting != null && setting[9575] != null)
			{
				AttrCndFilter zoneCnd = new AttrCndFilter();
				zoneCnd[TimeZoneInformation.ZoneOffsetMinutesProp].eq(Convert.ToInt32(setting[9575]));
				AttrVector zones = srv.get(new AttrGetFilter(ZoneType), zoneCnd);
				if (zones.Count > 0)
				{
					zone = (AttrObject)zones[0];
				}
			}
			user.TimeZone = new TimeZoneInformation(zone);
		}

		private static AttrObject FindSetting(Server srv, int dataId)
		{
			AttrCndFilter cnd = new AttrCndFilter();
			cnd[9499].eq(dataId);
			cnd[9574].eq("sys_gmtminoffset");
			AttrVector found = srv.get(new AttrGetFilter(SettingType), cnd);
			return found.Count > 0 ? (AttrObject)found[0] : null;
		}
	}
}
