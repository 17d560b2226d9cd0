/*
 * Further tests of the posting of WMS documents and of updates to WMS items. The constructor
 * resets the host and also clears the host's cached stores, so functions and settings from earlier
 * tests cannot leak in. It then registers the configuration, class 210 with its posting function,
 * and the nonconformity filter 8062. Item seeds a WMS item in state Z under document 600 and
 * returns it already retrieved. A test therefore supplies only the item's values and then calls
 * Update.
 */
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;
using static IXVARIA.Tests.Stand;

namespace IXVARIA.Tests
{
    public class RemainingJobTests
    {
        public RemainingJobTests()
        {
            Reset();
            // The host's caches of WMS functions and settings go with the data.
            Noris.Stores.Manager.Clear();
            // The WMS module configuration: every setting empty; the functions have no standard function and no parameters set.
            string config = "maska_reference_zony oznamovat_zmeny_skladu online_inventura wms_ukoly inventurni_mez umisteni_nenalezeno inventura_funkce_1 inventura_funkce_2 inventura_funkce_3 inventura_filtr_2 inventura_filtr_3 interval_zprav_wms sablona_zprav_wms rychle_potvrzovani nactene_radky zamek_ceny podpora_kardex skryvat_kardex_police simulace_kardex prihlasovat_kardex_veze kardex_dual_tray sady_vc_od poradac_sarzi poradac_vyrobnich_cisel castecna_shoda_retezcu";
            // Each name gets ",string" appended, so "a b" becomes "a,string,b,string". The single
            // row gives only one empty value.
            Database.AddRows("from lcs.wms_modul_config_22", string.Join(",", config.Split(' ').Select(c => c + ",string")), new object[] { "" });
            Database.AddRows("from lcs.wms_funkce_22 f", "std_fce,int,base_fce,int,parametry,string", new object[] { 0, 0, "<p><x>0</x></p>" });
            // Receipts (210) and the host's posting of them.
            Registration.ReadLines(new[] { "table 210 lcs.sk_hlavicka - subject", "function - 210 Noris.LCS.Shared.SklPohybRealizace realizuj" });
            // No count rows are registered for filter 8062 here, unlike the note check in the
            // extender tests.
            BigFilter.Register(8062, "sk_hlavicka.poznamka like 'Pozn%'");
        }

        [Fact]
        public void RealizaceDokladu_PostsAReceiptWithoutNonconformitiesForPutaway()
        {
            Record(22257, 700, "reference_subjektu=IXVARIA_prijem_zbozi");
            Record(22264, 600, "wms_funkce=700;podklad=5;stav=N;operator=9");
            // The note "OK" doesn't start with Pozn. The receipt is therefore expected to be
            // posted ("realizuj 210:5"), set to status "50" and reported as ready for putaway.
            Record(210, 5, "poznamka=OK");

            Host.Call("RealizaceDokladuCwl", "RealizaceDokladu", new[] { 600 });

            Assert.Contains("realizuj 210:5", Database.Changes);
            Assert.Equal("50", Database.Load(210, 5).Master.Rows[0]["uzivatelsky_stav"]);
            Assert.Contains("Warning: WMSINFO:Příjemka byla automaticky zrealizována a zboží je možné zaskladnit.", Host.Messages);
        }

        [Fact]
        public void RealizaceDokladu_MakesAPackageForEachPickedIssueLineWithALot()
        {
            Record(22257, 700, "reference_subjektu=IXVARIA_vychystani_vydejky");
            Record(22264, 600, "wms_funkce=700;podklad=8;stav=N;operator=9");
            Record(211, 8, "", "cislo_objektu,int,cislo_radky,int,zdroj,int,vyrobni_cislo,int,jednotka,int,pocet_jednotka,decimal",
                new object[] { 81, 1, 300, 40, 7, 5m }, new object[] { 82, 2, 301, null, 7, 1m });
            Record(161, 40, "reference_subjektu=L-40");

            Host.Call("RealizaceDokladuCwl", "RealizaceDokladu", new[] { 600 });

            Database.StoredRecord package = Assert.Single(Database.Records, r => r.ClassNumber == 22351);
            Assert.Equal(new object[] { 22300, 300, 40, 7, 5m, 20, "L-40" }, new object[] { package.FolderNumber }.Concat(
                new[] { "zdroj", "sarze", "merna_jednotka", "pocet_jednotka", "stav_zasilky", "nazev_subjektu" }.Select(c => package.Master.Rows[0][c])));
            // Relation 22432 ties entry 81 of issue 8 to the new package.
            Assert.Contains(Database.Relations, r => r.Relation == 22432 && r.Record == 8 && r.Entry == 81 && r.Related == package.RecordNumber);
            Assert.Contains("Warning: Pro řádek č. 2 nebude založeno balení, protože nemá navázanou šarži.", Host.Messages);
        }

        /// <summary>A WMS item (22265) of document 600 in state Z, for the function whose reference is given.</summary>
        private static NrsInstance Item(string function, string values)
        {
            Record(22257, 700, "reference_subjektu=" + function);
            // This answers the item's lookup of document 600 with warehouse 3, state Z, function
            // 700, basis 8 and operator 9.
            Database.AddRows("from lcs.wms_doklad_22 d where d.cislo_nonsubjektu = 600", "sklad,int,stav,string,wms_funkce,int,podklad,int,operator,int", new object[] { 3, "Z", 700, 8, 9 });
            Record(22265, 500, "wms_doklad=600;sklad=3;operator=9;stav=Z;" + values);
            NrsInstance item = NrsInstance.GetInstance(22265);
            item.Retrieve(500);
            return item;
        }

        [Fact]
        public void WmsPolozka_PickingAnIssueUnderANewLotMakesTheLotAndPutsItOnTheIssueLine()
        {
            NrsInstance item = Item("IXVARIA_vychystani_vydejky", "podklad_polozka=81;pocet=5;pocet_jednotka=5;string_1=L-41;vyrobni_sarze_rel=40;zdroj=300");
            Database.AddRows("select pocet_jednotka from lcs.sk_polozka where cislo_objektu = 81", "pocet_jednotka,decimal", new object[] { 5m });
            Record(211, 8, "", "cislo_objektu,int,vyrobni_cislo,int", new object[] { 81, 40 });
            // Lot 40 is stored in folder 45, and the new lot is expected in that same folder.
            Database.Store(161, 40, 45, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "L-40" });

            item.Update();

            Database.StoredRecord lot = Assert.Single(Database.Records, r => r.ClassNumber == 161 && r.RecordNumber != 40);
            Assert.Equal(new object[] { 45, "L-41", 300, "S" }, new object[] { lot.FolderNumber }.Concat(new[] { "reference_subjektu", "zdroj", "typ" }.Select(c => lot.Master.Rows[0][c])));
            Assert.Equal(lot.RecordNumber, Database.Load(22265, 500).Master.GetItemInt32(0, "vyrobni_sarze_rel"));
            Assert.Equal(lot.RecordNumber, Entries(211, 8).GetItemInt32(0, "vyrobni_cislo"));
            Assert.Contains(Database.Relations, r => r.Relation == 100402 && r.Record == 40 && r.Related == lot.RecordNumber);
        }

        [Fact]
        public void WmsPolozka_RefusesAnotherPositionWhenTheQualityChanges()
        {
            // Two different positions under the quality-change function must be refused.
            NrsInstance item = Item("IXVARIA_zmena_jakosti", "umisteni_1=50;umisteni_2=51;string_1=Q1");
            Assert.Throws<NrsException>(() => item.Update());
            Assert.Equal(new[] { "Error: V rámci změny jakosti není možné měnit umístění." }, Host.Messages);
            // Item's last Record cleared Database.Changes, so an empty list means the refused
            // update wrote nothing.
            Assert.Empty(Database.Changes);
        }
    }
}
