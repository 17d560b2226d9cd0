/*
 * Splits the quantity of one Podklad batch, which must stand on exactly one breakdown row, into
 * new batches, each recorded as an item of the current WMS document. The typ_prebaleni parameter
 * picks the mode: in 'P' the packaging and per-package count come from the stock card, and in 'V'
 * the packaging is the top row of a destination-filtered packaging query. Typed or scanned codes
 * flow through ZpracujUdalostBody into _ZalozPolozku, which creates the batch, any packing and the
 * item. Count edits update or delete that item. ReLoadSelectedPage then recomputes the remaining
 * quantity from the items' sum and refreshes the labels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Noris.Srv;
using static Noris.Repo.Classes;
using Swift;

namespace Noris.Cyvelin.WMS
{
    using System.Data.SqlTypes;

    [Serializable]
    public class F22121: FDoklad
    {
        #region Atributy a konstruktor

        protected TabPage TabNasnimane;    // záložka

        /// <summary>
        /// Holds _pocetSarze minus _pocetBaleni, recomputed by ReLoadSelectedPage; it gates
        /// scanning, the enabled input box and the Finish option.
        /// </summary>
        private decimal _pocetZbyva;
        private decimal _pocetSarze;
        private decimal _pocetBaleni;
        /// <summary>
        /// Holds the breakdown row's uz_id1. Above zero, each new item gets a duplicated packing
        /// record; at zero, the packaging relation goes on the new batch instead.
        /// </summary>
        private int _baleni;
        private int _predepsanyObal;
        /// <summary>
        /// Stays null in 'V' mode, so the per-package limit, package counts and label suffixes
        /// apply only in 'P' mode.
        /// </summary>
        private decimal? _predepsanyPocet;
        /// <summary>
        /// Passed by FuserData as misto_urceni, which the packaging query binds as :misto_urceni.
        /// </summary>
        private string _mistoUrceni;

        /// <summary>
        /// Key of the item being edited; zero means none, and then the count input and
        /// inner-packaging button stay hidden.
        /// </summary>
        private int _polozka;
        private Input _inputBox;
        private Input _inputPocet;
        private Label _zbozi;
        private Label _obal;
        private Label _nazev;

        private Button _btnVnejsiObal;
        private Button _btnVnitrniObaly;


        public F22121
            (int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext) { }

        #endregion

        #region Události

        protected override SwiftForm BeforeNewWmsDocument()
        {
            string sql;

            // The 'V' branch runs only for a new document (WmsDoklad <= 0) and sets Kolo before
            // the base method is called.
            string prebaleni = GetParametr("typ_prebaleni", "P");

            if (this.WmsDoklad <= 0)
            {
                if (this.Podklad == 0)
                    Message.Error("Funkci nebyla předána šarže.");

                // Zdroj is read from the Podklad record before the packaging lookup, because the
                // error below names that record.
                this.Zdroj = SqlSelect.GetAttributeInt32(161, this.Podklad, "zdroj", AttributeTypes.AtrInsertedValue, 0);

                if (prebaleni == "V")
                {
                    sql =
                        "SELECT p.poznamka\r\n" +
                            "FROM lcs.sk_polozka p \r\n" +
                            "JOIN lcs.sk_hlavicka h ON p.cislo_subjektu = h.cislo_subjektu and h.typ = '2' and h.uzivatelsky_stav = '17'\r\n" +
                            "WHERE p.typ = '2' and p.stav = '0' and p.vyrobni_cislo = " + Format.ToSql(this.Podklad);

                    // The destination note from the open issue line is held in String1 and in
                    // _mistoUrceni, which FuserData sends as :misto_urceni to the packaging query
                    // below; AfterNewWmsDocument copies it from String1 again.
                    this.String1 = SqlSelect.GetString(sql);
                    // _mistoUrceni must be set before FuserData is built on the next line, so the
                    // query binds this destination.
                    this._mistoUrceni = this.String1;

                    KeyValueList list = this.FuserData();
                    KeyValueList outputList;
                    // The first column of row 0 becomes Kolo; with the default query, rows come
                    // ordered by priority descending, so this is the highest-priority packaging.
                    Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, this._SelectProVyberObalu(), list, null, null, out outputList);

                    if (ds.RowCount() == 0)
                        Message.ErrorWithContext(343, 0, this.Zdroj, "Pro kmenovou kartu %0 - %1 se nedohledal obal pro přebalení na výdeji.", SqlSelect.GetReference(this.Zdroj), SqlSelect.GetName(this.Zdroj));
                    else
                        this.Kolo = ds.GetItemInt32(0, 0);
                }
            }

            return base.BeforeNewWmsDocument();
        }

        protected override SwiftForm AfterNewWmsDocument(Boolean newWmsDocument)
        {
            // Only breakdown rows with a positive stock count for the batch are read. Exactly one
            // is expected: zero or several rows are reported as errors, and row 0 supplies the
            // count, uz_id1 and order.
            string sql = "select pocet_stav, uz_id1, obchodni_pripad from lcs.stav_sk_rozpad where pocet_stav > 0 and sarze = " + Format.ToSql(this.Podklad);
            Datastore ds = SqlSelect.RetrieveDatastore(sql);
            int cnt = ds.RowCount();

            if (cnt == 0)
                Message.Error("Zadaná šarže '%0' není stavem na rozpadech.", SqlSelect.GetReference(this.Podklad));

            else if (cnt > 1)
                Message.Error("Zadaná šarže '%0' je stavem na více rozpadech.", SqlSelect.GetReference(this.Podklad));

            // An existing packing (uz_id1 above zero) is kept in _baleni, unless the stock card's
            // heterogenni_rezim is 'A', which is reported as an error.
            int baleni = ds.GetItemInt32(0, "uz_id1", 0);
            if (baleni > 0)
            {
                if ("A" == SqlSelect.GetAttributeString(343, this.Zdroj, "heterogenni_rezim", AttributeTypes.AtrInsert, "N"))
                    Message.Error("Funkci '%0' nelze použít pro zboží v heterogenním režimu.", this.Title);
                else
                    this._baleni = baleni;
            }

            // ZAKÁZKA
            if (this.Zakazka == 0)
                this.Zakazka = ds.GetItemInt32(0, "obchodni_pripad", 0);

            if (this.Zakazka == 0)
                Message.ErrorWithContext(161, 0, this.Podklad, "K šarži se nepodařilo dohledat zakázku.");

            // POČET A PŘEDEPSANÝ OBAL
            this._pocetSarze = ds.GetItemDecimal(0, "pocet_stav", decimal.Zero);
            string prebaleni = GetParametr("typ_prebaleni", "P");
            // The left outer join yields null uda values for a card without an uda row, and these
            // read as the defaults of zero that are reported as errors.
            if (prebaleni == "P")
            {
                sql =
                    "select uda.prebal_pri_predepsany_obal, uda.prebal_pri_predepsany_pocet\r\n" +
                    "from lcs.vyrobni_cislo sarze\r\n" +
                    "join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = sarze.zdroj\r\n" +
                    "left outer join lcs.uda_kmenova_karta_skladu uda on uda.cislo_subjektu = kks.cislo_subjektu\r\n" +
                    "where sarze.cislo_subjektu = " + Format.ToSql(this.Podklad);

                ds = SqlSelect.RetrieveDatastore(sql);

                this._predepsanyObal = ds.GetItemInt32(0, "prebal_pri_predepsany_obal", 0);
                if (this._predepsanyObal == 0)
                    Message.ErrorWithContext(343, 0, this.Zdroj, "Na kmenové kartě %0 - %1 není zadán obal pro přebalení na příjmu.", SqlSelect.GetReference(this.Zdroj), SqlSelect.GetName(this.Zdroj));

                this._predepsanyPocet = ds.GetItemDecimal(0, "prebal_pri_predepsany_pocet", decimal.Zero);
                if (this._predepsanyPocet == decimal.Zero)
                    Message.Error("Na kmenové kartě %0 - %1 není zadáno množství pro přebalení na příjmu.", SqlSelect.GetReference(this.Zdroj), SqlSelect.GetName(this.Zdroj));
            }
            else
            {
                // In 'V' mode, Kolo from BeforeNewWmsDocument becomes the packaging. _mistoUrceni
                // is restored from String1 because BeforeNewWmsDocument sets it only for a new
                // document.
                this._predepsanyObal = this.Kolo.Value;
                this._mistoUrceni = this.String1;
            }

            return base.AfterNewWmsDocument(newWmsDocument);
        }
        #endregion

        #region Metody

        protected override void Finalizace()
        {
            base.MakePanels();
            this.FuserData();

            // HEAD PANEL
            Inputs inputs = new Inputs(PositionType.Dynamic);
            // TriggerInputChanged sends each edit of the code box to the input_changed event,
            // where it is handled like a scanned code.
            this._inputBox = new Input("input_box");
            this._inputBox.TriggerInputChanged = true;
            this._inputBox.ClearButton = true;
            this._inputBox.SelectAll = false;
            inputs.AddChildControl(this._inputBox);
            this.Head.AddChildControl(inputs);

            this._zbozi = new Label("zbozi", "Zboží");
            this.Head.AddChildControl(this._zbozi);

            this._obal = new Label("obal", "");
            this._obal.TextColor = Color.Blue;
            this._obal.Bold = true;
            this.Head.AddChildControl(this._obal);

            this._nazev = new Label("nazev", "Název");
            this.Head.AddChildControl(this._nazev);

            // počet
            Inputs uploads = new Inputs(PositionType.UploadMaxWidth, 50);
            // Edits the count of the item in _polozka; ReLoadSelectedPage hides it unless such an
            // item is found.
            this._inputPocet = new Input("input_pocet", "Počet");
            this._inputPocet.TriggerInputChanged = true;
            uploads.AddChildControl(this._inputPocet);
            this.Head.AddChildControl(uploads);

            // tabulátory
            Buttons buts = new Buttons(DirectionType.Horizontal, DockType.None);

            // The change-packaging button exists only in 'V' mode. The inner-packaging button
            // exists only when funkce_vnitrni_obaly is set, so _btnVnitrniObaly may stay null and
            // is null-checked wherever it is used.
            if (this.GetParametr("typ_prebaleni", "P") == "V")
            {
                this._btnVnejsiObal = new Button("BUT_VnejsiObal", "Změnit obal");
                buts.AddChildControl(this._btnVnejsiObal);
            }

             if (!string.IsNullOrEmpty(this.GetParametr("funkce_vnitrni_obaly", "")))
             {
                this._btnVnitrniObaly = new Button("BUT_VnitrniObaly", "Přidat vnitřní obaly");
                buts.AddChildControl(this._btnVnitrniObaly);
            }

             this.Head.AddChildControl(buts);
            WmsBrowse browseProdej;

            // NASNÍMANÉ
            this.TabNasnimane = new TabPage("TabNasnimane", "Nová balení", true);
            this.TabControl.AddChildControl(this.TabNasnimane);
            // The browse runs query select_0 with FuserData's values, so misto_urceni is also
            // passed to it.
            browseProdej = new WmsBrowse("browse_nasnimane", this.Sklad, "select_0", this.FuserData());
            browseProdej.EnableSelecting = true;
            browseProdej.EnableSorting = false;
            this.TabNasnimane.AddBrowse(browseProdej);

            // focus na kód a záložku
            this.FocusedObject = this._inputBox;
            this.TabControl.SelectedIndex = this.TabControl.Controls.IndexOf(this.TabNasnimane);

            // je-li doklad načtený
            if (!this.NewWmsDocument)
            {
                // Only a reopened document loads its rows here; any existing row triggers the
                // warning and keeps the new-packages tab selected.
                this.TabNasnimane.Browse.LoadData();
                if (this.TabNasnimane.Browse.DataStore.RowCount() > 0)
                {
                    Message.Warning("GatWMS023023");            // zboží není kompletně rozděleno
                    this.TabControl.SelectedIndex = this.TabControl.Controls.IndexOf(this.TabNasnimane);
                }
            }

            this.GenerujInfoZalozky(1, 3);
            this.ReLoadSelectedPage();
        }

        protected override void ReLoadSelectedPage()
        {
            base.ReLoadSelectedPage();

            // výpočet
            string sql = "select sum(pocet) from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(this.WmsDoklad);
            // Example: a batch of 100 with items of 50 and 30 gives _pocetBaleni 80 and
            // _pocetZbyva 20.
            this._pocetBaleni = SqlSelect.GetDecimal(sql);
            this._pocetZbyva = this._pocetSarze - this._pocetBaleni;

            if (this._pocetZbyva < decimal.Zero)
                Message.Error("Nelze zadat větší množství (%0) než bylo na původní šarži (%1).", this._pocetBaleni.ToString("0.######"), this._pocetSarze.ToString("0.######"));

            // vstupy
            string identifikator, comments;
            SqlSelect.GetRefName(this.Zdroj, out identifikator, out comments);
            this._zbozi.Text = "ZBOŽÍ: " + identifikator + " - " + comments;

            SqlSelect.GetRefName(this._predepsanyObal, out identifikator, out comments);
            this._obal.Text = "OBAL: " + identifikator + " - " + comments;
            // In 'P' mode the packaging label adds (rows/needed). With 100 on the batch, 15 per
            // package and 4 rows, it reads (4/7), since ceil(100/15) is 7.
            if (this._predepsanyPocet != null)
                this._obal.Text += string.Format("({0:0}/{1:0})", this.TabNasnimane.Browse.DataStore.RowCount(), Math.Ceiling(this._pocetSarze / this._predepsanyPocet.Value));

            if (this._pocetZbyva > decimal.Zero)
            {
                // Example: with 40 left and 15 per package, the label reads 'Zbývá rozdělit 40 mj
                // po 15 mj do 3 obalů.', since ceil(40/15) is 3. At zero left, the code box is
                // disabled.
                this._nazev.Text = string.Format("Zbývá rozdělit {0:0.######} mj ", this._pocetZbyva);
                if (this._predepsanyPocet != null)
                    this._nazev.Text += string.Format("po {0:0.######} mj do {1:0} obalů.", this._predepsanyPocet.Value, Math.Ceiling(this._pocetZbyva / this._predepsanyPocet.Value));

                this._nazev.TextColor = Color.DarkRed;
                this._inputBox.Enabled = true;
            }
            else
            {
                this._nazev.Text = "Vše rozděleno.";
                this._nazev.TextColor = Color.DarkGreen;
                this._inputBox.Enabled = false;
            }

            // položka
            this._inputPocet.Invisible = true;
            if (this._btnVnitrniObaly != null)
                this._btnVnitrniObaly.Invisible = true;

            if (this._polozka > 0)
            {
                // The packaging takes the shipment's primarni_obal and falls back to the batch's
                // uda transportni_obal.
                sql =
                    "select p.poradi_1, sarze.reference_subjektu sarze_refer, p.pocet, isnull(wz.primarni_obal, uda.transportni_obal) transportni_obal\r\n" +
                    "from lcs.wms_polozka_22 p \r\n" +
                    "join lcs.vyrobni_cislo sarze on sarze.cislo_subjektu = p.vyrobni_sarze_rel\r\n" +
                    "left outer join lcs.uda_vyrobni_cislo uda on uda.cislo_subjektu = sarze.cislo_subjektu\r\n" +
                    "left outer join lcs.wms_zasilka_22 wz ON wz.sarze = sarze.cislo_subjektu\r\n" +
                    "where p.cislo_nonsubjektu = " + Format.ToSql(this._polozka);

                Datastore ds = SqlSelect.RetrieveDatastore(sql);
                if (ds.RowCount() > 0)
                {
                    this._inputPocet.Invisible = false;
                    if (this._btnVnitrniObaly != null)
                        this._btnVnitrniObaly.Invisible = false;

                    this._inputPocet.Text = ds.GetItemDecimal(0, "pocet").ToString("0.######");
                    this._inputPocet.Label = "Ř. " + ds.GetItemInt32(0, "poradi_1").ToString("0") + ": " + ds.GetItemString(0, "sarze_refer");
                    this.FocusedObject = this._inputPocet;

                    // A missing packaging falls back to _predepsanyObal, so only a different,
                    // non-null packaging raises the warning.
                    if (!(ds.GetItemInt32(0, "transportni_obal", this._predepsanyObal) == this._predepsanyObal))
                        Message.Warning("Šarže má již přiřazen jiný vnější obal.");
                }
            }
        }

        #endregion

        #region Vlastnosti

        public override string Title
        {
            get
            {
                // Example: a Podklad with reference S1 and a title T give '(S1) T'; with no
                // Podklad the title is just T.
                string titulek = "";

                // reference podkladu do titulku
                if (this.Podklad > 0)
                    titulek = "(" + SqlSelect.GetReference(this.Podklad) + ") ";

                titulek += this._title;

                return titulek;
            }
            set => this._title = value;
        }

        #endregion

        #region Parametry pro formuláře

        public override KeyValueList FuserData()
        {
            KeyValueList list = base.FuserData();

            // Adds the destination to the base values; the browse, the packaging query and the
            // selection form all receive this list.
            list.Reset("misto_urceni", this._mistoUrceni);

            return list;
        }

        #endregion

        #region Předefinované metody FDoklad

        protected override bool VybiratPodklad(ref string reference, ref bool multiPanel, ref string sqlCode)
        {
            // A select_podklad parameter replaces both built-in queries. 'P' mode offers batches
            // in stock at :sklad whose process state (the shipment's, else the batch's) is 2.
            // Other modes offer only batches on an open issue item whose header user state is 17,
            // with a process state of 5, and also show the issue and the order. The method always
            // returns true.
            multiPanel = false;
            string funkceKod = this.GetParametr("select_podklad", "");
            if (string.IsNullOrEmpty(funkceKod))
            {
                string funkce = this.GetParametr("typ_prebaleni", "P");
                if (funkce == "P")
                {
                    sqlCode =
                        "SELECT s.cislo_subjektu, s.reference_subjektu AS 'Šarže', sm.reference_subjektu as 'Pozice'\r\n" +
                        "FROM lcs.vyrobni_cislo s \r\n" +
                        "JOIN lcs.uda_vyrobni_cislo uda ON uda.cislo_subjektu = s.cislo_subjektu\r\n" +
                        "JOIN lcs.stav_sk_rozpad r ON r.sarze = s.cislo_subjektu\r\n" +
                        "LEFT OUTER JOIN lcs.subjekty sm ON sm.cislo_subjektu = r.umisteni\r\n" +
                        "LEFT OUTER JOIN lcs.wms_zasilka_22 wz ON wz.sarze = s.cislo_subjektu\r\n" +
                        "LEFT OUTER JOIN lcs.uda_wms_zasilka_22 uda_wz ON uda_wz.cislo_subjektu = wz.cislo_subjektu\r\n" +
                        "WHERE r.pocet_stav > 0 \r\n" +
                        "and r.sklad = :sklad \r\n" +
                        "and isnull(uda_wz.wms_procesni_stav, uda.wms_procesni_stav) = 2\r\n";
                }
                else
                {
                    sqlCode =
                        "SELECT s.cislo_subjektu, s.reference_subjektu AS 'Šarže', sm.reference_subjektu as 'Pozice', h.reference_subjektu as 'Výdejka', z.reference_subjektu as 'Zakázka' \r\n" +
                        "FROM lcs.vyrobni_cislo s \r\n" +
                        "JOIN lcs.uda_vyrobni_cislo uda ON uda.cislo_subjektu = s.cislo_subjektu\r\n" +
                        "JOIN lcs.stav_sk_rozpad r ON r.sarze = s.cislo_subjektu\r\n" +
                        "JOIN lcs.sk_polozka p ON p.vyrobni_cislo = s.cislo_subjektu and p.typ = '2' and p.stav = '0' and r.sklad = p.sklad\r\n" +
                        "JOIN lcs.sk_hlavicka h ON p.cislo_subjektu = h.cislo_subjektu and h.typ = '2' and h.uzivatelsky_stav = '17'\r\n" +
                        "LEFT OUTER JOIN lcs.subjekty sm ON sm.cislo_subjektu = r.umisteni\r\n" +
                        "LEFT OUTER JOIN lcs.zakazka z ON z.cislo_subjektu = h.obchodni_pripad\r\n" +
                        "LEFT OUTER JOIN lcs.wms_zasilka_22 wz ON wz.sarze = s.cislo_subjektu\r\n" +
                        "LEFT OUTER JOIN lcs.uda_wms_zasilka_22 uda_wz ON uda_wz.cislo_subjektu = wz.cislo_subjektu\r\n" +
                        "WHERE r.pocet_stav > 0 \r\n" +
                        "and r.sklad = :sklad \r\n" +
                        "and isnull(uda_wz.wms_procesni_stav, uda.wms_procesni_stav) = 5\r\n";
                }
            }
            else
                sqlCode = "select_podklad";

            return true;
        }

        protected override bool ShowStornoOnClosing()
        {
            return true;
        }

        protected override bool ShowUkoncitOnClosing()
        {
            // Finish is offered only when nothing is left to split and at least one new package
            // row exists.
            return this._pocetZbyva == decimal.Zero && this.TabNasnimane.Browse.DataStore.RowCount() > 0;
        }

        protected override CloseDialog CloseDialogForm()
        {
            // The browse is reloaded before the base builds the close dialog, so its row count
            // reflects the items saved so far.
            this.TabNasnimane.Browse.LoadData();
            return base.CloseDialogForm();
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            this.Audio = "";
            string code = "";
            string codeType = "";
            bool rowCardSelected = false;
            WmsBrowse browse;
            string message;

            // zpracování událostí
            switch (udalost)
            {
                // tlačítka
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_VnejsiObal":
                            // The chosen packaging comes back through ZpracujUdalostComeBack under
                            // flow key SelectObalu.
                            newForm = this._VyberObalu();
                            closed = false;
                            break;

                        case "BUT_VnitrniObaly":
							// Runs the function number from funkce_vnitrni_obaly with the selected
							// item as subject; the FunkceVnitrniObaly comeback reloads the page.
							// Without a selected item nothing opens, but the form stays open.
							if (this._polozka > 0)
							{
								int funkce = Convert.ToInt32(GetParametr("funkce_vnitrni_obaly", "0"));
								Dictionary<KontextKeys, object> kontext = new Dictionary<KontextKeys, object>();
								kontext.Reset(KontextKeys.HT_KEY_SUBJECT, this._polozka);
								newForm = FModul.RunWmsFunction(funkce, this.Sklad, this.Uzivatel, this.Modul, kontext, "FunkceVnitrniObaly");
							}
							closed = false;
							break;
                    }
                    break;

                // browse
                case SwiftEvent.row_selected:
                    browse = (WmsBrowse) dic[objectId];
                    // The browse returns the clicked row's item key as text; a non-empty result
                    // selects that item and clears the code box.
                    message = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.PieceId, ref rowCardSelected);
                    if (!string.IsNullOrEmpty(message))
                    {
                        this._inputBox.Text = "";
                        this._polozka = Services.ConvertToInt(message);
                        this.ReLoadSelectedPage();
                    }

                    break;

                // změna hodnoty vstupu
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_box":
                            // A typed code is only stored here and is handled after the switch, on
                            // the same path as a scanned one, with an empty codeType.
                            code = this._inputBox.Text;
                            break;

                        case "input_pocet":
                            decimal pocet = Services.ConvertToDecimal(this._inputPocet.Text);
                            // A count of zero or less deletes the item and clears _polozka, which
                            // hides the count input on reload.
                            if (pocet <= decimal.Zero)
                            {
                                NrsInstance.Delete(22265, this._polozka);
                                this._polozka = 0;
                            }
                            else
                            {
                                using (INrsInstance nor = NrsInstance.GetInstance(22265, 22164))
                                {
                                    nor.Retrieve(this._polozka);
                                    nor.DataContainer.SetItem(nor.Master, 0, "pocet", pocet);

                                    // When the item has packing, the packing's pocet_jednotka gets
                                    // the same count and is saved before the item itself.
                                    int cislo_baleni = nor.Master.GetItemInt32(0, "uz_id1", 0);
                                    if (cislo_baleni > 0)
                                    {
                                        using (INrsInstance balen = NrsInstance.GetInstance(22351, 22300))
                                        {
                                            balen.Retrieve(cislo_baleni);
                                            balen.DataContainer.SetItem(balen.Master, 0, "pocet_jednotka", pocet);
                                            balen.Update();
                                        }
                                    }
                                    nor.Update();
                                }
                            }

                            // kontrola počtu nesmí být větší než zbývající
                            string sql = "select sum(pocet) from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(this.WmsDoklad);
                            decimal pocetBaleni = SqlSelect.GetDecimal(sql);
                            // Example: a batch of 100, other items totalling 70 and a new count of
                            // 40 give 110, which exceeds 100 and is reported.
                            if (pocetBaleni > this._pocetSarze)
                                Message.Error("Rozdělené množství (%0) by bylo větší než množství (%1) na původní šarží.", pocetBaleni, this._pocetSarze);


                            this.ReLoadSelectedPage();
                            break;
                    }

                    break;

                // DMX kódy
                case SwiftEvent.code_scanned:
                    // Scanning is refused when nothing remains. Otherwise the code and its type
                    // are shown in the code box and handled below.
                    if (this._pocetZbyva <= decimal.Zero)
                        Message.Error("Vše již bylo rozděleno.");

                    code = inputParams.GetItemString(0, "code_value", "");
                    codeType = inputParams.GetItemString(0, "code_type", "");
                    this._inputBox.Text = code;
                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }

            // DMX kóda
            if (!string.IsNullOrEmpty(code))
            {
                // parsovat kód zboží
                string pouzitelnyKod = ParsovaniCarovehoKoduCwl.GetCodePart(codeType, code, SwiftDimension.Merk, this.Sklad, Caller.Cowley);
                if (!string.IsNullOrEmpty(pouzitelnyKod))
                {
                    // šarže již byla
                    if (this.TabNasnimane.Browse.DataStore.FindRow("Šarže=" + Format.ToDataExpression(pouzitelnyKod)) >= 0)
                        Message.Error(Message.GetMessage("Zadaná šarže '%0' byl již jednou načtena.", pouzitelnyKod));

                    // šarže s touto referencí již existuje
                    string sql = "select top 1 cislo_subjektu from lcs.vyrobni_cislo where typ = 'S' and reference_subjektu = " + Format.ToSql(pouzitelnyKod);
                    if (SqlSelect.GetInt32(sql, 0) > 0)
                        Message.Error("Šarže s referencí '%0' již existuje.", pouzitelnyKod);

                    this._polozka = this._ZalozPolozku(pouzitelnyKod);
                    this.ReLoadSelectedPage();
                }
            }
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "FunkceVnitrniObaly":
                    this.ReLoadSelectedPage();
                    break;

                case "SelectObalu":
                    // A cancelled selection changes nothing. A packaging key above zero sets both
                    // Kolo and _predepsanyObal, clears the selected item, and saves the document
                    // through UpdateDokladu before the reload.
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int cislo = inputParams.GetInt32("value", 0);
                        if (cislo > 0)
                        {
                            this.Kolo = this._predepsanyObal = cislo;
                            this._polozka = 0;
                            this.UpdateDokladu();
                        }

                        this.ReLoadSelectedPage();

                        break;
                    }

                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        #endregion

        #region Privátní metody

        /// <summary>
        /// Creates the new batch, any packing and the document item for one code, and returns the
        /// new item's key.
        /// </summary>
        private int _ZalozPolozku(string identifikator)
        {
            // Each item takes the remainder, capped by the per-package count. Example: 40 left
            // with 15 per package gives 15; 10 left gives 10.
            decimal pocet = this._pocetZbyva;

            if (this._predepsanyPocet.HasValue && this._pocetZbyva > this._predepsanyPocet.Value)
                pocet = this._predepsanyPocet.Value;

            using (INrsInstance nors = NrsInstance.GetInstance(22265, 22164))
            {
                using (INrsInstance sarze = NrsInstance.GetInstance(161))
                {
                    // The new batch is a copy of Podklad with all entries removed and the code as
                    // its reference, linked back to Podklad by relation 100402.
                    sarze.Duplicate(this.Podklad);
                    sarze.Entries.DeleteFiltered("1=1");
                    sarze.Reference = identifikator;

                    // Without existing packing the packaging goes on the batch itself; with
                    // packing it goes on the duplicated packing record instead.
                    if (this._baleni == 0)
                        sarze.DataContainer.SetRelation(sarze.Master, 0, "lcs_uda_vyrobni_cislo_transportni_obal", this._predepsanyObal);

                    sarze.MasterRelations.AddRelation(100402, this.Podklad, RelationSide.Right); //    předek
                    sarze.Update();

                    // balení může existovat (lepší performance než jen create)
                    int cislo_baleni = 0;
                    if (this._baleni > 0)
                    {
                        using (INrsInstance balen = NrsInstance.GetInstance(22351, 22300))
                        {
                            // The original packing is copied, named by the code, pointed at the
                            // new batch, given the item count, and linked to the original by
                            // relation 24782.
                            balen.Duplicate(this._baleni);
                            balen.Name = identifikator;

                            balen.DataContainer.SetRelation(balen.Master, 0, "primarni_obal", this._predepsanyObal);   // tohle se neaktualizuje při přesunu obalu
                            balen.DataContainer.SetRelation(balen.Master, 0, "sarze", sarze.RecordNumber);
                            balen.DataContainer.SetItem(balen.Master, 0, "pocet_jednotka", pocet);
                            balen.MasterRelations.AddRelation(24782, this._baleni, RelationSide.Left);
                            balen.Update();

                            cislo_baleni = balen.RecordNumber;
                        }
                    }

                    // Reset starts a fresh item that links the document, the new batch, the order
                    // and the packing (0 when there is none), with the computed count.
                    nors.Reset();
                    nors.DataContainer.SetRelation(nors.Master, 0, "wms_doklad", this.WmsDoklad);
                    nors.DataContainer.SetRelation(nors.Master, 0, "vyrobni_sarze_rel", sarze.RecordNumber);
                    nors.DataContainer.SetRelation(nors.Master, 0, "obchodni_pripad", this.Zakazka);
                    nors.DataContainer.SetRelation(nors.Master, 0, "uz_id1", cislo_baleni);
                    nors.DataContainer.SetItem(nors.Master, 0, "pocet", pocet);
                    nors.Update();

                    return nors.RecordNumber;
                }
            }
        }

        private SelectForm _VyberObalu()
        {
            SelectForm form = null;

            SelectForm.Config config = new SelectForm.Config();
            // Flow key SelectObalu matches the comeback case. The query and FuserData values are
            // the ones BeforeNewWmsDocument uses for its automatic pick.
            config.AlwaysShowDialog = true;
            config.RowFilter = true;
            config.AllowBarCodeRead = true;
            config.Dimension = SwiftDimension.packaging;
            config.Buttons = SelectForm.ButtonsEnum.OkStorno;
            config.UserData = this.FuserData();
            config.Nadpis = "Výběr vnějšího obalu";
            config.Code = this._SelectProVyberObalu();

            form = new SelectForm(this.Sklad, this.Uzivatel, "SelectObalu", config);

            return form;
        }

        private string _SelectProVyberObalu()
        {
            // A select_obal parameter replaces the default query. By default, a rule with no
            // misto_urceni matches any destination, and a rule with one matches only that value;
            // if :misto_urceni is null, the comparison is never true and no rule matches. Rows
            // sort by priority descending, with a missing priority counted as 100, and then by
            // newest rule key.
            string sql = this.GetParametr("select_obal", "");

            // filtr zdroje
            if (string.IsNullOrEmpty(sql))
                sql =
                    "SELECT p.obal, kks.reference_subjektu AS 'Reference', kks.nazev_subjektu AS 'Název obalu', p.priorita AS 'Priorita'\r\n" +
                    "FROM lcs.ixvaria_predpis_obalu_pro_vydej p\r\n" +
                    "JOIN lcs.vyrobni_cislo sarze ON sarze.zdroj = p.zdroj\r\n" +
                    "JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.obal\r\n" +
                    "WHERE sarze.cislo_subjektu = :podklad\r\n"+
                    "and isnull(p.misto_urceni, :misto_urceni) = :misto_urceni\r\n" +
                    "ORDER BY isnull(p.priorita, 100) DESC, p.cislo_nonsubjektu DESC";

            return sql;
        }

        #endregion
    }
}
