using System;
using System.Collections.Generic;
using Noris.Repo;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Obecná funkce (22026): records picked from the function's overview template (or from its
    /// select_podklad) are handed to the follow-up function (navazna_funkce), after a question unless
    /// ask_before says otherwise, and printed with sablona_info; with function_repeat the next records
    /// are picked.
    /// </summary>
    [Serializable]
    public class F22026 : FFunction
    {
        public F22026(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>Without a select_podklad both the overview template and its folder must be configured.</summary>
        protected override SwiftForm Inicializace()
        {
            if (string.IsNullOrEmpty(GetParametr("select_podklad", "")))
            {
                if (Convert.ToInt32(GetParametr("obecna_funkce_sablona", "0")) == 0) Message.Error("V konfiguraci funkce není navázána přehledová šablona.");
                if (Convert.ToInt32(GetParametr("obecna_funkce_sablona_poradac", "0")) == 0) Message.Error("V konfiguraci funkce není navázán pořadač.");
            }
            return _Vyber(true);
        }

        /// <summary>
        /// A record passed in the context (only on the first round, with the template) is taken
        /// without the selection.
        /// </summary>
        private SwiftForm _Vyber(bool kontext)
        {
            int subjekt = 0;
            string reference = "";
            if (kontext) ZpracujKontext(out subjekt, out reference);
            bool sablona = string.IsNullOrEmpty(GetParametr("select_podklad", ""));
            if (sablona && subjekt > 0) return _Potvrzeni(new Int32Array(subjekt));

            SelectForm.Config config = new SelectForm.Config(sablona ? "" : "select_podklad", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("Výběr záznamů"));
            config.UserData = FuserData();
            config.MultiPanel = GetParametr("multi_select", "N") != "N";
            if (sablona)
            {
                config.Template = Convert.ToInt32(GetParametr("obecna_funkce_sablona", "0"));
                config.Folder = Convert.ToInt32(GetParametr("obecna_funkce_sablona_poradac", "0"));
                config.Reference = reference;
            }
            else
            {
                config.UserData.Reset("kontext_subjekt", subjekt);
                config.UserData.Reset("kontext_reference", reference);
            }
            return new SelectForm(Sklad, Uzivatel, "VyberZaznamu", config);
        }

        /// <summary>With ask_before other than N the follow-up function is run only after a question.</summary>
        private SwiftForm _Potvrzeni(Int32Array zaznamy)
        {
            FlowValues.Reset("zaznamy", zaznamy);
            int funkce = Convert.ToInt32(GetParametr("navazna_funkce", "0"));
            if (funkce > 0 && GetParametr("ask_before", "N") != "N")
                return new QuestionForm(Sklad, Uzivatel, Message.GetMessage("Spustit funkci {0} nad vybranými záznamy?", Functions.GetInfo(funkce).Name), "Potvrzeni", false);
            return _Spusteni(zaznamy, true);
        }

        /// <summary>
        /// Runs the follow-up function on the records of the class (trida) in the template's folder
        /// and prints them with sablona_info.
        /// </summary>
        private SwiftForm _Spusteni(Int32Array zaznamy, bool spustit)
        {
            int trida = Convert.ToInt32(GetParametr("trida", "0"));
            int funkce = Convert.ToInt32(GetParametr("navazna_funkce", "0"));
            if (spustit && funkce > 0)
            {
                using (INrsCowley cowley = NrsCowley.GetCowley(trida, Functions.GetInfo(funkce).Action, Convert.ToInt32(GetParametr("obecna_funkce_sablona_poradac", "0")), true))
                {
                    cowley.UserData.Add("sklad", Sklad);
                    int parametr = Convert.ToInt32(GetParametr("navazna_funkce_param", "0"));
                    if (parametr > 0) cowley.Initialize(zaznamy, Caller.Cowley, new RecordId(1496, parametr));
                    else cowley.Initialize(zaznamy, Caller.Cowley);
                    cowley.ParamsOK = true;
                    cowley.Run();
                }
            }
            int sablona = Convert.ToInt32(GetParametr("sablona_info", "0"));
            if (sablona > 0)
                WmsGlobals.TiskDokladu(Caller.Cowley, zaznamy, sablona, GetParametr("tiskarna", string.Empty), Convert.ToInt32(GetParametr("pocet_kopie", "1")), null,
                    GetParametr("show_result_info", "N") == "N", Sklad);
            return GetParametr("function_repeat", "N") == "A" ? _Vyber(false) : null;
        }

        protected override void ZpracujKontext(out int kontextSubjekt, out string kontextRefer)
        {
            KontextDleParametru(out kontextSubjekt, out kontextRefer);
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "VyberZaznamu":
                    // A single pick that finds nothing ends the function with its message; an empty
                    // multiple pick ends it silently.
                    Int32Array zaznamy = inputParams.GetBoolean("canceled", false) ? null : inputParams.Get("values", null) as Int32Array;
                    if (zaznamy != null && zaznamy.Count > 0) newForm = _Potvrzeni(zaznamy);
                    else if (GetParametr("multi_select", "N") == "N") Message.Error("Nebyl nalezen žádný doklad ke zpracování.");
                    break;
                case "Potvrzeni":
                    newForm = _Spusteni(FlowValues.Get("zaznamy", null) as Int32Array, inputParams["answer"] as string == "yes");
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    return;
            }
            if (newForm == null) closed = true;
        }
    }
}
