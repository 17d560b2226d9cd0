/*
 * Checks items of a WMS document that is tied to a cart held in Umisteni1. When a new document is
 * created, the cart is chosen first, then the base creates the document. The user scans or types a
 * batch or serial number. _NactiPolozku finds it among the items already saved on the document or
 * in the "to check" browse, loads the stock item, and sets _polozkaWms, _polozkaPrj and _isVC.
 * _SaveForm writes these into a WMS item, and _ResetForm clears them for the next scan.
 * Realization requires the "to check" and "KO" browses to be empty, then asks for a target
 * position stored in Umisteni2.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Swift;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    [Serializable()]
    public class F22114 : FDoklad
    {
        /// <summary>
        /// Controls and the three tab pages are created with the object and reused each time
        /// Finalizace builds the form.
        /// </summary>
        Label _zboziLabel = new Label("");
        Input _inputIdentifikator;
        Input _inputPocet;
        Button _btnOk = new Button("BUT_ok", Message.GetMessage("GatWMS023036"));
        Button _btnCancel = new Button("BUT_cancel", Noris.Message.GetMessage("GatWMS023118"));
        TabPage _pageKeKontrole = new TabPage("Ke kontrole", true);
        TabPage _pageKontrolaOK = new TabPage("Kontrola OK", true);
        TabPage _pageKontrolaKO = new TabPage("Kontrola KO", true);

        /// <summary>
        /// _polozkaWms is an item already saved on the document (0 means a new one is created),
        /// _polozkaPrj is the stock item it refers to, and _isVC marks serial-tracked goods.
        /// </summary>
        int _polozkaWms;
        int _polozkaPrj;
        bool _isVC;

        public F22114(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        public override KeyValueList FuserData()
        {
            var userData = base.FuserData();
            // The cart is added as "vozik" to the user data used by the browses and selections of
            // this function.
            userData.Reset("vozik", Umisteni1);
            return userData;
        }

        protected override SwiftForm BeforeNewWmsDocument()
        {
            SwiftForm result = null;
            // The cart is chosen only while no document exists. Otherwise, or when no form was
            // made, the base step runs.
            if (WmsDoklad == 0)
            {
                // Spouští se jen při zakládání dokladu
                SelectForm.Config config = new SelectForm.Config(
                    "2VV_vyber_voziku",
                    SelectForm.ButtonsEnum.OkStorno,
                    true,
                    true,
                    true,
                    Message.GetMessage("GatWMS023119"));
                config.UserData = FuserData();
                result = new SelectForm(this.Sklad, this.Uzivatel, "vyber_voziku", config);
            }
            if (result == null) result = base.BeforeNewWmsDocument();
            return result;
        }

        private void _CreateBrowses()
        {
            // The three browses share one user data list, so all are filtered by the same document
            // and cart.
            KeyValueList fuserData = FuserData();

            WmsBrowse ccs = new WmsBrowse(
                "browse_ke_kontrole",
                Sklad,
                "2VV_ke_kontrole",
                fuserData);
            ccs.EnableSelecting = false;
            _pageKeKontrole.AddBrowse(ccs);

            WmsBrowse ccs2 = new WmsBrowse(
                "browse_kontrola_ok",
                Sklad,
                "2VV_kontrola_ok",
                fuserData);
            ccs2.EnableSelecting = false;
            _pageKontrolaOK.AddBrowse(ccs2);

            WmsBrowse ccs3 = new WmsBrowse(
                "browse_kontrola_ko",
                Sklad,
                "2VV_kontrola_ko",
                fuserData);
            ccs3.EnableSelecting = false;
            _pageKontrolaKO.AddBrowse(ccs3);

            TabControl.SelectedIndex = 0;
        }

        protected override void Finalizace()
        {
            MakePanels(true);

            Inputs inputsI = new Inputs(PositionType.Vertical);
            _inputIdentifikator = new Input("input_identifikator");
            // Typing raises input_changed, which ZpracujUdalostBody turns into an item lookup.
            _inputIdentifikator.TriggerInputChanged = true;
            _inputIdentifikator.ClearButton = true;
            inputsI.AddChildControl(_inputIdentifikator);
            Head.AddChildControl(inputsI);

            _zboziLabel.Bold = true;
            Head.AddChildControl(_zboziLabel);

            Inputs inputsP = new Inputs(PositionType.Horizontal,30);
            _inputPocet = new Input("input_pocet");
            _inputPocet.TriggerInputChanged = true;
            _inputPocet.Label = "Počet";
            // Quantity and both buttons stay disabled until _NactiPolozku has loaded an item.
            _inputPocet.Enabled = false;
            inputsP.AddChildControl(_inputPocet);
            Head.AddChildControl(inputsP);

            var buttons = new Buttons();
            _btnOk.Enabled = false;
            _btnCancel.Enabled = false;
            buttons.AddChildControl(_btnOk);
            buttons.AddChildControl(_btnCancel);
            Head.AddChildControl(buttons);

            TabControl.AddChildControl(_pageKeKontrole);
            TabControl.AddChildControl(_pageKontrolaOK);
            TabControl.AddChildControl(_pageKontrolaKO);

            // The browses are created only once a document exists. With WmsDoklad 0 the tab pages
            // have no browse.
            if (WmsDoklad > 0) _CreateBrowses();
            _ResetForm();
            ReLoadSelectedPage();
        }

        public override string Title
        {
            // The cart reference prefixes the title. For example, reference R and title T give
            // "(R) T".
            get { return "(" + SqlSelect.GetReference(Umisteni1) + ") " + _title; }
            set { _title = value; }
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // The identifier from typing or scanning is kept in this local and loaded after the
            // switch, only when it is non-empty.
            string identifikator = "";
            switch (udalost)
            {
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_identifikator":
                                identifikator = _inputIdentifikator.Text;
                            break;
                        // Changing the quantity saves the item at once and returns the form to the
                        // scanning state.
                        case "input_pocet":
                            _SaveForm();
                            _ResetForm();
                            break;
                    }
                    break;
                case SwiftEvent.code_scanned:
                    string codeValue = inputParams.GetItemString(0, "code_value", "");
                    string codeType = inputParams.GetItemString(0, "code_type", "");
                    // Only the batch-number part of the scanned code is used. It is also shown in
                    // the identifier input.
                    identifikator = ParsovaniCarovehoKoduCwl.GetCodePart(codeType, codeValue, SwiftDimension.sdBatchNumber, Sklad, Caller.Cowley);
                    _inputIdentifikator.Text = identifikator;
                    break;
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_ok":
                            _SaveForm();
                            _ResetForm();
                            break;
                        case "BUT_cancel":
                            // Cancel only resets, so nothing is written.
                            _ResetForm();
                            break;
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic,  inputParams, ref outputParams, ref newForm);
                    break;
            }
            // ReLoadSelectedPage runs after every event, so the visible browse reflects any save.
            if (!string.IsNullOrEmpty(identifikator)) _NactiPolozku(identifikator);
            ReLoadSelectedPage();
        }

        private void _ResetForm()
        {
            _inputIdentifikator.Enabled = true;
            _inputPocet.Enabled = false;
            // Scanning is turned back on; _NactiPolozku turns it off while an item waits for
            // confirmation.
            TriggerCodeScanned = true;
            _btnCancel.Enabled = false;
            _btnOk.Enabled = false;
            _inputIdentifikator.Text = "";
            _inputPocet.Text = "";
            _zboziLabel.Text = "";
            // The item identifiers are cleared so the next save cannot update the previous item.
            _polozkaWms = 0;
            _polozkaPrj = 0;
            _isVC = false;
            FocusedObject = _inputIdentifikator;
        }

        private void _SaveForm()
        {
            decimal pocet = 0m;
            try
            {
                // Only a FormatException is caught and reported. Other exceptions from Convert,
                // such as OverflowException, pass up.
                pocet = Convert.ToDecimal(_inputPocet.Text);
            }
            catch (FormatException)
            {
                Message.Error("GatWMS023120");
            }

            using (INrsInstance pUpd = NrsInstance.GetInstance(22265, 22164))
            {
                // A known item is loaded and updated in place. Otherwise a new row is linked to
                // this document with type "I" and the stock item.
                if (_polozkaWms != 0) pUpd.Retrieve(_polozkaWms);
                else
                {
                    pUpd.Reset();
                    pUpd.DataContainer.SetRelation(pUpd.Master, 0, "wms_doklad", WmsDoklad);
                    pUpd.DataContainer.SetItem(pUpd.Master, 0, "typ", "I");
                    pUpd.DataContainer.SetItem(pUpd.Master, 0, "podklad_polozka", _polozkaPrj);
                }

                pUpd.DataContainer.SetItem(pUpd.Master, 0, "pocet", pocet);
                // The identifier goes into the serial-number column for serial-tracked goods and
                // into the batch column otherwise.
                if (_isVC) pUpd.DataContainer.SetItem(pUpd.Master, 0, "vyrobni_cislo", _inputIdentifikator.Text);
                else       pUpd.DataContainer.SetItem(pUpd.Master, 0, "vyrobni_sarze", _inputIdentifikator.Text);
                pUpd.Update();
            }
        }

        protected override SwiftForm RealizeCheck()
        {
            SwiftForm result = null;

            // Both browses are reloaded first, so the row counts reflect the current data rather
            // than what was last shown.
            _pageKeKontrole.Browse.LoadData();
            if (_pageKeKontrole.Browse.DataStore.RowCount() > 0) Message.Error("GatWMS023121");

            _pageKontrolaKO.Browse.LoadData();
            if (_pageKontrolaKO.Browse.DataStore.RowCount() > 0) Message.Error("GatWMS023122");

            SelectForm.Config config = new SelectForm.Config(
                "pozice_sklad",
                SelectForm.ButtonsEnum.OkStorno,
                true,
                true,
                true,
                Message.GetMessage("GatWMS023123"));
            config.UserData = FuserData();

            // The target position is chosen in a form; its answer arrives in
            // CloseDialog_ComeBackEvent under "VyberPrijmovePozice".
            result = new SelectForm(Sklad, Uzivatel, "VyberPrijmovePozice", config);
            if (result == null) result = RealizeCheckReturn();
            return result;
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                // Cancel closes the function. Otherwise the chosen cart is stored and the base
                // continues as "NewWMSDocument", creating the document.
                case "vyber_voziku":
                    //Nastaveno tlačítko storno
                    if (inputParams.GetBoolean("canceled", false))
                    {
                        closed = true;
                    }
                    else
                    {
                        Umisteni1 = inputParams.GetInt32("value", 0);
                        base.ZpracujUdalostComeBack("NewWMSDocument", ref closed, dic, inputParams, ref newForm);
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        protected override void CloseDialog_ComeBackEvent(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            // closed is set before the switch, so the position branch leaves it true whether or
            // not a position was chosen.
            closed = true;
            switch (flowKey)
            {
                case "VyberPrijmovePozice":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int returnValue = inputParams.GetInt32("value", 0);
                        // Only a positive position is stored in Umisteni2 and leads on to
                        // RealizeCheckReturn.
                        if (returnValue > 0)
                        {
                            Umisteni2 = returnValue;
                            newForm = RealizeCheckReturn();
                        }
                    }
                    else
                    {
                        closed = true;
                    }
                    break;
                default:
                    base.CloseDialog_ComeBackEvent(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        protected override bool ShowStornoOnClosing()
        {
            return true;
        }

        private void _NactiPolozku(string identifikator)
        {
            int nalezenoSarze = -1;
            int nalezenoVC = 0;
            // Ověř jestli jsem tuto položku nenačetl
            string sql = $"\r\nSELECT wp.cislo_nonsubjektu, wp.podklad_polozka, wp.vyrobni_sarze, wp.vyrobni_cislo\r\nFROM lcs.wms_polozka_22 wp\r\nWHERE wp.wms_doklad = {WmsDoklad.ToSql()} and {identifikator.ToSql()} in (wp.vyrobni_sarze, wp.vyrobni_cislo)\r\n";
            Datastore ds = SqlSelect.RetrieveDatastore(sql);

            if (ds.RowCount() > 0)
            {
                // A match with a serial number raises an error. A batch match only warns and takes
                // over its identifiers, so saving updates that row.
                if (!string.IsNullOrEmpty(ds.GetItemString(0, "vyrobni_cislo"))) Message.Error("Výrobní číslo '%0' bylo již jednou načteno.", identifikator);
                Message.Warning(Message.GetMessage("GatWMS023124", identifikator));
                _polozkaWms = ds.GetItemInt32(0, 0);
                _polozkaPrj = ds.GetItemInt32(0, 1);
            }
            else
            {
                // Retrieve Ke kontrole
                _pageKeKontrole.Browse.LoadData();
                // FindRow returns a negative index when nothing matches. A serial-number match is
                // used in preference to a batch match.
                nalezenoSarze = _pageKeKontrole.Browse.DataStore.FindRow("Šarže=" + Format.ToDataExpression(identifikator));
                nalezenoVC = _pageKeKontrole.Browse.DataStore.FindRow("VČ=" + Format.ToDataExpression(identifikator));
                if (nalezenoSarze < 0 && nalezenoVC < 0) Message.Error("GatWMS023125", identifikator);
                else if (nalezenoVC >= 0) _polozkaPrj = _pageKeKontrole.Browse.DataStore.GetItemInt32(nalezenoVC, "cislo_objektu");
                else _polozkaPrj = _pageKeKontrole.Browse.DataStore.GetItemInt32(nalezenoSarze, "cislo_objektu");
            }

            // The stock item is loaded together with its goods card reference and name; exactly
            // one row is expected.
            sql = $"SELECT p.zdroj, p.pocet, kks.reference_subjektu kks_refer, kks.nazev_subjektu kks_nazev, p.vyrobni_cislo, p.vyrobek\r\nFROM lcs.sk_polozka p \r\nJOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj\r\nWHERE p.cislo_objektu = {_polozkaPrj.ToSql()}";
            ds = SqlSelect.RetrieveDatastore(sql);
            if (ds.RowCount() != 1) Message.Error("GatWMS023126");

            // A positive vyrobek marks the item as serial-tracked. For example, vyrobek 5 gives
            // _isVC true and a fixed quantity of 1.
            _isVC = ds.GetItemInt32(0, "vyrobek", 0) > 0;
            // A serial-tracked item found only via the batch column is rejected, whatever row
            // matched.
            if (_isVC && nalezenoSarze >= 0 && nalezenoVC < 0) Message.Error("Položka musí být načtena skrze výrobní číslo.");
     
            // The label shows reference and name separated by " : ".
            _zboziLabel.Text = ds.GetItemString(0, "kks_refer") + " : " + ds.GetItemString(0, "kks_nazev");

            // Serial-tracked items are fixed at one piece. Others start with the stock quantity,
            // which the user may change.
            if (_isVC)
            {
                _inputPocet.Text = "1";
                _inputPocet.Enabled = false;
            }
            else
            {
                _inputPocet.Text = ds.GetItemDecimal(0, "pocet").ToString();
                _inputPocet.Enabled = true;
            }

            // The form moves to the confirmation state: the buttons are enabled, and identifier
            // input and scanning are off until _ResetForm.
            _btnCancel.Enabled = true;
            _btnOk.Enabled = true;
            _inputIdentifikator.Enabled = false;
            TriggerCodeScanned = false;
            FocusedObject = _btnOk;
        }
    }
}
