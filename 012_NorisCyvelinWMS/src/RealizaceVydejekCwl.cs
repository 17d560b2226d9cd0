using Noris.LCS.Warehouse;
using Noris.Srv;
using System;
using System.Collections.Generic;

namespace Noris.Cyvelin.WMS
{
    class RealizaceVydejekCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            // An empty selection is rejected already at init, before any SQL runs with an empty IN
            // list.
            if (RecordNumbers.Count < 1) Message.Error("GatWMS022290"); //Nebyl zadán žádný doklad k realizaci
        }

        /// <summary>
        /// Realizace výdejek
        /// </summary>
        public void RealizaceVydejek()
        {
            try
            {
                DbTransaction.Current.Begin();

                // The input record numbers are packagings. Here they become the distinct issue
                // slips that have items in them.
                string sql =
                        @"SELECT DISTINCT sp.cislo_subjektu 
FROM lcs.sk_polozka_baleni_22 sp 
WHERE sp.baleni in (" + Format.ToSql(RecordNumbers) + ")";
                Int32Array vydejky;
                SqlSelect.GetInt32Array(sql, out vydejky);

                // Setting the flag is the only way past the rule below. Unprocessed items in other
                // packagings otherwise block the whole run.
                bool odsunoutNeexpedovanePol = Params.GetItemString(0, "odsunout_neexpedovane_polozky", Flag.NO) == Flag.YES;
                // Neprovádí se kontrola, že na balení jsou pouze položky z jedné karty. Ale kvůli realizaci nevadí.
                sql = @"SELECT DISTINCT sp.cislo_subjektu 
FROM lcs.sk_polozka_baleni_22 sp 
WHERE (sp.baleni not in (" + Format.ToSql(RecordNumbers) + @") or sp.baleni is null)
AND sp.stav = '0'
AND sp.cislo_subjektu in (" + Format.ToSql(vydejky) + ")";
                Int32Array vydejkyOdsun;
                SqlSelect.GetInt32Array(sql, out vydejkyOdsun);

                if (vydejkyOdsun.Count > 0)
                {
                    if (odsunoutNeexpedovanePol)
                    {
                        foreach (var vydejka in vydejkyOdsun)
                        {
                            sql = @"SELECT DISTINCT sp.cislo_objektu
FROM lcs.sk_polozka_baleni_22 sp 
WHERE (sp.baleni not in (" + Format.ToSql(RecordNumbers) + @") or sp.baleni is null)
AND sp.stav = '0'
AND sp.cislo_subjektu = " + Format.ToSql(vydejka);

                            Int32Array neexpedovanePolozky;
                            SqlSelect.GetInt32Array(sql, out neexpedovanePolozky);
                            int novaVydejka = _OdsunoutNeexpedovanePolozkySingle(vydejka, neexpedovanePolozky);

                            // Finds items whose summary item is not in the same document. Both the
                            // split source and the new document must have none, or the run stops.
                            sql = "select top 1 p1.zdroj from lcs.sk_polozka p1 "
                                + "left outer join lcs.sk_polozka p2 on p2.cislo_subjektu = p1.cislo_subjektu and p2.cislo_objektu = p1.souhrn_polozka "
                                + "where p2.cislo_objektu is null and p1.souhrn_polozka is not null and p1.cislo_subjektu =";

                            int karta = SqlSelect.GetInt32(sql + Format.ToSql(vydejka));
                            if (karta > 0)
                                Message.ErrorWithContext(343, 0, karta, "GatWMS022426"); //Vstupní doklad nelze rozdělit, protože v něm existuje položka bez položky s výpise DPH (" + SqlSelect.GetReference(karta) + ")

                            karta = SqlSelect.GetInt32(sql + Format.ToSql(novaVydejka));
                            if (karta > 0)
                                Message.ErrorWithContext(343, 0, karta, "GatWMS022426"); //Vstupní doklad nelze rozdělit, protože v něm existuje položka bez položky s výpise DPH (" + SqlSelect.GetReference(karta) + ")
                            
                        }
                    }
                    else
                    {
                        Message.Error("GatWMS022985");//Nelze realizovat doklady z WMS, protože existují rozpracované položky v jiném expedičním balení, než je WMS zásilka u těchto dokladů
                    }
                }


                // Only slips still in state '0' are realised. Those already realised are skipped
                // without an error.
                sql = @"select cislo_subjektu from lcs.sk_hlavicka where stav = '0' and cislo_subjektu in (" + Format.ToSql(vydejky) + ")";
                Int32Array proRealizaci;
                SqlSelect.GetInt32Array(sql, out proRealizaci);

                if (proRealizaci.Count > 0)
                {
                    // All slips are realised with the folder of the first one.
                    using (INrsCowley realizace = NrsCowley.GetCowley(211, "realizuj", SqlSelect.GetFolderNumber(proRealizaci[0])))
                    {
                        realizace.UserData.Add("WMS", true); //fléčko pro WMS, v standardu je nepoužito 
                        realizace.Initialize(proRealizaci, this);
                        realizace.ParamsOK = true;
                        realizace.Run();
                        ResultSet.AddRange(proRealizaci);
                    }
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
        /// Odsunutí neexpedovaných položek.
        /// </summary>
        private int _OdsunoutNeexpedovanePolozkySingle(int vydejka, Int32Array neexpedovanePolozky)
        {
            int newDocNumber = 0;
            int class25000 = SqlSelect.GetClassNumber(vydejka);
            int folder25000 = SqlSelect.GetFolderNumber(vydejka);

            using (IWhdInst docSource = (IWhdInst)NrsInstance.GetInstance(class25000))
            {
                docSource.Retrieve(vydejka);

                if (docSource.Master.GetItemString(0, "realizovano") == Flag.YES)
                    Message.ErrorWithContext(docSource.ClassNumber, docSource.FolderNumber, docSource.RecordNumber, @"Výdejka již byla zrealizována");

                using (IWhdInst docTarget = (IWhdInst)NrsInstance.GetInstance(class25000, folder25000))
                {
                    docTarget.Reset();
                    // The target starts as a full copy of the source, so entry indexes match row
                    // for row. The delete loop depends on that.
                    _CopyDocument(docSource, docTarget);

                    int cnt = docTarget.Entries.RowCount();

                    // Smaže neexpedované položky pro nový doklad
                    for (int i = cnt - 1; i >= 0; i--)
                    {
                        // protože iterujeme od poslední položky ke první, 
                        // nestane se, že by došlo k odstranění položky s podřízenými položkami
                        // dříve, než se na podřízené položky dostane algoritmus

                        if (neexpedovanePolozky.Contains(docSource.Entries.GetItemInt32(i, "cislo_objektu")))
                        {
                            docSource.EntriesRelations.DeleteRelations(22432, i); // vztah, který se vymaže možná nebude potřeba
                            docSource.DeleteEntry(i);
                        }
                        else
                        {
                            docTarget.EntriesRelations.DeleteRelations(22432, i);// vztah, který se vymaže možná nebude potřeba
                            docTarget.DeleteEntry(i);
                        }
                    }

                    docTarget.RecalcMasterFromEntries();
                    docTarget.Update();
                    newDocNumber = docTarget.RecordNumber;

                    docSource.RecalcMasterFromEntries();
                    // The source is linked to the new document through its "nedoresene" relation,
                    // but only if the class defines one.
                    int nedoresene = Noris.Repo.Relations.GetNumber(class25000, "nedoresene", RelationSide.Right);
                    if (nedoresene > 0)
                        docSource.MasterRelations.AddRelation(nedoresene, docTarget.RecordNumber, RelationSide.Right);
                    docSource.Update(); // update 2x protože při update vzniklý required vztah 'nedoresene', se zobrazí i v datech a není možné
                    docSource.Update();
                    Message.WarningWithContext(docSource.ClassNumber, docSource.FolderNumber, docSource.RecordNumber,
                            "GatWMS022425", docSource.Reference); // Z dokladu '%0' byly odsunuty neexpedované položky do nového dokladu
                }
            }

            return newDocNumber;
        }


        private void _CopyDocument(IWhdInst sourceInst, IWhdInst targetInst)
        {
            // Status and realisation flags are overwritten on the target, so the copy does not
            // take over the source's state.
            StringArray mixedList = new StringArray(new string[] { "stav", "realizovano" });
            Int32Array shortenedEntries = new Int32Array(new int[] { 5063, 5064 });
            
            sourceInst.TransformInstance(
                    (NrsInstance)targetInst,
                    new TransformInstanceParams(
                    TransformInstanceMode.Overwrite,
                    mixedList,
                    null,
                    shortenedEntries,
                    null,
                    null,
                    new TransformRelationParams(
                    TransformRelationOperation.SelectCondition,      // nastavení do jedné značky podřízených
                    TransformRelationType.Undefined,                     // všechny vztahy z daného propoje
                    TransformRelationSide.CurrentSide,                   // kopie ostatních vztahů mastera i podřízených
                    false,                                               // nekopíruj objektoje instance
                    false,                                               // nekopíruj objektsubjekt instance
                    shortenedEntries,
                    TransformRelationFillType.TargetOver),               // přepsat stejné vztahy
                    null,                                                // není potřeba
                    new TransformRelationParams(                         // kopie vztahů podřízených
                    TransformRelationType.Undefined,                     // všechny vztahy z daného propoje
                    TransformRelationSide.CurrentSide))                  // kopie ostatních vztahů mastera i podřízených
                );

            targetInst.Name = sourceInst.Name;
        }
    }
}
