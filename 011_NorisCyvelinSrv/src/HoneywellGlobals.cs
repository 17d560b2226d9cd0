using System.Collections.Generic;
using System.Linq;
using System.Net;
using Noris.Srv;

namespace Noris.Cyvelin.Srv
{
    public static partial class Globals
    {
        /// <summary>The text with the characters HTML gives a meaning to written as entities, to be put into an HTML page.</summary>
        public static string Htmlize(string text) => WebUtility.HtmlEncode(text ?? "");

        /// <summary>Runs a stored procedure, each parameter passed under its own name.</summary>
        public static int ExecuteNonQuerySqlProcedure(string procedure, List<DbParameter> parameters)
        {
            string sql = "EXEC " + procedure + " " + string.Join(", ", parameters.Select(p => p.Name + " = " + p.Name));
            return SqlSelect.ExecuteNonQuery(sql, parameters.ToArray());
        }

        /// <summary>Whether the organisation lies in another country than the own organisation (lcs.organizace_vlastni).</summary>
        public static bool IsForeignSubject(int organizace) =>
            SqlSelect.GetInt32("select count(*) from lcs.organizace o join lcs.organizace_vlastni v on v.zeme <> o.zeme where o.cislo_subjektu = @organizace", new DbParameter("@organizace", organizace)) > 0;

        /// <summary>Switches off the commands that create, duplicate or delete records in the window's menu.</summary>
        public static void DisableMenu(Noris.UI.Window.WindowParamsEventArgs e) => DisableMenuItems(e, DenyMenu.NewAndDuplicate.Concat(DenyMenu.Delete).ToArray());
    }
}
