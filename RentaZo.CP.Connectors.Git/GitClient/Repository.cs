namespace RentaZo.CP.Connectors.Git.GitClient
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using LibGit2Sharp;

    using GitClient.Credentials;
    using GitClient.Extensions;

    /// <summary>
    /// Represents a Git repository.
    /// </summary>
    internal class Repository
    {
        #region Constants
        /// <summary>
        /// Prefix that is added to the local branch name to form the remote name.
        /// </summary>
        private const string RemoteBranchPrefix = "origin/";


        /// <summary>
        /// The unambiguous name prefix of the local branches. 
        /// </summary>
        /// <remarks>
        /// Unambiguous names can be refined by supplying their full refspec.
        /// For example, trying to find the <b>refs/heads/develop</b> branch 
        /// with <see cref="Repository.GetBranches()"/> will restrict the 
        /// search result to references beginning with this prefix.
        /// </remarks>
        private const string LocalBranchRefPrefix = "refs/heads/";        
        #endregion        


        #region Fields
        /// <summary>
        /// The remote repository URL associated with the local repository.
        /// </summary>
        private readonly Uri remoteRepositoryUrl;


        /// <summary>
        /// The location of the local repository.
        /// </summary>
        /// <remarks>
        /// This can be either the .git folder or the parent folder of the .git folder.
        /// </remarks>
        private readonly string workingDirectory;

        
        /// <summary>
        /// The object name for the head of the current branch, for example: <b>master</b>.
        /// </summary>
        private string head;


        /// <summary>
        /// Access to the remote repository.
        /// </summary>
        private readonly CredentialsFactory credentialsFactory;


        /// <summary>
        /// Indicates whether the local repository exists yet or not.
        /// </summary>
        private bool localRepositoryExists;


        /// <summary>
        /// A token that can be used to cancel time-consuming operations.
        /// </summary>
        private CancellationToken cancellationToken;
        #endregion


        #region Initialization
        /// <summary>
        /// Initializes a new instance of the <see cref="Repository"/> class.
        /// </summary>
        /// <param name="remoteRepositoryUrl">
        /// The remote repository URL that should be associated with the local repository.
        /// </param>
        /// <param name="workingDirectory">
        /// The path of the folder  where the local repository should be initialized.
        /// </param>
        /// <param name="credentialsFactory">
        /// A <see cref="CredentialsFactory"/> instance that provides the credentials 
        /// for accessing the remote repository.
        /// </param>
        /// <param name="cancellationToken">
        /// A token that can be used to cancel time-consuming operations.
        /// </param>
        public Repository(Uri remoteRepositoryUrl, string workingDirectory, CredentialsFactory credentialsFactory, CancellationToken cancellationToken = default)
        {
            if (workingDirectory == null)
            {
                throw new ArgumentNullException("workingDirectory");
            }

            if (!IsValidFolderForCloning(workingDirectory))
            {
                throw new ArgumentException(
                    "The path \"" + workingDirectory + "\" does not points to a folder where the remote repository can " +
                    "be cloned.", "workingDirectory");
            }

            this.workingDirectory = workingDirectory;
            this.remoteRepositoryUrl = remoteRepositoryUrl ?? throw new ArgumentNullException("remoteRepositoryUrl");
            this.credentialsFactory = credentialsFactory ?? throw new ArgumentNullException("credentialsFactory");
            this.cancellationToken = cancellationToken;

            // The local repository does not exist yet in this state.
            this.localRepositoryExists = false;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Repository"/> class.
        /// </summary>
        /// <param name="workingDirectory">
        /// The location of the existing local Git repository.
        /// </param>
        /// <param name="credentialsFactory">
        /// A <see cref="CredentialsFactory"/> instance that provides the credentials 
        /// for accessing the remote repository.
        /// </param>
        /// <param name="cancellationToken">
        /// A token that can be used to cancel time-consuming operations.
        /// </param>
        public Repository(string workingDirectory, CredentialsFactory credentialsFactory, CancellationToken cancellationToken = default)
        {
            if (workingDirectory == null)
            {
                throw new ArgumentNullException("workingDirectory");
            }

            if (!IsValidWorkingDirectory(workingDirectory))
            {
                throw new ArgumentException("The path \"" + workingDirectory + "\" is not a valid working directory.", "workingDirectory");
            }

            this.workingDirectory = workingDirectory;
            this.credentialsFactory = credentialsFactory ?? throw new ArgumentNullException("credentialsFactory");
            this.cancellationToken = cancellationToken;

            // We handle an existing local repository in this case.
            this.remoteRepositoryUrl = GetRemoteRepositoryUrl(workingDirectory);
            this.localRepositoryExists = true;
        }
        #endregion


        #region Events
        /// <summary>
        /// Occurs when the progress of an operation changes.
        /// </summary>
        public event EventHandler<ProgressEventArgs> Progress;


        /// <summary>
        /// Occurs when an operation is completed.
        /// </summary>
        public event EventHandler<CompletedEventArgs> Completed;
        #endregion


        #region Properties
        /// <summary>
        /// Gets the remote repository URL associated with the local repository.
        /// </summary>
        public Uri RemoteRepositoryUrl
        {
            get { return remoteRepositoryUrl; }
        }


        /// <summary>
        /// Gets the location of the local repository.
        /// </summary>
        /// <remarks>
        /// This can be either the .git folder or the parent folder of the .git folder.
        /// </remarks>
        public string WorkingDirectory
        {
            get { return workingDirectory; }
        }


        /// <summary>
        /// Indicates whether the local repository directory exists.
        /// </summary>
        /// <remarks>
        /// Returns <c>true</c> if the local repository directory exists.
        /// </remarks>
        public bool LocalRepositoryExists
        {
            get { return localRepositoryExists; }
        }


        /// <summary>
        /// Gets the object name for the head of the current branch, for example: <b>master</b>.
        /// </summary>
        public string Head
        {
            get
            {
                if (head != null)
                {
                    return head;
                }

                using (LibGit2Sharp.Repository repository = new LibGit2Sharp.Repository(workingDirectory))
                {
                    LibGit2Sharp.Branch current = repository.Branches.FirstOrDefault(b => b.IsCurrentRepositoryHead);
                    if (current == null)
                    {
                        return null;
                    }

                    head = current.FriendlyName;
                    return head;
                }
            }
        }
        #endregion


        #region Methods
        /// <summary>
        /// Returns a value indicating whether the specified path refers to 
        /// a valid local Git repository.
        /// </summary>
        /// <param name="path">
        /// The path to test.
        /// </param>
        /// <returns>
        /// <b>true</b> if the specified path refers to a valid working directory; 
        /// otherwise, <b>false</b>.
        /// </returns>
        public static bool IsValidWorkingDirectory(String path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!LibGit2Sharp.Repository.IsValid(path))
            {
                return false;
            }

            if (path.Equals(".git", StringComparison.InvariantCultureIgnoreCase) ||
                path.EndsWith(System.IO.Path.DirectorySeparatorChar + ".git", StringComparison.InvariantCultureIgnoreCase) ||
                path.EndsWith(System.IO.Path.AltDirectorySeparatorChar + ".git", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Gets the remote repository URL associated with the specified local 
        /// repository.
        /// </summary>
        /// <param name="workingDirectory">
        /// The location of the local Git repository.
        /// </param>
        /// <returns>
        /// The remote repository URL associated with the specified local 
        /// repository, or <b>null</b> if there is no remote repository.
        /// </returns>
        public static Uri GetRemoteRepositoryUrl(string workingDirectory)
        {
            if (workingDirectory == null)
            {
                throw new ArgumentNullException("workingDirectory");
            }

            if (!IsValidWorkingDirectory(workingDirectory))
            {
                throw new ArgumentException("The path \"" + workingDirectory + "\" is not a valid git working directory.");
            }

            using (LibGit2Sharp.Repository repo = new LibGit2Sharp.Repository(workingDirectory))
            using (Remote origin = repo.Network.Remotes.FirstOrDefault(r => r.Name == "origin"))
            {
                return origin == null ? null : new Uri(origin.Url);
            }
        }


        /// <summary>
        /// Gets the remote branch names for the specified remote repository.
        /// </summary>
        /// <param name="remoteRepositoryUrl">
        /// The URL of the remote repository.
        /// Examples:
        ///  https://server.xz/my-repo.git
        ///  http://server.xz/my-repo.git
        ///  file:///C:/my-foo/base.git
        /// </param>
        /// <param name="credentialsFactory">
        /// Access to the remote repository.
        /// </param>
        /// <returns>
        /// A collection with the branch names for the specified remote repository.
        /// </returns>
        public static IEnumerable<string> GetBranchNames(Uri remoteRepositoryUrl, CredentialsFactory credentialsFactory)
        {
            CredentialsFactory.CredentialsProvider credentialsProvider = credentialsFactory.GetCredentialsProvider();

            try
            {
                var list = LibGit2Sharp.Repository.ListRemoteReferences(
                                Uri.EscapeUriString(remoteRepositoryUrl.ToString()),
                                (url, user, cred) => credentialsProvider.GetCredentials());

                return list
                    .Where(x => x.IsLocalBranch)
                    .Select(x => GetLocalBranchFriendlyName(x.CanonicalName));
            }
            catch (LibGit2SharpException)
            {
                if (credentialsProvider.TryCount > 1)
                { 
                    throw credentialsProvider.AuthenticationException;
                }
                else
                {
                    throw;
                }
            }
        }


        /// <summary>
        /// Indicates whether the speciefied path refers to an valid Git 
        /// repository clone folder or not.
        /// </summary>
        /// <param name="path">
        /// The path to test.
        /// </param>
        /// <returns>
        /// <b>true</b> if the specified path refers to an empty folder or a 
        /// folder that does not exist yet; otherwise, <b>false</b>.
        /// </returns>
        public static bool IsValidFolderForCloning(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (FileUtils.IsFile(path))
            {
                return false;
            }

            if (FileUtils.IsEmptyFolder(path))
            {
                return true;
            }

            return !FileUtils.IsFolder(path) && FileUtils.IsFolder(System.IO.Path.GetDirectoryName(path));
        }


        /// <summary>
        /// Clone a remote repository by URL into a specified local directory.
        /// </summary>
        /// <returns>
        /// <b>true</b> when the operation is completed successfully; 
        /// <b>false</b> when the operation is cancelled.
        /// </returns>
        public bool Clone()
        {
            if (localRepositoryExists)
            {
                throw new InvalidOperationException("Local repository already exists.");
            }

            // This will also check that the specified folder is not a file,
            // and that the parent directory exists. 
            CheckCloneFolder(workingDirectory);

            // Set credentials for Git remote repository (remote branches/tags).
            CredentialsFactory.CredentialsProvider credentialsProvider = credentialsFactory.GetCredentialsProvider();

            CloneOptions cloneOptions = new CloneOptions()
            {
                FetchOptions =
                {
                    CredentialsProvider = (url, user, cred) => credentialsProvider.GetCredentials(),
                    OnProgress = ProgressHandler,
                    OnTransferProgress = TransferProgressHandler,
                    OnUpdateTips = UpdateTipsHandler
                },
                OnCheckoutProgress = CheckoutProgressHandler,
                Checkout = false
            };

            bool completed = true;
            try
            {
                LibGit2Sharp.Repository.Clone(
                    Uri.EscapeUriString(this.remoteRepositoryUrl.ToString()),
                    this.workingDirectory, 
                    cloneOptions);

                this.localRepositoryExists = true;
            }
            catch (UserCancelledException)
            {
                completed = false;
            }

            OnCompleted(new CompletedEventArgs(!completed));

            return completed;
        }


        /// <summary>
        /// Updates the tracked branch of an existing Local repository.
        /// </summary>
        /// <param name="branchName">
        /// Updated branch name.
        /// This parameter is ignored here. All branches are updated.
        /// </param>
        /// <returns>
        /// <b>true</b> when the operation is completed successfully; 
        /// <b>false</b> when the operation is cancelled.
        /// </returns>
        public bool Fetch(string branchName = null)
        {
            using (LibGit2Sharp.Repository repository = new LibGit2Sharp.Repository(workingDirectory))
            {
                return this.Fetch(repository);
            }
        }


        /// <summary>
        /// Gets the local branches of the local repository..
        /// </summary>
        /// <returns>
        /// Collection of the local branches.
        /// </returns>
        public IEnumerable<Branch> GetBranches()
        {
            CheckWorkingDirectory();

            using (var repository = new LibGit2Sharp.Repository(workingDirectory))
            {
                return repository.Branches
                    .Select(branch => branch.ToGitClientBranch())
                    .ToList();
            }
        }


        /// <summary>
        /// Ensures that the local Git repository has the specified tracking branch.
        /// </summary>
        /// <param name="branchName">
        /// The name of the tracking branch.
        /// The tracking branch name without the 'refs/heads/' prefix and without 
        /// the 'origin/' prefix. The 'origin/' prefix is added to all tracking branch 
        /// names by the Git implementation, e.g. 'develop' tracking branch will be 
        /// 'origin/develop'.
        /// </param>
        /// <returns>
        /// Tracking <see cref="Branch"/> that corresponds the specified <paramref name="branchName"/>.
        /// </returns>
        public Branch EnsureTrackingBranch(string branchName)
        {
            if (branchName == null)
            {
                throw new ArgumentNullException("branchName");
            }

            if (branchName.Length == 0)
            {
                throw new ArgumentException("The branchName argument cannot be an empty string.", "branchName");
            }

            CheckWorkingDirectory();

            using (LibGit2Sharp.Repository repository = new LibGit2Sharp.Repository(workingDirectory))
            {
                LibGit2Sharp.Branch localBranch = repository.Branches[branchName];
                if (localBranch != null)
                {
                    if (!localBranch.IsTracking)
                    {
                        throw new ArgumentException("The branchName already exists and is not a tracking branch.", "branchName");
                    }

                    return localBranch.ToGitClientBranch();
                }

                return CreateTrackingBranch(repository, branchName);
            }
        }


        /// <summary>
        /// Updates the tracking branch with the coresponding remote branch.
        /// </summary>
        /// <param name="localBranchName">
        /// The name of a local tracking branch.
        /// The tracking branch name without the 'refs/heads/' prefix and without 
        /// the 'origin/' prefix. The 'origin/' prefix is added to all tracking branch 
        /// names by the Git implementation, e.g. 'develop' tracking branch will be 
        /// 'origin/develop'.
        /// </param>
        public void SyncToRemoteBranch(string localBranchName)
        {
            if (localBranchName == null)
            {
                throw new ArgumentNullException("localBranchName");
            }

            if (localBranchName.Length == 0)
            {
                throw new ArgumentException("The localBranchName argument cannot be an empty string.", "localBranchName");
            }

            CheckWorkingDirectory();

            using (LibGit2Sharp.Repository repository = new LibGit2Sharp.Repository(workingDirectory))
            {
                SyncBranchTip(repository, localBranchName);
            }
        }


        /// <summary>
        /// Adds or modifies a local file and stages the file to the specified branch.
        /// </summary>
        /// <param name="branchName">
        /// The name of the branch where the file should be committed.
        /// </param>
        /// <param name="filePath">
        /// The relative path where the file should be saved.
        /// </param>
        /// <param name="fileContent">
        /// The in-memory binary content of the file.
        /// </param>
        /// <param name="commitMessage">
        /// Commit message.
        /// </param>
        /// <param name="signature">
        /// The signature (author and committer) of the commit.
        /// </param>
        public void Commit(string branchName, string filePath, byte[] fileContent, string commitMessage, Signature signature)
        {
            if (branchName == null)
            {
                throw new ArgumentNullException("branchName");
            }

            if (branchName.Length == 0)
            {
                throw new ArgumentException("The branchName argument cannot be an empty string.", "branchName");
            }

            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            if (filePath.Length == 0)
            {
                throw new ArgumentException("The filePath argument cannot be an empty string.", "filePath");
            }

            if (!FileUtils.IsValidPath(filePath))
            {
                throw new ArgumentException("\"" + filePath + "\" is not a valid git path.", "filePath");
            }

            if (fileContent == null)
            {
                throw new ArgumentNullException("fileContent");
            }

            if (commitMessage == null)
            {
                throw new ArgumentNullException("commitMessage");
            }

            if (commitMessage.Length == 0)
            {
                throw new ArgumentException("The commitMessage argument cannot be an empty string.", "commitMessage");
            }

            if (signature == null)
            {
                throw new ArgumentNullException("signature");
            }

            CheckWorkingDirectory();

            using (LibGit2Sharp.Repository repo = new LibGit2Sharp.Repository(workingDirectory))
            {
                LibGit2Sharp.Branch branch = repo.Branches[branchName];
                if (branch == null)
                {
                    throw new ArgumentException("Branch \"" + branchName + "\" not found.", "branchName");
                }

                // Staging 1 tree definition is created from the tip tree of the 
                // existing branch.
                TreeDefinition treeDefinition =
                    TreeDefinition.From(branch.Tip.Tree);

                //
                // Staging 2 the tree definition is updated with the new file
                // under it's new path; the tree definition no longer matches 
                // the original tree.
                //
                AddFile(repo, treeDefinition, filePath, fileContent);

                // Persist to the repository and return the updated Tree instance 
                // that represents the staging area.
                Tree stagingTree = repo.ObjectDatabase.CreateTree(treeDefinition);

                // Commit the staged changes: retrieve the commit author's informations
                LibGit2Sharp.Signature libGit2Signature = signature.ToLibGit2SharpSignature();
                
                // Producing a commit consists in: 
                // - a tree object (the content description, stagedTree);
                // - an author (and a commiter) information;
                // - a commit log message;
                // - 0+ parent commit(s): the tip of the branch
                Commit stagedCommit =
                   repo.ObjectDatabase.CreateCommit(
                       libGit2Signature, 
                       libGit2Signature,
                       commitMessage, 
                       stagingTree,
                       new[] { branch.Tip }, 
                       false);

                // Stick the commit to the reference
                repo.Refs.UpdateTarget(
                    repo.Refs[branch.CanonicalName],
                    stagedCommit.Id, 
                    commitMessage);
            }
        }


        /// <summary>
        /// Sends the changes of a tracking branch to the remote repository.
        /// </summary>
        /// <param name="branchName">
        /// Name of the tracking branch.
        /// </param>
        public void Push(string branchName)
        {
            if (branchName == null)
            {
                throw new ArgumentNullException("branchName");
            }

            if (branchName.Length == 0)
            {
                throw new ArgumentException("The branchName argument cannot be an empty string.", "branchName");
            }

            CheckWorkingDirectory();

            using (LibGit2Sharp.Repository repository = new LibGit2Sharp.Repository(workingDirectory))
            {
                Push(repository, branchName);
            }
        }


        /// <summary>
        /// Retrieves the binary content of a referenced file from the Git database.
        /// </summary>
        /// <param name="branchName">
        /// The branch name.
        /// </param>
        /// <param name="path">
        /// The path of the file to be fetched.
        /// </param>
        /// <returns>
        /// Binary content of the file.
        /// </returns>
        /// <remarks>
        /// The same as the 'git cat-file -p branch:path' command.
        /// </remarks>
        public byte[] GetFileContent(string branchName, string path)
        {
            if (branchName == null)
            {
                throw new ArgumentNullException("branchName");
            }

            if (branchName.Length == 0)
            {
                throw new ArgumentException("The branchName argument cannot be an empty string.", "branchName");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!FileUtils.IsValidPath(path))
            {
                throw new ArgumentException("\"" + path + "\" is not a valid git path.", "path");
            }

            using (LibGit2Sharp.Repository repo = new LibGit2Sharp.Repository(workingDirectory))
            {
                LibGit2Sharp.Branch branch = repo.Branches[branchName];
                if (branch == null)
                {
                    throw new ArgumentException("Branch \"" + branchName + "\" not found.", "branchName");
                }

                LibGit2Sharp.TreeEntry entry = branch.Tip[path];
                if (entry == null)
                {
                    throw new ArgumentException("Path \"" + path + "\" not found in the \"" + branchName + "\" branch.", "path");
                }

                Blob blob = entry.Target as Blob;
                if (blob == null)
                {
                    throw new ArgumentException(
                        "Path \"" + path + "\" is not a file in the repository in the \"" + branchName + "\" branch.",
                        "path");
                }
                
                using (System.IO.Stream stream = blob.GetContentStream())
                {
                    byte[] result = new byte[blob.Size];
                    int bytesRead = stream.Read(result, 0, result.Length);
                    if (bytesRead != result.Length)
                    {
                        throw new GitOperationException(
                            string.Format(
                                "Could not read the whole file. {0} bytes read instead of {1} bytes.",
                                bytesRead, result.Length));
                    }

                    return result;
                }
            }
        }


        /// <summary>
        /// Retrieves file information for the specified file path from the Git database.
        /// </summary>
        /// <param name="branchName">
        /// The branch name.
        /// </param>
        /// <param name="path">
        /// The path of the file to be fetched.
        /// </param>
        /// <returns>
        /// File information of the file.
        /// </returns>
        /// <remarks>
        /// The same as the 'git cat-file -p branch:path' command.
        /// </remarks>
        public TreeEntry GetFileInfo(string branchName, string path)
        {
            if (branchName == null)
            {
                throw new ArgumentNullException("branchName");
            }

            if (branchName.Length == 0)
            {
                throw new ArgumentException("The branchName argument cannot be an empty string.", "branchName");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (!FileUtils.IsValidPath(path))
            {
                throw new ArgumentException("\"" + path + "\" is not a valid git path.", "path");
            }

            using (LibGit2Sharp.Repository repo = new LibGit2Sharp.Repository(workingDirectory))
            {
                LibGit2Sharp.Branch branch = repo.Branches[branchName];
                if (branch == null)
                {
                    throw new ArgumentException("Branch \"" + branchName + "\" not found.", "branchName");
                }

                LibGit2Sharp.TreeEntry treeEntry = branch.Tip[path];
                if (treeEntry == null)
                {
                    throw new ArgumentException("Path \"" + path + "\" not found in the \"" + branchName + "\" branch.", "path");
                }

                Blob blob = treeEntry.Target as Blob;
                if (blob == null)
                {
                    throw new ArgumentException(
                        "Path \"" + path + "\" is not a file in the repository in the \"" + branchName + "\" branch.",
                        "path");
                }

                return new TreeEntry()
                {
                    Name = treeEntry.Name,
                    Path = treeEntry.Path,
                    Hash = blob.Sha,
                    Size = blob.Size
                };
            }
        }


        /// <summary>
        /// Retrieves the list of the files under the specified path from the Git database.
        /// </summary>
        /// <param name="branchName">
        /// The branch name.
        /// </param>
        /// <param name="path">
        /// The path to be explored.
        /// </param>
        /// <param name="options">
        /// A <see cref="GetTreeEntriesOptions"/> instance to specify various operation options.
        /// </param>
        /// <returns>
        /// The list of the files under the specified path.
        /// </returns>
        public IReadOnlyList<TreeEntry> GetFileList(string branchName, string path, GetTreeEntriesOptions options = null)
        {
            if (branchName == null)
            {
                throw new ArgumentNullException("branchName");
            }

            if (branchName.Length == 0)
            {
                throw new ArgumentException("The branchName argument cannot be an empty string.", "branchName");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (path.Length != 0 && !FileUtils.IsValidPath(path))
            {
                throw new ArgumentException("\"" + path + "\" is not a valid git path.", "path");
            }

            return GetEntries(TreeEntryTargetType.Blob, branchName, path, options);
        }


        /// <summary>
        /// Retrieves the list of the folders under the specified path from the Git database.
        /// </summary>
        /// <param name="branchName">
        /// The branch name.
        /// </param>
        /// <param name="path">
        /// The path to be explored.
        /// </param>
        /// <param name="options">
        /// A <see cref="GetTreeEntriesOptions"/> instance to specify various operation options.
        /// </param>
        /// <returns>
        /// The list of the folders under the specified path.
        /// </returns>
        public IReadOnlyList<TreeEntry> GetFolderList(string branchName, string path, GetTreeEntriesOptions options = null)
        {
            if (branchName == null)
            {
                throw new ArgumentNullException("branchName");
            }

            if (branchName.Length == 0)
            {
                throw new ArgumentException("The branchName argument cannot be an empty string.", "branchName");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (path.Length != 0 && !FileUtils.IsValidPath(path))
            {
                throw new ArgumentException("\"" + path + "\" is not a valid git path.", "path");
            }

            return GetEntries(TreeEntryTargetType.Tree, branchName, path, options);
        }


        /// <summary>
        /// Returns the remote branch name corresponding to the specified local branch name. 
        /// </summary>
        /// <param name="localBranchName">
        /// Local branch name.
        /// </param>
        /// <returns>
        /// Remote branch name corresponding to the specified local branch name.
        /// </returns>
        public static string GetRemoteBranchName(string localBranchName)
        {
            return RemoteBranchPrefix + localBranchName;
        }
        #endregion


        #region Protected Methods
        /// <summary>
        /// Raises the Progress event.
        /// </summary>
        /// <param name="args">
        /// The arguments of the event.
        /// </param>
        protected virtual void OnProgress(ProgressEventArgs args)
        {
            Progress?.Invoke(this, args);
        }


        /// <summary>
        /// Raises the Completed event.
        /// </summary>
        /// <param name="args">
        /// The arguments of the event.
        /// </param>
        protected virtual void OnCompleted(CompletedEventArgs args)
        {
            Completed?.Invoke(this, args);
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Add a file to the treeDefinition structure.
        /// </summary>
        /// <param name="repository">
        /// An object that represents the Git repository.
        /// </param>
        /// <param name="treeDefinition">
        /// An object that provides the staging and the way one crafts and iterates 
        /// over their content.
        /// </param>
        /// <param name="path">
        /// The relative path of the new file.
        /// </param>
        /// <param name="content">
        /// The content of the new file.
        /// </param>
        private static void AddFile(IRepository repository, TreeDefinition treeDefinition, string path, byte[] content)
        {
            // "content" (as a byte array) will be copied to a Blob member (part 
            // of the Git staging area "blob" entities)...
            using (System.IO.MemoryStream st = new System.IO.MemoryStream(content, false))
            {
                // CreateBlob writes the blob to the object database.

                // Before writing, we should make sure the stream's current position
                // is set to 0.
                st.Seek(0, System.IO.SeekOrigin.Begin);

                Blob blob = repository.ObjectDatabase.CreateBlob(st);

                treeDefinition.Add(path, blob, Mode.NonExecutableFile);
            }
        }


        /// <summary>
        /// Pushes local commits of the specified branch to the remote repository.
        /// </summary>
        /// <param name="repo">
        /// Specifies the underlying repository Git database.
        /// </param>
        /// <param name="branchName">
        /// The branch that contains the requiered update.
        /// It is the caller's responsibility to check the parameter value validity.
        /// </param>
        private void Push(IRepository repo, string branchName)
        {
            LibGit2Sharp.Branch branch = repo.Branches[branchName];
            if (branch == null)
            {
                throw new ArgumentException("Branch \"" + branchName + "\" not found.", "branchName");
            }
            CredentialsFactory.CredentialsProvider credentialsProvider = credentialsFactory.GetCredentialsProvider();

            PushOptions options = new PushOptions
            {
                CredentialsProvider = (_url, _user, _cred) => credentialsProvider.GetCredentials()
            };

            using (Remote remote = repo.Network.Remotes["origin"])
            {
                repo.Network.Push(remote, branch.UpstreamBranchCanonicalName, options);
            }
        }


        /// <summary>
        /// Downloads the changes of the local repository refspec's from the 
        /// remote repository.
        /// </summary>
        /// <param name="repo">
        /// The local repository.
        /// </param>
        /// <returns>
        /// <b>true</b> when the operation is completed successfully; 
        /// <b>false</b> when the operation is cancelled.
        /// </returns>
        private bool Fetch(LibGit2Sharp.Repository repo)
        {
            // Only one CredentialsProvider instance is used during the sequence
            // of transactions that are needed to fetch.
            // This way the CredentialsProvider instance can keep track of the
            // number of failed attempts to authenticate.
            CredentialsFactory.CredentialsProvider credentialsProvider = credentialsFactory.GetCredentialsProvider();

            FetchOptions fetchOptions = new FetchOptions()
            {
                CredentialsProvider = (url, user, cred) => credentialsProvider.GetCredentials(), 
                OnProgress = ProgressHandler,
                OnTransferProgress = TransferProgressHandler,
                OnUpdateTips = UpdateTipsHandler             
            };

            // Fetch from the remote repository which can be accessed through 
            // its Network.Remotes["origin"] object.
            using (Remote remote = repo.Network.Remotes["origin"])
            {
                // The reference specifications (RefSpec) of the repository locally 
                // maintained branch.
                IEnumerable<string> localBranchRefSpecs = remote.FetchRefSpecs.Select(x => x.Specification);

                bool completed = true;
                try
                {
                    LibGit2Sharp.Commands.Fetch(repo, remote.Name, localBranchRefSpecs, fetchOptions, null);
                }
                catch (UserCancelledException)
                {
                    completed = false;
                }

                OnCompleted(new CompletedEventArgs(!completed));

                return completed;
            }
        }


        /// <summary>
        /// Checks if <b>WorkingDirectory</b> path is pointing to a valid 
        /// Git working directory.
        /// </summary>
        private void CheckWorkingDirectory()
        {
            if (LibGit2Sharp.Repository.IsValid(WorkingDirectory))
            {
                return;
            }

            string errorMessage = LocalRepositoryExists ?
                "The path \"" + WorkingDirectory + "\" is not a valid git working directory." :
                "The path \"" + WorkingDirectory + "\" does not contains a valid local git repository. " +
                "The remote repository should be cloned first.";

            throw new GitOperationException(errorMessage);
        }


        /// <summary>
        /// Gets the entries of the specified entry type under the specified path.
        /// </summary>
        /// <param name="entryType">
        /// The entry type to search (TreeEntryTargetType.Blob or TreeEntryTargetType.Tree).
        /// </param>
        /// <param name="branchName">
        /// The name of the local branch name.
        /// </param>
        /// <param name="path">
        /// The search path.
        /// </param>
        /// <param name="options">
        /// Options to control the details of the search.
        /// </param>
        /// <returns>
        /// The list of the entries under the specified path.
        /// </returns>
        private List<TreeEntry> GetEntries(TreeEntryTargetType entryType, string branchName, string path, GetTreeEntriesOptions options)
        {
            using (LibGit2Sharp.Repository repo = new LibGit2Sharp.Repository(workingDirectory))
            {
                LibGit2Sharp.Branch branch = repo.Branches[branchName];
                if (branch == null)
                {
                    throw new ArgumentException("Branch \"" + branchName + "\" not found.", "branchName");
                }

                Tree folderTree = string.IsNullOrEmpty(path) ? branch.Tip.Tree : GetFolderTree(branch, path);

                return GetTreeEntries(entryType, folderTree, options ?? new GetTreeEntriesOptions());
            }
        }


        /// <summary>
        /// Gets the folder under the specified path.
        /// </summary>
        /// <param name="branch">
        /// The local branch.
        /// </param>
        /// <param name="path">
        /// The path of the folder.
        /// </param>
        /// <returns>
        /// The folder under the specified path.
        /// </returns>
        private static Tree GetFolderTree(LibGit2Sharp.Branch branch, string path)
        {
            LibGit2Sharp.TreeEntry treeEntry = branch.Tip[path];
            if (treeEntry == null)
            {
                throw new ArgumentException(
                    "Path \"" + path + "\" not found in the \"" + branch.FriendlyName + "\" branch.",
                    "FriendlyName");
            }

            Tree result = treeEntry.Target as Tree;
            if (result != null)
            {
                return result;
            }

            throw new ArgumentException(
                "Path \"" + path + "\" is not a folder in the \"" + branch.FriendlyName + "\" branch of the repository.",
                "FriendlyName");
        }


        /// <summary>
        /// Gets the entries of the specified entry type under the specified tree.
        /// </summary>
        /// <param name="entryType">
        /// The entry type to search (TreeEntryTargetType.Blob or TreeEntryTargetType.Tree).
        /// </param>
        /// <param name="tree">
        /// The search root.
        /// </param>
        /// <param name="options">
        /// Options to control the details of the search.
        /// </param>
        /// <returns>
        /// The list of the entries under the specified path.
        /// </returns>
        private static List<TreeEntry> GetTreeEntries(TreeEntryTargetType entryType, Tree tree, GetTreeEntriesOptions options)
        {
            if (tree == null)
            {
                throw new ArgumentNullException("tree");
            }

            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            List<TreeEntry> result = new List<TreeEntry>();

            foreach (LibGit2Sharp.TreeEntry entry in tree)
            {
                if (entry.TargetType == entryType)
                {
                    result.Add(entry.ToGitClientTreeEntry(options.GetDetails));
                }

                if (options.Recursive && entry.TargetType == TreeEntryTargetType.Tree)
                {
                    result.AddRange(GetTreeEntries(entryType, entry.Target as Tree, options));
                }
            }

            return result;
        }


        /// <summary>
        /// Gets the friendly name of the local branch reference that has the 
        /// specified canonical name.
        /// </summary>
        /// <param name="canonicalName">
        /// Full name of the local branch reference.
        /// </param>
        /// <returns>
        /// Friendly name of the local branch name. Same as canonical name when 
        /// the full name is not a local branch one.
        /// </returns>
        private static string GetLocalBranchFriendlyName(string canonicalName)
        {
            if (canonicalName == null)
            {
                throw new ArgumentNullException("canonicalName");
            }

            if (!canonicalName.StartsWith(LocalBranchRefPrefix, StringComparison.InvariantCulture))
            {
                return canonicalName;
            }

            return canonicalName.Substring(LocalBranchRefPrefix.Length);
        }


        /// <summary>
        /// Checks if the specified path points at a valid folder for cloning.
        /// </summary>
        /// <param name="workingDirectory">
        /// The path to be checked.
        /// </param>
        private static void CheckCloneFolder(string workingDirectory)
        {
            if (FileUtils.IsFile(workingDirectory))
            {
                throw new ArgumentException(
                    "The path \"" + workingDirectory + "\" is a file.",
                    "workingDirectory");
            }

            if (FileUtils.IsFolder(workingDirectory) && !FileUtils.IsEmptyFolder(workingDirectory))
            {
                throw new ArgumentException(
                    "The path \"" + workingDirectory + "\" is a non-empty folder.",
                    "workingDirectory");
            }

            if (!FileUtils.IsFolder(workingDirectory) &&
                !FileUtils.IsFolder(System.IO.Path.GetDirectoryName(workingDirectory)))
            {
                throw new ArgumentException(
                    "The parent folder of the \"" + workingDirectory + "\" path is not an existing folder.",
                    "workingDirectory");
            }
        }


        /// <summary>
        /// Updates the pointer of the specified tracking branch to the tip of 
        /// the remote branch it reflects.
        /// </summary>
        /// <param name="repo">
        /// The repository that contains the tracking branch.
        /// </param>
        /// <param name="localBranchName">
        /// The Local name of the tracking branch.
        /// </param>
        private static void SyncBranchTip(LibGit2Sharp.Repository repo, string localBranchName)
        {
            LibGit2Sharp.Branch localBranch = repo.Branches[localBranchName];
            if (localBranch == null)
            {
                throw new ArgumentException("Local branch \"" + localBranchName + "\" not found.", "localBranchName");
            }

            if (localBranch.IsRemote)
            {
                throw new ArgumentException("The " + localBranchName + " branch is a remote branch.");
            }

            LibGit2Sharp.Branch remoteBranch = localBranch.TrackedBranch;
            if (remoteBranch == null)
            {
                throw new ArgumentException("The local branch \"" + localBranchName + "\" is not a tracked branch.", "localBranchName");
            }
            
            // Target the remote branch for finding any current difference from 
            // the local branch head point.
            if (!localBranch.Tip.IsShaEqual(remoteBranch.Tip))
            {
                repo.Refs.UpdateTarget(
                    repo.Refs[localBranch.CanonicalName],
                    remoteBranch.Tip.Id);
            }
        }


        /// <summary>
        /// Creates a tracking branch of the remote branch with the specified 
        /// name.
        /// </summary>
        /// <param name="repo">
        /// The repository where the tracking branch should be created.
        /// </param>
        /// <param name="localBranchName">
        /// Local name of the tracking branch.
        /// </param>
        /// <returns>
        /// Local tracking branch that corresponds the specified name.
        /// </returns>
        private static Branch CreateTrackingBranch(LibGit2Sharp.Repository repo, string localBranchName)
        {
            // Gets the remote branch name.
            string remoteBranchName = GetRemoteBranchName(localBranchName);

            // Obtains the remote branch.
            LibGit2Sharp.Branch trackedBranch = repo.Branches[remoteBranchName];
            if (trackedBranch == null)
            {
                throw new ArgumentException("The remote branch \"" + remoteBranchName + "\" does not exist.", "localBranchName");
            }

            // Creates a local branch based on the remote one.
            LibGit2Sharp.Branch localBranch = repo.CreateBranch(localBranchName, trackedBranch.Tip);

            // Turns it a tracking branch of the remote counterpart that
            // constitutes a simple example of the BranchCollection.Update method use.
            localBranch = repo.Branches.Update(
                localBranch, 
                branch => branch.TrackedBranch = trackedBranch.CanonicalName);

            return localBranch.ToGitClientBranch();
        }

        #region Handlers

        /// <summary>
        /// Handles progress events of the remote repository operations.
        /// </summary>
        /// <param name="progress">
        /// The progress information.
        /// </param>
        /// <returns>
        /// <b>true</b> to continue processing; otherwise, <b>false</b>.
        /// </returns>
        private bool ProgressHandler(string progress)
        {
            // Signal cancellation to LibGit2Sharp.
            if (this.cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            OnProgress(
                new ProgressEventArgs(
                    progress.TrimEnd(), 
                    0, 
                    0));

            return true;
        }


        /// <summary>
        /// Handles checkout progress events.
        /// </summary>
        /// <param name="path">
        /// The path of the file is currently checking out. This value may be null.
        /// </param>
        /// <param name="completedSteps">
        /// The number of steps completed.
        /// </param>
        /// <param name="totalSteps">
        /// Total steps to complete.
        /// </param>
        private void CheckoutProgressHandler(string path, int completedSteps, int totalSteps)
        {
            OnProgress(
                new ProgressEventArgs(
                    "Processing file " + path, 
                    completedSteps, 
                    totalSteps));
        }


        /// <summary>
        /// Handles transfer progress events of the remote repository operations.
        /// </summary>
        /// <param name="transferProgress">
        /// Work done to transfer the objects for remote operation including fetch and clone.
        /// </param>
        /// <returns>
        /// <b>true</b> to continue processing; otherwise, <b>false</b>.
        /// </returns>
        private bool TransferProgressHandler(TransferProgress transferProgress)
        {
            // Signal cancellation to LibGit2Sharp.
            if (this.cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            string progress = (transferProgress.ReceivedObjects == 1) ?
                string.Format("Transferring {0} objects started.", transferProgress.TotalObjects) :
                null;

            OnProgress(
                new ProgressEventArgs(
                    progress, 
                    transferProgress.ReceivedObjects, 
                    transferProgress.TotalObjects));

            return true;
        }


        /// <summary>
        /// Handles update tips events of the remote repository operations.
        /// </summary>
        /// <param name="referenceName">
        /// The updated reference.
        /// </param>
        /// <param name="oldObjectId">
        /// Old object identifier.
        /// </param>
        /// <param name="newObjectId">
        /// New object identifier.
        /// </param>
        /// <returns>
        /// <b>true</b> to continue processing; otherwise, <b>false</b>.
        /// </returns>
        private bool UpdateTipsHandler(string referenceName, ObjectId oldObjectId, ObjectId newObjectId)
        {
            if (this.cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            OnProgress(
                new ProgressEventArgs(
                    "Updating object " + referenceName, 
                    0, 
                    0));

            return true;
        }
        #endregion


        #endregion
    }
}
