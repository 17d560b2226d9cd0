/*
 * Exercises the client's function screens against the server code hosted in the same process. The
 * constructor loads the server assemblies, reads the registration data and starts a service gate
 * on a free loopback port. It connects the client's static connector to that gate, sets session
 * values and shows FModul. Open starts a menu entry through FModul's private launcher while a
 * timer records message boxes and feeds other modal windows the next step. Tests then assert on
 * the collected messages and on the records, changes and statements that Database keeps.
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

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WMS.Tests
{
    /// <summary>
    /// The function screens as FModul opens them, against the host stand-in serving 011 and 012
    /// in-process on a free loopback port with the data file the README names. A timer plays the
    /// user: message boxes are read and closed, every other window on top gets the next step.
    /// </summary>
    public partial class ScreenTests : IDisposable
    {
        /// <summary>
        /// CodeBase gives the test assembly's location as a URI; four folders up from there, the
        /// path reaches the data file.
        /// </summary>
        static readonly string DataFile = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(ScreenTests).Assembly.CodeBase).LocalPath),
            "../../../../012_NorisCyvelinWMS/runner-input.txt"));

        /// <summary>
        /// The client's connector lives in the public static field XC of the non-public type
        /// WMS.XML; the constructor replaces it with one bound to the local gate.
        /// </summary>
        static readonly FieldInfo Connector = typeof(FLogin).Assembly.GetType("WMS.XML").GetField("XC");

        readonly ServiceGateServer _Server;
        readonly FModul _Modul;
        readonly List<string> _Messages = new List<string>();

        public ScreenTests()
        {
            Host.Load(typeof(Noris.Cyvelin.Srv.SqlVyrazInst).Assembly);
            Host.Load(typeof(Noris.Cyvelin.WMS.GetDataCwl).Assembly);
            Host.Reset();
            Registration.Read(DataFile);
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            // Port 0 asks the system for a free port; the listener is stopped so the gate can bind
            // the same port.
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            _Server = new ServiceGateServer(url);
            _Server.Start();
            Connector.SetValue(null, new XmlConnector(url, "WMS", "jan", "x"));
            ((XmlConnector)Connector.GetValue(null)).Connect();
            // The client must read its configuration through the gate before any screen opens.
            Assert.True(Cache.GetWmsConfig());
            // These session values appear in saved records: UserId 7 as operator in the F22012
            // test and Sklad 40 as sklad in the F22023 test.
            Cache.UserId = 7;
            Cache.Modul = 30;
            Cache.Sklad = 40;
            // The menu is open under the screens, as FLogin shows it.
            _Modul = new FModul();
            _Modul.Show();
        }

        public void Dispose()
        {
            _Modul.Dispose();
            ((XmlConnector)Connector.GetValue(null)).Disconnect();
            _Server.Dispose();
        }

        static object Field(object owner, string name)
        {
            // Walks base types because GetField on a derived type does not return private fields
            // of base classes; only instance fields are read.
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null) return f.GetValue(owner);
            }
            throw new MissingFieldException(name);
        }

        static void Click(Form form, string button) => ((Button)Field(form, button)).PerformClick();

        /// <summary>Presses the button with the text in a question window.</summary>
        static void Answer(Form question, string text) => All(question).OfType<Button>().First(b => b.Text == text).PerformClick();

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>
        /// Empty texts are dropped, so expected strings such as Cislo:\nVC-0001 have no blank lines
        /// between controls.
        /// </summary>
        static string Texts(Control c) => string.Join("\n", new[] { c.Text }.Concat(c.Controls.Cast<Control>().Select(Texts)).Where(t => t.Length > 0));

        /// <summary>
        /// The texts of the form's labels that the screen shows: visible, inside the client area of each control around them,
        /// and painted there in their own colour.
        /// </summary>
        static string Shown(Form form)
        {
            form.Refresh();
            using (System.Drawing.Bitmap pixel = new System.Drawing.Bitmap(1, 1))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(pixel))
                return string.Join("\n", All(form).OfType<Label>().Where(l =>
                {
                    // A label counts only if it and every ancestor up to the form are visible and
                    // each lies wholly inside its parent's client area, so clipped or scrolled-out
                    // labels are skipped.
                    for (Control c = l; c != form; c = c.Parent)
                        if (!c.Visible || !c.Parent.ClientRectangle.Contains(c.Bounds)) return false;
                    // Each label is painted before it is read: the form's Refresh paints its own window only.
                    l.Refresh();
                    // One pixel at (1,1) inside the label is copied from the screen; if another
                    // window covers it, its colour differs from the label's BackColor and the
                    // label is left out.
                    g.CopyFromScreen(l.PointToScreen(new System.Drawing.Point(1, 1)), System.Drawing.Point.Empty, pixel.Size);
                    return pixel.GetPixel(0, 0).ToArgb() == l.BackColor.ToArgb();
                }).Select(l => l.Text));
        }

        /// <summary>Hands a scanned code to the screen's scan handler.</summary>
        static void Scan(Form screen, string code)
        {
            // The handler is private; it receives the screen as sender and the code with no
            // barcode type.
            screen.GetType().GetMethod("OnRetrievedBarCode", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(screen, new object[] { screen, new BarCodeReaderEventArgs(code, BarCodeTypes.NONAME) });
        }

        /// <summary>Opens menu entry funkce as FModul does; each step gets the window on top in turn, then it is closed.</summary>
        void Open(int funkce, params Action<Form>[] steps)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(steps);
            using (Timer user = new Timer())
            {
                user.Interval = 200;
                int ticks = 0;
                user.Tick += delegate
                {
                    // 600 ticks of 200 ms give a screen two minutes to end.
                    if (++ticks > 600)
                    {
                        // The screen did not end: its windows are dropped and the test fails below.
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).Reverse().ToList()) f.Dispose();
                        return;
                    }
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                    if (top == null) return;
                    // A message box is recognised by a private msgbox_text field or by being a
                    // plain Form; it is read and closed without using up a step.
                    FieldInfo text = top.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (text != null || top.GetType() == typeof(Form))
                    {
                        _Messages.Add(text != null ? (string)text.GetValue(top) : Texts(top));
                        top.Close();
                        return;
                    }
                    // With no steps left, a question offering Přerušit is answered with it and any
                    // other window is closed, so the screen can wind down.
                    Action<Form> step = queue.Count > 0 ? queue.Dequeue() : f => { if (f is Base.QuestionForm && All(f).Any(b => b.Text == "Přerušit")) Answer(f, "Přerušit"); else f.Close(); };
                    // Posted, so a modal window the step opens runs its loop outside this tick and
                    // later ticks can answer it.
                    top.BeginInvoke((Action)(() => step(top)));
                };
                user.Start();
                // The screen runs inside this call while the timer drives it; First throws if no
                // menu entry has that Funkce.
                typeof(FModul).GetMethod("_Spust", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_Modul, new object[] { Cache.ModulFIs.First(f => f.Funkce == funkce) });
                Assert.True(ticks <= 600, "The screen did not end.");
            }
        }

        /// <summary>The record of the class the screen saved last.</summary>
        static Database.StoredRecord Saved(int classNumber) => Database.Records.Last(r => r.ClassNumber == classNumber);

        /// <summary>
        /// Values of the first master row, joined by spaces, with null becoming an empty string.
        /// For the receipt test this gives zdroj 2001, pocet 5, podklad_polozka 50011 and typ I.
        /// </summary>
        static string Values(Database.StoredRecord record, params string[] columns) => string.Join(" ", columns.Select(c => Convert.ToString(record.Master.Rows[0][c])));

        [Fact]
        public void F22001_ReceivesScannedGoodsOnTheChosenDeliveryNote()
        {
            string shown = null;
            // Steps in window order: confirm the offered delivery note, scan goods ZB1, read the
            // screen and scan the quantity 5, then confirm.
            Open(101, select => Click(select, "_BtnOK"), f => Scan(f, "ZB1"), f => { shown = Texts(f); Scan(f, "5"); }, f => Click(f, "BtnOK"));

            Assert.Contains("Šroub M8", shown);
            Database.StoredRecord item = Saved(22265);
            Assert.Equal("2001 5 50011 I", Values(item, "zdroj", "pocet", "podklad_polozka", "typ"));
            Assert.Equal("5001", Values(Saved(22264), "podklad"));
        }

        [Fact]
        public void F22001_ListTabsShowTheScannedItemsTheDeliveryNotesLinesAndWhatIsLeftOfThem()
        {
            string[] lists = new string[3];
            Open(101, select => Click(select, "_BtnOK"), f =>
            {
                for (int i = 0; i < 3; i++)
                {
                    Tab(f, i + 1);
                    lists[i] = string.Join(",", ((GridTabPage)((TabControl)Field(f, "TabControl")).SelectedTab).GetValues().Cast<object>());
                }
            });

            Assert.Empty(_Messages);
            Assert.Equal(new[] { "", "50011", "50011" }, lists);
        }

        [Fact]
        public void FSber_QuantityThatIsNoNumberIsRefused()
        {
            Open(101, select => Click(select, "_BtnOK"), f => Scan(f, "ZB1"), f => Scan(f, "abc"), f => Click(f, "BtnOK"));

            Assert.Contains("Zadaná hodnota není platné číslo.", _Messages);
            Assert.DoesNotContain(Database.Changes, c => c.StartsWith("insert 22265:"));
        }

        [Fact]
        public void FInfo_ShowsTheStockOnTheScannedPosition()
        {
            string shown = null;
            Open(104, f => Scan(f, "A-01-01"), f => shown = Texts(f));

            Assert.Contains("Šroub M8\nMnozstvi:\n120", shown);
        }

        [Fact]
        public void F22025_FindsTheScannedSubjectThroughTheBrowseTemplate()
        {
            string shown = null;
            Open(125, f => Scan(f, "VC-0001"), f => shown = Texts(f));

            Assert.Contains("Cislo:\nVC-0001\nZbozi:\nŠroub M8", shown);
            Assert.Contains(Database.Statements, s => s.StartsWith("browse template 22500 folder 1601"));
        }

        [Fact]
        public void F22005_MovesTheScannedGoodsAndPostsTheTransfer()
        {
            // Goods ZB1, source A-01-01, quantity 5, target B-02-01, then confirm; the saved line
            // holds the two positions as 4001 and 4002.
            Open(105, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZB1"), f => Scan(f, "A-01-01"), f => Scan(f, "5"), f => Scan(f, "B-02-01"), f => Click(f, "_BtnOK"));

            Assert.Equal("2001 5 4001 4002 R", Values(Saved(22265), "zdroj", "pocet", "umisteni_1", "umisteni_2", "stav"));
            // The transfer of class 825 saved last must have been posted under its own record
            // number.
            Assert.Contains("realizuj 825:" + Saved(825).RecordNumber, Database.Changes);
        }

        [Fact]
        public void F22008_CountsTheScannedGoodsOnTheDocumentsPosition()
        {
            Open(108, inProgress => Click(inProgress, "_BtnOK"), f => Scan(f, "ZB1"), f => Scan(f, "5"), f => Click(f, "BtnOK"));

            Assert.Equal("1108 2001 5 4001 K", Values(Saved(22265), "wms_doklad", "zdroj", "pocet", "umisteni_1", "typ"));
        }

        [Fact]
        public void F22012_StartsPickingOfTheChosenIssueAtTheChosenDispatchPosition()
        {
            string shown = null;
            Open(112, issue => Click(issue, "_BtnOK"), position => Click(position, "_BtnOK"), f => { shown = Shown(f); Answer(f, "OK"); });

            Assert.Contains("Doklad:\nVY-0012\nPozice:\nEXP-1", shown);
            Assert.Equal("110 5112 4201 7", Values(Saved(22264), "wms_funkce", "podklad", "umisteni_2", "operator"));
        }

        [Fact]
        public void F22034_SetsTheChosenPositionAsDefaultOfTheGoodsPickedInTheMultiSelect()
        {
            int shown = 0;
            // ask_before is not set (N): the default is set without a question.
            Open(134, position => Click(position, "_BtnOK"), goods => { Answer(goods, "Vyber"); shown = ((DataGrid)Field(goods, "_GridVybrano")).VisibleRowCount; Click(goods, "_BtnOk"); });

            Assert.Equal(1, shown);
            Assert.Contains("relation 2803 2001 -> 4001", Database.Changes);
            Assert.Contains("Funkce proběhla úspěšně.", _Messages);
        }

    }
}
