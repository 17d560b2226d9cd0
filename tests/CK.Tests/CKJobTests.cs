/*
 * Checks the barcode-import jobs and the related forms against an in-memory host and database set
 * up through the static Stand members. The constructor resets that state before every test and
 * seeds goods 300. Each import test then records a document with one line, stubs the queries the
 * job is expected to run, and calls the job through Host.Call. It then inspects the resulting
 * lines, loaded records, messages and the Database.Changes log. The last tests drive single form
 * instances directly through Reset, SetItem, ChangeItem and Update.
 */
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;
using static CK.Tests.Stand;

namespace CK.Tests
{
    public class CKJobTests
    {
        /// <summary>
        /// Column schemas are written as comma-separated name,type pairs, and each object array
        /// passed with a schema must follow the same column order.
        /// </summary>
        private const string Line = "cislo_objektu,int,cislo_radky,int,zdroj,int,prepocet_jednotka,decimal,pocet_jednotka,decimal,pocet_kontrola,decimal,vyrobek,int";
        private const string Scan = "cislo_nonsubjektu,int,zbozi,int,mnozstvi,decimal,maska,int,vyrobni_sarze,string,vyrobni_cislo,string,katalogove_cislo,string";

        /// <summary>
        /// xUnit builds a new instance for each test, so Reset runs before every test and no test
        /// sees records or stubs left by another.
        /// </summary>
        public CKJobTests()
        {
            Reset();
            // Goods 300 are tracked by serial number only.
            Record(343, 300, "sledovat_sarze=N;sledovat_vyrobek=A;sledovat_uz_id1=N;vyrobni_cislo_od_dodavatele=A");
        }

        /// <summary>
        /// Records a document of the given class, number and typ with one line: object 51, row 1,
        /// source 300, 2 units, 0 checked and no serial record. It also makes the row-count query
        /// for that document return 1.
        /// </summary>
        private static void Document(int classNumber, int number, string typ)
        {
            Record(classNumber, number, "typ=" + typ + ";sklad=3", Line, new object[] { 51, 1, 300, 1m, 2m, 0m, 0 });
            Database.AddRows("select count(*) from lcs.import_car_kodu_22 where cislo_subjektu=" + number, "c,int", new object[] { 1 });
        }

        [Fact]
        public void ImportCarKoduPrijem_PutsTheScannedSerialNumberOnTheLineAndDeletesTheScan()
        {
            Document(210, 5, "1");
            Record(22220, 900, "cislo_subjektu=5");
            Database.AddRows("where cislo_objektu=51 order by poradi", Scan, new object[] { 900, 300, 1m, 0, "", "SN-7", "" });

            // The job is called with the document number, and a successful run is expected to
            // return that number as its only result.
            NrsCowley job = Host.Call("ImportCarKoduPrijemCwl", "ImportCarKoduPrijem", new[] { 5 });

            Assert.Equal(5, job.ResultSet.Single());
            var row = Entries(210, 5).Rows[0];
            // The line was seeded with 2 units and 0 checked, and one scan of quantity 1 is
            // expected to leave it at 1 and 1.
            Assert.Equal(new object[] { 1m, 1m }, new[] { row["pocet_jednotka"], row["pocet_kontrola"] });
            // The line's vyrobek must point to a class 161 record carrying the scanned number
            // SN-7, source 300 and typ V.
            Assert.Equal(new object[] { "SN-7", 300, "V" }, new[] { "reference_subjektu", "zdroj", "typ" }.Select(c => Database.Load(161, (int)row["vyrobek"]).Master.Rows[0][c]));
            Assert.Contains("delete 22220:900", Database.Changes);
        }

        [Fact]
        public void ImportCarKoduPrijem_PutsAScannedOwnSerialNumberOnTheLine()
        {
            // This overrides the constructor's seeding of goods 300 with the supplier flag set to
            // N. It comes before Document so the line is built against the new setting.
            Record(343, 300, "sledovat_sarze=N;sledovat_vyrobek=A;sledovat_uz_id1=N;vyrobni_cislo_od_dodavatele=N");
            Document(210, 5, "1");
            Record(22220, 900, "cislo_subjektu=5");
            Database.AddRows("where cislo_objektu=51 order by poradi", Scan, new object[] { 900, 300, 1m, 0, "", "SN-7", "" });

            Host.Call("ImportCarKoduPrijemCwl", "ImportCarKoduPrijem", new[] { 5 });

            var row = Entries(210, 5).Rows[0];
            Assert.Equal(new object[] { "SN-7", "V" }, new[] { "reference_subjektu", "typ" }.Select(c => Database.Load(161, (int)row["vyrobek"]).Master.Rows[0][c]));
        }

        [Fact]
        public void ImportCarKoduPrijem_LeavesADocumentWithoutScansUnchanged()
        {
            // This line has no rows and no count stub, so the job finds nothing to import.
            Record(210, 5, "typ=1", Line);
            NrsCowley job = Host.Call("ImportCarKoduPrijemCwl", "ImportCarKoduPrijem", new[] { 5 });
            Assert.Empty(job.ResultSet);
            Assert.Contains(Host.Messages, m => m.EndsWith("Importní tabulka neobsahuje žádné řádky pro tento doklad."));
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("update"));
        }

        [Fact]
        public void ImportCarKoduVydej_TakesTheExistingSerialNumberWithoutMakingOne()
        {
            Document(211, 6, "2");
            Record(22220, 901, "cislo_subjektu=6");
            Database.AddRows("where cislo_objektu=51 order by poradi", Scan, new object[] { 901, 300, 1m, 0, "", "SN-8", "" });
            // The lookup returns the existing record 501, so the issue job must link to it instead
            // of inserting a new class 161 record.
            Database.AddRows("select top 1 cislo_subjektu from lcs.vyrobni_cislo", "c,int", new object[] { 501 });

            Host.Call("ImportCarKoduVydejCwl", "ImportCarKoduVydej", new[] { 6 });

            Assert.Equal(501, Entries(211, 6).Rows[0]["vyrobek"]);
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("insert 161"));
        }

        [Fact]
        public void ImportCarKoduVydej_RefusesAScanWithoutTheSuppliersSerialNumber()
        {
            Document(211, 6, "2");
            // The scan row has an empty vyrobni_cislo while goods 300 require the supplier's
            // number.
            Database.AddRows("where cislo_objektu=51 order by poradi", Scan, new object[] { 901, 300, 1m, 0, "", "", "" });
            NrsCowley job = Host.Call("ImportCarKoduVydejCwl", "ImportCarKoduVydej", new[] { 6 });
            Assert.Empty(job.ResultSet);
            Assert.Contains(Host.Messages, m => m.EndsWith("Položka skladového dokladu vyžaduje zadání výrobního čísla od dodavatele."));
        }

        [Fact]
        public void GenerImportTable_MakesOneScanRowAPieceForSupplierSerialNumbers()
        {
            Document(210, 7, "1");

            NrsCowley job = Host.Call("GenerImportTableCwl", "gener_import_table", new[] { 7 });

            Assert.Equal(7, job.ResultSet.Single());
            var scans = Database.Records.Where(r => r.ClassNumber == 22220).Select(r => r.Master.Rows[0]).ToList();
            // The line's 2 units are split into two scan rows of quantity 1 each, numbered 1 and 2
            // in poradi. Each row is checked as document:object:goods:quantity:order.
            Assert.Equal(new[] { "7:51:300:1:1", "7:51:300:1:2" }, scans.Select(r => string.Join(":", r["cislo_subjektu"], r["cislo_objektu"], r["zbozi"], r["mnozstvi"], r["poradi"])));
        }

        [Fact]
        public void GenerImportTable_RefusesADocumentAlreadyInTheImportTable()
        {
            Document(210, 7, "1");
            // The existence check returns a row, so the job must stop before inserting any scan
            // rows.
            Database.AddRows("select top 1 cislo_subjektu from lcs.import_car_kodu_22 where cislo_subjektu=7", "c,int", new object[] { 7 });
            Host.Call("GenerImportTableCwl", "gener_import_table", new[] { 7 });
            Assert.Contains(Host.Messages, m => m.EndsWith("Importní tabulka již obsahuje data pro tento doklad."));
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("insert 22220"));
        }

        [Fact]
        public void DokladTerminalu_NewDocumentStartsInStateZ()
        {
            INrsInstance doc = NrsInstance.GetInstance(22223);
            doc.Reset();
            Assert.Equal("Z", doc.Master.GetItemString(0, "stav_dokladu"));
        }

        [Fact]
        public void RFTerminal_DefaultsEveryCheckAndLimitsReceiptLookupToReceipts()
        {
            NrsInstance form = (NrsInstance)NrsInstance.GetInstance(22224);
            form.Reset();
            Assert.Equal("A", form.Master.GetItemString(0, "vydej_kontrola_mnozstvi"));
            // The lookup for relation 22501 must carry exactly one condition, which limits it to
            // class 210.
            Assert.Equal("lcs.poradace.cislo_tridy = 210 (relation 6259)", form.FillRelation(22501).Conditions.Single());
        }

        [Fact]
        public void ImportCarKoduInst_MarksARowMissingItsRequiredSerialNumberAsNotBookable()
        {
            INrsInstance scan = NrsInstance.GetInstance(22220);
            // The flag vc_vyzadovano is A with quantity 1 and no serial number given.
            foreach (var v in new (string, object)[] { ("vc_vyzadovano", "A"), ("mnozstvi", 1m), ("maska", 2) })
                scan.Master.SetItem(0, v.Item1, v.Item2);
            scan.Update();
            // The starting mask value 2 is expected to come back as 10 after Update.
            Assert.Equal(10, scan.Master.GetItemInt32(0, "maska"));
        }

        [Fact]
        public void ImportCarKoduInst_RefusesAnIssuedSerialNumberThatDoesNotExist()
        {
            NrsInstance scan = (NrsInstance)NrsInstance.GetInstance(22220);
            // This puts the instance in typ_operace 2, so a changed serial number is looked up
            // among existing ones. X-1 is not found, which must throw and leave the message.
            scan.Master.SetItem(0, "typ_operace", "2");
            scan.Master.SetItem(0, "maska", 0);
            Assert.Throws<NrsException>(() => scan.ChangeItem("vyrobni_cislo", "X-1"));
            Assert.Contains(Host.Messages, m => m.EndsWith("Výrobní číslo se v systému nedohledalo."));
        }
    }
}
