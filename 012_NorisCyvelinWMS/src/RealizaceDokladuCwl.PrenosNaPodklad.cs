using System;
using Noris.LCS.Base;
using Noris.LCS.PrimaryVATDocument;
using Noris.LCS.Warehouse;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS {

public partial class RealizaceDokladuCwl : Noris.Srv.NrsCowley {

private void _ZpracovaniSoupisky(int soupiska, WmsDokladInst wmsDokladInst)
{
    int n = SqlSelect.GetRecordsForRelation(23020, soupiska, RelationSide.Masters, out Int32Array wmsPolozky);
    for(int i = 0; i < n; i++)
    {
        WhdInst wmsPolozka = (WhdInst)NrsInstance.GetInstance(SqlSelect.GetClassNumber(wmsPolozky[i]));
        wmsPolozka.Retrieve(wmsPolozky[i]);
        // Only count items in state "0" are transferred; any other state is reported as a warning
        // and the whole item is left untouched.
        if(wmsPolozka.Master.GetItemString(0, "stav") != "0"){
            Message.WarningWithContext(SqlSelect.GetClassNumber(wmsPolozky[i]),SqlSelect.GetFolderNumber(wmsPolozky[i]),wmsPolozky[i], "GatWMS022259");
            continue;
        }

        // Entries are walked from the last row down because DeleteEntry below removes rows;
        // counting upward would skip the row after each deletion.
        for(int j = wmsPolozka.Entries.Table.Rows.Count-1; j >= 0; --j)
        {
            // j1 is the row handed to the delete and grouping calls; the grouping handler may add
            // duplicated rows, and walking backwards keeps the indexes of rows still to visit
            // unchanged.
            int j1 = j;
            int polozka = wmsPolozka.Entries.GetItemInt32(j1, "zdroj", 0);
            // Rows whose source is not of class 343 are not taken from stock and stay as they are.
            if(SqlSelect.GetClassNumber(polozka) != 343) continue;    // jenom ze skladu
            string typKmene = SqlSelect.GetAttributeString(343, polozka, "typ_kmen_karta");
            if(typKmene == "S" || typKmene == "U") continue; // nezpracovávat služby
            if(wmsPolozka.Entries.GetItemString(j1, "status_dokladu", "1") != "1") continue; // pozastavène položky

            int podkladInstPolozka = wmsPolozka.Entries.GetItemInt32(j1, "cislo_objektu");
            int podkladInstCisloRadky = wmsPolozka.Entries.GetItemInt32(j1, "cislo_radky");
            // The query finds the WMS lines, by poradi_1, of this WMS document that point to
            // a stock line whose movement item is this row's object. It is also passed on as the
            // data for grouping.
            string sql = "SELECT w.* FROM lcs.wms_polozka_22 w join lcs.sk_polozka p ON w.podklad_polozka=p.cislo_objektu WHERE w.wms_doklad="+
                Format.ToSql(wmsDokladInst.RecordNumber)+" and p.pohyb_polozka="+Format.ToSql(podkladInstPolozka)+" order by w.poradi_1";
            int wmsPolozkaNN = SqlSelect.GetInt32(sql.Replace("SELECT w.*", "SELECT top 1 w.cislo_nonsubjektu"));
            // A zero result means no WMS line belongs to this row, so the row is reported with its
            // line number and removed from the item.
            if(wmsPolozkaNN == 0){
                Message.InfoWithContext(SqlSelect.GetClassNumber(wmsPolozky[i]),SqlSelect.GetFolderNumber(wmsPolozky[i]),wmsPolozky[i], "GatWMS022097", podkladInstCisloRadky.ToString());
                wmsPolozka.DeleteEntry(j1);

                continue;
            }
            Int32Array affectedPodkladInstRows = _GroupPolozkaWMS2Podklad(wmsDokladInst.Master.GetItemInt32(0,"wms_funkce"), wmsPolozka, j1, new DsGroupEventHandler(_PrenosNaPodklad), 
                    GroupVisitorString,sql);

        }
        // Master totals are recalculated only after every row has been deleted or split, and only
        // then saved, so the saved header matches the final rows.
        wmsPolozka.RecalcMasterFromEntries();        
        wmsPolozka.Update();     
        WmsGlobals.KontrolaDuplicityVC(wmsPolozka.RecordNumber);
    }
}

    /// <summary>
    /// group wms polozky to polozky in podklad
    /// </summary>
    /// <param name="row">when <0 will added new</param>
    /// <param name="handler">called on last row of groupByFields</param>
    static Int32Array _GroupPolozkaWMS2Podklad(int wmsFunkce, WhdInst podkladInst, int row, DsGroupEventHandler handler, string groupDelimiter, string selectForPolozky, int zasilka=0, bool preserve=false)
    {
        Datastore data = SqlSelect.CreateDatastore(selectForPolozky);
        data.Retrieve();
        return _GroupPolozkaWMS2Podklad(wmsFunkce, podkladInst, row, data, handler, groupDelimiter, zasilka, preserve);
    } 

    static Int32Array _GroupPolozkaWMS2Podklad(int wmsFunkce, WhdInst podkladInst, int row, Datastore data, DsGroupEventHandler handler, string groupDelimiter, 
                                               int zasilka=0, bool preserve=false)
    {
        KeyValueList UserData = new KeyValueList(true);
        Int32Array affectedRows = new Int32Array();
        UserData.Add("affectedRows", affectedRows);
        UserData.Add("podklad", podkladInst);
        UserData.Add("row", row);
        UserData.Add("zasilka", zasilka);
        UserData.Add("preserve", preserve);
        string value = WmsFunkceInst.GetParametr(wmsFunkce, "prenaset_katalogove_cislo", "N").ToString();

        // With the catalogue-number transfer parameter set to anything but "N", rows that differ
        // only in catalogue number form separate groups and therefore separate rows on the
        // document.
        if(value != "N") groupDelimiter += ",katalogove_cislo";
        DsGroupVisitor groupVisitor = new DsGroupVisitor(data, handler, groupDelimiter, "poradi_1", UserData);
        groupVisitor.Grouping();
        affectedRows = (Int32Array)UserData.Get("affectedRows", null);
        return affectedRows;
    }
    
    /// <summary>
    /// Called once per group of WMS lines. The first group writes into the given row; each later
    /// group, unless preserve is set, works on a duplicate of that row, so one source row can
    /// become several.
    /// </summary>
    static void _PrenosNaPodklad(DsGroupVisitor.DsGroupEventArgs e)
    {
        WhdInst podkladInst = (WhdInst)e.UserData["podklad"];
        int row = e.UserData.GetInt32("row",0);
        int zasilka = e.UserData.GetInt32("zasilka", 0);
        bool preserve = e.UserData.GetBoolean("preserve", false);        

        Int32Array polozkyWms = _GetWmsPolozkyFromGroup(e);
        bool isNew = false;
        // A negative row means no existing row to fill, so a new entry is created and flagged as
        // new.
        if(row < 0) {
            row = podkladInst.NewEntry();
            isNew = true;
        }
        else if(!preserve && e.StartGroup > 0) // pokud nejsme na začátku skupiny, chceme duplikovat řádek
            row = Cyvelin.Srv.Globals.DuplicateEntry(podkladInst, row);
        Int32Array ii = _PrenosPolozky(podkladInst, row, polozkyWms, zasilka, preserve, isNew);
        // Rows changed by this group are added to the shared list. The entry is replaced rather
        // than changed in place, because the sum may be a new array.
        Int32Array affectedRowss = ((Int32Array)e.UserData.Get("affectedRows", new Int32Array()))+ii;
        e.UserData.Remove("affectedRows");
        e.UserData.Add("affectedRows", affectedRowss);            
    }

    /// <summary>
    /// Writes one group of WMS lines into the document row: a new row gets warehouse, item and
    /// unit, the row gets the summed quantity unless preserve keeps it, then the tracked
    /// breakdown (rozpad_2) and the dimensions of the first line with the serial numbers of all,
    /// and every line raises its transfer event. Returns the row and any rows split off for
    /// serial numbers.
    /// </summary>
    static Int32Array _PrenosPolozky(WhdInst podkladInst, int row, Int32Array polozkyWms, int zasilka, bool preserve, bool isNew)
    {
        Int32Array radky = new Int32Array(new[] { row });
        if (polozkyWms.Count == 0) return radky;
        using (WmsPolozkaInst wmsPolItmInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265))
        {
            decimal pocet = decimal.Zero;
            Dictionary<int, int> sr = new Dictionary<int, int>();
            foreach (int polozka in polozkyWms)
            {
                wmsPolItmInst.Retrieve(polozka);
                pocet += wmsPolItmInst.Master.GetItemDecimal(0, "pocet", decimal.Zero);
                int vyrobniCislo = wmsPolItmInst.Master.GetItemInt32(0, "vyrobni_cislo_rel", 0);
                if (vyrobniCislo > 0 && !sr.ContainsKey(vyrobniCislo)) sr.Add(vyrobniCislo, polozka);
            }
            wmsPolItmInst.Retrieve(polozkyWms[0]);
            int sklad = wmsPolItmInst.Master.GetItemInt32(0, "sklad");
            int zdroj = wmsPolItmInst.Master.GetItemInt32(0, "zdroj");
            int wmsFunkce = SqlSelect.GetAttributeInt32(22264, wmsPolItmInst.Master.GetItemInt32(0, "wms_doklad"), "wms_funkce", false);
            if (isNew)
            {
                podkladInst.DataContainer.SetRelation(podkladInst.Entries, row, "sklad", sklad);
                podkladInst.DataContainer.SetRelation(podkladInst.Entries, row, "zdroj", zdroj);
                podkladInst.DataContainer.SetRelation(podkladInst.Entries, row, "jednotka", WmsGlobals.GetMjZaklad(zdroj, sklad));
                podkladInst.DataContainer.SetItem(podkladInst.Entries, row, "pocet_jednotka", pocet);
            }
            else if (!preserve)
                podkladInst.ChangeQuantityWithoutChangingUnitPrice(row, pocet);
            int rozpad = wmsPolItmInst.Master.GetItemInt32(0, "rozpad_2", 0);
            if (rozpad != 0)
                new StavSkRozpadSrv.Rozpad(rozpad).NaplnDoPolozkySledovane(podkladInst, row, WmsGlobals.VlastnostiRozpadu(zdroj, sklad));
            radky.AddRange(PrenosDimenzi(wmsFunkce, podkladInst, row, wmsPolItmInst.Master, 0, polozkyWms, sr, zasilka));
            foreach (int polozka in polozkyWms)
            {
                wmsPolItmInst.Retrieve(polozka);
                wmsPolItmInst.CallPrenosPolozkyEvent(podkladInst, row);
            }
        }
        return radky;
    }

static Int32Array _GetWmsPolozkyFromGroup(DsGroupVisitor.DsGroupEventArgs e) {
    Int32Array a = new Int32Array();
    for(int i=e.StartGroup; i <= e.EndGroup; i++){
        // Duplicate WMS line numbers within a group are added only once.
        a.AddWhenNotExists(Convert.ToInt32(e.View[i]["cislo_nonsubjektu"]));
    }
    return a;
}
private void _VystavPrevodkuPrijemkuZVydejky(int vydejka, int wmsFunkce, WmsDokladInst wmsDokladInst)
{
  Int32Array ii;
  SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where cislo_subjektu ="+Format.ToSql(vydejka), out ii);
  // A stock issue with no lines produces no receipt, only a warning.
  if(ii.Count > 0)
  {
    using(INrsCowley c = NrsCowley.GetCowley(211, "vystav_navaznou_prj", SqlSelect.GetFolderNumber(vydejka), true))
    {
      c.Initialize(ii, this);
      c.ParamsOK = true;
      c.Run();
      if(c.ResultSet.Count > 0)
      {
        int d;
        // Only the first result of the follow-up receipt function is used for posting and
        // printing.
        d = c.ResultSet[0];
        // When the WMS document has a slave relation 23586, every line of the new receipt gets its
        // first related location.
        if(wmsDokladInst.MasterRelations.GetRelations(23586, RelationSide.Slave, out Int32Array u) > 0)
        {
            using(INrsInstance inst = NrsInstance.GetInstance(210))
            {
                inst.Retrieve(d);
                for(int i=0;i<inst.Entries.RowCount();i++)
                    inst.Entries.SetItem<int>(i, "umisteni", u[0]);
                inst.Update();         
            }
        }

        if(WmsFunkceInst.GetParametr(wmsFunkce, "realizovat_prijemku", "N") == "A") {
            // Posting failure is reported as an error, but printing below still runs.
            if(_RealizujPodklad(d) == 0) Message.ErrorWithContext(wmsDokladInst.ClassNumber,wmsDokladInst.FolderNumber,wmsDokladInst.RecordNumber, "GatWMS022099");
        }

        // tisk prevodky
        int intValue2;
        intValue2 = System.Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_prijemka", "0"));
        // Printing happens only when a receipt template number above zero is configured; the copy
        // count defaults to 1.
        if(intValue2>0){
            int intValue = wmsDokladInst.Master.GetItemInt32(0, "sklad");
            string value1 = (string)WmsFunkceInst.GetParametr(wmsFunkce, "tiskarna", null);
            int intValue3 = System.Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "pocet_kopie_prijemka", "1"));
            WmsGlobals.TiskDokladu(this, new Int32Array(new int[] { d }), intValue2, value1, intValue3, null, true, intValue);
        }
      } else Message.ErrorWithContext(wmsDokladInst.ClassNumber,wmsDokladInst.FolderNumber,wmsDokladInst.RecordNumber, "GatWMS022100");
    }
  }else {
     Message.Warning("GatWMS022419");
  }
}

private int _RealizujPodklad(int podklad) {
    // For a count list, its linked documents in state "0" are posted first; the others are warned
    // about and dropped, and the count list itself is posted afterwards.
    if(_JeSoupiska(podklad)) {
        int n = SqlSelect.GetRecordsForRelation(23020, podklad, RelationSide.Masters, out Int32Array soupiskyPodklady);
        // The loop runs backwards so that RemoveAt does not shift entries still to be checked.
        for(int i = n - 1; i >= 0; i--) {
            if(SqlSelect.GetAttributeString(SqlSelect.GetClassNumber(soupiskyPodklady[i]), soupiskyPodklady[i], "stav") != "0") {
                Message.WarningWithContext(SqlSelect.GetClassNumber(soupiskyPodklady[i]), SqlSelect.GetFolderNumber(soupiskyPodklady[i]), soupiskyPodklady[i], "GatWMS022259");
                soupiskyPodklady.RemoveAt(i);
            }
        }
        if(soupiskyPodklady.Count > 0) {
            _RealizujPodklady(soupiskyPodklady);
        }
    }
    var polozky = new Int32Array(new int[] {podklad});
    Int32Array affectedRows = _RealizujPodklady(polozky);
    // Returns the first posted record, or 0 when nothing was posted.
    if(affectedRows.Length > 0)
        return affectedRows[0];
    else return 0;
}

private Int32Array _RealizujPodklady(Int32Array podklady) {
    Int32Array n = new Int32Array();
    // The function is looked up from the class and folder of the first document, so all documents
    // passed must share them; an empty array is not allowed here.
    using(INrsCowley c = NrsCowley.GetCowley(SqlSelect.GetClassNumber(podklady[0]), "realizuj", SqlSelect.GetFolderNumber(podklady[0]), true)) {
        c.UserData.Add("WMS", true);
        c.Initialize(podklady, this);
        c.ParamsOK = true;
        c.Run();
        n = c.ResultSet;
    }
    return n;
}

private int _RealizujVydejku(int vydejka, int wmsFunkce, int sklad){
    int r = _RealizujPodklad(vydejka);
    // An invoice is considered only after the issue has been posted and the configured condition
    // expression is true for it.
    if(r > 0) {  
        string s = WmsFunkceInst.GetParametr(wmsFunkce, "generovat_fakturu_vyraz", "0").ToString();
        int v = Services.ConvertToInt(s, 0);
        if(v > 0){
            if(SqlSelect.GetInt32(SqlVyrazInst.GetBoolForSubject(v, vydejka))>0){
                string poradac = WmsFunkceInst.GetParametr(wmsFunkce, "poradac_faktur_vyraz", "0").ToString();
                int vyraz = Services.ConvertToInt(poradac, 0);
                if(vyraz>0){
                    int vp = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(vyraz, vydejka));
                    // A folder expression giving zero or less stops the invoice and is reported
                    // with the name.
                    if(vp <= 0) Message.Warning("GatWMS022101", SqlSelect.GetName(vydejka));
                    else{
                        INrsCowley c = NrsCowley.GetCowley(211, "vystav_fakturu_vyd", SqlSelect.GetFolderNumber(vydejka), true);
                        c.Initialize(vydejka, this);
                        c.Params.SetItem<int>(0, "poradac_faktur", vp);
                        c.ParamsOK = true;
                        c.Run();
                        if(c.ResultSet.Length > 0) {
                            string sablona_faktura = WmsFunkceInst.GetParametr(wmsFunkce, "sablona_faktura", "0").ToString();
                            int fakturaj = Services.ConvertToInt(sablona_faktura, 0);
                            if(fakturaj > 0){
                                string tiskarna = (string)WmsFunkceInst.GetParametr(wmsFunkce, "tiskarna", null); 
                                int pocet = System.Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "pocet_kopie_faktura", "1"));
                                WmsGlobals.TiskDokladu(this, c.ResultSet, fakturaj, tiskarna, pocet, null, true, sklad);
                            }
                        } else Message.Error("GatWMS022102");
                    }
                }
            }
        }
    }
    return r;
}

}
}
