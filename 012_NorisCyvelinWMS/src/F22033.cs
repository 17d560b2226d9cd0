/*
 * Warehouse-document info screen with the same class and "wms_doklad" parameter as F22022, but it
 * keeps the base input-box, button and context behaviour.
 */
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Info about a warehouse document.
    /// </summary>
    [Serializable]
    public class F22033 : FInfo
    {
        public F22033(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override int GetClassNumber()
        {
            return 22264;
        }

        protected override string GetParameterName()
        {
            return "wms_doklad";
        }
    }
}
