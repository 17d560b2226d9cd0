using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Uzavření zásilky (22037): the picked shipment is closed and the configured document is
    /// printed for it.
    /// </summary>
    [Serializable]
    public class F22037 : FFunction
    {
        public F22037(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override SwiftForm Inicializace()
        {
            // Both the folder and the overview template must be configured. Otherwise the function
            // stops before anything is selected.
            if (Convert.ToInt32(GetParametr("uzavreni_zasilky_sablona_poradac", "0")) == 0) Message.Error("V konfiguraci funkce není navázán pořadač.");
            if (Convert.ToInt32(GetParametr("uzavreni_zasilky_sablona", "0")) == 0) Message.Error("V konfiguraci funkce není navázána přehledová šablona.");
            return _VyberZasilky(true);
        }

        /// <summary>
        /// A shipment passed in the context (only on the first round) takes precedence over the
        /// selection dialog.
        /// </summary>
        private SwiftForm _VyberZasilky(bool kontext)
        {
            int zasilka = 0;
            string reference = "";
            if (kontext) ZpracujKontext(out zasilka, out reference);
            if (zasilka > 0) return _Potvrzeni(zasilka);

            // The shipments are listed by the function's overview template in its folder.
            SelectForm.Config config = new SelectForm.Config("", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("Výběr zásilky"));
            config.Template = Convert.ToInt32(GetParametr("uzavreni_zasilky_sablona", "0"));
            config.Folder = Convert.ToInt32(GetParametr("uzavreni_zasilky_sablona_poradac", "0"));
            config.UserData = FuserData();
            config.Reference = reference;
            return new SelectForm(Sklad, Uzivatel, "VyberZasilky", config);
        }

        /// <summary>
        /// With ask_before other than N, a confirmation question is shown before closing.
        /// </summary>
        private SwiftForm _Potvrzeni(int zasilka)
        {
            FlowValues.Reset("zasilka", zasilka);
            if (GetParametr("ask_before", "N") != "N")
                return new QuestionForm(Sklad, Uzivatel, Message.GetMessage("Spustit funkci {0} nad vybranými záznamy?", "Uzavření zásilky"), "Potvrzeni", false);
            return _Uzavreni(zasilka);
        }

        /// <summary>
        /// Closes the shipment; the document is printed only if the shipment was closed and a print
        /// template is configured.
        /// </summary>
        private SwiftForm _Uzavreni(int zasilka)
        {
            GetZasilkaInfo info = new GetZasilkaInfo(Sklad, Uzivatel, zasilka);
            if (info.ChildForm != null) return info;
            _Uzavreni(zasilka, info.StavZasilky, info.SablonaStitku);
            return _Dalsi();
        }

        private void _Uzavreni(int zasilka, int stavZasilky, int sablonaStitku)
        {
            // The default N turns result notices on. Print class 445 is the default.
            bool zobrazitOznameni = GetParametr("show_result_info", "N") == "N";
            UzavreniZasilky(zasilka, Convert.ToInt32(GetParametr("trida", "445")), sablonaStitku, stavZasilky, zobrazitOznameni, 0);
            int tiskSablona = Convert.ToInt32(GetParametr("sablona_info", "0"));
            if (stavZasilky == 10 && tiskSablona > 0)
                WmsGlobals.TiskDokladu(Caller.Cowley, new Int32Array(zasilka), tiskSablona, GetParametr("tiskarna", string.Empty),
                    Convert.ToInt32(GetParametr("pocet_kopie", "1")), null, zobrazitOznameni, Sklad);
        }

        /// <summary>
        /// With function_repeat A the next shipment is offered; otherwise the function ends.
        /// </summary>
        private SwiftForm _Dalsi()
        {
            return GetParametr("function_repeat", "N") == "A" ? _VyberZasilky(false) : null;
        }

        protected override void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
        {
            KontextDleParametru(out kontextSubjekt, out kontextRefer);
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "VyberZasilky":
                    // Cancelling or picking nothing ends the function.
                    int zasilka = inputParams.GetBoolean("canceled", false) ? 0 : inputParams.GetInt32("value", 0);
                    if (zasilka > 0) newForm = _Potvrzeni(zasilka);
                    break;
                case "Potvrzeni":
                    if (inputParams["answer"] as string == "yes")
                        newForm = _Uzavreni(FlowValues.GetInt32("zasilka", 0));
                    else
                        newForm = _Dalsi();
                    break;
                case "GetZasilkaInfo":
                    if (!inputParams.GetBoolean("canceled", false))
                        _Uzavreni(FlowValues.GetInt32("zasilka", 0), inputParams.GetInt32("StavZasilky", 0), inputParams.GetInt32("SablonaStitku", 0));
                    newForm = _Dalsi();
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    return;
            }
            if (newForm == null) closed = true;
        }
    }
}
