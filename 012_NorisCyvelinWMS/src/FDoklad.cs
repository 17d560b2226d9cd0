/*
 * Runs a chain of dialogs that starts, fills and closes one WMS document (WmsDoklad) for an
 * abstract FFunction. Each private step either returns the next form to show or calls the step
 * after it. ZpracujUdalostComeBack resumes the chain by the returned flow key once the answer is
 * stored in a field. CreateNewWmsDocument then retrieves or creates the record, FillWmsDocument
 * writes the fields into it and RefreshWmsDoklad reads them back. Rich box entries are validated
 * and saved as item records by NewEntryCreateStop. Closing runs a second chain from Realizace to
 * realization and printing, which CloseDialog_ComeBackEvent resumes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text.RegularExpressions;
using Noris.Cyvelin.Srv;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Derived functions switch header steps on by overriding the Vybirat and Zadavat hooks. They
    /// extend the flows through virtual methods such as Start, BeforeNewWmsDocument,
    /// AfterNewWmsDocument, RealizeCheck, RealizeBefore and RealizeAfter. An override that shows no
    /// form of its own has to return the matching base or ...Return call, or the chain stops at
    /// that point.
    /// </summary>
    [Serializable]
    public abstract class FDoklad : FFunction
    {
        #region Fields

        /// <summary>
        /// Record number of the WMS document being worked on, where 0 means none yet. Every header
        /// step in the start chain runs only while it is 0 or less. A preset or chosen document
        /// therefore skips them all and goes straight to CreateNewWmsDocument, which retrieves it.
        /// </summary>
        public int WmsDoklad;
        /// <summary>
        /// Loaded from the record's "stav" attribute by RefreshWmsDoklad and cleared by Reset. The
        /// "R" state checks elsewhere query the record instead of reading this field.
        /// </summary>
        protected string Stav;
        /// <summary>
        /// Answers to the string_1_doklad and string_2_doklad prompts, asked before creation or at
        /// closing depending on string_1_ukonceni and string_2_ukonceni. FillWmsDocument writes
        /// them to string_1 and string_2 only when non-empty, so an empty answer never blanks a
        /// stored value.
        /// </summary>
        protected string String1;
        protected string String2;
        /// <summary>
        /// Holds "A" or "N" from the dotaz_1_doklad yes/no question. It is null after Reset,
        /// meaning not asked, and FillWmsDocument then leaves dotaz_1 untouched.
        /// </summary>
        protected string Dotaz1;
        /// <summary>
        /// This class only clears it, loads it from "kontext" and writes it back there when it is
        /// non-empty.
        /// </summary>
        protected string Kontext;
        protected string SkupinaUmisteni;
        protected string SkupinaZbozi;
        /// <summary>
        /// Filled from the DotazDatumOd and DotazDatumDo inputs or from the record. Null means
        /// FillWmsDocument leaves datum_od and datum_do alone.
        /// </summary>
        protected DateTime? DatumOd;
        protected DateTime? DatumDo;
        /// <summary>
        /// Read from integer_1, integer_2 and kolo by RefreshWmsDoklad and written back only when
        /// they have a value.
        /// </summary>
        protected int? Integer1;
        protected int? Integer2;
        protected int? Kolo;
        /// <summary>
        /// Image bytes from the Podpis dialog, converted with ImageConverter and written to
        /// "obrazek" when not null.
        /// </summary>
        protected byte[] Obrazek;
        /// <summary>
        /// For these nullable relation holders, null means "leave the record's relation as it is".
        /// A value makes FillWmsDocument delete the current relation and re-add it only when
        /// positive, so 0 clears the link and 57 replaces it with record 57. RefreshWmsDoklad sets
        /// each one to the first related record or null.
        /// </summary>
        protected int? Zasilka;
        protected int? OsobaPrijemce;
        protected int? PoziceProPrevod;
        protected int? DruhPrepravy;
        protected int? Prijemce;
        protected int? Region;
        protected int? Expedice;
        /// <summary>
        /// For these arrays, null means untouched, and any non-null array, even an empty one,
        /// replaces the whole relation set in FillWmsDocument. Select dialogs fill them from their
        /// "values" output. RefreshWmsDoklad fills them from the record when the relation exists.
        /// </summary>
        protected Int32Array VyrobniPrikazy;
        protected Int32Array OperaceVP;
        protected Int32Array PodkladoveDoklady;
        protected Int32Array PodkladyOperaceVP;
        protected Int32Array PodrizenaBaleni;
        protected Int32Array DoslePosty;
        protected Int32Array Vztahy1;
        /// <summary>
        /// Set when the user chose "new" in the transport packaging or Zasilka select. Once a
        /// document exists, it enables the TiskNoveZasilky print after creation.
        /// </summary>
        protected bool NovaZasilka;
        /// <summary>
        /// Taken from the select dialogs' "code_scanned" flag for the in-progress document, the
        /// Zdroj and the source position.
        /// </summary>
        protected bool RozpracovanyScaned;
        protected bool ZdrojScaned;
        protected bool ZdrojovaPoziceScaned;
        /// <summary>
        /// True only when CreateNewWmsDocument had to create the record instead of retrieving one.
        /// It gates the start print in _TiskPriZahajeni and is passed to AfterNewWmsDocument.
        /// </summary>
        protected bool NewWmsDocument;
        /// <summary>
        /// Built hidden by AddEndButtons. ZpracujUdalostBody handles their control ids
        /// "BUT_Ukoncit" and "BUT_Ukoncit&amp;Dalsi" on button_clicked.
        /// </summary>
        protected Button BtnUkoncit;
        protected Button BtnUkoncitDalsi;

        #endregion Fields

        #region Public Properties

        /// <summary>
        /// Podklad k dokladu.
        /// </summary>
        public int Podklad { get; protected set; }

        /// <summary>
        /// Umístění 1.
        /// </summary>
        public int Umisteni1 { get; protected set; }

        /// <summary>
        /// Umístění 2.
        /// </summary>
        public int Umisteni2 { get; protected set; }

        /// <summary>
        /// Přepravní zařízení.
        /// </summary>
        public int PrepravniZarizeni { get; protected set; }

        /// <summary>
        /// Útvar.
        /// </summary>
        public int Utvar { get; protected set; }

        /// <summary>
        /// Zakázka.
        /// </summary>
        public int Zakazka { get; protected set; }

        /// <summary>
        /// Nákladový okruh.
        /// </summary>
        public int NakladovyOkruh { get; protected set; }

        /// <summary>
        /// Sklad 2.
        /// </summary>
        public int Sklad2 { get; protected set; }

        /// <summary>
        /// Organizace.
        /// </summary>
        public int Organizace { get; protected set; }

        /// <summary>
        /// Zdroj.
        /// </summary>
        public int Zdroj { get; protected set; }

        /// <summary>
        /// Doklad s podkladem.
        /// </summary>
        public bool DokladSPodkladem => Podklad > 0;

        /// <summary>
        /// Vydej ze pozice.
        /// </summary>
        protected bool VydejZPozice => GetParametr("vydej_z_pozice", "N") == "A";

        /// <summary>
        /// "N" means no organisation step. "A" shows the "organizace" select, and any other value
        /// shows the "expozitura" select.
        /// </summary>
        protected string EvidovatOrganizaci => GetParametr("evidovat_organizaci", "N");

        /// <summary>
        /// For this and the next two parameters, only "H" turns on the matching header select step
        /// (VybiratZakazku, VybiratUtvar, VybiratNakladovyOkruh); other values leave the step out.
        /// </summary>
        protected string EvidovatZakazku => GetParametr("evidovat_zakazku", "N");

        protected string EvidovatUtvar => GetParametr("evidovat_utvar", "N");

        protected string EvidovatNakladovyOkruh => GetParametr("evidovat_nakladovy_okruh", "N");

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Only forwards its arguments to FFunction. Document state is read from the context later,
        /// in Inicializace.
        /// </summary>
        public FDoklad(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
          : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// Přidá dole buttony Ukoncit a Ukončit&Další.
        /// </summary>
        protected void AddEndButtons()
        {
            // The two end buttons share one horizontal row docked left, which goes into Tail.
            Buttons buttons = new Buttons(DirectionType.Horizontal, DockType.Left);
            
            // tlačítko F2
            BtnUkoncit = new Button("BUT_Ukoncit", Message.GetMessage("GatWMS022709"));
            // Both buttons start with Invisible set, and nothing in this class clears it.
            BtnUkoncit.Invisible = true;
            buttons.AddChildControl(BtnUkoncit);
            
            // tlačítko F5
            BtnUkoncitDalsi = new Button("BUT_Ukoncit&Dalsi", Message.GetMessage("GatWMS022705"));
            BtnUkoncitDalsi.Invisible = true;
            buttons.AddChildControl(BtnUkoncitDalsi);

            // AddEndButtons is not called from this class, so derived functions decide whether the
            // row is added.
            Tail.InsertChildControl(buttons);
        }

        /// <summary>
        /// Získání textu pro status line nahoře.
        /// </summary>
        protected override string GetStatusLineText()
        {
            // z NONSUBJEKT sql nebo ze select SQL dotazu
            string statusLineText = string.Empty;
            // select_status_line names a query that runs with FuserData. An empty parameter leaves
            // the status line empty without querying.
            string selectCode = GetParametr("select_status_line", "");
            if (!string.IsNullOrEmpty(selectCode))
            {
                KeyValueList items;
                var d = GetDataCwl.GetDatastore(Swift.Caller.Cowley, selectCode, FuserData(), null, null, out items);
                // The query must return exactly one row, whose first column becomes the text. No
                // rows or several rows raise GatWMS023383 with the row count, and the text stays
                // empty.
                if (d.RowCount() == 1)
                    statusLineText = d.GetItemString(0, 0, "");
                else
                    Message.ErrorWithContext(22257, 0, CisloFunkceWms, "GatWMS023383", d.RowCount());
            }

            return statusLineText;
        }

        /// <summary>
        /// Returns the function to a blank document so the start chain can begin again. Every
        /// header field goes back to its "not chosen" value, which FillWmsDocument treats as
        /// nothing to write.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            WmsDoklad = 0;
            Stav = "";
            String1 = "";
            String2 = "";
            Dotaz1 = null;
            Kontext = "";
            SkupinaUmisteni = "";
            SkupinaZbozi = "";
            DatumOd = null;
            DatumDo = null;
            Integer1 = null;
            Integer2 = null;
            Kolo = null;
            Obrazek = null;
            Umisteni1 = 0;
            Umisteni2 = 0;
            PrepravniZarizeni = 0;
            Utvar = 0;
            NakladovyOkruh = 0;
            Sklad2 = 0;
            Organizace = 0;
            Zdroj = 0;
            // Relation holders go back to null rather than 0, so the next document keeps whatever
            // its record holds until a step sets a value.
            Zasilka = null;
            Zakazka = 0;
            Podklad = 0;
            VyrobniPrikazy = null;
            OperaceVP = null;
            PodkladoveDoklady = null;
            PodkladyOperaceVP = null;
            PodrizenaBaleni = null;
            DoslePosty = null;
            Vztahy1 = null;
            OsobaPrijemce = null;
            PoziceProPrevod = null;
            DruhPrepravy = null;
            Prijemce = null;
            Region = null;
            Expedice = null;
            // Forgetting CallingTabPage stops NewEntryCreateStop from switching back to a tab that
            // belonged to the finished document.
            CallingTabPage = null;
            NewWmsDocument = false;

            // Dropping the controls leaves the form empty until the chain builds the next one.
            Controls.Clear();
        }

        /// <summary>
        /// Called just before the in-progress select is built, so derived functions can change its
        /// config, such as its user data. The base does nothing.
        /// </summary>
        protected virtual void ConfigRozpracovane(ref SelectForm.Config config)
        {
        }

        /// <summary>
        /// Entry point of the function. It takes the document, Podklad and Zasilka from InfoKontext
        /// when the caller supplied them, then starts with the in-progress offer or the header
        /// chain.
        /// </summary>
        protected override SwiftForm Inicializace()
        {
            SwiftForm form = null;

            // A document number from the context makes every header step skip, because they all
            // require WmsDoklad to be 0 or less.
            if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_DOKLAD_WMS))
                WmsDoklad = InfoKontext.Get<int>(KontextKeys.HT_KEY_DOKLAD_WMS);

            if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_PODKLAD))
                Podklad = InfoKontext.Get<int>(KontextKeys.HT_KEY_PODKLAD);

            if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_ZASILKA))
                Zasilka = InfoKontext.Get<int>(KontextKeys.HT_KEY_ZASILKA);

            // HledatRozpracovane is true in the base, so the in-progress list is offered unless a
            // derived function turns it off.
            form = Rozpracovane(HledatRozpracovane());

            return form;
        }

        /// <summary>
        /// Shows in-progress documents only when asked to, when no document is set yet and when
        /// NabizetRozpracovaneDoklady in the context is not false. Otherwise, or when the list is
        /// empty, it falls through to Start.
        /// </summary>
        protected SwiftForm Rozpracovane(bool hledatRozpracovane)
        {
            SwiftForm form = null;

            // Zobrazi formular s rozpracovanymi doklady
            if (hledatRozpracovane && WmsDoklad <= 0)
            {
                bool nabizet = true;

                if (InfoKontext.ContainsKey(KontextKeys.NabizetRozpracovaneDoklady))
                    nabizet = InfoKontext.Get<bool>(KontextKeys.NabizetRozpracovaneDoklady);

                // zobrazeni SelectFormu s dotazem na rozpracovane doklady
                if (nabizet)
                {
                    // OkNovyStorno adds a "new" button. The SelectRozpracovane come-back keeps
                    // WmsDoklad at 0 for it and takes the chosen value otherwise.
                    SelectForm.Config config = new SelectForm.Config("rozpracovane", SelectForm.ButtonsEnum.OkNovyStorno, true, false, false, Message.GetMessage("GatWMS022762")) { UserData = FuserData() };

                    ConfigRozpracovane(ref config);

                    SelectForm rozpracovane = new SelectForm(Sklad, Uzivatel, "SelectRozpracovane", config) { BgColor = Color.LightGreen };

                    // An empty list is never shown: with RowCount 0 there is nothing to resume, so
                    // the header chain starts directly.
                    if (rozpracovane.RowCount > 0)
                        // zobrazeni formu s rozpracovanymi doklady
                        form = rozpracovane;
                }
            }

            // pokud nejsou zadne rozpracovane doklady nebo se nezobrazil form s vyberem dokladu
            if (form == null)
                form = Start();

            return form;
        }

        /// <summary>
        /// Virtual start of the header chain. Overrides can show their own forms first but must end
        /// by calling the base to reach the steps below.
        /// </summary>
        protected virtual SwiftForm Start()
        {
            return _DotazPredAnoNe();
        }

        /// <summary>
        /// Each step below follows one pattern: it returns a dialog when its condition holds, and
        /// otherwise calls the next step and returns that step's result. The dialog's flow key
        /// names the case in ZpracujUdalostComeBack that stores the answer and calls the step after
        /// it. Inserting a step therefore means changing both the fall-through call and that
        /// come-back case.
        /// </summary>
        private SwiftForm _DotazPredAnoNe()
        {
            SwiftForm form = null;

            // dotaz pred vytvorenim noveho wms dokladu
            if (WmsDoklad <= 0)
            {
                // The parameter text itself is the question. An empty parameter skips the question
                // and leaves Dotaz1 unset.
                string question = GetParametr("dotaz_1_doklad", "");
                if (!string.IsNullOrEmpty(question))
                    form = new QuestionForm(Sklad, Uzivatel, "", question, "DotazPredAnoNe", false);
            }

            if (form == null)
                form = _DotazPredString1();

            return form;
        }

        private SwiftForm _DotazPredString1()
        {
            SwiftForm form = null;

            // zadani cisla nebo popisu dokladu (pred zalozenim noveho dokladu)
            if (WmsDoklad <= 0)
            {
                string message = GetParametr("string_1_doklad", "");
                // Asked here only when string_1_ukonceni is "N", its default; with "A" the same
                // prompt moves to _DotazPoString1 in the closing chain. string_1_povinny "A" makes
                // an answer mandatory.
                if (!string.IsNullOrEmpty(message) && GetParametr("string_1_ukonceni", "N") == "N")
                    form = new WmsInputForm(Sklad, Uzivatel, "DotazPredString1", message, "", message, GetParametr("string_1_povinny", "N") == "A", false, false, false);
            }

            if (form == null)
                form = _DotazPredString2();

            return form;
        }

        private SwiftForm _DotazPredString2()
        {
            SwiftForm form = null;

            // zadani cisla nebo popisu dokladu (pred zalozenim noveho dokladu)
            if (WmsDoklad <= 0)
            {
                string message = GetParametr("string_2_doklad", "");
                if (!string.IsNullOrEmpty(message) && GetParametr("string_2_ukonceni", "N") == "N")
                    form = new WmsInputForm(Sklad, Uzivatel, "DotazPredString2", message, "", message, GetParametr("string_2_povinny", "N") == "A", false, false, false);
            }

            if (form == null)
                form = _VyberZdrojovehoSkladu();

            return form;
        }

        private SwiftForm _VyberZdrojovehoSkladu()
        {
            SwiftForm form = null;

            // vyber zdrojoveho skladu
            string reference = "";
            // Runs when VybiratZdrojovySklad allows it, by default when BratVsechnySklady is set.
            // Its come-back replaces Sklad with the chosen warehouse.
            if (WmsDoklad <= 0 && VybiratZdrojovySklad(ref reference))
            {
                SelectForm.Config config = new SelectForm.Config("sklad", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022784")) { UserData = FuserData() };
                form = new SelectForm(Sklad, Uzivatel, "VyberZdrojovehoSkladu", config);
            }

            if (form == null)
                form = _VyberCilovehoSkladu();

            return form;
        }

        private SwiftForm _VyberCilovehoSkladu()
        {
            SwiftForm form = null;

            // vyber cileoveho skladu
            string reference = "";
            if (WmsDoklad <= 0 && VybiratCilovySklad(ref reference))
            {
                // This select passes the override's reference. The come-back rejects a Sklad2
                // equal to Sklad with GatWMS023161.
                SelectForm.Config config = new SelectForm.Config("sklad2", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022737")) { UserData = FuserData(), Reference = reference };
                form = new SelectForm(Sklad, Uzivatel, "VyberCilovehoSkladu", config);
            }

            if (form == null)
                form = _VyberPodkladu();

            return form;
        }

        private SwiftForm _VyberPodkladu()
        {
            SwiftForm form = null;

            // vyber podkladu
            string reference = "";
            // Default flow key and query for a single choice. VybiratPodklad may replace the query
            // code and ask for multiple selection.
            string flowKey = "VyberSkDokladu";
            string sqlCode = "podklad";
            bool multi = false;
            // Skipped when Podklad is already known, for example from HT_KEY_PODKLAD in the
            // context.
            if (WmsDoklad <= 0 && Podklad <= 0 && VybiratPodklad(ref reference, ref multi, ref sqlCode))
            {
                // Multiple selection switches to the "VyberPodkladu" come-back, which stores an
                // array instead of Podklad. With pouze_jeden_doklad "A" the flow key stays
                // "VyberPodkladu" but MultiPanel is off, so one record is picked and still stored
                // as an array.
                if (multi)
                {
                    flowKey = "VyberPodkladu";

                    if (GetParametr("pouze_jeden_doklad", "N") == "A")
                        multi = false;
                }

                // The heading depends on PodkladClassNumber; classes not listed keep GatWMS023065.
                string message = Message.GetMessage("GatWMS023065");
                switch (PodkladClassNumber)
                {
                    case 210: // B - Prijemky
                        message = Message.GetMessage("GatWMS022759");
                        break;
                    case 211: // SPL - Splavky
                        message = Message.GetMessage("GatWMS022772");
                        break;
                    case 212: // SK - Skladove doklady
                        message = Message.GetMessage("GatWMS023147");
                        break;
                    case 213: // OBJ - Objednavky
                    case 214: // VOD - Vydejky
                    case 802: // PZ - Prodejni zakazky
                        message = Message.GetMessage("GatWMS023148");
                        break;
                    case -214:
                        message = Message.GetMessage("GatWMS023066");
                        break;
                    case 1188: // MŘ - VP
                        message = Message.GetMessage("GatWMS022776");
                        break;
                    // This class gets a literal Czech heading instead of a message code.
                    case 20365:
                        message = "Výběr PvND zakázky";
                        break;
                    case 1190: // POVP
                        message = Message.GetMessage("GatWMS023149");
                        break;
                }

                SelectForm.Config config = new SelectForm.Config(sqlCode, SelectForm.ButtonsEnum.OkStorno, false, true, true, message) { UserData = FuserData() };

                // The class number goes into the query's user data under "trida", next to the
                // FuserData keys.
                config.UserData.Reset("trida", PodkladClassNumber);
                config.Reference = reference;
                config.MultiPanel = multi;
                form = new SelectForm(Sklad, Uzivatel, flowKey, config);
            }

            if (form == null)
                form = _VyberPrepravnihoZarizeni();

            return form;
        }

        private SwiftForm _VyberPrepravnihoZarizeni()
        {
            SwiftForm form = null;

            //vyber prepravniho zarizeni
            string reference = "";
            // VybiratPrepravniZarizeni is false by default. The come-back runs
            // Services.CheckPosition on the chosen value before storing PrepravniZarizeni.
            if (WmsDoklad <= 0 && VybiratPrepravniZarizeni(ref reference))
            {
                SelectForm.Config config = new SelectForm.Config("prepravni_zarizeni", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022757")) { UserData = FuserData(), Reference = reference };
                form = new SelectForm(Sklad, Uzivatel, "VyberPrepravnihoZarizeni", config);
            }

            if (form == null)
                form = _VyberZdrojovePozice();

            return form;
        }

        private SwiftForm _VyberZdrojovePozice()
        {
            SwiftForm form = null;

            // vyber zdrojove pozice
            string reference = "";
            // The come-back stores Umisteni1 and whether it was scanned.
            if (WmsDoklad <= 0 && VybiratZdrojovouPozici(ref reference))
            {
                SelectForm.Config config = new SelectForm.Config("get_umisteni_zdroj", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022783")) { UserData = FuserData(), Reference = reference };
                form = new SelectForm(Sklad, Uzivatel, "VyberZdrojovePozice", config);
            }

            if (form == null)
                form = _VyberCilovePozice();

            return form;
        }

        private SwiftForm _VyberCilovePozice()
        {
            SwiftForm form = null;

            //vyber ciloveho umisteni
            string reference = "";

            // VyberCilovePozice builds the form, so derived functions can supply their own select.
            // The come-back checks the position only when kontrola_cilove_pozice equals
            // Evaluation.A.
            if (WmsDoklad <= 0 && VybiratCilovouPozici(ref reference))
                form = VyberCilovePozice(reference);

            if (form == null)
                form = _VyberZdroje();

            return form;
        }

        private SwiftForm _VyberZdroje()
        {
            SwiftForm form = null;

            // vyber zdroje
            string reference = "";
            if (WmsDoklad <= 0 && VybiratZdroj(ref reference))
            {
                // Uses the richBoxvycisloPortin dimension and passes no reference.
                SelectForm.Config config = new SelectForm.Config("get_zbozi_zdroj", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022782")) { UserData = FuserData(), Dimension = SwiftDimension.richBoxvycisloPortin };
                form = new SelectForm(Sklad, Uzivatel, "VyberZdroje", config);
            }

            if (form == null)
                form = _VyberOrganizace();

            return form;
        }

        private SwiftForm _VyberOrganizace()
        {
            SwiftForm form = null;

            // vyber organizace nebo expozitury
            string reference = "";
            if (WmsDoklad <= 0 && VybiratOrganizaci(ref reference))
            {
                // Both variants use the flow key "VyberOrganizace", so one come-back case stores
                // the choice in Organizace whichever list supplied it.
                if (EvidovatOrganizaci == "A")
                {
                    SelectForm.Config config = new SelectForm.Config("organizace", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS023320")) { UserData = FuserData(), Reference = reference };
                    form = new SelectForm(Sklad, Uzivatel, "VyberOrganizace", config);
                }
                else
                {
                    SelectForm.Config config = new SelectForm.Config("expozitura", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS023351")) { UserData = FuserData(), Reference = reference };
                    form = new SelectForm(Sklad, Uzivatel, "VyberOrganizace", config);
                }
            }

            if (form == null)
                form = _VyberNakladovehoOkruhu();

            return form;
        }

        private SwiftForm _VyberNakladovehoOkruhu()
        {
            SwiftForm form = null;

            // vyber nakladoveho okruhu
            string reference = "";
            if (WmsDoklad <= 0 && VybiratNakladovyOkruh(ref reference))
            {
                SelectForm.Config config = new SelectForm.Config("nakladovy_okruh", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022748")) { UserData = FuserData(), Reference = reference };
                form = new SelectForm(Sklad, Uzivatel, "VyberNakladovehoOkruhu", config);
            }

            if (form == null)
                form = _VyberUtvaru();

            return form;
        }

        private SwiftForm _VyberUtvaru()
        {
            SwiftForm form = null;

            // vyber utvary
            string reference = "";
            if (WmsDoklad <= 0 && VybiratUtvar(ref reference))
            {
                SelectForm.Config config = new SelectForm.Config("utvar", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022770")) { UserData = FuserData(), Reference = reference };
                form = new SelectForm(Sklad, Uzivatel, "VyberUtvaru", config);
            }

            if (form == null)
                form = _VyberZakazky();

            return form;
        }

        private SwiftForm _VyberZakazky()
        {
            SwiftForm form = null;

            // vyber zakazky
            string reference = "";
            if (WmsDoklad <= 0 && VybiratZakazku(ref reference))
            {
                SelectForm.Config config = new SelectForm.Config("zakazka", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022778")) { UserData = FuserData(), Reference = reference };
                form = new SelectForm(Sklad, Uzivatel, "VyberZakazky", config);
            }

            if (form == null)
                form = _VyberOsobyPrijemce();

            return form;
        }

        private SwiftForm _VyberOsobyPrijemce()
        {
            SwiftForm form = null;

            // vyber osoby prijemce
            string reference = "";
            // At start only when osoba_prijemce_zahajeni is "A". With "N" the same choice is made
            // during closing by _OsobaPrijemce.
            if (WmsDoklad <= 0 && VybiratOsobuPrijemce(ref reference) && GetParametr("osoba_prijemce_zahajeni", "N") == "A")
            {
                SelectForm selectForm = _SelectOsobaPrijemce("OsobaPrijemceZahajeni", reference);

                // When Value yields a positive number, it is stored and no dialog is shown;
                // otherwise the select is returned for the user.
                int osoba = selectForm.Value(out reference);
                if (osoba > 0)
                    OsobaPrijemce = osoba;
                else
                    form = selectForm;
            }

            if (form == null)
                form = _DotazDatumOd();

            return form;
        }

        /// <summary>
        /// Off by default, because ZadavatDatumOd and ZadavatDatumDo return false. When on, the
        /// input is mandatory and the come-back converts the text with ConvertToDateTime.
        /// </summary>
        private SwiftForm _DotazDatumOd()
        {
            SwiftForm form = null;

            // zadani datumu od pro novy wms doklad
            if (WmsDoklad <= 0)
                if (ZadavatDatumOd())
                    form = new WmsInputForm(Sklad, Uzivatel, "DotazDatumOd", Message.GetMessage("GatWMS023150"), "", Message.GetMessage("GatWMS023150"), true, false, false, true);

            if (form == null)
                form = _DotazDatumDo();

            return form;
        }

        private SwiftForm _DotazDatumDo()
        {
            SwiftForm form = null;

            // zadani datumu do pro novy wms doklad
            if (WmsDoklad <= 0)
                if (ZadavatDatumDo())
                    form = new WmsInputForm(Sklad, Uzivatel, "DotazDatumDo", Message.GetMessage("GatWMS023151"), "", Message.GetMessage("GatWMS023151"), true, false, false, true);

            if (form == null)
                form = _VyberTransportnihoBaleni();

            return form;
        }

        private SwiftForm _VyberTransportnihoBaleni()
        {
            SwiftForm form = null;

            // vyber transportniho baleni
            string reference = "";
            // Skipped whenever a Zasilka is already known, so HT_KEY_ZASILKA from the context
            // bypasses this step and the next.
            if (!Zasilka.HasValue || Zasilka.Value <= 0)
                if (WmsDoklad <= 0)
                    if (VybiratTransportniBaleni(ref reference, out var prijemce, out var typBaleni, out var nove))
                    {
                        // The override's nove flag adds a "new" button. Choosing it sets
                        // NovaZasilka and leaves Zasilka unset.
                        var config = new SelectForm.Config("tr_baleni", nove ? SelectForm.ButtonsEnum.OkNovyStorno : SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022769")) { UserData = FuserData() };
                        // typ_baleni is always passed, and prijemce only when positive, so the
                        // query sees no prijemce key for 0.
                        config.UserData.Reset("typ_baleni", typBaleni);

                        if (prijemce > 0)
                            config.UserData.Reset("prijemce", prijemce);

                        config.Reference = reference;
                        form = new SelectForm(Sklad, Uzivatel, "VyberTransportnihoBaleni", config);
                    }

            if (form == null)
                form = _VyberZasilky();

            return form;
        }

        private SwiftForm _VyberZasilky()
        {
            SwiftForm form = null;

            string reference = "";
            // Same shape as the packaging step, with prijemce and druh_prepravy passed only when
            // positive. The come-back stores Zasilka or sets NovaZasilka, like the packaging
            // come-back.
            if (!Zasilka.HasValue || Zasilka.Value <= 0)
                if (WmsDoklad <= 0)
                    if (VybiratZasilku(ref reference, out var prijemce, out var druhPrepravy, out var nove))
                    {
                        var config = new SelectForm.Config("wms_zasilka", nove ? SelectForm.ButtonsEnum.OkNovyStorno : SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS023028")) { UserData = FuserData() };

                        if (prijemce > 0)
                            config.UserData.Reset("prijemce", prijemce);

                        if (druhPrepravy > 0)
                            config.UserData.Reset("druh_prepravy", druhPrepravy);

                        config.Reference = reference;
                        form = new SelectForm(Sklad, Uzivatel, "VyberZasilky", config);
                    }

            if (form == null)
                form = _VyberVyrobnichPrikazu();

            return form;
        }

        private SwiftForm _VyberVyrobnichPrikazu()
        {
            SwiftForm form = null;

            // vyber vyrobnich prikazu
            string reference = "";
            if (WmsDoklad <= 0 && VybiratVyrobniPrikazy(ref reference))
            {
                // rozdelovatVP decides which of the two production selects allows several records:
                // "A" makes this one multi-panel, and "D" the operations select below.
                SelectForm.Config config = new SelectForm.Config("vyrobni_prikaz", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS023152")) { UserData = FuserData(), Reference = reference, MultiPanel = GetParametr("rozdelovatVP", "N") == "A" };
                form = new SelectForm(Sklad, Uzivatel, "VyberVyrobnichPrikazu", config);
            }

            if (form == null)
                form = _VyberOperaci();

            return form;
        }

        private SwiftForm _VyberOperaci()
        {
            SwiftForm form = null;

            // vyber vyrobnich prikazu
            string reference = "";
            if (WmsDoklad <= 0 && VybiratOperace(ref reference))
            {
                SelectForm.Config config = new SelectForm.Config("operace_vyrobniho_prikazu", SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage("GatWMS022750")) { UserData = FuserData(), Reference = reference, MultiPanel = GetParametr("rozdelovatVP", "N") == "D" };
                form = new SelectForm(Sklad, Uzivatel, "VyberOperaci", config);
            }

            if (form == null)
                form = _VyberVztahu1();

            return form;
        }

        private SwiftForm _VyberVztahu1()
        {
            SwiftForm form = null;

            // vyber vztahu1
            string reference = "";
            if (WmsDoklad <= 0 && VybiratVztah1(ref reference))
            {
                // The select code comes from vztah_1_select and the heading from the message code
                // held in vztah_1_doklad. The step is on whenever that parameter is non-empty.
                string sqlCode = GetParametr("vztah_1_select", "");

                // Cancelling this select ends the function only when vztah_1_povinny is "A".
                // Otherwise the flow continues to BeforeNewWmsDocument with Vztahy1 unchanged.
                SelectForm.Config config = new SelectForm.Config(sqlCode, SelectForm.ButtonsEnum.OkStorno, false, true, true, Message.GetMessage(GetParametr("vztah_1_doklad", ""))) { UserData = FuserData(), Reference = reference, MultiPanel = false };
                form = new SelectForm(Sklad, Uzivatel, "VyberVztahu1", config);
            }

            if (form == null)
                form = BeforeNewWmsDocument();

            return form;
        }

        /// <summary>
        /// Runs before document creation. Overrides may show a form, but CreateNewWmsDocument must
        /// be reached, directly or through this base, to continue.
        /// </summary>
        protected virtual SwiftForm BeforeNewWmsDocument()
        {
            return CreateNewWmsDocument();
        }

        /// <summary>
        /// Turns the header choices into a stored WMS document. It optionally reuses an existing
        /// one, retrieves or creates the record, fills and saves it, reads it back, then runs the
        /// AfterNewWmsDocument hook and the start prints.
        /// </summary>
        protected SwiftForm CreateNewWmsDocument()
        {
            SwiftForm form = null;

            // Reuse is tried only when DohledavatWmsDoklad allows it. A document found this way is
            // announced with GatWMS023153 and then treated like a chosen one.
            if (WmsDoklad == 0 && DohledavatWmsDoklad())
            {
                int doklad = DohledejNeboZalozDokladWms();
                if (doklad > 0)
                {
                    Message.Warning("GatWMS023153");
                    WmsDoklad = doklad;
                }
            }

            // The instance is disposed when the using block ends, so RefreshWmsDoklad copies its
            // values into the fields inside the block.
            using (WmsDokladInst dokladInst = (WmsDokladInst)Noris.Srv.NrsInstance.GetInstance(22264))
            {
                if (WmsDoklad > 0)
                {
                    dokladInst.Retrieve(WmsDoklad);
                }
                else
                {
                    // A new record gets its folder, a reset master row and the wms_funkce,
                    // operator and sklad relations before the form fields are filled in.
                    NewWmsDocument = true;

                    dokladInst.SetFolder(22163);
                    dokladInst.Reset();
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "wms_funkce", CisloFunkceWms);
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "operator", Uzivatel);
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "sklad", Sklad);
                }

                // Filling and saving run only when the instance reports Initialized. The record
                // number is then taken and the record retrieved again before RefreshWmsDoklad
                // reads it.
                if (dokladInst.Initialized)
                {
                    FillWmsDocument(dokladInst);

                    // Update is skipped when the instance reports no changes.
                    if (dokladInst.HasChanges)
                        dokladInst.Update();

                    WmsDoklad = dokladInst.RecordNumber;
                    dokladInst.Retrieve(WmsDoklad);
                }

                // Runs even when Initialized is false, so the fields always mirror the instance
                // afterwards.
                RefreshWmsDoklad(dokladInst);
            }

            // The hook receives whether the record is new; a null result continues with the start
            // prints.
            form = AfterNewWmsDocument(NewWmsDocument);
            if (form == null)
                form = _TiskPriZahajeni();

            return form;
        }

        /// <summary>
        /// Runs after creation or retrieval. Returning a form pauses the chain, and that form's
        /// come-back has to continue it.
        /// </summary>
        protected virtual SwiftForm AfterNewWmsDocument(bool newWmsDocument)
        {
            return null;
        }

        /// <summary>
        /// Prints the document right after creation when a template and a copy-count expression are
        /// configured. Retrieved documents never print here.
        /// </summary>
        private SwiftForm _TiskPriZahajeni()
        {
            SwiftForm form = null;

            if (WmsDoklad > 0)
            {
                if (NewWmsDocument)
                {
                    // dokument pri zahájení/založení - přímý tisk

                    int tiskSablona = Convert.ToInt32(GetParametr("sablona_wms_doklad_zahajeni", "0"));
                    // Both parameters are numbers held as text; Convert.ToInt32 throws on text
                    // that is not a number.
                    int tiskPocetKopii = Convert.ToInt32(GetParametr("vyraz_pocet_kopii_wms_doklad_zahajeni", "0"));

                    // The copy count comes from the "sql_vyraz" query run with the document and
                    // the expression number. The first column of its first row is the count, so 0
                    // or no rows skip printing.
                    if (tiskSablona > 0 && tiskPocetKopii > 0)
                    {
                        KeyValueList selDataExpParams = new KeyValueList(true);
                        selDataExpParams.Add("subjekt", WmsDoklad);
                        selDataExpParams.Add("vyraz", tiskPocetKopii);

                        var pocetKopiiDs = GetDataCwl.GetDatastore(Caller.Cowley, "sql_vyraz", selDataExpParams, null, null, out _);
                        if (pocetKopiiDs.RowCount() > 0)
                        {
                            int pocetKopii = pocetKopiiDs.GetItemInt32(0, 0, 0);
                            // For example, template 5 with a query result of 2 builds a TiskForm
                            // printing two copies of this one document.
                            if (pocetKopii > 0)
                            {
                                var print = new TiskForm(Sklad, Uzivatel, "TiskPriZahajeni", 22264, GetParametr("transformace_wms_doklad_zahajeni", ""), tiskSablona, GetParametr("tiskarna_wms_doklad_zahajeni", ""), "", pocetKopii, new Int32Array(new[] { WmsDoklad }), GetParametr("zobrazit_info_wms_doklad_zahajeni", "N") == "A", false);

                                // With direct printing the form is shown only when Tisk returns
                                // false; without it the form is always shown.
                                if (GetParametr("primy_tisk_wms_doklad_zahajeni", "N") == "A")
                                {
                                    if (!print.Tisk())
                                        form = print;
                                }
                                else
                                    form = print;
                            }
                        }
                    }
                }
            }

            if (form == null)
                form = _TiskNoveZasilky();

            return form;
        }

        /// <summary>
        /// Same print scheme for a newly requested Zasilka, driven by the *_nove_baleni parameters.
        /// This print is always returned as a form.
        /// </summary>
        private SwiftForm _TiskNoveZasilky()
        {
            SwiftForm form = null;

            if (WmsDoklad > 0 && NovaZasilka)
            {
                // dokument pri zahájení/založení - přímý tisk

                int tiskSablona = Convert.ToInt32(GetParametr("sablona_nove_baleni", "0"));
                int tiskPocetKopii = Convert.ToInt32(GetParametr("vyraz_pocet_kopii_nove_baleni", "0"));

                if (tiskSablona > 0 && tiskPocetKopii > 0)
                {
                    KeyValueList selDataExpParams = new KeyValueList(true);
                    selDataExpParams.Add("subjekt", WmsDoklad);
                    selDataExpParams.Add("vyraz", tiskPocetKopii);

                    var pocetKopiiDs = GetDataCwl.GetDatastore(Caller.Cowley, "sql_vyraz", selDataExpParams, null, null, out _);
                    if (pocetKopiiDs.RowCount() > 0)
                    {
                        int pocetKopii = pocetKopiiDs.GetItemInt32(0, 0, 0);
                        if (pocetKopii > 0)
                        {
                            form = new TiskForm(Sklad, Uzivatel, "TiskNoveZasilky", 22264, GetParametr("transformace_nove_baleni", ""), tiskSablona, GetParametr("tiskarna_nove_baleni", ""), "", pocetKopii, new Int32Array(new[] { WmsDoklad }), false, false);
                        }
                    }
                }
            }

            // End of the start chain: Finalizace runs and LoadNewFormAfter supplies the next form.
            // The "TiskNoveZasilky" come-back does the same, so whichever path is taken runs
            // Finalizace once.
            if (form == null)
            {
                Finalizace();
                form = LoadNewFormAfter();
            }

            return form;
        }

        /// <summary>
        /// Derived functions return their working form here; the base returns null.
        /// </summary>
        protected virtual SwiftForm LoadNewFormAfter()
        {
            return null;
        }

        /// <summary>
        /// The Vybirat hooks decide whether a header step is shown. The reference argument lets an
        /// override pass preset text to the select as its Reference.
        /// </summary>
        protected virtual bool VybiratZdrojovySklad(ref string reference)
        {
            return BratVsechnySklady;
        }

        /// <summary>
        /// Returning false keeps these steps out unless a derived function enables them.
        /// </summary>
        protected virtual bool VybiratPrepravniZarizeni(ref string reference)
        {
            return false;
        }

        protected virtual bool VybiratZdrojovouPozici(ref string reference)
        {
            return false;
        }

        protected virtual bool VybiratZdroj(ref string reference)
        {
            return false;
        }

        protected virtual bool VybiratCilovySklad(ref string reference)
        {
            return false;
        }

        protected virtual bool VybiratCilovouPozici(ref string reference)
        {
            return false;
        }

        /// <summary>
        /// An override can also ask for multiple selection and swap the query code used by
        /// _VyberPodkladu.
        /// </summary>
        protected virtual bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
        {
            return false;
        }

        protected virtual bool VybiratNakladovyOkruh(ref string reference)
        {
            return EvidovatNakladovyOkruh == "H";
        }

        protected virtual bool VybiratUtvar(ref string reference)
        {
            return EvidovatUtvar == "H";
        }

        protected virtual bool VybiratZakazku(ref string reference)
        {
            return EvidovatZakazku == "H";
        }

        protected virtual bool VybiratOrganizaci(ref string reference)
        {
            // Any value other than "N" shows the step; _VyberOrganizace then picks the list.
            return EvidovatOrganizaci != "N";
        }

        protected virtual bool VybiratVyrobniPrikazy(ref string reference)
        {
            return false;
        }

        protected virtual bool VybiratOperace(ref string reference)
        {
            return false;
        }

        /// <summary>
        /// The same parameter also supplies the heading's message code.
        /// </summary>
        protected virtual bool VybiratVztah1(ref string reference)
        {
            return GetParametr("vztah_1_doklad", "") != "";
        }

        /// <summary>
        /// "N" disables the choice. _SelectOsobaPrijemce reads "S" as bar code only, and
        /// CloseDialog_ComeBackEvent accepts a cancel only with "C".
        /// </summary>
        protected virtual bool VybiratOsobuPrijemce(ref string reference)
        {
            return GetParametr("osoba_prijemce", "N") != "N";
        }

        /// <summary>
        /// Any value other than "N" asks for a signature during closing.
        /// </summary>
        protected virtual bool PodepisovatPrijemce()
        {
            return GetParametr("podpis_prijemce", "N") != "N";
        }

        protected virtual bool ZadavatDatumOd()
        {
            return false;
        }

        protected virtual bool ZadavatDatumDo()
        {
            return false;
        }

        /// <summary>
        /// Out values are set so callers get defined values even when the step is off.
        /// </summary>
        protected virtual bool VybiratZasilku(ref string reference, out int prijemce, out int druhPrepravy, out bool nove)
        {
            prijemce = 0;
            druhPrepravy = 0;
            nove = false;
            return false;
        }

        protected virtual bool VybiratTransportniBaleni(ref string reference, out int prijemce, out string typBaleni, out bool nove)
        {
            prijemce = 0;
            typBaleni = "";
            nove = false;
            return false;
        }

        /// <summary>
        /// When true, CreateNewWmsDocument searches for an existing document with the same header
        /// values before creating one.
        /// </summary>
        protected virtual bool DohledavatWmsDoklad()
        {
            return false;
        }

        /// <summary>
        /// When true, a new entry matching an existing item on the document is added to it instead
        /// of creating another record.
        /// </summary>
        protected virtual bool NewEntryKumulovatPolozky()
        {
            return false;
        }

        /// <summary>
        /// Passed to FCreateVC; the base returns KontrolaStavuVC.Existuje.
        /// </summary>
        protected virtual KontrolaStavuVC NewEntryKontrolaStavuVc(FormTabPage tabPage)
        {
            return KontrolaStavuVC.Existuje;
        }

        /// <summary>
        /// First step of saving the current tab's entry. It checks the values, then takes the
        /// serial number path when a positive quantity comes with serial numbers, and the plain
        /// quantity path otherwise.
        /// </summary>
        protected SwiftForm NewEntryCreateStart(FormTabPage tabPage)
        {
            SwiftForm form = null;

            // Saving needs a document; without one GatWMS022662 is reported.
            if (WmsDoklad == 0)
                Message.Error(Message.GetMessage("GatWMS022662"));

            // The page checks its own box values before anything is read from them.
            tabPage.ZkontrolujHodnotyWms();

            // qwe is the entered quantity multiplied by PrepocetMj, and asd the serial number
            // text, which is empty when the page has no serial box. For example, "2" with
            // PrepocetMj 1 plus serial text takes the serial path.
            var qwe = tabPage.WmsRichBoxy[SwiftDimension.richBoxPocet].Text.ConvertToDecimal(0) * tabPage.ZIA.PrepocetMj;
            var asd = tabPage.RichBoxExists(SwiftDimension.richBoxVyrobniCislo) ? tabPage.WmsRichBoxy[SwiftDimension.richBoxVyrobniCislo].Text : "";
            // Stored so the "NewEntryVyrobniCisla" and "NewEntryParsePocet" come-backs can
            // continue with the same page.
            FlowValues.Reset("FormTabPage", tabPage);

            if (qwe > 0 && !string.IsNullOrEmpty(asd))
            {
                form = NewEntryVyrobniCisla(tabPage);
            }
            else
            {
                form = NewEntryParsePocet(tabPage);
            }

            return form;
        }

        /// <summary>
        /// Checks the collected serial numbers against the quantity and moves them into
        /// VyrobniCisla for saving, with no extra serials.
        /// </summary>
        protected void _NewEntryVyrobniCislaBase(FormTabPage tabPage)
        {
            if (tabPage.VyrobniCislaAll.Count == 0) Message.Error("GatWMS023154"); //Neni zadne vyrobni cislo

            decimal pocet = tabPage.ZIA.PrepocetMj * tabPage.WmsRichBoxy[SwiftDimension.richBoxPocet].Text.ConvertToDecimal(0);
            // The serial count must equal the quantity times PrepocetMj rounded up. "1.5" with
            // PrepocetMj 2 needs 3 serials, and "0.5" with PrepocetMj 1 needs 1.
            if (tabPage.VyrobniCislaAll.Count != (double)Math.Ceiling(pocet)) Message.Error("GatWMS023155", tabPage.VyrobniCislaAll.Count.ToString(), pocet.ToString());

            // New arrays are made, so VyrobniCisla does not share storage with VyrobniCislaAll.
            tabPage.VyrobniCislaNavic = new StringArray();
            tabPage.VyrobniCisla = new StringArray(tabPage.VyrobniCislaAll);
        }

        /// <summary>
        /// Override point between the serial check and saving. A returned form is resumed through
        /// the "NewEntryVyrobniCisla" come-back.
        /// </summary>
        protected virtual SwiftForm NewEntryVyrobniCisla(FormTabPage tabPage)
        {
            SwiftForm form = null;

            _NewEntryVyrobniCislaBase(tabPage);

            if (form == null)
                form = NewEntryCreateStop(tabPage);

            return form;
        }

        /// <summary>
        /// Sets the quantity without extras. For example, "3" with PrepocetMj 12 gives
        /// PocetJednotka 3 and Pocet 36.
        /// </summary>
        protected virtual SwiftForm NewEntryParsePocet(FormTabPage tabPage)
        {
            SwiftForm form = null;

            tabPage.PocetNavic = 0;
            tabPage.PocetJednotka = tabPage.WmsRichBoxy[SwiftDimension.richBoxPocet].Text.ConvertToDecimal(0);
            tabPage.Pocet = tabPage.PocetJednotka * tabPage.ZIA.PrepocetMj;

            if (form == null)
                form = NewEntryCreateStop(tabPage);

            return form;
        }

        /// <summary>
        /// Writes the current entry as one or more item records on WmsDoklad and hands their
        /// numbers to the post-save chain. Each optional dimension is copied only when its box
        /// exists on the page.
        /// </summary>
        protected virtual SwiftForm NewEntryCreateStop(FormTabPage tabPage)
        {
            SwiftForm form = null;

            // The item instance is disposed after the block, so every row is saved with Update
            // inside it.
            using (WmsPolozkaInst dokladInst = (WmsPolozkaInst)Noris.Srv.NrsInstance.GetInstance(22265, 22164))
            {
                bool kumulovat = false;

                // Accumulation is tried only for a new entry, not for an item opened for editing.
                if (tabPage.PolozkaWms == 0)
                    if (NewEntryKumulovatPolozky())
                    {
                        // A found item number turns the save into an update that adds the new
                        // quantity to the stored one.
                        tabPage.PolozkaWms = _KumulacePolozky(tabPage);
                        if (tabPage.PolozkaWms > 0)
                            kumulovat = true;
                    }

                // Existing items are retrieved and keep their document. New ones get a reset row
                // linked to WmsDoklad.
                if (tabPage.PolozkaWms > 0)
                    dokladInst.Retrieve(tabPage.PolozkaWms);
                else
                {
                    dokladInst.Reset();
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "wms_doklad", WmsDoklad);
                }

                // An empty TypPolozky leaves "typ" as it is.
                if (!string.IsNullOrEmpty(tabPage.TypPolozky))
                    dokladInst.Master.SetItem(0, "typ", tabPage.TypPolozky);

                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "zdroj", tabPage.ZIA.CisloSubjektu);
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "sklad", tabPage.SkladPolozka);

                if (tabPage.ZIA.MernaJednotka > 0)
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "merna_jednotka", tabPage.ZIA.MernaJednotka);

                // The position helpers are virtual, so derived functions can supply other
                // positions; 0 means none is written.
                int umisteni1 = NewEntryUmisteni1(tabPage, tabPage.TypPolozky);
                if (umisteni1 > 0)
                    dokladInst.Master.SetItem(0, "umisteni_1", umisteni1);

                int umisteni2 = NewEntryUmisteni2(tabPage, tabPage.TypPolozky);
                if (umisteni2 > 0)
                    dokladInst.Master.SetItem(0, "umisteni_2", umisteni2);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxObal))
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "baleni", tabPage.WmsRichBoxy[SwiftDimension.richBoxObal].Subject);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxVarianta))
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "varianta_zbozi", tabPage.WmsRichBoxy[SwiftDimension.richBoxVarianta].Subject);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxZakazka))
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "obchodni_pripad", tabPage.WmsRichBoxy[SwiftDimension.richBoxZakazka].Subject);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxUtvar))
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "utvar", tabPage.WmsRichBoxy[SwiftDimension.richBoxUtvar].Subject);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxNakladovyOkruh))
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "nakladovy_okruh", tabPage.WmsRichBoxy[SwiftDimension.richBoxNakladovyOkruh].Subject);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxJakost))
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "jakost", tabPage.WmsRichBoxy[SwiftDimension.richBoxJakost].Subject);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxUzId1))
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "uz_id1", tabPage.WmsRichBoxy[SwiftDimension.richBoxUzId1].Subject);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxvyrobniPrikaz))
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "vyrobni_prikaz", tabPage.WmsRichBoxy[SwiftDimension.richBoxvyrobniPrikaz].Subject);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxOperaceVyrobnihoPrikazu))
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "operace_vp", tabPage.WmsRichBoxy[SwiftDimension.richBoxOperaceVyrobnihoPrikazu].Subject);

                // The batch text is stored, and the batch relation is set too when the box has a
                // positive subject.
                string sarze = string.Empty;
                if (tabPage.RichBoxExists(SwiftDimension.richBoxSarze))
                {
                    sarze = tabPage.WmsRichBoxy[SwiftDimension.richBoxSarze].Text;
                    if (!string.IsNullOrEmpty(sarze))
                    {
                        dokladInst.Master.SetItem(0, "vyrobni_sarze", sarze);
                        if (tabPage.WmsRichBoxy[SwiftDimension.richBoxSarze].Subject > 0)
                            dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "vyrobni_sarze_rel", tabPage.WmsRichBoxy[SwiftDimension.richBoxSarze].Subject);
                    }
                }

                if (tabPage.RichBoxExists(SwiftDimension.richBoxPodklad))
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "podklad", tabPage.WmsRichBoxy[SwiftDimension.richBoxPodklad].Subject);

                // CisloObjektu goes into podklad_polozka only when positive.
                if (tabPage.CisloObjektu > 0)
                    dokladInst.Master.SetItem(0, "podklad_polozka", tabPage.CisloObjektu);

                if (tabPage.ZIA.KatalogoveCislo > 0)
                    dokladInst.Master.SetItem(0, "katalogove_cislo", tabPage.ZIA.KatalogoveCislo);

                if (tabPage.ZIA.Baleni > 0)
                    dokladInst.Master.SetItem(0, "baleni", tabPage.ZIA.Baleni);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxUzId2))
                    dokladInst.Master.SetItem(0, "uz_id2", tabPage.WmsRichBoxy[SwiftDimension.richBoxUzId2].Text);

                if (tabPage.RichBoxExists(SwiftDimension.richBoxString1))
                {
                    dokladInst.Master.SetItem(0, "string_1", tabPage.WmsRichBoxy[SwiftDimension.richBoxString1].Text);
                    // A non-zero subject behind the string box is stored as integer_1 next to the
                    // text. The same holds for string 2.
                    if (tabPage.WmsRichBoxy[SwiftDimension.richBoxString1].Subject != 0)
                        dokladInst.Master.SetItem(0, "integer_1", tabPage.WmsRichBoxy[SwiftDimension.richBoxString1].Subject);
                }

                if (tabPage.RichBoxExists(SwiftDimension.richBoxString2))
                {
                    dokladInst.Master.SetItem(0, "string_2", tabPage.WmsRichBoxy[SwiftDimension.richBoxString2].Text);
                    if (tabPage.WmsRichBoxy[SwiftDimension.richBoxString2].Subject != 0)
                        dokladInst.Master.SetItem(0, "integer_2", tabPage.WmsRichBoxy[SwiftDimension.richBoxString2].Subject);
                }

                // Dates and prices are converted from the box text with the ConvertToDateTime and
                // ConvertToDecimal helpers.
                if (tabPage.RichBoxExists(SwiftDimension.richBoxExpirace))
                    dokladInst.Master.SetItem(0, "exspirace", tabPage.WmsRichBoxy[SwiftDimension.richBoxExpirace].Text.ConvertToDateTime());

                if (tabPage.RichBoxExists(SwiftDimension.richBoxDatumVyroby))
                    dokladInst.Master.SetItem(0, "datum_vyroby", tabPage.WmsRichBoxy[SwiftDimension.richBoxDatumVyroby].Text.ConvertToDateTime());

                if (tabPage.RichBoxExists(SwiftDimension.richBoxcenaJedn))
                    dokladInst.Master.SetItem(0, "cena_jedn", tabPage.WmsRichBoxy[SwiftDimension.richBoxcenaJedn].Text.ConvertToDecimal());

                if (GetParametr("zohlednovat_delitele", "N") == "A")
                    KontrolujDelitelnost();

                // Collects the record number of every saved row in save order; the post-save steps
                // start from its first entry.
                var polozky = new Int32Array();

                // The first row reuses the prepared record. Each later one is made with Duplicate
                // before its own keys and quantities are set and saved.
                bool firstRecord = true;

                // Serial-numbered entries are saved as one record per serial number.
                if ((tabPage.VyrobniCisla.Count + tabPage.VyrobniCislaNavic.Count) > 0)
                {
                    int vyrobniCisloIndex = 0;

                    int vyrobniCisloIndexNavic = 0;

                    // Without underlying items, a single entry is made under the current
                    // podklad_polozka that counts all regular and extra serials.
                    if (tabPage.UnderlyingItems.Count == 0)
                        tabPage.UnderlyingItems.Add(dokladInst.Master.GetItemInt32(0, "podklad_polozka", 0), new ItemPocet(tabPage.VyrobniCisla.Count, tabPage.VyrobniCislaNavic.Count));

                    // The two serial indexes run on across all keys, so the Pocet and PocetNavic
                    // totals in UnderlyingItems have to match the lengths of the two serial lists.
                    foreach (int key in tabPage.UnderlyingItems.Keys)
                    {
                        int pocet = (int)tabPage.UnderlyingItems[key].Pocet;
                        int pocetNavic = (int)tabPage.UnderlyingItems[key].PocetNavic;

                        for (int i = 0; i < pocet; i++)
                        {
                            string vyrobniCislo = tabPage.VyrobniCisla[vyrobniCisloIndex];
                            vyrobniCisloIndex++;

                            if (!firstRecord)
                                dokladInst.Duplicate();

                            firstRecord = false;

                            dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "podklad_polozka", key);
                            // Each regular serial gets quantity 1 and extra quantity 0. For
                            // example, 3 serials and 1 extra under one key give four records:
                            // three with pocet 1 and one with pocet_navic 1.
                            dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "pocet", 1m);
                            dokladInst.Master.SetItem(0, "pocet_navic", 0);
                            dokladInst.Master.SetItem(0, "vyrobni_cislo", vyrobniCislo);
                            dokladInst.Update();
                            polozky.Add(dokladInst.RecordNumber);
                        }

                        for (int i = 0; i < pocetNavic; i++)
                        {
                            string vyrobniCislo = tabPage.VyrobniCislaNavic[vyrobniCisloIndexNavic];
                            vyrobniCisloIndexNavic++;

                            if (!firstRecord)
                                dokladInst.Duplicate();

                            firstRecord = false;

                            dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "podklad_polozka", key);
                            dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "pocet", 0m);
                            dokladInst.Master.SetItem(0, "pocet_navic", 1m);
                            dokladInst.Master.SetItem(0, "vyrobni_cislo", vyrobniCislo);
                            dokladInst.Update();
                            polozky.Add(dokladInst.RecordNumber);
                        }
                    }
                }
                else
                {
                    // Without serials, a single entry carries the whole Pocet and PocetNavic under
                    // the current podklad_polozka.
                    if (tabPage.UnderlyingItems.Count == 0)
                        tabPage.UnderlyingItems.Add(dokladInst.Master.GetItemInt32(0, "podklad_polozka", 0), new ItemPocet(tabPage.Pocet.GetValueOrDefault(), tabPage.PocetNavic.GetValueOrDefault()));

                    foreach (int key in tabPage.UnderlyingItems.Keys)
                    {
                        if (!firstRecord)
                            dokladInst.Duplicate();

                        firstRecord = false;
                        dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "podklad_polozka", key);
                        // When accumulating, the stored quantity is added, so an existing 5 plus a
                        // new 3 gives 8.
                        dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "pocet", tabPage.UnderlyingItems[key].Pocet + (kumulovat ? dokladInst.Master.GetItemDecimal(0, "pocet", 0) : 0));
                        dokladInst.Master.SetItem(0, "pocet_navic", tabPage.UnderlyingItems[key].PocetNavic);
                        dokladInst.Update();
                        polozky.Add(dokladInst.RecordNumber);
                    }
                }

                // By default this resets the tab page for the next entry; the saved record numbers
                // are already in polozky.
                NewEntryCreateAfter(tabPage);

                // After saving from another tab, the tab remembered on tab_changed is selected
                // again.
                if (CallingTabPage != null && CallingTabPage != tabPage)
                    VyberTabPage(CallingTabPage);

                form = FunkcePolozkaPoUlozeni(tabPage, polozky);
            }

            return form;
        }

        /// <summary>
        /// Optionally runs a configured WMS function on the first saved item, then continues with
        /// item printing. This needs a positive funkce_polozka, funkce_polozka_po_ulozeni "A" and a
        /// positive funkce_polozka_vyraz whose result for the item is positive.
        /// </summary>
        protected virtual SwiftForm FunkcePolozkaPoUlozeni(FormTabPage tabPage, Int32Array polozky)
        {
            SwiftForm form = null;

            int funkce = Convert.ToInt32(GetParametr("funkce_polozka", "0"));

            // polozky is filled in save order, so this is the first record saved.
            int polozka = polozky[0];

            if (funkce > 0 && GetParametr("funkce_polozka_po_ulozeni", "N") == "A")
            {
                // výraz, podle kterého se řídí jestli se nabídne funkce po uložení položky
                int vyraz = Convert.ToInt32(GetParametr("funkce_polozka_vyraz", "0"));
                if (vyraz > 0)
                {
                    // The expression result for the item is read with SqlSelect.GetInt32, and a
                    // positive value lets the function run.
                    var vypis = SqlVyrazInst.GetBoolForSubject(vyraz, polozka);
                    int select = SqlSelect.GetInt32(vypis, 0);

                    if (select > 0)
                    {
                        Int32Array subjekty = new Int32Array(new[] { polozka });

                        // Transformace, která může provedenou mij transformaci
                        string transformace = GetParametr("funkce_polozka_transformace", "");
                        // With a transformation definition, the RecordsTransformation run's
                        // ResultSet, with duplicates removed, becomes the subjects. An empty
                        // result raises GatWMS022443.
                        if (!string.IsNullOrWhiteSpace(transformace))
                        {
                            using (Noris.Srv.INrsCowley transformation = NrsCowley.GetCowley(1271, "RecordsTransformation"))
                            {

                                transformation.UserData.Add("TransformDefinition", transformace);

                                transformation.Initialize(polozka, this);
                                transformation.ParamsOK = true;

                                transformation.Run();

                                if (transformation.ResultSet.Count > 0)
                                {
                                    subjekty = transformation.ResultSet;
                                    subjekty.RemoveDuplicity();
                                }
                                else
                                {
                                    Message.Error("GatWMS022443");
                                }
                            }
                        }

                        // The context is built for the function's base type, then its subject is
                        // set to the first subject.
                        int baseFce = Stores.WmsFunkce.GetInfo(funkce).BaseFce;
                        var kontext = new Dictionary<KontextKeys, object>();

                        NastavKontext((WMSFunkce)baseFce, ref kontext, null);
                        kontext.Reset(KontextKeys.HT_KEY_SUBJECT, subjekty[0]);
                        

                        // The started function returns with the flow key "FunkcePolozka". The page
                        // and items are kept in FlowValues so that come-back can go on to
                        // printing.
                        form = FModul.RunWmsFunction(funkce, Sklad, Uzivatel, Modul, kontext, "FunkcePolozka");

                        FlowValues.Reset("tabPage", tabPage);
                        FlowValues.Reset("polozky", polozky);
                    }
                }
            }

            if (form == null)
                form = TiskPolozkyPoUlozeni(tabPage, polozky);

            return form;
        }

        /// <summary>
        /// Prints the saved items when sablona_wms_polozka is set and formular_wms_polozka is "A",
        /// its default, then continues with OnlineInventura for the first item.
        /// </summary>
        protected virtual SwiftForm TiskPolozkyPoUlozeni(FormTabPage tabPage, Int32Array polozky)
        {
            SwiftForm form = null;

            string tiskPolozkySablona = GetParametr("sablona_wms_polozka", "");
            string tiskzakladPrikaz = GetParametr("formular_wms_polozka", "A");

            if (!string.IsNullOrEmpty(tiskPolozkySablona) && tiskzakladPrikaz == "A")
            {
                // Saved so the "TiskPolozkyPoUlozeni" come-back knows which item to continue with.
                FlowValues.Reset("wmsPolozka", polozky[0]);
                form = TiskPolozky("TiskPolozkyPoUlozeni", polozky, 0);
            }

            // TiskPolozky returns null when no copies are wanted, and the chain then goes on at
            // once.
            if (form == null)
                form = OnlineInventura(polozky[0]);

            return form;
        }

        /// <summary>
        /// After saving an item, may start the function named in online_inventura for the item's
        /// goods and position. When nothing is shown, _SchovaniKardexPolice runs.
        /// </summary>
        protected SwiftForm OnlineInventura(int polozka)
        {
            SwiftForm form = null;

            // Zobrazeni funkce inventurni vypocet
            if (Stores.WmsConfig.Current.online_inventura == "A")
            {
                // StdFce is the function that runs, and BaseFce how it runs.
                int funkce = Convert.ToInt32(GetParametr("online_inventura", "0"));

                int jakaFunkce = Stores.WmsFunkce.GetInfo(funkce).StdFce; // kterou funkci chceme pustit

                int jakoBazova = Stores.WmsFunkce.GetInfo(funkce).BaseFce;// jak chceme funkci pustit

                // Only a function whose base type is InfoZbozi is started here.
                if (funkce > 0 && jakoBazova == (int)WMSFunkce.InfoZbozi)
                {
                    // Goods and position come from the saved item's zdroj and umisteni_1, and both
                    // must be positive.
                    int zbozi = SqlSelect.GetAttributeInt32((int)ClsEnum.wmsPolozka, polozka, "zdroj");
                    int misto = SqlSelect.GetAttributeInt32((int)ClsEnum.wmsPolozka, polozka, "umisteni_1");

                    if (zbozi > 0 && misto > 0)
                    {
                        KeyValueList p = FuserData();
                        p.Reset("misto", misto);
                        p.Reset("zdroj", zbozi);

                        // The "inventurni_mnozstvi" query gets misto and zdroj on top of
                        // FuserData. It must return exactly one row; otherwise GatWMS023157 is
                        // shown and nothing starts.
                        var inventurniMnozstviDS = GetDataCwl.GetDatastore(Caller.Cowley, "inventurni_mnozstvi", p, null, null, out _);

                        if (inventurniMnozstviDS.RowCount() != 1)
                            Message.Warning("GatWMS023157");
                        else
                        {
                            decimal mnozstvi = inventurniMnozstviDS.GetItemDecimal(0, "pocet_odb", 0);

                            string typVydej = inventurniMnozstviDS.GetItemString(0, "wms_typ", "");

                            // Starts only when inventurni_mez is greater than pocet_odb and
                            // wms_typ is "R" or "V". For example, a limit of 10 with pocet_odb 4
                            // and type "V" starts it.
                            if (Stores.WmsConfig.Current.inventurni_mez > mnozstvi && (typVydej == "R" || typVydej == "V"))
                            {
                                p = FuserData();
                                p.Reset("modul", Modul);

                                var menu = FModul.MenuDatastore(Caller.Cowley, p);

                                // The function must also appear in the module's menu with
                                // zobrazit_na_sklade "A"; otherwise a warning names it and nothing
                                // starts.
                                if (menu.FindRow("funkce=" + funkce + " and zobrazit_na_sklade='A'") < 0)
                                    Message.Warning("GatWMS023158", SqlSelect.GetName(funkce));
                                else
                                {
                                    // The run gets no in-progress offer, the OnlineInventura flag,
                                    // the position and the goods. Its come-back uses the item kept
                                    // in FlowValues.
                                    var kontext = new Dictionary<KontextKeys, object>();
                                    kontext.Reset(KontextKeys.NabizetRozpracovaneDoklady, false);
                                    kontext.Reset(KontextKeys.OnlineInventura, true);
                                    kontext.Reset(KontextKeys.Pozice, misto);
                                    kontext.Reset(KontextKeys.Zbozi, zbozi);


                                    FlowValues.Reset("wmsPolozka", polozka);
                                    form = FModul.RunWmsFunction(jakaFunkce, funkce, Sklad, Uzivatel, Modul, kontext, "OnlineInventura");

                                    // Gives the started form its own background color.
                                    form.BgColor = Color.FromArgb(153, 204, 255);
                                }
                            }
                        }
                    }
                }
            }

            // Runs only when no form is shown; otherwise the "OnlineInventura" come-back calls it
            // after the form returns.
            if (form == null)
                _SchovaniKardexPolice(polozka);

            return form;
        }

        /// <summary>
        /// Skrývání visakci v Kardex zóně
        /// </summary>
        /// <param name="polozka"></param>
        private void _SchovaniKardexPolice(int polozka)
        {
            // Any exception in this check becomes the GatWMS023319 warning with the exception
            // text, so the saving flow goes on.
            try
            {
                if (Kardex.SkryvatPolice())
                {
                    // Reads the item's warehouse, type, position and document together with the
                    // document's WMS function, by joining the item to its document.
                    string sql = "select p.sklad, p.typ, d.wms_funkce, p.umisteni_1, p.wms_doklad \r\n" +
                        "from lcs.wms_polozka_22 p\r\n" +
                        "join lcs.wms_doklad_22 d on p.wms_doklad = d.cislo_nonsubjektu\r\n" +
                        "where p.cislo_nonsubjektu = " + Format.ToSql(polozka);

                    var ukol = SqlSelect.RetrieveDatastore(sql);

                    int funkce = ukol.GetItemInt32(0, "wms_funkce");

                    /*
                     vybiramani / rozpracovany vydej/presun
                     vychystavani / rozpracovany vydej/presun */
                    int baseFce = Stores.WmsFunkce.GetInfo(funkce).BaseFce;
                    string typ = ukol.GetItemString(0, "typ");
                    // && binds tighter than ||. The check continues for
                    // RozpracovaneVydejVychystavani items of type "T" or "N", or for
                    // RozpracovanePrechozi items of type "Z".
                    if (baseFce == (int)WMSFunkce.RozpracovaneVydejVychystavani && (typ == "T" || typ == "N") || baseFce == (int)WMSFunkce.RozpracovanePrechozi && typ == "Z")
                    {
                        int sklad = ukol.GetItemInt32(0, "sklad");
                        if (Kardex.JeSkladKardex(sklad))
                        {
                            int pozice = ukol.GetItemInt32(0, "umisteni_1", 0);
                            if (Kardex.JePoziceKardex(pozice))
                            {
                                int doklad = ukol.GetItemInt32(0, "wms_doklad");
                                // Kardex.SchovaniPolice is called only when DalsiKardexPozice
                                // returns 0 or less for this document and position.
                                int dalsiPozice = Kardex.DalsiKardexPozice(doklad, pozice);

                                if (!(dalsiPozice > 0))
                                {
                                    Kardex.SchovaniPolice(pozice);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Message.Warning("GatWMS023319", ex.ToString());
            }
        }

        /// <summary>
        /// Runs after the item records are saved and before the post-save chain. The base clears
        /// the page through ResetFormTabPage.
        /// </summary>
        protected virtual void NewEntryCreateAfter(FormTabPage tabPage)
        {
            ResetFormTabPage(tabPage);
        }

        /// <summary>
        /// Searches the document for an item with the same goods, warehouse, positions and
        /// dimensions. It returns that item's number, or 0 so a new item is created.
        /// </summary>
        private int _KumulacePolozky(FormTabPage tabPage)
        {
            int polozkaWms = 0;

            var p = FuserData();
            p.Reset("zdroj", tabPage.ZIA.CisloSubjektu);
            p.Reset("sklad", tabPage.SkladPolozka);
            // Object and price are always passed as 0, and absent boxes are passed as subject 0.
            p.Reset("objekt", 0);
            p.Reset("umisteni1", NewEntryUmisteni1(tabPage, tabPage.TypPolozky));
            p.Reset("umisteni2", NewEntryUmisteni2(tabPage, tabPage.TypPolozky));
            p.Reset("varianta", tabPage.RichBoxExists(SwiftDimension.richBoxVarianta) ? tabPage.WmsRichBoxy[SwiftDimension.richBoxVarianta].Subject : 0);
            p.Reset("obchodni_pripad", tabPage.RichBoxExists(SwiftDimension.richBoxZakazka) ? tabPage.WmsRichBoxy[SwiftDimension.richBoxZakazka].Subject : 0);
            p.Reset("utvar", tabPage.RichBoxExists(SwiftDimension.richBoxUtvar) ? tabPage.WmsRichBoxy[SwiftDimension.richBoxUtvar].Subject : 0);
            p.Reset("nakladovy_okruh", tabPage.RichBoxExists(SwiftDimension.richBoxNakladovyOkruh) ? tabPage.WmsRichBoxy[SwiftDimension.richBoxNakladovyOkruh].Subject : 0);
            p.Reset("baleni", tabPage.RichBoxExists(SwiftDimension.richBoxObal) ? tabPage.WmsRichBoxy[SwiftDimension.richBoxObal].Subject : 0);
            p.Reset("jakost", tabPage.RichBoxExists(SwiftDimension.richBoxJakost) ? tabPage.WmsRichBoxy[SwiftDimension.richBoxJakost].Subject : 0);
            p.Reset("uz_id1", tabPage.RichBoxExists(SwiftDimension.richBoxUzId1) ? tabPage.WmsRichBoxy[SwiftDimension.richBoxUzId1].Subject : 0);
            p.Reset("cena_jedn", 0);

            // Text dimensions are added only when filled, so the query sees no key for an empty
            // box.
            if (tabPage.RichBoxExists(SwiftDimension.richBoxExpirace) && !string.IsNullOrEmpty(tabPage.WmsRichBoxy[SwiftDimension.richBoxExpirace].Text))
                p.Reset("exspirace", tabPage.WmsRichBoxy[SwiftDimension.richBoxExpirace].Text.ConvertToDateTime());

            if (tabPage.RichBoxExists(SwiftDimension.richBoxUzId2) && !string.IsNullOrEmpty(tabPage.WmsRichBoxy[SwiftDimension.richBoxUzId2].Text))
                p.Reset("uz_id2", tabPage.WmsRichBoxy[SwiftDimension.richBoxUzId2].Text);

            if (tabPage.RichBoxExists(SwiftDimension.richBoxVyrobniCislo) && !string.IsNullOrEmpty(tabPage.WmsRichBoxy[SwiftDimension.richBoxVyrobniCislo].Text))
                p.Reset("vyrobni_cislo", tabPage.WmsRichBoxy[SwiftDimension.richBoxVyrobniCislo].Text);

            if (tabPage.RichBoxExists(SwiftDimension.richBoxSarze) && !string.IsNullOrEmpty(tabPage.WmsRichBoxy[SwiftDimension.richBoxSarze].Text))
                p.Reset("sarze", tabPage.WmsRichBoxy[SwiftDimension.richBoxSarze].Text);

            if (tabPage.RichBoxExists(SwiftDimension.richBoxString1) && !string.IsNullOrEmpty(tabPage.WmsRichBoxy[SwiftDimension.richBoxString1].Text))
                p.Reset("string_1", tabPage.WmsRichBoxy[SwiftDimension.richBoxString1].Text);

            if (tabPage.RichBoxExists(SwiftDimension.richBoxString2) && !string.IsNullOrEmpty(tabPage.WmsRichBoxy[SwiftDimension.richBoxString2].Text))
                p.Reset("string_2", tabPage.WmsRichBoxy[SwiftDimension.richBoxString2].Text);

            var kumulDS = GetDataCwl.GetDatastore(Caller.Cowley, "kumulace", p, null, null, out _);

            // Only a single match is used; no match or several matches give 0 and a new record.
            if (kumulDS.RowCount() == 1)
                polozkaWms = kumulDS.GetItemInt32(0, 0, 0);

            return polozkaWms;
        }

        public void KontrolujDelitelnost()
        {
        }

        /// <summary>
        /// Returns the subject of the position 1 box, or 0 when the page has none. typ is not read
        /// here but is passed to overrides.
        /// </summary>
        protected virtual int NewEntryUmisteni1(FormTabPage tabPage, string typ)
        {
            if (tabPage.WmsRichBoxy.TryGetValue(SwiftDimension.richBoxUmisteni1, out RichBox ps))
                return ps.Subject;
            return 0;
        }

        protected virtual int NewEntryUmisteni2(FormTabPage tabPage, string typ)
        {
            if (tabPage.WmsRichBoxy.TryGetValue(SwiftDimension.richBoxUmisteni2, out RichBox ps))
                return ps.Subject;
            return 0;
        }

        /// <summary>
        /// User data given to the queries and selects of this class: the base keys plus wms_doklad
        /// always, podklad only when Podklad is set and sklad2 only when positive.
        /// </summary>
        public override KeyValueList FuserData()
        {
            KeyValueList fUserData = base.FuserData();

            fUserData.Reset("wms_doklad", WmsDoklad);

            if (DokladSPodkladem)
                fUserData.Reset("podklad", Podklad);

            if (Sklad2 > 0)
                fUserData.Reset("sklad2", Sklad2);

            return fUserData;
        }

        /// <summary>
        /// With a Podklad, the title is prefixed by its reference in parentheses, looked up on each
        /// read. The setter keeps only the plain title.
        /// </summary>
        public override string Title { get => Podklad > 0 ? $"({SqlSelect.GetReference(Podklad)}) {_title}" : _title; set => _title = value; }

        /// <summary>
        /// Decides whether Inicializace offers in-progress documents.
        /// </summary>
        protected virtual bool HledatRozpracovane()
        {
            return true;
        }

        /// <summary>
        /// Decides whether the restart after "Ukoncit&amp;Dalsi" offers in-progress documents. It
        /// is false by default, so the next document starts with the header chain.
        /// </summary>
        protected virtual bool HledatDalsiRozpracovane()
        {
            return false;
        }

        /// <summary>
        /// Returns the selected tab. It raises GatWMS023159 without a tab control and GatWMS023160
        /// when the selected page is not exactly a FormTabPage.
        /// </summary>
        protected FormTabPage GetFormTabPage()
        {
            if (TabControl == null)
                Message.Error("GatWMS023159");

            Control control = TabControl.Controls[TabControl.SelectedIndex];

            // The type check is exact, so a class derived from FormTabPage is rejected.
            if (control.GetType() != typeof(FormTabPage))
                Message.Error("GatWMS023160");

            return (FormTabPage)control;
        }

        /// <summary>
        /// Handles closing with optional direct realization, scanned codes, changed or pinned rich
        /// boxes, tab changes and the two end buttons. Other events go to the base.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (udalost)
            {
                case SwiftEvent.form_closed:

                    // Closing always marks the function closed; newForm decides what is shown
                    // instead.
                    closed = true;

                    SwiftForm closeDialog = GetCloseDialog();

                    // Closing without the dialog's question happens only with ukoncit_bez_dotazu
                    // "A" and when JeVseSplneno agrees. Otherwise the close dialog is shown.
                    if (GetParametr("ukoncit_bez_dotazu", "N") == "A" && JeVseSplneno())
                    {
                        KeyValueList p = FuserData();

                        // Whether the document has items decides between finishing it and offering
                        // to cancel it.
                        var polozkyDS = GetDataCwl.GetDatastore(Caller.Cowley, "polozek_na_dokladu", p, null, null, out _);

                        if (polozkyDS.RowCount() > 0)
                        {
                            bool showRealize = false;

                            // ShowDalsiOnClosing is checked before ShowUkoncitOnClosing, so
                            // "Ukoncit&Dalsi" is preset when both hold.
                            if (ShowDalsiOnClosing())
                            {
                                closeDialog.FlowParams.Reset("answer", "Ukoncit&Dalsi");
                                showRealize = true;
                            }
                            else if (ShowUkoncitOnClosing())
                            {
                                closeDialog.FlowParams.Reset("answer", "Ukoncit");
                                showRealize = true;
                            }

                            if (showRealize)
                            {
                                // Realization starts at once and its first form becomes the close
                                // dialog's child. "RealizaceUkonceni" is reported in the output.
                                closeDialog.ChildForm = Realizace(true);
                                outputParams.Reset("RealizaceUkonceni", true);

                                // With no child form and ShowDalsiOnClosing true, a document in
                                // state "R" restarts the function for the next document. Otherwise
                                // newForm stays null.
                                if (closeDialog.ChildForm != null)
                                    newForm = closeDialog;

                                else if (ShowDalsiOnClosing() && "R" == SqlSelect.GetAttributeString((int)ClsEnum.wmsDoklad, WmsDoklad, "Stav"))
                                {
                                    Reset();
                                    newForm = Rozpracovane(HledatDalsiRozpracovane());
                                }

                            }
                            else
                                newForm = closeDialog;
                        }
                        else
                        {
                            // A document without items gets "Stornovat" preset and the cancel
                            // question as the child, when ShowStornoOnClosing holds.
                            if (ShowStornoOnClosing())
                            {
                                closeDialog.FlowParams.Reset("answer", "Stornovat");
                                closeDialog.ChildForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022803"), "Stornovat", false);
                            }
                            newForm = closeDialog;
                        }
                    }
                    else
                        newForm = closeDialog;

                    break;

                case SwiftEvent.code_scanned:
                    // Scans are handled here only on a FormTabPage; on other pages the base
                    // handles them.
                    FormTabPage tabPage = (TabControl.Controls[TabControl.SelectedIndex]) as FormTabPage;

                    if (tabPage != null)
                    {
                        Swift.RichBox rb = FocusedObject as RichBox;

                        if (rb != null)
                        {
                            // A scan into the quantity box is refused while
                            // povolit_skenovani_monzstvi is "N", its default.
                            if (rb.Key == SwiftDimension.richBoxPocet && GetParametr("povolit_skenovani_monzstvi", "N") == "N")
                                Message.ErrorWithContext(22257, 0, CisloFunkceWms, "GatWMS023389");

                            string codeValue = inputParams.GetItemString(0, "code_value", "");
                            string codeType = inputParams.GetItemString(0, "code_type", "");

                            // Kept so browse come-backs after validation know which page and box
                            // to fill.
                            FlowValues.Reset("FormTabPage", tabPage);
                            FlowValues.Reset("WmsRichBox", rb);

                            // The scanned code type is passed as codeType, so RichBoxValidating
                            // parses the bar code into parts.
                            newForm = RichBoxValidating(rb, tabPage, codeValue, codeType);
                        }
                        else
                            Message.Warning("GatWMS023302");
                    }
                    else
                        base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);

                    break;

                case SwiftEvent.rb_changed:

                    RichBox rb1 = (RichBox)dic[objectId];
                    FormTabPage ftp1 = GetFormTabPage();

                    FlowValues.Reset("FormTabPage", ftp1);
                    FlowValues.Reset("WmsRichBox", rb1);

                    // Musime rozlisit vstupy_pozice a vystupy_pozice
                    switch (rb1.Key)
                    {
                        case SwiftDimension.richBoxUmisteni1:
                            // A position box emptied while its note carries "[KARDEX]" calls up
                            // the Kardex position instead of validating empty text.
                            if (string.IsNullOrEmpty(rb1.Text) && rb1.Note != null && rb1.Note.Contains("[KARDEX]"))
                                newForm = _PrivolejPozici(rb1, ftp1);
                            else
                                newForm = RichBoxValidating(rb1, ftp1, rb1.Text, "SetFromKeyboard");
                            break;
                        case SwiftDimension.richBoxUmisteni2:
                            if (string.IsNullOrEmpty(rb1.Text) && rb1.Note != null && rb1.Note.Contains("[KARDEX]"))
                                newForm = _PrivolejPozici(rb1, ftp1);
                            else
                                newForm = RichBoxValidating(rb1, ftp1, rb1.Text, "SetFromKeyboard");
                            break;
                        default:
                            newForm = RichBoxValidating(rb1, ftp1, rb1.Text, "SetFromKeyboard");
                            break;
                    }
                    break;

                case SwiftEvent.rb_pin_changed:

                    FormTabPage ftp2 = (TabControl.Controls[TabControl.SelectedIndex]) as FormTabPage;
                    RichBox rb2 = dic[objectId] as RichBox;

                    if (ftp2 != null && rb2 != null)
                    {
                        // Pinning moves focus to the first invalid box after this one; unpinning
                        // leaves focus on it.
                        rb2.Pinned = !rb2.Pinned;

                        if (rb2.Pinned)
                            FocusToFirstNonValid(ftp2, rb2);
                        else
                            FocusedObject = rb2;
                    }
                    break;

                case SwiftEvent.tab_changed:

                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);

                    // Remembered so NewEntryCreateStop can return to this tab after saving from
                    // another one.
                    CallingTabPage = (TabControl.Controls[TabControl.SelectedIndex]) as TabPage;

                    break;

                case SwiftEvent.button_clicked:

                    switch (objectId)
                    {
                        case "BUT_Ukoncit":

                            closed = true;

                            SwiftForm newFormUkonceni = GetCloseDialog();
                            newFormUkonceni.FlowParams.Reset("answer", "Ukoncit");
                            // Realization starts at once and its first form becomes the close
                            // dialog's child. The dialog is shown only when such a form exists.
                            newFormUkonceni.ChildForm = Realizace(true);
                            outputParams.Reset("RealizaceUkonceni", true);
                            if (newFormUkonceni.ChildForm != null)
                                newForm = newFormUkonceni;
                            break;

                        case "BUT_Ukoncit&Dalsi":

                            closed = true;

                            SwiftForm newFormUkonceniDalsi = GetCloseDialog();
                            newFormUkonceniDalsi.FlowParams.Reset("answer", "Ukoncit&Dalsi");
                            newFormUkonceniDalsi.ChildForm = Realizace(true);
                            outputParams.Reset("RealizaceUkonceni", true);

                            // When realization needs no form and the document is in state "R", the
                            // function resets and starts again for the next document.
                            if (newFormUkonceniDalsi.ChildForm != null)
                                newForm = newFormUkonceniDalsi;

                            else if ("R" == SqlSelect.GetAttributeString((int)ClsEnum.wmsDoklad, WmsDoklad, "Stav"))
                            {
                                Reset();
                                newForm = Rozpracovane(HledatDalsiRozpracovane());
                            }

                            break;

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }

                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// Resumes the flows after a dialog returns, matched by flow key. For header steps a cancel
        /// closes the function, and any other answer is stored in its field before the next step is
        /// called. Item, print and Kardex keys continue their own chains, and unknown keys go to
        /// the base.
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "SelectRozpracovane":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // "new" keeps WmsDoklad at 0, so Start runs the full header chain. A
                        // chosen document makes the base steps skip, reaching
                        // CreateNewWmsDocument, which retrieves it.
                        if (!inputParams.GetBoolean("new", false))
                        {
                            WmsDoklad = inputParams.GetInt32("value", 0);
                            RozpracovanyScaned = inputParams.GetBoolean("code_scanned", false);
                        }

                        newForm = Start();
                    }
                    else
                        closed = true;

                    break;

                case "DotazPredAnoNe":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // Only "yes" and "no" set Dotaz1; any other answer leaves it as it was.
                        switch (inputParams["answer"] as string)
                        {
                            case "no":
                                Dotaz1 = "N";
                                break;
                            case "yes":
                                Dotaz1 = "A";
                                break;
                        }

                        newForm = _DotazPredString1();
                    }
                    else
                        closed = true;
                    break;

                case "DotazPredString1":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        String1 = inputParams.GetString("value", "");

                        newForm = _DotazPredString2();
                    }
                    else
                        closed = true;
                    break;

                case "DotazPredString2":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        String2 = inputParams.GetString("value", "");

                        newForm = _VyberZdrojovehoSkladu();
                    }
                    else
                        closed = true;
                    break;

                case "VyberZdrojovehoSkladu":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        Sklad = inputParams.GetInt32("value", 0);

                        newForm = _VyberCilovehoSkladu();
                    }
                    else
                        closed = true;

                    break;

                case "VyberCilovehoSkladu":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        Sklad2 = inputParams.GetInt32("value", 0);

                        if (Sklad2 > 0 && Sklad2 == Sklad)
                            Message.Error("GatWMS023161");

                        newForm = _VyberPodkladu();
                    }
                    else
                        closed = true;

                    break;

                case "VyberSkDokladu":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int value = inputParams.GetInt32("value", 0);
                        // A zero value without cancel leaves newForm null, so the chain does not
                        // continue from this case. The VyberPrepravnihoZarizeni and
                        // VyberCilovePozice cases behave the same way.
                        if (value > 0)
                        {
                            Podklad = value;

                            // Podklad is set first because ZmenaSkladuPodlePodkladu queries
                            // through FuserData, which takes podklad from it.
                            ZmenaSkladuPodlePodkladu(Podklad);
                            
                            newForm = _VyberPrepravnihoZarizeni();
                        }
                    }
                    else
                        closed = true;

                    break;

                case "VyberPodkladu":
                    if (!inputParams.GetBoolean("canceled", false))

                    {
                        // Class 1190 stores into PodkladyOperaceVP and other classes into
                        // PodkladoveDoklady; Podklad itself stays 0 here.
                        if (PodkladClassNumber == 1190)
                            PodkladyOperaceVP = (Int32Array)inputParams.Get("values", null);
                        else
                            PodkladoveDoklady = (Int32Array)inputParams.Get("values", null);

                        newForm = _VyberPrepravnihoZarizeni();
                    }
                    else
                        closed = true;

                    break;

                case "VyberPrepravnihoZarizeni":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int value = inputParams.GetInt32("value", 0);
                        if (value > 0)
                        {
                            // The chosen position is checked before it is stored.
                            Services.CheckPosition(Swift.Caller.Cowley, value);
                            PrepravniZarizeni = inputParams.GetInt32("value", 0);
                            newForm = _VyberZdrojovePozice();
                        }
                    }
                    else
                        closed = true;

                    break;

                case "VyberZdrojovePozice":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        Umisteni1 = inputParams.GetInt32("value", 0);
                        ZdrojovaPoziceScaned = inputParams.GetBoolean("code_scanned", false);
                        newForm = _VyberCilovePozice();
                    }
                    else
                        closed = true;

                    break;

                case "VyberCilovePozice":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int value = inputParams.GetInt32("value", 0);
                        if (value > 0)
                        {
                            // The check runs unless kontrola_cilove_pozice is set to something
                            // other than Evaluation.A.
                            if (GetParametr("kontrola_cilove_pozice", "A") == Evaluation.A)
                                Services.CheckPosition(Swift.Caller.Cowley, value);
                            
                            Umisteni2 = value;
                            newForm = _VyberZdroje();
                        }
                    }
                    else
                        closed = true;

                    break;

                case "VyberZdroje":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        Zdroj = inputParams.GetInt32("value", 0);
                        ZdrojScaned = inputParams.GetBoolean("code_scanned", false);
                        newForm = _VyberOrganizace();
                    }
                    else
                        closed = true;
                    break;

                case "VyberOrganizace":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        Organizace = inputParams.GetInt32("value", 0);

                        newForm = _VyberNakladovehoOkruhu();
                    }
                    else
                        closed = true;
                    break;

                case "VyberNakladovehoOkruhu":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        NakladovyOkruh = inputParams.GetInt32("value", 0);
                        newForm = _VyberUtvaru();
                    }
                    else
                        closed = true;

                    break;

                case "VyberUtvaru":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        Utvar = inputParams.GetInt32("value", 0);
                        newForm = _VyberZakazky();
                    }
                    else
                        closed = true;
                    break;

                case "VyberZakazky":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        Zakazka = inputParams.GetInt32("value", 0);
                        newForm = _VyberOsobyPrijemce();
                    }
                    else
                        closed = true;
                    break;
                case "OsobaPrijemceZahajeni":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        OsobaPrijemce = inputParams.GetInt32("value", 0);

                        newForm = _DotazDatumOd();
                    }
                    else
                        closed = true;

                    break;
                case "DotazDatumOd":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        DatumOd = inputParams.GetString("value", "").ConvertToDateTime();
                        newForm = _DotazDatumDo();
                    }
                    else
                        closed = true;
                    break;

                case "DotazDatumDo":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        DatumDo = inputParams.GetString("value", "").ConvertToDateTime();
                        newForm = _VyberTransportnihoBaleni();
                    }
                    else
                        closed = true;

                    break;

                case "VyberTransportnihoBaleni":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // "new" leaves Zasilka as it is and only sets NovaZasilka; any other
                        // choice stores the record and clears NovaZasilka.
                        if (!inputParams.GetBoolean("new", false))
                        {
                            Zasilka = inputParams.GetInt32("value", 0);
                            NovaZasilka = false;
                        }
                        else
                            NovaZasilka = true;

                        newForm = _VyberZasilky();
                    }
                    else
                        closed = true;
                    break;

                case "VyberZasilky":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        if (!inputParams.GetBoolean("new", false))
                        {
                            Zasilka = inputParams.GetInt32("value", 0);
                            NovaZasilka = false;
                        }
                        else
                            NovaZasilka = true;

                        newForm = _VyberVyrobnichPrikazu();
                    }
                    else
                        closed = true;
                    break;

                case "VyberVyrobnichPrikazu":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // The dialog returns its selection as an Int32Array under "values". A
                        // missing entry gives null, which FillWmsDocument treats as untouched.
                        VyrobniPrikazy = (Int32Array)inputParams.Get("values", null);

                        newForm = _VyberOperaci();
                    }
                    else
                        closed = true;

                    break;

                case "VyberOperaci":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        OperaceVP = (Int32Array)inputParams.Get("values", null);

                        newForm = _VyberVztahu1();
                    }
                    else
                        closed = true;

                    break;

                // Cancelling ends the function only with vztah_1_povinny "A"; otherwise creation
                // continues without the relations.
                case "VyberVztahu1":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        Vztahy1 = (Int32Array)inputParams.Get("values", null);

                        newForm = BeforeNewWmsDocument();
                    }
                    else if (GetParametr("vztah_1_povinny", "N") == "A")
                        closed = true;
                    else
                        newForm = BeforeNewWmsDocument();
                    break;

                case "NewWMSDocument":
                    // Resumes document creation after a form shown before it.
                    newForm = CreateNewWmsDocument();
                    break;

                case "TiskPriZahajeni":
                    // After the start print form, the chain goes on to the Zasilka print.
                    newForm = _TiskNoveZasilky();
                    break;

                case "TiskNoveZasilky":
                    // The last start print leads into Finalizace and LoadNewFormAfter, like the
                    // end of _TiskNoveZasilky.
                    Finalizace();
                    newForm = LoadNewFormAfter();
                    break;

                case "PrihlaseniKardex":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // Repeats the Kardex call of _PrivolejPozici with the login entered at the
                        // "BUSSY" prompt, using the page and box kept in FlowValues.
                        string prihlaseni = inputParams.GetString("value", "");

                        var page = (FormTabPage)FlowValues["FormTabPage"];
                        var rb = (RichBox)FlowValues["WmsRichBox"];

                        using (INrsCowley cowley = NrsCowley.GetCowley(22265, "PrivolaniKardexPozice", 22164))
                        {
                            cowley.Initialize(new Int32Array(), Caller.Cowley);

                            cowley.UserData.Add("wms_doklad", WmsDoklad);
                            cowley.Params.SetItem(0, "operator", Uzivatel);
                            cowley.Params.SetItem(0, "sklad", page.SkladPolozka);
                            cowley.Params.SetItem(0, "prihlaseni_veze", prihlaseni);

                            // A known default position is requested directly; otherwise the goods
                            // and the quantity times PrepocetMj are passed.
                            if (rb.DefaultSubject > 0)
                                cowley.Params.SetItem(0, "pozice", rb.DefaultSubject);
                            else
                            {
                                cowley.Params.SetItem(0, "zbozi", page.ZIA.CisloSubjektu);
                                cowley.Params.SetItem(0, "pocet", page.WmsRichBoxy[SwiftDimension.richBoxPocet].Text.ConvertToDecimal(0) * page.ZIA.PrepocetMj);
                            }

                            cowley.Params.SetItem(0, "uvolnit", "A");
                            cowley.ParamsOK = true;

                            cowley.Run();

                            if (cowley.OutputParams.RowCount() > 0)
                            {
                                string status = cowley.OutputParams.Rows[0]["status"].ToString();
                                // Any status other than "OK" raises GatWMS023162. Success writes
                                // pozice_refer as the box default and turns its note green.
                                if (status != "OK")
                                    Message.Error("GatWMS023162");
                                else
                                {
                                    rb.DefaultText = cowley.OutputParams.Rows[0]["pozice_refer"].ToString();
                                    rb.NoteColor = Color.Green;
                                }
                            }
                        }
                    }
                    break;
                // Come-backs of the selects opened by RichBoxValidating, keyed by flow key or by
                // select code. The chosen row is validated into the box kept in FlowValues.
                case "GetZbozi":
                case "get_umisteni":
                case "get_umisteni2":
                case "zakazka":
                case "utvar":
                case "nakladovy_okruh":
                case "sarze_rozpad":
                case "sarze":
                case "vyrobni_cislo_rozpad":
                case "jakost":
                case "get_podklad":
                case "varianta":
                case "vyrobni_prikaz":
                case "operace_vyrobniho_prikazu":
                case "uzID1":
                case "string_1":
                case "string_2":
                case "baleni":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // A result without "datarow" leaves the box as it was.
                        if (inputParams.TryGetValue("datarow", out object o))
                        {
                            FormTabPage ftp = (FormTabPage)FlowValues["FormTabPage"];
                            RichBox rb = (RichBox)FlowValues["WmsRichBox"];
                            DataRow dr = (DataRow)o;

                            newForm = _RichBoxValidate(rb, ftp, dr, "SetFromBrowse");
                        }
                    }
                    break;

                case "vkladani_vyrobnich_cisel":

                    // Only an "ok" result from the serial number entry is used.
                    if (!inputParams.GetBoolean("canceled", false) && inputParams.GetString("result", "ko") == "ok")
                    {
                        FormTabPage ftp = (FormTabPage)FlowValues["FormTabPage"];

                        RichBox rb = ftp.WmsRichBoxy[SwiftDimension.richBoxVyrobniCislo];

                        string vyrobniCisla = (string)inputParams["serial_numbers"];

                        // Builds a one-row table shaped like a select result, with subject 0 and
                        // the entered serial numbers as reference, so _RichBoxValidate can take it
                        // like a browse choice.
                        DataTable dataTable = new DataTable();

                        dataTable.Columns.Add(new DataColumn("subjekt", typeof(int)));
                        dataTable.Columns.Add(new DataColumn("reference", typeof(string)));
                        dataTable.Columns.Add(new DataColumn("vkladani_vyrobnich_cisel", typeof(string)));

                        var row = dataTable.NewRow();
                        row[0] = 0;
                        row[1] = vyrobniCisla;
                        row[2] = "A"; //signalizace vkladani vyrobnich cisel (nevrati se zbozi nastavene v browsu)

                        newForm = _RichBoxValidate(rb, ftp, row, "SetFromBrowse");
                    }
                    break;

                // This key and the next resume saving after forms returned by overrides of
                // NewEntryVyrobniCisla or NewEntryParsePocet.
                case "NewEntryVyrobniCisla":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        FormTabPage ftp = (FormTabPage)FlowValues["FormTabPage"];

                        newForm = NewEntryCreateStop(ftp);
                    }
                    break;

                case "NewEntryParsePocet":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        FormTabPage ftp = (FormTabPage)FlowValues["FormTabPage"];

                        newForm = NewEntryCreateStop(ftp);
                    }

                    break;

                // After the function started for the item returns, the post-save chain continues
                // with printing.
                case "FunkcePolozka":

                    FormTabPage tabPage = (FormTabPage)FlowValues["tabPage"];
                    Int32Array polozky = (Int32Array)FlowValues["polozky"];

                    newForm = TiskPolozkyPoUlozeni(tabPage, polozky);

                    break;

                // After the item print, OnlineInventura runs for the item kept in FlowValues.
                case "TiskPolozkyPoUlozeni":

                    int polozka = Convert.ToInt32(FlowValues["wmsPolozka"]);
                    newForm = OnlineInventura(polozka);
                    break;

                // After the inventory function, the check that OnlineInventura skipped runs now.
                case "OnlineInventura":

                    int wmsPolozka = Convert.ToInt32(FlowValues["wmsPolozka"]);
                    _SchovaniKardexPolice(wmsPolozka);
                    break;

                case "UzavreniFunkce":

                    // An "Ukoncit&Dalsi" close of a document in state "R" restarts the function
                    // instead of closing it.
                    if (inputParams.GetString("answer", "") == "Ukoncit&Dalsi" && "R" == SqlSelect.GetAttributeString((int)ClsEnum.wmsDoklad, WmsDoklad, "Stav"))
                    {
                        Reset();
                        newForm = Rozpracovane(HledatDalsiRozpracovane());
                    }
                    else
                        base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);

                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }

        }

        /// <summary>
        /// Selects the page only when it belongs to the tab control, then reloads whichever page is
        /// selected.
        /// </summary>
        protected void VyberTabPage(TabPage page)
        {
            if (TabControl.Controls.Contains(page))
                TabControl.SelectedIndex = TabControl.Controls.IndexOf(page);

            ReLoadSelectedPage();
        }

        /// <summary>
        /// Keeps focus on the selected FormTabPage and adds the status line. Other page types are
        /// reloaded by the base.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            if (TabControl == null || TabControl.Controls == null || TabControl.Controls.Count == 0)
                return;

            // An out-of-range selection falls back to the first tab.
            if (TabControl.SelectedIndex >= TabControl.Controls.Count)
                TabControl.SelectedIndex = 0;

            FormTabPage page = (TabControl.Controls[TabControl.SelectedIndex]) as FormTabPage;
            if (page != null)
            {
                // Focus moves only when it sits inside the tab control but on another page; focus
                // outside the tab control stays where it is.
                if (TabControl.ContainsControl(FocusedObject) && !page.ContainsControl(FocusedObject))
                    FocusToFirstNonValid(page, null);
            }
            else
                base.ReLoadSelectedPage();

            AddStatusLine();
        }

        /// <summary>
        /// ShowPrerusitOnClosing holds only once a document exists.
        /// </summary>
        protected override bool ShowPrerusitOnClosing()
        {
            return WmsDoklad > 0;
        }

        /// <summary>
        /// Fills the context for functions started from this form: Podklad, the goods or position
        /// of the selected page, the Zasilka, and values from the focused browse row.
        /// </summary>
        protected override void InfoFunctionParams(WMSFunkce funkceWms, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            switch (funkceWms)
            {
                case WMSFunkce.InfoDoklad:
                case WMSFunkce.InfoInventura:
                case WMSFunkce.InfoRozpracovaneVydejVychystavani:

                    if (DokladSPodkladem)
                    {
                        kontext.Reset(KontextKeys.HT_KEY_PODKLAD, Podklad);
                        kontext.Reset(KontextKeys.HT_KEY_PODKLAD_REFER, SqlSelect.GetReference(Podklad));
                    }
                    break;
            }

            FormTabPage page = null;

            // The selected index is clamped into range, so an index past the end reads the first
            // tab.
            if (TabControl != null && TabControl.Controls.Count > 0)
            {
                int index = TabControl.SelectedIndex;
                if (index >= TabControl.Controls.Count) index = 0;
                if (index < 0) index = 0;

                page = (TabControl.Controls[index]) as FormTabPage;
            }

            // Only a page of exactly type FormTabPage supplies box values.
            if (page != null && page.GetType() == typeof(FormTabPage))
            {
                SwiftDimension key = SwiftDimension.Unknown;
                switch (funkceWms)
                {
                    case WMSFunkce.InfoZbozi:
                        if (page.RichBoxExists(SwiftDimension.richBoxZbozi))
                        {
                            key = SwiftDimension.richBoxZbozi;
                            kontext.Reset(KontextKeys.HT_KEY_REFERENCE, page.WmsRichBoxy[key].KontextText);
                            kontext.Reset(KontextKeys.HT_KEY_SUBJECT, page.WmsRichBoxy[key].KontextSubjekt);
                        }
                        break;

                    case WMSFunkce.InfoPozice:

                        // With both position boxes, the focused one is used when it is one of
                        // them, and position 1 otherwise. With only one box that one is used, and
                        // with none nothing is added.
                        if (page.RichBoxExists(SwiftDimension.richBoxUmisteni1) && page.RichBoxExists(SwiftDimension.richBoxUmisteni2))
                        {
                            if (FocusedObject is RichBox rb)
                            {
                                if (rb.Key == SwiftDimension.richBoxUmisteni1 || rb.Key == SwiftDimension.richBoxUmisteni2)
                                    key = rb.Key;
                                else
                                    key = SwiftDimension.richBoxUmisteni1;
                            }
                            else
                                key = SwiftDimension.richBoxUmisteni1;
                        }
                        else
                        {
                            key = page.RichBoxExists(SwiftDimension.richBoxUmisteni1) ? SwiftDimension.richBoxUmisteni1 : page.RichBoxExists(SwiftDimension.richBoxUmisteni2) ? SwiftDimension.richBoxUmisteni2 : SwiftDimension.Unknown;

                        }

                        if (key != SwiftDimension.Unknown)
                        {
                            kontext.Reset(KontextKeys.HT_KEY_REFERENCE, page.WmsRichBoxy[key].KontextText);
                            kontext.Reset(KontextKeys.HT_KEY_SUBJECT, page.WmsRichBoxy[key].KontextSubjekt);
                        }

                        break;

                    case WMSFunkce.InfoInventura:
                    case WMSFunkce.InfoRozpracovaneVydejVychystavani:
                        page.SetParamsToShortCut(ref kontext);
                        break;
                }
            }

            if (Zasilka.HasValue && Zasilka.Value > 0)
            {
                kontext.Reset(KontextKeys.KEY_OS_TRANSPORT, Zasilka.Value);
                kontext.Reset(KontextKeys.KEY_OS_TRANSPORT_REFER, SqlSelect.GetReference(Zasilka.Value));
            }

            WmsBrowse browse = FocusedObject as WmsBrowse;
            if (browse != null && browse.DataStore.RowCount() > 0)
            {
                int selectedRow = 0;
                // The row is found by matching row_value against the first column. String columns
                // get quotes, so "A12" becomes the filter column='A12'.
                if (inputParams != null && inputParams.ColumnsContains("row_value"))
                {
                    string rowValue = inputParams.Rows[0]["row_value"].ToString();
                    string column = browse.DataStore.Columns[0].ColumnName;
                    if (browse.DataStore.Columns[0].DataType == typeof(string))
                        rowValue = $"'{rowValue}'";

                    int row = browse.DataStore.FindRow($"{column}={rowValue}");

                    if (row > 0)
                        selectedRow = row;
                }

                // Goods and position come from the "_zbozi" and "_misto" columns and are added
                // only when positive.
                if (browse.DataStore.Columns.Contains("_zbozi"))
                {
                    int zbozi = browse.DataStore.GetItemInt32(selectedRow, "_zbozi", 0);
                    if (zbozi > 0)
                        kontext.Reset(KontextKeys.KEY_OS_ZBOZI, zbozi);
                }

                if (browse.DataStore.Columns.Contains("_misto"))
                {
                    int misto = browse.DataStore.GetItemInt32(selectedRow, "_misto", 0);
                    if (misto > 0)
                        kontext.Reset(KontextKeys.KEY_OS_MISTO1, misto);
                }
            }
        }

        /// <summary>
        /// Entry of the closing chain. The ukonceni flag is stored in FlowParams, where
        /// _DotazPoString1, _DotazPoString2 and _TiskPriUkonceni read it with a cast, so it has to
        /// be set before them.
        /// </summary>
        protected Swift.SwiftForm Realizace(bool ukonceni)
        {
            FlowParams.Reset("RealizaceUkonceni", ukonceni);

            // For a document already in state "R", a warning is shown and only the closing prints
            // run.
            if ("R" == SqlSelect.GetAttributeString((int)ClsEnum.wmsDoklad, WmsDoklad, "Stav"))
            {
                Message.Warning("GatWMS023168");
                return RealizeAfter();
            }
            else
                return RealizeCheck();
        }

        /// <summary>
        /// Checks before closing go here. Overrides may ask under the flow key "RealizeCheck",
        /// whose "yes" or "ok" calls RealizeCheckReturn.
        /// </summary>
        protected virtual Swift.SwiftForm RealizeCheck()
        {
            return RealizeCheckReturn();
        }

        /// <summary>
        /// Continues the closing chain after RealizeCheck; overrides call it when their checks
        /// pass.
        /// </summary>
        protected Swift.SwiftForm RealizeCheckReturn()
        {
            return _DotazPoString1();
        }

        private Swift.SwiftForm _DotazPoString1()
        {
            SwiftForm form = null;

            // otazka pri ukonceni dokladu
            bool ukonceni = (bool)FlowParams["RealizaceUkonceni"];
            // The closing prompts appear only when the chain runs for closing.
            if (ukonceni)
            {
                string message = GetParametr("string_1_doklad", "");
                // Mirror of _DotazPredString1: asked here only when string_1_ukonceni is "A".
                if (!string.IsNullOrEmpty(message) && GetParametr("string_1_ukonceni", "N") == "A")
                    form = new WmsInputForm(Sklad, Uzivatel, "DotazPoString1", message, "", message, GetParametr("string_1_povinny", "N") == "A", false, false, false);
            }

            if (form == null)
                form = _DotazPoString2();

            return form;
        }

        private Swift.SwiftForm _DotazPoString2()
        {
            SwiftForm form = null;

            // otazka pri ukonceni dokladu
            bool ukonceni = (bool)FlowParams["RealizaceUkonceni"];
            if (ukonceni)
            {
                string message = GetParametr("string_2_doklad", "");
                if (!string.IsNullOrEmpty(message) && GetParametr("string_2_ukonceni", "N") == "A")
                    form = new WmsInputForm(Sklad, Uzivatel, "DotazPoString2", message, "", message, GetParametr("string_2_povinny", "N") == "A", false, false, false);
            }

            if (form == null)
                form = _PoziceProPrevod();

            return form;
        }

        private Swift.SwiftForm _PoziceProPrevod()
        {
            SwiftForm form = null;

            //vyber pozice pro prevod
            string reference = "";
            // Asked only for a document with a positive Sklad2 and zadavat_pozici_pro_prevod "A".
            if (Sklad2 > 0 && GetParametr("zadavat_pozici_pro_prevod", "N") == "A")
            {
                SelectForm.Config config = new SelectForm.Config("get_umisteni", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS022760")) { UserData = FuserData() };
                // The list is restricted to Sklad2 by replacing the "sklad" key from FuserData.
                config.UserData.Reset("sklad", Sklad2);
                SelectForm selectForm = new SelectForm(Sklad, Uzivatel, "PoziceProPrevod", config);

                // A position resolved by Value without a dialog is stored and the chain moves on;
                // otherwise the select is returned.
                int pozice = selectForm.Value(out reference);
                if (pozice > 0)
                    PoziceProPrevod = pozice;
                else
                    form = selectForm;
            }

            if (form == null)
                form = _OsobaPrijemce();

            return form;
        }

        private Swift.SwiftForm _OsobaPrijemce()
        {
            SwiftForm form = null;

            // vyber osoby prijemce
            string reference = "";
            // Asked at close only when osoba_prijemce_zahajeni is "N", that is, when it was not
            // asked at start.
            if (VybiratOsobuPrijemce(ref reference) && GetParametr("osoba_prijemce_zahajeni", "N") == "N")
            {
                SelectForm selectForm = _SelectOsobaPrijemce("OsobaPrijemce", reference);

                int osoba = selectForm.Value(out reference);
                if (osoba > 0)
                    OsobaPrijemce = osoba;
                else
                    form = selectForm;
            }

            if (form == null)
                form = _PodpisPrijemce();

            return form;
        }

        private SwiftForm _PodpisPrijemce()
        {
            SwiftForm form = null;

            if (PodepisovatPrijemce())
            {
                form = new FPodpis(Sklad, Uzivatel, "Podpis", Message.GetMessage("GatWMS023312"));
            }

            if (form == null)
                form = _UpdateDokladu();

            return form;
        }

        /// <summary>
        /// The dialog is forced when no reference is given, and osoba_prijemce "S" sets
        /// OnlyBarCodeRead.
        /// </summary>
        private SelectForm _SelectOsobaPrijemce(string flowKey, string reference)
        {
            SelectForm.Config config = new SelectForm.Config("osoba_prijemce", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS022751")) { UserData = FuserData(), AlwaysShowDialog = string.IsNullOrEmpty(reference), OnlyBarCodeRead = GetParametr("osoba_prijemce", "N") == "S" };
            return new SelectForm(Sklad, Uzivatel, flowKey, config);
        }

        /// <summary>
        /// Writes the collected closing answers into the record before the position check.
        /// </summary>
        private SwiftForm _UpdateDokladu()
        {
            UpdateDokladu();
            return _KontrolaVydejovePozice();
        }

        /// <summary>
        /// Re-reads the document and writes the form fields into it. It saves and refreshes the
        /// fields only when the instance reports changes.
        /// </summary>
        protected void UpdateDokladu()
        {
            using (var dokladInstance = (WmsDokladInst)NrsInstance.GetInstance(22264, 22163))
            {
                dokladInstance.Retrieve(WmsDoklad);
                FillWmsDocument(dokladInstance);

                if (dokladInstance.HasChanges)
                {
                    dokladInstance.Update();
                    RefreshWmsDoklad(dokladInstance);
                }
            }
        }

        /// <summary>
        /// With VydejZPozice, asks a question before realization when the query for position
        /// Umisteni2 returns a positive first column.
        /// </summary>
        private SwiftForm _KontrolaVydejovePozice()
        {
            SwiftForm form = null;

            // kontrola vydejove pozice (jestli se nejedne o vydej z pozice)
            if (VydejZPozice)
            {
                KeyValueList p = FuserData();
                p.Reset("misto", Umisteni2);

                var mnozstviNavicVydejPoziceDS = GetDataCwl.GetDatastore(Caller.Cowley, "mnozstvi_navic_vydej_pozice", p, null, null, out _);

                // The "mnozstvi_navic_vydej_pozice" query must return exactly one row; otherwise
                // GatWMS023164 names the position.
                if (mnozstviNavicVydejPoziceDS.RowCount() != 1)
                    Message.Error("GatWMS023164", SqlSelect.GetReference(Umisteni2));
                else
                {
                    // ma towi 1 a vic, tak je k pozici prirazeno vic komplet palet
                    if (mnozstviNavicVydejPoziceDS.GetItemInt32(0, 0) > 0)
                    {
                        form = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022579"), "KontrolaVydejovePozice", false);
                    }
                }
            }


            if (form == null)
                form = _MekkeKontroly();

            return form;
        }

        /// <summary>
        /// With mekke_kontroly_ukonceni "A", runs MekkeKontrolyPriUkonceni on the document, and
        /// each message it returns must be confirmed in turn before realization.
        /// </summary>
        private SwiftForm _MekkeKontroly()
        {
            SwiftForm form = null;

            if (GetParametr("mekke_kontroly_ukonceni", "N") == "A")
            {
                Datastore kontrolniHlasky = null;

                using (INrsCowley cw = NrsCowley.GetCowley(22264, "MekkeKontrolyPriUkonceni", 22163))
                {
                    var wmsDoklady = new Int32Array(new[] { WmsDoklad });
                    cw.Initialize(wmsDoklady, Caller.Cowley);

                    cw.ParamsOK = true;
                    cw.Run();

                    // Each output row holds a message code in its first column.
                    kontrolniHlasky = cw.OutputParams;
                }

                // pokud jsou kontrolni hlasky, ukaze se dotaz
                if (kontrolniHlasky.RowCount() > 0)
                {
                    string text = kontrolniHlasky.GetItemString(0, 0);
                    form = new QuestionForm(Sklad, Uzivatel, $"{Message.GetMessage(text)}\r\n{Message.GetMessage("GatWMS023166", Title)}", "MekkeKontroly", false);
                    // A copy of the messages is kept in FlowValues together with index 1, the next
                    // row to show, since row 0 is shown now.
                    FlowValues.Reset("MekkeKontrolyHlasky", kontrolniHlasky.DefaultView.ToTable());
                    FlowValues.Reset("MekkeKontrolyIndex", 1);
                }
            }

            if (form == null)
                form = RealizeBefore();

            return form;
        }

        /// <summary>
        /// Runs just before realization; overrides call RealizeBeforeReturn to go on.
        /// </summary>
        protected virtual SwiftForm RealizeBefore()
        {
            return RealizeBeforeReturn();
        }

        protected Swift.SwiftForm RealizeBeforeReturn()
        {
            return _RealizaceDokladu();
        }

        /// <summary>
        /// Runs RealizaceDokladu on the document, reads the record back into the fields and goes on
        /// to the closing prints.
        /// </summary>
        private Swift.SwiftForm _RealizaceDokladu()
        {
            SwiftForm form;

            using (var cw = NrsCowley.GetCowley(22264, "RealizaceDokladu", 22163))
            {
                cw.Initialize(WmsDoklad, Caller.Cowley);
                cw.ParamsOK = true;
                cw.Run();
            }

            // refresh doklad
            using (var dokladInstance = (WmsDokladInst)NrsInstance.GetInstance(22264, 22163))
            {
                // Reading back makes the fields reflect the record after the run.
                dokladInstance.Retrieve(WmsDoklad);
                RefreshWmsDoklad(dokladInstance);
            }

            form = RealizeAfter();

            return form;
        }

        /// <summary>
        /// Runs after realization; the base continues with the closing prints.
        /// </summary>
        protected virtual SwiftForm RealizeAfter()
        {
            return RealizeAfterReturn();
        }

        protected Swift.SwiftForm RealizeAfterReturn()
        {
            return _TiskPriUkonceni();
        }

        /// <summary>
        /// Prints the document at close from the *_ukonceni parameters, with the same copy-count
        /// query and direct print rule as the start print.
        /// </summary>
        private Swift.SwiftForm _TiskPriUkonceni()
        {
            SwiftForm form = null;

            bool ukonceni = (bool)FlowParams["RealizaceUkonceni"];
            if (ukonceni)
            {
                int tiskSablona = Convert.ToInt32(GetParametr("sablona_wms_doklad_ukonceni", "0"));
                int tiskPocetKopii = Convert.ToInt32(GetParametr("vyraz_pocet_kopii_wms_doklad_ukonceni", "0"));

                if (tiskSablona > 0 && tiskPocetKopii > 0)
                {
                    KeyValueList selDataExpParams = new KeyValueList(true);
                    selDataExpParams.Add("subjekt", WmsDoklad);
                    selDataExpParams.Add("vyraz", tiskPocetKopii);

                    var pocetKopiiDs = GetDataCwl.GetDatastore(Caller.Cowley, "sql_vyraz", selDataExpParams, null, null, out _);
                    if (pocetKopiiDs.RowCount() > 0)
                    {
                        int pocetKopii = pocetKopiiDs.GetItemInt32(0, 0, 0);
                        if (pocetKopii > 0)
                        {
                            var print = new TiskForm(Sklad, Uzivatel, "TiskPriUkonceni", 22264, GetParametr("transformace_wms_doklad_ukonceni", ""), tiskSablona, GetParametr("tiskarna_wms_doklad_ukonceni", ""), "", pocetKopii, new Int32Array(new[] { WmsDoklad }), GetParametr("zobrazit_info_wms_doklad_ukonceni", "N") == "A", false);

                            if (GetParametr("primy_tisk_wms_doklad_ukonceni", "N") == "A")
                            {
                                if (!print.Tisk())
                                    form = print;
                            }
                            else
                                form = print;
                        }
                    }
                }
            }

            if (form == null)
                form = _TiskKonecZasilky();

            return form;
        }

        /// <summary>
        /// Prints at close from the *_konec_baleni parameters, regardless of NovaZasilka and of the
        /// ukonceni flag. A null result ends the closing chain.
        /// </summary>
        private Swift.SwiftForm _TiskKonecZasilky()
        {
            SwiftForm form = null;

            int tiskSablona = Convert.ToInt32(GetParametr("sablona_konec_baleni", "0"));
            int tiskPocetKopii = Convert.ToInt32(GetParametr("vyraz_pocet_kopii_konec_baleni", "0"));

            if (tiskSablona > 0 && tiskPocetKopii > 0)
            {
                KeyValueList selDataExpParams = new KeyValueList(true);
                selDataExpParams.Add("subjekt", WmsDoklad);
                selDataExpParams.Add("vyraz", tiskPocetKopii);

                var pocetKopiiDs = GetDataCwl.GetDatastore(Caller.Cowley, "sql_vyraz", selDataExpParams, null, null, out _);
                if (pocetKopiiDs.RowCount() > 0)
                {
                    int pocetKopii = pocetKopiiDs.GetItemInt32(0, 0, 0);
                    if (pocetKopii > 0)
                        form = new TiskForm(Sklad, Uzivatel, "TiskKonecZasilky", 22264, GetParametr("transformace_konec_baleni", ""), tiskSablona, GetParametr("tiskarna_konec_baleni", ""), "", pocetKopii, new Int32Array(new[] { WmsDoklad }), false, false);
                }
            }

            return form;
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Handles the close dialog's buttons. Cancelling asks first and needs a document, and both
        /// end buttons need a document and start the closing chain.
        /// </summary>
        protected override void CloseDialog_ButtonClickedEvent(ref bool closed, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (objectId)
            {
                case "BUT_Stornovat":

                    if (WmsDoklad > 0)
                        newForm = new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS022803"), "Stornovat", false);
                    break;

                case "BUT_Ukoncit":
                case "BUT_Ukoncit&Dalsi":

                    if (WmsDoklad == 0)
                        Message.Warning("GatWMS023167");
                    else
                        newForm = Realizace(true);

                    break;
                default:
                    base.CloseDialog_ButtonClickedEvent(ref closed, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }
        /// <summary>
        /// Resumes the closing chain after its dialogs. closed starts true, and cases that must
        /// keep the function open set it to false.
        /// </summary>
        protected override void CloseDialog_ComeBackEvent(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            closed = true; //spolecny pro vsechny, pokud je potreba jinak, nastavit to uvnitr

            switch (flowKey)
            {
                case "Stornovat":

                    // "yes" or "ok" leaves closed true; the record itself is deleted later in
                    // UzavreniFunkce.
                    switch (inputParams["answer"] as string)
                    {
                        case "yes":
                        case "ok":
                            break;
                        case "no":
                            closed = false;
                            break;
                        case "cancel":
                            closed = false;
                            break;
                    }
                    break;

                case "RealizeCheck":
                    switch (inputParams["answer"] as string)
                    {
                        case "yes":
                        case "ok":
                            newForm = RealizeCheckReturn();
                            break;
                        case "no":
                            closed = false;
                            break;
                        case "cancel":
                            closed = false;
                            break;
                    }
                    break;

                // A cancelled closing prompt keeps the function open.
                case "DotazPoString1":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        String1 = inputParams.GetString("value", "");

                        newForm = _DotazPoString2();
                    }
                    else
                        closed = false;
                    break;

                case "DotazPoString2":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        String2 = inputParams.GetString("value", "");

                        newForm = _PoziceProPrevod();
                    }
                    else
                        closed = false;
                    break;

                case "PoziceProPrevod":

                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        PoziceProPrevod = inputParams.GetInt32("value", 0);

                        newForm = _OsobaPrijemce();
                    }
                    else
                        closed = false;
                    break;

                // A cancelled person choice continues only when osoba_prijemce is "C". Otherwise
                // GatWMS023169 is shown and the function stays open.
                case "OsobaPrijemce":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        OsobaPrijemce = inputParams.GetInt32("value", 0);

                        newForm = _PodpisPrijemce();
                    }
                    else if (GetParametr("osoba_prijemce", "N") != "C")
                    {
                        Message.Warning("GatWMS023169");

                        closed = false;
                    }
                    else
                    {
                        newForm = _PodpisPrijemce();
                    }
                    break;

                case "Podpis":

                    if (inputParams.GetString("result", "ko") == "ok")
                    {
                        Image img = (Image)inputParams.Get("image", null);
                        // The image is kept as bytes so FillWmsDocument can write it to "obrazek".
                        Obrazek = (byte[])new System.Drawing.ImageConverter().ConvertTo(img, typeof(byte[]));

                        newForm = _UpdateDokladu();
                    }
                    else
                    {
                        Message.Warning("GatWMS023313");
                        closed = false;
                    }
                    break;

                // "yes" continues with the soft checks, and "no" or cancel keeps the function
                // open.
                case "KontrolaVydejovePozice":

                    switch (inputParams["answer"] as string)
                    {
                        case "yes":
                            newForm = _MekkeKontroly();
                            break;
                        case "no":
                        case "cancel":
                            closed = false;
                            break;
                    }
                    break;

                case "MekkeKontroly":

                    switch (inputParams["answer"] as string)
                    {
                        case "yes":
                            // Each "yes" shows the row at the stored index and advances it. For
                            // three messages, rows 1 and 2 follow the first, and the third "yes"
                            // goes on to RealizeBefore.
                            int index = FlowValues.GetInt32("MekkeKontrolyIndex", 0);
                            var hlasky = (DataTable)FlowValues["MekkeKontrolyHlasky"];

                            if (index < hlasky.Rows.Count)
                            {
                                string hl = hlasky.Rows[index][0].ToString();
                                newForm = new QuestionForm(Sklad, Uzivatel, $"{Message.GetMessage(hl)}\r\n{Message.GetMessage("GatWMS023166", Title)}", "MekkeKontroly", false);
                                FlowValues.Reset("MekkeKontrolyIndex", index + 1);
                                break;
                            }
                            else
                                newForm = RealizeBefore();
                            break;
                        case "no":
                        case "cancel":
                            closed = false;
                            break;
                    }
                    break;

                // The document print is followed by the Zasilka print, after which the chain ends.
                case "TiskPriUkonceni":

                    newForm = _TiskKonecZasilky();
                    break;
                case "TiskKonecZasilky":

                    break;
                default:
                    base.CloseDialog_ComeBackEvent(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// On "Stornovat" the document record, if any, is deleted and the function closed; other
        /// answers go to the base.
        /// </summary>
        protected override void UzavreniFunkce(ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (inputParams["answer"] as string)
            {
                case "Stornovat":

                    if (WmsDoklad > 0)
                        NrsInstance.Delete((int)ClsEnum.wmsDoklad, WmsDoklad);

                    closed = true;
                    break;

                default:
                    base.UzavreniFunkce(ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// Načte hodnoty z instance a nastaví je do polí na formě.
        /// </summary>
        /// <param name="dokladInst"></param>
        protected void RefreshWmsDoklad(NrsInstance dokladInst)
        {
            // Copies the master row's attributes into the fields so they mirror the stored
            // document. Null numbers read as 0.
            Sklad = dokladInst.Master.GetItemInt32(0, "sklad", 0);
            Podklad = dokladInst.Master.GetItemInt32(0, "podklad", 0);
            Sklad2 = dokladInst.Master.GetItemInt32(0, "sklad2", 0);
            Umisteni1 = dokladInst.Master.GetItemInt32(0, "umisteni_1", 0);
            Umisteni2 = dokladInst.Master.GetItemInt32(0, "umisteni_2", 0);
            PrepravniZarizeni = dokladInst.Master.GetItemInt32(0, "prepravni_zarizeni", 0);
            Utvar = dokladInst.Master.GetItemInt32(0, "utvar", 0);
            Zakazka = dokladInst.Master.GetItemInt32(0, "obchodni_pripad", 0);
            NakladovyOkruh = dokladInst.Master.GetItemInt32(0, "nakladovy_okruh", 0);
            Organizace = dokladInst.Master.GetItemInt32(0, "organizace", 0);
            Zdroj = dokladInst.Master.GetItemInt32(0, "zdroj", 0);
            Stav = dokladInst.Master.GetItemString(0, "stav");
            String1 = dokladInst.Master.GetItemString(0, "string_1");
            String2 = dokladInst.Master.GetItemString(0, "string_2");
            Dotaz1 = dokladInst.Master.GetItemString(0, "dotaz_1");
            Kontext = dokladInst.Master.GetItemString(0, "kontext");
            SkupinaUmisteni = dokladInst.Master.GetItemString(0, "skupina_umisteni");
            SkupinaZbozi = dokladInst.Master.GetItemString(0, "skupina_zbozi");
            DatumOd = dokladInst.Master.GetItem<DateTime?>(0, "datum_od");
            DatumDo = dokladInst.Master.GetItem<DateTime?>(0, "datum_do");
            Integer1 = dokladInst.Master.GetItem<int?>(0, "integer_1");
            Integer2 = dokladInst.Master.GetItem<int?>(0, "integer_2");
            Kolo = dokladInst.Master.GetItem<int?>(0, "kolo");
            Kolo = dokladInst.Master.GetItem<int?>(0, "kolo");
            Obrazek = dokladInst.Master.GetItem<byte[]>(0, "obrazek");

            // Single-valued relations take the first related record or null. The array relations
            // below are read only when Relations.Exists confirms them; otherwise the field keeps
            // its value.
            Int32Array m2m;

            // načtení M:N vazby Žásilky
            dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladNositWmsZasilka_DM, RelationSide.Right, out m2m);
            if (m2m.Count > 0) Zasilka = m2m[0]; else Zasilka = null;

            // načtení M:N vazby Obsluha přijemce
            dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladMaOsobaPrijemce_DM, RelationSide.Right, out m2m);
            if (m2m.Count > 0) OsobaPrijemce = m2m[0]; else OsobaPrijemce = null;

            // načtení M:N vazby Pozice pro převod
            dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladJePwmsPozice_DM, RelationSide.Right, out m2m);
            if (m2m.Count > 0) PoziceProPrevod = m2m[0]; else PoziceProPrevod = null;

            // načtení M:N vazby Druhy převodu
            dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladMaDruhPrepravy_DM, RelationSide.Right, out m2m);
            if (m2m.Count > 0) DruhPrepravy = m2m[0]; else DruhPrepravy = null;

            // načtení M:N vazby Příjemci
            dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladJePrijemce_DM, RelationSide.Right, out m2m);
            if (m2m.Count > 0) Prijemce = m2m[0]; else Prijemce = null;

            // načtení M:N vazby Cílové regiony
            dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladMaRegion_DM, RelationSide.Right, out m2m);
            if (m2m.Count > 0) Region = m2m[0]; else Region = null;

            // načtení M:N vazby Expedice
            dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladJeExpedice_DM, RelationSide.Right, out m2m);
            if (m2m.Count > 0) Expedice = m2m[0]; else Expedice = null;

            // načtení M:N vazby Výrobní příkazy
            if (Relations.Exists((int)ClsRel.wmsDokladVyrobniPrikaz_EM))
                dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladVyrobniPrikaz_EM, RelationSide.Right, out VyrobniPrikazy);

            // načtení M:N vazby Operace VP
            if (Relations.Exists((int)ClsRel.wmsDokladOperaceVyrobnihoPrikazu_DM))
                dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladOperaceVyrobnihoPrikazu_DM, RelationSide.Right, out OperaceVP);

            // načtení M:N vazby Podkladové doklady
            if (Relations.Exists((int)ClsRel.wmsDokladMaPodkladovyDokladWms_DM))
                dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladMaPodkladovyDokladWms_DM, RelationSide.Right, out PodkladoveDoklady);

            // načtení M:N vazby Podkladové operace VP
            if (Relations.Exists((int)ClsRel.wmsDokladMaPodkladovouOperaciVp_DM))
                dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladMaPodkladovouOperaciVp_DM, RelationSide.Right, out PodkladyOperaceVP);

            // načtení M:N vazby Podřízená balení
            if (Relations.Exists((int)ClsRel.wmsDokladPodrizenWmsDoklad))
                dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladPodrizenWmsDoklad, RelationSide.Right, out PodrizenaBaleni);

            // načtení M:N vazby Díle poště
            if (Relations.Exists((int)ClsRel.wmsDokladMaDilePoste_DM))
                dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladMaDilePoste_DM, RelationSide.Right, out DoslePosty);

            // načtení M:N vazby Vztahy
            if (Relations.Exists((int)ClsRel.wmsDokladVztah1_DM))
                dokladInst.MasterRelations.GetRelations((int)ClsRel.wmsDokladVztah1_DM, RelationSide.Right, out Vztahy1);
        }
        /// <summary>
        /// Naplní atributy dokladu z atributů formy.
        /// </summary>
        /// <param name="dokladInst"></param>
        protected void FillWmsDocument(NrsInstance dokladInst)
        {
            // Relations are set only for positive values that differ from the stored ones, so 0
            // never clears a stored relation.
            if (Podklad > 0 && Podklad != dokladInst.Master.GetItemInt32(0, "podklad", 0))
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "podklad", Podklad);

            if (Sklad2 > 0 && Sklad2 != dokladInst.Master.GetItemInt32(0, "sklad2", 0))
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "sklad2", Sklad2);

            if (Umisteni1 > 0 && Umisteni1 != dokladInst.Master.GetItemInt32(0, "umisteni_1", 0))
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "umisteni_1", Umisteni1);

            if (Umisteni2 > 0 && Umisteni2 != dokladInst.Master.GetItemInt32(0, "umisteni_2", 0))
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "umisteni_2", Umisteni2);

            if (PrepravniZarizeni > 0 && PrepravniZarizeni != dokladInst.Master.GetItemInt32(0, "prepravni_zarizeni", 0))
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "prepravni_zarizeni", PrepravniZarizeni);

            if (Utvar > 0 && Utvar != dokladInst.Master.GetItemInt32(0, "utvar", 0))
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "utvar", Utvar);

            if (Zakazka > 0 && Zakazka != dokladInst.Master.GetItemInt32(0, "obchodni_pripad", 0))
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "obchodni_pripad", Zakazka);

            if (NakladovyOkruh > 0 && NakladovyOkruh != dokladInst.Master.GetItemInt32(0, "nakladovy_okruh", 0))
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "nakladovy_okruh", NakladovyOkruh);

            if (Organizace > 0 && Organizace != dokladInst.Master.GetItemInt32(0, "organizace", 0))
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "organizace", Organizace);

            if (Zdroj > 0 && Zdroj != dokladInst.Master.GetItemInt32(0, "zdroj", 0))
                dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "zdroj", Zdroj);

            // Empty strings are skipped, so only real answers overwrite stored text.
            if (!string.IsNullOrEmpty(String1))
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "string_1", String1);

            if (!string.IsNullOrEmpty(String2))
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "string_2", String2);

            if (!string.IsNullOrEmpty(Dotaz1))
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "dotaz_1", Dotaz1);

            if (!string.IsNullOrEmpty(Kontext))
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "kontext", Kontext);

            if (!string.IsNullOrEmpty(SkupinaUmisteni))
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "skupina_umisteni", SkupinaUmisteni);

            if (!string.IsNullOrEmpty(SkupinaZbozi))
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "skupina_zbozi", SkupinaZbozi);

            if (DatumOd.HasValue)
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "datum_od", DatumOd);

            if (DatumDo.HasValue)
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "datum_do", DatumDo);

            if (Integer1.HasValue)
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "integer_1", Integer1);

            if (Integer2.HasValue)
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "integer_2", Integer2);

            if (Kolo.HasValue)
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "kolo", Kolo);

            if (Obrazek != null)
                dokladInst.DataContainer.SetItem(dokladInst.Master, 0, "obrazek", Obrazek);

            // Žásilky
            if (Zasilka.HasValue)
            {
                // Deleting before adding keeps at most one related record, and a value of 0 leaves
                // the relation empty.
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladNositWmsZasilka_DM, RelationSide.Right);
                if (Zasilka.Value > 0)
                    dokladInst.DataContainer.AddDynamicRelation((int)ClsRel.wmsDokladNositWmsZasilka_DM, Zasilka.Value, RelationSide.Right);
            }

            // Obsluha přijemce
            if (OsobaPrijemce.HasValue)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladMaOsobaPrijemce_DM, RelationSide.Right);
                if (OsobaPrijemce.Value > 0)
                    dokladInst.DataContainer.AddDynamicRelation((int)ClsRel.wmsDokladMaOsobaPrijemce_DM, OsobaPrijemce.Value, RelationSide.Right);
            }

            // Pozice pro převod
            if (PoziceProPrevod.HasValue)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladJePwmsPozice_DM, RelationSide.Right);
                if (PoziceProPrevod.Value > 0)
                    dokladInst.DataContainer.AddDynamicRelation((int)ClsRel.wmsDokladJePwmsPozice_DM, PoziceProPrevod.Value, RelationSide.Right);
            }

            // Druhy převodu
            if (DruhPrepravy.HasValue)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladMaDruhPrepravy_DM, RelationSide.Right);
                if (DruhPrepravy.Value > 0)
                    dokladInst.DataContainer.AddDynamicRelation((int)ClsRel.wmsDokladMaDruhPrepravy_DM, DruhPrepravy.Value, RelationSide.Right);
            }

            // Příjemci
            if (Prijemce.HasValue)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladJePrijemce_DM, RelationSide.Right);
                if (Prijemce.Value > 0)
                    dokladInst.DataContainer.AddDynamicRelation((int)ClsRel.wmsDokladJePrijemce_DM, Prijemce.Value, RelationSide.Right);
            }

            // Cílové regiony
            if (Region.HasValue)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladMaRegion_DM, RelationSide.Right);
                if (Region.Value > 0)
                    dokladInst.DataContainer.AddDynamicRelation((int)ClsRel.wmsDokladMaRegion_DM, Region.Value, RelationSide.Right);
            }

            // Expedice
            if (Expedice.HasValue)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladJeExpedice_DM, RelationSide.Right);
                if (Expedice.Value > 0)
                    dokladInst.DataContainer.AddDynamicRelation((int)ClsRel.wmsDokladJeExpedice_DM, Expedice.Value, RelationSide.Right);
            }

            // Výrobní příkazy
            if (VyrobniPrikazy != null)
            {
                // The whole set is replaced by the array's contents, so an empty array clears it.
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladVyrobniPrikaz_EM, RelationSide.Right);
                dokladInst.DataContainer.AddDynamicRelations((int)ClsRel.wmsDokladVyrobniPrikaz_EM, VyrobniPrikazy, RelationSide.Right);
            }

            // Operace VP
            if (OperaceVP != null)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladOperaceVyrobnihoPrikazu_DM, RelationSide.Right);
                dokladInst.DataContainer.AddDynamicRelations((int)ClsRel.wmsDokladOperaceVyrobnihoPrikazu_DM, OperaceVP, RelationSide.Right);
            }

            // Podkladové doklady
            if (PodkladoveDoklady != null)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladMaPodkladovyDokladWms_DM, RelationSide.Right);
                dokladInst.DataContainer.AddDynamicRelations((int)ClsRel.wmsDokladMaPodkladovyDokladWms_DM, PodkladoveDoklady, RelationSide.Right);
            }

            // Podkladové operace VP
            if (PodkladyOperaceVP != null)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladMaPodkladovouOperaciVp_DM, RelationSide.Right);
                dokladInst.DataContainer.AddDynamicRelations((int)ClsRel.wmsDokladMaPodkladovouOperaciVp_DM, PodkladyOperaceVP, RelationSide.Right);
            }

            // Podřízená balení
            if (PodrizenaBaleni != null)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladPodrizenWmsDoklad, RelationSide.Right);
                dokladInst.DataContainer.AddDynamicRelations((int)ClsRel.wmsDokladPodrizenWmsDoklad, PodrizenaBaleni, RelationSide.Right);
            }

            // Dílé pošty
            if (DoslePosty != null)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladMaDilePoste_DM, RelationSide.Right);
                dokladInst.DataContainer.AddDynamicRelations((int)ClsRel.wmsDokladMaDilePoste_DM, DoslePosty, RelationSide.Right);
            }

            // Vztahy
            if (Vztahy1 != null)
            {
                dokladInst.DataContainer.DeleteDynamicRelations((int)ClsRel.wmsDokladVztah1_DM, RelationSide.Right);
                dokladInst.DataContainer.AddDynamicRelations((int)ClsRel.wmsDokladVztah1_DM, Vztahy1, RelationSide.Right);
            }
        }

        /// <summary>
        /// Fills one rich box from the item info, chosen by its key, then marks the box validated
        /// when it holds a value.
        /// </summary>
        protected void BaseDefaults(ZboziInfoArgs zia, RichBox rb)
        {
            string labelMessage;
            switch (rb.Key)
            {
                case SwiftDimension.richBoxZbozi:

                    rb.Text = rb.DefaultText = zia.Reference;
                    rb.Subject = rb.DefaultSubject = zia.CisloSubjektu;

                    labelMessage = GetParametr("zbozi_label", "");
                    if (!string.IsNullOrEmpty(labelMessage))
                        rb.Label = Message.GetMessage(labelMessage);

                    break;

                case SwiftDimension.richBoxUmisteni1:

                    // Default and current values come from separate ZboziInfoArgs members, so the
                    // default can differ from what is shown.
                    rb.DefaultSubject = zia.Umisteni1Def;
                    rb.DefaultText = zia.Umisteni1ReferDef;
                    rb.Text = zia.Umisteni1Refer;
                    rb.Subject = zia.Umisteni1;

                    break;

                case SwiftDimension.richBoxUmisteni2:

                    rb.DefaultSubject = zia.Umisteni2Def;
                    rb.DefaultText = zia.Umisteni2ReferDef;
                    rb.Subject = zia.Umisteni2;
                    rb.Text = zia.Umisteni2Refer;

                    break;

                case SwiftDimension.richBoxVyrobniCislo:

                    rb.DefaultText = zia.VyrobniCisloReferDef;
                    rb.Text = zia.VyrobniCisloRefer;

                    break;

                case SwiftDimension.richBoxSarze:

                    rb.DefaultText = zia.SarzeReferDef;
                    rb.Text = zia.SarzeRefer;

                    break;

                case SwiftDimension.richBoxPocet:

                    // QuickConfirm lets an empty keyboard entry take the default quantity in
                    // RichBoxValidating.
                    if (GetParametr("rychle_potvrzovani_mnozstvi", "N") == "A")
                        rb.QuickConfirm = true;

                    // Quantities are formatted with Services.DecimalOn2Digits, and the default is
                    // set only when it has a value.
                    if (zia.PocetJednotkaDef.HasValue)
                        rb.DefaultText = Services.DecimalOn2Digits(zia.PocetJednotkaDef.Value);

                    rb.Text = Services.DecimalOn2Digits(zia.PocetJednotka);

                    break;

                case SwiftDimension.richBoxNazev:

                    // The note shows zia.Nazev, and "[KARDEX]" in it turns the note red.
                    rb.Note = zia.Nazev;

                    if (rb.Note != null && rb.Note.Contains("[KARDEX]")) //zmena barvy ciselne tabulky jmena
                        rb.NoteColor = Color.Red;

                    break;

                case SwiftDimension.richBoxcenaJedn:

                    // Prices are shown only when positive.
                    if (zia.CenaJednotkaDef > 0)
                        rb.DefaultText = Services.DecimalOn2Digits(zia.CenaJednotkaDef);

                    if(zia.CenaJednotka>0)
                        rb.Text = Services.DecimalOn2Digits(zia.CenaJednotka);

                    break;

                case SwiftDimension.richBoxExpirace:

                    // Dates are written as day.month.year without leading zeros.
                    if (zia.Expirace.HasValue)
                        rb.Text = zia.Expirace.Value.ToString("d.M.yyyy");

                    if (zia.ExpiraceDef.HasValue)
                        rb.DefaultText = zia.ExpiraceDef.Value.ToString("d.M.yyyy");

                    break;

                case SwiftDimension.richBoxDatumVyroby:

                    if (zia.DatumVyroby.HasValue)
                        rb.Text = zia.DatumVyroby.Value.ToString("d.M.yyyy");

                    if (zia.DatumVyrobyDef.HasValue)
                        rb.DefaultText = zia.DatumVyrobyDef.Value.ToString("d.M.yyyy");

                    break;

                case SwiftDimension.richBoxJakost:

                    rb.Text = zia.JakostRefer;
                    rb.Subject = zia.Jakost;
                    rb.DefaultText = zia.JakostReferDef;
                    rb.DefaultSubject = zia.JakostDef;

                    break;

                case SwiftDimension.richBoxMj:

                    rb.DefaultText = zia.MjSpecialRefer;
                    rb.DefaultSubject = zia.MjSpecial;
                    rb.Subject = zia.MjSpecial;
                    rb.Text = zia.MjSpecialRefer;

                    break;

                case SwiftDimension.richBoxUzId1:

                    rb.Text = zia.UzId1Refer;
                    rb.Subject = zia.UzId1;
                    rb.DefaultText = zia.UzId1ReferDef;
                    rb.DefaultSubject = zia.UzId1Def;

                    break;

                case SwiftDimension.richBoxUzId2:

                    rb.DefaultText = zia.UzId2ReferDef;
                    rb.Text = zia.UzId2Refer;

                    break;

                case SwiftDimension.richBoxString1:

                    // A string with a default and SledovatString1 "K" is marked Confirmed, so
                    // RichBoxValidate rejects values other than the default.
                    rb.DefaultText = zia.String1Def;
                    rb.Text = zia.String1;

                    if (!string.IsNullOrEmpty(rb.DefaultText) && zia.SledovatString1 == "K")
                        rb.Confirmed = true; //nechat potvrdit

                    labelMessage = GetParametr("string_1_label", "");
                    if (!string.IsNullOrEmpty(labelMessage))
                        rb.Label = Message.GetMessage(labelMessage);

                    break;

                case SwiftDimension.richBoxString2:

                    rb.DefaultText = zia.String2Def;
                    rb.Text = zia.String2;

                    if (!string.IsNullOrEmpty(rb.DefaultText) && zia.SledovatString2 == "K")
                        rb.Confirmed = true; //nechat potvrdit

                    labelMessage = GetParametr("string_2_label", "");
                    if (!string.IsNullOrEmpty(labelMessage))
                        rb.Label = Message.GetMessage(labelMessage);

                    break;

                case SwiftDimension.richBoxVarianta:

                    rb.Text = zia.VariantaRefer;
                    rb.Subject = zia.Varianta;
                    rb.DefaultText = zia.VariantaReferDef;
                    rb.DefaultSubject = zia.VariantaDef;

                    break;

                case SwiftDimension.richBoxZakazka:

                    rb.Text = zia.ZakazkaRefer;
                    rb.Subject = zia.Zakazka;
                    rb.DefaultText = zia.ZakazkaReferDef;
                    rb.DefaultSubject = zia.ZakazkaDef;

                    break;

                case SwiftDimension.richBoxUtvar:

                    rb.Text = zia.UtvarRefer;
                    rb.Subject = zia.Utvar;
                    rb.DefaultText = zia.UtvarReferDef;
                    rb.DefaultSubject = zia.UtvarDef;
                    break;

                case SwiftDimension.richBoxNakladovyOkruh:

                    rb.Text = zia.NakladovyOkruhRefer;
                    rb.Subject = zia.NakladovyOkruh;
                    rb.DefaultText = zia.NakladovyOkruhReferDef;
                    rb.DefaultSubject = zia.NakladovyOkruhDef;

                    break;

                case SwiftDimension.richBoxObal:

                    rb.Text = zia.BaleniRefer;
                    rb.Subject = zia.Baleni;

                    break;

                case SwiftDimension.richBoxvyrobniPrikaz:

                    rb.Subject = zia.VyrobniPrikaz;
                    rb.Text = zia.VyrobniPrikazRefer;

                    break;

                case SwiftDimension.richBoxOperaceVyrobnihoPrikazu:

                    rb.Text = zia.OperaceVpRefer;
                    rb.Subject = zia.OperaceVp;

                    break;

                case SwiftDimension.richBoxPodklad:

                    rb.Subject = zia.Podklad;
                    rb.Text = zia.PodkladRefer;

                    break;
            }

            // Subject boxes count as validated only with both a subject and a text; text boxes
            // need only text.
            switch (rb.Key)
            {
                case SwiftDimension.richBoxZbozi:
                case SwiftDimension.richBoxUmisteni1:
                case SwiftDimension.richBoxMj:
                case SwiftDimension.richBoxVarianta:
                case SwiftDimension.richBoxZakazka:
                case SwiftDimension.richBoxUtvar:
                case SwiftDimension.richBoxNakladovyOkruh:
                case SwiftDimension.richBoxPodklad:
                case SwiftDimension.richBoxvyrobniPrikaz:
                case SwiftDimension.richBoxOperaceVyrobnihoPrikazu:
                case SwiftDimension.richBoxJakost:
                case SwiftDimension.richBoxUzId1:
                case SwiftDimension.richBoxUmisteni2:
                case SwiftDimension.richBoxObal:
                    if (rb.Subject != 0 && !string.IsNullOrEmpty(rb.Text))
                        rb.IsValidated = true;
                    break;

                case SwiftDimension.richBoxSarze:
                case SwiftDimension.richBoxVyrobniCislo:
                case SwiftDimension.richBoxcenaJedn:
                case SwiftDimension.richBoxExpirace:
                case SwiftDimension.richBoxDatumVyroby:
                case SwiftDimension.richBoxUzId2:
                case SwiftDimension.richBoxString1:
                case SwiftDimension.richBoxString2:
                case SwiftDimension.richBoxPocet:
                    if (!string.IsNullOrEmpty(rb.Text))
                        rb.IsValidated = true;
                    break;
            }
        }

        /// <summary>
        /// Fills a box from planned values: the plan becomes the default, and Confirmed makes
        /// validation demand it. The text is filled only with potvrzovatAutomaticky or when the
        /// plan equals the info's own default.
        /// </summary>
        protected void BasePlanDefaults(ZboziInfoArgs zia, RichBox rb, bool planovatUplneDimenze, bool potvrzovatAutomaticky)
        {
            string labelMessage;
            decimal mnozstvi;
            switch (rb.Key)
            {
                case SwiftDimension.richBoxZbozi:

                    rb.DefaultText = zia.Reference;
                    rb.DefaultSubject = zia.CisloSubjektu;
                    rb.Confirmed = true;
                    // Goods and positions are always Confirmed, so any other value is rejected
                    // during validation.
                    if (potvrzovatAutomaticky || zia.CisloSubjektu == zia.CisloSubjektuDef)
                    {
                        rb.Text = zia.Reference;
                        rb.Subject = zia.CisloSubjektu;
                    }

                    labelMessage = GetParametr("zbozi_label", "");
                    if (!string.IsNullOrEmpty(labelMessage))
                        rb.Label = Message.GetMessage(labelMessage);

                    break;

                case SwiftDimension.richBoxUmisteni1:

                    rb.DefaultText = zia.Umisteni1Refer;
                    rb.DefaultSubject = zia.Umisteni1;
                    rb.Confirmed = true;
                    if (potvrzovatAutomaticky || zia.Umisteni1 == zia.Umisteni1Def)
                    {
                        rb.Text = zia.Umisteni1Refer;
                        rb.Subject = zia.Umisteni1;
                    }

                    break;

                case SwiftDimension.richBoxUmisteni2:

                    rb.DefaultText = zia.Umisteni2Refer;
                    rb.DefaultSubject = zia.Umisteni2;
                    rb.Confirmed = true;
                    if (potvrzovatAutomaticky || zia.Umisteni2 == zia.Umisteni2Def)
                    {
                        rb.Text = zia.Umisteni2Refer;
                        rb.Subject = zia.Umisteni2;
                    }

                    break;

                case SwiftDimension.richBoxVyrobniCislo:

                    rb.DefaultText = zia.VyrobniCisloRefer;
                    rb.DefaultSubject = 0;
                    // && binds tighter than ||, so confirmation is required when the value is
                    // mandatory, or when it is tracked and planovatUplneDimenze is set.
                    rb.Confirmed = zia.PovinneVyrobniCislo == Evaluation.A || zia.SledovatVyrobniCislo == Evaluation.A && planovatUplneDimenze;
                    if (potvrzovatAutomaticky || zia.VyrobniCisloRefer == zia.VyrobniCisloReferDef)
                    {
                        rb.Text = zia.VyrobniCisloRefer;
                        rb.Subject = 0;
                    }

                    break;

                case SwiftDimension.richBoxSarze:

                    rb.DefaultText = zia.SarzeRefer;
                    rb.DefaultSubject = 0;
                    rb.Confirmed = zia.PovinneVyrobniSarze == Evaluation.A || zia.SledovatVyrobniSarzi == Evaluation.A && planovatUplneDimenze;
                    if (potvrzovatAutomaticky || zia.SarzeRefer == zia.SarzeReferDef)
                    {
                        rb.Text = zia.SarzeRefer;
                        rb.Subject = 0;
                    }

                    // The batch note replaces the box note only when non-empty.
                    if (!string.IsNullOrEmpty(zia.SarzeNote))
                        rb.Note = zia.SarzeNote;

                    break;

                case SwiftDimension.richBoxPocet:

                    if (GetParametr("rychle_potvrzovani_mnozstvi", "N") == "A")
                        rb.QuickConfirm = true;

                    // The default is PocetPlan divided by PrepocetMj, so 24 and 12 give 2.
                    mnozstvi = zia.PocetPlan / zia.PrepocetMj;
                    rb.DefaultText = Services.DecimalOn2Digits(mnozstvi);

                    if (zia.PocetJednotkaDef > 0)
                        rb.Text = Services.DecimalOn2Digits(zia.PocetJednotkaDef);

                    rb.DefaultSubject = 0;
                    // Quantity is never Confirmed, so any amount passes validation.
                    rb.Confirmed = false;
                    break;

                case SwiftDimension.richBoxcenaJedn:

                    rb.DefaultText = Services.DecimalOn2Digits(zia.CenaJednotka);
                    rb.DefaultSubject = 0;
                    rb.Confirmed = zia.PovinnaCenaZaJednotku == Evaluation.A || zia.SledovatCenuZaJednotku == Evaluation.A && planovatUplneDimenze;

                    if (potvrzovatAutomaticky || zia.CenaJednotka == zia.CenaJednotkaDef)
                    {
                        rb.Text = Services.DecimalOn2Digits(zia.CenaJednotka);
                    }

                    break;

                case SwiftDimension.richBoxExpirace:

                    // An expiry box gets nothing when the info has no expiry.
                    if (zia.Expirace.HasValue)
                    {
                        rb.DefaultText = zia.Expirace.Value.ToString("d.M.yyyy");
                        rb.DefaultSubject = 0;
                        rb.Confirmed = zia.PovinnaExpirace == Evaluation.A || zia.SledovatExpiraci == Evaluation.A && planovatUplneDimenze;
                        if (potvrzovatAutomaticky || zia.ExpiraceDef.HasValue && zia.Expirace.Value == zia.ExpiraceDef.Value)
                        {
                            rb.Text = zia.Expirace.Value.ToString("d.M.yyyy");
                        }
                    }
                    break;

                case SwiftDimension.richBoxJakost:

                    rb.DefaultText = zia.JakostRefer;
                    rb.DefaultSubject = zia.Jakost;
                    rb.Confirmed = zia.PovinnaJakost == Evaluation.A || zia.SledovatJakost == Evaluation.A && planovatUplneDimenze;
                    if (potvrzovatAutomaticky || zia.Jakost == zia.JakostDef)
                    {
                        rb.Text = zia.JakostRefer;
                        rb.Subject = zia.Jakost;
                    }

                    break;

                case SwiftDimension.richBoxUzId1:

                    rb.DefaultText = zia.UzId1Refer;
                    rb.DefaultSubject = zia.UzId1;
                    rb.Confirmed = zia.PovinneUzId1 == Evaluation.A || zia.SledovatUzId1 == Evaluation.A && planovatUplneDimenze;
                    if (potvrzovatAutomaticky || zia.UzId1 == zia.UzId1Def)
                    {
                        rb.Text = zia.UzId1Refer;
                        rb.Subject = zia.UzId1;
                    }

                    break;

                case SwiftDimension.richBoxUzId2:

                    rb.DefaultText = zia.UzId2Refer;
                    rb.DefaultSubject = 0;
                    rb.Confirmed = zia.PovinneUzId2 == Evaluation.A || zia.SledovatUzId2 == Evaluation.A && planovatUplneDimenze;
                    if (potvrzovatAutomaticky || zia.UzId2Refer == zia.UzId2ReferDef)
                    {
                        rb.Text = zia.UzId2Refer;
                    }

                    break;

                case SwiftDimension.richBoxVarianta:

                    rb.DefaultText = zia.VariantaRefer;
                    rb.DefaultSubject = zia.Varianta;
                    rb.Confirmed = zia.PovinnaVarianta == Evaluation.A || zia.SledovatVariantu == Evaluation.A && planovatUplneDimenze;
                    if (potvrzovatAutomaticky || zia.Varianta == zia.VariantaDef)
                    {
                        rb.Text = zia.VariantaRefer;
                        rb.Subject = zia.Varianta;
                    }

                    break;

                case SwiftDimension.richBoxZakazka:

                    rb.DefaultText = zia.ZakazkaRefer;
                    rb.DefaultSubject = zia.Zakazka;
                    rb.Confirmed = zia.PovinnaZakazka == Evaluation.A || zia.SledovatZakazku == Evaluation.A && planovatUplneDimenze;
                    if (potvrzovatAutomaticky || zia.Zakazka == zia.ZakazkaDef)
                    {
                        rb.Text = zia.ZakazkaRefer;
                        rb.Subject = zia.Zakazka;
                    }

                    break;

                case SwiftDimension.richBoxNazev:

                    rb.Note = zia.Nazev;

                    if (rb.Note != null && rb.Note.Contains("[KARDEX]")) //zmena barvy ciselne tabulky jmena
                        rb.NoteColor = Color.Red;

                    break;

                // Production order and operation get only defaults and no confirmation.
                case SwiftDimension.richBoxOperaceVyrobnihoPrikazu:

                    rb.DefaultText = zia.OperaceVpRefer;
                    rb.DefaultSubject = zia.OperaceVp;
                    break;

                case SwiftDimension.richBoxvyrobniPrikaz:

                    rb.DefaultText = zia.VyrobniPrikazRefer;
                    rb.DefaultSubject = zia.VyrobniPrikaz;
                    break;
            }
        }

        /// <summary>
        /// Opens the goods select for a text or bar code. Exactly one row is returned at once with
        /// no form; otherwise the select form is returned.
        /// </summary>
        public static DataRow GetZbozi(int sklad, int uzivatel, string flowKey, string reference, KeyValueList userData, out SelectForm newForm)
        {
            newForm = null;

            // An empty reference forces the dialog even for one row.
            SelectForm.Config config = new SelectForm.Config()
            {
                Reference = reference,
                Subjekt = 0,
                AlwaysShowDialog = string.IsNullOrEmpty(reference),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.richBoxvycisloPortin,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = userData,
                Nadpis = Message.GetMessage("GatWMS022782"),
                Code = "get_zbozi_zdroj"
            };

            DataRow dataRow = null;
            SelectForm selectForm = new SelectForm(sklad, uzivatel, flowKey, config);
            // RowCount 1 returns the row, while 0 or several rows return the form.
            if (selectForm.RowCount == 1)
                dataRow = selectForm.DataStore.Rows[0];
            else
                newForm = selectForm;

            return dataRow;
        }

        /// <summary>
        /// Shortcut with no heading and no flow key, so the heading comes from the select code and
        /// the flow key equals it.
        /// </summary>
        public static DataRow VyberDokladu(int sklad, int uzivatel, string selectCode, SwiftDimension dimension, string reference, KeyValueList userData, out SelectForm newForm)
        {
            return VyberDokladu(sklad, uzivatel, selectCode, dimension, reference, userData, "", "", out newForm);
        }

        /// <summary>
        /// Opens a select by code for a box and returns the only row directly when possible, or the
        /// select form through newForm.
        /// </summary>
        public static DataRow VyberDokladu(int sklad, int uzivatel, string selectCode, SwiftDimension dimension, string reference, KeyValueList userData, string nadpis, string flowKey, out SelectForm newForm)
        {
            newForm = null;

            SelectForm.Config config = new SelectForm.Config()
            {
                Reference = reference,
                Subjekt = 0,
                Dimension = dimension,
                AlwaysShowDialog = string.IsNullOrEmpty(reference),
                RowFilter = true,
                AllowBarCodeRead = true,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = userData,
                Code = selectCode,
                Nadpis = nadpis,
            };

            // A heading from the caller wins. Otherwise it is chosen by select code, and for
            // podklad selects by the "trida" user data key.
            if (string.IsNullOrEmpty(config.Nadpis))
                switch (selectCode)
                {
                    case "sarze":
                        config.Nadpis = Message.GetMessage("GatWMS022768");
                        break;

                    case "vyrobni_cislo":
                        config.Nadpis = Message.GetMessage("GatWMS022775");
                        break;

                    case "utvar":
                        config.Nadpis = Message.GetMessage("GatWMS022770");
                        break;

                    case "nakladovy_okruh":
                        config.Nadpis = Message.GetMessage("GatWMS022748");
                        break;

                    case "zakazka":
                        config.Nadpis = Message.GetMessage("GatWMS022778");
                        break;

                    case "varianta":
                        config.Nadpis = Message.GetMessage("GatWMS022771");
                        break;

                    case "jakost":
                        config.Nadpis = Message.GetMessage("GatWMS022744");
                        break;

                    case "poradac_zasilek":
                        config.Nadpis = Message.GetMessage("GatWMS022754");
                        break;

                    case "podklad":
                    case "vyber_podkladu":
                        // Podklad selects are always shown, even with one row.
                        config.AlwaysShowDialog = true;
                        if (userData != null && userData.ContainsKey("trida"))
                        {
                            int trida = userData.GetInt32("trida");
                            switch (trida)
                            {
                                case 210: // B - Prijemky
                                    config.Nadpis = Message.GetMessage("GatWMS022759");
                                    break;

                                case 211: // SPL - Splavky
                                    config.Nadpis = Message.GetMessage("GatWMS022772");
                                    break;

                                case 212: // SK - Skladove doklady
                                    config.Nadpis = Message.GetMessage("GatWMS022761");
                                    break;

                                case 802: // PZ - Prodejni zakazky
                                case 213: // OBJ - Objednavky
                                    config.Nadpis = Message.GetMessage("GatWMS022749");
                                    break;

                                case 214: // VOD - Vydejky
                                    config.Nadpis = Message.GetMessage("GatWMS022753");
                                    break;

                                case -214:
                                    config.Nadpis = Message.GetMessage("GatWMS022767");
                                    break;

                                default:
                                    config.Nadpis = Message.GetMessage("GatWMS022763");
                                    break;
                            }
                        }
                        else
                            config.Nadpis = Message.GetMessage("GatWMS022763");

                        break;

                    default:
                        config.Nadpis = Message.GetMessage("GatWMS022786");
                        break;
                }

            DataRow dataRow = null;
            // Without a flow key the select code becomes the flow key, which is why
            // ZpracujUdalostComeBack lists select codes such as "zakazka" and "sarze".
            SelectForm selectForm = new SelectForm(sklad, uzivatel, string.IsNullOrEmpty(flowKey) ? selectCode : flowKey, config);
            if (selectForm.RowCount == 1 && !config.AlwaysShowDialog)
                dataRow = selectForm.DataStore.Rows[0];
            else
                newForm = selectForm;

            return dataRow;
        }

        /// <summary>
        /// Clears the page for a new entry. It resets item data, removes the boxes and creates the
        /// first box from RichBoxOrder, then the goods box, or the name box when goods come first.
        /// </summary>
        protected virtual void ResetFormTabPage(FormTabPage tabpage)
        {
            tabpage.ResetPolozkyWms();

            tabpage.SmazWmsBoxy();

            // RichBoxOrder must hold at least one entry.
            SwiftDimension first = tabpage.RichBoxOrder[0];

            tabpage.CreateWmsBox(first);

            if (first == SwiftDimension.richBoxZbozi)
            {
                if (tabpage.RichBoxOrder.Contains(SwiftDimension.richBoxNazev))
                    tabpage.CreateWmsBox(SwiftDimension.richBoxNazev);
            }
            else
                tabpage.CreateWmsBox(SwiftDimension.richBoxZbozi);

            FocusToFirstNonValid(tabpage, null);
        }

        /// <summary>
        /// Focuses the first invalid box after from, then lets FocusNext react to whether one was
        /// found.
        /// </summary>
        protected void FocusToFirstNonValid(FormTabPage tabpage, RichBox from = null)
        {
            bool focused = false;
            RichBox first = tabpage.GetFirstNonValidRb(from);

            if (first != null)
            {
                FocusedObject = first;
                focused = true;
            }

            FocusNext(tabpage, focused);
        }

        /// <summary>
        /// Runs after focusing; focused tells whether an invalid box was found. The base does
        /// nothing.
        /// </summary>
        protected virtual void FocusNext(FormTabPage tabpage, bool focused)
        {
        }

        /// <summary>
        /// Loads goods info for the page from either an item object or a source, updating zbozi by
        /// reference, then redraws the dimensions.
        /// </summary>
        protected virtual void ProcessBarCodeZbozi(FormTabPage formTabPage, ref int zbozi, int zdroj, int objekt)
        {
            formTabPage.ResetPolozkyWms();

            Datastore ds;
            if (objekt > 0)
                formTabPage.GetZboziInfo(ref zbozi, 0, objekt, GetTypMerneJednotky(), false, WmsDoklad, CisloFunkceWms, Sklad, out ds);
            else
                formTabPage.GetZboziInfo(ref zbozi, zdroj, 0, GetTypMerneJednotky(), false, WmsDoklad, CisloFunkceWms, Sklad, out ds);

            formTabPage.VykresliDimenze();
        }

        /// <summary>
        /// typ_merne_jednotky holds the enum's number, and the default's number is used when it is
        /// not set.
        /// </summary>
        protected TypMerneJednotky GetParamMj(TypMerneJednotky def)
        {
            return (TypMerneJednotky)Convert.ToInt32(GetParametr("typ_merne_jednotky", ((int)def).ToString()));
        }

        protected virtual TypMerneJednotky GetTypMerneJednotky()
        {
            return GetParamMj(TypMerneJednotky.Zakladni);
        }

        /// <summary>
        /// Loads an item by validating the goods box with the object number as a "SetFromEntries"
        /// value. Returns no form when the page has no goods box.
        /// </summary>
        protected SwiftForm NactiPolozkuWmSkUlozeni(FormTabPage formTabPage, int cisloObjektu, int dokladWms, int wmsFunkce)
        {
            SwiftForm form = null;

            if (formTabPage.WmsRichBoxy.TryGetValue(SwiftDimension.richBoxZbozi, out RichBox richBox))
                form = RichBoxValidating(richBox, formTabPage, cisloObjektu.ToString(), "SetFromEntries");

            return form;
        }

        /// <summary>
        /// Opens an existing item for editing or viewing; items in state "R" or "P" are rejected.
        /// </summary>
        protected void NactiPolozkuWmSkEditaci(FormTabPage formTabPage, int nonsubjekt, TypMerneJednotky mj, bool editace, int dokladWms, int wmsFunkce)
        {
            formTabPage.OpenForUpdate = editace;

            ZboziInfoArgs zia;
            Datastore data;

            // The lookup is by the item number in nonsubjekt, with goods, source and object passed
            // as 0.
            FormTabPage.GetZboziInfo(0, 0, 0, mj, out zia, formTabPage.TypPolozky, wmsFunkce, nonsubjekt, "", WmsDoklad, Sklad, 0, out data);

            if (zia.StavWmsPolozky == "R")
                Message.Error("GatWMS022684");

            if (zia.StavWmsPolozky == "P")
                Message.Error("GatWMS022677");

            formTabPage.ResetPolozkyWms();

            formTabPage.SmazWmsBoxy();

            formTabPage.ZIA = zia;
            formTabPage.CisloObjektu = zia.PodkladObjekt;
            formTabPage.SkladPolozka = zia.SkladPolozka;
            formTabPage.PolozkaWms = nonsubjekt;

            // ExtInfo is kept only for a single result row.
            if (data != null && data.Rows.Count == 1)
                formTabPage.ExtInfo = new SwiftDataStore(data.DefaultView.ToTable());
            else
                formTabPage.ExtInfo = null;

            formTabPage.VykresliWmsBoxy(0);

            TabControl.SelectedIndex = TabControl.Controls.IndexOf(formTabPage);

            FocusToFirstNonValid(formTabPage, null);
        }

        /// <summary>
        /// Nastavi text v RichBoxu a provede validaci.
        /// </summary>
        /// <param name="rb"></param>
        /// <param name="page"></param>
        /// <param name="codeValue"></param>
        public void SetTextAndValidate(RichBox rb, FormTabPage page, string codeValue)
        {
            // Sets the text and validates as "SetFromCode"; any form RichBoxValidating returns is
            // not used here.
            rb.Text = codeValue;
            RichBoxValidating(rb, page, codeValue, "SetFromCode");
        }

        /// <summary>
        /// Privolani pozice Kardex.
        /// </summary>
        /// <param name="rb"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        private SwiftForm _PrivolejPozici(RichBox rb, FormTabPage page)
        {
            SwiftForm form = null;

            // Calls up a Kardex position for the box. A "BUSSY" status asks for a login, and the
            // "PrihlaseniKardex" come-back repeats the call with it.
            using (var cowley = NrsCowley.GetCowley(22265, "PrivolaniKardexPozice", 22164))
            {
                cowley.Initialize(new Int32Array(), Caller.Cowley);

                cowley.UserData.Add("wms_doklad", WmsDoklad);
                cowley.Params.SetItem(0, "operator", Uzivatel);
                cowley.Params.SetItem(0, "sklad", page.SkladPolozka);

                // A known default position is requested directly; otherwise the goods and the
                // quantity times PrepocetMj are passed.
                if (rb.DefaultSubject > 0)
                    cowley.Params.SetItem(0, "pozice", rb.DefaultSubject);
                else
                {
                    cowley.Params.SetItem(0, "zbozi", page.ZIA.CisloSubjektu);
                    cowley.Params.SetItem(0, "pocet", page.WmsRichBoxy[SwiftDimension.richBoxPocet].Text.ConvertToDecimal(0) * page.ZIA.PrepocetMj);
                }

                cowley.Params.SetItem(0, "uvolnit", "A");
                cowley.ParamsOK = true;

                cowley.Run();

                if (cowley.OutputParams.RowCount() > 0)
                {
                    string status = cowley.OutputParams.Rows[0]["status"].ToString();
                    if (status == "BUSSY")
                        form = new WmsInputForm(Sklad, Uzivatel, "PrihlaseniKardex", Message.GetMessage("GatWMS023170"), "", Message.GetMessage("GatWMS023171"), true, false, false, false);
                    else
                    {
                        // The returned position reference becomes the box default, and its note
                        // turns green.
                        rb.DefaultText = cowley.OutputParams.Rows[0]["pozice_refer"].ToString();
                        rb.NoteColor = Color.Green;
                    }
                }
            }

            return form;
        }

        /// <summary>
        /// Turns a typed, scanned, browsed or preset value into a box value. It works out the text
        /// to look up and opens the select for the box's kind. It returns a dialog when one is
        /// needed, the select when the user must choose, or the result of _RichBoxValidate.
        /// </summary>
        public virtual SwiftForm RichBoxValidating(RichBox rb, FormTabPage page, string codeValue, string codeType)
        {
            SwiftForm form = null;
            SelectForm newForm = null;
            DataTable codePartsDt = null;

            KeyValueList keyValueList = page.FuserData();

            DataRow dataRow = null;

            int subjekt = 0;
            int objekt = 0;
            string newValue = codeValue;
            // The box counts as invalid until validation succeeds.
            rb.IsValidated = false;
            rb.CodeType = codeType;

            // The five named code types pass the value as is. Any other codeType is a scanned bar
            // code type, whose parts are parsed so the part for this box is used.
            switch (codeType)
            {
                case "SetFromCode":
                case "SetFromEntries":
                case "SetFromMemory":
                case "SetFromBrowse":
                    break;

                case "SetFromKeyboard":

                    // With QuickConfirm, an empty keyboard entry takes the box default.
                    if (rb.QuickConfirm && string.IsNullOrEmpty(newValue))
                    {
                        if (!string.IsNullOrEmpty(rb.DefaultText))
                            newValue = rb.DefaultText;
                    }
                    break;

                default:
                    codePartsDt = ParsovaniCarovehoKoduCwl.GetCodeParts(codeType, codeValue, rb.Key, page.SkladPolozka, Caller.Cowley);

                    // The goods box reads the richBoxvycisloPortin part of the code.
                    newValue = ParsovaniCarovehoKoduCwl.FindCodePart(rb.Key == SwiftDimension.richBoxZbozi ? SwiftDimension.richBoxvycisloPortin : rb.Key, codePartsDt, true);
                    break;
            }

            switch (rb.Key)
            {
                case SwiftDimension.richBoxZbozi:
                    if (page.DeleteDimension)
                        page.SmazDimenze();

                    // "SetFromEntries" passes an object number; every other source looks the goods
                    // up by text.
                    if (codeType == "SetFromEntries")
                        objekt = Convert.ToInt32(codeValue);
                    else
                        dataRow = GetZbozi(Sklad, Uzivatel, "GetZbozi", newValue, keyValueList, out newForm);

                    // The parsed parts are kept so _RichBoxValidate can fill other boxes from the
                    // same scan.
                    if (codePartsDt != null)
                        FlowParams.Reset("codePartsDt", codePartsDt);
                    break;

                case SwiftDimension.richBoxUmisteni1:
                    dataRow = VyberDokladu(Sklad, Uzivatel, "get_umisteni", rb.Key, newValue, keyValueList, Message.GetMessage("GatWMS022756"), "", out newForm);
                    break;

                case SwiftDimension.richBoxUmisteni2:
                    // Target positions are filtered by the goods. use_sklad2 is added when Sklad2
                    // is positive and vydej_z_pozice equals Evaluation.N.
                    keyValueList.Reset("kmenova_karta", page.ZIA.CisloSubjektu);
                    if (Sklad2 > 0 && GetParametr("vydej_z_pozice", "N") == Evaluation.N)
                        keyValueList.Reset("use_sklad2", Evaluation.A);
                    dataRow = VyberDokladu(Sklad, Uzivatel, "get_umisteni2", rb.Key, newValue, keyValueList, Message.GetMessage("GatWMS022756"), "", out newForm);
                    break;

                case SwiftDimension.richBoxZakazka:
                    dataRow = VyberDokladu(Sklad, Uzivatel, "zakazka", rb.Key, newValue, keyValueList, out newForm);
                    break;

                case SwiftDimension.richBoxUtvar:
                    dataRow = VyberDokladu(Sklad, Uzivatel, "utvar", rb.Key, newValue, keyValueList, out newForm);
                    break;

                case SwiftDimension.richBoxObal:
                    dataRow = VyberDokladu(Sklad, Uzivatel, "baleni", rb.Key, newValue, keyValueList, out newForm);
                    break;

                case SwiftDimension.richBoxNakladovyOkruh:
                    dataRow = VyberDokladu(Sklad, Uzivatel, "nakladovy_okruh", rb.Key, newValue, keyValueList, out newForm);
                    break;

                case SwiftDimension.richBoxString1:
                    string nadpis1 = GetParametr("string_1_label", "");
                    string select1 = GetParametr("string_1_select", "");
                    // String boxes open a select only with both a label and a select code;
                    // otherwise the plain text is validated.
                    if (!string.IsNullOrEmpty(nadpis1) && !string.IsNullOrEmpty(select1))
                        dataRow = VyberDokladu(Sklad, Uzivatel, select1, rb.Key, newValue, keyValueList, Message.GetMessage("GatWMS023349", nadpis1), "string_1", out newForm);
                    break;

                case SwiftDimension.richBoxString2:
                    string nadpis2 = GetParametr("string_2_label", "");
                    string select2 = GetParametr("string_2_select", "");
                    if (!string.IsNullOrEmpty(nadpis2) && !string.IsNullOrEmpty(select2))
                        dataRow = VyberDokladu(Sklad, Uzivatel, select2, rb.Key, newValue, keyValueList, Message.GetMessage("GatWMS023349", nadpis2), "string_2", out newForm);
                    break;

                case SwiftDimension.richBoxSarze:

                    bool pouzeStavem;
                    // DohledavatSarzi decides whether batches are looked up. The list is filtered
                    // by the position 1 box and the goods.
                    if (DohledavatSarzi(page, out pouzeStavem))
                    {
                        int misto = 0;

                        if (page.WmsRichBoxy.TryGetValue(SwiftDimension.richBoxUmisteni1, out RichBox umistenirb))
                            misto = umistenirb.Subject;

                        keyValueList.Reset("misto", misto);
                        keyValueList.Reset("zdroj", page.ZIA.CisloSubjektu);

                        //pokud je nastavena volba rozpadu a je malé množství, načítá se rozpad
                        if (string.IsNullOrEmpty(newValue) && pouzeStavem)
                            dataRow = VyberDokladu(Sklad, Uzivatel, "sarze_rozpad", rb.Key, newValue, keyValueList, out newForm);
                        else
                            dataRow = VyberDokladu(Sklad, Uzivatel, "sarze", rb.Key, newValue, keyValueList, out newForm);
                    }
                    break;

                case SwiftDimension.richBoxVyrobniCislo:

                    // An empty serial box opens the "vyrobni_cislo_rozpad" list for the position.
                    if (string.IsNullOrEmpty(newValue))
                    {
                        int misto = 0;

                        if (page.WmsRichBoxy.TryGetValue(SwiftDimension.richBoxUmisteni1, out RichBox umistenirb))
                            misto = umistenirb.Subject;

                        keyValueList.Reset("misto", misto);
                        keyValueList.Reset("zdroj", page.ZIA.CisloSubjektu);
                        dataRow = VyberDokladu(Sklad, Uzivatel, "vyrobni_cislo_rozpad", rb.Key, newValue, keyValueList, out newForm);
                    }
                    else
                    {
                        // The count comes from the quantity text, or from its default when empty,
                        // multiplied by PrepocetMj and rounded up, so "1.5" with PrepocetMj 2
                        // gives 3. Text that fails to convert leaves the count null.
                        int? pocet = null;
                        string pocetTx = "";
                        if (page.WmsRichBoxy.ContainsKey(SwiftDimension.richBoxPocet))
                        {
                            if (!string.IsNullOrEmpty(page.WmsRichBoxy[SwiftDimension.richBoxPocet].Text))
                                pocetTx = page.WmsRichBoxy[SwiftDimension.richBoxPocet].Text;
                            else if (!string.IsNullOrEmpty(page.WmsRichBoxy[SwiftDimension.richBoxPocet].DefaultText))
                                pocetTx = page.WmsRichBoxy[SwiftDimension.richBoxPocet].DefaultText;
                        }

                        if (!string.IsNullOrEmpty(pocetTx))
                        {
                            try
                            {
                                decimal poc = pocetTx.ConvertToDecimal() * page.ZIA.PrepocetMj;
                                pocet = Convert.ToInt32(Math.Ceiling((double)poc));
                            }
                            catch
                            {
                            }
                        }

                        var pvc = new FCreateVC(Sklad, Uzivatel, page.ZIA.CisloSubjektu, pocet, newValue, NewEntryKontrolaStavuVc(page));

                        // && binds tighter than ||. The dialog opens when the value was not
                        // scanned and more than one serial is expected, or when FCreateVC holds a
                        // Pocet other than 1; otherwise its serial numbers are used directly.
                        if (codeType != "SetFromCode" && pocet > 1 || pvc.Pocet != 1)
                            form = pvc;
                        else
                        {
                            newValue = pvc.GetSerialNumbers();
                        }
                    }
                    break;

                case SwiftDimension.richBoxPocet:

                    // A changed quantity on a page with a serial box opens FCreateVC when the
                    // rounded-up count differs from the serials held. For example, 2 serials and a
                    // quantity of 3 open it for 3.
                    if (!string.IsNullOrWhiteSpace(newValue) && page.WmsRichBoxy.ContainsKey(SwiftDimension.richBoxVyrobniCislo))
                    {
                        int pocetPvc = Convert.ToInt32(Math.Ceiling(newValue.ConvertToDecimal(0) * page.ZIA.PrepocetMj));
                        if (pocetPvc > 0 && pocetPvc != page.VyrobniCislaAll.Count)
                        {
                            form = new FCreateVC(Sklad, Uzivatel, page.ZIA.CisloSubjektu, pocetPvc, page.VyrobniCislaAll.ToString("\n", ""), NewEntryKontrolaStavuVc(page));
                        }
                    }
                    break;

                case SwiftDimension.richBoxJakost:
                    dataRow = VyberDokladu(Sklad, Uzivatel, "jakost", rb.Key, newValue, keyValueList, out newForm);
                    break;

                case SwiftDimension.richBoxPodklad:
                    dataRow = VyberDokladu(Sklad, Uzivatel, "get_podklad", rb.Key, newValue, keyValueList, out newForm);
                    break;

                case SwiftDimension.richBoxVarianta:
                    keyValueList.Reset("zdroj", page.ZIA.CisloSubjektu);

                    dataRow = VyberDokladu(Sklad, Uzivatel, "varianta", rb.Key, newValue, keyValueList, out newForm);
                    break;

                case SwiftDimension.richBoxvyrobniPrikaz:
                    dataRow = VyberDokladu(Sklad, Uzivatel, "vyrobni_prikaz", rb.Key, newValue, keyValueList, out newForm);
                    break;

                case SwiftDimension.richBoxOperaceVyrobnihoPrikazu:
                    dataRow = VyberDokladu(Sklad, Uzivatel, "operace_vyrobniho_prikazu", rb.Key, newValue, keyValueList, out newForm);
                    break;

                case SwiftDimension.richBoxUzId1:
                    dataRow = VyberDokladu(Sklad, Uzivatel, "uzID1", rb.Key, newValue, keyValueList, out newForm);
                    break;
            }

            // A dialog wins over a select form, and a select form over direct validation.
            if (form == null)
            {
                if (newForm == null)
                {
                    // With no row, a synthetic row carries the value so validation still runs. For
                    // the goods box its "objekt" column lets RichBoxValidate load the object
                    // number given by "SetFromEntries".
                    if (dataRow == null)
                    {
                        //ciselna tabulka nevratila hodnotu - aby se hlaska provedla
                        DataTable dt = new DataTable();

                        dt.Columns.Add(new DataColumn("subjekt", typeof(int)));
                        dt.Columns.Add(new DataColumn("reference", typeof(string)));
                        dt.Columns.Add(new DataColumn("objekt", typeof(int)));

                        dataRow = dt.NewRow();

                        dataRow["subjekt"] = subjekt;
                        dataRow["reference"] = newValue;
                        dataRow["objekt"] = objekt;
                    }

                    form = _RichBoxValidate(rb, page, dataRow, codeType);
                }
                else
                    form = newForm;
            }



            return form;
        }
        /// <summary>
        /// Validates the box from the row and runs ValidateStateChanged. It applies serial and
        /// multi-dimension follow-ups, refocuses, then calls ValidateAfter.
        /// </summary>
        private SwiftForm _RichBoxValidate(RichBox rb, FormTabPage tabPage, DataRow dataRow, string codeType)
        {
            rb.IsValidated = RichBoxValidate(rb, tabPage, dataRow);

            ValidateStateChanged(rb, tabPage, codeType);

            if (rb.IsValidated)
            {
                if (rb.Key == SwiftDimension.richBoxVyrobniCislo)
                {
                    // Serial numbers are split into VyrobniCislaAll on any line break style.
                    string[] vyrobniCislaArray = Regex.Split(rb.Text, "\r\n|\r|\n");
                    tabPage.VyrobniCislaAll = new StringArray(vyrobniCislaArray);
                    if (tabPage.WmsRichBoxy.TryGetValue(SwiftDimension.richBoxPocet, out RichBox textBoxPocet))
                    {
                        textBoxPocet.Text = "";
                        textBoxPocet.IsValidated = false;
                        // The "vkladani_vyrobnich_cisel" column marks rows built from the serial
                        // entry dialog.
                        bool vkladaniVyrobnichCisel = dataRow.Table.Columns.Contains("vkladani_vyrobnich_cisel") && dataRow["vkladani_vyrobnich_cisel"].ToString() == Evaluation.A;

                        // The quantity is the serial count divided by PrepocetMj, so 6 serials
                        // with PrepocetMj 12 give 0.5.
                        decimal pocet = (decimal)tabPage.VyrobniCislaAll.Count / tabPage.ZIA.PrepocetMj;
                        string pocetTx = Services.DecimalOn2Digits(pocet);
                        // The quantity box is validated when serials came from the dialog, when
                        // there are several, or when one serial matches the default quantity. A
                        // single serial otherwise only fills the text.
                        if (vkladaniVyrobnichCisel || tabPage.VyrobniCislaAll.Count > 1 || tabPage.VyrobniCislaAll.Count == 1 && textBoxPocet.DefaultText.ConvertToDecimal(0) == pocet)
                            SetTextAndValidate(textBoxPocet, tabPage, pocetTx);
                        else if (tabPage.VyrobniCislaAll.Count == 1)
                            textBoxPocet.Text = pocetTx;
                    }
                }

                if (rb.Key == SwiftDimension.richBoxZbozi && rb.IsValidated)
                {
                    // With SetMultiDimension, each other box gets its part of the same scanned
                    // code and is validated when a part is found.
                    if(tabPage.SetMultiDimension)
                    {
                        if (FlowParams.TryGetValue("codePartsDt", out object codePartsDtObj))
                        {
                            if (codePartsDtObj is DataTable codePartsDt)
                            {
                                foreach (SwiftDimension key in tabPage.WmsRichBoxy.Keys)
                                {
                                    RichBox rb2 = tabPage.WmsRichBoxy[key];
                                    if (rb2.Key != rb.Key)
                                    {
                                        string newValue2 = ParsovaniCarovehoKoduCwl.FindCodePart(rb2.Key == SwiftDimension.richBoxZbozi ? SwiftDimension.richBoxvycisloPortin : rb2.Key, codePartsDt, false);
                                        if (!string.IsNullOrEmpty(newValue2))
                                        {
                                            SetTextAndValidate(rb2, tabPage, newValue2);
                                        }
                                    }
                                }
                            }

                        }
                    }
                    
                }
            }

            // The page is selected again and focus goes to the first invalid box after this one.
            TabControl.SelectedIndex = TabControl.Controls.IndexOf(tabPage);
            FocusToFirstNonValid(tabPage, rb);


            return ValidateAfter(rb, tabPage);
        }

        /// <summary>
        /// With auto_confirm, the entry is saved as soon as no box is invalid.
        /// </summary>
        protected virtual SwiftForm ValidateAfter(RichBox rb, FormTabPage page)
        {
            SwiftForm form = null;

            if (GetParametr("auto_confirm", "N") == Evaluation.A)
            {
                if (page.GetFirstNonValidRb(null) == null)
                {
                    form = NewEntryCreateStart(page);
                }
            }

            return form;
        }

        /// <summary>
        /// Reads the box value from the row according to the key and decides validity. It writes
        /// text, note and subject, applies the Confirmed rule and keeps the Kardex marker.
        /// </summary>
        protected virtual bool RichBoxValidate(RichBox rb, FormTabPage tabPage, DataRow dataRow)
        {
            string newValue = rb.Text;
            string newNote = "";
            int subjekt = 0;
            bool validated = false;

            switch (rb.Key)
            {
                case SwiftDimension.richBoxZbozi:

                    if (dataRow != null)
                    {
                        string reference = "";

                        // An "objekt" column means the goods come from an item object, with the
                        // subject returned by reference; otherwise the select's own columns supply
                        // goods and references.
                        if (dataRow.Table.Columns.Contains("objekt"))
                        {
                            int objekt = Datastore.GetItemInt32(dataRow, "objekt");
                            ProcessBarCodeZbozi(tabPage, ref subjekt, 0, objekt);
                            newValue = SqlSelect.GetReference(subjekt);
                            reference = newValue;
                        }
                        else
                        {
                            int zdroj = Datastore.GetItemInt32(dataRow, "_zdroj");
                            subjekt = Datastore.GetItemInt32(dataRow, "zbozi");
                            reference = Datastore.GetItemString(dataRow, "_zdroj_refer");
                            newValue = Datastore.GetItemString(dataRow, "_zbozi_refer");
                            ProcessBarCodeZbozi(tabPage, ref subjekt, zdroj, 0);
                        }

                        // The source reference becomes the note when it differs from the goods
                        // reference.
                        if (newValue != reference)
                            newNote = reference;

                        if (subjekt > 0 && !string.IsNullOrEmpty(newValue))
                            validated = true;
                    }
                    break;

                case SwiftDimension.richBoxUmisteni1:

                    if (dataRow != null)
                    {
                        // For these boxes the row's first column is the subject and the second the
                        // text.
                        subjekt = Datastore.GetItemInt32(dataRow, 0);
                        newValue = Datastore.GetItemString(dataRow, 1);
                        if (subjekt > 0 && !string.IsNullOrEmpty(newValue))
                            validated = true;
                    }
                    break;

                case SwiftDimension.richBoxUmisteni2:
                    if (dataRow != null)
                    {
                        subjekt = Datastore.GetItemInt32(dataRow, 0);
                        newValue = Datastore.GetItemString(dataRow, 1);
                        if (subjekt > 0 && !string.IsNullOrEmpty(newValue))
                            validated = true;
                    }
                    break;

                case SwiftDimension.richBoxVarianta:
                case SwiftDimension.richBoxZakazka:
                case SwiftDimension.richBoxUtvar:
                case SwiftDimension.richBoxNakladovyOkruh:
                case SwiftDimension.richBoxPodklad:
                case SwiftDimension.richBoxvyrobniPrikaz:
                case SwiftDimension.richBoxOperaceVyrobnihoPrikazu:
                case SwiftDimension.richBoxJakost:
                case SwiftDimension.richBoxUzId1:
                case SwiftDimension.richBoxObal:

                    if (dataRow != null)
                    {
                        subjekt = Datastore.GetItemInt32(dataRow, 0);
                        newValue = Datastore.GetItemString(dataRow, 1);

                        if (subjekt > 0 && !string.IsNullOrEmpty(newValue))
                            validated = true;
                    }
                    break;

                case SwiftDimension.richBoxSarze:
                    if (dataRow != null)
                    {
                        subjekt = Datastore.GetItemInt32(dataRow, 0);
                        newValue = Datastore.GetItemString(dataRow, 1);
                        bool pouzeStavem;
                        // A batch is valid with text and either a subject or, when DohledavatSarzi
                        // is false, no subject.
                        if (!string.IsNullOrEmpty(newValue) && (subjekt > 0 || !DohledavatSarzi(tabPage, out pouzeStavem)))
                            validated = true;
                    }
                    break;

                case SwiftDimension.richBoxcenaJedn:
                case SwiftDimension.richBoxPocet:

                    if (dataRow != null)
                        newValue = Datastore.GetItemString(dataRow, 1);

                    if (!string.IsNullOrWhiteSpace(newValue))
                    {
                        decimal cislo = 0;
                        try
                        {
                            // Unconvertible text raises GatWMS023172, and negative numbers raise
                            // GatWMS022566.
                            cislo = newValue.ConvertToDecimal();
                        }
                        catch
                        {
                            Message.Error("GatWMS023172", newValue);
                        }

                        if (cislo < 0)
                            Message.Error("GatWMS022566");

                        // The quantity note comes from tabPage._ZobrazDruhouJednotku.
                        if (rb.Key == SwiftDimension.richBoxPocet)
                            newNote = tabPage._ZobrazDruhouJednotku(rb);

                        validated = true;
                    }
                    break;

                case SwiftDimension.richBoxString1:
                case SwiftDimension.richBoxString2:
                    newValue = Datastore.GetItemString(dataRow, 1);

                    if (!string.IsNullOrWhiteSpace(newValue))
                    {
                        validated = true;
                    }

                    // The first column becomes the subject only when it differs from the text and
                    // converts to a non-zero number.
                    string cisloText = dataRow[0].ToString();
                    if (cisloText != newValue)
                    {
                        int cislo = 0;
                        try
                        {
                            cislo = Convert.ToInt32(cisloText);
                        }
                        catch
                        {
                            cislo = 0;
                        }
                        if (cislo != 0)
                            subjekt = cislo;
                    }


                    break;

                case SwiftDimension.richBoxVyrobniCislo:
                case SwiftDimension.richBoxMj:
                case SwiftDimension.richBoxUzId2:
                    newValue = Datastore.GetItemString(dataRow, 1);

                    if (!string.IsNullOrWhiteSpace(newValue))
                    {
                        validated = true;
                    }
                    break;

                case SwiftDimension.richBoxExpirace:
                case SwiftDimension.richBoxDatumVyroby:

                    newValue = Datastore.GetItemString(dataRow, 1);

                    if (!string.IsNullOrWhiteSpace(newValue))
                    {
                        // A date typed differently from day.month.year gets the normalized form as
                        // its note.
                        DateTime? datum = newValue.ConvertToDateTime();
                        if (datum != null)
                        {
                            if (newValue != datum.Value.ToString("d.M.yyyy"))
                                newNote = datum.Value.ToString("d.M.yyyy");
                            else
                                newNote = string.Empty;
                        }

                        validated = true;
                    }
                    else
                        newNote = string.Empty;

                    break;
            }

            rb.Text = newValue;
            rb.Note = newNote;
            rb.Subject = subjekt;

            if (validated && rb.Confirmed)
            {
                // A Confirmed box must match its default by subject, or by compared text when
                // there is no default subject. For example, default subject 15 with a chosen 16 is
                // rejected with GatWMS023173.
                if (rb.Subject != rb.DefaultSubject || rb.DefaultSubject == 0 && !Services.CompareValues(rb.DataType, rb.DefaultText, rb.Text))
                {
                    validated = false;
                    Message.Warning("GatWMS023173", rb.Label, rb.Subject.ToString(), rb.Text, rb.DefaultSubject.ToString(), rb.DefaultText);
                }
            }

            // pokud je kardex tak se uloji do note pole
            switch (rb.Key)
            {
                case SwiftDimension.richBoxUmisteni1:

                    // For Kardex positions the "[KARDEX]" marker is removed once valid and added
                    // while invalid, which lets an emptied box call up the position.
                    if (tabPage.ZIA.Umisteni1Kardex == Evaluation.A)
                    {
                        if (validated)
                            rb.Note = rb.Note.Replace("[KARDEX]", "");
                        else if (rb.Note.IndexOf("[KARDEX]") < 0)
                            rb.Note += "[KARDEX]";
                    }
                    break;

                case SwiftDimension.richBoxUmisteni2:
                    if (tabPage.ZIA.Umisteni2Kardex == Evaluation.A)
                    {
                        if (validated)
                            rb.Note = rb.Note.Replace("[KARDEX]", "");
                        else if (rb.Note.IndexOf("[KARDEX]") < 0)
                            rb.Note += "[KARDEX]";
                    }
                    break;
            }

            return validated;
        }

        /// <summary>
        /// Base: batches are always looked up, and an empty batch opens the "sarze_rozpad" list.
        /// </summary>
        protected virtual bool DohledavatSarzi(FormTabPage tabPage, out bool pouzeStavem)
        {
            pouzeStavem = true; //pokud je nastavena volba rozpadu a je malé množství, načítá se rozpad
            return true;
        }

        /// <summary>
        /// Switches Sklad to the warehouse the "sklad_from_podklad" query returns. Podklad must be
        /// set first, since the query reads it through FuserData and the argument itself is not
        /// read.
        /// </summary>
        protected virtual void ZmenaSkladuPodlePodkladu(int podklad)
        {
            KeyValueList queryParams = FuserData();

            var skladDS = GetDataCwl.GetDatastore(Caller.Cowley, "sklad_from_podklad", queryParams, null, null, out _);

            // Only a single non-zero result different from Sklad changes it.
            if (skladDS.RowCount() == 1)
            {
                int sklad = skladDS.GetItemInt32(0, 0, 0);
                if (sklad != 0 && sklad != Sklad)
                    Sklad = sklad;
            }
        }

        /// <summary>
        /// Extra condition for closing without the question; true in the base.
        /// </summary>
        protected virtual bool JeVseSplneno()
        {
            return true;
        }

        /// <summary>
        /// Builds a print form for items with sablona_wms_polozka. The copy count comes from the
        /// expression for the first item and falls back to defaultPocetKopii when 0. No form is
        /// made while the count stays 0.
        /// </summary>
        protected SwiftForm TiskPolozky(string flowKey, Int32Array wmsPolozky, int defaultPocetKopii)
        {
            SwiftForm form = null;

            int pocetKopii = 0;
            int tiskPtrPolozkyShablona = Convert.ToInt32(GetParametr("sablona_wms_polozka", "0"));
            int tiskPtrPolozkyPocetKopii = Convert.ToInt32(GetParametr("vyraz_pocet_kopii_wms_polozka", "0"));

            if (tiskPtrPolozkyShablona > 0)
            {
                if (tiskPtrPolozkyPocetKopii > 0)
                {
                    KeyValueList selDataExpParams = new KeyValueList(true);
                    selDataExpParams.Add("subjekt", wmsPolozky[0]);
                    selDataExpParams.Add("vyraz", tiskPtrPolozkyPocetKopii);

                    var pocetKopiiDs = GetDataCwl.GetDatastore(Caller.Cowley, "sql_vyraz", selDataExpParams, null, null, out _);

                    if (pocetKopiiDs.RowCount() > 0)
                        pocetKopii = pocetKopiiDs.GetItemInt32(0, 0, 0);
                }

                if (pocetKopii == 0)
                    pocetKopii = defaultPocetKopii;

                if (pocetKopii > 0)
                    form = new TiskForm(Sklad, Uzivatel, flowKey, (int)ClsEnum.wmsPolozka, GetParametr("transformace_wms_polozka", ""), tiskPtrPolozkyShablona, GetParametr("tiskarna_wms_polozka", ""), "", pocetKopii, wmsPolozky, false, false);
            }

            return form;
        }

        /// <summary>
        /// Query code that overrides can replace.
        /// </summary>
        protected virtual string JeVseVydanoCode()
        {
            return "je_vydano";
        }

        /// <summary>
        /// After a valid value, runs the ZmenaAtributu helper, whose output can change other boxes.
        /// SetAble blocks re-entry during the run, since SetTextAndValidate below validates other
        /// boxes and calls this method again.
        /// </summary>
        public virtual void ValidateStateChanged(RichBox rb, FormTabPage tabPage, string codeType)
        {
            if (rb.IsValidated && rb.SetAble)
            {
                try
                {
                    rb.SetAble = false; // semafor

                    List<SwiftDimension> seznamDimenzi = new List<SwiftDimension>();

                    string zmenaAtributu = GetParametr("zmena_atributu", "");

                    string[] dimenze = new string[0];

                    // zmena_atributu lists SwiftDimension names separated by commas. Enum.Parse is
                    // case sensitive here and throws on unknown names.
                    if (!string.IsNullOrEmpty(zmenaAtributu))
                        dimenze = zmenaAtributu.Split(',');

                    foreach (string jedna in dimenze)
                    {
                        SwiftDimension k = (SwiftDimension)Enum.Parse(typeof(SwiftDimension), jedna, false);
                        if (!seznamDimenzi.Contains(k))
                            seznamDimenzi.Add(k);
                    }

                    // A listed box sends the page's values as a params table and applies the
                    // returned values. Other boxes pass the page and box objects, and nothing is
                    // applied here.
                    bool zpracovat = seznamDimenzi.Contains(rb.Key);

                    using (INrsCowley cowley = NrsCowley.GetCowley(22265, "ZmenaAtributu", 22164))
                    {

                        Int32Array dokladyWms = new Int32Array();
                        cowley.Initialize(dokladyWms, Caller.Cowley);

                        if (zpracovat)
                        {
                            Datastore dsparams = new Datastore();
                            dsparams.TableName = "params";

                            dsparams.AddRow(dsparams.NewRow());
                            dsparams.Columns.Add("key", typeof(string));
                            dsparams.SetItem(0, "key", rb.Key.ToString());

                            dsparams.Columns.Add("text_value", typeof(string));
                            dsparams.SetItem(0, "text_value", rb.Text);

                            dsparams.Columns.Add("subject_value", typeof(int));
                            dsparams.SetItem(0, "subject_value", rb.Subject);

                            dsparams.Columns.Add("wms_funkce", typeof(int));
                            dsparams.SetItem(0, "wms_funkce", CisloFunkceWms);

                            dsparams.Columns.Add("wms_doklad", typeof(int));
                            dsparams.SetItem(0, "wms_doklad", WmsDoklad);

                            dsparams.Columns.Add("wms_polozka", typeof(int));
                            dsparams.SetItem(0, "wms_polozka", tabPage.PolozkaWms);

                            dsparams.Columns.Add("podklad", typeof(int));
                            dsparams.SetItem(0, "podklad", Podklad);

                            dsparams.Columns.Add("zbozi", typeof(int));
                            dsparams.SetItem(0, "zbozi", tabPage.ZIA.CisloSubjektu);

                            dsparams.Columns.Add("sklad_polozka", typeof(int));
                            dsparams.SetItem(0, "sklad_polozka", tabPage.SkladPolozka);

                            dsparams.Columns.Add("baleni", typeof(int));
                            dsparams.SetItem(0, "baleni", tabPage.ZIA.Baleni);

                            dsparams.Columns.Add("prepocet_mj", typeof(decimal));
                            dsparams.SetItem(0, "prepocet_mj", tabPage.ZIA.PrepocetMj);

                            // Every valid box adds a subject column and a "_refer" text column
                            // named after its key.
                            foreach (SwiftDimension key2 in tabPage.WmsRichBoxy.Keys)
                            {
                                RichBox rb2 = tabPage.WmsRichBoxy[key2];
                                if (rb2.IsValidated)
                                {
                                    if (!dsparams.ColumnsContains(key2.ToString()))
                                        dsparams.Columns.Add(key2.ToString(), typeof(int));

                                    dsparams.SetItem(0, key2.ToString(), rb2.Subject);
                                    if (!dsparams.ColumnsContains(key2.ToString() + "_refer"))
                                        dsparams.Columns.Add(key2.ToString() + "_refer", typeof(string));
                                    dsparams.SetItem(0, key2.ToString() + "_refer", rb2.Text);
                                }
                            }

                            cowley.UserData.Add("ds_params", dsparams);
                        }
                        else
                        {
                            cowley.UserData.Add("tabPage", tabPage);
                            cowley.UserData.Add("richBox", rb);
                            cowley.UserData.Add("codeType", codeType);
                        }

                        cowley.ParamsOK = true;
                        cowley.Run();

                        if (zpracovat)
                        {
                            Datastore output = cowley.OutputParams;

                            foreach (DataColumn dc in output.Columns)
                            {
                                // Output columns map to boxes by name. key or key_refer sets and
                                // validates the text when non-empty, key_def or key_refer_def sets
                                // the default, and key_note the note.
                                foreach (SwiftDimension key2 in tabPage.WmsRichBoxy.Keys)
                                {
                                    string value = Convert.ToString(output.Rows[0][dc.ColumnName]);

                                    RichBox rb2 = tabPage.WmsRichBoxy[key2];

                                    if (dc.ColumnName == key2.ToString() || dc.ColumnName == key2.ToString() + "_refer")
                                    {
                                        if (!string.IsNullOrEmpty(value))
                                        {
                                            SetTextAndValidate(rb2, tabPage, value);
                                        }
                                        break;
                                    }
                                    else if (dc.ColumnName == key2.ToString() + "_def" || dc.ColumnName == key2.ToString() + "_refer_def")
                                    {
                                        rb2.DefaultText = value;
                                        break;
                                    }
                                    else if (dc.ColumnName == key2.ToString() + "_note")
                                    {
                                        rb2.Note = value;
                                        break;
                                    }
                                }
                            }

                            // A positive sklad_polozka in the output replaces the page's
                            // warehouse.
                            if (output.Columns.Contains("sklad_polozka"))
                            {
                                int skladTemp = output.GetItemInt32(0, "sklad_polozka", 0);
                                if (skladTemp > 0)
                                    tabPage.SkladPolozka = skladTemp;
                            }
                        }
                    }
                }
                finally
                {
                    // SetAble is restored even when the helper throws.
                    rb.SetAble = true;
                }
            }
        }

        /// <summary>
        /// Searches for a document with the same header values through the "hledej_doklad" query.
        /// It returns the first column of the first row, or 0, and creates nothing.
        /// </summary>
        protected int DohledejNeboZalozDokladWms()
        {
            int doklad = 0;

            KeyValueList p = FuserData();
            p.Reset("zdroj", Zdroj);
            p.Reset("umisteni1", Umisteni1);
            p.Reset("umisteni2", Umisteni2);
            p.Reset("sklad2", Sklad2);
            p.Reset("utvar", Utvar);
            p.Reset("nakladovy_okruh", NakladovyOkruh);
            p.Reset("obchodni_pripad", Zakazka);
            p.Reset("prepravni_zarizeni", PrepravniZarizeni);

            var hledejDokladDS = GetDataCwl.GetDatastore(Caller.Cowley, "hledej_doklad", p, null, null, out _);

            if (hledejDokladDS.RowCount() > 0)
                doklad = hledejDokladDS.GetItemInt32(0, 0, 0);

            return doklad;
        }

        /// <summary>
        /// Adds Zakazka to the context of functions started from here when one is set.
        /// </summary>
        protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
        {
            base.NastavKontext(funkce, ref kontext, inputParams);

            if (Zakazka > 0)
                kontext.Reset(KontextKeys.HT_KEY_ZAKAZKA, Zakazka);
        }

        #endregion Private Methods
    }
}
