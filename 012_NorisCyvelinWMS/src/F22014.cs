/*
 * Source-document info screen whose class is derived from the loaded source document, with the
 * input box hidden and buttons shown, keyed by the "podklad" parameter.
 */
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Info about a source document, without input box.
    /// </summary>
    [Serializable]
    public class F22014 : FInfo
    {
        public F22014(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override int GetClassNumber()
        {
            // The class follows the current Subjekt, so it depends on the subject already
            // resolved.
            return GetClassFromPodklad(Subjekt);
        }

        protected override bool ShowInputBox()
        {
            return false;
        }

        protected override bool ShowButtons()
        {
            return true;
        }

        protected override string GetParameterName()
        {
            return "podklad";
        }
    }
}
