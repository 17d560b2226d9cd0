/*
 * Holds a one-row "params" table, or one with a custom name, whose columns are the parameters.
 * AddParameter replaces any column with the same name, types the new column from the value and
 * writes into row 0, creating the row on first use. The int constructors preload "funkceWMS" and
 * then "trida".
 */
using System;
using System.Collections.Generic;

using Base;

namespace WMS
{
    public class UserDataParams : Datastore
    {
        public UserDataParams()
            : base("params")
        {
        }

        public UserDataParams(string name) : base(name) {
        }

        /// <summary>
        /// Vytvoří a předplní tabulku parametrem pro funkci
        /// </summary>
        public UserDataParams(int funkceWMS) : this() {
            AddParameterFunkce( funkceWMS );
        }
        public void AddParameterFunkce(int funkceWMS) {
            AddParameter("funkceWMS", funkceWMS);
        }

        public bool ParametrFunkceExists() {
            return Columns.Contains("funkceWMS");
        }

        /// <summary>
        /// Zda ma nastaveny dany parametr
        /// </summary>
        public bool HasParametr(string name) {
            return Columns.Contains(name);
        }

        /// <summary>
        /// Vytvoří a předplní tabulku parametry pro funkci
        /// </summary>
        public UserDataParams( int funkceWMS, int trida ) : this(funkceWMS) {
            AddParameter( "trida", trida);
        }

        public bool ParametrExists(string name)
        {
            return Columns.Contains(name);
        }

        public void RemoveParametr(string name)
        {
            if (Columns.Contains(name))
                Columns.Remove(name);
        }
        public void AddParameter(string name, object value)
        {
            RemoveParametr(name);
            // A null value throws on GetType. Re-adding a name drops the old column, so the column
            // type follows the latest value.
            AddColumn(name, value.GetType());
            // Row 0 is shared by every parameter, so later adds fill the same row.
            int rowPos = Rows.Count < 1 ? NewRowGetIndex() : 0;
            SetItem(rowPos, name, value);
        }
        public void AddParameter(KeyValuePair<string, object> parameter)
        {
            AddParameter(parameter.Key, parameter.Value);
        }
    }
}
