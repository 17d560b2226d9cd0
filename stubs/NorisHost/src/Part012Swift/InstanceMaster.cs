// Stands in for the ERP application server: the header of an instance, which holds every attribute of its class (namespace Noris.Srv).
using System;

namespace Noris.Srv
{
    /// <summary>
    /// The header row of an instance. The host's header has a column for each attribute of the class; the stand-in
    /// knows only those set or stored, so an attribute never set reads as empty, as it does for a new record.
    /// </summary>
    [Serializable]
    public partial class InstanceMaster : Datastore
    {
        public InstanceMaster() : base("master") { }

        /// <summary>A copy of a stored header.</summary>
        public static InstanceMaster From(Datastore stored)
        {
            InstanceMaster master = new InstanceMaster();
            master.Merge(stored);
            return master;
        }

        protected override object GetValue(int row, string columnName)
        {
            return IsNull(row, columnName) ? null : base.GetValue(row, columnName);
        }
    }
}
