/*
 * Packing screen built on F22002 that ties the WMS document to a shipment. Creating a new document
 * picks a source document, checks its issue position and picking state, warns about related
 * documents, then lets the user pick an existing shipment or create one, checks the transport
 * method and inserts the WMS document with that shipment. The close menu adds two actions: realize
 * the document and close its linked shipment through a follow-up function, or realize it and start
 * another shipment with a fresh WMS document on the same source. The _Zasilka field carries the
 * shipment, its folder and the transport decision between these steps. _KontrolovatPocet switches
 * the item-count comparison in RealizeCheck.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Base;
using WMS;
using WMS.Properties;

namespace WMS
{
    internal class F22102 : F22002
    {
        /// <summary>
        /// Extra tab page added to the inherited tab control for shipment details.
        /// </summary>
        private InfoTabPage _TabZasilkaInfo;
        /// <summary>
        /// Current shipment context; null until it is loaded from the database, chosen or created.
        /// </summary>
        private ZasilkaCreateInfo _Zasilka = null;
        /// <summary>
        /// While true, RealizeCheck compares scanned items with the document's items before
        /// realizing.
        /// </summary>
        private bool _KontrolovatPocet = true;

        public F22102(FFunction.FunctionInfo fi, System.Collections.Hashtable ht)
            : base(fi, ht)
        {
            _TabZasilkaInfo = new InfoTabPage("Zásilka", 3);
            TabControl.TabPages.Add(_TabZasilkaInfo);
            _Zasilka = null;
        }

        protected override void BeforeLoadFunction()
        {
            base.BeforeLoadFunction();

            // v případě, že existuje doklad uložený v databázi a obsahuje zásilku, zpracuju informace o zásilce pro předvyplnění
            if (DokladSPodkladem && _Zasilka == null)
            {
                Retrieve ret = new Retrieve("get_poradac_zasilek");
                ret.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
                DataTable dt = ret.RetrieveDT();
                // The context is filled only when exactly one folder and shipment row comes back;
                // otherwise _Zasilka stays null and is built later with folder 0.
                if (dt.Rows.Count == 1)
                {
                    // The class number is stored as an absolute value because PodkladClassNumber
                    // may be negative.
                    _Zasilka = new ZasilkaCreateInfo(DokladWMSArgs.Podklad.Value, Math.Abs(PodkladClassNumber)
                        , Convert.ToInt32(dt.Rows[0]["poradac_zasilek"]));
                    _Zasilka.Zasilka = Convert.ToInt32(dt.Rows[0]["zasilka"]);
                }
            }
        }

        private bool _NovaZasilka()
        {
            using (Base.Trace.TraceScope trace = Base.Others.Trace.CreateScope("_NovaZasilka", this))
            {
                try
                {
                    bool vysledek = false;
                    _KontrolovatPocet = false;  // Pouze pro stornování poslední položky.
                    Retrieve ret = new Retrieve("pocet_k_zabaleni_intelek");
                    ret.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
                    DataTable dt = ret.RetrieveDT();
                    // A failed query leaves vysledek false, so the form stays open.
                    if (ret.IsSuccess)
                    {
                        // pokud existují položky k zabalení, jsou nabídnuty k zabalení
                        if ((dt.Rows.Count > 0))
                        {
                            if (Base.QuestionForm.Show(Base.Message.AnoNe, Base.Message.GetMessage("Založit novou zásilku?")) == (int)QuestionDialogResult.Yes)
                            {
                                // A new context gets folder 0, which makes VytvorNovouZasilku ask
                                // for a folder; an existing context with a known folder skips that
                                // question and allows changing the shipment.
                                if (_Zasilka == null)
                                    _Zasilka = new ZasilkaCreateInfo(DokladWMSArgs.Podklad.Value, Math.Abs(PodkladClassNumber), 0);
                                // pokud je doklad již realizován nemusí se realizovat
                                vysledek = _DWMSRealizovan;
                                if (!vysledek)
                                    vysledek = RealizeWmsDocument(true);
                                // The new shipment is created only after the current document is
                                // realized, whether it was realized before or in this step.
                                if (vysledek)
                                {
                                    VytvorNovouZasilku(ref _Zasilka);
                                    // A positive id means a new WMS document was created for the
                                    // same source, and the form is reset to show it.
                                    int dokladWmsId = _ZalozDoklad(_Zasilka);
                                    if (dokladWmsId > 0)
                                    {
                                        ResetFormToNewDWMS(dokladWmsId);
                                    }

                                    // The result is true even when the WMS document could not be
                                    // created, because the shipment already exists at this point.
                                    vysledek = true;
                                }
                            }
                        }
                        else if (!_DWMSRealizovan && Base.QuestionForm.Show(Base.Message.AnoNe,
                                                        Base.Message.GetMessage("Neexistují položky k zabalení do nové zásilky. Realizovat doklad?")) ==
                                 (int)QuestionDialogResult.Yes)
                            vysledek = RealizeWmsDocument(true);
                    }
                    return vysledek;
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex, trace);
                    return false;
                }
            }
        }

        private bool _RealizujAUzavriZasilku()
        {
            using (Base.Trace.TraceScope trace = Base.Others.Trace.CreateScope("_RealizujAUzavriZasilku", this))
            {
                bool vysledek = false;
                try
                {
                    // vždy se realizuje i provází
                    vysledek = DokladWMSArgs.Stav != "R" ? RealizeWmsDocument(true) : true;
                    if (vysledek)
                    {
                        int zasilka = 0;
                        XmlCommunicator.XMLRunArgs run_args = new XmlCommunicator.XMLRunArgs(22601, 22236);
                        // Příprava uživatelských dat
                        UserDataParams par = new UserDataParams(Finfo.Funkce);
                        par.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
                        run_args.UserData.Add(par);

                        // zjištění zásilky, která se má uzavřít
                        FSelect.Config confsel = new FSelect.Config("get_navazana_zasilka", par);
                        // The shipment to close is looked up from the WMS document through the
                        // "get_navazana_zasilka" list.
                        using (FSelect fsel = new FSelect(confsel))
                        {
                            zasilka = fsel.GetIntValue;
                        }
                        if (zasilka > 0)
                        {
                            // kontrola parametru nazna_funkce a doplnění parametrů do vazby
                            if (_ParametryNavazneFunkce(ref run_args))
                            {
                                run_args.SubjectID.Add(zasilka);
                                XmlCommunicator.XmlResult res;
                                XML.RunFunction(run_args, out res);
                            }
                        }
                        else
                        {
                            Base.Message.Error("Nepodařilo se dohledat zásilku k uzavření.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are reported, and the returned value comes from the realization
                    // step alone.
                    Globals.CatchEx(ex, trace);
                }
                return vysledek;
            }
        }

        private bool _ParametryNavazneFunkce(ref XmlCommunicator.XMLRunArgs args)
        {
            // The follow-up function supplies printer, template, invoice and copy-count settings,
            // copied only when that function defines them.
            int navaznaFunkce = Params.GetInt32Value("navazna_funkce", 0);
            if (navaznaFunkce > 0)
            {
                FunctionParams fDoklad = new FunctionParams(navaznaFunkce);
                string[] pom = new string[] { "tiskarna", "sablona_vydejka", "sablona_faktura", "sablona_zapujcka", "generovat_fakturu_vyraz", "poradac_faktur_vyraz", "pocet_kopii_vydejka", "pocet_kopii_faktura", "pocet_kopii_zapujcka" };
                //Vrěti LP hodnoty z navazné funkce
                foreach (var par in pom)
                {
                    if (fDoklad.Exists(par))
                        args.Parametry.Add(par, fDoklad.Value(par));
                }
                return true;
            }
            return false;
        }

        public static void VytvorNovouZasilku(ref ZasilkaCreateInfo zasilka)
        {
            XmlCommunicator.XMLRunArgs run_args = new XmlCommunicator.XMLRunArgs();

            // A missing folder starts the interactive path with checks; a known folder goes
            // straight to picking the cargo piece and allows changing the shipment.
            if (zasilka.PoradacZasilek <= 0)
            {
                // The loop repeats until a folder is picked that has no shipments from other
                // folders for this document, or until the user gives up with a silent exception.
                while (true)
                {
                    FSelect.Config conf = new FSelect.Config("poradac_zasilek", FSelect.ButtonsEnum.OkStorno, true, true);
                    conf.Nadpis = Base.Message.GetMessage("Výběr pořadače zásilek");
                    using (FSelect fsel = new FSelect(conf))
                    {
                        zasilka.PoradacZasilek = fsel.GetIntValue;
                    }
                    // Cancelling the folder list yields 0 and stops with an error.
                    if (zasilka.PoradacZasilek <= 0)
                        throw new FFunction.FFunctionException("Pořadač zásilek musí být zadán.");

                    if (_ZasilkyJinychPoradacu(zasilka))
                    {
                        if (Base.QuestionForm.Show(Base.Message.AnoNe,
                                                   Base.Message.GetMessage("K výdejce existuje zásilka z jiného pořadače. Přejete si vybrat jiný pořadač zásilek?")) ==
                            (int)QuestionDialogResult.Yes)
                        {
                            continue;
                        }
                        throw new FFunction.FSilentException();
                    }
                    break;
                }

                // pokud existuje navázaná zásilka, je nabídnuto, že existuje a je se možnost ptát, zdali založit další
                if (_PosledniZasilka(zasilka))
                {
                    if (Base.QuestionForm.Show(Base.Message.AnoNe,
                                               Base.Message.GetMessage("K dokladu již existuje navázaná zásilka z daného pořadače! Pokračovat?")) ==
                        (int)QuestionDialogResult.Yes)
                    {
                        run_args.Parametry.Add("povolit_zmenu_zasilky", "A");
                    }
                    else
                        throw new FFunction.FSilentException();
                }
                // KontrolaDopravy is true from the constructor, so a new context always gets the
                // transport check here.
                if (zasilka.KontrolaDopravy)
                    _KontrolaDopravy(ref zasilka, true);
            }
            else
            {
                run_args.Parametry.Add("povolit_zmenu_zasilky", "A");
            }

            UserDataParams par = new UserDataParams();
            par.AddParameter("poradac_zasilek", zasilka.PoradacZasilek);
            // Cargo pieces are listed for the chosen folder only.
            FSelect.Config conf1 = new FSelect.Config("nakladovy_kus", FSelect.ButtonsEnum.OkStorno, par, false, true);
            conf1.Nadpis = Base.Message.GetMessage("Výběr nákladového kusu");
            int nakladovy_kus;
            using (FSelect fsel = new FSelect(conf1))
            {
                nakladovy_kus = fsel.GetIntValue;
            }
            if (nakladovy_kus <= 0)
                throw new FFunction.FFunctionException("Nákladový kus musí být zadán.");

            run_args.Parametry.Add("poradac_zasilek", zasilka.PoradacZasilek);
            run_args.Parametry.Add("nakladovy_kus", nakladovy_kus);

            // The server function depends on the source class: class 211 uses 22592, any other
            // class, such as 214, uses 22609.
            run_args.FunctionID = (zasilka.PodkladClassNumber == 211) ? 22592 : 22609;
            run_args.SubjectID.Add(zasilka.Podklad);
            XmlCommunicator.XmlResult res;
            var ok = XML.RunFunction(run_args, out res);
            // The new shipment number is read from the first returned record and written back into
            // the shared context.
            zasilka.Zasilka = Convert.ToInt32(res.ResultedRecords[0]);
        }

        private static void _KontrolaDopravy(ref ZasilkaCreateInfo zasilka, bool nova_zasilka)
        {
            Retrieve ret;
            // A new shipment is checked against its folder, an existing one against the shipment
            // itself; both are checked for the same source document.
            if (nova_zasilka)
            {
                ret = new Retrieve("doprava_nova_zasilka");
                ret.AddParameter("poradac_zasilek", zasilka.PoradacZasilek);
            }
            else
            {
                ret = new Retrieve("doprava_existujici_zasilka");
                ret.AddParameter("zasilka", zasilka.Zasilka);
            }
            ret.AddParameter(PAR_PODKLAD, zasilka.Podklad);
            DataTable dt = ret.RetrieveDT();
            // Anything other than exactly one row stops the operation silently.
            if (dt.Rows.Count == 1)
            {
                DataRow dr = dt.Rows[0];
                zasilka.DopravaZasilka = Convert.ToInt32(dr["zpus_dopravy_zasilka"]);
                // The folder is taken from the query result, so it can replace the folder held in
                // the context.
                zasilka.PoradacZasilek = Convert.ToInt32(dr["poradac_zasilek"]);
                int dopravaPodklad = Convert.ToInt32(dr["zpus_dopravy_vydejka"]);
                // Once a change of transport has been allowed, later checks do not ask again;
                // declining stops everything silently.
                if (dopravaPodklad != zasilka.DopravaZasilka && !zasilka.PovolitZmenuDopravy)
                {
                    // Answering yes makes _ZalozDoklad write the shipment transport to the source
                    // document.
                    zasilka.PovolitZmenuDopravy = (Base.QuestionForm.Show(Base.Message.AnoNe,
                                                                          Base.Message.GetMessage(
                                                                              "Způsob dopravy na dokladu ({0}) není shodný s dopravou na pořadači zásilky ({1}). Přejete si měnit způsob dopravy na dokladu?",
                                                                              dr["zpus_dopravy_vydejka_nazev"].ToString(),
                                                                              dr["zpus_dopravy_zasilka_nazev"].ToString())) ==
                                                   (int)QuestionDialogResult.Yes);
                    if (!zasilka.PovolitZmenuDopravy)
                        throw new FFunction.FSilentException();
                }
            }
            else
                throw new FFunction.FSilentException();
        }

        private static bool _ZasilkyJinychPoradacu(ZasilkaCreateInfo info)
        {
            // Metoda testuje, jestli k dokladu již existuje zásilka od jiného pořadače
            bool vysledek = false;

            Retrieve ret = new Retrieve("zasilky_jinych_poradacu");
            ret.AddParameter(PAR_PODKLAD, info.Podklad);
            ret.AddParameter("poradac_zasilek", info.PoradacZasilek);
            DataTable dt;
            // pokud je vše v pořádku a výsledek dotazu vrací alespoň jeden řádek, je vše v pořádku
            if (ret.RetrieveDT(out dt))
            {
                if (dt.Rows.Count > 0)
                    vysledek = true;
            }
            else
                throw new FFunction.FSilentException();

            return vysledek;
        }

        private static bool _PosledniZasilka(ZasilkaCreateInfo info)
        {
            // Metoda testuje, jestli k dokladu již existuje zásilka od stejného pořadače
            bool vysledek = false;

            Retrieve ret = new Retrieve("posledni_zasilka");
            ret.AddParameter(PAR_PODKLAD, info.Podklad);
            ret.AddParameter("poradac_zasilek", info.PoradacZasilek);
            DataTable dt;
            // pokud je vše v pořádku a výsledek dotazu vrací alespoň jeden řádek, je vše v pořádku
            if (ret.RetrieveDT(out dt))
            {
                if (dt.Rows.Count > 0)
                    vysledek = true;
            }
            else
                throw new FFunction.FSilentException();

            return vysledek;
        }

        /// <summary>
        /// The context is always rebuilt with folder 0, so any shipment loaded before is dropped.
        /// </summary>
        private int _VyberZasilkyZalozNovyDokladWMS(int podklad)
        {
            _Zasilka = new ZasilkaCreateInfo(podklad, Math.Abs(PodkladClassNumber), 0);

            // výběr zásilky
            int zasilka;
            UserDataParams par = new UserDataParams();
            par.AddParameter(PAR_PODKLAD, podklad);
            FSelect.Config conf = new FSelect.Config("zasilka_intelek", FSelect.ButtonsEnum.OkNovyStorno, par, true, true);
            conf.Nadpis = Base.Message.GetMessage("Výběr zásilky");
            using (FSelect fsel = new FSelect(conf))
            {
                zasilka = fsel.GetIntValue;
            }
            // A cancelled pick or the "new" button yields 0, which leads to creating a shipment.
            if (zasilka > 0)
                _Zasilka.Zasilka = zasilka;
            else
                VytvorNovouZasilku(ref _Zasilka);

            if (_Zasilka.Zasilka <= 0)
                throw new FFunction.FFunctionException("Zásilka musí být zadána");

            // For a newly created shipment this second check asks nothing more if a change of
            // transport was already allowed.
            _KontrolaDopravy(ref _Zasilka, false);
            return _ZalozDoklad(_Zasilka);
        }

        private int _ZalozDoklad(ZasilkaCreateInfo zasilka)
        {
            Globals.DokladWMSArgs dwmsArgs = new Globals.DokladWMSArgs();
            dwmsArgs.Podklad = zasilka.Podklad;
            dwmsArgs.Zasilka = zasilka.Zasilka;

            dwmsArgs.FunkceWMS = Finfo.Funkce;
            // použití existujícího zakázkového dokladu?
            if (!DWMSExists)
                UtvarZakazka2DokladWMS(dwmsArgs);
            else
            {
                dwmsArgs.Utvar = DokladWMSArgs.Utvar;
                dwmsArgs.NakladovyOkruh = DokladWMSArgs.NakladovyOkruh;
                dwmsArgs.Zakazka = DokladWMSArgs.Zakazka;
            }

            int dokladWmsId = Globals.InsertUpdateDokladWMS(dwmsArgs);
            // The source document's transport is overwritten only after a successful insert, a
            // user-approved change and a known transport.
            if (dokladWmsId > 0 && zasilka.PovolitZmenuDopravy && zasilka.DopravaZasilka > 0)
            {
                // The relation number follows the source class: 7078 for class 214, 7076
                // otherwise.
                int vztah = ((Math.Abs(PodkladClassNumber) == 214) ? 7078 : 7076);
                ArrayList al;
                XML.InsertUpdate(new XmlCommunicator.Record
                {
                    ClassID = Math.Abs(PodkladClassNumber),
                    SubjectID = zasilka.Podklad,
                    Relations = { new XmlCommunicator.Relation(vztah, default(XmlCommunicator.RelationSide), true, 922, 5624, zasilka.DopravaZasilka) }
                },
                out al);
            }
            return dokladWmsId;
        }

        #region Override metody
        protected override void CloseMenuAddItems(ref Base.QuestionForm.MenuButtons menu)
        {
            // Reopening the close menu turns the item-count check back on after _NovaZasilka
            // turned it off.
            _KontrolovatPocet = true;   // Pouze pro stornování poslední položky.
            menu.Add(Base.Message.GetMessage("Ukončit a zavřít zásilku"), (int)FunctionButtonEnum.FButtonFinishAndCloseCase);
            menu.Add(Base.Message.GetMessage("Nová zásilka"), (int)FunctionButtonEnum.FButtonNewCase);
        }

        protected override void CloseMenuOnClick(int return_value, ref bool zavritFormular, ref bool pokracovat)
        {
            switch (return_value)
            {
                case (int)FunctionButtonEnum.FButtonFinishAndCloseCase:
                    // The form closes only when realization succeeded.
                    zavritFormular = _RealizujAUzavriZasilku();
                    break;
                case (int)FunctionButtonEnum.FButtonNewCase:
                    zavritFormular = _NovaZasilka();
                    // The new-shipment action also sets pokracovat, whatever the result; any other
                    // menu value leaves both flags unchanged.
                    pokracovat = true;
                    break;
            }
        }
        #endregion
        /// <summary>
        /// True only for state "R"; a null or empty state counts as not realized.
        /// </summary>
        private bool _DWMSRealizovan
        {
            get
            {
                bool realizovan = false;
                if (!string.IsNullOrEmpty(DokladWMSArgs.Stav))
                    realizovan = DokladWMSArgs.Stav.Equals("R");

                return realizovan;
            }
        }

        protected override void SetShortCutParams(FFunction.FunctionInfo fi, ref Hashtable par)
        {
            WMSFunkce funkce = fi.StdFunkce;
            switch (funkce)
            {
                // Only the picking-state function gets the source document key, and it skips the
                // base parameters; Podklad must have a value here.
                case WMSFunkce.StavVychystani:
                    break;
                default:
                    base.SetShortCutParams(fi, ref par);
                    return;
            }

            par.Add(HT_KEY_PODKLAD, DokladWMSArgs.Podklad.Value);
        }

        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            string kod;
            UserDataParams udp = new UserDataParams(Finfo.Funkce);
            int podklad = Globals.VyberDokladu(PAR_PODKLAD, udp, this, out kod);
            TestReturnValue(podklad, Base.Message.GetMessage("Nebyl nalezen žádný doklad ke zpracování."));
            // A refused check leads to a new document selection through recursion, so the user
            // keeps choosing until a document passes or the selection is abandoned.
            if (!KontrolaPoziceAstavuVychystani(podklad))
                return CreateNewWmsDocument(dokladArgs);
            else
            {
                // Related documents only produce warnings and do not stop creation.
                KontrolaSouvisejicichVydejek(podklad);
                return _VyberZasilkyZalozNovyDokladWMS(podklad);
            }
        }

        protected override bool RealizeCheck()
        {
            bool vysledek = true;
            // The user can still confirm realization despite a difference; answering no blocks it.
            if (_KontrolovatPocet)
                if (!JeVseVydano())
                    if (Base.QuestionForm.Show(Base.Message.AnoNe, Base.Message.GetMessage("Nalezen rozdíl mezi načtenými položkami a položkami dokladu!")+ " "+
                        Base.Message.GetMessage("Opravdu ukončit {0}?", Finfo.Nazev)) != (int)QuestionDialogResult.Yes )
                    vysledek = false;

            return vysledek;
        }

        private string _NavazanaPozice(int podklad)
        {
            string pozice = string.Empty;
            Retrieve ret = new Retrieve("navazana_pozice");
            ret.AddParameter(PAR_PODKLAD, podklad);
            DataTable dt = ret.RetrieveDT();
            // A position is returned only for exactly one linked row; zero or several rows give an
            // empty string.
            if (dt.Rows.Count == 1)
                pozice = dt.Rows[0]["pozice"].ToString();
            return pozice;
        }

        private bool _JeJednaVydejovaPozice(int podklad)
        {
            bool vysledek = true;
            // A non-positive source number fails without asking.
            if (podklad > 0)
            {
                string pozice = _NavazanaPozice(podklad);
                if (string.IsNullOrEmpty(pozice))
                {
                    if (Base.QuestionForm.Show(Base.Message.AnoNe,
                                               Base.Message.GetMessage(
                                                   "Vybraný doklad nemá navázanou právě jednu výdejovou pozici(vztah 22692). Chcete i přesto pokračovat?")) !=
                        (int)QuestionDialogResult.Yes)
                    {
                        vysledek = false;
                    }
                }
            }
            else
                vysledek = false;
            return vysledek;
        }

        protected bool KontrolaPoziceAstavuVychystani(int podklad)
        {
            bool vysledek = false;
            if (_JeJednaVydejovaPozice(podklad))
            {
                Retrieve ret = new Retrieve("kontrola_vychystani");
                ret.AddParameter(PAR_PODKLAD, podklad);
                DataTable dt = ret.RetrieveDT();
                // Any returned row means unpicked items, which the user must accept to continue.
                if (dt.Rows.Count != 0)
                {
                    if (Base.QuestionForm.Show(Base.Message.AnoNe, Base.Message.GetMessage("Nebyly vychystány všechny položky dokladu! Chcete pokračovat?")) ==
                        (int)QuestionDialogResult.Yes)
                        vysledek = true;
                }
                else
                    vysledek = true;
            }
            return vysledek;
        }

        protected void KontrolaSouvisejicichVydejek(int podklad)
        {
            // Both queries run independently, so both warnings can appear one after the other.
            Retrieve ret = new Retrieve("souvisejici_vydejky_balene");
            ret.AddParameter(PAR_PODKLAD, podklad);
            DataTable dt = ret.RetrieveDT();
            if (dt.Rows.Count != 0)
            {
                Base.Message.Warning("K výdejce existují již balené související výdejky.");
            }

            ret = new Retrieve("souvisejici_vydejky_nebalene");
            ret.AddParameter(PAR_PODKLAD, podklad);
            dt = ret.RetrieveDT();
            if (dt.Rows.Count != 0)
            {
                Base.Message.Warning("K výdejce existují dosud nebalené související výdejky.");
            }
        }

        #region class ZasilkaCreateInfo
        /// <summary>
        /// Shipment context passed between the selection, creation, transport check and document
        /// insert steps; only the source document and its class are fixed at construction.
        /// </summary>
        public class ZasilkaCreateInfo
        {
            internal int Zasilka;
            private int _Podklad;
            private int _PodkladClassNumber;
            internal int PoradacZasilek;
            internal bool KontrolaDopravy;

            internal int DopravaZasilka;
            internal bool PovolitZmenuDopravy;

            internal int Podklad
            {
                get
                {
                    return _Podklad;
                }
            }

            internal int PodkladClassNumber
            {
                get
                {
                    return _PodkladClassNumber;
                }
            }

            /// <summary>
            /// A new context starts with no shipment, no transport and no approved transport
            /// change, while the transport check is on.
            /// </summary>
            public ZasilkaCreateInfo(int podklad, int classNumber, int poradacZasilek)
            {
                Zasilka = 0;
                _Podklad = podklad;
                _PodkladClassNumber = classNumber;
                PoradacZasilek = poradacZasilek;

                PovolitZmenuDopravy = false;
                DopravaZasilka = 0;
                KontrolaDopravy = true;
            }
        }
        #endregion
    }
}
