namespace CALVENEX.RS.Extensions.Utilities
{
    /// <summary>
    /// Attribute ids of the discovery objects (top scans, their ranges and steps, monitor findings)
    /// and the two object types read with them. ID and NAME are the database's id (1) and name (16)
    /// properties; DESCRIPTION is its description string (1312). TOPINFO is the object type of a
    /// monitor finding; RANGE is the object type of the scan a finding is joined to through TOPSCAN.
    /// </summary>
    public static class ATTR
    {
        public const int ID = 1;
        public const int NAME = 16;
        public const int DESCRIPTION = 1312;
        public const int SITENAME = 39001;
        public const int ALIAS = 39002;
        public const int TOPSTATUSSTRING = 39003;
        public const int TOPSTARTTIME = 39004;
        public const int TOPSTOPTIME = 39005;
        public const int TOPINTERVAL = 39006;
        public const int TOPTYPE = 39007;
        public const int TOPRANGES = 39008;
        public const int TOPACTIONS = 39009;
        public const int RANGEABBR = 39010;
        public const int RANGEFIRSTADDRESS = 39011;
        public const int RANGELASTADDRESS = 39012;
        public const int RANGEIPADDRESS = 39013;
        public const int RANGEMASK = 39014;
        public const int TIMEOUTS = 39015;
        public const int ACTION = 39016;
        public const int ATTEMPTS = 39017;
        public const int ERRORS = 39018;
        public const int TOPSCAN = 39019;
        public const int DURATION = 39020;
        public const int TOPSTATUS = 39021;
        public const int IPADDRESS = 39022;
        public const int MANAGEDNODE = 39023;
        public const int INSTANCENAME = 39024;
        public const int TOPINFO = 39101;
        public const int RANGE = 28736;
    }

    public static class Search
    {
        public static class PROPS
        {
            public const int ID = 1;
        }
    }

    /// <summary>
    /// Object types of the monitoring database: NODE is the node type (8192) the readers query.
    /// </summary>
    public static class Model
    {
        public const int NODE = 8192;
    }

    /// <summary>
    /// Values of ATTR.TOPTYPE.
    /// </summary>
    public static class TopTypes
    {
        public const int DISCOVER = 1;
        public const int EXTRINSIC = 2;
    }

    /// <summary>
    /// Values of ATTR.RANGEABBR: a range from a first to a last address; any other value is a single address.
    /// </summary>
    public static class AbbrTypes
    {
        public const int IPBITRANGE = 1;
        public const int IPBITMASKRANGE = 2;
    }
}
