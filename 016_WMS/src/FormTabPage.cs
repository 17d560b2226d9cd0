/*
 * Builds and drives a tab page of input boxes for one warehouse item: the goods box plus one
 * RichBox per dimension, created on a BoxPanel in the sequence held by _RichBoxOrder. Item data
 * comes from Globals.GetZboziInfo into ZIA and ExtInfo, and ZIA's tracking flags, together with
 * the ShowTextBox and ShowCheckBox events, decide which boxes appear and how they behave. A load
 * runs SmazWMSBoxy, then fills ZIA, then VykresliWMSBoxy, which calls CreateWMSBox for each key
 * and wires that key's Validating, ValidateStateChanged and KeyDown handlers. Each Validating
 * handler first asks ValidatingRichBoxBefore subscribers through _RunValidateBefore, then usually
 * resolves the text with a Globals lookup. Each state-change handler caches the value in a field
 * and goes through _ValidateStateChanged, which can run a server-side reassignment of other
 * dimensions. Values of removed boxes are kept in _Memory and restored to the recreated box when
 * its checkbox was checked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Diagnostics;
using BarCodeScanner;
using XmlCommunicator;
using System.Data.SqlTypes;
using System.Drawing;
using System.ComponentModel;

namespace WMS
{
    /// <summary>
    /// DesignerCategory("Code") makes Visual Studio open this class in the code editor rather than
    /// the forms designer, because the whole layout is built at run time.
    /// </summary>
    [DesignerCategory("Code")]
    public class FormTabPage : WmsTabPage
    {
        #region Nested

        /// <summary>
        /// Boxes keyed by dimension. The indexer declared here hides the Dictionary one, so a
        /// lookup of a missing key made through a WMSDictionary reference yields null rather than
        /// throwing KeyNotFoundException. SmazWMSBoxy, FocusToFirstNonValid and
        /// _ZobrazDruhouJednotku depend on this when they compare _WMSBoxy[key] with null.
        /// </summary>
        public class WMSDictionary : Dictionary<FFunction.WMSTextBoxesEnum, RichBox>
        {
            /// <summary>
            /// Gets the collection element at the element specified.
            /// </summary>
            /// <param name="key">Key identifying the dictionary element, one of enum FFunction.WMSTextBoxesEnum</param>
            /// <returns>Returns the element in the collection or creates a new element with the value null. Never throws.</returns>
            public RichBox this[FFunction.WMSTextBoxesEnum key]
            {
                get
                {
                    try
                    {
                        // The ContainsKey test turns a missing key into a null result, so callers
                        // can probe keys that were never created, such as zbozi after SmazWMSBoxy.
                        if (!ContainsKey(key))
                        {
                            return null;
                        }
                        else
                        {
                            return base[key];
                        }
                    }
                    catch (Exception) // should never catch
                    {
                        return null;
                    }
                }
                set
                {
                    try
                    {
                        // Assignment through the base indexer inserts a new entry or overwrites an
                        // existing one. If it throws, the handler falls back to Add when the key
                        // is absent and otherwise reports through Globals.CatchEx, so the setter
                        // itself lets no exception out.
                        base[key] = value;
                    }
                    catch (Exception x)
                    {
                        if (!ContainsKey(key))
                        {
                            Add(key, value);
                        }
                        else
                        {
                            Globals.CatchEx(x, null);
                        }
                    }
                }
            }  

            /// <summary>
            /// Looks up a key by a RichBox value
            /// </summary>
            /// <param name="box">The value key is associated with</param>
            /// <returns>Key on succes, FFunction.WMSTextBoxesEnum.undefined otherwise</returns>
            public FFunction.WMSTextBoxesEnum TryGetKey(RichBox box)
            {
                // Linear reverse lookup: compares each stored box with Equals and returns the
                // first key whose box matches. It returns undefined when no box matches and also
                // when any exception occurs, for example a null value reached before the match,
                // because the whole scan sits inside the try. richBox_GotFocus uses it to set
                // FocusedKey.
                try
                {
                    FFunction.WMSTextBoxesEnum key = FFunction.WMSTextBoxesEnum.undefined;
                    foreach (FFunction.WMSTextBoxesEnum enu in this.Keys)
                    {
                        if (this[enu].Equals(box))
                        {
                            key = enu;
                            break;
                        }
                    }
                    return key;
                }
                catch (Exception)
                {
                    return FFunction.WMSTextBoxesEnum.undefined;
                }
            }
        }

        /// <summary>
        /// Passed by ref to ShowTextBox subscribers from _ShowTextBox. ShowBox starts as the
        /// built-in visibility decision for the key, and subscribers may flip it and fill EditMode.
        /// CreateWMSBox then reads the label, defaults, edit texts and flags from that EditMode.
        /// </summary>
        public class ShowTextBoxEventArgs : EventArgs
        {
            public bool ShowBox;
            public EditMode EditMode;
            public FFunction.WMSTextBoxesEnum Key;

            public ShowTextBoxEventArgs(FFunction.WMSTextBoxesEnum key, bool result)
            {
                Key = key;
                ShowBox = result;
                // A fresh EditMode is created here so that _ShowTextBox can store its read-only
                // decision in ValidateEmptyTextOnEnter before any subscriber runs.
                EditMode = new EditMode();
            }
        }

        /// <summary>
        /// Passed by ref to ShowCheckBox subscribers from _ShowCheckBox. ShowCheckBox starts as the
        /// per-key default and the subscriber's final value decides whether the box gets a
        /// checkbox.
        /// </summary>
        public class ShowCheckBoxEventArgs : EventArgs
        {
            public bool ShowCheckBox;
            public FFunction.WMSTextBoxesEnum Key;
            public ShowCheckBoxEventArgs(FFunction.WMSTextBoxesEnum key, bool result)
            {
                Key = key;
                ShowCheckBox = result;
            }
        }

        /// <summary>
        /// Carries a dimension key, its lookup parameters and the current subject into
        /// ValidatingRichBoxBefore. _RunValidateBefore copies Parametry, Subject, Success and
        /// Proceed back to the calling Validating handler, so a subscriber can add or replace
        /// parameters, preset the subject or stop the lookup.
        /// </summary>
        public class ValidatingEventArgs : EventArgs
        {
            public bool Proceed; // jestli se pokrac ve validate procesu/prvni
            public bool Success; // pokud by se Proceed == true a success = false provede se vyber malych okynek pro jednotlive dimenze

            private FFunction.WMSTextBoxesEnum _Key;
            private UserDataParams _Parametry; // userdata
            private int _Subject;//subject z validating
            public FFunction.WMSTextBoxesEnum Key
            {
                get
                {
                    return _Key;
                }
            }
            public UserDataParams Parametry
            {
                get
                {
                    return _Parametry;
                }
                set
                {
                    _Parametry = value;
                }
            }
            public int Subject
            {
                get
                {
                    return _Subject;
                }
                set
                {
                    _Subject=value;
                }
            }

            public ValidatingEventArgs(FFunction.WMSTextBoxesEnum key, UserDataParams param, int subject)
            {
                // Both flags default to true, so a subscriber that leaves them alone lets
                // validation and the lookup go on.
                Success = true;
                Proceed = true;
                _Key = key;
                _Parametry = param;
                // A null parameter set is replaced by an empty one, so subscribers can call
                // AddParameter without checking for null.
                if (_Parametry == null)
                    _Parametry = new UserDataParams();
                _Subject = subject;
            }
        }

        /// <summary>
        /// Adds the dimension key to the RichBox state arguments, so ValidateStateChanged
        /// subscribers of the page learn which box changed state.
        /// </summary>
        public class ValidateStateArgs : RichBox.ValidateStateArgs
        {
            public FFunction.WMSTextBoxesEnum Key;
            public ValidateStateArgs(FFunction.WMSTextBoxesEnum key, bool newstate)
                : base(newstate)
            {
                Key = key;
            }

            /// <summary>
            /// Copies only Validated from the box's own arguments; no other member of those
            /// arguments is carried over.
            /// </summary>
            public ValidateStateArgs(FFunction.WMSTextBoxesEnum key, RichBox.ValidateStateArgs args)
                : this(key, args.Validated) { }
        }

        /// <summary>
        /// Rebuilds a KeyEventArgs from KeyCode combined with Modifiers and tags it with the box
        /// key. Because _HacekKeyDown passes this new object, a subscriber that sets Handled or
        /// SuppressKeyPress changes only this copy and not the event the box raised.
        /// </summary>
        public class KeyDownArguments : System.Windows.Forms.KeyEventArgs
        {
            public FFunction.WMSTextBoxesEnum Key;
            public KeyDownArguments(FFunction.WMSTextBoxesEnum key, System.Windows.Forms.KeyEventArgs arg)
                : base(arg.KeyCode | arg.Modifiers)
            {
                Key = key;
            }
        }

        /// <summary odpoved getteru pro zbozi>
        /// true, pokud vse v poradku
        /// </summary>
        public class ProcessBarCodeZboziEventArgs : EventArgs
        {
            /// <summary> flag, zda se zpravoval barcode uspesne </summary>
            public bool Result;
            /// <summary> kod zbozi </summary>
            public int Zbozi;
            /// <summary> zdroj zbozi </summary>
            public int Zdroj;

            /// <summary>
            /// _ZboziValidating creates this with Result true and the looked-up goods code and
            /// source. After ProcessBarCodeZbozi returns, Result becomes the box's validation
            /// result and Zbozi becomes its subject, so a subscriber can reject the goods or
            /// substitute another code.
            /// </summary>
            public ProcessBarCodeZboziEventArgs(bool result, int zbozi, int zdroj)
            {
                Result = result;
                Zbozi = zbozi;
                Zdroj = zdroj;
            }
        }
        #endregion Nested

        #region Delegates

        /// <summary>
        /// Several of these delegates take their arguments by ref, so a subscriber may replace the
        /// whole argument object; the raising code always reads the results back from its own
        /// variable after the call.
        /// </summary>
        public delegate void KeyDownEvent(FormTabPage sender, KeyDownArguments e);
        public delegate void OnProcessBarCodeZbozi(FormTabPage sender, ref ProcessBarCodeZboziEventArgs e);
        public delegate void OnShowCheckBox(object sender, ref ShowCheckBoxEventArgs e);

        public delegate void OnShowTextBox(FormTabPage sender, ref ShowTextBoxEventArgs e);

        public delegate void ValidateStateChangedEvent(FormTabPage sender, ValidateStateArgs arg);
        public delegate void ValidatingEvent(FormTabPage sender, ref ValidatingEventArgs e);

        #endregion Delegates

        #region Public constants

        /// <summary>
        /// Hashtable keys written by SetParamsToShortCut. Most dimensions have a pair: a key for
        /// the numeric value and a _REFER key for the box text.
        /// </summary>
        public const string KEY_OS_ZBOZI = "KEY_OS_ZBOZI";
        public const string KEY_OS_ZBOZI_REFER = "KEY_OS_ZBOZI_REFER";
        public const string KEY_OS_MISTO1 = "KEY_OS_MISTO1";
        public const string KEY_OS_MISTO1_REFER = "KEY_OS_MISTO1_REFER";
        public const string KEY_OS_MISTO2 = "KEY_OS_MISTO2";
        public const string KEY_OS_MISTO2_REFER = "KEY_OS_MISTO2_REFER";
        public const string KEY_OS_VARIANTA = "KEY_OS_VARIANTA";
        public const string KEY_OS_VARIANTA_REFER = "KEY_OS_VARIANTA_REFER";
        public const string KEY_OS_ZAKAZKA = "KEY_OS_ZAKAZKA";
        public const string KEY_OS_ZAKAZKA_REFER = "KEY_OS_ZAKAZKA_REFER";
        public const string KEY_OS_UTVAR = "KEY_OS_UTVAR";
        public const string KEY_OS_UTVAR_REFER = "KEY_OS_UTVAR_REFER";
        public const string KEY_OS_OKRUH = "KEY_OS_OKRUH";
        public const string KEY_OS_OKRUH_REFER = "KEY_OS_OKRUH_REFER";
        public const string KEY_OS_JAKOST = "KEY_OS_JAKOST";
        public const string KEY_OS_JAKOST_REFER = "KEY_OS_JAKOST_REFER";
        public const string KEY_OS_UZID1 = "KEY_OS_UZID1";
        public const string KEY_OS_UZID1_REFER = "KEY_OS_UZID1_REFER";
        public const string KEY_OS_EXSPIRACE = "KEY_OS_EXSPIRACE_REFER";

        public const string KEY_OS_UZID2_REFER = "KEY_OS_UZID2_REFER";
        public const string KEY_OS_VC_REFER = "KEY_OS_VC_REFER";
        public const string KEY_OS_SARZE_REFER = "KEY_OS_SARZE_REFER";
        public const string KEY_OS_WMS_POLOZKA = "KEY_OS_WMS_POLOZKA";
        /// <summary>
        /// Line break used between entries of the message built by ZkontrolujHodnotyWMS.
        /// </summary>
        private const string
            CR = "\r\n";

        #endregion Public constants

        #region Private fields

        /// <summary>
        /// Key of the box that last received focus, set in richBox_GotFocus and reset to undefined
        /// by SmazWMSBoxy. ProcessBarCode sends scanned codes to this box and only warns while it
        /// is undefined.
        /// </summary>
        public FFunction.WMSTextBoxesEnum FocusedKey;

        /// <summary>
        /// When true, a goods validation that throws also removes every dimension box after zbozi
        /// and resets ZIA, so boxes built for the previous goods do not remain.
        /// </summary>
        bool _DeleteDimension;
        /// <summary>
        /// Function context: supplies the dimension order in the constructor, the zmena_atributu
        /// parameter, the WMS document and function numbers sent with lookups, and is passed to
        /// every Globals lookup.
        /// </summary>
        FFunction _FFunction;
        /// <summary>
        /// Last values of removed boxes, written by _SaveToMemory. SmazWMSBoxy does not clear it,
        /// so values survive into the next item, and CreateWMSBox restores an entry only when its
        /// checkbox was checked and it agrees with the box's edit and default texts.
        /// </summary>
        Dictionary<FFunction.WMSTextBoxesEnum, RichBoxValues> _Memory;
        /// <summary>
        /// Boxes currently shown, by key. A key is present only while its box is on _Panel, and
        /// every creation and removal updates both together.
        /// </summary>
        WMSDictionary _WMSBoxy;
        BoxPanel _Panel;
        /// <summary>
        /// Order in which VykresliWMSBoxy creates boxes and SmazDimenzeZa removes them in reverse.
        /// The position of zbozi in it separates the goods box from the dimensions that are built,
        /// filled from barcodes or removed after it.
        /// </summary>
        List<FFunction.WMSTextBoxesEnum> _RichBoxOrder = null;

        /// <summary>
        /// The cached dimension values below are written by the matching ValidateStateChanged
        /// handlers, mostly from SubjectValue and for the string fields from TextValue. SmazWMSBoxy
        /// does not reset them, so they keep the last value until that box changes state again.
        /// </summary>
        int _uz_id1;
        string _uz_id2;
        string _string_1;
        string _string_2;
        decimal _cena_jedn;
        SqlDateTime _exspirace;
        SqlDateTime _datum_vyroby;
        int _varianta;
        int _jakost;
        int _obchodni_pripad;
        int _utvar;
        int _nakladovy_okruh;
        int _vyrobni_prikaz;
        int _operace_vp;
        int _podklad;

        /// <summary>
        /// Zero means not set: the SkladPolozka property then falls back to Cache.Sklad, while code
        /// that reads the field directly sees the zero.
        /// </summary>
        int _SkladPolozka;

        /// <summary>Číslo položky na WMS_polozce po NacisliPolozkuWMSkEditaci nebo NactiPolozkuWMSkUlozeni </summary>
        int _PolozkaWMS;
        /// <summary>Informace o zadané položce umístěné v WMSTexBoxy[FFunction.WMSTextBoxesEnum.zbozi].Subject</summary>
        Globals.ZboziInfoArgs _ZIA;
        /// <summary>informace ze SQL o vybranem zbozi [Globals.GetZboziInfo] (muze se lisit pro kazde zbozi odpovida radku v DataTable).</summary>
        DataRow _ExtInfo;
        /// <summary>
        /// Subjects of the source and target position boxes, updated on every state change of those
        /// boxes and read by KontrolujDelitelnost and SetParamsToShortCut.
        /// </summary>
        int _umisteni1;
        int _umisteni2;

        /// <summary>
        /// Set from ZIA.PodkladObjekt after every goods lookup and passed as the object number by
        /// the short GetZboziInfo overload. SmazWMSBoxy zeroes it unless the goods box is checked.
        /// </summary>
        int _CisloObjektu;

        /// <summary>
        /// True only while _NactiPolozkuWMSkEditaci is drawing the boxes; the finally block resets
        /// it. While it is set, CreateWMSBox fills each box from EditMode.EditText and ignores
        /// _Memory.
        /// </summary>
        bool _OpenForUpdate = false;

        #endregion Private fields

        #region Properties

        /// <summary>
        /// Write-only replacement of the box order. A list without zbozi makes IndexOf return -1,
        /// so VykresliDimenze starts at index 0 and VyplnEANDimenze and SmazDimenze act on every
        /// listed key.
        /// </summary>
        public List<FFunction.WMSTextBoxesEnum> RichBoxOrder { set { _RichBoxOrder = value; } }

        /// <summary>
        /// Aktuální hodnota položky.
        /// </summary>
        public int uz_id1 { get { return _uz_id1; } }

        /// <summary>         
        /// Aktuální hodnota položky.
        /// </summary>
        public string uz_id2 { get { return _uz_id2; } }

        /// <summary>           
        /// Aktuální hodnota položky.
        /// </summary>
        public string string_1 { get { return _string_1; } }

        /// <summary>           
        /// Aktuální hodnota položky.
        /// </summary>
        public string string_2 { get { return _string_2; } }

        /// <summary>            
        /// Aktuální hodnota položky.
        /// </summary>
        public decimal cena_jedn { get { return _cena_jedn; } }

        /// <summary>        
        /// Aktuální hodnota položky.
        /// </summary>
        public SqlDateTime exspirace { get { return _exspirace; } }

        /// <summary>        
        /// Aktuální hodnota položky.
        /// </summary>
        public SqlDateTime datum_vyroby { get { return _datum_vyroby; } }

        /// <summary>            
        /// Aktuální hodnota položky.
        /// </summary>
        public int varianta { get { return _varianta; } }

        /// <summary>             
        /// Aktuální hodnota položky.
        /// </summary>
        public int jakost { get { return _jakost; } }

        /// <summary>             
        /// Aktuální hodnota položky.
        /// </summary>
        public int obchodni_pripad { get { return _obchodni_pripad; } }

        /// <summary>               
        /// Aktuální hodnota položky.
        /// </summary>
        public int utvar { get { return _utvar; } }

        /// <summary>
        /// Aktuální hodnota položky.
        /// </summary>
        public int nakladovy_okruh { get { return _nakladovy_okruh; } }

        /// <summary>
        /// Aktuální hodnota položky.
        /// </summary>
        public int vyrobni_prikaz { get { return _vyrobni_prikaz; } }

        /// <summary>
        /// Aktuální hodnota položky.
        /// </summary>
        public int operace_vp { get { return _operace_vp; } }

        /// <summary>
        /// Aktuální hodnota položky.
        /// </summary>
        public int podklad { get { return _podklad; } }

        /// <summary>
        /// Sklad editované položky.
        /// </summary>
        public int SkladPolozka
        {
            // Falls back to the cached warehouse while no item warehouse is set: a field of 0
            // returns Cache.Sklad, and a field of 5 returns 5.
            get { return _SkladPolozka == 0 ? Cache.Sklad : _SkladPolozka; }
            set { _SkladPolozka = value; }
        }
        /// <summary>Číslo položky na WMS_polozce po NacisliPolozkuWMSkEditaci nebo NactiPolozkuWMSkUlozeni </summary>
        public int PolozkaWMS { get { return _PolozkaWMS; } }
        /// Metoda vynuluje identifikaci editované položky
        public void ResetPolozkyWMS() { _PolozkaWMS = 0; _SkladPolozka = 0; }
        /// <summary>
        /// Replacing the dictionary through this setter does not move boxes on _Panel, so the panel
        /// and the dictionary can then disagree.
        /// </summary>
        public WMSDictionary WMSRichBoxy { get { return _WMSBoxy; } set { _WMSBoxy = value; } }
        /// <summary>Informace o zadané položce umístěné v WMSTexBoxy[FFunction.WMSTextBoxesEnum.zbozi].Subject</summary>
        public Globals.ZboziInfoArgs ZIA { get { return _ZIA; } set { _ZIA = value; } }
        /// <summary>informace ze SQL o vybranem zbozi [Globals.GetZboziInfo] (muze se lisit pro kazde zbozi odpovida radku v DataTable).</summary>
        public DataRow ExtInfo { get { return _ExtInfo; } set { _ExtInfo = value; } }

        public int umisteni1 { get { return _umisteni1; } }

        public int umisteni2 { get { return _umisteni2; } }

        /// <summary>
        /// Also changed by every goods lookup and by SmazWMSBoxy, so a value set here lasts only
        /// until the next one of those.
        /// </summary>
        public int CisloObjektu { get { return _CisloObjektu; } set { _CisloObjektu = value; } }

        #endregion Properties

        #region Events

        /// <summary>
        /// Owner hooks: ShowTextBox and ShowCheckBox override box visibility and defaults,
        /// ValidatingRichBoxBefore runs before each dimension lookup, ValidateStateChanged follows
        /// every validation change, KeyDown forwards key presses, and ProcessBarCodeZbozi decides
        /// the goods code.
        /// </summary>
        public event OnShowTextBox ShowTextBox;
        public event OnShowCheckBox ShowCheckBox;

        public event ValidatingEvent ValidatingRichBoxBefore;

        public event ValidateStateChangedEvent ValidateStateChanged;
        public event KeyDownEvent KeyDown;
        public event OnProcessBarCodeZbozi ProcessBarCodeZbozi;

        #endregion Events

        #region Constructor

        /// <summary>
        /// Convenience constructor that keeps dimension removal on failed goods validation switched
        /// on.
        /// </summary>
        public FormTabPage(string TabName, FFunction funkce, string typPolozky)
            : this(TabName, funkce, typPolozky, true)
        {
        }

        /// <summary>
        /// Item type sent to Globals.GetZboziInfo by _NactiPolozkuWMSkUlozeni and GetZboziInfo; the
        /// edit load passes an empty string in its place.
        /// </summary>
        public string TypPolozky = "";

        /// <summary>
        /// Only sets up empty containers and the box order; no box exists until a load method or
        /// VykresliWMSBoxy runs.
        /// </summary>
        public FormTabPage(string TabName, FFunction funkce, string typPolozky, bool deleteDimensions)
        {
            _SkladPolozka = _PolozkaWMS = _CisloObjektu = _umisteni2 = _umisteni1 = 0;
            _WMSBoxy = new WMSDictionary();
            _Memory = new Dictionary<FFunction.WMSTextBoxesEnum, RichBoxValues>();
            _Panel = new BoxPanel();
            _FFunction = funkce;
            this.Text = TabName;
            TypPolozky = typPolozky;
            Controls.Add(_Panel);
            // The box order is derived once from the function, starting from an empty list, and
            // stays until RichBoxOrder replaces it.
            _RichBoxOrder = FFunction.NastavPoradiDimenzi(new List<FFunction.WMSTextBoxesEnum>(), _FFunction);
            _DeleteDimension = deleteDimensions;
        }


        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Writes the current item's identification into a caller's hashtable. Hashtable.Add throws
        /// ArgumentException on a duplicate key, so the table must not already hold any of these
        /// keys. Goods values come from ZIA, the other numbers from the cached fields and the
        /// _REFER texts from the boxes; keys without a case here, such as pocet_jednotka or
        /// exspirace, add nothing.
        /// </summary>
        public void SetParamsToShortCut(ref System.Collections.Hashtable param)
        {
            // The WMS item number is added only after an existing item has been loaded, because
            // only _NactiPolozkuWMSkEditaci sets it above zero.
            if (PolozkaWMS > 0)
                param.Add(KEY_OS_WMS_POLOZKA, PolozkaWMS);

            // Only keys with a box on the page contribute, so hidden dimensions are left out even
            // when their cached field still holds a value.
            foreach (FFunction.WMSTextBoxesEnum key in WMSRichBoxy.Keys)
            {
                switch (key)
                {
                    case FFunction.WMSTextBoxesEnum.zbozi:
                        param.Add(KEY_OS_ZBOZI, ZIA.CisloSubjektu);
                        param.Add(KEY_OS_ZBOZI_REFER, ZIA.Reference);
                        break;
                    case FFunction.WMSTextBoxesEnum.umisteni1:
                        param.Add(KEY_OS_MISTO1, umisteni1);
                        param.Add(KEY_OS_MISTO1_REFER, WMSRichBoxy[key].TextValue);
                        break;
                    case FFunction.WMSTextBoxesEnum.umisteni2:
                        param.Add(KEY_OS_MISTO2, umisteni2);
                        param.Add(KEY_OS_MISTO2_REFER, WMSRichBoxy[key].TextValue);
                        break;
                    case FFunction.WMSTextBoxesEnum.obchodni_pripad:
                        param.Add(KEY_OS_ZAKAZKA, obchodni_pripad);
                        param.Add(KEY_OS_ZAKAZKA_REFER, WMSRichBoxy[key].TextValue);
                        break;
                    case FFunction.WMSTextBoxesEnum.varianta:
                         param.Add(KEY_OS_VARIANTA, varianta);
                         param.Add(KEY_OS_VARIANTA_REFER, WMSRichBoxy[key].TextValue);
                        break;
                    case FFunction.WMSTextBoxesEnum.utvar:
                         param.Add(KEY_OS_UTVAR, utvar);
                         param.Add(KEY_OS_UTVAR_REFER, WMSRichBoxy[key].TextValue);
                        break;
                    case FFunction.WMSTextBoxesEnum.nakladovy_okruh:
                         param.Add(KEY_OS_OKRUH, nakladovy_okruh);
                         param.Add(KEY_OS_OKRUH_REFER, WMSRichBoxy[key].TextValue);
                        break;
                    case FFunction.WMSTextBoxesEnum.uz_id1:
                         param.Add(KEY_OS_UZID1, uz_id1);
                         param.Add(KEY_OS_UZID1_REFER, WMSRichBoxy[key].TextValue);
                        break;
                    case FFunction.WMSTextBoxesEnum.jakost:
                         param.Add(KEY_OS_JAKOST, jakost);
                         param.Add(KEY_OS_JAKOST_REFER, WMSRichBoxy[key].TextValue);
                        break;
                    case FFunction.WMSTextBoxesEnum.vyrobni_cislo:
                         param.Add(KEY_OS_VC_REFER, WMSRichBoxy[key].TextValue);
                        break;
                    case FFunction.WMSTextBoxesEnum.sarze:
                         param.Add(KEY_OS_SARZE_REFER, WMSRichBoxy[key].TextValue);
                        break;
                    case FFunction.WMSTextBoxesEnum.uz_id2:
                         param.Add(KEY_OS_UZID2_REFER, WMSRichBoxy[key].TextValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Both overrides do nothing here; the page's content changes only through the load, draw
        /// and clear methods.
        /// </summary>
        public override void RefreshView() { }
        public override void ClearView() { }

        /// <summary>
        /// After the base layout, each RichBox on the panel recomputes its inner controls for the
        /// new width. VykresliWMSBoxy calls this directly so that newly created boxes are laid out
        /// at once.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            for (int i = 0; i < _Panel.Controls.Count; i++)
            {
                if (_Panel.Controls[i] is RichBox)
                    ((RichBox)_Panel.Controls[i]).ResizeControls();
            }
        }
        /// <summary>Načte informace o editované položce</summary>
        /// <param name="nonsubjekt">číslo nonsubjektu položky WMS</param>
        /// <returns>Pokud uspěje true, pokud nekončí chybou false</returns>
        public bool NactiPolozkuWMSkEditaci(int nonsubjekt, int wmsFunkce)
        {
            // Short form: loads the quantity in the document unit, opens for update and passes
            // document number 0.
            return _NactiPolozkuWMSkEditaci(nonsubjekt, Globals.TypMerneJednotky.Dokladova, true, 0, wmsFunkce);
        }

        /// <summary>Načte informace o editované položce</summary>
        /// <param name="nonsubjekt">číslo nonsubjektu položky WMS</param>
        /// <param name="MJ">Typ měrné jnotky,která bude použita pro číslo množství načtené položky</param>
        /// <param name="editace">Otevření pro update nebo z důvodu alternativní jednotky </param>
        /// <param name="wmsDoklad">Číslo dokladu WMS dané položky.</param>
        /// <returns>Pokud uspěje true, pokud nekončí chybou false</returns>
        public bool NactiPolozkuWMSkEditaci(int nonsubjekt, Globals.TypMerneJednotky MJ, bool editace, int wmsDoklad, int wmsFunkce)
        {
            return _NactiPolozkuWMSkEditaci(nonsubjekt, MJ, editace, wmsDoklad, wmsFunkce);
        }

        /// <summary>
        /// Loads an existing WMS item by its number for editing. The lookup and the state checks
        /// come before any box is touched, so a rejected or failed item leaves the current boxes as
        /// they were. Any exception is reported through Globals.CatchEx and the method returns
        /// false instead of throwing.
        /// </summary>
        private bool _NactiPolozkuWMSkEditaci(int nonsubjekt, Globals.TypMerneJednotky MJ, bool editace, int wmsDoklad, int wmsFunkce)
        {
            using (Base.Trace.TraceScope ts = Base.Others.Trace.CreateScope("_NactiPolozkuWMSkEditaci", this))
            {
                bool retVal = false;
                try
                {
                    // Set before VykresliWMSBoxy so that CreateWMSBox fills boxes from the edit
                    // texts; the finally block clears it on every path.
                    _OpenForUpdate = editace;
                    Globals.ZboziInfoArgs zia;
                    DataTable extInfo;
                    Globals.GetZboziInfo(0, 0, 0, MJ, out zia, "", wmsFunkce, nonsubjekt, "", wmsDoklad, Cache.Sklad, 0, out extInfo);
                    // ExtInfo is kept only when the query returns exactly one row; zero or several
                    // rows leave it null.
                    if (extInfo != null && extInfo.Rows.Count == 1)
                        ExtInfo = extInfo.Rows[0];
                    else
                        ExtInfo = null;

                    // Raised before SmazWMSBoxy, so for a finished or moved item the exception
                    // reaches the catch below while the old boxes stay on screen.
                    if (zia.StavWmsPolozky == "R")//realizovana cislo 5.5.62 #118097
                        throw new FFunction.FFunctionException("Realizovanou položku již nelze editovat.");

                    if (zia.StavWmsPolozky == "P")//premistena cislo 5.5.63 #118097
                        throw new FFunction.FFunctionException("Přesunutou položku již nelze editovat.");
                    
                    InfoText.Close(this);
                    // Clearing must come before ZIA is assigned: SmazWMSBoxy saves values to
                    // _Memory, may reset ZIA and CisloObjektu, and zeroes _PolozkaWMS and
                    // _SkladPolozka, which are therefore set again only afterwards.
                    SmazWMSBoxy();
                    ZIA = zia;
                    CisloObjektu = ZIA.PodkladObjekt;
                    _SkladPolozka = ZIA.SkladPolozka;
                    // Marks the page as editing this item; SetParamsToShortCut and the
                    // zmena_atributu call send this number.
                    _PolozkaWMS = nonsubjekt;
                    // Index 0 draws the whole order, the goods box included.
                    VykresliWMSBoxy(0);
                    retVal = true;
                }
                catch (Exception x)
                {
                    Globals.CatchEx(x, ts);
                }
                finally
                {
                    _OpenForUpdate = false;
                }
                return retVal;
            }
        }

        public bool NactiPolozkuWMSkUlozeni(int cislo_objektu, int dokladWMS, Globals.TypMerneJednotky MJ, int wmsFunkce)
        {
            return _NactiPolozkuWMSkUlozeni(cislo_objektu, dokladWMS, MJ, wmsFunkce);
        }

        /// <summary>
        /// Loads item data by object number for a new item in a WMS document. Unlike the edit load
        /// it neither checks the item state nor sets ExtInfo or _PolozkaWMS, and _OpenForUpdate
        /// stays false, so boxes are filled from _Memory or the default texts.
        /// </summary>
        private bool _NactiPolozkuWMSkUlozeni(int cislo_objektu, int dokladWMS, Globals.TypMerneJednotky MJ, int wmsFunkce)
        {
            using (Base.Trace.TraceScope ts = Base.Others.Trace.CreateScope("NactiPolozkuWMSkUlozeni", this))
            {
                bool retVal = false;
                try
                {
                    Globals.ZboziInfoArgs zia;
                    DataTable extInfo;
                    // The same ordering rule applies here: lookup first, then SmazWMSBoxy, then
                    // ZIA, then drawing.
                    Globals.GetZboziInfo(0, 0, cislo_objektu, MJ, out zia, TypPolozky, wmsFunkce, 0, "", dokladWMS, Cache.Sklad, 0, out extInfo);
                    InfoText.Close(this);
                    SmazWMSBoxy();
                    ZIA = zia;
                    CisloObjektu = ZIA.PodkladObjekt;
                    _SkladPolozka = ZIA.SkladPolozka;
                    VykresliWMSBoxy(0);
                    retVal = true;
                }
                catch (Exception x)
                {
                    Globals.CatchEx(x, ts);
                }
                return retVal;
            }
        }


        /// <summary>
        /// Focuses the first box with TabStop, taking keys in the dictionary's enumeration order
        /// rather than in _RichBoxOrder; nothing happens when no box can take focus.
        /// </summary>
        public override void FocusToFirst()
        {
            foreach (FFunction.WMSTextBoxesEnum key in _WMSBoxy.Keys)
                if (_WMSBoxy[key].TabStop)
                {
                    FFunction.WMSTextBoxesEnum Key = key;
                    _WMSBoxy[Key].Focus();
                    break;
                }
        }

        /// <summary>
        /// Focusing raises GotFocus, which updates FocusedKey. When that box is already validated,
        /// focus moves exactly one box further, so the result can still be a validated box.
        /// </summary>
        public void FocusToFirstNonValid()
        {
            FocusToFirst();
            // The null check relies on the WMSDictionary indexer returning null for a key without
            // a box.
            if (FocusedKey != FFunction.WMSTextBoxesEnum.undefined && _WMSBoxy[FocusedKey] != null && _WMSBoxy[FocusedKey].IsValidated)
                _WMSBoxy[FocusedKey].SelectNextRichBoxControl();
        }

        /// <summary kvuli alternativni jednotce>
        /// Vyhleda produkt ve WMSTextBoxy
        /// </summary>
        /// <param name="zbozi"></param>
        /// <param name="zdroj"></param>
        /// <param name="MJ"></param>
        /// <param name="coupleDoklad"></param>
        /// <param name="wmsDoklad"></param>
        /// <param name="wmsFunkce"></param>
        public void GetZboziInfo(ref int zbozi, int zdroj, Globals.TypMerneJednotky MJ, bool coupleDoklad, int wmsDoklad, int wmsFunkce)
        {
            // Uses the page's current object number and the cached warehouse; the returned data
            // table is dropped here, although ExtInfo is still updated from it.
            DataTable extInfo;
            GetZboziInfo(ref zbozi, zdroj, CisloObjektu, MJ, coupleDoklad, wmsDoklad,wmsFunkce, Cache.Sklad, out extInfo);
        }

        /// <summary>
        /// Resolves goods through Globals.GetZboziInfo and stores the result in ZIA, CisloObjektu,
        /// _SkladPolozka and ExtInfo. Unlike the load methods it neither clears nor redraws boxes.
        /// The zbozi argument returns the resolved goods code, which can differ from the code
        /// passed in.
        /// </summary>
        public void GetZboziInfo(ref int zbozi, int zdroj, int objekt, Globals.TypMerneJednotky MJ, bool coupleDoklad, int wmsDoklad,int wmsFunkce, int sklad, out DataTable extInfo)
        {
            // The subject of the source position box is sent along when that box exists; otherwise
            // 0 is sent.
            int umis = IsWMSExist(FFunction.WMSTextBoxesEnum.umisteni1) ? _WMSBoxy[FFunction.WMSTextBoxesEnum.umisteni1].SubjectValue : 0;

            Globals.ZboziInfoArgs zia;
            Globals.GetZboziInfo(zbozi, zdroj, objekt, MJ, out zia, TypPolozky, wmsFunkce, 0, coupleDoklad ? "A" : "N", wmsDoklad, sklad, umis, out extInfo);
            ZIA = zia;
            CisloObjektu = ZIA.PodkladObjekt;
            _SkladPolozka = ZIA.SkladPolozka;
            // Feeds the resolved code back to the caller through the ref argument.
            zbozi = ZIA.CisloSubjektu;
            if (extInfo != null && extInfo.Rows.Count == 1)
                ExtInfo = extInfo.Rows[0];
            else
                ExtInfo = null;
        }


        /// <summary>
        /// Vytvori textove pole a prida ho na panel boxu pro zadavani.
        /// </summary>
        /// <param name="key">Dekumentacni tag.</param>
        /// <returns>Vytvoreny RichBox, null pokud uzivatel nema pristup.</returns>
        public RichBox CreateWMSBox(FFunction.WMSTextBoxesEnum key)
        {
            // Layout is suspended on both the panel and the page, and both are resumed at the end
            // on every path that returns normally, including the null result for an existing key.
            _Panel.SuspendLayout();
            SuspendLayout();

            RichBox retVal = null;
            // Decides whether a box is built at all. A note key always gets one; any other key
            // gets one only when _ShowTextBox, after the ShowTextBox subscribers, says so.
            // Otherwise, and for a key that already has a box, the method returns null.
            bool textboxExists = false;
            if (!IsWMSExist(key))
            {
                RichBoxDefaults richBoxDefaults = new RichBoxDefaults();
                // A note key gets a note-only box whose note defaults to the goods name from ZIA;
                // every other key starts with a label.
                if (key == FFunction.WMSTextBoxesEnum.note)
                {
                    textboxExists = true;
                    richBoxDefaults.ControlMode |= RichBoxControlMode.Note;
                    richBoxDefaults.DefaultNoteValue = ZIA.ReferNazev;
                }
                else
                {
                    richBoxDefaults.ControlMode |= RichBoxControlMode.Label;
                }

                EditMode em;
                // _ShowTextBox always assigns em, so the EditMode values below are read even when
                // no text box is shown.
                if (_ShowTextBox(key, out em))
                {
                    textboxExists = true;
                    richBoxDefaults.ControlMode |= RichBoxControlMode.TextBox;
                }

                // The label, empty-text validation and note colour come from the subscriber's
                // EditMode before any fallback is applied.
                richBoxDefaults.DefaultLabelValue = em.DefaultLabelValue;
                richBoxDefaults.ValidateEmptyTextOnEnter = em.ValidateEmptyTextOnEnter;
                richBoxDefaults.NoteColor = em.NoteColor;
                // Without a label from EditMode, the translated name of the key from
                // FFunction.WMSTextBoxName is used.
                if (String.IsNullOrEmpty(richBoxDefaults.DefaultLabelValue))
                    richBoxDefaults.DefaultLabelValue = Base.Message.GetMessage(FFunction.WMSTextBoxName(key));

                // A checkbox is added independently of the text box, per _ShowCheckBox and its
                // subscribers.
                if (_ShowCheckBox(key))
                    richBoxDefaults.ControlMode |= RichBoxControlMode.CheckBox;

                // These keys also show a note. The quantity box starts with the unit name from
                // ZIA, and a non-empty EditMode.DefaultNote replaces that for any of these keys.
                switch (key)
                {
                    case FFunction.WMSTextBoxesEnum.umisteni1:
                    case FFunction.WMSTextBoxesEnum.zbozi:
                    case FFunction.WMSTextBoxesEnum.sarze:
                    case FFunction.WMSTextBoxesEnum.exspirace:
                    case FFunction.WMSTextBoxesEnum.datum_vyroby:
                    case FFunction.WMSTextBoxesEnum.pocet_jednotka:
                    case FFunction.WMSTextBoxesEnum.umisteni2:
                        richBoxDefaults.ControlMode |= RichBoxControlMode.Note;
                        if (key == FFunction.WMSTextBoxesEnum.pocet_jednotka)
                            richBoxDefaults.DefaultNoteValue = ZIA.MernaJednotkaRefer;
                        if (!String.IsNullOrEmpty(em.DefaultNote))
                            richBoxDefaults.DefaultNoteValue = em.DefaultNote;
                        break;
                    case FFunction.WMSTextBoxesEnum.note:
                        break;
                }

                // EditMode flags map onto the box edit mode, and the Protekovany flag starts the
                // checkbox checked.
                if (em.Potvrzovany)
                    richBoxDefaults.EditMode |= RichBoxEditMode.Confirmed;
                if (em.ReadOnly)
                    richBoxDefaults.EditMode |= RichBoxEditMode.ReadOnly;
                if (em.AutoConfirm)
                    richBoxDefaults.EditMode |= RichBoxEditMode.AutoConfirm;
                if (em.Protekovany)
                    richBoxDefaults.DefaultCheckBoxState = System.Windows.Forms.CheckState.Checked;

                // A default text goes to the note for the note key and to the text and subject
                // defaults for other keys. A quantity default of exactly "0" is dropped, so the
                // quantity box starts empty; "0" on cena_jedn is kept as its default.
                if (!String.IsNullOrEmpty(em.DefaultText))
                {
                    if (key == FFunction.WMSTextBoxesEnum.note)
                        richBoxDefaults.DefaultNoteValue = em.DefaultText;
                    else
                    {
                        bool zero = (key == FFunction.WMSTextBoxesEnum.pocet_jednotka && (em.DefaultText == "0" || String.IsNullOrEmpty(em.DefaultText)));
                        if (!zero)
                        {
                            richBoxDefaults.DefaultTextValue = em.DefaultText;
                            richBoxDefaults.DefaultSubject = em.DefaulSubject;
                        }
                    }
                }
                // The global quick-confirm setting forces AutoConfirm on every box, whatever
                // EditMode asked for.
                if (Cache.RychlePotvrzovani)
                    richBoxDefaults.EditMode |= RichBoxEditMode.AutoConfirm;

                // Quantity and unit price accept decimals, the two date keys accept dates, and
                // every other key keeps the data type RichBoxDefaults starts with.
                switch (key)
                {
                    case FFunction.WMSTextBoxesEnum.cena_jedn:
                    case FFunction.WMSTextBoxesEnum.pocet_jednotka:
                        richBoxDefaults.DataType = Base.InputDataType.DECIMAL;
                        break;
                    case FFunction.WMSTextBoxesEnum.exspirace:
                    case FFunction.WMSTextBoxesEnum.datum_vyroby:
                        richBoxDefaults.DataType = Base.InputDataType.DATE;
                        break;
                }

                //#102821 kardex
                switch (key) 
                {
                    // For positions in a kardex the note becomes the "[KARDEX]" marker, replacing
                    // any default note set above. The position Validating handlers treat empty
                    // text with exactly this note as a request to call the position through
                    // _PrivolejPozici.
                    case FFunction.WMSTextBoxesEnum.umisteni1:
                        if (ZIA.Umisteni1Kardex == "A")
                        {
                            richBoxDefaults.DefaultNoteValue = "[KARDEX]";
                        }
                        break;
                    case FFunction.WMSTextBoxesEnum.umisteni2:
                        if (ZIA.Umisteni2Kardex == "A")
                        {
                            richBoxDefaults.DefaultNoteValue = "[KARDEX]";
                        }
                        break;
                }
                
                // From here on the box exists: handlers are wired, it is registered, reset and
                // given its initial value.
                if (textboxExists)
                {
                    // Each key gets its own three handlers; the note key and any key without a
                    // case here get only the GotFocus handler. Since a key never gets a second
                    // box, handlers are never attached twice to one box.
                    retVal = new RichBox(richBoxDefaults);
                    retVal.GotFocus += new RichBox.BoxEventHandler(richBox_GotFocus);
                    switch (key)
                    {
                        case FFunction.WMSTextBoxesEnum.zbozi:
                            retVal.Validating += new RichBox.ValidatingEvent(_ZboziValidating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_ZboziValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Zbozi_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.umisteni1:
                            retVal.Validating += new RichBox.ValidatingEvent(_ValidaceUmisteni1);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_Umisteni1ValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Umisteni1_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.umisteni2:
                            retVal.Validating += new RichBox.ValidatingEvent(_ValidaceUmisteni2);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_Umisteni2ValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Umisten2_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.vyrobni_cislo:
                            retVal.Validating += new RichBox.ValidatingEvent(_ValidaceVyrobniCislo);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_VyrCisloValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_VyrobniCislo_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.sarze:
                            retVal.Validating += new RichBox.ValidatingEvent(_ValidaceVyrobniSarze);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_SarzeValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_VyrobniSarze_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.pocet_jednotka:
                            retVal.Validating += new RichBox.ValidatingEvent(_ValidaceMnozstvi);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_MnozstviValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Mnozstvi_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.merna_jednotka:
                            retVal.Validating += new RichBox.ValidatingEvent(_MJSpecValidating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_MJSpecValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_MJSpecial_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.cena_jedn:
                            retVal.Validating += new RichBox.ValidatingEvent(_CenaJednotkaValidating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_CenaJednotkaValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_CenaJednotka_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.varianta:
                            retVal.Validating += new RichBox.ValidatingEvent(_VariantaValidating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_VariantaValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Varianta_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.obchodni_pripad:
                            retVal.Validating += new RichBox.ValidatingEvent(_ZakazkaValidating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(ZakazkaValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Zakazka_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.jakost:
                            retVal.Validating += new RichBox.ValidatingEvent(_JakostValidating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_JakostValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Jakost_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.exspirace:
                            retVal.Validating += new RichBox.ValidatingEvent(_ExpiraceValidating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_ExpiraceValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Exspirace_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.datum_vyroby:
                            retVal.Validating += new RichBox.ValidatingEvent(_DatumVyrobyValidating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_DatumVyrobyValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_DatumVyroby_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.uz_id1:
                            retVal.Validating += new RichBox.ValidatingEvent(_UzID1Validating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_UzID1ValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_UzID1_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.uz_id2:
                            retVal.Validating += new RichBox.ValidatingEvent(_UzID2Validating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_UzID2ValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_UzID2_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.string_1:
                            retVal.Validating += new RichBox.ValidatingEvent(_String1Validating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_String1ValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_String1_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.string_2:
                            retVal.Validating += new RichBox.ValidatingEvent(_String2Validating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_String2ValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_String2_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.utvar:
                            retVal.Validating += new RichBox.ValidatingEvent(_UtvarValidating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_UtvarValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Utvar_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.nakladovy_okruh:
                            retVal.Validating += new RichBox.ValidatingEvent(_OkruhValidating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_OkruhValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Okruh_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.vyrobni_prikaz:
                            retVal.Validating += new RichBox.ValidatingEvent(_VP_validating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_VP_ValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_VyrobniPrikaz_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.operace_vp:
                            retVal.Validating += new RichBox.ValidatingEvent(_OpVP_Validating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_OpVP_ValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_OperaceVP_KeyDown);
                            break;
                        case FFunction.WMSTextBoxesEnum.podklad:
                            retVal.Validating += new RichBox.ValidatingEvent(_Podklad_Validating);
                            retVal.ValidateStateChanged += new RichBox.ValidateStateChangedEvent(_Podklad_ValidateStateChanged);
                            retVal.KeyDown += new KeyEventHandler(_Podklad_KeyDown);
                            break;
                    }
                    // The box is registered on the panel and in the dictionary before Reset and
                    // before values are set, so any state-change handler triggered while filling
                    // it already finds the box in WMSRichBoxy.
                    _Panel.AddWMSBox(retVal);
                    _WMSBoxy.Add(key, retVal);
                    retVal.Reset();

                    // The initial value comes from one of three sources. While loading for edit, a
                    // non-empty EditText is set directly as validated. Otherwise a stored _Memory
                    // value is restored when it is non-empty, its checkbox was checked and both
                    // EditText and DefaultText are empty or equal to it ignoring case. Failing
                    // that, a non-empty EditText is used.
                    if (_OpenForUpdate)
                    {
                        if (!String.IsNullOrEmpty(em.EditText) ||
                            (key == FFunction.WMSTextBoxesEnum.pocet_jednotka && Base.Others.ConvertToDecimal(em.EditText, 0) > 0))
                        {
                            retVal.SetRichBoxValues(new RichBoxValues(em.EditSubject, em.EditText, System.Windows.Forms.CheckState.Unchecked), true);
                        }
                    }
                    else
                        if (_Memory.ContainsKey(key) &&
                            !String.IsNullOrEmpty(_Memory[key].TextValue) &&
                            _Memory[key].CheckBoxState == System.Windows.Forms.CheckState.Checked &&
                            (String.IsNullOrEmpty(em.EditText) || em.EditText.ToUpper().Equals(_Memory[key].TextValue.ToUpper())) &&
                            (String.IsNullOrEmpty(em.DefaultText) || em.DefaultText.ToUpper().Equals(_Memory[key].TextValue.ToUpper())))
                        {
                            // Example: memory holds "a12" with a checked box, EditText is empty
                            // and DefaultText is "A12", so memory is restored; with DefaultText
                            // "B01" it is not, and EditText is used if it has one.
                            retVal.SetRichBoxValues(_Memory[key], true);
                        }
                        else
                        {
                            // Outside edit loading, only the goods box takes EditSubject directly
                            // as validated; other keys go through SetTextAndValidate, which runs
                            // their Validating lookup on the text.
                            if (!String.IsNullOrEmpty(em.EditText) ||
                                (key == FFunction.WMSTextBoxesEnum.pocet_jednotka && Base.Others.ConvertToDecimal(em.EditText, 0) > 0))
                            {
                                if (key == FFunction.WMSTextBoxesEnum.zbozi)
                                {
                                    retVal.SetRichBoxValues(new RichBoxValues(em.EditSubject, em.EditText, System.Windows.Forms.CheckState.Unchecked), true);
                                }
                                else
                                {
                                    retVal.SetTextAndValidate(em.EditText);
                                }
                            }
                        }

                    // After the quantity is set, its note is refreshed with the amount in the base
                    // unit.
                    if (key == FFunction.WMSTextBoxesEnum.pocet_jednotka)
                        _ZobrazDruhouJednotku();
                    // Only from here on can validated changes of this box start the zmena_atributu
                    // reassignment, which _ValidateStateChanged runs only for a sender with
                    // Setable set.
                    retVal.Setable = true;
                }
            }
            _Panel.ResumeLayout(false);
            ResumeLayout(false);
            return retVal;
        }

        /// <summary>
        /// Saves the box's values to _Memory before removing it from both the panel and the
        /// dictionary, so a later CreateWMSBox can restore them; a key without a box is ignored.
        /// </summary>
        void _SmazatWMSBox(FFunction.WMSTextBoxesEnum key)
        {
            if (IsWMSExist(key))
            {
                _SaveToMemory(key);
                _Panel.RemoveOneBox(_WMSBoxy[key]);
                _WMSBoxy.Remove(key);
            }
        }

        /// <summary>
        /// Removes every box after saving all their values to _Memory. The goods data and object
        /// number are reset unless the goods box exists and its checkbox is checked, so a checked
        /// goods box carries ZIA into the next item. The edited item, warehouse and focus are reset
        /// and the buttons hidden.
        /// </summary>
        public void SmazWMSBoxy()
        {
            SuspendLayout();

            foreach (FFunction.WMSTextBoxesEnum kk in _WMSBoxy.Keys)
                _SaveToMemory(kk);

            // Example: with no goods box the indexer returns null, so ZIA is reset; with a goods
            // box whose checkbox is checked, ZIA and CisloObjektu are kept.
            if (_WMSBoxy[FFunction.WMSTextBoxesEnum.zbozi] == null || _WMSBoxy[FFunction.WMSTextBoxesEnum.zbozi].CheckBoxState != System.Windows.Forms.CheckState.Checked)
            {
                CisloObjektu = 0;
                ZIA = new Globals.ZboziInfoArgs();
            }

            // Zeroing the field makes SkladPolozka fall back to Cache.Sklad until the next load
            // sets it.
            _PolozkaWMS = 0;
            _SkladPolozka = 0;
            _Panel.RemoveAll();
            _WMSBoxy.Clear();
            FocusedKey = FFunction.WMSTextBoxesEnum.undefined;
            // Buttons are hidden while no box exists and shown again by VykresliWMSBoxy.
            _SkrytTlacitka(true);
            ResumeLayout(true);
        }

        public bool IsWMSExist(FFunction.WMSTextBoxesEnum key)
        {
            return _WMSBoxy.ContainsKey(key);
        }

        /// <summary>
        /// Builds a message listing the label of each unvalidated box, one per line after a header
        /// and an empty line, and returns true only when every box is validated. With no boxes it
        /// returns true and the message holds just the header.
        /// </summary>
        public bool ZkontrolujHodnotyWMS(out string message)
        {
            message = Base.Message.GetMessage("Následující položky neobsahují platné hodnoty:") + CR + CR;
            bool allValidated = true;

            foreach (RichBox r in _WMSBoxy.Values)
            {
                if (!r.IsValidated)
                {
                    allValidated = false;
                    message += r.LabelValue + CR;
                }
            }
            return allValidated;
        }

        /// <summary>
        /// Routes a scanned code to the focused box. The goods box receives the raw code together
        /// with its barcode type; _ZboziValidating reads a BarCodeTypes from e.UserData and uses
        /// SEARCH when there is none. Other boxes get only the attribute for their key extracted by
        /// Cache.BcParser. Without a focused box it warns and returns false.
        /// </summary>
        public bool ProcessBarCode(string barCode, BarCodeTypes barCodeType)
        {
            bool retVal = false;
            //jestli je nastaveny textbox na ktery se koncentruji aktivity, tak nastavim text
            if (!(FocusedKey == FFunction.WMSTextBoxesEnum.undefined))
            {

                if (FocusedKey == FFunction.WMSTextBoxesEnum.zbozi)
                    retVal = _WMSBoxy[FocusedKey].SetTextAndValidate(barCode, barCodeType);
                else
                {
                    // Parsing stores the code in the shared parser, which VyplnEANDimenze later
                    // reads for the remaining dimensions.
                    Cache.BcParser.Parse(barCode, barCodeType);
                    string attribute = Cache.BcParser.GetWMSattribute(FocusedKey, true);
                    retVal = _WMSBoxy[FocusedKey].SetTextAndValidate(attribute);
                }
            }
            else
            {
                Base.Message.Warning("Vyberte editační pole pro sejmutí čárového kódu.");
            }
            return retVal;
        }

        /// <summary>
        /// Checks that the quantity is a valid multiple for the chosen positions. A key whose value
        /// is 0 checks position 1, umisteni2 checks position 2, pocet_jednotka checks both, and any
        /// other key passes without a check. It returns true when there is no quantity box or its
        /// text is empty, and warns and returns false on the first failed check.
        /// </summary>
        public bool KontrolujDelitelnost(FFunction.WMSTextBoxesEnum Key_Umisteni)
        {
            // Because && binds tighter than ||, the next condition reads as (key 0 without
            // position 1) or (umisteni2 without position 2); either case passes without a check.
            if (!IsWMSExist(FFunction.WMSTextBoxesEnum.pocet_jednotka) || String.IsNullOrEmpty(_WMSBoxy[FFunction.WMSTextBoxesEnum.pocet_jednotka].TextValue))
                return true;

            else if (Key_Umisteni == 0 && umisteni1 <= 0 || Key_Umisteni == FFunction.WMSTextBoxesEnum.umisteni2 && umisteni2 <= 0)
                return true;

            else
            {
                // Non-numeric text converts to 0, which is then checked like any other amount.
                decimal mnozstvi = Base.Others.ConvertToDecimal(_WMSBoxy[FFunction.WMSTextBoxesEnum.pocet_jednotka].TextValue, 0);
                // Example: key pocet_jednotka with umisteni1 = 10 and umisteni2 = 0 checks only
                // position 1, because the second check needs umisteni2 above zero.
                if (Key_Umisteni == 0 || Key_Umisteni == FFunction.WMSTextBoxesEnum.pocet_jednotka)
                {
                    if (umisteni1 > 0 && !Globals.Delitelnost(ZIA, umisteni1, mnozstvi))
                    {
                        // The warning shows the divisor from ZIA with two decimals followed by the
                        // base unit name.
                        Base.Message.Warning("Množství musí být násobkem {0}.", FFunction.DecimalOn2Digits(ZIA.Delitel) + ZIA.MjZakladRefer);
                        return false;
                    }
                }
                if (Key_Umisteni == FFunction.WMSTextBoxesEnum.umisteni2 || Key_Umisteni == FFunction.WMSTextBoxesEnum.pocet_jednotka)
                {
                    if (umisteni2 > 0 && !Globals.Delitelnost(ZIA, umisteni2, mnozstvi))
                    {
                        Base.Message.Warning("Množství musí být násobkem {0}.", FFunction.DecimalOn2Digits(ZIA.Delitel) + ZIA.MjZakladRefer);
                        return false;
                    }
                }
                return true;
            }
        }
        #endregion Public Methods

        #region Private handler methods

        /// <summary>
        /// Forwards a key press from any box to the page's KeyDown subscribers, tagged with the box
        /// key; the handlers below only bind their key.
        /// </summary>
        void _HacekKeyDown(FFunction.WMSTextBoxesEnum key, System.Windows.Forms.KeyEventArgs e)
        {
            if (KeyDown != null)
            {
                KeyDownArguments arg = new KeyDownArguments(key, e);
                KeyDown(this, arg);
            }
        }
        void _Podklad_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.podklad, e);
        }
        void _OperaceVP_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.operace_vp, e);
        }
        void _VyrobniPrikaz_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.vyrobni_prikaz, e);
        }
        void _Mnozstvi_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.pocet_jednotka, e);
        }
        void _VyrobniSarze_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.sarze, e);
        }
        void _VyrobniCislo_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.vyrobni_cislo, e);
        }
        void _Umisten2_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.umisteni2, e);
        }
        void _Umisteni1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.umisteni1, e);
        }
        void _Zbozi_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.zbozi, e);
        }
        void _Jakost_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.jakost, e);
        }
        void _Varianta_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.varianta, e);
        }
        void _Zakazka_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.obchodni_pripad, e);
        }
        void _Utvar_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.utvar, e);
        }
        void _Okruh_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.nakladovy_okruh, e);
        }
        void _Exspirace_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.exspirace, e);
        }
        void _DatumVyroby_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.datum_vyroby, e);
        }
        void _UzID1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.uz_id1, e);
        }
        void _UzID2_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.uz_id2, e);
        }
        void _String1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.string_1, e);
        }
        void _String2_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.string_2, e);
        }
        void _CenaJednotka_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.cena_jedn, e);
        }
        void _MJSpecial_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            _HacekKeyDown(FFunction.WMSTextBoxesEnum.merna_jednotka, e);
        }

        /// <summary>
        /// Runs after any box changes validation state. For a validated box with Setable set, when
        /// its key is listed in the function parameter zmena_atributu, the server is sent the
        /// context and all validated box values, and the first output row is written back into the
        /// boxes. Page subscribers of ValidateStateChanged are notified afterwards in every case.
        /// </summary>
        void _ValidateStateChanged(RichBox sender, FFunction.WMSTextBoxesEnum key, RichBox.ValidateStateArgs arg)
        {
            if (arg.Validated && sender.Setable)
            {
                /*zde se provede validace dle parametru f func zmena_atributu
                  je tam identifikace sloupce jehož hodnota ovlivní ostatní a codová definice dimenzí co se v procedurách nastaví.
                  (zde nejde jen jedna dimenze, ale operace jsou s nimi vykonany ve výpočtu a pak se přečtou a doplní do příslušného okénka)*/
                try
                {
                    // Clearing the sender's Setable keeps state changes of the sender during the
                    // write-back from starting another reassignment; the finally restores it even
                    // on errors. Other boxes keep their own Setable, so their changes can still
                    // start reassignments of their own.
                    sender.Setable = false;
                    List<FFunction.WMSTextBoxesEnum> changeAtributes = new List<FFunction.WMSTextBoxesEnum>();
                    // The parameter is a comma-separated list of key names, such as
                    // "sarze,jakost". An empty parameter leaves no keys, so nothing is sent.
                    string enumPar = _FFunction.Params.GetStringValue("zmena_atributu", "");
                    string[] keys = new string[] { };
                    if (!String.IsNullOrEmpty(enumPar))
                        keys = enumPar.Split(new char[] { ',' });

                    foreach (string key1 in keys)
                    {
                        // Enum.Parse is case-sensitive here and throws ArgumentException for an
                        // unknown name; the exception leaves this handler after the finally has
                        // restored Setable.
                        FFunction.WMSTextBoxesEnum atributeKey = (FFunction.WMSTextBoxesEnum)Enum.Parse(typeof(FFunction.WMSTextBoxesEnum), key1, false);
                        if (!changeAtributes.Contains(atributeKey))
                            changeAtributes.Add(atributeKey);
                    }

                    if (changeAtributes.Contains(key))
                    {
                        XMLRunArgs args = new XMLRunArgs(23025, 22265);//provedPrirazeniDimenzi
                        // Besides the changed key and its text and subject, the request carries
                        // the function, document, item, goods, warehouse, packaging and unit
                        // conversion, then each validated box as its key name with the subject and
                        // keyname_refer with the text.
                        UserDataParams userdata = new UserDataParams();
                        userdata.AddParameter("key", key.ToString());
                        userdata.AddParameter("text_value", sender.TextValue);
                        userdata.AddParameter("subject_value", sender.SubjectValue);
                        userdata.AddParameter("wms_funkce", _FFunction.Finfo.Funkce);
                        userdata.AddParameter("wms_std_funkce", (int)_FFunction.Finfo.StdFunkce);
                        userdata.AddParameter("wms_doklad", _FFunction.DokladWMSArgs.DokladWMS);
                        userdata.AddParameter("wms_polozka", PolozkaWMS);
                        userdata.AddParameter("podklad", _FFunction.DokladWMSArgs.Podklad);
                        userdata.AddParameter("zbozi", ZIA.CisloSubjektu);
                        userdata.AddParameter("sklad_polozka", SkladPolozka);
                        userdata.AddParameter("baleni", ZIA.Baleni);
                        userdata.AddParameter("prepocet_mj", ZIA.PrepocetMj);

                        foreach (FFunction.WMSTextBoxesEnum atributeKey in WMSRichBoxy.Keys)
                        {
                            RichBox r = WMSRichBoxy[atributeKey];
                            if (r.IsValidated)
                            {
                                userdata.AddParameter(atributeKey.ToString(), r.SubjectValue);
                                userdata.AddParameter(atributeKey.ToString() + "_refer", r.TextValue);
                            }
                        }
                        args.UserData.Add(userdata);

                        XmlResult xr;
                        // The call's return value is not used; the output is applied only when the
                        // result state is RUN_OK and output parameters exist.
                        XML.RunFunction(args, out xr);
                        DataTable dt = new DataTable();

                        // Only the first output row is read, and each column is matched against
                        // the keys of the boxes that exist.
                        if (xr.STATE == XmlResult.ResultState.RUN_OK && xr.OutputParams != null)
                        {
                            dt = xr.OutputParams;
                            foreach (DataColumn dc in dt.Columns)
                            {
                                foreach (FFunction.WMSTextBoxesEnum dim in WMSRichBoxy.Keys)
                                {
                                    string value;
                                    RichBox rb;
                                    RichBoxValues richBoxValues;
                                    bool state;
                                    RichBoxDefaults rbd;
                                    // A column named after a key or keyname_refer sets that box's
                                    // text; both forms go through SetTextAndValidate. Example:
                                    // column sarze_refer = "B7" while the box shows "B6" validates
                                    // "B7", and if that fails the previous values and state are
                                    // put back. An empty value clears the box to subject 0,
                                    // unchecked and not validated.
                                    if (dc.ColumnName == dim.ToString() || dc.ColumnName == dim.ToString() + "_refer")
                                    {
                                        value = Convert.ToString(dt.Rows[0][dc.ColumnName]);
                                        rb = WMSRichBoxy[dim];
                                        if (!String.IsNullOrEmpty(value))
                                        {
                                            richBoxValues = rb.GetRichBoxValues();
                                            state = rb.IsValidated;
                                            if (value != richBoxValues.TextValue)
                                            {
                                                if (!rb.SetTextAndValidate(value))
                                                {
                                                    rb.SetRichBoxValues(richBoxValues, state);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            richBoxValues = new RichBoxValues(0, value, CheckState.Unchecked);
                                            rb.SetRichBoxValues(richBoxValues, false);
                                        }
                                        // Each column updates at most one box, so the inner loop
                                        // stops at the first matching key.
                                        break;
                                    }
                                    else if (dc.ColumnName == dim.ToString() + "_def" || dc.ColumnName == dim.ToString() + "_refer_def")
                                    {
                                        // A keyname_def or keyname_refer_def column replaces the
                                        // box's default text, and a keyname_note column replaces
                                        // its default note; the box is Reset only when the value
                                        // really changes.
                                        value = Convert.ToString(dt.Rows[0][dc.ColumnName]);
                                        rb = WMSRichBoxy[dim];
                                        rbd = rb.GetRitchBoxDefaults();
                                        if (rbd.DefaultTextValue != value)
                                        {
                                            rbd.DefaultTextValue = value;
                                            rb.Reset(rbd);
                                        }
                                        break;
                                    }
                                    else if (dc.ColumnName == dim.ToString() + "_note")
                                    {
                                        value = Convert.ToString(dt.Rows[0][dc.ColumnName]);
                                        rb = WMSRichBoxy[dim];
                                        rbd = rb.GetRitchBoxDefaults();
                                        if (rbd.DefaultNoteValue != value)
                                        {
                                            rbd.DefaultNoteValue = value;
                                            rb.Reset(rbd);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    sender.Setable = true;
                }
            }
            // Page subscribers are notified even when the box became invalid or the reassignment
            // was skipped.
            if (this.ValidateStateChanged != null)
            {
                this.ValidateStateChanged(this, new ValidateStateArgs(key, arg));
            }
        }

        /// <summary>
        /// Each handler stores its cached value before calling the shared handler, so
        /// ValidateStateChanged subscribers already read the new value; the value is stored even
        /// when the box became invalid.
        /// </summary>
        void _Podklad_ValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _podklad = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.podklad, arg);
        }

        void _OpVP_ValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _operace_vp = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.operace_vp, arg);
        }

        void _VP_ValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _vyrobni_prikaz = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.vyrobni_prikaz, arg);
        }

        /// <summary>
        /// Quantity, batch, serial number and special unit cache nothing; their values are read
        /// from the boxes when needed.
        /// </summary>
        void _MnozstviValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.pocet_jednotka, arg);
        }

        void _SarzeValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.sarze, arg);
        }
        void _VyrCisloValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.vyrobni_cislo, arg);
        }

        /// <summary>
        /// Stores the target position and then, for a kardex position, keeps the "[KARDEX]" marker
        /// in the note: removed once validated, appended when invalid and missing. Example: note
        /// "[KARDEX]" becomes empty on success, and an empty note becomes "[KARDEX]" on failure,
        /// which re-enables the call-up in _ValidaceUmisteni2.
        /// </summary>
        void _Umisteni2ValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _umisteni2 = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.umisteni2, arg);
            if (ZIA.Umisteni2Kardex == "A")
            {
                string nv = sender.NoteValue;
                if (arg.Validated)
                    nv = nv.Replace("[KARDEX]", "");
                else if (nv.IndexOf("[KARDEX]") < 0)
                    nv += "[KARDEX]";
                if (nv != sender.NoteValue)
                    sender.NoteValue = nv;
            }
        }

        void _Umisteni1ValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _umisteni1 = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.umisteni1, arg);
            //#102821 kardex
            if (ZIA.Umisteni1Kardex == "A")
            {
                string nv = sender.NoteValue;
                if (arg.Validated)
                    nv = nv.Replace("[KARDEX]", "");
                else if(nv.IndexOf("[KARDEX]") < 0)
                    nv += "[KARDEX]";
                if (nv != sender.NoteValue)
                    sender.NoteValue = nv;
            }
        }

        /// <summary>
        /// Dimension boxes after the goods are drawn only when the goods box validated and is in
        /// Confirmed mode or checked; focus then moves to the next box. Otherwise the dimensions
        /// are not drawn here.
        /// </summary>
        void _ZboziValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.zbozi, arg);
            if (((sender.EditMode & RichBoxEditMode.Confirmed) > 0 || sender.CheckBoxState == CheckState.Checked)
                && arg.Validated)
            {
                VykresliDimenze();
                sender.SelectNextRichBoxControl();
            }
        }

        void _JakostValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _jakost = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.jakost, arg);
        }

        void _VariantaValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _varianta = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.varianta, arg);
        }

        void ZakazkaValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _obchodni_pripad = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.obchodni_pripad, arg);
        }

        void _UtvarValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _utvar = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.utvar, arg);
        }

        void _OkruhValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _nakladovy_okruh = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.nakladovy_okruh, arg);
        }

        /// <summary>
        /// Stores the parsed expiry and, when the typed text differs from its d.M.yyyy form, shows
        /// that form as the note; for example a day or month typed with a leading zero is shown
        /// without it. Empty, invalid or unparsable text stores SqlDateTime.Null and clears the
        /// note.
        /// </summary>
        void _ExpiraceValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            if (arg.Validated && !String.IsNullOrEmpty(sender.TextValue))
            {
                _exspirace = Base.Others.ConvertToDateTime(sender.TextValue);
                if (!exspirace.IsNull)
                {
                    DateTime dt = (DateTime)exspirace;
                    if (sender.TextValue != dt.ToString("d.M.yyyy"))
                        sender.NoteValue = dt.ToString("d.M.yyyy");
                    else
                        sender.NoteValue = String.Empty;
                }
                else
                    sender.NoteValue = String.Empty;
            }
            else
            {
                _exspirace = SqlDateTime.Null;
                sender.NoteValue = String.Empty;
            }
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.exspirace, arg);
        }

        /// <summary>
        /// Same date handling as the expiry date, applied to the production date.
        /// </summary>
        void _DatumVyrobyValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            if (arg.Validated && !String.IsNullOrEmpty(sender.TextValue))
            {
                _datum_vyroby = Base.Others.ConvertToDateTime(sender.TextValue);
                if (!datum_vyroby.IsNull)
                {
                    DateTime dt = (DateTime)datum_vyroby;
                    if (sender.TextValue != dt.ToString("d.M.yyyy"))
                        sender.NoteValue = dt.ToString("d.M.yyyy");
                    else
                        sender.NoteValue = String.Empty;
                }
                else
                    sender.NoteValue = String.Empty;
            }
            else
            {
                _datum_vyroby = SqlDateTime.Null;
                sender.NoteValue = String.Empty;
            }
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.datum_vyroby, arg);
        }

        void _UzID1ValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _uz_id1 = sender.SubjectValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.uz_id1, arg);
        }

        /// <summary>
        /// These three keep the box text rather than a subject.
        /// </summary>
        void _UzID2ValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _uz_id2 = sender.TextValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.uz_id2, arg);
        }

        void _String1ValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _string_1 = sender.TextValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.string_1, arg);
        }

        void _String2ValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _string_2 = sender.TextValue;
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.string_2, arg);
        }

        /// <summary>
        /// Non-numeric text is stored as 0.
        /// </summary>
        void _CenaJednotkaValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _cena_jedn = Base.Others.ConvertToDecimal(sender.TextValue, 0);
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.cena_jedn, arg);
        }

        void _MJSpecValidateStateChanged(RichBox sender, RichBox.ValidateStateArgs arg)
        {
            _ValidateStateChanged(sender, FFunction.WMSTextBoxesEnum.merna_jednotka, arg);
        }

        /// <summary>
        /// Focus becomes the target of ProcessBarCode; a box missing from the dictionary yields
        /// undefined.
        /// </summary>
        void richBox_GotFocus(RichBox sender, EventArgs e)
        {
            FocusedKey = _WMSBoxy.TryGetKey(sender);
        }

        /// <summary>
        /// Resolves the goods text to a goods code. The document and warehouse are preset, and
        /// ValidatingRichBoxBefore may change them or decline; when it declines, this handler
        /// leaves e as it came in. On success GetZdroj supplies the code, source, display text and
        /// name, and the EAN dimensions are filled from the last barcode.
        /// </summary>
        void _ZboziValidating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams param = new UserDataParams();
            param.AddParameter("wms_doklad", _FFunction.DokladWMSArgs.DokladWMS);
            param.AddParameter("sklad", SkladPolozka);

            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.zbozi, ref param, ref e.Subject))
            {
                try
                {
                    // The barcode type comes from e.UserData, which must then hold a BarCodeTypes;
                    // typed text without one is searched with SEARCH.
                    BarCodeTypes bcType = new BarCodeTypes();
                    if (e.UserData != null)
                    {
                        bcType = (BarCodeTypes)e.UserData;
                    }
                    else
                    {
                        bcType = BarCodeTypes.SEARCH;
                    }

                    string textValue;
                    string refer;
                    int zdroj;
                    // GetZdroj returns 0 when no goods were found, which fails the validation
                    // below.
                    int zbozikod = Globals.GetZdroj(sender.TextValue, bcType, _FFunction, out zdroj, out textValue, out refer, param);
                    sender.TextValue = textValue;

                    // The note shows the goods name only when it differs from the display text.
                    if (!String.IsNullOrEmpty(refer) && refer != textValue)
                        sender.NoteValue = refer;
                    else
                        sender.NoteValue = String.Empty;

                    if (zbozikod != 0)
                    {
                        // With a ProcessBarCodeZbozi subscriber, that subscriber decides the
                        // result and the final goods code; without one the code is accepted and
                        // also stored in ZIA.
                        if (this.ProcessBarCodeZbozi != null)
                        {
                            ProcessBarCodeZboziEventArgs pbc = new ProcessBarCodeZboziEventArgs(true, zbozikod, zdroj);
                            this.ProcessBarCodeZbozi(this, ref pbc);
                            e.Result = pbc.Result;
                            e.Subject = pbc.Zbozi;
                        }
                        else
                        {
                            _ZIA.CisloSubjektu = e.Subject = zbozikod;
                        }
                        // Runs after the code is accepted, so the barcode attributes fill any
                        // dimension boxes that already exist after the goods box.
                        VyplnEANDimenze();
                    }
                    else
                        e.Result = false;
                }
                catch (FFunction.FSilentException)
                {
                    // A silent failure is swallowed: the validation fails, and the dimensions are
                    // cleared when _DeleteDimension is set. Any other exception does the same
                    // cleanup and is then rethrown to the box.
                    if (_DeleteDimension)
                    {
                        SmazDimenze();
                        ZIA = new Globals.ZboziInfoArgs();
                    }
                    e.Result = false;
                }
                catch (Exception)
                {
                    if (_DeleteDimension)
                    {
                        SmazDimenze();
                        ZIA = new Globals.ZboziInfoArgs();
                    }
                    e.Result = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Shared lookup for both position boxes. ValidatingRichBoxBefore supplies the parameters
        /// and can reject, and the warehouse is added when known. A bool true in e.UserData
        /// resolves the text directly through RetrieveMisto; anything else opens the get_umisteni
        /// or get_umisteni2 selection and takes its display text. The result holds only for a
        /// subject above zero; only FSilentException is caught here.
        /// </summary>
        void _ValidujPozici(RichBox sender, FFunction.WMSTextBoxesEnum key, ref RichBox.ValidatingEventArgs e, bool cilova)
        {
            UserDataParams parametry = new UserDataParams();
            //vybranou pozici nelze menit, pokud byla urcena v hlavicce dokladu
            if (_RunValidateBefore(key, ref parametry, ref e.Subject))
            {
                // The raw field is read, so with no item warehouse no warehouse parameter is sent,
                // and a warehouse preset by the subscriber always wins.
                if (_SkladPolozka != 0 && !parametry.ParametrExists("sklad"))
                    parametry.AddParameter("sklad", _SkladPolozka);

                try
                {
                    // Only a boxed bool is treated as the numeric flag; any other UserData means
                    // the selection path.
                    bool numeric = false;
                    if (e.UserData != null && e.UserData.GetType() == typeof(bool))
                        numeric = (bool)e.UserData;
                    if (numeric)
                    {
                        e.Subject = Globals.RetrieveMisto(sender.TextValue, parametry);
                    }
                    else
                    {
                        string textValue;
                        if (cilova)
                            e.Subject = Globals.VyberDokladu("get_umisteni2", sender.TextValue, parametry, _FFunction, out textValue, Base.Message.GetMessage("Výběr pozice"));
                        else
                            e.Subject = Globals.VyberDokladu("get_umisteni", sender.TextValue, parametry, _FFunction, out textValue, Base.Message.GetMessage("Výběr pozice"));
                        sender.TextValue = textValue;
                    }
                    e.Result = e.Subject > 0;
                }
                catch (FFunction.FSilentException)
                {
                    e.Result = false;
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Empty text with a note equal to exactly "[KARDEX]" calls the position up instead of
        /// looking it up. The validation fails either way, and errors from the call-up are reported
        /// through CatchEx instead of reaching the box. On success the box's default text becomes
        /// the called-up position.
        /// </summary>
        void _ValidaceUmisteni1(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            if (String.IsNullOrEmpty(sender.TextValue) && sender.NoteValue == "[KARDEX]")
            {
                try
                {
                    _PrivolejPozici(sender);
                }
                catch (Exception x)
                {
                    Globals.CatchEx(x, null);
                }
                e.Result = false;
            }
            else
                _ValidujPozici(sender, FFunction.WMSTextBoxesEnum.umisteni1, ref e, false);
        }

        /// <summary>
        /// Same behaviour as _ValidaceUmisteni1, for the target position, using the get_umisteni2
        /// selection.
        /// </summary>
        void _ValidaceUmisteni2(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            if (String.IsNullOrEmpty(sender.TextValue) && sender.NoteValue == "[KARDEX]")
            {
                try
                {
                    _PrivolejPozici(sender);
                }
                catch (Exception x)
                {
                    Globals.CatchEx(x, null);
                }
                e.Result = false;
            }
            else
                _ValidujPozici(sender, FFunction.WMSTextBoxesEnum.umisteni2, ref e, true);
        }

        /// <summary>
        /// Asks the server to bring a position out of the kardex for the current document, operator
        /// and warehouse. A box with a default subject names that position; otherwise goods and
        /// quantity are sent. A BUSSY status asks for a tower name and repeats the call with it. On
        /// success the returned position becomes the box's default text with a green note.
        /// </summary>
        private void _PrivolejPozici(RichBox sender)
        {
            XMLRunArgs args = new XMLRunArgs(22994, 22265);
            UserDataParams userdata = new UserDataParams();
            userdata.AddParameter("wms_doklad", _FFunction.DokladWMSArgs.DokladWMS);
            args.UserData.Add(userdata);
            args.Parametry.Add("operator", Cache.UserId);
            args.Parametry.Add("sklad", SkladPolozka);
            if (sender.DefaultSubject > 0)
                args.Parametry.Add("pozice", sender.DefaultSubject);
            else
            {
                args.Parametry.Add("zbozi", ZIA.CisloSubjektu);
                // The quantity is converted to the base unit: text 3 with PrepocetMj 12 sends 36.
                // The quantity box must exist here, since the indexer returns null for a missing
                // key.
                args.Parametry.Add("pocet", Base.Others.ConvertToDecimal(_WMSBoxy[FFunction.WMSTextBoxesEnum.pocet_jednotka].TextValue, 0) * ZIA.PrepocetMj);
            }
            args.Parametry.Add("uvolnit", "A");//nepůjde editovat doklad u položky je uvolnit

            XmlResult xr;
            if (XML.RunFunction(args, out xr))
            {
                string st = xr.OutputParams.Rows[0]["status"].ToString();
                if (st == "BUSSY")
                {
                    //zapnout rozhrani pro prihlaseni k kardexove veze
                    using (WmsInputForm inputForm = new WmsInputForm(Base.Message.GetMessage("Přihlášení ke kardexové věži"), false, true, FFunction.WMSTextBoxesEnum.undefined, false))
                    {
                        // Cancelling the dialog or a failed repeat throws FSilentException, and an
                        // empty tower name throws FFunctionException; _ValidaceUmisteni1 and
                        // _ValidaceUmisteni2 report both through CatchEx.
                        if (inputForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            if (String.IsNullOrEmpty(inputForm.Value))
                                throw new FFunction.FFunctionException("Název kardexové věže musí být zadán.");
                            args.Parametry.Add("prihlaseni_veze", inputForm.Value);
                            if (!XML.RunFunction(args, out xr))
                                throw new FFunction.FSilentException();
                        }
                        else
                            throw new FFunction.FSilentException();
                    }
                }
                // Only the first output row is read; Reset applies the new default text and the
                // green note colour.
                RichBoxDefaults rbd = sender.GetRitchBoxDefaults();
                rbd.DefaultTextValue = xr.OutputParams.Rows[0]["pozice_refer"].ToString();
                rbd.NoteColor = Color.Green;
                sender.Reset(rbd);
                
            }
        }

        /// <summary>
        /// Resolves the batch. The function number seeds the parameters, the source position is
        /// added when that box exists, and the subject is zeroed first. If ValidatingRichBoxBefore
        /// clears Proceed, no lookup runs and e keeps whatever came in and whatever subject the
        /// subscriber set.
        /// </summary>
        void _ValidaceVyrobniSarze(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            string message;
            UserDataParams parametry = new UserDataParams(_FFunction.Finfo.Funkce);
            if (WMSRichBoxy.ContainsKey(FFunction.WMSTextBoxesEnum.umisteni1))
                parametry.AddParameter("misto", WMSRichBoxy[FFunction.WMSTextBoxesEnum.umisteni1].SubjectValue);
            sender.SubjectValue = 0;
            bool provadimRozpad;
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.sarze, ref parametry, ref e.Subject, out provadimRozpad))
            {
                if (provadimRozpad)
                {
                    try
                    {
                        parametry.AddParameter("zdroj", ZIA.CisloSubjektu);
                        // Empty text opens the sarze_rozpad selection, while typed text is looked
                        // up as sarze; in both cases the goods code is sent as zdroj and the
                        // returned text replaces the box text.
                        if (String.IsNullOrEmpty(sender.TextValue))
                            e.Subject = Globals.VyberDokladu("sarze_rozpad", sender.TextValue, parametry, _FFunction, out message);
                        else
                            e.Subject = Globals.VyberDokladu("sarze", sender.TextValue, parametry, _FFunction, out message);
                        e.Result = e.Subject > 0;
                        sender.TextValue = message;
                    }
                    catch (FFunction.FSilentException)
                    {
                        e.Result = false;
                    }
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Resolves the serial number, but only when the text is empty, through the
        /// vyrobni_cislo_rozpad selection with goods and source position. Typed text is accepted
        /// without a lookup, keeping any subject set by ValidatingRichBoxBefore.
        /// </summary>
        void _ValidaceVyrobniCislo(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            string message;
            UserDataParams parametry = new UserDataParams();
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.vyrobni_cislo, ref parametry, ref e.Subject))
            {
                if (String.IsNullOrEmpty(sender.TextValue))
                {
                    try
                    {
                        parametry.AddParameter("zdroj", ZIA.CisloSubjektu);
                        if (WMSRichBoxy.ContainsKey(FFunction.WMSTextBoxesEnum.umisteni1))
                            parametry.AddParameter("misto", WMSRichBoxy[FFunction.WMSTextBoxesEnum.umisteni1].SubjectValue);
                        e.Subject = Globals.VyberDokladu("vyrobni_cislo_rozpad", sender.TextValue, parametry, _FFunction, out message);
                        e.Result = e.Subject > 0;
                        sender.TextValue = message;
                    }
                    catch (FFunction.FSilentException)
                    {
                        e.Result = false;
                    }
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Non-empty text must parse as a number that is not negative, and a valid amount refreshes
        /// the base-unit note. Empty text leaves e.Result as the box passed it in.
        /// ValidatingRichBoxBefore is asked only while the result is still true, so "-2" or "abc"
        /// is rejected with a warning before the subscriber runs.
        /// </summary>
        void _ValidaceMnozstvi(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            if (!String.IsNullOrEmpty(sender.TextValue))
            {
                if (!Base.Others.KontrolaStrToDec(sender.TextValue))
                {
                    Base.Message.Warning("Zadaná hodnota není platné číslo.");
                    e.Result = false;
                }
                else
                {
                    decimal cislo = Base.Others.ConvertToDecimal(sender.TextValue);
                    if (cislo < 0)
                    {
                        Base.Message.Warning("Lze zadávat pouze nezáporná čísla.");
                        e.Result = false;
                    }
                    else
                    {
                        e.Result = true;
                        _ZobrazDruhouJednotku();
                    }
                }
            }
            if (e.Result)//aby to progressbar nehlasil jen kdyz je zadani spravne
            {
                UserDataParams parametry = new UserDataParams();
                e.Result = _RunValidateBefore(FFunction.WMSTextBoxesEnum.pocet_jednotka, ref parametry, ref e.Subject);
            }
        }

        /// <summary>
        /// Common pattern for lookup dimensions: ValidatingRichBoxBefore may add parameters or
        /// reject, then Globals.VyberDokladu resolves the text. The box is valid only for a subject
        /// above zero, the box text is replaced by the returned text, and FSilentException or a
        /// rejection marks it invalid.
        /// </summary>
        void _JakostValidating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            string message;
            UserDataParams parametry = new UserDataParams();
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.jakost, ref parametry, ref e.Subject))
            {
                try
                {
                    e.Subject = Globals.VyberDokladu("jakost", sender.TextValue, parametry, _FFunction, out message);
                    e.Result = e.Subject > 0;
                    sender.TextValue = message;
                }
                catch (FFunction.FSilentException)
                {
                    e.Result = false;
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Same pattern as the quality lookup, using the get_podklad selection.
        /// </summary>
        void _Podklad_Validating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            string message;
            UserDataParams parametry = new UserDataParams();
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.podklad, ref parametry, ref e.Subject))
            {
                try
                {
                    e.Subject = Globals.VyberDokladu("get_podklad", sender.TextValue, parametry, _FFunction, out message);
                    e.Result = e.Subject > 0;
                    sender.TextValue = message;
                }
                catch (FFunction.FSilentException)
                {
                    e.Result = false;
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Same lookup pattern; the variant selection also receives the goods code as zdroj.
        /// </summary>
        void _VariantaValidating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            string message;
            UserDataParams parametry = new UserDataParams();
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.varianta, ref parametry, ref e.Subject))
            {
                try
                {
                    // The goods code is added after the subscriber has run, so it overrides any
                    // zdroj the subscriber set.
                    parametry.AddParameter("zdroj", ZIA.CisloSubjektu);
                    e.Subject = Globals.VyberDokladu("varianta", sender.TextValue, parametry, _FFunction, out message);
                    e.Result = e.Subject > 0;
                    sender.TextValue = message;
                }
                catch (FFunction.FSilentException)
                {
                    e.Result = false;
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Same lookup pattern with a titled selection; the trida parameter is set before the
        /// subscriber runs, so the subscriber can see or replace it.
        /// </summary>
        void _VP_validating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            parametry.AddParameter("trida",1188);
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.vyrobni_prikaz, ref parametry, ref e.Subject))
            {
                try
                {
                    string message;
                    e.Subject = Globals.VyberDokladu("vyrobni_prikaz", sender.TextValue, parametry, _FFunction, out message, Base.Message.GetMessage("Výběr výrobního příkazu"));
                    e.Result = e.Subject > 0;
                    sender.TextValue = message;
                }
                catch (FFunction.FSilentException)
                {
                    e.Result = false;
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Same lookup pattern as the production order, with its own trida value and selection
        /// title.
        /// </summary>
        void _OpVP_Validating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            parametry.AddParameter("trida", 1190);
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.operace_vp, ref parametry, ref e.Subject))
            {
                try
                {
                    string message;
                    e.Subject = Globals.VyberDokladu("operace_vyrobniho_prikazu", sender.TextValue, parametry, _FFunction, out message, Base.Message.GetMessage("Výběr operace výr. příkazu"));
                    e.Result = e.Subject > 0;
                    sender.TextValue = message;
                }
                catch (FFunction.FSilentException)
                {
                    e.Result = false;
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Same lookup pattern with a titled zakazka selection and no preset parameters.
        /// </summary>
        void _ZakazkaValidating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.obchodni_pripad, ref parametry, ref e.Subject))
            {
                try
                {
                    string message;
                    e.Subject = Globals.VyberDokladu("zakazka", sender.TextValue, parametry, _FFunction, out message, Base.Message.GetMessage("Výběr zakázky"));
                    e.Result = e.Subject > 0;
                    sender.TextValue = message;
                }
                catch (FFunction.FSilentException)
                {
                    e.Result = false;
                }
            }
            else
                e.Result = false;
        }
        /// <summary>
        /// Same lookup pattern with a titled utvar selection.
        /// </summary>
        void _UtvarValidating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.utvar, ref parametry, ref e.Subject))
            {
                try
                {
                    string message;
                    e.Subject = Globals.VyberDokladu("utvar", sender.TextValue, parametry, _FFunction, out message, Base.Message.GetMessage("Výběr útvaru"));
                    e.Result = e.Subject > 0;
                    sender.TextValue = message;
                }
                catch (FFunction.FSilentException)
                {
                    e.Result = false;
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Same lookup pattern with a titled nakladovy_okruh selection.
        /// </summary>
        void _OkruhValidating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.nakladovy_okruh, ref parametry, ref e.Subject))
            {
                try
                {
                    string message;
                    e.Subject = Globals.VyberDokladu("nakladovy_okruh", sender.TextValue, parametry, _FFunction, out message, Base.Message.GetMessage("Výběr nákladového okruhu"));
                    e.Result = e.Subject > 0;
                    sender.TextValue = message;
                }
                catch (FFunction.FSilentException)
                {
                    e.Result = false;
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Only checks that non-empty text converts to a date; the converted value is discarded and
        /// stored later by _ExpiraceValidateStateChanged. No ValidatingRichBoxBefore event is
        /// raised for this key, and only FormatException is turned into a warning and a failed
        /// result.
        /// </summary>
        void _ExpiraceValidating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(sender.TextValue))
                {
                    SqlDateTime datum = Base.Others.ConvertToDateTime(sender.TextValue);
                }
            }
            catch (FormatException)
            {
                Base.Message.Warning("Chybný formát data.");
                e.Result=false;
            }
        }

        /// <summary>
        /// Raises ValidatingRichBoxBefore and then makes the same date-format check as the expiry
        /// box. A false answer from the subscriber does not itself change e.Result.
        /// </summary>
        void _DatumVyrobyValidating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.datum_vyroby, ref parametry, ref e.Subject))
            {
                try
                {
                    if (!String.IsNullOrEmpty(sender.TextValue))
                    {
                        SqlDateTime datum = Base.Others.ConvertToDateTime(sender.TextValue);
                    }
                }
                catch (FormatException)
                {
                    Base.Message.Warning("Chybný formát data.");
                    e.Result = false;
                }
            }
        }

        /// <summary>
        /// Same lookup pattern, using the uzID1 selection.
        /// </summary>
        void _UzID1Validating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            if (_RunValidateBefore(FFunction.WMSTextBoxesEnum.uz_id1, ref parametry, ref e.Subject))
            {
                try
                {
                    string message;
                    e.Subject = Globals.VyberDokladu("uzID1", sender.TextValue, parametry, _FFunction, out message);
                    e.Result = e.Subject > 0;
                    sender.TextValue = message;
                }
                catch (FFunction.FSilentException)
                {
                    e.Result = false;
                }
            }
            else
                e.Result = false;
        }

        /// <summary>
        /// Free-text boxes have no lookup: their validity is exactly the answer of
        /// ValidatingRichBoxBefore, which is true when nobody subscribes.
        /// </summary>
        void _UzID2Validating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            e.Result = _RunValidateBefore(FFunction.WMSTextBoxesEnum.uz_id2, ref parametry, ref e.Subject);
        }

        void _String1Validating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            e.Result = _RunValidateBefore(FFunction.WMSTextBoxesEnum.string_1, ref parametry, ref e.Subject);
        }

        void _String2Validating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            e.Result = _RunValidateBefore(FFunction.WMSTextBoxesEnum.string_2, ref parametry, ref e.Subject);
        }

        /// <summary>
        /// Unit price and special unit are validated the same way, only by the subscriber's answer.
        /// </summary>
        void _CenaJednotkaValidating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            e.Result = _RunValidateBefore(FFunction.WMSTextBoxesEnum.cena_jedn, ref parametry, ref e.Subject);
        }

        void _MJSpecValidating(RichBox sender, ref RichBox.ValidatingEventArgs e)
        {
            UserDataParams parametry = new UserDataParams();
            e.Result = _RunValidateBefore(FFunction.WMSTextBoxesEnum.merna_jednotka, ref parametry, ref e.Subject);
        }

        /// <summary>
        /// Short form for callers that do not need the Proceed flag.
        /// </summary>
        bool _RunValidateBefore(FFunction.WMSTextBoxesEnum klic, ref UserDataParams userdata, ref int subject)
        {
            bool retVal;
            return _RunValidateBefore(klic, ref userdata, ref subject, out retVal);
        }
        /// <summary>
        /// Raises ValidatingRichBoxBefore and copies the subscriber's parameters, subject and flags
        /// back to the caller. Without subscribers it returns true, sets proceed to true and leaves
        /// userdata and subject unchanged. Example: a subscriber that sets Success false and keeps
        /// Proceed true makes this return false with proceed true.
        /// </summary>
        bool _RunValidateBefore(FFunction.WMSTextBoxesEnum klic, ref UserDataParams userdata, ref int subject, out bool proceed)
        {
            bool retVal = true;
            proceed = true;
            if (this.ValidatingRichBoxBefore != null)
            {
                ValidatingEventArgs args = new ValidatingEventArgs(klic, userdata, subject);
                this.ValidatingRichBoxBefore(this, ref args);
                // The subscriber may replace the parameter object, so the caller's reference is
                // reassigned rather than only read.
                userdata = args.Parametry;
                retVal = args.Success;
                proceed = args.Proceed;
                subject = args.Subject;
            }
            return retVal;
        }

        #endregion Private handler methods

        #region Private Methods

        /// <summary>
        /// Creates the boxes after the goods box in _RichBoxOrder; existing ones are skipped by
        /// CreateWMSBox.
        /// </summary>
        public void VykresliDimenze()
        {
            int start = _RichBoxOrder.IndexOf(FFunction.WMSTextBoxesEnum.zbozi);
            VykresliWMSBoxy(start + 1);
        }

        /// <summary>
        /// Fills each existing box after the goods box with the attribute the shared barcode parser
        /// extracted from the last code; empty attributes leave a box alone, and nothing happens
        /// without a parser.
        /// </summary>
        public void VyplnEANDimenze()
        {
            if (Cache.BcParser != null)
            {
                int start = _RichBoxOrder.IndexOf(FFunction.WMSTextBoxesEnum.zbozi);
                for (int i = start + 1; i < _RichBoxOrder.Count; i++)
                    _VyplnDimenzi(_RichBoxOrder[i]);
            }
        }

        /// <summary>
        /// SetTextAndValidate runs the box's own Validating lookup, so a filled attribute is
        /// checked exactly like typed text.
        /// </summary>
        void _VyplnDimenzi(FFunction.WMSTextBoxesEnum key)
        {
            if (_WMSBoxy.ContainsKey(key))
            {
                string attr = Cache.BcParser.GetWMSattribute(key, false);
                if (!String.IsNullOrEmpty(attr))
                {
                    _WMSBoxy[key].SetTextAndValidate(attr);
                }
            }
        }

        /// <summary>
        /// Removes all dimension boxes after the goods box, keeping the goods box.
        /// </summary>
        public void SmazDimenze()
        {
            SmazDimenzeZa(FFunction.WMSTextBoxesEnum.zbozi);
        }

        /// <summary>
        /// Removes, in reverse order, every box listed after dim, saving each to _Memory first; dim
        /// itself stays. When dim is not in the order, IndexOf gives -1 and every listed box is
        /// removed.
        /// </summary>
        public void SmazDimenzeZa(FFunction.WMSTextBoxesEnum dim)
        {
            SuspendLayout();
            int start = _RichBoxOrder.IndexOf(dim);
            for (int i = _RichBoxOrder.Count - 1; i > start; i--)
                _SmazatWMSBox(_RichBoxOrder[i]);
            _SkrytTlacitka(true);
            ResumeLayout(true);
        }

        /// <summary>
        /// Shows or hides the page's own buttons and control panels. The test compares exact types,
        /// so subclasses are not affected, and only direct children of the page are visited, not
        /// controls inside _Panel.
        /// </summary>
        void _SkrytTlacitka(bool skryt)
        {
            foreach (Control ctrl in Controls)
            {
                Type type = ctrl.GetType();
                if (type == typeof(Base.WmsButton) ||
                    type == typeof(Button) ||
                    type == typeof(Base.ControlPanel)
                    )
                    ctrl.Visible = !skryt;
            }
        }

        /// <summary>
        /// Inicializace polí pro zadávání dimenzí.
        /// </summary>
        /// <param name="startIndex">Index prvního vykreslovaného pole.</param>
        public void VykresliWMSBoxy(int startIndex)
        {
            // Creates boxes from startIndex to the end of _RichBoxOrder, shows the buttons and
            // forces a resize so the new boxes are laid out at once. Index 0 builds the whole
            // form; keys that already have a box are skipped.
            SuspendLayout();
            for (int i = startIndex; i < _RichBoxOrder.Count; i++)
            {
                RichBox acrb = CreateWMSBox(_RichBoxOrder[i]);
            }
            _SkrytTlacitka(false);

            ResumeLayout(true);
            OnResize(new EventArgs());
        }

        /// <summary>
        /// Default visibility per key from the ZIA tracking flags, which the ShowTextBox
        /// subscribers may then override. Most flags mean visible when "A", position 1 needs "R",
        /// and the two strings are visible unless "N", so an empty flag shows them. Target
        /// position, base document, department, cost circle and production keys stay hidden unless
        /// a subscriber shows them.
        /// </summary>
        bool _ShowTextBox(FFunction.WMSTextBoxesEnum tbe, out EditMode mode)
        {
            bool retVal = false;
            bool readOnly = false;

            switch (tbe)
            {
                case FFunction.WMSTextBoxesEnum.zbozi:
                    retVal = true;
                    break;
                case FFunction.WMSTextBoxesEnum.pocet_jednotka:
                    retVal = true;
                    break;
                case FFunction.WMSTextBoxesEnum.umisteni1:
                    // A kardex position keeps the read-only flag but its visibility still follows
                    // SledovatUmisteni.
                    if (ZIA.Umisteni1Kardex == "A")
                        readOnly=true;
                    retVal = ZIA.SledovatUmisteni == "R";
                    break;
                case FFunction.WMSTextBoxesEnum.umisteni2:
                    if (ZIA.Umisteni2Kardex == "A")
                        readOnly = true;
                    retVal =false;
                    break;
                case FFunction.WMSTextBoxesEnum.podklad:
                    retVal = false;
                    break;
                case FFunction.WMSTextBoxesEnum.vyrobni_cislo:
                    retVal = ZIA.SledovatVyrobniCislo == "A";
                    readOnly = true;
                    break;
                case FFunction.WMSTextBoxesEnum.sarze:
                    retVal = ZIA.SledovatVyrobniSarzi == "A";
                    readOnly = true;
                    break;
                case FFunction.WMSTextBoxesEnum.merna_jednotka:
                    retVal = ZIA.SledovatMJSpecial == "A";
                    break;
                case FFunction.WMSTextBoxesEnum.cena_jedn:
                    retVal = ZIA.SledovatCenuZaJednotku == "A";
                    break;
                case FFunction.WMSTextBoxesEnum.exspirace:
                    retVal = ZIA.SledovatExpiraci == "A";
                    break;
                case FFunction.WMSTextBoxesEnum.jakost:
                    retVal = ZIA.SledovatJakost == "A";
                    readOnly = true;
                    break;
                case FFunction.WMSTextBoxesEnum.obchodni_pripad:
                    retVal = ZIA.SledovatZakazku == "A";
                    readOnly = true;
                    break;
                case FFunction.WMSTextBoxesEnum.uz_id1:
                    retVal = ZIA.SledovatUzId1 == "A";
                    readOnly = true;
                    break;
                case FFunction.WMSTextBoxesEnum.uz_id2:
                    retVal = ZIA.SledovatUzId2 == "A";
                    break;
                case FFunction.WMSTextBoxesEnum.varianta:
                    retVal = ZIA.SledovatVariantu == "A";
                    readOnly = true;
                    break;
                case FFunction.WMSTextBoxesEnum.utvar:
                case FFunction.WMSTextBoxesEnum.nakladovy_okruh:
                case FFunction.WMSTextBoxesEnum.vyrobni_prikaz:
                case FFunction.WMSTextBoxesEnum.operace_vp:
                    retVal = false;
                    readOnly = true;
                    break;
                case FFunction.WMSTextBoxesEnum.string_1:
                    retVal = ZIA.SledovatString1 != "N";
                    readOnly = false;
                    break;
                case FFunction.WMSTextBoxesEnum.string_2:
                    retVal = ZIA.SledovatString2 != "N";
                    readOnly = false;
                    break;
            }

            // The local readOnly value is handed over as EditMode.ValidateEmptyTextOnEnter, which
            // CreateWMSBox copies into the box defaults.
            ShowTextBoxEventArgs arg = new ShowTextBoxEventArgs(tbe, retVal);
            arg.EditMode.ValidateEmptyTextOnEnter = readOnly;
            if (this.ShowTextBox != null)
            {
                this.ShowTextBox(this, ref arg);
            }

            mode = arg.EditMode;
            return arg.ShowBox;
        }

        /// <summary>
        /// Default checkbox per key: special unit, order, department, cost circle and both strings
        /// get one, every other key gets none, and a ShowCheckBox subscriber has the last word.
        /// </summary>
        bool _ShowCheckBox(FFunction.WMSTextBoxesEnum tbe)
        {
            ShowCheckBoxEventArgs arg = new ShowCheckBoxEventArgs(tbe, false);
            switch (tbe)
            {
                case FFunction.WMSTextBoxesEnum.merna_jednotka:
                case FFunction.WMSTextBoxesEnum.obchodni_pripad:
                case FFunction.WMSTextBoxesEnum.utvar:
                case FFunction.WMSTextBoxesEnum.nakladovy_okruh:
                    arg.ShowCheckBox = true;
                    break;
                case FFunction.WMSTextBoxesEnum.cena_jedn:
                    break;
                case FFunction.WMSTextBoxesEnum.varianta:
                    break;
                case FFunction.WMSTextBoxesEnum.string_1:
                case FFunction.WMSTextBoxesEnum.string_2:
                    arg.ShowCheckBox = true;
                    break;
            }
            if (this.ShowCheckBox != null)
                this.ShowCheckBox(this, ref arg);
            return arg.ShowCheckBox;
        }

        /// <summary>
        /// Adds the base-unit amount to the quantity note when the entered unit differs from the
        /// base unit; with equal units the note is left alone. Example: text 3 with PrepocetMj 12
        /// gives 36, rounded to six decimals before formatting.
        /// </summary>
        void _ZobrazDruhouJednotku()
        {
            if (IsWMSExist(FFunction.WMSTextBoxesEnum.pocet_jednotka))
            {
                RichBox rb = _WMSBoxy[FFunction.WMSTextBoxesEnum.pocet_jednotka];
                if (rb != null)
                {
                    decimal zadano = Base.Others.ConvertToDecimal(FFunction.GetTextValueFromRichBox(rb), 0);
                    decimal zaklad = Math.Round(zadano * ZIA.PrepocetMj,6);
                    if (ZIA.MernaJednotka != ZIA.MjZaklad)
                    {
                        rb.NoteValue = ZIA.MernaJednotkaRefer + " (" + FFunction.DecimalOn2Digits(zaklad)
                            + " " + ZIA.MjZakladRefer + ")";
                    }
                }
            }
        }

        /// <summary>
        /// Stores or overwrites the box's current values in _Memory; a key without a box leaves
        /// memory unchanged.
        /// </summary>
        private void _SaveToMemory(FFunction.WMSTextBoxesEnum kk)
        {
            if (_WMSBoxy.ContainsKey(kk))
            {
                if (!_Memory.ContainsKey(kk))
                    _Memory.Add(kk, _WMSBoxy[kk].GetRichBoxValues());
                else
                    _Memory[kk] = _WMSBoxy[kk].GetRichBoxValues();
            }
        }
        #endregion Private Methods
    }
}
