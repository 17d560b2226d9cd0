/*
 * Continues the CowleyTests partial class and shares its constructor and its Related and Stored
 * helpers. The tests cover package splitting and cancelling, package release, wage-code
 * adjustment, job release and closing, slip cleanup, bonus evidence, plan withdrawal, dispatch
 * issue and package creation. Each test sets up records and served query rows, runs a function
 * through Host.Call or RunBehindCheck, then checks stored data, relations, statements and
 * messages. Refusals show up in one of two ways, depending on the function: a thrown NrsException
 * with a message, or a message checked by Said with the data left unchanged.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;
using static Torrador.Tests.Stand;

namespace Torrador.Tests
{
    public partial class CowleyTests
    {
        /// <summary>012's WMS configuration row (each column it reads), with the folder of new batches.</summary>
        private static void WmsConfig()
        {
            // There are 24 column names, all typed as string below. Adding a name here requires
            // raising the 23 nulls in the row to match.
            string config = "maska_reference_zony oznamovat_zmeny_skladu online_inventura wms_ukoly inventurni_mez umisteni_nenalezeno inventura_funkce_1 inventura_funkce_2 inventura_funkce_3 inventura_filtr_2 inventura_filtr_3 interval_zprav_wms sablona_zprav_wms rychle_potvrzovani nactene_radky zamek_ceny podpora_kardex skryvat_kardex_police simulace_kardex prihlasovat_kardex_veze kardex_dual_tray sady_vc_od poradac_vyrobnich_cisel castecna_shoda_retezcu";
            // The row holds one string value, then 23 nulls, then poradac_sarzi 15, giving 25
            // values for 25 columns. RozdeleniPoObalech expects 15 as the folder of new batches.
            Database.AddRows("from lcs.wms_modul_config_22", string.Join(",", config.Split(' ').Select(c => c + ",string")) + ",poradac_sarzi,int", new object[] { "" }.Concat(Enumerable.Repeat((object)null, 23)).Concat(new object[] { 15 }).ToArray());
            // Called after the rows are added, so the reload can read this configuration.
            Noris.Cyvelin.WMS.Stores.WmsConfig.Reload();
        }

        [Fact]
        public void RozdeleniPoObalech_SplitsTheReceiptLineIntoPackagesWithTheirBatches()
        {
            // Loads the configuration first, so its poradac_sarzi of 15 is present for the final
            // folder check.
            WmsConfig();
            // The receipt line, object 101, holds 10 units of source 100 with no batch and no
            // package.
            Record(210, 3, V("organizace", 9), "cislo_objektu,int,zdroj,int,pocet_jednotka,decimal,vyrobni_cislo,int,uz_id1,int", new object[] { 101, 100, 10m, null, null });
            string radek = "stav,string,vyrobni_cislo,int,zdroj,int,sklad,int,uz_id1,int,sledovat_sarze,string,sledovat_uz_id1,string,cislo_subjektu,int,organizace,int";
            // The same line row is served for both the locking read and the joined read. It has
            // batch tracking "A" and belongs to record 3.
            Database.AddRows("from lcs.sk_polozka p with (updlock, rowlock)", radek, new object[] { "0", null, 100, 3, null, "A", "N", 3, 9 });
            Database.AddRows("from lcs.sk_polozka p join lcs.kmenova_karta_skladu kks", radek, new object[] { "0", null, 100, 3, null, "A", "N", 3, 9 });
            // Serves the line's quantity 10, source 100 and unit 5. The next row maps object 101
            // back to record 3.
            Database.AddRows("select p.pocet_jednotka, p.zdroj zdroj", "pocet_jednotka,decimal,zdroj,int,jednotka,int", new object[] { 10m, 100, 5 });
            Database.AddRows("select cislo_subjektu from lcs.sk_polozka where cislo_objektu = 101", "cislo_subjektu,int", new object[] { 3 });
            NrsCowley cwl = NrsCowley.GetCowley(210, "RozdeleniPoObalech", 0, true);
            cwl.DataContainer.Datastores["Master"] = new Datastore("Master");
            // The baleni variable keeps a reference to the Entries datastore, so rows added to it
            // after InitDynamicPage reach the function.
            Datastore baleni = cwl.DataContainer.Datastores["Entries"] = Datastore.CreateDatastore("pocet,decimal,externi_sarze,string");
            cwl.Initialize(101);
            // The page is initialised after Initialize(101) and before the user's rows are added,
            // which matches the order of a dialog.
            cwl.InitDynamicPage(new Noris.UI.DynamicPage_Data.InitDynamicPageEventArgs());
            // The user splits the 10 pieces into packages of 4 and 6 with their own batches.
            baleni.Rows.Add(4m, "A");
            baleni.Rows.Add(6m, "B");
            // The new total of 10 equals 4 + 6, the sum of the two package rows.
            cwl.DataContainer.Datastores["Master"].SetItem(0, "novy_pocet_jednotka", 10m);
            cwl.RunDialog();
            Datastore lines = Entries(210, 3);
            // The line is expected to become two lines of 4 and 6. Each has a new batch whose
            // external name is "A" or "B", and both batches are in folder 15.
            Assert.Equal(new[] { 4m, 6m }, lines.AsEnumerable().Select(r => Datastore.GetItem<decimal>(r, "pocet_jednotka")));
            int[] sarze = lines.AsEnumerable().Select(r => Datastore.GetItem<int>(r, "vyrobni_cislo")).ToArray();
            Assert.Equal(new[] { "A", "B" }, sarze.Select(s => Master<string>(161, s, "externi_sarze")));
            Assert.All(sarze, s => Assert.Equal(15, Database.Load(161, s).FolderNumber));
        }

        [Fact]
        public void RozdeleniPoObalech_RefusesARealisedLine()
        {
            // The joined read reports state "1", so the call must throw before any split.
            Database.AddRows("from lcs.sk_polozka p join lcs.kmenova_karta_skladu kks", "stav,string,sledovat_sarze,string", new object[] { "1", "A" });
            Assert.Throws<NrsException>(() => Host.Call("RozdeleniPoObalechCwl", "RozdeleniPoObalech", new[] { 101 }));
            Assert.Contains("Error: Položka příjemky již byla zrealizována.", Host.Messages);
        }

        [Fact]
        public void StornovatBaleni_CancelsAPackageNotYetReceived()
        {
            // Package 80 has shipment state 10 and reference "B-80".
            Record(22351, 80, V("stav_zasilky", 10, NrsInstance.ReferenceColumn, "B-80"));
            // The receipt-line query finds no object and a count of 0. Cancellation must set state
            // 40 and post the info message.
            Database.AddRows("from lcs.sk_polozka p where p.typ = '1'", "cislo_objektu,int,stav,string,pocet,int", new object[] { null, null, 0 });
            Host.Call("StornovatBaleniCwl", "StornovatBaleni", new[] { 80 });
            Assert.Equal(40, Master<int>(22351, 80, "stav_zasilky"));
            Assert.True(Said("Info", "Nepřijaté balení 'B-80' bylo stornováno."));
        }

        [Fact]
        public void StornovatBaleni_RefusesAPackageOnAnUnrealisedReceipt()
        {
            Record(22351, 80, V("stav_zasilky", 10, NrsInstance.ReferenceColumn, "B-80"));
            Database.AddRows("from lcs.sk_polozka p where p.typ = '1'", "cislo_objektu,int,stav,string,pocet,int", new object[] { 101, "0", 1 });
            Host.Call("StornovatBaleniCwl", "StornovatBaleni", new[] { 80 });
            Assert.True(Said("Error", "Balení 'B-80' je použito na nezrealizované příjemce."));
            Assert.Equal(10, Master<int>(22351, 80, "stav_zasilky"));
        }

        /// <summary>
        /// Runs on record 5 with original code 1, reduction code 2 and a chosen new code. Only the
        /// new code varies between tests.
        /// </summary>
        private static NrsCowley UpravaMzdy(int cmsNove) =>
            Host.Call("UpravaVypoctuMzdyCwl", "UpravaVypoctuMzdy", new[] { 5 }, P(("cms_puvodni", 1), ("cms_snizeni", 2), ("cms_nove", cmsNove)));

        [Fact]
        public void UpravaVypoctuMzdy_MovesTheUnreducedHoursToTheNewWageCode()
        {
            // Each line holds a wage code, hours and an optional deduction id.
            string polozky = "cms,int,hodiny,decimal,id_srazky,int";
            // Payroll 5 has 10 hours on code 1 (deduction id 8) and 2.5 hours on code 2. Payroll
            // 6, for the same employee and month, has code 1 and 7.5 hours on code 3.
            Record(341, 5, V("rok", 2024, "mesic", 5, "zamestnanec", 21), polozky, new object[] { 1, 10m, 8 }, new object[] { 2, 2.5m, null });
            Record(341, 6, V("rok", 2024, "mesic", 5, "zamestnanec", 21), polozky, new object[] { 1, 10m, 8 }, new object[] { 3, 7.5m, null });
            // Record 8 of class 359, the same number as deduction id 8, holds 152.5.
            Record(359, 8, V("koruny", 152.5m));
            // The first header query finds payroll 5. The second finds payroll 6, standing as the
            // header found again after the rebuild.
            Database.AddRows("FROM lcs.mzdy_hlavicka h", "cislo_subjektu,int", new object[] { 5 });
            Database.AddRows("FROM lcs.mzdy_hlavicka WHERE rok", "cislo_subjektu,int", new object[] { 6 });
            NrsCowley cwl = UpravaMzdy(3);
            Database.StoredRecord predzpracovani = Database.Records.Single(r => r.ClassNumber == 483);
            // 10 − 2.5 = 7.5 hours move to code 3. 7.5 × 152.5 = 1143.75, which is asserted as the
            // whole 1144.
            Assert.Equal(7.5m, Datastore.GetItem<decimal>(predzpracovani.Master.Rows[0], "hodiny"));
            Assert.Equal(1144m, Datastore.GetItem<decimal>(predzpracovani.Master.Rows[0], "koruny"));
            Assert.Equal(3, Datastore.GetItem<int>(predzpracovani.Master.Rows[0], "cms"));
            // Payroll 5 must be gone and payroll 6 must keep only its code 3 line. Payroll 6 is
            // the one result, and the change entry names employee 21.
            Assert.Null(Database.Load(341, 5));
            Assert.Equal(new[] { 3 }, Entries(341, 6).AsEnumerable().Select(r => Datastore.GetItem<int>(r, "cms")));
            Assert.Equal(new[] { 6 }, cwl.ResultSet);
            Assert.Contains("payroll of employee 21", Database.Changes);
        }

        [Fact]
        public void UpravaVypoctuMzdy_KeepsThePayrollWhoseRebuildFails()
        {
            Record(341, 5, V("rok", 2024, "mesic", 5, "zamestnanec", 21), "cms,int,hodiny,decimal,id_srazky,int", new object[] { 1, 10m, 8 }, new object[] { 2, 2.5m, null });
            Database.AddRows("FROM lcs.mzdy_hlavicka h", "cislo_subjektu,int", new object[] { 5 });
            // The rebuild makes no new header, so the header is not found again.
            NrsCowley cwl = UpravaMzdy(3);
            // Without the second header row, payroll 5 must stay, no class 483 record may appear,
            // and the result set must be empty.
            Assert.NotNull(Database.Load(341, 5));
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 483);
            Assert.Empty(cwl.ResultSet);
        }

        [Fact]
        public void UpravaVypoctuMzdy_NeedsThreeDifferentWageCodes()
        {
            // A new code of 2 repeats the reduction code, so the three codes are not distinct and
            // the call must throw.
            Assert.Throws<NrsException>(() => UpravaMzdy(2));
            Assert.Contains("Error: GatTorrador002", Host.Messages);
        }

        [Fact]
        public void UvolnitBaleni_ReleasesAPackageGoingToProduction()
        {
            // Package 80 has shipment state "20" and release state "0".
            Record(22351, 80, V("stav_zasilky", "20", "lcs_uda_wms_zasilka_22_stav_uvolneni", "0"));
            // Queues answer 0 for the modal window the function opens.
            ModalWindows.Answers.Enqueue(0);
            NrsCowley cwl = Host.Call("UvolnitBaleniCwl", "UvolnitBaleni", new[] { 80 });
            // The release state must become 2, and package 80 is returned in the result set.
            Assert.Equal(2, Master<int>(22351, 80, "lcs_uda_wms_zasilka_22_stav_uvolneni"));
            Assert.Equal(new[] { 80 }, cwl.ResultSet);
        }

        [Fact]
        public void UvolnitBaleni_RefusesAPackageReleasedBefore()
        {
            // Release state "2" means the package was released before. The call posts the error
            // with reference "B-80" and returns no results.
            Record(22351, 80, V("stav_zasilky", "20", "lcs_uda_wms_zasilka_22_stav_uvolneni", "2", NrsInstance.ReferenceColumn, "B-80"));
            ModalWindows.Answers.Enqueue(0);
            NrsCowley cwl = Host.Call("UvolnitBaleniCwl", "UvolnitBaleni", new[] { 80 });
            Assert.True(Said("Error", "Balení 'B-80' již bylo uvolněno."));
            Assert.Empty(cwl.ResultSet);
        }

        [Fact]
        public void UvolnitZakazku_MakesAndReleasesAProductionOrderForTheJob()
        {
            // Job 60 carries stock 3, supplier 9 and standard operation 77.
            Record(22659, 60, V("sklad", 3, "dodavatel", 9, "standardni_operace", 77));
            // The configuration gives card 100 and folder 88 for the order the test expects.
            Database.GetConfiguration(22659, 0).Set("karta_fiktivniho_polotovaru", 100);
            Database.GetConfiguration(22659, 0).Set("poradac_vyrobnich_prikazu", 88);
            // Record 3 of class 151 gives department 33, which the order must carry.
            Record(151, 3, V("utvar", 33));
            Host.Call("UvolnitZakazkuCwl", "UvolnitZakazku", new[] { 60 });
            // Exactly one class 1188 record must appear in folder 88, with source 100, order
            // relation 60, stock 3 and department 33. A class 1190 record must take operation 77.
            Database.StoredRecord vp = Database.Records.Single(r => r.ClassNumber == 1188);
            Assert.Equal(88, vp.FolderNumber);
            Assert.Equal(new object[] { 100, 60, 3, 33 }, new[] { "source", "order_relation", "stock", "department" }.Select(c => (object)Datastore.GetItem<int>(vp.Master.Rows[0], c)));
            Assert.Equal(77, Datastore.GetItem<int>(Database.Records.Single(r => r.ClassNumber == 1190).Master.Rows[0], "standard_mfr_operation"));
            // The change entry names the new order's record number. The job's state must become
            // "A".
            Assert.Contains("PORelease 1188:" + vp.RecordNumber, Database.Changes);
            Assert.Equal("A", Master<string>(22659, 60, "stav_zakazky"));
        }

        [Fact]
        public void UzavritZakazku_CompletesTheOpenOrdersAndClosesTheJob()
        {
            Record(22659, 60, V("stav_zakazky", "A"));
            Record(1188, 5, V("status", "J"));
            // The query for open orders of job 60 returns order 5, which is in state "J".
            Database.AddRows("where status in ('N', 'J') and order_relation = 60", "cislo_subjektu,int", new object[] { 5 });
            Host.Call("UzavritZakazkuCwl", "UzavritZakazku", new[] { 60 });
            // Order 5 must move to "A" and job 60 must move to "U".
            Assert.Equal("A", Master<string>(1188, 5, "status"));
            Assert.Equal("U", Master<string>(22659, 60, "stav_zakazky"));
        }

        [Fact]
        public void UzavritZakazku_LeavesAJobWithUnfinishedWmsDocuments()
        {
            Record(22659, 60, V("stav_zakazky", "A", NrsInstance.ReferenceColumn, "Z-60"));
            // The query for WMS documents returns document 700. The job is left in "A", and an
            // error names reference "Z-60".
            Database.AddRows("from lcs.wms_doklad_22 wd", "cislo_nonsubjektu,int", new object[] { 700 });
            Host.Call("UzavritZakazkuCwl", "UzavritZakazku", new[] { 60 });
            Assert.True(Said("Error", "K zakázce 'Z-60' existují neukončené WMS doklady."));
            Assert.Equal("A", Master<string>(22659, 60, "stav_zakazky"));
        }

        [Fact]
        public void VymazNulovychPolozek_DropsTheZeroLinesOfTheSlip()
        {
            // Slip 4 has a line of 0 units on source 100 and a line of 3 on source 101. Only the
            // 101 line must remain.
            Record(211, 4, V("stav", "0"), "zdroj,int,pocet_jednotka,decimal", new object[] { 100, 0m }, new object[] { 101, 3m });
            RunBehindCheck(211, "VymazNulovychPolozek", new[] { 4 });
            Assert.Equal(new[] { 101 }, Entries(211, 4).AsEnumerable().Select(r => Datastore.GetItem<int>(r, "zdroj")));
        }

        [Fact]
        public void VypocetBonusuVyroba_WritesTheComputedBonusesAsActivityEvidence()
        {
            // The payment period is set to the same month as the served bonus row's period.
            Noris.LCS.HumanResources.Globals.PaymentPeriod = new System.DateTime(2024, 5, 1);
            // One bonus row: record 77 for employee 21, cost area 5, department 33, bonus 500.
            Database.AddRows("AND typ_bonusu = ProdukceSpotreba", "cislo_nonsubjektu,int,zamestnanec,int,nakladovy_okruh,int,utvar,int,obdobi,datetime,datum,datetime,bonus,decimal",
                new object[] { 77, 21, 5, 33, new System.DateTime(2024, 5, 1), new System.DateTime(2024, 5, 31), 500m });
            // No records are passed, only the wage component 7 and the department 33.
            Host.Call("VypocetBonusuVyrobaCwl", "VypocetBonusuVyroba", null, P(("mzdova_slozka", 7), ("utvar", 33)));
            Database.StoredRecord evidence = Database.Records.Single(r => r.ClassNumber == 1519);
            // The class 1519 evidence must carry worker 21, department 33, wage part 7 from the
            // parameter, wage 500, status "R" and flag "A".
            Assert.Equal(new object[] { 21, 33, 7, 500m, "R", "A" }, new object[] { Datastore.GetItem<int>(evidence.Master.Rows[0], "worker"), Datastore.GetItem<int>(evidence.Master.Rows[0], "department"),
                Datastore.GetItem<int>(evidence.Master.Rows[0], "wage_part"), Datastore.GetItem<decimal>(evidence.Master.Rows[0], "wage"), Datastore.GetItem<string>(evidence.Master.Rows[0], "status"),
                Datastore.GetItem<string>(evidence.Master.Rows[0], "lcs_uda_work_evidence_vypocet_bonusu") });
            Assert.Contains(Database.Statements, s => s.StartsWith("lcs.nsp_22_vypocet_bonusu_vyroba") || s.Contains("nsp_22_vypocet_bonusu_vyroba"));
            // Only the bonus records' wages are zeroed; other work evidence of the department keeps its wage.
            Assert.Contains(Database.Statements, s => s.Contains("SET wage = 0") && s.EndsWith("Ano='A'"));
            // The link statement must join the new evidence record with bonus row 77.
            Assert.Contains(Database.Statements, s => s.Contains("SET evidence_cinnosti = EvidenceCinnosti") && s.EndsWith("EvidenceCinnosti=" + evidence.RecordNumber + ", VyrobaBonusyZamestnanec=77"));
        }

        [Fact]
        public void VypocetBonusuVyroba_NeedsTheWageComponent()
        {
            // Leaving out mzdova_slozka must throw with the message that the parameter must be
            // filled.
            Assert.Throws<NrsException>(() => Host.Call("VypocetBonusuVyrobaCwl", "VypocetBonusuVyroba", null, P(("utvar", 33))));
            Assert.Contains("Error: Parametr 'Mzdová složka' musí být vyplněn", Host.Messages);
        }

        [Fact]
        public void VyraditPlan_WithdrawsTheConfirmedPlanAndMovesTheLaterOnesUp()
        {
            // Plan 8 is at workplace 4 in position 3, confirmed as "A".
            Record(22692, 8, V("pracoviste", 4, "poradi_plan", 3, "potvrzeni_plan", "A", "potvrdil_plan", 2));
            RunBehindCheck(22692, "VyraditPlan", new[] { 8 });
            // After withdrawal, the plan must be "N" with no position. A statement must shift the
            // later plans at workplace 4 up by one from position 3.
            Assert.Equal("N", Master<string>(22692, 8, "potvrzeni_plan"));
            Assert.Null(Database.Load(22692, 8).Master.GetItem<int?>(0, "poradi_plan"));
            Assert.Contains(Database.Statements, s => s.Contains("SET poradi_plan = poradi_plan - 1") && s.EndsWith("Pracoviste=4, Poradi=3"));
        }

        [Fact]
        public void VyraditPlan_LeavesAnUnconfirmedPlan()
        {
            // An unconfirmed plan ("N") only raises a warning and leaves no change.
            Record(22692, 8, V("pracoviste", 4, "poradi_plan", 3, "potvrzeni_plan", "N"));
            RunBehindCheck(22692, "VyraditPlan", new[] { 8 });
            Assert.True(Said("Warning", "Plán výroby není potvrzený."));
            Assert.Empty(Database.Changes);
        }

        [Fact]
        public void VystavitSouvisejiciExpedici_IssuesADispatchForEachIssuedOrder()
        {
            // Order 6 is issued (state "1") with stock 3 and a name. The tuple sets the target
            // folder parameter to 80.
            Record(213, 6, V("cislo_subjektu", 6, "stav", "1", "sklad", 3, NrsInstance.NameColumn, "Objednávka"));
            NrsCowley cwl = RunBehindCheck(213, "VystavitSouvisejiciExpedici", new[] { 6 }, ("cilovy_poradac", 80));
            // Exactly one class 214 record must result, in folder 80, with stock 3 and the order's
            // name. Relation 24858 from it must reach order 6.
            int expedice = cwl.ResultSet.Single();
            Assert.Equal(80, Database.Load(214, expedice).FolderNumber);
            Assert.Equal(3, Master<int>(214, expedice, "sklad"));
            Assert.Equal("Objednávka", Master<string>(214, expedice, NrsInstance.NameColumn));
            Assert.Equal(new[] { 6 }, Related(24858, expedice));
        }

        [Fact]
        public void VystavitSouvisejiciExpedici_RefusesAnOrderNotIssued()
        {
            // State "0" must throw, and the message must contain the reference "OV-6".
            Record(213, 6, V("stav", "0", NrsInstance.ReferenceColumn, "OV-6"));
            Assert.Throws<NrsException>(() => RunBehindCheck(213, "VystavitSouvisejiciExpedici", new[] { 6 }, ("cilovy_poradac", 80)));
            Assert.True(Said("Error", "LCSWH001348 (OV-6)"));
        }

        [Fact]
        public void VytvoreniBaleni_MakesTheCountOfPackagesOfEachCard()
        {
            // Card 100 with count 2 and packaging 60 must yield two packages, each with source 100
            // and primary packaging 60.
            NrsCowley cwl = RunBehindCheck(343, "VytvoreniBaleni", new[] { 100 }, ("pocet_baleni", 2), ("obal", 60));
            Assert.Equal(2, cwl.ResultSet.Count);
            Assert.All(cwl.ResultSet, b => Assert.Equal(new[] { 100, 60 }, new[] { Master<int>(22351, b, "zdroj"), Master<int>(22351, b, "primarni_obal") }));
        }

        [Fact]
        public void VytvoreniBaleni_NeedsACount()
        {
            // A count of 0 must throw with the message that the count must be greater than 0.
            Assert.Throws<NrsException>(() => RunBehindCheck(343, "VytvoreniBaleni", new[] { 100 }, ("pocet_baleni", 0)));
            Assert.Contains("Error: Počet balení musí být zadáno a větší než 0.", Host.Messages);
        }
    }
}
