/*
 * Holds a one-row "arguments" table in which each argument is its own column. AddArguments
 * replaces any column with the same name and writes the value into row 0, creating that row on the
 * first add.
 */
using System;
using System.Collections.Generic;

using Base;

namespace WMS
{
    public class UserDataArguments : Datastore
    {
        #region "Methods"
        public UserDataArguments()
            : base("arguments")
        {
        }

        public bool ArgumentsExists(string name)
        {
            return Columns.Contains(name);
        }

        public void RemoveArguments(string name)
        {
            if (Columns.Contains(name))
                Columns.Remove(name);
        }

        public void AddArguments(string name, object value)
        {
            RemoveArguments(name);
            // The column type comes from the value's runtime type, so a null value throws here.
            AddColumn(name, value.GetType());
            int rowPos = Rows.Count < 1 ? NewRowGetIndex() : 0;
            SetItem(rowPos, name, value);
        }
        public void AddArguments(KeyValuePair<string, object> parameter)
        {
            AddArguments(parameter.Key, parameter.Value);
        }
        #endregion
    }
}
