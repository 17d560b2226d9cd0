/*
 * Lets the user pick a zasilka from a browse and close it, first running two server checks that
 * can each stop the flow with a yes/no question. A row selection or the custom button calls
 * _KontrolaVydejky, which either asks about the "kontrola_vydejky_nebalene" result or moves on to
 * _Kontrolazasilky. That method either asks about the "kontrola_uzavreni_zasilky" result or calls
 * UzavreniZasilky at once. While a question is open, the zasilka number is kept in FlowValues, and
 * ZpracujUdalostComeBack reads it back to continue the same chain.
 */
namespace Noris.Cyvelin.WMS
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Swift;
    using Noris.Srv;

    [Serializable]
    public class F22103 : FFunction
    {
        /// <summary>
        /// Set in Finalizace, so it stays null until Finalizace has run.
        /// </summary>
        Swift.TabPage _zasilkyPage;

        public F22103(Int32 cislo, Int32 sklad, Int32 uzivatel, Int32 modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override void Finalizace()
        {
            MakePanels(true);

            _zasilkyPage = new Swift.TabPage("Zasilky", Message.GetMessage("GatWMS022816"), true);
            TabControl.AddChildControl(_zasilkyPage);

            // The browse id must match the "browse_zasilky" case in ZpracujUdalostBody, or its
            // events go to the base handler.
            WmsBrowse browse_zasilky = new WmsBrowse("browse_zasilky", this.Sklad, "select_0", FuserData());
            _zasilkyPage.AddBrowse(browse_zasilky);
            browse_zasilky.EnableSelecting = true;
            browse_zasilky.EnableSorting = false;
            browse_zasilky.ButtonCustom = true;
            browse_zasilky.ButtonCustomLabel = Message.GetMessage("GatWMS022717");
            browse_zasilky.LoadData();
        }

        /// <summary>
        /// Returns a question form when the check finds rows; otherwise it returns whatever
        /// _Kontrolazasilky returns, which may be null.
        /// </summary>
        private SwiftForm _KontrolaVydejky(int zasilka)
        {
            SwiftForm ret = null;

            KeyValueList ukzList = FuserData();
            ukzList.Reset("zasilka", zasilka);
            KeyValueList outputParams;
            Datastore data = GetDataCwl.GetDatastore(Caller.Cowley, "kontrola_vydejky_nebalene", ukzList, null, null, out outputParams);
            if (data.RowCount() > 0)
            {
                string toDotaz = Message.GetMessage("GatWMS022556");
                toDotaz += Message.GetMessage("GatWMS022501");
                // The number is stored before the form is shown, because the comeback handler
                // reads it from FlowValues and gets 0 if it is missing.
                FlowValues.Reset("zasilka", zasilka);
                ret = new QuestionForm(this.Sklad, this.Uzivatel, toDotaz, "KontrolaVydejky", false);
            }

            if (ret == null)
                ret = _Kontrolazasilky(zasilka);

            return ret;
        }

        /// <summary>
        /// Returns null only after UzavreniZasilky has already run, so a null result means the
        /// zasilka was closed without a question.
        /// </summary>
        private SwiftForm _Kontrolazasilky(int zasilka)
        {
            SwiftForm ret = null;

            KeyValueList ukzList = FuserData();
            ukzList.Reset("zasilka", zasilka);
            KeyValueList outputParams;
            Datastore data = GetDataCwl.GetDatastore(Caller.Cowley, "kontrola_uzavreni_zasilky", ukzList, null, null, out outputParams);
            int dataCount = data.RowCount();
            if (dataCount > 0)
            {
                string toDotaz = Message.GetMessage("GatWMS022551");
                // Joins the first column of every row with commas and no trailing comma; rows "A"
                // and "B" give the prefix, then "A,B", then the suffix.
                for (int i = 0; i < dataCount; i++)
                {
                    toDotaz += data.GetItemString(i, 0);
                    if (i < dataCount - 1)
                        toDotaz += ",";
                }
                toDotaz += Message.GetMessage("GatWMS022501");
                FlowValues.Reset("zasilka", zasilka);
                ret = new QuestionForm(this.Sklad, this.Uzivatel, toDotaz, "KontrolaZasilky", false);
            }

            if (ret == null)
                UzavreniZasilky(zasilka);

            return ret;
        }

        /// <summary>
        /// Runs server operation 22236 for this single zasilka, and it is disposed when the using
        /// block ends.
        /// </summary>
        public void UzavreniZasilky(int zasilka)
        {
            using (INrsCowley cowl = NrsCowley.GetCowley(22236, "UzavreniZasilky", SqlSelect.GetFolderNumber(zasilka), true))
            {
                Int32Array both = new Int32Array(new Int32[] { zasilka });
                cowl.Initialize(both, Caller.Cowley);
                // Only these named columns are copied, each from the first row of Parametry. A
                // name missing from Parametry is skipped, so the operation never receives a value
                // for it.
                String[] paramList = "tiskarna,sablona_vydejka,sablona_faktura,sablona_zapujcka,generovat_fakturu_vyraz,poradac_faktur_vyraz,pocet_kopii_vydejka,pocet_kopii_faktura,pocet_kopii_zapujcka".Split(',');
                foreach (String s in paramList)
                {
                    if (Parametry.Columns.Contains(s))
                        cowl.Params.SetItem(0, s, Parametry.Rows[0][s]);
                }
                // Params must be filled and marked OK before Run is called.
                cowl.ParamsOK = true;
                cowl.Run();
            }
        }

        /// <summary>
        /// Only the browse gets custom handling; every other object id goes to the base class.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Swift.Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            bool showAll = false;
            switch (objectId)
            {
                case "browse_zasilky":
                    WmsBrowse browse_zasilky = (WmsBrowse)dic[objectId];
                    string ret_browse_zasilky = browse_zasilky.ZpracujUdalost(ref closed, udalost, inputParams, (SwiftDimension)25, ref showAll);
                    // Other browse events, such as paging, are still passed to the browse above
                    // but start no check.
                    if (udalost == SwiftEvent.row_customed || udalost == SwiftEvent.row_selected)
                    {
                        if (!String.IsNullOrEmpty(ret_browse_zasilky))
                        {
                            // A non-empty, non-numeric value would make Convert.ToInt32 throw a
                            // FormatException.
                            Int32 zasilka = Convert.ToInt32(ret_browse_zasilky);
                            newForm = _KontrolaVydejky(zasilka);
                        }
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// Resumes the chain after a question form answers, using its flow key. A "yes" to the
        /// first question runs the second check, which may ask again. A "yes" to the second
        /// question closes the zasilka.
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Swift.Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "KontrolaVydejky":
                    object o = inputParams["answer"];
                    switch (o as string)
                    {
                        case "yes":
                            // Falls back to 0 if FlowValues holds no zasilka.
                            Int32 zasilka = FlowValues.GetInt32("zasilka", 0);
                            newForm = _Kontrolazasilky(zasilka);
                            break;
                        case "no":
                        case "cancel":
                            // Any answer other than yes, no or cancel matches no case, so nothing
                            // happens.
                            closed = false;
                            break;
                    }
                    break;
                case "KontrolaZasilky":
                    object oo = inputParams["answer"];
                    switch (oo as string)
                    {
                        case "yes":
                            Int32 zasilka = FlowValues.GetInt32("zasilka", 0);
                            // newForm is not set here, so no further form follows the close.
                            UzavreniZasilky(zasilka);
                            break;
                        case "no":
                        case "cancel":
                            closed = false;
                            break;
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }
    }
}
