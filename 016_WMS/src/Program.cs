/*
 * Starts the terminal application. It first installs an unhandled-exception handler and a
 * certificate policy, and on Windows CE it takes an exclusive lock file and adjusts two registry
 * keys. It then checks for another running instance, makes sure client.config exists and applies
 * the command-line switches. Pending shadow files are renamed, the device and UI are configured
 * and the login form is run. Uklid releases the lock, key capture and device resources on normal
 * exit and on failure. When UpdateProgramException escapes the login run, AktualizujKlienta is set
 * and WMSUpdate.exe is started afterwards with the update service address and the current
 * credentials.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Base;
using Base.ExternalFunctions;
using BarCodeScanner;
using XmlCommunicator;

namespace WMS
{
    internal static class Program
    {
        #region Application-scope Variables

        public static FModul Modul;
        public static bool KorektniUkonceniAplikace = false;
        /// <summary>
        /// Cleared by the /nu switch in Main.
        /// </summary>
        public static bool ZjistujAktualizace = true;
        /// <summary>
        /// Set when UpdateProgramException reaches Main; checked after the login run to start the
        /// updater.
        /// </summary>
        public static bool AktualizujKlienta = false;
        /// <summary>
        /// Must be non-empty when an update is requested; otherwise Main reports an error instead
        /// of starting the updater.
        /// </summary>
        public static string ServerProAktualizaci = "";
        public static float ReferenceButtonHeight = 20;
        /// <summary>
        /// Thrown to leave the login run and make Main start the client update.
        /// </summary>
        public class UpdateProgramException : ApplicationException
        {
            public UpdateProgramException()
            {
            }
        }

        /// <summary>
        /// Held open with FileShare.None for the whole run on Windows CE, so that a second start
        /// fails with IOException; closed in Uklid.
        /// </summary>
        private static FileStream _LockFileStream;

        #endregion Application-scope Variables

        #region Registry Methods

        /// <summary>
        /// Opens or creates HKCU\ControlPanel\SIP and sets TurnOffAutoDeploy to 1.
        /// </summary>
        private static void _UpravRegSIP()
        {
            Microsoft.Win32.RegistryKey regCU = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey regCU_SIP = regCU.OpenSubKey(@"\ControlPanel\SIP", true);

            if (regCU_SIP == null)
                regCU_SIP = regCU.CreateSubKey(@"\ControlPanel\SIP");

            regCU_SIP.SetValue("TurnOffAutoDeploy", 1);

            regCU_SIP.Close();
            regCU.Close();
        }

        /// <summary>
        /// Returns null when the key is missing; otherwise returns the TurnOffAutoDeploy value as
        /// text, or "0" when the value is absent.
        /// </summary>
        private static string _PrectiRegSIP()
        {
            Microsoft.Win32.RegistryKey regCU = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey regCU_SIP = regCU.OpenSubKey(@"\ControlPanel\SIP", true);

            if (regCU_SIP == null)
            {
                regCU.Close();
                return null;
            }

            string sRet = regCU_SIP.GetValue("TurnOffAutoDeploy", 0).ToString();

            regCU_SIP.Close();
            regCU.Close();

            return sRet;
        }

        /// <summary>
        /// Maps the .config extension under HKCR to txtfile with content type text/plain.
        /// </summary>
        private static void _UpravRegConfig()
        {
            Microsoft.Win32.RegistryKey regCR = Microsoft.Win32.Registry.ClassesRoot;
            Microsoft.Win32.RegistryKey regCR_txtfile = regCR.OpenSubKey(@"\.config", true);

            if (regCR_txtfile == null)
                regCR_txtfile = regCR.CreateSubKey(@"\.config");

            regCR_txtfile.SetValue("", "txtfile");
            regCR_txtfile.SetValue("Content Type", "text/plain");

            regCR_txtfile.Close();
            regCR.Close();
        }

        /// <summary>
        /// Returns null when the key is missing; otherwise returns the Content Type value, or an
        /// empty string.
        /// </summary>
        private static string _PrectiRegConfig()
        {
            Microsoft.Win32.RegistryKey regCR = Microsoft.Win32.Registry.ClassesRoot;
            Microsoft.Win32.RegistryKey regCR_txtfile = regCR.OpenSubKey(@"\.config", true);

            if (regCR_txtfile == null)
            {
                regCR.Close();
                return null;
            }

            string sRet = regCR_txtfile.GetValue("Content Type", "").ToString();

            regCR_txtfile.Close();
            regCR.Close();

            return sRet;
        }

        #endregion Registry Methods

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            // Vnejsi handler pro neosetrene vyjimky.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(_OnUnhandledException);

            // Set process-wide before any web service call made from this method.
            System.Net.ServicePointManager.CertificatePolicy = new TrustAllCertificatePolicy();

            // Test, jestli nekdo uz nespustil aplikaci. Pokud IOException, skonci program
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                try
                {
                    // OpenOrCreate with FileShare.None: while the first instance holds the stream,
                    // a second one gets IOException here and exits.
                    _LockFileStream = new FileStream(Cache.AppPath + @"\wms.lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    Base.Message.Error("Aplikace je uzamčena proti opakovanému spouštění.");
                    Application.Exit();
                    return;
                }

                // Each registry value is rewritten only when it differs from the expected one; a
                // missing key reads as null and also triggers the write.
                string reg = _PrectiRegSIP();

                if (string.IsNullOrEmpty(reg) || reg != "1")
                {
                    _UpravRegSIP();
                }
                string reg2 = _PrectiRegConfig();

                if (string.IsNullOrEmpty(reg2) || reg2 != "text/plain")
                {
                    _UpravRegConfig();
                }
            }

            // Nejprve zjistim, zda opravdu nebezi dalsi instance aplikace
            if (!_KontrolaSpusteni())
            {
                // Reached when FindWindow found a window of a running instance; this check runs on
                // every platform, not only with the lock file.
                Base.Message.Error("Aplikace je již jednou spuštěna.");
                Application.Exit();
            }
            else
            {
                // Pokud neexistuje klientska konfigurace XML, nutne ji implicitne vytvorit
                if (!File.Exists(Cache.AppPath + @"\client.config"))
                {
                    // Without client.config the configuration dialog must create one; cancelling
                    // exits before anything else is set up.
                    using (FConfig f = new FConfig())
                    {
                        if (f.ShowDialog() == DialogResult.Cancel)
                        {
                            Application.Exit();
                            return;
                        }
                    }
                }

                // Removes a read-only attribute from client.config before its settings are read.
                _UncheckReadOnly(Cache.AppPath + @"\client.config");
                string language = Cache.Config_Language;

                MySoapHttpClientProtocol.KeepAlive = Cache.HttpWebRequestKeepAlive;
                string[] tmp;

                // zpracovani parametro aplikace na prikazove radce ...
                foreach (string arg in args)
                {
                    // /nu turns off the update check; the 500 ms pause runs once for each
                    // occurrence of the switch.
                    if (arg.CompareTo("/nu") == 0)
                    {
                        // ignorovani vyhledani aktualizace
                        ZjistujAktualizace = false;
                        Thread.Sleep(500);
                    }
                    else if (arg.StartsWith("/wa:"))
                    {
                        // Expects /wa:user;password;domain; the value needs at least two
                        // semicolons, otherwise reading tmp[1] or tmp[2] throws before the try
                        // block below.
                        string autosign = arg.Replace("/wa:", "").Trim();
                        if (!string.IsNullOrEmpty(autosign))
                        {
                            tmp = autosign.Split(';');
                            XmlConnector.CreateCredential(tmp[0], tmp[1], tmp[2]);
                        }
                    }
                }

                _RenameShadows();

                // Assigns the property to itself, which runs its setter with the current value.
                Cache.TraceEnabled = Cache.TraceEnabled;

                using (Base.Trace.TraceScope tsProgram = Others.Trace.CreateScope("WMS", "Program"))
                {
                    bool allKeys = false;

                    try
                    {
                        // Vsechny buttony, klavesy
                        if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                        {
                            // Key capture is requested only on Windows CE and only when
                            // Cache.AllKeys is set.
                            if (Cache.AllKeys) allKeys = Coredll.AllKeys(true);
                        }

                        MobileDevice.InitCurrentDevice();

                        // Full-screen mode applies only on Windows CE, and only when HesloUkonceni
                        // is non-empty or FullScreenMode is set.
                        Base.MessagingCE.MessagingCEForm.FullScreenMode =
                            MobileDevice.IsWinCE == true
                            && ((string.IsNullOrEmpty(Cache.HesloUkonceni) == false) ||
                            Cache.FullScreenMode);

                        Base.MessagingCE.MessagingCEForm.ShowIconBattery = Cache.ShowIconBattery;
                        Base.MessagingCE.MessagingCEForm.ShowIconKeyboard = Cache.ShowIconKeyboard;
                        Base.MessagingCE.MessagingCEForm.ShowIconWLAN = Cache.ShowIconWLAN;

                        Base.FBase.DefaultIcon = WMS.Properties.Resources.wms;

                        Base.Others.SetFontScale(Cache.FontName, (float)Cache.FontScale, Cache.FontBold);
                        _CreateShortCut2Startup();

                        // Blocks until the login form and its message loop end; the Uklid call
                        // below runs only on a normal return.
                        using (Base.Trace.TraceScope tsrun = Others.Trace.CreateScope("RUN LOGIN")) Application.Run(new FLogin());

                        Uklid();
                    }
                    catch (UpdateProgramException)
                    {
                        tsProgram.WriteInfo("Aktualizace klienta");
                        AktualizujKlienta = true;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure is logged, shown, cleaned up, and ends the
                        // application.
                        Auditlog.AddToAuditlog("UnhandledException\r\n" + ex.ToString());

                        MessageBox.Show(ex.ToString(), "Chyba programu");

                        Uklid();
                        Application.Exit();
                    }
                }

                if (AktualizujKlienta)
                {
                    try
                    {
                        List<string> ls = new List<string>();

                        // An empty server name becomes an exception caught below, so the update is
                        // reported instead of started.
                        if (string.IsNullOrEmpty(ServerProAktualizaci))
                            throw new ApplicationException("Nebyl předán název serveru pro aktualizaci klienta.");

                        // The updater receives /u: with ClientUpdate.asmx appended to the server
                        // name, and /wa: with the current network credentials in the same
                        // user;password;domain form that Main itself accepts.
                        ls.Add("/u:" + Path.Combine(ServerProAktualizaci, @"ClientUpdate.asmx"));

                        if (XmlConnector.Credentials != null)
                        {
                            NetworkCredential nc = XmlConnector.Credentials as NetworkCredential;
                            if (nc != null)
                            {
                                ls.Add(string.Format("/wa:{0};{1};{2}", nc.UserName, nc.Password, nc.Domain));
                            }
                        }

                        // The updater is started and Main returns without waiting for it.
                        Process.Start(Path.Combine(Cache.AppPath, @"WMSUpdate.exe"), string.Join(" ", ls.ToArray()));
                    }
                    catch (Exception ex)
                    {
                        Auditlog.AddToAuditlog("Chyba aktualizace\r\n" + ex.ToString());

                        MessageBox.Show(ex.ToString(), "Chyba aktualizace");
                    }
                }
            }
        }

        /// <summary>
        /// Last-resort handler: logs and shows the exception text, releases resources and exits.
        /// </summary>
        private static void _OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Auditlog.AddToAuditlog("UnhandledException\r\n" + ex.ToString());

            MessageBox.Show(ex.ToString(), "Chyba programu");

            Uklid();
            Application.Exit();
        }

        /// <summary>
        /// Uvolni kriticke zdroje pouzivane aplikaci.
        /// </summary>
        private static void Uklid()
        {
            // The lock stream and key capture exist only on Windows CE, so they are released only
            // there.
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                Coredll.AllKeys(false);
                _LockFileStream.Close();
            }
            MobileDevice.ShowHideTaskBar(true);

            MobileDevice.Dispose();
            Base.MessagingCE.MessagingCEForm.KillThreadsWithAbort();
        }

        private static void _RenameShadows()
        {
            // Each *.shadow file replaces the file of the same name minus the 7-character .shadow
            // suffix, e.g. x.dll.shadow overwrites x.dll. GetFiles returns full paths, so
            // Path.Combine leaves them unchanged.
            string[] fileNames = Directory.GetFiles(Cache.AppPath, "*.shadow");
            foreach (string file in fileNames)
            {
                _UncheckReadOnly(Path.Combine(Cache.AppPath, file));
                string newFile = file.Remove(file.Length - 7, 7);
                // The target is deleted first because File.Move fails when the destination exists.
                File.Delete(newFile);
                File.Move(Path.Combine(Cache.AppPath, file), Path.Combine(Cache.AppPath, newFile));
                File.Delete(Path.Combine(Cache.AppPath, file));
            }
        }

        /// <summary>
        /// Hledani okna s jiz spustenou aplikaci
        /// </summary>
        /// <returns>True - aplikace neni spustena</returns>
        private static bool _KontrolaSpusteni()
        {
            int hwnd = 0;
            try
            {
                // Looks for a window with that class and the caption Login; any DLL or entry-point
                // error leaves hwnd at 0, so the check reports no running instance.
                hwnd = Coredll.FindWindow("#NETCF_AGL_BASE_", "Login");
            }
            catch (DllNotFoundException) { }
            catch (MissingMethodException) { }

            if (hwnd > 0) return false;

            return true;
        }

        private static void _CreateShortCut2Startup()
        {
            // Only on Windows CE with HesloUkonceni set; an existing link is left as it is, and
            // errors are reported without stopping startup.
            if (MobileDevice.IsWinCE && !string.IsNullOrEmpty(Cache.HesloUkonceni))
            {
                try
                {
                    string spath = MobileDevice.GetSpecilaFolderPath(MobileDevice.SpecialFolder.Startup);
                    if (!String.IsNullOrEmpty(spath))
                    {
                        Assembly cas = Assembly.GetExecutingAssembly();
                        spath = Path.Combine(spath, cas.GetName().Name + ".lnk");
                        if (!File.Exists(spath))
                        {
                            Others.CreateLink(cas.GetModules()[0].FullyQualifiedName, spath, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex);
                }
            }
        }

        private static void _UncheckReadOnly(String file)
        {
            FileInfo fi = new FileInfo(file);
            // The flag is tested first because subtracting an unset flag would change other
            // attribute bits.
            if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                fi.Attributes -= FileAttributes.ReadOnly;
        }
    }

    /// <summary>
    /// Installed process-wide by Main; CheckValidationResult accepts a certificate only when
    /// problem is 0, meaning no validation error was reported.
    /// </summary>
    public class TrustAllCertificatePolicy : System.Net.ICertificatePolicy
    {
        public TrustAllCertificatePolicy()
        {}

        public bool CheckValidationResult(ServicePoint sp, System.Security.Cryptography.X509Certificates.X509Certificate cert, WebRequest req, int problem)
        {
            return problem == 0;
        }
    }
}
