/*
 * Tests of the server's data layer: connection and project rows through DAL, the event log through
 * CPLog and LogDAL, schema upgrades through DbUpgrade, and the purge settings in AppConfig's file.
 * The "Server" collection keeps these tests from running in parallel with each other, and they
 * share the one database file behind SqlCeConnectionPool. Tests that need a known starting point
 * delete that file with newDatabase. The others call UpgradeIfNeeded and give their rows
 * Guid-suffixed names, so rows left behind by earlier tests do not disturb them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using RentaZo.CP.Common;
using RentaZo.CP.Common.MgtInterface;
using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Connectors.Interfaces.Exceptions;
using RentaZo.CP.Server;
using RentaZo.CP.Server.Data;
using Xunit;
using ConnectionParam = RentaZo.CP.Common.MgtInterface.ConnectionParam;

namespace RentaZo.CP.Tests
{
	/// <summary>The server's database, event log and settings file in its data folder, as the services use them.</summary>
	[Collection("Server")]
	public class DataTests
	{
		/// <summary>
		/// Convert.ToString turns the scalar into text, so numbers compare as strings and a null
		/// result compares as "".
		/// </summary>
		private static string scalar(string sql)
		{
			var cmd = SqlCeConnectionPool.Connection.CreateCommand();
			cmd.CommandText = sql;
			return Convert.ToString(cmd.ExecuteScalar());
		}

		/// <summary>
		/// The pool's connection is closed before the delete so the file can be removed. The next
		/// use of SqlCeConnectionPool.Connection then starts from a new file, which the version 1
		/// test expects to find at version 1.
		/// </summary>
		private static void newDatabase()
		{
			SqlCeConnectionPool.Close();
			File.Delete(SqlCeConnectionPool.DatabaseFilePath);
		}

		/// <summary>
		/// Severity acts as a minimum: the Warning filter below returns the Warning and Error
		/// entries. Details are not filled in here.
		/// </summary>
		private static CPLogEntry[] history(string connection, CPLogSeverity severity = CPLogSeverity.Info, int? maxRows = null, DateTime? start = null, string info = null)
		{
			return LogDAL.GetLogHistory(new CPLogEntryFilter { Connection = connection, Severity = severity, MaxRows = maxRows, StartTime = start, Info = info });
		}

		/// <summary>
		/// Builds a Git connection with one Password parameter holding the secret, one exclude
		/// filter and one import assignment, so that every part can be checked after it is read
		/// back.
		/// </summary>
		private static ConnectionInfo connection(string name, string secret)
		{
			return new ConnectionInfo
			{
				Name = name, ConnectorId = "Git", UpdateMethod = UpdateMethod.Push, AuthId = "auth", TargetLangCodes = new[] { "ger", "fre" },
				ConnectionParams = new[] { new ConnectionParam { Name = "Password", Value = secret } },
				ContentRules = new BasicContentRules { ExcludeFilters = new[] { "*.tmp" } },
				ImportSettings = new SourcePatternBasedImportSettings { Assignments = { new ImportConfigPatternAssignment { SourceFilePattern = "*.md", ConfigPath = "md.mqres" } } }
			};
		}

		[Fact]
		public void ANewDatabaseIsCreatedAndUpgradedToVersion4()
		{
			newDatabase();
			DbUpgrade.UpgradeIfNeeded();

			Assert.Equal("4", scalar("select version from System"));
			// Column 7 of Log is the eighth, since cid counts from 0; after the upgrade its
			// declared type is ntext.
			Assert.Equal("ntext", scalar("SELECT type FROM pragma_table_info('Log') WHERE cid = 7"));
		}

		[Fact]
		public void AVersion1DatabaseKeepsItsRowsThroughTheUpgrade()
		{
			newDatabase();
			// Rows are written while the schema is still at version 1, so the upgrade has to carry
			// them across.
			Assert.Equal("1", scalar("select version from System"));
			Guid guid = DAL.CreateConnection(connection("Old", "old-secret"));
			CPLog.Write(CPLogSeverity.Info, "v1", "p", "event", "info", "old details");

			DbUpgrade.UpgradeIfNeeded();

			Assert.Equal("4", scalar("select version from System"));
			ConnectionInfo info = DAL.GetConnection(guid);
			Assert.Equal("old-secret", info.ConnectionParams.Single().Value);
			Assert.Equal("*.tmp", ((BasicContentRules)info.ContentRules).ExcludeFilters.Single());
			Assert.Equal("md.mqres", ((SourcePatternBasedImportSettings)info.ImportSettings).Assignments.Single().ConfigPath);
			// fillDetails: true is needed here, because history without it leaves Details null.
			Assert.Equal("old details", LogDAL.GetLogHistory(new CPLogEntryFilter { Connection = "v1", Severity = CPLogSeverity.Info }, fillDetails: true).Single().Details);
		}

		[Fact]
		public void AConnectionIsCreatedReadListedUpdatedAndDeleted_WithItsParametersEncryptedInTheFile()
		{
			DbUpgrade.UpgradeIfNeeded();
			// The Guid suffixes keep the name and the secret unique in the shared database, so the
			// byte search below cannot match text left by another test.
			ConnectionInfo created = connection("Docs " + Guid.NewGuid(), "pa55-" + Guid.NewGuid());
			Guid guid = DAL.CreateConnection(created);

			ConnectionInfo read = DAL.GetConnection(guid);
			Assert.Equal(created.Name, read.Name);
			Assert.Equal(UpdateMethod.Push, read.UpdateMethod);
			Assert.Equal(new[] { "ger", "fre" }, read.TargetLangCodes);
			Assert.Equal(created.ConnectionParams[0].Value, read.ConnectionParams.Single().Value);
			Assert.Contains(DAL.ListConnections(), c => c.ConnectionGuid == guid);
			// The whole database file is read as UTF-8 text; the secret stored in clear would show
			// up in it as a substring.
			Assert.DoesNotContain(created.ConnectionParams[0].Value, Encoding.UTF8.GetString(File.ReadAllBytes(SqlCeConnectionPool.DatabaseFilePath)));

			read.Name = "Renamed";
			read.UpdateMethod = UpdateMethod.DoNothing;
			read.ConnectionParams[0].Value = "changed";
			// The update covers the name, the update method and a parameter value, and each one is
			// checked after a fresh read.
			DAL.UpdateConnection(read);
			ConnectionInfo updated = DAL.GetConnection(guid);
			Assert.Equal("Renamed", updated.Name);
			Assert.Equal(UpdateMethod.DoNothing, updated.UpdateMethod);
			Assert.Equal("changed", updated.ConnectionParams.Single().Value);

			DAL.DeleteConnection(guid);
			// The exception carries the Guid that was asked for.
			Assert.Equal(guid, Assert.Throws<ConnectionNotFoundException>(() => DAL.GetConnection(guid)).ConnectionGuid);
			Assert.DoesNotContain(DAL.ListConnections(), c => c.ConnectionGuid == guid);
		}

		[Fact]
		public void OnlyTheConnectedProjectsOfAConnectionAreNotifiedOfPushes()
		{
			DbUpgrade.UpgradeIfNeeded();
			Guid connectionGuid = DAL.CreateConnection(connection("Pushed", "x"));
			Guid project = Guid.NewGuid(), other = Guid.NewGuid();
			DAL.CreateProject(connectionGuid, project, "P1", "http://127.0.0.1:1/");
			// P2 has no callback URL; once it is disconnected, its lookup gives "", while a Guid
			// that was never created gives null.
			DAL.CreateProject(connectionGuid, other, "P2", null);
			DAL.DisconnectProject(connectionGuid, other);

			// A disconnected project is left out of the push list.
			Assert.Equal(new[] { project }, DAL.GetProjectGuidsForPush(connectionGuid));
			Assert.Equal(DAL.ProjectState.Disconnected, DAL.GetProjectStatus(other));
			Assert.Equal("", DAL.GetCallbackUrlOfProject(other));
			Assert.Null(DAL.GetCallbackUrlOfProject(Guid.NewGuid()));

			DAL.ReConnectProject(connectionGuid, other);
			Assert.Equal(2, DAL.GetProjectGuidsForPush(connectionGuid).Length);
			DAL.DeleteConnection(connectionGuid);
			// Deleting the connection removes its projects as well.
			Assert.Equal(DAL.ProjectState.DoesNotExist, DAL.GetProjectStatus(project));
		}

		[Fact]
		public void LogEntriesComeBackNewestFirstAndFiltered_WithDetailsById()
		{
			DbUpgrade.UpgradeIfNeeded();
			string conn = "log-" + Guid.NewGuid();
			CPLog.Write(CPLogSeverity.Info, conn, "p", "first", "alpha", "details 1");
			// The pauses give the three entries distinct timestamps. That fixes the newest-first
			// order, and it places `second` after the first write and before the second.
			Thread.Sleep(20);
			DateTime second = DateTime.UtcNow;
			CPLog.Write(CPLogSeverity.Warning, conn, "p", "second", "beta", "details 2");
			Thread.Sleep(20);
			CPLog.Write(CPLogSeverity.Error, conn, "p", "third", "alpha", "details 3");

			CPLogEntry[] all = history(conn);
			Assert.Equal(new[] { "third", "second", "first" }, all.Select(e => e.Event));
			Assert.All(all, e => Assert.Null(e.Details));
			Assert.Equal(new[] { "third", "second" }, history(conn, CPLogSeverity.Warning).Select(e => e.Event));
			Assert.Equal(new[] { "third" }, history(conn, maxRows: 1).Select(e => e.Event));
			// Entries at or after `second` are the second and the third.
			Assert.Equal(new[] { "third", "second" }, history(conn, start: second).Select(e => e.Event));
			// "ALPH" matches "alpha", so the info filter matches case-insensitively on part of the
			// text.
			Assert.Equal(new[] { "third", "first" }, history(conn, info: "ALPH").Select(e => e.Event));
			// all[1] is the "second" entry, because the list is newest first.
			Assert.Equal("details 2", LogDAL.GetLogEntryDetails(all[1].Id));
		}

		[Fact]
		public void OldLogEntriesArePurged_UnlessThePurgeIsCancelled()
		{
			// The purge pauses 2 seconds per week from the oldest entry on, so it starts from an empty log.
			newDatabase();
			DbUpgrade.UpgradeIfNeeded();
			string conn = "purge-" + Guid.NewGuid();
			// The entries are 10 days and 1 day old, so a 5-day limit removes only the first.
			LogDAL.WriteLog(new CPLogEntry(0, DateTime.UtcNow.AddDays(-10), conn, null, CPLogSeverity.Info, "old", null, null));
			LogDAL.WriteLog(new CPLogEntry(0, DateTime.UtcNow.AddDays(-1), conn, null, CPLogSeverity.Info, "recent", null, null));

			// The token is already cancelled, so this purge deletes nothing.
			LogDAL.DeleteOldLogs(5, new CancellationToken(true));
			Assert.Equal(2, history(conn).Length);

			LogDAL.DeleteOldLogs(5, CancellationToken.None);
			Assert.Equal(new[] { "recent" }, history(conn).Select(e => e.Event));
		}

		[Fact]
		public void PurgeSettingsAreInTheSettingsFileAfterARestart()
		{
			// The original values are kept and restored in finally, so the shared settings file is
			// left as it was for the tests that follow.
			int days = AppConfig.Instance.DeleteLogsAfterThisManyDays;
			bool disabled = AppConfig.Instance.DisablePurge;
			try
			{
				CPLog.PurgeLogAfterThisManyDays = 45;
				// Setting these CPLog properties is expected to write the settings file; the test
				// reads that file from disk below as a restart would.
				CPLog.DisablePurge = true;

				AppConfig restarted;
				using (var file = File.OpenRead(Path.Combine(AppConfig.DataDir, "MemoQCPServerConfig.xml")))
				{
					restarted = (AppConfig)new XmlSerializer(typeof(AppConfig)).Deserialize(file);
				}
				Assert.Equal(45, restarted.DeleteLogsAfterThisManyDays);
				Assert.True(restarted.DisablePurge);
			}
			finally
			{
				AppConfig.Instance.DeleteLogsAfterThisManyDays = days;
				AppConfig.Instance.DisablePurge = disabled;
				// Restoring the properties alone is not enough; SaveConfig writes the restored
				// values back to the file.
				AppConfig.Instance.SaveConfig();
			}
		}
	}
}
