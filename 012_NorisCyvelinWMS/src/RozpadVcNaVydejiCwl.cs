/*
 * Splits lines of one record of class 211 so that each line with more than one unit becomes
 * several one-unit lines. It also fills serial and batch references from the parameters. Init
 * loads the single selected record and keeps its relation 2813 partner when exactly one exists;
 * SetParams uses that partner to prefill the two parameters from lcs.inventura_hlavicka.
 * RozpadVcNaVydeji must run after Init, because it edits the instance Init loaded, and it saves
 * all changes in one transaction.
 */
using System;
using System.Linq;
using System.Text;
using Noris.Srv;
using Noris.LCS.Base;
using Noris.Cyvelin.WMS.Stores;
using Noris.Cyvelin.Srv;
using Globals = Noris.Cyvelin.Srv.Globals;
using System.Data;

namespace Noris.Cyvelin.WMS
{
    class RozpadVcNaVydejiCwl : NrsCowley
    {
        /// <summary>
        /// Loaded in Init, then edited and saved by RozpadVcNaVydeji; stays null when Init rejected
        /// the selection.
        /// </summary>
        INrsInstance _vydejkaInst;
        /// <summary>
        /// Partner number found through relation 2813; 0 means no single partner was found, and
        /// then SetParams does nothing.
        /// </summary>
        int _inventura = 0;

        protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
        {
            base.ItemButtonClicked(e);
        }

        protected override void Init(InitEventArgs e)
        {
            // Exactly one selected record is required; otherwise the error is raised and no
            // instance is loaded.
            if (RecordNumbers.Length != 1) Message.Error("GatWMS022008");
            else
            {
                _vydejkaInst = NrsInstance.GetInstance(211, SqlSelect.GetFolderNumber(RecordNumbers[0]));
                _vydejkaInst.Retrieve(RecordNumbers[0]);

                Int32Array inv;
                // The partner is taken only when the call returns 1; any other result leaves
                // _inventura at 0.
                if (_vydejkaInst.MasterRelations.GetRelations(2813, RelationSide.Partner, out inv) == 1)
                    _inventura = inv[0];
            }
        }

        protected override void SetParams(SetParamsEventArgs e)
        {
            if (_inventura > 0)
            {
                // Reads reference_subjektu of that record, passing the current vyrobni_cislo
                // parameter as GetString's second argument.
                string reference = SqlSelect.GetString("select reference_subjektu from lcs.inventura_hlavicka" +
                " where cislo_subjektu =" + Format.ToSql(_inventura), Params.GetItemString(0, "vyrobni_cislo"));
                // Only empty parameters are filled, so values already entered are kept; both get
                // the same reference.
                if (String.IsNullOrEmpty(Params.GetItemString(0, "vyrobni_cislo")))
                    Params.SetItem(0, "vyrobni_cislo", reference);
                if (String.IsNullOrEmpty(Params.GetItemString(0, "vyrobni_sarze")))
                    Params.SetItem(0, "vyrobni_sarze", reference);
            }
        }

        public void RozpadVcNaVydeji()
        {
            try
            {

                DbTransaction.Current.Begin();

                int skladVydejky = _vydejkaInst.Master.GetItemInt32(0, "sklad", 0);
                // The loop bound is fixed here, so it does not grow with rows added inside the
                // loop.
                int rowCount = _vydejkaInst.Entries.Rows.Count;
                string vyrobniSarze = Params.GetItemString(0, "vyrobni_sarze", "");
                string vyrobniCislo = Params.GetItemString(0, "vyrobni_cislo", "");


                for (int rowNumber = 0; rowNumber < rowCount; rowNumber++)
                {

                    int zboziCislo = _vydejkaInst.Entries.GetItemInt32(rowNumber, "zdroj", 0);

                    var zboziInfo = WmsGlobals.GetZboziInfo(zboziCislo, skladVydejky);

                    // Batch tracking: a line with no vyrobni_cislo gets the number GetSerialNumber
                    // returns for the vyrobni_sarze parameter under poradac_sarzi; nothing changes
                    // when that parameter is empty.
                    if (zboziInfo.GetItemString(0, "sledovat_sarze") != "N")
                    {
                        if (_vydejkaInst.Entries.GetItemInt32(rowNumber, "vyrobni_cislo", 0) == 0 && !String.IsNullOrEmpty(vyrobniSarze))
                        {
                            bool isNew;
                            _vydejkaInst.Entries.SetItem(rowNumber, "vyrobni_cislo",
                                Globals.GetSerialNumber(vyrobniSarze, zboziCislo, WmsConfig.Current.poradac_sarzi, "S", true, out isNew));
                        }

                    }
                    // Product tracking follows the same pattern for vyrobek with the vyrobni_cislo
                    // parameter, and only these lines are split.
                    if (zboziInfo.GetItemString(0, "sledovat_vyrobek") != "N")
                    {
                        if (_vydejkaInst.Entries.GetItemInt32(rowNumber, "vyrobek", 0) == 0 && !String.IsNullOrEmpty(vyrobniCislo))
                        {

                            bool isNew;
                            _vydejkaInst.Entries.SetItem(rowNumber, "vyrobek",
                                Globals.GetSerialNumber(vyrobniCislo, zboziCislo, WmsConfig.Current.poradac_vyrobnich_cisel, "V", true, out isNew));
                        }

                        // The unit count is read as an integer. For example, 3 sets this line to 1
                        // and then calls DuplicateEntry twice on that row.
                        Decimal pocetJednotek = _vydejkaInst.Entries.GetItemInt32(rowNumber, "pocet_jednotka", 0);

                        if (pocetJednotek > 1)
                        {
                            _vydejkaInst.DataContainer.SetItem(_vydejkaInst.Entries, rowNumber, "pocet_jednotka", 1);
                            for (int i = 0; i < pocetJednotek - 1; i++)
                            {
                                Globals.DuplicateEntry(_vydejkaInst, rowNumber);
                            }
                        }
                    }
                }
                // One Update writes every change inside the transaction; SetComplete runs only if
                // the Update did not throw.
                _vydejkaInst.Update();
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // In a nested transaction the error goes to the caller; otherwise it stops here,
                // and End in finally runs without SetComplete.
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
    }
}
