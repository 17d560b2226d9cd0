/*
 * Runs after a warehouse document is realized, but only for documents with no financial entry,
 * without correction, and realized as a whole. For each entry with a consignment in a stock where
 * sledovat_uz_id1 is "A", it moves the consignment (class 22351) to state 20 and aligns its batch
 * with the entry. It then links the consignment to samples (class 22546) of the entry's production
 * order and may create a new sample, depending on the order's cetnost_mereni. Finally it saves the
 * document if it changed and always calls Globals.VratneObaly.
 */
using Noris.Kernel;
using Noris.Srv;
using System;
using System.Data;
using System.Linq;
using Arg = Noris.LCS.Warehouse.WhDocFncRealizeBaseCwl.ActionsAfterRealizeEventArgs;
using WeakReference = System.WeakReference;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// RealizacePrijemkyFE
    /// </summary>
    public class RealizacePrijemkyFE : IFunctionExtender
    {
        /// <summary>
        /// The cowley is held only through a weak reference, and the handler reads it again through
        /// Cowley when it runs.
        /// </summary>
        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cowley = new WeakReference(sender);
            Cowley.ActionsAfterRealizeAfterEvent += ActionsAfterRealizeAfter;
        }

        private WeakReference __Cowley;
        private Noris.LCS.Warehouse.WhDocFncRealizeBaseCwl Cowley => (__Cowley != null && __Cowley.IsAlive ? __Cowley.Target : null) as Noris.LCS.Warehouse.WhDocFncRealizeBaseCwl;

        private void ActionsAfterRealizeAfter(object sender, Arg e)
        {
            // A single entry with financni_doklad other than "N" marks the whole document as
            // financial and skips all consignment handling.
            var isFinancialDoc = e.Inst.Entries.AsEnumerable().Any(x => x.GetItem<string>("financni_doklad", "N") != "N");
            var korekce = e.Inst.Master.GetItem<string>(0, "korekce", "N") == "A";

            // Realizing only the entries also skips the consignment handling, but the save and
            // VratneObaly below still run.
            if (!isFinancialDoc && !korekce && !e.DocToReal.RealizeOnlyEntries)
            {
                for (var i = 0; i < e.Inst.Entries.Rows.Count; i++)
                {
                    var uz_id1 = e.Inst.Entries.GetItemInt32(i, "uz_id1");

                    if (uz_id1 > 0)
                    {
                        var sklad = e.Inst.Entries.GetItemInt32(i, "sklad");
                        var zdroj = e.Inst.Entries.GetItemInt32(i, "zdroj");
                        // The sledovat_uz_id1 flag is read from the stock row of this entry's
                        // store and item. Only "A" enables the handling for the entry.
                        var querySledovat = "select sledovat_uz_id1 from lcs.stav_sk where sklad = " + sklad.ToSql() + " and zdroj = " + zdroj.ToSql();

                        if (SqlSelect.GetString(querySledovat) == "A")
                        {
                            // Změna stavu zásilky na "Na skladě"
                            using (var inst = NrsInstance.GetInstance(22351))
                            {
                                inst.Retrieve(uz_id1);

                                var stavZasilky = inst.Master.GetItemInt32(0, "stav_zasilky");

                                // State 20 is left as it is, and states 10 and 30 are moved to 20.
                                // State 40 and any other state report an error against the
                                // consignment.
                                switch (stavZasilky)
                                {
                                    case 20:
                                        break;
                                    case 10:
                                    case 30:
                                        inst.DataContainer.SetItem(inst.Master, 0, "stav_zasilky", 20);
                                        break;
                                    case 40:
                                        Message.ErrorWithContext(22351, 22300, uz_id1, "Balení '%0' je stornováno.", SqlSelect.GetReference(uz_id1));
                                        break;
                                    default:
                                        Message.ErrorWithContext(22351, 22300, uz_id1, "Balení '%0' je ve stavu, který neumožňuje jeho přijetí.", SqlSelect.GetReference(uz_id1));
                                        break;
                                }

                                var sarzeEntry = e.Inst.Entries.GetItemInt32(i, "vyrobni_cislo");
                                var sarzeMaster = inst.Master.GetItemInt32(0, "sarze");

                                // Example: an entry batch of 57 against an empty consignment batch
                                // (0) writes 57 to the consignment. Against a consignment batch of
                                // 61 it reports the mismatch and keeps 61.
                                if (sarzeEntry != sarzeMaster)
                                {
                                    if (sarzeMaster == 0 /* je nevyplněné */)
                                    {
                                        inst.DataContainer.SetItem(inst.Master, 0, "sarze", sarzeEntry);
                                    }
                                    else
                                    {
                                        Message.ErrorWithContext(22351, 22300, uz_id1, "Šarže na balení '%0' se liší od šarže na příjemce.", SqlSelect.GetReference(uz_id1));
                                    }
                                }

                                // The consignment is saved only if a state or batch value was set,
                                // so one already in state 20 with a matching batch is not written.
                                if (inst.HasChanges)
                                    inst.Update();
                            }

                            // Runs after the consignment is saved, so linking and sample creation
                            // see its updated state and batch.
                            BindBaleniPrirazena(e.Inst, i);
                            CreateVzorek(e.Inst, i);
                        }
                    }
                }
            }

            // The document is saved once after the loop, and only if it has pending changes.
            if (e.Inst.HasChanges)
                e.Inst.Update();

            // Called for every realization, including the financial, correction and entries-only
            // cases skipped above.
            Globals.VratneObaly(e, Cowley);
        }

        /// <summary>
        /// Uses only the first production order the entry links through relation 9280.
        /// cetnost_mereni "P" links the consignment to every sample of that order. "J1" links it
        /// only to samples that already have a consignment in relation 24883. Any other value links
        /// nothing.
        /// </summary>
        private void BindBaleniPrirazena(LCS.Warehouse.IWhdInst inst, int i)
        {
            inst.EntriesRelations.GetRelations(9280, i, out Int32Array vyrobniPrikazy);

            if (!vyrobniPrikazy.Any())
            {
                return;
            }

            var vyrobniPrikaz = vyrobniPrikazy.First();

            var cetnostMereni = SqlSelect.GetAttribute<string>(1188, vyrobniPrikaz, "cetnost_mereni", Noris.Repo.Classes.AttributeTypes.Uda, "N");

            switch (cetnostMereni)
            {
                case "P":
                    {
                        var baleni = inst.Entries.GetRelation(i, "uz_id1");

                        BindBaleniPrirazena(vyrobniPrikaz, baleni);
                    }
                    break;

                case "J1":
                    {
                        var baleni = inst.Entries.GetRelation(i, "uz_id1");

                        BindBaleniPrirazena(vyrobniPrikaz, baleni, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Finds the class 22546 records whose vyrobni_prikaz is the given order. For each one it
        /// adds relation 25098 to the consignment and saves that record separately.
        /// </summary>
        private void BindBaleniPrirazena(int vyrobniPrikaz, int baleni, bool jenNavazaneBaleni = false)
        {
            var vyrobniPrikazParam = vyrobniPrikaz.ToDbParameter("VyrobniPrikaz");

            var query = $@"
                SELECT
                    cislo_subjektu
                FROM {Noris.Repo.Classes.GetInfo(22546).MasterTable}
                WHERE vyrobni_prikaz = {vyrobniPrikazParam}";

            var results = SqlSelect.GetValues<int>(query, new[] { vyrobniPrikazParam });

            int[] navazanaBaleni = null;

            if (results.Count < 0)
            {
                return;
            }
            
            using (var inst = NrsInstance.GetInstance(22546))
            {
                foreach (var result in results)
                {
                    inst.Retrieve(result);

                    // Fills navazanaBaleni with the relation 24883 companions of the sample just
                    // retrieved; only its count is used below.
                    inst.MasterRelations.GetRelations(24883, RelationSide.CompanionToRecord, ref navazanaBaleni);

                    // Without the restriction every sample is linked. With it, only samples that
                    // have at least one relation 24883 companion are linked.
                    if (!jenNavazaneBaleni || jenNavazaneBaleni && navazanaBaleni.Count() > 0)
                    {
                        inst.DataContainer.AddDynamicRelation(25098, baleni, RelationSide.CompanionToRecord);

                        inst.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Creates one new sample in the first folder of class 22546 when IsVzorekRequired says so.
        /// The sample gets state "V", specification and material type from the material's reference
        /// and name, the production order, relation 24883 to the consignment and, if present, the
        /// consignment's batch.
        /// </summary>
        private void CreateVzorek(LCS.Warehouse.IWhdInst inst, int i)
        {
            inst.EntriesRelations.GetRelations(9280, i, out Int32Array vyrobniPrikazy);

            if (!vyrobniPrikazy.Any())
            {
                return;
            }

            var vyrobniPrikaz = vyrobniPrikazy.First();

            var cetnostMereni = SqlSelect.GetAttribute<string>(1188, vyrobniPrikaz, "cetnost_mereni", Noris.Repo.Classes.AttributeTypes.Uda, "N");

            // The document's own record number is passed so that this receipt is left out of the
            // count of earlier receipts.
            if (!IsVzorekRequired((int)inst.RecordNumber, vyrobniPrikaz, cetnostMereni))
            {
                return;
            }
            
            var materialRecordNumber = inst.Entries.GetRelation(i, "zdroj");

            string specifikace = null, typMateriulu = null;
            SqlSelect.GetRefName(materialRecordNumber, ref specifikace, ref typMateriulu);

            var uz_id1 = inst.Entries.GetRelation(i, "uz_id1");

            using (var instVzorky = NrsInstance.GetInstance(22546, Noris.Repo.Classes.GetClassFirstFolder(22546)))
            {
                instVzorky.Reset();

                instVzorky.DataContainer.SetItem(instVzorky.Master, 0, "stav", "V");
                instVzorky.DataContainer.SetItem(instVzorky.Master, 0, "specifikace", specifikace);
                instVzorky.DataContainer.SetItem(instVzorky.Master, 0, "typ_materialu", typMateriulu);
                instVzorky.DataContainer.SetRelation(instVzorky.Master, 0, "vyrobni_prikaz", vyrobniPrikaz);
                instVzorky.DataContainer.AddDynamicRelation(24883, uz_id1, RelationSide.CompanionToRecord);

                // Reads the consignment's sarze record number, which is 0 when no batch is set.
                var isSarzaNull = SqlSelect.GetAttribute<int>(22351, uz_id1, "sarze", Noris.Repo.Classes.AttributeTypes.Simple, 0);

                if (isSarzaNull > 0)
                {
                    // The batch record number is stored as its reference text, obtained for class
                    // 161.
                    instVzorky.DataContainer.SetItem(instVzorky.Master, 0, "sarze", SqlSelect.GetReference(isSarzaNull, 161));
                }
                
                instVzorky.Update();
            }
        }

        /// <summary>
        /// "P" and "N" never require a sample, and plain "K" always does. For other values it
        /// counts distinct consignments on realized entries (typ 1, stav 1) of other receipts
        /// linked to the same production order. A count of zero always requires a sample. "J"
        /// followed by a comma list requires one when count + 1 is in the list. "K" followed by a
        /// number requires one when the count is a multiple of it. Any other value gives false.
        /// </summary>
        private bool IsVzorekRequired(int prijemka, int vyrobniPrikaz, string cetnostMereni)
        {
            DbParameter prijemkaParam;
            DbParameter vyrobniPrikazParam;
            DbParameter typPrijemkaParam;
            DbParameter stavRealizovanoParam;

            switch (cetnostMereni)
            {
                case "P":
                case "N":
                    return false;
                case "K":
                    return true;
            }

            prijemkaParam = prijemka.ToDbParameter("Prijemka");
            vyrobniPrikazParam = vyrobniPrikaz.ToDbParameter("VyrobniPrikaz");

            // typ and stav are compared as the string "1" in the query.
            typPrijemkaParam = "1".ToDbParameter("TypPrijemka");
            stavRealizovanoParam = "1".ToDbParameter("StavRealizovano");

            var query = $@"
                SELECT
	                COUNT(DISTINCT prijemka_pol.uz_id1)
                FROM lcs.sk_polozka prijemka_pol
	                JOIN lcs.objektsubjekt os_vp ON os_vp.cislo_vztahu = 9280 /*Výrobní příkaz*/
		                AND os_vp.cislo_dokladu = prijemka_pol.cislo_subjektu
		                AND os_vp.cislo_objektu = prijemka_pol.cislo_objektu
                WHERE prijemka_pol.cislo_subjektu != {prijemkaParam}
	                AND os_vp.cislo_subjektu = {vyrobniPrikazParam}
	                AND prijemka_pol.typ = {typPrijemkaParam}
	                AND prijemka_pol.stav = {stavRealizovanoParam}";

            // The count is of distinct consignments, not documents, and defaults to 0.
            var pocetPrijemek = SqlSelect.GetValue<int>(query, 0, prijemkaParam, vyrobniPrikazParam, typPrijemkaParam, stavRealizovanoParam);

            if (pocetPrijemek == 0)
            {
                return true;
            }

            if (cetnostMereni.StartsWith("J"))
            {
                // Every part after "J" must be an integer, because int.Parse throws on anything
                // else.
                var pomer = cetnostMereni.Substring(1).Split(',');
                var pomerNebereNulu = pomer.Select(int.Parse).ToList();

                // Example: with "J1,3" and 2 earlier consignments, 2 + 1 = 3 is in the list, so a
                // sample is required. With 3 earlier consignments, 4 is not in the list, so none
                // is.
                return pomerNebereNulu.Contains(pocetPrijemek + 1);
            }
            else if (cetnostMereni.StartsWith("K"))
            {
                var pocetCisluBezZacatecniNuly = int.Parse(cetnostMereni.Substring(1));

                // Example: with "K3", 6 earlier consignments give 6 % 3 = 0, so a sample is
                // required, while 4 earlier consignments give 1, so none is.
                return pocetPrijemek % pocetCisluBezZacatecniNuly == 0;
            }

            return false;
        }
    }
}
