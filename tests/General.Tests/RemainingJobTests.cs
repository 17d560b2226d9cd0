/*
 * Drives the remaining jobs of 008 through the test host and checks what each one leaves behind:
 * messages, recorded changes, executed statements, stored folders, cell colours or spooler output.
 * Each test seeds records, configuration and canned query rows, then calls a job by class and
 * function or by job class name. The constructor runs first for every test and gives each one a
 * fresh host with the function registrations bound to Zaloha, Karta and Doklad. Params and Store
 * turn "key=value" text into the dictionaries the host calls take. Spooler and Dimensions build
 * the fixtures shared by the printing tests and the accounting-dimension tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NorisHost;
using Noris.Repo;
using Noris.Srv;
using Xunit;

namespace General.Tests
{
    /// <summary>
    /// The remaining jobs of 008. Functions the sources attach to no class (the host's repository
    /// attaches them to document classes) are registered here on the class each test works on.
    /// </summary>
    public class RemainingJobTests
    {
        /// <summary>
        /// Class numbers shared by the registrations and the tests; Doklad's 211 also appears
        /// verbatim in OtevreniPrehledu's expected browse message.
        /// </summary>
        private const int Zaloha = 300, Karta = 310, Doklad = 211;

        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so this setup runs before
        /// every test; the exact-list assertions on Host.Messages and Database.Changes depend on
        /// those starting empty.
        /// </summary>
        public RemainingJobTests()
        {
            Host.Load(typeof(Noris.Cyvelin.General.SelectDataCwl).Assembly);
            Host.Reset();
            Noris.LCS.Helios.CustomConfig.Clear();
            // Each "function" line binds a job class and function to a class number; the "table"
            // line names Doklad's tables, and its header table is the one that appears in
            // OtevreniPrehledu's where clause.
            Registration.ReadLines(new[]
            {
                "function - " + Zaloha + " HromadneVystaveniDanDokladuCwl HromadneVystaveniDanDokladu",
                "function - " + Zaloha + " Noris.LCS.Invoice.ZalohaDanovyDokladTvorbaDPCowley vytvoreni_danoveho_dokladu",
                "function - " + Karta + " RozvrzeniKartyCwl RozvrzeniKarty",
                "function - " + Karta + " Noris.LCS.Accounting.KartaRozvrhovaniZpracovatCwl zpracovat",
                "function - " + Doklad + " KontrolaHmotnostiCwl kontrola_hmotnosti",
                "function - " + Doklad + " OtevreniPrehleduCwl OtevreniPrehledu",
                "table " + Doklad + " lcs.sk_hlavicka lcs.sk_polozka subject",
            });
        }

        /// <summary>
        /// Splits each pair at its first '=' only, so a value may itself contain '=':
        /// "server_file=/tmp/a=b.pdf" gives key "server_file" and value "/tmp/a=b.pdf". A pair with
        /// no '=' gets its whole text as both key and value. Duplicate keys make ToDictionary
        /// throw, and an empty call gives an empty dictionary, which the refusal tests use.
        /// </summary>
        private static Dictionary<string, object> Params(params string[] pairs) => pairs.ToDictionary(p => p.Split('=')[0], p => (object)p.Substring(p.IndexOf('=') + 1));

        /// <summary>
        /// Unlike Params, this keeps only the text between the first and second '=', so values must
        /// contain neither '=' nor ';'. Every value is stored as a string, which is why tests that
        /// need an int or a DateTime call Database.Store directly. An empty values string throws,
        /// because "".Split('=') has no second part.
        /// </summary>
        private static void Store(int classNumber, int record, int folder, string values) =>
            Database.Store(classNumber, record, folder, values.Split(';').ToDictionary(v => v.Split('=')[0], v => (object)v.Split('=')[1]));

        [Fact]
        public void HromadneVystaveniDanDokladu_MakesATaxDocumentForEachPaymentOfTheAdvancesThatPassEveryFilter()
        {
            // Zaloha's configuration class 301 has to be registered as well, since the job looks
            // up the advances' folder configuration through it.
            Classes.Register(new ClassInfo { ClassNumber = Zaloha, MasterTable = "lcs.zalohy", ConfigClassNumber = 301 });
            Classes.Register(new ClassInfo { ClassNumber = 301, MasterTable = "lcs.zalohy_config" });
            // All four advances sit in folder 30, the same folder the call passes as its last
            // argument.
            foreach (int z in new[] { 1, 2, 3, 4 }) Store(Zaloha, z, 30, "reference_subjektu=Z" + z);
            // 1 has nothing left to draw, 2 has two VAT rates and was drawn, 3's folder makes no tax documents.
            Database.AddRows("and k_dispozici > 0", "cislo_subjektu,int", new object[] { 2 }, new object[] { 3 }, new object[] { 4 });
            // Builds the column spec kod_dph1..4 as strings, then zaklad1..4 and dan1..4 as
            // decimals. Each row below therefore reads: subject, four codes, four bases, four
            // taxes, then odcerpano. Record 2, for example, has codes 21 and 12, bases 100 and 50,
            // taxes 21 and 6, and 10 drawn.
            string vat = string.Join(",", new[] { "kod_dph", "zaklad", "dan" }.SelectMany(c => Enumerable.Range(1, 4).Select(i => c + i + (c == "kod_dph" ? ",string" : ",decimal"))));
            // Record 4 has two codes but a zero second base and tax and nothing drawn, so none of
            // the warnings applies to it.
            Database.AddRows("fh.kod_dph1", "cislo_subjektu,int," + vat + ",odcerpano,decimal",
                new object[] { 2, "21", "12", null, null, 100m, 50m, null, null, 21m, 6m, null, null, 10m },
                new object[] { 3, "21", null, null, null, 100m, null, null, null, 21m, null, null, null, 0m },
                new object[] { 4, "21", "12", null, null, 100m, 0m, null, null, 21m, 0m, null, null, 0m });
            Database.AddRows("fc.poradac_dan_dokladu is not null", "cislo_subjektu,int", new object[] { 4 });
            // Two payments, 60 and 61, so the one advance that passes every filter (4) yields two
            // tax documents.
            Database.AddRows("from lcs.uhrady where hraz_dokl_subjekt", "castka,decimal", new object[] { 60m }, new object[] { 61m });

            Host.Call(Zaloha, "HromadneVystaveniDanDokladu", new[] { 1, 2, 3, 4 }, null, null, 30);

            // Each advance that is filtered out adds exactly one warning carrying its reference,
            // in record order.
            Assert.Equal(new[] { "Warning: LCSHEIQ000117 (Z1)", "Warning: LCSHEIQ000118 (Z2)", "Warning: LCSHEIQ000119 (Z3)" }, Host.Messages);
            Assert.Equal(new[] { "vytvoreni_danoveho_dokladu 300:4", "vytvoreni_danoveho_dokladu 300:4" }, Database.Changes);
        }

        /// <summary>
        /// Record 2's rates are placed as codes "21", null, "12", so the second rate sits in the
        /// third slot. The job still warns about Z2, and with its only record filtered out it
        /// throws, as the no-advance case below does.
        /// </summary>
        [Fact]
        public void HromadneVystaveniDanDokladu_ChecksADrawnAdvanceWithItsSecondRateInTheThirdPlace()
        {
            Classes.Register(new ClassInfo { ClassNumber = Zaloha, MasterTable = "lcs.zalohy", ConfigClassNumber = 301 });
            Classes.Register(new ClassInfo { ClassNumber = 301, MasterTable = "lcs.zalohy_config" });
            Store(Zaloha, 2, 30, "reference_subjektu=Z2");
            Database.AddRows("and k_dispozici > 0", "cislo_subjektu,int", new object[] { 2 });
            string vat = string.Join(",", new[] { "kod_dph", "zaklad", "dan" }.SelectMany(c => Enumerable.Range(1, 4).Select(i => c + i + (c == "kod_dph" ? ",string" : ",decimal"))));
            Database.AddRows("fh.kod_dph1", "cislo_subjektu,int," + vat + ",odcerpano,decimal",
                new object[] { 2, "21", null, "12", null, 100m, null, 50m, null, 21m, null, 6m, null, 10m });
            Database.AddRows("fc.poradac_dan_dokladu is not null", "cislo_subjektu,int", new object[] { 2 });

            Assert.Throws<NrsException>(() => Host.Call(Zaloha, "HromadneVystaveniDanDokladu", new[] { 2 }, null, null, 30));

            Assert.Contains("Warning: LCSHEIQ000118 (Z2)", Host.Messages);
            Assert.Empty(Database.Changes);
        }

        /// <summary>
        /// Nothing is seeded for record 1, so no advance is left. The error is the last message,
        /// and the throw comes before any change is recorded.
        /// </summary>
        [Fact]
        public void HromadneVystaveniDanDokladu_RefusesWhenNoAdvanceIsLeft()
        {
            Classes.Register(new ClassInfo { ClassNumber = Zaloha, MasterTable = "lcs.zalohy", ConfigClassNumber = 301 });
            Assert.Throws<NrsException>(() => Host.Call(Zaloha, "HromadneVystaveniDanDokladu", new[] { 1 }, null, null, 30));
            Assert.Equal("Error: LCSHEIQ000120", Host.Messages.Last());
            Assert.Empty(Database.Changes);
        }

        /// <summary>
        /// Item 0 has a quantity, and its source 100 has a weight row, so its cells are reset to
        /// ''. Item 1 has quantity 0 and is marked red. Item 2's source 900 is stored under class
        /// 20 rather than the stock-card class 343, and it gets no colour entry at all.
        /// </summary>
        [Fact]
        public void KontrolaHmotnosti_MarksRedTheGoodsWithoutWeightOrQuantity()
        {
            Store(Doklad, 5, 0, "reference_subjektu=D5");
            // The assignment both attaches a new entries datastore (zdroj int, pocet decimal) to
            // the loaded record and keeps it in a local variable for adding rows.
            Datastore entries = Database.Load(Doklad, 5).Entries = Datastore.CreateDatastore("zdroj,int,pocet,decimal");
            entries.Rows.Add(100, 2m);
            entries.Rows.Add(100, 0m);
            entries.Rows.Add(900, 0m);
            Store(343, 100, 0, "reference_subjektu=S1");
            Store(20, 900, 0, "reference_subjektu=X");
            Database.AddRows("from lcs.kmenova_karta_skladu", "hmotnost,decimal", new object[] { 1.5m });

            // The returned job exposes the instance, and its entries form holds the colours keyed
            // "row:column".
            NrsCowley job = Host.Call(Doklad, "kontrola_hmotnosti", new[] { 5 }, null, null, 0);

            Dictionary<string, string> colors = job.Instance.Entries.Form.CellColors;
            Assert.Equal(new[] { "0:zdroj_refer=''", "0:zdroj_nazev=''", "1:zdroj_refer=red", "1:zdroj_nazev=red" }, colors.Select(c => c.Key + "=" + c.Value));
        }

        /// <summary>
        /// A subtotal row follows each warehouse's rows and a grand total ends the list. Warehouse
        /// 1 gives 2+3=5 weight and 1+0=1 reserved, warehouse 2 gives 4 and 4, and all together
        /// give 9 and 5. Total rows have an empty sklad and carry their label in zdroj_nazev_x.
        /// </summary>
        [Fact]
        public void KontrolaHmotnosti_PageSumsTheWeightOfEachWarehouseAndOfAll()
        {
            Store(Doklad, 5, 0, "reference_subjektu=D5");
            Database.AddRows("from lcs.prehled where doklad = 5", "sklad,string,hmotnost,decimal,rezervovano,decimal",
                new object[] { "1", 2m, 1m }, new object[] { "1", 3m, 0m }, new object[] { "2", 4m, 4m });
            // The job is built and initialized by hand rather than through Host.Call, so the
            // Records datastore and its select must be in place before InitDynamicPage reads them.
            NrsCowley job = NrsCowley.GetCowley(Doklad, "kontrola_hmotnosti");
            job.Initialize(5);
            job.DataContainer.Datastores["Records"] = new Datastore("Records");
            job.DataContainer.Datastores["Records"].SetSqlSelect("select sklad, hmotnost, rezervovano from lcs.prehled where doklad = @cs");

            job.InitDynamicPage(new Noris.UI.DynamicPage_Data.InitDynamicPageEventArgs());

            // Each row is formatted as sklad:weight:reserved:label, with {1:0.#} dropping trailing
            // zeros so that 5m prints as 5.
            Assert.Equal(new[] { "1:2:1:", "1:3:0:", ":5:1:SKLAD 1", "2:4:4:", ":4:4:SKLAD 2", ":9:5:CELKEM" },
                job.DataContainer.Datastores["Records"].Rows.Cast<DataRow>().Select(r => string.Format("{0}:{1:0.#}:{2:0.#}:{3}", r["sklad"], r["hmotnost"], r["rezervovano"], r["zdroj_nazev_x"])));
        }

        /// <summary>
        /// Folders 31 and 30 are registered for class 210 in that order, yet the browse opens
        /// folder 30, so the first folder is not the one registered first. Record 5 is a class-20
        /// record whose cislo_tridy points at 210.
        /// </summary>
        [Fact]
        public void OpenBrowse_OpensEachRecordInTheFirstFolderOfItsClass()
        {
            Registration.ReadLines(new[] { "folder 31 210", "folder 30 210" });
            Store(20, 5, 0, "cislo_tridy=210");
            Host.Call("OpenBrowseCwl", "OpenBrowse", new[] { 5 });
            Assert.Equal(new[] { "Browse: class 210 folder 30 record 5" }, Host.Messages);
        }

        [Fact]
        public void OtevreniPrehledu_OpensTheTemplateFilteredToTheRecords()
        {
            // Only record 5 is stored, and its reference V-5 appears in the title; the where
            // clause still lists both selected records, 5 and 6.
            Store(Doklad, 5, 0, "reference_subjektu=V-5");
            Database.AddRows("select vlozeny_nazev from lcs.noris_templates where cislo_template = 77", "vlozeny_nazev,string", new object[] { "Výdejky" });

            // Template 77's name comes from the seeded query row and heads the browse title.
            Host.Call(Doklad, "OtevreniPrehledu", new[] { 5, 6 }, Params("sablona=77"), null, 0);

            Assert.Equal(new[] { "Browse: class 211 template 77 'Výdejky GatGeneral000048 V-5 ...' where lcs.sk_hlavicka.cislo_subjektu in (5,6)" }, Host.Messages);
        }

        /// <summary>
        /// Params() gives an empty dictionary, so sablona is absent; the call throws, and the error
        /// is the only message.
        /// </summary>
        [Fact]
        public void OtevreniPrehledu_RefusesAMissingTemplate()
        {
            Assert.Throws<NrsException>(() => Host.Call(Doklad, "OtevreniPrehledu", new[] { 5 }, Params(), null, 0));
            Assert.Equal(new[] { "Error: Šablona musí být zadána." }, Host.Messages);
        }

        /// <summary>A spooler command that keeps its arguments and the file it was handed (the setting PRINT_SPOOLER names it).</summary>
        private static string Spooler()
        {
            // The directory is fixed under the temp path and reused across calls; CreateDirectory
            // does nothing if it already exists.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "h008-spool")).FullName;
            string script = Path.Combine(dir, "spool.sh");
            // The script writes all its arguments to args and copies its last argument, the file
            // to print, to printed.pdf. Tests can then check both the command line and the content
            // handed over.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > " + dir + "/args\nfor a; do last=$a; done\ncp \"$last\" " + dir + "/printed.pdf\n");
            // Needs a system with chmod; WaitForExit makes sure the script is executable before
            // any job starts it.
            Process.Start("chmod", "+x " + script).WaitForExit();
            // The variable is process-wide, so each caller clears it in a finally block once its
            // job call returns or throws.
            Environment.SetEnvironmentVariable("PRINT_SPOOLER", script);
            return dir;
        }

        /// <summary>
        /// The settings map to options in this order: printer to -d, copies to -n, landscape to -o
        /// landscape, then -o fit-to-page (no scale_mode is passed here), gray to -o
        /// ColorModel=Gray, with the file path last.
        /// </summary>
        [Fact]
        public void PrintPdfFile_HandsTheFileToTheSpoolerWithThePrintersSettings()
        {
            string spool = Spooler();
            string pdf = Path.Combine(Path.GetTempPath(), "h008-faktura.pdf");
            File.WriteAllText(pdf, "%PDF-1.4 faktura");
            try
            {
                Host.Call("PrintPDFdocumentsCwl", "print_pdf_file", null, Params("server_file=" + pdf, "printer=Expedice", "copies=2", "orientation=landscape", "color=gray"));
            }
            finally { Environment.SetEnvironmentVariable("PRINT_SPOOLER", null); }

            Assert.Equal("-d Expedice -n 2 -o landscape -o fit-to-page -o ColorModel=Gray " + pdf, File.ReadAllText(Path.Combine(spool, "args")).Trim());
            Assert.Equal(new[] { "Info: Proběhl Tisk PDF souboru pomocí DevExpress." }, Host.Messages);
        }

        /// <summary>
        /// The file name comes from record 60's soubor and its directory from the cesta setting of
        /// configuration 145/14, matching the record's folder 14. The job copies the file into a
        /// NorisHost folder under the temp path and prints that copy with -n 1, since no copies are
        /// given. scale_mode=actual gives -o print-scaling=none, and the copy is deleted
        /// afterwards.
        /// </summary>
        [Fact]
        public void PrintPdfDocuments_PrintsACopyOfEachDocumentAndDeletesTheCopy()
        {
            string spool = Spooler();
            string storage = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "h008-storage")).FullName;
            File.WriteAllText(Path.Combine(storage, "dodak.pdf"), "%PDF-1.4 dodak");
            Database.GetConfiguration(145, 14).Set("cesta", storage);
            Store(145, 60, 14, "soubor=dodak.pdf");
            try
            {
                Host.Call("PrintPDFdocumentsCwl", "print_pdf_documents", new[] { 60 }, Params("printer=Expedice", "scale_mode=actual"));
            }
            finally { Environment.SetEnvironmentVariable("PRINT_SPOOLER", null); }

            string copy = Path.Combine(Path.GetTempPath(), "NorisHost", "dodak.pdf");
            Assert.Equal("-d Expedice -n 1 -o print-scaling=none " + copy, File.ReadAllText(Path.Combine(spool, "args")).Trim());
            Assert.Equal("%PDF-1.4 dodak", File.ReadAllText(Path.Combine(spool, "printed.pdf")));
            Assert.False(File.Exists(copy));
            Assert.Equal(new[] { "Info: [145/14/60] Tisk PDF souboru úspěšně ukončen." }, Host.Messages);
        }

        /// <summary>
        /// The first call has no printer and the second names a file that does not exist. Each
        /// throws and adds one error, and the second error names the path.
        /// </summary>
        [Fact]
        public void PrintPdf_RefusesAMissingPrinterOrFile()
        {
            Assert.Throws<NrsException>(() => Host.Call("PrintPDFdocumentsCwl", "print_pdf_documents", new[] { 60 }, Params()));
            Assert.Throws<NrsException>(() => Host.Call("PrintPDFdocumentsCwl", "print_pdf_file", null, Params("printer=Expedice", "server_file=/no/such.pdf")));
            Assert.Equal(new[] { "Error: GatGeneral000039", "Error: GatGeneral000041 (/no/such.pdf)" }, Host.Messages);
        }

        /// <summary>
        /// Uses the same storage directory as the printing test, but with its own file names.
        /// Record 60's file exists and the record moves to folder 11300; record 61's file is
        /// absent, so it stays in folder 14 and gets a warning naming the full path.
        /// </summary>
        [Fact]
        public void Test145_MovesTheDocumentsWhoseFileExistsToFolder11300()
        {
            string storage = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "h008-storage")).FullName;
            File.WriteAllText(Path.Combine(storage, "sken.pdf"), "%PDF-1.4");
            Database.GetConfiguration(145, 14).Set("cesta", storage);
            Store(145, 60, 14, "soubor=sken.pdf");
            Store(145, 61, 14, "soubor=chybi.pdf");

            Host.Call("Test145Cwl", "Test145", new[] { 60, 61 }, folderNumber: 14);

            Assert.Equal((11300, 14), (Database.Load(145, 60).FolderNumber, Database.Load(145, 61).FolderNumber));
            Assert.Equal(new[] { "Warning: [145/14/61] Soubor nebyl nalezen " + Path.Combine(storage, "chybi.pdf") + "." }, Host.Messages);
        }

        /// <summary>
        /// Card 7's year 2024 matches rok. Its month-2 item points at internal document 900 of
        /// class 33, which is dated February 2024. The job processes months 2 to 2, posts 900 in
        /// period 2024-02, rounds that document's item amounts, and asks one licence question for
        /// class 22017 without adding a message.
        /// </summary>
        [Fact]
        public void RozvrzeniKarty_PostsTheMonthsDocumentInItsPeriodAndLeavesTheUnlicensedReposting()
        {
            Database.Store(Karta, 7, 0, new Dictionary<string, object> { ["year"] = 2024, ["reference_subjektu"] = "K7" });
            Database.Store(33, 900, 40, new Dictionary<string, object> { ["datum_pripadu"] = new DateTime(2024, 2, 10), ["cislo_poradac"] = 40 });
            Database.AddRows("from lcs.karta_rozvrhovani_polozka where cislo_subjektu = 7 and month = 2", "interni_doklad,int,castka,decimal,castka_rz,decimal", new object[] { 900, 100m, 1200m });

            Host.Call(Karta, "RozvrzeniKarty", new[] { 7 }, Params("rok=2024", "mesic=2"), null, 0);

            Assert.Equal(new[] { "zpracovat 310:7 months 2-2", "zauctovani 33:900 in period 2024-02" }, Database.Changes);
            Assert.Contains(Database.Statements, s => s.StartsWith("UPDATE lcs.interni_doklad_polozka SET castka = ROUND(castka, 2)") && s.EndsWith("cislo_subjektu = 900"));
            Assert.Equal(new[] { "class 22017" }, Host.LicenceQuestions);
            Assert.Empty(Host.Messages);
        }

        /// <summary>
        /// The card's year 2023 differs from rok=2024, so nothing is changed and the last message
        /// lists the card by its reference K7.
        /// </summary>
        [Fact]
        public void RozvrzeniKarty_ListsTheCardsOfAnotherYear()
        {
            Database.Store(Karta, 7, 0, new Dictionary<string, object> { ["year"] = 2023, ["reference_subjektu"] = "K7" });
            Host.Call(Karta, "RozvrzeniKarty", new[] { 7 }, Params("rok=2024", "mesic=2"), null, 0);
            Assert.Equal("Warning: Funkce neproběhla správně nad kartami: K7", Host.Messages.Last());
            Assert.Empty(Database.Changes);
        }

        /// <summary>The repository's relations: the link table's dimension columns (24482…) and the header relations of internal documents (33) that match them.</summary>
        private static void Dimensions()
        {
            // The two arrays are parallel: columns[i] is the link-table column of relations[i],
            // e.g. zakazka for 24483, utvar for 24487, projekt for 24488. Every dimension relation
            // offers class 1190.
            string[] columns = { "stredisko", "zakazka", "druh", "utvar", "projekt", "cinnost", "zdroj", "smlouva", "objekt" };
            int[] relations = { 24482, 24483, 24484, 24487, 24488, 24489, 24491, 24492, 24493 };
            for (int i = 0; i < relations.Length; i++)
                Relations.Register(new Relations.Info { RelationNumber = relations[i], ColumnName = "lcs.vazba_ucetnich_dimenzi_22." + columns[i], RelClassNumbers = { 1190 } });
            // 1324, 1383 and 2514 are class-33 relations registered without a column; 1360 is an
            // attribute relation held in lcs.interni_doklad.utvar.
            foreach (int relation in new[] { 1324, 1383, 2514 })
                Relations.Register(new Relations.Info { RelationNumber = relation, ClassNumber = 33 });
            Relations.Register(new Relations.Info { RelationNumber = 1360, ClassNumber = 33, Type = Relations.Type.Attribute, ColumnName = "lcs.interni_doklad.utvar" });
            // The select names each column by its relation number.
            Database.AddRows("from lcs.vazba_ucetnich_dimenzi_22 where zakazka in (", string.Concat(relations.Select(r => r + ",int,")) + "ucet,string",
                new object[] { 0, 700, 0, 801, 802, 0, 0, 0, 0, "3112%" }, new object[] { 0, 700, 0, 801, 803, 0, 0, 0, 0, "%" });
        }

        /// <summary>
        /// Adding 700 on relation 1324 makes the document query the link table filtered by
        /// RN24483=700. utvar takes 801, on which both rows agree, while relation 1383 gets no
        /// value because the rows give it two.
        /// </summary>
        [Fact]
        public void AccountingDimensionLinks_FillsTheDimensionsThatTheChosenOneDetermines()
        {
            Dimensions();
            NrsInstance doc = NrsInstance.GetInstance(33);

            doc.DataContainer.AddDynamicRelation(1324, 700, RelationSide.Master, new KeyValueList(true));

            // Both link rows agree on the department (801), not on the project (802, 803).
            Assert.Equal(801, doc.Master.GetItemInt32(0, "utvar", 0));
            Assert.Equal(0, doc.MasterRelations.GetRelations(1383, RelationSide.Master, out Int32Array _));
            Assert.Contains(Database.Statements, s => s.StartsWith("SELECT stredisko AS '24482', zakazka AS '24483'") && s.EndsWith("RN24483=700"));
        }

        /// <summary>
        /// With 700 set on 1324, the lookup for relation 1383 limits class 1190's browse to the
        /// values the link rows allow there, 802 and 803, the values the rows hold under 24488.
        /// </summary>
        [Fact]
        public void AccountingDimensionLinks_OffersOnlyTheValuesTheLinkTableAllows()
        {
            Dimensions();
            NrsInstance doc = NrsInstance.GetInstance(33);
            doc.MasterRelations.AddRelation(1324, 700, RelationSide.Master);
            RelationFillEventArgs lookup = new RelationFillEventArgs { ActualDs = doc.MasterRelations, RelationData = new RelationDataInfo { RelationNumber = 1383 } };
            // Class 1190 is the class every dimension relation in Dimensions offers.
            lookup.Omd.BrowseData.ClassNumber = 1190;

            doc.FillRelation(lookup);

            Assert.Equal(new[] { "lcs.subjekty.cislo_subjektu in (802,803)" }, lookup.Omd.BrowseData.BigFilter.Conditions);
        }
    }
}
