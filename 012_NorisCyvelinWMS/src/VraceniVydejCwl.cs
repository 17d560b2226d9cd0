/*
 * Returns outstanding loans for the selected documents and issues them as dispatch notes, all in
 * one transaction. For each document, every loan item with quantity still out gets mnozstvi_vratit
 * set to that quantity, and generation cowley 825 creates return documents. All generated
 * documents are then realized together. Their non-loan items are grouped by warehouse, and
 * _GenerujVydejku builds one dispatch note per group. Every new dispatch note number goes into the
 * ResultSet.
 */
using Noris.LCS.Base;
using Noris.LCS.Warehouse;
using Noris.Srv;
using System.Globalization;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Cowley - Vrátí položky se zápujčkou - nevratnou (= výdejka)
    /// </summary>
    public class VraceniVydejCwl : NrsCowley
    {

        #region Public methods

        /// <summary>
        /// Vrátí nevrácené zápůjčky a vygeneruje k nim výdejky.
        /// </summary>
        public void VraceniVydej()
        {
            try
            {
                DbTransaction.Current.Begin();

                string sql;

                Datastore dataStore;
                Int32Array vraceniArray = new Int32Array();

                foreach (int doklad in RecordNumbers)
                {
                    // Only type '1' loan items with quantity still out are selected. For example,
                    // pocet 5 with 2 returned gives mnozstvi_zapujceno 3.
                    sql = "SELECT cislo_objektu, (pocet - mnozstvi_vraceno) 'mnozstvi_zapujceno' " +
                                                "FROM lcs.vnitro_sk_polozka WHERE typ='1' and zapujcka = 'A' and (pocet - mnozstvi_vraceno) > 0 " +
                                                "and cislo_subjektu = " + Format.ToSql(doklad);

                    dataStore = SqlSelect.CreateDatastore(sql);
                    dataStore.Retrieve();

                    // Set when at least one item was updated; documents with nothing outstanding
                    // get no return document.
                    bool mensiNeUvolneno = false;

                    for (int i = 0; i < dataStore.RowCount(); i++)
                    {
                        decimal mnozstviZapujceno = dataStore.GetItemDecimal(i, "mnozstvi_zapujceno", 0);
                        SqlSelect.ExecuteNonQuery("update lcs.vnitro_sk_polozka set mnozstvi_vratit=" + mnozstviZapujceno.ToString(CultureInfo.InvariantCulture) + " where cislo_objektu=" + dataStore.GetItemInt32(i, "cislo_objektu"));
                        mensiNeUvolneno = true;
                    }


                    if (mensiNeUvolneno)
                    {
                        // Uses the folder of the source document. The returned documents are
                        // collected in vraceniArray for the realization step.
                        using (INrsCowley uvolni = NrsCowley.GetCowley(825, "generace_vracenky", SqlSelect.GetFolderNumber(doklad)))
                        {
                            uvolni.Initialize(doklad, this);
                            uvolni.ParamsOK = true;
                            uvolni.Run();
                            vraceniArray.AddRange(uvolni.ResultSet);
                        }
                    }
                }

                // Also keeps vraceniArray[0] below from being read on an empty array.
                if (vraceniArray.Count == 0)
                {
                    Message.Error("GatWMS022999");//Zadané doklady neobsahují žádné nevrácené zápůjčky.
                }

                // All generated documents are realized in one run, in the folder of the first one.
                using (INrsCowley realizace = NrsCowley.GetCowley(825, "realizace_dokladu", SqlSelect.GetFolderNumber(vraceniArray[0])))
                {
                    realizace.Initialize(vraceniArray, this);
                    realizace.ParamsOK = true;
                    realizace.Run();
                }

                // Non-loan items ('N') of the realized documents are the quantities to issue.
                sql = @"SELECT * FROM lcs.vnitro_sk_polozka WHERE typ='1' and zapujcka = 'N' and cislo_subjektu in (" + Format.ToSql(vraceniArray) + ")";
                dataStore = SqlSelect.CreateDatastore(sql);
                dataStore.Retrieve();

                // Calls _GenerujVydejku once per group, grouped on sklad, with zdroj and umisteni
                // passed as the second list.
                DsGroupVisitor groupVisitor = new DsGroupVisitor(dataStore, _GenerujVydejku, "sklad", "zdroj,umisteni");
                groupVisitor.Grouping();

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

        #endregion


        #region Private methods

        /// <summary>
        /// Generuje výdejku do centrálního skladu
        /// </summary>
        /// <param name="arg"></param>
        private void _GenerujVydejku(DsGroupVisitor.DsGroupEventArgs arg)
        {
            // The warehouse is read from the group's first row, so every row in the group is
            // issued from that warehouse.
            int wmsSklad = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "sklad", 0);
            // The target folder is the warehouse's por_vyd. A value of 0 means none is set, and an
            // error is raised with the warehouse as context.
            int wmsSkladaciDoklad = SqlSelect.GetInt32("select por_vyd from lcs.sk_sklad where cislo_subjektu = " + Format.ToSql(wmsSklad), 0);

            if (wmsSkladaciDoklad == 0)
                Message.ErrorWithContext(151, 0, wmsSklad, "GatWMS023000");

            using (WhdInst whd = (WhdInst)NrsInstance.GetInstance(211, wmsSkladaciDoklad)) // Class 211 - Výdejka; Folder - výdejky do centrálního skladu
            {
                whd.Reset();

                // The warehouse is set only when it differs from the one the reset document
                // already holds.
                if (wmsSklad != whd.Master.GetItemInt32(0, "sklad", 0))
                    whd.DataContainer.SetRelation(whd.Master, 0, "sklad", wmsSklad);

                // StartGroup and EndGroup are inclusive indices into arg.View. Each row becomes
                // one entry.
                for (int i = arg.StartGroup; i <= arg.EndGroup; i++)
                {
                    int row = whd.NewEntry();

                    whd.DataContainer.SetRelation(whd.Entries, row, "zdroj", Datastore.GetItemInt32(arg.View[i].Row, "zdroj", 0));

                    // Fills the entry from the stock row, using class 825.
                    Noris.LCS.Warehouse.StavSkRozpadSrv.Rozpad rozpad = new Noris.LCS.Warehouse.StavSkRozpadSrv.Rozpad(arg.View[i].Row, 825/*cislo třídy Pohybu na skladě*/);
                    rozpad.NaplnDoPolozky(whd, row);

                    whd.ChangeQuantityWithoutChangingUnitPrice(row, Datastore.GetItemDecimal(arg.View[i].Row, "pocet", 0));
                }

                // The document is recalculated after all entries have been added and before it is
                // saved.
                whd.RecalcDocument();
                whd.Update();

                ResultSet.Add(whd.RecordNumber);
            }
        }

        #endregion
    }
}
