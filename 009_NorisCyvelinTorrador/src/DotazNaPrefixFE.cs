/*
 * Drives the structured-number dialog for a stock card's prefix. When the form control is prepared
 * or the prefix relation changes, and the chosen prefix is flagged for structured numbers, it
 * opens the VytvoreniStrukturovanehoCisla dialog with the same class and folder. It then copies
 * the dialog's reference into the doplnek parameter. Cancelling clears doplnek and the session
 * structured-number entry and stops the process. Changing the prefix first drops any earlier
 * session entry, so an old result is not applied to the card.
 */
using System;
using System.Linq;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.UI;
using Noris.UI.DynamicPage_Data;

namespace Noris.Cyvelin.Torrador
{
    /// <summary>Přepisovatelná funkční pilota pro změnu spuštění finalního minidialogu.</summary> 
    public class DotazNaPrefixFE : IFunctionExtender
    {
        private NrsCowley _Cwl => (__Cwl is null || !__Cwl.IsAlive ? null : __Cwl.Target) as NrsCowley;

        public void Register(IEnableFunctionExtenders sender, FunctionExtenderEventArgs e)
        {
            __Cwl = new WeakReference(sender);

            _Cwl.SetControlParamsEvent += new NrsDynamicPage.SetControlParamsEventHandler(SetControlParamsEvent);
            _Cwl.RelationChangedAfterEvent += new RelationChangedEventHandler(RelationChangedAfterEvent);
        }

        private void SetControlParamsEvent(object sender, NrsDynamicPage.SetControlParamsEventArgs e)
        {
            if (e.Control is DataForm df)
            {
                // Only controls whose id contains Form trigger the dialog, and only when a prefix
                // is already chosen.
                if (df.ControlId.Contains("Form"))
                    if (Param_Prefix > 0)
                        VytvorStrukturovaneCislo();
            }
        }

        protected string Param_DoplnkoveZnaky
        {
            get => _Cwl.Params.GetItem<string>(0, "doplnek");
            set => _Cwl.Params.SetItem<string>(0, "doplnek", value);
        }

        protected int Param_Prefix => _Cwl.Params.GetRelation(0, "prefix");

        /// <summary>
        /// N is the default both when no prefix is set and when the attribute is missing, so only
        /// an explicit A counts.
        /// </summary>
        protected bool IsStrukturovaneCislo
        {
            get
            {
                string strukturovaneCislo = "N";
                if (Param_Prefix > 0)
                    strukturovaneCislo = SqlSelect.GetAttribute<string>(557, Param_Prefix, "strukturovane_cislo", AttributeTypes.String2, "N");
                return strukturovaneCislo == "A";
            }
        }

        private void RelationChangedAfterEvent(object sender, RelationChangedEventArgs e)
        {
            switch (e.RelationData.RelationColumnName)
            {
                case "prefix":
                    if (Current.Session.UserData.ContainsKey("StrukturovaneCisloKKZM"))
                        Current.Session.UserData.Remove("StrukturovaneCisloKKZM");
                    VytvorStrukturovaneCislo();
                    break;
            }
        }

        protected void VytvorStrukturovaneCislo()
        {
            // Non-interactive runs skip the dialog entirely, leaving doplnek as it is.
            if (!_Cwl.Interactive) return;
            if (!this.IsStrukturovaneCislo) return;

            using (INrsCowley c = NrsCowley.GetCowley(_Cwl.ClassNumber, "VytvoreniStrukturovanehoCisla", _Cwl.FolderNumber, false))
            {
                // The dialog is initialized with the caller instance, so it works on the same
                // card.
                c.Initialize(_Cwl.Caller as NrsInstance);
                c.RunDialog();
                if (!c.ParamsOK)
                {
                    Param_DoplnkoveZnaky = null;
                    if (Current.Session.UserData.ContainsKey("StrukturovaneCisloKKZM"))
                        Current.Session.UserData.Remove("StrukturovaneCisloKKZM");
                    Message.StopProcess();
                }
                Param_DoplnkoveZnaky = c.Params.GetItem<string>(0, "reference");
            }
        }

        private System.WeakReference __Cwl = null;
    }
}
