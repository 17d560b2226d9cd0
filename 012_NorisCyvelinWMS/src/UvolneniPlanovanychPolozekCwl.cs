/*
 * Releases planned quantities of lcs.wms_polozka_22 items whose lcs.wms_doklad_22 document has the
 * base function PresunPodlePlanu or MtBaleniVydej, and marks items as not found.
 * UvolneniPlanovanychPolozek walks the selected documents and hands the accepted ones to
 * OdplanovaniDokladu, which deletes or shrinks their items. Nenalezeno and UvolnitPlanMnozstvi
 * start from selected items instead. They look up the item's document and its base function, then
 * change the item, or a plan item and the items linked to it through relation 22683. These three
 * entry points each open a DbTransaction and close it in finally.
 */
using System;
using System.Linq;
using Noris.Cyvelin.WMS.Stores;
using Noris.Srv;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.WMS
{
    class UvolneniPlanovanychPolozekCwl : NrsCowley
    {
        public void UvolneniPlanovanychPolozek()
        {
            // Each document gets its own transaction. A failure on one document does not undo
            // earlier ones, and outside a nested transaction the loop continues with the next
            // document.
            for (int i = 0; i < RecordNumbers.Length; i++)
            {
                try
                {
                    DbTransaction.Current.Begin();
                    int wmsFunkce = SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, RecordNumbers[i], "wms_funkce", false);

                    // Branching uses BaseFce from the function info, not the raw wms_funkce
                    // number.
                    WMSFunkce funkce = ((WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce);
                    switch (funkce)
                    {
                        case WMSFunkce.PresunPodlePlanu:
                        case WMSFunkce.MtBaleniVydej:
                            OdplanovaniDokladu(RecordNumbers[i]);
                            break;
                        default:
                            // Other functions get a context error naming the function, read
                            // through SqlSelect.GetName with 22256.
                            Message.ErrorWithContext(RecordNumbersClassNumber, FolderNumber, RecordNumbers[i], "GatWMS022137",
                                 SqlSelect.GetName((int)funkce, 22256));
                            break;
                    }

                    DbTransaction.Current.SetComplete();

                }
                catch (NrsException)
                {
                    if (DbTransaction.Current.IsNested) throw;
                }
                finally
                {
                    DbTransaction.Current.End();
                }
            }
        }
        /// <summary>
        /// Runs inside the caller's transaction. First it deletes every item of the document in
        /// state Z whose typ is not P. Then, for each P item whose pocet_plan exceeds pocet plus
        /// pocet_nenalezeno (nulls counted as 0), it lowers pocet_plan to that sum, or deletes the
        /// item when the sum is not above 0.
        /// </summary>
        public void OdplanovaniDokladu(int doklad)
        {
            Message.InfoWithContext(RecordNumbersClassNumber, FolderNumber, doklad, "GatWMS022138");

            string sql = "select cislo_nonsubjektu from lcs.wms_polozka_22 where typ <> 'P' and stav = 'Z' and  wms_doklad =" + Format.ToSql(doklad);
            Int32Array ab;
            SqlSelect.GetInt32Array(sql, out ab);
            foreach (int cisloPolozky in ab)
            {
                NrsInstance.Delete(NrsClasses.lcs.wms_polozka_22, cisloPolozky);
            }
            sql = "select cislo_nonsubjektu from lcs.wms_polozka_22 where typ = 'P' and isnull(pocet_plan,0)>(isnull(pocet,0)+isnull(pocet_nenalezeno,0)) and  wms_doklad =" + Format.ToSql(doklad);
            SqlSelect.GetInt32Array(sql, out ab);
            foreach (int cisloPolozky in ab)
            {
                // Each item gets its own instance in folder 22164, released by the using block.
                using (WmsPolozkaInst polozka = (WmsPolozkaInst)NrsInstance.GetInstance(NrsClasses.lcs.wms_polozka_22, 22164))
                {
                    polozka.Retrieve(cisloPolozky);
                    // Example: with pocet_plan 10, pocet 4 and pocet_nenalezeno 1, the query
                    // selects the item and pocet_plan becomes 5. If pocet and pocet_nenalezeno are
                    // both 0, the item is deleted.
                    Decimal pocetPlan = polozka.Master.GetItemDecimal(0, "pocet", 0) + polozka.Master.GetItemDecimal(0, "pocet_nenalezeno", 0);
                    if (pocetPlan > 0)
                    {
                        polozka.DataContainer.SetItem(polozka.Master, 0, "pocet_plan", pocetPlan);
                        polozka.Update();
                        Message.InfoWithContext(NrsClasses.lcs.wms_polozka_22, 22164, cisloPolozky, "GatWMS022139");
                    }
                    else
                    {
                        NrsInstance.Delete(NrsClasses.lcs.wms_polozka_22, cisloPolozky);
                        // After a deletion the info message is tied to the document, because the
                        // item record is gone.
                        Message.InfoWithContext(NrsClasses.lcs.wms_doklad_22, 0, doklad, "GatWMS022139");
                    }
                }
            }
        }
        /// <summary>
        /// Marks the first selected item as not found. Items in state R, and items whose typ is not
        /// T, N, Q, Z or O, get an error. For PresunPodlePlanu and MtBaleniVydej, pocet_nenalezeno
        /// takes the item's pocet_plan. For InventuraZboziPozice, pocet_jednotka becomes 0 and then
        /// either stav becomes R or typ becomes Z, depending on the CalledFromCE user flag.
        /// </summary>
        public void Nenalezeno()
        {
            try
            {
                DbTransaction.Current.Begin();

                string typPolozky = "";
                Int32 polozka = RecordNumbers[0];

                Int32 doklad = SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, polozka, "wms_doklad", false);
                Int32 wmsFunkce = SqlSelect.GetAttributeInt32(NrsClasses.lcs.wms_doklad_22, doklad, "wms_funkce", false);
                var funkce = ((WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce);

                using (WmsPolozkaInst inst = (WmsPolozkaInst)NrsInstance.GetInstance(NrsClasses.lcs.wms_polozka_22))
                {

                    inst.Retrieve(polozka);

                    // A missing stav reads as R, so it is rejected too.
                    if (inst.Master.GetItemString(0, "stav", "R") == "R")
                        Message.Error("GatWMS022140");
                    typPolozky = inst.Master.GetItemString(0, "typ", "");
                    if (typPolozky != "T"
                        && typPolozky != "N"
                        && typPolozky != "Q"
                        && typPolozky != "Z"
                        && typPolozky != "O")
                        Message.Error("GatWMS022142", typPolozky);
                    switch (funkce)
                    {
                        case WMSFunkce.PresunPodlePlanu:
                        case WMSFunkce.MtBaleniVydej:
                            inst.DataContainer.SetItem(inst.Master, 0, "pocet_nenalezeno", inst.Master.GetItemDecimal(0, "pocet_plan"));
                            break;
                        case WMSFunkce.InventuraZboziPozice:
                            inst.DataContainer.SetItem(inst.Master, 0, "pocet_jednotka", 0);
                            if (UserData.GetBoolean("CalledFromCE", true))
                                inst.Master.SetItem(0, "stav", "R");
                            else
                                inst.Master.SetItem(0, "typ", "Z");
                            break;
                        default:
                            Message.ErrorWithContext(RecordNumbersClassNumber, FolderNumber, polozka, "GatWMS022142",
                                 SqlSelect.GetName((int)funkce, 22256));
                            break;
                    }

                    inst.Update();
                }
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException e)
            {
                // In a nested transaction the error is rethrown; otherwise its message is shown,
                // and End runs without SetComplete.
                if (DbTransaction.Current.IsNested) throw;
                Message.Error(e.Message);
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Every selected item is handled under the function of the first item's document.
        /// </summary>
        public void UvolnitPlanMnozstvi()
        {
            try
            {
                DbTransaction.Current.Begin();

                Int32 doklad = SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, RecordNumbers[0], "wms_doklad", false);
                Int32 wmsFunkce = SqlSelect.GetAttributeInt32(NrsClasses.lcs.wms_doklad_22, doklad, "wms_funkce", false);
                var funkce = ((WMSFunkce)WmsFunkce.GetInfo(wmsFunkce).BaseFce);

                switch (funkce)
                {
                    case WMSFunkce.PresunPodlePlanu:
                    case WMSFunkce.MtBaleniVydej:
                        foreach (int polozka in RecordNumbers)
                        {
                            // The selected item itself is the default plan item. For any typ other
                            // than P, ab is replaced by the plan items (typ P, state Z) on the
                            // subject side of relation 22683, where the selected item is the
                            // related side; finding none is an error.
                            Int32Array ab = new Int32Array(new int[] { polozka });
                            // This instance is reused for every Retrieve and Update made while
                            // handling the current selected item.
                            WmsPolozkaInst inst = (WmsPolozkaInst)NrsInstance.GetInstance(NrsClasses.lcs.wms_polozka_22, 22164);
                            inst.Retrieve(polozka);
                            // Items in state R, or without a stav, are rejected, and so are items
                            // of typ V.
                            if (inst.Master.GetItemString(0, "stav", "R") == "R")
                                Message.Error("GatWMS022140");
                            string typPolozky = inst.Master.GetItemString(0, "typ", "");
                            if (typPolozky == "V")
                                Message.Error("GatWMS022143");
                            if (typPolozky != "P")
                            {
                                string sql = "select vs.cislo_subjektu from lcs.vztahysubjektu vs join "
                                    + "lcs.wms_polozka_22 p on p.cislo_nonsubjektu = vs.cislo_subjektu"
                                    + " where vs.cislo_vztahu = 22683"
                                    + " and p.stav='Z' and p.typ='P' and vs.cislo_vztaz_subjektu =" + Format.ToSql(polozka);
                                SqlSelect.GetInt32Array(sql, out ab);
                                if (ab.Length <= 0)
                                    Message.Error("GatWMS022144");
                            }

                            // For each plan item, pocet_jednotka is set to 0 on every state-Z item
                            // related to it through 22683, and then its pocet_plan is reset. For
                            // example, pocet 3 and pocet_nenalezeno 2 give pocet_plan 5.
                            foreach (int planPolozka in ab)
                            {
                                string sql = "select vs.cislo_vztaz_subjektu from lcs.vztahysubjektu vs join "
                                    + "lcs.wms_polozka_22 p on p.cislo_nonsubjektu = vs.cislo_vztaz_subjektu"
                                    + " where vs.cislo_vztahu = 22683"
                                    + " and p.stav='Z' and vs.cislo_subjektu =" + Format.ToSql(planPolozka);
                                Int32Array planPolozkyVcTmp;
                                SqlSelect.GetInt32Array(sql, out planPolozkyVcTmp);
                                foreach (int planPolozkaVc in planPolozkyVcTmp)
                                {
                                    inst.Retrieve(planPolozkaVc);
                                    inst.DataContainer.SetItem(inst.Master, 0, "pocet_jednotka", 0);
                                    inst.Update();
                                }
                                inst.Retrieve(planPolozka);
                                inst.DataContainer.SetItem(inst.Master, 0, "pocet_plan",
                                    inst.Master.GetItemDecimal(0, "pocet", 0) +
                                    inst.Master.GetItemDecimal(0, "pocet_nenalezeno", 0));
                                inst.Update();
                            }
                        }
                        break;
                    default:
                        Message.ErrorWithContext(RecordNumbersClassNumber, FolderNumber, RecordNumbers[0], "GatWMS022145",
                             SqlSelect.GetName((int)funkce, 22256));
                        break;
                }

                DbTransaction.Current.SetComplete();
            }
            catch (NrsException e)
            {
                if (DbTransaction.Current.IsNested) throw;
                Message.Error(e.Message);
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }
    }
}
