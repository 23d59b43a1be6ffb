// Stand-in for the constants of NMDatabaseInformationExtension, the monitoring server's database information layer:
// object types, property ids and values of the SLA / health tables (class NM and its nested enums) and the enums
// that DsDataReader.SlmAndHealthDetail.cs names without a namespace. Ids that other code of the project reads with literal numbers
// keep those numbers (run parameters 9490 / 9636 / 16 / 1312, node 1 / 16 / 1330, group list 36910, time 1573,
// property id 261); the rest are chosen once here.

// The nested enums keep the lower-case names the code uses.
#pragma warning disable CS8981

namespace NMDatabaseInformationExtension
{
	public static class NM
	{
		public enum ObjectType
		{
			/// <summary>A parameter of a report run (the type-9490 objects).</summary>
			REPORTRUN = 9490,
			/// <summary>The thresholds of an SLA rule for one block duration.</summary>
			RULE = 30093
		}

		/// <summary>Properties of a report-run parameter.</summary>
		public enum reportruns
		{
			ID = 9636,
			REPORTPARNAME = 16,
			REPORTPARVALUE = 1312
		}

		/// <summary>Properties of an SLA rule and of its threshold objects.</summary>
		public enum rules
		{
			RULEID = 30101,
			BLOCKDURATION = 30102,
			REDCOUNT = 30103,
			REDPERCENTAGE = 30104,
			REDSECONDS = 30105,
			YELLOWCOUNT = 30106,
			YELLOWPERCENTAGE = 30107,
			YELLOWSECONDS = 30108,
			RULEDESCRIPTION = 1312
		}

		/// <summary>Properties of a node.</summary>
		public enum devices
		{
			ID = 1,
			NAME = 16,
			FRIENDLYNAME = 1330,
			DELETED = 30110,
			/// <summary>The node's availability object (an AttrObject with the dev_availabilities properties).</summary>
			DEV_AVAIL = 30111,
			DEVAVAILMODE = 30112
		}

		/// <summary>Properties of a node's availability object.</summary>
		public enum dev_availabilities
		{
			HTMLDESCR = 30120,
			HTMLCONTACT = 30121,
			HTMLLOCATION = 30122,
			SEVERITY = 30123
		}

		/// <summary>The group list of a node in the node shared buffer.</summary>
		public enum slmmapgroupstat
		{
			BV_GROUPID = 36910
		}

		/// <summary>Sub-lists of a shared buffer (the stand-in keeps one list per buffer).</summary>
		public enum SLAPROV
		{
			STAT = 1
		}

		/// <summary>The object kinds of an SLA calculation (CSlmAvail.CalcSLM).</summary>
		public enum object_Type_enum_Bsn
		{
			SLAGR = 1,
			SBNODE = 2
		}

		/// <summary>Properties of a threshold type of an SLA rule (CSlmAvail.GetTypes).</summary>
		public enum slmavailtype
		{
			NAME = 16,
			SLMPOSSIBLESTATE = 30131
		}

		/// <summary>Properties of an SLA data row (CSlmAvail.GetSLMData).</summary>
		public enum slmdata
		{
			TS = 1573,
			VALUE = 30140,
			VALUESTRING = 30141,
			THRESHOLD_EXCEEDED = 30142
		}

		/// <summary>Properties of a poll.</summary>
		public enum polls
		{
			DEVICEID = 37113,
			STATUS = 30150,
			POLLTYPE = 30151,
			PROPERTYID = 261
		}

		/// <summary>Properties of a poll's managed object (shared buffer "SharedBufferServerPoll").</summary>
		public enum pollmo
		{
			POLLID = 1,
			DELETED = 30110,
			PROPERTYID = 30160,
			MATDESC = 30161
		}

		/// <summary>Properties of a poll statistics row.</summary>
		public enum pollstat
		{
			POLLID = 1,
			OBJNAME = 16,
			PNAME = 30170,
			DEVID = 37113
		}
	}

	/// <summary>
	/// The levels of an availability calculation (NMDB.CSlmAvail: CalcAvail, GetIds, GetPercentage), the numbers the
	/// rest of the project passes literally: 0 everything, 1 SLA group, 2 node, 3 poll. POLL is the level of the
	/// polled devices: DsDataReader.SlmAndHealthDetail.cs takes GetIds(POLL) as node ids, so it is the node level 2. POLLMO, whose ids
	/// it looks up by id in the poll shared buffer, is the poll level 3.
	/// </summary>
	public enum object_Type_enum_Bsn
	{
		NONE = 0,
		SLAGR = 1,
		NODE = 2,
		POLL = 2,
		POLLMO = 3
	}

	/// <summary>Values of NM.devices.DELETED.</summary>
	public enum DELETESTATE
	{
		DEL_DEVICE = 1
	}

	/// <summary>Values of NM.polls.POLLTYPE.</summary>
	public enum POLL_TYPE
	{
		POLL_HEALTH = 1
	}

	/// <summary>How a condition joins the other conditions of its filter (NMDB.AttrCondition.add_operator).</summary>
	public enum OpType
	{
		AND = 0,
		OR = 1
	}
}
