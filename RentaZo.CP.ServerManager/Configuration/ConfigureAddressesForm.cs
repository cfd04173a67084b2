/*
 * Collects connector settings in a dialog and exposes them as properties that the caller sets
 * before showing it and reads after it closes with OK. Most properties pass straight through to
 * controls. Callback API keys live in the callbackApiKeys dictionary, keyed by server address, and
 * are mirrored row by row in apikeyListview: column 0 holds the address and column 1 the key. The
 * add, edit and delete handlers keep the two in step. Closing with OK is refused while HTTPS is
 * chosen without a thumbprint, and on load the layout is rescaled for fonts taller than the design
 * font.
 */
using RentaZo.Utils.Gui.Activator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;


namespace RentaZo.CP.ServerManager.Configuration
{
    /// <summary>
    /// Presents the IP address configuration for the service.
    /// </summary>
    public partial class ConfigureAddressesForm : Form
    {
        /// <summary>
        /// Source of truth for callback keys; list rows are looked up in it by their address text,
        /// so each address appears at most once.
        /// </summary>
        private Dictionary<string, string> callbackApiKeys = new Dictionary<string, string>();

        /// <summary>
        /// Used to read private instance fields of ActivationForm when rescaling the Licenses tab.
        /// </summary>
        private BindingFlags nonPublicMemberBindings = BindingFlags.Instance | BindingFlags.NonPublic;


        #region Form constructor and initializer.
        public ConfigureAddressesForm()
        {
            InitializeComponent();
            // Run explicitly because rbHttp starts checked in the designer, so no HTTPS
            // CheckedChanged event fires to disable the certificate controls.
            UpdateUi();

            rbHttp.Checked = true;
        }
        #endregion


        /// <summary>
        /// A null value becomes an empty dictionary; each entry is appended to the list as an
        /// address/key row.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Dictionary<string, string> CallbackApiKeys
        {
            get
            {
                return callbackApiKeys;
            }
            set
            {
                callbackApiKeys = value ?? new Dictionary<string, string>();
                apikeyListview.Items.AddRange((from c in callbackApiKeys
                                               select new ListViewItem(new[] { c.Key, c.Value })).ToArray());
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string CertificateThumbprint
        {
            get
            {
                return txtCertificateThumbprint.Text;
            }
            set
            {
                txtCertificateThumbprint.Text = value ?? string.Empty;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ContentServiceAddress
        {
            get
            {
                return txtContentServiceAddress.Text;
            }
            set
            {
                txtContentServiceAddress.Text = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Passes the address list straight through to the content service filtering control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<string> EnabledAddressesForContentService
        {
            get
            {
                return iafcContentServiceAddresses.EnabledAddresses;
            }
            set
            {
                iafcContentServiceAddresses.EnabledAddresses = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<string> EnabledAddressesForManagementService
        {
            get
            {
                return iafcManagementServiceAddresses.EnabledAddresses;
            }
            set
            {
                iafcManagementServiceAddresses.EnabledAddresses = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsContentServiceAddressFilteringEnabled
        {
            get
            {
                return iafcContentServiceAddresses.IsFilteringEnabled;
            }
            set
            {
                iafcContentServiceAddresses.IsFilteringEnabled = value;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsManagementServiceAddressFilteringEnabled
        {
            get
            {
                return iafcManagementServiceAddresses.IsFilteringEnabled;
            }
            set
            {
                iafcManagementServiceAddresses.IsFilteringEnabled = value;
            }
        }

        /// <summary>
        /// The getter always builds a one-element key list, even when the control's key is empty.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public WSAPIKeyConfig ManagementApiKeyConfig
        {
            get
            {
                return new WSAPIKeyConfig
                {
                    ApiKeyEnabled = managementApiKeyGenerationControl.IsApiKeyEnabled,
                    ApiKeys = new List<string>
                    {
                        managementApiKeyGenerationControl.ApiKey
                    }
                };
            }
            set
            {
                // A null config leaves the control as it is.
                if (value == null)
                {
                    return;
                }

                managementApiKeyGenerationControl.IsApiKeyEnabled = value.ApiKeyEnabled;
                // Only the first key is shown; an empty key list gives null.
                managementApiKeyGenerationControl.ApiKey = value.ApiKeys.FirstOrDefault();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ManagementServiceAddress
        {
            get
            {
                return txtManagementServiceAddress.Text;
            }
            set
            {
                txtManagementServiceAddress.Text = value ?? string.Empty;
            }
        }

        /// <summary>
        /// Setting this raises CheckedChanged on rbHttps, which runs UpdateUi and so enables or
        /// disables the certificate controls to match.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool UseHttps
        {
            get
            {
                return rbHttps.Checked;
            }
            set
            {
                rbHttps.Checked = value;
            }
        }

        #region Form control event handlers.

        protected override void OnClosing(CancelEventArgs e)
        {
            // Only an OK close is checked; for example, HTTPS with a 9-character thumbprint shows
            // the warning and keeps the dialog open, while Cancel always closes.
            if ((DialogResult == DialogResult.OK) && rbHttps.Checked && (txtCertificateThumbprint.Text.Length < 10))
            {
                MessageBox.Show(ParentForm, "In case the HTTPS protocol is used, then the certificate must be specified.", "Missing certificate", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Adds only when the address is new, so the dictionary and the list never hold two rows
        /// for one address.
        /// </summary>
        private void AddApiKey(string serverAddress, string apiKey)
        {
            if (callbackApiKeys.ContainsKey(serverAddress))
            {
                MessageBox.Show("API key with the same server base address already exists.");
            }
            else
            {
                callbackApiKeys.Add(serverAddress, apiKey);
                var item = new ListViewItem(new[] { serverAddress, apiKey });
                apikeyListview.Items.Add(item);
            }
        }

        /// <summary>
        /// Applies the result of the edit dialog to the dictionary and to the list, then refreshes
        /// the key cell of the selected row.
        /// </summary>
        private void EditApiKey(string originalAddress, string newAddress, string newApiKey)
        {
            if (!string.Equals(originalAddress, newAddress, StringComparison.InvariantCulture))
            {
                if (callbackApiKeys.TryGetValue(originalAddress, out newApiKey))
                {
                    callbackApiKeys.Remove(originalAddress);
                    callbackApiKeys.Add(newAddress, newApiKey);
                } 
                UpdateExistingAddressOnUi(originalAddress, newAddress);
            }
            else
            {
                // The address is unchanged, so only the stored key is replaced.
                callbackApiKeys[originalAddress] = newApiKey;
            }
            UpdateApiKeyOnUi();
        }

        /// <summary>
        /// Matches rows by exact text in column 0, the same text used as the dictionary key.
        /// </summary>
        private void UpdateExistingAddressOnUi(string originalAddress, string newAddress)
        {
            for (int i = 0; i < apikeyListview.Items.Count; i++)
            {
                if (apikeyListview.Items[i].SubItems[0].Text == originalAddress)
                {
                    apikeyListview.Items[i].SubItems[0].Text = newAddress;
                }
            }
        }

        /// <summary>
        /// Reads the key for the selected row's address from the dictionary and writes it into
        /// column 1, so the list shows what is stored.
        /// </summary>
        private void UpdateApiKeyOnUi()
        {
            // A selection change fires once with nothing selected while the old row is cleared.
            if (apikeyListview.SelectedItems.Count < 1)
            {
                return;
            }

            ListViewItem item = apikeyListview.SelectedItems[0];
            string address = item.SubItems[0].Text;
            string apiKey;
            if (callbackApiKeys.TryGetValue(address, out apiKey))
            {
                item.SubItems[1].Text = apiKey;
            }
            else
            {
                item.SubItems[1].Text = "There is no server selected.";
            }
        }

        private void UpdateUi()
        {
            // The thumbprint box, Browse button and label are enabled only while HTTPS is chosen.
            txtCertificateThumbprint.Enabled = btnBrowseCertificate.Enabled = rbHttps.Checked;
            lblCertificateThumbprint.Enabled = rbHttps.Checked;
        }

        private void BtnAddCallbackApiKey_Click(object sender, EventArgs e)
        {
            // The definition dialog is disposed when the using block ends; its values are read
            // before that.
            using (var f = new CallbackApiKeyDefinitionForm())
            {
                var result = f.ShowDialog();
                if (result == DialogResult.OK)
                {
                    AddApiKey(f.ServerAddress, f.ApiKey);
                }
            }
        }

        private void BtnBrowseCertificate_Click(object sender, EventArgs e)
        {
            // Opens a picker on the LocalMachine personal store; a null result clears the box.
            string thumbprint = CertificateBrowser.BrowseStore(StoreLocation.LocalMachine, StoreName.My, this);
            txtCertificateThumbprint.Text = thumbprint ?? string.Empty;
        }

        private void BtnDeleteApiKey_Click(object sender, EventArgs e)
        {
            // The list allows one selection only, so index 0 is the only selected row.
            if (apikeyListview.SelectedItems.Count < 1)
            {
                return;
            }

            ListViewItem item = apikeyListview.SelectedItems[0];
            string address = item.SubItems[0].Text;
            DialogResult result = MessageBox.Show(this, string.Format("Are you sure you want to delete API key for \"{0}\"?", address), "Remove entry", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                // The row is removed even when its address has no dictionary entry.
                if (callbackApiKeys.ContainsKey(address))
                {
                    callbackApiKeys.Remove(address);
                }
                apikeyListview.Items.Remove(item);
            }
        }

        private void BtnEditCallbackApiKey_Click(object sender, EventArgs e)
        {
            if (apikeyListview.SelectedItems.Count < 1)
            {
                return;
            }

            ListViewItem item = apikeyListview.SelectedItems[0];
            string address = item.SubItems[0].Text;
            string oldApiKey;
            // Edits only rows whose address is in the dictionary, and starts the dialog from the
            // stored key rather than the cell text.
            if (!callbackApiKeys.TryGetValue(address, out oldApiKey))
            {
                return;
            }

            using (var f = new CallbackApiKeyDefinitionForm())
            {
                // The address field is shown but disabled, so normally only the key can change.
                f.ServerAddressEnabled = false;
                f.ServerAddress = address;
                f.ApiKey = oldApiKey;
                DialogResult result = f.ShowDialog();
                if (result == DialogResult.OK)
                {
                    EditApiKey(address, f.ServerAddress, f.ApiKey);
                }
            }
        }

        /// <summary>
        /// Fires on every selection change and shows the stored key of the newly selected row.
        /// </summary>
        private void LstCallbackAddresses_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateApiKeyOnUi();
        }

        /// <summary>
        /// Wired to rbHttps, whose CheckedChanged fires both when it is checked and when it is
        /// unchecked.
        /// </summary>
        private void RbHttps_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUi();
        }

        private void BtnHelp_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(null, "https://help.example/current/en/server-deployment-tool/deptool-activate-content-connector.html");
        }
        private void ConfigureAddressesForm_Load(object sender, EventArgs e)
        {
            HandleScaling();
        }

        private void HandleScaling()
        {
            // Compares the current font height to the 13-pixel height in AutoScaleDimensions; for
            // example, FontHeight 16 gives about 1.23, and a scale of 1 or less leaves the
            // designer layout alone.
            double widthScale = FontHeight / 13.0;

            if (widthScale <= 1)
                return;

            // For FontHeight 16, buttons get 3 extra pixels of gap and the long links get about 27
            // extra pixels of width.
            int moveBtn = FontHeight - 13;
            double oneLongTextWidthDiff = widthScale * 22;
            // Width adds 30 scaled pixels around the tab control; height scales the designer's 451
            // client height and adds room for three button heights, so 451 × 1.23 gives about 555
            // plus 69 for 23-pixel buttons.
            Size = new Size(tabControl1.Width + (int)(widthScale * 30),
                (int)(451 * widthScale + 3 * btnHelp.Height));

            // Expects the first control on the Licenses tab to be an ActivationForm; if it isn't,
            // or a field name below doesn't match, the reflection chain yields null and the resize
            // throws.
            var activationForm = tpLicenses.Controls[0] as ActivationForm;

            var linkGetData = typeof(ActivationForm).GetField("linkGetData", nonPublicMemberBindings)
                .GetValue(activationForm) as RentaZo.Utils.Gui.CommonControls.LinkLabelEx;

            var linkEnterData = typeof(ActivationForm).GetField("linkEnterData", nonPublicMemberBindings)
                .GetValue(activationForm) as RentaZo.Utils.Gui.CommonControls.LinkLabelEx;

            var linkActivateOnline = typeof(ActivationForm).GetField("linkActivateOnline", nonPublicMemberBindings)
                .GetValue(activationForm) as RentaZo.Utils.Gui.CommonControls.LinkLabelEx;

            var lnkProxySettings = typeof(ActivationForm).GetField("lnkProxySettings", nonPublicMemberBindings)
                .GetValue(activationForm) as RentaZo.Utils.Gui.CommonControls.LinkLabelEx;

            // Two links are widened beyond plain scaling because their text grows more than the
            // scale alone allows.
            linkGetData.Size = new Size((int)(280 * widthScale + oneLongTextWidthDiff),
                linkGetData.Size.Height);

            linkEnterData.Size = new Size((int)(280 * widthScale), linkEnterData.Size.Height);

            linkActivateOnline.Size = new Size((int)(250 * widthScale + oneLongTextWidthDiff),
                linkActivateOnline.Size.Height);

            // Restacks the links below the resized first link with a 5-pixel gap, with the proxy
            // link on the same row.
            linkEnterData.Top = linkGetData.Top + linkGetData.Height + 5;

            lnkProxySettings.Top = linkEnterData.Top;

            // Places the link column slightly left of the tab control's horizontal centre.
            linkGetData.Left = tabControl1.Width / 2 - 40;

            linkEnterData.Left = linkGetData.Left;

            // Lays the buttons out right to left from Help, each separated by the extra gap.
            btnCancel.Left = btnHelp.Left - btnCancel.Width - moveBtn;

            btnSave.Left = btnCancel.Left - btnSave.Width - moveBtn;

            // Scales the designer width of 267 for the address column and gives the key column the
            // same width.
            apikeyListview.Columns[0].Width = (int)(widthScale * 267);

            apikeyListview.Columns[1].Width = apikeyListview.Columns[0].Width;
        }
        #endregion
    }
}
