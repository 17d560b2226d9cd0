/*
 * Lets a user pick a sample, then record, correct or clear the result of each of its measured
 * properties, and finally mark the sample's measuring as finished. Inicializace builds the screen
 * and opens the sample picker; the chosen sample number comes back through ZpracujUdalostComeBack,
 * and from then on every handled event that leaves the form open and raises no new form ends in
 * ReLoadSelectedPage. The private fields hold the state of the measurement being entered, and
 * ReLoadSelectedPage derives from them which inputs are shown and focused. Saving or deleting
 * writes the measured-property record and flips its "stav" between "A" and "N". Closing the
 * function checks whether anything is left unmeasured and, if nothing is, offers to stamp the
 * sample's end-of-measuring date.
 */
using Noris.Srv;
using Noris.LCS.Base;
using static Noris.Repo.Classes;
using Swift;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Text;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
	public class F22141 : FFunction
	{
        #region PAGES

        /// <summary>
        /// Page whose browse lists the sample's measurements not yet recorded; selecting a row
        /// there starts a new measurement.
        /// </summary>
        protected TabPage TabZbyva;
        /// <summary>
        /// Page whose browse lists recorded measurements; a row can be cleared (delete) or reopened
        /// for correction (row_edited).
        /// </summary>
        protected TabPage TabHotovo;

        #endregion

        #region MEMBERS
        
        /// <summary>
        /// Number of the sample chosen in the picker; 0 until one is chosen.
        /// </summary>
        private int _vzorek;
        /// <summary>
        /// Measured-property record chosen from the "Zbývá" page. _ResetMereni zeroes it and
        /// _mereniOpravne before either is set, so at most one of the two is non-zero.
        /// </summary>
        private int _mereniNove;
        /// <summary>
        /// Measured-property record reopened from the "Hotovo" page for correction.
        /// </summary>
        private int _mereniOpravne;
        /// <summary>
        /// Numeric result parsed from the measurement input; null while nothing valid has been
        /// entered.
        /// </summary>
        private decimal? _vysledneMereni;
        /// <summary>
        /// Id of the chosen value from the property's value list; 0 means none chosen yet.
        /// </summary>
        private int _vyslednaHodnota;
        private string _poznamka;
        /// <summary>
        /// True when the property has at least one row in its value list, so a value must be picked
        /// instead of only typing a number.
        /// </summary>
        private bool _vyberHodnot;
        /// <summary>
        /// True when the property's "zadavat_mereni_hodnoty" flag is "A", meaning a number is
        /// entered alongside the chosen value.
        /// </summary>
        private bool _explicitniMereni;
        /// <summary>
        /// Optional organization taken from the function parameter; null when the parameter is
        /// missing or "0".
        /// </summary>
        private Nullable<int> _organizace = null;

        private Input _inputMereni;
        private Input _inputHodnota;
        private Input _inputPoznamka;
        private Label _vzorekRefer;
        private Label _vzorekPopis;
        private Label _mereniNazev;
        private Button _buttonUlozit;

        /// <summary>
        /// Id of the measurement currently being edited, whichever page it came from. Example:
        /// _mereniNove = 0 and _mereniOpravne = 57 give 57; 0 means none is selected.
        /// </summary>
        protected int Mereni
        {
            get { return _mereniNove > 0 ? _mereniNove : _mereniOpravne; }
        }

        #endregion

        #region OVERRIDES
        
        public F22141(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext) { /* NOOP */ }

        protected override void Finalizace()
        {
            // Head holds the sample and measurement labels, the inputs and the save button; the
            // tab control below holds the two browses.
            MakePanels(true);

            //---------
            // HEAD
            //---------

            _vzorekRefer = new Label("vzorek_refer", "Vzorek");
            _vzorekRefer.Bold = true;
            _vzorekRefer.TextColor = System.Drawing.Color.DarkRed;
            Head.AddChildControl(_vzorekRefer);

            _vzorekPopis = new Label("vzorek_popis", "Popis");
            _vzorekPopis.TextColor = System.Drawing.Color.Blue;
            Head.AddChildControl(_vzorekPopis);

            _mereniNazev = new Label("mereni", "Měření");
            _mereniNazev.Bold = true;
            _mereniNazev.TextColor = System.Drawing.Color.Green;
            Head.AddChildControl(_mereniNazev);

            // The value and measurement inputs sit side by side at the top, and the note input on
            // its own row below.
            Inputs inputs = new Inputs(PositionType.Top, 60);
            Head.AddChildControl(inputs);

            _inputHodnota = new Input("input_hodnota", "Hodnota");
            // Raises input_changed on each edit; ZpracujUdalostBody reads the measurement and note
            // from these events.
            _inputHodnota.TriggerInputChanged = true;
            inputs.AddChildControl(_inputHodnota);

            _inputMereni = new Input("input_mereni", "Měření");
            _inputMereni.TriggerInputChanged = true;
            inputs.AddChildControl(_inputMereni);

            Inputs inputs2 = new Inputs(PositionType.Bottom);
            Head.AddChildControl(inputs2);

            _inputPoznamka = new Input("input_poznamka");
            _inputPoznamka.TriggerInputChanged = true;
            _inputPoznamka.Placeholder = "Poznámka";
            inputs2.AddChildControl(_inputPoznamka);

            Buttons Buttons = new Buttons();
            Head.AddChildControl(Buttons);

            _buttonUlozit = new Button("button_ulozit", "Uložit");
            Buttons.AddChildControl(_buttonUlozit);

            //---------------
            // TabPage
            //---------------

            // *** TABPAGE-1
            TabZbyva = new TabPage("TabZbyva", "Zbývá", true);

            // *** TABPAGE-1 BROWSE
            WmsBrowse browse1 = new WmsBrowse("browse_zbyva", Sklad, "select_0", FuserData());
            // No row is preselected, so a measurement starts only when the user picks one.
            browse1.SelectFirstRow = false;
            browse1.EnableSelecting = true;
            browse1.EnableSorting = true;
            browse1.ButtonOK = true;
            TabZbyva.AddBrowse(browse1);

            TabControl.AddChildControl(TabZbyva);

            // *** TABPAGE-2
            TabHotovo = new TabPage("TabHotovo", "Hotovo", true);

            // *** TABPAGE-2 BROWSE
            WmsBrowse browse2 = new WmsBrowse("browse_hotovo", Sklad, "select_1", FuserData());
            browse2.SelectFirstRow = false;
            browse2.EnableSelecting = true;
            browse2.EnableSorting = true;
            // Delete clears a recorded result (row_deleted); the custom "Opravit" button appears
            // beside it on the recorded-measurements page.
            browse2.ButtonDelete = true;
            browse2.ButtonCustom = true;
            browse2.ButtonCustomLabel = "Opravit";
            TabHotovo.AddBrowse(browse2);

            TabControl.AddChildControl(TabHotovo);
        }

        /// <summary>
        /// Builds the screen and returns the sample picker as the first form; nothing is measured
        /// until a sample comes back via "SelectPodklad".
        /// </summary>
        protected override SwiftForm Inicializace()
        {
            // Cleared first so that a missing parameter, which defaults to "0", leaves no
            // organization from an earlier run.
            _organizace = null;
            string organizace = GetParametr("organizace", "0");
            if (organizace != "0")
                _organizace = Convert.ToInt32(organizace);

            // The labels and inputs must exist before the picker's comeback calls _ResetMereni and
            // ReLoadSelectedPage, which use them.
            Finalizace();
            return _SelectPodklad();
        }

        /// <summary>
        /// Forgets the measurement in progress and empties the inputs and their hints.
        /// _explicitniMereni is not cleared here; it is set again whenever a new measurement is
        /// selected.
        /// </summary>
        private void _ResetMereni()
        {
            _mereniNove = 0;
            _mereniOpravne = 0;

            _vyslednaHodnota = 0;
            _vysledneMereni = null;
            _vyberHodnot = false;
            _poznamka = null;

            _inputMereni.Text = "";
            _inputMereni.Placeholder = "";
            _inputHodnota.Text = "";
            _inputHodnota.Placeholder = "";
            _inputPoznamka.Text = "";
        }

        /// <summary>
        /// Refreshes the head and the browse on the selected page from the current state.
        /// Visibility is rebuilt from scratch on each call, so the field values alone decide what
        /// the user can enter next.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            // The page itself is the default focus; the branches below move focus to the input
            // that still needs filling.
            FocusedObject = TabControl.Controls[TabControl.SelectedIndex];

            string sql;

            // nactu data
            if (_vzorek > 0)
            {

                DbParameter vzorek = new DbParameter("@vzorek", _vzorek);
                sql = @"SELECT v.reference_subjektu vzorek_refer
,v.typ_materialu
,v.specifikace
FROM lcs.vzorek_22 v
WHERE v.cislo_subjektu = @vzorek";
                Datastore ds = SqlSelect.RetrieveDatastore(sql, vzorek);

                // Labels are filled only when exactly one sample matches; otherwise an error
                // message is raised.
                if (ds.RowCount() == 1)
                {
                    _vzorekRefer.Text = "VZOREK: " + ds.GetItemString(0, "vzorek_refer");
                    _vzorekPopis.Text = "TYP: " + ds.GetItemString(0, "typ_materialu") + "\r\nSPEC: " + ds.GetItemString(0, "specifikace");
                }
                else Message.Error("Chyba při načtení vzorku.");
            }
            else Message.Error("Vzorek musí být zadán.");

            // With no measurement selected, every input and the save button are hidden, so nothing
            // can be saved.
            if (Mereni == 0)
            {
                _mereniNazev.Text = "Vyber měření pro zápis.";
                _inputMereni.Invisible = true;
                _inputHodnota.Invisible = true;
                _inputPoznamka.Invisible = true;
                _buttonUlozit.Invisible = true;
            }
            else
            {

                // Everything is hidden first and then revealed step by step, so each input appears
                // only after the one before it has a value.
                _inputMereni.Invisible = true;
                _inputHodnota.Invisible = true;
                _inputPoznamka.Invisible = true;
                _buttonUlozit.Invisible = true;

                // Value-list path: value input first; once a value id is chosen, note and save
                // appear; for explicit properties the number input appears too. Focus goes to the
                // number input until a number is parsed, then to save.
                if (_vyberHodnot)
                {
                    _inputHodnota.Invisible = false;

                    if (_vyslednaHodnota > 0)
                    {
                        _inputPoznamka.Invisible = false;
                        _buttonUlozit.Invisible = false;

                        if (_explicitniMereni)
                        {
                            _inputMereni.Invisible = false;

                            if (_vysledneMereni.HasValue) FocusedObject = _buttonUlozit;
                            else FocusedObject = _inputMereni;
                        }
                        else FocusedObject = _buttonUlozit;
                    }
                    else FocusedObject = _inputHodnota;
                }
                else
                {
                    // Number-only path: the measurement input is always shown; note and save
                    // appear once a number has been parsed.
                    _inputMereni.Invisible = false;

                    if (_vysledneMereni.HasValue)
                    {
                        _inputPoznamka.Invisible = false;
                        _buttonUlozit.Invisible = false;

                        FocusedObject = _buttonUlozit;
                    }
                    else FocusedObject = _inputMereni;
                }

                // The chosen value's id is shown as that record's "hodnota" text, not as the id.
                if (_vyslednaHodnota > 0) _inputHodnota.Text = SqlSelect.GetAttributeString(22664, _vyslednaHodnota, "hodnota", AttributeTypes.Integer);
                // Up to six decimals with trailing zeros dropped, e.g. 12.500000 becomes "12.5".
                if (_vysledneMereni.HasValue) _inputMereni.Text = _vysledneMereni.Value.ToString("0.######");
                _inputPoznamka.Text = _poznamka;

                // Prefix tells whether this is a new measurement or a correction; the property's
                // reference and name are appended below.
                if (_mereniNove > 0) _mereniNazev.Text = "Nové měření: ";
                else if (_mereniOpravne > 0) _mereniNazev.Text = "Oprava měření: ";

                sql = @"select vz.reference_subjektu vlastnost_refer
,vz.nazev_subjektu vlastnost_nazev
,z.reference_subjektu zkouska_refer
,z.nazev_subjektu zkouska_nazev
from lcs.merena_vlastnost_22 mv
join lcs.vlastnost_zkousky_22 vz on vz.cislo_subjektu = mv.vlastnost_zkousky
join lcs.zkouska_22 z on z.cislo_subjektu = vz.zkouska
where mv.cislo_nonsubjektu = @zapis";
                // Reads the first row without checking the row count; the lookup is by the
                // measured-property record's own number.
                Datastore ds = SqlSelect.RetrieveDatastore(sql, new DbParameter("@zapis", Mereni));

                _mereniNazev.Text += ds.GetItemString(0, "vlastnost_refer") + " - " + ds.GetItemString(0, "vlastnost_nazev");
            }

            // The browse parameters are rebuilt each time so the query sees the current sample and
            // measurement.
            TabPage tabP = TabControl.Controls[TabControl.SelectedIndex] as TabPage;

            // Nastavení parametrů pro browse, které se vykoná z pluginu tlačítkem ReLoadData
            tabP.Browse.BrowseUserData = new SwiftKeyValueList(FuserData());

            // Načtení dat do browse
            tabP.Browse.LoadData();
        }

        /// <summary>
        /// Parameters handed to both browses and to the select forms. "vzorek" and "podklad" both
        /// carry the sample number, and "mereni" carries the active measurement, 0 when none is
        /// selected.
        /// </summary>
        public override KeyValueList FuserData()
        {
            KeyValueList result = base.FuserData();

            result.Reset("vzorek", _vzorek);
            result.Reset("podklad", _vzorek);
            result.Reset("mereni", Mereni);
            result.Reset("organizace", _organizace);
            
            return result;
        }

        /// <summary>
        /// Reloads the "Zbývá" browse and counts what is left. With zero rows it asks
        /// "DotazUzavreni" whether to close the whole sample; otherwise it goes back to the sample
        /// picker. Either branch returns a new form, never null.
        /// </summary>
        private SwiftForm KontrolaUzavreni()
        {
            SwiftForm result = null;
            TabZbyva.Browse.BrowseUserData = new SwiftKeyValueList(FuserData());
            TabZbyva.Browse.LoadData();
            if (TabZbyva.Browse.DataStore.RowCount() == 0) result = new QuestionForm(Sklad, Uzivatel, "Všechna měření byla provedena. \r\n Chcete uzavřít celý vzorek?", "DotazUzavreni");
            else result = _SelectPodklad();
            return result;
        }
        
        /// <summary>
        /// Central event handler. Each branch updates the measurement state; the final block
        /// reloads the page only when the form stays open and no new form was raised.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            bool upozornovat = default(bool);
            string hodnota, mereni;
            SelectForm vyberHodnoty;
            string report;
            switch (udalost)
            {
                case SwiftEvent.form_closed:

                    // && binds tighter than ||, so the question is asked only when a visible value
                    // or measurement input still holds text; hidden inputs are ignored.
                    if (!_inputHodnota.Invisible && !string.IsNullOrWhiteSpace(_inputHodnota.Text)
                        || !_inputMereni.Invisible && !string.IsNullOrWhiteSpace(_inputMereni.Text)) newForm = new QuestionForm(Sklad, Uzivatel, "Zadané hodnoty nebyly uloženy. \r\n Chcete funkci opravdu ukončit?", "DotazUkonceni");
                    else newForm = KontrolaUzavreni();
                    if (newForm == null) base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;

                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        #region Button          

                        // Save. For value-list properties the typed text is first resolved through
                        // the value select form; the record is written only once a value id is
                        // known.
                        case "button_ulozit":
                            _poznamka = _inputPoznamka.Text;
                            hodnota = _inputHodnota.Text;
                            if (_vyberHodnot)
                            {
                                // The typed text goes in as the reference, so with non-empty text
                                // the dialog is not forced and a matching value can resolve
                                // directly.
                                vyberHodnoty = _SelectHodnotu(hodnota, Mereni);
                                _vyslednaHodnota = vyberHodnoty.Value(out report);

                                // With no value resolved, the select dialog is returned as the new
                                // form. The break leaves the inner switch before the write, and
                                // the "SelectHodnotu" comeback stores the choice; the user then
                                // presses save again.
                                if (_vyslednaHodnota == 0)
                                {
                                    newForm = vyberHodnoty;
                                    break;
                                }
                            }

                            mereni = _inputMereni.Text;
                            // The number is parsed when the property has no value list, or when it
                            // is explicit and the input is not empty. A value-list property that
                            // is not explicit keeps whatever _vysledneMereni already holds.
                            if (!_vyberHodnot || (_explicitniMereni && !string.IsNullOrEmpty(mereni)))
                            {
                                try
                                {
                                    _vysledneMereni = Services.ConvertToDecimal(mereni);
                                }
                                catch
                                {
                                    Message.Error("GatWMS023172", mereni);
                                }
                            }

                            // The record is marked "A" and saved only when parsing above succeeded
                            // (Message.Error throws).
                            using (INrsInstance inst = Noris.Srv.NrsInstance.GetInstance(22673))
                            {
                                // Loads the measured-property record by the active measurement id.
                                // It writes the value only if one was chosen and the number only
                                // when number-only or parsed, always overwrites the note, and sets
                                // "stav" to "A".
                                inst.Retrieve(Mereni);
                                if (_vyslednaHodnota > 0) inst.DataContainer.SetItem(inst.Master, 0, "vysledna_hodnota", _vyslednaHodnota);
                                if (!_vyberHodnot || _vysledneMereni.HasValue) inst.DataContainer.SetItem(inst.Master, 0, "vysledek_mereni", _vysledneMereni);
                                inst.DataContainer.SetItem(inst.Master, 0, "poznamka", _poznamka);
                                inst.DataContainer.SetItem(inst.Master, 0, "stav", "A");
                                inst.Update();
                            }

                            // Clears the head so the next measurement starts empty; the reload
                            // that follows refreshes the browse.
                            _ResetMereni();
                            break;
                        #endregion

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;

                case SwiftEvent.row_selected:
                    switch (objectId)
                    {
                        #region Browse1

                        case "browse_zbyva":
                            
                            // The browse translates the selection into the chosen row's key,
                            // returned as a string; an empty result changes nothing.
                            WmsBrowse browse_0 = (WmsBrowse)dic[objectId];
                            string result_0 = browse_0.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.ENTIRE, ref upozornovat);
                            if (!string.IsNullOrEmpty(result_0))
                            {
                                _ResetMereni();
                                _mereniNove = Services.ConvertToInt(result_0, 0);
                                // The value select form is built only to count rows; it is never
                                // shown. A count above zero switches this measurement to the
                                // value-list path.
                                SelectForm vybHod = _SelectHodnotu("", _mereniNove);
                                _vyberHodnot = vybHod.RowCount > 0; 
                                _explicitniMereni = _ExplicitniMereni(_mereniNove);
                                _inputHodnota.Placeholder = "";
                            }
                            
                            break;

                        #endregion

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;
                
                case SwiftEvent.row_edited:
                    switch (objectId)
                    {
                        #region Browse2

                        case "browse_hotovo":
                            
                            // Reopens a recorded measurement for correction with empty inputs; its
                            // stored value and number are shown only as placeholders, so they must
                            // be entered again before saving.
                            WmsBrowse browse_1 = (WmsBrowse)dic[objectId];
                            string result_1 = browse_1.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.ENTIRE, ref upozornovat);

                            if (!string.IsNullOrEmpty(result_1))
                            {
                                _ResetMereni();
                                _mereniOpravne = Services.ConvertToInt(result_1, 0);
                                SelectForm vybHod = _SelectHodnotu("", _mereniOpravne);
                                _vyberHodnot = vybHod.RowCount > 0;

                                _explicitniMereni = _ExplicitniMereni(_mereniOpravne);

                                string sql = @"select 
 mv.vysledek_mereni
,mv.vysledna_hodnota
,mv.poznamka
,hm.hodnota
from lcs.merena_vlastnost_22 mv
left outer join lcs.hodnota_mereni_22 hm on hm.cislo_nonsubjektu = mv.vysledna_hodnota
where mv.cislo_nonsubjektu = @zapis";
                                Datastore ds = SqlSelect.RetrieveDatastore(sql, new DbParameter("@zapis", _mereniOpravne));
                                int vysledHodId = ds.GetItemInt32(0, "vysledna_hodnota");
                                // Placeholders are set only for stored data: a value id above 0,
                                // and a non-null number formatted like the input (e.g. 3.250000 as
                                // "3.25").
                                if (vysledHodId > 0) _inputHodnota.Placeholder = ds.GetItemString(0, "hodnota");
                                if (!ds.IsNull(0, "vysledek_mereni")) _inputMereni.Placeholder = ds.GetItemDecimal(0, "vysledek_mereni").ToString("0.######");
                                // The stored note goes into the state field, so ReLoadSelectedPage
                                // puts it back as real text, unlike the value and number.
                                _poznamka = ds.GetItemString(0, "poznamka");
                            }

                            break;

                        #endregion

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;

                case SwiftEvent.row_deleted:
                    switch (objectId)
                    {
                        #region Browse2

                        case "browse_hotovo":

                            WmsBrowse b = (WmsBrowse)dic[objectId];
                            string parametr2 = b.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.ENTIRE, ref upozornovat);

                            if (!string.IsNullOrEmpty(parametr2))
                            {
                                // Clearing a result nulls the number, value and note and sets
                                // "stav" back to "N".
                                int mereniId = Services.ConvertToInt(parametr2, 0);
                                using (INrsInstance inst = Noris.Srv.NrsInstance.GetInstance(22673))
                                {
                                    inst.Retrieve(mereniId);
                                    inst.Master.SetNull(0, "vysledek_mereni");
                                    inst.Master.SetNull(0, "vysledna_hodnota");
                                    inst.Master.SetNull(0, "poznamka");
                                    inst.DataContainer.SetItem(inst.Master, 0, "stav", "N");
                                    inst.Update();
                                }
                                // If the cleared record is the one open in the head, the head is
                                // reset so it does not hold a stale id.
                                if (mereniId == Mereni) _ResetMereni();
                            }

                            break;

                        #endregion

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;

                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        // Value text is not parsed on each keystroke; it is resolved when the user
                        // saves.
                        case "input_hodnota":
                            break;

                        case "input_mereni":

                            mereni = _inputMereni.Text;
                            // Parsed on every change, so ReLoadSelectedPage can show the note and
                            // save button as soon as a valid number is present.
                            try { _vysledneMereni = Services.ConvertToDecimal(mereni); }
                            catch { Message.Error("GatWMS023172", mereni); }

                            break;

                        case "input_poznamka":

                            _poznamka = _inputPoznamka.Text;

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

            // Every handled event that leaves the form open and raises no new form refreshes the
            // head and the selected page.
            if (!closed && newForm == null)
            {
                ReLoadSelectedPage();
            }

        }

        /// <summary>
        /// Handles answers from the forms this function opened, matched by their flow keys.
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "SelectPodklad":
                    // Cancelling the sample picker closes the whole function; choosing a sample
                    // starts over on the first page with a clean head.
                    if (!inputParams.GetBoolean("canceled"))
                    {
                        _vzorek = inputParams.GetInt32("value");
                        _ResetMereni();
                        TabControl.SelectedIndex = 0;
                    }
                    else closed = true;
                    break;

                case "SelectHodnotu":
                    if (!inputParams.GetBoolean("canceled"))
                    {
                        // A cancelled value pick keeps the previous value id, 0 after a reset.
                        _vyslednaHodnota = inputParams.GetInt32("value");
                    }
                    break;

                case "DotazUkonceni":
                    switch (inputParams["answer"] as string)
                    {
                        case "yes":
                        case "ok":
                            // Leaving despite unsaved input continues with the same close check as
                            // a clean close.
                            newForm = KontrolaUzavreni();
                            break;
                        case "no":
                        case "cancel":
                            // Declining keeps the form open; the reload below then shows the
                            // unsaved input again.
                            closed = false;
                            break;
                    }
                    break;

                case "DotazUzavreni":
                    switch (inputParams["answer"] as string)
                    {
                        case "yes":
                        case "ok":
                            using (INrsInstance inst = Noris.Srv.NrsInstance.GetInstance(22546))
                            {
                                inst.Retrieve(_vzorek);
                                // The end date is written only if still empty, so confirming again
                                // keeps the first date. Once set, the sample drops out of the
                                // default picker query, which lists only samples with a null date.
                                if (inst.Master.IsNull(0, "datum_ukonceni_mereni"))
                                {
                                    inst.DataContainer.SetItem(inst.Master, 0, "datum_ukonceni_mereni", Globals.GetDate());
                                    inst.Update();
                                }
                            }
                            break;
                        case "no":
                        case "cancel":
                            break;
                    }
                    // Whatever the answer, the user returns to the sample picker for the next
                    // sample.
                    newForm = _SelectPodklad();
                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }

            if (!closed && newForm == null)
            {
                ReLoadSelectedPage();
            }

        }

        /// <summary>
        /// Supplies no close dialog; the unsaved-input question is raised in the form_closed branch
        /// of ZpracujUdalostBody instead.
        /// </summary>
        protected override CloseDialog CloseDialogForm()
        {
            return null;
        }

        /// <summary>
        /// Sample picker. By default it lists samples whose measuring is not finished, ordered by
        /// the second column (the sample reference); the "select_podklad" parameter can replace the
        /// query.
        /// </summary>
        private SwiftForm _SelectPodklad()
        {
            string sql = @"SELECT v.cislo_subjektu
,v.reference_subjektu AS [Vzorek]
,v.typ_materialu AS [Typ]
,v.specifikace AS [Specifikace]
FROM lcs.vzorek_22 v
WHERE v.datum_ukonceni_mereni is null
ORDER BY 2";
            string select = GetParametr("select_podklad", sql);
            // The dialog is always shown and nothing is preselected, so the user must pick a
            // sample or cancel, and cancelling closes the function.
            SelectForm.Config sf = new SelectForm.Config()
            {
                AlwaysShowDialog = true,
                RowFilter = true,
                AllowBarCodeRead = true,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                SelectFirstRow = false,
                Code = select,
                Nadpis = "Výběr vzorku"
            };

            return new SelectForm(Sklad, Uzivatel, "SelectPodklad", sf);
        }

        /// <summary>
        /// Lists the value-list entries linked to the measured property's test property, in their
        /// "cislo" order. An empty kontextRefer forces the dialog; otherwise the text may resolve
        /// to a value without it.
        /// </summary>
        private SelectForm _SelectHodnotu(string kontextRefer, int mereni)
        {
            string sql = @"SELECT hm.cislo_nonsubjektu
,hm.hodnota AS [Hodnota]
,hm.popis AS [Popis]
FROM lcs.hodnota_mereni_22 hm
JOIN lcs.vlastnost_zkousky_22 vz ON vz.poradac_hodnot_mereni = hm.cislo_poradace
JOIN lcs.merena_vlastnost_22 mv ON mv.vlastnost_zkousky = vz.cislo_subjektu
WHERE mv.cislo_nonsubjektu = " + Format.ToSql(mereni) + @"
ORDER BY hm.cislo
";
            SelectForm.Config sf = new SelectForm.Config()
            {
                Reference = kontextRefer,
                AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = Message.GetMessage("Výběr hodnoty"),
                Code = sql
            };

            return new SelectForm(Sklad, Uzivatel, "SelectHodnotu", sf);
        }

        /// <summary>
        /// Reads the property's explicit-entry flag; any result other than "A", including the "N"
        /// fallback, gives false.
        /// </summary>
        private bool _ExplicitniMereni(int mereni)
        {
            string sql = @"select vz.zadavat_mereni_hodnoty
from lcs.vlastnost_zkousky_22 vz
join lcs.merena_vlastnost_22 mv on mv.vlastnost_zkousky = vz.cislo_subjektu
where mv.cislo_nonsubjektu = " + Format.ToSql(mereni);
            return SqlSelect.GetString(sql, "N") == "A";
        }

        #endregion
	}
}
