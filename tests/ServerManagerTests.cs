/*
 * Drives the server manager's main window through its controls and checks three things: the status
 * label, the saved settings XML, and the host's HTTP(S) endpoints. The window finds the service
 * through an entry file in a temporary folder that SERVICE_MANAGER_DIR points to. The class
 * fixture RegisteredHost is made once for the class: it registers the host, saves default settings
 * on ports 18380/18381, and stops the service and restores the settings at the end. Modal dialogs
 * block the test thread inside PerformClick, so When starts WinForms timers whose ticks run in the
 * dialog's message loop and act on the open form. Answer builds on When for message boxes, and
 * errors raised in callbacks are gathered in failures and asserted once the modal call returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using RentaZo.CP.Common.ContentInterface;
using RentaZo.CP.ServerManager;
using RentaZo.CP.ServerManager.Configuration;
using RentaZo.CP.Server;
using Xunit;

namespace RentaZo.CP.Tests
{
    /// <summary>
    /// The server manager's main window, driven as a user would: the 005 service host registered with the
    /// service-manager stand-in (a temp folder), modal dialogs answered from timers of the dialog's message loop.
    /// </summary>
    [Collection("Server")]
    public class ServerManagerTests : IClassFixture<ServerManagerTests.RegisteredHost>, IDisposable
    {
        /// <summary>
        /// Used both as the entry file's name and its Name= value, and as the name ServiceHelper
        /// checks and stops on dispose.
        /// </summary>
        private const string ServiceName = "rentaZo content connector service";
        /// <summary>
        /// Text of each message box answered by Answer, in the order shown; tests assert on
        /// positions in this list.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// Unexpected message boxes, dialogs that never appeared and exceptions from timer
        /// callbacks; an assert thrown inside a callback cannot fail the test directly, so it lands
        /// here.
        /// </summary>
        private readonly List<string> failures = new List<string>();

        /// <summary>
        /// Registers the host as the service and starts from the server's default settings on other ports; the settings file
        /// found is put back at the end, after stopping the service.
        /// </summary>
        public class RegisteredHost : IDisposable
        {
            /// <summary>
            /// Guid with format "N" gives 32 hex digits without dashes, so each fixture gets its
            /// own folder.
            /// </summary>
            public readonly string ServicesDir = Path.Combine(Path.GetTempPath(), "ServerManagerTests-" + Guid.NewGuid().ToString("N"));
            public readonly string SettingsPath = Path.Combine(AppConfig.DataDir, "MemoQCPServerConfig.xml");
            /// <summary>
            /// Bytes of the settings file as found before the fixture saved its own, or null when
            /// there was none.
            /// </summary>
            private readonly byte[] settings;

            public RegisteredHost()
            {
                // Resolved from the test output folder up three levels, then into the service
                // host's Debug build; GetFullPath folds the ".." segments.
                var hostExe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../RentaZo.CP.WinServiceHost/bin/Debug/RentaZo.CP.WinServiceHost.exe"));
                Directory.CreateDirectory(ServicesDir);
                // The entry has three key=value lines: Name, PathName and StartName.
                File.WriteAllLines(Path.Combine(ServicesDir, ServiceName + ".service"), new[] { "Name=" + ServiceName, "PathName=" + hostExe, "StartName=LocalSystem" });
                // Process-wide, so every MainForm the tests create sees this folder; the
                // not-installed test points it elsewhere and back.
                Environment.SetEnvironmentVariable("SERVICE_MANAGER_DIR", ServicesDir);
                // Read before SaveConfig below overwrites the file.
                settings = File.Exists(SettingsPath) ? File.ReadAllBytes(SettingsPath) : null;
                // A new AppConfig starts from defaults; only the two base addresses change, and
                // the tests later read the management one back from SettingsPath.
                var config = new AppConfig();
                config.WsIfConfig_Content.BaseAddress = "http://127.0.0.1:18380/RentaZoCPServices/";
                config.WsIfConfig_Mgt.BaseAddress = "http://127.0.0.1:18381/RentaZoCPServices/";
                config.SaveConfig();
            }

            public void Dispose()
            {
                // Stopped before the settings file is put back, so no running host is left behind.
                if (ServiceHelper.IsServiceRunning(ServiceName))
                    ServiceHelper.StopService(ServiceName);
                if (settings != null)
                    File.WriteAllBytes(SettingsPath, settings);
                else
                    File.Delete(SettingsPath);
                Environment.SetEnvironmentVariable("SERVICE_MANAGER_DIR", null);
                // Recursive delete removes the entry file with the folder.
                Directory.Delete(ServicesDir, true);
            }
        }

        private readonly RegisteredHost host;

        /// <summary>
        /// xUnit passes the one RegisteredHost instance shared by all tests in the class.
        /// </summary>
        public ServerManagerTests(RegisteredHost host)
        {
            this.host = host;
        }

        [Fact]
        public void MainWindowShowsTheRegisteredServerAndStartsAndStopsIt()
        {
            using (var main = ShowMainWindow())
            {
                // The fixture only registers the service, so the window first reports it stopped.
                Assert.StartsWith("Server: stopped", Find<Label>(main, "lblServer").Text);
                var health = XDocument.Load(host.SettingsPath).Descendants("WsIfConfig_Mgt").Single().Element("BaseAddress").Value + "_health";

                Click(main, "btnStart");
                Assert.StartsWith("Server: running", Find<Label>(main, "lblServer").Text);
                // WaitForAnswer's fallback text has no "ThreadCount", so a host that never answers
                // fails here.
                Assert.Contains("ThreadCount", WaitForAnswer(health));

                Click(main, "btnStop");
                Assert.StartsWith("Server: stopped", Find<Label>(main, "lblServer").Text);
                // Once the host is stopped, the request throws WebException and Get gives null.
                Assert.Null(Get(health));
                // The assert message lists each recorded failure on its own line.
                Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
            }
        }

        [Fact]
        public void MainWindowWithoutRegisteredServiceSaysNotInstalled()
        {
            // A subfolder that is never created, so no entry file is found.
            Environment.SetEnvironmentVariable("SERVICE_MANAGER_DIR", Path.Combine(host.ServicesDir, "none"));
            try
            {
                using (var main = ShowMainWindow())
                {
                    Assert.Equal("The rentaZo content connector server is not installed.", Find<Label>(main, "lblServer").Text);
                    Assert.False(Find<Button>(main, "btnStart").Enabled);
                    Assert.False(Find<Button>(main, "btnConfigure").Enabled);
                }
            }
            finally
            {
                // Restored in finally so later tests still see the registered service when an
                // assert fails.
                Environment.SetEnvironmentVariable("SERVICE_MANAGER_DIR", host.ServicesDir);
            }
        }

        [Fact]
        public void ConfigureSavesTheSettingsShowsThemAgainAndTheServerUsesThem()
        {
            // Ports differ from the fixture's 18380/18381, so the checks at the end show the new
            // settings were taken up.
            const string contentAddress = "http://127.0.0.1:18280/RentaZoCPServices/";
            const string mgtAddress = "http://127.0.0.1:18281/RentaZoCPServices/";
            const string thumbprint = "00112233445566778899AABBCCDDEEFF00112233";
            string apiKey = null;
            using (var main = ShowMainWindow())
            {
                // Registered before the Click that opens the dialog, because that Click blocks
                // until the dialog closes; the callback runs from the dialog's loop.
                When<ConfigureAddressesForm>(form =>
                {
                    // The dialog opens with the address currently saved in the settings file.
                    Assert.Equal(XDocument.Load(host.SettingsPath).Descendants("WsIfConfig_Mgt").Single().Element("BaseAddress").Value, form.ManagementServiceAddress);
                    Find<TextBox>(form, "txtContentServiceAddress").Text = contentAddress;
                    Find<TextBox>(form, "txtManagementServiceAddress").Text = mgtAddress;

                    // IP filters of the content service: add, duplicate and invalid refused, remove.
                    Select(form, "tpContentService");
                    var filter = Find<IpAddressFilteringControl>(form, "iafcContentServiceAddresses");
                    Find<RadioButton>(filter, "rbLimitConnections").Checked = true;
                    // First add is accepted without a box; the second repeats it, the third has an
                    // octet over 255, and the fourth is a wildcard accepted.
                    AddIp(filter, "127", "0", "0", "1");
                    AddIp(filter, "127", "0", "0", "1");
                    AddIp(filter, "300", "0", "0", "1");
                    AddIp(filter, "127", "9", "*", "*");
                    var list = Find<ListBox>(filter, "lbIpAddress");
                    list.SelectedItem = "127.9.*.*";
                    Click(filter, "btnRemove");
                    Assert.Equal(new[] { "This IP address is already in the list.", "Invalid IP address format." }, messages);

                    // Management API key, generated.
                    Select(form, "tpManagementService");
                    Find<CheckBox>(form, "chkApiKeyEnabled").Checked = true;
                    // Also asserts the Generate button is really visible under its centre on the
                    // selected tab.
                    ClickWhereShown(form, "btnGenerate");
                    // Kept to check it is absent from the saved XML but shown again on the next
                    // Configure.
                    apiKey = Find<TextBox>(form, "txtApiKey").Text;

                    // Callback API keys: add two, duplicate address refused, edit one, remove the other.
                    Select(form, "tpCallbackApiKeys");
                    AddCallbackKey(form, "http://tms1.example/", "key1");
                    AddCallbackKey(form, "http://tms2.example/", "key2");
                    // Same address as the first key: refused, giving messages[2].
                    AddCallbackKey(form, "http://tms1.example/", "key3");
                    var keys = Find<ListView>(form, "apikeyListview");
                    keys.Items[0].Selected = true;
                    // Registered before btnEditCallbackApiKey is clicked, for the same blocking
                    // reason as above.
                    When<CallbackApiKeyDefinitionForm>(dialog =>
                    {
                        // The edit dialog locks the address; only the key changes.
                        Assert.False(dialog.ServerAddressEnabled);
                        Assert.Equal("key1", dialog.ApiKey);
                        dialog.ApiKey = "key1b";
                        dialog.AcceptButton.PerformClick();
                    });
                    Click(form, "btnEditCallbackApiKey");
                    // Selection moves to the second entry so Delete targets tms2.
                    keys.Items[0].Selected = false;
                    keys.Items[1].Selected = true;
                    // Confirmed with Yes; the confirmation text becomes messages[3].
                    Answer("Yes", () => Click(form, "btnDeleteApiKey"));

                    // HTTPS without a thumbprint is refused; with one, OK closes the dialog.
                    Select(form, "tpProtocol");
                    form.UseHttps = true;
                    // Save without a thumbprint shows a box and leaves the dialog open.
                    Answer("OK", () => Click(form, "btnSave"));
                    // 5 boxes: two from the IP filter, one duplicate key, one delete confirmation,
                    // one HTTPS refusal.
                    Assert.Equal(5, messages.Count);
                    form.CertificateThumbprint = thumbprint;
                    // No Answer here: any box now would go to the catch-all and into failures.
                    Click(form, "btnSave");
                });
                // Returns only after the dialog closes, with the When callback above having run
                // inside it.
                Click(main, "btnConfigure");
                Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
                Assert.Equal("API key with the same server base address already exists.", messages[2]);
                Assert.StartsWith("Are you sure you want to delete API key for \"http://tms2.example/\"", messages[3]);
                Assert.StartsWith("In case the HTTPS protocol is used", messages[4]);

                var saved = XDocument.Load(host.SettingsPath);
                Assert.Equal(mgtAddress, saved.Descendants("WsIfConfig_Mgt").Single().Element("BaseAddress").Value);
                // The content filter's single saved string element is the one remaining address.
                Assert.Equal("127.0.0.1", saved.Descendants("WsIfConfig_Content").Descendants("string").Single().Value);
                Assert.Equal(thumbprint, saved.Root.Element("CertificateThumbprint").Value);
                // The generated management key's text appears nowhere in the saved XML.
                Assert.DoesNotContain(apiKey, saved.ToString());

                // The next Configure shows what was saved, and the server serves it over HTTPS.
                When<ConfigureAddressesForm>(form =>
                {
                    Assert.Equal(contentAddress, form.ContentServiceAddress);
                    Assert.Equal(mgtAddress, form.ManagementServiceAddress);
                    Assert.True(form.IsContentServiceAddressFilteringEnabled);
                    Assert.Equal(new[] { "127.0.0.1" }, form.EnabledAddressesForContentService.ToArray());
                    Assert.True(form.UseHttps);
                    Assert.Equal(thumbprint, form.CertificateThumbprint);
                    Assert.True(form.ManagementApiKeyConfig.ApiKeyEnabled);
                    Assert.Equal(apiKey, form.ManagementApiKeyConfig.ApiKeys.Single());
                    Assert.Equal(new Dictionary<string, string> { { "http://tms1.example/", "key1b" } }, form.CallbackApiKeys);
                    // Save with nothing changed closes the dialog.
                    Click(form, "btnSave");
                });
                Click(main, "btnConfigure");
                Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
                Assert.Contains(mgtAddress, Find<Label>(main, "lblServer").Text);

                // Only files made here are listed, so finally deletes only certificates this test
                // created.
                var certificates = InstallCertificate(18280).Concat(InstallCertificate(18281)).ToList();
                // Accepts the self-signed certificates; this callback is process-wide, hence reset
                // in finally.
                ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                try
                {
                    Click(main, "btnStart");
                    Assert.Contains("ThreadCount", WaitForAnswer(mgtAddress.Replace("http:", "https:") + "_health"));
                    // WCF basic HTTP binding with transport security reaches the content service
                    // over HTTPS.
                    var content = new ChannelFactory<IContentService>(new BasicHttpBinding(BasicHttpSecurityMode.Transport),
                        contentAddress.Replace("http:", "https:")).CreateChannel();
                    Assert.Equal("1.0.0", content.GetApiVersion());
                    Click(main, "btnStop");
                }
                finally
                {
                    ServicePointManager.ServerCertificateValidationCallback = null;
                    certificates.ForEach(File.Delete);
                }
            }
        }

        /// <summary>
        /// A self-signed certificate for an HTTPS port where Mono's HttpListener looks for it (as httpcfg -add puts
        /// it); gives the files made, none where the port has one already.
        /// </summary>
        private static string[] InstallCertificate(int port)
        {
            // Files are named by port under ApplicationData/.mono/httplistener: key in .pvk,
            // certificate in .cer.
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            var files = new[] { ".pvk", ".cer" }.Select(ext => Path.Combine(dir, port + ext)).ToArray();
            // An existing .cer alone means the port is set up; it is left in place and never
            // deleted.
            if (File.Exists(files[1]))
                return new string[0];
            Directory.CreateDirectory(dir);
            Process.Start(new ProcessStartInfo("makecert", $"-r -n CN=127.0.0.1 -sv \"{files[0]}\" \"{files[1]}\"") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();
            return files;
        }

        /// <summary>
        /// Every timer When creates, persistent ones included, kept so Dispose can stop them.
        /// </summary>
        private readonly List<System.Windows.Forms.Timer> timers = new List<System.Windows.Forms.Timer>();
        /// <summary>
        /// Number of Answer calls still waiting for a box; while above zero the catch-all in
        /// ShowMainWindow leaves message boxes alone.
        /// </summary>
        private int expectedMessages;

        public void Dispose()
        {
            timers.ForEach(t => t.Dispose());
        }

        private MainForm ShowMainWindow()
        {
            var main = new MainForm();
            // Show, not ShowDialog, so the test thread goes on with a live window.
            main.Show();
            // Any message box nobody expects (e.g. an error the window shows) is recorded and closed.
            When<Form>(box => failures.Add(MessageText(box)), f => IsMessageBox(f) && expectedMessages == 0, closeBox: true, persistent: true);
            return main;
        }

        /// <summary>
        /// Runs act, from the message loop, on the first visible form of type T that matches (and is not
        /// covered by a message box). Failures are recorded and the form is closed, so the test goes on.
        /// </summary>
        private System.Windows.Forms.Timer When<T>(Action<T> act, Func<T, bool> match = null, bool closeBox = false, bool persistent = false) where T : Form
        {
            // Ticks run on the UI thread, including inside the nested loops of modal dialogs and
            // message boxes.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timers.Add(timer);
            // Non-persistent timers give up after 60 seconds.
            var until = DateTime.Now.AddSeconds(60);
            timer.Tick += (s, e) =>
            {
                var forms = Application.OpenForms.Cast<Form>().ToList();
                // While any message box is open, only message boxes qualify, so a dialog is never
                // handled behind a box.
                var form = forms.OfType<T>().FirstOrDefault(f => f.Visible && (match == null || match(f)) && (IsMessageBox(f) || !forms.Any(IsMessageBox)));
                if (form == null && (persistent || DateTime.Now < until))
                    return;
                // Stopped before act so a one-shot action runs once even when act opens a modal
                // loop in which further ticks fire.
                if (!persistent)
                    timer.Stop();
                if (form == null)
                {
                    failures.Add("Not shown: " + typeof(T).Name);
                    return;
                }
                try
                {
                    act(form);
                }
                catch (Exception ex)
                {
                    failures.Add(ex.ToString());
                    // After an exception the form is closed through its first button so the
                    // blocked modal call returns and the test reaches its failures assert.
                    closeBox = true;
                }
                if (closeBox)
                    form.Controls.OfType<Button>().FirstOrDefault()?.PerformClick();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Answers the next message box by its button, keeping its text; when click shows none, nothing is answered.
        /// </summary>
        private void Answer(string button, Action click)
        {
            // Raised before click so the catch-all skips the box this call answers.
            expectedMessages++;
            var timer = When<Form>(box =>
            {
                expectedMessages--;
                messages.Add(MessageText(box));
                box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
            }, IsMessageBox);
            // If click returns and the count is unchanged, no box was shown.
            int count = messages.Count;
            click();
            if (messages.Count == count)
            {
                // The box never came: the timer is stopped and the expectation undone so a later
                // box is not answered with this button.
                timer.Stop();
                expectedMessages--;
            }
        }

        private static bool IsMessageBox(Form form) => form.GetType().Name == "MessageBoxForm";

        /// <summary>
        /// The box's text is read from its non-public field msgbox_text by reflection.
        /// </summary>
        private static string MessageText(Form box) => (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);

        private void AddIp(Control filter, params string[] parts)
        {
            // Fills txtIpPart1 to txtIpPart4; parts needs at least four items.
            for (int i = 0; i < 4; i++)
                Find<TextBox>(filter, "txtIpPart" + (i + 1)).Text = parts[i];
            // Accepted addresses show no box; refused ones have their message recorded.
            Answer("OK", () => Click(filter, "btnAdd"));
        }

        private void AddCallbackKey(Form form, string address, string key)
        {
            When<CallbackApiKeyDefinitionForm>(dialog =>
            {
                dialog.ServerAddress = address;
                dialog.ApiKey = key;
                dialog.AcceptButton.PerformClick();
            });
            // OK answers the box shown when the address already has a key.
            Answer("OK", () => Click(form, "btnAddCallbackApiKey"));
        }

        /// <summary>
        /// Single throws unless exactly one control with that name exists anywhere below parent.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        /// <summary>
        /// PerformClick runs the handler synchronously, so a modal dialog it opens blocks here.
        /// </summary>
        private static void Click(Control parent, string name) => Find<Button>(parent, name).PerformClick();

        /// <summary>
        /// Clicks a button where a user sees it: the control shown at its centre, looked up from the form down, must be the button.
        /// </summary>
        private static void ClickWhereShown(Form form, string name)
        {
            var button = Find<Button>(form, name);
            Point screen = button.PointToScreen(new Point(button.Width / 2, button.Height / 2));
            Control shown = form;
            // Walks down from the form, taking at each level the visible child under the point,
            // until none is left; a button on a hidden tab page is never reached.
            for (Control child; (child = shown.GetChildAtPoint(shown.PointToClient(screen), GetChildAtPointSkip.Invisible)) != null; )
                shown = child;
            Assert.Same(button, shown);
            button.PerformClick();
        }

        private static void Select(Form form, string tabPage) => Find<TabControl>(form, "tabControl1").SelectedTab = Find<TabPage>(form, tabPage);

        private static string WaitForAnswer(string url)
        {
            // Polls every 500 ms for up to 90 seconds, about 180 attempts.
            for (var until = DateTime.Now.AddSeconds(90); DateTime.Now < until; Thread.Sleep(500))
            {
                var answer = Get(url);
                if (answer != null)
                    return answer;
            }
            return "no answer from " + url;
        }

        private static string Get(string url)
        {
            try
            {
                using (var client = new WebClient())
                    return client.DownloadString(url);
            }
            catch (WebException)
            {
                // Any WebException, such as a refused connection or an error status, counts as no
                // answer.
                return null;
            }
        }
    }
}
