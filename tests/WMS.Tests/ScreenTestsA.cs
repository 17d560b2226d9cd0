/*
 * Screen tests that open a client menu entry and pass a chain of actions to the forms it shows:
 * clicks, scans and answers. Each test then checks the texts captured from a form, the fields of
 * the record saved (Values joins them with spaces in the order named), the database changes
 * logged, or the messages shown. The fixed numbers follow the seeded data: goods ZB1 is 2001,
 * position A-01-01 is 4001 and the cart VOZ-1 is 4101.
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
        public void F22002_IssuesTheScannedGoodsFromThePositionOnTheChosenIssue()
        {
            string shown = null;
            // The first action confirms the in-progress form; the goods, the position and the
            // quantity 5 are then scanned in that order. The texts are captured before BtnOK,
            // while the collecting form is still the one on screen.
            Open(102, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZB1"), f => Scan(f, "A-01-01"), f => Scan(f, "5"), f => { shown = Texts(f); Click(f, "BtnOK"); });

            Assert.Contains("(VY-0001) Výdej zboží", shown);
            Assert.Contains("Šroub M8", shown);
            Assert.Equal("1102 2001 5 4001 O 50011 8161", Values(Saved(22265), "wms_doklad", "zdroj", "pocet", "umisteni_1", "typ", "podklad_polozka", "rozpad"));
        }

        [Fact]
        public void F22002_MoreThanTheIssueLineHoldsIsRefusedByTheServer()
        {
            // The quantity 200 is more than the issue line allows, so the server's message code
            // GatWMS022214 must appear and no item of class 22265 is inserted.
            Open(102, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZB1"), f => Scan(f, "A-01-01"), f => Scan(f, "200"), f => Click(f, "BtnOK"));

            Assert.Contains(_Messages, m => m.Contains("GatWMS022214 (190)"));
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("insert 22265:"));
        }

        [Fact]
        public void F22003_ShowsTheScannedGoodsAndGivesThemTheTypedCatalogueNumber()
        {
            string shown = null;
            // The catalogue-number dialog must hold exactly one TextBox, because Single throws
            // otherwise; K-1 typed there becomes the saved class-392 record with type E for goods
            // 2001.
            Open(103, f => Scan(f, "ZB1"), f => { shown = Texts(f); Answer(f, "Nové kat. číslo"); }, number => { All(number).OfType<TextBox>().Single().Text = "K-1"; Answer(number, "OK"); });

            Assert.Contains("Informace o zboží: ZB1 - Šroub M8\nInfo\nNazev:\nŠroub M8\nSkladem:\n150", shown);
            Assert.Equal("K-1 E 2001", Values(Saved(392), "reference_subjektu", "typ_katalogoveho_cisla", "zdroj"));
        }

        [Fact]
        public void F22003_AnEmptyCatalogueNumberIsRefusedByTheServer()
        {
            // Nothing is typed, so the server answers GatWMS022235 and no record of class 392 is
            // created.
            Open(103, f => Scan(f, "ZB1"), f => Answer(f, "Nové kat. číslo"), number => Answer(number, "OK"));

            Assert.Contains(_Messages, m => m.Contains("GatWMS022235"));
            Assert.DoesNotContain(Database.Records, r => r.ClassNumber == 392);
        }

        [Fact]
        public void F22006_LoadsTheScannedGoodsFromThePositionOntoTheCartAndEndsTheMove()
        {
            string shown = null;
            int[] tops = null;
            // The tops are read from the loading tab right after the position scan; the expected
            // values 0 and 21 mean that the goods box stands 21 below the position box.
            Open(106, inProgress => Click(inProgress, "_BtnOK"), f => { Scan(f, "A-01-01"); tops = All((Control)Field(f, "_TabNaloz")).OfType<RichBox>().Select(b => b.Top).ToArray(); },
                f => Scan(f, "ZB1"), f => Scan(f, "5"), f => { shown = Texts(f); Click(f, "_BtnNaloz"); }, f => f.Close(), end => Answer(end, "Ukončit"));

            // The goods box that the confirmed position brings stands under it, not hidden behind it.
            Assert.Equal(new[] { 0, 21 }, tops);

            Assert.Contains("(VOZ-1) Přesun s vozíkem\nNaložit\nPozice 1\nA-01-01\nZboží\nZB1\nŠroub M8\nMnožství\n5\nks\nPozice 2\nVOZ-1", shown);
            // umisteni_2 4101 is the cart VOZ-1 shown as position 2, and closing the form with
            // "Ukončit" sets the state R on both the item and document 1106.
            Assert.Equal("1106 2001 5 4001 4101 N R 8161 8162", Values(Saved(22265), "wms_doklad", "zdroj", "pocet", "umisteni_1", "umisteni_2", "typ", "stav", "rozpad", "rozpad_2"));
            Assert.Contains("realizuj 825:" + Saved(825).RecordNumber, Database.Changes);
            Assert.Equal("R", Values(Database.Load(22264, 1106), "stav"));
        }

        [Fact]
        public void F22006_MoreThanThePositionHoldsIsLoadedOnlyWhenTheUserAgrees()
        {
            string asked = null;
            // Position stock is 120 against 200 scanned, so the question offers the difference of
            // 80 as extra quantity; answering "Ne" leaves nothing inserted.
            Open(106, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "A-01-01"), f => Scan(f, "ZB1"), f => Scan(f, "200"), f => Click(f, "_BtnNaloz"), question => { asked = Texts(question); Answer(question, "Ne"); });

            Assert.Contains("U zboží ZB1 zadané množství (200ks) není stavem(120ks) Evidovat rozdíl (80ks) jako množství navíc?", asked);
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("insert 22265:"));
        }

        [Fact]
        public void F22006_MoreThanThePositionHoldsIsRefusedWhenExtraQuantityIsOff()
        {
            Open(106, inProgress => Click(inProgress, "_BtnOK"), f =>
            {
                // The flag is added through reflection to the form's private parameter row before
                // the position scan, so it is already set when the quantity is checked.
                System.Data.DataRow parametry = (System.Data.DataRow)Field(((FFunction)f).Params, "_Params");
                parametry.Table.Columns.Add("evidovat_mnozstvi_navic");
                parametry["evidovat_mnozstvi_navic"] = "N";
                Scan(f, "A-01-01");
            }, f => Scan(f, "ZB1"), f => Scan(f, "200"), f => Click(f, "_BtnNaloz"));

            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("insert 22265:"));
        }

        [Fact]
        public void F22009_CancelsTheScannedGoodsOfTheReceiptAndEndsTheStorno()
        {
            string shown = null;
            // Cancellation items are saved with type S for document 1109, and closing with
            // "Ukončit" marks the document R.
            Open(109, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZB1"), f => Scan(f, "5"), f => { shown = Texts(f); Click(f, "BtnOK"); }, f => f.Close(), closing => Answer(closing, "Ukončit"));

            Assert.Contains("(PR-0009) Storno dokladu\nSběr\nZboží\nZB1\nŠroub M8\nMnožství\n5\nks", shown);
            Assert.Equal("1109 2001 5 S", Values(Saved(22265), "wms_doklad", "zdroj", "pocet", "typ"));
            Assert.Equal("R", Values(Database.Load(22264, 1109), "stav"));
        }

        [Fact]
        public void F22009_GoodsWithoutADefaultPositionAreCancelledOnTheTypedPosition()
        {
            // ZB1 has no default position; here the warehouse lets the position be entered.
            System.Data.DataTable zbozi = Database.Query("where kks.cislo_subjektu=2001", null);
            // The ZB1 row is read before Reset, then added back with sledovat_umisteni set to R,
            // and the registration data is read again, so the position prompt appears.
            zbozi.Rows[0]["sledovat_umisteni"] = "R";
            Host.Reset();
            Database.AddRows("where kks.cislo_subjektu=2001", zbozi);
            Registration.Read(DataFile);
            Open(109, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZB1"), f => Scan(f, "A-01-01"), f => Scan(f, "5"), f => Click(f, "BtnOK"));

            Assert.Equal("2001 5 4001", Values(Saved(22265), "zdroj", "pocet", "umisteni_1"));
        }

        [Fact]
        public void F22009_AnEmptyQuantityIsNamed()
        {
            // No quantity is scanned before BtnOK, so the client lists Množství among the invalid
            // fields and nothing is inserted.
            Open(109, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZB1"), f => Click(f, "BtnOK"));

            Assert.Contains(_Messages, m => m.Contains("Následující položky neobsahují platné hodnoty:") && m.Contains("Množství"));
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("insert 22265:"));
        }
    }
}
