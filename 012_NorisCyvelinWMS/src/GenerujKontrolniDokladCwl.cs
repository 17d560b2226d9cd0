/*
 * Builds one WMS document of class 22264 in folder 22163 from the selected sk_polozka records,
 * with one item per source (zdroj). It uses the single WMS function whose standard function is
 * 22120. Unless that function's parameter brat_vsechny_sklady is "A", the records must share one
 * warehouse, and no document in state 'Z' may exist for that warehouse and function. In one
 * transaction the document is created, the records are grouped by source, and _NaplnWmsDoklad adds
 * an item per group. The document number reaches the callback through the KeyValueList.
 */
using Noris.Srv;

using System.Data;
using System.Linq;

using Noris.LCS.Base;
using Noris.LCS.PrimaryVATDocument;

namespace Noris.Cyvelin.WMS
{
    class GenerujKontrolniDokladCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {
            // At least one selected record is required, otherwise GatWMS022087 is reported.
            if (RecordNumbers.Count < 1)
                Message.Error("GatWMS022087");
        }
        public void GenerujKontrolniDoklad()
        {
            KeyValueList kvl = new KeyValueList(true);
            string sql = "select cislo_subjektu from lcs.wms_funkce_22 where standardni_funkce = 22120";
            Int32Array fceNumbers;
            // Exactly one function row must match; zero or several report GatWMS023330.
            if (SqlSelect.GetInt32Array(sql, out fceNumbers) != 1)
                Message.Error("GatWMS023330");
            bool brat_vsechny_sklady = WmsFunkceInst.GetParametr(fceNumbers[0], "brat_vsechny_sklady", "N") == "A";
            // DISTINCT with ORDER BY makes arrSklad[0] the lowest warehouse number, which is the
            // one used when several warehouses are allowed.
            sql = "SELECT DISTINCT p.sklad" +
                    "\r\nFROM lcs.sk_polozka p" +
                    "\r\nWHERE p.cislo_subjektu in (" + Format.ToSql(RecordNumbers) + ")" +
                    "\r\nORDER BY p.sklad";
            int rows;
            Int32Array arrSklad;
            rows = SqlSelect.GetInt32Array(sql, out arrSklad);
            if (!brat_vsechny_sklady)
            {
                // Example: items in warehouses 5 and 7 give rows = 2 and report GatWMS023331.
                if (rows != 1)
                    Message.Error("GatWMS023331");
                sql = "SELECT TOP 1 cislo_nonsubjektu FROM lcs.wms_doklad_22 where stav = 'Z' and sklad = " + Format.ToSql(arrSklad[0]) + " and wms_funkce = " + Format.ToSql(fceNumbers[0]);
                // A positive number means a document in state 'Z' already exists for this
                // warehouse and function.
                int check = SqlSelect.GetInt32(sql);
                if (check > 0)
                    Message.Error("GatWMS023332", SqlSelect.GetReference(arrSklad[0]));
            }

            try
            {
                DbTransaction.Current.Begin();
                //Vytvořím WMS doklad 
                using (INrsInstance dokladInst = NrsInstance.GetInstance(22264, 22163))
                {
                    dokladInst.Reset();
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "wms_funkce", fceNumbers[0]);
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "operator", gCache.UserNumber);
                    dokladInst.DataContainer.SetRelation(dokladInst.Master, 0, "sklad", arrSklad[0]);
                    // Links all selected records to the document through relation 23008 on the
                    // left side.
                    dokladInst.MasterRelations.AddRelations(23008, RecordNumbers, RelationSide.Left);
                    dokladInst.Update();

                    // The result set class is set before the document number is added, so the
                    // result lists class 22264 records.
                    ResultSetClass = 22264;
                    ResultSet.Add(dokladInst.RecordNumber);
                    kvl.Add("wms_doklad", dokladInst.RecordNumber);
                }
                //Udělám seskupení dat dle zdroje SZ
                sql = @"SELECT p.cislo_subjektu, p.cislo_objektu, p.zdroj, p.pocet
FROM lcs.sk_polozka p
WHERE p.cislo_subjektu in (" + Format.ToSql(RecordNumbers) + @")";
                Datastore ds = SqlSelect.RetrieveDatastore(sql);
                // The visitor is given 'zdroj' and 'cislo_objektu'; each callback receives the
                // rows StartGroup..EndGroup, and kvl arrives as its UserData.
                DsGroupVisitor visitor = new DsGroupVisitor(ds, _NaplnWmsDoklad, "zdroj", "cislo_objektu", kvl);
                visitor.Grouping();
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // The document number is removed from the result set because the transaction will
                // not complete; it is 0 when the failure came before creation. The error is always
                // rethrown here.
                ResultSet.Remove(kvl.GetInt32("wms_doklad", 0));
                throw;
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Creates one item of type 'I' for the group's source under the document. Each group row
        /// is then linked to the item by inserting relation 23559 into lcs.objektsubjekt. The
        /// summed pocet is written to both pocet_plan and pocet_nenalezeno. Example: rows with
        /// pocet 2 and 3.5 give 5.5 in both columns.
        /// </summary>
        private void _NaplnWmsDoklad(DsGroupVisitor.DsGroupEventArgs e)
        {
            int item_zdroj = Datastore.GetItemInt32(e.View[e.StartGroup].Row, "zdroj", 0);
            int item_wms_doklad = e.UserData.GetInt32("wms_doklad", 0);

            Int32Array kmenove = new Int32Array();
            decimal suma_pocet = 0;
            using (INrsInstance polozkaInst = NrsInstance.GetInstance(22265, 22164))
            {
                polozkaInst.Reset();
                polozkaInst.DataContainer.SetRelation(polozkaInst.Master, 0, "wms_doklad", item_wms_doklad);
                polozkaInst.DataContainer.SetRelation(polozkaInst.Master, 0, "zdroj", item_zdroj);
                polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "typ", "I");
                // The first Update gives the item its RecordNumber, which the insert statements
                // below need.
                polozkaInst.Update();

                for (int r = e.StartGroup; r <= e.EndGroup; r++)
                {
                    DataRow row = e.View[r].Row;
                    int item_cislo_objektu = Datastore.GetItemInt32(row, "cislo_objektu", 0);
                    int item_cislo_subjektu = Datastore.GetItemInt32(row, "cislo_subjektu", 0);
                    // Each distinct cislo_subjektu is collected once for the relation added after
                    // the loop.
                    kmenove.AddWhenNotExists(item_cislo_subjektu);
                    SqlSelect.ExecuteNonQuery("insert lcs.objektsubjekt (cislo_vztahu, cislo_subjektu, cislo_dokladu, cislo_objektu) values (23559" +
                        ", " + Format.ToSql(polozkaInst.RecordNumber) + ", " + Format.ToSql(item_cislo_subjektu) + ", " + Format.ToSql(item_cislo_objektu) + ")");
                    suma_pocet += Datastore.GetItemDecimal(row, "pocet", 0.0m);
                }
                polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "pocet_plan", suma_pocet);
                polozkaInst.DataContainer.SetItem(polozkaInst.Master, 0, "pocet_nenalezeno", suma_pocet);
                polozkaInst.Update();
                // Relation 23008 is added with RelationHandlingFlags.Ignore, although these
                // records were already linked by AddRelations when the document was created.
                SqlSelect.AddDynamicRelations(item_wms_doklad, kmenove, 23008, RelationSide.Left, RelationHandlingFlags.Ignore);
            }
        }
    }
}
