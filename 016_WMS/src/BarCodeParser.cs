/*
 * Splits a scanned barcode into named WMS field values by sending it to a remote XML function. The
 * returned part/value pairs are cached in a dictionary keyed by the text-box enum. Parse must run
 * before any lookup, and it clears the previous results, so GetWMSattribute only ever sees the
 * latest barcode's parts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using XmlCommunicator;
using BarCodeScanner;
using Base;

namespace WMS
{
    public class BarCodeParser
    {
        /// <summary>
        /// Holds the parts of the most recent Parse only; each key appears at most once because
        /// entries are added with Add.
        /// </summary>
        Dictionary<FFunction.WMSTextBoxesEnum, string> _WmsAtributes;

        public BarCodeParser()
        {
            _WmsAtributes = new Dictionary<FFunction.WMSTextBoxesEnum, string>();
        }

        /// <summary>
        /// Returns the part stored for key. When key is missing and undefined is true, it returns
        /// the part stored under the undefined key, so a barcode that came back only as "undefined"
        /// answers every key with that value. Otherwise it returns an empty string.
        /// </summary>
        public string GetWMSattribute(FFunction.WMSTextBoxesEnum key, Boolean undefined)
        {
            if (_WmsAtributes.ContainsKey(key))
                return _WmsAtributes[key];
            else if (undefined && _WmsAtributes.ContainsKey(FFunction.WMSTextBoxesEnum.undefined))
                return _WmsAtributes[FFunction.WMSTextBoxesEnum.undefined];
            else 
                return String.Empty;
        }

        public void Parse(string code, BarCodeTypes bct)
        {
            // Clearing first means a null or empty code, or a failed call, leaves no values from
            // the previous scan behind.
            _WmsAtributes.Clear();
            if (!String.IsNullOrEmpty(code))
            {
                XMLRunArgs args = new XMLRunArgs(22926, 22321);
                // Control character 29 in the scanned text is sent as a tab.
                args.Parametry.Add("barcode", code.Replace(Convert.ToChar(29), '\t'));
                args.Parametry.Add("typ", bct.ToString("G"));
                args.Parametry.Add("sklad", Cache.Sklad);

                try
                {
                    XmlResult result;
                    if (XML.RunFunction(args, out result))
                    {
                        DataTable tab = result.OutputParams;

                        for (int i = 0; i < tab.Rows.Count; i++)
                        {
                            // Enum.Parse is case-sensitive here, so an unknown partName throws.
                            // The catch below then ends the loop, and the rows added before it
                            // stay in the dictionary.
                            FFunction.WMSTextBoxesEnum key = (FFunction.WMSTextBoxesEnum)Enum.Parse(typeof(FFunction.WMSTextBoxesEnum), tab.Rows[i]["partName"].ToString(), false);
                            string value = tab.Rows[i]["value"].ToString();

                            if (key == FFunction.WMSTextBoxesEnum.zbozi)
                            {
                                // Leading zeros are stripped from the goods code, e.g. "000123"
                                // becomes "123" and "000" becomes an empty string.
                                value = value.TrimStart(new char[] { '0' });
                            }

                            // A second row with the same partName makes Add throw, which also ends
                            // the loop through the catch.
                            _WmsAtributes.Add(key, value);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Errors are passed to CatchEx instead of being rethrown, so the caller only
                    // sees whatever parts were stored before the failure.
                    Globals.CatchEx(exc);
                }
            }
        }

    }
}
