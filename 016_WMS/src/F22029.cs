/*
 * Manages a transport packaging document through an info tab for the master package, a grid of
 * packages to add and a grid of packages already packed. When no document exists,
 * CreateNewWmsDocument lets the user pick a master package and its subordinate packages and stores
 * them as a new document. The Přidat/Odebrat button repeats the subordinate selection for the
 * current shipment and refreshes its grid. The uzavirat_baleni parameter, read before the function
 * loads, enables a close-menu option that realizes the document and then runs a server function
 * with that value.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;
using System.Windows.Forms;
using System.Collections.Generic;
using Base;
using WMS;
using System.Data.SqlClient;
using XmlCommunicator;

namespace WMS
{
    class F22029 : FFunction
    {
        /// <summary>
        /// Value of uzavirat_baleni, 0 when absent; a positive value enables the extra close option
        /// and is sent to the closing server call.
        /// </summary>
        int _UzaviratBaleniParam;

        // Tab Master inforamce
        InfoTabPage _TabMasterInfo;
        // Tab Master balení
        GridTabPage _GridBaleniMaster;
        // Tab Slave balení
        GridTabPage _GridBaleniSlaves;
        WmsButton _BtnEditSlaves;

        public F22029(FunctionInfo fi, Hashtable ht) : base(fi, ht)
        { }

        protected override void AddControls()
        {
            // _TabMasterInfo
            _TabMasterInfo = new InfoTabPage("Transportní balení", 0);
            this._TabMasterInfo.SuspendLayout();
            TabControl.TabPages.Add(_TabMasterInfo);
            this.TabControl.ResumeLayout(false);

            // _GridBaleniSlaves
            TabControl.TabPages.Add(_GridBaleniSlaves = new GridTabPage("K přibalení", 1));
            _GridBaleniSlaves.SuspendLayout();
            _BtnEditSlaves = new WmsButton("Přidat/Odebrat");
            _BtnEditSlaves.Click += this._Btn_EditSlaves_Click;
            _GridBaleniSlaves.AddButtons(new WmsButton[] { _BtnEditSlaves });
            _GridBaleniSlaves.ResumeLayout(false);

            // _GridBaleniMaster
            _GridBaleniMaster = new GridTabPage("Již zabaleno", 2);
            this._GridBaleniMaster.SuspendLayout();
            TabControl.TabPages.Add(_GridBaleniMaster);
            this._GridBaleniMaster.ResumeLayout(false);
        }

        protected override void BeforeLoadFunction()
        {
            base.BeforeLoadFunction();
            this._UzaviratBaleniParam = Params.GetInt32Value("uzavirat_baleni", 0);
        }

        protected override void SetFormTitle()
        {
            // The title shows the shipment reference when there is one, and the base title
            // otherwise.
            if (!String.IsNullOrEmpty(this.DokladWMSArgs.ZasilkaRefer))
            {
                this.Text = this.Finfo.Nazev + " " + this.DokladWMSArgs.ZasilkaRefer;
            }
            else
            {
                base.SetFormTitle();
            }
        }

        protected override void CloseMenuAddItems(ref QuestionForm.MenuButtons menuButtons)
        {
            // The value 2 ties this button to the matching case in CloseMenuOnClick.
            if (_UzaviratBaleniParam > 0) menuButtons.Add("Ukončit a uzavřít balení", 2);
        }

        protected override void CloseMenuOnClick(int return_value, ref bool zavritFormular, ref bool pokracovat)
        {
            switch (return_value)
            {
                case 2:
                    // The form closes only when realizing and closing succeed; other return values
                    // leave both flags unchanged.
                    zavritFormular = _UkoncitAZavrit();
                    break;
            }
            return;
        }

        private bool _UkoncitAZavrit()
        {
            bool result = false;
            try
            {
                // The server call below runs only after the document was realized, and only an
                // exception from it turns result false.
                result = RealizeWmsDocument(true);
                if (result)
                {
                    var args = new XMLRunArgs(22806, 445);
                    args.SubjectID.Add(this.DokladWMSArgs.Zasilka.Value);
                    args.StoredParams.Add(new Record(1496, this._UzaviratBaleniParam));
                    XmlResult r;
                    XML.RunFunction(args, out r);
                }
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
                result = false;
            }
            return result;
        }  
      
        protected override bool ShowStornoOnClosing()
        {
            return true;
        }

        private void _Btn_EditSlaves_Click(object sender, EventArgs e)
        {
            try
            {
                Globals.DokladWMSArgs args = new Globals.DokladWMSArgs();
                args.DokladWMS = this.DokladWMSArgs.DokladWMS;
                args.FunkceWMS = this.DokladWMSArgs.FunkceWMS;
                args.Zasilka = (SqlInt32)this.DokladWMSArgs.Zasilka.Value;
                // The grid's current values go into the dialog's documents, and the packages
                // picked there become the new subordinate relations.
                args.PodrizenaBaleni.AddRelations(this._GetPodrizeneBaleni(this.DokladWMSArgs.Zasilka.Value, this._GridBaleniSlaves.GetValues()));
                int polDoklWMS;
                // The grid is refreshed only when the document update succeeds.
                if (Globals.InsertUpdateDokladWMS(args, out polDoklWMS)) this.RefreshTabPage(this._GridBaleniSlaves);
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
        }

        /// <summary>
        /// Opens a multi-select over tr_baleni, filtered by typ_baleni and the master package, and
        /// returns each picked value as SqlInt32; each value must convert with Convert.ToInt32.
        /// </summary>
        private List<SqlInt32> _GetPodrizeneBaleni(int master_baleni, ArrayList vybrano)
        {
            List<SqlInt32> result = new List<SqlInt32>();
            FMultiSelect.FCreateConfig config = new FMultiSelect.FCreateConfig(this.Finfo, "tr_baleni");
            config.ConfigXmlRun.UserDataParams.AddParameter("typ_baleni", Params.GetStringValue("typ_baleni", ""));
            config.ConfigXmlRun.UserDataParams.AddParameter("master_baleni", master_baleni);
            config.ConfigXmlRun.Documents.Add(vybrano);
            using (FMultiSelect ff = new FMultiSelect(config))
            {
                ArrayList selectedValues = ff.GetDocuments();
                foreach (var p in selectedValues)
                {
                    result.Add(Convert.ToInt32(p));
                }
            }
            return result;
        }

        protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
        {
            int nonSubjekt = Globals.VyberTransportnibaleni(0, Params.GetStringValue("typ_baleni", ""), true);
            // A pick of 0 or less leaves Zasilka unset, yet subordinate selection and the insert
            // still run with that value as master.
            if (nonSubjekt > 0) dokladArgs.Zasilka = (SqlInt32)nonSubjekt;
            dokladArgs.PodrizenaBaleni.AddRelations(_GetPodrizeneBaleni(nonSubjekt, null));
            return Globals.InsertUpdateDokladWMS(dokladArgs);
        }
    }
}
