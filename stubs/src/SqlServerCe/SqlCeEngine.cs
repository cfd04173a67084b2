/*
 * Stand-in for SqlCeEngine of SQL Server Compact (System.Data.SqlServerCe, Windows-only native
 * code that is not served here): Verify, Repair and Compact of the database maintenance tool, done
 * on the SQLite file behind the SqlCeConnection stand-in. Verify runs PRAGMA integrity_check,
 * Repair rebuilds the file table by table from the rows that can be read, Compact runs VACUUM.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public enum RepairOption
	{
		/// <summary>
		/// Rows on pages that cannot be read are dropped.
		/// </summary>
		DeleteCorruptedRows,
		/// <summary>
		/// Every row is kept, or the repair fails and the database is left as it was.
		/// </summary>
		RecoverAllOrFail
	}

	public class SqlCeEngine
	{
		private const int SQLITE_CORRUPT = 11;

		private readonly string databaseFilePath;

		public SqlCeEngine(string connectionString)
		{
			databaseFilePath = SqlCeConnection.GetDataSource(connectionString);
		}

		/// <summary>
		/// True when SQLite's integrity check finds nothing wrong.
		/// </summary>
		public bool Verify()
		{
			using (var connection = Open(databaseFilePath, SqliteOpenMode.ReadOnly))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "PRAGMA integrity_check";
				try
				{
					return "ok".Equals(command.ExecuteScalar());
				}
				catch (SqliteException e) when (e.SqliteErrorCode == SQLITE_CORRUPT)
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Writes a new database from the schema and the readable rows of this one, then puts it in
		/// this one's place. Like SQL CE's in-place repair, connectionString is null.
		/// </summary>
		public void Repair(string connectionString, RepairOption options)
		{
			var newPath = databaseFilePath + ".repair";
			File.Delete(newPath);
			try
			{
				using (var source = Open(databaseFilePath, SqliteOpenMode.ReadOnly))
				using (var target = Open(newPath, SqliteOpenMode.ReadWriteCreate))
				{
					var objects = new List<KeyValuePair<string, string>>();
					using (var command = source.CreateCommand())
					{
						command.CommandText = "SELECT type, name, sql FROM sqlite_master WHERE sql IS NOT NULL ORDER BY type <> 'table'";
						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								objects.Add(new KeyValuePair<string, string>(reader.GetString(0) == "table" ? reader.GetString(1) : null, reader.GetString(2)));
							}
						}
					}

					using (var transaction = target.BeginTransaction())
					{
						// Tables come first and get their rows before indexes, views and triggers are made.
						foreach (var o in objects)
						{
							Execute(target, o.Value);
							if (o.Key != null)
							{
								CopyRows(source, target, o.Key, options);
							}
						}
						transaction.Commit();
					}
				}
				File.Copy(newPath, databaseFilePath, true);
			}
			finally
			{
				File.Delete(newPath);
			}
		}

		/// <summary>
		/// Compacts this database in place; like SQL CE's in-place compaction, connectionString is null.
		/// </summary>
		public void Compact(string connectionString)
		{
			using (var connection = Open(databaseFilePath, SqliteOpenMode.ReadWrite))
			using (var command = connection.CreateCommand())
			{
				command.CommandText = "VACUUM";
				command.ExecuteNonQuery();
			}
		}

		private static SqliteConnection Open(string path, SqliteOpenMode mode)
		{
			// Without pooling the file is closed when the connection is, so it can be replaced.
			var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = mode, Pooling = false }.ToString());
			connection.Open();
			return connection;
		}

		private static void Execute(SqliteConnection connection, string sql)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = sql;
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Copies the rows of a table in rowid order. With DeleteCorruptedRows a damaged page ends
		/// the read, and copying goes on from the first rowid that can be read again.
		/// </summary>
		private static void CopyRows(SqliteConnection source, SqliteConnection target, string table, RepairOption options)
		{
			long from = long.MinValue;
			while (true)
			{
				try
				{
					using (var read = source.CreateCommand())
					using (var insert = target.CreateCommand())
					{
						read.CommandText = "SELECT rowid, * FROM \"" + table + "\" WHERE rowid >= @from ORDER BY rowid";
						read.Parameters.AddWithValue("@from", from);
						using (var reader = read.ExecuteReader())
						{
							var values = new string[reader.FieldCount - 1];
							for (int i = 1; i < reader.FieldCount; i++)
							{
								values[i - 1] = "@p" + i;
								insert.Parameters.Add(new SqliteParameter("@p" + i, null));
							}
							insert.CommandText = "INSERT INTO \"" + table + "\" VALUES (" + string.Join(", ", values) + ")";
							while (reader.Read())
							{
								for (int i = 1; i < reader.FieldCount; i++)
								{
									insert.Parameters[i - 1].Value = reader.GetValue(i);
								}
								insert.ExecuteNonQuery();
								from = reader.GetInt64(0) + 1;
							}
						}
					}
					return;
				}
				catch (SqliteException e) when (e.SqliteErrorCode == SQLITE_CORRUPT && options == RepairOption.DeleteCorruptedRows)
				{
					var next = NextReadableRowid(source, table, from);
					if (next == null)
					{
						return;
					}
					from = next.Value;
				}
			}
		}

		/// <summary>
		/// The lowest rowid above from at which a read works again: the distance doubles until a
		/// read works, then halves back, so the rows behind the damage are kept. Null when none.
		/// </summary>
		private static long? NextReadableRowid(SqliteConnection source, string table, long from)
		{
			long failing = from, step = 1, readable;
			while (true)
			{
				readable = failing > long.MaxValue - step ? long.MaxValue : failing + step;
				if (CanRead(source, table, readable))
				{
					break;
				}
				if (readable == long.MaxValue)
				{
					return null;
				}
				failing = readable;
				step = step > long.MaxValue / 2 ? long.MaxValue : step * 2;
			}
			while (readable - failing > 1)
			{
				var middle = failing + (readable - failing) / 2;
				if (CanRead(source, table, middle))
				{
					readable = middle;
				}
				else
				{
					failing = middle;
				}
			}
			return readable;
		}

		private static bool CanRead(SqliteConnection source, string table, long from)
		{
			using (var read = source.CreateCommand())
			{
				read.CommandText = "SELECT * FROM \"" + table + "\" WHERE rowid >= @from ORDER BY rowid LIMIT 1";
				read.Parameters.AddWithValue("@from", from);
				try
				{
					using (var reader = read.ExecuteReader())
					{
						reader.Read();
					}
					return true;
				}
				catch (SqliteException e) when (e.SqliteErrorCode == SQLITE_CORRUPT)
				{
					return false;
				}
			}
		}
	}
}
