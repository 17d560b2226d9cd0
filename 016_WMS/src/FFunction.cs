/*
 * Serves as the base form for warehouse functions, turning scanned or typed values on form tab
 * pages into WMS items that belong to one WMS document header. The constructor builds an empty tab
 * control and calls the AddControls hook. ShowDialog then resolves the document through
 * BeforeLoadFunction and ZalozDokladWMS before the form appears, and LoadNewFormAfter rebuilds
 * every page through ResetCelehoFormulare. DokladWMSArgs, Params, TabControl and CallingTabPage
 * are the state that all these steps share. Derived classes shape the flow through virtual hooks,
 * and OnClosing runs a loop that realizes, cancels or interrupts the document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using BarCodeScanner;
using System.Drawing;

using Base;
using Base.Trace;
using XmlCommunicator;
using Message = Base.Message;

namespace WMS
{
    /// <summary>
    /// Carries the generic document and item workflow. Subclasses plug in through the virtual
    /// members: AddControls, CreatePageControls, CreateNewWmsDocument, the NewEntry hooks,
    /// CheckMnozstvi, and RealizeCheck, RealizeBefore and RealizeAfter. Configuration is read from
    /// Params by string keys. Most flags count as enabled only when they equal "A", compared
    /// case-sensitively.
    /// </summary>
    public class FFunction : FBase
    {
        /// <summary>
        /// The values serve as keys into FormTabPage.WMSRichBoxy and as the default field order
        /// appended by NastavPoradiDimenzi. undefined marks "no box", for example as the starting
        /// focus in InfoFunctionParams and as the box kind for WmsInputForm.
        /// </summary>
        public enum WMSTextBoxesEnum
        {
            umisteni1 = 0,     //Pozice1
            zbozi = 1,         //Zbozi reference
            note = 2,          //Zbozi textName
            sarze = 3,
            vyrobni_cislo = 4,
            merna_jednotka = 5,
            cena_jedn = 6,
            varianta = 7,
            obchodni_pripad = 8,
            utvar = 9,
            nakladovy_okruh = 10,
            podklad = 11,
            vyrobni_prikaz = 12,
            operace_vp = 13,
            jakost = 14,
            exspirace = 15,
            datum_vyroby = 16,
            uz_id1 = 17,
            uz_id2 = 18,
            string_1 = 19,
            string_2 = 20,
            pocet_jednotka = 21,
            umisteni2 = 22,
            baleni = 23,
            undefined = 24
        } //zakladni nastaveni vsech textBoxu pouzivanych odvozenymi objekty. Nesmi zasahnout do nastaviteln? polohy textBoxu

        /// <summary>
        /// This class does not interpret these values. NewEntryCreate only forwards the chosen
        /// value to FCreateVC.InitDialog while serial numbers are being entered.
        /// </summary>
        public enum KontrolaStavuVC
        {
            BezKontroly = 0,
            PoNacteniVsech = 1,
            JeStavem = 2,
            NeniStavem = 3,
            Existuje = 4
        }

        /// <summary>
        /// Wraps an ArrayList so that reads come back typed. The getter casts the stored object
        /// back to WMSTextBoxesEnum, so an element added through the untyped base Add that is not
        /// this enum throws InvalidCastException when it is read.
        /// </summary>
        public class WmsEnumList : ArrayList
        {
            public new WMSTextBoxesEnum this[int index]
            {
                get { return (WMSTextBoxesEnum)base[index]; }
                set { base[index] = value; }
            }
        }

        /// <summary>
        /// The text passes through Base.Message.GetMessage, so callers give a message key or format
        /// string, not the final wording. TestReturnValue, ZalozDokladWMS, NewEntryCreate and
        /// VyberPodklad2DokladWMS all throw it.
        /// </summary>
        public class FFunctionException : ApplicationException
        {
            public FFunctionException(string message)
                : base(Base.Message.GetMessage(message))
            {
            }

            /// <summary>
            /// The arguments are handed to GetMessage together with the format. For example,
            /// ZalozDokladWMS passes the header field label as {0}.
            /// </summary>
            public FFunctionException(string message, params object[] args)
                : base(Base.Message.GetMessage(message,args))
            {
            }
        }

        /// <summary>
        /// Aborts a flow after the user cancels, with no error text of its own. TestReturnValue
        /// throws it for negative results, and ZmenaSkladu catches it to treat a cancelled
        /// warehouse choice as no choice.
        /// </summary>
        public class FSilentException : ApplicationException
        {
            public FSilentException()
                : base("Uživatelské přerušení funkce.")
            {
            }
        }

        /// <summary>
        /// Describes one launchable function. DecodeShortcut compares Hotkey as the decimal string
        /// of an adjusted key code. StdFunkce selects behaviour in InfoFunctionParams,
        /// _OnlineInventura and RealizeWmsDocument.
        /// </summary>
        public struct FunctionInfo
        {
            public int Funkce;
            public string Hotkey;
            public WMSFunkce StdFunkce;
            public string Nazev;
        }

        /// <summary>
        /// These constants are keys of the Hashtable that functions pass to each other, which is
        /// Parametry here. BeforeLoadFunction reads HT_KEY_DOKLAD_WMS and
        /// HT_KEY_FIND_IN_PROCESS_DOCUMENTS, VyberPodklad2DokladWMS reads HT_KEY_PODKLAD, and
        /// InfoFunctionParams writes the reference, subject and podklad keys.
        /// </summary>
        public const string HT_KEY_DOKLAD_WMS = "dokladWms";
        public const string HT_KEY_FIND_IN_PROCESS_DOCUMENTS = "findInProcessDocuments";
        public const string HT_KEY_PODKLAD = "HT_KEY_PODKLAD";
        public const string HT_KEY_PODKLAD_REFER = "HT_KEY_PODKLAD_REFER";
        public const string HT_KEY_ORGANIZACE = "HT_KEY_ORGANIZACE";
        public const string HT_KEY_ZASILKA = "HT_KEY_ZASILKA";
        public const string HT_KEY_REFERENCE = "HT_KEY_REFERENCE";
        public const string HT_KEY_SUBJECT = "HT_KEY_SUBJECT";
        public const string HT_KEY_CALLER = "HT_KEY_CALLER";
        public const string HT_POZICE_VYDEJ = "HT_POZICE_VYDEJ";
        public const string HT_POZICE_ODKUD = "HT_POZICE_ODKUD";
        public const string PAR_TRIDA = "trida";
        public const string PAR_PODKLAD = "podklad";

        /// <summary>
        /// Only ZalozDokladWMS sets this, to true. It does so after asking CreateNewWmsDocument for
        /// a new header, and then it gates printing of the opening document.
        /// </summary>
        protected bool NewWmsDocument = false; // prvni vstup do funkce

        /// <summary>
        /// Holds the caller-supplied parameters and may be null. Every read in this class checks
        /// for null before looking up a key.
        /// </summary>
        protected Hashtable Parametry = null;

        protected TabControl TabControl = null;

        /// <summary>
        /// After a successful item insert, NewEntryCreate switches back to this page when it is set
        /// and differs from the page that collected the item. Selecting any FormTabPage clears it
        /// in TabControl_SelectedIndexChanged.
        /// </summary>
        protected WmsTabPage CallingTabPage = null;

        /// <summary>
        /// VyberTabPage sets this to false only for the duration of its own selection change. Its
        /// finally block restores true even when the selection throws.
        /// </summary>
        protected bool AutoConfirmEnabled = true;

        /// <summary>
        /// Extra parameters added to every grid select built by GetTabSelectArgs. A leading colon
        /// is stripped from each key, so ":zbozi" is sent as "zbozi".
        /// </summary>
        protected Hashtable SqlParams = new Hashtable();

        /// <summary>
        /// True only when "kontrola_pozice" is exactly "A". The default is "N", and a lowercase "a"
        /// counts as false.
        /// </summary>
        protected bool KontrolaPozice
        {
            get
            {
                return Params.GetStringValue("kontrola_pozice", "N").Equals("A");
            }
        }

        public FunctionInfo Finfo
        {
            get
            {
                return _Finfo;
            }
        }

        public FunctionParams Params
        {
            get
            {
                return _Params;
            }
        }

        /// <summary>
        /// Defaults to 0 and is passed as the class argument to the podklad selectors.
        /// VyberPodklady2DokladWMS stores the chosen documents in PodkladyOperaceVP only when this
        /// returns 1190.
        /// </summary>
        protected virtual int PodkladClassNumber
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gives the tab index that ResetCelehoFormulare selects after a reset. A negative or too
        /// large value falls back to the first page.
        /// </summary>
        protected virtual int VychoziZalozka
        {
            get
            {
                return Params.GetInt32Value("vychozi_zalozka", 0);
            }
        }

        /// <summary>
        /// Created in InitializeComponent. It is added to HlavniMenu only when Cache.ZobrazovatMenu
        /// is set, and clicking it calls Close, which runs OnClosing.
        /// </summary>
        protected MenuItem CloseMenu;

        /// <summary>
        /// Stays null until ZalozDokladWMS runs, which replaces it with a new object each time.
        /// DWMSExists guards against the null state.
        /// </summary>
        public Globals.DokladWMSArgs DokladWMSArgs; //WMS hlavicka

        private FunctionInfo _Finfo;

        /// <summary>
        /// NewEntryParseVc fills these inside NewEntryCreate's serial number path, and the same
        /// call reads their row counts immediately afterwards.
        /// </summary>
        private DataTable _VyrobniCisla;
        private DataTable _VyrobniCislaNavic;
        private FunctionParams _Params;

        /// <summary>
        /// The parameters and FunctionParams are created before InitializeComponent, so overrides
        /// of AddControls can already read Params. In this class DokladWMSArgs is still null at
        /// that point, because the document is only resolved in ShowDialog.
        /// </summary>
        public FFunction(FunctionInfo fi, Hashtable param)
            : base(true, Cache.ZobrazovatMenu)
        {
            Parametry = param;
            _Finfo = fi;
            _Params = new FunctionParams(_Finfo.Funkce);
            InitializeComponent();
            // The Contains check keeps the close item from being added to the shared main menu a
            // second time.
            if (Cache.ZobrazovatMenu && !HlavniMenu.MenuItems.Contains(CloseMenu))
                HlavniMenu.MenuItems.Add(CloseMenu);
        }

        /// <summary>
        /// Maps each box kind to a Czech caption through a flat switch. WMSTextBoxesEnum.note has
        /// no case, so it shares the "Undefined" result with undefined and with any out-of-range
        /// value cast to the enum.
        /// </summary>
        public static string WMSTextBoxName(WMSTextBoxesEnum textBoxEnum)
        {
            string name = "";
            switch (textBoxEnum)
            {
                case WMSTextBoxesEnum.zbozi:
                    name = "Zboží";
                    break;
                case WMSTextBoxesEnum.pocet_jednotka:
                    name = "Množství";
                    break;
                case WMSTextBoxesEnum.umisteni1:
                    name = "Pozice 1";
                    break;
                case WMSTextBoxesEnum.umisteni2:
                    name = "Pozice 2";
                    break;
                case WMSTextBoxesEnum.vyrobni_cislo:
                    name = "Výr.Číslo";
                    break;
                case WMSTextBoxesEnum.sarze:
                    name = "Šarže";
                    break;
                case WMSTextBoxesEnum.merna_jednotka:
                    name = "MJ Spec.";
                    break;
                case WMSTextBoxesEnum.cena_jedn:
                    name = "Cena jedn.";
                    break;
                case WMSTextBoxesEnum.varianta:
                    name = "Varianta";
                    break;
                case WMSTextBoxesEnum.obchodni_pripad:
                    name = "Zakázka";
                    break;
                case WMSTextBoxesEnum.utvar:
                    name = "Útvar";
                    break;
                case WMSTextBoxesEnum.nakladovy_okruh:
                    name = "Nák.Okruh";
                    break;
                case WMSTextBoxesEnum.jakost:
                    name = "Jakost";
                    break;
                case WMSTextBoxesEnum.exspirace:
                    name = "Expirace";
                    break;
                case WMSTextBoxesEnum.uz_id1:
                    name = "Uživ.ID1";
                    break;
                case WMSTextBoxesEnum.uz_id2:
                    name = "Uživ.ID2";
                    break;
                case WMSTextBoxesEnum.string_1:
                    name = "String 1";
                    break;
                case WMSTextBoxesEnum.string_2:
                    name = "String 2";
                    break;
                case WMSTextBoxesEnum.operace_vp:
                    name = "Operace VP";
                    break;
                case WMSTextBoxesEnum.vyrobni_prikaz:
                    name = "Výr.Příkaz";
                    break;
                case WMSTextBoxesEnum.podklad:
                    name = "Podklad";
                    break;
                case WMSTextBoxesEnum.datum_vyroby:
                    name = "Dat.výroby";
                    break;
                case WMSTextBoxesEnum.baleni:
                    name = "Balení";
                    break;
                default:
                    name = "Undefined";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Because this method uses new instead of override, only calls made through an
        /// FFunction-typed reference register the parameters and load the document. The parameters
        /// are registered in FSelect.ParametryFunkci first, then BeforeLoadFunction runs. An
        /// exception thrown while the document is being resolved reaches the caller, and the dialog
        /// is not shown.
        /// </summary>
        public new DialogResult ShowDialog()  //nelze support a predchozimi verzemi WMSu
        {
            FSelect.ParametryFunkci.Add(_Finfo, _Params);
            BeforeLoadFunction();
            return base.ShowDialog();
        }

        /// <summary>
        /// Picks the document to open. A positive HT_KEY_DOKLAD_WMS is used directly. Otherwise the
        /// in-progress picker is shown unless HT_KEY_FIND_IN_PROCESS_DOCUMENTS converts to false.
        /// For example, {dokladWms: 15} opens document 15 with no dialog, while
        /// {findInProcessDocuments: false} passes 0 to ZalozDokladWMS, which creates a new header.
        /// </summary>
        protected virtual void BeforeLoadFunction()
        {
            int docId = 0;
            bool findRozpr = true;

            if ((Parametry != null) && Parametry.ContainsKey(FFunction.HT_KEY_DOKLAD_WMS))
            {
                docId = Others.ConvertToInt(Parametry[FFunction.HT_KEY_DOKLAD_WMS], 0);
            }

            if (docId <= 0)
            {
                if ((Parametry != null) && Parametry.ContainsKey(FFunction.HT_KEY_FIND_IN_PROCESS_DOCUMENTS))
                {
                    // Convert.ToBoolean accepts a bool or a string such as "false". Any other
                    // value throws here and stops ShowDialog.
                    findRozpr = Convert.ToBoolean(Parametry[FFunction.HT_KEY_FIND_IN_PROCESS_DOCUMENTS]);
                }

                if (findRozpr)
                {
                    NajdiRozpracovaneDoklady(Finfo, out docId);
                }
            }

            ZalozDokladWMS(docId);
        }

        /// <summary>
        /// The form is named after ToString, and the tab control is docked to fill the form.
        /// AddControls runs while layout is suspended, so the pages added by derived classes are
        /// laid out in a single pass when ResumeLayout is called.
        /// </summary>
        private void InitializeComponent()
        {
            using (TraceScope tr = Others.Trace.CreateScope("InitializeComponent", this))
            {
                this.SuspendLayout();
                this.Name = this.ToString();

                CloseMenu = new MenuItem();
                CloseMenu.Text = Message.GetMessage("Konec");
                CloseMenu.Click += new EventHandler(this._MenuItemCloseClick);

                TabControl = new TabControl();
                TabControl.SuspendLayout();
                TabControl.Name = "_TabControl";
                TabControl.SelectedIndex = 0;
                TabControl.SelectedIndexChanged += new EventHandler(TabControl_SelectedIndexChanged);
                TabControl.Dock = DockStyle.Fill;
                TabControl.TabIndex = 0;
                this.Controls.Add(TabControl);

                AddControls();
                
                TabControl.ResumeLayout(false);
                this.ResumeLayout(false);
            }
        }

        /// <summary>
        /// An empty hook. Derived classes add their tab pages to TabControl here.
        /// </summary>
        protected virtual void AddControls()
		{
		}

        /// <summary>
        /// Returns the list passed as zacatek, extended in place, so the caller's list is modified
        /// as well. The order is: the caller's entries, then the names from "poradi_atributu", then
        /// every remaining enum value in declaration order, with no duplicates. For example,
        /// [zbozi] with "sarze,zbozi" gives zbozi, sarze, umisteni1, note, vyrobni_cislo and so on
        /// up to undefined.
        /// </summary>
        public static List<WMSTextBoxesEnum> NastavPoradiDimenzi(List<WMSTextBoxesEnum> zacatek, FFunction funkce)
        {
            List<WMSTextBoxesEnum> result = zacatek;

            string valuePrefix = funkce.Params.GetStringValue("poradi_atributu", "");
            string[] atributySeznam = new string[] { };
            if(!string.IsNullOrEmpty(valuePrefix)) atributySeznam = valuePrefix.Split(',');
            foreach (string item in atributySeznam)
            {
                // Enum.Parse is case-sensitive here, so a misspelled or wrongly cased name in the
                // parameter throws ArgumentException and stops the ordering.
                WMSTextBoxesEnum box = (WMSTextBoxesEnum)Enum.Parse(typeof(WMSTextBoxesEnum), item, false);
                if(!result.Contains(box))
                    result.Add(box);
            }

            // Lists every enum value in declaration order, undefined included. It supplies the
            // fallback positions for boxes that neither the caller nor the parameter mentioned.
            WMSTextBoxesEnum[] order = new WMSTextBoxesEnum[] {
                                        WMSTextBoxesEnum.umisteni1,
                                        WMSTextBoxesEnum.zbozi,
                                        WMSTextBoxesEnum.note,
                                        WMSTextBoxesEnum.sarze,
                                        WMSTextBoxesEnum.vyrobni_cislo,
                                        WMSTextBoxesEnum.merna_jednotka,
                                        WMSTextBoxesEnum.cena_jedn,
                                        WMSTextBoxesEnum.varianta,
                                        WMSTextBoxesEnum.obchodni_pripad,
                                        WMSTextBoxesEnum.utvar,
                                        WMSTextBoxesEnum.nakladovy_okruh,
                                        WMSTextBoxesEnum.podklad,
                                        WMSTextBoxesEnum.vyrobni_prikaz,
                                        WMSTextBoxesEnum.operace_vp,
                                        WMSTextBoxesEnum.jakost,
                                        WMSTextBoxesEnum.exspirace,
                                        WMSTextBoxesEnum.datum_vyroby,
                                        WMSTextBoxesEnum.uz_id1,
                                        WMSTextBoxesEnum.uz_id2,
                                        WMSTextBoxesEnum.string_1,
                                        WMSTextBoxesEnum.string_2,
                                        WMSTextBoxesEnum.pocet_jednotka,
                                        WMSTextBoxesEnum.umisteni2,
                                        WMSTextBoxesEnum.baleni,
                                        WMSTextBoxesEnum.undefined };

            foreach (WMSTextBoxesEnum box in order)
            {
                if(!result.Contains(box))
                    result.Add(box);
            }

            return result;
        }

        /// <summary>
        /// Only F1 to F14, with any modifiers, or the digits 0 to 9 with a modifier are considered.
        /// Shift adds 1024 and Control adds 256 to the key value, while other modifier combinations
        /// add nothing. For example, Ctrl+F2 gives 113 + 256 = 369 and matches a function whose
        /// Hotkey is "369". The first match in Cache.ModulFIs wins.
        /// </summary>
        public static bool DecodeShortcut(KeyEventArgs e, out FunctionInfo funkceInfo)
        {
            funkceInfo = new FunctionInfo();
            bool foundStd = false;
            try
            {
                if ((e.KeyValue >= (int)Keys.F1 && e.KeyValue <= (int)Keys.F14)
                    || ((e.KeyValue >= (int)Keys.D0 && e.KeyValue <= (int)Keys.D9) && e.Modifiers != Keys.None))
                {
                    int std = e.KeyValue;

                    // The modifier checks use equality, so Ctrl+Shift matches neither branch and
                    // the plain key value is looked up.
                    if (e.Modifiers == Keys.Shift) std += 1024;
                    else if (e.Modifiers == Keys.Control) std += 256;


                    foreach (FFunction.FunctionInfo fi in Cache.ModulFIs)
                    {
                        if (!string.IsNullOrEmpty(fi.Hotkey) && fi.Hotkey == std.ToString())
                        {
                            funkceInfo = fi;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to Globals.CatchEx and the method returns false, so OnKeyDown treats
                // the key as no shortcut.
                Globals.CatchEx(ex);
            }
            return foundStd;
        }

        /// <summary>
        /// Converts the value to decimal, using 0 when conversion fails, and prints up to six
        /// decimals without trailing zeros. Because of the leading "#", zero prints as an empty
        /// string and 0.5 prints as ".5". The separator follows the current culture.
        /// </summary>
        public static string DecimalOn2Digits(object value)
        {
            decimal val = Others.ConvertToDecimal(value, 0);
            return val.ToString("#.######");
        }

        /// <summary>
        /// Builds a single-column table, "serial_number", with one row per string. A null sequence
        /// gives an empty table that still has the column, so insert code can read it either way.
        /// </summary>
        protected static DataTable ConvertList2Table(IEnumerable<string> serialNumbers)
        {
            DataTable result = new DataTable("serialNumbers");
            result.Columns.Add(new DataColumn("serial_number", typeof(string)));
            if (serialNumbers != null)
            {
                foreach (string serial in serialNumbers)
                {
                    DataRow row = result.NewRow();
                    row["serial_number"] = serial;
                    result.Rows.Add(row);
                }
            }
            return result;
        }



        /// <summary>
        /// A typed text wins, and an empty one falls back to the box default. A null box gives an
        /// empty string, never null.
        /// </summary>
        public static string GetTextValueFromRichBox(RichBox rb)
        {
            string valueText = string.Empty;
            if (rb != null)
            {
                valueText = string.IsNullOrEmpty(rb.TextValue) ? rb.DefaultTextValue : rb.TextValue;
            }
            return valueText;
        }

        /// <summary>
        /// A subject of 0 counts as unset and falls back to DefaultSubject. A null box gives 0.
        /// </summary>
        public static int GetSubjectValueFromRichBox(RichBox rb)
        {
            int valueSubject = 0;
            if (rb != null)
            {
                valueSubject = rb.SubjectValue == 0 ? rb.DefaultSubject : rb.SubjectValue;
            }
            return valueSubject;
        }

        /// <summary>
        /// Builds the server call that fills a grid tab. The current document, transport device,
        /// position, user, warehouse, session and podklad are sent as user data, with a null
        /// podklad sent as 0. selectCode picks the query, for example "select_2" from
        /// RefreshTabPage. The function, class and folder ids are fixed here.
        /// </summary>
        protected virtual XMLRunArgs GetTabSelectArgs(string selectCode)
        {
            XMLRunArgs args = new XMLRunArgs(); //volani selectu se serialovym cislem
            UserDataParams udp = new UserDataParams();
            udp.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
            udp.AddParameter("prepravni_zarizeni", DokladWMSArgs.PrepravniZarizeni);
            udp.AddParameter("umisteni1", DokladWMSArgs.Umisteni1);
            udp.AddParameter("userid", Cache.UserId);
            udp.AddParameter("sklad", Cache.Sklad);
            udp.AddParameter("sessionID", XML.XC.SessionToken);
            udp.AddParameter(FFunction.PAR_PODKLAD, (DokladWMSArgs.Podklad.IsNull) ? 0 : (int)DokladWMSArgs.Podklad);
            args.UserData.Add(udp);

            args.FunctionID = 22643; //Id funkce pro ziskavani WMS dat
            args.ClassID = 22257;
            args.FolderID = 22157;
			args.SubjectID.Add(Finfo.Funkce);

            args.Parametry.Add("id_selectu", selectCode);

            // The SqlParams entries are added after the fixed context parameters, with a leading
            // colon removed from each key.
            foreach (string item in SqlParams.Keys)
            {
                string itemName = item;
                if (itemName.StartsWith(":")) itemName = itemName.Remove(0, 1);
                udp.AddParameter(itemName, SqlParams[item]);
            }
            return args;
        }

        /// <summary>
        /// With a podklad reference the title becomes "(reference) function name", and without one
        /// it is the function name alone. ZalozDokladWMS calls this at its end, so the title
        /// follows every document change.
        /// </summary>
        protected virtual void SetFormTitle()
        {
            if (!string.IsNullOrEmpty(DokladWMSArgs.PodkladRefer))
                this.Text = string.Format("({0}) {1}", DokladWMSArgs.PodkladRefer, Finfo.Nazev);
            else
                this.Text = this.Text = Finfo.Nazev;
        }

		/// <summary>
		/// Fills the shortcut parameters the same way as the info functions, letting
		/// InfoFunctionParams pick the page itself. When nothing is added, OnKeyDown refuses to
		/// start the shortcut.
		/// </summary>
		protected virtual void SetShortCutParams(FunctionInfo fi, ref Hashtable par)
		{
			InfoFunctionParams(null, fi.StdFunkce, ref par);
		}

        /// <summary>
        /// Called by ResetFormTabPage after the page's boxes are cleared. The default page shows
        /// only the goods box, and derived classes override it to build their own fields.
        /// </summary>
        protected virtual void CreatePageControls(FormTabPage tabpage)
        {
            tabpage.CreateWMSBox(WMSTextBoxesEnum.zbozi);
        }

        /// <summary>
        /// Extra buttons added here appear in the closing dialog between "Přerušit" and
        /// "Stornovat". Their return values must differ from -1 to -5, because OnClosing handles
        /// those codes before it calls CloseMenuOnClick.
        /// </summary>
        protected virtual void CloseMenuAddItems(ref QuestionForm.MenuButtons menuButtons)
        {
        }

        /// <summary>
        /// OnClosing passes its loop-exit flag as the second argument and its cancel flag as the
        /// third. Setting the second argument to true therefore ends the closing loop, and since
        /// the default leaves the cancel flag false, the form closes.
        /// </summary>
        protected virtual void CloseMenuOnClick(int return_value, ref bool zavritFormular, ref bool pokracovat)
        {
            zavritFormular = true;
        }

        /// <summary>
        /// Enables the "Ukončit a další" closing button, return code -5, when "ukoncitAdalsi" is
        /// "A".
        /// </summary>
        protected virtual bool ShowDalsiOnClosing()
        {
            return Params.GetStringValue("ukoncitAdalsi", "N") == "A";
        }

        /// <summary>
        /// When true, _UkoncitAdalsi shows the in-progress picker before opening the next document.
        /// The default false makes it start a new one.
        /// </summary>
        protected virtual bool HledatDalsiRozpracovane()
        {
            return false;
        }

        protected virtual bool ShowStornoOnClosing()
        {
            return false;
        }

        /// <summary>
        /// Must return the id of a newly created header. The default 0 leaves the form with an
        /// empty DokladWMSArgs that carries only the function number.
        /// </summary>
        protected virtual int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            return 0;
        }

        /// <summary>
        /// Returning false makes RealizeWmsDocument return false before anything is saved, so the
        /// closing dialog is shown again.
        /// </summary>
        protected virtual bool RealizeCheck()
        {
            return true;
        }

        /// <summary>
        /// Returning false skips the server realization, so RealizeWmsDocument returns false even
        /// though any header changes were already saved.
        /// </summary>
        protected virtual bool RealizeBefore()
        {
            return true;
        }

        /// <summary>
        /// Called only after a successful realization, once DokladWMSArgs has been refreshed, and
        /// it receives the server result.
        /// </summary>
        protected virtual void RealizeAfter(XmlResult result)
        {
        }

        /// <summary>
        /// Shows the "rozpracovane" picker for this function every time, with OK, New and Cancel
        /// buttons. ConfigRozpracovane may adjust the settings first, and the dialog colours are
        /// set after that. The selected integer is returned through document, and ZalozDokladWMS
        /// treats any value of 0 or less as a request for a new header.
        /// </summary>
        protected virtual void NajdiRozpracovaneDoklady(FFunction.FunctionInfo fi, out int document)
        {
            document = 0;
            UserDataParams udp = new UserDataParams(fi.Funkce);
            FSelect.Config fSelectConfig = new FSelect.Config("rozpracovane", udp);
            // AlwaysShowDialog keeps the picker visible even when it would have a single
            // candidate, so the user can still choose New.
            fSelectConfig.AlwaysShowDialog = true;
            fSelectConfig.Buttons = FSelect.ButtonsEnum.OkNovyStorno;
            fSelectConfig.Nadpis = Message.GetMessage("Výběr rozpr. dokladu");
            ConfigRozpracovane(ref fSelectConfig);

            using (FSelect fSelect = new FSelect(fSelectConfig))
            {
                fSelect.CaptionBackColor = Color.DarkGreen;
                fSelect.CustomColor = Color.LightGreen;
                document = fSelect.GetIntValue;
            }
        }

        /// <summary>
        /// An empty hook for changing the in-progress picker's settings before it is opened.
        /// </summary>
        protected virtual void ConfigRozpracovane(ref FSelect.Config config)
        {

        }

        /// <summary>
        /// Přečte stav navázaného podkladu funkcí JeVydano
        /// </summary>
        /// <returns>vrací true pokud je je stav podkladu nastaven</returns>
        protected bool JeVseVydano()
        {
            // Starts as true, so a document without a podklad, or a failed query, counts as fully
            // issued. When the query succeeds, the result is true only if the first cell of the
            // first row is 0.
            bool result = true;
            if (DokladSPodkladem)
            {
                Retrieve vydano = new Retrieve(JeVseVydanoCode());
                vydano.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
                vydano.AddParameter(FFunction.PAR_PODKLAD, DokladWMSArgs.Podklad);
                vydano.AddParameter("funkceWMS", DokladWMSArgs.FunkceWMS);
                DataTable vydanoDT = vydano.RetrieveDT();
                //vydanoDT = 1 pokud je stav dokladu nastaven
                if (vydano.IsSuccess) result = Convert.ToInt32(vydanoDT.Rows[0][0]) == 0;
            }
            return result;
        }

        /// <summary>
        /// Names the query used by JeVseVydano. Derived classes override it to check with a
        /// different query.
        /// </summary>
        protected virtual string JeVseVydanoCode()
        {
            return "je_vydano";
        }

        /// <summary>
        /// By default copies the current and default values from the page's goods info through
        /// BaseDefaults. Planning functions can use BasePlanDefaults instead.
        /// </summary>
        protected virtual void LoadDefaults(FormTabPage tabPage, WMSTextBoxesEnum key, ref EditMode mode)
        {
            BaseDefaults(tabPage.ZIA, key, ref mode);
        }

        /// <summary>
        /// The result is written to the item only when it is positive, so returning 0 leaves the
        /// item's first position unset.
        /// </summary>
        protected virtual int NewEntryUmisteni1(FormTabPage tabSber, string typ)
        {
            return tabSber.umisteni1;
        }

        protected virtual int NewEntryUmisteni2(FormTabPage tabSber, string typ)
        {
            return tabSber.umisteni2;
        }

        /// <summary>
        /// Returning false aborts NewEntryCreate with FSilentException. Overrides must assign both
        /// output tables.
        /// </summary>
        protected virtual bool NewEntryParseVc(FormTabPage tabSber, string typ, FCreateVC f, out DataTable vyrobniCisla, out DataTable vyrobniCislaNavic)
        {
            return BaseNewEntryParseVc(tabSber, typ, f, out vyrobniCisla, out vyrobniCislaNavic);
        }

        /// <summary>
        /// Takes the collected serial numbers from the dialog and turns its list of extra serial
        /// numbers into the single-column table built by ConvertList2Table.
        /// </summary>
        protected bool BaseNewEntryParseVc(FormTabPage tabSber, string typ, FCreateVC f, out DataTable vyrobniCisla, out DataTable vyrobniCislaNavic)
        {
            vyrobniCisla = f.VyrobniCislaDT;
            vyrobniCislaNavic = ConvertList2Table(f.VyrobniCislaNavic);
            return true;
        }

        protected virtual bool NewEntryParsePocet(FormTabPage tabSber, decimal mnozstviZZMJ, Globals.PolozkaWMSArgs polozkaWMS)
        {
            return BaseNewEntryParsePocet(tabSber, mnozstviZZMJ, polozkaWMS);
        }

        /// <summary>
        /// Splits the base quantity by item type. Type "P" (planned) stores the quantity as
        /// pocet_plan and sets pocet to 0, while any other type stores it as pocet with a null
        /// plan. pocet_navic is always 0. For example, "P" with 5 gives pocet 0 and plan 5.
        /// </summary>
        protected bool BaseNewEntryParsePocet(FormTabPage tabSber, decimal mnozstviZZMJ, Globals.PolozkaWMSArgs polozkaWMS)
        {
            polozkaWMS.pocet_navic = 0;
            if (polozkaWMS.typ == "P") //planovana
            {
                polozkaWMS.pocet = 0;
                polozkaWMS.pocet_plan = mnozstviZZMJ;
            }
            else
            {
                polozkaWMS.pocet = mnozstviZZMJ;
                polozkaWMS.pocet_plan = SqlDecimal.Null;
            }
            return true;
        }

        /// <summary>
        /// Every serial-numbered item stands for exactly one base unit. Regular serials give pocet
        /// 1, or plan 1 for type "P". Extra serials give pocet 0 and pocet_navic 1, or plan 1 for
        /// type "P". The method always returns true.
        /// </summary>
        private bool _NewEntryPocetVc(FormTabPage tabSber, Globals.PolozkaWMSArgs polozkaWMS, bool navic)
        {
            if (navic)
            {
                polozkaWMS.pocet = 0;
                if (polozkaWMS.typ == "P")
                {
                    polozkaWMS.pocet_navic = 0;
                    polozkaWMS.pocet_plan = 1;
                }
                else
                {
                    polozkaWMS.pocet_navic = 1;
                    polozkaWMS.pocet_plan = SqlDecimal.Null;
                }
            }
            else
            {
                polozkaWMS.pocet_navic = 0;
                if (polozkaWMS.typ == "P")
                {
                    polozkaWMS.pocet = 0;
                    polozkaWMS.pocet_plan = 1;
                }
                else
                {
                    polozkaWMS.pocet = 1;
                    polozkaWMS.pocet_plan = SqlDecimal.Null;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks a selector result: 0 throws FFunctionException with the message, a negative value
        /// throws FSilentException, and a positive value passes. For example, 0 returned from a
        /// header selection shows "Útvar musí být zadán.".
        /// </summary>
        protected void TestReturnValue(int podklad, string message)
        {
            if (podklad == 0)
                throw new FFunctionException(message);
            if (podklad < 0)
                throw new FSilentException();
        }

        /// <summary>
        /// The same as the full overload, with no underlying items table.
        /// </summary>
        protected ArrayList NewEntryCreate(FormTabPage tabSber, bool kumulovatPolozky, KontrolaStavuVC kontrolaStavu)
        {
            return NewEntryCreate(tabSber, kumulovatPolozky, kontrolaStavu, null);
        }

        /// <summary>
        /// Turns the current page into one or more WMS items and returns the ids that the insert
        /// calls returned. The page is validated and an existing header is required. The item is
        /// then filled from every present box, and the base quantity is derived from the entered
        /// quantity. Serial-numbered goods go through the serial dialog and one insert per table,
        /// and other goods go through a single insert. Errors are caught here, so an empty list
        /// means nothing was stored.
        /// </summary>
        protected ArrayList NewEntryCreate(FormTabPage tabSber, bool kumulovatPolozky, KontrolaStavuVC kontrolaStavu, DataTable underlyingItems)
        {
            ArrayList result = new ArrayList();
            using (TraceScope tr = Others.Trace.CreateScope("NewEntryCreate", this, "Typ={0}", tabSber.TypPolozky))
            {
                string messApl = "";
                string messSys = "";
                // A step counter. The catch block writes it to the audit log as "DebugLine:", so a
                // value of 8 means the failure came after the Rozpad was built, for example inside
                // the serial dialog.
                int x = 0;
                try 
                {
                    string errMsgOut = "";
                    // Failed page validation is reported as FFunctionException carrying the page's
                    // own message.
                    if (!tabSber.ZkontrolujHodnotyWMS(out errMsgOut))
                    {
                        throw new FFunctionException(errMsgOut);
                    }
                    // An item needs a header. Without one this throws, and because DWMSExists is
                    // false the catch block then closes the form.
                    if (!DWMSExists)
                    {
                        throw new FFunctionException("Pro novou WMS položku dosud nebyl založen WMS doklad!");
                    }

                    Globals.PolozkaWMSArgs wmsPolozka = new Globals.PolozkaWMSArgs();
                    // The page's item type replaces the item's default only when it is not empty.
                    if (!string.IsNullOrEmpty(tabSber.TypPolozky))
                        wmsPolozka.typ = tabSber.TypPolozky;
                    wmsPolozka.wms_doklad = DokladWMSArgs.DokladWMS;
                    wmsPolozka.zdroj = tabSber.ZIA.CisloSubjektu;
                    wmsPolozka.sklad = tabSber.SkladPolozka;
                    x++;
                    // Positions come through overridable hooks so derived functions can replace
                    // them. Only positive values are copied.
                    int umisteni1 = NewEntryUmisteni1(tabSber, tabSber.TypPolozky);
                    if (umisteni1 > 0)
                    {
                        wmsPolozka.umisteni_1 = umisteni1;
                    }
                    int umisteni2 = NewEntryUmisteni2(tabSber, tabSber.TypPolozky);
                    if (umisteni2 > 0)
                    {
                        wmsPolozka.umisteni_2 = umisteni2;
                    }
                    // The measure unit is set only when the goods info has a positive one.
                    if(tabSber.ZIA.MernaJednotka > 0)
                        wmsPolozka.merna_jednotka = tabSber.ZIA.MernaJednotka;
                    x++;
                    string sarze = string.Empty;
                    // The batch is taken only when the page has a batch box and text in it. Its
                    // relation id is added only when the box carries a positive subject.
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.sarze))
                    {
                        sarze = tabSber.WMSRichBoxy[WMSTextBoxesEnum.sarze].TextValue;
                        if (!string.IsNullOrEmpty(sarze))
                        {
                            wmsPolozka.vyrobni_sarze = sarze;
                            if (tabSber.WMSRichBoxy[WMSTextBoxesEnum.sarze].SubjectValue > 0)
                                wmsPolozka.vyrobni_sarze_rel = tabSber.WMSRichBoxy[WMSTextBoxesEnum.sarze].SubjectValue;
                        }
                    }
                    x++;
                    // Each optional dimension is copied only when its box exists on the page and
                    // its value is positive or not empty. Expiry and production date are copied
                    // whenever their boxes exist, even when they are empty.
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.podklad) && tabSber.podklad > 0)
                        wmsPolozka.podklad = tabSber.podklad;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.cena_jedn) && tabSber.cena_jedn > 0)
                        wmsPolozka.cena_jedn = tabSber.cena_jedn;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.varianta) && tabSber.varianta > 0)
                        wmsPolozka.varianta = tabSber.varianta;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.obchodni_pripad) && tabSber.obchodni_pripad > 0)
                        wmsPolozka.obchodni_pripad = tabSber.obchodni_pripad;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.utvar) && tabSber.utvar > 0)
                        wmsPolozka.utvar = tabSber.utvar;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.nakladovy_okruh) && tabSber.nakladovy_okruh > 0)
                        wmsPolozka.nakladovy_okruh = tabSber.nakladovy_okruh; //+
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.jakost) && tabSber.jakost > 0)
                        wmsPolozka.jakost = tabSber.jakost;
                    x++;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.exspirace)) wmsPolozka.exspirace = tabSber.exspirace;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.datum_vyroby)) wmsPolozka.datum_vyroby = tabSber.datum_vyroby;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.uz_id1) && tabSber.uz_id1 > 0) wmsPolozka.uz_id1 = tabSber.uz_id1;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.uz_id2) && !string.IsNullOrEmpty(tabSber.uz_id2)) wmsPolozka.uz_id2 = tabSber.uz_id2;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.string_1) && !string.IsNullOrEmpty(tabSber.string_1)) wmsPolozka.string_1 = tabSber.string_1;
                    x++;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.string_2) && !string.IsNullOrEmpty(tabSber.string_2)) wmsPolozka.string_2 = tabSber.string_2;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.vyrobni_prikaz) && tabSber.vyrobni_prikaz > 0) wmsPolozka.vyrobni_prikaz = tabSber.vyrobni_prikaz;
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.operace_vp) && tabSber.operace_vp > 0) wmsPolozka.operace_vp = tabSber.operace_vp;

                    // A quantity that is not numeric becomes 0.
                    decimal mnozstviZMJ = Others.ConvertToDecimal(tabSber.WMSRichBoxy[WMSTextBoxesEnum.pocet_jednotka].TextValue, 0);
                    // Converts the entered quantity to the base unit. For example, 2.5 packages
                    // with a conversion factor of 12 give 30 base units.
                    decimal mnozstviZZMJ = mnozstviZMJ * tabSber.ZIA.PrepocetMj;  //pro overeni integer množství
                    x++;
                    string vyrobniCislo = string.Empty;
                    // Goods with a serial box need a whole base quantity. For example, 2.5 × 3 =
                    // 7.5 is refused with an error.
                    if (tabSber.IsWMSExist(WMSTextBoxesEnum.vyrobni_cislo))
                    {
                        vyrobniCislo = tabSber.WMSRichBoxy[WMSTextBoxesEnum.vyrobni_cislo].TextValue;
                        if (mnozstviZZMJ != Math.Round(mnozstviZZMJ))
                            throw new FFunctionException("Množství v základní MJ musí být celočíselné!");
                    }
                    x++;
                    if (tabSber.ZIA.KatalogoveCislo > 0)
                        wmsPolozka.katalogove_cislo = tabSber.ZIA.KatalogoveCislo;
                    if (tabSber.ZIA.Baleni > 0)
                        wmsPolozka.baleni = tabSber.ZIA.Baleni;

                    // A false result from CheckMnozstvi aborts silently. When
                    // "zohlednovat_delitele" is "A", in any case, both positions must also pass
                    // the page's divisibility check.
                    if (!CheckMnozstvi(tabSber, wmsPolozka, mnozstviZZMJ)) throw new FSilentException();
                    if (Params.GetStringValue("zohlednovat_delitele", "N").ToUpper() == "A")
                        if (!tabSber.KontrolujDelitelnost(WMSTextBoxesEnum.umisteni1) || !tabSber.KontrolujDelitelnost(WMSTextBoxesEnum.umisteni2)) throw new FSilentException();

                    // The split describes the goods, warehouse, item and goods info that FCreateVC
                    // needs in order to check serial numbers.
                    Globals.Rozpad dimenze = new Globals.Rozpad(tabSber.ZIA.CisloSubjektu, tabSber.SkladPolozka, wmsPolozka, tabSber.ZIA);
                    x++;

                    // The serial path runs only when a serial number was typed and the base
                    // quantity is positive. In every other case the plain quantity path below is
                    // used.
                    if (!string.IsNullOrEmpty(vyrobniCislo) && mnozstviZZMJ > 0)
                    {
                        using (FCreateVC f = new FCreateVC())
                        {
                            // The dialog collects one serial number per base unit of the quantity.
                            // It must return at least one number, or the entry fails.
                            f.InitDialog(mnozstviZZMJ, vyrobniCislo, dimenze, kontrolaStavu);
                            if (f.VyrobniCislaDT.Rows.Count <= 0)
                                throw new FFunctionException("Nebylo zadáno ani jedno výrobní číslo.");
                            // Writes the collected numbers back into the serial box as an "EDIT:"
                            // value so the page shows what was entered.
                            RichBoxValues vals = new RichBoxValues(0, "EDIT:"+f.VyrobniCislaToString(), CheckState.Unchecked);
                            tabSber.WMSRichBoxy[WMSTextBoxesEnum.vyrobni_cislo].SetRichBoxValues(vals, false);
                            if (!NewEntryParseVc(tabSber, tabSber.TypPolozky, f, out _VyrobniCisla, out _VyrobniCislaNavic)) throw new FSilentException();
                        }
                        // Repaints the form after the modal dialog has been disposed and before
                        // the inserts run.
                        Refresh();
                        // Regular serials are inserted first and extra serials second. Each call
                        // sets the counts through _NewEntryPocetVc and sends the whole table.
                        // Accumulation is always off in this path.
                        if (_VyrobniCisla.Rows.Count > 0)
                        {
                            if (!_NewEntryPocetVc(tabSber, wmsPolozka, false)) throw new FSilentException();
                            result.AddRange(NewEntryInsert(tabSber, wmsPolozka, _VyrobniCisla, underlyingItems, ref messApl, ref messSys, false));
                        }
                        if (_VyrobniCislaNavic.Rows.Count > 0)
                        {
                            if (!_NewEntryPocetVc(tabSber, wmsPolozka, true)) throw new FSilentException();
                            result.AddRange(NewEntryInsert(tabSber, wmsPolozka, _VyrobniCislaNavic, underlyingItems, ref messApl, ref messSys, false));
                        }
                    }
                    else
                    {
                        // Only the plain path passes kumulovatPolozky on to the insert.
                        if (!NewEntryParsePocet(tabSber, mnozstviZZMJ, wmsPolozka)) throw new FSilentException();
                        result.AddRange(NewEntryInsert(tabSber, wmsPolozka, null, underlyingItems, ref messApl, ref messSys, kumulovatPolozky));
                    }
                    x++;
                    // When "kontrola_mnozstvi" is "K", a message appears once everything is
                    // issued, and otherwise any earlier message is closed.
                    if (KontrolovatMnozstvi)
                    {
                        if (JeVseVydano())
                            InfoText.Show(tabSber, Message.GetMessage("Všechny položky dokladu byly načteny v plném množství."));
                        else InfoText.Close(tabSber);
                    }
                    x++;
                    // Insert errors are collected in messApl and messSys rather than thrown. They
                    // are shown as a warning when at least one item was stored and as an error
                    // when none was.
                    if (!string.IsNullOrEmpty(messApl))
                        if (result.Count > 0)
                            Message.DetailWarning("Chyba při ukládání WMS položek: {0}", messSys, "\r\n" + messApl);
                        else
                            Message.DetailError("Chyba při ukládání WMS položek: {0}", messSys, "\r\n" + messApl);
                }
                catch (Exception ex)
                {
                    // Any failure, FSilentException included, is passed to Globals.CatchEx, and
                    // the step counter is written to the audit log.
                    Globals.CatchEx(ex,tr);
                    Auditlog.AddToAuditlog("DebugLine:" + x.ToString()+"\r\n");
                    if (!DWMSExists) this.Close();
                }
                finally
                {
                    // Runs even after an error. When at least one item was stored, the page is
                    // reset, the calling page is selected again and online inventory may start.
                    // Focus always moves to the first invalid box.
                    if (result.Count > 0)
                    {
                        // The split is read from the page before ResetPolozkyWMS and
                        // ResetFormTabPage rebuild its boxes.
                        Globals.Rozpad dimenze = new Globals.Rozpad(tabSber.ZIA.CisloSubjektu, tabSber.SkladPolozka, tabSber.umisteni1);
                        tabSber.ResetPolozkyWMS();
                        ResetFormTabPage(tabSber);
                        if (CallingTabPage != null && CallingTabPage != tabSber)
                        {
                            VyberTabPage(CallingTabPage);
                        }
                        _OnlineInventura(dimenze);
                    }
                    tabSber.FocusToFirstNonValid();
                }
            }
            return result;
        }

        /// <summary>
        /// Stores one item and returns the ids from Globals.InsertUpdatePolozkaWMS. A rule
        /// violation or a server rejection is appended to messApl and messSys and returns an empty
        /// list, so NewEntryCreate can keep going and report everything at the end.
        /// </summary>
        protected virtual ArrayList NewEntryInsert(FormTabPage tabSber, Globals.PolozkaWMSArgs polozkaWMS, DataTable serialNumbers, DataTable underlyingItems, ref string messApl, ref string messSys, bool kumulovatPolozky)
        {
            ArrayList result = new ArrayList();

            // Rejects a serial-numbered item whose counts do not describe one unit. pocet 0 with
            // navic 1 passes, while pocet 2 is refused and its sum is reported in the base unit.
            if (!string.IsNullOrEmpty(polozkaWMS.vyrobni_cislo)
                && (polozkaWMS.pocet + polozkaWMS.pocet_navic) != 1 &&
                    polozkaWMS.pocet != 1 && polozkaWMS.pocet != 0)
            {
                messApl += Message.GetMessage("Položka: {0}", tabSber.ZIA.ReferNazev) +
                         ", " + Message.GetMessage("V.Č.: {0}", polozkaWMS.vyrobni_cislo) + ".\r\n";
                messSys += Message.GetMessage("Při zadávání zboží s výrobním číslem musí být počet v základní MJ roven 1. Aktuálně {0}" +
                                              (polozkaWMS.pocet + polozkaWMS.pocet_navic).ToString() + tabSber.ZIA.MjZakladRefer + ".\r\n--------------------------\r\n");
                return result;
            }
            // Derives the quantity in the page's unit, rounded to six decimals. For example, 30
            // base units with a factor of 12 give 2.5.
            if (!polozkaWMS.pocet.IsNull)
            {
                decimal pocetJednotek = Math.Round((decimal)polozkaWMS.pocet / tabSber.ZIA.PrepocetMj, 6);
                polozkaWMS.pocet_jednotka = pocetJednotek;
            }

            // Links the item to the podklad line the page is working on, when there is one.
            if (tabSber.CisloObjektu > 0)
            {
                polozkaWMS.podklad_polozka = tabSber.CisloObjektu;
            }

            // A positive item id on the page makes this an update of that item, in which case
            // accumulation is skipped.
            if (tabSber.PolozkaWMS > 0)
            {
                polozkaWMS.wms_polozka = tabSber.PolozkaWMS;
            }
            else if (kumulovatPolozky) //je pritomne pouze v B-2-3, protoze jen zde se jedna o vracene zbozi, ktere nema relaci na objekt; ostaatani presuny s obj. relacemi se kumuluji v insertu
            {
                _KumulacePolozky(ref polozkaWMS, tabSber.ZIA.PrepocetMj);
            }

            try
            {
                // The insert itself. A server rejection is caught below, and any other exception
                // goes up to NewEntryCreate.
                result = Globals.InsertUpdatePolozkaWMS(polozkaWMS, serialNumbers, underlyingItems);

                // The automatic item label runs when "formular_wms_polozka" is "A", which is the
                // default, and something was stored.
                if (result.Count > 0 && Params.GetStringValue("formular_wms_polozka", "A") == "A")
                {
					try
					{
						int sablona = Params.GetInt32Value("sablona_wms_polozka", 0);
						int pocetKopii = Params.GetInt32Value("vyraz_pocet_kopii_wms_polozka", 0);
				
						// Printing needs both a template id and a copy expression id. The
						// "sql_vyraz" query evaluates that expression for the first stored item,
						// and only a positive "expr" prints.
						if (sablona > 0 && pocetKopii > 0)
						{
							Retrieve r = new Retrieve("sql_vyraz");
							r.AddParameter("subjekt", Others.ConvertToInt(result[0], 0));
							r.AddParameter("vyraz", pocetKopii);
							using (DataTable dt = r.RetrieveDT())
							{
								if (dt.Rows.Count > 0)
								{
									int kopii = Others.ConvertToInt(dt.Rows[0]["expr"], 0);
									if (kopii > 0)
									{
										string sablonaNazev = Params.GetStringValue("sablona_wms_polozka_nazev", "");
										string transformace = Params.GetStringValue("transformace_wms_polozka", "");
										string tiskarna = Params.GetStringValue("tiskarna_wms_polozka", "");
										Globals.TiskDokladu(22265, transformace, sablona, sablonaNazev, tiskarna, kopii, result, false, false);
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						Globals.CatchEx(ex);
					}
                }
            }
            catch (XmlCommunicator.XmlCommunicator.UnsuccessfulXmlDataException xmlEx)
            {
                // The user-facing text and the technical detail are kept apart, and a separator
                // line ends each technical entry.
                messApl += xmlEx.Text + "\r\n";
                messSys += xmlEx.Detail + "\r\n--------------------------\r\n";
            }
            return result;
        }



        /// <summary>
        /// Fills the page's edit and default values from the goods info for one box kind. Usually
        /// Edit holds the current value and Default the proposed one. Kinds with no case, such as
        /// baleni, leave the mode unchanged.
        /// </summary>
        protected void BaseDefaults(Globals.ZboziInfoArgs zia, WMSTextBoxesEnum key, ref EditMode mode)
        {
            string labelValue;
            switch (key)
            {
                case WMSTextBoxesEnum.zbozi:
                    mode.EditText = mode.DefaultText = zia.Reference;
                    mode.EditSubject = mode.DefaulSubject = zia.CisloSubjektu;
                    // A non-empty "zbozi_label" parameter replaces the goods box caption. The
                    // string boxes use "string_1_label" and "string_2_label" the same way.
                    labelValue = Params.GetStringValue("zbozi_label", "");
                    if (!string.IsNullOrEmpty(labelValue)) mode.DefaultLabelValue = labelValue;
                    break;
                case WMSTextBoxesEnum.umisteni1:
                    mode.DefaulSubject = zia.UmisteniDef;
                    mode.DefaultText = zia.UmisteniReferDef;
                    mode.EditText = zia.Umisteni1Refer;
                    mode.EditSubject = zia.Umisteni1;
                    break;
                case WMSTextBoxesEnum.umisteni2:
                    mode.DefaulSubject = zia.Umisteni2Def;
                    mode.DefaultText = zia.Umisteni2ReferDef;
                    mode.EditSubject = zia.Umisteni2;
                    mode.EditText = zia.Umisteni2Refer;
                    break;
                case WMSTextBoxesEnum.vyrobni_cislo:
                    mode.DefaultText = zia.VyrobniCisloReferDef;
                    mode.EditText = zia.VyrobniCisloRefer;
                    break;
                case WMSTextBoxesEnum.sarze:
                    mode.DefaultText = zia.SarzeReferDef;
                    mode.EditText = zia.SarzeRefer;
                    break;
                case WMSTextBoxesEnum.pocet_jednotka:
                    // Quantities are shown through DecimalOn2Digits. The default is set only when
                    // a default quantity exists, and a current quantity of zero shows as an empty
                    // box.
                    if (!zia.PocetJednotkaDef.IsNull) mode.DefaultText = DecimalOn2Digits(zia.PocetJednotkaDef.Value);
                    mode.EditText = DecimalOn2Digits(zia.PocetJednotka);
                    break;
                case WMSTextBoxesEnum.note:
                    mode.DefaultText = zia.Nazev;
                    // A goods name containing "[KARDEX]" turns the note red.
                    if (mode.DefaultText != null && mode.DefaultText.IndexOf("[KARDEX]") >= 0)
                        mode.NoteColor = Color.Red;
                    break;
                case WMSTextBoxesEnum.cena_jedn:
                    if (zia.CenaJednotkaDef > 0) mode.DefaultText = DecimalOn2Digits(zia.CenaJednotkaDef);
                    if (zia.CenaJednotka > 0) mode.EditText = DecimalOn2Digits(zia.CenaJednotka);
                    break;
                case WMSTextBoxesEnum.exspirace:
                    // Dates are shown as day.month.four-digit year without leading zeros, and only
                    // when they are not null.
                    if (!zia.Expirace.IsNull) mode.EditText = zia.Expirace.Value.ToString("d.M.yyyy");
                    if (!zia.ExpiraceDef.IsNull) mode.DefaultText = zia.ExpiraceDef.Value.ToString("d.M.yyyy");
                    break;
                case WMSTextBoxesEnum.datum_vyroby:
                    if (!zia.DatumVyroby.IsNull) mode.EditText = zia.DatumVyroby.Value.ToString("d.M.yyyy");
                    if (!zia.DatumVyrobyDef.IsNull) mode.DefaultText = zia.DatumVyrobyDef.Value.ToString("d.M.yyyy");
                    break;
                case WMSTextBoxesEnum.jakost:
                    mode.EditText = zia.JakostRefer;
                    mode.EditSubject = zia.Jakost;
                    mode.DefaultText = zia.JakostReferDef;
                    mode.DefaulSubject = zia.JakostDef;
                    break;
                case WMSTextBoxesEnum.merna_jednotka:
                    mode.DefaultText = zia.MJSpecialRefer;
                    mode.DefaulSubject = zia.MJSpecial;
                    mode.EditSubject = zia.MJSpecial;
                    mode.EditText = zia.MJSpecialRefer;
                    break;
                case WMSTextBoxesEnum.uz_id1:
                    mode.EditText = zia.UzID1Refer;
                    mode.EditSubject = zia.UzID1;
                    mode.DefaultText = zia.UzID1ReferDef;
                    mode.DefaulSubject = zia.UzID1Def;
                    break;
                case WMSTextBoxesEnum.uz_id2:
                    mode.DefaultText = zia.UzID2ReferDef;
                    mode.EditText = zia.UzID2Refer;
                    break;
                case WMSTextBoxesEnum.string_1:
                    mode.DefaultText = zia.String1Def;
                    mode.EditText = zia.String1;
                    // The box must be confirmed when a default exists and the goods info says "K"
                    // for this string.
                    if (!string.IsNullOrEmpty(mode.DefaultText) && zia.SledovatString1 == "K") mode.Potvrzovany = true;
                    labelValue = Params.GetStringValue("string_1_label", "");
                    if (!string.IsNullOrEmpty(labelValue)) mode.DefaultLabelValue = labelValue;
                    break;
                case WMSTextBoxesEnum.string_2:
                    mode.DefaultText = zia.String2Def;
                    mode.EditText = zia.String2;
                    if (!string.IsNullOrEmpty(mode.DefaultText) && zia.SledovatString2 == "K") mode.Potvrzovany = true;
                    labelValue = Params.GetStringValue("string_2_label", "");
                    if (!string.IsNullOrEmpty(labelValue)) mode.DefaultLabelValue = labelValue;
                    break;
                case WMSTextBoxesEnum.varianta:
                    mode.EditText = zia.VariantaRefer;
                    mode.EditSubject = zia.Varianta;
                    mode.DefaultText = zia.VariantaReferDef;
                    mode.DefaulSubject = zia.VariantaDef;
                    break;
                case WMSTextBoxesEnum.obchodni_pripad:
                    mode.EditText = zia.ZakazkaRefer;
                    mode.EditSubject = zia.Zakazka;
                    mode.DefaultText = zia.ZakazkaReferDef;
                    mode.DefaulSubject = zia.ZakazkaDef;
                    break;
                case WMSTextBoxesEnum.utvar:
                    mode.EditText = zia.UtvarRefer;
                    mode.EditSubject = zia.Utvar;
                    mode.DefaultText = zia.UtvarReferDef;
                    mode.DefaulSubject = zia.UtvarDef;
                    break;
                case WMSTextBoxesEnum.nakladovy_okruh:
                    mode.EditText = zia.NakladovyOkruhRefer;
                    mode.EditSubject = zia.NakladovyOkruh;
                    mode.DefaultText = zia.NakladovyOkruhReferDef;
                    mode.DefaulSubject = zia.NakladovyOkruhDef;
                    break;
                case WMSTextBoxesEnum.vyrobni_prikaz:
                    mode.EditSubject = zia.VyrobniPrikaz;
                    mode.EditText = zia.VyrobniPrikazRefer;
                    break;
                case WMSTextBoxesEnum.operace_vp:
                    mode.EditText = zia.OperaceVPRefer;
                    mode.EditSubject = zia.OperaceVP;
                    break;
                case WMSTextBoxesEnum.podklad:
                    mode.EditSubject = zia.Podklad;
                    mode.EditText = zia.PodkladRefer;
                    break;
            }
        }

        /// <summary>
        /// Fills values for planned items. Default shows the planned value. Goods and positions
        /// must always be confirmed, and each other dimension must be confirmed when it is
        /// mandatory ("A"), or tracked ("A") while planovatUplneDimenze is set. Edit is prefilled
        /// when potvrzovatAutomaticky is set or when the planned value equals the goods default.
        /// </summary>
        protected void BasePlanDefaults(Globals.ZboziInfoArgs zia, WMSTextBoxesEnum key, ref EditMode mode, bool planovatUplneDimenze, bool potvrzovatAutomaticky)
        {
            switch (key)
            {
                case WMSTextBoxesEnum.zbozi:
                    mode.DefaultText = zia.Reference;
                    mode.DefaulSubject = zia.CisloSubjektu;
                    mode.Potvrzovany = true;
                    if (potvrzovatAutomaticky)
                    {
                        mode.EditText = zia.Reference;
                        mode.EditSubject = zia.CisloSubjektu;
                    }
                    break;
                case WMSTextBoxesEnum.umisteni1:
                    mode.DefaultText = zia.Umisteni1Refer;
                    mode.DefaulSubject = zia.Umisteni1;
                    mode.Potvrzovany = true;
                    // For example, a planned position equal to the default position is prefilled
                    // even without automatic confirmation, so the user only has to scan it.
                    if (potvrzovatAutomaticky || (zia.Umisteni1 == zia.UmisteniDef))
                    {
                        mode.EditText = zia.Umisteni1Refer;
                        mode.EditSubject = zia.Umisteni1;
                    }
                    break;
                case WMSTextBoxesEnum.umisteni2:
                    mode.DefaultText = zia.Umisteni2Refer;
                    mode.DefaulSubject = zia.Umisteni2;
                    mode.Potvrzovany = true;
                    if (potvrzovatAutomaticky || (zia.Umisteni2 == zia.Umisteni2Def))
                    {
                        mode.EditText = zia.Umisteni2Refer;
                        mode.EditSubject = zia.Umisteni2;
                    }
                    break;
                case WMSTextBoxesEnum.vyrobni_cislo:
                    mode.DefaultText = zia.VyrobniCisloRefer;
                    mode.DefaulSubject = 0;
                    // For example, a serial number that is tracked but not mandatory needs
                    // confirmation only when complete dimensions are planned.
                    mode.Potvrzovany = (zia.PovinneVyrobniCislo == "A") ||
                                       ((zia.SledovatVyrobniCislo == "A") && planovatUplneDimenze);
                    if (potvrzovatAutomaticky || (zia.VyrobniCisloRefer == zia.VyrobniCisloReferDef))
                    {
                        mode.EditText = zia.VyrobniCisloRefer;
                        mode.EditSubject = 0;
                    }
                    break;
                case WMSTextBoxesEnum.sarze:
                    mode.DefaultText = zia.SarzeRefer;
                    mode.DefaulSubject = 0;
                    mode.Potvrzovany = (zia.PovinneVyrobniSarze == "A") ||
                                       ((zia.SledovatVyrobniSarzi == "A") && planovatUplneDimenze);
                    if (potvrzovatAutomaticky || (zia.SarzeRefer == zia.SarzeReferDef))
                    {
                        mode.EditText = zia.SarzeRefer;
                        mode.EditSubject = 0;
                    }
                    if (!string.IsNullOrEmpty(zia.SarzeNote)) mode.DefaultNote = zia.SarzeNote;
                    break;
                case WMSTextBoxesEnum.pocet_jednotka:
                    // Shows the planned base quantity in the page's unit. For example, 24 with a
                    // factor of 12 shows "2", and the quantity never needs confirmation.
                    decimal placeType = zia.PocetPlan / zia.PrepocetMj;
                    mode.DefaultText = DecimalOn2Digits(placeType);
                    mode.DefaulSubject = 0;
                    mode.Potvrzovany = false;
                    break;
                case WMSTextBoxesEnum.cena_jedn:
                    mode.DefaultText = DecimalOn2Digits(zia.CenaJednotka);
                    mode.DefaulSubject = 0;
                    mode.Potvrzovany = (zia.PovinnaCenaZaJednotku == "A") ||
                                       ((zia.SledovatCenuZaJednotku == "A") && planovatUplneDimenze);
                    if (potvrzovatAutomaticky || (zia.CenaJednotka == zia.CenaJednotkaDef))
                    {
                        mode.EditText = DecimalOn2Digits(zia.CenaJednotka);
                    }
                    break;
                case WMSTextBoxesEnum.exspirace:
                    if (!zia.Expirace.IsNull)
                    {
                        mode.DefaultText = zia.Expirace.Value.ToString("d.M.yyyy");
                        mode.DefaulSubject = 0;
                        mode.Potvrzovany = (zia.PovinnaExpirace == "A") ||
                                           ((zia.SledovatExpiraci == "A") && planovatUplneDimenze);
                        // The expiry case does anything only when the plan has an expiry. Matching
                        // the default needs a non-null default.
                        if (potvrzovatAutomaticky || (!zia.ExpiraceDef.IsNull && (zia.Expirace.Value == zia.ExpiraceDef.Value)))
                        {
                            mode.EditText = zia.Expirace.Value.ToString("d.M.yyyy");
                        }
                    }
                    break;
                case WMSTextBoxesEnum.jakost:
                    mode.DefaultText = zia.JakostRefer;
                    mode.DefaulSubject = zia.Jakost;
                    mode.Potvrzovany = (zia.PovinnaJakost == "A") ||
                                       ((zia.SledovatJakost == "A") && planovatUplneDimenze);
                    if (potvrzovatAutomaticky || (zia.Jakost == zia.JakostDef))
                    {
                        mode.EditText = zia.JakostRefer;
                        mode.EditSubject = zia.Jakost;
                    }
                    break;
                case WMSTextBoxesEnum.uz_id1:
                    mode.DefaultText = zia.UzID1Refer;
                    mode.DefaulSubject = zia.UzID1;
                    mode.Potvrzovany = (zia.PovinneUzId1 == "A") ||
                                       ((zia.SledovatUzId1 == "A") && planovatUplneDimenze);
                    if (potvrzovatAutomaticky || (zia.UzID1 == zia.UzID1Def))
                    {
                        mode.EditText = zia.UzID1Refer;
                        mode.EditSubject = zia.UzID1;
                    }
                    break;
                case WMSTextBoxesEnum.uz_id2:
                    mode.DefaultText = zia.UzID2Refer;
                    mode.DefaulSubject = 0;
                    mode.Potvrzovany = (zia.PovinneUzId2 == "A") ||
                                       ((zia.SledovatUzId2 == "A") && planovatUplneDimenze);
                    if (potvrzovatAutomaticky || (zia.UzID2Refer == zia.UzID2ReferDef))
                    {
                        mode.EditText = zia.UzID2Refer;
                    }
                    break;
                case WMSTextBoxesEnum.varianta:
                    mode.DefaultText = zia.VariantaRefer;
                    mode.DefaulSubject = zia.Varianta;
                    mode.Potvrzovany = (zia.PovinnaVarianta == "A") ||
                                       ((zia.SledovatVariantu == "A") && planovatUplneDimenze);
                    if (potvrzovatAutomaticky || (zia.Varianta == zia.VariantaDef))
                    {
                        mode.EditText = zia.VariantaRefer;
                        mode.EditSubject = zia.Varianta;
                    }
                    break;
                case WMSTextBoxesEnum.obchodni_pripad:
                    mode.DefaultText = zia.ZakazkaRefer;
                    mode.DefaulSubject = zia.Zakazka;
                    mode.Potvrzovany = (zia.PovinnaZakazka == "A") ||
                                       ((zia.SledovatZakazku == "A") && planovatUplneDimenze);
                    if (potvrzovatAutomaticky || (zia.Zakazka == zia.ZakazkaDef))
                    {
                        mode.EditText = zia.ZakazkaRefer;
                        mode.EditSubject = zia.Zakazka;
                    }
                    break;
                case WMSTextBoxesEnum.note:
                    mode.DefaultText = zia.Nazev;
                    if (mode.DefaultText != null && mode.DefaultText.IndexOf("[KARDEX]") >= 0)
                        mode.NoteColor = Color.Red;
                    break;
                case WMSTextBoxesEnum.operace_vp:
                    mode.DefaultText = zia.OperaceVPRefer;
                    mode.DefaulSubject = zia.OperaceVP;
                    break;
                case WMSTextBoxesEnum.vyrobni_prikaz:
                    mode.DefaultText = zia.VyrobniPrikazRefer;
                    mode.DefaulSubject = zia.VyrobniPrikaz;
                    break;
            }
        }

        /// <summary>
        /// Scans go to the selected page only when its exact type is FormTabPage, so scans on grid
        /// pages and on subclasses of FormTabPage are ignored. Errors go to Globals.CatchEx.
        /// </summary>
        protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
        {
            try
            {
                if (TabControl.TabPages[TabControl.SelectedIndex].GetType() == typeof(FormTabPage))
                {
                    FormTabPage tabPage = (FormTabPage)TabControl.TabPages[TabControl.SelectedIndex];
                    tabPage.ProcessBarCode(e.BarCode, e.CodeType);
                }
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Shift+Right and Shift+Left step through the pages with wrap-around, but only when
            // there are at least two.
            if (TabControl != null && TabControl.TabPages.Count > 1)
            {
                int index;
                if (e.Shift && e.KeyCode == System.Windows.Forms.Keys.Right)
                {
                    e.Handled = true;
                    // For example, with three pages Shift+Right on index 2 goes to index 0.
                    index = (TabControl.SelectedIndex + 1) % TabControl.TabPages.Count;
                    TabControl.SelectedIndex = index;
                }
                else if (e.Shift && e.KeyCode == System.Windows.Forms.Keys.Left)
                {
                    e.Handled = true;
                    index = TabControl.SelectedIndex - 1;
                    // Shift+Left on index 0 wraps to the last page.
                    index = index < 0 ? TabControl.TabPages.Count - 1 : index;
                    TabControl.SelectedIndex = index;
                }
            }
            // Ctrl+F1 opens the audit log instead of being matched as a function shortcut.
            if (e.Control && e.KeyCode == System.Windows.Forms.Keys.F1)
            {
                e.Handled = true;
                Auditlog.ShowAuditlog();
            }
            else
            {
                FunctionInfo fiStd;
                // A matching shortcut starts the other function only when SetShortCutParams
                // produced some parameters. Otherwise the user gets an error that it cannot be
                // started from here.
                if (DecodeShortcut(e, out fiStd))
                {
                    e.Handled = true;
                    Hashtable hashTable = new Hashtable();
                    SetShortCutParams(fiStd, ref hashTable);
                    if (hashTable.Count > 0)
                        FModul.MenuAction(fiStd, hashTable);
                    else
                        Message.Error("Funkci {0} není povoleno spouštět z této funkce.", fiStd.Nazev);
                }
            }

            // The base handler always runs, whether or not this method handled the key.
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Opens the given header, or creates one when the id is 0 or less. Creation may first ask
        /// for header strings, then calls CreateNewWmsDocument. With a positive id the arguments
        /// are loaded, the warehouse is switched and, for a new header, an opening document may be
        /// printed. Otherwise an empty header for this function is kept. The title is refreshed at
        /// the end.
        /// </summary>
        protected void ZalozDokladWMS(int documentWms)
        {
            if (documentWms <= 0)
            {
                Globals.DokladWMSArgs docArgs = new Globals.DokladWMSArgs();
                docArgs.FunkceWMS = Finfo.Funkce;

                string string_1_doklad = Params.GetStringValue("string_1_doklad", ""); //hlavicka dokladu
                // The string is asked for at the start only when a label is configured and
                // "string_1_ukonceni" is "N". RealizeWmsDocument asks for it at the end when that
                // parameter is "A".
                if (!string.IsNullOrEmpty(string_1_doklad) && Params.GetStringValue("string_1_ukonceni", "N") == "N")
                {
                    bool string_1_povinny = Params.GetStringValue("string_1_povinny", "N")=="A";
                    using (InputForm f = new InputForm(string_1_doklad, string.Empty))
                    {
                        if (f.ShowDialog() == DialogResult.OK)
                        {
                            string string_1_pr = f.Value;
                            // When the string is mandatory, confirming it empty throws an error
                            // and cancelling throws FSilentException. When it is optional,
                            // cancelling simply leaves it unset.
                            if (string.IsNullOrEmpty(string_1_pr) && string_1_povinny)
                                throw new FFunctionException("'{0}' musí být zadáno.", string_1_doklad);
                            docArgs.String_1 = string_1_pr;
                        }
                        else if(string_1_povinny) 
                            throw new FSilentException();
                    }
                }

                string string_2_doklad = Params.GetStringValue("string_2_doklad", "");
                if (!string.IsNullOrEmpty(string_2_doklad) && Params.GetStringValue("string_2_ukonceni", "N") == "N")
                {
                    bool string_2_povinny = Params.GetStringValue("string_2_povinny", "N") == "A";
                    using (InputForm f = new InputForm(string_2_doklad, string.Empty))
                    {
                        if (f.ShowDialog() == DialogResult.OK)
                        {
                            string string_2_pr = f.Value;
                            if (string.IsNullOrEmpty(string_2_pr) && string_2_povinny)
                                throw new FFunctionException("'{0}' musí být zadáno.", string_2_doklad);
                            docArgs.String_2 = string_2_pr;
                        }
                        else if (string_2_povinny)
                            throw new FSilentException();
                    }
                }

                // The flag is set even when the hook returns 0, but the print that it gates runs
                // only for a positive id.
                documentWms = CreateNewWmsDocument(docArgs);
                NewWmsDocument = true;
            }

            if (documentWms > 0)
            {
                // Reloads the header from its id, so the warehouse, podklad and state come from
                // the stored document.
                DokladWMSArgs = new Globals.DokladWMSArgs(documentWms, _Finfo.Funkce);

                //nastaveni spravneho skladu
                this.ZmenaSkladuPodleDodkladu(DokladWMSArgs);

                // The opening document is printed only for a newly created header, when both the
                // template and the copy expression are configured. The "sql_vyraz" query gives the
                // copy count, and any failure goes to Globals.CatchEx without stopping the
                // opening.
                if (NewWmsDocument)
                {
                    //vypsani dokaldu zahajeni, pokud je uprave modulu
                    try
                    {
                        int sablona = Params.GetInt32Value("sablona_wms_doklad_zahajeni", 0);
                        int pocetKopii = Params.GetInt32Value("vyraz_pocet_kopii_wms_doklad_zahajeni", 0);


                        if (sablona > 0 && pocetKopii > 0)
                        {
                            Retrieve r = new Retrieve("sql_vyraz");
                            r.AddParameter("subjekt", DokladWMSArgs.DokladWMS);
                            r.AddParameter("vyraz", pocetKopii);
                            using (DataTable dt = r.RetrieveDT())
                            {
                                if (dt.Rows.Count > 0)
                                {
                                    int kopii = Others.ConvertToInt(dt.Rows[0]["expr"], 0);
                                    if (kopii > 0)
                                    {
                                        string sablonaNazev = Params.GetStringValue("sablona_wms_doklad_zahajeni_nazev", "");
                                        string transformace = Params.GetStringValue("transformace_wms_doklad_zahajeni", "");
                                        string tiskarna = Params.GetStringValue("tiskarna_wms_doklad_zahajeni", "");
                                        ArrayList list = new ArrayList();
                                        list.Add(DokladWMSArgs.DokladWMS);
                                        Globals.TiskDokladu(22264, transformace, sablona, sablonaNazev, tiskarna, kopii, list, false, false);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.CatchEx(ex);
                    }
                }
            }
            else
            {
                // Without a header, an empty argument object still carries the function number, so
                // DWMSExists is false while later code can read the fields.
                DokladWMSArgs = new Globals.DokladWMSArgs();
                DokladWMSArgs.FunkceWMS = Finfo.Funkce;
            }
            SetFormTitle();
        }

        /// <summary>
        /// With a header open, the closing dialog is shown in a loop until a choice finishes. The
        /// codes are -1 Zpět (keep the form open), -2 Stornovat, -3 Ukončit (realize), -4 Přerušit
        /// (close and leave the document), -5 Ukončit a další, and other values from
        /// CloseMenuAddItems. Without a header the form closes normally. Any exception cancels the
        /// close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {

            using (TraceScope tr = Others.Trace.CreateScope("OnClosing", this))
            {
                try
                {
                    if (DWMSExists)
                    {
                        bool pokracovat = false;
                        while (!pokracovat) // cyklujeme kvuli situaci, kdy se doklad nepodari realizovat, program se vrati na navazujici obrazovku, na ktere muze uzivatel tlacitkem 'zpet' zrusit ukonceni formulare
                        {
                            QuestionForm.Config frmConfig = new QuestionForm.Config();
                            frmConfig.Popis = Message.GetMessage("Uzavření - {0}", Finfo.Nazev);

                            if (ShowDalsiOnClosing())
                            {
                                frmConfig.Buttons.Add(Message.GetMessage("Ukončit a další"), -5);
                            }

                            // Only the "Ukončit", "Přerušit" and "Zpět" buttons are always
                            // present. The others depend on ShowDalsiOnClosing, CloseMenuAddItems
                            // and ShowStornoOnClosing.
                            frmConfig.Buttons.Add(Message.GetMessage("Ukončit"), -3);
                            frmConfig.Buttons.Add(Message.GetMessage("Přerušit"), -4);

                            CloseMenuAddItems(ref frmConfig.Buttons);

                            if (ShowStornoOnClosing())
                            {
                                frmConfig.Buttons.Add(Message.GetMessage("Stornovat"), -2);
                            }

                            frmConfig.Buttons.Add(Message.GetMessage("Zpět"), -1);
                            int ret_value = QuestionForm.Show(frmConfig);

                            tr.SetEndInfo("Close Menu Choice: {0}", ret_value);

                            if (ret_value == -1)
                            {
                                pokracovat = true;
                                e.Cancel = true;
                            }
                            else if (ret_value == -2)
                            {
                                // When the cancellation is refused or fails, the loop repeats, so
                                // the user returns to the dialog.
                                pokracovat = DeleteDokladWMS();
                                e.Cancel = false;
                            }
                            else if (ret_value == -3)
                            {
                                // A failed realization leaves pokracovat false, and the dialog is
                                // shown again.
                                pokracovat = RealizeWmsDocument(true);
                                e.Cancel = false;
                            }
                            else if (ret_value == -4)
                            {
                                pokracovat = true;
                                e.Cancel = false;
                            }
                            else if (ret_value == -5)
                            {
                                // pokracovat is the realization result, and cancel is true once a
                                // next document has been opened. A successful realization followed
                                // by the next document keeps the form open. If opening the next
                                // document fails, the form closes.
                                bool cancel = false;
                                pokracovat = _UkoncitAdalsi(out cancel);
                                e.Cancel = cancel;
                            }
                            else
                            {
                                bool cancel = false;
                                // The loop flag goes in as the second argument and the cancel flag
                                // as the third, matching the parameter order of CloseMenuOnClick.
                                CloseMenuOnClick(ret_value, ref pokracovat, ref cancel);
                                e.Cancel = cancel;
                            }
                        }
                    }
                    else
                        base.OnClosing(e);
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex, tr);
                    // Any error while closing keeps the form open.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Deletes the header record only after the question returns 0. The result decides whether
        /// the closing loop ends. A declined question or a failed delete returns false and shows
        /// the dialog again.
        /// </summary>
        protected bool DeleteDokladWMS()
        {
            bool deleted = false;
            if (QuestionForm.Show(Message.AnoNe, 0, Message.GetMessage("WMS doklad a všechny načtené položky budou smazány. Pokračovat ve stornování dokladu?")) == 0)
            {
                using (TraceScope tr = Others.Trace.CreateScope("_DeleteDokladWMS", this))
                {
                    try
                    {
                        deleted = XML.Delete(new Record(22264, DokladWMSArgs.DokladWMS));
                        if(deleted) Message.Info("Doklad WMS byl uspěšně stornován.");
                    }
                    catch (Exception ex)
                    {
                        Globals.CatchEx(ex, tr);
                        // An exception still counts as deleted, so the closing loop ends and the
                        // form closes.
                        deleted = true;
                    }
                }
            }
            return deleted;
        }

        /// <summary>
        /// Adds "Smazat" on request, and "Tisk" when an item template is configured and
        /// "prehled_wms_polozka" is "A". Selecting several rows is enabled only when at least one
        /// button was added.
        /// </summary>
        protected void AddEntryButtons(GridTabPage page, bool delete)
        {
            List<WmsButton> buttons = new List<WmsButton>();
            if (delete)
            {
                WmsButton bt_delete = new WmsButton(Message.GetMessage("Smazat"));
                bt_delete.Click += new EventHandler(DeleteEntry);
                buttons.Add(bt_delete);
            }
            if ((Params.GetInt32Value("sablona_wms_polozka",0)>0)&&(Params.GetStringValue("prehled_wms_polozka", "A") == "A"))
            {
                WmsButton bt_print = new WmsButton(Message.GetMessage("Tisk"));
                bt_print.Click += new EventHandler(PrintEntry);
                buttons.Add(bt_print);
            }
            if (buttons.Count > 0)
            {
                page.AddButtons(buttons.ToArray());
                page.SelectMoreRows = true;
            }
        }

        /// <summary>
        /// Expects the button's grandparent to be a GridTabPage of that exact type. The selected
        /// ids are deleted in one call as records of the same class that item printing uses, and
        /// the grid is refreshed only when the delete succeeds.
        /// </summary>
        protected virtual void DeleteEntry(object sender, EventArgs e)
        {
            WmsButton bt = (WmsButton)sender;
            Control parentPage = bt.Parent.Parent;
            if (parentPage.GetType() == typeof(GridTabPage))
            {
                List<int> list = ((GridTabPage)parentPage).SelectedValues;
                if (list.Count > 0 && QuestionForm.Show(Message.AnoNe, 0,
                         Message.GetMessage("Opravdu smazat označené položky?")) == 0)
                {
                    using (TraceScope tr = Others.Trace.CreateScope("DeleteEntry", this))
                    {
                        try
                        {
                            List<Record> m_records = new List<Record>();
                            foreach (int id in list)
                                m_records.Add(new Record(22265, id));
                            if (XML.Delete(m_records))
                                RefreshTabPage((GridTabPage)parentPage);
                        }
                        catch (Exception ex)
                        {
                            Globals.CatchEx(ex,tr);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prints the selected items with the item template settings. The copy count comes from the
        /// "vyraz_pocet_kopii_wms_polozka" expression, evaluated for the first selected id, and
        /// defaults to 1.
        /// </summary>
        protected virtual void PrintEntry(object sender, EventArgs e)
        {
            WmsButton bt = (WmsButton)sender;
            Control parentPage = bt.Parent.Parent;
            if (parentPage.GetType() == typeof(GridTabPage))
            {
                List<int> list = ((GridTabPage)parentPage).SelectedValues;
                if (list.Count > 0)
                {
                    try
                    {
						int sablona = Params.GetInt32Value("sablona_wms_polozka", 0);
						string sablonaNazev = Params.GetStringValue("sablona_wms_polozka_nazev", "");
						string tiskarna = Params.GetStringValue("tiskarna_wms_polozka", "");
						string transformace = Params.GetStringValue("transformace_wms_polozka", "");
						int kopii = 1;

						int pocetKopii = Params.GetInt32Value("vyraz_pocet_kopii_wms_polozka", 0);
						if (pocetKopii > 0)
						{
							Retrieve r = new Retrieve("sql_vyraz");
							r.AddParameter("subjekt", list[0]);
							r.AddParameter("vyraz", pocetKopii);
							using (DataTable dt = r.RetrieveDT())
							{
								if (dt.Rows.Count > 0)
								{
									kopii = Others.ConvertToInt(dt.Rows[0]["expr"], 1);
								}
							}
						}
                        // An expression result of 0 still prints one copy. For example, "expr" 3
                        // gives 3 and 0 gives 1.
                        if (kopii == 0) kopii = 1;
                        Globals.TiskDokladu(22265, transformace, sablona, sablonaNazev, tiskarna, kopii, new ArrayList(list), false, false);
                    }
                    catch (Exception ex)
                    {
                        Globals.CatchEx(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a scanned goods code. The page's podklad line link and dimensions are cleared
        /// first, then the goods info is loaded with the unit type from "typ_merne_jednotky"
        /// (default Dokladova) and the dimensions are drawn again.
        /// </summary>
        protected void FFunction_ProcessBarCodeZbozi(FormTabPage sender, ref FormTabPage.ProcessBarCodeZboziEventArgs e)
        {
            sender.CisloObjektu = 0;
            sender.SmazDimenze();
            sender.GetZboziInfo(ref e.Zbozi, e.Zdroj, GetParamMJ(Globals.TypMerneJednotky.Dokladova), false, DokladWMSArgs.DokladWMS, Finfo.Funkce);
            sender.VykresliDimenze();
        }

        /// <summary>
        /// True only for a non-null, positive podklad. DokladWMSArgs must already be set.
        /// </summary>
        protected bool DokladSPodkladem
            {
            get
            {
                return !DokladWMSArgs.Podklad.IsNull && DokladWMSArgs.Podklad.Value > 0;
            }
        }

        /// <summary>
        /// Adds production orders or their operations to the header according to "rozdelovatVP".
        /// "C", "F" and "N" (the default) do nothing. "D" and "E" work with operations and every
        /// other value with orders. "B" and "E" pick a single entry and require it through
        /// TestReturnValue, while the rest use a multi-select. For example, "E" asks for one
        /// operation, and "A" lets the user select several orders.
        /// </summary>
        protected void RozdelovatMeziVyrobniPrikazy(ref Globals.DokladWMSArgs ha)
        {
            string rozdelovatVp = Params.GetStringValue("rozdelovatVP", "N");

            switch (rozdelovatVp)
            {
                case "C":
                case "F":
                case "N":
                    return;
                default:
                    int funkceSelectu = 1188;
                    string editCode = "vyrobni_prikaz";
                    string nadpis = Message.GetMessage("Výběr výrobního příkazu");
                    string errMess = Message.GetMessage("Výrobní příkaz musí být zadán.");
                    if (rozdelovatVp == "D" || rozdelovatVp == "E")
                    {
                        funkceSelectu = 1190;
                        editCode = "operace_vyrobniho_prikazu";
                        nadpis = Message.GetMessage("Výběr operace výr. příkazu");
                        errMess = Message.GetMessage("Operace výrobního příkazu musí být zadána.");
                    }

                    List<SqlInt32> vp = new List<SqlInt32>();
                    if (rozdelovatVp == "B" || rozdelovatVp == "E")
                    {
                        int zaVp = Globals.VyberDokladu(editCode, string.Empty,
                                        new UserDataParams(Finfo.Funkce, funkceSelectu), this, out string docRefer, nadpis);

                        TestReturnValue(zaVp, errMess);
                        vp.Add(zaVp);
                    }
                    else
                    {
                        using (FMultiSelect mFS = new FMultiSelect(new FMultiSelect.FCreateConfig(Finfo, editCode, funkceSelectu) { Nadpis = nadpis }))
                        {
                            ArrayList results = mFS.GetDocuments();

                            for (int i = 0; i < results.Count; i++)
                                vp.Add(SqlInt32.Parse(results[i].ToString()));
                        }
                    }

                    // The target list follows the select that was used: orders for 1188 and
                    // operations otherwise.
                    if (funkceSelectu == 1188) ha.VyrobniPrikazy.AddRelations(vp);
                    else ha.Operace_VP.AddRelations(vp);
                    break;
            }
        }


        /// <summary>
        /// Zmeni stav zasilky na uzavrenou a predda ji do navazujiciho procesu
        /// </summary>
        /// <returns>true if successing</returns>
        protected bool UzavreniZasilky(int zasilka, int tridaBaleni, bool showResults)
        {
            UserDataParams udp;
            int trida;
            string stavObjektu;
            // Reads the consignment's label class, user data and state. Only state "10" is
            // processed, and any other state returns true without calling anything.
            F22032.GetZasilkaInfo(zasilka, out trida, out udp, out stavObjektu);

            bool functionResults = false;
            if (stavObjektu == "10")
            {
                XMLRunArgs args = new XMLRunArgs();
                args.ClassID = tridaBaleni;
                // Only the two listed packaging classes get a function id. Any other class leaves
                // FunctionID unset.
                switch (tridaBaleni)
                {
                    case 445:
                        args.FunctionID = 22806; // WMS - Zpracování plné palety
                        break;
                    case 22351:
                        args.FunctionID = 22931; // WMS - Zpracování plného kartonu
                        break;
                }
                args.SupressSuccessMsg = !showResults;
                args.UserData.Add(udp);
                args.SubjectID.Add(zasilka);
                // The closing parameters come from "parametry_uzavreni_baleni" and are sent as a
                // stored parameter record.
                args.StoredParams.Add(new Record(1496, Params.GetInt32Value("parametry_uzavreni_baleni", 0)));

                UserDataParams wmsParams = new UserDataParams();
                wmsParams.AddParameter("sklad", Cache.Sklad); // akt. sklad 
                wmsParams.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS); // akt. doklad 
                args.UserData.Add(wmsParams);

                XmlResult vysledek;
                functionResults = XML.RunFunction(args, out vysledek);

                string tiskarna_stitku = Params.GetStringValue("tiskarna_stitku", "");
                // A label is printed once when the call succeeded, a label class is known and
                // "tiskarna_stitku" names a printer. A print failure only shows a warning and does
                // not change the returned result.
                if (functionResults && trida > 0 && !string.IsNullOrEmpty(tiskarna_stitku))
                {
                    try
                    {
                        ArrayList list = new ArrayList();
                        list.Add(zasilka);
                        Globals.TiskDokladu(tridaBaleni, "", trida, "", tiskarna_stitku, 1, list, true, showResults);
                    }
                    catch (Exception e)
                    {
                        Message.DetailWarning("K zásilce se nepodařilo vytisknout štítek.", e.ToString());
                    }
                }
            }
            else functionResults = true;

            return functionResults;
        }

        /// <summary>
        /// Fills param for an info or general function started from here. Hashtable.Add throws
        /// ArgumentException if a key is already present, so the caller should pass a table without
        /// these keys. The consignment keys are added whenever the header has a consignment.
        /// </summary>
        protected void InfoFunctionParams(FormTabPage tabpage, WMSFunkce funkceWMS, ref Hashtable param)
        {
            // Without a given page, the only FormTabPage is used, or the selected one if it is a
            // FormTabPage, or else the first. With no FormTabPage at all the method returns before
            // adding anything, the consignment included.
            if (tabpage == null)
            {
                List<int> indexOfTabpages = new List<int>();
                int formTabPageCount = 0;
                for (int i = 0; i < TabControl.TabPages.Count; i++)
                    if (TabControl.TabPages[i].GetType() == typeof(FormTabPage))
                    {
                        indexOfTabpages.Add(i);
                        formTabPageCount++;
                    }
                if (formTabPageCount == 0)
                    return;
                if (formTabPageCount == 1)
                {
                    tabpage = (FormTabPage)TabControl.TabPages[indexOfTabpages[0]];
                }
                else if (formTabPageCount > 1)
                {
                    if (indexOfTabpages.Contains(TabControl.SelectedIndex))
                        tabpage = (FormTabPage)TabControl.TabPages[TabControl.SelectedIndex];
                    else
                        tabpage = (FormTabPage)TabControl.TabPages[indexOfTabpages[0]];
                }
            }

            var fokus = WMSTextBoxesEnum.undefined;

            switch (funkceWMS)
            {
                case WMSFunkce.InfoZbozi:
                    if (tabpage.IsWMSExist(WMSTextBoxesEnum.zbozi))
                    {
                        fokus = WMSTextBoxesEnum.zbozi;
                        param.Add(HT_KEY_REFERENCE, GetTextValueFromRichBox(tabpage.WMSRichBoxy[fokus]));
                        param.Add(HT_KEY_SUBJECT, GetSubjectValueFromRichBox(tabpage.WMSRichBoxy[fokus]));
                    }
                    break;
                case WMSFunkce.InfoPozice:
                    // With both position boxes present, the focused one is used when the focus is
                    // on a position, and otherwise position 1. With one box, that box is used, and
                    // with none, nothing is added.
                    if (tabpage.IsWMSExist(WMSTextBoxesEnum.umisteni1) && tabpage.IsWMSExist(WMSTextBoxesEnum.umisteni2))
                    {
                        if (tabpage.FocusedKey == WMSTextBoxesEnum.umisteni1 || tabpage.FocusedKey == WMSTextBoxesEnum.umisteni2)
                            fokus = tabpage.FocusedKey;
                        else
                            fokus = WMSTextBoxesEnum.umisteni1;
                    }
                    else
                    {
                        fokus = tabpage.IsWMSExist(WMSTextBoxesEnum.umisteni1)? WMSTextBoxesEnum.umisteni1:
                                    (tabpage.IsWMSExist(WMSTextBoxesEnum.umisteni2)? WMSTextBoxesEnum.umisteni2 : WMSTextBoxesEnum.undefined);
                    }
                    if (fokus != WMSTextBoxesEnum.undefined)
                    {
                        param.Add(HT_KEY_REFERENCE, GetTextValueFromRichBox(tabpage.WMSRichBoxy[fokus]));
                        param.Add(HT_KEY_SUBJECT, GetSubjectValueFromRichBox(tabpage.WMSRichBoxy[fokus]));
                    }
                    break;
                case WMSFunkce.InfoDoklad:
                    if (DokladSPodkladem)
                    {
                        param.Add(FFunction.HT_KEY_PODKLAD, DokladWMSArgs.Podklad.Value);
                        param.Add(FFunction.HT_KEY_PODKLAD_REFER, DokladWMSArgs.PodkladRefer);
                    }
                    break;
                case WMSFunkce.InfoSubjekt:
                case WMSFunkce.ObecnaFunkce:
					tabpage.SetParamsToShortCut(ref param);
                    if (DokladSPodkladem)
                    {
                        param.Add(FFunction.HT_KEY_PODKLAD, DokladWMSArgs.Podklad.Value);
                        param.Add(FFunction.HT_KEY_PODKLAD_REFER, DokladWMSArgs.PodkladRefer);
                    }
                    break;
            }

            if (!DokladWMSArgs.Zasilka.IsNull)
            {
                param.Add("KEY_OS_TRANSPORT", DokladWMSArgs.Zasilka.Value);
                param.Add("KEY_OS_TRANSPORT_REFER", DokladWMSArgs.ZasilkaRefer);
            }
        }

        protected int SelectPrepravniZarizeni()
        {
            return SelectPrepravniZarizeni(Message.GetMessage("Výběr přepravního zařízení"));
        }

        /// <summary>
        /// Reopens the transport device picker until the user cancels or picks a device that
        /// Globals.CheckPosition accepts. A rejected pick shows its info text, when there is any,
        /// and the picker opens again. Cancelling or choosing 0 returns 0.
        /// </summary>
        protected int SelectPrepravniZarizeni(string text)
        {
            int result = 0;
            bool error = true;
            var fSelectConfig = new FSelect.Config("prepravni_zarizeni", FSelect.ButtonsEnum.OkStorno, true, true, text);
            while (error)
            {
                int tempValue = 0;
                using (FSelect fSelect = new FSelect(fSelectConfig))
                {
                    tempValue = fSelect.GetIntValue;
                }
                if (tempValue > 0)
                {
                    string infoText;
                    if (!Globals.CheckPosition(tempValue, out infoText))
                    {
                        if (!string.IsNullOrEmpty(infoText))
                            MessageForm.Open(infoText);
                        error = true;
                    }
                    else
                    {
                        result = tempValue;
                        error = false;
                    }
                }
                else
                {
                    error = false;
                }
            }
            return result;
        }

        /// <summary>
        /// True only when the "volny_vozik" query reports a "pocet_stav" of 0 for the header's
        /// transport device. Any error, including an empty result, gives false.
        /// </summary>
        protected bool VolnePrepravniZarizeni()
        {
            try
            {
                Retrieve r = new Retrieve("volny_vozik");
                r.AddParameter("prepravni_zarizeni", DokladWMSArgs.PrepravniZarizeni);
                DataTable dt = r.RetrieveDT();
                return Others.ConvertToDecimal(dt.Rows[0]["pocet_stav"]) == 0;
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
                return false;
            }
        }

        /// <summary>
        /// Both flags are true only for "A". VydejZPozice also enables the header link for
        /// recipient persons and the extra quantity check in RealizeWmsDocument.
        /// </summary>
        protected bool BratVsechnySklady { get { return Params.GetStringValue("brat_vsechny_sklady", "N") == "A"; } }
        protected bool VydejZPozice { get { return Params.GetStringValue("vydej_z_pozice", "N").Equals("A"); } }

        /// <summary>
        /// Switches the module warehouse to the header's warehouse. Sklad must not be null.
        /// </summary>
        protected void ZmenaSkladuPodleDodkladu(Globals.DokladWMSArgs dokladWMSArgs)
        {
            FModul.ZmenaSkladu(dokladWMSArgs.Sklad.Value, dokladWMSArgs.SkladRefer);
        }

        /// <summary>
        /// The module warehouse is switched only when exactly one warehouse row is found for the
        /// podklad. With none or several, it stays as it is, and a warning is shown when
        /// Cache.OznamovatZmenySkladu is set. Errors go to Globals.CatchEx.
        /// </summary>
        protected void ZmenaSkladuPodlePodkladu(int podklad)
        {
            try
            {
                Retrieve r = new Retrieve("sklad_from_podklad");
                r.AddParameter(FFunction.PAR_PODKLAD, podklad);
                DataTable dt = r.RetrieveDT();
                if (dt.Rows.Count == 1)
                {
                    int sklad = Convert.ToInt32(dt.Rows[0]["sklad"]);
                    string skladRefer = dt.Rows[0]["nazev"].ToString();
                    FModul.ZmenaSkladu(sklad, skladRefer);
                }
                else
                {
                    if (Cache.OznamovatZmenySkladu)
                        Message.Warning("Nepodařilo se identifikovat sklad dokladu. Bude ponechán původní sklad {0}.", Cache.SkladRefer);
                }
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
        }

        /// <summary>
        /// Lets the user pick a warehouse. A cancelled pick, which arrives as FSilentException,
        /// leaves 0, and then neither the header arguments nor the module warehouse change.
        /// </summary>
        protected void ZmenaSkladu(Globals.DokladWMSArgs dokladArgs)
        {
            int sklad = 0;
            string refer = "";
            try
            {
                sklad = Globals.VyberSkladu(out refer);
            }
            catch (FSilentException)
            {
            }
            if (sklad != 0)
            {
                dokladArgs.Sklad = sklad;
                dokladArgs.SkladRefer = refer;
                FModul.ZmenaSkladu(sklad, refer);
            }
        }

        /// <summary>
        /// Runs only with Cache.OnlineInventura. When "online_inventura" maps to
        /// KontrolaZboziNaPozici and the position is positive, the "inventurni_mnozstvi" query
        /// checks the goods at that position. If the quantity is below Cache.InventurniMez and the
        /// type is "R" or "V", the first matching module function opens modally with no in-process
        /// search and "stornovat" set to "N".
        /// </summary>
        private void _OnlineInventura(Globals.Rozpad dimenze)
        {
            if (Cache.OnlineInventura)
            {
                using (TraceScope tr = Others.Trace.CreateScope("_OnlineInventura", this))
                {
                    try
                    {
                        WMSFunkce funkce = (WMSFunkce)Globals.GetStdFunction(Params.GetInt32Value("online_inventura", 0));

                        if (funkce == WMSFunkce.KontrolaZboziNaPozici && dimenze.Umisteni.Value > 0)
                        {
                            Retrieve r = new Retrieve("inventurni_mnozstvi");
                            r.AddParameter("zdroj", dimenze.Zdroj);
                            r.AddParameter("misto", dimenze.Umisteni);
                            DataTable dt = r.RetrieveDT();
                            // A failed query counts as quantity 0, which is below any positive
                            // threshold.
                            Decimal inv_mn = r.IsSuccess ? Others.ConvertToDecimal(dt.Rows[0][0]) : 0;
                            string retVal = dt.Rows[0]["wms_typ"].ToString();
                            if (inv_mn < Cache.InventurniMez && (retVal == "R" || retVal == "V"))
                            {
                                for (int i = 0; i < Cache.ModulFIs.Length; i++)
                                {
                                    if (Cache.ModulFIs[i].StdFunkce == WMSFunkce.KontrolaZboziNaPozici)
                                    {
                                        Hashtable hashTable = new Hashtable();
                                        hashTable.Add(FFunction.HT_KEY_FIND_IN_PROCESS_DOCUMENTS, false);
                                        hashTable.Add("pozice", dimenze.Umisteni.Value);
                                        hashTable.Add("zbozi", dimenze.Zdroj.Value);
                                        hashTable.Add("stornovat", "N");
                                        FFunction f = new F22015(Cache.ModulFIs[i], hashTable);
                                        f.ShowDialog();
                                        f.Dispose();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.CatchEx(ex,tr);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the unit type from "typ_merne_jednotky" and uses the given default when the
        /// parameter is missing.
        /// </summary>
        protected Globals.TypMerneJednotky GetParamMJ(Globals.TypMerneJednotky def)
        {
            Globals.TypMerneJednotky mj = (Globals.TypMerneJednotky)Params.GetInt32Value("typ_merne_jednotky", (int)def);
            return mj;
        }

        /// <summary>
        /// Looks for an existing header that matches the current header's goods, positions, second
        /// warehouse, cost fields and transport device. The picker is always shown. When 0 comes
        /// back, the current arguments are inserted as a new header, and an insert failure leaves
        /// 0. A positive id is opened and the whole form is rebuilt. The id is returned.
        /// </summary>
        protected int DohledejNeboZalozDokladWMS()
        {
            int docId = 0;

            UserDataParams udp = new UserDataParams(DokladWMSArgs.FunkceWMS);
            udp.AddParameter("zdroj", DokladWMSArgs.Zdroj);
            udp.AddParameter("umisteni1", DokladWMSArgs.Umisteni1);
            udp.AddParameter("umisteni2", DokladWMSArgs.Umisteni2);
            udp.AddParameter("sklad2", DokladWMSArgs.Sklad2);
            udp.AddParameter("utvar", DokladWMSArgs.Utvar);
            udp.AddParameter("nakladovy_okruh", DokladWMSArgs.NakladovyOkruh);
            udp.AddParameter("obchodni_pripad", DokladWMSArgs.Zakazka);
            udp.AddParameter("prepravni_zarizeni", DokladWMSArgs.PrepravniZarizeni);

            FSelect.Config fSelectConfig = new FSelect.Config("hledej_doklad", FSelect.ButtonsEnum.OkNovyStorno, udp);
            fSelectConfig.AlwaysShowDialog = true;
            fSelectConfig.Nadpis = Message.GetMessage("Výběr z existujich dokladů");

            using (FSelect fSelect = new FSelect(fSelectConfig))
            {
                docId = fSelect.GetIntValue;
            }

            if (docId == 0)
            {
                try
                {
                    docId = Globals.InsertUpdateDokladWMS(DokladWMSArgs);
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex);
                }
            }

            if (docId > 0)
            {
                ZalozDokladWMS(docId);
                ResetCelehoFormulare();
            }
            return docId;
        }

        /// <summary>
        /// Opens the given WMS document in this form and resets the form to it.
        /// </summary>
        protected void ResetFormToNewDWMS(int documentWms)
        {
            // The header must be loaded before the reset, because the rebuilt pages and grid
            // selects read DokladWMSArgs.
            ZalozDokladWMS(documentWms);
            ResetCelehoFormulare();
        }

        /// <summary>
        /// Calls the ResetFunction hook, rebuilds every FormTabPage, selects the start page from
        /// VychoziZalozka and refreshes the visible page. With no pages, only the hook runs.
        /// </summary>
        protected void ResetCelehoFormulare()
        {
            ResetFunction();
            if (TabControl.TabPages.Count > 0)
            {
                foreach (TabPage tabPage in TabControl.TabPages)
                {
                    if (tabPage is FormTabPage)
                    {
                        ResetFormTabPage((FormTabPage)tabPage);
                    }
                }
                int startingPageIndex = VychoziZalozka;
                // For example, a start index of 5 with three pages falls back to page 0.
                if (startingPageIndex < 0 || TabControl.TabPages.Count <= startingPageIndex) startingPageIndex = 0;
                VyberTabPage(TabControl.TabPages[startingPageIndex]);

                //refresh the newly selected tabpage, if required
                RefreshVisibleTabPage();
            }
        }

        /// <summary>
        /// Refreshes the selected page and then moves focus: to the first invalid box on form
        /// pages, or to the first control elsewhere. Every page must be a WmsTabPage for the cast
        /// to succeed.
        /// </summary>
        protected void RefreshVisibleTabPage()
        {
            if (TabControl.SelectedIndex >= 0)
            {
                WmsTabPage tabPage = (WmsTabPage)TabControl.TabPages[TabControl.SelectedIndex];
                RefreshTabPage(tabPage);
                if (tabPage is FormTabPage)
                {
                    ((FormTabPage)tabPage).FocusToFirstNonValid();
                }
                else tabPage.FocusToFirst();
            }
        }

        protected void RefreshTabPage(WmsTabPage tabPage)
        {
            try
            {
                // Only pages with a non-negative TabSelectIndex get new select arguments. For
                // example, index 2 uses "select_2", and a negative index keeps the page's current
                // arguments.
                if (tabPage.TabSelectIndex >= 0) tabPage.SelectArgs = GetTabSelectArgs("select_" + tabPage.TabSelectIndex);
                tabPage.RefreshView();
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
        }

        /// <summary>
        /// Rebuilds the pages after the base class has loaded the form, so the first view shows
        /// fresh boxes for the current header.
        /// </summary>
        protected override void LoadNewFormAfter()
        {
            base.LoadNewFormAfter();
            ResetCelehoFormulare();
        }

        /// <summary>
        /// Clears the boxes, lets CreatePageControls build them again and focuses the first invalid
        /// one.
        /// </summary>
        protected void ResetFormTabPage(FormTabPage tabpage)
        {
            tabpage.SmazWMSBoxy();
            CreatePageControls(tabpage);
            tabpage.FocusToFirstNonValid();
        }

        protected virtual void ResetFunction()
        {
        }

        /// <summary>
        /// True only when "kontrola_mnozstvi" is "K". It switches on the "all issued" messages in
        /// NewEntryCreate and the tab switch handler.
        /// </summary>
        protected virtual bool KontrolovatMnozstvi
        {
            get
            {
                return Params.GetStringValue("kontrola_mnozstvi", "N") == "K";
            }
        }

        /// <summary>
        /// The default accepts every quantity. Returning false makes NewEntryCreate abort silently.
        /// </summary>
        protected virtual bool CheckMnozstvi(FormTabPage tabSber, Globals.PolozkaWMSArgs polozkaWMS, Decimal mnozstvi)
        {
            return true;
        }

        /// <summary>
        /// Looks for an existing item in the header with the same goods, podklad line, position and
        /// dimensions. The text dimensions are sent only when they are set. When exactly one row
        /// with a positive "nonsubjekt" is found, its quantity is added and its id taken over, so
        /// the insert updates that item. For example, 24 base units (2 units at factor 12) plus an
        /// existing 2 units give pocet 48 and pocet_jednotka 4. The method always returns true.
        /// </summary>
        private bool _KumulacePolozky(ref Globals.PolozkaWMSArgs polozka, decimal PrepocetMJ)
        {
            Retrieve r = new Retrieve("kumulace");
            r.AddParameter("wms_doklad", polozka.wms_doklad);
            r.AddParameter("zdroj", polozka.zdroj);
            r.AddParameter("objekt", polozka.podklad_polozka);
            r.AddParameter("umisteni1", polozka.umisteni_1);
            r.AddParameter("jakost", polozka.jakost);
            r.AddParameter("obchodni_pripad", polozka.obchodni_pripad);
            r.AddParameter("varianta", polozka.varianta);
            r.AddParameter("cena_jedn", polozka.cena_jedn);
            r.AddParameter("uz_id1", polozka.uz_id1);
            r.AddParameter("utvar", polozka.utvar);
            r.AddParameter("nakladovy_okruh", polozka.nakladovy_okruh);
            r.AddParameter("exspirace", polozka.exspirace);
            if (!string.IsNullOrEmpty(polozka.uz_id2)) r.AddParameter("uz_id2", polozka.uz_id2);
            if (!string.IsNullOrEmpty(polozka.vyrobni_cislo)) r.AddParameter("vyrobni_cislo", polozka.vyrobni_cislo);
            if (!string.IsNullOrEmpty(polozka.vyrobni_sarze)) r.AddParameter("sarze", polozka.vyrobni_sarze);
            if (!string.IsNullOrEmpty(polozka.string_1)) r.AddParameter("string_1", polozka.string_1);
            if (!string.IsNullOrEmpty(polozka.string_2)) r.AddParameter("string_2", polozka.string_2);
            DataTable dt = r.RetrieveDT();

            if (dt.Rows.Count == 1) //pokud jedna, pak kumulujeme, jinak nelze (NULL)
            {
                // A zero id on the single row means there is no item to merge into.
                int nonSubject = Convert.ToInt32(dt.Rows[0]["nonsubjekt"]);
                if (nonSubject > 0)
                {
                    decimal pocet = Others.ConvertToDecimal(dt.Rows[0]["mnozstvi"], 0);
                    polozka.pocet += (pocet * PrepocetMJ);
                    polozka.pocet_jednotka += pocet;
                    polozka.wms_polozka = nonSubject;
                }
            }
            return true;
        }

        /// <summary>
        /// For a form page, the "all issued" message is closed when the document is no longer
        /// complete, focus returns to the last focused box or the first invalid one, and
        /// CallingTabPage is cleared. Other pages are refreshed. Unlike the exact type checks
        /// elsewhere, "is" here also matches subclasses of FormTabPage.
        /// </summary>
        protected virtual void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                TabPage selected = TabControl.TabPages[TabControl.SelectedIndex];
                if (selected is FormTabPage)
                {
                    FormTabPage tabpage = (FormTabPage)selected;
                    if (InfoText.TextIsVisible(tabpage) && KontrolovatMnozstvi && !JeVseVydano())
                    {
                        InfoText.Close(tabpage);
                    }
                    // WMSRichBoxy may return null for the remembered key, and then focus moves to
                    // the first invalid box.
                    RichBox tbox = tabpage.WMSRichBoxy[tabpage.FocusedKey];
                    if (tbox != null) tbox.Focus();
                    else tabpage.FocusToFirstNonValid();
                    CallingTabPage = null;
                }
                else
                    RefreshTabPage((WmsTabPage)selected);
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
        }

        protected void VyberTabPage(TabPage page)
        {
            try
            {
                // Cleared only while the selection changes. The finally block restores true on
                // every path.
                AutoConfirmEnabled = false;
                // A page that is not in the control is only reported with an error, and the
                // selection stays where it was.
                if (TabControl.TabPages.Contains(page))
                {
                    TabControl.SelectedIndex = TabControl.TabPages.IndexOf(page);
                    if (page is FormTabPage)
                        (page as FormTabPage).FocusToFirstNonValid();
                }
                else Message.Error("Záložka s popisem {0} neni dostupná.", page.Text); // asi by se nemelo vubec stat
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
            finally
            {
                AutoConfirmEnabled = true;
            }
        }

        /// <summary>
        /// False when no header is loaded or its id is 0 or less. Closing and item entry depend on
        /// it.
        /// </summary>
        protected bool DWMSExists
        {
            get { return DokladWMSArgs != null && DokladWMSArgs.DokladWMS > 0; }
        }

        /// <summary>
        /// Returns true at once when the header is already realized ("R") or does not exist.
        /// Otherwise the steps run in this order: RealizeCheck; end strings, when ukonceni is set;
        /// a receiving position for a transfer; a recipient person; saving the header if anything
        /// changed; the extra quantity check; soft checks; then RealizeBefore and the server
        /// realization. Any step can return false, which makes OnClosing show its dialog again.
        /// </summary>
        protected bool RealizeWmsDocument(bool ukonceni)
        {
            bool result = false;
            using (TraceScope tr = Others.Trace.CreateScope("RealizeWmsDocument", this))
            {
                try
                {
                    if (DWMSExists && DokladWMSArgs.Stav != "R")
                    {
                        if (!RealizeCheck())
                        {
                            return false; // uzavreni formulare necheme nikdy preskakovat, nesouhlas s docasnym dokladem musi uzivatel rozresit pred ukoncenim funkce, za provedenoi cinnost muze prevzit realizaci a odpovednost za stav docasneho dokladu funkce, ktera uzavirani provadi
                        }

                        // Carries only the id, the function and the fields changed below. It is
                        // saved only when zmenaXML is set, so the other fields of the header are
                        // not sent.
                        Globals.DokladWMSArgs docArgs = new Globals.DokladWMSArgs();
                        docArgs.DokladWMS = DokladWMSArgs.DokladWMS;
                        docArgs.FunkceWMS = DokladWMSArgs.FunkceWMS;
                        bool zmenaXML = false;

                        //zjisteni stringu
                        string string_1_doklad = Params.GetStringValue("string_1_doklad", ""); //hlavicka dokladu
                        // The mirror of ZalozDokladWMS: the string is asked for here only when
                        // "string_1_ukonceni" is "A". A mandatory string left empty or cancelled
                        // stops the realization with an error, while an optional one is simply
                        // left out.
                        if (ukonceni && !string.IsNullOrEmpty(string_1_doklad) && Params.GetStringValue("string_1_ukonceni", "N") == "A")
                        {
                            bool string_1_povinny = Params.GetStringValue("string_1_povinny", "N") == "A";
                            using (InputForm f = new InputForm(string_1_doklad, string.Empty))
                            {
                                if (f.ShowDialog() == DialogResult.OK)
                                {
                                    string string_1_pr = f.Value;

                                    if (string.IsNullOrEmpty(string_1_pr) && string_1_povinny)
                                    {
                                        Message.Error("'{0}' musí být zadáno.", string_1_doklad);
                                        return false;
                                    }
                                    docArgs.String_1 = string_1_pr;
                                    zmenaXML = true;
                                }
                                else
                                {
                                    if (string_1_povinny) // je-li string povinny je to bomba, jinak ho pouze nenastavujeme
                                    {
                                        Message.Error("'{0}' musí být zadáno.", string_1_doklad);
                                        return false;
                                    }
                                }
                            }
                        }
                        string string_2_doklad = Params.GetStringValue("string_2_doklad", "");
                        if (ukonceni && !string.IsNullOrEmpty(string_2_doklad) && Params.GetStringValue("string_2_ukonceni", "N") == "A")
                        {
                            bool string_2_povinny = Params.GetStringValue("string_2_povinny", "N") == "A";
                            using (InputForm f = new InputForm(string_2_doklad, string.Empty))
                            {
                                if (f.ShowDialog() == DialogResult.OK)
                                {
                                    string string_2_pr = f.Value;

                                    if (string.IsNullOrEmpty(string_2_pr) && string_2_povinny)
                                    {
                                        Message.Error("'{0}' musí být zadáno.", string_2_doklad);
                                        return false;
                                    }
                                    docArgs.String_2 = string_2_pr;
                                    zmenaXML = true;
                                }
                                else
                                {
                                    if (string_2_povinny) // je-li string povinny je to bomba, jinak ho pouze nenastavujeme
                                    {
                                        Message.Error("'{0}' musí být zadáno.", string_2_doklad);
                                        return false;
                                    }
                                }
                            }
                        }

                        //Prijmova pozice pro presun
                        if (Params.GetStringValue("zadavat_pozici_pro_prevod", "N") == "A")
                        {
                            // With "zadavat_pozici_pro_prevod" set to "A", a header that has a
                            // positive second warehouse needs a receiving position in that
                            // warehouse. Choosing none stops the realization.
                            if (!DokladWMSArgs.Sklad2.IsNull && DokladWMSArgs.Sklad2.Value > 0)
                            {
                                UserDataParams udp = new UserDataParams();
                                udp.AddParameter("sklad", DokladWMSArgs.Sklad2.Value);

                                int umisteni2 = Globals.VyberPozice(Message.GetMessage("Výběr příjmové pozice skladu 2"), out string umisteni2Refer, udp);
                                if (umisteni2 == 0)
                                {
                                    Message.Error("Příjmová pozice nebyla zadána.");
                                    return false;
                                }
                                docArgs.PoziceProPrevod = umisteni2;
                                zmenaXML = true;
                            }
                        }

                        //Osoba příjemce
                        string osoba_prijemce = Params.GetStringValue("osoba_prijemce", "N");
                        // && binds tighter than ||, so this runs for every function except the two
                        // transfer kinds, and for those too when VydejZPozice is set.
                        if (this.Finfo.StdFunkce != WMSFunkce.PresunRucni && this.Finfo.StdFunkce != WMSFunkce.PresunPodlePlanu
                            || VydejZPozice)		//pri presunech a ostatnich funkcich, kde se da navazovat jinde nez v hlavicce nechceme nic navazovat
                        {
                            if (osoba_prijemce.Equals("A") || osoba_prijemce.Equals("S") ||
                                (osoba_prijemce.Equals("C") &&
                                    QuestionForm.Show(Message.AnoNe, 0, Message.GetMessage("Navázat osobu příjemce?")) == 0))
                            {
                                // "A" and "S" always ask for the person, and "C" asks a yes or no
                                // question first. Only "S" restricts the picker to barcode
                                // reading. A missing person stops the realization.
                                int prekladatel = _VyberOsobyPrijemce(osoba_prijemce.Equals("S")); // je-li 'S' zabarivsime dosatupne data na konani, jinak je zde cely adresar osob
                                if (prekladatel == 0)
                                {
                                    Message.Error("Osoba příjemce nebyla zadána.");
                                    return false;
                                }
                                docArgs.OsobaPrijemce = prekladatel;
                                zmenaXML = true;
                            }
                        }

                        //pokud se nastavily doklady navazujeme, jinak koncime funkci
                        if (zmenaXML)
                        {
                            // The header is saved before the checks below, so its changes stay
                            // stored even when a later check stops the realization.
                            if (!Globals.InsertUpdateDokladWMS(docArgs, out int returnedId))
                            {
                                Message.Error("Nepodařilo se uložit doklad WMS.");
                                return false;
                            }
                        }

                        //kontrola zboží na výr. poz. nahoře
                        if (VydejZPozice)
                        {
                            // With VydejZPozice set, a positive extra quantity on the issue
                            // position needs the user's confirmation before the realization
                            // continues.
                            Retrieve q = new Retrieve("mnozstvi_navic_vydej_pozice");
                            q.AddParameter("misto", DokladWMSArgs.Umisteni2);
                            DataTable dt = q.RetrieveDT();
                            if (!q.IsSuccess) return false;
                            if (Convert.ToInt32(dt.Rows[0][0]) > 0)
                            {
                                if (QuestionForm.Show(Message.AnoNe, 0,
                                        Message.GetMessage("Na výdejové pozici je evidováno množství navíc, toto množství nelze vydat! Chcete opravdu realizovat doklad?")) != 0)
                                    return false;
                            }
                        }

                        //mekke kontroly
                        if (Params.GetStringValue("mekke_kontroly_ukonceni", "N") == "A")
                        {
                            // With "mekke_kontroly_ukonceni" set to "A", the server returns
                            // warnings in the "hlaska" column. Each one is asked as a yes or no
                            // question, and any answer other than 0 stops the realization.
                            XMLRunArgs tempArgs = new XMLRunArgs(23071, 22264);
                            tempArgs.SubjectID.Add(DokladWMSArgs.DokladWMS);
                            XmlResult result_ks;
                            XML.RunFunction(tempArgs, out result_ks);
                            DataTable outputParams = result_ks.OutputParams;
                            for (int i = 0; i < outputParams.Rows.Count; i++)
                            {
                                string s2 = outputParams.Rows[i]["hlaska"].ToString();
                                if (QuestionForm.Show(Message.AnoNe, 0,
                                        s2+"\r\n" + Message.GetMessage("Opravdu ukončit {0}?", Finfo.Nazev)) != 0)
                                    return false;
                            }
                        }

                        //vlastni realizace wms dokladu
                        if (RealizeBefore())
                        {
                            // Only this server call decides the result. A true result refreshes
                            // the header and runs RealizeAfter, and with ukonceni set it prints
                            // the closing document.
                            XMLRunArgs realizeArgs = new XMLRunArgs(22583, 22264);
                            realizeArgs.SubjectID.Add(DokladWMSArgs.DokladWMS);
                            result = XML.RunFunction(realizeArgs, out XmlResult xmlResult);
                            if (result)
                            {
                                try
                                {
                                    DokladWMSArgs.Refresh();
                                    RealizeAfter(xmlResult);
                                    if (ukonceni)
                                    {
                                        //vypsani dokaldu konceni, pokud je uprave modulu
                                        int sablona = Params.GetInt32Value("sablona_wms_doklad_ukonceni", 0);
                                        int pocetKopii = Params.GetInt32Value("vyraz_pocet_kopii_wms_doklad_ukonceni", 0);
                                        // The closing document is printed only when both the
                                        // template and the copy expression are configured and the
                                        // expression yields a positive count. Errors after the
                                        // realization are caught separately, so a successful
                                        // realization still returns true.
                                        if (sablona > 0 && pocetKopii > 0)
                                        {
                                            Retrieve r = new Retrieve("sql_vyraz");
                                            r.AddParameter("subjekt", DokladWMSArgs.DokladWMS);
                                            r.AddParameter("vyraz", pocetKopii);
                                            using (DataTable dt = r.RetrieveDT())
                                            {
                                                if (dt.Rows.Count > 0)
                                                {
                                                    int kopii = Others.ConvertToInt(dt.Rows[0]["expr"], 0);
                                                    if (kopii > 0)
                                                    {
                                                        string sablonaNazev = Params.GetStringValue("sablona_wms_doklad_ukonceni_nazev", "");
                                                        string transformace = Params.GetStringValue("transformace_wms_doklad_ukonceni", "");
                                                        string tiskarna = Params.GetStringValue("tiskarna_wms_doklad_ukonceni", "");
                                                        ArrayList list = new ArrayList();
                                                        list.Add(DokladWMSArgs.DokladWMS);
                                                        Globals.TiskDokladu(22264, transformace, sablona, sablonaNazev, tiskarna, kopii, list, false, false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception exEx)
                                {
                                    Globals.CatchEx(exEx);
                                }
                            }
                        }
                    }
                    else result = true; // doklad je realizovany, muze se s nim pracovat i pri realizaci
                }
                catch (Exception ex)
                {
                    // Any uncaught error, including FFunctionException or FSilentException from
                    // the hooks, is logged and returns false.
                    Globals.CatchEx(ex,tr);
                    result = false;
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the raw parameter values. "H" asks for the value in the header through
        /// VyberUtvarZakazkuHlavicka, while other values have no effect in that method.
        /// </summary>
        protected string EvidovatZakazku
        {
            get { return Params.GetStringValue("evidovat_zakazku", "N"); }
        }

        protected string EvidovatUtvar
        {
            get { return Params.GetStringValue("evidovat_utvar", "N"); }
        }

        protected string EvidovatNakladovyOkruh
        {
            get { return Params.GetStringValue("evidovat_nakladovy_okruh", "N"); }
        }

        /// <summary>
        /// Each value whose parameter is "H" must be selected. A result of 0 throws
        /// FFunctionException and a negative result throws FSilentException, so a cancel stops the
        /// caller. Values not asked for stay 0.
        /// </summary>
        protected void VyberUtvarZakazkuHlavicka(out int utvar, out int nakladovyOkruh, out int zakazka)
        {
            zakazka = utvar = nakladovyOkruh = 0;
            if (EvidovatUtvar == "H")
            {
                utvar = Globals.VyberDokladu("utvar", string.Empty, new UserDataParams(Finfo.Funkce), this, out string docRefer);
                TestReturnValue(utvar, Message.GetMessage("Útvar musí být zadán."));
            }


            if (EvidovatNakladovyOkruh == "H")
            {
                nakladovyOkruh = Globals.VyberDokladu("nakladovy_okruh", string.Empty,
                                  new UserDataParams(Finfo.Funkce), this, out string docRefer);
                TestReturnValue(nakladovyOkruh, Message.GetMessage("Nákladový okruh musí být zadán."));
            }


            if (EvidovatZakazku == "H")
            {
                zakazka = Globals.VyberDokladu("zakazka", string.Empty,
                              new UserDataParams(Finfo.Funkce), this, out string docRefer);
                TestReturnValue(zakazka, Message.GetMessage("Zakázka musí být zadána."));
            }
        }

        /// <summary>
        /// Fills only fields that are still null, so values already on the header are kept even
        /// when a new value was picked.
        /// </summary>
        protected void UtvarZakazka2DokladWMS(Globals.DokladWMSArgs doklad)
        {
            int utvar = 0;
            int zakazka = 0;
            int nakladovyOkruh = 0;

            VyberUtvarZakazkuHlavicka(out utvar, out nakladovyOkruh, out zakazka);

            if (utvar > 0 && doklad.Utvar.IsNull)
            {
                doklad.Utvar = utvar;
            }
            if (nakladovyOkruh > 0 && doklad.NakladovyOkruh.IsNull)
            {
                doklad.NakladovyOkruh = nakladovyOkruh;
            }
            if (zakazka > 0 && doklad.Zakazka.IsNull)
            {
                doklad.Zakazka = zakazka;
            }
        }

        /// <summary>
        /// Shows the recipient person picker for this function. onlyBarCode limits input to
        /// scanning, and the chosen id is returned, with 0 when nothing was chosen.
        /// </summary>
        private int _VyberOsobyPrijemce(bool onlyBarCode)
        {
            int result = 0;
            UserDataParams udp = new UserDataParams(Finfo.Funkce);
            FSelect.Config fSelectConfig = new FSelect.Config("osoba_prijemce", FSelect.ButtonsEnum.OkStorno, udp);
            fSelectConfig.AllowBarCodeRead = true;
            fSelectConfig.AlwaysShowDialog = true;
            fSelectConfig.Nadpis = Message.GetMessage("Výběr osoby příjemce");
            fSelectConfig.OnlyBarCodeRead = onlyBarCode;
            using (FSelect fSelect = new FSelect(fSelectConfig))
            {
                result = fSelect.GetIntValue;
            }
            return result;
        }

        /// <summary>
        /// Returns the string value chosen in the "skupina_zbozi_misto" picker for the given
        /// expression and podklad.
        /// </summary>
        protected string VyberSkupinuZboziMisto(int vyraz, int podklad, string nadpis)
        {
            UserDataParams udp = new UserDataParams();
            udp.AddParameter(FFunction.PAR_PODKLAD, podklad);
            udp.AddParameter("vyraz", vyraz);
            FSelect.Config fSelectConfig = new FSelect.Config("skupina_zbozi_misto", FSelect.ButtonsEnum.OkStorno, udp, true, false);
            fSelectConfig.Nadpis = nadpis;
            using (FSelect fSelect = new FSelect(fSelectConfig))
            {
                return fSelect.GetStringValue;
            }
        }

        /// <summary>
        /// With "pouze_jeden_doklad" set to "A", one podklad must be picked, and 0 or a cancel
        /// throws through TestReturnValue. Otherwise a multi-select may return any number. The
        /// second warehouse filters both pickers. Class 1190 replaces PodkladyOperaceVP, and every
        /// other class adds relations to PodkladoveDoklady.
        /// </summary>
        protected void VyberPodklady2DokladWMS(ref Globals.DokladWMSArgs dokladArgs)
        {
            List<SqlInt32> podklady = new List<SqlInt32>();

            if (Params.GetStringValue("pouze_jeden_doklad", "N") == "A")
            {
                int podklad = 0;
                UserDataParams udpDoklad = new UserDataParams(Finfo.Funkce, PodkladClassNumber);
                if (!dokladArgs.Sklad2.IsNull)
                    udpDoklad.AddParameter("sklad2", dokladArgs.Sklad2.Value);
                string refer;
                podklad = Globals.VyberDokladu("vyber_podkladu", udpDoklad, this, out refer);
                TestReturnValue(podklad, Message.GetMessage("Nebyl nalezen žádný doklad ke zpracování."));
                podklady.Add(podklad);
            }
            else
            {
                FMultiSelect.FCreateConfig fcc = new FMultiSelect.FCreateConfig(Finfo, "vyber_podkladu", PodkladClassNumber);
                if (!dokladArgs.Sklad2.IsNull) fcc.Sklad2 = dokladArgs.Sklad2.Value;
                using (FMultiSelect f = new FMultiSelect(fcc))
                {
                    ArrayList results = f.GetDocuments();
                    foreach (object o in results) podklady.Add(SqlInt32.Parse(Convert.ToInt32(o).ToString()));
                }
            }
            if (PodkladClassNumber == 1190) dokladArgs.PodkladyOperaceVP = podklady;
            else dokladArgs.PodkladoveDoklady.AddRelations(podklady);
        }

        /// <summary>
        /// A positive HT_KEY_PODKLAD from the caller skips the picker. Otherwise the user picks a
        /// podklad, filtered by the second warehouse when there is one. A result of 0 or less
        /// throws FFunctionException, so dokladArgs is changed only on success.
        /// </summary>
        protected void VyberPodklad2DokladWMS(ref Globals.DokladWMSArgs dokladArgs)
        {
            int podklad = 0;
            if ((Parametry != null) && Parametry.Contains(FFunction.HT_KEY_PODKLAD))
            {
                podklad = Others.ConvertToInt(Parametry[FFunction.HT_KEY_PODKLAD], 0);
            }

            if (podklad == 0)
            {
                UserDataParams udpDoklad = new UserDataParams(Finfo.Funkce, PodkladClassNumber);
                if (!dokladArgs.Sklad2.IsNull)
                    udpDoklad.AddParameter("sklad2", dokladArgs.Sklad2.Value);
                string refer;
                podklad = Globals.VyberDokladu(FFunction.PAR_PODKLAD, udpDoklad, this, out refer);
            }

            if (podklad <= 0)
                throw new FFunctionException("Nebyl nalezen žádný doklad ke zpracování.");

            dokladArgs.Podklad = podklad;
        }

        /// <summary>
        /// Close goes through OnClosing, so the menu item shows the same closing dialog as the
        /// window's close button.
        /// </summary>
        private void _MenuItemCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Realizes the current header unless it is already "R". After success it opens the next
        /// document, picked from the in-progress list when HledatDalsiRozpracovane is true and new
        /// otherwise, and rebuilds the form. The out flag is true only when that whole step
        /// succeeds. Its return value is the realization result.
        /// </summary>
        private bool _UkoncitAdalsi(out bool pokracovat)
        {
            using (TraceScope tr = Others.Trace.CreateScope("_UkoncitAdalsi", this))
            {

                pokracovat = false;
                bool result = DokladWMSArgs.Stav != "R"?RealizeWmsDocument(true):true;
                if (result)
                {
                    try
                    {
                        int noveDokladWms = 0;
                        // A 0 from the picker, or no picker at all, makes ZalozDokladWMS create a
                        // new header, which may ask for the start strings.
                        if (HledatDalsiRozpracovane()) NajdiRozpracovaneDoklady(Finfo, out noveDokladWms);
                        ZalozDokladWMS(noveDokladWms);
                        ResetCelehoFormulare();
                        pokracovat = true;
                    }
                    catch (Exception ex)
                    {
                        Globals.CatchEx(ex,tr);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// When "funkce_explicitni_vztah" names a parameter, a picker asks for a related record,
        /// scan-only when "funkce_explicitni_vztah_pouze_skener" is "A". A positive id is added to
        /// args.Parametry under that name, and a cancel or 0 adds nothing.
        /// </summary>
        protected void ZadejExplicitniVztah(XMLRunArgs args)
        {
            string funkceExplicitniVztah = Params.GetStringValue("funkce_explicitni_vztah", "");
            if (!string.IsNullOrEmpty(funkceExplicitniVztah))
            {
                FSelect.Config fSelectConfig = new FSelect.Config("funkce_explicitni_vztah");
                string sablona = Params.GetStringValue("funkce_explicitni_vztah_sablona_nazev"
                                                    , "Výběr parametru");
                fSelectConfig.Nadpis = Message.GetMessage(sablona);
                fSelectConfig.Buttons = FSelect.ButtonsEnum.OkStorno;
                fSelectConfig.AllowBarCodeRead = true;
                fSelectConfig.OnlyBarCodeRead = "A" == Params.GetStringValue("funkce_explicitni_vztah_pouze_skener", "N");
                using (FSelect fSelect = new FSelect(fSelectConfig))
                {
                    int value = fSelect.GetIntValue;
                    if (value > 0) args.Parametry.Add(funkceExplicitniVztah, value);
                }
            }
        }

        /// <summary>
        /// When "funkce_explicitni_parametr" names a parameter, an input form asks for its value.
        /// The input can be multiline and scan-only according to parameters. Confirming adds the
        /// text to args.Parametry, even when it is empty, and cancelling throws FSilentException so
        /// the caller's function does not run.
        /// </summary>
        protected void ZadejExplicitniParametr(XMLRunArgs args)
        {
            string funkceExplicitniParametr = Params.GetStringValue("funkce_explicitni_parametr", "");
            if (!string.IsNullOrEmpty(funkceExplicitniParametr))
            {
                string labelText = Params.GetStringValue("funkce_explicitni_parametr_label", "Hodnota:");
                bool onlyBarCode = Params.GetStringValue("funkce_explicitni_parametr_pouze_skener", "N").Equals("A");
                using (WmsInputForm inmputForm = new WmsInputForm(labelText, onlyBarCode, false, FFunction.WMSTextBoxesEnum.undefined, false))
                {
                    if(Params.GetStringValue("funkce_explicitni_parametr_multiline", "N")=="A")
                        inmputForm.Multiline = true;
                    if (inmputForm.ShowDialog() == DialogResult.OK)
                    {
                        string value = inmputForm.Value;
                        args.Parametry.Add(funkceExplicitniParametr, value);
                    }
                    else throw new FSilentException();
                }
            }
        }
    }
}
