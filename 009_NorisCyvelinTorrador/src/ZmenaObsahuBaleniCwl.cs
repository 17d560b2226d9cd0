/*
 * Changes the stock card of selected records to the target card given in the parameters. Init
 * requires at least one selected record, and CheckParams requires a non-zero
 * cilova_kkzm_pro_prevod. In one transaction, ZmenaObsahuBaleni uses _DohledejRozpad to find each
 * record's single stav_sk_rozpad row and checks that every record sits in the same warehouse. It
 * builds a class 211 document with one entry per record, saves it and runs its "realizuj"
 * function. It then runs "nav_prj_se_zamenou_karet" on that document's items and takes the class
 * 210 document it returns. It rewrites that document's positions, batches and uz_id1 records to
 * the target card, saves it, runs "realizuj" on it and returns it in ResultSet.
 */
namespace Noris.Cyvelin.Torrador
{
    using Noris.Cyvelin.Srv;
    using static Noris.Repo.Classes;
    using Noris.Srv;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;


    /// <summary>
	/// Class ZmenaObsahuBaleniCwl.
	/// </summary>
    public class ZmenaObsahuBaleniCwl : NrsCowley
    {
        /// <summary>
        /// Rejects a run with no selected records.
        /// </summary>
        protected override void Init(InitEventArgs e)
        {
            if (RecordNumbers.Count < 1)
            {
                Message.Error("Funkce musí být spuštěna nad alespoň jedním záznamem.");
            }
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            // Reads row 0 of the parameters. Zero means the target card was not filled in.
            if (Params.GetItemInt32(0, "cilova_kkzm_pro_prevod", 0) == 0)
            {
                Message.Error("Cílová KKZM pro převod musí být zadána.");
            }
        }

        public void ZmenaObsahuBaleni()
        {
            try
            {
                DbTransaction.Current.Begin();

                // The target card is read and checked again here, so the method stays guarded even
                // when it runs without CheckParams.
                int kartaSkladuPro = Params.GetItemInt32(0, "cilova_kkzm_pro_prevod", 0);

                if (kartaSkladuPro == 0)
                {
                    Message.Error("Cílová KKZM pro převod musí být zadána.");
                }

                // Dohledáme detaily rozpadu balení
                int sklad;
                int zdroj;
                Noris.LCS.Warehouse.StavSkRozpadSrv.Rozpad rozpad1;
                decimal pocetStav;
                // The first selected record fixes the reference warehouse. Its other out values
                // are overwritten inside the loop.
                rozpad1 = _DohledejRozpad(RecordNumbers[0], out sklad, out zdroj, out pocetStav);
                // The warehouse-specific stav_sk setting wins over the card's own sledovat_sarze
                // through isnull. When no row is found, the default "N" applies.
                string sql = @"select isnull(ss.sledovat_sarze, kks.sledovat_sarze)
from lcs.kmenova_karta_skladu kks
left outer join lcs.stav_sk ss on ss.zdroj = kks.cislo_subjektu and ss.sklad = " + Format.ToSql(sklad) + @"
where kks.cislo_subjektu = " + Format.ToSql(kartaSkladuPro);
                // Only "A" turns on batch tracking.
                bool sledovatSarze = "A" == SqlSelect.GetString(sql, "N");

                // The issue folder comes from the warehouse's por_vydejek_zamena_karet attribute.
                // Zero means it is not configured.
                int poradac = SqlSelect.GetAttributeInt32(151, sklad, "por_vydejek_zamena_karet", AttributeTypes.atEx, 0);
                if (poradac == 0)
                {
                    Message.ErrorWithContext(151, 0, sklad, "Sklad '%0' nemá zadán výchozí Pořadač výdejek-záměna karet.", SqlSelect.GetReference(sklad));
                }

                // Vytvoříme výdejku se zadaným pořadačem
                using (var whdInst = (Noris.LCS.Warehouse.WhdInst)NrsInstance.GetInstance(211, poradac))
                {
                    // Reset sets the folder defaults first. The warehouse is overwritten only when
                    // the default differs from the reference warehouse.
                    whdInst.Reset();
                    if (sklad != whdInst.Master.GetItemInt32(0, "sklad", 0))
                        whdInst.DataContainer.SetRelation(whdInst.Master, 0, "sklad", sklad);

                    // The loop starts at index 0 again, so the first record goes through the same
                    // checks as the others.
                    for (var i = 0; i < RecordNumbers.Count; i++)
                    {
                        // Pro každé ID balení dohledáme jeho stav na rozpadu
                        int sklad1;
                        int zdroj1;
                        decimal pocetStav1;
                        rozpad1 = _DohledejRozpad(RecordNumbers[i], out sklad1, out zdroj1, out pocetStav1);

                        if (sklad1 != sklad)
                        {
                            Message.Error("Vybraná balení se nachází na různých skladech.");
                        }

                        // The zdroj stored on the record itself must equal the zdroj of its rozpad
                        // row.
                        if (SqlSelect.GetAttributeInt32(22351, RecordNumbers[i], "zdroj", AttributeTypes.atEx, 0) != zdroj1)
                        {
                            Message.ErrorWithContext(22351, 0, RecordNumbers[i], "Zdroj na balení se liší od zdroje na jeho rozpadu.", SqlSelect.GetReference(RecordNumbers[i]));
                        }

                        // A record already on the target card is refused.
                        if (zdroj1 == kartaSkladuPro)
                        {
                            Message.ErrorWithContext(22351, 0, RecordNumbers[i], "Zdrojová a cílová KKZM musí být odlišné.", SqlSelect.GetReference(RecordNumbers[i]));
                        }
                        // When the target tracks batches, the rozpad must carry a batch. A null
                        // Sarze counts as 0.
                        if (sledovatSarze && rozpad1.Sarze.GetValueOrDefault() == 0)
                        {
                            Message.ErrorWithContext(22351, 0, RecordNumbers[i], "Zdroj na balení '%0' nesleduje šarže, ale cílová KKZM ano.", SqlSelect.GetReference(RecordNumbers[i]));
                        }

                        // Ve výdejce přidáme novou položku a naplníme ji daty z rozpadu stavu
                        int item = whdInst.NewEntry();
                        // zdroj is set before NaplnDoPolozky fills the rest of the entry from the
                        // rozpad.
                        whdInst.DataContainer.SetRelation(whdInst.Entries, item, "zdroj", zdroj1);
                        rozpad1.NaplnDoPolozky(whdInst, item);

                        // Nastavíme množství ze stavu balení a upravíme zdroj na novou KKZM
                        whdInst.ChangeQuantityWithoutChangingUnitPrice(item, pocetStav1);
                        // The quantity is set from pocetStav while keeping the unit price.
                        // Relation 103179 on the entry then points to the target card.
                        whdInst.DataContainer.AddDynamicEntryRelation(103179, kartaSkladuPro, item);
                    }

                    // Recalculates before Update so the document totals match the changed
                    // quantities.
                    whdInst.RecalcDocument();
                    whdInst.Update();

                    // Zrealizuj, čímž se stav přesune z rozpadu na pozici v toku
                    using (INrsCowley realizuj = NrsCowley.GetCowley(whdInst.ClassNumber, "realizuj", whdInst.FolderNumber, true))
                    {
                        // Runs "realizuj" on the saved document with this function as parent,
                        // after marking its parameters as valid.
                        realizuj.Initialize(whdInst.RecordNumber, this);
                        realizuj.ParamsOK = true;
                        realizuj.Run();
                    }

                    // nav_prj_se_zamenou_karet
                    using (INrsCowley nav_prj_se_zamenou_karet = NrsCowley.GetCowley(whdInst.ClassNumber, "nav_prj_se_zamenou_karet", whdInst.FolderNumber, true))
                    {
                        Int32Array result;
                        // Collects cislo_objektu of every item of the saved document. RecordNumber
                        // is set by the Update above.
                        SqlSelect.GetInt32Array("select cislo_objektu from lcs.sk_polozka where cislo_subjektu =" + Format.ToSql(whdInst.RecordNumber),
                            out result);

                        nav_prj_se_zamenou_karet.Initialize(result, this);
                        nav_prj_se_zamenou_karet.ParamsOK = true;
                        nav_prj_se_zamenou_karet.Run();

                        // Only the first entry of the function's ResultSet is used, as the class
                        // 210 document.
                        int prepravkaZamena = nav_prj_se_zamenou_karet.ResultSet[0];

                        // Maps each source batch to its batch on the target card. Rows that share
                        // a source batch reuse the same target batch, so one is created at most
                        // once per run.
                        Dictionary<int, int> novaSarzeMapa = new Dictionary<int, int>();
                        // projdeme položky
                        using (INrsInstance prepravkaZamenaInst = NrsInstance.GetInstance(210))
                        {
                            prepravkaZamenaInst.Retrieve(prepravkaZamena);
                            for (int row = 0; row < prepravkaZamenaInst.Entries.RowCount(); row++)
                            {
                                // podklad_polozka points at an sk_polozka row, from which the
                                // position and batch are read.
                                int podkladPolozka = prepravkaZamenaInst.Entries.GetItemInt32(row, "podklad_polozka", 0);
                                sql = @"select vyrobni_cislo, umisteni from lcs.sk_polozka where cislo_objektu = " + Format.ToSql(podkladPolozka);

                                Datastore dsPodkladPolozka = SqlSelect.RetrieveDatastore(sql);
                                if (dsPodkladPolozka.RowCount() == 0)
                                {
                                    Message.Error("Nepodařilo dohledat podkladovou položku.");
                                }

                                int pozice = dsPodkladPolozka.GetItemInt32(0, "umisteni", 0);

                                // The position is copied only when the source has one and it
                                // differs from the entry's current position.
                                if (pozice != 0 && pozice != prepravkaZamenaInst.Entries.GetItemInt32(row, "umisteni", 0))
                                {
                                    prepravkaZamenaInst.DataContainer.SetRelation(prepravkaZamenaInst.Entries, row, "umisteni", pozice);
                                }

                                // Stays 0 when the target does not track batches, so the entry and
                                // the uz_id1 record are set to batch 0.
                                int sarzeZamena = 0;
                                if (sledovatSarze)
                                {
                                    int sarze = dsPodkladPolozka.GetItemInt32(0, "vyrobni_cislo", 0);

                                    if (sarze == 0)
                                    {
                                        Message.Error("Na podkladové položce se nepodařilo dohledat šarži.");
                                    }

                                    if (!novaSarzeMapa.ContainsKey(sarze))
                                    {
                                        // nejdřív zkusíme dohledat, jestli už uz šarže existuje
                                        sql = @"select top 1 vs.cislo_vztaz_subjektu 
from lcs.vztahysubjektu vs
join lcs.vyrobni_cislo vc on vc.cislo_subjektu = vs.cislo_vztaz_subjektu
where vs.cislo_vztahu = 100402
and vs.cislo_subjektu = " + Format.ToSql(sarze) + @"
and vc.zdroj = " + Format.ToSql(kartaSkladuPro);
                                        int novaSarze = SqlSelect.GetInt32(sql, 0);
                                        if (novaSarze != 0)
                                        {
                                            novaSarzeMapa.Add(sarze, novaSarze);
                                        }
                                        else
                                        {
                                            // pokud by neexistovala, tak vytvoříme novou                                    
                                            using (INrsInstance vycisloInst = NrsInstance.GetInstance(161))
                                            {
                                                // The new batch is a copy of the source batch moved
                                                // to the target card. Relation 100402 ties it to the
                                                // source, which is the same link the lookup above
                                                // searches, so later runs find it.
                                                vycisloInst.Duplicate(sarze);
                                                vycisloInst.DataContainer.SetRelation(vycisloInst.Master, 0, "zdroj", kartaSkladuPro);
                                                vycisloInst.MasterRelations.AddRelation(100402, sarze, RelationSide.rsRight);
                                                vycisloInst.Update();
                                                novaSarzeMapa.Add(sarze, vycisloInst.RecordNumber);
                                            }
                                        }
                                    }

                                    sarzeZamena = novaSarzeMapa[sarze];
                                }


                                // The uz_id1 record is moved to the target card and batch, then
                                // written back to the entry together with the batch.
                                int uidPolotovar = prepravkaZamenaInst.Entries.GetItemInt32(row, "uz_id1", 0);
                                using (INrsInstance uidPolotovarInst = NrsInstance.GetInstance(22351))
                                {
                                    uidPolotovarInst.Retrieve(uidPolotovar);
                                    uidPolotovarInst.DataContainer.SetRelation(uidPolotovarInst.Master, 0, "zdroj", kartaSkladuPro);
                                    uidPolotovarInst.DataContainer.SetRelation(uidPolotovarInst.Master, 0, "sarze", sarzeZamena);
                                    uidPolotovarInst.Update();
                                }

                                prepravkaZamenaInst.DataContainer.SetRelation(prepravkaZamenaInst.Entries, row, "vyrobni_cislo", sarzeZamena);
                                prepravkaZamenaInst.DataContainer.SetRelation(prepravkaZamenaInst.Entries, row, "uz_id1", uidPolotovar);
                            }
                            // Saves all entry changes at once, before "realizuj" runs on this
                            // document.
                            prepravkaZamenaInst.Update();
                        }


                        // Zrealizuj prepravku záměny, čímž odešle UID
                        using (INrsCowley realizuj = NrsCowley.GetCowley(210, "realizuj", SqlSelect.GetFolderNumber(prepravkaZamena), true))
                        {
                            // Runs "realizuj" on the class 210 document in its own folder.
                            realizuj.Initialize(prepravkaZamena, this);
                            realizuj.ParamsOK = true;
                            realizuj.Run();
                        }

                        // Returns the class 210 document as the function's result.
                        ResultSet.Add(prepravkaZamena);
                    }
                }

                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // A nested transaction rethrows. At top level the exception is absorbed, and End
                // then runs without SetComplete.
                if (DbTransaction.Current.IsNested)
                    throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Reads the single stav_sk_rozpad row with positive pocet_stav for this uz_id1. It returns
        /// the rozpad and passes out its sklad, zdroj and pocet_stav.
        /// </summary>
        private Noris.LCS.Warehouse.StavSkRozpadSrv.Rozpad _DohledejRozpad(int baleni, out int sklad, out int zdroj, out decimal pocetStav)
        {
            const string rozpadSql = @"select r.cislo_nonsubjektu rozpad, r.sklad, r.zdroj, r.pocet_stav
from lcs.stav_sk_rozpad r
where r.pocet_stav > 0 
and r.uz_id1 = ";
            string sql = rozpadSql + Format.ToSql(baleni);
            Datastore dsRozpad = SqlSelect.RetrieveDatastore(sql);

            // Mělo by to být jeho stav, co tady je pro ID balení (ne třeba stav bedýnek)
            if (dsRozpad.RowCount() == 0)
            {
                // Zero rows means the record holds no stock of its own on a rozpad.
                Message.ErrorWithContext(22351, 0, baleni, "Balení '%0' není stavem.", SqlSelect.GetReference(baleni));
            }
            if (dsRozpad.RowCount() > 1)
            {
                // More than one row is ambiguous, so it is refused as well.
                Message.ErrorWithContext(22351, 0, baleni, "Balení '%0' je stavem na více rozpadech.", SqlSelect.GetReference(baleni));
            }

            // Pokud vrátí stav, tak jeho detaily si uložíme
            var rozpad = new Noris.LCS.Warehouse.StavSkRozpadSrv.Rozpad(dsRozpad.GetItemInt32(0, "rozpad"));
            // All values are taken from row 0, the only row left after the checks above.
            sklad = dsRozpad.GetItemInt32(0, "sklad");
            zdroj = dsRozpad.GetItemInt32(0, "zdroj");
            pocetStav = dsRozpad.GetItemDecimal(0, "pocet_stav");
            return rozpad;
        }
    }
}
