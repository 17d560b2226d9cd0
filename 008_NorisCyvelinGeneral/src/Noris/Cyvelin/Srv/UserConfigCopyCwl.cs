/*
 * Copies a source user's form tab layout and master relation settings to each selected user
 * record. Init requires at least one record and sizes the progress bar. CheckParams requires a
 * source. UserConfigCopy then handles the records one by one, each in its own transaction, and
 * copies only the sections whose parameter is "A".
 */
using System;
using System.Linq;

using Noris.Srv;

namespace Noris.Cyvelin.Srv
{
    /// <summary>
    /// Ruční kopírování konfigurace osob
    /// </summary>
    public class UserConfigCopyCwl : NrsCowley
    {
        protected override void Init(Noris.Srv.NrsCowley.InitEventArgs e)
        {
            if (RecordNumbers.Count == 0) Message.Error("GatGeneral000001");
            // The range equals the record count. Progress moves by one at the start of each pass,
            // so records that fail still advance it.
            Progress.Init(0, RecordNumbers.Length);
        }
        /// <summary>
        /// Kontrola funkce.
        /// </summary>
        protected override void CheckParams(NrsCowley.CheckParamsEventArgs e)
        {
            if (Params.GetItemInt32(0, "source", 0) == 0) Message.Error("GatGeneral000004");
        }


        #region Systémové funkce COWLE

        public void UserConfigCopy()
        {


            string sql;

            int source = Params.GetItemInt32(0, "source");
            // Source and targets are resolved through the "osoba" attribute of class 890. The SQL
            // therefore keys on those linked values, not on the record numbers.
            int sourceZAM = SqlSelect.GetAttributeInt32(890, source, "osoba", false);

            for (int i = 0; i < RecordNumbers.Count; i++)
            {
                try
                {
                    Progress.DoProgressRelative(1);
                    Message.InfoWithContext(ClassNumber, FolderNumber, RecordNumbers[i],
                        "GatGeneral000002");
                    DbTransaction.Current.Begin();


                    int targetZAM = SqlSelect.GetAttributeInt32(890, RecordNumbers[i], "osoba", false);
                    // A target linked to the same value as the source is rejected with an error
                    // tied to that record.
                    if (targetZAM == sourceZAM) Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[i],
                        "GatGeneral000005");

                    if (Params.GetItemString(0, "form_tabs", "") == "A")
                    {
                        // Delete-then-insert replaces the target's rows with the source's, so any
                        // prior target rows in that table are lost, not merged.
                        sql = "delete lcs.zalozky_formulare where zamid=" + Format.ToSql(targetZAM);
                        SqlSelect.ExecuteNonQuery(sql);
                        sql = "insert into lcs.zalozky_formulare (zamid, cislo_tridy, cislo_vztahu, poradi) select "
                            + Format.ToSql(targetZAM) + ", cislo_tridy, cislo_vztahu, poradi from lcs.zalozky_formulare "
                            + " where zamid=" + Format.ToSql(sourceZAM);
                        SqlSelect.ExecuteNonQuery(sql);
                    }

                    if (Params.GetItemString(0, "master_relations", "") == "A")
                    {
                        sql = "delete lcs.vztahy_formulare where zamid=" + Format.ToSql(targetZAM);
                        SqlSelect.ExecuteNonQuery(sql);
                        sql = "insert into lcs.vztahy_formulare (zamid, cislo_poradace, cislo_vztahu, poradi, strana) select "
                            + Format.ToSql(targetZAM) + ", cislo_poradace, cislo_vztahu, poradi, strana from lcs.vztahy_formulare "
                            + " where zamid=" + Format.ToSql(sourceZAM);
                        SqlSelect.ExecuteNonQuery(sql);
                    }


                    // Marks the work for commit. End in the finally block runs for every record,
                    // so a failure before this line ends the transaction without it.
                    DbTransaction.Current.SetComplete();

                    Message.InfoWithContext(ClassNumber, FolderNumber, RecordNumbers[i],
                        "GatGeneral000003");

                }
                catch (NrsException ex)
                {
                    // The exception is swallowed and the loop goes on with the next record only
                    // when the transaction is not nested. Inside an outer transaction it is
                    // rethrown, so the outer one sees the failure.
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

            return;
        }
        #endregion


    }
}
