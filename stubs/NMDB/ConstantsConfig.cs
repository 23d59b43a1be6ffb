// Stand-in for the monitoring server client library's constants: the configuration side (buffer
// object types SBType, the report-scheduling model NMDBConst, poll types and states, the attribute
// ids of templates, thresholds, managed objects and global settings, and the policy-manager ids).
// Only the members the extension uses are declared. The *Attr ID members are 1 and the NAME members
// 16, as for every other object; every other value is a fixed choice of this stand-in.
namespace NMDB
{
	/// <summary>Object types of the configuration objects.</summary>
	public static class SBType
	{
		public const int POLLCONF = 61001;
		public const int THRESHOLD_INST = 61002;
	}

	/// <summary>Object types, object lists and attribute ids of the report-scheduling model.</summary>
	public static class NMDBConst
	{
		public const int nmot_ht_reports = 60901;
		public const int nmot_ht_reports_sched_has_gene_rep = 60902;
		public const int nmot_ht_reports_sched_has_param = 60903;
		public const int nmot_ht_reports_has_prov_formats = 60904;

		public const int obl_ht_reports_sched_has_gene_rep_contract = 60911;
		public const int obl_ht_reports_sched_has_gene_rep_has_param = 60912;
		public const int obl_ht_reports_has_prov_formats = 60913;

		public const int ap_owner_id = 60921;
		public const int ap_rep_report_ref = 60922;
		public const int ap_general_state_id = 60923;
		public const int ap_general_starttime = 60924;
		public const int ap_general_endtime = 60925;
		public const int ap_general_interval = 60926;
		public const int ap_general_realized = 60927;
		public const int ap_general_schedlastrun = 60928;
		public const int ap_general_schedinterval = 60929;
		public const int ap_general_scheduled = 60930;
		public const int ap_general_alias = 60931;
		public const int ap_string_value = 60932;
		public const int ap_format_pdf = 60941;
		public const int ap_format_mhtml = 60942;
		public const int ap_format_excel = 60943;
		public const int ap_format_image = 60944;
		public const int ap_format_rgbimage = 60945;
		public const int ap_format_xml = 60946;
		public const int ap_format_tiff = 60947;
		public const int ap_format_xls = 60948;
		public const int ap_format_csv = 60949;
	}

	/// <summary>Kind of a poll configuration; the report prints the member name.</summary>
	public enum PollType
	{
		CONFIGURATION = 1,
		TEMPLATE = 2
	}

	/// <summary>
	/// State of a poll configuration (PollConfAttr.STATUS); the templates report prints the name in lower case.
	/// 1 and 2 are the states that PollServer.getPolicyInfo counts as active and exceeded.
	/// </summary>
	public enum PollStatus
	{
		INACTIVE = 0,
		ACTIVE = 1,
		EXCEEDED = 2
	}

	/// <summary>Value of the global setting 1 (the availability check of polling); the settings report prints the name.</summary>
	public enum AV
	{
		PING = 1,
		SNMP = 2
	}

	/// <summary>Ids of global integer settings (the settings report reads ids 1, 18 to 24 and 26 by number).</summary>
	public static class GlobalIntAttr
	{
		public const int OBJECTMGR_PING_METHOD = 2;
		public const int OBJECTMGR_NODEID_TYPE = 3;
		public const int ALERT_MAX_ACTIONS = 4;
		public const int ALERT_LOG_RETENTION_DAYS = 5;
		public const int ALERTING_POLICY_TIMEOUT_OFFSET = 6;
	}

	/// <summary>Ids of global boolean settings.</summary>
	public static class GlobalBoolAttr
	{
		public const int OBJECTMGR_CLEANUP_HISTORY_DIRS = 1;
		public const int ALERT_LOG_TO_DB = 2;
	}

	/// <summary>Ids of global string settings.</summary>
	public static class GlobalStrAttr
	{
		public const int APP_UID = 1;
		public const int APP_MODE = 2;
	}

	/// <summary>Attributes of a node template.</summary>
	public static class ObjTemplateAttr
	{
		public const int ID = 1;
		public const int NAME = 16;
		public const int DESC = 61101;
		public const int TEMPLATE_ENABLED = 61102;
		public const int OBJ_TEMPLATE_ARR = 61103;
		public const int POLL_CONF_TEMPLATE_ARR = 61104;
		public const int NODE_GROUP_ARR = 61105;
		public const int NMCLASS_ARR = 61106;
	}

	/// <summary>Attributes of a class entry.</summary>
	public static class NmClassAttr
	{
		public const int ID = 1;
	}

	/// <summary>Attributes of a node-group entry.</summary>
	public static class NodeGroupAttr
	{
		public const int ID = 1;
	}

	/// <summary>Attributes of a managed-object group entry.</summary>
	public static class MoGroupAttr
	{
		public const int ID = 1;
	}

	/// <summary>Attributes of a managed-object template.</summary>
	public static class MoTemplateAttr
	{
		public const int ID = 1;
		public const int NAME = 16;
		public const int DESC = 61111;
		public const int TEMPLATE_ENABLED = 61112;
		public const int MO_TYPE = 61113;
		public const int POLL_CONF_TEMPLATE_ARR = 61114;
		public const int NMCLASS_ARR = 61115;
		public const int MO_GROUP_ARR = 61116;
	}

	/// <summary>Attributes of a managed-object type.</summary>
	public static class ManagedObjectAttr
	{
		public const int TYPE = 61121;
		public const int TYPE_NAME = 61122;
	}

	/// <summary>Attributes of a poll configuration.</summary>
	public static class PollConfAttr
	{
		public const int POLL_TYPE = 61131;
		public const int CAPTION = 61132;
		public const int COMMENT = 61133;
		public const int ALIAS = 61134;
		public const int STATUS = 61135;
	}

	/// <summary>Attributes every configuration member has.</summary>
	public static class ObjMemberAttr
	{
		public const int ID = 1;
	}

	/// <summary>Attributes of a threshold set and of a threshold instance.</summary>
	public static class ThresholdAttr
	{
		public const int NAME = 16;
		public const int THRESHOLD = 61141;
		public const int CONFIG_ID = 61142;
		public const int THRESHOLD_ITEM_ARR = 61143;
	}

	/// <summary>Attributes of one item of a threshold set.</summary>
	public static class ThresholdItemAttr
	{
		public const int TRIGGER_VALUE = 61151;
		public const int RESET_VALUE = 61152;
		public const int THRESHOLD = 61153;
		public const int SEVERITY = 61154;
		public const int INDEX = 61155;
	}

	/// <summary>Attributes of the objects of the global-settings buffer; the code always casts them to int.</summary>
	public enum ObjectProps
	{
		ID = 1,
		NAME = 16,
		PARENT = 36909,
		CLASSID = 61501
	}

	/// <summary>Limit attributes of the poll-server objects; the code always casts them to int.</summary>
	public enum AttrProps
	{
		POLLSERVER_TEMPLATE_POLL_LIMIT = 61511,
		POLLSERVER_LOGICALMO_LIMIT = 61512
	}

	/// <summary>Class ids of the poll-server objects; the code always casts them to int.</summary>
	public enum _classIds
	{
		POLLSERVER = 61521,
		SERVER_GLOBAL_INT = 61522
	}

	/// <summary>Attributes of the poll server's policy information; the code always casts them to int.</summary>
	public enum PolicyManagerAttributes
	{
		POLICY_TEMPLATEPOLLPOLICIES_ACTIVE = 61531,
		POLICY_TEMPLATEPOLLPOLICIES_EXCEEDED = 61532,
		POLICY_TEMPLATEPOLLPOLICIES_TOTAL = 61533,
		POLICY_ALLEXPLICITPOLICIES_TOTAL = 61534
	}
}
