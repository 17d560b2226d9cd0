/*
 * These tests drive the WMS server jobs through Host. Each test seeds records with Database.Store
 * or Save, relations with AddRelation, and answers to SQL that contains a given text with AddRows.
 * It then runs a job either with Host.Call (by function number, or by class name and method) or
 * with an XML run request through ServiceGateServer.Process. The checks cover saved records,
 * relations, the statements sent and Host.Messages. Host, Database, the store manager and
 * ModalWindows.Answers are static and shared by every test, so the constructor clears them and
 * then adds the module configuration the WmsConfig store reads. Helpers such as Doklad, Polozka,
 * Dokument and Funkce lay data out in the shape the jobs query.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;
using XmlCommunicator;
using Xunit;

namespace WMS.Server.Tests
{
    /// <summary>012's document, plan, position and stock-taking jobs (part A of issue 9) through the host stand-in.</summary>
    public class DokladyJobTestsA
    {
        /// <summary>
        /// The assembly holding GetDataCwl is loaded first so Host knows the WMS jobs. The shared
        /// state is then cleared, and only after that is the configuration row added, so every test
        /// starts with 2 rows per page unless it adds its own configuration rows.
        /// </summary>
        public DokladyJobTestsA()
        {
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            Host.Reset();
            Noris.Stores.Manager.Clear();
            ModalWindows.Answers.Clear();
            Database.AddRows("from lcs.wms_modul_config_22", Konfigurace(2));
        }

        /// <summary>The WMS module configuration (the WmsConfig store reads it): rows loaded per page, the place of goods not found 90, Kardex support.</summary>
        private static Datastore Konfigurace(int nacteneRadky, string podporaKardex = "N")
        {
            // The schema is a list of "name,type" pairs. Rows.Add fills only the first seven
            // columns (empty zone mask, rows per page, three "N" flags, a stock-taking limit of 0,
            // and 90 for the place of goods not found); every later column gets its default.
            // podpora_kardex sits far down the list, so it is set by name afterwards.
            Datastore config = Datastore.CreateDatastore("maska_reference_zony,string,nactene_radky,int,online_inventura,string,oznamovat_zmeny_skladu,string,wms_ukoly,string,"
                + "inventurni_mez,decimal,umisteni_nenalezeno,int,inventura_funkce_1,int,inventura_funkce_2,int,inventura_funkce_3,int,inventura_filtr_2,int,inventura_filtr_3,int,"
                + "interval_zprav_wms,int,sablona_zprav_wms,int,rychle_potvrzovani,string,zamek_ceny,string,podpora_kardex,string,skryvat_kardex_police,string,simulace_kardex,string,"
                + "prihlasovat_kardex_veze,string,kardex_dual_tray,string,sady_vc_od,int,poradac_sarzi,int,poradac_vyrobnich_cisel,int,castecna_shoda_retezcu,string");
            config.Rows.Add("", nacteneRadky, "N", "N", "N", 0m, 90);
            config.SetItem(0, "podpora_kardex", podporaKardex);
            return config;
        }

        /// <summary>
        /// The pairs alternate key and value, e.g. V("misto", 50) gives {misto: 50}. A repeated key
        /// keeps the last value, and an odd count throws when pairs[i + 1] runs past the end.
        /// </summary>
        private static Dictionary<string, object> V(params object[] pairs)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2) values[(string)pairs[i]] = pairs[i + 1];
            return values;
        }

        /// <summary>A WMS function and its standard function, as the WmsFunkce store reads them.</summary>
        private static void Funkce(int funkce, int standardni, string parametry = "<p><f><a>A</a></f></p>") =>
            Database.AddRows("join lcs.wms_funkce_standard_22 s on s.cislo_nonsubjektu = f.standardni_funkce where f.cislo_subjektu = " + funkce,
                "std_fce,int,base_fce,int,parametry,string", new object[] { standardni, standardni, parametry });

        /// <summary>
        /// The related records come back in the order they sit in Database.Relations, and tests
        /// compare that order, as in { 52, 50 }.
        /// </summary>
        private static int[] Related(int relation, int record) =>
            Database.Relations.Where(r => r.Relation == relation && r.Record == record).Select(r => r.Related).ToArray();

        [Fact]
        public void NastaveniImplUmisteni_ReplacesTheDefaultPositionInTheSameWarehouse()
        {
            // Goods 7 is linked to places 51 (warehouse 40) and 52 (warehouse 41). Setting place
            // 50 of warehouse 40 must drop 51, as it is in the same warehouse, keep 52, and add 50
            // after it.
            Database.Store(343, 7, 0, V("reference_subjektu", "K7"));
            Database.Store(414, 50, 0, V("sklad", 40));
            Database.Store(414, 51, 0, V("sklad", 40));
            Database.Store(414, 52, 0, V("sklad", 41));
            Database.AddRelation(2803, 7, 0, 51);
            Database.AddRelation(2803, 7, 0, 52);

            Host.Call(22980, new[] { 7 }, V("misto", 50));

            Assert.Equal(new[] { 52, 50 }, Related(2803, 7));
        }

        [Fact]
        public void NastaveniImplUmisteni_RefusesAPositionWithoutWarehouse_AndTheGoodsCardRefusesAGoodsInTwoZones()
        {
            Database.Store(343, 7, 0, V("reference_subjektu", "K7"));
            // Place 53 has no warehouse, so the job refuses it before linking anything.
            Database.Store(414, 53, 0, V("nazev_subjektu", "bez skladu"));
            Assert.Throws<NrsException>(() => Host.Call(22980, new[] { 7 }, V("misto", 53)));
            Assert.Contains("Error: BelneTia022383", Host.Messages);

            // WmsClassExtenderKmenovaKarta checks the saved card: two zones of one warehouse hold the goods.
            Database.Store(414, 50, 0, V("sklad", 40));
            // The count of 2 answers the goods card's check, so goods 7 sits in two zones of one
            // warehouse. The card extender reports K7 and the link to place 50 is not kept.
            Database.AddRows("from lcs.wms_zona_22 z join lcs.vztahysubjektu vs on vs.cislo_subjektu = z.cislo_subjektu and vs.cislo_vztahu = 23691 where vs.cislo_vztaz_subjektu = 7",
                "pocet,int", new object[] { 2 });
            Host.Call(22980, new[] { 7 }, V("misto", 50));
            Assert.Contains("Error: GatWMS022452 (K7)", Host.Messages);
            Assert.Empty(Related(2803, 7));
        }

        [Fact]
        public void AktualizaceImplUmisteni_SetsEachLineToTheDefaultPositionOfItsGoods()
        {
            Datastore master = Datastore.CreateDatastore("reference_subjektu,string");
            master.Rows.Add("V1");
            Datastore entries = Datastore.CreateDatastore("cislo_objektu,int,cislo_radky,int,sklad,int,zdroj,int,pocet_jednotka,decimal,pocet_real,decimal,umisteni,int");
            entries.Rows.Add(61, 1, 40, 7, 5m, 0m, null);
            entries.Rows.Add(62, 2, 40, 8, 3m, 0m, 99);
            Database.Save(214, 60, 5, master, entries, false);
            // Warehouse 40 defaults to position 55. Goods 7 also has its own default, 50, from the
            // query below, while goods 8 has none.
            Database.Store(151, 40, 0, V("implicitni_umisteni", 55));
            Database.AddRows("where kks.cislo_subjektu = 7 and m.sklad = 40", "pozice,int", new object[] { 50 });

            Host.Call("AktualizaceImplUmisteniCwl", "AktualizaceImplUmisteni", new[] { 60 });

            DataTable saved = Database.Load(214, 60).Entries;
            Assert.Equal(new object[] { 50, 55 }, saved.Rows.Cast<DataRow>().Select(r => r["umisteni"]).ToArray());
            Assert.Equal(new object[] { 5m, 3m }, saved.Rows.Cast<DataRow>().Select(r => r["pocet_jednotka"]).ToArray());
        }

        [Fact]
        public void AktualizaceImplUmisteni_LeavesADocumentWithARealisedLine()
        {
            Datastore master = Datastore.CreateDatastore("reference_subjektu,string");
            master.Rows.Add("V1");
            Datastore entries = Datastore.CreateDatastore("cislo_objektu,int,cislo_radky,int,sklad,int,zdroj,int,pocet_jednotka,decimal,pocet_real,decimal,umisteni,int");
            entries.Rows.Add(61, 1, 40, 7, 5m, 2m, 99);
            Database.Save(214, 60, 5, master, entries, false);

            Host.Call("AktualizaceImplUmisteniCwl", "AktualizaceImplUmisteni", new[] { 60 });

            Assert.Contains("Error: [214/5/60] BelneTia022293 (1)", Host.Messages);
            Assert.Equal(99, Database.Load(214, 60).Entries.Rows[0]["umisteni"]);
        }

        /// <summary>A WMS document (class 22264, folder 22163) with the header values given.</summary>
        private static void Doklad(int record, params object[] values)
        {
            // The header is both stored and answered to the items' SQL read, with the same values,
            // so an item sees the same header whichever way it reads it.
            Database.Store(22264, record, 22163, V(values));
            // The items read their document's header through SQL (WmsPolozkaInst.SetKontextInfo).
            Datastore row = new Datastore();
            row.InsertRow();
            foreach (KeyValuePair<string, object> value in V(values)) row.SetItem(0, value.Key, value.Value);
            Database.AddRows("from lcs.wms_doklad_22 d where d.cislo_nonsubjektu = " + record, row);
        }

        /// <summary>A document with entries: the header values and entry rows of the columns given.</summary>
        private static void Dokument(int classNumber, int record, int folder, string columns, params object[][] rows)
        {
            // The header reference is "D" plus the record, e.g. "D70"; each object array becomes
            // one entry row in the column order given.
            Datastore master = Datastore.CreateDatastore("reference_subjektu,string");
            master.Rows.Add("D" + record);
            Datastore entries = Datastore.CreateDatastore(columns);
            foreach (object[] row in rows) entries.Rows.Add(row);
            Database.Save(classNumber, record, folder, master, entries, false);
        }

        [Fact]
        public void AktualizacePlanuWms_PlansTheRestOfEachSourceLineToTheTargetPosition()
        {
            // Function 900 uses standard function 22010 and plans by dimension "S". Document 5
            // plans source 70 into target position 55.
            Funkce(900, 22010, "<p><f><planovat_podle_dimenze>S</planovat_podle_dimenze></f></p>");
            Doklad(5, "wms_funkce", 900, "stav", "Z", "sklad", 40, "podklad", 70, "operator", 7, "umisteni_2", 55);
            Dokument(211, 70, 3, "cislo_objektu,int,cislo_radky,int,zdroj,int,sklad,int,jednotka,int,pocet,decimal", new object[] { 71, 1, 8, 40, 3, 10m });
            Database.Store(343, 8, 0, V("typ_kmen_karta", "Z"));
            // Four of the source line's 10 pieces are already planned, so the job has to plan the
            // remaining 10 − 4 = 6.
            Database.AddRows("select sum(pocet_plan-isnull(pocet_nenalezeno,0)) from lcs.wms_polozka_22 where podklad_polozka=71", "pocet,decimal", new object[] { 4m });
            Database.AddRows("select * from lcs.stav_skladu where zdroj", "zdroj,int,sklad,int", new object[] { 8, 40 });

            NrsCowley cowley = Host.Call(22585, new[] { 5 }, folderNumber: 22163);

            int polozka = Assert.Single(cowley.ResultSet);
            DataTable item = Database.Load(22265, polozka).Master;
            Assert.Equal(new object[] { 5, 71, 8, 55, 6m, "P" }, new[] { "wms_doklad", "podklad_polozka", "zdroj", "umisteni_2", "pocet_plan", "typ" }.Select(c => item.Rows[0][c]).ToArray());
        }

        [Fact]
        public void AktualizacePlanuWms_IsOnlyForPlannedMoves()
        {
            // Standard function 22001 is not a planned move, so the job refuses document 5 before
            // touching its data.
            Funkce(901, 22001);
            Doklad(5, "wms_funkce", 901, "stav", "Z");
            Assert.Throws<NrsException>(() => Host.Call(22585, new[] { 5 }, folderNumber: 22163));
            Assert.Contains(Host.Messages, m => m.StartsWith("Error: BelneTia022012"));
        }

        /// <summary>A WMS item (class 22265, folder 22164) with the header values given.</summary>
        private static void Polozka(int record, params object[] values) => Database.Store(22265, record, 22164, V(values));

        [Fact]
        public void Delete_DeletesTheItemsNotYetHandled()
        {
            // Both items are still in state "Z", so the job deletes both.
            Funkce(900, 22008);
            Doklad(5, "wms_funkce", 900, "stav", "Z", "sklad", 40, "operator", 7);
            Polozka(31, "wms_doklad", 5, "stav", "Z", "typ", "P", "sklad", 40);
            Polozka(32, "wms_doklad", 5, "stav", "Z", "typ", "P", "sklad", 40);

            Host.Call("DeleteCwl", "Delete", new[] { 31, 32 });

            Assert.Null(Database.Load(22265, 31));
            Assert.Null(Database.Load(22265, 32));
        }

        [Fact]
        public void Delete_KeepsEveryItemWhenOneIsHandled()
        {
            Funkce(900, 22008);
            Doklad(5, "wms_funkce", 900, "stav", "Z", "sklad", 40, "operator", 7);
            Polozka(31, "wms_doklad", 5, "stav", "Z", "typ", "P", "sklad", 40);
            // Item 32 is in state "R". The error names it, and item 31 must survive too, so the
            // state check covers every item before any deletion.
            Polozka(32, "wms_doklad", 5, "stav", "R", "typ", "P", "sklad", 40);

            Host.Call("DeleteCwl", "Delete", new[] { 31, 32 });

            Assert.Contains("Error: [22265/0/32] GatWMS022194 (R)", Host.Messages);
            Assert.NotNull(Database.Load(22265, 31));
        }

        [Fact]
        public void DoplnInventurniNalezy_AddsTheFoundGoodsAndPositionsToTheStockTaking()
        {
            Database.Store(455, 80, 0, V("aktualni", "A", "stav", "N"));
            // Round 2 found goods 8 at place 50 and goods 9 at place 51; the job must add one line
            // for each.
            Database.AddRows("where wd.kolo = 2 and wd.podklad = 80", "zdroj,int,umisteni,int", new object[] { 8, 50 }, new object[] { 9, 51 });

            Host.Call("DoplnInventurniNalezyCwl", "DoplnInventurniNalezy", new[] { 80 }, V("kolo_inventury", 2));

            DataTable entries = Database.Load(455, 80).Entries;
            // Each added line has a counted quantity of 0 and vznik 1, in the order the rows came.
            Assert.Equal(new[] { "8 50 0 1", "9 51 0 1" }, entries.Rows.Cast<DataRow>().Select(r => r["zdroj"] + " " + r["umisteni"] + " " + r["pocet"] + " " + r["vznik"]).ToArray());
        }

        [Fact]
        public void DoplnInventurniNalezy_RefusesAnApprovedStockTaking()
        {
            // Stock-taking 80 is in state "S". The job must refuse it and add no line, even though
            // round 1 has a finding ready.
            Database.Store(455, 80, 0, V("aktualni", "A", "stav", "S"));
            Database.AddRows("where wd.kolo = 1 and wd.podklad = 80", "zdroj,int,umisteni,int", new object[] { 8, 50 });

            Assert.Throws<NrsException>(() => Host.Call("DoplnInventurniNalezyCwl", "DoplnInventurniNalezy", new[] { 80 }));

            Assert.Contains("Error: LCSWH003867", Host.Messages);
            Assert.Empty(Database.Load(455, 80).Entries.Rows);
        }

        [Fact]
        public void DoplneniPozic_OpensTheReplenishmentPage()
        {
            // The job runs with no records and only opens a browse, checked through the message
            // showing class 0 and folder 7.
            Host.Call("DoplneniPozicCwl", "DoplneniPozic", folderNumber: 7);

            Assert.Contains(Host.Messages, m => m.StartsWith("Browse: class 0 folder 7"));
        }

        [Fact]
        public void EditacePolozkyWms_SetsTheNewPlanAndPositionAndDropsTheSplitOffItems()
        {
            Funkce(900, 22010);
            Doklad(5, "wms_funkce", 900, "stav", "Z", "sklad", 40, "operator", 7);
            // Item 31 has 3 pieces done and 2 not found, with a plan of 8. A new plan of 5 equals
            // 3 + 2 and so is still allowed.
            Polozka(31, "wms_doklad", 5, "stav", "Z", "typ", "P", "sklad", 40, "operator", 7, "pocet", 3m, "pocet_nenalezeno", 2m, "pocet_plan", 8m, "umisteni_1", 50, "umisteni_2", 55);
            Polozka(36, "wms_doklad", 5, "stav", "Z", "typ", "P", "sklad", 40, "operator", 7);
            // Relation 22683 ties item 31 to item 36, which was split off from it; the edit is
            // expected to delete 36.
            Database.AddRows("and vs.cislo_vztahu = 22683 and vs.cislo_subjektu =31", "cislo_vztaz_subjektu,int", new object[] { 36 });

            Host.Call(22265, "EditacePolozkyWms", new[] { 31 }, V("mnozstvi", 5m, "pozice", 51), null, 22164);

            DataTable item = Database.Load(22265, 31).Master;
            Assert.Equal(new object[] { 5m, 51 }, new[] { item.Rows[0]["pocet_plan"], item.Rows[0]["umisteni_1"] });
            Assert.Null(Database.Load(22265, 36));
        }

        [Fact]
        public void EditacePolozkyWms_RefusesAQuantityBelowWhatIsFound_AndAnItemOtherThanPlanned()
        {
            Polozka(31, "stav", "Z", "typ", "P", "pocet", 3m, "pocet_nenalezeno", 2m, "pocet_plan", 8m, "umisteni_1", 50);
            // A plan of 4 is below the 3 + 2 = 5 already handled, so it is refused.
            Assert.Throws<NrsException>(() => Host.Call(22265, "EditacePolozkyWms", new[] { 31 }, V("mnozstvi", 4m), null, 22164));
            Assert.Contains("Error: GatWMS022035", Host.Messages);

            // Item 32 is of type "I" rather than "P", so the edit refuses it before looking at the
            // quantity.
            Polozka(32, "stav", "Z", "typ", "I");
            Assert.Throws<NrsException>(() => Host.Call(22265, "EditacePolozkyWms", new[] { 32 }, V("mnozstvi", 4m), null, 22164));
            Assert.Contains(Host.Messages, m => m.StartsWith("Error: GatWMS022030"));
        }

        [Fact]
        public void GenerujKontrolniDoklad_MakesOneCheckItemPerGoodsOfTheSelectedStockDocuments()
        {
            Noris.Srv.gCache.UserNumber = 7;
            // The job finds its WMS function by standard function 22120, which gives 910; Funkce
            // then supplies 910's settings.
            Database.AddRows("select cislo_subjektu from lcs.wms_funkce_22 where standardni_funkce = 22120", "cislo_subjektu,int", new object[] { 910 });
            Funkce(910, 22120);
            // Only one warehouse (40) is returned, so the stock documents may share one check
            // document.
            Database.AddRows("SELECT DISTINCT p.sklad FROM lcs.sk_polozka p WHERE p.cislo_subjektu in (61,62)", "sklad,int", new object[] { 40 });
            Database.AddRows("SELECT p.cislo_subjektu, p.cislo_objektu, p.zdroj, p.pocet FROM lcs.sk_polozka p WHERE p.cislo_subjektu in (61,62)", "cislo_subjektu,int,cislo_objektu,int,zdroj,int,pocet,decimal",
                new object[] { 61, 611, 8, 2m }, new object[] { 61, 612, 9, 1m }, new object[] { 62, 621, 8, 3.5m });
            // The items read the new document (record 1, the stand-in's next number) through SQL.
            Database.AddRows("from lcs.wms_doklad_22 d where d.cislo_nonsubjektu = 1", "stav,string,wms_funkce,int,sklad,int,operator,int", new object[] { "Z", 910, 40, 7 });

            NrsCowley cowley = Host.Call("GenerujKontrolniDokladCwl", "GenerujKontrolniDoklad", new[] { 61, 62 });

            int doklad = Assert.Single(cowley.ResultSet);
            Assert.Equal(new object[] { 910, 7, 40 }, new[] { "wms_funkce", "operator", "sklad" }.Select(c => Database.Load(22264, doklad).Master.Rows[0][c]).ToArray());
            Assert.Equal(new[] { 61, 62 }, Related(23008, doklad).OrderBy(r => r).ToArray());
            // The quantity is formatted with the invariant culture so the expected "5.5" does not
            // depend on the machine's decimal separator.
            Assert.Equal(new[] { "8 I 5.5", "9 I 1" }, Database.Records.Where(r => r.ClassNumber == 22265).Select(r => r.Master.Rows[0])
                .Select(r => r["zdroj"] + " " + r["typ"] + " " + ((decimal)r["pocet_plan"]).ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray());
            Assert.Contains(Database.Statements, q => q.StartsWith("insert lcs.objektsubjekt (cislo_vztahu, cislo_subjektu, cislo_dokladu, cislo_objektu) values (23559") && q.EndsWith(", 62, 621)"));
        }

        [Fact]
        public void GenerujKontrolniDoklad_RefusesStockDocumentsOfTwoWarehouses()
        {
            Database.AddRows("select cislo_subjektu from lcs.wms_funkce_22 where standardni_funkce = 22120", "cislo_subjektu,int", new object[] { 910 });
            Funkce(910, 22120);
            // Two warehouses come back, so the job refuses and creates no check document at all.
            Database.AddRows("SELECT DISTINCT p.sklad FROM lcs.sk_polozka p WHERE p.cislo_subjektu in (61,62)", "sklad,int", new object[] { 40 }, new object[] { 41 });

            Assert.Throws<NrsException>(() => Host.Call("GenerujKontrolniDokladCwl", "GenerujKontrolniDoklad", new[] { 61, 62 }));

            Assert.Contains("Error: GatWMS023331", Host.Messages);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 22264);
        }

        [Fact]
        public void GenerujPolozkyWms_MakesAnItemOfEachLineOfTheSourceDocument()
        {
            Funkce(900, 22001);
            Doklad(5, "wms_funkce", 900, "stav", "Z", "sklad", 40, "operator", 7, "podklad", 70);
            Dokument(211, 70, 3, "cislo_objektu,int,cislo_radky,int,zdroj,int,sklad,int,jednotka,int,pocet,decimal,pocet_jednotka,decimal",
                new object[] { 71, 1, 8, 40, 3, 10m, 10m }, new object[] { 72, 2, 9, 40, 3, 4m, 4m });
            // Each item pairs itself with the source line that still lacks its quantity.
            Database.AddRows("p.zdroj= 8 and p.cislo_subjektu = 70", "objekt,int,zbyva_1,decimal,zbyva_2,decimal", new object[] { 71, 10m, 0m });
            Database.AddRows("p.zdroj= 9 and p.cislo_subjektu = 70", "objekt,int,zbyva_1,decimal,zbyva_2,decimal", new object[] { 72, 4m, 0m });

            NrsCowley cowley = Host.Call(22264, "GenerujPolozkyWms", new[] { 5 }, null, null, 22163);

            Assert.Equal(new[] { "5 71 8 10", "5 72 9 4" }, cowley.ResultSet.Select(p => Database.Load(22265, p).Master.Rows[0])
                .Select(r => r["wms_doklad"] + " " + r["podklad_polozka"] + " " + r["zdroj"] + " " + r["pocet"]).ToArray());
        }

        [Fact]
        public void GenerujPolozkyWms_GeneratesOnlyOnce_AndNotForEveryFunction()
        {
            Funkce(900, 22001);
            Doklad(5, "wms_funkce", 900, "stav", "Z", "sklad", 40, "operator", 7, "podklad", 70);
            // An existing item (31) on document 5 means its items were already generated, so a
            // second run is refused with the document's prefix.
            Database.AddRows("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad=5", "cislo_nonsubjektu,int", new object[] { 31 });
            Assert.Throws<NrsException>(() => Host.Call(22264, "GenerujPolozkyWms", new[] { 5 }, null, null, 22163));
            Assert.Contains("Error: [22264/22163/5] GatWMS022051", Host.Messages);

            // Standard function 22010 is not one this job serves, so document 6 is refused as
            // well.
            Funkce(901, 22010);
            Doklad(6, "wms_funkce", 901, "stav", "Z");
            Assert.Throws<NrsException>(() => Host.Call(22264, "GenerujPolozkyWms", new[] { 6 }, null, null, 22163));
            Assert.Contains(Host.Messages, m => m.StartsWith("Error: GatWMS022052"));
        }

        [Fact]
        public void GenerujPolozkyZRozpadu_MakesAnItemOfTheStockAtThePositionChecked()
        {
            Funkce(900, 22008);
            Doklad(5, "wms_funkce", 900, "stav", "Z", "sklad", 40, "operator", 7, "umisteni_1", 50);
            // The stock at warehouse 40 and position 50 answers with breakdown 91 and 4 pieces;
            // the two queries after it resolve breakdown 91 to goods 8, warehouse 40 and position
            // 50.
            Database.AddRows("where sklad=40 and isnull(umisteni,0)=50", "rozpad,int,pocet_stav,decimal", new object[] { 91, 4m });
            Database.AddRows("from lcs.stav_sk_rozpad where cislo_nonsubjektu = @rozpad", "zdroj,int,sklad,int", new object[] { 8, 40 });
            Database.AddRows("from lcs.stav_skladu_rozpad where cislo_nonsubjektu = @rozpad", "umisteni,int", new object[] { 50 });
            Database.AddRows("select r.cislo_nonsubjektu rozpad, r.pocet_stav from lcs.stav_sk_rozpad r where r.sklad=@sklad", "rozpad,int,pocet_stav,decimal", new object[] { 91, 4m });

            NrsCowley cowley = Host.Call(22264, "GenerujPolozkyZRozpadu", new[] { 5 }, null, null, 22163);

            // The single item must carry document 5, goods 8, warehouse 40, breakdown 91 and
            // quantity 4.
            DataRow item = Database.Load(22265, Assert.Single(cowley.ResultSet)).Master.Rows[0];
            Assert.Equal(new object[] { 5, 8, 40, 91, 4m }, new[] { "wms_doklad", "zdroj", "sklad", "rozpad", "pocet" }.Select(c => item[c]).ToArray());
        }

        [Fact]
        public void GenerujPolozkyZRozpadu_NeedsAPosition_AndWarnsOfAnEmptyOne()
        {
            // Document 5 has no umisteni_1, so the job throws before any query.
            Doklad(5, "stav", "Z", "sklad", 40);
            Assert.Throws<NrsException>(() => Host.Call(22264, "GenerujPolozkyZRozpadu", new[] { 5 }, null, null, 22163));
            Assert.Contains("Error: GatWMS022053", Host.Messages);

            Doklad(6, "stav", "Z", "sklad", 40, "umisteni_1", 50);
            // Document 6 has a position, but no stock rows are answered for it. The result is a
            // warning and an empty result set, not an error.
            NrsCowley cowley = Host.Call(22264, "GenerujPolozkyZRozpadu", new[] { 6 }, null, null, 22163);
            Assert.Contains("Warning: [22264/22163/6] GatWMS022054", Host.Messages);
            Assert.Empty(cowley.ResultSet);
        }

        [Fact]
        public void GetStoredSelectData_RunsTheFunctionsStoredSelectWithTheCallersValues()
        {
            // The stored select has a :sklad placeholder. With 40 in the "params" table, the job
            // must send the text ending in sklad = 40, which is the query answered below.
            Funkce(900, 22001, "<p><f><select_1>SELECT zdroj, pocet FROM lcs.stav_skladu WHERE sklad = :sklad</select_1></f></p>");
            Database.AddRows("SELECT zdroj, pocet FROM lcs.stav_skladu WHERE sklad = 40", "zdroj,int,pocet,decimal", new object[] { 8, 3m });
            Datastore parameters = Datastore.CreateDatastore("sklad,int");
            parameters.TableName = "params";
            parameters.Rows.Add(40);

            NrsCowley cowley = Host.Call("GetStoredSelectDataCwl", "GetStoredSelectData", new[] { 900 }, V("id_selectu", "select_1"), new[] { parameters });

            // The first output row holds exactly the answered row: goods 8 and 3 pieces.
            Assert.Equal(new object[] { 8, 3m }, cowley.OutputParams.Rows[0].ItemArray);
        }

        [Fact]
        public void GetStoredSelectData_RefusesASelectTheFunctionDoesNotHold()
        {
            // The default parameters of function 900 hold no select_3, so asking for it fails,
            // with the function's record in the message prefix.
            Funkce(900, 22001);

            Assert.Throws<NrsException>(() => Host.Call("GetStoredSelectDataCwl", "GetStoredSelectData", new[] { 900 }, V("id_selectu", "select_3")));

            Assert.Contains(Host.Messages, m => m.StartsWith("Error: [22257/0/900] GatWMS022175 (select_3)"));
        }

        /// <summary>
        /// The table name is set along with the rows because the calls below pass these tables
        /// under names such as "params", "rowFilter" and "StaticRelations".
        /// </summary>
        private static DataTable Tabulka(string name, string columns, params object[][] rows)
        {
            Datastore table = Datastore.CreateDatastore(columns);
            table.TableName = name;
            foreach (object[] row in rows) table.Rows.Add(row);
            return table;
        }

        [Fact]
        public void InsertUpdate_MakesTheWmsDocumentTheClientSends()
        {
            Funkce(900, 22001);
            // The client's Globals.InsertUpdateDokladWMS: RUN FUNCTIONID=22985 CLASSID=22264.
            XMLRunArgs args = new XMLRunArgs(22985, 22264)
            {
                UserData =
                {
                    Tabulka("StaticRelations", "name,string,value,int,trigger_item_changed,boolean", new object[] { "wms_funkce", 900, true }, new object[] { "operator", 7, true }, new object[] { "sklad", 40, true }),
                    Tabulka("DynamicRelations", "number,int,value,int,side,string", new object[] { 23008, 70, "L" }),
                    Tabulka("Attributes", "name,string,value,string,trigger_item_changed,boolean", new object[] { "string_1", "A-12", false })
                }
            };

            // The request is turned into XML and read back through ServiceGateServer, so the test
            // also covers how the arguments travel.
            XmlResult result = new XmlResult(ServiceGateServer.Process(new XmlRun(args).GetXML()));

            Assert.Equal(XmlResult.ResultState.SUCCESS, result.STATE);
            // Exactly one record is expected to be created. It must hold the three relations and
            // the attribute, and carry relation 23008 to record 70.
            int doklad = System.Convert.ToInt32(Assert.Single(result.ResultedRecords.Cast<object>()));
            Assert.Equal(new object[] { 900, 7, 40, "A-12" }, new[] { "wms_funkce", "operator", "sklad", "string_1" }.Select(c => Database.Load(22264, doklad).Master.Rows[0][c]).ToArray());
            Assert.Equal(new[] { 70 }, Related(23008, doklad));
        }

        [Fact]
        public void InsertUpdate_ReportsAnItemItCouldNotSave()
        {
            Funkce(900, 22001);
            // The document is in state "R", so saving its item 31 is expected to fail inside the
            // request.
            Doklad(5, "wms_funkce", 900, "stav", "R", "sklad", 40, "operator", 7);
            Polozka(31, "wms_doklad", 5, "stav", "Z", "typ", "P", "sklad", 40, "operator", 7, "pocet", 1m);
            XMLRunArgs args = new XMLRunArgs(22982, 22265) { SubjectID = { 31 }, UserData = { Tabulka("Attributes", "name,string,value,string,trigger_item_changed,boolean", new object[] { "string_1", "A-12", false }) } };

            XmlResult result = new XmlResult(ServiceGateServer.Process(new XmlRun(args).GetXML()));

            // The request is not a success. The info message must wrap the item's own error, and
            // string_1 must never reach the saved item.
            Assert.NotEqual(XmlResult.ResultState.SUCCESS, result.STATE);
            Assert.Contains(Host.Messages, m => m.StartsWith("Info: GatWMS022276") && m.Contains("GatWMS022195"));
            Assert.False(Database.Load(22265, 31).Master.Columns.Contains("string_1"));
        }

        [Fact]
        public void InventuraPlanuWms_HandsTheClientTheNextItemToCountFromItsStarter()
        {
            Funkce(900, 22018);
            Doklad(5, "wms_funkce", 900, "stav", "Z");
            // The answered row gives 34 as the next "Q" item still in state "Z" that comes after
            // starter 33 on document 5.
            Database.AddRows("lcs.wms_polozka_22 s on s.cislo_nonsubjektu = 33 and s.poradi_1 <= p.poradi_1 where p.typ = 'Q' and p.stav = 'Z' and p.wms_doklad=5", "cislo_nonsubjektu,int", new object[] { 34 });
            // The client's F22018: RUN FUNCTIONID=22599 with the item it stands on as "starter".
            XMLRunArgs args = new XMLRunArgs(22599, 22264) { SubjectID = { 5 }, UserData = { Tabulka("params", "starter,int", new object[] { 33 }) } };

            XmlResult result = new XmlResult(ServiceGateServer.Process(new XmlRun(args).GetXML()));

            Assert.Equal(XmlResult.ResultState.SUCCESS, result.STATE);
            Assert.Equal(34, System.Convert.ToInt32(Assert.Single(result.ResultedRecords.Cast<object>())));
        }

        [Fact]
        public void InventuraPlanuWms_WarnsWhenNothingIsLeft_AndServesOnlyStockTakingOfGoods()
        {
            Funkce(900, 22018);
            Doklad(5, "wms_funkce", 900, "stav", "Z");
            // No next item is answered, so the job warns with the document's prefix and returns
            // nothing.
            NrsCowley cowley = Host.Call(22599, new[] { 5 }, folderNumber: 22163);
            Assert.Contains("Warning: [22264/22163/5] BelneTia022069", Host.Messages);
            Assert.Empty(cowley.ResultSet);

            // Standard function 22010 is not a stock-taking of goods, so document 6 is refused.
            Funkce(901, 22010);
            Doklad(6, "wms_funkce", 901, "stav", "Z");
            Assert.Throws<NrsException>(() => Host.Call(22599, new[] { 6 }, folderNumber: 22163));
            Assert.Contains(Host.Messages, m => m.StartsWith("Error: BelneTia022068"));
        }

        [Fact]
        public void KontrolaZboziImplPozice_MakesACheckOfEachStockAtItsDefaultPosition()
        {
            Funkce(900, 22015);
            // The function's name is stored so that the stock-taking can be checked against it: it
            // must take the name "Kontrola zboží".
            Database.Store(22257, 900, 0, V("nazev_subjektu", "Kontrola zboží"));
            Database.AddRows("WHERE ss.cislo_nonsubjektu = 101", "zdroj,int,sklad,int,pozice,int,operator,int", new object[] { 8, 40, 50, 7 });
            Database.AddRows("WHERE ss.cislo_nonsubjektu = 102", "zdroj,int,sklad,int,pozice,int,operator,int", new object[] { 9, 40, 51, 6 });

            // With operator assignment "I", each document takes the operator of its own stock row:
            // 7 for goods 8 and 6 for goods 9.
            NrsCowley cowley = Host.Call("KontrolaZboziImplPoziceCwl", "KontrolaZboziImplPozice", new[] { 101, 102 }, V("wms_funkce", 900, "prirazeni_operatora", "I"));

            int inventura = Assert.Single(cowley.ResultSet);
            Assert.Equal("Kontrola zboží", Database.Load(22685, inventura).Master.Rows[0]["nazev_subjektu"]);
            // Relation 25042 links each new document to the one stock-taking. Each document
            // carries the function, warehouse, goods, default position and operator of its stock
            // row.
            Assert.Equal(new[] { "900 40 8 50 7", "900 40 9 51 6" }, Database.Relations.Where(r => r.Relation == 25042 && r.Related == inventura)
                .Select(r => Database.Load(22264, r.Record).Master.Rows[0]).Select(d => d["wms_funkce"] + " " + d["sklad"] + " " + d["zdroj"] + " " + d["umisteni_1"] + " " + d["operator"]).ToArray());
        }

        [Fact]
        public void KontrolaZboziImplPozice_MakesNothingWhenAGoodsHasNoSingleDefaultPosition_OrTheOperatorIsMissing()
        {
            Funkce(900, 22015);
            Database.AddRows("WHERE ss.cislo_nonsubjektu = 101", "zdroj,int,sklad,int,pozice,int,operator,int", new object[] { 8, 40, 50, 7 });
            // Goods 9 comes back with two default positions (51 and 52). That is refused with a
            // message about its stock card, and no document and no stock-taking is kept, not even
            // for goods 8.
            Database.AddRows("WHERE ss.cislo_nonsubjektu = 102", "zdroj,int,sklad,int,pozice,int,operator,int", new object[] { 9, 40, 51, 6 }, new object[] { 9, 40, 52, 6 });
            Host.Call("KontrolaZboziImplPoziceCwl", "KontrolaZboziImplPozice", new[] { 101, 102 }, V("wms_funkce", 900, "prirazeni_operatora", "I"));
            Assert.Contains(Host.Messages, m => m.StartsWith("Error: [343/0/9] Kmenová karta"));
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 22264 || r.ClassNumber == 22685);

            // Assignment "E" with no operator given fails outright.
            Assert.Throws<NrsException>(() => Host.Call("KontrolaZboziImplPoziceCwl", "KontrolaZboziImplPozice", new[] { 101 }, V("wms_funkce", 900, "prirazeni_operatora", "E")));
            Assert.Contains("Error: GatWMS023387", Host.Messages);
        }

        [Fact]
        public void MekkeKontrolyPriUkonceni_ListsTheSoftChecksTheDocumentFails()
        {
            Doklad(5, "stav", "Z", "sklad", 40);
            // Two soft checks apply to class 22264: 501 with condition 601 and 502 with condition
            // 602, each with its message.
            Database.AddRows("WHERE lcs.iom.cislo_tridy = 22264", "cislo_nonsubjektu,int,filtr_podminka,int,filtr_tvrzeni,int,hlaska,string",
                new object[] { 501, 0, 601, "Chybí přepravce" }, new object[] { 502, 0, 602, "Jiný sklad" });
            Noris.Srv.BigFilter.Register(601, "lcs.wms_doklad_22.zpusob_dopravy is not null");
            Noris.Srv.BigFilter.Register(602, "lcs.wms_doklad_22.sklad = 40");
            // Only condition 602's query returns a row, so only check 501 fails and is listed,
            // prefixed "IOM 501:".
            Database.AddRows("(lcs.wms_doklad_22.sklad = 40)", "pocet,int", new object[] { 1 });

            NrsCowley cowley = Host.Call(22264, "MekkeKontrolyPriUkonceni", new[] { 5 }, null, null, 22163);

            Assert.Equal(new object[] { "IOM 501: Chybí přepravce" }, cowley.OutputParams.Rows.Cast<DataRow>().Select(r => r["hlaska"]).ToArray());
            // The statement sent for condition 601 must be limited to document 5.
            Assert.Contains(Database.Statements, q => q.Contains("(lcs.wms_doklad_22.zpusob_dopravy is not null)") && q.EndsWith("lcs.wms_doklad_22.cislo_nonsubjektu=5"));
        }

        [Fact]
        public void MekkeKontrolyPriUkonceni_ChecksOneDocumentAtATime()
        {
            // Two records are given, so the job refuses before reading either of them.
            Assert.Throws<NrsException>(() => Host.Call(22264, "MekkeKontrolyPriUkonceni", new[] { 5, 6 }, null, null, 22163));

            Assert.Contains("Error: GatWMS022008", Host.Messages);
        }

        [Fact]
        public void NalozeniPlanuWms_LoadsTheFirstBreakdownOfThePlanOntoTheTransport()
        {
            Funkce(900, 22010);
            Doklad(5, "wms_funkce", 900, "stav", "Z", "sklad", 40, "operator", 7, "prepravni_zarizeni", 60);
            Polozka(31, "wms_doklad", 5, "stav", "Z", "typ", "P", "sklad", 40, "operator", 7, "zdroj", 8, "rozpad", 91, "pocet_plan", 3m, "umisteni_1", 50, "umisteni_2", 55);
            // The items still to load are 31 (breakdown 91, 3 left), 32 (breakdown 91, 2 left) and
            // 33 (breakdown 92, 4 left). Only the first breakdown, 91, is taken: 3 + 2 = 5.
            Database.AddRows("from lcs.wms_polozka_22 where typ = 'P' and stav = 'Z' and isnull(pocet_plan,0)-isnull(pocet,0)-isnull(pocet_nenalezeno,0) > 0 and wms_doklad=5",
                "polozka,int,rozpad,int,pocet_zbyva,decimal", new object[] { 31, 91, 3m }, new object[] { 32, 91, 2m }, new object[] { 33, 92, 4m });

            NrsCowley cowley = Host.Call(22264, "NalozeniPlanuWms", new[] { 5 }, null, null, 22163);

            int nalozeni = Assert.Single(cowley.ResultSet);
            DataRow line = Database.Load(22265, nalozeni).Master.Rows[0];
            // The loading item has type "N", targets the document's transport 60 and plans 5
            // pieces; relation 22683 links it to items 31 and 32 but not to 33.
            Assert.Equal(new object[] { "N", 60, 5m }, new[] { line["typ"], line["umisteni_2"], line["pocet_plan"] });
            Assert.Equal(new[] { 31, 32 }, Database.Relations.Where(r => r.Relation == 22683 && r.Related == nalozeni).Select(r => r.Record).ToArray());
        }

        [Fact]
        public void NalozeniPlanu_ReusesAnOpenLoadingLine_AndNeedsATransport()
        {
            Doklad(5, "stav", "Z");
            // An open loading item (40) already exists, so the job hands it back instead of
            // creating another.
            Database.AddRows("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 p where typ = 'N' and stav = 'Z' and wms_doklad=5", "cislo_nonsubjektu,int", new object[] { 40 });
            NrsCowley cowley = Host.Call(22264, "NalozeniPlanu", new[] { 5 }, null, null, 22163);
            Assert.Equal(new[] { 40 }, cowley.ResultSet.ToArray());

            Doklad(6, "stav", "Z");
            // Document 6 has neither an open loading item nor a transport, so it is refused.
            Assert.Throws<NrsException>(() => Host.Call(22264, "NalozeniPlanu", new[] { 6 }, null, null, 22163));
            Assert.Contains("Error: [22264/22163/6] GatWMS022078", Host.Messages);
        }

        /// <summary>GetData as the client's Retrieve calls it: code, warehouse 40 and user 7, with the user data given.</summary>
        private static NrsCowley GetData(string code, params DataTable[] userData) =>
            Host.Call(22684, null, V("code", code, "sklad", 40, "userid", 7), userData.Select(t => (Datastore)t));

        /// <summary>
        /// This returns the last statement that contains the text, or null when none matches; one
        /// test relies on the null.
        /// </summary>
        private static string Sent(string fragment) => Database.Statements.LastOrDefault(q => q.Contains(fragment));

        [Fact]
        public void GetData_FillsTheWarehouseUserAndCallersValuesIntoAFixedSelect()
        {
            Database.AddRows("FROM lcs.wms_modul_22_polozka p", "cislo_radky,int,funkce,int", new object[] { 1, 101 });

            // The params table gives module 30. The menu select must include warehouse 40, user 7
            // and module 30.
            NrsCowley cowley = GetData("create_menu", Tabulka("params", "modul,int", new object[] { 30 }));

            Assert.Equal(101, cowley.OutputParams.Rows[0]["funkce"]);
            string sql = Sent("FROM lcs.wms_modul_22_polozka p");
            Assert.Contains("isnull(os.cislo_subjektu, 40) = 40", sql);
            Assert.Contains("lcs.nf_wms_dostupne_funkce_22 (7)", sql);
            Assert.Contains("p.cislo_subjektu = 30", sql);
        }

        [Fact]
        public void GetData_ReadsThePageAskedFor()
        {
            Database.AddRows("FROM lcs.nf_wms_dostupne_sklady_22(7) sk", "cislo_subjektu,int", new object[] { 40 }, new object[] { 41 }, new object[] { 42 });

            // The configuration reads 2 rows per page, and page 1 is asked for. The select is
            // expected to take TOP 5, and of the three rows answered only the third (42) comes
            // back, with 3 rows counted, lower bound 3, page 1 and last page true.
            NrsCowley cowley = GetData("sklad", Tabulka("params", "page,int", new object[] { 1 }));

            Assert.StartsWith("SELECT TOP 5  sk.cislo_subjektu", Sent("FROM lcs.nf_wms_dostupne_sklady_22(7) sk"));
            Assert.Equal(new object[] { 42 }, cowley.OutputParams.Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
            Assert.Equal(new object[] { 3, 3, 1, true }, new[] { "rows_count", "lower_bound", "page_number", "last_page" }.Select(k => cowley.UserData[k]).ToArray());
        }

        [Fact]
        public void GetData_FiltersTheRowsByWhatTheUserTyped_ExactFirst()
        {
            // The user typed "S0" with no operator. The job is expected to send an exact match
            // first; only the prefix match (like 'S0%') is answered, so S01 and S02 come from that
            // second query.
            DataTable filter = Tabulka("rowFilter", "f_index,int,f_value,string,type,string,f_operator,string", new object[] { 1, "S0", "System.String", "Undefined" });
            Database.AddRows("s.reference_subjektu like 'S0%'", "cislo_subjektu,int,reference,string", new object[] { 40, "S01" }, new object[] { 41, "S02" });

            NrsCowley cowley = GetData("sklad", filter);

            Assert.EndsWith("where s.reference_subjektu ='S0' order by 2", Sent("s.reference_subjektu ='S0'"));
            Assert.Equal(new object[] { "S01", "S02" }, cowley.OutputParams.Rows.Cast<DataRow>().Select(r => r["reference"]).ToArray());
        }

        [Fact]
        public void GetData_SelectSlotsComeFromTheFunctionOrItsStandardFunction_OrAreRefused()
        {
            // select_1 comes from the function's parameters, while select_2 is read from the
            // function's own column with :sklad filled as 40.
            Funkce(900, 22008, "<p><f><select_1>SELECT a FROM t1</select_1></f></p>");
            Database.AddRows("select select_2 from lcs.wms_funkce_22 f", "select_2,string", new object[] { "SELECT b FROM t2 WHERE s = :sklad" });

            GetData("select_1", Tabulka("params", "funkceWMS,int", new object[] { 900 }));
            GetData("select_2", Tabulka("params", "funkceWMS,int", new object[] { 900 }));
            Assert.NotNull(Sent("SELECT a FROM t1"));
            Assert.NotNull(Sent("SELECT b FROM t2 WHERE s = 40"));

            // select_3 is null in the function's column, so it is refused, with no class or folder
            // in the message prefix.
            Database.AddRows("select select_3 from lcs.wms_funkce_22 f", "select_3,string", new object[] { null });
            Assert.Throws<NrsException>(() => GetData("select_3", Tabulka("params", "funkceWMS,int", new object[] { 900 })));
            Assert.Contains("Error: [0/0/900] GatWMS022175 (select_3)", Host.Messages);
        }

        [Fact]
        public void GetData_ListsTheSourceDocumentsOfTheFunctionsStandardFunction()
        {
            // Function 900 names source class 211 and folder 3. The source list must filter on
            // both and on warehouse 40, and skip sources that already have a document of function
            // 900.
            Funkce(900, 22001, "<p><f><podklad>211</podklad><source_folder>3</source_folder></f></p>");

            GetData("podklad", Tabulka("params", "funkceWMS,int", new object[] { 900 }));

            string sql = Sent("FROM lcs.sk_hlavicka h");
            Assert.Contains("AND nf.cislo_tridy = 211 AND h.cislo_poradace = 3 AND h.sklad= 40", sql);
            Assert.Contains("h.stav='0' AND", sql);
            // The statement is lowered before comparing, so this part of the check ignores the
            // case of the SQL text.
            Assert.Contains("not exists (select * from lcs.wms_doklad_22 d where d.podklad =h.cislo_subjektu and d.wms_funkce=900 )", sql.ToLowerInvariant());
        }

        [Fact]
        public void GetData_RefusesSourceDocumentsWithoutAFunctionOrAFolder()
        {
            // Without a function in the params there is nothing to read the source class from, so
            // the call is refused at once.
            Assert.Throws<NrsException>(() => GetData("podklad"));
            Assert.Contains("Error: GatWMS022148", Host.Messages);

            // The function names a source class but no source_folder, which gives a different
            // error.
            Funkce(900, 22001, "<p><f><podklad>211</podklad></f></p>");
            Assert.Throws<NrsException>(() => GetData("podklad", Tabulka("params", "funkceWMS,int", new object[] { 900 })));
            Assert.Contains("Error: GatWMS022149", Host.Messages);
        }

        [Fact]
        public void GetData_ListsTheUsersOpenDocumentsOfTheFunction()
        {
            Funkce(900, 22016);

            // Only documents in state "Z" of function 900, operator 7 and warehouse 40 are listed,
            // ordered by record.
            GetData("rozpracovane", Tabulka("params", "funkceWMS,int", new object[] { 900 }));

            Assert.Contains("WHERE d.stav = 'Z' AND d.wms_funkce = 900 AND d.operator = 7 AND d.sklad = 40 ORDER BY d.cislo_nonsubjektu", Sent("FROM lcs.wms_doklad_22 d"));
        }

        [Fact]
        public void GetData_ListsTheSourceDocumentsToChooseFromWithTheirLock()
        {
            Funkce(900, 22001, "<p><f><podklad>211</podklad><source_folder>3</source_folder></f></p>");

            // The chosen class 211 and the function's folder 3 go into the select. It also shows a
            // lock column and keeps only open lines of warehouse 40.
            GetData("vyber_podkladu", Tabulka("params", "funkceWMS,int,trida,int", new object[] { 900, 211 }));

            string sql = Sent("FROM lcs.sk_hlavicka h JOIN lcs.sk_polozka p");
            Assert.Contains("end as 'Zámek'", sql);
            Assert.Contains("nf.cislo_tridy=211", sql);
            Assert.Contains("WHERE p.typ='1' AND p.stav ='1' AND (p.pocet_rezervace > 0 OR p.splneno='N') AND sklad2.cislo_subjektu = 40 AND h.cislo_poradace= 3", sql);
        }

        [Fact]
        public void GetData_GivesAPositionInfoFunctionThePositionsOfEveryWarehouse()
        {
            // With brat_vsechny_sklady set to "A", the position select must drop the warehouse 40
            // filter.
            Funkce(900, 22004, "<p><f><brat_vsechny_sklady>A</brat_vsechny_sklady></f></p>");

            GetData("get_umisteni", Tabulka("params", "funkceWMS,int", new object[] { 900 }));

            string sql = Sent("FROM lcs.misto m");
            Assert.Contains("s.reference_subjektu as 'GatWMS000005'", sql);
            Assert.DoesNotContain("m.sklad = 40", sql);
        }

        [Fact]
        public void GetData_RefusesAnUnknownCode()
        {
            // An unknown code is refused, with the code quoted in the message.
            Assert.Throws<NrsException>(() => GetData("neznamy_kod"));

            Assert.Contains("Error: GatWMS022055 (neznamy_kod)", Host.Messages);
        }

        [Fact]
        public void GetData_RunsTheSelectASwiftFormHandsIn()
        {
            // F22121 hands its own select (GetDataCwl.GetDatastore) with the values of its parameters.
            Database.AddRows("WHERE sarze.cislo_subjektu = 9", "obal,int", new object[] { 77 });
            KeyValueList keys = new KeyValueList(true);
            keys.Add("podklad", 9);

            // GetDatastore is called directly with a select of the form's own. :podklad is filled
            // with 9 from keys, and the row count comes back through output.
            Datastore result = Noris.Cyvelin.WMS.GetDataCwl.GetDatastore(this, "SELECT p.obal FROM lcs.ixvaria_predpis_obalu_pro_vydej p JOIN lcs.vyrobni_cislo sarze ON sarze.zdroj = p.zdroj WHERE sarze.cislo_subjektu = :podklad", keys, out KeyValueList output);

            Assert.Equal(77, result.Rows[0]["obal"]);
            Assert.Equal(1, output["rows_count"]);
        }

        [Fact]
        public void WmsGenInvMazaniPolozekFE_DropsTheEmptyLinesOfTheGeneratedStockTaking()
        {
            // Stock 101 holds 5 and stock 102 holds 0. The stock-taking keeps only goods 8; the
            // empty line of goods 9 is dropped.
            Database.Store(195, 101, 0, V("sklad", 40, "zdroj", 8, "pocet", 5m));
            Database.Store(195, 102, 0, V("sklad", 40, "zdroj", 9, "pocet", 0m));
            Database.AddRows("SELECT cislo_nonsubjektu FROM lcs.stav_sk WHERE zdroj =9 AND sklad =40", "cislo_nonsubjektu,int", new object[] { 102 });
            // The date answered for goods 9 must be written to stock 102 as its last stock-taking
            // date.
            Database.AddRows("AND ip.zdroj =9 AND ih.sklad =40", "datum,dateTime", new object[] { new System.DateTime(2024, 3, 1) });

            NrsCowley cowley = Host.Call("GenerovaniInventuryCwl", "generuj_inventuru", new[] { 101, 102 });

            DataTable entries = Database.Load(455, Assert.Single(cowley.ResultSet)).Entries;
            Assert.Equal(new object[] { 8 }, entries.Rows.Cast<DataRow>().Select(r => r["zdroj"]).ToArray());
            Assert.Equal(new System.DateTime(2024, 3, 1), Database.Load(195, 102).Master.Rows[0]["datum_posledni_inventury"]);
        }

        [Fact]
        public void WmsGenInvFuncExtender_OffersToMoveTheLoansAtNotFound_AndLooksThemUpWhenAccepted()
        {
            Database.Store(195, 101, 0, V("sklad", 40, "zdroj", 8, "pocet", 5m));
            Database.AddRows("select sk.sledovat_umisteni from lcs.stav_sk ss join lcs.sk_sklad sk on sk.cislo_subjektu=ss.sklad where ss.cislo_nonsubjektu=101", "sledovat_umisteni,string", new object[] { "R" });
            Database.AddRows("select sklad from lcs.stav_sk where cislo_nonsubjektu = 101", "sklad,int", new object[] { 40 });
            Database.AddRows("and um.wms_typ = 'N' and m.sklad = 40", "cislo_subjektu,int", new object[] { 91 });

            // The answers are read in queue order. Answer 1 to the question means nothing is
            // moved, so no statement with pocet_zapujceno > 0 may be sent.
            ModalWindows.Answers.Enqueue(1);
            Host.Call("GenerovaniInventuryCwl", "generuj_inventuru", new[] { 101 });
            Assert.Contains(Host.Messages, m => m.StartsWith("Question: Převést zboží ze zápůjčkového umístění Nenalezeno"));
            Assert.Null(Sent("pocet_zapujceno > 0"));

            // Answer 0 moves the loans. The statement uses place 90, the not-found place from
            // Konfigurace, and warehouse 40.
            ModalWindows.Answers.Enqueue(0);
            Host.Call("GenerovaniInventuryCwl", "generuj_inventuru", new[] { 101 });
            Assert.EndsWith("where pocet_zapujceno > 0 and umisteni=90 and sklad=40", Sent("pocet_zapujceno > 0"));
        }

        /// <summary>
        /// BrowseSkupiny (the group choice that ZahajeniVychystaniCwl and WmsDokladInst open on a double-click): of the two
        /// groups of the document's stock cards the one picked in the host's browse window is taken.
        /// </summary>
        [Fact]
        public void BrowseSkupiny_TakesTheGroupPickedOfTwo()
        {
            // SQL expression record 8 gives the group of class 343 as kks.skupina; the groups of
            // the document's cards are A and B.
            Database.Store(Noris.Cyvelin.Srv.SqlVyrazInst.CisloTridy, 8, 0, V("trida", 343, "vyraz", "kks.skupina"));
            Database.AddRows("AS skupina FROM lcs.kmenova_karta_skladu", "skupina,string", new object[] { "A" }, new object[] { "B" });
            // Answer 1 picks the second row of the browse, so B is taken and the dialog is not
            // cancelled.
            ModalWindows.Answers.Enqueue(1);

            using (Noris.Cyvelin.WMS.BrowseSkupiny dialog = new Noris.Cyvelin.WMS.BrowseSkupiny(8))
            {
                dialog.OmezeniKmenovychKaret.SkladovyDodklad = 90;
                dialog.OpenDialog();

                Assert.Equal(new object[] { false, "B" }, new object[] { dialog.Cancel, dialog.SelectedValue });
            }
            // The document 90 set on OmezeniKmenovychKaret must reach the group select as @doklad.
            Assert.EndsWith("WHERE cislo_subjektu = @doklad) ORDER BY 1  -- @doklad=90", Sent("AS skupina"));
        }

        [Fact]
        public void WmsSchvInvFuncExtender_ClearsTheSurplusOfTheWarehouseOnceApproved()
        {
            // Approving stock-taking 80 sets its state to "S" and then resets the surplus for
            // warehouse 40.
            Database.Store(455, 80, 0, V("sklad", 40, "stav", "N"));

            Host.Call("SchvaleniInventuryCwl", "schval_inventuru", new[] { 80 });

            Assert.Equal("S", Database.Load(455, 80).Master.Rows[0]["stav"]);
            Assert.EndsWith("where r.sklad=40", Sent("update lcs.wms_uda_stav_sk_rozpad_22 set pocet_navic = 0"));
        }

        [Fact]
        public void WmsClassExtenders_NarrowThePickersOfPlacesAndWarehouses()
        {
            NrsInstance misto = NrsInstance.GetInstance(414);
            // The place's warehouse 40 must narrow the zone picker of relation 23690 to zones of
            // that warehouse.
            misto.Master.SetItem(0, "sklad", 40);
            RelationFillEventArgs zona = new RelationFillEventArgs { RelationData = { RelationNumber = 23690 } };
            misto.FillRelation(zona);
            Assert.Equal(new[] { "lcs.wms_zona_22.sklad = 40 (relation 2)" }, zona.Omd.BrowseData.BigFilter.Conditions);

            NrsInstance sklad = NrsInstance.GetInstance(151);
            // The warehouse's picker for relation 22658 is narrowed to folders of class 802.
            RelationFillEventArgs prijem = new RelationFillEventArgs { RelationData = { RelationNumber = 22658 } };
            sklad.FillRelation(prijem);
            Assert.Equal(new[] { "lcs.poradace.cislo_tridy = 802 (relation 6259)" }, prijem.Omd.BrowseData.BigFilter.Conditions);
        }

        [Fact]
        public void WmsUkolInst_TakesWarehouseAndPriorityFromItsSourceDocument()
        {
            Database.Store(211, 70, 3, V("sklad", 40, "priorita", 3));
            // The relation and the attribute are registered for class 211 so the task can find
            // sklad and priorita on its source document.
            Noris.Repo.Relations.Register(211, "sklad", 1);
            Noris.Repo.Attributes.Register(211, "priorita", "Priorita");

            NrsInstance ukol = NrsInstance.GetInstance(22342);
            // Pointing the task at source 70 must copy warehouse 40 and priority 3.
            ukol.DataContainer.SetRelation(ukol.Master, 0, "podklad", 70);

            Assert.Equal(new object[] { 40, 3 }, new[] { ukol.Master.Rows[0]["sklad"], ukol.Master.Rows[0]["priorita"] });
        }

        [Fact]
        public void WmsFunkceInst_IsNamedAfterItsStandardFunction_AndNeedsOne()
        {
            Database.Store(22256, 22001, 0, V("nazev_subjektu", "Příjem zboží"));
            NrsInstance funkce = NrsInstance.GetInstance(22257);
            // A new function starts active ("A"). Without a standard function it cannot be saved.
            funkce.Reset();
            Assert.Equal("A", funkce.Master.Rows[0]["aktivni"]);
            Assert.Throws<NrsException>(() => funkce.Update());
            Assert.Contains("Error: GatWMS022002", Host.Messages);

            // Once standard function 22001 is set, the save goes through and the function takes
            // the standard function's name.
            funkce.DataContainer.SetRelation(funkce.Master, 0, "standardni_funkce", 22001);
            funkce.Update();
            Assert.Equal("Příjem zboží", Database.Load(22257, funkce.RecordNumber).Master.Rows[0]["nazev_subjektu"]);
        }

        [Fact]
        public void WmsFunkceStandardInst_AndWmsModulConfigInst_WindowsOfferNoNewOrDelete()
        {
            // The first menu of both class windows must have every item disabled.
            foreach (int trida in new[] { 22256, 22255 })
                Assert.All(ClassMenu(trida), item => Assert.False(item.Enable));
        }

        private static IEnumerable<Noris.UI.MenuItem> ClassMenu(int trida) => Windows.OpenClassWindow(trida).MenuBar[0].Items;

        [Fact]
        public void WmsModulConfigInst_ReloadsTheConfigurationOnSave_AndHidesTheUnlicensedMessages()
        {
            Database.Store(22255, 1, 0, V("nactene_radky", 50));
            // Before the save, the current configuration holds the 2 rows per page added in the
            // constructor.
            Assert.Equal(2, Noris.Cyvelin.WMS.Stores.WmsConfig.Current.nactene_radky);
            NrsInstance config = NrsInstance.GetInstance(22255);
            config.Retrieve(1);
            // This row answers the configuration reload after the save. Current reading 50
            // afterwards proves that the save reloads it.
            Database.AddRows("select top 1 * from lcs.wms_modul_config_22 order by cislo_nonsubjektu", Konfigurace(50));

            config.Update();
            config.ShowForm();

            Assert.Equal(50, Noris.Cyvelin.WMS.Stores.WmsConfig.Current.nactene_radky);
            // Showing the form hides the two message fields and asks licence questions.
            Assert.Contains("interval_zprav_wms", config.Master.Form.Invisible);
            Assert.Contains("wms_ukoly", config.Master.Form.Invisible);
            Assert.NotEmpty(Host.LicenceQuestions);
        }

        [Fact]
        public void WmsModulConfigInst_RefusesASecondConfiguration()
        {
            // A configuration record already exists, so even Reset for a new one is refused.
            Database.AddRows("select top 1 cislo_nonsubjektu from lcs.wms_modul_config_22", "cislo_nonsubjektu,int", new object[] { 1 });

            Assert.Throws<NrsException>(() => NrsInstance.GetInstance(22255).Reset());

            Assert.Contains("Error: GatWMS022189", Host.Messages);
        }

        [Fact]
        public void WmsModulInst_StartsActive_AndStartsOnlyOneOfItsOwnFunctions()
        {
            NrsInstance modul = NrsInstance.GetInstance(22258);
            modul.Reset();
            Assert.Equal("A", modul.Master.Rows[0]["aktivni"]);

            // Start function 101 is not one of this module's functions, so the save is refused.
            modul.Master.SetItem(0, "spustit_pri_startu", 101);
            Assert.Throws<NrsException>(() => modul.Update());
            Assert.Contains("Error: GatWMS023380", Host.Messages);
        }

        [Fact]
        public void GetData_TellsAPositionIsNoKardexOneWhileTheLiftsFunctionsAreMissing()
        {
            // This configuration turns on Kardex support. Position 50 of warehouse 40 is answered
            // as belonging to lift 5.
            Database.AddRows("select top 1 * from lcs.wms_modul_config_22 order by cislo_nonsubjektu", Konfigurace(2, "A"));
            Database.Store(414, 50, 0, V("sklad", 40));
            Database.AddRows("where vs.cislo_vztahu = 23796 and m.sklad = 40", "kardex_vez,int", new object[] { 5 });

            GetData("je_pozice_kardex", Tabulka("params", "pozice,int", new object[] { 50 }));

            // The lift lookup is sent limited to warehouse 40, but the answer is still the
            // constant 'N', so the position is reported as not a Kardex one.
            Assert.EndsWith("and m.sklad = 40", Sent("select top 1 kp.kardex_vez"));
            Assert.Equal("SELECT 'N' as kardex", Sent("as kardex"));
        }
    }
}
