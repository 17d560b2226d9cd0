/*
 * Drives a mobile WMS screen that books finished output of one production order, one scanned
 * package at a time. Start and AfterNewWmsDocument choose the production order and load its stock,
 * item and batch into fields. ZpracujUdalostBody stores the scanned package and the entered
 * quantity in fields, and ReLoadSelectedPage shows or enables controls from those same fields. On
 * OK or VIP, _SaveData checks the package again, writes an operation realization, a warehouse
 * receipt and a WMS item, and clears the package fields. It then starts a chain of optional WMS
 * functions; each returns through ZpracujUdalostComeBack with a flow key, which triggers the next
 * step.
 */
namespace Noris.Cyvelin.WMS
{
    #region Using
    using Noris.LCS.PrimaryVATDocument;
    using Noris.LCS.Warehouse;
    using Noris.Repo;
    using Noris.Srv;
    using Swift;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    #endregion

    #region Using Services
    #endregion

    /// <summary>
    /// Dokumet pro WMS
    /// </summary>
    [Serializable]
    public class F22134 : FDoklad
    {
        #region Privates
        /// <summary>
        /// Production order record number, taken from VyrobniPrikazy[0] in AfterNewWmsDocument;
        /// while it is 0, ReLoadSelectedPage shows only the error label and no input.
        /// </summary>
        private int _vp = 0;
        /// <summary>
        /// Record number of the operation realization written by the last _SaveData; it is not
        /// cleared with the package fields, so _VykazPrace can still pass it in its context when
        /// the flow comes back from the print function.
        /// </summary>
        private int _odvedeni = 0;
        /// <summary>
        /// Item (source) of the production order, read in AfterNewWmsDocument and used for the item
        /// label, the receipt entry and the WMS item.
        /// </summary>
        private int _zbozi = 0;
        /// <summary>
        /// Batch bound to the production order, set only when its stock record tracks batches;
        /// _SaveData uses the package's own batch instead when the package already has stock on a
        /// breakdown row.
        /// </summary>
        private int _sarze = 0;
        /// <summary>
        /// Package record number, set after a scanned code is found and checked by _KontrolaBalení;
        /// a non-zero value reveals the quantity input, and _SaveData resets it to 0.
        /// </summary>
        private int _baleni = 0;
        /// <summary>
        /// Packaging chosen for the current package, either its primarni_obal or the value returned
        /// by the SelectObal dialog; 0 shows "Obal: Není zadán".
        /// </summary>
        private int _obal = 0;

        //Primární obal načteného balení; pokud je > 0, výběr obalu se přeskočí a obal balení se nepřepisuje.
        private int _primarni_obal = 0;
        /// <summary>
        /// Quantity parsed by _NactiHmotnost; it must be above 0 before OK and VIP are enabled, and
        /// it is reset to 0 on each new package scan and after saving.
        /// </summary>
        private decimal _hmotnost = 0;
        /// <summary>
        /// Set by the VIP button just before saving; it is written to the package as
        /// nedokoncena_vyroba "A", makes _NoveBaleni skip its function, and _Ukoncit clears it.
        /// </summary>
        private bool _nedokoncenaVyroba = false;

        /// <summary>
        /// Controls are created once per instance and reused; ReLoadSelectedPage resets their text
        /// and visibility on every redraw instead of recreating them.
        /// </summary>
        private Label _errorLabel = new Label(Color.Red, false);
        private Label _vpLabel = new Label(Color.DarkRed, false);
        private Label _zboziLabel = new Label(Color.DarkGreen, false);
        private Label _obalLabel = new Label(Color.Blue, false);

        /// <summary>
        /// An input_changed event for this field is answered with an error in ZpracujUdalostBody,
        /// so a package can only arrive through a barcode scan while this field has focus.
        /// </summary>
        private Input _baleniInput = new Input("input_baleni", "ID Balení") { ClearButton = true, TriggerInputChanged = true };
        /// <summary>
        /// Typed text reaches _NactiHmotnost through input_changed; when the text is empty,
        /// ZpracujUdalostBody uses the input's Placeholder instead.
        /// </summary>
        private Input _hmotnostInput = new Input("input_hmotnost", "Hmotnost") { ClearButton = true, TriggerInputChanged = true };

        /// <summary>
        /// The ids "BUT_OK" and "BUT_VIP" are the keys matched in ZpracujUdalostBody; both buttons
        /// save, and the second one also marks the package as unfinished production.
        /// </summary>
        private Button _btnOK = new Button("BUT_OK", "OK");
        private Button _btnVIP = new Button("BUT_VIP", "Nedokončená výroba");

        /// <summary>
        /// Tab that holds the "browse_0" list; Finalizace adds it unless parameter zalozka_0 is
        /// "NO".
        /// </summary>
        private TabPage _nactenoTabPage = new TabPage("Načteno", true);
        #endregion
        #region class F22134: A6-activities
        //  **********************  C l a s s    F 2 2 1 3 4  **********************
        /// <summary>
        /// Synchronizovaný dokument pro WMS mezi mobilem a APP serverem.
        /// </summary>

        public F22134(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }


        /// <summary>
        /// Hledat rozpracované doklady
        /// </summary>
        protected override bool HledatRozpracovane()
        {
            // Always true, so the base class searches for documents still in progress.
            return true;
        }

        /// <summary>
        /// Vrací uživatelská data jako <see cref="KeyValueList"/>
        /// </summary>
        /// <returns></returns>
        public override KeyValueList FuserData()
        {
            // Extends the base user data with the production order, item and package; the browse
            // in Finalizace receives this list, and the SelectObal query uses :vyrobni_prikaz, the
            // same key set here.
            KeyValueList result = base.FuserData();

            // Values are read when the method is called, so a list taken before
            // AfterNewWmsDocument holds 0 for all three.
            result.Reset("vyrobni_prikaz", _vp);
            result.Reset("zbozi", _zbozi);
            result.Reset("baleni", _baleni);

            return result;
        }

        /// <summary>
        /// Start
        /// </summary>
        protected override SwiftForm Start()
        {
            SwiftForm result = null;

            Int32Array rows;
            // When no WMS document exists yet and exactly one production order is related to the
            // user as active, that order becomes VyrobniPrikazy; with zero or several matches
            // VyrobniPrikazy keeps whatever the base class set.
            if (this.WmsDoklad == 0 && 1 == SqlSelect.GetRecordsForRelation((int)PrgCodeEnum.R_EXTSTORAGE_ACTIVEWMSPO, this.Uzivatel, RelationSide.DYNAMIC_RELATION_SIDE_PARENT, out rows))
                this.VyrobniPrikazy = rows;

            // result is still null at this point, so control always passes to
            // BeforeNewWmsDocument, which its documentation says is followed by
            // AfterNewWmsDocument.
            if (result == null)
                result = this.BeforeNewWmsDocument();
         
             return result;
        }


        /// <summary>
        /// Metoda se volá <b>PO</b> <see cref="FDoklad.BeforeNewWmsDocument()"/>
        /// resp. po dialogu (scénáři) <see cref="SelectingNewWmsDocumentForm"/>
        /// </summary>
        /// <param name="newWmsDocument"></param>
        /// <returns></returns>
        protected override SwiftForm AfterNewWmsDocument(bool newWmsDocument)
        {
            // Only the first production order is used; with an empty list _vp stays 0 and the
            // screen later shows "Není přihlášen výrobní příkaz."
            if (this.VyrobniPrikazy.Count > 0)
            {
                _vp = this.VyrobniPrikazy[0];
                string sql =
@"select po.stock, po.source, ss.sledovat_sarze
from lcs.product_order po
join lcs.stav_sk ss on ss.sklad = po.stock and ss.zdroj = po.source
where po.cislo_subjektu = " + Format.ToSql(_vp);

                // One row is expected for the production order; columns are read from row 0, with
                // 0 or "N" passed as defaults.
                Datastore dtsVp = SqlSelect.RetrieveDatastore(sql);

                int sklad = dtsVp.GetItemInt32(0, "stock", 0);
                // The receipt in _SaveData goes to the order's stock, so that stock has to match
                // the warehouse this screen runs for.
                if (sklad != this.Sklad)
                    Message.ErrorWithContext(
                        (int)PrgCodeEnum.R_PRODUCT_ORDER,
                        0,
                        _vp,
                        "VP %0: Sklad pro odvedení (%1) se liší od aktuálního skladu (%2).",
                        SqlSelect.GetReference(_vp),
                        SqlSelect.GetReference(sklad),
                        SqlSelect.GetReference(this.Sklad));

                _zbozi = dtsVp.GetItemInt32(0, "source", 0);

                // Batch lookup happens only when stav_sk.sledovat_sarze is "A"; otherwise _sarze
                // stays 0.
                if ("A" == dtsVp.GetItemString(0, "sledovat_sarze", "N"))
                {
                    Int32Array rows;
                    // Exactly one batch-create relation is required; with two, for example, the
                    // message reports 2 as %1.
                    if (1 != SqlSelect.GetRecordsForRelation(
                        (int)PrgCodeEnum.R_PO_BATCHCREATE,
                        _vp,
                        RelationSide.DYNAMIC_RELATION_SIDE_PARENT,
                        out rows))
                        Message.ErrorWithContext(
                            (int)PrgCodeEnum.R_PRODUCT_ORDER,
                            0,
                            _vp,
                            "Výrobní příkaz '%0' nemá navázánu právě jednu (ale %1) šarži.",
                            SqlSelect.GetReference(_vp),
                            rows.Count.ToString());

                    // The single related batch becomes the default batch for packages booked in
                    // _SaveData.
                    _sarze = rows[0];
                }
            }

            // Base handling runs only after the order fields above are filled.
            return base.AfterNewWmsDocument(newWmsDocument);
        }

        /// <summary>
        /// vytvoření formuláře WMS dokladu
        /// </summary>
        protected override void Finalizace()
        {
            // Taken before the controls are built, so the browse receives the order, item and
            // package as they stand at this moment.
            KeyValueList UserData = FuserData();

            // The order of the AddChildControl calls sets the head layout from top to bottom:
            // order label, error, package input, item and packaging labels, quantity input,
            // buttons.
            MakePanels(true);

            Head.AddChildControl(_vpLabel);
            Head.AddChildControl(_errorLabel);

            Inputs inputs = new Inputs(PositionType.Vertical, 60);
            Head.AddChildControl(inputs);

            inputs.AddChildControl(_baleniInput);

            Head.AddChildControl(_zboziLabel);
            Head.AddChildControl(_obalLabel);

            Inputs hmotnostInputs = new Inputs(PositionType.Vertical, 60);
            Head.AddChildControl(hmotnostInputs);
            hmotnostInputs.AddChildControl(_hmotnostInput);

            Buttons buttons = new Buttons();
            Head.AddChildControl(buttons);
            buttons.AddChildControl(_btnOK);
            buttons.AddChildControl(_btnVIP);

            // The VIP button is hidden unless parameter nedokoncena_vyroba is something other than
            // "N"; even when visible, it stays disabled until a quantity is loaded.
            if (this.GetParametr("nedokoncena_vyroba", "N") == "N")
                _btnVIP.Invisible = true;

            // Only the value "NO" suppresses the loaded-items tab; "N" does not.
            if (this.GetParametr("zalozka_0", "") != "NO")
            {
                WmsBrowse browse0 = new WmsBrowse("browse_0", this.Sklad, "select_0", UserData)
                {
                    EnableSelecting = false,
                    EnableSorting = false,
                };

                _nactenoTabPage.AddBrowse(browse0);

                this.TabControl.AddTabPage(_nactenoTabPage);
            }
            // Adds the generic info tabs from the base class before the first redraw.
            GenerujInfoZalozky(4, 6);

            // The first redraw fills labels and visibility from the current fields.
            ReLoadSelectedPage();
        }

        /// <summary>
        /// Překreslení stránky. Metoda je volána po vykonání událostí, které mají vliv na vzhled dokladu, aby se doklad předefinoval.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            // Every redraw starts with all controls cleared, hidden and disabled and then reveals
            // them step by step; each failed check returns early through BaseReLoadSelectedPage,
            // so the controls after it stay hidden.
            _vpLabel.Text = "";
            _vpLabel.Invisible = true;

            _errorLabel.Text = "";
            _errorLabel.Invisible = true;

            _baleniInput.Text = "";
            _baleniInput.Invisible = true;
            _hmotnostInput.Text = "";
            _hmotnostInput.Invisible = true;

            _zboziLabel.Text = "";
            _zboziLabel.Invisible = true;
            _obalLabel.Text = "";
            _obalLabel.Invisible = true;

            _btnOK.Enabled = false;
            _btnVIP.Enabled = false;

            if (_vp == 0)
            {
                _errorLabel.Text = "Není přihlášen výrobní příkaz.";
                _errorLabel.Invisible = false;
                base.BaseReLoadSelectedPage();
                return;
            }

            _vpLabel.Text = "VP: " + SqlSelect.GetReference(_vp);
            _vpLabel.Invisible = false;

            // Only orders in status "N" or "J" accept output; any other status is shown in the
            // error text, and the package input stays hidden.
            string status = SqlSelect.GetAttributeString((int)PrgCodeEnum.R_PRODUCT_ORDER, _vp, "status");

            if (status != "N" && status != "J")
            {
                _errorLabel.Text = "Výrobní příkaz není ve stavu 'N' ani 'J', ale '" + status + "'.";
                _errorLabel.Invisible = false;
                base.BaseReLoadSelectedPage();
                return;
            }

            Int32Array r;

            // When kontrolovat_aktivni_baleni is "A", the order needs exactly one active package
            // relation; zero or two relations block scanning.
            if ("A" == this.GetParametr("kontrolovat_aktivni_baleni", "N") &&
                1 != SqlSelect.GetRecordsForRelation((int)PrgCodeEnum.R_PO_AKTIVEZASILKA, _vp, RelationSide.DYNAMIC_RELATION_SIDE_PARENT, out r))
            {
                _errorLabel.Text = "Výrobní příkaz nemá přiřazené aktivní balení.";
                _errorLabel.Invisible = false;
                base.BaseReLoadSelectedPage();
                return;
            }

            _baleniInput.Invisible = false;

            // Focus decides where a scanned code goes in ZpracujUdalostBody; it moves to the
            // quantity input once a package is loaded and to OK once a quantity exists.
            this.FocusedObject = _baleniInput;

            //Balení je načteno (nastaveno v ZpracujUdalostBody() piv načtení balení)
            if (_baleni > 0)
            {
                // With a package loaded, the input shows its reference so the user sees what was
                // scanned.
                _baleniInput.Text = SqlSelect.GetReference(_baleni);
                string kod;
                string nazev;
                SqlSelect.GetRefName(_zbozi, out kod, out nazev);

                _zboziLabel.Text = kod + " - " + nazev;
                _zboziLabel.Invisible = false;
                _obalLabel.Invisible = false;

                if (_obal > 0)
                {
                    string k;
                    string n;
                    SqlSelect.GetRefName(_obal, out k, out n);

                    _obalLabel.Text = "Obal: " + k + " - " + n;
                }
                else
                {
                    _obalLabel.Text = "Obal: Není zadán";
                }

                _hmotnostInput.Invisible = false;

                this.FocusedObject = _hmotnostInput;

                // OK and VIP are enabled only with a positive quantity; a new scan resets
                // _hmotnost to 0 and disables them again.
                if (_hmotnost > 0)
                {
                    // The format "0.######" prints up to six decimals without trailing zeros, so
                    // 12.500 becomes "12.5".
                    _hmotnostInput.Text = _hmotnost.ToString("0.######");

                    _btnOK.Enabled = true;
                    _btnVIP.Enabled = true;

                    this.FocusedObject = _btnOK;
                }
            }

            // Every path ends with the base redraw, including the early returns above.
            base.BaseReLoadSelectedPage();
        }



        /// <summary>
        /// Pokusí se dohledat balení v aktuálním skladu podle reference
        /// </summary>
        /// <param name="baleni"></param>
        /// <returns></returns>
        private Datastore _KontrolaBalení(int baleni)
        {
            //Balení musí být navázáno na VP
            Int32Array baleni_VP;
            // R_PO_AKTIVEZASILKA lists the order's active packages; this whole check runs both on
            // scan and again inside _SaveData.
            SqlSelect.GetRecordsForRelation((int)PrgCodeEnum.R_PO_AKTIVEZASILKA, _vp, RelationSide.DYNAMIC_RELATION_SIDE_PARENT, out baleni_VP);
            // With one or more active packages the scanned one must be among them. With no
            // active package this check passes and only the check below applies.
            if (baleni_VP.Count > 0 && !baleni_VP.Contains(baleni))
                Message.ErrorWithContext(
                    (int)PrgCodeEnum.R_PACKAGE_WMS,
                    0,
                    baleni,
                    "Načtené balení '%0' se liší od aktivního balení výrobnímu příkazu '%1'.",
                    SqlSelect.GetReference(baleni),
                    SqlSelect.GetReference(_vp));

            //Balení musí být navázáno na VP
            Int32Array baleni_VP_vse;
            // Every package must be among all packages assigned to the order, whether active or
            // not.
            SqlSelect.GetRecordsForRelation((int)PrgCodeEnum.R_PO_ALLZASILKA, _vp, RelationSide.DYNAMIC_RELATION_SIDE_PARENT, out baleni_VP_vse);
            if (!baleni_VP_vse.Contains(baleni))
                Message.ErrorWithContext(
                    (int)PrgCodeEnum.R_PACKAGE_WMS,
                    0,
                    baleni,
                    "Načtené balení '%0' není přiřazeno k výrobnímu příkazu '%1'.",
                    SqlSelect.GetReference(baleni),
                    SqlSelect.GetReference(_vp));

            //Stav je na rozpadu
            DbParameter zasilkaId = new DbParameter("baleni", baleni);
            // Reads breakdown rows with positive stock for the package. A row here means the
            // package already holds unfinished-production stock, and _SaveData takes its quantity,
            // batch and location from that row.
            string sql =
@"select r.cislo_nonsubjektu rozpad
,r.sklad
,r.zdroj
,r.pocet_stav
,r.sarze
,r.umisteni
,wz_uda.nedokoncena_vyroba
from lcs.wms_zasilka_22 wz
join lcs.uda_wms_zasilka_22 wz_uda on wz_uda.cislo_subjektu = wz.cislo_subjektu
join lcs.stav_sk_rozpad r on r.uz_id1 = wz.cislo_subjektu
join lcs.stav_sk ss on ss.cislo_nonsubjektu = r.stav_skladu
where r.pocet_stav > 0 
and wz.cislo_subjektu = @baleni";

            Datastore dts = SqlSelect.RetrieveDatastore(sql, zasilkaId);

            // More than one stocked breakdown row for the package is reported as an error.
            if (dts.RowCount() > 1)
                Message.ErrorWithContext(
                    (int)PrgCodeEnum.R_PACKAGE_WMS,
                    0,
                    baleni,
                    "Načtené balení '%0' je stavem na více rozpadech.",
                    SqlSelect.GetReference(baleni));

            // With one row, the package must be flagged as unfinished production ("A", which is
            // also the default passed for this read), lie in this warehouse and sit on the
            // warehouse's implicit location.
            if (dts.RowCount() == 1)
            {
                bool nedokonceno = ("A" == dts.GetItemString(0, "nedokoncena_vyroba", "A"));
                if (!nedokonceno)
                    Message.ErrorWithContext(
                        (int)PrgCodeEnum.R_PACKAGE_WMS,
                        0,
                        baleni,
                        "Načtené balení '%0' již bylo přijato.",
                        SqlSelect.GetReference(baleni));

                int sklad = dts.GetItemInt32(0, "sklad", 0);
                if (sklad != this.Sklad)
                    Message.ErrorWithContext(
                        (int)PrgCodeEnum.R_PACKAGE_WMS,
                        0,
                        baleni,
                        "Načtené balení NV '%0' se nachází na jiném (%1) než aktuálním (%2) skladu .",
                        SqlSelect.GetReference(baleni),
                        SqlSelect.GetReference(sklad),
                        SqlSelect.GetReference(this.Sklad));

                if (dts.GetItemInt32(0, "umisteni", 0) != WmsGlobals.GetImplicitniUmisteni(this.Sklad))
                    Message.ErrorWithContext(
                        (int)PrgCodeEnum.R_PACKAGE_WMS,
                        0,
                        baleni,
                        "Načtené balení '%0' není na implicitním umístění.",
                        SqlSelect.GetReference(baleni));

                return dts;
            }

            // With no stocked row the package is new, and its stav_zasilky must be 10; the message
            // shows both values through the stav_zasilky_wms edit style.
            int stav_zasilky = SqlSelect.GetAttributeInt32((int)PrgCodeEnum.R_PACKAGE_WMS, baleni, "stav_zasilky");
            if (stav_zasilky != 10)
                Message.ErrorWithContext(
                    (int)PrgCodeEnum.R_PACKAGE_WMS,
                    0,
                    baleni,
                    "Načtené balení '%0' není ve stavu '%1', ale '%2'.",
                    SqlSelect.GetReference(baleni),
                    EditStyles.GetDisplayValue("stav_zasilky_wms", 10),
                    EditStyles.GetDisplayValue("stav_zasilky_wms", stav_zasilky));

            // Returns the empty datastore, so callers tell the two cases apart by RowCount().
            return dts;
        }



        /// <summary>
        /// Událost pro vykonání současné funkce po aktivaci jiné funkce (viz <see cref="FModul.RunWmsFunction(int, int, int, int, Dictionary{KontextKeys, object})"/>)
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            // Each flow key names the function that has just returned, and the handler starts the
            // next step of the chain: print sample, then work report, then new package, then
            // finish.
            switch (flowKey)
            {
                case "FunkceTiskVzorku":
                    newForm = _VykazPrace();
                    // When pouze_jedno_baleni is "A" and the chain ends without a new form, the
                    // document is closed.
                    if (newForm == null && "A" == this.GetParametr("pouze_jedno_baleni", "N"))
                        closed = true;
                    break;

                case "FunkceVykazPrace":
                    newForm = _NoveBaleni();
                    if (newForm == null && "A" == this.GetParametr("pouze_jedno_baleni", "N"))
                        closed = true;
                    break;

                case "FunkceNoveBaleni":
                    newForm = _Ukoncit();
                    if (newForm == null && "A" == this.GetParametr("pouze_jedno_baleni", "N"))
                        closed = true;
                    break;

                case "SelectObal":
                    // A cancelled dialog leaves _obal unchanged, so the label shows "Obal: Není
                    // zadán" when the package had no primary packaging.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        _obal = inputParams.GetInt32("value", 0);
                    }
                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }

            // The screen is redrawn only when it stays open and no other form is shown.
            if (!closed && newForm == null) ReLoadSelectedPage();
        }

        /// <summary>
        /// Provádění všech událost pro záložky: Head, Wav, Tail, Load, Relations. Není přístupné pro záložky FretIn, FretOut.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId
          , Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            
            // Scan and input events only store a code here; the lookups after the switch act on
            // whichever of the two codes was set.
            string kod_zasilky = null;
            string kod_hmotnosti = null;

            switch (udalost)
            {
                case SwiftEvent.button_clicked: // 5
                    switch (objectId)
                    {
                        // The text is parsed again at click time, so a typed value that never went
                        // through input_changed is still used.
                        case "BUT_OK":
                            _NactiHmotnost(_hmotnostInput.Text);
                            newForm = _SaveData();
                            break;
                        case "BUT_VIP":
                            // The flag has to be set before _SaveData, because _SaveData writes it
                            // to the package and _NoveBaleni reads it later in the chain.
                            _nedokoncenaVyroba = true;
                            _NactiHmotnost(_hmotnostInput.Text);
                            newForm = _SaveData();
                            break;
                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }

                    break;

                case SwiftEvent.input_changed: // 7
                    switch (objectId)
                    {
                        case "input_baleni":
                            Message.Error("Balení musí být načteno z čárového kódu.");
                            break;
                        case "input_hmotnost":
                            kod_hmotnosti = _hmotnostInput.Text;
                            break;
                    }

                    break;

                case SwiftEvent.code_scanned: // 8
                    string code_value = inputParams.GetItemString(0, "code_value", "");
                    string code_type = inputParams.GetItemString(0, "code_type", "");

                    // The focused control decides what a scan means: for the package field,
                    // ParsovaniCarovehoKoduCwl extracts the package part of the code; for the
                    // quantity field, the raw code is taken.
                    if (this.FocusedObject == _baleniInput)
                        kod_zasilky = ParsovaniCarovehoKoduCwl.GetCodePart(
                            code_type,
                            code_value,
                            SwiftDimension.WAR,
                            this.Sklad,
                            Caller.Cowley);
                    else if (this.FocusedObject == _hmotnostInput)
                        kod_hmotnosti = code_value;
                    else
                        Message.Error("Vyberte pole pro načtení čárového kódu.");
                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;

            }

            if (kod_zasilky != null)
            {
                // The package is looked up by exact reference; zero or several matches report
                // their count.
                string sql =
@"select cislo_subjektu from lcs.wms_zasilka_22 wz where reference_subjektu = " + Format.ToSql(kod_zasilky);
                
                Int32Array ds;
                SqlSelect.GetInt32Array(sql, out ds);

                if (ds.Count != 1)
                    Message.Error(
                        "Podle načteného kódu (%0) se nepodařilo dohledat právě 1 (ale %1) balení.",
                        kod_zasilky,
                        ds.Count.ToString());

                int baleni_id = ds[0];

                // Validation runs before _baleni, _hmotnost and _obal are assigned.
                this._KontrolaBalení(baleni_id);

                _baleni = baleni_id;
                _hmotnost = 0;
                // The primary packaging fills both _obal and _primarni_obal; when it is 0, the
                // SelectObal dialog opens and its result arrives in ZpracujUdalostComeBack.
                _obal = _primarni_obal = SqlSelect.GetAttributeInt32((int)PrgCodeEnum.R_PACKAGE_WMS, _baleni, "primarni_obal");
                if (_obal == 0)
                    newForm = _SelectObal();
            }

            if (kod_hmotnosti != null)
            {
                // An empty scanned or typed quantity falls back to the Placeholder text when one
                // is set.
                if (kod_hmotnosti == "" && _hmotnostInput.Placeholder != "")
                    kod_hmotnosti = _hmotnostInput.Placeholder;

                //Validace
                _NactiHmotnost(kod_hmotnosti);
            }

            if (!closed && newForm == null)
                this.ReLoadSelectedPage();
        }

        /// <summary>
        /// Closing offers "finish" when the WMS document already has at least one item.
        /// </summary>
        protected override bool ShowUkoncitOnClosing()
            => SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = " 
                + Format.ToSql(this.WmsDoklad), 0) != 0;

        /// <summary>
        /// Closing offers "cancel" only while the document has no item, which is the exact
        /// complement of ShowUkoncitOnClosing.
        /// </summary>
        protected override bool ShowStornoOnClosing()
            => SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = "  
                + Format.ToSql(this.WmsDoklad), 0) == 0; 

        /// <summary>
        /// Titulek dokladu
        /// </summary>
        public override string Title
        {
            // Appends the production order reference to the stored title, so title "T" and order
            // "R1" give "T: R1".
            get { return _title + ": " + SqlSelect.GetReference(_vp); }
            set { _title = value; }
        }
        #endregion

        /// <summary>
        /// Converts a quantity code with Services.ConvertToDecimal and stores the result in
        /// _hmotnost; a failed conversion and a value of zero or less are reported through
        /// Message.Error.
        /// </summary>
        private void _NactiHmotnost(string hmotnostCode)
        {
            decimal? hmotnost = null;

            try
            {
                hmotnost = Services.ConvertToDecimal(hmotnostCode);
            }
            catch
            {
                Message.Error("GatWMS023172", hmotnostCode);
            }

            if (hmotnost <= 0)
                Message.Error("Hmotnost musí být kladné číslo.");

            _hmotnost = (decimal)hmotnost;
        }

        private SwiftForm _SaveData()
        {
            // The requested quantity starts as the full entered amount; batch and location start
            // from the order's batch and the warehouse's implicit location.
            decimal baleni_pozadavek = _hmotnost;
            int baleni_sarze = _sarze;
            int baleni_umisteni = WmsGlobals.GetImplicitniUmisteni(this.Sklad);

            // Checks the package again at save time; the returned datastore tells whether the
            // package already holds unfinished stock.
            Datastore baleni_ds = this._KontrolaBalení(_baleni);

            //Balení nedokončené výroby: odvádí se jen rozdíl proti stavu na rozpadu
            if (baleni_ds.RowCount() == 1)
            {
                baleni_umisteni = baleni_ds.GetItemInt32(0, "umisteni", 0);
                baleni_sarze = baleni_ds.GetItemInt32(0, "sarze", 0);
                decimal nedokonceno = baleni_ds.GetItemDecimal(0, "pocet_stav", 0);

                // Only the increase is booked: with 12 already on the breakdown row and 30
                // entered, 18 is received. An entry of 12 or less is rejected.
                if (nedokonceno >= baleni_pozadavek)
                    Message.Error(
                        "Zadaná hmotnost (%0) musí být větší než hmotnost (%1) nedokončené výroby na rozpadu.",
                        baleni_pozadavek.ToString("0.######"),
                        nedokonceno.ToString("0.######"));

                baleni_pozadavek -= nedokonceno;
            }

            //Ptakoviny s UDA, protože .qty se na VP porod nezapisuje (na rozdíl od .qty_real)
            string sql =
@"select top 1 poo.cislo_nonsubjektu operaceVP
,po.stock
,po.qty
,po.qty - po.qty_real - po.qty_reject zbyva
from lcs.product_order po
join lcs.product_order_operation poo on poo.product_order = po.cislo_subjektu
where po.cislo_subjektu = " + Format.ToSql(_vp);

            // Loads the first operation row returned for the order, together with its stock and
            // the remaining quantity qty − qty_real − qty_reject.
            baleni_ds = SqlSelect.RetrieveDatastore(sql);

            int operaceVP = baleni_ds.GetItemInt32(0, "operaceVP", 0);

            decimal zbyva = baleni_ds.GetItemDecimal(0, "zbyva", 0);
            int skladZboziVyrPrikazu = baleni_ds.GetItemInt32(0, "stock", 0);

            // If the receipt is larger than what remains, the order quantity is raised by the
            // difference first. With qty 100, qty_real 80 and qty_reject 5, zbyva is 15, and a
            // receipt of 18 sets qty to 100 + 18 − 15 = 103.
            if (zbyva < baleni_pozadavek)
            {
                decimal qty = baleni_ds.GetItemDecimal(0, "qty", 0);
                decimal qty_nove = qty +  baleni_pozadavek - zbyva;

                using (NrsCowley cow = (NrsCowley)NrsCowley.GetCowley((int)PrgCodeEnum.R_PRODUCT_ORDER, "ChngQtyPO", SqlSelect.GetFolderNumber(_vp), true))
                {
                    cow.Initialize(_vp, Caller.Cowley);
                    cow.DataContainer.SetItem(cow.Params, 0, "qty", qty_nove);
                    cow.ParamsOK = true;
                    cow.Run();
                }
            }

            // The package gets its batch, stav_zasilky 20 and the unfinished-production flag taken
            // from the VIP button.
            using (INrsInstance baleniInst = NrsInstance.GetInstance((int)PrgCodeEnum.R_PACKAGE_WMS))
            {
                baleniInst.Retrieve(_baleni);
                baleniInst.DataContainer.SetRelation(baleniInst.Master, 0, "sarze", baleni_sarze);
                baleniInst.DataContainer.SetItem(baleniInst.Master, 0, "stav_zasilky", 20);
                baleniInst.DataContainer.SetItem(baleniInst.Master, 0, "lcs_uda_wms_zasilka_22_nedokoncena_vyroba", _nedokoncenaVyroba ? "A" : "N");
                baleniInst.Update();
            }

            // A new operation realization is created for the quantity actually received, with wage
            // type 'S' and a zero tariff, and the "Realization" action is then run on it.
            using (INrsInstance odvedeniInst = NrsInstance.GetInstance((int)PrgCodeEnum.R_PO_OPERATION_REALIZATION, Classes.GetClassFirstFolder((int)PrgCodeEnum.R_PO_OPERATION_REALIZATION)))
            {
                odvedeniInst.Reset();

                odvedeniInst.DataContainer.SetRelation(odvedeniInst.Master, 0, "product_order_operation", operaceVP);
                odvedeniInst.DataContainer.SetItem(odvedeniInst.Master, 0, "qty_real_omu", baleni_pozadavek);
                odvedeniInst.DataContainer.SetItem(odvedeniInst.Master, 0, "wage_type", 'S');
                odvedeniInst.DataContainer.SetItem(odvedeniInst.Master, 0, "basic_hours_tariff", 0);
                odvedeniInst.Update();

                _odvedeni = odvedeniInst.RecordNumber;
                using (INrsCowley cow = NrsCowley.GetCowley((int)PrgCodeEnum.R_PO_OPERATION_REALIZATION, "Realization", 0, true))
                {
                    cow.Initialize(odvedeniInst.RecordNumber, Caller.Cowley);
                    cow.ParamsOK = true;
                    cow.Run();
                }
            }

            // The receipt folder comes from the por_prj attribute of the order's stock; a value of
            // 0 is reported as an error.
            int porPRJ = SqlSelect.GetAttributeInt32((int)PrgCodeEnum.R_WAREHOUSE, skladZboziVyrPrikazu, "por_prj", Classes.AttributeTypes.Standard, 0);
            if (porPRJ == 0)
                Message.ErrorWithContext(
                    (int)PrgCodeEnum.R_WAREHOUSE,
                    0,
                    skladZboziVyrPrikazu,
                    "Sklad '%0' nemá definován výchozí pořadač příjemek.",
                    SqlSelect.GetReference(skladZboziVyrPrikazu));

            int hdProjid = 0;
            // Builds a single-entry receipt for the order's stock, holding the item, its base
            // unit, the package, the batch as vyrobni_cislo, the location and the received
            // quantity, plus relations to the order, the realization and the WMS document.
            using (WhdInst receipt = (WhdInst)NrsInstance.GetInstance((int)PrgCodeEnum.R_WAR_DOC_PROJ, porPRJ))
            {
                receipt.Reset();
                receipt.DataContainer.SetItem(receipt.Master, 0, "datum", Noris.LCS.Base.Globals.GetDate());
                receipt.DataContainer.SetRelation(receipt.Master, 0, "sklad", skladZboziVyrPrikazu);

                int entry = receipt.NewEntry();
                receipt.DataContainer.SetRelation(receipt.Entries, entry, "sklad", skladZboziVyrPrikazu);
                receipt.DataContainer.SetRelation(receipt.Entries, entry, "zdroj", _zbozi);
                receipt.DataContainer.SetRelation(receipt.Entries, entry, "jednotka", WmsGlobals.GetMjZaklad(_zbozi, skladZboziVyrPrikazu));
                receipt.DataContainer.SetRelation(receipt.Entries, entry, "uz_id1", _baleni);
                receipt.DataContainer.SetRelation(receipt.Entries, entry, "vyrobni_cislo", baleni_sarze);
                receipt.DataContainer.SetRelation(receipt.Entries, entry, "umisteni", baleni_umisteni);
                receipt.DataContainer.SetItem(receipt.Entries, entry, "pocet_jednotka", baleni_pozadavek);

                receipt.EntriesRelations.AddRelation(9280, _vp, entry);
                receipt.EntriesRelations.AddRelation(100575, _odvedeni, entry);
                // Master totals are recomputed from the entry before the master relations are
                // added and the record is saved.
                receipt.RecalcMasterFromEntries();
                receipt.MasterRelations.AddRelation(100046, _vp, RelationSide.DYNAMIC_RELATION_SIDE_CHILD);
                receipt.MasterRelations.AddRelation(23008, this.WmsDoklad, RelationSide.DYNAMIC_RELATION_SIDE_PARENT);

                receipt.Update();

                hdProjid = receipt.RecordNumber;
            }

            // The receipt is realized right after it is saved; the "WMS" user-data flag is added
            // before Initialize.
            using (INrsCowley cow = NrsCowley.GetCowley((int)PrgCodeEnum.R_WAR_DOC_PROJ, "realizuj", SqlSelect.GetFolderNumber(hdProjid), true))
            {
                cow.UserData.Add("WMS", true); //Zaplašit Validaci při uzavírání (kvůli změně jednotky)
                cow.Initialize(hdProjid, Caller.Cowley);
                cow.ParamsOK = true;
                cow.Run();
            }

            // The WMS item records the received quantity in pocet_jednotka and the part that was
            // already on stock before this save in pocet_navic; for example, 30 entered and 18
            // received give 12.
            using (WmsPolozkaInst polozkaInst = (WmsPolozkaInst)NrsInstance.GetInstance((int)PrgCodeEnum.R_WMSD_POLOZKY, (int)PrgCodeEnum.RwmsDoklad_WmsdPolozky))
            {
                polozkaInst.Reset();
                polozkaInst.DataContainer.SetRelation(polozkaInst.Master, 0, "wms_doklad", this.WmsDoklad);
                polozkaInst.DataContainer.SetRelation(polozkaInst.Master, 0, "sklad", skladZboziVyrPrikazu);
                polozkaInst.DataContainer.SetRelation(polozkaInst.Master, 0, "zdroj", _zbozi);
                polozkaInst.DataContainer.SetRelation(polozkaInst.Master, 0, "uz_id1", _baleni);
                polozkaInst.DataContainer.SetRelation(polozkaInst.Master, 0, "obchodni_pripad", this.Zakazka);
                polozkaInst.DataContainer.SetRelation(polozkaInst.Master, 0, "vyrobni_prikaz", _vp);
                polozkaInst.DataContainer.SetRelation(polozkaInst.Master, 0, "operace_vp", operaceVP);
                polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "typ", "I");

                polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "pocet_jednotka", baleni_pozadavek);
                polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "pocet_navic", _hmotnost - baleni_pozadavek);
                polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "stav", "R");

                polozkaInst.Update();
            }

            // Packaging picked in the dialog is saved as the package's primary packaging only when
            // the package had none, so an existing primary packaging is never overwritten.
            if (_primarni_obal == 0 && _obal > 0)
            {
                using (INrsInstance inst = NrsInstance.GetInstance((int)PrgCodeEnum.R_PACKAGE_WMS, 22300))
                {
                    inst.Retrieve(_baleni);
                    inst.Master.DataContainer.SetRelation(inst.Master, 0, "primarni_obal", _obal);
                    inst.Update();
                }
            }

            //Tisk štítku
            SwiftForm sf = _TiskVzorku();

            // _TiskVzorku runs above while _baleni still holds the package, because it passes the
            // package in its context; after that, the active-package relation is removed and the
            // package fields are reset so the screen waits for the next scan.
            SqlSelect.DeleteDynamicRelation(
                _baleni,
                _vp,
                (int)PrgCodeEnum.R_PO_AKTIVEZASILKA,
                RelationSide.DYNAMIC_RELATION_SIDE_CHILD);

            // The reset disables OK and VIP at the next redraw; _odvedeni and _sarze keep their
            // values.
            _baleni = 0;
            _hmotnost = 0;

            _obal = 0;
            _primarni_obal = 0;
            return sf;
        }

        /// <summary>
        /// První akce
        /// </summary>
        /// <returns></returns>
        private SwiftForm _TiskVzorku()
        {
            SwiftForm result = null;

            // Parameter funkce_tisk_vzorku holds a WMS function number; 0 or a missing value skips
            // printing.
            int wmsFunction = Convert.ToInt32(this.GetParametr("funkce_tisk_vzorku", "0"));

            if (wmsFunction > 0)
            {
                string sql =
@"select top 1 vs.cislo_subjektu
from lcs.vztahysubjektu vs
where vs.cislo_vztahu = " + (int)PrgCodeEnum.R_R_PACKAGE_ANAINDIVIDUEL + " and vs.cislo_vztaz_subjektu = " + Format.ToSql(_baleni);

                // The function runs only when the package has a record in relation
                // R_R_PACKAGE_ANAINDIVIDUEL; its result returns with flow key "FunkceTiskVzorku".
                if (SqlSelect.GetInt32(sql) > 0)
                {
                    Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
                    kontext.Reset(KontextKeys.KEY_OS_BALENI, _baleni);

                    result = FModul.RunWmsFunction(wmsFunction, Sklad, Uzivatel, this.Modul, kontext, "FunkceTiskVzorku");
                }
            }

            // When no print form is produced, the chain moves straight on to _VykazPrace.
            if (result == null)
            {
                result = this._VykazPrace();
            }

            return result;
        }

        /// <summary>
        /// Druhá akce
        /// </summary>
        /// <returns></returns>
        private SwiftForm _VykazPrace()
        {
            SwiftForm result = null;
            // When funkce_vykaz_prace is 0, the work report is skipped and the chain falls through
            // to _NoveBaleni.
            int wmsFunction = Convert.ToInt32(this.GetParametr("funkce_vykaz_prace", "0"));


            if (wmsFunction > 0)
            {
                Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
                kontext.Reset(KontextKeys.VyrobniPrikaz, _vp);
                kontext.Reset(KontextKeys.Odvedeni, _odvedeni);

                Int32Array zamestnanci;
                // The order's active employees are added to the context only when at least one
                // exists.
                SqlSelect.GetRecordsForRelation((int)PrgCodeEnum.R_PO_OP_ACTIVEMAN, _vp, RelationSide.DYNAMIC_RELATION_SIDE_CHILD, out zamestnanci);
                if (zamestnanci.Count > 0)
                    kontext.Reset(KontextKeys.Zamestnanci, zamestnanci);

                // The action code comes from the standard operation linked to one of the order's
                // operations through R_R_PO_MFR_OP_MFR_OP; a result of 0 leaves KodAkce out of the
                // context.
                string sql =
@"select top 1 vs.cislo_vztaz_subjektu
from lcs.vztahysubjektu vs
join lcs.product_order_operation poo on vs.cislo_vztahu = " + (int)PrgCodeEnum.R_R_PO_MFR_OP_MFR_OP + @" and poo.standard_mfr_operation = vs.cislo_subjektu
where poo.product_order = " + Format.ToSql(_vp);

                int akce = SqlSelect.GetInt32(sql);
                if (akce > 0)
                    kontext.Reset(KontextKeys.KodAkce, akce);

                result = FModul.RunWmsFunction(wmsFunction, Sklad, Uzivatel, this.Modul, kontext, "FunkceVykazPrace");
            }

            if (result == null)
                result = this._NoveBaleni();

            return result;
        }

        /// <summary>
        /// Výběr obalu
        /// </summary>
        /// <returns></returns>
        private SwiftForm _SelectObal()
        {
            SwiftForm result;

            // Offers distinct stock cards from the order's structure whose typ_kmen_karta is 'O'
            // or 'V' and that are not marked doplnkovy_obal; the dialog is always shown and no row
            // is preselected.
            string sql =
@"SELECT DISTINCT kks.cislo_subjektu
,kks.reference_subjektu AS 'Obal'
,kks.nazev_subjektu AS 'Název obalu'
FROM lcs.product_order_structure pos
JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = pos.source
LEFT OUTER JOIN lcs.uda_kmenova_karta_skladu uda on uda.cislo_subjektu = kks.cislo_subjektu
WHERE kks.typ_kmen_karta in ('O', 'V') 
AND isnull(uda.doplnkovy_obal, 'N') = 'N'
AND pos.product_order = :vyrobni_prikaz";
            SelectForm.Config config = new SelectForm.Config()
            {
                AlwaysShowDialog = true,
                RowFilter = true,
                AllowBarCodeRead = true,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                SelectFirstRow = false,
                Code = sql,
                Nadpis = "Vyber obal",
            };

            // "SelectObal" is the flow key under which the chosen value returns to
            // ZpracujUdalostComeBack.
            result = new SelectForm(Sklad, Uzivatel, "SelectObal", config)
            {
                Audio = "Warning",
            };

            return result;
        }

        /// <summary>
        /// V1 - <b>2.5.2022</b>
        /// Třetí akce: Založí nové balení
        /// </summary>
        /// <returns></returns>
        private SwiftForm _NoveBaleni()
        {
            SwiftForm result = null;

            // After a VIP save, no new-package function is run and the chain goes straight to
            // _Ukoncit.
            if (!_nedokoncenaVyroba)
            {
                int wmsFunction = Convert.ToInt32(this.GetParametr("funkce_nove_baleni", "0"));

                if (wmsFunction > 0)
                {
                    Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();

                    // The context is empty; the function returns with flow key "FunkceNoveBaleni".
                    result = FModul.RunWmsFunction(wmsFunction, Sklad, Uzivatel, this.Modul, kontext, "FunkceNoveBaleni");
                }
            }

            if (result == null)
                result = this._Ukoncit();

            return result;
        }

        /// <summary>
        /// V3 - <b>3.5.2022</b>
        /// </summary>
        /// <returns></returns>
        private SwiftForm _Ukoncit()
        {
            SwiftForm result = null;

            // The flag is cleared whenever the chain reaches this step, so the next package starts
            // as finished production.
            _nedokoncenaVyroba = false;

            // Only in single-package mode: the close dialog gets answer "Ukoncit" and
            // Realizace(true) as its child, and it is returned only when Realizace yields a form.
            // Otherwise null is returned, and the caller closes the document or redraws.
            if ("A" == this.GetParametr("pouze_jedno_baleni", "N"))
            {
                SwiftForm closeDialog = this.GetCloseDialog();
                closeDialog.FlowParams.Reset("answer", "Ukoncit");
                closeDialog.ChildForm = Realizace(true);

                if(closeDialog.ChildForm != null)
                    result = closeDialog;
            }

            return result;
        }
    }
}
