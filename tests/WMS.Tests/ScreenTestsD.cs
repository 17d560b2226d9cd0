/*
 * Scripted UI tests drive warehouse screens, then check what the screens showed, what the test
 * database recorded and which messages were collected. Each test passes Open a function number
 * plus one handler per window, in the order the flow brings them up. Screen texts are kept in
 * locals, so the assertions run after the windows are gone. Tab switches a screen's tab by setting
 * SelectedIndex on its TabControl field. The last test instead runs the login's message check on
 * its own thread and answers the windows from a WinForms timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Thread = System.Threading.Thread;
using System.Windows.Forms;
using BarCodeScanner;
using NorisHost;
using XmlCommunicator;
using Xunit;

namespace WMS.Tests
{
    public partial class ScreenTests
    {
        /// <summary>Shows the tab of the screen, as the user picks it.</summary>
        static void Tab(Form screen, int index) => ((TabControl)Field(screen, "TabControl")).SelectedIndex = index;

        [Fact]
        public void F22029_AddsTheBoxPickedInTheMultiSelectUnderThePallet()
        {
            string shown = null;
            ArrayList chosen = null, available = null;
            // The pallet text is captured first; tab 1 is then selected and _BtnEditSlaves is
            // clicked, which brings up the box multi-select that the last handler answers.
            Open(129, inProgress => Click(inProgress, "_BtnOK"), f => { shown = Texts(f); Tab(f, 1); Click(f, "_BtnEditSlaves"); },
                boxes =>
                {
                    // Both grids are read before _BtnOk is clicked, so they show the state before
                    // the pick.
                    chosen = ((Base.AdvancedDataGrid)Field(boxes, "_GridVybrano")).RecordNumbers();
                    ((TabControl)Field(boxes, "_TabControl1")).SelectedIndex = 1;
                    available = ((Base.AdvancedDataGrid)Field(boxes, "GridVyber")).RecordNumbers();
                    Answer(boxes, "Vyber");
                    Click(boxes, "_BtnOk");
                });

            Assert.Contains("Balení vyšší úrovně TB-0001\nTransportní balení\nBaleni:\nTB-0001", shown);
            // Box 7003 was already chosen and 7002 was available. After the answer, both boxes are
            // related to 1129, so the pick adds 7002 and keeps 7003.
            Assert.Equal(new[] { 7003 }, chosen.Cast<int>());
            Assert.Equal(new[] { 7002 }, available.Cast<int>());
            Assert.Contains("relation 23122 1129 -> 7002", Database.Changes);
            Assert.Contains("relation 23122 1129 -> 7003", Database.Changes);
        }

        [Fact]
        public void F22029_EndsTheDocumentAndClosesThePalletWithTheFunctionsClosingParameters()
        {
            // Closing the working screen leads to the end dialog, which is answered with 'Ukončit
            // a uzavřít balení'.
            Open(129, inProgress => Click(inProgress, "_BtnOK"), f => f.Close(), end => Answer(end, "Ukončit a uzavřít balení"));

            Assert.Equal("U", Values(Database.Load(445, 7001), "lcs_uda_transportni_baleni_22_wms_stav_baleni"));
        }

        [Fact]
        public void F22035_HandsOverTheScannedShipmentWithTheExpeditionAndEndsInADispatch()
        {
            string shown = null;
            // Shipment ZS-0001 is scanned after the screen text is captured, and the dialog that
            // follows the close is answered with 'Ukončit'.
            Open(135, inProgress => Click(inProgress, "_BtnOK"), f => { shown = Texts(f); Scan(f, "ZS-0001"); }, f => f.Close(), end => Answer(end, "Ukončit"));

            Assert.Contains("Předání zásilek: PPL\nInfo\nExpedice:\nEX-01", shown);
            Assert.Contains("relation 23122 1135 -> 8101", Database.Changes);
            // Three values are joined with spaces so that one assertion covers them all: document
            // 1135 must be 'R', and shipments 8101 and 8102 must both be 30.
            Assert.Equal("R 30 30", Values(Database.Load(22264, 1135), "stav") + " " + Values(Database.Load(22351, 8101), "stav_zasilky") + " " + Values(Database.Load(22351, 8102), "stav_zasilky"));
            // The saved record of class 22388 is looked up, and its number must be linked to
            // document 1135 through relation 23122's sibling 23585.
            Assert.Contains("relation 23585 1135 -> " + Saved(22388).RecordNumber, Database.Changes);
        }

        [Fact]
        public void F22035_ShipmentAlreadyHandedOverIsRefused()
        {
            Open(135, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZS-0002"));

            Assert.Contains(_Messages, m => m.Contains("Zásilka ZS-0002 již byla jednou přidána."));
            // No relation from 1135 in 23122 may be written, so the refusal must come before
            // anything is stored.
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("relation 23122 1135"));
        }

        [Fact]
        public void F22036_IssuesGoodsOfTheReservationAndEndsWithTheDifferenceConfirmed()
        {
            string asked = null;
            // Three scans are made in turn (ZB1, A-01-01 and 5) and then BtnOK is clicked. The
            // difference question comes last and is answered 'Ano'.
            Open(136, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZB1"), f => Scan(f, "A-01-01"), f => Scan(f, "5"), f => Click(f, "BtnOK"),
                f => f.Close(), end => Answer(end, "Ukončit"), difference => { asked = Texts(difference); Answer(difference, "Ano"); });

            Assert.Contains("Nalezen rozdíl mezi načtenými položkami a položkami dokladu! Opravdu ukončit Výdej rezervace?", asked);
            // Five fields of the saved 22265 row are joined with spaces, so the string lists 1136,
            // 2001, 5, 4001 and 'O' in field order.
            Assert.Equal("1136 2001 5 4001 O", Values(Saved(22265), "wms_doklad", "zdroj", "pocet", "umisteni_1", "typ"));
            Assert.Equal("R", Values(Database.Load(22264, 1136), "stav"));
        }

        /// <summary>Closes the packed shipment ZS-0010 as 'Uzavření zásilky' does: chosen, its weight asked for (ask_before N: no question).</summary>
        void CloseShipment(Action<Form> print)
        {
            // The weight window's text is put into _Messages so the calling test can check it. The
            // print handler then gets the print dialog.
            Open(137, shipments => Click(shipments, "_BtnOK"), weight => { _Messages.Add(Texts(weight)); Answer(weight, "OK"); }, print);
        }

        [Fact]
        public void F22037_ClosesTheChosenShipmentAfterItsWeightAndPrintsIt()
        {
            string shown = null;
            CloseShipment(print => { shown = Texts(print); Click(print, "_BtnOK"); });

            Assert.Contains(_Messages, m => m.Contains("Hmotnost\n2.5"));
            Assert.Contains("Tisk šablony Dodací list zásilky\nTiskárna\nExpedice\nPočet kopií\n1", shown);
            Assert.Equal("20", Values(Database.Load(22351, 8110), "stav_zasilky"));
            // The print shows up as a change entry, so the test below can prove a refusal by that
            // entry's absence.
            Assert.Contains("print template 22371 records 8110 on Expedice x1 (LeftSide)", Database.Changes);
        }

        [Fact]
        public void FTisk_NoCopiesIsRefused()
        {
            CloseShipment(print =>
            {
                TextBox copies = (TextBox)Field(print, "_EditPocetK");
                // Setting Text raises no validation by itself, so the protected OnValidated of
                // Control is called through reflection.
                copies.Text = "0";
                // As the user leaves the field.
                typeof(Control).GetMethod("OnValidated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(copies, new object[] { EventArgs.Empty });
                Click(print, "_BtnOK");
            });

            Assert.Contains(_Messages, m => m.Contains("Počet kopií musí být kladné číslo."));
            // Once the copy count is refused, no entry starting with 'print template' may appear.
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("print template"));
        }

        [Fact]
        public void ZpravaWMSForm_ShowsTheMessageTheLoginsCheckFindsAndConfirmsIt()
        {
            string shown = null;
            Thread check = null;
            // A 200 ms WinForms timer acts as the user. It ticks on this thread while the loop
            // below pumps messages, and it looks at the most recently opened visible modal form.
            using (Timer user = new Timer { Interval = 200 })
            {
                user.Tick += delegate
                {
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                    // Because shown must still be null, the message window's text is captured only
                    // once.
                    if (top is ZpravaWMSForm && shown == null)
                    {
                        // The check waits for the window; it ends before the user answers, as logging off ends it.
                        shown = Texts(top);
                        // The abort is issued from a separate background thread, so the tick does
                        // not wait on the check thread.
                        new Thread(() => check.Abort()) { IsBackground = true }.Start();
                    }
                    else if (top is ZpravaWMSForm && (check.ThreadState & System.Threading.ThreadState.Stopped) != 0)
                        top.BeginInvoke((Action)(() => Click(top, "_BtnPotvrdit")));
                    else if (top != null && !(top is ZpravaWMSForm))
                    {
                        // Notices: the login's (the tests have no client.config) and the server's answer.
                        _Messages.Add(Texts(top));
                        // Any other modal window is closed so that it cannot hold up the flow.
                        top.Close();
                    }
                };
                user.Start();
                using (FLogin login = new FLogin())
                {
                    // FLogin's message check, as the login starts it; the login's window shows what it finds.
                    IntPtr window = login.Handle;
                    // _KontrolujZpravyWMS is private, so it is started through reflection on a
                    // background thread against the login instance.
                    check = new Thread(() => typeof(FLogin).GetMethod("_KontrolujZpravyWMS", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(login, null)) { IsBackground = true };
                    check.Start();
                    // Messages are pumped for at most 300 × 50 ms, about 15 s. The loop stops
                    // early once the message has been captured and no modal form is left.
                    for (int i = 0; i < 300 && (shown == null || Application.OpenForms.Cast<Form>().Any(f => f.Modal)); i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(50);
                    }
                }
            }

            Assert.Contains("WMS zpráva 1 / 1", shown);
            Assert.Contains("OD: Vedoucí skladu\r\nDoplňte pozici A-01-01.", shown);
            // Confirming must leave message 9001 of class 22322 in state 'C'.
            Assert.Equal("C", Values(Database.Load(22322, 9001), "stav"));
        }
    }
}
