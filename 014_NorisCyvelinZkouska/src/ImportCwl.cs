/*
 * Imports data driven by import definition records. The parameterless Import picks the active,
 * standard definitions among the selected records, ordered by priority, and passes them to
 * Import(list). Import(list) retrieves and starts each definition, gets its data grouped by import
 * type, and opens one target instance for the definition's target class and folder.
 * ProcessImportTypes sends each group to ProcessDataGroup, which fills the target through the
 * definition and saves it. RecordsDict is shared by the ImportMaster and ImportEntries calls
 * within one definition. An NrsException is swallowed per definition and per group, except inside
 * a nested transaction, where it is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.Cyvelin.Srv;

namespace Noris.Cyvelin.Zkouska
{
    public class ImportCwl : NrsCowley
    {
        /// <summary>
        /// Shared across every group of one definition and passed into ImportMaster and
        /// ImportEntries; it is cleared before each definition's groups run, so entries left by one
        /// definition are not seen by the next.
        /// </summary>
        private Dictionary<int, Dictionary<string, int>> RecordsDict { get; set; } = new Dictionary<int, Dictionary<string, int>>();

        protected override void Init(InitEventArgs e)
        {
            Globals.CheckRunable(this, false);
            // Turns on the Progress used by Import(list).
            UseProgress = true;
        }

        public void Import()
        {
            // The selected record numbers become one parameter that is spliced into the IN list,
            // so only chosen definitions are considered.
            var dbParam = RecordNumbers.ToDbParameter("RecordNumbers");
            string sqlQuery = $@"
                SELECT
	                id.cislo_nonsubjektu
                FROM lcs.import_definition_22 id
                WHERE id.cislo_nonsubjektu IN ({dbParam})
                    AND id.active = 'A'
                    AND id.standard = 'A'
                ORDER BY id.priority ASC";

            // Ascending priority means the definition with the lowest priority value is imported
            // first.
            var importDefinitions = SqlSelect.GetValues<int>(sqlQuery, new DbParameter[] { dbParam });

            Import(importDefinitions);
        }

        public void Import(List<int> importDefinitions)
        {
            using (ImportDefinitionInst importDefinitionsInst = NrsInstance.GetInstance(ImportDefinitionInst.CisloTridy) as ImportDefinitionInst)
            {
                // The maximum is the definition count, and the finally block adds one per
                // definition, so the bar also advances for failed ones.
                Progress.Init("Probíhá import dat dle definicí", 0, importDefinitions.Count());
                foreach (int importDefinitionRecordNumber in importDefinitions)
                {
                    try
                    {
                        importDefinitionsInst.Retrieve(importDefinitionRecordNumber);
                        importDefinitionsInst.Start();
                        Dictionary<ImportDefinitionInst.ImportType, IEnumerable<IGrouping<int, DataRow>>> importData = importDefinitionsInst.GetData();
                        // Cleared after GetData and before any group is processed.
                        RecordsDict.Clear();

                        // A single target instance serves all groups of this definition and is
                        // disposed once they are done.
                        using (INrsInstance targetInst = NrsInstance.GetInstance(importDefinitionsInst.TargetClassNumber, importDefinitionsInst.TargetFolderNumber))
                        {
                            ProcessImportTypes(importDefinitionsInst, importData, targetInst);
                        }
                    }
                    catch (NrsException)
                    {
                        // Outside a nested transaction a failing definition is skipped and the
                        // loop goes on. Inside one, the exception is rethrown so the outer
                        // transaction sees the failure.
                        if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested) throw;
                    }
                    finally
                    {
                        // Runs even when Retrieve or Start threw.
                        importDefinitionsInst.End();
                        Progress.DoProgressRelative(1);
                    }
                }
            }
        }

        private void ProcessImportTypes(ImportDefinitionInst importDefinitionInst, Dictionary<ImportDefinitionInst.ImportType, IEnumerable<IGrouping<int, DataRow>>> importData, INrsInstance targetInst)
        {
            // This fixed order runs inserts before updates before deletes, whatever order the
            // dictionary holds.
            ImportDefinitionInst.ImportType[] types = new ImportDefinitionInst.ImportType[]
            {
                    ImportDefinitionInst.ImportType.Insert,
                    ImportDefinitionInst.ImportType.Update,
                    ImportDefinitionInst.ImportType.Delete
            };

            foreach (var type in types)
            {
                // A type that is absent from the data, or that maps to null, is simply skipped.
                if (!importData.TryGetValue(type, out var dataGroup) || dataGroup == null)
                {
                    continue;
                }

                foreach (var group in dataGroup)
                {
                    try
                    {
                        ProcessDataGroup(type, group, importDefinitionInst, targetInst);
                    }
                    catch (NrsException exc)
                    {
                        // The failure is logged against its import type and the next group still
                        // runs, unless a nested transaction forces a rethrow.
                        importDefinitionInst.LogError(type, exc.Message);
                        if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested) throw;
                    }
                }
            }
        }

        private void ProcessDataGroup(ImportDefinitionInst.ImportType importType, IGrouping<int, DataRow> group, ImportDefinitionInst importDefinitionInst, INrsInstance targetInst)
        {
            // Record numbers are read from the first row only; the whole group still goes to
            // ImportMaster and ImportEntries.
            DataRow row = group.First();
            Dictionary<int, int> recordEntriesDict;

            switch (importType)
            {
                case ImportDefinitionInst.ImportType.Insert:
                    // Reset clears the reused instance so the filled data is saved as a new
                    // record.
                    targetInst.Reset();
                    break;
                case ImportDefinitionInst.ImportType.Update:
                    int targetRecordNumber = Datastore.GetItem<int>(row, "target_record_number");
                    targetInst.Retrieve(targetRecordNumber);
                    break;
                case ImportDefinitionInst.ImportType.Delete:
                    int recordNumber = Datastore.GetItem<int>(row, "target_record_number");
                    // A delete removes the target record and its map entry, then returns early, so
                    // it is neither updated nor added to ResultSet.
                    NrsInstance.Delete(importDefinitionInst.TargetClassNumber, recordNumber);
                    importDefinitionInst.DeleteRecordMap(recordNumber);
                    return;
                default:
                    throw new NotImplementedException($"Import type {importType} is not implemented.");
            }

            importDefinitionInst.ImportMaster(group, targetInst, RecordsDict);
            recordEntriesDict = importDefinitionInst.ImportEntries(group, targetInst, RecordsDict);
            // Saves the master and the entries filled by the two calls above.
            targetInst.Update();

            if (importType == ImportDefinitionInst.ImportType.Insert)
            {
                int sourceRecordNumber = Datastore.GetItem<int>(row, "source_record_number");
                // Only inserts record a source-to-target map, using the target record number read
                // after Update.
                importDefinitionInst.SaveRecordMap(sourceRecordNumber, targetInst.RecordNumber);
            }

            // The entries map is saved only when ImportEntries returned a non-empty result.
            if (recordEntriesDict != null && recordEntriesDict.Any())
            {
                importDefinitionInst.SaveRecordEntriesMap(targetInst, recordEntriesDict);
            }

            // Each inserted or updated record ends up in the result set; deleted ones do not.
            ResultSet.Add(targetInst.RecordNumber);
        }
    }
}
