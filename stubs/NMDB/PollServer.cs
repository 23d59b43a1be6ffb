// Stand-in for PollServer, the client of the monitoring poll server (the original sits in a namespace of its own,
// which would hide the class from DsPolicyManagerReporting.cs; here it is in NMDB, the one namespace its user
// imports). Whatever host it is given, it answers from the stand-in store.
//
// The poll server's policy information is counted from the poll configurations of the store: the objects of type
// SBType.POLLCONF, whose PollConfAttr.POLL_TYPE is a PollType and whose PollConfAttr.STATUS is an int:
//   POLICY_TEMPLATEPOLLPOLICIES_TOTAL     poll entries made from a template: POLL_TYPE = PollType.TEMPLATE
//   POLICY_TEMPLATEPOLLPOLICIES_ACTIVE    of those, the ones with STATUS = 1 (active)
//   POLICY_TEMPLATEPOLLPOLICIES_EXCEEDED  of those, the ones with STATUS = 2 (exceeded: over the template poll limit)
//   POLICY_ALLEXPLICITPOLICIES_TOTAL      poll entries defined explicitly: POLL_TYPE = PollType.CONFIGURATION
using System;

namespace NMDB
{
	public class PollServer : IDisposable
	{
		internal const int StatusActive = 1;
		internal const int StatusExceeded = 2;

		private PollServer()
		{
		}

		public static PollServer connect(string host, int port)
		{
			return new PollServer();
		}

		/// <summary>Writes the policy counts (PolicyManagerAttributes ids, int values) into <paramref name="info"/>.</summary>
		public void getPolicyInfo(AttrObject info)
		{
			int templateTotal = 0;
			int templateActive = 0;
			int templateExceeded = 0;
			int explicitTotal = 0;
			foreach (AttrObject conf in Server.connect(false).get(new AttrGetFilter(SBType.POLLCONF), new AttrCndFilter()))
			{
				object pollType = conf[PollConfAttr.POLL_TYPE];
				object status = conf[PollConfAttr.STATUS];
				if (Values.Equals(pollType, (int)PollType.TEMPLATE))
				{
					templateTotal++;
					if (Values.Equals(status, StatusActive))
					{
						templateActive++;
					}
					else if (Values.Equals(status, StatusExceeded))
					{
						templateExceeded++;
					}
				}
				else if (Values.Equals(pollType, (int)PollType.CONFIGURATION))
				{
					explicitTotal++;
				}
			}
			info[PolicyManagerAttributes.POLICY_TEMPLATEPOLLPOLICIES_TOTAL] = templateTotal;
			info[PolicyManagerAttributes.POLICY_TEMPLATEPOLLPOLICIES_ACTIVE] = templateActive;
			info[PolicyManagerAttributes.POLICY_TEMPLATEPOLLPOLICIES_EXCEEDED] = templateExceeded;
			info[PolicyManagerAttributes.POLICY_ALLEXPLICITPOLICIES_TOTAL] = explicitTotal;
		}

		public void Dispose()
		{
		}
	}
}
