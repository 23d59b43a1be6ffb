using System;
using System.Collections.Generic;

namespace CALVENEX.RS.Extensions.DataExtensions
{
    /// <summary>
    /// One named threshold set of a poll template; its items are kept in the order of their Index.
    /// </summary>
    class ThresholdSet
    {
        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        private String _caption;

        public String Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        private List<ThresholdSetItem> _items = new List<ThresholdSetItem>();

        public List<ThresholdSetItem> Items
        {
            get { return _items; }
        }
    }
}
