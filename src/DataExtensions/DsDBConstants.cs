/*
 * Holds the keys that the data extension passes to the NMDB shared-buffer calls: server names for
 * SharedBufferFactory.connect, attribute names for AttrGetFilter.Props, AttrCndFilter conditions
 * and AttrObject lookups, and the table and column names of the DataTables built for reports.
 * Lookups match these keys as exact text, so a changed value changes which buffer, attribute or
 * column the code reaches. Several constants carry the same text, so two names can address one
 * attribute.
 */
using System;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    /// <summary>
    /// The class is public but all of its members are internal, so the keys are reachable only
    /// inside this assembly; Util re-exports the two parameter names.
    /// </summary>
    public class DsDBConstants
    {
        // Server
        internal const string SERVER_EVENTLOG = "SharedBufferServerEventLog";
        /// <summary>
        /// This and the neighbouring SERVER_ values are handed to SharedBufferFactory.connect with
        /// the reader's server handle: SERVER_EVENTLOG in Event.getEvents, SERVER_GROUPS in
        /// Group.GetGroupPath, SERVER_SUBTYPE in ManagedObjectInstance, and the three SC names in
        /// DsScheduleServerReporting.
        /// </summary>
        internal const string SERVER_SI_OBJECT = "SharedBufferServerSIObject";
        internal const string SERVER_GROUPS = "SharedBufferServerGroup";
        internal const string SERVER_SUBTYPE = "SharedBufferServerSubtype";
        /// <summary>
        /// The schedule, application and task servers feed DsScheduleServerReporting: the
        /// application overview reads applications and tasks, and the schedule overview reads
        /// schedules and then queries tasks again for each schedule.
        /// </summary>
        internal const string SERVER_SC_SCHEDULE = "SharedBufferServerSCSchedule";
        internal const string SERVER_SC_APPLICATION = "SharedBufferServerSCApplication";
        internal const string SERVER_SC_TASK = "SharedBufferServerSCTask";
        // PropertyTypes
        internal const string NM_PROP_TIME = "NM.Time";
        /// <summary>
        /// These event keys are requested in one AttrGetFilter in Event.getEvents and read back
        /// from each AttrObject by the same key, so the request and the read must use the same
        /// text.
        /// </summary>
        internal const string NM_PROP_PERMISSIONS = "NM.Permissions";
        internal const string NM_PROP_GROUP_PATH = "NM.Group.Path";
        internal const string NM_PROP_OWNER = "NM.Owner";
        internal const string NM_PROP_SEVERITY = "NM.Severity";
        internal const string NM_PROP_TYPE = "NM.Type";
        internal const string NM_PROP_OBJECT_TYPE = "NM.Object.Type";
        internal const string NM_PROP_OBJECT_NAME = "NM.Object.Name";
        internal const string NM_PROP_SHORT_MESSAGE = "NM.Short.Message";
        internal const string NM_PROP_FILTER_ID = "NM.Filter.ID";
        internal const string MP_PROP_SUBOBJECT_TYPE = "MP.SubObject.Type";
        internal const string NM_PROP_SUBOBJECT = "NM.SubObject";
        internal const string NM_PROP_ASSIGNED_USER = "NM.Assigned.User";
        internal const string NM_PROP_LOCK_STATUS = "NM.Lock.Status";
        internal const string NM_PROP_EVENT_STATUS = "NM.Event.Status";
        internal const string NM_PROP_LOG_STATUS = "NM.Log.Status";
        internal const string NM_PROP_EFFECTIVE_STATUS = "NM.Effective.Status";
        /// <summary>
        /// Feeds Event.Site, whose getter turns an empty string into "Local"; a null value comes
        /// back as null.
        /// </summary>
        internal const string EXT_PROP_SITE = "Ext.Site";
        internal const string NM_PROP_ADDRESS = "NM.Address";
        internal const string NM_PROP_ID = "NM.ID";
        internal const string EXP_PROP_OCC_TIME = "Exp.OccTime";
        internal const string NM_PROP_OCCURRENCE_COUNT = "NM.Occurrence.Count";
        internal const string NM_PROP_PRIVATE_KEY = "NM.PrivateKey";
        /// <summary>
        /// Joins a group's path and name in Group.GetGroupPath, so path "Root" and name "Site" give
        /// "Root/Site".
        /// </summary>
        internal const string NM_GROUP_FOLDER_SEPERATOR = "/";
        /// <summary>
        /// PROP_NM_ID and PROP_NM_OBJECT_NAME hold the same text as NM_PROP_ID and
        /// NM_PROP_OBJECT_NAME, so either name reaches one attribute; the same holds for
        /// PROP_NM_EVENT_STATUS, PROP_NM_GROUP_PATH and PROP_NM_OWNER against their NM_PROP_ twins.
        /// </summary>
        internal const string PROP_NM_ID = "NM.ID";
        internal const string PROP_NM_OBJECT_NAME = "NM.Object.Name";

        internal const string PROP_NM_EVENT_STATUS = "NM.Event.Status";
        internal const string PROP_NM_EVENT_STATUS_OPENED = "Opened";
        internal const string PROP_NM_EVENT_STATUS_CLOSED = "Closed";

        internal const string EXT_PROP_SITE_NM = "<Local NM>";

        internal const string PROP_AMP_INTERVAL_START_TIME = "AMP.Interval.StartTime";
        internal const string PROP_AMP_INTERVAL_END_TIME = "AMP.Interval.EndTime";
        internal const string QRY_AMP_INTERVAL_DURATION = "AMP.Interval.Duration";
        internal const string QRY_SI_GROUP_COUNT = "SI.Group.Count";

        internal const string PROP_AMP_EXTERNAL_OBJECT_ID = "AMP.ExternalObject.ID";
        internal const string PROP_NM_GROUP_PATH = "NM.Group.Path";
        internal const string PROP_NM_GROUP_IDS = "NM.Group.IDs";
        internal const string PROP_NM_OWNER = "NM.Owner";
        internal const string PROP_SI_NODE_ID = "SI.Node.ID";
        /// <summary>
        /// PROP_SI_OBJECT_ID is defined as PROP_SI_NODE_ID rather than as its own text, so both
        /// always carry "SI.Node.ID", and changing the node key changes the object key too.
        /// </summary>
        internal const string PROP_SI_OBJECT_ID = PROP_SI_NODE_ID;
        internal const string PROP_SI_SUBTYPE_ID = "SI.Subtype.ID";
        internal const string PROP_SI_NODE_NAME = "SI.Node.Name";
        internal const string PROP_SI_OBJECT_GROUPS = "SI.Object.Groups";
        /// <summary>
        /// Unlike the keys around it, this one is an int; ManagedObjectInstance passes it both to
        /// AttrGetFilter.Props and to the AttrObject indexer, so those NMDB calls take numeric keys
        /// as well as names.
        /// </summary>
        internal const int PROP_SI_IMPORT_TITLE = 1734;

        /// <summary>
        /// ManagedObjectInstance.getManagedObjectInstances uses this in a neq condition on the
        /// object type, which leaves objects of this type out of the query unless the caller passes
        /// getSoftwareInstalled as true.
        /// </summary>
        internal const int MO_TYPE_SW_INSTALLED = 17;

        /// <summary>
        /// DATASOURCE and DATAMEMBER are exposed outside the assembly as Util.DATA_SOURCE and
        /// Util.DATA_MEMBER, which take these values when Util's static fields are initialized.
        /// </summary>
        internal const string DATASOURCE =  "@DataSource";
        internal const string DATAMEMBER =  "@DataMember";

        /// <summary>
        /// Name of the run parameter that Event.getEvents reads through getRunParameter; a value
        /// such as "1, 3" is split on commas, trimmed and converted to the integers 1 and 3 for the
        /// event status condition.
        /// </summary>
        internal const string DS_PROP_EVENT_STATUS = "EventStatus";

        // AMP
        internal const Int32 AMP_GROUP_SAMPLING_INTERVAL = 300;
        internal const string AMP_TIMESTAMP = "AMP.Timestamp";
        internal const string AMP_CHART_INTERVAL = "AMP.Chart.Interval";

        // SI related Properties
        internal const string SI_CPU_UTILIZATION = "SI.CPU.Utilization";
        /// <summary>
        /// These SI_, AMP_ and Sys keys use the same dotted form as the event keys; pairs such as
        /// SI_LASER_TYPE and SI_LASER_TYPE_ID, or AMP_INPUT_ERRORS and AMP_INPUT_ERRORS_VALUE, are
        /// distinct strings, and each has to be requested and read by its own name.
        /// </summary>
        internal const string SI_TEMPERATURE = "SI.Temperature";
        internal const string SI_MODULE_STATUS = "SI.Module.Status";
        internal const string SI_LASER_TYPE = "SI.Laser.Type";
        internal const string SI_LASER_TYPE_ID = "SI.Laser.Type.ID";
        internal const string SI_DISTANCE = "SI.Distance";
        internal const string SI_GMO = "SI.GMO";
        internal const string SI_IANA_TYPE = "SI.IANA.Type";
        internal const string SI_IANA_TYPE_ID = "SI.IANA.Type.ID";
        internal const string SI_IF_ADMIN_STATUS = "SI.If.AdminStatus";
        internal const string SI_IF_ADMIN_STATUS_ID = "SI.If.AdminStatus.ID";
        internal const string SI_IF_OPERATIONAL_STATUS = "SI.If.OperationalStatus";
        internal const string SI_IF_OPERATIONAL_STATUS_ID = "SI.If.OperationalStatus.ID";
        internal const string SI_IF_DUPLEX_MODE = "SI.If.DuplexMode";
        internal const string SI_IF_DUPLEX_MODE_ID = "SI.If.DuplexMode.ID";
        internal const string SI_IF_SPEED = "SI.If.Speed";
        internal const string SI_VLAN_VID_CURR = "SI.Vlan.Vid.Curr";
        internal const string SI_VLAN_VNAME = "SI.Vlan.Vname";
        internal const string SI_VLAN_STATUS = "SI.Vlan.Status";
        internal const string SI_VLAN_STATUS_ID = "SI.Vlan.Status.ID";
        internal const string SI_VLAN_CREATION_METHOD = "SI.Vlan.CreationMethod";
        internal const string SI_VLAN_CREATION_METHOD_ID = "SI.Vlan.CreationMethod.ID";
        internal const string SI_VLAN_NETWORK_ADDRESS = "SI.Vlan.NetworkAddress";
        internal const string SI_FILE_NAME = "SI.File.Name";
        internal const string SI_DESTINATION_FILE_NAME = "SI.Destination.FileName";
        internal const string SI_DESTINATION_DEVICE_TYPE = "SI.Destination.DeviceType";
        internal const string SI_DESTINATION_DEVICE_TYPE_ID = "SI.Destination.DeviceType.ID";
        internal const string SI_DESTINATION_IP = "SI.Destination.IP";
        internal const string SI_DESTINATION_PORT = "SI.Destination.Port";
        internal const string SI_EXECUTION_STATE = "SI.Execution.State";
        internal const string SI_DOWNLOAD_TYPE = "SI.Download.Type";
        internal const string SI_DOWNLOAD_TYPE_ID = "SI.Download.Type.ID";
        internal const string SI_EXECUTION_TIME = "SI.Execution.Time";
        internal const string SI_BOOT_METHOD_TYPE = "SI.Boot.Method.Type";
        internal const string SI_BOOT_METHOD_TYPE_ID = "SI.Boot.Method.Type.ID";
        internal const string SI_SAVE_CONFIG_STATUS = "SI.Save.Config.Status";
        internal const string SI_SAVE_CONFIG_STATUS_ID = "SI.Save.Config.Status.ID";
        internal const string SI_VERSION = "SI.Version";
        internal const string SI_CREATION_TIME = "SI.Creation.Time";
        internal const string SI_BOOT_IMAGE_FILE_NAME = "SI.BootImage.FileName";
        internal const string SI_MANUALLY_REBUILT = "SI.Manually.Rebuilt";
        internal const string AMP_LINK_UTILIZATION = "AMP.Link.Utilization";
        internal const string AMP_LINK_UTILIZATION_INBOUND = "AMP.Link.Utilization.Inbound";
        internal const string AMP_LINK_UTILIZATION_OUTBOUND = "AMP.Link.Utilization.Outbound";
        internal const string AMP_LINK_ERROR_RATE = "AMP.Link.ErrorRate";
        internal const string AMP_COUNTER_STATUS = "AMP.Counter.Status";
        internal const string AMP_SWITCH_POWER = "AMP.Switch.Power";
        internal const string AMP_MANAGED_RESOURCES = "AMP.ManagedResources";
        internal const string AMP_DISPLAY_NAME = "AMP.DisplayName";
        internal const string AMP_VLAN_BLOCKING_PORTS = "AMP.Vlan.BlockingPorts";
        internal const string AMP_VLAN_PORT_COUNT = "AMP.Vlan.Port.Count";
        internal const string AMP_BYTES_DELTA_INCOMING = "AMP.Bytes.Delta.Incoming";
        internal const string AMP_BYTES_DELTA_OUTGOING = "AMP.Bytes.Delta.Outgoing";
        internal const string AMP_BYTES_DELTA_INCOMING_VALUE = "AMP.Bytes.Delta.Incoming.Value";
        internal const string AMP_BYTES_DELTA_OUTGOING_VALUE = "AMP.Bytes.Delta.Outgoing.Value";
        internal const string AMP_PACKETS_DROPPED_DELTA = "AMP.Packets.Dropped.Delta";
        internal const string AMP_PACKETS_DROPPED_DELTA_VALUE = "AMP.Packets.Dropped.Delta.Value";
        internal const string AMP_BITS_PER_SECOND_INCOMING = "AMP.BitsPerSecond.Incoming";
        internal const string AMP_BITS_PER_SECOND_OUTGOING = "AMP.BitsPerSecond.Outgoing";
        internal const string AMP_BITS_PER_SECOND_INCOMING_VALUE = "AMP.BitsPerSecond.Incoming.Value";
        internal const string AMP_BITS_PER_SECOND_OUTGOING_VALUE = "AMP.BitsPerSecond.Outgoing.Value";
        internal const string SI_VLAN_PORT_TYPE = "SI.Vlan.Port.VlanType";
        internal const string SI_VLAN_PORT_TYPE_ID = "SI.Vlan.Port.VlanType.ID";
        internal const string SI_VLAN_PORT_EGRESS = "SI.Vlan.Port.Egress";
        internal const string SI_VLAN_PORT_MEMBERSHIP = "SI.Vlan.Port.Membership";
        internal const string SI_BOOT_VERSION_DATE = "SI.Boot.VersionDate";
        internal const string SI_CDP_NEIGHBOR_ADDRESSES = "SI.Cdp.Neighbor.Addresses";
        internal const string SI_CDP_NEIGHBOR_CAPABILITIES = "SI.Cdp.Neighbor.Capabilities";
        internal const string SI_CDP_NEIGHBOR_DEVICE_NAMES = "SI.Cdp.Neighbor.DeviceNames";
        internal const string SI_CDP_NEIGHBOR_MAXHOLDTIME = "SI.Cdp.Neighbour.MaxHoldTime";
        internal const string SI_CDP_NEIGHBOR_NATIVE_VLANS = "SI.Cdp.Neighbor.NativeVlans";
        internal const string SI_CDP_NEIGHBOR_PLATFORMS = "SI.Cdp.Neighbor.Platforms";
        internal const string SI_CDP_NEIGHBOR_PORT_DESCRIPTIONS = "SI.Cdp.Neighbor.PortDescriptions";
        internal const string SI_CDP_NEIGHBOR_PORT_NAMES = "SI.Cdp.Neighbor.PortNames";
        internal const string SI_CDP_NEIGHBOR_SNAP_SHOT = "SI.Cdp.Neighbor.SnapShot";
        internal const string SI_CDP_NEIGHBOR_SW_VERSIONS = "SI.Cdp.Neighbor.SwVersions";
        internal const string SI_IP = "SI.IP";
        internal const string SI_LOCATION = "SI.Location";
        internal const string SI_SYSTEM_NAME = "SI.System.Name";
        internal const string SI_SYSTEM_OID = "SI.System.OID";
        internal const string SI_VERSION_DATE = "SI.VersionDate";
        internal const string AMP_INPUT_ERRORS = "AMP.Input.Errors";
        internal const string AMP_INPUT_ERRORS_VALUE = "AMP.Input.Errors.Value";
        internal const string AMP_OUTPUT_ERRORS = "AMP.Output.Errors";
        internal const string AMP_OUTPUT_ERRORS_VALUE = "AMP.Output.Errors.Value";
        internal const string SI_INTERFACE_AVAIL = "SI.Interface.Avail";
        internal const string SYS_UPTIME = "Sys.Uptime";

        // SC Propertys
        internal const string PROP_SC_APPLICATION_TASK_COUNT = "SC.Application.Task.Count";
        /// <summary>
        /// The SC_ application and task keys are used in DsScheduleServerReporting both in the
        /// filters and in the indexers; PROP_SC_TASK_APPLICATION_ID links a task to its
        /// application, because the application overview compares it with the application's NM.ID.
        /// </summary>
        internal const string PROP_SC_APPLICATION_NEXT_TASK_NAME = "SC.Application.Task.Next";
        internal const string PROP_SC_TASK_ACTIVE = "SC.TaskStatus";
        internal const string PROP_SC_TASK_DESCRIPTION = "SC.TaskDescription";
        internal const string PROP_SC_TASK_LAST_EXECUTION = "SC.ExecLast";
        internal const string PROP_SC_TASK_NEXT_EXECUTION = "SC.ExecNext";
        internal const string PROP_SC_TASK_EXECUTION_LOG = "SC.ExecInfo";
        internal const string PROP_SC_TASK_OWNER_NAME = "SC.Owner.Comment";
        internal const string PROP_SC_TASK_APPLICATION_ID = "SC.Application.ID";
        // Schedule
        internal const string PROP_SC_SCHEDULE_TYPE = "SC.Schedule.Type";
        internal const string PROP_SC_SCHEDULE_REPEAT = "SC.Schedule.Repeat";
        /// <summary>
        /// Read from each schedule as an AttrVector and handed to getTasksbyVctId, which turns it
        /// into an is_in condition on the task ids.
        /// </summary>
        internal const string PROP_SC_SCHEDULE_TASK_IDS = "SC.Task.IDs";
        internal const string PROP_SC_SCHEDULE_ACTIVE = "SC.ScheduleStatus";
        /// <summary>
        /// Holds the same text as PROP_SC_TASK_NEXT_EXECUTION, so tasks and schedules share one
        /// next-execution key, read through whichever constant fits the object.
        /// </summary>
        internal const string PROP_SC_SCHEDULE_NEXT_EXECUTION = "SC.ExecNext";

        // General SQL Requests
        internal const string SQL_TABLENAME_APP_TASK_OVERVIEW = "HT_SCHEDULESERVER_APP_TASK_OVERVIEW";
        /// <summary>
        /// The two DataTable names used by DsScheduleServerReporting; each table is added to the
        /// reader's dataset under its name, and DataSet rejects a second table with a name it
        /// already holds.
        /// </summary>
        internal const string SQL_TABLENAME_SCHEDULE_TASK_OVERVIEW = "HT_SCHEDULESERVER_SCHEDULE_TASK_OVERVIEW";
        /// <summary>
        /// The SQL_COL_ values are DataTable column names, used once when the columns are declared
        /// and again each time a cell is filled, so a changed value renames the column in the built
        /// table.
        /// </summary>
        internal const string SQL_COL_APPLICATION_ID = "AppliactionId";
        internal const string SQL_COL_APPLICATION_NAME = "ApplicationName";
        internal const string SQL_COL_APPLICATION_COUNT = "ApplicationCount";
        internal const string SQL_COL_APPLICATION_NEXT_EXECUTION = "ApplicationNextExecution";
        internal const string SQL_COL_APPLICATION_NEXT_TASK = "ApplicationNextTask";
        /// <summary>
        /// The TASK_ columns exist in both overview tables, so one change here renames the column
        /// in both.
        /// </summary>
        internal const string SQL_COL_TASK_ID = "TaskId";
        internal const string SQL_COL_TASK_NAME = "TaskName";
        internal const string SQL_COL_TASK_DESCRIPTION = "TaskDescription";
        internal const string SQL_COL_TASK_ACTIVE = "TaskActive";
        internal const string SQL_COL_TASK_LAST_EXECUTION = "TaskLastExecution";
        internal const string SQL_COL_TASK_NEXT_EXECUTION = "TaskNextExecution";
        internal const string SQL_COL_TASK_EXECUTION_LOG = "TaskExecutionLog";
        internal const string SQL_COL_TASK_OWNER = "TaskOwner";

        /// <summary>
        /// The SCHEDULE_ columns belong only to the schedule overview; ScheduleType and
        /// ScheduleRepeat are Int32 columns that take the integers stored on the schedule object.
        /// </summary>
        internal const string SQL_COL_SCHEDULE_ID = "ScheduleId";
        internal const string SQL_COL_SCHEDULE_NAME = "ScheduleName";
        internal const string SQL_COL_SCHEDULE_TYPE = "ScheduleType";
        internal const string SQL_COL_SCHEDULE_REPEAT = "ScheduleRepeat";
        internal const string SQL_COL_SCHEDULE_ACTIVE = "ScheduleActive";
        internal const string SQL_COL_SCHEDULE_NEXT_EXECUTION = "ScheduleNextExecution";

    }
}
