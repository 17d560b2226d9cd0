/*
 * Tests WMS server jobs in four steps. Each test arranges records and query rows in Database, runs
 * a job and then checks stored records, relations, the Changes log, executed Statements and
 * Host.Messages. Jobs are started through Host.Call, the Realizace helper, the XML gateway
 * (ServiceGateServer.Process) or by saving an NrsInstance. The helpers Zaznam, Funkce, WmsDoklad
 * and WmsPolozka give the arranged records fixed defaults: operator 7, warehouse 40 and stav "Z".
 * Zaznam clears Changes after every save, so later checks see only what the job under test wrote.
 * Most jobs have a success test and a refusal test; refusals are checked by message code, and some
 * also by a thrown NrsException.
 */
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;
using XmlCommunicator;
using Xunit;

namespace WMS.Server.Tests
{
    /// <summary>012's document, item, plan and position jobs (part B of issue 9) through the host stand-in.</summary>
    public class DokladyJobTestsB
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this constructor runs before every test
        /// and each test starts from the same host and configuration.
        /// </summary>
        public DokladyJobTestsB()
        {
            // The assembly holding GetDataCwl is loaded before Reset, so the reset applies to a
            // host that already knows the jobs under test.
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            // Reset comes after Load and before any rows are registered; moving it below the
            // AddRows call would put it after the configuration row is registered.
            Host.Reset();
            // The stores (WMS functions, configuration) load again from this test's rows.
            Noris.Stores.Manager.Clear();
            // Supplies the module configuration rows for lcs.wms_modul_config_22. The column list
            // holds 25 name,type pairs matched by position to the 25 values, so a new column needs
            // its value inserted at the same place. Apart from the empty first value and
            // nactene_radky 100, every value is "N" or 0.
            Database.AddRows("from lcs.wms_modul_config_22", "maska_reference_zony,string,nactene_radky,int,online_inventura,string,oznamovat_zmeny_skladu,string,wms_ukoly,string,"
                + "inventurni_mez,decimal,umisteni_nenalezeno,int,inventura_funkce_1,int,inventura_funkce_2,int,inventura_funkce_3,int,inventura_filtr_2,int,inventura_filtr_3,int,"
                + "interval_zprav_wms,int,sablona_zprav_wms,int,rychle_potvrzovani,string,zamek_ceny,string,podpora_kardex,string,skryvat_kardex_police,string,simulace_kardex,string,"
                + "prihlasovat_kardex_veze,string,kardex_dual_tray,string,sady_vc_od,int,poradac_sarzi,int,poradac_vyrobnich_cisel,int,castecna_shoda_retezcu,string",
                new object[] { "", 100, "N", "N", "N", 0m, 0, 0, 0, 0, 0, 0, 0, 0, "N", "N", "N", "N", "N", "N", "N", 0, 0, 0, "N" });
        }

        /// <summary>Stores a record: header columns "name,type,…" with their values, and entry rows.</summary>
        static void Zaznam(int trida, int cislo, int poradac, string sloupce, object[] hlavicka, string sloupcePolozek = null, params object[][] polozky)
        {
            // The header is built from the same "name,type,…" string as the other helpers, and
            // hlavicka must give one value per column in that order.
            Datastore master = Datastore.CreateDatastore(sloupce);
            master.TableName = "master";
            master.Rows.Add(hlavicka);
            // With no sloupcePolozek, no entry table is built, any polozky passed are ignored, and
            // Save gets null entries.
            Datastore entries = sloupcePolozek == null ? null : Datastore.CreateDatastore(sloupcePolozek);
            if (entries != null)
                foreach (object[] p in polozky) entries.Rows.Add(p);
            Database.Save(trida, cislo, poradac, master, entries, false);
            // Arranging saves would otherwise remain in Changes. Clearing after each save leaves
            // only the job's own writes, and the ordered realizuj/splneno lists asserted later
            // depend on this.
            Database.Changes.Clear();
        }

        /// <summary>A WMS function: its standard and base function and its parameters (name=value…).</summary>
        static void Funkce(int cislo, int zakladni, params string[] parametry)
        {
            // Each parameter is split on '=' and becomes one element inside <r>, after aktivni=A.
            // For example, "funkce_pro_presun=907" gives
            // <funkce_pro_presun>907</funkce_pro_presun>. A parameter without '=' throws
            // IndexOutOfRangeException, and any text after a second '=' is dropped.
            string xml = "<p><r><aktivni>A</aktivni>" + string.Concat(parametry.Select(p => p.Split('=')).Select(p => "<" + p[0] + ">" + p[1] + "</" + p[0] + ">")) + "</r></p>";
            // The query text ends with the function number, so every Funkce call supplies its own
            // row. std_fce and base_fce both get zakladni, so the standard and base function are
            // always equal here.
            Database.AddRows("join lcs.wms_funkce_standard_22 s on s.cislo_nonsubjektu = f.standardni_funkce where f.cislo_subjektu = " + cislo,
                "std_fce,int,base_fce,int,parametry,string", new object[] { zakladni, zakladni, xml });
        }

        /// <summary>A WMS document (open, operator 7, warehouse 40) and its row as the items' context query reads it.</summary>
        static void WmsDoklad(int cislo, int funkce, string sloupce = null, params object[] hodnoty)
        {
            // The four fixed columns come first, so extra names in sloupce and their hodnoty must
            // follow in the same order. With sloupce null no column is added, and hodnoty should
            // then be empty.
            string vsechny = "wms_funkce,int,stav,string,operator,int,sklad,int" + (sloupce == null ? "" : "," + sloupce);
            // Fills wms_funkce, stav "Z", operator 7 and sklad 40, then appends hodnoty; for
            // example, WmsDoklad(5, 903, "podklad,int", 30) gives { 903, "Z", 7, 40, 30 }.
            object[] radek = new object[] { funkce, "Z", 7, 40 }.Concat(hodnoty).ToArray();
            // Class 22264 in folder 22163 is the same pair that Realizace, PresunPlanuWms and
            // AktualizacePlanuWms are called with.
            Zaznam(22264, cislo, 22163, vsechny, radek);
            // The same row is also served for the query by document number, so reading the record
            // and reading it through SQL give the same data.
            Database.AddRows("from lcs.wms_doklad_22 d where d.cislo_nonsubjektu = " + cislo, vsechny, radek);
        }

        /// <summary>An open item of the WMS document (warehouse 40, operator 7).</summary>
        static void WmsPolozka(int cislo, int doklad, string sloupce, params object[] hodnoty) =>
            Zaznam(22265, cislo, 22164, "wms_doklad,int,sklad,int,operator,int,stav,string," + sloupce, new object[] { doklad, 40, 7, "Z" }.Concat(hodnoty).ToArray());

        /// <summary>
        /// Database.Load returns null for a record that is not stored (PresunPolozkyPlanu asserts
        /// this), so calling this helper for such a record throws instead of returning an empty
        /// table.
        /// </summary>
        static Datastore Hlavicka(int trida, int cislo) => Database.Load(trida, cislo).Master;

        /// <summary>
        /// Runs RealizaceDokladu for one document with no parameters; its NrsCowley carries the
        /// result set and user data that some tests read.
        /// </summary>
        static NrsCowley Realizace(int doklad) => Host.Call(22264, "RealizaceDokladu", new[] { doklad }, null, null, 22163);

        /// <summary>The WMS item rows the realisation reads for the source entry (as select * of lcs.wms_polozka_22).</summary>
        static void PolozkyPodkladu(int doklad, int podkladPolozka, params int[] polozky)
        {
            // The top 1 query answers with the first listed item only, as its order by poradi_1
            // would.
            Database.AddRows("SELECT top 1 cislo_nonsubjektu FROM lcs.wms_polozka_22 WHERE wms_doklad=" + doklad + " and podklad_polozka=" + podkladPolozka + " order by poradi_1", "cislo_nonsubjektu,int", new object[] { polozky[0] });
            // Each item becomes a row with warehouse 40, zdroj 500 and poradi_1 equal to its
            // position counted from 1; the other listed columns get no value. At least one item
            // number is needed, or polozky[0] throws.
            Database.AddRows("SELECT * FROM lcs.wms_polozka_22 WHERE wms_doklad=" + doklad + " and podklad_polozka=" + podkladPolozka + " order by poradi_1", "cislo_nonsubjektu,int,sklad,int,zdroj,int,poradi_1,int,rozpad_2,int,vyrobni_sarze_rel,int,umisteni_2,int,obchodni_pripad,int,utvar,int",
                polozky.Select((p, i) => new object[] { p, 40, 500, i + 1 }).ToArray());
        }

        /// <summary>
        /// Receipt 10 is posted (stav "1") and has one entry 11: 2 units of zdroj 500, unit 3,
        /// warehouse 40, position 61. The transfer query moves that entry from warehouse 40 to 41,
        /// and prevest_na names 71 as the position to receive into.
        /// </summary>
        [Fact]
        public void PreskladneniPrijemky_IssuesTheReceiptToTheOtherWarehouseAndReceivesItThere()
        {
            // Folder 311 is registered for class 211 and set as por_vydp of warehouse 40 on the
            // next line; the issue checked below is class 211.
            Registration.ReadLines(new[] { "folder 311 211" });
            Zaznam(151, 40, 0, "por_vydp,int", new object[] { 311 });
            Zaznam(210, 10, 300, "stav,string,company_id,int", new object[] { "1", 1 },
                "cislo_objektu,int,cislo_radky,int,zdroj,int,jednotka,int,pocet_jednotka,decimal,sklad,int,umisteni,int", new object[] { 11, 1, 500, 3, 2m, 40, 61 });
            Database.AddRows("join lcs.misto m on m.cislo_subjektu = umisteni.prevest_na and m.sklad <> p.sklad",
                "cislo_subjektu,int,cislo_objektu,int,zdroj,int,pocet_jednotka,decimal,jednotka,int,sklad,int,sklad2,int", new object[] { 10, 11, 500, 2m, 3, 40, 41 });
            Database.AddRows("select umisteni.prevest_na from lcs.sk_polozka p", "prevest_na,int", new object[] { 71 });
            // The issue made is record 41, its entry 42.
            Database.AddRows("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =41", "cislo_objektu,int", new object[] { 42 });

            // Calls the job by name rather than by class; its result set must end up holding
            // exactly one class 210 record.
            NrsCowley cowley = Host.Call("PreskladneniPrijemkyCwl", "PreskladneniPrijemky", new[] { 10 });

            // The created issue is found through relation 188 pointing at receipt 10; Single fails
            // if none or several were linked.
            int vydejka = Database.Relations.Single(r => r.Relation == 188 && r.Related == 10).Record;
            DataRow radek = Database.Load(211, vydejka).Entries.Rows.Cast<DataRow>().Single();
            // The issue header must go from sklad 40 to sklad2 41. Its single line carries zdroj
            // 500, pohyb 10 and pohyb_polozka 11, which tie it back to the receipt and its entry,
            // and typ "2".
            Assert.Equal(new object[] { 40, 41, 500, 10, 11, "2" }, new[] { Database.Load(211, vydejka).Master.Rows[0]["sklad"], Database.Load(211, vydejka).Master.Rows[0]["sklad2"], radek["zdroj"], radek["pohyb"], radek["pohyb_polozka"], radek["typ"] });
            int prijemka = Assert.Single(cowley.ResultSet);
            // The receiving receipt places the goods on position 71, the prevest_na value served
            // above, not on the source position 61.
            Assert.Equal(71, Database.Load(210, prijemka).Entries.Rows[0]["umisteni"]);
            // Both documents must be posted; each posting shows in Changes as "realizuj
            // class:number".
            Assert.Contains("realizuj 211:" + vydejka, Database.Changes);
            Assert.Contains("realizuj 210:" + prijemka, Database.Changes);
        }
            /// <summary>
            /// Receipt 10 is not posted (stav "0") and receipt 12 already has a relation 188
            /// record. One call with both numbers logs one error for each, and no class 211 record
            /// is created at all.
            /// </summary>
            [Fact]
        public void PreskladneniPrijemky_RefusesAReceiptNotPostedAndOneAlreadyMoved()
        {
            Zaznam(210, 10, 300, "stav,string", new object[] { "0" });
            Zaznam(210, 12, 300, "stav,string", new object[] { "1" });
            // The relation is stored before the call so that the job sees receipt 12 as already
            // moved.
            Database.AddRelation(188, 12, 0, 99);

            Host.Call("PreskladneniPrijemkyCwl", "PreskladneniPrijemky", new[] { 10, 12 });

            // Messages are compared as whole strings, so the bracketed [class/folder/number]
            // prefix and the code must match exactly.
            Assert.Contains("Error: [210/0/10] GatWMS022945", Host.Messages);
            Assert.Contains("Error: GatWMS022946", Host.Messages);
            // No issue is created even for a receipt whose refusal did not throw, so the job stops
            // before saving.
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 211);
        }

        /// <summary>
        /// Only entry 13 of receipt 10 is passed. Entry 11 (zdroj 500) must stay out, and the issue
        /// gets one line for entry 13 (zdroj 501).
        /// </summary>
        [Fact]
        public void PreskladneniPolozky_IssuesTheSelectedEntries()
        {
            Registration.ReadLines(new[] { "folder 311 211" });
            Zaznam(151, 40, 0, "por_vydp,int", new object[] { 311 });
            Zaznam(210, 10, 300, "stav,string", new object[] { "1" },
                "cislo_objektu,int,cislo_radky,int,zdroj,int,pocet_jednotka,decimal,sklad,int", new object[] { 11, 1, 500, 2m, 40 }, new object[] { 13, 2, 501, 1m, 40 });
            // The query text ends with "in (13)", so these rows answer only for the selected
            // entry; they give zdroj 501 and warehouses 40 to 41.
            Database.AddRows("join lcs.misto m on m.cislo_subjektu = umisteni.prevest_na and m.sklad <> p.sklad where p.pocet > 0 and p.cislo_objektu in (13)",
                "cislo_subjektu,int,cislo_objektu,int,zdroj,int,sklad,int,sklad2,int", new object[] { 10, 13, 501, 40, 41 });
            Database.AddRows("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =41", "cislo_objektu,int", new object[] { 42 });

            NrsCowley cowley = Host.Call("PreskladneniPrijemkyCwl", "PreskladneniPolozky", new[] { 13 });

            // Issue number 41 is the subject whose entry query was arranged above; Assert.Single
            // requires exactly one line on it.
            DataRow radek = Assert.Single(Database.Load(211, 41).Entries.Rows.Cast<DataRow>());
            Assert.Equal(new object[] { 501, 13 }, new[] { radek["zdroj"], radek["pohyb_polozka"] });
            // The one result number must be a posted class 210 record; Single fails if the job
            // returned more.
            Assert.Contains("realizuj 210:" + Assert.Single(cowley.ResultSet), Database.Changes);
        }

        /// <summary>
        /// The plan query returns three rows for plan item 20. Rows 20 and 21 share rozpad 800 /
        /// rozpad_2 801 with 3 and 2 remaining; row 22 has rozpad 802. The transfer must carry 3 +
        /// 2 = 5, and relation 22683 must come from 20 and 21 only, so rows of another breakdown
        /// are not merged in.
        /// </summary>
        [Fact]
        public void PresunPlanuWms_MakesOneTransferItemOfThePlanRowsOfTheSameBreakdown()
        {
            Funkce(901, 22010);
            WmsDoklad(5, 901);
            WmsPolozka(20, 5, "typ,string,zdroj,int,pocet_plan,decimal,umisteni_1,int,umisteni_2,int", "P", 500, 3m, 60, 61);
            // pocet_zbyva is the remaining quantity per row that gets summed. Row 22 keeps
            // rozpad_2 801, so the grouping must compare rozpad as well.
            Database.AddRows("FROM lcs.wms_polozka_22 p LEFT OUTER JOIN lcs.wms_polozka_22 s on s.cislo_nonsubjektu = 0", "polozka,int,rozpad,int,rozpad_2,int,pocet_zbyva,decimal",
                new object[] { 20, 800, 801, 3m }, new object[] { 21, 800, 801, 2m }, new object[] { 22, 802, 801, 4m });

            // The document class and folder are passed explicitly; the result set is checked to be
            // of the item class 22265.
            NrsCowley cowley = Host.Call(22264, "PresunPlanuWms", new[] { 5 }, null, null, 22163);

            int presun = Assert.Single(cowley.ResultSet);
            Assert.Equal(22265, cowley.ResultSetClass);
            // The new item is a transfer (typ "T") of 5, and it stays open (stav "Z").
            Assert.Equal(new object[] { "T", 5m, "Z" }, new[] { Hlavicka(22265, presun).Rows[0]["typ"], Hlavicka(22265, presun).Rows[0]["pocet_plan"], Hlavicka(22265, presun).Rows[0]["stav"] });
            // Assert.Equal compares the sequence, so the relations must be found in the order 20,
            // 21.
            Assert.Equal(new[] { 20, 21 }, Database.Relations.Where(r => r.Relation == 22683 && r.Related == presun).Select(r => r.Record));
        }

        /// <summary>
        /// Two refusals. Two documents at once throw NrsException. A single document whose function
        /// has base 22001 only logs an error and returns.
        /// </summary>
        [Fact]
        public void PresunPlanuWms_RefusesTwoDocumentsAndAFunctionThatMovesNoPlan()
        {
            Funkce(902, 22001);
            WmsDoklad(5, 902);

            // Document 6 is never stored; the call with two numbers fails before document 6
            // matters.
            Assert.Throws<NrsException>(() => Host.Call(22264, "PresunPlanuWms", new[] { 5, 6 }, null, null, 22163));
            // This call is not wrapped in Assert.Throws, so this refusal must not throw.
            Host.Call(22264, "PresunPlanuWms", new[] { 5 }, null, null, 22163);

            // Only the first two space-separated words of each message are compared, so any prefix
            // after the code or trailing detail is ignored.
            Assert.Equal(new[] { "Error: BelneTia022008", "Error: BelneTia022068" }, Host.Messages.Select(m => m.Split(' ').Take(2).Aggregate((a, b) => a + " " + b)));
        }

        /// <summary>
        /// Item 25 is an open, empty transfer ("T") of document 5. Moving plan row 20 (3 remaining)
        /// must produce a new item with pocet_plan 3 and relation 22683 from 20, and item 25 must
        /// be deleted.
        /// </summary>
        [Fact]
        public void PresunPolozkyPlanu_MakesTheItemOfOnePlanRowInPlaceOfTheFreeOne()
        {
            Funkce(901, 22010);
            WmsDoklad(5, 901);
            WmsPolozka(20, 5, "typ,string,zdroj,int,pocet_plan,decimal,umisteni_1,int,umisteni_2,int", "P", 500, 3m, 60, 61);
            WmsPolozka(25, 5, "typ,string,zdroj,int", "T", 500);
            // The free-item lookup matches open "T" items of document 5 in poradi_1 order and
            // finds 25.
            Database.AddRows("typ = 'T' and stav = 'Z' and wms_doklad=5 order by poradi_1", "cislo_nonsubjektu,int", new object[] { 25 });
            Database.AddRows("FROM lcs.wms_polozka_22 p LEFT OUTER JOIN lcs.wms_polozka_22 s on s.cislo_nonsubjektu = 0", "polozka,int,rozpad,int,rozpad_2,int,pocet_zbyva,decimal",
                new object[] { 20, 800, 801, 3m });

            // Runs on the item class 22265 with plan item 20 as the selection.
            NrsCowley cowley = Host.Call(22265, "PresunPolozkyPlanu", new[] { 20 }, null, null, 22164);

            int presun = Assert.Single(cowley.ResultSet);
            Assert.Equal(3m, Hlavicka(22265, presun).Rows[0]["pocet_plan"]);
            Assert.Contains(Database.Relations, r => r.Relation == 22683 && r.Record == 20 && r.Related == presun);
            // Database.Load returns null here, so item 25 was removed rather than reused as the
            // result.
            Assert.Null(Database.Load(22265, 25));
        }

        /// <summary>
        /// Positions 60 and 61 (class 414) are both in warehouse 40. Breakdown 800 holds 3 of zdroj
        /// 500 on 60 with batch 77. The transfer must take 3 off position 60 and put 3 onto
        /// position 61, keeping batch 77 on both lines.
        /// </summary>
        [Fact]
        public void PresunPozice_MovesTheStockOfThePositionByAnInternalTransfer()
        {
            Zaznam(414, 60, 0, "sklad,int", new object[] { 40 });
            Zaznam(414, 61, 0, "sklad,int", new object[] { 40 });
            Zaznam(151, 40, 0, "por_vnitroskl_prevodu,int", new object[] { 321 });
            // pocet_navic 0 means the whole pocet_stav of 3 is what moves.
            Database.AddRows("FROM lcs.stav_sk_rozpad r LEFT OUTER JOIN lcs.wms_uda_stav_sk_rozpad_22 ur on ur.cislo_nonsubjektu = r.cislo_nonsubjektu WHERE r.umisteni = 60",
                "cislo_nonsubjektu,int,zdroj,int,pocet_stav,decimal,pocet_navic,decimal", new object[] { 800, 500, 3m, 0m });
            // The breakdown detail gives the position and batch copied onto the transfer lines.
            Database.AddRows("select * from lcs.stav_skladu_rozpad where cislo_nonsubjektu = @rozpad", "umisteni,int,sarze,int", new object[] { 60, 77 });

            // The target position is passed as parameter "pozice", and the folder argument is 0.
            NrsCowley cowley = Host.Call(414, "PresunPozice", new[] { 60 }, new System.Collections.Generic.Dictionary<string, object> { { "pozice", 61 } }, null, 0);

            int prevod = Assert.Single(cowley.ResultSet);
            DataRow[] radky = Database.Load(825, prevod).Entries.Rows.Cast<DataRow>().ToArray();
            // radky[0] is the line leaving 60 and radky[1] the line arriving at 61; only the first
            // line carries zdroj and quantity here.
            Assert.Equal(new object[] { 500, 3m, 60, 77, 61, 77 }, new[] { radky[0]["zdroj"], radky[0]["pocet"], radky[0]["umisteni"], radky[0]["sarze"], radky[1]["umisteni"], radky[1]["sarze"] });
            Assert.Equal(40, Hlavicka(825, prevod).Rows[0]["sklad"]);
            Assert.Contains("realizuj 825:" + prevod, Database.Changes);
        }

        /// <summary>
        /// Moving position 60 onto itself, and onto position 62 of warehouse 41, are both refused
        /// without throwing, and no class 825 transfer is made.
        /// </summary>
        [Fact]
        public void PresunPozice_RefusesTheSamePositionAndOneOfAnotherWarehouse()
        {
            Zaznam(414, 60, 0, "sklad,int", new object[] { 40 });
            Zaznam(414, 62, 0, "sklad,int", new object[] { 41 });

            Host.Call(414, "PresunPozice", new[] { 60 }, new System.Collections.Generic.Dictionary<string, object> { { "pozice", 60 } }, null, 0);
            Host.Call(414, "PresunPozice", new[] { 60 }, new System.Collections.Generic.Dictionary<string, object> { { "pozice", 62 } }, null, 0);

            // The order of the messages follows the order of the calls, so the same-position code
            // comes first.
            Assert.Equal(new[] { "Error: GatWMS022375", "Error: GatWMS022374" }, Host.Messages);
            // Neither refusal saves a transfer.
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 825);
        }

        /// <summary>
        /// Issue 70 is a reversal (korekce "A") with one line of -2 of zdroj 500. Moving it to
        /// warehouse 41 makes issue 71 from 40 to 41 with quantity 2 (the sign turned), relation
        /// 23260 from 71 to 70, a posted issue, and a receipt whose line points at entry 72.
        /// </summary>
        [Fact]
        public void PresunStornaNaJinySklad_IssuesTheReversedGoodsToTheOtherWarehouseAndReceivesThem()
        {
            Registration.ReadLines(new[] { "folder 311 211" });
            Zaznam(151, 40, 0, "por_vydp,int", new object[] { 311 });
            Zaznam(211, 70, 311, "korekce,string,sklad,int", new object[] { "A", 40 },
                "cislo_objektu,int,zdroj,int,sklad,int,jednotka,int,pocet_jednotka,decimal", new object[] { 71, 500, 40, 3, -2m });
            // Entry 72 of subject 71 is what the receiving line must point to at the end.
            Database.AddRows("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =71", "cislo_objektu,int", new object[] { 72 });

            // The target warehouse arrives as parameter sklad2; the folder passed is 311, the
            // folder of issue 70.
            NrsCowley cowley = Host.Call(211, "PresunStornaNaJinySklad", new[] { 70 }, new System.Collections.Generic.Dictionary<string, object> { { "sklad2", 41 } }, null, 311);

            // The new issue keeps the reversal's warehouse as sklad and takes the parameter as
            // sklad2.
            Assert.Equal(new object[] { 40, 41 }, new[] { Hlavicka(211, 71).Rows[0]["sklad"], Hlavicka(211, 71).Rows[0]["sklad2"] });
            // -2 on the reversal becomes 2 on the new issue.
            Assert.Equal(2m, Database.Load(211, 71).Entries.Rows[0]["pocet_jednotka"]);
            // The relation runs from the new issue 71 to reversal 70; this is the link the refusal
            // test below treats as "moved before".
            Assert.Contains(Database.Relations, r => r.Relation == 23260 && r.Record == 71 && r.Related == 70);
            Assert.Contains("realizuj 211:71", Database.Changes);
            // The receipt is the only number in the result set.
            Assert.Equal(72, Database.Load(210, Assert.Single(cowley.ResultSet)).Entries.Rows[0]["pohyb_polozka"]);
        }

        /// <summary>
        /// Issue 70 is not a reversal (korekce "N"), and issue 74 already has a relation 23260 from
        /// record 75. Both jobs throw, and each message names its record.
        /// </summary>
        [Fact]
        public void PresunStorna_RefusesADocumentThatIsNoReversalOrWasMovedBefore()
        {
            Zaznam(211, 70, 311, "korekce,string", new object[] { "N" });
            Zaznam(211, 74, 311, "korekce,string", new object[] { "A" });
            Database.AddRelation(23260, 75, 0, 74);

            Assert.Throws<NrsException>(() => Host.Call(211, "PresunStornaNaJinySklad", new[] { 70 }, null, null, 311));
            Assert.Throws<NrsException>(() => Host.Call(211, "PresunStornaNaVychoziPozici", new[] { 74 }, null, null, 311));

            // Both codes carry the [211/311/number] prefix of the refused document.
            Assert.Equal(new[] { "Error: [211/311/70] GatWMS022269", "Error: [211/311/74] GatWMS022272" }, Host.Messages);
        }

        /// <summary>
        /// Warehouse 40 has default position 65. The reversal has -2 of zdroj 500 and -1 of zdroj
        /// 501 at position 60. Each product gets a line leaving 60 and a line arriving at 65 in one
        /// transfer, so radky[2] is the first line of the second product.
        /// </summary>
        [Fact]
        public void PresunStornaNaVychoziPozici_MovesTheReversedGoodsToTheWarehousesDefaultPosition()
        {
            // implicitni_umisteni 65 is the default position the moved goods must land on.
            Zaznam(151, 40, 0, "por_vnitroskl_prevodu,int,implicitni_umisteni,int", new object[] { 321, 65 });
            Zaznam(211, 70, 311, "korekce,string,sklad,int", new object[] { "A", 40 },
                "cislo_objektu,int,zdroj,int,sklad,int,pocet,decimal,umisteni,int", new object[] { 71, 500, 40, -2m, 60 }, new object[] { 72, 501, 40, -1m, 60 });
            // sled_umisteni "R" is returned for every product and warehouse queried.
            Database.AddRows("select * from lcs.stav_skladu where zdroj = @zdroj and sklad = @sklad", "sled_umisteni,string", new object[] { "R" });

            NrsCowley cowley = Host.Call(211, "PresunStornaNaVychoziPozici", new[] { 70 }, new System.Collections.Generic.Dictionary<string, object> { { "implicitni_umisteni", "S" } }, null, 311);

            int prevod = Assert.Single(cowley.ResultSet);
            DataRow[] radky = Database.Load(825, prevod).Entries.Rows.Cast<DataRow>().ToArray();
            // The quantities come out positive: 2 and 1 from the -2 and -1 reversed.
            Assert.Equal(new object[] { 500, 2m, 60, 65, 501, 1m }, new[] { radky[0]["zdroj"], radky[0]["pocet"], radky[0]["umisteni"], radky[1]["umisteni"], radky[2]["zdroj"], radky[2]["pocet"] });
            Assert.Contains(Database.Relations, r => r.Relation == 101283 && r.Record == prevod && r.Related == 70);
            Assert.Contains("realizuj 825:" + prevod, Database.Changes);
        }

        /// <summary>
        /// Registering sklad as a relation and priorita as an attribute of class 211 lets the task
        /// copy both from issue 90. Task 80 starts with operator 0; after the request it must hold
        /// operator 7, sklad 40 and priorita 3.
        /// </summary>
        [Fact]
        public void PrevzetiUkolu_HandsTheTaskToTheOperatorAndFillsItFromItsDocument()
        {
            // Both registrations come before the issue is stored.
            Noris.Repo.Relations.Register(211, "sklad", 1234);
            Noris.Repo.Attributes.Register(211, "priorita", "Priorita");
            Zaznam(211, 90, 311, "sklad,int,priorita,int", new object[] { 40, 3 });
            Zaznam(22342, 80, 22287, "podklad,int,operator,int,wms_funkce,int", new object[] { 90, 0, 901 });
            Database.AddRows("from lcs.wms_ukol_22 u left outer join lcs.subjekty sklad on sklad.cislo_subjektu = u.sklad where u.cislo_nonsubjektu = 80",
                "cislo_nonsubjektu,int,wms_funkce,int,podklad,int,sklad,int", new object[] { 80, 901, 90, 40 });

            // The client's request (016 Globals.PrevzetiUkolu).
            XmlResult result = new XmlResult(ServiceGateServer.Process(new XmlRun(new XMLRunArgs(22899, 22342) { SubjectID = { 80 }, Parametry = { { "operator", "7" } } }).GetXML()));

            // The operator comes from the request parameter "7"; sklad and priorita come from
            // issue 90.
            Assert.Equal(new object[] { 7, 40, 3 }, new[] { Hlavicka(22342, 80).Rows[0]["operator"], Hlavicka(22342, 80).Rows[0]["sklad"], Hlavicka(22342, 80).Rows[0]["priorita"] });
            // Output values are compared through ToString, so the column types in the XML result
            // do not matter.
            Assert.Equal(new[] { "901", "90", "40" }, new[] { result.OutputParams.Rows[0]["wms_funkce"], result.OutputParams.Rows[0]["podklad"], result.OutputParams.Rows[0]["sklad"] }.Select(v => v.ToString()));
        }

        /// <summary>
        /// Task 80 already belongs to operator 8. Task 81 has a relation 23285 row whose related
        /// subject is 85. One call with both numbers logs one error for each and leaves operator 8
        /// on task 80.
        /// </summary>
        [Fact]
        public void PrevzetiUkolu_RefusesASubtaskAndATaskHeldByAnotherOperator()
        {
            Zaznam(22342, 80, 22287, "operator,int", new object[] { 8 });
            Zaznam(22342, 81, 22287, "operator,int", new object[] { 0 });
            Database.AddRows("left outer join lcs.vztahysubjektu vs on vs.cislo_vztahu = 23285 and vs.cislo_subjektu = u.cislo_nonsubjektu where u.cislo_nonsubjektu =81", "cislo_vztaz_subjektu,int", new object[] { 85 });

            Host.Call(22342, "PrevzetiUkolu", new[] { 80, 81 }, new System.Collections.Generic.Dictionary<string, object> { { "operator", 7 } }, null, 22287);

            // The detail in parentheses is empty for task 80 and shows 85 for task 81; the prefix
            // for 81 shows folder 0.
            Assert.Equal(new[] { "Error: [22342/22287/80] GatWMS022349 ()", "Error: [22342/0/81] GatWMS022347 (85)" }, Host.Messages);
            Assert.Equal(8, Hlavicka(22342, 80).Rows[0]["operator"]);
        }

        /// <summary>
        /// Position 60 belongs to kardex_vez 90. Calling without an operator throws one code, and
        /// calling with operator 7 throws another. Then the XML search for zbozi 500 in warehouse
        /// 40 answers NOTFOUND with a warning.
        /// </summary>
        [Fact]
        public void PrivolaniKardexPozice_WithoutTheLiftsFunctionsFindsNoKardexPosition()
        {
            // The query text ends with "= 60", so the tower is served only for position 60.
            Database.AddRows("where m.cislo_subjektu = 60", "kardex_vez,int", new object[] { 90 });
            var pozice = new System.Collections.Generic.Dictionary<string, object> { { "operator", 7 }, { "pozice", 60 } };

            Assert.Throws<NrsException>(() => Host.Call(22265, "PrivolaniKardexPozice", null, new System.Collections.Generic.Dictionary<string, object> { { "pozice", 60 } }, null, 22164));
            Assert.Throws<NrsException>(() => Host.Call(22265, "PrivolaniKardexPozice", null, pozice, null, 22164));
            // The first error is the missing operator, the second the call with operator 7.
            Assert.Equal(new[] { "Error: GatWMS022010", "Error: GatWMS022344" }, Host.Messages);
            // The client's request (016 FormTabPage._PrivolejPozici) for goods.
            XmlResult hledani = new XmlResult(ServiceGateServer.Process(new XmlRun(new XMLRunArgs(22994, 22265) { Parametry = { { "operator", "7" }, { "sklad", "40" }, { "zbozi", "500" } } }).GetXML()));

            // The search reports its outcome in the status output parameter rather than by
            // throwing.
            Assert.Equal("NOTFOUND", hledani.OutputParams.Rows[0]["status"]);
            // By this point Host.Messages holds only the warning; the two errors asserted above
            // are no longer in it.
            Assert.Equal(new[] { "Warning: GatWMS022424" }, Host.Messages);
        }
            [Fact]
        public void RealizaceSmlouvy_SplitsTheSourceEntryPostsTheContractAndItsTransfer()
        {
            Zaznam(214, 100, 330, "sklad,int", new object[] { 40 },
                "cislo_objektu,int,cislo_radky,int,pohyb_polozka,int,zdroj,int,pocet,decimal,pocet_rezervace,decimal", new object[] { 101, 1, 111, 500, 2m, 2m });
            Zaznam(214, 110, 330, "sklad,int", new object[] { 40 },
                "cislo_objektu,int,cislo_radky,int,zdroj,int,pocet,decimal,pocet_jednotka,decimal,pocet_rezervace,decimal", new object[] { 111, 1, 500, 5m, 5m, 5m });
            Database.AddRelation(22695, 110, 0, 100);
            // Relation 22709 gives a count of 1 for the contract.
            Database.AddRows("join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu=22709", "pocet,int", new object[] { 1 });
            // Folder 821 is read through relation 22703 from the contract's warehouse.
            Database.AddRows("on vs1.cislo_vztahu=22703 and vs1.cislo_subjektu=sh.sklad where sh.cislo_subjektu=100", "poradac,int", new object[] { 821 });

            Host.Call(214, "RealizaceSmlouvy", new[] { 100 }, null, null, 330);

            // Rows are read as cislo_radky:pocet:pocet_rezervace.
            Assert.Equal(new[] { "1:2:0", "2:3:3" }, Database.Load(214, 110).Entries.Rows.Cast<DataRow>().Select(r => r["cislo_radky"] + ":" + r["pocet"] + ":" + r["pocet_rezervace"]));
            int prevod = Database.Records.Single(r => r.ClassNumber == 825).RecordNumber;
            Assert.Equal(500, Database.Load(825, prevod).Entries.Rows[0]["zdroj"]);
            // Only changes starting with splneno, realizuj or rezervace are kept, and their order
            // must match exactly.
            Assert.Equal(new[] { "splneno 214 entries 111", "realizuj 214:100", "rezervace_pop 214:100", "realizuj 825:" + prevod },
                Database.Changes.Where(c => c.StartsWith("splneno") || c.StartsWith("realizuj") || c.StartsWith("rezervace")));
        }

        [Fact]
        public void RealizaceSmlouvy_RefusesContractLinesWithoutAPosition()
        {
            // Stock items of types U and S are excluded by the query, so only lines of other
            // product types without a position count.
            Database.AddRows("where z.typ_kmen_karta not in ('U','S') and p.umisteni is null and p.cislo_subjektu in (100)", "cislo_radky,int", new object[] { 3 });

            Assert.Throws<NrsException>(() => Host.Call(214, "RealizaceSmlouvy", new[] { 100 }, null, null, 330));

            Assert.Equal(new[] { "Error: GatWMS022127 (3)" }, Host.Messages);
        }

        /// <summary>
        /// Shipment 120 holds issue 130, which is still open (stav "0"). The job posts it and
        /// returns exactly 130.
        /// </summary>
        [Fact]
        public void RealizaceVydejek_PostsTheOpenIssuesOfTheShipments()
        {
            Zaznam(211, 130, 311, "stav,string", new object[] { "0" });
            // Packaging rows map shipment 120 to its issue 130.
            Database.AddRows("from lcs.sk_polozka_baleni_22 sp where sp.baleni in (120)", "cislo_subjektu,int", new object[] { 130 });
            // The open-issue filter keeps 130 because its stav is "0".
            Database.AddRows("select cislo_subjektu from lcs.sk_hlavicka where stav = '0' and cislo_subjektu in (130)", "cislo_subjektu,int", new object[] { 130 });

            NrsCowley cowley = Host.Call(22351, "RealizaceVydejek", new[] { 120 }, null, null, 0);

            Assert.Equal(new[] { 130 }, cowley.ResultSet);
            Assert.Contains("realizuj 211:130", Database.Changes);
        }

        /// <summary>
        /// An empty selection throws NrsException. Shipment 120's issue 130 also matches the open
        /// packaging query; this logs a second error without throwing. Nothing is posted in either
        /// case.
        /// </summary>
        [Fact]
        public void RealizaceVydejek_RefusesNoShipmentAndIssuesWithItemsInOtherShipments()
        {
            Database.AddRows("from lcs.sk_polozka_baleni_22 sp where sp.baleni in (120)", "cislo_subjektu,int", new object[] { 130 });
            Database.AddRows("and sp.stav = '0' and sp.cislo_subjektu in (130)", "cislo_subjektu,int", new object[] { 130 });

            // new int[0] is the empty selection.
            Assert.Throws<NrsException>(() => Host.Call(22351, "RealizaceVydejek", new int[0], null, null, 0));
            Host.Call(22351, "RealizaceVydejek", new[] { 120 }, null, null, 0);

            // The codes appear in call order.
            Assert.Equal(new[] { "Error: GatWMS022290", "Error: GatWMS022985" }, Host.Messages);
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("realizuj"));
        }

        [Fact]
        public void RozdelitPoPohybech_MovesTheRowsOfEachMovementButTheLastToANewDocument()
        {
            Zaznam(211, 140, 311, "nazev_subjektu,string,sklad,int", new object[] { "Výdejka", 40 },
                "cislo_objektu,int,zdroj,int,pohyb,int", new object[] { 141, 500, 150 }, new object[] { 142, 501, 151 });
            Zaznam(210, 151, 300, "nazev_subjektu,string", new object[] { "Pohyb 151" });
            // This relation is how the issue finds the movement record whose name it adopts.
            Database.AddRelation(192, 151, 0, 140);
            Database.AddRows("SELECT distinct pohyb FROM lcs.sk_polozka WHERE pohyb is not null AND cislo_subjektu = 140", "pohyb,int", new object[] { 150 }, new object[] { 151 });

            NrsCowley cowley = Host.Call(211, "RozdelitPoPohybech", new[] { 140 }, null, null, 311);

            // The new number is taken from the result set itself; the next check then requires 140
            // first and the new number second.
            int novy = cowley.ResultSet[1];
            Assert.Equal(new[] { 140, novy }, cowley.ResultSet);
            // The new issue is created with warehouse 40 and no entry rows of its own; its lines
            // arrive only through the statements checked next.
            Assert.Equal(new object[] { 40, 0 }, new object[] { Hlavicka(211, novy).Rows[0]["sklad"], Database.Load(211, novy).Entries.Rows.Count });
            // Lines are moved by rewriting cislo_subjektu for movement 150 of issue 140 rather
            // than by copying entries.
            Assert.Contains(Database.Statements, t => t.StartsWith("UPDATE lcs.sk_polozka SET cislo_subjektu = " + novy) && t.Contains("WHERE pohyb = 150 and cislo_subjektu = 140"));
            Assert.Contains(Database.Statements, t => t.StartsWith("UPDATE lcs.uda_sk_polozka SET cislo_subjektu = " + novy));
            // Issue 140 takes the name of the record of movement 151.
            Assert.Equal("Pohyb 151", Hlavicka(211, 140).Rows[0]["nazev_subjektu"]);
        }

        /// <summary>
        /// A line of 3 pieces with vyrobek 0 is split into three lines of 1, because its product is
        /// tracked by serial (sledovat_vyrobek "A"). All three are linked to one new class 161
        /// record named VC1. Calling with two documents then throws.
        /// </summary>
        [Fact]
        public void RozpadVcNaVydeji_SplitsTheLineOfTrackedGoodsIntoSinglePiecesWithTheSerialNumber()
        {
            Zaznam(211, 160, 311, "sklad,int", new object[] { 40 }, "cislo_objektu,int,cislo_radky,int,zdroj,int,pocet_jednotka,decimal,vyrobek,int", new object[] { 161, 1, 500, 3m, 0 });
            // Batch tracking is "N" and serial tracking "A", so only the serial split applies.
            Database.AddRows("isnull(stav.sledovat_vyrobek,kks.sledovat_vyrobek) sledovat_vyrobek", "sledovat_sarze,string,sledovat_vyrobek,string", new object[] { "N", "A" });

            Host.Call(211, "RozpadVcNaVydeji", new[] { 160 }, new System.Collections.Generic.Dictionary<string, object> { { "vyrobni_cislo", "VC1" } }, null, 311);

            int vc = Database.Records.Single(r => r.ClassNumber == 161).RecordNumber;
            Assert.Equal("VC1", Hlavicka(161, vc).Rows[0]["reference_subjektu"]);
            // The strings are sorted before comparing, so the order the rows were saved in does
            // not matter; 3 = 1 + 1 + 1.
            Assert.Equal(new[] { "1:1:" + vc, "2:1:" + vc, "3:1:" + vc }, Database.Load(211, 160).Entries.Rows.Cast<DataRow>().Select(r => r["cislo_radky"] + ":" + r["pocet_jednotka"] + ":" + r["vyrobek"]).OrderBy(r => r));
            // The second call passes two numbers and must throw; its code is the last message.
            Assert.Throws<NrsException>(() => Host.Call(211, "RozpadVcNaVydeji", new[] { 160, 161 }, null, null, 311));
            Assert.Equal("Error: GatWMS022008", Host.Messages.Last());
        }
            [Fact]
        public void RealizaceDokladu_PrijemZbozi_SetsTheReceivedQuantityOnTheReceiptAndPostsIt()
        {
            Funkce(903, 22001, "realizovat_prijemku=A");
            Zaznam(343, 500, 0, "typ_kmen_karta,string", new object[] { "Z" });
            WmsDoklad(5, 903, "podklad,int", 30);
            Zaznam(210, 30, 300, "sklad,int", new object[] { 40 }, "cislo_objektu,int,cislo_radky,int,zdroj,int,pocet,decimal,stav,string", new object[] { 31, 1, 500, 5m, "0" });
            WmsPolozka(35, 5, "zdroj,int,pocet,decimal,podklad_polozka,int,poradi_1,int", 500, 4m, 31, 1);
            // The item list query supplies only item 35.
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad=5 order by poradi_1", "cislo_nonsubjektu,int", new object[] { 35 });
            // Links source entry 31 to item 35 for both queries that read it.
            PolozkyPodkladu(5, 31, 35);

            NrsCowley cowley = Realizace(5);

            // The result set carries the posted receipt, not the WMS document.
            Assert.Equal(new[] { 30 }, cowley.ResultSet);
            // "row 0" is the receipt's first line, whose quantity changes from 5 to the counted 4.
            Assert.Contains("quantity 210:30 row 0 = 4", Database.Changes);
            Assert.Contains("realizuj 210:30", Database.Changes);
            Assert.Equal("R", Hlavicka(22264, 5).Rows[0]["stav"]);
        }

        /// <summary>
        /// Issue 30 moves 5 of zdroj 500 from warehouse 40 to 41, and item 35 took 2. The issue
        /// gets 2 on row 0 and is posted. A receipt is then made whose first line points at issue
        /// entry 31, and the document closes.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_MeziskladovyPrevod_PostsTheIssueAndReceivesItInTheOtherWarehouse()
        {
            Funkce(904, 22023);
            Zaznam(343, 500, 0, "typ_kmen_karta,string", new object[] { "Z" });
            WmsDoklad(5, 904, "podklad,int,sklad2,int", 30, 41);
            Zaznam(211, 30, 311, "sklad,int,sklad2,int", new object[] { 40, 41 }, "cislo_objektu,int,cislo_radky,int,zdroj,int,pocet,decimal,stav,string", new object[] { 31, 1, 500, 5m, "0" });
            WmsPolozka(35, 5, "zdroj,int,pocet,decimal,podklad_polozka,int,poradi_1,int", 500, 2m, 31, 1);
            PolozkyPodkladu(5, 31, 35);
            // Entry 31 of subject 30 is the issue line the receipt must refer to.
            Database.AddRows("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =30", "cislo_objektu,int", new object[] { 31 });

            Realizace(5);

            Assert.Contains("quantity 211:30 row 0 = 2", Database.Changes);
            Assert.Contains("realizuj 211:30", Database.Changes);
            // Exactly one class 210 record must exist after realisation.
            Database.StoredRecord prijemka = Database.Records.Single(r => r.ClassNumber == 210);
            Assert.Equal(31, prijemka.Entries.Rows[0]["pohyb_polozka"]);
            Assert.Equal("R", Hlavicka(22264, 5).Rows[0]["stav"]);
        }

        /// <summary>
        /// Item 35 counted 5 of zdroj 500 at position 60, where breakdown 800 holds 3. Breakdown
        /// 801 (zdroj 501, 1 unit) was not counted. The surplus on 800 becomes 5 - 3 = 2. Breakdown
        /// 801 gets surplus 0 and a new closed item of 0 for zdroj 501 at position 60, operator 7.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_KontrolaPozice_SetsTheSurplusCountedAndClearsTheBreakdownsNotCounted()
        {
            Funkce(905, 22008);
            WmsDoklad(5, 905, "umisteni_1,int", 60);
            WmsPolozka(35, 5, "zdroj,int,pocet,decimal,umisteni_1,int,poradi_1,int", 500, 5m, 60, 1);
            Zaznam(816, 800, 0, "pocet_stav,decimal", new object[] { 3m });
            Zaznam(816, 801, 0, "pocet_stav,decimal", new object[] { 1m });
            // Both breakdowns of the position start unprocessed (zpracovano 0).
            Database.AddRows("select r.cislo_nonsubjektu rozpad, 0 zpracovano from lcs.stav_sk_rozpad r", "rozpad,int,zpracovano,int", new object[] { 800, 0 }, new object[] { 801, 0 });
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = 5 order by poradi_1", "cislo_nonsubjektu,int", new object[] { 35 });
            // The text after "--" tells the same statement apart by its parameter values, here
            // rozpad=801.
            Database.AddRows("select zdroj, sklad from lcs.stav_sk_rozpad where cislo_nonsubjektu = @rozpad -- rozpad=801", "zdroj,int,sklad,int", new object[] { 501, 40 });
            Database.AddRows("select * from lcs.stav_skladu_rozpad where cislo_nonsubjektu = @rozpad -- rozpad=801", "umisteni,int", new object[] { 60 });
            // The lookup by product finds breakdown 800 for zdroj 500 and breakdown 801 for zdroj
            // 501 on the next line.
            Database.AddRows("isnull(r.obchodni_pripad,0)=isnull(@obchodni_pripad,0) -- sklad=40, zdroj=500", "rozpad,int,pocet_stav,decimal", new object[] { 800, 3m });
            Database.AddRows("isnull(r.obchodni_pripad,0)=isnull(@obchodni_pripad,0) -- sklad=40, zdroj=501", "rozpad,int,pocet_stav,decimal", new object[] { 801, 1m });
            Database.AddRows("select isnull(pocet_stav,0) from lcs.stav_sk_rozpad where cislo_nonsubjektu = @rozpad -- rozpad=800", "pocet_stav,decimal", new object[] { 3m });
            Database.AddRows("select isnull(pocet_stav,0) from lcs.stav_sk_rozpad where cislo_nonsubjektu = @rozpad -- rozpad=801", "pocet_stav,decimal", new object[] { 1m });

            Realizace(5);

            // Both surpluses are written to the user column
            // lcs_wms_uda_stav_sk_rozpad_22_pocet_navic of class 816.
            Assert.Equal(new object[] { 2m, 0m }, new[] { Hlavicka(816, 800).Rows[0]["lcs_wms_uda_stav_sk_rozpad_22_pocet_navic"], Hlavicka(816, 801).Rows[0]["lcs_wms_uda_stav_sk_rozpad_22_pocet_navic"] });
            Assert.Equal("R", Hlavicka(22265, 35).Rows[0]["stav"]);
            // The added item is the only class 22265 record other than 35.
            DataRow nova = Database.Records.Single(r => r.ClassNumber == 22265 && r.RecordNumber != 35).Master.Rows[0];
            Assert.Equal(new object[] { 5, 501, 60, 0, "R", 7 }, new[] { nova["wms_doklad"], nova["zdroj"], nova["umisteni_1"], nova["pocet"], nova["stav"], nova["operator"] });
        }

        [Fact]
        public void RealizaceDokladu_StornoDokladu_ReversesTheSourceEntryByTheItemsQuantities()
        {
            Funkce(906, 22009);
            WmsDoklad(5, 906, "podklad,int", 30);
            Zaznam(211, 30, 311, "sklad,int", new object[] { 40 }, "cislo_objektu,int,zdroj,int,pocet,decimal", new object[] { 31, 500, 3m });
            WmsPolozka(35, 5, "zdroj,int,pocet,decimal,podklad_polozka,int", 500, 1m, 31);
            WmsPolozka(36, 5, "zdroj,int,pocet,decimal,podklad_polozka,int", 500, 1m, 31);
            // vyrobni_cislo_rel is null on both items, so no serial split applies to the reversed
            // line.
            Database.AddRows("SELECT * FROM lcs.wms_polozka_22 WHERE wms_doklad = 5", "cislo_nonsubjektu,int,podklad_polozka,int,pocet,decimal,vyrobni_cislo_rel,int",
                new object[] { 35, 31, 1m, null }, new object[] { 36, 31, 1m, null });

            Realizace(5);

            Database.StoredRecord storno = Database.Records.Single(r => r.ClassNumber == 211 && r.RecordNumber != 30);
            // Exactly one class 211 record other than 30 must exist, so one reversal is made for
            // the two items.
            Assert.Equal(new object[] { "A", 500, -2m, 31 }, new[] { storno.Master.Rows[0]["korekce"], storno.Entries.Rows[0]["zdroj"], storno.Entries.Rows[0]["pocet"], storno.Entries.Rows[0]["pohyb_polozka"] });
            Assert.Equal(new object[] { "R", "R", "R" }, new[] { Hlavicka(22265, 35).Rows[0]["stav"], Hlavicka(22265, 36).Rows[0]["stav"], Hlavicka(22264, 5).Rows[0]["stav"] });
        }

        /// <summary>
        /// Plan item 36 planned 5, moved 3 and marked 2 as not found; 3 + 2 = 5, so the item and
        /// the document close.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_PresunPodlePlanu_FinishesThePlanCoveredByWhatWasFoundOrNot()
        {
            Funkce(907, 22010);
            WmsDoklad(5, 907);
            // Values in order: typ "P", zdroj 500, pocet_plan 5, pocet 3, pocet_real 3,
            // pocet_nenalezeno 2, umisteni_2 61.
            WmsPolozka(36, 5, "typ,string,zdroj,int,pocet_plan,decimal,pocet,decimal,pocet_real,decimal,pocet_nenalezeno,decimal,umisteni_2,int", "P", 500, 5m, 3m, 3m, 2m, 61);
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where typ ='P' and wms_doklad = 5", "cislo_nonsubjektu,int", new object[] { 36 });

            Realizace(5);

            Assert.Equal(new object[] { "R", "R" }, new[] { Hlavicka(22265, 36).Rows[0]["stav"], Hlavicka(22264, 5).Rows[0]["stav"] });
        }

        /// <summary>
        /// Function 908 names 907 as funkce_pro_presun. Document 5, with operator 7, is switched to
        /// function 907, loses its podklad and stays open, and is returned. Document 6 has operator
        /// 0 and throws.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_VytvoreniPlanu_TurnsTheDocumentIntoItsTransferAndRefusesOneWithoutOperator()
        {
            Funkce(908, 22011, "funkce_pro_presun=907");
            Funkce(907, 22010);
            WmsDoklad(5, 908, "podklad,int", 30);
            // Document 6 is stored but not served by query, and it has operator 0.
            Zaznam(22264, 6, 22163, "wms_funkce,int,stav,string,operator,int,sklad,int", new object[] { 908, "Z", 0, 40 });

            NrsCowley cowley = Realizace(5);
            Assert.Throws<NrsException>(() => Realizace(6));

            Assert.Equal(new[] { 5 }, cowley.ResultSet);
            // podklad is read through GetItemInt32 and must come out 0; stav "Z" shows the
            // document is kept open, not closed.
            Assert.Equal(new object[] { 907, 0, "Z" }, new[] { Hlavicka(22264, 5).Rows[0]["wms_funkce"], Hlavicka(22264, 5).GetItemInt32(0, "podklad", 0), Hlavicka(22264, 5).Rows[0]["stav"] });
            Assert.Equal("Error: GatWMS022010", Host.Messages.Last());
        }

        /// <summary>
        /// Document 5 (operator 7) creates a new document with function 907, operator 7, podklad 30
        /// and target 62. It links operator 7 to issue 30 through relation 22688 and puts the issue
        /// line on position 62. Document 6 of operator 8 for the same issue then throws, so the
        /// issue is taken only once.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_ZahajeniVychystani_LinksTheSourceToTheOperatorOnceAndStartsItsTransfer()
        {
            Funkce(909, 22012, "funkce_pro_presun=907");
            Funkce(907, 22010);
            WmsDoklad(5, 909, "podklad,int,umisteni_2,int", 30, 62);
            // Document 6 differs from 5 only in operator 8.
            Zaznam(22264, 6, 22163, "wms_funkce,int,stav,string,operator,int,sklad,int,podklad,int,umisteni_2,int", new object[] { 909, "Z", 8, 40, 30, 62 });
            Zaznam(211, 30, 311, "sklad,int", new object[] { 40 }, "cislo_objektu,int,zdroj,int", new object[] { 31, 500 });

            NrsCowley cowley = Realizace(5);
            Assert.Throws<NrsException>(() => Realizace(6));

            DataRow novy = Hlavicka(22264, Assert.Single(cowley.ResultSet)).Rows[0];
            Assert.Equal(new object[] { 907, 7, 30, 62, "Z" }, new[] { novy["wms_funkce"], novy["operator"], novy["podklad"], novy["umisteni_2"], novy["stav"] });
            // Only operator 7 may be linked to issue 30, so the refused call must add no relation.
            Assert.Equal(new[] { 7 }, Database.Relations.Where(r => r.Relation == 22688 && r.Related == 30).Select(r => r.Record));
            // The issue line's position is overwritten with the document's umisteni_2.
            Assert.Equal(62, Database.Load(211, 30).Entries.Rows[0]["umisteni"]);
            Assert.Equal("Error: GatWMS022115", Host.Messages.Last());
        }

        /// <summary>
        /// Relation 22688 already links operator 7 to issue 30. Document 5 starts a 907 transfer on
        /// podklad 30 and adds relation 22689 for 7 and 30. Document 6 points at issue 32, which
        /// has no link, and throws.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_ZahajeniKooperace_UnlinksTheOperatorOnlyFromALinkedSource()
        {
            Funkce(910, 22013, "funkce_pro_presun=907");
            Funkce(907, 22010);
            WmsDoklad(5, 910, "podklad,int,umisteni_2,int", 30, 62);
            Zaznam(22264, 6, 22163, "wms_funkce,int,stav,string,operator,int,sklad,int,podklad,int,umisteni_2,int", new object[] { 910, "Z", 7, 40, 32, 62 });
            Zaznam(211, 30, 311, "sklad,int", new object[] { 40 });
            Zaznam(211, 32, 311, "sklad,int", new object[] { 40 });
            // The link exists before the run, so document 5 is the case of a linked source.
            Database.AddRelation(22688, 7, 0, 30);

            NrsCowley cowley = Realizace(5);
            Assert.Throws<NrsException>(() => Realizace(6));

            Assert.Equal(new object[] { 907, 30 }, new[] { Hlavicka(22264, Assert.Single(cowley.ResultSet)).Rows[0]["wms_funkce"], Hlavicka(22264, cowley.ResultSet[0]).Rows[0]["podklad"] });
            // The new relation uses the same operator and issue as the existing 22688 link.
            Assert.Contains(Database.Relations, r => r.Relation == 22689 && r.Record == 7 && r.Related == 30);
            Assert.Equal("Error: GatWMS022116", Host.Messages.Last());
        }
            /// <summary>
            /// Document 5 counted 2 of zdroj 500 at position 60 for inventory 95 round 1. The
            /// result is a class 1351 finding (inventory 95, round 1, warehouse 40) with one line
            /// of 2 at 60, linked by relation 23616. Document 6 targets inventory 96, which has two
            /// findings, and throws.
            /// </summary>
            [Fact]
        public void RealizaceDokladu_InventuraPozice_WritesTheCountsAsInventoryFindingsAndRefusesAmbiguousFindings()
        {
            Funkce(911, 22017);
            WmsDoklad(5, 911, "podklad,int,kolo,int,umisteni_1,int", 95, 1, 60);
            WmsDoklad(6, 911, "podklad,int,kolo,int,umisteni_1,int", 96, 1, 60);
            WmsPolozka(35, 5, "zdroj,int,pocet_jednotka,decimal,pocet,decimal,umisteni_1,int", 500, 2m, 2m, 60);
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = 5 order by poradi_1", "cislo_nonsubjektu,int", new object[] { 35 });
            // Two findings, 1 and 2, match inventory 96, which is what makes document 6 ambiguous.
            Database.AddRows("where inh.inventura = 96", "cislo_subjektu,int", new object[] { 1 }, new object[] { 2 });

            Realizace(5);
            Assert.Throws<NrsException>(() => Realizace(6));

            Database.StoredRecord nalez = Database.Records.Single(r => r.ClassNumber == 1351);
            Assert.Equal(new object[] { 95, 1, 40 }, new[] { nalez.Master.Rows[0]["inventura"], nalez.Master.Rows[0]["kolo_inventury"], nalez.Master.Rows[0]["sklad"] });
            Assert.Equal(new object[] { 500, 2m, 60 }, new[] { nalez.Entries.Rows[0]["zdroj"], nalez.Entries.Rows[0]["mnozstvi_nalezeno"], nalez.Entries.Rows[0]["umisteni"] });
            Assert.Contains(Database.Relations, r => r.Relation == 23616 && r.Record == 5 && r.Related == nalez.RecordNumber);
            Assert.Equal(new object[] { "R", "R" }, new[] { Hlavicka(22265, 35).Rows[0]["stav"], Hlavicka(22264, 5).Rows[0]["stav"] });
            // The refusal for document 6 is the last message and ends with "(2)".
            Assert.Equal("Error: GatWMS022095 (2)", Host.Messages.Last());
        }

        /// <summary>
        /// The function has evidovat_vc=A. Item 35 carries batch text S1 for product 500, tracked
        /// by batch (sledovat_sarze "V"). One class 161 record S1 with typ "S" is created, set as
        /// the item's vyrobni_sarze_rel, and the item closes.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_ImportVCaSarzi_GivesTheItemsTheirBatchRecords()
        {
            Funkce(912, 22024, "evidovat_vc=A");
            WmsDoklad(5, 912);
            WmsPolozka(35, 5, "zdroj,int,pocet,decimal,vyrobni_sarze,string", 500, 2m, "S1");
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad=5 order by poradi_1", "cislo_nonsubjektu,int", new object[] { 35 });
            // The product is stock type "Z" and not tracked by serial ("N"), so only a batch
            // record is expected.
            Database.AddRows("isnull(stav.sledovat_vyrobek,kks.sledovat_vyrobek) sledovat_vyrobek", "typ_kmen_karta,string,sledovat_sarze,string,sledovat_vyrobek,string", new object[] { "Z", "V", "N" });

            Realizace(5);

            int sarze = Database.Records.Single(r => r.ClassNumber == 161).RecordNumber;
            Assert.Equal(new object[] { "S1", "S" }, new[] { Hlavicka(161, sarze).Rows[0]["reference_subjektu"], Hlavicka(161, sarze).Rows[0]["typ"] });
            Assert.Equal(new object[] { sarze, "R" }, new[] { Hlavicka(22265, 35).Rows[0]["vyrobni_sarze_rel"], Hlavicka(22265, 35).Rows[0]["stav"] });
        }

        /// <summary>
        /// Relation 22694 ties document 5 to packaging 140; relation 23122 ties it to shipments 122
        /// and 123. The packaging gets one line of 1 for each shipment.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_BaleniVyssiUrovne_PutsTheShipmentsIntoThePackaging()
        {
            Funkce(913, 22029);
            WmsDoklad(5, 913);
            Zaznam(445, 140, 450, "stav,string", new object[] { "0" });
            Database.AddRelation(22694, 5, 0, 140);
            Database.AddRelation(23122, 5, 0, 122);
            Database.AddRelation(23122, 5, 0, 123);

            Realizace(5);

            // Lines are compared as zdroj:pocet_jednotka in the order saved, so shipment 122 comes
            // before 123.
            Assert.Equal(new[] { "122:1", "123:1" }, Database.Load(445, 140).Entries.Rows.Cast<DataRow>().Select(r => r["zdroj"] + ":" + r["pocet_jednotka"]));
        }

        /// <summary>
        /// The function has realizovat_doklady=A, and the document is tied to issue 30 (23008) and
        /// shipment 122 (23122). Realisation adds relation 22431 from the shipment to the issue and
        /// posts the issue.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_BaleniZasilkyHlavickove_LinksTheShipmentsToTheDocuments()
        {
            Funkce(914, 22032, "realizovat_doklady=A");
            WmsDoklad(5, 914);
            Zaznam(211, 30, 311, "sklad,int", new object[] { 40 });
            Zaznam(22351, 122, 0, "stav_zasilky,int", new object[] { 20 });
            Registration.ReadLines(new[] { "folder 311 211" });
            Database.AddRelation(23008, 5, 0, 30);
            Database.AddRelation(23122, 5, 0, 122);

            Realizace(5);

            // The new relation runs from shipment 122 to issue 30.
            Assert.Contains(Database.Relations, r => r.Relation == 22431 && r.Record == 122 && r.Related == 30);
            Assert.Contains("realizuj 211:30", Database.Changes);
        }

        /// <summary>
        /// The function has navazovat_wms_expedice=N. Shipment 122 of document 5 holds open issue
        /// 130; it is posted and listed in UserData under "realizovane_vydejky". Document 6 has no
        /// shipment and throws.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_ExpediceZasilek_PostsTheShipmentsIssuesAndRefusesADocumentWithoutShipments()
        {
            Funkce(915, 22035, "navazovat_wms_expedice=N");
            WmsDoklad(5, 915);
            WmsDoklad(6, 915);
            Zaznam(22351, 122, 0, "stav_zasilky,int", new object[] { 20 });
            Zaznam(211, 130, 311, "stav,string", new object[] { "0" });
            Database.AddRelation(23122, 5, 0, 122);
            Database.AddRows("from lcs.sk_polozka_baleni_22 sp where sp.baleni in (122)", "cislo_subjektu,int", new object[] { 130 });
            Database.AddRows("select cislo_subjektu from lcs.sk_hlavicka where stav = '0' and cislo_subjektu in (130)", "cislo_subjektu,int", new object[] { 130 });

            NrsCowley cowley = Realizace(5);
            Assert.Throws<NrsException>(() => Realizace(6));

            // The posted issues come back through UserData, cast to Int32Array, not through the
            // result set.
            Assert.Equal(new[] { 130 }, (Int32Array)cowley.UserData.Get("realizovane_vydejky", null));
            Assert.Contains("realizuj 211:130", Database.Changes);
            Assert.Equal("Error: GatWMS022334", Host.Messages.Last());
        }

        /// <summary>
        /// Document 5 has nothing picked and only warns, then closes. Document 6 has item 36 with
        /// pocet &gt; 0 and no podklad_polozka; it throws and stays open.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_VydejRezervace_WarnsWhenNothingWasPickedAndRefusesAPickWithoutReservation()
        {
            Funkce(916, 22036);
            WmsDoklad(5, 916, "podklad,int", 30);
            WmsDoklad(6, 916, "podklad,int", 30);
            // The query finds a picked line not tied to any reserved source line, which is what
            // triggers the refusal.
            Database.AddRows("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where podklad_polozka is null and pocet > 0 and wms_doklad = 6", "cislo_nonsubjektu,int", new object[] { 36 });

            Realizace(5);
            Assert.Throws<NrsException>(() => Realizace(6));

            // Warning and error each carry their document's prefix, in call order.
            Assert.Equal(new[] { "Warning: [22264/22163/5] GatWMS022440", "Error: [22264/22163/6] GatWMS022439" }, Host.Messages);
            Assert.Equal(new object[] { "R", "Z" }, new[] { Hlavicka(22264, 5).Rows[0]["stav"], Hlavicka(22264, 6).Rows[0]["stav"] });
        }

        /// <summary>
        /// Document 5 points at open packaging 140 (22694) and issue 30 (23008). Issue entry 31 is
        /// linked to the packaging by 22432, and the issue header by 22431.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_TiskDokumentu_PutsTheDocumentsEntriesIntoThePackaging()
        {
            Funkce(917, 22104);
            WmsDoklad(5, 917);
            Zaznam(445, 140, 450, "stav,string,wms_stav_baleni,string", new object[] { "0", "Z" });
            Zaznam(211, 30, 311, "sklad,int", new object[] { 40 }, "cislo_objektu,int,zdroj,int", new object[] { 31, 500 });
            Database.AddRelation(22694, 5, 0, 140);
            Database.AddRelation(23008, 5, 0, 30);

            Realizace(5);

            // Relation 22432 is entry-level: Entry holds 31 besides the issue and packaging
            // numbers.
            Assert.Contains(Database.Relations, r => r.Relation == 22432 && r.Record == 30 && r.Entry == 31 && r.Related == 140);
            Assert.Contains(Database.Relations, r => r.Relation == 22431 && r.Record == 30 && r.Related == 140);
        }

        [Fact]
        public void RealizaceDokladu_MtTvorbaPrijemky_ReceivesTheOrderByTheItemsQuantities()
        {
            Funkce(918, 22106);
            WmsDoklad(5, 918, "organizace,int", 600);
            Zaznam(213, 30, 340, "sklad,int", new object[] { 40 }, "cislo_objektu,int,zdroj,int,sklad,int,pocet_jednotka,decimal", new object[] { 31, 500, 40, 5m });
            WmsPolozka(35, 5, "zdroj,int,pocet,decimal,podklad_polozka,int", 500, 4m, 31);
            // The distinct source lines of the document; here only 31.
            Database.AddRows("select distinct podklad_polozka from lcs.wms_polozka_22 where wms_doklad=5", "podklad_polozka,int", new object[] { 31 });
            // The summed quantity 4 is what the receipt line receives.
            Database.AddRows("select sum(pocet) from lcs.wms_polozka_22 where wms_doklad=5 and podklad_polozka=31", "pocet,decimal", new object[] { 4m });
            PolozkyPodkladu(5, 31, 35);

            Realizace(5);

            Database.StoredRecord prijemka = Database.Records.Single(r => r.ClassNumber == 210);
            Assert.Equal(31, prijemka.Entries.Rows[0]["pohyb_polozka"]);
            Assert.Contains("quantity 210:" + prijemka.RecordNumber + " row 0 = 4", Database.Changes);
            Assert.Equal("R", Hlavicka(22265, 35).Rows[0]["stav"]);
            Assert.Contains(Database.Relations, r => r.Relation == 23008 && r.Record == 5 && r.Related == prijemka.RecordNumber);
        }

        [Fact]
        public void RealizaceDokladu_MtKontrolaPrijemky_KeepsTheCheckedEntriesAndDropsTheOthers()
        {
            Funkce(919, 22107);
            WmsDoklad(5, 919, "organizace,int", 600);
            Zaznam(343, 500, 0, "typ_kmen_karta,string", new object[] { "Z" });
            Zaznam(343, 501, 0, "typ_kmen_karta,string", new object[] { "Z" });
            Zaznam(210, 30, 300, "sklad,int", new object[] { 40 }, "cislo_objektu,int,cislo_radky,int,zdroj,int,pocet,decimal",
                new object[] { 31, 1, 500, 5m }, new object[] { 33, 2, 501, 1m });
            // The realisation reads the receipt on the document's side, the document's check on the other.
            Database.AddRelation(23008, 5, 0, 30);
            // The reverse relation from receipt 30 to document 5 is added besides the forward one.
            Database.AddRelation(23008, 30, 0, 5);
            // The document's item count is 1.
            Database.AddRows("select count(*) from lcs.wms_polozka_22 where wms_doklad=5", "pocet,int", new object[] { 1 });
            Database.AddRows("SELECT sum(pocet) FROM lcs.wms_polozka_22 WHERE wms_doklad=5 and podklad_polozka=31", "pocet,decimal", new object[] { 4m });

            Realizace(5);

            Assert.Equal(new[] { 31 }, Database.Load(210, 30).Entries.Rows.Cast<DataRow>().Select(r => (int)r["cislo_objektu"]));
            Assert.Contains("quantity 210:30 row 0 = 4", Database.Changes);
            // The info carries the document prefix and is not an error, so realisation continues.
            Assert.Contains("Info: [22264/22163/5] GatWMS022097 (2)", Host.Messages);
        }

        /// <summary>
        /// Base functions 22108 and 22117 only close the document, and 22117 also closes all its
        /// items with one update statement. Base 22122 finds open item 37 and throws, so document 7
        /// stays open.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_FamiliesThatOnlyCloseTheDocument_CloseItAndRefuseOpenItemsWhereTheyCheck()
        {
            Funkce(920, 22108);
            Funkce(921, 22117);
            Funkce(922, 22122);
            WmsDoklad(5, 920);
            WmsDoklad(6, 921);
            WmsDoklad(7, 922);
            // This query is served only for document 7, so only that run finds an open item.
            Database.AddRows("Select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where stav = 'Z' and wms_doklad = 7", "cislo_nonsubjektu,int", new object[] { 37 });

            Realizace(5);
            Realizace(6);
            Assert.Throws<NrsException>(() => Realizace(7));

            Assert.Equal(new object[] { "R", "R", "Z" }, new[] { Hlavicka(22264, 5).Rows[0]["stav"], Hlavicka(22264, 6).Rows[0]["stav"], Hlavicka(22264, 7).Rows[0]["stav"] });
            // The statement text is compared exactly, lower case and spacing included.
            Assert.Contains("update lcs.wms_polozka_22 set stav = 'R' where wms_doklad = 6", Database.Statements);
        }

        /// <summary>
        /// Plan item 36 planned 5, moved 4 and marked 1 as not found; 4 + 1 = 5, so the item and
        /// the document close.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_MtBaleniVydej_FinishesThePlanItemsCovered()
        {
            Funkce(923, 22109);
            WmsDoklad(5, 923);
            // pocet_real 4 matches pocet 4, and pocet_nenalezeno 1 makes up the rest of the plan.
            WmsPolozka(36, 5, "typ,string,zdroj,int,pocet_plan,decimal,pocet,decimal,pocet_real,decimal,pocet_nenalezeno,decimal", "P", 500, 5m, 4m, 4m, 1m);
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where typ ='P' and wms_doklad = 5", "cislo_nonsubjektu,int", new object[] { 36 });

            Realizace(5);

            Assert.Equal(new object[] { "R", "R" }, new[] { Hlavicka(22265, 36).Rows[0]["stav"], Hlavicka(22264, 5).Rows[0]["stav"] });
        }

        /// <summary>
        /// Request 170 asks for 2 packages of zdroj 500 to position 62. Breakdown 800 has 2
        /// available at position 60 in warehouse 40. Issue 171 is filled with 2 of 500 from 60 and
        /// posted, then a receipt onto 62 is posted, and the request gets stav "R".
        /// </summary>
        [Fact]
        public void RealizaceDokladu_CytenixVychystaniKanbanu_IssuesThePackagesToTheOtherWarehouseAndFinishesTheRequest()
        {
            Funkce(924, 22111);
            WmsDoklad(5, 924);
            Zaznam(151, 40, 0, "por_vydp,int", new object[] { 311 });
            Zaznam(22459, 170, 0, "umisteni_cil,int", new object[] { 62 }, "pocet_realizovano,int,pocet_baleni,int,zdroj,int", new object[] { 2, 2, 500 });
            Database.AddRows("LEFT OUTER JOIN lcs.uroven_baleni_22 ub ON ub.cislo_nonsubjektu = vs.cislo_vztaz_subjektu WHERE d.cislo_nonsubjektu = 5",
                "sklad,int,umisteni_2,int,sklad_2,int,wms_polozka,int,zdroj,int,pocet,int,podklad_polozka,int,uroven_baleni,int,ekk_stav,string,ekk_pozadavek,int",
                new object[] { 40, 62, 41, 35, 500, 2, 171, 180, "Z", 170 });
            // Stock is found by packaging: 2 units available in breakdown 800.
            Database.AddRows("FROM lcs.stav_sk_rozpad r JOIN lcs.uzivatelske_baleni_22 baleni", "rozpad,int,zdroj,int,sklad,int,pocet_disp,decimal", new object[] { 800, 500, 40, 2m });
            Database.AddRows("select * from lcs.stav_skladu_rozpad where cislo_nonsubjektu = @rozpad", "umisteni,int", new object[] { 60 });
            Database.AddRows("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =171", "cislo_objektu,int", new object[] { 172 });
            Database.AddRows("SELECT DISTINCT ekk.cislo_subjektu FROM lcs.ekk_pozadavek_22_polozka ekk", "cislo_subjektu,int", new object[] { 170 });

            Realizace(5);

            Assert.Equal(new object[] { 500, 2m, 60 }, new[] { Database.Load(211, 171).Entries.Rows[0]["zdroj"], Database.Load(211, 171).Entries.Rows[0]["pocet_jednotka"], Database.Load(211, 171).Entries.Rows[0]["umisteni"] });
            int prijemka = Database.Records.Single(r => r.ClassNumber == 210).RecordNumber;
            Assert.Equal(62, Database.Load(210, prijemka).Entries.Rows[0]["umisteni"]);
            // Only realizuj entries are compared, and the issue must be posted before the receipt.
            Assert.Equal(new[] { "realizuj 211:171", "realizuj 210:" + prijemka }, Database.Changes.Where(c => c.StartsWith("realizuj")));
            Assert.Equal("R", Hlavicka(22459, 170).Rows[0]["stav"]);
        }

        /// <summary>
        /// Both documents carry order 190 and user 7. Document 5 has poradac_pvnd 0, and document 6
        /// has folder 350 but no items; each throws with its own code.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_AutomobileVydejZbozi_RefusesADocumentWithoutItsOrderFolderOrItems()
        {
            Funkce(925, 22113);
            WmsDoklad(5, 925);
            WmsDoklad(6, 925);
            // The query rows differ only in poradac_pvnd: 0 for document 5 and 350 for document 6.
            Database.AddRows("left outer join lcs.subjekty s on s.cislo_subjektu = d.podklad where d.cislo_nonsubjektu = 5",
                "zakazka,int,uzivatel,int,osoba_prijemce,int,realizovat,string,poradac_pvnd,int,organizace,int,fakturovat,string,rada_zakazek,int", new object[] { 190, 7, null, "N", 0, null, "N", null });
            Database.AddRows("left outer join lcs.subjekty s on s.cislo_subjektu = d.podklad where d.cislo_nonsubjektu = 6",
                "zakazka,int,uzivatel,int,osoba_prijemce,int,realizovat,string,poradac_pvnd,int,organizace,int,fakturovat,string,rada_zakazek,int", new object[] { 190, 7, null, "N", 350, null, "N", null });

            Assert.Throws<NrsException>(() => Realizace(5));
            Assert.Throws<NrsException>(() => Realizace(6));

            Assert.Equal(new[] { "Error: [22264/22163/5] GatWMS022962", "Error: [22264/22163/6] GatWMS022963" }, Host.Messages);
        }

        /// <summary>
        /// The finding takes its name from string_1 "Hala A", inventory 95, round 1 and warehouse
        /// 40, with a line of 3 of zdroj 500; relation 23616 links it to document 5.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_APOInventura_WritesTheCountsAsFirstRoundFindings()
        {
            Funkce(926, 22116);
            WmsDoklad(5, 926, "podklad,int,string_1,string", 95, "Hala A");
            WmsPolozka(35, 5, "zdroj,int,pocet_jednotka,decimal,pocet,decimal,umisteni_1,int", 500, 3m, 3m, 60);
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = 5 order by poradi_1", "cislo_nonsubjektu,int", new object[] { 35 });

            Realizace(5);

            Database.StoredRecord nalez = Database.Records.Single(r => r.ClassNumber == 1351);
            // The round is 1 although document 5 sets no kolo column.
            Assert.Equal(new object[] { "Hala A", 95, 1, 40 }, new[] { nalez.Master.Rows[0]["nazev_subjektu"], nalez.Master.Rows[0]["inventura"], nalez.Master.Rows[0]["kolo_inventury"], nalez.Master.Rows[0]["sklad"] });
            Assert.Equal(new object[] { 500, 3m }, new[] { nalez.Entries.Rows[0]["zdroj"], nalez.Entries.Rows[0]["mnozstvi_nalezeno"] });
            Assert.Contains(Database.Relations, r => r.Relation == 23616 && r.Record == 5 && r.Related == nalez.RecordNumber);
        }

        /// <summary>
        /// Batch 190 holds 2 in breakdown 800 at position 60, and item 35 names the new batch 191
        /// with 2. A transfer takes 2 of 500 from batch 190 and puts them back on position 60 under
        /// batch 191. The old batch gets wms_procesni_stav 11 and the new one 3.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_IXVARIAPrebaleniPalety_MovesTheBatchOntoTheNewPalletsBatches()
        {
            Funkce(927, 22121);
            WmsDoklad(5, 927, "podklad,int", 190);
            Zaznam(161, 190, 0, "zdroj,int", new object[] { 500 });
            Zaznam(161, 191, 0, "zdroj,int", new object[] { 500 });
            Zaznam(151, 40, 0, "por_vnitroskl_prevodu,int", new object[] { 321 });
            Zaznam(816, 800, 0, "pocet_stav,decimal", new object[] { 0m });
            Database.AddRows("select cislo_nonsubjektu, vyrobni_sarze_rel, uz_id1, pocet from lcs.wms_polozka_22 where wms_doklad = 5", "cislo_nonsubjektu,int,vyrobni_sarze_rel,int,uz_id1,int,pocet,decimal",
                new object[] { 35, 191, 0, 2m });
            // Only breakdowns of batch 190 with stock above zero are read.
            Database.AddRows("select cislo_nonsubjektu, pocet_stav from lcs.stav_sk_rozpad where pocet_stav > 0 and sarze = 190", "cislo_nonsubjektu,int,pocet_stav,decimal", new object[] { 800, 2m });
            Database.AddRows("select * from lcs.stav_skladu_rozpad where cislo_nonsubjektu = @rozpad", "umisteni,int,sarze,int", new object[] { 60, 190 });

            Realizace(5);

            Database.StoredRecord prevod = Database.Records.Single(r => r.ClassNumber == 825);
            DataRow[] radky = prevod.Entries.Rows.Cast<DataRow>().ToArray();
            // Both lines stay on position 60; only the batch changes from 190 to 191.
            Assert.Equal(new object[] { 500, 2m, 190, 60, 191 }, new[] { radky[0]["zdroj"], radky[0]["pocet"], radky[0]["sarze"], radky[1]["umisteni"], radky[1]["sarze"] });
            // Both batch records are saved again with their new process states.
            Assert.Equal(new object[] { 11, 3 }, new[] { Hlavicka(161, 190).Rows[0]["wms_procesni_stav"], Hlavicka(161, 191).Rows[0]["wms_procesni_stav"] });
            Assert.Contains("realizuj 825:" + prevod.RecordNumber, Database.Changes);
        }

        [Fact]
        public void RealizaceDokladu_ValbelorVychystani_IssuesWhatWasPickedForTheOrderAndMarksItReady()
        {
            Funkce(928, 22125);
            WmsDoklad(5, 928);
            Zaznam(214, 200, 330, "stav_vychystani,string", new object[] { "200" }, "cislo_objektu,int,zdroj,int,pocet_jednotka,decimal", new object[] { 201, 500, 2m });
            Database.AddRelation(23008, 5, 0, 200);
            Database.AddRows("WHERE h.cislo_subjektu = 200 AND p.pocet_rezervace > 0",
                "cislo_subjektu,int,reference_subjektu,string,kompletni_vybaveni,string,stav_vychystani,string,cislo_objektu,int,sklad,int,cislo_radky_vychozi,int,cislo_radky,int",
                new object[] { 200, "OBJ1", "N", "200", 201, 40, 1, 1 });

            Realizace(5);

            Database.StoredRecord vydejka = Database.Records.Single(r => r.ClassNumber == 211);
            Assert.Equal(201, vydejka.Entries.Rows[0]["pohyb_polozka"]);
            // The state is a string and goes from "200" to "300".
            Assert.Equal("300", Hlavicka(214, 200).Rows[0]["stav_vychystani"]);
        }

        /// <summary>
        /// Finding 99 for inventory 95, round 2, warehouse 40 already exists. Item 35's count (4 of
        /// 500) is written as a line of 99 instead of a new finding, and relation 23616 links
        /// document 5 to 99.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_AutomobileInventura_WritesTheCountsIntoTheRoundsFindings()
        {
            Funkce(929, 22126);
            WmsDoklad(5, 929, "podklad,int,kolo,int", 95, 2);
            // The finding is stored before the run, so the job must reuse it.
            Zaznam(1351, 99, 0, "inventura,int,kolo_inventury,int,sklad,int", new object[] { 95, 2, 40 });
            WmsPolozka(35, 5, "zdroj,int,pocet_jednotka,decimal,pocet,decimal", 500, 4m, 4m);
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = 5 order by poradi_1", "cislo_nonsubjektu,int", new object[] { 35 });
            // The lookup matches inventory, warehouse and round together.
            Database.AddRows("where inh.inventura = 95 and inh.sklad = 40 and inh.kolo_inventury = 2", "cislo_subjektu,int", new object[] { 99 });

            Realizace(5);

            Assert.Equal(new object[] { 500, 4m }, new[] { Database.Load(1351, 99).Entries.Rows[0]["zdroj"], Database.Load(1351, 99).Entries.Rows[0]["mnozstvi_nalezeno"] });
            Assert.Contains(Database.Relations, r => r.Relation == 23616 && r.Record == 5 && r.Related == 99);
        }

        [Fact]
        public void RealizaceDokladu_IxrivoPripravaExpedice_SplitsTheIssueEntryByTheScannedBatches()
        {
            Funkce(930, 22128);
            WmsDoklad(5, 930, "podklad,int", 30);
            Zaznam(211, 30, 311, "sklad,int", new object[] { 40 }, "cislo_objektu,int,cislo_radky,int,zdroj,int,pocet,decimal", new object[] { 31, 1, 500, 10m });
            // uz_id1 is null on both items, and vyrobni_sarze_rel names the batch each quantity
            // belongs to.
            Database.AddRows("select cislo_nonsubjektu, vyrobni_sarze_rel, uz_id1, pocet from lcs.wms_polozka_22 where wms_doklad = 5 order by poradi_1",
                "cislo_nonsubjektu,int,vyrobni_sarze_rel,int,uz_id1,int,pocet,decimal", new object[] { 35, 191, null, 6m }, new object[] { 36, 192, null, 4m });

            Realizace(5);

            // The new row 1 gets 4 before row 0 is cut from 10 to 6, and that order is asserted.
            Assert.Equal(new[] { "quantity 211:30 row 1 = 4", "quantity 211:30 row 0 = 6" }, Database.Changes.Where(c => c.StartsWith("quantity")));
            Assert.Equal(new object[] { 191, 192, "30" }, new[] { Database.Load(211, 30).Entries.Rows[0]["vyrobni_cislo"], Database.Load(211, 30).Entries.Rows[1]["vyrobni_cislo"], Hlavicka(211, 30).Rows[0]["uzivatelsky_stav"] });
        }

        /// <summary>
        /// Dispatch 210 (class 22526, stav "14") is tied to document 5 by 23585, with shipment 122.
        /// It moves to stav "16". Document 6 has no shipment and throws.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_IxrivoExpedice_MarksTheDispatchSentAndRefusesADocumentWithoutShipments()
        {
            Funkce(931, 22129);
            WmsDoklad(5, 931);
            WmsDoklad(6, 931);
            // The dispatch state is a string, compared as text.
            Zaznam(22526, 210, 0, "stav,string", new object[] { "14" });
            Database.AddRelation(23122, 5, 0, 122);
            Database.AddRelation(23585, 5, 0, 210);

            Realizace(5);
            Assert.Throws<NrsException>(() => Realizace(6));

            // The dispatch state goes from "14" to "16".
            Assert.Equal("16", Hlavicka(22526, 210).Rows[0]["stav"]);
            Assert.Equal("Error: GatWMS022334", Host.Messages.Last());
        }

        /// <summary>
        /// The function has bez_objednavky=A. Open item 35, with integer_2 300 and string_1 PAL1,
        /// becomes one class 22351 record with reference PAL1 and primarni_obal 300. That record is
        /// stored on the item as uz_id1, and the item closes.
        /// </summary>
        [Fact]
        public void RealizaceDokladu_TorraDorPrijemScrapu_MakesAPalletOfEachPackage()
        {
            Funkce(932, 22136, "bez_objednavky=A");
            WmsDoklad(5, 932);
            WmsPolozka(35, 5, "zdroj,int,integer_2,int,string_1,string", 500, 300, "PAL1");
            // Only open items of document 5 are read.
            Database.AddRows("select cislo_nonsubjektu from lcs.wms_polozka_22 where stav ='Z' and wms_doklad = 5", "cislo_nonsubjektu,int", new object[] { 35 });

            Realizace(5);

            int paleta = Database.Records.Single(r => r.ClassNumber == 22351).RecordNumber;
            // string_1 becomes the pallet reference, and integer_2 the primary packaging.
            Assert.Equal(new object[] { "PAL1", 300 }, new[] { Hlavicka(22351, paleta).Rows[0]["reference_subjektu"], Hlavicka(22351, paleta).Rows[0]["primarni_obal"] });
            Assert.Equal(new object[] { paleta, "R" }, new[] { Hlavicka(22265, 35).Rows[0]["uz_id1"], Hlavicka(22265, 35).Rows[0]["stav"] });
        }
            /// <summary>
            /// A rapid move (base 22005) is saved as a new item: 2 of zdroj 500 from position 60
            /// (breakdown 800, 5 in stock) to 61 (breakdown 801, 0). The save posts a class 825
            /// transfer with mj_special 3 taken from the product, linked to the document by 22730.
            /// The item closes with rozpad 800, rozpad_2 801 and operator 7.
            /// </summary>
            [Fact]
        public void WmsPolozkaInst_ARapidMoveItemMovesItsQuantityByAnInternalTransferOnSave()
        {
            Funkce(933, 22005);
            WmsDoklad(5, 933);
            Zaznam(151, 40, 0, "por_vnitroskl_prevodu,int", new object[] { 321 });
            Zaznam(343, 500, 0, "merna_jednotka,int", new object[] { 3 });
            Database.AddRows("isnull(r.obchodni_pripad,0)=isnull(@obchodni_pripad,0) -- sklad=40, zdroj=500, umisteni=60", "rozpad,int,pocet_stav,decimal", new object[] { 800, 5m });
            Database.AddRows("isnull(r.obchodni_pripad,0)=isnull(@obchodni_pripad,0) -- sklad=40, zdroj=500, umisteni=61", "rozpad,int,pocet_stav,decimal", new object[] { 801, 0m });

            // The instance is of class 22265 in folder 22164, like the items the helpers store.
            NrsInstance polozka = NrsInstance.GetInstance(22265, 22164);
            // Reset starts a new empty record before relations are set on master row 0.
            polozka.Reset();
            polozka.DataContainer.SetRelation(polozka.Master, 0, "wms_doklad", 5);
            polozka.DataContainer.SetRelation(polozka.Master, 0, "zdroj", 500);
            polozka.DataContainer.SetRelation(polozka.Master, 0, "umisteni_1", 60);
            polozka.DataContainer.SetRelation(polozka.Master, 0, "umisteni_2", 61);
            polozka.DataContainer.SetItem(polozka.Master, 0, "pocet", 2m);
            // Update runs the save, and the save itself creates and posts the transfer.
            polozka.Update();

            Database.StoredRecord prevod = Database.Records.Single(r => r.ClassNumber == 825);
            DataRow[] radky = prevod.Entries.Rows.Cast<DataRow>().ToArray();
            // Values are compared as strings, so decimal and int storage give the same text.
            Assert.Equal(new[] { "500", "2", "3", "60", "61" }, new[] { radky[0]["zdroj"], radky[0]["pocet"], radky[0]["mj_special"], radky[0]["umisteni"], radky[1]["umisteni"] }.Select(v => v.ToString()));
            Assert.Contains(Database.Relations, r => r.Relation == 22730 && r.Record == 5 && r.Related == prevod.RecordNumber);
            // The operator comes from document 5, since the item was given none.
            Assert.Equal(new object[] { "R", 800, 801, 7 }, new[] { Hlavicka(22265, polozka.RecordNumber).Rows[0]["stav"], Hlavicka(22265, polozka.RecordNumber).Rows[0]["rozpad"], Hlavicka(22265, polozka.RecordNumber).Rows[0]["rozpad_2"], Hlavicka(22265, polozka.RecordNumber).Rows[0]["operator"] });
            Assert.Contains("realizuj 825:" + prevod.RecordNumber, Database.Changes);
        }

        [Fact]
        public void WmsDokladInst_AktualizacePlanu_WarnsWhenOtherOpenTasksTakeTheStockOfThePosition()
        {
            Funkce(907, 22010, "planovat_podle_dimenze=S");
            WmsDoklad(5, 907, "podklad,int,umisteni_2,int", 30, 62);
            Zaznam(343, 500, 0, "typ_kmen_karta,string", new object[] { "Z" });
            Zaznam(211, 30, 311, "sklad,int", new object[] { 40 }, "cislo_objektu,int,cislo_radky,int,zdroj,int,sklad,int,pocet,decimal,jednotka,int,umisteni,int", new object[] { 31, 1, 500, 40, 5m, 3, 60 });
            Database.AddRows("select * from lcs.stav_skladu where zdroj = @zdroj and sklad = @sklad", "sled_umisteni,string", new object[] { "A" });
            Database.AddRows("isnull(r.obchodni_pripad,0)=isnull(@obchodni_pripad,0) -- sklad=40, zdroj=500", "rozpad,int,pocet_stav,decimal", new object[] { 800, 6m });
            // The sum of open plan items on the breakdown is 4.
            Database.AddRows("from lcs.wms_polozka_22 p where p.typ='P' and p.stav='Z' and p.rozpad=@rozpad", "pocet,decimal", new object[] { 4m });

            NrsCowley cowley = Host.Call(22264, "AktualizacePlanuWms", new[] { 5 }, null, null, 22163);

            DataRow ukol = Hlavicka(22265, Assert.Single(cowley.ResultSet)).Rows[0];
            Assert.Equal(new object[] { "P", 5m, 60, 62, 800 }, new[] { ukol["typ"], ukol["pocet_plan"], ukol["umisteni_1"], ukol["umisteni_2"], ukol["rozpad"] });
            // The warning carries the issue's prefix [211/311/30], not the document's.
            Assert.Contains("Warning: [211/311/30] GatWMS022352 (1)", Host.Messages);
        }
            /// <summary>
            /// Plan 20 and transfer 25 both move 3 from 60 to 61, linked by 22683. Saving 25 with 3
            /// sets pocet and pocet_real 3 on plan 20 and closes 25. It also makes a transfer of 3
            /// onto position 61.
            /// </summary>
            [Fact]
        public void WmsPolozkaInst_ATransferItemOfAPlanMovesItsQuantityAndCountsItOnThePlan()
        {
            Funkce(907, 22010);
            WmsDoklad(5, 907);
            Zaznam(151, 40, 0, "por_vnitroskl_prevodu,int", new object[] { 321 });
            WmsPolozka(20, 5, "typ,string,zdroj,int,pocet_plan,decimal,umisteni_1,int,umisteni_2,int", "P", 500, 3m, 60, 61);
            WmsPolozka(25, 5, "typ,string,zdroj,int,pocet_plan,decimal,umisteni_1,int,umisteni_2,int", "T", 500, 3m, 60, 61);
            // The relation from plan 20 to transfer 25 is how the save finds which plan to count
            // on.
            Database.AddRelation(22683, 20, 0, 25);
            Database.AddRows("isnull(r.obchodni_pripad,0)=isnull(@obchodni_pripad,0) -- sklad=40, zdroj=500, umisteni=60", "rozpad,int,pocet_stav,decimal", new object[] { 800, 5m });

            NrsInstance presun = NrsInstance.GetInstance(22265, 22164);
            presun.Retrieve(25);
            presun.DataContainer.SetItem(presun.Master, 0, "pocet", 3m);
            presun.Update();

            // Both plan counters become the transfer's 3.
            Assert.Equal(new object[] { 3m, 3m }, new[] { Hlavicka(22265, 20).Rows[0]["pocet"], Hlavicka(22265, 20).Rows[0]["pocet_real"] });
            Assert.Equal("R", Hlavicka(22265, 25).Rows[0]["stav"]);
            Database.StoredRecord prevod = Database.Records.Single(r => r.ClassNumber == 825);
            Assert.Equal(new object[] { 3m, 61 }, new[] { prevod.Entries.Rows[0]["pocet"], prevod.Entries.Rows[1]["umisteni"] });
        }
            /// <summary>
            /// The function has polozkova_realizace=A. Saving item 35 with 4, where closed items
            /// plus this one sum to 4, writes 4 onto row 0 of receipt 30. It also updates the
            /// receipt and closes the item.
            /// </summary>
            [Fact]
        public void WmsPolozkaInst_AReceiptItemRealisedItemByItemSetsItsQuantityOnTheReceiptLine()
        {
            Funkce(934, 22001, "polozkova_realizace=A");
            WmsDoklad(5, 934, "podklad,int", 30);
            Zaznam(210, 30, 300, "sklad,int", new object[] { 40 }, "cislo_objektu,int,cislo_radky,int,zdroj,int,pocet,decimal", new object[] { 31, 1, 500, 5m });
            WmsPolozka(35, 5, "zdroj,int,podklad_polozka,int", 500, 31);
            // The sum counts closed items of the line plus the item being saved: here 4.
            Database.AddRows("select isnull(sum(pocet),0) from lcs.wms_polozka_22 where podklad_polozka = @podklad_polozka and (stav = 'R' or cislo_nonsubjektu = @polozka)", "pocet,decimal", new object[] { 4m });
            // The item's pairing to the receipt line it takes.
            Database.AddRows("FROM lcs.sk_polozka p LEFT OUTER JOIN lcs.wms_polozka_22 wp on wp.podklad_polozka=p.cislo_objektu and wp.wms_doklad= 5", "objekt,int,zbyva_1,decimal,zbyva_2,decimal", new object[] { 31, 5m, 0m });

            NrsInstance polozka = NrsInstance.GetInstance(22265, 22164);
            polozka.Retrieve(35);
            polozka.DataContainer.SetItem(polozka.Master, 0, "pocet", 4m);
            polozka.Update();

            // Exactly one quantity change must be recorded: row 0 of receipt 30 set to 4.
            Assert.Equal(new[] { "quantity 210:30 row 0 = 4" }, Database.Changes.Where(c => c.StartsWith("quantity")));
            Assert.Contains("update 210:30", Database.Changes);
            Assert.Equal("R", Hlavicka(22265, 35).Rows[0]["stav"]);
        }
    }
}
