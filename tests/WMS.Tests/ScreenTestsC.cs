/*
 * More screen tests in the same partial class, sharing its constructor, the Open driver and the
 * Scan, Click, Answer, Shown and Values helpers. Each test opens a menu entry with scripted steps,
 * then checks the collected messages and the stored records.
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
        public void F22018_CountsThePlannedGoodsOnThePlannedPositionAndEndsTheStockTaking()
        {
            string shown = null;
            // The last steps close the counting window and confirm Ukončit in the question that
            // follows, which ends the stock taking.
            Open(118, f => { shown = Texts(f); Scan(f, "A-01-01"); }, f => Scan(f, "ZB1"), f => Scan(f, "118"), f => Click(f, "_BtnOK"), f => f.Close(), end => Answer(end, "Ukončit"));

            Assert.Contains("Pozice 1\nA-01-01\nZboží\nZB1\nŠroub M8\nMnožství\n120\nks", shown);
            // Record 1181 is the planned line: it is realised with the counted 118 on position
            // 4001.
            Assert.Equal("R 118 4001", Values(Database.Load(22265, 1181), "stav", "pocet", "umisteni_1"));
            Assert.Equal("R", Values(Database.Load(22264, 1118), "stav"));
            // The finished document 1118 is linked to the record of class 1351 saved last.
            Assert.Contains("relation 23616 1118 -> " + Saved(1351).RecordNumber, Database.Changes);
        }

        [Fact]
        public void F22018_APositionOtherThanPlannedIsRefused()
        {
            Open(118, f => Scan(f, "B-02-01"));

            // A-01-01 is the planned position, 4001; scanning B-02-01, which is 4002, is refused
            // before anything is updated.
            Assert.Contains("Pozice 1: zadaná hodnota(4002 : B-02-01) se liší od výchozí hodnoty(4001 : A-01-01).", _Messages);
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("update 22265"));
        }

        [Fact]
        public void F22022_HandsThePlanOnTheChosenEquipmentToTheMoveFunction()
        {
            string shown = null;
            // The second row of the equipment grid is chosen, and the last step answers Ne to the
            // question that follows OK.
            Open(122, inProgress => Click(inProgress, "_BtnOK"), equipment => { ((DataGrid)Field(equipment, "GridVyber")).CurrentRowIndex = 1; Click(equipment, "_BtnOK"); },
                f => { shown = Shown(f); Answer(f, "OK"); }, question => Answer(question, "Ne"));

            Assert.Contains("Doklad:\nPR-0022\nVozik:\nVZ-01", shown);
            Assert.Equal("110 4301 Z", Values(Database.Load(22264, 1122), "wms_funkce", "umisteni_2", "stav"));
        }

        [Fact]
        public void F22022_EquipmentUsedByAnOpenDocumentIsRefused()
        {
            // The first equipment offered is already held by an open document, so the refusal
            // appears and Zrušit leaves the screen.
            Open(122, inProgress => Click(inProgress, "_BtnOK"), equipment => Click(equipment, "_BtnOK"), again => Answer(again, "Zrušit"));

            Assert.Contains(_Messages, m => m.Contains("Pozice je navázána na dokladu wms ve stavu zavedeno."));
            Assert.DoesNotContain("update 22264:1122", Database.Changes);
        }

        [Fact]
        public void F22023_NewTransferGoesToTheChosenTargetWarehouse()
        {
            string shown = null;
            // Nový starts a new document; the texts of the target warehouse window are kept for
            // the check below.
            Open(123, inProgress => Answer(inProgress, "Nový"), warehouse => { shown = Texts(warehouse); Click(warehouse, "_BtnOK"); }, issue => Click(issue, "_BtnOK"));

            Assert.Contains("Výběr cílového skladu (1)", shown);
            // sklad 40 is the session's Cache.Sklad, and sklad2 41 is the chosen target.
            Assert.Equal("123 5124 40 41", Values(Saved(22264), "wms_funkce", "podklad", "sklad", "sklad2"));
        }

        [Fact]
        public void F22026_ReleasesThePlanOfTheChosenDocumentThroughTheLinkedFunction()
        {
            // ask_before is not set (N): the function runs without a question, which the user would otherwise close unanswered.
            Open(126, documents => Click(documents, "_BtnOK"));

            Assert.Equal("2 2", Values(Database.Load(22265, 1191), "pocet_plan", "pocet"));
            Assert.Contains("Funkce proběhla úspěšně.", _Messages);
        }

        [Fact]
        public void F22028_PacksTheChosenIssueIntoTheOfferedTransportPackage()
        {
            string shown = null;
            Open(128, issue => Click(issue, "_BtnOK"), f => shown = Texts(f));

            Assert.Contains("K zabalení", shown);
            Database.StoredRecord packing = Saved(22264);
            Assert.Equal("128 5112 Z", Values(packing, "wms_funkce", "podklad", "stav"));
            // The packing document is linked to 7001 under its new record number.
            Assert.Contains("relation 22694 " + packing.RecordNumber + " -> 7001", Database.Changes);
        }
    }
}
