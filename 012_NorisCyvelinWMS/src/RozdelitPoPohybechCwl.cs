/*
 * Splits one warehouse document whose entries reference several distinct movements (pohyb) into
 * one document per movement. Init demands exactly one selected record. RozdelitPoPohybech wraps
 * the work in a transaction and returns the source plus all new record numbers.
 * _RozdelitPoPohybech creates empty header copies with _CopyInstanceMasterOnly and moves each
 * movement's entries to its own document with direct SQL updates. It then recalculates each header
 * and points its movement relation, name, organization and branch at that movement.
 */
using System;
using System.Linq;
using Noris.Srv;
using Noris.Repo;
using Noris.LCS.Warehouse;

namespace Noris.Cyvelin.WMS
{
    class RozdelitPoPohybechCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            // Exactly one record must be selected; zero or several stop with an error.
            if (RecordNumbers.Count != 1)
                Message.Error("GatWMS022008");
        }

        public void RozdelitPoPohybech()
        {
            try
            {
                DbTransaction.Current.Begin();
                Int32Array newRecordNumbers;
                // The out array starts with the source record and gains each new document.
                _RozdelitPoPohybech(RecordNumbers[0], out newRecordNumbers);
                ResultSet.AddRange(newRecordNumbers);
                // SetComplete is reached only when the whole split succeeded; End runs in every
                // case, also after an exception.
                DbTransaction.Current.SetComplete();
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        private void _RozdelitPoPohybech(int zdroj, out Int32Array cil)
        {
            // The source stays in the result even when nothing is split.
            cil = new Int32Array(new int[] { zdroj });
            string sqlQuery = "SELECT distinct pohyb FROM lcs.sk_polozka WHERE pohyb is not null AND cislo_subjektu = " + Format.ToSql(zdroj);
            Int32Array pohyby;
            // Fewer than two distinct movements means there is nothing to split: an info message
            // is shown and only the source is returned.
            if(SqlSelect.GetInt32Array(sqlQuery, out pohyby) < 2) //není co rozdělovat
            {
                Message.InfoWithContext(SqlSelect.GetClassNumber(zdroj), 0, zdroj, "GatWMS022989");
                return;
            }
            int classNumber = SqlSelect.GetClassNumber(zdroj);
            int newInstMaster = 0;
            using (IWhdInst srcInst = (IWhdInst)NrsInstance.GetInstance(classNumber))
            {
                srcInst.Retrieve(zdroj);
                // The first empty copy is made from the source header.
                newInstMaster = _CopyInstanceMasterOnly(srcInst);
            }

            // The last movement stays in the source document, and every earlier one goes to a
            // copy. The copy made before the loop takes the second-to-last movement, and each
            // earlier movement gets a further copy of that copy. Example with 3 movements: i=0
            // goes to a new copy of newInstMaster, i=1 to newInstMaster, i=2 stays in the source.
            for (int i = 0; i < pohyby.Count; i++)
            {
                int destInst = zdroj;
                if (i < pohyby.Count - 1)
                {
                    destInst = newInstMaster;
                    if (i < pohyby.Count - 2)
                    {
                        using (WhdInst otherInst = (WhdInst)NrsInstance.GetInstance(classNumber))
                        {
                            otherInst.Retrieve(newInstMaster);
                            destInst = _CopyInstanceMasterOnly(otherInst);
                        }
                    }
                    // Relation rows of the moved entries are repointed first, while sk_polozka
                    // still holds the source number that this join matches on.
                    sqlQuery = @"UPDATE lcs.objektsubjekt SET cislo_dokladu = " + Format.ToSql(destInst) + @"
FROM lcs.objektsubjekt
JOIN lcs.sk_polozka sp ON lcs.objektsubjekt.cislo_objektu = sp.cislo_objektu and lcs.objektsubjekt.cislo_dokladu = sp.cislo_subjektu
WHERE sp.pohyb = " + Format.ToSql(pohyby[i]) + @" and sp.cislo_subjektu = " + Format.ToSql(zdroj);
                    SqlSelect.ExecuteNonQuery(sqlQuery);

                    // The class's entry UDA table, if it has one, is moved before sk_polozka for
                    // the same reason.
                    string uda = Classes.GetInfo(classNumber).EntriesTableUDA;
                    if(!string.IsNullOrWhiteSpace(uda))
                    {
                        sqlQuery = @"UPDATE " + uda + " SET cislo_subjektu = " + Format.ToSql(destInst) + @"
FROM " + uda + @" uda
JOIN lcs.sk_polozka sp ON uda.cislo_objektu = sp.cislo_objektu
WHERE sp.pohyb = " + Format.ToSql(pohyby[i]) + @" and sp.cislo_subjektu = " + Format.ToSql(zdroj);
                        SqlSelect.ExecuteNonQuery(sqlQuery);
                    }

                    // The entries themselves move last because this changes the cislo_subjektu
                    // that the earlier joins filter on.
                    sqlQuery = @"UPDATE lcs.sk_polozka SET cislo_subjektu = " + Format.ToSql(destInst) + @"
WHERE pohyb = " + Format.ToSql(pohyby[i]) + @" and cislo_subjektu = " + Format.ToSql(zdroj);
                    SqlSelect.ExecuteNonQuery(sqlQuery);

                    cil.Add(destInst);
                }
                // Runs for every destination, including the source, so each header is recalculated
                // from the entries it has left.
                using (WhdInst inst = (WhdInst)NrsInstance.GetInstance(classNumber))
                {
                    inst.Retrieve(destInst);
                    inst.RecalcMasterFromEntries();
                    Int32Array relations;
                    inst.MasterRelations.GetRelations(192, RelationSide.FromTarget, out relations);
                    // Relation 192 is rewritten only when this movement is already among the
                    // document's 192 targets. In that case all of those relations are replaced by
                    // this one, and the name is taken from the movement.
                    if(relations.Contains(pohyby[i])) //musíme přepsat vazbu na WMS pohyb a název
                    {
                        inst.MasterRelations.DeleteRelations(192, RelationSide.FromTarget);
                        inst.MasterRelations.AddRelation(192, pohyby[i], RelationSide.FromTarget);
                        inst.Name = SqlSelect.GetName(pohyby[i]);
                    }

                    // Copies organization and branch from the movement's own sk_hlavicka row onto
                    // the destination header.
                    sqlQuery = @"UPDATE lcs.sk_hlavicka SET organizace = p.organizace, expozitura = p.expozitura
FROM lcs.sk_hlavicka 
JOIN lcs.sk_hlavicka p ON p.cislo_subjektu = " + Format.ToSql(pohyby[i]) + @"
WHERE lcs.sk_hlavicka.cislo_subjektu = " + Format.ToSql(destInst);
                    SqlSelect.ExecuteNonQuery(sqlQuery);
                    inst.Update();
                }
            }
        }

        /// <summary>
        /// Creates a record in the same class and folder, copies the source header into it with
        /// TransformInstance, keeps the name, removes all entries, saves it and returns its number.
        /// </summary>
        private int _CopyInstanceMasterOnly(INrsInstance inst)
        {
            using (IWhdInst destInst = (IWhdInst)NrsInstance.GetInstance(inst.ClassNumber, inst.FolderNumber))
            {
                destInst.Reset();
                StringArray virtualsToTranslate = new StringArray();
                Int32Array dontCopyUdaOfCabinets = new Int32Array();
                inst.TransformInstance(destInst, new TransformInstanceParams(TransformInstanceMode.UsingBlackList, virtualsToTranslate,
                            null, dontCopyUdaOfCabinets, null, null,
                            new TransformRelationParams(TransformRelationOperation.BlackList, TransformRelationType.None, TransformRelationSide.FromSource, false, false, dontCopyUdaOfCabinets, TransformRelationFillType.All),
                            null, new TransformRelationParams(TransformRelationType.None, TransformRelationSide.FromSource)));

                destInst.Name = inst.Name;
                int n = destInst.Entries.RowCount();
                // Entries are deleted from the last index down, so removing one does not shift
                // rows still to be visited.
                for (int i = n - 1; i >= 0; i--)
                    destInst.DeleteEntry(i);

                destInst.Update();
                return destInst.RecordNumber;
            }
        }
    }
}
