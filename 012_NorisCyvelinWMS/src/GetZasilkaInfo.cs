using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Shipment data that closing a shipment needs ("wms_zasilka_info"): its label template, its
    /// state and the dimensions its transport type asks for, which the user enters here. Without
    /// a question ChildForm stays null and the caller closes the shipment at once; otherwise the
    /// flow "GetZasilkaInfo" returns StavZasilky and SablonaStitku when the last value is entered.
    /// </summary>
    [Serializable]
    public class GetZasilkaInfo : WmsForm
    {
        private static readonly string[,] _Dotazy = { { "sirka", "sirku", "Šířka" }, { "vyska", "vysku", "Výška" }, { "hloubka", "hloubku", "Hloubka" }, { "hmotnost", "hmotnost", "Hmotnost" } };

        private readonly int _Zasilka;
        private readonly Datastore _Info;

        public int StavZasilky { get; private set; }
        public int SablonaStitku { get; private set; }

        public GetZasilkaInfo(int sklad, int uzivatel, int zasilka) : base(sklad, uzivatel)
        {
            _Zasilka = zasilka;
            FlowKey = "GetZasilkaInfo";
            KeyValueList prm = FuserData();
            prm.Reset("zasilka", zasilka);
            _Info = GetDataCwl.GetDatastore(Caller.Cowley, "wms_zasilka_info", prm, out KeyValueList operation);
            if (_Info.RowCount() == 0)
                Message.Error("Nepodařilo se dohledat zásilku {0}.", zasilka);
            StavZasilky = _Info.GetItemInt32(0, "stav_zasilky", 0);
            SablonaStitku = _Info.GetItemInt32(0, "sablona", 0);
            FlowParams.Reset("StavZasilky", StavZasilky);
            FlowParams.Reset("SablonaStitku", SablonaStitku);
            ChildForm = _DalsiDotaz(0);
        }

        /// <summary>The input form for the first asked dimension from index on, or null.</summary>
        private SwiftForm _DalsiDotaz(int index)
        {
            for (int i = index; i < _Dotazy.GetLength(0); i++)
            {
                if (_Info.GetItemString(0, "wms_dotaz_na_" + _Dotazy[i, 1], "N") != "A")
                    continue;
                return new WmsInputForm(Sklad, Uzivatel, _Dotazy[i, 0], _Dotazy[i, 2], _Info.GetItemString(0, _Dotazy[i, 0], ""));
            }
            return null;
        }

        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            for (int i = 0; i < _Dotazy.GetLength(0); i++)
            {
                if (flowKey != _Dotazy[i, 0])
                    continue;
                if (inputParams.GetBoolean("canceled", false))
                {
                    FlowParams.Reset("canceled", true);
                    closed = true;
                    return;
                }
                // The entered value is written onto the shipment before the next question.
                SqlSelect.SetAttribute(Noris.Repo.NrvNamedClassNumbers.wms_zasilka_22, _Zasilka, flowKey, false, Services.ConvertToDecimal(inputParams.GetString("value", "")));
                newForm = _DalsiDotaz(i + 1);
                if (newForm == null)
                {
                    FlowParams.Reset("canceled", false);
                    closed = true;
                }
                return;
            }
            base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
        }
    }
}
