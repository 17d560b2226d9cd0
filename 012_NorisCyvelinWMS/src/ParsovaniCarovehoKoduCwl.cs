using System;
using System.Collections.Generic;
using System.Data;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Splits a scanned code into the parts of its dimensions (function ParsovaniCarovehoKodu of class
    /// 22264). The function extenders see the code first (BeforeBarCodeParseEvent) and may fill the parts
    /// themselves; a GS1 code is then split by the application identifiers of the GS1 mapping
    /// (lcs.wms_gs1_mapovani_22: ai, delka = fixed length or none for a part ended by the group separator,
    /// dimenze = the dimension of the part). A code with no parts is the part of the dimension asked for.
    /// </summary>
    public class ParsovaniCarovehoKoduCwl : NrsCowley
    {
        public const char GroupSeparator = (char)29;

        public delegate void BeforeBarCodeParseHandler(object sender, BeforeBarCodeParseArgs e);

        public class BeforeBarCodeParseArgs : EventArgs
        {
            public string BarCode { get; set; }
            public string Type { get; internal set; }
            public int Sklad { get; internal set; }
            /// <summary>The dimension whose part is asked for.</summary>
            public SwiftDimension CodePart { get; internal set; }
            public bool IsGS1 { get; set; }
            public Dictionary<SwiftDimension, string> BarCodeParts { get; } = new Dictionary<SwiftDimension, string>();
            /// <summary>False when the extender has split the code itself.</summary>
            public bool ContinueParse { get; set; } = true;
        }

        public event BeforeBarCodeParseHandler BeforeBarCodeParseEvent;

        private BeforeBarCodeParseArgs _args;

        /// <summary>The parts of the code as rows (partName, value).</summary>
        public static DataTable GetCodeParts(string codeType, string codeValue, SwiftDimension dimension, int sklad, object caller = null)
        {
            using (ParsovaniCarovehoKoduCwl cowley = (ParsovaniCarovehoKoduCwl)NrsCowley.GetCowley(22264, "ParsovaniCarovehoKodu", 0))
            {
                // The goods part of a code is the goods number (richBoxvycisloPortin), under which the goods box reads it.
                cowley._args = _Args(codeType, codeValue, dimension == SwiftDimension.richBoxZbozi ? SwiftDimension.richBoxvycisloPortin : dimension, sklad);
                cowley.Initialize(0, caller as NrsCowley);
                cowley.ParamsOK = true;
                cowley.Run();
                return cowley._Parts();
            }
        }

        private static BeforeBarCodeParseArgs _Args(string codeType, string codeValue, SwiftDimension dimension, int sklad) => new BeforeBarCodeParseArgs
        {
            BarCode = codeValue ?? "",
            Type = codeType,
            Sklad = sklad,
            CodePart = dimension,
            IsGS1 = (codeType ?? "").IndexOf("GS1", StringComparison.OrdinalIgnoreCase) >= 0 || (codeValue ?? "").StartsWith("]C1") || (codeValue ?? "").IndexOf(GroupSeparator) >= 0
        };

        private Datastore _Parts()
        {
            Datastore parts = new Datastore("code_parts");
            parts.Columns.Add("partName", typeof(string));
            parts.Columns.Add("value", typeof(string));
            foreach (KeyValuePair<SwiftDimension, string> part in _args.BarCodeParts)
                parts.Rows.Add(part.Key.ToString(), part.Value);
            return parts;
        }

        /// <summary>The part of the code for the dimension; the whole code when it has no such part.</summary>
        public static string GetCodePart(string codeType, string codeValue, SwiftDimension dimension, int sklad, object caller = null)
        {
            string part = FindCodePart(dimension, GetCodeParts(codeType, codeValue, dimension, sklad, caller), false);
            return string.IsNullOrEmpty(part) ? codeValue : part;
        }

        /// <summary>The part of the dimension among the parts; with <paramref name="onlyPart"/> false an empty part is no part.</summary>
        public static string FindCodePart(SwiftDimension dimension, DataTable codeParts, bool onlyPart)
        {
            foreach (DataRow row in codeParts.Rows)
                if (Convert.ToString(row["partName"]) == dimension.ToString())
                {
                    string value = Convert.ToString(row["value"]);
                    if (onlyPart || !string.IsNullOrEmpty(value)) return value;
                }
            return null;
        }

        public void ParsovaniCarovehoKodu()
        {
            // The terminal client's RUN (barcode with tabs for group separators, typ, sklad) asks for every part of the
            // code, a code without parts being the undefined one; the parts are its output rows.
            bool klient = _args == null;
            if (klient)
                _args = _Args(Params.GetItemString(0, "typ", ""), Params.GetItemString(0, "barcode", "").Replace('\t', GroupSeparator), SwiftDimension.undefined, Params.GetItemInt32(0, "sklad", 0));
            BeforeBarCodeParseEvent?.Invoke(this, _args);
            if (_args.ContinueParse && _args.IsGS1)
                ParseGS1(_args.BarCode, _args.BarCodeParts);
            if (_args.BarCodeParts.Count == 0 && !string.IsNullOrEmpty(_args.BarCode))
                _args.BarCodeParts[_args.CodePart] = _args.BarCode;
            if (klient)
                OutputParams = _Parts();
        }

        /// <summary>Splits a GS1 code by the application identifiers of the GS1 mapping.</summary>
        public void ParseGS1(string barCode, Dictionary<SwiftDimension, string> parts)
        {
            Datastore mapping = SqlSelect.RetrieveDatastore("select ai, delka, dimenze from lcs.wms_gs1_mapovani_22");
            string code = barCode.StartsWith("]C1") ? barCode.Substring(3) : barCode;
            int position = 0;
            while (position < code.Length)
            {
                if (code[position] == GroupSeparator) { position++; continue; }
                DataRow found = null;
                foreach (DataRow row in mapping.Rows)
                {
                    string ai = Convert.ToString(row["ai"]);
                    if (ai.Length > 0 && string.CompareOrdinal(code, position, ai, 0, ai.Length) == 0 && (found == null || ai.Length > Convert.ToString(found["ai"]).Length))
                        found = row;
                }
                if (found == null) break;
                position += Convert.ToString(found["ai"]).Length;
                int end;
                if (found.IsNull("delka"))
                {
                    end = code.IndexOf(GroupSeparator, position);
                    if (end < 0) end = code.Length;
                }
                else
                    end = Math.Min(code.Length, position + Convert.ToInt32(found["delka"]));
                if (Enum.TryParse(Convert.ToString(found["dimenze"]), out SwiftDimension dimension))
                    parts[dimension] = code.Substring(position, end - position);
                position = end;
            }
        }
    }
}
