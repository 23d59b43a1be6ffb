/*
 * Defines integer ids for object types (the O_ names) and for properties or columns (the P_
 * names), plus small code sets for status levels, comparison operators and modes. All of them are
 * public int constants; the class has no state or methods, so nothing here runs or needs a call
 * order. Const values are copied into code compiled against them, so another assembly only sees a
 * changed value after it is rebuilt. Several names share a value, so a bare int cannot always show
 * which constant it came from.
 */
namespace CALVENEX.RS.Extensions.DataExtensions{
	public class CinemaOTNode {
		// NMM Extensions
		public const int O_AGTNETFLOWROUTERTRAFFIC = 0x453C;	// NMM2.AgtNetflowRouter	-->RouterTraffic
		public const int O_AGTNETFLOW = 0x453B;					// NMM2.AgtNetflow			-->Netflow
		public const int O_AGTNETFLOWAPP = 0x4540;				// NMM2.AgtNetflowApp		-->Netflow Application
		public const int O_INVPROTOCOLDESCR = 0x453D;			// NMM2.InvProtocolDescr	-->Protocol
		public const int O_INVPORTDESCR = 0x4534;				// NMM2.InvPortDescr		-->Portinfo

		// TGNMDBLib_tLib
		// tGNM.tNode
		public const int P_ID = 0x01;				// <-- "ID"			Integer
		public const int P_NODE = 0x600;			// <-- "Parent"		Integer
		public const int P_NETFLOWREF = 0x4586;		// <-- "NetflowRef" Integer ObjectId of AgtNetflow, ObjectId of AgtNetflowRouter
		/// <summary>
		/// The eight byte ids run without gaps from 0x0411 to 0x0418, one for each byte index 0 to
		/// 7 named in their trailing notes. So P_1 + i gives the id for byte i; for example, 0x0411
		/// + 3 = 0x0414 = P_4. Renumbering any one of them breaks that arithmetic.
		/// </summary>
		public const int P_1	= 0x0411;		// <-- "Byte[ 0 ]"	Integer
		public const int P_2	= 0x0412;		// <-- "Byte[ 1 ]"	Integer
		public const int P_3	= 0x0413;		// <-- "Byte[ 2 ]"	Integer
		public const int P_4	= 0x0414;		// <-- "Byte[ 3 ]"	Integer
		public const int P_5	= 0x0415;		// <-- "Byte[ 4 ]"	Integer
		public const int P_6	= 0x0416;		// <-- "Byte[ 5 ]"	Integer
		public const int P_7	= 0x0417;		// <-- "Byte[ 6 ]"	Integer
		public const int P_8	= 0x0418;		// <-- "Byte[ 7 ]"	Integer
		/// <summary>
		/// This id and P_FRAMES are written in decimal, unlike their neighbours. 13315 is 0x3403,
		/// directly below P_OCTETS_IN (0x3404) and P_OCTETS_OUT (0x3405), and 13318 is 0x3406.
		/// </summary>
		public const int P_OCTETS = 13315;
		public const int P_FRAMES = 13318;
		public const int P_FLOWCOUNT = 0x4592;
		public const int P_TIME = 0x060E;				// <-- "Time"		UnsignedInteger
		public const int P_TIMESTAMP = 0x0625;	// <-- "TimeStamp"	UnsignedInteger
		public const int P_ROUTERID = 0x457F;
		public const int P_ROUTERNAME = 0x457E;
		public const int P_NETFLOWVERSION = 0x4582;
		public const int P_PROTOCOL= 0x06d3;
		public const int P_APPLICATION = 0x0110;
		public const int P_PORT = 0x062E;

		public const int P_OCTETS_IN = 0x3404;
		public const int P_OCTETS_OUT = 0x3405;

		// tGNM.tObject
		public const int P_NAME = 0x0010; //16
		public const int P_DESCR = 0x0011; //17
		public const int P_ICON = 0x0602; //1538

		// NMM2.AgtNetflowInterfaces
		public const int O_AGTNETFLOWINTERFACES = 0x4542;
		public const int O_SUBTYPE = 0x2120;
		public const int O_INVHWPORT = 0x4537;  // NMM2.InvHWPort
		public const int P_SUBTYPE = 0x0621;  //1569
		public const int P_INTERFACE1 = 0x458E;//17806
		public const int P_INTERFACE2 = 0x458F;//17807
		public const int P_INTERFACE = 0x0618;
		public const int P_AUTONAME	= 0x06C6;  //1734
		public const int P_SUBNET = 0x458D;  //17805

		// tGNM.tNodeGroup


		public const int P_GROUP_IDS = 0x902E;
		public const int O_NODEGROUPNODE = 0x2040;
		/// <summary>
		/// This has the same value as O_GROUP (0x2020) below, so both names resolve to one id. A
		/// switch cannot list both as case labels, because C# rejects duplicate case constants.
		/// </summary>
		public const int O_NODEGROUP = 0x2020;
		public const int P_OBJECTID = 0x0639;
		public const int P_GROUP = 0x0560;
		public const int P_OBJECTTYPE = 0x063A;
		public const int GROUP_OT_POLL = 0x0004;

		public const int P_POLLING_TYPE = 0x2174;
		public const int P_RESPONSETIME = 0x063D;

		public const int O_HVALUES = 0x30F8;
		public const int O_DYNAMIC_PROP = 0x40;
		public const int P_PROPERTY = 0x0105;
		public const int P_POLL = 0x0655;
		public const int P_PARENT = 0x0635;

		public const int P_POSITION = 0x0550;
		/// <summary>
		/// These ids are also in decimal: 1418 is 0x058A, and 1592 is 0x0638, one below P_OBJECTID
		/// (0x0639).
		/// </summary>
		public const int P_NUMBER = 1418;
		public const int P_WEIGHT = 1592;
		public const int P_SYSINFO = 0x2011;
		public const int P_CONTACT = 0x2155;
		public const int P_LOCATION = 0x0558;

		public const int O_POLL = 0x2080;
		public const int O_INVLICENSES = 0x4520;

		public const int P_TITLE = 0x0532;
		public const int P_EFF_INTERVAL = 0x906A;
		public const int P_TYPE = 0x0106; //262

		public const int P_NODE_TITLE = 0x9100;

		// tGNM.tERMReport
		public const int O_ERMREPORTPAR = 0x25d9;
		public const int O_ERMREPORTRUNPAR = 0x2512;
		public const int O_ERMREPORTRUN = 0x2511;
		public const int O_ERMREPORTIMAGE = 0x25d7;
		// tGNM.tERMReportPar
		public const int P_REPORTEXE = 0x25A3;
		public const int P_REPORT = 0x25A4;
		public const int P_REPORTREF = 0x2565;
		// tGNM.tERMReportImage
		public const int P_KEYNAME = 0x274E;
		// tGNM.tERMReportRunPar
		public const int P_REPORTLAYOUTPROFILEREF = 0x287a;
		// tGNM.tERMParameter
		public const int P_VALUE = 0x0520;
		// tGNM.tERMReportLayoutProfile
		public const int P_DATA = 0x2810;


		#region Constants for OIDs
		// OIDs are calculated using P_CLASS and P_OBJECTID

		// O_NODE = P_CLASS_NODE
		public const int O_NODE = 0x2000;
		// O_GROUP = P_CLASS_GROUP
		public const int O_GROUP = 0x2020;
		// O_USER = P_CLASS_USER
		public const int O_USER = 0x2500;
		#endregion

		// Columns
		public const int P_CLASS_AS_STRING = 0x9005;
		public const int P_STATUS = 0x605; //1541
		public const int P_POLL_ADDRESSES_AS_STRING = 0x9032;
		public const int P_POLL_IP_ADDRESSES_AS_STRING	= 0x9034;
		public const int P_POLL_MAC_ADDRESSES_AS_STRING	= 0x9036;
		
		public const int ERM_P_ROOT = 0x259F;
		
		public const int ERM_P_USERREF = 0x250C;
		
		public const int ERM_P_REPORTEXE = 0x25A3;
		public const int ERM_P_USERLEVEL = 0x2544;
		
		public const int P_ERM_GROUP_IDS = 0x902F;
		public const int P_PARENT_NAMES = 0x902D;
		public const int P_SYSDESCR			= 0x90A1; //37025
		public const int P_SYSCONTACT			= 0x90A2; //37026
		public const int P_SYSLOCATION		= 0x90A4; //37028
		public const int P_CLASS = 0x0601;
		public const int P_POLL_GROUP_IDS = 0x9154;

		// Join-Columns
		public const int P_STATUSPOLL = 0x2082;		// tGNM.tPoll StatusPoll
		public const int P_SUBTYPE_TITLE = 0x90FF;	// tGNM.tNode SubType
		public const int P_SUBTYPE_TYPE = 0x90FB;	// tGNM.tNode SubType
		public const int P_NODE_NAME = 0x9068;  	// tGNM.tNode
		public const int P_SUBTYPE_NAME = 0x9069;  	// tGNM.tNode SubType
		public const int P_SUBTYPE_AS_STRING			= 0x90E2;
		public const int P_AVAILMODE	= 0x2189;
		// AvailMode :
		public const int AVAILMODE_CORR = 0x02;
		
		public const int ID_TYPE_NODE = 0x02;

		public const int P_GE_NODE = 0x2181;
		public const int P_GE_SUBTYPE = 0x2180;



		public const int O_CLASS_PROPERTY =	0x6100;

		public const int O_HPROPERTIES = 0x30FC;
		public const int P_HPROPERTIES = 0x3037;

		public const int P_UNIT		= 0x064D;  //1613
		public const int P_THRESHOLD = 0x061c; //1564
		public const int P_OPERATION = 0x6108; //24840
		public const int P_ITEMS				 = 0x3035;
		public const int P_PRIORITY	 = 0x0613; //1555
		public const int P_LOWTHRESHOLD		= 0x061d; //1565
		public const int P_HIGHTHRESHOLD= 0x061e; //1566
		public const int P_PROPERTY_AS_STRING	= 0x9166; //37222
		/// <summary>
		/// The levels run from 0 to 7 with no gaps, so each value equals the digit in its name:
		/// LEVEL0_NONE is 0 and LEVEL7_INFORMATIONAL is 7.
		/// </summary>
		public const int LEVEL0_NONE		 = 0x00; //0
		public const int LEVEL1_FATAL		 = 0x01; //1
		public const int LEVEL2_CRITICAL = 0x02; //2
		public const int LEVEL3_MINOR		 = 0x03; //3
		public const int LEVEL4_WARNING	 = 0x04; //4
		public const int LEVEL5_HARMLESS = 0x05; //5
		public const int LEVEL6_NORMAL		= 0x06; //6
		public const int LEVEL7_INFORMATIONAL	= 0x07; //7

		/// <summary>
		/// The operator codes also run from 0 to 7, in pairs where the inclusive or negated form
		/// comes right after its base. For example, OPERATOR_GREATER is 0 and
		/// OPERATOR_GREATER_EQUAL is 1; OPERATOR_LIKE is 6 and OPERATOR_NOT_LIKE is 7.
		/// </summary>
		public const int OPERATOR_GREATER			= 0x00; //0
		public const int OPERATOR_GREATER_EQUAL	= 0x01; //1
		public const int OPERATOR_LESS				 = 0x02; //2
		public const int OPERATOR_LESS_EQUAL		 = 0x03; //3
		public const int OPERATOR_EQUAL					 = 0x04; //4
		public const int OPERATOR_UNEQUAL			 = 0x05; //5
		public const int OPERATOR_LIKE					 = 0x06; //6
		public const int OPERATOR_NOT_LIKE			 = 0x07; //7
		
		public const int P_COLOR = 0x06A0;

		/// <summary>
		/// These follow P_REPORTREF (0x2565) as 0x2566 and 0x2567, so the three ids are adjacent.
		/// </summary>
		public const int P_PARNAME = 0x2566;
		public const int P_PARVALUE = 0x2567;
	}
}
