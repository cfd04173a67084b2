/*
 * A local branch of the repository, as the Git client hands it out.
 */
namespace RentaZo.CP.Connectors.Git.GitClient
{
    internal class Branch
    {
        /// <summary>
        /// The friendly name of the branch, for example: <b>master</b>.
        /// </summary>
        public string Name { get; set; }
    }
}
