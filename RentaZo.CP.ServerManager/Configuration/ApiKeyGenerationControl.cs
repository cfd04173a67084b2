/*
 * A Windows Forms control built in code from a check box, a read-only key text box and a Generate
 * button. The host form sets and reads IsApiKeyEnabled and ApiKey independently. Unchecking the
 * box only disables the text box and the button, so a key that was shown or generated is kept and
 * still returned by ApiKey.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace RentaZo.CP.ServerManager.Configuration
{
    /// <summary>
    /// Turns the API key of a service on or off and shows the key, which the Generate button
    /// replaces by a new random one.
    /// </summary>
    public class ApiKeyGenerationControl : UserControl
    {
        private CheckBox chkApiKeyEnabled;
        private TextBox txtApiKey;
        private Button btnGenerate;

        public ApiKeyGenerationControl()
        {
            Size = new Size(525, 51);
            chkApiKeyEnabled = new CheckBox { Name = "chkApiKeyEnabled", Text = "Require API key", Location = new Point(0, 0), AutoSize = true };
            // ReadOnly stops typing, so the text changes only through Generate or the ApiKey
            // setter.
            txtApiKey = new TextBox { Name = "txtApiKey", Location = new Point(0, 25), Size = new Size(430, 20), ReadOnly = true, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            btnGenerate = new Button { Name = "btnGenerate", Text = "Generate", Location = new Point(440, 23), Size = new Size(80, 23), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            chkApiKeyEnabled.CheckedChanged += (s, e) => UpdateUi();
            btnGenerate.Click += BtnGenerate_Click;
            Controls.AddRange(new Control[] { chkApiKeyEnabled, txtApiKey, btnGenerate });
            // The call sets the enabled state for the initial unchecked box, before any
            // CheckedChanged event has fired.
            UpdateUi();
        }

        /// <summary>
        /// The value lives in the child check box, so it is hidden from the property grid and not
        /// serialized into designer code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsApiKeyEnabled
        {
            get { return chkApiKeyEnabled.Checked; }
            set { chkApiKeyEnabled.Checked = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ApiKey
        {
            get { return txtApiKey.Text; }
            // Null becomes an empty string, so the getter never returns null.
            set { txtApiKey.Text = value ?? string.Empty; }
        }

        private void BtnGenerate_Click(object sender, EventArgs e)
        {
            // 32 random bytes make a 44-character base64 key: 32 bytes fill 11 groups of 3, the
            // last one partial, at 4 characters each, ending in one "=".
            var key = new byte[32];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(key);
            }
            ApiKey = Convert.ToBase64String(key);
        }

        private void UpdateUi()
        {
            txtApiKey.Enabled = btnGenerate.Enabled = chkApiKeyEnabled.Checked;
        }
    }
}
