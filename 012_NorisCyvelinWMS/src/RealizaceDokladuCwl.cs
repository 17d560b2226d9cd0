/*
 * Realises the selected WMS documents by sending each one to the realisation routine of its base
 * function, and provides the routines for inventory, batch and serial numbers, packing and issue,
 * receipt creation and receipt checks. RealizaceDokladu retrieves each document and skips any
 * already in state R. It raises CheckBeforeRunEvent, dispatches on the base function, marks the
 * document R with a date (except for VytvoreniPlanu), raises UpdateBeforeDocumentEvent, saves, and
 * raises UpdateAfterDocumentEvent. The routines read the document's lines from lcs.wms_polozka_22
 * by SQL, retrieve each line as a WmsPolozkaInst, set stav to R and save it on its own. The
 * receipt routines set each receipt row to the summed quantity of its WMS lines, realise those
 * lines with the row's warehouse and position, and group them by GroupVisitorString for transfer
 * onto the row. They then raise an error if any line of the document is still not realised.
 */
using System;
using Noris.Cyvelin.WMS.Stores;
using Noris.LCS.Warehouse;
using Noris.Srv;
using Noris.Repo;
using Noris.Cyvelin.Srv;
using Noris.LCS.Base;
using Globals = Noris.Cyvelin.Srv.Globals;

namespace Noris.Cyvelin.WMS {
  public partial class RealizaceDokladuCwl : NrsCowley {
    /// <summary>Columns of lcs.wms_polozka_22 whose lines become one document row (warehouse, item, breakdown and the dimensions PrenosDimenzi carries over).</summary>
    const string GroupVisitorString = "sklad,zdroj,rozpad_2,vyrobni_sarze_rel,umisteni_2,obchodni_pripad,utvar";

    /// <summary>
    /// Finds or creates one header of class 1351 for the document's inventory, warehouse and round.
    /// It fills the header through _GenerujInventurniNalezy, links it to this WMS document through
    /// relation 23616 and saves it. It then may hide a Kardex shelf.
    /// </summary>
    void _RealizaceDokladu_22017_22018(WmsDokladInst wmsDokladInst, WMSFunkce standardniFunkce) {
      int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
      int classNumber = 1351;
      INrsInstance instInventurniNalezy = NrsInstance.GetInstance(classNumber, Classes.GetClassFirstFolder(classNumber));
      int wmsDokladCn = wmsDokladInst.RecordNumber;
      int? umisteni = wmsDokladInst.Master.GetItem<int?>(0, "umisteni_1");
      int? operatorCn = wmsDokladInst.Master.GetItem<int?>(0, "operator");
      int? koloInventury = wmsDokladInst.Master.GetItem<int?>(0, "kolo");
      int? sklad = wmsDokladInst.Master.GetItem<int?>(0, "sklad");
      int? inventura = wmsDokladInst.Master.GetItem<int?>(0, "podklad");

      // Function parameter with default N: U and W narrow the header lookup below, and any other
      // value lets every header of the same inventory, warehouse and round match.
      string rozdelovat = WmsFunkceInst.GetParametr(wmsFunkce, "rozdelovat_inventurni_nalezy", "N");

      // The left joins reach the WMS document already linked to a header through relation 23616,
      // the same relation added further down, so headers created by earlier realisations can be
      // found again. Without a U or W filter the joins do not restrict the result, and distinct
      // collapses headers linked to several documents.
      string sqlInventurniNalezy = @"select distinct inh.cislo_subjektu from lcs.inventurni_nalezy_hlavicka inh 
left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu = {0} and vs.cislo_vztaz_subjektu = inh.cislo_subjektu 
left outer join lcs.wms_doklad_22 wms on wms.cislo_nonsubjektu = vs.cislo_subjektu where inh.inventura = {1} and inh.sklad = {2} and inh.kolo_inventury = {3}";
      sqlInventurniNalezy = string.Format(sqlInventurniNalezy,
                                          23616,
                                          Format.ToSql(inventura),
                                          Format.ToSql(sklad),
                                          Format.ToSql(koloInventury)
                                         );

      // rozlišit jestli insertat nB nebo updatat existující hlavičky
      switch(rozdelovat) {
        // U keeps only headers linked to a document of the same operator, so two operators
        // counting the same round each get their own header. Because the filter is on a joined
        // column, headers with no linked document drop out.
        case "U":
          sqlInventurniNalezy += " and wms.operator = " + Format.ToSql(operatorCn);
          break;
        // W keeps only the header already linked to this very WMS document, so each document has
        // its own header.
        case "W":
          sqlInventurniNalezy += " and wms.cislo_nonsubjektu = " + Format.ToSql(wmsDokladCn);
          break;
        default:
          break;
      }
      // The number of matching headers decides the path: one is retrieved and reused, more than
      // one raises GatWMS022095 with the count, and none creates a new header.
      int selectCount = SqlSelect.GetInt32Array(sqlInventurniNalezy, out Int32Array ins);
      if(selectCount == 1)
        instInventurniNalezy.Retrieve(ins[0]);
      else if(selectCount > 1)
        // stop with message
        Message.Error("GatWMS022095", selectCount);
      else if(selectCount < 1) {
        // Reset clears the instance, so the new header carries only the inventory, round and
        // warehouse before generation fills it.
        instInventurniNalezy.Reset();
        instInventurniNalezy.Master.SetItem(0, "inventura", inventura);
        instInventurniNalezy.Master.SetItem(0, "kolo_inventury", koloInventury);
        instInventurniNalezy.Master.SetItem(0, "sklad", sklad);
      }
      // Generation runs on either the reused or the new header. The relation is added before
      // Update, so header, generated content and link are saved in one call.
      _GenerujInventurniNalezy(wmsFunkce, instInventurniNalezy, wmsDokladCn);
      // vytvoříme vazbu mezi inventurním nálezem a WMS dokladem
      instInventurniNalezy.MasterRelations.AddRelation(23616, wmsDokladCn, RelationSide.Child);
      instInventurniNalezy.Update();
      // This branch runs only when shelf hiding is on, the base function is InventuraPozice and
      // both warehouse and position are set. The header is already saved at this point, and any
      // exception here becomes warning GatWMS023319 instead of stopping the realisation.
      if(Kardex.SkryvatPolice() && standardniFunkce == WMSFunkce.InventuraPozice && sklad.HasValue && umisteni.HasValue) {
        try {
          if(Kardex.JeSkladKardex(sklad.Value)) {
            if(Kardex.JePoziceKardex(umisteni.Value)) {
              // The shelf of the position is hidden only when DalsiKardexPozice returns zero or
              // less for this document and position.
              int dalsiKardexVInventure = Kardex.DalsiKardexPozice(wmsDokladInst.RecordNumber, umisteni.Value);
              if(dalsiKardexVInventure <= 0) {
                Kardex.SchovaniPolice(umisteni.Value);
              }
            }
          }
        } catch(Exception e) {
          Message.Warning("GatWMS023319", e.ToString());
        }

      }
    }

    /// <summary>
    /// Resolves the typed batch and serial number of the receipt line to their records, as the
    /// realisation of function 22024 does, creating them where the item allows it.
    /// </summary>
    void _GenerovaniVyrobnichCisel(int polozka) {
      // Retrieves the line by its record number. Both resolved references are written into the
      // same instance and saved by the single Update at the end.
      WmsPolozkaInst wmsPolozkaInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265);
      wmsPolozkaInst.Retrieve(polozka);
      var zdroj = wmsPolozkaInst.KontextInfo.Zdroj;
      if(wmsPolozkaInst.SledovatSarzi()) {
        string vyrobniSarze = wmsPolozkaInst.Master.GetItemString(0, "vyrobni_sarze", "");
        // The typed batch text, the item's source, the batch folder from WmsConfig, kind S and
        // whether the item may create new batches go in. The returned record number is stored in
        // vyrobni_sarze_rel, and the novaSarze flag is not read.
        int nextVyrobniSarze = Globals.GetSerialNumber(vyrobniSarze, zdroj, WmsConfig.Current.poradac_sarzi, "S", wmsPolozkaInst.ZakladatNoveSarze(), out bool novaSarze);
        wmsPolozkaInst.DataContainer.SetItem(wmsPolozkaInst.Master, 0, "vyrobni_sarze_rel", nextVyrobniSarze);
      }
      // Checked independently of the batch, so a line tracked both ways gets both
      // vyrobni_sarze_rel and vyrobni_cislo_rel.
      if(wmsPolozkaInst.SledovatVyrobniCislo()) {
        string vyrobniCislo = wmsPolozkaInst.Master.GetItemString(0, "vyrobni_cislo", "");
        int nextVyrobniCislo = Globals.GetSerialNumber(vyrobniCislo, zdroj, WmsConfig.Current.poradac_vyrobnich_cisel, "V", wmsPolozkaInst.ZakladatNovaVyrobniCisla(), out bool nove);
        wmsPolozkaInst.DataContainer.SetItem(wmsPolozkaInst.Master, 0, "vyrobni_cislo_rel", nextVyrobniCislo);
      }
      wmsPolozkaInst.Update();
    }

    /// <summary>
    /// Takes the document's lines in poradi_1 order, resolves batch and serial number as
    /// _GenerovaniVyrobnichCisel does, and marks every line R. A fresh instance is used per line,
    /// and each line is saved by its own Update.
    /// </summary>
    void _RealizaceDokladu_22024(WmsDokladInst wmsDokladInst) {
      string sql = String.Format("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad={0} order by poradi_1", Format.ToSql(wmsDokladInst.RecordNumber));
      SqlSelect.GetInt32Array(sql, out Int32Array ia);
      for(int i = 0; i < ia.Length; i++) {
        WmsPolozkaInst wmsPolozkaInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265);
        wmsPolozkaInst.Retrieve(ia[i]);
        var zdroj = wmsPolozkaInst.KontextInfo.Zdroj;

        String vyrobniSarze = null;
        if(wmsPolozkaInst.SledovatSarzi()) {
          vyrobniSarze = wmsPolozkaInst.Master.GetItemString(0, "vyrobni_sarze", "");
          int nextVyrobniSarze = Globals.GetSerialNumber(vyrobniSarze, zdroj, WmsConfig.Current.poradac_sarzi, "S", wmsPolozkaInst.ZakladatNoveSarze(), out bool novaSarze);
          wmsPolozkaInst.DataContainer.SetItem(wmsPolozkaInst.Master, 0, "vyrobni_sarze_rel", nextVyrobniSarze);
        }

        if(wmsPolozkaInst.SledovatVyrobniCislo()) {
          string vyrobniCislo = wmsPolozkaInst.Master.GetItemString(0, "vyrobni_cislo", "");
          int nextVyrobniCislo = Globals.GetSerialNumber(vyrobniCislo, zdroj, WmsConfig.Current.poradac_vyrobnich_cisel, "V", wmsPolozkaInst.ZakladatNovaVyrobniCisla(), out bool nove);
          wmsPolozkaInst.DataContainer.SetItem(wmsPolozkaInst.Master, 0, "vyrobni_cislo_rel", nextVyrobniCislo);
        }

        // Set for every line, including lines that track neither batch nor serial number.
        wmsPolozkaInst.DataContainer.SetItem(wmsPolozkaInst.Master, 0, "stav", "R");
        wmsPolozkaInst.Update();
      }
    }

    /// <summary>
    /// For base function 22108 the document only goes through what RealizaceDokladu does after the
    /// switch: state R, realisation date and save.
    /// </summary>
    void _RealizaceDokladu_MtZaskladneni(WmsDokladInst wmsDokladInst) {
    }

    void _RealizaceDokladu_MtBaleniVydej(WmsDokladInst wmsDokladInst) {

      int wmsDokladCn = wmsDokladInst.RecordNumber;
      int wmsFunkceCN = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
      // The release cowley runs first and is disposed by using, so the checks below read
      // lcs.wms_polozka_22 only after it has finished with this document.
      using(INrsCowley uvolneniCwl = NrsCowley.GetCowley(22264, "UvolneniPlanovanychPolozek", 22163, true)) {
        uvolneniCwl.Initialize(wmsDokladCn, this);
        uvolneniCwl.ParamsOK = true;
        uvolneniCwl.Run();
      }
      // GetInt32 returns the first matching line number or the default 0. Any non-zero result
      // means a non-plan line is not yet realised, and GatWMS022110 is raised in the document's
      // context.
      String sql = "select cislo_nonsubjektu from lcs.wms_polozka_22 where typ <> 'P' and stav <> 'R' and wms_doklad = " + Format.ToSql(wmsDokladCn);
      if(SqlSelect.GetInt32(sql, 0) != 0) {
        Message.ErrorWithContext(RecordNumbersClassNumber, FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022110");
      }
      sql = "select cislo_nonsubjektu from lcs.wms_polozka_22 where typ ='P' and wms_doklad = " + Format.ToSql(wmsDokladCn);
      SqlSelect.GetInt32Array(sql, out Int32Array wmsPlan);
      // One instance is reused across the plan lines, and its folder 22164 matches the context of
      // the error raised for a line.
      WmsPolozkaInst wmsPolozkaInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164);
      for(int i = 0; i < wmsPlan.Length; i++) {
        wmsPolozkaInst.Retrieve(wmsPlan[i]);
        decimal pocetPlan = wmsPolozkaInst.Master.GetItemDecimal(0, "pocet_plan", decimal.Zero);
        decimal pocetReal = wmsPolozkaInst.Master.GetItemDecimal(0, "pocet_real", decimal.Zero);
        decimal pocetNenalezeno = wmsPolozkaInst.Master.GetItemDecimal(0, "pocet_nenalezeno", decimal.Zero);
        // A plan line passes when real and not-found together cover the plan. For plan 10, real 6
        // and not found 4 the line passes; for plan 10, real 7 and not found 2 it fails with
        // GatWMS022111.
        if(pocetPlan > pocetReal + pocetNenalezeno) {
          Message.ErrorWithContext(22265, 22164, wmsPlan[i], "GatWMS022111");
        }
        wmsPolozkaInst.DataContainer.SetItem(wmsPolozkaInst.Master, 0, "stav", "R");
        wmsPolozkaInst.Update();
      }
      // The default is A, so the positions are issued at document level here only when the
      // function explicitly sets polozkova_realizace to N.
      if(WmsFunkceInst.GetParametr(wmsFunkceCN, "polozkova_realizace", "A") == "N") {
        _VydejPozice(wmsDokladInst, false);
      }
    }

    void _RealizaceDokladu_MT_TvorbaPrijemky(WmsDokladInst wmsDokladInst) {
      // nová přijemka
      String sql = "select distinct podklad_polozka from lcs.wms_polozka_22 where wms_doklad=" + Format.ToSql(wmsDokladInst.RecordNumber);
      // Without any source item GatWMS022280 is raised, and ia[0] below needs at least one entry.
      int count = SqlSelect.GetInt32Array(sql, out Int32Array ia);
      if(count == 0)
        Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022280");
      // The folder of the document owning the first source item alone decides the folder the
      // receipt cowley runs in for all items.
      var objednavka = SqlSelect.GetInt32("select s.cislo_poradace from lcs.subjekty s join lcs.sk_polozka sp on sp.cislo_subjektu = s.cislo_subjektu where sp.cislo_objektu = " + Format.ToSql(ia[0]), 0);
      Int32Array newAndUpdPrjCN;
      // Cowley 213 builds the follow-on receipt from the source items with ip_jeden_doklad set to
      // A. Its ResultSet holds the new and updated receipts processed below.
      using(INrsCowley navaznyCwl = NrsCowley.GetCowley(213, "vystav_navaznou_prj", objednavka, true)) {
        navaznyCwl.Initialize(ia, this);
        navaznyCwl.Params.SetItem(0, "ip_jeden_doklad", "A");
        navaznyCwl.ParamsOK = true;
        navaznyCwl.Run();
        newAndUpdPrjCN = navaznyCwl.ResultSet;
      }
      int wmsFunkceCn = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
      string uzivatelskyStav = WmsFunkceInst.GetParametr(wmsFunkceCn, "prijemka_uzivatelsky_stav", "").ToString();
      for(int x = 0; x < newAndUpdPrjCN.Count; x++) {
        using(WhdInst instPrj = (WhdInst)NrsInstance.GetInstance(210)) {
          instPrj.Retrieve(newAndUpdPrjCN[x]);
          for(int i2 = instPrj.Entries.RowCount() - 1; i2 >= 0; i2--) {
            // Here a receipt row is matched to WMS lines through pohyb_polozka, whereas the check
            // routine matches through cislo_objektu.
            int podkladPolozka = instPrj.Entries.GetItemInt32(i2, "pohyb_polozka", 0);
            sql = "select sum(pocet) from lcs.wms_polozka_22 where wms_doklad=" + Format.ToSql(wmsDokladInst.RecordNumber) + " and podklad_polozka=" + Format.ToSql(podkladPolozka);
            // The row gets the summed quantity of all WMS lines of this document pointing at it,
            // with its unit price kept. For example, lines of 4 and 6 give 10; a sum of zero
            // raises GatWMS022341.
            decimal podkladMnozstvi = SqlSelect.GetDecimal(sql, decimal.Zero);
            if(podkladMnozstvi == decimal.Zero)
              Message.Error("GatWMS022341");
            instPrj.ChangeQuantityWithoutChangingUnitPrice(i2, podkladMnozstvi);
            // nastavení skladu
            sql = "select * from lcs.wms_polozka_22 where wms_doklad=" + Format.ToSql(wmsDokladInst.RecordNumber) + " and podklad_polozka=" + Format.ToSql(podkladPolozka) + " order by poradi_1";
            Datastore newPrjPol = SqlSelect.CreateDatastore(sql);
            newPrjPol.Retrieve();
            // The warehouse and position come from the receipt row and are written onto every
            // matching WMS line, which is marked R there. The lines therefore end up with the
            // receipt's placement.
            int sklad = instPrj.Entries.GetItemInt32(i2, "sklad", 0);
            int umisteni = instPrj.Entries.GetItemInt32(i2, "umisteni", 0);
            for(int i = 0; i < newPrjPol.RowCount(); i++)
              _RealizaceWMSPolozek_MT_Prijem(newPrjPol.GetItemInt32(i, "cislo_nonsubjektu"), sklad, umisteni);

            // Lines with equal values in the GroupVisitorString columns form one group, and each
            // group is passed to _PrenosNaPodklad for this receipt row.
            _GroupPolozkaWMS2Podklad(wmsFunkceCn, instPrj, i2, newPrjPol, new DsGroupEventHandler(_PrenosNaPodklad), GroupVisitorString, zasilka: 0, false);
          }
          instPrj.DataContainer.SetItem(instPrj.Master, 0, "uzivatelsky_stav", uzivatelskyStav);
          instPrj.TransformRelationMasterToMaster(wmsDokladInst, new TransformRelationParams(TransformRelationType.OneMasterToOneMaster,
                                                              TransformRelationSide.ChildToParent, true, true));
          // The header is recalculated after all row quantities have changed, so its totals match
          // the rows before Update.
          instPrj.RecalcMasterFromEntries();
          instPrj.Update();
        }
      }
      // Lines never matched by any receipt row stay unrealised. This returns one of them (or 0) so
      // the error GatWMS022282 can point at it.
      sql = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where stav <> 'R' and wms_doklad=" + Format.ToSql(wmsDokladInst.RecordNumber);
      int count_polozky = SqlSelect.GetInt32(sql, 0);
      if(count_polozky != 0)
        Message.ErrorWithContext(22265, 0, count_polozky, "GatWMS022282");    // nebyly zaskladněny všechny položky
      // The relation is only added to the instance here. It is saved by the Update that
      // RealizaceDokladu runs after the switch, and the check routine reads it back as 23008 on
      // the parent side.
      wmsDokladInst.MasterRelations.AddRelations(23008, newAndUpdPrjCN, RelationSide.Parent);
    }

    /// <summary>
    /// Revisits the receipts already linked through relation 23008, so it depends on the receipt
    /// creation having run for this document.
    /// </summary>
    void _RealizaceDokladu_MT_KontrolaPrijemky(WmsDokladInst wmsDokladInst) {
      // kontrola stavu
      wmsDokladInst.MasterRelations.GetRelations(23008, RelationSide.Parent, out Int32Array prijemkyCN);
      string sql = "select count(*) from lcs.wms_polozka_22 where wms_doklad=" + Format.ToSql(wmsDokladInst.RecordNumber);
      // A document without any line raises GatWMS022280 before any receipt is touched.
      if(SqlSelect.GetInt32(sql) == 0)
        Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022280");
      int wmsFunkceCn = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
      string uzivatelskyStav = WmsFunkceInst.GetParametr(wmsFunkceCn, "prijemka_uzivatelsky_stav", "").ToString();

      for(int i = 0; i < prijemkyCN.Count; i++) {
        using(WhdInst instPrj = (WhdInst)NrsInstance.GetInstance(210)) {
          instPrj.Retrieve(prijemkyCN[i]);
          // Rows run from last to first, so DeleteEntry below does not shift rows not yet visited.
          // With rows 0, 1 and 2, deleting row 2 leaves 0 and 1 where they were.
          for(int i2 = instPrj.Entries.RowCount() - 1; i2 >= 0; i2--) {
            // kontrola zda se typ položky nejedná o sériové číslo nebo šarži
            int pohybPolozka = instPrj.Entries.GetItemInt32(i2, "zdroj", 0);
            int classNumberPohybPolozky = SqlSelect.GetClassNumber(pohybPolozka);
            // Only rows whose source is of class 343 are adjusted; any other row is left unchanged
            // and keeps the receipt from being deleted.
            if(classNumberPohybPolozky != 343)
              continue; // cokoliv jiného to nebudeme zde řešit

            string typZdroje = SqlSelect.GetAttributeString(343, pohybPolozka, "typ_kmen_karta", false, "");
            // Rows whose source type is S or U, or whose status_dokladu is not 1, are left as they
            // are. A missing status counts as 1 and the row is processed.
            bool removingNotPosibleTypZdroje = typZdroje == "S" || typZdroje == "U";
            bool removingNotPosibleStav = instPrj.Entries.GetItemString(i2, "status_dokladu", "1") != "1";
            if(removingNotPosibleTypZdroje || removingNotPosibleStav)
              continue;

            // vyhledáme zda existuje WMS-položka s podkladem na přijemce
            int podkladPolozka = instPrj.Entries.GetItemInt32(i2, "cislo_objektu");
            int poradi = instPrj.Entries.GetItemInt32(i2, "cislo_radky");
            decimal podkladMnozstvi = SqlSelect.GetDecimal(
              "SELECT sum(pocet) FROM lcs.wms_polozka_22 WHERE wms_doklad=" + Format.ToSql(wmsDokladInst.RecordNumber) + " and podklad_polozka=" + Format.ToSql(podkladPolozka),
              decimal.Zero);
            // A row no WMS line points to is removed, with info GatWMS022097 naming its
            // cislo_radky.
            if(podkladMnozstvi == decimal.Zero) {
              // v wms pohybech žádný přijem není na tuto položku navázán proto ji můžeme smazat
              Message.InfoWithContext(
                RecordNumbersClassNumber,
                FolderNumber,
                wmsDokladInst.RecordNumber,
                "GatWMS022097",
                poradi.ToString()
                );
              instPrj.DeleteEntry(i2);
              continue;
            }
            instPrj.ChangeQuantityWithoutChangingUnitPrice(i2, podkladMnozstvi);
            // nastavení skladu
            sql = "select * from lcs.wms_polozka_22 where wms_doklad=" + Format.ToSql(wmsDokladInst.RecordNumber) + " and podklad_polozka=" + Format.ToSql(podkladPolozka) + " order by poradi_1";
            Datastore newPrjPol = SqlSelect.CreateDatastore(sql);
            newPrjPol.Retrieve();
            int sklad = instPrj.Entries.GetItemInt32(i2, "sklad", 0);
            int umisteni = instPrj.Entries.GetItemInt32(i2, "umisteni", 0);
            for(int i3 = 0; i3 < newPrjPol.RowCount(); i3++)
              _RealizaceWMSPolozek_MT_Prijem(newPrjPol.GetItemInt32(i3, "cislo_nonsubjektu"), sklad, umisteni);
            // vytvoříme upravenou skupinu položek pro položku WMS
            _GroupPolozkaWMS2Podklad(wmsFunkceCn, instPrj, i2, newPrjPol, new DsGroupEventHandler(_PrenosNaPodklad), GroupVisitorString, zasilka: 0, false);
            continue;
          }
          // A receipt with every row deleted is deleted itself and not saved. The using block
          // still disposes the instance.
          if(instPrj.Entries.RowCount() == 0) {
            NrsInstance.Delete(instPrj.ClassNumber, instPrj.RecordNumber);
            continue;
          }
          instPrj.DataContainer.SetItem(instPrj.Master, 0, "uzivatelsky_stav", uzivatelskyStav);
          instPrj.TransformRelationMasterToMaster(wmsDokladInst, new TransformRelationParams(
                                                              TransformRelationType.OneMasterToOneMaster,
                                                              TransformRelationSide.ChildToParent, true, true));
          instPrj.RecalcMasterFromEntries();
          instPrj.Update();
        }
      }
      sql = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where stav <> 'R' and wms_doklad=" + Format.ToSql(wmsDokladInst.RecordNumber);
      int count_polozky = SqlSelect.GetInt32(sql, 0);
      if(count_polozky != 0)
        Message.ErrorWithContext(22265, 0, count_polozky, "GatWMS022282");
    }



    /// <summary>
    /// Gives one WMS line the receipt row's warehouse and position as relations, marks it R and
    /// saves it at once, apart from the receipt's own Update.
    /// </summary>
    void _RealizaceWMSPolozek_MT_Prijem(int nonsubjekt, int sklad, int misto) {
      WmsPolozkaInst wmsPolozky = (WmsPolozkaInst)NrsInstance.GetInstance(22265);
      wmsPolozky.Retrieve(nonsubjekt);
      wmsPolozky.DataContainer.SetRelation(wmsPolozky.Master, 0, "sklad", sklad);
      wmsPolozky.DataContainer.SetRelation(wmsPolozky.Master, 0, "umisteni_1", misto);
      wmsPolozky.DataContainer.SetItem(wmsPolozky.Master, 0, "stav", "R");
      wmsPolozky.Update();
    }
      public delegate void CheckBeforeRunEventHandler(object sender, CheckBeforeRunEventArgs e);
    public delegate void UpdateBeforeDocumentEventHandler(object sender, UpdateBeforeDocumentEventArgs e);

    /// <summary>The WMS document about to be realised; a function extender may check it first.</summary>
    public class CheckBeforeRunEventArgs : EventArgs {
      public CheckBeforeRunEventArgs(WmsDokladInst wmsDoklad) { WmsDoklad = wmsDoklad; }
      public WmsDokladInst WmsDoklad { get; }
    }

    /// <summary>The realised WMS document before it is saved; a function extender may change it.</summary>
    public class UpdateBeforeDocumentEventArgs : EventArgs {
      public UpdateBeforeDocumentEventArgs(WmsDokladInst wmsDoklad) { WmsDoklad = wmsDoklad; }
      public WmsDokladInst WmsDoklad { get; }
    }

    /// <summary>
    /// Raised for each document not yet realised, before the dispatch; handlers get the retrieved
    /// instance.
    /// </summary>
    public event CheckBeforeRunEventHandler CheckBeforeRunEvent;
    /// <summary>
    /// Raised after state and date are set and before Update, so handler changes are saved with the
    /// document.
    /// </summary>
    public event UpdateBeforeDocumentEventHandler UpdateBeforeDocumentEvent;

    /// <summary>What a source-document item is reversed by: the quantity, or the serial numbers when there are any.</summary>
    public class PolozkaStorno {
      public PolozkaStorno(decimal pocet, System.Collections.Generic.List<int> serialNumbers) { Pocet = pocet; SerialNumbers = serialNumbers; }
      /// <summary>
      /// Pocet is settable and SerialNumbers hands out the list itself, so a handler can change the
      /// quantity and the list contents even though the list property is read-only.
      /// </summary>
      public decimal Pocet { get; set; }
      public System.Collections.Generic.List<int> SerialNumbers { get; }
    }

    public delegate void KorekceStornoPolozekEventHandler(object sender, KorekceStornoPolozekEventArgs e);

    /// <summary>The source-document items (object number) to reverse; a function extender may change or remove them.</summary>
    public class KorekceStornoPolozekEventArgs : EventArgs {
      public KorekceStornoPolozekEventArgs(System.Collections.Generic.Dictionary<int, PolozkaStorno> polozky) { Polozky = polozky; }
      /// <summary>
      /// The dictionary instance is exposed directly, so entries a handler changes or removes are
      /// seen by the code that raised the event.
      /// </summary>
      public System.Collections.Generic.Dictionary<int, PolozkaStorno> Polozky { get; }
    }

    public event KorekceStornoPolozekEventHandler KorekceStornoPolozekEvent;

    /// <summary>
    /// Realises each selected WMS document (class 22264) by the realisation of its base function,
    /// then saves it marked realised (stav R) with the realisation date.
    /// </summary>
    public void RealizaceDokladu() {
      // Each document gets its own instance, disposed per iteration. A document already in state R
      // is skipped without raising any event, so running over the same selection again realises
      // nothing twice.
      foreach(int wmsDoklad in RecordNumbers) {
        using(WmsDokladInst wmsDokladInst = (WmsDokladInst)NrsInstance.GetInstance(22264)) {
          wmsDokladInst.Retrieve(wmsDoklad);
          if(wmsDokladInst.Master.GetItemString(0, "stav", "") == "R")
            continue;
          CheckBeforeRunEvent?.Invoke(this, new CheckBeforeRunEventArgs(wmsDokladInst));

          int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
          // The switch runs on the base function of the document's function. A base function
          // listed in no case runs no routine, yet the document is still marked and saved below.
          WMSFunkce zakladniFunkce = (WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce;
          switch((int)zakladniFunkce) {
            // The realisation of 22001 serves the issue, loan, transfer and demand functions too (its own switch).
            case 22001:
            case 22002:
            case 22020:
            case 22023:
            case 22027: _RealizaceDokladu_22001(wmsDokladInst); break;
            case 22008: _RealizaceDokladu_22008(wmsDokladInst); break;
            case 22009: _RealizaceDokladu_22009(wmsDokladInst, wmsFunkce); break;
            case 22010: _RealizaceDokladu_22010(wmsDokladInst); break;
            case 22011: _RealizaceDokladu_22011(wmsDokladInst); break;
            case 22012: _RealizaceDokladu_22012(wmsDokladInst); break;
            case 22013: _RealizaceDokladu_22013(wmsDokladInst); break;
            case 22017:
            // These two routines also receive the base function, which the Kardex branch compares
            // with InventuraPozice.
            case 22018: _RealizaceDokladu_22017_22018(wmsDokladInst, zakladniFunkce); break;
            case 22024: _RealizaceDokladu_22024(wmsDokladInst); break;
            case 22029: _RealizaceDokladu_22029(wmsDokladInst); break;
            case 22032: _RealizaceDokladu_22032(wmsDokladInst); break;
            case 22035: _RealizaceDokladu_22035(wmsDokladInst); break;
            case 22036: _RealizaceDokladu_22036(wmsDokladInst); break;
            case 22104: _RealizaceDokladu_22104(wmsDokladInst); break;
            case 22106: _RealizaceDokladu_MT_TvorbaPrijemky(wmsDokladInst); break;
            case 22107: _RealizaceDokladu_MT_KontrolaPrijemky(wmsDokladInst); break;
            case 22108: _RealizaceDokladu_MtZaskladneni(wmsDokladInst); break;
            case 22109: _RealizaceDokladu_MtBaleniVydej(wmsDokladInst); break;
            case 22111: _RealizaceDokladu_22111(wmsDokladInst); break;
            case 22113: _RealizaceDokladu_22113(wmsDokladInst); break;
            case 22114: _RealizaceDokladu_22114(wmsDokladInst); break;
            case 22116: _RealizaceDokladu_22116(wmsDokladInst); break;
            case 22117: _RealizaceDokladu_22117(wmsDokladInst); break;
            case 22121: _RealizaceDokladu_22121(wmsDokladInst); break;
            case 22122: _RealizaceDokladu_22122(wmsDokladInst); break;
            case 22125: _RealizaceDokladu_22125(wmsDokladInst); break;
            case 22126: _RealizaceDokladu_22126(wmsDokladInst); break;
            case 22128: _RealizaceDokladu_22128(wmsDokladInst); break;
            case 22129: _RealizaceDokladu_22129(wmsDokladInst); break;
            case 22136: _RealizaceDokladu_22136(wmsDokladInst); break;
          }

          // What the realisation set on the document (its source, relations) is saved with it; a document
          // turned into its transfer (22011) is handed back open for that transfer.
          if(zakladniFunkce != WMSFunkce.VytvoreniPlanu) {
            wmsDokladInst.DataContainer.SetItem(wmsDokladInst.Master, 0, "stav", "R");
            // Fully qualified because the Globals alias in this file names
            // Noris.Cyvelin.Srv.Globals.
            wmsDokladInst.DataContainer.SetItem(wmsDokladInst.Master, 0, "datum_realizace", Noris.LCS.Base.Globals.GetDate());
          }
          UpdateBeforeDocumentEvent?.Invoke(this, new UpdateBeforeDocumentEventArgs(wmsDokladInst));
          wmsDokladInst.Update();
          UpdateAfterDocumentEvent?.Invoke(this, new UpdateAfterDocumentEventArgs(wmsDokladInst));
        }
      }
    }

    /// <summary>
    /// Item-by-item realisation (polozkova_realizace) of a receipt line: the source document row
    /// the line points to (podklad_polozka) gets the quantity of its lines realised so far with
    /// this one and this line's dimensions, the document is saved and the line realised. A line
    /// without a source row waits for the realisation of the whole document.
    /// </summary>
    public static void RealizacePolozky(WmsPolozkaInst polozka, WMSFunkce funkce) {
      // Only PrijemZbozi lines are handled. A line whose source item or whose document's podklad
      // is 0 returns unchanged, without being marked R.
      if(funkce != WMSFunkce.PrijemZbozi) return;
      int podkladPolozka = polozka.Master.GetItemInt32(0, "podklad_polozka", 0);
      int podklad = SqlSelect.GetAttributeInt32(22264, polozka.Master.GetItemInt32(0, "wms_doklad", 0), "podklad", false, 0);
      if(podkladPolozka == 0 || podklad == 0) return;
      WhdInst podkladInst = (WhdInst)NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad), SqlSelect.GetFolderNumber(podklad));
      podkladInst.Retrieve(podklad);
      // Find gives a negative index when the source item is not a row of the source document, and
      // the line then stays unrealised.
      int row = podkladInst.Entries.Find("cislo_objektu=" + podkladPolozka);
      if(row < 0) return;
      // Counts lines already R plus this line, whatever its state. For example, realised lines of
      // 3 and 5 and this line of 2 give 10. The query is not limited to one WMS document, and
      // isnull gives 0 when nothing matches.
      decimal pocet = SqlSelect.GetDecimal("select isnull(sum(pocet),0) from lcs.wms_polozka_22 where podklad_polozka = @podklad_polozka and (stav = 'R' or cislo_nonsubjektu = @polozka)",
        decimal.Zero, new DbParameter("podklad_polozka", podkladPolozka), new DbParameter("polozka", polozka.RecordNumber));
      podkladInst.ChangeQuantityWithoutChangingUnitPrice(row, pocet);
      // Only this line's dimensions are carried onto the row, after the quantity change and before
      // the header is recalculated.
      _PrenosPolozky(podkladInst, row, new Int32Array(new[] { polozka.RecordNumber }), 0, true, false);
      podkladInst.RecalcMasterFromEntries();
      podkladInst.Update();
      polozka.DataContainer.SetItem(polozka.Master, 0, "stav", "R");
      // The state is written both to the instance and directly to the database. The record reads R
      // even if the caller never saves the instance, and a later save of the instance agrees.
      SqlSelect.SetAttribute(polozka.ClassNumber, polozka.RecordNumber, "stav", false, "R");
    }

    /// <summary>
    /// The source document (podklad) of the WMS document, read for change; without one a new
    /// document in the function's default folder for the warehouse (WmsGlobals.GetVychoziPoradac).
    /// </summary>
    private WhdInst _GetPodkladInst(WmsDokladInst wmsDokladInst) {
      // A positive podklad is retrieved in its own class and folder. Otherwise a new document is
      // prepared in the function's default folder for the warehouse, with only sklad set. Neither
      // is saved here, so the caller must call Update.
      int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);
      if(podklad > 0) {
        WhdInst podkladInst = (WhdInst)NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad), SqlSelect.GetFolderNumber(podklad));
        podkladInst.Retrieve(podklad);
        return podkladInst;
      }
      int sklad = wmsDokladInst.Master.GetItemInt32(0, "sklad", 0);
      int poradac = WmsGlobals.GetVychoziPoradac(sklad, wmsDokladInst.Master.GetItemInt32(0, "wms_funkce", 0), out int _, out int _);
      WhdInst novyInst = (WhdInst)NrsInstance.GetInstance(Folders.GetClassNumber(poradac), poradac);
      novyInst.Reset();
      novyInst.DataContainer.SetRelation(novyInst.Master, 0, "sklad", sklad);
      return novyInst;
    }
  }
}
