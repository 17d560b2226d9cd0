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
			Controls.Add(box);
			// A page adds its boxes with the layout suspended and resumes it without a layout, so
			// each box is placed under the others here.
			OnLayout(new LayoutEventArgs(box, "Bounds"));
		}

		/// <summary>
		/// The boxes stand one under another in the order of the panel's controls, the order in which
		/// RichBox.SelectNextRichBoxControl moves the focus.
		/// </summary>
		protected override void OnLayout(LayoutEventArgs levent)
		{
			int y = AutoScrollPosition.Y;
			foreach (Control box in Controls)
			{
				box.SetBounds(0, y, ClientSize.Width, box.Height);
				y += box.Height;
			}
			base.OnLayout(levent);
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
