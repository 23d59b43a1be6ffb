/*
 * Loads event-log entries from the event shared-buffer server for the reader's UTC time window and
 * an optional list of status ids, and turns each into an Event with a local timestamp, a masked
 * severity, a formatted priority text and a display colour. getEvents runs the query and calls the
 * static severity helpers, which work on the low four bits of a severity id. Errors are written to
 * the reader's log file and then thrown again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NMDB;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    /// <summary>
    /// Holder for one event's values; every property is a plain get and set except Site.
    /// </summary>
    class Event
    {
        private int _id;
        private DateTime _timestamp;
        private SEVERITY _priority;
		private string _priorityString;
		private string _color;
        private string _type;
		private string _objectType;
		private string _objectName;
		private string _shortMessage;
		private int _filterId;
		private string _subObjectType;
		private string _subObject;
		private string _assignedUser;
		private string _lockStatus;
		private string _eventStatus;
		private string _logStatus;
		private string _effStatus;
		private string _site;
		private string _address;
		public int Id
		{
		    get {return _id;}
		    set {_id = value;}
		}
		public DateTime Timestamp
		{
		    get {return _timestamp;}
		    set {_timestamp = value;}
		}
		public SEVERITY Priority
		{
		    get {return _priority;}
		    set {_priority = value;}
		}
		public string PriorityString
		{
		    get {return _priorityString;}
		    set { _priorityString = value; }
		}
		public string Color
        {
            get { return _color; }
            set { _color = value; }
        }
		public string Type
		{
		    get {return _type;}
		    set {_type = value;}
		}
		public string ObjectType
		{
		    get {return _objectType;}
		    set {_objectType = value;}
		}
		public string ObjectName
		{
		    get {return _objectName;}
		    set {_objectName = value;}
		}
		public string ShortMessage
		{
		    get {return _shortMessage;}
		    set {_shortMessage = value;}
		}
		public int FilterId
		{
		    get {return _filterId;}
		    set {_filterId = value;}
		}
		public string SubObjectType
		{
		    get {return _subObjectType;}
		    set {_subObjectType = value;}
		}
		public string SubObject
		{
		    get {return _subObject;}
		    set {_subObject = value;}
		}
		public string AssignedUser
		{
		    get {return _assignedUser;}
		    set {_assignedUser = value;}
		}
		public string LockStatus
		{
		    get {return _lockStatus;}
		    set {_lockStatus = value;}
		}
		public string EventStatus
		{
		    get {return _eventStatus;}
		    set {_eventStatus = value;}
		}
		public string LogStatus
		{
		    get {return _logStatus;}
		    set {_logStatus = value;}
		}
		public string EffStatus
		{
		    get {return _effStatus;}
		    set {_effStatus = value;}
		}
		public string Site
		{
		    get {
		        // Only String.Empty is tested, so an empty site reads back as "Local" while null
		        // is returned as null.
		        if (_site == String.Empty)
		            return "Local";
		        return _site;
		    }
		    set {_site = value;}
		}
		public string Address
        {
            get {return _address;}
            set {_address = value;}
        }
        #region Static Methods

		/// <summary>
		/// Sends one query that combines a range on NM.Time with an event-status condition, then
		/// maps each returned object field by field, keeping the order get_objects returns. The
		/// casts are strict, so one event with a missing int or DateTime value aborts the whole
		/// call.
		/// </summary>
		internal static List<Event> getEvents(DsDataReader dataReader)
		{
		    try
		    {
		        List<Event> events = new List<Event>();

		        // Connect to EventLogSharedBufferServer
		        SharedBuffer sb = SharedBufferFactory.connect(dataReader.srv, DsDBConstants.SERVER_EVENTLOG);

		        // create an AttrGetFilter which specifies the properties to send from the server
                AttrGetFilter filter = new AttrGetFilter();
                filter.Props(AttrID.NM_PROP_TIME,
                             AttrID.NM_PROP_PERMISSIONS,
                             AttrID.NM_PROP_GROUP_PATH,
                             AttrID.NM_PROP_OWNER,
                             AttrID.NM_PROP_SEVERITY,
                             AttrID.NM_PROP_TYPE,
                             AttrID.NM_PROP_OBJECT_TYPE,
                             AttrID.NM_PROP_OBJECT_NAME,
                             DsDBConstants.NM_PROP_SHORT_MESSAGE,
                             DsDBConstants.NM_PROP_FILTER_ID,
                             DsDBConstants.MP_PROP_SUBOBJECT_TYPE,
                             DsDBConstants.NM_PROP_SUBOBJECT,
                             DsDBConstants.NM_PROP_ASSIGNED_USER,
                             DsDBConstants.NM_PROP_LOCK_STATUS,
                             DsDBConstants.NM_PROP_EVENT_STATUS,
                             DsDBConstants.NM_PROP_LOG_STATUS,
                             DsDBConstants.NM_PROP_EFFECTIVE_STATUS,
                             DsDBConstants.EXT_PROP_SITE,
                             DsDBConstants.NM_PROP_ADDRESS,
                             AttrID.NM_PROP_ID,
                             DsDBConstants.EXP_PROP_OCC_TIME,
                             DsDBConstants.NM_PROP_OCCURRENCE_COUNT,
                             DsDBConstants.NM_PROP_PRIVATE_KEY);
                // create an AttrCndFilter for the AttrGetFilter
                AttrCndFilter condition = new AttrCndFilter();
                // time range to search for
                condition[AttrID.NM_PROP_TIME].range(dataReader.StartTimeUtc, dataReader.EndTimeUtc);
                
                // Get Parameter
                string eventStatusString = "";
                // Status ids collect in this AttrVector, which becomes the eq operand below; with
                // an empty parameter the vector stays empty and is still used in the condition.
                AttrVector eventStatus = new AttrVector();
                // getRunParameter fills eventStatusString through its out parameter, looked up by
                // the EventStatus name in the reader's pParamList.
                dataReader.getRunParameter(DsDBConstants.DS_PROP_EVENT_STATUS, out eventStatusString, dataReader.pParamList);
                if (eventStatusString != "")
                {
                    foreach (string it in eventStatusString.Split(','))
                    {
                        // Each part is trimmed before conversion, so "1, 2 ,3" gives 1, 2 and 3; a
                        // non-numeric or empty part, as in "1,,2", makes Convert.ToInt32 throw
                        // FormatException, which the catch below logs and rethrows.
                        eventStatus.Add(Convert.ToInt32(it.Trim()));
                    }
                }
                AttrCndFilter statusCondition = new AttrCndFilter();
                statusCondition[AttrID.NM_PROP_EVENT_STATUS].eq(eventStatus);

                // AND joins the status condition onto the time range, so a returned event has to
                // meet both.
                condition = condition.AND(statusCondition);

		        // connect to SBS and get events
		        AttrVector eventObjects = sb.get_objects(filter, condition);
                foreach (AttrObject e in eventObjects)
                {
                    // The severity attribute is read three times: Priority and Color use it masked
                    // with 0xf, which keeps the low four bits, while PriorityString gets the
                    // unmasked value so SeverityIdToString can see its sign. A raw value of -12
                    // gives Priority 4 and a PriorityString beginning with "S4".
                    Event ev = new Event()
                    {
                        Id = (int)e[AttrID.NM_PROP_ID],
                        Timestamp = dataReader.currentTimeZone.ToLocalTime((DateTime)e[AttrID.NM_PROP_TIME]),
                        Priority = ((SEVERITY)((int)e[AttrID.NM_PROP_SEVERITY] & 0xf)),
                        PriorityString = SeverityIdToString((int)e[AttrID.NM_PROP_SEVERITY]),
                        Color = getSeverityColor((SEVERITY)((int)e[AttrID.NM_PROP_SEVERITY] & 0xf)),
                        Type = (string)e[AttrID.NM_PROP_TYPE],
                        ObjectType = (string)e[AttrID.NM_PROP_OBJECT_TYPE],
                        ObjectName = (string)e[AttrID.NM_PROP_OBJECT_NAME],
                        ShortMessage = (string)e[DsDBConstants.NM_PROP_SHORT_MESSAGE],
                        FilterId = (int)e[DsDBConstants.NM_PROP_FILTER_ID],
                        SubObjectType = (string)e[DsDBConstants.MP_PROP_SUBOBJECT_TYPE],
                        SubObject = (string)e[DsDBConstants.NM_PROP_SUBOBJECT],
                        AssignedUser = (string)e[DsDBConstants.NM_PROP_ASSIGNED_USER],
                        LockStatus = (string)e[DsDBConstants.NM_PROP_LOCK_STATUS],
                        EventStatus = (string)e[DsDBConstants.NM_PROP_EVENT_STATUS],
                        LogStatus = (string)e[DsDBConstants.NM_PROP_LOG_STATUS],
                        EffStatus = (string)e[DsDBConstants.NM_PROP_EFFECTIVE_STATUS],
                        Site = (string)e[DsDBConstants.EXT_PROP_SITE],
                        Address = (string)e[DsDBConstants.NM_PROP_ADDRESS]
                    };
                    events.Add(ev);
                }
                return events;
            }
            catch (Exception ex)
            {
                // Logs the full exception text under the reader's log category with "getEvents" as
                // the source, so the failure is recorded before the caller receives it.
                dataReader.logfile.errorLog(ex.ToString(), dataReader.LOG_CAT, "getEvents", 0);
                throw ex;
            }
        }
        /// <summary>
        /// Builds prefix, level and name: negative ids get "S", zero and positive ids get "P", and
        /// the level is id &amp; 0xf. For id 4 the result is "P4 / " followed by getName's text for
        /// level 4; for -12, since -12 &amp; 0xf is 4, it is "S4 / " with the same name.
        /// </summary>
        internal static string SeverityIdToString(int id)
        {
            string severityType = "";
            SEVERITY severity = (SEVERITY)(id & 0xf);

            if (id < 0)
                severityType = "S";
            else
                    severityType = "P";

            return String.Format("{0}{1} / {2}", severityType, ((int)severity).ToString(), getName(severity));
        }
        /// <summary>
        /// Maps a severity to a hex colour string for display; SEV_NONE and any value without its
        /// own case fall through to "White".
        /// </summary>
        internal static string getSeverityColor(SEVERITY severity)
        {
            switch (severity)
            {
                case SEVERITY.SEV_NORMAL:       //0x06
                    return "#56C856";
                case SEVERITY.SEV_HARMLESS:     //0x05
                    return "#05A9A9";
                case SEVERITY.SEV_WARNING:      //0x04
                    return "#609FF2";
                case SEVERITY.SEV_INFO:         //0x03
                    return "#C11DC1";
                case SEVERITY.SEV_CRITICAL:     //0x02
                    return "#FFFD6B";
                case SEVERITY.SEV_FATAL:        //0x01
                    return "#E0400A";
                case SEVERITY.SEV_NONE:         //0x00
                default:
                    return "White";    
            }
        }
        /// <summary>
        /// Supplies the name used by SeverityIdToString; like getSeverityColor, SEV_NONE and
        /// anything outside the listed cases yield "None".
        /// </summary>
        internal static string getName(SEVERITY severity)
        {
            switch(severity)
            {
                case SEVERITY.SEV_NORMAL:       //0x06
                    return "Normal";
                case SEVERITY.SEV_HARMLESS:     //0x05
                    return "Harmless";
                case SEVERITY.SEV_WARNING:      //0x04
                    return "Warning";
                case SEVERITY.SEV_INFO:         //0x03
                    return "Informational";
                case SEVERITY.SEV_CRITICAL:     //0x02
                    return "Critical";
                case SEVERITY.SEV_FATAL:        //0x01
                    return "Fatal";
                case SEVERITY.SEV_NONE:         //0x00
                default:
                    return "None";
            }
        }
		#endregion
    }
}
