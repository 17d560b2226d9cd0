using System;
using Swift;
using Noris.Srv;
using Noris.Repo;
using Noris.LCS.Warehouse;
using System.Drawing;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Base of all terminal forms; gives the message handling and the gray status line in the
    /// footer.
    /// </summary>
    [Serializable]
    public abstract class WmsForm : SwiftForm
    {
        protected Label LblStatusLine = new Label();

        public WmsForm(int sklad, int uzivatel) : base(sklad, uzivatel)
        {
        }

        /// <summary>
        /// Zavolana novou zpravu od centralniho rozhrani
        /// Pokud obrazovka podporuje okamzite zobrazeni zpravy , tak ji nacte.
        /// </summary>
        /// <param name="cisloZpravy"></param>
        public override SwiftForm NewMessage(int cisloZpravy, int sklad, int uzivatel)
        {
            // Always opens the message list (number 0) for this form's stock and user; the given
            // parameters are not used.
            return new ZpravaWmsForm(0, Sklad, Uzivatel); 
            
        }

        /// <summary>
        /// Přidá do patičky formuláře stavový řádek.
        /// </summary>
        protected void AddStatusLine()
        {
            if (Tail != null && LblStatusLine != null)
            {
                LblStatusLine.Text = GetStatusLineText();
                // Empty or null text hides the line instead of leaving a blank row.
                LblStatusLine.Invisible = String.IsNullOrEmpty(LblStatusLine.Text);
                LblStatusLine.TextColor = Color.Gray;
                Tail.AddChildControl(LblStatusLine);
            }
        }

        protected virtual string GetStatusLineText()
        {
            return null;
        }
    }
}
