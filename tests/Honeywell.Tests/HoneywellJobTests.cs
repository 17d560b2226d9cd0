/*
 * Runs the module's Cowley functions as the host calls them and checks what they leave behind.
 * Host.Call gets a function class or number, the function name, the selected record numbers, an
 * optional parameter row built by Params and optionally a folder. Each test then checks the
 * records, entries, relations, SQL statements, change log and messages that remain. Setup goes
 * through the static Stand helpers: canned query results given as a fragment of the statement
 * text, Registration lines binding folders to classes, and ServiceConfiguration for the service
 * folder list. Shared fixtures build a source warehouse document, an activity row layout and a
 * price-list item. RunBehindCheck starts a function without Host.Call. The constructor resets the
 * stand before every test.
 */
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

        /// <summary>
        /// Folder configuration 30 (class 197) starts with no invoice folder, and record 5 lies in
        /// folder 30. The parameter value 77 is written into that configuration, and the selection
        /// is handed back unchanged as the result set.
        /// </summary>
        [Fact]
        public void NastaveniPoradaceFaktur_WritesTheInvoiceFolderIntoTheFolderConfiguration()
        {
            Record(197, 30, "poradac_faktur=");
            Record(214, 5, 30, "");

            NrsCowley job = Host.Call("NastaveniPoradaceFakturCwl", "NastaveniPoradaceFaktur", new[] { 5 }, Params("poradac_faktur=77"), folderNumber: 30);

            Assert.Equal("77", Master(197, 30, "poradac_faktur"));
            Assert.Equal(new[] { 5 }, job.ResultSet);
        }

        /// <summary>
        /// Records 5 and 6 lie in folders 30 and 31, so there is no single folder configuration to
        /// write and the call must fail with TaldeZo000054.
        /// </summary>
        [Fact]
        public void NastaveniPoradaceFaktur_RefusesRecordsOfSeveralFolders()
        {
            Record(214, 5, 30, "");
            Record(214, 6, 31, "");
            Assert.Throws<NrsException>(() => Host.Call("NastaveniPoradaceFakturCwl", "NastaveniPoradaceFaktur", new[] { 5, 6 }));
            Assert.Contains("Error: TaldeZo000054", Host.Messages);
        }

        /// <summary>
        /// The price query sums count times price over card 100's items at level 3 and also counts
        /// all items and zero-priced ones. The sum 70 goes into cena, and one zero-priced item out
        /// of two raises the warning. The statement check shows that both the level and the card
        /// reach the SQL.
        /// </summary>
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

        /// <summary>
        /// Folder 14 of class 145 stores files in a temporary directory with ulozeni 1, and record
        /// 60 names f1.pdf there. The lookup by invoice name FV-1 and customer reference C9 returns
        /// record 60. The function reads that file and returns its bytes in Base64, with the
        /// customer number echoed.
        /// </summary>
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

        /// <summary>
        /// Without InvoiceNumber the call fails at once. FV-2 has no canned lookup rows, so no
        /// invoice is found. Messages must be exactly these two errors in this order.
        /// </summary>
        [Fact]
        public void DownloadInvoicePdf_NeedsTheInvoiceNumberAndAFoundInvoice()
        {
            Assert.Throws<NrsException>(() => Host.Call("DownloadInvoicePdfCwl", "DownloadInvoicePdf", null, Params("CustomerNumber=C9")));
            Assert.Throws<NrsException>(() => Host.Call("DownloadInvoicePdfCwl", "DownloadInvoicePdf", null, Params("InvoiceNumber=FV-2")));
            Assert.Equal(new[] { "Error: Invoice number is mandaory parametre.", "Error: No PDF found for invoice No. FV-2." }, Host.Messages);
        }

        /// <summary>
        /// Price list 40 already holds a line for 9, and the count query reports one item. The
        /// function issues the DELETE for the list's items, adds a line per matching stock card
        /// (501 and 502) with the card's unit, and sets uzivatelsky_stav to 1. The expected rows
        /// still begin with the existing line for 9.
        /// </summary>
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

        /// <summary>
        /// Organisation 12 is related to price type 33 through relation 6357. The new list takes 33
        /// as typ_ceny (read back as a long), organisation 12 and externi_nazev as its name. The
        /// card query is stubbed for list number 1, which supplies the new list's line for 501.
        /// Group 70 is linked to the list through relation 22277.
        /// </summary>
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

        /// <summary>
        /// Without a price-type relation for organisation 12, the call fails with GatHoney000077.
        /// </summary>
        [Fact]
        public void GenerujCenikOrg_RefusesAnOrganisationWithoutPriceType()
        {
            Assert.Throws<NrsException>(() => Host.Call("GenerujCenikCwl", "generuj_cenik_org", new[] { 12 }));
            Assert.True(Said("Error: GatHoney000077"));
        }

        // The header attributes of a warehouse document that the jobs copy.
        private const string Header = "organizace2=;expozitura=;expozitura2=;obchodni_pripad=;aktivita=;utvar=;typ_ceny=;zpus_dopravy=;sklad=;datum_kurzu=;switch_mena=;kurs=;jednotka_kursu=;prepocet_eur=;poznamka=;";

        /// <summary>
        /// Seeds source record 20 of the given class with organisation 9, EUR, the name Zdroj and a
        /// price date, plus item 201 for card 501 at −3, unit 7, VAT code 21 and price 10. Two
        /// lookups, matching differently spaced queries, map item 201 back to header 20, since the
        /// jobs are called with item numbers. Folder 44 gets warehouse 3 in the class 210
        /// configuration when the source is class 70, otherwise in class 211's.
        /// </summary>
        private static void SourceDocument(int classNumber)
        {
            Record(classNumber, 20, Header + "organizace=9;kod_meny=EUR;nazev_subjektu=Zdroj;datum_ceny=2024-01-31", "cislo_objektu,int,zdroj,int,pocet,decimal,jednotka,int,kod_dph,string,cena_jedn,decimal,datum_ceny,DateTime",
                new object[] { 201, 501, -3m, 7, "21", 10m, new DateTime(2024, 1, 31) });
            Rows("FROM lcs.sk_polozka  WHERE cislo_objektu IN (201)", "cislo_subjektu,int", new object[] { 20 });
            Rows("FROM lcs.sk_polozka WHERE cislo_objektu =201", "cislo_subjektu,int", new object[] { 20 });
            Database.GetConfiguration(classNumber == 70 ? 210 : 211, 44).Set("sklad", 3);
        }

        /// <summary>
        /// Called with item 201 of issue 20. The new class 211 record takes organisation, currency
        /// and name from the header and warehouse 3 from folder 44. Its line turns −3 into 3 and
        /// keeps unit, VAT code and price, and pohyb points at 20. Relation 22356 links the new
        /// issue back to 20.
        /// </summary>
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

        /// <summary>
        /// A class 70 source yields a receipt in class 210, whose line keeps the price date, and
        /// relation 5330 links the receipt to source 20.
        /// </summary>
        [Fact]
        public void VystaveniPrijemky_ReceivesACreditNotesLinesWithTheirPriceDate()
        {
            SourceDocument(70);

            Host.Call("VystaveniPrijemkyCwl", "vystaveni_prijemky", new[] { 201 }, Params("poradac=44"));

            Database.StoredRecord receipt = Database.Records.Single(r => r.ClassNumber == 210);
            Assert.Equal(new DateTime(2024, 1, 31), receipt.Entries.Rows[0]["datum_ceny"]);
            Assert.Contains(Database.Relations, r => r.Relation == 5330 && r.Record == receipt.RecordNumber && r.Related == 20);
        }

        /// <summary>
        /// Without the poradac parameter the call fails with the folder error.
        /// </summary>
        [Fact]
        public void VystaveniPrijemky_NeedsAFolder()
        {
            Assert.Throws<NrsException>(() => Host.Call("VystaveniPrijemkyCwl", "vystaveni_prijemky", new[] { 201 }));
            Assert.Contains("Error: Pořadač musí být zadán", Host.Messages);
        }
    
        /// <summary>
        /// Department 5, reference U1, passes utvar 5 to the reservation procedure, whose statement
        /// is recorded with the parameter as a trailing SQL comment. rezervy_U1.html in the cache's
        /// Download folder has left-aligned headers, left-aligned escaped text (A&lt;B becomes
        /// A&amp;lt;B) and right-aligned numbers. It is read back with the platform default
        /// encoding, and a Download message offers it.
        /// </summary>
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

        /// <summary>
        /// A bool column cannot be written, so the call fails naming the column's type, Boolean.
        /// </summary>
        [Fact]
        public void ExportRezerv_RefusesAColumnTypeItCannotWrite()
        {
            Rows("execute lcs.usp_reserve_gat_new", "hotovo,bool", new object[] { true });
            Assert.Throws<NrsException>(() => Host.Call("ExportRezervCwl", "reserve_html", null, Params("utvar=5")));
            Assert.True(Said("Error: GatHoney000061 (Boolean)"));
        }

        /// <summary>The service configuration of function 0 in folder 0 (lcs.pomocny_text in folder 10890).</summary>
        private static void ServiceConfiguration(string folders) => Rows("WHERE s.cislo_poradace = 10890", "poznamka,string", new object[] { folders });

        /// <summary>
        /// Column layout of the activities query. Test rows are positional object arrays and must
        /// keep this order.
        /// </summary>
        private const string Activities = "aktivita,int,sklad,int,organizace,int,expozitura,int,kmen,int,vyr_cis,int,sarze,int,vydejka,int,prijemka,int,pocet,decimal,pocet_jednotka,decimal,jednotka,int,zakazka,int,varianta,int,stav_real,int,poznamka,string,zpus_dopravy,int,kos,int";

        /// <summary>
        /// Folder 90 holds class 825 and is the service configuration's folder, which the function
        /// writes back into por_zapujcky. Activity 61 (warehouse 3, organisation 9, card 501, order
        /// 111) has internal item 701 through relation 10804, stored at location 15. The loan is
        /// expected with two lines for 501: at location 15 unmarked, then at 9 marked A. Its header
        /// has warehouse 3 and recipient 9, and relation 22317 leads back to the activity.
        /// </summary>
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

        /// <summary>
        /// Turns the first parameter row into a name-to-value map, so a test can read what the
        /// function wrote into its parameters.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, object> ParamsOf(NrsCowley job) =>
            job.Params.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => job.Params.Rows[0][c]);

        /// <summary>
        /// The folder is given but organizace is not, so the call fails with GatHoney000053.
        /// </summary>
        [Fact]
        public void GenExterniOpravy_NeedsARecipient()
        {
            ServiceConfiguration("");
            Assert.Throws<NrsException>(() => Host.Call("GenExterniOpravyCwl", "gen_externi_opravy", new[] { 61 }, Params("por_zapujcky=90")));
            Assert.Contains("Error: GatHoney000053", Host.Messages);
        }

        /// <summary>
        /// Issue 20 has item 201, and the invoice and cost query gives the amount 170. Type 81 and
        /// card 82 come from the lookups by ZBOŽÍ and ODCHYLKA, and folder 94 is bound to class
        /// 394. The new record takes zpusob 2, amount 170, type 81 and card 82, its line points at
        /// item 201, and relation 22357 leads back to issue 20.
        /// </summary>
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

        /// <summary>
        /// Item 50/1 for card 501 at 10 EUR is priced with formula vychozi_cena*2 from level 1,
        /// coefficients 1 and 1, rate 25 and duty 5. The card's unit 7 matches the item's unit.
        /// </summary>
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
            // The formula reaches SQL with vychozi_cena replaced by the computed base and wrapped
            // in round(..., 2), targeting the new price record.
            Assert.Contains(Database.Statements, s => s.Contains("cena = round(262.50*2,2) where cislo_nonsubjektu= " + price.RecordNumber));
            // The price record's extender runs a second rounding update on the same record.
            Assert.Contains("update lcs.predem_stanovena_cena set cena = round(cena,2) where cislo_nonsubjektu = " + price.RecordNumber, Database.Statements);
            // Counts processed items against selected items: one of one.
            Assert.Contains("Info: Přepočteno 1 položek z 1 vybraných.", Host.Messages);
        }

        /// <summary>
        /// The item has no formula row and no currency. The formula lookup logs an error for price
        /// list 50, and a warning then names row 4. No price record is written, yet the call ends
        /// without throwing.
        /// </summary>
        [Fact]
        public void GenPredStanCeny_WarnsAndGoesOnWhenThePriceListHasNoFormula()
        {
            Rows("where cp.cislo_objektu= 300", "cislo_subjektu,int,cislo_radky,int,zdroj,int,merna_jednotka,int,cena,decimal,kod_meny,string", new object[] { 50, 4, 501, 7, 10m, "" });

            Host.Call("GenPredStanCenyCwl", "VypocetPSC", new[] { 300 });

            Assert.True(Said("Error: [214/0/50] Nepodařilo se načíst právě jeden vzorec"));
            Assert.True(Said("Warning: [214/0/0] Došlo k chybě při výpočtu předem stanovené ceny pro řádek 4."));
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 783);
        }

        /// <summary>
        /// A rate of 0 leaves every item unpriced. The fragment ends in = 30, which is also how =
        /// 300 and = 301 begin, so one stub can serve both selected records. Neither gets a price,
        /// and the count reads zero of two.
        /// </summary>
        [Fact]
        public void GenPredStanCeny_SkipsEveryItemOfAPriceListWithoutARate()
        {
            Rows("where cp.cislo_objektu= 30", "cislo_subjektu,int,cislo_radky,int,zdroj,int,merna_jednotka,int,cena,decimal,kod_meny,string", new object[] { 50, 1, 501, 7, 10m, "EUR" });
            Rows("from lcs.nc_vzorec v", "pocetni_vyraz,string,typ_aktualizovane_ceny,string,vychozi_cenova_uroven,int", new object[] { "vychozi_cena*2", "1", 1 });
            Rows("from lcs.koeficient k", "koef1,decimal,koef2,decimal,koef3,decimal,koef4,decimal,koef5,decimal", new object[] { 1m, 1m, 0m, 0m, 0m });
            Rows("from lcs.kurzovy_listek k", "kurz,decimal", new object[] { 0m });
            Rows("select merna_jednotka from lcs.kmenova_karta_skladu where cislo_subjektu = 501", "mj,int", new object[] { 7 });

            Host.Call("GenPredStanCenyCwl", "VypocetPSC", new[] { 300, 301 });

            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 783);
            Assert.Contains("Info: Přepočteno 0 položek z 2 vybraných.", Host.Messages);
        }

        /// <summary>
        /// Activities 61 and 62 share organisation 9 but sit in warehouses 3 and 4, so two issues
        /// come back. The first takes warehouse 3, organisation 9 and the name P1 of receipt 70
        /// that activity 61 refers to. Its line carries card 501, quantity 2 in unit 7, and
        /// relations 10747 and 10750 link it to activity 61 and order 111.
        /// </summary>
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

        /// <summary>
        /// No activity rows are stubbed, so the read-back check fails and the call throws with
        /// GatHoney000009.
        /// </summary>
        [Fact]
        public void GenSrvVydejek_RefusesActivitiesThatDoNotAllReadBack()
        {
            ServiceConfiguration("44");
            Assert.Throws<NrsException>(() => Host.Call("GenSrvVydejekCwl", "GenSrvVydejek", new[] { 61 }));
            Assert.Contains("Error: GatHoney000009 (0, 1)", Host.Messages);
        }

        /// <summary>
        /// Folders 44, 45 and 46 are bound to classes 211, 210 and 37, and folder 45 has warehouse
        /// 8. The class 211 record moves activity 61's goods from warehouse 3 to sklad2 8, with
        /// order 111 on its line. It is posted, and a class 210 record with card 501 and quantity 2
        /// follows.
        /// </summary>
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

        /// <summary>
        /// With only folder 44 configured and bound, the call logs two warnings and then the
        /// GatHoney000065 error, in exactly this order.
        /// </summary>
        [Fact]
        public void GenSrvPrevodek_NeedsAllThreeFolders()
        {
            ServiceConfiguration("44");
            Registration.ReadLines(new[] { "folder 44 211" });
            Assert.Throws<NrsException>(() => Host.Call("GenSrvPrevodekCwl", "GenSrvPrevodek", new[] { 61 }));
            Assert.Equal(new[] { "Warning: GatHoney000066 (0, 0)", "Warning: GatHoney000014 (0, 0)", "Error: GatHoney000065" }, Host.Messages);
        }
    
        /// <summary>
        /// Folders 120 and 135 are bound to classes 111 and 37, and receipt 20 in state 1 has one
        /// line for card 501 with a note. The order lands in folder 120 with organisation 9. The
        /// activity is named reference - name of the card and points at the order. It takes status
        /// 333, the line note and the receipt name as externi_cislo, and its line holds 601,
        /// related to 501 through 10717.
        /// </summary>
        [Fact]
        public void GenSrvZakAkt_MakesAServiceOrderAndAnActivityPerReceiptLine()
        {
            ServiceConfiguration("120,135");
            Registration.ReadLines(new[] { "folder 120 111", "folder 135 37" });
            Record(343, 501, "reference_subjektu=PUMP;nazev_subjektu=Čerpadlo");
            Record(210, 20, "stav=1;organizace=9;expozitura=;sklad=3;datum=2024-03-01;datum_plan_do=2024-03-08;reference_subjektu=SP-1;nazev_subjektu=Zák", "cislo_objektu,int,zdroj,int,vyrobni_cislo,int,pocet_jednotka,decimal,varianta_zbozi,int,vyrobek,int,lcs_udapol_sk_polozka_poznamka,string",
                new object[] { 201, 501, null, 1m, null, null, "bliká" });
            Rows("where s.reference_subjektu='3'", "cislo_subjektu,int", new object[] { 333 });
            Database.AddRelation(10717, 501, 0, 601);

            Host.Call("GenSrvZakAktCwl", "GenSrvZakAkt", new[] { 20 });

            Database.StoredRecord order = Database.Records.Single(r => r.ClassNumber == 111);
            Database.StoredRecord activity = Database.Records.Single(r => r.ClassNumber == 37);
            Assert.Equal(new object[] { 120, 9 }, new object[] { order.FolderNumber, order.Master.Rows[0]["organizace"] });
            Assert.Equal(new object[] { "PUMP - Čerpadlo", order.RecordNumber, 333, "bliká", "Zák" },
                new[] { "nazev_subjektu", "zakazka", "stav_real", "lcs_uda_aktivita_poznamka", "externi_cislo" }.Select(c => activity.Master.Rows[0][c]));
            Assert.Equal(601, activity.Entries.Rows[0]["zdroj"]);
            Assert.Contains(Database.Relations, r => r.Relation == 10749 && r.Record == 20 && r.Related == order.RecordNumber);
            Assert.Contains(Database.Relations, r => r.Relation == 10746 && r.Record == 20 && r.Related == activity.RecordNumber);
        }

        /// <summary>
        /// A receipt in state 2 is reported with TaldeZo000016 and skipped, so no class 111 record
        /// is made, and the call does not throw.
        /// </summary>
        [Fact]
        public void GenSrvZakAkt_SkipsADocumentThatIsNotInProgress()
        {
            ServiceConfiguration("120,135");
            Registration.ReadLines(new[] { "folder 120 111", "folder 135 37" });
            Record(210, 20, "stav=2");

            Host.Call("GenSrvZakAktCwl", "GenSrvZakAkt", new[] { 20 });

            Assert.True(Said("Error: [210/0/20] TaldeZo000016"));
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 111);
        }

        /// <summary>
        /// Builds and runs the function directly through NrsCowley rather than Host.Call, which
        /// stops this function with a licence error in GenerovaniPrepravy_TheLicenceCheckRefusesIt.
        /// The Cowley is returned so the caller can read its result set.
        /// </summary>
        private static NrsCowley RunBehindCheck(int classNumber, string function, params int[] records)
        {
            NrsCowley cowley = NrsCowley.GetCowley(classNumber, function, 0);
            cowley.Initialize(new Int32Array(records), null);
            cowley.Run();
            return cowley;
        }

        /// <summary>
        /// Folder 22069 is bound to class 22219, issue 20 for organisation 9 weighs 13, and the
        /// warehouse relation query returns 77. Record 55 reaches organisation 9 through relation
        /// 10708. The request is expected with typ 0, a weight text ending in 13.0 kg and the
        /// planned date from datum_plan. Relations come from the issue (22626), from 55 (22292) and
        /// from 77 (22269).
        /// </summary>
        [Fact]
        public void GenerovaniPrepravy_AsksForTheTransportOfTheReceiptsWithTheirWeight()
        {
            Registration.ReadLines(new[] { "folder 22069 22219" });
            Record(211, 20, "organizace=9;datum_plan=2030-05-02");
            Rows("FROM lcs.sk_polozka sp JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu=sp.zdroj WHERE sp.cislo_subjektu=20", "h,decimal", new object[] { 13m });
            Rows("on v.cislo_vztahu = 10820 and sh.sklad = v.cislo_vztaz_subjektu where sh.cislo_subjektu =20", "a,int", new object[] { 77 });
            Database.AddRelation(10708, 55, 0, 9);

            NrsCowley job = RunBehindCheck(211, "generovani_prepravy", 20);

            int request = job.ResultSet.Single();
            Assert.Equal(new object[] { "0", "GatHoney000101" + "13.0 kg", new DateTime(2030, 5, 2) }, new[] { "typ", "hmotnost", "plan_dodavka" }.Select(c => Master(22219, request, c)));
            Assert.Contains(Database.Relations, r => r.Relation == 22626 && r.Record == 20 && r.Related == request);
            Assert.Contains(Database.Relations, r => r.Relation == 22292 && r.Record == 55 && r.Related == request);
            Assert.Contains(Database.Relations, r => r.Relation == 22269 && r.Record == 77 && r.Related == request);
        }

        /// <summary>
        /// Through Host.Call the licence check stops the function with an error, and the change log
        /// stays empty.
        /// </summary>
        [Fact]
        public void GenerovaniPrepravy_TheLicenceCheckRefusesIt()
        {
            Assert.Throws<NrsException>(() => Host.Call("GenerovaniPrepravyCwl", "generovani_prepravy", new[] { 20 }));
            Assert.True(Said("Error: Funkce GenerovaniPrepravyCwl není pro toto datové místo licencována."));
            Assert.Empty(Database.Changes);
        }

        /// <summary>
        /// Items 11 and 12 belong to documents 1 and 2, so the selection is refused and no change
        /// is made.
        /// </summary>
        [Fact]
        public void GenerovaniProjektu_RefusesItemsOfSeveralInquiries()
        {
            Rows("SELECT DISTINCT cislo_subjektu FROM lcs.sk_polozka", "cislo_subjektu,int", new object[] { 1 }, new object[] { 2 });

            Assert.Throws<NrsException>(() => Host.Call("GenerovaniProjektuCwl", "vyst_projekt", new[] { 11, 12 }, Params("poradac_zakazek=120")));

            Assert.Contains("Error: Jsou označený položky náležející k více dokladům!", Host.Messages);
            Assert.Empty(Database.Changes);
        }

        [Fact]
        public void ImportyMezd_StopsAtItsStartAsNotYetImplemented()
        {
            Assert.Throws<NrsException>(() => Host.Call("ImportyMezdCwl", "impomzd_pp", new[] { 1 }, Params("obdobi=2024-01", "poradac=5")));
            Assert.Equal(new[] { "Error: Funkce zatím není zcela implementovaná." }, Host.Messages);
            Assert.Empty(Database.Statements);
        }

        /// <summary>
        /// Request 30 comes from 55 through relation 22292, and 55 relates to 56 through 10713. The
        /// order in folder 66 (class 213) takes organisation 55 and priority 0. Relations link it
        /// to the request (22240) and from 56 to the order (10781), and record 71, found by
        /// reference 01 in folder 22076, is linked to the request (22266).
        /// </summary>
        [Fact]
        public void ObjednavkaPrepravy_OrdersTheTransportOfTheRequestsFromTheirOrderer()
        {
            Registration.ReadLines(new[] { "folder 66 213" });
            Database.AddRelation(22292, 55, 0, 30);
            Database.AddRelation(10713, 55, 0, 56);
            Rows("WHERE cislo_poradace=22076 and reference_subjektu='01'", "cislo_subjektu,int", new object[] { 71 });

            Host.Call("ObjednavkaPrepravyCwl", "objednavka_prepravy", new[] { 30 }, Params("poradac=66"));

            Database.StoredRecord order = Database.Records.Single(r => r.ClassNumber == 213);
            Assert.Equal(new object[] { 55, 0 }, new[] { "organizace", "priorita" }.Select(c => order.Master.Rows[0][c]));
            Assert.Contains(Database.Relations, r => r.Relation == 22240 && r.Record == order.RecordNumber && r.Related == 30);
            Assert.Contains(Database.Relations, r => r.Relation == 10781 && r.Record == 56 && r.Related == order.RecordNumber);
            Assert.Contains(Database.Relations, r => r.Relation == 22266 && r.Record == 71 && r.Related == 30);
        }

        /// <summary>
        /// Request 30 already has an order, 99, through relation 22240. The function reports
        /// GatHoney000085 and makes no class 213 record, though the call does not throw.
        /// </summary>
        [Fact]
        public void ObjednavkaPrepravy_RefusesARequestAlreadyOrdered()
        {
            Registration.ReadLines(new[] { "folder 66 213" });
            Database.AddRelation(22292, 55, 0, 30);
            Database.AddRelation(22240, 99, 0, 30);

            Host.Call("ObjednavkaPrepravyCwl", "objednavka_prepravy", new[] { 30 }, Params("poradac=66"));

            Assert.Contains("Error: GatHoney000085", Host.Messages);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 213);
        }

        /// <summary>
        /// Seeds item 50/1 for card 501 at price 10 in unit 7, formula vychozi_cena+1 with type 2
        /// and level 4, coefficients 2 and 1, and offer price 900 for card 501 in unit 7. The where
        /// fragment picks which item query is stubbed.
        /// </summary>
        private static void PriceListItem(string where)
        {
            Rows(where, "cislo_subjektu,int,cislo_radky,int,zdroj,int,merna_jednotka,int,cena,decimal,koncova_cena_jedn,decimal,kod_meny,string", new object[] { 50, 1, 501, 7, 10m, 0m, "" });
            Rows("from lcs.nc_vzorec v join", "pocetni_vyraz,string,typ_aktualizovane_ceny,string,vychozi_cenova_uroven,int", new object[] { "vychozi_cena+1", "2", 4 });
            Rows("from lcs.koeficient k", "koef1,decimal,koef2,decimal,koef3,decimal,koef4,decimal,koef5,decimal", new object[] { 2m, 1m, 0m, 0m, 0m });
            Rows("from lcs.nabidkova_cena nc where nc.zdroj = 501", "cislo_subjektu,int,merna_jednotka,int", new object[] { 900, 7 });
        }

        [Fact]
        public void PrepocetNabCen4_RecalculatesTheOfferPriceOfBothLevelsWithDuty()
        {
            // prepocet_nab_cen4 runs only when function 0 is registered as an entry function.
            Noris.Repo.Functions.Register(new Noris.Repo.Functions.Info { Number = 0, IsEntryFunction = true });
            PriceListItem("where cp.cislo_objektu= 300");
            Rows("isnull(csa.smluvni_sazba_cla,0)", "sazba,decimal", new object[] { 5m });

            Host.Call("PrepocetNabCenCwl", "prepocet_nab_cen4", new[] { 300 });

            // 10 × (2 × 1 + 5 % duty) = 20.5, plus 1 from the formula, once per level
            Assert.Equal(2, Database.Statements.Count(s => System.Text.RegularExpressions.Regex.IsMatch(s, @"^update lcs.nabidkova_cena set cena=20\.50*\+1 where cislo_subjektu= 900$")));
            // The second level is read from druha_vychozi_cen_uroven through relation 22244.
            Assert.Contains(Database.Statements, s => s.Contains("v.druha_vychozi_cen_uroven") && s.Contains("vs.cislo_vztahu=22244"));
            // Offer price 900 is also recorded as changed.
            Assert.Contains("touch 0:900", Database.Changes);
        }

        /// <summary>
        /// Runs the same call under cs-CZ, whose decimal separator is a comma. The update must
        /// still hold 20.5 with a point, because the value goes into SQL text.
        /// </summary>
        [Fact]
        public void PrepocetNabCen4_WritesThePriceWithADecimalPointUnderACzechCulture()
        {
            Noris.Repo.Functions.Register(new Noris.Repo.Functions.Info { Number = 0, IsEntryFunction = true });
            PriceListItem("where cp.cislo_objektu= 300");
            Rows("isnull(csa.smluvni_sazba_cla,0)", "sazba,decimal", new object[] { 5m });
            // The thread culture is saved here and restored in finally, so a failing call does not
            // leave cs-CZ on the thread for later tests.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("cs-CZ");
            try
            {
                Host.Call("PrepocetNabCenCwl", "prepocet_nab_cen4", new[] { 300 });
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Contains(Database.Statements, s => System.Text.RegularExpressions.Regex.IsMatch(s, @"^update lcs.nabidkova_cena set cena=20\.50*\+1 where cislo_subjektu= 900$"));
        }

        [Fact]
        public void PrepocetNabCen2_RefusesAFunctionNotMarkedAsAnEntryFunction()
        {
            // With function 0 not marked as an entry function, prepocet_nab_cen2 fails with the
            // repository error.
            Noris.Repo.Functions.Register(new Noris.Repo.Functions.Info { Number = 0, IsEntryFunction = false });
            Assert.Throws<NrsException>(() => Host.Call("PrepocetNabCenCwl", "prepocet_nab_cen2", new[] { 300 }));
            Assert.Contains("Error: Funkce je chybně zavedena v repozitory - musí být označena jako položková.", Host.Messages);
        }

        /// <summary>
        /// Folder 40 (class 211) has invoice folder 65 and no cash folder, and issue 20 in state 0
        /// has one line of 2 × 50 for card 501. Type F with printer PRN1 first posts the issue and
        /// prints template 10611 for it twice. It then inserts an invoice with the same line and
        /// prints template 10613 for that invoice twice.
        /// </summary>
        [Fact]
        public void Prodej_PostsTheIssueAndInvoicesItPrintingBoth()
        {
            Registration.ReadLines(new[] { "folder 65 65", "folder 40 211" });
            Rows("select poradac_faktur, poradac_pokladna from lcs.sk_config where cislo_poradace=40", "poradac_faktur,int,poradac_pokladna,int", new object[] { 65, null });
            Record(211, 20, 40, "stav=0;organizace=9;platebni_podminka=", "cislo_objektu,int,zdroj,int,pocet_jednotka,decimal,cena_jedn,decimal", new object[] { 201, 501, 2m, 50m });

            NrsCowley job = Host.Call(211, "prodej_za_hotove", new[] { 20 }, Params("typ_dokladu=F", "tiskarna=PRN1"), null, 40);

            Database.StoredRecord invoice = Database.Records.Single(r => r.ClassNumber == 65);
            Assert.Equal(new object[] { 501, 2m, 50m }, new[] { "zdroj", "pocet_jednotka", "cena_jedn" }.Select(c => invoice.Entries.Rows[0][c]));
            Assert.Equal(new[] { "realizuj 211:20", "print template 10611 records 20 on PRN1 x2 (Server)", "insert 65:" + invoice.RecordNumber, "print template 10613 records " + invoice.RecordNumber + " on PRN1 x2 (Server)" },
                Database.Changes.Where(c => !c.StartsWith("recalc")));
            Assert.Equal(new[] { 20 }, job.ResultSet);
        }

        [Fact]
        public void Prodej_RefusesADocumentThatIsNotJustEntered()
        {
            // An issue in state 1 is refused with the state error, which names 211/0/20.
            Record(211, 20, "stav=1");
            Assert.Throws<NrsException>(() => Host.Call(211, "prodej_za_hotove", new[] { 20 }, Params("typ_dokladu=F"), null, 0));
            Assert.Contains("Error: [211/0/20] Funkce lze spustit pouze pro doklad ve stavu zavedeno.", Host.Messages);
        }
    }
}
