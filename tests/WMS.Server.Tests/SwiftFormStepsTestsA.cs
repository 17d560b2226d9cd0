using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NorisHost;
using Noris.Srv;
using Swift;
using Xunit;
using static WMS.Server.Tests.SwiftFormTests;

namespace WMS.Server.Tests
{
    /// <summary>
    /// The first step of the Swift forms F22001 … F22038 after FModul's menu opened them, through
    /// WmsClientRequestCwl.WmsClientRequest as the terminal calls it (helpers of SwiftFormTests).
    /// </summary>
    public class SwiftFormStepsTestsA
    {
        /// <summary>The host, configuration and user of SwiftFormTests.</summary>
        public SwiftFormStepsTestsA() => new SwiftFormTests();

        /// <summary>
        /// Info forms: a scanned code is looked up by the form's own select (goods, document, subject of
        /// a folder, or the configured select_podklad); the one record found names the form and fills its
        /// info tab. The lookup is sent with its one ORDER BY after the filter.
        /// </summary>
        [Theory]
        [InlineData(22003, "", "a.zdroj_refer")]
        [InlineData(22021, "", "lcs.sk_hlavicka.reference_subjektu")]
        [InlineData(22025, "<poradac>100</poradac>", "lcs.subjekty.reference_subjektu")]
        [InlineData(22033, "<select_podklad>select d.cislo_nonsubjektu, d.reference from lcs.wms_doklad_22 d</select_podklad>", "d.reference")]
        public void InfoForm_ScannedCodeShowsItsRecord(int funkce, string parametry, string sloupec)
        {
            Database.AddRows($"isnull({sloupec},'') ='x-1'", "cislo,int,reference,string", new object[] { 601, "X-1" });
            Database.AddRows("select nazev from lcs.subjekty where cislo_subjektu = 601", "nazev,string", new object[] { "Záznam X" });
            Open(funkce, funkce, "<p>" + parametry + "<select_0>select nazev from lcs.subjekty where cislo_subjektu = :subjekt</select_0></p>");

            XElement form = Send("code_scanned", "input_box", "X-1");

            Assert.Equal("Funkce: X-1", (string)form.Attribute("Title"));
            Assert.Contains("Záznam X", Attr(form, "html_0", "Content"));
            Assert.Single(Regex.Matches(Database.Statements.Last(s => s.Contains("='X-1'")), "order by", RegexOptions.IgnoreCase));
        }

        /// <summary>Info forms without an input box (their record comes from another function): OK returns to the menu.</summary>
        [Theory]
        [InlineData(22014)]
        [InlineData(22022)]
        public void InfoFormWithoutInput_OkReturnsToTheMenu(int funkce)
        {
            Assert.Contains("BUT_ok", Open(funkce, funkce, "<p><select_podklad>select 1 as x</select_podklad></p>").ToString());

            Assert.Equal("FCE_" + funkce, Attr(Send("button_clicked", "BUT_ok"), "FCE_" + funkce, "ID"));
        }

        /// <summary>
        /// Picking (22012) and cooperation (22013) start on an issue document scanned in the list of the
        /// function's source documents; with the one position linked to it, the document is shown with OK.
        /// </summary>
        [Theory]
        [InlineData(22012)]
        [InlineData(22013)]
        public void F22012_ScannedDocumentWithItsPositionIsShownWithOk(int funkce)
        {
            _VydejkaV1();
            Database.AddRows("cislo_vztahu = 22692 and cislo_vztaz_subjektu = 9101", "cislo_subjektu,int", new object[] { 701 });
            Assert.Equal("GatWMS022786 (1-2)", (string)Open(funkce, funkce, Vydejky).Attribute("Title"));

            XElement form = Send("code_scanned", "browse", "V-1");

            Assert.Equal("Funkce: V-1", (string)form.Attribute("Title"));
            Assert.Contains("Výdejka V-1", Attr(form, "html_0", "Content"));
            Assert.Equal("OK", Attr(form, "BUT_ok", "Label"));
        }

        /// <summary>Without a linked position picking asks for one, cooperation stops with its message.</summary>
        [Theory]
        [InlineData(22012, "GatWMS022760 (0)")]
        [InlineData(22013, "Výdejová pozice musí být zadána!")]
        public void F22012_DocumentWithoutLinkedPosition(int funkce, string odpoved)
        {
            _VydejkaV1();
            Open(funkce, funkce, Vydejky);
            XElement form = null;

            System.Exception error = Record.Exception(() => form = Send("code_scanned", "browse", "V-1"));

            Assert.Equal(odpoved, error?.Message ?? (string)form.Attribute("Title"));
        }

        /// <summary>
        /// Collecting forms (no source document configured): goods scanned into the goods box of the
        /// collecting page are found by their code and the quantity box takes the focus.
        /// </summary>
        [Theory]
        [InlineData(22001)]
        [InlineData(22002)]
        [InlineData(22005)]
        [InlineData(22007)]
        [InlineData(22027)]
        [InlineData(22028)]
        [InlineData(22032)]
        [InlineData(22036)]
        public void CollectingForm_ScannedGoodsAsksForTheQuantity(int funkce)
        {
            Database.AddRows("isnull(a.zdroj_refer,'') ='z-1'", "zbozi,int,reference,string,_zdroj,int,_zdroj_refer,string,_zbozi,int,_zbozi_refer,string", new object[] { 801, "Z-1", 601, "Z-1", 801, "Z-1" });
            XElement form = Open(funkce, funkce, "<p><podklad>0</podklad></p>");
            Assert.Equal(GoodsBox, (string)form.Attribute("FocusedObject"));

            form = Send("code_scanned", GoodsBox, "Z-1");

            Assert.Equal("Z-1", Attr(form, GoodsBox, "Text"));
            Assert.Equal("RB_" + SwiftDimension.richBoxPocet, (string)form.Attribute("FocusedObject"));
        }

        /// <summary>Unknown goods open the goods choice (empty); closing it returns to the goods box.</summary>
        [Fact]
        public void CollectingForm_UnknownGoodsOpenAnEmptyChoiceAndClosingItReturnsToTheGoodsBox()
        {
            Open(22002, 22002, "<p><podklad>0</podklad></p>");

            Assert.Equal("GatWMS022782 (0)", (string)Send("code_scanned", GoodsBox, "X-9").Attribute("Title"));

            Assert.Equal(GoodsBox, (string)Send("form_closed", "").Attribute("FocusedObject"));
        }

        /// <summary>
        /// Forms that first ask what they work on (a position, goods, a warehouse, a source or loan
        /// document, a transport device, a transport type, a shipment of a template): the one record S-1
        /// scanned in that choice is taken and the form goes on to its next choice or question, or to its
        /// collecting page with the new WMS document.
        /// </summary>
        [Theory]
        [InlineData(22006, "", "case when v.stav > 0", "(S-1) Funkce")]
        [InlineData(22008, "", "from lcs.misto m", "Funkce")]
        [InlineData(22009, "", "from lcs.sk_hlavicka h", "(S-1) Funkce")]
        [InlineData(22010, "<podklad>211</podklad>", "from lcs.sk_hlavicka h", "GatWMS022736 (0)")]
        [InlineData(22015, "", "from lcs.misto m", "GatWMS022782 (0)")]
        [InlineData(22020, "<select_2>select 1 as x</select_2>", "from lcs.sk_hlavicka h", "(S-1) Funkce")]
        [InlineData(22023, "", "from lcs.sk_sklad sk", "GatWMS022772 (0)")]
        [InlineData(22030, "<select_2>select 1 as x</select_2>", "from lcs.vnitro_sk_h", "(S-1) Funkce")]
        [InlineData(22034, "", "from lcs.misto m", "Výběr zboží (0)")]
        [InlineData(22035, "<filtrovat_druh_prepravy>A</filtrovat_druh_prepravy>", "from lcs.druh_prepravy", "Výběr expedice (0)")]
        [InlineData(22037, "<uzavreni_zasilky_sablona>55</uzavreni_zasilky_sablona><uzavreni_zasilky_sablona_poradac>66</uzavreni_zasilky_sablona_poradac><ask_before>A</ask_before>",
            "BROWSE FOLDER 66 TEMPLATE 55 FILTER 0", "GatWMS022524")]
        public void OpeningChoice_ScannedRecordLeadsToTheNextStep(int funkce, string parametry, string seznam, string title)
        {
            _SlozkaSablony();
            Database.Store(214, 1001, 100, new System.Collections.Generic.Dictionary<string, object> { { "reference_subjektu", "S-1" } });
            Database.AddRows(seznam, "cislo_subjektu,int,reference,string", new object[] { 1001, "S-1" });
            Database.AddRows("select wms_typ from lcs.wms_uda_misto_22 where cislo_subjektu =1001", "wms_typ,string", new object[] { "T" });
            Database.AddRows("as 'pocet_stav'", "pocet_stav,decimal,pocet_navic,decimal,pocet_sk_dokladu,int,pocet_wms_dokladu,int", new object[] { 0m, 0m, 0, 0 });
            Open(funkce, funkce, "<p><source_folder>100</source_folder>" + parametry + "</p>");

            Assert.Equal(title, (string)Send("code_scanned", "browse", "S-1").Attribute("Title"));
        }

        /// <summary>
        /// Inventories by plan work only on their unfinished WMS documents: the document scanned in that
        /// list opens its collecting page (22017 with the document's position fixed) and waits for goods.
        /// </summary>
        [Theory]
        [InlineData(22017, "P-01")]
        [InlineData(22018, null)]
        public void Inventory_UnfinishedDocumentScannedOpensItsCollection(int funkce, string pozice)
        {
            Database.Store(214, 1001, 100, new System.Collections.Generic.Dictionary<string, object> { { "reference_subjektu", "S-1" } });
            Database.Store(414, 501, 0, new System.Collections.Generic.Dictionary<string, object> { { "reference_subjektu", "P-01" } });
            Database.Store(22264, 3001, 22163, new System.Collections.Generic.Dictionary<string, object> {
                { "wms_funkce", funkce }, { "operator", 7 }, { "sklad", 40 }, { "umisteni_1", 501 }, { "podklad", 1001 }, { "kolo", 1 }, { "stav", "Z" } });
            Database.AddRows("from lcs.wms_doklad_22 d", "cislo,int,reference,string", new object[] { 3001, "INV-1" });
            Assert.Equal("GatWMS022762 (1-1)", (string)Open(funkce, funkce, "<p><select_1>select 1 as x</select_1></p>").Attribute("Title"));

            XElement form = Send("code_scanned", "browse", "INV-1");

            Assert.Equal(new[] { "(S-1) Funkce", GoodsBox }, new[] { (string)form.Attribute("Title"), (string)form.Attribute("FocusedObject") });
            Assert.Equal(pozice, (string)form.Descendants("RichBox").SingleOrDefault(b => (string)b.Attribute("ID") == "RB_" + SwiftDimension.richBoxUmisteni1)?.Attribute("Text"));
        }

        /// <summary>F22031 offers the WMS tasks to take over; without tasks it waits, and its button ends the wait.</summary>
        [Fact]
        public void F22031_OffersTheTasksOrWaitsForOne()
        {
            Assert.Equal("BUT_cancel", (string)Open(22031, 22031).Attribute("FocusedObject"));
            Assert.Equal("FCE_22031", Attr(Send("button_clicked", "BUT_cancel"), "FCE_22031", "ID"));
            Database.AddRows("subj_3.reference_subjektu", "cislo_nonsubjektu,int,reference,string", new object[] { 4001, "U-1" });

            Assert.Contains("U-1", Send("button_clicked", "FCE_22031").ToString());
        }

        /// <summary>F22026, the general function: a record scanned in its overview template is offered to its follow-up function.</summary>
        [Fact]
        public void F22026_RecordScannedInTheTemplateIsOfferedToTheFollowUpFunction()
        {
            Noris.Repo.Functions.Register(new Noris.Repo.Functions.Info { Number = 23439, ClassNumber = 214, Name = "Tisk" });
            _SlozkaSablony();
            Database.AddRows("BROWSE FOLDER 66 TEMPLATE 55 FILTER 0", "cislo_subjektu,int,reference_subjektu,string", new object[] { 1001, "S-1" }, new object[] { 1002, "S-2" });
            XElement form = Open(22026, 22026, "<p><obecna_funkce_sablona>55</obecna_funkce_sablona><obecna_funkce_sablona_poradac>66</obecna_funkce_sablona_poradac><navazna_funkce>23439</navazna_funkce><ask_before>A</ask_before></p>");
            Assert.Equal("Výběr záznamů (1-100)", (string)form.Attribute("Title"));

            Assert.Equal("Spustit funkci {0} nad vybranými záznamy? (Tisk)", (string)Send("code_scanned", "browse", "S-1").Descendants("Label").Single().Attribute("Text"));

            Assert.Contains("FCE_22026", Send("button_clicked", "BUT_no").ToString());
        }

        /// <summary>F22038: on the subject chosen, the camera opens; the photo taken stands in a tab of its own and can be saved.</summary>
        [Fact]
        public void F22038_PhotoOfTheChosenSubjectIsShownInItsTab()
        {
            const string select = "SELECT s.cislo_subjektu, s.reference_subjektu FROM lcs.subjekty s";
            Database.AddRows("from lcs.subjekty s", "cislo_subjektu,int,reference,string", new object[] { 1001, "S-1" });
            Open(22038, 22038, "<p><select_podklad>" + select + "</select_podklad></p>");
            Assert.Equal("True", (string)Send("code_scanned", "browse", "S-1").Attribute("AutoGetPicture"));

            Datastore input = Datastore.CreateDatastore("CID,int,event_type,string,event_object_id,string,picture,string");
            input.TableName = "inputParams";
            input.Rows.Add(1, "button_pictured", "BUT_add", "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
            XElement form = Form(Host.Call("WmsClientRequestCwl", "WmsClientRequest", null, null, new[] { input }));

            Assert.Equal("1.", (string)form.Descendants("Tab").Single().Attribute("Label"));
            Assert.Null(Attr(form, "BUT_save", "Enabled"));
        }

        /// <summary>A place that is no transport device is refused with its message; the form then answers, offering to close.</summary>
        [Fact]
        public void F22006_PlaceThatIsNoTransportDeviceIsRefused()
        {
            Database.Store(214, 1001, 100, new System.Collections.Generic.Dictionary<string, object> { { "reference_subjektu", "S-1" } });
            Database.AddRows("case when v.stav > 0", "cislo_subjektu,int,reference,string", new object[] { 1001, "S-1" });
            Database.AddRows("as 'pocet_stav'", "pocet_stav,decimal,pocet_navic,decimal,pocet_sk_dokladu,int,pocet_wms_dokladu,int", new object[] { 0m, 0m, 0, 0 });
            Open(22006, 22006, "<p><x>0</x></p>");

            Assert.Equal("GatWMS022168", Assert.Throws<NrsException>(() => Send("code_scanned", "browse", "S-1")).Message);

            Assert.Equal("GatWMS022715 ((S-1) Funkce)", (string)Send("form_closed", "").Attribute("Title"));
        }

        /// <summary>Folder 66 of issue documents (class 214), whose template 55 the template lists read.</summary>
        private static void _SlozkaSablony()
        {
            Noris.Repo.Folders.Register(new Noris.Repo.FolderInfo { FolderNumber = 66, ClassNumber = 214 });
            Noris.Repo.Classes.Register(new Noris.Repo.ClassInfo { ClassNumber = 214, MasterTable = "lcs.sk_hlavicka" });
        }

        private static readonly string GoodsBox = "RB_" + SwiftDimension.richBoxZbozi;

        private const string Vydejky = "<p><podklad>214</podklad><source_folder>100</source_folder><select_0>select nazev from lcs.subjekty where cislo_subjektu = :podklad</select_0></p>";

        /// <summary>Issue documents V-1 and V-2 of the function's folder; V-1 as a scan finds it.</summary>
        private static void _VydejkaV1()
        {
            Database.AddRows("h.reference_subjektu like 'v-1%'", "cislo_subjektu,int,reference,string", new object[] { 9101, "V-1" });
            Database.AddRows("from lcs.sk_hlavicka h", "cislo_subjektu,int,reference,string", new object[] { 9101, "V-1" }, new object[] { 9102, "V-2" });
            Database.AddRows("select nazev from lcs.subjekty where cislo_subjektu = 9101", "nazev,string", new object[] { "Výdejka V-1" });
        }
    }
}
