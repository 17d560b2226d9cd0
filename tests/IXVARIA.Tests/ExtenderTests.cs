using NorisHost;
using Noris.Srv;
using Xunit;
using static IXVARIA.Tests.Stand;

namespace IXVARIA.Tests
{
    public class ExtenderTests
    {
        public ExtenderTests() => Reset();

        [Fact]
        public void VnitroskladovyPrevod_SetsTheQualityOfTheScannedIdentifierOnThePairedRow()
        {
            Record(102, 1, "", "cislo_objektu,int,typ,string,jakost,int", new object[] { 11, "2", 0 }, new object[] { 12, "1", 0 });
            Database.AddRelation(22677, 1, 11, 500);
            Record(22265, 500, "wms_doklad=600;string_1=Q1");
            Record(22264, 600, "wms_funkce=700");
            Record(22257, 700, "reference_subjektu=IXVARIA_zmena_jakosti");
            Database.AddRows("from lcs.norma where reference_subjektu like 'Q1%'", "cislo_subjektu,int", new object[] { 42 });

            NrsInstance transfer = NrsInstance.GetInstance(102);
            transfer.Retrieve(1);
            transfer.Update();

            Assert.Equal(new object[] { 0, 42 }, new[] { Entries(102, 1).Rows[0]["jakost"], Entries(102, 1).Rows[1]["jakost"] });
        }
    }
}
