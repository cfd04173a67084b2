/*
 * File system tests of the local working folder, and the rule of a path inside the repository.
 */
using System;
using System.IO;
using System.Linq;

namespace RentaZo.CP.Connectors.Git.GitClient
{
    internal static class FileUtils
    {
        public static bool IsFile(string path)
        {
            return File.Exists(path);
        }

        public static bool IsFolder(string path)
        {
            return Directory.Exists(path);
        }

        public static bool IsEmptyFolder(string path)
        {
            return Directory.Exists(path) && !Directory.EnumerateFileSystemEntries(path).Any();
        }

        /// <summary>
        /// A repository path: '/'-separated names, none empty, "." , ".." or ".git", without backslash or NUL.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.IndexOf('\\') >= 0 || path.IndexOf('\0') >= 0)
            {
                return false;
            }

            return path.Split('/').All(name => name.Length != 0 && name != "." && name != ".." &&
                !name.Equals(".git", StringComparison.OrdinalIgnoreCase));
        }
    }
}
