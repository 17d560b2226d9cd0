/*
 * Builds a selection dialog for a warehouse terminal over a configurable browse. The dialog then
 * turns terminal events into output parameters such as "value", "values", "reference", "datarow",
 * "new" and "canceled". A Config object chosen by the caller fixes the layout before construction.
 * With MultiPanel it shows an "available" list and a "selected" list on two tabs, and both lists
 * share one StringArray of chosen record ids. Otherwise it shows a single "browse" that closes as
 * soon as one record is picked or scanned. Events reach ZpracujUdalostBody, which changes the
 * shared id list or the browse filter, switches tabs through _ReLoadData and sets closed when a
 * result is ready. Title and the status line are computed from the current browse and the
 * barcode-only flag.
 */
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS {
    [Serializable]
    public class SelectForm : WmsForm {
        public int RowCount => Browse.DataStore.Rows.Count;
        public SwiftDataStore DataStore => Browse.DataStore;
        /// <summary>
        /// Returns the id in column 0 of the only row, and puts column 1 into reference, but only
        /// when the browse holds exactly one row and AlwaysShowDialog was off. In every other case
        /// it returns 0 with an empty reference. A caller can use this to skip showing the dialog
        /// when the prefilter already left a single candidate.
        /// </summary>
        public int Value(out string reference) {
            int value = default;
            reference = "";
            if (Browse != null && Browse.DataStore.Rows.Count == 1 && !_alwaysShowDialog) {
                value = Browse.DataStore.GetItemInt32(0, 0, 0);
                reference = Browse.DataStore.GetItemString(0, 1, "");
            }
            return value;
        }

        /// <summary>
        /// Passed to the barcode parser and to each browse's event handling, so a scanned code is
        /// read for this dimension.
        /// </summary>
        private SwiftDimension _dimension = SwiftDimension.Warehouse;
        /// <summary>
        /// Settings for the constructor. The chained constructors each add a few values on top of
        /// the parameterless defaults, which are a standard title, only an OK button, the Warehouse
        /// dimension and empty UserData and Documents.
        /// </summary>
        public class Config {
            public Config() {
                Nadpis = Message.GetMessage("GatWMS022786");
                AlwaysShowDialog = default;
                AllowBarCodeRead = default;
                MultiPanel = default;
                MultiSelect = default;
                SelectFirstRow = default;
                RowFilter = default;
                Buttons = ButtonsEnum.Ok;
                Dimension = SwiftDimension.Warehouse;
                UserData = new KeyValueList(true);
                Documents = new StringArray();
            }
            public Config(string code) : this() {
                Code = code;
            }
            public Config(string code, string nadpis) : this(code) {
                Nadpis = nadpis;
            }
            public Config(string code, ButtonsEnum buttons) : this(code) {
                Buttons = buttons;
            }
            /// <summary>
            /// The aktivniCtecka argument becomes AllowBarCodeRead, which the form uses to switch
            /// on code_scanned events.
            /// </summary>
            public Config(string code, ButtonsEnum buttons, bool alwaysShowDialog, bool aktivniCtecka, bool rowFilter) : this(code, buttons) {
                AlwaysShowDialog = alwaysShowDialog;
                AllowBarCodeRead = aktivniCtecka;
                RowFilter = rowFilter;
            }
            public Config(string code, ButtonsEnum buttons, bool alwaysShowDialog, bool aktivniCtecka, bool rowFilter, string nadpis) : this(code, buttons, alwaysShowDialog, aktivniCtecka, rowFilter)
            {
                Nadpis = nadpis;
            }

            public bool AllowBarCodeRead { get; set; }
            public bool OnlyBarCodeRead { get; set; }
            public bool AlwaysShowDialog { get; set; }
            public bool MultiPanel { get; set; }
            public bool MultiSelect { get; set; }
            /// <summary>
            /// Nullable, so the browse can tell "not set" apart from an explicit true or false.
            /// </summary>
            public bool? SelectFirstRow { get; set; }
            public bool RowFilter { get; set; }
            public string Nadpis { get; set; }
            public string Code { get; set; }
            public int Template { get; set; }
            public int Folder { get; set; }
            public int BigFilter { get; set; }
            /// <summary>
            /// Used only in single-panel mode. A value above zero filters column 0 for equality and
            /// takes priority over Reference.
            /// </summary>
            public int Subjekt = 0;
            /// <summary>
            /// Used only when Subjekt is not positive; it is applied as a Like filter on column 1.
            /// </summary>
            public string Reference;
            public SwiftDimension Dimension { get; set; }
            public KeyValueList UserData { get; set; }
            /// <summary>
            /// Ids that start out selected in multi-panel mode. This exact instance becomes the
            /// form's shared selection list.
            /// </summary>
            public StringArray Documents { get; set; }
            public ButtonsEnum Buttons { get; set; }
            public string ButtonCustomLabel { get; set; }
        }
        /// <summary>
        /// Each value maps to a set of browse buttons in the single-panel constructor; multi-panel
        /// mode ignores it and adds its own OK and cancel buttons.
        /// </summary>
        public enum ButtonsEnum {
            Ok,
            Storno,
            OkStorno,
            OkNovyStorno,
            OkCustomStorno,
            // OK and the custom button (ButtonCustomLabel) in place of Storno
            OkNo
        }
        protected bool MultiPanel;
        private bool _alwaysShowDialog;
        private bool _onlyBarCodeRead;
        protected WmsBrowse Browse;
        protected WmsBrowse Selected;
        protected WmsBrowse Available;

        protected Button BtnSelectedOk;
        protected Button BtnSelectedCancel;
        private TabPage _tabAvailable;
        private TabPage _tabSelected;
        /// <summary>
        /// Holds record ids as strings. In multi-panel mode the same instance is handed to both
        /// browses as SelectedRecords, so adding or removing an id here affects what both tabs show
        /// after their next reload.
        /// </summary>
        private StringArray _documents = new StringArray();

        /// <summary>
        /// MakePanels runs first because the tab control or body that the later code fills depends
        /// on the panel mode.
        /// </summary>
        public SelectForm(int sklad, int uzivatel, string flowKey, Config config) : base(sklad, uzivatel) {
            MakePanels(config.MultiPanel);
            Title = config.Nadpis;

            FlowKey = flowKey;
            // Scanned barcodes reach ZpracujUdalostBody as code_scanned events only when the
            // config allows barcode reading.
            TriggerCodeScanned = config.AllowBarCodeRead;

            _onlyBarCodeRead = config.OnlyBarCodeRead;
            _dimension = config.Dimension;
            _alwaysShowDialog = config.AlwaysShowDialog;
            
            MultiPanel = config.MultiPanel;
            
            // The Selected tab is added first and the Available tab second, so tab index 0 means
            // selected and index 1 means available in the rest of this class.
            if (MultiPanel) {
                _documents = config.Documents;
                // IncludeSelectedRecords tells this browse to show the shared selected ids.
                Selected=new WmsBrowse("selected", Sklad, config.Code, config.UserData){
                    Template = config.Template,
                    Folder=config.Folder,
                    BigFilter=config.BigFilter,
                    IncludeSelectedRecords = true,
                    SelectedRecords = _documents
                };
                _tabSelected=new TabPage(Message.GetMessage("GatWMS022788"), true);
                TabControl.AddChildControl(_tabSelected);
                _tabSelected.AddBrowse(Selected);

                Buttons b=new Buttons(DirectionType.Horizontal, DockType.Bottom);
                BtnSelectedOk=new Button("BtnSelectedOK", "OK");
                BtnSelectedCancel=new Button("BtnSelectedCancel", Message.GetMessage("GatWMS023118"));
                b.AddChildControl(BtnSelectedOk);
                b.AddChildControl(BtnSelectedCancel);
                _tabSelected.AddChildControl(b);

                // The custom button on this browse is the action that moves the chosen rows into
                // the selection. MultiSelect lets several ids arrive at once, separated by '~'.
                Available=new WmsBrowse("available", Sklad, config.Code, config.UserData){
                    Template=config.Template,
                    Folder=config.Folder,
                    BigFilter=config.BigFilter,
                    ButtonCustom=true, 
                    ButtonCustomLabel=Message.GetMessage("GatWMS022785"), 
                    RowFilter=config.RowFilter && !_onlyBarCodeRead,
                    SelectedRecords=_documents,
                    MultiSelect=true
                };
                _tabAvailable=new TabPage(Message.GetMessage("GatWMS000021"), true);
                TabControl.AddChildControl(_tabAvailable);
                _tabAvailable.AddBrowse(Available);

                // The dialog opens on the list of chosen records when preselected documents exist,
                // and on the list of candidates otherwise.
                if (_documents.Count > 0) {
                    TabControl.SelectedIndex = 0;
                    _ReLoadData(_tabSelected);
                } else {
                    TabControl.SelectedIndex = 1;
                    _ReLoadData(_tabAvailable);
                }
            } else {
                Browse = new WmsBrowse("browse", Sklad, config.Code, config.UserData){
                    Template = config.Template,
                    Folder = config.Folder,
                    BigFilter = config.BigFilter,
                    MultiSelect = config.MultiSelect,
                    SelectFirstRow = config.SelectFirstRow
                };
                Body.AddChildControl(Browse);
                
                // The filter is set before LoadData so that the first load already returns the
                // restricted rows.
                if (config.Subjekt > 0) Browse.SetRowFilter(0, Swift.Browse.FilterOperators.Equal, config.Subjekt.ToString());
                else if (!string.IsNullOrEmpty(config.Reference)) Browse.SetRowFilter(1, Swift.Browse.FilterOperators.Like, config.Reference);            
                
                Browse.LoadData();

                // Assigned after the load, so it affects only later filtering by the user;
                // barcode-only mode switches it off.
                Browse.RowFilter = config.RowFilter && !_onlyBarCodeRead;

                // The custom label applies to the OkCustomStorno and OkNo buttons, which are the
                // only values that turn on ButtonCustom.
                if (!string.IsNullOrEmpty(config.ButtonCustomLabel)) Browse.ButtonCustomLabel = config.ButtonCustomLabel;
                switch (config.Buttons) {
                    case ButtonsEnum.Ok:
                        Browse.ButtonOK = true;
                        break;
                    case ButtonsEnum.Storno:
                        Browse.ButtonCancel = true;
                        break;
                    case ButtonsEnum.OkStorno:
                        Browse.ButtonCancel = true;
                        Browse.ButtonOK = true;
                        break;
                    case ButtonsEnum.OkNovyStorno:
                        Browse.ButtonOK = true;
                        Browse.ButtonCancel = true;
                        Browse.ButtonNew = true;
                        break;
                    case ButtonsEnum.OkCustomStorno:
                        Browse.ButtonOK = true;
                        Browse.ButtonCancel = true;
                        Browse.ButtonCustom = true;
                        break;
                    case ButtonsEnum.OkNo:
                        Browse.ButtonOK = true;
                        Browse.ButtonCustom = true;
                        break;
                }
                
                // Only single-panel mode gets a status line, which GetStatusLineText fills in
                // barcode-only mode.
                AddStatusLine();
                FocusedObject = Browse;
            }
        }
        
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic,
            Noris.Srv.Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            
            bool newButtonClicked = false, okButtonClicked = false;
            Int32Array valueList=new Int32Array();
            int value = 0;
            // Reset on every event, so a warning sound is played only for the event that set it.
            Audio = "";
            outputParams.Add("udalost", udalost);
            if (udalost == SwiftEvent.code_scanned) {
                string codeValue = inputParams.GetItemString(0, "code_value", "");
                string codeType = inputParams.GetItemString(0, "code_type", "");
                // The raw scanned value is reduced to the part that matches this form's dimension,
                // and that part becomes the browse filter.
                string codePart=ParsovaniCarovehoKoduCwl.GetCodePart(codeType, codeValue, _dimension, Sklad, Caller.Cowley);
                if (MultiPanel) {
                    Available.FilterValue=codePart;
                    Available.LoadData();
                    // Je-li v uspesnem nalezenem zaznamu, ten se rovnou prida do vybranych a zobrazi se zalozka vybranych zaznamu
                    if (Available.DataStore.RowCount() == 1) {
                        string item = Available.DataStore.Rows[0][0].ToString();
                        // AddWhenNotExists keeps the shared list free of duplicates when the same
                        // code is scanned twice.
                        _documents.AddWhenNotExists(item);
                        value=Convert.ToInt32(item);
                        outputParams.Reset("value", value);
                        valueList=new Int32Array(new int[] {value});
                        outputParams.Reset("values", valueList);
                        Available.FilterValue="";
                        TabControl.SelectedIndex = 0;
                        _ReLoadData(_tabSelected);
                    } else {
                        Audio = "Warning"; // bliknou tlacitka
                        // In barcode-only mode the user cannot type a filter, so a scan that finds
                        // nothing clears the filter and reloads the full list instead of leaving
                        // an empty browse.
                        if (Available.DataStore.RowCount() == 0 && _onlyBarCodeRead) {
                            Available.FilterValue = "";
                            Available.LoadData();
                        }
                        TabControl.SelectedIndex = 1;  // zobrazi se zalozka nalezenych polozek
                    }
                } else {
                    Browse.FilterValue = codePart;
                    Browse.LoadData();
                    // A single match closes the dialog at once, returning the id, a one-item
                    // "values" array, column 1 as "reference" and the whole row. The code_scanned
                    // flag tells the caller the choice came from a scan.
                    if (Browse.DataStore.RowCount() == 1) {
                        string itemId = Browse.DataStore.Rows[0][0].ToString();
                        value = Convert.ToInt32(itemId);
                        outputParams.Reset("value", value);    // vrati se formu vybrane id
                        valueList = new Int32Array(new int[] { value });
                        outputParams.Reset("values", valueList);
                        outputParams.Reset("reference", Browse.DataStore.GetItemString(0, 1, ""));
                        outputParams.Reset("datarow", Browse.DataStore.Rows[0]);
                        outputParams.Reset("code_scanned", true);
                        closed = true;
                    } else {
                        Audio = "Warning"; // bliknou tlacitka
                        if (Browse.DataStore.RowCount() == 0 && _onlyBarCodeRead) {
                            Browse.FilterValue = "";
                            Browse.LoadData();
                        }
                    }
                }
            } else {
                switch (objectId) {
                    case "browse":
                        // In barcode-only mode a browse_new event is reported as an error message
                        // before the browse handles the event.
                        if (_onlyBarCodeRead && udalost == SwiftEvent.browse_new) Message.Error("GatWMS023249");
                        // The browse returns the chosen id, or several ids joined with '~', as a
                        // string; it is empty when nothing was chosen. newButtonClicked is set
                        // when the New button was used.
                        string value1 = Browse.ZpracujUdalost(ref closed, udalost, inputParams, _dimension, ref newButtonClicked);
                        if (newButtonClicked) {
                            outputParams.Add("new", true);
                            closed = true;
                        } else {
                            int rowNumber = -1;
                            string codeValue = "";
                            if (inputParams.ColumnsContains("code_value")) codeValue = inputParams.GetItemString(0, "code_value", "");
                            // Pokud se tlacitkem klikne na OK a browse ma jeden zaznam, vezmem ten jeden zaznam
                            if (string.IsNullOrEmpty(value1) && udalost == SwiftEvent.row_selected && Browse.DataStore.RowCount() == 1) {
                                value1 = Browse.DataStore.Rows[0][0].ToString();
                                rowNumber = 0;
                                if (!string.IsNullOrEmpty(codeValue)) outputParams.Reset("code_scanned", true);
                            } else if (!string.IsNullOrEmpty(codeValue)) Audio = "Warning";
                            if (!string.IsNullOrEmpty(value1)) {
                                closed = true;
                                outputParams.Add("filter_value", Browse.FilterValue);
                                // pokud se jedna o vicevyber, a vybrat se dá pouze jeden záznam, tato cast kodu se preskoci
                                string[] idList = value1.Split('~');
                                if(idList.Length==1) {
                                    // nazev pole Id je same mozne z databaze, tato konstrukce je primit z pozice 0 neodpovida nazvu "Id" protoze uzivatel si muze formu libovolne konfigurovat
                                    value = Convert.ToInt32(value1);
                                    valueList.Add(value);
                                } else {
                                    foreach(string item in idList) valueList.Add(Convert.ToInt32(item));
                                }
                                outputParams.Reset("value", value);
                                outputParams.Reset("values", valueList);
                                // pokud se nenajde zaznam podle poradi, podiva se to podle IDcka
                                if(rowNumber < 0 && idList.Length==1) {
                                    string idColumnName=Browse.DataStore.Columns[0].ColumnName;
                                    if(Browse.DataStore.Columns[0].DataType == typeof(string)) value1 = "'" + value1 + "'";
                                    rowNumber=Browse.DataStore.FindRow(idColumnName + "=" + value1);
                                }
                                // Reference and row data are returned only for a single row that
                                // was found; a multiselect result carries ids alone.
                                if (rowNumber >= 0) {
                                    outputParams.Add("reference", Browse.DataStore.GetItemString(rowNumber, 1, ""));
                                    outputParams.Add("datarow", Browse.DataStore.Rows[rowNumber]);
                                }
                            } else if (udalost == SwiftEvent.form_closed) closed = true;
                        }
                        break;
                    case "available":
                        if (_onlyBarCodeRead) Message.Error("GatWMS023249");
                        string value2=Available.ZpracujUdalost(ref closed, udalost, inputParams, _dimension, ref okButtonClicked);
                        // When the browse returns nothing and only one candidate is listed, that
                        // candidate is taken.
                        if (string.IsNullOrEmpty(value2) && Available.DataStore.RowCount() == 1) value2 = Available.DataStore.Rows[0][0].ToString();
                        if (!string.IsNullOrEmpty(value2)) {
                            string[] listOfIds=value2.Split('~');
                            // Every returned id is merged into the shared selection without
                            // duplicates. The filter is then cleared so the candidate list is
                            // complete on the next visit to its tab.
                            foreach (string item in listOfIds) {
                                 _documents.AddWhenNotExists(item);
                                valueList.Add(Convert.ToInt32(item));
                            } outputParams.Reset("values", valueList);
                            Available.FilterValue="";
                            TabControl.SelectedIndex = 0;
                            _ReLoadData(_tabSelected);
                        }
                        break;
                    case "selected":
                        if (_onlyBarCodeRead) Message.Error("GatWMS023249");
                        string value3=Selected.ZpracujUdalost(ref closed, udalost, inputParams, _dimension, ref okButtonClicked);
                        switch (udalost) {
                            // Both the New and the custom action on the selected list remove the
                            // returned id from the shared selection; the list is then reloaded so
                            // it no longer shows that record.
                            case SwiftEvent.browse_new:
                            case SwiftEvent.row_customed:
                                if (!string.IsNullOrEmpty(value3)) {
                                    _documents.RemoveValue(value3);
                                    _ReLoadData(_tabSelected);
                                }
                                break;
                        }
                        break;
                    default:
                        switch (udalost) {
                            case SwiftEvent.form_closed:
                                outputParams.Reset("canceled", true);
                                closed = true;
                                break;
                            // For this event objectId carries the index of the new tab as text.
                            // The tab's browse is reloaded first so its rows reflect changes made
                            // on the other tab.
                            case SwiftEvent.tab_changed:
                                int index = Convert.ToInt32(objectId);
                                TabPage tabPage = (TabPage)TabControl.Controls[index];
                                _ReLoadData(tabPage);

                                TabControl.SelectedIndex = index;
                                break;
                            case SwiftEvent.button_clicked: //po kliknuti na tlacitko
                                switch (objectId) {   
                                    // The result is the whole shared selection converted to ints.
                                    // Any ids added earlier in this event are kept, and each id is
                                    // added only once.
                                    case "BtnSelectedOK":
                                        foreach (string item in _documents) valueList.AddWhenNotExists(Convert.ToInt32(item));
                                        outputParams.Reset("values", valueList);
                                        closed=true;
                                        break;
                                    case "BtnSelectedCancel":
                                        outputParams.Reset("canceled", true);
                                        closed=true;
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
            }           
        }

        

        /// <summary>
        /// Reloads the browse that belongs to the given tab and moves focus. On the selected tab
        /// focus goes to the OK button so confirming is one step; on the available tab it goes to
        /// the browse itself.
        /// </summary>
        private void _ReLoadData(Control tabPage) {
            WmsBrowse browse=null;
            if (tabPage == _tabSelected) {
                browse = Selected;
                FocusedObject = BtnSelectedOk;
            } else if (tabPage == _tabAvailable) {
                browse = Available;
                FocusedObject = browse;
            }
            browse.LoadData();
        }

        /// <summary>
        /// Appends the visible row range of the current browse to the stored title. Example:
        /// LowerBound 1 and UpperBound 20 give "Title (1-20)", and UpperBound 0 gives "Title (0)".
        /// In multi-panel mode the browse of the selected tab is used. When that tab has no
        /// WmsBrowse, the plain title is returned.
        /// </summary>
        public override string Title {
            get {
                string back = _title;
                WmsBrowse browse;
                if (MultiPanel) browse = ((TabControl.Controls[TabControl.SelectedIndex] as TabPage)?.Browse) as WmsBrowse;
                else browse = Browse;
                if (browse != null) {
                    back += " (";
                    if (browse.UpperBound > 0) back += browse.LowerBound + "-";
                        back += browse.UpperBound;
                    back += ")";
                }
                return back;
            }
            set => _title = value;
        }

        /// <summary>
        /// Gives a hint message only in barcode-only mode; otherwise the status line is empty.
        /// </summary>
        protected override string GetStatusLineText() {
            var back=string.Empty;
            if (_onlyBarCodeRead) back = Message.GetMessage("GatWMS023388");
            return back;
        }
    }
}
