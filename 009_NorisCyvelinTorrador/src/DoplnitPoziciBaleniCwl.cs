/*
 * Assigns packing positions to the items of the current stock document on a dynamic page and
 * writes them back to the document. Init accepts only documents whose "stav" attribute is "1".
 * InitDynamicPage loads the Master and Entries datastores for the same record and pads Entries
 * with default rows. The event handlers copy the header's sample flag and package to the rows and
 * limit which items can be picked as a row's source. They also re-apply cell protection after each
 * change. DoplnitPoziciBaleni then writes each filled row onto a duplicated document item in one
 * transaction, creating or updating a shipment and an optional sample for each row, and afterwards
 * deletes samples whose rows are no longer flagged.
 */
using Noris.UI.DynamicPage_Data;
using Noris.Cyvelin.Srv.Extensions;
using Noris.Srv;
using RepCls = Noris.Repo.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Doplnění pozic balení
    /// </summary>
    public class DoplnitPoziciBaleniCwl : NrsCowley
    {
        /// <summary>Datastore s pozicemi balení</summary>
        protected Datastore EntriesDs { get { return this.DataContainer.Datastores["Entries"]; } }

        /// <summary>Datastore s hlavičkou</summary>
        protected Datastore MasterDs { get { return this.DataContainer.Datastores["Master"]; } }

        /// <summary>
        /// Supplier from the header, written onto every shipment that CreateUpdateWmsZasilka saves.
        /// </summary>
        protected int MasterDs_Dodavatel { get { return MasterDs.GetRelation(0, "dodavatel"); } }

        /// <summary>
        /// Header "A"/"N" flag, read as "N" when empty; new rows take it as je_vzorek, and changing
        /// it rewrites je_vzorek on every row.
        /// </summary>
        protected string MasterDs_OznacVsechnyVzorky { get { return MasterDs.GetItem<string>(0, "oznac_vsechny_vzorky", "N"); } }

        /// <summary>
        /// Header package, copied into each row's obal when a row is added and whenever the header
        /// value changes.
        /// </summary>
        protected int MasterDs_Obal { get { return MasterDs.GetRelation(0, "obal"); } }

        /// <summary>Inicializační metoda</summary>
        protected override void Init(InitEventArgs e)
        {
            Cyvelin.Srv.Globals.CheckRunable(this, true);
            // The state is read from the database for the record the page was opened on, so
            // unsaved changes elsewhere do not count; any value other than "1" reports the error.
            var stav = Noris.Srv.SqlSelect.GetAttribute<string>(ClassNumber, MasterRecordNumber, "stav");
            if (stav != "1")
                Message.Error("Doklad musí být ve stavu Realizováno.");
        }

        /// <summary>Inicializační metoda, která je volána při vytvoření dynamické stránky</summary>
        public override void InitDynamicPage(InitDynamicPageEventArgs e)
        {
            this.ChildControls.Get<DataForm>("Entries").EnableSelect = false;
            e.OnCloseQuery = false;

            // Both datastores are retrieved by the same master record number, and Entries must be
            // retrieved before the padding loop because the loop starts from its row count.
            MasterDs.Retrieve(MasterRecordNumber);

            EntriesDs.Retrieve(MasterRecordNumber);

            // Pads the grid to at least 24 rows: with 5 retrieved rows, 19 are added and numbered
            // 6 to 24; with 30 rows, none are added.
            for (int i = EntriesDs.RowCount(); i < 24; i++)
            {
                AddRow();
            }

            // Runs after padding so the added rows get protection too.
            Protect();
        }

        /// <summary>
        /// The position number is the row count after the insert, so with 3 rows present the new
        /// row gets 4; this assumes the existing rows are numbered 1 to n.
        /// </summary>
        protected void AddRow()
        {
            var row = EntriesDs.InsertRow();
            EntriesDs.SetItem(row, "cislo_pozice", EntriesDs.RowCount());
            // A new row starts with "N"; Protect reads "A" on a saved row as permission to change
            // its source.
            EntriesDs.SetItem(row, "zdroj_zmena", "N");
            EntriesDs.SetItem(row, "je_vzorek", MasterDs_OznacVsechnyVzorky);
            DataContainer.SetRelation(EntriesDs, row, "obal", MasterDs_Obal);
        }

        /// <summary>
        /// A saved row (cislo_objektu filled) has its source locked unless zdroj_zmena is "A", and
        /// zdroj_zmena can be edited only on saved rows. For example, a new row has an editable
        /// source and a locked flag, a saved row with "N" has a locked source and an editable flag,
        /// and a saved row with "A" has both editable.
        /// </summary>
        protected void Protect()
        {
            for (int i = 0; i < EntriesDs.RowCount(); i++)
            {
                bool noNew = !EntriesDs.IsNull(i, "cislo_objektu");
                bool isAdded = EntriesDs.GetItem<string>(i, "zdroj_zmena") == "A";

                EntriesDs.Form.CellStaticRelationProtect(i, "zdroj", noNew && !isAdded);
                EntriesDs.Form.CellProtect(i, "zdroj_zmena", !noNew);
            }
        }
        #region events

        /// <summary>
        /// Names the items whose changes raise item events: the header sample flag and the row flag
        /// zdroj_zmena. Split on a single name gives a one-element array.
        /// </summary>
        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            if (e.ActualDs == MasterDs)
            {
                e.AddItemNames("oznac_vsechny_vzorky".Split(','));
            }
            else if (e.ActualDs == EntriesDs)
            {
                e.AddItemNames("zdroj_zmena".Split(','));
            }
        }

        /// <summary>
        /// Re-applies protection after any data change, so setting zdroj_zmena to "A" unlocks that
        /// row's source at once.
        /// </summary>
        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            Protect();
        }

        protected override void RelationData(RelationDataEventArgs e)
        {
            switch (e.RelationColumnName)
            {
                case "zdroj":
                    // Server-side calls, and cells that already hold a value, use the plain
                    // relation lookup on the given class; only a client call on an empty cell
                    // opens the custom picker below.
                    if (!e.IsCalledFromClient || !e.ActualDs.IsNull(e.ActualRow, e.RelationColumnName))
                    {
                        e.ClassNumber = 343;
                    }
                    else
                    {
                        var doklad = MasterRecordNumber.ToDbParameter("Doklad");
                        var args = new List<DbParameter>() { doklad };

                        var nazev = string.Empty.ToDbParameter("Nazev");
                        var whereBySearch = false;
                        // Typed text becomes a prefix pattern, so "Box" matches names that start
                        // with "Box"; with no text, every candidate is listed.
                        if (!string.IsNullOrEmpty(e.NewValue))
                        {
                            nazev.Value = $"{e.NewValue}%";
                            args.Add(nazev);
                            whereBySearch = true;
                        }

                        // Lists the items of this document whose user-data position is still null,
                        // ordered by their original line number, together with the reference and
                        // name of each stock card.
                        var polozkyDs = Noris.Srv.SqlSelect.RetrieveDatastore($@"
                            SELECT
                                skp.zdroj AS cislo_subjektu,
                                skp.cislo_radky_vychozi,
                                kks.reference_subjektu,
                                kks.nazev_subjektu
                            FROM lcs.sk_polozka skp
                                JOIN lcs.uda_sk_polozka udaskp ON udaskp.cislo_subjektu = skp.cislo_subjektu
                                    AND udaskp.cislo_objektu = skp.cislo_objektu
                                JOIN lcs.kmenova_karta_skladu kks ON kks.cislo_subjektu = skp.zdroj
                            WHERE skp.cislo_subjektu = {doklad}
                                AND udaskp.cislo_pozice IS NULL
                                {(whereBySearch ? $"AND kks.nazev_subjektu LIKE {nazev}" : string.Empty)}
                            ORDER BY skp.cislo_radky_vychozi ASC", args);

                        int? useRow = null;
                        // Exactly one candidate is taken without a dialog; zero or several
                        // candidates open the list box, and with zero the list is empty.
                        if (polozkyDs.RowCount() == 1)
                        {
                            useRow = polozkyDs.GetRelation(0, "cislo_subjektu");
                        }

                        if (!useRow.HasValue)
                        {
                            // The list allows one selection, and because ColumnNameId is
                            // cislo_subjektu, the returned RowId is the source subject number that
                            // gets set on the row.
                            var listBoxArgs = new UI.ListBoxArgs
                            {
                                WindowTitle = "Výběr zdroje",
                                WindowWidth = 600,
                                WindowHeight = 300,
                                RowFilterVisible = true,
                                MultiRowSelectEnabled = false,
                                ColumnNameId = "cislo_subjektu",
                                DataTable = polozkyDs,
                                TemplateElements = new UI.ListBox.TemplateElement[]
                                {
                                    new UI.ListBox.TemplateElement
                                    {
                                        Name = "cislo_radky_vychozi",
                                        ColIndex = 0, RowIndex = 0,
                                        ElementContent = UI.ListBox.ElementContentType.ColumnValueWithName,
                                        Width = 40,
                                        FontStyle = UI.LayoutFontStyle.Bold
                                    },
                                    new UI.ListBox.TemplateElement
                                    {
                                        Name = "reference_subjektu",
                                        ColIndex = 1, RowIndex = 0,
                                        ElementContent = UI.ListBox.ElementContentType.ColumnValueWithName,
                                        Width = 500,
                                        FontStyle = UI.LayoutFontStyle.Italic
                                    },
                                    new UI.ListBox.TemplateElement
                                    {
                                        Name = "nazev_subjektu",
                                        ColIndex = 1, RowIndex = 1,
                                        ElementContent = UI.ListBox.ElementContentType.ColumnValueWithName,
                                        Width = 500,
                                        FontStyle = UI.LayoutFontStyle.Normal
                                    }
                                }
                            };
                            var result = Noris.Srv.ModalWindows.ListBox(listBoxArgs);
                            // A cancelled or empty selection yields null, so the cell stays
                            // unchanged.
                            useRow = result == null || !result.Any() ? null : (int?)result.First().RowId;
                        }

                        if (useRow.HasValue)
                        {
                            DataContainer.SetRelation(e.ActualDs , e.ActualRow , e.RelationColumnName , useRow);
                        }

                        // Called whether or not a value was set, after the custom picker has
                        // handled the event.
                        Message.StopProcess();
                    }
                    break;
                case "obal":
                    // The package lookup uses the same class number as the server-side source
                    // lookup.
                    e.ClassNumber = 343;
                    break;
            }
        }
        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "obal":
                    // Limits the package lookup to stock cards whose typ_kmen_karta is "V" or "O".
                    e.Omd.BrowseData.BigFilter.AddFilterExpression(0
                        , "lcs.kmenova_karta_skladu.typ_kmen_karta"
                        , $"lcs.kmenova_karta_skladu.typ_kmen_karta IN ({Format.ToSql("V")}, {Format.ToSql("O")})");
                    break;
            }
        }

        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            if (e.ActualDs == MasterDs)
            {
                switch (e.RelationData.RelationColumnName)
                {
                    case "obal":
                        // Overwrites the package on every row, including rows where the user
                        // changed it individually.
                        for (int row = 0; row < EntriesDs.RowCount(); row++)
                        {
                            DataContainer.SetRelation(EntriesDs, row, "obal", MasterDs_Obal);
                        }
                        break;
                }
            }
        }

        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            if (e.ActualDs == MasterDs)
            {
                switch (e.ActualItem)
                {
                    case "oznac_vsechny_vzorky":
                        // Rewrites je_vzorek on every row, including the empty padding rows.
                        foreach (DataRow row in EntriesDs.Rows)
                        {
                            Datastore.SetItem(row, "je_vzorek", MasterDs_OznacVsechnyVzorky);
                        }
                        break;
                }
            }
        }

        protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
        {
            switch (e.ActualItem)
            {
                // Adds one row past the current count, then protects it like the others.
                case "pridat_polozku_btn":
                    AddRow();
                    Protect();
                    break;
            }
        }

        /// <summary>
        /// Walks the rows from the last to the first. Once a filled source has been seen, any
        /// earlier row with an empty source raises an error, so positions must be filled without
        /// gaps from the top. For example, with rows 1 and 3 filled and row 2 empty, row 3 sets the
        /// flag and row 2 fails. If no row is filled, the second error is raised.
        /// </summary>
        protected override void CheckParams(CheckParamsEventArgs e)
        {
            var zdrojNaplnen = false;
            for (var row = this.EntriesDs.RowCount() - 1; row >= 0; row--)
            {
                if (!zdrojNaplnen && !this.EntriesDs.IsNull(row, "zdroj"))
                {
                    zdrojNaplnen = true;
                }

                if (this.EntriesDs.IsNull(row, "zdroj") && zdrojNaplnen)
                {
                    Message.Error("Nelze naplnit pozici, pokud nebyla zadána předchozí pozice.");
                }
            }

            if (!zdrojNaplnen)
            {
                Message.Error("Pro uložení musí být naplněna alespoň jedna pozice.");
            }
        }

        #endregion events

        /// <summary>Doplnění pozic balení</summary>
        public void DoplnitPoziciBaleni()
        {
            try
            {
                try
                {
                    // All writes to the document, shipments and samples happen inside this
                    // transaction; SetComplete is reached only when nothing throws.
                    DbTransaction.Current.Begin();

                    // A separate instance of the page's class, loaded with the same record,
                    // receives the writes.
                    using (var instance = NrsInstance.GetInstance(ClassNumber))
                    {
                        instance.Retrieve(MasterRecordNumber);

                        // Holds the indexes of document items that are replaced when a saved row's
                        // source changes; they are deleted after the loop.
                        var duplikaceOriginalu = new List<int>();
                        // najdeme první pozici, u které není naplněný zdroj a končíme
                        // pozice se musí doplňovat postupně
                        for (var row = 0; row < this.EntriesDs.RowCount(); row++)
                        {
                            // Stops at the first empty source, which relies on the no-gap rule
                            // that CheckParams enforces.
                            if (EntriesDs.IsNull(row, "zdroj"))
                            {
                                break;
                            }

                            var zdroj = EntriesDs.GetRelation(row, "zdroj");
                            int entriesRow;
                            var predesleCisloObjektu = EntriesDs.GetItem<int?>(row, "cislo_objektu");
                            // doplníme údaje na existující pozici
                            if (predesleCisloObjektu.HasValue)
                            {
                                // není co aktualizovat
                                if (!EntriesDs.IsRowModified(row))
                                {
                                    // A saved row that was not modified is skipped, so its
                                    // shipment and sample are left untouched.
                                    continue;
                                }

                                // Finds the document item written earlier for this row by its
                                // object number.
                                entriesRow = instance.Entries.Find($"cislo_objektu = {Format.ToDataExpression(predesleCisloObjektu)}");
                                var zdrojVObjektu = instance.Entries.GetRelation(entriesRow, "zdroj");
                                // pokud je změněný zdroj, tak z "master" rádku duplikujeme údaje do noveho rádku, do toho puvodni hodnoty ze zdrojoveho radku
                                // a původní smažeme na konci 
                                if (zdrojVObjektu != zdroj)
                                {
                                    // pouze tam kde ještě není doplněná pozice
                                    var originalEntryRow = instance.Entries.Find($"zdroj = {Format.ToDataExpression(zdroj)} AND {instance.GetUdaEntriesPrefix()}cislo_pozice IS NULL");
                                    // The old index is kept for deletion because entriesRow is
                                    // reassigned to the duplicate.
                                    var puvodniEntryRow = entriesRow;
                                    // The duplicate is made from the still-unpositioned item of
                                    // the new source, whose quantity is then set to 0 while the
                                    // item itself is kept.
                                    entriesRow = Cyvelin.Srv.Globals.DuplicateEntry(instance, originalEntryRow);
                                    duplikaceOriginalu.Add(puvodniEntryRow);
                                    instance.DataContainer.SetItem(instance.Entries, originalEntryRow,
                                        "pocet_jednotka", 0M);
                                }
                            }
                            else
                            {
                                // A new row splits its source the same way: the unpositioned item
                                // is duplicated, and the original's quantity is set to 0.
                                var originalEntryRow = instance.Entries.Find($"zdroj = {Format.ToDataExpression(zdroj)} AND {instance.GetUdaEntriesPrefix()}cislo_pozice IS NULL");
                                entriesRow = Cyvelin.Srv.Globals.DuplicateEntry(instance, originalEntryRow);
                                instance.DataContainer.SetItem(instance.Entries, originalEntryRow,
                                        "pocet_jednotka", 0M);
                            }

                            // The duplicate receives the page's position number and quantity, with
                            // an empty quantity read as 0.
                            instance.DataContainer.SetItem(instance.Entries, entriesRow, $"{instance.GetUdaEntriesPrefix()}cislo_pozice", EntriesDs.GetItem<int>(row, "cislo_pozice"));
                            instance.DataContainer.SetItem(instance.Entries, entriesRow, "pocet_jednotka", EntriesDs.GetItem<decimal>(row, "pocet_jednotka", 0M));

                            // A shipment is saved for each row before it is linked, because the
                            // sample needs its record number.
                            var udaZasilka = CreateUpdateWmsZasilka(row);
                            instance.DataContainer.SetRelation(instance.Entries, entriesRow, "uz_id1", udaZasilka);

                            var vzorek = CreateUpdateVzorek(row, udaZasilka);
                            instance.DataContainer.SetRelation(instance.Entries, entriesRow, $"{instance.GetUdaEntriesPrefix()}vzorek", vzorek);

                            instance.DataContainer.SetItem(instance.Entries, entriesRow, "poznamka", EntriesDs.GetItem<string>(row, "poznamka"));
                        }

                        // smažeme původní pozice, které nahradily jiné
                        if (duplikaceOriginalu.Count > 0)
                        {
                            // Deletes in descending order so that removing one item does not shift
                            // the indexes still to be deleted: [2, 5] deletes 5 first, then 2.
                            foreach (var row in duplikaceOriginalu.OrderByDescending(x => x))
                            {
                                instance.DeleteEntry(row);
                            }
                        }

                        // finální update
                        if (instance.HasChanges)
                            instance.Update();
                    }

                    DbTransaction.Current.SetComplete();
                }
                catch (NrsException)
                {
                    // The error is passed on and End in finally rolls the save back, so a failed
                    // save is reported and the samples below are not deleted.
                    throw;
                }
            }
            finally
            {
                // End runs only when a transaction is active, and it closes the transaction
                // whether or not SetComplete was reached.
                if (DbTransaction.IsTransaction)
                    DbTransaction.Current.End();
            }

            // nově nepoužité vzorky smažeme
            var smazatVzorky = EntriesDs.AsEnumerable().Where(row => Datastore.GetItem<string>(row, "je_vzorek", "N") == "N" && !Datastore.IsNull(row, "vzorek"))
                                                       .Select(row => Datastore.GetRelation(row, "vzorek"))
                                                       .Distinct();
            // Runs only after a save that did not throw. It reads the page rows: those with
            // je_vzorek "N" and a sample relation, deduplicated so that a sample shared by several
            // rows is deleted once.
            foreach (var vzorek in smazatVzorky)
            {
                try
                {
                    // Each deletion stands alone; a failure becomes a warning with the sample
                    // reference and the reason, and the loop continues.
                    NrsInstance.Delete(22546, vzorek);
                }
                catch (NrsException eex)
                {
                    Message.Warning("Vzorek %0 nebyl smazán. Důvod: %1", Noris.Srv.SqlSelect.GetReference(vzorek), eex.Message);
                }
            }
        }

        /// <summary>
        /// Loads the row's existing shipment when uz_id1 is positive; otherwise it starts a new
        /// record in the class's first folder. It then sets the name from the supplier packing
        /// number, plus the supplier, source and primary package, saves, and returns the record
        /// number.
        /// </summary>
        private int? CreateUpdateWmsZasilka(int radek)
        {
            int? udaZasilka = null;

            using (var instance = NrsInstance.GetInstance(22351))
            {
                var currentValue = EntriesDs.GetRelation(radek, "uz_id1");
                if (currentValue > 0)
                    instance.Retrieve(currentValue);
                else
                {
                    instance.SetFolder(RepCls.GetClassFirstFolder(instance.ClassNumber));
                    instance.Reset();
                }
                instance.Name = EntriesDs.GetItem<string>(radek, "dodavatelske_cislo_baleni");
                instance.DataContainer.SetRelation(instance.Master, 0, "dodavatel", MasterDs_Dodavatel);
                instance.DataContainer.SetRelation(instance.Master, 0, "zdroj", EntriesDs.GetRelation(radek, "zdroj"));
                instance.DataContainer.SetRelation(instance.Master, 0, "primarni_obal", EntriesDs.GetRelation(radek, "obal"));

                instance.Update();

                udaZasilka = instance.RecordNumber;
            }

            return udaZasilka;
        }

        /// <summary>
        /// Returns null when je_vzorek is not "A", which leaves the item's sample relation empty
        /// when it is set. Otherwise it loads or creates the sample, fills the specification from
        /// the source reference and the material type from the source name, saves, and returns the
        /// record number.
        /// </summary>
        protected int? CreateUpdateVzorek(int radek, int? wmsZasilka)
        {
            int? vzorek = null;
            if (EntriesDs.GetItem<string>(radek, "je_vzorek") == "A")
            {
                using (var instance = NrsInstance.GetInstance(22546))
                {
                    var currentValue = EntriesDs.GetRelation(radek, "vzorek");
                    if (currentValue > 0)
                        instance.Retrieve(currentValue);
                    else
                    {
                        instance.SetFolder(RepCls.GetClassFirstFolder(instance.ClassNumber));
                        instance.Reset();
                    }

                    instance.DataContainer.SetItem(instance.Master, 0, "specifikace", Noris.Srv.SqlSelect.GetReference(EntriesDs.GetRelation(radek, "zdroj")));
                    instance.DataContainer.SetItem(instance.Master, 0, "typ_materialu", EntriesDs.GetItem<string>(radek, "zdroj_nazev"));

                    // Removes every existing relation of this number on the base side before
                    // adding one, so the sample ends up linked only to the current shipment.
                    instance.MasterRelations.DeleteRelations(24883, RelationSide.Base);
                    if (wmsZasilka.HasValue)
                    {
                        instance.DataContainer.AddDynamicRelation(24883, wmsZasilka.Value, RelationSide.Base);
                    }

                    instance.Update();

                    vzorek = instance.RecordNumber;
                }
            }

            return vzorek;
        }
    }
}
