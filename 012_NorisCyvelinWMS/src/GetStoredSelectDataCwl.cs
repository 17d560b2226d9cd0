/*
 * Builds and runs an SQL select that is stored for one WMS function record, and returns the
 * resulting rows as the task output. CheckParams requires the id_selectu parameter, and the code
 * table offers select_0 to select_3 as its values. GetStoredSelectData gets the SQL text from
 * _GetSelect, fills :name placeholders through _FillParameters, turns message-code tokens into
 * message text, and runs the query on the ServiceGate connection. Init requires exactly one
 * selected record, because _GetSelect reads RecordNumbers[0] as the WMS function.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Noris.Srv;
using Noris.UI.DataForm;
using System.Xml;
using System.Text.RegularExpressions;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Vrátí data vytvořenou uloženou SQL query podle poskytnutého ključe query
	/// </summary>
    class GetStoredSelectDataCwl : NrsCowley
    {
        protected override void Init(InitEventArgs e)
        {

            base.Init(e);

            if (this.RecordNumbers.Count != 1)
                Message.Error("GatWMS022008");
        }

        protected override void FormCodeTable(Object dataForm, CodeTableEventArgs e)
        {
            base.FormCodeTable(dataForm, e);

            if (e.ActualItem == "id_selectu")
            {
                // Each offered id is used two ways: as an element name in the function's parameter
                // XML, or as a column name of the standard function.
                e.CodeTable.AddCodeTableItem("select_0", "select_0", true);
                e.CodeTable.AddCodeTableItem("select_1", "select_1", true);
                e.CodeTable.AddCodeTableItem("select_2", "select_2", true);
                e.CodeTable.AddCodeTableItem("select_3", "select_3", true);
            }
        }

        protected override void CheckParams(CheckParamsEventArgs e)
        {
            base.CheckParams(e);

            if (this.Params.IsNull(0, "id_selectu"))
                Message.Error("GatWMS022174", "ID selectu");
        }

        public void GetStoredSelectData()
        {
            string selectSql = _GetSelect(this.Params.GetItem<string>(0, "id_selectu"));

            selectSql = _FillParameters(selectSql);

            // Message codes are replaced after parameters are filled, so codes that arrive inside
            // parameter values are replaced too.
            selectSql = Regex.Replace(selectSql, "GatWMS[0-9][0-9][0-9][0-9][0-9][0-9]", match => Message.GetMessage(match.ToString()));
            selectSql = Regex.Replace(selectSql, "MSG_[0-9][0-9][0-9][0-9]", match => Message.GetMessage(match.ToString()));

            SqlSelectObject sel = new SqlSelectObject(DbConnectionType.ServiceGate);
            Datastore retVal = sel.RetrieveDatastore(selectSql);
            // Column names are encoded before the datastore becomes the output.
            WmsGlobals.EncodeDsColumnNames(ref retVal);

            this.OutputParams = retVal;
        }

        private string _GetSelect(string id)
        {
            string retVal = string.Empty;


            // The function's own Parametry XML is tried first; the standard function is only the
            // fallback.
            string sqlParametry = Stores.WmsFunkce.GetInfo(this.RecordNumbers[0]).Parametry;

            if (!string.IsNullOrEmpty(sqlParametry))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, no external resources are loaded while the XML is parsed.
                doc.XmlResolver = null;
                doc.LoadXml(sqlParametry);
                // Only the first element whose tag equals id is used, and its InnerText is the
                // SQL.
                XmlNodeList parameters = doc.GetElementsByTagName(id);
                if (parameters.Count > 0)
                    retVal = parameters[0].InnerText;
            }

            // The id is concatenated as a column name, so the fallback runs only for ids made of
            // letters, digits and underscores; any other id skips straight to the error below.
            if (string.IsNullOrEmpty(retVal) && Regex.IsMatch(id ?? string.Empty, "^[A-Za-z0-9_]+$"))
            {
                string sqlParametry2 = "select sf." + id + " from lcs.wms_funkce_22" +
                    " f join lcs.wms_funkce_standard_22 sf on sf.cislo_nonsubjektu=f.standardni_funkce where f.cislo_subjektu="
                    + this.RecordNumbers[0].ToString();

                retVal = SqlSelect.GetString(sqlParametry2);
            }

            // Neither source gave any text, so an error is reported in the context of the function
            // record.
            if (string.IsNullOrEmpty(retVal))
                Message.ErrorWithContext(this.RecordNumbersClassNumber, this.FolderNumber, this.RecordNumbers[0], "GatWMS022175", id);

            return retVal;
        }

        /// <summary>
        /// Uses the first datastore named "params" that has at least one row. Every ":column" in
        /// the SQL is replaced by Format.ToSql of that column's value in row 0. Without user data,
        /// or without such a datastore, the input is returned unchanged.
        /// </summary>
        private string _FillParameters(string input)
        {
            if (this.ServiceGateInputUserData != null)
            {
                List<Datastore> retVal = this.ServiceGateInputUserData.GetDatastores();

                if (retVal.Count > 0)
                {
                    foreach (Datastore ds in retVal)
                        if (ds.TableName.Equals("params") && ds.Rows.Count > 0)
                        {
                            List<string> names = new List<string>();
                            foreach (DataColumn dc in ds.Columns)
                                names.Add(Regex.Escape(dc.ColumnName));
                            // Regex alternation takes the first alternative that matches, so
                            // longer names go first. For example, with columns id and id_x,
                            // ":id_x" gets the id_x value rather than the id value followed by
                            // "_x".
                            names.Sort((a, b) => b.Length.CompareTo(a.Length));
                            if (names.Count > 0)
                                input = Regex.Replace(input, ":(" + string.Join("|", names.ToArray()) + ")", m => Format.ToSql(ds.Rows[0][m.Groups[1].Value]));

                            // Only the first matching params datastore is applied.
                            break;
                        }
                }
            }

            return input;
        }
    }
}
