// Stands in for the ERP application server: the attribute naming a function's number and licensed module, and the base interface of class extenders (Noris.Srv).
using System;

namespace Noris.Srv
{
    /// <summary>Names the host function a Cowley serves and the licensed module it belongs to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public partial class NrsCowleyAttribute : Attribute
    {
        public NrsCowleyAttribute(int functionNumber, int moduleNumber)
        {
            FunctionNumber = functionNumber;
            ModuleNumber = moduleNumber;
        }

        public int FunctionNumber { get; }
        public int ModuleNumber { get; }
    }

    /// <summary>Marks a class extender that the host keeps with the instance.</summary>
    public partial interface IClassExtenderBase { }
}
