/*
 * Handles the form and save events of the Definovaná zkouška vzor record. The master carries a
 * type (typ), and each entry links a test, norm, measurement execution, measurement condition and
 * a test result record. Picker filters and link warnings for entries live in the internal static
 * SharedRelationFill and SharedRelationChangedBefore, which take the instance as a parameter so
 * any NrsInstance can call them. Before a save, CheckUnique rejects a second record with the same
 * key for types N and R. After a save, UpdateVysledekZkousky resyncs result records whose test,
 * norm or execution no longer match their entry, and the entry button creates or updates the
 * result record and opens its measured properties.
 */
using System.Data;
using Noris.Clients;
using Noris.Srv;
using Noris.Repo;
using Noris.Cyvelin.Zkouska;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Třída obsahující atributy a statické vazby třídy Definovaná zkouška vzor
    /// </summary>
    public class DefinovanaZkouskaVzorInst : NrsInstance
    {
        /// <summary>
        /// Column names of master and entry attributes, used as keys in GetItem and IsModified and
        /// placed as column names into the SQL built in this class.
        /// </summary>
        public class Attributes
        {
            public class Master
            {
                public class System
                {
                    public const string RecordNumber = "cislo_subjektu"; // Číslo subjektu
                    public const string Reference = "reference_subjektu"; // referenční název
                    public const string Name = "nazev_subjektu"; // Název
                    public const string RecordPeriod = "record_period";
                    public const string FolderNumber = "cislo_poradace"; // Číslo složky
                    public const string Created = "datum_vzniku"; // Datum vzniku
                    public const string LastUpdate = "last_update";
                }
                public const string DruhPlastu = "druh_plastu"; // Druh plastu
                public const string Typ = "typ"; // Typ
            }
            public class Entries
            {
                public class System
                {
                    // Číslo subjektu
                    public const string RecordNumber = "cislo_subjektu";
                    // Číslo objektu
                    public const string ObjectNumber = "cislo_objektu";
                    // Číslo pozice
                    // (obsah Název je lokalizován)
                    public const string RowNumber = "cislo_radky";
                }
                /// <summary>
                /// Items that exist only on the form; ItemButtonClicked matches the clicked entry
                /// item against ButtonPozadovaneHodnoty.
                /// </summary>
                public class FormOnly
                {
                    // (obsah Název je lokalizován)
                    public const string ButtonPozadovaneHodnoty = "button_pozadovane_hodnoty";
                }
            }
        }

        /// <summary>
        /// Relation column names; the same strings are used as relation keys and, in
        /// CheckUniqueRychleUvolneni and UpdateVysledekZkousky, as table column names in SQL.
        /// </summary>
        public class StaticRelations
        {
            public class Master
            {
                public class System
                {
                    public const string ModifiedBy = "pachatel"; // Pachatel poslední modifikace
                    public const string CreatedBy = "created_by"; // Vytvořil
                }
                public const string DruhPlastu = "druh_plastu"; // Druh plastu
                public const string Doklad = "doklad"; // Doklad
                public const string Dilec = "dilec"; // Dílec
            }
            public class Entries
            {
                public const string Zkouska = "zkouska"; // Zkouška
                public const string Norma = "norma"; // Norma
                public const string ProvedeniMereni = "provedeni_mereni"; // Provedení měření
                public const string PodminkaMereni = "podminky_mereni"; // Podmínka měření
                public const string Organizace = "organizace"; // Organizace
                public const string VysledekZkousky = "vysledek_zkousky"; // Výsledek zkoušky
            }
        }

        public const int CisloTridy = 22662;

        protected override void RegisterItemChange(RegisterItemChangeEventArgs e)
        {
            // Registers the master typ item, whose change ItemChangedAfter handles by clearing
            // Dílec for type N.
            if (e.ActualDs == Master) e.AddItemNames("typ");
        }
        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            // For type N the Dílec cell on master row 0 is hidden; for any other type, including
            // an empty one, it is shown.
            var skryjDilec = (Master.GetItem<string>(0, Attributes.Master.Typ) == "N");
            Master.Form.CellStaticRelationInvisible(0, StaticRelations.Master.Dilec, skryjDilec);

            // The result relation on entries is always protected, so it is set only in code
            // (HandleButtonPozadovaneHodnoty, DuplicateAfter) and not edited by hand.
            Entries.Form.ColumnStaticRelationProtect(StaticRelations.Entries.VysledekZkousky, true);
        }
        protected override void DuplicateAfter(DuplicateEventArgs e)
        {
            // After duplication, each entry whose result relation is above 0 gets the record
            // number returned by VysledekZkouskyInst.DuplicateVysledekZkousky for that result;
            // rows with 0 are left unchanged.
            for (int i = 0; i < Entries.RowCount(); i++)
            {
                // Položka
                int vysledekZkousky = Entries.GetRelation(i, StaticRelations.Entries.VysledekZkousky);
                if (vysledekZkousky > 0) // Výsledek zkoušky
                {
                    DataContainer.SetRelation(Entries, i, StaticRelations.Entries.VysledekZkousky,
                        VysledekZkouskyInst.DuplicateVysledekZkousky(vysledekZkousky));
                }
            }
        }
        protected override void ItemButtonClicked(ItemButtonClickedEventArgs e)
        {
            // The master branch does nothing; only the entry button is handled.
            if (e.ActualDs == Master)
            {

            }
            else if (e.ActualDs == Entries)
            {
                switch (e.ActualItem)
                {
                    case Attributes.Entries.FormOnly.ButtonPozadovaneHodnoty:
                        {
                            // Passes this instance to the shared static handler, which saves when
                            // needed and then opens the result record.
                            HandleButtonPozadovaneHodnoty(e, this);
                            return;
                        }
                }
            }
        }
        protected override void ItemChangedAfter(ItemChangedEventArgs e)
        {
            if (e.ActualDs == Master)
            {
                switch (e.ActualItem)
                {
                    case Attributes.Master.Typ:
                        {
                            // Switching the type to N clears Dílec to 0, in line with
                            // FormDataChanged hiding that cell for N; other types keep the current
                            // Dílec.
                            if (e.ActualDs.GetItem<string>(e.ActualRow, e.ActualItem) == "N")
                            {
                                DataContainer.SetRelation(e.ActualDs, e.ActualRow, StaticRelations.Master.Dilec, 0);
                            }
                            return;
                        }
                }
            }
        }
        protected override void RelationFill(RelationFillEventArgs e)
        {
            // Delegates to the static version so the same filter logic can be called with any
            // NrsInstance.
            DefinovanaZkouskaVzorInst.SharedRelationFill(e, this);
        }
        /// <summary>
        /// Narrows the picker for an entry relation. Norma, Provedení měření and Podmínka měření
        /// are limited to records whose zkouska equals the row's Zkouška when one is set, and these
        /// three plus Zkouška itself are limited to povoleno_obj = 'A'. Master relations and other
        /// entry columns get no filter.
        /// </summary>
        internal static void SharedRelationFill(RelationFillEventArgs e, NrsInstance inst)
        {
            if (e.ActualDs == inst.Entries)
            {
                switch (e.RelationData.RelationColumnName)
                {
                    case StaticRelations.Entries.Norma:
                        {
                            var zkouska = e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.Zkouska);
                            // Zkouška 0 means none is chosen yet, so only the povoleno_obj filter
                            // is added. Example: Zkouška 17 gives two filters, zkouska = 17 and
                            // povoleno_obj = 'A'.
                            if (zkouska > 0)
                            {
                                // Class 605 is addressed through MasterTableUDA, the other classes
                                // through MasterTable; the filter's relation number is looked up
                                // from the same column name.
                                var relNormyZkousky = $"{Classes.GetInfo(605).MasterTableUDA}.zkouska";
                                e.Omd.BrowseData.BigFilter.AddFilterRelation(0, Relations.GetNumber(605, relNormyZkousky), relNormyZkousky, "=", zkouska);
                            }
                            e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, Classes.GetInfo(605).MasterTableUDA + ".povoleno_obj", "=", "A");
                            return;
                        }
                    case StaticRelations.Entries.ProvedeniMereni:
                        {
                            var zkouska = e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.Zkouska);
                            if (zkouska > 0)
                            {
                                var tabulkaProvedeniMereni = Classes.GetInfo(22544).MasterTable;
                                var relProvedeniMereni = $"{tabulkaProvedeniMereni}.zkouska";
                                e.Omd.BrowseData.BigFilter.AddFilterRelation(0, Relations.GetNumber(22544, relProvedeniMereni), relProvedeniMereni, "=", zkouska);
                            }
                            e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, Classes.GetInfo(22544).MasterTable + ".povoleno_obj", "=", "A");
                            return;
                        }
                    case StaticRelations.Entries.PodminkaMereni:
                        {
                            var zkouska = e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.Zkouska);
                            if (zkouska > 0)
                            {
                                var relPodminkyMereni = $"{Classes.GetInfo(22545).MasterTable}.zkouska";
                                e.Omd.BrowseData.BigFilter.AddFilterRelation(0, Relations.GetNumber(22545, relPodminkyMereni), relPodminkyMereni, "=", zkouska);
                            }
                            e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, Classes.GetInfo(22545).MasterTable + ".povoleno_obj", "=", "A");
                            return;
                        }
                    case StaticRelations.Entries.Zkouska:
                        {
                            e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, Classes.GetInfo(22543).MasterTable + ".povoleno_obj", "=", "A");
                            return;
                        }
                }
            }
        }
        protected override void RelationChangedBefore(RelationChangedEventArgs e)
        {
            DefinovanaZkouskaVzorInst.SharedRelationChangedBefore(e, this);
        }
        /// <summary>
        /// Warns, without blocking, when an entry relation is set in insert mode to a record that
        /// does not fit. A chosen execution or condition must belong to the row's test and have
        /// povoleno_obj A, and a chosen test must have povoleno_obj A. Master changes and changes
        /// outside insert mode are not checked.
        /// </summary>
        internal static void SharedRelationChangedBefore(RelationChangedEventArgs e, NrsInstance inst)
        {
            if (e.ActualDs == inst.Entries)
            {
                if (e.InsertMode)
                {
                    // The row's current test; the comparison with the linked record's test is made
                    // only when this is above 0.
                    var zkouska = e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.Zkouska);

                    if (zkouska > 0)
                    {
                        switch (e.RelationData.RelationColumnName)
                        {
                            case StaticRelations.Entries.ProvedeniMereni:
                                {
                                    // Loads zkouska and povoleno_obj of the chosen execution
                                    // record (class 22544) in one query; a missing povoleno_obj
                                    // reads as N and so raises the second warning.
                                    System.Data.DataRow row = SqlSelect.GetAttributes(22544, e.NewValue, "zkouska,povoleno_obj");

                                    var zkoukaProvedeni = Datastore.GetRelation(row, "zkouska");
                                    var provedeniMereniPovolenoObj = Datastore.GetItem<string>(row, "povoleno_obj", "N");

                                    // Example: row test 17 with an execution linked to test 20
                                    // gives the mismatch warning; both warnings can appear for one
                                    // change.
                                    if (zkouska != zkoukaProvedeni)
                                    {
                                        Message.Warning("Zkouška na položce nesouhlasí se zkouškou na navázaném záznamu provedení měření.");
                                    }
                                    if (provedeniMereniPovolenoObj != "A")
                                    {
                                        Message.Warning("Navazovaný záznam nesplňuje podmínku povoleno OBJ.");
                                    }
                                    // Returning here skips the second switch, which handles only
                                    // the Zkouška column.
                                    return;
                                }
                            case StaticRelations.Entries.PodminkaMereni:
                                {
                                    System.Data.DataRow row = SqlSelect.GetAttributes(22545, e.NewValue, "zkouska,povoleno_obj");

                                    var zkoukaPodminky = Datastore.GetRelation(row, "zkouska");
                                    var podminkaMereniPovolenoObj = Datastore.GetItem<string>(row, "povoleno_obj", "N");

                                    if (zkouska != zkoukaPodminky)
                                    {
                                        Message.Warning("Zkouška na položce nesouhlasí se zkouškou na navázaném záznamu podmínky měření.");
                                    }
                                    if (podminkaMereniPovolenoObj != "A")
                                    {
                                        Message.Warning("Navazovaný záznam nesplňuje podmínku povoleno OBJ.");
                                    }
                                    return;
                                }
                        }
                    }

                    // Reached when the row has no test yet or the column is not one of the two
                    // above; Zkouška has no case in the first switch, so it is always checked
                    // here.
                    switch (e.RelationData.RelationColumnName)
                    {
                        case StaticRelations.Entries.Zkouska:
                            {
                                // A chosen test without povoleno_obj counts as N and draws the
                                // warning.
                                var povolenoObjZkouska = SqlSelect.GetAttribute<string>(22543, e.NewValue, "povoleno_obj", "N");
                                if (povolenoObjZkouska != "A")
                                {
                                    Message.Warning("Navazovaný záznam nesplňuje podmínku povoleno OBJ.");
                                }
                                break;
                            }
                    }
                }
            }
        }
        protected override void CheckBeforeUpdate(UpdateEventArgs ea)
        {
            CheckUnique();
        }
        protected override void UpdateAfter(UpdateEventArgs ea)
        {
            // Runs after the save, so the SQL in UpdateVysledekZkousky reads the entries as they
            // are stored.
            UpdateVysledekZkousky();
        }

        private void CheckUnique()
        {
            // Only types N and R have a uniqueness rule; any other value, including an empty one,
            // is saved without a check.
            switch (Master.GetItem<string>(0, Attributes.Master.Typ))
            {
                case "N":
                    {
                        CheckUniqueNakup();
                        break;
                    }
                case "R":
                    {
                        CheckUniqueRychleUvolneni();
                        break;
                    }
            }
        }

        private void CheckUniqueNakup()
        {
            // Checked on insert, or on modify only when the key or the type changed, so saving
            // unrelated edits does not repeat the query.
            if (OpenFor == OpenForType.InsertNew || (OpenFor == OpenForType.ModifyCurrent && (Master.IsModified(0, Attributes.Master.DruhPlastu) || Master.IsModified(0, Attributes.Master.Typ))))
            {
                int druhPlastu = Master.GetRelation(0, StaticRelations.Master.DruhPlastu);
                // An unset Druh plastu raises an error before the query is built.
                if (druhPlastu <= 0) { Message.Error("'Druh plastu' musí být zadán!"); }
                var parDruhPlastu = druhPlastu.ToDbParameter("DruhPlastu");
                var parTyp = "N".ToDbParameter("TypNakup");
                var parRecordNumber = RecordNumber.ToDbParameter("RecordNumber");
                // Column names come from this class's constants while values are passed as
                // parameters; the record's own number is excluded so that a saved record does not
                // match itself. Example: another record with druh_plastu 5 and typ N makes the
                // query return 1.
                string sqlCheckUnique = $@"
                    SELECT TOP 1
                        1
                    FROM {ClassInfo.MasterTable}
                    WHERE {Attributes.Master.DruhPlastu} = {parDruhPlastu}
                        AND {Attributes.Master.Typ} = {parTyp}
                        AND {Attributes.Master.System.RecordNumber} != {parRecordNumber}";
                // 0 is given as the default value, so exists is true only when the query returned
                // its 1.
                bool exists = SqlSelect.GetValue<int>(sqlCheckUnique, 0, parDruhPlastu, parTyp, parRecordNumber) == 1;
                if (exists)
                {
                    Message.Error("Pro zadaný druh plastu již existuje definovaná zkouška vzor!");
                }
            }
        }

        private void CheckUniqueRychleUvolneni()
        {
            // The key here is the Dílec relation; a change of it or of the type repeats the check.
            if (OpenFor == OpenForType.InsertNew || (OpenFor == OpenForType.ModifyCurrent && (Master.IsModified(0, StaticRelations.Master.Dilec) || Master.IsModified(0, Attributes.Master.Typ))))
            {
                int dilec = Master.GetRelation(0, StaticRelations.Master.Dilec);
                // As with Druh plastu, an unset Dílec raises an error.
                if (dilec <= 0) { Message.Error("'Dílec' musí být zadán!"); }
                var parDilec = dilec.ToDbParameter("Dilec");
                var parTyp = "R".ToDbParameter("RychleUvolneni");
                var parRecordNumber = RecordNumber.ToDbParameter("RecordNumber");
                // Same query shape as CheckUniqueNakup, but keyed on the Dílec relation column and
                // type R, so types N and R are checked independently of each other.
                string sqlCheckUnique = $@"
                    SELECT TOP 1
                        1
                    FROM {ClassInfo.MasterTable}
                    WHERE {StaticRelations.Master.Dilec} = {parDilec}
                        AND {Attributes.Master.Typ} = {parTyp}
                        AND {Attributes.Master.System.RecordNumber} != {parRecordNumber}";
                bool exists = SqlSelect.GetValue<int>(sqlCheckUnique, 0, parDilec, parTyp, parRecordNumber) == 1;
                if (exists)
                {
                    Message.Error("Pro zadaný dílec již existuje definovaná zkouška vzor pro Rychlé uvolnění!");
                }
            }
        }

        /// <summary>
        /// Shared handler for the Požadované hodnoty entry button. Unsaved changes are handled
        /// first: a YesNo answer of 0 saves through Update, and any other answer stops processing.
        /// VysledekZkouskyInst then creates or updates the result record from the row's current
        /// result, test, norm and execution. If the row had no result linked, the returned number
        /// is stored and saved again, and finally the browse of measured properties is opened for
        /// that result.
        /// </summary>
        public static void HandleButtonPozadovaneHodnoty(ItemButtonClickedEventArgs e, INrsInstance instance)
        {
            if (instance.HasChanges)
            {
                var save = ModalWindows.YesNo(0, "Před pokračováním je nutné uložit záznam. Chcete záznam uložit?");
                if (save == 0)
                {
                    instance.Update();
                }
                else
                {
                    Message.StopProcess();
                }
            }
            int vysledekZkousky = VysledekZkouskyInst.CreateUpdateVysledekZkousky(
                e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.VysledekZkousky),
                e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.Zkouska),
                e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.Norma),
                e.ActualDs.GetRelation(e.ActualRow, StaticRelations.Entries.ProvedeniMereni));
            // Only an empty link is written back; when a result was already linked,
            // CreateUpdateVysledekZkousky received its number and the relation stays as it is.
            if (e.ActualDs.IsNull(e.ActualRow, StaticRelations.Entries.VysledekZkousky))
            {
                instance.DataContainer.SetRelation(e.ActualDs, e.ActualRow, StaticRelations.Entries.VysledekZkousky, vysledekZkousky);
                instance.Update();
            }
            VysledekZkouskyInst.OpenBrowseMerenaVlastnost(vysledekZkousky);
        }

        /// <summary>
        /// Selects this record's entries whose linked result record holds a different test, norm or
        /// execution than the entry, and passes each one to CreateUpdateVysledekZkousky with the
        /// entry's values.
        /// </summary>
        private void UpdateVysledekZkousky()
        {
            var paramRecordNumber = RecordNumber.ToDbParameter("DefinovanaZkouskaVzor");
            // The inner JOIN drops entries without a result record. EXISTS over EXCEPT is true
            // when the two triples differ, with NULLs compared as equal. Example: entry (17, 3, 8)
            // against result (17, 3, NULL) is returned; (17, 3, 8) against (17, 3, 8) is not.
            var sql = $@"
                SELECT
	                dzp.{StaticRelations.Entries.VysledekZkousky},
	                dzp.{StaticRelations.Entries.Zkouska},
	                dzp.{StaticRelations.Entries.Norma},
	                dzp.{StaticRelations.Entries.ProvedeniMereni}
                FROM {ClassInfo.EntriesTable} dzp
	                JOIN {Classes.GetInfo(VysledekZkouskyInst.CisloTridy).MasterTable} vz ON vz.cislo_nonsubjektu = dzp.{StaticRelations.Entries.VysledekZkousky}
                WHERE dzp.cislo_subjektu = {paramRecordNumber}
	                AND EXISTS (
		                SELECT
                            dzp.{StaticRelations.Entries.Zkouska},
                            dzp.{StaticRelations.Entries.Norma},
                            dzp.{StaticRelations.Entries.ProvedeniMereni}
		                EXCEPT
		                SELECT
                            vz.zkouska,
                            vz.norma,
                            vz.provedeni_mereni
	                )";
            var entries = SqlSelect.RetrieveDatastore(sql, paramRecordNumber);
            foreach (DataRow row in entries.Rows)
            {
                // The returned number is not used, because each selected entry already links to
                // the result record being updated.
                VysledekZkouskyInst.CreateUpdateVysledekZkousky(
                    Datastore.GetRelation(row, StaticRelations.Entries.VysledekZkousky),
                    Datastore.GetRelation(row, StaticRelations.Entries.Zkouska),
                    Datastore.GetRelation(row, StaticRelations.Entries.Norma),
                    Datastore.GetRelation(row, StaticRelations.Entries.ProvedeniMereni));
            }
        }
    }
}
