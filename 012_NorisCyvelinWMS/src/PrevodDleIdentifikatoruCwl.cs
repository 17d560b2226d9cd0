using System.Collections.Generic;
using System.Linq;
using Noris.LCS.Warehouse;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Převod výbušnin (the terminal's F22105), called by number on class 211: the stock a label's identifier
    /// names, its transfer to a place, to another warehouse or to a production unit, and the information asked
    /// before a transfer. The labels' stock is found by F22105.NajdiRozpady.
    /// </summary>
    public class PrevodDleIdentifikatoruCwl : NrsCowley
    {
        /// <summary>
        /// The stock of the identifier in the warehouse or production unit given (0: not yet known): its
        /// warehouse, goods, available quantity and unit. An identifier without stock is refused (GatWMS023100).
        /// </summary>
        public void ZiskejInfoChybejiciPolozkaDleIdentifikatoru()
        {
            Datastore vstup = _Vstup("params");
            int sklad = vstup.GetItemInt32(0, "sklad", 0);
            F22105.NajdiRozpady(vstup.GetItemString(0, "identifikator"), ref sklad, vstup.GetItemInt32(0, "utvar", 0), out int zdroj, out decimal pocet, out Int32Array _, out int mj);
            OutputParams.SetItem(0, "sklad", sklad);
            OutputParams.SetItem(0, "sklad_refer", SqlSelect.GetReference(sklad));
            OutputParams.SetItem(0, "zdroj_refer", SqlSelect.GetReference(zdroj));
            OutputParams.SetItem(0, "pocet", pocet);
            OutputParams.SetItem(0, "mj", SqlSelect.GetReference(mj));
        }

        /// <summary>
        /// Moves the stock of the listed labels within the warehouse (Master: sklad) to the place umisteni2, or
        /// with none to the goods' default position, by an internal transfer each breakdown, as the moves of
        /// Přemístění (WmsPolozkaInst.GenerujVnitroskladovyPrevod). Stock already on the place stays.
        /// </summary>
        public void PrevodDleIdentifikatoru()
        {
            Datastore master = _Vstup("Master");
            int umisteni2 = master.GetItemInt32(0, "umisteni2", 0);
            foreach (var r in _Rozpady(master.GetItemInt32(0, "sklad", 0)))
            {
                int cil = umisteni2 > 0 ? umisteni2 : WmsGlobals.GetImplicitniUmisteni(r.Sklad, r.Zdroj);
                StavSkRozpadSrv.Rozpad rozpad = new StavSkRozpadSrv.Rozpad(r.Rozpad);
                if (cil > 0 && rozpad.Umisteni != cil)
                    WmsPolozkaInst.GenerujVnitroskladovyPrevod(r.Sklad, r.Zdroj, 0, 0, r.Pocet, rozpad, cil, false, false);
            }
        }

        /// <summary>Transfers the stock of the listed labels from the warehouse (Master: sklad) onto the place umisteni2 of another warehouse.</summary>
        public void MeziskladovyPrevodDleIdentifikatoru()
        {
            Datastore master = _Vstup("Master");
            int umisteni2 = master.GetItemInt32(0, "umisteni2", 0);
            _Prevodka(_Rozpady(master.GetItemInt32(0, "sklad", 0)), SqlSelect.GetAttributeInt32(414, umisteni2, "sklad"), umisteni2);
        }

        /// <summary>Transfers the stock of the listed labels to the warehouse of the production unit (Master: utvar).</summary>
        public void PrevodDoVyrobyDleIdentifikatoru()
        {
            int sklad2 = SqlSelect.GetInt32("SELECT cislo_subjektu FROM lcs.sk_sklad WHERE utvar = @utvar", new DbParameter("utvar", _Vstup("Master").GetItemInt32(0, "utvar", 0)));
            _Prevodka(_Rozpady(0), sklad2, 0);
        }

        /// <summary>
        /// Where the warehouse (Master: sklad) checks FIFO on issue, a line (GatWMS023112) for each batch of the
        /// listed labels that older stock of its goods goes out before (F22105.ExistujiStarsiSarze, the labels'
        /// own packages left out), as F22111 asks before picking a label; output message, empty when none.
        /// </summary>
        public void NavrhVydejuNaPrevodDoVyrobyInformace()
        {
            string zprava = "";
            int sklad = _Vstup("Master").GetItemInt32(0, "sklad", 0);
            if ("A" == SqlSelect.GetAttributeString(151, sklad, "kontrola_fifo_pri_vydeji", Noris.Repo.Classes.AttributeTypes.Uda, "N"))
            {
                var rozpady = _Rozpady(sklad);
                Int32Array uzid = new Int32Array(rozpady.Select(r => r.UzId).Distinct());
                foreach (var s in rozpady.Where(r => r.Sarze != 0).Select(r => (r.Sarze, r.Zdroj)).Distinct())
                    if (F22105.ExistujiStarsiSarze(sklad, s.Sarze, 0, uzid, out StringArray starsi))
                        zprava += Message.GetMessage("GatWMS023112", SqlSelect.GetReference(s.Sarze), SqlSelect.GetReference(s.Zdroj), starsi.ToString());
            }
            OutputParams.SetItem(0, "message", zprava);
        }

        private Datastore _Vstup(string nazev) => ServiceGateInputUserData.GetDatastores().Find(d => d.TableName == nazev);

        /// <summary>
        /// The stock breakdowns of the labels listed in Entries (identifikator) in the warehouse given (0: each
        /// label's own), with the label's warehouse, goods and unit and each breakdown's available quantity, batch
        /// and package. A label without stock ends the function.
        /// </summary>
        private List<(int Rozpad, int Sklad, int Zdroj, int Mj, decimal Pocet, int Sarze, int UzId)> _Rozpady(int sklad)
        {
            var rozpady = new List<(int Rozpad, int Sklad, int Zdroj, int Mj, decimal Pocet, int Sarze, int UzId)>();
            // The terminal sends no list without rows: no labels then.
            Datastore stitky = _Vstup("Entries");
            for (int i = 0; stitky != null && i < stitky.RowCount(); i++)
            {
                int skladStitku = sklad;
                F22105.NajdiRozpady(stitky.GetItemString(i, "identifikator"), ref skladStitku, 0, out int zdroj, out decimal _, out Int32Array ids, out int mj);
                foreach (int id in ids)
                {
                    Datastore ds = SqlSelect.RetrieveDatastore("SELECT pocet_disp, sarze, uz_id1 FROM lcs.stav_sk_rozpad WHERE cislo_nonsubjektu = @rozpad", new DbParameter("rozpad", id));
                    rozpady.Add((id, skladStitku, zdroj, mj, ds.GetItemDecimal(0, "pocet_disp", decimal.Zero), ds.GetItemInt32(0, "sarze", 0), ds.GetItemInt32(0, "uz_id1", 0)));
                }
            }
            return rozpady;
        }

        /// <summary>
        /// As the transfer of kanban labels (RealizaceDokladuCwl._Generujdoklad_22111): for each source warehouse an
        /// issue (class 211, the warehouse's issue folder por_vydp) of the breakdowns to sklad2, realised, and its
        /// follow-up receipt, its entries on the place umisteni2 when one is given, realised too.
        /// </summary>
        private void _Prevodka(List<(int Rozpad, int Sklad, int Zdroj, int Mj, decimal Pocet, int Sarze, int UzId)> rozpady, int sklad2, int umisteni2)
        {
            foreach (var skupina in rozpady.GroupBy(r => r.Sklad))
            {
                using (INrsInstance vydejka = NrsInstance.GetInstance(211, SqlSelect.GetAttributeInt32(151, skupina.Key, "por_vydp", false, 0)))
                {
                    vydejka.Reset();
                    vydejka.DataContainer.SetRelation(vydejka.Master, 0, "sklad", skupina.Key);
                    vydejka.DataContainer.SetRelation(vydejka.Master, 0, "sklad2", sklad2);
                    foreach (var r in skupina)
                    {
                        int row = vydejka.NewEntry();
                        vydejka.DataContainer.SetRelation(vydejka.Entries, row, "zdroj", r.Zdroj);
                        new StavSkRozpadSrv.Rozpad(r.Rozpad).NaplnDoPolozky(vydejka, row);
                        vydejka.DataContainer.SetRelation(vydejka.Entries, row, "jednotka", r.Mj);
                        vydejka.DataContainer.SetItem(vydejka.Entries, row, "pocet_jednotka", r.Pocet);
                    }
                    vydejka.Update();
                    _Spust(211, "realizuj", vydejka.FolderNumber, new Int32Array(vydejka.RecordNumber));

                    Int32Array polozky = new Int32Array();
                    for (int i = 0; i < vydejka.Entries.RowCount(); i++) polozky.Add(vydejka.Entries.GetItemInt32(i, "cislo_objektu", 0));
                    int prijemka = _Spust(211, "vystav_navaznou_prj", vydejka.FolderNumber, polozky)[0];
                    using (INrsInstance dpz = NrsInstance.GetInstance(210))
                    {
                        dpz.Retrieve(prijemka);
                        for (int i = 0; umisteni2 > 0 && i < dpz.Entries.RowCount(); i++)
                            dpz.DataContainer.SetRelation(dpz.Entries, i, "umisteni", umisteni2);
                        dpz.Update();
                    }
                    _Spust(210, "realizuj", SqlSelect.GetFolderNumber(prijemka), new Int32Array(prijemka));
                }
            }
        }

        /// <summary>Runs the host's function of the class on the records, flagged as run from WMS; returns its result.</summary>
        private Int32Array _Spust(int trida, string funkce, int poradac, Int32Array zaznamy)
        {
            using (INrsCowley c = NrsCowley.GetCowley(trida, funkce, poradac))
            {
                c.UserData.Add("WMS", true);
                c.Initialize(zaznamy, this);
                c.ParamsOK = true;
                c.Run();
                return c.ResultSet;
            }
        }
    }
}
