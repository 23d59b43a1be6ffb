/*
 * Builds one report row per top-scan monitor record read through a DsDataReader's server
 * connection. getTopMonitorDetails requests each monitor's own attributes and joins in two
 * sub-requests: one for the managed node and one for the owning scan's description. It then copies
 * every returned object into a new instance. Setting Duration also fills DurationString, and
 * setting ActionId also fills Action from the DiscoveryActions resources, so each pair matches
 * only when the value is set through these setters.
 */
using System;
using NMDB;
using System.Security.Principal;
using System.Collections.Generic;
using CALVENEX.RS.Extensions.DataExtensions;
using CALVENEX.RS.Extensions.Utilities;
using Microsoft.ReportingServices.Interfaces;
using CALVENEX.RS.Extensions.Resources;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    internal class DiscoveryScanTopMonitorDetail
    {
        /// <summary>
        /// Keys under which the joined node and scan results are attached to each monitor object.
        /// getTopMonitorDetails passes them to join and later indexes the results with them, so the
        /// two must stay distinct.
        /// </summary>
        private const int NodeRequest = 1041;
        private const int TopScanRequest = 1042;

        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private DateTime _startTime;
        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        private double _duration;
        public double Duration
        {
            get { return _duration; }
            // Value is in milliseconds and is turned into hours:minutes:seconds:milliseconds. For
            // example, 3723004 ms gives "01:02:03:004". Whole days are not shown, so 90000000 ms
            // (25 h) gives "01:00:00:000".
            set
            {
                _duration = value;
                TimeSpan s = TimeSpan.FromMilliseconds(value);

                _durationString = String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}", s.Hours, s.Minutes, s.Seconds, s.Milliseconds);
            }
        }

        private string _durationString;
        public string DurationString
        {
            get { return _durationString; }
            set { _durationString = value; }
        }

        private int _statusId;
        public int StatusId
        {
            get { return _statusId; }
            set { _statusId = value; }
        }

        private string _address;
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        private int _nodeID;
        public int NodeID
        {
            get { return _nodeID; }
            set { _nodeID = value; }
        }

        private string _nodeName;
        public string NodeName
        {
            get { return _nodeName; }
            set { _nodeName = value; }
        }

        private int _actionId;
        public int ActionId
        {
            get { return _actionId; }
            // Looks up the display text under the number's string key, so 5 reads resource "5".
            // ResourceManager.GetString returns null when no such key exists, leaving Action null.
            set
            {
                _actionId = value;
                _action = DiscoveryActions.ResourceManager.GetString(value.ToString());
            }
        }

        private string _action;
        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private int _topScanId;
        public int TopScanId
        {
            get { return _topScanId; }
            set { _topScanId = value; }
        }

        private string _topScanDescription;
        public string TopScanDescription
        {
            get { return _topScanDescription; }
            set { _topScanDescription = value; }
        }

        internal static List<DiscoveryScanTopMonitorDetail> getTopMonitorDetails(DsDataReader dataReader)
        {
            List<DiscoveryScanTopMonitorDetail> results = new List<DiscoveryScanTopMonitorDetail>();

            // The root request reads monitor records. The node and range filters only define what
            // the two joins below bring back.
            AttrGetFilter mon_gets = new AttrGetFilter(ATTR.TOPINFO);
            AttrGetFilter mon_nodes = new AttrGetFilter(Model.NODE);
            AttrGetFilter topscan_gets = new AttrGetFilter(ATTR.RANGE);

            mon_gets.Props(
               Search.PROPS.ID,
               ATTR.TOPSCAN,
               ATTR.TOPSTARTTIME,
               ATTR.DURATION,
               ATTR.TOPSTATUS,
               ATTR.IPADDRESS,
               ATTR.MANAGEDNODE,
               ATTR.ACTION,
               ATTR.DESCRIPTION
            );
            mon_nodes.Props(ATTR.NAME, ATTR.INSTANCENAME);
            topscan_gets.Props(ATTR.DESCRIPTION);


            // Links each monitor's MANAGEDNODE value to its node object and stores the matches
            // under NodeRequest. The next line does the same for TOPSCAN under TopScanRequest.
            mon_gets.join(NodeRequest, ATTR.MANAGEDNODE, mon_nodes, 1, new AttrCndFilter(), true);
            mon_gets.join(TopScanRequest, ATTR.TOPSCAN, topscan_gets, 1, new AttrCndFilter(), true);

            // No conditions are added here, so the request is not narrowed by any monitor
            // attribute.
            AttrCndFilter monitorfilter = new AttrCndFilter();
            AttrVector objs = dataReader.srv.get(mon_gets, monitorfilter);

            foreach (AttrObject mons in objs)
            {
                DiscoveryScanTopMonitorDetail result = new DiscoveryScanTopMonitorDetail();
                result.Id = mons[ATTR.ID];
                result.TopScanId = mons[ATTR.TOPSCAN];
                // Converts the stored start time into the reader's time zone before it is shown.
                result.StartTime = dataReader.currentTimeZone.ToLocalTime(mons[ATTR.TOPSTARTTIME]);
                result.Duration = mons[ATTR.DURATION];
                result.StatusId = mons[ATTR.TOPSTATUS];
                result.NodeID = mons[ATTR.MANAGEDNODE];

                // The instance name is preferred, and the plain node name is used only when it is
                // empty. If several nodes come back the last one wins, and if none do NodeName
                // stays null.
                foreach (AttrObject nods in (AttrVector)mons[NodeRequest])
                {
                    result.NodeName = (((string)nods[ATTR.INSTANCENAME]) == "") ? ((string)nods[ATTR.NAME]) : ((string)nods[ATTR.INSTANCENAME]);
                }
                foreach (AttrObject tops in (AttrVector)mons[TopScanRequest])
                {
                    // An empty scan description is replaced with "No Description". With no joined
                    // scan, TopScanDescription stays null.
                    result.TopScanDescription = (((string)tops[ATTR.DESCRIPTION]) == "") ? "No Description" : ((string)tops[ATTR.DESCRIPTION]);
                }

                result.Address = mons[ATTR.IPADDRESS];
                // Assigning ActionId also sets Action through its setter, so a later Action
                // assignment would override that text.
                result.ActionId = mons[ATTR.ACTION];
                result.Description = mons[ATTR.DESCRIPTION];

                results.Add(result);
            }
            return results;
        }
    }
}
