/*
 * Drives the client's real start-up path. Each test prepares the configuration file next to the
 * client assembly and may start a small HTTP server that answers the connection test. It then runs
 * the private Main through reflection on the test thread. Main's message loop also runs the timer
 * created in RunMain, so each test ends once its last step has run and the main window is closed.
 * Assertions then read static state left in Cache, the connector and Program, or files on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WMS.Tests
{
    /// <summary>
    /// Starts the client through Program.Main. A timer plays the user: it reads and closes each
    /// dialog, hands the idle main window to the test's steps in turn, and closes it after the last.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Program is not public, so it is looked up by name in the client assembly.
        /// </summary>
        static readonly Type ProgramType = typeof(FLogin).Assembly.GetType("WMS.Program");
        static readonly string AppPath = Path.GetDirectoryName(typeof(FLogin).Assembly.Location);
        /// <summary>
        /// Shared by all tests: each one deletes or rewrites it before running Main.
        /// </summary>
        static readonly string Config = Path.Combine(AppPath, "client.config");

        readonly List<string> _Dialogs = new List<string>();

        /// <summary>
        /// Accepts an instance or a Type; for a Type it reads static fields with a null target.
        /// GetField does not return private fields declared in a base class, so the loop climbs the
        /// hierarchy until the name is found.
        /// </summary>
        static object Field(object owner, string name)
        {
            Type t = owner as Type ?? owner.GetType();
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                if (f != null) return f.GetValue(owner is Type ? null : owner);
            }
            throw new MissingFieldException(name);
        }

        static string Texts(Control c)
        {
            // Depth-first: the control's text, then each child's, joined by newlines; empty texts
            // still add a line.
            return c.Text + "\n" + string.Join("\n", c.Controls.Cast<Control>().Select(Texts));
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Writes one connection named Local for the given port and domain and makes it the active
        /// connection.
        /// </summary>
        static void WriteConfig(int port, string domain = "")
        {
            File.WriteAllText(Config, "<configuration><connection ID=\"Local\"><key name=\"UrlWs\" value=\"http://127.0.0.1:" + port
                + "/\" /><key name=\"Domain\" value=\"" + domain + "\" /></connection><settings><key name=\"ActiveConnection\" value=\"Local\" /></settings></configuration>");
        }

        /// <summary>Runs Main; each step gets the idle main window in turn.</summary>
        void RunMain(string[] args, params Action<Form>[] steps)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(steps);
            using (System.Windows.Forms.Timer user = new System.Windows.Forms.Timer())
            {
                user.Interval = 300;
                user.Tick += delegate
                {
                    List<Form> forms = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
                    // FConfig is modal but is left to the steps, because the first-start tests
                    // fill it in; any other modal form is treated as a dialog to read and close.
                    Form dialog = forms.LastOrDefault(f => f.Modal && !(f is FConfig));
                    if (dialog != null)
                    {
                        _Dialogs.Add(Texts(dialog));
                        dialog.Close();
                    }
                    else if (forms.Count > 0)
                    {
                        // Posted, so dialogs the step opens are answered by later ticks.
                        Form main = forms.Last();
                        // Once the steps are used up, the main window is closed, which lets Main
                        // return and ends RunMain.
                        Action<Form> step = queue.Count > 0 ? queue.Dequeue() : f => f.Close();
                        main.BeginInvoke((Action)(() => step(main)));
                    }
                };
                user.Start();
                // Main runs on this thread, so its message loop is what raises the timer's ticks.
                ProgramType.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
            }
        }

        /// <summary>Answers GetInfo as an application server would: the given URL is the active one, one profile.</summary>
        static HttpListener Server(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    // Disposing the listener makes GetContext throw, which ends this thread.
                    try { c = listener.GetContext(); } catch (HttpListenerException) { return; }
                    string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                    // The redirect query gets an empty result; any other request gets the single
                    // profile WMS.
                    string result = body.Contains("GETREDIRECTINFO") ? "" : "WMS";
                    byte[] answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                        + "<GetInfoResponse xmlns=\"http://elrolia.cz/webservices/\"><GetInfoResult>" + result + "</GetInfoResult></GetInfoResponse></soap:Body></soap:Envelope>");
                    c.Response.ContentType = "text/xml; charset=utf-8";
                    c.Response.OutputStream.Write(answer, 0, answer.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void FirstStartSavesFConfigSettingsThatCacheReadsBackThenShowsLogin()
        {
            // With no configuration file, the first window is expected to be FConfig, which the
            // first step fills in.
            File.Delete(Config);
            int port = FreePort();
            string url = "http://127.0.0.1:" + port + "/";
            Form login = null;
            using (HttpListener server = Server(port))
            {
                Action<Form> configure = f =>
                {
                    ((TextBox)Field(f, "_TxtNazev")).Text = "Local";
                    ((TextBox)Field(f, "_TxtUrlWs")).Text = url;
                    ((Button)Field(f, "_BtnTest")).PerformClick();
                    ((Button)Field(f, "_BtnAddConnection")).PerformClick();
                    ((CheckBox)Field(f, "_CbxCloseAfterLogOut")).Checked = true;
                    // Setting DialogResult to OK closes the modal FConfig with the entered
                    // settings accepted.
                    f.DialogResult = DialogResult.OK;
                };
                // The second step captures whichever window is next on top; the queue then runs
                // dry and that window is closed.
                RunMain(new string[0], configure, f => login = f);
            }
            Assert.IsType<FLogin>(login);
            // Cache reads the saved file back: Local is active, with its URL and the
            // close-after-logout flag.
            Assert.Equal("Local", Cache.Config_ActiveConnectionID);
            Assert.Equal(url, Cache.Config_UrlWs);
            Assert.True(Cache.TerminateAfterLogout);
        }

        [Fact]
        public void FConfigRefusesANameEditedIntoADuplicateAfterItsTest()
        {
            File.Delete(Config);
            int port = FreePort();
            string url = "http://127.0.0.1:" + port + "/";
            using (HttpListener server = Server(port))
            {
                Action<Form> configure = f =>
                {
                    // Local is added; Other passes the test and is then renamed to Local before Přidat.
                    foreach (string name in new[] { "Local", "Other" })
                    {
                        ((TextBox)Field(f, "_TxtNazev")).Text = name;
                        ((TextBox)Field(f, "_TxtUrlWs")).Text = url;
                        ((Button)Field(f, "_BtnTest")).PerformClick();
                        if (name == "Other") ((TextBox)Field(f, "_TxtNazev")).Text = "Local";
                        ((Button)Field(f, "_BtnAddConnection")).PerformClick();
                    }
                    f.DialogResult = DialogResult.OK;
                };
                RunMain(new string[0], configure);
            }
            // The refusal's message box, then one connection saved.
            Assert.Single(_Dialogs);
            // The duplicate was not added, so Local with the first URL stays the only connection
            // and the active one.
            Assert.Equal("Local", Cache.Config_ActiveConnectionID);
            Assert.Single(System.Xml.Linq.XDocument.Load(Config).Descendants("connection"));
        }

        [Fact]
        public void ArgumentsSignInAutomaticallyAndTurnOffUpdateLookup()
        {
            WriteConfig(FreePort(), "WH");
            // With no steps, the main window is closed on the first idle tick. /wa carries user,
            // password and domain separated by semicolons, as the asserts below read them back.
            RunMain(new[] { "/nu", "/wa:jan;x;WH" });
            NetworkCredential credential = (NetworkCredential)XmlCommunicator.XmlConnector.Credentials;
            Assert.Equal("jan", credential.UserName);
            Assert.Equal("x", credential.Password);
            Assert.Equal("WH", credential.Domain);
            // ZjistujAktualizace is a static field of Program, hence the Type argument to Field.
            Assert.False((bool)Field(ProgramType, "ZjistujAktualizace"));
        }

        [Fact]
        public void ShadowFilesReplaceTheirTargetsAtStart()
        {
            WriteConfig(FreePort());
            string target = Path.Combine(AppPath, "plugin.txt");
            File.WriteAllText(target, "old");
            // A file with the .shadow suffix next to its target must overwrite the target and be
            // removed during Main.
            File.WriteAllText(target + ".shadow", "new");
            RunMain(new string[0]);
            Assert.Equal("new", File.ReadAllText(target));
            Assert.False(File.Exists(target + ".shadow"));
        }

        [Fact]
        public void LoginWithNoServerShowsConnectionErrorAndWindowStaysUsable()
        {
            // Nothing listens on the fresh port, so signing in cannot connect.
            WriteConfig(FreePort());
            bool usable = false;
            Action<Form> logIn = f =>
            {
                // Anything shown before the login click is forgotten, so only the connection error
                // is counted.
                _Dialogs.Clear();
                ((TextBox)Field(f, "_TxtLogin")).Text = "jan";
                ((TextBox)Field(f, "_TxtHeslo")).Text = "x";
                ((Button)Field(f, "_Button")).PerformClick();
            };
            // The second step runs only after the timer has closed the error box, and it checks
            // that the login button is enabled again.
            RunMain(new string[0], logIn, f => usable = ((Button)Field(f, "_Button")).Enabled);
            Assert.Contains("Chyba připojení k webové službě", Assert.Single(_Dialogs));
            Assert.True(usable);
        }
    }
}
