/*
 * Backs an import definition record: its form handlers keep the target class, the target folder
 * and the entry mapping columns consistent, and its getters turn stored text columns into SQL
 * statements and column or relation mappings. GetData runs the insert, update and delete SQL and
 * groups the result rows per record. ImportMaster and ImportEntries copy one group into a target
 * instance, with FindRecord resolving relation values through a cache that the caller passes in.
 * SaveRecordEntriesMap reads the source record that SaveRecordMap stored for the same target, so
 * SaveRecordMap must run first, and it takes the row map that ImportEntries returns. Start and End
 * set and clear the started mark that Start checks.
 */
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Extensions;
using Noris.Repo;
using Noris.Srv;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.Zkouska
{
    /// <summary>
    /// Instance object: ImportDefinition.<br/>
    /// Editor for class: 22669 - Definice importu [imp_def].<br/>
    /// Instance extends <see cref="NrsInstance"/>.<br/>
    /// Presenter can be seen through property <see cref="INrsInstance.Master">Master</see>.
    /// </summary>
    public class ImportDefinitionInst : NrsInstance
    {
        #region Constants by Visual Designer: NorisClass(22669), NorisEditor(68123)
        /// <summary> 
        /// Noris Number of the Class 22669 - Definice importu</summary>
        public const int CisloTridy = 22669;

        #region Column names for Master (Tabulkovy zaznam ) INSTANCE (rsnt="t" rfnp="u" rfim="" rfou="" cfof="Přehled" )
        /// <summary>Master - (Databázové spojení) - [db_connect-]</summary>
        public const string Master_DbConnect = "db_connect";
        /// <summary>Master - (SQL pro INSERT) - [insert_select-]</summary>
        public const string Master_InsertSelect = "insert_select";
        /// <summary>Master - (SQL pro UPDATE) - [update_select-]</summary>
        public const string Master_UpdateSelect = "update_select";
        /// <summary>Master - (SQL pro DELETE) - [delete_select-]</summary>
        public const string Master_DeleteSelect = "delete_select";
        /// <summary>Master - (Třída cíle) - [target_class_number-]</summary>
        public const string Master_TargetClassNumber = "target_class_number";
        /// <summary>Master - (Pořadač cíle) - [target_folder_number-]</summary>
        public const string Master_TargetFolderNumber = "target_folder_number";
        /// <summary>Master - (Atributy hlavičky) - [master_attributes-]</summary>
        public const string Master_MasterAttributes = "master_attributes";
        /// <summary>Master - (Číselníkové vazby hlavičky) - [master_static_relations-]</summary>
        public const string Master_MasterStaticRelations = "master_static_relations";
        /// <summary>Master - (Dynamické vazby hlavičky) - [master_dynamic_relations-]</summary>
        public const string Master_MasterDynamicRelations = "master_dynamic_relations";
        /// <summary>Master - (Atributy řádků) - [entries_attributes-]</summary>
        public const string Master_EntriesAttributes = "entries_attributes";
        /// <summary>Master - (Číselníkové vazby řádků) - [entries_static_relations-]</summary>
        public const string Master_EntriesStaticRelations = "entries_static_relations";
        /// <summary>Master - (Dynamické vazby řádků) - [entries_dynamic_relations-]</summary>
        public const string Master_EntriesDynamicRelations = "entries_dynamic_relations";
        /// <summary>Master - (Spuštěn) - [started-]</summary>
        public const string Master_Started = "started";
        #endregion Column names for Master (Tabulkovy zaznam ) INSTANCE (rsnt="t" rfnp="u" rfim="" rfou="" cfof="Přehled" )
        #endregion Constants by Visual Designer: NorisClass(22669), NorisEditor(68123)

        #region On...-events By Visual Designer

        /// <summary> 
        /// Overrides <see cref="NrsInstance.FormDataChanged"/> - Change to a value in the form</summary>
        /// <param name="e">Arguments</param>
        /// <seealso cref="Noris.Srv.NrsInstance.FormDataChanged" />
        protected override void FormDataChanged(FormDataChangedEventArgs e)
        {
            // A target class that is not positive counts as not chosen.
            var targetClassNumber = Master.GetRelation(0, Master_TargetClassNumber);
            // The && short-circuit keeps Classes.GetInfo from being called without a class, so a
            // class of 0 gives hasEntries false.
            var hasEntries = (targetClassNumber > 0) && Classes.GetInfo(targetClassNumber).HasEntries;
            // All three entry mapping columns are protected together when the target class has no
            // entries or is not set, and unprotected otherwise. The check runs on every form
            // change, so switching the class updates the protection at once.
            Master.Form.ColumnProtect($"{Master_EntriesAttributes},{Master_EntriesStaticRelations},{Master_EntriesDynamicRelations}", !hasEntries);
        }

        /// <summary> 
        /// Overrides <see cref="NrsInstance.RelationFill"/> - Filling in the selection table before showing the selection window for a relationship.</summary>
        /// <param name="e">Arguments</param>
        /// <seealso cref="Noris.Srv.NrsInstance.RelationFill" />
        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case Master_TargetFolderNumber:
                    int cisloTridy = Master.GetRelation(0, Master_TargetClassNumber);
                    // Folders offered for target_folder_number are narrowed to those whose class
                    // number equals the chosen target class. With no class chosen, the list stays
                    // unfiltered.
                    if (cisloTridy > 0)
                    {
                        e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 6259, "lcs.poradace.cislo_tridy", "=", cisloTridy);
                    }
                    break;
            }
        }

        /// <summary> 
        /// Overrides <see cref="NrsInstance.RelationChangedAfter"/> - Processing a change in a relation.</summary>
        /// <param name="e">Arguments</param>
        /// <seealso cref="Noris.Srv.NrsInstance.RelationChangedAfter" />
        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case Master_TargetClassNumber:
                    // On an existing definition, changing the target class clears the folder, so a
                    // folder of the previous class does not stay paired with the new class. In
                    // insert mode the folder is kept.
                    if (!e.InsertMode)
                    {
                        DataContainer.SetRelation(Master, 0, Master_TargetFolderNumber, 0);
                    }
                    break;
                case Master_TargetFolderNumber:
                    // In insert mode, picking a folder fills the target class from that folder's
                    // class number. If setting the class raises this handler again, the class
                    // branch does nothing in insert mode, so the folder just picked stays.
                    if (e.InsertMode)
                    {
                        DataContainer.SetRelation(Master, 0, Master_TargetClassNumber, Folders.GetInfo(e.NewValue).ClassNumber);
                    }
                    break;
            }
        }

        #endregion On...-events By Visual Designer

        #region Getters

        /// <summary>
        /// Číslo cílové třídy
        /// </summary>
        public int TargetClassNumber => Master.GetItem<int>(0, Master_TargetClassNumber);

        /// <summary>
        /// Číslo cílového pořadače
        /// </summary>
        public int TargetFolderNumber => Master.GetItem<int>(0, Master_TargetFolderNumber);

        /// <summary>
        /// Atributy hlavičky v ColumnMap podobě
        /// </summary>
        public List<ColumnMap> MasterAttributes => CreateColumnMap(Master.GetItem<string>(0, Master_MasterAttributes));

        /// <summary>
        /// Statické vazby hlavičky v RelationMap podobě
        /// </summary>
        public List<RelationMap> MasterStaticRelations => CreateRelationMap(Master.GetItem<string>(0, Master_MasterStaticRelations));

        /// <summary>
        /// Dynamické vazby hlavičky v RelationMap podobě
        /// </summary>
        public List<DynamicRelationMap> MasterDynamicRelations => CreateDynamicRelationMap(Master.GetItem<string>(0, Master_MasterDynamicRelations));

        /// <summary>
        /// Atributy řádků v ColumnMap podobě
        /// </summary>
        public List<ColumnMap> EntriesAttributes => CreateColumnMap(Master.GetItem<string>(0, Master_EntriesAttributes));

        /// <summary>
        /// Statické vazby řádků v RelationMap podobě
        /// </summary>
        public List<RelationMap> EntriesStaticRelations => CreateRelationMap(Master.GetItem<string>(0, Master_EntriesStaticRelations));
        
        /// <summary>
        /// Dynamické vazby řádků v RelationMap podobě
        /// </summary>
        public List<DynamicRelationMap> EntriesDynamicRelations => CreateDynamicRelationMap(Master.GetItem<string>(0, Master_EntriesDynamicRelations));

        /// <summary>
        /// SQL pro načtení importu nového záznamu
        /// </summary>
        public string InsertSelect => GetSelect(Master.GetItem<string>(0, Master_InsertSelect));

        /// <summary>
        /// SQL pro načtení aktualizace stávajícího záznamu
        /// </summary>
        public string UpdateSelect => GetSelect(Master.GetItem<string>(0, Master_UpdateSelect));

        /// <summary>
        /// SQL pro odstranění záznamu
        /// </summary>
        public string DeleteSelect => GetSelect(Master.GetItem<string>(0, Master_DeleteSelect));

        #endregion Getters

        #region Public Methods and Overridden Methods

        /// <summary>
        /// Blank SQL gives null, and RetrieveData then yields no groups for that operation.
        /// Otherwise every :linked_server: token becomes the bracketed server and database of the
        /// db_connect record. For example, server SRV and database DB turn ':linked_server:dbo.tab'
        /// into '[SRV].[DB].dbo.tab'. The InsertSelect, UpdateSelect and DeleteSelect getters call
        /// this on every access, so each access reads the connection record again.
        /// </summary>
        private string GetSelect(string select)
        {
            // validovat
            if (string.IsNullOrWhiteSpace(select)) return null;

            // prohodit linked server
            string sel = select;
            int dbConnect = Master.GetRelation(0, Master_DbConnect);
            // An error is reported when no connection is selected, even if the SQL contains no
            // :linked_server: token.
            if (!(dbConnect > 0)) Message.Error("Databázové spojení musí být zadáno.");
            // Reads sql_server and db_name of the referenced connection record in one query.
            var dbConnectData = SqlSelect.GetAttributes(1652, dbConnect, "sql_server,db_name", Classes.AttributeTypes.All);
            sel = sel.Replace(":linked_server:", "[" + Datastore.GetItem<string>(dbConnectData, "sql_server") + "].[" + Datastore.GetItem<string>(dbConnectData, "db_name") + "].");

            return sel;
        }

        /// <summary>
        /// CSV řetězec, každý mapuje jeden sloupec ve tvaru: {source column name} - {target column name}
        /// - není-li dodán cíl, je stejný jako zdroj
        /// - může být i prázdný
        /// </summary>
        /// <param name="columnMapString">řetezec z databáze</param>
        /// <returns></returns>
        protected List<ColumnMap> CreateColumnMap(string columnMapString)
        {
            var columnMaps = new List<ColumnMap>();
            if(!string.IsNullOrWhiteSpace(columnMapString))
            {
                // Each character of Environment.NewLine is its own separator and empty pieces are
                // dropped, so CRLF, LF and CR line endings and blank lines all give one mapping
                // per text line.
                var lines = columnMapString.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    // Only the first hyphen splits, so 'a - b-c' maps a to 'b-c'. For example,
                    // 'kod - reference' maps kod to reference, while 'kod' alone or 'kod -' maps
                    // kod to kod.
                    var split = line.Split(new char[] { '-' }, 2);
                    var source = split[0].Trim();
                    var target = split.Length > 1 ? split[1].Trim() : source;
                    if (string.IsNullOrEmpty(target)) target = source;
                    columnMaps.Add(new ColumnMap(source, target));
                }
            }
            return columnMaps;
        }

        /// <summary>
        /// CSV řetězec, každý mapuje jeden sloupec ve tvaru: {source column name} - {target column name} - {find by (X pokud se má vyhledávat pomocí externího odkazu)}
        /// - není-li dodán cíl, je stejný jako zdroj
        /// - může být i prázdný
        /// </summary>
        /// <param name="relationMapString">řetezec z databáze</param>
        /// <returns></returns>
        protected List<RelationMap> CreateRelationMap(string relationMapString)
        {
            var relationMaps = new List<RelationMap>();
            if (!string.IsNullOrWhiteSpace(relationMapString))
            {
                var lines = relationMapString.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    // At most three parts are taken, so the find-by part keeps any further
                    // hyphens. 'src - tgt - X' gives find-by X, and 'src - - X' keeps the target
                    // equal to src. With only two parts find-by is null, and FindRecord later
                    // falls back to the class reference column.
                    var split = line.Split(new char[] { '-' }, 3);
                    var source = split[0].Trim();
                    var target = split.Length > 1 ? split[1].Trim() : source;
                    if (string.IsNullOrEmpty(target)) target = source;
                    var findByColumn = split.Length > 2 ? split[2].Trim() : null;
                    relationMaps.Add(new RelationMap(source, target, findByColumn));
                }
            }
            return relationMaps;
        }

        /// <summary>
        /// CSV řetězec, každý mapuje jeden sloupec ve tvaru: {source column name} - {target relation number with side} - {find by (X pokud se má vyhledávat pomocí externího odkazu)}
        /// - není-li dodán cíl, je L
        /// - vazba musí být typu pole
        /// - může být i prázdný
        /// </summary>
        /// <param name="dynamicRelationMapString">řetezec z databáze</param>
        /// <returns></returns>
        protected List<DynamicRelationMap> CreateDynamicRelationMap(string dynamicRelationMapString)
        {
            var relationMaps = new List<DynamicRelationMap>();
            if (!string.IsNullOrWhiteSpace(dynamicRelationMapString))
            {
                var lines = dynamicRelationMapString.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    var split = line.Split(new char[] { '-' }, 3);
                    var source = split[0].Trim();
                    // The target text is handed to DynamicRelationMap, which parses the relation
                    // number and side. For example, 'tag - 123R - X' gives relation 123 on the
                    // right side with find-by X.
                    var target = split[1].Trim();
                    var findByColumn = split.Length > 2 ? split[2].Trim() : null;
                    relationMaps.Add(new DynamicRelationMap(source, target, findByColumn));
                }
            }
            return relationMaps;
        }

        /// <summary>
        /// Záznam importován - přidá řádek do import_record_map
        /// </summary>
        /// <param name="sourceRecord"></param>
        /// <param name="targetRecord"></param>
        public void SaveRecordMap(int sourceRecord, int targetRecord)
        {
            var importDefinition = RecordNumber.ToDbParameter("ImportDefinition");
            var sourceParam = sourceRecord.ToDbParameter("SourceRecord");
            var targetParam = targetRecord.ToDbParameter("TargetRecord");

            // Stores one mapping row that ties this definition's record number to the source
            // record and the created target record. SaveRecordEntriesMap and DeleteRecordMap later
            // find this row by definition and target.
            SqlSelect.ExecuteNonQuery($@"
                INSERT INTO lcs.import_record_map_22 (import_definition, source_record, target_record)
                VALUES ({importDefinition}, {sourceParam}, {targetParam})", importDefinition, sourceParam, targetParam);
        }

        /// <summary>
        /// Entries záznamu importovány - přidá řádky pro všechny entries do import_record_entries_map
        /// </summary>
        public void SaveRecordEntriesMap(INrsInstance targetInst, Dictionary<int, int> entryMapDict)
        {
            var importDefinition = RecordNumber.ToDbParameter("ImportDefinition");
            var targetRecord = targetInst.RecordNumber.ToDbParameter("TargetRecord");

            var sql = $@"
                SELECT
                    source_record
                FROM lcs.import_record_map_22
                WHERE import_definition = {importDefinition}
                    AND target_record = {targetRecord}";
            // Looks the source record back up from the mapping that SaveRecordMap stored for the
            // same target. That row must therefore exist before this method is called.
            int sourceRecord = SqlSelect.GetValue<int>(sql, 0, importDefinition, targetRecord);
            var sourceRecordParam = sourceRecord.ToDbParameter("SourceRecord");

            // Each pair from ImportEntries maps a target row number (the key) to a source object
            // number (the value). For example, {3: 501} inserts a row with target_row_number 3 and
            // source_object_number 501.
            foreach (var pair in entryMapDict)
            {
                var sourceRow = pair.Value.ToDbParameter("SourceObjectNumber");
                var targetRow = pair.Key.ToDbParameter("TargetRowNumber");

                SqlSelect.ExecuteNonQuery($@"
                    INSERT INTO lcs.import_record_entries_map_22 (import_definition, source_record, target_record, source_object_number, target_row_number)
                    VALUES ({importDefinition}, {sourceRecordParam}, {targetRecord}, {sourceRow}, {targetRow})",
                    importDefinition, sourceRecordParam, targetRecord, sourceRow, targetRow);
            }

            // Entry mappings are first stored with the target row number and then rewritten here.
            // The join with the target class's entries table on record and row number copies
            // cislo_objektu into target_object_number and clears target_row_number. Rows already
            // rewritten have a null row number and no longer match the join, so repeated calls
            // touch only new rows. A row number with no matching entry leaves its mapping row as
            // inserted.
            SqlSelect.ExecuteNonQuery($@"
                UPDATE irem
                    SET irem.target_object_number = te.cislo_objektu,
                        irem.target_row_number = NULL
                FROM lcs.import_record_entries_map_22 irem
                    JOIN {targetInst.ClassInfo.EntriesTable} te ON te.cislo_subjektu = irem.target_record
                        AND te.cislo_radky = irem.target_row_number
                WHERE irem.import_definition = {importDefinition}
                    AND irem.target_record = {targetRecord}", importDefinition, targetRecord);
        }

        /// <summary>
        /// Smazán cílový záznam => odstranit mapování a všechny jeho entries
        /// </summary>
        /// <param name="targetRecord"></param>
        public void DeleteRecordMap(int targetRecord)
        {
            var importDefinition = RecordNumber.ToDbParameter("ImportDefinition");
            var targetParam = targetRecord.ToDbParameter("TargetRecord");

            // The header mapping and then every entry mapping of the given target are removed, for
            // this definition only. Mappings that other definitions hold for the same target stay.
            SqlSelect.ExecuteNonQuery($@"
                DELETE FROM lcs.import_record_map_22
                WHERE import_definition = {importDefinition}
                    AND target_record = {targetParam}", importDefinition, targetParam);

            SqlSelect.ExecuteNonQuery($@"
                DELETE FROM lcs.import_record_entries_map_22
                WHERE import_definition = {importDefinition}
                    AND target_record = {targetParam}", importDefinition, targetParam);
        }

        /// <summary>
        /// Získání dat z databáze podle nastavení mastera
        /// </summary>
        /// <returns>Jednotlivé importní operace s daty</returns>
        public Dictionary<ImportType, IEnumerable<IGrouping<int, DataRow>>> GetData() => GetData(false, null);

        /// <summary>
        /// Získání dat z databáze podle nastavení mastera    
        /// </summary>
        /// <param name="silent">zda se má hlásit počet vyčteních řádků</param>
        /// <param name="sourceRecords">Kterýách záznamů se má import týkat, pokud je null nebo prázdné, importuje se vše</param>
        /// <returns>Jednotlivé importní operace s daty</returns>
        public Dictionary<ImportType, IEnumerable<IGrouping<int, DataRow>>> GetData(bool silent, IEnumerable<int> sourceRecords)
        {
            // Each SQL getter resolves the linked-server token on its own. An operation with blank
            // SQL gets an empty sequence, so all three keys are always present.
            var result = new Dictionary<ImportType, IEnumerable<IGrouping<int, DataRow>>>
            {
                { ImportType.Insert, RetrieveData(InsertSelect, sourceRecords) },
                { ImportType.Update, RetrieveData(UpdateSelect, sourceRecords) },
                { ImportType.Delete, RetrieveData(DeleteSelect, sourceRecords) }
            };

            if (!silent)
            {
                // Count enumerates the groupings, so the numbers shown count groups, one per
                // source or target record, not raw rows. The grouping is lazy and is rebuilt in
                // memory each time it is enumerated.
                this.MessageInfoWithContext("Počet řádků importu '%0': založit: %1, aktualizovat: %2, smazat: %3.",
                    Name,
                    result[ImportType.Insert].Count(),
                    result[ImportType.Update].Count(),
                    result[ImportType.Delete].Count());
            }

            return result;
        }

        /// <summary>
        /// Načtení dat ze zadaného SQL a seskupení podle zdrojového záznamu
        /// </summary>
        /// <param name="sql">SELECT</param>
        /// <param name="sourceRecords">Kterýách záznamů se má import týkat, pokud je null nebo prázdné, importuje se vše</param>
        /// <returns>data seskupená podle zdrojového záznamu</returns>
        protected IEnumerable<IGrouping<int, DataRow>> RetrieveData(string sql, IEnumerable<int> sourceRecords)
        {
            // Blank SQL comes from GetSelect returning null for an unfilled column.
            if (string.IsNullOrWhiteSpace(sql))
            {
                return Enumerable.Empty<IGrouping<int, DataRow>>();
            }

            try
            {
                // doplnit parametry pokud jsou obsažené v SQL
                var parameters = new List<DbParameter>();
                // Parameters are added only when the SQL text mentions them. A definition's SQL
                // may therefore use @ImportDefinition for this definition's record number and
                // @SourceRecords to limit the rows.
                if (sql.Contains("@ImportDefinition"))
                {
                    var definitionParam = RecordNumber.ToDbParameter("ImportDefinition");
                    parameters.Add(definitionParam);
                }
                // With a null or empty list, no @SourceRecords value is passed.
                if (sourceRecords != null && sourceRecords.Any() && sql.Contains("@SourceRecords"))
                {
                    var sourceRecordsParam = sourceRecords.ToDbParameter("SourceRecords");
                    parameters.Add(sourceRecordsParam);
                }

                // načíst data
                var datastore = SqlSelect.RetrieveDatastore(sql, parameters);

                // zseskupit podle
                string groupByColumn = "source_record_number"; // insert a update
                // Insert and update SQL return source_record_number. A result without that column
                // is grouped by target_record_number, which the delete SQL returns. For example,
                // rows with source_record_number 7, 7 and 9 form two groups with keys 7 and 9, in
                // first-seen order.
                if (!datastore.ColumnsContains(groupByColumn))
                {
                    groupByColumn = "target_record_number"; // delete    
                }

                return
                    from row in datastore.AsEnumerable()
                    group row by Datastore.GetRelation(row, groupByColumn);
            }
            catch (Exception ex)
            {
                // The text is shown through ErrorMessageWithoutException, and then the original
                // exception is rethrown with its stack trace.
                Globals.ErrorMessageWithoutException("Chyba při načítání dat: %0", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Kontroluje, zda již zadané zdrojové záznamy kdysi nebyly importovány
        /// </summary>
        /// <param name="sourceRecords">Kterýách záznamů se má import týkat, pokud je null nebo prázdné, importuje se vše</param>
        public void CheckNotExistingSourceReceords(IEnumerable<int> sourceRecords)
        {
            // With no specific records requested there is nothing to check, which matches
            // RetrieveData's import-everything case.
            if (sourceRecords == null || !sourceRecords.Any())
            {
                return;
            }

            var sourceRecordsParam = sourceRecords.ToDbParameter("SourceRecords");
            var definition = RecordNumber.ToDbParameter("ImportDefinition");
            string sql = $@"
                SELECT
                    source_record,
                    target_record
                FROM lcs.import_record_map_22
                WHERE import_definition = {definition}
                    AND source_record IN ({sourceRecordsParam})";

            var ds = SqlSelect.RetrieveDatastore(sql, definition, sourceRecordsParam);                
            // Records this definition has already mapped produce one error that lists all of them
            // as source-target pairs. For example, rows (10, 200) and (11, 201) give '10-200,
            // 11-201'.
            if (ds.RowCount() > 0)
            {
                var notImported = new List<string>();
                foreach (DataRow row in ds.Rows)
                {
                    notImported.Add($"{Datastore.GetRelation(row, "source_record")}-{Datastore.GetRelation(row, "target_record")}");
                }
                Message.Error("Následující záznamy již byly importovány (zdrojový záznam - cílový záznam): %0", string.Join(", ", notImported));
            }
        }

        /// <summary>
        /// Nastartovat import
        /// </summary>
        public void Start()
        {
            // The started column holds the start time, and a non-null value marks a run in
            // progress until End clears it.
            var started = Master.GetItem<DateTime?>(0, Master_Started);
            if (started != null)
                this.MessageErrorWithContext("Import '%0' byl spuštěn %1, počkejte na jeho dokončení.", Name, started);

            // The mark is saved with Update before the cleanup below, so a later Start sees it.
            Master.SetItem(0, Master_Started, Noris.LCS.Base.Globals.GetDate());
            Update();

            // pokud má nějaké smazané cíle, smaže jejich mapování z databáze
            if (!string.IsNullOrWhiteSpace(UpdateSelect))
            {
                // The cleanup runs only when update SQL is configured. Mapping rows whose target
                // record is missing from the target class's master table, compared by primary key,
                // are collected. They are then removed from both mapping tables, header mappings
                // first and entry mappings second, for this definition only. Evaluating
                // UpdateSelect above also performs GetSelect's connection lookup.
                var classInfo = Classes.GetInfo(TargetClassNumber);

                var importDefinition = RecordNumber.ToDbParameter("ImportDefinition");
                var sql = $@"
                    SELECT
                        i.target_record
                    FROM lcs.import_record_map_22 i
                    WHERE i.import_definition = {importDefinition}
                        AND NOT EXISTS
                            (SELECT
                                1
                            FROM {classInfo.MasterTable} t
                            WHERE t.{classInfo.PrimaryKeyName} = i.target_record)";
                var targetRecordsToDelete = SqlSelect.GetValues<int>(sql, new[] { importDefinition });
                if (targetRecordsToDelete.Any())
                {
                    var targetParam = targetRecordsToDelete.ToDbParameter("TargetRecordsToDelete");

                    sql = $@"
                        DELETE i
                        FROM lcs.import_record_map_22 i
                        WHERE i.import_definition = {importDefinition}
                            AND i.target_record IN ({targetParam})";
                    SqlSelect.ExecuteNonQuery(sql, importDefinition, targetParam);

                    sql = $@"
                        DELETE i
                        FROM lcs.import_record_entries_map_22 i
                        WHERE i.import_definition = {importDefinition}
                            AND i.target_record IN ({targetParam})";
                    SqlSelect.ExecuteNonQuery(sql, importDefinition, targetParam);
                }

            }
           
        }

        /// <summary>
        /// Ukončit import
        /// </summary>
        public void End()
        {
            // Clearing started and saving lets the next Start pass its running check.
            Master.SetItem(0, Master_Started, null);
            Update();
        }

        /// <summary>
        /// Zaloguje chybu importu
        /// </summary>
        /// <param name="importType">typ operace</param>
        /// <param name="message"></param>
        public void LogError(ImportType importType, string message)
        {
            // ErrorLog starts with a list for each ImportType, so a new list is created only for a
            // missing key, for example after the property has been replaced.
            if (!ErrorLog.TryGetValue(importType, out var importLog))
            {
                importLog = new List<string>();
                ErrorLog[importType] = importLog;
            }
            importLog.Add(message);
        }

        /// <summary>
        /// Import hlavičky
        /// </summary>
        /// <param name="group"></param>
        /// <param name="targetInst"></param>
        /// <param name="recordsDict"></param>
        public void ImportMaster(IGrouping<int, DataRow> group, INrsInstance targetInst, Dictionary<int, Dictionary<string, int>> recordsDict)
        {
            // Static relations and attributes come from the first row of the group. The other rows
            // matter only for dynamic relations, where each row can carry one related value.
            var row = group.First();

            foreach (var masterStaticRelation in MasterStaticRelations)
            {
                // A mapping whose source column is absent from the result is skipped and leaves
                // the target untouched, so SQL may return only some of the mapped columns.
                if (!row.Table.Columns.Contains(masterStaticRelation.Source))
                {
                    continue;
                }

                int relationValue = 0;
                var sourceValue = Datastore.GetItem<string>(row, masterStaticRelation.Source);
                // With find-by X, the source value must already be a record number, and the
                // <source>_display_value column only names it in the error. An empty display value
                // skips the mapping and keeps the current relation. For example, source '1234'
                // with display 'ABC' sets relation 1234, while source 'ABC' fails to parse and is
                // reported.
                if (masterStaticRelation.FindByColumn == "X")
                {
                    var displayValue = row.Table.Columns.Contains(masterStaticRelation.Source + "_display_value") ? Datastore.GetItem<string>(row, masterStaticRelation.Source + "_display_value") : string.Empty;
                    if (string.IsNullOrEmpty(displayValue))
                    {
                        continue;
                    }

                    if (!int.TryParse(sourceValue, out relationValue))
                    {
                        Message.Error("Záznam '%0' třídy '%1' nebyl dohledán.", displayValue, Classes.GetName(Datastore.GetItem<int>(row, masterStaticRelation.Source + "_class_number")));
                    }
                }
                else
                {
                    // An empty source value clears the relation by setting it to 0.
                    if (string.IsNullOrEmpty(sourceValue))
                    {
                        targetInst.DataContainer.SetRelation(targetInst.Master, 0, masterStaticRelation.Target, 0);
                        continue;
                    }

                    // The related class comes from the <source>_class_number column, which the SQL
                    // returns next to each relation column.
                    int classNumber = Datastore.GetItem<int>(row, masterStaticRelation.Source + "_class_number");
                    int? folderNumber = null;

                    // For this one class, the lookup is limited to the folder that
                    // VlastnostZkouskyInst.GetPoradacHodnotMereni returns for the target's
                    // vlastnost_zkousky relation. The relation is read from the target as
                    // currently filled, so a mapping that sets it must come earlier in the list.
                    if (classNumber == HodnotaMereniInst.CisloTridy)
                    {
                        var prizpusobitVlastnosti = targetInst.Master.GetRelation(0, "vlastnost_zkousky");
                        folderNumber = VlastnostZkouskyInst.GetPoradacHodnotMereni(prizpusobitVlastnosti);
                    }

                    relationValue = FindRecord(classNumber, sourceValue, masterStaticRelation.FindByColumn, recordsDict, folderNumber);
                }

                targetInst.DataContainer.SetRelation(targetInst.Master, 0, masterStaticRelation.Target, relationValue);
            }

            foreach (var masterAttribute in MasterAttributes)
            {
                if (!row.Table.Columns.Contains(masterAttribute.Source))
                {
                    continue;
                }

                // A null source value clears the target column with SetNull.
                object value = Datastore.GetItem<object>(row, masterAttribute.Source);
                if (value == null)
                {
                    targetInst.Master.SetNull(0, masterAttribute.Target);
                    continue;
                }

                // reference_subjektu and nazev_subjektu go through the instance's Reference and
                // Name properties instead of SetItem. A value that is not a string becomes null
                // through the as cast.
                switch (masterAttribute.Target)
                {
                    case "reference_subjektu":
                        targetInst.Reference = value as string;
                        break;
                    case "nazev_subjektu":
                        targetInst.Name = value as string;
                        break;
                    default:
                        targetInst.Master.SetItem(0, masterAttribute.Target, value);
                        break;
                }
            }

            foreach (var masterDynamicRelation in MasterDynamicRelations)
            {
                if (!row.Table.Columns.Contains(masterDynamicRelation.Source))
                {
                    continue;
                }

                // Existing relations of this number and side are removed first, so the target ends
                // with exactly the values found in the group. Rows with an empty value add
                // nothing.
                targetInst.DataContainer.DeleteDynamicRelations(masterDynamicRelation.Target.relationNumber, masterDynamicRelation.Target.side);

                // Distinct compares the anonymous objects by all three properties, so rows
                // repeating the same value, display value and class add one relation. For example,
                // values A, A and B across three rows add two relations.
                var values =
                    group.Where(r => !string.IsNullOrEmpty(Datastore.GetItem<string>(r, masterDynamicRelation.Source))).Select(r => new
                    {
                        Value = Datastore.GetItem<string>(r, masterDynamicRelation.Source),
                        DisplayValue = r.Table.Columns.Contains(masterDynamicRelation.Source + "_display_value") ? Datastore.GetItem<string>(r, masterDynamicRelation.Source + "_display_value") : string.Empty,
                        ClassNumber = Datastore.GetItem<int>(r, masterDynamicRelation.Source + "_class_number")
                    })
                    .Distinct();

                foreach (var v in values)
                {
                    int relationValue = 0;
                    if (masterDynamicRelation.FindByColumn == "X")
                    {
                        if (string.IsNullOrEmpty(v.DisplayValue))
                        {
                            continue;
                        }

                        if (!int.TryParse(v.Value, out relationValue))
                        {
                            Message.Error("Záznam '%0' třídy '%1' nebyl dohledán.", v.DisplayValue, Classes.GetName(v.ClassNumber));
                        }
                    }
                    else
                    {
                        int? folderNumber = null;

                        // Uses the same folder restriction as the static header relations above.
                        if (v.ClassNumber == HodnotaMereniInst.CisloTridy)
                        {
                            var prizpusobitVlastnosti = targetInst.Master.GetRelation(0, "vlastnost_zkousky");
                            folderNumber = VlastnostZkouskyInst.GetPoradacHodnotMereni(prizpusobitVlastnosti);
                        }

                        relationValue = FindRecord(v.ClassNumber, v.Value, masterDynamicRelation.FindByColumn, recordsDict, folderNumber);
                    }
                    targetInst.DataContainer.AddDynamicRelation(masterDynamicRelation.Target.relationNumber, relationValue, masterDynamicRelation.Target.side);
                }
            }
        }

        /// <summary>
        /// Import řádků
        /// </summary>
        /// <param name="group"></param>
        /// <param name="targetInst"></param>
        /// <param name="recordsDict"></param>
        /// <returns>Slovník mapující číslo řádku na číslo Source objektu pro nově vložené entries</returns>
        public Dictionary<int, int> ImportEntries(IGrouping<int, DataRow> group, INrsInstance targetInst, Dictionary<int, Dictionary<string, int>> recordsDict)
        {
            // Keys are the target row numbers of newly created entries and values their source
            // object numbers, the form that SaveRecordEntriesMap takes.
            Dictionary<int, int> entryMapDict = new Dictionary<int, int>();

            // A class without entries, or a result without source_object_number, imports no rows
            // and returns an empty map.
            if (!targetInst.ClassInfo.HasEntries)
            {
                return entryMapDict;
            }

            // pokud není přítomný source_object_number, řádky se neimportují
            if (!group.First().Table.Columns.Contains("source_object_number"))
            {
                return entryMapDict;
            }

            // Rows are grouped per source entry, and the groups are ordered by their smallest
            // source_row_number, so new entries are created in source row order. For example,
            // object 5 with rows 2 and 4 and object 8 with row 1 puts object 8 first.
            var entriesGroups = from row in @group
                                group row by Datastore.GetItem<int>(row, "source_object_number")
                                into g
                                orderby g.Min(row => Datastore.GetItem<int>(row, "source_row_number"))
                                select g;

            foreach (var entriesGroup in entriesGroups)
            {
                var firstEntry = entriesGroup.First();

                int sourceObjectNumber = Datastore.GetItem<int>(firstEntry, "source_object_number");
                int targetNewEntry = -1;
                bool isNewEntry = false;

                // pokud existuje mapování Source na Target objektu, pak bude hledat entry v Targetu podle něj
                if (firstEntry.Table.Columns.Contains("target_object_number") && Datastore.GetItem<int?>(firstEntry, "target_object_number") != null)
                {
                    // A non-null target_object_number selects the existing entry with that
                    // cislo_objektu. When FindRow finds no such entry, its negative result leads
                    // to a new entry below.
                    int targetObjectNumber = Datastore.GetItem<int>(firstEntry, "target_object_number");
                    targetNewEntry = targetInst.Entries.FindRow("cislo_objektu = " + Format.ToDataExpression(targetObjectNumber));
                }

                // pokud entry nebylo nalezeno, založí se nové
                if (targetNewEntry < 0)
                {
                    targetNewEntry = targetInst.NewEntry();
                    // Only entries created here go into the returned map; a matched entry keeps
                    // its existing mapping.
                    isNewEntry = true;
                }

                // Entry static relations follow the header rules, but without the folder
                // restriction.
                foreach (var entryStaticRelation in EntriesStaticRelations)
                {
                    if (!firstEntry.Table.Columns.Contains(entryStaticRelation.Source))
                    {
                        continue;
                    }

                    int relationValue = 0;
                    var sourceValue = Datastore.GetItem<string>(firstEntry, entryStaticRelation.Source);
                    if (entryStaticRelation.FindByColumn == "X")
                    {
                        var displayValue = firstEntry.Table.Columns.Contains(entryStaticRelation.Source + "_display_value") ? Datastore.GetItem<string>(firstEntry, entryStaticRelation.Source + "_display_value") : string.Empty;
                        if (string.IsNullOrEmpty(displayValue))
                        {
                            continue;
                        }

                        if (!int.TryParse(sourceValue, out relationValue))
                        {
                            Message.Error("Záznam '%0' třídy '%1' nebyl dohledán.", displayValue, Classes.GetName(Datastore.GetItem<int>(firstEntry, entryStaticRelation.Source + "_class_number")));
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(sourceValue))
                        {
                            targetInst.DataContainer.SetRelation(targetInst.Entries, targetNewEntry, entryStaticRelation.Target, 0);
                            continue;
                        }

                        relationValue = FindRecord(Datastore.GetItem<int>(firstEntry, entryStaticRelation.Source + "_class_number"), sourceValue, entryStaticRelation.FindByColumn, recordsDict);
                    }

                    targetInst.DataContainer.SetRelation(targetInst.Entries, targetNewEntry, entryStaticRelation.Target, relationValue);
                }

                // Entry attributes go straight to SetItem or SetNull, with no special target
                // names.
                foreach (var entryAttribute in EntriesAttributes)
                {
                    if (!firstEntry.Table.Columns.Contains(entryAttribute.Source))
                    {
                        continue;
                    }

                    object value = Datastore.GetItem<object>(firstEntry, entryAttribute.Source);
                    if (value == null)
                    {
                        targetInst.Entries.SetNull(targetNewEntry, entryAttribute.Target);
                        continue;
                    }

                    targetInst.Entries.SetItem(targetNewEntry, entryAttribute.Target, value);
                }

                foreach (var entryDynamicRelation in EntriesDynamicRelations)
                {
                    if (!firstEntry.Table.Columns.Contains(entryDynamicRelation.Source))
                    {
                        continue;
                    }

                    // Removes the existing dynamic relations of this number on this entry row. The
                    // side parsed into Target is used neither here nor in AddDynamicEntryRelation.
                    targetInst.DataContainer.DeleteDynamicEntryRelations(entryDynamicRelation.Target.relationNumber, targetNewEntry);

                    // Values are gathered from every row of this source entry's group and
                    // deduplicated as for the header.
                    var values =
                        entriesGroup.Where(row => !string.IsNullOrEmpty(Datastore.GetItem<string>(row, entryDynamicRelation.Source))).Select(row => new
                        {
                            Value = Datastore.GetItem<string>(row, entryDynamicRelation.Source),
                            DisplayValue = row.Table.Columns.Contains(entryDynamicRelation.Source + "_display_value") ? Datastore.GetItem<string>(row, entryDynamicRelation.Source + "_display_value") : string.Empty,
                            ClassNumber = Datastore.GetItem<int>(row, entryDynamicRelation.Source + "_class_number")
                        })
                        .Distinct();

                    foreach (var v in values)
                    {
                        int relationValue = 0;
                        if (entryDynamicRelation.FindByColumn == "X")
                        {
                            if (string.IsNullOrEmpty(v.DisplayValue))
                            {
                                continue;
                            }

                            if (!int.TryParse(v.Value, out relationValue))
                            {
                                Message.Error("Záznam '%0' třídy '%1' nebyl dohledán.", v.DisplayValue, Classes.GetName(v.ClassNumber));
                            }
                        }
                        else
                        {
                            relationValue = FindRecord(v.ClassNumber, v.Value, entryDynamicRelation.FindByColumn, recordsDict);
                        }

                        targetInst.DataContainer.AddDynamicEntryRelation(entryDynamicRelation.Target.relationNumber, relationValue, targetNewEntry);
                    }
                }

                if (isNewEntry)
                {
                    // The row number is read after all values are set. Dictionary.Add rejects a
                    // repeated row number with an ArgumentException.
                    var targetRowNumber = targetInst.Entries.GetItem<int>(targetNewEntry, "cislo_radky");
                    entryMapDict.Add(targetRowNumber, sourceObjectNumber);
                }
            }

            return entryMapDict;
        }

        /// <summary>
        /// Najde záznam podle daného clasy a valueColumn
        /// </summary>
        /// <param name="classNumber">číslo třídy</param>
        /// <param name="value">glabální id (reference záznamu)</param>
        /// <param name="findByColumn">id záznamu podle kterého se má hledat, pokud je null použije se referenční</param>
        /// <param name="recordsDict"></param>
        /// <param name="folderNumber">Hledat v daném pořadači - v tomto mohou být i záznamy s duplicitní referencí</param>
        /// <returns></returns>
        public static int FindRecord(int classNumber, string value, string findByColumn, Dictionary<int, Dictionary<string, int>> recordsDict, int? folderNumber = null)
        {
            // recordsDict belongs to the caller and keeps results across calls; a per-class inner
            // dictionary is created on first use.
            if (!recordsDict.TryGetValue(classNumber, out Dictionary<string, int> records))
            {
                records = new Dictionary<string, int>();
                recordsDict[classNumber] = records;
            }
            
            // The cache is keyed by class and then by the find-by column, folder and raw source
            // value, and the first lookup fixes the record number for the rest of the run. Lookups
            // with another column or folder get their own entries.
            var cacheKey = findByColumn + "\n" + folderNumber + "\n" + value;
            if (!records.TryGetValue(cacheKey, out int recordNumber))
            {
                var parameters = new List<DbParameter>();

                var classInfo = Classes.GetInfo(classNumber);
                // An empty find-by column falls back to the class's reference column.
                if (string.IsNullOrEmpty(findByColumn)) findByColumn = classInfo.ColumnRefer;
                string findByColumnDisplayValue = "s referencí ";
                // A column name containing nazev only switches the message wording from reference
                // to name.
                if (findByColumn.Contains("nazev")) findByColumnDisplayValue = "s názvem ";
                string folderStr = string.Empty;
                if (folderNumber != null)
                {
                    // The parameter name FolderNumber must match the @FolderNumber placeholder
                    // that BuildFindRecordSql appends.
                    folderStr = string.Format("a v pořadači {0} - '{1}'", folderNumber, Folders.GetName(folderNumber.Value));
                    parameters.Add(folderNumber.ToDbParameter("FolderNumber"));
                }

                var valueParam = value.ToDbParameter("RelationValue");
                parameters.Add(valueParam);

                string sql = BuildFindRecordSql(classInfo, valueParam, findByColumn, folderNumber);

                // This expects exactly one record. The first message is used when nothing is found
                // and the second when more than one record is found. A null value is not expected
                // here, since the callers skip empty source values.
                recordNumber = Globals.GetSqlRecordOnlyOne(sql,
                    Message.GetMessage("Nebyl dohledán záznam " + findByColumnDisplayValue + "'%0' v třídě %1" + folderStr + ".", value, classInfo.Name),
                    Message.GetMessage("Dohledalo se více (@count) záznamů " + findByColumnDisplayValue + "'%0' v třídě %1" + folderStr + ".", value, classInfo.Name),
                    parameters.ToArray());

                records[cacheKey] = recordNumber;
            }
            return recordNumber;
        }

        /// <summary>
        /// Builds a SELECT of the class's primary key from its master table aliased t, joining
        /// lcs.subjekty as s for subject classes, and compares findByColumn with the value
        /// parameter. A null or empty findByColumn uses the class reference column, just as
        /// FindRecord does.
        /// </summary>
        public static string BuildFindRecordSql(Classes.Info classInfo, DbParameter valueParam, string findByColumn, int? folderNumber = null)
        {
            if (string.IsNullOrEmpty(findByColumn))
            {
                findByColumn = classInfo.ColumnRefer;
            }

            // Table prefixes in the column become the aliases. For example, with master table
            // lcs.tab, 'lcs.tab.kod' becomes 't.kod' and 'lcs.subjekty.reference_subjektu' becomes
            // 's.reference_subjektu'. A bare column name stays unqualified.
            findByColumn = findByColumn.Replace("lcs.subjekty", "s").Replace(classInfo.MasterTable ?? "", "t");

            string sql = $@"
                SELECT
                    t.{classInfo.PrimaryKeyName}
                FROM {classInfo.MasterTable} t";

            if (classInfo.IsSubject)
                sql += @"
                    JOIN lcs.subjekty s ON s.cislo_subjektu = t.cislo_subjektu";

            sql += $@"
                WHERE {findByColumn} = {valueParam}";

            // The folder filter compares t.cislo_poradace and relies on the caller supplying the
            // FolderNumber parameter, as FindRecord does.
            if (folderNumber != null)
            {
                sql += @"
                    AND t.cislo_poradace = @FolderNumber";
            }

            return sql;
        }

        #endregion Public Methods and and Overridden Methods

        #region Nested types

        /// <summary>
        /// Chyby importu podle typu operace
        /// </summary>
        protected Dictionary<ImportType, List<string>> ErrorLog { get; set; } = new Dictionary<ImportType, List<string>>
        {
            { ImportType.Insert, new List<string>() },
            { ImportType.Update, new List<string>() },
            { ImportType.Delete, new List<string>() }
        };

        /// <summary>
        /// Mapování zdrojového sloupce na cílový
        /// </summary>
        public class ColumnMap
        {
            public string Source { get; set; }

            public string Target { get; set; }

            public ColumnMap(string source, string target)
            {
                // An empty target falls back to the source, the same rule the parsers apply, so
                // Target is empty only when Source is.
                Source = source;
                Target = target;
                if (string.IsNullOrEmpty(Target)) Target = Source;
            }
        }

        /// <summary>
        /// Mapování zdrojového sloupce na číselníkovou vazbu
        /// </summary>
        public class RelationMap : ColumnMap
        {
            public string FindByColumn { get; set; }

            public RelationMap(string source, string target, string findByColumn) : base(source, target)
            {
                FindByColumn = findByColumn;
            }
        }

        /// <summary>
        /// Mapování zdrojového sloupce na dynamickou vazbu (číslo vazby a strana)
        /// </summary>
        public class DynamicRelationMap : RelationMap
        {
            /// <summary>
            /// new hides the inherited string Target. Code typed as DynamicRelationMap sees the
            /// parsed (number, side) pair, while the base property still holds the raw text that
            /// the base constructor set.
            /// </summary>
            public new (int relationNumber, RelationSide side) Target { get; set; }

            public DynamicRelationMap(string source, string target, string findByColumn) : base(source, target, findByColumn)
            {
                // A trailing R selects the right side, and L or no suffix selects the left. For
                // example, '123R' gives (123, Right), and '45L' and '45' both give (45, Left).
                var side = target.EndsWith("R") ? RelationSide.Right : RelationSide.Left;
                if (target.EndsWith("L") || target.EndsWith("R"))
                {
                    target = target.Substring(0, target.Length - 1);
                }

                if (int.TryParse(target, out int relationNumber))
                {
                    Target = (relationNumber, side);
                }
                else
                {
                    // Non-numeric text such as 'abcR' throws, so one bad line makes the whole
                    // Master or Entries dynamic relation getter fail.
                    throw new ArgumentException("Invalid relation number in target: " + target);
                }
            }
        }

        /// <summary>
        /// Typ importní operace
        /// </summary>
        public enum ImportType
        {
            /// <summary>
            /// GetData and the initial ErrorLog each hold one entry for every member of this enum.
            /// </summary>
            Insert = 1,
            Update = 2,
            Delete = 3,
        }

        #endregion Nested types
    }
}
