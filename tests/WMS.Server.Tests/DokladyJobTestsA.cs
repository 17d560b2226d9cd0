using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;

namespace WMS.Server.Tests
{
    /// <summary>012's document, plan, position and stock-taking jobs (part A of issue 9) through the host stand-in.</summary>
    public class DokladyJobTestsA
    {
        public DokladyJobTestsA()
        {
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            Host.Reset();
            Noris.Stores.Manager.Clear();
            Database.AddRows("from lcs.wms_modul_config_22", "maska_reference_zony,string,nactene_radky,int,online_inventura,string,oznamovat_zmeny_skladu,string,wms_ukoly,string,"
                + "inventurni_mez,decimal,umisteni_nenalezeno,int,inventura_funkce_1,int,inventura_funkce_2,int,inventura_funkce_3,int,inventura_filtr_2,int,inventura_filtr_3,int,"
                + "interval_zprav_wms,int,sablona_zprav_wms,int,rychle_potvrzovani,string,zamek_ceny,string,podpora_kardex,string,skryvat_kardex_police,string,simulace_kardex,string,"
                + "prihlasovat_kardex_veze,string,kardex_dual_tray,string,sady_vc_od,int,poradac_sarzi,int,poradac_vyrobnich_cisel,int,castecna_shoda_retezcu,string", new object[] { "", 100, "N" });
        }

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

        private static int[] Related(int relation, int record) =>
            Database.Relations.Where(r => r.Relation == relation && r.Record == record).Select(r => r.Related).ToArray();

        [Fact]
        public void NastaveniImplUmisteni_ReplacesTheDefaultPositionInTheSameWarehouse()
        {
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
            Database.Store(414, 53, 0, V("nazev_subjektu", "bez skladu"));
            Assert.Throws<NrsException>(() => Host.Call(22980, new[] { 7 }, V("misto", 53)));
            Assert.Contains("Error: BelneTia022383", Host.Messages);

            // WmsClassExtenderKmenovaKarta checks the saved card: two zones of one warehouse hold the goods.
            Database.Store(414, 50, 0, V("sklad", 40));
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
            Datastore master = Datastore.CreateDatastore("reference_subjektu,string");
            master.Rows.Add("D" + record);
            Datastore entries = Datastore.CreateDatastore(columns);
            foreach (object[] row in rows) entries.Rows.Add(row);
            Database.Save(classNumber, record, folder, master, entries, false);
        }

        [Fact]
        public void AktualizacePlanuWms_PlansTheRestOfEachSourceLineToTheTargetPosition()
        {
            Funkce(900, 22010, "<p><f><planovat_podle_dimenze>S</planovat_podle_dimenze></f></p>");
            Doklad(5, "wms_funkce", 900, "stav", "Z", "podklad", 70, "operator", 7, "umisteni_2", 55);
            Dokument(211, 70, 3, "cislo_objektu,int,cislo_radky,int,zdroj,int,sklad,int,jednotka,int,pocet,decimal", new object[] { 71, 1, 8, 40, 3, 10m });
            Database.Store(343, 8, 0, V("typ_kmen_karta", "Z"));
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
            Polozka(32, "wms_doklad", 5, "stav", "R", "typ", "P", "sklad", 40);

            Host.Call("DeleteCwl", "Delete", new[] { 31, 32 });

            Assert.Contains("Error: [22265/0/32] GatWMS022194 (R)", Host.Messages);
            Assert.NotNull(Database.Load(22265, 31));
        }

        [Fact]
        public void DoplnInventurniNalezy_AddsTheFoundGoodsAndPositionsToTheStockTaking()
        {
            Database.Store(455, 80, 0, V("aktualni", "A", "stav", "N"));
            Database.AddRows("where wd.kolo = 2 and wd.podklad = 80", "zdroj,int,umisteni,int", new object[] { 8, 50 }, new object[] { 9, 51 });

            Host.Call("DoplnInventurniNalezyCwl", "DoplnInventurniNalezy", new[] { 80 }, V("kolo_inventury", 2));

            DataTable entries = Database.Load(455, 80).Entries;
            Assert.Equal(new[] { "8 50 0 1", "9 51 0 1" }, entries.Rows.Cast<DataRow>().Select(r => r["zdroj"] + " " + r["umisteni"] + " " + r["pocet"] + " " + r["vznik"]).ToArray());
        }

        [Fact]
        public void DoplnInventurniNalezy_RefusesAnApprovedStockTaking()
        {
            Database.Store(455, 80, 0, V("aktualni", "A", "stav", "S"));
            Database.AddRows("where wd.kolo = 1 and wd.podklad = 80", "zdroj,int,umisteni,int", new object[] { 8, 50 });

            Assert.Throws<NrsException>(() => Host.Call("DoplnInventurniNalezyCwl", "DoplnInventurniNalezy", new[] { 80 }));

            Assert.Contains("Error: LCSWH003867", Host.Messages);
            Assert.Empty(Database.Load(455, 80).Entries.Rows);
        }

        [Fact]
        public void DoplneniPozic_OpensTheReplenishmentPage()
        {
            Host.Call("DoplneniPozicCwl", "DoplneniPozic", folderNumber: 7);

            Assert.Contains(Host.Messages, m => m.StartsWith("Browse: class 0 folder 7"));
        }

        [Fact]
        public void EditacePolozkyWms_SetsTheNewPlanAndPositionAndDropsTheSplitOffItems()
        {
            Funkce(900, 22010);
            Doklad(5, "wms_funkce", 900, "stav", "Z", "sklad", 40, "operator", 7);
            Polozka(31, "wms_doklad", 5, "stav", "Z", "typ", "P", "sklad", 40, "operator", 7, "pocet", 3m, "pocet_nenalezeno", 2m, "pocet_plan", 8m, "umisteni_1", 50, "umisteni_2", 55);
            Polozka(36, "wms_doklad", 5, "stav", "Z", "typ", "P", "sklad", 40, "operator", 7);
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
            Assert.Throws<NrsException>(() => Host.Call(22265, "EditacePolozkyWms", new[] { 31 }, V("mnozstvi", 4m), null, 22164));
            Assert.Contains("Error: GatWMS022035", Host.Messages);

            Polozka(32, "stav", "Z", "typ", "I");
            Assert.Throws<NrsException>(() => Host.Call(22265, "EditacePolozkyWms", new[] { 32 }, V("mnozstvi", 4m), null, 22164));
            Assert.Contains(Host.Messages, m => m.StartsWith("Error: GatWMS022030"));
        }
    }
}
