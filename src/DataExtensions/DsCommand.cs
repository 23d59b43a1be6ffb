/*
 * Serves as the Reporting Services command for this data extension. ExecuteReader hands the
 * connection, command text and parameter collection to a new DsDataReader, calls LoadDataset on it
 * and returns it, so a connection must be supplied through a constructor and be open first. Only
 * text commands are accepted; Cancel throws NotSupportedException, and the timeout setter and
 * Dispose have no effect.
 */
using System;
using System.Data;
using NMDB;
using System.Diagnostics;

namespace CALVENEX.RS.Extensions.DataExtensions
{
	public class DsCommand : Microsoft.ReportingServices.DataProcessing.IDbCommand, IDisposable, Microsoft.ReportingServices.DataProcessing.IDbCommandAnalysis
	{
		DsConnectionWrapper		m_connection;
		DsTransaction			m_txn;
		string					m_cmdText;
		/// <summary>
		/// Created once per command and returned by both Parameters properties, so parameters added
		/// through either one reach ExecuteReader.
		/// </summary>
		DsDataParameterCollection m_parameters =  new DsDataParameterCollection();

		public DsCommand()
		{
		}

		public DsCommand(DsConnectionWrapper connection)
		{
			m_connection = connection;
		}

		public DsCommand(string cmdText)
		{
			m_cmdText = cmdText;
		}

		public DsCommand(string cmdText, DsConnectionWrapper connection)
		{
			m_cmdText = cmdText;
			m_connection = connection;
		}

		public DsCommand(string cmdText, DsConnectionWrapper connection, DsTransaction txn)
		{
			m_cmdText = cmdText;
			m_connection = connection;
			m_txn = txn;
		}

		/// <summary>
		/// Returns a new, empty collection on each call rather than m_parameters, so anything added
		/// to it never reaches ExecuteReader.
		/// </summary>
		public Microsoft.ReportingServices.DataProcessing.IDataParameterCollection GetParameters()
		{
			return new DsDataParameterCollection();
		}

		#region IDbCommand Members

		public string CommandText
		{
			get
			{
				return m_cmdText;
			}

			set
			{
				m_cmdText = value;
			}
		}

		public int CommandTimeout
		{
			get
			{
				// Always reports 30; the setter discards whatever is assigned.
				return 30;
			}

			set
			{
			}
		}

		public Microsoft.ReportingServices.DataProcessing.CommandType CommandType
		{
			get
			{
				return Microsoft.ReportingServices.DataProcessing.CommandType.Text;
			}

			set
			{
				// Assigning Text is accepted and changes nothing; any other command type throws.
				if (value != Microsoft.ReportingServices.DataProcessing.CommandType.Text)
				{
					throw new System.NotSupportedException();
				}
			}
		}

		public DsDataParameterCollection Parameters
		{
			get
			{
				return m_parameters;
			}
		}

		Microsoft.ReportingServices.DataProcessing.IDataParameterCollection Microsoft.ReportingServices.DataProcessing.IDbCommand.Parameters
		{
			get
			{
				return m_parameters;
			}
		}

		public Microsoft.ReportingServices.DataProcessing.IDbTransaction Transaction
		{
			get
			{
				return m_txn;
			}

			set
			{
				// The cast throws InvalidCastException for a transaction of any other class; null
				// is stored as null.
				m_txn = (DsTransaction)value;
			}
		}

		public void Cancel()
		{
			throw new System.NotSupportedException();
		}

		public Microsoft.ReportingServices.DataProcessing.IDataParameter CreateParameter()
		{
			return new DsDataParameter();
		}

		public Microsoft.ReportingServices.DataProcessing.IDataReader ExecuteReader()
		{
			Trace.WriteLine("ExecuteReader");
			// The state check runs before the reader is built, so a missing or closed connection
			// fails here rather than inside LoadDataset.
			if (m_connection == null || m_connection.State != System.Data.ConnectionState.Open)
			{
				throw new System.InvalidOperationException("Connection must be valid and open.");
			}
			DsDataReader reader = new DsDataReader(m_connection, m_cmdText, m_parameters);
			// LoadDataset runs before the reader is returned, so any failure in it surfaces from
			// ExecuteReader itself.
			reader.LoadDataset();
			return reader;
		}

		public Microsoft.ReportingServices.DataProcessing.IDataReader ExecuteReader(Microsoft.ReportingServices.DataProcessing.CommandBehavior behavior)
		{
			Trace.WriteLine("ExecuteReader");
			// behavior is not consulted; this overload follows the same path as the parameterless
			// one.
			if (m_connection == null || m_connection.State != System.Data.ConnectionState.Open)
			{
				throw new System.InvalidOperationException("Connection must be valid and open.");
			}
			DsDataReader reader = new DsDataReader(m_connection, m_cmdText, m_parameters);
			reader.LoadDataset();
			return reader;
		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
