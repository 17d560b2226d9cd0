/*
 * Creates one production order for the master record in one chosen operation modification. Init
 * loads the modifications that belong to the record and preselects one when it is the only one;
 * RelationFill limits the picker to the same list, and CheckParams requires a choice.
 * ZalozitVyrobniPrikaz looks up the stock and the order folder in the department stock table,
 * saves an order with quantity 1, runs function 2899 on it and returns it in ResultSet.
 */
using System.Linq;
using Noris.Cyvelin.Srv;
using Noris.Cyvelin.Srv.Extensions;
using Noris.Kernel;
using Noris.Repo;
using Noris.Srv;

namespace Noris.Cyvelin.Torrador
{
    public class ZalozitVyrobniPrikazCwl : NrsCowley
    {
        protected int Param_AOperationMod
        {
            get { return Params.GetRelation(0, "a_operation_mod"); }
            set { Params.SetRelation(0, "a_operation_mod", value); }
        }

        /// <summary>
        /// Filled once in Init by SetAOperationMods and read by RelationFill to build its filter.
        /// </summary>
        protected NrsArray<int> AOperationMods { get; set; }

        protected override void Init(InitEventArgs e)
        {
            Srv.Globals.CheckRunable(this, true);
            SetAOperationMods();
        }

        protected override void RelationFill(RelationFillEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "a_operation_mod":
                    // An empty list would produce "IN ()", which is invalid SQL; adding 0 keeps
                    // the filter valid, so it matches no record.
                    if (AOperationMods.Count == 0)
                        AOperationMods.Add(0);
                    e.Omd.BrowseData.BigFilter.AddFilterExpression(0, "lcs.a_operation_mod.cislo_subjektu", "lcs.a_operation_mod.cislo_subjektu IN (" + cString.MakeString(AOperationMods, ",") + ")");
                    break;
                default:
                    break;
            }
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            if (ConfigMode) return;

            if (Param_AOperationMod <= 0)
            {
                Message.Error("Parametr 'T Modifikace STPV' musí být zadán.");
            }
        }

        public void ZalozitVyrobniPrikaz()
        {
            // The lookup decides both the stock written on the order and the folder the instance
            // is opened in.
            var (stockId, woportId) = GetStockOfDepartRow();

            using (INrsInstance vpInist = NrsInstance.GetInstance(1188, woportId))
            {
                vpInist.Reset();

                vpInist.DataContainer.SetRelation(vpInist.Master, 0, "a_operation_mod", Param_AOperationMod);
                vpInist.DataContainer.SetRelation(vpInist.Master, 0, "stock", stockId);
                vpInist.DataContainer.SetItem(vpInist.Master, 0, "qty", 1m);

                vpInist.Update();

                vpInist.MessageInfoWithContext("Založen výrobní příkaz '%0'.", vpInist.Reference);

                // Runs after Update, so the saved order's RecordNumber and folder are available to
                // function 2899.
                Srv.Globals.RunFunction(2899, vpInist.RecordNumber, vpInist.FolderNumber, this);

                this.ResultSet.Add(vpInist.RecordNumber);
            }
        }

        protected (int stockId, int woportId) GetStockOfDepartRow()
        {
            // Two-step lookup: the master record's "source", then that record's "prefix" in class
            // 343; a null prefix stops here.
            var prefix = SqlSelect.GetAttribute<int>(ClassNumber, MasterRecordNumber, "source");

            var prefixValue = SqlSelect.GetAttribute<int?>(343, prefix, "prefix");

            if (!prefixValue.HasValue)
            {
                Message.Error("Dílec '%0' není založen dle prefixu kmenové karty.", SqlSelect.GetReference(MasterRecordNumber));
            }

            // The department comes from the chosen modification, so changing the parameter changes
            // which stock row is found.
            var depart = SqlSelect.GetAttribute<int>(1163, Param_AOperationMod, "depart");

            var prefixParameter = prefixValue.ToDbParameter("Prefix");
            var departParameter = depart.ToDbParameter("Depart");

            // TOP 1 without ORDER BY: when several rows share type, department and prefix, which
            // one is returned is not fixed.
            var sql = $@"
                SELECT TOP 1
	                stock,
	                folder_po
                FROM lcs.stock_of_dep
                WHERE type = 'V' /*Výrobek*/
                    AND depart = {departParameter}
                    AND prefix = {prefixParameter}";

            var stockDataRow = SqlSelect.RetrieveDataRow(sql, departParameter, prefixParameter);

            if (stockDataRow == null)
            {
                Message.Error("Pro prefix '%0', útvar '%1' a typ 'Výrobek' se nedohledal žádný sklad útvarů.", SqlSelect.GetReference(prefixValue.Value), SqlSelect.GetReference(depart));
            }

            // Both values must be positive; each one is checked separately so the message names
            // the field that is empty.
            var result = (stockId: Datastore.GetRelation(stockDataRow, "stock"), woportId: Datastore.GetRelation(stockDataRow, "folder_po"));

            if (result.stockId <= 0)
            {
                Message.Error("Dohledaný sklad útvarů pro prefix '%0', útvar '%1' a typ 'Výrobek' nemá zadaný Sklad.", SqlSelect.GetReference(prefixValue.Value), SqlSelect.GetReference(depart));
            }

            if (result.woportId <= 0)
            {
                Message.Error("Dohledaný sklad útvarů pro prefix '%0', útvar '%1' a typ 'Výrobek' nemá zadaný Pořadač výrobních příkazů.", SqlSelect.GetReference(prefixValue.Value), SqlSelect.GetReference(depart));
            }

            return result;
        }

        private void SetAOperationMods()
        {
            var constructElement = MasterRecordNumber.ToDbParameter("ConstrElement");

            #region SQL
            // Only structure modifications marked produce_me = 'A' count, and the newest validity
            // date comes first.
            var sql = $@"
                SELECT
	                a_operation_mod.cislo_subjektu
                FROM lcs.a_structure_mod a_structure_mod
	                JOIN lcs.a_operation_mod a_operation_mod ON a_operation_mod.a_structure_mod = a_structure_mod.cislo_subjektu
                WHERE a_structure_mod.constr_element = {constructElement}
	                AND a_structure_mod.produce_me = 'A'
                ORDER BY a_operation_mod.date_validity DESC";
            #endregion

            AOperationMods = SqlSelect.GetValues<int>(sql, constructElement);

            // Zero candidates is an error, and exactly one is chosen automatically with ParamsOK
            // set. With several candidates the user must pick, and CheckParams enforces this.
            if (AOperationMods.Count == 0)
            {
                Message.Error("Pro dílec nebyla nalezena žádná T Modifikace STPV.");
            }
            else if (AOperationMods.Count == 1)
            {
                Param_AOperationMod = AOperationMods.First();
                ParamsOK = true;
            }
        }
    }
}
