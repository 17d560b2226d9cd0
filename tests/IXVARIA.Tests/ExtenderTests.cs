/*
 * Tests of the module's extensions to warehouse-management behaviour. Each test seeds records and
 * query answers, runs an instance update, a host function or a static Run, and then checks the
 * stored data, the statements sent or the host messages. The constructor resets the host and
 * registers the module configuration and one function row, because the tested code queries both.
 * This gives every test the same baseline. Query answers are matched by a text fragment of the
 * statement, so the fragments here must stay in step with the SQL the tested code builds.
 */
using System.Collections.Generic;
using System.Linq;
using NorisHost;
using Noris.Cyvelin.WMS;
using Noris.Srv;
using Xunit;
using static IXVARIA.Tests.Stand;

namespace IXVARIA.Tests
{
    public class ExtenderTests
    {
        public ExtenderTests()
        {
            Reset();
            // The WMS module configuration: no zone mask, every other setting empty.
            Database.AddRows("from lcs.wms_modul_config_22", "maska_reference_zony,string,oznamovat_zmeny_skladu,string,online_inventura,string,wms_ukoly,string,inventurni_mez,decimal,"
                + "umisteni_nenalezeno,int,inventura_funkce_1,int,inventura_funkce_2,int,inventura_funkce_3,int,inventura_filtr_2,int,inventura_filtr_3,int,interval_zprav_wms,int,sablona_zprav_wms,int,"
                + "rychle_potvrzovani,string,nactene_radky,int,zamek_ceny,string,podpora_kardex,string,skryvat_kardex_police,string,simulace_kardex,string,prihlasovat_kardex_veze,string,"
                + "kardex_dual_tray,string,sady_vc_od,int,poradac_sarzi,int,poradac_vyrobnich_cisel,int,castecna_shoda_retezcu,string", new object[] { "" });
            Database.AddRows("from lcs.wms_funkce_22 f", "std_fce,int,base_fce,int,parametry,string", new object[] { 0, 0, "" });
        }

        [Fact]
        public void VnitroskladovyPrevod_SetsTheQualityOfTheScannedIdentifierOnThePairedRow()
        {
            // Receipt 1 has two entry rows, object 11 of type "2" and object 12 of type "1", both
            // with quality 0.
            Record(102, 1, "", "cislo_objektu,int,typ,string,jakost,int", new object[] { 11, "2", 0 }, new object[] { 12, "1", 0 });
            // Relation 22677 links entry 11 of record 1 to WMS item 500. From there the chain runs
            // item 500 → document 600 → function 700 with the quality-change reference, and the
            // item's string_1 is Q1.
            Database.AddRelation(22677, 1, 11, 500);
            Record(22265, 500, "wms_doklad=600;string_1=Q1");
            Record(22264, 600, "wms_funkce=700");
            Record(22257, 700, "reference_subjektu=IXVARIA_zmena_jakosti");
            // The scanned Q1 resolves through this norma query to 42.
            Database.AddRows("from lcs.norma where reference_subjektu like 'Q1%'", "cislo_subjektu,int", new object[] { 42 });

            NrsInstance transfer = NrsInstance.GetInstance(102);
            transfer.Retrieve(1);
            transfer.Update();

            // The paired row 12 must receive 42, while the linked row 11 keeps 0.
            Assert.Equal(new object[] { 0, 42 }, new[] { Entries(102, 1).Rows[0]["jakost"], Entries(102, 1).Rows[1]["jakost"] });
        }
    
        [Fact]
        public void RealizaceDokladu_NotesTheReceiptDifferencesAndHoldsBackAReceiptWithNonconformities()
        {
            // Class 210 is registered as a subject on lcs.sk_hlavicka, so receipt 5 can be loaded
            // and filtered.
            Noris.Repo.Classes.Register(new Noris.Repo.ClassInfo { ClassNumber = 210, MasterTable = "lcs.sk_hlavicka", IsSubject = true });
            BigFilter.Register(8062, "sk_hlavicka.poznamka like 'Pozn%'");
            // Filter 8062 answers a count of 1 for a note starting with Pozn. Receipt 5's note
            // "Pozn" therefore counts as having nonconformities.
            Database.AddRows("sk_hlavicka.poznamka like 'Pozn%'", "pocet,int", new object[] { 1 });
            Record(22257, 700, "reference_subjektu=IXVARIA_prijem_zbozi");
            Record(22264, 600, "wms_funkce=700;podklad=5;stav=N;operator=9");
            Record(210, 5, "poznamka=Pozn");
            // Only Z1 differs (5 ordered, 3 received). Z2 got its 2 of 2, so it adds no line to
            // the note.
            Database.AddRows("FROM lcs.sk_polozka sp", "zdroj_refer,string,zdroj_nazev,string,pocet_jednotka,decimal,prijato,decimal,jednotka,string",
                new object[] { "Z1", "Šroub", 5m, 3m, "ks" }, new object[] { "Z2", "Matka", 2m, 2m, "ks" });

            Host.Call("RealizaceDokladuCwl", "RealizaceDokladu", new[] { 600 });

            // The note keeps its old text "Pozn" and appends the heading and one line per
            // differing item. The status becomes "40", and the receipt is held back with a
            // warning.
            Assert.Equal(new object[] { "Pozn\r\nRozdíly při příjmu:\r\nZ1-Šroub: 5 --> 3 ks\r\n", "40" }, new[] { "poznamka", "uzivatelsky_stav" }.Select(c => Database.Load(210, 5).Master.Rows[0][c]));
            Assert.Contains(Host.Messages, m => m.StartsWith("Warning: Příjemka neprošla filtrem na NESHODY"));
        }

        [Fact]
        public void GetData_OffersOnlyGoodsInStockOfTheWarehouseForPutaway()
        {
            Record(22257, 700, "reference_subjektu=IXVARIA_zaskladneni");

            // Terminal parameters travel as a datastore named params, carrying function 700 and
            // warehouse 3.
            Datastore terminal = Datastore.CreateDatastore("funkceWMS,int,sklad,int");
            terminal.TableName = "params";
            terminal.Rows.Add(700, 3);

            Host.Call("GetDataCwl", "GetData", null, new Dictionary<string, object> { ["code"] = "get_zbozi_zdroj" }, new[] { terminal });

            // The built SQL must limit goods to those with positive stock in warehouse 3.
            Assert.Contains("a.zbozi IN (select zdroj from lcs.stav_sk where sklad = 3 and pocet_stav > 0)", string.Join("\n", Database.Statements));
        }

        [Fact]
        public void GetZboziInfo_TakesTheWarehouseOfTheScannedPlace()
        {
            Record(22257, 700, "reference_subjektu=IXVARIA_informace_o_zbozi");
            Record(414, 800, "sklad=4");

            // Among the positional arguments are function 700, the value 3 and record 800 of class
            // 414. The warehouse on record 800 is 4, and the result must carry that 4 rather than
            // the 3.
            var info = GetZboziInfoCwl.Run(0, 300, 0, default(TypMerneJednotky), null, 700, 0, null, 0, 3, 800, out Datastore data);

            Assert.Equal(4, info.SkladPolozka);
        }

        [Fact]
        public void ZmenaAtributu_RefusesAKeyThatIsNoTerminalField()
        {
            Datastore input = Datastore.CreateDatastore("key,string");
            input.Rows.Add("no_such_field");

            // Host.Call must let the ArgumentException for an unknown key reach the caller.
            Assert.Throws<System.ArgumentException>(() => Host.Call("ZmenaAtributuCwl", "ZmenaAtributu", null, null, new[] { input }));
        }
    
        [Fact]
        public void WmsDoklad_TakesTheBusinessCaseOfTheLinkedReceiptForQualityChange()
        {
            // The function is identified by its standard-function enum value here, not by its
            // reference.
            Record(22257, 700, "standardni_funkce=" + (int)WMSFunkce.IXVARIA_zmena_jakosti);
            Record(22264, 600, "wms_funkce=700;operator=9");
            Record(210, 5, "obchodni_pripad=77");
            NrsInstance document = NrsInstance.GetInstance(22264);
            document.Retrieve(600);
            // The relation is set in the data first, so the handler raised next finds podklad 5,
            // which is receipt 5 with business case 77.
            document.DataContainer.SetRelation(document.Master, 0, "podklad", 5);

            document.ChangeRelation(new RelationChangedEventArgs { RelationData = { RelationColumnName = "podklad" }, ActualDs = document.Master, NewValue = 5 });

            Assert.Equal(77, document.Master.GetItemInt32(0, "obchodni_pripad", 0));
        }
    
        [Fact]
        public void ObecnaVydejka_UnlinksTheShipmentsOfItemsWhoseLotDiffersAfterSaving()
        {
            Record(211, 8, "");
            NrsInstance issue = NrsInstance.GetInstance(211);
            issue.Retrieve(8);

            issue.Update();

            // The statement must delete the links of relation 22432 for entries of issue 8.
            Assert.Contains(Database.Statements, s => s.StartsWith("delete lcs.objektsubjekt") && s.Contains("os.cislo_vztahu = 22432") && s.EndsWith("p.cislo_subjektu = 8"));
        }
    }
}
