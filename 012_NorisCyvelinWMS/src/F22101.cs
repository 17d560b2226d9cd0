using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Zahájení vychystání (22101): a source document and a dispatch position are picked, and OK
    /// starts the picking function configured for the class of the document.
    /// </summary>
    [Serializable]
    public class F22101 : FInfo
    {
        private int _Pozice;

        public F22101(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override int GetClassNumber() { return GetClassFromPodklad(Subjekt); }

        protected override string GetParameterName() { return "podklad"; }

        protected override bool ShowInputBox() { return false; }

        protected override bool ShowButtons() { return true; }

        protected override int PrepareSelect(SelectForm.Config cf, out string reference)
        {
            reference = "";
            cf.Code = "podklad";
            cf.Nadpis = Message.GetMessage("Výběr dokladů");
            return 0;
        }

        protected override void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
        {
            base.ZpracujKontext(out kontextSubjekt, out kontextRefer);
            if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_PODKLAD))
                kontextSubjekt = InfoKontext.Get<int>(KontextKeys.HT_KEY_PODKLAD);
        }

        /// <summary>
        /// The document is chosen first and the dispatch point second; without an input box the
        /// document selection is always shown.
        /// </summary>
        protected override SwiftForm Inicializace()
        {
            SwiftForm form = base.Inicializace();
            if (form == null && Subjekt > 0) form = VyberCilovePozice("");
            else if (form == null && SelectValue(0, "", true, out SelectForm selectForm, out _) == 0) form = selectForm;
            return form;
        }

        public override KeyValueList FuserData()
        {
            KeyValueList keyValueList = base.FuserData();
            keyValueList.Reset("misto", _Pozice);
            return keyValueList;
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            if (udalost == SwiftEvent.button_clicked && objectId == "BUT_ok")
            {
                if (Subjekt > 0 && _Pozice > 0) newForm = _Vychystani();
                return;
            }
            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
        }

        /// <summary>
        /// Issue slips (211) and loan contracts (214) each map to their own configured picking
        /// function, which is opened with the document and the dispatch point and without offering
        /// documents already in process. Any other class stops here with an error.
        /// </summary>
        private SwiftForm _Vychystani()
        {
            int funkce = 0;
            switch (GetClassFromPodklad(Subjekt))
            {
                case 211:
                    funkce = Convert.ToInt32(GetParametr("funkce_pro_vydejky", "0"));
                    break;
                case 214:
                    funkce = Convert.ToInt32(GetParametr("funkce_pro_zapujcky", "0"));
                    break;
                default:
                    Message.Error("Funkci lze spustit jen nad výdejkou nebo smlouvou o zápůjčce.");
                    break;
            }
            if (funkce == 0) Message.Error("Pro zvolený doklad není konfiguraci definována funkce pro vychystání.");

            Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
            kontext.Reset(KontextKeys.HT_KEY_PODKLAD, Subjekt);
            kontext.Reset(KontextKeys.KEY_OS_MISTO2, _Pozice);
            kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, false);
            return FModul.RunWmsFunction(funkce, Sklad, Uzivatel, Modul, kontext, "NavaznaFunkce");
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "SelectValue":
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    // Without a document the function ends; with one the dispatch point follows.
                    if (Subjekt > 0) newForm = VyberCilovePozice("");
                    else closed = true;
                    break;
                case "VyberCilovePozice":
                    _Pozice = inputParams.GetBoolean("canceled", false) ? 0 : inputParams.GetInt32("value", 0);
                    ReLoadSelectedPage();
                    break;
                case "NavaznaFunkce":
                    // When the picking function returns, this screen closes.
                    closed = true;
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }
    }
}
