// Stands in for the ERP application server: the function members, form events and progress that 008 calls (Noris.Srv.NrsCowley, INrsCowley, CowleyProgress).
using System;
using System.Collections.Generic;
using NorisHost;

namespace Noris.Srv
{
    public partial class NrsCowley : IDisposable
    {
        /// <summary>The host's messages as a function reaches them (NrsCowley.Message).</summary>
        public new partial class Message : Noris.Srv.Message
        {
            protected Message() { }
        }

        public NrsCowley()
        {
            DoneEvent += (sender, e) => Done(e);
        }

        private INrsInstance _Instance;
        private DataContainer _DataContainer;

        /// <summary>Whether the host opened the function only to set its parameters up (never in the stand-in).</summary>
        public bool ConfigMode { get; set; }

        /// <summary>Whether a user watches the run (the stand-in runs without one).</summary>
        public bool Interactive { get; set; }

        /// <summary>The function's name as the host called it.</summary>
        public string Action => FunctionName;

        /// <summary>Whether the user chose every row of the browse; the records are then those RecordNumbersSelect returns.</summary>
        public bool SelectedAllRows { get; set; }

        public string RecordNumbersSelect { get; set; }

        /// <summary>The class of the records; the function's class when not set.</summary>
        public int RecordNumbersClassNumber
        {
            get => _RecordNumbersClassNumber > 0 ? _RecordNumbersClassNumber : ClassNumber;
            set => _RecordNumbersClassNumber = value;
        }

        private int _RecordNumbersClassNumber;

        /// <summary>The record the function was started on, read from the database.</summary>
        public INrsInstance Instance => _Instance ?? (_Instance = Host.CreateInstance(ClassNumber, MasterRecordNumber));

        /// <summary>The data stores of the function's dynamic page (by name) and writes into them.</summary>
        public DataContainer DataContainer => _DataContainer ?? (_DataContainer = new DataContainer(null));

        protected virtual void Done(DoneEventArgs e) { }
        protected virtual void FormCodeTable(object dataForm, Noris.UI.DataForm.CodeTableEventArgs e) { }
        protected virtual void FormDataChanged(FormDataChangedEventArgs e) { }
        protected virtual void ItemChangedAfter(ItemChangedEventArgs e) { }
        protected virtual void ItemButtonClicked(ItemButtonClickedEventArgs e) { }
        protected virtual void RelationChangedAfter(RelationChangedEventArgs e) { }
        protected virtual void RelationData(RelationDataEventArgs e) { }
        protected virtual void ModifyWindow(Noris.UI.DynamicPage_Data.ModifyWindowEventArgs e) { }
        public virtual void InitDynamicPage(Noris.UI.DynamicPage_Data.InitDynamicPageEventArgs e) { }

        public virtual void Dispose() { }
    }

    public partial interface INrsCowley : IDisposable
    {
        Datastore Params { get; set; }
        int RecordNumbersClassNumber { get; set; }
        Int32Array RecordNumbers { get; set; }
        bool Interactive { get; set; }
    }

    public partial class DataContainer
    {
        /// <summary>The data stores of a dynamic page, by name.</summary>
        public Dictionary<string, Datastore> Datastores { get; } = new Dictionary<string, Datastore>(StringComparer.OrdinalIgnoreCase);
    }

    public partial class CowleyProgress
    {
        /// <summary>Whether the user stopped the run (never in the stand-in).</summary>
        public bool Canceled => false;

        public string Text { get; private set; }

        public void Init() => Init(0, 0);

        public void Init(string text, int minimum, int maximum, bool canCancel)
        {
            Text = text;
            Init(minimum, maximum);
        }

        public void DoProgress(int position, string text)
        {
            DoProgressRelative(position - Position);
            Text = text;
        }
    }
}
