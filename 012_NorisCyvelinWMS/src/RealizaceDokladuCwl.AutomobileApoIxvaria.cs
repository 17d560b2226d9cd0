/*
 * Realizes WMS documents of several kinds, with one private method per kind and a shared public
 * helper that creates the PvND order through the ImportVydejWmsAcb cowley of class 20365. Each
 * method reads the WMS document header and its lcs.wms_polozka_22 items. It then builds or updates
 * the target records (an order, an inventory-findings record, a transfer, an output receipt) or
 * only checks item states. In most branches the items end with stav 'R'. Function parameters read
 * through WmsFunkceInst.GetParametr choose between the variants, and missing parameters fall back
 * to the given defaults.
 */
using System;
using Noris.LCS.Warehouse;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
  public partial class RealizaceDokladuCwl : NrsCowley
  {

    private void _RealizaceDokladu_22113(WmsDokladInst wmsDokladInst)
    {
      string sql;

      int wmsDoklad = wmsDokladInst.RecordNumber;
      // A missing podklad reads as 0, while wms_funkce has no default.
      int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);
      int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
      // The function's "podklad" parameter chooses the model: 211 runs the first branch, any other
      // positive value requires a podklad, and 0 requires the order data from the query below.
      int vyuzitiPodkladu = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "0"));

      // The column aliases are the header columns that are filled in or checked below and passed
      // to GenerujPvNDZakazku. realizovat, fakturovat and rada_zakazek start as 'N', 'N' and null
      // so they can be overwritten from parameters.
      sql =
        "select d.obchodni_pripad zakazka, d.operator uzivatel, vs.cislo_vztaz_subjektu osoba_prijemce, 'N' realizovat, integer_1 poradac_pvnd, d.organizace organizace, 'N' fakturovat, cast(null as int) rada_zakazek\r\n" +
        "from lcs.wms_doklad_22 d \r\n" +
        "left outer join lcs.vztahysubjektu vs  on vs.cislo_vztahu = 22801 and vs.cislo_subjektu = d.cislo_nonsubjektu\r\n" +
        "left outer join lcs.subjekty s on s.cislo_subjektu = d.podklad\r\n" +
        "where d.cislo_nonsubjektu = " + Format.ToSql(wmsDoklad);
      Datastore ds = SqlSelect.RetrieveDatastore(sql);
      // Reports an error unless exactly one header row exists, because every later read uses row
      // 0.
      if (ds.RowCount() != 1)
        Message.Error("GatWMS022959", ds.RowCount());

      // A positive value is written into rada_zakazek, while 0 leaves the column null.
      int radaZakazek = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "rada_pvnd_zakazek", "0"));

      if (vyuzitiPodkladu == 211)
      {
        // Runs the class-22001 realization on this document before the PvND order is created.
        _RealizaceDokladu_22001(wmsDokladInst);

        if (radaZakazek > 0)
          ds.SetItem(0, "rada_zakazek", radaZakazek);

        // Musíme se přesvědčit, že přebíraný doklad má navázanou dobrou zakázku
        if (ds.GetItemInt32(0, "poradac_pvnd", 0) == 0)
          Message.Error("GatWMS022962");

        // Založíme PvND zakázku
        sql = "select p.zdroj zbozi, p.sklad, p.pocet from lcs.wms_polozka_22 p where 1 = 0";
        // The "1 = 0" condition returns no rows but keeps the column shape, so the order is
        // created with an empty item set.
        Datastore polozky = SqlSelect.RetrieveDatastore(sql);
        // Passing 0 as podklad makes the helper report an error if the cowley returns no order.
        int pvndZakazka = GenerujPvNDZakazku(ds, polozky, 0, this);

        // Do podkladu založíme odkaz na vydávku, na kterém máme mít realizované naše komponenty (ty co chceme rovnou fakturovat)
        using (WhdInst lbtVydej = (WhdInst)NrsInstance.GetInstance(211))
        {
          lbtVydej.Retrieve(podklad);
          // The new order is written into the header and every entry of the podklad record and
          // saved before the realization below runs on that same record.
          lbtVydej.Master.SetItem(0, "obchodni_pripad", pvndZakazka);

          for (int i = 0; i < lbtVydej.Entries.RowCount(); i++)
          {
            lbtVydej.Entries.SetItem(i, "obchodni_pripad", pvndZakazka);
          }

          lbtVydej.Update();
        }

        // PvND zrealizujeme
        using (INrsCowley cwlRealizuj = GetCowley(211, "realizuj", 0, true))
        {
          // The "WMS" flag in UserData is set before Initialize, so the realizing cowley receives
          // it together with its parameters.
          cwlRealizuj.UserData.Add("WMS", true);
          cwlRealizuj.Initialize(podklad, this);
          cwlRealizuj.ParamsOK = true;
          cwlRealizuj.Run();
        }

        // Načteeme a zrealizujeme servisní výdejku
        using (INrsCowley cwl = GetCowley(20365, "ino_nacteni_aktualizace_vydeju", 0, true))
        {
          cwl.Initialize(pvndZakazka, this);
          cwl.ParamsOK = true;
          cwl.Run();
        }

        // Propojíme výslednou PvND s PřV
        using (INrsCowley cwl = GetCowley(20365, "ino_faktura_nebo_vydejka2", 0, true))
        {
          cwl.Initialize(pvndZakazka, this);
          cwl.ParamsOK = true;
          cwl.Run();
        }

        // The service order is read from the WMS document itself, not from ds. It must be nonzero
        // and belong to class 20365, or a contextual error is raised.
        int zakazkaSrv = wmsDokladInst.Master.GetItemInt32(0, "obchodni_pripad", 0);
        if (zakazkaSrv == 0)
          Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "WMS doklad nemá navázán zakázku.");

        if (SqlSelect.GetClassNumber(zakazkaSrv) != 20365)
          Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Navázaná zakázka není ze třídy 20365 - Servisní zakázka.");

        // Collects the distinct purchase orders behind the reservations of the service order. Only
        // those present in ino_srvszak_hlavicka are kept.
        sql = "select distinct r.cs_nakup\r\n"
            + "from lcs.nf_ino_get_sez_rezervace(" + Format.ToSql(zakazkaSrv) + ") r\r\n"
            + "join lcs.ino_srvszak_hlavicka nak on nak.cislo_subjektu = r.cs_nakup";

        SqlSelect.GetInt32Array(sql, out Int32Array zakazkyNaVydanem);
        // The PvND order was already reloaded above, so it is removed. For example, [500, 731]
        // with pvndZakazka 500 leaves [731], which is reloaded in one call below.
        if (zakazkyNaVydanem.Contains(pvndZakazka))
          zakazkyNaVydanem.Remove(pvndZakazka);

        if (zakazkyNaVydanem.Count > 0)
        {
          using (INrsCowley cwl = GetCowley(20365, "ino_nacteni_aktualizace_vydeju", 0, true))
          {
            cwl.Initialize(zakazkyNaVydanem, this);
            cwl.ParamsOK = true;
            cwl.Run();
          }
        }
      }
      else  // REGULÉRNÍ MODEL
      {
        // With a required podklad (vyuzitiPodkladu > 0) a document without one is rejected before
        // any record is created.
        if (vyuzitiPodkladu > 0 && podklad == 0)
          Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022960");

        // The query names the document's integer_1 poradac_pvnd, as the 211 model above reads it.
        int idObchod = ds.GetItemInt32(0, "poradac_pvnd", 0);

        // Only when the document has no podklad must the header carry an order or organization and
        // a poradac_pvnd, and only then are the realize and invoice flags copied from the
        // parameters (default "N").
        if (vyuzitiPodkladu == 0)
        {
          // Ostatní parametry jsou povinné jen pokud WMS doklad nemá podklad
          int zakazka = ds.GetItemInt32(0, "zakazka", 0);
          int organizace = ds.GetItemInt32(0, "organizace", 0);
          if (zakazka == 0 && organizace == 0)
            Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022961");
          if (idObchod == 0)
            Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022962");

          ds.SetItem(0, "realizovat", WmsFunkceInst.GetParametr(wmsFunkce, "realizovat_vydejku", "N"));
          ds.SetItem(0, "fakturovat", WmsFunkceInst.GetParametr(wmsFunkce, "fakturovat_pvnd", "N"));
          if (radaZakazek > 0)
            ds.SetItem(0, "rada_zakazek", radaZakazek);
        }

        // The storage place of each item comes from its umisteni_1 location, and poradi_1 keeps
        // the item order. An empty result is reported, since an order needs at least one item.
        sql = "select p.zdroj zbozi, m.sklad, p.pocet \r\n"
            + "from lcs.wms_polozka_22 p\r\n"
            + "join lcs.misto m on m.cislo_subjektu = p.umisteni_1 \r\n"
            + "where wms_doklad = " + Format.ToSql(wmsDoklad) + " order by poradi_1";
        Datastore polozkyZaskladneni = SqlSelect.RetrieveDatastore(sql);
        if (polozkyZaskladneni.RowCount() == 0)
          Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS022963");

        // The podklad is passed only when the function uses it. For example, vyuzitiPodkladu 5
        // with podklad 1234 passes 1234, and the helper returns the cowley's result, or 1234 if
        // that result is 0.
        int pvndZakazka = GenerujPvNDZakazku(ds, polozkyZaskladneni, vyuzitiPodkladu > 0 ? podklad : 0, this);
        // The resulting order replaces the podklad in the WMS document header.
        wmsDokladInst.Master.SetItem(0, "podklad", pvndZakazka);

        // Načtené položky označíme jako realizované
        SqlSelect.ExecuteNonQuery("update lcs.wms_polozka_22 set stav = 'R' where wms_doklad = " + Format.ToSql(wmsDoklad));
      }
    }

    /// <summary>
    /// Logs the header, then runs the ImportVydejWmsAcb cowley with the header and optional items
    /// in UserData and returns the order it produced. If the cowley result is 0, the given podklad
    /// is returned instead, and an error is reported when both are 0.
    /// </summary>
    public static int GenerujPvNDZakazku(Datastore hlavicka, Datastore polozky, int podklad, object callingCwl)
    {
      string predaneParametry = "";
      foreach (System.Data.DataColumn col in hlavicka.Columns)
      {
        // Reads only row 0, so hlavicka needs at least one row. Each column adds text such as
        // "[zakazka]=10; ".
        predaneParametry = predaneParametry + "[" + col.ColumnName + "]=" + hlavicka.Rows[0][col] + "; ";
      }
      Message.Info("Předané parametry hlavičky: " + predaneParametry);


      int pvndZakazka = podklad;
      using (INrsCowley cwlPvNDZakazka = GetCowley(20365, "ImportVydejWmsAcb", 0, true))
      {

        // Without a podklad the cowley is initialized with an empty array.
        Int32Array podklady = new Int32Array();
        if (podklad > 0)
          podklady.Add(podklad);

        cwlPvNDZakazka.Initialize(podklady, callingCwl);
        cwlPvNDZakazka.UserData.Add("ds_hlavicka", hlavicka);

        if (polozky != null)
          cwlPvNDZakazka.UserData.Add("ds_polozky", polozky);

        cwlPvNDZakazka.ParamsOK = true;
        cwlPvNDZakazka.Run();

        // ResultSet[0] wins whenever it is nonzero; otherwise pvndZakazka keeps the podklad value
        // set above.
        if (cwlPvNDZakazka.ResultSet[0] != 0)
          pvndZakazka = cwlPvNDZakazka.ResultSet[0];
        if (pvndZakazka == 0 && podklad == 0)
          Message.Error("GatWMS022964");
      }
      return pvndZakazka;
    }

    /// <summary>
    /// Creates one inventory-findings record of class 1351 in that class's first folder. Its header
    /// takes the name, inventory and warehouse from the WMS document, with kolo_inventury fixed at
    /// 1. Entries are added from the WMS items, then the record is linked to the WMS document and
    /// saved.
    /// </summary>
    private void _RealizaceDokladu_22116(WmsDokladInst wmsDokladInst)
    {
      int wmsDoklad = wmsDokladInst.RecordNumber;
      int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");

      using (INrsInstance invIz = NrsInstance.GetInstance(1351, Repo.Classes.GetClassFirstFolder(1351)))
      {
        invIz.Reset();
        invIz.Name = wmsDokladInst.Master.GetItemString(0, "string_1");
        // GetItem<int?> lets a null podklad or sklad pass through as null instead of 0.
        invIz.Master.SetItem(0, "inventura", wmsDokladInst.Master.GetItem<int?>(0, "podklad"));
        invIz.Master.SetItem(0, "kolo_inventury", 1);
        invIz.Master.SetItem(0, "sklad", wmsDokladInst.Master.GetItem<int?>(0, "sklad"));

        _GenerujInventurniNalezy(wmsFunkce, invIz, wmsDoklad);

        // The relation and the entries added above are saved by the single Update that follows.
        invIz.MasterRelations.AddRelation(23616, wmsDoklad, RelationSide.Slave);
        invIz.Update();
      }
    }

    /// <summary>
    /// Adds one findings entry per WMS item in poradi_1 order, copies quantities, units, batch and
    /// serial links and other item attributes, links the entry back to the item and marks each item
    /// 'R'. Every item is saved on its own inside the loop.
    /// </summary>
    private void _GenerujInventurniNalezy(int wmsFunkce, INrsInstance inventurniNalezyInst, int wmsDoklad)
    {
      string sql = "select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(wmsDoklad) + " order by poradi_1";
      SqlSelect.GetInt32Array(sql, out Int32Array polozky);

      // Only "A" enables moving findings to the warehouse's implicit location.
      string parRezeimPrevodu = WmsFunkceInst.GetParametr(wmsFunkce, "prevadet_inventurni_nalezy", "N");

      // One item instance is reused and refilled by Retrieve on each pass.
      using (WmsPolozkaInst wmsPolozka = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
      {
        foreach (int wmsPolozkaRecNum in polozky)
        {
          wmsPolozka.Retrieve(wmsPolozkaRecNum);

          int row = inventurniNalezyInst.NewEntry();

          inventurniNalezyInst.DataContainer.SetRelation(inventurniNalezyInst.Entries, row, "zdroj", wmsPolozka.Master.GetItem<int?>(0, "zdroj"));
          inventurniNalezyInst.DataContainer.SetItem(inventurniNalezyInst.Entries, row, "mnozstvi_nalezeno", wmsPolozka.Master.GetItem<decimal?>(0, "pocet_jednotka"));
          inventurniNalezyInst.DataContainer.SetRelation(inventurniNalezyInst.Entries, row, "merna_jednotka", wmsPolozka.Master.GetItem<int?>(0, "merna_jednotka"));
          inventurniNalezyInst.Entries.SetItem(row, "mnozstvi_zakl_mj", wmsPolozka.Master.GetItem<decimal?>(0, "pocet"));
          inventurniNalezyInst.Entries.SetItem(row, "merna_jednotka_zakl", wmsPolozka.KontextInfo.MjZaklad);
          inventurniNalezyInst.Entries.SetItem(row, "sarze", wmsPolozka.Master.GetItem<int?>(0, "vyrobni_sarze_rel"));
          inventurniNalezyInst.Entries.SetItem(row, "vyrobni_cislo", wmsPolozka.Master.GetItem<int?>(0, "vyrobni_cislo_rel"));
          inventurniNalezyInst.Entries.SetItem(row, "varianta_zbozi", wmsPolozka.Master.GetItem<int?>(0, "varianta_zbozi"));
          inventurniNalezyInst.Entries.SetItem(row, "jakost", wmsPolozka.Master.GetItem<int?>(0, "jakost"));
          inventurniNalezyInst.Entries.SetItem(row, "uz_id1", wmsPolozka.Master.GetItem<int?>(0, "uz_id1"));
          inventurniNalezyInst.Entries.SetItem(row, "zakazka", wmsPolozka.Master.GetItem<int?>(0, "obchodni_pripad"));
          inventurniNalezyInst.Entries.SetItem(row, "rozpad_cena_jedn", wmsPolozka.Master.GetItem<decimal?>(0, "cena_jedn"));
          inventurniNalezyInst.Entries.SetItem(row, "uz_id2", wmsPolozka.Master.GetItemString(0, "uz_id2"));
          inventurniNalezyInst.Entries.SetItem(row, "exspirace", wmsPolozka.Master.GetItem<DateTime?>(0, "exspirace"));

          int umisteniRel = wmsPolozka.Master.GetItemInt32(0, "umisteni_1", 0);
          
          // The implicit location replaces the item's location only when the item has one and the
          // parameter is "A". If no implicit location exists for that stock item (result 0), the
          // item's own location stays.
          if (umisteniRel > 0 && parRezeimPrevodu == "A")
          {
            // The warehouse is read from the findings header, which _RealizaceDokladu_22116 filled
            // from the WMS document before this call.
            int sklad = inventurniNalezyInst.Master.GetItemInt32(0, "sklad", 0);
            int defUmisteni = WmsGlobals.GetImplicitniUmisteni(sklad, wmsPolozka.Master.GetItemInt32(0, "zdroj", 0));
            if (defUmisteni > 0) // existuje pro danne zdroj na sklade implicitni umisteni, pouzijeme jej
              umisteniRel = defUmisteni;
          }
          inventurniNalezyInst.Entries.SetItem(row, "umisteni", umisteniRel);

          inventurniNalezyInst.EntriesRelations.AddRelation(22701, wmsPolozka.RecordNumber, row);

          wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "stav", "R");
          wmsPolozka.Update();
        }
      }
    }

    /// <summary>
    /// For this document kind realization only marks all items 'R'.
    /// </summary>
    private void _RealizaceDokladu_22117(WmsDokladInst wmsDokladInst)
    {
      string sql = "update lcs.wms_polozka_22 set stav = 'R' where wms_doklad = " + Format.ToSql(wmsDokladInst.RecordNumber);
      SqlSelect.ExecuteNonQuery(sql);
    }


    /// <summary>
    /// Repacks the stock of one batch (the podklad) into the batches of the WMS items. It builds a
    /// transfer from the single rozpad holding that batch, realizes it and checks that nothing
    /// remains. For type "V" it also splits the matching output receipt entry per item.
    /// </summary>
    private void _RealizaceDokladu_22121(WmsDokladInst wmsDokladInst)
    {
      int wmsDoklad = wmsDokladInst.RecordNumber;
      int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
      int sklad = wmsDokladInst.Master.GetItemInt32(0, "sklad");
      int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad");

      // The goods are taken from the podklad's zdroj attribute, so every transfer entry uses the
      // same goods.
      int zbozi = SqlSelect.GetAttributeInt32(161, podklad, "zdroj", Repo.Classes.AttributeTypes.Master);

      // "V" selects process state 7 and the output receipt step below; any other value selects 3.
      string typPrebaleni = WmsFunkceInst.GetParametr(wmsFunkce, "typ_prebaleni", "P").ToString();

      string sql = "select cislo_nonsubjektu, vyrobni_sarze_rel, uz_id1, pocet from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(wmsDoklad) + " order by poradi_1";
      Datastore wmsPolozky = SqlSelect.RetrieveDatastore(sql);
      if (wmsPolozky.RowCount() == 0)
        Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "K WMS dokladu nebyly načteny žádné položky.");

      sql = "select cislo_nonsubjektu, pocet_stav from lcs.stav_sk_rozpad where pocet_stav > 0 and sarze = " + Format.ToSql(podklad);
      Datastore rozpad = SqlSelect.RetrieveDatastore(sql);

      int rc = rozpad.RowCount();
      // The batch must be in stock on exactly one rozpad, because its row 0 supplies the rozpad
      // and the quantity checked later.
      if (rc == 0)
        Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Zadaná šarže '%0' není stavem na rozpadech.", SqlSelect.GetReference(podklad));
      else if (rc > 1)
        Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Zadaná šarže '%0' je stavem na více rozpadech.", SqlSelect.GetReference(podklad));

      int rozpadRel = rozpad.GetItemInt32(0, "cislo_nonsubjektu");
      decimal pocet = rozpad.GetItemDecimal(0, "pocet_stav");

      // The source batch gets process state 11 before the transfer is built.
      SqlSelect.SetAttribute(161, podklad, "wms_procesni_stav", Repo.Classes.AttributeTypes.MasterUda, 11);

      // Vychystávka odvozená z dokladu P -> POS
      int vychystavkaPodklady = WmsGlobals.GetVychoziPoradacVnitroskladovychPrevodu(sklad);

      using (INrsInstance vychstavka = NrsInstance.GetInstance(825, vychystavkaPodklady))
      {
        vychstavka.Reset();
        vychstavka.DataContainer.SetRelation(vychstavka.Master, 0, "sklad", sklad);
        // The header is saved with only the warehouse set, before any entry is added.
        vychstavka.Update();

        for (int i = 0; i < wmsPolozky.RowCount(); i++)
        {
          int polozkaOvlad = wmsPolozky.GetItemInt32(i, "cislo_nonsubjektu");
          decimal pocetOvlad = wmsPolozky.GetItemDecimal(i, "pocet", 0m);
          int sarze = wmsPolozky.GetItemInt32(i, "vyrobni_sarze_rel");
          int jkp = wmsPolozky.GetItemInt32(i, "uz_id1", 0);

          // Only for the first item with a uz_id1 value: when relation 24782 yields exactly one
          // record, that record also gets state 11.
          if (i == 0 && jkp > 0 && 1 == SqlSelect.GetRecordsForRelation(24782, jkp, RelationSide.Master, out Int32Array cisloVyrCislOvlad))
            SqlSelect.SetAttribute(22351, cisloVyrCislOvlad[0], "wms_procesni_stav", Repo.Classes.AttributeTypes.MasterUda, 11);

          int procesni = typPrebaleni == "V" ? 7 : 3;
          SqlSelect.SetAttribute(161, sarze, "wms_procesni_stav", Repo.Classes.AttributeTypes.MasterUda, procesni);

          if (jkp > 0)
            SqlSelect.SetAttribute(22351, jkp, "wms_procesni_stav", Repo.Classes.AttributeTypes.MasterUda, procesni);

          int row = vychstavka.NewEntry();

          vychstavka.DataContainer.SetRelation(vychstavka.Entries, row, "zdroj", zbozi);

          // Each pass fills the entry at row and the one after it from the same rozpad. The row+1
          // entry then gets the item's batch and uz_id1, and the row entry gets the quantity, unit
          // and the item link.
          StavSkRozpadSrv.Rozpad rozpadSk = new StavSkRozpadSrv.Rozpad(rozpadRel);
          rozpadSk.NaplnDoPolozky(vychstavka, row);     // zdrojova vychystavka
          rozpadSk.NaplnDoPolozky(vychstavka, row + 1); // cilova vychystavka

          // The unit is the goods' own unit and is the same for every entry.
          int zbozMJ = SqlSelect.GetAttributeInt32(343, zbozi, "merna_jednotka", Repo.Classes.AttributeTypes.Master);
          vychstavka.DataContainer.SetRelation(vychstavka.Entries, row, "mj_special", zbozMJ);
          vychstavka.DataContainer.SetItem(vychstavka.Entries, row, "pocet", pocetOvlad);

          vychstavka.DataContainer.SetRelation(vychstavka.Entries, row + 1, "sarze", sarze);
          vychstavka.DataContainer.SetRelation(vychstavka.Entries, row + 1, "uz_id1", jkp);
          vychstavka.EntriesRelations.AddRelation(22677, polozkaOvlad, row);
        }

        vychstavka.MasterRelations.AddRelation(22730, wmsDokladInst.RecordNumber, RelationSide.Slave);
        vychstavka.Update();

        // Realization runs only after the final Update, so RecordNumber refers to the saved
        // transfer.
        using (INrsCowley c = GetCowley(825, "realizace_dokladu", vychystavkaPodklady, false))
        {
          c.Initialize(vychstavka.RecordNumber, this);
          c.Run();
        }
      }

      // After realization the rozpad must be empty. For example, 100 in stock and items totalling
      // 100 leave 0, and any other remainder is reported.
      decimal zbytek = SqlSelect.GetAttributeDecimal(816, rozpadRel, "pocet_stav", Repo.Classes.AttributeTypes.Master, 0m);

      if (zbytek != 0m)
        Message.Error("Nepodařilo se převést veškeré množství původní šarže.");

      sql = "update lcs.wms_polozka_22 set stav = 'R' where wms_doklad = " + Format.ToSql(wmsDokladInst.RecordNumber);
      SqlSelect.ExecuteNonQuery(sql);

      // The output receipt step runs only for type "V".
      if (typPrebaleni == "V")
      {
        sql = "SELECT DISTINCT p.cislo_subjektu, p.cislo_objektu \r\n" +
              "FROM lcs.vyrobni_cislo s \r\n" +
              "JOIN lcs.sk_polozka p ON p.vyrobni_cislo = s.cislo_subjektu and p.typ = '2' and p.stav = '0'\r\n" +
              "JOIN lcs.sk_hlavicka h ON p.cislo_subjektu = h.cislo_subjektu and h.typ = '2' and h.uzivatelsky_stav = '17'\r\n" +
              "WHERE s.cislo_subjektu = " + Format.ToSql(podklad);
        Datastore ozDs = SqlSelect.RetrieveDatastore(sql);

        // Exactly one receipt entry must match. The query is logged before the error so it can be
        // checked.
        if (ozDs.RowCount() != 1)
        {
          Message.Info("SQL: %0", sql);
          Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Nepodařilo se dohledat právě jednu položku výdejky pro vychystání.");
        }

        using (WhdInst outputReceipt = (WhdInst)NrsInstance.GetInstance(211))
        {
          // Column 0 is the receipt record and column 1 the entry's cislo_objektu used to find the
          // row.
          outputReceipt.Retrieve(ozDs.GetItemInt32(0, 0));
          int polozkaRow = outputReceipt.Entries.FindRow("cislo_objektu=" + Format.ToDataExpression(ozDs.GetItemInt32(0, 1)));
          if (polozkaRow < 0)
            Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Nepodařilo se dohledat položku výdejky pro vychystání.");

          // The quantity compared is the rozpad stock read before the transfer, not the sum of the
          // items.
          if (outputReceipt.Entries.GetItemDecimal(polozkaRow, "pocet", 0m) != pocet)
            Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Množství původní šarže se liší od množství na výdejce.");

          for (int i = 0; i < wmsPolozky.RowCount(); i++)
          {
            decimal pocetOvlad = wmsPolozky.GetItemDecimal(i, "pocet", 0m);
            int sarze = wmsPolozky.GetItemInt32(i, "vyrobni_sarze_rel");
            int jkp = wmsPolozky.GetItemInt32(i, "uz_id1", 0);

            // Each item gets a copy of the original entry with its own quantity (unit price kept),
            // serial number and uz_id1. The original entry is then deleted and the header totals
            // are recalculated before saving.
            int rowCislo = Cyvelin.Srv.Globals.DuplicateEntry(outputReceipt, polozkaRow);

            outputReceipt.ChangeQuantityWithoutChangingUnitPrice(rowCislo, pocetOvlad);
            outputReceipt.DataContainer.SetRelation(outputReceipt.Entries, rowCislo, "vyrobni_cislo", sarze);
            outputReceipt.DataContainer.SetRelation(outputReceipt.Entries, rowCislo, "uz_id1", jkp);
          }

          outputReceipt.DeleteEntry(polozkaRow);
          outputReceipt.RecalcMasterFromEntries();
          outputReceipt.Update();

          sql = "select count(*) pocet \r\n" +
                "from lcs.sk_polozka p\r\n" +
                "join lcs.uda_vyrobni_cislo uda on uda.cislo_subjektu = p.vyrobni_cislo\r\n" +
                "where uda.wms_procesni_stav = '5' and p.cislo_subjektu = " + Format.ToSql(outputReceipt.RecordNumber);
          // Counts receipt entries whose serial number still has wms_procesni_stav '5'. If any
          // remain, only a warning is shown; otherwise the receipt's uzivatelsky_stav is set to
          // "20" and saved.
          int pocetZbyle = SqlSelect.GetInt32(sql);
          if (pocetZbyle > 0)
            Message.Warning("WMSINFO:K výdejce '%0' existuje dalších %1 palet k přebalení.", outputReceipt.Reference, pocetZbyle.ToString());
          else
          {
            outputReceipt.DataContainer.SetItem(outputReceipt.Master, 0, "uzivatelsky_stav", "20");
            outputReceipt.Update();
            Message.Warning("WMSINFO:Všechny položky výdejky '%0' jsou přebaleny a výdejku je možné vychystat.", outputReceipt.Reference);
          }
        }
      }
    }


    /// <summary>
    /// Blocks realization while any item is still in stav 'Z'. A positive item number from the
    /// query means such an item exists.
    /// </summary>
    private void _RealizaceDokladu_22122(WmsDokladInst wmsDokladInst)
    {
      string sql;

      sql = "Select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where stav = 'Z' and wms_doklad = " + Format.ToSql(wmsDokladInst.RecordNumber);
      int wmsPolozka = SqlSelect.GetInt32(sql);
      if (wmsPolozka > 0)
        Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "Existují nedokončené WMS položky zaskladnění. Dokončete je nebo je zrušte.");
    }

  }
}
