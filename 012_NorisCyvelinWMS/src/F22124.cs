/*
 * Moves goods that sit on a warehouse's implicit location (the receiving position) to a chosen
 * target location, one item at a time. Finalizace builds the header inputs, the button and two
 * tabs. One tab's browse lists stock rows that still have quantity on the implicit location; the
 * other lists the items already created for the current WMS document. User actions arrive in
 * ZpracujUdalostBody. A typed or scanned reference is resolved through a SelectForm, either at
 * once or through a dialog whose result returns to ZpracujUdalostComeBack under the dialog's flow
 * key. The private fields carry the chosen values between events, and _ResetForm clears them.
 * _SetFocus moves focus to the first missing value, and the button then creates a WMS item and an
 * internal transfer through _ZalozPolozku.
 */
using Noris.LCS.Warehouse;
using static Noris.Repo.Classes;
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Třída pro formulář 'F22124'.
    /// Tento dialog slouží k zaskladnění přijatého zboží z příjmové pozice.
    /// </summary>
    [Serializable]
    public class F22124 : FDoklad
    {
        /// <summary>
        /// Záložka pro příjem.
        /// </summary>
        protected TabPage TabPrijato;

        /// <summary>
        /// Záložka pro pozice.
        /// </summary>
        protected TabPage TabPozice;

        /// <summary>
        /// Záložka pro objednávky.
        /// </summary>
        protected TabPage TabObjednavky;

        /// <summary>
        /// Záložka pro zaskládněno.
        /// </summary>
        protected TabPage TabZaskladneno;

        /// <summary>
        /// ID of the selected stock row, or 0 when no goods are chosen; _SetFocus, _ZalozPolozku
        /// and the position query in _SelectPozice all read it.
        /// </summary>
        private int _stavSkladu;
        /// <summary>
        /// Chosen customer subject; 0 means none, and it is only required when _sledovatUzId is
        /// true.
        /// </summary>
        private int _uzId;
        /// <summary>
        /// Chosen target location; 0 means none, and it is written to umisteni_2 of the created
        /// item.
        /// </summary>
        private int _cilovaPozice;
        /// <summary>
        /// Quantity accepted by the input_pocet handler; _SetFocus and _ZalozPolozku both require
        /// it to be positive.
        /// </summary>
        private decimal _pocet;
        /// <summary>
        /// Sum of the quantity on the implicit location, set by _NactiZbozi; it is the upper bound
        /// for _pocet and the quantity field's placeholder.
        /// </summary>
        private decimal _pocetMax;
        /// <summary>
        /// Copied from the stock row in _NactiZbozi; when true, the customer input is shown and a
        /// customer becomes mandatory.
        /// </summary>
        private bool _sledovatUzId;
        /// <summary>
        /// Controls are created once in Finalizace and reused; _ResetForm and _NactiZbozi only
        /// toggle their Text and Invisible values.
        /// </summary>
        private Input _inputZbozi;
        private Input _inputPozice;
        private Input _inputUzId;
        private Input _inputPocet;
        private Label _zbozi;
        private Button _btnZaskladnit;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="cislo">Čislo formuláře v DB (Číslo zprávy) v DB.</param>
        /// <param name="sklad">ID skladu.</param>
        /// <param name="uzivatel">ID uživatele.</param>
        /// <param name="modul">Modul o který se opíráme.</param>
        /// <param name="kontext">Parametr předávaný mezi hlavním a jednotlivymi formami.</param>
        public F22124(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>
        /// Sestaví formulář.
        /// </summary>
        protected override void Finalizace()
        {
            base.MakePanels(true);
            FuserData();

            // Each input sets TriggerInputChanged, so every edit arrives as input_changed under
            // the input's ID in ZpracujUdalostBody.
            Inputs inputs = new Inputs(PositionType.TOP, 50);

            _inputZbozi = new Input("input_zbozi", "Zboží")
            {
                TriggerInputChanged = true
            };

            inputs.AddChildControl(_inputZbozi);

            Head.AddChildControl(inputs);

            // Shows "warehouse reference: goods name" after _NactiZbozi loads the goods; it stays
            // hidden and empty otherwise.
            _zbozi = new Label("zbozi", "")
            {
                TextColor = Color.Blue
            };

            Head.AddChildControl(_zbozi);

            Inputs inputs2 = new Inputs(PositionType.TOP, 50);

            // The customer, position and quantity inputs share the second row; _ResetForm hides
            // them until goods are loaded.
            _inputUzId = new Input("input_uz_id", "Zákazník")
            {
                TriggerInputChanged = true
            };

            inputs2.AddChildControl(_inputUzId);

            _inputPozice = new Input("input_pozice", "Pozice")
            {
                TriggerInputChanged = true
            };

            inputs2.AddChildControl(_inputPozice);

            // The placeholder of this field later holds _pocetMax, and an empty field falls back
            // to it.
            _inputPocet = new Input("input_pocet", "Počet")
            {
                TriggerInputChanged = true,
                Type = InputType.NUMBER
            };

            inputs2.AddChildControl(_inputPocet);

            Head.AddChildControl(inputs2);

            Buttons buttons = new Buttons();

            // The ID "BUT_zaskladnit" must match the button_clicked case in ZpracujUdalostBody.
            _btnZaskladnit = new Button("BUT_zaskladnit", "Zaskladnit")
            {
                Text = "Zaskladnit"
            };

            buttons.AddChildControl(_btnZaskladnit);

            Head.AddChildControl(buttons);

            // Tab order matters: this tab is index 0, which _ResetForm selects, and the positions
            // tab is appended last by _NactiZbozi.
            TabPrijato = new TabPage("TabPrijato", "Přijato", true);
            TabControl.AddChildControl(TabPrijato);

            // Uses the same SQL as the goods picker in _SelectZbozi, so the browse and the dialog
            // offer the same stock rows.
            WmsBrowse browse = new WmsBrowse("browse_prijato", Sklad, _SelectProZbozi(), FuserData())
            {
                EnableSelecting = false,
                EnableSorting = true
            };

            TabPrijato.AddBrowse(browse);

            TabZaskladneno = new TabPage("TabZaskladneno", "Zaskladněno", true);
            TabControl.AddChildControl(TabZaskladneno);

            // Lists the items of the current document; the two closing-button overrides decide on
            // its row count.
            WmsBrowse browse2 = new WmsBrowse("browse_zaskladneno", Sklad, _SelectProZaskladneno(), FuserData())
            {
                EnableSelecting = false,
                EnableSorting = true
            };

            TabZaskladneno.AddBrowse(browse2);

            // Hides everything except the goods input and puts focus on it.
            _ResetForm();
        }

        /// <summary>
        /// Před zavřením dialogu znovu načíst browse se zaskladněným zbožím.
        /// </summary>
        protected override FFunction.CloseDialog CloseDialogForm()
        {
            // Reloads the browse so its rows include the items created in this session.
            TabZaskladneno.Browse.LoadData();

            return base.CloseDialogForm();
        }

        /// <summary>
        /// Zobrazit u ENTERu tlačítko Storno, pokud zatím nebylo nic zaskladněno.
        /// </summary>
        protected override bool ShowStornoOnClosing()
        {
            // This and ShowUkoncitOnClosing test the same count with opposite conditions, so
            // exactly one of them is true.
            return TabZaskladneno.Browse.DataStore.RowCount() == 0;
        }

        /// <summary>
        /// Zobrazit u ENTERu tlačítko Ukončit, pokud už bylo něco zaskladněno.
        /// </summary>
        protected override bool ShowUkoncitOnClosing()
        {
            return TabZaskladneno.Browse.DataStore.RowCount() > 0;
        }

        /// <summary>
        /// Provede handling vnitřní události.
        /// </summary>
        /// <param name="closed">Předávaný parametr určující, zda se má dialog uzavřít.</param>
        /// <param name="inputParams">Datastore obsahující parametry z uživatelského rozhraní.</param>
        /// <param name="udalost">Událost, kterou jsme právě obdrželi.</param>
        /// <param name="dic">Seznam objektů na formuláři.</param>
        /// <param name="objectId">ID objektu který vyvolal událost.</param>
        /// <param name="outputParams">Parametry odesílané do dalšího formuláře.</param>
        /// <param name="newForm">Nově vygenerovaný formulář.</param>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // Clears any sound left from the previous event.
            this.Audio = "";

            // A non-null reference after the switch marks which value must be resolved below; at
            // most one is set per event, and goods take priority over position, then customer.
            string refZbozi = null;
            string refUzId = null;
            string refPozice = null;

            switch (udalost)
            {
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_zaskladnit":
                            // Resetting after the item is created readies the form for the next
                            // goods, and closed = false keeps the dialog open.
                            _ZalozPolozku();
                            _ResetForm();
                            closed = false;
                            break;
                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;

                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_zbozi":
                            refZbozi = _inputZbozi.Text;
                            break;

                        case "input_uz_id":
                            refUzId = _inputUzId.Text;
                            break;

                        case "input_pozice":
                            refPozice = _inputPozice.Text;
                            break;

                        case "input_pocet":
                            // An empty field falls back to the placeholder, which holds _pocetMax,
                            // so confirming an empty field takes the whole quantity: with a max of
                            // 12.5, an empty entry gives _pocet 12.5.
                            string refPocet = _inputPocet.Text;
                            if (String.IsNullOrEmpty(refPocet)) refPocet = _inputPocet.Placeholder;
                            if (!String.IsNullOrEmpty(refPocet))
                            {
                                // The field is emptied before validation, so a rejected entry
                                // leaves it empty and _SetFocus returns focus to it. The
                                // "0.######" format drops trailing zeros and keeps up to six
                                // decimals: 3.500 is shown as "3.5".
                                _inputPocet.Text = "";
                                // A value that cannot be converted becomes 0 and gets the "must be
                                // positive" warning. Only a positive value up to _pocetMax is
                                // written back to the field.
                                _pocet = Services.ConvertToDecimal(refPocet, 0);
                                if (_pocet <= 0) Message.Warning("Zadaný počet musí být kladný.");
                                else if (_pocet > _pocetMax) Message.Warning("Zaskladnit je možné nejvýše %0 jednotek.", _pocetMax.ToString("0.######"));
                                else _inputPocet.Text = _pocet.ToString("0.######");
                            }
                            break;
                    }
                    break;

                case SwiftEvent.code_scanned:
                    // The focused input decides which dimension GetCodePart extracts from the
                    // scanned code; the resulting reference is also stored in a ref variable, so
                    // it is resolved below like typed input.
                    if (FocusedObject == _inputPozice)
                    {
                        string ean = inputParams.GetItemString(0, "code_value", "");
                        string typ = inputParams.GetItemString(0, "code_type", "");
                        refPozice = ParsovaniCarovehoKoduCwl.GetCodePart(typ, ean, SwiftDimension.WAREHOUSE, Sklad, Caller.Cowley);
                        _inputPozice.Text = refPozice;
                    }
                    else if (FocusedObject == _inputUzId)
                    {
                        string ean = inputParams.GetItemString(0, "code_value", "");
                        string typ = inputParams.GetItemString(0, "code_type", "");
                        refUzId = ParsovaniCarovehoKoduCwl.GetCodePart(typ, ean, SwiftDimension.SUBJEKTY, Sklad, Caller.Cowley);
                        _inputUzId.Text = refUzId;
                    }
                    else
                    {
                        // Any other focus, including the quantity field or the button, treats the
                        // scan as goods.
                        string ean = inputParams.GetItemString(0, "code_value", "");
                        string typ = inputParams.GetItemString(0, "code_type", "");
                        refZbozi = ParsovaniCarovehoKoduCwl.GetCodePart(typ, ean, SwiftDimension.SKLADOVE_KARTY, Sklad, Caller.Cowley);
                        _inputZbozi.Text = refZbozi;
                    }

                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }

            if (refZbozi != null)
            {
                // Resetting first discards the previous goods, position, customer and quantity. A
                // reference that resolves to a row (value > 0) is loaded directly; otherwise the
                // picker is opened and its result returns as "SelectZbozi".
                _ResetForm();
                _stavSkladu = _SelectZbozi(refZbozi, out SelectForm newFormZbozi);
                if (_stavSkladu > 0) newForm = _NactiZbozi(_stavSkladu, true);
                else newForm = newFormZbozi;
            }
            else if (refPozice != null)
            {
                _cilovaPozice = _SelectPozice(refPozice, out SelectForm newFormPozice);
                // A resolved position replaces the typed text with the location's canonical
                // reference; an unresolved one opens the picker, which returns as "SelectPozice".
                if (_cilovaPozice > 0) _inputPozice.Text = SqlSelect.GetReference(_cilovaPozice);
                else newForm = newFormPozice;
            }
            else if (refUzId != null)
            {
                _uzId = _SelectUzId(refUzId, out SelectForm newFormUzId);
                // A resolved customer is displayed by name rather than by the typed reference.
                if (_uzId > 0) _inputUzId.Text = SqlSelect.GetName(_uzId);
                else newForm = newFormUzId;
            }

            // Refresh and refocus only when no other form is being opened; otherwise
            // ZpracujUdalostComeBack does this when that form returns.
            if (newForm == null)
            {
                ReLoadSelectedPage();
                _SetFocus();
            }
        }

        /// <summary>
        /// Zpracovat událost ComeBack.
        /// </summary>
        /// <param name="flowKey">Klíč, který vrací formulář volající zpět do F22124.</param>
        /// <param name="inputParams">Parametry předávané z formuláře nad F22124.</param>
        /// <param name="closed">Jestli se má formulář F22124 zavřít.</param>
        /// <param name="dic">Všechny grafické objekty na formuláři F22124.</param>
        /// <param name="newForm">Parametry pro formulář nad F22124.</param>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            // The flow keys are the names given to the QuestionForm, the SelectForms and
            // RunWmsFunction by this class.
            switch (flowKey)
            {
                case "DotazDovychystani":
                    // "yes" starts the follow-up function. "no" loads the goods with sDotazem
                    // false, so the question is not asked again. Any other answer leaves newForm
                    // unchanged.
                    switch (inputParams["answer"] as string)
                    {
                        case "yes":
                            newForm = _SpustitDovychystani();
                            break;
                        case "no":
                            newForm = _NactiZbozi(_stavSkladu, false);
                            break;
                    }

                    break;

                case "SelectPozice":
                    // Cancelling keeps the previous position. A returned 0 clears the ID but
                    // leaves the text, so _SetFocus still asks for a position.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        _cilovaPozice = inputParams.GetInt32("value", 0);
                        if (_cilovaPozice > 0)
                        {
                            _inputPozice.Text = SqlSelect.GetReference(_cilovaPozice);
                        }
                    }
                    break;

                case "SelectUzId":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        _uzId = inputParams.GetInt32("value", 0);
                        if (_uzId > 0)
                        {
                            _inputUzId.Text = SqlSelect.GetName(_uzId);
                        }
                    }
                    break;

                case "SelectZbozi":
                    // The form is reset before the result is read, so even a cancelled picker
                    // leaves the goods input empty.
                    _ResetForm();
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        _stavSkladu = inputParams.GetInt32("value", 0);
                        if (_stavSkladu > 0)
                        {
                            newForm = _NactiZbozi(_stavSkladu, true);
                        }
                    }
                    break;

                case "RunDovychystani":
                    // After the follow-up function returns, the form starts over and the goods
                    // must be chosen again.
                    _ResetForm();
                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }

            ReLoadSelectedPage();
            _SetFocus();
        }

        /// <summary>
        /// Spustit funkci dovychystání pro zboží a sklad uložené ve FlowValues.
        /// </summary>
        private SwiftForm _SpustitDovychystani()
        {
            SwiftForm newForm = null;
            // The values come from FlowValues, which _NactiZbozi fills before asking the question;
            // each one defaults to 0 when absent.
            int zdroj = FlowValues.GetInt32("kontextZdroj", 0);
            int sklad = FlowValues.GetInt32("kontextSklad", 0);
            int uzId = FlowValues.GetInt32("kontextUzId", 0);
            int wmsFunkce = FlowValues.GetInt32("wmsFunkce", 0);
            // The warehouse's implicit location is passed to the function as the first location.
            int implicitni_umisteni = SqlSelect.GetAttributeInt32(151, sklad, "implicitni_umisteni");

            var kontext = new Dictionary<KontextKeys, object>();
            kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, false);
            kontext.Reset(KontextKeys.KEY_OS_ZBOZI, zdroj);
            kontext.Reset(KontextKeys.KEY_OS_SKLAD, sklad);
            kontext.Reset(KontextKeys.KEY_OS_UZID1, uzId);
            kontext.Reset(KontextKeys.KEY_OS_MISTO1, implicitni_umisteni);
            // The "RunDovychystani" flow key brings control back to ZpracujUdalostComeBack, which
            // resets the form.
            newForm = FModul.RunWmsFunction(wmsFunkce, Sklad, Uzivatel, this.Modul, kontext, "RunDovychystani");
            return newForm;
        }

        /// <summary>
        /// Načíst do _inputZbozi vyplněné zboží.
        /// </summary>
        /// <param name="stavSkladu">Řádek v tabulce stavy skladové.</param>
        /// <param name="sDotazem">Jestli pokud existují odložené objednávky, které lze spustit, ukázat dotaz, zda je spustit nyní.</param>
        private SwiftForm _NactiZbozi(int stavSkladu, bool sDotazem)
        {
            SwiftForm newForm = null;

            // The goods card and the warehouse are read from the stock row; sklad here is the
            // row's warehouse, not the form's Sklad.
            int zdroj = SqlSelect.GetAttributeInt32(195, stavSkladu, "zdroj");
            int sklad = SqlSelect.GetAttributeInt32(195, stavSkladu, "sklad");
            SqlSelect.GetRefName(zdroj, out string refZbozi, out string nazeZbozi);

            // Počet je součet na příjmové pozici.
            string sql = "select sum(pocet_stav) " + Environment.NewLine +
                "from lcs.stav_sk_rozpad r " + Environment.NewLine +
                "join lcs.sk_sklad sklad on sklad.cislo_subjektu = r.sklad" + Environment.NewLine +
                "where r.stav_skladu = " + Format.ToSql(stavSkladu) + Environment.NewLine +
                "and r.umisteni = sklad.implicitni_umisteni";
            // Sums the row's quantity only on its warehouse's implicit location, with 0 as the
            // fallback value.
            decimal pocetStav = SqlSelect.GetDecimal(sql, 0);
            if (pocetStav == 0)
                Message.ErrorWithContext(195, 0, stavSkladu, "Zboží %0 - %1 není stavem na příjmové pozici.", refZbozi, nazeZbozi);

            // Tracking is on only when the attribute equals exactly "A".
            bool sledovatUzId = "A" == SqlSelect.GetAttributeString(195, stavSkladu, "sledovat_uz_id1");

            // The form parameter holds the number of a WMS function, and 0 disables the question;
            // a non-numeric value makes Convert.ToInt32 throw a FormatException.
            int zprDovychystani = Convert.ToInt32(GetParametr("dovychystani", "0"));
            // The question is skipped when customers are tracked, and also when it was already
            // answered "no" (sDotazem false).
            if (zprDovychystani > 0 && !sledovatUzId && sDotazem)
            {
                sql = F22125.SelectPodklad(Uzivatel, zprDovychystani, true, 0, zdroj, sklad, 0);
                var ds = SqlSelect.RetrieveDatastore(sql);
                if (ds.RowCount() > 0)
                {
                    // Stored for _SpustitDovychystani. While the question is shown, the goods are
                    // not loaded and the inputs stay hidden.
                    FlowValues.Reset("kontextZdroj", zdroj);
                    FlowValues.Reset("kontextSklad", sklad);
                    FlowValues.Reset("wmsFunkce", zprDovychystani);
                    string msg = Message.GetMessage("Pro zboží %0 - %1 existují odložené objednávky. Chcete dovychystání objednávek spustit hned?", refZbozi, nazeZbozi);
                    newForm = new QuestionForm(Sklad, Uzivatel, msg, "DotazDovychystani", false);
                }
            }

            if (newForm == null)
            {
                // _pocetMax and the placeholder are both set from the sum, so a user who leaves
                // the quantity empty stores exactly this amount.
                _pocetMax = pocetStav;
                _inputPocet.Placeholder = _pocetMax.ToString("0.######");
                _inputPocet.Invisible = false;
                _inputZbozi.Invisible = false;
                _inputZbozi.Text = refZbozi;
                _zbozi.Text = SqlSelect.GetReference(sklad) + ": " + nazeZbozi;
                _zbozi.Invisible = false;
                _sledovatUzId = sledovatUzId;
                // The customer input is only shown for tracked goods; _ResetForm has already
                // hidden it otherwise.
                if (_sledovatUzId) _inputUzId.Invisible = false;
                _inputPozice.Invisible = false;
                _btnZaskladnit.Invisible = false;

                // Any earlier positions tab is removed first, so at most one exists.
                if (TabPozice != null)
                {
                    if (TabControl.Controls.Contains(TabPozice))
                        TabControl.Controls.Remove(TabPozice);
                    TabPozice = null;
                }
                TabPozice = new TabPage("TabPozice", "Pozice", true);

                WmsBrowse browse = new WmsBrowse("browse_pozice", Sklad, _SelectProPozice(zdroj), this.FuserData())
                {
                    EnableSelecting = false,
                    EnableSorting = true
                };
                TabPozice.AddBrowse(browse);

                TabControl.AddChildControl(TabPozice);
                // Selects the last tab, which is the positions tab just appended.
                TabControl.SelectedIndex = TabControl.Controls.Count - 1;
            }

            return newForm;
        }

        /// <summary>
        /// Clears every chosen value and hides all inputs except the goods input. It removes the
        /// positions tab and selects the first tab, then refreshes and sets focus.
        /// </summary>
        private void _ResetForm()
        {
            _stavSkladu = 0;
            _cilovaPozice = 0;
            _uzId = 0;
            _sledovatUzId = false;
            _pocet = 0;
            _pocetMax = 0;
            _inputZbozi.Text = "";
            _zbozi.Text = "";
            _zbozi.Invisible = true;
            _inputPocet.Text = "";
            _inputPocet.Invisible = true;
            _inputPozice.Text = "";
            _inputPozice.Invisible = true;
            _inputUzId.Text = "";
            _inputUzId.Invisible = true;
            _btnZaskladnit.Invisible = true;
            _btnZaskladnit.Enabled = false;
            TabControl.SelectedIndex = 0;

            if (TabPozice != null)
            {
                if (TabControl.Controls.Contains(TabPozice))
                    TabControl.Controls.Remove(TabPozice);
                TabPozice = null;
            }

            ReLoadSelectedPage();
            _SetFocus();
        }

        /// <summary>
        /// Focus goes to the first missing value in the order goods, customer (only when tracked),
        /// position, quantity. Only when all of them are present is the button enabled and focused.
        /// Example: goods loaded, a tracked customer missing and a position filled in send focus to
        /// the customer input while the button stays disabled.
        /// </summary>
        private void _SetFocus()
        {
            // Guards the case where the header panel does not exist yet.
            if (Head == null) return;

            _btnZaskladnit.Enabled = false;
            if (String.IsNullOrEmpty(_inputZbozi.Text) || _stavSkladu == 0) FocusedObject = _inputZbozi;
            else if (_sledovatUzId && (String.IsNullOrEmpty(_inputUzId.Text) || _uzId == 0)) FocusedObject = _inputUzId;
            else if (String.IsNullOrEmpty(_inputPozice.Text) || _cilovaPozice == 0) FocusedObject = _inputPozice;
            else if (String.IsNullOrEmpty(_inputPocet.Text) || _pocet <= 0) FocusedObject = _inputPocet;
            else
            {
                _btnZaskladnit.Enabled = true;
                FocusedObject = _btnZaskladnit;
            }
        }

        /// <summary>
        /// Reports an error for each missing or out-of-range value. It then saves one WMS item
        /// moving _pocet from the warehouse's implicit location to _cilovaPozice, and creates an
        /// internal transfer for it.
        /// </summary>
        private void _ZalozPolozku()
        {
            if (_stavSkladu == 0) Message.Error("Zboží musí být zadáno");
            if (_sledovatUzId && _uzId == 0) Message.Error("Zákazník musí být zadán.");
            if (_cilovaPozice == 0) Message.Error("Cílová pozice musí být zadána.");
            if (_pocet <= 0) Message.Error("Počet musí být kladný.");
            if (_pocet > _pocetMax) Message.Error("Je možné zaskladnit nejvýše %0 jednotek zboží.", _pocetMax.ToString("0.######"));

            // Goods and warehouse are read again from the stock row rather than from the displayed
            // text.
            int zdroj = SqlSelect.GetAttributeInt32(195, _stavSkladu, "zdroj");
            int sklad = SqlSelect.GetAttributeInt32(195, _stavSkladu, "sklad");
            int umisteni_1 = SqlSelect.GetAttributeInt32(151, sklad, "implicitni_umisteni");

            // Založit položku WMS dokladu.
            using (WmsPolozkaInst polInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
            {
                polInst.Reset();
                polInst.DataContainer.SetRelation(polInst.Master, 0, "wms_doklad", WmsDoklad);
                polInst.DataContainer.SetRelation(polInst.Master, 0, "sklad", sklad);
                polInst.DataContainer.SetRelation(polInst.Master, 0, "zdroj", zdroj);
                polInst.DataContainer.SetRelation(polInst.Master, 0, "umisteni_1", umisteni_1);
                polInst.DataContainer.SetRelation(polInst.Master, 0, "umisteni_2", _cilovaPozice);
                // The customer relation is only written when customer tracking applies to the
                // goods.
                if (_sledovatUzId) polInst.DataContainer.SetRelation(polInst.Master, 0, "uz_id1", _uzId);
                polInst.DataContainer.SetItem(polInst.Master, 0, "pocet", _pocet);
                polInst.DataContainer.SetItem(polInst.Master, 0, "stav", "R");
                // Update runs before the transfer is generated, because the transfer uses the
                // item's RecordNumber and its breakdown.
                polInst.Update();

                // Vyrobit vnitroskladový přesun.
                StavSkRozpadSrv.Rozpad snkRozpad = polInst.GetRozpad1FromPolozka();
                // The transfer moves the same _pocet to the same target position; the returned IDs
                // are then linked to the current document.
                var ids = WmsPolozkaInst.GenerujVnitroskladovyPrevod(sklad, zdroj, polInst.RecordNumber, WmsDoklad, _pocet, snkRozpad, _cilovaPozice, false, false);
                SqlSelect.AddDynamicRelations(WmsDoklad, ids, 22730);
            }
        }

        /// <summary>
        /// SQL pro browse browse_prijato. 
        /// </summary>
        /// <returns>SQL dotaz.</returns>
        private string _SelectProZbozi()
        {
            // Returns stock rows with a positive sum on their warehouse's implicit location,
            // limited to warehouses that the :userid function returns. The first column is the row
            // ID, and rows are sorted by goods reference, then by warehouse.
            return
@"SELECT stav.cislo_nonsubjektu, 
kks.reference_subjektu AS 'Zboží', 
ssklad.reference_subjektu AS 'SKL',
(select sum(pocet_stav) from lcs.stav_sk_rozpad r where r.stav_skladu = stav.cislo_nonsubjektu and r.umisteni = sklad.implicitni_umisteni) AS 'Počet',
kks.nazev_subjektu AS 'Název zboží'
FROM lcs.stav_sk stav
JOIN lcs.subjekty ssklad ON ssklad.cislo_subjektu = stav.sklad
JOIN lcs.sk_sklad sklad ON sklad.cislo_subjektu = stav.sklad
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = stav.zdroj
WHERE (select sum(pocet_stav) from lcs.stav_sk_rozpad r where r.stav_skladu = stav.cislo_nonsubjektu and r.umisteni = sklad.implicitni_umisteni) > 0
AND stav.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))
ORDER BY 2, 3 ";
        }

        /// <summary>
        /// SQL pro browse browse_zaskladneno. 
        /// </summary>
        /// <returns>SQL dotaz.</returns>
        private string _SelectProZaskladneno()
        {
            // Lists the items of the current document (:wms_doklad) with the highest order number
            // first. Because of the inner join on lcs.misto, only items with a matching umisteni_2
            // location appear.
            return
@"SELECT wp.cislo_nonsubjektu, 
wp.poradi_1 AS 'Pořadí',
kks.reference_subjektu AS 'Zboží', 
wp.pocet AS 'Počet',
m.reference_subjektu AS 'Kam',
kks.nazev_subjektu AS 'Název zboží'
FROM lcs.wms_polozka_22 wp
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = wp.zdroj
JOIN lcs.misto m ON m.cislo_subjektu = wp.umisteni_2
WHERE wp.wms_doklad = :wms_doklad
ORDER BY 2 DESC";
        }

        /// <summary>
        /// SQL pro browse browse_pozice. 
        /// </summary>
        /// <returns>SQL dotaz.</returns>
        private string _SelectProPozice(int zdroj)
        {
            // Lists, for the given goods, locations with positive quantity whose wms_typ is 'V' in
            // any warehouse available to the user. The left join keeps rows that have no customer.
            return
@"SELECT r.cislo_nonsubjektu, 
m.reference_subjektu AS 'Místo', 
m.nazev_subjektu AS 'Název',
r.pocet_stav AS 'Počet',
uz_id.nazev_subjektu AS 'Už. ID'
FROM lcs.stav_sk_rozpad r
JOIN lcs.misto m ON m.cislo_subjektu = r.umisteni
JOIN lcs.uda_misto um ON um.cislo_subjektu = r.umisteni
LEFT OUTER JOIN lcs.subjekty uz_id ON uz_id.cislo_subjektu = r.uz_id1
WHERE r.pocet_stav > 0 
AND r.zdroj = " + Format.ToSql(zdroj) + @"
AND um.wms_typ = 'V'
AND r.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(:userid))
ORDER BY 2
";
        }

        /// <summary>
        /// Zaregistrovat SelectForm.
        /// </summary>
        /// <param name="kontextRefer">Reference pozice.</param>
        /// <param name="selectForm">Parametry pro selectForm.</param>
        /// <returns>Číslo vybraného záznamu.</returns>
        private int _SelectPozice(string kontextRefer, out SelectForm selectForm)
        {
            // The dialog is forced when the reference is empty; otherwise Value tries to resolve
            // the reference directly. Only locations of the warehouse that belongs to the current
            // stock row are offered.
            selectForm = null;
            SelectForm.Config config = new SelectForm.Config()
            {
                Reference = kontextRefer,
                AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.WAREHOUSE,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = this.FuserData(),
                Nadpis = "Výběr pozice"
            };

            string sql = "SELECT DISTINCT m.cislo_subjektu, m.reference_subjektu AS 'Pozice' " + Environment.NewLine +
                "FROM lcs.misto m" + Environment.NewLine +
                "JOIN lcs.stav_sk stav ON stav.sklad = m.sklad" + Environment.NewLine +
                "WHERE stav.cislo_nonsubjektu = " + Format.ToSql(_stavSkladu);

            config.Code = sql;
            selectForm = new SelectForm(Sklad, Uzivatel, "SelectPozice", config);
            // The Warning sound is set only when a reference was typed or scanned.
            if (!String.IsNullOrEmpty(kontextRefer)) selectForm.Audio = "Warning";
            // The caller shows selectForm only when the returned ID is not positive.
            return selectForm.Value(out _);
        }

        /// <summary>
        /// Zaregistrovat SelectForm.
        /// </summary>
        /// <param name="kontextRefer">Reference zboží.</param>
        /// <param name="selectForm">Parametry pro selectForm.</param>
        /// <returns>Číslo vybraného záznamu.</returns>
        private int _SelectZbozi(string kontextRefer, out SelectForm selectForm)
        {
            // The goods picker uses the same query as the "Přijato" browse, so only stock rows
            // with quantity on an implicit location can be chosen.
            selectForm = null;
            SelectForm.Config config = new SelectForm.Config()
            {
                Reference = kontextRefer,
                AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.SKLADOVE_KARTY,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = this.FuserData(),
                Nadpis = "Výběr zboží",
                Code = this._SelectProZbozi()
            };

            selectForm = new SelectForm(Sklad, Uzivatel, "SelectZbozi", config);
            if (!String.IsNullOrEmpty(kontextRefer)) selectForm.Audio = "Warning";
            return selectForm.Value(out _);
        }

        /// <summary>
        /// Zaregistrovat SelectForm.
        /// </summary>
        /// <param name="kontextRefer">Zadaná reference.</param>
        /// <param name="selectForm">Parametry pro selectForm.</param>
        /// <returns>Číslo vybraného záznamu.</returns>
        private int _SelectUzId(string kontextRefer, out SelectForm selectForm)
        {
            // Unlike the position and goods pickers, the customer picker offers every row of
            // lcs.subjekty and always sets the Warning sound.
            selectForm = null;
            SelectForm.Config config = new SelectForm.Config()
            {
                Reference = kontextRefer,
                AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.SUBJEKTY,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = this.FuserData(),
                Nadpis = "Výběr zákazníka"
            };

            string sql = "SELECT s.cislo_subjektu, s.reference_subjektu AS 'Zákazník', s.nazev_subjektu AS 'Název' " + Environment.NewLine +
                "FROM lcs.subjekty s";
            config.Code = sql;
            selectForm = new SelectForm(Sklad, Uzivatel, "SelectUzId", config) { Audio = "Warning" };
            return selectForm.Value(out _);
        }
    }
}
