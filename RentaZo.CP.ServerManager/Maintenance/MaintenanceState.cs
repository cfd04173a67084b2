/*
 * Describes one step of a maintenance tool's wizard: its lookup key, its OK button text, and the
 * keys of the steps reached on success, on failure and by going back.
 */
using System;

namespace RentaZo.CP.ServerManager.Maintenance
{
    internal class MaintenanceState
    {
        public string toolName;
        public string currentOkButtonText;
        public string stateName;
        public string nextStateName;
        public string backStateName;
        public string nextStateNameFailure;
        public string error;

        public MaintenanceState(string toolName, string stateName, string currentOkButtonText,
            string nextStateName, string backStateName, string nextStateNameFailure)
        {
            this.toolName = toolName;
            // The key joins tool and step name, so tool "tool_Cleanup" with step "Running" becomes
            // "tool_CleanupRunning". The other keys must be passed in already joined.
            this.stateName = this.toolName + stateName;
            this.currentOkButtonText = currentOkButtonText;
            this.nextStateName = nextStateName;
            this.backStateName = backStateName;
            this.nextStateNameFailure = nextStateNameFailure;
        }

        /// <summary>
        /// End steps get empty next and failure keys, so IsFinalState returns true for them.
        /// </summary>
        public MaintenanceState(string toolName, string stateName, string currentOkButtonText, string backStateName)
            : this(toolName, stateName, currentOkButtonText, string.Empty, backStateName, string.Empty)
        {
        }


        public bool IsFinalState()
        {
            return String.IsNullOrEmpty(nextStateName);
        }

    }
}
