// Stands in for the ERP application server: the columns of a class's header table, as its database has them (namespace NorisHost, the stand-in's own API).
using System.Collections.Generic;
using System.Data;

namespace NorisHost
{
    public static partial class Database
    {
        /// <summary>
        /// Header columns a data file names for a class ("schema &lt;class&gt;" and a "columns" line):
        /// a new record's header has them, empty, as a new row of its table has.
        /// </summary>
        public static Dictionary<int, DataTable> Schemas { get; } = new Dictionary<int, DataTable>();
    }
}
