/*
 * Extends the F22008 form so that its WMS document is bound to a goods item (Zdroj) and a position
 * (Umisteni1). Both values can arrive as call parameters at load. Otherwise the goods value is
 * taken from the collection tab once the user validates it. Either path fills DokladWMSArgs first
 * and then calls DohledejNeboZalozDokladWMS. The window title and the later goods-info lookups
 * read that same DokladWMSArgs.
 */
using System.Collections;
using System.Windows.Forms;
using System.Data.SqlTypes;

using Base;
using Base.Trace;
using XmlCommunicator;
using System;
using System.Drawing;

namespace WMS
{
    internal class F22015 : F22008 {
        #region "Methods"

        public F22015( FFunction.FunctionInfo fi, Hashtable ht)        
            : base( fi, ht ) {
        }

        #endregion
        #region "Event"
        protected override void BeforeLoadFunction() {
            base.BeforeLoadFunction();

            // This runs only when both "zbozi" and "pozice" were passed and no document exists
            // yet. Convert.ToInt32 throws if either value is not numeric.
            if ( Parametry != null && Parametry.Contains( "pozice" ) && Parametry.Contains( "zbozi" ) && ! DWMSExists ) {
                DokladWMSArgs.Zdroj = Convert.ToInt32( Parametry[ "zbozi" ] );
                DokladWMSArgs.Umisteni1 = Convert.ToInt32( Parametry[ "pozice" ] );

                DohledejNeboZalozDokladWMS();
            }
        }

        protected override void SetFormTitle() {
            if ( DokladWMSArgs.Umisteni1.IsNull || DokladWMSArgs.Zdroj.IsNull ) {
                Text = Finfo.Nazev;
            } else {
                // Example: Umisteni1Refer "A-01", ZdrojRefer "4711" and function name "Příjem"
                // give "(A-01,4711) Příjem".
                Text = string.Format( "({0},{1}) {2}", DokladWMSArgs.Umisteni1Refer, DokladWMSArgs.ZdrojRefer, Finfo.Nazev );
            }
        }

        protected override void _TabSber_ValidateStateChanged( FormTabPage sender, FormTabPage.ValidateStateArgs arg ) {
            // Kmenova-polozka items and validated input are handled here; every other case goes to
            // the base handler.
            if ( sender.PolozkaWMS == XmlCommunicator.XmlCommunicator.C_trida_kmenova_polozka || arg.Validated ) {
                // The first goods value entered while no document exists sets Zdroj from the tab's
                // ZIA and then looks up the document. If that fails, the error is reported and the
                // tab is reset so the goods can be entered again.
                if ( arg.Key == FFunction.WMSTextBoxesEnum.zbozi && ! DWMSExists && DokladWMSArgs.Zdroj.IsNull ) {
                    DokladWMSArgs.Zdroj = sender.ZIA.CisloSubjektu;
                    try {
                        DohledejNeboZalozDokladWMS();
                    } catch ( System.Exception exc ) {
                        Globals.CatchEx( exc, null );
                        ResetFormTabPage( sender );
                    }
                } else {
                    // Once Zdroj is positive, goods info in the basic unit is reloaded into this
                    // key's rich box, but only when that box exists and is editable.
                    if ( DokladWMSArgs.Zdroj > 0 ) {
                        RichBox memoMJ = sender.WMSRichBoxy[ arg.Key ];
                        if ( memoMJ != null && memoMJ.EditMode != RichBoxEditMode.ReadOnly ) {
                            int zbozi = DokladWMSArgs.Zdroj.Value;
                            sender.GetZboziInfo( ref zbozi, zbozi, GetParamMJ( Globals.TypMerneJednotky.Zakladni ), false, DokladWMSArgs.DokladWMS, Finfo.Funkce );
                        }
                    }
                }
            } else {
                base._TabSber_ValidateStateChanged( sender, arg );
            }
        }

        protected override void _TabSber_ShowTextBox( FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e ) {
            base._TabSber_ShowTextBox( sender, ref e );
            // The goods box is always shown, whatever the base handler decided, because Zdroj is
            // picked from it above.
            if ( e.Key == FFunction.WMSTextBoxesEnum.zbozi )
                e.ShowBox = true;
        }

        protected override void Barvicky(System.Windows.Forms.Control control) {
            if (Caller.GetType() != typeof(FModul)) {
                CustomColor = Color.FromArgb(153, 204, 255);
            }
            base.Barvicky(control);
        }

        #endregion
    }
}
