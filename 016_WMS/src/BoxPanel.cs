using System.ComponentModel;
using System.Windows.Forms;

namespace WMS
{
	/// <summary>
	/// Scrolling panel holding the rich boxes of a FormTabPage in the order they are added.
	/// </summary>
	[DesignerCategory("Code")]
	public class BoxPanel : Panel
	{
		public BoxPanel()
		{
			Dock = DockStyle.Fill;
			AutoScroll = true;
		}

		public void AddWMSBox(RichBox box)
		{
			box.Dock = DockStyle.Top;
			Controls.Add(box);
			// Docked controls stack from the last added, so the new box goes to the bottom.
			box.BringToFront();
		}

		public void RemoveOneBox(RichBox box)
		{
			Controls.Remove(box);
		}

		public void RemoveAll()
		{
			Controls.Clear();
		}
	}
}
