/*
 * The server manager's main window: shows the detected rentaZo content connector server (status,
 * version and service addresses) and joins the screens that manage it: Start and Stop of its
 * service, the configuration dialog, whose settings are written to the server's settings file,
 * and the maintenance wizard.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RentaZo.CP.ServerManager.Configuration;
using RentaZo.CP.ServerManager.Maintenance;
using RentaZo.Utils.Gui.Activator;

namespace RentaZo.CP.ServerManager
{
	public class MainForm : Form
	{
		private Label lblServer;
		private Button btnStart;
		private Button btnStop;
		private Button btnConfigure;
		private Button btnMaintenance;
		private CCServerProperties server;

		public MainForm()
		{
			lblServer = new Label { Name = "lblServer", Location = new Point(12, 12), Size = new Size(460, 80) };
			btnStart = NewButton("btnStart", "Start", 12, BtnStart_Click);
			btnStop = NewButton("btnStop", "Stop", 98, BtnStop_Click);
			btnConfigure = NewButton("btnConfigure", "Configure", 184, BtnConfigure_Click);
			btnMaintenance = NewButton("btnMaintenance", "Maintenance", 270, BtnMaintenance_Click);
			Controls.Add(lblServer);
			ClientSize = new Size(484, 135);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "rentaZo content connector server manager";
			// The status is read before the form is first shown, so the buttons start enabled only
			// as far as the detected server allows.
			RefreshStatus();
		}

		/// <summary>
		/// The buttons sit in one row at y 100, 86 pixels apart (12, 98, 184, 270). Each is 80
		/// wide, which leaves 6-pixel gaps.
		/// </summary>
		private Button NewButton(string name, string text, int left, EventHandler click)
		{
			var button = new Button { Name = name, Text = text, Location = new Point(left, 100), Size = new Size(80, 23) };
			button.Click += click;
			Controls.Add(button);
			return button;
		}

		/// <summary>
		/// Each call detects the installed server again and replaces server, so every later action
		/// works on fresh state. btnMaintenance is never disabled here, even when no server exists.
		/// </summary>
		private void RefreshStatus()
		{
			server = CCServerManager.GetInstalledDefaultCCServer();
			if (server == null)
			{
				lblServer.Text = "The rentaZo content connector server is not installed.";
			}
			else
			{
				var gui = new CCServerPropertiesGui(server);
				// A corrupt install shows its status, details and binary folder. Otherwise the
				// label shows status, version and both service addresses on four lines.
				lblServer.Text = server.Corrupt
					? string.Format("Server: {0} ({1})\r\nFolder: {2}", gui.Status, server.CorruptDetails, server.BinaryDir)
					: string.Format("Server: {0}\r\nVersion: {1}\r\nContent service: {2}\r\nManagement service: {3}",
						gui.Status, gui.Version, server.ContentServiceAddress, server.ManagementServiceAddress);
			}
			// Start is enabled only for a sound, stopped server and Stop only for a sound, running
			// one. With no server or a corrupt one, Start, Stop and Configure are all off.
			btnStart.Enabled = server != null && !server.Corrupt && !server.ServiceRunning;
			btnStop.Enabled = server != null && !server.Corrupt && server.ServiceRunning;
			btnConfigure.Enabled = server != null && !server.Corrupt;
		}

		private void BtnStart_Click(object sender, EventArgs e)
		{
			// server is the instance read by the last RefreshStatus.
			RunAndRefresh(() => CCServerManager.StartInstance(server));
		}

		private void BtnStop_Click(object sender, EventArgs e)
		{
			RunAndRefresh(() => CCServerManager.StopInstance(server));
		}

		private void BtnConfigure_Click(object sender, EventArgs e)
		{
			// The dialog is prefilled from server. On Cancel nothing is written, but RunAndRefresh
			// still refreshes the status.
			RunAndRefresh(() =>
			{
				using (var form = new ConfigureAddressesForm())
				{
					form.ContentServiceAddress = server.ContentServiceAddress;
					form.ManagementServiceAddress = server.ManagementServiceAddress;
					form.IsContentServiceAddressFilteringEnabled = server.IsContentServiceAddressFilteringEnabled;
					form.IsManagementServiceAddressFilteringEnabled = server.IsManagementServiceAddressFilteringEnabled;
					form.EnabledAddressesForContentService = server.EnabledAddressesForContentService;
					form.EnabledAddressesForManagementService = server.EnabledAddressesForManagementService;
					form.UseHttps = server.UseHttps;
					form.CertificateThumbprint = server.CertificateThumbprint;
					form.ManagementApiKeyConfig = server.ManagementApiKeyConfig;
					// The dictionary is copied, so the dialog edits its own instance rather than
					// server's CallbackApiKeys.
					form.CallbackApiKeys = new Dictionary<string, string>(server.CallbackApiKeys);
					form.tpLicenses.Controls.Add(new ActivationForm { Dock = DockStyle.Fill });
					if (form.ShowDialog(this) != DialogResult.OK)
					{
						return;
					}

					// The settings file is written before the URL reservations change. If writing
					// fails, the reservations are left as they were.
					InstallHelper.WriteConfigurationFile(Path.Combine(server.AppDataDir, "MemoQCPServerConfig.xml"),
						form.ContentServiceAddress, form.ManagementServiceAddress,
						form.IsContentServiceAddressFilteringEnabled, form.IsManagementServiceAddressFilteringEnabled,
						form.EnabledAddressesForContentService, form.EnabledAddressesForManagementService,
						form.UseHttps, form.CertificateThumbprint, form.ManagementApiKeyConfig, form.CallbackApiKeys);

					if (ServiceHelper.OSSupportsNetshUrlacl)
					{
						// This InstanceProperties is built from server's values only to get the
						// service account, which is passed to each new reservation.
						var account = new InstanceProperties(null, true, server.BinaryDir, server.AppDataDir, null, server.Version, server.ServiceName,
							server.ServiceRunning, null, null, null, string.Empty, null, null, null).GetServiceUserName();
						// Over plain HTTP, no certificate thumbprint is passed.
						var thumbprint = form.UseHttps ? form.CertificateThumbprint : null;
						// The old reservations are removed before the new ones are added, so an
						// unchanged address is removed and then added back. server still holds the
						// old addresses; form holds the new ones.
						InstallHelper.NetshRemoveUrlacl(server.ContentServiceAddress, UrlEnding(server.ContentServiceAddress));
						InstallHelper.NetshRemoveUrlacl(server.ManagementServiceAddress, UrlEnding(server.ManagementServiceAddress));
						InstallHelper.NetshAddUrlacl(form.ContentServiceAddress, account, thumbprint, UrlEnding(form.ContentServiceAddress));
						InstallHelper.NetshAddUrlacl(form.ManagementServiceAddress, account, thumbprint, UrlEnding(form.ManagementServiceAddress));
					}
				}
			});
		}

		/// <summary>
		/// This handler bypasses RunAndRefresh, so its exceptions are not caught here and the
		/// status is not refreshed after the wizard closes.
		/// </summary>
		private void BtnMaintenance_Click(object sender, EventArgs e)
		{
			using (var form = new MaintenanceForm())
			{
				form.ShowDialog(this);
			}
		}

		/// <summary>
		/// Any exception from the action is shown in an error box titled with the window's text.
		/// The cursor is restored and the status refreshed in every case, so the buttons follow the
		/// service's real state even after a failed Start or Stop.
		/// </summary>
		private void RunAndRefresh(Action action)
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				action();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor = Cursors.Default;
				RefreshStatus();
			}
		}

		/// <summary>
		/// The path of a service address, e.g. "RentaZoCPServices/", as its URL reservation names it.
		/// </summary>
		private static string UrlEnding(string address)
		{
			return Uri.TryCreate(address, UriKind.Absolute, out var uri) ? uri.AbsolutePath.TrimStart('/') : string.Empty;
		}
	}
}
