/*
 * Runs function extenders through the host's own function objects and checks their effects. Each
 * test seeds what the extender reads through the shared Stand helpers and starts the function as
 * the host would: class number, function name, records and accepted parameters. It then asserts on
 * stored records, on the Database.Changes and Database.Statements logs, or on Host.Messages. Some
 * helpers seed one scenario that a success test and a refusal test then vary by a single argument.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Cyvelin.WMS;
using NorisHost;
using Noris.Srv;
using Swift;
using Xunit;
using static Torrador.Tests.Stand;

namespace Torrador.Tests
{
    /// <summary>The function extenders of 009, on the functions they hook (012's and the host's) run as the host runs them.</summary>
    public class FunctionExtenderTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this Reset runs before each one and
        /// clears what the previous test seeded or logged.
        /// </summary>
        public FunctionExtenderTests() => Reset();

        /// <summary>
        /// Fetches the function for the class number and name, passes the record numbers as its
        /// selection, marks the parameters accepted so no parameter step runs, and runs it. An
        /// exception from the function reaches the caller, which is how refusal tests catch
        /// NrsException. The object is returned so ResultSet can be read.
        /// </summary>
        private static NrsCowley Run(int classNumber, string function, params int[] records)
        {
            NrsCowley cwl = NrsCowley.GetCowley(classNumber, function, 0, true);
            cwl.Initialize(new Int32Array(records), null);
            cwl.ParamsOK = true;
            cwl.Run();
            return cwl;
        }

        /// <summary>
        /// The one row here, name 'plast' and colour 6, holds exactly the values the card test
        /// later expects on the card.
        /// </summary>
        private static Datastore StrukturovaneCislo()
        {
            Datastore p = Datastore.CreateDatastore("nazev,string,barva,int");
            p.Rows.Add("plast", 6);
            return p;
        }

        [Fact]
        public void ChangePrimaryCardReference_CardTakesTheStructuredNumberOfTheSession()
        {
            Record(343, 100, V(NrsInstance.ReferenceColumn, "K-100"));
            // The session entry must be in place before the run: its values are expected on card
            // 100 afterwards, and the entry itself must be gone.
            Noris.Current.Session.UserData.Set("StrukturovaneCisloKKZM", new Noris.Cyvelin.Torrador.VytvoreniStrukturovanehoCislaCwl.StrukturovaneCisloResult(StrukturovaneCislo()));
            NrsInstance karta = NrsInstance.GetInstance(343);
            karta.Retrieve(100);
            NrsCowley cwl = NrsCowley.GetCowley(343, "ChangePrimaryCardReference", 0, true);
            cwl.Initialize(karta);
            cwl.ParamsOK = true;
            cwl.Run();
            Assert.Equal("plast", Master<string>(343, 100, "alternativni_nazev"));
            Assert.Equal(6, Master<int>(343, 100, "lcs_uda_kmenova_karta_skladu_barva"));
            Assert.False(Noris.Current.Session.UserData.ContainsKey("StrukturovaneCisloKKZM"));
        }

        [Fact]
        public void DotazNaPrefix_CancelledStructuredNumberDialogStopsAndDropsTheCharacters()
        {
            Record(557, 9, V("strukturovane_cislo", "A"));
            NrsCowley cwl = NrsCowley.GetCowley(343, "ChangePrimaryCardReference", 0);
            // Interactive lets the function ask questions, and the answer is queued before the
            // relation change that asks.
            cwl.Interactive = true;
            cwl.Initialize(NrsInstance.GetInstance(343));
            cwl.Params.SetItem(0, "prefix", 9);
            cwl.Params.SetItem(0, "doplnek", "X");
            // Queues the answer to the structured-number question, which the test treats as a
            // cancel: the change on 'prefix' must throw and clear the 'doplnek' value set above.
            ModalWindows.Answers.Enqueue(1);
            Assert.Throws<NrsException>(() => cwl.ChangeRelation(new RelationChangedEventArgs { RelationData = new RelationDataInfo { RelationColumnName = "prefix" } }));
            Assert.Contains("Question: function VytvoreniStrukturovanehoCisla", Host.Messages);
            Assert.True(cwl.Params.IsNull(0, "doplnek"));
        }

        /// <summary>
        /// Seeds folder 90 for class 210, a warehouse whose por_sarzi is the argument, and issue 4
        /// with a line of 2 units of source 100. The function is cast to set IsClient and the
        /// target folder. With 15 the new batch lands in folder 15; with 0 the run throws.
        /// </summary>
        private static NrsCowley NavaznaPrijemka(int porSarzi)
        {
            Noris.Repo.Folders.Register(new Noris.Repo.FolderInfo { FolderNumber = 90, ClassNumber = 210 });
            Record(151, 3, V("por_sarzi", porSarzi, NrsInstance.ReferenceColumn, "S3"));
            Record(211, 4, V("stav", "1"), "cislo_objektu,int,zdroj,int,sklad,int,pocet_jednotka,decimal", new object[] { 41, 100, 3, 2m });
            Database.AddRows("ISNULL(ssk.sledovat_sarze, kks.sledovat_sarze)", "sledovat_sarze,string", new object[] { "A" });
            var cwl = (Noris.LCS.Shared.SklPohybNavDokl)NrsCowley.GetCowley(211, "vystav_navaznou_prj", 0);
            cwl.IsClient = true;
            cwl.TargetFolderNumber = 90;
            cwl.Initialize(41);
            cwl.ParamsOK = true;
            cwl.Run();
            return cwl;
        }

        [Fact]
        public void DOVystavNavaznouPrj_GivesTheReceiptLinesANewBatch()
        {
            int prijemka = NavaznaPrijemka(15).ResultSet.Single();
            // The first receipt line's vyrobni_cislo is the batch the extender created.
            int sarze = Entries(210, prijemka).GetItemInt32(0, "vyrobni_cislo");
            Assert.Equal(15, Database.Load(161, sarze).FolderNumber);
            Assert.Equal(new object[] { 100, "S" }, new object[] { Master<int>(161, sarze, "zdroj"), Master<string>(161, sarze, "typ") });
        }

        [Fact]
        public void DOVystavNavaznouPrj_NeedsTheBatchFolderOfTheWarehouse()
        {
            Assert.Throws<NrsException>(() => NavaznaPrijemka(0));
            Assert.Contains("Error: Sklad 'S3' nemá zadaný výchozí pořadač šarží.", Host.Messages);
        }

        [Fact]
        public void GetData_OffersTheWarehousesWithTheirPackageCountForProductPutaway()
        {
            Record(22257, 700, V(NrsInstance.ReferenceColumn, "rp_zaskladneni_hv"));
            // The table must be named 'params'; its row gives WMS function 700 (seeded above),
            // warehouse 3 and user 7.
            Datastore terminal = Datastore.CreateDatastore("funkceWMS,int,sklad,int,userid,int");
            terminal.TableName = "params";
            terminal.Rows.Add(700, 3, 7);
            Database.AddRows("from lcs.wms_modul_config_22", "maska_reference_zony,string", new object[] { "" });
            Database.AddRows("from lcs.wms_funkce_22 f", "std_fce,int,base_fce,int,parametry,string", new object[] { 0, 0, "" });
            Host.Call("GetDataCwl", "GetData", null, new Dictionary<string, object> { ["code"] = "sklad" }, new[] { terminal });
            Assert.Contains(Database.Statements, s => s.Contains("AS 'Počet balení'") && s.Contains("WHERE sklad.typ_skladu in ('P','V')"));
        }

        /// <summary>
        /// Issue 4 carries package 80 ('B-80'), and the canned count of breakdowns holding it
        /// decides the case: 2 makes realisation refuse, 1 lets it through.
        /// </summary>
        private static void Rozpady(int pocet)
        {
            Record(211, 4, V("typ", "2"), "cislo_objektu,int,uz_id1,int", new object[] { 41, 80 });
            Record(22351, 80, V(NrsInstance.ReferenceColumn, "B-80"));
            Database.AddRows("select distinct p.uz_id1", "uz_id1,int", new object[] { 80 });
            Database.AddRows("select count(*) from lcs.stav_sk_rozpad where", "pocet,int", new object[] { pocet });
        }

        [Fact]
        public void KontrolaBaleni_RefusesAnIssueThatSplitsAPackage()
        {
            Rozpady(2);
            Assert.Throws<NrsException>(() => Run(211, "realizuj", 4));
            Assert.Contains(Host.Messages, m => m.StartsWith("Warning: ") && m.EndsWith("Balení 'B-80' nelze dělit do více rozpadů."));
            Assert.Contains("Error: Realizací dokladu by došlo k rozdělění balení do více rozpadů.", Host.Messages);
        }

        [Fact]
        public void KontrolaBaleni_LetsAWholePackageGo()
        {
            Rozpady(1);
            Run(211, "realizuj", 4);
            Assert.DoesNotContain(Host.Messages, m => m.StartsWith("Error"));
            Assert.Contains("realizuj 211:4", Database.Changes);
        }

        [Fact]
        public void KontrolaBaleniVnitroprevod_RefusesATransferThatSplitsAPackage()
        {
            Record(22351, 80, V(NrsInstance.ReferenceColumn, "B-80"));
            Database.AddRows("from lcs.vnitro_sk_polozka p", "uz_id1,int", new object[] { 80 });
            Database.AddRows("select count(*) from lcs.stav_sk_rozpad where", "pocet,int", new object[] { 2 });
            // Class number 0 is passed; the check still runs on transfer 5, as the asserted lines
            // query with p.cislo_subjektu = 5 shows.
            Assert.Throws<NrsException>(() => Run(0, "realizuj", 5));
            Assert.Contains("Error: Realizací dokladu by došlo k rozdělění balení do více rozpadů.", Host.Messages);
            Assert.Contains(Database.Statements, s => s.Contains("from lcs.vnitro_sk_polozka p") && s.Contains("p.cislo_subjektu = 5"));
        }

        [Fact]
        public void POComplete_CancelsTheOpenPackagesWithoutStockOfTheCompletedOrder()
        {
            Record(1188, 5, V("status", "J"));
            Record(22351, 80, V("stav_zasilky", 10));
            Record(22351, 81, V("stav_zasilky", 10, NrsInstance.ReferenceColumn, "B-81"));
            // Packages 80 and 81 are both in state 10. Package 80 has null stock and must go to
            // 40, while 81 has 3 and stays at 10 with a warning.
            Database.AddRows("WHERE vs.cislo_vztahu = 24938", "cislo_subjektu,int,pocet_stav,decimal", new object[] { 80, null }, new object[] { 81, 3m });
            Run(1188, "POComplete", 5);
            Assert.Equal(40, Master<int>(22351, 80, "stav_zasilky"));
            Assert.Equal(10, Master<int>(22351, 81, "stav_zasilky"));
            Assert.Contains(Database.Statements, s => s.StartsWith("delete lcs.vztahysubjektu where cislo_vztahu in (24935, 24936) and cislo_subjektu = 5"));
            Assert.Contains(Host.Messages, m => m.StartsWith("Warning: ") && m.Contains("s nenulovým rozpadem stavu skladu"));
        }

        [Fact]
        public void ParsovaniCarovehoKodu_SplitsTheTabSeparatedFieldsOfTheLabel()
        {
            // The tab splits the label into two fields, giving product 456, with batch and
            // executive part both 123.
            DataTable parts = ParsovaniCarovehoKoduCwl.GetCodeParts("CODE128", "B123\tP456", SwiftDimension.Zbozi, 3);
            Assert.Equal("123", ParsovaniCarovehoKoduCwl.FindCodePart(SwiftDimension.Batch, parts, true));
            Assert.Equal("456", ParsovaniCarovehoKoduCwl.FindCodePart(SwiftDimension.Product, parts, true));
            Assert.Equal("123", ParsovaniCarovehoKoduCwl.FindCodePart(SwiftDimension.ExecutivePart, parts, true));
        }

        [Fact]
        public void RealizaceOdvedeni_WorkplaceCostIsTheScrapRateTimesTheQuantity()
        {
            // Rate 12.5 times quantity 40 gives the expected workplace cost of 500.0.
            Database.AddRows("join lcs.vyrobni_sazba_scrapu_22 vss", "vyrobni_sazba,decimal,qty_real,decimal", new object[] { 12.5m, 40m });
            Run(1232, "Realization", 7);
            Assert.Contains("realization 1232:7 workplace cost 500.0", Database.Changes);
        }

        /// <summary>
        /// Receipt 3's line brings package 80 with batch 70, while the package starts in the given
        /// state with batch 0. State 10 realises to 20 and takes batch 70; state 40 is refused.
        /// </summary>
        private static void Prijemka(int stavZasilky)
        {
            Record(210, 3, V("typ", "1"), "cislo_objektu,int,uz_id1,int,sklad,int,zdroj,int,vyrobni_cislo,int", new object[] { 31, 80, 3, 100, 70 });
            Record(22351, 80, V("stav_zasilky", stavZasilky, "sarze", 0, NrsInstance.ReferenceColumn, "B-80"));
            Database.AddRows("select sledovat_uz_id1 from lcs.stav_sk where sklad = 3 and zdroj = 100", "sledovat_uz_id1,string", new object[] { "A" });
        }

        [Fact]
        public void RealizacePrijemky_ReceivedPackageGoesToProductionWithTheBatchOfTheReceipt()
        {
            Prijemka(10);
            Run(210, "realizuj", 3);
            Assert.Equal(20, Master<int>(22351, 80, "stav_zasilky"));
            Assert.Equal(70, Master<int>(22351, 80, "sarze"));
        }

        [Fact]
        public void RealizacePrijemky_RefusesACancelledPackage()
        {
            Prijemka(40);
            Assert.Throws<NrsException>(() => Run(210, "realizuj", 3));
            Assert.True(Said("Error", "Balení 'B-80' je stornováno."));
        }

        [Fact]
        public void RealizaceVydejky_IssuesTheReturnablePackagingOfTheSlipAndPostsIt()
        {
            Record(211, 4, V("typ", "2"));
            Record(151, 3, V("sklad_obalu", 6));
            // The canned row gives organisation 9, packaging source 300 and count 2; folder 77
            // comes from por_vyd of packaging warehouse 6.
            Database.AddRows("obal.cislo_subjektu, uda.realizovat_doklad_vratnych_obalu  -- doklad=4", "organizace,int,sklad,int,obal,int,pocet,int,realizovat_doklad_vratnych_obalu,string", new object[] { 9, 3, 300, 2, "A" });
            Database.AddRows("select por_vyd from lcs.sk_sklad where cislo_subjektu = 6", "por_vyd,int", new object[] { 77 });
            Run(211, "realizuj", 4);
            // Single requires exactly one class-211 record besides slip 4: the packaging document.
            // Relation 24892 must tie it to slip 4, and it must be realised itself.
            Database.StoredRecord obaly = Database.Records.Single(r => r.ClassNumber == 211 && r.RecordNumber != 4);
            Assert.Equal(77, obaly.FolderNumber);
            Assert.Equal(new[] { 6, 9 }, new[] { "sklad", "organizace" }.Select(c => Datastore.GetItem<int>(obaly.Master.Rows[0], c)));
            Assert.Equal(new object[] { 300, 2m }, new object[] { obaly.Entries.GetItemInt32(0, "zdroj"), obaly.Entries.GetItemDecimal(0, "pocet") });
            Assert.Contains(Database.Relations, r => r.Relation == 24892 && r.Record == obaly.RecordNumber && r.Related == 4);
            Assert.Contains("realizuj 211:" + obaly.RecordNumber, Database.Changes);
        }

        [Fact]
        public void RozdelitPoRozpadech_OffersOnlyThePackagesOfTheOrdersRecipe()
        {
            Database.AddRows("SELECT DISTINCT cislo_subjektu FROM lcs.sk_polozka", "cislo_subjektu,int", new object[] { 4 });
            Database.AddRelation(9899, 5, 0, 4);
            Database.AddRows("WHERE m.vyrobni_prikaz IN", "baleni,int", new object[] { 80 });
            // Breakdowns 500 (package 80, in the order's recipe), 501 (package 81, not in it) and
            // 502 (no package): only 501 is dropped, giving 500,502.
            Database.AddRows("from lcs.stav_sk_rozpad r join lcs.sk_polozka p", "r_rozpad,int,r_uz_id1,int,r_pocet_stav,decimal",
                new object[] { 500, 80, 1m }, new object[] { 501, 81, 1m }, new object[] { 502, null, 1m });
            Run(211, "rozdelit_po_rozpadech", 41);
            Assert.Contains("split 211:41 over breakdowns 500,502", Database.Changes);
        }

        [Fact]
        public void RozdelitPoRozpadech_LinesOfNoOrderKeepAllPackages()
        {
            Database.AddRows("from lcs.stav_sk_rozpad r join lcs.sk_polozka p", "r_rozpad,int,r_uz_id1,int,r_pocet_stav,decimal",
                new object[] { 500, 80, 1m }, new object[] { 501, 81, 1m });
            Run(211, "rozdelit_po_rozpadech", 41);
            // Without a document-to-order relation the recipe query never runs, so 500 and 501
            // both stay.
            Assert.DoesNotContain(Database.Statements, s => s.Contains("WHERE m.vyrobni_prikaz IN"));
            Assert.Contains("split 211:41 over breakdowns 500,501", Database.Changes);
        }

        [Fact]
        public void VypocetMzdy_StartsFunction23533AfterThePayrollCalculation()
        {
            // 23533 (UpravaVypoctuMzdy) runs on the payroll folder; without its wage codes it refuses to run.
            Assert.Throws<NrsException>(() => Run(341, "vypocet_mezd"));
            // The payroll change is logged even though the follow-on function then throws.
            Assert.Contains("payroll calculation 341:", Database.Changes);
            Assert.Contains("Error: GatTorrador002", Host.Messages);
        }

        [Fact]
        public void VystavitFDzFV_ReceivedInvoiceTakesTheRecipientAndAccountsOfTheIssuedOne()
        {
            Record(500, 600, V(NrsInstance.ReferenceColumn, "604100"));
            // The line names recipient 9 and account 600 (reference 604100); the received invoice
            // must carry 9 in organizace2 and 86273 on its line.
            Record(70, 11, V("stav", "1"), "cislo_objektu,int,zdroj,int,lcs_uda_faktura_vydana_polozka_prijemce,int,lcs_uda_faktura_vydana_polozka_ucet_prijemce,int", new object[] { 111, 100, 9, 600 });
            NrsCowley cwl = Run(70, "VystavitFDzFV", 11);
            Database.StoredRecord fd = Database.Load(46, cwl.ResultSet.Single());
            Assert.Equal(9, Datastore.GetItem<int>(fd.Master.Rows[0], "organizace2"));
            Assert.Equal(86273, fd.Entries.GetItemInt32(0, "kontace"));
        }
    }
}
