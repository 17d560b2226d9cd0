/*
 * Specializes the F22008 form by switching off several base features (the position-difference
 * page, the extra button, storno on closing, creating new documents) and by tracking whether the
 * umisteni1 field has been validated. _TabSber_ValidateStateChanged stores that state in
 * _ValidUmisteni1. LoadDefaults reads it to decide whether the field is unlocked and must be
 * confirmed. OnClosing uses it to choose between its own two-button question and the base closing
 * logic. ResetFunction clears it again when KontrolaPozice is set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Base;
using System.Data.SqlTypes;
using XmlCommunicator;

namespace WMS
{
    class F22017 : WMS.F22008
	{
        /// <summary>
        /// Starts false, so until umisteni1 validates, closing shows the question instead of the
        /// base logic; written by the validation event and by ResetFunction.
        /// </summary>
        private bool _ValidUmisteni1 = false;

        public F22017(FunctionInfo fi, Hashtable ht) : base(fi, ht)
		{
		}

        protected override void CreatePagePoziceRozdil()
        {}

        protected override void AddButonToNasnimane()
        {}

        protected override bool ShowStornoOnClosing()
        {
            return false;
        }

        protected override bool RealizeCheck()
        {
            return true;
        }

        protected override void SetShortCutParams(FunctionInfo fi, ref Hashtable par)
        {
            // InfoZbozi and InfoPozice shortcuts receive no parameters from the base; every other
            // function falls through to the base implementation.
            switch (fi.StdFunkce)
            {
                case WMSFunkce.InfoZbozi:
                case WMSFunkce.InfoPozice:
                    break;
                default:
                    base.SetShortCutParams(fi, ref par);
                    break;
            }
        }

        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            // Thrown whenever the base asks for a new WMS document, so no document is ever created
            // from this form.
            throw new FFunctionException("Doklady inventury nelze zakládat v terminálu.");
        }

        protected override void ConfigRozpracovane(ref FSelect.Config config)
        {
            config.Buttons = FSelect.ButtonsEnum.OkStorno;
            config.AllowBarCodeRead = true;
        }

        protected override bool HledatDalsiRozpracovane()
        {
            return true;
        }

        protected override void LoadDefaults(FormTabPage tabPage, WMSTextBoxesEnum key,
            ref EditMode mode)
        {
            base.LoadDefaults(tabPage, key, ref mode);

            if (key == WMSTextBoxesEnum.umisteni1)
            {
                // SqlBoolean comparison: a null Umisteni1 yields SqlBoolean.Null, which the if
                // treats as false, so the kardex lookup runs only for a value above zero.
                SqlBoolean b = DokladWMSArgs.Umisteni1 > 0;
                if (b) b &= Globals.JePoziceKardex(DokladWMSArgs.Umisteni1.Value);
                if (b)
                {
                    // A kardex position gets the note and lets Enter validate an empty text.
                    mode.DefaultNote = "[KARDEX]";
                    mode.ValidateEmptyTextOnEnter = true;
                }

                // b is reused: the field may be unlocked only when KontrolaPozice is true and
                // Umisteni1 is non-null and above zero.
                b = KontrolaPozice && !DokladWMSArgs.Umisteni1.IsNull;
                if (b) b &= DokladWMSArgs.Umisteni1 > 0;
                if (b)
                {
                    // The field is made editable and marked as needing confirmation only while it
                    // has not validated yet; after validation the base mode is kept.
                    if (!_ValidUmisteni1)
                    {
                        mode.ReadOnly = false;
                        mode.Potvrzovany = true;
                    }
                }
            }
        }

        protected override void _TabSber_ValidateStateChanged(FormTabPage sender,
            FormTabPage.ValidateStateArgs arg)
        {
            base._TabSber_ValidateStateChanged (sender, arg);

            switch (arg.Key)
            {
                case WMSTextBoxesEnum.umisteni1:
                    _ValidUmisteni1 = arg.Validated;
                    break;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                // Without a validated umisteni1 the base closing logic is skipped: choosing Zpět
                // (-1) cancels the close, while Přerušit (0) or any other result lets the form
                // close.
                if (!_ValidUmisteni1)
                {
                    QuestionForm.Config qc = new QuestionForm.Config();
                    qc.Popis = Message.GetMessage("Uzavření - {0}", Finfo.Nazev);
                    qc.Buttons.Add(Message.GetMessage("Přerušit"), 0);
                    qc.Buttons.Add(Message.GetMessage("Zpět"), -1);

                    int r;
                    r = QuestionForm.Show(qc);
                    switch (r)
                    {
                        case -1:
                            e.Cancel = true;
                            break;
                        default:
                            break;
                    }
                }
                else base.OnClosing(e);
            }
            catch (Exception ex)
            {
                // A failure while asking keeps the form open.
                Globals.CatchEx(ex);
                e.Cancel = true;
            }
        }

        protected override void ResetFunction()
        {
            // Clearing before the base reset makes the next pass start unvalidated; without
            // KontrolaPozice the previous state is kept.
            if (KontrolaPozice) _ValidUmisteni1 = false;

            base.ResetFunction();
        }

    }
}
