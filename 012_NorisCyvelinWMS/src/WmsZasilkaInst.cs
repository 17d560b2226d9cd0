/*
 * Keeps the fields of a shipment record in step with the user's own fields, with related records
 * and with the Balikobot web service. Form events hide the "bb_" carrier columns and lock them
 * once a Balikobot parcel exists. Item and relation events copy weights, sizes, prices, recipient
 * and carrier data into those columns, most of them only while bb_package_id is still null.
 * Relation 24450 groups shipments into a multi-piece set and numbers the pieces 1..n. Save hooks
 * drop the Balikobot parcel when state 40 is stored and run a Cowley function when druh_prepravy
 * changes. PrintRecordFtr names the column that counts prints.
 */
using Noris.Cyvelin;
using Noris.LCS.Base;
using Noris.Repo;
using Noris.Srv;
using Noris.Cyvelin.WMS.Tables;
using Noris.UI;
using Noris.UI.DataForm;
using System;
using System.Collections.Generic;
using System.Data;




namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Instance logic for the shipment class. Most handlers work on row 0 of Master, the single
    /// shipment record being edited.
    /// </summary>
    public class WmsZasilkaInst : NrsInstance
    {
        public const int CisloTridy = 22351;

        public const int CisloPoradace = 22300;

        /// <summary>
        /// When a handler is attached, GenerateReference takes the reference from it instead of
        /// from the base implementation.
        /// </summary>
        public event GenerateReferenceHandler GenerateReferenceEvent;

        /// <summary>
        /// Re-applies visibility and protection of the Balikobot columns whenever the form is
        /// filled from data, a link, a list or defaults. Other change sources are ignored.
        /// </summary>
        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            switch (e.Source)
            {
                case FormDataChangedSource.Data:
                case FormDataChangedSource.DataLink:
                case FormDataChangedSource.DataList:
                case FormDataChangedSource.Default:
                    {
                        // The column list is joined with commas, e.g. "bb_weight,bb_width,...",
                        // because ColumnInvisible and ColumnProtect each take one comma-separated
                        // string.
                        string columns = string.Join(",", _BalikobotList());
                        // The columns are hidden when class 22531 is not licensed. That is the
                        // same class whose login and heslo attributes _BalikobotGetResponse reads.
                        Master.Form.ColumnInvisible(columns, !Repo.Classes.IsLicensed(22531));
                        // Once bb_package_id holds a value the parcel exists in Balikobot, so the
                        // columns become read-only. _ResetBalikobot clears the id and unlocks them
                        // on the next refresh.
                        Master.Form.ColumnProtect(columns, !Master.IsNull(0, WmsZasilkaSchema._bb_package_id));
                        break;
                    }
            }
        }

        /// <summary>
        /// Supplies code tables for the two carrier columns. The service list depends on the
        /// bb_dopravce value in the current datastore, so it has to be built per request.
        /// </summary>
        protected override void FormCodeTable(object o, CodeTableEventArgs e)
        {
            switch (e.ActualItem)
            {
                case WmsZasilkaSchema._bb_dopravce:
                    e.CodeTable = WMSBalikobotSluzbaInst.GetCodeTableDopravce();
                    break;
                case WmsZasilkaSchema._bb_service_type:
                    e.CodeTable = WMSBalikobotSluzbaInst.GetCodeTableSluzba(e.ActualDS, WmsZasilkaSchema._bb_dopravce);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Collects every Master column whose name starts with "bb_". It then appends the columns
        /// named by _wms_balikobot_refer and _wms_balikobot_nazev, which are added whether or not
        /// they carry that prefix.
        /// </summary>
        private List<string> _BalikobotList()
        {
            List<string> l = new List<string>();
            foreach (DataColumn column in Master.Columns)
            {
                if (column.ColumnName.StartsWith("bb_"))
                {
                    l.Add(column.ColumnName);
                }
            }

            l.Add(WmsZasilkaSchema._wms_balikobot_refer);
            l.Add(WmsZasilkaSchema._wms_balikobot_nazev);
            return l;
        }

        /// <summary>
        /// With several subscribers, the value returned is the out value set by the last handler
        /// invoked.
        /// </summary>
        protected override string GenerateReference()
        {
            if (GenerateReferenceEvent != null)
            {
                GenerateReferenceEvent(this, out string newReference);
                return newReference;
            }

            return base.GenerateReference();
        }

        /// <summary>
        /// Reacts to single-field edits. It stamps state dates, mirrors the user's dimensions and
        /// prices into the bb_ fields, recomputes volume and refreshes the service list.
        /// </summary>
        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case WmsZasilkaSchema._stav_zasilky:
                    int stav = Master.GetItemInt32(0, WmsZasilkaSchema._stav_zasilky, 0);
                    // Only states 20, 30 and 40 stamp a date. Moving to any other state, or back
                    // again, leaves dates already stored untouched.
                    switch (stav)
                    {
                        case 20:
                            DataContainer.SetItem(Master, 0, WmsZasilkaSchema._datum_uzavreni, Globals.GetDate());
                            break;
                        case 30:
                            DataContainer.SetItem(Master, 0, WmsZasilkaSchema._datum_predani, Globals.GetDate());
                            break;
                        case 40:
                            DataContainer.SetItem(Master, 0, WmsZasilkaSchema._datum_stornovani, Globals.GetDate());
                            break;
                    }
                    break;
                case WmsZasilkaSchema._hmotnost:
                    // Mirroring happens only while no Balikobot parcel exists, so values already
                    // sent with a parcel are not changed by later edits of hmotnost.
                    if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                    {
                        Master.SetItem(0, WmsZasilkaSchema._bb_weight, Master.GetItem<decimal?>(0, WmsZasilkaSchema._hmotnost));
                    }

                    break;
                case WmsZasilkaSchema._sirka:
                    if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                    {
                        DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_width, Master.GetItem<decimal?>(0, WmsZasilkaSchema._sirka));
                    }

                    break;
                case WmsZasilkaSchema._vyska:
                    if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                    {
                        DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_height, Master.GetItem<decimal?>(0, WmsZasilkaSchema._vyska));
                    }

                    break;
                case WmsZasilkaSchema._hloubka:
                    if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                    {
                        DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_length, Master.GetItem<decimal?>(0, WmsZasilkaSchema._hloubka));
                    }

                    break;
                case WmsZasilkaSchema._cena_zasilky:
                    if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                    {
                        Master.SetItem(0, WmsZasilkaSchema._bb_price, Master.GetItem<decimal?>(0, WmsZasilkaSchema._cena_zasilky));
                    }
                    break;
                case WmsZasilkaSchema._cena_dobirky:
                    if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                    {
                        Master.SetItem(0, WmsZasilkaSchema._bb_cod_price, Master.GetItem<decimal?>(0, WmsZasilkaSchema._cena_dobirky));
                    }

                    break;
                case WmsZasilkaSchema._bb_width:
                case WmsZasilkaSchema._bb_height:
                case WmsZasilkaSchema._bb_length:
                    // Each dimension defaults to 0 when null, so a missing value fails the
                    // positive check below.
                    decimal width = Master.GetItemDecimal(0, WmsZasilkaSchema._bb_width, 0);
                    decimal height = Master.GetItemDecimal(0, WmsZasilkaSchema._bb_height, 0);
                    decimal length = Master.GetItemDecimal(0, WmsZasilkaSchema._bb_length, 0);
                    // Volume is written only when all three sizes are positive. Example: 20, 30
                    // and 50 give 30000 / 1000000 = 0.03. Setting one size to 0 leaves the
                    // previously computed volume in place.
                    if (width > 0 && height > 0 && length > 0)
                    {
                        DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_volume, width * height * length / 1000000);
                    }

                    break;
                case WmsZasilkaSchema._bb_dopravce:
                    // The list of services depends on the carrier, so it is rebuilt whenever
                    // bb_dopravce changes.
                    WMSBalikobotSluzbaInst.RefreshCodeTableSluzba(Master, WmsZasilkaSchema._bb_dopravce, WmsZasilkaSchema._bb_service_type);
                    break;
            }
        }

        /// <summary>
        /// Fills shipment fields from records the user links, mostly only on insert and only while
        /// no Balikobot parcel exists.
        /// </summary>
        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationNumber)
            {
                case 22431:
                case 22721:
                    if (e.InsertMode)
                    {
                        Int32Array records;
                        // The two counts of B-side relations 22721 and 22431 are added together.
                        // Prenos runs only when the total is 1, so only the first linked document
                        // fills the shipment and a second one does not overwrite it.
                        if (MasterRelations.GetRelations(22721, RelationSide.B, out records) + MasterRelations.GetRelations(22431, RelationSide.B, out records) == 1)
                        {
                            Prenos(e.NewValue);
                        }
                    }

                    break;
                case 23635:
                    if (e.InsertMode)
                    {
                        // The _zdroj value is taken from the linked class 161 record only when the
                        // shipment has none, so a value entered by hand is kept.
                        if (Master.IsNull(0, WmsZasilkaSchema._zdroj))
                        {
                            int zdroj = SqlSelect.GetAttributeInt32(161, e.NewValue, WmsZasilkaSchema._zdroj, false, 0);
                            DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._zdroj, zdroj);
                        }
                    }

                    break;
                case 23634:
                    if (e.InsertMode)
                    {
                        // Same rule as for _zdroj: the unit is copied from the linked class 343
                        // record only when still empty.
                        if (Master.IsNull(0, WmsZasilkaSchema._merna_jednotka))
                        {
                            int mj = SqlSelect.GetAttributeInt32(343, e.NewValue, WmsZasilkaSchema._merna_jednotka, false, 0);
                            DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._merna_jednotka, mj);
                        }
                    }

                    break;
                case 23336:
                    // Runs on both insert and removal. Every path except a single matching row
                    // resets wms_balikobot to 0 and clears carrier and service.
                    if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                    {
                        if (e.InsertMode)
                        {
                            Int32Array balikobot_sluzba;
                            // The service record is found through relation 24296 from the newly
                            // linked record. Only the first record returned is used.
                            if (SqlSelect.GetRecordsForRelation(24296, e.NewValue, RelationSide.B, out balikobot_sluzba) > 0)
                            {
                                string sql = "select wms_balikobot, bb_dopravce, bb_service_type from lcs.wms_balikobot_sluzba_22 where cislo_subjektu = " + Format.ToSql(balikobot_sluzba[0]);
                                Datastore ds = SqlSelect.RetrieveDatastore(sql);
                                // Exactly one row is required. Zero rows fall through to the reset
                                // branch.
                                if (ds.RowCount() == 1)
                                {
                                    DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._wms_balikobot, ds.GetItem<int?>(0, "wms_balikobot"));
                                    DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_dopravce, ds.GetItemString(0, "bb_dopravce"));
                                    DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_service_type, ds.GetItemString(0, "bb_service_type"));
                                }
                                else
                                {
                                    DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._wms_balikobot, 0);
                                    DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_dopravce, null);
                                    DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_service_type, null);
                                }
                            }
                            else
                            {
                                DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._wms_balikobot, 0);
                                DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_dopravce, null);
                                DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_service_type, null);
                            }
                        }
                        else
                        {
                            DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._wms_balikobot, 0);
                            DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_dopravce, null);
                            DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_service_type, null);
                        }
                    }
                    break;
                case 23337:
                    if (e.InsertMode)
                    {
                        if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                        {
                            // Class 12 is read from lcs.organizace, where the mobile phone is
                            // preferred over the fixed one. Any other class is read as
                            // lcs.expozitura_cizi, with the name taken from lcs.subjekty.
                            int recClass = SqlSelect.GetClassNumber(e.NewValue);
                            string sql;
                            if (recClass == 12)
                            {
                                // Orgnaizace
                                sql = "select o.nazev_subjektu firma, o.ulice, o.misto, o.psc, " +
                                        "case when isnull(o.telefon_mobil,'') = '' then o.telefon else o.telefon_mobil end telefon, " +
                                        "o.e_mail, z.iso_kod_zeme \r\n" +
                                        "from lcs.organizace o \r\n" +
                                        "left outer join lcs.zeme z on z.cislo_subjektu = o.zeme\r\n" +
                                        "where o.cislo_subjektu = " + Format.ToSql(e.NewValue);
                            }
                            else
                            {
                                // Expozitura
                                sql = "select s.nazev_subjektu firma, o.ulice, o.misto, o.psc, o.telefon, o.e_mail, z.iso_kod_zeme \r\n" +
                                        "from lcs.expozitura_cizi o \r\n" +
                                        "join lcs.subjekty s on s.cislo_subjektu = o.cislo_subjektu\r\n" +
                                        "left outer join lcs.zeme z on z.cislo_subjektu = o.zeme\r\n" +
                                        "where o.cislo_subjektu = " + Format.ToSql(e.NewValue);
                            }

                            Datastore ds = SqlSelect.RetrieveDatastore(sql);
                            // The recipient fields are filled only when exactly one row comes
                            // back. Otherwise the existing values stay.
                            if (ds.RowCount() == 1)
                            {
                                DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_rec_firm, ds.GetItemString(0, "firma"));
                                // Spaces are removed from phone and post code, e.g. "12 34 56"
                                // becomes "123456". The null-conditional keeps a null column null.
                                DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_rec_phone, ds.GetItemString(0, "telefon")?.Replace(" ", ""));
                                DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_rec_email, ds.GetItemString(0, "e_mail"));
                                DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_rec_street, ds.GetItemString(0, "ulice"));
                                DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_rec_city, ds.GetItemString(0, "misto"));
                                DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_rec_zip, ds.GetItemString(0, "psc")?.Replace(" ", ""));
                                DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_rec_country, ds.GetItemString(0, "iso_kod_zeme"));
                            }
                        }
                    }

                    break;
                case 23338:
                    if (e.InsertMode)
                    {
                        if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                        {
                            int recClass = SqlSelect.GetClassNumber(e.NewValue);
                            // Only class 24 records are read. A contact of any other class changes
                            // nothing.
                            if (recClass == 24)
                            {
                                // Kontaktni osoba
                                string sql = "select isnull(o.titul_pred + ' ', '') + isnull(o.jmeno + ' ', '') + isnull(o.prijmeni, '') jmeno, " +
                                            "case when isnull(o.telefon_mobil, '') = '' then o.telefon_prace else o.telefon_mobil end telefon, " +
                                            "o.e_mail\r\n" +
                                            "from lcs.kontaktni_osoby o \r\n" +
                                            "where o.cislo_subjektu = " + Format.ToSql(e.NewValue);

                                Datastore ds = SqlSelect.RetrieveDatastore(sql);
                                if (ds.RowCount() == 1)
                                {
                                    DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_rec_name, ds.GetItemString(0, "jmeno"));
                                    // Phone and e-mail overwrite the values taken from the company
                                    // through relation 23337 only when the contact has a non-empty
                                    // value, so the company data stays as a fallback.
                                    string tel = ds.GetItemString(0, "telefon", "").Replace(" ", "");
                                    if (!string.IsNullOrEmpty(tel))
                                        DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_rec_phone, tel);
                                    string email = ds.GetItemString(0, "e_mail", "");
                                    if (!string.IsNullOrEmpty(email))
                                        DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_rec_email, email);
                                }
                            }
                        }
                    }

                    break;
                case 24325:
                    if (e.InsertMode)
                    {
                        if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                        {
                            // The reference of the chosen record becomes the branch id sent to the
                            // carrier.
                            string reference = SqlSelect.GetReference(e.NewValue);
                            DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_branch_id, reference);
                        }
                    }

                    break;
                case 24329:
                    if (e.InsertMode)
                    {
                        if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                        {
                            // Same as relation 24325, but the reference fills bb_mu_type.
                            string reference = SqlSelect.GetReference(e.NewValue);
                            DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_mu_type, reference);
                        }
                    }

                    break;
                case 24418:
                    // Runs on insert and removal. bb_services is rebuilt from all current A-side
                    // 24418 relations and joined with "+". When no relation remains, an empty
                    // array is written.
                    if (Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
                    {
                        StringArray names = new StringArray();
                        Int32Array records;
                        if (MasterRelations.GetRelations(24418, RelationSide.A, out records) > 0)
                        {
                            SqlSelect.GetStringArray(
                                "select reference_subjektu from lcs.wms_bb_doplnkova_sluzba_22 where cislo_subjektu in (" + Format.ToSql((object)records) + ")", out names);
                        }

                        DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_services, names.ToString("+"));
                    }

                    break;
                case 24450:
                    if (e.InsertMode)
                    {
                        // Counts the other shipments in the same multi-piece group and reads their
                        // highest bb_order_number. The current record is excluded.
                        string sql = "select count(*) pocet, max(bb_order_number) maximum from lcs.wms_zasilka_22 where cislo_subjektu <> "
                            + Format.ToSql(RecordNumber) + " and bb_vicekus_zasilka = " + Format.ToSql(e.NewValue);

                        Datastore ds = SqlSelect.RetrieveDatastore(sql);
                        int count = ds.GetItemInt32(0, "pocet");
                        int max = ds.GetItemInt32(0, "maximum", 0);
                        // The numbering must be 1..count with no gaps. Existing pieces 1, 2, 3
                        // give count 3 and max 3, so the new piece gets 4. Pieces 1 and 3 give
                        // count 2 and max 3, which raises GatWMS023344. An empty group yields
                        // count 0, max 0 and number 1.
                        if ( count != max)
                            Message.Error("GatWMS023344");
                        DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_order_number, count + 1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks leaving a multi-piece group before the link is removed, while the stored data
        /// still includes this shipment.
        /// </summary>
        protected override void RelationChangedBefore(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationNumber)
            {
                case 24450:
                    if (!e.InsertMode)
                    {
                        // The current record is not excluded here, because the stored row still
                        // belongs to the old group.
                        string sql = "select count(*) pocet, max(bb_order_number) maximum from lcs.wms_zasilka_22 where bb_vicekus_zasilka = "
                            + Format.ToSql(e.OldValue);

                        Datastore ds = SqlSelect.RetrieveDatastore(sql);
                        int count = ds.GetItemInt32(0, "pocet");
                        int max = ds.GetItemInt32(0, "maximum", 0);
                        if (count != max)
                            Message.Error("GatWMS023344");
                        int order_number = Master.GetItemInt32(0, WmsZasilkaSchema._bb_order_number, 0);
                        // Only the piece with the highest number may leave, so the numbering stays
                        // without gaps. With pieces 1, 2 and 3, removing piece 2 raises
                        // GatWMS023345.
                        if (max != order_number)
                            Message.Error("GatWMS023345");
                        DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_order_number, null);    
                    }
                    break;
            }
        }

        /// <summary>
        /// Narrows the browse lists offered when the user picks a related record.
        /// </summary>
        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationNumber)
            {
                case 23635:
                    {
                        e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.vyrobni_cislo.typ", "=", "S");
                    }
                    break;
                case 24329:
                    {
                        string dopravce = Master.GetItemString(0, WmsZasilkaSchema._bb_dopravce);
                        // With no carrier chosen, only units without a carrier are offered.
                        // Otherwise relation 24328 is joined and its reference must equal
                        // bb_dopravce.
                        if (string.IsNullOrEmpty(dopravce))
                            e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.wms_manipulacni_jednotka_22.wms_bb_dopravce", "lcs.wms_manipulacni_jednotka_22.wms_bb_dopravce IS NULL");
                        else
                        {
                            e.Omd.BrowseData.BigFilter.NewRelation(22542, 24328, "lcs.wms_manipulacni_jednotka_22.wms_bb_dopravce", RelationSide.A);
                            e.Omd.BrowseData.BigFilter.AddFilterAttribute(1, "lcs.subjekty.reference_subjektu", "=", dopravce);
                        }
                    }
                    break;
                case 24325:
                    {
                        string sluzba = Master.GetItemString(0, WmsZasilkaSchema._bb_service_type, "");
                        // Pick-up points must not be cancelled and must belong to the service in
                        // bb_service_type. An empty service filters on "" and matches records
                        // whose reference equals it.
                        e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.wms_bb_vydejni_misto_22.zruseno", "=", "N");
                        e.Omd.BrowseData.BigFilter.NewRelation(22541, 24324, "lcs.wms_bb_vydejni_misto_22.wms_bb_sluzba_dopravce", RelationSide.A);
                        e.Omd.BrowseData.BigFilter.AddFilterAttribute(1, "lcs.subjekty.reference_subjektu", "=", sluzba);
                    }
                    break;
                case 24418:
                    {
                        string sluzba = Master.GetItemString(0, WmsZasilkaSchema._bb_service_type, "");
                        // Same filtering as for pick-up points, applied to additional services
                        // through relation 24416.
                        e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.wms_bb_doplnkova_sluzba_22.zruseno", "=", "N");
                        e.Omd.BrowseData.BigFilter.NewRelation(22560, 24416, "lcs.wms_bb_doplnkova_sluzba_22.wms_bb_sluzba_dopravce", RelationSide.A);
                        e.Omd.BrowseData.BigFilter.AddFilterAttribute(1, "lcs.subjekty.reference_subjektu", "=", sluzba);
                    }
                    break;
                case 24781:
                    {
                        e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.kmenova_karta_skladu.typ_kmen_karta", "lcs.kmenova_karta_skladu.typ_kmen_karta IN ('O','V','D')");
                    }

                    break;
            }
        }


        /// <summary>
        /// Retrieve first so the checks read the stored state and relations rather than unsaved
        /// edits.
        /// </summary>
        protected override void CheckBeforeDelete(DeleteEventArgs e)
        {
            Retrieve();
            // Only a shipment in state 10 may be deleted. DuplicateAfter puts copies into this
            // state.
            if (Master.GetItemInt32(0, WmsZasilkaSchema._stav_zasilky, 0) != 10)
            {
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022304");
            }

            Int32Array records;
            // A shipment that is still linked to a document through relation 22721 or 22431 cannot
            // be deleted.
            if (MasterRelations.GetRelations(22721, RelationSide.B, out records) + MasterRelations.GetRelations(22431, RelationSide.B, out records) > 0)
            {
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022303");
            }
        }

        /// <summary>
        /// Nastavi vsechny promene do stavu, jako kdyby zasilka nemela zadny zaznam v Balikobot
        /// </summary>
        protected void _ResetBalikobot()
        {
            // Clearing bb_package_id also lifts the column protection set in FormDataChanged and
            // re-enables the mirroring in ItemChangedAfter.
            Master.SetNull(0, WmsZasilkaSchema._bb_eid);
            Master.SetNull(0, WmsZasilkaSchema._bb_carrier_id);
            Master.SetNull(0, WmsZasilkaSchema._bb_package_id);
            Master.SetNull(0, WmsZasilkaSchema._bb_trackstatus);
            Master.SetNull(0, WmsZasilkaSchema._bb_label_url);
            Master.SetNull(0, WmsZasilkaSchema._bb_track_url);
            Master.SetNull(0, WmsZasilkaSchema._bb_pod_url);
            Master.SetNull(0, WmsZasilkaSchema._bb_customs_url);
        }

        /// <summary>
        /// A copy leaves the multi-piece group, starts in state 10 with no order number, order id
        /// or prints, and carries none of the original's Balikobot ids.
        /// </summary>
        protected override void DuplicateAfter(DuplicateEventArgs e)
        {
            Name = null;
            DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._bb_vicekus_zasilka, 0);
            Master.SetItem(0, WmsZasilkaSchema._stav_zasilky, 10);
            Master.SetNull(0, WmsZasilkaSchema._bb_order_number);
            Master.SetNull(0, WmsZasilkaSchema._bb_order_id);
            Master.SetItem(0, WmsZasilkaSchema._pocet_tisku, 0);
            _ResetBalikobot();
        }

        protected override void UpdateBefore(UpdateEventArgs ea)
        {
            // Drops the Balikobot parcel before the record is stored whenever this save moves the
            // state to 40. BalikobotOdebraniZasilky does nothing when there is no package id.
            if (Master.IsModified(0, WmsZasilkaSchema._stav_zasilky) && Master.GetItemInt32(0, WmsZasilkaSchema._stav_zasilky) == 40)
            {
                BalikobotOdebraniZasilky();
            }
        }

        /// <summary>
        /// Runs after the save, so RecordNumber is final when it is handed to the Cowley function.
        /// </summary>
        protected override void UpdateAfter(UpdateEventArgs ea)
        {
            int druh_prepravy = Master.GetItemInt32(0, WmsZasilkaSchema._druh_prepravy, 0);
            if (druh_prepravy > 0 && Master.IsModified(0, WmsZasilkaSchema._druh_prepravy))
            {
                // Looks up a function-parameter record with params_function_number 22928 that is
                // linked through relation 23400 to the chosen druh_prepravy.
                string cows_select = "select p.cislo_nonsubjektu from lcs.noris_functions_params p join lcs.vztahysubjektu vs on vs.cislo_vztahu=23400 and vs.cislo_vztaz_subjektu = p.cislo_nonsubjektu where p.params_function_number = 22928" + 
                    " and vs.cislo_subjektu =  " + Format.ToSql(druh_prepravy);
                int cowsNumber = SqlSelect.GetInt32(cows_select, 0);
                if (cowsNumber > 0)
                {
                    // The Cowley runs on this one record with the found parameter record, and
                    // ParamsOK is set so it runs with those parameters.
                    using (var cw = NrsCowley.GetCowley(ClassNumber, "GenerovaniCislaZasilky", FolderNumber, true))
                    {
                        cw.Initialize(new Int32Array(new[] { RecordNumber }), this, new RecordId(1496, cowsNumber));
                        cw.ParamsOK = true;
                        cw.Run();
                    }
                }

            }
        }

        protected override void DeleteBefore(DeleteEventArgs e)
        {
            Int32Array records;
            // Each secondary package row pointing to this shipment is deleted before the shipment
            // itself.
            SqlSelect.GetInt32Array("select cislo_nonsubjektu from lcs.wms_sekundarni_obal_22 where wms_zasilka =" + Format.ToSql(RecordNumber), out records);
            for (int i = 0; i < records.Count; i++)
            {
                Delete(WmsSekundarniObalInst.CisloTridy, records[i]);
            }
        }

        protected override void ItemDoubleClicked(ItemDoubleClickedEventArgs e)
        {
            // A double-click on any column whose name ends in "_url", such as bb_pod_url, opens
            // the stored address. An empty value does nothing.
            if (e.ActualItem.EndsWith("_url"))
            {
                string url = e.ActualDs.GetItemString(e.ActualRow, e.ActualItem);
                if (!string.IsNullOrEmpty(url))
                    IOTunnel.Process.Start(url);
            }
        }
        #region balikobot

        /// <summary>
        /// Ziska odpoved volanim webove sluzby do Balikobota
        /// </summary>
        private string _BalikobotGetResponse(string service, object request)
        {
            // ziskat url sluzby
            int iBalikoBot = Master.GetItemInt32(0, WmsZasilkaSchema._wms_balikobot, 0);
            // A linked Balikobot account is required. Its record supplies the login and heslo
            // below.
            if (iBalikoBot == 0)
            {
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS023372");
            }

            string dopravce = Master.GetItemString(0, WmsZasilkaSchema._bb_dopravce);
            if (string.IsNullOrEmpty(dopravce))
                Message.Error("GatWMS022993");
            // The endpoint is the carrier code and the service joined by a slash, e.g. carrier "X"
            // with service "drop" gives "X/drop".
            string url_BalikoboApi = dopravce + "/" + service;

            string login = SqlSelect.GetAttributeString(22531, iBalikoBot, "login", Repo.Classes.AttributeTypes.String);
            string password = SqlSelect.GetAttributeString(22531, iBalikoBot, "heslo", Repo.Classes.AttributeTypes.String);

            // The request type and JSON body are logged before the call and the raw response after
            // it. The login and password are not part of the logged text.
            string sJson = Newtonsoft.Json.JsonConvert.SerializeObject(request);
            Message.Info("GatWMS022941", request.GetType().ToString(), sJson);
            string result = BalikoBot.PostCommand(login, password, url_BalikoboApi, sJson);
            Message.Info("GatWMS022942", result.ToString());
            return result;
        }

        /// <summary>
        /// SluzbaBalikoBota - Odebrání zásilky 
        /// </summary>
        public void BalikobotOdebraniZasilky()
        {
            // Odebrani zasilky v Balikobotu
            if (!Master.IsNull(0, WmsZasilkaSchema._bb_package_id))
            {
                // Sends the single stored package id to the "drop" service.
                string package_id = Master.GetItemString(0, WmsZasilkaSchema._bb_package_id);
                var oDropPackageRequest = new RequestPackageList();
                oDropPackageRequest.package_ids.Add(package_id);
                string resultJson = _BalikobotGetResponse("drop", oDropPackageRequest);
                DropResponse oDropResult = Newtonsoft.Json.JsonConvert.DeserializeObject<DropResponse>(resultJson);
                // Any status starting with "2", and "404", count as success. Every other status
                // raises an error that lists each per-package error.
                if (!oDropResult.status.StartsWith("2") && oDropResult.status != "404")
                {
                    MessageContainer msg = new MessageContainer();
                    msg.Add("GatWMS023367", oDropResult.status);
                    foreach (DropResponseError error in oDropResult.errors)
                        msg.Add("GatWMS023368", error.status, error.package_id, error.status_message);
                    Message.Error(msg);
                }
                else
                {
                    // A success other than "200" is still accepted but reported as a warning with
                    // its text.
                    if (oDropResult.status != "200")
                        Message.Warning("GatWMS023012", oDropResult.status, BalikobotResponse.GetReturnCodeText(oDropResult.status));

                    // After a drop the shipment no longer refers to any Balikobot parcel, and its
                    // Name is cleared.
                    _ResetBalikobot();

                    Name = null;
                    Message.InfoWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS023310");
                }
            }
        }

        public void BalikobotTrackstatus()
        {
            // A package id is required. The error message names the bb_package_id attribute.
            string package_id = Master.GetItemString(0, WmsZasilkaSchema._bb_package_id);
            if (string.IsNullOrEmpty(package_id))
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022939", Repo.Attributes.GetName(ClassNumber, "lcs.wms_zasilka_22.bb_package_id"));

            var oRequest = new RequestPackageList();
            oRequest.package_ids.Add(package_id);
            string resultJson = _BalikobotGetResponse("trackstatus", oRequest);
            var oResult = Newtonsoft.Json.JsonConvert.DeserializeObject<TrackstatusResponse>(resultJson);
            // A null response or a missing package list is reported as error GatWMS023375.
            if (oResult != null && oResult.packages != null)
            {
                // Exactly one package is expected, and its own status must be "200" before
                // status_id is stored.
                if (oResult.packages.Count != 1)
                    Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS023373");
                if (oResult.packages[0].status != "200")
                    Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS023012", oResult.packages[0].status, BalikobotResponse.GetReturnCodeText(oResult.packages[0].status));
                // status_id is written to bb_trackstatus and shown to the user.
                Master.DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_trackstatus, oResult.packages[0].status_id);

                Message.InfoWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS023374", oResult.packages[0].status_id);
            }
            else
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS023375", Repo.Attributes.GetName(ClassNumber, "lcs.wms_zasilka_22.bb_package_id"));
        }

        public void BalikobotProofOfDelivery()
        {
            // Proof of delivery is requested by carrier id, not by package id.
            string carrier_id = Master.GetItemString(0, WmsZasilkaSchema._bb_carrier_id);
            if (string.IsNullOrEmpty(carrier_id))
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS022939", Repo.Attributes.GetName(ClassNumber, "lcs.wms_zasilka_22.bb_carrier_id"));

            var oRequest = new RequestCarrierList();
            oRequest.carrier_ids.Add(carrier_id);
            string resultJson = _BalikobotGetResponse("pod", oRequest);
            var oResult = Newtonsoft.Json.JsonConvert.DeserializeObject<ProofOfDeliveryResponse>(resultJson);
            // Exactly one package with status "200" is expected, as for track status.
            if (oResult.packages.Count != 1)
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS023370", oResult.packages.Count.ToString());
            if (oResult.packages[0].status != "200")
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS023012", oResult.packages[0].status, BalikobotResponse.GetReturnCodeText(oResult.packages[0].status));
            // The returned file_url is stored in bb_pod_url, which ItemDoubleClicked can open.
            Master.DataContainer.SetItem(Master, 0, WmsZasilkaSchema._bb_pod_url, oResult.packages[0].file_url);

            Message.InfoWithContext(ClassNumber, FolderNumber, RecordNumber, "GatWMS023369", oResult.packages[0].file_url);
        }
        
        #endregion

        /// <summary>
        /// Preneso dat z Prijetky do definovanych poli v Zasilce
        /// </summary>
        public void Prenos(int doklad)
        {
            // Reads one document header together with recipient, own branch and pick-up point. The
            // recipient is the first non-null of expozitura2, organizace2, expozitura and
            // organizace.
            string sql = @"
select vzor.druh_prepravy,
vzor.typ_uhrady,
vzor.sklad,
coalesce(vzor.expozitura2,vzor.organizace2,vzor.expozitura,vzor.organizace) prijemce, 
vs1.cislo_vztaz_subjektu osoba_prijemce,
vs2.cislo_vztaz_subjektu expozitura_vlastni,
vs3.cislo_subjektu bb_vydejni_misto
from lcs.sk_hlavicka vzor
left outer join lcs.vztahysubjektu vs1 on vs1.cislo_vztahu in (5509, 5510) and vs1.cislo_subjektu = vzor.cislo_subjektu
left outer join lcs.vztahysubjektu vs2 on vs2.cislo_vztahu = 107217 and vs2.cislo_subjektu = vzor.sklad
left outer join lcs.vztahysubjektu vs3 on vs3.cislo_vztahu = 24325 and vs3.cislo_vztaz_subjektu = vzor.cislo_subjektu
where vzor.cislo_subjektu = " + Format.ToSql(doklad);
            Datastore ds = SqlSelect.CreateDatastore(sql);
            // The shipment is filled only when exactly one header row is found.
            if (ds.Retrieve() == 1)
            {
                // druh_prepravy is filled only when empty. Recipient, warehouse and own branch are
                // always overwritten.
                if (Master.IsNull(0, WmsZasilkaSchema._druh_prepravy))
                    DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._druh_prepravy, ds.GetItemInt32(0, WmsZasilkaSchema._druh_prepravy, 0));
                DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._prijemce, ds.GetItemInt32(0, WmsZasilkaSchema._prijemce, 0));
                DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._sklad, ds.GetItemInt32(0, WmsZasilkaSchema._sklad, 0));
                DataContainer.SetRelation(Master, 0, WmsZasilkaSchema._expozitura_vlastni, ds.GetItemInt32(0, WmsZasilkaSchema._expozitura_vlastni, 0));
                // Contact person and pick-up point are added as dynamic relations 23338 and 24325,
                // on sides A and B respectively.
                if (!ds.IsNull(0, "osoba_prijemce"))
                    DataContainer.AddDynamicRelation(23338, ds.GetItemInt32(0, "osoba_prijemce", 0), RelationSide.A);
                if (!ds.IsNull(0, "bb_vydejni_misto"))
                    DataContainer.AddDynamicRelation(24325, ds.GetItemInt32(0, "bb_vydejni_misto", 0), RelationSide.B);
                // typ_uhrady "D" selects series type 1. Any other value, including null, selects
                // 0.
                if (ds.GetItemString(0, "typ_uhrady", "") == "D")
                    DataContainer.SetItem(Master, 0, WmsZasilkaSchema._typ_ciselne_rady, 1);
                else
                    DataContainer.SetItem(Master, 0, WmsZasilkaSchema._typ_ciselne_rady, 0);
            }
        }

        /// <summary>
        /// The out parameter returns the generated reference to GenerateReference.
        /// </summary>
        public delegate void GenerateReferenceHandler(object sender, out string newReference);
    }

    /// <summary>
    /// Tells the print feature which column counts prints. DuplicateAfter resets that column to 0.
    /// </summary>
    public class PrintRecordFtr : Noris.Srv.NrsPrintRecordFeature
    {
        public override string GetPrintNumberName(PrintRecordArgs pra)
        {
            return WmsZasilkaSchema._pocet_tisku;
        }
    }

}
