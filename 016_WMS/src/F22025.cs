/*
 * Info screen whose subject is chosen from a configurable selection list, filtered by the scanned
 * text, while the class number comes from the PAR_TRIDA parameter. GetParameterValue opens the
 * list, returns the picked subject number and shows the picked row's second column in the text
 * box. ProcessParametres can preset either the subject or a reference from the incoming context
 * table, under a key named by configuration.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Base;
using Base.Trace;
using WMS.Properties;

namespace WMS
{
    /// <summary>
    /// Summary description for F22025.
    /// </summary>
    internal class F22025 : FInfo
    {
        public F22025(FFunction.FunctionInfo fi, Hashtable ht)
            : base(fi, ht)
        {
        }

        #region Overrides
        protected override int InfoClassNumber()
        {
            // When PAR_TRIDA is not configured the class number is 0.
            return Params.GetInt32Value(PAR_TRIDA, 0);
        }

        protected override bool ShowInputBox()
        {
            return true;
        }

        protected override bool ShowButtons()
        {
            return false;
        }

        protected override void BtnOK_Click()
        {
        }

        protected override string GetParameterName()
        {
            return ":cislo_subjektu";
        }

        protected override int GetParameterValue(string barcode, BarCodeScanner.BarCodeTypes CodeType)
        {

            int cislo_subjektu = 0;
            int numFunkce = (int)Finfo.StdFunkce;
            // By default the selection list is named after the standard function number, so
            // StdFunkce 5 uses the list "5" and the template key "5_sablona".
            string selekt = numFunkce.ToString();


            string configSelectPodklad = Params.GetStringValue("select_podklad", "");
            if (string.IsNullOrEmpty(configSelectPodklad))
            {
                // Without its own list, a function that has a positive "<number>_sablona" template
                // but no "poradac" folder is stopped with an error before any list opens.
                if (Params.GetInt32Value(numFunkce + "_sablona", 0) > 0 && Params.GetInt32Value("poradac", 0) == 0)
                    throw new FFunction.FFunctionException("V konfiguraci funkce není navázán pořadač.");
            }
            else
                selekt = "select_podklad";


            FSelect.Config selConfig = new FSelect.Config(selekt, FSelect.ButtonsEnum.OkStorno, false, true);
            selConfig.ConfigXmlRun.UserDataParams.AddParameter("funkceWMS", Finfo.Funkce);
            // The scanned text is passed as the reference that prefills or filters the list.
            selConfig.Reference = barcode;
            selConfig.Nadpis = Finfo.Nazev;
            using (FSelect fselect = new FSelect(selConfig))
            {
                cislo_subjektu = fselect.GetIntValue;
                // Only a positive pick with at least two result columns replaces the text box,
                // which then shows column 1 in upper case; a cancelled pick returns 0 and leaves
                // the text box unchanged.
                if (cislo_subjektu > 0 && fselect.SelectedRow.Table.Columns.Count > 1)
                    TextBoxValue = fselect.SelectedRow[1].ToString().ToUpper();
            }
            return cislo_subjektu;
        }

        protected override void ProcessParametres(Hashtable ht)
        {
            // The context key name comes from "kontext_subjekt" and falls back to
            // "kontext_reference".
            string paramName = Params.GetStringValue("kontext_subjekt", string.Empty);
            if (string.IsNullOrEmpty(paramName))
                paramName = Params.GetStringValue("kontext_reference", string.Empty);

            if (ht.ContainsKey(paramName))
            {
                Object value = ht[paramName];
                // A key ending in "REFER" holds a reference and is treated like scanned text; any
                // other key holds a subject number.
                if (paramName.EndsWith("REFER"))
                    ProcessBarcode(value.ToString());
                else
                {
                    // The number is stored first, so ProcessBarcode runs with an empty code on the
                    // preset Subject.
                    Subject = Others.ConvertToInt(value, 0);
                    ProcessBarcode(String.Empty);

                    // For the podklad key, the matching reference value, if present, replaces the
                    // text box after processing.
                    if (paramName.Equals(HT_KEY_PODKLAD) && ht.Contains(HT_KEY_PODKLAD_REFER))
                    {
                        TextBoxValue = ht[HT_KEY_PODKLAD_REFER].ToString();
                    }
                }
            }
        }

        #endregion

    }
}
