/*
 * Creates or reuses WMS items of type 'T' or 'O' from planned items of type 'P', either for a
 * whole document (PresunPlanuWms) or for one planned item (PresunPolozkyPlanu). Both public entry
 * points run inside a DbTransaction. Each takes an UPDLOCK on the document row before it looks for
 * or creates an item, so the lock is held until the transaction ends. Before creating anything,
 * each entry point first looks for an existing open item to reuse. New items are built by _Presun,
 * which copies the first open planned row and sums the remaining quantities of matching rows into
 * it. The order of candidates follows the same starter-based wrap-around used in the inventory
 * search.
 */
using Noris.LCS.Base;
using System;
using Noris.Srv;
using Noris.Cyvelin.WMS.Stores;

namespace Noris.Cyvelin.WMS
{
    public class PresunPlanuWmsCwl : NrsCowley
    {

        protected override void Init(InitEventArgs e)
        {
            // Both actions work only on RecordNumbers[0], so any other selection count is reported
            // as an error.
            if (RecordNumbers.Count != 1)
                Message.Error("BelneTia022008");
        }

        /// <summary>
        /// Akce pro všechny funkce té skupiny
        /// </summary>
        ///
        public void PresunPlanuWms()
        {
            try
            {
                // The UPDLOCK taken in _PresunPlanu lasts until End in the finally block.
                DbTransaction.Current.Begin();
                int wmsFunkceKod = SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, RecordNumbers[0], "wms_funkce", false, 0);
                WMSFunkce wmsFunkce = (WMSFunkce)WmsFunkce.GetInfo(wmsFunkceKod).BaseFce;

                switch (wmsFunkce)
                {
                    case WMSFunkce.PresunPodlePlanu:
                    case WMSFunkce.MtBaleniVydej:
                        // MtBaleniVydej produces items of typ "O" without grouping.
                        // PresunPodlePlanu produces typ "T" and groups consecutive planned rows
                        // that share the same rozpad pair.
                        _PresunPlanu(wmsFunkce == WMSFunkce.MtBaleniVydej ? "O" : "T", !(wmsFunkce == WMSFunkce.MtBaleniVydej));
                        break;
                    default:
                        Message.Error("BelneTia022068", SqlSelect.GetName((int)wmsFunkce, 22256));
                        break;
                }
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // An NrsException is rethrown only inside a nested transaction, so the outer
                // caller can decide. At top level it is swallowed, and End runs without
                // SetComplete.
                if (DbTransaction.Current.IsNested)
                {
                    throw;
                }
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        private void _PresunPlanu(string typ, bool grupovat)
        {
            int doklad = RecordNumbers[0]; // id dokladu
            // The UPDLOCK on the document row makes concurrent callers on the same document wait
            // here. Without it, two callers could both miss the existing open item and each create
            // a new one.
            SqlSelect.ExecuteNonQuery("select cislo_nonsubjektu from lcs.wms_doklad_22 with (UPDLOCK) where " +
                    "cislo_nonsubjektu =" + Format.ToSql(doklad));
            // An open item of the requested type is reused before a new one is created. The lowest
            // poradi_1 wins.
            string sql = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 p where " +
             "typ = " + Format.ToSql(typ) + " and stav = 'Z' and wms_doklad=" + Format.ToSql(doklad) + " order by poradi_1";
            int idPolozkaWms = SqlSelect.GetInt32(sql);

            if (idPolozkaWms == 0)
                idPolozkaWms = _Presun(doklad, 0, typ, grupovat);

            if (idPolozkaWms == 0)
            {
                // allDoneWarning defaults to true. Callers can set it to false so that "nothing
                // left" comes back as information instead of a warning.
                if (UserData.GetBoolean("allDoneWarning", true))
                    Message.WarningWithContext(RecordNumbersClassNumber, FolderNumber, doklad, "BelneTia022084");
                else
                    Message.InfoWithContext(RecordNumbersClassNumber, FolderNumber, doklad, "BelneTia022084");
            }
            else
                ResultSet.Add(idPolozkaWms);

            this.ResultSetClass = 22265;
            return;
        }

        public void PresunPolozkyPlanu()
        {
            try
            {
                DbTransaction.Current.Begin();
                // Here the selected record is an item, not a document. The document id comes from
                // the item's wms_doklad attribute, and the function code is read from that
                // document under class 22264.
                int doklad = SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, RecordNumbers[0], "wms_doklad", false, 0);
                int wmsFunkceKod = SqlSelect.GetAttributeInt32(22264, doklad, "wms_funkce", false, 0);
                WMSFunkce wmsFunkce = (WMSFunkce)WmsFunkce.GetInfo(wmsFunkceKod).BaseFce;
                // polTyp is "T" only for PresunPodlePlanu. The default branch never uses it.
                string polTyp = wmsFunkce == WMSFunkce.PresunPodlePlanu ? "T" : "O";

                switch (wmsFunkce)
                {
                    case WMSFunkce.PresunPodlePlanu:
                    case WMSFunkce.MtBaleniVydej:
                        // zjisti, zda polozku uz mam zalozenou
                        string sql = "select vs.cislo_vztaz_subjektu from lcs.vztahysubjektu vs join lcs.wms_polozka_22 p " +
                            "on p.cislo_nonsubjektu = vs.cislo_vztaz_subjektu where vs.cislo_vztahu = 22683 and p.stav='Z' and " +
                            "vs.cislo_subjektu =" + Format.ToSql(RecordNumbers[0]);

                        // A nonzero id means this planned item already produced a still-open item.
                        // That item is returned without locking or creating anything.
                        int idPolozkaWms = SqlSelect.GetInt32(sql);

                        if (idPolozkaWms == 0)
                        {
                            // zamkni doklad
                            SqlSelect.ExecuteNonQuery("select cislo_nonsubjektu from lcs.wms_doklad_22 with (UPDLOCK) where " +
                                "cislo_nonsubjektu =" + Format.ToSql(doklad));

                            // najdi prvni volnou polozku, muze existovat
                            sql = "select top 1 cislo_nonsubjektu from lcs.wms_polozka_22 p where " +
                            "typ = " + Format.ToSql(polTyp) + " and stav = 'Z' and wms_doklad=" + Format.ToSql(doklad) +
                            " order by poradi_1";

                            // Remembered so that it can be deleted once a dedicated item has been
                            // created for this planned item.
                            int vyberPolozkaWms = SqlSelect.GetInt32(sql);

                            // Passing doklad 0 and the record id limits _Presun to this single
                            // planned row.
                            idPolozkaWms = _Presun(0, RecordNumbers[0], polTyp, !(wmsFunkce == WMSFunkce.MtBaleniVydej));

                            // The document's general open item is deleted only when a new item was
                            // actually created.
                            if (idPolozkaWms != 0 && vyberPolozkaWms != 0)
                                NrsInstance.Delete(22265, vyberPolozkaWms); // smaz vyber WMS       
                        }

                        if (idPolozkaWms == 0)
                            Message.WarningWithContext(RecordNumbersClassNumber, FolderNumber, RecordNumbers[0], "BelneTia022085");
                        else
                            ResultSet.Add(idPolozkaWms);
                        // Unlike _PresunPlanu, the result class is the class of the selected
                        // record.
                        this.ResultSetClass = RecordNumbersClassNumber;
                        break;
                    default:
                        Message.Error("BelneTia022086", SqlSelect.GetName((int)wmsFunkce, 22256));
                        break;
                }
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                if (DbTransaction.Current.IsNested)
                {
                    throw;
                }
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Returns the id of a newly created item, or 0 when no planned row (typ 'P', stav 'Z') has
        /// a remaining quantity. Either filter is applied only when its argument is above 0.
        /// </summary>
        private int _Presun(int doklad, int polozkaWms, string typ, bool grupovat)
        {
            int starter = _GetStarter();
            // The remaining quantity is pocet_plan − pocet − pocet_nenalezeno, with NULLs counted
            // as 0. For example, 10 − 4 − 1 leaves 5, so the row qualifies; 10 − 8 − 2 leaves 0,
            // so it does not.
            string sql = "SELECT p.cislo_nonsubjektu polozka, p.rozpad, p.rozpad_2, isnull(p.pocet_plan,0)-isnull(p.pocet,0)-isnull(p.pocet_nenalezeno,0) pocet_zbyva" +
                      " FROM lcs.wms_polozka_22 p LEFT OUTER JOIN lcs.wms_polozka_22 s on s.cislo_nonsubjektu = " + Format.ToSql(starter) +
                      " and s.poradi_1 <= p.poradi_1 WHERE p.typ = 'P' and p.stav = 'Z' and isnull(p.pocet_plan,0)-isnull(p.pocet,0)-isnull(p.pocet_nenalezeno,0) > 0";
            if (doklad > 0)
                sql += " and p.wms_doklad=" + Format.ToSql(doklad);            
            if (polozkaWms > 0)
              sql += " and p.cislo_nonsubjektu=" + Format.ToSql(polozkaWms);
            sql += " ORDER BY s.poradi_1 desc, p.poradi_1";

            Datastore ds = SqlSelect.CreateDatastore(sql);
            ds.Retrieve();
            if (ds.RowCount() == 0)
                return 0;

            int polozkaId = ds.GetItemInt32(0, "polozka");
            // rozpad_2 defaults to 0, so rows with NULL in it still match each other in the
            // grouping loop.
            int rozpadId = ds.GetItemInt32(0, "rozpad", 0);
            int rozpadId2 = ds.GetItemInt32(0, "rozpad_2", 0);

            if (rozpadId == 0)
                Message.ErrorWithContext(22265, 22164, polozkaId, "BelneTia022079");

            INrsInstance aron = NrsInstance.GetInstance(22265, 22164);
            // The new item starts as a copy of the first candidate, so every field not reset below
            // is inherited from it.
            aron.Retrieve(polozkaId);
            aron.Duplicate();
            aron.MasterRelations.DeleteUnFiltered("1=0");

            // Quantities and rozpad links are cleared on the copy. pocet_plan is then rebuilt by
            // the loop below.
            aron.Master.SetItem<DateTime>(0, "datum_vzniku", Globals.GetDate());
            aron.Master.SetItem<string>(0, "typ", typ);
            aron.Master.SetItem<int>(0, "pocet_plan", 0);
            aron.Master.SetNull(0, "pocet_real");
            aron.Master.SetNull(0, "pocet");
            aron.Master.SetNull(0, "pocet_nenalezeno");
            aron.Master.SetNull(0, "pocet_jednotka");
            aron.Master.SetNull(0, "rozpad");
            aron.Master.SetNull(0, "rozpad_2");
            aron.Master.SetItem<string>(0, "rozpad_zamek", "N");

            // Without grouping, only the first candidate row is taken.
            int t = 1;
            if (grupovat) t = ds.RowCount();

            // The loop stops at the first row whose rozpad or rozpad_2 differs from the first row.
            // Example: remaining 4 and 6 with rozpad 10, then 2 with rozpad 11. Grouped, this
            // gives pocet_plan 10 and two relations; ungrouped, it gives 4 and one relation.
            // Matching rows that appear later in the order are not collected.
            for (int i = 0; i < t && rozpadId == ds.GetItemInt32(i, "rozpad", 0) && rozpadId2 == ds.GetItemInt32(i, "rozpad_2", 0); i++)
            {
                aron.Master.SetItem<decimal>(0, "pocet_plan", aron.Master.GetItemDecimal(0, "pocet_plan", 0) + ds.GetItemDecimal(i, "pocet_zbyva", 0));
                // vyžaduje aby tam už bylo relationtype
                aron.MasterRelations.AddRelation(22683, ds.GetItemInt32(i, "polozka"), RelationSide.Right);
            }
            aron.Update();
            // RecordNumber is read after Update, which stores the duplicated record.
            return aron.RecordNumber;
        }

        private int _GetStarter()
        {
            int res = 0;
            if (ServiceGateInputUserData != null && ServiceGateInputUserData.GetDatastores().Count > 0)
            {
                res = ServiceGateInputUserData.GetDatastores()[0].GetItemInt32(0, "starter", 0);
            }
            else
            {
                if (UserData.ContainsKey("starter"))
                    res = UserData.GetInt32("starter", 0);
            }
            return res;
        }
    }
}
