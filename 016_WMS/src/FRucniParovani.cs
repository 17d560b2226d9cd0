/*
 * A modal dialog for spreading a required total quantity across rows by editing their "navrh"
 * column. The constructor copies the caller's table and stores the total. ProvedRucniParovani then
 * builds the controls, formats the grid and shows the dialog. Each grid edit recomputes the sum of
 * "navrh", and the OK button is enabled only while that sum equals the total. Typing or scanning
 * an order reference moves the matching rows to the top and reruns the static VychoziParovani on
 * the new order. On OK the working table is copied back into the caller's ref argument.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using Base;
using Message = Base.Message;
using BarCodeScanner;

namespace WMS
{
    /// <summary>
    /// Formulář pro ruční párování množství na položky.
    /// Položky nelze vypustit.
    /// </summary>
    class FRucniParovani : FBase
    {
        /// <summary>
        /// The required total; every edit is checked against it.
        /// </summary>
        private decimal _CelkMn;
        private DataTable _DtZdroj;
        /// <summary>
        /// Working table bound to the grid; a reorder replaces it with a new table.
        /// </summary>
        private DataTable _Dt;
        /// <summary>
        /// Empty table with the same schema, used only to assemble rows in their new order.
        /// </summary>
        private DataTable _DtBuff;

        private GridPanel _PanelParovani;

        private System.Windows.Forms.Panel _HorniPanel;
        private ControlPanel _Tlacitka;

        private WmsButton _BtnOK;
        private WmsButton _BtnStorno;
        
        private AdvancedLabel _LabelObjednavka;
        private AdvancedLabel _LabelPuvMn;
        private AdvancedLabel _LabelCelkMn;
        private AdvancedLabel _LabelPuvMnHod;
        private AdvancedLabel _LabelCelkMnHod;

        private TextBox _TextBoxObjednavka;

        #region Generated - InitializeComponent()
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // _BtnOK
            // 
            _BtnOK      = new WmsButton(Message.GetMessage("OK"));
            _BtnStorno  = new WmsButton(Message.GetMessage("Zrušit"));
            
            this._BtnOK.Name = "btnOK";
            this._BtnOK.TabIndex = 3;
            
            this._BtnOK.DialogResult = DialogResult.OK;
            // 
            // _btnStorno
            // 
            this._BtnStorno.DialogResult = DialogResult.Cancel;
            this._BtnStorno.TabIndex = 4;

            // _LabelObjednavka + TextBox
            // 
            this._LabelObjednavka = new AdvancedLabel();
            this._LabelObjednavka.Font = Others.ApplyFontScale(this._LabelObjednavka.Font);
            this._LabelObjednavka.TextAlignment = LabelTextAlignment.BottomCenter;
            // 
            // textBoxEditObjednavka
            // 
            this._TextBoxObjednavka = new TextBox();
            // 
            // _LabelPuvMn
            // 
            this._LabelPuvMn = new AdvancedLabel();
            // 
            // _LabelCelkMn
            // 
            this._LabelCelkMn = new AdvancedLabel();
            // 
            // _LabelPuvMnHod
            // 
            this._LabelPuvMnHod = new AdvancedLabel();
            // 
            // _LabelCelkMnHod
            // 
            this._LabelCelkMnHod = new AdvancedLabel();
            this._LabelPuvMn.Font = Others.ApplyFontScale(this._LabelPuvMn.Font);
            this._LabelPuvMn.TextAlignment = LabelTextAlignment.BottomRight;
            this._LabelCelkMn.Font = Others.ApplyFontScale(this._LabelCelkMn.Font);
            this._LabelCelkMn.TextAlignment = LabelTextAlignment.BottomRight;
            this._LabelPuvMnHod.Font = Others.ApplyFontScale(this._LabelPuvMnHod.Font);
            this._LabelPuvMnHod.TextAlignment = LabelTextAlignment.BottomCenter;
            this._LabelCelkMnHod.Font = Others.ApplyFontScale(this._LabelCelkMnHod.Font);
            this._LabelCelkMnHod.TextAlignment = LabelTextAlignment.BottomCenter;

            this._LabelPuvMn.Text       = Message.GetMessage("Pův. mn.:");
            this._LabelCelkMn.Text      = Message.GetMessage("Celk. mn.:");
            
            this._LabelPuvMnHod.ForeColor = Color.Blue;
            this._LabelCelkMnHod.ForeColor = Color.Blue;

            this._LabelPuvMnHod.Text    = Convert.ToString(_CelkMn);
            this._LabelCelkMnHod.Text   = Convert.ToString(_CelkMn);

            // 
            // _LabelObjednavka
            // 
            this._LabelObjednavka.Text = Message.GetMessage("Objednávka");
            // 
            // textBoxEditObjednavka
            // 
            this._TextBoxObjednavka.Enabled = true;
            this._TextBoxObjednavka.Font = Others.ApplyFontScale(_TextBoxObjednavka.Font);
            this._TextBoxObjednavka.Name = "textBoxEditObjednavka";
            this._TextBoxObjednavka.TabIndex = 2;

            this.Controls.Add(this._HorniPanel = new Panel());

            this._HorniPanel.SuspendLayout();
            this._HorniPanel.Controls.Add(this._LabelObjednavka);
            this._HorniPanel.Controls.Add(this._TextBoxObjednavka);

            this._HorniPanel.Controls.Add(this._LabelPuvMn);
            this._HorniPanel.Controls.Add(this._LabelCelkMn);
            this._HorniPanel.Controls.Add(this._LabelPuvMnHod);
            this._HorniPanel.Controls.Add(this._LabelCelkMnHod);

            //
            // _PanelParovani
            //
            this.Controls.Add(this._PanelParovani = new GridPanel(_Dt));
            this._PanelParovani.SuspendLayout();
            this._PanelParovani.EditValueEvent += new GridPanel.EditValueEventHandler(this._PanelParovani_EditValueEvent);

            this._PanelParovani.EditedColumns(new string[] { "navrh" });

            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                this._PanelParovani.AddEdit();
            }
            //
            // _Tlacitka
            //
            this.Controls.Add(this._Tlacitka = new ControlPanel());
            this._Tlacitka.AddControls(new Button[] { this._BtnOK, this._BtnStorno });
            this._Tlacitka.Dock = DockStyle.Bottom;
            //
            // FRucniParovani
            //
            this.Name = "FRucniParovani";
            this.Text = Message.GetMessage("Ruční párování");


            this._PanelParovani.ResumeLayout(false);
            this._HorniPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// The view refuses direct edits, deletions and new rows, so rows cannot be removed from
        /// the pairing.
        /// </summary>
        private void _FormatGrid()
        {
            this._PanelParovani.Grid.DView.AllowEdit = false;
            this._PanelParovani.Grid.DView.AllowDelete = false;
            this._PanelParovani.Grid.DView.AllowNew = false;

            DataGridTableStyle tblStyle = new DataGridTableStyle();
            // A reorder formats the grid again: the style of the previous order is replaced.
            ((DataGrid)this._PanelParovani.Grid).TableStyles.Clear();
            ((DataGrid)this._PanelParovani.Grid).TableStyles.Add(tblStyle);
            // Formatting starts at index 1, so the first column style keeps its default format.
            for (int i = 1; i < ((DataGrid)this._PanelParovani.Grid).TableStyles[0].GridColumnStyles.Count; i++)
            {
                DataGridTextBoxColumn colStyle = ((DataGrid)(this._PanelParovani.Grid)).TableStyles[0].GridColumnStyles[i] as DataGridTextBoxColumn;
                if (colStyle != null)
                {
                    // Shows up to six decimals with no trailing zeros; for example, 2.500000 is
                    // shown as 2.5.
                    colStyle.Format = "0.######";
                }
            }

            this._PanelParovani.Grid.Reinitialize(false);
        }

        /// <summary>
        /// The sum covers every row of the underlying table, not just what the view shows. For
        /// example, with a total of 10 and navrh values 4 and 5, the sum is 9, so the label turns
        /// red and OK is disabled until the values add up to exactly 10.
        /// </summary>
        void _PanelParovani_EditValueEvent(object sender, AdvancedDataGrid Grid)
        {
            DataView dv = (DataView)((DataGrid)Grid).DataSource;
            DataTable dt = dv.Table;

            decimal suma_celk = Convert.ToDecimal(dt.Compute("Sum(navrh)", ""));

            if (_CelkMn != suma_celk)
            {
                _LabelCelkMnHod.ForeColor = Color.Red;
                _BtnOK.Enabled = false;
            }
            else
            {
                _LabelCelkMnHod.ForeColor = Color.Blue;
                _BtnOK.Enabled = true;
            }

            _LabelCelkMnHod.Text = String.Format("{0:0.######}",suma_celk); 
        }

        /// <summary>
        /// Return in a non-empty order box reorders the rows and is not passed to the base form's
        /// key handling.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && 
                _TextBoxObjednavka.Focused &&
                !string.IsNullOrEmpty(_TextBoxObjednavka.Text))
            {
                _PreskladejDataTable();
            }
            else base.OnKeyDown(e);
        }

        #region Resize
        /// <summary>
        /// The guard is needed because OnResize can run before InitializeComponent, which runs in
        /// ProvedRucniParovani rather than in the constructor.
        /// </summary>
        private void _ResizeControls()
        {
            if (_PanelParovani != null
                && _HorniPanel != null
                && _Tlacitka != null)
            {
                // The Graphics object is used only to measure the height of the order label's
                // text.
                Graphics _labelWidth = Others.CreateGraphicsFromForm(this);

                this.SuspendLayout();
                _HorniPanel.SuspendLayout();

                SizeF sizeObjednavka = _labelWidth.MeasureString (_LabelObjednavka.Text, _LabelObjednavka.Font);

                _HorniPanel.Width = ClientRectangle.Width;
                _HorniPanel.Dock = DockStyle.Top;

                // The top panel is laid out as thirds: the order box on the left, the caption
                // labels in the middle, and the value labels filling the rest of the width.
                _LabelObjednavka.Width = ClientRectangle.Width / 3;
                _LabelObjednavka.Height = Convert.ToInt32(sizeObjednavka.Height);
                _LabelObjednavka.Location = new Point(2, 2);

                _TextBoxObjednavka.Location = new Point(2, _LabelObjednavka.Height + _LabelObjednavka.Height / 3);
                _TextBoxObjednavka.Width = _LabelObjednavka.Width - 2;
                _TextBoxObjednavka.BringToFront();

                _LabelPuvMn.Location = new Point(_LabelObjednavka.Bounds.Right, _LabelObjednavka.Bounds.Top);
                _LabelPuvMn.Width = _LabelObjednavka.Width;

                _LabelCelkMn.Location = new Point(_LabelObjednavka.Bounds.Right, _TextBoxObjednavka.Bounds.Top);
                _LabelCelkMn.Width = _LabelObjednavka.Width;

                _LabelPuvMnHod.Location = new Point(_LabelCelkMn.Bounds.Right, _LabelObjednavka.Bounds.Top);
                _LabelCelkMnHod.Location = new Point(_LabelCelkMn.Bounds.Right, _LabelCelkMn.Bounds.Top);

                _LabelPuvMnHod.Width = _HorniPanel.Bounds.Right - _LabelCelkMn.Bounds.Right;
                _LabelCelkMnHod.Width = _HorniPanel.Bounds.Right - _LabelCelkMn.Bounds.Right;

                // The panel height is the label plus the text box plus half a text line of
                // spacing.
                _HorniPanel.Height = _LabelObjednavka.Height + _TextBoxObjednavka.Height + Convert.ToInt32(sizeObjednavka.Height / 2f);

                _PanelParovani.SuspendLayout();
                _PanelParovani.Width = ClientRectangle.Width;
                _PanelParovani.Location = new Point(0, _HorniPanel.Bounds.Bottom);
                // The grid fills the space between the top panel and the button panel docked at
                // the bottom.
                _PanelParovani.Height = _Tlacitka.Bounds.Top - _HorniPanel.Bounds.Bottom;
                _PanelParovani.Grid.Location = new Point(0, 0);
                _PanelParovani.Grid.Width = _PanelParovani.Width;
                _PanelParovani.Grid.Height = _PanelParovani.Height;

                _PanelParovani.ResumeLayout(false);
                _HorniPanel.ResumeLayout(false);
                this.ResumeLayout(false);
            }
        }
        #endregion

        /// <summary>
        /// Metoda provede párování ve startovacím dtTable na základě startovacího měrného množství.
        /// </summary>
        /// <param name="dt">zdrojový DataTable</param>
        /// <param name="zadaneMnozstvi">zadané měrné mnozství - podle
        ///                              tohoto hodnota se provede startovací párování</param>
        public static void VychoziParovani(ref DataTable dt, decimal zadaneMnozstvi)
        {
            // Greedy fill from the first row: each row gets the smaller of its "zbyva" and what
            // remains of the total. For example, a total of 10 with zbyva 4, 5 and 3 gives navrh
            // 4, 5 and 1.
            decimal celkemMnozstvi = zadaneMnozstvi;
            decimal navrhMnozstvi = 0;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                decimal nezparovano = Others.ConvertToDecimal(dt.Rows[i]["zbyva"]);
                if (nezparovano <= celkemMnozstvi)
                {
                    navrhMnozstvi = nezparovano;
                    celkemMnozstvi -= nezparovano;
                }
                else 
                {
                    navrhMnozstvi = celkemMnozstvi;
                    celkemMnozstvi = 0;
                }

                dt.Rows[i]["navrh"] = navrhMnozstvi;
            }

            // Any amount left after every row is full goes to the last row. For example, a total
            // of 15 with zbyva 4, 5 and 3 leaves 3, so the last row gets 3 + 3 = 6. An empty table
            // gets nothing.
            if (celkemMnozstvi > 0 && dt.Rows.Count > 0)
            { 
                //Přebývající rozdíl se připočítá na poslední položku požadavku.
                dt.Rows[dt.Rows.Count - 1]["navrh"] = (navrhMnozstvi + celkemMnozstvi);
            }
        }

        /// <summary>
        /// Metoda provede přeskládání položek dtTable podle zadané objednávky.
        /// </summary>
        private void _PreskladejDataTable()
        {
            if (string.IsNullOrEmpty(this._TextBoxObjednavka.Text))
                return;

            // The buffer is cleared so rows from an earlier reorder are not imported twice.
            _DtBuff.Rows.Clear();

            // Single quotes are doubled so the reference cannot break the quoted filter
            // expression.
            string objednavka = this._TextBoxObjednavka.Text.Replace("'", "''");

            //Nejprve se najdou řádky v kešovaném datatable...
            DataRow[] nalezeneRadky = _Dt.Select("reference_subjektu = '" + objednavka + "'");
            DataRow r;

            for(int i = 0; i < nalezeneRadky.Length; i++)
            {
                r = nalezeneRadky[i];
                this._DtBuff.ImportRow(r);
            }

            _Dt.Select();

            //Všechny ostatní řádky.
            nalezeneRadky = _Dt.Select("reference_subjektu <> '" + objednavka + "' OR reference_subjektu IS NULL");
            
            // All other rows follow. A row whose reference_subjektu is null is carried over here
            // too.
            for (int i = 0; i < nalezeneRadky.Length; i++)
            {
                r = nalezeneRadky[i];
                this._DtBuff.ImportRow(r);
            }

            _Dt.Rows.Clear();
            // The working table is replaced by a copy of the buffer, so the grid has to be rebound
            // to it below.
            _Dt = _DtBuff.Copy();

            // This overwrites "navrh" in every row, so manual edits made before the reorder are
            // discarded.
            VychoziParovani(ref _Dt, _CelkMn);

            // The edit box is hidden before the view it edits is disposed and replaced.
            _PanelParovani.HideEditBox();

            if (_PanelParovani.Grid.DView != null)
                _PanelParovani.Grid.DView.Dispose();

            _PanelParovani.Grid.DView = _Dt.DefaultView;

            // Rebinding drops the grid's table style, so formatting has to be applied again.
            _FormatGrid();
            this._PanelParovani.Grid.Refresh();
        }
        #region OVERRIDES...
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A resize is forced so the layout runs once with all controls present.
            this.OnResize(new EventArgs());

            this._BtnOK.Focus();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            _ResizeControls();
        }
        #endregion

        /// <summary>
        /// Konstruktor, který si uloží párovaný datatable a celkové množství
        /// </summary>
        /// <param name="dt">párovaný datatable</param>
        /// <param name="celkMn">celkové požadované mnozství</param>
        public FRucniParovani(DataTable dt, decimal celkMn):base(true)
        {
            _CelkMn = celkMn;

            // The grid works on a copy, so the caller's table stays unchanged unless the dialog
            // ends with OK.
            this._Dt = dt.Copy();
            this._DtZdroj = dt.Copy();

            // Clone copies only the schema, so the buffer starts with no rows.
            this._DtBuff = dt.Clone();
        }

        /// <summary>
        /// Metoda provede ruční párování
        /// </summary>
        /// <param name="dt">párovaný datatable</param>
        public bool ProvedRucniParovani(ref DataTable dt)
        {
            // The controls are built here, after the constructor has set _CelkMn and _Dt, because
            // InitializeComponent reads both of them.
            InitializeComponent();
            this._FormatGrid();

            // On Cancel the ref argument is left as it was and false is returned.
            if (this.ShowDialog() == DialogResult.Cancel)
            {
                return false;
            }

            // The caller receives a copy of the paired working table, in its possibly reordered
            // row order.
            dt = this._Dt.Copy();

            return true;
        }
        #region 
               
        /// <summary>
        /// A scanned code replaces the order box text and triggers the same reorder as pressing
        /// Return.
        /// </summary>
        protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
        {
            _TextBoxObjednavka.Text = e.BarCode;
            this._TextBoxObjednavka.SelectionStart = this._TextBoxObjednavka.Text.Length;
            this._TextBoxObjednavka.SelectAll();

            if (!string.IsNullOrEmpty(this._TextBoxObjednavka.Text))
            {
                _PreskladejDataTable();
            }
        }
        #endregion
    }
}
