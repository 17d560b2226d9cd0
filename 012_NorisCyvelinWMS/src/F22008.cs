using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Kontrola pozice (22008): goods collected at a position are checked against its stock; the base
    /// of F22015 and F22017.
    /// </summary>
    [Serializable]
    public class F22008 : FSber
    {
        public F22008(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override string GetTypPolozky() => "I";

        protected override bool ShowTabPozice() => Umisteni1 > 0;
    }
}
