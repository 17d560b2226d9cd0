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
        [InlineData(22008)]
        [InlineData(22009)]
        [InlineData(22026)]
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
