// Stand-in for SQL Server Compact 3.5, which runs only on Windows: what LINQ to SQL calls, on SQLite.
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public class SqlCeProviderFactory : DbProviderFactory
	{
		public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

		public override DbConnection CreateConnection()
		{
			return new SqlCeConnection();
		}
	}

	public class SqlCeEngine
	{
		private readonly string _path;

		public SqlCeEngine(string connectionString)
		{
			_path = SqlCeConnection.GetPath(connectionString);
		}

		public void CreateDatabase()
		{
			SqliteConnection.CreateFile(_path);
		}
	}

	public class SqlCeConnection : DbConnection
	{
		private readonly SqliteConnection _connection = new SqliteConnection();
		private string _path;

		// |DataDirectory|: the AppDomain's "DataDirectory", else the program's folder.
		internal static string GetPath(string connectionString)
		{
			string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
			// Only the text after the first '=' is read, as one file path, so any further keyword
			// such as "; Password=…" stays in the path, whereas the real class parses each
			// keyword.
			string dataSource = connectionString.Substring(connectionString.IndexOf('=') + 1).Replace("|DataDirectory|", dataDirectory + "\\");
			return Path.GetFullPath(dataSource.Replace('\\', Path.DirectorySeparatorChar));
		}

		public override string ConnectionString
		{
			get { return _connection.ConnectionString; }
			set
			{
				_path = GetPath(value);
				_connection.ConnectionString = "Data Source=" + _path;
			}
		}

		public override string Database { get { return _path; } }
		public override string DataSource { get { return _path; } }
		public override string ServerVersion { get { return _connection.ServerVersion; } }
		public override ConnectionState State { get { return _connection.State; } }
		public override void ChangeDatabase(string databaseName) { _connection.ChangeDatabase(databaseName); }
		public override void Close() { _connection.Close(); }
		public override void Open() { _connection.Open(); }

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new SqlCeTransaction(this, _connection.BeginTransaction(isolationLevel));
		}

		protected override DbCommand CreateDbCommand()
		{
			return new SqlCeCommand(_connection.CreateCommand());
		}
	}

	public class SqlCeTransaction : DbTransaction
	{
		private readonly SqlCeConnection _connection;
		private readonly SqliteTransaction _transaction;

		internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction transaction)
		{
			_connection = connection;
			_transaction = transaction;
		}

		protected override DbConnection DbConnection { get { return _connection; } }
		public override IsolationLevel IsolationLevel { get { return _transaction.IsolationLevel; } }
		public override void Commit() { _transaction.Commit(); }
		public override void Rollback() { _transaction.Rollback(); }
	}

	public class SqlCeCommand : DbCommand
	{
		private readonly SqliteCommand _command;

		internal SqlCeCommand(SqliteCommand command)
		{
			_command = command;
		}

		public override string CommandText
		{
			get { return _command.CommandText; }
			set
			{
				string sql = Regex.Replace(value, @"^SELECT TOP \((\d+)\) (.*)$", "SELECT $2 LIMIT $1", RegexOptions.Singleline);
				sql = sql.Replace("Int NOT NULL IDENTITY", "INTEGER NOT NULL").Replace("CONVERT(Int,@@IDENTITY)", "last_insert_rowid()");
				_command.CommandText = Regex.Replace(sql, "INFORMATION_SCHEMA.COLUMNS where TABLE_NAME=('[^']*') and COLUMN_NAME=", "pragma_table_info($1) where name=");
			}
		}

		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		/// <summary>
		/// The connection and transaction set here are only stored and never reach the SQLite
		/// command, which keeps the connection it was made from; the real class runs on what is
		/// set.
		/// </summary>
		protected override DbConnection DbConnection { get; set; }
		protected override DbParameterCollection DbParameterCollection { get { return _command.Parameters; } }
		protected override DbTransaction DbTransaction { get; set; }
		public override void Cancel() { _command.Cancel(); }
		public override void Prepare() { _command.Prepare(); }
		protected override DbParameter CreateDbParameter() { return _command.CreateParameter(); }
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return new SqlCeDataReader(_command.ExecuteReader(behavior)); }
		public override int ExecuteNonQuery() { return _command.ExecuteNonQuery(); }
		public override object ExecuteScalar() { return _command.ExecuteScalar(); }
	}

	public class SqlCeDataReader : DbDataReader
	{
		private readonly SqliteDataReader _reader;

		internal SqlCeDataReader(SqliteDataReader reader)
		{
			_reader = reader;
		}

		public override int Depth { get { return _reader.Depth; } }
		public override int FieldCount { get { return _reader.FieldCount; } }
		public override bool HasRows { get { return _reader.HasRows; } }
		public override bool IsClosed { get { return _reader.IsClosed; } }
		public override int RecordsAffected { get { return _reader.RecordsAffected; } }
		public override object this[int ordinal] { get { return _reader[ordinal]; } }
		public override object this[string name] { get { return _reader[name]; } }
		public override void Close() { _reader.Close(); }
		public override bool GetBoolean(int ordinal) { return _reader.GetBoolean(ordinal); }
		public override byte GetByte(int ordinal) { return _reader.GetByte(ordinal); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return _reader.GetChar(ordinal); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int ordinal) { return _reader.GetDataTypeName(ordinal); }
		public override DateTime GetDateTime(int ordinal) { return _reader.GetDateTime(ordinal); }
		public override decimal GetDecimal(int ordinal) { return _reader.GetDecimal(ordinal); }
		public override double GetDouble(int ordinal) { return _reader.GetDouble(ordinal); }
		public override IEnumerator GetEnumerator() { return _reader.GetEnumerator(); }
		public override Type GetFieldType(int ordinal) { return _reader.GetFieldType(ordinal); }
		public override float GetFloat(int ordinal) { return _reader.GetFloat(ordinal); }
		public override Guid GetGuid(int ordinal) { return _reader.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return _reader.GetInt16(ordinal); }
		public override int GetInt32(int ordinal) { return _reader.GetInt32(ordinal); }
		public override long GetInt64(int ordinal) { return _reader.GetInt64(ordinal); }
		public override string GetName(int ordinal) { return _reader.GetName(ordinal); }
		public override int GetOrdinal(string name) { return _reader.GetOrdinal(name); }
		public override DataTable GetSchemaTable() { return _reader.GetSchemaTable(); }
		public override string GetString(int ordinal) { return _reader.GetString(ordinal); }
		public override object GetValue(int ordinal) { return _reader.GetValue(ordinal); }
		public override int GetValues(object[] values) { return _reader.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return _reader.IsDBNull(ordinal); }
		public override bool NextResult() { return _reader.NextResult(); }
		public override bool Read() { return _reader.Read(); }
	}
}
