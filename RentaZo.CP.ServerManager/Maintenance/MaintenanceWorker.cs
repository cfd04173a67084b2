/*
 * Runs an external command line tool on a BackgroundWorker and forwards its output to the caller.
 * Each standard output and standard error line goes to the caller's progress handler with a fixed
 * value of 50. The process exit code becomes the result passed to the completion handler.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace RentaZo.CP.ServerManager.Maintenance
{
    internal class MaintenanceWorker
    {
        private BackgroundWorker worker;
        private String toolFileName;
        private String toolArguments;


        public MaintenanceWorker(RunWorkerCompletedEventHandler runWorkerCompleted, ProgressChangedEventHandler progressChangedEventHandler)
        {
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += Worker_DoWork;
            worker.RunWorkerCompleted += runWorkerCompleted;
            worker.ProgressChanged += progressChangedEventHandler;
        }

        //start background worker with tool command and arguments
        public void StartCmd(String filename, String arguments)
        {
            // The fields are set before RunWorkerAsync so that Worker_DoWork reads them. A second
            // call while the worker is still busy throws InvalidOperationException.
            toolArguments = arguments;
            toolFileName = filename;

            worker.RunWorkerAsync();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker helperBW = sender as BackgroundWorker;

            using (Process myP = new Process())
            {
                myP.StartInfo.FileName = toolFileName;
                myP.StartInfo.Arguments = toolArguments;
                myP.StartInfo.CreateNoWindow = true;
                myP.StartInfo.RedirectStandardError = true;
                myP.StartInfo.RedirectStandardOutput = true;
                myP.StartInfo.RedirectStandardInput = false;
                myP.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Redirecting the streams requires UseShellExecute to be false.
                myP.StartInfo.UseShellExecute = false;
                // The error stream is read beside the output and reported with it, so neither pipe fills up.
                myP.ErrorDataReceived += P_ErrorDataReceived;
                myP.Start();
                myP.BeginErrorReadLine();

                // Output lines are read synchronously on the worker thread until the tool closes
                // standard output. Only then is the exit code awaited.
                while (!myP.StandardOutput.EndOfStream)
                {
                    var line = myP.StandardOutput.ReadLine();

                    helperBW.ReportProgress(50, line);
                }
                myP.WaitForExit();
                e.Result = myP.ExitCode;
            }
        }

        private void P_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // When the error stream closes, e.Data is null, so one last null line reaches the
            // progress handler.
            worker.ReportProgress(50, e.Data);
        }

    }
}
