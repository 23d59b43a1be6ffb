// Stand-in for RT.WMCL.AttrMap, the attribute map of the monitoring web client: property ids of poll items and of
// availability-state rows, and the values some of those properties take. Only the members src/ uses.
namespace RT.WMCL
{
	public static class AttrMap
	{
		// Properties of a poll item (shared buffer "SharedBufferServerPoll").

		/// <summary>The poll item's id (property 1).</summary>
		public const int APAP_IDENT = 1;

		/// <summary>The id of the node the poll item belongs to (int).</summary>
		public const int APAP_HOST_ID = 37113;

		/// <summary>The classification of the poll item (int; APCT_*).</summary>
		public const int APAP_CLASSIFY = 37116;

		/// <summary>Whether the poll item is the node's ICMP (ping) poll (bool).</summary>
		public const int APAP_NODE_ICMP_ENABLED = 37117;

		/// <summary>The value type of a threshold definition in a poll item's lists 1564 / 12343 (int; APVT_* or 1597).</summary>
		public const int APAP_VALTYPE = 1565;

		// Values of APAP_CLASSIFY.

		public const int APCT_RESPONSE_TIME = 1;

		// Values of APAP_VALTYPE. The health code takes them as the property id of the item's samples, so they are
		// property ids: 29 the state value, 420 the state string (the ids getPropertyIdentListbyNodeId pairs with
		// these items).

		public const int APVT_STATE = 29;
		public const int APVT_STATESTR = 420;

		// Query types of a poll item: values of property 37115 (APQT_HOST .. APQT_INTERFACE) and of 262 (APQT_PORT_ADAP).

		public const int APQT_HOST = 1;
		public const int APQT_PROCESSOR = 2;
		public const int APQT_PROCESSOR_MEM = 3;
		public const int APQT_INTERFACE = 4;
		public const int APQT_PORT_ADAP = 5;

		// Properties of an availability-state row (NMDB.CSlmAvail.GetAvailStates), as the report code reads them.

		/// <summary>The state (int).</summary>
		public const int CSLM_DTX_STATE = 1394;

		/// <summary>The start of the state period (DateTime, UTC).</summary>
		public const int CSLM_DTX_AVAILFROM = 1633;

		/// <summary>The end of the state period (DateTime, UTC).</summary>
		public const int CSLM_DTX_AVAILTO = 1634;
	}
}
