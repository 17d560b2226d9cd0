/*
 * Tests WinForms terminal screens of the ScreenTests partial class for the F22010 move and its
 * plan-line edit, F22014, F22015 and F22017. Each test passes Open a number and a chain of lambdas
 * that act on the screens in the order the test expects, by clicking, scanning, reading or
 * answering. It then checks the captured screen text, the stored records, the change log and the
 * document states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
        public void F22010_MovesThePlannedItemPostsTheTransferAndEndsTheDocument()
        {
            string shown = null;
            // The text is read after the quantity is scanned and before _BtnPresun is pressed,
            // while the entered move is still on screen.
            Open(110, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "A-01-01"), f => Scan(f, "ZB1"), f => { Scan(f, "5"); shown = Texts(f); Click(f, "_BtnPresun"); },
                f => f.Close(), end => Answer(end, "Ukončit"));

            // The screen lists position 1, the goods with their name, quantity 5 with its unit,
            // then position 2, in that order.
            Assert.Contains("Pozice 1\nA-01-01\nZboží\nZB1\nŠroub M8\nMnožství\n5\nks\nPozice 2\nB-02-01", shown);
            // Single needs exactly one stored class 22265 record with typ T and stav R; each
            // expected string gives the named fields in order, joined by spaces.
            Database.StoredRecord moved = Database.Records.Single(r => r.ClassNumber == 22265 && Values(r, "typ", "stav") == "T R");
            Assert.Equal("1110 2001 5 4001 4002", Values(moved, "wms_doklad", "zdroj", "pocet", "umisteni_1", "umisteni_2"));
            Assert.Equal("5", Values(Database.Load(22265, 9101), "pocet_real"));
            Assert.Contains("realizuj 825:" + Saved(825).RecordNumber, Database.Changes);
            // Closing the form and answering Ukončit ends document 1110 in stav R.
            Assert.Equal("R", Values(Database.Load(22264, 1110), "stav"));
        }

        [Fact]
        public void F22010_ZeroQuantityIsRefused()
        {
            // A quantity of 0 is scanned before _BtnPresun is pressed.
            Open(110, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "A-01-01"), f => Scan(f, "ZB1"), f => { Scan(f, "0"); Click(f, "_BtnPresun"); });

            Assert.Contains("Nelze zadat nulové množství. Použijte tlačítko Nenalezeno nebo Uvolnit.", _Messages);
            // No class 825 record may be stored once the quantity is refused.
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 825);
        }

        [Fact]
        public void FEditWmsEntry_ChangesThePlannedQuantityOfThePlanLineChosenInF22010()
        {
            // The plan view tab is selected before _BtnEdituj is pressed, and the edit form then
            // gets 4 and OK.
            Open(110, inProgress => Click(inProgress, "_BtnOK"), f => ((TabControl)Field(f, "TabControl")).SelectedTab = (TabPage)Field(f, "_TabPlanView"),
                f => Click(f, "_BtnEdituj"), edit => { ((TextBox)Field(edit, "_Pocet")).Text = "4"; Answer(edit, "OK"); });

            Assert.Equal("4", Values(Database.Load(22265, 9101), "pocet_plan"));
        }

        [Fact]
        public void FEditWmsEntry_QuantityThatIsNoNumberIsRefused()
        {
            // The same path as the test above, but with text that does not parse as a number.
            Open(110, inProgress => Click(inProgress, "_BtnOK"), f => ((TabControl)Field(f, "TabControl")).SelectedTab = (TabPage)Field(f, "_TabPlanView"),
                f => Click(f, "_BtnEdituj"), edit => { ((TextBox)Field(edit, "_Pocet")).Text = "x"; Answer(edit, "OK"); });

            Assert.Contains("Zadaná hodnota není platné číslo.", _Messages);
            // The plan quantity keeps the 5 it had before the edit.
            Assert.Equal("5", Values(Database.Load(22265, 9101), "pocet_plan"));
        }

        [Fact]
        public void F22014_ShowsHowFarThePickingOfTheChosenIssueIs()
        {
            string shown = null;
            // Two confirmations lead to the issue screen, whose shown text is captured.
            Open(114, inProgress => Click(inProgress, "_BtnOK"), issue => Click(issue, "_BtnOK"), f => shown = Shown(f));

            // VY-0012 has 3 items picked out of 5 planned.
            Assert.Contains("Doklad:\nVY-0012\nVychystano:\n3\nPlanovano:\n5", shown);
        }

        [Fact]
        public void F22015_CountsTheDocumentsGoodsOnItsPositionAndEndsTheDocument()
        {
            string shown = null;
            Open(115, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZB1"), f => { Scan(f, "5"); shown = Texts(f); Click(f, "BtnOK"); },
                f => f.Close(), end => Answer(end, "Ukončit"));

            // The text starts with the position and the goods in brackets.
            Assert.StartsWith("(A-01-01,ZB1) Kontrola zboží na pozici", shown);
            Assert.Contains("Zboží\nZB1\nŠroub M8\nPozice 1\nA-01-01\nMnožství\n5\nks", shown);
            // Counting stores a typ K entry for document 1115 with quantity 5 at position 4001.
            Assert.Equal("1115 2001 5 4001 K", Values(Saved(22265), "wms_doklad", "zdroj", "pocet", "umisteni_1", "typ"));
            Assert.Equal("R", Values(Database.Load(22264, 1115), "stav"));
        }

        [Fact]
        public void F22017_TakesStockOnThePositionWhoseDocumentTheScanPickedAndEndsIt()
        {
            string documents = null;
            // The first screen's text is kept before the scan, and the position scan picks the
            // document without a list click.
            Open(117, inProgress => { documents = Texts(inProgress); Scan(inProgress, "A-01-01"); }, f => Scan(f, "ZB1"), f => Scan(f, "5"), f => Click(f, "BtnOK"),
                f => f.Close(), end => Answer(end, "Ukončit"));

            // The document list offers no "Nový" entry.
            Assert.DoesNotContain("Nový", documents);
            Assert.Equal("1117 2001 5 4001 K", Values(Saved(22265), "wms_doklad", "zdroj", "pocet", "umisteni_1", "typ"));
            Assert.Equal("R", Values(Database.Load(22264, 1117), "stav"));
            // A class 1351 record for round 1 in warehouse 40 is stored and linked to document
            // 1117 by relation 23616.
            Assert.Equal("5117 1 40", Values(Saved(1351), "inventura", "kolo_inventury", "sklad"));
            Assert.Contains("relation 23616 1117 -> " + Saved(1351).RecordNumber, Database.Changes);
        }
    }
}
