/*
 * Stores and queries the event log in the Log table over the shared pooled connection. Entries are
 * inserted one at a time with typed parameters. They are read back newest first through a filter
 * that builds its WHERE clause and its parameter list from the same optional fields. List queries
 * can leave out the large Details text, which is then fetched per entry by Id. Old entries are
 * purged in weekly slices with pauses between them, and the purge can be cancelled between slices.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Threading;
using RentaZo.CP.Common.MgtInterface;

namespace RentaZo.CP.Server.Data
{
    internal static class LogDAL
    {
        private static readonly DbProviderFactory providerFactory = SqlCeClientFactory.Instance;

        /// <summary>
        /// Optional text fields (Connection, Project, Info and Details) become DBNull when null.
        /// TimeStamp, Severity and Event are passed as they are, and Severity is stored as its byte
        /// value.
        /// </summary>
        public static void WriteLog(CPLogEntry entry)
        {
            using DbCommand cmd = providerFactory.CreateCommand();
            cmd.Connection = SqlCeConnectionPool.Connection;
            cmd.CommandText = "INSERT INTO Log (TimeStamp, Connection, Project, Severity, Event, Info, Details) VALUES (@TimeStamp, @Connection, @Project, @Severity, @Event, @Info, @Details)";

            DbParameter timestampParam = providerFactory.CreateParameter();
            DbParameter connParam = providerFactory.CreateParameter();
            DbParameter projectParam = providerFactory.CreateParameter();
            DbParameter severityParam = providerFactory.CreateParameter();
            DbParameter eventParam = providerFactory.CreateParameter();
            DbParameter infoParam = providerFactory.CreateParameter();
            DbParameter detailParam = providerFactory.CreateParameter();

            timestampParam.ParameterName = "@TimeStamp";
            timestampParam.DbType = DbType.DateTime;
            timestampParam.Value = entry.TimeStamp;

            connParam.ParameterName = "@Connection";
            connParam.DbType = DbType.String;
            connParam.Value = entry.Connection ?? (object)DBNull.Value;

            projectParam.ParameterName = "@Project";
            projectParam.DbType = DbType.String;
            projectParam.Value = entry.Project ?? (object)DBNull.Value;

            severityParam.ParameterName = "@Severity";
            severityParam.DbType = DbType.Byte;
            severityParam.Value = (byte)entry.Severity;

            eventParam.ParameterName = "@Event";
            eventParam.DbType = DbType.String;
            eventParam.Value = entry.Event;

            infoParam.ParameterName = "@Info";
            infoParam.DbType = DbType.String;
            infoParam.Value = entry.Info ?? (object)DBNull.Value;

            // The factory's parameter starts as Image, and DbType has no ntext value. The
            // parameter is therefore cast to SqlCeParameter to mark Details as NText, matching the
            // column type set by the schema upgrade.
            detailParam.ParameterName = "@Details";
            ((SqlCeParameter)detailParam).SqlDbType = SqlDbType.NText;
            detailParam.Value = entry.Details ?? (object)DBNull.Value;

            cmd.Parameters.Add(timestampParam);
            cmd.Parameters.Add(connParam);
            cmd.Parameters.Add(projectParam);
            cmd.Parameters.Add(severityParam);
            cmd.Parameters.Add(eventParam);
            cmd.Parameters.Add(infoParam);
            cmd.Parameters.Add(detailParam);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns entries newest first. With fillDetails false, the Details column is not selected
        /// and each entry's Details is null, so GetLogEntryDetails has to fetch that text later.
        /// filter.Severity must have a value, because its Value is read unconditionally.
        /// </summary>
        public static CPLogEntry[] GetLogHistory(CPLogEntryFilter filter, bool fillDetails = false)
        {
            DbCommand cmd = providerFactory.CreateCommand();
            cmd.Connection = SqlCeConnectionPool.Connection;

            // MaxRows becomes TOP (n) before the WHERE and ORDER BY are appended; for example,
            // MaxRows 100 gives 'SELECT TOP (100) * FROM Log'.
            if (fillDetails)
            {
                if (filter.MaxRows.HasValue)
                {
                    cmd.CommandText = string.Format("SELECT TOP ({0}) * FROM Log", filter.MaxRows.Value);
                }
                else
                {
                    // The reader below takes Details from ordinal 7, so SELECT * depends on
                    // Details being the eighth column of Log.
                    cmd.CommandText = "SELECT * FROM Log";
                }
            }
            else
            {
                if (filter.MaxRows.HasValue)
                {
                    cmd.CommandText = string.Format("SELECT TOP ({0}) Id, TimeStamp, Connection, Project, Severity, Event, Info  FROM Log", filter.MaxRows.Value);
                }
                else
                {
                    cmd.CommandText = "SELECT Id, TimeStamp, Connection, Project, Severity, Event, Info  FROM Log";
                }            
            }

            // Each clause added here needs a matching parameter, added below under the same
            // condition. For example, StartTime plus Connection 'abc' gives '... WHERE TimeStamp
            // >= @start AND Severity <= @severity AND Connection LIKE '%' + @connection + '%'
            // ORDER BY TimeStamp DESC'.
            List<string> whereClauseList = new List<string>();
            if (filter.StartTime.HasValue)
            {
                whereClauseList.Add("TimeStamp >= @start");
            }
            if (filter.EndTime.HasValue)
            {
                whereClauseList.Add("TimeStamp <= @end");
            }
            // This clause is unconditional, so the result keeps only entries whose severity byte
            // is at most the filter's, and the WHERE keyword is always added.
            whereClauseList.Add("Severity <= @severity");
            // Text filters match anywhere in the column because the value is wrapped in %. The
            // value still goes in as a parameter, but any % or _ inside it acts as a LIKE
            // wildcard. An empty string adds no clause.
            if (!string.IsNullOrEmpty(filter.Connection))
            {
                whereClauseList.Add("Connection LIKE '%' + @connection + '%'");
            }
            if (!string.IsNullOrEmpty(filter.Project))
            {
                whereClauseList.Add("Project LIKE '%' + @project + '%'");
            }            
            if (!string.IsNullOrEmpty(filter.Event))
            {
                whereClauseList.Add("Event LIKE '%' + @event + '%'");
            }
            if (!string.IsNullOrEmpty(filter.Info))
            {
                whereClauseList.Add("Info LIKE '%' + @info + '%'");
            }
            if (whereClauseList.Count > 0)
            {
                cmd.CommandText += " WHERE " + string.Join(" AND ", whereClauseList.ToArray());
            }
            cmd.CommandText += " ORDER BY TimeStamp DESC";

            if (filter.StartTime.HasValue)
            {
                DbParameter startParam = providerFactory.CreateParameter();
                startParam.ParameterName = "@start";
                startParam.DbType = DbType.DateTime;
                startParam.Value = filter.StartTime;
                cmd.Parameters.Add(startParam);
            }
            if (filter.EndTime.HasValue)
            {
                DbParameter endParam = providerFactory.CreateParameter();
                endParam.ParameterName = "@end";
                endParam.DbType = DbType.DateTime;
                endParam.Value = filter.EndTime;
                cmd.Parameters.Add(endParam);
            }
            DbParameter severityParam = providerFactory.CreateParameter();
            severityParam.ParameterName = "@severity";
            severityParam.DbType = DbType.Byte;
            severityParam.Value = (byte)filter.Severity.Value;
            cmd.Parameters.Add(severityParam);
            if (!string.IsNullOrEmpty(filter.Connection))
            {
                DbParameter connectionParam = providerFactory.CreateParameter();
                connectionParam.ParameterName = "@connection";
                connectionParam.DbType = DbType.String;
                connectionParam.Value = filter.Connection;
                cmd.Parameters.Add(connectionParam);
            }
            if (!string.IsNullOrEmpty(filter.Project))
            {
                DbParameter projectParam = providerFactory.CreateParameter();
                projectParam.ParameterName = "@project";
                projectParam.DbType = DbType.String;
                projectParam.Value = filter.Project;
                cmd.Parameters.Add(projectParam);
            }
            if (!string.IsNullOrEmpty(filter.Event))
            {
                DbParameter eventParam = providerFactory.CreateParameter();
                eventParam.ParameterName = "@event";
                eventParam.DbType = DbType.String;
                eventParam.Value = filter.Event;
                cmd.Parameters.Add(eventParam);
            }
            if (!string.IsNullOrEmpty(filter.Info))
            {
                DbParameter infoParam = providerFactory.CreateParameter();
                infoParam.ParameterName = "@info";
                infoParam.DbType = DbType.String;
                infoParam.Value = filter.Info;
                cmd.Parameters.Add(infoParam);
            }

            List<CPLogEntry> entries = new List<CPLogEntry>();
            // Columns are read by position in SELECT-list order. TimeStamp (1) and Event (5) are
            // read without null checks, and the byte at 4 is cast back to CPLogSeverity.
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    entries.Add(new CPLogEntry(
                            rdr.GetInt32(0),
                            rdr.GetDateTime(1),
                            rdr.IsDBNull(2) ? null : rdr.GetString(2),
                            rdr.IsDBNull(3) ? null : rdr.GetString(3),
                            (Connectors.Interfaces.CPLogSeverity)rdr.GetByte(4),
                            rdr.GetString(5),
                            rdr.IsDBNull(6) ? null : rdr.GetString(6),
                            fillDetails ? (rdr.IsDBNull(7) ? null : rdr.GetString(7)) : null
                        ));
                }
            }

            return entries.ToArray();
        }

        /// <summary>
        /// ExecuteScalar gives null when no row has this Id, and that null is returned. A row whose
        /// Details is NULL yields DBNull, whose ToString is an empty string.
        /// </summary>
        public static string GetLogEntryDetails(int entryId)
        {
            DbCommand cmd = providerFactory.CreateCommand();
            cmd.Connection = SqlCeConnectionPool.Connection;
            cmd.CommandText = "SELECT Details FROM Log where Id = @id";
            DbParameter idParam = providerFactory.CreateParameter();
            idParam.ParameterName = "@id";
            idParam.DbType = DbType.Int32;
            idParam.Value = entryId;
            cmd.Parameters.Add(idParam);
            object obj = cmd.ExecuteScalar();
            return obj == null ? null : obj.ToString();
        }

        /// <summary>
        /// Deletes entries older than dayCount days. lowerLimit comes from UtcNow, so stored
        /// TimeStamps are compared as UTC. On an empty table MIN returns DBNull rather than a
        /// DateTime, and nothing is deleted.
        /// </summary>
        public static void DeleteOldLogs(int dayCount, CancellationToken cancel)
        {
            DbCommand cmd = providerFactory.CreateCommand();
            cmd.Connection = SqlCeConnectionPool.Connection;
            cmd.CommandText = "SELECT MIN(TimeStamp) FROM Log";
            object obj = cmd.ExecuteScalar();

            DateTime lowerLimit = DateTime.UtcNow.AddDays(-1 * dayCount);
            if (obj is DateTime)
            {
                DateTime date = (DateTime)obj;
                DbCommand delCmd = providerFactory.CreateCommand();
                delCmd.Connection = SqlCeConnectionPool.Connection;
                delCmd.CommandText = "DELETE FROM Log WHERE TimeStamp <= @d";
                DbParameter dateParam = delCmd.CreateParameter();
                delCmd.Parameters.Add(dateParam);
                dateParam.ParameterName = "@d";
                dateParam.DbType = DbType.DateTime;
                // Moves the cut-off forward a week at a time from the oldest entry, so each DELETE
                // after the first removes about a week of rows, with a 2-second sleep between
                // batches. Example: with dayCount 30 and the oldest entry 50 days old, deletes run
                // up to 50, 43 and 36 days ago. The next cut-off, 29 days ago, is past the limit,
                // so the loop stops.
                while (date <= lowerLimit)
                {
                    // Cancellation is checked only before each batch, so a running DELETE and its
                    // sleep always finish first.
                    if (cancel.IsCancellationRequested)
                    {
                        break;
                    }
                    dateParam.Value = date;
                    delCmd.ExecuteNonQuery();
                    date = date.AddDays(7);
                    Thread.Sleep((int)TimeSpan.FromSeconds(2).TotalMilliseconds);
                }

                // The loop's last cut-off can stop up to a week short of lowerLimit, so this
                // DELETE at lowerLimit removes the rest; in the example, entries 36 to 30 days
                // old. It is skipped once cancellation is requested.
                if (!cancel.IsCancellationRequested)
                {
                    dateParam.Value = lowerLimit;
                    delCmd.ExecuteNonQuery();
                }
            }
        }
    }
}
