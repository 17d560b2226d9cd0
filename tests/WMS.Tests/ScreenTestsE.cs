/*
 * Tests terminal screens F22101 to F22105 of the ScreenTests partial class: starting picking,
 * packing goods into a shipment, closing shipments, gathering issues into a returns packing
 * document and choosing a transfer target. Each chain of lambdas drives the screens in order. The
 * test then checks grid values, messages, stored records, relations and the change log.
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
        public void F22101_ChosenIssueAndDispatchPositionStartPickingInTheFollowUpFunction()
        {
            string shown = null;
            // The issue and the position are each confirmed on their own screen, then the summary
            // is read and confirmed with OK.
            Open(201, issue => Click(issue, "_BtnOK"), position => Click(position, "_BtnOK"), f => { shown = Shown(f); Answer(f, "OK"); });

            Assert.Contains("Doklad:\nVY-0012\nPozice:\nEXP-1", shown);
            // The new document belongs to function 110, the number the F22010 tests open, with
            // issue 5112, target 4201 and operator 7.
            Assert.Equal("110 5112 4201 7", Values(Saved(22264), "wms_funkce", "podklad", "umisteni_2", "operator"));
        }

        [Fact]
        public void F22102_PacksTheScannedGoodsOfTheChosenIssueIntoTheChosenShipment()
        {
            string shown = null;
            // The text is read after ZB1 is scanned and before the position is scanned.
            Open(202, issue => Click(issue, "_BtnOK"), shipment => Click(shipment, "_BtnOK"), f => Scan(f, "ZB1"), f => { shown = Texts(f); Scan(f, "A-01-01"); },
                f => Scan(f, "5"), f => Click(f, "BtnOK"));

            Assert.Contains("Šroub M8", shown);
            Database.StoredRecord doklad = Saved(22264);
            Assert.Equal("202 5202", Values(doklad, "wms_funkce", "podklad"));
            // Relation 22694 links the new document to shipment 7001, and its entry has typ O.
            Assert.Contains("relation 22694 " + doklad.RecordNumber + " -> 7001", Database.Changes);
            Assert.Equal(doklad.RecordNumber + " 2001 5 4001 O", Values(Saved(22265), "wms_doklad", "zdroj", "pocet", "umisteni_1", "typ"));
        }

        [Fact]
        public void F22103_ClosesTheShipmentChosenInTheList()
        {
            ArrayList shown = null;
            // The grid values are read before closing; the current row is left as it is, and the
            // closing entry names 7001, the first row listed.
            Open(203, f => { shown = ((GridTabPage)Field(f, "_TabZasilky")).GetValues(); Click(f, "_BtnUzavri"); });

            Assert.Equal(new[] { 7001, 7002 }, shown.Cast<int>());
            Assert.Contains("uzavreni 22236:7001", Database.Changes);
        }

        [Fact]
        public void F22103_ShipmentWithAnIssueNotPackedAsksAndStaysOpen()
        {
            string question = null;
            // Row index 1 is the second shipment, 7002, and its question is answered Ne.
            Open(203, f => { ((DataGrid)Field(Field(f, "_TabZasilky"), "_Grid")).CurrentRowIndex = 1; Click(f, "_BtnUzavri"); },
                q => { question = Texts(q); Answer(q, "Ne"); });

            Assert.Contains("výdejky, které nejsou kompletně zabalené: VY-0012,", question);
            // After Ne no closing entry may appear at all.
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("uzavreni"));
        }

        [Fact]
        public void F22104_IssuesOfOneDeliveryAddressChosenMakeTheReturnsPackingDocument()
        {
            ArrayList shown = null;
            // Rows 0 and 1 are taken with Vyber and confirmed; the private VyberTabPage is then
            // invoked through reflection for the documents page before its grid values are read.
            Open(204, issues => { DataGrid grid = (DataGrid)Field(issues, "GridVyber"); grid.Select(0); grid.Select(1); Answer(issues, "Vyber"); Click(issues, "_BtnOk"); },
                f => { f.GetType().GetMethod("VyberTabPage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new[] { Field(f, "_DocumentsPage") }); shown = ((GridTabPage)Field(f, "_DocumentsPage")).GetValues(); });

            Assert.Equal(new[] { 5301, 5302 }, shown.Cast<int>());
            int doklad = Saved(22264).RecordNumber;
            Assert.Equal("204", Values(Saved(22264), "wms_funkce"));
            // Only relation 23008 entries from the saved document are counted, sorted so the
            // saving order does not matter.
            Assert.Equal(new[] { 5301, 5302 }, Database.Relations.Where(r => r.Relation == 23008 && r.Record == doklad).Select(r => r.Related).OrderBy(r => r));
        }

        [Fact]
        public void F22104_IssueOfAnotherDeliveryAddressIsNotAdded()
        {
            // Rows 0 and 2 are chosen, and their delivery addresses differ.
            Open(204, issues => { DataGrid grid = (DataGrid)Field(issues, "GridVyber"); grid.Select(0); grid.Select(2); Answer(issues, "Vyber"); Click(issues, "_BtnOk"); });

            Assert.Contains("Dodací adresa Odběratel Beta se liší od dodací adresy Odběratel Gama již vybraných záznamů.", _Messages);
            // Only 5303 ends up related through 23008.
            Assert.Equal(new[] { 5303 }, Database.Relations.Where(r => r.Relation == 23008).Select(r => r.Related));
        }

        [Fact]
        public void F22105_TargetPositionChosenForTheInterWarehouseTransfer()
        {
            string shown = null;
            // The window text is read before closing, and the close question is answered
            // Stornovat.
            Open(205, target => Click(target, "_BtnOK"), f => { shown = f.Text; f.Close(); }, close => Answer(close, "Stornovat"));

            // The title names the chosen target position.
            Assert.Equal("Převod výbušnin do C-01-01", shown);
        }
    }
}
