/*
 * Hooks into RealizaceDokladuCwl for the IXVARIA receiving and issue-picking functions. Both
 * handlers read the WMS function and the source document podklad from the WMS document master and
 * branch on the function's reference. Before the run, receiving writes the differences between the
 * document's item quantities and the quantities booked by this WMS document into the source
 * document's note. At update time, receiving either blocks realization for documents matching a
 * filter or runs the receipt's realizuj process and sets the user state to 50. Issue picking
 * creates one packaging record per batch line of the issue document and links it to that line.
 */
using System;
using Noris.Cyvelin.WMS;
using Noris.Cyvelin.Srv;
using Noris.Srv;
using Noris.Cyvelin.VD;
using Noris.Repo;
using static Noris.Repo.Classes;

namespace Noris.Cyvelin.IXVARIA
{
    class RealizaceDokladuWmsFuncExt : IFunctionExtender
    {
        /**
         * Po zrealizování WMS polozek pro zadání sarže >
         * 
         * Realizace 210 > 50 tzn. realizace dokladu
         **/
        private RealizaceDokladuCwl _Cwl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            _Cwl = sender as RealizaceDokladuCwl;
            _Cwl.UpdateBeforeDocumentEvent += _Cwl_UpdateBeforeDocumentEvent;
            _Cwl.CheckBeforeRunEvent += _Cwl_CheckBeforeRunEvent;
        }

        private void _Cwl_CheckBeforeRunEvent(object sender, RealizaceDokladuCwl.CheckBeforeRunEventArgs e)
        {
            var wmsFunkce = e.WmsDoklad.Master.GetItemInt32(0, "wms_funkce", 0);
            WMSFunkce funkceType = (WMSFunkce)SqlSelect.GetAttributeInt32(22257, wmsFunkce, "standardni_funkce", false);    // A_WMS_FUNKCE
            string funkceReference = SqlSelect.GetReference(wmsFunkce);
            int podklad = e.WmsDoklad.Master.GetItemInt32(0, "podklad", 0);
            
            switch (funkceReference)
            {
                case "IXVARIA_prijem_zbozi":
                    if (podklad > 0)
                    {
                        // The instance is created for the source document's own class and disposed
                        // in finally, even when retrieve or update fails.
                        var INrsInstance = NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad));
                        try
                        {
                            INrsInstance.Retrieve(podklad);

                            // For each item, except cards of type S and U, the query sums the
                            // quantities of this WMS document's items pointing to it through
                            // podklad_polozka, using 0 when none exist. It orders by the source
                            // reference.
                            string get_prubeh_prijmu_rozdily = @"SELECT sp.zdroj, kks.reference_subjektu zdroj_refer, kks.nazev_subjektu zdroj_nazev, sp.pocet_jednotka,
(select isnull(sum(wp.pocet_jednotka),0) from lcs.wms_polozka_22 wp where wp.podklad_polozka=sp.cislo_objektu and wp.wms_doklad= " + Format.ToSql(e.WmsDoklad.RecordNumber) + @") prijato,
mj.reference_subjektu jednotka
FROM lcs.sk_polozka sp
JOIN lcs.kmenova_karta_skladu kks on kks.cislo_subjektu = sp.zdroj and kks.typ_kmen_karta not in ('S','U')
LEFT OUTER JOIN lcs.merna_jednotka mj on mj.cislo_subjektu = sp.jednotka
WHERE sp.cislo_subjektu= " + Format.ToSql(podklad) + @"
ORDER BY 2";

                            string rozdily = string.Empty;
                            using (var ds_rozdily = VD.VD.SqlSelect_CreateDatastore(get_prubeh_prijmu_rozdily))
                            {
                                var pol_count = ds_rozdily.Retrieve();

                                for (int i = 0; i < pol_count; i++)
                                {
                                    var pocet_jednotka = ds_rozdily.GetItemDecimal(i, "pocet_jednotka");
                                    var prijato = ds_rozdily.GetItemDecimal(i, "prijato");
                                    // Only mismatching items are listed. For example, an item of
                                    // 10 received as 8 yields "REF-Name: 10 --> 8 unit"; the
                                    // format drops trailing zeros and keeps up to six decimals.
                                    if (pocet_jednotka != prijato) rozdily += ds_rozdily.GetItemString(i, "zdroj_refer") + "-" + ds_rozdily.GetItemString(i, "zdroj_nazev") + ": " + pocet_jednotka.ToString("0.######") + " --> " + prijato.ToString("0.######") + " " + ds_rozdily.GetItemString(i, "jednotka") + "\r\n";
                                }
                            }

                            if(!string.IsNullOrWhiteSpace(rozdily))
                            {
                                rozdily = "Rozdíly při příjmu:\r\n" + rozdily;
                                var poznamka = INrsInstance.Master.GetItemString(0, "poznamka");
                                // A line break is inserted only when the existing note does not
                                // already end with one, so the heading starts on its own line.
                                if (!string.IsNullOrWhiteSpace(poznamka) && !poznamka.EndsWith("\r") && !poznamka.EndsWith("\n")) rozdily = "\r\n" + rozdily;
                                INrsInstance.DataContainer.SetItem(INrsInstance.Master, 0, "poznamka", poznamka + rozdily);
                            }

                            // The document is saved only when the note was actually changed.
                            if (INrsInstance.HasChanges) INrsInstance.Update();
                        }
                        finally
                        {
                            if (INrsInstance != null) INrsInstance.Dispose();
                        }
                    }

                    break;
                default:
                    break;
            }
        }

        private void _Cwl_UpdateBeforeDocumentEvent(object sender, RealizaceDokladuCwl.UpdateBeforeDocumentEventArgs e)
        {

            var wmsFunkce = e.WmsDoklad.Master.GetItemInt32(0, "wms_funkce", 0);
            WMSFunkce funkceType = (WMSFunkce)SqlSelect.GetAttributeInt32(22257, wmsFunkce, "standardni_funkce", false);    // A_WMS_FUNKCE
            string funkceReference = SqlSelect.GetReference(wmsFunkce);
            int podklad = e.WmsDoklad.Master.GetItemInt32(0, "podklad", 0);

            switch (funkceReference)
            {

                case "IXVARIA_prijem_zbozi":
                    const int filterNeshoda = 8062;  // Z_PRIJEMKA_NESHODA
                    // A receipt matching the filter is held at user state 40 with a warning, and
                    // realizuj is not run.
                    if (Globals.RecordMeetsFilterConditions(210, podklad, filterNeshoda))
                    {
                        SqlSelect.SetAttribute(210, podklad, "uzivatelsky_stav", AttributeTypes.Int, "40");
                        Message.Warning("Příjemka neprošla filtrem na NESHODY a nebyla automaticky zrealizována. Zboží není možné zaskladnit.");
                    }
                    else
                    {
                        // The realizuj process runs on the receipt with UserData "WMS" set and
                        // ParamsOK preset, then is disposed. State 50 is written only after Run
                        // returns.
                        var prijem = Noris.Srv.NrsCowley.GetCowley(210, "realizuj", Noris.Srv.SqlSelect.GetFolderNumber(podklad), true);   // A_PRIJEMKA, proces realizuj
                        try
                        {
                            prijem.UserData.Add("WMS", true);
                            prijem.Initialize(podklad, this);
                            prijem.ParamsOK = true;
                            prijem.Run();
                        }
                        finally
                        {
                            if (prijem != null) prijem.Dispose();
                        }

                        Noris.Srv.SqlSelect.SetAttribute(210, podklad, "uzivatelsky_stav", AttributeTypes.Int, "50");
                        Message.Warning("WMSINFO:Příjemka byla automaticky zrealizována a zboží je možné zaskladnit.");
                    }

                    break;
                case "IXVARIA_vychystani_vydejky":
                    using(var RepoInstance = NrsInstance.GetInstance(22351, 22300))
                    using (var VydejkaInstance = NrsInstance.GetInstance(SqlSelect.GetClassNumber(podklad)))
                    { 
                        VydejkaInstance.Retrieve(podklad);

                        for (int i = 0; i < VydejkaInstance.Entries.RowCount(); i++)
                        {
                            int sarze = VydejkaInstance.Entries.GetItemInt32(i, "vyrobni_cislo", 0);

                            if (sarze > 0)
                            {
                                // Reset clears the packaging instance, so each batch line produces
                                // a new record rather than overwriting the previous one.
                                RepoInstance.Reset();
                               
                                RepoInstance.DataContainer.SetRelation(RepoInstance.Master, 0, "zdroj", VydejkaInstance.Entries.GetItemInt32(i, "zdroj"));
                                RepoInstance.DataContainer.SetRelation(RepoInstance.Master, 0, "sarze", sarze);
                                RepoInstance.DataContainer.SetRelation(RepoInstance.Master, 0, "merna_jednotka", VydejkaInstance.Entries.GetItem<int?>(i, "jednotka"));
                                RepoInstance.DataContainer.SetItem(RepoInstance.Master, 0, "pocet_jednotka", VydejkaInstance.Entries.GetItem<decimal?>(i, "pocet_jednotka"));
                                RepoInstance.DataContainer.SetItem(RepoInstance.Master, 0, "stav_zasilky", 20);
                                // The new packaging record is tied to the issue document through
                                // relation 22431 and named after the batch reference.
                                RepoInstance.DataContainer.AddDynamicRelation(22431, podklad, RelationSide.Retrieve);
                                RepoInstance.Name = SqlSelect.GetReference(sarze);

                                RepoInstance.Update();
                                 
                                // The relation uses RecordNumber, which is available only after
                                // the Update above, and attaches the packaging to entry row i.
                                VydejkaInstance.EntriesRelations.AddRelation(22432, RepoInstance.RecordNumber, i);
                            }
                            else Message.Warning("Pro řádek č. %0 nebude založeno balení, protože nemá navázanou šarži.", VydejkaInstance.Entries.GetItemInt32(i, "cislo_radky"));
                        }

                        // A single Update saves all the relations added to the issue document's
                        // entries.
                        VydejkaInstance.Update();
                    }

                    break;
                default:
                    break;
            }
        }
    }
}
