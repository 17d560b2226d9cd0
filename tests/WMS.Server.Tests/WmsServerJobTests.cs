/*
 * Tests that drive server jobs through the static Host and Database, which each constructor resets
 * and seeds with rows tied to fragments of the SQL the job sends. A test builds a request, either
 * an XML run through ServiceGateServer.Process or a direct Host.Call or store method, and then
 * checks the answer, the logged messages or the stored record. The assembly-wide switch turning
 * off parallel tests is needed because every test shares that static state, so running them at
 * once would mix one test's rows with another's.
 */
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;
using XmlCommunicator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WMS.Server.Tests
{
    /// <summary>012's jobs through the host stand-in, loaded with 012's registration file.</summary>
    public class WmsServerJobTests
    {
        /// <summary>
        /// Loads the assembly holding GetDataCwl into the Host and resets it, so each test starts
        /// without the rows or records of the one before. The module configuration row gives values
        /// only for its first three columns: an empty mask, 100 and "N".
        /// </summary>
        public WmsServerJobTests()
        {
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            Host.Reset();
            // The module configuration: the server's WmsConfig store and the client's wms_config both read it.
            Database.AddRows("from lcs.wms_modul_config_22", "maska_reference_zony,string,nactene_radky,int,online_inventura,string,oznamovat_zmeny_skladu,string,wms_ukoly,string,"
                + "inventurni_mez,decimal,umisteni_nenalezeno,int,inventura_funkce_1,int,inventura_funkce_2,int,inventura_funkce_3,int,inventura_filtr_2,int,inventura_filtr_3,int,"
                + "interval_zprav_wms,int,sablona_zprav_wms,int,rychle_potvrzovani,string,zamek_ceny,string,podpora_kardex,string,skryvat_kardex_police,string,simulace_kardex,string,"
                + "prihlasovat_kardex_veze,string,kardex_dual_tray,string,sady_vc_od,int,poradac_sarzi,int,poradac_vyrobnich_cisel,int,castecna_shoda_retezcu,string", new object[] { "", 100, "N" });
        }

        [Fact]
        public void GetData_AnswersTheLoginsUserinfo()
        {
            // This row answers the user lookup for login "jan" with an empty domain, so the job's
            // query must contain exactly this filter.
            Database.AddRows("where u.login = 'jan' and isnull(u.domena, '') = ''", "userid,int,username,string,modul,int,modul_nazev,string,sklad,int,sklad_refer,string",
                new object[] { 7, "Jan Novák", 30, "Sklad WMS", 40, "S01" });
            // The client's FLogin: Retrieve("userinfo") with login and domain in the user data "params".
            DataTable parameters = new DataTable("params");
            parameters.Columns.Add("login", typeof(string));
            parameters.Columns.Add("domain", typeof(string));
            parameters.Rows.Add("jan", "");
            // The request carries the code "userinfo" with sklad and userid set to "0", and the
            // login and domain travel in the "params" table of the user data.
            XMLRunArgs args = new XMLRunArgs(22684, 22264) { Parametry = { { "code", "userinfo" }, { "sklad", "0" }, { "userid", "0" } }, UserData = { parameters } };

            // The request is serialized to XML, processed, and the reply is parsed back, as a
            // client would receive it.
            XmlResult result = new XmlResult(ServiceGateServer.Process(new XmlRun(args).GetXML()));

            Assert.Equal(XmlResult.ResultState.SUCCESS, result.STATE);
            DataRow row = Assert.Single(result.OutputParams.Rows.Cast<DataRow>());
            // Each value is compared through ToString, so the test holds whatever type the output
            // columns carry.
            Assert.Equal(new object[] { "7", "Jan Novák", "30", "Sklad WMS", "40", "S01" },
                new[] { row["userid"], row["username"], row["modul"], row["modul_nazev"], row["sklad"], row["sklad_refer"] }.Select(v => v.ToString()).ToArray());
        }

        [Fact]
        public void WmsSkladKardex_KnowsOnlyAWarehouseWithATower()
        {
            // Warehouse 40 gets a tower row (90), while 999 matches no fragment, so Exists depends
            // only on finding such a row.
            Database.AddRows("and m.sklad = 40", "kardex_vez,int", new object[] { 90 });

            Assert.True(Noris.Cyvelin.WMS.Stores.WmsSkladKardex.Exists(40));
            Assert.False(Noris.Cyvelin.WMS.Stores.WmsSkladKardex.Exists(999));
        }

        [Fact]
        public void RealizaceDokladu_RefusesADocumentWithUnfinishedItems()
        {
            // Function 900 resolves to the standard function 22010 with empty parameters.
            Database.AddRows("from lcs.wms_funkce_22 f join lcs.wms_funkce_standard_22 s on s.cislo_nonsubjektu = f.standardni_funkce where f.cislo_subjektu = 900",
                "std_fce,int,base_fce,int,parametry,string", new object[] { 22010, 22010, "" });
            // Item 77 is the unfinished item: its type is not 'p' and its state is not 'r'.
            Database.AddRows("where typ <> 'p' and stav <> 'r' and wms_doklad = 5", "cislo_nonsubjektu,int", new object[] { 77 });
            Datastore master = Datastore.CreateDatastore("wms_funkce,int,stav,string,podklad,int");
            master.TableName = "master";
            master.Rows.Add(900, "N", 0);
            Database.Save(22264, 5, 22163, master, null, false);

            // Realization of document 5 must fail, and the two checks below show that the refusal
            // is logged with the class, folder and record prefix and that the master state stays
            // "N".
            Assert.Throws<NrsException>(() => Host.Call(22264, "RealizaceDokladu", new[] { 5 }, null, null, 22163));

            Assert.Contains("Error: [22264/22163/5] GatWMS022110", Host.Messages);
            Assert.Equal("N", Database.Load(22264, 5).Master.Rows[0]["stav"]);
        }
    }
}
