// Stands in for the ERP application server: the forms of the SQL reads, relation reads and browse filters that 009 calls.
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Srv
{
    public static partial class SqlSelect
    {
        /// <summary>The first column of every returned row; returns their count.</summary>
        public static int GetInt32Array(string sql, IEnumerable<DbParameter> parameters, out Int32Array result)
        {
            result = new Int32Array();
            return GetInt32Array(sql, ref result, parameters?.ToArray());
        }

        /// <summary>The first column of every returned row; returns their count.</summary>
        public static int GetStringArray(string sql, IEnumerable<DbParameter> parameters, out StringArray result)
        {
            result = new StringArray(RetrieveDatastore(sql, parameters).AsEnumerable().Select(r => Datastore.ConvertTo<string>(r[0], null)));
            return result.Count;
        }

        public static NrsArray<T> GetValues<T>(string sql, params DbParameter[] parameters) => GetValues<T>(sql, (IEnumerable<DbParameter>)parameters);

        /// <summary>The first column of the first row, or the type's default when there is none.</summary>
        public static T GetValue<T>(string sql, params DbParameter[] parameters) => GetValue(sql, default(T), parameters);

        /// <summary>The ref form some callers use (same as the out form).</summary>
        public static void GetRefName<T>(int recordNumber, ref T reference, ref T name) where T : class
        {
            GetRefName(recordNumber, out string r, out string n);
            reference = (T)(object)r;
            name = (T)(object)n;
        }

        /// <summary>The records related to any of the records.</summary>
        public static int GetRecordsForRelation(int relationNumber, Int32Array records, RelationSide side, out Int32Array result)
        {
            result = new Int32Array();
            foreach (int record in records)
            {
                GetRecordsForRelation(relationNumber, record, side, out Int32Array one);
                result.AddRange(one);
            }
            return result.Count;
        }

        /// <summary>The array form some callers use.</summary>
        public static int GetRecordsForRelation<T>(int relationNumber, int record, RelationSide side, out T[] result)
        {
            int count = GetRecordsForRelation(relationNumber, record, side, out Int32Array found);
            result = found.Cast<T>().ToArray();
            return count;
        }

        /// <summary>The form with the host's Czech parameter names.</summary>
        public static T GetAttribute<T>(int CisloTridy, int Cislo, string NazevAtributu) => GetAttribute<T>(CisloTridy, (long)Cislo, NazevAtributu);

        public static T GetAttribute<T>(int classNumber, long recordNumber, string attribute, T defaultValue) => GetAttribute(classNumber, recordNumber, attribute, false, defaultValue);

        /// <summary>The header attributes (comma-separated) of a stored record as one row.</summary>
        public static DataRow GetAttributes(int classNumber, long recordNumber, string attributes) => GetAttributes(classNumber, recordNumber, attributes, Noris.Repo.Classes.AttributeTypes.All);
    }

    public partial class BigFilter
    {
        /// <summary>Adds "column operator value" over the relation to the group (the argument order of some callers).</summary>
        public int AddFilterRelation(int group, string op, object value, string column, int relationNumber) => AddFilterRelation(group, relationNumber, column, op, value);

        /// <summary>Adds "column operator value" to the group; the data type and the other texts do not change the condition.</summary>
        public int AddFilterAttribute(int group, string op, object value, string alias, string column, DataTypesEnum dataType, string format) => AddFilterAttribute(group, column, op, value);
    }
}
