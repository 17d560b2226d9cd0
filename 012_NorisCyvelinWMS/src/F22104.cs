/*
 * Drives a WMS document whose source documents are chosen in a selection dialog before the
 * document exists. For a new document, Start opens SelectDocuments under flow key GetDocuments.
 * ZpracujUdalostComeBack stores the chosen ids in PodkladoveDoklady and the lead document in
 * Podklad, then continues to BeforeNewWmsDocument. The BUT_PridatOdebrat button reopens the same
 * dialog under GetMoreDocuments, which only updates the document. The lead document (Vzor) is the
 * reference against which each selected document's delivery address is checked. Before realization
 * a shipment is built from Podklad, and its comeback stores Zasilka before RealizeBeforeReturn
 * continues.
 */
using System;
using System.Collections.Generic;

using Noris.Srv;
using Swift;
using Noris.LCS.Base;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Modul evidence vydeje 
	/// </summary>
    [Serializable]
	public class F22104 : FDoklad
	{
        /// <summary>
        /// Info tab; ReLoadSelectedPage compares the selected page with this reference to decide
        /// whether to rebuild its content.
        /// </summary>
        private TabPage _infoPage;
        /// <summary>
        /// Tab listing the selected source documents, together with the button that reopens the
        /// selection dialog.
        /// </summary>
        private TabPage _documentsPage;

        /// <summary>
        /// Konstruktor
        /// </summary>
		public F22104(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
			: base(cislo, sklad, uzivatel, modul, kontext)
		{
			
		}
		/// <summary>
		/// Provede finálnínastavení formu - musí být přemíodováno a pak base.Finalizace() musí být VŽDY na konci metody
		/// </summary>
		protected override void Finalizace()
		{
            MakePanels(true);
            // The caption comes from parameter zalozka_0, falling back to "Info", and is still
            // passed through Message.GetMessage.
            _infoPage = new TabPage("InfoPage", Message.GetMessage(GetParametr("zalozka_0", "Info")), true);
            this.TabControl.AddChildControl(_infoPage);

            _documentsPage = new TabPage("Documents", Message.GetMessage("GatWMS022791"), true);
            this.TabControl.AddChildControl(_documentsPage);
            // The browse is read-only because selecting and sorting are turned off, so the set of
            // documents is changed only through the BUT_PridatOdebrat button below.
            WmsBrowse browseDocuments = new WmsBrowse("browse_documents", Sklad, "select_1", FuserData());
            browseDocuments.EnableSelecting = false;
            browseDocuments.EnableSorting = false;
            _documentsPage.AddBrowse(browseDocuments);
            Buttons buttons = new Buttons(DirectionType.Horizontal, DockType.Bottom);
            // This id is matched in ZpracujUdalostBody, which reopens the selection under flow key
            // GetMoreDocuments.
            buttons.AddChildControl(new Button("BUT_PridatOdebrat", Message.GetMessage("GatWMS022679")));
            _documentsPage.AddChildControl(buttons);

            // Fills whichever tab is selected right after building, so its content appears without
            // a tab change.
            this.ReLoadSelectedPage();
		}

        /// <summary>
        /// Velmi často je nutné, aby se zobrazený obsah aktualizoval na základě výsledků ze základní pracovní oblasti beze změny záložky.
        /// Vzhledem k tomu má form metoud ReLoadSelectedPage, která by tento požadavak měla splňovat i v Moduly hlavička + body - sada+ evidence.
        /// Metoda se zavolá pokaždé když jsou pole Číslo, Kód, Sklad neprázdná a když dojde ke změně záložky.
        /// </summary>
        /// <returns></returns>
        protected override void ReLoadSelectedPage()
        {
            // The base reload runs first; the tab-specific rebuild follows.
            base.ReLoadSelectedPage();

            // Finds the selected page by index among the tab control's children; a child that is
            // not a TabPage casts to null and matches neither page.
            TabPage m = this.TabControl.Controls[TabControl.SelectedIndex] as TabPage;
            if (m == _infoPage)
            {
                // Only the info tab is rebuilt. Its content is fetched anew and replaces what it
                // held, so repeated reloads do not stack controls, while the documents tab keeps
                // its browse.
                Control info = GetInfoFom("0", FuserData());
                m.Controls.Clear();
                m.AddChildControl(info);
            }
        }

        protected override bool ShowStornoOnClosing()
        {
            return true;
        }

        protected override SwiftForm Start()
        {
            SwiftForm form = null;

            // A non-positive WmsDoklad means no document exists yet, so the source list is reset
            // to empty and the dialog opens with nothing preselected. Otherwise the existing
            // document goes straight to BeforeNewWmsDocument.
            if (WmsDoklad <= 0)
            {
                PodkladoveDoklady = new Int32Array();
                form = _GetDocuments("GetDocuments");
            }
            else
                form = BeforeNewWmsDocument();

            return form;
        }

        /// <summary>
        /// Builds the source-document selection dialog. flowKey only decides which branch of
        /// ZpracujUdalostComeBack receives the result: GetDocuments creates the document and
        /// GetMoreDocuments updates it.
        /// </summary>
        private SwiftForm _GetDocuments(string flowKey)
        {
            SelectForm.Config config = new Noris.Cyvelin.WMS.SelectForm.Config();
            config.MultiPanel = true;
            config.RowFilter = true;
            config.AllowBarCodeRead = true;
            config.Buttons = Noris.Cyvelin.WMS.SelectForm.ButtonsEnum.OkStorno;
            config.UserData = FuserData();
            // Passes class 211 (the same value RealizeBefore gives ZasilkaCreateInfo) and the
            // current lead document; SelectDocuments reads "vzor" back as its starting Vzor.
            config.UserData.Reset("trida", 211);
            config.UserData.Reset("vzor", Podklad);
            config.Code = "podklad";
            // Preselects the documents already chosen, so reopening the dialog shows the current
            // set; right after Start's reset the set is empty.
            foreach (var item in PodkladoveDoklady)
                config.Documents.Add(item.ToString());

            return new SelectDocuments(this.Sklad, this.Uzivatel, flowKey, config);
        }

        protected override void ZpracujUdalostBody(ref Boolean closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams
            , ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (udalost)
            {
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_PridatOdebrat":
                            newForm = _GetDocuments("GetMoreDocuments");
                            break;
                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// Selection dialog that keeps a lead document (Vzor), checks each selected document
        /// against it on every change, and returns the lead under "vzor" when confirmed.
        /// </summary>
        [Serializable]
        private class SelectDocuments : SelectForm
        {
            /// <summary>
            /// Lead document, where 0 means none yet. It is reset to 0 when the selection becomes
            /// empty and is otherwise kept once set, so later additions do not replace it.
            /// </summary>
            public int Vzor;

            public SelectDocuments(int sklad, int uzivatel, string flowKey, Config config)
                : base(sklad, uzivatel, flowKey, config)
            {

                this.Vzor = config.UserData.GetInt32("vzor", 0);
            }

            protected override void ZpracujUdalostBody(ref Boolean closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams
                , ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
            {
                // The base handles the event first, so Selected and outputParams already reflect
                // the change when the checks below run.
                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);

                // An empty selection clears the lead. The checks run only on input changes or on
                // events from the "available" control, and only when the base has put "values"
                // into outputParams.
                if (this.Selected.DataStore != null && this.Selected.DataStore.RowCount() == 0)
                    Vzor = 0;
                else if (udalost == SwiftEvent.input_changed || objectId == "available")
                {
                    object values;
                    if (outputParams.TryGetValue("values", out values))
                    {
                        Int32Array vydejky = values as Int32Array;
                        KeyValueList userData = FuserData();
                        // Example: with Vzor 0 and selection [501, 502], 501 becomes the lead;
                        // with Vzor already 501, a later selection [502, 501] keeps 501.
                        if (vydejky.Count > 0 && Vzor == 0)
                            Vzor = vydejky[0];
                        userData.Reset("vydejka", Vzor);
                        KeyValueList vystup;
                        // Reads the lead's delivery address once as the reference; a missing row
                        // yields 0.
                        Datastore outputTable = GetDataCwl.GetDatastore(Caller.Cowley, "dodaci_adresa", userData, null, null, out vystup);
                        Int32 dodaciAdresaPodklad = outputTable.GetItemInt32(0, "dodaci_adresa", 0);
                        // Each selected document, the lead included, is queried again. A zabaleno
                        // flag other than "N" raises GatWMS023076, and a delivery address that
                        // differs from the lead's raises GatWMS023077 naming both addresses.
                        foreach (var item in vydejky)
                        {
                            userData.Reset("vydejka", item);
                            outputTable = GetDataCwl.GetDatastore(Caller.Cowley, "dodaci_adresa", userData, null, null, out vystup);
                            if (outputTable.GetItemString(0, "zabaleno", "N") != "N")
                                Message.ErrorWithContext(0, 0, item, "GatWMS023076", Noris.Srv.SqlSelect.GetReference(item));
                            var dodaciAdresa = outputTable.GetItemInt32(0, "dodaci_adresa", 0);
                            if (dodaciAdresa != dodaciAdresaPodklad)
                                Message.ErrorWithContext(0, 0, item, "GatWMS023077", Noris.Srv.SqlSelect.GetName(dodaciAdresa), Noris.Srv.SqlSelect.GetName(dodaciAdresaPodklad));
                        }
                    }
                }
                switch (udalost)
                {
                    case SwiftEvent.button_clicked:
                        switch (objectId)
                        {
                            case "BtnSelectedOK":
                            {
                                // On confirmation the lead goes back to the caller under "vzor",
                                // where ZpracujUdalostComeBack stores it in Podklad.
                                outputParams.Reset("vzor", this.Vzor);
                                break;
                            }
                        }
                        break;
                }
            }
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref Boolean closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "GetDocuments":
                {
                    // Cancelling the first selection closes the whole form, because no document
                    // exists to return to.
                    if (!inputParams.GetBoolean("canceled"))
                    {
                        // The dialog output supplies values and vzor; vzor is written by
                        // SelectDocuments on BtnSelectedOK.
                        PodkladoveDoklady = inputParams.Get("values", null) as Int32Array;
                        Podklad = inputParams.GetInt32("vzor", 0);
                        newForm = BeforeNewWmsDocument();
                    }
                    else
                        closed = true;
                    break;
                }
                case "GetMoreDocuments":
                {
                    // Cancelling the additional selection leaves the form open with the previous
                    // sources and lead unchanged.
                    if (!inputParams.GetBoolean("canceled"))
                    {
                        PodkladoveDoklady = inputParams.Get("values", null) as Int32Array;
                        Podklad = inputParams.GetInt32("vzor", 0);
                        // Refreshes the existing document with the new source list instead of
                        // creating a new one.
                        UpdateDokladu();
                    }
                    break;
                }
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;

            }
        }

        protected override SwiftForm RealizeBefore()
        {
            SwiftForm form = null;

            F22102.ZasilkaCreateInfo info;
            {
                // The shipment is built from the lead document Podklad with class 211 and with its
                // transport check turned off.
                info = new F22102.ZasilkaCreateInfo(Podklad, 211, 0);
                info.KontrolaDopravy = false;
            }
            F22102.VytvoreniNoveZasilky vytvoreniZasilky = new F22102.VytvoreniNoveZasilky(Sklad, Uzivatel, info);
            // The shipment form is shown only when it has a child form; otherwise realization
            // continues directly with RealizeBeforeReturn.
            if (vytvoreniZasilky.ChildForm != null)
                form = vytvoreniZasilky;

            if (form == null)
                form = RealizeBeforeReturn();

            return form;
        }

        protected override void CloseDialog_ComeBackEvent(string flowKey, ref Boolean closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            // closed defaults to true for every flow key, including keys passed on to the base;
            // only a cancelled shipment creation sets it back to false.
            closed = true;
            switch (flowKey)
            {
                case "VytvoreniNoveZasilky":
                    if (!inputParams.GetBoolean("canceled"))
                    {
                        F22102.ZasilkaCreateInfo zasilkaCreateInfo = inputParams["zasilka"] as F22102.ZasilkaCreateInfo;
                        // The created shipment is stored and the document is updated before
                        // RealizeBeforeReturn continues, so realization sees the shipment.
                        this.Zasilka = zasilkaCreateInfo.Zasilka;
                        UpdateDokladu();
                        newForm = RealizeBeforeReturn();
                    }
                    else
                        closed = false;
                    break;
                default:
                    base.CloseDialog_ComeBackEvent(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }
	}
}
