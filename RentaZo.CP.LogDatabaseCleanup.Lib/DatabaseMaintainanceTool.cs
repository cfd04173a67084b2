/*
 * Cleans up and repairs the server's database file while the server is stopped: it copies the file
 * to a backup beside it, verifies it, repairs it and compacts it through SqlCeEngine. Each step and
 * its outcome is reported through NewMessage; a failed step ends the run with a
 * DatabaseOperationFailedException that carries the cause.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;

namespace RentaZo.CP.LogDatabaseCleanup.Lib
{
    public class DatabaseMaintainanceTool
    {
        private readonly string databaseFilePath;

        public event EventHandler<NewMessageEventArgs> NewMessage;

        public DatabaseMaintainanceTool(string databaseFilePath)
        {
            this.databaseFilePath = databaseFilePath;
        }

        /// <summary>
        /// Safe mode keeps every row or fails, leaving the database as it was. With unsafePurge the
        /// rows that cannot be read are dropped.
        /// </summary>
        public void Repair(bool unsafePurge)
        {
            var backupFilePath = Path.Combine(Path.GetDirectoryName(databaseFilePath), Path.GetFileNameWithoutExtension(databaseFilePath)
                + "_backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + Path.GetExtension(databaseFilePath));
            var engine = new SqlCeEngine("Data Source=" + databaseFilePath);

            RunStep("Backing up the database to " + backupFilePath, () =>
            {
                File.Copy(databaseFilePath, backupFilePath);
                return "Backup done.";
            });
            RunStep("Verifying the database", () => engine.Verify() ? "The database is intact." : "The database is damaged.");
            RunStep(unsafePurge ? "Repairing the database in unsafe mode (rows that cannot be read are dropped)" : "Repairing the database in safe mode (all rows are kept or the repair fails)", () =>
            {
                engine.Repair(null, unsafePurge ? RepairOption.DeleteCorruptedRows : RepairOption.RecoverAllOrFail);
                return "Repair done.";
            });
            RunStep("Compacting the database", () =>
            {
                var sizeBefore = new FileInfo(databaseFilePath).Length;
                engine.Compact(null);
                return "Compacting done: " + sizeBefore + " bytes before, " + new FileInfo(databaseFilePath).Length + " bytes after.";
            });
            OnNewMessage("Database cleanup and repair finished successfully.");
        }

        private void RunStep(string step, Func<string> action)
        {
            OnNewMessage(step + "...");
            string outcome;
            try
            {
                outcome = action();
            }
            catch (Exception e)
            {
                OnNewMessage(step + " failed: " + e.Message);
                throw new DatabaseOperationFailedException(step + " failed: " + e.Message, e);
            }
            OnNewMessage(outcome);
        }

        private void OnNewMessage(string message)
        {
            NewMessage?.Invoke(this, new NewMessageEventArgs(message));
        }
    }
}
