/*
 * Before a follow-up receipt document is written, gives its entries that have no serial number a
 * batch record. For each distinct source it checks whether batches are tracked for that source and
 * warehouse. When they are, it creates one batch per source in the warehouse's default batch
 * folder and writes that batch onto every such entry. When an entry links to a movement item with
 * a sample, the sample record also receives the batch reference. The work runs only when the
 * function was called from a client.
 */
using Noris.LCS.Shared;
using System;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.LCS.Warehouse;
using System.Collections.Generic;
using Noris.UI;
using AttributeTypes = Noris.Repo.Classes.AttributeTypes;


namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Pilota pro zachycení události RelatedDocumentUpdateBefore, kdy je jen v Serveru známá reference výrobní přijatky pro prázdné výrobní číslo.
    /// </summary>
    public class DOVystavNavaznouPrjFE : IFunctionExtender
    {
        private WeakReference __Cwl;

        /// <summary>
        /// Null when the function object was collected or is not a SklPohybNavDokl.
        /// </summary>
        private SklPohybNavDokl _Cwl => (!(this.__Cwl is null) && this.__Cwl.IsAlive ? this.__Cwl.Target : null) as SklPohybNavDokl;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            this.__Cwl = new WeakReference(sender);
            this._Cwl.RelatedDocumentUpdateBeforeEvent += this.RelatedDocumentUpdateBeforeEvent;
        }

        private void RelatedDocumentUpdateBeforeEvent(object sender, SklPohybNavDokl.RelatedDocumentUpdateEventArgs e)
        {
            CreateBatchNumbers(e);
        }

        /// <summary>
        /// Only runs when a user's client called the function. Creates one batch per source for
        /// entries with an empty serial number and writes it onto them.
        /// </summary>
        private void CreateBatchNumbers(SklPohybNavDokl.RelatedDocumentUpdateEventArgs e)
        {
            if (!_Cwl.IsClient) return;


            // Per-warehouse cache of the default batch folder, so that attribute is read once per
            // warehouse.
            Dictionary<int, int> porSarziNaSklad = new Dictionary<int, int>();
            // Per-source cache of the created batch number and reference; a source that does not
            // track batches is stored as (0, null), so its SQL check also runs only once. It is
            // keyed by source alone, so the warehouse of the first empty-serial entry for a source
            // decides.
            Dictionary<int, (int sarze, string reference)> zdrojNaVsc = new Dictionary<int, (int sarze, string reference)>();

            for (int i = 0; i < e.RelatedDocumentInst.Entries.RowCount(); i++)
            {
                // Entries that already carry a serial number are left untouched.
                if (!e.RelatedDocumentInst.Entries.IsNull(i, "vyrobni_cislo")) continue;
                int zdroj = e.RelatedDocumentInst.Entries.GetRelation(i, "zdroj");
                if (!zdrojNaVsc.ContainsKey(zdroj))
                {
                    int sklad = e.RelatedDocumentInst.Entries.GetRelation(i, "sklad");

                    DbParameter pSklad = sklad.ToDbParameter("Sklad");
                    DbParameter pZdroj = zdroj.ToDbParameter("Zdroj");

                    // ISNULL lets the warehouse-state setting win over the stock card setting; the
                    // LEFT JOIN keeps the card's value when the source has no state row in this
                    // warehouse.
                    string sql = $@"
                        SELECT
	                        ISNULL(ssk.sledovat_sarze, kks.sledovat_sarze)
                        FROM lcs.kmenova_karta_skladu kks
	                        LEFT OUTER JOIN lcs.stav_sk ssk ON ssk.zdroj = kks.cislo_subjektu
		                        AND ssk.sklad = {pSklad}
                        WHERE kks.cislo_subjektu = {pZdroj}";

                    string sledovatSarze = SqlSelect.GetValue<string>(sql, pSklad, pZdroj);

                    int cisloSarze = 0;
                    string referenceSarze = null;

                    // Only the value A creates a batch; any other value, including null, leaves
                    // the cached batch at 0.
                    if (sledovatSarze == "A")
                    {
                        if (!porSarziNaSklad.ContainsKey(sklad))
                        {
                            int porSarzi = SqlSelect.GetAttribute<int>(151, sklad, "por_sarzi");
                            // A zero or negative folder number raises the error naming the
                            // warehouse.
                            if (!(porSarzi > 0))
                                Message.Error("Sklad '%0' nemá zadaný výchozí pořadač šarží.", SqlSelect.GetReference(sklad));
                            porSarziNaSklad.Add(sklad, porSarzi);
                        }
                        int porId = porSarziNaSklad[sklad];
                        using (var vscInst = NrsInstance.GetInstance(161, porId))
                        {
                            // Reset prepares a new record in the folder; the source and type S are
                            // set before Update stores it, after which RecordNumber and Reference
                            // identify the new batch.
                            vscInst.Reset();
                            vscInst.DataContainer.SetRelation(vscInst.Master, 0, "zdroj", zdroj);
                            vscInst.DataContainer.SetItem(vscInst.Master, 0, "typ", "S");
                            vscInst.Update();
                            cisloSarze = vscInst.RecordNumber;
                            referenceSarze = vscInst.Reference;
                        }

                    }
                    zdrojNaVsc.Add(zdroj, (cisloSarze, referenceSarze));
                }

                (int sarze, string reference) = zdrojNaVsc[zdroj];

                // Example: three empty-serial entries of one tracked source all get the same
                // batch, while entries of an untracked source keep sarze 0 and stay empty.
                if (sarze > 0)
                {
                    e.RelatedDocumentInst.DataContainer.SetRelation(e.RelatedDocumentInst.Entries, i, "vyrobni_cislo", sarze);

                    int uld = e.RelatedDocumentInst.Entries.GetRelation(i, "pohyb_polozka");
                    if (uld > 0)
                    {
                        // Reads the sample relation of the linked movement item, 0 when absent;
                        // the sample record is then retrieved and its sarze text set to the batch
                        // reference, not the number.
                        int vzorek = SqlSelect.GetAttribute<int>(213, uld, "vzorek", AttributeTypes.Relation, 0);
                        if (vzorek > 0)
                        {
                            using (var inst = NrsInstance.GetInstance(22546))
                            {
                                inst.Retrieve(vzorek);
                                inst.DataContainer.SetItem(inst.Master, 0, "sarze", reference);
                                inst.Update();
                            }
                        }
                    }
                }
            }
        }
    }
}
