// Stands in for the ERP application server: the mail, format, datastore, form and instance event members that 005 calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Noris.UI
{
    /// <summary>A font colour of form cells, by its name; it reads as that name where a name is asked for.</summary>
    public partial class NrsFontColor
    {
        public const string Black = "black";
        public const string Yellow = "yellow";

        private readonly string _Name;

        private NrsFontColor(string name) { _Name = name; }

        public static implicit operator NrsFontColor(string name) => new NrsFontColor(name);
        public static implicit operator string(NrsFontColor color) => color?._Name;
    }
}

namespace Noris.Srv
{
    public enum MailRecipientType { To, Cc, Bcc, Recepient = To }

    /// <summary>A recipient of a mail: name, address and whether To, Cc or Bcc.</summary>
    public partial class MailRecipient
    {
        public MailRecipient() { }

        public MailRecipient(string name, string address, MailRecipientType type)
        {
            Name = name; Address = address; Type = type;
        }

        public string Name { get; set; }
        public string Address { get; set; }
        public MailRecipientType Type { get; set; }

        /// <summary>The recipient as a mail header writes it: "Name <address>", or the address alone when there is no name.</summary>
        public string GetNameAndAddress() => string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";
    }

    public enum NrsFormatType { Date, DateOnly, DateTime, Time }

    public static partial class Format
    {
        /// <summary>The date as the user's culture writes it.</summary>
        public static string DateTimeToString(DateTime value, NrsFormatType type)
        {
            switch (type)
            {
                case NrsFormatType.Date:
                case NrsFormatType.DateOnly: return value.ToString("d", CultureInfo.CurrentCulture);
                case NrsFormatType.Time: return value.ToString("t", CultureInfo.CurrentCulture);
                default: return value.ToString("g", CultureInfo.CurrentCulture);
            }
        }

        /// <summary>The number in the format "L10;D2;Z1;T0": D decimal places, T1 thousands separated, L the width it is padded to on the left.</summary>
        public static string NumberToString(decimal value, string format)
        {
            int Part(char key, int defaultValue)
            {
                Match m = Regex.Match(format ?? "", key + @"(\d+)");
                return m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : defaultValue;
            }
            string text = value.ToString((Part('T', 0) == 1 ? "N" : "F") + Part('D', 2), CultureInfo.CurrentCulture);
            return text.PadLeft(Part('L', 0));
        }
    }

    public partial class DbParameter
    {
        public DbParameter(string name, DbType type, int size) : this(name, null) { SqlType = type.ToString(); }
    }

    public partial class RegisterItemChangeEventArgs
    {
        public void AddItemName(string name) => ItemNames.Add(name);
    }

    public partial class Datastore
    {
        /// <summary>The rows deleted since the last AcceptChanges, with their original values.</summary>
        public Datastore Deleted
        {
            get
            {
                Datastore deleted = (Datastore)Clone();
                foreach (DataRow row in Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Deleted))
                    deleted.Rows.Add(Columns.Cast<DataColumn>().Select(c => row[c, DataRowVersion.Original]).ToArray());
                return deleted;
            }
        }

        /// <summary>Sends the kept statement with the values for its parameters, in order.</summary>
        public int Retrieve(params object[] values)
        {
            if (_SqlParameters != null)
                for (int i = 0; i < values.Length && i < _SqlParameters.Length; i++)
                    _SqlParameters[i].Value = values[i];
            return Retrieve();
        }
    }

    public static partial class DbParameterExtensions
    {
        public static T GetItem<T>(this DataRow row, string columnName, T defaultValue) => Datastore.GetItem<T>(row, columnName, defaultValue);
    }

    public partial class DatastoreForm
    {
        public void CellProtect(int row, string columns, bool protect) => Set(Protected, columns, protect);
        public void CellInvisible(int row, string columns, bool invisible) => Set(Invisible, columns, invisible);
        /// <summary>Shows the data again (the stand-in has no screen).</summary>
        public void Refresh() { }
    }

    public partial class CowleyProgress
    {
        public void DoProgress(string text) => DoProgress(Position, text);
    }

    public static partial class gCache
    {
        /// <summary>The server's folder of pictures the menus show.</summary>
        public static string PicSchemaPath => "pic";
        /// <summary>The server's root folder, with its Download folder: NorisHost in this machine's temp folder.</summary>
        public static string PhysicalPath
        {
            get
            {
                string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "NorisHost");
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(path, "Download"));
                return path;
            }
        }
    }

    public delegate void ResetEventHandler(object sender, ResetEventArgs e);

    public partial class NrsInstance
    {
        /// <summary>Raised after a new record has been reset to its defaults.</summary>
        public event ResetEventHandler ResetAfterEvent;
        /// <summary>Raised after a save has been accepted (committed).</summary>
        public event UpdateEventHandler UpdateAfterAcceptEvent;
    }
}

namespace Noris.Srv
{
    public partial class Datastore
    {
        /// <summary>Writes the value into the row and accepts it, so the row does not count as changed.</summary>
        public static void SetItemAcceptChanges(DataRow row, string columnName, object value) => DataRowExtensions.SetItemAcceptChanges(row, columnName, value);
    }

    public partial class RelationChangedEventArgs
    {
        /// <summary>The records chosen in the relation's lookup.</summary>
        public Int32Array SelectedRecords { get; set; } = new Int32Array();
    }

    public partial class NrsInstance
    {
        /// <summary>Raised before a relation's value changes on the form.</summary>
        public event RelationChangedEventHandler RelationChangedBeforeEvent;
    }
}

namespace Noris.Srv
{
    public partial class NrsArray<T>
    {
        /// <summary>The items separated by commas (as a select's IN list takes them).</summary>
        public override string ToString() => ToString(",");
    }
}
