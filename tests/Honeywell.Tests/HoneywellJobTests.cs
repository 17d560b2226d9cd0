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
    
        [Fact]
        public void ExportRezerv_WritesTheDepartmentsReservationsAsAnHtmlTableAndOffersItForDownload()
        {
            Record(160, 5, "reference_subjektu=U1");
            Rows("execute lcs.usp_reserve_gat_new", "zbozi,string,pocet,decimal,kusu,int,datum,DateTime", new object[] { "A<B", 2.5m, 3, new DateTime(2024, 2, 1) });

            Host.Call("ExportRezervCwl", "reserve_html", null, Params("utvar=5"));

            string html = File.ReadAllText(Path.Combine(gCache.PhysicalPath, "Download", "rezervy_U1.html"), System.Text.Encoding.Default);
            Assert.Contains("<th align=left>zbozi</th>", html);
            Assert.Contains("<td align=left>A&lt;B</td>", html);
            Assert.Contains("<td align=right>3</td>", html);
            Assert.Contains("execute lcs.usp_reserve_gat_new  -- @utvar=5", Database.Statements);
            Assert.True(Said("Download: "));
        }

        [Fact]
        public void ExportRezerv_RefusesAColumnTypeItCannotWrite()
        {
            Rows("execute lcs.usp_reserve_gat_new", "hotovo,bool", new object[] { true });
            Assert.Throws<NrsException>(() => Host.Call("ExportRezervCwl", "reserve_html", null, Params("utvar=5")));
            Assert.True(Said("Error: GatHoney000061 (Boolean)"));
        }

        /// <summary>The service configuration of function 0 in folder 0 (lcs.pomocny_text in folder 10890).</summary>
        private static void ServiceConfiguration(string folders) => Rows("WHERE s.cislo_poradace = 10890", "poznamka,string", new object[] { folders });

        private const string Activities = "aktivita,int,sklad,int,organizace,int,expozitura,int,kmen,int,vyr_cis,int,sarze,int,vydejka,int,prijemka,int,pocet,decimal,pocet_jednotka,decimal,jednotka,int,zakazka,int,varianta,int,stav_real,int,poznamka,string,zpus_dopravy,int,kos,int";

        [Fact]
        public void GenExterniOpravy_LendsTheActivitysGoodsToTheRecipientAsAnItemPair()
        {
            Registration.ReadLines(new[] { "folder 90 825" });
            ServiceConfiguration("90");
            Rows("WHERE A.cislo_subjektu IN (61)", Activities, new object[] { 61, 3, 9, null, 501, null, null, null, null, 1m, 1m, 7, 111, null, 0, "vadný displej\nvíc", null, null });
            Rows("and cislo_vztahu=10804", "cislo_objektu,int", new object[] { 701 });
            Rows("from lcs.vnitro_sk_polozka where cislo_objektu=701", "pocet,decimal,umisteni,int,zdroj,int,sarze,int,vyrobek,int,varianta_zbozi,int", new object[] { 2m, 15, 501, null, 88, null });

            NrsCowley job = Host.Call("GenExterniOpravyCwl", "gen_externi_opravy", new[] { 61 }, Params("organizace=9"));

            int loan = job.ResultSet.Single();
            Assert.Equal(90, ParamsOf(job)["por_zapujcky"]);
            Datastore items = Entries(825, loan);
            Assert.Equal(new object[] { 501, 501 }, items.Rows.Cast<DataRow>().Select(r => r["zdroj"]));
            Assert.Equal(new object[] { 15, 9 }, items.Rows.Cast<DataRow>().Select(r => r["umisteni"]));
            Assert.Equal(new object[] { DBNull.Value, "A" }, items.Rows.Cast<DataRow>().Select(r => r["zapujcka"]));
            Assert.Equal(new object[] { 3, 9 }, new[] { "sklad", "prijemce" }.Select(c => Master(825, loan, c)));
            Assert.Contains(Database.Relations, r => r.Relation == 22317 && r.Record == loan && r.Related == 61);
        }

        private static System.Collections.Generic.Dictionary<string, object> ParamsOf(NrsCowley job) =>
            job.Params.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => job.Params.Rows[0][c]);

        [Fact]
        public void GenExterniOpravy_NeedsARecipient()
        {
            ServiceConfiguration("");
            Assert.Throws<NrsException>(() => Host.Call("GenExterniOpravyCwl", "gen_externi_opravy", new[] { 61 }, Params("por_zapujcky=90")));
            Assert.Contains("Error: GatHoney000053", Host.Messages);
        }

        [Fact]
        public void GenOcOdchylky_RunsTheAdditionalCostFunctionWithTheIssuesAmountAndLinksItsDocument()
        {
            Record(211, 20, "", "cislo_objektu,int", new object[] { 201 });
            Rows("select cislo_objektu from lcs.sk_polozka where cislo_subjektu = 20", "cislo_objektu,int", new object[] { 201 });
            Rows("isnull(fv.zaklad3,0)+isnull(fv.zaklad4,0) + sh.cena_evid_celkem end", "castka,decimal", new object[] { 170m });
            Rows("where cislo_poradace = 1351 and reference_subjektu ='ZBOŽÍ'", "cislo_subjektu,int", new object[] { 81 });
            Rows("from lcs.karta_dn where reference_subjektu ='ODCHYLKA'", "cislo_subjektu,int", new object[] { 82 });
            Rows("where f.cislo_tridy = 394", "cislo_poradace,int", new object[] { 94 });
            Registration.ReadLines(new[] { "folder 94 394" });

            NrsCowley job = Host.Call("GenOcOdchylkyCwl", "vygenerovani_ocn_gat", new[] { 20 });

            int costs = job.ResultSet.Single();
            Assert.Equal(new object[] { "2", 170m, 81, 82 }, new[] { "zpusob", "castka", "typ_dn", "kartadn" }.Select(c => Master(394, costs, c)));
            Assert.Equal(201, Entries(394, costs).Rows[0]["pohyb_polozka"]);
            Assert.Contains(Database.Relations, r => r.Relation == 22357 && r.Record == costs && r.Related == 20);
        }

        [Fact]
        public void GenPredStanCeny_PresetsThePriceFromTheListPriceRateDutyAndFormula()
        {
            Rows("where cp.cislo_objektu= 300", "cislo_subjektu,int,cislo_radky,int,zdroj,int,merna_jednotka,int,cena,decimal,koncova_cena_jedn,decimal,ostatni_naklady,decimal,doprava,decimal,kod_meny,string",
                new object[] { 50, 1, 501, 7, 10m, 0m, 0m, 0m, "EUR" });
            Rows("from lcs.nc_vzorec v", "pocetni_vyraz,string,typ_aktualizovane_ceny,string,vychozi_cenova_uroven,int", new object[] { "vychozi_cena*2", "1", 1 });
            Rows("from lcs.koeficient k", "koef1,decimal,koef2,decimal,koef3,decimal,koef4,decimal,koef5,decimal", new object[] { 1m, 1m, 0m, 0m, 0m });
            Rows("from lcs.kurzovy_listek k", "kurz,decimal", new object[] { 25m });
            Rows("isnull(csa.smluvni_sazba_cla,0)", "sazba,decimal", new object[] { 5m });
            Rows("select merna_jednotka from lcs.kmenova_karta_skladu where cislo_subjektu = 501", "mj,int", new object[] { 7 });

            Host.Call("GenPredStanCenyCwl", "VypocetPSC", new[] { 300 });

            // 10 × rate 25 × (1 + 5 % duty) = 262.50, doubled by the formula; the price record's extender rounds it
            Database.StoredRecord price = Database.Records.Single(r => r.ClassNumber == 783);
            Assert.Equal(501, price.Master.Rows[0]["zdroj"]);
            Assert.Contains(Database.Statements, s => s.Contains("cena = round(262.50*2,2) where cislo_nonsubjektu= " + price.RecordNumber));
            Assert.Contains("update lcs.predem_stanovena_cena set cena = round(cena,2) where cislo_nonsubjektu = " + price.RecordNumber, Database.Statements);
            Assert.Contains("Info: Přepočteno 1 položek z 1 vybraných.", Host.Messages);
        }

        [Fact]
        public void GenPredStanCeny_WarnsAndGoesOnWhenThePriceListHasNoFormula()
        {
            Rows("where cp.cislo_objektu= 300", "cislo_subjektu,int,cislo_radky,int,zdroj,int,merna_jednotka,int,cena,decimal,kod_meny,string", new object[] { 50, 4, 501, 7, 10m, "" });

            Host.Call("GenPredStanCenyCwl", "VypocetPSC", new[] { 300 });

            Assert.True(Said("Error: [214/0/50] Nepodařilo se načíst právě jeden vzorec"));
            Assert.True(Said("Warning: [214/0/0] Došlo k chybě při výpočtu předem stanovené ceny pro řádek 4."));
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 783);
        }

        [Fact]
        public void GenSrvVydejek_IssuesTheActivitiesGoodsPerOrganisationAndWarehouse()
        {
            Noris.Repo.Functions.Register(new Noris.Repo.Functions.Info { Number = 0, Name = "Výdejky" });
            ServiceConfiguration("44");
            Record(210, 70, "nazev_subjektu=P1");
            Rows("WHERE A.cislo_subjektu IN (61,62)", Activities,
                new object[] { 61, 3, 9, null, 501, null, null, null, 70, 1m, 2m, 7, 111, null, 0, null, null, null },
                new object[] { 62, 4, 9, null, 502, null, null, null, null, 1m, 1m, 7, 112, null, 0, null, null, null });

            NrsCowley job = Host.Call("GenSrvVydejekCwl", "GenSrvVydejek", new[] { 61, 62 });

            Assert.Equal(2, job.ResultSet.Count);
            int first = job.ResultSet[0];
            Assert.Equal(new object[] { 3, 9, "P1" }, new[] { "sklad", "organizace", "nazev_subjektu" }.Select(c => Master(211, first, c)));
            Assert.Equal(new object[] { 501, 2m, 7 }, new[] { "zdroj", "pocet_jednotka", "jednotka" }.Select(c => Entries(211, first).Rows[0][c]));
            Assert.Contains(Database.Relations, r => r.Relation == 10747 && r.Record == first && r.Related == 61);
            Assert.Contains(Database.Relations, r => r.Relation == 10750 && r.Record == first && r.Related == 111);
        }

        [Fact]
        public void GenSrvVydejek_RefusesActivitiesThatDoNotAllReadBack()
        {
            ServiceConfiguration("44");
            Assert.Throws<NrsException>(() => Host.Call("GenSrvVydejekCwl", "GenSrvVydejek", new[] { 61 }));
            Assert.Contains("Error: GatHoney000009 (0, 1)", Host.Messages);
        }

        [Fact]
        public void GenSrvPrevodek_IssuesTheActivitiesToTheReceiptWarehouseAndReceivesThemThere()
        {
            ServiceConfiguration("44,45,46");
            Registration.ReadLines(new[] { "folder 44 211", "folder 45 210", "folder 46 37" });
            Rows("SELECT sklad FROM lcs.sk_config WHERE cislo_poradace = 45", "sklad,int", new object[] { 8 });
            // the issue is record 1, its item object 2
            Rows("select cislo_objektu from lcs.sk_polozka where cislo_subjektu=1", "cislo_objektu,int", new object[] { 2 });
            Rows("WHERE A.cislo_subjektu IN (61)", Activities, new object[] { 61, 3, 9, null, 501, null, null, null, null, 1m, 2m, 7, 111, null, 0, null, null, null });

            NrsCowley job = Host.Call("GenSrvPrevodekCwl", "GenSrvPrevodek", new[] { 61 });

            Database.StoredRecord issue = Database.Records.Single(r => r.ClassNumber == 211);
            Assert.Equal(new object[] { 3, 8 }, new[] { "sklad", "sklad2" }.Select(c => issue.Master.Rows[0][c]));
            Assert.Equal(111, issue.Entries.Rows[0]["obchodni_pripad"]);
            Assert.Contains("realizuj 211:" + issue.RecordNumber, Database.Changes);
            Database.StoredRecord receipt = Database.Records.Single(r => r.ClassNumber == 210);
            Assert.Equal(new object[] { 501, 2m }, new[] { "zdroj", "pocet_jednotka" }.Select(c => receipt.Entries.Rows[0][c]));
        }

        [Fact]
        public void GenSrvPrevodek_NeedsAllThreeFolders()
        {
            ServiceConfiguration("44");
            Registration.ReadLines(new[] { "folder 44 211" });
            Assert.Throws<NrsException>(() => Host.Call("GenSrvPrevodekCwl", "GenSrvPrevodek", new[] { 61 }));
            Assert.Equal(new[] { "Warning: GatHoney000066 (0, 0)", "Warning: GatHoney000014 (0, 0)", "Error: GatHoney000065" }, Host.Messages);
        }
    }
}
