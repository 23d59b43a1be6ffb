using System;

namespace CALVENEX.RS.Extensions.DataExtensions
{
	/// <summary>
	/// Commit, Rollback and Dispose do nothing; reads from the shared buffers are not
	/// transactional, and no connection begins a transaction, so none is tied to one.
	/// </summary>
	public class DsTransaction : Microsoft.ReportingServices.DataProcessing.IDbTransaction, IDisposable
	{
		#region IDbTransaction Members

		public void Commit()
		{
		}

		public void Rollback()
		{
		}

		public Microsoft.ReportingServices.DataProcessing.IDbConnection Connection
		{
			get
			{
				return null;
			}
		}

		public void Dispose()
		{
		}
		#endregion
	}
}
