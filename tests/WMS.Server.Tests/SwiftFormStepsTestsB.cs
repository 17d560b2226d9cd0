using System.Linq;
using System.Xml.Linq;
using NorisHost;
using Noris.Srv;
using Xunit;
using static WMS.Server.Tests.SwiftFormTests;

namespace WMS.Server.Tests
{
    /// <summary>
    /// First steps of 012's Swift forms F22101 … F22141 through WmsClientRequestCwl.WmsClientRequest: each form opened
    /// from FModul's menu (SwiftFormTests' helpers) takes the first step of its flow on data registered for it.
    /// </summary>
    public class SwiftFormStepsTestsB
    {
        public SwiftFormStepsTestsB()
        {
            new SwiftFormTests();
        }

        /// <summary>Rows of a folder's template browse for a selection of records (the include filter the selection sends).</summary>
        private static void Vybrane(int poradac, int sablona, string zaznamy, params object[][] radky) =>
            Database.AddRows("BROWSE FOLDER " + poradac + " TEMPLATE " + sablona + " FILTER 0 AND lcs.sk_hlavicka.cislo_subjektu IN (0" + zaznamy + ")",
                "cislo_subjektu,int,reference_subjektu,string", radky);

        [Fact]
        public void F22109_IssueSlipsOfOneOrganizationOpenANewDocumentOnIt()
        {
            Noris.Repo.Folders.Register(new Noris.Repo.FolderInfo { FolderNumber = 300, ClassNumber = 211 });
            Vybrane(300, 5, "");
            Vybrane(300, 5, ",'9001'", new object[] { 9001, "VY-1" });
            Vybrane(300, 5, ",'9001','9002'", new object[] { 9001, "VY-1" }, new object[] { 9002, "VY-2" });
            Database.AddRows("BROWSE FOLDER 300 TEMPLATE 5", "cislo_subjektu,int,reference_subjektu,string", new object[] { 9001, "VY-1" }, new object[] { 9002, "VY-2" });
            Database.AddRows("SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = 9001", "organizace,int", new object[] { 50 });
            Database.AddRows("SELECT organizace FROM lcs.sk_hlavicka WHERE cislo_subjektu = 9002", "organizace,int", new object[] { 51 });
            Assert.Equal("GatWMS022772 (1-100)", (string)Open(22109, 22109, "<p><vydejky_sablona_poradac>300</vydejky_sablona_poradac><vydejky_sablona>5</vydejky_sablona></p>").Attribute("Title"));

            Send("row_selected", "available", "9001");
            Assert.StartsWith("GatWMS022789", Assert.Throws<NrsException>(() => Send("row_selected", "available", "9002")).Message);
            XElement form = Send("button_clicked", "BtnSelectedOK");

            Assert.Equal("BUT_Presun", (string)form.Descendants("Button").First().Attribute("ID"));
            Assert.Equal(new object[] { 22109, 50 }, new[] { Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["wms_funkce"], Database.Records.Single(r => r.ClassNumber == 22264).Master.Rows[0]["organizace"] });
        }
    }
}
