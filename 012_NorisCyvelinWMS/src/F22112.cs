using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Doplnění HU na SP (22112, WMSFunkce CytenixBaleniVyssiUrovne): the plain function screen showing its
    /// configuration, as FModul and the factory open it; no code reads or realises documents of this function.
    /// </summary>
    [Serializable]
    public class F22112 : FFunction
    {
        public F22112(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }
    }
}
