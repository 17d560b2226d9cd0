/*
 * Runs a WMS loading document for one expedition shipment: a new document first asks the user to
 * pick a shipment, then packages are added by scanning their codes. Start opens the shipment
 * picker, ZpracujUdalostComeBack stores the pick in Expedice, and AfterNewWmsDocument sets that
 * shipment's stav to 14, while the picker offers only stav 12. Each scan resolves a package
 * number, appends it to PodrizenaBaleni and saves the document, and ReLoadSelectedPage then
 * refreshes both browses and their tab counts. The finish buttons appear only when the K naložení
 * browse is empty, and RealizeCheck repeats that check before realization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class F22129 : FDoklad
    {
        private TabPage _infoPage;
        private TabPage _nalozenoPage;
        private TabPage _planovanoPage;
        /// <summary>
        /// Shows the last scanned code; typed changes to it are refused in ZpracujUdalostBody.
        /// </summary>
        private Input _input;

        /// <summary>
        /// Both finish buttons are hidden at the start of every ReLoadSelectedPage and shown again
        /// only when no rows remain to load.
        /// </summary>
        private Button _ukoncitBtn;
        private Button _ukoncitDalsiBtn;
        

         

        public F22129(int cislo, int sklad, int uzivatel, int modul, System.Collections.Generic.Dictionary<KontextKeys, object> kontext)
            :base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>
        /// Builds the form: the scan box goes into Head, three tabs into TabControl and the finish
        /// buttons into Tail, then a first reload fills the tabs. Each VychoziZalozka check runs
        /// right after its page is added, so Count - 1 is the index of that page; for example,
        /// VychoziZalozka 2 selects the page added third.
        /// </summary>
        protected override void Finalizace()
        {
            this.MakePanels(true);

            //------------------------------------------------------------------
            Inputs sikminp = new Inputs(PositionType.WholeRow);
            this._input = new Input("input_box")
            {
                TriggerInputChanged = true,
                ClearButton = false,
            };
            sikminp.AddChildControl(this._input);
            this.Head.AddChildControl(sikminp);

            //------------------------------------------------------------------
            this._infoPage = new TabPage("InfoPage", Message.GetMessage(this.GetParametr("zalozka_0", "Info")), true);
            this.TabControl.AddChildControl(this._infoPage);
            if (this.VychoziZalozka == 0)
                this.TabControl.SelectedIndex = this.TabControl.Controls.Count - 1;

            //------------------------------------------------------------------
            this._nalozenoPage = new TabPage("NalozenoPage", "Naloženo", true);
            this.TabControl.AddChildControl(this._nalozenoPage);
            // Sorting and selection are off in both browses; their rows are loaded later by
            // ReLoadSelectedPage, not here.
            WmsBrowse nalozenoBrowse = new WmsBrowse("browse_nalozeno", this.Sklad, "select_1", this.FuserData()) {EnableSelecting = false, EnableSorting = false};
            this._nalozenoPage.AddBrowse(nalozenoBrowse);

            if (this.VychoziZalozka == 1)
                this.TabControl.SelectedIndex = this.TabControl.Controls.Count - 1;


            //------------------------------------------------------------------
            this._planovanoPage = new TabPage("PlanovanoPage", "K naložení", true);
            this.TabControl.AddChildControl(this._planovanoPage);
            WmsBrowse planovanoBrowse = new WmsBrowse("browse_planovano", this.Sklad, "select_2", this.FuserData()) {EnableSelecting = false, EnableSorting = false};
            this._planovanoPage.AddBrowse(planovanoBrowse);

            if (this.VychoziZalozka == 2)
                this.TabControl.SelectedIndex = this.TabControl.Controls.Count - 1;

            //------------------------------------------------------------------
            this.CallingTabPage = this.TabControl.Controls[this.TabControl.SelectedIndex] as TabPage;

            //------------------------------------------------------------------
            Buttons tlcitka = new Buttons(DirectionType.Horizontal);
            this.Tail.InsertChildControl(tlcitka);
            this._ukoncitBtn = new Button("BUT_ukoncit", Message.GetMessage("GatWMS022709"));
            this._ukoncitDalsiBtn = new Button("BUT_ukoncit_dalsi", Message.GetMessage("GatWMS022705"));
            tlcitka.AddChildControl(this._ukoncitBtn);
            tlcitka.AddChildControl(this._ukoncitDalsiBtn);


            // Must come last, because ReLoadSelectedPage uses both buttons and both browses
            // created above.
            this.ReLoadSelectedPage();
        }


        protected override bool ShowStornoOnClosing()
        {
            return true;
        }


        /// <summary>
        /// Only a new document (WmsDoklad 0) gets the shipment picker, whose answer returns under
        /// flow key VyberExpedice; every other case falls through to base.Start.
        /// </summary>
        protected override SwiftForm Start()
        {
            //-------------------------------------------------------------
            SwiftForm form = null;

            //-------------------------------------------------------------
            if (this.WmsDoklad == 0)  // jde o nový výdej
            {
                //---------------------------------------
                string query = $@"SELECT zasilka.cislo_subjektu
,zasilka.reference_subjektu AS [Reference]
,expozitura.nazev_subjektu AS [Expozitura]
,dopravce.nazev_subjektu AS [Dopravce]
FROM lcs.edi_zasilka_22 zasilka
LEFT OUTER JOIN lcs.subjekty expozitura ON expozitura.cislo_subjektu = zasilka.expozitura
LEFT OUTER JOIN lcs.subjekty dopravce ON dopravce.cislo_subjektu = zasilka.dopravce
WHERE zasilka.stav = '12'
ORDER BY 2";
                // ORDER BY 2 sorts the offered shipments by the Reference column.
                SelectForm.Config conf = new SelectForm.Config(query, SelectForm.ButtonsEnum.OkStorno, true, true, true, "Výběr expediční zásilky") { UserData = this.FuserData() };
                form = new SelectForm(this.Sklad, this.Uzivatel, "VyberExpedice", conf);
            }

            //-------------------------------------------------------------
            if (form == null)
                form = base.Start();

            return form;
        }


        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (udalost)
            {
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        // Any typed change is refused, so packages enter through code_scanned or
                        // the VyberBaleni picker.
                        case "input_box":
                            Message.Error("Balení musí být načteno z čárového kódu.");
                            break;
                    }
                    break;

                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_ukoncit":
                        case "BUT_ukoncit_dalsi":
                            // Set before realization is attempted, so the form counts as closed
                            // whichever branch follows.
                            closed = true;
                            SwiftForm closeForm = this.GetCloseDialog();
                            if (objectId == "BUT_ukoncit_dalsi")
                                closeForm.FlowParams.Reset("answer", "Ukoncit&Dalsi");
                            else
                                closeForm.FlowParams.Reset("answer", "Ukoncit");

                            // Realizace(true) runs the finish; a non-null child form is shown
                            // through the close dialog, which carries the answer set above.
                            closeForm.ChildForm = this.Realizace(true);
                            outputParams.Reset("RealizaceUkonceni", true);

                            // With no child form, the Ukoncit&Dalsi button continues only when the
                            // document's Stav reads R: Reset clears this form and Rozpracovane
                            // opens the next in-progress document found.
                            if (closeForm.ChildForm != null)
                                newForm = closeForm;
                            else if (objectId == "BUT_ukoncit_dalsi" && "R" == SqlSelect.GetAttributeString(22264, this.WmsDoklad, "Stav", false))
                            {// pokud nemá předân WMS dokladu konkrétní číslo, není možné pokračovat (a u uzavřeného taky ne)
                                this.Reset();
                                newForm = this.Rozpracovane(this.HledatDalsiRozpracovane());
                            }

                            break;

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;

                // QRCode načtený
                case SwiftEvent.code_scanned:
                    {
                        string gltboxreference = inputParams.GetItemString(0, "code_value", "");
                        string CodeType = inputParams.GetItemString(0, "code_type", "");
                        _input.Text = gltboxreference;

                        // The scanned text is reduced by F22128.ParseUnitCode before it is matched
                        // against the label reference.
                        string sscc = F22128.ParseUnitCode(gltboxreference);

                        DbParameter p0 = new DbParameter("@gltReference", sscc);
                        DbParameter p1 = new DbParameter("@expedice", Expedice);

                        // Finds a label of level P, not flagged X, whose reference equals the
                        // parsed code and which is reached from the current shipment through
                        // relations 24274 and 24273.
                        string q = $@"SELECT e.cislo_subjektu
FROM lcs.edi_etiketa_22 e
JOIN lcs.vztahysubjektu vs0 ON vs0.cislo_vztahu = 24274 AND e.nadrazena = vs0.cislo_vztaz_subjektu 
JOIN lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu = 24273 AND vs1.cislo_subjektu = vs0.cislo_subjektu
WHERE vs1.cislo_vztaz_subjektu = @expedice
AND e.uroven = 'P'
AND isnull(e.flags, '') <> 'X'
AND e.reference_subjektu = @gltReference
";

                        // 0 here is the value tested below as no match.
                        int baleni = SqlSelect.GetInt32(q, 0, p0, p1);

                        if (baleni == 0)
                            Message.Error("Podle načteného kódu '%0' se nepodařilo dohledat expedované balení.", gltboxreference);

                        this._PridejBaleni(baleni);
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "VyberExpedice":
                    // A cancelled picker sets closed, so no document is created without a
                    // shipment.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // Expedice must be set before BeforeNewWmsDocument, because
                        // AfterNewWmsDocument and the scan query both read it.
                        this.Expedice = inputParams.GetInt32("value", 0);
                        newForm = this.BeforeNewWmsDocument();
                    }
                    else
                        closed = true;
                    break;

                case "VyberBaleni":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int baleni = inputParams.GetInt32("value", 0);
                        // A package picked from the list goes through the same duplicate check and
                        // save as a scanned one.
                        this._PridejBaleni(baleni);
                    }
                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }


        protected override SwiftForm AfterNewWmsDocument(bool newWmsDocument)
        {
            // Writes stav 14 onto the chosen shipment record before the base handling runs, so
            // that shipment no longer matches the stav 12 filter used by Start.
            using (INrsInstance instance = NrsInstance.GetInstance(22526))
            {
                instance.Retrieve(this.Expedice.Value);
                instance.DataContainer.SetItem(instance.Master, 0, "stav", "14");
                instance.Update();
            }


            return base.AfterNewWmsDocument(newWmsDocument);
        }


        /// <summary>
        /// The list is created on first use so the first package does not meet a null
        /// PodrizenaBaleni. The duplicate check runs before Add, UpdateDokladu saves the list, and
        /// the reload recounts both tabs.
        /// </summary>
        private void _PridejBaleni(int baleni)
        {
            if (this.PodrizenaBaleni == null)
                this.PodrizenaBaleni = new Noris.Srv.Int32Array();

            if (this.PodrizenaBaleni.Contains(baleni))
                Message.Error("Balení '%0' již bylo jednou načteno.", SqlSelect.GetReference(baleni));
            this.PodrizenaBaleni.Add(baleni);
            this.UpdateDokladu();

            this.ReLoadSelectedPage();
        }


        protected override void ReLoadSelectedPage()
        {
            this._ukoncitBtn.Invisible = true;
            this._ukoncitDalsiBtn.Invisible = true;
            // Both buttons are hidden first so they reappear only if the count check at the end
            // allows it.
            TabPage tabPage = (TabPage)this.TabControl.Controls[this.TabControl.SelectedIndex];

            // The info tab is rebuilt from scratch on each reload; other tabs go through
            // base.ReLoadSelectedPage.
            if (tabPage.ID == this._infoPage.ID)
            {
                Control control = this.GetInfoFom("0", this.FuserData());
                tabPage.Controls.Clear();
                tabPage.AddChildControl(control);
                this.AddStatusLine();
            }
            else
                base.ReLoadSelectedPage();

            this.BaseReLoadSelectedPage();
            
            // The selected page is skipped here, so only the other two browses are loaded; their
            // RowsCount feeds the tab labels below.
            if (tabPage != this._planovanoPage)
                this._planovanoPage.Browse.LoadData();

            if (tabPage != this._nalozenoPage)
                this._nalozenoPage.Browse.LoadData();

            // Labels show the current row counts, for example Naloženo (4) after four packages are
            // listed.
            this._nalozenoPage.Label = $"Naloženo ({this._nalozenoPage.Browse.RowsCount})";
            this._planovanoPage.Label = $"K naložení ({this._planovanoPage.Browse.RowsCount})";

            // Finishing is offered only when nothing remains to load; for example, 3 rows in K
            // naložení keep both buttons hidden.
            if (this._planovanoPage.Browse.RowsCount == 0)
            {
                this._ukoncitBtn.Invisible = false;
                this._ukoncitDalsiBtn.Invisible = false;
            }

        }

        /// <summary>
        /// Reloads the K naložení browse instead of trusting its last count and raises GatWMS023365
        /// while any row remains, then returns the form given by RealizeCheckReturn.
        /// </summary>
        protected override SwiftForm RealizeCheck()
        {
            SwiftForm newForm = null;
           
            this._planovanoPage.Browse.LoadData();
            if (this._planovanoPage.Browse.DataStore.RowCount() > 0)
                Message.Error("GatWMS023365");

            newForm = this.RealizeCheckReturn();

            return newForm;
        }
    }
}
