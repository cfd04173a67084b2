/*
 * The end of a remote operation (clone, fetch).
 */
using System;

namespace RentaZo.CP.Connectors.Git.GitClient
{
    internal class CompletedEventArgs : EventArgs
    {
        public CompletedEventArgs(bool cancelled)
        {
            Cancelled = cancelled;
        }

        public bool Cancelled { get; }
    }
}
