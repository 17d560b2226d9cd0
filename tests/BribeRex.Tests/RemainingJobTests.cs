/*
 * Tests closing a shipment, with the host's posting of issue documents registered through a
 * registration line. The static constructor loads the assemblies once, and the instance
 * constructor resets the host before each test. The test seeds a shipment, one issue document
 * linked to it and the rows that find it. It then checks the exact order of record changes and the
 * SQL statements the job ran.
 */
using System.Collections.Generic;
using NorisHost;
using Noris.Srv;
using Xunit;

namespace BribeRex.Tests
{
    public class RemainingJobTests
    {
        /// <summary>
        /// Besides the two assemblies, this registers "realizuj" of class 211, which shows up in
        /// Database.Changes when the job calls it.
        /// </summary>
        static RemainingJobTests()
        {
            Host.Load(typeof(Noris.Cyvelin.BribeRex.GetDataFuncExt).Assembly);
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            // The host's posting of issue documents that closing a shipment runs.
            Registration.ReadLines(new[] { "function - 211 Noris.LCS.Shared.SklPohybRealizace realizuj" });
        }

        public RemainingJobTests() => Host.Reset();

        [Fact]
        public void UzavreniZasilky_RunsB10243OnEachPackedIssueAndMovesItsStatuses()
        {
            Database.Store(22351, 100, 22300, new Dictionary<string, object> { ["stav_zasilky"] = 10, ["sklad"] = 40 });
            Database.Store(211, 500, 27, new Dictionary<string, object> { ["obchodni_pripad"] = 77 });
            // Links issue document 500 to shipment 100, so 500 is the one packed issue the job
            // handles.
            Database.AddRows("where h.stav<>'1' and vs.cislo_vztahu=22431 and vs.cislo_vztaz_subjektu=100", "cislo_subjektu,int", new object[] { 500 });

            Host.Call("UzavreniZasilkyCwl", "UzavreniZasilky", new[] { 100 });

            // Assert.Equal compares the whole sequence: the shipment update first, then posting
            // and B10243 on document 500, then its status update, with no other changes.
            Assert.Equal(new[] { "update 22351:100", "realizuj 211:500", "B10243 211:500 in folder 27", "update 211:500 uzivatelsky_stav" }, Database.Changes);
            Assert.Equal("040", Database.Load(211, 500).Master.Rows[0]["uzivatelsky_stav"]);
            Assert.Contains(Database.Statements, s => s.StartsWith("update lcs.sk_hlavicka set uzivatelsky_stav = '60'") && s.EndsWith("where p.cislo_subjektu = 500"));
            // The 77 here is the obchodni_pripad stored on document 500.
            Assert.Contains("delete lcs.vztahysubjektu where cislo_vztahu = 24357 and cislo_vztaz_subjektu = 77", Database.Statements);
        }
    }
}
