/*
 * Configures the FSber collection screen for one function. It shows the location checkbox,
 * protects the location box when the goods have a default location, and shows the serial-number
 * and batch boxes only when the goods track them and either the source class is 211 or the
 * evidovat_vc parameter is "A". It fixes the item type to "S", uses the document unit, turns
 * quantity checking on and always offers storno on closing. New WMS documents get their source
 * selected before they are inserted.
 */
using System;
using System.Collections;

namespace WMS
{
    class F22009 : FSber
    {

        public F22009(FFunction.FunctionInfo fi, Hashtable ht)
            : base(fi, ht)
        {
        }

        #region FSber

        protected override void ShowCheckBox(Object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
        {
            switch (e.Key)
            {
                case WMSTextBoxesEnum.umisteni1:
                    e.ShowCheckBox = true;
                    break;
            }
        }

        protected override void ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
        {
            switch (e.Key)
            {
                case WMSTextBoxesEnum.umisteni1:
                    // A positive default location marks the location box as protected, so the
                    // stored location is the one used.
                    if (sender.ZIA.UmisteniDef > 0)
                    {
                        e.EditMode.Protekovany = true;
                    }
                    break;
                case WMSTextBoxesEnum.vyrobni_cislo:
                    // Tracking must be "V", and then either the source class must be 211 or
                    // evidovat_vc must be "A". Because PodkladClassNumber defaults to 210, a
                    // function with neither parameter set hides the box.
                    if (TabSber.ZIA.SledovatVyrobniCislo == "V"
                        && (PodkladClassNumber == 211 ||Params.GetStringValue("evidovat_vc", "N") == "A"))
                    {
                        e.ShowBox = true;
                    }
                    break;
                case WMSTextBoxesEnum.sarze:
                    if (TabSber.ZIA.SledovatVyrobniSarzi == "V"
                        && (PodkladClassNumber == 211 || Params.GetStringValue("evidovat_vc", "N") == "A"))
                    {
                        e.ShowBox = true;
                    }
                    break;
            }
            // LoadDefaults receives the edit mode after the switch has already set its flags.
            LoadDefaults(sender, e.Key, ref e.EditMode);
        }

        protected override int PodkladClassNumber
        {
            get
            {
                // Falls back to 210 when the PAR_PODKLAD parameter is absent.
                return Params.GetInt32Value(PAR_PODKLAD, 210);
            }
        }

        protected override string GetTypPolozky()
        {
            return "S";
        }

        protected override Globals.TypMerneJednotky GetTypMerneJednotky()
        {
            return GetParamMJ(Globals.TypMerneJednotky.Dokladova);
        }

        #endregion

        
        /// <summary>
        /// This code is what the base class uses for its all-issued check in this function.
        /// </summary>
        protected override string JeVseVydanoCode()
        {
            return "je_vydano_storno";
        }

        protected override bool ShowStornoOnClosing()
        {
            return true;
        }

        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            // dokladArgs is passed by ref so the source chosen here reaches the insert on the next
            // line.
            VyberPodklad2DokladWMS(ref dokladArgs);
            return Globals.InsertUpdateDokladWMS(dokladArgs);
        }

        protected override bool KontrolovatMnozstvi
        {
            get
            {
                return true;
            }
        }

        protected override int NewEntryUmisteni1(FormTabPage tabSber, string typ)
        {
            // New entries use the goods' default location; without one, the location in the box.
            return tabSber.ZIA.UmisteniDef > 0 ? tabSber.ZIA.UmisteniDef : base.NewEntryUmisteni1(tabSber, typ);
        }
    }
}
