// Stands in for the ERP application server: the messages, configuration, audit, progress and datastore members that 005 calls.
using System;
using System.Data;

namespace Noris
{
    public partial class Message
    {
        /// <summary>The message in the given language (the stand-in's catalogue has one language: the key with its arguments).</summary>
        public static string GetMessageForLanguage(string key, string language, params object[] args) => Fill(key, args);
    }
}

namespace Noris.Kernel
{
    public static partial class Auditor
    {
        /// <summary>An audit transaction: one run of a function or save that the host records.</summary>
        public partial class Transaction
        {
            private static int _LastNumber;

            /// <summary>The number of the audit record (class 115) of the transaction.</summary>
            public int TransNumber { get; private set; }

            public void Begin(int classNumber, string function, string text)
            {
                TransNumber = ++_LastNumber;
                IsActive = true;
                NorisHost.Host.AddMessage("Audit", "class " + classNumber + " " + function + " " + text);
            }

            public void End() => IsActive = false;
        }

        /// <summary>Whether an audit transaction is open.</summary>
        public static bool IsActive { get; private set; }

        public static Transaction Current { get; } = new Transaction();
    }
}

namespace Noris.Srv
{
    public partial class SystemConfig
    {
        /// <summary>The legislation (country code) the data site runs under.</summary>
        public string Legislation { get; set; } = "CZ";
    }

    public partial class RelationDataInfo
    {
        /// <summary>The class of the record the relation points to.</summary>
        public int ClassNumber { get; set; }
    }

    public partial class CowleyProgress
    {
        public void DoProgress(int position) => DoProgress(position, "");
    }

    public partial class Datastore
    {
        public static T GetItem<T>(DataRow row, int columnIndex, T defaultValue) => ConvertTo<T>(row[columnIndex], defaultValue);
    }
}

namespace Noris.LCS.Base
{
    using Noris.Srv;

    public static partial class EuroGlobals
    {
        /// <summary>Whether the data site runs the euro currency pack (a setting of the host's data site).</summary>
        public static bool EuroPackActive { get; set; }

        /// <summary>Fills the domestic currency code (Unchanged: only when empty).</summary>
        public static void SetDomesticCurrencyCode(Datastore master, DomesticCurrencyCodeFillingMode mode)
        {
            if (mode != DomesticCurrencyCodeFillingMode.Unchanged || master.IsNull(0, "kod_meny"))
                master.SetItem(0, "kod_meny", DomesticCurrencyCode);
        }

        /// <summary>Fills the domestic currency code when empty and an exchange rate unit of 1.</summary>
        public static void SetDomesticCurrencyCodeAndExchangeRateUnit(Datastore master) => SetDomesticCurrencyCodeAndExchangeRateUnit(master, DomesticCurrencyCodeFillingMode.Unchanged);
    }
}
