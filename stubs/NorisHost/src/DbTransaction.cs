// Stands in for the ERP application server: its database transaction (Noris.Srv.DbTransaction).
using System;
using System.Collections.Generic;

namespace Noris.Srv
{
    /// <summary>
    /// The host's nested transaction: Begin opens a level, SetComplete marks it good, End closes
    /// it. A level ended without SetComplete rolls back the in-memory changes made since it began.
    /// </summary>
    public partial class DbTransaction
    {
        [ThreadStatic] private static DbTransaction _Current;

        private readonly Stack<bool> _Levels = new Stack<bool>();
        private readonly Stack<NorisHost.Database.Snapshot> _Snapshots = new Stack<NorisHost.Database.Snapshot>();

        public static DbTransaction Current => _Current ?? (_Current = new DbTransaction());

        /// <summary>Whether a transaction level is open outside the innermost one.</summary>
        public bool IsNested => _Levels.Count > 1;

        public bool IsActive => _Levels.Count > 0;

        public void Begin()
        {
            _Levels.Push(false);
            _Snapshots.Push(NorisHost.Database.TakeSnapshot());
            NorisHost.Database.Record("BEGIN TRANSACTION");
        }

        public void SetComplete()
        {
            if (_Levels.Count > 0) { _Levels.Pop(); _Levels.Push(true); }
        }

        public void End()
        {
            if (_Levels.Count == 0) return;
            bool complete = _Levels.Pop();
            NorisHost.Database.Snapshot snapshot = _Snapshots.Pop();
            if (complete)
                NorisHost.Database.Record("COMMIT TRANSACTION");
            else
            {
                NorisHost.Database.Restore(snapshot);
                NorisHost.Database.Record("ROLLBACK TRANSACTION");
            }
        }
    }
}
