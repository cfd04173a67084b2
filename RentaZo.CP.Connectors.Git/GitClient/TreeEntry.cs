/*
 * A file or folder of a branch's tree. Hash and Size are filled only when details are asked for.
 */
namespace RentaZo.CP.Connectors.Git.GitClient
{
    internal class TreeEntry
    {
        public string Name { get; set; }

        /// <summary>
        /// The path from the root of the repository.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The SHA of the blob or tree the entry points at.
        /// </summary>
        public string Hash { get; set; }

        public long Size { get; set; }
    }
}
