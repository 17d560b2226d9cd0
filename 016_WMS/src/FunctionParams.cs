/*
 * Loads a function's configuration. The xml_params row for the function number gives the standard
 * function, and its parametry XML is read into a DataSet, of which the first row is kept. Typed
 * getters read columns from that row through Datastore and return the given default when a value
 * is not available. GetRelationValue combines three related columns into one DataRecord.
 */
using System;
using System.Data;
using XmlCommunicator;
using System.IO;
using System.Xml;

namespace WMS
{
    public class FunctionParams
    {
        #region PROPERTIES - Params
        private WMSFunkce _StandardniFunkce;
        public WMSFunkce StandardniWMSfunkce
        {
            get { return _StandardniFunkce; }
        }
        #endregion

        #region PUBLIC METHODS
        public Boolean Exists(string name)
        {
            // Returns false when no parameter row was loaded, as well as when the column is
            // absent.
            return _Params != null && _Params.Table.Columns.Contains(name);
        }

        public String GetStringValue(string name, string def)
        {
            return Base.Datastore.GetItemString(_Params, name, def);
        }

        public Int32 GetInt32Value(string name, Int32 def)
        {
            return Base.Datastore.GetItemInt32(_Params, name, def);
        }

        public DateTime GetDateTimeValue(string name, DateTime def)
        {
            return Base.Datastore.GetItemDateTime(_Params, name, def);
        }


        #endregion

        private DataRow _Params = null;
        #region KONSTRUKTOR
        public FunctionParams(Int32 funkce)
        {
            Retrieve ret = new Retrieve("xml_params");
            ret.AddParameter("funkceWMS", funkce);
            DataTable tab = ret.RetrieveDT();
            // With no rows, _Params stays null and the standard function keeps its default value.
            if (tab.Rows.Count > 0)
            {
                _StandardniFunkce = (WMSFunkce)Convert.ToInt32(tab.Rows[0]["standardni_funkce"]);
                string xml = tab.Rows[0]["parametry"].ToString();
                if (!String.IsNullOrEmpty(xml))
                {
                    System.Data.DataSet ds = new System.Data.DataSet();
                    XmlTextReader reader = new XmlTextReader(new StringReader(xml));
                    // With XmlResolver set to null, the reader resolves no external resources
                    // while the XML is read.
                    reader.XmlResolver = null;
                    ds.ReadXml(reader);
                    // Only the first row of the first table is kept. XML that produces no table or
                    // no rows throws here, out of the constructor.
                    _Params = ds.Tables[0].Rows[0];
                }
            }
            else
                _Params = null;

        }
        #endregion

        /// <summary>
        /// Reads the column directly, with no default, so it needs a loaded row that has that
        /// column.
        /// </summary>
        public object Value(string colName)
        {
            return _Params[colName];
        }

        /// <summary>
        /// Vrací relaci parametru
        /// </summary>
        /// <param name="name">Název relacnho parametru, tj parametr = reference parametru+nazev parametru</param>
        public DataRecord GetRelationValue(string name)
        {
            // Reads name, name_refer and name_nazev, with defaults -1, empty and empty. For
            // example, "sklad" reads sklad, sklad_refer and sklad_nazev.
            return new DataRecord() { Subjekt = Base.Datastore.GetItemInt32(_Params, name, -1), Reference = Base.Datastore.GetItemString(_Params, name + "_refer", String.Empty), Nazev = Base.Datastore.GetItemString(_Params, name + "_nazev", String.Empty) } ;
        }
    }
}
