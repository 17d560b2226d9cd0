/*
 * Loads a table of data for a WMS code, either as a template browse through ServiceGate or by
 * running the code's SQL directly. The static entry points pack the caller's input keys, row
 * filter and document list into a Cowley run's UserData as "ds_params", "ds_rowFilter" and
 * "ds_documents". GetData then runs inside that Cowley and reads them back into the three
 * protected datastores, or takes them from ServiceGate input tables named "params", "rowFilter"
 * and "documents". It builds the SQL, lets GetSelectEvent handlers rewrite it, substitutes the
 * parameters, adds filters and sorting, and cuts out one page. It returns that page in
 * OutputParams, with row counts and page bounds in UserData.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Text;
using Noris;
using Noris.LCS.Base;
using Noris.Repo;
using Noris.Srv;
using Noris.Srv.ServiceGate;
using Noris.WS.ServiceGate;

namespace Noris.Cyvelin.WMS
{
    public partial class GetDataCwl : NrsCowley
    {
        /// <summary>Reads through the Sqlca connection, like the browse wrapper.</summary>
        private static readonly SqlSelectObject SqlSelectSqlca = new SqlSelectObject(DbConnectionType.Sqlca);
        /// <summary>
        /// Caller parameters as a single-row datastore, one column per parameter; every value is
        /// read from row 0.
        /// </summary>
        protected Datastore UserDataParams;
        /// <summary>
        /// Document keys to restrict the result to, read from the "subjekt" column of each row.
        /// </summary>
        protected Datastore UserDataDocuments;
        /// <summary>
        /// Row filter definition, one condition per row: f_value, type (a .NET type name),
        /// f_operator, f_column or f_index, and an optional sort direction.
        /// </summary>
        protected Datastore RowFilter;
        /// <summary>
        /// Set from the "trida" parameter when the caller sends one; otherwise it stays 0.
        /// </summary>
        protected int UserDataParamsTrida;
        /// <summary>
        /// Holds ":" plus each parameter column name, the placeholders that
        /// _ReplaceUserDataParameters looks for in the SQL; it is filled once per GetData run.
        /// </summary>
        private readonly List<string> _userDataParamList = new List<string>();

        /// <summary>
        /// The caller sent the parameter (its value may be null), as the client's UserDataParams.ParametrExists says.
        /// </summary>
        protected bool ParametrExists(string name)
        {
            // A row is required as well as the column because callers read the value from row 0.
            return UserDataParams != null && UserDataParams.Columns.Contains(name) && UserDataParams.Rows.Count > 0;
        }

        /// <summary>
        /// The caller sent the documents to choose from.
        /// </summary>
        protected bool DocumentsExists { get { return UserDataDocuments != null && UserDataDocuments.Rows.Count > 0; } }

        /// <summary>
        /// The function works on all warehouses available to the user (parameter brat_vsechny_sklady).
        /// </summary>
        protected bool BratVsechnySklady(int funkceWms)
        {
            // Only the value "A" switches it on; a missing parameter falls back to "N".
            return WmsFunkceInst.GetParametr(funkceWms, "brat_vsechny_sklady", "N") == "A";
        }

        /// <summary>
        /// Varianta pro načítání Datastore z Cowley ve webových formulářích.
        /// 
        /// Metoda sama řeší tvorbu parametrů Cowley ("ds_params", "ds_rowFilter", "ds_documents") a dle potřeby je nastaví.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="inputKeys"></param>
        /// <param name="rowFilter"></param>
        /// <param name="documents"></param>
        /// <param name="outputKeys"></param>
        /// <returns></returns>
        public static Datastore GetDatastore(object caller, string code, KeyValueList inputKeys, Datastore rowFilter, StringArray documents, out KeyValueList outputKeys)
        {
            // Passes "GetData" as the function to run, the public method below that reads the
            // packed UserData entries.
            return ResultDatastore("GetData", caller, code, inputKeys, rowFilter, documents, out outputKeys);
        }

        /// <summary>As above, with no row filter and no documents.</summary>
        public static Datastore GetDatastore(object caller, string code, KeyValueList inputKeys, out KeyValueList outputKeys)
        {
            // Passing null for rowFilter and documents means ResultDatastore adds neither
            // "ds_rowFilter" nor "ds_documents".
            return GetDatastore(caller, code, inputKeys, null, null, out outputKeys);
        }

        /// <summary>
        /// Metoda načítající data šablony prostřednictvím ServiceGate včetně informací o sloupcích.
        /// </summary>
        /// <param name="template">Cislo šablony - selekce v "LCS.Interface" -> "BrowseSelectionHeader"</param>
        /// <param name="folder">Číslo složky</param>
        /// <param name="bigfilter">Cislo filtru - Selekce v LCS.Interface -> BrowseFilter</param>
        /// <param name="inputKeys">Vstupní parametry (uživatelská data)</param>
        /// <param name="rowFilter"></param>
        /// <param name="documents"></param>
        /// <param name="outputKeys">Výstupní hodnoty (uživatelská data)</param>
        /// <returns></returns>
        public static Datastore GetTemplateData(int template, int folder, int bigfilter, KeyValueList inputKeys, Datastore rowFilter,
            StringArray documents, out KeyValueList outputKeys)
        {
            outputKeys = new KeyValueList(true); //Vycistit outputKeys, zatim nikdo nic nepredal

            // The column list is used twice below: to turn 1-based sort positions into column
            // names, and to resolve f_index in the row filter.
            BrowseColumnInfoList columnsInfo = GetColumnsInfo(folder, template);//Pripravit popisky sloupcu pro browse, abychom mohli prejmenovat puvodni nazvy pri prirazeni do Datastore

            BrowseRequest browseRequest = new BrowseRequest(folder, new BrowseId(BrowseType.Template, template));
            if (bigfilter > 0)
                browseRequest.Filter = new Filter(bigfilter, folder);

            // Both bounds stay 0 when no "page" key is sent, and these zeros are also what ends up
            // in outputKeys.
            int lowerBound = 0;
            int upperBound = 0;
            if (inputKeys.ContainsKey("page"))
            {
                // Pages are 0-based and bounds are 1-based and inclusive: with 50 rows per page,
                // page 2 asks for rows 101 to 150.
                var pageNumber = inputKeys.GetInt32("page", 0);
                int rowsPerPage = Stores.WmsConfig.Current.nactene_radky;
                lowerBound = pageNumber * rowsPerPage + 1;
                upperBound = (pageNumber + 1) * rowsPerPage;

                browseRequest.Bounds = new BrowseRetrievalBounds()
                {
                    LowerBound = lowerBound,
                    UpperBound = upperBound
                };
            }

            if (rowFilter != null)
            {
                // Passing false lets string conditions with no operator become StartsWith when
                // partial matching is configured. It also writes the chosen operator back into
                // rowFilter.
                RowFilter browseRowFilter = GetRowFilter(rowFilter, columnsInfo, false);
                // A filter that produced no items is not attached, so rows with only null values
                // do not change the request.
                if (browseRowFilter.FilterItems.Count > 0)
                {
                    browseRequest.RowFilter = browseRowFilter;
                }
            }

            int classNumber = Folders.GetClassNumber(folder);
            if (documents != null)
            {
                if (browseRequest.Filter == null)
                    browseRequest.Filter = new Filter();

                // This replaces any definition of the bigfilter filter created above with a fresh
                // one for the folder's class.
                browseRequest.Filter.Definition = new Noris.WS.ServiceGate.FilterDefinition(classNumber);
                string key = $"{Classes.GetInfo(classNumber).MasterTable}.{Classes.GetInfo(classNumber).PrimaryKeyName}";
                // The list is seeded with "0", so it is never empty even when documents has no
                // items. Every later item is therefore preceded by a comma: ["A","B"] gives
                // 0,'A','B' (each item passed through Format.ToSql).
                string documentsFilter = "0";
                foreach (string subject in documents)
                {
                    documentsFilter += (documentsFilter.Length > 0 ? "," : "") + Format.ToSql(subject);
                }

                // "include" defaults to "A", which keeps only the listed documents; any other
                // value excludes them.
                if (inputKeys.GetString("include", "A") == "A")
                    documentsFilter = $"{key} IN ({documentsFilter})";
                else
                    documentsFilter = $"{key} NOT IN ({documentsFilter})";

                browseRequest.Filter.Definition.AddExpressionCondition(documentsFilter);
            }

            var sort = inputKeys.GetString("sort", "");
            if (!string.IsNullOrWhiteSpace(sort))
            {
                BrowseSortOrder browseSortOrder = new BrowseSortOrder();
                // The format is a comma-separated list of a 1-based column position followed by
                // one direction letter. "3D,1A" sorts by columnsInfo[2] descending, then
                // columnsInfo[0] ascending, and "0A" is skipped because its index becomes -1.
                string[] sortArray = sort.Split(',');
                foreach (string colorder in sortArray)
                {
                    // Any letter other than "D" means ascending, and a non-numeric position makes
                    // Convert.ToInt32 throw.
                    string direction = colorder.Substring(colorder.Length - 1);
                    string orderString = colorder.Substring(0, colorder.Length - 1);
                    int order = Convert.ToInt32(orderString) - 1;
                    if (order < 0) continue;
                    string columnName = columnsInfo[order].ColumnName;
                    BrowseSortColumn browseSortColumn = new BrowseSortColumn(columnName, direction == "D" ? SortingDirection.Descending : SortingDirection.Ascending);
                    browseSortOrder.SortColumns.Add(browseSortColumn);
                }

                if (browseSortOrder.SortColumns.Count > 0)
                    browseRequest.SortOrder = browseSortOrder;
            }

            // The total row count feeds rows_count and last_page; the column info supplies the
            // header captions below.
            browseRequest.IncludeTotalRowCount = true;
            browseRequest.IncludeColumnInfo = true;
            ServiceGateProcessor processor = new ServiceGateProcessor();
            BrowseResponse browseResponse = browseRequest.Process(processor);
            // The browse result's main table is copied into a Datastore on the Sqlca connection,
            // named after that table.
            Datastore wrapper = new Datastore(browseResponse.Data.MainTable.TableName, DbConnectionType.Sqlca);
            using (DataTableReader reader = browseResponse.Data.MainTable.CreateDataReader())
            {
                wrapper.Load(reader, LoadOption.OverwriteChanges);
            }

            foreach (DataColumn column in wrapper.Columns)
            {
                // Columns are matched by name, so a column missing from the response's column info
                // keeps its default caption.
                int index = browseResponse.ColumnsInfo.IndexOf(column.ColumnName);
                if (index > -1)
                    column.Caption = browseResponse.ColumnsInfo[index].HeaderText;
            }

            outputKeys.Add("rows_count", browseResponse.TotalRowCount);
            outputKeys.Add("lower_bound", lowerBound);
            outputKeys.Add("upper_bound", upperBound);
            // For example, with bounds 101 to 150 and a total of 120, the last page has been
            // reached.
            outputKeys.Add("last_page", upperBound >= browseResponse.TotalRowCount);

            return wrapper;
        }

        /// <summary>
        /// Převede definici řádkového filtru z datastore do  Browse filtru
        /// </summary>
        /// <param name="filterDs">Data store</param>
        /// <param name="columnsInfo">Informace o sloupcích</param>
        /// <param name="withEquals"></param>
        /// <returns>Browse filtr</returns>
        static RowFilter GetRowFilter(Datastore filterDs, BrowseColumnInfoList columnsInfo, bool withEquals)
        {
            // Converts each datastore row into one browse RowFilterItem; the result can be empty.
            RowFilter browseRowFilter = new RowFilter();
            for (int ii = 0; ii < filterDs.RowCount(); ii++)
            {
                // A null value adds no condition for that row.
                if (!filterDs.IsNull(ii, "f_value"))
                {
                    var value = filterDs.GetItem<object>(ii, "f_value");
                    // "type" holds a .NET type name; an int, decimal or DateTime value is
                    // converted so the comparison uses that type, and any other type keeps the
                    // stored value.
                    var type = Type.GetType(filterDs.GetItemString(ii, "type"));
                    if (type == typeof(int)) value = Convert.ToInt32(value);
                    else if (type == typeof(decimal)) value = Convert.ToDecimal(value);
                    else if (type == typeof(DateTime)) value = Convert.ToDateTime(value);

                    // Rows whose f_operator is "Undefined" (or missing) get a default. That is
                    // Equal when withEquals is set or for non-string types, and StartsWith for
                    // strings when castecna_shoda_retezcu is "A".
                    string f_operator = "Equal";
                    if (filterDs.GetItemString(ii, "f_operator", "Undefined") == "Undefined")
                    {
                        if (withEquals)
                            f_operator = "Equal";
                        else if (type == typeof(string))
                        {
                            f_operator = Stores.WmsConfig.Current.castecna_shoda_retezcu == "A" ? "StartsWith" : "Equal";
                        }
                    }
                    else
                    {
                        f_operator = filterDs.GetItemString(ii, "f_operator", f_operator);
                    }

                    // Without withEquals the default chosen for a row is stored back into
                    // filterDs, so later readers of that datastore see the operator actually used.
                    if (!withEquals
                        && f_operator != filterDs.GetItemString(ii, "f_operator", "Undefined"))
                        filterDs.SetItem(ii, "f_operator", f_operator);

                    string columnName = filterDs.GetItemString(ii, "f_column", "");
                    if (string.IsNullOrEmpty(columnName))
                    {
                        // f_column wins; otherwise f_index, default 1, is used directly as an
                        // index into columnsInfo.
                        int columnIndex = filterDs.GetItemInt32(ii, "f_index", 1);
                        columnName = columnsInfo[columnIndex].ColumnName;
                    }

                    FilterCondition condition = null;
                    // An operator outside this list leaves condition null, and the row is dropped
                    // without error.
                    switch (f_operator)
                    {
                        case "StartsWith":
                            // The LIKE operators cast the value to string, so they expect a row
                            // whose type is string.
                            condition = new LikeCondition(LikeOperator.StartsWith, (string)value);
                            break;
                        case "DoesNotStartWith":
                            condition = new LikeCondition(LikeOperator.NotStartsWith, (string)value);
                            break;
                        case "Contains":
                            condition = new LikeCondition(LikeOperator.Contains, (string)value);
                            break;
                        case "DoesNotContain":
                            condition = new LikeCondition(LikeOperator.NotContains, (string)value);
                            break;
                        case "NotEqual":
                            condition = new CompareCondition(CompareOperator.NotEqual, value);
                            break;
                        case "Equal":
                            condition = new CompareCondition(CompareOperator.EqualTo, value);
                            break;
                        case "LessThan":
                            condition = new CompareCondition(CompareOperator.LessThan, value);
                            break;
                        case "LessThanOrEqual":
                            condition = new CompareCondition(CompareOperator.LessThanOrEqualTo, value);
                            break;
                        case "GreaterThan":
                            condition = new CompareCondition(CompareOperator.GreaterThan, value);
                            break;
                        case "GreaterThanOrEqual":
                            condition = new CompareCondition(CompareOperator.GreaterThanOrEqualTo, value);
                            break;
                    }

                    if (condition != null)
                    {
                        RowFilterItem filterItem = new RowFilterItem(columnName, condition);
                        browseRowFilter.FilterItems.Add(filterItem);
                    }
                }
            }

            return browseRowFilter;
        }

        /// <summary>
        /// Získání informací o sloupcích.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="template"></param>
        /// <returns></returns>
        private static BrowseColumnInfoList GetColumnsInfo(int folder, int template)
        {
            // Asks for rows 1 to 1 and adds the always-false condition 1=0, so the response
            // carries the template's column descriptions but no data rows.
            BrowseRequest browseRequest = new BrowseRequest(folder, new BrowseId(BrowseType.Template, template))
            {
                Bounds = new BrowseRetrievalBounds()
                {
                    LowerBound = 1, UpperBound = 1
                }
            };

            FilterDefinition filterDefinition = new FilterDefinition(Folders.GetClassNumber(folder));
            filterDefinition.AddExpressionCondition("1=0");
            Filter filter = new Filter()
            {
                Definition = filterDefinition
            };
            browseRequest.Filter = filter;
            browseRequest.IncludeTotalRowCount = false;
            browseRequest.IncludeColumnInfo = true;
            ServiceGateProcessor processor = new ServiceGateProcessor();
            BrowseResponse browseResponse = browseRequest.Process(processor);
            return browseResponse.ColumnsInfo;
        }

        /// <summary>
        /// Runs the named function in a Cowley instance and returns its OutputParams, with the
        /// Cowley's UserData handed back as outputKeys.
        /// </summary>
        protected static Datastore ResultDatastore(string function, object caller, string code, KeyValueList inpuKeys, Datastore rowFilter, StringArray documents, out KeyValueList outputKeys)
        {
            Datastore result = new Datastore();
            using (INrsCowley cowley = GetCowley(22264, function, 22163, true))
            {
                cowley.Initialize(new Int32Array(), caller);
                // A missing caller is reported with the code and the current stack trace.
                if (caller == null)
                    Message.Error("Caller is null for code: %0", code + "\r\n" + new StackTrace(true).ToString());

                // Every input key becomes a column of a one-row datastore typed after its value.
                // For example, {page: 2, sort: "2A"} gives an int column page = 2 and a string
                // column sort = "2A". A nullable value is typed by its underlying type, and a null
                // value gets an int column holding DBNull.
                Datastore params_ = new Datastore();
                params_.TableName = "params";
                params_.AddRow(params_.NewRow());
                foreach (string key in inpuKeys.GetKeys())
                {
                    Type type = typeof(int);
                    var val = inpuKeys[key];
                    if (val != null) type = Nullable.GetUnderlyingType(val.GetType()) ?? val.GetType(); else val = DBNull.Value;
                    params_.Columns.Add(key, type);
                    params_.SetItem(0, key, val);
                }

                cowley.UserData.Add("ds_params", params_);
                if (rowFilter != null)
                {
                    cowley.UserData.Add("ds_rowFilter", rowFilter);
                }

                if (documents != null)
                {
                    // One string column "subjekt", which is the column _BuildFilterOnSelect reads
                    // the document keys from.
                    Datastore docs = Datastore.CreateDatastore("subjekt,string");
                    foreach (var subject in documents)
                    {
                        var i = docs.AddRow(docs.NewRow());
                        docs.SetItem(i, 0, subject);
                    }

                    cowley.UserData.Add("ds_documents", docs);
                }

                // GetData reads "code" from Params row 0, so setting it here decides which select
                // runs.
                cowley.Params.SetItem(0, "code", code);
                cowley.ParamsOK = true;
                cowley.Run();

                // After Run, UserData also carries what GetData added: rows_count, lower_bound,
                // upper_bound, page_number and last_page.
                outputKeys = cowley.UserData;
                result = cowley.OutputParams;
            }

            return result;
        }

        public void GetData()
        {
            // Starting values from Params; parameters sent in the user data override them below.
            string code = base.Params.GetItemString(0, "code", string.Empty);
            int funkceWms = base.Params.GetItemInt32(0, "funkce_wms", 0);
            int sklad = base.Params.GetItemInt32(0, "sklad", 0);
            int user = base.Params.GetItemInt32(0, "userid", 0);

            // ServiceGate callers send the datastores as tables named params, documents and
            // rowFilter. Cowley callers, such as ResultDatastore, use the UserData keys with the
            // ds_ prefix.
            if (ServiceGateInputUserData != null)
            {
                List<Datastore> datastores = ServiceGateInputUserData.GetDatastores();
                if (datastores.Count > 0)
                {
                    foreach (var ds in datastores)
                    {
                        if (ds.TableName.Equals("params")) UserDataParams = ds;
                        if (ds.TableName.Equals("documents")) UserDataDocuments = ds;
                        if (ds.TableName.Equals("rowFilter")) RowFilter = ds;
                    }
                }
            }
            else
            {
                if (UserData.ContainsKey("ds_params")) UserDataParams = (Datastore)UserData.Get("ds_params");
                if (UserData.ContainsKey("ds_rowFilter")) RowFilter = (Datastore)UserData.Get("ds_rowFilter");
                if (UserData.ContainsKey("ds_documents")) UserDataDocuments = (Datastore)UserData.Get("ds_documents");
            }

            bool loadPages = false;
            int pageNumber = 0;
            if (UserDataParams != null)
            {
                if (UserDataParams.Columns.Contains("funkceWMS")) funkceWms = UserDataParams.GetItemInt32(0, "funkceWMS", 0);
                if (UserDataParams.Columns.Contains("sklad")) sklad = UserDataParams.GetItemInt32(0, "sklad", 0);
                if (UserDataParams.Columns.Contains("userid")) user = UserDataParams.GetItemInt32(0, "userid", 0);
                if (UserDataParams.Columns.Contains("funkceWMS")) funkceWms = UserDataParams.GetItemInt32(0, "funkceWMS", 0);
                if (UserDataParams.Columns.Contains("trida")) UserDataParamsTrida = UserDataParams.GetItemInt32(0, "trida", 0);
                // loadPages records whether paging was asked for at all, so page 0 still turns
                // paging on.
                if (loadPages = UserDataParams.Columns.Contains("page")) pageNumber = UserDataParams.GetItemInt32(0, "page", 0);
                foreach (DataColumn c in UserDataParams.Columns)
                {
                    // Every parameter column becomes a ":name" placeholder candidate for
                    // _ReplaceUserDataParameters.
                    _userDataParamList.Add(":" + c.ColumnName);
                }
            }

            string sql = code;
            // A code that already starts with "SELECT" (matched case-sensitively) runs as given;
            // anything else is resolved by GetSql for the function and warehouse.
            if (!code.StartsWith("SELECT"))
                sql = GetSql(code, funkceWms, sklad);

            // Handlers see the SQL before any placeholders are replaced, so they can still add
            // their own placeholders.
            _CallGetSelectEventHandler(code, funkceWms, ref sql, sklad, user);

            // Each GatWMS message code in the SQL is replaced by the message's text; a code with
            // no text stays as it is.
            sql = Regex.Replace(sql, @"GatWMS[0-9]{6}", m =>
            {
                string message = Message.GetMessage(m.ToString());
                return string.IsNullOrEmpty(message) ? m.ToString() : message;
            });

            // User data parameters are substituted before the fixed :sklad, :userid and
            // :funkceWMS. A parameter column with one of those names therefore uses its own value.
            _ReplaceUserDataParameters(ref sql);

            sql = sql.Replace(":sklad", Format.ToSql(sklad));
            sql = sql.Replace(":userid", Format.ToSql(user));
            sql = sql.Replace(":funkceWMS", Format.ToSql(funkceWms));

            int rowsPerPage = Stores.WmsConfig.Current.nactene_radky;
            // Paging inserts TOP into the first SELECT only when the text has no "TOP" anywhere.
            // Doing so limits the read to the rows up to and including the requested page.
            if (loadPages && !string.IsNullOrEmpty(sql) && !sql.Contains("TOP"))
            {
                // One row more than the page end is fetched. With 50 rows per page, page 2 reads
                // TOP 151: rows 100 to 149 form the page, and a 151st row shows that more data
                // follows.
                int maxRows = (pageNumber + 1) * rowsPerPage + 1;
                int selectVarEndPos = sql.IndexOf("SELECT", StringComparison.OrdinalIgnoreCase);
                // 6 is the length of "SELECT", so the insert position lands right after the
                // keyword.
                int selectEndPos = selectVarEndPos + 6;
                // TOP follows a DISTINCT of the first SELECT, in any letter case; a DISTINCT further
                // on belongs to an inner query.
                Match distinct = Regex.Match(sql.Substring(selectEndPos), @"^\s+DISTINCT\b", RegexOptions.IgnoreCase);
                if (distinct.Success)
                    selectEndPos += distinct.Length;

                sql = sql.Insert(selectEndPos, " TOP " + maxRows + " ");
            }

            Datastore sortedDs = null;

            Datastore.CreateDatastore("pom", sql);
            // Filtering and sorting are rewritten into the SQL only when there is a row filter, a
            // document list or a sort parameter.
            if (RowFilter != null || UserDataDocuments != null || (UserDataParams != null && UserDataParams.Columns.Contains("sort")))
            {
                // A single string condition with no operator is first tried as an exact match. If
                // exactly one row matches, that result is used as it is; otherwise the default
                // operator, possibly StartsWith, is applied.
                if (RowFilter != null
                    && RowFilter.RowCount() == 1
                    && RowFilter.Rows[0]["f_value"].GetType() == typeof(string)
                    && RowFilter.GetItemString(0, "f_operator", "Undefined") == "Undefined")
                {
                    var sqlUsingFilter = _BuildFilterOnSelect(sql, true);
                    Datastore testResult = SqlSelectSqlca.RetrieveDatastore(sqlUsingFilter, _sqlParametry.ToArray());

                    if (testResult.RowCount() == 1)
                        sortedDs = testResult;
                    else
                        sql = _BuildFilterOnSelect(sql, false);
                }
                else
                    sql = _BuildFilterOnSelect(sql, false);
            }

            // An empty SQL text gives an empty datastore rather than a query.
            if (sortedDs == null)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sortedDs = SqlSelectSqlca.RetrieveDatastore(sql, _sqlParametry.ToArray());
                }
                else
                    sortedDs = new Datastore();
            }

            MessageContainer messages = new MessageContainer();
            messages.Add("Code: %0", code);
            messages.Add("SQL: %0", sql);
            // Logs the code and the SQL with the function number as context.
            Message.InfoWithContext(22257, 0, funkceWms, messages);

            switch (code)
            {
                case "xml_params":
                    // For xml_params the message codes inside the returned parametry value are
                    // translated. Here every match is replaced by the message, even when that
                    // message is empty.
                    if (sortedDs.Rows.Count > 0
                        && !sortedDs.IsNull(0, "parametry"))
                        sortedDs.SetItem(0, "parametry", Regex.Replace(sortedDs.GetItemString(0, "parametry"), @"GatWMS[0-9]{6}",
                            m => Message.GetMessage(m.ToString())));
                    break;
            }

            WmsGlobals.EncodeDsColumnNames(ref sortedDs);

            string pageText = string.Empty;

            // Steps back while the requested page starts at or beyond the last row. For example,
            // 120 rows at 50 per page turn page 3 into page 2, and a result no bigger than one
            // page always ends on page 0.
            while (pageNumber > 0 && sortedDs.Rows.Count <= pageNumber * rowsPerPage)
                pageNumber--;

            // Without paging, or with a result of at most one page, pageNumber is 0 here, so
            // lowerBound is 0.
            int lowerBound = pageNumber * rowsPerPage;
            int upperBound = sortedDs.Rows.Count;
            if (loadPages && sortedDs.Rows.Count > rowsPerPage)
            {
                // Clone copies the structure without the rows; the loop then copies at most
                // rowsPerPage rows. It stops after the last row, so page 2 of 120 rows copies rows
                // 100 to 119.
                var outputPage = (Datastore)sortedDs.Clone();
                for (int ii = lowerBound; ii < lowerBound + rowsPerPage; ii++)
                {
                    outputPage.ImportRow(sortedDs.Rows[ii]);
                    if (ii >= sortedDs.Rows.Count - 1)
                        break;
                }

                upperBound = lowerBound + outputPage.Rows.Count;
                // pageText is 1-based, for example "101-120"; without paging it is just the row
                // count.
                pageText = ((lowerBound + 1) + "-" + upperBound);
                OutputParams = outputPage;
            }
            else
            {
                OutputParams = sortedDs;
                pageText = sortedDs.Rows.Count.ToString();
            }

            //outputKeys
            UserData.Add("rows_count", sortedDs.Rows.Count);
            // lower_bound is reported 1-based, while the local value stays 0-based for the copy
            // loop.
            UserData.Add("lower_bound", lowerBound + 1);
            UserData.Add("upper_bound", upperBound);
            UserData.Add("page_number", pageNumber);
            // With the TOP limit, a page followed by the extra fetched row reports false here and
            // gets "..." in the table name.
            UserData.Add("last_page", upperBound == sortedDs.Rows.Count);

            ((DataTable)OutputParams).TableName += ("#" + pageText);
            if (upperBound < sortedDs.Rows.Count) ((DataTable)OutputParams).TableName += "...";
        }

        /// <summary>
        /// Signature of GetSelectEvent handlers, which may replace the SQL through e.Sql.
        /// </summary>
        public delegate void GetSelectEventHandler(object sender, GetSelectEventHandlerArgs e);

        /// <summary>
        /// The SQL text of a code before it runs; a function extender may change Sql.
        /// </summary>
        public class GetSelectEventHandlerArgs : EventArgs
        {
            /// <summary>
            /// Captures the values GetData has resolved at the time of the call, including any
            /// overrides from the parameters.
            /// </summary>
            public GetSelectEventHandlerArgs(string code, int funkceWms, string sql, int sklad, int user, Datastore userDataParams)
            {
                Code = code;
                FunkceWms = funkceWms;
                Sql = sql;
                Sklad = sklad;
                User = user;
                UserDataParams = userDataParams;
            }

            public string Code { get; }
            public int FunkceWms { get; }
            /// <summary>
            /// A second name for FunkceWms, returning the same value.
            /// </summary>
            public int FunkceWMS => FunkceWms;
            /// <summary>
            /// The only settable property; its value after the handlers run becomes the SQL that
            /// GetData uses.
            /// </summary>
            public string Sql { get; set; }
            public int Sklad { get; }
            public int User { get; }
            public Datastore UserDataParams { get; }
        }

        /// <summary>
        /// Raised once per GetData call, before any parameter substitution.
        /// </summary>
        public event GetSelectEventHandler GetSelectEvent;

        /// <summary>
        /// Umožňuje ovlivnit text SQL dotazu
        /// </summary>
        /// <param name="code"></param>
        /// <param name="funkceWms"></param>
        /// <param name="sql"></param>
        /// <param name="sklad"></param>
        /// <param name="user"></param>
        void _CallGetSelectEventHandler(string code, int funkceWms, ref string sql, int sklad, int user)
        {
            // With no subscribers the SQL is left unchanged.
            if (GetSelectEvent != null)
            {
                GetSelectEventHandlerArgs args = new GetSelectEventHandlerArgs(code, funkceWms, sql, sklad, user, UserDataParams);
                // Handlers run in subscription order on the same args, so each one sees the
                // previous one's Sql.
                GetSelectEvent(this, args);
                sql = args.Sql;
            }
        }

        /// <summary>
        /// Returns the operator and value text that follows a column name. For example, StartsWith
        /// with abc gives " like " plus Format.ToSql("abc%"), and Contains gives "%abc%". A null
        /// Contains value leaves only "%".
        /// </summary>
        private static string GetFiltrCondition(string f_operator, object fValue)
        {
            switch (f_operator)
            {
                case "StartsWith":
                    return " like " + Format.ToSql(fValue != null ? fValue.ToString() + "%" : null);
                case "DoesNotStartWith":
                    return " not like " + Format.ToSql(fValue != null ? fValue.ToString() + "%" : null);
                case "Contains":
                    return " like " + Format.ToSql("%" + (fValue != null ? fValue.ToString() + "%" : null));
                case "DoesNotContain":
                    return " not like " + Format.ToSql("%" + (fValue != null ? fValue.ToString() + "%" : null));
                default:
                    // The comparison operators, and any unrecognised name, go through Operator,
                    // which falls back to "=".
                    return Operator(f_operator) + Format.ToSql(fValue);
            }
        }

        /// <summary>
        /// Maps a comparison name to its SQL symbol; "Equal" and any unrecognised name both give
        /// "=".
        /// </summary>
        static string Operator(string condition)
        {
            switch (condition)
            {
                case "NotEqual":
                    return "<>";
                case "LessThan":
                    return "<";
                case "LessThanOrEqual":
                    return "<=";
                case "GreaterThan":
                    return ">";
                case "GreaterThanOrEqual":
                    return ">=";
                default:
                    return "=";
            }
        }

        /// <summary>
        /// Rebuilds the select with a WHERE condition for the documents and row filter, plus an
        /// ORDER BY. Filter columns are addressed by position in the select list, and the
        /// withEquals rules are the same as in GetRowFilter.
        /// </summary>
        private string _BuildFilterOnSelect(string sql, bool withEquals)
        {
            SqlParser sqlParser = new SqlParser(sql);
            string sortExp = string.Empty;
            // A sort parameter uses the same "position plus A or D" format as the row filter sort
            // entries appended below.
            if (UserDataParams != null)
            {
                if (UserDataParams.Columns.Contains("sort"))
                    sortExp = UserDataParams.GetItemString(0, "sort");
            }

            int columnsCount = sqlParser.GetColumnsList(out StringArray sqlColumns);
            string[] makedColumnNames = new string[columnsCount];

            // The first column text also carries what follows SELECT. Comments, DISTINCT and a
            // leading TOP n (such as the paging TOP) are stripped so that only the column
            // expression or alias is left.
            for (int ii = 0; ii < sqlColumns.Count; ii++)
            {
                string scol = sqlColumns[ii];
                if (ii == 0)
                {
                    scol = Regex.Replace(scol, @"\/\*.*?\*\/", "");
                    scol = Regex.Replace(scol, @"\s+distinct\s+", " ", RegexOptions.IgnoreCase);
                    scol = Regex.Replace(scol, @"^\s*top\s+\d+", "", RegexOptions.IgnoreCase);
                }
                SqlParser.GetColumnAlias(ref scol);
                makedColumnNames[ii] = scol;
            }

            // Conditions collected here are joined with AND and added to the select's existing
            // filter.
            StringArray where = new StringArray();

            if (UserDataDocuments != null)
            {
                // The first select column is taken as the document key. The list is seeded with
                // "0" as in GetTemplateData, so the IN list is never empty.
                string docs = "0";
                foreach (DataRow row in UserDataDocuments.Rows)
                    docs += (docs.Length > 0 ? "," : "") + Format.ToSql(row["subjekt"]);

                // Without an include parameter the documents are kept; otherwise only "A" keeps
                // them and any other value excludes them.
                if (!ParametrExists("include") || UserDataParams.GetItemString(0, "include", "A") == "A")
                    where.Add(makedColumnNames[0] + " IN (" + docs + ")");
                else
                    where.Add(makedColumnNames[0] + " NOT IN (" + docs + ")");
            }

            if (RowFilter != null)
            {
                for (int ii = 0; ii < RowFilter.Rows.Count; ii++)
                {
                    // f_index here is a 0-based position in the select list, default 1, the second
                    // column.
                    int columnIndex = RowFilter.GetItemInt32(ii, "f_index", 1);

                    if (!RowFilter.IsNull(ii, "f_value"))
                    {
                        var value = RowFilter.GetItem<object>(ii, "f_value");
                        var type = Type.GetType(RowFilter.GetItemString(ii, "type"));
                        if (type == typeof(int)) value = Convert.ToInt32(value);
                        else if (type == typeof(decimal)) value = Convert.ToDecimal(value);
                        else if (type == typeof(DateTime)) value = Convert.ToDateTime(value);

                        string f_operator = "Equal";
                        if (RowFilter.GetItemString(ii, "f_operator", "Undefined") == "Undefined")
                        {
                            if (withEquals)
                                f_operator = "Equal";
                            else if (type == typeof(string))
                            {
                                f_operator = Stores.WmsConfig.Current.castecna_shoda_retezcu == "A" ? "StartsWith" : "Equal";
                            }
                        }
                        else
                        {
                            f_operator = RowFilter.GetItemString(ii, "f_operator", f_operator);
                        }

                        if (!withEquals && f_operator != RowFilter.GetItemString(ii, "f_operator", "Undefined"))
                            RowFilter.SetItem(ii, "f_operator", f_operator);

                        string columnName = makedColumnNames[columnIndex];
                        // Dates are compared by day as yyyy-MM-dd text, so the time of day is
                        // ignored; a null column compares as 1950-01-01.
                        if (type == typeof(DateTime))
                        {
                            DateTime? d = Convert.ToDateTime(value);
                            var sqlDateValue = Format.ToSql(d.Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
                                
                            where.Add(
                                $"convert(varchar(10),isnull({columnName},'1950.01.01'),120) {Operator(f_operator)} isnull({sqlDateValue},'1950-01-01')");
                        }
                        else if (type == typeof(string) && (f_operator == "StartsWith" || f_operator == "Equal"))
                        {
                            where.Add(columnName + " " + GetFiltrCondition(f_operator, value));
                        }
                        else
                        {
                            // Other conditions wrap the column in isnull with '' or 0. A null
                            // therefore compares as that default instead of making the comparison
                            // unknown and dropping the row.
                            string strDefValue = type == typeof(string) ? "''" : "0";
                            where.Add("isnull(" + columnName + "," + strDefValue + ") " + GetFiltrCondition(f_operator, value));
                        }
                    }

                    // A row's sort direction is appended as its 1-based position, for example
                    // f_index 2 with "D" adds "3D".
                    if (!RowFilter.IsNull(ii, "sort"))
                    {
                        int column = columnIndex + 1;
                        sortExp += (sortExp.Length > 0 ? "," : "") + column + RowFilter.GetItemString(ii, "sort");
                    }
                }
            }

            if (where.Length > 0)
                _ = sqlParser.SetFilter(" AND " + where.ToString(" AND "), 0, false);
            // The SQL is built before any sort is set, and the ORDER BY text from GetOrder is
            // appended afterwards.
            sql = sqlParser.BuildSql();
            if (!string.IsNullOrEmpty(sortExp))
                _ = sqlParser.SetSort(sortExp);

            string orderClause = sqlParser.GetOrder();
            // With no sort requested, the result is ordered by the second column ascending.
            if (string.IsNullOrEmpty(orderClause))
            {
                _ = sqlParser.SetSort("2A");
                orderClause = sqlParser.GetOrder();
            }

            sql += orderClause;
            return sql;
        }

        /// <summary>
        /// Replaces every ":name" placeholder for a parameter column with that parameter's value,
        /// after it has been passed through Format.ToSql.
        /// </summary>
        private void _ReplaceUserDataParameters(ref string sql)
        {
            foreach (var parameter in _userDataParamList)
                if (sql.Contains(parameter))
                {
                    string parCode = string.Empty;

                    if (parameter.StartsWith(":")) parCode = parameter.Remove(0, 1);

                    if (ParametrExists(parCode))
                    {
                        string s = Format.ToSql(UserDataParams.Rows[0][parCode]);
                        // The word-boundary match keeps ":sklad" from also replacing the start of
                        // a longer name such as ":sklad2".
                        sql = Regex.Replace(sql, parameter + @"\b", s);
                    }
                    else
                    {
                        // When the parameter itself is not usable, a positive wms_doklad supplies
                        // umisteni1, umisteni2 and prepravni_zarizeni from that record. Any other
                        // name is reported with error GatWMS022151.
                        if (ParametrExists("wms_doklad"))
                        {
                            var value = UserDataParams.GetItemInt32(0, "wms_doklad", 0);
                            if (value > 0)
                            {
                                if (parameter == ":umisteni1")
                                    sql = sql.Replace(parameter, Format.ToSql(SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, value, "umisteni_1")));
                                else if (parameter == ":umisteni2")
                                    sql = sql.Replace(parameter, Format.ToSql(SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, value, "umisteni_2")));
                                else if (parameter == ":prepravni_zarizeni")
                                    sql = sql.Replace(parameter, Format.ToSql(SqlSelect.GetAttributeInt32(RecordNumbersClassNumber, value, "prepravni_zarizeni")));
                                else
                                    Message.Error("GatWMS022151", parCode);
                            }
                            // With wms_doklad present the loop moves on even when its value is 0,
                            // so the placeholder is left unreplaced and no error is raised.
                            continue;
                        }
                        else
                            Message.Error("GatWMS022151", parCode);
                    }
                }
        }

        public int GetPodklad(int funkceWms)
        {
            // The parameter defaults to "0", and a non-numeric value makes Convert.ToInt32 throw.
            return Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "podklad", "0"));
        }

        /// <summary>
        /// The function takes documents from every folder of the class (parameter brat_celou_tridu), not only the default folder.
        /// </summary>
        protected bool BratCelouTridu(int funkceWms)
        {
            // As with brat_vsechny_sklady, only "A" switches this on.
            return WmsFunkceInst.GetParametr(funkceWms, "brat_celou_tridu", "N") == "A";
        }

        /// <summary>
        /// Relation of a shipment to the document items: 22432 for delivery notes (211), 22722 for the other documents.
        /// </summary>
        protected int VztahZasilkaPolozka(int trida)
        {
            return trida == 211 ? 22432 : 22722;
        }

        /// <summary>
        /// Applies the function's filter (parameter filtr) to the select of the class and folder.
        /// </summary>
        private void _FilterToSelect(int funkceWms, int trida, int poradac, ref string sql)
        {
            // Only a positive filter number is applied; 0 or a missing parameter leaves the SQL
            // untouched.
            int filtr = Convert.ToInt32(WmsFunkceInst.GetParametr(funkceWms, "filtr", "0"));
            if (filtr > 0)
                SqlParser.ApplyFiltersToSelect(ref sql, trida, poradac, new[] { new BigFilter(filtr) });
        }
    }
}
