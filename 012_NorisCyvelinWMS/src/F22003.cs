/*
 * Shows info about goods of class 343, picked through the "get_zdroj_zbozi" select unless the form
 * is configured with "select_podklad". The catalogue-number work runs as a chain of forms. The
 * button opens an input form under flow key "KatalogoveCislo". Its answer comes back to
 * ZpracujUdalostComeBack, which runs the class's "ZalozeniKatalogovehoCisla" function on the shown
 * goods (Subjekt). When a label template is configured, it then opens a print form whose own
 * return, "TiskKatalog", ends the chain.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Info about goods (class 343), with an optional button that stores a new catalogue number on
    /// the goods and prints its label.
    /// </summary>
    [Serializable]
    public class F22003 : FInfo
    {
        public F22003(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>
        /// This class number is also used to find the folder and function in the catalogue-number
        /// step.
        /// </summary>
        protected override int GetClassNumber()
        {
            return 343;
        }

        protected override string GetParameterName()
        {
            return "zdroj";
        }

        /// <summary>
        /// The scanned or typed code is looked up among the goods (their stock cards), unless a
        /// "select_podklad" is configured.
        /// </summary>
        protected override int PrepareSelect(SelectForm.Config cf, out string reference)
        {
            // No reference is filled in and 0 is returned, so nothing is chosen in advance here.
            reference = "";
            cf.Nadpis = Message.GetMessage("GatWMS022782");
            // Only a configured "select_podklad" code is kept; any other code, an empty one
            // included, is replaced.
            if (cf.Code != "select_podklad")
                cf.Code = "get_zdroj_zbozi";
            return 0;
        }

        /// <summary>
        /// Any value of katalogova_cisla other than "N" shows the button. It is added before the
        /// base buttons, so the button strip is placed in the tail.
        /// </summary>
        protected override void Finalizace()
        {
            if (GetParametr("katalogova_cisla", "N") != "N")
                Buttons.AddChildControl(new Button("BUT_katalog", Message.GetMessage("Nové kat. číslo")));
            base.Finalizace();
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId,
                       Dictionary<string, Control> dic, Datastore inputParams,
                       ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // The id matches the button added in Finalizace. The flow key "KatalogoveCislo" is
            // what ZpracujUdalostComeBack waits for.
            if (udalost == SwiftEvent.button_clicked && objectId == "BUT_katalog")
                newForm = new WmsInputForm(Sklad, Uzivatel, "KatalogoveCislo", Message.GetMessage("Zadejte katalogové číslo"), "",
                    Message.GetMessage("Nové kat. číslo"), true, false, false);
            else
                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic,
                       SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "KatalogoveCislo":
                    // A cancelled input stores nothing and opens no print form.
                    if (inputParams.GetBoolean("canceled", false)) break;
                    Int32Array noveCislo;
                    // The function runs over the folder of the shown goods. Its result set is
                    // copied out before the using block disposes the Cowley.
                    using (INrsCowley cowley = NrsCowley.GetCowley(GetClassNumber(), "ZalozeniKatalogovehoCisla", SqlSelect.GetFolderNumber(GetClassNumber(), Subjekt), true))
                    {
                        cowley.Initialize(new Int32Array(Subjekt), Caller.Cowley);
                        cowley.Params.SetItem<string>(0, "kat_cislo", inputParams.GetString("value", ""));
                        // Without a configured "typ_kat_cisla" the number type is "E".
                        cowley.Params.SetItem<string>(0, "typ_cisla", GetParametr("typ_kat_cisla", "E"));
                        cowley.ParamsOK = true;
                        cowley.Run();
                        noveCislo = cowley.ResultSet;
                    }
                    // With "sablona_katalog" missing or "0" no label is printed. A value that is
                    // not an integer makes Convert.ToInt32 throw.
                    int sablona = Convert.ToInt32(GetParametr("sablona_katalog", "0"));
                    if (sablona > 0 && noveCislo != null && noveCislo.Count > 0)
                        newForm = new TiskForm(Sklad, Uzivatel, "TiskKatalog", 392, "", sablona, GetParametr("tiskarna", ""), "",
                            Convert.ToInt32(GetParametr("pocet_kopie", "1")), noveCislo, false, false);
                    break;
                // The print form's return needs nothing more, so it is not passed to the base
                // class.
                case "TiskKatalog":
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            // The base context is set first, then the goods key is replaced by the shown goods
            // when one is loaded.
            base.NastavKontext(funkce, ref kontext, inputParams);
            if (Subjekt > 0)
                kontext.Reset(KontextKeys.KEY_OS_ZBOZI, Subjekt);
        }
    }
}
