/*
 * Lets an administrator choose between accepting every connection and accepting only listed
 * addresses, and edits that address list. The host reads and writes the choice through
 * AreAllConnectionsEnabled or IsFilteringEnabled, and the list through EnabledAddresses. An
 * address is typed into four boxes that filter each key press. The boxes are validated and joined
 * with dots, the result is checked against the list for an exact duplicate, and then it is
 * appended. UpdateUI ties the list, boxes and buttons to the limit option and runs after every
 * change of that option.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Bridarix.Utils;
using Bridarix.Utils.Net;

namespace RentaZo.CP.ServerManager.Configuration
{
    public partial class IpAddressFilteringControl : UserControl
    {
        /// <summary>
        /// The designer checks the allow-all option, so calling UpdateUI after InitializeComponent
        /// starts the control with the list editor disabled.
        /// </summary>
        public IpAddressFilteringControl()
        {
            InitializeComponent();
            UpdateUI();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AreAllConnectionsEnabled
        {
            get { return this.rbEnableAllConnections.Checked; }
            set
            {
                // Both radio buttons are assigned so the pair stays exclusive, and UpdateUI then
                // refreshes the editor's enabled state.
                rbEnableAllConnections.Checked = value;
                rbLimitConnections.Checked = !value;
                UpdateUI();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<string> EnabledAddresses
        {
            get
            {
                // The getter is lazy: items are read from the list box only while the caller
                // enumerates, and each is cast to string, which holds because only strings are
                // added here.
                foreach (string address in lbIpAddress.Items)
                {
                    yield return address;
                }
            }
            set
            {
                // Setting replaces the whole list, and a null value leaves it empty.
                lbIpAddress.Items.Clear();
                if (value != null)
                {
                    foreach (string address in value)
                    {
                        lbIpAddress.Items.Add(address);
                    }
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsFilteringEnabled
        {
            // Because both setters assign both radios, this value is always the negation of
            // AreAllConnectionsEnabled.
            get { return rbLimitConnections.Checked; }
            set
            {
                rbLimitConnections.Checked = value;
                rbEnableAllConnections.Checked = !value;
                UpdateUI();
            }
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            if (!ValidateIP())
            {
                // The resource manager supplies the text when an instance exists; otherwise the
                // English fallback is shown.
                string message = Bridarix.Utils.Application.ResourceMgr.Instance == null ? "Invalid IP address format." : Bridarix.Utils.Application.ResourceMgr.Instance.GetStringFromDefaultSource("WsIfConfig.InvalidIPAddressFormat");
                MessageBox.Show(this.ParentForm, message, "rentaZo content connector server");
                return;
            }

            string ipAddress = GetIpAddressFromControl();

            foreach (string existingAddress in lbIpAddress.Items)
            {
                if (existingAddress == ipAddress)
                {
                    string message = Bridarix.Utils.Application.ResourceMgr.Instance == null ? "This IP address is already in the list." : Bridarix.Utils.Application.ResourceMgr.Instance.GetStringFromDefaultSource("WsIfConfig.IpIsPartOfList");
                    MessageBox.Show(this.ParentForm, message, "rentaZo content connector server");
                    return;
                }
            }

            lbIpAddress.Items.Add(ipAddress);
        }

        private void BtnRemove_Click(object sender, EventArgs e)
        {
            // An empty list has nothing to remove.
            if (lbIpAddress.Items.Count == 0)
                return;

            foreach (int itemIndex in lbIpAddress.SelectedIndices.Cast<int>().ToList())
            {
                lbIpAddress.Items.RemoveAt(itemIndex);
            }
        }

        private void RbEnableAllConnections_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void RbLimitConnections_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        private void TxtIp_KeyPress(object sender, KeyPressEventArgs e)
        {
            // allow only digits, '*' and control characters (like backspace); make all other chars with no effect
            if (char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar) || e.KeyChar == '*')
                return;

            // Marking the event handled drops every other character, including '.', so it never
            // reaches the box.
            e.Handled = true;

            // move to the next box if the user presses a period
            if (e.KeyChar == '.')
            {
                // A period typed in the fourth box finds no next box, so it is only swallowed.
                TextBox nextBox = null;
                if (sender == this.txtIpPart1)
                {
                    nextBox = txtIpPart2;
                }
                else if (sender == this.txtIpPart2)
                {
                    nextBox = txtIpPart3;
                }
                else if (sender == this.txtIpPart3)
                {
                    nextBox = txtIpPart4;
                }

                if (nextBox != null)
                {
                    nextBox.Focus();
                }
            }
        }

        private string GetIpAddressFromControl()
        {
            // Example: boxes "192", "168", "1" and "*" give "192.168.1.*"; each part is used as
            // typed, without trimming or padding.
            return string.Format("{0}.{1}.{2}.{3}", txtIpPart1.Text, txtIpPart2.Text, txtIpPart3.Text, txtIpPart4.Text);
        }

        private void UpdateUI()
        {
            // Chained assignment: both buttons, the list and all four boxes are enabled only while
            // the limit option is checked.
            btnAdd.Enabled = lbIpAddress.Enabled = btnRemove.Enabled = rbLimitConnections.Checked;
            txtIpPart1.Enabled = txtIpPart2.Enabled = txtIpPart3.Enabled = txtIpPart4.Enabled = rbLimitConnections.Checked;
        }

        private bool ValidateIP()
        {
            string[] parts = new string[] { this.txtIpPart1.Text, this.txtIpPart2.Text, this.txtIpPart3.Text, this.txtIpPart4.Text };
            // The parts are passed in box order, first to fourth.
            return IPHelper.ValidateIPParts(parts, true);
        }
    }
}
