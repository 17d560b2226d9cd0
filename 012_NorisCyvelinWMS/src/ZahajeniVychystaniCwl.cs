/*
 * Handles a form that works on exactly one selected record and gathers an operator, a target place
 * and a move function, plus a transport device, a second warehouse, a department or a business
 * case when the function's parameters require them. It then creates one document header linked to
 * that record. FormProtect maps those same parameters onto field locks. OpenBrowseDoubleClick
 * opens a group dialog for the two group fields. Both are public static so that
 * ZahajeniKooperaceCwl can reuse them. CheckParams copies the validated values into instance
 * fields, and ZahajeniVychystani reads them inside a transaction, so CheckParams must run first.
 */
using System;
using System.Data;
using Noris.Srv;

namespace Noris.Cyvelin.WMS {
    /// <summary>
    /// Formulář pro zahájení výchystání - inicializace hlavičky dokladu,
    /// formulář se dopoukládá v rozhraní číselníku pohybů (ZahajeniVychystani)
    /// </summary>
    class ZahajeniVychystaniCwl : NrsCowley {
        /// <summary>
        /// These fields are filled by CheckParams and read by ZahajeniVychystani. The optional ones
        /// are assigned only when their condition in CheckParams holds, and a value of 0 leaves
        /// that relation off the document.
        /// </summary>
        private int _uzivatel;
        private int _umisteni2;
        private int _funkceProPresun;
        private int _prepravniZarizeni;
        private int _sklad2;
        private int _utvar;
        private int _obchodniPripad;

        /// <summary>
        /// Exactly one record must be selected, because RecordNumbers[0] is used as podklad both
        /// for the document and for the double-click dialog.
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e) {
            if (RecordNumbers.Length != 1)
                Message.Error("GatWMS022008");			//"cowley muze pracovat pouze s jednim vybranym zaznamem"
        }

        protected override void SetParams(NrsCowley.SetParamsEventArgs e) {
            Params.SetItem(0, "operator", gCache.UserNumber);
            Params.SetItem(0, "operator_nazev", gCache.UserName);
        }

        protected override void FormDataChanged(FormDataChangedEventArgs e) {
            //při otevření browsového okna se zpracují zobrazené prvky formuláře dle funkcí
            FormProtect(Params.GetItemInt32(0, "funkce_pro_presun", 0), Params);
        }
        
        /// <summary>
        /// Uses the new value from the event, so the locks follow a function change at once.
        /// </summary>
        protected override void RelationChangedAfter(RelationChangedEventArgs e) {
            switch (e.RelationData.RelationColumnName) {
                case "funkce_pro_presun":
                    FormProtect(e.NewValue, Params);                    
                    break;
            }
        }

        /// <summary>
        /// Otevření dialogu skupiny z browsu - využití v kooperacei a vychýstání kampon
        /// </summary>
        public static void OpenBrowseDoubleClick(ItemDoubleClickedEventArgs e,int podklad) {
            String itemName = e.ActualItem;
            // Only the two group fields open a dialog; a double-click on any other item is
            // ignored.
            if (!(itemName == "skupina_zbozi" || itemName == "skupina_umisteni"))
                return;
            Int32 funkce = 0;
            Int32 skupina = 0;
            // The function comes from the clicked row, and only if that column exists. A missing
            // column or a value of 0 leaves skupina at 0, and no dialog opens.
            if (e.ActualDs.Columns.Contains("funkce_pro_presun"))
                funkce = e.ActualDs.GetItemInt32(e.ActualRow, "funkce_pro_presun", 0);
            if (funkce > 0) {
                DataRow parametryFunkce = WmsFunkceInst._GetParametry(funkce);
                // The dialog's group is the expression parameter matching the clicked field. For
                // example, a click on skupina_umisteni with skupina_umisteni_vyraz equal to 0
                // opens nothing.
                skupina = e.ActualItem == "skupina_zbozi" ? WmsFunkceInst._ExtractParametr(parametryFunkce, "skupina_zbozi_vyraz", 0) : WmsFunkceInst._ExtractParametr(parametryFunkce, "skupina_umisteni_vyraz", 0);
            }
            if (skupina > 0) {
                using (BrowseSkupiny dialog = new BrowseSkupiny(skupina)) {
                    dialog.OmezeniKmenovychKaret.SkladovyDodklad = podklad;
                    // Warehouse and operator are read from row 0, not from ActualRow. The operator
                    // falls back to the current user number, and it is set only when the column
                    // exists.
                    dialog.Sklad = e.ActualDs.GetItemInt32(0, "sklad", 0);
                    if (e.ActualDs.Columns.Contains("operator")) dialog.Uzivatel = e.ActualDs.GetItemInt32(0, "operator", gCache.GetUserNumber());                                
                    dialog.OpenDialog();
                    // The chosen value is written into row 0 only when the dialog was confirmed;
                    // the using block disposes the dialog on every path.
                    if (!dialog.Cancel)
                       e.ActualDs.SetItem(0, e.ActualItem, dialog.SelectedValue);
                }
            }
        }

        protected override void ItemDoubleClicked(ItemDoubleClickedEventArgs e) {
            OpenBrowseDoubleClick(e, RecordNumbers[0]);
        }

        /// <summary>
        /// Locks or unlocks optional fields from the parameters of function funkce, touching only
        /// the columns the given Datastore actually has, so it also serves the smaller cooperation
        /// form.
        /// </summary>
        public static void FormProtect(Int32 funkce, Datastore @params) {
            //při otevření browsového okna se zpracují zobrazené prvky formuláře dle funkcí
            if (funkce > 0) {
                DataRow parametryFunkce = WmsFunkceInst._GetParametry(funkce);
                if (@params.Columns.Contains("skupina_zbozi"))
                    @params.Form.ColumnProtect("skupina_zbozi", WmsFunkceInst._ExtractParametr(parametryFunkce, "skupina_zbozi_vyraz", 0) == 0);
                if (@params.Columns.Contains("skupina_umisteni"))
                    @params.Form.ColumnProtect("skupina_umisteni", WmsFunkceInst._ExtractParametr(parametryFunkce, "skupina_umisteni_vyraz", 0) == 0);
                if (@params.Columns.Contains("prepravni_zarizeni"))
                    @params.Form.ColumnProtect("prepravni_zarizeni_refer,prepravni_zarizeni_nazev",WmsFunkceInst._ExtractParametr(parametryFunkce, "prepravni_zarizeni", "N") == "N");
                if (@params.Columns.Contains("sklad2"))
                    @params.Form.ColumnProtect("sklad2_refer,sklad2_nazev", WmsFunkceInst._ExtractParametr(parametryFunkce, "meziskladovy_prevod", "N") == "N");
                Boolean vydejZPozice = WmsFunkceInst._ExtractParametr(parametryFunkce, "vydej_z_pozice", "N") == "A";
                if (@params.Columns.Contains("utvar")) {
                    // Department and business case stay locked unless vydej_z_pozice is A. For
                    // example, with vydej_z_pozice A and evidovat_utvar N, utvar stays locked;
                    // with evidovat_utvar H, it is unlocked.
                    @params.Form.ColumnProtect("utvar_refer,utvar_nazev", vydejZPozice ? WmsFunkceInst._ExtractParametr(parametryFunkce, "evidovat_utvar", "N") != "H" : true);
                }
                if (@params.Columns.Contains("obchodni_pripad")) {
                    @params.Form.ColumnProtect("obchodni_pripad_refer,obchodni_pripad_nazev", vydejZPozice ? WmsFunkceInst._ExtractParametr(parametryFunkce, "evidovat_zakazku", "N") != "H" : true);
                }
            } else {
                // With no function (funkce 0 or below), every optional field present is locked.
                // The two group fields are locked together only when both columns exist.
                if (@params.Columns.Contains("skupina_umisteni") && @params.Columns.Contains("skupina_zbozi"))
                    @params.Form.ColumnProtect("skupina_zbozi,skupina_umisteni", true);
                if (@params.Columns.Contains("utvar"))
                    @params.Form.ColumnProtect("utvar_refer,utvar_nazev", true);
                if (@params.Columns.Contains("sklad2"))
                    @params.Form.ColumnProtect("sklad2_refer,sklad2_nazev", true);
                if (@params.Columns.Contains("obchodni_pripad"))
                    @params.Form.ColumnProtect("obchodni_pripad_refer,obchodni_pripad_nazev", true);
                if (@params.Columns.Contains("prepravni_zarizeni"))
                    @params.Form.ColumnProtect("prepravni_zarizeni_refer,prepravni_zarizeni_nazev", true);
            }
        }

        protected override void RelationFill(RelationFillEventArgs e) {
            switch (e.RelationData.RelationColumnName) {
                case "umisteni_2":
                    // Place lookups are filtered on the wms_typ attribute: E for the target place
                    // and T for the transport device.
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, WmsGlobals.UDAMisto + ".wms_typ", "=", "E");
                    break;
                case "prepravni_zarizeni":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, WmsGlobals.UDAMisto + ".wms_typ", "=", "T");
                    break;
                case "funkce_pro_presun":
                    // Limits the function lookup to records whose related standardni_funkce equals
                    // 22010.
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22633, "lcs.wms_funkce_22.standardni_funkce", "=", 22010);    //filtrace insp. funkce
                    break;
            }
        }

        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e) {
            // The operator, target place and function are always required. Each missing value is
            // reported through Message.Error with its own message code.
            _uzivatel = Params.GetItemInt32(0, "operator", 0);
            _umisteni2 = Params.GetItemInt32(0, "umisteni_2", 0);
            _funkceProPresun = Params.GetItemInt32(0, "funkce_pro_presun", 0);

            if (_uzivatel == 0)
                Message.Error("GatWMS022010");          // "je nutne zadat uzivatele"
            if (_umisteni2 == 0)
                Message.Error("GatWMS022114");          // "je nutne zadat cilove misto"
            if (_funkceProPresun == 0)
                Message.Error("GatWMS022230");          // "je nutne zadat funkci pro presun"
            

            Boolean pouitiPrepravnichZarizeni = WmsFunkceInst.GetParametr(_funkceProPresun, "prepravni_zarizeni", "N") == "A";           
            if (pouitiPrepravnichZarizeni) {          
                 _prepravniZarizeni = Params.GetItemInt32(0, "prepravni_zarizeni", 0);
                 if (_prepravniZarizeni == 0)
                    Message.Error("GatWMS022113");                          // "je nutne zadat prepravni zarizeni"
            }
            // A second warehouse is required only when meziskladovy_prevod is A and
            // implicitni_sklad2 is N. With implicitni_sklad2 A, sklad2 is not read and _sklad2 is
            // left as it was.
            if (WmsFunkceInst.GetParametr(_funkceProPresun, "meziskladovy_prevod", "N") == "A" && WmsFunkceInst.GetParametr(_funkceProPresun, "implicitni_sklad2", "N") == "N") {
                _sklad2 = Params.GetItemInt32(0, "sklad2", 0);
                if (_sklad2 == 0)
                    Message.Error("GatWMS022164");                          // "je nutne zadat doprovodný sklad"
            }
            // The H flag makes the department mandatory for issue-from-position functions; this
            // matches the FormProtect rule that unlocks the department field only in that case.
            Boolean vydejZPozice = WmsFunkceInst.GetParametr(_funkceProPresun, "vydej_z_pozice", "N") == "A";
            if (vydejZPozice && WmsFunkceInst.GetParametr(_funkceProPresun, "evidovat_utvar", "N") == "H") {
                _utvar = Params.GetItemInt32(0, "utvar", 0);
                if (_utvar == 0)
                    Message.Error("GatWMS022166");                          // "je nutne zadat utvar"
            }
            // The business case follows the same rule as the department, keyed on
            // evidovat_zakazku.
            if (vydejZPozice && WmsFunkceInst.GetParametr(_funkceProPresun, "evidovat_zakazku", "N") == "H") {
                _obchodniPripad = Params.GetItemInt32(0, "obchodni_pripad", 0);
                if (_obchodniPripad == 0)
                    Message.Error("GatWMS022165");                          // "je nutne zadat obchodni_pripad"
            }
        }

        public void ZahajeniVychystani() {
            // This uses the same transaction pattern as the cooperation form: SetComplete only
            // after Update, End on every path, and the exception rethrown only when the
            // transaction is nested.
            try {
                try {
                    DbTransaction.Current.Begin();
                    WmsDokladInst doklad = (WmsDokladInst)NrsInstance.GetInstance(22264);
                    doklad.SetFolder(22163);
                    doklad.Reset();
                    doklad.DataContainer.SetRelation(doklad.Master, 0, "wms_funkce", _funkceProPresun);
                    doklad.DataContainer.SetRelation(doklad.Master, 0, "operator", _uzivatel);
                    doklad.DataContainer.SetRelation(doklad.Master, 0, "podklad", RecordNumbers[0]);
                    if (_prepravniZarizeni > 0)
                        doklad.DataContainer.SetRelation(doklad.Master, 0, "prepravni_zarizeni", _prepravniZarizeni);
                    // The target place is always set, because CheckParams requires it. The
                    // relations around it are added only when their field is above 0.
                    doklad.DataContainer.SetRelation(doklad.Master, 0, "umisteni_2", _umisteni2);
                    if (_sklad2 > 0)
                        doklad.DataContainer.SetRelation(doklad.Master, 0, "sklad2", _sklad2);
                    if (_utvar>0)
                        doklad.DataContainer.SetRelation(doklad.Master, 0, "utvar", _utvar);
                    if (_obchodniPripad>0)
                        doklad.DataContainer.SetRelation(doklad.Master, 0, "obchodni_pripad", _obchodniPripad);
                    // The kontext item marks the header as created by this start operation.
                    doklad.Master.SetItem(0, "kontext", "zahajeni_vychystani");
                    doklad.Update();
                    ResultSetClass = 22264;
                    ResultSet.Add(doklad.RecordNumber);
                    DbTransaction.Current.SetComplete();
                } catch (NrsException) {
                    if (DbTransaction.Current.IsNested)
                        throw;
                }
            } finally {
                DbTransaction.Current.End();
            }
        }
    }
}
