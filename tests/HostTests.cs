/*
 * Runs the server host in-process on loopback WCF endpoints and drives its management, content and
 * file-manager services end to end. HostFixture creates a bare Git repository in a temp folder,
 * seeds it with one commit, points the shared AppConfig at fixed loopback addresses with IP
 * filtering off, and starts the service; Dispose stops it and restores the two base addresses.
 * Tests get a new client channel from the Mgt, Content and Files properties on each access, build
 * connections with NewConnection, and read ConnectorManager's operation counters to see which Git
 * connector calls happened. Tests that change shared configuration or statics restore them in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using LibGit2Sharp;
using RentaZo.CP.Common;
using RentaZo.CP.Common.ContentInterface;
using RentaZo.CP.Common.ContentInterface.Faults;
using RentaZo.CP.Common.FileManagerInterface;
using RentaZo.CP.Common.MgtInterface;
using RentaZo.CP.Connectors.Git;
using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Server;
using RentaZo.CP.Server.Data;
using RentaZo.CP.Server.RentaZoCpCallbackService;
using RentaZo.CP.WinServiceHost;
using Xunit;

using ConnectionInfo = RentaZo.CP.Common.MgtInterface.ConnectionInfo;
using ConnectionParam = RentaZo.CP.Common.MgtInterface.ConnectionParam;

namespace RentaZo.CP.Tests
{
	/// <summary>
	/// The server host started in this process on loopback ports, with a bare Git repository (file://) behind its Git connections.
	/// </summary>
	public class HostFixture : IDisposable
	{
		/// <summary>
		/// Content and management services listen on separate fixed ports; the callback base is
		/// where CallbackService listens and what test projects register as their callback URL.
		/// </summary>
		public const string ContentBase = "http://127.0.0.1:18180/RentaZoCPServices/";
		public const string MgtBase = "http://127.0.0.1:18181/RentaZoCPServices/";
		public const string CallbackBase = "http://127.0.0.1:18190/";

		/// <summary>
		/// The GUID in "N" format (32 hex digits, no dashes) keeps each fixture's folder unique; it
		/// holds the remote and is deleted in Dispose.
		/// </summary>
		public readonly string Root = Path.Combine(Path.GetTempPath(), "HostTests-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Points at the bare remote's file URI with empty credentials; used both as connection
		/// parameters and for browsing the connector without a stored connection.
		/// </summary>
		public readonly ConnectionParam[] GitParams;
		private readonly string remote;
		private readonly RentaZoCPService service = new RentaZoCPService();
		/// <summary>
		/// Field initializers run before the constructor body, so these are the configured
		/// addresses before they are overwritten, kept for Dispose to put back.
		/// </summary>
		private readonly string contentBase = AppConfig.Instance.WsIfConfig_Content.BaseAddress, mgtBase = AppConfig.Instance.WsIfConfig_Mgt.BaseAddress;

		public HostFixture()
		{
			remote = Path.Combine(Root, "remote.git");
			// A bare repository has no working tree, so CommitToRemote writes blobs, trees and
			// commits straight into the object database.
			LibGit2Sharp.Repository.Init(remote, true);
			// The seed gives browsing tests two files under docs and one filter configuration
			// under filter-configs.
			CommitToRemote(new Dictionary<string, string> { { "docs/a.txt", "alpha" }, { "docs/b.txt", "beta" },
				{ "filter-configs/plain.mqres", "<RentaZoFilterConfiguration filtername=\"PlainText\" name=\"Default\" />" } });
			GitParams = new[]
			{
				new ConnectionParam { Name = "RepositoryUrl", Value = new Uri(remote).AbsoluteUri },
				new ConnectionParam { Name = "Branch", Value = "master" },
				new ConnectionParam { Name = "UserName", Value = "" },
				new ConnectionParam { Name = "Password", Value = "" }
			};

			AppConfig.Instance.WsIfConfig_Content.BaseAddress = ContentBase;
			AppConfig.Instance.WsIfConfig_Content.IpFilterConfig.IpFilteringEnabled = false;
			AppConfig.Instance.WsIfConfig_Mgt.BaseAddress = MgtBase;
			AppConfig.Instance.WsIfConfig_Mgt.IpFilterConfig.IpFilteringEnabled = false;
			// From here on every test shares this one running server.
			service.StartServer();
		}

		public void Dispose()
		{
			service.StopServer();
			AppConfig.Instance.WsIfConfig_Content.BaseAddress = contentBase;
			AppConfig.Instance.WsIfConfig_Mgt.BaseAddress = mgtBase;
			// Persists the restored base addresses to the settings file.
			AppConfig.Instance.SaveConfig();
			try
			{
				// An IOException here is ignored, so a file still held open does not fail
				// teardown; the folder is then left behind.
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}

		/// <summary>Commits files on master of the bare remote, as another user's push would.</summary>
		public void CommitToRemote(Dictionary<string, string> files)
		{
			// Opens the bare remote anew on each call; it is disposed when the commit is done.
			using (var repo = new LibGit2Sharp.Repository(remote))
			{
				// Null on the first call, before master exists.
				Commit tip = repo.Branches["master"]?.Tip;
				// Starting from the tip's tree keeps earlier files; only the given paths are added
				// or replaced.
				var tree = tip == null ? new TreeDefinition() : TreeDefinition.From(tip.Tree);
				foreach (var file in files)
					tree.Add(file.Key, repo.ObjectDatabase.CreateBlob(new MemoryStream(Encoding.UTF8.GetBytes(file.Value))), Mode.NonExecutableFile);
				var signature = new LibGit2Sharp.Signature("developer", "developer@localhost", DateTimeOffset.Now);
				// The first commit has no parents; later ones have the old tip as their single
				// parent, so master moves forward linearly.
				Commit commit = repo.ObjectDatabase.CreateCommit(signature, signature, "content", repo.ObjectDatabase.CreateTree(tree), tip == null ? new Commit[0] : new[] { tip }, false);
				// Overwrite is allowed so the existing master ref is moved to the new commit.
				repo.Refs.Add("refs/heads/master", commit.Id, true);
				// HEAD is made to name master so the repository's default branch is master.
				repo.Refs.UpdateTarget("HEAD", "refs/heads/master");
			}
		}

		public static T Channel<T>(string address)
		{
			// Raised message size and reader quotas keep large payloads, such as 64 KiB file
			// chunks, from being refused by the binding's defaults.
			var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
			return new ChannelFactory<T>(binding, new EndpointAddress(address)).CreateChannel();
		}

		/// <summary>
		/// Each property access builds a new ChannelFactory and channel.
		/// </summary>
		public IMgtService Mgt => Channel<IMgtService>(MgtBase);
		public IContentService Content => Channel<IContentService>(ContentBase);
		/// <summary>
		/// The file manager lives under the content base at the service's relative address.
		/// </summary>
		public IFileManagerService Files => Channel<IFileManagerService>(ContentBase + RentaZoCPService.FileManagerRelativeAddress);

		/// <summary>
		/// The name takes 8 hex digits of a new GUID so connections from different tests do not
		/// collide; the targets de and fr are checked back by
		/// ManagesConnectionsAndTheirPushSubscriptions.
		/// </summary>
		public ConnectionInfo NewConnection(UpdateMethod updateMethod, string authId = null)
		{
			return new ConnectionInfo
			{
				Name = "HostTests " + Guid.NewGuid().ToString("N").Substring(0, 8),
				Description = "a test connection",
				ConnectorId = "Git",
				UpdateMethod = updateMethod,
				AuthId = authId,
				SourceLangCode = "en",
				TargetLangCodes = new[] { "de", "fr" },
				ConnectionParams = GitParams,
				ContentRules = new BasicContentRules()
			};
		}
	}

	/// <summary>
	/// Tests in the "Server" collection, including MaintenanceTests, run one after another, and all
	/// tests in this class share one HostFixture.
	/// </summary>
	[Collection("Server")]
	public class HostTests : IClassFixture<HostFixture>
	{
		private readonly HostFixture host;

		public HostTests(HostFixture host)
		{
			this.host = host;
		}

		/// <summary>
		/// Counters are process-wide and keyed "Git." plus the operation; TryGetValue leaves n at 0
		/// when the operation has never been counted, so callers compare against a baseline taken
		/// first.
		/// </summary>
		private static long count(string operation)
		{
			long n;
			ConnectorManager.Instance.FetchConnectorOperationData().TryGetValue("Git." + operation, out n);
			return n;
		}

		[Fact]
		public void HealthAnswersThreadsConnectionsAndOperationCounts()
		{
			// At least one Git connection must exist for ConnectionsCounts to hold a nonzero Git
			// entry.
			Guid connection = host.Mgt.CreateConnection(host.NewConnection(UpdateMethod.DoNothing));
			// Made before reading health, which then expects a nonzero Git.GetActivatedEdition
			// counter.
			host.Mgt.ListActivatedConnectorIds();

			// The _health endpoint answers JSON under the management base; each regex's [1-9]
			// requires the value's first digit to be nonzero, i.e. a positive count.
			string json = new WebClient().DownloadString(HostFixture.MgtBase + "_health");

			Assert.Matches("\"ThreadCount\":[1-9]", json);
			Assert.Matches("\"ConnectionsCounts\":\\[.*\\{\"Key\":\"Git\",\"Value\":[1-9]", json);
			Assert.Matches("\"OperationsActivated\":\\[.*\\{\"Key\":\"Git.GetActivatedEdition\",\"Value\":[1-9]", json);
			host.Mgt.DeleteConnection(connection);
		}

		[Fact]
		public void ManagesConnectionsAndTheirPushSubscriptions()
		{
			IMgtService mgt = host.Mgt;
			// Baselines, since earlier tests may have already raised these counters.
			long subscribed = count("SubscribeConnection"), unsubscribed = count("UnsubscribeConnection");

			// Creating a Push connection subscribes it with the connector exactly once.
			Guid guid = mgt.CreateConnection(host.NewConnection(UpdateMethod.Push));
			Assert.Equal(subscribed + 1, count("SubscribeConnection"));
			ConnectionInfo stored = mgt.GetConnection(guid);
			Assert.Equal(new[] { "de", "fr" }, stored.TargetLangCodes);
			Assert.Equal("master", stored.ConnectionParams.Single(p => p.Name == "Branch").Value);
			Assert.Contains(mgt.ListConnections(), c => c.ConnectionGuid == guid);

			stored.Description = "changed";
			stored.UpdateMethod = UpdateMethod.DoNothing;
			// Switching the stored connection from Push to DoNothing unsubscribes it once, checked
			// below.
			mgt.UpdateConnection(stored);
			Assert.Equal("changed", mgt.GetConnection(guid).Description);
			Assert.Equal(unsubscribed + 1, count("UnsubscribeConnection"));

			mgt.DeleteConnection(guid);
			Assert.DoesNotContain(mgt.ListConnections(), c => c.ConnectionGuid == guid);
			// A deleted connection faults with ConnectionNotFoundFault whose detail carries the
			// asked GUID.
			var fault = Assert.Throws<FaultException<ConnectionNotFoundFault>>(() => mgt.GetConnection(guid));
			Assert.Equal(guid, fault.Detail.ConnectionGuid);
		}

		[Fact]
		public void APushConnectionWhoseConnectorIsMissing_DoesNotStopTheStartsSubscriptionsAndCanBeDeleted()
		{
			ConnectionInfo orphan = host.NewConnection(UpdateMethod.Push);
			orphan.ConnectorId = "Removed";
			// DAL writes straight to the database, bypassing the management service, so neither
			// connection is subscribed yet; "Removed" matches no connector.
			Guid missing = DAL.CreateConnection(orphan);
			Guid git = DAL.CreateConnection(host.NewConnection(UpdateMethod.Push));
			long subscribed = count("SubscribeConnection");

			// As the service's start does.
			ContentManager.SubscribePushConnections();

			// The counter rising proves the Git connection was still subscribed after the one with
			// no connector.
			Assert.True(count("SubscribeConnection") > subscribed);
			// Both connections must also be deletable through the management service.
			host.Mgt.DeleteConnection(missing);
			host.Mgt.DeleteConnection(git);
		}

		[Fact]
		public void ChangeNoticesArrivingWhileTheBatchIsTaken_AreAllKept()
		{
			// Disposing the preprocessor at the end of the block ends its batching.
			using (var batching = new ContentChangedPreProcessor())
			{
				var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
				// The private timer handler is called directly by reflection so batches are taken
				// as often as possible, racing the producers.
				var tick = typeof(ContentChangedPreProcessor).GetMethod("myTimer_Elapsed", flags);
				var sent = new List<Guid>();
				// Sent batches arrive on the ticking thread, so the list is locked.
				batching.OnSignalContentChanged += guids => { lock (sent) sent.AddRange(guids); };
				// One list per producer thread, so each list has a single writer and needs no
				// lock.
				var noticed = new[] { new List<Guid>(), new List<Guid>() };
				var failures = new List<Exception>();
				DateTime end = DateTime.Now.AddSeconds(2);
				// Each thread repeats its step until the shared two-second deadline and records
				// the first exception it meets.
				Func<Action, Thread> loop = step => new Thread(() =>
				{
					try
					{
						while (DateTime.Now < end)
							step();
					}
					catch (Exception e)
					{
						lock (failures) failures.Add(e);
					}
				}) { IsBackground = true };
				// Two threads each send new GUIDs to ContentChanged while a third takes batches.
				var threads = noticed.Select(list => loop(() => { Guid g = Guid.NewGuid(); batching.ContentChanged(g); list.Add(g); }))
					.Concat(new[] { loop(() => tick.Invoke(batching, new object[] { null, null })) }).ToList();
				threads.ForEach(t => t.Start());

				// Each Join waits up to 30 seconds; All stops at the first thread still running.
				Assert.True(threads.All(t => t.Join(TimeSpan.FromSeconds(30))), "a thread hangs");
				Assert.Empty(failures);
				// Notices still waiting in the private myNotifications dictionary at the end.
				var pending = ((System.Collections.IDictionary)typeof(ContentChangedPreProcessor).GetField("myNotifications", flags).GetValue(batching)).Keys.Cast<Guid>();
				// Sorted equality demands that every noticed GUID was either sent or still
				// pending, with none lost or duplicated.
				Assert.Equal(noticed.SelectMany(list => list).OrderBy(g => g), pending.Concat(sent).OrderBy(g => g));
			}
		}

		[Fact]
		public void WsIfConfigIsSavedToTheSettingsFile()
		{
			IMgtService mgt = host.Mgt;
			// Kept to check the base address and to restore in finally.
			WsIfConfigInfo old = mgt.GetWsIfConfig();
			Assert.Equal(HostFixture.MgtBase, old.BaseAddress);
			try
			{
				// Filtering stays off, so the pattern is only stored and later calls are not
				// refused.
				mgt.SetWsIfConfig(new WsIfConfigInfo { BaseAddress = old.BaseAddress, IpFilteringEnabled = false, IpAddresses = new[] { "127.0.7.*" } });

				Assert.Equal(new[] { "127.0.7.*" }, mgt.GetWsIfConfig().IpAddresses);
				var xml = new XmlDocument();
				// Reads the settings file the server writes in its data folder, proving the
				// setting was saved and not only held in memory.
				xml.Load(Path.Combine(AppConfig.DataDir, "MemoQCPServerConfig.xml"));
				Assert.Equal("127.0.7.*", xml.SelectSingleNode("/AppConfig/WsIfConfig_Mgt/IpFilterConfig/IpAddressesIncluded/string").InnerText);
			}
			finally
			{
				// Restores the previous base address, filter flag and patterns.
				mgt.SetWsIfConfig(old);
			}
		}

		[Fact]
		public void LoggedEventsAreInTheHistoryWithDetails()
		{
			Guid connection = host.Mgt.CreateConnection(host.NewConnection(UpdateMethod.DoNothing));
			string message = "event " + Guid.NewGuid();

			host.Content.LogEvent(connection, Guid.NewGuid(), LogSeverity.Warning, message, "the info", "the details");

			// A filter of Info with the unique event text finds the single Warning entry, while
			// Error below finds none, so the filter's severity acts as a lower bound.
			CPLogEntry entry = host.Mgt.GetLogHistory(new CPLogEntryFilter { Severity = CPLogSeverity.Info, Event = message }, true).Single();
			Assert.Equal(CPLogSeverity.Warning, entry.Severity);
			// The entry names the connection by its display name, not its GUID.
			Assert.Equal(host.Mgt.GetConnection(connection).Name, entry.Connection);
			Assert.Equal("the info", entry.Info);
			Assert.Equal("the details", host.Mgt.GetLogEntryDetails(entry.Id));
			Assert.Empty(host.Mgt.GetLogHistory(new CPLogEntryFilter { Severity = CPLogSeverity.Error, Event = message }, false));
			host.Mgt.DeleteConnection(connection);
		}

		[Fact]
		public void PurgeSettingsAreKept()
		{
			IMgtService mgt = host.Mgt;
			int days = mgt.GetPreviousDeleteAfterThisManyDaysValue();
			bool disabled = AppConfig.Instance.DisablePurge;
			try
			{
				// A value of 0 reads back as 1, so the stored number of days is at least 1.
				mgt.ConfigureServerDeleteAfterDays(0);
				Assert.Equal(1, mgt.GetPreviousDeleteAfterThisManyDaysValue());
				mgt.ConfigureServerDeleteAfterDays(30);
				mgt.DisablePurge(false);
				Assert.Equal(30, mgt.GetPreviousDeleteAfterThisManyDaysValue());
				Assert.True(mgt.IsServerConfigured());
				Assert.False(mgt.IsPurgeDisabled());
				mgt.DisablePurge(true);
				Assert.True(mgt.IsPurgeDisabled());
			}
			finally
			{
				// Restored through AppConfig directly so the exact previous values come back,
				// including any the service would change.
				AppConfig.Instance.DeleteLogsAfterThisManyDays = days;
				AppConfig.Instance.DisablePurge = disabled;
				AppConfig.Instance.SaveConfig();
			}
		}

		[Fact]
		public void CallbackUrlsAreListedUpdatedAndTested()
		{
			Guid connection = host.Mgt.CreateConnection(host.NewConnection(UpdateMethod.Push));
			// A unique URL on an unused port, so it can be told apart from other projects' URLs.
			string oldUrl = "http://127.0.0.1:18191/" + Guid.NewGuid().ToString("N") + "/";
			// Projects are created through DAL since no content call has made one.
			DAL.CreateProject(connection, Guid.NewGuid(), "project", oldUrl);
			Assert.Contains(oldUrl, host.Mgt.ListCallbackUrls());

			// Replaces the URL of every project that used it.
			host.Mgt.UpdateCallbackUrl(oldUrl, HostFixture.CallbackBase);
			Assert.DoesNotContain(oldUrl, host.Mgt.ListCallbackUrls());
			Assert.Contains(HostFixture.CallbackBase, host.Mgt.ListCallbackUrls());

			using (var callback = new CallbackService())
			{
				// While CallbackService listens, the test call succeeds and reaches ContentChanged
				// with an empty project GUID.
				Assert.True(host.Mgt.TestCallbackUrl(HostFixture.CallbackBase));
				Assert.Equal(Guid.Empty, callback.Calls.Single().Item2);
			}
			// After the host is closed nothing listens on the port, so the test answers false.
			Assert.False(host.Mgt.TestCallbackUrl(HostFixture.CallbackBase));
			host.Mgt.DeleteConnection(connection);
		}

		[Fact]
		public void PushNoticeReachesTheCallbackAndATrueAnswerDisconnects()
		{
			TimeSpan pollInterval = GitConnector.PollInterval;
			// A one-second poll lets the Git connector see the new commit quickly; restored in
			// finally.
			GitConnector.PollInterval = TimeSpan.FromSeconds(1);
			try
			{
				Guid connection = host.Mgt.CreateConnection(host.NewConnection(UpdateMethod.Push));
				Guid removed = Guid.NewGuid(), kept = Guid.NewGuid();
				DAL.CreateProject(connection, removed, "removed project", HostFixture.CallbackBase);
				DAL.CreateProject(connection, kept, "kept project", HostFixture.CallbackBase);

				using (var callback = new CallbackService(removed))
				{
					// The connector's poll sees the new commit; the server batches the notice for 10 to 30 seconds.
					host.CommitToRemote(new Dictionary<string, string> { { "docs/c.txt", "gamma" } });
					// Waits up to 60 one-second sleeps for the removed project to disconnect,
					// ending early once it does.
					for (int i = 0; i < 60 && DAL.GetProjectStatus(removed) != DAL.ProjectState.Disconnected; i++)
						Thread.Sleep(1000);

					// Both projects of the connection get a notice; other connections' calls are
					// ignored.
					Assert.Equal(new[] { removed, kept }.OrderBy(g => g), callback.Calls.Where(c => c.Item1 == connection).Select(c => c.Item2).OrderBy(g => g));
				}
				// The callback answered true only for removed, so only removed is disconnected and
				// kept stays connected.
				Assert.Equal(DAL.ProjectState.Disconnected, DAL.GetProjectStatus(removed));
				Assert.Equal(DAL.ProjectState.Connected, DAL.GetProjectStatus(kept));
				host.Mgt.DeleteConnection(connection);
			}
			finally
			{
				GitConnector.PollInterval = pollInterval;
			}
		}

		[Fact]
		public void NoConnectorIsActivatedAndContentOperationsAreRefused()
		{
			// With no connector activated, content operations on the connection must be refused.
			Assert.Empty(host.Mgt.ListActivatedConnectorIds());

			Guid connection = host.Mgt.CreateConnection(host.NewConnection(UpdateMethod.DoNothing));
			Guid project = Guid.NewGuid();
			IContentService content = host.Content;
			// The content service hides connections whose connector is not activated.
			Assert.DoesNotContain(content.ListConnections(false, null), c => c.ConnectionGuid == connection);
			var request = new GetConnectionContentInfoRequest { ConnectionGuid = connection, ProjectGuid = project, ProjectName = "p", CallbackUrl = "" };
			foreach (Action call in new Action[]
			{
				() => content.GetConnectionContentInfo(request, false, null),
				() => content.GetContent(connection, project, "docs/a.txt", null, false, null),
				() => content.ExportContent(connection, project, "docs/a.txt", null, false, null),
				() => content.SetContent(connection, project, "docs/a.txt", null, "de", new byte[] { 1 }, false, null)
			})
			{
				// Each call faults with a GenericFault whose message contains "not activated".
				var fault = Assert.Throws<FaultException<GenericFault>>(call);
				Assert.Contains("not activated", fault.Detail.Message);
			}
			// The refused GetConnectionContentInfo did not create the project.
			Assert.Equal(DAL.ProjectState.DoesNotExist, DAL.GetProjectStatus(project));
			host.Mgt.DeleteConnection(connection);
		}

		[Fact]
		public void BrowsesTheConnectorWithExportPathPreview()
		{
			IMgtService mgt = host.Mgt;

			// Browses the seeded remote directly by connector id and parameters, with no stored
			// connection.
			Assert.Equal(new[] { "docs", "filter-configs" }, mgt.GetChildContainers("", "Git", host.GitParams));
			Assert.Equal(new[] { "docs/a.txt", "docs/b.txt" }, mgt.GetChildObjects("docs", "Git", host.GitParams));
			// The reported type is the configuration's filtername and name joined by " - ".
			Assert.Equal("PlainText - Default", mgt.GetFilterConfigType("filter-configs/plain.mqres", "Git", host.GitParams));

			// For docs/a.txt and target de the rule gives branch master, path docs, name a, ext
			// .txt, so out/master/docs/a.de.txt.
			var rules = new BasicContentRules { IncludeFilters = new[] { new IncludeFilter { Filter = "docs/*", TargetLangCodes = "" } }, ExportRule = "out/{branch}/{path}/{name}.{lang}{ext}" };
			ContentObjectInfoEx[] objects = mgt.GetContentObjectInfoList(new ContentObjectInfoRequest
			{
				ConnectorId = "Git", ContentRules = rules, ConnectionParameters = host.GitParams, TargetLanguage = new[] { "de" }
			});
			Assert.Equal(new[] { "docs/a.txt => out/master/docs/a.de.txt", "docs/b.txt => out/master/docs/b.de.txt" },
				objects.Select(o => o.ContentId + " => " + o.ExportTarget));

		}

		[Fact]
		public void ContentServiceChecksAuthIdAndKeepsProjectsAndReports()
		{
			// The connection is stored with auth id "auth-1"; content calls must pass it.
			ConnectionInfo info = host.NewConnection(UpdateMethod.DoNothing, "auth-1");
			Guid connection = host.Mgt.CreateConnection(info);
			Guid project = Guid.NewGuid();
			DAL.CreateProject(connection, project, "report project", "");
			IContentService content = host.Content;

			RentaZo.CP.Common.ContentInterface.ConnectionInfo header = content.GetConnection(connection, "auth-1");
			Assert.Equal(info.Name, header.Name);
			// The prefix is the connector id in lower case.
			Assert.Equal("git", header.ConnectorPrefix);
			// A wrong auth id faults with InvalidAuthIdFault before anything is done.
			Assert.Throws<FaultException<InvalidAuthIdFault>>(() => content.GetConnection(connection, "auth-2"));
			Assert.Throws<FaultException<InvalidAuthIdFault>>(() => content.DisconnectProject(connection, project, "auth-2"));

			// Disconnect and reconnect switch the project's stored state, checked through DAL.
			content.DisconnectProject(connection, project, "auth-1");
			Assert.Equal(DAL.ProjectState.Disconnected, DAL.GetProjectStatus(project));
			content.ReConnectProject(connection, project, "auth-1");
			Assert.Equal(DAL.ProjectState.Connected, DAL.GetProjectStatus(project));

			// The report bytes are written to disk unchanged, as the read-back comparison shows.
			content.StoreReport(connection, project, Encoding.UTF8.GetBytes("a;b\n1;2\n"), "auth-1");
			string connectionDir, projectDir;
			DAL.GetConnectionAndProjectReportDir(connection, project, out connectionDir, out projectDir);
			// Single asserts exactly one Update-*.csv file in the project's report folder under
			// ContentLogBasePath.
			string report = Directory.GetFiles(Path.Combine(AppConfig.Instance.ContentLogBasePath, connectionDir, projectDir), "Update-*.csv").Single();
			Assert.Equal("a;b\n1;2\n", File.ReadAllText(report));
			host.Mgt.DeleteConnection(connection);
		}

		[Fact]
		public void FileServiceMovesFilesInChunks()
		{
			IFileManagerService files = host.Files;
			// The cast keeps the low byte of i*7, so values cycle through 0 to 255; 150000 bytes.
			byte[] data = Enumerable.Range(0, 150000).Select(i => (byte)(i * 7)).ToArray();
			var zipped = new MemoryStream();
			// Disposing the zip stream finishes the archive and closes zipped; ToArray still works
			// on a closed MemoryStream.
			using (var zip = new ZipOutputStream(zipped))
			{
				zip.PutNextEntry(new ZipEntry("data.bin"));
				zip.Write(data, 0, data.Length);
			}

			// Uploaded once raw and once zipped with the flag true; both must download as the
			// original data with its original size.
			foreach (var upload in new[] { Tuple.Create(data, false), Tuple.Create(zipped.ToArray(), true) })
			{
				Guid fileGuid = files.BeginChunkedFileUpload("data.bin", upload.Item2);
				// 150000 bytes go as chunks of 65536, 65536 and 18928.
				for (int offset = 0; offset < upload.Item1.Length; offset += 65536)
					files.AddNextFileChunk(fileGuid, upload.Item1.Skip(offset).Take(65536).ToArray());
				files.EndChunkedFileUpload(fileGuid);

				string fileName;
				int fileSize;
				Guid session = files.BeginChunkedFileDownload(fileGuid, false, out fileName, out fileSize);
				Assert.Equal("data.bin", fileName);
				Assert.Equal(data.Length, fileSize);
				var downloaded = new List<byte>();
				byte[] chunk;
				// The download ends at the first empty chunk.
				while ((chunk = files.GetNextFileChunk(session, 65536)).Length > 0)
					downloaded.AddRange(chunk);
				files.EndChunkedFileDownload(session);
				Assert.Equal(data, downloaded.ToArray());

				files.DeleteFile(fileGuid);
				// Once deleted, the file can no longer be downloaded.
				Assert.ThrowsAny<FaultException>(() => files.BeginChunkedFileDownload(fileGuid, false, out fileName, out fileSize));
			}
		}

		[Fact]
		public void FileServiceRefusesUnknownSessions()
		{
			IFileManagerService files = host.Files;
			// GUIDs no session was started for fault in every upload and download step.
			Assert.ThrowsAny<FaultException>(() => files.AddNextFileChunk(Guid.NewGuid(), new byte[] { 1 }));
			Assert.ThrowsAny<FaultException>(() => files.EndChunkedFileUpload(Guid.NewGuid()));
			Assert.ThrowsAny<FaultException>(() => files.GetNextFileChunk(Guid.NewGuid(), 10));
			Assert.ThrowsAny<FaultException>(() => files.EndChunkedFileDownload(Guid.NewGuid()));
		}

		[Fact]
		public void CallerOutsideTheIpFilterIsRefused()
		{
			// The filter object is the running service's configuration, so changes here take
			// effect without a restart.
			IpFilterConfig filter = AppConfig.Instance.WsIfConfig_Content.IpFilterConfig;
			List<string> included = filter.IpAddressesIncluded;
			try
			{
				// Neither pattern matches the client's address 127.0.0.1.
				filter.IpAddressesIncluded = new List<string> { "127.9.*.*", "127.0.0.2" };
				filter.IpFilteringEnabled = true;
				var fault = Assert.ThrowsAny<FaultException>(() => host.Content.GetApiVersion());
				Assert.Contains("Access denied", fault.Message);
				// The file manager endpoint is filtered too.
				Assert.ThrowsAny<FaultException>(() => host.Files.DeleteFile(Guid.NewGuid()));

				filter.IpAddressesIncluded.Add("127.*.0.1");
				Assert.Equal("1.0.0", host.Content.GetApiVersion());
			}
			finally
			{
				// Filtering is turned off and the previous list put back.
				filter.IpFilteringEnabled = false;
				filter.IpAddressesIncluded = included;
			}
		}

		/// <summary>The rentaZo callback service on a loopback port, answering true for the given projects.</summary>
		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
		private class CallbackService : ICpCallbackService, IDisposable
		{
			private readonly Guid[] removedProjects;
			private readonly ServiceHost serviceHost;
			public readonly List<Tuple<Guid, Guid>> Calls = new List<Tuple<Guid, Guid>>();

			public CallbackService(params Guid[] removedProjects)
			{
				this.removedProjects = removedProjects;
				// Listens on the callback base followed by the callback service's path.
				serviceHost = new ServiceHost(this, new Uri(HostFixture.CallbackBase + "memoqcpcallbackservices/content/cpcallback"));
				serviceHost.AddServiceEndpoint(typeof(ICpCallbackService), new BasicHttpBinding(), "");
				serviceHost.Open();
			}

			public bool ContentChanged(Guid connectionGuid, Guid projectGuid)
			{
				// Calls can arrive on several service threads at once, so the list is locked.
				lock (Calls)
					Calls.Add(Tuple.Create(connectionGuid, projectGuid));
				// True asks the server to disconnect that project.
				return removedProjects.Contains(projectGuid);
			}

			public void Dispose()
			{
				serviceHost.Close();
			}
		}
	}
}
