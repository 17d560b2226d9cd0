// Stands in for the ERP application server: its error type (Noris.Srv.NrsException).
using System;

namespace Noris.Srv
{
    /// <summary>An error raised by the host or by Message.Error; it ends the running function.</summary>
    [Serializable]
    public partial class NrsException : Exception
    {
        public NrsException() { }

        public NrsException(string message) : base(message) { }

        public NrsException(string message, Exception innerException) : base(message, innerException) { }
    }
}
