using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Podklad pro přesun (22007): the collected goods make a source document for a later move;
    /// which details are mandatory is decided on the server for this function.
    /// </summary>
    [Serializable]
    public class F22007 : F22002
    {
        public F22007(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }
    }
}
