/*
 * Info screen that turns a scanned or passed code into a subject through Globals.GetZdroj and
 * shows the found name in the window title. ProcessParametres passes any incoming reference to
 * ProcessBarcode, and GetParameterValue turns a code into the subject number and fills the text
 * box. When configuration allows it, an extra button reads a catalogue number and runs a server
 * function for the current Subject. If that call returns records and a print template is
 * configured, the records are printed. SetShortCutParams hands the resolved Subject to shortcut
 * functions.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using WMS.Properties;
using BarCodeScanner;
using Base.Trace;

namespace WMS {
	/// <summary>
	/// Summary description for F22003.
	/// </summary>
	internal class F22003 : FInfo {
		public F22003(FFunction.FunctionInfo fi, Hashtable ht)
			: base(fi, ht) {
            
		}

        protected override void AddButtons(ArrayList buttons, ArrayList menuItems) {
            base.AddButtons(buttons, menuItems);
            // The button is added for any value of "katalogova_cisla" other than "N", and it is
            // left out when the parameter is missing, because the default is "N".
            if (!Params.GetStringValue("katalogova_cisla", "N").Equals("N")) {

                FunctinControlGroup items = CreateFunctionControls(Base.Message.GetMessage("Nové kat. číslo"),
                 new EventHandler(_KatalogoveCislo_Click), "katalog");
                buttons.Add(items.Button);
                menuItems.Add(items.MenuItem);
            }
        }

      

        //#####################################
        // Akce

        private void _KatalogoveCislo_Click(object sender, EventArgs e) {
            try {
                string kat_cislo = string.Empty;
                // Only the value "C" turns on the flag passed to the input form; any other value
                // that is not "N" still shows the button but opens the form with the flag off.
                bool CarovyKod = Params.GetStringValue("katalogova_cisla", "N").Equals("C");
                using (var dlg = new WmsInputForm(Base.Message.GetMessage("Zadejte katalogové číslo"), CarovyKod, true, FFunction.WMSTextBoxesEnum.zbozi, true)) {
                    var res = dlg.ShowDialog();
                    // Cancelling leaves before the server call, and the text box is not refocused.
                    if (res == DialogResult.Cancel) return;
                    kat_cislo = dlg.Value;
                }
                
                // The request is sent for this screen's class (InfoClassNumber returns 343) with
                // the current Subject, which is added even when no subject has been resolved yet.
                XmlCommunicator.XMLRunArgs args = new XmlCommunicator.XMLRunArgs(22780, InfoClassNumber());
                args.Parametry.Add("kat_cislo", kat_cislo);
                // The number type comes from "typ_kat_cisla" and falls back to "E".
                args.Parametry.Add("typ_cisla", Params.GetStringValue("typ_kat_cisla", "E"));
                args.SubjectID.Add(Subject);
                XmlCommunicator.XmlResult res2;
                // Printing needs all three: a successful call, at least one returned record, and a
                // "sablona_katalog" relation whose subject is above zero; otherwise the result is
                // dropped.
                if (XML.RunFunction(args, out res2)) {
                    if (res2.ResultedRecords.Count > 0) {
                        var tiskSablona = Params.GetRelationValue("sablona_katalog");
                        if (tiskSablona.Subjekt > 0) {
                            // Unconfigured values fall back to one copy and an empty printer name.
                            int pocet_kopii = Params.GetInt32Value("pocet_kopie", 1);
                            string tiskarna = Params.GetStringValue("tiskarna", "");

                            Globals.TiskDokladu(392, "", tiskSablona.Subjekt, tiskSablona.Nazev, tiskarna, pocet_kopii, res2.ResultedRecords, false, false);
                        }
                        
                    }
                }

                FocusTextbox();
            } catch (Exception exc) {
                // Errors from the dialog, the server call or printing are reported through CatchEx
                // instead of leaving the click handler.
                Globals.CatchEx(exc, null);
            }
        }

        #region Overrides
        protected override void BtnOK_Click() {

        }

        protected override bool ShowInputBox() {
            return true;
        }

        protected override bool ShowButtons() {
            return false;
        }

        protected override int InfoClassNumber() {
            return 343;
        }

        protected override void SetShortCutParams(FFunction.FunctionInfo fi, ref Hashtable par) {
            
            // The goods key is added only once a subject has been resolved; Hashtable.Add throws
            // if par already holds that key.
            if (Subject > 0)
                par.Add("KEY_OS_ZBOZI", Subject);

            base.SetShortCutParams(fi, ref par);
        }

        protected override void ProcessParametres(Hashtable ht) {
            string zdroj = null;
            // A missing table or missing reference key leaves zdroj null, and then nothing is
            // processed.
            if (ht != null && ht.Contains(HT_KEY_REFERENCE))
                zdroj = ht[HT_KEY_REFERENCE].ToString();

            if (!string.IsNullOrEmpty(zdroj))
                ProcessBarcode(zdroj);
        }

        protected override string GetParameterName() {
            return ":zdroj";
        }

        protected override int GetParameterValue(string barcode, BarCodeTypes CodeType) {
            int cislo_subjektu = 0;
            string info = "";

            string sarze, zdroj;
            int sarze_class;

            UserDataParams UserParams = new UserDataParams();
            UserParams.AddParameter("wms_doklad", DokladWMSArgs.DokladWMS);
            UserParams.AddParameter("sklad", Cache.Sklad);

            // GetZdroj returns the source type and, through out parameters, the batch class and
            // the cleaned source code; a zero type skips the info lookup, so the method returns 0.
            int typZdroje = Globals.GetZdroj(barcode, CodeType, this, out sarze_class, out sarze, out zdroj, null);
            if (typZdroje != 0) {
                Globals.ZboziInfoArgs zia;
                Globals.GetZboziInfo(sarze_class, typZdroje, Globals.TypMerneJednotky.Zakladni, out zia, "", Finfo.Funkce);
                info = zia.ReferNazev;
                cislo_subjektu = zia.CisloSubjektu;
            }

            // The text box gets the zdroj value from GetZdroj even when no type was found.
            TextBoxValue = zdroj;
            // With Nazev "Info" and no info found, the title becomes "Info: ".
            this.Text = Finfo.Nazev + ": " + info;

            return cislo_subjektu;
        }
        #endregion

    }
}
