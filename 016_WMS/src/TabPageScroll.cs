using System.Windows.Forms;

namespace WMS
{
    /// <summary>
    /// Tab page whose child controls are hosted in an inner auto-scrolling panel, so content larger
    /// than the page can be scrolled to.
    /// </summary>
    public class TabPageScroll : TabPage
    {
        private Panel _ControlPanel;

        public TabPageScroll()
        {
            // Set up a panel filling the entire tab page
            // that has scroll bars when needed

            _ControlPanel = new Panel();
            _ControlPanel.Dock = DockStyle.Fill;
            _ControlPanel.AutoScroll = true;

            // Add this panel to me
            base.Controls.Add(_ControlPanel);
        }

        /// <summary>
        /// Hides TabPage.Controls, so callers typed as TabPageScroll add into the panel; through a
        /// TabPage reference they still reach the page itself.
        /// </summary>
        public new System.Windows.Forms.Control.ControlCollection Controls
        {
            get
            {
                // Controls actually live in the panel
                return _ControlPanel.Controls;
            }
        }

        /// <summary>
        /// Reports the panel's client area size, not the tab page's, and has no setter.
        /// </summary>
        public new System.Drawing.Size Size
        {
            get { return _ControlPanel.Size; }
        }
    }
}
