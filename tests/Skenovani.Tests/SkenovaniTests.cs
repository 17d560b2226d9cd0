/*
 * UI-level tests of the scanning client plugin. The plugin is reached through the IO tunnel or,
 * for the file-scan class, by reflection on its non-public type and field. WithUser acts out the
 * user in the modal windows the call opens. A Windows Forms timer ticks on the calling thread
 * while the call's modal loop pumps messages, so the handler runs even though the call blocks.
 * Results come back under XmlString keys such as UlozenySoubor and VybraneZarizeni.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Noris.ClientPlugins.Cyvelin.Skenovani;
using Noris.Srv;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Saraff.Twain;
using Xunit;

public class SkenovaniTests
{
    /// <summary>Runs the call while a timer does what the user would in the windows it opens: closes each error box (noting it) and then acts.</summary>
    private static T WithUser<T>(Func<T> call, List<string> errors, Action user)
    {
        // Disposing the timer when the call returns stops the ticks for later tests.
        using (Timer timer = new Timer { Interval = 200 })
        {
            timer.Tick += (s, e) =>
            {
                // ToList copies the forms first, because closing one changes OpenForms during the
                // enumeration.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Chyba").ToList()) { errors.Add(box.Text); box.Close(); }
                user();
            };
            timer.Start();
            return call();
        }
    }

    [Fact]
    public void ScanWindowCalledThroughTheTunnelWithNoScannerShowsErrorAndGivesNoFile()
    {
        XmlString xmlData = new XmlString();
        // With no device, no selection prompt and automatic start, the scan can only end in an
        // error box.
        foreach (var pair in new Dictionary<string, string> { { "Cesta", Path.GetTempPath() }, { "VybraneZarizeni", "" }, { "RozliseniX", "300" }, { "RozliseniY", "300" },
            { "ZobrazUI", "N" }, { "SpustitScanAutomaticky", "A" }, { "PodavacHorni", "N" }, { "OboustrannyScan", "N" }, { "VybratZarizeni", "N" }, { "BarevnaHloubka", "8" } })
        {
            xmlData.AddXmlStr(pair.Key);
            xmlData[pair.Key] = pair.Value;
        }
        List<string> errors = new List<string>();

        XmlString result = WithUser(() => Noris.Srv.IOTunnel.Plugin.Call("Cyvelin", "Skenovani", "OPEN_WINDOW", xmlData), errors, () => { });

        // Exactly one error box must appear and no file may be returned.
        Assert.Single(errors);
        Assert.Null(result["UlozenySoubor"]);
    }

    [Fact]
    public void AcquiredImagesAreSavedAsOneA4PagePerImage()
    {
        // A fresh folder per run keeps saved files from meeting those of an earlier run.
        string folder = Path.Combine(Path.GetTempPath(), "SkenovaniTests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        XmlString xin = new XmlString(), xout = new XmlString();
        xin["Cesta"] = folder;
        Type type = typeof(SkenovaniPlugin).Assembly.GetType("Noris.ClientPlugins.Cyvelin.Skenovani.SkenSouboru");
        object scan = Activator.CreateInstance(type, true);
        // The private TWAIN field is read so the test can feed images without a device.
        Twain32 twain = (Twain32)type.GetField("_twain", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scan);

        List<string> errors = new List<string>();

        WithUser<object>(() => type.GetMethod("OpenWindowScan").Invoke(scan, new object[] { xin, xout, new NorisHost.ClientPluginHost() }), errors, () =>
        {
            // Images are raised only while none are held, so acquisition completes once: one
            // portrait 40×60 and one landscape 60×40.
            if (twain.ImageCount == 0) twain.RaiseAcquireCompleted(new Bitmap(40, 60), new Bitmap(60, 40));
        });

        Assert.Empty(errors);
        string saved = xout["UlozenySoubor"].Replace('\\', '/');
        // The file name must be an 8-digit date and a 6-digit time.
        Assert.Matches(@"/\d{8}_\d{6}\.pdf$", saved);
        using (PdfDocument document = PdfReader.Open(saved, PdfDocumentOpenMode.Import))
        {
            Assert.Equal(2, document.PageCount);
            // Both pages must be 595×842 points, A4 portrait, whatever the orientation of the
            // image.
            Assert.All(document.Pages.Cast<PdfPage>(), page => Assert.Equal(new[] { 595, 842 }, new[] { (int)page.TrimBox.Width, (int)page.TrimBox.Height }));
        }
        Directory.Delete(folder, true);
    }

    [Fact]
    public void DeviceChoiceOkWithNothingChosenShowsItsMessageAndStaysOpen()
    {
        List<string> errors = new List<string>();
        // clicking blocks new clicks while one is pending. step counts clicks, so the first click
        // is OK and the second is Storno.
        bool stayedOpen = false, clicking = false;
        int step = 0;

        XmlString result = WithUser(() => Noris.Srv.IOTunnel.Plugin.Call("Cyvelin", "Skenovani", "OPEN_WINDOW_VYBER", new XmlString()), errors, () =>
        {
            Form choice = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Vyberte zařízení.");
            if (choice == null || clicking) return;
            // By the second click the window must still be open after the OK click, with exactly
            // one error box noted.
            if (step == 1) stayedOpen = errors.Count == 1;
            clicking = true;
            Button button = (Button)choice.Controls[step++ == 0 ? "tlacitkoOK" : "tlacitkoStorno"];
            // The click is posted with BeginInvoke so the tick returns first. OK then opens an
            // error box whose modal loop keeps the timer closing it, and finally releases
            // clicking.
            choice.BeginInvoke((Action)(() => { try { button.PerformClick(); } finally { clicking = false; } }));
        });

        Assert.Single(errors);
        Assert.True(stayedOpen);
        // Cancelling must return no chosen device.
        Assert.Null(result["VybraneZarizeni"]);
    }
}
