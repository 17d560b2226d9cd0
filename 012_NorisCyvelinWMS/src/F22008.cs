using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Kontrola pozice (22008): goods collected at a position are checked against its stock; the base
    /// of F22015 and F22017. The position is asked first and kept for the whole document (its WMS
    /// document needs it).
    /// </summary>
    [Serializable]
    public class F22008 : FSber
    {
        public F22008(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override string GetTypPolozky() => "K";

        protected override bool VybiratZdrojovouPozici(ref string reference) => true;

        protected override bool ShowTabPozice() => Umisteni1 > 0;

        /// <summary>The position box is shown; the document's position stands in it, fixed.</summary>
        protected override void TabSber_SetRichBoxEvent(FormTabPage sender, RichBox rb)
        {
            BaseDefaults(sender.ZIA, rb);
            if (rb.Key == SwiftDimension.richBoxUmisteni1)
            {
                rb.HasText = true;
                if (Umisteni1 > 0)
                {
                    rb.ReadOnly = true;
                    rb.Text = SqlSelect.GetReference(Umisteni1);
                    rb.Subject = Umisteni1;
                }
            }
        }
    }
}
