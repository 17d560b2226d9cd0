// Stands in for the ERP application server: more of its record instance (Noris.Srv.NrsInstance) — new records, folders, dynamic relations, changes, save with user data.
using System;
using System.Data;
using System.Linq;
using NorisHost;

namespace Noris.Srv
{
    public enum OpenForType { New, Edit }

    public partial class UpdateEventArgs
    {
        /// <summary>The user data handed to Update(KeyValueList); empty for a plain Update.</summary>
        public KeyValueList UserData { get; } = NrsInstance.TakeUpdateUserData();
    }

    public partial interface INrsInstance
    {
        bool HasChanges { get; }
        void Reset();
        void SetFolder(int folderNumber);
        void Update(KeyValueList userData);
        int NewEntry();
    }

    public partial class DataContainer
    {
        /// <summary>The dynamic relations of the instance: number, side, entry row (-1 for the header) and related record.</summary>
        internal Datastore Relations { get; } = Datastore.CreateDatastore("cislo_vztahu,int,strana,string,radek,int,cislo_vztaz_subjektu,int");

        private void DeleteRelations(Func<DataRow, bool> match)
        {
            foreach (DataRow row in Relations.Rows.Cast<DataRow>().Where(match).ToList())
                Relations.Rows.Remove(row);
        }

        public void DeleteDynamicRelations(int relationNumber, RelationSide side) =>
            DeleteRelations(r => (int)r["cislo_vztahu"] == relationNumber && (string)r["strana"] == side.ToString() && (int)r["radek"] == -1);

        public void AddDynamicRelation(int relationNumber, int recordNumber, RelationSide side) =>
            Relations.Rows.Add(relationNumber, side.ToString(), -1, recordNumber);

        public void DeleteDynamicEntryRelations(int relationNumber, int row) =>
            DeleteRelations(r => (int)r["cislo_vztahu"] == relationNumber && (int)r["radek"] == row);

        public void AddDynamicEntryRelation(int relationNumber, int recordNumber, int row) =>
            Relations.Rows.Add(relationNumber, RelationSide.Left.ToString(), row, recordNumber);
    }

    public partial class NrsInstance
    {
        [ThreadStatic] private static KeyValueList _UpdateUserData;

        internal static KeyValueList TakeUpdateUserData()
        {
            KeyValueList userData = _UpdateUserData ?? new KeyValueList(true);
            _UpdateUserData = null;
            return userData;
        }

        /// <summary>The header's dynamic relations as the form shows them.</summary>
        public Datastore MasterRelations => DataContainer.Relations;

        /// <summary>Whether the instance is shown in a form (the stand-in has no forms).</summary>
        public bool IsForm => false;

        private OpenForType _OpenFor = OpenForType.New;

        /// <summary>
        /// As the host does, a retrieved or saved record's values count as unchanged from then on
        /// (Datastore.IsModified), and the record is open for Edit.
        /// </summary>
        public NrsInstance()
        {
            RetrieveAfterEvent += (sender, e) => Accept();
            UpdateAfterEvent += (sender, e) => Accept();
            DuplicateAfterEvent += (sender, e) => _OpenFor = OpenForType.New;
        }

        private void Accept()
        {
            Master.AcceptChanges();
            Entries.AcceptChanges();
            _OpenFor = OpenForType.Edit;
        }

        /// <summary>New until the record is retrieved or saved, then Edit; a duplicate is New.</summary>
        public OpenForType OpenFor => _OpenFor;

        /// <summary>Whether a header value changed since the record was retrieved or saved (or was set on a new record).</summary>
        public bool HasChanges => Master.Columns.Cast<DataColumn>().Any(c => Master.IsModified(0, c.ColumnName));

        public void SetFolder(int folderNumber) => FolderNumber = folderNumber;

        /// <summary>Empties the instance for a new record of its class and folder.</summary>
        public void Reset()
        {
            RecordNumber = 0;
            _OpenFor = OpenForType.New;
            Master = NewStore("master");
            Entries = NewStore("entries");
            MasterRelations.Clear();
        }

        /// <summary>Saves with user data that the update events read from UpdateEventArgs.UserData.</summary>
        public void Update(KeyValueList userData)
        {
            _UpdateUserData = userData;
            Update();
        }

        /// <summary>Adds an entry row numbered after the last one (cislo_radky); returns its index.</summary>
        public int NewEntry()
        {
            int number = Entries.Columns.Contains("cislo_radky") && Entries.Rows.Count > 0 ? Entries.AsEnumerable().Max(r => Datastore.GetItem(r, "cislo_radky", 0)) : 0;
            int row = Entries.InsertRow();
            Entries.SetItem(row, "cislo_radky", number + 1);
            return row;
        }
    }

    public partial class Datastore
    {
        /// <summary>Whether the value changed since the row was loaded (accepted); a row never accepted counts each value set.</summary>
        public bool IsModified(int row, string columnName)
        {
            DataRow r = Rows[row];
            if (!Columns.Contains(columnName)) return false;
            if (!r.HasVersion(DataRowVersion.Original)) return r[columnName] != DBNull.Value;
            return !Equals(r[columnName, DataRowVersion.Original], r[columnName]);
        }

        /// <summary>Row index of the first row matching the filter expression, or -1.</summary>
        public int FindRow(string expression) => Find(expression, 0, Rows.Count - 1);
    }
}
