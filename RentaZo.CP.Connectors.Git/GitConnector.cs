/*
 * The Git connector plug-in: the connections' content is the files of one branch of a remote Git
 * repository. It keeps one local clone per remote and branch under the server's temporary folder,
 * cloned on first use; before each read it fetches and moves the branch to the remote's tip. Content
 * ids are repository paths ('/'-separated, "" is the root), a content's version is its blob hash. A
 * translation is committed on the branch as last read and pushed; when the remote has moved on since,
 * the push is refused (GitConflictException) and the clone takes the remote's tip for the next try.
 *
 * Connection parameters:
 *   RepositoryUrl  the remote repository, e.g. https://server/repo.git or file:///srv/git/repo.git
 *   Branch         the branch, e.g. master
 *   UserName       user name of the remote (may be empty)
 *   Password       password or access token of the remote (may be empty)
 * Export rule token: {branch} (the Branch parameter). Licence function number: 1002.
 * Push connections: a timer per connection (PollInterval) compares the included files at the branch's
 * tip with those of the last poll and calls IServerApp.ContentChanged when they differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

using RentaZo.CP.Connectors.Git.GitClient;
using RentaZo.CP.Connectors.Git.GitClient.Credentials;
using RentaZo.CP.Connectors.Interfaces;
using RentaZo.CP.Connectors.Interfaces.Exceptions;

using UnauthorizedAccessException = RentaZo.CP.Connectors.Interfaces.Exceptions.UnauthorizedAccessException;

namespace RentaZo.CP.Connectors.Git
{
    public class GitConnector : IConnector
    {
        public const string ConnectorId = "Git";
        public const string RepositoryUrlParam = "RepositoryUrl";
        public const string BranchParam = "Branch";
        public const string UserNameParam = "UserName";
        public const string PasswordParam = "Password";
        public const string BranchToken = "branch";
        public const int LicenseFunctionNumber = 1002;

        /// <summary>
        /// How often a push connection looks at its remote repository.
        /// </summary>
        internal static TimeSpan PollInterval = TimeSpan.FromMinutes(1);

        private readonly Dictionary<string, object> folderLocks = new Dictionary<string, object>();
        private readonly Dictionary<Guid, Subscription> subscriptions = new Dictionary<Guid, Subscription>();
        private IServerApp serverApp;

        public void Initialize(IServerApp serverApp)
        {
            this.serverApp = serverApp;
        }

        public ConnectorInfo GetConnectorInfo()
        {
            return new ConnectorInfo(ConnectorId, "Git", "git");
        }

        public Edition GetActivatedEdition()
        {
            try
            {
                return serverApp.GetEdition(LicenseFunctionNumber);
            }
            catch (NotSupportedException)
            {
                // The server refuses the licence.
                return Edition.NotActivated;
            }
        }

        public ContentInfo[] GetContentInfoArray(ContentAccessInfo accessInfo)
        {
            return Read(accessInfo.ConnectionParams, (repository, branch) =>
                ListFiles(repository, branch)
                    .Select(entry => new { entry, filterResult = accessInfo.Filter.RunFilter(entry.Path) })
                    .Where(x => x.filterResult.Status == InclusionStatus.Included)
                    .Select(x => new ContentInfo(x.entry.Path, x.entry.Name, x.entry.Hash, x.entry.Size, x.filterResult.TargetLangCodes))
                    .ToArray());
        }

        public IEnumerable<ContentInfo> GetContentObjectInfoList(ContentAccessInfo accessInfo)
        {
            return GetContentInfoArray(accessInfo);
        }

        public bool IsContentIncluded(ContentAccessInfo accessInfo, string contentId)
        {
            return accessInfo.Filter.GetInclusionInfo(contentId) == InclusionStatus.Included;
        }

        public string[] GetChildContainers(string fullPath, ConnectionParam[] connectionParams)
        {
            return Read(connectionParams, (repository, branch) =>
                FindEntries(fullPath, () => repository.GetFolderList(branch, fullPath.Trim('/'))));
        }

        public string[] GetChildObjects(string fullPath, ConnectionParam[] connectionParams)
        {
            return Read(connectionParams, (repository, branch) =>
                FindEntries(fullPath, () => repository.GetFileList(branch, fullPath.Trim('/'))));
        }

        public byte[] GetContent(ConnectionParam[] connectionParams, string contentId, string version, bool exactVersionOnly, out string currentVersion)
        {
            string hash = null;
            byte[] content = Read(connectionParams, (repository, branch) =>
            {
                try
                {
                    hash = repository.GetFileInfo(branch, contentId).Hash;
                    return repository.GetFileContent(branch, contentId);
                }
                catch (ArgumentException)
                {
                    throw new ContentNotFoundException(contentId);
                }
            });

            if (exactVersionOnly && version != hash)
            {
                throw new ContentNotFoundException(contentId);
            }

            currentVersion = hash;
            return content;
        }

        public string GetFilterConfig(ConnectionParam[] connectionParams, string configPathOrId)
        {
            byte[] content = Read(connectionParams, (repository, branch) =>
            {
                try
                {
                    return repository.GetFileContent(branch, configPathOrId);
                }
                catch (ArgumentException)
                {
                    throw new FilterConfigNotFoundException(configPathOrId);
                }
            });

            using (StreamReader reader = new StreamReader(new MemoryStream(content), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }

        public void SetContent(ConnectionParam[] connectionParams, string path, byte[] data)
        {
            Run(connectionParams, false, (repository, branch) =>
            {
                repository.Commit(branch, path, data, "Translation of " + path + " from rentaZo",
                    new Signature() { Name = "rentaZo content connector", Email = "rentazo-content-connector@localhost" });
                try
                {
                    repository.Push(branch);
                }
                catch (LibGit2Sharp.NonFastForwardException e)
                {
                    // Drop the refused commit, so that the next try starts from the remote's tip.
                    repository.Fetch();
                    repository.SyncToRemoteBranch(branch);
                    throw new GitConflictException(
                        "The remote branch \"" + branch + "\" has newer commits; the translation \"" + path + "\" was not pushed.", e);
                }

                return true;
            });
        }

        public IPathOperations PathOperations { get; } = new GitPathOperations();

        public IDictionary<string, Func<ConnectionParam[], string>> GetExportRuleTokens()
        {
            return new Dictionary<string, Func<ConnectionParam[], string>>()
            {
                { BranchToken, connectionParams => GetParam(connectionParams, BranchParam) }
            };
        }

        public void SubscribeConnection(Guid connectionGuid, IFileInclusionFilter filter, ConnectionParam[] connectionParams)
        {
            UnsubscribeConnection(connectionGuid);

            Subscription subscription = new Subscription() { Filter = filter, ConnectionParams = connectionParams };
            Poll(connectionGuid, subscription);
            subscription.Timer = new Timer(_ => Poll(connectionGuid, subscription), null, PollInterval, PollInterval);

            lock (subscriptions)
            {
                subscriptions[connectionGuid] = subscription;
            }
        }

        public void UpdateConnectionSubscription(Guid connectionGuid, IFileInclusionFilter filter, ConnectionParam[] connectionParams)
        {
            SubscribeConnection(connectionGuid, filter, connectionParams);
        }

        public void UnsubscribeConnection(Guid connectionGuid)
        {
            lock (subscriptions)
            {
                Subscription subscription;
                if (subscriptions.TryGetValue(connectionGuid, out subscription))
                {
                    subscription.Timer.Dispose();
                    subscriptions.Remove(connectionGuid);
                }
            }
        }

        /// <summary>
        /// Takes the included files of the branch's tip; when they differ from the last poll's, the server is told.
        /// </summary>
        private void Poll(Guid connectionGuid, Subscription subscription)
        {
            try
            {
                bool changed = Read(subscription.ConnectionParams, (repository, branch) =>
                {
                    Dictionary<string, string> files = ListFiles(repository, branch)
                        .Where(entry => subscription.Filter.GetInclusionInfo(entry.Path) == InclusionStatus.Included)
                        .ToDictionary(entry => entry.Path, entry => entry.Hash);
                    Dictionary<string, string> lastFiles = subscription.Files;
                    subscription.Files = files;

                    string hash;
                    return lastFiles != null &&
                        (files.Count != lastFiles.Count || files.Any(file => !lastFiles.TryGetValue(file.Key, out hash) || hash != file.Value));
                });

                if (changed)
                {
                    serverApp.ContentChanged(connectionGuid);
                }
            }
            catch (Exception e)
            {
                serverApp.WriteLog(CPLogSeverity.Error, connectionGuid.ToString(), null,
                    "The Git connector could not look at the remote repository.", e.Message, e.ToString());
            }
        }

        private static IReadOnlyList<GitClient.TreeEntry> ListFiles(GitClient.Repository repository, string branch)
        {
            return repository.GetFileList(branch, "", new GetTreeEntriesOptions() { GetDetails = true, Recursive = true });
        }

        private static string[] FindEntries(string fullPath, Func<IReadOnlyList<GitClient.TreeEntry>> list)
        {
            try
            {
                return list().Select(entry => entry.Path).ToArray();
            }
            catch (ArgumentException)
            {
                throw new ContentNotFoundException(fullPath);
            }
        }

        private T Read<T>(ConnectionParam[] connectionParams, Func<GitClient.Repository, string, T> action)
        {
            return Run(connectionParams, true, action);
        }

        /// <summary>
        /// Opens the connection's clone (cloning it first when there is none) and, when sync is set, fetches
        /// and moves the branch to the remote's tip; then runs action on the repository and the branch.
        /// </summary>
        private T Run<T>(ConnectionParam[] connectionParams, bool sync, Func<GitClient.Repository, string, T> action)
        {
            string url = GetParam(connectionParams, RepositoryUrlParam);
            string branch = GetParam(connectionParams, BranchParam);
            string workingFolder = GetWorkingFolder(url, branch);

            lock (GetFolderLock(workingFolder))
            {
                GitClient.Repository repository;
                try
                {
                    CredentialsFactory credentialsFactory = new CredentialsFactory(
                        GetParam(connectionParams, UserNameParam), GetParam(connectionParams, PasswordParam));

                    if (FileUtils.IsFolder(workingFolder) && !FileUtils.IsEmptyFolder(workingFolder))
                    {
                        repository = new GitClient.Repository(workingFolder, credentialsFactory);
                    }
                    else
                    {
                        // Asking the remote for its branches first tells refused credentials and an unknown branch apart.
                        Uri remoteUrl = new Uri(url);
                        if (!GitClient.Repository.GetBranchNames(remoteUrl, credentialsFactory).Contains(branch))
                        {
                            throw new ConnectorException(ConnectorId, "Branch", "The remote repository has no branch \"" + branch + "\".");
                        }

                        repository = new GitClient.Repository(remoteUrl, workingFolder, credentialsFactory);
                        repository.Clone();
                    }

                    if (sync)
                    {
                        repository.Fetch();
                    }

                    branch = repository.EnsureTrackingBranch(branch).Name;
                    if (sync)
                    {
                        repository.SyncToRemoteBranch(branch);
                    }
                }
                catch (AuthenticationException e)
                {
                    throw new UnauthorizedAccessException(e.Message, e);
                }
                catch (Exception e) when (e is ArgumentException || e is UriFormatException || e is GitOperationException ||
                    e is LibGit2Sharp.LibGit2SharpException)
                {
                    throw new ConnectorException(ConnectorId, "Repository", e.Message, e);
                }

                return action(repository, branch);
            }
        }

        /// <summary>
        /// The clone of a remote and branch: a folder named after their hash in the server's temporary folder.
        /// </summary>
        private string GetWorkingFolder(string url, string branch)
        {
            string parent = Path.Combine(serverApp.GetTemporaryFolder(), "Git");
            Directory.CreateDirectory(parent);

            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(url + "\n" + branch));
                return Path.Combine(parent, string.Concat(hash.Take(8).Select(b => b.ToString("x2"))));
            }
        }

        private object GetFolderLock(string workingFolder)
        {
            lock (folderLocks)
            {
                object folderLock;
                if (!folderLocks.TryGetValue(workingFolder, out folderLock))
                {
                    folderLock = new object();
                    folderLocks.Add(workingFolder, folderLock);
                }

                return folderLock;
            }
        }

        private static string GetParam(ConnectionParam[] connectionParams, string name)
        {
            return connectionParams?.FirstOrDefault(p => p.Name == name)?.Value;
        }

        private class Subscription
        {
            public IFileInclusionFilter Filter;
            public ConnectionParam[] ConnectionParams;

            /// <summary>
            /// The included files (path, blob hash) at the last poll.
            /// </summary>
            public Dictionary<string, string> Files;

            public Timer Timer;
        }

        /// <summary>
        /// Repository paths: '/'-separated, relative to the root.
        /// </summary>
        private class GitPathOperations : IPathOperations
        {
            public bool ValidatePath(string path)
            {
                return FileUtils.IsValidPath(path);
            }

            public string GetDirectoryName(string path)
            {
                int slash = path.LastIndexOf('/');
                return slash < 0 ? string.Empty : path.Substring(0, slash);
            }

            public string GetFileNameWithoutExtension(string path)
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                int dot = name.LastIndexOf('.');
                return dot < 0 ? name : name.Substring(0, dot);
            }

            public string GetExtension(string path)
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                int dot = name.LastIndexOf('.');
                return dot < 0 ? string.Empty : name.Substring(dot);
            }

            public string Combine(string folder, string name)
            {
                return string.IsNullOrEmpty(folder) ? name : folder.TrimEnd('/') + "/" + name;
            }
        }
    }
}
