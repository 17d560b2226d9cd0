// Stands in for the ERP application server: its parser of SELECT statements that adds filters and sort orders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Noris.Srv
{
    /// <summary>
    /// Splits a SELECT statement at its top level (outside brackets and quotes) into the column list,
    /// the FROM part, the WHERE condition, the rest (GROUP BY, HAVING) and ORDER BY, so that conditions
    /// and a sort order can be added and the statement built again.
    /// </summary>
    public partial class SqlParser
    {
        string _Head = "select";
        string _Columns = "";
        string _From = "";
        string _Where = "";
        string _Rest = "";
        string _Order = "";

        public int ClassNumber { get; }
        public int FolderNumber { get; }

        public SqlParser(string sql) : this(sql, 0, 0) { }

        public SqlParser(string sql, int classNumber, int folderNumber) : this(sql, classNumber, folderNumber, 0) { }

        public SqlParser(string sql, int classNumber, int folderNumber, int poradac)
        {
            ClassNumber = classNumber;
            FolderNumber = folderNumber != 0 ? folderNumber : poradac;
            _Parse(sql ?? "");
        }

        /// <summary>Positions of the top-level keywords of the statement.</summary>
        static List<(string Keyword, int Index)> _TopLevelKeywords(string sql)
        {
            var found = new List<(string, int)>();
            int depth = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') { i = sql.IndexOf('\'', i + 1); if (i < 0) break; continue; }
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0 && (i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_' || sql[i - 1] == '.')))
                {
                    foreach (string keyword in new[] { "select", "from", "where", "group by", "having", "order by" })
                    {
                        Match m = new Regex("^" + keyword.Replace(" ", @"\s+") + @"\b", RegexOptions.IgnoreCase).Match(sql.Substring(i));
                        if (m.Success) { found.Add((keyword, i)); i += m.Length - 1; break; }
                    }
                }
            }
            return found;
        }

        void _Parse(string sql)
        {
            var keywords = _TopLevelKeywords(sql);
            string Part(string keyword)
            {
                int k = keywords.FindIndex(p => p.Keyword == keyword);
                if (k < 0) return "";
                int start = keywords[k].Index + Regex.Match(sql.Substring(keywords[k].Index), @"^\w+(\s+by)?", RegexOptions.IgnoreCase).Length;
                int end = k + 1 < keywords.Count ? keywords[k + 1].Index : sql.Length;
                return sql.Substring(start, end - start).Trim();
            }
            _Columns = Part("select");
            _From = Part("from");
            _Where = Part("where");
            _Rest = (keywords.Any(p => p.Keyword == "group by") ? "group by " + Part("group by") : "") + (keywords.Any(p => p.Keyword == "having") ? " having " + Part("having") : "");
            _Order = Part("order by");
        }

        /// <summary>Splits text at its top-level commas.</summary>
        static List<string> _SplitTopLevel(string text)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\'') { i = text.IndexOf('\'', i + 1); if (i < 0) break; continue; }
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == ',' && depth == 0) { parts.Add(text.Substring(start, i - start).Trim()); start = i + 1; }
            }
            if (text.Trim().Length > 0) parts.Add(text.Substring(start).Trim());
            return parts;
        }

        public int GetColumnsList(out StringArray columns)
        {
            columns = new StringArray();
            columns.AddRange(_SplitTopLevel(_Columns));
            return columns.Count;
        }

        /// <summary>Takes the alias off a column of the list: the column keeps its expression, the alias is returned as written (a quoted alias with its quotes, as F22115's row filter names '_zdroj').</summary>
        public static string GetColumnAlias(ref string column)
        {
            Match m = Regex.Match(column, @"^(?<expr>.*?)\s+(as\s+)?(?<alias>'[^']*'|""[^""]*""|\[[^\]]*\]|\w+)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success && !Regex.IsMatch(m.Groups["expr"].Value.Trim(), @"^(distinct|top\s+\d+)$|[=<>]$", RegexOptions.IgnoreCase) && _SplitTopLevel(m.Groups["expr"].Value).Count == 1
                && m.Groups["expr"].Value.Count(c => c == '(') == m.Groups["expr"].Value.Count(c => c == ')'))
            {
                column = m.Groups["expr"].Value.Trim();
                return m.Groups["alias"].Value;
            }
            Match name = Regex.Match(column.Trim(), @"(\w+)$");
            return name.Success ? name.Groups[1].Value : column.Trim();
        }

        /// <summary>Adds a condition to the WHERE part; a filter starting with AND/OR is joined as it stands.</summary>
        public int SetFilter(string filter) => SetFilter(filter, 0, false);

        public int SetFilter(string filter, int position, bool replace)
        {
            if (string.IsNullOrWhiteSpace(filter)) return 0;
            string condition = filter.Trim();
            Match join = Regex.Match(condition, @"^(and|or)\s+", RegexOptions.IgnoreCase);
            if (replace || _Where.Length == 0)
                _Where = join.Success ? condition.Substring(join.Length) : condition;
            else
                _Where = "(" + _Where + ") " + (join.Success ? condition : "and " + condition);
            return 1;
        }

        /// <summary>
        /// Sets the sort order from "column number + A/D" items separated by commas ("2A,1D"); an
        /// item that is no such pair is taken as an ORDER BY expression.
        /// </summary>
        public int SetSort(string sort)
        {
            if (string.IsNullOrWhiteSpace(sort)) return 0;
            var items = new List<string>();
            foreach (string item in sort.Split(','))
            {
                Match m = Regex.Match(item.Trim(), @"^(\d+)([AD])$", RegexOptions.IgnoreCase);
                items.Add(m.Success ? m.Groups[1].Value + (m.Groups[2].Value.ToUpperInvariant() == "D" ? " desc" : "") : item.Trim());
            }
            _Order = string.Join(", ", items);
            return items.Count;
        }

        /// <summary>The ORDER BY clause, led by a space: BuildSql leaves it out and the callers append it.</summary>
        public string GetOrder() => _Order.Length > 0 ? " order by " + _Order : "";

        /// <summary>Drops the period condition; the stand-in keeps no periods.</summary>
        public void ClearPeriod() { }

        /// <summary>The statement with its conditions, without its ORDER BY (GetOrder gives that).</summary>
        public string BuildSql()
        {
            var sql = new StringBuilder(_Head + " " + _Columns);
            if (_From.Length > 0) sql.Append(" from " + _From);
            if (_Where.Length > 0) sql.Append(" where " + _Where);
            if (_Rest.Length > 0) sql.Append(" " + _Rest.Trim());
            return sql.ToString();
        }

        /// <summary>Adds the conditions of the filters (BigFilter) to the statement.</summary>
        public static void ApplyFiltersToSelect(ref string sql, int classNumber, int folderNumber, BigFilter[] filters)
        {
            var parser = new SqlParser(sql, classNumber, folderNumber);
            foreach (var filter in filters ?? new BigFilter[0])
                foreach (string condition in filter.Conditions)
                    parser.SetFilter(condition);
            sql = parser.BuildSql() + parser.GetOrder();
        }
    }
}
