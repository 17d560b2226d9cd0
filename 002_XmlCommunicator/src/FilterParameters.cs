/*
 * Builds the optional filter parts of a browse request. RowFilter writes a rowFilter/items wrapper
 * around its items. Each RowFilterItem writes an item holding a column name and its condition.
 * BigFilter writes a FILTER element carrying a filter id and a folder id. Nothing is written for
 * an empty item list, and items whose condition or value is null are skipped.
 */
using System.Collections.Generic;
using System.Xml;

namespace XmlCommunicator
{
    public class RowFilter
    {
        private List<RowFilterItem> _RowFilterItems = new List<RowFilterItem>();

        public List<RowFilterItem> RowFilterItems
        {
            get { return _RowFilterItems; }
            // Must not be set to null, because WriteRowFilterItems reads Count without a check.
            set { _RowFilterItems = value; }
        }

            internal
        void WriteRowFilterItems( XmlWriter w)
        {

            // If every item turns out to be skipped, an empty items element is still written
            // inside rowFilter.
            if (_RowFilterItems.Count > 0)
            {
                w.WriteStartElement("rowFilter");
                w.WriteStartElement("items");
                foreach (RowFilterItem item in _RowFilterItems)
                {
                    item.WriteRowFilterItem(w);
                }
                // Closes items and then rowFilter with explicit end tags.
                w.WriteFullEndElement();
                w.WriteFullEndElement();
            }
        }

    }


    public class RowFilterItem
    {
        private string _ColumnName;

        private FilterCondition _condition;

        public RowFilterItem() { }
        public RowFilterItem(string ColumnName, FilterCondition condition)
        {
            _ColumnName = ColumnName;
            _condition = condition;
        }

        public string ColumnName
        {
            get { return _ColumnName; }
            set { _ColumnName = value; }
        }

        public FilterCondition Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

            internal
        void WriteRowFilterItem(XmlWriter wr)
        {
            
            // An item whose condition or condition value is null writes nothing, not even an empty
            // item element.
            if(_condition != null && _condition.FilterValue != null) {
                wr.WriteStartElement("item");
                wr.WriteStartElement("column");
                wr.WriteAttributeString("name", _ColumnName);
                wr.WriteEndElement();
                _condition.WriteRowFilterItem(wr);
                wr.WriteFullEndElement();//Close item
            } 
            
        }
    }
    public class BigFilter
    {
        /// <summary>
        /// Written as 0 unless FolderID is set.
        /// </summary>
        private int _FolderID = 0;

        private int _FilterID;

        public int FilterID
        {
            get { return _FilterID; }
            set { _FilterID = value; }
        }

        public int FolderID
        {
            get { return _FolderID; }
            set { _FolderID = value; }
        }

        public BigFilter()
        {
        }

        /// <summary>
        /// Vytvoří BigFilter instanci s indexem.
        /// </summary>
        public BigFilter(int filterID)
        {
            // FolderID stays 0 with this constructor.
            _FilterID = filterID;
        }

        internal void writeFilter(XmlWriter w)
        {
            w.WriteStartElement("FILTER");
            w.WriteAttributeString("FILTERID", _FilterID.ToString());
            w.WriteAttributeString("FOLDERID", _FolderID.ToString());
            w.WriteEndElement();
        }
    }
}
