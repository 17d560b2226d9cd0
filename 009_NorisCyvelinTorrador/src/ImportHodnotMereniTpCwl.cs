/*
 * Imports measured values by using two import definitions. One is for the class of
 * VysledekZkouskyInst, and the other is for class 22673. Both must exist as exactly one active,
 * non-standard definition each. Each update group of the first definition is processed in its own
 * transaction. Inside it, the second definition's data is first fetched for that group's target
 * record and imported, and then the target record itself is imported and saved. RecordsDict is
 * cleared once per run and passed to every ImportMaster call of both definitions. The finally
 * block ends and disposes whichever definitions were created.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Zkouska;
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>
    /// Kód CWL: import_hodnot_mereni_tp
    /// </summary>
    [CWlKod(CWlDbCommands.ImportHodnotMereniTpKod, CWlDbCommandsGener.ImportHodnotMereniTpGener, (int)WorkbenchNrsClassnameType.LaboratorVysledekZkousky, 0)]
    [UsedImplicitly]
    public class ImportHodnotMereniTpCwl : NrsCowley
    { 
        public ImportDefinitionInst ImportDefinitionVysledekZkouskyInst { get; private set; }
        public ImportDefinitionInst ImportDefinitionMerenaVlastnostInst { get; private set; }

        /// <summary>
        /// A new list is built on every access from the current property values. Before
        /// InitializeDefinitions both entries are null, which is why the finally block uses ?. on
        /// them.
        /// </summary>
        public List<ImportDefinitionInst> ImportDefinitions => new List<ImportDefinitionInst> {
            ImportDefinitionVysledekZkouskyInst,
            ImportDefinitionMerenaVlastnostInst
        };

        private Dictionary<int, Dictionary<string, int>> RecordsDict { get; set; } = new Dictionary<int, Dictionary<string, int>>();


        #region base methods

        protected override void Init(InitEventArgs e)
        {
            if (ConfigMode)
            {
            }
        }

        #endregion

        #region main methods

        public void ImportHodnotMereniTp()
        {
            // ResultSetClass is set to the same class number used to look up the first import
            // definition.
            ResultSetClass = VysledekZkouskyInst.CisloTridy;
            try
            {

                InitializeDefinitions();

                RecordsDict.Clear(); // ulozeni master vazeb na uzivatelska cisla
                // Both definitions are started before any data is read, and they are ended in the
                // finally block.
                ImportDefinitions.ForEach(def => def.Start());

                var importData = ImportDefinitionVysledekZkouskyInst.GetData();

                using (var instLaboratorVysledekZk = NrsInstance.GetInstance(ImportDefinitionVysledekZkouskyInst.TargetClassNumber, ImportDefinitionVysledekZkouskyInst.TargetFolderNumber))
                {
                    ProcessImportVysledekZkousky(ImportDefinitionVysledekZkouskyInst, importData, instLaboratorVysledekZk);
                }
            }
            catch (NrsException)
            {
                // An NrsException is swallowed unless it happens inside a nested transaction,
                // where it is rethrown to the outer caller. The finally block still runs in both
                // cases.
                if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested) throw;
            }
            finally
            {
                ImportDefinitions.ForEach(def => def?.End());
                ReleaseDefinitions();
            }
        }

        private void ProcessImportVysledekZkousky(ImportDefinitionInst importDefinitionInst, Dictionary<ImportDefinitionInst.ImportType, IEnumerable<IGrouping<int, DataRow>>> importData, INrsInstance targetInst)
        {
            // Only the Update import type is processed, and any other types in the dictionary are
            // ignored.
            if (!importData.TryGetValue(ImportDefinitionInst.ImportType.Update, out IEnumerable<IGrouping<int, DataRow>> importUpdates) || importUpdates == null)
            {
                // neexistuji data pro update
            }
            else
            {
                foreach (IGrouping<int, DataRow> group in importUpdates)
                {
                    try
                    {
                        // SetComplete is reached only when the whole group succeeds, and End
                        // always runs. A failed group is logged and the loop moves on, unless the
                        // transaction is nested.
                        DbTransaction.Current.Begin();
                        ProcessDataGroupVysledekZkousky(group, importDefinitionInst, targetInst);
                        DbTransaction.Current.SetComplete();
                    }
                    catch (NrsException e)
                    {
                        importDefinitionInst.LogError(ImportDefinitionInst.ImportType.Update, e.Message);

                        if (DbTransaction.IsTransaction && DbTransaction.Current.IsNested) throw;
                    }
                    finally
                    {
                        DbTransaction.Current.End();
                    }
                }
            }
        }

        private void ProcessDataGroupVysledekZkousky(IGrouping<int, DataRow> group, ImportDefinitionInst importDefinitionInst, INrsInstance targetInst)
        {
            // The target record number is read from the group's first row, and ImportMaster then
            // applies all rows of the group.
            DataRow row = group.FirstOrDefault();
            int sourceRecordNumber = Datastore.GetItem<int>(row, "source_record_number");
            int targetRecordNumber = Datastore.GetItem<int>(row, "target_record_number");

            // The 22673 data is imported first, inside the transaction opened for this group. If
            // it fails, the child handler rethrows (a transaction is open), so the group is logged
            // again here and its master record is not updated.
            ImportMerenaVlastnost(targetRecordNumber);

            targetInst.Retrieve(targetRecordNumber);

            importDefinitionInst.ImportMaster(group, targetInst, RecordsDict);
            targetInst.Update();

            ResultSet.Add(targetInst.RecordNumber);
        }

        private void ImportMerenaVlastnost(int vysledekZkousky)
        {
            // The data is requested with the current target record number, so this runs again for
            // every master group.
            var importData = ImportDefinitionMerenaVlastnostInst.GetData(true, new[] { vysledekZkousky });

            // A new target instance for class 22673 is created and disposed for each master group.
            using (var instLaboratorMVTP = NrsInstance.GetInstance(ImportDefinitionMerenaVlastnostInst.TargetClassNumber, ImportDefinitionMerenaVlastnostInst.TargetFolderNumber))
            {
                ProcessImportMerenaVlastnost(ImportDefinitionMerenaVlastnostInst, importData, instLaboratorMVTP);
            }
        }

        private void ProcessImportMerenaVlastnost(ImportDefinitionInst importDefinitionInst, Dictionary<ImportDefinitionInst.ImportType, IEnumerable<IGrouping<int, DataRow>>> importData, INrsInstance targetInst)
        {
            if (!importData.TryGetValue(ImportDefinitionInst.ImportType.Update, out var importUpdates) || importUpdates == null)
            {
                // neexistuji data pro update
            }
            else
            {
                foreach (var group in importUpdates)
                {
                    try
                    {
                        ProcessDataGroupMerenaVlastnost(group, importDefinitionInst, targetInst);
                    }
                    catch (NrsException e)
                    {
                        importDefinitionInst.LogError(ImportDefinitionInst.ImportType.Update, e.Message);

                        // Unlike the master level, this rethrows whenever any transaction is open,
                        // not only a nested one.
                        if (DbTransaction.IsTransaction) throw;
                    }
                }
            }
        }

        private void ProcessDataGroupMerenaVlastnost(IGrouping<int, DataRow> group, ImportDefinitionInst importDefinitionInst, INrsInstance targetInst)
        {
            var row = group.FirstOrDefault();
            var targetRecordNumber = Datastore.GetItem<int>(row, "target_record_number");

            targetInst.Retrieve(targetRecordNumber);
            importDefinitionInst.ImportMaster(group, targetInst, RecordsDict);
            targetInst.Update();
        }

        #endregion

        #region misc

        private void InitializeDefinitions()
        {
            ImportDefinitionVysledekZkouskyInst = GetImportDefinition(VysledekZkouskyInst.CisloTridy);
            ImportDefinitionMerenaVlastnostInst = GetImportDefinition(22673);
        }

        private void ReleaseDefinitions()
        {
            ImportDefinitions.ForEach(def =>
            {
                def?.Dispose();
            });
        }

        private ImportDefinitionInst GetImportDefinition(int classNumber)
        {
            // Zero or negative class numbers are rejected before the lookup.
            if (!(classNumber > 0))
            {
                Message.Error("Nelze dohledat definici importu pro třídu č.%0.", classNumber);
            }

            DbParameter par = classNumber.ToDbParameter("ClassNumber");

            var sql = $@"
                SELECT
	                cislo_nonsubjektu
                FROM lcs.import_definition_22
                WHERE active = 'A'
	                AND standard = 'N'
	                AND target_class_number = {par}";

            // The lookup needs exactly one matching row. The two messages cover the case of none
            // and the case of more than one.
            var definitionRecordNumber = Srv.Globals.GetSqlRecordOnlyOne(
                sql,
                Message.GetMessage("Nepodařilo se dohledat aktivní a nestandardní definici importu pro třídu %0.", Classes.GetInfo(classNumber).Name),
                Message.GetMessage("Dohledalo se více (@count) aktivních a nestandardních definicí importu pro třídu %0.", Classes.GetInfo(classNumber).Name),
                par);

            // The definition record is loaded into a class 22669 instance, which the caller later
            // ends and disposes.
            var retVal = NrsInstance.GetInstance(22669) as ImportDefinitionInst;
            retVal.Retrieve(definitionRecordNumber);

            return retVal;
        }
        #endregion
    }
}
