/*
 * Drives a warehouse terminal form that records received items into a WMS document, in one of the
 * modes set by the parameters prirazeni_obalu, prijem_scrapu and bez_objednavky. Start may first
 * open a dialog to pick an order; BeforeNewWmsDocument then checks the order's relation-24878
 * records and creates the document. Finalizace builds the controls once. Each event handler turns
 * a scan, a typed value or a dialog answer into the private fields _polozka, _klec, _obal, _zbozi
 * and _hmotnost, then calls ReLoadSelectedPage, which rebuilds every visible input, label and
 * focus from those fields. _SaveData and the scan-time insert write wms_polozka_22 rows through
 * NrsInstance, and in scrap mode also a wms_zasilka_22 shipment.
 */
using System;
using System.Collections.Generic;
using Swift;
using Noris.Srv;
using static Noris.Repo.Classes;
using Noris.Clients;

namespace Noris.Cyvelin.WMS
{
    /*<Comment UserDescription="Šablona pro vytvoření inbound příjem položky.">*/
    /*<Metadata>9540ab0d-1aaf-4169-9563-ed1ea47d79cb</Metadata>*/
    /// <summary>
    /// Šablona pro vytvoření inbound příjem položky.
    /// </summary>
    [Serializable]
    public class F22136 : FDoklad
    {
        #region Promenne

        /// <summary>
        /// Příznak, že jde o příjem obalů
        /// </summary>
        private bool _prirazeniObalu = false;
        /// <summary>
        /// Příznak, že jde o příjem scrapu
        /// </summary>
        private bool _prijemScrapu = false;
        /// <summary>
        /// Příznak, že jde o položky bez objednávky
        /// </summary>
        private bool _bezObjednavky = false;
        /// <summary>
        /// Číslo položky
        /// </summary>
        private int _polozka = 0;
        /// <summary>
        /// Číslo obalu
        /// </summary>
        private int _obal = 0;
        /// <summary>
        /// Označení klece
        /// </summary>
        private int _klec = 0;
        /// <summary>
        /// Číslo zboží
        /// </summary>
        private int _zbozi = 0;
        /// <summary>
        /// Hmotnost
        /// </summary>
        private decimal _hmotnost = 0;
        /// <summary>
        /// Zobrazí informaci o objednávce
        /// </summary>
        private Label _objednavkaLabel = new Label(System.Drawing.Color.DarkRed, true);
        /// <summary>
        /// Zobrazí informaci o dodavateli
        /// </summary>
        private Label _dodavatelLabel = new Label(System.Drawing.Color.DarkRed);
        /// <summary>
        /// Zobrazí informaci o obalu
        /// </summary>
        private Label _obalLabel = new Label(System.Drawing.Color.Blue, true);
        /// <summary>
        /// Zobrazí informaci o zboží
        /// </summary>
        private Label _zboziLabel = new Label(System.Drawing.Color.DarkGreen);
        /// <summary>
        /// Zobrazí informaci o hmotnosti
        /// </summary>
        private Label _hmotnostLabel = new Label();
        /// <summary>
        /// Pole pro obal
        /// </summary>
        private Input _obalInput = new Input("input_obal", "Obal") { ClearButton = true, TriggerInputChanged = true};
        /// <summary>
        /// Pole pro klec
        /// </summary>
        private Input _klecInput = new Input("input_klec", "Číslo klece") { TriggerInputChanged = true };
        /// <summary>
        /// Pole pro zboží
        /// </summary>
        private Input _zboziInput = new Input("input_zbozi", "Zboží") { ClearButton = true, TriggerInputChanged = true };
        /// <summary>
        /// Pole pro hmotnost
        /// </summary>
        private Input _hmotnostInput = new Input("input_hmotnost", "Hmotnost") { ClearButton = true, TriggerInputChanged = true };
        /// <summary>
        /// Tlačítko pro uložení položky
        /// </summary>
        private Button _btnUlozit = new Button("BUT_Ulozit", "Uložit");
        /// <summary>
        /// Stránka s načteným zbožím
        /// </summary>
        private TabPage _nactenoTabPage = new TabPage("Načteno", true);
        /// <summary>
        /// Stránka se zbývajícím zbožím
        /// </summary>
        private TabPage _zbyvaTabPage = new TabPage("Zbývá", true);
        #endregion 
        #region Konstruktory

        /// <summary>
        /// Konstruktor
        /// </summary>
        public F22136(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }
        #endregion 

        #region Metody

        /// <summary>
        /// Metoda pro provedení změn nad dokladem před novým načítáním. Vrací true při změně dat.
        /// </summary>
        protected override bool HledatRozpracovane()
        {
            // Returns true on every call and does no work on the document, so callers are always
            // told the data changed.
            return true;
        }

        /// <summary>
        /// Start 
        /// </summary>
        protected override SwiftForm Start()
        {
            // Each flag is true only for the exact value "A"; a missing parameter falls back to
            // "N", and any other text also gives false.
            this._prirazeniObalu = this.GetParametr("prirazeni_obalu", "N") == "A";
            this._prijemScrapu = this.GetParametr("prijem_scrapu", "N") == "A";
            this._bezObjednavky = this.GetParametr("bez_objednavky", "N") == "A";

            // At least one of the two main modes must be switched on.
            if (!_prijemScrapu && !_prirazeniObalu)
                Message.Error("Funkce je chybně nakonfigurována (1).");
            // Working without an order is allowed only when both scrap receipt and packaging
            // assignment are on; for example bez_objednavky=A, prijem_scrapu=A, prirazeni_obalu=N
            // reports error (2).
            if (_bezObjednavky && (!_prijemScrapu || !_prirazeniObalu))
                Message.Error("Funkce je chybně nakonfigurována (2).");

            // A null nextForm means no dialog is needed, and the document is created directly
            // below.
            SwiftForm nextForm = null;
            // The order is chosen only while no WMS document exists yet and the mode needs an
            // order.
            if (WmsDoklad == 0 && !_bezObjednavky)
            {
                // A select_podklad parameter replaces the built-in query; an empty value falls
                // back to the default.
                string select = this.GetParametr("select_podklad", "");
                if (string.IsNullOrEmpty(select))
                {
                    // Lists open orders of this warehouse. The datediff(day, today, datum_plan) <
                    // 2 filter keeps orders planned for today, for tomorrow or for any past day;
                    // an order planned two days ahead gives 2 and is left out. The :sklad
                    // placeholder stays in the text and is not concatenated.
                    select = @"SELECT h.cislo_subjektu
,h.reference_subjektu AS [Reference]
,h.nazev_subjektu AS [Ext. číslo]
,d.nazev_subjektu AS [Dodavatel]
,h.datum_plan AS [Datum plán]
FROM lcs.sk_hlavicka h
LEFT OUTER JOIN lcs.organizace d ON d.cislo_subjektu = h.organizace
WHERE h.typ = '3'
AND h.stav = '1'
AND h.splneno = 'N'
AND datediff(day, getdate(), h.datum_plan) < 2
AND h.sklad = :sklad
ORDER BY h.datum_plan
";
                }

                // The "SelectPodklad" flow key routes the user's choice back into
                // ZpracujUdalostComeBack, which sets Podklad and then calls BeforeNewWmsDocument.
                SelectForm.Config config = new SelectForm.Config(select, SelectForm.ButtonsEnum.OkStorno, true, true, true, "Výběr objednávky");
                config.UserData = this.FuserData();
                nextForm = new SelectForm(this.Sklad, this.Uzivatel, "SelectPodklad", config);
            }

            // When no order dialog is shown, the document is created straight away.
            if (nextForm == null)
                nextForm = BeforeNewWmsDocument();

            return nextForm;
        }

        /// <summary>
        /// Metoda je volána před vytvořením dokladu
        /// </summary>
        /// <returns></returns>
        protected override SwiftForm BeforeNewWmsDocument()
        {
            // Relation checks run only when an order is being used and no document exists yet.
            if (WmsDoklad == 0 && !_bezObjednavky)
            {
                // Takes the first subject linked to the order under relation 24878; a positive
                // result means at least one such link exists.
                string sqlOmezeniKlecemi = "select top 1 cislo_vztaz_subjektu from lcs.vztahysubjektu " +
                    "where cislo_vztahu = 24878 and cislo_subjektu = " + Noris.Srv.Format.ToSql(this.Podklad);
                bool poleKlece = SqlSelect.GetInt32(sqlOmezeniKlecemi) > 0;

                // The two modes expect opposite states. Packaging assignment refuses an order that
                // already has linked cages, while the other modes refuse an order that has none.
                if (this._prirazeniObalu)
                {
                    if (poleKlece)
                        Message.ErrorWithContext(SqlSelect.GetClassNumber(this.Podklad), 0, this.Podklad, "Objednávka '%0' již má přiřazené klece.",
                            SqlSelect.GetReference(this.Podklad));
                }
                else
                {
                    if (!poleKlece)
                        Message.ErrorWithContext(SqlSelect.GetClassNumber(this.Podklad), 0, this.Podklad, "Objednávka '%0' nemá přiřazenou žádnou klec.",
                            SqlSelect.GetReference(this.Podklad));
                }
            }
            // Every path that passes the checks ends by creating the new WMS document.
            return this.CreateNewWmsDocument();
        }

        /// <summary>
        /// Finalizuje danou funkci
        /// </summary>
        protected override void Finalizace()
        {
            // Fetched once here and passed to both browses.
            KeyValueList userData = this.FuserData();
            this.MakePanels(true);
            if (this.Podklad > 0)
            {
                // The order is matched by its key, so at most one row comes back. The supplier is
                // left-joined, so its name may be empty.
                string sqlInfo = @"select obj.reference_subjektu, obj.nazev_subjektu, dod.nazev_subjektu dodavatel_nazev, obj.organizace
from lcs.sk_hlavicka obj
left outer join lcs.organizace dod on dod.cislo_subjektu = obj.organizace
where obj.cislo_subjektu = " + Noris.Srv.Format.ToSql(this.Podklad);

                Datastore ds = SqlSelect.RetrieveDatastore(sqlInfo);
                _objednavkaLabel.Text = "Objednávka: " + ds.GetItemString(0, "reference_subjektu");
                _dodavatelLabel.Text = "Dodavatel: " + ds.GetItemString(0, "dodavatel_nazev");
                // Organizace is kept for the scrap-area filter in ReLoadSelectedPage.
                this.Organizace = ds.GetItemInt32(0, "organizace");

                this.Head.AddChildControl(_dodavatelLabel);
            }

            // Where the cage input goes depends on the mode. In packaging assignment the package
            // comes first and the cage goes on the second row; in the other modes the cage comes
            // before the package on the first row.
            Inputs inputRow1 = new Inputs(PositionType.Absolute, 60);

            this.Head.AddChildControl(inputRow1);
            if (!_prirazeniObalu)
                inputRow1.AddChildControl(_klecInput);
            inputRow1.AddChildControl(_obalInput);

            this.Head.AddChildControl(_obalLabel);

            Inputs inputRow2 = new Inputs(PositionType.Absolute, 60);
            this.Head.AddChildControl(inputRow2);
            if (_prirazeniObalu)
                inputRow2.AddChildControl(_klecInput);
            // Only scrap receipt gets the goods, weight and Save controls. In packaging assignment
            // without scrap, items are written at scan time in ZpracujUdalostBody instead.
            if (_prijemScrapu)
            {
                inputRow2.AddChildControl(_zboziInput);
                this.Head.AddChildControl(_zboziLabel);

                Inputs inputRow3 = new Inputs(PositionType.Absolute, 60);
                this.Head.AddChildControl(inputRow3);
                inputRow3.AddChildControl(_hmotnostInput);
                this.Head.AddChildControl(_hmotnostLabel);

                Buttons ButtonsScrap = new Buttons(DirectionType.Horisontal, DockType.None);
                this.Head.AddChildControl(ButtonsScrap);
                ButtonsScrap.AddChildControl(_btnUlozit);
            }

            
            // The "Načteno" tab exists in every mode.
            this.TabControl.AddTabPage(_nactenoTabPage);
            WmsBrowse browse0 = new WmsBrowse("browse_0", this.Sklad, "select_0", userData);
            // Rows can be selected and deleted only outside scrap mode. A deletion comes back as
            // the row_deleted event, and ZpracujUdalostBody then deletes the record.
            browse0.EnableSelecting = false;
            if (!_prijemScrapu)
            {
                browse0.EnableSelecting = true;
                browse0.EnableSorting = false;
                browse0.ButtonDelete = true;
            }
            _nactenoTabPage.AddBrowse(browse0);
            // The "Zbývá" tab is added under the same condition that ReLoadSelectedPage checks
            // before using _zbyvaTabPage.Browse, so the two conditions must change together.
            if (!_prirazeniObalu && this.Podklad > 0)
            {
                
                this.TabControl.AddTabPage(_zbyvaTabPage);
                WmsBrowse browse1 = new WmsBrowse("browse_1", this.Sklad, "select_1", userData);
                browse1.EnableSelecting = false;
                _zbyvaTabPage.AddBrowse(browse1);
            }
            this.AddEndButtons();

            this.GenerujInfoZalozky(4, 6);
            // Fills the inputs, labels and tab counts for the first time.
            this.ReLoadSelectedPage();
        }

        /// <summary>
        /// Called after every handled event that leaves the form open. It starts by hiding and
        /// clearing the package input; the input is shown again only in packaging assignment or
        /// once a cage is known in scrap mode.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            this._obalInput.Invisible = true;
            this._obalInput.Text = "";
            this._obalLabel.Text = "";
            // In packaging assignment the cage input is enabled only after a package is chosen,
            // which makes the user enter the package first and the cage second.
            if (this._prirazeniObalu)
            {
                this._obalInput.Invisible = false;
                if (this._obal > 0)
                {
                    string referExt, nazevExt;
                    SqlSelect.GetRefName(this._obal, out referExt, out nazevExt);
                    this._obalInput.Text = referExt;
                    this._obalLabel.Text = nazevExt;
                    _klecInput.Enabled = true;
                    this.FocusedObject = this._klecInput;
                }
                else
                {
                    this._obalInput.Text = "";
                    _klecInput.Enabled = false;
                    this.FocusedObject = this._obalInput;
                }
            }

            // In scrap mode everything is hidden first and then shown step by step. The cage makes
            // the package input visible, the package shows goods, the goods show weight, and a
            // positive weight shows Save.
            if (this._prijemScrapu)
            {
                this._zboziInput.Invisible = true;
                this._zboziInput.Text = "";
                this._zboziLabel.Text = "";

                this._hmotnostInput.Invisible = true;
                this._hmotnostInput.Text = "";
                _hmotnostInput.Placeholder = "";
                this._hmotnostLabel.Invisible = true;
                this._hmotnostLabel.Text = "";

                this._btnUlozit.Invisible = true;
                this.BtnUkoncit.Invisible = true;
                this.BtnUkoncitDalsi.Invisible = true;

                // When an existing item is being edited (for example after "yes" to
                // DotazZmenaKlece), only the fields that are still zero are filled from the stored
                // row. A value the user has just picked, such as a new _zbozi, is therefore not
                // overwritten.
                if (this._polozka > 0)
                {
                    string sqlPolozka = @"select p.uz_id1, p.integer_2, p.zdroj, p.pocet_jednotka, p.string_1
from lcs.wms_polozka_22 p
where p.cislo_nonsubjektu = " + Noris.Srv.Format.ToSql(_polozka);

                    Datastore dsPolozka = SqlSelect.RetrieveDatastore(sqlPolozka);
                    // The column mapping matches what _SaveData writes: uz_id1 is the cage,
                    // integer_2 the package, zdroj the goods, pocet_jednotka the weight and
                    // string_1 the label text.
                    if (this._klec == 0)
                        this._klec = dsPolozka.GetItemInt32(0, "uz_id1");
                    if (this._obal == 0)
                        this._obal = dsPolozka.GetItemInt32(0, "integer_2");
                    if (this._zbozi == 0)
                        this._zbozi = dsPolozka.GetItemInt32(0, "zdroj");
                    if (this._hmotnost == 0)
                        this._hmotnost = dsPolozka.GetItemDecimal(0, "pocet_jednotka");
                    if (String.IsNullOrEmpty(this._klecInput.Text))
                        this._klecInput.Text = dsPolozka.GetItemString(0, "string_1");
                }

                // Goes on only when there is a cage record or at least a typed label.
                if (this._klec > 0 || !String.IsNullOrEmpty(this._klecInput.Text))
                {
                    if (this._klec > 0)
                    {
                        // Reads the shipment behind the cage: its label reference, its primary
                        // package and its weighed mass.
                        string sqlTara = @"select z.reference_subjektu, z.primarni_obal, z.hmotnost
from lcs.wms_zasilka_22 z
where z.cislo_subjektu = " + Noris.Srv.Format.ToSql(this._klec);

                        Datastore dsTara = SqlSelect.RetrieveDatastore(sqlTara);
                        this._klecInput.Text = dsTara.GetItemString(0, "reference_subjektu");
                        // The shipment's package is used only when none has been chosen yet.
                        if (this._obal == 0)
                            this._obal = dsTara.GetItemInt32(0, "primarni_obal");
                        decimal hmotnost = dsTara.GetItemDecimal(0, "hmotnost");
                        // A positive weighed mass becomes the input placeholder and the default
                        // weight, and is shown as "Zváženo".
                        if (hmotnost > 0)
                        {
                            // The "0.######" format keeps up to six decimals and drops trailing
                            // zeros. For example 12.500 shows as 12.5, written with the user
                            // culture's decimal separator.
                            this._hmotnostInput.Placeholder = hmotnost.ToString("0.######", Current.UserCulture());
                            if (this._hmotnost == 0)
                                this._hmotnost = hmotnost;
                            this._hmotnostLabel.Text = "Zváženo: " + hmotnost.ToString("0.######", Current.UserCulture());
                        }
                    }
                    // Once a cage is known, the package input is shown.
                    this._obalInput.Invisible = false;
                    if (this._obal > 0)
                    {
                        string referenceObal, nazevObal;
                        SqlSelect.GetRefName(this._obal, out referenceObal, out nazevObal);
                        this._obalInput.Text = referenceObal;
                        this._obalLabel.Text = nazevObal;

                        // The goods input is shown only after a package is known.
                        this._zboziInput.Invisible = false;
                        if (this._zbozi > 0)
                        {
                            // The cross joins to obal and sklad are cut down to single rows by the
                            // WHERE clause. hmotnost_vypocitana is obal.objem times
                            // kks.doplnkovy_rozmer. plochy joins the references of scrap areas
                            // with stav_zaplneni 2 whose current item is the goods, or the merged
                            // item if one is set. The coalesce test passes an area with no
                            // supplier and otherwise needs the area's supplier to equal
                            // Organizace: with dodavatel NULL and Organizace 55 it compares 55=55
                            // and passes, while dodavatel 40 is excluded.
                            string sqlZbozi = @"select kks.reference_subjektu kks_refer, obal.cislo_subjektu
,kks.nazev_subjektu kks_nazev
,obal.objem * kks.doplnkovy_rozmer hmotnost_vypocitana
,(select STRING_AGG(reference_subjektu, ', ') 
  from lcs.plocha_scrapu_22 
  where expozitura = vs1.cislo_vztaz_subjektu 
  and aktualni_polozka = isnull(ukks.sloucena_polozka, kks.cislo_subjektu) 
  and stav_zaplneni = 2
  and coalesce(dodavatel," + Noris.Srv.Format.ToSql(this.Organizace) + @", 0)=isnull(" + Noris.Srv.Format.ToSql(this.Organizace) + @", 0)
) plochy
from lcs.kmenova_karta_skladu kks
join lcs.kmenova_karta_skladu obal on 1 = 1
join lcs.sk_sklad sklad on 1 = 1
left outer join lcs.uda_kmenova_karta_skladu ukks ON ukks.cislo_subjektu = kks.cislo_subjektu
left outer join lcs.vztahysubjektu vs1 ON vs1.cislo_vztahu = 107217 and vs1.cislo_subjektu = sklad.cislo_subjektu
where kks.cislo_subjektu = " + Noris.Srv.Format.ToSql(this._zbozi) + @"
and sklad.cislo_subjektu = " + Noris.Srv.Format.ToSql(this.Sklad) + @"
and obal.cislo_subjektu = " + Noris.Srv.Format.ToSql(this._obal);
                            Datastore dsZbozi = SqlSelect.RetrieveDatastore(sqlZbozi);
                            this._zboziInput.Text = dsZbozi.GetItemString(0, "kks_refer");
                            this._zboziLabel.Text = dsZbozi.GetItemString(0, "kks_nazev");
                            // Matching scrap areas are added on a new line under the goods name.
                            string plochy = dsZbozi.GetItemString(0, "plochy");
                            if (!string.IsNullOrEmpty(plochy))
                                this._zboziLabel.Text += "\r\nPlochy scrapu: " + plochy;
                            // The computed weight is only a fallback. It sets the placeholder only
                            // if the weighed mass left it empty, and sets _hmotnost only if that
                            // is still zero. For example, with no weighed mass, objem 2 and
                            // doplnkovy_rozmer 3.5 give a suggested weight of 7.
                            decimal hmotnostVypocitana = dsZbozi.GetItemDecimal(0, "hmotnost_vypocitana");
                            if (hmotnostVypocitana > 0)
                            {
                                if (this._hmotnostInput.Placeholder == "")
                                    this._hmotnostInput.Placeholder = hmotnostVypocitana.ToString("0.######", Current.UserCulture());
                                if (this._hmotnost == 0)
                                    this._hmotnost = hmotnostVypocitana;
                                this._hmotnostLabel.Text += "  Vypočítáno: " + hmotnostVypocitana.ToString("0.######", Current.UserCulture());
                            }

                            // The weight input and label become visible once goods are known; Save
                            // appears only for a weight above zero.
                            this._hmotnostInput.Invisible = false;
                            this._hmotnostLabel.Invisible = false;
                            if (this._hmotnost > 0)
                            {
                                this._hmotnostInput.Text = this._hmotnost.ToString("0.######", Current.UserCulture());
                                this._btnUlozit.Invisible = false;
                            }
                        }
                    }
                }
                // Focus is chosen by assigning in order, so the last match wins. The Save button
                // is the default; a missing weight moves focus to the weight input and missing
                // goods to the goods input. When both closing buttons are shown, BtnUkoncitDalsi
                // ends up focused.
                this.FocusedObject = this._btnUlozit;
                if (this._hmotnost == 0 && this._zbozi > 0)
                    this.FocusedObject = _hmotnostInput;
                if (this._zbozi == 0)
                    this.FocusedObject = this._zboziInput;
                // The closing buttons are offered only when no existing item is being edited, and
                // never in packaging assignment.
                if (this._polozka == 0 && !this._prirazeniObalu)
                {
                    if (this.ShowUkoncitOnClosing())
                    {
                        this.BtnUkoncit.Invisible = false;
                        this.FocusedObject = this.BtnUkoncit;
                    }
                    if (this.ShowDalsiOnClosing())
                    {
                        this.BtnUkoncitDalsi.Invisible = false;
                        this.FocusedObject = this.BtnUkoncitDalsi;
                    }
                }
            }

            // These final focus rules apply to every mode and override the choices above. Outside
            // packaging assignment a zero _klec always moves focus to the cage input. This
            // includes a scrap item that so far has only a typed label.
            if (this._prirazeniObalu)
            {
                if (this._obal == 0)
                    this.FocusedObject = this._obalInput;
                else if (String.IsNullOrEmpty(this._klecInput.Text))
                    this.FocusedObject = this._klecInput;
            }
            else
            {
                if (this._obal == 0)
                    this.FocusedObject = this._obalInput;
                if (this._klec == 0)
                    this.FocusedObject = this._klecInput;
            }

            // Only the browses on tabs that are not selected are loaded here. Every tab label is
            // then rewritten with its row count, for example "Načteno (3)".
            this.BaseReLoadSelectedPage();
            if (this.TabControl.Controls[this.TabControl.SelectedIndex] != _nactenoTabPage)
                this._nactenoTabPage.Browse.LoadData();
            this._nactenoTabPage.Label = String.Format("Načteno ({0})", this._nactenoTabPage.Browse.RowsCount);
            // This condition must stay the same as the one in Finalizace, otherwise _zbyvaTabPage
            // has no browse.
            if (!_prirazeniObalu && this.Podklad > 0)
            {
                if (this.TabControl.Controls[this.TabControl.SelectedIndex] != _zbyvaTabPage)
                    _zbyvaTabPage.Browse.LoadData();
                _zbyvaTabPage.Label = String.Format("Zbývá ({0})", _zbyvaTabPage.Browse.RowsCount);
            }
        }

        protected override bool ShowUkoncitOnClosing()
        {
            // In packaging assignment, finishing needs at least one item row in this document. In
            // the other modes, finishing needs PocetZbyva to find no remaining cage.
            if (this._prirazeniObalu)
            {
                // zobrazit ukončit pokud je načtena alespoň jedna klec
                string sqlPocetKlecemi = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 where wms_doklad = " + Noris.Srv.Format.ToSql(this.WmsDoklad);
                return (SqlSelect.GetInt32(sqlPocetKlecemi) > 0);
            }
            else
                // zobrazit ukončit pokud jsou načtena všechna zbozí
                return (F22136.PocetZbyva(this.WmsDoklad) == 0);
        }

        protected override bool ShowStornoOnClosing()
        {
            // Storno is offered in every state.
            return true;
        }

        /// <summary>
        /// Zjišťuje, zda zbývají nenačtené klece
        /// </summary>
        /// <param name="wmsDoklad">Číslo dokladu</param>
        /// <returns>Vrací číslo první zbývající klece, jinak 0</returns>
        public static int PocetZbyva(int wmsDoklad)
        {
            // The left join with "p.cislo_nonsubjektu is null" keeps only the order's
            // relation-24878 shipments with stav_zasilky 10 that have no item in this document.
            // For example, with shipments 101 and 102 and an item for 101, it returns 102; once
            // 102 is loaded it returns 0. Which shipment top 1 picks is not ordered.
            string sqlExists = @"select top 1 vs.cislo_vztaz_subjektu 
from lcs.wms_doklad_22 d
join lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24878 and vs.cislo_subjektu = d.podklad
join lcs.wms_zasilka_22 z ON z.cislo_subjektu = vs.cislo_vztaz_subjektu and z.stav_zasilky = 10
left outer join lcs.wms_polozka_22 p ON p.wms_doklad = d.cislo_nonsubjektu AND p.uz_id1 = vs.cislo_vztaz_subjektu 
where p.cislo_nonsubjektu is null and d.cislo_nonsubjektu = " + Noris.Srv.Format.ToSql(wmsDoklad);
            return Noris.Srv.SqlSelect.GetInt32(sqlExists);
        }

        /// <summary>
        /// Titulek okna funkce
        /// </summary>
        public override string Title
        {
            // When an order is set, its reference is added to the base title after a colon.
            get { return this._title + (this.Podklad > 0 ? ": " + Noris.Srv.SqlSelect.GetReference(this.Podklad) : ""); }
            set { this._title = value; }
        }

        /// <summary>
        /// Základní metoda pro zpracování body událostí. Vrací se do klienta.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams,
            ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // A null value means the event did not touch that field, while "" is a real value from
            // a cleared input. After the switch, only the first non-null value in the if/else
            // chain is processed.
            string klecKontext = null;
            string obalKontext = null;
            string zboziKontext = null;
            string hmotnostKontext = null;

            switch (udalost)
            {
                case SwiftEvent.row_deleted:

                    // The browse processes the deletion first and returns the deleted row's key as
                    // a string; an empty result deletes nothing.
                    WmsBrowse browse = (WmsBrowse)dic[objectId];
                    bool refresh = false;
                    string action1res = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.DataX, ref refresh);
                    if (!String.IsNullOrEmpty(action1res))
                    {
                        // delete
                        int wmsPolozka = Services.ConvertToInt(action1res);
                        NrsInstance.Delete(22265, wmsPolozka);
                    }
                    break;

                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_Ulozit":
                            // The weight is read from the input text before saving, so a value
                            // typed but not yet confirmed is still used. _SaveData then resets the
                            // fields.
                            this._NactiHmotnost(this._hmotnostInput.Text);
                            this._SaveData();
                            break;

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;

                // These cases only capture the text; the actual handling happens after the switch.
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_klec":
                            klecKontext = this._klecInput.Text;
                            break;

                        case "input_obal":
                            obalKontext = this._obalInput.Text;
                            break;

                        case "input_zbozi":
                            zboziKontext = this._zboziInput.Text;
                            break;

                        case "input_hmotnost":
                            hmotnostKontext = this._hmotnostInput.Text;
                            break;
                    }
                    break;

                case SwiftEvent.code_scanned:

                    // A scanned code is applied to whichever input currently has focus.
                    string readedCode = inputParams.GetItemString(0, "code_value");
                    string codeType = inputParams.GetItemString(0, "code_type");

                    if (this.FocusedObject == this._klecInput)
                    {
                        // Cage labels must start with 'K'.
                        if (!readedCode.StartsWith("K"))
                            Message.Error("Čárový kód štítku klece musí začínat znakem 'K'.");

                        // The cage code is parsed as CapacityUnitReference, while package and
                        // goods codes both use PackageReference. A weight code is taken raw.
                        klecKontext = ParsovaniCarovehoKoduCwl.GetCodePart(codeType, readedCode,
                            SwiftDimension.CapacityUnitReference, this.Sklad, Caller.Cowley);
                    }
                    else if (this.FocusedObject == this._obalInput)
                    {
                        obalKontext = ParsovaniCarovehoKoduCwl.GetCodePart(codeType, readedCode,
                            SwiftDimension.PackageReference, this.Sklad, Caller.Cowley);
                    }
                    else if (this.FocusedObject == this._zboziInput)
                    {
                        zboziKontext = ParsovaniCarovehoKoduCwl.GetCodePart(codeType, readedCode,
                            SwiftDimension.PackageReference, this.Sklad, Caller.Cowley);
                    }
                    else if (this.FocusedObject == this._hmotnostInput)
                    {
                        hmotnostKontext = readedCode;
                    }
                    else
                        Message.Error("Vyberte pole pro načtení čárového kódu.");

                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }

            if (klecKontext != null)
            {
                // In packaging assignment a package must already be loaded before a cage label is
                // accepted.
                if (this._prirazeniObalu)
                {
                    if (this._obal == 0)
                        Message.Error("Nejdříve je třeba načíst obal.");

                    // Without scrap, scanning a label stores an item at once, with no Save step.
                    if (!this._prijemScrapu)
                    {
                        // Rejects a label that is already used as the reference of any shipment.
                        KontrolaStitkuProScrap(klecKontext);

                        // pokud je zadaný štítek klece už použit, nabídni změnu obalu
                        string sqlKlece = @"select cislo_nonsubjektu, integer_2 from lcs.wms_polozka_22 where wms_doklad = "
                              + Noris.Srv.Format.ToSql(this.WmsDoklad) + " and string_1 = " + Noris.Srv.Format.ToSql(klecKontext);
                        Noris.Srv.Datastore dsKlece = Noris.Srv.SqlSelect.RetrieveDatastore(sqlKlece);
                        // If the label is already used with the same package, an error is
                        // reported. If it is used with a different package, the item is kept in
                        // _polozka and the user is asked; the answer comes back under
                        // "DotazZmenaObalu".
                        if (dsKlece.RowCount() > 0)
                        {
                            int existujiciObal = dsKlece.GetItemInt32(0, "integer_2");
                            if (existujiciObal == this._obal)
                                Message.Error("Štítek '%0' už byl přiřazen k obalu '%1'.", klecKontext, this._obalInput.Text + " - " + this._obalLabel.Text);
                            string referenceObal, nazevObal;
                            Noris.Srv.SqlSelect.GetRefName(dsKlece.GetItemInt32(0, "integer_2"), out referenceObal, out nazevObal);
                            _polozka = dsKlece.GetItemInt32(0, "cislo_nonsubjektu");
                            newForm = new QuestionForm(this.Sklad, this.Uzivatel, "Balení '" + klecKontext + @"' už má přiřazeno obal
" + referenceObal + " - " + nazevObal + @"
 Chcete ho změnit na
" + _obalInput.Text + " - " + _obalLabel.Text + @"
?", "DotazZmenaObalu");

                        }
                        else
                        {
                            // Creates a type "K" item holding the current package and the label.
                            // Only the label input is cleared, and _obal stays set, so further
                            // labels can be scanned for the same package.
                            using (Noris.Srv.INrsInstance item = Noris.Srv.NrsInstance.GetInstance(22265, 22164))
                            {
                                item.Reset();
                                item.DataContainer.SetRelation(item.Master, 0, "wms_doklad", this.WmsDoklad);
                                item.DataContainer.SetItem(item.Master, 0, "typ", "K");
                                item.DataContainer.SetItem(item.Master, 0, "integer_2", this._obal);
                                item.DataContainer.SetItem(item.Master, 0, "string_1", klecKontext);
                                item.Update();
                                this._klecInput.Text = "";
                            }
                        }
                    }
                    else
                    {
                        // kontrola klece
                        newForm = this._KontrolaKlece(klecKontext);
                    }
                }
                else
                {
                    // A positive result means the typed or scanned reference matched one cage
                    // directly; otherwise the selection dialog is shown.
                    int klec = this._SelectKlec(klecKontext, out var klecSelectForm);
                    if (klec > 0)
                        newForm = this._KontrolaKlece(klec);
                    else
                        newForm = klecSelectForm;
                }
            }
            else if (obalKontext != null)
            {
                // Same pattern as for the cage: a direct match sets the field, otherwise the
                // dialog opens and "SelectObal" returns the choice.
                int obal = this._SelectObal(obalKontext, out var obalSelectForm);
                if (obal > 0)
                    this._obal = obal;
                else
                    newForm = obalSelectForm;
            }
            else if (zboziKontext != null)
            {
                int zbozi = this._SelectZbozi(zboziKontext, out var zboziSelectForm);
                if (zbozi > 0)
                    this._zbozi = zbozi;
                else
                    newForm = zboziSelectForm;
            }
            else if (hmotnostKontext != null)
            {
                // Confirming an empty weight input accepts the suggested value. For example, a
                // placeholder of "12,5" with a cleared input gives 12.5.
                if (hmotnostKontext == "" && this._hmotnostInput.Placeholder != "")
                    hmotnostKontext = this._hmotnostInput.Placeholder;
                this._NactiHmotnost(hmotnostKontext);
            }

            // The form is rebuilt only when this form stays open; a new form or a closed function
            // skips it.
            if (!closed && newForm == null)
                ReLoadSelectedPage();
        }

        /// <summary>
        /// Zpracování návratu z podřízených formulářů
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "SelectPodklad":
                    // Cancelling the order choice closes the function.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        this.Podklad = inputParams.GetInt32("value", 0);
                        // An order is refused if this WMS function already has any document for
                        // it, whatever that document's state.
                        string sqlDoklad = "select top 1 cislo_nonsubjektu from lcs.wms_doklad_22 d where d.wms_funkce = " + Noris.Srv.Format.ToSql(this.CisloFunkceWms)
                            + " and d.podklad = " + Noris.Srv.Format.ToSql(this.Podklad);
                        int doklad = SqlSelect.GetInt32(sqlDoklad);
                        if (doklad > 0)
                            Message.ErrorWithContext(22264, 0, doklad, "Doklad '%0' byl v terminálu již jednou zpracován.",
                                SqlSelect.GetReference(this.Podklad));
                        // After a valid choice, the same relation checks and document creation as
                        // in Start run.
                        newForm = this.BeforeNewWmsDocument();
                    }
                    else
                        closed = true;
                    break;

                case "SelectKlec":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        // The chosen cage goes through the same duplicate check as a cage that
                        // matched directly.
                        int klec = inputParams.GetInt32("value", 0);
                        newForm = this._KontrolaKlece(klec);
                    }
                    break;

                case "SelectObal":
                    // A cancelled dialog leaves the previous package or goods unchanged.
                    if (!inputParams.GetBoolean("canceled", false))
                        this._obal = inputParams.GetInt32("value", 0);
                    break;

                case "SelectZbozi":
                    if (!inputParams.GetBoolean("canceled", false))
                        this._zbozi = inputParams.GetInt32("value", 0);
                    break;

                case "DotazZmenaKlece":
                    // _KontrolaKlece has already reset all fields. Setting _polozka lets
                    // ReLoadSelectedPage fill them again from the stored row, using the key saved
                    // in FlowValues.
                    if (inputParams["answer"] as string == "yes")
                        this._polozka = Convert.ToInt32(this.FlowValues["wmsPolozka"]);
                    break;

                case "DotazZmenaObalu":
                    switch (inputParams["answer"] as string)
                    {
                        case "yes":
                            this._ZmenObal();
                            break;

                        case "no":
                            this._polozka = 0;
                            break;
                    }
                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }

            if (!closed && newForm == null)
                ReLoadSelectedPage();
        }

        /// <summary>
        /// Načte hmotnost zadanou do vstupního pole
        /// </summary>
        /// <param name="hmotnostCode"></param>
        private void _NactiHmotnost(string hmotnostCode)
        {
            // The value is nullable so that a failed conversion can be told apart from a parsed
            // value.
            decimal? hmotnostNove = null;
            try
            {
                hmotnostNove = Services.ConvertToDecimal(hmotnostCode);
            }
            catch
            {
                Message.Error("GatWMS023172", hmotnostCode);
            }

            // A weight of zero or below is refused; for example "0" or "-3" both report an error.
            if (hmotnostNove.Value <= 0)
                Message.Error("Hmotnost musí být kladné číslo.");
            // The weight is only kept in memory until _SaveData writes it.
            this._hmotnost = hmotnostNove.Value;
        }

        /// <summary>
        /// Kontrola čísla klece
        /// </summary>
        /// <param name="novaKlec">Číslo klece</param>
        private SwiftForm _KontrolaKlece(int novaKlec)
        {
            SwiftForm nextForm = null;
            // Clears earlier input before a new cage is checked; in packaging assignment the
            // package is kept.
            this._ResetData();

            string sqlKlece = @"select top 1 cislo_nonsubjektu
from lcs.wms_polozka_22
where wms_doklad = " + Noris.Srv.Format.ToSql(this.WmsDoklad) + @"
and uz_id1 = " + Noris.Srv.Format.ToSql(novaKlec);
            // Looks for an item in this document that already points to the cage through uz_id1.
            int klec = SqlSelect.GetInt32(sqlKlece);
            if (klec > 0)
            {
                // Stores the existing item's key for the "DotazZmenaKlece" comeback, which reads
                // it back as wmsPolozka.
                this.FlowValues.Reset("wmsPolozka", klec);
                nextForm = new QuestionForm(this.Sklad, this.Uzivatel, Message.GetMessage("Klec '%0' již byla načtena.\r\n Chcete její údaje opravit?", 
                    SqlSelect.GetReference(novaKlec)), "DotazZmenaKlece");
            }
            else
            {
                this._klec = novaKlec;
                // The empty reference sets AlwaysShowDialog, so the goods dialog always opens; the
                // returned value is not used here.
                this._SelectZbozi("", out SelectForm selectForm);
                nextForm = selectForm;
            }
            return nextForm;
        }

        /// <summary>
        /// Kontrola čísla štítku klece
        /// </summary>
        /// <param name="klecID">Číslo štítku klece</param>
        private SwiftForm _KontrolaKlece(string klecID)
        {
            // This variant matches items by the label text in string_1 instead of a cage record.
            SwiftForm nextForm = null;
            this._ResetData();

            string sqlKlece = @"select top 1 cislo_nonsubjektu
from lcs.wms_polozka_22
where wms_doklad = " + Noris.Srv.Format.ToSql(this.WmsDoklad) + @"
and string_1 = " + Noris.Srv.Format.ToSql(klecID);
            int klec = SqlSelect.GetInt32(sqlKlece);
            if (klec > 0)
            {
                this.FlowValues.Reset("wmsPolozka", klec);
                nextForm = new QuestionForm(this.Sklad, this.Uzivatel, Message.GetMessage("Klec '%0' již byla načtena.\r\n Chcete její údaje opravit?", klecID), "DotazZmenaKlece");
            }
            else
            {
                // A new label must not already belong to any shipment. It stays only in the input
                // text with _klec at 0, so _SaveData creates a new shipment for it.
                KontrolaStitkuProScrap(klecID);
                this._klecInput.Text = klecID;
                this._SelectZbozi("", out SelectForm selectForm);
                nextForm = selectForm;
            }
            return nextForm;
        }

        /// <summary>
        /// Resetuje data po zpracování
        /// </summary>
        private void _ResetData()
        {
            this._polozka = 0;
            this._klec = 0;
            this._klecInput.Text = "";
            // In packaging assignment the package survives a reset, so consecutive cages can share
            // it.
            if (!this._prirazeniObalu)
                this._obal = 0;
            this._zbozi = 0;
            this._hmotnost = 0;
        }

        /// <summary>
        /// Uloží navolená data pro danou funkci
        /// </summary>
        private void _SaveData()
        {
            // založí nebo aktualizuje položku
            using (Noris.Srv.INrsInstance wmsPolozka = Noris.Srv.NrsInstance.GetInstance(22265, 22164))
            {
                // An existing item is loaded and updated; otherwise a new one is attached to this
                // document.
                if (this._polozka > 0)
                    wmsPolozka.Retrieve(this._polozka);
                else
                {
                    wmsPolozka.Reset();
                    wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "wms_doklad", this.WmsDoklad);
                    // In packaging assignment a new item is keyed by the label text, in other
                    // modes by the cage relation. Type "I" is set only on new items.
                    if (this._prirazeniObalu)
                        wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "string_1", this._klecInput.Text);
                    else
                        wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "uz_id1", this._klec);
                    wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "typ", "I");
                }

                // pokud scrap, uložím tabulku zasílky
                if (this._prijemScrapu)
                {
                    // Scrap mode creates a new shipment when _klec is 0 and updates the existing
                    // one otherwise. The label text becomes its reference.
                    using (Noris.Srv.INrsInstance wmsZasilka = Noris.Srv.NrsInstance.GetInstance(22351, 22300))
                    {
                        if (this._klec == 0)
                            wmsZasilka.Reset();
                        else
                            wmsZasilka.Retrieve(this._klec);

                        wmsZasilka.Reference = this._klecInput.Text;
                        wmsZasilka.DataContainer.SetRelation(wmsZasilka.Master, 0, "zdroj", this._zbozi);
                        wmsZasilka.DataContainer.SetRelation(wmsZasilka.Master, 0, "sklad", this.Sklad);
                        if (this.Podklad > 0)
                        {
                            // The supplier is copied from the order's organizace attribute only
                            // when an order is set and the value is positive.
                            int dodavatel = SqlSelect.GetAttributeInt32(213, this.Podklad, "organizace", AttributeTypes.Relation, 0);
                            if (dodavatel > 0)
                                wmsZasilka.DataContainer.SetRelation(wmsZasilka.Master, 0, "dodavatel", dodavatel);
                        }

                        wmsZasilka.Update();

                        // Links the item to the shipment just saved, replacing any uz_id1 set
                        // above.
                        wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "uz_id1", wmsZasilka.RecordNumber);
                    }
                }

                // Goods, package and weight are written on both new and existing items.
                wmsPolozka.DataContainer.SetRelation(wmsPolozka.Master, 0, "zdroj", this._zbozi);
                wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "integer_2", this._obal);
                wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "pocet_jednotka", this._hmotnost);

                wmsPolozka.Update();

                // After the update, the fields are cleared for the next item.
                this._ResetData();
            }
        }

        /// <summary>
        /// Vyvolá výběr klece
        /// </summary>
        /// <param name="kontextRefer">Zadaný kontext</param>
        /// <param name="selectForm">Vrací vstupní formulář</param>
        /// <return>Vrací navolenou klec</return>
        private int _SelectKlec(string kontextRefer, out SelectForm selectForm)
        {
            // A select_klec parameter replaces the default list, which shows the shipments linked
            // under relation 24878 to the current document's order.
            string selectKlec = this.GetParametr("select_klec", "");
            if (String.IsNullOrEmpty(selectKlec))
            {
                selectKlec = @"SELECT z.cislo_subjektu
,z.reference_subjektu AS [Číslo klece]
,z.hmotnost AS [Kg]
,obal.reference_subjektu AS [Obal]
,obal.nazev_subjektu AS [Název obalu]
FROM lcs.wms_zasilka_22 z
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24878 and vs.cislo_vztaz_subjektu = z.cislo_subjektu
JOIN lcs.kmenova_karta_skladu obal ON obal.cislo_subjektu = z.primarni_obal
JOIN lcs.wms_doklad_22 d ON d.podklad = vs.cislo_subjektu
WHERE d.cislo_nonsubjektu = :wms_doklad
ORDER BY 2
";
            }

            selectForm = null;

            SelectForm.Config config = new SelectForm.Config();
            config.Reference = kontextRefer;
            // With an empty reference the dialog is forced. With a non-empty one, callers treat a
            // positive Value as a direct match and otherwise show selectForm.
            config.AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer);
            config.RowFilter = true;
            config.AllowBarCodeRead = true;
            config.Dimension = SwiftDimension.CapacityUnitReference;
            config.Buttons = SelectForm.ButtonsEnum.OkStorno;
            config.UserData = this.FuserData();
            config.Nadpis = Message.GetMessage("Výběr klece");
            config.Code = selectKlec;
            selectForm = new SelectForm(this.Sklad, this.Uzivatel, "SelectKlec", config);
            selectForm.Audio = "Warning";

            // The out returnValue is discarded; only the integer result is used.
            return selectForm.Value(out var returnValue);
        }

        /// <summary>
        /// Vyvolá výběr zboží
        /// </summary>
        /// <param name="kontextRefer">Zadaný kontext</param>
        /// <param name="selectForm">Vrací vstupní formulář</param>
        /// <return>Vrací navolené zboží</return>
        private int _SelectZbozi(string kontextRefer, out SelectForm selectForm)
        {
            string selectZbozi = this.GetParametr("select_zbozi", "");
            if (String.IsNullOrEmpty(selectZbozi))
            {
                // Lists distinct goods cards of type 'Z' that are linked under relation 24850 to
                // the order's supplier.
                selectZbozi = @"SELECT DISTINCT kks.cislo_subjektu,
kks.reference_subjektu AS [Zboží],
kks.nazev_subjektu AS [Název]
FROM lcs.kmenova_karta_skladu kks
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24850 AND vs.cislo_vztaz_subjektu = kks.cislo_subjektu
JOIN lcs.sk_hlavicka h ON h.organizace = vs.cislo_subjektu
WHERE kks.typ_kmen_karta in ('Z')
AND h.cislo_subjektu = :podklad
";
            }

            selectForm = null;

            SelectForm.Config config = new SelectForm.Config();
            config.Reference = kontextRefer;
            config.AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer);
            config.RowFilter = true;
            config.AllowBarCodeRead = true;
            config.Dimension = SwiftDimension.PackageReference;
            config.Buttons = SelectForm.ButtonsEnum.OkStorno;
            config.UserData = this.FuserData();
            config.Nadpis = Message.GetMessage("Výběr zboží");
            config.Code = selectZbozi;
            selectForm = new SelectForm(this.Sklad, this.Uzivatel, "SelectZbozi", config);
            selectForm.Audio = "Warning";

            return selectForm.Value(out var returnValue);
        }

        /// <summary>
        /// Vyvolá výběr obalu
        /// </summary>
        /// <param name="kontextRefer">Zadaný kontext</param>
        /// <param name="selectForm">Vrací vstupní formulář</param>
        /// <return>Vrací navolený obal</return>
        protected int _SelectObal(string kontextRefer, out SelectForm selectForm)
        {
            string selectObal = this.GetParametr("select_obal", "");
            if (String.IsNullOrEmpty(selectObal))
            {
                // Offers package cards of type 'O' and 'V'; 'V' cards are marked with 'X' in the
                // Vratný column.
                selectObal = @"SELECT DISTINCT kks.cislo_subjektu,
kks.reference_subjektu AS [Obal],
kks.nazev_subjektu AS [Název],
iif(kks.typ_kmen_karta = 'V', 'X', '') AS [Vratný]
FROM lcs.kmenova_karta_skladu kks
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24850 AND vs.cislo_vztaz_subjektu = kks.cislo_subjektu
JOIN lcs.sk_hlavicka h ON h.organizace = vs.cislo_subjektu
WHERE kks.typ_kmen_karta in ('O', 'V')
AND h.cislo_subjektu = :podklad
";
            }

            selectForm = null;

            SelectForm.Config config = new SelectForm.Config();
            config.Reference = kontextRefer;
            config.AlwaysShowDialog = String.IsNullOrEmpty(kontextRefer);
            config.RowFilter = true;
            config.AllowBarCodeRead = true;
            config.Dimension = SwiftDimension.PackageReference;
            config.Buttons = SelectForm.ButtonsEnum.OkStorno;
            config.UserData = this.FuserData();
            config.Nadpis = Message.GetMessage("Výběr obalu");
            config.Code = selectObal;
            selectForm = new SelectForm(this.Sklad, this.Uzivatel, "SelectObal", config);
            selectForm.Audio = "Warning";

            return selectForm.Value(out var returnValue);
        }

        /// <summary>
        /// Provádí změnu obalu u klece
        /// </summary>
        private void _ZmenObal()
        {
            // Needs the item chosen when the duplicate label was found. It writes the current
            // package into integer_2, then clears the item, the cage and the label but keeps _obal
            // for further scans.
            if (_polozka > 0)
            {
                using (Noris.Srv.INrsInstance wmsPolozka = Noris.Srv.NrsInstance.GetInstance(22265, 22164))
                {
                    wmsPolozka.Retrieve(this._polozka);
                    wmsPolozka.DataContainer.SetItem(wmsPolozka.Master, 0, "integer_2", this._obal);
                    wmsPolozka.Update();
                }
                this._polozka = 0;
                this._klec = 0;
                this._klecInput.Text = "";
            }
            else
                Message.Error("Nebyla vybrána položka.");
        }

        /// <summary>
        /// Used from both label paths. A label is refused if any shipment already has it as its
        /// reference, whatever the warehouse or document.
        /// </summary>
        public static void KontrolaStitkuProScrap(string stitek)
        {
            string sqlKlece = @"select top 1 z.cislo_subjektu
from lcs.wms_zasilka_22 z
where z.reference_subjektu = " + Noris.Srv.Format.ToSql(stitek);
            int existujiciZasilka = Noris.Srv.SqlSelect.GetInt32(sqlKlece);
            if (existujiciZasilka > 0)
                Message.Error("Zadaný kód (%0) už byl použit pro jiné balení.", stitek);
        }

        #endregion 
    }
}
