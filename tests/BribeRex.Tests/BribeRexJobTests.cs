/*
 * Tests the warehouse jobs of the loaded assemblies through the host. Each job runs by name via
 * Host.Call, and each test checks what the job left in Database.Statements, Database.Changes,
 * Host.Messages or its result set. The static constructor loads the assemblies and registers
 * functions once per class. The instance constructor resets the host and seeds the same records
 * and query rows before every test. Host and Database are reached only through static members, so
 * one test's data would reach another if tests ran side by side. The assembly attribute stops
 * parallel runs for that reason.
 */
using System.Linq;
using Noris.Cyvelin.WMS;
using NorisHost;
using Noris.Srv;
using Swift;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BribeRex.Tests
{
    public class BribeRexJobTests
    {
        /// <summary>
        /// Runs once, before the first test of the class, so assemblies are not loaded again for
        /// each test.
        /// </summary>
        static BribeRexJobTests()
        {
            Host.Load(typeof(Noris.Cyvelin.BribeRex.GetDataFuncExt).Assembly);
            // 012 and the functions of it that 013's extenders hook, as the host's repository names them.
            Host.Load(typeof(GetDataCwl).Assembly);
            Host.RegisterFunction(0, 22264, typeof(ParsovaniCarovehoKoduCwl), "ParsovaniCarovehoKodu");
            Host.RegisterFunction(0, 22264, typeof(GetDataCwl), "GetData");
            Host.RegisterFunction(0, 22264, typeof(GetZboziInfoCwl), "GetZboziInfo");
            // This type is looked up by its full name through Host.FindType rather than by typeof.
            Host.RegisterFunction(0, 22351, Host.FindType("Noris.Cyvelin.WMS.ZabalitDoVyssiUrovneCwl"), "ZabalitDoVyssiUrovne");
        }

        public BribeRexJobTests()
        {
            // xUnit makes a new instance for every test, so each test starts from a reset host and
            // this same seed data.
            Host.Reset();
            // Stock card 7: goods 100 on warehouse 3; positions 50 (warehouse 3) and 60 (warehouse 4).
            Database.Store(195, 7, 0, new System.Collections.Generic.Dictionary<string, object> { ["sklad"] = 3, ["zdroj"] = 100 });
            Database.Store(414, 50, 0, new System.Collections.Generic.Dictionary<string, object> { ["sklad"] = 3 });
            Database.Store(414, 60, 0, new System.Collections.Generic.Dictionary<string, object> { ["sklad"] = 4 });
            // The WMS configuration row (012 reads each of its columns), empty but for the zone mask.
            string config = "maska_reference_zony oznamovat_zmeny_skladu online_inventura wms_ukoly inventurni_mez umisteni_nenalezeno inventura_funkce_1 inventura_funkce_2 inventura_funkce_3 inventura_filtr_2 inventura_filtr_3 interval_zprav_wms sablona_zprav_wms rychle_potvrzovani nactene_radky zamek_ceny podpora_kardex skryvat_kardex_police simulace_kardex prihlasovat_kardex_veze kardex_dual_tray sady_vc_od poradac_sarzi poradac_vyrobnich_cisel castecna_shoda_retezcu";
            // Each name becomes "name,string", giving
            // "maska_reference_zony,string,oznamovat_zmeny_skladu,string,…" as the column spec of
            // a single row.
            Database.AddRows("from lcs.wms_modul_config_22", string.Join(",", config.Split(' ').Select(c => c + ",string")), new object[] { "" });
            // The GetData test passes funkce_wms 70 and the GetZboziInfo test passes 71, which
            // matches these two registrations.
            Database.AddRows("where f.cislo_subjektu = 70", "std_fce,int,base_fce,int,parametry,string", new object[] { 22005, 22005, "" });
            Database.AddRows("where f.cislo_subjektu = 71", "std_fce,int,base_fce,int,parametry,string", new object[] { 22027, 22027, "" });
        }

        /// <summary>
        /// Every call runs on record 7, the stock card seeded above, with the position passed as
        /// the "pozice" parameter.
        /// </summary>
        private static NrsCowley Call(string method, int pozice) =>
            Host.Call("ZmenyPoziceCwl", method, new[] { 7 }, new System.Collections.Generic.Dictionary<string, object> { ["pozice"] = pozice });

        [Fact]
        public void PridaniAlternativniPozice_LinksThePositionAsAlternative()
        {
            Call("PridaniAlternativniPozice", 50);
            // Position 50 is in warehouse 3, the card's warehouse, so the goods 100 of card 7 are
            // linked to it.
            Assert.Contains(Database.Statements, s => s.Contains("values(11072, 100, 50)"));
        }

        [Fact]
        public void PridaniAlternativniPozice_RefusesAPositionOfAnotherWarehouse()
        {
            // Position 60 is in warehouse 4 and the card is in warehouse 3, so the job throws
            // before any insert runs.
            Assert.Throws<NrsException>(() => Call("PridaniAlternativniPozice", 60));
            Assert.DoesNotContain(Database.Statements, s => s.StartsWith("insert"));
        }

        [Fact]
        public void OdebraniAlternativniPozice_RefusesAPositionThatIsNoAlternative()
        {
            // No rows link position 50 as an alternative here, so the job refuses, and its error
            // reaches Host.Messages with the "Error: " prefix.
            Assert.Throws<NrsException>(() => Call("OdebraniAlternativniPozice", 50));
            Assert.Contains("Error: Zadaná pozice není pro dané zboží nastavena jako alternativní.", Host.Messages);
        }

        [Fact]
        public void ZmenaImplicitniPozice_ReplacesTheDefaultPosition()
        {
            // Registers 40 as the current default position of goods 100. The job must delete that
            // link before it inserts the one to 50.
            Database.AddRows("where vs.cislo_vztahu = 2803 and vs.cislo_subjektu = 100", "cislo_subjektu,int", new object[] { 40 });
            Call("ZmenaImplicitniPozice", 50);
            Assert.Contains(Database.Statements, s => s.StartsWith("delete lcs.vztahysubjektu where cislo_vztahu = 2803") && s.EndsWith("cislo_vztaz_subjektu = 40"));
            Assert.Contains(Database.Statements, s => s.Contains("values(2803, 100, 50)"));
        }

        [Fact]
        public void PribalitDoPalety_PacksTheShipmentIntoTheRecipientsOpenPallet()
        {
            Database.Store(22351, 9, 0, new System.Collections.Generic.Dictionary<string, object> { ["prijemce"] = 5 });
            Database.Store(22351, 20, 0, new System.Collections.Generic.Dictionary<string, object> { ["prijemce"] = 5 });
            // Shipment 20 is the row found for recipient 5 with stav_zasilky 10. Running the job
            // on shipment 9 should pack it under 20.
            Database.AddRows("where z.stav_zasilky = 10 and z.prijemce = 5", "cislo_subjektu,int", new object[] { 20 });
            NrsCowley job = Host.Call("PribalitDoPaletyCwl", "PribalitDoPalety", new[] { 9 }, new System.Collections.Generic.Dictionary<string, object> { ["prijemce"] = 5 });
            Assert.Equal(20, job.ResultSet.Single());
            // The job returns 20 in its result set and also writes 20 into nadrizena_zasilka of
            // shipment 9.
            Assert.Equal(20, Database.Load(22351, 9).Master.Rows[0]["nadrizena_zasilka"]);
        }

        [Fact]
        public void PribalitDoPalety_RefusesAnotherRecipient()
        {
            Database.Store(22351, 9, 0, new System.Collections.Generic.Dictionary<string, object> { ["prijemce"] = 5 });
            // Shipment 9 has recipient 5 but the call passes 6, so the job throws and records its
            // error message.
            Assert.Throws<NrsException>(() => Host.Call("PribalitDoPaletyCwl", "PribalitDoPalety", new[] { 9 }, new System.Collections.Generic.Dictionary<string, object> { ["prijemce"] = 6 }));
            Assert.Contains("Error: Příjemce na zásilce se liší od vybraného příjemce.", Host.Messages);
        }

        [Fact]
        public void ParsovaniCarovehoKodu_TakesTheShipmentFromAPalletLabel()
        {
            // With the space, the part after "CATAA00" comes back as "123456". The second case has
            // no space and yields the seven characters "1234567" as the WAR part.
            Assert.Equal("123456", ParsovaniCarovehoKoduCwl.GetCodePart("CODE128", "CATAA00 123456", SwiftDimension.WAR, 49115345));
            var parts = ParsovaniCarovehoKoduCwl.GetCodeParts("CODE128", "CATAA001234567", SwiftDimension.Zbozi, 49115345);
            Assert.Equal("1234567", ParsovaniCarovehoKoduCwl.FindCodePart(SwiftDimension.WAR, parts, true));
        }

        [Fact]
        public void GetData_OffersOnlyStorablePlacesForManualPutAway()
        {
            // Stores record 70 with its reference column set, which is the function that the call
            // below names through funkce_wms.
            Database.Store(22257, 70, 0, new System.Collections.Generic.Dictionary<string, object> { [NrsInstance.ReferenceColumn] = "cwh_zaskladneni_rucni" });
            Host.Call("GetDataCwl", "GetData", null, new System.Collections.Generic.Dictionary<string, object> { ["code"] = "get_umisteni2", ["funkce_wms"] = 70, ["sklad"] = 3 });
            // For warehouse 3, the query built must keep only places of wms_typ R or V.
            Assert.Contains(Database.Statements, s => s.Contains("u.wms_typ in ('R', 'V') and m.sklad= 3"));
        }

        [Fact]
        public void GetZboziInfo_CountsThePackageOfTheGoods()
        {
            // The package text has a trailing space, and the assert expects it to count as 12
            // units.
            Database.Store(343, 100, 0, new System.Collections.Generic.Dictionary<string, object> { ["baleni"] = "12 " });
            Database.AddRows("select stav.cislo_nonsubjektu stav_skladu", "zdroj,int,zdroj_nazev,string", new object[] { 100, "Sroub" });
            ZboziInfoArgs info = GetZboziInfoCwl.Run(100, 0, 0, default(TypMerneJednotky), "", 71, 0, "", 0, 3, 0, out Datastore _);
            Assert.Equal(12m, info.PocetJednotka);
        }
    }
}
