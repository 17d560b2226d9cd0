/*
 * Source-document info screen with an input box. The class comes from the loaded document, and
 * selection uses the fixed code "22021". The subject number or reference may come from the
 * source-document context keys.
 */
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Info about a source document.
    /// </summary>
    [Serializable]
    public class F22021 : FInfo
    {
        public F22021(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override int GetClassNumber()
        {
            return GetClassFromPodklad(Subjekt);
        }

        protected override string GetParameterName()
        {
            return "podklad";
        }

        /// <summary>
        /// Overwrites any preset code, unlike screens that keep a preset one.
        /// </summary>
        protected override int PrepareSelect(SelectForm.Config cf, out string reference)
        {
            reference = "";
            cf.Nadpis = Message.GetMessage("GatWMS023029");
            cf.Code = "22021";
            return 0;
        }

        /// <summary>
        /// The source-document number wins. The reference key is read only when no number key
        /// exists, and the base values remain when neither is present.
        /// </summary>
        protected override void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
        {
            base.ZpracujKontext(out kontextSubjekt, out kontextRefer);

            if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_PODKLAD))
            {
                kontextSubjekt = InfoKontext.Get<int>(KontextKeys.HT_KEY_PODKLAD);
            }
            else if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_PODKLAD_REFER))
            {
                kontextRefer = InfoKontext.Get<string>(KontextKeys.HT_KEY_PODKLAD_REFER);
            }
        }
    }
}
