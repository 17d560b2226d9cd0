// Stands in for the ERP application server: its record instance (Noris.Srv.NrsInstance, INrsInstance) and instance events.
using System;
using System.Data;
using NorisHost;

namespace Noris.Srv
{
    [Serializable] public partial class UpdateEventArgs : EventArgs { public bool IsNew { get; internal set; } }
    [Serializable] public partial class DeleteEventArgs : EventArgs { }
    [Serializable] public partial class RetrieveEventArgs : EventArgs { }
    [Serializable] public partial class ResetEventArgs : EventArgs { }

    /// <summary>Raised after a record was copied; SourceRecordNumber is the record copied from.</summary>
    [Serializable]
    public partial class DuplicateEventArgs : EventArgs
    {
        public int SourceRecordNumber { get; internal set; }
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
        void Update();
        void Delete();
        void Duplicate(int recordNumber);
    }

    /// <summary>Writes into the data stores of an instance.</summary>
    public partial class DataContainer
    {
        public void SetItem(Datastore ds, int row, string columnName, object value) => ds.SetItem(row, columnName, value);

        /// <summary>A relation column holds the record number of the related record.</summary>
        public void SetRelation(Datastore ds, int row, string columnName, int recordNumber) => ds.SetItem(row, columnName, recordNumber);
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
        public Datastore Master { get; private set; } = NewStore("master");
        public Datastore Entries { get; private set; } = NewStore("entries");
        public DataContainer DataContainer { get; } = new DataContainer();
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

        private static Datastore NewStore(string name)
        {
            Datastore ds = new Datastore(name);
            if (name == "master") ds.InsertRow();
            return ds;
        }

        /// <summary>A new, empty instance of the class (the plug-in type registered for it, if any).</summary>
        public static INrsInstance GetInstance(int classNumber) => Host.CreateInstance(classNumber, 0);

        /// <summary>The stored record of the class.</summary>
        public static INrsInstance GetInstance(int classNumber, int recordNumber) => Host.CreateInstance(classNumber, recordNumber);

        public static void Delete(int classNumber, int recordNumber)
        {
            using (INrsInstance inst = GetInstance(classNumber, recordNumber))
                inst.Delete();
        }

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
            RetrieveEventArgs e = new RetrieveEventArgs();
            RetrieveAfter(e);
            RetrieveAfterEvent?.Invoke(this, e);
        }

        /// <summary>Saves the record, giving it a record number when it is new.</summary>
        public virtual void Update()
        {
            UpdateEventArgs e = new UpdateEventArgs { IsNew = RecordNumber == 0 };
            CheckBeforeUpdate(e);
            CheckBeforeUpdateEvent?.Invoke(this, e);
            UpdateBefore(e);
            UpdateBeforeEvent?.Invoke(this, e);
            if (RecordNumber == 0)
                RecordNumber = Database.NextRecordNumber();
            Database.Save(ClassNumber, RecordNumber, FolderNumber, Master, Entries, e.IsNew);
            UpdateAfter(e);
            UpdateAfterEvent?.Invoke(this, e);
        }

        public void Insert()
        {
            RecordNumber = 0;
            Update();
        }

        public virtual void Delete()
        {
            DeleteEventArgs e = new DeleteEventArgs();
            CheckBeforeDelete(e);
            CheckBeforeDeleteEvent?.Invoke(this, e);
            DeleteBefore(e);
            DeleteBeforeEvent?.Invoke(this, e);
            Database.Remove(ClassNumber, RecordNumber);
            DeleteAfter(e);
            DeleteAfterEvent?.Invoke(this, e);
        }

        /// <summary>Loads a copy of the record as a new, unsaved record.</summary>
        public void Duplicate(int recordNumber)
        {
            Retrieve(recordNumber);
            RecordNumber = 0;
            DuplicateEventArgs e = new DuplicateEventArgs { SourceRecordNumber = recordNumber };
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
}
