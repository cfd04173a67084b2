/*
 * Conversions between the LibGit2Sharp types and the Git client's own. Internal because the client's
 * Signature is internal.
 */
namespace RentaZo.CP.Connectors.Git.GitClient.Extensions
{
    /// <summary>
    /// Converts LibGit2Sharp branches and tree entries into the Git client's Branch and TreeEntry,
    /// turns the client's Signature into a LibGit2Sharp one, and compares commits by their SHA.
    /// </summary>
    internal static class LibGit2SharpExtensions
    {
        public static Branch ToGitClientBranch(this LibGit2Sharp.Branch branch)
        {
            return new Branch() { Name = branch.FriendlyName };
        }

        public static TreeEntry ToGitClientTreeEntry(this LibGit2Sharp.TreeEntry entry, bool getDetails)
        {
            // The platform's directory separator becomes '/', so that on Windows "docs\a.txt" is
            // listed as "docs/a.txt", which is the form FileUtils.IsValidPath accepts.
            TreeEntry result = new TreeEntry()
            {
                Name = entry.Name,
                Path = entry.Path.Replace(System.IO.Path.DirectorySeparatorChar, '/')
            };

            if (getDetails)
            {
                result.Hash = entry.Target.Sha;
                // A folder's target is a tree, not a Blob, so its Size stays 0 while Hash holds
                // the tree's SHA.
                result.Size = (entry.Target as LibGit2Sharp.Blob)?.Size ?? 0;
            }

            return result;
        }

        public static LibGit2Sharp.Signature ToLibGit2SharpSignature(this Signature signature)
        {
            return new LibGit2Sharp.Signature(signature.Name, signature.Email, signature.Timestamp);
        }

        public static bool IsShaEqual(this LibGit2Sharp.Commit commit, LibGit2Sharp.Commit other)
        {
            return commit.Sha == other.Sha;
        }
    }
}
