/*
 * Writes the sort part of a browse request. SortOrder wraps its SortColumn list in
 * sortOrder/sortColumns elements and writes nothing when the list is empty. Each SortColumn writes
 * its column name and direction.
 */
using System.Collections.Generic;
using System.Xml;

namespace XmlCommunicator
{
    public  class SortOrder
    {
        private List<SortColumn> _SortColumns = new List<SortColumn>();

        public List<SortColumn> BrowseSortColumns
        {
            get { return _SortColumns; }
            // Must not be set to null, because writeXML reads Count without a check.
            set { _SortColumns = value; }
        }



        internal
        void writeXML(XmlWriter w) {
            if (_SortColumns.Count > 0) {
                w.WriteStartElement("sortOrder");
                w.WriteStartElement("sortColumns");
                foreach (SortColumn item in _SortColumns) {
                    item.WriteXML(w);
                }
                w.WriteFullEndElement();
                w.WriteFullEndElement();
            }            
        }
    }

    public  class SortColumn
    {
        private string _ColName;

        internal int _ColumnIndex = -1;

        internal SortDirection _sort;


        public SortColumn()
        {
        }

        /// <summary>
        /// ColumnIndex stays -1 with this constructor.
        /// </summary>
        public SortColumn(string columnName, SortDirection sort)
        {
           _ColName = columnName;
           _sort = sort;
        }


        public string ColumnName
        {
            get { return _ColName; }
            set { _ColName = value; }
        }
        public int ColumnIndex
        {
            get { return _ColumnIndex; }
            set { _ColumnIndex = value; }
        }

        public SortDirection Sort
        {
            get { return _sort; }
            set { _sort = value; }
        }
        
        internal
        void WriteXML(XmlWriter w) {
            w.WriteStartElement("sortColumn");
            w.WriteAttributeString("columnName", _ColName);
            // Any direction other than Ascending is written as "desc".
            w.WriteAttributeString("direction", ((_sort == SortDirection.Ascending) ? "asc":"desc"  )    );
            w.WriteEndElement();
        }

    }
}
