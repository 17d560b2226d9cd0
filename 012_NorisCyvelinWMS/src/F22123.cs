/*
 * Lets the user edit the inner packagings of one packaging record (_baleni): they can add inner
 * packagings by typing or scanning a reference, and they can change or zero the count of the
 * selected one. Inicializace gets the packaging and its order in one of four ways: from context
 * keys, from a WMS item row, from a selection dialog, or by creating a new packaging through a
 * chain of dialogs. Dialog answers come back through ZpracujUdalostComeBack, keyed by flow name.
 * Finalizace then builds the header inputs, the labels and a browse of inner packagings, and
 * ReLoadSelectedPage refreshes the labels and the count input from the database. _tridaBaleni is
 * set in Finalizace, and the browse, reload, title and edit code branch on whether it equals
 * E_22351.Class, so it must be set before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Swift;
using Noris.Srv;
using static Noris.Repo.Classes;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class F22123 : FFunction
    {
        /// <summary>
        /// Tab that holds the inner-packaging browse; ReLoadSelectedPage reads the first row of its
        /// datastore when no item is selected yet.
        /// </summary>
        protected Swift.TabPage TabPolozky;
        /// <summary>
        /// Record number of the packaging being edited; zero means none has been chosen, and both
        /// Finalizace and ReLoadSelectedPage report that as an error.
        /// </summary>
        private int _baleni;
        /// <summary>
        /// Class number of _baleni, looked up in Finalizace; comparing it with E_22351.Class picks
        /// which tables and instance classes hold the inner packagings.
        /// </summary>
        private int _tridaBaleni;
        /// <summary>
        /// Order record number: taken from a WMS item, from context or from a selection dialog, or
        /// derived from the packaging in Finalizace.
        /// </summary>
        private int _zakazka;
        /// <summary>
        /// Key of the selected inner-packaging row: a cislo_nonsubjektu of wms_sekundarni_obal_22
        /// for the E_22351 class, otherwise the cislo_objektu of a batch item; zero means no row is
        /// selected.
        /// </summary>
        private int _polozka;
        /// <summary>
        /// Name typed for a new packaging in the NoveBaleni dialog, kept so the later
        /// SelectVnejsiObal answer can create the record under that name.
        /// </summary>
        private string _idBaleni;
        /// <summary>
        /// Reference input for an inner packaging; each change, like each scanned code, starts a
        /// lookup through _SelectObal.
        /// </summary>
        private Swift.Input _inputObal;
        /// <summary>
        /// Count input for the selected item; it is hidden when no item is selected, and editing it
        /// rewrites or deletes that item.
        /// </summary>
        private Swift.Input _inputPocet;
        private Swift.Label _zboziRefer;
        private Swift.Label _vnejsiObal;
        private Swift.Label _vnitrniObal;

        public F22123(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
        { }

        /// <summary>
        /// Kód vykonávaný až po přetížených metodách Inicializace().
        /// Pokud v nich není vytvořeno nějaké swiftové okno, metoda base.Inicializace() volá tuto metodu.
        /// </summary>
        protected override void Finalizace()
        {
            // The class number is resolved first because the order lookup below and all later SQL
            // branch on it.
            if (_baleni == 0)
                Message.Error("Funkci nebylo předáno balení.");
            else
                _tridaBaleni = SqlSelect.GetClassNumber(_baleni);

            // When no order came with the packaging, it is derived from it: an E_22351 record
            // stores the order directly, and any other record is treated as a batch.
            if (_zakazka == 0)
			{
                // Pokud byl parametrem předán objekt balení_rel, tak ji ještě nemám, dohledám ji.
                if (_tridaBaleni == (int)Noris.Repo.Interfaces.E_22351.Class)
                    _zakazka = SqlSelect.GetAttributeInt32((int)Noris.Repo.Interfaces.E_22351.Class, _baleni, nameof(E_22351.zakazka), AttributeTypes.Current);
                else
				{
                    // Finds the order through lcs.vztahysubjektu (relation E_1610932.Class) that
                    // points at the cislo_poradace of the batch's zdroj subject.
                    string sql = $@"select vs.cislo_subjektu
from lcs.vyrobni_cislo sarze
join lcs.subjekty s on s.cislo_subjektu = sarze.zdroj
join lcs.vztahysubjektu vs on vs.cislo_vztahu = {(int)Noris.Repo.Interfaces.E_1610932.Class} and vs.cislo_vztaz_subjektu = s.cislo_poradace
where sarze.cislo_subjektu = {_baleni.ToSql()}";
                    // The default 0 covers a query with no row, which leaves _zakazka at zero and
                    // reaches the error below.
                    _zakazka = SqlSelect.GetInt32(sql, 0);
				}

                if (_zakazka == 0)
                    Message.ErrorWithContext(_tridaBaleni, 0, _baleni, "K balení se nepodařilo dohledat zakázku.");
			}

            MakePanels(true);

            FuserData();

            var inputs = new Swift.Inputs(PositionType.Fixed | PositionType.Vertical);
            // TriggerInputChanged makes typing raise input_changed events, which
            // ZpracujUdalostBody handles under the id "input_obal".
            _inputObal = new Swift.Input("input_obal") { TriggerInputChanged = true };
            inputs.AddChildControl(_inputObal);
            Head.AddChildControl(inputs);

            _zboziRefer = new Swift.Label("zbozi_refer", "Zboží");
            Head.AddChildControl(_zboziRefer);
            _vnejsiObal = new Swift.Label("vnejsi_obal", "Vnější obal") { TextColor = Color.Blue };
            Head.AddChildControl(_vnejsiObal);
            _vnitrniObal = new Swift.Label("vnitrni_obal", "Vnitřní obal") { Bold = true, TextColor = Color.DarkGreen };
            Head.AddChildControl(_vnitrniObal);

            var inputsPocet = new Swift.Inputs(PositionType.Relative | PositionType.Vertical, 50);
            _inputPocet = new Swift.Input("input_pocet", "Počet") { TriggerInputChanged = true };
            inputsPocet.AddChildControl(_inputPocet);
            Head.AddChildControl(inputsPocet);

            TabPolozky = new Swift.TabPage("TabPolozky", "Vnitřní obaly", true);
            TabControl.AddChildControl(TabPolozky);
            // The browse query uses the :baleni placeholder, which matches the "baleni" key that
            // FuserData writes. Selecting is enabled so that picking a row raises row_selected for
            // "browse_polozky".
            var browse = new WmsBrowse("browse_polozky", Sklad, _SelectProPolozky(), FuserData()) { EnableSelecting = true, EnableSorting = false };
            TabPolozky.AddBrowse(browse);

            // With no default tab requested, the last tab is selected, which is the one just
            // added.
            if (VychoziZalozka == 0)
                TabControl.SelectedIndex = (TabControl.Controls.Count - 1);

            FocusedObject = _inputObal;
            // ohlídat nad kolika pohledy má být zpracována info zálozka
            GenerujInfoZalozky(1, 3);
            // Recorded after the selection above so that it points at the page actually shown.
            CallingTabPage = TabControl.Controls[TabControl.SelectedIndex] as Swift.TabPage;

            // Fills the header labels and the count input for the packaging just set up.
            ReLoadSelectedPage();
        }

        /// <summary>
        /// Pokud funkce má nějakou úvodní obrazovku, vytvoří tuto obrazovku a vrátí ji.
        /// Pokud funkce uvodní obrazovku nemá, vrací hodnotu null.
        /// </summary>
        protected override Swift.SwiftForm Inicializace()
        {
            // A null form means nothing needs asking, so Finalizace runs at once. A non-null form
            // is shown first, and setup goes on when its answer reaches ZpracujUdalostComeBack.
            Swift.SwiftForm form = null;

            // The parameter defaults to "N"; only "A" starts the new-packaging dialogs.
            var novePaleta = GetParametr("nove_baleni", "N");
            if (novePaleta == "A")
            {
                form = _NoveBaleni();
            }
            else if (InfoKontext.ContainsKey(KontextKeys.HT_KEY_SUBJECT))
			{
                // A WMS item passed through context supplies both the packaging and the order.
                int kontextHtKey = InfoKontext.Get<int>(KontextKeys.HT_KEY_SUBJECT);

                if (kontextHtKey == 0)
                    Message.Error($"Funkci nebyla předána WMS položka přes kontext '{KontextKeys.HT_KEY_SUBJECT}'.");

                // uz_id1 is preferred as the packaging and vyrobni_sarze_rel is the fallback. For
                // example, uz_id1 = 0 and vyrobni_sarze_rel = 57 gives _baleni = 57.
                string sql = $"select uz_id1, vyrobni_sarze_rel, obchodni_pripad from lcs.wms_polozka_22 where cislo_nonsubjektu = {kontextHtKey.ToSql()}";
                var ds = SqlSelect.RetrieveDatastore(sql);

                // Anything other than exactly one item row, including none, is reported as a
                // missing item.
                if (ds.RowCount() != 1)
                    Message.Error($"Funkci nebyla předána WMS položka přes kontext '{KontextKeys.HT_KEY_SUBJECT}'.");

                _baleni = ds.GetItemInt32(0, "uz_id1", 0);

                if (_baleni == 0)
                    _baleni = ds.GetItemInt32(0, "vyrobni_sarze_rel", 0);

                if (_baleni == 0)
                    Message.Error($"Předaná WMS položka nemá zadané balení/šarži.");

                _zakazka = ds.GetItemInt32(0, "obchodni_pripad", 0);

                if (_zakazka == 0)
                    Message.Error($"Předaná WMS položka nemá zadanou zakázku.");
			}
            else
            {
                // The context key KEY_OS_UZID1 takes precedence over KEY_OS_SARZE; when neither is
                // present, the user picks a packaging.
                if (InfoKontext.ContainsKey(KontextKeys.KEY_OS_UZID1))
                    _baleni = InfoKontext.Get<int>(KontextKeys.KEY_OS_UZID1);
                else if (InfoKontext.ContainsKey(KontextKeys.KEY_OS_SARZE))
                    _baleni = InfoKontext.Get<int>(KontextKeys.KEY_OS_SARZE);
                else
                {
                    // A nonzero value is used directly. Zero means the dialog is returned, and the
                    // choice arrives later under the SelectBaleni flow key.
                    _baleni = _SelectBaleni(out SelectForm sf, out string dummy);
                    if (_baleni == 0)
                        form = sf;
                }
            }

            if (form == null)
                Finalizace();

            return form;
        }

        /// <summary>
        /// Starts creating a packaging. The order comes from context when not already known;
        /// without an order, the order dialog comes first. Otherwise a text input dialog asks for
        /// the new packaging's name, and the answer arrives under the NoveBaleni flow key.
        /// </summary>
        private Swift.SwiftForm _NoveBaleni()
        {
            if (_zakazka == 0 && InfoKontext.ContainsKey(KontextKeys.HT_KEY_ZAKAZKA))
                _zakazka = InfoKontext.Get<int>(KontextKeys.HT_KEY_ZAKAZKA);

            if (_zakazka == 0)
                return _SelectZakazku();
            else
                return new WmsInputForm(Sklad, Uzivatel, "NoveBaleni", "Načti číslo nového balení", "", $"Nové balení pro zakázku {_zakazka.GetReference().ToSql()}", true, false, false, false, SwiftDimension.SelectForm);
        }

        /// <summary>
        /// Obsluha, která se provádí v případě, že byl vytvořen nový swiftový formulář a následně je volána funkce pokračuj, a je znovu načtena aktuálně zobrazená záložka swiftového formuláře.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            // The base reload runs first, and the header labels and count input are then
            // overwritten from the current fields.
            base.ReLoadSelectedPage();

            string sql;
            DbParameter par;
            Datastore ds;

            if (_baleni > 0)
            {
                par = new DbParameter("@baleni", _baleni);
                // For the E_22351 class both joins are left outer, so a packaging whose zdroj is
                // empty still gives one row, named 'Heterogenní paleta'. The batch query
                // inner-joins the goods card, so a batch without goods returns no row and reaches
                // the error below.
                if (_tridaBaleni == (int)Noris.Repo.Interfaces.E_22351.Class)
                    sql = @"select 
kks.reference_subjektu zbozi_refer, 
isnull(kks.nazev_subjektu, 'Heterogenní paleta') zbozi_nazev,
obal.reference_subjektu vnejsi_obal_refer,
obal.nazev_subjektu vnejsi_obal_nazev
from lcs.wms_zasilka_22 z
left outer join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = z.zdroj
left outer join lcs.kmenova_karta_skladu obal on obal.cislo_subjektu = z.primarni_obal
where z.cislo_subjektu = @baleni";
                else
                    sql = @"select 
kks.reference_subjektu zbozi_refer, 
kks.nazev_subjektu zbozi_nazev, 
obal.reference_subjektu vnejsi_obal_refer,
obal.nazev_subjektu vnejsi_obal_nazev
from lcs.vyrobni_cislo sarze
join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = sarze.zdroj
left outer join lcs.uda_vyrobni_cislo uda_sarze on uda_sarze.cislo_subjektu = sarze.cislo_subjektu
left outer join lcs.kmenova_karta_skladu obal on obal.cislo_subjektu = uda_sarze.transportni_obal
where sarze.cislo_subjektu = @baleni";
                ds = SqlSelect.RetrieveDatastore(sql, par);
                // Exactly one row is required to fill the goods and outer-packaging labels.
                if (ds.RowCount() == 1)
                {
                    _zboziRefer.Text = $"ZBOŽÍ: {ds.GetItemString(0, "zbozi_refer", "")}: {ds.GetItemString(0, "zbozi_nazev", "")}";
                    _vnejsiObal.Text = $"OBAL:{ds.GetItemString(0, "vnejsi_obal_refer", "")}: {ds.GetItemString(0, "vnejsi_obal_nazev", "")}";
                }
                else
                    Message.Error("Chyba při načtení balení.");
            }
            else
                Message.Error("Balení musí být zadáno.");

            // With no item selected, the first browse row becomes the selection; column 0 is the
            // key column that _SelectProPolozky puts first.
            if (_polozka == 0 && TabPolozky.Browse.DataStore.RowCount() > 0)
                _polozka = TabPolozky.Browse.DataStore.GetItemInt32(0, 0);

            if (_polozka > 0)
            {
                par = new DbParameter("@polozka", _polozka);
                // The item is looked up by the same key the browse returns: cislo_nonsubjektu for
                // the E_22351 class, cislo_objektu for batch items.
                if (_tridaBaleni == (int)Noris.Repo.Interfaces.E_22351.Class)
                    sql = @"select
kks.reference_subjektu vnitrni_obal_refer,
kks.nazev_subjektu vnitrni_obal_nazev,
p.pocet pocet
FROM lcs.wms_sekundarni_obal_22 p
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.obal
WHERE p.cislo_nonsubjektu = @polozka";
                else
                    sql = @"select
kks.reference_subjektu vnitrni_obal_refer,
kks.nazev_subjektu vnitrni_obal_nazev,
udap.pocet pocet
FROM lcs.vyrobni_cislo_polozka p
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
LEFT OUTER JOIN lcs.uda_vyrobni_cislo_polozka udap ON udap.cislo_subjektu = p.cislo_subjektu and udap.cislo_objektu = p.cislo_objektu
WHERE p.cislo_objektu = @polozka";
                ds = SqlSelect.RetrieveDatastore(sql, par);
                if (ds.RowCount() == 1)
				{
                    _vnitrniObal.Text = $"{ds.GetItemString(0, "vnitrni_obal_refer", "")}: {ds.GetItemString(0, "vnitrni_obal_nazev", "")}";
                    // The format "0" shows no decimals, so a stored 3.00 appears as 3 in both the
                    // placeholder and the text.
                    decimal pocet = ds.GetItemDecimal(0, "pocet", 0.0M);
                    _inputPocet.Placeholder = pocet.ToString("0");
                    _inputPocet.Text = pocet.ToString("0");
                    _inputPocet.Invisible = false;
                    // Focus moves to the count so that the user can correct the quantity of the
                    // selected item straight away.
                    FocusedObject = _inputPocet;
                }
                else
                    Message.Error("Chyba při načtení položky vnitřního obalu.");
            }
            else
            {
                // With no item, the inner-packaging label is cleared and the count input is
                // hidden.
                _vnitrniObal.Text = "";
                _inputPocet.Invisible = true;
            }
        }

        public override string Title
        {
            get
            {
                // Puts the packaging in parentheses before the title: its name for the E_22351
                // class, its reference otherwise.
                string id = $"({(_tridaBaleni == (int)Noris.Repo.Interfaces.E_22351.Class ? _baleni.GetName() : _baleni.GetReference())}){_title}";
                return id;
            }
            set => _title = value;
        }

        public override KeyValueList FuserData()
        {
            // Reset overwrites the keys, so dialogs and browses built afterwards get the current
            // packaging and order for their :baleni and :zakazka placeholders.
            var fuserData = base.FuserData();
            fuserData.Reset("baleni", _baleni);
            fuserData.Reset("zakazka", _zakazka);
            return fuserData;
        }

        protected override CloseDialog CloseDialogForm()
        {
            return null;
        }

        protected override void ZpracujUdalostBody(ref bool closed, Swift.SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref Swift.SwiftKeyValueList outputParams, ref Swift.SwiftForm newForm)
        {
            // The audio is cleared on each event so that a sound set during earlier handling does
            // not play again.
            Audio = "";
            // A non-null value after the switch means an inner-packaging reference was typed or
            // scanned, which triggers the lookup at the end of the method.
            string aVnitrniObalReference = null;
            WmsBrowse browse;
            string pkId;
            switch (udalost)
            {
                case SwiftEvent.row_selected:
                    if (objectId == "browse_polozky")
                    {
                        browse = (WmsBrowse)dic[objectId];
                        // The browse handles the selection itself and returns the primary key of
                        // the chosen row; an empty string means no row.
                        pkId = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.SelectForm, out bool reselect);
                        if (!string.IsNullOrEmpty(pkId))
                        {
                            // ConvertToInt falls back to 0, which leaves no item selected.
                            _polozka = pkId.ConvertToInt(0);
                            ReLoadSelectedPage();
                        }
                    }
                    else
                        base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "input_obal":
                            aVnitrniObalReference = _inputObal.Text;
                            break;
                        case "input_pocet":
                            // The count text must parse as a whole number of zero or more; both
                            // parse failures and negative values are reported.
                            string sVal = _inputPocet.Text;
                            int? val = null; ;
                            try
                            {
                                val = Convert.ToInt32(sVal);
                            }
                            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                            {
                                Message.Error("Řetězec '%0' se nepodařilo převést na celé číslo.", sVal);
                            }
                            if (val < 0)
                            {
                                Message.Error("Zadané číslo musí být kladné.");
                            }
                            // A count of 0 deletes the item and returns 0. The reload then falls
                            // back to the first browse row, or hides the count input when no rows
                            // remain.
                            _polozka = _AktualizujPolozku(val.Value);
                            ReLoadSelectedPage();
                            break;
                    }
                    break;
                case SwiftEvent.code_scanned:
                    // The scanned code also fills the reference input, and the lookup then follows
                    // the same path as typing.
                    aVnitrniObalReference = inputParams.GetItemString(0, "code_value", "");
                    _inputObal.Text = aVnitrniObalReference;
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }

            if (aVnitrniObalReference != null)
            {
                // A nonzero result is added straight away. Zero means the dialog must be shown,
                // and its choice returns under the SelectVnitrniObal flow key.
                int obal = _SelectObal(aVnitrniObalReference, out SelectForm sf, true);
                if (obal == 0)
                    newForm = sf;
                else
                {
                    _polozka = _PridejObal(obal);
                    ReLoadSelectedPage();
                }
            }
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            // Each flow key names the dialog whose answer is arriving. Cancelling the order, name
            // or packaging selection closes the function, while cancelling an outer or inner
            // packaging selection leaves it open.
            switch (flowKey)
            {
                case "SelectZakazku":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int zakazka = inputParams.GetInt32("value", 0);
                        if (zakazka > 0)
                        {
                            _zakazka = zakazka;
                            // Once the order is known, the flow moves on to the name dialog for
                            // the new packaging.
                            newForm = _NoveBaleni();
                        }
                    }
                    else
                        closed = true;
                    break;
                case "NoveBaleni":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        _idBaleni = inputParams.GetString("value", "");
                        // The same name under the same order is reported as an existing packaging.
                        string sql = $"select top 1 cislo_subjektu from lcs.wms_zasilka_22 where nazev_subjektu = {_idBaleni.ToSql()} and zakazka = {_zakazka.ToSql()}";
                        int rn = SqlSelect.GetInt32(sql, 0);
                        if (rn > 0)
                            Message.Error("Balení '%0' pro zakázku '%1' již existuje.", _idBaleni, _zakazka.GetReference());

                        // An order whose flag is not "N" also needs an outer packaging, so the
                        // outer-packaging dialog is shown. Otherwise the packaging is created with
                        // outer packaging 0 and the function closes without running Finalizace.
                        if (SledovatSaldoObalu(_zakazka) != "N")
                        {
                            _SelectObal("", out var sf, false);
                            newForm = sf;
                        }
                        else
						{
                            _ZalozBaleni(_idBaleni, 0);
                            closed = true;
						}
                    }
                    else
                        closed = true;
                    break;
                case "SelectVnejsiObal":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int vnejsiObal = inputParams.GetInt32("value", 0);
                        if (vnejsiObal > 0)
                        {
                            // The packaging is created only once an outer packaging is chosen;
                            // Finalizace then builds the screen for the new record.
                            _baleni = _ZalozBaleni(_idBaleni, vnejsiObal);
                            Finalizace();
                        }
                    }
                    break;
                case "SelectBaleni":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int baleni = inputParams.GetInt32("value", 0);
                        if (baleni > 0)
                        {
                            _baleni = baleni;
                            // The chosen packaging goes through Finalizace, which resolves its
                            // class and order before building the screen.
                            Finalizace();
                        }
                    }
                    else
                        closed = true;
                    break;
                case "SelectVnitrniObal":
                    if (!inputParams.GetBoolean("canceled", false))
                    {
                        int vnitrniObal = inputParams.GetInt32("value", 0);
                        if (vnitrniObal > 0)
                        {
                            // The inner packaging picked in the dialog is added in the same way as
                            // a typed or scanned one.
                            _polozka = _PridejObal(vnitrniObal);
                            ReLoadSelectedPage();
                        }
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// Buď najde stejný obal a pouze zvětším počet, nebo nový obal přidám.
        /// </summary>
        private int _PridejObal(int obal)
        {
            int vysledek = 0;
            // The E_22351 class keeps its inner packagings as separate wms_sekundarni_obal_22
            // records; other packagings keep them as entries of a batch.
            if (_tridaBaleni == (int)Noris.Repo.Interfaces.E_22351.Class)
            {
                using (var instance = NrsInstance.GetInstance(WmsSekundarniObalInst.CisloTridy, WmsSekundarniObalInst.CisloPoradace))
                {
                    // Looks for an existing row with the same packaging and inner packaging; when
                    // none exists, the result is 0.
                    var sql = $"select cislo_nonsubjektu from lcs.wms_sekundarni_obal_22 where wms_zasilka = {_baleni.ToSql()} and obal = {obal.ToSql()}";
                    var rn = SqlSelect.GetInt32(sql, 0);

                    // A new row starts at count 1, and an existing row is raised by one. For
                    // example, a count of 2 becomes 3.
                    if (rn == 0)
                    { // Balení - obaly entry ještě neexistuje, tak ho založím
                        instance.Reset();
                        instance.DataContainer.SetRelation(instance.Master, 0, nameof(E_22352.wms_zasilka), _baleni);
                        instance.DataContainer.SetRelation(instance.Master, 0, nameof(E_22352.obal), obal);
                        instance.DataContainer.SetItem(instance.Master, 0, nameof(E_22352.pocet), 1);
                    }
                    else
                    {
                        instance.Retrieve(rn);
                        decimal pocet = instance.Master.GetItemDecimal(0, nameof(E_22352.pocet), 0.0M) + 1.0M;
                        instance.DataContainer.SetItem(instance.Master, 0, nameof(E_22352.pocet), pocet);
                    }
                    instance.Update();
                    // The saved record's number becomes the caller's new _polozka.
                    vysledek = instance.RecordNumber;
                }
            }
            else
            {
                using (var instz = NrsInstance.GetInstance(I_161.CisloTridy /* Vyrobni cislo */))
                {
                    instz.Retrieve(_baleni);
                    // Entries of the batch are matched by their zdroj; a missing one is created as
                    // a new entry.
                    int entry = instz.Entries.FindRow($"zdroj={obal.ToDataExpression()}");
                    if (entry < 0)
                    { // Založím entry
                        entry = instz.NewEntry();
                        instz.Entries.DataContainer.SetRelation(instz.Entries, entry, nameof(E_161.zdroj), obal);
                    }

                    // A new entry reads as 0 and ends at 1 after the increment.
                    decimal pocet = instz.Entries.GetItemDecimal(entry, nameof(E_163.lcs_uda_vyrobni_cislo_polozka_pocet), 0.0M);
                    pocet++;
                    instz.Entries.DataContainer.SetItem(instz.Entries, entry, nameof(E_163.lcs_uda_vyrobni_cislo_polozka_pocet), pocet);
                    instz.Update();

                    // The row is located again after Update, and its cislo_objektu is returned as
                    // the item key.
                    entry = instz.Entries.FindRow($"zdroj={obal.ToDataExpression()}");
                    if (entry < 0)
                        Message.Error("Chyba při založení položky šarže.");
                    vysledek = instz.Entries.GetItemInt32(entry, nameof(E_163.cislo_objektu));
                }
            }

            // Clears the reference input so that the next scan or entry starts empty.
            _inputObal.Text = "";
            return vysledek;
        }

        /// <summary>
        /// Sets the selected item (_polozka) to the given count. A count of 0 deletes the item and
        /// returns 0, and any other count returns the item's key.
        /// </summary>
        private int _AktualizujPolozku(int pocet)
		{
            int vysledek = 0;
            if (_tridaBaleni == (int)Noris.Repo.Interfaces.E_22351.Class)
            {
                if (pocet == 0)
                    NrsInstance.Delete(WmsSekundarniObalInst.CisloTridy, _polozka);
                else
                {
                    using (var instance = NrsInstance.GetInstance(WmsSekundarniObalInst.CisloTridy))
                    {
                        instance.Retrieve(_polozka);
                        instance.DataContainer.SetItem(instance.Master, 0, nameof(E_22352.pocet), pocet);
                        instance.Update();
                        vysledek = instance.RecordNumber;
                    }
                }
            }
            else
            {
                using (var instz = NrsInstance.GetInstance(I_161.CisloTridy /* Vyrobni cislo */))
                {
                    instz.Retrieve(_baleni);
                    int entry = instz.Entries.FindRow($"cislo_objektu={_polozka.ToDataExpression()}");
                    // An unknown item is reported with the batch as context before the entry is
                    // deleted or updated.
                    if (entry < 0)
                        Message.ErrorWithContext(I_161.CisloTridy, 0, _baleni, "Na šarži se nedohledala položka s šíslem objektu '%0'.", _polozka);
                    if (pocet == 0)
                        instz.DeleteEntry(entry);
                    else
                    {
                        instz.Entries.DataContainer.SetItem(instz.Entries, entry, nameof(E_163.lcs_uda_vyrobni_cislo_polozka_pocet), pocet);
                        // The batch item keeps its cislo_objektu, so the selection stays on it.
                        vysledek = _polozka;
                    }
                    instz.Update();
                }
            }

            return vysledek;
        }

        /// <summary>
        /// Builds a dialog that lists distinct packagings in the current warehouse (:sklad) with
        /// the listed processing states, sorted by the Baleni column. It returns the value that the
        /// dialog resolves, and 0 means the caller must show selectForm.
        /// </summary>
        private int _SelectBaleni(out SelectForm selectForm, out string reference)
        {
            selectForm = null;
            reference = "";
            SelectForm.Config config = new SelectForm.Config
            {
                AlwaysShowDialog = true,
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.InfoForm,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = "Výběr balení"
            };

            string sql = $@"SELECT DISTINCT cislo_subjektu, id_baleni AS 'Baleni', zakazka_nazev AS 'Zakázka'
FROM lcs.wms_ixvaria_baleni_rozpad
WHERE sklad = :sklad
AND wms_procesni_stav in (0, 1, 3, 4, 7, 12)
ORDER BY 2";

            config.Code = sql;
            selectForm = new SelectForm(Sklad, Uzivatel, "SelectBaleni", config) { Audio = "Warning" };

            // Returns the chosen cislo_subjektu and puts its reference in the out parameter.
            return selectForm.Value(out reference);
        }

        /// <summary>
        /// Builds the order dialog, which lists orders having a relation E_1610932.Class, sorted by
        /// reference. Its answer arrives under SelectZakazku.
        /// </summary>
        private Swift.SwiftForm _SelectZakazku()
        {
            SelectForm.Config config = new SelectForm.Config
            {
                AlwaysShowDialog = true,
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.InfoForm,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = "Výběr zakázky"
            };

            string sql = $@"SELECT DISTINCT z.cislo_subjektu, z.reference_subjektu AS 'Zakázka', z.nazev_subjektu AS 'Název'
FROM lcs.zakazka z
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = {(int)Noris.Repo.Interfaces.E_1610932.Class} and vs.cislo_subjektu = z.cislo_subjektu
ORDER BY 2";

            config.Code = sql;
            return new SelectForm(Sklad, Uzivatel, "SelectZakazku", config);
        }

        private int _SelectObal(string kontextRefer, out SelectForm selectForm, bool vnitrni)
        {
            selectForm = null;
            // A non-empty reference can be resolved without the dialog; an empty one, as in the
            // new-packaging flow, always shows it.
            SelectForm.Config config = new SelectForm.Config
            {
                Reference = kontextRefer,
                AlwaysShowDialog = string.IsNullOrEmpty(kontextRefer),
                RowFilter = true,
                AllowBarCodeRead = true,
                Dimension = SwiftDimension.SelectForm,
                Buttons = SelectForm.ButtonsEnum.OkStorno,
                UserData = FuserData(),
                Nadpis = "Výběr" + (vnitrni? " vnitřního" : " vnějšího") + " obalu"
            };

            // Lists cards of type 'O' that are linked through relation E_1610932.Class to the
            // current order, whose :zakazka value comes from FuserData.
            string sql = $@"SELECT 
kks.cislo_subjektu, 
kks.reference_subjektu AS 'Obal', 
kks.nazev_subjektu AS 'Název obalu',
kks.alternativni_nazev AS 'Alt. název',
kks.alternativni_nazev2 AS 'Alt. název 2'
FROM lcs.kmenova_karta_skladu kks
JOIN lcs.uda_kmenova_karta_skladu uda_kks ON uda_kks.cislo_subjektu = kks.cislo_subjektu
JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = {(int)Noris.Repo.Interfaces.E_1610932.Class} and vs.cislo_vztaz_subjektu = kks.cislo_poradace
WHERE kks.typ_kmen_karta IN ('O') and vs.cislo_subjektu = :zakazka";

            // The vnitrni_obal or vnejsi_obal flag limits the list to inner or outer packagings.
            if (vnitrni)
                sql = sql + " and uda_kks.vnitrni_obal = 'A'";
            else
                sql = sql + " and uda_kks.vnejsi_obal = 'A'";
            config.Code = sql;
            // The flow key tells ZpracujUdalostComeBack whether the answer creates a packaging or
            // adds an inner one.
            selectForm = new SelectForm(Sklad, Uzivatel, vnitrni ? "SelectVnitrniObal" : "SelectVnejsiObal", config) { Audio = "Warning" };

            return selectForm.Value(out _);
        }


        /// <summary>
        /// Returns the browse SQL for the current class. Its first column is the row key that
        /// row_selected returns and that ReLoadSelectedPage reads as column 0.
        /// </summary>
        private string _SelectProPolozky()
        {
            string sql;

            if (_tridaBaleni == (int)Noris.Repo.Interfaces.E_22351.Class)
                sql = @"SELECT p.cislo_nonsubjektu, 
kks.reference_subjektu AS 'Obal',
kks.nazev_subjektu AS 'Název obalu',
p.pocet AS 'Počet'
FROM lcs.wms_sekundarni_obal_22 p
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.obal
WHERE p.wms_zasilka = :baleni
ORDER BY 1
";
            else
                sql = @"SELECT p.cislo_objektu, 
kks.reference_subjektu AS 'Obal',
kks.nazev_subjektu AS 'Název obalu',
udap.pocet AS 'Počet'
FROM lcs.vyrobni_cislo_polozka p
JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = p.zdroj
LEFT OUTER JOIN lcs.uda_vyrobni_cislo_polozka udap ON udap.cislo_subjektu = p.cislo_subjektu and udap.cislo_objektu = p.cislo_objektu
WHERE p.cislo_subjektu = :baleni
ORDER BY 1
";

            return sql;
        }

        /// <summary>
        /// Creates an E_22351 packaging with the given name, the current order, the outer packaging
        /// (0 when balance tracking is off) and state Mix, and returns its new record number.
        /// </summary>
        private int _ZalozBaleni(string idBaleni, int vnejsiObal)
        {
            int rn = 0;
            using (var inst = NrsInstance.GetInstance(I_22351.CisloTridy, 22300))
            {
                inst.Reset();
                inst.Name = idBaleni;
                inst.DataContainer.SetRelation(inst.Master, 0, nameof(E_22351.zakazka), _zakazka);
                inst.DataContainer.SetRelation(inst.Master, 0, nameof(E_22351.primarni_obal), vnejsiObal);
                inst.DataContainer.SetItem(inst.Master, 0, nameof(E_22351.stav_zasilky), (int)E_WmsStavZasilky.Mix);
                inst.Update(); //Uloží dokument
                rn = inst.RecordNumber;
            }
            return rn;
        }

        /// <summary>
        /// Returns the order's wms_sledovat_saldo_obalu flag; "N" is the fallback when the query
        /// finds no row for the order.
        /// </summary>
        public static string SledovatSaldoObalu(int zakazka)
        {
            DbParameter par = new DbParameter("@rn", zakazka);
            return SqlSelect.GetString("select wms_sledovat_saldo_obalu from lcs.uda_zakazka uda where uda.cislo_subjektu = @rn", "N", par);
        }
    }
}
