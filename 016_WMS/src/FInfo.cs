/*
 * Abstract base for info forms that show one selected subject. AddControls builds up to four tab
 * pages from the zalozka_/typ_ parameters, an action panel and menu from AddButtons, and
 * optionally an input text box. A scanned code or Enter in the box goes through _ProcessBarcode:
 * the subclass's GetParameterValue resolves the code to Subject, which is stored in SqlParams
 * under GetParameterName before the visible tab refreshes and EnableFunctions runs. Subject,
 * SqlParams and _ActionControls are the shared state. Registered actions (print, the configured
 * run function and any added by subclasses) are enabled only while Subject is positive, and
 * Subject is also passed on as PODKLAD to shortcut functions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using BarCodeScanner;
using Base;
using Base.Trace;
using Base.ExternalFunctions;
using XmlCommunicator;
using Message = Base.Message;

namespace WMS
{
    internal abstract class FInfo : FFunction
    {
        #region Konstanty
        /// <summary>
        /// Keys into _ActionControls for the run-function and print actions; the click handlers
        /// look their controls up by these codes.
        /// </summary>
        private const string Function = "funkce";
        private const string Print = "print";

        #endregion

        #region promene

        private TextBox _InputBox;
        /// <summary>
        /// Maps a code to its button and menu item pair. It is filled only through
        /// CreateFunctionControls, whose Dictionary.Add throws on a repeated code.
        /// </summary>
        private Dictionary<string, FunctinControlGroup> _ActionControls = new Dictionary<string, FunctinControlGroup>();
        protected Dictionary<string, FunctinControlGroup> ActionControls
        {
            get
            {
                return this._ActionControls;
            }
        }

        /// <summary>
        /// Reads as empty and ignores writes when ShowInputBox returned false and no box exists.
        /// </summary>
        protected string TextBoxValue
        {
            get
            {
                if (this._InputBox != null)
                    return this._InputBox.Text;
                else return string.Empty;
            }
            set
            {
                if (this._InputBox != null)
                    this._InputBox.Text = value;
            }
        }

        protected void FocusTextbox()
        {
            if (this._InputBox != null)
                this._InputBox.Focus();
        }

        /// <summary>
        /// Currently selected subject id; 0 or less means none, which disables all registered
        /// actions.
        /// </summary>
        protected int Subject;

        /// <summary>
        /// Both are read in AddButtons from relation parameters, and their click handlers are wired
        /// only when the relation's Subjekt is above 0.
        /// </summary>
        private DataRecord _Sablona;
        private DataRecord _FunkceRUN;

        #endregion

        public FInfo(FunctionInfo fi, Hashtable ht)
            : base(fi, ht)
        {
        }

        protected abstract int InfoClassNumber();
        protected abstract bool ShowInputBox();
        protected abstract bool ShowButtons();
        protected abstract void ProcessParametres(Hashtable ht);
        protected abstract void BtnOK_Click();
        protected abstract string GetParameterName();
        protected abstract int GetParameterValue(string barcode, BarCodeTypes CodeType);

        protected override void BeforeLoadFunction()
        {
            base.BeforeLoadFunction();

            // Parameters are applied before the focus call. The box is dereferenced directly, so
            // when ShowInputBox is true AddControls must already have created it.
            this.ProcessParametres(this.Parametry);

            if (this.ShowInputBox())
            {
                this._InputBox.Focus();
                this._InputBox.SelectAll();
            }
        }

        protected override void SetShortCutParams(FunctionInfo fi, ref Hashtable par)
        {
            // Every incoming parameter of this form is forwarded, overwriting keys the caller
            // already set. PODKLAD is then forced to the current Subject; for example, Subject 0
            // passes 0.
            foreach (object key in this.Parametry.Keys)
            {
                if (par.ContainsKey(key))
                    par[key] = this.Parametry[key];
                else
                    par.Add(key, this.Parametry[key]);
            }

            if (par.ContainsKey(HT_KEY_PODKLAD))
                par[HT_KEY_PODKLAD] = this.Subject;
            else
                par.Add(HT_KEY_PODKLAD, this.Subject);
        }

        private void _FunctionRun_Click(object sender, EventArgs e)
        {
            bool Success = false;
            try
            {
                // Disabled during the call to block a second click. The finally block re-enables
                // it on failure, including an exception, or when function_repeat is A, so with the
                // default N a successful run leaves it disabled.
                this._ActionControls[Function].Enabled = false;

                // Runs the function from the funkce_RUN relation against the class from
                // InfoClassNumber, with the warehouse as user data and Subject as the only subject
                // id.
                XMLRunArgs ra = new XmlCommunicator.XMLRunArgs(this._FunkceRUN.Subjekt, this.InfoClassNumber());

                UserDataParams udp = new UserDataParams();
                udp.AddParameter("sklad", Cache.Sklad);

                ra.UserData.Add(udp);
                ra.SubjectID.Add(this.Subject);

                ra.SupressSuccessMsg = false;

                int runParam = this.Params.GetInt32Value("funkce_RUN_param", 0);
                // The stored parameter record is attached only for a positive funkce_RUN_param;
                // the default 0 sends none.
                if (runParam > 0)
                    ra.StoredParams.Add(new Record((int)Subject_WMS.Parametry, runParam));

                this.ZadejExplicitniParametr(ra);
                this.ZadejExplicitniVztah(ra);

                XmlResult result;
                Success = XML.RunFunction(ra, out result);

            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
            finally
            {
                if ((!Success) || this.Params.GetStringValue("function_repeat", "N") == "A")
                    this._ActionControls[Function].Enabled = true;
            }
        }

        private void _Print_Click(object sender, EventArgs e)
        {
            bool Success = false;
            try
            {
                // Same disable-during-call pattern as the run function, with re-enabling
                // controlled by print_repeat.
                this._ActionControls[Print].Enabled = false;
                ArrayList data = new ArrayList();
                data.Add(this.Subject);

                // The defaults are one copy and empty transformation and printer strings, passed
                // to Globals.TiskDokladu with the template id and name.
                int pocetKopii = this.Params.GetInt32Value("pocet_kopie", 1);
                string informace = this.Params.GetStringValue("transformace_info", "");
                string tiskarna = this.Params.GetStringValue("tiskarna", "");

                Success = Globals.TiskDokladu(this.InfoClassNumber(), informace, this._Sablona.Subjekt,
                    this._Sablona.Nazev, tiskarna, pocetKopii, data, false, false);
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
            finally
            {
                if ((!Success) || this.Params.GetStringValue("print_repeat", "N") == "A")
                {
                    this._ActionControls[Print].Enabled = true;
                }
            }
        }

        private void _GenerujZalozky()
        {
            // Four fixed slots, 0 to 3, each read from zalozka_N for the page name and typ_N for
            // its kind.
            for (int i = 0; i < 4; i++)
            {
                string name = this.Params.GetStringValue("zalozka_" + i.ToString(), string.Empty);
                string sqlStr = this.Params.GetStringValue("typ_" + i.ToString(), string.Empty);

                // Slot 0 always exists: a missing name becomes Info and a missing kind F, so by
                // default it is an InfoTabPage. Other slots default their kind to P but are
                // skipped when their name is empty.
                if (i == 0)
                {
                    if (string.IsNullOrEmpty(name))
                        name = "Info";
                    if (string.IsNullOrEmpty(sqlStr))
                        sqlStr = "F";
                }
                else
                {
                    if (string.IsNullOrEmpty(sqlStr))
                        sqlStr = "P";
                }

                if (!string.IsNullOrEmpty(name))
                {
                    WmsTabPage TabPage;
                    // P gives a grid page, O an image page, and any other kind an info page; for
                    // example, zalozka_2 set with no typ_2 gives a GridTabPage.
                    switch (sqlStr)
                    {
                        case "P":
                            // The slot number i is passed, not the position in TabPages, so
                            // skipped slots make the two differ.
                            TabPage = new GridTabPage(name, i);
                            break;
                        case "O":
                            TabPage = new ImageTabPage(name, i);
                            break;
                        default:
                            TabPage = new InfoTabPage(name, i);
                            break;
                    }
                    this.TabControl.TabPages.Add(TabPage);
                }
            }

            int tabPageIndex = this.VychoziZalozka;
            // VychoziZalozka indexes the pages actually added; negative or out-of-range values
            // leave the current selection.
            if (tabPageIndex >= 0 && this.TabControl.TabPages.Count > tabPageIndex && this.TabControl.SelectedIndex != tabPageIndex)
                this.TabControl.SelectedIndex = tabPageIndex;
        }
        private void _GenerujTlacitka()
        {
            ArrayList tlacitka = new ArrayList();
            ArrayList menuItems = new ArrayList();

            this.AddButtons(tlacitka, menuItems);

            // The Funkce menu is added only when a main menu exists and at least one action was
            // registered; OK and cancel add no menu items.
            if (this.HlavniMenu != null && menuItems.Count > 0)
            {
                MenuItem menu = new MenuItem();
                menu.Text = Message.GetMessage("Funkce");
                foreach (MenuItem item in menuItems)
                {
                    menu.MenuItems.Add(item);
                }
                this.HlavniMenu.MenuItems.Add(menu);
            }

            if (tlacitka.Count > 0)
            {
                // The panel is docked right and filled with all buttons at once between layout
                // suspend and resume.
                WMSControlPanelContainer pnl = new WMSControlPanelContainer();
                base.Controls.Add(pnl);

                pnl.SuspendLayout();
                pnl.Dock = System.Windows.Forms.DockStyle.Right;
                pnl.AddButtons((Control[])tlacitka.ToArray(typeof(Control)));
                pnl.ResumeLayout(false);
            }
        }

        protected virtual void AddButtons(ArrayList buttons, ArrayList menuItems)
        {
            WmsButton b;
            // OK and Zrušit are plain buttons, not registered in _ActionControls, so
            // EnableFunctions never disables them.
            if (ShowButtons())
            {
                b = new WmsButton("OK");
                b.Click += this._BtnOK_Click;
                buttons.Add(b);

                b = new WmsButton(Message.GetMessage("Zrušit"));
                b.Click += this._BtnStorno_Click;
                buttons.Add(b);
            }


            // The print button exists only when sablona_info names a template with Subjekt above
            // 0.
            this._Sablona = this.Params.GetRelationValue("sablona_info");
            if (this._Sablona.Subjekt > 0)
            {
                FunctinControlGroup ctrl = this.CreateFunctionControls(Message.GetMessage("Tisk"),
                    this._Print_Click, Print);

                buttons.Add(ctrl.Button);
                menuItems.Add(ctrl.MenuItem);
            }

            this._FunkceRUN = this.Params.GetRelationValue("funkce_RUN");
            if (this._FunkceRUN.Subjekt > 0)
            {
                // The run button is labelled with the relation's Nazev.
                FunctinControlGroup ctrl = this.CreateFunctionControls(this._FunkceRUN.Nazev,
                    this._FunctionRun_Click, Function);

                buttons.Add(ctrl.Button);
                menuItems.Add(ctrl.MenuItem);
            }
        }

        protected override void AddControls()
        {
            // Tabs are built first, then the button panel, then the input box docked to the top.
            this._GenerujZalozky();
            this._GenerujTlacitka();

            if (this.ShowInputBox())
            {
                this._InputBox = new TextBox();

                this._InputBox.SuspendLayout();

                this._InputBox.Font = Others.ApplyFontScale(this._InputBox.Font);

                this._InputBox.Dock = System.Windows.Forms.DockStyle.Top;
                this._InputBox.Location = new System.Drawing.Point(0, 0);
                this._InputBox.KeyPress += this._InputBox_KeyPress;

                base.Controls.Add(this._InputBox);

                this._InputBox.ResumeLayout(false);
            }
        }
        protected override void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.RefreshVisibleTabPage();
        }

        protected override void Barvicky(Control control)
        {
            // Exact type check: plain Label controls are not passed to the base, while types
            // derived from Label still are.
            if (control.GetType() != typeof(Label))
            {
                base.Barvicky(control);
            }
        }

        protected override void LoadNewFormAfter()
        {
            base.LoadNewFormAfter();
            // Reapplies action enabling for the current Subject once the form is loaded.
            this.EnableFunctions();
            if (this._InputBox != null)
                this._InputBox.Focus();
        }

        protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
        {
            // Scanner input keeps its code type. Afterwards the box text is selected, so the next
            // typed entry replaces it.
            this._ProcessBarcode(e.BarCode, e.CodeType);

            if (this._InputBox != null)
            {
                this._InputBox.SelectAll();
                this._InputBox.Focus();
            }
        }

        protected override XMLRunArgs GetTabSelectArgs(string selectCode)
        {
            XMLRunArgs ra = null;

            // With no SqlParams, meaning no positive Subject was set, tabs get null arguments
            // instead of the base query arguments.
            if (this.SqlParams.Count > 0)
                ra = base.GetTabSelectArgs(selectCode);

            return ra;
        }

        private void _BtnStorno_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void _BtnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // The subclass handler is wrapped so its exceptions go to Globals.CatchEx.
                this.BtnOK_Click();
            }
            catch (Exception ex)
            {
                Globals.CatchEx(ex);
            }
        }

        private void _InputBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (IsPressedEnter(e))
            {
                // Typed text takes the same path as a scan, with code type End.
                this.ProcessBarcode(this.TextBoxValue);

                if (this._InputBox != null)
                {
                    this._InputBox.SelectAll();
                    this._InputBox.Focus();
                }
            }
        }

        protected virtual void EnableFunctions()
        {
            foreach (FunctinControlGroup ctrl in this._ActionControls.Values)
            {
                // All registered actions follow one rule, Subject > 0; subclasses override this to
                // add more.
                ctrl.Enabled = this.Subject > 0;
            }
        }

        protected void VymazInformace()
        {
            // Casts each page to WmsTabPage, which holds for every page built by _GenerujZalozky.
            for (int i = 0; i < this.TabControl.TabPages.Count; i++)
                ((WmsTabPage)this.TabControl.TabPages[i]).ClearView();
        }

        protected FunctinControlGroup CreateFunctionControls(string title,
            EventHandler controlAction, string code)
        {
            FunctinControlGroup ctrl = new FunctinControlGroup(title, controlAction);
            this._ActionControls.Add(code, ctrl);

            return ctrl;
        }

        protected int GetClassFromPodklad(int podklad)
        {
            int Trida = 0;

            DataTable dt1;
            Retrieve r = new Retrieve("trida_from_podklad");
            r.AddParameter(PAR_PODKLAD, podklad);

            // Returns 0 unless the retrieval succeeds with exactly one row; no row or several rows
            // both give 0. Otherwise the first column of that row is the class.
            if (r.RetrieveDT(out dt1))
            {
                if (dt1.Rows.Count == 1)
                    Trida = Convert.ToInt32(dt1.Rows[0][0]);
            }
            return Trida;
        }

        protected void ProcessBarcode(string barcode)
        {
            // Used by typed input and by parameter processing, passing BarCodeTypes.End as the
            // code type.
            this._ProcessBarcode(barcode, BarCodeTypes.End);
        }
        private void _ProcessBarcode(string barcode, BarCodeTypes CodeType)
        {
            using (TraceScope ts = Others.Trace.CreateScope("_ProcessBarcode", this))
            {
                try
                {
                    // The box first shows the raw code; GetParameterValue may overwrite it, as
                    // F22004 does with the location text.
                    if (this._InputBox != null)
                        this._InputBox.Text = barcode;

                    // Previous query parameters and the form title are reset before resolving.
                    SqlParams.Clear();
                    this.Text = Finfo.Nazev;

                    // An empty code keeps the existing Subject, which lets callers preset Subject
                    // and only refresh.
                    if (!string.IsNullOrEmpty(barcode))
                    {
                        this.Subject = GetParameterValue(barcode, CodeType);
                    }

                    // Only a positive Subject becomes an SQL parameter; otherwise SqlParams stays
                    // empty and GetTabSelectArgs returns null.
                    if (Subject > 0)
                    {
                        string parName = GetParameterName();
                        SetSqlParam(parName, Subject);
                    }

                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex, ts);
                }
                finally
                {
                    // Runs even after an exception, so tabs and actions are refreshed for whatever
                    // Subject ends up set.
                    this.RefreshVisibleTabPage();
                    this.EnableFunctions();
                }
            }
        }

        protected void SetSqlParam(string key, object value)
        {
            // Null or empty keys are ignored, and an existing key is overwritten.
            if (!string.IsNullOrEmpty(key))
                if (this.SqlParams.ContainsKey(key))
                    this.SqlParams[key] = value;
                else
                    this.SqlParams.Add(key, value);
        }

        protected class FunctinControlGroup
        {
            public MenuItem MenuItem;
            public WmsButton Button;

            /// <summary>
            /// One handler drives both the menu item and the button, so a click on either runs the
            /// same action.
            /// </summary>
            public FunctinControlGroup(string text, EventHandler controlAction)
            {
                this.MenuItem = new MenuItem();
                this.MenuItem.Text = text;
                this.MenuItem.Click += controlAction;

                this.Button = new WmsButton(text);
                this.Button.Click += controlAction;
                MultilineButton.SetButtonAsMultiline(this.Button);
            }

            /// <summary>
            /// Write-only; sets both controls together so the menu item and the button always share
            /// one enabled state.
            /// </summary>
            public bool Enabled
            {
                set
                {
                    this.MenuItem.Enabled = value;
                    this.Button.Enabled = value;
                }
            }
        }
    }
}
