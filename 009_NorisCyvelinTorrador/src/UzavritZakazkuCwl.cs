/*
 * Closes the selected orders. An order is rejected while a WMS document with state Z exists for it
 * under a WMS function whose standardni_funkce is 22138. Otherwise the POComplete function of
 * class 1188 is run on its product orders with status N or J, and then stav_zakazky is set to U.
 * Each order runs in its own transaction, so closing its product orders and changing its state are
 * committed together.
 */
using Noris.Repo;
using Noris.Srv;
using System;
using System.Linq;
using static Noris.Cyvelin.Srv.Globals;

namespace Noris.Cyvelin.Torrador
{
    public class UzavritZakazkuCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count < 1)
                Message.Error("Funkce musí být spuštěna nad alespoň jedním záznamem.");
        }

        public void UzavritZakazku()
        {
            for (int i = 0; i < RecordNumbers.Count; ++i)
            {
                try
                {
                    DbTransaction.Current.Begin();
                    using (INrsInstance zakazka = NrsInstance.GetInstance(22659/*StandardniZakazkaPH22Inst*/))
                    {
                        zakazka.Retrieve(RecordNumbers[i]);

                        //neukončené WMS doklady
                        string sql = "select top 1 wd.cislo_nonsubjektu\r\n" +
                                        "from lcs.wms_doklad_22 wd\r\n" +
                                        "join lcs.wms_funkce_22 f on f.cislo_subjektu = wd.wms_funkce and standardni_funkce = 22138\r\n" +
                                        "where " +
                                            "wd.stav = 'Z' " +
                                            "and wd.obchodni_pripad = " + Format.ToSql(RecordNumbers[i]);
                        // TOP 1 returns a document number or the default 0, so any value above 0
                        // means at least one such document exists.
                        if (SqlSelect.GetInt32(sql, 0) > 0)
                            Message.ErrorWithContext(22659/*StandardniZakazkaPH22Inst*/, 0, RecordNumbers[i], "K zakázce '%0' existují neukončené WMS doklady.", SqlSelect.GetReference(RecordNumbers[i]));

                        //Otevřené příkazy
                        sql = "select cislo_subjektu from lcs.product_order\r\n" +
                                "where status in ('N', 'J') and order_relation = " + Format.ToSql(RecordNumbers[i]);
                        Int32Array closePO;

                        // The returned count is the number of product orders still open; the
                        // closing function runs only when there is at least one.
                        if(SqlSelect.GetInt32Array(sql, out closePO) > 0)
                        {
                            // The function receives all open product orders at once, with this
                            // function as its caller. An exception from Run reaches the catch
                            // below and leaves the order open.
                            using (INrsCowley close = NrsCowley.GetCowley(1188, "POComplete", 0, ThrowIfNotFound: true))
                            {
                                close.Initialize(closePO, this);
                                close.ParamsOK = true;
                                close.Run();
                            }
                        }

                        // The order's state is written only after the checks and the product-order
                        // closing have passed.
                        zakazka.DataContainer.SetItem(zakazka.Master, 0, "stav_zakazky", "U");
                        zakazka.Update();

                        Message.InfoWithContext(22659, 0, RecordNumbers[i], "Zakázka '%0' byla uzavřena.", SqlSelect.GetReference(RecordNumbers[i]));

                    }
                        

                    DbTransaction.Current.SetComplete();

                }
                catch (NrsException exc)
                {
                    // Outside a nested transaction the failure is swallowed and the next order is
                    // processed.
                    if (DbTransaction.Current.IsNested) throw;
                }
                finally
                {
                    DbTransaction.Current.End();
                }
            }
        }
    }
}
