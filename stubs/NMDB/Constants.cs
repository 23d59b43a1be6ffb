// Stand-in for the monitoring server client library's constants: the general property names and ids
// (AttrID, AttrProp), the severity and threshold-operator enums, the small value types and the
// constant holders used by single callers (NmCl_DisplayRangeManager, Nmbbcmdefs, NCC, CV).
// Only the members the extension uses are declared. Where the extension's code fixes a value
// (a literal id read for the same property, or a helper comparing against a literal), that value is
// kept; every other value is a fixed choice of this stand-in.
namespace NMDB
{
	/// <summary>
	/// Property names of the server's named properties. They are strings: the code mixes them with
	/// the DsDBConstants strings in one property list, and those constants repeat several of them
	/// (NM_PROP_ID = "NM.ID", NM_PROP_OBJECT_NAME = "NM.Object.Name").
	/// </summary>
	public static class AttrID
	{
		public const string NM_PROP_ID = "NM.ID";
		public const string NM_PROP_NAME = "NM.Name";
		public const string NM_PROP_DESC = "NM.Description";
		public const string NM_PROP_MO_TITLE = "NM.MO.Title";
		public const string NM_PROP_NODE_ID = "NM.Node.ID";
		public const string NM_PROP_OBJECT_TYPE = "NM.Object.Type";
		public const string NM_PROP_OBJECT_NAME = "NM.Object.Name";
		public const string NM_PROP_OBJ_TYPE = "NM.Obj.Type";
		public const string NM_PROP_TIME = "NM.Time";
		public const string NM_PROP_PERMISSIONS = "NM.Permissions";
		public const string NM_PROP_GROUP_PATH = "NM.Group.Path";
		public const string NM_PROP_OWNER = "NM.Owner";
		public const string NM_PROP_SEVERITY = "NM.Severity";
		public const string NM_PROP_TYPE = "NM.Type";
		/// <summary>
		/// The status code of an event (an int), which the event query filters on; the status text that the
		/// events report shows is the string property "NM.Event.Status" (DsDBConstants.NM_PROP_EVENT_STATUS).
		/// </summary>
		public const string NM_PROP_EVENT_STATUS = "NM.Event.Status.Code";
		public const string NM_PROP_PROPERTY_VALUE = "NM.Property.Value";
		public const string NM_PROP_RAW_VALUE = "NM.Raw.Value";
		public const string MSG_PROP_MO_CLASS_ID = "MSG.MO.Class.ID";
		public const string MSG_PROP_PROPERTY_LABEL = "MSG.Property.Label";
		public const string XML_PROP_MO_OBJECT_TYPE_LABEL = "XML.MO.ObjectType.Label";
	}

	/// <summary>
	/// Numeric property ids. They are int constants: the node code puts them into a ValueType[]
	/// property list, and the netflow code casts them to PropIndex_t.
	/// </summary>
	public static class AttrProp
	{
		/// <summary>The property-list mode that Node.cs passes first to Props; not a property.</summary>
		public const int NORMAL = 0;

		public const int eId = 1;
		public const int eName = 16;
		public const int eDescrString = 1312;
		public const int ePropAobjLst = 1041;
		public const int eStartTimeUTC = 1573;
		public const int eSysCatTimeSeconds = 1550;
		public const int eNmsType = 60001;

		// Properties of a node in the node buffer. Where other code reads the same node property
		// by a literal id, that id is used.
		public const int ID = 1;
		public const int NAME = 1330;
		public const int CLASS = 36869;
		public const int ADDRESS = 36914;
		public const int IP_ADDRESS = 36916;
		public const int DESCRIPTION = 37025;
		public const int GROUP_REF_LIST = 36910;
		public const int GROUP_PARENT_LIST = 36908;
		public const int TITLE = 60002;
		public const int GROUP_MEMBERSHIP = 60003;
		public const int ALT_ADDRESS = 60004;
		public const int MAC_ADDRESS = 60005;
		public const int GROUP_MEMBERSHIP_LIST = 60006;
		public const int GROUP_REF = 60007;
		public const int CLASS_LIST = 60008;
	}

	/// <summary>
	/// Severity levels. The SEV_* scale is 0 none, 1 fatal, 2 critical, 3 minor (also shown as
	/// informational), 4 warning, 5 harmless, 6 normal, 7 informative; the other names share that
	/// scale (a lower number is more severe), so that SEV_NORMAL is one of the health keys
	/// NA, OK, WARNING, MINOR, MAJOR, CRITICAL, and the template colours match the event colours.
	/// The members are declared in value order with the SEV_* name first, so that a printed value
	/// (the event priority column) shows the SEV_* name.
	/// </summary>
	public enum SEVERITY
	{
		SEV_NONE = 0,
		SEV_FATAL = 1,
		CRITICAL = 1,
		SEV_CRITICAL = 2,
		MAJOR = 2,
		SEV_MINOR = 3,
		SEV_INFO = 3,
		MINOR = 3,
		SEV_WARNING = 4,
		WARNING = 4,
		INFORMATIONAL = 4,
		SEV_HARMLESS = 5,
		FATAL = 5,
		SEV_NORMAL = 6,
		OK = 6,
		NORMAL = 6,
		SEV_INFORMATIVE = 7,
		NA = 7,
		UNKNOWN = 7,
		SEV_UNKNOWN = 8
	}

	/// <summary>Threshold operator; the code uses only the numbers (0 &gt;, 1 &gt;=, 2 &lt;, 3 &lt;=, -1 none).</summary>
	public enum OPERATOR
	{
	}

	/// <summary>
	/// Kind of object in the change history (property 1832 of an entry, the kind a history query is for). The
	/// code casts numbers to it and prints the member name; 1 groups and 2 nodes are the run parameter obj_type's
	/// values (getInventoryCaption), 0 stands for any kind in a filter.
	/// </summary>
	public enum SB_CHANGE_HIST_OBJ_TYPE
	{
		All = 0,
		Group = 1,
		Node = 2,
		ManagedObject = 3
	}

	/// <summary>A duration value; the code stores (DURATION)0 as an archive-view parameter.</summary>
	public enum DURATION
	{
	}

	/// <summary>Properties of the display-range objects (type 9789), as read back by the display-range code.</summary>
	public static class NmCl_DisplayRangeManager
	{
		public const int DISPLAYRANGE_FROM = 10536;
		public const int ASSOCIATEDPROPERTYID = 10539;
	}

	/// <summary>Object definitions of the dynamic-registration buffer.</summary>
	public static class Nmbbcmdefs
	{
		public enum DefObjType
		{
			DynRegBBcId = 60011
		}
	}

	/// <summary>Reserved object ids: eOidAll stands for "every object" and is no real object.</summary>
	public enum RbOid
	{
		eOidAll = 0
	}

	/// <summary>Index options of a shared object filter, typed as the index parameters they are passed for.</summary>
	public static class NCC
	{
		public const SORT NM_OIX_ORDERD = (SORT)1;
		public const NATIVE.SORT NM_OIX_NATIVESORT = (NATIVE.SORT)1;
	}

	/// <summary>Poll constant values.</summary>
	public static class CV
	{
		/// <summary>The value of the poll's enabled property (8564) for an operational poll; other code compares 8564 with 2.</summary>
		public const int POLLTYPE_OPERATIONAL = 2;
	}
}
