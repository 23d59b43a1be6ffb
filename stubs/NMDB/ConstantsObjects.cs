// Stand-in for the monitoring server client library's constants: the attribute ids of the poll,
// node, subtype, detail-property, severity, group and archive objects (int constants, since the code
// puts them into ValueType[] lists and switches on them), and the netflow attribute and object-type
// enums NsAttributes and NsObjects.
// Only the members the extension uses are declared. Where the extension reads the same property by a
// literal id, or a helper compares against a literal, that value is kept; every other value is a fixed
// choice of this stand-in.
namespace NMDB
{
	/// <summary>Attributes of a poll in the poll buffer (the literal ids of DsDataReader.HistorySums.cs for the same queries).</summary>
	public static class PollObject
	{
		public const int _ID = 1;
		public const int _NODENAME = 37120;
		public const int _CLASS = 1330;
		public const int _NODEREF = 1536;
		public const int _POLLADR = 36969;
		public const int __DETPROP = 12343;
		public const int _INNERORIGIN = 37204;
		public const int _ACTIVE = 8564;
		public const int _USEPOLLRESULT = 262;
		public const int _SUBTYPE_AS_STRING = 60501;

		/// <summary>Value of _ACTIVE for an enabled poll.</summary>
		public const int ACT_POLL = 2;
		/// <summary>Value of _USEPOLLRESULT for the RPING sequence polls (RPING_OBJ, as DsDataReader.HistorySums.cs writes it).</summary>
		public const int USE_POLLRESULT = 6;
	}

	/// <summary>Attributes of a node in the node buffer.</summary>
	public static class NodeObject
	{
		public const int _ID = 1;
		public const int _NODENAME = 1330;
		public const int _CLASS = 36869;
		public const int _POLLADR = 36914;
		public const int _SYSLOCATION = 37028;
		public const int _GROUPREF = 36910;
		public const int __DETPROP = 12343;
		public const int _LASTACTIVE = 60101;
		public const int _UTCOFFSET = 60102;
		public const int _PASSWD = 60103;
	}

	/// <summary>Attributes of a managed-object subtype in the subtype buffer.</summary>
	public static class SubTypeObject
	{
		public const int _TYPENAME = 1330;
		public const int _NAMINGATTR = 36969;
		public const int _NODEREF = 1536;
		public const int __DETPROP = 12343;
		public const int _ACTIVE = 8564;
		public const int _CATEGORY = 60201;
	}

	/// <summary>Attributes of a subtype's detail entry: the property id and the ids it is compared with.</summary>
	public static class AttributeObject
	{
		public const int _PROPID = 261;
		public const int _SERIALNUMBER = 5;
		public const int _TYPENAME = 6;
		public const int _SOFTWAREEREVISION = 8;
	}

	/// <summary>Detail properties: the sequence objects (type 12536) of a poll and the detail entries of nodes and subtypes.</summary>
	public static class DetailProp
	{
		public const int _typedefID = 12536;
		public const int _ID = 1;
		public const int _PROPID = 261;
		public const int _CLASS = 1330;
		public const int _POLLREF = 1621;
		public const int _PROPNAME = 60301;
		public const int _VECTOROID = 60302;
		public const int _OPERATOR = 60303;
		public const int _SEVERITY = 60304;
	}

	/// <summary>Attributes of one threshold level of a detail property.</summary>
	public static class SeverityObject
	{
		public const int _SEVERITY = 60401;
		public const int _THRESHOLDVALUE = 60402;
	}

	/// <summary>Attributes of a group in the group buffer.</summary>
	public static class GroupObject
	{
		public const int _ID = 1;
		public const int _INNERORIGIN = 37204;
	}

	/// <summary>Columns of an archive row, as the archive helpers read them.</summary>
	public static class DataArchiveObject
	{
		public const int _TIMESTAMP = 1573;
		public const int _MINIMUM = 1792;
		public const int _MAXIMUM = 1793;
		public const int _AVG = 1794;
		public const int _SUM = 13583;
	}

	/// <summary>
	/// Netflow attribute ids and join handles; the code always casts them to int. The values line up
	/// with the literal ids that the netflow helpers of DsDataReader.HistorySums.cs and .NetflowDevelopment.cs use for the same
	/// rows (CompressRouterResult sums 13315 and groups by 1747 or 272).
	/// </summary>
	public enum NsAttributes
	{
		NS_ID = 1,
		NS_NAME = 16,
		NS_DESCR = 17,
		NS_TIME = 1573,
		NF_TIME = 1550,
		NS_PROTOCOL = 1747,
		NS_APPLICATION = 272,
		NS_ROUTER_REF = 17791,
		NODE_REF = 1569,
		HND_NODE = 1041,
		NF_OCTETS_MAX = 1042,
		NF_OCTETS_MIN = 1043,
		NF_OCTETS_SUM = 13315,
		NF_OCTETS_IN = 13316,
		NF_OCTETS_OUT = 13317,
		NF_INPUT_INT = 17806,
		NF_OUTPUT_INT = 17807,
		NF_IFINDEX = 1560,
		NF_APPPORT = 60601,
		NF_IFNAME = 60602,
		HND_NSPROTOCOL_NODE = 60603,
		HND_NFINTERFACE = 60604,
		HND_NFINTERFACE_REVERSE = 60605
	}

	/// <summary>Netflow object types; the code always casts them to int.</summary>
	public enum NsObjects
	{
		NSO_NODE = 8192,
		NSO_ROUTER = 8480,
		NSO_NFROUTER_INT = 17730,
		NSO_IP_PROTOCOL = 60651,
		NSO_APPLICATION = 60652,
		NSO_TCP_UDP = 60653,
		NSO_INTERFACE = 60654
	}
}
