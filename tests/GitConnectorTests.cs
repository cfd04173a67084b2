/*
 * Each test gets its own temp root holding a bare repository with five files, committed one at a
 * time onto master. The root also holds a TestServerApp folder where the connector keeps its
 * working clones. The connection parameters reach the repository by file URL and name the master
 * branch and credentials. The tests call the connector only through IConnector: browsing, listing
 * filtered content, reading, pushing, push conflicts, change polling, broken working folders,
 * refused credentials and the licence check. Dispose deletes the whole root.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LibGit2Sharp;
using RentaZo.CP.Connectors.Git;
using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Connectors.Interfaces.Exceptions;
using Xunit;

using ConnectionParam = RentaZo.CP.Connectors.Interfaces.ConnectionParam;

namespace RentaZo.CP.Tests
{
    /// <summary>
    /// The Git connector as the server loads it, on a bare repository in a temp folder reached by a file:// URL.
    /// </summary>
    public class GitConnectorTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" format has no hyphens; it gives every test instance a folder of its own.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "GitConnectorTests-" + Guid.NewGuid().ToString("N"));
        private readonly string remote;
        private readonly TestServerApp serverApp;
        private readonly IConnector connector = new GitConnector();
        private readonly ConnectionParam[] connectionParams;
        private readonly IFileInclusionFilter filter = new TestFilter();

        public GitConnectorTests()
        {
            remote = Path.Combine(root, "remote.git");
            // The repository is bare and has no working tree, so CommitToRemote writes objects and
            // refs directly.
            LibGit2Sharp.Repository.Init(remote, true);
            // Each commit builds on the previous tip, so master ends with all five files; top.txt
            // is the only file at the root.
            CommitToRemote("docs/readme.md", "Hello");
            CommitToRemote("docs/guide.xml", "<guide/>");
            CommitToRemote("src/app.cs", "class App {}");
            CommitToRemote("config/filter.mqres", "<RentaZoResource/>");
            CommitToRemote("top.txt", "top");

            // The server temp folder sits under root, so Dispose also removes the connector's
            // clones.
            serverApp = new TestServerApp(Path.Combine(root, "server-temp"));
            // Initialize hands the connector the server side it uses for its temp folder, change
            // notices and the licence check.
            connector.Initialize(serverApp);
            connectionParams = new[]
            {
                new ConnectionParam(GitConnector.RepositoryUrlParam, new Uri(remote).AbsoluteUri),
                new ConnectionParam(GitConnector.BranchParam, "master"),
                new ConnectionParam(GitConnector.UserNameParam, "translator"),
                new ConnectionParam(GitConnector.PasswordParam, "secret")
            };
        }

        public void Dispose()
        {
            try
            {
                // An IOException from the delete is swallowed, so cleanup never fails a test.
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void BrowsesFoldersAndFiles()
        {
            // "" is the root; the containers come back sorted, and top.txt is not a container.
            Assert.Equal(new[] { "config", "docs", "src" }, connector.GetChildContainers("", connectionParams));
            // The folder is asked for with a leading slash, and the objects come back as full
            // paths without one.
            Assert.Equal(new[] { "docs/guide.xml", "docs/readme.md" }, connector.GetChildObjects("/docs", connectionParams));
            Assert.Equal(new[] { "top.txt" }, connector.GetChildObjects("", connectionParams));
        }

        [Fact]
        public void ListsIncludedContentWithLanguages()
        {
            // TestFilter includes readme.md with no languages and guide.xml with de-DE and fr-FR;
            // the .cs, .mqres and .txt files are left out.
            ContentInfo[] content = connector.GetContentInfoArray(new ContentAccessInfo(connectionParams, filter));

            Assert.Equal(new[] { "docs/guide.xml:de-DE,fr-FR", "docs/readme.md:" }, content.Select(c => c.ContentId + ":" + c.TargetLangCodes));
            // content[1] is readme.md; its Version is the blob SHA of the file at master's tip.
            Assert.Equal(RemoteBlobSha("docs/readme.md"), content[1].Version);
            Assert.False(connector.IsContentIncluded(new ContentAccessInfo(connectionParams, filter), "src/app.cs"));
        }

        [Fact]
        public void ReadsFileAndItsVersion()
        {
            string version;
            byte[] content = connector.GetContent(connectionParams, "docs/readme.md", null, false, out version);

            Assert.Equal("Hello", Encoding.UTF8.GetString(content));
            Assert.Equal(RemoteBlobSha("docs/readme.md"), version);
            // A request for version "0000" with the flag set finds no content and throws.
            Assert.Throws<ContentNotFoundException>(() => connector.GetContent(connectionParams, "docs/readme.md", "0000", true, out version));
        }

        [Fact]
        public void ReadsFilterConfigOrSaysItIsMissing()
        {
            Assert.Equal("<RentaZoResource/>", connector.GetFilterConfig(connectionParams, "config/filter.mqres"));

            var e = Assert.Throws<FilterConfigNotFoundException>(() => connector.GetFilterConfig(connectionParams, "config/missing.mqres"));
            // The exception carries the path that was asked for.
            Assert.Equal("config/missing.mqres", e.Path);
        }

        [Fact]
        public void WrittenTranslationReachesTheRemote()
        {
            // The result is checked through a separate fresh clone of the remote, not the
            // connector's own working clone.
            connector.SetContent(connectionParams, "docs/readme.de-DE.md", Encoding.UTF8.GetBytes("Hallo"));

            string otherClone = Path.Combine(root, "other");
            LibGit2Sharp.Repository.Clone(new Uri(remote).AbsoluteUri, otherClone);
            Assert.Equal("Hallo", File.ReadAllText(Path.Combine(otherClone, "docs", "readme.de-DE.md")));
        }

        [Fact]
        public void PushRejectedByNewerRemoteCommit()
        {
            // This call makes the connector's working clone at the current tip; the commit that
            // follows leaves that clone behind the remote.
            connector.GetChildObjects("", connectionParams);
            CommitToRemote("docs/new.md", "newer");

            Assert.Throws<GitConflictException>(() => connector.SetContent(connectionParams, "docs/readme.de-DE.md", Encoding.UTF8.GetBytes("Hallo")));

            // The clone took the remote's tip, so the next try goes through and keeps the newer commit.
            connector.SetContent(connectionParams, "docs/readme.de-DE.md", Encoding.UTF8.GetBytes("Hallo"));
            // After the retry, both the newer commit's file and the translation are on the remote.
            Assert.NotNull(RemoteBlobSha("docs/new.md"));
            Assert.NotNull(RemoteBlobSha("docs/readme.de-DE.md"));
        }

        [Fact]
        public void NewRemoteCommitOfIncludedFileReachesContentChanged()
        {
            // PollInterval is static, so it is restored in finally; 200 ms lets the polling notice
            // a change within the waits below.
            TimeSpan pollInterval = GitConnector.PollInterval;
            GitConnector.PollInterval = TimeSpan.FromMilliseconds(200);
            Guid connectionGuid = Guid.NewGuid();
            connector.SubscribeConnection(connectionGuid, filter, connectionParams);
            try
            {
                CommitToRemote("src/app.cs", "class App { }");
                Guid changed;
                // src/app.cs is excluded by the filter, so no notice is expected within 1.5
                // seconds.
                Assert.False(serverApp.Changed.TryTake(out changed, 1500));

                CommitToRemote("docs/readme.md", "Hello again");
                // A change to the included readme.md should arrive within 10 seconds, carrying the
                // subscribed Guid.
                Assert.True(serverApp.Changed.TryTake(out changed, 10000));
                Assert.Equal(connectionGuid, changed);
            }
            finally
            {
                // The subscription is ended before the interval is restored.
                connector.UnsubscribeConnection(connectionGuid);
                GitConnector.PollInterval = pollInterval;
            }
        }

        [Fact]
        public void WorkingFolderNotARepositoryGivesClientErrors()
        {
            // The call makes the working clone, so the Git folder holds one folder, which Single
            // checks.
            connector.GetChildObjects("", connectionParams);
            string workingFolder = Directory.GetDirectories(Path.Combine(serverApp.TempFolder, "Git")).Single();

            // A folder that is not empty but holds no repository.
            Directory.Delete(workingFolder, true);
            Directory.CreateDirectory(workingFolder);
            // The stray file makes the folder non-empty while it holds no repository.
            File.WriteAllText(Path.Combine(workingFolder, "stray.txt"), "stray");
            var e = Assert.Throws<ConnectorException>(() => connector.GetChildObjects("", connectionParams));
            Assert.Contains("is not a valid working directory", e.Message);

            // A file where the clone should go.
            Directory.Delete(workingFolder, true);
            // A file now takes the path where the clone folder would go.
            File.WriteAllText(workingFolder, "stray");
            e = Assert.Throws<ConnectorException>(() => connector.GetChildObjects("", connectionParams));
            Assert.Contains("where the remote repository can be cloned", e.Message);
        }

        [Fact]
        public void RefusedCredentialsGiveUnauthorizedAccess()
        {
            // An HTTP remote on this machine that refuses every user name and password.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // Binding port 0 makes the system pick a free port; the probe is stopped so
            // HttpListener can take that port.
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            // HttpListener prefixes must end with "/".
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            int tries = 0;
            // Every request gets a 401 with a Basic challenge, and tries counts the requests that
            // carried an Authorization header. Closing the listener in finally ends this loop.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    if (context.Request.Headers["Authorization"] != null)
                        tries++;
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"git\"");
                    context.Response.Close();
                }
            });
            try
            {
                // The first parameter, the repository URL, is replaced with the HTTP URL; the
                // branch, user name and password are kept.
                ConnectionParam[] httpParams = new[] { new ConnectionParam(GitConnector.RepositoryUrlParam, "http://127.0.0.1:" + port + "/repo.git") }
                    .Concat(connectionParams.Skip(1)).ToArray();

                // The exception type is written out in full to keep it apart from
                // System.UnauthorizedAccessException.
                var e = Assert.Throws<Connectors.Interfaces.Exceptions.UnauthorizedAccessException>(() => connector.GetChildObjects("", httpParams));
                Assert.Contains("refused the credentials", e.Message);
                // Exactly two requests carried credentials before the connector gave up.
                Assert.Equal(2, tries);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void EditionIsNotActivatedWhenTheServerRefusesTheLicence()
        {
            // TestServerApp.GetEdition throws, and the connector reports NotActivated instead of
            // passing the exception on.
            Assert.Equal(Edition.NotActivated, connector.GetActivatedEdition());
            Assert.Equal(GitConnector.LicenseFunctionNumber, serverApp.AskedFunction);
        }

        /// <summary>
        /// Commits one file on master of the bare remote, as another user's push would.
        /// </summary>
        private void CommitToRemote(string path, string text)
        {
            using (var repo = new LibGit2Sharp.Repository(remote))
            {
                // Tip is null before the first commit, which then starts from an empty tree with
                // no parents.
                Commit tip = repo.Branches["master"]?.Tip;
                TreeDefinition tree = tip == null ? new TreeDefinition() : TreeDefinition.From(tip.Tree);
                // The file's entry is added to the tip's tree, or replaced if it is already there,
                // as a non-executable file.
                tree.Add(path, repo.ObjectDatabase.CreateBlob(new MemoryStream(Encoding.UTF8.GetBytes(text))), Mode.NonExecutableFile);
                var signature = new LibGit2Sharp.Signature("developer", "developer@localhost", DateTimeOffset.Now);
                Commit commit = repo.ObjectDatabase.CreateCommit(signature, signature, "Change " + path, repo.ObjectDatabase.CreateTree(tree),
                    tip == null ? new Commit[0] : new[] { tip }, false);
                // Overwriting refs/heads/master moves the branch to the new commit; HEAD points at
                // master so that clones check it out.
                repo.Refs.Add("refs/heads/master", commit.Id, true);
                repo.Refs.UpdateTarget("HEAD", "refs/heads/master");
            }
        }

        private string RemoteBlobSha(string path)
        {
            using (var repo = new LibGit2Sharp.Repository(remote))
            {
                // This gives null when the path is not in master's tip.
                return repo.Branches["master"].Tip[path]?.Target.Sha;
            }
        }

        /// <summary>
        /// Includes *.md (project languages) and *.xml (German and French).
        /// </summary>
        private class TestFilter : IFileInclusionFilter
        {
            public InclusionStatus GetInclusionInfo(string fileName)
            {
                return RunFilter(fileName).Status;
            }

            /// <summary>
            /// The second FilterResult argument is the language list; ContentInfo.TargetLangCodes
            /// shows it as given.
            /// </summary>
            public FilterResult RunFilter(string fileName)
            {
                if (fileName.EndsWith(".md"))
                    return new FilterResult(InclusionStatus.Included, "");
                if (fileName.EndsWith(".xml"))
                    return new FilterResult(InclusionStatus.Included, "de-DE,fr-FR");
                return new FilterResult(InclusionStatus.NotIncluded, "");
            }
        }

        /// <summary>
        /// The server's side: a temp folder, content-change notices, and a licence check that refuses like the server's
        /// (ServerApp.GetEdition throws NotSupportedException for the refused code).
        /// </summary>
        private class TestServerApp : IServerApp
        {
            public TestServerApp(string tempFolder)
            {
                TempFolder = tempFolder;
                Directory.CreateDirectory(tempFolder);
            }

            public string TempFolder { get; }
            /// <summary>
            /// The connector's poll adds to this collection while the test waits on it with TryTake
            /// and a timeout.
            /// </summary>
            public BlockingCollection<Guid> Changed { get; } = new BlockingCollection<Guid>();
            public int AskedFunction { get; private set; }

            public void WriteLog(CPLogSeverity severity, string connection, string project, string event_, string info, string details)
            {
            }

            public void ContentChanged(Guid connectionGuid)
            {
                Changed.Add(connectionGuid);
            }

            public string GetTemporaryFolder()
            {
                return TempFolder;
            }

            public Edition GetEdition(int funcNum)
            {
                AskedFunction = funcNum;
                // The requested function number is recorded before the throw, so the licence test
                // can check it.
                throw new NotSupportedException();
            }
        }
    }
}
