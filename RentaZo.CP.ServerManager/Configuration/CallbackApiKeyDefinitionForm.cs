/*
 * A fixed-size modal dialog built in code, with two text boxes and OK and Cancel buttons. The
 * caller sets ServerAddress and ApiKey before showing it and reads them back when it returns
 * DialogResult.OK. Each button carries its DialogResult, so either one closes the dialog with that
 * result. Enter and Esc map to them through AcceptButton and CancelButton. ServerAddressEnabled
 * lets the caller lock the address field while the key stays editable.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RentaZo.CP.ServerManager.Configuration
{
    /// <summary>
    /// Asks for the base address of a rentaZo TMS server and the API key of its callback endpoint.
    /// </summary>
    public class CallbackApiKeyDefinitionForm : Form
    {
        private TextBox txtServerAddress;
        private TextBox txtApiKey;
        private Button btnOk;
        private Button btnCancel;

        public CallbackApiKeyDefinitionForm()
        {
            var lblServerAddress = new Label { Text = "Server address", Location = new Point(8, 11), AutoSize = true };
            var lblApiKey = new Label { Text = "API key", Location = new Point(8, 41), AutoSize = true };
            txtServerAddress = new TextBox { Location = new Point(100, 8), Size = new Size(300, 20) };
            txtApiKey = new TextBox { Location = new Point(100, 38), Size = new Size(300, 20) };
            // A DialogResult on a button closes the modal dialog without a click handler. The
            // entries are returned exactly as typed, without trimming.
            btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(244, 72), Size = new Size(75, 23) };
            btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(325, 72), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { lblServerAddress, txtServerAddress, lblApiKey, txtApiKey, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(410, 104);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // CenterParent applies when the dialog is shown with an owner, as through
            // ShowDialog(owner).
            StartPosition = FormStartPosition.CenterParent;
            Text = "Callback API key";
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ServerAddress
        {
            get { return txtServerAddress.Text; }
            // Null becomes an empty string here and in the ApiKey setter, so neither getter
            // returns null.
            set { txtServerAddress.Text = value ?? string.Empty; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ApiKey
        {
            get { return txtApiKey.Text; }
            set { txtApiKey.Text = value ?? string.Empty; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ServerAddressEnabled
        {
            // A disabled text box still keeps its text, so ServerAddress can be read while the
            // field is locked.
            get { return txtServerAddress.Enabled; }
            set { txtServerAddress.Enabled = value; }
        }
    }
}
