/*
 * Imports payroll payments for one period: the stored procedure lcs.usp_impomzd_pm_cea returns one
 * row per payment, and each row becomes a new record of class 79 in the folder given by the
 * "poradac" parameter. CheckParams requires both "obdobi" and "poradac" before impomzd_pp runs.
 * impomzd_pp checks the data, the period and the currency first. It then writes every record
 * inside one transaction, which is completed only after the last row is stored. Bank, account and
 * organization numbers are looked up per row by reference values.
 */
using Noris.LCS.Base;
using Noris.Srv;
using System;
using System.Linq;

namespace Noris.Cyvelin.Honeywell
{
    public class ImportyMezdCwl : NrsCowley
    {
        private const string _Mena = "CZK";

        protected override void Init(InitEventArgs e)
        {
            Message.Error("Funkce zatím není zcela implementovaná.");
            if (RecordNumbers.Count == 0) Message.Error("GatHoney000001");
            Progress.Init(0, RecordNumbers.Length);
        }

        protected override void RelationFill(RelationFillEventArgs e)
        {
            base.RelationFill(e);
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (Params.IsNull(0, "obdobi"))
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Období není zadáno.");

            if (Params.IsNull(0, "poradac"))
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Pořadač není zadán.");
        }

        public void impomzd_pp()
        {
            string sql;

            // The procedure takes the period as a single varchar(30) argument; Retrieve returns
            // the row count, so a negative value means failure and zero means nothing to import.
            var ds = VD.VD.SqlSelect_CreateDatastore("execute lcs.usp_impomzd_pm_cea", "@obdobi, varchar(30)");
            int rc = ds.Retrieve(Params.GetItemString(0, "obdobi"));
            if (rc < 0)
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Chyba při načtení datastore.");

            if (rc == 0)
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Nebyla nalezena data pro import.");

            // The period used from here on comes from the first result row, not from the
            // parameter, so the duplicate check and the record names follow the procedure's value.
            string obdobi = ds.GetItemString(0, "obdobi");

            // poradac pro import
            int poradac = Params.GetItemInt32(0, "poradac");

            // nejprve overeni jeslti se data pro importovane obdobi neimportovala jiz drive
            sql = "select count(*) " +
                     " from lcs.subjekty s " +
                     " where s.cislo_poradace = " + Format.ToSql(poradac) +
                     " and right(s.nazev_subjektu,6) = " + Format.ToSql(obdobi);

            // Each record is named "Import mezd " + obdobi, so its last six characters repeat the
            // period; for obdobi "202403" the name ends in "202403", and a match in the same
            // folder blocks a second import.
            if (SqlSelect.GetInt32(sql) > 0)
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Období '%0' již bylo nahráno.", obdobi);

            
            // One instance is fetched and reused for every row; Reset at the start of each pass
            // clears the previous row's data before new values are set.
            var inst_platby = NrsInstance.GetInstance(79, poradac);

            sql = "select top 1 cislo_subjektu " +
                 " from lcs.mena where iso_kod_meny = " + Format.ToSql(_Mena);
            // The currency is resolved once, before the transaction, because it is the same for
            // every row; the text "CZK" goes into "mena" and the found subject number into the
            // "kod_meny" relation.
            int mena = SqlSelect.GetInt32(sql, 0);

            if (mena <= 0)
                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Nepodařilo se zjistit měnu.");

            // Begin comes after all checks that need no writing, so a failure above leaves nothing
            // to undo.
            DbTransaction.Current.Begin();
            try
            {
                // data plateb
                for (int row = 0; row < ds.RowCount(); row++)
                {
                    inst_platby.Reset();

                    // The due date is never earlier than today: a row due the day before today is
                    // stored with today's date instead.
                    DateTime dat_splat = ds.GetItemDateTime(row, "dat_splat");
                    DateTime dnes = Noris.LCS.Base.Globals.GetDate();
                    if (dat_splat < dnes)
                        dat_splat = dnes;

                    inst_platby.Master.DataContainer.SetItem(inst_platby.Master, 0, "datum_splneno", dat_splat);
                    inst_platby.Master.DataContainer.SetItem(inst_platby.Master, 0, "datum_vystaveno", dnes);
                    inst_platby.Master.DataContainer.SetItem(inst_platby.Master, 0, "modul_puvod", "4"); //nezname
                    inst_platby.Master.DataContainer.SetItem(inst_platby.Master, 0, "stav", "4");   //realizace
                    inst_platby.Master.DataContainer.SetItem(inst_platby.Master, 0, "mena", _Mena);
                    inst_platby.Master.DataContainer.SetRelation(inst_platby.Master, 0, "kod_meny", mena);

                    decimal castka_celkem = 0;

                    // jednotlive platby
                    for (int i = 0; i < 1; i++)
                    {
                        string idm = ds.GetItemString(row, "idm");
                        string bankam = ds.GetItemString(row, "bankam");
                        string ucetm = ds.GetItemString(row, "ucetm");

                        sql = "select top 1 cislo_subjektu " +
                            " from lcs.organizace " +
                            " where isnull(reference_subjektu,'') = " + Format.ToSql(idm);
                        // An organization is matched by its reference equal to the row's "idm"
                        // value; isnull makes a missing reference compare as an empty string.
                        int organiz = SqlSelect.GetInt32(sql);

                        if (organiz <= 0)
                            Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Nepodařilo se zjistit organizaci.");

                        sql = "select top 1 cislo_subjektu from lcs.subjekty " +
                            " where cislo_poradace = 114 " +
                            " and reference_subjektu = " + Format.ToSql(bankam);
                        // The receiving bank is searched only among subjects of folder 114, by the
                        // reference given in "bankam".
                        int cislo_bank_ustav = SqlSelect.GetInt32(sql);

                        if (cislo_bank_ustav <= 0)
                            Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Nepodařilo se zjistit bankovní ústav příjemce.");

                        sql = "select top 1 cislo_subjektu " +
                               " from lcs.bankovni_spojeni_cizi " +
                               " where cislo_uctu = " + Format.ToSql(ucetm) +
                               " and cislo_bank_ustav = " + cislo_bank_ustav;
                        // The bank connection must match both the account number and the bank
                        // found above; a zero or missing result stops the import.
                        int ban_spoj = SqlSelect.GetInt32(sql);

                        if (ban_spoj <= 0)
                            Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Nepodařilo se zjistit bankovní spojení příjemce.");




                        string variab_sym = ds.GetItemString(row, "VARM", "");
                        if (string.IsNullOrEmpty(variab_sym))
                        {
                            try
                            {
                                // With no "VARM" value the period becomes the variable symbol
                                // through an integer conversion; "202403" yields "202403", while a
                                // period that is not a whole number raises the error below.
                                variab_sym = Convert.ToInt32(obdobi.PadRight(2)).ToString();
                            }
                            catch
                            {
                                Message.ErrorWithContext(ClassNumber, FolderNumber, RecordNumbers[0], "Nepodařilo se vytvořit variabilní symbol z období (%0).", obdobi);
                            }
                        }

                        int erow = inst_platby.NewEntry();
                        inst_platby.Entries.DataContainer.SetRelation(inst_platby.Entries, erow, "cislo_ban_spoj_prijemce", ban_spoj);
                        inst_platby.Entries.DataContainer.SetItem(inst_platby.Entries, erow, "cislo_uctu_prijemce", ucetm);
                        inst_platby.Entries.DataContainer.SetItem(inst_platby.Entries, erow, "kod_banky_prijemce", ban_spoj);
                        inst_platby.Entries.DataContainer.SetItem(inst_platby.Entries, erow, "konstantni_symbol", ds.GetItemString(row, "KONSTM"));
                        inst_platby.Entries.DataContainer.SetItem(inst_platby.Entries, erow, "specificky_symbol", ds.GetItemString(row, "SPECM"));
                        inst_platby.Entries.DataContainer.SetItem(inst_platby.Entries, erow, "variabilni_symbol", variab_sym);
                        inst_platby.Entries.DataContainer.SetRelation(inst_platby.Entries, erow, "cislo_organizace", organiz);
                        inst_platby.Entries.DataContainer.SetItem(inst_platby.Entries, erow, "castka", ds.GetItemDecimal(row, "castka", 0));

                        // A row holds one payment, so the total is the row amount.
                        castka_celkem += ds.GetItemDecimal(row, "castka", 0);
                    }

                    // The master total is written only after the entry is added, from the amount
                    // summed in the loop.
                    inst_platby.Master.DataContainer.SetItem(inst_platby.Master, 0, "castka_celkem", castka_celkem);
                    inst_platby.Name = "Import mezd " + obdobi;

                    // Each row is stored as its own record; if any later row fails, SetComplete is
                    // not reached and End in finally closes the transaction without completing it.
                    inst_platby.Update();
                }



                DbTransaction.Current.SetComplete();
            }
            finally
            {
                DbTransaction.Current.End();
            }
        }

        public void impomzd_mid()
        {

        }

        public void impomzd_pm()
        {

        }
    }
}
