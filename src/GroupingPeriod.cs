/*
 * Plain holder pairing a start and an end DateTime, with no rule tying the two together.
 */
using System;

namespace CALVENEX.RS.Extensions
{
    public class GroupingPeriod
    {
        private DateTime _starttime;
        private DateTime _endtime;

        public DateTime Starttime
        {
            get { return _starttime; }
            set { _starttime = value; }
        }

        public DateTime Endtime
        {
            get { return _endtime; }
            set { _endtime = value; }
        }
    }
}
