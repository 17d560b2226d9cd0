// Stands in for the ERP application server: the general server members the WMS plug-ins (012) call.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Srv
{
    public delegate void DsGroupEventHandler(DsGroupVisitor.DsGroupEventArgs e);

    /// <summary>
    /// Walks the rows of a datastore sorted by the group columns and then the sort columns, and
    /// calls the handler once for each run of rows with equal group values.
    /// </summary>
    public partial class DsGroupVisitor
    {
        public partial class DsGroupEventArgs : EventArgs
        {
            public DataView View { get; internal set; }
            /// <summary>First and last (inclusive) index of the group in View.</summary>
            public int StartGroup { get; internal set; }
            public int EndGroup { get; internal set; }
            public KeyValueList UserData { get; internal set; }
        }

        readonly DataTable _Data;
        readonly DsGroupEventHandler _Handler;
        readonly string[] _GroupColumns;
        readonly string[] _SortColumns;
        readonly KeyValueList _UserData;

        public DsGroupVisitor(DataTable data, DsGroupEventHandler handler, string groupColumns, string sortColumns) : this(data, handler, groupColumns, sortColumns, null) { }

        public DsGroupVisitor(DataTable data, DsGroupEventHandler handler, string groupColumns, string sortColumns, KeyValueList userData)
        {
            _Data = data;
            _Handler = handler;
            _GroupColumns = _Split(groupColumns);
            _SortColumns = _Split(sortColumns);
            _UserData = userData ?? new KeyValueList();
        }

        static string[] _Split(string columns) => (columns ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();

        public void Grouping()
        {
            // No rows, no groups (an empty result need not name its columns).
            if (_Data.Rows.Count == 0) return;
            DataView view = new DataView(_Data) { Sort = string.Join(",", _GroupColumns.Concat(_SortColumns)) };
            int start = 0;
            for (int i = 1; i <= view.Count; i++)
            {
                if (i < view.Count && _GroupColumns.All(c => Equals(view[i][c], view[start][c]))) continue;
                _Handler(new DsGroupEventArgs { View = view, StartGroup = start, EndGroup = i - 1, UserData = _UserData });
                start = i;
            }
        }
    }

    /// <summary>Named arguments handed to a print template.</summary>
    [Serializable]
    public partial class ArgumentList : List<Argument> { }

    /// <summary>An argument of a print template: name, type ("number", "string") and value.</summary>
    [Serializable]
    public partial class Argument
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public object Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class FwProgramAttribute : Attribute { }

    public partial class PrintRecordArgs : EventArgs { }

    /// <summary>A class's printing of one record; names the column that counts the prints.</summary>
    public abstract partial class NrsPrintRecordFeature
    {
        public abstract string GetPrintNumberName(PrintRecordArgs pra);
    }

    public partial class NrsInstance
    {
        protected virtual void ResetBefore(ResetEventArgs e) { }
        protected virtual void UpdateAfterAccept(UpdateEventArgs e) { }
        protected virtual void DeleteAfterAccept(DeleteEventArgs e) { }
        protected virtual void RelationChangedBefore(RelationChangedEventArgs e) { }
        protected virtual string GenerateReference() => null;
    }

    public partial class NrsCowley
    {
        protected virtual void ItemDoubleClicked(ItemDoubleClickedEventArgs e) { }
        protected virtual void ItemChangedBefore(ItemChangedEventArgs e) { }
    }
}

namespace Noris.Srv
{
    /// <summary>The classes the instance types serve.</summary>
    public static partial class NrsClass
    {
        /// <summary>The class number the instance type is registered for (registration file); 0 when none.</summary>
        public static int GetClassNumber(Type instanceType) => NorisHost.Host.GetClassNumber(instanceType);
    }

    /// <summary>The yes/no values of flag attributes.</summary>
    public static partial class Flag
    {
        public const string YES = "A";
        public const string NO = "N";
    }

    /// <summary>Named relation numbers (the number is in the name).</summary>
    public static partial class RELATION_SERVICEINFO
    {
        public const int SI23008_WMS_Podkladova_objednavka = 23008;
        public const int SI23585_WMS_expedice = 23585;
        public const int SI23616_WMS_Inventurni_nalezy = 23616;
    }

    /// <summary>Which volume of a class's folders (the stand-in has one).</summary>
    public enum DbVolumeType { Normal, Archive, All }

    public enum ServiceInfoNumbers { SI24572_Plocha_dovychystani = 24572, SI24878_primarni_obaly_objednavka = 24878 }
}

namespace Noris.LCS.PrimaryVATDocument
{
    /// <summary>The entry columns of a primary VAT document.</summary>
    public static partial class PvdEntry
    {
        public static partial class Columns
        {
            public const string ObjectNumber = "cislo_objektu";
            public const string Source = "zdroj";
            public const string StatusDokladu = "status_dokladu";
            public const string Stav = "stav";
        }
    }
}

namespace Noris.LCS.Warehouse
{
    /// <summary>The entry columns of a warehouse document.</summary>
    public static partial class WhdEntry
    {
        public static partial class Columns
        {
            public const string Pocet = "pocet";
        }
    }
}

namespace Noris.LCS.Base.Tables
{
    /// <summary>The warehouse class.</summary>
    public static partial class cSklad { public const int ClassNumber = 151; }
}

namespace Noris.LCS.Admin
{
    public static partial class Globals
    {
        private static readonly Dictionary<int, List<(string Language, string Transformation)>> _Translations = new Dictionary<int, List<(string, string)>>();

        /// <summary>Registers a language a print template is translated to, with its transformation (the host keeps them in its repository).</summary>
        public static void RegisterTemplateTranslation(int templateNumber, string language, string transformation)
        {
            if (!_Translations.TryGetValue(templateNumber, out var list)) _Translations[templateNumber] = list = new List<(string, string)>();
            list.Add((language, transformation));
        }

        /// <summary>The languages the template is translated to, with their transformations in the same order.</summary>
        public static Noris.Srv.StringArray GetTemplateTranslateLanguages(int templateNumber, out Noris.Srv.StringArray transformations)
        {
            _Translations.TryGetValue(templateNumber, out var list);
            list = list ?? new List<(string, string)>();
            transformations = new Noris.Srv.StringArray(list.Select(t => t.Transformation));
            return new Noris.Srv.StringArray(list.Select(t => t.Language));
        }
    }
}

namespace Noris.Srv
{
    /// <summary>The server's configuration (the stand-in's: UTF-8 mail).</summary>
    public partial class SystemConfig
    {
        public static SystemConfig CurrentInfo { get; } = new SystemConfig();

        public System.Text.Encoding EmailEncoding { get; set; } = System.Text.Encoding.UTF8;
    }

    /// <summary>
    /// The server's mail. No mail server is to be had here: the client points at the host the
    /// NORISHOST_SMTP setting names (this machine by default), and SendMail keeps each message in Outbox
    /// and notes it as a message instead of sending it.
    /// </summary>
    public static partial class MailingSupport
    {
        public static List<System.Net.Mail.MailMessage> Outbox { get; } = new List<System.Net.Mail.MailMessage>();

        public static System.Net.Mail.SmtpClient GetSmtpClient() => new System.Net.Mail.SmtpClient(Environment.GetEnvironmentVariable("NORISHOST_SMTP") ?? "localhost");

        public static void SendMail(System.Net.Mail.SmtpClient client, System.Net.Mail.MailMessage message, bool async)
        {
            Outbox.Add(message);
            NorisHost.Host.AddMessage("Mail", message.To + ": " + message.Subject);
        }
    }
}

namespace Noris.Srv
{
    public partial class NrsArray<T>
    {
        /// <summary>The items, each between quote marks (none when empty), separated by the separator.</summary>
        public string ToString(string separator, string quote) =>
            string.Join(separator, this.Select(item => quote + Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture) + quote));
    }
}

namespace Noris.LCS
{
    /// <summary>The host's conversion services.</summary>
    public static partial class Services
    {
        /// <summary>The number the text holds, read in the user's culture (or invariantly); zero when it holds none.</summary>
        public static decimal ConvertToDecimal(string text)
        {
            if (decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out decimal value)) return value;
            return decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0m;
        }
    }
}

namespace Noris.Srv
{
    /// <summary>The class numbers of the host's tables, by their names.</summary>
    public enum NazvyTabulek
    {
        /// <summary>Print templates (class 20, as the plug-ins read a template's attributes).</summary>
        TiskoveSestavy = 20
    }
}

namespace Noris.UI.DataForm
{
    /// <summary>The browse templates of the repository: the select statement each one runs.</summary>
    public static partial class Browse
    {
        private static readonly Dictionary<int, string> _Selects = new Dictionary<int, string>();

        /// <summary>Registers a template's select statement (the host builds it from the template in its repository).</summary>
        public static void Register(int templateNumber, string select) => _Selects[templateNumber] = select;

        /// <summary>The select statement of the template; a template not in the repository raises NrsException.</summary>
        public static string CreateSqlSelect(int templateNumber)
        {
            if (!_Selects.TryGetValue(templateNumber, out string select))
                throw new Noris.Srv.NrsException("Template " + templateNumber + " is not in the repository.");
            return select;
        }
    }
}
