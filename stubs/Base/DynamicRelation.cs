// Stands in for the client framework library Base: the records linked to a document through one dynamic relation.
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;

namespace Base
{
    /// <summary>Record numbers of one relation, each once, with their reference texts.</summary>
    public class DynamicRelation : List<SqlInt32>
    {
        private readonly Dictionary<int, string> _References = new Dictionary<int, string>();

        public void AddRelation(int subject, string reference)
        {
            if (!Contains(subject)) Add(subject);
            _References[subject] = reference;
        }

        /// <summary>Takes the record from the column and its reference from column + "_refer"; empty values are skipped.</summary>
        public void AddRelation(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column)) return;
            string refer = row.Table.Columns.Contains(column + "_refer") ? row[column + "_refer"].ToString() : string.Empty;
            AddRelation(System.Convert.ToInt32(row[column]), refer);
        }

        public void AddRelations(IEnumerable<SqlInt32> subjects)
        {
            foreach (SqlInt32 s in subjects)
                if (!s.IsNull && !Contains(s)) Add(s);
        }

        public string Reference(SqlInt32 subject)
        {
            string r;
            return !subject.IsNull && _References.TryGetValue(subject.Value, out r) ? r : string.Empty;
        }
    }
}
