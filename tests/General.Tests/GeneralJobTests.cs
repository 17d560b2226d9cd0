/*
 * Each test puts data into NorisHost's Host and Database, runs one job through Host.Call, and then
 * checks the result. Host.Call takes a class name, a method, the record numbers and a parameter
 * dictionary. The checks cover the returned NrsCowley, the statements and records Database saw,
 * and the messages Host logged. Host and Database are used through their type names, so all tests
 * share their state. For that reason parallel test runs are switched off for the assembly, and the
 * constructor resets the host before each test. A refused job shows up as an NrsException together
 * with a logged "Error:" message.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace General.Tests
{
    /// <summary>The jobs of 008 as the host stand-in runs them; the data each test registers is its input.</summary>
    public class GeneralJobTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. It loads the
        /// assembly that holds the jobs into Host, resets Host, and clears CustomConfig.
        /// </summary>
        public GeneralJobTests()
        {
            Host.Load(typeof(Noris.Cyvelin.General.SelectDataCwl).Assembly);
            Host.Reset();
            Noris.LCS.Helios.CustomConfig.Clear();
        }

        /// <summary>
        /// Each pair splits at its first '=': the key is the text before it and the value is all
        /// the rest. For example, "adresar=/a=b" gives key "adresar" and value "/a=b". A pair with
        /// no '=' becomes both key and value, because IndexOf returns -1 and the substring then
        /// starts at 0. A repeated key makes ToDictionary throw. Values stay strings, boxed as
        /// object.
        /// </summary>
        private static Dictionary<string, object> Params(params string[] pairs) => pairs.ToDictionary(p => p.Split('=')[0], p => (object)p.Substring(p.IndexOf('=') + 1));

        [Fact]
        public void SelectData_FillsTheCallersParametersAndReturnsTheRows()
        {
            // The caller's datastore, named "params", supplies sklad = 3. The rows below are
            // registered for the query as it reads once :sklad: has been replaced by that value.
            Datastore callerParams = Datastore.CreateDatastore("sklad,int");
            callerParams.TableName = "params";
            callerParams.Rows.Add(3);
            Database.AddRows("select operace from lcs.operace where sklad = 3", "operace,int", new object[] { 71 }, new object[] { 72 });

            NrsCowley job = Host.Call("SelectDataCwl", "SelectData", null, Params("sql=select operace from lcs.operace where sklad = :sklad:"), new[] { callerParams });

            // The selected rows must reach the caller's OutputParams in the order they were
            // registered. The result set must hold exactly one value, 71, under class 1190.
            Assert.Equal(new object[] { 71, 72 }, job.OutputParams.Rows.Cast<DataRow>().Select(r => r["operace"]));
            Assert.Equal((1190, 71), (job.ResultSetClass, job.ResultSet.Single()));
        }

        [Fact]
        public void GenKurzRozdilu_PostsEachRateDifferenceAgainstTheGainOrLossAccount()
        {
            // The first row is a receivable in EUR on account 311 for organisation 9, with a
            // difference of -10.456. The second row is a USD liability whose difference is zero.
            Database.AddRows("from lcs.rs_data rs", "cislo_uctu,int,organizace,int,utvar,int,obchodni_pripad,int,pz,string,kod_meny,string,kl,int,typ,string,rozdil,decimal,pocetkc,decimal",
                new object[] { 311, 9, null, null, "FV1", "EUR", 5, "P", -10.456m, 2500m },
                new object[] { 321, null, null, null, "FD2", "USD", null, "Z", 0m, 700m });

            // The job runs for record 8. The parameters give the folder (40), the rate type, and
            // two gain accounts and two loss accounts.
            NrsCowley job = Host.Call("GenKurzRozdiluCwl", "gen_kurs_rozdilu", new[] { 8 },
                Params("poradac_id=40", "typ_kurzu=CNB", "ucet_kurs_vynos=601", "ucet_kurs_vynos2=602", "ucet_kurs_ztrata=501", "ucet_kurs_ztrata2=502"));

            // The job's single result is the number of the class-33 document it created; its
            // entries are loaded from Database. The amount -10.456 becomes 10.46, so it is posted
            // as an absolute value rounded to two places, and the loss side uses the account
            // passed as ucet_kurs_ztrata2 (502).
            Datastore entries = Database.Load(33, job.ResultSet.Single()).Entries;
            // a receivable (P) that lost 10.46: debit the loss account, credit the receivable
            Assert.Equal(new[] { "311:D:10.46:9", "502:M:10.46:9" }, entries.Rows.Cast<DataRow>().Select(r => r["cislo_ucet"] + ":" + r["strana"] + ":" + r["castka"] + ":" + r["cislo_organizace"]));
            // The selection must exclude these three account values; only a substring of the
            // statement is checked.
            Assert.Contains(Database.Statements, s => s.Contains("not in ('37901','37801','37301')"));
            // The zero USD difference produces no entry, only a warning that ends with the
            // currency code.
            Assert.Contains(Host.Messages, m => m.StartsWith("Warning:") && m.EndsWith("USD"));
        }

        [Fact]
        public void GenKurzRozdilu_RefusesAnEmptyStatementAndLeavesNoDocument()
        {
            // No rows are registered for the rs_data query, so the statement is empty. The job
            // must throw before any class-33 document is stored.
            Assert.Throws<NrsException>(() => Host.Call("GenKurzRozdiluCwl", "GenKurzRozdilu", new[] { 8 },
                Params("poradac_id=40", "typ_kurzu=CNB", "ucet_kurs_vynos=601", "ucet_kurs_vynos2=602", "ucet_kurs_ztrata=501", "ucet_kurs_ztrata2=502")));
            Assert.Contains("Error: GatGeneral000034", Host.Messages);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 33);
        }

        [Fact]
        public void UserConfigCopy_CopiesTabsAndRelationsOfTheSourcePersonAndSkipsTheSourceItself()
        {
            // Records 1 and 3 of class 890 belong to person 100 and record 2 to person 200. Record
            // 1 is the source; 2 and 3 are the targets.
            Database.Store(890, 1, 0, new Dictionary<string, object> { { "osoba", 100 } });
            Database.Store(890, 2, 0, new Dictionary<string, object> { { "osoba", 200 } });
            Database.Store(890, 3, 0, new Dictionary<string, object> { { "osoba", 100 } });

            // Setting form_tabs and master_relations to A asks for both the tabs and the relations
            // to be copied.
            Host.Call("UserConfigCopyCwl", "UserConfigCopy", new[] { 2, 3 }, Params("source=1", "form_tabs=A", "master_relations=A"));

            // Only target 2 is processed. Person 200's tabs and relations are deleted in that
            // order and must be the only deletes. The relations are then copied from person 100.
            Assert.Equal(new[] { "delete lcs.zalozky_formulare where zamid=200", "delete lcs.vztahy_formulare where zamid=200" },
                Database.Statements.Where(s => s.StartsWith("delete")));
            Assert.Contains(Database.Statements, s => s.StartsWith("insert into lcs.vztahy_formulare") && s.Contains("select 200,") && s.EndsWith("where zamid=100"));
            // Record 3 has the same person as the source, so it is reported with its
            // class/folder/record triple instead of being overwritten.
            Assert.Contains("Error: [890/0/3] GatGeneral000005", Host.Messages);
        }

        [Fact]
        public void ServerDownload_CopiesTheDocumentsFileUnderItsName()
        {
            // CreateDirectory also returns a directory that already exists, so repeated runs reuse
            // these folders under the temp path.
            string storage = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "h008-storage")).FullName;
            string target = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "h008-target")).FullName;
            File.WriteAllText(Path.Combine(storage, "faktura.pdf"), "%PDF-1.4");
            // Configuration 145/14 points its "cesta" path at the storage folder, and record 60 of
            // class 145, stored with 14, names the file kept there.
            Database.GetConfiguration(145, 14).Set("cesta", storage);
            Database.Store(145, 60, 14, new Dictionary<string, object> { { "soubor", "faktura.pdf" } });

            // The target folder is passed as adresar; the file must arrive there under its stored
            // name.
            Host.Call("ServerDownloadCwl", "ServerDownload", new[] { 60 }, Params("adresar=" + target));

            Assert.Equal("%PDF-1.4", File.ReadAllText(Path.Combine(target, "faktura.pdf")));
        }

        [Fact]
        public void ServerDownload_RefusesADirectoryTheServerCannotReach()
        {
            // The job checks that the target folder exists before copying, and throws with the
            // message below when it does not.
            Assert.Throws<NrsException>(() => Host.Call("ServerDownloadCwl", "ServerDownload", new[] { 60 }, Params("adresar=/no/such/dir")));
            Assert.Contains("Error: Cílový adresář '/no/such/dir' je z aplikačního serveru nedostupný.", Host.Messages);
        }

        [Fact]
        public void ScanArchiveNove_ScanningNeedsTheClientAndStoresNothingWithoutIt()
        {
            // Interface T scans through the client. Without a connected client the job throws, and
            // Database.Changes must stay empty.
            NrsException ex = Assert.Throws<NrsException>(() => Host.Call("ScanArchiveNoveCwl", "ScanovaniDokladuNOVE", new[] { 5 }, Params("rozhrani=T", "ulozit_do=1132", "dms_dokumenty=30")));
            Assert.StartsWith("No client is connected", ex.Message);
            Assert.Empty(Database.Changes);
        }

        [Fact]
        public void ScanArchiveNove_RefusesMoreThanOneRecord()
        {
            // No parameters are passed, so the dictionary is null. Two records are refused with
            // GatGeneral000023.
            Assert.Throws<NrsException>(() => Host.Call("ScanArchiveNoveCwl", "ScanovaniDokladuNOVE", new[] { 5, 6 }));
            Assert.Contains("Error: GatGeneral000023", Host.Messages);
        }

        [Fact]
        public void ScanArchiveNove_AddsNoDmsDocumentWhereOneOfTheNameExistsAndTheRuleIsV()
        {
            // Folder 30 is tied to class 1132 and relation 24224 is registered on that class. The
            // edm_doc row (subject 77) makes a document of the same name appear to exist already.
            Registration.ReadLines(new[] { "folder 30 1132" });
            Noris.Repo.Relations.Register(new Noris.Repo.Relations.Info { RelationNumber = 24224, ClassNumber = 1132 });
            Database.AddRows("FROM lcs.edm_doc ed", "cislo_subjektu,int", new object[] { 77 });

            // With filename=S and extension pdf, record 5 gives the file name "5.pdf". if_exists=V
            // turns the name clash into a warning and creates no document.
            NrsCowley job = Host.Call("ScanArchiveNoveCwl", "ScanovaniDokladuNOVE", new[] { 5 }, Params("rozhrani=N", "extension=pdf", "filename=S", "ulozit_do=1132", "dms_dokumenty=30", "if_exists=V"));

            Assert.Contains("Warning: [0/0/5] GatGeneral000016 (5.pdf)", Host.Messages);
            Assert.Empty(job.ResultSet);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 1132);
        }

        [Fact]
        public void ScanArchiveNove_AddsNoDmsDocumentWhenTheFileDoesNotReachTheServer()
        {
            Registration.ReadLines(new[] { "folder 30 1132" });
            Noris.Repo.Relations.Register(new Noris.Repo.Relations.Info { RelationNumber = 24224, ClassNumber = 1132 });

            // Interface A with a template file still needs the client to bring the file to the
            // server. When that step throws, no class-1132 record may be left behind.
            NrsException ex = Assert.Throws<NrsException>(() => Host.Call("ScanArchiveNoveCwl", "ScanovaniDokladuNOVE", new[] { 5 }, Params("rozhrani=A", "template_file=/tmp/sablona.pdf", "extension=pdf", "filename=S", "ulozit_do=1132", "dms_dokumenty=30")));

            Assert.StartsWith("No client is connected", ex.Message);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 1132);
        }

        [Fact]
        public void ScanArchiveNove_AddsNoExternalDocumentWhereTheFileExistsAndTheRuleIsV()
        {
            // The external-file variant: 5.pdf is already in the storage folder of configuration
            // 145/14, whose "ulozeni" is set to 1.
            string storage = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "h008-scan")).FullName;
            File.WriteAllText(Path.Combine(storage, "5.pdf"), "%PDF-1.4");
            Database.GetConfiguration(145, 14).Set("cesta", storage);
            Database.GetConfiguration(145, 14).Set("ulozeni", "1");

            NrsCowley job = Host.Call("ScanArchiveNoveCwl", "ScanovaniDokladuNOVE", new[] { 5 }, Params("rozhrani=N", "extension=pdf", "filename=S", "ulozit_do=145", "externi_soubory=14", "if_exists=V"));

            Assert.Contains("Warning: [0/0/5] GatGeneral000016 (5.pdf)", Host.Messages);
            Assert.Empty(job.ResultSet);
        }

        /// <summary>
        /// Each case gives a job class, its method and the module number whose licence question is
        /// refused.
        /// </summary>
        [Theory]
        [InlineData("PdfArchiveCwl", "ArchivaceDokladu", 22473)]
        [InlineData("PrintDocumentCwl", "PrintDocument", 22668)]
        [InlineData("ScanArchiveCwl", "ScanovaniDokladu", 22576)]
        public void LicenceCheck_RefusesTheFunction(string cowley, string method, int module)
        {
            Assert.Throws<NrsException>(() => Host.Call(cowley, method, new[] { 5 }));
            // Exactly one licence question is asked, for the given module. The refusal is logged
            // with that number, and no change starting with "print" may reach Database.
            Assert.Equal(new[] { "function " + module }, Host.LicenceQuestions);
            Assert.Contains("Error: GatGeneral000042 (" + module + ")", Host.Messages);
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("print"));
        }
    }
}
