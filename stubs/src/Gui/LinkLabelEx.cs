/*
 * Stand-in for RentaZo.Utils.Gui.CommonControls.LinkLabelEx, the maker's link label control: a
 * plain LinkLabel.
 */
using System.Windows.Forms;

namespace RentaZo.Utils.Gui.CommonControls
{
	public class LinkLabelEx : LinkLabel
	{
	}
}
