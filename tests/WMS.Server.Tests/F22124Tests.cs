/*
 * Checks that the storing screen keeps a fractional quantity. The test seeds a goods record, its
 * subject and the rows that two of the screen's queries return. It then opens the form, scans K-1,
 * types 2.5 into the quantity and reads the field back from the returned form XML.
 */
using System.Xml.Linq;
using NorisHost;
using Xunit;
using static WMS.Server.Tests.SwiftFormTests;

namespace WMS.Server.Tests
{
    /// <summary>F22124 (storing packages for sale) through WmsClientRequestCwl.WmsClientRequest.</summary>
    public class F22124Tests
    {
        public F22124Tests()
        {
            // Only the constructor's effect is used; the instance itself is discarded.
            new SwiftFormTests();
        }

        /// <summary>A quantity with a fraction, up to what lies on the receiving position, is taken whole.</summary>
        [Fact]
        public void F22124_AQuantityWithAFractionIsTaken()
        {
            Database.Store(195, 700, 0, new System.Collections.Generic.Dictionary<string, object> { ["zdroj"] = 500, ["sklad"] = 40 });
            Database.Store(343, 500, 0, new System.Collections.Generic.Dictionary<string, object> { ["reference_subjektu"] = "K-1", ["nazev_subjektu"] = "Kolo" });
            Database.AddRows("isnull(kks.reference_subjektu,'') ='K-1'", "cislo_nonsubjektu,int,Zbozi,string", new object[] { 700, "K-1" });
            // 5 lies on the receiving position, so the 2.5 typed below stays within it.
            Database.AddRows("where r.stav_skladu = 700 and r.umisteni = sklad.implicitni_umisteni", "pocet,decimal", new object[] { 5m });
            Open(22124, 22124);
            Send("code_scanned", "input_zbozi", "K-1");

            XElement form = Send("input_changed", "input_pocet", null, "input_pocet", "2.5");

            // The expectation is formatted the same way, so the check holds whatever decimal
            // separator the culture uses.
            Assert.Equal(2.5m.ToString("0.######"), Attr(form, "input_pocet", "Text"));
        }
    }
}
