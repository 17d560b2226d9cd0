// Stands in for the ERP application server: its function base class (Noris.Srv.NrsCowley) and function parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using NorisHost;

namespace Noris.Srv
{
    public partial class RelationFillEventArgs : EventArgs
    {
        public string ActualItem { get; set; }
    }

    /// <summary>
    /// The parameter form of a function: one row whose columns are the parameters given by the
    /// caller. A parameter that was not given reads as empty.
    /// </summary>
    [Serializable]
    public partial class CowleyParams : Datastore
    {
        public CowleyParams() : base("params") { InsertRow(); }

        protected override bool AddsRows => true;

        protected override object GetValue(int row, string columnName)
        {
            return IsNull(row, columnName) ? null : base.GetValue(row, columnName);
        }
    }

    public partial class Datastore
    {
        public string GetStringValue(string columnName, string defaultValue) => GetItem(0, columnName, defaultValue);
        public int GetInt32Value(string columnName, int defaultValue) => GetItem(0, columnName, defaultValue);
    }

    /// <summary>
    /// A function of a class. The host makes one, registers the function extenders on it, sets its
    /// records, calls Init, SetParams and CheckParams, then the public parameterless method named
    /// like the function; afterwards it raises DoneEvent.
    /// </summary>
    public partial class NrsCowley : IEnableFunctionExtenders, IEnableClassExtenders
    {
        public partial class InitEventArgs : EventArgs { }
        public partial class CheckParamsEventArgs : EventArgs { }
        public partial class SetParamsEventArgs : EventArgs { }
        public partial class DoneEventArgs : EventArgs
        {
            /// <summary>How the function's audit ended (the stand-in raises the event only after the function succeeded).</summary>
            public Noris.Kernel.Auditor.ResultType AuditResult { get; set; }
        }
        public delegate void DoneEventHandler(object sender, DoneEventArgs e);
        public delegate void CheckParamsEventHandler(object sender, CheckParamsEventArgs e);

        public event DoneEventHandler DoneEvent;
        /// <summary>Raised after CheckParams (function extenders check the parameters too).</summary>
        public event CheckParamsEventHandler CheckParamsEvent;

        public int ClassNumber { get; set; }

        /// <summary>Whether the function was called from a user's client (the stand-in has none: calls come from code).</summary>
        public bool IsClient { get; set; }

        /// <summary>Whether the caller handed in the parameters, so no dialog asks for them.</summary>
        public bool HasImplicitParams { get; set; }
        public int FolderNumber { get; set; }
        /// <summary>The function (method) name the host runs.</summary>
        public string FunctionName { get; set; }
        public int FunctionNumber { get; set; }
        public Int32Array RecordNumbers { get; set; } = new Int32Array();
        public int MasterRecordNumber => RecordNumbers.Count > 0 ? RecordNumbers[0] : 0;
        public Datastore Params { get; set; } = new CowleyParams();
        public Datastore OutputParams { get; set; } = new CowleyParams(false);
        public KeyValueList UserData { get; set; } = new KeyValueList(true);
        public Noris.Srv.ServiceGate.ServiceGateUserData ServiceGateInputUserData { get; set; }
        /// <summary>Records the function hands back, of class ResultSetClass.</summary>
        public Int32Array ResultSet { get; set; } = new Int32Array();
        public int ResultSetClass { get; set; }
        /// <summary>Whether the parameters are already checked, so Run skips CheckParams.</summary>
        public bool ParamsOK { get; set; }
        /// <summary>The Cowley that called this one through GetCowley, if any.</summary>
        public NrsCowley Parent { get; private set; }

        protected virtual void Init(InitEventArgs e) { }
        protected virtual void SetParams(SetParamsEventArgs e) { }
        protected virtual void CheckParams(CheckParamsEventArgs e) { }
        protected virtual void RelationFill(RelationFillEventArgs e) { }

        /// <summary>The Cowley serving the function of the class (from the registration files), ready to Initialize and Run.</summary>
        public static NrsCowley GetCowley(int classNumber, string functionName) => GetCowley(classNumber, functionName, 0);

        public static NrsCowley GetCowley(int classNumber, string functionName, int folderNumber) => Host.GetCowley(classNumber, functionName, folderNumber);

        /// <summary>With initialize, Init runs once the records are set (Initialize), or at Run when they never are.</summary>
        public static NrsCowley GetCowley(int classNumber, string functionName, int folderNumber, bool initialize)
        {
            NrsCowley cowley = Host.GetCowley(classNumber, functionName, folderNumber);
            cowley._InitPending = initialize;
            return cowley;
        }

        private bool _InitPending;

        /// <summary>Sets the records to work on and the calling Cowley.</summary>
        public void Initialize(int recordNumber, object parent = null) => Initialize(new Int32Array(new[] { recordNumber }), parent);

        /// <summary>The parent is the calling Cowley (callers that keep it as object hand it in so).</summary>
        public void Initialize(Int32Array recordNumbers, object parent = null)
        {
            RecordNumbers = recordNumbers ?? new Int32Array();
            Parent = parent as NrsCowley;
            Caller = parent;
            if (_InitPending) InitHost();
        }

        /// <summary>As Initialize, with the parameters taken from the stored parameter record (its header values).</summary>
        public void Initialize(Int32Array recordNumbers, object parent, RecordId parameters)
        {
            Database.StoredRecord stored = Database.Load(parameters.ClassNumber, parameters.RecordNumber);
            if (stored == null) throw new NrsException("Record " + parameters.RecordNumber + " of class " + parameters.ClassNumber + " does not exist.");
            foreach (DataColumn column in stored.Master.Columns)
                Params.SetItem(0, column.ColumnName, stored.Master.Rows[0][column]);
            Initialize(recordNumbers, parent);
        }

        internal void InitHost()
        {
            _InitPending = false;
            _InitDone = true;
            InitEventArgs e = new InitEventArgs();
            Init(e);
            OnInit(e);
        }

        internal void SetParamsHost() => SetParams(new SetParamsEventArgs());

        /// <summary>Checks the parameters unless ParamsOK, runs the function method and raises DoneEvent.</summary>
        public void Run()
        {
            if (_InitPending) InitHost();
            if (!ParamsOK)
            {
                CheckParamsEventArgs check = new CheckParamsEventArgs();
                CheckParams(check);
                CheckParamsEvent?.Invoke(this, check);
                ParamsOK = true;
            }
            MethodInfo method = GetType().GetMethod(FunctionName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, null, Type.EmptyTypes, null);
            if (method == null || method.ReturnType != typeof(void))
                throw new NrsException("Function " + FunctionName + " is not a public parameterless method of " + GetType().FullName + ".");
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            DoneEvent?.Invoke(this, new DoneEventArgs { AuditResult = Noris.Kernel.Auditor.ResultType.Success });
        }
    }

    /// <summary>A function as another function calls it.</summary>
    public partial interface INrsCowley
    {
        bool ParamsOK { get; set; }
        Int32Array ResultSet { get; set; }
        int ResultSetClass { get; set; }
        KeyValueList UserData { get; set; }
        Datastore OutputParams { get; set; }
        void Initialize(int recordNumber, object parent = null);
        void Initialize(Int32Array recordNumbers, object parent = null);
        void Initialize(Int32Array recordNumbers, object parent, RecordId parameters);
        void Run();
    }

    /// <summary>The progress bar of a running function: the stand-in keeps its position.</summary>
    public partial class CowleyProgress
    {
        public int Maximum { get; private set; }
        public int Position { get; private set; }

        public void Init(int minimum, int maximum)
        {
            Position = minimum;
            Maximum = maximum;
        }

        public void Init(string text, int minimum, int maximum) => Init(minimum, maximum);

        public bool DoProgressRelative(int step) { Position += step; return Canceled; }
    }

    public partial class NrsCowley : INrsCowley
    {
        /// <summary>Whether the function shows a progress bar.</summary>
        public bool UseProgress { get; set; }

        public CowleyProgress Progress { get; } = new CowleyProgress();
    }
}
