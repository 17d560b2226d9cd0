using System;
using Microsoft.WindowsCE.Forms;

namespace BarCodeScanner
{
    /// <summary>
    /// Softwarová klávesnice (SIP). Panel exists only on Windows CE; elsewhere handlers are not
    /// attached and never called.
    /// </summary>
    public class SIPManager
    {
        private InputPanel _InputPanel;

        internal SIPManager()
        {
            if (MobileDevice.IsWinCE) _InputPanel = new InputPanel();
        }

        /// <summary>
        /// Přidá handler na zobrazení/skrytí SIP
        /// </summary>
        public void AddEnabledChangedEvent(EventHandler handler)
        {
            if (_InputPanel != null) _InputPanel.EnabledChanged += handler;
        }
    }
}
