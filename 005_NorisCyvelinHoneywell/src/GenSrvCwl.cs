/*
 * Loads the activities chosen in RecordNumbers together with their related values through one SQL
 * query. It then groups the rows by the columns that GetDelimiter names and calls GenerujDoklad
 * once for each group, with all groups inside a single database transaction. Init must run first:
 * it rejects an empty selection and sizes the progress bar to the number of records. Subclasses
 * call _Grouping from their public entry method.
 */
using System;
using System.Linq;
using Noris.Clients;
using Noris.LCS.Base;
using Noris.LCS.Helios;
using Noris.LCS.Invoice;
using Noris.Srv;
using Noris.Cyvelin.VD;

namespace Noris.Cyvelin.Honeywell
{
    //*******************************************
    // Definice serverove custom operace
    //*******************************************
    public abstract class GenSrvCwl : NrsCowley
    {
        /// <summary>
        /// DsGroupVisitor calls this once per group; the group's rows are e.View[e.StartGroup]
        /// through e.View[e.EndGroup], inclusive.
        /// </summary>
        protected abstract void GenerujDoklad(DsGroupVisitor.DsGroupEventArgs e);
        /// <summary>
        /// Comma-separated column names that DsGroupVisitor splits the data on; adjacent rows with
        /// equal values in these columns form one group.
        /// </summary>
        protected abstract string GetDelimiter();

        protected override void Init(InitEventArgs e)
        {
            //-------------------------------------------
            // procenta
            //-------------------------------------------
            if (RecordNumbers.Count == 0)
                Message.Error("GatHoney000001");
            // The maximum is the number of selected records, and subclasses advance the bar by one
            // for each row they visit.
            Progress.Init(0, RecordNumbers.Length);
        }

        #region GetData
        /// <summary>
        /// Each vztah* argument is a relation number that is written into the ON clause of its own
        /// LEFT OUTER JOIN.
        /// </summary>
        protected Datastore GetData(Int32Array aktivity, int vztahKmen, int vztahVyrCis, int vztahSarze, int vztahVarianta, int vztahVydejka, int vztahPrijemka, int vztahZakazka)
        {
            // The outer joins keep every selected activity even when a relation is missing, and
            // the missing columns come back as NULL. Sorting on organizace and sklad puts rows
            // with equal grouping keys next to each other. The join to PPOL can return several
            // rows for one activity.
            string command = "" +
                @" SELECT A.cislo_subjektu aktivita, A.sklad, A.organizace, A.expozitura, "+
                " K.cislo_vztaz_subjektu kmen, " +
                " C.cislo_vztaz_subjektu vyr_cis, " +
                " D.cislo_vztaz_subjektu sarze, "+
                " V.cislo_dokladu vydejka, "+
                " P.cislo_dokladu prijemka, "+
                " PPOL.pocet, "+
                " PPOL.pocet_jednotka, "+
                " PPOL.jednotka, "+
                " Z.cislo_vztaz_subjektu zakazka, "+
                " E.cislo_vztaz_subjektu varianta, "+
                " A.stav_real stav_real,"+
                " UDA.poznamka poznamka," +
                " X.cislo_vztaz_subjektu zpus_dopravy, " +
                " Y.cislo_vztaz_subjektu kos "+
                @" FROM lcs.aktivita A "+
                @" LEFT OUTER JOIN lcs.uda_aktivita UDA ON UDA.cislo_subjektu = A.cislo_subjektu " +
                " LEFT OUTER JOIN lcs.vztahysubjektu K ON K.cislo_subjektu = A.cislo_subjektu " +
                       " AND K.cislo_vztahu = " + Format.ToSql(vztahKmen) + " "+
                " LEFT OUTER JOIN lcs.vztahysubjektu C ON C.cislo_subjektu = A.cislo_subjektu "+
                       " AND C.cislo_vztahu = " + Format.ToSql(vztahVyrCis) + " "+
                " LEFT OUTER JOIN lcs.vztahysubjektu D ON D.cislo_subjektu = A.cislo_subjektu "+
                       " AND D.cislo_vztahu = " + Format.ToSql(vztahSarze) + " "+
                " LEFT OUTER JOIN lcs.vztahysubjektu E ON E.cislo_subjektu = A.cislo_subjektu "+
                       " AND E.cislo_vztahu = " + Format.ToSql(vztahVarianta) + " "+
                " LEFT OUTER JOIN lcs.objektsubjekt V ON V.cislo_subjektu = A.cislo_subjektu "+
                       " AND V.cislo_vztahu = " + Format.ToSql(vztahVydejka) + " "+
                " LEFT OUTER JOIN lcs.objektsubjekt P ON P.cislo_subjektu = A.cislo_subjektu "+
                       " AND P.cislo_vztahu = " + Format.ToSql(vztahPrijemka) + " "+
                " LEFT OUTER JOIN lcs.vztahysubjektu Z ON Z.cislo_subjektu = P.cislo_dokladu "+
                       " AND Z.cislo_vztahu = " + Format.ToSql(vztahZakazka) + " "+
                ///////////////////////////////////////////////////////
                ///Stanovisko (zpusob dopravy) subjektu V, resp. P ////
                /////////////////////////////////////////////////////
                 " LEFT OUTER JOIN lcs.vztahysubjektu X ON X.cislo_subjektu = A.cislo_subjektu "+
                       " AND X.cislo_vztahu = " + Format.ToSql(ServisRelations.AktZpDoprOdb) + " "+
                        //////////////////////
                       // Kos
                      //////////////////////
                " LEFT OUTER JOIN lcs.vztahysubjektu Y ON Y.cislo_subjektu = A.cislo_subjektu "+
                       " AND Y.cislo_vztahu = " + Format.ToSql(7361) + " "+
                ///////////////////////////////////////////////////////
                //Polozky prijemky pouzite ve vydejce;
                ///////////////////////////////////////////////////////
                " LEFT OUTER JOIN lcs.sk_polozka PPOL ON PPOL.cislo_subjektu = P.cislo_dokladu" +
                       " AND PPOL.cislo_objektu = P.cislo_objektu " +
                " WHERE A.cislo_subjektu IN (" + (cString.MakeString(aktivity, ",")) + ") " +
                " ORDER BY A.organizace, A.sklad, P.cislo_dokladu";
                Datastore vyd = Noris.Cyvelin.VD.VD.SqlSelect_CreateDatastore(command);
                return vyd;
        }
        #endregion
        protected void _Grouping()
        {
            // The selected records are passed as the activity list, together with the relation
            // numbers that the subclasses' GenerujDoklad reads back as kmen, vyr_cis, sarze,
            // varianta, vydejka, prijemka and zakazka.
            Datastore data = GetData(RecordNumbers, ServisRelations.AktivitaKkzm, ServisRelations.AktivitaVyrCis, ServisRelations.AktivitaSarze, ServisRelations.AktivitaVarianta, ServisRelations.VydejkaPolAktivita, ServisRelations.PrijemkaPolAktivita, ServisRelations.PrijemkaZakazka);
            data.Retrieve();
            // Extra join rows (for example, two PPOL items for one receipt) or missing activities
            // make the counts differ, and that is reported before any document is created.
            if (data.RowCount() != RecordNumbers.Count)
                Message.Error("GatHoney000009", data.RowCount(), RecordNumbers.Count);
            //-------------------------
            // prachy
            //-------------------------
            try
            {
                // Every document created for every group is written in this one transaction.
                DbTransaction.Current.Begin();
                DsGroupVisitor grp = new DsGroupVisitor(data, new DsGroupEventHandler(GenerujDoklad), GetDelimiter());
                grp.Grouping();
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // The exception is rethrown only inside an outer transaction, so that the outer
                // caller decides. At top level it is caught here, and End runs without SetComplete
                // having been called.
                if (DbTransaction.Current.IsNested)
                    throw;
            }
            finally
            {
                // End always closes the Begin above, whether grouping finished or failed.
                DbTransaction.Current.End();
            }
        }
    }
}
