/*
 * Runs a picking document that is filled from warehouse requests and then by scanning or typing
 * package identifiers. A new document begins with a selection form. The choice made there sets the
 * source type and the target location. AfterNewWmsDocument then turns every matching open request
 * line into a 'P' (planned) item. Each accepted identifier adds a 'T' (picked) item linked back to
 * its 'P' item, and raises the 'P' counts by the same amount. Deleting or editing a picked row
 * reverses that. The two browses on the "Požadováno" and "Vychystáno" tabs show the result.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    [System.Serializable()]
    public class F22111: FDoklad
    {
        #region Promenne

        /// <summary>
        /// Source warehouse type of the document. It is filled either from an existing document or
        /// from the chosen request. It filters the request lines in AfterNewWmsDocument and must
        /// equal the scanned stock's warehouse type in _NactiPolozku.
        /// </summary>
        private int _typZdroje;
        private Input _inputBox;
        private WmsBrowse _browsePozadovano;
        private WmsBrowse _browseVychystano;

        /// <summary>
        /// Reference of the target location, used only by Title. An empty value leaves the title
        /// unchanged.
        /// </summary>
        private string _umisteni2Refer = "";

        /// <summary>
        /// Tab order matters: Finalizace adds this page first, so it is index 0 in
        /// ReLoadSelectedPage and the "Vychystáno" page is index 1.
        /// </summary>
        private TabPage _pagePozadovano = new TabPage("Požadováno", true);
        private TabPage _pageVychystano = new TabPage("Vychystáno", true);

        #endregion

        //*********************
        public F22111(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext) : base(cislo, sklad, uzivatel, modul, kontext)
        {
        }

        /// <summary>
        /// When no document exists yet, the user is sent to the "select_podklad" form, and the
        /// answer arrives in ZpracujUdalostComeBack. For an existing document, the location and
        /// source type are read back from its first item's warehouse, so that Title and
        /// _NactiPolozku behave as they did when it was created.
        /// </summary>
        protected override SwiftForm BeforeNewWmsDocument()
        {
            SwiftForm form = null;
            if (WmsDoklad == 0)
            {
                SelectForm.Config config = new SelectForm.Config("EKK_select_podklad", SelectForm.ButtonsEnum.OkStorno, true, true, true, Message.GetMessage("GatWMS023097"));
                form = new SelectForm(Sklad, Uzivatel, "select_podklad", config);
            }
            else
            {
                //musim si natahnout udaje
                string sql =
                    "select top 1 uda_sklad.ekk_typ_zdroje, h.umisteni_2, s.reference_subjektu \r\n" +
                    "from lcs.wms_doklad_22 h \r\n" +
                    "join lcs.wms_polozka_22 p on p.wms_doklad = h.cislo_nonsubjektu\r\n" +
                    "join lcs.uda_sk_sklad uda_sklad on uda_sklad.cislo_subjektu = p.sklad \r\n" +
                    "left outer join lcs.subjekty s on s.cislo_subjektu = h.umisteni_2\r\n" +
                    "where h.cislo_nonsubjektu = " + Format.ToSql(WmsDoklad);
                // Only row 0 is read; "top 1" takes one item's warehouse as the source type for
                // the whole document.
                Datastore ds = SqlSelect.RetrieveDatastore(sql);
                Umisteni2 = ds.GetItemInt32(0, "umisteni_2");
                _umisteni2Refer = ds.GetItemString(0, "reference_subjektu");
                _typZdroje = ds.GetItemInt32(0, "ekk_typ_zdroje");
            }

            // The base implementation runs only when no selection form was built, which means for
            // an existing document.
            return form ?? base.BeforeNewWmsDocument();
        }

        /// <summary>
        /// Builds both browses with the same FuserData values. It runs only once a document number
        /// exists, because the browses load rows of that document.
        /// </summary>
        private void _CreateBrowses()
        {
            KeyValueList ud = FuserData();

            _browsePozadovano = new WmsBrowse("pozadovano", Sklad, "EKK_pozadovano", ud) { EnableSelecting = false, EnableSorting = true, ButtonCustom = true, ButtonCustomLabel = "Ukončit" };
            _browseVychystano = new WmsBrowse("vychystano", Sklad, "EKK_vychystano", ud) { EnableSelecting = true, EnableSorting = false, RowFilter = true };
            // Applies a Like filter with an empty value to column 5 of the picked browse, the
            // column index given as it stands.
            _browseVychystano.SetRowFilter(5, Swift.Browse.FilterOperators.Like, "");

            _pageVychystano.AddChildControl(_browseVychystano);
            _pagePozadovano.AddChildControl(_browsePozadovano);

            // Selecting tab 0 before reloading means the first data load fills the requested
            // browse.
            TabControl.SelectedIndex = 0;
            ReLoadSelectedPage();
        }

        // přepsané metody

        protected override void Finalizace()
        {
            // Order here sets the layout: panels, then the input box in the head, then the two tab
            // pages. The browses go inside the pages afterwards.
            MakePanels(true);

            Inputs inputs = new Inputs(PositionType.HorizontalBefore);

            _inputBox = new Input("input_box") { TriggerInputChanged = true, ClearButton = true };

            inputs.AddChildControl(_inputBox);

            Head.AddChildControl(inputs);

            TabControl.AddChildControl(_pagePozadovano);
            TabControl.AddChildControl(_pageVychystano);


            // For a document that is still being created, the browses are not built here.
            if (WmsDoklad > 0) _CreateBrowses();
        }

        public override string Title 
        {
            // Example: _title "Vychystání" with reference "A1" gives "Vychystání pro A1". With no
            // reference the plain title is returned.
            get => !string.IsNullOrEmpty(_umisteni2Refer) ? _title + " pro " + _umisteni2Refer : _title; 
            set => _title = value; 
        }

        /// <summary>
        /// Routes events by source. The picked browse handles undoing a pick, the requested
        /// browse's custom "Ukončit" button opens the close dialog, and everything else is treated
        /// as a possible identifier from the input box or the scanner, with unrelated events passed
        /// to the base class.
        /// </summary>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            //* vychystáno
            if (objectId == _browseVychystano.ID)
            {
                // The returned string is used below as the number of the affected item row;
                // Convert.ToInt32 throws on non-numeric text.
                string u = _browseVychystano.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.PackageReference, out bool _);
                switch (udalost)
                {
                    // mazání
                    case SwiftEvent.row_deleted:
                    // Deleting and editing a picked row share one path: the row's quantity is
                    // taken off its 'P' item and the 'T' row is deleted.
                    case SwiftEvent.row_edited:
                        if (!string.IsNullOrEmpty(u)) // u je reference polozky
                        {
                            int item = Convert.ToInt32(u);
                            // Reads the row's picked quantity before the row is removed, since the
                            // 'P' item is corrected by this amount.
                            decimal vychystano = SqlSelect.GetAttributeDecimal(22265, item, "pocet");
                            // Relation 22683 is the link that _NactiPolozku writes from each 'T'
                            // item to its 'P' item. Anything other than exactly one linked row is
                            // reported, because plan[0] is used next.
                            if (SqlSelect.GetRecordsForRelation(22683, item, RelationSide.Child, out Int32Array plan) != 1) Message.Error("GatWMS023098");
                            using (INrsInstance ni = NrsInstance.GetInstance(22265, 22164))
                            {
                                ni.Retrieve(plan[0]);
                                // Both counters go down by the same amount, mirroring the increase
                                // in _NactiPolozku. Example: 'P' pocet 4 with a 'T' row of 4
                                // returns to 0.
                                ni.DataContainer.SetItem(ni.Master, 0, "pocet", ni.Master.GetItemDecimal(0, "pocet") -  vychystano);
                                ni.DataContainer.SetItem(ni.Master, 0, "pocet_real", ni.Master.GetItemDecimal(0, "pocet_real") - vychystano);
                                ni.Update();
                            }
                            // The 'T' row is deleted only after its 'P' item is saved, so the
                            // quantity is still known when the correction is written.
                            NrsInstance.Delete(22265, item);
                            ReLoadSelectedPage();
                        }
                        break;
                }
            }
            else if (objectId == _browsePozadovano.ID)
            {
                _browsePozadovano.ZpracujUdalost(ref closed, udalost, inputParams, SwiftDimension.PackageReference, out bool _);

                switch (udalost)
                {
                    case SwiftEvent.row_customed:
                        newForm = GetCloseDialog();
                        break;
                }
            }
            else
            {
                // n collects an identifier from either source; when it stays empty, no item is
                // loaded.
                string n = "";
                switch (udalost)
                {
                    case SwiftEvent.input_changed:
                        if (objectId == _inputBox.ID) n = _inputBox.Text;
                        break;
                    // The scanned code is reduced to its package-reference part before lookup, so
                    // a barcode and typed text reach _NactiPolozku in the same form.
                    case SwiftEvent.code_scanned:
                        string code_value = inputParams.GetItemString(0, "code_value", "");
                        string code_type = inputParams.GetItemString(0, "code_type", "");
                        n = ParsovaniCarovehoKoduCwl.GetCodePart(code_type, code_value, SwiftDimension.PackageReference, Sklad, Caller.Cowley);
                        break;
                    default:
                        base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                        break;
                }
                // The result is either null, after the item was stored, or the batch question form
                // whose answer returns under the "KontrolaSarzi" flow key.
                if (!string.IsNullOrEmpty(n)) newForm = _NactiPolozku(n, true);
                // The delete button on the picked browse is enabled only while the requested
                // browse holds at least one row.
                _browseVychystano.ButtonDelete = _browsePozadovano.DataStore.RowCount() > 0;
            }
        }


        /// <summary>
        /// Only the browse of the visible tab is reloaded; any other index loads nothing. Focus
        /// always goes back to the input box so that the next scan lands there.
        /// </summary>
        protected override void ReLoadSelectedPage()
        {
            // přenačítání dat podle vybráné záložky
            WmsBrowse browse = null;
            switch (TabControl.SelectedIndex)
            {
                case 0: browse = _browsePozadovano; break;
                case 1: browse = _browseVychystano; break;
            }
            browse?.LoadData();
            FocusedObject = _inputBox;
        }

        protected override SwiftForm RealizeCheck()
        {
            SwiftForm form = null;
            // pocet_plan and pocet are compared with nulls as 0. 'T' rows have pocet_plan null, so
            // only 'P' rows that are still short match. Example: plan 5, picked 3 matches.
            string sql = "SELECT top 1 cislo_nonsubjektu FROM lcs.wms_polozka_22 WHERE isnull(pocet_plan, 0) > isnull(pocet, 0) and wms_doklad = " + Format.ToSql(WmsDoklad);
            // When some plan is not met, the user must confirm under the flow key "RealizeCheck";
            // otherwise the base result is returned directly.
            if (SqlSelect.GetInt32(sql, 0) > 0) form = new QuestionForm(Sklad, Uzivatel, "Nebyly vychystány všechny plánované položky. Nevychystané položky budou označeny za vyřízené.\r\nChcete funkci opravdu ukončit?", "RealizeCheck", false); 
            return form ?? RealizeCheckReturn();
        }

        /// <summary>
        /// Handles answers from the forms opened by this class. Any other flow key goes to the base
        /// class.
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "KontrolaSarzi":
                    switch (inputParams["answer"] as string)
                    {
                        case "yes":
                            string identifikator = FlowValues["identifikator"].ToString();
                            // A "yes" repeats the load without the batch check, using the
                            // identifier stored in FlowValues before the question was shown. Any
                            // form it returns is not passed on.
                            _NactiPolozku(identifikator, false);
                            break;
                        case "no":
                        case "cancel":
                            // Neudelam nic
                            break;
                    }
                    break;
                // A cancelled selection closes the form. Otherwise the header of the chosen
                // request supplies the target warehouse, the source type and the target location.
                case "select_podklad":
                    if (inputParams.GetBoolean("canceled", false))
                    {
                        closed = true;
                    }
                    else
                    {
                        int podaciListId = inputParams.GetInt32("value", 0);
                        string sql =
                            "\r\nSELECT h.umisteni_cil,\r\n" +
                            "h.cil_pozadavku,\r\n" +
                            "uda_sklad.ekk_typ_zdroje \r\n" +
                            "FROM lcs.ekk_pozadavek_22_hlavicka h \r\n" +
                            "JOIN lcs.uda_sk_sklad uda_sklad on uda_sklad.cislo_subjektu = h.zdroj_pozadavku \r\n" +
                            "WHERE h.cislo_subjektu = " + Format.ToSql(podaciListId);
                        var dt = SqlSelect.RetrieveDatastore(sql);
                        Sklad2 = dt.GetItemInt32(0, "cil_pozadavku");
                        _typZdroje = dt.GetItemInt32(0, "ekk_typ_zdroje");
                        Umisteni2 = dt.GetItemInt32(0, "umisteni_cil");
                        Int32Array tmp;
                        // If the location has exactly one row in relation 24444, that row replaces
                        // it. AfterNewWmsDocument resolves locations through the same relation, so
                        // both sides compare the same number.
                        if (SqlSelect.GetRecordsForRelation(24444, Umisteni2, RelationSide.Child, out tmp) == 1) Umisteni2 = tmp[0];
                        _umisteni2Refer = SqlSelect.GetReference(Umisteni2);
                        // Continues under the "NewWMSDocument" flow key once Sklad2, _typZdroje
                        // and Umisteni2 are set, since the document lines are chosen by these
                        // values.
                        base.ZpracujUdalostComeBack("NewWMSDocument", ref closed, dic, inputParams, ref newForm);
                    }
                    break;
                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }

        /// <summary>
        /// For a newly created document, builds one 'P' item for each request line in state 'Z'.
        /// The chosen request is not in the filter; lines of any request with the same source type
        /// and resolved target location are taken. Each line needs a stock state in the target
        /// warehouse and a card for the target location, because those joins are inner joins.
        /// </summary>
        protected override SwiftForm AfterNewWmsDocument(bool newWmsDocument)
        {
            if (newWmsDocument)
            {
                string sql =
                    "\r\nSELECT h.cislo_subjektu pozadavek,\r\n" +
                    "h.zdroj_pozadavku,\r\n" +
                    "h.cil_pozadavku,\r\n" +
                    "h.umisteni_cil,\r\n" +
                    "p.cislo_objektu, \r\n" +
                    "p.pocet_baleni, \r\n" +
                    "p.zdroj,\r\n" +
                    "p.pocet_baleni * ekk.sirka_m * ekk.hloubka_m * ekk.vyska_m objem,\r\n" +
                    "p.varianta_zbozi\r\n" +
                    "FROM lcs.ekk_pozadavek_22_hlavicka h\r\n" +
                    "JOIN lcs.ekk_pozadavek_22_polozka p ON p.cislo_subjektu = h.cislo_subjektu\r\n" +
                    "JOIN lcs.uda_sk_sklad uda_sklad ON uda_sklad.cislo_subjektu = h.zdroj_pozadavku\r\n" +
                    "JOIN lcs.stav_sk ss ON ss.zdroj = p.zdroj AND ss.sklad = h.cil_pozadavku\r\n" +
                    "JOIN lcs.ekk_karta_22_hlavicka ekk ON ekk.stav_skladu = ss.cislo_nonsubjektu and ekk.umisteni = h.umisteni_cil\r\n" +
                    "LEFT OUTER JOIN lcs.vztahysubjektu vs on vs.cislo_vztahu = 24444 and vs.cislo_vztaz_subjektu = h.umisteni_cil\r\n" +
                    "WHERE p.stav = 'Z' and uda_sklad.ekk_typ_zdroje = " + Format.ToSql(_typZdroje) + " and isnull(vs.cislo_subjektu, h.umisteni_cil) = " + Format.ToSql(Umisteni2) + " \r\n" +
                    "ORDER BY h.zdroj_pozadavku, h.umisteni_cil\r\n";
                Datastore dt = SqlSelect.RetrieveDatastore(sql);
                // No matching lines is reported, and the loop below then adds nothing.
                if (dt.RowCount() == 0) Message.Error("GatWMS023099");
                for (int r = 0; r < dt.RowCount(); r++)
                {
                    // A dynamic relation from the document to the request is added once per line.
                    // A request with three lines gets this call three times.
                    SqlSelect.AddDynamicRelation(WmsDoklad, dt.GetItemInt32(r, "pozadavek"), 23008, RelationSide.Parent);
                    using (INrsInstance ni = NrsInstance.GetInstance(22265, 22164))
                    {
                        ni.Reset();
                        ni.DataContainer.SetRelation(ni.Master, 0, "wms_doklad", WmsDoklad);
                        // Each new item starts as type 'P' with plan equal to the requested
                        // package count and both counters at 0. _NactiPolozku later raises those
                        // counters.
                        ni.DataContainer.SetItem(ni.Master, 0, "typ", "P");
                        ni.DataContainer.SetItem(ni.Master, 0, "podklad_polozka", dt.GetItemInt32(r, "cislo_objektu"));
                        // The item's warehouse is the request's source warehouse, not the target.
                        ni.DataContainer.SetRelation(ni.Master, 0, "sklad", dt.GetItemInt32(r, "zdroj_pozadavku"));
                        ni.DataContainer.SetRelation(ni.Master, 0, "zdroj", dt.GetItemInt32(r, "zdroj"));
                        ni.DataContainer.SetRelation(ni.Master, 0, "umisteni_2", dt.GetItemInt32(r, "umisteni_cil"));
                        ni.DataContainer.SetRelation(ni.Master, 0, "varianta_zbozi", dt.GetItemInt32(r, "varianta_zbozi"));
                        ni.DataContainer.SetItem(ni.Master, 0, "pocet_plan", dt.GetItemInt32(r, "pocet_baleni"));
                        ni.DataContainer.SetItem(ni.Master, 0, "pocet", 0);
                        ni.DataContainer.SetItem(ni.Master, 0, "pocet_real", 0);
                        ni.Update();
                    }

                }
            }
            // Always returns null, so no follow-up form is opened here.
            return null;
        }

        protected override bool ShowStornoOnClosing()
        {
            return true;
        }
        #region Pomocne

        /// <summary>
        /// Returns the number of a 'T' item of this document that is already linked through
        /// relation 24100 to a packaging level with this identifier. It returns 0 when there is
        /// none, the fallback passed to GetInt32.
        /// </summary>
        private int _NajdiPolozku(string identifikator)
        {
            string sql =
                "\r\nSELECT p.cislo_nonsubjektu\r\n" +
                "FROM lcs.wms_doklad_22 w\r\n" +
                "JOIN lcs.wms_polozka_22 p ON p.wms_doklad = w.cislo_nonsubjektu\r\n" +
                "JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24100 and vs.cislo_subjektu = p.cislo_nonsubjektu\r\n" +
                "JOIN lcs.uroven_baleni_22 u ON u.cislo_nonsubjektu = vs.cislo_vztaz_subjektu\r\n" +
                "WHERE p.typ = 'T' and w.cislo_nonsubjektu = " + Format.ToSql(WmsDoklad) + " and u.identifikator = " + Format.ToSql(identifikator) + "\r\n";
            return SqlSelect.GetInt32(sql, 0);
        }

        /// <summary>
        /// Validates an identifier and records it as picked. The steps run in order: a repeated
        /// identifier is refused; its available stock breakdown must be unique and of the
        /// document's source type; a 'P' item for the same source must have quantity left; for
        /// non-kanban levels the quantity is derived from the kanban levels below; the optional
        /// batch check runs; and finally the 'P' counters are raised and a linked 'T' item is
        /// created.
        /// </summary>
        private SwiftForm _NactiPolozku(string identifikator, bool sKontrolouSarzi)
        {
            SwiftForm form = null;

            // The same identifier cannot be picked twice within one document.
            if (_NajdiPolozku(identifikator) > 0) Message.Error(Message.GetMessage("GatWMS023082", identifikator));

            // Najdu rozpad            
            String sql =
                "\r\nSELECT DISTINCT r.zdroj, r.sklad, uda_sklad.ekk_typ_zdroje, uroven.cislo_nonsubjektu uroven_baleni, uroven.kanban, uroven.uroven, r.varianta_zbozi\r\n" +
                "FROM lcs.stav_sk_rozpad r\r\n" +
                "JOIN lcs.uda_sk_sklad uda_sklad ON uda_sklad.cislo_subjektu = r.sklad\r\n" +
                "JOIN lcs.uzivatelske_baleni_22 baleni ON baleni.cislo_subjektu = r.uz_id1\r\n" +
                "JOIN lcs.uroven_baleni_22 uroven ON uroven.cislo_nonsubjektu IN(baleni.uroven_1, baleni.uroven_2, baleni.uroven_3)\r\n" +
                "WHERE baleni.storno = 0 and uroven.storno = 0 and r.pocet_disp > 0 and uroven.identifikator = " + Format.ToSql(identifikator) + "\r\n";
            // Only breakdown rows with available quantity above 0, on packaging and levels that
            // are not cancelled, count. Zero rows and more than one distinct row are both
            // reported.
            Datastore ds = SqlSelect.RetrieveDatastore(sql);
            if (ds.RowCount() == 0) Message.Error("GatWMS023100", identifikator);
            if (ds.RowCount() > 1) Message.Error("GatWMS023101", identifikator);
            // Row 0 supplies the warehouse, type, source, level and variant for all later steps.
            int sklad = ds.GetItemInt32(0, "sklad", 0);
            int typSkladu = ds.GetItemInt32(0, "ekk_typ_zdroje", 0);
            if (typSkladu == 0) Message.Error("GatWMS023102", identifikator, SqlSelect.GetReference(sklad));
            // The stock's warehouse type must be set and must match the type fixed when the
            // document was created.
            if (typSkladu != _typZdroje) Message.Error("GatWMS023103", identifikator, SqlSelect.GetReference(sklad), SqlSelect.GetReference(typSkladu));
            int zdroj = ds.GetItemInt32(0, "zdroj", 0);

            // Vim zdroj, porovnam s poadavkem 
            sql =
                "SELECT p.cislo_nonsubjektu, isnull(p.pocet_plan,0) - isnull(p.pocet,0) pocet_zbyva, p.pocet_real, p.varianta_zbozi\r\n" +
                "FROM lcs.wms_doklad_22 w\r\n" +
                "JOIN lcs.wms_polozka_22 p ON p.wms_doklad = w.cislo_nonsubjektu\r\n" +
                "WHERE p.typ = 'P' and w.cislo_nonsubjektu = " + Format.ToSql(WmsDoklad) + " and p.zdroj = " + Format.ToSql(zdroj) + "\r\n";
            Datastore dsP = SqlSelect.RetrieveDatastore(sql);
            if (dsP.RowCount() == 0) Message.Error("GatWMS023104", identifikator, SqlSelect.GetReference(zdroj));
            if (dsP.RowCount() > 1) Message.Error("GatWMS023105", identifikator, SqlSelect.GetReference(zdroj));
            // Remaining quantity is plan minus picked, nulls as 0. Example: plan 6, picked 4
            // leaves 2; a value of 0 or less is reported.
            decimal pocetZbyva = dsP.GetItemDecimal(0, "pocet_zbyva");
            if (pocetZbyva <= 0) Message.Error("GatWMS023106", identifikator, SqlSelect.GetReference(zdroj));
            int varianta = dsP.GetItemInt32(0, "varianta_zbozi", 0);
            // A variant on the 'P' item must match the variant of the scanned stock; a 'P' item
            // without a variant accepts any.
            if (varianta > 0)
            {
                int vo = ds.GetItemInt32(0, "varianta_zbozi", 0);
                if (varianta != vo) Message.Error("GatWMS023323", SqlSelect.GetReference(vo), SqlSelect.GetReference(varianta));
            }


            // Zjistim logiku vychystavani
            bool kanban = ds.GetItemString(0, "kanban") == "A";
            // This is the level's row number, used as the parent of relation 24100 on the new 'T'
            // item. The separate column "uroven" is its depth, used in the comparison below. A
            // kanban level counts as a quantity of 1.
            int uroven = ds.GetItemInt32(0, "uroven_baleni");
            decimal pocet = 1;

            if (!kanban)
            {
                // Vychystavam po paletach
                // neni kanban, musim projit urovne pod vybranou  
                sql =
                    "\r\nSELECT DISTINCT uk.uroven\r\n" +
                    "FROM lcs.uroven_baleni_22 uk\r\n" +
                    "JOIN lcs.uzivatelske_baleni_22 b ON uk.cislo_nonsubjektu in (b.uroven_1, b.uroven_2, b.uroven_3)\r\n" +
                    "JOIN lcs.uroven_baleni_22 ub ON ub.cislo_nonsubjektu in (b.uroven_1, b.uroven_2, b.uroven_3)\r\n" +
                    "WHERE b.storno = 0 and uk.storno = 0 and uk.kanban = 'A' and ub.cislo_nonsubjektu = " + Format.ToSql(uroven);
                // There must be exactly one distinct kanban depth within the packaging of the
                // scanned level. The scanned depth may not be below it.
                Int32Array ukvlt;
                if (SqlSelect.GetInt32Array(sql, out ukvlt) != 1) Message.Error("GatWMS023107", identifikator);
                int uroven2 = ds.GetItemInt32(0, "uroven");
                if (uroven2 < ukvlt[0]) Message.Error("GatWMS023108", identifikator, uroven2.ToString(), ukvlt[0].ToString());

                // Counts the distinct kanban levels below the scanned one, and the distinct
                // available breakdown rows of the packaging.
                sql =
                    "\r\nSELECT count(distinct uk.cislo_nonsubjektu) pocet_kanban, count(distinct r.cislo_nonsubjektu) pocet_rozpad\r\n" +
                    "FROM lcs.uroven_baleni_22 u\r\n" +
                    "JOIN lcs.uzivatelske_baleni_22 b ON u.cislo_nonsubjektu in (b.uroven_1, b.uroven_2, b.uroven_3)\r\n" +
                    "JOIN lcs.uroven_baleni_22 uk ON uk.kanban = 'A' and uk.cislo_nonsubjektu in (b.uroven_1, b.uroven_2, b.uroven_3) and uk.uroven < u.uroven\r\n" +
                    "LEFT OUTER JOIN lcs.stav_sk_rozpad r ON r.uz_id1 = b.cislo_subjektu and r.pocet_disp > 0\r\n" +
                    "WHERE b.storno = 0 and uk.storno = 0 and u.cislo_nonsubjektu =  " + Format.ToSql(uroven);
                Datastore dsk = SqlSelect.RetrieveDatastore(sql);
                int pocetRozpad = dsk.GetItemInt32(0, "pocet_rozpad");
                // The kanban count becomes the picked quantity. Example: a pallet over 4 kanban
                // boxes with 4 available breakdown rows gives pocet 4; with 3 rows, or none, it is
                // reported. The next check then requires the remaining quantity to be at least
                // this amount.
                pocet = dsk.GetItemInt32(0, "pocet_kanban");
                if (pocet > pocetRozpad || pocetRozpad == 0) Message.Error("GatWMS023109", identifikator, pocet.ToString(), pocetRozpad.ToString());
            }


            // Ještě zkontroluju pocet
            if (pocetZbyva < pocet) Message.Error("GatWMS023110", identifikator, SqlSelect.GetReference(zdroj), pocet.ToString(), pocetZbyva.ToString());

            // Kontroluju šarže v kompletu, pokud skladová karta - pozadavek to vyzaduji
            if (sKontrolouSarzi)
            {
                // The batch check runs only on the first pass. A non-empty message text stops here
                // before anything is written.
                string sarze = _KontrolaSarzi(identifikator, sklad, varianta);
                if (!string.IsNullOrEmpty(sarze))
                {
                    if (!string.IsNullOrEmpty(sarze))
                    {
                        // The identifier is kept in FlowValues because the "KontrolaSarzi" answer
                        // handler repeats the load from it.
                        FlowValues.Reset("identifikator", identifikator);
                        form = new QuestionForm(Sklad, Uzivatel, sarze + "\r\n" + Message.GetMessage("GatWMS023111"), "KontrolaSarzi", false);
                        return form;
                    }
                }
            }

            // The 'P' item found for this source is the one whose counters grow and that the new
            // 'T' item links to.
            int pozadavek1 = dsP.GetItemInt32(0, "cislo_nonsubjektu");

            // A kterou pak budu polozku vychystavat a poradi
            int poradi = SqlSelect.GetInt32("select max(poradi_2) from lcs.wms_polozka_22 where wms_doklad = " + Format.ToSql(WmsDoklad) + " and typ = 'T'", 0);
            // Next picking order among 'T' items. With none yet, the fallback 0 gives 1.
            poradi++;


            // The 'P' item is updated first. Duplicate then starts the 'T' row from that loaded
            // row, and the fields below are changed on it.
            using (INrsInstance ni = NrsInstance.GetInstance(22265, 22164))
            {
                ni.Retrieve(pozadavek1);
                // Both counters rise by the picked quantity. The delete handler subtracts the same
                // amount from both.
                ni.DataContainer.SetItem(ni.Master, 0, "pocet", ni.Master.GetItemDecimal(0, "pocet") + pocet);
                ni.DataContainer.SetItem(ni.Master, 0, "pocet_real", ni.Master.GetItemDecimal(0, "pocet_real") + pocet);
                ni.Update();

                ni.Duplicate();

                ni.DataContainer.SetRelation(ni.Master, 0, "sklad", sklad);
                ni.DataContainer.SetItem(ni.Master, 0, "typ", "T");
                // The plan is cleared on 'T' rows, which keeps them out of the unmet-plan check in
                // RealizeCheck.
                ni.DataContainer.SetItem(ni.Master, 0, "pocet_plan", null);
                ni.DataContainer.SetItem(ni.Master, 0, "pocet", pocet);
                ni.DataContainer.SetItem(ni.Master, 0, "pocet_real", pocet);
                ni.DataContainer.SetItem(ni.Master, 0, "poradi_2", poradi);

                // Any 22683 link carried over is replaced by one to this 'P' item. The delete
                // handler follows it back, and relation 24100 to the level lets _NajdiPolozku spot
                // repeats.
                ni.MasterRelations.DeleteRelations(22683, RelationSide.Child);
                ni.MasterRelations.AddRelation(22683, pozadavek1, RelationSide.Child);
                ni.MasterRelations.AddRelation(24100, uroven, RelationSide.Parent);

                ni.Update();
            }
            // The input is cleared only after a successful store, so a rejected identifier stays
            // visible.
            _inputBox.Text = "";

            ReLoadSelectedPage();


            return form;
        }

        /// <summary>
        /// Builds a warning text, empty when there is nothing to warn about. The check runs only if
        /// the warehouse UDA "kontrola_fifo_pri_vydeji" is "A", where "N" is the default. It
        /// gathers the batches of the scanned identifier, and the breakdowns of every identifier
        /// already picked for the same source in this document, then asks
        /// F22105.ExistujiStarsiSarze about each batch.
        /// </summary>
        private string _KontrolaSarzi(string identifikator, int sklad, int varianta)
        {
            // Kontrola sarží
            string chyba = "";

            // Kontroluju šarže v kompletu, pokud skladová karta - pozadavek to vyzaduji

            if ("A" == SqlSelect.GetAttributeString(151, sklad, "kontrola_fifo_pri_vydeji", Noris.Repo.Classes.AttributeTypes.Uda, "N"))
            {
                // Zjistim šarže aktualne vychystavaneho i navazaneho kompletu
                F22105.NajdiRozpady(identifikator, ref sklad, 0, out int zdroj, out decimal _, out Int32Array sklRozpady, out int _);

                // Najdu Šarže
                string sql = "SELECT distinct sarze FROM lcs.stav_sk_rozpad r where r.cislo_nonsubjektu in (" + Format.ToSql(sklRozpady) + ")";
                // These batches come only from the scanned identifier's breakdowns. With none, an
                // empty text is returned.
                SqlSelect.GetInt32Array(sql, out Int32Array sarze);

                if (sarze.Count > 0)
                {
                    sql =
                        "\r\nSELECT u.identifikator\r\n" +
                        "FROM lcs.wms_doklad_22 w\r\n" +
                        "JOIN lcs.wms_polozka_22 p ON p.wms_doklad = w.cislo_nonsubjektu\r\n" +
                        "JOIN lcs.vztahysubjektu vs ON vs.cislo_vztahu = 24100 and vs.cislo_subjektu = p.cislo_nonsubjektu\r\n" +
                        "JOIN lcs.uroven_baleni_22 u ON u.cislo_nonsubjektu = vs.cislo_vztaz_subjektu\r\n" +
                        "WHERE p.typ = 'T' and p.zdroj = " + Format.ToSql(zdroj) + " and w.cislo_nonsubjektu = " + Format.ToSql(WmsDoklad) + "\r\n";

                    // Identifiers of 'T' items already picked for the same source in this
                    // document, matched through relation 24100 as in _NajdiPolozku.
                    SqlSelect.GetStringArray(sql, out StringArray ostatni);

                    // Najdu tyto rozpady pomoci změn identifikatoru
                    for (int i = 0; i < ostatni.Count; i++)
                    {
                        string ide = ostatni[i];
                        // Blank identifiers are skipped rather than passed to NajdiRozpady.
                        if (string.IsNullOrWhiteSpace(ide)) continue;
                        F22105.NajdiRozpady(ide, ref sklad, 0, out _, out _, out Int32Array sklR, out _);
                        sklRozpady.AddRange(sklR);
                    }
                    // Duplicates are removed because the scanned and earlier identifiers can share
                    // breakdown rows.
                    sklRozpady.RemoveDuplicity();

                    // Najdu Šarže
                    sql = "SELECT distinct uz_id1 FROM lcs.stav_sk_rozpad r where r.cislo_nonsubjektu in (" + Format.ToSql(sklRozpady) + ")";
                    // The distinct uz_id1 values of all collected breakdowns are passed to each
                    // check.
                    SqlSelect.GetInt32Array(sql, out Int32Array uzid);
                    // Jdu dat dohromady
                    foreach (int zds in sarze)
                    {
                        // Each batch that gets a true answer adds one message, with the batch, the
                        // source and the returned list. Example: two such batches give two
                        // messages joined together.
                        if (F22105.ExistujiStarsiSarze(sklad, zds, varianta, uzid, out StringArray skladRozpad))
                        {
                            chyba += Message.GetMessage("GatWMS023112", SqlSelect.GetReference(zds), SqlSelect.GetReference(zdroj), skladRozpad.ToString());
                        }
                    }
                }
            }

            // An empty result lets _NactiPolozku continue without asking.
            return chyba;
        }
        #endregion
    }
}
