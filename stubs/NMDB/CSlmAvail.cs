// Stand-in for NMDB.CSlmAvail, the monitoring server's availability and SLA calculator. Declarations only, with the
// signatures src/ calls; the calculation over the store's availability-state records is issue 5.
using System;

namespace NMDB
{
	public class CSlmAvail
	{
		private const string Pending = "issue 5: availability calculator";

		public static CSlmAvail connect(string server, int port)
		{
			throw new NotSupportedException(Pending);
		}

		public bool IgnoreMaintenance
		{
			set { throw new NotSupportedException(Pending); }
		}

		public int UserIdRestriction
		{
			set { throw new NotSupportedException(Pending); }
		}

		public int SLMGroup
		{
			set { throw new NotSupportedException(Pending); }
		}

		public int BlockDuration
		{
			set { throw new NotSupportedException(Pending); }
		}

		public void CalcAvail(DateTime startUtc, DateTime endUtc, int level, int id)
		{
			throw new NotSupportedException(Pending);
		}

		public AttrVector GetIds(int level)
		{
			throw new NotSupportedException(Pending);
		}

		public double GetPercentage(int level, int id)
		{
			throw new NotSupportedException(Pending);
		}

		public AttrVector GetAvailStates(int level, int id)
		{
			throw new NotSupportedException(Pending);
		}

		public int GetAvailStateCount(int level, int id)
		{
			throw new NotSupportedException(Pending);
		}

		public AttrVector GetAllSeriesStates(int level, int id, int count)
		{
			throw new NotSupportedException(Pending);
		}

		public string GetLastErrMsg()
		{
			throw new NotSupportedException(Pending);
		}

		public void CalcSLM(DateTime startUtc, DateTime endUtc, int objectType, int id)
		{
			throw new NotSupportedException(Pending);
		}

		public AttrVector GetRules()
		{
			throw new NotSupportedException(Pending);
		}

		public AttrVector GetTypes(int ruleId)
		{
			throw new NotSupportedException(Pending);
		}

		public AttrVector GetSLMData(int ruleId, int state, int objectType, int id, AttrGetFilter filter)
		{
			throw new NotSupportedException(Pending);
		}
	}
}
