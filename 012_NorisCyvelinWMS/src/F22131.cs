/*
 * Drives a receipt-registration screen where the user loads a klec (a lcs.wms_zasilka_22 record),
 * can change its primary obal, and enters a hmotnost that is saved back to the record through
 * NrsInstance 22351. Finalizace builds the head controls and must run before ReLoadSelectedPage,
 * which dereferences them. ZpracujUdalostBody turns typed input or a scanned code into a klec,
 * obal or hmotnost request. A klec or obal request either resolves directly or opens a SelectForm
 * whose answer returns through ZpracujUdalostComeBack. The fields _baleni and _dodavatel carry the
 * loaded record between events, and each event that leaves the form open with no new form pending
 * ends in ReLoadSelectedPage, which redraws the screen from _baleni.
 */
using Noris.Repo;
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Noris.Cyvelin.WMS
{
    /// <summary>Registrace přijmutí do skladu</summary>
    [Serializable]
    public class F22131 : FFunction
    {
        /// <summary>
        /// Subject number of the loaded klec record, 0 when none is loaded; set by _ZmenaBaleni,
        /// reset to 0 after a weight is saved, and used by ReLoadSelectedPage to decide whether the
        /// obal and hmotnost inputs are shown.
        /// </summary>
        private int _baleni = 0;
        /// <summary>
        /// Dodavatel of the loaded klec, exposed to the select forms through FuserData; it is not
        /// cleared when _baleni is reset, so it keeps the last loaded value.
        /// </summary>
        private int _dodavatel = 0;
        /// <summary>
        /// Controls stay null until Finalizace creates them, so ReLoadSelectedPage and the event
        /// handlers depend on Finalizace having run first.
        /// </summary>
        private Label _obalLabel = null;
        private Input _klecInput = null;
        private Input _obalInput = null;
        private Input _hmotnostInput = null;
        /// <summary>
        /// These labels exist from construction and are only filled with text in
        /// ReLoadSelectedPage.
        /// </summary>
        private Label _objednavkaLabel = new Label("label_objednavka", "");
        private Label _dodavatelLabel = new Label("label_dodavatel", "");

        /// <summary>Konstruktor</summary>
        /// <param name="cislo">Číslo function</param>
        /// <param name="sklad">Číslo skladu</param>
        /// <param name="uzivatel">Číslo uživatele</param>
        /// <param name="modul">Číslo modulu</param>
        /// <param name="kontext">Kontext</param>
        public F22131(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, Object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>Nalití parametrů</summary>
        public override KeyValueList FuserData()
        {
            KeyValueList ret = base.FuserData();
            // The default obal query refers to a :dodavatel parameter, and this key is how the
            // current dodavatel travels with UserData into the SelectForm.
            ret.Reset("dodavatel", _dodavatel);
            return ret;
        }

        /// <summary>Finalizace</summary>
        protected override void Finalizace()
        {
            base.MakePanels(false);

            // Head
            Inputs inputs1 = new Inputs(PositionType.Absolute, 60);
            // TriggerInputChanged makes each edit raise input_changed, which ZpracujUdalostBody
            // routes by the control id "input_klec".
            _klecInput = new Input("input_klec", "Číslo klece")
            {
                LabelColor = Color.DarkGreen,
                TriggerInputChanged = true,
            };
            inputs1.AddChildControl(_klecInput);
            this.Head.AddChildControl(inputs1);

            _objednavkaLabel.TextColor = Color.DarkRed;
            _objednavkaLabel.Bold = true;
            this.Head.AddChildControl(_objednavkaLabel);

            _dodavatelLabel.TextColor = Color.DarkRed;
            this.Head.AddChildControl(_dodavatelLabel);

            Inputs inputs2 = new Inputs(PositionType.Absolute, 60);
            _obalInput = new Input("input_obal", "Obal")
            {
                LabelColor = Color.Blue,
                ClearButton = true,
                TriggerInputChanged = true,
            };
            inputs2.AddChildControl(_obalInput);
            this.Head.AddChildControl(inputs2);
            _obalLabel = new Label("label_obal", "")
            {
                TextColor = Color.Blue,
                Bold = true,
            };
            this.Head.AddChildControl(_obalLabel);

            Inputs inputs3 = new Inputs(PositionType.Absolute, 60);
            _hmotnostInput = new Input("input_hmotnost", "Hmotnost (kg)")
            {
                LabelColor = Color.Blue,
                ClearButton = true,
                TriggerInputChanged = true,
            };
            inputs3.AddChildControl(_hmotnostInput);
            this.Head.AddChildControl(inputs3);

            // Panel1
            this.ReLoadSelectedPage();
        }

        /// <summary>Nová inicializace Panelu</summary>
        protected override void ReLoadSelectedPage()
        {
            // Everything is cleared and hidden first so values from a previously loaded klec never
            // remain on screen when _baleni is 0.
            _obalInput.Invisible = true;
            _hmotnostInput.Invisible = true;
            _klecInput.Text = "";
            _objednavkaLabel.Text = "";
            _dodavatelLabel.Text = "";
            _obalInput.Text = "";
            _obalLabel.Text = "";
            _hmotnostInput.Text = "";
            _hmotnostInput.Placeholder = "";
            FocusedObject = _klecInput;

            // Only a loaded klec shows the obal and hmotnost inputs and fills the labels from the
            // database.
            if(_baleni > 0)
            {
                _obalInput.Invisible = false;
                _hmotnostInput.Invisible = false;
                DbParameter p = new DbParameter("baleni", _baleni);
                // All joins are inner joins, so a record without obal, order link or dodavatel
                // returns no row; _ZmenaBaleni checks these conditions before _baleni is ever set.
                string sql = "select z.reference_subjektu baleni_refer\r\n,z.primarni_obal obal\r\n,z.hmotnost\r\n,kks.reference_subjektu obal_refer\r\n,kks.nazev_subjektu obal_nazev\r\n,h.reference_subjektu objednavka_refer\r\n,h.nazev_subjektu objednavka_nazev\r\n,o.nazev_subjektu dodavatel_nazev\r\nfrom lcs.wms_zasilka_22 z\r\njoin lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = z.primarni_obal\r\njoin lcs.vztahysubjektu vs on vs.cislo_vztahu = 24878 and vs.cislo_vztaz_subjektu = z.cislo_subjektu\r\njoin lcs.sk_hlavicka h on h.cislo_subjektu = vs.cislo_subjektu\r\njoin lcs.organizace o on o.cislo_subjektu = z.dodavatel\r\nwhere z.cislo_subjektu = @baleni";
                Datastore ds = SqlSelect.RetrieveDatastore(sql, p);
                // Exactly one row is expected; any other count is reported with the count as the
                // %0 argument.
                if (ds.RowCount() != 1)
                    Message.ErrorWithContext(22351, 0, _baleni, "Nepodařilo se jednoznačně (%0) dotáhnout informace o zásilce.", ds.RowCount().ToString());
                _klecInput.Text = ds.GetItemString(0, "baleni_refer");
                _objednavkaLabel.Text = ds.GetItemString(0, "objednavka_refer");
                _dodavatelLabel.Text = ds.GetItemString(0, "dodavatel_nazev");
                _obalInput.Text = ds.GetItemString(0, "obal_refer");
                _obalLabel.Text = ds.GetItemString(0, "obal_nazev");
                // A database null reads as zero, and zero is treated as no stored weight, leaving
                // both text and placeholder empty.
                decimal hmotnost = ds.GetItemDecimal(0, "hmotnost", decimal.Zero);
                if(hmotnost != decimal.Zero)
                {
                    // The placeholder keeps the stored weight so form_closed can tell an unsaved
                    // edit; for example 12.5 formats as "12.5", or "12,5" in a culture using a
                    // decimal comma, with at most six decimals and no trailing zeros.
                    _hmotnostInput.Placeholder = hmotnost.ToString("0.######", Current.UserCulture());
                    _hmotnostInput.Text = hmotnost.ToString("0.######", Current.UserCulture());
                }
                // After a klec loads, focus moves to the weight, so a following scan is not routed
                // to the obal branch.
                FocusedObject = _hmotnostInput;
            }

            base.ReLoadSelectedPage();
        }

        /// <summary>Zpracování události</summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // At most one of these is set per event; null means that field was not touched, and
            // the checks below test klec, then obal, then hmotnost.
            string input_klec = null;
            string input_obal = null;
            string input_hmotnost = null;

            switch (udalost)
            {
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_klec":
                            input_klec = _klecInput.Text;
                            break;
                        case "input_obal":
                            input_obal = _obalInput.Text;
                            break;
                        case "input_hmotnost":
                            input_hmotnost = _hmotnostInput.Text;
                            break;
                    }
                    break;
                case SwiftEvent.code_scanned:
                    // Missing scan values default to empty strings rather than null.
                    string code_value = inputParams.GetItemString(0, "code_value", "");
                    string code_type = inputParams.GetItemString(0, "code_type", "");
                    // A scan goes to obal only while the obal input has focus; with the weight or
                    // klec input focused the code is parsed as a klec.
                    if (FocusedObject == _obalInput)
                        input_obal = ParsovaniCarovehoKoduCwl.GetCodePart(code_type, code_value, SwiftDimension.Packaging, Sklad, Caller.Cowley);
                    else
                        input_klec = ParsovaniCarovehoKoduCwl.GetCodePart(code_type, code_value, SwiftDimension.Case, Sklad, Caller.Cowley);
                    break;
                case SwiftEvent.form_closed:
                    // Closing asks for confirmation when the weight text differs from the stored
                    // value in the placeholder; for example stored "12.5" and typed "13" opens the
                    // DotazUkonceni question, whose answer is handled in ZpracujUdalostComeBack.
                    if (!string.IsNullOrEmpty(_hmotnostInput.Text) && _hmotnostInput.Text != _hmotnostInput.Placeholder)
                        newForm = new QuestionForm(Sklad, Uzivatel, "Zadaná hmotnost nebyla uložena. \r\n Chcete funkci opravdu ukončit?", "DotazUkonceni", false);
                    else
                        base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }

            if (input_klec != null)
            {
                SelectForm sf;
                // A positive id means the reference resolved directly; otherwise the returned
                // SelectForm is shown and its choice arrives later under the SelectKlec flow key.
                int klec = _SelectKlec(input_klec, out sf);
                if (klec > 0)
                    _ZmenaBaleni(klec);
                else
                    newForm = sf;
            }
            else if (input_obal != null)
            {
                SelectForm sf;
                int obal = _SelectObal(input_obal, out sf);
                if (obal > 0)
                    _ZmenaObalu(obal);
                else
                    newForm = sf;
            }
            else if (input_hmotnost != null)
            {
                // The text is converted with Services.ConvertToDecimal; a conversion failure and a
                // negative value are each reported, and zero is stored as null to clear the
                // weight.
                decimal? hmotnost = null;
                try
                {
                    hmotnost = Services.ConvertToDecimal(input_hmotnost);
                }
                catch
                {
                    Message.Error("GatWMS023172", input_hmotnost);
                }
                if (hmotnost.Value < decimal.Zero)
                    Message.Error("GatWMS022566");
                if (hmotnost.Value == decimal.Zero)
                    hmotnost = null;

                // The same value is written to both hmotnost and pocet_jednotka of the record
                // loaded by _baleni before Update saves it.
                using (var ni = NrsInstance.GetInstance(22351))
                {
                    ni.Retrieve(_baleni);
                    ni.DataContainer.SetItem(ni.Master, 0, "hmotnost", hmotnost);
                    ni.DataContainer.SetItem(ni.Master, 0, "pocet_jednotka", hmotnost);
                    ni.Update();
                }
                // Clearing _baleni after saving makes the reload hide the inputs and return focus
                // to the klec input for the next record.
                _baleni = 0;
            }
            // The page is redrawn only when the form stays open and no dialog is pending, since a
            // pending dialog's result triggers its own reload on return.
            if (!closed && newForm == null)
                ReLoadSelectedPage();
        }

        /// <summary>Zpracování návratu z jiného formuláře</summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "DotazUkonceni":
                    // Yes or ok confirms closing, no or cancel keeps the form open, and any other
                    // answer leaves closed as it was.
                    switch (inputParams["answer"])
                    {
                        case "yes":
                        case "ok":
                            closed = true;
                            break;
                        case "no":
                        case "cancel":
                            closed = false;
                            break;
                        default:
                            break;
                    }
                    break;
                case "SelectKlec":
                    // A cancelled selection changes nothing; otherwise the chosen subject number
                    // is applied the same way as a direct resolution.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int klec = inputParams.GetInt32("value", 0);
                        _ZmenaBaleni(klec);
                    }
                    break;
                case "SelectObal":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int obal = inputParams.GetInt32("value", 0);
                        _ZmenaObalu(obal);
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
            if (!closed && newForm == null)
                ReLoadSelectedPage();
        }

        /// <summary>Nastaví OutputParamy a provede definovanou akci</summary>
        /// <returns>Instance Closeru</returns>
        protected override CloseDialog CloseDialogForm()
        {
            return null;
        }

        /// <summary>Změna baleni</summary>
        /// <param name="klec">Kontextová reference klece</param>
        protected void _ZmenaBaleni(int klec)
        {
            DbParameter p = new DbParameter("baleni", klec);
            // The left join keeps the row even without an order link, so objednavka reads as 0 and
            // gets its own message instead of a row-count error.
            string sql = "select z.stav_zasilky\r\n,z.primarni_obal obal\r\n,vs.cislo_subjektu objednavka\r\n,z.dodavatel\r\nfrom lcs.wms_zasilka_22 z\r\nleft outer join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24878 and vs.cislo_vztaz_subjektu = z.cislo_subjektu\r\nwhere z.cislo_subjektu = @baleni";
            Datastore ds = SqlSelect.RetrieveDatastore(sql, p);
            if (ds.RowCount() != 1)
                Message.ErrorWithContext(22351, 0, klec, "Nepodařilo se jednoznačně (%0) dotáhnout informace o zásilce.", ds.RowCount().ToString());
            int stav_wms = ds.GetItemInt32(0, "stav_zasilky", 0);
            // Only stav_zasilky 10 is accepted; the message shows the display text of 10 from the
            // stav_zasilky_wms edit style, not the record's actual state.
            if (stav_wms != 10)
                Message.ErrorWithContext(22351, 0, klec, "GatWMS022420", EditStyles.GetDisplayValue("stav_zasilky_wms", 10));
            if (ds.GetItemInt32(0, "obal", 0) == 0)
                Message.ErrorWithContext(22351, 0, klec, "Načtená klec nemá přiřazen obal.");
            if (ds.GetItemInt32(0, "objednavka", 0) == 0)
                Message.ErrorWithContext(22351, 0, klec, "Načtená klec není přiřazena k objednávce.");
            int dodavatel = ds.GetItemInt32(0, "dodavatel", 0);
            if (dodavatel == 0)
                Message.ErrorWithContext(22351, 0, klec, "Načtená klec nemá zadaného dodavatele.");

            // State is assigned only after every check, and the weight text is cleared so the
            // reload fills it from the database.
            _baleni = klec;
            _dodavatel = dodavatel;
            _hmotnostInput.Text = "";
        }

        /// <summary>Změna obalu</summary>
        /// <param name="obal">Kontextový obal</param>
        protected void _ZmenaObalu(int obal)
        {
            // A klec must be loaded because the obal change is written to the _baleni record.
            if (_baleni == 0)
                Message.Error("Nejdříve je třeba načíst klec.");
            using (var ni = NrsInstance.GetInstance(22351))
            {
                ni.Retrieve(_baleni);
                // Choosing the current primary obal only raises a warning with its reference;
                // otherwise the relation is replaced and saved.
                if (obal == ni.Master.GetItemInt32(0, "primarni_obal", 0))
                    Message.WarningWithContext(ni.ClassNumber, ni.FolderNumber, ni.RecordNumber, "Zadaný obal (%0) je shodný s původním obalem klece.", SqlSelect.GetReference(obal));
                else
                {
                    ni.DataContainer.SetRelation(ni.Master, 0, "primarni_obal", obal);
                    ni.Update();
                }
            }
        }

        /// <summary>
        /// Resolves a klec reference to its subject number through a SelectForm; the select_klec
        /// parameter, when set, replaces the default query, and an empty reference always opens the
        /// dialog. The form is returned through selectForm so the caller can show it when the value
        /// is not positive.
        /// </summary>
        protected int _SelectKlec(string kontextRefer, out SelectForm selectForm)
        {
            string selectCommand = GetParametr("select_klec", "");
            if (string.IsNullOrEmpty(selectCommand))
            {
                selectCommand = "SELECT DISTINCT z.cislo_subjektu,\r\nz.reference_subjektu AS [Klec]\r\nFROM lcs.wms_zasilka_22 z\r\nORDER BY z.reference_subjektu DESC\r\n";
            }

            selectForm = null;
            SelectForm.Config cfg = new SelectForm.Config()
            {
                Reference = kontextRefer,
                AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.Case,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = Message.GetMessage("Výběr klece"),
                Code = selectCommand,
            };

            selectForm = new SelectForm(Sklad, Uzivatel, "SelectKlec", cfg)
            {
                Audio = "Warning",
            };
            string returnSqlCommandWhere;
            // The returned WHERE text is not used; only the selected number matters.
            return selectForm.Value(out returnSqlCommandWhere);
        }

        protected int _SelectObal(string kontextRefer, out SelectForm selectForm)
        {
            // The obal list depends on the dodavatel of the loaded klec, so a dodavatel is
            // required first.
            if (_dodavatel == 0)
                Message.Error("Není zadán dodavatel.");
            string selectCommand = GetParametr("select_obal", "");
            if (string.IsNullOrEmpty(selectCommand))
            {
                // The default lists stock cards of type O or V linked to the dodavatel through
                // relation 24850, marking type V with X in the Vratný column.
                selectCommand = "SELECT DISTINCT kks.cislo_subjektu,\r\nkks.reference_subjektu AS [Obal],\r\nkks.nazev_subjektu AS [Název],\r\niif(kks.typ_kmen_karta = 'V', 'X', '') AS [Vratný]\r\nFROM lcs.kmenova_karta_skladu kks\r\nJOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24850 AND vs.cislo_vztaz_subjektu = kks.cislo_subjektu and vs.cislo_subjektu = :dodavatel\r\nWHERE kks.typ_kmen_karta in ('O', 'V')\r\n";
            }

            selectForm = null;
            SelectForm.Config cfg = new SelectForm.Config()
            {
                Reference = kontextRefer,
                AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.Packaging,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = Message.GetMessage("Výběr obalu"),
                Code = selectCommand,
            };

            selectForm = new SelectForm(Sklad, Uzivatel, "SelectObal", cfg)
            {
                Audio = "Warning",
            };
            string returnSqlCommandWhere;
            // Same contract as _SelectKlec: a positive number when resolved, otherwise the
            // SelectObal form for the caller to show.
            return selectForm.Value(out returnSqlCommandWhere);
        }
    }
}
