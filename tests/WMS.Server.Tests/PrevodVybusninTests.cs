/*
 * Runs the Převod výbušnin functions on the in-memory host and database and checks the documents
 * they create. Each test starts from the constructor's shared state: two labels of goods 500 in
 * warehouse 40, each with 3 available units on its own breakdown and place. Call packs the
 * screen's Master and Entries tables and invokes a function by number. The tests then read back
 * the stored records, the recorded statements and the realize entries in Database.Changes.
 */
using System.Collections.Generic;
using System.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;

namespace WMS.Server.Tests
{
    /// <summary>
    /// The functions Převod výbušnin (016 F22105) calls by number: the labels L-1 (breakdown 801 on place 51) and
    /// L-2 (802 on place 52) of goods 500 in warehouse 40.
    /// </summary>
    public class PrevodVybusninTests
    {
        public PrevodVybusninTests()
        {
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            // Host and Database are used through static members, and xUnit builds a new instance
            // per test, so state left by an earlier test is cleared here before this one seeds its
            // own.
            Host.Reset();
            // Goods record 500 carries merna_jednotka 60; it is the zdroj that both label rows
            // below point to.
            Database.Store(343, 500, 0, new Dictionary<string, object> { ["merna_jednotka"] = 60 });
            foreach (var (stitek, rozpad, misto) in new[] { ("L-1", 801, 51), ("L-2", 802, 52) })
            {
                // Each label's rows are keyed by the query text plus its parameter value after --,
                // so L-1 and L-2 get only their own breakdown. The @sklad = 0 branch lets the
                // lookup match a label in any warehouse.
                Database.AddRows("uroven.identifikator = @identifikator and (@sklad = 0 or r.sklad = @sklad) -- identifikator='" + stitek + "'",
                    "cislo_nonsubjektu,int,sklad,int,zdroj,int,pocet_disp,decimal", new object[] { rozpad, 40, 500, 3m });
                // uz_id1 is the breakdown number plus 100, so 901 for L-1 and 902 for L-2. Both
                // share batch 900, which the FIFO test finds in the excluded-ids statement.
                Database.AddRows("FROM lcs.stav_sk_rozpad WHERE cislo_nonsubjektu = @rozpad -- rozpad=" + rozpad, "pocet_disp,decimal,sarze,int,uz_id1,int", new object[] { 3m, 900, rozpad + 100 });
                // Current place of the breakdown: 51 or 52, the umisteni values the created
                // entries are checked against.
                Database.AddRows("from lcs.stav_skladu_rozpad where cislo_nonsubjektu = @rozpad -- rozpad=" + rozpad, "umisteni,int", new object[] { misto });
            }
        }

        /// <summary>The user data the screen sends: Master with the values given, Entries with the labels.</summary>
        private static NrsCowley Call(int funkce, string master, object[] values, params string[] stitky)
        {
            Datastore m = Datastore.CreateDatastore(master), e = Datastore.CreateDatastore("identifikator,string");
            m.TableName = "Master";
            e.TableName = "Entries";
            // The values must follow the column order of master, e.g. sklad then umisteni2.
            m.Rows.Add(values);
            foreach (string stitek in stitky) e.Rows.Add(stitek);
            return Host.Call(funkce, userData: new[] { m, e });
        }

        [Fact]
        public void PrevodDleIdentifikatoru_MovesTheLabelsNotOnTheGoodsDefaultPositionThere()
        {
            // Warehouse 40 gets por_vnitroskl_prevodu 2301, and goods 500's default position there
            // is 52, the place of L-2.
            Database.Store(151, 40, 0, new Dictionary<string, object> { ["por_vnitroskl_prevodu"] = 2301 });
            Database.AddRows("where kks.cislo_subjektu = 500 and m.sklad = 40", "pozice,int", new object[] { 52 });

            Call(23151, "sklad,int,umisteni2,int", new object[] { 40, 0 }, "L-1", "L-2");

            // Exactly one class 825 record must come out. Its entries keep the source places 51
            // and 52 in label order, and the first carries the full 3 units of its breakdown.
            Database.StoredRecord prevod = Database.Records.Single(r => r.ClassNumber == 825);
            Assert.Equal(new object[] { 51, 52 }, prevod.Entries.Rows.Cast<System.Data.DataRow>().Select(r => r["umisteni"]));
            Assert.Equal(3m, prevod.Entries.Rows[0]["pocet"]);
            // The created record must also have been realized, logged as realizuj plus its class
            // and record number.
            Assert.Contains("realizuj 825:" + prevod.RecordNumber, Database.Changes);
        }

        [Fact]
        public void PrevodDoVyrobyDleIdentifikatoru_TransfersTheLabelsToTheWarehouseOfTheProductionUnit()
        {
            // Production unit 70 resolves to warehouse 42, the target of the transfer.
            Database.AddRows("SELECT cislo_subjektu FROM lcs.sk_sklad WHERE utvar = @utvar -- utvar=70", "cislo_subjektu,int", new object[] { 42 });

            Call(23153, "utvar,int", new object[] { 70 }, "L-1", "L-2");

            Database.StoredRecord vydejka = Database.Records.Single(r => r.ClassNumber == 211), prijemka = Database.Records.Single(r => r.ClassNumber == 210);
            // The issue goes from the labels' warehouse 40 to 42 with one entry per label from 51
            // and 52, and the matching receipt holds both labels as well.
            Assert.Equal(new object[] { 40, 42 }, new[] { vydejka.Master.Rows[0]["sklad"], vydejka.Master.Rows[0]["sklad2"] });
            Assert.Equal(new object[] { 51, 52 }, vydejka.Entries.Rows.Cast<System.Data.DataRow>().Select(r => r["umisteni"]));
            Assert.Equal(2, prijemka.Entries.Rows.Count);
            Assert.Contains("realizuj 211:" + vydejka.RecordNumber, Database.Changes);
            Assert.Contains("realizuj 210:" + prijemka.RecordNumber, Database.Changes);
        }

        [Fact]
        public void MeziskladovyPrevodDleIdentifikatoru_WithNoLabelsListedMakesNoDocument()
        {
            Datastore master = Datastore.CreateDatastore("sklad,int,umisteni2,int");
            master.TableName = "Master";
            master.Rows.Add(40, 62);

            // Only the Master table is passed, so the function has no labels to move.
            Host.Call(23152, userData: new[] { master });

            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 211);
        }

        [Fact]
        public void NavrhVydejuNaPrevodDoVyrobyInformace_NamesOlderBatchesWhereTheWarehouseChecksFifo()
        {
            // kontrola_fifo_pri_vydeji A turns on the FIFO check for warehouse 40, and the
            // older-batch query answers S-0.
            Database.Store(151, 40, 0, new Dictionary<string, object> { ["kontrola_fifo_pri_vydeji"] = "A" });
            Database.AddRows("JOIN lcs.vyrobni_cislo a ON a.cislo_subjektu = @sarze", "reference_subjektu,string", new object[] { "S-0" });

            // The function's answer comes back as the message item of the output parameters.
            string zprava = Call(23154, "sklad,int,umisteni2,int", new object[] { 40, 0 }, "L-1", "L-2").OutputParams.GetItemString(0, "message");

            Assert.StartsWith("GatWMS023112", zprava);
            Assert.Contains("S-0", zprava);
            // The older-batch query leaves out the labels' own uz_id values 901 and 902 (breakdown
            // plus 100) and is bound to batch 900.
            Assert.Contains(Database.Statements, s => s.Contains("NOT IN (@uzid)") && s.Contains("uzid='901,902'") && s.Contains("sarze=900"));
        }
    }
}
