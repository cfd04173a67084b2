/*
 * Progress of a remote operation (clone, fetch).
 */
using System;

namespace RentaZo.CP.Connectors.Git.GitClient
{
    internal class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(string message, int completedSteps, int totalSteps)
        {
            Message = message;
            CompletedSteps = completedSteps;
            TotalSteps = totalSteps;
        }

        /// <summary>
        /// The progress text; may be null.
        /// </summary>
        public string Message { get; }

        public int CompletedSteps { get; }

        public int TotalSteps { get; }
    }
}
