using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Balení zásilky hlavičkové (22032): packing as in F22028, over several issue documents at
    /// once. The first picked document is the template the others must match (recipient, carrier
    /// and cash on delivery, see the "podklad" select).
    /// </summary>
    [Serializable]
    public class F22032 : F22028
    {
        public F22032(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
        {
            bool vybirat = base.VybiratPodklad(ref reference, ref multiPanel, ref sqlCode);
            if (vybirat) multiPanel = true;
            return vybirat;
        }
    }
}
