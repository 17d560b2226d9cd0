/*
 * Tests of the assembly and disassembly jobs on warehouse documents. Each test seeds product 100,
 * whose breakdown is goods 201 and service 202, plus the configuration answers and folders the job
 * reads. It then runs the job through Host.Call and checks the documents, entry rows, relations
 * and messages left behind. Config is the shared tail of the configuration queries, Line holds the
 * entry columns of seeded documents, and Header holds the header attributes. Jobs report the
 * documents they create in ResultSet, and the tests expect exactly one.
 */
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;
using static Montaz.Tests.Stand;

namespace Montaz.Tests
{
    public class MontazJobTests
    {
        /// <summary>
        /// Each configuration answer is registered as a select of one column followed by this text,
        /// so a match needs both parts.
        /// </summary>
        private const string Config = "from lcs.montazdemontaz_22_config where cislo_poradace=-22221";
        private const string Line = "cislo_objektu,int,cislo_radky,int,zdroj,int,pocet_jednotka,decimal,pocet,decimal,jednotka,int,cena_evid_celkem,decimal,sklad,int";
        // The header attributes of a warehouse document that the jobs copy.
        private const string Header = "misto_urceni=;typ_uhrady=;datum_kurzu=;switch_mena=;kod_meny=;kurs=;jednotka_kursu=;prepocet_eur=;poznamka=;zpus_dopr_doplnek=;dod_podm_doplnek=;";

        public MontazJobTests()
        {
            Reset();
            // Product 100 breaks down into goods 201 (4 pieces) and service 202 (2 pieces).
            Record(343, 100, "merna_jednotka=5;sledovat_sarze=N;sledovat_vyrobek=N;sledovat_uz_id1=N");
            Record(343, 201, "merna_jednotka=5;typ_kmen_karta=Z;sledovat_sarze=N;sledovat_vyrobek=N;sledovat_uz_id1=N");
            Record(343, 202, "merna_jednotka=5;typ_kmen_karta=S;sledovat_sarze=N;sledovat_vyrobek=N;sledovat_uz_id1=N");
            // The breakdown rows are 201 ×4 and 202 ×2, with unit 5, variant 0 and rozpadat 1.
            Database.AddRows("WHERE kkp.cislo_subjektu=100 AND 1=1", "zdroj,int,pocet,decimal,merna_jednotka,int,varianta,int,rozpadat,int",
                new object[] { 201, 4m, 5, 0, 1 }, new object[] { 202, 2m, 5, 0, 1 });
        }

        [Fact]
        public void Demontaz_ReceivesGoodsComponentsPricedToTheIssuedValue()
        {
            // Services are not counted (N), and price level 7 gives offer prices of 50 for 201 and
            // 100 for 202.
            Database.AddRows("select por_demontaz", "por_demontaz,int,zapocitavat_sluzby,string,cenova_uroven_pro_demontaz,int", new object[] { 30, "N", 7 });
            Database.AddRows("from lcs.nabidkova_cena where zdroj=201 and cenova_uroven=7", "cena,decimal", new object[] { 50m });
            Database.AddRows("from lcs.nabidkova_cena where zdroj=202 and cenova_uroven=7", "cena,decimal", new object[] { 100m });
            // Issue 1 has one line: object 11 for product 100, quantity 2, unit 5, recorded total
            // 1000 and warehouse 3.
            Record(211, 1, Header + "organizace=9", Line, new object[] { 11, 1, 100, 2m, 2m, 5, 1000m, 3 });

            NrsCowley job = Host.Call("DemontazCwl", "demontaz", new[] { 1 });

            int receipt = job.ResultSet.Single();
            // goods 4 × 50 = 200 priced up to the issued 1000: koef 5; the service row is dropped
            var row = Entries(210, receipt).Rows.Cast<System.Data.DataRow>().Single();
            // priznak4 carries the issue's entry 11, organizace 9 is copied from the issue, and
            // relation 189 links issue 1 to the receipt.
            Assert.Equal(new object[] { 201, 4m, 250m, 11 }, new[] { row["zdroj"], row["pocet_jednotka"], row["cena_jedn"], row["priznak4"] });
            Assert.Equal("9", Master(210, receipt, "organizace"));
            Assert.Contains(Database.Relations, r => r.Relation == 189 && r.Record == 1 && r.Related == receipt);
        }

        [Fact]
        public void Demontaz_RefusesMoreThanOneRecord()
        {
            // Two record numbers must be refused with the one-record message.
            Assert.Throws<NrsException>(() => Host.Call("DemontazCwl", "demontaz", new[] { 1, 2 }));
            Assert.Contains("Error: Funkci je možné spouštět pouze pro jeden záznam.", Host.Messages);
        }

        [Fact]
        public void DotazeniVyrCisel_TakesPriceAndSerialNumberFromTheIssue()
        {
            // Product 300 tracks serial numbers (sledovat_vyrobek=A) and doesn't take them from
            // the supplier.
            Record(343, 300, "sledovat_sarze=N;sledovat_vyrobek=A;vyrobni_cislo_od_dodavatele=N");
            Record(210, 5, "", "cislo_radky,int,cislo_objektu,int,zdroj,int", new object[] { 1, 51, 300 });
            Record(211, 8, "", "cislo_objektu,int,vyrobek,int", new object[] { 77, 500 });
            Record(161, 500, "reference_subjektu=SN-1");
            // The issue price query answers work 3 and price 120. The expected base price 123 is
            // their sum, and the price is locked with "A".
            Database.AddRows("max(hl.cena_evid_celkem) vydejka_cena", "vydejka_refer,string,vydejka_prace,decimal,vydejka_cena,decimal", new object[] { "V-9", 3m, 120m });
            Database.AddRows("where prij.cislo_objektu = 51 order by vyd.cislo_radky", "cislo_objektu,int", new object[] { 77 });

            Host.Call("DotazeniVyrCiselCwl", "dotazeni_vyr_cisel", new[] { 5 });

            var row = Entries(210, 5).Rows[0];
            Assert.Equal(123m, row["cena_zaklad"]);
            Assert.Equal("A", row["zamek_ceny"]);
            int serial = (int)row["vyrobek"];
            // The line's serial must carry SN-1, goods 300 and type V. Record 500 as seeded has
            // none of the last two.
            Assert.Equal(new object[] { "SN-1", 300, "V" }, new[] { "reference_subjektu", "zdroj", "typ" }.Select(c => Database.Load(161, serial).Master.Rows[0][c]));
            Assert.Contains(Database.Statements, s => s.StartsWith("insert into lcs.objektsubjekt") && s.Contains("p.cislo_objektu = 51"));
        }

        [Fact]
        public void DotazeniVyrCisel_RefusesAnEmptySelection()
        {
            // Calling with no record numbers must be refused.
            Assert.Throws<NrsException>(() => Host.Call("DotazeniVyrCiselCwl", "dotazeni_vyr_cisel"));
            Assert.Contains("Error: GatMontaz000001", Host.Messages);
        }

        [Fact]
        public void KonfMontaz_OpensTheConfigurationForm()
        {
            Host.Call("MontazConfigCwl", "konf_montaz");
            // The form opens on class 22221, record -22221, which is the same number that Config
            // filters on.
            Assert.Contains("Form: class 22221, record -22221", Host.Messages);
        }

        [Fact]
        public void PrijemZVyroby_IssuesTheProductsComponentsAndLinksTheLine()
        {
            // The configuration answers 60. The next two queries map entry 41 to receipt 40, and
            // folder 60 is declared for class 211.
            Database.AddRows("select por_prijem_z_vyroby " + Config, "p,int", new object[] { 60 });
            Database.AddRows("select distinct cislo_subjektu from lcs.sk_polozka where cislo_objektu in (41)", "c,int", new object[] { 40 });
            Database.AddRows("where cislo_subjektu = 40 and cislo_objektu in (41)", "c,int", new object[] { 41 });
            Registration.ReadLines(new[] { "folder 60 211" });
            Record(210, 40, Header + "stav=1;organizace=9", Line, new object[] { 41, 1, 100, 2m, 2m, 5, 0m, 3 });

            NrsCowley job = Host.Call("PrijemzVyrobyCwl", "prijem_z_vyroby", new[] { 41 });

            int issue = job.ResultSet.Single();
            // Each component line carries priznak4 41, the receipt line it comes from: 201 ×4 and
            // 202 ×2.
            Assert.Equal(new[] { "201:4:41", "202:2:41" }, Entries(211, issue).Rows.Cast<System.Data.DataRow>().Select(r => r["zdroj"] + ":" + r["pocet_jednotka"] + ":" + r["priznak4"]));
            Assert.Equal(new[] { "A", "9" }, new[] { Master(211, issue, "interni_doklad"), Master(211, issue, "organizace") });
            // Relation 22250 links entry 41 of receipt 40 to the new issue.
            Assert.Contains(Database.Relations, r => r.Relation == 22250 && r.Record == 40 && r.Entry == 41 && r.Related == issue);
        }

        [Fact]
        public void PrijemZVyroby_RefusesAnEmptySelection()
        {
            Assert.Throws<NrsException>(() => Host.Call("PrijemzVyrobyCwl", "prijem_z_vyroby"));
            Assert.Contains("Error: GatMontaz000001", Host.Messages);
        }

        [Fact]
        public void RozpadDoVyroby_IssuesGoodsComponentsAndSplitsTrackedLinesIntoPieces()
        {
            // Product 100 is saved again with serial tracking on, so the tracked line is split.
            Record(343, 100, "merna_jednotka=5;sledovat_vyrobek=A");
            Database.AddRows("select por_rozpad_do_vyroby " + Config, "p,int", new object[] { 70 });
            Record(210, 20, Header + "stav=1", Line, new object[] { 21, 1, 100, 3m, 3m, 5, 0m, 3 });

            NrsCowley job = Host.Call("RozpadDoVyrobyCwl", "rozpad_do_vyroby", new[] { 20 });

            int issue = job.ResultSet.Single();
            // Only goods 201 is issued, and the service is left out.
            Assert.Equal(new[] { "201:21" }, Entries(211, issue).Rows.Cast<System.Data.DataRow>().Select(r => r["zdroj"] + ":" + r["priznak4"]));
            // The line of quantity 3 becomes three lines of 1.
            Assert.Equal(new object[] { 1m, 1m, 1m }, Entries(210, 20).Rows.Cast<System.Data.DataRow>().Select(r => r["pocet_jednotka"]));
            Assert.Contains(Database.Relations, r => r.Relation == 22255 && r.Record == 20 && r.Related == issue);
        }

        [Fact]
        public void RozpadDoVyroby_RefusesADocumentNotBeingEntered()
        {
            Database.AddRows("select por_rozpad_do_vyroby " + Config, "p,int", new object[] { 70 });
            // Receipt 20 is in state 2 and has no lines, so the job stops with GatMontaz000009.
            Record(210, 20, "stav=2", Line);
            Assert.Throws<NrsException>(() => Host.Call("RozpadDoVyrobyCwl", "rozpad_do_vyroby", new[] { 20 }));
            Assert.Contains(Host.Messages, m => m.EndsWith("GatMontaz000009"));
        }

        [Fact]
        public void VyrobaMontazi_IssuesComponentsThenMakesPricesAndPostsTheFollowUpReceipt()
        {
            // Folder 80, the job's folder, names follow-up folder 90 in sk_config. Folder 60 is
            // declared for issues and folder 90 for receipts.
            Database.AddRows("select poradac_navaznych_dokladu from lcs.sk_config where cislo_poradace =80", "p,int", new object[] { 90 });
            Database.AddRows("select por_vyroba_montazi " + Config, "p,int", new object[] { 60 });
            Database.AddRows("select distinct cislo_subjektu from lcs.sk_polozka where cislo_objektu in (41)", "c,int", new object[] { 40 });
            Database.AddRows("where cislo_subjektu = 40 and cislo_objektu in (41)", "c,int", new object[] { 41 });
            Registration.ReadLines(new[] { "folder 60 211", "folder 90 210" });
            Record(210, 40, Header + "stav=1;organizace=9", Line, new object[] { 41, 1, 100, 2m, 2m, 5, 0m, 3 });

            Host.Call("VyrobaMontaziCwl", "vyroba_montazi", new[] { 41 }, folderNumber: 80);

            Assert.Contains(Database.Records, r => r.ClassNumber == 211);
            var receipt = Database.Records.Single(r => r.ClassNumber == 210 && r.FolderNumber == 90);
            Assert.Equal(new object[] { "1", 41, "A" }, new[] { receipt.Master.Rows[0]["typ"], receipt.Entries.Rows[0]["pohyb_polozka"], receipt.Entries.Rows[0]["zamek_ceny"] });
            Assert.Contains("realizuj 210:" + receipt.RecordNumber, Database.Changes);
        }

        [Fact]
        public void VyrobaMontazi_NeedsTheFollowUpDocumentFolder()
        {
            // With no configuration or folder answers registered, the job stops with
            // GatMontaz000012.
            Assert.Throws<NrsException>(() => Host.Call("VyrobaMontaziCwl", "vyroba_montazi", new[] { 41 }, folderNumber: 80));
            Assert.Contains(Host.Messages, m => m.EndsWith("GatMontaz000012"));
        }
    }
}
