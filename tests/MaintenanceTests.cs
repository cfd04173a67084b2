/*
 * Drives the maintenance wizard through its own buttons and controls against the server's real
 * data folder, checking database cleanup and repair and encryption key export and import. The
 * constructor brings the database up to date, stores a connection whose Password parameter is read
 * back to show that data and key still fit together, closes the connection pool, and snapshots the
 * key file and existing backups; Dispose puts the key back, deletes the connection and removes new
 * backups. Helpers press buttons, call a tile's click handler by reflection and pump messages with
 * Application.DoEvents, so each wizard step is done before the next assertion. Damage is made by
 * overwriting a database page found through SQLite's dbstat table.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using RentaZo.CP.Common.MgtInterface;
using RentaZo.CP.KeyMigrationTool.Lib;
using RentaZo.CP.LogDatabaseCleanup.Lib;
using RentaZo.CP.Server;
using RentaZo.CP.Server.Data;
using RentaZo.CP.Server.Security;
using RentaZo.CP.ServerManager.Maintenance;
using Xunit;

namespace RentaZo.CP.Tests
{
    /// <summary>
    /// The maintenance wizard clicked through as a user does, on the server's data folder with the
    /// server stopped: cleanup and repair of its database, export and import of its encryption key.
    /// </summary>
    [Collection("Server")]
    public class MaintenanceTests : IDisposable
    {
        /// <summary>
        /// The server's database file, which the wizard backs up, repairs and compacts.
        /// </summary>
        private static readonly string databaseFile = SqlCeConnectionPool.DatabaseFilePath;
        /// <summary>
        /// The key under which connection parameters are stored; several tests delete or replace
        /// it.
        /// </summary>
        private static readonly string keyFile = Path.Combine(AppConfig.DataDir, "ConnectionParams.key");
        /// <summary>
        /// Backups present before the test, so only the new ones are counted and deleted.
        /// </summary>
        private readonly string[] backupsBefore;
        /// <summary>
        /// Written back in Dispose whatever the test did to the key.
        /// </summary>
        private readonly byte[] keyBefore;
        private readonly string tempDir = Path.Combine(Path.GetTempPath(), "MaintenanceTests-" + Guid.NewGuid().ToString("N"));
        private readonly Guid connectionGuid;

        public MaintenanceTests()
        {
            DbUpgrade.UpgradeIfNeeded();
            // "s3cret" is read back after each step; seeing it proves the database rows and the
            // key still match.
            connectionGuid = DAL.CreateConnection(new ConnectionInfo
            {
                Name = "Maintained", ConnectorId = "Git", UpdateMethod = UpdateMethod.DoNothing,
                ConnectionParams = new[] { new ConnectionParam { Name = "Password", Value = "s3cret" } }
            });
            // The wizard runs while the server is stopped.
            SqlCeConnectionPool.Close();
            // Taken after the pool is closed, so the wizard alone works on the file.
            backupsBefore = Backups();
            keyBefore = File.ReadAllBytes(keyFile);
            Directory.CreateDirectory(tempDir);
        }

        public void Dispose()
        {
            File.WriteAllBytes(keyFile, keyBefore);
            // Reopens the database; it is closed again next so the file is not held between tests.
            DAL.DeleteConnection(connectionGuid);
            SqlCeConnectionPool.Close();
            foreach (var backup in Backups().Except(backupsBefore))
            {
                File.Delete(backup);
            }
            Directory.Delete(tempDir, true);
        }

        [Fact]
        public void CleanupInSafeMode_BacksUpVerifiesRepairsAndCompactsTheServersDatabase()
        {
            using (var form = OpenWizard())
            {
                // Back, clicked while the repair's first message is shown, must not move the wizard.
                var tool = (DatabaseMaintainanceTool)typeof(MaintenanceForm).GetField("databaseMaintainanceTool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                bool backClicked = false;
                tool.NewMessage += (sender, e) =>
                {
                    // Back is clicked once, on the first message only.
                    if (!backClicked)
                    {
                        backClicked = true;
                        Click(form, "btn_Back");
                    }
                };
                ClickTile(form, "panel_Dbcleanup");
                Click(form, "btn_Next");
                // The second Next starts the cleanup and, with messages pumped, it is finished
                // when the click returns.
                Click(form, "btn_Next");

                Assert.True(backClicked);
                // The console text is passed as the message of the first assertion so a failure
                // shows what the wizard wrote.
                var console = Get<TextBox>(form, "tx_Cleanupcmd").Text;
                Assert.True(Get<Label>(form, "lb_Cleanupsuccess").Visible, console);
                Assert.False(Get<Label>(form, "lb_Cleanuperror").Visible);
                foreach (var line in new[] { "Backup done.", "The database is intact.", "safe mode", "Repair done.", "Compacting done", "finished successfully" })
                {
                    Assert.Contains(line, console);
                }
            }
            // Exactly one new backup was made.
            Assert.Single(Backups().Except(backupsBefore));
            Assert.Equal("s3cret", DAL.GetConnection(connectionGuid).ConnectionParams[0].Value);
        }

        [Fact]
        public void CleanupOfALogWithADamagedFirstPage_FailsInSafeModeAndKeepsTheOtherPagesInUnsafeMode()
        {
            // 100 rows with 1000-character info spread the Log table over several pages, so
            // damaging one page leaves others intact.
            for (int i = 0; i < 100; i++)
            {
                CPLog.Write(Connectors.Interfaces.CPLogSeverity.Info, "Maintained", null, "Event " + i, new string('i', 1000));
            }
            var logRows = CountLogRows();
            SqlCeConnectionPool.Close();
            // Kept to restore the database in finally.
            var healthy = File.ReadAllBytes(databaseFile);
            var damagedRows = DamageFirstLogPage();
            // Safe mode must leave the damaged file byte for byte unchanged, checked below.
            var damaged = File.ReadAllBytes(databaseFile);

            try
            {
                using (var form = OpenWizard())
                {
                    ClickTile(form, "panel_Dbcleanup");
                    Click(form, "btn_Next");
                    Click(form, "btn_Next");
                    Assert.True(Get<Label>(form, "lb_Cleanuperror").Visible);
                    Assert.Contains("The database is damaged.", Get<TextBox>(form, "tx_Cleanupcmd").Text);
                    Assert.Contains("safe mode (all rows are kept or the repair fails) failed", Get<TextBox>(form, "tx_Cleanupcmd").Text);
                    Assert.Equal(damaged, File.ReadAllBytes(databaseFile));

                    // Back returns to the options page, where unsafe mode is chosen and the
                    // cleanup run again.
                    Click(form, "btn_Back");
                    Get<CheckBox>(form, "check_Unsafe").Checked = true;
                    Click(form, "btn_Next");
                    Assert.True(Get<Label>(form, "lb_Cleanupsuccess").Visible, Get<TextBox>(form, "tx_Cleanupcmd").Text);
                    Assert.Contains("unsafe mode", Get<TextBox>(form, "tx_Cleanupcmd").Text);
                }
                Assert.Equal("ok", Query("PRAGMA integrity_check"));
                // Unsafe mode loses exactly the rows that were on the damaged page.
                Assert.Equal(logRows - damagedRows, CountLogRows());
                Assert.Equal("s3cret", DAL.GetConnection(connectionGuid).ConnectionParams[0].Value);
            }
            finally
            {
                SqlCeConnectionPool.Close();
                File.WriteAllBytes(databaseFile, healthy);
            }
        }

        [Fact]
        public void CleanupOfADatabaseThatCannotBeOpened_ShowsTheFailure()
        {
            var kept = databaseFile + ".kept";
            File.Move(databaseFile, kept);
            try
            {
                // 4096 'x' characters have no database header, so opening it fails with SQLite
                // error 26.
                File.WriteAllText(databaseFile, new string('x', 4096));
                using (var form = OpenWizard())
                {
                    ClickTile(form, "panel_Dbcleanup");
                    Click(form, "btn_Next");
                    Click(form, "btn_Next");

                    Assert.True(Get<Label>(form, "lb_Cleanuperror").Visible);
                    Assert.False(Get<Label>(form, "lb_Cleanupsuccess").Visible);
                    Assert.Contains("Verifying the database failed: SQLite Error 26: 'file is not a database'.", Get<TextBox>(form, "tx_Cleanupcmd").Text);
                }
            }
            finally
            {
                File.Delete(databaseFile);
                // The real database is moved back over the fake one.
                File.Move(kept, databaseFile);
            }
        }

        [Fact]
        public void ExportOfTheKey_WritesItToTheChosenFile()
        {
            var exported = Path.Combine(tempDir, "exported.key");
            using (var form = OpenWizard())
            {
                ClickTile(form, "panel_Export");
                Click(form, "btn_Next");
                PickFile(form, "btn_BrowseExp", exported);
                // After a file is picked the Next button reads "Save".
                Assert.Equal("Save", Get<Button>(form, "btn_Next").Text);
                Click(form, "btn_Next");

                Assert.True(Get<Label>(form, "lb_Exportsuccess").Visible, Get<Label>(form, "lb_Exporterror").Text);
            }
            // The exported file holds the key as base64 text that decodes to 32 bytes.
            Assert.Equal(32, Convert.FromBase64String(File.ReadAllText(exported).Trim()).Length);
        }

        [Fact]
        public void ExportOnAServerWithoutAKey_ShowsTheFailureWithItsReason()
        {
            // With no key file the server has no key to export.
            File.Delete(keyFile);
            var exported = Path.Combine(tempDir, "none.key");
            using (var form = OpenWizard())
            {
                ClickTile(form, "panel_Export");
                Click(form, "btn_Next");
                PickFile(form, "btn_BrowseExp", exported);
                Click(form, "btn_Next");

                Assert.True(Get<Label>(form, "lb_Exporterror").Visible);
                Assert.Equal("Encryption key export failed. Reason This server has no encryption key yet, as no connection parameters have been saved.", Get<Label>(form, "lb_Exporterror").Text);
            }
            // A failed export writes no file and creates no key.
            Assert.False(File.Exists(exported));
            Assert.False(File.Exists(keyFile));
        }

        [Fact]
        public void ImportOfAnExportedKey_OnAServerWithAnotherKey_ReadsTheParametersSavedUnderIt()
        {
            var exported = Path.Combine(tempDir, "old-server.key");
            // Exported under the old key before it is deleted.
            new KeyMigration().Export(exported);
            // A new server: its own key, and the database copied from the old one.
            File.Delete(keyFile);
            // Encrypting creates a new key for the server, so the stored password no longer
            // decrypts.
            DataProtection.Encrypt(string.Empty);
            // ReadPassword returns the error message instead of throwing, so this compares
            // strings.
            Assert.NotEqual("s3cret", ReadPassword());

            using (var form = OpenWizard())
            {
                ClickTile(form, "panel_Import");
                Click(form, "btn_Next");
                PickFile(form, "btn_BrowseImp", exported);
                Click(form, "btn_Next");

                Assert.True(Get<Label>(form, "lb_Importsuccess").Visible, Get<Label>(form, "lb_Importerror").Text);
            }
            // Importing the old key makes the stored password readable again.
            Assert.Equal("s3cret", ReadPassword());
        }

        [Fact]
        public void ImportOfAMalformedFile_ShowsTheFailureWithItsReasonAndKeepsTheKey()
        {
            var malformed = Path.Combine(tempDir, "malformed.key");
            File.WriteAllText(malformed, "this is no key");
            using (var form = OpenWizard())
            {
                ClickTile(form, "panel_Import");
                Click(form, "btn_Next");
                PickFile(form, "btn_BrowseImp", malformed);
                Click(form, "btn_Next");

                Assert.True(Get<Label>(form, "lb_Importerror").Visible);
                Assert.StartsWith("Encryption key import failed. Reason ", Get<Label>(form, "lb_Importerror").Text);
                // The failure message names the file that was picked.
                Assert.Contains(malformed, Get<Label>(form, "lb_Importerror").Text);
            }
            // A failed import leaves the key file as it was.
            Assert.Equal(keyBefore, File.ReadAllBytes(keyFile));
            Assert.Equal("s3cret", ReadPassword());
        }

        private static string[] Backups()
        {
            // Backups sit beside the database, named after its file name without extension
            // followed by "_backup_".
            return Directory.GetFiles(Path.GetDirectoryName(databaseFile), Path.GetFileNameWithoutExtension(databaseFile) + "_backup_*");
        }

        private string ReadPassword()
        {
            try
            {
                // Returns the exception's message when reading or decrypting fails.
                return DAL.GetConnection(connectionGuid).ConnectionParams[0].Value;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        private static MaintenanceForm OpenWizard()
        {
            var form = new MaintenanceForm();
            // Shown and pumped so Load has run before any click.
            form.Show();
            Application.DoEvents();
            // The cleanup tile ignores a click within 5 ms of Load.
            System.Threading.Thread.Sleep(20);
            return form;
        }

        private static T Get<T>(Form form, string name) where T : Control
        {
            // Searches all nested controls; Single throws when the name is missing or found twice.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void Click(Form form, string name)
        {
            Get<Button>(form, name).PerformClick();
            // Pumps messages so the click's handlers and their follow-up work are done.
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks a task tile beside its radio: Mono's RadioButton checks itself on a click even
        /// with AutoCheck off, so the form's toggle would uncheck it again.
        /// </summary>
        private static void ClickTile(Form form, string panel)
        {
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Get<Panel>(form, panel), new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks a Browse button and, in the file dialog it opens, types the path into the file
        /// name box and presses Open or Save.
        /// </summary>
        private static void PickFile(Form form, string browseButton, string path)
        {
            // A Windows Forms timer ticks on the UI thread, which keeps pumping while the modal
            // dialog is open.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The file dialog is found as the open form shown modally.
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (dialog != null)
                    {
                        timer.Stop();
                        // The editable combo box is the file name box; the matching Open or Save
                        // button confirms it.
                        dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                        dialog.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                    }
                };
                timer.Start();
                // Blocks until the dialog is closed by the timer's handler.
                Click(form, browseButton);
            }
        }

        private static long CountLogRows()
        {
            // SQLite returns count(*) as a 64-bit integer, hence the cast to long.
            return (long)Query("SELECT count(*) FROM Log");
        }

        private static object Query(string sql)
        {
            // Pooling off so the file is fully closed after each query and can be overwritten or
            // replaced.
            using (var connection = new SqliteConnection("Data Source=" + databaseFile + ";Pooling=False"))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Overwrites the first leaf page of the Log table (its lowest rowids), as a disk error
        /// would, and gives the number of rows it held.
        /// </summary>
        private static long DamageFirstLogPage()
        {
            var pageSize = (long)Query("PRAGMA page_size");
            // Ordering dbstat by path gives the leftmost leaf page of the Log table's b-tree, the
            // one with its lowest rowids.
            var page = (long)Query("SELECT pageno FROM dbstat WHERE name = 'Log' AND pagetype = 'leaf' ORDER BY path LIMIT 1");
            // ncell is the number of rows stored on that leaf page.
            var rows = (long)Query("SELECT ncell FROM dbstat WHERE pageno = " + page);
            using (var file = new FileStream(databaseFile, FileMode.Open, FileAccess.Write))
            {
                // Pages are numbered from 1, so page 3 with 4096-byte pages starts at offset 8192.
                file.Position = (page - 1) * pageSize;
                // The whole page is overwritten with 0xFF bytes.
                file.Write(Enumerable.Repeat((byte)0xFF, (int)pageSize).ToArray(), 0, (int)pageSize);
            }
            return rows;
        }
    }
}
