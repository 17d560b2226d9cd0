using System;
using System.Data;
using System.IO;
using System.Linq;
using Noris.Srv;
using NorisHost;
using Xunit;
using static Honeywell.Tests.Stand;

namespace Honeywell.Tests
{
    /// <summary>005's Cowley functions, called through the host stand-in as the host calls them.</summary>
    public class HoneywellJobTests
    {
        public HoneywellJobTests() => Reset();

        [Fact]
        public void NastaveniPoradaceFaktur_WritesTheInvoiceFolderIntoTheFolderConfiguration()
        {
            Record(197, 30, "poradac_faktur=");
            Record(214, 5, 30, "");

            NrsCowley job = Host.Call("NastaveniPoradaceFakturCwl", "NastaveniPoradaceFaktur", new[] { 5 }, Params("poradac_faktur=77"), folderNumber: 30);

            Assert.Equal("77", Master(197, 30, "poradac_faktur"));
            Assert.Equal(new[] { 5 }, job.ResultSet);
        }

        [Fact]
        public void NastaveniPoradaceFaktur_RefusesRecordsOfSeveralFolders()
        {
            Record(214, 5, 30, "");
            Record(214, 6, 31, "");
            Assert.Throws<NrsException>(() => Host.Call("NastaveniPoradaceFakturCwl", "NastaveniPoradaceFaktur", new[] { 5, 6 }));
            Assert.Contains("Error: TaldeZo000054", Host.Messages);
        }

        [Fact]
        public void VypocetCenyVyr_PricesTheProductAsItsBillOfMaterials()
        {
            Record(783, 8, "zdroj=100;cenova_uroven=3");
            Rows("sum(kkp.pocet*nc.cena) cena", "cena,decimal,pocet_polozek,int,pocet_nulovych,int", new object[] { 70m, 2, 1 });

            Host.Call("VypocetCenyVyrCwl", "vypocet_ceny_vyr", new[] { 8 });

            Assert.Equal(70m, Master(783, 8, "cena"));
            Assert.Contains("Warning: Pro některou položku kmenové karty je cena nulová.", Host.Messages);
            Assert.Contains(Database.Statements, s => s.Contains("nc.cenova_uroven=3") && s.Contains("kkp.cislo_subjektu =100"));
        }

        [Fact]
        public void DownloadInvoicePdf_HandsTheInvoicesPdfBackInBase64()
        {
            string storage = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "h005-pdf")).FullName;
            File.WriteAllText(Path.Combine(storage, "f1.pdf"), "%PDF-1.4");
            Database.GetConfiguration(145, 14).Set("cesta", storage);
            Database.GetConfiguration(145, 14).Set("ulozeni", "1");
            Record(145, 60, 14, "soubor=f1.pdf");
            Rows("WHERE fv.nazev_subjektu = 'FV-1' and o.reference_subjektu = 'C9'", "cislo_subjektu,int,reference_subjektu,string", new object[] { 60, "C9" });

            NrsCowley job = Host.Call("DownloadInvoicePdfCwl", "DownloadInvoicePdf", null, Params("InvoiceNumber=FV-1", "CustomerNumber=C9"));

            Assert.Equal("JVBERi0xLjQ=", job.OutputParams.GetItemString(0, "PDFinBase64"));
            Assert.Equal("C9", job.OutputParams.GetItemString(0, "CustomerNumber"));
        }

        [Fact]
        public void DownloadInvoicePdf_NeedsTheInvoiceNumberAndAFoundInvoice()
        {
            Assert.Throws<NrsException>(() => Host.Call("DownloadInvoicePdfCwl", "DownloadInvoicePdf", null, Params("CustomerNumber=C9")));
            Assert.Throws<NrsException>(() => Host.Call("DownloadInvoicePdfCwl", "DownloadInvoicePdf", null, Params("InvoiceNumber=FV-2")));
            Assert.Equal(new[] { "Error: Invoice number is mandaory parametre.", "Error: No PDF found for invoice No. FV-2." }, Host.Messages);
        }

        [Fact]
        public void GenerujCenik_RebuildsThePriceListFromTheMatchingStockCards()
        {
            Record(214, 40, "", "cislo_objektu,int,zdroj,int", new object[] { 1, 9 });
            Rows("select count(*) from lcs.sk_polozka where cislo_subjektu=40", "n,int", new object[] { 1 });
            Rows("join lcs.sk_hlavicka sk on sk.cislo_subjektu =40", "cislo_subjektu,int,merna_jednotka,int", new object[] { 501, 7 }, new object[] { 502, 8 });

            Host.Call("GenerujCenikCwl", "generuj_cenik", new[] { 40 });

            Assert.Contains("DELETE lcs.sk_polozka WHERE cislo_subjektu=40", Database.Statements);
            Datastore rows = Entries(214, 40);
            Assert.Equal(new object[] { 9, 501, 502 }, rows.Rows.Cast<DataRow>().Select(r => r["zdroj"]));
            Assert.Equal(new object[] { 7, 8 }, rows.Rows.Cast<DataRow>().Skip(1).Select(r => r["jednotka"]));
            Assert.Equal("1", Master(214, 40, "uzivatelsky_stav"));
        }

        [Fact]
        public void GenerujCenikOrg_MakesAPriceListForTheOrganisationWithItsPriceType()
        {
            Database.AddRelation(6357, 12, 0, 33);
            Rows("join lcs.sk_hlavicka sk on sk.cislo_subjektu =1", "cislo_subjektu,int,merna_jednotka,int", new object[] { 501, 7 });

            NrsCowley job = Host.Call("GenerujCenikCwl", "generuj_cenik_org", new[] { 12 }, Params("cenik_skupina=70", "externi_nazev=Ceník A"));

            int list = job.ResultSet.Single();
            Assert.Equal(new object[] { 12, 33L, "Ceník A" }, new[] { "organizace", "typ_ceny", "nazev_subjektu" }.Select(c => Master(214, list, c)));
            Assert.Contains(Database.Relations, r => r.Relation == 22277 && r.Record == 70 && r.Related == list);
            Assert.Equal(501, Entries(214, list).Rows[0]["zdroj"]);
        }

        [Fact]
        public void GenerujCenikOrg_RefusesAnOrganisationWithoutPriceType()
        {
            Assert.Throws<NrsException>(() => Host.Call("GenerujCenikCwl", "generuj_cenik_org", new[] { 12 }));
            Assert.True(Said("Error: GatHoney000077"));
        }

        // The header attributes of a warehouse document that the jobs copy.
        private const string Header = "organizace2=;expozitura=;expozitura2=;obchodni_pripad=;aktivita=;utvar=;typ_ceny=;zpus_dopravy=;sklad=;datum_kurzu=;switch_mena=;kurs=;jednotka_kursu=;prepocet_eur=;poznamka=;";

        private static void SourceDocument(int classNumber)
        {
            Record(classNumber, 20, Header + "organizace=9;kod_meny=EUR;nazev_subjektu=Zdroj;datum_ceny=2024-01-31", "cislo_objektu,int,zdroj,int,pocet,decimal,jednotka,int,kod_dph,string,cena_jedn,decimal,datum_ceny,DateTime",
                new object[] { 201, 501, -3m, 7, "21", 10m, new DateTime(2024, 1, 31) });
            Rows("FROM lcs.sk_polozka  WHERE cislo_objektu IN (201)", "cislo_subjektu,int", new object[] { 20 });
            Rows("FROM lcs.sk_polozka WHERE cislo_objektu =201", "cislo_subjektu,int", new object[] { 20 });
            Database.GetConfiguration(classNumber == 70 ? 210 : 211, 44).Set("sklad", 3);
        }

        [Fact]
        public void VystaveniVydejky_IssuesTheLinesOfTheSourceIssueIntoANewIssue()
        {
            SourceDocument(211);

            Host.Call("VystaveniPrijemkyCwl", "vystaveni_vydejky", new[] { 201 }, Params("poradac=44"));

            Database.StoredRecord issue = Database.Records.Single(r => r.ClassNumber == 211 && r.RecordNumber != 20);
            Assert.Equal(new object[] { 9, "EUR", "Zdroj", 3 }, new[] { "organizace", "kod_meny", "nazev_subjektu", "sklad" }.Select(c => issue.Master.Rows[0][c]));
            DataRow row = issue.Entries.Rows[0];
            Assert.Equal(new object[] { 501, 3m, 7, "21", 10m, 20 }, new[] { "zdroj", "pocet_jednotka", "jednotka", "kod_dph", "cena_jedn", "pohyb" }.Select(c => row[c]));
            Assert.Contains(Database.Relations, r => r.Relation == 22356 && r.Record == issue.RecordNumber && r.Related == 20);
        }

        [Fact]
        public void VystaveniPrijemky_ReceivesACreditNotesLinesWithTheirPriceDate()
        {
            SourceDocument(70);

            Host.Call("VystaveniPrijemkyCwl", "vystaveni_prijemky", new[] { 201 }, Params("poradac=44"));

            Database.StoredRecord receipt = Database.Records.Single(r => r.ClassNumber == 210);
            Assert.Equal(new DateTime(2024, 1, 31), receipt.Entries.Rows[0]["datum_ceny"]);
            Assert.Contains(Database.Relations, r => r.Relation == 5330 && r.Record == receipt.RecordNumber && r.Related == 20);
        }

        [Fact]
        public void VystaveniPrijemky_NeedsAFolder()
        {
            Assert.Throws<NrsException>(() => Host.Call("VystaveniPrijemkyCwl", "vystaveni_prijemky", new[] { 201 }));
            Assert.Contains("Error: Pořadač musí být zadán", Host.Messages);
        }
    }
}
