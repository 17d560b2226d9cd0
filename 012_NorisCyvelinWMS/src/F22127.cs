/*
 * Adds records to the current document's PodrizenaBaleni list from typed or scanned codes, and
 * shows two browse tabs: the chosen records and the planned ones. The flow starts with an optional
 * transport-type picker, then the new-document step. Codes from the input box or from a scan go
 * through _VyberZasilky, which adds the record at once when Value resolves it and otherwise shows
 * the select form. Deleting a row on the first tab asks for confirmation, and the record is
 * removed in ZpracujUdalostComeBack. RealizeCheck reports an error while the planned tab still has
 * rows.
 */
using Noris.Srv;
using Noris.Cyvelin.WMS;
using Swift;
using System;
using System.Collections.Generic;
using System.Data;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class F22127 : FDoklad
    {
        private TabPage _vybraneZasilky;
        private TabPage _planovaneZasilky;
        private Input _input;

        public F22127(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
        : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        protected override void Finalizace()
        {
            base.MakePanels(true);

            // The input box raises input_changed when its text changes and offers a clear button.
            // Its text is handled in ZpracujUdalostBody.
            Inputs inputs = new Inputs(PositionType.Left);
            _input = new Input("input_box") { TriggerInputChanged = true, ClearButton = true };
            inputs.AddChildControl(_input);

            Head.AddChildControl(inputs);

            // The caption parameter is itself treated as a message key, with the text of
            // GatWMS022816 as its default.
            _vybraneZasilky = new TabPage("VybraneZasilky", Message.GetMessage(GetParametr("zalozka_0", Message.GetMessage("GatWMS022816"))), true);
            TabControl.AddChildControl(_vybraneZasilky);

            WmsBrowse browseNasnimane = new WmsBrowse("browse_nasnimane", Sklad, "select_0", FuserData())
            {
                EnableSelecting = false,
                EnableSorting = false
            };

            // With tl_pridat_odebrat set to A, the browse allows selecting and deleting rows, and
            // deletions arrive as row_deleted events.
            if (GetParametr("tl_pridat_odebrat", "N") == "A")
            {
                // delete button
                browseNasnimane.ButtonDelete = true;
                browseNasnimane.EnableSelecting = true;
            }

            _vybraneZasilky.AddBrowse(browseNasnimane);

            // Each tab is selected right after it is added, while Count - 1 is its index, so
            // VychoziZalozka 0 or 1 picks the matching tab.
            if (VychoziZalozka == 0)    // 0 = vybrane_zasilky, 1 = planovane_zasilky.
                TabControl.SelectedIndex = TabControl.Controls.Count - 1;

            // The second caption defaults to a literal string, which is passed through
            // Message.GetMessage like the first.
            string planovaneZasilkyCaption = Message.GetMessage(GetParametr("zalozka_1", "Plánované zásilky"));
            _planovaneZasilky = new TabPage("PlanovaneZasilky", planovaneZasilkyCaption, true);
            TabControl.AddChildControl(_planovaneZasilky);

            WmsBrowse browseRozpracovane = new WmsBrowse("browse_planovane", Sklad, "select_2", FuserData())
            {
                EnableSelecting = false,
                EnableSorting = false
            };

            _planovaneZasilky.AddBrowse(browseRozpracovane);

            if (VychoziZalozka == 1)    // 0 = vybrane_zasilky, 1 = planovane_zasilky.
                TabControl.SelectedIndex = TabControl.Controls.Count - 1;

            // CallingTabPage is taken from whichever tab ended up selected, before the first
            // reload.
            CallingTabPage = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
            ReLoadSelectedPage();
        }

        /// <summary>
        /// Zobrazí tlačítko STORNO při opuštění formuláře
        /// </summary>
        protected override bool ShowStornoOnClosing() => true;

        /// <summary>
        /// A start of a flow
        /// </summary>
        protected override SwiftForm Start() => _VyberDruhuPrepravy();

        /// <summary>
        /// Filtr pro výběr druhu přepravy.
        /// </summary>
        SwiftForm _VyberDruhuPrepravy()
        {
            SwiftForm sf = null;

            // A transport-type picker is offered only for a new document (WmsDoklad <= 0), with
            // filtering on and no implicit type; otherwise the flow goes on without it to the
            // document, as after the picker.
            if (WmsDoklad <= 0 && GetParametr("filtrovat_druh_prepravy", "N") == "A" && GetParametr("implicitni_druh_prepravy", "N") == "N")
            {
                // The picker returns under flow key VyberDruhuPrepravy, and its value is stored in
                // DruhPrepravy.
                SelectForm.Config c = new SelectForm.Config("druh_prepravy", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS022741"))
                {
                    UserData = FuserData()
                };

                sf = new SelectForm(Sklad, Uzivatel, "VyberDruhuPrepravy", c);
            }

            return sf ?? BeforeNewWmsDocument();
        }

        /// <summary>
        /// Výběr zásilky pro expedici podle reference.
        /// </summary>
        SelectForm _VyberZasilky(string kontextRefer)
        {
            // The typed or scanned text is passed as Reference, and the dialog is forced only when
            // that text is empty. UserData filters are added only for positive values: expedice
            // always, and druh_prepravy and prijemce only when their filter parameters are A.
            SelectForm.Config c = new SelectForm.Config("zasilky_pro_expedici", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS022779"))
            {
                Reference = kontextRefer,
                AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
                UserData = FuserData()
            };

            if (Expedice.HasValue && Expedice.Value > 0)
                c.UserData.Reset("expedice", Expedice.Value);

            if (GetParametr("filtrovat_druh_prepravy", "N") == "A" && DruhPrepravy.HasValue && DruhPrepravy.Value > 0)
                c.UserData.Reset("druh_prepravy", DruhPrepravy.Value);

            if (GetParametr("filtrovat_prijemce", "N") == "A" && Prijemce.HasValue && Prijemce.Value > 0)
                c.UserData.Reset("prijemce", Prijemce.Value);

            return new SelectForm(Sklad, Uzivatel, "VyberZasilky", c);
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            bool zoomChanged = false;

            switch (objectId)
            {
                // Events from the first-tab browse are handled by the browse and end here; they
                // never reach the base handler.
                case "browse_nasnimane":
                    WmsBrowse browser = (WmsBrowse)dic[objectId];
                    string deleteId = browser.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.pictures, ref zoomChanged);
                    switch (udalost)
                    {
                        case SwiftEvent.row_deleted:
                            // Only a non-empty id is acted on. It is kept in FlowValues under
                            // zasilkaSmazat and removed only after the SmazaniPolozky question is
                            // answered yes or ok.
                            if (!string.IsNullOrEmpty(deleteId))
                            {
                                int zasilka = Convert.ToInt32(deleteId);
                                FlowValues.Reset("zasilkaSmazat", zasilka);
                                newForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS023063"), "SmazaniPolozky");
                            }
                            break;
                    }
                    return;
            }

            switch (udalost)
            {
                // event VALIDATE after LOSE FOCUSE
                case SwiftEvent.input_changed:

                    // Only input_box is handled here; changes of other inputs go no further.
                    switch (objectId)
                    {
                        case "input_box":
                            Input input = (Input)dic["input_box"];
                            string codePart = input.Text;

                            if (string.IsNullOrWhiteSpace(codePart))
                                break;

                            // A positive Value is added at once. Zero shows the select form so the
                            // user can choose.
                            SelectForm select = _VyberZasilky(codePart);
                            int value = select.Value(out _);
                            if (value > 0)
                                _PridejZasilku(value);
                            else
                                newForm = select;

                            break;
                    }

                    break;

                // AFTER scanning.
                case SwiftEvent.code_scanned:

                    // The scanned code is reduced to its code part and written into the input box,
                    // then treated like typed text. A blank result stops here.
                    string id = inputParams.GetItemString(0, "code_value", "");
                    string type = inputParams.GetItemString(0, "code_type", "");
                    string value2 = ParsovaniCarovehoKoduCwl.GetCodePart(type, id, SwiftDimension.pictures, Sklad);

                    Input input2 = (Input)dic["input_box"];
                    input2.Text = value2;

                    if (string.IsNullOrWhiteSpace(value2))
                        break;

                    SelectForm select2 = _VyberZasilky(value2);
                    int value3 = select2.Value(out _);
                    if (value3 > 0)
                        _PridejZasilku(value3);
                    else
                        newForm = select2;

                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// Přidá zásilku do seznamu.
        /// </summary>
        void _PridejZasilku(int zasilka)
        {
            // The list is created on first use. A record already in the list is reported as
            // GatWMS022817 with its reference. UpdateDokladu stores the list before the tabs are
            // reloaded.
            PodrizenaBaleni = PodrizenaBaleni ?? new Int32Array();

            if (PodrizenaBaleni.Contains(zasilka))
                Message.Error("GatWMS022817", SqlSelect.GetReference(zasilka));

            PodrizenaBaleni.Add(zasilka);

            UpdateDokladu();
            ReLoadSelectedPage();
        }

        /// <summary>
        /// Odebere zásilku ze seznamu.
        /// </summary>
        void _OdeberZasilku(int zasilka)
        {
            // The document is updated only when the record was in the list, but the page is
            // reloaded in either case.
            if (PodrizenaBaleni.Contains(zasilka))
            {
                PodrizenaBaleni.Remove(zasilka);
                UpdateDokladu();
            }

            ReLoadSelectedPage();
        }

        /// <summary>
        /// Universal acepting events of the MESSAGE box
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                // Unless a new document was requested, the chosen value becomes WmsDoklad. For an
                // existing document the transport-type picker then skips itself and goes straight
                // to BeforeNewWmsDocument.
                case "SelectRozpracovane":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        if (!inputParams.GetBoolean("new", false))
                            WmsDoklad = inputParams.GetInt32("value", 0);

                        newForm = _VyberDruhuPrepravy();
                    }
                    else
                        closed = true;

                    break;

                case "VyberDruhuPrepravy":

                    // Nebude-li vybrána žádná hodnota, formulář se uzavře.
                    if (inputParams.GetBoolean("canceled", false))
                    {
                        closed = true;
                        break;
                    }

                    // Jinak pokračuj založením dokladu.
                    DruhPrepravy = inputParams.GetInt32("value", 0);
                    newForm = BeforeNewWmsDocument();

                    break;
                case "VyberZasilky":

                    // A non-canceled value is added through _PridejZasilku, which also reports
                    // duplicates.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int zasilka = inputParams.GetInt32("value", 0);
                        _PridejZasilku(zasilka);
                    }

                    break;

                case "SmazaniPolozky":

                    var answer = inputParams["answer"];

                    // Yes and ok remove the record stored in FlowValues. No, cancel and any other
                    // answer leave the list unchanged.
                    switch (answer as string)
                    {
                        case "yes":
                        case "ok":
                            int zasilka = Convert.ToInt32(FlowValues["zasilkaSmazat"]);
                            _OdeberZasilku(zasilka);
                            break;

                        case "no":
                        case "cancel":
                            break;
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// A final check before the end, add a new form.
        /// </summary>
        protected override SwiftForm RealizeCheck()
        {
            SwiftForm sf = null;

            // With kontrola_nalozeni set to A (the default), the planned tab is reloaded, and any
            // remaining row is reported as GatWMS023365 before RealizeCheckReturn runs.
            if (_planovaneZasilky != null && GetParametr("kontrola_nalozeni", "A") == "A")
            {
                _planovaneZasilky.Browse.LoadData();
                if (_planovaneZasilky.Browse.DataStore.RowCount() > 0)
                    Message.Error("GatWMS023365");
            }

            sf = RealizeCheckReturn();

            return sf;
        }

        public override string Title
        {
            get
            {
                // When the transport type is set, its reference is appended; for example, _title
                // is followed by a space and the reference in parentheses.
                string s = _title;

                if (DruhPrepravy.HasValue && DruhPrepravy.Value > 0)
                    s += " (" + Noris.Srv.SqlSelect.GetReference(DruhPrepravy.Value) + ")";

                return s;
            }
            set
            {
                _title = value;
            }
        }
    }
}
