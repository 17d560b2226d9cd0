// Stands in for the ERP application server: the instance, form, browse, invoice, stock-card and payroll members that 009 calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorisHost;
using Noris.Srv;

namespace Noris.Srv
{
    /// <summary>The form an instance is shown in; the stand-in has none, so DataChanged is raised by the caller as the host's form would.</summary>
    public partial class InstanceForm
    {
        /// <summary>The form's data changed (loaded, saved, shown…).</summary>
        public void DataChanged(FormDataChangedSource source) => OnDataChanged(this, new FormDataChangedEventArgs { Source = source });
    }

    public partial class NrsInstance
    {
        /// <summary>The page of the instance's form (the stand-in shows none).</summary>
        public int PageId => 0;

        /// <summary>
        /// Shows the form as a dialog. The stand-in has no screen: the dialog is noted and answered from
        /// ModalWindows.Answers (0 the user saves the record, else closes it; closed when none is queued).
        /// </summary>
        public void OpenDialog()
        {
            if (ModalWindows.Dialog("form of class " + ClassNumber, 1) == 0) Update();
        }
    }

    public partial class ResetEntryEventArgs
    {
        /// <summary>Whether the entry was added or reset in place.</summary>
        public ResetEntryType Type { get; set; }
    }

    public partial class InstanceConfiguration
    {
        /// <summary>A relation (record number) of the configuration; 0 when not set.</summary>
        public int GetRelation(string columnName) => GetItem(columnName, 0);
    }

    public partial class Datastore
    {
        /// <summary>Removes the row.</summary>
        public void Remove(int row) => Rows.RemoveAt(row);
    }

    public static partial class DataRowExtensions
    {
        public static string GetItemString(this DataRow row, string columnName, string defaultValue) => Datastore.GetItem(row, columnName, defaultValue);
    }

    /// <summary>The host's forms; RetrieveForm reloads the data of an open form page (the stand-in notes it).</summary>
    public static partial class Windows
    {
        public static void RetrieveForm(int pageId) => Host.AddMessage("Form", "page " + pageId + " retrieved");
    }

    /// <summary>A row the user picked in a list box.</summary>
    public partial class ListBoxResult
    {
        public int RowId { get; set; }
    }

    public static partial class ModalWindows
    {
        /// <summary>The records the user picks in the next browses (a test or the runner queues them); none queued: the user picks nothing.</summary>
        public static Queue<Int32Array> Selections { get; } = new Queue<Int32Array>();

        /// <summary>Opens the browse for picking records; returns those picked.</summary>
        public static Int32Array OpenBrowse(Noris.Kernel.OpenBrowseData data)
        {
            Host.AddMessage("Browse", "class " + data.ClassNumber + " folder " + data.FolderNumber + " where " + string.Join(" AND ", data.BigFilter.Conditions));
            return Selections.Count > 0 ? Selections.Dequeue() : new Int32Array();
        }

        /// <summary>Opens the browse template of the class for picking records.</summary>
        public static Int32Array OpenBrowse(int classNumber, int templateNumber) => OpenBrowse(new Noris.Kernel.OpenBrowseData(classNumber, 0) { TemplateNumber = templateNumber });

        /// <summary>Shows the rows for picking; the answer (ModalWindows.Answers) is the index of the row picked, none queued picks nothing.</summary>
        public static List<ListBoxResult> ListBox(Noris.UI.ListBoxArgs args)
        {
            int row = Answer("ListBox " + args.WindowTitle, -1);
            List<ListBoxResult> result = new List<ListBoxResult>();
            if (row >= 0 && row < args.DataTable.Rows.Count)
                result.Add(new ListBoxResult { RowId = Datastore.GetItem(args.DataTable.Rows[row], args.ColumnNameId, 0) });
            return result;
        }
    }

    /// <summary>Rounding as the host's own code rounds: half away from zero.</summary>
    public static partial class Pb2c
    {
        public static decimal Round(decimal value, int decimals) => Math.Round(value, decimals, MidpointRounding.AwayFromZero);
    }
}

namespace Noris.Kernel
{
    public partial class OpenBrowseData
    {
        public OpenBrowseData() { }

        /// <summary>Whether several records may be picked.</summary>
        public bool MultiSelect { get; set; }
    }
}

namespace Noris.UI
{
    public enum LayoutFontStyle { Normal, Bold, Italic }

    /// <summary>A list box dialog over rows (ModalWindows.ListBox).</summary>
    public static partial class ListBox
    {
        public enum ElementContentType { ColumnValueWithName }

        public partial class TemplateElement
        {
            public string Name { get; set; }
            public int ColIndex { get; set; }
            public int RowIndex { get; set; }
            public ElementContentType ElementContent { get; set; }
            public int Width { get; set; }
            public LayoutFontStyle FontStyle { get; set; }
        }
    }

    public partial class ListBoxArgs
    {
        public string WindowTitle { get; set; }
        public int WindowWidth { get; set; }
        public int WindowHeight { get; set; }
        public bool RowFilterVisible { get; set; }
        public bool MultiRowSelectEnabled { get; set; }
        /// <summary>The column whose value identifies a picked row.</summary>
        public string ColumnNameId { get; set; }
        public DataTable DataTable { get; set; }
        public ListBox.TemplateElement[] TemplateElements { get; set; }
    }

    /// <summary>A form page opened as a dialog over a new record of the class.</summary>
    public partial class FormPageDP : IDisposable
    {
        public NrsInstance Instance { get; private set; }

        public static FormPageDP GetFormPageDP(int classNumber, int folderNumber, int recordNumber, int parentPageId)
        {
            NrsInstance inst = NrsInstance.GetInstance(classNumber, folderNumber);
            if (recordNumber > 0) inst.Retrieve(recordNumber);
            return new FormPageDP { Instance = inst };
        }

        public void Dispose() => Instance?.Dispose();
    }
}

namespace Noris.UI.DynamicPage_Data
{
    /// <summary>A data form on a dynamic page (a control showing a data store).</summary>
    public partial class DataForm : NrsDynPageControl
    {
        /// <summary>Whether rows may be selected.</summary>
        public bool EnableSelect { get; set; } = true;
    }
}

namespace Noris.Repo
{
    public static partial class Owner
    {
        /// <summary>The attribute that names the company a record belongs to.</summary>
        public const string AtrAlias_CompanyID = "company_id";

        public partial class Info
        {
            /// <summary>The company's tax registration record (its evidence_dic).</summary>
            public int TrnRecordNumber { get; set; }
        }

        /// <summary>What the data site knows of the company (an organization record).</summary>
        public static Info GetInfo(int companyId) => new Info { TrnRecordNumber = Noris.Srv.SqlSelect.GetAttributeInt32(Noris.Srv.SqlSelect.GetClassNumber(companyId), companyId, "evidence_dic") };
    }
}

namespace Noris.LCS.Warehouse
{
    public partial class WhdInst
    {
        /// <summary>How the record was last duplicated.</summary>
        public enum DuplicateWHType { Normal }

        public DuplicateWHType LastDuplicateType { get; set; }

        /// <summary>Derives the header's accounting dimensions from its warehouse; the stand-in notes it.</summary>
        public void SetMasterUcetniDim(bool overwrite) => Database.Changes.Add("accounting dimensions " + ClassNumber + ":" + RecordNumber + " from warehouse " + Master.GetItemInt32(0, "sklad", 0));
    }
}

namespace Noris.LCS.PrimaryVATDocument
{
    public partial class PvdInst
    {
        /// <summary>The VAT code of the rate (lcs.kod_dph); null for no rate or when none is found.</summary>
        public string GetVatCodeFromVatRate(decimal? rate) =>
            rate == null ? null : SqlSelect.GetString("select kod_dph from lcs.kod_dph where sazba_dph = @sazba_dph", new DbParameter("@sazba_dph", rate.Value));
    }
}

namespace Noris.LCS.Invoice
{
    /// <summary>A received invoice (class 46).</summary>
    public partial class InvoiceInInst : Noris.LCS.PrimaryVATDocument.PvdInst { }

    /// <summary>An issued invoice or advance (classes 70 and others).</summary>
    public partial class InvoiceOutInst : Noris.LCS.PrimaryVATDocument.PvdInst
    {
        /// <summary>Gives the (duplicated) invoice its variable symbol: its reference, set on save; the stand-in clears the copied one.</summary>
        public void RefreshMaster_variabilni_symbol() => Master.SetItem(0, "variabilni_symbol", null);
    }
}

namespace Noris.LCS.Base
{
    /// <summary>Currency values of a document header.</summary>
    public static partial class EuroGlobals
    {
        public static void SetDomesticCurrencyCode(Datastore master, string currencyCode) => master.SetItem(0, "kod_tuz_mena", currencyCode);

        /// <summary>The exchange-rate unit of the header's currency (lcs.kurzovni_listek); 1 when none is found.</summary>
        public static void SetExchangeRateUnit(Datastore master) =>
            master.SetItem(0, "jednotka_kursu", SqlSelect.GetInt32("select top 1 jednotka from lcs.kurzovni_listek where kod_meny = @kod_meny", 1, new DbParameter("@kod_meny", master.GetItemString(0, "kod_meny", null) ?? master.GetItemString(0, "kod_tuz_mena", null))));
    }
}

namespace Noris.LCS.Base.Stores
{
    /// <summary>What the host's cache knows of a stock card (class 343).</summary>
    public partial class PrimaryCardStoreInfo
    {
        public Noris.LCS.Interface.EEditStyles.EPrimaryCardType CardType { get; set; }
    }

    public static partial class PrimaryCardStore
    {
        /// <summary>The stock card's info from its typ_kmen_karta (U fastening material, S screws); null when the card is not stored.</summary>
        public static PrimaryCardStoreInfo GetInfo(int card)
        {
            if (Database.Load(343, card) == null) return null;
            string typ = SqlSelect.GetAttributeString(343, card, "typ_kmen_karta");
            return new PrimaryCardStoreInfo
            {
                CardType = typ == "U" ? Noris.LCS.Interface.EEditStyles.EPrimaryCardType.FasteningMaterialCard
                    : typ == "S" ? Noris.LCS.Interface.EEditStyles.EPrimaryCardType.SkrewCard
                    : Noris.LCS.Interface.EEditStyles.EPrimaryCardType.Other
            };
        }
    }
}

namespace Noris.LCS.HumanResources
{
    public static partial class Globals
    {
        /// <summary>The payroll period the data site works in (the host's setting; the stand-in's is this month unless set).</summary>
        public static DateTime PaymentPeriod { get; set; } = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    }
}

namespace Noris.Srv
{
    public partial class RegisterItemChangeEventArgs
    {
        public void AddItemNames(params string[] names) => ItemNames.AddRange(names);
    }

    public static partial class DataRowExtensions
    {
        /// <summary>The value as it was when the row was read or saved (Original), or its current value.
        /// An extension, so that a call with a default value of 0 still binds to Datastore.GetItem(row, column, defaultValue).</summary>
        public static T GetItem<T>(this Datastore ds, int row, string columnName, DataRowVersion version)
        {
            DataRow r = ds.Rows[row];
            if (!ds.Columns.Contains(columnName)) return default(T);
            return Datastore.ConvertTo(r.HasVersion(version) ? r[columnName, version] : DBNull.Value, default(T));
        }
    }

    public partial class SystemConfig
    {
        /// <summary>Whether the data site keeps several companies (the stand-in's keeps one unless set).</summary>
        public bool IsUnicompany { get; set; }
    }

    public partial class KeyValueList
    {
        public T GetValue<T>(string key, T defaultValue) => ContainsKey(key) && GetValue(key) is T value ? value : defaultValue;
    }

    public partial class Int32Array
    {
        public Int32Array(params int[] items) : base(items) { }
    }

    public partial class RelationsContainer
    {
        public void AddRelations(int relationNumber, System.Collections.Generic.IEnumerable<int> relatedRecords, RelationSide side, RelationHandlingFlags flags) => AddRelations(relationNumber, relatedRecords, side);

        /// <summary>The array form some callers use.</summary>
        public int GetRelations(int relationNumber, RelationSide side, ref int[] result)
        {
            int count = GetRelations(relationNumber, side, out Int32Array found);
            result = found.ToArray();
            return count;
        }
    }

    /// <summary>The audit result of a function run under the name some callers use (Noris.Kernel.Auditor.ResultType).</summary>
    public static partial class NrsAuditResult
    {
        public const Noris.Kernel.Auditor.ResultType Failed = Noris.Kernel.Auditor.ResultType.Failed;
    }

    public partial class NrsCowley
    {
        /// <summary>The controls of the function's dialog page.</summary>
        public Noris.UI.DynPageControls ChildControls { get; } = new Noris.UI.DynPageControls();
    }
}

namespace Noris.Srv
{
    public partial class DataContainer
    {
        /// <summary>
        /// Writes a value as the host's DataContainer does: into the instance's header or entries it
        /// raises the change events (an item's only when the instance registered it), elsewhere it writes only.
        /// A relation to record 0 is no relation: the column is emptied.
        /// </summary>
        private void Write(Datastore ds, int row, string columnName, object value, bool relation)
        {
            if (relation && (int?)value <= 0) value = null;
            if (_Instance == null || (ds != _Instance.Master && ds != _Instance.Entries)) ds.SetItem(row, columnName, value);
            else if (relation) _Instance.WriteRelation(ds, row, columnName, (int?)value);
            else _Instance.WriteItem(ds, row, columnName, value);
        }
    }

    public partial class NrsInstance
    {
        private readonly HashSet<string> _Writing = new HashSet<string>();

        /// <summary>Runs write with the events around it, unless the same cell is already being written (an event handler writing it again).</summary>
        private void Raise(Datastore ds, int row, string columnName, Action before, Action write, Action after)
        {
            string key = ds.TableName + ":" + row + ":" + columnName;
            if (!_Writing.Add(key)) { write(); return; }
            try { before(); write(); after(); }
            finally { _Writing.Remove(key); }
        }

        internal void WriteItem(Datastore ds, int row, string columnName, object value)
        {
            RegisterItemChangeEventArgs registered = new RegisterItemChangeEventArgs { ActualDs = ds };
            RegisterItemChange(registered);
            OnRegisterItemChange(registered);
            if (!registered.ItemNames.Contains(columnName, StringComparer.OrdinalIgnoreCase)) { ds.SetItem(row, columnName, value); return; }
            ItemChangedEventArgs e = new ItemChangedEventArgs { ActualDs = ds, ActualRow = row, ActualItem = columnName, NewValue = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), NewDbValue = value };
            Raise(ds, row, columnName, () => ItemChangedBefore(e), () => ds.SetItem(row, columnName, value), () => { ItemChangedAfter(e); ItemChangedAfterEvent?.Invoke(this, e); });
        }

        internal void WriteRelation(Datastore ds, int row, string columnName, int? recordNumber)
        {
            RelationChangedEventArgs e = new RelationChangedEventArgs
            {
                RelationData = new RelationDataInfo { RelationColumnName = columnName },
                ActualDs = ds,
                ActualRow = row,
                ActualDataRowNumber = row,
                InsertMode = (recordNumber ?? 0) > 0,
                NewValue = recordNumber ?? 0,
                OldValue = ds.GetItemInt32(row, columnName, 0),
                Reference = (recordNumber ?? 0) != 0 ? SqlSelect.GetReference(recordNumber.Value) : null,
                Name = (recordNumber ?? 0) != 0 ? SqlSelect.GetName(recordNumber.Value) : null
            };
            Raise(ds, row, columnName, () => { RelationChangedBefore(e); RelationChangedBeforeEvent?.Invoke(this, e); }, () => ds.SetItem(row, columnName, recordNumber),
                () => { RelationChangedAfter(e); RelationChangedAfterEvent?.Invoke(this, e); });
        }
    }
}

namespace Noris.Srv
{
    public partial class NrsInstance
    {
        /// <summary>The user clicked the button of an item of the form, as the host's form reports it.</summary>
        public void ClickItemButton(string item, Datastore ds, int row)
        {
            ItemButtonClickedEventArgs e = new ItemButtonClickedEventArgs { ActualItem = item, ActualDs = ds, ActualRow = row };
            ItemButtonClicked(e);
            OnItemButtonClicked(e);
        }
    }
}

namespace Noris.LCS.Invoice
{
    public partial class InvoiceInInst
    {
        /// <summary>As the host does, a line's picked goods bring their name and VAT code (the card's nazev_subjektu, kod_dph).</summary>
        protected override void RelationChangedAfter(RelationChangedEventArgs e)
        {
            if (e.ActualDs == Entries && e.RelationData.RelationColumnName == "zdroj" && e.InsertMode)
            {
                Entries.SetItem(e.ActualRow, "nazev", SqlSelect.GetName(e.NewValue, 343));
                Entries.SetItem(e.ActualRow, "kod_dph", SqlSelect.GetAttributeString(343, e.NewValue, "kod_dph"));
            }
        }
    }
}
