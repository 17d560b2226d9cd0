/*
 * Location info screen built on FInfo. A typed or scanned code is resolved to a position id
 * through a selection helper, that id becomes the ':misto' SQL parameter for the tabs, and the
 * text box shows the returned location text. When Cache.PodporaKardex is set, an extra action
 * button sends the current position to a kardex tower, and its visibility follows Subject and
 * Globals.JePoziceKardex each time functions are re-enabled. OK and cancel buttons are never
 * created because ShowButtons returns false. Shortcuts to a manual move pass the shown location as
 * the source.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using BarCodeScanner;
using Base;
using Base.Trace;
using Base.ExternalFunctions;
using XmlCommunicator;
using Message = Base.Message;

namespace WMS
{
    internal class F22004 : FInfo
    {
        #region promene

        /// <summary>
        /// Stays null when kardex support is off, which is why EnableFunctions checks it before
        /// use.
        /// </summary>
        private WmsButton _KardexBut;

        #endregion

        public F22004(FunctionInfo fi, Hashtable ht)
            : base(fi, ht)
        {
        }

        protected override void EnableFunctions()
        {
            // Runs first so every registered action, kardex included, gets Enabled set from
            // Subject > 0. Visibility of the kardex button is then decided here on top of that.
            base.EnableFunctions();

            if (this._KardexBut != null)
            {
                if (this.Subject > 0)
                {
                    // Shown only for a selected position that Globals.JePoziceKardex accepts; a
                    // Subject of 0 or less hides it.
                    if (Globals.JePoziceKardex(this.Subject))
                        this._KardexBut.Visible = true;
                    else this._KardexBut.Visible = false;
                }
                else this._KardexBut.Visible = false;
            }
        }
        
        protected override void AddButtons(ArrayList buttons, ArrayList menuItems)
        {
            // Base buttons are added first, so the kardex button comes after any print and run
            // buttons in the panel and menu.
            base.AddButtons(buttons, menuItems);

            if (Cache.PodporaKardex)
            {
                // CreateFunctionControls also registers the pair under the code 'kardex' in
                // ActionControls, so the base EnableFunctions toggles it like the other actions.
                FunctinControlGroup ctrl = this.CreateFunctionControls(Message.GetMessage("Přivolat kardex pozici"),
                        this._Kardex_Click, "kardex");

                this._KardexBut = ctrl.Button;

                buttons.Add(ctrl.Button);
                menuItems.Add(ctrl.MenuItem);
            }
        }

        private void _Kardex_Click(object sender, EventArgs e)
        {
            try
            {
                // The first request sends the operator, the current position and 'uvolnit' set to
                // A.
                XMLRunArgs runArgs = new XMLRunArgs(
                        (int)WMSFunkce.Parametry_SetParams, (int)XMLRelationEnum.parametry);
                runArgs.Parametry.Add("operator", Cache.UserId);
                runArgs.Parametry.Add("pozice", this.Subject);
                runArgs.Parametry.Add("uvolnit", "A");

                XmlResult result;
                if (XML.RunFunction(runArgs, out result))
                {
                    // Assumes at least one output row; an empty result throws here and ends in
                    // Globals.CatchEx.
                    string status = result.OutputParams.Rows[0]["status"].ToString();

                    // Only the BUSSY status prompts for a tower login; any other status ends the
                    // handler with no further call.
                    if (status == "BUSSY")
                    {
                        using (WmsInputForm detail = new WmsInputForm(
                                Message.GetMessage("Přihlášení ke kardexové věži"), 
                                false, true, FFunction.WMSTextBoxesEnum.undefined, false))
                        {
                            if (detail.ShowDialog() == DialogResult.OK)
                            {
                                // An empty name raises a message exception, and cancelling the
                                // dialog raises FSilentException; both are handled by the catch
                                // below.
                                if (string.IsNullOrEmpty(detail.Value))
                                    throw new FFunctionException("Název kardexové věže musí být zadán.");

                                // The same runArgs are sent again, now carrying the tower name
                                // alongside the original three parameters.
                                runArgs.Parametry.Add("prihlaseni_veze", detail.Value);

                                if (!XML.RunFunction(runArgs, out result))
                                    throw new FSilentException();
                            }
                            else throw new FSilentException();
                        }
                    }  
                }
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
        }

        /// <summary>
        /// Empty because this form never creates the OK button.
        /// </summary>
        protected override void BtnOK_Click()
        {
        }

        protected override bool ShowInputBox()
        {
            return true;
        }

        protected override bool ShowButtons()
        {
            return false;
        }

        protected override int InfoClassNumber()
        {
            return (int)Tridy.Umisteni;
        }

        protected override void SetShortCutParams(FunctionInfo fi, ref Hashtable par)
        {
            switch (fi.StdFunkce)
            {
                // Unlike the InfoSubjekt case, the base copy of Parametry and the PODKLAD key are
                // not added here; only the source location text and the flag go in. Functions
                // other than these two cases receive nothing from this form.
                case WMSFunkce.PresunRucni:
                    par.Add(HT_POZICE_ODKUD, TextBoxValue);
                    par.Add(HT_KEY_FIND_IN_PROCESS_DOCUMENTS, false);	// UIN \ 0000168: Formulář pozice – F>5 – do v rámci vstupních parametrů funkce nedopředávat PODKLAD. Seznam dokladů se na formuláři, kam funkce skočila, má zobrazit v plném rozsahu.
                    break;
                case WMSFunkce.InfoSubjekt:
                    base.SetShortCutParams(fi, ref par);
                    break;
            }
        }

        protected override void ProcessParametres(Hashtable ht)
        {
            if (ht != null)
            {
                if (ht.Contains(HT_KEY_SUBJECT))
                {
                    // Subject is given directly. The empty barcode skips GetParameterValue, so the
                    // preset id is kept, only becomes the SQL parameter and refreshes the tabs.
                    this.Subject = Others.ConvertToInt(ht[HT_KEY_SUBJECT], 0);
                    this.ProcessBarcode(string.Empty);
        
                    if (ht.Contains(HT_KEY_REFERENCE))
                    {
                        // Set after ProcessBarcode because that call overwrites the text box with
                        // the empty barcode.
                        TextBoxValue = ht[HT_KEY_REFERENCE].ToString();
                    }
                }
                else if (ht.Contains(HT_KEY_REFERENCE))
                {
                    // Only a reference is given, so it is resolved like a typed code; an empty one
                    // leaves the form without a subject.
                    string s = ht[HT_KEY_REFERENCE].ToString();

                    if (!string.IsNullOrEmpty(s))
                        this.ProcessBarcode(s);
                }
            }            
        }

        protected override string GetParameterName()
        {
            return ":misto";
        }
        protected override int GetParameterValue(string barcode, BarCodeTypes CodeType)
        {
            string ret_umisteni;
            // The returned id is the new Subject, and _ProcessBarcode only turns it into an SQL
            // parameter when it is above 0. The location text comes back through ret_umisteni and
            // replaces the raw code in the box.
            int nove_misto = Globals.VyberDokladu("get_umisteni", barcode, (UserDataParams)null,
                this, out ret_umisteni, Message.GetMessage("Výběr pozice"));

            TextBoxValue = ret_umisteni;
            return nove_misto;
        }
    }
}
