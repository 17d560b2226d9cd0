/*
 * Lets the user split an original quantity across the rows of a supplied order-item datastore and
 * then return the result. The constructor builds read-only original and total fields, an
 * order-reference input and a grid. It then proposes a distribution that fills rows in order, up
 * to each row's remaining quantity. Editing a row's proposal opens an input form, and its comeback
 * rewrites that row and re-sums the total. Entering or scanning a reference moves the matching
 * rows to the top and redoes the distribution. OK is enabled only while the summed proposals equal
 * the original quantity; OK returns the grid's datastore and cancel returns a canceled flag.
 */
using Swift;
using Noris.Srv;
using System.Data;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Rucni parovani mnozstvi k polozkam objednavek
    /// </summary>
    [Serializable]
    public class FRucniParovani : WmsForm
    {
        /// <summary>
        /// Sum of the navrh column as last computed, compared with _puvMn to decide whether OK is
        /// enabled.
        /// </summary>
        decimal _celkMn;
        /// <summary>
        /// Quantity to distribute, set once in the constructor; both fields start equal to the
        /// celkMn argument.
        /// </summary>
        decimal _puvMn;

        public decimal CelkMn
        {
            get { return _celkMn; }
            private set { _celkMn = value; }
        }
        public decimal PuvMn
        {
            get { return _puvMn; }
            private set { _puvMn = value; }
        }

        Input _inputBoxObjednavka;
        Input _inputPuvMn;
        Input _inputCelkMn;
        WmsBrowse _browse;

        Button _btnOk;
        /// <summary>
        /// Reads through to the grid, so after a reference reorder it returns the replaced
        /// datastore, not the one passed to the constructor.
        /// </summary>
        public SwiftDataStore DataStore { get { return _browse.DataStore; } }

        public FRucniParovani(int sklad, int uzivatel, Noris.Srv.Datastore ds, decimal celkMn)
            : base(sklad, uzivatel)
        {
            FlowKey = "RucniParovani";
            Title = Message.GetMessage("GatWMS022688"); //Ruční spárování příjemek
            CelkMn = celkMn;
            PuvMn = celkMn;

            MakePanels(false);


            Inputs inputsPuv = new Inputs(PositionType.Left);
            // Changes to this input, typed or set by a scan, trigger a reorder of the grid by
            // order reference.
            _inputBoxObjednavka = new Input("input_objednavka", Message.GetMessage("GatWMS000107"));
            _inputBoxObjednavka.TriggerInputChanged = true;
            _inputBoxObjednavka.ClearButton = true;

            inputsPuv.AddChildControl(_inputBoxObjednavka);

            _inputPuvMn = new Input("input_puv_mn", Message.GetMessage("GatWMS022683"));
            _inputPuvMn.Enabled = false;
            _inputPuvMn.LabelColor = Color.Blue;
            _inputPuvMn.Text = PuvMn.ToString();
            inputsPuv.AddChildControl(_inputPuvMn);

            _inputCelkMn = new Input("celk_mn", Message.GetMessage("GatWMS022511"));
            _inputCelkMn.Enabled = false;
            _inputCelkMn.LabelColor = Color.Blue;

            _inputCelkMn.Text = CelkMn.ToString();
            inputsPuv.AddChildControl(_inputCelkMn);

            Head.AddChildControl(inputsPuv);

            // Only the four listed columns get localized captions, and other columns keep theirs;
            // this happens on ds before the grid is built from it.
            foreach (DataColumn col in ds.Columns)
            {
                switch (col.ColumnName)
                {
                    case "reference_subjektu":
                        col.Caption = Message.GetMenuMessage("GatWMS000107");
                        break;
                    case "zbyva_obj":
                        col.Caption = Message.GetMenuMessage("GatWMS022823");
                        break;
                    case "zbyva":
                        col.Caption = Message.GetMenuMessage("GatWMS022822");
                        break;
                    case "navrh":
                        col.Caption = Message.GetMenuMessage("GatWMS022593");
                        break;
                }
            }

            _browse = new WmsBrowse("polozky_objednavky", Sklad, ds);

            // Sorting is disabled because _VychoziParovani fills rows in their stored order;
            // reordering is done through the order-reference input instead.
            _browse.EnableSorting = false;
            _browse.ButtonOK = false;
            _browse.ButtonCancel = false;
            _browse.ButtonDelete = false;
            _browse.ButtonCustom = false;
            Body.AddChildControl(_browse);

            Buttons buttons = new Buttons(DirectionType.Horizontal);

            _btnOk = new Button("BUT_ok", Message.GetMessage("GatWMS023036"));
            buttons.AddChildControl(_btnOk);

            Button btnxCancel = new Button("BUT_cancel", Message.GetMessage("GatWMS023118"));
            buttons.AddChildControl(btnxCancel);

            Tail.InsertChildControl(buttons);

            // This focus is replaced by _Vyhodnoceni at the end of the initial distribution.
            FocusedObject = _btnOk;


            // Must run after the grid, _inputCelkMn and _btnOk exist, because it writes into all
            // three.
            _VychoziParovani();
        }

        /// <summary>
        /// Rozpari puvodni mnozstvi postupne na radky podle zbyvajiciho mnozstvi.
        /// </summary>
        void _VychoziParovani()
        {
            // Greedy fill in row order: each row gets the smaller of its zbyva and what is left.
            // Example: PuvMn 10 with zbyva 4, 3, 5 gives navrh 4, 3, 3 and nothing left. With only
            // the rows 4 and 3, it gives 4, 3 and leaves 3, so CelkMn becomes 7 and OK stays
            // disabled.
            decimal zbyva_cel = PuvMn;

            SwiftDataStore ds = _browse.DataStore;

            for (int i = 0; i < ds.Rows.Count; i++)
            {
                decimal zbyva_row = ds.GetItemDecimal(i, "zbyva");
                decimal navrh = 0;

                // Once zbyva_cel reaches 0, later rows with a positive zbyva get 0, and any
                // previous proposal in them is overwritten.
                if (zbyva_row <= zbyva_cel)
                {
                    navrh = zbyva_row;
                    zbyva_cel -= zbyva_row;
                }
                else
                {
                    navrh = zbyva_cel;
                    zbyva_cel = 0;

                }

                ds.SetItem(i, "navrh", navrh);
            }

            // Subtracts the leftover that no row could absorb, so CelkMn equals the sum of the
            // navrh values written above.
            CelkMn = PuvMn - zbyva_cel;
            _inputCelkMn.Text = CelkMn.ToString();


            _Vyhodnoceni();
        }
        /// <summary>
        /// Enables OK only when the distributed total exactly matches the original; otherwise it
        /// marks the total red and moves focus to it.
        /// </summary>
        void _Vyhodnoceni()
        {
           

            if (CelkMn != PuvMn)
            {
                _inputCelkMn.LabelColor = Color.Red;
                _btnOk.Enabled = false;
                FocusedObject = _inputCelkMn;
            }
            else
            {
                _inputCelkMn.LabelColor = Color.Green ;
                _btnOk.Enabled = true;
                FocusedObject = _btnOk;
            }
        }
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            closed = false;

            if (objectId == _browse.ID)
            {
                // ZpracujUdalost returns an identifier for the clicked cell edit button, which is
                // then matched against cislo_objektu to find the row.
                WmsBrowse browse = (WmsBrowse)dic[objectId];

                bool isDoubleClick = false;
                string ident = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.CellEditButton, ref isDoubleClick);

                switch (udalost)
                {
                    case (SwiftEvent.button_clicked):
                        {
                            if (!String.IsNullOrEmpty(ident))
                            {
                                int area = _browse.DataStore.FindRow("cislo_objektu=" + Noris.Srv.Format.ToDataExpression(ident));

                                // A negative row result means no match, and then no input form
                                // opens.
                                if (area >= 0)
                                {
                                    decimal navrh = _browse.DataStore.GetItemDecimal(area, "navrh"); ;
                                    // The row index, not the identifier, is saved for
                                    // ZpracujUdalostComeBack. The input form opens under the
                                    // NovyNavrh flow key with the current proposal as its default
                                    // text.
                                    FlowValues.Reset("row", area);

                                    newForm = new WmsInputForm(Sklad, Uzivatel, "NovyNavrh", Message.GetMessage("GatWMS023132"), navrh.ToString(), Message.GetMessage("GatWMS023238"), true, false, false, true, SwiftDimension.CellEditButton);

                                }
                            }
                        }
                        break;
                }
            }
            else
            {
                switch (udalost)
                {
                    case (SwiftEvent.code_scanned):
                        {
                            // The scanned code is treated as an order reference, and the reorder
                            // is called directly here after the text is set.
                            string identCode = inputParams.GetItemString(0, "code_value"); ;

                            _inputBoxObjednavka.Text = identCode;
                            _PreskladejDataTable();



                        }
                        break;
                    case SwiftEvent.input_changed:
                        {
                            if (objectId == _inputBoxObjednavka.ID)
                                _PreskladejDataTable();

                        }
                        break;
                    case (SwiftEvent.button_clicked):
                        {

                            // closed is set before the button ID is checked, so other buttons
                            // reach the base handler with closed already true.
                            closed = true;

                            switch (objectId)
                            {
                                case "BUT_ok":
                                    {
                                        // Returns the grid's datastore with the navrh values as
                                        // edited; OK is disabled unless the totals match.
                                        outputParams.Reset("datastore", _browse.DataStore);
                                    }
                                    break;
                                case "BUT_cancel":
                                    {
                                        outputParams.Reset("canceled", true);
                                    }
                                    break;
                                default:
                                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                                    break;
                            }
                            break;
                        }

                    default:
                        base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                        break;
                }
            }
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "NovyNavrh":
                    {
                        // A canceled input leaves the row and the total unchanged.
                        if (!inputParams.GetBoolean("canceled", false))
                        {

                            string newValue = inputParams.GetString("value", "");
                            int row = FlowValues.GetInt32("row");

                            decimal mn = Services.ConvertToDecimal(newValue);

                            // A negative value ends with an error before it is written to the row.
                            if (mn < 0)
                                Message.Error("GatWMS023239"); //ve fromulaci "Množství pro návrh musí být větší jak 0."

                            // Any non-negative value is written, even one above the row's zbyva;
                            // only the overall total is checked afterwards.
                            _browse.DataStore.SetItem(row, "navrh", mn);

                            // The total is re-summed over all rows rather than adjusted by the
                            // difference. Example: navrh 4, 3, 3 with the last edited to 2 gives
                            // 9, so OK stays disabled until another row gains 1.
                            CelkMn = 0;
                            for (int i = 0; i < _browse.DataStore.RowCount(); i++)
                            {
                                CelkMn += _browse.DataStore.GetItemDecimal(i, "navrh");
                            }

                            _inputCelkMn.Text = CelkMn.ToString();

                            _Vyhodnoceni();


                        }
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;

            }
        }

        /// <summary>
        /// Does nothing for a blank reference. Otherwise it rebuilds the table with the rows whose
        /// reference_subjektu matches case-insensitively first, then the rest, each group in its
        /// previous order. It then redistributes from scratch, so manual edits are lost.
        /// </summary>
        void _PreskladejDataTable() {

            string refVyber = _inputBoxObjednavka.Text.Trim();


            if (!String.IsNullOrWhiteSpace(refVyber))
            {
                


                // Clone copies only the schema; each row is then added from its ItemArray values.
                DataTable newDt = _browse.DataStore.Table.Clone();

                for (int i = 0; i < _browse.DataStore.RowCount(); i++)
                {

                    if (_browse.DataStore.GetItemString(i, "reference_subjektu").ToUpper() == refVyber.ToUpper())
                    {
                        newDt.Rows.Add(_browse.DataStore.Table.Rows[i].ItemArray);
                    }
                }

                for (int i = 0; i < _browse.DataStore.RowCount(); i++)
                {

                    if (_browse.DataStore.GetItemString(i, "reference_subjektu").ToUpper() != refVyber.ToUpper())
                    {
                        newDt.Rows.Add(_browse.DataStore.Table.Rows[i].ItemArray);
                    }
                }

                // _VychoziParovani fetches _browse.DataStore itself, so it distributes over this
                // new table.
                _browse.DataStore = new SwiftDataStore(newDt);
                _VychoziParovani();
            }

        }
    }
}
