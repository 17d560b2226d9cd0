/*
 * Handles a form that works on exactly one selected record, gathers an operator, a move function
 * and, when that function asks for one, a transport device, and then creates one document header
 * linked to that record. SetParams prefills the operator with the current user, and RelationFill
 * narrows the three lookups. FormDataChanged and RelationChangedAfter pass the chosen function to
 * ZahajeniVychystaniCwl.FormProtect, which locks the fields that function does not use.
 * CheckParams stores the form values in fields that ZahajeniKooperace later writes onto the
 * document, so it has to run first. Double-clicks on group fields go through
 * ZahajeniVychystaniCwl.OpenBrowseDoubleClick, with the selected record as podklad.
 */
using System;
using Noris.Srv;

namespace Noris.Cyvelin.WMS {
    /// <summary>
    /// Formulář pro zahájení kooperace - inicializace hlavičky dokladu,
    /// formulář se dopoukládá v rozhraní číselníku pohybů (ZahajeniKooperace)
    /// </summary>
    class ZahajeniKooperaceCwl : NrsCowley {
        private int _uzivatel;
        private int _funkceProPresun;
        private int _prepravniZarizeni;

        /// <summary>
        /// Reports an error unless exactly one record is selected, because RecordNumbers[0] becomes
        /// the document's podklad and also limits the double-click dialog.
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e) {            
            if(RecordNumbers.Length!=1)
                Message.Error("GatWMS022008");			//"cowley muze pracovat pouze s jednim vybranym zaznamem"
        }	                
        

        protected override void SetParams(NrsCowley.SetParamsEventArgs e) {
            Params.SetItem(0, "operator",gCache.UserNumber);
            Params.SetItem(0, "operator_nazev", gCache.UserName);            
        }

        protected override void RelationFill(RelationFillEventArgs e) {
            switch (e.RelationData.RelationColumnName ) {
                case "umisteni_2":
                    // Place lookups are filtered on the wms_typ attribute: E for umisteni_2 and T
                    // for the transport device.
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0,WmsGlobals.UDAMisto + ".wms_typ", "=", "E");
                    break;
                case "prepravni_zarizeni":
                    e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, WmsGlobals.UDAMisto + ".wms_typ", "=", "T");
                    break;
                case "funkce_pro_presun":
                    e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22633, "lcs.wms_funkce_22.standardni_funkce", "=", 22010);    //filtrace insp. funkce
                    break;
            }
        }

        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e) {
            _uzivatel = Params.GetItemInt32(0, "operator", 0);
            _funkceProPresun = Params.GetItemInt32(0, "funkce_pro_presun", 0);

            if (_uzivatel == 0)
                Message.Error("GatWMS022010");          // "je nutne zadat uzivatele"

            if (_funkceProPresun == 0)
                Message.Error("GatWMS022230");          // "je nutne zadat funkci pro presun"           

            // A transport device is read and required only when the function's prepravni_zarizeni
            // parameter is exactly A. Otherwise _prepravniZarizeni is not read here, and the
            // document gets a device only if the field is above 0.
            Boolean pouitiPrepravnichZarizeni = WmsFunkceInst.GetParametr(_funkceProPresun, "prepravni_zarizeni", "N") == "A"; 
            if (pouitiPrepravnichZarizeni) {          
                _prepravniZarizeni = Params.GetItemInt32(0, "prepravni_zarizeni", 0);
                if (_prepravniZarizeni == 0)
                    Message.Error("GatWMS022113");                          // "je nutne zadat prepravni zarizeni"
            }
        }               

        public void ZahajeniKooperace() {
            // SetComplete is reached only after Update succeeds, and End runs on every path. An
            // NrsException is rethrown only inside a nested transaction; at the outermost level it
            // is swallowed.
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

                    // The kontext item tells the header which start operation created it; the
                    // other form uses zahajeni_vychystani.
                    doklad.Master.SetItem(0, "kontext", "zahajeni_kooperace");
                    doklad.Update();
                    // The result set reports the new document under the same class number that was
                    // passed to GetInstance.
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

        protected override void ItemDoubleClicked(ItemDoubleClickedEventArgs e) {
            ZahajeniVychystaniCwl.OpenBrowseDoubleClick(e, RecordNumbers[0]);
        }

        protected override void FormDataChanged(FormDataChangedEventArgs e) {
            // Reapplies the field locks from the function currently stored in Params. A value of 0
            // (no function chosen) locks every optional field that is present.
            ZahajeniVychystaniCwl.FormProtect(Params.GetItemInt32(0, "funkce_pro_presun", 0), Params);
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e) {
            switch (e.RelationData.RelationColumnName) {
                case "funkce_pro_presun":
                    ZahajeniVychystaniCwl.FormProtect(e.NewValue, Params);
                    break;
            }
        }
    }
}
