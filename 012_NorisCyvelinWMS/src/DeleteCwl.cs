using Noris.Srv;
using Noris.Repo;

namespace Noris.Cyvelin.WMS
{
    class DeleteCwl : NrsCowley
    {
        /// <summary>
        /// Deletes the selected items in one transaction; state 'R' stops with an error, state 'P'
        /// is reversed instead of deleted, any other state is deleted.
        /// </summary>
        public void Delete()
        {
            try
            {
                DbTransaction.Current.Begin();
                foreach (int cislo in RecordNumbers)
                {
                    string stav = SqlSelect.GetAttributeString(22265, cislo, "stav");
                    if(stav == "R")
                        Message.ErrorWithContext(22265, 0, cislo, "GatWMS022194", stav); // {0} - Řádek již je odbaven, nelze smazat

                    // Jednotka, která je odbavena celá, ale není odbavena zcela
                    // Tedy u značek jsou jak odbavené, tak neodbavené značky
                    // V tomto připadě nelze jednotku smazat a výčlenit neodbavené značky,
                    // Raději je u pohybu napřímo změněn druh na opačný a znovu rozpracován
                    // (stejný proces proběhne při odbavení)
                    else if(stav == "P")
                    {
                        // The partly handled item must point to exactly one movement through
                        // relation 22677; the first number is then used as that movement.
                        string sqlQuery = "SELECT DISTINCT cislo_dokladu FROM lcs.objektsubjekt where cislo_vztahu = 22677"
                            + " and cislo_subjektu = " + Format.ToSql(cislo);
                        Int32Array ints;
                        if(SqlSelect.GetInt32Array(sqlQuery, out ints) != 1)
                            Message.ErrorWithContext(22265, 0, cislo, "GatWMS022299"); // {0} - V poli Naložit/Zavézt je odkaz na víc pohybů, nelze odbavit

                        using (INrsInstance wmsPohybInst = NrsInstance.GetInstance(825))
                        {
                            wmsPohybInst.Retrieve(ints[0]);
                            // The movement must have exactly two rows so that swapping row types 1
                            // and 2 gives the exact reverse move.
                            if(wmsPohybInst.Entries.RowCount() != 2)
                                Message.ErrorWithContext(wmsPohybInst.ClassNumber, wmsPohybInst.FolderNumber, wmsPohybInst.RecordNumber, "GatWMS022300"); // U dokladu {0} nejsou právě dva řádky.
                            // The reverse is made on a duplicate, so the first movement stays as
                            // it was and the copy is processed again.
                            wmsPohybInst.Duplicate();

                            for(int i = 0; i < wmsPohybInst.Entries.RowCount(); i++)
                            {
                                if(wmsPohybInst.Entries.GetItemString(i, "typ") == "1")
                                    wmsPohybInst.Entries.SetItem(i, "typ", "2");
                                else
                                    wmsPohybInst.Entries.SetItem(i, "typ", "1");
                            }
                            wmsPohybInst.Update();
                            using(INrsCowley cw = NrsCowley.GetCowley(825, "realizace_dokladu", wmsPohybInst.FolderNumber))
                            {
                                cw.Initialize(wmsPohybInst.RecordNumber, this);
                                cw.Run();
                            }
                        }
                        // smažeme jednotku
                        using (INrsInstance wmsPolozkaInst = NrsInstance.GetInstance(22265))
                        {
                            wmsPolozkaInst.Retrieve(cislo);
                            // The item is kept with a zero count, because handled and unhandled
                            // marks both hang on it.
                            wmsPolozkaInst.DataContainer.SetItem(wmsPolozkaInst.Master, 0, "pocet_jednotka", 0);
                            wmsPolozkaInst.Update();
                            Message.WarningWithContext(22265, 0, cislo, "GatWMS022301", stav); // {0} - Řádek je částečně odbaven, nebyl smazán, ale jednotky na něm uvedené byly vyčleněny a je nutné je zpracovat znovu.
                        }
                    }
                    else
                        NrsInstance.Delete(22265,cislo);
                } 
                DbTransaction.Current.SetComplete();
            }
            catch(NrsException)
            {
                if(DbTransaction.Current.IsNested)
                {
                    throw;
                }
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }
    }
}
