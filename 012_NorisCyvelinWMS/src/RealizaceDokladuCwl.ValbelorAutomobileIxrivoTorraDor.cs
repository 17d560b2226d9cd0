/*
 * Carries out WMS documents of several types against warehouse records. For picking, it reads the
 * base orders linked to the WMS document and sets pick states on the order and on each base order.
 * It also creates follow-up issues per warehouse through a DsGroupVisitor callback. For physical
 * inventory, it finds or creates one inventory-findings record for the inventory, warehouse and
 * round, then fills it. For stock adjustment, it splits the single-entry base issue over the WMS
 * items and updates label states. For transport, it sets the state on the linked expedition. For
 * the last type, it turns scanned packages into pallet records or, for scrap receipts, into a
 * receipt that is then realized and closes the order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.WMS.Stores;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.Repo;
using Noris.Srv;
using Swift;
using static Noris.Repo.Classes;
using Globals = Noris.Cyvelin.Srv.Globals;

namespace Noris.Cyvelin.WMS {

  /// <summary>
  /// Cowley, které realizuje zadaný WMS doklad. Přesuny všech položek na zvolená místa. Tvorba výskladnek. Tvorba inventurních nálezů a likvidací.
  /// Tato verze je pro databází pro firmu Cyvelin.
  /// </summary>
  public partial class RealizaceDokladuCwl : NrsCowley {

    #region Odstavce odpovídající jednotlivým typům WMS dokladů.
    /// <summary>
    /// Realizace výdejky typu Podle vychystání (22120)
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22125(WmsDokladInst wmsDokladInst) {
      Int32Array dodejky;
      // Collects the base orders linked to this WMS document on the parent side of the relation;
      // the loop below handles each one.
      wmsDokladInst.MasterRelations.GetRelations(RELATION_SERVICEINFO.SI23008_WMS_Podkladova_objednavka, RelationSide.Parent, out dodejky);
      if (dodejky.Count == 0) { /*Při vychystání musí mít WMS doklad existující podkladovou objednávku.*/
        Message.Error("K WMS dokladu se nedohledaly žádné podkladové objednávky.");
      }
      int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
      int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);
      // The base is treated as an allocation order only when it is filled and its record's class
      // is CN111; a zero base skips the class lookup.
      bool zakazkaJeSoupiska = podklad > 0 && SqlSelect.GetClassNumber(podklad) == (int)ClassNumbers.CN111_AllocateCapacity;
      // The function parameter counts as on only when its value is "A", and it defaults to "N".
      bool dovychystani = (WmsFunkceInst.GetParametr(wmsFunkce, "dovychystani", "N") == "A");
      string sql = "";
      // nová sekce kódu pro kontrolu nekompletních objednávek a stavů vychystání
      // všechny objednávky zakázky vyžadují kompletní vybavení
      bool positionComplete = false;
      // počet nesplněných položek podkladových objednávek na dostupných skladech
      int callCountOfWmsPositionsInOrderToComplete = 0;
      if (zakazkaJeSoupiska) {
        // Takes the minimum flag over the header extensions of all linked orders. Because 'A'
        // sorts before 'N', the result is "A" as soon as one order has the flag. For example,
        // flags N, A, N give "A". With no rows, the default "N" applies.
        sql = "select min(kompletni_vybaveni)\r\nfrom lcs.uda_sk_hlavicka uda\r\njoin lcs.vztahysubjektu vs on vs.cislo_vztahu=23008 and vs.cislo_vztaz_subjektu = uda.cislo_subjektu\r\nwhere vs.cislo_subjektu = " + Format.ToSql(wmsDokladInst.RecordNumber);
        positionComplete = (SqlSelect.GetString(sql, "N") == "A");
        string stavVychystaniZakazky = SqlSelect.GetAttributeString((int)ClassNumbers.CN111_AllocateCapacity, podklad, "stav_vychystani", AttributeTypes.List, "");
        // Counts the unfulfilled entries of all linked orders, limited to the warehouses the
        // function returns for the document's operator. Any nonzero count marks the whole
        // allocation order as incomplete.
        sql = "SELECT count(*) \r\nFROM lcs.sk_polozka p \r\njoin lcs.vztahysubjektu vs on vs.cislo_vztahu=23008 and vs.cislo_vztaz_subjektu = p.cislo_subjektu\r\nWHERE vs.cislo_subjektu = " + Format.ToSql(wmsDokladInst.RecordNumber) + " \r\nAND p.splneno = 'N' \r\nAND p.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(" + Format.ToSql(wmsDokladInst.Master.GetItemInt32(0, "operator")) + "))";
        callCountOfWmsPositionsInOrderToComplete = SqlSelect.GetInt32(sql);
        // The allocation order gets one of three outcomes. If open entries remain and the
        // complete-equipment flag is set, it goes to state 500 and no issues follow (see the
        // per-order branch). If open entries remain without the flag, it goes to partial state
        // 400. With no open entries, it moves from 200 to 300; any other state is left unchanged.
        if (callCountOfWmsPositionsInOrderToComplete > 0) { // NEkompletní objednávky
          if (positionComplete) {
            Message.Warning("Některé objednávky vyžadují kompletní vybavení. Žádné výdejky nebyly vystaveny. Zakázka byla přepnuta do režimu dovychystání.");
            SqlSelect.SetAttribute((int)ClassNumbers.CN111_AllocateCapacity, podklad, "stav_vychystani", AttributeTypes.List, "500"); // 500 Dovychystani
          }
          else {
            Message.WarningWithContext((int)ClassNumbers.CN111_AllocateCapacity, 0, podklad, "Zakázka '%0' byla vychystána jen částečně. Byly vystaveny dílčí výdejky. Vychystané zboží je třeba předat na čipování.", SqlSelect.GetReference(podklad));
            SqlSelect.SetAttribute((int)ClassNumbers.CN111_AllocateCapacity, podklad, "stav_vychystani", AttributeTypes.List, "400"); // Částečně vychystáno
          }
        }
        else { // COMPLETNÍ objednávky
          Message.WarningWithContext((int)ClassNumbers.CN111_AllocateCapacity, 0, podklad, "WMSINFO:Zakázka '%0' byla plně vychystána. Byly vystaveny dílčí výdejky. Vychystané zboží je třeba předat na čipování.", SqlSelect.GetReference(podklad));
          if (stavVychystaniZakazky == "200") { // nastaví stav vychystání zakázky v Připraveno na Připraveno k expedici
            SqlSelect.SetAttribute((int)ClassNumbers.CN111_AllocateCapacity, podklad, "stav_vychystani", AttributeTypes.List, "300");
          }
        }
      }
      // konec sekce kódu pro kontrolu nekompletních objednávek a stavů vychystání
      // vygenerování pro každý dodejkus výdejkus

      for (int i = 0; i < dodejky.Count(); i++) {
        int dodejka = dodejky[i];

        // můžeme potřebovat plochu pro dovychystání
        int plochaDovychystani = wmsDokladInst.Master.GetItemInt32(0, "kolo", 0);
        if (plochaDovychystani > 0) {
          // Links the area to the order dynamically, so this runs for every order, including those
          // later skipped for having no reserved rows.
          SqlSelect.AddDynamicRelation(plochaDovychystani, dodejka, (int)ServiceInfoNumbers.SI24572_Plocha_dovychystani, RelationSide.Parent);
        }
        int folderDodejka = SqlSelect.GetFolderNumber(dodejka);
        // Selects the order's entries that still have a reservation on the operator's warehouses
        // and that also have an object relation of kind 24575 to the order. Header columns repeat
        // on every row, so row 0 can supply them.
        sql = "SELECT h.cislo_subjektu, h.reference_subjektu, uda_h.kompletni_vybaveni, uda_h.stav_vychystani, p.cislo_objektu, p.sklad, p.cislo_radky_vychozi, p.cislo_radky\r\nFROM lcs.sk_hlavicka h\r\nJOIN lcs.uda_sk_hlavicka uda_h ON uda_h.cislo_subjektu = h.cislo_subjektu\r\nJOIN lcs.sk_polozka p ON p.cislo_subjektu = h.cislo_subjektu\r\nJOIN lcs.objektsubjekt os ON os.cislo_vztahu = 24575 AND os.cislo_objektu = p.cislo_objektu and os.cislo_dokladu = p.cislo_subjektu\r\n/*JOIN lcs.wms_polozka_22 wp ON wp.cislo_nonsubjektu = os.cislo_subjektu AND wp.wms_doklad = " + Format.ToSql(wmsDokladInst.RecordNumber) + "*/\r\nWHERE h.cislo_subjektu = " + Format.ToSql(dodejka) + "\r\nAND p.pocet_rezervace > 0\r\nAND p.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(" + Format.ToSql(wmsDokladInst.Master.GetItemInt32(0, "operator")) + "))\r\n";
        Datastore dt = SqlSelect.RetrieveDatastore(sql);

        // With nothing reserved, no issue can be made. A warning asks for picking again, except
        // when the run belongs to an allocation order, and the order keeps its state.
        if (dt.RowCount() == 0) {
          if (!zakazkaJeSoupiska) {
            Message.WarningWithContext((int)ClassNumbers.CN214_Batch, folderDodejka, dodejka, "Na objednávku %0 nebyla vychystána žádná položka. Objednávku je třeba vychystat znovu.", SqlSelect.GetName(dodejka));
          }

          continue;
        }

        // dodejka prosla pres WM, tak aktualizuje stav
        string stavVychystani = dt.GetItemString(0, "stav_vychystani", "");

        // Same count as for the allocation order, but for this order alone; it decides between a
        // partial and a full outcome.
        sql = "SELECT count(*) FROM lcs.sk_polozka p WHERE p.cislo_subjektu = " + Format.ToSql(dodejka) + " AND p.splneno = 'N' AND p.sklad in (select cislo_subjektu from lcs.nf_wms_dostupne_sklady_22(" + Format.ToSql(wmsDokladInst.Master.GetItemInt32(0, "operator")) + "))";
        int callCountWms;
        callCountWms = SqlSelect.GetInt32(sql);

        // When the allocation order as a whole must wait for complete equipment, no issues are
        // created. An order with open entries goes to 500. A finished order moves to 300 only from
        // 200 or 500.
        if (callCountOfWmsPositionsInOrderToComplete > 0 & positionComplete) {
          if (callCountWms > 0) // dovychys na value non completed
            SqlSelect.SetAttribute((int)ClassNumbers.CN214_Batch, dodejka, "stav_vychystani", AttributeTypes.List, "500"); // dovychystáni
          else if (stavVychystani == "200" || stavVychystani == "500")
            SqlSelect.SetAttribute((int)ClassNumbers.CN214_Batch, dodejka, "stav_vychystani", AttributeTypes.List, "300");
        }
        else if (callCountWms > 0 && dt.GetItemString(0, "kompletni_vybaveni", "N") == "A") { // dodejka is uncompleted ret flag kompletni_vybaveni
          // A picking area is required unless the function allows follow-up picking in place.
          if (plochaDovychystani == 0 && !dovychystani) Message.Error("Nebyla zadána vychystávací plocha pro nekompletní objednávky.");

          if (!zakazkaJeSoupiska) {
            if (dovychystani) {
              Message.WarningWithContext((int)ClassNumbers.CN214_Batch, folderDodejka, dodejka, "Nekompletní objednávku '%0' je třeba ponechat na vychystávací ploše k dovychystání.", SqlSelect.GetName(dodejka));
            }
            else {
              Message.WarningWithContext((int)ClassNumbers.CN214_Batch, folderDodejka, dodejka, "Nekompletní objednávku '%0' je třeba přesunout na vychystávací plochu '%1' k dovychystání.", SqlSelect.GetName(dodejka), SqlSelect.GetReference(plochaDovychystani));
            }
          }

          SqlSelect.SetAttribute((int)ClassNumbers.CN214_Batch, dodejka, "stav_vychystani", AttributeTypes.List, "500"); // dovychystáni
        }
        else {
          // Passes the function's "realizovat_vydejku" setting to the callback through user data,
          // because the callback receives only its event arguments.
          KeyValueList kvl = new KeyValueList(true);
          kvl.Add("realizovat_vydejku", (WmsFunkceInst.GetParametr(wmsFunkce, "realizovat_vydejku", "N") == "A"));

          // Groups the reserved rows by warehouse, ordered by the source line and then the line
          // number. _GenerovaniVydejky is called once per group, so an order with rows on two
          // warehouses gets two issues.
          DsGroupVisitor visitor = new DsGroupVisitor(dt, _GenerovaniVydejky, "sklad", "cislo_radky_vychozi,cislo_radky", kvl);
          visitor.Grouping();

          // Issues were already created. The remaining open entries only decide whether the order
          // becomes partial 400 or, when it is in 200 or 500, ready for dispatch 300.
          if (callCountWms > 0) {
            if (!zakazkaJeSoupiska) Message.WarningWithContext((int)ClassNumbers.CN214_Batch, folderDodejka, dodejka, "Objednávka '%0' byla vychystána jen částečně. Byly vystaveny dílčí výdejky. Vychystané zboží je třeba předat na čipování.", SqlSelect.GetName(dodejka));
            SqlSelect.SetAttribute((int)ClassNumbers.CN214_Batch, dodejka, "stav_vychystani", AttributeTypes.List, "400"); // 120/400 Částečně vychystáno
          }
          // dodejka je hotova
          else {
            if (!zakazkaJeSoupiska) Message.WarningWithContext((int)ClassNumbers.CN214_Batch, folderDodejka, dodejka, "WMSINFO:Objednávka '%0' byla plně vychystána. Byly vystaveny dílčí výdejky. Vychystané zboží je třeba předat na čipování.", SqlSelect.GetName(dodejka));
            if (stavVychystani == "200" || stavVychystani == "500") { // nastaví stav vychystání dodejky v Připraveno na Připraveno k expedici pokud: Uvolneno k vychystani, Pripraveno na vychystani
              SqlSelect.SetAttribute((int)ClassNumbers.CN214_Batch, dodejka, "stav_vychystani", AttributeTypes.List, "300"); // 300 Připraveno k expedici
            }
          }
        }
      }
    }

    /// <summary>
    /// Realizace WMS dokladu typu Fyzická inventura (22124)
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22126(WmsDokladInst wmsDokladInst) {
      // hodnoty z WMS dokladu
      int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
      int wmsDoklad = wmsDokladInst.RecordNumber;
      int dokladOperator = wmsDokladInst.Master.GetItemInt32(0, "operator", 0);
      // The round defaults to 1 when the header has no value, so the search and a new record both
      // use round 1.
      int kolo = wmsDokladInst.Master.GetItemInt32(0, "kolo", 1);
      int sklad = wmsDokladInst.Master.GetItemInt32(0, "sklad");
      int inventura = wmsDokladInst.Master.GetItemInt32(0, "podklad");
      int cnIN = 1351;
      using (INrsInstance inalezy = NrsInstance.GetInstance(cnIN, GetClassFirstFolder(cnIN))) {
        string inalezyRozdelit = WmsFunkceInst.GetParametr(wmsFunkce, "rozdelovat_inventurni_nalezy", "N");
        // Finds the distinct findings headers for the inventory, warehouse and round. The left
        // joins to the WMS document only matter when one of the filters below uses the WMS
        // columns.
        string sql = $"select distinct inh.cislo_subjektu from lcs.inventurni_nalezy_hlavicka inh left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23616 and vs.cislo_vztaz_subjektu = inh.cislo_subjektu left outer join lcs.wms_doklad_22 wms on wms.cislo_nonsubjektu = vs.cislo_subjektu where inh.inventura = {Format.ToSql(inventura)} and inh.sklad = {Format.ToSql(sklad)} and inh.kolo_inventury = {Format.ToSql(kolo)}";

        // With "U", findings are shared among WMS documents of the same operator. With "W", they
        // belong to this WMS document only. Any other value ignores the WMS link.
        if (inalezyRozdelit == "U") {
          sql += $" and wms.operator = {Format.ToSql(dokladOperator)}";
        }
        else if (inalezyRozdelit == "W") {
          sql += $" and wms.cislo_nonsubjektu = {Format.ToSql(wmsDoklad)}";
        }

        Int32Array inalezyInvenatury;
        int records = SqlSelect.GetInt32Array(sql, out inalezyInvenatury);

        // Exactly one match is reused. More than one is reported with the count. None leads to a
        // fresh record keyed by inventory, round and warehouse, so repeated runs keep adding to
        // one record.
        if (records == 1) {
          inalezy.Retrieve(inalezyInvenatury[0]);
        }
        else if (records > 1) {
          Message.Error("GatWMS022095", records);
        }
        // default hodnoty
        else if (records < 1) {
          inalezy.Reset();
          inalezy.Master.SetItem<int>(0, "inventura", inventura);
          inalezy.Master.SetItem<int>(0, "kolo_inventury", kolo);
          inalezy.Master.SetItem<int>(0, "sklad", sklad);
        }
        // Filled before the relation and the save, so one Update stores both the generated content
        // and the link to the WMS document.
        this._GenerujInventurniNalezy(wmsFunkce, inalezy, wmsDoklad);
        inalezy.MasterRelations.AddRelation(RELATION_SERVICEINFO.SI23616_WMS_Inventurni_nalezy, wmsDoklad, RelationSide.Child);
        inalezy.Update();
      }
    }

    /// <summary>
    /// Realizace WMS dokladu typu Skladová úprava (22125)
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22128(WmsDokladInst wmsDokladInst) {
      // hodnoty z WMS dokladu
      int wmsDoklad = wmsDokladInst.RecordNumber;
      int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad"); // výdejka
      string sql;

      // seznam položek dokladu
      sql = $"select cislo_nonsubjektu, vyrobni_sarze_rel, uz_id1, pocet from lcs.wms_polozka_22 where wms_doklad = {Format.ToSql(wmsDoklad)} order by poradi_1";
      // Items come in "poradi_1" order, so the first item maps onto the existing issue entry and
      // the rest onto copies of it.
      Datastore dataStore = SqlSelect.RetrieveDatastore(sql);
      if (dataStore.RowCount() == 0)
        Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "K WMS dokladu nebyly načteny žádné položky.");

      // úprava podkladové výdejky
      using (WhdInst wrh = (WhdInst)NrsInstance.GetInstance((int)ClassNumbers.CN211_ReceiptAndIssue)) {
        // The base issue must have exactly one entry, because every WMS item is mapped onto that
        // single entry or onto a duplicate of it.
        wrh.Retrieve(podklad);
        if (wrh.Entries.RowCount() != 1)
          Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Podkladová výdejka nemá právě jednu (ale %0) položek.", wrh.Entries.RowCount());

        // The original quantity is kept so that it can be compared with the sum of the WMS items
        // after the split.
        decimal puvodniMnozstvi = wrh.Entries.GetItemDecimal(0, "pocet", 0M);
        decimal novaCelkoveMnozstvi = 0M;
        decimal mnozstvi;
        // Starts at item 1 and duplicates entry 0 before entry 0 itself is changed, so each copy
        // still carries the original attributes. For example, an entry of 10 with items of 4 and 6
        // gets one copy set to 6.
        for (int i = 1; i < dataStore.RowCount(); i++) {
          int novyRadek = Globals.DuplicateEntry(wrh, 0);
          mnozstvi = dataStore.GetItemDecimal(i, "pocet", 0M);
          novaCelkoveMnozstvi += mnozstvi;
          wrh.ChangeQuantityWithoutChangingUnitPrice(novyRadek, mnozstvi);
          wrh.DataContainer.SetRelation(wrh.Entries, novyRadek, "vyrobni_cislo", dataStore.GetItem<int?>(i, "vyrobni_sarze_rel"));
          wrh.DataContainer.SetRelation(wrh.Entries, novyRadek, "uz_id1", dataStore.GetItem<int?>(i, "uz_id1"));
        }
        // Entry 0 takes the first item's quantity, batch and pallet unit last. In the example of
        // 10 split into 4 and 6, it becomes 4 and the running total reaches 10.
        mnozstvi = dataStore.GetItemDecimal(0, "pocet", 0M);
        novaCelkoveMnozstvi += mnozstvi;
        wrh.ChangeQuantityWithoutChangingUnitPrice(0, mnozstvi);
        wrh.DataContainer.SetRelation(wrh.Entries, 0, "vyrobni_cislo", dataStore.GetItem<int?>(0, "vyrobni_sarze_rel"));
        wrh.DataContainer.SetRelation(wrh.Entries, 0, "uz_id1", dataStore.GetItem<int?>(0, "uz_id1"));

        // The split must keep the total. A WMS item sum that differs from the original entry
        // quantity, for example 9 against 10, is reported.
        if (novaCelkoveMnozstvi != puvodniMnozstvi)
          Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Množství na výdejce (%0) se liší od množství načteného na WMS položkách (%1).", puvodniMnozstvi.ToString("#.######"), novaCelkoveMnozstvi.ToString("#.######"));
        wrh.RecalcMasterFromEntries();
        wrh.DataContainer.SetItem(wrh.Master, 0, "uzivatelsky_stav", "30"); // vystaveno → 122, Provedeno → 30
        wrh.Update();
      }

      // úprava stavu etiket
      sql = $"update lcs.edi_etiketa_22 set status_etikety = 'P'\r\nfrom lcs.edi_etiketa_22 e \r\njoin lcs.wms_polozka_22 p on p.uz_id1 = e.interni_paletova_jednotka\r\nwhere p.wms_doklad = {Format.ToSql(wmsDoklad)}"; // primární obal
      SqlSelect.ExecuteNonQuery(sql);
      // Sets the same status on labels joined through relation 24970 to those pallet units, so
      // both the unit label and the labels tied to it change.
      sql = $"update lcs.edi_etiketa_22 set status_etikety = 'P'\r\nfrom lcs.edi_etiketa_22 e \r\njoin lcs.vztahysubjektu vs on vs.cislo_vztahu = 24970 and vs.cislo_subjektu = e.cislo_subjektu\r\njoin lcs.wms_polozka_22 p on p.uz_id1 = vs.cislo_vztaz_subjektu\r\nwhere p.wms_doklad = {Format.ToSql(wmsDoklad)}"; // položky
      SqlSelect.ExecuteNonQuery(sql);
    }

    /// <summary>
    /// Realizace WMS dokladu typu Převoz (22129)
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22129(WmsDokladInst wmsDokladInst) {
      // hodnoty z WMS dokladu
      Int32Array vychozi;
      // At least one relation of kind 23122 on the parent side must exist; its content is not used
      // further.
      if (wmsDokladInst.MasterRelations.GetRelations(23122, RelationSide.Parent, out vychozi) == 0)
        Message.Error("GatWMS022334");
      Int32Array expedice;

      // Exactly one expedition is required; none, or more than one, is reported.
      if (wmsDokladInst.MasterRelations.GetRelations(RELATION_SERVICEINFO.SI23585_WMS_expedice, RelationSide.Parent, out expedice) != 1)
        Message.Error("Na WMS dokladu není zadána expedice.");

      // The first linked record number is used as the record to retrieve in the booking class
      // below.
      int folderExpedice = expedice[0];

      using (INrsInstance dem = NrsInstance.GetInstance((int)ClassNumbers.CN22526_DemandReviewForBooking)) {
        dem.Retrieve(folderExpedice);
        // Only the state field is changed on the retrieved record, and it is saved at once.
        dem.DataContainer.SetItem(dem.Master, 0, "stav", "16");
        dem.Update();
      }
    }

    /// <summary>
    /// Realizace WMS dokladu typu Borový seznam (22153)
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22136(WmsDokladInst wmsDokladInst) {
      int sklad = wmsDokladInst.Master.GetItemInt32(0, "sklad");
      int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");

      // Each of the three function parameters is on only when its value is "A"; each defaults to
      // "N".
      bool prirazenoObalu = ("A" == WmsFunkceInst.GetParametr(wmsFunkce, "prirazeni_obalu", "N"));
      bool prijemScrapu = ("A" == WmsFunkceInst.GetParametr(wmsFunkce, "prijem_scrapu", "N"));
      bool prijemBezObjednavky = ("A" == WmsFunkceInst.GetParametr(wmsFunkce, "bez_objednavky", "N"));

      int organizace = 0;
      int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);
      // A missing order is allowed only when the function permits receipt without an order;
      // otherwise it is reported in the context of the WMS document.
      if (podklad == 0 && !prijemBezObjednavky) { // Když je příjem: Přiřazení obalů; Bez dodavatelské objednávky; Bez obalu => nemusí být podklad vyplňen
        Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Dodavatelská objednávka musí být zadána.");
        organizace = SqlSelect.GetAttributeInt32((int)ClassNumbers.CN213_PurchaseOrder, podklad, "organizace", AttributeTypes.Relation);
        if (organizace == 0)
          Message.ErrorWithContext((int)ClassNumbers.CN213_PurchaseOrder, 0, podklad, "Na objednávce není vyplněn dodavatel.");
      }

      // Only WMS items in state 'Z' are taken as packages; the same list serves both the pallet
      // branch and the scrap branch.
      string sql = $"select cislo_nonsubjektu from lcs.wms_polozka_22 where stav ='Z' and wms_doklad = {Format.ToSql(wmsDokladInst.RecordNumber)}";
      Int32Array packages;
      SqlSelect.GetInt32Array(sql, out packages);

      // Without scrap receipt, each package gets a new record in folder CN22300. That record
      // carries the supplier, the primary packaging from "integer_2", a dynamic link to the order
      // and the package's "string_1" as reference.
      if (!prijemScrapu) {
        using (INrsInstance wap = NrsInstance.GetInstance((int)ClassNumbers.CN22265_WmsCowleyPackage, 22164)) {
          for (int i = 0; i < packages.Length; i++) {
            wap.Retrieve(packages[i]);
            // A new instance is opened for every package, so each Update creates a separate
            // record.
            using (INrsInstance npa = NrsInstance.GetInstance((int)ClassNumbers.CN22351, (int)ClassNumbers.CN22300)) {
              npa.Reset();
              npa.DataContainer.SetRelation(npa.Master, 0, "dodavatel", organizace);
              npa.DataContainer.SetRelation(npa.Master, 0, "primarni_obal", wap.Master.GetItemInt32(0, "integer_2", 0));
              npa.DataContainer.AddDynamicRelation((int)ServiceInfoNumbers.SI24878_primarni_obaly_objednavka, podklad, RelationSide.Child);
              npa.Reference = wap.Master.GetItemString(0, "string_1");
              npa.Update();
              // The new record's number is written back to the package's "uz_id1" before the
              // package is marked realized and saved.
              wap.DataContainer.SetRelation(wap.Master, 0, "uz_id1", npa.RecordNumber);
            }
            wap.DataContainer.SetItem(wap.Master, 0, "stav", "R"); // 	Realizovaný
            wap.Update();
          }
        }
      }
      else if (!prirazenoObalu) {
        // Reached only for scrap receipts without packaging assignment. An error is reported when
        // the count returned for this WMS document is above zero.
        if (F22136.PocetZbyva(wmsDokladInst.RecordNumber) > 0) {
          Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Nebyly načteny všechny všechny klece přiřazené k objednávce.");
        }
      }

      // Scrap receipt builds one receipt from the packages, assigns batches and pallets, realizes
      // it, and then marks the base order fulfilled.
      if (prijemScrapu) {
        int doklad = 0;

        using (WhdInst warehouse = (WhdInst)NrsInstance.GetInstance((int)ClassNumbers.CN210_PrimaryVatDocument)) {
          // With an order, the receipt comes from the order's follow-up action over all its
          // entries, which is asked for one document. Without one, an empty receipt is started in
          // the warehouse's default receipt folder.
          if (podklad > 0) {
            // vyřízení objednávky
            Int32Array entries;
            SqlSelect.GetInt32Array($"select cislo_objektu from lcs.sk_polozka where cislo_subjektu = {Format.ToSql(podklad)}", out entries);
            int skFolder = SqlSelect.GetFolderNumber(podklad);
            using (INrsCowley prj = NrsCowley.GetCowley((int)ClassNumbers.CN213_PurchaseOrder, "vystav_navaznou_prj", skFolder, true)) {
              prj.Initialize(entries, this);
              prj.Params.SetItem(0, "ip_jeden_doklad", "A");
              prj.ParamsOK = true;
              prj.Run();
              // The action must produce exactly one follow-up document; that result becomes the
              // receipt that is retrieved.
              if (prj.ResultSet.Count != 1)
                Message.ErrorWithContext((int)ClassNumbers.CN213_PurchaseOrder, 0, podklad, "Z podkladové objednávky se nepodařilo vystavit právě 1 (ale %0) návazný doklad.", prj.ResultSet.Count);
              doklad = prj.ResultSet[0];
            }
            // Přidání návaznosti na objednávku
            wmsDokladInst.MasterRelations.AddRelation(RELATION_SERVICEINFO.SI23008_WMS_Podkladova_objednavka, podklad, RelationSide.Parent);
            warehouse.Retrieve(doklad);
          }
          else {
            // A warehouse without a default receipt folder is reported, because the new receipt
            // has no folder to go into.
            int por_prj = SqlSelect.GetAttributeInt32((int)ClassNumbers.CN151_Warehouse, sklad, "por_prj", AttributeTypes.Relation, 0);
            if (por_prj == 0)
              Message.ErrorWithContext((int)ClassNumbers.CN151_Warehouse, 0, sklad, "Sklad '%0' nemá definován výchozí pořadač příjemek.", SqlSelect.GetReference(sklad));
            warehouse.SetFolder(por_prj);

            // Reset runs after the folder is set, so the blank header is created in that folder;
            // the date and warehouse are filled next.
            warehouse.Reset();
            warehouse.DataContainer.SetItem(warehouse.Master, 0, "datum", Noris.LCS.Base.Globals.GetDate());
            warehouse.DataContainer.SetRelation(warehouse.Master, 0, "sklad", sklad);
          }

          // The old header-update setting is saved and put back after the entries are rebuilt, so
          // the temporary "B" value does not outlive this edit.
          string hlavickaConfigStara = warehouse.Configuration.GetItem("aktualizovat_hlavicku", "A");
          warehouse.Configuration.SetItem("aktualizovat_hlavicku", "B"); // Pro pohodlnější přepisování atd.
          // Quantities from the order are zeroed, so only the packages set what is received; rows
          // left at zero are removed later.
          for (int i = 0; i < warehouse.Entries.RowCount(); i++)
            warehouse.Entries.SetItem(i, "pocet", 0);

          // Caches one batch number per item card, so every package of the same item in this run
          // shares one batch. For example, three packages of one item lead to a single
          // GetSerialNumber call.
          Dictionary<int, int> sarze = new Dictionary<int, int>();
          int cisloSeriove = Noris.Cyvelin.WMS.Stores.WmsConfig.Current.poradac_sarzi;
          KeyValueList continuationData = new KeyValueList(true);
          continuationData.Add("organizace", warehouse.Master.GetItem<int?>(0, "organizace"));
          using (INrsInstance pak = NrsInstance.GetInstance((int)ClassNumbers.CN22265_WmsCowleyPackage, 22164)) {
            for (int i = 0; i < packages.Length; i++) {
              pak.Retrieve(packages[i]);
              int predPaletou = pak.Master.GetItemInt32(0, "uz_id1", 0);
              int obal = pak.Master.GetItemInt32(0, "integer_2", 0);
              int zdroj = pak.Master.GetItemInt32(0, "zdroj", 0);
              decimal pocet = pak.Master.GetItemDecimal(0, "pocet", 0M);
              int serie = 0;
              // Returns "A" when the item tracks batches; the value from the warehouse state row
              // wins, and the stock card is used when that value is null.
              sql = $"select isnull(ss.sledovat_sarze, kks.sledovat_sarze)\r\nfrom lcs.kmenova_karta_skladu kks\r\nleft outer join lcs.stav_sk ss on kks.cislo_subjektu = ss.zdroj and ss.sklad = {Format.ToSql(sklad)}\r\nwhere ss.zdroj = {Format.ToSql(zdroj)}\r\n";
              if ("A" == SqlSelect.GetString(sql)) {
                if (sarze.ContainsKey(zdroj))
                  serie = sarze[zdroj];
                else {
                  bool novaSerie;
                  // A batch is fetched or created in the folder from the WMS configuration, with
                  // the receipt's organization passed as extra data.
                  serie = Globals.GetSerialNumber("", zdroj, cisloSeriove, "S", true, out novaSerie, continuationData);
                  sarze.Add(zdroj, serie);
                }
              }
              using (INrsInstance pap = NrsInstance.GetInstance((int)ClassNumbers.CN22351)) {
                // The pallet record numbered by the package's "uz_id1" gets the packaging, the
                // batch (0 when untracked) and shipment state 20.
                pap.Retrieve(predPaletou);
                pap.DataContainer.SetRelation(pap.Master, 0, "primarni_obal", obal);
                pap.DataContainer.SetRelation(pap.Master, 0, "sarze", serie);

                pap.DataContainer.SetItem(pap.Master, 0, "stav_zasilky", 20); // uskladneno
                pap.Update();
              }
              pak.DataContainer.SetItem(pak.Master, 0, "stav", "R"); // 	Realizovaný
              pak.Update();

              // Reuses the first entry for the same item when it has no pallet yet. If that entry
              // already has a pallet, it is duplicated; if the item has no entry, a new one is
              // added. For example, two packages of one item fill the existing entry and then one
              // copy.
              int radek = warehouse.Entries.Find($"zdroj={Format.ToDataExpression(zdroj)}");
              if (radek >= 0) {
                if (warehouse.Entries.GetItemInt32(radek, "uz_id1", 0) > 0)
                  radek = Globals.DuplicateEntry(warehouse, radek);
              }
              else {
                radek = warehouse.NewEntry();
                warehouse.DataContainer.SetRelation(warehouse.Entries, radek, "zdroj", zdroj);
              }
              warehouse.DataContainer.SetItem(warehouse.Entries, radek, "pocet", pocet);
              warehouse.DataContainer.SetRelation(warehouse.Entries, radek, "vyrobni_cislo", serie);
              warehouse.DataContainer.SetRelation(warehouse.Entries, radek, "uz_id1", predPaletou);
            }
          }
          // Runs backwards so that deleting a row does not shift the rows still to be checked;
          // every entry left at zero quantity is removed.
          for (int i = warehouse.Entries.RowCount() - 1; i >= 0; i--)
            if (warehouse.Entries.GetItemDecimal(i, "pocet", 0M) == 0)
              warehouse.DeleteEntry(i);

          warehouse.Configuration.SetItem("aktualizovat_hlavicku", hlavickaConfigStara);

          warehouse.RecalcMasterFromEntries();
          warehouse.Update();

          // The saved receipt number is read after Update, so both branches yield the document
          // that is stored and realized below.
          doklad = warehouse.RecordNumber;
        }
        // The receipt replaces the order as the WMS document's base before it is realized.
        wmsDokladInst.Master.SetItem<int>(0, "podklad", doklad);
        _RealizujPodklad(doklad);
        // Only an order-based receipt closes the order, by running the mark-as-fulfilled action
        // over all the order's entries.
        if (podklad > 0) {
          // označí objednávku jako splněnou
          int skFolder = SqlSelect.GetFolderNumber(podklad);
          Int32Array entries;
          SqlSelect.GetInt32Array($"select cislo_objektu from lcs.sk_polozka where cislo_subjektu = {Format.ToSql(podklad)}", out entries);
          using (INrsCowley cwl = NrsCowley.GetCowley((int)ClassNumbers.CN213_PurchaseOrder, "oznac_jako_splneny", skFolder, true)) {
            cwl.Initialize(entries, this);
            cwl.ParamsOK = true;
            cwl.Run();
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Generování výdejek pro jednotlivé sklady
    /// </summary>
    /// <param name="arg"></param>
    protected void _GenerovaniVydejky(DsGroupVisitor.DsGroupEventArgs arg) {
      // The order and warehouse are the same on every row of a group, so the group's first row
      // supplies them.
      int dodejka = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "cislo_subjektu", 0);
      int sklad = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "sklad", 0);
      bool realizovatVydejku = arg.UserData.GetBoolean("realizovat_vydejku", false);

      // Each object number is collected once, even when several reserved rows refer to the same
      // entry.
      Int32Array pozice = new Int32Array();
      for (int i = arg.StartGroup; i <= arg.EndGroup; i++)
        pozice.AddWhenNotExists(Datastore.GetItemInt32(arg.View[i].Row, "cislo_objektu", 0));

      // Runs the follow-up issue action of the order's class in the order's folder over the
      // collected entries of this warehouse group.
      using (INrsCowley cwl = NrsCowley.GetCowley((int)ClassNumbers.CN214_Batch, "vystav_navaznou_vyd", SqlSelect.GetFolderNumber(dodejka), false)) {
        cwl.Initialize(pozice, this);
        cwl.ParamsOK = true;
        cwl.Run();
        // Issues are passed on for realization only when the function asks for it and the action
        // actually produced documents.
        if (realizovatVydejku && cwl.ResultSet.Count > 0)
          _RealizujPodklady(cwl.ResultSet);
      }
    }

    /// <summary>
    /// Zjistí, zda je podkladem soupiska.
    /// </summary>
    /// <param name="podklad"></param>
    /// <returns></returns>
    private static bool _JeSoupiska(int podklad) {
      // A zero base returns false without a database lookup.
      if (podklad == 0)
        return false;
      // Compares the record's class number with the literal 479.
      return SqlSelect.GetClassNumber(podklad) == 479;
    }
  }
}
