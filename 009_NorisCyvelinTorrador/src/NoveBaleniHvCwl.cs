/*
 * Creates one or more package records for the single selected record, which the messages call a
 * production order, and links each package to that order. Init and CheckParams check the selection
 * and the parameters up front. NoveBaleniHv repeats the count check and loads the order through
 * instance 1188. It then checks the order's status, any existing open package, the batch and the
 * packaging, and creates the packages inside one transaction. The source, stock, batch and
 * packaging are resolved once before the loop and written into every package it creates.
 */
using static Noris.Repo.Classes;
using Noris.Srv;
using System;
using System.Linq;
using System.Text;

namespace Noris.Cyvelin.Torrador
{
    public class NoveBaleniHvCwl : NrsCowley
    {
        /// <summary>
        /// Outside configuration mode exactly one selected record is required, because NoveBaleniHv
        /// reads only RecordNumbers[0].
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            if (!ConfigMode)
            {
                if (RecordNumbers.Count != 1)
                {
                    Message.Error("Funkce musí být spuštěna nad právě jedním záznamem.");
                }
            }
        }

        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {
            if (!ConfigMode)
            {
                // The package count is required only when multiple packages are allowed ("A");
                // otherwise NoveBaleniHv ignores it and creates one package.
                if (Params.GetItemString(0, "povolit_vice_baleni", "N") == "A")
                {
                    if (!(Params.GetItemInt32(0, "pocet_baleni", 0) > 0))
                    {
                        Message.Error("Počet balení musí být zadán.");
                    }
                }
            }
        }

        public void NoveBaleniHv()
        {
            string sql;
            int vyrd = RecordNumbers[0];
            try
            {
                DbTransaction.Current.Begin();

                // Example: povolit_vice_baleni "A" with pocet_baleni 3 creates three packages. Any
                // other flag value forces pocetBaleni to 1 whatever count was entered.
                bool isMultipleBalenis = Params.GetItemString(0, "povolit_vice_baleni", "N") == "A";
                int pocetBaleni = Params.GetItemInt32(0, "pocet_baleni", 0);

                if (isMultipleBalenis)
                {
                    if (!(pocetBaleni > 0)) Message.Error("Počet balení musí být zadán.");
                }
                else
                {
                    pocetBaleni = 1;
                }

                using (var instVyr = NrsInstance.GetInstance(1188))
                    {
                        instVyr.Retrieve(vyrd);

                        string vyrStav = instVyr.Master.GetItemString(0, "status", "");
                        // Only an order in status N or J may receive packages; StornovatBaleni
                        // accepts the same two statuses before it cancels an operation report.
                        if (vyrStav != "N" && vyrStav != "J")
                        {
                            Message.ErrorWithContext(1188, 0, vyrd, "Výrobní příkaz musí být ve stavu 'N' nebo 'J'.");
                        }

                        // In single-package mode the order may not already have an open package.
                        // The query looks for a package joined to the order through relation
                        // 24938, the same relation the loop below adds, with stav_zasilky 10.
                        if (!isMultipleBalenis)
                        {
                            sql = @"select top 1 wz.cislo_subjektu 
from lcs.wms_zasilka_22 wz
join lcs.vztahysubjektu vs on vs.cislo_subjektu = wz.cislo_subjektu and vs.cislo_vztahu = 24938
where vs.cislo_vztaz_subjektu = " + Format.ToSql(instVyr.RecordNumber) + @"
and wz.stav_zasilky = 10";
                            if (SqlSelect.GetInt32(sql, 0) > 0)
                            {
                                Message.ErrorWithContext(1188, 0, vyrd, "K výrobnímu příkazu již existuje neuzavřené balení.");
                            }
                        }

                        int product = instVyr.Master.GetItemInt32(0, "source", 0);
                        int sklad = instVyr.Master.GetItemInt32(0, "stock", 0);
                        int sarze = 0;
                        // When stav_sk has no row for this source and stock, the default "A" turns
                        // batch tracking on. Exactly one batch must then be related to the order
                        // through relation 100131; otherwise sarze stays 0 and no batch is
                        // written.
                        if ("A" == SqlSelect.GetString("select sledovat_sarze from lcs.stav_sk where zdroj = " + Format.ToSql(product) + " and sklad = " + Format.ToSql(sklad), "A"))
                        {
                            if (1 != instVyr.MasterRelations.GetRelations(100131, RelationSide.Master, out Int32Array sarzes))
                            {
                                Message.ErrorWithContext(1188, 0, vyrd, "K výrobnímu příkazu není přiřazena právě jedna (ale %0) šarže.", sarzes.Count);
                            }
                            else
                            {
                                sarze = sarzes[0];
                            }
                        }

                        // Collects distinct stock cards from the order structure with
                        // typ_kmen_karta O or V whose doplnkovy_obal is N or missing, because
                        // isnull maps NULL to N.
                        sql = @"select distinct kks.cislo_subjektu
from lcs.product_order_structure pos
join lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = pos.source
left outer join lcs.uda_kmenova_karta_skladu uda on uda.cislo_subjektu = kks.cislo_subjektu
where kks.typ_kmen_karta in ('O', 'V') and isnull(uda.doplnkovy_obal, 'N') = 'N'
and pos.product_order = " + Format.ToSql(vyrd);
                        SqlSelect.GetInt32Array(sql, out Int32Array primObaly);

                        // Zero or several candidates produce only an info or a warning; the
                        // primary packaging is filled only when exactly one card is found.
                        if (primObaly.Count == 0) Message.InfoWithContext(1188, 0, vyrd, "Výrobní příkaz neobsahuje žádné obaly.");
                        else if (primObaly.Count > 1) Message.WarningWithContext(1188, 0, vyrd, "Výrobní příkaz obsahuje více obalů (%0). Primární obal na balení nebude vyplněn.", primObaly.Count);

                        using (var instBal = NrsInstance.GetInstance(22351, 22300))
                        {
                            for (int cnt = 1; cnt <= pocetBaleni; cnt++)
                            {
                                // Reset runs at the start of each pass, so the fields and record
                                // number of the previous package are not carried into the next
                                // one.
                                instBal.Reset();
                                instBal.DataContainer.SetRelation(instBal.Master, 0, "zdroj", product);
                                if (primObaly.Count == 1) instBal.Master.DataContainer.SetRelation(instBal.Master, 0, "primarni_obal", primObaly[0]);
                                if (sarze > 0) instBal.Master.DataContainer.SetRelation(instBal.Master, 0, "sarze", sarze);
                                instBal.Update();

                                // The new record number is read after Update. It is added to the
                                // result set and linked to the order by relation 24938, and in
                                // single mode also by 24937.
                                ResultSet.Add(instBal.RecordNumber);
                                instVyr.MasterRelations.AddRelation(24938, instBal.RecordNumber, RelationSide.Master);
                                if (!isMultipleBalenis)
                                {
                                    instVyr.MasterRelations.AddRelation(24937, instBal.RecordNumber, RelationSide.Master);
                                }
                            }
                        }
                        // Saves the relations added to the order during the loop; it runs once,
                        // after all packages exist.
                        instVyr.Update();

                }

                // SetComplete is reached only when no exception occurred. On an NrsException a
                // nested transaction rethrows to its caller; otherwise the exception is swallowed
                // and End runs without SetComplete having been called.
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                if (DbTransaction.Current.IsNested)
                    throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }
    }

}
