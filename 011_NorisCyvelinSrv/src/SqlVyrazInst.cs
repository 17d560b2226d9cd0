using System;

namespace Noris.Cyvelin.Srv
{
    using Noris.Srv;
    using Noris.UI.DataForm;

    /// <summary>
    /// Instance úlohy ve třídě [SqlVyraz]
    /// </summary>
    public class SqlVyrazInst : NrsInstance
    {
        /// <summary>
        /// Číslo této třídy: 22233
        /// </summary>
        public const int CisloTridy = 22233;

        /// <summary>
        /// Provede se po vytvoření a vyplnění nového master recordu, je jedno zda je založen jako
        /// sekundární záznam s vazbou nebo nezávisle. Je vhodné upravit nastavení před uložením.
        /// Aktivní záznam je nyní master, předchozí je v parametru e.Master.
        /// </summary>
        protected override void RelationNewAfter(RelationNewEventArgs e)
        {
            // Only a record created through this relation is prefilled; any other relation number
            // leaves the new record untouched.
            if (e.RelationNumber == 23661)
            {
                // The new record is bound to class 1521, and the expression's table names are
                // resolved against that class.
                this.DataContainer.SetRelation(this.Master, 0, "trida", 1521);
                this.Reference = e.SourceDataHandler.Master.GetItemString(0, "parametr_nazev");
                this.Name = e.SourceDataHandler.Master.GetItemString(0, "zdroj_nazev");
                this.DataContainer.SetItem(Master, 0, "datatype", DataTypesEnum.Number);
                // The starting expression uses placeholder variables A and B, which the user is
                // expected to replace or supply before it is evaluated.
                this.DataContainer.SetItem(Master, 0, "vyraz", "abs(lcs.terminal_data.Stred - lcs.terminal_data.Hodnota) * A / B");
            }
        }

        protected override void ItemDoubleClicked(ItemDoubleClickedEventArgs e)
        {
            switch (e.ActualItem)
            {
                case "vyraz":
                    this.GenerateExpression();
                    break;
            }
        }

        /// <summary>
        /// The dialog's results are always written back, so whatever the dialog returns on close
        /// replaces the expression, data type and name.
        /// </summary>
        private void GenerateExpression()
        {
            // The stored data type is a string and must be mapped to the enum before the dialog
            // can use it.
            Noris.UI.EditExpressionDP.InputOutputParams par = new Noris.UI.EditExpressionDP.InputOutputParams(
                this.Master.GetItemInt32(0, "trida"),
                this.Master.GetItemString(0, "vyraz"),
                this.Name,
                String2NorisDataType(this.Master.GetItemString(0, "datatype")));

            Noris.UI.EditExpressionDP form = new Noris.UI.EditExpressionDP(par, UI.EditExpressionDP.ExpressionType.SubjectTable);
            form.OpenDialog();
            this.Master.SetItem<string>(0, "vyraz", form.IOParams.Expression);
            this.Master.SetItem<DataTypesEnum>(0, "datatype", form.IOParams.ExpressionDataType);
            this.Name = form.IOParams.ExpressionName;
        }

        /// <summary>
        /// Matching ignores case, so "Number" and "number" give the same result. Any unknown text,
        /// including an empty string, gives AnyType. A null argument throws, because ToLower is
        /// called on it.
        /// </summary>
        internal static DataTypesEnum String2NorisDataType(string datatype)
        {
            DataTypesEnum result;
            switch (datatype.ToLower())
            {
                case "number":
                    result = Noris.Srv.DataTypesEnum.Number;
                    break;
                case "money":
                    result = Noris.Srv.DataTypesEnum.Money;
                    break;
                case "varchar":
                case "string":
                    result = Noris.Srv.DataTypesEnum.String;
                    break;
                case "datetime":
                    result = Noris.Srv.DataTypesEnum.DateTime;
                    break;
                case "date":
                    result = Noris.Srv.DataTypesEnum.Date;
                    break;
                case "time":
                    result = Noris.Srv.DataTypesEnum.Time;
                    break;
                case "folder":
                    result = Noris.Srv.DataTypesEnum.Folder;
                    break;
                case "boolean":
                    result = Noris.Srv.DataTypesEnum.Boolean;
                    break;
                // Both spellings are accepted, so both map to Text.
                case "multilline_text":
                case "text":
                    result = Noris.Srv.DataTypesEnum.Text;
                    break;
                case "pointer":
                    result = Noris.Srv.DataTypesEnum.Pointer;
                    break;
                default:
                    result = Noris.Srv.DataTypesEnum.AnyType;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Pro daný prvek zajistí codetable, aktivuje je až v potřebném okamžiku. Je vhodné
        /// (a mnoha projektech standardní) použít možnost dotažení codetabulek ze třídy, k níž je
        /// tabulka vztažena. Zák položka codetabulky, tj. záznam ze třídy 10-22, se provede v metodě
        /// [CodeTable]
        /// </summary>
        protected override void FormCodeTable(object dataForm, CodeTableEventArgs e)
        {
            // Only six types are offered to the user, although String2NorisDataType understands
            // more names.
            if (e.ActualItem == "datatype")
            {
                e.CodeTable.AddCodeTableItem(Enum.GetName(typeof(DataTypesEnum), DataTypesEnum.Date), Message.GetValue("txtDate"), true);
                e.CodeTable.AddCodeTableItem(Enum.GetName(typeof(DataTypesEnum), DataTypesEnum.DateTime), Message.GetValue("txtDateTime"), true);
                e.CodeTable.AddCodeTableItem(Enum.GetName(typeof(DataTypesEnum), DataTypesEnum.Number), Message.GetValue("txtNumber"), true);
                e.CodeTable.AddCodeTableItem(Enum.GetName(typeof(DataTypesEnum), DataTypesEnum.Money), Message.GetValue("txtMoney"), true);
                e.CodeTable.AddCodeTableItem(Enum.GetName(typeof(DataTypesEnum), DataTypesEnum.String), Message.GetValue("txtString"), true);
                e.CodeTable.AddCodeTableItem(Enum.GetName(typeof(DataTypesEnum), DataTypesEnum.Boolean), Message.GetValue("txtBoolean"), true);
            }
        }

        /// <summary>
        /// Vygeneruje SQL výraz pro daný subjekt dle překladové tabulky
        /// </summary>
        public static string GetSelectForSubject(int maska, int subjekt)
        {
            // A missing mask record gives class 0 and an empty expression instead of throwing.
            int cislotridy = Noris.Srv.SqlSelect.GetAttributeInt32(SqlVyrazInst.CisloTridy, maska, "trida", false, 0);
            string sqlvyraz = Noris.Srv.SqlSelect.GetAttributeString(SqlVyrazInst.CisloTridy, maska, "vyraz", false, "");

            string cislopole;
            string table;
            string tableFromClause = Cyvelin.Srv.Globals.GetClassFromClause(cislotridy, out table, out cislopole);

            // The stored expression is pasted into the SQL as raw text, so it must be a valid
            // select-list expression over the class tables. TOP 1 keeps the result to a single
            // value even when the join returns several rows.
            string sql = "SELECT TOP 1 " + sqlvyraz + " AS 'expr'" + " FROM " + tableFromClause + " WHERE " + table + "." + cislopole + "=" +
                   Noris.Srv.Format.ToSql(subjekt);

            return sql;
        }

        /// <summary>
        /// Vygeneruje SQL výraz pro daný subjekt dle překladové tabulky
        /// </summary>
        public static string GetBoolForSubject(int maska, int subjekt)
        {
            int cislotridy = Noris.Srv.SqlSelect.GetAttributeInt32(SqlVyrazInst.CisloTridy, maska, "trida", false, 0);
            string sqlvyraz = Noris.Srv.SqlSelect.GetAttributeString(SqlVyrazInst.CisloTridy, maska, "vyraz", false, "");

            string cislopole;
            string table;
            string tableFromClause = Cyvelin.Srv.Globals.GetClassFromClause(cislotridy, out table, out cislopole);

            // The expression is used as a WHERE condition, so it must be boolean SQL. The count is
            // nonzero only when the subject's row satisfies it.
            string sql =  "SELECT count(*) FROM " + tableFromClause + " WHERE " + table + "." + cislopole + "=" + Noris.Srv.Format.ToSql(subjekt)
                          + " AND (" + sqlvyraz + ")";

            return sql;
        }

        /// <summary>
        /// Vygeneruje SQL výraz pro danou třídu dat (v rámci tříd dat lze použít pouze konfigurační data) SQLVyraz má tvar vrchol.polozka
        /// vrchol tříd dat kromě tabulky subjekty; pouze ty třídy dat, které jsou obsah. regulovány
        /// polozka tříd default, konf. data, data; typicky dle poz. A, B, C, ... proměnných V pomocných
        /// informacích, třídy 13, 14 je nutné řešit per subjekt v rámci tabulek subjekty lze použít slangový výraz, nikoliv ale pole z identifikačního stringu
        /// </summary>
        public static string GetSelectForDatastore(int vyraz, Noris.Srv.Datastore ds)
        {
            // There is no default here, unlike in the subject methods, so a missing record behaves
            // as the library does for a missing attribute.
            var cislotridy = Noris.Srv.SqlSelect.GetAttributeInt32(SqlVyrazInst.CisloTridy, vyraz, "trida", false);
            var sqlvyraz = Noris.Srv.SqlSelect.GetAttributeString(SqlVyrazInst.CisloTridy, vyraz, "vyraz", false);

            var mastertable = Noris.Repo.Classes.GetMasterTable(cislotridy);
            var entriestable = Noris.Repo.Classes.GetEntriesTable(cislotridy);
            // The expression is evaluated over lcs.system_config, and each table prefix it refers
            // to is then rewritten for the given data store.
            var sql = "SELECT " + sqlvyraz + " FROM lcs.system_config";
            // The subject table prefix is rewritten first, before the class's own master and
            // entries tables.
            Cyvelin.Srv.Globals.ReplaceTableName(ref sql, "lcs.subjekty.", ds);
            Cyvelin.Srv.Globals.ReplaceTableName(ref sql, mastertable + ".", ds);
            Cyvelin.Srv.Globals.ReplaceTableName(ref sql, entriestable + ".", ds);
            return sql;
        }
    }
}
