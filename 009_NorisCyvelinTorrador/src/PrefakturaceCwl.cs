/*
 * Creates issued invoices from received invoices that a stored procedure selects. Prefakturace
 * runs the procedure and checks the rows against the user's selection in RecordNumbers, when there
 * is one. It then opens one transaction and groups the rows by poradac, organizace and
 * cislo_subjektu, and DsGroupVisitor calls VytvoreniDokladu once per group. Each callback builds
 * one issued invoice: the header comes from the group's first row and there is one entry per row.
 * It saves the invoice, links the source items to it and adds the new record number to ResultSet.
 * RecordNumbers is shared state: when it is non-empty it narrows both the count shown to the user
 * and the groups that get processed.
 */
namespace Noris.Cyvelin.Torrador
{
    using Noris.Cyvelin.Srv;
    using Noris.Cyvelin.Srv.Extensions;
    using static Noris.Repo.Classes;
    using Noris.Srv;
    using System;
    using System.Data;
    using System.Linq;
    using Cyvelin = global::Cyvelin;


    /// <summary>
	/// Class PrefakturaceCwl.
	/// </summary>
    public class PrefakturaceCwl : NrsCowley
    {

        /// <summary>
        /// Vytvoření prefaktury
        /// </summary>
        public void Prefakturace()
        {
            // Each result row carries both received-invoice header columns and item columns. The
            // callback reads header values from the first row of a group and item values from
            // every row.
            Datastore retVal = SqlSelect.RetrieveDatastore("EXECUTE lcs.nsp_22_prefakturace");

            // A non-empty selection turns on validation against it. An empty selection means
            // everything the procedure returned is processed.
            if (RecordNumbers.Count > 0)
            {
                // Kontrola, že jsou FD ve stavu Zaúčtována
                var param = new DbParameter("RecordNumbers", RecordNumbers);
                // The parameter interpolated into the IN list is the same object that is passed to
                // GetStringArray, so the selected record numbers make up that list.
                string sql = $@"
                    SELECT
	                    reference_subjektu
                    FROM lcs.faktura_dosla_hlavicka
                    WHERE stav != '1' /*Zaúčtováno*/ AND cislo_subjektu IN ({param})";

                // Collects the references of selected received invoices whose stav is anything
                // other than '1'. The inline SQL comment marks '1' as the posted state.
                SqlSelect.GetStringArray(sql, new[] { param }, out StringArray nezauctovanaFD);
                if (nezauctovanaFD.Count > 0)
                {
                    Message.Error("Funkci lze spustit pouze nad doklady ve stavu 'Zaúčtováno'. Seznam nezaúčtovaných faktur došlých: %0.", string.Join(", ", nezauctovanaFD));
                }

                // Counts distinct source invoices among the procedure rows that belong to the
                // selection. For example, rows for invoices 5, 5 and 7 with the selection {5, 9}
                // give 1.
                int pocet = retVal.AsEnumerable()
                    .Select(x => Datastore.GetRelation(x, "cislo_subjektu"))
                    .Where(x => RecordNumbers.Contains(x))
                    .Distinct()
                    .Count();

                if (pocet == 0) Message.Error("Nebyly dohledány žádné FD k přefakturaci.");
                Message.Info("Nalezeno %0 FD určených k přefakturaci.", pocet);
            }
            else
            {
                // With no selection and no rows, the method reports and returns before any
                // transaction is opened.
                if (retVal.RowCount() == 0)
                {
                    Message.Info("Nebyly dohledány žádné FD k přefakturaci.");
                    return;
                }

                // Counts distinct cislo_subjektu over all rows. For example, rows for 5, 5 and 7
                // give 2.
                int pocet = retVal.AsEnumerable()
                    .Select(x => Datastore.GetRelation(x, "cislo_subjektu"))
                    .Distinct()
                    .Count();

                Message.Info("Nalezeno %0 FD určených k přefakturaci.", pocet);
            }

            try
            {
                // Every invoice created by the callbacks is written inside this single
                // transaction.
                DbTransaction.Current.Begin();

                string poradacField = "poradac";
                string orsField = "organizace";
                string aliasField = "cislo_subjektu";
                // Because cislo_subjektu is part of the key, the rows of one group share a source
                // invoice, its folder and its organization. cislo_radky is passed as the fourth
                // argument.
                var fdGrouper = new DsGroupVisitor(retVal, VytvoreniDokladu, $"{poradacField},{orsField},{aliasField}", "cislo_radky");
                // Calls VytvoreniDokladu for each group found in retVal.
                fdGrouper.Grouping();

                // Reached only when grouping returns without an NrsException escaping the
                // callbacks.
                DbTransaction.Current.SetComplete();
            }
            catch (NrsException)
            {
                // Inside a nested transaction the exception is rethrown, so the outer level
                // decides. At top level it is absorbed, and finally then ends the transaction
                // without SetComplete having been called.
                if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested)
                    throw;
            }
            finally
            {
                // End runs on every path, but only while a transaction is active.
                if (DbTransaction.IsTransaction)
                    DbTransaction.Current.End();
            }
        }

        /// <summary>
        /// Handles one group: the rows from e.StartGroup to e.EndGroup inclusive in e.View, all
        /// from the same received invoice.
        /// </summary>
        private void VytvoreniDokladu(DsGroupVisitor.DsGroupEventArgs e)
        {
            // Header values are taken from the first row only. The grouping key makes poradac,
            // organizace and cislo_subjektu common to every row of the group.
            var row = e.View[e.StartGroup].Row;
            // fd is the source invoice record number, or 0 when the column is empty.
            int fd = Datastore.GetItem<int>(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.TableAlias, 0);
            // The issued invoice is created in the folder named by the source invoice's poradac.
            int poradac = Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.Poradac);

            // With a selection, groups for invoices outside it are skipped, because the procedure
            // can return more invoices than were selected.
            if (RecordNumbers.Count > 0 && !RecordNumbers.Contains(fd)) return;

            try
            {
                // The using block disposes the instance on both success and failure.
                using (var inst = NrsInstance.GetInstance(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.TableNumber, poradac))
                {
                    // Reset comes first so the folder defaults are in place before the company and
                    // other values below overwrite them.
                    inst.Reset();
                    int company_id = inst.Configuration.GetRelation(Noris.Repo.Owner.AtrAlias_CompanyID);

                    // Company and the own VAT number (taken from the company's TrnRecordNumber)
                    // are set only when the configuration gives a positive company id.
                    if (company_id > 0)
                    {
                        inst.DataContainer.SetRelation(inst.Master, 0, Noris.Repo.Owner.AtrAlias_CompanyID, company_id);
                        inst.DataContainer.SetRelation(inst.Master, 0, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.AttributeName.DicVlastni, Noris.Repo.Owner.GetInfo(company_id).TrnRecordNumber);
                    }
                    inst.DataContainer.SetRelation(inst.Master, 0, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.AttributeName.Organizace, Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.Organizace));


                    // The organization is read back from the master after it is set, so the bank
                    // lookup uses the value actually stored. The currency defaults to "CZK",
                    // matching ISNULL(kod_meny, 'CZK') in the query.
                    DbParameter orgNum = new DbParameter("Organizace", inst.Master.GetRelation(0, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.AttributeName.Organizace));
                    DbParameter currencyCode = new DbParameter("KodMeny", inst.Master.GetItem<string>(0, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.AttributeName.KodMeny, "CZK"));
                    // Picks the unlocked bank account (zamek 'N' or null) of that organization and
                    // currency with the highest cislo_subjektu.
                    string sql = $@"
                        SELECT TOP 1
                            cislo_subjektu
                        FROM lcs.bankovni_spojeni_cizi
                        WHERE ISNULL(zamek, 'N') = 'N'
                            AND cislo_organizace = {orgNum}
                            AND ISNULL(kod_meny, 'CZK') = {currencyCode}
                        ORDER BY cislo_subjektu DESC";
                    // The query returns 0 when nothing matches. In that case the bank field keeps
                    // whatever Reset put there.
                    int bankovniSpojeniOrganizace = SqlSelect.GetValue<int>(sql, 0, orgNum, currencyCode);
                    if (bankovniSpojeniOrganizace != 0) inst.DataContainer.SetRelation(inst.Master, 0, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.AttributeName.CisloBankovniSpojeni, bankovniSpojeniOrganizace);

                    // Dates are copied as nullable, so a missing source date is passed on as null.
                    inst.DataContainer.SetItem(inst.Master, 0, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.AttributeName.DatumPoriz, Datastore.GetItem<DateTime?>(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.DatumPoriz));
                    inst.DataContainer.SetItem(inst.Master, 0, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.AttributeName.DatumDuzp, Datastore.GetItem<DateTime?>(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.DatumDuzp));


                    Int32Array konsolidace = null;
                    // Fills konsolidace with left-side records related to the source organization.
                    // The header and every entry use it as the fallback consolidation partner.
                    SqlSelect.GetRecordsForRelation(Cyvelin.LCS.Interface.Tables.L_Konsolidacni_Vztah_Partneri.TableNumber, Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.Organizace), RelationSide.rsLeft, ref konsolidace);

                    inst.DataContainer.SetRelation(inst.Master, 0, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.AttributeName.Utvar, Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.HeaderUtvar));
                    inst.DataContainer.SetRelation(inst.Master, 0, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.AttributeName.ObchodniPripad, Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.HeaderObchodniPripad));
                    inst.DataContainer.SetRelation(inst.Master, 0, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.AttributeName.Aktivita, Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.HeaderAktivita));

                    // A relation is replaced only when the source value is positive. The existing
                    // relation is deleted first, so adding the new one leaves a single link.
                    if (Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.HeaderNakladovyOkruh) > 0)
                    {
                        inst.MasterRelations.DeleteRelations(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.ER_NakladovyUkol_HeaderNumber, RelationSide.rsLeft);
                        inst.DataContainer.AddDynamicRelation(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.ER_NakladovyUkol_HeaderNumber, Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.HeaderNakladovyOkruh), RelationSide.rsLeft);
                    }
                    if (Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.HeaderOkruhCinnosti) > 0)
                    {
                        inst.MasterRelations.DeleteRelations(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.ER_PrimVyd_HeaderOkruhCinnosti, RelationSide.rsLeft);
                        inst.DataContainer.AddDynamicRelation(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.ER_PrimVyd_HeaderOkruhCinnosti, Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.HeaderOkruhCinnosti), RelationSide.rsLeft);
                    }
                    // The source header's consolidation relation takes priority. Otherwise the
                    // first partner in konsolidace is used, and when neither exists the relation
                    // stays as it was.
                    if (Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.HeaderKonsolidacniVztah) > 0)
                    {
                        inst.MasterRelations.DeleteRelations(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.ER_KonsolidacniVztah_Partner_HeaderNumber, RelationSide.rsLeft);
                        inst.DataContainer.AddDynamicRelation(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.ER_KonsolidacniVztah_Partner_HeaderNumber, Datastore.GetRelation(row, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Hlavicka.AttributeName.HeaderKonsolidacniVztah), RelationSide.rsLeft);
                    }
                    else
                    {
                        if (konsolidace.Count > 0)
                        {
                            inst.MasterRelations.DeleteRelations(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.ER_KonsolidacniVztah_Partner_HeaderNumber, RelationSide.rsLeft);
                            inst.DataContainer.AddDynamicRelation(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Hlavicka.ER_KonsolidacniVztah_Partner_HeaderNumber, konsolidace.First(), RelationSide.rsLeft);
                        }
                    }

                    // Links the new document to the source invoice fd through the
                    // record-relationship table.
                    inst.DataContainer.AddDynamicRelation(Noris.Repo.SubjectHierarchy.SisRecordRelationship.Number, fd, RelationSide.rsLeft);

                    // tc collects the distinct source item numbers of the group. AddWhenNotExists
                    // drops repeats.
                    var tc = new Int32Array();
                    for (int r = e.StartGroup; r <= e.EndGroup; r++)
                    {
                        var dataRow = e.View[r].Row;
                        int polozka = Datastore.GetItem<int>(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.TableAlias, 0);
                        tc.AddWhenNotExists(polozka);

                        // Maps the source VAT rate to a VAT code. A non-null rate with no matching
                        // code raises message LCSHEIQ000050. A null rate passes with an empty
                        // code.
                        decimal? sazbaDph = Datastore.GetItem<decimal?>(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.SazbaDph);
                        string kodDph = ((Noris.LCS.PrimaryVATDocument.PvdInst)inst).GetVatCodeFromVatRate(sazbaDph);
                        if (sazbaDph != null && string.IsNullOrEmpty(kodDph)) Message.Error(Message.GetMessage("LCSHEIQ000050", sazbaDph));

                        // NewEntry returns the row index that all the entry setters below use.
                        int entry = inst.NewEntry();
                        inst.DataContainer.SetItem(inst.Entries, entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.KodDph, kodDph);
                        inst.DataContainer.SetRelation(inst.Entries, entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.Protiucet, Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.Protiucet));
                        // The counter-account is copied twice: to Protiucet and to the
                        // user-defined entry attribute whose name starts with
                        // GetUdaEntriesPrefix(), which keeps the original account.
                        inst.DataContainer.SetRelation(inst.Entries, entry, inst.GetUdaEntriesPrefix() + Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.VlastniPuvodniUcet, Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.Protiucet));
                        // Quantity and base price fall back to zero when the source value is
                        // missing.
                        inst.DataContainer.SetItem(inst.Entries, entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.Pocet, Datastore.GetItem<decimal>(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.Pocet, decimal.Zero));
                        inst.DataContainer.SetItem(inst.Entries, entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.Nazev, Datastore.GetItem<string>(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.Nazev));
                        inst.DataContainer.SetItem(inst.Entries, entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.CenaZaklad, Datastore.GetItem<decimal>(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.CenaZaklad, decimal.Zero));

                        inst.DataContainer.SetRelation(inst.Entries, entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.InvestMajetek, Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.InvestMajetek));
                        inst.DataContainer.SetRelation(inst.Entries, entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.Utvar, Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.Utvar));
                        inst.DataContainer.SetRelation(inst.Entries, entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.ObchodniPripad, Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.ObchodniPripad));
                        inst.DataContainer.SetRelation(inst.Entries, entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.Aktivita, Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.Aktivita));

                        // Entry relations follow the same delete-then-add pattern as the header.
                        // The consolidation fallback to konsolidace mirrors the header logic.
                        if (Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.NakladovyOkruh) > 0)
                        {
                            inst.EntriesRelations.DeleteRelations(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.ER_PrimVydNakUk_Polozka_Number, entry);
                            inst.DataContainer.AddDynamicEntryRelation(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.ER_PrimVydNakUk_Polozka_Number, Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.NakladovyOkruh), entry);
                        }
                        if (Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.OkruhCinnosti) > 0)
                        {
                            inst.EntriesRelations.DeleteRelations(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.ER_PrimVydOkrCin_Polozka_Number, entry);
                            inst.DataContainer.AddDynamicEntryRelation(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.ER_PrimVydOkrCin_Polozka_Number, Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.OkruhCinnosti), entry);
                        }
                        if (Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.KonsolidacniVztah) > 0)
                        {
                            inst.EntriesRelations.DeleteRelations(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.ER_KonsolidacniVztah_Partner_Polozka, entry);
                            inst.DataContainer.AddDynamicEntryRelation(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.ER_KonsolidacniVztah_Partner_Polozka, Datastore.GetRelation(dataRow, Cyvelin.LCS.Interface.Tables.L_Faktura_Dosla_Polozky.AttributeName.KonsolidacniVztah), entry);
                        }
                        else
                        {
                            if (konsolidace.Count > 0)
                            {
                                inst.EntriesRelations.DeleteRelations(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.ER_KonsolidacniVztah_Partner_Polozka, entry);
                                inst.DataContainer.AddDynamicEntryRelation(Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.ER_KonsolidacniVztah_Partner_Polozka, konsolidace.First(), entry);
                            }
                        }

                        //// Podklad (FDPolozka, Fdhlavicka)
                        inst.Entries.SetItem(entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.Podklad, fd);
                        // Podklad and PodkladPolozka record the source header and source item on
                        // each entry.
                        inst.Entries.SetItem(entry, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.AttributeName.PodkladPolozka, polozka);
                    }

                    // The record number exists only after Update, so the item links and ResultSet
                    // have to come after it.
                    inst.Update();
                    inst.MessageInfoWithContext("Založen nový záznam.");

                    // TAB RELATION OD FDPOLOZKY NA SISDokumentRecord
                    if (tc.Count > 0)
                    {
                        foreach (int sisr in tc)
                        {
                            // For each source item, adds a relation that ties fd, that item and
                            // the new invoice together.
                            SqlSelect.AddDynamicEntryRelation(fd, sisr, inst.RecordNumber, Cyvelin.LCS.Interface.Tables.L_Faktura_Vydana_Polozky.ER_KonsolidacniFD_To_SISDocumentPolozky_Number);
                        }
                    }

                    // Collects each created invoice into the result set.
                    ResultSet.Add(inst.RecordNumber);
                }
            }
            catch (NrsException)
            {
                // Reports the failure against the source invoice fd, in its own folder of class
                // 46.
                Message.ErrorWithContext(46, SqlSelect.GetFolderNumber(46, fd), fd, "Při zpracovávání záznamu došlo k chybě.");
            }
        }
    }
}
