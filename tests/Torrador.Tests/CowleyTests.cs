/*
 * Drives the functions of the NrsCowley family the way the tests expect the host to run them. Some
 * tests go through Host.Call with a class name, a function name and record numbers. Others build
 * the object with NrsCowley.GetCowley, fill its DataContainer datastores, then call Initialize
 * with a record and Run or RunDialog. Each test then reads back what happened through Database
 * (records, relations, changes, statements) and Host.Messages. The constructor's Reset runs before
 * every test, including those in the other part of this partial class.
 */
using System.Data;
using System.Linq;
using System.Reflection;
using Noris.Cyvelin.Torrador;
using NorisHost;
using Noris.Srv;
using Xunit;
using static Torrador.Tests.Stand;

namespace Torrador.Tests
{
    /// <summary>The Cowley functions of 009, called as the host calls them (Host.Call), or behind the licence check (RunBehindCheck).</summary>
    public partial class CowleyTests
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so Reset runs once before
        /// every test in both parts of this partial class.
        /// </summary>
        public CowleyTests() => Reset();

        /// <summary>
        /// Returns the Related side of every relation row that has this relation number and starts
        /// at this record, in Database.Relations order. The tests compare the result with exact
        /// arrays, so that order matters. For example, after the blocking test, Related(24831, 5)
        /// must be {7, 8}.
        /// </summary>
        private static int[] Related(int relation, int record) => Database.Relations.Where(r => r.Relation == relation && r.Record == record).Select(r => r.Related).ToArray();

        /// <summary>
        /// Tests call Single() on this to require exactly one stored record of the class, or
        /// Assert.Empty to require none.
        /// </summary>
        private static Database.StoredRecord[] Stored(int classNumber) => Database.Records.Where(r => r.ClassNumber == classNumber).ToArray();

        /// <summary>
        /// Each row pairs the class name given to Host.Call with the function name. The two do not
        /// always share a stem, e.g. GenerovaniNarokuDoVydejekCwl runs GenerovaniVydejek.
        /// </summary>
        [Theory]
        [InlineData("BlokaceKonkretnichBaleniCwl", "BlokaceKonkretnichBaleni")]
        [InlineData("DoplnitPoziciBaleniCwl", "DoplnitPoziciBaleni")]
        [InlineData("GenerovaniNarokuCwl", "GenerovaniNaroku")]
        [InlineData("GenerovaniNarokuDoVydejekCwl", "GenerovaniVydejek")]
        [InlineData("PotvrditPlanCwl", "PotvrditPlan")]
        [InlineData("PozadavekNaMereniCwl", "PozadavekNaMereni")]
        [InlineData("PrefakturaceFdDoFvCwl", "PrefakturaceFdDoFv")]
        [InlineData("RecepturaAPrirazeniPodavacuCwl", "PrirazeniPodavacu")]
        [InlineData("VymazNulovychPolozekVydejkyCwl", "VymazNulovychPolozek")]
        [InlineData("VyraditPlanCwl", "VyraditPlan")]
        [InlineData("VystavitSouvisejiciExpediciCwl", "VystavitSouvisejiciExpedici")]
        [InlineData("VytvoreniBaleniCwl", "VytvoreniBaleni")]
        [InlineData("ZalozitAtestCwl", "ZalozitAtest")]
        [InlineData("ZalozitVyrobniPrikazCwl", "ZalozitVyrobniPrikaz")]
        public void TheLicenceCheckRefusesTheJob(string cowley, string function)
        {
            // The test does no setup, so the refusal must come before the function touches record
            // 1.
            Assert.Throws<NrsException>(() => Host.Call(cowley, function, new[] { 1 }));
            // The refusal text names the class passed as cowley, not the function, and it must be
            // the last message posted.
            Assert.Equal("Error: Funkce " + cowley + " není pro toto datové místo licencována.", Host.Messages.Last());
            // A refused call must leave no database change behind.
            Assert.Empty(Database.Changes);
        }

        [Fact]
        public void BlokaceKonkretnichBaleni_BlocksThePickedPackagesOnTheOrder()
        {
            Record(1188, 5, V("status", "N"));
            // The object is fetched directly rather than through Host.Call, which the theory above
            // shows is refused. The property that Init would otherwise fill is therefore set by
            // reflection.
            NrsCowley cwl = NrsCowley.GetCowley(1188, "BlokaceKonkretnichBaleni", 0);
            // What Init (behind the licence check) keeps from the browse: the packages of the picked breakdowns.
            typeof(BlokaceKonkretnichBaleniCwl).GetProperty("WmsZasilky", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cwl, new Int32Array(7, 8));
            // The datastores and property must be set before Initialize(5). The assertion then
            // expects relation 24831 from record 5 to list packages 7 and 8 in that order.
            cwl.Initialize(5);
            cwl.Run();
            Assert.Equal(new[] { 7, 8 }, Related(24831, 5));
        }

        /// <summary>
        /// Each pozice array is one Entries row in the column order of the schema below, from
        /// cislo_pozice through poznamka. Any exception from Run reaches the caller, which lets
        /// tests wrap this helper in Assert.Throws.
        /// </summary>
        private static NrsCowley DoplnitPozici(params object[][] pozice)
        {
            // The receipt record 3 has one line: source 100, 10 units, no position yet, object
            // number 31.
            Record(210, 3, V("stav", "1"), "zdroj,int,pocet_jednotka,decimal,lcs_uda_sk_polozka_cislo_pozice,int,cislo_objektu,int", new object[] { 100, 10m, null, 31 });
            NrsCowley cwl = NrsCowley.GetCowley(210, "DoplnitPoziciBaleni", 0);
            // The single Master row supplies supplier 9 and packaging 60. The test below expects
            // supplier 9 on the new package.
            Datastore master = Datastore.CreateDatastore("dodavatel,int,obal,int,oznac_vsechny_vzorky,string");
            master.Rows.Add(9, 60, "N");
            Datastore entries = Datastore.CreateDatastore("cislo_pozice,int,zdroj,int,pocet_jednotka,decimal,je_vzorek,string,dodavatelske_cislo_baleni,string,obal,int,uz_id1,int,vzorek,int,cislo_objektu,int,poznamka,string");
            // Null cells are turned into DBNull.Value so that they read as empty database values
            // in the Entries rows.
            foreach (object[] row in pozice) entries.Rows.Add(row.Select(v => v ?? System.DBNull.Value).ToArray());
            cwl.DataContainer.Datastores["Master"] = master;
            cwl.DataContainer.Datastores["Entries"] = entries;
            // Both datastores are in place before Initialize(3), so the run sees the rows set up
            // here.
            cwl.Initialize(3);
            cwl.Run();
            return cwl;
        }

        [Fact]
        public void DoplnitPoziciBaleni_SplitsThePositionOffTheReceiptLineWithANewPackage()
        {
            // One filled position takes 4 of the line's units with package name "B1". The test
            // expects two receipt lines with quantities 0 and 4, in that order, and position 1 on
            // the second.
            DoplnitPozici(new object[] { 1, 100, 4m, "N", "B1", 60, null, null, null, "x" });
            Datastore lines = Entries(210, 3);
            Assert.Equal(new[] { 0m, 4m }, lines.AsEnumerable().Select(r => Datastore.GetItem<decimal>(r, "pocet_jednotka")));
            Assert.Equal(1, lines.GetItemInt32(1, "lcs_uda_sk_polozka_cislo_pozice"));
            // The second line's uz_id1 must point at a new package record whose name is "B1" and
            // whose supplier is 9, taken from the Master row.
            int baleni = lines.GetItemInt32(1, "uz_id1");
            Assert.Equal("B1", Master<string>(22351, baleni, NrsInstance.NameColumn));
            Assert.Equal(9, Master<int>(22351, baleni, "dodavatel"));
        }

        [Fact]
        public void DoplnitPoziciBaleni_AFailedSaveKeepsTheSamples()
        {
            // Sample record 70 exists before the run. The entry also refers to package 80, which
            // is never set up.
            Record(22546, 70, V("stav", "N"));
            // The position's package 80 no longer exists, so the save fails.
            Assert.Throws<NrsException>(() => DoplnitPozici(new object[] { 1, 100, 4m, "N", "B1", 60, 80, 70, null, null }));
            // Record 70 must still load after the failure.
            Assert.NotNull(Database.Load(22546, 70));
        }

        [Fact]
        public void DoplnitPoziciBaleni_RefusesAGapBeforeAFilledPosition()
        {
            // Position 1 has no source, 0 units and no package name, while position 2 is filled.
            // This must be refused with the message below, leaving no changes.
            Assert.Throws<NrsException>(() => DoplnitPozici(new object[] { 1, null, 0m, "N", null, 60, null, null, null, null }, new object[] { 2, 100, 4m, "N", "B1", 60, null, null, null, null }));
            Assert.Contains("Error: Nelze naplnit pozici, pokud nebyla zadána předchozí pozice.", Host.Messages);
            Assert.Empty(Database.Changes);
        }

        [Fact]
        public void GenerovaniNaroku_MakesAnEntitlementPerGroupAndEmployee()
        {
            // One result row is served for the statement fragment, giving group 30, period 12,
            // entitlement 2, employee 21 and a date range.
            Database.AddRows("select sku.cislo_subjektu as skupina_oopp", "skupina_oopp,int,perioda,int,narok,int,zamestnanec,int,datum_od,datetime,datum_do,datetime",
                new object[] { 30, 12, 2, 21, new System.DateTime(2024, 4, 1), new System.DateTime(2025, 3, 31) });
            // The run goes behind the licence check with class number 0 and record 30.
            RunBehindCheck(0, "GenerovaniNaroku", new[] { 30 });
            // Exactly one record of class 543 must result. It carries employee 21, a remaining
            // count of 2 equal to the served entitlement, state "0", and folder 574.
            Database.StoredRecord narok = Stored(543).Single();
            Assert.Equal(21, Datastore.GetItem<int>(narok.Master.Rows[0], "zamestnanec"));
            Assert.Equal(2, Datastore.GetItem<int>(narok.Master.Rows[0], "lcs_uda_prac_pom_zbyva"));
            Assert.Equal("0", Datastore.GetItem<string>(narok.Master.Rows[0], "lcs_uda_prac_pom_stav"));
            Assert.Equal(574, narok.FolderNumber);
        }

        [Fact]
        public void GenerovaniVydejek_PutsAnEmployeesEntitlementsOnOneNewIssueSlip()
        {
            // Two rows are served for the same employee 20 and card 21, with stock cards 100 and
            // 101. Only the second row has a size, 7.
            Database.AddRows("from lcs.prac_pom pp join lcs.uda_prac_pom upp", "zam,int,druh_vydejka,int,karta_zam,int,kmenova_karta,int,velikost,int,existujici_vydejka,int",
                new object[] { 20, 3, 21, 100, null, null }, new object[] { 20, 3, 21, 101, 7, null });
            // Two records go in (50, 51), yet exactly one slip of class 211 must come out. Its two
            // lines carry sources 100 and 101, and the second line takes variant 7 from the served
            // size.
            RunBehindCheck(543, "GenerovaniVydejek", new[] { 50, 51 });
            Database.StoredRecord vydejka = Stored(211).Single();
            Assert.Equal(10469, vydejka.FolderNumber);
            Assert.Equal(21353, Datastore.GetItem<int>(vydejka.Master.Rows[0], "druh_sk_pohyb"));
            Assert.Equal(21, Datastore.GetItem<int>(vydejka.Master.Rows[0], "lcs_uda_sk_hlavicka_karta_zam"));
            Assert.Equal(new[] { 100, 101 }, vydejka.Entries.AsEnumerable().Select(r => Datastore.GetItem<int>(r, "zdroj")));
            Assert.Equal(7, vydejka.Entries.GetItemInt32(1, "varianta_zbozi"));
        }

        [Fact]
        public void GenerujBaleniProExpedici_GivesEachLineWithoutPackageANewOne()
        {
            // Card 100 is type "M" and card 101 is type "U". In this setup, only the line on card
            // 100 ends up with a package.
            Record(343, 100, V("typ_kmen_karta", "M"));
            Record(343, 101, V("typ_kmen_karta", "U"));
            // Slip 4 has two lines without a package: source 100 with batch 70, and source 101
            // with batch 0.
            Record(211, 4, V("stav", "0"), "zdroj,int,sklad,int,vyrobni_cislo,int,uz_id1,int", new object[] { 100, 3, 70, null }, new object[] { 101, 3, 0, null });
            Host.Call("GenerujBaleniProExpediciCwl", "GenerujBaleniProExpedici", new[] { 4 });
            // Exactly one package must be stored. It has shipment state 20 and batch 70 from the
            // first line, and that line's uz_id1 must now point at it.
            Database.StoredRecord baleni = Stored(22351).Single();
            Assert.Equal(20, Datastore.GetItem<int>(baleni.Master.Rows[0], "stav_zasilky"));
            Assert.Equal(70, Datastore.GetItem<int>(baleni.Master.Rows[0], "sarze"));
            Assert.Equal(baleni.RecordNumber, Entries(211, 4).GetItemInt32(0, "uz_id1"));
            Assert.True(Entries(211, 4).IsNull(1, "uz_id1"));
        }

        [Fact]
        public void GenerujBaleniProExpedici_NeedsARecord()
        {
            // Calling with no record numbers must throw and post the message below.
            Assert.Throws<NrsException>(() => Host.Call("GenerujBaleniProExpediciCwl", "GenerujBaleniProExpedici"));
            Assert.Contains("Error: Funkce musí být spuštěna nad alespoň jedním záznamem.", Host.Messages);
        }

        /// <summary>
        /// Each expozitury row is a branch number and its generovat_expedici flag. These become the
        /// rows of the parameter page for trip 12 before RunDialog.
        /// </summary>
        private static NrsCowley GenerujWmsExpedici(params object[][] expozitury)
        {
            NrsCowley cwl = NrsCowley.GetCowley(800031, "GenerujWmsExpedici", 0);
            // The function's parameter page lists the trip's branches (the page template's statement).
            cwl.Params.SetSqlSelect("select expozitura, generovat_expedici from lcs.jizda_800_polozka where cislo_subjektu = @jizda", new DbParameter("@jizda", null));
            // The rows are served for the same statement fragment the Params select uses, so the
            // dialog lists exactly these branches.
            Database.AddRows("from lcs.jizda_800_polozka where cislo_subjektu = @jizda", "expozitura,int,generovat_expedici,string", expozitury);
            cwl.Initialize(12);
            cwl.RunDialog();
            return cwl;
        }

        [Fact]
        public void GenerujWmsExpedici_MakesAShipmentPerChosenBranchWithItsIssueSlips()
        {
            // Trip 12 has auto 77, which the test expects as the shipment's vehicle.
            Record(800031, 12, V("auto", 77));
            // Two issue-slip rows for branch 40 are served, with slips 91 and 93 on orders 90 and
            // 92.
            Database.AddRows("FROM lcs.jizda_800_hlavicka h", "radek,int,datum_od,datetime,expozitura,int,objednavka,int,vydejka,int,stav_vydejky,string,expedice,int",
                new object[] { 1, new System.DateTime(2024, 5, 2), 40, 90, 91, "1", null }, new object[] { 2, new System.DateTime(2024, 5, 2), 40, 92, 93, "1", null });
            // Branch 40 is chosen ("A") and branch 41 is not ("N"). Exactly one shipment must
            // result, for branch 40 only.
            NrsCowley cwl = GenerujWmsExpedici(new object[] { 40, "A" }, new object[] { 41, "N" });
            int expedice = cwl.ResultSet.Single();
            Assert.Equal(22352, Database.Load(22388, expedice).FolderNumber);
            Assert.Equal(27, Master<int>(22388, expedice, "stav_expedice"));
            Assert.Equal(40, Master<int>(22388, expedice, "expozitura_vlastni"));
            Assert.Equal(77, Master<int>(22388, expedice, "vozidlo"));
            // Relation 23582 must link slips 91 and 93, in that order, to the new shipment.
            Assert.Equal(new[] { 91, 93 }, Database.Relations.Where(r => r.Relation == 23582 && r.Related == expedice).Select(r => r.Record));
            // The executed statement must restrict branches to the chosen list, here just 40.
            Assert.Contains(Database.Statements, s => s.Contains("AND expozitura.cislo_subjektu IN (40)"));
        }

        [Fact]
        public void GenerujWmsExpedici_NeedsAChosenBranch()
        {
            // With the only branch flagged "N", nothing is chosen and the run must throw.
            Assert.Throws<NrsException>(() => GenerujWmsExpedici(new object[] { 40, "N" }));
            Assert.Contains("Error: Nebyla vybrána žádná expozitura pro generování expedice.", Host.Messages);
        }

        [Fact]
        public void GenerujZaznamy_MakesTheRequestedNumberOfNamedRecords()
        {
            // No records are passed, only parameters: a count of 3 and the name "Vzor". The call
            // must return three result records, each bearing that name.
            NrsCowley cwl = Host.Call("GenerujZaznamyCwl", "GenerujZaznamy", null, new System.Collections.Generic.Dictionary<string, object> { ["pocet_zaznamu"] = 3, ["nazev_subjektu"] = "Vzor" }, null, 8);
            Assert.Equal(3, cwl.ResultSet.Count);
            Assert.All(cwl.ResultSet, r => Assert.Equal("Vzor", Master<string>(0, r, NrsInstance.NameColumn)));
        }

        [Fact]
        public void GenerujZaznamy_NeedsAPositiveCount()
        {
            // A count of 0 must be refused before anything is written.
            Assert.Throws<NrsException>(() => Host.Call("GenerujZaznamyCwl", "GenerujZaznamy", null, new System.Collections.Generic.Dictionary<string, object> { ["pocet_zaznamu"] = 0 }));
            Assert.Empty(Database.Changes);
        }

        [Fact]
        public void NoveBaleniHv_MakesAnOpenPackageOfTheOrdersProductWithItsPackaging()
        {
            // The order has status "N", source 100 and stock 3. The next two rows serve the
            // batch-tracking flag "N" and packaging 60.
            Record(1188, 5, V("status", "N", "source", 100, "stock", 3));
            Database.AddRows("select sledovat_sarze from lcs.stav_sk where zdroj = 100", "sledovat_sarze,string", new object[] { "N" });
            Database.AddRows("from lcs.product_order_structure pos", "cislo_subjektu,int", new object[] { 60 });
            // The new package must carry source 100 and primary packaging 60. Record 5 must link
            // to it through both relations 24938 and 24937.
            NrsCowley cwl = Host.Call("NoveBaleniHvCwl", "NoveBaleniHv", new[] { 5 });
            int baleni = cwl.ResultSet.Single();
            Assert.Equal(100, Master<int>(22351, baleni, "zdroj"));
            Assert.Equal(60, Master<int>(22351, baleni, "primarni_obal"));
            Assert.Equal(new[] { baleni }, Related(24938, 5));
            Assert.Equal(new[] { baleni }, Related(24937, 5));
        }

        [Fact]
        public void NoveBaleniHv_RefusesAnOrderInAnotherState()
        {
            // With status "U" the call posts an error through Host.Messages instead of throwing.
            // Said checks for that message, and no package may be stored.
            Record(1188, 5, V("status", "U", "source", 100, "stock", 3));
            Host.Call("NoveBaleniHvCwl", "NoveBaleniHv", new[] { 5 });
            Assert.True(Said("Error", "Výrobní příkaz musí být ve stavu 'N' nebo 'J'."));
            Assert.Empty(Stored(22351));
        }
    }
}
