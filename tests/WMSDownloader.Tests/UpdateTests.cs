/*
 * Checks the client update path against a ServiceGateServer on a loopback port. FLogin.UpdateCheck
 * must report an update only while the client's manifest differs from the server's, and
 * WMSUpdate.Program.Update must copy the newer file and store the server's manifest. The
 * constructor sets up a temp folder for the server plus an out-of-date zbozi.txt and manifest
 * beside the WMS assembly. Dispose stops the server and removes all of these, so each test starts
 * from the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using NorisHost;
using WMS;
using Xunit;

namespace WMSDownloader.Tests
{
    /// <summary>
    /// The client's update through the host stand-in's ClientUpdate service on a free loopback port, which
    /// offers a folder holding a newer zbozi.txt; the client's folder is the test's output folder.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        static readonly string AppPath = Path.GetDirectoryName(typeof(FLogin).Assembly.Location);
        readonly string _Target = Path.Combine(AppPath, "zbozi.txt");
        readonly string _Manifest = Path.Combine(AppPath, Downloader._CurrentManifestFileName);
        /// <summary>
        /// A new GUID per instance keeps served folders apart, and xUnit creates one instance per
        /// test.
        /// </summary>
        readonly string _Folder = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
        readonly List<string> _Dialogs = new List<string>();
        readonly ServiceGateServer _Server;
        readonly string _Url;

        public UpdateTests()
        {
            Directory.CreateDirectory(_Folder);
            File.WriteAllText(Path.Combine(_Folder, "zbozi.txt"), "new");
            ClientUpdateServer.Folder = _Folder;
            // Port 0 lets the OS pick a free port. The listener is stopped at once so the server
            // can bind that same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            _Server = new ServiceGateServer(_Url);
            _Server.Start();
            // An older client: its manifest lists zbozi.txt with another CRC.
            File.WriteAllText(_Target, "old");
            XElement old = ClientUpdateServer.Manifest();
            // Only the last element's crc changes, and the rest stays equal to the server's
            // manifest.
            old.Descendants().Last().SetAttributeValue("crc", "00000000");
            File.WriteAllText(_Manifest, old.ToString());
        }

        public void Dispose()
        {
            _Server.Dispose();
            Directory.Delete(_Folder, true);
            File.Delete(_Target);
            File.Delete(_Manifest);
        }

        /// <summary>FLogin.UpdateCheck; a dialog it opens (an error) is recorded and closed.</summary>
        bool UpdateCheck()
        {
            // A WinForms timer ticks only while a message loop runs, such as inside a modal
            // dialog. That is how it reaches forms that UpdateCheck opens and waits on.
            using (Timer user = new Timer { Interval = 300 })
            {
                user.Tick += delegate
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        _Dialogs.Add(string.Join("\n", f.Controls.Cast<Control>().Select(c => c.Text)));
                        f.Close();
                    }
                };
                user.Start();
                // The using block disposes the timer when UpdateCheck returns, so it cannot close
                // forms opened later.
                return FLogin.UpdateCheck(_Url);
            }
        }

        [Fact]
        public void OlderClientSeesTheUpdateUpToDateOneDoesNot()
        {
            // The recorded dialog texts serve as the failure message, so an error dialog shows up
            // in the report.
            Assert.True(UpdateCheck(), string.Join("\n", _Dialogs));
            // Giving the client the server's own manifest makes it up to date.
            File.WriteAllText(_Manifest, ClientUpdateServer.Manifest().ToString());
            Assert.False(UpdateCheck());
            // This covers both calls, so neither check may open a dialog.
            Assert.Empty(_Dialogs);
        }

        [Fact]
        public void UpdaterFetchesTheNewerFileAndKeepsTheServersManifest()
        {
            WMSUpdate.Program.Update(new[] { "/u:" + _Url + "ClientUpdate.asmx", "/wa:jan;x;WH" });
            Assert.Equal("new", File.ReadAllText(_Target));
            Assert.Equal(ClientUpdateServer.Manifest().ToString(), File.ReadAllText(_Manifest));
        }
    }
}
