/*
 * Reads discovery scans and scan profiles for a report from the server's shared top-scan buffer
 * and turns each into a DiscoveryScan with its address ranges and per-action statistics.
 * getDiscoveryScans fetches all needed attributes in one request, skipping extrinsic scan types,
 * then walks each object's nested range and action vectors. Times are converted to the reader's
 * time zone for display, while each duration value is computed from the stored times. The Duration
 * setters build DurationString from start and end times already on the object, so those must be
 * assigned before Duration, as getDiscoveryScans does.
 */
using System;
using NMDB;
using System.Data;
using System.Security.Principal;
using System.Collections.Generic;
using CALVENEX.RS.Extensions.Utilities;
using CALVENEX.RS.Extensions.DataExtensions;
using Microsoft.ReportingServices.Interfaces;
using CALVENEX.RS.Extensions.Resources;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    internal class DiscoveryScan
    {
        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private string _site;
        public string Site
        {
            get { return _site; }
            set { _site = value; }
        }

        private string _owner;
        public string Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        private string _status;
        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private DateTime _starttime;
        public DateTime Starttime
        {
            get { return _starttime; }
            set { _starttime = value; }
        }

        private DateTime _endtime;
        public DateTime Endtime
        {
            get { return _endtime; }
            set { _endtime = value; }
        }

        /// <summary>
        /// The assigned value is stored, but the text is built from _endtime minus _starttime, not
        /// from value. For example, a start of 10:00:00 and an end of 10:05:30.250 give
        /// "00:05:30:250". Days are dropped from the text.
        /// </summary>
        private double _duration;
        public double Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                TimeSpan span = _endtime - _starttime;
                _durationString = String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}", span.Hours, span.Minutes, span.Seconds, span.Milliseconds);
            }
        }

        private string _durationString;
        public string DurationString
        {
            get { return _durationString; }
            set { _durationString = value; }
        }

        private string _type;
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        private string _range;
        public string Range
        {
            get { return _range; }
            set { _range = value; }
        }

        /// <summary>
        /// Starts as an empty list so getDiscoveryScans can append actions without a null check.
        /// </summary>
        private List<DiscoveryScanTopActionDetail> _topScanActions = new List<DiscoveryScanTopActionDetail>();
        public List<DiscoveryScanTopActionDetail> TopScanActions
        {
            get { return _topScanActions; }
            set { _topScanActions = value; }
        }

        private List<DiscoveryScanTopMonitorDetail> _topScanMonitor = new List<DiscoveryScanTopMonitorDetail>();
        public List<DiscoveryScanTopMonitorDetail> TopScanMonitorDetails
        {
            get { return _topScanMonitor; }
            set { _topScanMonitor = value; }
        }

        internal static List<DiscoveryScan> getDiscoveryScans(DsDataReader dataReader)
        {
            List<DiscoveryScan> results = new List<DiscoveryScan>();
            // Scans are read from the shared buffer with this name rather than through a direct
            // server get.
            SharedBuffer buffer = SharedBufferFactory.connect(dataReader.srv, "SharedBufferServerTopScan");

            AttrGetFilter topScanFilter = new AttrGetFilter();
            topScanFilter.Props(
                Search.PROPS.ID,
                ATTR.NAME,
                ATTR.DESCRIPTION,
                ATTR.SITENAME,
                ATTR.ALIAS,
                ATTR.TOPSTATUSSTRING,
                ATTR.TOPSTARTTIME,
                ATTR.TOPSTOPTIME,
                ATTR.TOPINTERVAL,
                ATTR.TOPTYPE,
                ATTR.TOPRANGES,
                ATTR.TOPACTIONS,
                ATTR.RANGEABBR,
                ATTR.RANGEFIRSTADDRESS,
                ATTR.RANGELASTADDRESS,
                ATTR.RANGEIPADDRESS,
                ATTR.RANGEMASK
            );

            // Excludes scans whose type is EXTRINSIC. Every remaining type is labelled below as
            // either Scan or Profile.
            AttrCndFilter usermodel = new AttrCndFilter();
            usermodel[ATTR.TOPTYPE].is_not_in(TopTypes.EXTRINSIC).Or();

            AttrVector objs = buffer.get_objects(0, topScanFilter, usermodel);

            foreach (AttrObject topScanObj in objs)
            {
                DiscoveryScan scan = new DiscoveryScan();
                scan.Id = topScanObj[ATTR.ID];
                // Empty descriptions become "No Description" and empty site names become "Local".
                scan.Description = (((string)topScanObj[ATTR.DESCRIPTION]) == "") ? "No Description" : ((string)topScanObj[ATTR.DESCRIPTION]);
                scan.Site = (((string)topScanObj[ATTR.SITENAME]) == "") ? "Local" : ((string)topScanObj[ATTR.SITENAME]);
                scan.Owner = topScanObj[ATTR.ALIAS];
                scan.Status = topScanObj[ATTR.TOPSTATUSSTRING];
                // Endtime is set before Duration because the Duration setter reads both times.
                scan.Starttime = dataReader.currentTimeZone.ToLocalTime(topScanObj[ATTR.TOPSTARTTIME]);
                scan.Endtime = dataReader.currentTimeZone.ToLocalTime(topScanObj[ATTR.TOPSTOPTIME]);
                // The numeric duration comes from the stored start and stop values, not the
                // converted ones.
                TimeSpan span = topScanObj[ATTR.TOPSTOPTIME] - topScanObj[ATTR.TOPSTARTTIME];
                scan.Duration = span.TotalMilliseconds;
                // Only DISCOVER is labelled "Scan"; every other type that passed the filter is
                // labelled "Profile".
                if ((int)topScanObj[ATTR.TOPTYPE] == TopTypes.DISCOVER)
                {
                    scan.Type = "Scan";
                }
                else
                {
                    scan.Type = "Profile";
                }

                // Range starts as null and grows by one line per range, each ending in "\n". With
                // no ranges it stays null.
                foreach (AttrObject rangeobj in (AttrVector)topScanObj[ATTR.TOPRANGES])
                {
                    // Bit and bit-mask ranges are written as "first - last". For example, first A
                    // and last B add "A - B\n". Any other range kind writes only its single IP
                    // address.
                    if ((int)rangeobj[ATTR.RANGEABBR] == AbbrTypes.IPBITRANGE || (int)rangeobj[ATTR.RANGEABBR] == AbbrTypes.IPBITMASKRANGE)
                    {
                        scan.Range += (rangeobj[ATTR.RANGEFIRSTADDRESS] + " - " + rangeobj[ATTR.RANGELASTADDRESS] + "\n");
                    }
                    else
                    {
                        scan.Range += (rangeobj[ATTR.RANGEIPADDRESS] + "\n");
                    }
                }

                // Each action keeps its own timing and counters. EndTime is assigned before
                // Duration, matching the rule of that setter.
                foreach (AttrObject topactionobj in (AttrVector)topScanObj[ATTR.TOPACTIONS])
                {
                    DiscoveryScanTopActionDetail topAction = new DiscoveryScanTopActionDetail();
                    topAction.Id = topactionobj[ATTR.ID];
                    topAction.Timeouts = topactionobj[ATTR.TIMEOUTS];
                    topAction.ActionId = topactionobj[ATTR.ACTION];
                    topAction.StartTime = dataReader.currentTimeZone.ToLocalTime(topactionobj[ATTR.TOPSTARTTIME]);
                    topAction.EndTime = dataReader.currentTimeZone.ToLocalTime(topactionobj[ATTR.TOPSTOPTIME]);
                    TimeSpan actionSpan = topactionobj[ATTR.TOPSTOPTIME] - topactionobj[ATTR.TOPSTARTTIME];
                    topAction.Duration = actionSpan.TotalMilliseconds;
                    // The ATTEMPTS attribute is what fills Requests.
                    topAction.Requests = topactionobj[ATTR.ATTEMPTS];
                    topAction.Errors = topactionobj[ATTR.ERRORS];

                    scan.TopScanActions.Add(topAction);
                }

                results.Add(scan);
            }
            return results;
        }
    }

    /// <summary>
    /// Per-action statistics of one scan: timing, request and error counts, and a resource-resolved
    /// action name.
    /// </summary>
    internal class DiscoveryScanTopActionDetail
    {
        private int _id;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private int _timeouts;
        public int Timeouts
        {
            get { return _timeouts; }
            set { _timeouts = value; }
        }

        private int _actionId;
        public int ActionId
        {
            get { return _actionId; }
            // Looks up display text under the number's string key. GetString returns null when the
            // key is missing.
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

        private DateTime _startTime;
        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        private DateTime _endTime;
        public DateTime EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }

        private double _duration;
        public double Duration
        {
            get { return _duration; }
            // As in DiscoveryScan, the text comes from _endTime minus _startTime, so both must be
            // set first. With neither set, the text is "00:00:00:000".
            set
            {
                _duration = value;
                TimeSpan span = _endTime - _startTime;
                _durationString = String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}", span.Hours, span.Minutes, span.Seconds, span.Milliseconds);
            }
        }

        private string _durationString;
        public string DurationString
        {
            get { return _durationString; }
            set { _durationString = value; }
        }

        private int _requests;
        public int Requests
        {
            get { return _requests; }
            set { _requests = value; }
        }

        private int _errors;
        public int Errors
        {
            get { return _errors; }
            set { _errors = value; }
        }
    }
}
