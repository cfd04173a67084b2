/*
 * Stand-in for System.Data.SqlServerCe.SqlCeCommand (SQL Server Compact). It runs the SQL CE text
 * on the SQLite connection behind its SqlCeConnection, under that connection's lock and inside its
 * open transaction, if any. Only what SQLite lacks is translated: "TOP (n)" becomes a trailing
 * "LIMIT n", "'%' + @p + '%'" becomes "'%' || @p || '%'", and "int IDENTITY(s, i)" becomes
 * SQLite's auto-numbered "INTEGER" (with PRIMARY KEY). DateTime values are stored as sortable
 * text. Results are read into memory while the lock is held and handed out as a DataTableReader
 * whose columns take the CLR type of the declared SQL CE column type (tinyint as byte,
 * uniqueidentifier as Guid, datetime as DateTime, ...). A computed column, such as MIN(TimeStamp),
 * has no declared type; its text that has the stored DateTime form is read as a DateTime.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Every execute path goes through run, which builds a new SqliteCommand for each call.
	/// ExecuteScalar reads through ExecuteReader, so it too copies the whole result into a
	/// DataTable before taking the first value.
	/// </summary>
	public sealed class SqlCeCommand : DbCommand
	{
		private const string dateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffffff";
		private static readonly Regex dateTimeText = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{7}$");
		private static readonly Regex top = new Regex(@"\bTOP\s*\(\s*(\d+)\s*\)\s*", RegexOptions.IgnoreCase);
		private static readonly Regex concatenatedLike = new Regex(@"'%'\s*\+\s*(@\w+)\s*\+\s*'%'");
		private static readonly Regex identity = new Regex(@"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);

		private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

		public SqlCeCommand()
		{
		}

		public SqlCeCommand(string commandText, SqlCeConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		/// <summary>
		/// CommandType is stored but never read, so every command runs as SQL text. SQL Server
		/// Compact also accepts TableDirect, where CommandText is a table name; here such a text is
		/// sent to SQLite as if it were a statement.
		/// </summary>
		public override CommandType CommandType { get; set; } = CommandType.Text;
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		protected override DbConnection DbConnection { get; set; }
		protected override DbTransaction DbTransaction { get; set; }
		protected override DbParameterCollection DbParameterCollection => parameters;

		public override void Cancel()
		{
		}

		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return new SqlCeParameter();
		}

		public override int ExecuteNonQuery()
		{
			return run(command => command.ExecuteNonQuery());
		}

		/// <summary>
		/// The first column of the first row, null when there is no row, DBNull for NULL.
		/// </summary>
		public override object ExecuteScalar()
		{
			using (DbDataReader reader = ExecuteReader())
			{
				return reader.Read() ? reader.GetValue(0) : null;
			}
		}

		/// <summary>
		/// The behavior argument is ignored in this stub, so CommandBehavior.CloseConnection leaves
		/// the connection open. SQL Server Compact closes the connection when such a reader is
		/// closed.
		/// </summary>
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return run(command =>
			{
				var table = new DataTable();
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					for (int i = 0; i < reader.FieldCount; i++)
						table.Columns.Add(reader.GetName(i), clrType(reader.GetDataTypeName(i)));
					var values = new object[reader.FieldCount];
					while (reader.Read())
					{
						for (int i = 0; i < values.Length; i++)
							values[i] = reader.IsDBNull(i) ? DBNull.Value : readValue(reader, i, table.Columns[i].DataType);
						table.Rows.Add(values);
					}
				}
				return table.CreateDataReader();
			});
		}

		internal static string Translate(string sql)
		{
			sql = concatenatedLike.Replace(sql, "'%' || $1 || '%'");
			sql = identity.Replace(sql, "INTEGER");
			Match match = top.Match(sql);
			if (match.Success)
				sql = top.Replace(sql, string.Empty, 1) + " LIMIT " + match.Groups[1].Value;
			return sql;
		}

		private T run<T>(Func<SqliteCommand, T> execute)
		{
			var connection = Connection as SqlCeConnection;
			if (connection == null)
				throw new InvalidOperationException("The command has no SqlCeConnection.");
			lock (connection.SyncRoot)
			{
				if (connection.Sqlite == null)
					throw new InvalidOperationException("The connection is not open.");
				using (SqliteCommand command = connection.Sqlite.CreateCommand())
				{
					command.CommandText = Translate(CommandText);
					// The Transaction set on the command itself is not used; the connection's open
					// transaction is taken instead. SQL Server Compact runs the command under the
					// transaction assigned to it.
					command.Transaction = connection.Transaction;
					foreach (SqlCeParameter parameter in parameters)
					{
						object value = parameter.Value ?? DBNull.Value;
						if (value is DateTime)
							value = ((DateTime)value).ToString(dateTimeFormat, CultureInfo.InvariantCulture);
						command.Parameters.AddWithValue(parameter.ParameterName, value);
					}
					return execute(command);
				}
			}
		}

		private static Type clrType(string declaredType)
		{
			switch (declaredType.ToLowerInvariant())
			{
				case "int":
				case "integer":
					return typeof(int);
				case "bigint":
					return typeof(long);
				case "smallint":
					return typeof(short);
				case "tinyint":
					return typeof(byte);
				case "bit":
					return typeof(bool);
				case "float":
				case "real":
					return typeof(double);
				case "datetime":
					return typeof(DateTime);
				case "uniqueidentifier":
					return typeof(Guid);
				case "nvarchar":
				case "nchar":
				case "ntext":
					return typeof(string);
				case "image":
				case "varbinary":
				case "binary":
					return typeof(byte[]);
				default:
					return typeof(object);
			}
		}

		private static object readValue(SqliteDataReader reader, int i, Type type)
		{
			if (type == typeof(int)) return reader.GetInt32(i);
			if (type == typeof(long)) return reader.GetInt64(i);
			if (type == typeof(short)) return reader.GetInt16(i);
			if (type == typeof(byte)) return reader.GetByte(i);
			if (type == typeof(bool)) return reader.GetBoolean(i);
			if (type == typeof(double)) return reader.GetDouble(i);
			if (type == typeof(DateTime)) return reader.GetDateTime(i);
			if (type == typeof(Guid)) return reader.GetGuid(i);
			if (type == typeof(string)) return reader.GetString(i);
			object value = reader.GetValue(i);
			var text = value as string;
			if (type == typeof(object) && text != null && dateTimeText.IsMatch(text))
				return DateTime.ParseExact(text, dateTimeFormat, CultureInfo.InvariantCulture);
			return value;
		}
	}

	public sealed class SqlCeParameterCollection : DbParameterCollection
	{
		private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

		public override int Count => items.Count;
		public override object SyncRoot => items;

		public override int Add(object value)
		{
			items.Add((SqlCeParameter)value);
			return items.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
				Add(value);
		}

		public override void Clear() => items.Clear();
		public override bool Contains(object value) => items.Contains(value as SqlCeParameter);
		public override bool Contains(string value) => IndexOf(value) >= 0;
		public override void CopyTo(Array array, int index) => ((System.Collections.ICollection)items).CopyTo(array, index);
		public override System.Collections.IEnumerator GetEnumerator() => items.GetEnumerator();
		public override int IndexOf(object value) => items.IndexOf(value as SqlCeParameter);
		public override int IndexOf(string parameterName) => items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
		public override void Insert(int index, object value) => items.Insert(index, (SqlCeParameter)value);
		public override void Remove(object value) => items.Remove(value as SqlCeParameter);
		public override void RemoveAt(int index) => items.RemoveAt(index);
		public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
		protected override DbParameter GetParameter(int index) => items[index];
		protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
		protected override void SetParameter(int index, DbParameter value) => items[index] = (SqlCeParameter)value;
		protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (SqlCeParameter)value;
	}
}
