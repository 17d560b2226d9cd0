/*
 * Runs WMS server jobs through the host and the Database helpers, then checks what each job
 * stores, links, executes and reports. xUnit makes a new instance for every test, so the
 * constructor runs before each test and Dispose after it. The constructor resets the host, empties
 * the stores cache and adds one module configuration row. Store merges column values, so Doklad
 * and Polozka can lay down defaults that a test's own values override; Misto, StavSkladu and
 * Inventura add the places, stock and stock-taking data some jobs read. Most tests call a job by
 * class name, class number or function number through Host.Call, while the GS1 mapping and server
 * response tests drive record instances directly.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;

namespace WMS.Server.Tests
{
    /// <summary>012's plan, source document, stock-taking, position and VNA terminal jobs through the host stand-in.</summary>
    public class DokladyJobTestsC : System.IDisposable
    {
        public DokladyJobTestsC()
        {
            // The jobs are looked up in the assembly that holds GetDataCwl, so it is loaded before
            // any Host.Call.
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            // Reset also empties Host.Messages. That is why tests can compare the message list
            // exactly or expect a single message.
            Host.Reset();
            // The stores cache what earlier tests registered.
            Noris.Stores.Manager.Clear();
            // The module configuration: round 1 and 2 stock-taking functions 910 and 920, round 2 items chosen by filter 30.
            Database.AddRows("from lcs.wms_modul_config_22", "maska_reference_zony,string,nactene_radky,int,online_inventura,string,oznamovat_zmeny_skladu,string,wms_ukoly,string,"
                + "inventurni_mez,decimal,umisteni_nenalezeno,int,inventura_funkce_1,int,inventura_funkce_2,int,inventura_funkce_3,int,inventura_filtr_2,int,inventura_filtr_3,int,"
                + "interval_zprav_wms,int,sablona_zprav_wms,int,rychle_potvrzovani,string,zamek_ceny,string,podpora_kardex,string,skryvat_kardex_police,string,simulace_kardex,string,"
                + "prihlasovat_kardex_veze,string,kardex_dual_tray,string,sady_vc_od,int,poradac_sarzi,int,poradac_vyrobnich_cisel,int,castecna_shoda_retezcu,string",
                new object[] { "", 100, "N", "N", "N", null, null, 910, 920, null, 30 });
        }

        /// <summary>The signed-in user some tests set and the functions and places the stores cached are not left to the next test.</summary>
        public void Dispose()
        {
            gCache.UserNumber = 0;
            Noris.Stores.Manager.Clear();
        }

        /// <summary>Registers the WMS function with its base (standard) function, as the WmsFunkce store reads it.</summary>
        private static void Funkce(int funkce, int zakladni, string parametry = "<parametry><funkce><evidovat_vc>N</evidovat_vc></funkce></parametry>") =>
            Database.AddRows("where f.cislo_subjektu = " + funkce, "std_fce,int,base_fce,int,parametry,string", new object[] { zakladni, zakladni, parametry });

        /// <summary>
        /// Later pairs for the same column win: GroupBy keeps every value and Last takes the final
        /// one. Doklad and Polozka put their defaults first, so a caller's value overrides them;
        /// for example, Polozka(70, ("stav", "R")) stores R instead of the default Z.
        /// </summary>
        private static void Store(int classNumber, int record, int folder, params (string Column, object Value)[] values) =>
            Database.Store(classNumber, record, folder, values.GroupBy(v => v.Column).ToDictionary(v => v.Key, v => v.Last().Value));

        /// <summary>
        /// Reads the column from the first master row. A deleted record loads as null, as the
        /// deletion tests assert, so calling this on one throws instead of returning a value.
        /// </summary>
        private static object Stored(int classNumber, int record, string column) => Database.Load(classNumber, record).Master.Rows[0][column];

        /// <summary>
        /// Matches the pair in the given direction only; a relation stored the other way round does
        /// not count.
        /// </summary>
        private static bool Linked(int relation, int record, int related) => Database.Relations.Any(r => r.Relation == relation && r.Record == record && r.Related == related);

        /// <summary>Stores an open WMS document of warehouse 40 and operator 7 with its function; its items read it by SQL.</summary>
        private static void Doklad(int doklad, int funkce, params (string Column, object Value)[] values)
        {
            // The defaults (state Z, warehouse 40, operator 7) are the same as in the SQL row
            // added below, so the stored record and the SQL view of the document agree.
            Store(22264, doklad, 22163, new[] { ("stav", (object)"Z"), ("wms_funkce", funkce), ("sklad", 40), ("operator", 7) }.Concat(values).ToArray());
            // Only the defaults reach this row; extra values passed by a test change the stored
            // record but not what SQL reads.
            Database.AddRows("from lcs.wms_doklad_22 d where d.cislo_nonsubjektu = " + doklad, "sklad,int,stav,string,wms_funkce,int,operator,int", new object[] { 40, "Z", funkce, 7 });
        }

        /// <summary>Stores an item of WMS document 5, open unless the values say otherwise, whose goods go to place 60.</summary>
        private static void Polozka(int polozka, params (string Column, object Value)[] values) =>
            Store(22265, polozka, 22164, new[] { ("wms_doklad", (object)5), ("sklad", 40), ("operator", 7), ("stav", "Z"), ("umisteni_2", 60) }.Concat(values).ToArray());

        /// <summary>
        /// The echo job returns its input with the server's clock and refuses a call that has no
        /// input.
        /// </summary>
        [Fact]
        public void TestRychlosti_ReturnsTheTestDataWithTheServerTime()
        {
            Datastore vstup = Datastore.CreateDatastore("test_data,string");
            vstup.Rows.Add("ping");

            // userData becomes the job's input datastore, and its test_data is what comes back.
            NrsCowley cowley = Host.Call("TestRychlostiCwl", "TestRychlosti", userData: new[] { vstup });

            Assert.Equal("ping", cowley.OutputParams.GetItemString(0, "test_data"));
            // The time must read as year-month-day hours:minutes:seconds with three fractional
            // digits.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$", cowley.OutputParams.GetItemString(0, "server_time"));
            // With no user data the job throws NrsException. The error it posted beforehand stays
            // in Host.Messages.
            Assert.Throws<NrsException>(() => Host.Call("TestRychlostiCwl", "TestRychlosti"));
            Assert.Contains("Error: GatWMS022992", Host.Messages);
        }

        /// <summary>
        /// Only the attributes named in the call are written. wms_druh is not named, so each place
        /// keeps its own X or Y.
        /// </summary>
        [Fact]
        public void SetWmsAtributy_WritesTheFilledAttributesOfEachPosition()
        {
            // The attribute columns carry the lcs_wms_uda_misto_22_ prefix, while the call names
            // them without it. Both places start with skladovatelne_misto N.
            Store(414, 50, 0, ("lcs_wms_uda_misto_22_wms_typ", "A"), ("lcs_wms_uda_misto_22_wms_druh", "X"), ("skladovatelne_misto", "N"));
            Store(414, 51, 0, ("lcs_wms_uda_misto_22_wms_typ", "P"), ("lcs_wms_uda_misto_22_wms_druh", "Y"), ("skladovatelne_misto", "N"));

            // Position 52 is not stored: it is passed over and the others are still written.
            Host.Call("SetWmsAtributyCwl", "SetWmsAtributy", new[] { 50, 52, 51 }, new Dictionary<string, object> { ["wms_typ"] = "E", ["skladovatelne_misto"] = "A" });

            // Each stored place gets type E, flag A and its own info message, keyed as class 414,
            // folder 0 and the record number.
            foreach (int misto in new[] { 50, 51 })
            {
                Assert.Equal("E", Stored(414, misto, "lcs_wms_uda_misto_22_wms_typ"));
                Assert.Equal("A", Stored(414, misto, "skladovatelne_misto"));
                Assert.Contains("Info: [414/0/" + misto + "] GatWMS022003", Host.Messages);
            }
            // The unchanged wms_druh shows that the job wrote only the columns given in the input.
            Assert.Equal(new object[] { "X", "Y" }, new[] { 50, 51 }.Select(m => Stored(414, m, "lcs_wms_uda_misto_22_wms_druh")));
            // Place 52 gets no message, because no record was stored for it.
            Assert.DoesNotContain("Info: [414/0/52] GatWMS022003", Host.Messages);
        }

        /// <summary>
        /// SmazaniPodkladu deletes the work document (class 825) that a document points to in
        /// podklad. It does so only for a realized document (stav R).
        /// </summary>
        [Fact]
        public void SmazaniPodkladu_DeletesTheWorkDocumentOfARealizedDocumentOnly()
        {
            Funkce(900, 22001);
            // Document 5 is realized and points to 60. Document 6 is still open (Z) and points to
            // 61.
            Store(22264, 5, 22163, ("stav", "R"), ("podklad", 60), ("wms_funkce", 900));
            Store(22264, 6, 22163, ("stav", "Z"), ("podklad", 61), ("wms_funkce", 900));
            Store(825, 60, 0, ("reference_subjektu", "P60"));
            Store(825, 61, 0, ("reference_subjektu", "P61"));

            // The folder passed here, 22163, appears as the middle part of the message keys, as in
            // [22264/22163/6].
            Host.Call("SmazaniPodkladuCwl", "SmazaniPodkladu", new[] { 5, 6 }, folderNumber: 22163);

            Assert.Null(Database.Load(825, 60));
            // The link is cleared to DBNull, not set to 0.
            Assert.True(Stored(22264, 5, "podklad") is System.DBNull);
            // The open document keeps both its work document and its link.
            Assert.NotNull(Database.Load(825, 61));
            Assert.Equal(61, Stored(22264, 6, "podklad"));
            // Only document 6 gets messages: one error, then one warning, in that order.
            Assert.Equal(new[] { "Error: [22264/22163/6] GatWMS022134", "Warning: [22264/22163/6] GatWMS022136" }, Host.Messages.Where(m => m.Contains("/6]")));
        }
        /// <summary>
        /// ZmenaOperatora hands open documents to the operator given in the parameters. A realized
        /// document is skipped with a warning and keeps operator 7.
        /// </summary>
        [Fact]
        public void ZmenaOperatora_HandsOpenDocumentsToTheOperator()
        {
            Funkce(900, 22001);
            Store(22264, 5, 22163, ("stav", "Z"), ("wms_funkce", 900), ("operator", 7));
            Store(22264, 6, 22163, ("stav", "R"), ("wms_funkce", 900), ("operator", 7));

            Host.Call("ZmenaOperatoraCwl", "ZmenaOperatora", new[] { 5, 6 }, new Dictionary<string, object> { ["operator"] = 8 });

            // Document 5 (open) now has operator 8, while document 6 (realized) still has 7.
            Assert.Equal(new object[] { 8, 7 }, new[] { 5, 6 }.Select(d => Stored(22264, d, "operator")));
            Assert.Contains("Info: [22264/0/5] GatWMS022234", Host.Messages);
            Assert.Contains("Warning: [22264/0/6] GatWMS022233", Host.Messages);
            // Operator 0 means none is given. The job throws and posts an error that has no record
            // key.
            Assert.Throws<NrsException>(() => Host.Call("ZmenaOperatoraCwl", "ZmenaOperatora", new[] { 5 }, new Dictionary<string, object> { ["operator"] = 0 }));
            Assert.Contains("Error: GatWMS022010", Host.Messages);
        }

        /// <summary>Registers the WMS item's places: their order in the warehouse is that of their references.</summary>
        private static void Misto(int misto, string reference) =>
            Database.AddRows("where m.cislo_subjektu = " + misto, "zona,string,priorita_sklad,string,priorita_misto,string,misto,string,pruchod_skladem,string", new object[] { "", "", "", reference, "" });

        /// <summary>
        /// SetrideniPlanuWms numbers the open tasks of a plan document. poradi_1 follows the order
        /// of their source places; poradi_2 follows their target places, or their goods when they
        /// have none.
        /// </summary>
        [Fact]
        public void SetrideniPlanuWms_NumbersTheOpenTasksInTheOrderOfTheirPlaces()
        {
            Funkce(900, 22010);
            Doklad(5, 900);
            // Task 70 picks from place 51 (A-02) and task 71 from place 50 (A-01). Neither has a
            // target place; they carry goods 1 and 2.
            Store(22265, 70, 22164, ("umisteni_1", 51), ("umisteni_2", 0), ("zdroj", 1));
            Store(22265, 71, 22164, ("umisteni_1", 50), ("umisteni_2", 0), ("zdroj", 2));
            Misto(50, "A-01");
            Misto(51, "A-02");
            // The highest poradi_1 among tasks no longer open is 3, so numbering of the open ones
            // starts at 4.
            Database.AddRows("select max(poradi_1) from lcs.wms_polozka_22 where typ in ('P','Q') and stav <> 'Z' and wms_doklad=5", "max,int", new object[] { 3 });
            // These are the open tasks to be numbered. The next query answers the tasks not yet
            // realized.
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where typ in ('P','Q') and stav = 'Z' and wms_doklad=5", "cislo_nonsubjektu,int", new object[] { 70 }, new object[] { 71 });
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where typ in ('P','Q') and stav <> 'R' and wms_doklad=5", "cislo_nonsubjektu,int", new object[] { 70 }, new object[] { 71 });

            // Trace for poradi_1: A-01 sorts before A-02, so task 71 gets 3 + 1 = 4 and task 70
            // gets 5.
            Host.Call(22264, "SetrideniPlanuWms", new[] { 5 }, null, null, 22163);

            // Picking goes by place after the three tasks already handed out; with no put-away places the goods decide.
            Assert.Equal(new object[] { 5, 4 }, new[] { 70, 71 }.Select(p => Stored(22265, p, "poradi_1")));
            // Trace for poradi_2: goods 1 comes before goods 2, so task 70 gets 1 and task 71 gets
            // 2.
            Assert.Equal(new object[] { 1, 2 }, new[] { 70, 71 }.Select(p => Stored(22265, p, "poradi_2")));

            // A document whose function rests on base function 22001 is refused. The base
            // function's record (class 22256) supplies the name quoted in the error.
            Funkce(901, 22001);
            Store(22256, 22001, 0, ("nazev_subjektu", "Příjem zboží"));
            Store(22264, 6, 22163, ("stav", "Z"), ("wms_funkce", 901));
            // This error has no record key, only the function name in parentheses.
            Assert.Throws<NrsException>(() => Host.Call(22264, "SetrideniPlanuWms", new[] { 6 }, null, null, 22163));
            Assert.Contains("Error: GatWMS022133 (Příjem zboží)", Host.Messages);
        }

        /// <summary>
        /// VylozeniPlanuWms makes one unloading task (typ V) onto the document's transport device.
        /// Its quantity is the remaining planned quantity of the lines that share the first
        /// rozpad_2 group.
        /// </summary>
        [Fact]
        public void VylozeniPlanuWms_MakesOneUnloadingTaskForTheFirstGroupOfPlannedLines()
        {
            Funkce(900, 22010);
            // Transport device 80 becomes the task's umisteni_1.
            Doklad(5, 900, ("prepravni_zarizeni", 80));
            Polozka(70, ("typ", "P"), ("zdroj", 1), ("umisteni_1", 50), ("pocet_plan", 3m), ("pocet", 3m), ("rozpad_2", 300));
            // Three open planned lines are answered: 70 and 71 in group 300 with 3 and 2 left, and
            // 72 in group 301 with 4 left.
            Database.AddRows("select cislo_nonsubjektu polozka, rozpad_2, isnull(pocet,0)-isnull(pocet_real,0) pocet_zbyva from lcs.wms_polozka_22 where typ = 'P' and stav = 'Z' and isnull(pocet,0)-isnull(pocet_real,0) > 0 and wms_doklad=5",
                "polozka,int,rozpad_2,int,pocet_zbyva,decimal", new object[] { 70, 300, 3m }, new object[] { 71, 300, 2m }, new object[] { 72, 301, 4m });

            NrsCowley cowley = Host.Call(22264, "VylozeniPlanuWms", new[] { 5 }, null, null, 22163);

            // The job returns the new task's record number as its only result.
            int vylozeni = Assert.Single(cowley.ResultSet);
            Assert.Equal(new object[] { "V", 80, 5m }, new[] { "typ", "umisteni_1", "pocet_plan" }.Select(c => Stored(22265, vylozeni, c)));
            // Relation 22684 joins the task with each line it unloads. Each pair is read in both
            // directions, so the check holds whichever side stores the task.
            Assert.Equal(new[] { 70, 71 }, Database.Relations.Where(r => r.Relation == 22684).Select(r => r.Record == vylozeni ? r.Related : r.Record).OrderBy(p => p));

            // Document 6 is stored without a transport device and with no answered lines; the job
            // throws with an error keyed to it.
            Store(22264, 6, 22163, ("stav", "Z"), ("wms_funkce", 900));
            Assert.Throws<NrsException>(() => Host.Call(22264, "VylozeniPlanuWms", new[] { 6 }, null, null, 22163));
            Assert.Contains("Error: [22264/22163/6] GatWMS022078", Host.Messages);
        }

        /// <summary>
        /// Releasing the plan (function 22614) cuts each planned line down to what was picked plus
        /// what was not found. It deletes planned lines left with nothing, and it deletes open
        /// lines of other types.
        /// </summary>
        [Fact]
        public void UvolneniPlanovanychPolozek_CutsThePlanToWhatWasPickedAndDropsTheRest()
        {
            Funkce(900, 22010);
            Doklad(5, 900);
            // Trace for item 70: plan 10, picked 6, not found 1, so 6 + 1 = 7 stays planned.
            Polozka(70, ("typ", "P"), ("pocet_plan", 10m), ("pocet", 6m), ("pocet_nenalezeno", 1m));
            // Item 71 has no picked or not-found quantity, which leaves 0. It is deleted rather
            // than kept with a plan of 0.
            Polozka(71, ("typ", "P"), ("pocet_plan", 4m));
            Polozka(73, ("typ", "T"));
            // These are the open items that are not plan lines. Item 73 is among them and is
            // deleted.
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where typ <> 'P' and stav = 'Z' and wms_doklad =5", "cislo_nonsubjektu,int", new object[] { 73 });
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where typ = 'P' and isnull(pocet_plan,0)>(isnull(pocet,0)+isnull(pocet_nenalezeno,0)) and wms_doklad =5",
                "cislo_nonsubjektu,int", new object[] { 70 }, new object[] { 71 });

            // The terminal's call (016 F22109): function 22614 on the WMS document.
            Host.Call(22614, new[] { 5 }, folderNumber: 22163);

            Assert.Equal(7m, Stored(22265, 70, "pocet_plan"));
            Assert.Null(Database.Load(22265, 71));
            Assert.Null(Database.Load(22265, 73));
            // The success message is keyed to the document, including its folder 22163.
            Assert.Contains("Info: [22264/22163/5] GatWMS022138", Host.Messages);
        }

        /// <summary>
        /// Here the function's base is 22001, so the job posts an error keyed to the document and
        /// naming the base function. It runs no statement on the items table.
        /// </summary>
        [Fact]
        public void UvolneniPlanovanychPolozek_RefusesADocumentWithoutAPlan()
        {
            Funkce(900, 22001);
            Store(22256, 22001, 0, ("nazev_subjektu", "Příjem zboží"));
            Doklad(5, 900);

            // Unlike most refusals in these tests, this call does not throw; the error is only
            // posted.
            Host.Call(22614, new[] { 5 }, folderNumber: 22163);

            Assert.Contains("Error: [22264/22163/5] GatWMS022137 (Příjem zboží)", Host.Messages);
            Assert.DoesNotContain(Database.Statements, s => s.Contains("lcs.wms_polozka_22"));
        }

        /// <summary>
        /// Function 22628 marks an item as not found in the way the base function of its document's
        /// function decides. With 22010 the missing quantity is recorded and the item stays open;
        /// with 22018 its units are zeroed and it is realized.
        /// </summary>
        [Theory]
        [InlineData(22010, "pocet_nenalezeno", 4, "Z")]
        [InlineData(22018, "pocet_jednotka", 0, "R")]
        public void Nenalezeno_MarksTheItemNotFoundAsItsDocumentsFunctionSays(int zakladni, string column, int value, string stav)
        {
            Funkce(900, zakladni);
            Doklad(5, 900);
            // The item is planned 4 with 0 picked; under 22010 the test expects pocet_nenalezeno
            // to hold the whole 4.
            Polozka(70, ("typ", "T"), ("pocet_plan", 4m), ("pocet", 0m));

            Host.Call(22628, new[] { 70 }, folderNumber: 22164);

            // Convert.ToInt32 lets a decimal or int column be compared with the InlineData int.
            Assert.Equal(value, System.Convert.ToInt32(Stored(22265, 70, column)));
            Assert.Equal(stav, Stored(22265, 70, "stav"));
        }

        /// <summary>
        /// An item already realized (R) is refused before any change, so Database.Changes has no
        /// update entry for it.
        /// </summary>
        [Fact]
        public void Nenalezeno_RefusesAFinishedItem()
        {
            Funkce(900, 22010);
            Doklad(5, 900);
            Polozka(70, ("typ", "T"), ("stav", "R"), ("pocet_plan", 4m));

            Assert.Throws<NrsException>(() => Host.Call(22628, new[] { 70 }, folderNumber: 22164));

            Assert.Contains("Error: GatWMS022140", Host.Messages);
            Assert.DoesNotContain("update 22265:70", Database.Changes);
        }

        /// <summary>
        /// Function 22629 on a task item finds the plan line behind it, cuts that plan and zeroes
        /// the task's units. An item of type V is refused.
        /// </summary>
        [Fact]
        public void UvolnitPlanMnozstvi_ReleasesThePlanBehindAnItemAndZeroesItsUnits()
        {
            Funkce(900, 22010);
            Doklad(5, 900);
            Polozka(70, ("typ", "P"), ("pocet_plan", 10m), ("pocet", 6m));
            Polozka(71, ("typ", "T"), ("pocet_plan", 2m), ("pocet", 0m), ("pocet_jednotka", 2m));
            Polozka(72, ("typ", "V"));
            // Answers which open plan line (70) task 71 comes from through the relation.
            Database.AddRows("and p.stav='Z' and p.typ='P' and vs.cislo_vztaz_subjektu =71", "cislo_subjektu,int", new object[] { 70 });
            Database.AddRows("and p.stav='Z' and vs.cislo_subjektu =70", "cislo_vztaz_subjektu,int", new object[] { 71 });

            Host.Call(22629, new[] { 71 }, folderNumber: 22164);

            Assert.Equal(6m, Stored(22265, 70, "pocet_plan"));
            Assert.Equal(0, System.Convert.ToInt32(Stored(22265, 71, "pocet_jednotka")));
            // Item 72 is of type V, so the job throws.
            Assert.Throws<NrsException>(() => Host.Call(22629, new[] { 72 }, folderNumber: 22164));
            Assert.Contains("Error: GatWMS022143", Host.Messages);
        }

        /// <summary>
        /// ZmenaAtributu takes key and text_value rows from the terminal and returns one output
        /// row. Called without that input, it fails.
        /// </summary>
        [Fact]
        public void ZmenaAtributu_HandsTheTerminalsValuesToItsSubscribersAndReturnsTheirRow()
        {
            Datastore vstup = Datastore.CreateDatastore("key,string,text_value,string");
            vstup.Rows.Add("string_1", "X");

            // The call is made by class and method name on item class 22265, with no records; the
            // datastore travels as user data.
            NrsCowley cowley = Host.Call(22265, "ZmenaAtributu", null, null, new[] { vstup }, 22164);

            Assert.Equal(1, cowley.OutputParams.RowCount());
            Assert.Throws<NrsException>(() => Host.Call(22265, "ZmenaAtributu", null, null, null, 22164));
            Assert.Contains("Error: GatWMS023014", Host.Messages);
        }

        /// <summary>
        /// VyberDokladu with code trida_from_podklad returns the class of the source document given
        /// in params. The query maps document 60 to class 211 through its folder.
        /// </summary>
        [Fact]
        public void VyberDokladu_AnswersTheCodeAsGetDataDoes()
        {
            Database.AddRows("SELECT isnull(p.cislo_tridy,0) as 'trida' FROM lcs.sk_hlavicka sh LEFT OUTER JOIN lcs.poradace p on p.cislo_poradace = sh.cislo_poradace WHERE sh.cislo_subjektu =60",
                "trida,int", new object[] { 211 });
            Datastore parametry = Datastore.CreateDatastore("podklad,int");
            // The datastore carries the name params, and the job reads podklad from it.
            parametry.TableName = "params";
            parametry.Rows.Add(60);

            NrsCowley cowley = Host.Call(22264, "VyberDokladu", null, new Dictionary<string, object> { ["code"] = "trida_from_podklad" }, new[] { parametry }, 22163);

            Assert.Equal(211, cowley.OutputParams.GetItemInt32(0, "trida"));
        }

        /// <summary>
        /// A complaint issue with korekce A is copied into a new record of the same class with its
        /// item quantities negated, and the copy's form is opened. An issue with korekce N is
        /// refused.
        /// </summary>
        [Fact]
        public void VydejStornaReklamace_CopiesAComplaintIssueWithTheQuantitiesReversed()
        {
            Datastore master = Datastore.CreateDatastore("korekce,string,sklad,int");
            master.TableName = "master";
            master.Rows.Add("A", 40);
            Datastore polozky = Datastore.CreateDatastore("zdroj,int,pocet,decimal");
            polozky.Rows.Add(1, 3m);
            polozky.Rows.Add(2, 2m);
            Database.Save(211, 90, 300, master, polozky, false);

            Host.Call("VydejStornaReklamaceCwl", "VydejStornaReklamace", new[] { 90 }, folderNumber: 300);

            // The copy is the only class 211 record besides the source, whatever number it
            // receives.
            Database.StoredRecord storno = Assert.Single(Database.Records, r => r.ClassNumber == 211 && r.RecordNumber != 90);
            // Trace: quantities 3 and 2 come back as -3 and -2, in the same order.
            Assert.Equal(new[] { -3, -2 }, storno.Entries.Rows.Cast<DataRow>().Select(r => System.Convert.ToInt32(r["pocet"])));
            Assert.Contains("Form: class 211, record " + storno.RecordNumber, Host.Messages);

            // The same datastores are reused, so record 91 differs from 90 only by korekce N.
            master.Rows[0]["korekce"] = "N";
            Database.Save(211, 91, 300, master, polozky, false);
            Assert.Throws<NrsException>(() => Host.Call("VydejStornaReklamaceCwl", "VydejStornaReklamace", new[] { 91 }, folderNumber: 300));
            Assert.Contains("Error: GatWMS022152", Host.Messages);
        }

        /// <summary>
        /// WmsModulConfig opens the form of the lowest-numbered configuration record and fails when
        /// there is none.
        /// </summary>
        [Fact]
        public void WmsModulConfig_OpensTheModulesConfiguration()
        {
            const string sql = "select top 1 cislo_nonsubjektu from lcs.wms_modul_config_22 order by cislo_nonsubjektu";
            Database.AddRows(sql, "cislo_nonsubjektu,int", new object[] { 3 });

            Host.Call("WmsModulConfigCwl", "WmsModulConfig");

            Assert.Equal("Form: class 22255, record 3", Assert.Single(Host.Messages));
            // Empties Host.Messages so that the failure's message can be asserted as the only one.
            Host.Reset();
            // The query is registered again with no rows, so no configuration record is found.
            Database.AddRows(sql, "cislo_nonsubjektu,int");
            Assert.Throws<NrsException>(() => Host.Call("WmsModulConfigCwl", "WmsModulConfig"));
            Assert.Equal("Error: GatWMS022001", Assert.Single(Host.Messages));
        }

        /// <summary>
        /// Function 22780 on goods record 20 creates a catalogue number (class 392, folder 1345)
        /// from kat_cislo and typ_cisla, and links it to the goods through zdroj.
        /// </summary>
        [Fact]
        public void ZalozeniKatalogovehoCisla_MakesTheGoodsCatalogueNumber()
        {
            Store(343, 20, 0, ("reference_subjektu", "Z20"));

            // The terminal's call (016 F22003): function 22780 on the goods.
            NrsCowley cowley = Host.Call(22780, new[] { 20 }, new Dictionary<string, object> { ["kat_cislo"] = "K-1", ["typ_cisla"] = "E" });

            // The new record's number is the single result.
            int cislo = Assert.Single(cowley.ResultSet);
            Assert.Equal(1345, Database.Load(392, cislo).FolderNumber);
            Assert.Equal(new object[] { "K-1", "E", 20 }, new[] { "reference_subjektu", "typ_katalogoveho_cisla", "zdroj" }.Select(c => Stored(392, cislo, c)));
            // Without kat_cislo the job throws.
            Assert.Throws<NrsException>(() => Host.Call(22780, new[] { 20 }, new Dictionary<string, object> { ["typ_cisla"] = "E" }));
            Assert.Contains("Error: GatWMS022235", Host.Messages);
        }
        /// <summary>
        /// ZahajeniVychystani opens a WMS document in folder 22163 on issue 90. The document gets
        /// the given function, operator and target place, and its context is marked.
        /// </summary>
        [Fact]
        public void ZahajeniVychystani_OpensAWmsDocumentPickingTheIssueToItsTargetPlace()
        {
            Funkce(900, 22010);
            Store(211, 90, 300, ("sklad", 40));
            // Sets the signed-in user; Dispose resets it to 0.
            gCache.UserNumber = 7;

            // The terminal's call (016 F22012): by name on the issue's class.
            NrsCowley cowley = Host.Call(211, "ZahajeniVychystani", new[] { 90 }, new Dictionary<string, object> { ["funkce_pro_presun"] = 900, ["operator"] = 7, ["umisteni_2"] = 55 }, null, 300);

            int doklad = Assert.Single(cowley.ResultSet);
            Assert.Equal(22163, Database.Load(22264, doklad).FolderNumber);
            Assert.Equal(new object[] { 900, 7, 90, 55, "zahajeni_vychystani" }, new[] { "wms_funkce", "operator", "podklad", "umisteni_2", "kontext" }.Select(c => Stored(22264, doklad, c)));
            // Only the function is given here, with no operator or target place, and the job
            // throws.
            Assert.Throws<NrsException>(() => Host.Call(211, "ZahajeniVychystani", new[] { 90 }, new Dictionary<string, object> { ["funkce_pro_presun"] = 900 }, null, 300));
            Assert.Contains("Error: GatWMS022114", Host.Messages);
        }

        /// <summary>
        /// ZahajeniKooperace does the same but takes a transport device instead of a target place,
        /// because the function's parameters set prepravni_zarizeni to A.
        /// </summary>
        [Fact]
        public void ZahajeniKooperace_OpensAWmsDocumentOnTheIssueWithTheTransportDeviceItsFunctionAsks()
        {
            Funkce(900, 22010, "<parametry><funkce><prepravni_zarizeni>A</prepravni_zarizeni></funkce></parametry>");
            Store(211, 90, 300, ("sklad", 40));
            // Place 80 is a transport device (WMS type T).
            Database.AddRows("select wms_typ from lcs.wms_uda_misto_22 where cislo_subjektu =80", "wms_typ,string", new object[] { "T" });
            gCache.UserNumber = 7;

            NrsCowley cowley = Host.Call(211, "ZahajeniKooperace", new[] { 90 }, new Dictionary<string, object> { ["funkce_pro_presun"] = 900, ["prepravni_zarizeni"] = 80 }, null, 300);

            int doklad = Assert.Single(cowley.ResultSet);
            Assert.Equal(new object[] { 900, 7, 90, 80, "zahajeni_kooperace" }, new[] { "wms_funkce", "operator", "podklad", "prepravni_zarizeni", "kontext" }.Select(c => Stored(22264, doklad, c)));
            // Without prepravni_zarizeni the job throws with its own error.
            Assert.Throws<NrsException>(() => Host.Call(211, "ZahajeniKooperace", new[] { 90 }, new Dictionary<string, object> { ["funkce_pro_presun"] = 900 }, null, 300));
            Assert.Contains("Error: GatWMS022113", Host.Messages);
        }
        /// <summary>Stock record 30 (class 195) of goods 1 (Z1) in warehouse 40 (S40), places 50 (A-01) and 55 (A-05) of that warehouse.</summary>
        private static void StavSkladu()
        {
            Store(195, 30, 0, ("sklad", 40), ("zdroj", 1));
            Store(343, 1, 0, ("reference_subjektu", "Z1"), ("nazev_subjektu", "Šroub"));
            Store(151, 40, 0, ("reference_subjektu", "S40"));
            Store(414, 50, 0, ("sklad", 40), ("reference_subjektu", "A-01"));
            Store(414, 55, 0, ("sklad", 40), ("reference_subjektu", "A-05"));
        }

        /// <summary>
        /// All three position jobs read the place from nova_pozice.
        /// </summary>
        private static Dictionary<string, object> NovaPozice(int pozice) => new Dictionary<string, object> { ["nova_pozice"] = pozice };

        /// <summary>
        /// Adding a place links it to the goods of stock record 30, which is goods 1 through its
        /// zdroj.
        /// </summary>
        [Fact]
        public void PridaniAlternativniPozice_AddsThePlaceAsTheGoodsAlternative()
        {
            StavSkladu();

            Host.Call("ZmenaImplicitniPoziceCwl", "PridaniAlternativniPozice", new[] { 30 }, NovaPozice(55));

            // Relation 24973 holds the alternatives; the row reads goods 1 to place 55.
            Assert.Contains("insert lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) values(24973, 1, 55)", Database.Statements);
            // The message is keyed to the goods record (class 343) and quotes the goods and place
            // references.
            Assert.Contains("Info: [343/0/1] Pro KKZM 'Z1' byla přidána nová alternativní pozice 'A-05'.", Host.Messages);
            // The goods' default place cannot be its alternative too.
            Database.AddRows("where vs.cislo_vztahu = 2803 and vs.cislo_subjektu = 1 and vs.cislo_vztaz_subjektu = 50", "cislo_subjektu,int", new object[] { 1 });
            // Relation 2803 now links goods 1 with place 50, so the job throws and inserts no
            // 24973 row for it.
            Assert.Throws<NrsException>(() => Host.Call("ZmenaImplicitniPoziceCwl", "PridaniAlternativniPozice", new[] { 30 }, NovaPozice(50)));
            Assert.DoesNotContain(Database.Statements, t => t.EndsWith("values(24973, 1, 50)"));
        }

        /// <summary>
        /// Removing deletes the 24973 row only when such a row exists for the goods and place.
        /// </summary>
        [Fact]
        public void OdebraniAlternativniPozice_RemovesOnlyAnAlternativePlace()
        {
            StavSkladu();
            // Makes 55 an alternative place of goods 1.
            Database.AddRows("where vs.cislo_vztahu = 24973 and vs.cislo_subjektu = 1 and vs.cislo_vztaz_subjektu = 55", "cislo_subjektu,int", new object[] { 1 });

            Host.Call("ZmenaImplicitniPoziceCwl", "OdebraniAlternativniPozice", new[] { 30 }, NovaPozice(55));

            Assert.Contains("delete lcs.vztahysubjektu where cislo_vztahu = 24973 and cislo_subjektu = 1 and cislo_vztaz_subjektu = 55", Database.Statements);
            // Place 50 has no alternative row, so the job throws.
            Assert.Throws<NrsException>(() => Host.Call("ZmenaImplicitniPoziceCwl", "OdebraniAlternativniPozice", new[] { 30 }, NovaPozice(50)));
            Assert.Contains("Error: Zadaná pozice není pro dané zboží nastavena jako alternativní.", Host.Messages);
        }

        /// <summary>
        /// Changing the default to 55 removes 55 as an alternative and replaces the old default 50
        /// in relation 2803. It warns when stock lies on more than one place but moves none of it.
        /// </summary>
        [Fact]
        public void ZmenaImplicitniPozice_SetsTheNewDefaultAndLeavesStockSpreadOverPlacesWhereItIs()
        {
            StavSkladu();
            // The current default place of goods 1 is 50.
            Database.AddRows("where vs.cislo_vztahu = 2803 and vs.cislo_subjektu = 1", "cislo_subjektu,int", new object[] { 50 });
            // Stock record 30 holds quantity on places 50 and 51, which triggers the warning.
            Database.AddRows("SELECT distinct umisteni FROM lcs.stav_sk_rozpad WHERE stav_skladu = 30 and pocet_stav > 0", "umisteni,int", new object[] { 50 }, new object[] { 51 });

            Host.Call("ZmenaImplicitniPoziceCwl", "ZmenaImplicitniPozice", new[] { 30 }, NovaPozice(55));

            // The order is checked too: the alternative row goes first, then the old default, then
            // the new one is inserted.
            Assert.Equal(new[] {
                "delete lcs.vztahysubjektu where cislo_vztahu = 24973 and cislo_subjektu = 1 and cislo_vztaz_subjektu = 55",
                "delete lcs.vztahysubjektu where cislo_vztahu = 2803 and cislo_subjektu = 1 and cislo_vztaz_subjektu = 50",
                "insert lcs.vztahysubjektu (cislo_vztahu, cislo_subjektu, cislo_vztaz_subjektu) values(2803, 1, 55)" },
                Database.Statements.Where(t => t.StartsWith("delete") || t.StartsWith("insert")));
            Assert.Contains("Warning: [343/0/1] Zboží 'Z1' se nachází na více umístěních skladu 'S40'.", Host.Messages);
            Assert.Contains("Info: [343/0/1] Pro zboží 'Z1 - Šroub' byla na skladě 'S40'nastavena nová implicitní pozici 'A-05'.", Host.Messages);
            // No class 825 record is created, so the stock stays on its places.
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 825);

            // The new default must differ from the old one.
            Assert.Throws<NrsException>(() => Host.Call("ZmenaImplicitniPoziceCwl", "ZmenaImplicitniPozice", new[] { 30 }, NovaPozice(50)));
            Assert.Contains("Error: Nová implicitní pozice se musí lišit od původní implicitní pozice.", Host.Messages);
        }
        /// <summary>The VNA terminal's request: its InputParams row.</summary>
        private static Datastore[] Vna(string command, params (string Column, object Value)[] values)
        {
            // Each request carries command_key and truck 3. Values come after them, so a value
            // naming the same column overwrites it, because SetItem runs in order.
            Datastore input = new Datastore("InputParams");
            // Adds the single row that SetItem fills as row 0.
            input.InsertRow();
            foreach ((string column, object value) in new[] { ("command_key", (object)command), ("vozik", 3) }.Concat(values))
                input.SetItem(0, column, value);
            return new[] { input };
        }

        /// <summary>
        /// Taking task 20 with default_click: the locked read finds it new (P) with no truck.
        /// Afterwards it is being counted (K) by truck 3, and the transaction is committed.
        /// </summary>
        [Fact]
        public void VnaClientRequest_TakesANewStockTakingTaskAndStartsCountingIt()
        {
            // Truck 3 (class 22548, folder 22551) with transport position 70.
            Store(22548, 3, 22551, ("transportni_pozice", 70));
            Store(22547, 20, 22550, ("stav_ukolu_vna", "P"), ("typ_operace_vna", "I"), ("odkud", 60));
            // This locked read decides whether the task is still free to take.
            Database.AddRows("select stav_ukolu_vna, vna_vozik from lcs.vna_ukol_22 with (updlock, rowlock) where cislo_nonsubjektu = 20", "stav_ukolu_vna,string,vna_vozik,int", new object[] { "P", null });
            // The task as the request reads it once taken.
            Database.AddRows("select stav_ukolu_vna, vna_vozik, typ_operace_vna, odkud, kam, sarze, baleni from lcs.vna_ukol_22 with (updlock, rowlock) where cislo_nonsubjektu = 20",
                "stav_ukolu_vna,string,vna_vozik,int,typ_operace_vna,string,odkud,int,kam,int,sarze,int,baleni,int", new object[] { "Z", 3, "I", 60, null, null, null });

            Host.Call("VnaClientRequestCwl", "VnaClientRequest", userData: Vna("default_click", ("novy_ukol_vna", 20)));

            Assert.Equal(new object[] { "K", 3 }, new[] { "stav_ukolu_vna", "vna_vozik" }.Select(c => Stored(22547, 20, c)));
            // The request logs its command key on the truck's record.
            Assert.Contains("Info: [22548/22551/3] Command Key: default_click", Host.Messages);
            Assert.Contains("COMMIT TRANSACTION", Database.Statements);
        }

        /// <summary>
        /// kontrola_sparovani pairs truck 3 while it is not yet paired (N). It sets sparovano to A,
        /// stores the device's sid and returns the truck's data.
        /// </summary>
        [Fact]
        public void VnaClientRequest_PairsAFreeTruckWithTheDevice()
        {
            Database.AddRows("select sparovano, sid from lcs.vna_vozik with (updlock, rowlock) where cislo_subjektu = 3", "sparovano,string,sid,string", new object[] { "N", null });
            // The truck's references that go back to the terminal.
            Database.AddRows("where vna.cislo_subjektu = 3", "vna,int,vna_refer,string,sklad_refer,string", new object[] { 3, "VNA3", "S40" });

            NrsCowley cowley = Host.Call("VnaClientRequestCwl", "VnaClientRequest", userData: Vna("kontrola_sparovani", ("new_sid", "D-1")));

            Assert.Contains("update lcs.vna_vozik set sparovano = 'A', sid = 'D-1' where cislo_subjektu = 3", Database.Statements);
            Assert.Equal("VNA3", cowley.OutputParams.GetItemString(0, "vna_refer"));
        }

        /// <summary>
        /// The same request is refused when the locked read finds the task already taken (Z) by
        /// truck 4.
        /// </summary>
        [Fact]
        public void VnaClientRequest_RefusesATaskAnotherTruckTookMeanwhile()
        {
            Store(22548, 3, 22551, ("transportni_pozice", 70));
            Store(22547, 20, 22550, ("stav_ukolu_vna", "Z"), ("typ_operace_vna", "I"), ("odkud", 60), ("vna_vozik", 4));
            Database.AddRows("select stav_ukolu_vna, vna_vozik from lcs.vna_ukol_22 with (updlock, rowlock) where cislo_nonsubjektu = 20", "stav_ukolu_vna,string,vna_vozik,int", new object[] { "Z", 4 });

            Assert.Throws<NrsException>(() => Host.Call("VnaClientRequestCwl", "VnaClientRequest", userData: Vna("default_click", ("novy_ukol_vna", 20))));

            Assert.Contains("Error: [22547/22550/20] Nový úkol již byl přebrán jiným uživatelem.", Host.Messages);
            // The task keeps truck 4, and no commit is issued.
            Assert.Equal(4, Stored(22547, 20, "vna_vozik"));
            Assert.DoesNotContain("COMMIT TRANSACTION", Database.Statements);
        }
        /// <summary>Stock-taking document 100 (class 455, type D, open) of warehouse 40 with items 101 and 102 (counted in round kolo, if any).</summary>
        private static void Inventura(int? kolo)
        {
            Datastore master = Datastore.CreateDatastore("typ,string,stav,string,sklad,int");
            master.TableName = "master";
            master.Rows.Add("D", "Z", 40);
            Datastore polozky = Datastore.CreateDatastore("cislo_objektu,int,cislo_radky,int,zdroj,int,umisteni,int,kolo_inventury,int,kolo_napoctu,int");
            // kolo fills both kolo_inventury and kolo_napoctu; null leaves the items uncounted.
            polozky.Rows.Add(101, 1, 1, 50, kolo, kolo);
            polozky.Rows.Add(102, 2, 2, 51, kolo, kolo);
            Database.Save(455, 100, 4550, master, polozky, false);
            Misto(50, "A-01");
            Misto(51, "A-02");
        }

        /// <summary>
        /// Round 1 (function 910) puts every item in round 1 with prepocitat A. Each place with an
        /// operator gets a counting document for that operator, and the automated place gets a VNA
        /// stock-taking task.
        /// </summary>
        [Fact]
        public void WmsInventura1_GivesEachPlaceItsOperatorsCountingDocumentAndAutomatedPlacesAVnaTask()
        {
            Inventura(null);
            Funkce(910, 22017);
            // Places 51 and 50 have operators 8 and 7; place 52 has no operator and WMS type A.
            Database.AddRows("from lcs.inventura_hlavicka ih join lcs.misto m on m.sklad = ih.sklad", "operator,int,misto,int,misto_refer,string,wms_typ,string",
                new object[] { 8, 51, "A-02", "" }, new object[] { 7, 50, "A-01", "" }, new object[] { null, 52, "A-03", "A" });

            Host.Call(455, "WmsInventura1", new[] { 100 }, null, null, 4550);

            Assert.All(Database.Load(455, 100).Entries.Rows.Cast<DataRow>(), r => Assert.Equal(new object[] { 1, "A" }, new[] { r["kolo_inventury"], r["prepocitat"] }));
            // The documents are sorted by record number; operator 7 on place 50 is expected first,
            // although the query answered place 51 first.
            Database.StoredRecord[] doklady = Database.Records.Where(r => r.ClassNumber == 22264).OrderBy(r => r.RecordNumber).ToArray();
            Assert.Equal(new[] { "910 7 50 1", "910 8 51 1" }, doklady.Select(d => string.Join(" ", new[] { "wms_funkce", "operator", "umisteni_1", "kolo" }.Select(c => d.Master.Rows[0][c]))));
            Assert.All(doklady, d => Assert.Equal(new object[] { 40, 100 }, new[] { d.Master.Rows[0]["sklad"], d.Master.Rows[0]["podklad"] }));
            // Exactly one VNA task is made, taking from place 52.
            Database.StoredRecord ukol = Assert.Single(Database.Records, r => r.ClassNumber == 22547);
            Assert.Equal(new object[] { "I", "P", 52, 1 }, new[] { "typ_operace_vna", "stav_ukolu_vna", "odkud", "kolo_inventury" }.Select(c => ukol.Master.Rows[0][c]));
            // Relation 24557 links the stock-taking to the task.
            Assert.True(Linked(24557, 100, ukol.RecordNumber));
        }

        /// <summary>
        /// Round 2 (function 920) recounts only the items that filter 30 selects, here item 102.
        /// Their round becomes 2 with prepocitat A, and the operator gets one document holding a
        /// recount item of type Q.
        /// </summary>
        [Fact]
        public void WmsInventura2_RecountsTheFilteredItemsInADocumentForEachOperator()
        {
            Inventura(1);
            Funkce(920, 22018);
            // Filter 30 is the round 2 filter set in the module configuration; its condition finds
            // item 102.
            Noris.Srv.BigFilter.Register(30, "lcs.inventura_polozka.rozdil <> 0");
            Database.AddRows("lcs.inventura_polozka.rozdil <> 0", "cislo_objektu,int", new object[] { 102 });
            Database.AddRelation(22702, 100, 102, 8);
            // The recount line: operator 8, unit 9, goods 2, place 51.
            Database.AddRows("SELECT os.cislo_subjektu 'operator', mj.cislo_subjektu mj, p.*", "operator,int,mj,int,zdroj,int,umisteni,int,vyrobek,int,sarze,int,varianta_zbozi,int,"
                + "obchodni_pripad,int,jakost,int,uz_id1,int,exspirace,datetime,uz_id2,string,rozpad_cena_jedn,decimal,mj_special,int",
                new object[] { 8, 9, 2, 51, null, null, null, null, null, null, null, null, null, null });
            // The fragment stops before the record number, so it answers for the new document
            // whatever number it receives.
            Database.AddRows("from lcs.wms_doklad_22 d where d.cislo_nonsubjektu =", "sklad,int,stav,string,wms_funkce,int,operator,int", new object[] { 40, "Z", 920, 8 });

            NrsCowley cowley = Host.Call(455, "WmsInventura2", new[] { 100 }, null, null, 4550);

            DataRow[] polozky = Database.Load(455, 100).Entries.Rows.Cast<DataRow>().ToArray();
            // Item 101 stays in round 1, and item 102 moves to round 2.
            Assert.Equal(new object[] { 1, 2 }, polozky.Select(r => r["kolo_inventury"]));
            Assert.Equal("A", polozky[1]["prepocitat"]);
            Database.StoredRecord doklad = Assert.Single(Database.Records, r => r.ClassNumber == 22264);
            Assert.Equal(new object[] { 920, 8, 100, 2 }, new[] { "wms_funkce", "operator", "podklad", "kolo" }.Select(c => doklad.Master.Rows[0][c]));
            // Read as the code reads them (GetItemInt32): a relation emptied before it was set leaves its column untyped.
            Datastore polozka = Database.Load(22265, Assert.Single(cowley.ResultSet)).Master;
            Assert.Equal(new[] { doklad.RecordNumber, 2, 9, 51 }, new[] { "wms_doklad", "zdroj", "merna_jednotka", "umisteni_1" }.Select(c => polozka.GetItemInt32(0, c, 0)));
            Assert.Equal("Q", polozka.GetItemString(0, "typ"));
        }

        /// <summary>
        /// Round 2 is refused while the items have no round yet, and no document is created.
        /// </summary>
        [Fact]
        public void WmsInventura2_RefusesARecountBeforeTheFirstCount()
        {
            Inventura(null);

            Assert.Throws<NrsException>(() => Host.Call(455, "WmsInventura2", new[] { 100 }, null, null, 4550));

            Assert.Contains("Error: GatWMS022183", Host.Messages);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 22264);
        }
        /// <summary>
        /// VraceniVydej sets mnozstvi_vratit to what is still on loan, then creates and realizes a
        /// return in the same folder. It also creates an issue in the issue folder of the warehouse
        /// the goods go back to.
        /// </summary>
        [Fact]
        public void VraceniVydej_ReturnsTheLoansAndIssuesTheReturnedGoodsPerWarehouse()
        {
            Datastore master = Datastore.CreateDatastore("sklad,int");
            master.TableName = "master";
            master.Rows.Add(41);
            Datastore polozky = Datastore.CreateDatastore("cislo_objektu,int,zdroj,int,sklad,int,umisteni,int,pocet,decimal,mnozstvi_vraceno,decimal,zapujcka,string");
            // Item 81: 10 loaned, of which 3.5 is already back.
            polozky.Rows.Add(81, 1, 40, 50, 10m, 3.5m, "A");
            Database.Save(825, 80, 8250, master, polozky, false);
            // Trace: 10 - 3.5 = 6.5 still on loan, which becomes mnozstvi_vratit.
            Database.AddRows("FROM lcs.vnitro_sk_polozka WHERE typ='1' and zapujcka = 'A' and (pocet - mnozstvi_vraceno) > 0 and cislo_subjektu = 80", "cislo_objektu,int,mnozstvi_zapujceno,decimal", new object[] { 81, 6.5m });
            // The returned goods as the returns hold them, and the folder of issues to warehouse 40.
            Database.AddRows("SELECT * FROM lcs.vnitro_sk_polozka WHERE typ='1' and zapujcka = 'N' and cislo_subjektu in (", "sklad,int,zdroj,int,umisteni,int,pocet,decimal", new object[] { 40, 1, 50, 6.5m });
            // Warehouse 40's issue folder is 3110.
            Database.AddRows("select por_vyd from lcs.sk_sklad where cislo_subjektu = 40", "por_vyd,int", new object[] { 3110 });

            NrsCowley cowley = Host.Call("VraceniVydejCwl", "VraceniVydej", new[] { 80 }, folderNumber: 8250);

            Assert.Contains("update lcs.vnitro_sk_polozka set mnozstvi_vratit=6.5 where cislo_objektu=81", Database.Statements);
            // The return is the only class 825 record besides document 80.
            Database.StoredRecord vracenka = Assert.Single(Database.Records, r => r.ClassNumber == 825 && r.RecordNumber != 80);
            Assert.Equal(8250, vracenka.FolderNumber);
            Assert.Contains("realizuj 825:" + vracenka.RecordNumber, Database.Changes);
            // The issue is the job's single result: folder 3110, warehouse 40, goods 1, quantity
            // 6.5.
            Database.StoredRecord vydejka = Database.Load(211, Assert.Single(cowley.ResultSet));
            Assert.Equal(new object[] { 3110, 40 }, new object[] { vydejka.FolderNumber, vydejka.Master.Rows[0]["sklad"] });
            Assert.Equal(new object[] { 1, 6.5m }, new[] { "zdroj", "pocet" }.Select(c => vydejka.Entries.Rows[0][c]));
        }

        /// <summary>
        /// A document with no loan rows gets an error posted, without a throw, and no issue is
        /// created.
        /// </summary>
        [Fact]
        public void VraceniVydej_RefusesDocumentsWithoutLoans()
        {
            Store(825, 80, 8250, ("sklad", 41));

            Host.Call("VraceniVydejCwl", "VraceniVydej", new[] { 80 }, folderNumber: 8250);

            Assert.Contains("Error: GatWMS022999", Host.Messages);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 211);
        }
        /// <summary>
        /// Saving a GS1 mapping requires an ai that is unique; a missing length only warns.
        /// </summary>
        [Fact]
        public void WmsGS1MapovaniInst_SavesAnApplicationIdentifierOnce()
        {
            // GetInstance takes the class and folder, and Reset prepares a new record.
            NrsInstance mapovani = NrsInstance.GetInstance(22321, 22262);
            mapovani.Reset();
            mapovani.Master.SetItem(0, "ai", "10");

            // A missing length only warns.
            mapovani.Update();

            Assert.Equal("10", Stored(22321, mapovani.RecordNumber, "ai"));
            Assert.Equal(new[] { "Warning: GatWMS022388" }, Host.Messages);
            // From now on the uniqueness query finds the saved record under ai 10.
            Database.AddRows("SELECT cislo_nonsubjektu FROM lcs.wms_gs1_mapovani_22 WHERE ai='10' and cislo_nonsubjektu<>0", "cislo_nonsubjektu,int", new object[] { mapovani.RecordNumber });
            // "10" is a duplicate and the empty ai is missing. Both are given a length, so only
            // the ai can fail.
            foreach (string ai in new[] { "10", "" })
            {
                NrsInstance dalsi = NrsInstance.GetInstance(22321, 22262);
                dalsi.Reset();
                dalsi.Master.SetItem(0, "ai", ai);
                dalsi.Master.SetItem(0, "delka", 20);
                Assert.Throws<NrsException>(() => dalsi.Update());
            }
            // Skip(1) passes over the earlier warning; the duplicate error names the ai.
            Assert.Equal(new[] { "Error: GatWMS022389 (10)", "Error: GatWMS022387" }, Host.Messages.Skip(1));
            // Neither failed save stored a record.
            Assert.Single(Database.Records, r => r.ClassNumber == 22321);
        }

        /// <summary>
        /// The server response keeps the terminal screen in snapshot records (class 3). A new
        /// response builds the module menu on a root snapshot. A button click on a later response
        /// opens that function's form on a child snapshot whose caller is the root.
        /// </summary>
        [Fact]
        public void WmsServerResponseInst_KeepsTheTerminalsFormsAsSnapshotsAndPushesTheFormAMenuButtonOpens()
        {
            // What the terminal's request does first: the calling function in the session, the forms of the functions registered.
            if (!Noris.Current.Session.UserData.ContainsKey("SwiftCallerCowley"))
                Noris.Current.Session.UserData.Reset("SwiftCallerCowley", new Noris.Cyvelin.WMS.GetDataCwl());
            // Registers the WMS functions so the menu can build their forms.
            Noris.Cyvelin.WMS.FFunctionFactory.RegisterCyvelinWmsFunctions();
            // One menu item: function 901, shown both in the menu and on the warehouse.
            Database.AddRows("from lcs.wms_modul_22_polozka p", "funkce,int,funkce_nazev,string,hotkey,string,zobrazit_v_menu,string,zobrazit_na_sklade,string", new object[] { 901, "Pozice", "", "A", "A" });
            // The function's name and base function 22004 as the form reads them; Funkce adds the
            // same data for the store.
            Database.AddRows("on cjn.subjekt_cij = f.cislo_subjektu where f.cislo_subjektu = 901", "nazev,string,standardni_funkce,int,parametry,string", new object[] { "Pozice", 22004, "<p><x>0</x></p>" });
            Funkce(901, 22004, "<p><x>0</x></p>");
            Datastore input = Datastore.CreateDatastore("CID,int,event_type,string,event_object_id,string");
            // CID 0 with no event marks the first request.
            input.Rows.Add(0, null, null);

            // A new response starts the module's menu on a new root snapshot.
            Noris.Cyvelin.WMS.WmsServerResponseInst odpoved = (Noris.Cyvelin.WMS.WmsServerResponseInst)NrsInstance.GetInstance(22429, 22408);
            // Reset starts a new response record.
            odpoved.Reset();
            Assert.False(odpoved.ZpracujParametry(input, new Datastore()));
            odpoved.Update();
            // Update stores exactly one root snapshot, with its creation date set.
            Database.StoredRecord koren = Assert.Single(Database.Records, r => r.ClassNumber == 3);
            Assert.False(koren.Master.Rows[0]["datum_vzniku"] is System.DBNull);
            // The stored form holds the menu button FCE_901.
            Assert.Contains("FCE_901", Stored(22429, odpoved.RecordNumber, "form").ToString());

            // The next request restores the menu from its snapshot; its button opens the function's form on a child snapshot.
            Noris.Cyvelin.WMS.WmsServerResponseInst dalsi = (Noris.Cyvelin.WMS.WmsServerResponseInst)NrsInstance.GetInstance(22429, 22408);
            // Starts from the first response's record, including its snapshot reference.
            dalsi.Duplicate(odpoved.RecordNumber);
            // CID 1 and a click on button FCE_901.
            input.Rows[0].ItemArray = new object[] { 1, "button_clicked", "FCE_901" };
            Assert.False(dalsi.ZpracujParametry(input, new Datastore()));

            // The response now points to the child snapshot.
            int potomek = dalsi.Master.GetItemInt32(0, "wms_client_snapshot");
            Assert.Equal(koren.RecordNumber, Stored(3, potomek, "caller"));
            Assert.DoesNotContain("FCE_901", dalsi.Master.GetItemString(0, "form"));
            Assert.Contains("Pozice", dalsi.Master.GetItemString(0, "form"));
            // The child keeps the screen state as bytes.
            Assert.IsType<byte[]>(Stored(3, potomek, "snapshot"));
        }
    }
}
