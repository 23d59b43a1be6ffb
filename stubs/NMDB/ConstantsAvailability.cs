// Stand-in for the monitoring server client library's constants: the enums of the availability and
// SLM part (property ids PROPT, object types OTYPE and ObjectType, availability levels AVOT, the
// availability modes and the state codes of polls and nodes).
// Only the members the extension uses are declared. Where the extension reads the same property or
// object type by a literal id, that id is used; every other value is a fixed choice of this stand-in.
namespace NMDB
{
	/// <summary>Property ids of the availability objects; the code always casts them to int.</summary>
	public enum PROPT
	{
		pt_id = 1,
		pt_weight = 1592,
		pt_time = 1573,
		pt_poll_id = 1752,
		pt_name = 1330,
		pt_p_name = 1329,
		pt_instance = 36969,
		pt_alias = 36968,
		pt_type = 1537,
		pt_criticality = 1418,
		pt_parent_grp = 1589,
		pt_descr = 37025,
		pt_contact = 37026,
		pt_location = 37028,
		pt_table_hist = 60701,
		pt_priority = 60702,
		pt_quantity = 60703,
		pt_ordinal = 60704,
		pt_collect = 60705,
		pt_members = 60706,
		pt_device = 60707,
		pt_avail_mode = 60708,
		pt_hl_alarm = 60709
	}

	/// <summary>Object types; the code always casts them to int.</summary>
	public enum OTYPE
	{
		ot_node = 8192,
		ot_group = 8224,
		ot_poll = 8320,
		ot_hinfo = 60751
	}

	/// <summary>
	/// Object types of the database model read by DsDataReader.SlmAndHealthDetail.cs; the code always casts them to
	/// int.
	/// </summary>
	public enum ObjectType
	{
		NODE = 8192,
		POLL = 8320,
		/// <summary>A poll's managed object as the health report reads it: the poll object itself in the poll shared
		/// buffer (its ids are those of CSlmAvail's poll level), so the same type as POLL.</summary>
		POLLMO = 8320,
		POLLSTAT = 60802,
		TAGDEF = 60803
	}

	/// <summary>
	/// Object levels of the availability calculation (CSlmAvail): 1 group, 2 node, 3 poll, 5 managed
	/// object.
	/// </summary>
	public enum AVOT
	{
		xo_static_group = 1,
		AVOT_NODE = 2,
		AVOT_POLLITEM = 3,
		xo_poll = 3
	}

	/// <summary>How a node's availability is computed.</summary>
	public enum AVAILMODE
	{
		AVAIL_NODE_SNMP = 1,
		av_correlated = 2
	}

	/// <summary>Availability state of a poll item: 0 down (counted as downtime), 2 unmanaged (maintenance).</summary>
	public enum AVSTATE_POLL
	{
		DOWN = 0,
		NORMAL = 1,
		UNMANAGED = 2,
		ALERT = 3
	}

	/// <summary>Availability state of a node, on the same codes as AVSTATE_POLL.</summary>
	public enum AVSTATE_NODES
	{
		NODE_SEVERITY_DOWN = 0,
		NODE_SEVERITY_NORMAL = 1,
		NODE_SEVERITY_UNMANAGED = 2,
		NODE_SEVERITY_ALERT = 3
	}
}
