/*
 * Builds the item rows of one selected WMS document, either by copying the lines of the document's
 * source record or from the stock breakdown at one warehouse position. Init accepts the action
 * only for a single selected record, and every method then reads that record as RecordNumbers[0].
 * GenerujPolozkyWms checks whether the document already has items, maps its WMS function to a base
 * function and calls one of the two generators. Each generator reuses one item instance, resets it
 * for every row, saves all rows inside one database transaction and adds each saved record number
 * to ResultSet.
 */
using System;
using System.Data;
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// The generators read the document header from row 0 of Instance.Master.
    /// </summary>
    public class GenerujPolozkyWmsCwl : NrsCowley
    {
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            // Exactly one record must be selected, because all later code works on
            // RecordNumbers[0] only; with none or several, GatWMS022008 is reported.
            if (RecordNumbers.Count != 1)
                Message.Error("GatWMS022008");
        }

        /// <summary>
        /// Generuje položky dle podkladu
        /// </summary>
        public void GenerujPolozkyWms()
        {
            // Takes any one existing item of this document. A positive number means the document
            // already has items, and GatWMS022051 is reported for it.
            int pomocnyDoklad = SqlSelect.GetInt32("select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 " +
                "where wms_doklad=" + Format.ToSql(RecordNumbers[0]));
            if (pomocnyDoklad > 0)
                Message.ErrorWithContext(RecordNumbersClassNumber, FolderNumber, RecordNumbers[0], "GatWMS022051");

            // The document's own function is mapped to its base function, so derived functions are
            // routed by the standard function they are based on.
            int wmsFunkce = this.Instance.Master.GetItemInt32(0, "wms_funkce");
            WMSFunkce wmsFunkceInto = (WMSFunkce)Stores.WmsFunkce.GetInfo(wmsFunkce).BaseFce;
            // Receipt, issue, document cancellation, packing and automobile issue copy the source
            // record's lines. Position check builds lines from what is stored at the position.
            switch (wmsFunkceInto)
            {
                case WMSFunkce.PrijemZbozi:
                case WMSFunkce.VydejZbozi:
                case WMSFunkce.StornoDokladu:
                case WMSFunkce.IntelekBaleni:
                case WMSFunkce.AutomobileVydejZbozi:
                    GenerujPolozkyZPodkladu();
                    break;
                case WMSFunkce.KontrolaPozice:
                    GenerujPolozkyZRozpadu();
                    break;
                default:
                    // Any other base function is reported by its name, looked up from the enum
                    // value.
                    Message.Error("GatWMS022052", SqlSelect.GetName((int)wmsFunkceInto, 22256));
                    break;
            }

        }

        /// <summary>
        /// Generuje položky z rozpadu pro fci Kontrola pozice
        /// </summary>
        public void GenerujPolozkyZRozpadu()
        {
            // The document, the warehouse and the position all come from the selected document
            // header.
            int dokladId = RecordNumbers[0];
            int sklad = this.Instance.Master.GetItemInt32(0, "sklad");
            int pozice = this.Instance.Master.GetItemInt32(0, "umisteni_1");
            // A position is required because the query filters on it. Zero would instead match
            // breakdown rows that have no position, through isnull(umisteni,0).
            if (pozice == 0)
                Message.Error("GatWMS022053");
            //odpočet nese rozpad->navíc
                string sel = "select r.cislo_nonsubjektu rozpad, r.pocet_stav pocet_stav from lcs.stav_sk_rozpad r " +
                    "left outer join " + WmsGlobals.UDARozpadStavuSkladu + " ud " +
                    "on ud.cislo_nonsubjektu=r.cislo_nonsubjektu " +
                    "where sklad=" + Format.ToSql(sklad) + " and isnull(umisteni,0)=" + Format.ToSql(pozice) +
                    " and (isnull(r.pocet_stav,0)>0 or isnull(ud.pocet_navic,0)>0)";
                // Returns breakdown rows at this warehouse and position that have positive stock
                // or a positive extra quantity in the joined table. For example, a row with stock
                // 0 and extra 5 is still returned, with pocet_stav 0.
                Datastore query = SqlSelect.CreateDatastore(sel);
                query.Retrieve();
                // With no matching rows, a warning is given and nothing is written.
                if (query.RowCount() == 0)
                    Message.WarningWithContext(RecordNumbersClassNumber, FolderNumber, dokladId, "GatWMS022054");
                else
                {
                    // One item instance is reused for all rows, and Reset clears the previous row
                    // before each fill.
                    WmsPolozkaInst wmsPocInst = (WmsPolozkaInst)NrsInstance.GetInstance(22265, 22164);
                    try
                    {
                        DbTransaction.Current.Begin();
                        for (int i = 0; i < query.RowCount(); i++)
                        {
                            wmsPocInst.Reset();
                            wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "wms_doklad", dokladId);
                            // Links the item to its breakdown row through SetRozpadIdToPolozka.
                            wmsPocInst.SetRozpadIdToPolozka(query.GetItemInt32(i, "rozpad"));
                            // The quantity written is the stock count, so it can be zero or null
                            // for rows that were selected only by their extra quantity.
                            wmsPocInst.DataContainer.SetItem(wmsPocInst.Master, 0, "pocet", query.GetItem<decimal?>(i, "pocet_stav"));
                            wmsPocInst.Update();
                            // Each saved item is added to the result set as it is written; a
                            // later failure ends the run with its error.
                            ResultSet.Add(wmsPocInst.RecordNumber);
                        }

                        // Reached only if every row is saved without an exception. End in the
                        // finally block runs in both cases.
                        DbTransaction.Current.SetComplete();
                    }
                    finally
                    {
                        DbTransaction.Current.End();
                    }
                }

        }

        /// <summary>
        /// Copies each line of the document's source record into a new WMS item, carrying over the
        /// stock dimensions, the unit, the price and both quantities.
        /// </summary>
        public void GenerujPolozkyZPodkladu()
        {
            int dokladId = RecordNumbers[0];
            int podklad = this.Instance.Master.GetItemInt32(0, "podklad");

            // The source record can belong to different classes, so its class number is looked up
            // first and the instance is created for that class.
            INrsInstance podkladInst = NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad));

            INrsInstance wmsPocInst = NrsInstance.GetInstance(22265, 22164);
            try
            {
                DbTransaction.Current.Begin();
                // The source record is read after Begin, inside the transaction.
                podkladInst.Retrieve(podklad);
                for (int i = 0; i < podkladInst.Entries.Rows.Count; i++)
                {
                    wmsPocInst.Reset();
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "wms_doklad", dokladId);
                    // Links the item back to the source line it came from.
                    wmsPocInst.Master.SetItem(0, "podklad_polozka", podkladInst.Entries.GetItemInt32(i, "cislo_objektu"));
                    int zdroj = podkladInst.Entries.GetItemInt32(i, "zdroj");
                    int sklad = podkladInst.Entries.GetItemInt32(i, "sklad");
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "zdroj", zdroj);
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "sklad", sklad);
                    int mj = podkladInst.Entries.GetItemInt32(i, "jednotka");
                    // A line without a unit falls back to the base unit for its source and
                    // warehouse.
                    if (mj == 0)
                        mj = WmsGlobals.GetMjZaklad(zdroj, sklad);
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "merna_jednotka", mj);
                    // Dimension column names differ per source class, so each one is resolved
                    // through GetColumnName with the source's class number before its value is
                    // read.
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "vyrobni_cislo_rel",
                        podkladInst.Entries.GetItemInt32(i, StavSkRozpadSrv.GetColumnName(podkladInst.ClassNumber, StavSkRozpadSrv.Dimenze.VyrobniCislo)));
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "vyrobni_sarze_rel",
                        podkladInst.Entries.GetItemInt32(i, StavSkRozpadSrv.GetColumnName(podkladInst.ClassNumber, StavSkRozpadSrv.Dimenze.VyrobniSarze)));
                    wmsPocInst.DataContainer.SetItem(wmsPocInst.Master, 0, "exspirace",
                        podkladInst.Entries.GetItem<DateTime?>(i, StavSkRozpadSrv.GetColumnName(podkladInst.ClassNumber, StavSkRozpadSrv.Dimenze.Exspirace)));
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "jakost",
                        podkladInst.Entries.GetItemInt32(i, StavSkRozpadSrv.GetColumnName(podkladInst.ClassNumber, StavSkRozpadSrv.Dimenze.Jakost)));
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "obchodni_pripad",
                        podkladInst.Entries.GetItemInt32(i, StavSkRozpadSrv.GetColumnName(podkladInst.ClassNumber, StavSkRozpadSrv.Dimenze.CustomizationA)));
                    // The unit price, the expiry and the customisation string are set as plain
                    // values with SetItem, while the id-valued dimensions go through SetRelation.
                    wmsPocInst.DataContainer.SetItem(wmsPocInst.Master, 0, "cena_jedn", podkladInst.Entries.GetItem<decimal?>(i,StavSkRozpadSrv.GetColumnName(podkladInst.ClassNumber
                        , StavSkRozpadSrv.Dimenze.CenaJednotkova)));
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "uz_id1",
                        podkladInst.Entries.GetItemInt32(i, StavSkRozpadSrv.GetColumnName(podkladInst.ClassNumber, StavSkRozpadSrv.Dimenze.CustomizationInt)));
                    wmsPocInst.DataContainer.SetItem(wmsPocInst.Master, 0, "uz_id2",
                        podkladInst.Entries.GetItemString(i, StavSkRozpadSrv.GetColumnName(podkladInst.ClassNumber, StavSkRozpadSrv.Dimenze.CustomizationString)));
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "varianta_zbozi",
                        podkladInst.Entries.GetItemInt32(i, StavSkRozpadSrv.GetColumnName(podkladInst.ClassNumber, StavSkRozpadSrv.Dimenze.VariantaZbozi)));
                    wmsPocInst.DataContainer.SetRelation(wmsPocInst.Master, 0, "umisteni_1",
                        podkladInst.Entries.GetItemInt32(i, StavSkRozpadSrv.GetColumnName(podkladInst.ClassNumber, StavSkRozpadSrv.Dimenze.UmisteniIn)));
                    // The quantity and the quantity in the line's unit are both copied as read,
                    // including null.
                    wmsPocInst.DataContainer.SetItem(wmsPocInst.Master, 0, "pocet", podkladInst.Entries.GetItem<decimal?>(i, "pocet"));
                    wmsPocInst.DataContainer.SetItem(wmsPocInst.Master, 0, "pocet_jednotka", podkladInst.Entries.GetItem<decimal?>(i, "pocet_jednotka"));
                    wmsPocInst.Update();
                    ResultSet.Add(wmsPocInst.RecordNumber);
                }

                // Marks the transaction complete only after all source lines are saved; End then
                // runs from the finally block whatever happened.
                DbTransaction.Current.SetComplete();
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }
    }
}
