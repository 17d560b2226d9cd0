/*
 * For each selected WMS document, every entry whose uz_id1 relation is still null gets a newly
 * created unique-source record, unless the entry's stock card type is U or S or the stock state
 * row for its warehouse and source has sledovat_uz_id1 set to A. The new record takes the entry's
 * source, its vyrobni_cislo as batch and shipment state 20, and its number is written back into
 * the entry. The document is saved only when it has changes. Each document runs in its own
 * transaction, so a failure leaves earlier documents committed and, outside a nested transaction,
 * the loop goes on with the next one.
 */
using Noris.Repo;
using Noris.Srv;
using System;
using System.Linq;
using System.Text;
using static Noris.Repo.Classes;
using static Noris.Cyvelin.Srv.Globals;

namespace Noris.Cyvelin.Torrador
{
    public class GenerujBaleniProExpediciCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            // Message.Error ends the run here when nothing is selected, so
            // GenerujBaleniProExpedici can assume at least one record.
            if (RecordNumbers.Count < 1)
                Message.Error("Funkce musí být spuštěna nad alespoň jedním záznamem.");
        }

        public void GenerujBaleniProExpedici()
        {
            for (int i = 0; i < RecordNumbers.Count; ++i)
            {
                try
                {
                    // One transaction per document: the new unique-source records and the links to
                    // them in the entries are committed together or not at all.
                    DbTransaction.Current.Begin();

                    int id = RecordNumbers[i];
                    using (INrsInstance wms = NrsInstance.GetInstance(211/*WmsDokladyInst*/))
                    {
                        wms.Retrieve(id);
                        for (int j = 0; j < wms.Entries.RowCount(); ++j)
                        {
                            // An entry that already holds a value is left alone, so running the
                            // function again over the same document does not create a second
                            // record for that entry.
                            if (wms.Entries.IsNull(j, "uz_id1")) //explicitně null, nikoliv 0
                            {
                                int sklad = wms.Entries.GetItemInt32(j, "sklad", 0);
                                int zdroj = wms.Entries.GetItemInt32(j, "zdroj", 0);
                                // Source cards of type U or S never get a unique-source record.
                                string typZdroj = SqlSelect.GetAttributeString(343/*KmenovaKartaSkladuInst*/, zdroj, "typ_kmen_karta", AttributeTypes.Id, "");
                                if (typZdroj != "U" && typZdroj != "S")
                                {
                                    string sql = "select sledovat_uz_id1 from lcs.stav_sk where " +
                                        "sklad = " + Format.ToSql(sklad) +
                                        " and zdroj = " + Format.ToSql(zdroj);
                                    // When no stav_sk row exists for this warehouse and source,
                                    // the default is returned, which is not "A", so a record is
                                    // created.
                                    if (SqlSelect.GetString(sql, "") != "A")
                                    {
                                        using (INrsInstance uz = NrsInstance.GetInstance(22351/*UnikatniZdrojInst*/, 22300/*UnikatniZdrojFirstClassTemplateInst*/))
                                        {
                                            // Reset clears the instance, so the following Update
                                            // inserts a new record instead of changing a previous
                                            // one.
                                            uz.Reset();
                                            uz.DataContainer.SetRelation(uz.Master, 0, "zdroj", zdroj);
                                            uz.DataContainer.SetRelation(uz.Master, 0, "sarze", wms.Entries.GetItemInt32(j, "vyrobni_cislo", 0));
                                            uz.DataContainer.SetItem(uz.Master, 0, "stav_zasilky", 20); //Jde do výroby
                                            uz.Update();
                                            // This change lives only in the WMS instance's data
                                            // and is saved by wms.Update below, inside the same
                                            // transaction as uz.Update.
                                            wms.DataContainer.SetRelation(wms.Entries, j, "uz_id1", uz.RecordNumber); //jen se přiřadí do entries WMS, neulevěluje se
                                        }
                                    }
                                }
                            }
                        }
                        //pokud navazující dojde k chybě (neproběhne commit), je ponechána WMS instance ve stejném stavu jako v DB
                        if(wms.HasChanges)
                            wms.Update();
                    }

                    DbTransaction.Current.SetComplete();


                }
                catch (NrsException exc)
                {
                    // Outside a nested transaction the exception is swallowed; SetComplete was
                    // skipped, so End leaves this document uncommitted and the loop continues.
                    // Inside a nested transaction it is rethrown so the caller sees the failure.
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
