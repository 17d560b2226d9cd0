/*
 * Holds process-wide application state in static members: session values (user, module, warehouse)
 * assigned elsewhere, settings loaded from the server by GetWmsConfig, and client settings read
 * from and written to the XML file client.config in the directory of the executing assembly. Every
 * config property goes through the private _GetConfigElement/_SetConfigElement pair. That pair
 * loads the whole file on each call, finds a section element by tag name (optionally the one whose
 * ID attribute matches), and then finds the key element with a matching name attribute. Some
 * properties keep the string they read in a private field, so the file is read once; the others
 * read the file again on every access. Connection-scoped properties find their section through
 * Config_ActiveConnectionID; when it is empty, the first connection section is used.
 */
namespace WMS {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;
    using Base;
    using Message = Base.Message;
    using static WMS.FFunction;
    using static WMS.XML;
    /// <summary>
    /// Struktura pro obsluhu XML configu
    /// </summary>
    public static class Cache {
        public const string CONFIG_XSD_FILE = "WMS.xsd";
        public const string WMS_DOWNLOADER_FILE = "WMSDownloader.dll";
        public const string WMS_UPDATE_FILE = "WMSUpdate.exe";
        /// <summary>
        /// File name, relative to AppPath. HesloUkonceni reads its first line and its setter
        /// overwrites the file.
        /// </summary>
        private const string PASSWORD_FILE = "Pass.txt";
        /// <summary>
        /// Used here only in error messages; the load and save paths spell the same name as a
        /// literal, so both must change together.
        /// </summary>
        public const string CONFIG_FILE = "client.config";
        /// <summary>
        /// Function list of the current module; F22101 scans it for the function number it has to
        /// launch.
        /// </summary>
        public static FunctionInfo[] ModulFIs;
        /// <summary>
        /// Created anew each time GetWmsConfig applies a settings row, and null before the first
        /// successful call.
        /// </summary>
        public static BarCodeParser BcParser;

        /// <summary>
        /// Lowercased text of settings/AllKeys. An empty value counts as not loaded, so an empty
        /// key in the file is read again on every access.
        /// </summary>
        private static string _AllKeys;
        public static bool AllKeys {
            get
            {
                if (string.IsNullOrEmpty(_AllKeys))
                    _AllKeys = _GetConfigElement("settings", "AllKeys", "0").ToLower();
                // Accepts "true" or "1" after lowercasing; for example "True" in the file becomes
                // "true" and gives true, while the default "0" gives false.
                return _AllKeys == "true" || _AllKeys == "1";
            }
        }

        public static string AppPath {
            // Directory of the first module of the executing assembly; the config and password
            // file paths are all built from it.
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName); }
        }
        public static string AppVersion {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
        /// <summary>
        /// Session values are assigned outside this class; nothing in this class resets them.
        /// </summary>
        public static int UserId;
        public static string UserName;
        public static int Modul;
        public static string ModulName;
        public static int Sklad;
        public static string SkladRefer;
        /// <summary>
        /// OnlineInventura through SablonaKontrolyZpravWMS are set only by GetWmsConfig. When it
        /// returns false they keep their previous values, which start as the type defaults.
        /// </summary>
        public static bool OnlineInventura;
        public static decimal InventurniMez;
        public static bool RychlePotvrzovani;
        public static bool PodporaKardex;
        public static bool ZobrazovatMenu;
        public static int MaximumRadkuKNacteni;
        public static bool ZobrazovatUkoly;
        public static bool OznamovatZmenySkladu;
        public static int IntervalKontrolyZpravWMS;
        public static int SablonaKontrolyZpravWMS;

        /// <summary>
        /// Funkce nastavuje a dohledává eleemnty v XML configu
        /// </summary>
        private static void _SetConfigElement(string section, string name, string val) {
            // An empty id selects the first section with the given tag.
            _SetConfigElement(section, "", name, val);
        } // _SetConfigElement

        /// <summary>
        /// Picks the section, sets the value of the first key whose name matches or appends a new
        /// key element, then saves the whole document. A missing section tag is created under the
        /// root element. When an id is given but no section carries that ID, the loop ends on the
        /// last section and the value is written there. The four listed exceptions are reported
        /// through Globals.CatchEx and nothing is saved; other exceptions reach the caller.
        /// </summary>
        private static void _SetConfigElement(string section, string id, string name, string val) {
            try {
                XmlDocument doc = new XmlDocument();
                doc.Load(Cache.AppPath + "\\client.config");
                XmlElement elSection, el;
                // GetElementsByTagName searches all descendants, not just direct children of the
                // root.
                XmlNodeList sl = doc.DocumentElement.GetElementsByTagName(section);
                if (sl.Count > 0) {
                    elSection = (XmlElement)sl[0];
                    if (!string.IsNullOrEmpty(id)) {
                        elSection = (XmlElement)sl[0];
                        foreach (XmlNode element in sl) {
                            elSection = (XmlElement)element;
                            if (elSection.GetAttribute("ID") == id)
                                break;
                        } // foreach
                    }
                }
                else {
                    elSection = doc.CreateElement(section);
                    doc.DocumentElement.AppendChild(elSection);
                }
                // Keys are also searched among all descendants of the section, so nested key
                // elements can match.
                foreach (XmlNode k in elSection.GetElementsByTagName("key")) {
                    el = (XmlElement)k;
                    if (el.GetAttribute("name") == name) {
                        el.SetAttribute("value", val);
                        // Saving and returning at the first match changes only that key; later
                        // keys with the same name keep their values, matching the getter's
                        // first-match rule.
                        doc.Save(Cache.AppPath + "\\client.config");
                        return;
                    }
                }
                el = doc.CreateElement("key");
                el.SetAttribute("name", name);
                el.SetAttribute("value", val);
                elSection.AppendChild(el);
                doc.Save(Cache.AppPath + "\\client.config");
            } catch (XmlException xe) {
                Globals.CatchEx(xe, null, Message.GetMessage("Konfigurační soubor {0} není správně definován.", CONFIG_FILE));
            } catch (FileNotFoundException fnfe) {
                Globals.CatchEx(fnfe, null, Message.GetMessage("Konfigurační soubor {0} nebyl nalezen.", CONFIG_FILE));
            } catch (FormatException fe) {
                Globals.CatchEx(fe, null, Message.GetMessage("Konfigurační soubor {0} má chybný formát atributu {1}.", CONFIG_FILE, name));
            } catch (UnauthorizedAccessException uae) {
                Globals.CatchEx(uae, null, Message.GetMessage("Konfigurační soubor {0} nelze aktualizovat. Pravděpodobně nemá dostatečná oprávnění.", CONFIG_FILE));
            }
        } // _SetConfigElement
        private static string _GetConfigElement(string section, string name, string def) {
            return _GetConfigElement(section, "", name, def);
        } // _GetConfigElement
        /// <summary>
        /// Returns the value attribute of the first matching key. It returns def when the section
        /// tag is missing, when no key matches, or when the file cannot be loaded or parsed (after
        /// the error has been reported). Sections are chosen by id as in _SetConfigElement,
        /// including the fallback to the last section when no ID matches. A key without a value
        /// attribute gives an empty string, not def.
        /// </summary>
        private static string _GetConfigElement(string section, string id, string name, string def) {
            try {
                XmlDocument doc = new XmlDocument();
                doc.Load(Cache.AppPath + "\\client.config");
                XmlElement elSection, el;
                XmlNodeList sl = doc.DocumentElement.GetElementsByTagName(section);
                if (sl.Count <= 0) {
                    return def;
                }
                if (string.IsNullOrEmpty(id)) {
                    elSection = (XmlElement)sl[0];
                }
                else {
                    elSection = (XmlElement)sl[0];
                    foreach (XmlNode element in sl) {
                        elSection = (XmlElement)element;
                        if (elSection.GetAttribute("ID") == id)
                            break;
                    } // foreach
                }
                foreach (XmlNode k in elSection.GetElementsByTagName("key")) {
                    el = (XmlElement)k;
                    if (el.GetAttribute("name") == name) {
                        return el.GetAttribute("value");
                    }
                } // foreach
            } catch (XmlException xe) {
                Globals.CatchEx(xe, null, Message.GetMessage("Konfigurační soubor {0} není správně definován.", CONFIG_FILE));
            } catch (FileNotFoundException fnfe) {
                Globals.CatchEx(fnfe, null, Message.GetMessage("Konfigurační soubor {0} nebyl nalezen.", CONFIG_FILE));
            } catch (FormatException fe) {
                Globals.CatchEx(fe, null, Message.GetMessage("Konfigurační soubor {0} má chybný formát atributu {1}.", CONFIG_FILE, name));
            }
            return def;
        } // _GetConfigElement
        /// <summary>
        /// Loads server settings through the "wms_config" retrieve and copies only the first row
        /// into the static fields. It returns false without touching any field when the result is
        /// null or has no rows. Flags become true only for the text "A"; online_inventura is
        /// uppercased first, so "a" also counts there. Numeric columns go through
        /// Others.ConvertToInt/ConvertToDecimal with the second argument as the default, e.g. 100
        /// for nactene_radky.
        /// </summary>
        public static bool GetWmsConfig() {
            bool ret = false;
            Retrieve r = new Retrieve("wms_config");
            DataTable dt = r.RetrieveDT();
            if (dt != null && dt.Rows.Count > 0) {
                // online inventura
                OnlineInventura = Convert.ToString(dt.Rows[0]["online_inventura"]).ToUpper() == "A";
                // inventurní mez
                InventurniMez = Others.ConvertToDecimal(dt.Rows[0]["inventurni_mez"], 0);
                // rychle potvrzování
                RychlePotvrzovani = Convert.ToString(dt.Rows[0]["rychle_potvrzovani"]) == "A";
                // kardex
                PodporaKardex = Convert.ToString(dt.Rows[0]["podpora_kardex"]) == "A";
                // zobrazovat menu
                ZobrazovatMenu = Convert.ToString(dt.Rows[0]["zobrazovat_menu"]) == "A";
                // wms úkoly
                ZobrazovatUkoly = Convert.ToString(dt.Rows[0]["wms_ukoly"]) == "A";
                // oznamovat změny skladu - není v závislosti odpojení od sítě
                OznamovatZmenySkladu = Convert.ToString(dt.Rows[0]["oznamovat_zmeny_skladu"]) == "A";
                // doba neaktivity ve vteřinách pro automatické odpojení ze sítě
                XC.CasOdpojeni = Others.ConvertToInt(dt.Rows[0]["automaticke_odpojeni"], 0);
                // maximální počet řádků obsahující daný podklad WMS pro načítání skupiny
                MaximumRadkuKNacteni = Others.ConvertToInt(dt.Rows[0]["nactene_radky"], 100);
                // interval kolikrát se zkouší dohledat WMS zpráva na AIMu, 
                IntervalKontrolyZpravWMS = Others.ConvertToInt(dt.Rows[0]["interval_zprav_wms"], 0);
                // šablona WMS zprávy
                SablonaKontrolyZpravWMS = Others.ConvertToInt(dt.Rows[0]["sablona_zprav_wms"], 22318);
                // case sensitiviteta podle uživatelských nastavení
                if (Convert.ToString(dt.Rows[0]["castecna_shoda_retezcu"]) == "A")
                    FilterBox.DefaultStringOperator = FilterOperator.CONTAINS;
                else
                    FilterBox.DefaultStringOperator = FilterOperator.BEGINNING;
                // BarCodeParser inicializace
                BcParser = new BarCodeParser();

                // Reached only after the first row has been applied and BcParser recreated.
                ret = true;
            }
            return ret;
        }


        /// <summary>
        /// Null or empty means not loaded yet; the setter fills it, so later reads skip the file.
        /// </summary>
        private static string _LogEnabled = null;
        /// <summary>
        /// Zjišťuje zda je zapnuté trasování
        /// </summary>
        public static bool TraceEnabled {
            get {
                if (string.IsNullOrEmpty(_LogEnabled))
                    _LogEnabled = _GetConfigElement("settings", "LogEnabled", "false");
                // Only the exact lowercase "true" enables tracing; "True" or "1" in the file reads
                // as false.
                return _LogEnabled == "true";
            }
            // Updates the cached text, saves it and pushes the flag to Others.TraceEnabled. The
            // getter alone never updates Others.TraceEnabled.
            set {
                _LogEnabled = value ? "true" : "false";
                _SetConfigElement("settings", "LogEnabled", _LogEnabled);
                Others.TraceEnabled = value;
            }
        }
        /// <summary>
        /// Jestli se má ukončit aplikace po logOUT
        /// </summary>
        public static bool TerminateAfterLogout {
            get {
                // Not cached, so the file is loaded on every access; a missing key gives true.
                return _GetConfigElement("settings", "TerminateAfterLogOUT", "true") == "true";
            }
            set {
                // bool.ToString gives "True"/"False", which is lowered so that the getter's exact
                // "true" comparison matches; FontBold and HttpWebRequestKeepAlive do the same.
                _SetConfigElement("settings", "TerminateAfterLogOUT", value.ToString().ToLower());
            }
        }
        /// <summary>
        /// Nastavuje zvuk zvoleného pípaku
        /// </summary>
        public static int Beep {
            // Not cached. Non-numeric text in the file makes Convert.ToInt32 throw FormatException
            // to the caller, because the helper's catch covers only its own body. Ring and
            // FontScale behave the same way, with defaults 3 and 100.
            get { return Convert.ToInt32(_GetConfigElement("settings", "Beep", "1")); }
            set { _SetConfigElement("settings", "Beep", value.ToString()); }
        }
        /// <summary>
        /// Nastavuje zvuk zvoleného zvonku
        /// </summary>
        public static int Ring {
            get { return Convert.ToInt32(_GetConfigElement("settings", "Ring", "3")); }
            set { _SetConfigElement("settings", "Ring", value.ToString()); }
        }
        /// <summary>
        /// Nastavuje název fontu
        /// </summary>
        public static string FontName {
            // Empty default, so an unset font name reads as an empty string.
            get { return _GetConfigElement("settings", "FontName", ""); }
            set { _SetConfigElement("settings", "FontName", value); }
        }
        /// <summary>
        /// Nastavuje velikost fontu
        /// </summary>
        public static int FontScale {
            get { return Convert.ToInt32(_GetConfigElement("settings", "FontScale", "100")); }
            set { _SetConfigElement("settings", "FontScale", value.ToString()); }
        }
        /// <summary>
        /// Nastavuje tučný font pokud je true
        /// </summary>
        public static bool FontBold {
            get { return _GetConfigElement("settings", "FontBold", "false") == "true"; }
            set { _SetConfigElement("settings", "FontBold", value.ToString().ToLower()); }
        }
        /// <summary>
        /// Jestli se má používat v případě potřeby pro rozšíření počtu
        /// paralelních spojení HttpWebRequest.KeepAlive = true
        /// </summary>
        public static bool HttpWebRequestKeepAlive {
            get {
                // A missing or empty key is first written back as "false", so the file gains an
                // explicit entry. The second read returns what is stored. One access therefore
                // loads the file two or three times.
                if (_GetConfigElement("settings", "HttpWebRequestKeepAlive", "") == "")
                    _SetConfigElement("settings", "HttpWebRequestKeepAlive", false.ToString().ToLower());
                return _GetConfigElement("settings", "HttpWebRequestKeepAlive", "false") == "true";
            }
            set {
                _SetConfigElement("settings", "HttpWebRequestKeepAlive", value.ToString().ToLower());
            }
        }
        // fullscreen mode
        private static string _FullScreeenMode = null;
        /// <summary>
        /// Stored as "1"/"0", unlike the "true"/"false" keys above. The text is cached after the
        /// first read, so changes to the file while the program runs are not seen.
        /// </summary>
        public static bool FullScreenMode {
            get {
                if (_FullScreeenMode == null)
                    _FullScreeenMode = _GetConfigElement("settings", "FullScreenMode", "0");
                // Any text other than "1", including "true", reads as false; the three icon
                // properties below use the same rule.
                return _FullScreeenMode == "1";
            }
            set {
                _FullScreeenMode = value ? "1" : "0";
                _SetConfigElement("settings", "FullScreenMode", _FullScreeenMode);
            }
        }
        // ikony ve stavovém řádku
        private static string _ShowIconKeyboard = null;
        /// <summary>
        /// Defaults to "1", so the keyboard icon is on until the key says otherwise; the WLAN and
        /// battery icons default to off.
        /// </summary>
        public static bool ShowIconKeyboard {
            get {
                if (_ShowIconKeyboard == null)
                    _ShowIconKeyboard = _GetConfigElement("settings", "ShowIconKeyboard", "1");
                return _ShowIconKeyboard == "1";
            }
            set {
                _ShowIconKeyboard = value ? "1" : "0";
                _SetConfigElement("settings", "ShowIconKeyboard", _ShowIconKeyboard);
            }
        }

        private static string _ShowIconWLAN = null;
        public static bool ShowIconWLAN {
            get {
                if (_ShowIconWLAN == null)
                    _ShowIconWLAN = _GetConfigElement("settings", "ShowIconWLAN", "0");
                return _ShowIconWLAN == "1";
            }
            set {
                _ShowIconWLAN = value ? "1" : "0";
                _SetConfigElement("settings", "ShowIconWLAN", _ShowIconWLAN);
            }
        }

        private static string _ShowIconBattery = null;
        public static bool ShowIconBattery {
            get {
                if (_ShowIconBattery == null)
                    _ShowIconBattery = _GetConfigElement("settings", "ShowIconBattery", "0");
                return _ShowIconBattery == "1";
            }
            set {
                _ShowIconBattery = value ? "1" : "0";
                _SetConfigElement("settings", "ShowIconBattery", _ShowIconBattery);
            }
        }

        private static string _HesloUkonceni = null;
        public static string HesloUkonceni {
            get {
                // Read once from the first line of the password file and trimmed. A missing or
                // empty file gives an empty string, which is cached like any other value.
                if (_HesloUkonceni == null) {
                    String pc = Path.Combine(AppPath, PASSWORD_FILE);
                    if (File.Exists(pc)) {
                        StreamReader f1 = new StreamReader(pc);
                        _HesloUkonceni = f1.EndOfStream == false ? f1.ReadLine().Trim() : string.Empty;
                        f1.Close();
                    }
                    else
                        _HesloUkonceni = string.Empty;
                }
                return _HesloUkonceni;
            }
            set {
                // Null or empty input is ignored. Any other value overwrites the file without
                // trimming and without a newline.
                if (!string.IsNullOrEmpty(value)) {
                    _HesloUkonceni = value;
                    StreamWriter sw = new StreamWriter(Path.Combine(AppPath, PASSWORD_FILE), false);
                    // Writes through the getter, which now returns the field that was just
                    // assigned.
                    sw.Write(HesloUkonceni);
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// ID of the connection section addressed by the Config_* connection properties.
        /// </summary>
        public static string Config_ActiveConnectionID {
            get { return _GetConfigElement("settings", "ActiveConnection", ""); }
            set { _SetConfigElement("settings", "ActiveConnection", value); }
        }

        public static string[] Config_ConnectionIDs {
            get {
                // Loads the file outside the helpers' error handling, so a missing or malformed
                // file throws to the caller. IDs come back in document order with duplicates
                // dropped; a connection without an ID contributes an empty string.
                XmlDocument doc = new XmlDocument();
                doc.Load(Cache.AppPath + "\\client.config");
                List<string> ids = new List<string>();
                XmlNodeList sl = doc.DocumentElement.GetElementsByTagName("connection");
                for (int i = 0; i < sl.Count; i++) {
                    string id = ((XmlElement)sl[i]).GetAttribute("ID");
                    if (!ids.Contains(id))
                        ids.Add(id);
                }
                return ids.ToArray();
            }
        }

        public static string Config_UrlWs {
            // Each access reads ActiveConnection first, so every connection property loads the
            // file twice.
            get { return _GetConfigElement("connection", Config_ActiveConnectionID, "UrlWs", ""); }
            set { _SetConfigElement("connection", Config_ActiveConnectionID, "UrlWs", value); }
        }

        public static string Config_Profil {
            get { return _GetConfigElement("connection", Config_ActiveConnectionID, "Profil", ""); }
            set { _SetConfigElement("connection", Config_ActiveConnectionID, "Profil", value); }
        }

        public static string Config_Login {
            get { return _GetConfigElement("connection", Config_ActiveConnectionID, "Login", ""); }
            set { _SetConfigElement("connection", Config_ActiveConnectionID, "Login", value); }
        }

        private static string _Config_Language;
        public static string Config_Language {
            get {
                // Cached after the first read. Both reading and setting switch Message.Language,
                // and for "EN" they also add the translations from Globals.WMSTranslates.
                if (string.IsNullOrEmpty(_Config_Language)) {
                    _Config_Language = _GetConfigElement("connection", Config_ActiveConnectionID, "Language", "CZ");
                    Message.Language = _Config_Language;
                    if (_Config_Language == "EN")
                        Message.AddTranslates(Globals.WMSTranslates("EN"));
                }
                return _Config_Language;
            }
            set {
                _Config_Language = value;
                Message.Language = _Config_Language;
                if (_Config_Language == "EN")
                    Message.AddTranslates(Globals.WMSTranslates("EN"));
                _SetConfigElement("connection", Config_ActiveConnectionID, "Language", _Config_Language);
            }
        }

        public static string Config_Domain {
            // Read-only here, with an empty default.
            get { return _GetConfigElement("connection", Config_ActiveConnectionID, "Domain", ""); }
        }

    } // Cache
} // WMS
