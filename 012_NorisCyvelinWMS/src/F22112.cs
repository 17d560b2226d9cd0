using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Doplnění HU na SP (22112): nothing in the sources tells more of this screen than its name, so it is the
    /// plain collecting screen; its server function's configuration decides the rest.
    /// </summary>
    [Serializable]
    public class F22112 : F22002
    {
        public F22112(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }
    }
}
