/*
 * Runs function 205 with two label scans. An unknown label is refused with a message naming it,
 * and a known one is listed under a title naming the source and target places. Closing then saves
 * and realizes one record each of classes 211 and 210.
 */
using System.Data;
using System.Linq;
using NorisHost;
using Xunit;

namespace WMS.Tests
{
    public partial class ScreenTests
    {
        [Fact]
        public void F22105_ScannedLabelsAreTransferredOntoThePlaceOfTheOtherWarehouse()
        {
            string title = null;
            string[] listed = null;
            // VYB-999 is scanned first and refused, which leaves VYB-001 as the only listed item.
            Open(205, target => Click(target, "_BtnOK"), f => Scan(f, "VYB-999"), f => Scan(f, "VYB-001"),
                f =>
                {
                    title = f.Text;
                    // Skip(1) drops each row's first column, and the remaining columns are joined
                    // with spaces.
                    listed = ((DataTable)Field(f, "_ItemTable")).Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray.Skip(1))).ToArray();
                    f.Close();
                },
                close => Answer(close, "Ukončit"));

            Assert.Contains(_Messages, m => m.Contains("GatWMS023100") && m.Contains("VYB-999"));
            Assert.Equal("Převod výbušnin z S01 do C-01-01", title);
            Assert.Equal(new[] { "1 10 ks VB1 VYB-001" }, listed);
            Database.StoredRecord vydejka = Saved(211), prijemka = Saved(210);
            // The class 211 record has sklad 40 and sklad2 41, and the class 210 record's first
            // entry is on place 4311.
            Assert.Equal("40 41", Values(vydejka, "sklad", "sklad2"));
            Assert.Equal(4311, prijemka.Entries.Rows[0]["umisteni"]);
            Assert.Contains("realizuj 211:" + vydejka.RecordNumber, Database.Changes);
            Assert.Contains("realizuj 210:" + prijemka.RecordNumber, Database.Changes);
        }
    }
}
