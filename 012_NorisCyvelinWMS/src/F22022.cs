/*
 * Warehouse-document info screen for a fixed class with the "wms_doklad" parameter, the input box
 * hidden and buttons shown. For manual transfer it prepares context from the current document. It
 * resolves the document from the generic Subjekt or Reference context keys.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Info about a warehouse document, without input box.
    /// </summary>
    [Serializable]
    public class F22022 : FInfo
    {
        public F22022(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override int GetClassNumber()
        {
            return 22264;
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
            return "wms_doklad";
        }

        /// <summary>
        /// Handles only manual transfer and subject info; other functions leave the context as
        /// given without calling the base. Under manual transfer, the current Subjekt's reference
        /// is stored as the "from" position when Subjekt is positive.
        /// </summary>
        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            switch (funkce)
            {
                case WMSFunkce.PresunRucni:
                    kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, false);
                    if (Subjekt > 0)
                    {
                        kontext.Reset(KontextKeys.PoziceOdkudRefer, SqlSelect.GetReference(Subjekt));
                    }
                    break;
                case WMSFunkce.InfoSubjekt:
                    base.NastavKontext(funkce, ref kontext, inputParams);
                    break;
            }
        }

        /// <summary>
        /// Subjekt takes precedence. Reference is consulted only when Subjekt is absent, and the
        /// base results stand otherwise.
        /// </summary>
        protected override void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
        {
            base.ZpracujKontext(out kontextSubjekt, out kontextRefer);

            if (InfoKontext.ContainsKey(KontextKeys.Subjekt))
            {
                kontextSubjekt = InfoKontext.Get<int>(KontextKeys.Subjekt);
            }
            else if (InfoKontext.ContainsKey(KontextKeys.Reference))
            {
                kontextRefer = InfoKontext.Get<string>(KontextKeys.Reference);
            }
        }
    }
}
