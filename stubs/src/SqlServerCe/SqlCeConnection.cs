/*
 * Stand-in for System.Data.SqlServerCe.SqlCeConnection and SqlCeTransaction (SQL Server Compact,
 * Windows-only and not served). The connection string names the database file as SQL CE does,
 * "Data Source=<path>" (other keys are ignored), and the file is an SQLite database opened through
 * Microsoft.Data.Sqlite over the system's libsqlite3. One connection may be shared by several
 * threads: every command runs under the connection's lock, and a transaction holds that lock from
 * BeginTransaction until Commit or Rollback, so commands of other threads wait for it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeConnection : DbConnection
	{
		internal readonly object SyncRoot = new object();
		internal SqliteConnection Sqlite;
		internal SqliteTransaction Transaction;
		private string connectionString = string.Empty;

		public SqlCeConnection()
		{
		}

		public SqlCeConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public override string ConnectionString
		{
			get => connectionString;
			set => connectionString = value ?? string.Empty;
		}

		public override string Database => string.Empty;

		public override string DataSource => GetDataSource(connectionString);

		public override string ServerVersion => Sqlite?.ServerVersion;

		public override ConnectionState State => Sqlite == null ? ConnectionState.Closed : Sqlite.State;

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		public override void Open()
		{
			lock (SyncRoot)
			{
				if (Sqlite != null)
					throw new InvalidOperationException("The connection is already open.");
				SqliteConnection sqlite = CreateSqliteConnection(connectionString);
				sqlite.Open();
				Sqlite = sqlite;
			}
		}

		public override void Close()
		{
			lock (SyncRoot)
			{
				if (Sqlite != null)
				{
					Sqlite.Dispose();
					Sqlite = null;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new SqlCeTransaction(this);
		}

		protected override DbCommand CreateDbCommand()
		{
			return new SqlCeCommand { Connection = this };
		}

		/// <summary>
		/// The path that "Data Source=" names in a SQL CE connection string.
		/// </summary>
		internal static string GetDataSource(string sqlCeConnectionString)
		{
			var builder = new DbConnectionStringBuilder { ConnectionString = sqlCeConnectionString };
			object path;
			if (!builder.TryGetValue("Data Source", out path) || string.IsNullOrEmpty((string)path))
				throw new ArgumentException("The connection string names no Data Source.");
			return (string)path;
		}

		/// <summary>
		/// An unopened SQLite connection to the file a SQL CE connection string names. Pooling is
		/// off, so closing the connection releases the file.
		/// </summary>
		internal static SqliteConnection CreateSqliteConnection(string sqlCeConnectionString)
		{
			var builder = new SqliteConnectionStringBuilder
			{
				DataSource = GetDataSource(sqlCeConnectionString),
				Pooling = false
			};
			return new SqliteConnection(builder.ToString());
		}
	}

	public sealed class SqlCeTransaction : DbTransaction
	{
		private readonly SqlCeConnection connection;
		private SqliteTransaction transaction;

		internal SqlCeTransaction(SqlCeConnection connection)
		{
			Monitor.Enter(connection.SyncRoot);
			try
			{
				if (connection.Sqlite == null)
					throw new InvalidOperationException("The connection is not open.");
				transaction = connection.Sqlite.BeginTransaction();
			}
			catch
			{
				Monitor.Exit(connection.SyncRoot);
				throw;
			}
			connection.Transaction = transaction;
			this.connection = connection;
		}

		protected override DbConnection DbConnection => connection;

		public override IsolationLevel IsolationLevel => IsolationLevel.Serializable;

		public override void Commit()
		{
			end(true);
		}

		public override void Rollback()
		{
			end(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && transaction != null)
				end(false);
			base.Dispose(disposing);
		}

		private void end(bool commit)
		{
			if (transaction == null)
				throw new InvalidOperationException("The transaction has already been committed or rolled back.");
			try
			{
				if (commit)
					transaction.Commit();
				else
					transaction.Rollback();
			}
			finally
			{
				transaction.Dispose();
				transaction = null;
				connection.Transaction = null;
				Monitor.Exit(connection.SyncRoot);
			}
		}
	}
}
