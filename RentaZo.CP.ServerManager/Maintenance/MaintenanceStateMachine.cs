/*
 * Builds a fixed table of wizard steps for the cleanup, export and import tools and moves a caller
 * between them. A caller starts at InitialState, enters a tool with InitialNext, then steps with
 * Next, passing Failure when the tool's work failed, or goes back with Back. Each lookup compares
 * a state's joined key with a target key stored on the current state. The same state objects from
 * the list are handed out every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RentaZo.CP.ServerManager.Maintenance
{
    internal class MaintenanceStateMachine
    {
        private List<MaintenanceState> maintenanceStates;

        //states
        public string Initial { get; private set; }
        public string Tool_Cleanup { get; private set; }
        public string Tool_Export { get; private set; }
        public string Tool_Import { get; private set; }

        //button text
        private string btnNext = "Next";
        private string btnOk = "OK";
        private string btnFinish = "Finish";
        private string btnSave = "Save";

        public enum TransitionStatus
        {
            Success,
            Failure
        }

        public MaintenanceStateMachine()
        {
            //----------
            //tools
            //----------
            Initial = "Initial";
            Tool_Cleanup = "tool_Cleanup";
            Tool_Export = "tool_Export";
            Tool_Import = "tool_Import";

            //----------
            //tool transitions
            //----------
            maintenanceStates = new List<MaintenanceState>();
            // Must stay first because InitialState returns index 0. Its key becomes
            // "InitialInitial", which is why each tool's first step uses Initial + Initial as its
            // back key.
            maintenanceStates.Add(new MaintenanceState(Initial, Initial, btnNext, string.Empty, string.Empty, string.Empty));
            maintenanceStates.Add(new MaintenanceState(Tool_Cleanup, @"Wait4Check", btnNext, Tool_Cleanup + @"Running", Initial + Initial, string.Empty));
            // Only the working steps (Running, ExportFile, ImportFile) set a failure key. Next
            // with Failure from any other step finds no match and stays put.
            maintenanceStates.Add(new MaintenanceState(Tool_Cleanup, @"Running", btnNext, Tool_Cleanup + @"Success", Tool_Cleanup + @"Wait4Check", Tool_Cleanup + @"Failure"));
            maintenanceStates.Add(new MaintenanceState(Tool_Cleanup, @"Success", btnFinish, Tool_Cleanup + @"Wait4Check"));
            maintenanceStates.Add(new MaintenanceState(Tool_Cleanup, @"Failure", btnOk, Tool_Cleanup + @"Wait4Check"));
            maintenanceStates.Add(new MaintenanceState(Tool_Export, @"SelectFile", btnNext, Tool_Export + @"ExportFile", Initial + Initial, string.Empty));
            maintenanceStates.Add(new MaintenanceState(Tool_Export, @"ExportFile", btnSave, Tool_Export + @"Success", Tool_Export + @"SelectFile", Tool_Export + @"Failure"));
            maintenanceStates.Add(new MaintenanceState(Tool_Export, @"Success", btnFinish, Tool_Export + @"SelectFile"));
            maintenanceStates.Add(new MaintenanceState(Tool_Export, @"Failure", btnOk, Tool_Export + @"SelectFile"));
            maintenanceStates.Add(new MaintenanceState(Tool_Import, @"SelectFile", btnNext, Tool_Import + @"ImportFile", Initial + Initial, string.Empty));
            maintenanceStates.Add(new MaintenanceState(Tool_Import, @"ImportFile", btnNext, Tool_Import + @"Success", Tool_Import + @"SelectFile", Tool_Import + @"Failure"));
            maintenanceStates.Add(new MaintenanceState(Tool_Import, @"Success", btnFinish, Tool_Import + @"SelectFile"));
            maintenanceStates.Add(new MaintenanceState(Tool_Import, @"Failure", btnOk, Tool_Import + @"SelectFile"));
        }

        //Initial state always the same
        public MaintenanceState InitialState
        {
            get { return maintenanceStates[0]; }
        }

        //for initial state
        public MaintenanceState InitialNext(string tool)
        {
            MaintenanceState result;

            if (Tool_Cleanup.Equals(tool))
            {
                // First throws if no state matches, but each of these three keys is added in the
                // constructor.
                result = maintenanceStates.First(m => m.stateName == Tool_Cleanup + @"Wait4Check");
            }
            else if (Tool_Export.Equals(tool))
            {
                result = maintenanceStates.First(m => m.stateName == Tool_Export + @"SelectFile");
            }
            else if (Tool_Import.Equals(tool))
            {
                result = maintenanceStates.First(m => m.stateName == Tool_Import + @"SelectFile");
            }
            else
            {
                // Any tool string other than the three known keys, including null, ends here.
                throw new InvalidOperationException("Unknown tool: " + tool);
            }

            return result;
        }

        public MaintenanceState Next(MaintenanceState current, TransitionStatus transitionStatus = TransitionStatus.Success)
        {
            var result = maintenanceStates.FirstOrDefault(m =>
            {
                // Example: from "tool_CleanupRunning", Success targets "tool_CleanupSuccess" and
                // Failure targets "tool_CleanupFailure".
                var nextState = (transitionStatus == TransitionStatus.Success ? current.nextStateName : current.nextStateNameFailure);
                return m.stateName == nextState;
            });

            // When nothing matches, as for end steps with an empty next key, the caller stays on
            // the current state.
            if (result == null)
                result = current;

            // This clears error on the list's own instance, so any message set earlier on that
            // step is lost.
            result.error = string.Empty;
            return result;
        }

        public MaintenanceState Back(MaintenanceState current)
        {
            // Returns null where no key matches, as for the initial state, whose back key is
            // empty.
            return maintenanceStates.FirstOrDefault(m => m.stateName == current.backStateName);
        }
    }
}
