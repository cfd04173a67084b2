/*
 * A small modal dialog built in code that shows the certificate's file name, not its full path,
 * and a masked text box. The caller shows it, checks for DialogResult.OK and then reads Password.
 * OK and Cancel close it through their DialogResult, and Enter and Esc trigger them through
 * AcceptButton and CancelButton.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace RentaZo.CP.ServerManager.Configuration
{
    /// <summary>
    /// Asks for the password of the chosen certificate file.
    /// </summary>
    public class CertificatePasswordForm : Form
    {
        private TextBox txtPassword;

        public CertificatePasswordForm(string certificatePath)
        {
            var lblPassword = new Label { Text = "Password of " + Path.GetFileName(certificatePath), Location = new Point(8, 8), Size = new Size(390, 15) };
            // UseSystemPasswordChar hides the typed characters behind the system's password
            // character.
            txtPassword = new TextBox { Location = new Point(8, 28), Size = new Size(390, 20), UseSystemPasswordChar = true };
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(242, 60), Size = new Size(75, 23) };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(323, 60), Size = new Size(75, 23) };
            Controls.AddRange(new Control[] { lblPassword, txtPassword, btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            ClientSize = new Size(406, 92);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Certificate password";
        }

        /// <summary>
        /// The property is read-only: the box always starts empty, and the text comes back as
        /// typed, possibly empty.
        /// </summary>
        public string Password
        {
            get { return txtPassword.Text; }
        }
    }
}
