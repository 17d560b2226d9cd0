// Stands in for the ERP application server: its record instance (Noris.Srv.NrsInstance, INrsInstance), its dynamic relations, and instance and form events.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NorisHost;

namespace Noris.Srv
{
    [Serializable] public partial class UpdateEventArgs : EventArgs { public bool IsNew { get; internal set; } }
    /// <summary>A handler before the delete may cancel it; UserData is what Delete(KeyValueList) was given.</summary>
    [Serializable]
    public partial class DeleteEventArgs : EventArgs
    {
        public KeyValueList UserData { get; set; } = new KeyValueList(true);
        public bool Canceled { get; set; }
    }
    [Serializable] public partial class RetrieveEventArgs : EventArgs { }
    [Serializable] public partial class ResetEventArgs : EventArgs { public KeyValueList UserData { get; } = new KeyValueList(true); }

    /// <summary>Raised after a record was copied; SourceRecordNumber is the record copied from.</summary>
    [Serializable]
    public partial class DuplicateEventArgs : EventArgs
    {
        public int SourceRecordNumber { get; internal set; }
        public KeyValueList UserData { get; internal set; } = new KeyValueList(true);
    }

    /// <summary>A new record made through a relation from another record (SourceDataHandler).</summary>
    public partial class RelationNewEventArgs : EventArgs
    {
        public int RelationNumber { get; set; }
        public INrsInstance SourceDataHandler { get; set; }
        public Datastore Master => SourceDataHandler?.Master;
    }

    public partial class ItemDoubleClickedEventArgs : EventArgs
    {
        public string ActualItem { get; set; }
        public int Row { get; set; }
        public Datastore ActualDs { get; set; }
        public int ActualRow { get => Row; set => Row = value; }
    }

    public delegate void UpdateEventHandler(object sender, UpdateEventArgs e);
    public delegate void DeleteEventHandler(object sender, DeleteEventArgs e);
    public delegate void RetrieveEventHandler(object sender, RetrieveEventArgs e);
    public delegate void DuplicateEventHandler(object sender, DuplicateEventArgs e);

    /// <summary>What the host gives of an instance.</summary>
    public partial interface INrsInstance : IDisposable
    {
        int ClassNumber { get; }
        int FolderNumber { get; }
        int RecordNumber { get; }
        string Reference { get; set; }
        string Name { get; set; }
        Datastore Master { get; }
        Datastore Entries { get; }
        DataContainer DataContainer { get; }
        Noris.Repo.ClassInfo ClassInfo { get; }
        InstanceConfiguration Configuration { get; }
        void Retrieve(int recordNumber);
        void Retrieve();
        void Update();
        void Delete();
        void Duplicate(int recordNumber);
    }

    /// <summary>Writes into the data stores of an instance.</summary>
    public partial class DataContainer
    {
        private readonly NrsInstance _Instance;

        internal DataContainer(NrsInstance instance) { _Instance = instance; }

        public void SetItem(Datastore ds, int row, string columnName, object value) => Write(ds, row, columnName, value, false);

        /// <summary>A relation column holds the record number of the related record.</summary>
        public void SetRelation(Datastore ds, int row, string columnName, int? recordNumber) => Write(ds, row, columnName, recordNumber, true);

        /// <summary>As SetRelation, with the folder of the related record (the column holds the record number only).</summary>
        public void SetRelation(Datastore ds, int row, string columnName, int? recordNumber, int folderNumber) => ds.SetItem(row, columnName, recordNumber);
    }

    /// <summary>The configuration record of the instance's folder (NorisHost.Database.SetConfiguration).</summary>
    public partial class InstanceConfiguration
    {
        private readonly KeyValueList _Values;

        internal InstanceConfiguration(KeyValueList values) { _Values = values; }

        public T GetItem<T>(string columnName) => _Values.Get(columnName, default(T));
        public T GetItem<T>(string columnName, T defaultValue) => _Values.Get(columnName, defaultValue);
        public void SetItem<T>(string columnName, T value) => _Values.Set(columnName, value);
    }

    /// <summary>
    /// One record of a class: Master holds its one header row, Entries its item rows. The
    /// stand-in keeps records in memory per class and record number (NorisHost.Database); the
    /// host registers the class extenders of the class on every instance it makes.
    /// </summary>
    public partial class NrsInstance : INrsInstance, IEnableClassExtenders
    {
        public const string ReferenceColumn = "reference_subjektu";
        public const string NameColumn = "nazev_subjektu";

        public int ClassNumber { get; internal set; }
        public int FolderNumber { get; set; }
        public int RecordNumber { get; internal set; }
        private Datastore _Master = NewStore("master"), _Entries = NewStore("entries");
        /// <summary>The header and the entries; the instance's DataContainer writes into them.</summary>
        public Datastore Master { get => _Master; private set { _Master = value; value.DataContainer = DataContainer; } }
        public Datastore Entries { get => _Entries; private set { _Entries = value; value.DataContainer = DataContainer; } }
        public DataContainer DataContainer { get; }
        public Noris.Repo.ClassInfo ClassInfo => Noris.Repo.Classes.GetInfo(ClassNumber);
        public InstanceConfiguration Configuration => new InstanceConfiguration(Database.GetConfiguration(ClassNumber, FolderNumber));

        public string Reference { get => Master.GetItemString(0, ReferenceColumn, null); set => Master.SetItem(0, ReferenceColumn, value); }
        public string Name { get => Master.GetItemString(0, NameColumn, null); set => Master.SetItem(0, NameColumn, value); }

        public event UpdateEventHandler CheckBeforeUpdateEvent;
        public event UpdateEventHandler UpdateBeforeEvent;
        public event UpdateEventHandler UpdateAfterEvent;
        public event DeleteEventHandler CheckBeforeDeleteEvent;
        public event DeleteEventHandler DeleteBeforeEvent;
        public event DeleteEventHandler DeleteAfterEvent;
        public event RetrieveEventHandler RetrieveAfterEvent;
        public event DuplicateEventHandler DuplicateAfterEvent;
        /// <summary>Raised after an item of the form changed (class extenders listen).</summary>
        public event ItemChangedEventHandler ItemChangedAfterEvent;
        /// <summary>Whether the instance holds a record (retrieved or saved) or was reset for a new one.</summary>
        public bool Initialized => RecordNumber > 0 || _New;

        private bool _New;

        private static Datastore NewStore(string name)
        {
            Datastore ds = new Datastore(name);
            if (name == "master") ds.InsertRow();
            return ds;
        }

        /// <summary>A new, empty instance of the class (the plug-in type registered for it, if any).</summary>
        public static NrsInstance GetInstance(int classNumber) => (NrsInstance)Host.CreateInstance(classNumber, 0);

        /// <summary>A new, empty instance of the class in the folder.</summary>
        public static NrsInstance GetInstance(int classNumber, int folderNumber)
        {
            NrsInstance inst = (NrsInstance)Host.CreateInstance(classNumber, 0);
            inst.FolderNumber = folderNumber;
            return inst;
        }

        public static void Delete(int classNumber, int recordNumber)
        {
            using (INrsInstance inst = Host.CreateInstance(classNumber, recordNumber))
                inst.Delete();
        }

        /// <summary>The data sources a retrieve has read.</summary>
        [Flags]
        public enum RetrieveType { None = 0, MasterDataSource = 1 }

        /// <summary>The data sources the last retrieve read (the stand-in's retrieve reads the stored master).</summary>
        public RetrieveType RetrievedDataSources { get; private set; }

        /// <summary>Loads the stored record; a record that is not stored raises NrsException.</summary>
        public virtual void Retrieve(int recordNumber)
        {
            Database.StoredRecord stored = Database.Load(ClassNumber, recordNumber);
            if (stored == null)
                throw new NrsException("Record " + recordNumber + " of class " + ClassNumber + " does not exist.");
            Master = (Datastore)stored.Master.Copy();
            Entries = (Datastore)stored.Entries.Copy();
            FolderNumber = stored.FolderNumber;
            RecordNumber = recordNumber;
            RetrievedDataSources = RetrieveType.MasterDataSource;
            RetrieveEventArgs e = new RetrieveEventArgs();
            RetrieveAfter(e);
            RetrieveAfterEvent?.Invoke(this, e);
        }

        /// <summary>Saves the record, giving it a record number when it is new and each new entry row its object number (cislo_objektu).</summary>
        public virtual void Update()
        {
            UpdateEventArgs e = new UpdateEventArgs { IsNew = RecordNumber == 0 };
            CheckBeforeUpdate(e);
            CheckBeforeUpdateEvent?.Invoke(this, e);
            UpdateBefore(e);
            UpdateBeforeEvent?.Invoke(this, e);
            if (RecordNumber == 0)
                RecordNumber = Database.NextRecordNumber();
            if (Entries.Rows.Count > 0 && !Entries.Columns.Contains("cislo_objektu"))
                Entries.Columns.Add("cislo_objektu", typeof(int));
            for (int row = 0; row < Entries.Rows.Count; row++)
                if (Entries.IsNull(row, "cislo_objektu"))
                    Entries.SetItem(row, "cislo_objektu", Database.NextRecordNumber());
            Database.Save(ClassNumber, RecordNumber, FolderNumber, Master, Entries, e.IsNew);
            UpdateAfter(e);
            UpdateAfterEvent?.Invoke(this, e);
            Accept();
            UpdateAfterAcceptEvent?.Invoke(this, e);
        }

        public void Insert()
        {
            RecordNumber = 0;
            Update();
        }

        public virtual void Delete() => Delete(new KeyValueList(true));

        /// <summary>Deletes the record unless a handler before the delete cancels it.</summary>
        public void Delete(KeyValueList userData)
        {
            DeleteEventArgs e = new DeleteEventArgs { UserData = userData };
            CheckBeforeDelete(e);
            CheckBeforeDeleteEvent?.Invoke(this, e);
            if (e.Canceled) return;
            DeleteBefore(e);
            DeleteBeforeEvent?.Invoke(this, e);
            if (e.Canceled) return;
            Database.Remove(ClassNumber, RecordNumber);
            DeleteAfter(e);
            DeleteAfterEvent?.Invoke(this, e);
        }

        public RecordId RecordId => new RecordId(ClassNumber, RecordNumber);

        /// <summary>Reads the current record again.</summary>
        public void Retrieve() => Retrieve(RecordNumber);

        /// <summary>Loads a copy of the record as a new, unsaved record.</summary>
        public void Duplicate(int recordNumber) => Duplicate(recordNumber, new KeyValueList(true));

        /// <summary>As Duplicate, with user data the duplicate events read.</summary>
        public void Duplicate(int recordNumber, KeyValueList userData)
        {
            Retrieve(recordNumber);
            RecordNumber = 0;
            DuplicateEventArgs e = new DuplicateEventArgs { SourceRecordNumber = recordNumber, UserData = userData };
            DuplicateAfter(e);
            DuplicateAfterEvent?.Invoke(this, e);
        }

        /// <summary>Fills a new record made through a relation from source, as the host's form does.</summary>
        public void RelationNew(int relationNumber, INrsInstance source)
        {
            RelationNewAfter(new RelationNewEventArgs { RelationNumber = relationNumber, SourceDataHandler = source });
        }

        /// <summary>The user double-clicked an item of the form.</summary>
        public void DoubleClickItem(string item) => ItemDoubleClicked(new ItemDoubleClickedEventArgs { ActualItem = item });

        public virtual void Dispose() { }

        protected virtual void RetrieveAfter(RetrieveEventArgs e) { }
        protected virtual void CheckBeforeUpdate(UpdateEventArgs ea) { }
        protected virtual void UpdateBefore(UpdateEventArgs ea) { }
        protected virtual void UpdateAfter(UpdateEventArgs ea) { }
        protected virtual void CheckBeforeDelete(DeleteEventArgs e) { }
        protected virtual void DeleteBefore(DeleteEventArgs e) { }
        protected virtual void DeleteAfter(DeleteEventArgs e) { }
        protected virtual void DuplicateAfter(DuplicateEventArgs e) { }
        protected virtual void RelationNewAfter(RelationNewEventArgs e) { }
        protected virtual void ItemDoubleClicked(ItemDoubleClickedEventArgs e) { }
        protected virtual void FormCodeTable(object dataForm, Noris.UI.DataForm.CodeTableEventArgs e) { }
    }

    public enum OpenForType { New, Edit, NotSpecified, Update = Edit, AttributesChanged, InsertNew = New, ModifyCurrent = Edit }

    /// <summary>
    /// Side of a dynamic relation (Forward and LeftSide are the left side, Backward and RightSide the right). Detail and ChildToParent
    /// are the left: 012 reads and writes a WMS document's relations (23122, 22694, 23008, 23585) with them from the document, the
    /// side the client's "L" and 012's joins put it on.
    /// </summary>
    public enum RelationSide
    {
        Left, Right, LeftSide = Left, RightSide = Right, Forward = Left, Backward = Right, LEFT = Left, RIGHT = Right, A = Left, B = Right, Master = Left, Entry = Right,
        Parent = Left, Primary = Left, First = Left, Role1 = Left, Src = Left, FromSource = Left, Lhs = Left, Input = Left, Masters = Left, ParentToChild = Left,
        DYNAMIC_RELATION_SIDE_PARENT = Left, Cyclic = Left, AuxUnique = Left, RightIsFollower = Left,
        Detail = Left, Child = Right, Slave = Right, Secondary = Right, Second = Right, Role2 = Right, Dest = Right, FromTarget = Right, Output = Right, RecordTwo = Right,
        Up = Left, Source = Left, SourceSide = Left,
        Destination = Right, Target = Right,
        ChildToParent = Left, DYNAMIC_RELATION_SIDE_CHILD = Right, Partner = Right, Foreign = Right, RightIsMaster = Right,
        Retrieve = Left, UpDown = Left, DownUp = Right,
        rsLeft = Left,
        rsRight = Right,
        RecordToCompanion = Left,
        CompanionToRecord = Right,
        OneToChild = Left,
        Object = Left,
        Base = Left,
        Data2 = Right,
        Attributes = Left, Relations = Left
    }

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
        void DeleteEntry(int row);
        void Duplicate();
        RelationsContainer MasterRelations { get; }
        RelationsContainer EntriesRelations { get; }
    }

    public partial class DataContainer
    {
        /// <summary>The header's dynamic relations.</summary>
        internal RelationsContainer Relations => _Instance.MasterRelations;

        private static void DeleteRelations(RelationsContainer relations, Func<DataRow, bool> match)
        {
            foreach (DataRow row in relations.Rows.Cast<DataRow>().Where(match).ToList())
                relations.Rows.Remove(row);
        }

        public void DeleteDynamicRelations(int relationNumber, RelationSide side) =>
            DeleteRelations(Relations, r => (int)r["cislo_vztahu"] == relationNumber && (int)r["strana"] == (int)side);

        public void AddDynamicRelation(int relationNumber, int recordNumber, RelationSide side) => AddDynamicRelation(relationNumber, recordNumber, side, null);

        public void AddDynamicRelations(int relationNumber, IEnumerable<int> recordNumbers, RelationSide side) => Relations.AddRelations(relationNumber, recordNumbers, side);

        /// <summary>Saves the instance.</summary>
        public void Update() => _Instance.Update();

        public void DeleteDynamicEntryRelations(int relationNumber, int row) =>
            DeleteRelations(_Instance.EntriesRelations, r => (int)r["cislo_vztahu"] == relationNumber && (int)r["radek"] == row);

        public void AddDynamicEntryRelation(int relationNumber, int recordNumber, int row) =>
            _Instance.EntriesRelations.Rows.Add(relationNumber, (int)RelationSide.Left, row, recordNumber);
    }

    /// <summary>
    /// Dynamic relations of an instance's header (or of its entry rows): relation number, side,
    /// entry row (-1 for the header) and related record. The relations added since the record was
    /// last saved are written (NorisHost.Database.Relations) when it is saved.
    /// </summary>
    public partial class RelationsContainer : Datastore
    {
        private readonly NrsInstance _Instance;
        private readonly bool _Entries;

        internal RelationsContainer(NrsInstance instance, bool entries) : base(entries ? "entries_relations" : "master_relations")
        {
            _Instance = instance;
            _Entries = entries;
            foreach (string column in new[] { "cislo_vztahu", "strana", "radek", "cislo_vztaz_subjektu" })
                Columns.Add(column, typeof(int));
            instance.UpdateAfterEvent += (sender, e) => Save();
        }

        private void Save()
        {
            foreach (DataRow r in Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Added))
            {
                int row = (int)r["radek"], related = (int)r["cislo_vztaz_subjektu"];
                int entry = row >= 0 ? _Instance.Entries.GetItemInt32(row, "cislo_objektu", 0) : 0;
                if ((RelationSide)(int)r["strana"] == RelationSide.Right)
                    Database.AddRelation((int)r["cislo_vztahu"], related, 0, _Instance.RecordNumber);
                else
                    Database.AddRelation((int)r["cislo_vztahu"], _Instance.RecordNumber, entry, related);
            }
            AcceptChanges();
        }

        /// <summary>Links the header to the record related; side is the side this record stands on.</summary>
        public void AddRelation(int relationNumber, int relatedRecord, RelationSide side = RelationSide.Left) => Rows.Add(relationNumber, (int)side, -1, relatedRecord);

        /// <summary>With ReplaceOldRelations the header's earlier relations of the number are removed first; other flags write the relation as given.</summary>
        public void AddRelation(int relationNumber, int relatedRecord, RelationSide side, RelationHandlingFlags flags)
        {
            if ((flags & RelationHandlingFlags.ReplaceOldRelations) != 0) DeleteRelations(relationNumber, side);
            AddRelation(relationNumber, relatedRecord, side);
        }

        /// <summary>Links the entry row to the record related.</summary>
        public void AddRelation(int relationNumber, int relatedRecord, int row, RelationHandlingFlags flags = RelationHandlingFlags.None) => Rows.Add(relationNumber, (int)RelationSide.Left, row, relatedRecord);

        public void AddRelations(int relationNumber, IEnumerable<int> relatedRecords, RelationSide side)
        {
            foreach (int record in relatedRecords) AddRelation(relationNumber, record, side);
        }

        public void AddRelations(int relationNumber, IEnumerable<int> relatedRecords, int row)
        {
            foreach (int record in relatedRecords) AddRelation(relationNumber, record, row);
        }

        /// <summary>Removes the relations of the entry row (not yet saved ones and stored ones).</summary>
        public void DeleteRelations(int relationNumber, int row)
        {
            foreach (DataRow r in Rows.Cast<DataRow>().Where(r => (int)r["cislo_vztahu"] == relationNumber && (int)r["radek"] == row).ToList()) Rows.Remove(r);
            if (_Entries) Database.RemoveRelation(relationNumber, _Instance.RecordNumber, _Instance.Entries.GetItemInt32(row, "cislo_objektu", 0), 0);
        }

        /// <summary>Removes the header's relations on the side given.</summary>
        public void DeleteRelations(int relationNumber, RelationSide side)
        {
            GetRelations(relationNumber, side, out Int32Array related);
            foreach (int record in related) DeleteRelation(relationNumber, record, side);
        }

        public void DeleteRelation(int relationNumber, int relatedRecord, RelationSide side)
        {
            foreach (DataRow r in Rows.Cast<DataRow>().Where(r => (int)r["cislo_vztahu"] == relationNumber && (int)r["radek"] < 0 && (int)r["cislo_vztaz_subjektu"] == relatedRecord).ToList()) Rows.Remove(r);
            SqlSelect.DeleteDynamicRelation(_Instance.RecordNumber, relatedRecord, relationNumber, side);
        }

        /// <summary>Removes the relation rows not matching the filter expression (not yet saved ones).</summary>
        public int DeleteUnFiltered(string filter)
        {
            List<DataRow> keep = Select(filter).ToList();
            List<DataRow> remove = Rows.Cast<DataRow>().Where(r => !keep.Contains(r)).ToList();
            foreach (DataRow r in remove) Rows.Remove(r);
            return remove.Count;
        }

        /// <summary>Whether relations were added since the record was last saved.</summary>
        public bool HasChanges() => Rows.Cast<DataRow>().Any(r => r.RowState == DataRowState.Added);

        /// <summary>The records related to the entry row through the relation; returns their count.</summary>
        public int GetRelations(int relationNumber, int row, out Int32Array result)
        {
            int entry = _Entries ? _Instance.Entries.GetItemInt32(row, "cislo_objektu", 0) : 0;
            result = new Int32Array(Database.Relations
                .Where(r => r.Relation == relationNumber && r.Record == _Instance.RecordNumber && r.Entry == entry)
                .Select(r => r.Related));
            return result.Count;
        }

        /// <summary>The ref form some callers use (same as the out form).</summary>
        public int GetRelations<T>(int relationNumber, int row, ref T result) where T : Int32Array
        {
            int count = GetRelations(relationNumber, row, out Int32Array found);
            result = (T)found;
            return count;
        }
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

        private RelationsContainer _MasterRelations, _EntriesRelations;

        /// <summary>The header's dynamic relations as the form shows them.</summary>
        public RelationsContainer MasterRelations => _MasterRelations ?? (_MasterRelations = new RelationsContainer(this, false));
        public RelationsContainer EntriesRelations => _EntriesRelations ?? (_EntriesRelations = new RelationsContainer(this, true));

        /// <summary>Whether the instance is shown in a form (the stand-in shows none; a caller that plays the form sets it).</summary>
        public bool IsForm { get; set; }

        private OpenForType _OpenFor = OpenForType.New;

        /// <summary>
        /// As the host does, a retrieved or saved record's values count as unchanged from then on
        /// (Datastore.IsModified; a save once its after-update handlers ran), and the record is open for Edit.
        /// </summary>
        public NrsInstance()
        {
            DataContainer = new DataContainer(this);
            _Master.DataContainer = _Entries.DataContainer = DataContainer;
            RetrieveAfterEvent += (sender, e) => Accept();
            DuplicateAfterEvent += (sender, e) => _OpenFor = OpenForType.New;
        }

        private void Accept()
        {
            Master.AcceptChanges();
            Entries.AcceptChanges();
            _EntriesAccepted = Entries.Rows.Count;
            _OpenFor = OpenForType.Edit;
        }

        /// <summary>The entry rows the record held when retrieved or saved: fewer now means rows were deleted, a change.</summary>
        private int _EntriesAccepted;

        /// <summary>New until the record is retrieved or saved, then Edit; a duplicate is New.</summary>
        public OpenForType OpenFor => _OpenFor;

        /// <summary>Whether a header value, an entry or a dynamic relation changed since the record was retrieved or saved (or was set on a new record).</summary>
        public bool HasChanges => MasterRelations.HasChanges() || EntriesRelations.HasChanges() || Master.Columns.Cast<DataColumn>().Any(c => Master.IsModified(0, c.ColumnName))
            || Entries.Rows.Cast<DataRow>().Any(r => r.RowState != DataRowState.Unchanged && (r.RowState != DataRowState.Modified || Entries.Columns.Cast<DataColumn>().Any(c => Datastore.IsModified(r, c.ColumnName))))
            || Entries.Rows.Count < _EntriesAccepted;

        public void SetFolder(int folderNumber) => FolderNumber = folderNumber;

        /// <summary>Empties the instance to a new, unsaved record of its class and folder.</summary>
        public void Reset()
        {
            ResetBefore(new ResetEventArgs());
            RecordNumber = 0;
            _New = true;
            _OpenFor = OpenForType.New;
            Master = NewStore("master");
            if (Database.Schemas.TryGetValue(ClassNumber, out DataTable schema))
                foreach (DataColumn column in schema.Columns) Master.Columns.Add(column.ColumnName, column.DataType);
            Entries = NewStore("entries");
            MasterRelations.Clear();
            EntriesRelations.Clear();
            ResetEventArgs e = new ResetEventArgs();
            ResetAfter(e);
            ResetAfterEvent?.Invoke(this, e);
        }

        /// <summary>Saves with user data that the update events read from UpdateEventArgs.UserData.</summary>
        public void Update(KeyValueList userData)
        {
            _UpdateUserData = userData;
            Update();
        }

        /// <summary>Adds an entry row numbered after the last one (cislo_radky); returns its index.</summary>
        public virtual int NewEntry()
        {
            int number = Entries.Columns.Contains("cislo_radky") && Entries.Rows.Count > 0 ? Entries.AsEnumerable().Max(r => Datastore.GetItem(r, "cislo_radky", 0)) : 0;
            int row = Entries.InsertRow();
            Entries.SetItem(row, "cislo_radky", number + 1);
            // An entry of an internal transfer (class 825) takes two rows: the source, then the target.
            if (ClassNumber == 825) Entries.InsertRow();
            OnResetEntryAfter(new ResetEntryEventArgs(row) { Type = ResetEntryType.Add });
            return row;
        }

        public void DeleteEntry(int row)
        {
            Entries.Rows.RemoveAt(row);
            OnDeleteEntryAfter(new DeleteEntryEventArgs { ActualDs = Entries, ActualRow = row });
        }

        /// <summary>Makes the loaded record a new, unsaved copy of itself.</summary>
        public void Duplicate()
        {
            int source = RecordNumber;
            RecordNumber = 0;
            DuplicateEventArgs e = new DuplicateEventArgs { SourceRecordNumber = source };
            DuplicateAfter(e);
            DuplicateAfterEvent?.Invoke(this, e);
        }

        /// <summary>The user changed an item of the form to value, as the host's form does.</summary>
        public void ChangeItem(string item, string value)
        {
            ItemChangedEventArgs e = new ItemChangedEventArgs { ActualDs = Master, ActualItem = item, NewValue = value,
                NewDbValue = Master.Columns.Contains(item) && value != null ? Datastore.ToColumn(value, Master.Columns[item].DataType) : value };
            ItemChangedBefore(e);
            ItemChangedBeforeEvent?.Invoke(this, e);
            Master.SetItem(0, item, e.NewValue);
            ItemChangedAfter(e);
            ItemChangedAfterEvent?.Invoke(this, e);
        }

        /// <summary>The form asks for the lookup of a relation; returns its filter.</summary>
        public BigFilter FillRelation(int relationNumber)
        {
            RelationFillEventArgs e = new RelationFillEventArgs { RelationData = new RelationDataInfo { RelationNumber = relationNumber } };
            RelationFill(e);
            return e.Omd.BrowseData.BigFilter;
        }

        protected virtual void ResetAfter(ResetEventArgs e) { }
        protected virtual void FormDataChanged(FormDataChangedEventArgs e) { }
        protected virtual void RegisterItemChange(RegisterItemChangeEventArgs e) { }
        protected virtual void ItemChangedBefore(ItemChangedEventArgs e) { }
        protected virtual void ItemChangedAfter(ItemChangedEventArgs e) { }
        protected virtual void ItemButtonClicked(ItemButtonClickedEventArgs e) { }
        protected virtual void RelationFill(RelationFillEventArgs e) { }
        protected virtual void RelationChangedAfter(RelationChangedEventArgs e) { }
        protected virtual void RelationData(RelationDataEventArgs e) { }
    }

    /// <summary>What changed the form's data.</summary>
    public enum FormDataChangedSource { Default, Data, DataLink, DataList, Buttons, NewDataToForm, Program,
        Retrieve, SelectEntered, MenuCommand, Load, Save, FormAppeared }

    public partial class FormDataChangedEventArgs : EventArgs { public FormDataChangedSource Source { get; set; } }

    /// <summary>An item of the form changed; NewValue may be changed by the handler before it is stored.</summary>
    public partial class ItemChangedEventArgs : DataContainerEventArgs
    {
        public string NewValue { get; set; }
    }

    public partial class ItemButtonClickedEventArgs : EventArgs
    {
        public string ActualItem { get; set; }
    }

    /// <summary>The items whose changes raise ItemChangedAfter.</summary>
    public partial class RegisterItemChangeEventArgs : EventArgs
    {
        public List<string> ItemNames { get; } = new List<string>();

        public void AddItemNames(IEnumerable<string> names) => ItemNames.AddRange(names);
    }

    /// <summary>The relation a form item or a picker is about.</summary>
    public partial class RelationDataInfo
    {
        public RelationSide Side { get; set; }
        public string RelationColumnName { get; set; }
        public int RelationNumber { get; set; }
    }

    /// <summary>What a relation picker shows (its browse and filter).</summary>
    public partial class OpenMultiData
    {
        public Noris.Kernel.OpenBrowseData BrowseData { get; set; } = new Noris.Kernel.OpenBrowseData(0, 0);
    }

    /// <summary>The relation being filled and the filter of the lookup that offers its records.</summary>
    public partial class RelationFillEventArgs
    {
        public RelationDataInfo RelationData { get; set; } = new RelationDataInfo();
        public OpenMultiData Omd { get; set; } = new OpenMultiData();
    }

    public partial class RelationChangedEventArgs : EventArgs
    {
        public RelationDataInfo RelationData { get; set; } = new RelationDataInfo();
        public Datastore ActualDs { get; set; }
        /// <summary>Whether a relation was set (true) or removed (false).</summary>
        public bool InsertMode { get; set; }
        public int NewValue { get; set; }
        public int OldValue { get; set; }
        /// <summary>The reference and name of the record set.</summary>
        public string Reference { get; set; }
        public string Name { get; set; }
    }

    public partial class RelationDataEventArgs : EventArgs
    {
        public int ClassNumber { get; set; }
        /// <summary>The folders the handler wants the related record looked up in (a comma-separated SQL list; empty: any).</summary>
        public CustomFolderInfo CustomFolder { get; } = new CustomFolderInfo();
        public Datastore ActualDs { get; set; }
        public string RelationColumnName { get; set; }
        public int RelationNumber { get; set; }
        /// <summary>The folder the picker offers records from.</summary>
        public int FolderNumber { get; set; }
    }

    public partial class CustomFolderInfo
    {
        public string Folders { get; set; }
    }
}
