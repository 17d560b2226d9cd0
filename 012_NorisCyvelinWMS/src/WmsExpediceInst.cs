/*
 * Server-side behaviour of expedition records (class 22388). A new record starts with
 * stav_expedice 10, and saving is refused when goods linked through relation 23122 lie in folders
 * of more than one class. On the form, the bb_ columns are hidden or protected. The carrier column
 * bb_dopravce drives the service-type code table, which is rebuilt whenever the carrier changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Noris.Srv;

using Noris.Repo;
using static Noris.Repo.Classes;
using static Noris.Repo.Relations;
using Noris.UI.DataForm;


namespace Noris.Cyvelin.WMS
{
    // ==========================================================================================
    //
    /// <summary>
    /// WmsExpediceInst
    /// </summary>
    public class WmsExpediceInst : NrsInstance
    {
        #region Konstanty a tøídní promìnné
        /// <summary>
        /// Èíslo tøídy WmsExpediceInst
        /// </summary>
        public const Int32 CisloTridy = 22388;
        /// <summary>
        /// Èíslo poøadaèe
        /// </summary>
        public const Int32 CisloPoradace = 22352;
        #endregion

        #region Reset, Prùbìh programu a Kontroly

        protected override void ResetAfter(ResetEventArgs e)
        {
            // Stav expedice: "Rozpracováno"
            DataContainer.SetItem(this.Master, 0, "stav_expedice", 10);
        }

        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            Int32Array arr;
            if (MasterRelations.GetRelations(23122 /*Expedice - Zboží libovolné (22721)*/, RelationSide.Master, out arr) > 0)
            {
                // Zjisti v kolika různých skladech se expedice nachází
                String sql = "select count(distinct p.cislo_tridy) from lcs.poradace p join lcs.subjekty s on s.cislo_poradace = p.cislo_poradace where s.cislo_subjektu in (" + Format.ToSql(arr) + ")";
                // Counts distinct cislo_tridy of the folders holding the linked goods. Goods
                // spread over folders of one class pass, while folders of two different classes
                // fail. The check is skipped when no goods are linked.
                if (SqlSelect.GetInt32(sql) > 1)
                    Message.Error("GatWMS023006", Relations.GetName(23122 /*Expedice - Zboží libovolné (22721)*/, RelationSide.Master));
            }
        }
        #endregion

        #region Formuláøové funkce

        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            // Only button, new-data and program changes reapply the column state; other sources
            // return early.
            switch(e.Source)
            {
                case FormDataChangedSource.Buttons:
                case FormDataChangedSource.NewDataToForm:
                case FormDataChangedSource.Program:
                    break;
                default:
                    return;
            }
            
            String balikobotColName = String.Join(",", _BalikobotList());
            // All bb_ columns are hidden when IsLicensed(22531) is false and protected once
            // bb_order_id has a value, bb_order_id itself included.
            Master.Form.ColumnInvisible(balikobotColName, !Repo.Classes.IsLicensed(22531))
                .ColumnProtect(balikobotColName, !Master.IsNull(0, "bb_order_id"));
        }

        

        protected override void FormCodeTable(object o, CodeTableEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "bb_dopravce":
                    e.CodeTable = WMSBalikobotSluzbaInst.GetCodeTableDopravce();
                    break;
                case "bb_service_type":
                    // Service choices depend on the carrier, so the current datastore and the
                    // bb_dopravce column are passed in. ItemChangedAfter rebuilds the list when
                    // the carrier changes.
                    e.CodeTable = WMSBalikobotSluzbaInst.GetCodeTableSluzba(e.ActualDS, "bb_dopravce");
                    break;
            }
        }

        #endregion



        #region ItemChanged & Relace

        /// <summary>
        /// Collects Master column names starting with "bb_" in column order. FormDataChanged joins
        /// them into one comma-separated list for ColumnInvisible and ColumnProtect.
        /// </summary>
        private List<String> _BalikobotList()
        {
            List<String> sl = new List<string>();
            foreach (DataColumn dcw in Master.Columns)
            {
                if (dcw.ColumnName.StartsWith("bb_"))
                    sl.Add(dcw.ColumnName);
            }
            return (sl);
        }

        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "bb_dopravce":
                    WMSBalikobotSluzbaInst.RefreshCodeTableSluzba(Master, "bb_dopravce", "bb_service_type");
                    break;
            }
        }
        #endregion
    }
}
