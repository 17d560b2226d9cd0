using System;

using Noris.Srv;

namespace Noris.Cyvelin.Srv
{
    /// <summary>
    /// Tato třída se stará o data a objekty apod, které se liší mezi verzemi.
    /// </summary>
    public class VersionDependence
    {
        #region GetItemNullables

        /// <summary>
        /// Reads from row 0; a null cell comes back as null instead of a number.
        /// </summary>
        public static Int32? GetItemIntNullable(Datastore ds, string col)
        {
            return GetItemIntNullable(ds, 0, col);
        }
        public static Int32? GetItemIntNullable(Datastore ds, Int32 row, string col)
        {
            return ds.GetItem<Int32?>(row, col);
        }
        /// <summary>
        /// Returns null for an empty cell, so callers can tell a missing value apart from zero.
        /// </summary>
        public static Decimal? GetItemDecimalNullable(Datastore ds, Int32 row, string col)
        {
            return ds.GetItem<Decimal?>(row, col);
        }

        #endregion // GetItemNullables
    }
}
