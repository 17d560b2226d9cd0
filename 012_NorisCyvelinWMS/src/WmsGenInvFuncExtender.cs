/*
 * Hooks into a cowley's parameter check to move stock with pocet_zapujceno from the place returned
 * by GetMistoNenalezeno to the position returned by GetPoziceNenalezeno. Register stores the
 * cowley and subscribes the handler. The handler reads the sklad of the first selected lcs.stav_sk
 * record. If that sklad's sledovat_umisteni is R and YesNo returns 0, it builds one class 825
 * document with a line for each qualifying lcs.stav_sk_rozpad row, saves it, and runs
 * realizace_dokladu on it.
 */
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    public class WmsGenInvFuncExtender : IFunctionExtender
    {
        /// <summary>
        /// Set in Register; the handler reads RecordNumbers[0] from it.
        /// </summary>
        NrsCowley _Cwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            _Cwl = sender as NrsCowley;
            _Cwl.CheckParamsEvent += _CheckParamsEvent;
        }

        private void _CheckParamsEvent(object sender, NrsCowley.CheckParamsEventArgs e)
        {
            // ToUpper makes the comparison ignore case; when no row is found the default N skips
            // the prompt.
            string str = SqlSelect.GetString("select sk.sledovat_umisteni from lcs.stav_sk ss join lcs.sk_sklad sk on sk.cislo_subjektu=ss.sklad where ss.cislo_nonsubjektu=" + Format.ToSql(_Cwl.RecordNumbers[0]), "N").ToUpper();
            if (str == "R" && ModalWindows.YesNo(0, "Převést zboží ze zápůjčkového umístění Nenalezeno na skladovou pozici Nenalezeno?") == 0)
            {
                int cislo_skladu = SqlSelect.GetInt32("select sklad from lcs.stav_sk where cislo_nonsubjektu = " + Format.ToSql(_Cwl.RecordNumbers[0]), 0);
                // A record without sklad stops here with an error.
                if (cislo_skladu == 0)
                {
                    Message.Error("GatWMS022176");
                }
                int posMistNenalezeno = WmsGlobals.GetMistoNenalezeno();
                int posPozNenalezeno = WmsGlobals.GetPoziceNenalezeno(cislo_skladu);
                string sql = "select cislo_nonsubjektu, pocet_zapujceno from lcs.stav_sk_rozpad"
                    + " where pocet_zapujceno > 0 and umisteni=" + Format.ToSql(posMistNenalezeno) + " and "
                    + "sklad=" + Format.ToSql(cislo_skladu);
                Datastore ds = SqlSelect.CreateDatastore(sql);
                ds.Retrieve();
                // When no row has pocet_zapujceno above 0, no document is created or run.
                if (ds.RowCount() > 0)
                {
                    int poradac = WmsGlobals.GetVychoziPoradacVnitroskladovychPrevodu(cislo_skladu);
                    INrsInstance inst = NrsInstance.GetInstance(825, poradac);
                    inst.Reset();
                    inst.DataContainer.SetRelation(inst.Master, 0, "sklad", cislo_skladu);
                    for (int i = 0; i < ds.RowCount(); i++)
                    {
                        int idx = inst.NewEntry();
                        // Each line takes the stav_sk_rozpad row, in the first folder of class
                        // 816, as its source, with its whole pocet_zapujceno from
                        // posMistNenalezeno, marked zapujcka A.
                        inst.DataContainer.SetRelation(inst.Entries, idx, "zdroj", ds.GetItemInt32(i, "cislo_nonsubjektu"), Repo.Classes.GetClassFirstFolder(816));
                        inst.DataContainer.SetItem(inst.Entries, idx, "pocet", ds.GetItemDecimal(i, "pocet_zapujceno"));
                        inst.DataContainer.SetRelation(inst.Entries, idx, "umisteni", posMistNenalezeno);
                        inst.DataContainer.SetItem(inst.Entries, idx, "zapujcka", "A");
                        inst.DataContainer.SetRelation(inst.Entries, idx + 1, "umisteni", posPozNenalezeno);
                    }
                    inst.Update();
                    // Runs after Update, so the document already has the RecordNumber passed to
                    // Initialize; the function uses the same folder as the document.
                    INrsCowley cowley = NrsCowley.GetCowley(825, "realizace_dokladu", poradac, false);
                    cowley.Initialize(inst.RecordNumber, this);
                    cowley.Run();
                }
            }
        }
    }
}
