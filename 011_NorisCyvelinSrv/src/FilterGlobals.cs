/*
 * Checks one record against a stored filter: builds a count over the class's tables, lets the
 * filter add its conditions, then limits the count to the record's key.
 */
using Noris.Srv;

namespace Noris.Cyvelin.Srv
{
    public static partial class Globals
    {
        /// <summary>Whether the record of the class meets the conditions of the stored filter.</summary>
        public static bool RecordMeetsFilterConditions(int classNumber, int recordNumber, int filterNumber)
        {
            string fromClause = GetClassFromClause(classNumber, out string masterTable, out string primaryKey);
            SqlParser parser = new SqlParser("SELECT count(*) FROM " + fromClause, classNumber, -1, SqlSelect.GetFolderNumber(recordNumber));
            parser.ClearPeriod();
            BigFilter filter = new BigFilter(filterNumber);
            filter.Parenthesize();
            filter.Apply(parser);
            string sql = parser.BuildSql();
            // Joins the key test with " and " when the filter already wrote a WHERE, else opens
            // one; the count is positive only when the record passes.
            sql += (sql.IndexOf("WHERE") >= 0 ? " and " : " WHERE ") + masterTable + "." + primaryKey + " = @record";
            return SqlSelect.GetInt32(sql, new DbParameter("record", recordNumber)) > 0;
        }
    }
}
