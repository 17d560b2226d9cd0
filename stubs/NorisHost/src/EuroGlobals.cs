// Stands in for the ERP application server: its currency settings (Noris.LCS.Base.EuroGlobals).
using Noris.Srv;

namespace Noris.LCS.Base
{
    /// <summary>The host's currency settings.</summary>
    public static partial class EuroGlobals
    {
        public enum DomesticCurrencyCodeFillingMode { Unchanged, Always,
            WhenItemIsBlank = Unchanged, InitFill = Always,
            FillDomesticCurrencyCodeAndExchangeRateUnit = Always }

        /// <summary>The domestic currency code (a setting of the host's data site).</summary>
        public static string DomesticCurrencyCode { get; set; }

        /// <summary>Fills the domestic currency code (Unchanged: only when empty) and an exchange rate unit of 1.</summary>
        public static void SetDomesticCurrencyCodeAndExchangeRateUnit(Datastore master, DomesticCurrencyCodeFillingMode mode)
        {
            if (mode != DomesticCurrencyCodeFillingMode.Unchanged || master.IsNull(0, "kod_meny"))
                master.SetItem(0, "kod_meny", DomesticCurrencyCode);
            master.SetItem(0, "jednotka_kursu", 1);
        }
    }
}
