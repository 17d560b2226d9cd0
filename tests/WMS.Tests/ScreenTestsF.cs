/*
 * Runs scanner functions 206, 207, 208 and 209 through their screens and checks what the screens
 * show, the messages raised and the records and changes left in Database. Each test calls Open
 * with a function number and then one action per form, which scans, clicks or answers on that
 * form. Values read from a screen are kept in locals and asserted only after Open returns. Saved
 * class 22265 records are compared with Values, whose result joins the named columns with spaces,
 * so the expected strings list the values in the order the columns are named.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using BarCodeScanner;
using NorisHost;
using XmlCommunicator;
using Xunit;

namespace WMS.Tests
{
    public partial class ScreenTests
    {
        [Fact]
        public void F22106_PairsTheReceivedQuantityOnTheScannedOrderAndSavesTheItem()
        {
            // Filled in by the actions while their forms are open; if a screen is never reached
            // they stay null and the later assertions fail.
            string shown = null, paired = null;
            // The quantity screen's texts are read before 5 is scanned. The pairing screen then
            // gets OBJ-2, and its _Dt rows are read as reference_subjektu:navrh pairs before OK.
            Open(206, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "MT1"), partNumber => Scan(partNumber, "PN-6204"), f => { shown = Texts(f); Scan(f, "5"); }, f => Click(f, "_BtnOK"),
                pairing => { Scan(pairing, "OBJ-2"); paired = string.Join(" ", ((DataTable)Field(pairing, "_Dt")).Rows.Cast<DataRow>().Select(r => r["reference_subjektu"] + ":" + r["navrh"])); Click(pairing, "_BtnOK"); },
                label => { Scan(label, "5"); Click(label, "_BtnOK"); });

            Assert.Contains("Zboží\nMT1\nKontrola rozměrů", shown);
            // The scanned order OBJ-2 is listed first and takes the whole quantity of 5, while
            // OBJ-1 keeps 0.
            Assert.Equal("OBJ-2:5 OBJ-1:0", paired);
            Assert.Equal("1206 2106 5 7002", Values(Saved(22265), "wms_doklad", "zdroj", "pocet", "podklad_polozka"));
            // The label dialog prints only with a template in the function's parameters.
            Assert.Contains("V konfiguraci funkce není definována šablona pro tisk štítků.", _Messages);
        }

        [Fact]
        public void FValidPartNumber_UnknownPartNumberIsRefusedAndTheGoodsAreNotTaken()
        {
            string shown = null;
            // The screen's texts are taken right after the bad scan, and then the form is closed
            // instead of going on.
            Open(206, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "MT1"), partNumber => { Scan(partNumber, "PN-0000"); shown = Texts(partNumber); partNumber.Close(); });

            Assert.Contains("Part number PN-0000 není pro zboží evidován.", shown);
            Assert.Contains("Zboží neprošlo řetězcovou kontrolou PartNumberu.", _Messages);
            // No insert of class 22265 appears in the change log, so nothing was saved for the
            // refused goods.
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("insert 22265:"));
        }

        [Fact]
        public void F22107_TakesTheNextLineOfTheReceiptAndSavesItsCheck()
        {
            string shown = null;
            // No goods scan comes before the part number here, yet the quantity screen still shows
            // MT1.
            Open(207, inProgress => Click(inProgress, "_BtnOK"), partNumber => Scan(partNumber, "PN-6204"), f => { shown = Texts(f); Scan(f, "5"); }, f => Click(f, "_BtnOK"), label => label.Close());

            Assert.Contains("Zboží\nMT1", shown);
            Assert.Equal("1207 2106 5 7102", Values(Saved(22265), "wms_doklad", "zdroj", "pocet", "podklad_polozka"));
        }

        [Fact]
        public void F22108_PutsTheScannedGoodsOnThePositionAndPostsTheirReceiptLine()
        {
            string shown = null;
            // Goods, quantity and then position are scanned, and the texts read after the position
            // scan show all three.
            Open(208, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "MT1"), f => Scan(f, "5"), f => { Scan(f, "A-01-01"); shown = Texts(f); }, f => Click(f, "_BtnOK"));

            Assert.Contains("Množství\n5\nks\nMísto\nA-01-01", shown);
            Database.StoredRecord item = Saved(22265);
            Assert.Equal("1208 2106 5 4001 R", Values(item, "wms_doklad", "zdroj", "pocet", "umisteni_1", "stav"));
            // The change log must link 5208/7103 to the new item's record number under 23559, and
            // realize 5208 of class 210 with entry 7103.
            Assert.Contains("relation 23559 5208/7103 -> " + item.RecordNumber, Database.Changes);
            Assert.Contains("realizuj 210:5208 entries 7103", Database.Changes);
        }

        [Fact]
        public void F22109_PacksThePlannedGoodsConfirmedAtTheirPosition()
        {
            string shown = null;
            // The position is scanned before the quantity, the reverse of 208, and the
            // confirmation is answered OK.
            Open(209, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "MT1"), f => Scan(f, "A-01-01"), f => { Scan(f, "5"); shown = Texts(f); }, f => Answer(f, "OK"), label => label.Close());

            Assert.Contains("Místo\nA-01-01\nMnožství\n5\nks", shown);
            // Single fails unless exactly one class 22265 record has typ O and stav R.
            Database.StoredRecord packed = Database.Records.Single(r => r.ClassNumber == 22265 && Values(r, "typ") == "O" && Values(r, "stav") == "R");
            Assert.Equal("1209 2106 5 4001", Values(packed, "wms_doklad", "zdroj", "pocet", "umisteni_1"));
            // Planned record 5301 gets pocet_real 5, which is the packed quantity.
            Assert.Equal("5", Values(Database.Load(22265, 5301), "pocet_real"));
        }

        [Fact]
        public void F22109_ZeroQuantityIsRefused()
        {
            // Scanning 0 and confirming must raise the refusal message and not pack anything.
            Open(209, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "MT1"), f => Scan(f, "A-01-01"), f => Scan(f, "0"), f => Answer(f, "OK"));

            Assert.Contains("Nelze zadat nulové množství. Použijte tlačítko Nenalezeno nebo Uvolnit.", _Messages);
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 22265 && Values(r, "stav") == "R");
        }

        [Fact]
        public void FCreateVC_AsksForTheSerialNumbersMissingToTheQuantityAndSavesAPieceEach()
        {
            string asked = null;
            // The quantity is 2 and VC-1 is already given on the item screen, so the serial dialog
            // opens at 1/2 and receives VC-2.
            Open(206, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "MT2"), f => Scan(f, "VC-1"), f => Scan(f, "2"), f => Click(f, "_BtnOK"),
                serialNumbers => { asked = serialNumbers.Text; Scan(serialNumbers, "VC-2"); Answer(serialNumbers, "OK"); });

            Assert.Equal("Výrobní čísla 1/2", asked);
            Assert.Equal(new[] { "VC-1 1 7004", "VC-2 1 7004" }, Database.Records.Where(r => r.ClassNumber == 22265 && Values(r, "zdroj") == "2107")
                .Select(r => Values(r, "vyrobni_cislo", "pocet", "podklad_polozka")));
        }
    }
}
