/*
 * Drives terminal forms on the server through Host.Call of WmsClientRequestCwl.WmsClientRequest,
 * with rows for each query stubbed in Database beforehand. The constructor clears the host, the
 * stores and the "SwiftForms" session entry, then registers module configuration and a user, so
 * each test starts from the same state. Open registers a function's menu item and configuration,
 * signs on to get the FModul menu, checks the function's button and presses it. Send then plays
 * later terminal events against the form that is current, and Form and Attr read the returned form
 * XML. The tests assert the title, focus and contents of the forms that come back.
 */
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
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one; clearing the
        /// host, the stores and the session's "SwiftForms" entry leaves nothing behind from an
        /// earlier test.
        /// </summary>
        public SwiftFormTests()
        {
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            Host.Reset();
            Noris.Stores.Manager.Clear();
            Noris.Current.Session.UserData.Remove("SwiftForms");
            // Each row is registered against a fragment of query text, with columns listed as
            // name,type pairs and the array giving one row in that order; here only
            // maska_reference_zony (""), nactene_radky (100) and online_inventura ("N") get
            // values.
            Database.AddRows("from lcs.wms_modul_config_22", "maska_reference_zony,string,nactene_radky,int,online_inventura,string,oznamovat_zmeny_skladu,string,wms_ukoly,string,"
                + "inventurni_mez,decimal,umisteni_nenalezeno,int,inventura_funkce_1,int,inventura_funkce_2,int,inventura_funkce_3,int,inventura_filtr_2,int,inventura_filtr_3,int,"
                + "interval_zprav_wms,int,sablona_zprav_wms,int,rychle_potvrzovani,string,zamek_ceny,string,podpora_kardex,string,skryvat_kardex_police,string,simulace_kardex,string,"
                + "prihlasovat_kardex_veze,string,kardex_dual_tray,string,sady_vc_od,int,poradac_sarzi,int,poradac_vyrobnich_cisel,int,castecna_shoda_retezcu,string", new object[] { "", 100, "N" });
            // The sign-on in Open sends the login this row matches, and the row answers with
            // userid 7, modul 30 and sklad 40.
            Database.AddRows("where u.login = 'jan'", "userid,int,username,string,modul,int,sklad,int", new object[] { 7, "Jan Novák", 30, 40 });
        }

        /// <summary>One terminal request; the top form that comes back.</summary>
        internal static XElement Send(string eventType, string objectId, string code = null, params string[] values)
        {
            // CID is always 1 and code_type always CODE128.
            Datastore input = Datastore.CreateDatastore("CID,int,event_type,string,event_object_id,string,code_value,string,code_type,string,hotkey,string,row_value,string");
            input.TableName = "inputParams";
            // The code goes into code_value, hotkey and row_value alike, so one argument serves a
            // scan, a hotkey press or a row selection; for plain button or close events it stays
            // null.
            input.Rows.Add(1, eventType, objectId, code, "CODE128", code, code);
            Datastore formValues = Datastore.CreateDatastore("object_id,string,text,string");
            formValues.TableName = "formValues";
            // values are read as object_id/text pairs, and an odd last value has no partner and is
            // dropped; for example ("qty", "5", "x") adds one row, qty = 5.
            for (int i = 0; i + 1 < values.Length; i += 2)
                formValues.Rows.Add(values[i], values[i + 1]);
            // Both tables go out in one call, and the form in the answer is parsed and returned.
            return Form(Host.Call("WmsClientRequestCwl", "WmsClientRequest", null, null, new[] { input, formValues }));
        }

        /// <summary>
        /// Reads the "form" string from the first output row; XElement.Parse throws if that string
        /// is not well-formed XML.
        /// </summary>
        internal static XElement Form(NrsCowley cowley) => XElement.Parse(cowley.OutputParams.GetItemString(0, "form"));

        /// <summary>Signs on and opens WMS function funkce (standard function stdFce, parameters as XML) from FModul's menu.</summary>
        internal static XElement Open(int funkce, int stdFce, string parametry = "<p><x>0</x></p>", string nazev = "Funkce")
        {
            // Registers the menu entry, shown in the menu and on the warehouse (both "A") with no
            // hotkey, then the standard-function row and the function's own row, both carrying
            // parametry and keyed by funkce in their query fragments.
            Database.AddRows("from lcs.wms_modul_22_polozka p", "funkce,int,funkce_nazev,string,hotkey,string,zobrazit_v_menu,string,zobrazit_na_sklade,string",
                new object[] { funkce, nazev, "", "A", "A" });
            Database.AddRows("s on s.cislo_nonsubjektu = f.standardni_funkce where f.cislo_subjektu = " + funkce, "std_fce,int,base_fce,int,parametry,string", new object[] { stdFce, stdFce, parametry });
            Database.AddRows("on cjn.subjekt_cij = f.cislo_subjektu where f.cislo_subjektu = " + funkce, "nazev,string,standardni_funkce,int,parametry,string",
                new object[] { nazev, stdFce, parametry });
            // Sign-on sends only inputParams with the login and no formValues; the answer is the
            // FModul menu.
            Datastore logon = Datastore.CreateDatastore("login,string,domain,string");
            logon.TableName = "inputParams";
            logon.Rows.Add("jan", "");
            XElement menu = Form(Host.Call("WmsClientRequestCwl", "WmsClientRequest", null, null, new[] { logon }));
            // Single throws unless exactly one button has the ID FCE_<funkce>, so a missing or
            // duplicated menu entry fails here, before the label is checked.
            Assert.Equal(nazev, menu.Descendants("Button").Single(b => (string)b.Attribute("ID") == "FCE_" + funkce).Attribute("Label").Value);
            // Pressing the button is an ordinary Send, so the caller gets the function's first
            // form.
            return Send("button_clicked", "FCE_" + funkce);
        }

        /// <summary>
        /// Single throws unless exactly one element has this ID; a missing attribute yields null
        /// instead of throwing.
        /// </summary>
        internal static string Attr(XElement form, string id, string attribute) =>
            (string)form.Descendants().Single(e => (string)e.Attribute("ID") == id).Attribute(attribute);

        /// <summary>
        /// Each registered form opens from FModul's menu: its own screen, or the selection of what it works on (a source
        /// document, position, order …) when its code asks for one first. Forms that list a source document by
        /// a configured select get one (select_podklad).
        /// </summary>
        [Theory]
        [InlineData(22001, false, "GatWMS022772 (0)")]
        [InlineData(22002, false, "GatWMS022772 (0)")]
        [InlineData(22003, true, "Funkce")]
        [InlineData(22004, false, "Funkce")]
        [InlineData(22005, false, "Funkce")]
        [InlineData(22006, false, "GatWMS022757 (0)")]
        [InlineData(22007, false, "GatWMS022772 (0)")]
        [InlineData(22008, false, "GatWMS022783 (0)")]
        [InlineData(22009, false, "GatWMS022772 (0)")]
        [InlineData(22010, false, "GatWMS022772 (0)")]
        [InlineData(22012, true, "GatWMS022786 (0)")]
        [InlineData(22013, true, "GatWMS022786 (0)")]
        [InlineData(22014, true, "Funkce")]
        [InlineData(22015, false, "GatWMS022783 (0)")]
        [InlineData(22020, false, "GatWMS023066 (0)")]
        [InlineData(22021, false, "Funkce")]
        [InlineData(22022, true, "Funkce")]
        [InlineData(22023, false, "GatWMS022737 (0)")]
        [InlineData(22025, false, "Funkce")]
        [InlineData(22027, false, "Funkce")]
        [InlineData(22028, false, "GatWMS022772 (0)")]
        [InlineData(22030, false, "GatWMS023065 (0)")]
        [InlineData(22031, false, "Funkce")]
        [InlineData(22032, false, "GatWMS022772 (0)")]
        [InlineData(22033, true, "Funkce")]
        [InlineData(22034, false, "Výběr implicitního umístění (0)")]
        [InlineData(22035, false, "Výběr expedice (0)")]
        [InlineData(22036, false, "Funkce")]
        [InlineData(22101, false, "Výběr dokladů (0)")]
        [InlineData(22102, false, "GatWMS022772 (0)")]
        [InlineData(22103, false, "Funkce")]
        [InlineData(22104, false, "GatWMS022786 (0)")]
        [InlineData(22105, false, "Funkce")]
        [InlineData(22108, false, "Funkce")]
        [InlineData(22111, false, "GatWMS023097 (0)")]
        [InlineData(22112, false, "Funkce")]
        [InlineData(22113, false, "GatWMS022778 (0)")]
        [InlineData(22114, false, "GatWMS023119 (0)")]
        [InlineData(22115, false, "Vychystání")]
        [InlineData(22116, false, "Výběr invnetury (0)")]
        [InlineData(22117, false, "GatWMS022783 (0)")]
        [InlineData(22118, false, "Výběr kumulovaného dokladu (0)")]
        [InlineData(22119, false, "Funkce")]
        [InlineData(22121, false, "GatWMS023065 (0)")]
        [InlineData(22122, false, "GatWMS022524")]
        [InlineData(22123, false, "Výběr balení (0)")]
        [InlineData(22124, false, "Funkce")]
        [InlineData(22126, false, "Výběr invnetury (0)")]
        [InlineData(22127, false, "Funkce")]
        [InlineData(22128, false, "Výběr výdejky (0)")]
        [InlineData(22129, false, "Výběr expediční zásilky (0)")]
        [InlineData(22130, false, "Výběr VP (0)")]
        [InlineData(22131, false, "Funkce")]
        [InlineData(22132, false, "Výběr výr. příkazu (0)")]
        [InlineData(22133, false, "Výběr zaměstnance (0)")]
        [InlineData(22134, false, "Funkce: ")]
        [InlineData(22135, false, "Načti kód balení (0)")]
        [InlineData(22137, false, "Funkce")]
        [InlineData(22138, false, "Výběr zakázky (0)")]
        [InlineData(22139, false, "Funkce: ")]
        [InlineData(22140, false, "Výběr výrobního příkazu (0)")]
        [InlineData(22141, false, "Výběr vzorku (0)")]
        public void Form_OpensFromTheMenu(int funkce, bool selectPodklad, string title)
        {
            // Registers the class, the function and the relation name that some forms look up
            // while opening.
            Noris.Repo.Classes.Register(new Noris.Repo.ClassInfo { ClassNumber = 20365, MasterTable = "lcs.uda_misto" });
            Noris.Repo.Functions.Register(new Noris.Repo.Functions.Info { Number = 23439, ClassNumber = 195, Name = "Tisk" });
            Noris.Repo.Relations.RegisterName((int)Noris.Repo.ClsRel.wmsDokladVyrobniPrikaz_EM, "Výrobní příkazy");
            // Answers the configured-select lookup with the query text that select_podklad
            // carries, then answers that query with one row where hodnota is 1.
            Database.AddRows("select select_", "s,string", new object[] { "select 1 as hodnota" });
            Database.AddRows("select 1 as hodnota", "hodnota,int", new object[] { 1 });

            // The same number serves as both function and standard function; every form gets
            // podklad 211, source_folder 100 and zalozka_1, and select_podklad is added only when
            // the second inline value is true.
            XElement form = Open(funkce, funkce, "<p><podklad>211</podklad><source_folder>100</source_folder><zalozka_1>Zbývá</zalozka_1>"
                + (selectPodklad ? "<select_podklad>select 1 as hodnota</select_podklad>" : "") + "</p>");

            // No source-document rows are registered here, and list forms show "(0)" in their
            // titles; the F22001 test gets "(1-1)" after adding one row.
            Assert.Equal(title, (string)form.Attribute("Title"));
        }

        /// <summary>A form whose configuration lacks what it needs (or whose new document lacks what its WMS document demands) says so; the menu stays the terminal's form and answers.</summary>
        [Theory]
        [InlineData(22017, "GatWMS023035")]
        [InlineData(22018, "GatWMS023035")]
        [InlineData(22026, "V konfiguraci funkce není navázána přehledová šablona.")]
        [InlineData(22037, "V konfiguraci funkce není navázán pořadač.")]
        [InlineData(22038, "GatWMS023358")]
        [InlineData(22106, "GatWMS022275")]
        [InlineData(22107, "GatWMS022275")]
        [InlineData(22110, "GatWMS022533")]
        [InlineData(22120, "Zavedené doklady funkce")]
        [InlineData(22125, "Nepodporovaná podkladová třída: 211")]
        [InlineData(22136, "Funkce je chybně nakonfigurována (1).")]
        public void Form_MissingConfiguration_ShowsItsMessageAndTheMenuStaysUsable(int funkce, string message)
        {
            // Assert.Throws accepts only exactly NrsException, not a subclass; either the sign-on
            // or the button press inside Open may be the call that throws.
            NrsException error = Assert.Throws<NrsException>(() => Open(funkce, funkce, "<p><podklad>211</podklad><source_folder>100</source_folder></p>"));

            // StartsWith lets the message carry more text after the expected beginning.
            Assert.StartsWith(message, error.Message);
            // A hotkey event with no object id must still return a form that holds the function's
            // button, which shows the menu still answers after the failure.
            Assert.Contains("FCE_" + funkce, Send("hotkey_pressed", "").ToString());
        }

        [Fact]
        public void F22004_ScannedPositionIsShownInItsInfoTab()
        {
            // The query fragment holds the code in lower case while the scan below sends "P-01";
            // this row gives position 501.
            Database.AddRows("isnull(m.reference_subjektu,'') ='p-01'", "cislo_subjektu,int,pozice,string", new object[] { 501, "P-01" });
            // The function's select_0 holds a query with :misto, and the next row answers that
            // query's text with 501 put in its place.
            Database.AddRows("select select_0 from lcs.wms_funkce_22", "select_0,string", new object[] { "select nazev_subjektu as nazev from lcs.misto where cislo_subjektu = :misto" });
            Database.AddRows("select nazev_subjektu as nazev from lcs.misto where cislo_subjektu = 501", "nazev,string", new object[] { "Regál 1" });
            // The first form must put focus on input_box, the object the scan is sent to.
            Assert.Equal("input_box", (string)Open(22004, 22004, nazev: "Pozice").Attribute("FocusedObject"));

            XElement form = Send("code_scanned", "input_box", "P-01");

            // The title is the menu label, then ": ", then the scanned code.
            Assert.Equal("Pozice: P-01", (string)form.Attribute("Title"));
            Assert.Contains("Regál 1", Attr(form, "html_0", "Content"));
        }

        [Fact]
        public void F22004_UnknownPositionOpensAnEmptyChoiceWithAWarningAndClosingItReturnsToTheForm()
        {
            // No position row is registered, so "X-99" finds nothing.
            Open(22004, 22004, nazev: "Pozice");

            XElement choice = Send("code_scanned", "input_box", "X-99");

            // The choice form comes back with a Warning audio cue.
            Assert.Equal(new[] { "GatWMS022756 (0)", "Warning" }, new[] { (string)choice.Attribute("Title"), (string)choice.Attribute("Audio") });
            // Closing it with form_closed returns the function's form, titled with its menu label.
            Assert.Equal("Pozice", (string)Send("form_closed", "").Attribute("Title"));
        }

        [Fact]
        public void F22001_DeliveryNoteChosenFromTheListOpensItsCollection()
        {
            // One delivery note row, 9001 / DL-1, turns the list title from "(0)" into "(1-1)".
            Database.AddRows("from lcs.sk_hlavicka h", "cislo_subjektu,int,reference_subjektu,string", new object[] { 9001, "DL-1" });
            Assert.Equal("GatWMS022772 (1-1)", (string)Open(22001, 22001, "<p><podklad>211</podklad><source_folder>100</source_folder></p>").Attribute("Title"));

            // row_selected sends 9001 as the code, the hotkey and the row value, and the note must
            // then appear in the selected browse.
            Assert.Contains("DL-1", Send("row_selected", "available", "9001").Descendants("Browse").Single(b => (string)b.Attribute("ID") == "selected").ToString());
            XElement form = Send("button_clicked", "BtnSelectedOK");

            // Confirming the selection shows the TabSber panel, whose first button must be BUT_OK.
            Assert.Equal("BUT_OK", (string)form.Descendants("Panel").Single(p => (string)p.Attribute("ID") == "TabSber").Element("Buttons").Element("Button").Attribute("ID"));
        }
    }
}
