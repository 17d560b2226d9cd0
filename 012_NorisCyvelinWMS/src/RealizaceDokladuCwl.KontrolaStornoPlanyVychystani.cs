/*
 * Carries out several realization steps of a WMS document inside the partial cowley class:
 * splitting a source document's rows among production orders, stock-state cancellation,
 * cancellation through the source document's "vystav_storno" cowley, closing items, receipts, and
 * linking or unlinking a source document to an operator. Most methods read header fields of the
 * WMS document instance, load its items from lcs.wms_polozka_22 and run each through one reused
 * WmsPolozkaInst, calling Update after each change. Problems are reported through Message.Error or
 * Message.ErrorWithContext. Methods that create or relink a WMS document report it through
 * ResultSetClass and ResultSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Clients;
using Noris.LCS;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.Srv;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.WMS.Stores;


namespace Noris.Cyvelin.WMS
{
/// <summary>
/// Implementace cowleye 'RealizaceDokladu'
/// </summary>
public partial class RealizaceDokladuCwl : NrsCowley
{
    /// <summary>
    /// Rozpad do jednotlivých výrobních příkazů
    /// </summary>
    /// <param name="podkladInst"></param>
    /// <param name="vyrobniPrikazy"></param>
    /// <param name="operaceVP"></param>
    private void _RozpadDoVP(WhdInst podkladInst, Int32Array vyrobniPrikazy, Int32Array operaceVP)
    {
        // With no production orders there is nothing to split, and the source document is left
        // untouched.
        if (vyrobniPrikazy.Length == 0)
            return;

        // Relation numbers are looked up by the source document's class, so the same code serves
        // any warehouse document class that defines header and item relations to a production
        // order and an operation.
        int vzmasteretrRel = WarehouseRelations.Current.Header[podkladInst.ClassNumber].VyrobniPrikaz;
        int vzitretrRel = WarehouseRelations.Current.Item[podkladInst.ClassNumber].VyrobniPrikaz;
        int vzitretrRelOperace = WarehouseRelations.Current.Item[podkladInst.ClassNumber].Operace;

        // The header is linked to every production order, whether there is one order or several.
        podkladInst.MasterRelations.AddRelations(vzmasteretrRel, vyrobniPrikazy, RelationSide.A);
        // With a single order, every row is linked to it and to operaceVP[0], with no quantity
        // change. In all branches operaceVP is indexed by the same position as vyrobniPrikazy, so
        // when given it must have at least as many entries.
        if (vyrobniPrikazy.Length == 1)
        {
            for (int row = 0; row < podkladInst.Entries.RowCount(); row++)
            {
                podkladInst.EntriesRelations.AddRelation(vzitretrRel, vyrobniPrikazy[0], row);
                if (operaceVP != null)
                    podkladInst.EntriesRelations.AddRelation(vzitretrRelOperace, operaceVP[0], row);
            }
        }
        else
        {
            DataView vyrobky = null;
            DataView neVyrobky = null;
            int row;

            // rozpad pro vyrobky
            podkladInst.Entries.SetFilter("vyrobek is not null", ref vyrobky);
            // The sort by zdroj, then cislo_radky, fixes the order in which product rows are dealt
            // out to the orders below.
            vyrobky.Sort = "zdroj,cislo_radky";
            for (int r = 0; r < vyrobky.Count; r++)
            {
                int mod = 0;
                // mod is r modulo the order count. Product rows are not split but dealt out whole:
                // with 3 orders, sorted rows 0..4 go to orders 0, 1, 2, 0, 1.
                Math.DivRem(r, vyrobniPrikazy.Length, out mod);
                // A DataView position is not the datastore row number, so the underlying row is
                // mapped back before relations are added.
                row = Datastore.GetRowNumber(vyrobky[r].Row);
                podkladInst.EntriesRelations.AddRelation(vzitretrRel, vyrobniPrikazy[mod], row, RelationHandlingFlags.BSideInvalidOK);
                if (operaceVP != null)
                    podkladInst.EntriesRelations.AddRelation(vzitretrRelOperace, operaceVP[mod], row, RelationHandlingFlags.BSideInvalidOK);
            }

            // rozpad pro vse ostatni
            podkladInst.Entries.SetFilter("vyrobek is null", ref neVyrobky);
            // The count is read once, before the loop, so the bound covers only the rows present
            // before DuplicateEntry adds copies below.
            int numRowsNotVyrobky = neVyrobky.Count;
            neVyrobky.Sort = "cislo_radky";
            for (int r = 0; r < numRowsNotVyrobky; r++)
            {
                row = Datastore.GetRowNumber(neVyrobky[r].Row);
                decimal orgPocet = podkladInst.Entries.GetItemDecimal(row, "pocet", 0);
                decimal delil = (decimal)vyrobniPrikazy.Length;
                // Each non-product row is divided evenly: pocet 10 with 4 orders gives 2.5, and
                // the row is then linked to order 0 and duplicated for orders 1 to 3.
                decimal dilky = orgPocet / delil;

                // When the configuration flag zamek_ceny is on, the row is marked "A" before its
                // quantity changes.
                if (WmsConfig.Current.zamek_ceny)
                {
                    podkladInst.Entries.SetItem(row, "zamek_ceny", "A"); //A - poplatky 
                }

                // The quantity is set to the share before the row is duplicated, and the unit
                // price is kept.
                podkladInst.ChangeQuantityWithoutChangingUnitPrice(row, dilky);
                // The original row stays with the first order. The loop below creates one
                // duplicate for each further order.
                podkladInst.EntriesRelations.AddRelation(vzitretrRel, vyrobniPrikazy[0], row, RelationHandlingFlags.BSideInvalidOK);
                if (operaceVP != null)
                    podkladInst.EntriesRelations.AddRelation(vzitretrRelOperace, operaceVP[0], row, RelationHandlingFlags.BSideInvalidOK);
                for (int vp = 1; vp < vyrobniPrikazy.Length; vp++)
                {
                    // DuplicateEntry returns the row number of the new copy, and that row receives
                    // the relations for order vp.
                    int duplikat = Noris.Cyvelin.Srv.Globals.DuplicateEntry(podkladInst, row);
                    podkladInst.EntriesRelations.AddRelation(vzitretrRel, vyrobniPrikazy[vp], duplikat, RelationHandlingFlags.BSideInvalidOK);
                    if (operaceVP != null)
                        podkladInst.EntriesRelations.AddRelation(vzitretrRelOperace, operaceVP[vp], duplikat, RelationHandlingFlags.BSideInvalidOK);
                }
            }
        }
    }

    /// <summary>
    /// Storno stavu skladu
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22008(WmsDokladInst wmsDokladInst)
    {
        // Header fields are read from row 0 of the master. A missing location, warehouse or source
        // reads as 0.
        int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");
        int wmsDoklad = wmsDokladInst.RecordNumber;
        int umisteni = wmsDokladInst.Master.GetItemInt32(0, "umisteni_1", 0);
        int sklad = wmsDokladInst.Master.GetItemInt32(0, "sklad", 0);
        int zdroj = wmsDokladInst.Master.GetItemInt32(0, "zdroj", 0);

        // Corrections are on unless the function's "provadet_korekce" parameter is set to
        // something other than "A"; an unset parameter counts as "A".
        bool provadetKorekce = WmsFunkceInst.GetParametr(wmsFunkce, "provadet_korekce", "A") == "A";

        // Lists the stock breakdowns of the header's warehouse and location (a null location
        // counts as 0) that still have positive stock or a positive extra quantity in the UDA
        // table. Each starts with zpracovano 0.
        string sql = "select r.cislo_nonsubjektu rozpad, 0 zpracovano " +
            " from lcs.stav_sk_rozpad r " +
            " left outer join " + WmsGlobals.UDARozpadStavuSkladu + " ur on ur.cislo_nonsubjektu=r.cislo_nonsubjektu " +
            " where sklad=" + sklad.ToSql() +
            " and isnull(umisteni,0)=" + umisteni.ToSql() +
            " and (isnull(r.pocet_stav,0)>0 or isnull(ur.pocet_navic,0)>0)";
        // Filtering by source happens only when the header has one. With zdroj 0, breakdowns of
        // every source at that location are included.
        if (zdroj > 0)
            sql += " and isnull(zdroj,0)=" + zdroj.ToSql();
        Datastore rozpadStavu = SqlSelect.CreateDatastore(sql);
        rozpadStavu.Retrieve();

        // Existing items are processed in poradi_1 order.
        sql = "select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = " + wmsDoklad.ToSql() + " order by poradi_1";
        Int32Array polozky;

        SqlSelect.GetInt32Array(sql, out polozky);
        // One item instance is reused for every item and for each new item created in the second
        // loop.
        WmsPolozkaInst polozkaInst = (WmsPolozkaInst) NrsInstance.GetInstance(22265, 22164);
        for (int i = 0; i < polozky.Length; i++)
        {
            polozkaInst.Retrieve(polozky[i]);
            // Process_22008 returns the id of the breakdown it handled, and the matching row is
            // marked processed.
            int rozpad = polozkaInst.Process_22008(provadetKorekce);
            polozkaInst.Update();
            // Find returns a negative row when the breakdown is not in the list, for example one
            // with no remaining stock. Nothing is marked then.
            int row = rozpadStavu.Find("rozpad=" + rozpad);
            if (row >= 0)
                rozpadStavu.SetItem(row, "zpracovano", 1);
        }

        // Every listed breakdown that no existing item covered gets a new item: it is reset,
        // linked to this document, given the breakdown, set to pocet 0 and processed like the
        // rest.
        for (int row = 0; row < rozpadStavu.RowCount(); row++)
        {
            if (rozpadStavu.GetItemInt32(row, "zpracovano", 0) == 0)
            {
                polozkaInst.Reset();
                polozkaInst.DataContainer.SetRelation(polozkaInst.Master, 0, "wms_doklad", wmsDokladInst.RecordNumber);
                polozkaInst.SetRozpadIdToPolozka(rozpadStavu.GetItemInt32(row, "rozpad"));
                polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "pocet", 0);
                // The new item is saved before Process_22008 runs on it, and saved again
                // afterwards.
                polozkaInst.Update();
                polozkaInst.Process_22008(provadetKorekce);
                polozkaInst.Update();
            }
        }
    }

    /// <summary>
    /// Storno 
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22009(WmsDokladInst wmsDokladInst, int wmsFunkce)
    {
        // podklad is read without a default, unlike the header fields in the other methods.
        int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad");
        int cisloKorekceStorno = 0;
        int wmsDoklad = wmsDokladInst.RecordNumber;
        Datastore ds = SqlSelect.CreateDatastore(
                        "SELECT * FROM lcs.wms_polozka_22 WHERE wms_doklad = " + wmsDoklad.ToSql()
                        );
        // Everything below, printing included, runs only when the document has at least one item.
        if(ds.Retrieve() > 0)
        {
            // Items are grouped by source row. Quantities are summed and non-null serial numbers
            // collected: items for source row 7 with pocet 2 and 3 and serial numbers 11 and null
            // give key 7, quantity 5, serials [11]. The casts require podklad_polozka, pocet and
            // cislo_nonsubjektu to be non-null.
            Dictionary<int, PolozkaStorno> stornovat = ds.AsEnumerable()
                .GroupBy(row => row["podklad_polozka"])
                .Select(g =>
                    new
                    {
                        podklad_polozka = (int)g.Key,
                        PocetCelkem = g.Sum(x => x.Field<decimal>("pocet")),
                        SerialNumbers = g.Where(item => !item.IsNull("vyrobni_cislo_rel")).Select(item => item.Field<int>("vyrobni_cislo_rel")).ToList()
                    }
                    )
                .ToDictionary(
                    item => item.podklad_polozka
                    , item => new PolozkaStorno(item.PocetCelkem, item.SerialNumbers)
                    );

            // nastaveni poctu ke stornu nebo seznamu výrobních čísel
            if (KorekceStornoPolozekEvent != null)
                KorekceStornoPolozekEvent.Invoke(this, new KorekceStornoPolozekEventArgs(stornovat));

            // The count is checked after the event, because a handler can change the dictionary.
            if (stornovat.Count() > 0)
            {
                // The cancellation cowley is taken from the class and folder of the source
                // document, not of this WMS document.
                INrsCowley storno = NrsCowley.GetCowley(
                                        SqlSelect.GetClassNumber(podklad),
                                        "vystav_storno",
                                        SqlSelect.GetFolderNumber(podklad),
                                        true);

                // The cowley is initialized with the source row numbers, and each source row is
                // then looked up among its Params rows.
                storno.Initialize(new Int32Array(stornovat.Keys), this);
                foreach (int p in stornovat.Keys)
                {
                    int row = storno.Params.Find("cislo_objektu = " + p, 0, storno.Params.Rows.Count - 1);
                    // With serial numbers, the amount to cancel is the number of serials, not the
                    // summed quantity.
                    if (stornovat[p].SerialNumbers.Count > 0)
                    {
                        // u sekvenci zmenime stav vyrobnich cisel
                        int cisloVyrobku = Noris.Srv.SqlSelect.GetInt32($"select vyrobek from lcs.sk_polozka where cislo_objektu = {p.ToSql()}");
                        // The serial list is changed only when the source row's product has the
                        // class named in the comment below. Only entries of that product in state
                        // 'A' whose number is in the list go to 'X'.
                        if (cisloVyrobku > 0 &&
                            Noris.Srv.SqlSelect.GetClassNumber(cisloVyrobku) == 1480) //Noris.Nsw.Serialkit.WarehouseItemSerialNumber.CNC
                        {
                            Noris.Srv.SqlSelect.ExecuteNonQuery($"update lcs.seznam_vyrobnich_cisel_polozka set stav = 'X' where stav = 'A' and  cislo_subjektu = {cisloVyrobku.ToSql()} and vyrobni_cislo in ({stornovat[p].SerialNumbers.ToSql()})");
                        }

                        // Example: two serial numbers give stornovat 2, even if the items' pocet
                        // adds up to another value.
                        storno.Params.SetItem(row, "stornovat", stornovat[p].SerialNumbers.Count);
                    }
                    else
                        storno.Params.SetItem(row, "stornovat", stornovat[p].Pocet);
                }

                // The parameters are marked as filled before Run. The cowley's first result is
                // taken as the correction document.
                storno.ParamsOK = true;

                storno.Run();

                // An empty result is reported, and cisloKorekceStorno stays 0, so no correction
                // document is printed.
                if (storno.ResultSet.Length == 0)
                    Message.ErrorWithContext(RecordNumbersClassNumber,FolderNumber,wmsDoklad,"GatWMS022108"); // vystav storno nevratil zadny doklad
                else
                    cisloKorekceStorno = storno.ResultSet[0];
            }

            // The items are walked again one by one, not grouped, to finish each of them.
            WmsPolozkaInst stornovaniPolInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164);

            foreach(int polozka in ds.AsEnumerable().Select(row=>row.Field<int>("cislo_nonsubjektu")))
            {
                stornovaniPolInst.Retrieve(polozka);
                int zdroj = stornovaniPolInst.KontextInfo.Zdroj;

                // A move is done only when the function's "podklad" parameter is "211",
                // "s_presunem" is not "N", and the item's location tracking is "R". Otherwise the
                // item is only set to state "R".
                if(WmsFunkceInst.GetParametr(wmsFunkce, "podklad", "") == "211" &&
                    WmsFunkceInst.GetParametr(wmsFunkce, "s_presunem", "N") != "N" &&
                    stornovaniPolInst.KontextInfo.SledUmisteni == "R")
                {
                    // The default location of the warehouse item is used. With "s_presunem" = "A",
                    // the default for the item's source is used instead.
                    int umisteni = WmsGlobals.GetImplicitniUmisteni(stornovaniPolInst.SkladPolozka);
                    if (WmsFunkceInst.GetParametr(wmsFunkce, "s_presunem", "N") == "A")
                        umisteni = WmsGlobals.GetImplicitniUmisteni(stornovaniPolInst.SkladPolozka, zdroj);
                    // A zero default location is reported.
                    if(umisteni == 0)
                        Message.ErrorWithContext(151, 0, stornovaniPolInst.SkladPolozka, "GatWMS022050"); // Pro stornovanou rezervaci neni zvoleno vychozi umisteni


                    // The move target is set before ProcessPresun runs; the item is saved after
                    // either branch.
                    stornovaniPolInst.DataContainer.SetRelation(stornovaniPolInst.Master, 0, "umisteni_2", umisteni);
                    stornovaniPolInst.ProcessPresun(false, "R");
                }
                else
                {
                    stornovaniPolInst.DataContainer.SetItem(stornovaniPolInst.Master, 0, "stav", "R");
                }
                stornovaniPolInst.Update();
            }

            // tisky
            string tiskarna = WmsFunkceInst.GetParametr(wmsFunkce, "tiskarna", null);
            // Printing uses the header warehouse and the function's "tiskarna" parameter, which is
            // null when unset.
            int sklad = wmsDokladInst.Master.GetItemInt32(0, "sklad");

            // Template numbers come from function parameters. A value of 0, or a missing
            // parameter, turns that printout off.
            int sablonaPodklad = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_podklad", "0"));
            int sablonaKorekce = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "sablona_korekce", "0"));

            // The source document is printed only when it exists and a template is set. Copies
            // default to 1.
            if (podklad > 0 && sablonaPodklad > 0)
            {
                int pocetKopiiPodklad = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "pocet_kopie_podklad", "1"));
                Noris.Cyvelin.WMS.WmsGlobals.TiskDokladu(this, new Int32Array(new[] { podklad })
                    , sablonaPodklad, tiskarna, pocetKopiiPodklad, null, true, sklad);
            }

            // The correction document is printed only when the cancellation produced one.
            if (cisloKorekceStorno > 0 && sablonaKorekce > 0)
            {
                int pocetKopiiKorekce = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "pocet_kopie_korekce", "1"));
                Noris.Cyvelin.WMS.WmsGlobals.TiskDokladu(this, new Int32Array(new[] { cisloKorekceStorno })
                    , sablonaKorekce, tiskarna, pocetKopiiKorekce, null, true, sklad);
            }
        }
    }

    /// <summary>
    /// Ukonceni polozky
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22010(WmsDokladInst wmsDokladInst)
    {
        int wmsDoklad = wmsDokladInst.RecordNumber;
        int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce");

        // Before closing, every item whose typ is not 'P' must already be in state "R". Any such
        // item found, with a non-zero number, is reported.
        string sql = "select cislo_nonsubjektu from lcs.wms_polozka_22 where typ <> 'P' and stav <> 'R' ";
        sql += "and wms_doklad = " + wmsDoklad.ToSql();
        if (SqlSelect.GetInt32(sql) != 0)
            Message.ErrorWithContext(RecordNumbersClassNumber,FolderNumber,wmsDoklad, "GatWMS022110");

        // Only 'P' items are checked and closed here.
        sql = "select cislo_nonsubjektu from lcs.wms_polozka_22 where typ ='P' ";
        sql += "and wms_doklad = " + wmsDoklad.ToSql();

        Int32Array polozky;
        SqlSelect.GetInt32Array(sql, out polozky);
        WmsPolozkaInst polozkaInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164);
        for (int i = 0; i < polozky.Length; i++)
        {
            polozkaInst.Retrieve(polozky[i]);
            decimal pocetPlan = polozkaInst.Master.GetItemDecimal(0, "pocet_plan", 0);
            decimal pocetReal = polozkaInst.Master.GetItemDecimal(0, "pocet_real", 0);
            decimal pocetNenalezeno = polozkaInst.Master.GetItemDecimal(0, "pocet_nenalezeno", 0);
            // Planned quantity must be covered by realized plus not-found: plan 10, real 7, not
            // found 2 fails (10 > 9); not found 3 passes.
            if (pocetPlan > pocetReal + pocetNenalezeno)
                Message.ErrorWithContext(22265, 22164, polozky[i],"GatWMS022111");
            // The item is set to "R" and saved.
            polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "stav", "R");
            polozkaInst.Update();
        }

        // vydej z pozice, pokud je ve funkci nastaven
        if (WmsFunkceInst.GetParametr(wmsFunkce, "vydej_z_pozice", "N").Equals("A"))
            _VydejPozice(wmsDokladInst, true);
        // Issuing from the position, when the "vydej_z_pozice" parameter is "A", runs only after
        // all items are closed. Shipments are assigned last, and only when the header has a source
        // document.
        int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);

        // pokud podklad ma zasilku prirad ji
        if (podklad > 0)
            _PrirazeniZasilek(wmsDokladInst, new Int32Array(new[] { podklad }), true);
    }

    /// <summary>
    /// Přijem přes APO - FY
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_APO_Prijem(WmsDokladInst wmsDokladInst)
    {
        // ukonceni polozek
        string s = "select cislo_nonsubjektu from lcs.wms_polozka_22 where stav ='Z' ";
        // Every item of this document still in state 'Z' is set to "R". The using block disposes
        // the instance afterwards.
        s += "and wms_doklad = " + wmsDokladInst.RecordNumber.ToSql();

        Int32Array polozky;
        SqlSelect.GetInt32Array(s, out polozky);
        using (INrsInstance polozkaInst = NrsInstance.GetInstance(22265, 22164))
        {
            for (int i = 0; i < polozky.Length; i++)
            {
                polozkaInst.Retrieve(polozky[i]);
                polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "stav", "R");
                polozkaInst.Update();
            }
        }
    }

    /// <summary>
    /// Příjem plán.
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_APO_PrijemPlan(WmsDokladInst wmsDokladInst)
    {
        // existuje objednávka
        string sql = "select top 1 d.cislo_nonsubjektu \r\n";
        // Looks for a WMS document linked to this one by relation 24716, where this document is
        // the subject side. The query is kept in sql so it can be rerun below with an extra
        // condition.
        sql += "from lcs.wms_doklad_22 d\r\n";
        sql += "join lcs.vztahysubjektu vs on vs.cislo_vztahu = 24716 and vs.cislo_vztaz_subjektu = d.cislo_nonsubjektu\r\n";
        sql += "where vs.cislo_subjektu = " + wmsDokladInst.RecordNumber.ToSql();

        // A missing link is reported.
        if (SqlSelect.GetInt32(sql) == 0)
           Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS023346"); // neexistuje vazba mezi dokladem {0} a pozadavkem na prijem zbozi

        // všechny položky musí být zpracovány
        sql += " and d.stav = 'Z'";
        // The same query with a state 'Z' condition added finds a linked document that is still
        // open, and that is reported.
        if (SqlSelect.GetInt32(sql) > 0)
           Message.ErrorWithContext(wmsDokladInst.ClassNumber, wmsDokladInst.FolderNumber, wmsDokladInst.RecordNumber, "GatWMS023347"); // pozadavek na prijem na doklad {0} neni dosud zpracovan

        // předpokládaný příjem
        wmsDokladInst.PrepoctiPlanovanePrijmy();
        // After the planned receipts are recalculated, every item still in state 'Z' is set to
        // "R".
        sql = "select cislo_nonsubjektu from lcs.wms_polozka_22 where stav ='Z' ";
        sql += "and wms_doklad = " + wmsDokladInst.RecordNumber.ToSql();

        Int32Array polozky;
        SqlSelect.GetInt32Array(sql, out polozky);
        using (WmsPolozkaInst polozkaInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164))
        {
            for (int i = 0; i < polozky.Length; i++)
            {
                polozkaInst.Retrieve(polozky[i]);
                polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "stav", "R");
                polozkaInst.Update();
            }
        }
    }

    /// <summary>
    /// Prepojení dokladu...
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22011(WmsDokladInst wmsDokladInst)
    {
        // Warehouse and operator are required. Missing values are reported before the move
        // function is checked.
        int operator2 = wmsDokladInst.Master.GetItemInt32(0, "operator", 0);
        int sklad = wmsDokladInst.Master.GetItemInt32(0, "sklad", 0);
        if (sklad == 0)
            Message.Error("GatWMS022021"); // Nenastaven sklad
        if (operator2 == 0)
            Message.Error("GatWMS022010"); // Nevybran operator
            
        int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce", 0);
        // The move function comes from the current function's "funkce_pro_presun" parameter. 0 or
        // unset is reported.
        int wmsFunkcePresun = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "funkce_pro_presun", "0"));
        if (wmsFunkcePresun == 0)
            Message.Error("GatWMS022112"); // Nenastavena funkce pro presun

        // Whether a transport device is required is read from the move function, not from the
        // current one.
        string tag = WmsFunkceInst.GetParametr(wmsFunkcePresun, "prepravni_zarizeni", "N"); // povinne prepravni zarizeni
        if (tag == "A")
        {
            int prepravniZarizeni = wmsDokladInst.Master.GetItemInt32(0, "prepravni_zarizeni", 0);
            if (prepravniZarizeni == 0)
                Message.Error("GatWMS022113"); // Nenastaveno prepravni zarizeni
        }

        // The document itself is switched to the move function and its source document is cleared.
        // No new document is created, and this document is returned as the result.
        wmsDokladInst.DataContainer.SetRelation(wmsDokladInst.Master, 0, "wms_funkce", wmsFunkcePresun);
        wmsDokladInst.DataContainer.SetRelation(wmsDokladInst.Master, 0, "podklad", 0);
        ResultSetClass = 22264;
        ResultSet.Add(wmsDokladInst.RecordNumber);
    }

    /// <summary>
    /// Prepojení zakazky...
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22012(WmsDokladInst wmsDokladInst)
    {
        // Source document, operator and target location (umisteni_2) are all required.
        int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);
        int operator2 = wmsDokladInst.Master.GetItemInt32(0, "operator", 0);
        int umisteni = wmsDokladInst.Master.GetItemInt32(0, "umisteni_2", 0);
        int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce", 0);
        if (podklad == 0)
            Message.Error("GatWMS022092"); // Nenastaven podklad
        if (operator2 == 0)
            Message.Error("GatWMS022010"); // Nevybran operator
        if (umisteni == 0)
            Message.Error("GatWMS022114"); // Nenastaveno umisteni

        IWhdInst podkladInst = (IWhdInst)NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad));
        podkladInst.Retrieve(podklad);

        Int32Array rel;
        // The count of existing links of relation 22688 on side B decides the outcome. A source
        // already linked is reported; otherwise the operator is added.
        int relCount = podkladInst.MasterRelations.GetRelations(22688, RelationSide.B, out rel);

        if (relCount > 0)
            Message.Error("GatWMS022115"); // Podklad jiz je prepojen na soustruznika
        else
            podkladInst.MasterRelations.AddRelation(22688, operator2, RelationSide.B);
        // The location is linked on the header and also set on every row of the source document.
        podkladInst.MasterRelations.AddRelation(22692, umisteni, RelationSide.B); // umisteni
        for (int i = 0; i < podkladInst.Entries.RowCount(); i++)
        {
            podkladInst.DataContainer.SetRelation(podkladInst.Entries, i, "umisteni", umisteni);
        }

        // The source document is saved before the new WMS document is created.
        podkladInst.Update();

        // A new WMS document is created in folder 22163, with the move function, operator, source
        // document and target location. The transport device is copied only when set.
        WmsDokladInst wmsPodkladInst = (WmsDokladInst)NrsInstance.GetInstance(22264);
        wmsPodkladInst.SetFolder(22163);
        wmsPodkladInst.Reset();
        int wmsFunkcePresun = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "funkce_pro_presun", "0"));
        if (wmsFunkcePresun == 0)
            Message.Error("GatWMS022112"); // Nenastavena funkce pro presun

        wmsPodkladInst.DataContainer.SetRelation(wmsPodkladInst.Master, 0, "wms_funkce", wmsFunkcePresun);
        wmsPodkladInst.DataContainer.SetRelation(wmsPodkladInst.Master, 0, "operator", operator2);
        wmsPodkladInst.DataContainer.SetRelation(wmsPodkladInst.Master, 0, "podklad", podklad);

        int prepravniZarizeni = wmsDokladInst.Master.GetItemInt32(0, "prepravni_zarizeni", 0);
        if (prepravniZarizeni > 0)
            wmsPodkladInst.DataContainer.SetRelation(wmsPodkladInst.Master, 0, "prepravni_zarizeni", prepravniZarizeni);
        wmsPodkladInst.DataContainer.SetRelation(wmsPodkladInst.Master, 0, "umisteni_2", umisteni);
        wmsPodkladInst.Update();

        // The new document, not the processed one, is returned as the result.
        ResultSetClass = 22264;
        ResultSet.Add(wmsPodkladInst.RecordNumber);
    }

    /// <summary>
    /// Odpojení zakázky...
    /// </summary>
    /// <param name="wmsDokladInst"></param>
    private void _RealizaceDokladu_22013(WmsDokladInst wmsDokladInst)
    {
        // Same inputs as linking, with umisteni_2 serving as the unlink location.
        int podklad = wmsDokladInst.Master.GetItemInt32(0, "podklad", 0);
        int operator2 = wmsDokladInst.Master.GetItemInt32(0, "operator", 0);
        int umisteniOdpojeni = wmsDokladInst.Master.GetItemInt32(0, "umisteni_2", 0);
        int wmsFunkce = wmsDokladInst.Master.GetItemInt32(0, "wms_funkce", 0);

        if (podklad == 0)
            Message.Error("GatWMS022092"); // Nenastaven podklad
        if (operator2 == 0)
            Message.Error("GatWMS022010"); // Nevybran operator
        if (umisteniOdpojeni == 0)
            Message.Error("GatWMS022114"); // Nenastaveno umisteni

        IWhdInst podkladInst = (IWhdInst)NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad));
        podkladInst.Retrieve(podklad);

        Int32Array rel;
        int relCount = podkladInst.MasterRelations.GetRelations(22688, RelationSide.B, out rel);

        // Unlinking requires at least one relation 22688 link. The operator is then added through
        // relation 22689; the 22688 link itself is left as it is.
        if (relCount==0)
            Message.Error("GatWMS022116"); // Soustruznik neni prirazeny k podkladu, odpojeni nelze provest
        
        podkladInst.MasterRelations.AddRelation(22689, operator2, RelationSide.B);
        podkladInst.Update();

        // As in linking, a new WMS document in folder 22163 is created for the move and returned
        // as the result.
        WmsDokladInst wmsPodkladInst = (WmsDokladInst)NrsInstance.GetInstance(22264);
        wmsPodkladInst.SetFolder(22163);
        wmsPodkladInst.Reset();
        int wmsFunkcePresun = Convert.ToInt32(WmsFunkceInst.GetParametr(wmsFunkce, "funkce_pro_presun", "0"));
        if (wmsFunkcePresun == 0)
            Message.Error("GatWMS022112"); // Nenastavena funkce pro presun

        wmsPodkladInst.DataContainer.SetRelation(wmsPodkladInst.Master, 0, "wms_funkce", wmsFunkcePresun);
        wmsPodkladInst.DataContainer.SetRelation(wmsPodkladInst.Master, 0, "operator", operator2);
        wmsPodkladInst.DataContainer.SetRelation(wmsPodkladInst.Master, 0, "podklad", podklad);

        int prepravniZarizeni = wmsDokladInst.Master.GetItemInt32(0, "prepravni_zarizeni", 0);
        if (prepravniZarizeni > 0)
            wmsPodkladInst.DataContainer.SetRelation(wmsPodkladInst.Master, 0, "prepravni_zarizeni", prepravniZarizeni);
        wmsPodkladInst.DataContainer.SetRelation(wmsPodkladInst.Master, 0, "umisteni_2", umisteniOdpojeni);
        wmsPodkladInst.Update();

        ResultSetClass = 22264;
        ResultSet.Add(wmsPodkladInst.RecordNumber);
    }
}

}
