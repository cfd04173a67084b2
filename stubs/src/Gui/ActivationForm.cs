/*
 * Stand-in for RentaZo.Utils.Gui.Activator.ActivationForm, the licence activation panel shown on
 * the configuration dialog's Licenses tab. Activation is not available here: the panel shows its
 * four links disabled (the fields the dialog's HandleScaling reads) and a label saying so.
 */
using System.Drawing;
using System.Windows.Forms;
using RentaZo.Utils.Gui.CommonControls;

namespace RentaZo.Utils.Gui.Activator
{
	public class ActivationForm : UserControl
	{
		private LinkLabelEx linkGetData;
		private LinkLabelEx linkEnterData;
		private LinkLabelEx linkActivateOnline;
		private LinkLabelEx lnkProxySettings;
		private Label lblNotAvailable;

		public ActivationForm()
		{
			lblNotAvailable = new Label { Text = "Licence activation is not available here.", Location = new Point(8, 8), Size = new Size(400, 20) };
			linkGetData = NewLink("Get activation data", 40, 280);
			linkActivateOnline = NewLink("Activate online", 65, 250);
			linkEnterData = NewLink("Enter activation key", 90, 280);
			lnkProxySettings = NewLink("Proxy settings", 90, 120);
			lnkProxySettings.Left = 300;
			Controls.Add(lblNotAvailable);
			Size = new Size(561, 374);
		}

		private LinkLabelEx NewLink(string text, int top, int width)
		{
			var link = new LinkLabelEx { Text = text, Location = new Point(8, top), Size = new Size(width, 20), Enabled = false };
			Controls.Add(link);
			return link;
		}
	}
}
