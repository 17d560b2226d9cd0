using System.Linq;
using System.Xml.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;

namespace WMS.Server.Tests
{
    /// <summary>
    /// 012's Swift terminal forms through WmsClientRequestCwl.WmsClientRequest as the terminal calls it: sign-on
    /// (FModul), the menu button of a function, then the form's first step.
    /// </summary>
    public class SwiftFormTests
    {
        public SwiftFormTests()
        {
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            Host.Reset();
            Noris.Current.Session.UserData.Remove("SwiftForms");
            Database.AddRows("from lcs.wms_modul_config_22", "maska_reference_zony,string,nactene_radky,int,online_inventura,string,oznamovat_zmeny_skladu,string,wms_ukoly,string,"
                + "inventurni_mez,decimal,umisteni_nenalezeno,int,inventura_funkce_1,int,inventura_funkce_2,int,inventura_funkce_3,int,inventura_filtr_2,int,inventura_filtr_3,int,"
                + "interval_zprav_wms,int,sablona_zprav_wms,int,rychle_potvrzovani,string,zamek_ceny,string,podpora_kardex,string,skryvat_kardex_police,string,simulace_kardex,string,"
                + "prihlasovat_kardex_veze,string,kardex_dual_tray,string,sady_vc_od,int,poradac_sarzi,int,poradac_vyrobnich_cisel,int,castecna_shoda_retezcu,string", new object[] { "", 100, "N" });
            Database.AddRows("where u.login = 'jan'", "userid,int,username,string,modul,int,sklad,int", new object[] { 7, "Jan Novák", 30, 40 });
        }

        /// <summary>One terminal request; the top form that comes back.</summary>
        private static XElement Send(string eventType, string objectId, string code = null, params string[] values)
        {
            Datastore input = Datastore.CreateDatastore("CID,int,event_type,string,event_object_id,string,code_value,string,code_type,string,hotkey,string");
            input.TableName = "inputParams";
            input.Rows.Add(1, eventType, objectId, code, "CODE128", code);
            Datastore formValues = Datastore.CreateDatastore("object_id,string,text,string");
            formValues.TableName = "formValues";
            for (int i = 0; i + 1 < values.Length; i += 2)
                formValues.Rows.Add(values[i], values[i + 1]);
            return Form(Host.Call("WmsClientRequestCwl", "WmsClientRequest", null, null, new[] { input, formValues }));
        }

        private static XElement Form(NrsCowley cowley) => XElement.Parse(cowley.OutputParams.GetItemString(0, "form"));

        /// <summary>Signs on and opens WMS function funkce (standard function stdFce, parameters as XML) from FModul's menu.</summary>
        private static XElement Open(int funkce, int stdFce, string parametry = "<p><x>0</x></p>", string nazev = "Funkce")
        {
            Database.AddRows("from lcs.wms_modul_22_polozka p", "funkce,int,funkce_nazev,string,hotkey,string,zobrazit_v_menu,string,zobrazit_na_sklade,string",
                new object[] { funkce, nazev, "", "A", "A" });
            Database.AddRows("s on s.cislo_nonsubjektu = f.standardni_funkce where f.cislo_subjektu = " + funkce, "std_fce,int,base_fce,int,parametry,string", new object[] { stdFce, stdFce, parametry });
            Database.AddRows("on cjn.subjekt_cij = f.cislo_subjektu where f.cislo_subjektu = " + funkce, "nazev,string,standardni_funkce,int,parametry,string",
                new object[] { nazev, stdFce, parametry });
            Datastore logon = Datastore.CreateDatastore("login,string,domain,string");
            logon.TableName = "inputParams";
            logon.Rows.Add("jan", "");
            XElement menu = Form(Host.Call("WmsClientRequestCwl", "WmsClientRequest", null, null, new[] { logon }));
            Assert.Equal(nazev, menu.Descendants("Button").Single(b => (string)b.Attribute("ID") == "FCE_" + funkce).Attribute("Label").Value);
            return Send("button_clicked", "FCE_" + funkce);
        }

        private static string Attr(XElement form, string id, string attribute) =>
            (string)form.Descendants().Single(e => (string)e.Attribute("ID") == id).Attribute(attribute);

        [Fact]
        public void F22004_ScannedPositionIsShownInItsInfoTab()
        {
            Database.AddRows("isnull(m.reference_subjektu,'') ='p-01'", "cislo_subjektu,int,pozice,string", new object[] { 501, "P-01" });
            Database.AddRows("select select_0 from lcs.wms_funkce_22", "select_0,string", new object[] { "select nazev_subjektu as nazev from lcs.misto where cislo_subjektu = :misto" });
            Database.AddRows("select nazev_subjektu as nazev from lcs.misto where cislo_subjektu = 501", "nazev,string", new object[] { "Regál 1" });
            Assert.Equal("input_box", (string)Open(22004, 22004, nazev: "Pozice").Attribute("FocusedObject"));

            XElement form = Send("code_scanned", "input_box", "P-01");

            Assert.Equal("Pozice: P-01", (string)form.Attribute("Title"));
            Assert.Contains("Regál 1", Attr(form, "html_0", "Content"));
        }
    }
}
