using System.ComponentModel;
using System.Windows.Forms;

namespace WMS
{
	/// <summary>
	/// Column of function buttons beside a screen, one under another.
	/// </summary>
	[DesignerCategory("Code")]
	public class WMSControlPanelContainer : Panel
	{
		public WMSControlPanelContainer()
		{
			AutoScroll = true;
			Width = 110;
		}

		public void AddButtons(Control[] tlacitka)
		{
			// Docked to the top in reverse, so the first button ends up on top.
			for (int i = tlacitka.Length - 1; i >= 0; i--)
			{
				tlacitka[i].Dock = DockStyle.Top;
				Controls.Add(tlacitka[i]);
			}
		}
	}
}
