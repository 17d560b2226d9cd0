/*
 * Exposes static entry points that forward to the Noris datastore, SQL select and configuration
 * APIs, so callers can reach them through plain string and instance arguments. The SQL wrappers
 * without a parameter argument pass an empty DbParameter array, and one overload builds parameters
 * from a single string. The configuration helpers read a named column from an instance's
 * configuration, optionally with a fallback value. The two PvdInst_RecalcEntry overloads gather
 * configuration values and call RecalcEntry on the instance for one row.
 */
using System;
using System.Data;
using Noris.Clients.Tags;
using Noris.LCS.Base;
using Noris.LCS.PrimaryVATDocument;
using Noris.Srv;

namespace Noris.Cyvelin.VD
{
    /// <summary>
    /// Holds no state; every member is static and only forwards its arguments.
    /// </summary>
    public class VD
    {
        public static Datastore DataStore_CreateDatastore(String definition)
        {
            return Datastore.CreateDatastore(definition);
        }

        public static Datastore SqlSelect_CreateDatastore(String sql)
        {
            // The empty array means the SQL runs with no bound parameters.
            return SqlSelect.CreateDatastore(sql, new DbParameter[] { });
        }

        public static Datastore SqlSelect_CreateDatastore(String sql, String dbParams)
        {
            // The parameter string is parsed by DbParameter.CreateDbParameters, which sets the
            // format it accepts.
            return SqlSelect.CreateDatastore(sql, DbParameter.CreateDbParameters(dbParams));
        }

        public static Datastore Datastore_CreateDatastoreFromTemplate(String tableName, String templateFileOrDataXml)
        {
            return Datastore.CreateDatastoreFromTemplate(tableName, templateFileOrDataXml);
        }

        public static Datastore SqlSelect_RetrieveDatastore(String sql)
        {
            return SqlSelect.RetrieveDatastore(sql, new DbParameter[] { });
        }
        /// <summary>
        /// Runs the query on the given select object instead of the static SqlSelect.
        /// </summary>
        public static Datastore SqlSelect_RetrieveDatastore(SqlSelectObject sqlSelectobject, String sql)
        {
            return sqlSelectobject.RetrieveDatastore(sql, new DbParameter[] { });
        }

        public static DataRow SqlSelect_RetrieveDataRow(String sql)
        {
            return SqlSelect.RetrieveDataRow(sql, new DbParameter[] { });
        }

        public static T Configuration_GetItem<T>(INrsInstance inst, String columnName) => inst.Configuration.GetItem<T>(columnName);

        /// <summary>
        /// The fallback value is passed straight to Configuration.GetItem, which decides when it
        /// applies.
        /// </summary>
        public static T Configuration_GetItem<T>(INrsInstance inst, String columnName, T defaultValue) => inst.Configuration.GetItem(columnName, defaultValue);

        public static String Configuration_GetItemString(INrsInstance inst, String columnName) => Configuration_GetItem<String>(inst, columnName);

        public static String Configuration_GetItemString(INrsInstance inst, String columnName, String def) => Configuration_GetItem<String>(inst, columnName, def);

        /////////////////////////////////////////////////////////////////////////////////////////////
        ////
        ////  PvdInst
        ////

        public static void PvdInst_RecalcEntry(INrsInstance inst, int rowIndex, decimal? rabat_hlavicka, RecalcCurrencyBasedOn prepocet_cen_zbozi, AmountType kde_zacit)
        {
            // Each setting is read from the instance's configuration by column name as a string.
            String prepocet_castek_meny = Configuration_GetItem<String>(inst, "prepocet_castek_meny");
            String zaokrouhleni_dan_polozky = Configuration_GetItem<String>(inst, "zaokrouhleni_dan_polozky");
            String prepocet_cena_jedn = Configuration_GetItem<String>(inst, "prepocet_cena_jedn");
            String zkraceny_dan_doklad = Configuration_GetItem<String>(inst, "zkraceny_dan_doklad");

            (inst as PvdInst).RecalcEntry(rowIndex, rabat_hlavicka, prepocet_cen_zbozi, prepocet_castek_meny, prepocet_cena_jedn, kde_zacit);
        }

        public static void PvdInst_RecalcEntry(INrsInstance inst, int rowIndex)
        {
            // With "as", an instance that is not a PvdInst becomes null, so the call below needs a
            // PvdInst.
            var pvdInst = (inst as PvdInst);

            // The header rebate and the currency basis come from the instance for this row, and
            // the starting amount type is default(AmountType).
            pvdInst.RecalcEntry(rowIndex, pvdInst.GetMasterRabateDependingOnEntry(rowIndex), pvdInst.GetConfigRecalcCurrencyBasedOn(), Configuration_GetItem<String>(inst, "prepocet_castek_meny"), Configuration_GetItem<String>(inst, "prepocet_cena_jedn"), default(AmountType));
        }
    }
}
