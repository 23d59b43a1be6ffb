// Stand-in for the monitoring server client library's constants: the HyNetMan attribute-index enums of
// the discovery (top scan) configuration and of the licence buffer. The code always casts them to int.
// Only the members the extension uses are declared; the values are fixed choices of this stand-in.
// hiconfType_vai_ObjectId_vai has the same value in HICONF_ai and HICONF_LicensedProducts_ai: it is
// the one object-id attribute of every configuration object.
namespace HyNetMan
{
	/// <summary>Attributes of a top scan.</summary>
	public enum HITOPSCAN_ai
	{
		hitopscanDefaultHICONF_vai = 62001,
		hiconfBase_vai_BaseType_vai = 62002
	}

	/// <summary>Attributes of a discovery configuration.</summary>
	public enum HICONF_ai
	{
		hiconfType_vai_ObjectId_vai = 62100,
		HICONF_SNMPGetCommunities_vai = 62101,
		HICONF_SNMPTimeout_vai = 62102,
		HICONF_SNMPRetries_vai = 62103,
		HICONF_PingTimeout_vai = 62104,
		HICONF_PingRetries_vai = 62105,
		HICONF_PingRequest_vai = 62106,
		HICONF_MaxReq_vai = 62107,
		HICONF_PingsAtTime_vai = 62108,
		HICONF_MaximumRequestDuration_vai = 62109,
		HICONF_SNMPDetectV2_vai = 62110,
		HICONF_SNMPDetectV3_vai = 62111,
		HICONF_WMIDetect_vai = 62112
	}

	/// <summary>Base types of a top scan.</summary>
	public enum TOPSCANBASETYPE
	{
		TopScanBaseType_DefaultHICONF_vai = 1
	}

	/// <summary>Sub-lists of the poll server's top-scan buffer.</summary>
	public enum PS_ai
	{
		psTopSharedScan_vai = 62301
	}

	/// <summary>Attributes of a licensed product.</summary>
	public enum HICONF_LicensedProducts_ai
	{
		hiconfType_vai_ObjectId_vai = 62100,
		HICONF_LicensedProducts_Product_vai = 62201,
		HICONF_LicensedProducts_NumberOfNodes_vai = 62202,
		HICONF_LicensedProducts_LicenseNumber_vai = 62203,
		HICONF_LicensedProducts_SystemCode_vai = 62204
	}
}
