/*
 * Options of listing the files or folders of a tree.
 */
namespace RentaZo.CP.Connectors.Git.GitClient
{
    internal class GetTreeEntriesOptions
    {
        /// <summary>
        /// Fill the hash and the size of each entry.
        /// </summary>
        public bool GetDetails { get; set; }

        /// <summary>
        /// List the entries of the subfolders too.
        /// </summary>
        public bool Recursive { get; set; }
    }
}
