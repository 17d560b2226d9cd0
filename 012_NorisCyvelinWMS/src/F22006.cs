/*
 * Loads goods onto the document's transport device and unloads them from it. There are two entry
 * pages, "N" (load) and "V" (unload), and browse tabs that list the fixed source position and the
 * device contents. Single items go through the base entry chain, which this class steers with
 * overrides for the scanned goods, the serial numbers and the quantity, where stock and extra
 * quantities are checked. A bulk move asks a question, keeps the direction in
 * FlowValues["vylozeni"], may ask for a target position, and then runs the "PresunPozice" function
 * of class 414. Which closing buttons are offered depends on the device being empty and the
 * document having items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Naložení a vyložení přepravního zařízení (22006): goods are loaded onto the document's
    /// transport device and unloaded from it, one by one or all at once.
    /// </summary>
    [Serializable]
    public class F22006 : FDoklad
    {
        /// <summary>
        /// Both pages are created in Finalizace. The overrides tell loading from unloading by
        /// comparing against these references.
        /// </summary>
        private FormTabPage _tabNaloz;
        private FormTabPage _tabVyloz;

        public F22006(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
            : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        public override string Title
        {
            // The device reference is read on every get, so the title follows PrepravniZarizeni.
            get => "(" + SqlSelect.GetReference(PrepravniZarizeni) + ") " + _title;
            set => _title = value;
        }

        /// <summary>
        /// A document cannot exist without a transport device; one source position is asked for
        /// with jedna_zdrojova_pozice.
        /// </summary>
        protected override bool VybiratPrepravniZarizeni(ref string reference) => true;

        /// <summary>
        /// Only "A" asks for a source position. The default "N" and any other value do not.
        /// </summary>
        protected override bool VybiratZdrojovouPozici(ref string reference) => GetParametr("jedna_zdrojova_pozice", "N") == "A";

        /// <summary>
        /// Serial number states are checked once all of them have been read, not one by one.
        /// </summary>
        protected override KontrolaStavuVC NewEntryKontrolaStavuVc(FormTabPage tabPage) => KontrolaStavuVC.PoNacteniVsech;

        protected override void Finalizace()
        {
            MakePanels(true);

            _tabNaloz = new FormTabPage(Message.GetMessage("Naložit"), this, "N", true);
            _tabNaloz.SetRichBoxEvent += _TabNaloz_SetRichBoxEvent;
            TabControl.AddChildControl(_tabNaloz);
            // On loading the boxes run from the source position through the goods to the target,
            // which is the device.
            _tabNaloz.RichBoxOrder = FFunction.NastavPoradiDimenzi(new List<SwiftDimension> { SwiftDimension.richBoxUmisteni1, SwiftDimension.richBoxZbozi, SwiftDimension.richBoxUmisteni2 }, this);
            _PridejTlacitko(_tabNaloz, "BUT_Naloz", Message.GetMessage("Nalož"));

            // The position tab lists the fixed source position's contents. Without a fixed
            // position it is left out, so "Nalož vše" cannot run.
            if (Umisteni1 > 0)
                _PridejBrowse("TabPozice", Message.GetMessage("Pozice %0", SqlSelect.GetReference(Umisteni1)), "browse_pozice", "select_1", Message.GetMessage("Nalož vše"));
            // The device tab is always added. Its custom button starts the bulk unload.
            _PridejBrowse("TabVozik", Message.GetMessage("Na vozíku"), "browse_vozik", "select_0", Message.GetMessage("Vylož vše"));

            _tabVyloz = new FormTabPage(Message.GetMessage("Vyložit"), this, "V", true) { PageId = "TabVyloz" };
            _tabVyloz.SetRichBoxEvent += _TabVyloz_SetRichBoxEvent;
            TabControl.AddChildControl(_tabVyloz);
            // Only the goods box is ordered here; both positions of an unload are set by
            // _TabVyloz_SetRichBoxEvent.
            _tabVyloz.RichBoxOrder = FFunction.NastavPoradiDimenzi(new List<SwiftDimension> { SwiftDimension.richBoxZbozi }, this);
            _PridejTlacitko(_tabVyloz, "BUT_Vyloz", Message.GetMessage("Vylož"));

            // Both pages are reset so the unload page already shows the empty-device note when it
            // applies. Loading is then selected and reloaded.
            ResetFormTabPage(_tabNaloz);
            ResetFormTabPage(_tabVyloz);
            CallingTabPage = _tabNaloz;
            VyberTabPage(_tabNaloz);
            ReLoadSelectedPage();
        }

        void _PridejTlacitko(FormTabPage tabPage, string id, string label)
        {
            // Each button gets its own horizontal strip docked at the top of its page. Its id is
            // matched in ZpracujUdalostBody.
            Buttons buttons = new Buttons(DirectionType.Horizontal, DockType.Top);
            buttons.AddChildControl(new Button(id, label));
            tabPage.AddChildControl(buttons);
        }

        void _PridejBrowse(string id, string label, string browseId, string select, string tlacitko)
        {
            TabPage tabPage = new TabPage(id, label, true);
            TabControl.AddChildControl(tabPage);
            // The browse id comes back as objectId in ZpracujUdalostBody. A row selection raises
            // input_changed and the custom button raises row_customed.
            tabPage.AddBrowse(new WmsBrowse(browseId, Sklad, select, FuserData()) { EnableSelecting = true, ButtonCustom = true, ButtonCustomLabel = tlacitko });
        }

        /// <summary>
        /// Loading comes from the fixed source position, if any, onto the transport device, which
        /// cannot be changed.
        /// </summary>
        void _TabNaloz_SetRichBoxEvent(FormTabPage sender, RichBox rb)
        {
            // The base defaults are applied first, and the position boxes are then overridden.
            BaseDefaults(sender.ZIA, rb);
            switch (rb.Key)
            {
                case SwiftDimension.richBoxUmisteni1:
                    // The source position can be pinned. With a fixed position it is also made
                    // read-only.
                    rb.PinAble = true;
                    if (Umisteni1 > 0)
                        _Pevne(rb, Umisteni1);
                    break;
                case SwiftDimension.richBoxUmisteni2:
                    _Pevne(rb, PrepravniZarizeni);
                    break;
            }
        }

        /// <summary>
        /// Unloading comes from the item's own position, else from the transport device.
        /// </summary>
        void _TabVyloz_SetRichBoxEvent(FormTabPage sender, RichBox rb)
        {
            BaseDefaults(sender.ZIA, rb);
            switch (rb.Key)
            {
                case SwiftDimension.richBoxUmisteni1:
                    // If the item has no position of its own (Umisteni1 0), the device is the
                    // source.
                    _Pevne(rb, sender.ZIA.Umisteni1 > 0 ? sender.ZIA.Umisteni1 : PrepravniZarizeni);
                    break;
                case SwiftDimension.richBoxUmisteni2:
                    rb.PinAble = true;
                    break;
            }
        }

        void _Pevne(RichBox rb, int pozice)
        {
            // Text and subject are also written as the box's defaults, so the fixed position is
            // what the box returns to.
            rb.ReadOnly = true;
            rb.Text = rb.DefaultText = SqlSelect.GetReference(pozice);
            rb.Subject = rb.DefaultSubject = pozice;
        }

        bool _VolnePrepravniZarizeni()
        {
            KeyValueList p = FuserData();
            p.Reset("prepravni_zarizeni", PrepravniZarizeni);
            Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "volny_vozik", p, null, null, out _);
            // The device counts as empty when "volny_vozik" returns no row or its first cell is 0.
            return ds.RowCount() == 0 || ds.GetItemDecimal(0, 0, 0) == 0;
        }

        /// <summary>
        /// An empty transport device shows only a note on the unload page.
        /// </summary>
        protected override void ResetFormTabPage(FormTabPage tabPage)
        {
            // Only the unload page can get the note. The load page always goes to the base reset.
            if (tabPage == _tabVyloz && _VolnePrepravniZarizeni())
            {
                tabPage.ResetPolozkyWms();
                tabPage.SmazWmsBoxy();
                RichBox rb = tabPage.CreateWmsBox(SwiftDimension.PolC);
                rb.NoteColor = Color.Red;
                rb.Note = Message.GetMessage("Přepravní zařízení je prázdné.");
                rb.HasNote = true;
                rb.HasText = false;
            }
            else
                base.ResetFormTabPage(tabPage);
        }

        /// <summary>
        /// On unloading only goods on the transport device are accepted; a single stock row of
        /// the scanned goods is loaded at once.
        /// </summary>
        protected override void ProcessBarCodeZbozi(FormTabPage formTabPage, ref int zbozi, int zdroj, int objekt)
        {
            // On loading the object number is cleared before the goods lookup; on unloading it is
            // kept.
            if (formTabPage == _tabNaloz)
                formTabPage.CisloObjektu = 0;
            formTabPage.SmazDimenze();
            // The scanned value is kept because GetZboziInfo may change zbozi through ref.
            int zadaneZbozi = zbozi;
            formTabPage.GetZboziInfo(ref zbozi, zdroj, 0, GetTypMerneJednotky(), false, WmsDoklad, CisloFunkceWms, Sklad, out _);
            if (formTabPage != _tabVyloz)
            {
                formTabPage.VykresliDimenze();
                return;
            }

            KeyValueList p = FuserData();
            p.Reset("prepravni_zarizeni", PrepravniZarizeni);
            p.Reset("zdroj", formTabPage.ZIA.CisloSubjektu);
            Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "pocet_na_voziku", p, null, null, out _);
            // zbozi stays 0 unless "pocet_na_voziku" returns exactly one row, so no other result
            // is reported as goods.
            zbozi = 0;
            if (ds.RowCount() != 1) return;
            int pocetRozpadu = ds.GetItemInt32(0, "pocet_rozpadu", 0);
            // Message.Error ends the function with an exception, so zbozi is not set for goods
            // absent from the device.
            if (pocetRozpadu <= 0)
                Message.Error(Message.GetMessage("Zboží se nenachází na přepravním zařízení."));
            zbozi = formTabPage.ZIA.CisloSubjektu;
            // For example, with pocet_rozpadu 1 and the scanned value equal to zdroj, that single
            // stock row (cislo_nonsubjektu) is loaded at once. With 2 rows the dimensions are
            // redrawn so the user picks one.
            if (pocetRozpadu == 1 && zadaneZbozi == zdroj)
                NactiPolozkuWmSkUlozeni(formTabPage, ds.GetItemInt32(0, "cislo_nonsubjektu", 0), WmsDoklad, CisloFunkceWms);
            else
                formTabPage.VykresliDimenze();
        }

        /// <summary>
        /// Serial numbers without stock are loaded as extra after a question; on unloading those
        /// that are not on the device at all are refused.
        /// </summary>
        protected override SwiftForm NewEntryVyrobniCisla(FormTabPage tabPage)
        {
            // The lists are rebuilt from VyrobniCislaAll on every call, so a repeated pass does
            // not add duplicates.
            tabPage.VyrobniCisla = new StringArray();
            tabPage.VyrobniCislaNavic = new StringArray();
            StringArray neevidovane = new StringArray();
            var rozpad = new Rozpad(tabPage);
            foreach (var vc in tabPage.VyrobniCislaAll)
            {
                rozpad.VyrobniCislo = vc;
                Services.MnozstviNaRozpadu(Caller.Cowley, rozpad, out var mn);
                // A serial number with stock (Stavem > 0) is regular; any other is extra. If it
                // has no extra quantity either, it is not on the device at all.
                if (mn.Stavem > 0)
                    tabPage.VyrobniCisla.Add(vc);
                else
                {
                    tabPage.VyrobniCislaNavic.Add(vc);
                    if (mn.Navic <= 0) neevidovane.Add(vc);
                }
            }

            // When unloading, the error stops the entry before any question is shown.
            if (tabPage.TypPolozky == "V" && neevidovane.Count > 0)
                Message.Error(Message.GetMessage("Položky s výrobními čísly: %0 nelze vyložit. Nejsou na přepravním zařízení!", neevidovane.ToString(",")));
            // When loading, extras need confirmation. The answer returns under flow key
            // "NewEntryVyrobniCisla", which this class leaves to the base.
            if (tabPage.TypPolozky == "N" && tabPage.VyrobniCislaNavic.Count > 0)
                return new QuestionForm(Sklad, Uzivatel, Message.GetMessage("GatWMS023017", tabPage.VyrobniCislaNavic.ToString(",")) + " " + Message.GetMessage("GatWMS022528"), "NewEntryVyrobniCisla", true);
            return NewEntryCreateStop(tabPage);
        }

        /// <summary>
        /// Quantity beyond the stock is booked as extra: on loading after a question when
        /// evidovat_mnozstvi_navic allows it, on unloading up to the extra already on the device.
        /// </summary>
        protected override SwiftForm NewEntryParsePocet(FormTabPage tabPage)
        {
            SwiftForm form = null;
            tabPage.PocetJednotka = Services.ConvertToDecimal(tabPage.WmsRichBoxy[SwiftDimension.Pocet].Text);
            // The quantity typed in the chosen unit is converted to the base unit, e.g. 3 ×
            // PrepocetMj 10 = 30.
            tabPage.Pocet = tabPage.PocetJednotka * tabPage.ZIA.PrepocetMj;
            tabPage.PocetNavic = 0;
            Services.MnozstviNaRozpadu(Caller.Cowley, new Rozpad(tabPage), out var mn);
            // When there is more than the stock, e.g. Pocet 30 and Stavem 20, the result is
            // PocetNavic 10, Pocet 20 and PocetJednotka 20 / 10 = 2.
            if (mn.Stavem < tabPage.Pocet)
            {
                if (tabPage.TypPolozky == "N")
                {
                    var poc = Message.GetMessage("GatWMS023018", tabPage.WmsRichBoxy[SwiftDimension.Zbozi].Text, Services.DecimalOn2Digits(tabPage.Pocet) + tabPage.ZIA.MjZakladRefer, Services.DecimalOn2Digits(mn.Stavem) + tabPage.ZIA.MjZakladRefer);
                    // Only "A", also the default, lets an extra be booked; any other value ends
                    // with the message.
                    if (GetParametr("evidovat_mnozstvi_navic", "A") != "A")
                        Message.Error(poc);
                    form = new QuestionForm(Sklad, Uzivatel, poc + " " + Message.GetMessage("GatWMS022529", Services.DecimalOn2Digits(tabPage.Pocet - mn.Stavem) + tabPage.ZIA.MjZakladRefer), "NewEntryParsePocet", true);
                }
                else if (tabPage.TypPolozky == "V" && mn.Stavem + mn.Navic < tabPage.Pocet)
                    Message.Error(Message.GetMessage("Nelze vyložit větší množství než je množství na přepravním zařízení."));
                tabPage.PocetNavic = tabPage.Pocet - mn.Stavem;
                tabPage.Pocet = mn.Stavem;
                tabPage.PocetJednotka = tabPage.Pocet / tabPage.ZIA.PrepocetMj;
            }
            // The load question is returned first; without a question the entry continues at once.
            return form ?? NewEntryCreateStop(tabPage);
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // The two buttons start an entry without looking at the event type.
            switch (objectId)
            {
                case "BUT_Naloz":
                    newForm = NewEntryCreateStart(_tabNaloz);
                    break;
                case "BUT_Vyloz":
                    newForm = NewEntryCreateStart(_tabVyloz);
                    break;
                case "browse_pozice":
                case "browse_vozik":
                    WmsBrowse browse = (WmsBrowse)dic[objectId];
                    string value = browse.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.PolN, out bool isAde);
                    FormTabPage tabPage = objectId == "browse_pozice" ? _tabNaloz : _tabVyloz;
                    // A picked row's value is used as the stock row number and loaded on the
                    // matching page.
                    if (udalost == SwiftEvent.input_changed && !string.IsNullOrEmpty(value))
                    {
                        VyberTabPage(tabPage);
                        newForm = NactiPolozkuWmSkUlozeni(tabPage, Convert.ToInt32(value), WmsDoklad, CisloFunkceWms);
                    }
                    else if (udalost == SwiftEvent.row_customed && browse.DataStore.RowCount() > 0)
                    {
                        // Nothing to move when the list is empty.
                        FlowValues.Reset("vylozeni", tabPage == _tabVyloz);
                        newForm = new QuestionForm(Sklad, Uzivatel, tabPage == _tabVyloz
                            ? Message.GetMessage("Opravdu přesunout všechny položky z přepravního zařízení?")
                            : Message.GetMessage("Opravdu naložit všechny položky z pozice %0 na přepravní zařízení?", SqlSelect.GetReference(Umisteni1)), "HromadnyPresun", false);
                    }
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "HromadnyPresun":
                    // Any answer other than "yes" leaves everything where it is.
                    if (inputParams.GetString("answer", "") != "yes") break;
                    // Unloading moves everything from the device to a chosen position, loading
                    // everything from the source position onto the device.
                    if ((bool)FlowValues["vylozeni"])
                    {
                        // The target position is chosen in a select, whose answer comes back as
                        // "VyberCilovePozice".
                        SelectForm.Config config = new SelectForm.Config("get_umisteni", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("Výběr cílové pozice")) { UserData = FuserData() };
                        newForm = new SelectForm(Sklad, Uzivatel, "VyberCilovePozice", config);
                    }
                    else
                        _HromadnyPresun(Umisteni1, PrepravniZarizeni);
                    break;
                case "VyberCilovePozice":
                    // A cancel or a missing value gives 0, and then nothing is moved.
                    int pozice = inputParams.GetBoolean("canceled", false) ? 0 : inputParams.GetInt32("value", 0);
                    if (pozice > 0)
                        _HromadnyPresun(PrepravniZarizeni, pozice);
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// Function 22884 moves the whole position, extra quantities included.
        /// </summary>
        void _HromadnyPresun(int odkud, int kam)
        {
            // The function runs in the folder of the source position. Store and document go in as
            // user data, and the extra quantities are moved too ("vcetne_mnozstvi_navic" "A").
            using (INrsCowley cowley = NrsCowley.GetCowley(414, "PresunPozice", SqlSelect.GetFolderNumber(414, odkud), true))
            {
                cowley.UserData.Add("sklad", Sklad);
                cowley.UserData.Add("wms_doklad", WmsDoklad);
                cowley.Initialize(odkud, Caller.Cowley);
                cowley.Params.SetItem<string>(0, "implicitni_umisteni", "N");
                cowley.Params.SetItem<string>(0, "vcetne_mnozstvi_navic", "A");
                cowley.Params.SetItem<int>(0, "pozice", kam);
                cowley.ParamsOK = true;
                cowley.Run();
            }
            // The page is reloaded so its lists show the moved contents.
            ReLoadSelectedPage();
        }

        /// <summary>
        /// Cancel is offered only while the document has no items.
        /// </summary>
        protected override bool ShowStornoOnClosing()
        {
            // Any row returned by "polozek_na_dokladu" hides Cancel.
            Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "polozek_na_dokladu", FuserData(), null, null, out _);
            return ds.RowCount() == 0;
        }

        /// <summary>
        /// While the device still carries goods the work can only be interrupted.
        /// </summary>
        protected override bool ShowUkoncitOnClosing() => _VolnePrepravniZarizeni();
    }
}
