// Stand-in for the Reporting Services host's extension interfaces (Microsoft.ReportingServices.DataProcessing and
// Microsoft.ReportingServices.Interfaces). Reporting Services itself hands these in when it loads a data
// processing extension; this file only declares the shapes the extension implements.
using System;
using System.Collections;

namespace Microsoft.ReportingServices.Interfaces
{
	public interface IExtension
	{
		string LocalizedName { get; }
		void SetConfiguration(string configuration);
	}
}

namespace Microsoft.ReportingServices.DataProcessing
{
	using Microsoft.ReportingServices.Interfaces;

	public enum CommandType { Text = 1, StoredProcedure = 4, TableDirect = 512 }

	[Flags]
	public enum CommandBehavior { SingleResult = 1, SchemaOnly = 2 }

	public interface IDbConnection : IDisposable, IExtension
	{
		string ConnectionString { get; set; }
		int ConnectionTimeout { get; }
		IDbTransaction BeginTransaction();
		void Close();
		IDbCommand CreateCommand();
		void Open();
	}

	public interface IDbConnectionExtension : IDbConnection
	{
		string Impersonate { set; }
		bool IntegratedSecurity { get; set; }
		string Password { set; }
		string UserName { set; }
	}

	public interface IDbTransaction : IDisposable
	{
		void Commit();
		void Rollback();
	}

	public interface IDbCommand : IDisposable
	{
		string CommandText { get; set; }
		int CommandTimeout { get; set; }
		CommandType CommandType { get; set; }
		IDataParameterCollection Parameters { get; }
		IDbTransaction Transaction { get; set; }
		void Cancel();
		IDataParameter CreateParameter();
		IDataReader ExecuteReader(CommandBehavior behavior);
	}

	public interface IDbCommandAnalysis
	{
		IDataParameterCollection GetParameters();
	}

	public interface IDataParameter
	{
		string ParameterName { get; set; }
		object Value { get; set; }
	}

	public interface IDataMultiValueParameter : IDataParameter
	{
		object[] Values { get; set; }
	}

	public interface IDataParameterCollection : IEnumerable
	{
		int Add(IDataParameter parameter);
	}

	public interface IDataReader : IDisposable
	{
		int FieldCount { get; }
		Type GetFieldType(int fieldIndex);
		string GetName(int fieldIndex);
		int GetOrdinal(string fieldName);
		object GetValue(int fieldIndex);
		bool Read();
	}
}
