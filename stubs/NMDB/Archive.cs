// Stand-in for NMDB.Archive and NMDB.ArchiveView, the monitoring server's history archive and its views on the
// history samples. Declarations only, with the signatures src/ calls; reading the samples of the store is issue 7.
using System;

namespace NMDB
{
	public class Archive
	{
		internal const string Pending = "issue 7: history archive";

		public static Archive connect(Server srv)
		{
			throw new NotSupportedException(Pending);
		}

		public ArchiveView create_av(int viewType, AttrObject filter)
		{
			throw new NotSupportedException(Pending);
		}
	}

	public class ArchiveView
	{
		/// <summary>The archives of the view, one object each ([1] the property id).</summary>
		public AttrVector info
		{
			get { throw new NotSupportedException(Archive.Pending); }
		}

		public int max_size
		{
			get { throw new NotSupportedException(Archive.Pending); }
		}

		public void load(AttrGetFilter filter, AttrCndFilter condition)
		{
			throw new NotSupportedException(Archive.Pending);
		}

		public AttrVector get_objects_at(int start, int count)
		{
			throw new NotSupportedException(Archive.Pending);
		}
	}
}
