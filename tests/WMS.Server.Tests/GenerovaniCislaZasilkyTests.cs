/*
 * Checks that consignment numbering refuses a new SSCC once the folder's highest used number
 * already ends the series. The call must throw and leave an error in the host messages.
 */
using System.Collections.Generic;
using NorisHost;
using Noris.Cyvelin.WMS;
using Noris.Srv;
using Xunit;

namespace WMS.Server.Tests
{
    /// <summary>012's consignment numbering once the SSCC series of the folder is used up.</summary>
    public class GenerovaniCislaZasilkyTests
    {
        [Fact]
        public void GenerovaniCislaZasilky_RefusesAnotherSsccAfterTheLastOfTheSeries()
        {
            Host.Load(typeof(GetDataCwl).Assembly);
            Host.Reset();
            Database.Store(22351, 100, 22300, new Dictionary<string, object> { ["reference_subjektu"] = "Z100" });
            // The one used number is extension 3, company 8591234, serial 999999999 and a check
            // digit, so the nine-digit serial has no successor.
            Database.AddRows("where cislo_poradace =22300 and nazev_subjektu like '38591234[0-9]", "nazev_subjektu,string", new object[] { "385912349999999995" });

            Assert.Throws<NrsException>(() => Host.Call("GenerovaniCislaZasilkyCwl", "GenerovaniCislaZasilky", new[] { 100 }, new Dictionary<string, object> { ["zpusob"] = "SSCC",
                ["sscc_extension_digit"] = "3", ["sscc_company_code"] = "8591234", ["sscc_start"] = "000000001" }, folderNumber: 22300));

            Assert.Contains("Error: Byla vyčerpána řada čísel SSCC.", Host.Messages);
        }
    }
}
