// Stand-in for RT.WMDL.ChangeHistFilter: the filter of a change-history query (see NMDB.ServerMethods.GetHistoryList).
using System;

namespace RT.WMDL
{
	public class ChangeHistFilter
	{
		/// <summary>The state of a change-history entry (property 1829 of the entry). 0 means any state in a filter.</summary>
		public enum HistStatus
		{
			All = 0,
			New = 1,
			Confirmed = 2,
			Rejected = 3
		}

		/// <summary>The first time (UTC) of the entries wanted; the entries lie in [From, To).</summary>
		public DateTime From { get; set; }

		/// <summary>The end (UTC, exclusive) of the entries wanted.</summary>
		public DateTime To { get; set; }

		/// <summary>A Common.Source value; 0 or less for any source.</summary>
		public int Source { get; set; }

		/// <summary>A HistStatus value; 0 or less for any state.</summary>
		public int Status { get; set; }

		/// <summary>An NMDB.SB_CHANGE_HIST_OBJ_TYPE value, the kind of the changed objects; 0 or less for any kind.</summary>
		public int ObjType { get; set; }
	}
}
