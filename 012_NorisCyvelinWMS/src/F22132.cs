/*
 * Records work time (date, activity, production order, hours, shift and one or more workers) in a
 * scanner form and saves one record per worker. Inicializace first builds the controls through
 * Finalizace, which ends in _Reset loading defaults from InfoKontext. It then either opens the
 * production-order picker or fills the inputs through _ReLoad. User actions reach
 * ZpracujUdalostBody as input_changed, code_scanned or button_clicked events; pickers open as
 * SelectForm or FVyberHodin dialogs, and their results return through ZpracujUdalostComeBack,
 * keyed by flow key. The private fields are the shared state, and _ReLoad pushes them back into
 * the inputs and the worker browse after any event that neither closes the form nor opens another
 * one.
 */
using Noris.LCS.Base;
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Its fields carry the entered values from one event handler to the next.
    /// </summary>
    [Serializable]
    public class F22132 : FFunction
    {
        private Input _datumInput;
        private Input _cinnostInput;
        private Input _vpInput;
        private Input _smenaInput;
        private Input _pocetInput;
        private Input _zamestnanecInput;

        private Button _ulozitBtn;
        private Button _resetBtn;

        private WmsBrowse _browseZam;

        /// <summary>
        /// Starts as today's date with no time; _Reset replaces it with the current time rounded to
        /// whole minutes, or with the date from the context.
        /// </summary>
        private DateTime? _datum = Globals.GetDate().Date; 
        /// <summary>
        /// Record number of the chosen activity, with 0 meaning none; _ReLoad reads its reference
        /// and name from lcs.action_code.
        /// </summary>
        private int _cinnost = 0;
        /// <summary>
        /// Production order record number, with 0 meaning none; while it stays 0 after _Reset,
        /// Inicializace opens the order picker.
        /// </summary>
        private int _vp = 0;
        /// <summary>
        /// Set only from InfoKontext and cleared whenever another order is picked; _SaveData links
        /// it only when it is positive and an order is set.
        /// </summary>
        private int _odvedeni = 0;
        /// <summary>
        /// Shift 0 to 9, or null when not entered.
        /// </summary>
        private int? _smena = null;
        /// <summary>
        /// Hours to book, kept either positive or 0.
        /// </summary>
        private decimal _pocet = 0m;
        /// <summary>
        /// Selected worker records in selection order; the first gets the initially saved record
        /// and each further one a duplicate.
        /// </summary>
        private Int32Array _zamestnanci = new Int32Array();
        /// <summary>
        /// Becomes true at the first _ReLoad; before that, cancelling the order or activity picker
        /// closes the whole function.
        /// </summary>
        private bool _reloaded = false;
        
        public F22132(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext) { }

        /// <summary>
        /// Returns the dialog to show first, or null when the form itself should be displayed.
        /// </summary>
        protected override SwiftForm Inicializace()
        {
            SwiftForm result = null;

            // Must run first because it creates the controls and, through _Reset, fills _vp from
            // the context, which the checks below depend on.
            this.Finalizace();

            if (_vp == 0)
            {
                // A user linked to exactly one record in this relation gets that record as the
                // default order; with none or several, nothing is chosen.
                if (SqlSelect.GetRecordsForRelation(24935 /* evidence činnosti na VP */, this.Uzivatel, RelationSide.Output, out Int32Array vyrabi) == 1)
                    _vp = vyrabi[0];

                // With the parameter set to A (default N), the worker record belonging to the
                // current user is preselected, so users can book their own hours.
                if (GetParametr("vykazovat_sam_sebe", "N") == "A")
                {
                    // isnull(..., 'A') treats workers with no extension row as enabled for
                    // activity evidence.
                    string sql = @"select kzv.cislo_subjektu
from lcs.karta_zam_vyroba kzv
left outer join lcs.uda_karta_zam_vyroba ukzv on ukzv.cislo_subjektu = kzv.cislo_subjektu
join lcs.karta_zam kz on kz.cislo_subjektu = kzv.karta_zamestnance
where isnull(ukzv.evidence_cinnosti, 'A') = 'A' and kz.uzivatel = " + Format.ToSql(this.Uzivatel);
                    SqlSelect.GetInt32(sql);
                    // Only a single matching worker is added; no match or several matches add
                    // nobody.
                    if (SqlSelect.GetInt32Array(sql, out Int32Array vlastniZamestnanci) == 1)
                        _zamestnanci.AddWhenNotExists(vlastniZamestnanci[0]);
                }
            }

            // With still no order, the order picker opens and its answer is handled under VyberVp
            // in ZpracujUdalostComeBack.
            if (_vp == 0)
                result = _VyberVp("");
            else
                this._ReLoad();
            return result;
        }

        /// <summary>
        /// Builds the layout: date, order, activity, hours and shift in a floating header row, the
        /// worker input below it, the worker browse in the body and Save and Reset buttons in the
        /// tail; then resets the state without filling the inputs.
        /// </summary>
        protected override void Finalizace()
        {
            this.MakePanels(false);

            Inputs hlava = new Inputs(PositionType.FloatingLeft, 70);
            this.Head.AddChildControl(hlava);

            _datumInput = new Input("input_datum", "Datum") { TriggerInputChanged = true, Type = InputType.Numeric };
            hlava.AddChildControl(_datumInput);

            _vpInput = new Input("input_vp", "Výr. příkaz") { TriggerInputChanged = true, ClearButton = true };
            hlava.AddChildControl(_vpInput);

            _cinnostInput = new Input("input_cinnost", "Činnost") { TriggerInputChanged = true, ClearButton = true };
            hlava.AddChildControl(_cinnostInput);

            _pocetInput = new Input("input_pocet", "Počet hod.") { TriggerInputChanged = true, Type = InputType.Numeric, ClearButton = true };
            hlava.AddChildControl(_pocetInput);

            _smenaInput = new Input("input_smena", "Směna (0-9)") { TriggerInputChanged = true, Type = InputType.Integer };
            hlava.AddChildControl(_smenaInput);

            Inputs tlo = new Inputs(PositionType.Default, 100);
            this.Head.AddChildControl(tlo);
            _zamestnanecInput = new Input("input_zamestnanec", "Zaměstnanci") { TriggerInputChanged = true, ClearButton = true };
            tlo.AddChildControl(_zamestnanecInput);

            KeyValueList userData = this.FuserData();
            // The browse runs the _GetSelectZam query with FuserData as parameters, so it lists
            // exactly the workers in _zamestnanci.
            _browseZam = new WmsBrowse("browse_zam", Sklad, _GetSelectZam(), userData)
            {
                EnableSelecting = true,
                EnableSorting = false,
                SelectFirstRow = false
            };
            this.Body.AddChildControl(_browseZam);

            Buttons buttons = new Buttons(DirectionType.Horizontal);
            this.Tail.InsertChildControl(buttons);

            _ulozitBtn = new Button("BUT_ulozit", "Uložit");
            _resetBtn = new Button("BUT_reset", "Reset");

            buttons.AddChildControl(_ulozitBtn);
            buttons.AddChildControl(_resetBtn);

            _Reset();
        }

        /// <summary>
        /// Adds the worker list and order to the base user data; these feed :zamestnanci in the
        /// browse query and the UserData of every picker.
        /// </summary>
        public override KeyValueList FuserData()
        {
            // Builds a new array from _zamestnanci and adds 0, so the list handed on is never
            // empty: no workers gives (0), workers 5 and 7 give (5, 7, 0).
            Int32Array _workers = new Int32Array(_zamestnanci);
            _workers.AddWhenNotExists(0);

            KeyValueList userData = base.FuserData();
            userData.Reset("zamestnanci", _workers);
            userData.Reset("vyrobni_prikaz", _vp);
            return userData;
        }

        /// <summary>
        /// Restores start values and then overlays whatever InfoKontext supplies, so Reset returns
        /// to the caller's values rather than to blank fields.
        /// </summary>
        private void _Reset()
        {
            _datum = Globals.GetDate().ToWholeMinutes();
            _cinnost = 0;
            _vp = 0;
            _odvedeni = 0;
            _pocet = 0;
            _zamestnanci.Clear();

            if (this.InfoKontext.ContainsKey(KontextKeys.Datum))
                _datum = this.InfoKontext.Get<DateTime>(KontextKeys.Datum);
            if (this.InfoKontext.ContainsKey(KontextKeys.VyrobniPrikaz))
                _vp = this.InfoKontext.Get<int>(KontextKeys.VyrobniPrikaz);
            if (this.InfoKontext.ContainsKey(KontextKeys.Odvedeni))
                _odvedeni = this.InfoKontext.Get<int>(KontextKeys.Odvedeni);
            if (this.InfoKontext.ContainsKey(KontextKeys.KodAkce))
                _cinnost = this.InfoKontext.Get<int>(KontextKeys.KodAkce);
            if (this.InfoKontext.ContainsKey(KontextKeys.Zamestnanci))
                _zamestnanci = new Int32Array(this.InfoKontext.Get<Int32Array>(KontextKeys.Zamestnanci));

            // The shift is cleared only when no workers came from the context; otherwise the shift
            // entered earlier is kept.
            if (_zamestnanci.Count == 0)
                _smena = null;
        }

        /// <summary>
        /// Writes the state into the inputs, focuses the first empty field in the order date,
        /// activity, hours, shift, else the worker input, and reloads the browse.
        /// </summary>
        private void _ReLoad()
        {
            // Clearing focus first lets each empty field below claim it only if no earlier field
            // did; the order input never takes focus here.
            this.FocusedObject = null;
            if (_datum != null)
            {
                _datumInput.Text = ((DateTime)_datum).ToString("g", Current.UserCulture());
            }
            else
            {
                _datumInput.Text = "";
                this.FocusedObject = _datumInput;
            }

            if (_vp > 0)
            {
                // Shows the order's reference instead of its record number.
                _vpInput.Text = SqlSelect.GetReference(_vp);
            }
            else
            {
                _vpInput.Text = "";
            }

            if (_cinnost > 0)
            {
                string sql = @"select reference, action_code_name
from lcs.action_code ac
where ac.cislo_nonsubjektu = " + Format.ToSql(_cinnost);
                Datastore dsCinnost = SqlSelect.RetrieveDatastore(sql);
                // Displays the activity as reference followed by " - " and its name.
                _cinnostInput.Text = dsCinnost.GetItemString(0, "reference", "") + " - " + dsCinnost.GetItemString(0,"action_code_name","");
            }
            else
            {
                _cinnostInput.Text = "";
                if (this.FocusedObject == null)
                    this.FocusedObject = _cinnostInput;
            }


            if (_pocet > 0m)
            {
                // Format 0.## drops trailing zeros: 7.50 shows as 7.5 and 8 as 8.
                _pocetInput.Text = ((decimal)_pocet).ToString("0.##");
            }
            else
            {
                _pocetInput.Text = "";
                if (this.FocusedObject == null)
                    this.FocusedObject = _pocetInput;
            }

            if (_smena != null)
            {
                _smenaInput.Text = ((int)_smena).ToString("0");
            }
            else
            {
                _smenaInput.Text = "";
                if (this.FocusedObject == null)
                    this.FocusedObject = _smenaInput;
            }

            // Save is enabled below only when date, activity, hours and shift are all filled and
            // at least one worker is selected; an order is not required.
            _ulozitBtn.Enabled = false;
            _resetBtn.Enabled = true;

            _zamestnanecInput.Text = "";
            if (this.FocusedObject == null)
            {
                this.FocusedObject = _zamestnanecInput;
                if (_zamestnanci.Count > 0)
                {
                    _ulozitBtn.Enabled = true;
                }
            }

            // Fresh user data makes the browse query use the current worker list before LoadData.
            _browseZam.BrowseUserData = new SwiftKeyValueList(this.FuserData());
            _browseZam.LoadData();

            _reloaded = true;
        }



        /// <summary>
        /// Typed or scanned text is passed as the reference; a direct hit adds the worker and
        /// returns null, otherwise the dialog is returned and its list comes back under
        /// VyberZamestnance. Empty text always shows the multi-panel dialog.
        /// </summary>
        private SelectForm _VyberZamestnance(string kontextRefer)
        {
            // Create SelectForm configuration
            SelectForm.Config config = new SelectForm.Config(
                "select_0",
                SelectForm.ButtonsEnum.OkStorno,
                true,
                true,
                true,
                "Výběr zaměstnance")
            {
                Reference = kontextRefer,
                MultiPanel = String.IsNullOrEmpty(kontextRefer),
                AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
                UserData = FuserData(),
                SelectFirstRow = false
            };
            // The current workers go to the dialog as document strings.
            foreach (int suppID in _zamestnanci)
                config.Documents.Add(suppID.ToString());

            SelectForm selectForm = new SelectForm(Sklad, Uzivatel, "VyberZamestnance", config);
            int result = selectForm.Value(out string outputValue);
            if (result > 0)
            {
                // AddWhenNotExists keeps the list free of duplicates.
                _zamestnanci.AddWhenNotExists(result);
                return null; // Successfully selected
            }
            else
                return selectForm; // Show the dialog
        }

        /// <summary>
        /// Works like the worker picker, but a direct hit stores the activity and shows the
        /// picker's output text until _ReLoad replaces it.
        /// </summary>
        private SwiftForm _VyberCinnosti(string kontextRefer)
        {
            SelectForm.Config config = new SelectForm.Config(
                "select_1",
                SelectForm.ButtonsEnum.OkStorno,
                true,
                true,
                true,
                "Výběr činnosti")
            { Reference = kontextRefer, AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer), UserData = FuserData() };

            SelectForm selectForm = new SelectForm(Sklad, Uzivatel, "VyberCinnosti", config);
            int result = selectForm.Value(out string outputValue);
            if (result > 0)
            {
                _cinnost = result;
                _cinnostInput.Text = outputValue;
                return null; // Successfully selected
            }
            else
                return selectForm; // Show the dialog
        }

        /// <summary>
        /// Before the first _ReLoad the dialog also offers the No button labelled Vynechat, which
        /// lets the user go on without an order; afterwards only OK is offered.
        /// </summary>
        private SelectForm _VyberVp(string kontextRefer)
        {

            SelectForm.Config config = new SelectForm.Config(
                "select_2",
                SelectForm.ButtonsEnum.OkStorno,
                true,
                true,
                true,
                "Výběr výr. příkazu")
            {
                Reference = kontextRefer,
                AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
                AllowBarCodeRead = true,
                RowFilter = true,
                Buttons = _reloaded ? SelectForm.ButtonsEnum.Ok : SelectForm.ButtonsEnum.OkNo,
                ButtonCustomLabel = "Vynechat",
                UserData = FuserData()
            };
            SelectForm selectForm = new SelectForm(Sklad, Uzivatel, "VyberVp", config);
            int result = selectForm.Value(out string outputValue);
            if (result > 0)
            {
                _vp = result;
                // A newly picked order makes the _odvedeni from the context irrelevant, so it is
                // cleared.
                _odvedeni = 0;
                _vpInput.Text = outputValue;
                return null; // Successfully selected
            }
            else
                return selectForm; // Show the dialog
        }

        /// <summary>
        /// Dispatches by control id and event; each branch updates state, sets newForm to open a
        /// dialog, or passes the event to the base class.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            bool zero = false;
            switch (objectId)
            {
                case "browse_zam":
                    // Of the browse events only row deletion changes state: the returned string is
                    // converted to a worker number and removed from the list.
                    var result = _browseZam.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.Cowley, ref zero);
                    switch (udalost)
                    {
                        case SwiftEvent.row_deleted:
                            if (!String.IsNullOrEmpty(result))
                                _zamestnanci.Remove(Convert.ToInt32(result));
                            break;
                    }
                    break;
                default:
                    switch (udalost)
                    {
                        // Reloads first so the Save button reflects current data; if saving is
                        // possible, closing is replaced by the DotazUkonceni question.
                        case SwiftEvent.form_closed:
                            this._ReLoad();
                            if (_ulozitBtn.Enabled)
                            {
                                newForm = new QuestionForm(Sklad, Uzivatel, $"Zadaná data nebyla uložena. \r\n Chcete funkci opravdu ukončit?", "DotazUkonceni", false);
                            }
                            else
                            {
                                base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            }
                            break;
                        case SwiftEvent.input_changed:
                            switch (objectId)
                            {
                                case "input_zamestnanec":
                                    // Each picker gets the typed text as its reference, so an
                                    // empty input shows the full dialog.
                                    newForm = _VyberZamestnance(_zamestnanecInput.Text);

                                    break;
                                case "input_cinnost":
                                    newForm = _VyberCinnosti(_cinnostInput.Text);

                                    break;
                                case "input_vp":
                                    newForm = _VyberVp(_vpInput.Text);

                                    break;
                                case "input_pocet":
                                    // Empty hours open the FVyberHodin list, whose choice returns
                                    // under VyberHodin.
                                    if (String.IsNullOrEmpty(_pocetInput.Text))
                                        newForm = new FVyberHodin(this.Sklad, this.Uzivatel); 
                                    else
                                    {
                                        // Any value not above zero clears the hours and shows an
                                        // error.
                                        decimal novyPocet = Services.ConvertToDecimal(_pocetInput.Text);
                                        if (novyPocet <= 0m)
                                        {
                                            _pocet = 0m;
                                            Message.Error("Počet hodin musí být kladné číslo.");
                                        }
                                        else
                                        {
                                            _pocet = novyPocet;
                                        }
                                    }
                                    break;
                                case "input_smena":
                                    if (String.IsNullOrEmpty(_smenaInput.Text))
                                        _smena = null;
                                    else
                                    {
                                        // Text that does not convert becomes -1 and so fails the 0
                                        // to 9 check, like 10 or -2 would.
                                        int novaSmena = Services.ConvertToInt(_smenaInput.Text, -1);

                                        if (novaSmena < 0 || novaSmena > 9)
                                        {
                                            _smena = null;
                                            Message.Error("Neplatná hodnota směny.");
                                        }
                                        else
                                        {
                                            _smena = novaSmena;
                                        }
                                    }
                                    break;
                                case "input_datum":
                                    F22132.InputDatum(_datumInput, ref _datum);
                                    break;
                            }
                            break;
                        case SwiftEvent.code_scanned:
                            // The scanned code is reduced to a reference and routed to the picker
                            // of whichever input has focus; any other focus shows an error.
                            string value = inputParams.GetItemString(0, "code_value", "");
                            string type = inputParams.GetItemString(0, "code_type", "");
                            string kontextRefer = ParsovaniCarovehoKoduCwl.GetCodePart(type, value, SwiftDimension.Cowley, this.Sklad, Caller.Cowley);

                            if (this.FocusedObject == this._cinnostInput)
                                newForm = _VyberCinnosti(kontextRefer);
                            else if (this.FocusedObject == this._vpInput)
                                newForm = _VyberVp(kontextRefer);
                            else if (this.FocusedObject == this._zamestnanecInput)
                                newForm = _VyberZamestnance(kontextRefer);
                            else
                                Message.Error("Vyberte pole pro načtení čárového kódu.");
                            break;
                        case SwiftEvent.button_clicked:
                            switch (objectId)
                            {
                                case "BUT_reset":
                                    _Reset();
                                    break;
                                // After saving, hours and activity are cleared so the next entry
                                // needs them again, while date, order, shift and workers stay for
                                // repeated bookings.
                                case "BUT_ulozit":
                                    this._SaveData();
                                    _pocet = 0;
                                    _cinnost = 0;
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
                    break;
            }
            // Any event that leaves the form open without opening a dialog refreshes the display.
            if (!closed && newForm == null)
                this._ReLoad();
        }

        /// <summary>
        /// Handles dialog results by flow key and chains the order, activity and worker pickers
        /// while their values are still missing.
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "VyberVp":
                    // The order is cleared before the result is read; with the Vynechat button
                    // (row_customed) it stays 0.
                    _vp = 0;
                    _odvedeni = 0;
                    if (!inputParams.GetBoolean("canceled"))
                    {
                        SwiftEvent udalost = (SwiftEvent)inputParams.Get("udalost");
                        if (udalost != SwiftEvent.row_customed)
                            _vp = inputParams.GetInt32("value");
                        if (_cinnost == 0)
                            newForm = _VyberCinnosti("");
                    }
                    else
                        if (!_reloaded)
                        closed = true;

                    break;
                case "VyberCinnosti":
                    if (!inputParams.GetBoolean("canceled"))
                    {
                        // Activity chosen; with no workers yet, the worker picker follows.
                        _cinnost = inputParams.GetInt32("value");
                        if (_zamestnanci.Count == 0)
                            newForm = _VyberZamestnance("");
                    }
                    else
                        if (_reloaded)
                        _cinnost = 0;
                    else
                        closed = true;

                    break;
                case "VyberZamestnance":
                    if (!inputParams.GetBoolean("canceled"))
                    {
                        // The dialog's list replaces the whole worker list.
                        _zamestnanci = (Int32Array)inputParams.Get("values");
                    }
                    break;
                case "DotazUkonceni":
                    // yes or ok closes the function, no or cancel keeps it open and lets the
                    // reload below run; any other answer leaves closed unchanged.
                    switch (inputParams["answer"] as string)
                    {
                        case "yes":
                        case "ok":
                            closed = true;
                            break;
                        case "no":
                        case "cancel":
                            closed = false;
                            break;
                    }
                    break;
                case "VyberHodin":
                    // Cleared first, so a cancelled or non-positive pick leaves the hours at 0.
                    _pocet = 0;
                    if (!inputParams.GetBoolean("canceled"))
                    {
                        string hodinyStr = inputParams.GetString("hodiny", "");
                        if (!String.IsNullOrEmpty(hodinyStr))
                        {
                            decimal pocet = Services.ConvertToDecimal(hodinyStr); 
                            if (pocet > 0)
                                _pocet = pocet;
                        }
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
            if (!closed && newForm == null)
                this._ReLoad();
        }

        /// <summary>
        /// Supplies no close dialog; the question about unsaved data is raised in the form_closed
        /// branch of ZpracujUdalostBody.
        /// </summary>
        protected override CloseDialog CloseDialogForm()
        {
            return null;
        }
        /// <summary>
        /// First column is the worker record number, then reference and name, sorted by reference
        /// (ORDER BY 2); :zamestnanci comes from FuserData.
        /// </summary>
        private string _GetSelectZam()
        {
            string sql = @"SELECT kzv.cislo_subjektu,
s.reference_subjektu AS [Os. číslo],
s.nazev_subjektu AS [Jméno]
FROM lcs.karta_zam_vyroba kzv
JOIN lcs.subjekty s ON s.cislo_subjektu = kzv.cislo_subjektu
WHERE kzv.cislo_subjektu in (:zamestnanci)
ORDER BY 2";
            return sql;
        }

        /// <summary>
        /// Fills the master row once and updates it for the first worker, then duplicates it for
        /// each further worker, so all records share activity, order, shift, date and hours.
        /// </summary>
        private void _SaveData()
        {
            using (INrsInstance inst = NrsInstance.GetInstance(1519, 6260))
            {
                inst.Reset();
                inst.DataContainer.SetRelation(inst.Master, 0, "action_code", _cinnost);
                // Order links are set only when an order exists; the order's order_relation
                // attribute is copied only when positive.
                if (_vp > 0)
                {
                    inst.DataContainer.SetRelation(inst.Master, 0, "product_order", _vp);
                    if (_odvedeni > 0)
                        inst.DataContainer.AddDynamicRelation(24971 /* OPV odvedení zaměstnanci */, _odvedeni, RelationSide.Input);

                    int orderRelation = SqlSelect.GetAttributeInt32(1188, _vp, "order_relation");
                    if (orderRelation > 0)
                        inst.DataContainer.SetRelation(inst.Master, 0, "order_relation", orderRelation);
                }
                inst.DataContainer.SetItem(inst.Master, 0, "lcs_uda_work_evidence_cislo_smeny", _smena);

                inst.DataContainer.SetItem(inst.Master, 0, "date_from", _datum);
                inst.DataContainer.SetItem(inst.Master, 0, "hours", _pocet);

                inst.DataContainer.SetRelation(inst.Master, 0, "worker", _zamestnanci[0]);
                inst.DataContainer.SetItem(inst.Master, 0, "status", "R"); // vydaný 
                inst.Update();

                // Example: workers 11, 12 and 13 give one Update for 11, then a Duplicate and
                // Update for 12 and another for 13.
                for (int i = 1; i < _zamestnanci.Count; i++)
                {
                    inst.Duplicate();
                    inst.DataContainer.SetRelation(inst.Master, 0, "worker", _zamestnanci[i]);
                    inst.DataContainer.SetItem(inst.Master, 0, "status", "R"); // vydaný 
                    inst.Update();
                }
            }

            // Only when the saved order is the one passed in InfoKontext is relation 24936 on it
            // rebuilt: existing links are deleted and the current workers linked.
            if (this.InfoKontext.ContainsKey(KontextKeys.VyrobniPrikaz)
                && _vp == this.InfoKontext.Get<int>(KontextKeys.VyrobniPrikaz))
            {
                string sql = "delete lcs.vztahysubjektu where cislo_vztahu = 24936 and cislo_subjektu = " + Format.ToSql(_vp);
                SqlSelect.ExecuteNonQuery(sql);
                SqlSelect.AddDynamicRelations(_vp, _zamestnanci, 24936, RelationSide.Input);
            }
        }


        /// <summary>
        /// Parses dd, dd.MM, dd.MM.yy or dd.MM.yyyy, optionally followed by a space and hh or
        /// hh:mm; missing parts come from today with time 00:00, and a bad part shows an error
        /// while parsing continues with defaults.
        /// </summary>
        public static void InputDatum(Input input, ref DateTime? datum)
        {
            string vstup = input.Text;
            DateTime now = Globals.GetDate();
            int den = now.Day;
            int mesic = now.Month;
            int rok = now.Year;
            int hodiny = 0;
            int minuty = 0;
            string[] datumCas = vstup.Split(' ');
            // An empty input gives one empty part, which converts to 0 and fails the day check, so
            // today's date at 00:00 is used after the error.
            string datStr = datumCas[0];
            string casStr = datumCas.Length > 1 ? datumCas[1] : "";
            string[] datParts = datStr.Split('.');
            int den1 = Services.ConvertToInt(datParts[0], 0);
            if (den1 > 0 && den1 < 32)
            {
                // A day later than today's is taken from the previous month: on the 10th, input 25
                // gives the 25th of last month, and January wraps to December of the previous
                // year; an explicit month below overrides this.
                if (den1 > den)
                {
                    mesic--;
                    if (mesic == 0)
                    {
                        mesic = 12;
                        rok--;
                    }
                }
                den = den1;
            }
            else
                Message.Error("Datum musí být ve formátu dd.MM.(yyyy hh:00).");

            if (datParts.Length > 1)
            {
                int mesic1 = Services.ConvertToInt(datParts[1], 0);
                if (mesic1 > 0 && mesic1 < 13)
                    mesic = mesic1;
                else
                    Message.Error("Datum musí být ve formátu dd.MM.(yyyy hh:00).");
            }
            if (datParts.Length > 2)
            {
                int rok2 = Services.ConvertToInt(datParts[2], 0);
                // Years 1 to 99 become 2001 to 2099; four-digit years 2001 to 2099 are taken as
                // they are.
                if (rok2 > 0 && rok2 < 100)
                    rok = rok2 + 2000;
                else if (rok2 > 2000 && rok2 < 2100)
                    rok = rok2;
                else
                    Message.Error("Datum musí být ve formátu dd.MM.(yyyy hh:00).");
            }

            if (!String.IsNullOrEmpty(casStr))
            {
                string[] casParts = casStr.Split(':');
                int hodina = Services.ConvertToInt(casParts[0], -1);
                if (hodina >= 0 && hodina < 24)
                    hodiny = hodina;
                else
                    Message.Error("Čas musí být ve formátu hh:00.");
                if (casParts.Length > 1)
                {
                    int minuta = Services.ConvertToInt(casParts[1], -1);
                    if (minuta >= 0 && minuta < 60)
                        minuty = minuta;
                    else
                        Message.Error("Čas musí být ve formátu hh:00.");
                }
            }
            // The constructor throws for impossible dates such as 31.04, and datum then keeps its
            // previous value.
            try
            {
                DateTime novyDatum = new DateTime(rok, mesic, den, hodiny, minuty, 0);
                // A future date only produces a message; the value is assigned either way.
                if (novyDatum > now)
                    Message.Error("Datum nesmí být v budoucnosti.");
                datum = novyDatum;
            }
            catch (ArgumentOutOfRangeException)
            {
                Message.Error("Neplatné datum.");
            }
        }
    }
}
