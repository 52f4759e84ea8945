// Stand-in for Oracle.ManagedDataAccess.Client (ODP.NET managed driver): the types and members the
// product calls, so that its Oracle paths compile. No Oracle client is available here: opening a
// connection throws NotSupportedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
	public enum OracleDbType
	{
		BFile = 101, Blob = 102, Byte = 103, Char = 104, Clob = 105, Date = 106, Decimal = 107, Double = 108,
		Long = 109, LongRaw = 110, Int16 = 111, Int32 = 112, Int64 = 113, IntervalDS = 114, IntervalYM = 115,
		NClob = 116, NChar = 117, NVarchar2 = 119, Raw = 120, RefCursor = 121, Single = 122, TimeStamp = 123,
		TimeStampLTZ = 124, TimeStampTZ = 125, Varchar2 = 126, XmlType = 127, BinaryDouble = 132,
		BinaryFloat = 133, Boolean = 134
	}

	public enum OracleCollectionType
	{
		None = 0,
		PLSQLAssociativeArray = 1
	}

	public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
	{
		public OracleConnectionStringBuilder() { }

		public OracleConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }

		public string DataSource { get => Get("Data Source"); set => this["Data Source"] = value; }
		public string UserID { get => Get("User Id"); set => this["User Id"] = value; }
		public string Password { get => Get("Password"); set => this["Password"] = value; }
		public bool Pooling { get => GetBool("Pooling", true); set => this["Pooling"] = value; }
		public int MinPoolSize { get => GetInt("Min Pool Size", 1); set => this["Min Pool Size"] = value; }
		public int MaxPoolSize { get => GetInt("Max Pool Size", 100); set => this["Max Pool Size"] = value; }
		public int ConnectionTimeout { get => GetInt("Connection Timeout", 15); set => this["Connection Timeout"] = value; }
		public bool ValidateConnection { get => GetBool("Validate Connection", false); set => this["Validate Connection"] = value; }

		private string Get(string key) => TryGetValue(key, out var v) ? Convert.ToString(v) : string.Empty;
		private int GetInt(string key, int def) => TryGetValue(key, out var v) ? Convert.ToInt32(v) : def;
		private bool GetBool(string key, bool def) => TryGetValue(key, out var v) ? Convert.ToBoolean(v) : def;
	}

	public sealed class OracleConnection : DbConnection
	{
		private string _connectionString;
		private ConnectionState _state = ConnectionState.Closed;

		public OracleConnection() { }

		public OracleConnection(string connectionString) { _connectionString = connectionString; }

		public override string ConnectionString { get => _connectionString; set => _connectionString = value; }
		public override string Database => new OracleConnectionStringBuilder(_connectionString ?? string.Empty).UserID;
		public override string DataSource => new OracleConnectionStringBuilder(_connectionString ?? string.Empty).DataSource;
		public override string ServerVersion => throw NotAvailable();
		public override ConnectionState State => _state;

		/// <summary>
		/// Does nothing in this stub, whereas ODP.NET's ClearAllPools empties every connection pool
		/// of the process.
		/// </summary>
		public static void ClearAllPools() { }

		public override void ChangeDatabase(string databaseName) => throw NotAvailable();
		public override void Close() => _state = ConnectionState.Closed;
		public override void Open() => throw NotAvailable();

		public new OracleCommand CreateCommand() => new OracleCommand(null, this);
		protected override DbCommand CreateDbCommand() => CreateCommand();
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw NotAvailable();

		internal static NotSupportedException NotAvailable() =>
			new NotSupportedException("The Oracle client (Oracle.ManagedDataAccess) is not available on this system.");
	}

	public sealed class OracleCommand : DbCommand
	{
		private readonly OracleParameterCollection _parameters = new OracleParameterCollection();

		public OracleCommand() { }

		public OracleCommand(string commandText) { CommandText = commandText; }

		public OracleCommand(string commandText, OracleConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public bool BindByName { get; set; }
		public int InitialLOBFetchSize { get; set; }
		public int ArrayBindCount { get; set; }
		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public new OracleConnection Connection { get; set; }
		public new OracleParameterCollection Parameters => _parameters;
		public new OracleTransaction Transaction { get; set; }

		protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
		protected override DbParameterCollection DbParameterCollection => _parameters;
		protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (OracleTransaction)value; }

		/// <summary>
		/// Does nothing, whereas ODP.NET asks the server to stop the command that is running.
		/// </summary>
		public override void Cancel() { }
		/// <summary>
		/// Every execution throws NotSupportedException whatever the connection's state, whereas
		/// ODP.NET runs the statement on an open connection and throws InvalidOperationException if
		/// it is closed.
		/// </summary>
		public override int ExecuteNonQuery() => throw OracleConnection.NotAvailable();
		public override object ExecuteScalar() => throw OracleConnection.NotAvailable();
		public new OracleDataReader ExecuteReader() => throw OracleConnection.NotAvailable();
		public new OracleDataReader ExecuteReader(CommandBehavior behavior) => throw OracleConnection.NotAvailable();
		public override void Prepare() { }
		protected override DbParameter CreateDbParameter() => new OracleParameter();
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);
	}

	public sealed class OracleParameter : DbParameter
	{
		private OracleDbType _oracleDbType = OracleDbType.Varchar2;
		private DbType _dbType = DbType.Object;

		public OracleParameter() { }

		public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction)
		{
			ParameterName = parameterName;
			OracleDbType = type;
			Direction = direction;
		}

		public OracleParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		/// <summary>
		/// OracleDbType and DbType are kept apart in this stub, whereas in ODP.NET setting one also
		/// sets the other to match.
		/// </summary>
		public OracleDbType OracleDbType { get => _oracleDbType; set => _oracleDbType = value; }
		public OracleCollectionType CollectionType { get; set; }
		public int[] ArrayBindSize { get; set; }
		public override DbType DbType { get => _dbType; set => _dbType = value; }
		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override object Value { get; set; }

		public override void ResetDbType() => _dbType = DbType.Object;
	}

	public sealed class OracleParameterCollection : DbParameterCollection
	{
		private readonly List<OracleParameter> _items = new List<OracleParameter>();

		public override int Count => _items.Count;
		public override object SyncRoot => ((ICollection)_items).SyncRoot;

		public override int Add(object value) { _items.Add((OracleParameter)value); return _items.Count - 1; }
		public override void AddRange(Array values) { foreach (var v in values) Add(v); }
		public override void Clear() => _items.Clear();
		public override bool Contains(object value) => _items.Contains((OracleParameter)value);
		public override bool Contains(string value) => IndexOf(value) >= 0;
		public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
		public override IEnumerator GetEnumerator() => _items.GetEnumerator();
		public override int IndexOf(object value) => _items.IndexOf((OracleParameter)value);
		public override int IndexOf(string parameterName) => _items.FindIndex(p => p.ParameterName == parameterName);
		public override void Insert(int index, object value) => _items.Insert(index, (OracleParameter)value);
		public override void Remove(object value) => _items.Remove((OracleParameter)value);
		public override void RemoveAt(int index) => _items.RemoveAt(index);
		public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));
		protected override DbParameter GetParameter(int index) => _items[index];
		protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];
		protected override void SetParameter(int index, DbParameter value) => _items[index] = (OracleParameter)value;
		protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = (OracleParameter)value;
	}

	public sealed class OracleTransaction : DbTransaction
	{
		private OracleTransaction() { }

		/// <summary>
		/// Always null here, and the private constructor leaves no way to get an instance, since
		/// BeginDbTransaction throws; ODP.NET's BeginTransaction returns one bound to its
		/// connection.
		/// </summary>
		public new OracleConnection Connection => null;
		public override IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;
		protected override DbConnection DbConnection => Connection;

		public override void Commit() => throw OracleConnection.NotAvailable();
		public override void Rollback() => throw OracleConnection.NotAvailable();
		public void Rollback(string savepointName) => throw OracleConnection.NotAvailable();
		public void Save(string savepointName) => throw OracleConnection.NotAvailable();
	}

	/// <summary>
	/// Never produced, because every ExecuteReader throws; even so, Read and NextResult give false
	/// and the column getters throw NotSupportedException.
	/// </summary>
	public sealed class OracleDataReader : DbDataReader
	{
		private OracleDataReader() { }

		public override object this[int ordinal] => throw OracleConnection.NotAvailable();
		public override object this[string name] => throw OracleConnection.NotAvailable();
		public override int Depth => 0;
		public override int FieldCount => 0;
		public override bool HasRows => false;
		public override bool IsClosed => true;
		public override int RecordsAffected => -1;

		public override bool GetBoolean(int ordinal) => throw OracleConnection.NotAvailable();
		public override byte GetByte(int ordinal) => throw OracleConnection.NotAvailable();
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => throw OracleConnection.NotAvailable();
		public override char GetChar(int ordinal) => throw OracleConnection.NotAvailable();
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => throw OracleConnection.NotAvailable();
		public override string GetDataTypeName(int ordinal) => throw OracleConnection.NotAvailable();
		public override DateTime GetDateTime(int ordinal) => throw OracleConnection.NotAvailable();
		public override decimal GetDecimal(int ordinal) => throw OracleConnection.NotAvailable();
		public override double GetDouble(int ordinal) => throw OracleConnection.NotAvailable();
		public override IEnumerator GetEnumerator() => throw OracleConnection.NotAvailable();
		public override Type GetFieldType(int ordinal) => throw OracleConnection.NotAvailable();
		public override float GetFloat(int ordinal) => throw OracleConnection.NotAvailable();
		public override Guid GetGuid(int ordinal) => throw OracleConnection.NotAvailable();
		public override short GetInt16(int ordinal) => throw OracleConnection.NotAvailable();
		public override int GetInt32(int ordinal) => throw OracleConnection.NotAvailable();
		public override long GetInt64(int ordinal) => throw OracleConnection.NotAvailable();
		public override string GetName(int ordinal) => throw OracleConnection.NotAvailable();
		public override int GetOrdinal(string name) => throw OracleConnection.NotAvailable();
		public override DataTable GetSchemaTable() => throw OracleConnection.NotAvailable();
		public override string GetString(int ordinal) => throw OracleConnection.NotAvailable();
		public override object GetValue(int ordinal) => throw OracleConnection.NotAvailable();
		public override int GetValues(object[] values) => throw OracleConnection.NotAvailable();
		public override bool IsDBNull(int ordinal) => throw OracleConnection.NotAvailable();
		public override bool NextResult() => false;
		public override bool Read() => false;
		public override void Close() { }
	}

	public sealed class OracleDataAdapter : DbDataAdapter
	{
		public OracleDataAdapter() { }

		public OracleDataAdapter(OracleCommand selectCommand) { SelectCommand = selectCommand; }
	}

	/// <summary>
	/// Has no public constructor and is never thrown here: this stub fails with
	/// NotSupportedException, so catch blocks for OracleException, which ODP.NET throws for connect
	/// and server errors, do not see these failures.
	/// </summary>
	public sealed class OracleException : DbException
	{
		private OracleException(string message, int number) : base(message) { Number = number; }

		public int Number { get; }
	}
}
