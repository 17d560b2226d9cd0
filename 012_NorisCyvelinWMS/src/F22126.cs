/*
 * Runs a handheld physical inventory screen in which the user chooses an inventory document if
 * none is set, scans a storage position and then scans goods at that position. Each goods scan
 * creates a line in lcs.wms_polozka_22 with quantity 1 at the current position, and the quantity
 * input then writes edits straight back to that line. The fields _pozice, _polozka and
 * _implicitniPozice carry the current position, the current line and the goods' default position
 * between events. ReLoadSelectedPage rebuilds the labels and browse user data from those fields
 * after every change. The order of calls is Start, then the SelectPodklad comeback when needed,
 * then Finalizace to build the controls, then the event handlers.
 */
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Fyzická inventura
    /// </summary>
    [Serializable]
    public class F22126 : FDoklad
    {
        // fields -------------------------------------------
        private int _pozice = 0;
        /// <summary>
        /// Default position of the current line's goods, from
        /// WmsGlobals.GetImplicitniUmisteniZbozi; 0 means none is set, and it is compared with
        /// _pozice to colour the row label.
        /// </summary>
        private int _implicitniPozice = 0;
        /// <summary>
        /// Record number of the line currently shown; 0 means no line, which keeps the quantity
        /// input hidden.
        /// </summary>
        private int _polozka = 0;

        /// <summary>
        /// Receives both typed and scanned codes; its text is resolved first as a position and only
        /// then as goods.
        /// </summary>
        private Input _inputBox;
        /// <summary>
        /// Page 0 lists the loaded lines and allows row selection, while page 1 lists the findings
        /// at the current position.
        /// </summary>
        private TabPage _page0;
        private TabPage _page1;

        private Label _radekLabel;
        private Label _zboziLabel;
        private Label _nazevLabel;

        /// <summary>
        /// Each change to this input is written immediately into the current line's pocet_jednotka.
        /// </summary>
        private Input _pocetInput;

        /// <summary>
        /// Column of lcs.misto that a scanned position is matched against; Start switches it to
        /// nazev_subjektu when the parameter identifikator_pozice is "N", and it is concatenated
        /// into the lookup SQL.
        /// </summary>
        private string _identifikatorPozice = "reference_subjektu";

        // ctor -------------------------------------------
        public F22126(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        //overrides ----------------------------------------

        protected override bool HledatRozpracovane()
        {
            return true;
        }

        /// <summary>
        /// 1) Výběr kola inventury (pokud není přednastaveno)
        /// </summary>
        /// <returns></returns>
        protected override SwiftForm Start()
        {
            SwiftForm form = null;
            // Defaults to round 1 when the parameter is absent; a non-numeric value makes
            // Convert.ToInt32 throw a FormatException.
            Kolo = Convert.ToInt32(GetParametr("kolo_inventury", "1"));
            if (this.GetParametr("identifikator_pozice", "R") == "N")
                _identifikatorPozice = "nazev_subjektu";
            // Position, default position and line are cleared so that the screen opens with
            // nothing scanned.
            _pozice = 0;
            _implicitniPozice = 0;
            _polozka = 0;
            // Without an inventory document a "SelectPodklad" dialog is returned first; its result
            // comes back through ZpracujUdalostComeBack, which sets Podklad and the warehouse
            // before calling base.Start.
            if (WmsDoklad == 0)
            {
                SelectForm.Config config = new SelectForm.Config("select_podklad", SelectForm.ButtonsEnum.OkStorno, true, true, true, "Výběr invnetury") { UserData = FuserData() };
                form = new SelectForm(Sklad, Uzivatel, "SelectPodklad", config);
            }
            if (form == null)
            {
                form = base.Start();
            }
            return form;
        }

        /// <summary>
        /// Builds the head area (input box, three labels, quantity input) and two tab pages, then
        /// calls GenerujInfoZalozky(4, 6) and does a first refresh. The userData taken here holds
        /// misto = 0; ReLoadSelectedPage later replaces it on the selected browse.
        /// </summary>
        protected override void Finalizace()
        {
            this.MakePanels(true);
            KeyValueList userData = FuserData();

            Inputs inputs = new Inputs(PositionType.Dock);
            this._inputBox = new Input("input_box")
            {
                TriggerInputChanged = true,
                ClearButton = true,
                SelectAll = true
            };
            inputs.AddChildControl(_inputBox);
            Head.AddChildControl(inputs);
            _radekLabel = new Label("radek", "")
            {
                TextColor = Color.Blue,
                Bold = true
            };
            Head.AddChildControl(_radekLabel);
            _zboziLabel = new Label("zbozi", "Zboží")
            {
                TextColor = Color.DarkRed,
                Bold = true
            };
            Head.AddChildControl(_zboziLabel);
            _nazevLabel = new Label("nazev", "Název")
            {
                TextColor = Color.DarkRed
            };
            Head.AddChildControl(_nazevLabel);

            Inputs inputs1 = new Inputs(PositionType.Left, 30);
            _pocetInput = new Input("pocet", "Počet")
            {
                LabelColor = Color.DarkGreen,
                TriggerInputChanged = true
            };
            inputs1.AddChildControl(_pocetInput);
            Head.AddChildControl(inputs1);

            // Selecting a row here raises row_selected, which ZpracujUdalostBody turns into the
            // current line.
            _page0 = new TabPage("Načteno", true);
            var browse_0 = new WmsBrowse("browse_0", this.Sklad, "select_0", userData)
            {
                EnableSelecting = true,
                EnableSorting = false
            };
            _page0.AddBrowse(browse_0);
            TabControl.AddTabPage(_page0);

            // Page 1 allows sorting but not selection; it is added to the tab control again
            // whenever a new position is taken.
            _page1 = new TabPage("Nálezy na pozici", true);
            var browse_1 = new WmsBrowse("browse_1", this.Sklad, "select_1", userData)
            {
                EnableSelecting = false,
                EnableSorting = true
            };
            _page1.AddBrowse(browse_1);
            TabControl.AddTabPage(_page1);

            this.GenerujInfoZalozky(4, 6);

            this.ReLoadSelectedPage();
        }

        /// <summary>
        /// Resets every label to its prompt state, then fills it from _pozice and _polozka.
        /// Example: with a position set and no line, it shows "Pozice: &lt;ref&gt;", makes the
        /// goods prompt visible, keeps the quantity hidden and focuses the input box.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            // smaže vše s info části fromu
            _radekLabel.TextColor = Color.Blue;
            _radekLabel.Text = "Načtěte pozici";
            _zboziLabel.Text = "Načtěte zboží";
            _zboziLabel.Invisible = true;
            _nazevLabel.Invisible = true;
            _pocetInput.Invisible = true;
            Audio = "";
            // doplní
            if (_pozice > 0)
            {
                _radekLabel.Text = "Pozice: " + SqlSelect.GetReference(_pozice);
				_zboziLabel.Invisible = false;
			}
            // The query is built by concatenating _polozka.ToSql().
            if (_polozka > 0)
            {
                // musí se načíst, protože se mohla přijmout z pístrojů
                string sql = "select p.poradi_1, kks.reference_subjektu zbozi_refer, kks.nazev_subjektu zbozi_nazev, p.pocet, mj.reference_subjektu mj_refer\r\n"
                        + "from lcs.wms_polozka_22 p \r\n"
                        + "join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = p.zdroj\r\n"
                        + "join lcs.merna_jednotka mj on mj.cislo_subjektu = p.merna_jednotka\r\n"
                        + "where p.cislo_nonsubjektu = " + _polozka.ToSql();
                var data = sql.RetrieveDatastore();
                if (data.RowCount() > 0)
                {
                    // Prefixes the row number; for example, poradi_1 = 3 and position A-01 give
                    // "Ř. 3  Pozice: A-01".
                    _radekLabel.Text = "Ř. " + data.GetItemInt32(0, "poradi_1") + "  " + _radekLabel.Text;
                    _zboziLabel.Text = data.GetItemString(0, "zbozi_refer");
                    _nazevLabel.Text = data.GetItemString(0, "zbozi_nazev");
                    _nazevLabel.Invisible = false;
                    _pocetInput.Invisible = false;
                    // The format drops trailing zeros and keeps up to six decimals, so 2.500000
                    // shows as "2.5".
                    _pocetInput.Text = data.GetItemDecimal(0, "pocet").ToString("0.######");
                    _pocetInput.Label = "Množství (" + data.GetItemString(0, "mj_refer") + ")";
                    FocusedObject = _pocetInput;
                    // A differing default position is appended and the label turns red; when there
                    // is no default position and a position is set, it reads "Nezadána".
                    if (_implicitniPozice != _pozice)
                    {
                        _radekLabel.Text += " Implic.: " + (_implicitniPozice == 0 ? "Nezadána" : _implicitniPozice.GetReference());
                        _radekLabel.TextColor = Color.Red;
                    }
                    else
                        _radekLabel.TextColor = Color.Green;
                }
                else
					Message.WarningWithContext(22265, 0, _polozka, "GatWMS023326", sql);
			}
            // Focus goes to the quantity only when the line was found; otherwise it returns to the
            // input box.
            if (_pocetInput.Invisible)
                FocusedObject = _inputBox;

            // Only the browse on the currently selected page gets fresh user data, so its misto
            // matches the current _pozice.
            var tp = TabControl.Controls[TabControl.SelectedIndex] as TabPage;
            if (tp != null && tp.Browse != null)
                tp.Browse.BrowseUserData = new SwiftKeyValueList(FuserData());
            base.ReLoadSelectedPage();
        }

        /// <summary>
        /// The warehouse is read from the "sklad" attribute of the chosen podklad record.
        /// </summary>
        protected override void ZmenaSkladuPodlePodkladu(int podklad)
        {
            // find sklad from podklad (zmena v podkladu mění sklad)
            this.Sklad = 455.GetAttributeInt32(podklad, "sklad");
        }

        /// <summary>
        /// Adds the current position under the key "misto", which the browses and the goods
        /// selection dialog receive as user data.
        /// </summary>
        public override KeyValueList FuserData()
        {
            KeyValueList userData = base.FuserData();
            userData.Reset("misto", _pozice);
            return userData;
        }

        public override string Title
        {
            get { return _title + ": " + Sklad.GetReference(); }
        }

        /// <summary>
        /// Offers the end action only when the document has a line with pocet &gt; 0.
        /// </summary>
        protected override bool ShowUkoncitOnClosing()
        {
            return ("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where pocet > 0 and wms_doklad = " + WmsDoklad.ToSql()).GetInt32() > 0;
        }

        protected override bool ShowStornoOnClosing()
        {
            return true;
        }

        /// <summary>
        /// Zpracování FWM událostí
        /// </summary>
        /// <param name="closed">byla ukončena aktivní FWM pracnovní plocha</param>
        /// <param name="udalost">FWM událost</param>
        /// <param name="dic">Dictionary controlů; key = controlId, value = control</param>
        /// <param name="objectId">FWM control, který událost způsobil</param>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // value collects a code from the input box or from a scan; if it stays empty, the
            // lookup after the switch is skipped. cislaParse holds the scanned code type and stays
            // empty for typed input.
            string value = "";
            string cislaParse = "";
            switch (udalost)
            {
                case SwiftEvent.row_selected:
                    // rowEvent zdroje kontextu
                    WmsBrowse b = (WmsBrowse)dic[objectId];
                    bool zpracovano = false;
                    // A non-empty result is the selected line's record number as text.
                    string eventResult = b.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.RowEvent, ref zpracovano);

                    if (!string.IsNullOrEmpty(eventResult))
                    {
                        _polozka = Services.ConvertToInt(eventResult, 0);
                        // The line's umisteni_1 becomes the current position; a warning is shown
                        // only when a different position was already set.
                        int pozice = 22265.GetAttributeInt32(_polozka, "umisteni_1");
                        if (pozice != _pozice)
                        {
                            if (_pozice != 0)
                                Message.Warning("Pozor, došlo ke změně kontrolované pozice.");
                            _pozice = pozice;
                            TabControl.AddTabPage(_page1);
                        }
                        _inputBox.Text = "";
                        int zdroj = 22265.GetAttributeInt32(_polozka, "zdroj");
                        // The default position is recomputed for the selected line's goods
                        // (zdroj).
                        _implicitniPozice = WmsGlobals.GetImplicitniUmisteniZbozi(Sklad, zdroj);
                        ReLoadSelectedPage();
                    }
                    break;

                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_box":
                            // Typed text goes on to the position and goods lookup after the
                            // switch.
                            value = _inputBox.Text;
                            break;

                        case "pocet":
                            // A quantity that can't be parsed, or a negative one, ends with an error
                            // message before anything is written to the line.
                            decimal pocet = 0;
                            try
                            {
                                pocet = Services.ConvertToDecimal(_pocetInput.Text);
                            }
                            catch
                            {
                                Message.Error("GatWMS023057", _pocetInput.Text); //Pro zadaný údaj 'Množství' (%0) není možné vypočítat odpovídající hodnotu.
                            }
                            if (pocet < 0) Message.Error("GatWMS023239"); //Záporné množství není přípustné.
                            // The line is retrieved, its pocet_jednotka is set and the line is
                            // saved; the reload that follows shows the value re-read from the
                            // database.
                            using (INrsInstance i = NrsInstance.GetInstance(22265, 22164))
                            {
                                i.Retrieve(_polozka);
                                i.DataContainer.SetItem(i.Master, 0, "pocet_jednotka", pocet);
                                i.Update();
                            }
                            ReLoadSelectedPage();
                            break;
                    }
                    break;

                case SwiftEvent.code_scanned:
                    // The scanned code is mirrored into the input box, and its type is kept for
                    // barcode parsing.
                    value = inputParams.GetItemString(0, "code_value", "");
                    cislaParse = inputParams.GetItemString(0, "code_type", "");
                    _inputBox.Text = value;
                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
            if (!string.IsNullOrEmpty(value))
            {
                // Lookup order: a position in this warehouse, then a position in any warehouse
                // (which is an error), then goods, but only when a position is set. Scanning
                // another warehouse's position label therefore gives the mismatch error and not a
                // goods lookup.
                string sqlString = "select m.cislo_subjektu from lcs.misto m where m.sklad = " + Sklad.ToSql() + " and m." + _identifikatorPozice + " = " + value.ToSql();
                int cisloZdroje = sqlString.GetInt32(0);
                if (cisloZdroje > 0)
                {
                    // A new position clears the line and the default position, then reloads page 1
                    // with the new misto. If findings already exist, a warning is shown and page 1
                    // is selected; otherwise page 0 is selected.
                    this._pozice = cisloZdroje;
                    _polozka = 0;
                    _implicitniPozice = 0;
                    TabControl.AddTabPage(_page1);
                    _page1.Browse.BrowseUserData = new SwiftKeyValueList(FuserData());
                    if (_page1.Browse.LoadData() > 0)
                    {
                        Message.Warning("K zadané pozici '%0' již existují inventurní nálezy.", _pozice.GetReference());
                        TabControl.SelectedIndex = TabControl.Controls.IndexOf(_page1);
                    }
                    else
                        TabControl.SelectedIndex = TabControl.Controls.IndexOf(_page0);
                    ReLoadSelectedPage();
                }
                else
                {
                    // Uses top 1 with no warehouse filter, only to tell a foreign position apart
                    // from an unknown code.
                    sqlString = "select top 1 m.cislo_subjektu from lcs.misto m where m." + _identifikatorPozice + " = " + value.ToSql();
                    cisloZdroje = sqlString.GetInt32(0);
                    if (cisloZdroje > 0)
                        Message.Error("Načtená pozice (%0) neodpovídá inventurovanému skladu.", value);
                    else if (_pozice == 0)
                        Message.Error("Nejdříve je třeba načíst pozici.");
                    else
                    {
                        string code = "";
                        // The goods part is extracted with the scanned code type; a zdroj > 0
                        // means the goods were resolved without a dialog, otherwise the dialog is
                        // returned and its result arrives as the "SelectZbozi" comeback.
                        code = ParsovaniCarovehoKoduCwl.GetCodePart(cislaParse, value, SwiftDimension.Code, Sklad, Caller.Cowley);
                        int zdroj = _SelectZbozi(code, out SelectForm form);
                        if (zdroj > 0)
                        {
                            _polozka = _ZalozPolozku(zdroj); ;
                            ReLoadSelectedPage();
                        }
                        else
                            newForm = form;
                    }
                }
            }
        }

        /// <summary>
        /// Zpracování FWM událostí v metodě, kam návrat z jiného flow
        /// </summary>
        /// <param name="flowKey">idetifikátor flow, do kerého jsem vstoupil</param>
        /// <param name="closed">byla ukončena aktivní FWM pracnovní plocha</param>
        /// <param name="dic">Dictionary controlů; key = controlId, value = control</param>
        /// <param name="inputParams">návratové hodnoty z předchozího flow</param>
        /// <param name="newForm">návrat nového flow</param>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            // Handles results from flows started by Start and _SelectZbozi, matched by their flow
            // keys.
            switch (flowKey)
            {
                case "SelectPodklad":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // The warehouse is changed before base.Start so that the document is
                        // started for the chosen warehouse; cancelling closes the screen.
                        Podklad = inputParams.GetInt32("value", 0);
                        this.ZmenaSkladuPodlePodkladu(Podklad);
                        newForm = base.Start();
                    }
                    else
                        closed = true;
                    break;

                case "SelectZbozi":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // Cancelling the goods selection leaves the current line and position
                        // unchanged.
                        int zdroj = inputParams.GetInt32("value", 0);
                        _polozka = _ZalozPolozku(zdroj);
                        ReLoadSelectedPage();
                    }
                    break;

                case "NavaznaFunkce":
                    closed = true;
                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// Creates a new line of type "K" for the goods at the current position with quantity 1 and
        /// returns its record number. It also sets _implicitniPozice, which ReLoadSelectedPage
        /// uses; a differing default position only causes a warning, and the line is still created.
        /// </summary>
        protected int _ZalozPolozku(int zdroj)
        {
            _implicitniPozice = WmsGlobals.GetImplicitniUmisteniZbozi(Sklad, zdroj);
            if (_implicitniPozice != _pozice)
                Message.Warning("Implicitní pozice zboží (%0) se liší od právě kontrolované pozice (%1).", _implicitniPozice == 0 ? "Nezadána" :_implicitniPozice.GetReference(), _pozice.GetReference());

            using (INrsInstance i = NrsInstance.GetInstance(22265, 22164))
            {
                i.Reset();
                i.DataContainer.SetRelation(i.Master, 0, "wms_doklad", WmsDoklad);
                i.DataContainer.SetItem(i.Master, 0, "typ", "K");
                i.DataContainer.SetRelation(i.Master, 0, "zdroj", zdroj);
                i.DataContainer.SetItem(i.Master, 0, "pocet_jednotka", 1);
                i.DataContainer.SetRelation(i.Master, 0, "umisteni_1", _pozice);
                i.Update();
                return i.RecordNumber;
            }
        }

        /// <summary>
        /// Configures the "get_zbozi_zdroj" selection with the parsed code as its reference; an
        /// empty code always shows the dialog. The caller treats a result &gt; 0 as resolved and
        /// otherwise shows selectForm; the read barcode is discarded.
        /// </summary>
        protected int _SelectZbozi(string kontextRefer, out SelectForm selectForm)
        {
            selectForm = null;
            SelectForm.Config c2 = new SelectForm.Config
            {
                Reference = kontextRefer,
                AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.Code,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                
                UserData = FuserData(),
                Nadpis = Message.GetMessage("GatWMS022782"), // výběr kmenové karty skladu
                Code = "get_zbozi_zdroj"
            };
            // The flow key "SelectZbozi" matches the case in ZpracujUdalostComeBack that creates
            // the line from the chosen goods.
            selectForm = new SelectForm(Sklad, Uzivatel, "SelectZbozi", c2) { Audio = "Warning" };
            string barCode;
            return selectForm.Value(out barCode);
        }
    }
}
