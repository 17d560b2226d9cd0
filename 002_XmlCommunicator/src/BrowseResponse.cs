/*
 * Parses a BROWSE reply string into a DataTable plus the browse's header attributes and row-range
 * information. ReadXml first wraps the root in an XmlResult exposed as AuditLog. It then reads
 * only the first browse element: id, folder and class into BrowseInfo, rowsInfo into RowsInfo, and
 * columnsInfo into a name-keyed caption map. Last, it builds the table from the Datastore
 * definition and rows. The caption map has to exist before the columns are built so that visible
 * columns can take their header text. All lookups use GetElementsByTagName, so they match
 * descendants at any depth. A repeated call overwrites fields but keeps earlier values where the
 * new reply lacks an element or attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Globalization;

namespace XmlCommunicator
{
    public sealed class BrowseResponse
    {
       
        /// <summary>
        /// Stays null until a Datastore element has been read; Table hides this from callers.
        /// </summary>
        private DataTable _datatable;

        /// <summary>
        /// Null unless the reply had a rowsInfo element, so the rowsInfo property can return null.
        /// </summary>
        internal RowsInfo _rowsInfo;
   

        public DataTable Table
        {
            // While nothing has been parsed, each call makes a new empty table, so changes made to
            // it are not kept.
            get { if (_datatable == null) return new DataTable(); else return _datatable; }
           
        }

       

        private XmlResult _AUDITLOG;
        public XmlResult AuditLog { get { return _AUDITLOG; } }



        /// <summary>
        /// Created once and updated in place by ReadXml; attributes missing from a reply leave
        /// earlier or default values in place.
        /// </summary>
        private BrowseInfo _Browse = new BrowseInfo();
        public BrowseInfo Browse
        {
            get { return _Browse; }
        }


        public RowsInfo rowsInfo { get { return _rowsInfo; } }
    

        public void ReadXml(string xmlIn)
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops LoadXml from fetching external DTDs or entities that the reply
            // refers to.
            doc.XmlResolver = null;
            doc.LoadXml(xmlIn);
            // Built from the root before anything else, so AuditLog is set even when the reply has
            // no browse element.
            _AUDITLOG = new XmlResult(doc.DocumentElement);


            // Only the first match is used; any further browse elements are ignored.
            XmlNodeList browse = doc.DocumentElement.GetElementsByTagName("browse");
            if (browse.Count > 0)
            {

                XmlElement browseDom = (XmlElement)browse[0];

                if (browseDom.HasAttribute("id"))
                {
                    // An empty attribute leaves the field unchanged, while non-numeric text makes
                    // Convert.ToInt32 throw FormatException; folderId and classId follow the same
                    // rule.
                    if (!string.IsNullOrEmpty(browseDom.Attributes["id"].Value))
                        _Browse._ID = Convert.ToInt32(browseDom.Attributes["id"].Value);
                }

                if (browseDom.HasAttribute("folderId"))
                {
                    if (!string.IsNullOrEmpty(browseDom.Attributes["folderId"].Value))
                       _Browse._Folder = Convert.ToInt32( browseDom.Attributes["folderId"].Value);
                }
                if (browseDom.HasAttribute("classId"))
                {
                    if(!string.IsNullOrEmpty(browseDom.Attributes["classId"].Value)) 
                        _Browse._ClasssNumber = Convert.ToInt32(browseDom.Attributes["classId"].Value);
                }

                if(browseDom.HasAttribute("name")) {
                    _Browse._Name = browseDom.Attributes["name"].Value;
                }


                XmlNodeList rowsInfoNodeList = browseDom.GetElementsByTagName("rowsInfo");

                if(rowsInfoNodeList.Count > 0) {
                    _rowsInfo = new RowsInfo();
                    XmlElement rowsInfoElement  = (XmlElement)rowsInfoNodeList[0];
                   
                    // Without totalIndexCount, RowCount stays 0.
                    if(rowsInfoElement.HasAttribute("totalIndexCount"))
                        _rowsInfo._totalCount = Convert.ToInt32(rowsInfoElement.Attributes["totalIndexCount"].Value);
                    
                    XmlNodeList rowsInfoIncidence = rowsInfoElement.GetElementsByTagName("rowInfoIncidence");
                    if(rowsInfoIncidence.Count > 0) {
                        XmlNodeList ranges = ((XmlElement)rowsInfoIncidence[0]).GetElementsByTagName("ranges");
                        if (ranges.Count > 0) {
                            XmlNodeList rangeList = ((XmlElement)ranges[0]).GetElementsByTagName("range");
                            // Each range needs both lowerBound and upperBound; if either is
                            // missing, Attributes returns null and reading Value throws
                            // NullReferenceException.
                            foreach (XmlElement range in rangeList) {
                                BrowseRetrievalBounds bounds = new BrowseRetrievalBounds();
                                bounds.LowerBound = Convert.ToInt32(range.Attributes["lowerBound"].Value);
                                bounds.UpperBound = Convert.ToInt32(range.Attributes["upperBound"].Value);
                                _rowsInfo._Ranges.Add(bounds);
                            }
                        }
                    }

                }

                Dictionary<string, ColumnInfo> columnInfoDictionary = null;

                XmlNodeList columnsInfoNodeList = browseDom.GetElementsByTagName("columnsInfo");

                if(columnsInfoNodeList.Count > 0) {
                    columnInfoDictionary = new Dictionary<string, ColumnInfo>();
                    XmlNodeList columnList = ((XmlElement)columnsInfoNodeList[0]).GetElementsByTagName("column");
                    // Counts the columns so the first one can be handled differently.
                    int i = 0;
                    foreach(XmlElement column in columnList) {
                        string name  = column.Attributes["name"].Value;
                        ColumnInfo columnInfo = new ColumnInfo();
                        columnInfo.HeaderText = column.Attributes["headerText"].Value.Replace('_',' ');
                        // The first column counts as visible and its visible attribute is not even
                        // read, because of short-circuiting. Other columns need the exact text
                        // "true", so "True" counts as hidden. Underscores in header text become
                        // spaces.
                        columnInfo.Visible = (i==0 || column.Attributes["visible"].Value=="true");
                        // Dictionary.Add throws ArgumentException if two columns share a name.
                        columnInfoDictionary.Add(name,columnInfo); 
                        i++;
                    }
                }

                // Reuses the browse variable to hold the data elements.
                browse = browseDom.GetElementsByTagName("data");

                if(browse.Count > 0) {
                    XmlNodeList dataStore =  ((XmlElement)browse[0]).GetElementsByTagName("Datastore");
                    if (dataStore.Count > 0) {
                        XmlElement dataStoreElement = (XmlElement)dataStore[0];

                        string table_name = dataStoreElement.GetAttribute("TableName");

                        _datatable = new DataTable(table_name);

                        #region Generovani Datatable
                        // Build columns
                        XmlNodeList Definition = ((XmlElement)dataStore[0]).GetElementsByTagName("Definition");
                        if (Definition.Count > 0) {
                            XmlNodeList Columns = ((XmlElement)Definition[0]).GetElementsByTagName("Columns");
                            if (Columns.Count > 0) {
                                XmlNodeList columnList = ((XmlElement)Columns[0]).GetElementsByTagName("Column");
                                foreach (XmlElement column in columnList) {
                                    string columnName = column.GetAttribute("Name");
                                    string columnDataType = column.GetAttribute("DataType");
                                    // A Column without Name or DataType aborts parsing with
                                    // UnsuccessfulXmlDataException, leaving _datatable partly
                                    // built.
                                    if (!string.IsNullOrEmpty(columnName) && !string.IsNullOrEmpty(columnDataType)) {

                                        // XmlDataTypeNameInverse must turn the DataType text into
                                        // the Type the DataColumn constructor needs.
                                        DataColumn dataColumn = new DataColumn(columnName,XmlCommunicator.XmlDataTypeNameInverse( columnDataType  ));

                                        // A caption is set only for columns that columnsInfo lists
                                        // as visible; a null Caption makes DataColumn report its
                                        // ColumnName instead.
                                        if (columnInfoDictionary != null && columnInfoDictionary.ContainsKey(columnName) && columnInfoDictionary[columnName].Visible)
                                            dataColumn.Caption = columnInfoDictionary[columnName].HeaderText;
                                        else
                                            dataColumn.Caption = null;

                                        // Columns.Add throws DuplicateNameException on a repeated
                                        // name.
                                        _datatable.Columns.Add(dataColumn);
                                    } else throw new XmlCommunicator.UnsuccessfulXmlDataException("Chyba při zpracování výstupních parametrů XML zprávy.","Definice columnu neobsahuje název nebo datový typ.",null);
                                }

                            }
                        }

                        XmlNodeList DataRows = ((XmlElement)dataStore[0]).GetElementsByTagName("DataRows");
                        if (DataRows.Count > 0) {
                            XmlNodeList DataRowsList = ((XmlElement)DataRows[0]).GetElementsByTagName("DataRow");
                            foreach (XmlElement DataRow in DataRowsList) {
                                DataRow newRow = _datatable.NewRow();
                                
                                // A DataRow without attributes still adds a row, with every cell
                                // DBNull.
                                if (DataRow.HasAttributes) {
                                    foreach (DataColumn column in _datatable.Columns) {
                                        // Attributes are matched against the still-encoded column
                                        // names, which is why decoding waits until all rows are
                                        // loaded.
                                        if (DataRow.HasAttribute(column.ColumnName)) {
                                            string value = DataRow.Attributes[column.ColumnName].Value;
                                            // Empty values stay DBNull. Others are converted with
                                            // the invariant culture, so "3.5" in a Double column
                                            // gives 3.5 whatever the machine's decimal separator.
                                            if (!string.IsNullOrEmpty(value))
                                                newRow[column.ColumnName] = Convert.ChangeType(value, column.DataType,CultureInfo.InvariantCulture);
                                        }
                                    }

                                }
                                _datatable.Rows.Add(newRow);
                            }
                        }


                        // Names arrive XML-encoded; DecodeName turns "A_x0020_B" into "A B".
                        // Captions left null then follow the decoded name.
                        foreach(DataColumn column in _datatable.Columns) {
                            column.ColumnName = System.Xml.XmlConvert.DecodeName(column.ColumnName);
                        }
                        #endregion
                    }
                }
            }

        }






        /// <summary>
        /// Info obsahující  atributy elementu browse.
        /// </summary>
        public class BrowseInfo
        {
            /// <summary>
            /// ReadXml is the only code that sets these fields; each stays 0 or null when the reply
            /// lacked the matching attribute.
            /// </summary>
            internal int _ID;
            internal string _Name;
            internal int _Folder;
            internal int _ClasssNumber;

            public int ID
            {
                get { return _ID; }
            }
            public string Name
            {
                get { return _Name; }
            }
            public int Folder
            {
                get { return _Folder; }
            }

            public int ClassNumber
            {
                get { return _ClasssNumber; }
            }
        }

        /// <summary>
        /// Holds totalIndexCount and the ranges listed under rowInfoIncidence.
        /// </summary>
        public class RowsInfo
        {
            internal int _totalCount;
            public int RowCount
            {
                get { return _totalCount; }
            }
            /// <summary>
            /// Ranges returns this same list, not a copy, so callers can change it.
            /// </summary>
            internal List<BrowseRetrievalBounds> _Ranges = new List<BrowseRetrievalBounds>();
            public List<BrowseRetrievalBounds> Ranges
            {
                get { return _Ranges; }
            }

        }

        /// <summary>
        /// Per-column data from columnsInfo, used only to decide each DataColumn's caption.
        /// </summary>
        class ColumnInfo
        {
            public string HeaderText;
            public bool Visible;
        }
    }


}
