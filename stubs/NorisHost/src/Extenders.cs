// Stands in for the ERP application server: its class and function extender interfaces and their event args.
using System;

namespace Noris.Srv
{
    /// <summary>An object (instance or Cowley) on which the host registers class extenders.</summary>
    public partial interface IEnableClassExtenders { }

    /// <summary>An object (Cowley) on which the host registers function extenders.</summary>
    public partial interface IEnableFunctionExtenders { }

    public partial class NrsClassExtenderEventArgs : EventArgs
    {
        public int ClassNumber { get; set; }
    }

    public partial class FunctionExtenderEventArgs : EventArgs
    {
        public int ClassNumber { get; set; }
        public string FunctionName { get; set; }
    }

    /// <summary>Class extender registered by the host on each instance of its class.</summary>
    public partial interface INrsClassExtender
    {
        void Register(IEnableClassExtenders sender, NrsClassExtenderEventArgs e);
    }

    /// <summary>Older class extender form: Register receives the instance.</summary>
    public partial interface IClassExtender
    {
        void Register(NrsInstance instance);
    }

    /// <summary>Function extender registered by the host on each Cowley it hooks.</summary>
    public partial interface IFunctionExtender
    {
        void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e);
    }
}
