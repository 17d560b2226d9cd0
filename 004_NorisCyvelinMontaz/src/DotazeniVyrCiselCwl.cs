/*
 * For each selected warehouse document, this fills in price and serial or batch numbers on every
 * entry row from a linked document of type '2'. Each record gets its own transaction and is loaded
 * into one reused instance. For each row, the code first ensures a relation-22901 link exists and
 * then sets CENA_ZAKLAD from aggregates over the linked document. Where the row's source tracks
 * batches or product numbers, it sets VYROBEK and VYROBNI_CISLO from a matching issue item, or
 * from the linked document's reference when no item matches. The code then flags the document
 * internal, recalculates it and saves it.
 */
using System;
using Noris.Srv;

using Noris.Cyvelin.Montaz;
using Noris.Cyvelin.VD;
using Noris.Cyvelin.Srv;
using Noris.LCS.Warehouse;
using Globals = Noris.Cyvelin.Srv.Globals;
using Noris.LCS.PrimaryVATDocument;

namespace Noris.Cyvelin.Montaz
{
    /// <summary>
    /// Při příjmu zboží (navýšení skladu) dotáhne cenu z výdejky a výrobní
    /// a dodatečná čísla z prvního nalezeného výdejového pohybu s rozpadem komponenty.
    /// </summary>
    public class DotazeniVyrCiselCwl : NrsCowley
    {
        /// <summary>
        /// Refuses an empty selection with message GatMontaz000001 and sizes the progress bar to
        /// the number of selected records, one step per record processed below.
        /// </summary>
        protected override void Init(NrsCowley.InitEventArgs e)
        {
            if (this.RecordNumbers.Count == 0)
                Message.Error("GatMontaz000001");

            this.Progress.Init(0, this.RecordNumbers.Length);
        }

        public void dotazeni_vyr_cisel()
        {
            // One instance of the run's class and folder is created for the whole run and reloaded
            // by Retrieve for each record.
            IWhdInst inst = (IWhdInst) NrsInstance.GetInstance(this.ClassNumber, this.FolderNumber);

            for (int i = 0; i < this.RecordNumbers.Count; ++i)
            {
                try
                {
                    // Progress advances before the transaction begins, so a record that fails
                    // still counts toward the total set in Init.
                    this.Progress.DoProgressRelative(1);
                    // Each record has its own transaction. An NrsException for one record is
                    // swallowed unless the transaction is nested, where it is rethrown, and the
                    // loop goes on to the next record.
                    DbTransaction.Current.Begin();

                    inst.Retrieve(this.RecordNumbers[i]);
                    for (int j = 0; j < inst.Entries.RowCount(); ++j)
                    {
                        // rowid (CISLO_RADKY) only feeds the info messages, while prijem_id, the
                        // row's object number, keys all three queries below.
                        int rowid = inst.Entries.GetItemInt32(j, "CISLO_RADKY");
                        int prijem_id = inst.Entries.GetItemInt32(j, "CISLO_OBJEKTU");
                        int zdroj = inst.Entries.GetItemInt32(j, "ZDROJ");
                        int zdroj_c = SqlSelect.GetClassNumber(zdroj);
                        string s;

                        // Links this row to the header of the type '2' document reached through
                        // the item in pohyb_polozka and its relation 22250. The left join on os2
                        // skips the insert when that link already exists, so a rerun adds no
                        // duplicate. This must run before the queries below, which both join on
                        // relation 22901.
                        s = @"insert into lcs.objektsubjekt (cislo_objektu, cislo_dokladu, cislo_subjektu, cislo_vztahu)
                                select distinct p.cislo_objektu, p.cislo_subjektu, h.cislo_subjektu, 22901
                                from lcs.sk_polozka p
                                   join lcs.sk_polozka o on p.pohyb_polozka = o.cislo_objektu
                                   join lcs.objektsubjekt os on os.cislo_objektu = o.cislo_objektu and os.cislo_vztahu = 22250 
                                   join lcs.sk_hlavicka h on h.cislo_subjektu = os.cislo_subjektu and h.typ = '2' 
                                   left outer join lcs.objektsubjekt os2 on os2.cislo_objektu =p.cislo_objektu and os2.cislo_dokladu = p.cislo_subjektu and os2.cislo_subjektu = h.cislo_subjektu and os2.cislo_vztahu = 22901
                                where os2.cislo_objektu is null and p.cislo_objektu = " + Format.ToSql(prijem_id);

                        SqlSelect.ExecuteNonQuery(s);

                        // Without GROUP BY, this aggregate query always returns exactly one row,
                        // whose columns are NULL when nothing matches. vydejka_prace sums
                        // pocet_jednotka only over items whose source has a stock card of type
                        // 'S': items of 2 (with such a card) and 5 (without) give 2.
                        s = @"select max(hl.reference_subjektu) vydejka_refer, 
                                sum(pol.pocet_jednotka * (case when isnull(k.cislo_subjektu,0)=0 then 0 else 1 end)) vydejka_prace, 
                                max(hl.cena_evid_celkem) vydejka_cena 
                                from lcs.sk_hlavicka hl 
                                join lcs.objektsubjekt os on os.cislo_subjektu = hl.cislo_subjektu and os.cislo_vztahu = 22901 
                                join lcs.sk_polozka prij on prij.cislo_objektu = os.cislo_objektu
                                left outer join lcs.sk_polozka pol on pol.cislo_subjektu=hl.cislo_subjektu
                                left join lcs.kmenova_karta_skladu k on k.cislo_subjektu= pol.zdroj and k.typ_kmen_karta ='S' 
                                where prij.cislo_objektu =" + Format.ToSql(prijem_id);
                        Datastore ds = VD.VD.SqlSelect_CreateDatastore(s);

                        ds.Retrieve();
                        // CENA_ZAKLAD becomes the highest cena_evid_celkem plus that sum, with 0
                        // as the fallback for each; for example, 1500 and 2 give 1502. ZAMEK_CENY
                        // "A" is set alongside it.
                        inst.DataContainer.SetItem(inst.Entries, j, "CENA_ZAKLAD",
                            ds.GetItemDecimal(0, "VYDEJKA_CENA", 0) + ds.GetItemDecimal(0, "VYDEJKA_PRACE", 0)
                            );
                        inst.DataContainer.SetItem(inst.Entries, j, "ZAMEK_CENY", "A");

                        // ref_demontaz starts as the linked document's reference, and the branch
                        // that finds issue items overwrites it.
                        string ref_demontaz = ds.GetItemString(0, "VYDEJKA_REFER", "");
                        // Each flag compares against one exact value: sarze and vyrobek are true
                        // for any attribute value other than "N", and od_dodavatele for any value
                        // other than "A", so an empty value counts as true.
                        bool sarze = (SqlSelect.GetAttributeString(zdroj_c, zdroj, "SLEDOVAT_SARZE") != "N");
                        bool vyrobek = (SqlSelect.GetAttributeString(zdroj_c, zdroj, "SLEDOVAT_VYROBEK") != "N");
                        bool od_dodavatele = (SqlSelect.GetAttributeString(zdroj_c, zdroj, "VYROBNI_CISLO_OD_DODAVATELE") != "A");
                        if (vyrobek || sarze)
                        {
                            // Finds issue items in the linked document whose source appears in the
                            // breakdown of this row's source with 'M' in identifikace_casti. They
                            // are ordered by row number, so id[0] is the first such item.
                            s = @"select vyd.cislo_objektu from lcs.sk_polozka vyd 
                                join lcs.objektsubjekt os on os.cislo_subjektu = vyd.cislo_subjektu and os.cislo_vztahu = 22901 
                                join lcs.sk_polozka prij on prij.cislo_objektu = os.cislo_objektu
                                join lcs.kmenova_karta_polozka rozpad on rozpad.cislo_subjektu = prij.zdroj 
                                and rozpad.zdroj = vyd.zdroj and charindex('M',rozpad.identifikace_casti)>0
                                where prij.cislo_objektu = " + Format.ToSql(prijem_id) + " order by vyd.cislo_radky";

                            Int32Array id = null;
                            int r = SqlSelect.GetInt32Array(s, ref id);

                            // With no matching issue item, numbers are created from the linked
                            // document's reference only when od_dodavatele is true; otherwise the
                            // row's relations stay as they were.
                            if (r == 0)
                            {
                                if (od_dodavatele)
                                {
                                    if (vyrobek)
                                    {
                                        int serial2;
                                        bool unused;
                                        // "V" is passed for the VYROBEK relation and "S" for
                                        // VYROBNI_CISLO, both with the same reference text and
                                        // this row's own source.
                                        serial2 = Globals.GetSerialNumber(ref_demontaz, zdroj, "V", true, out unused);
                                        inst.DataContainer.SetRelation(inst.Entries, j, "VYROBEK", serial2);
                                    }
                                    if (sarze)
                                    {
                                        int serial;
                                        bool unused;
                                        serial = Globals.GetSerialNumber(ref_demontaz, zdroj, "S", true, out unused);
                                        inst.DataContainer.SetRelation(inst.Entries, j, "VYROBNI_CISLO", serial);
                                    }
                                }

                            }
                            else
                            {
                                // With several matches only id[0] is used, and message
                                // GatMontaz000003 names the row.
                                if (r > 1)
                                    Message.Info("GatMontaz000003", rowid);


                                if (vyrobek)
                                {
                                    // Reads VYROBEK of the first issue item in class 211. A value
                                    // of 0 means none, so GatMontaz000004 is shown and the row's
                                    // relation is left unchanged.
                                    int serial = SqlSelect.GetAttributeInt32(211, id[0], "VYROBEK",true);
                                    if (serial == 0)
                                        Message.Info("GatMontaz000004", rowid);
                                    else
                                    {
                                        int serial2;
                                        bool unused;

                                        // The found number's reference is reused to get a number
                                        // with that reference for this row's own source, so the
                                        // receipt row and the issue item share the reference text.
                                        ref_demontaz = SqlSelect.GetReference(serial);
                                        serial2 = Globals.GetSerialNumber(ref_demontaz, zdroj, "V", true, out unused);
                                        inst.DataContainer.SetRelation(inst.Entries, j, "VYROBEK", serial2);
                                    }
                                }
                                if (sarze)
                                {
                                    // Repeats the same steps for VYROBNI_CISLO with "S";
                                    // ref_demontaz is overwritten again, independently of the
                                    // VYROBEK pass.
                                    int serial = SqlSelect.GetAttributeInt32(211, id[0], "VYROBNI_CISLO",true);
                                    if (serial == 0)
                                        Message.Info("GatMontaz000004", rowid);
                                    else
                                    {
                                        int serial2;
                                        bool unused;

                                        ref_demontaz = SqlSelect.GetReference(serial);
                                        serial2 = Globals.GetSerialNumber(ref_demontaz, zdroj, "S", true, out unused);
                                        inst.DataContainer.SetRelation(inst.Entries, j, "VYROBNI_CISLO", serial2);
                                    }
                                }
                            }
                        }

                    }

                    // Runs once after all rows. The record number enters the result set only after
                    // SetComplete, so records that failed are left out.
                    inst.Master.SetItem<string>(0, "interni_doklad", "A");
                    inst.RecalcDocument();
                    inst.Update();
                    DbTransaction.Current.SetComplete();
                    this.ResultSet.Add(inst.RecordNumber);
                }
                catch (NrsException)
                {
                    if (DbTransaction.Current.IsNested)
                        throw;
                }
                finally
                {
                    // End runs whether or not the record completed, closing the transaction opened
                    // for it.
                    DbTransaction.Current.End();
                }


            }
        }
    }
}
