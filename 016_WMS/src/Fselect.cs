/*
 * Lets the user pick one row from data loaded through a browse template or a configured SQL code,
 * and returns the value in the row's first column. Reading GetIntValue or GetStringValue runs
 * SelectValueOrShowForm, which creates a new FSelectLoad and loads page 0, filtered by
 * Config.Reference when it is set. If exactly one row comes back and AlwaysShowDialog is off, that
 * row is taken without any UI. Otherwise a modal form is built with a grid, optional filter box
 * and button panel. Sorting, filtering and paging in that form reload through the loader, whose
 * OnLoadAfter event refreshes the grid and arrow buttons, and OK stores the chosen row.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Base;
using Message = Base.Message;
using XmlCommunicator;
using static WMS.FFunction;

namespace WMS
{
	/// <summary>
	/// Nothing is loaded at construction. The first read of GetIntValue or GetStringValue does the
	/// work, so PocetRadku is meaningful only after one of them has been read.
	/// </summary>
	public class FSelect : FBase
	{
		// promenna do ktere je nactena navratova hodnota v pripade uspesne selekce	
		private object _Value = null;
		//informace zda nenactlo vice radku a zda je zapotrebi nectenti odhradkovanych stran
		private bool _IsMoreThenMaxRows = false;
		/// <summary>
		/// Cleared and refilled by _AddButtons whenever the set of visible buttons has to change.
		/// </summary>
		private ControlPanel _PanelTlacitka;
		protected AdvancedDataGrid GridVyber;
		protected ColumnFilterControl FilterBox;

		/// <summary>
		/// radek ktery je v okamziku prave stisknuto tlacitko OK
		/// </summary>
		private DataRow _SelectedRow;

		private Config _Nastaveni;
		private WmsButton _BtnOK;
		private WmsButton _BtnNovy;
		private WmsButton _BtnStorno;
		private WmsButton _BtnVpred;
		private WmsButton _BtnVzad;

		/// <summary>
		/// Replaced on every SelectValueOrShowForm call and null before the first one. PocetRadku,
		/// paging and the grid handlers all read its state.
		/// </summary>
		protected FSelectLoad DataLoader;
		/// <summary>
		/// Copied into the loader's BrowseRequest before the first load, and again after every
		/// OnAdHocFilter callback.
		/// </summary>
		private XmlCommunicator.AdHocFilter _ADHF = null;
		public XmlCommunicator.AdHocFilter AdHocFilter { get { return _ADHF; } set { _ADHF = value; } }
		

		#region Konstruktory
		
		/// <summary>
		/// The barcode flag goes to FBase at construction. The config object is kept by reference
		/// and changed later: Text writes Nadpis, and a reference turns barcode reading on.
		/// </summary>
		public FSelect(Config cf) : base(cf.AllowBarCodeRead)
		{
			_Nastaveni = cf;
		}
		#endregion

		/// <summary>
		/// Raised at the start of every load through DataLoader_OnAdHocFilter, so a handler can set
		/// AdHocFilter just before the request is sent.
		/// </summary>
		public event AdHocFilterHandler OnAdHocFilter;
		public delegate void AdHocFilterHandler(FSelect slctSender);

		/// <summary>
		/// Pro pouziti v zapisove funkci. Pokud je souhlasne nacitani jen jedno phdnota a neni nutne zobrazit dialog, vrati se hodnota. V opacnem pripahe se vyvola okno pro vyber
		/// </summary>
		public int GetIntValue
		{
			get
			{
				int result = 0;
				this.SelectValueOrShowForm();
				// Any non-null value, such as int, long or decimal, is converted to int. A null
				// value yields 0, which stands for "nothing selected".
				if (_Value != null)
					result = Others.ConvertToInt(_Value, result);
				return result;
			}
		}

		/// <summary>
		/// V pripade uspesneho nacteni pouze jedne polozky se primo nastavi vlastnost _Value, v opacnem pripade se vyvola
		/// okno pro vyber. Tato implementace umoznuje tridu dedit.
		/// </summary>
		protected virtual void SelectValueOrShowForm()
		{
			// True when no reference is set. With a reference, the first load filters on it and
			// the dialog forces barcode reading on.
			bool pouze_data_do_selectu = string.IsNullOrEmpty(_Nastaveni.Reference);
			// BeforeRetrieve is passed as a delegate, so derived classes can change the parameter
			// copies before every config-based load.
			DataLoader = new FSelectLoad(_Nastaveni, new FSelectLoad.DataLoadBefore(this.BeforeRetrieve));
			DataLoader.OnAdHocFilter += DataLoader_OnAdHocFilter;
			if (_ADHF != null)
			{
				DataLoader.BrowseRequest.AHFilter = _ADHF;
			}
			// Always resets the loader to page 0 before loading.
			FSelectLoad.LoadResult load_result = DataLoader.RetrieveAccordingReference(_Nastaveni.Reference);
			DataTable data = load_result.Table;
			// pokud se nenacetla zadna hodnota a nebo neni nastaven modalni rodice
			if (load_result.RowsCount <= 0 && pouze_data_do_selectu != false && this.IsParent)
				_Value = null;
			else if (load_result.RowsCount == 1 && !_Nastaveni.AlwaysShowDialog)
			{ // jen jedna polozka
				// The first column carries the returned value, the same column OK() reads from the
				// chosen row.
				_Value = data.Rows[0][0];
				_SelectedRow = data.Rows[0];
			}
			else
			{
				// promenne pro kazde zavolani metody zvlast
				InitializeComponent();
				Text = _Nastaveni.Nadpis;
				// Must run after InitializeComponent, which sets ControlBox to false. The system
				// box is shown only for layouts that include Storno.
				ControlBox = _Nastaveni.Buttons == ButtonsEnum.OkNovyStorno || _Nastaveni.Buttons == ButtonsEnum.OkStorno;
				_PanelTlacitka = new ControlPanel();
				Controls.Add(_PanelTlacitka);
				// Needs the page state of the load above, because _ShowArrows reads it to decide
				// whether arrow buttons go in.
				_AddButtons(_Nastaveni.Buttons);

				GridVyber.DView = data.DefaultView;
				// From here on, every sort, filter or page change reloads through the loader and
				// reaches the grid via _AfterLoad.
				this.DataLoader.OnLoadAfter += this._AfterLoad;
				if (!pouze_data_do_selectu)
					_Nastaveni.AllowBarCodeRead = true;
				if (_Nastaveni.AllowBarCodeRead)
				{
					base.ActiveReading = _Nastaveni.AllowBarCodeRead;
					// The second argument fills the filter value, so a reference appears in the
					// box and is applied to the grid on the next line.
					FilterBox = new ColumnFilterControl(data.Columns, _Nastaveni.Reference);
					FilterBox.TabIndex = 5;
					FilterBox.OnColumnChanged += _FilterBox_OnColumnChanged;
					FilterBox.Dock = DockStyle.Top;
					this.Controls.Add(FilterBox);
					this.GridVyber.SetRowFilterColumn(FilterBox.SelectedColumnName, FilterBox.Operator, FilterBox.FilterValue, false);
					FilterBox.KeyPress += this._FilterBox_KeyPress;
					// Disables every control on the form, grid and buttons included, so input can
					// only arrive through OnRetrievedBarCode.
					if(_Nastaveni.OnlyBarCodeRead)
						foreach (Control ctrl in this.Controls)
							ctrl.Enabled = false;
				}

				_PovolTlacitka();
				// Derived classes do not show the dialog here. Cancel aborts the calling getter
				// with FSilentException. Novy returns Retry, which throws nothing and leaves
				// _Value as it was.
				if (IsParent)
					if (ShowDialog() == DialogResult.Cancel) throw new WMS.FFunction.FSilentException();
			}
		} // metoda

		/// <summary>
		/// Runs at the start of every FSelectLoad.Load. When a subscriber exists, it may replace
		/// AdHocFilter, and the new filter is pushed into the request about to be sent.
		/// </summary>
		private void DataLoader_OnAdHocFilter()
		{
			if (OnAdHocFilter != null)
			{
				OnAdHocFilter(this);
				if (_ADHF != null)
				{
					DataLoader.BrowseRequest.AHFilter = _ADHF;
				}
			}
		}

		/// <summary>
		/// Returns an empty string when nothing was selected.
		/// </summary>
		public string GetStringValue
		{
			get
			{
				String hodnota = string.Empty;
				this.SelectValueOrShowForm();
				if (this._Value != null)
					hodnota = Convert.ToString(this._Value);
				return hodnota;
			}
		}
	
		/// <summary>
		/// Rows in the latest load only, that is one page, not the whole result.
		/// </summary>
		public int PocetRadku
		{
			get
			{
				return DataLoader.LoadResults.RowsCount;
			}
		}

		/// <summary>
		/// Set either by the automatic single-row selection or by OK(). Otherwise it stays null.
		/// </summary>
		public DataRow SelectedRow 
		{
			get 
			{
				return _SelectedRow;
			}
		}


		/// <summary>
		/// True whenever more than one page is possible, meaning the loader is past page 0 or the
		/// last load reported more rows.
		/// </summary>
		private bool _ShowArrows
		{
			get
			{
				return !this.DataLoader.IsFirstPage || !this.DataLoader.IsLastPage;
			}
		}

		/// <summary>
		/// Hides Form.Text. The setter also writes Nadpis, so titles rebuilt in OnLoad and
		/// _AfterLoad keep the new caption.
		/// </summary>
		public new string Text
		{
			get
			{
				return base.Text;
			}
			set 
			{
				base.Text = value;
				_Nastaveni.Nadpis = base.Text;
			}
		}

		/// <summary>
		/// True only for an exact FSelect instance. Subclasses get false and handle showing the
		/// dialog themselves.
		/// </summary>
		protected bool IsParent
		{
			get
			{
				return (GetType() == typeof(FSelect));// nikoliv trida ktera muze byt derivovana
			}
		}

		/// <summary>
		/// Creates OK, Novy and Storno plus the grid on every call. The arrow buttons are created
		/// lazily in _AddButtons. Novy closes the dialog with Retry and Storno with Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this._BtnOK = new WmsButton(ButtonTextSelect);
			this.GridVyber = new AdvancedDataGrid();
			this._BtnNovy = new WmsButton(Message.GetMessage("Nový"));
			this._BtnStorno = new WmsButton(Message.GetMessage("Zrušit"));
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this._BtnOK.TabStop = false;
			this._BtnOK.Click += new System.EventHandler(this._BtnOK_Click);
			// 
			// advancedDataGrid1
			// 
			this.GridVyber.Dock = System.Windows.Forms.DockStyle.Fill;
			this.GridVyber.Name = "advancedDataGrid1";
			this.GridVyber.DoubleClick += new System.EventHandler(this._GridVyber_DoubleClick);
			this.GridVyber.KeyDown += new System.Windows.Forms.KeyEventHandler(this._GridVyber_KeyDown);
			this.GridVyber.OnColumnSort += new AdvancedDataGrid.RowFilterSortHandler(this._OnSortRows);
			this.GridVyber.OnRowFilter += new AdvancedDataGrid.RowFilterSortHandler(this._OnRowFilterSet);
			this.GridVyber.CurrentCellChanged += new System.EventHandler(this._GridVyber_CurrentCellChanged);
			this.GridVyber.MultiSelect = this is FMultiSelect ;
			// 
			// _btnNovy
			// 
			this._BtnNovy.TabStop = false;
			this._BtnNovy.DialogResult = System.Windows.Forms.DialogResult.Retry;
			// 
			// _btnStorno
			// 
			this._BtnStorno.TabStop = false;
			this._BtnStorno.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			// 
			// FSelect
			// 
			this.KeyPreview = true;// pro odchyceni enter i kdyz neni formular a text box.focus
			this.ClientSize = new System.Drawing.Size(238, 295);
			this.ControlBox = false;
			this.Controls.Add(this.GridVyber);
			this.Name = "FSelect";
			this.ResumeLayout(false);

		}

		#region EventHandlers

		/// <summary>
		/// Keeps the highlighted row in step with the current cell, so OK() reads the row the user
		/// sees selected.
		/// </summary>
		private void _GridVyber_CurrentCellChanged(object sender, EventArgs e)
		{
			GridVyber.Select(GridVyber.CurrentCell.RowNumber);
		}

		/// <summary>
		/// Podminky filtru z datagridu
		/// </summary>
		/// <param name="e">Args</param>
		private void _OnRowFilterSet(AdvancedDataGrid.RowFilterSortArgs e)
		{
			// A changed filter must start again from page 0. The reload itself happens in
			// _OnSortRows below, and the filter box copies the grid's condition when it concerns
			// the box's selected column.
			DataLoader.SetFirstpage();
			if (FilterBox != null && e.RowFilter.ContainsKey(FilterBox.SelectedColumnName))
			{
				FilterBox.Operator = e.RowFilter[FilterBox.SelectedColumnName].Operator;
				FilterBox.FilterValue = e.RowFilter[FilterBox.SelectedColumnName].FilterValue;
			}
			_OnSortRows(e);
		}

		/// <summary>
		/// Razeni z datagridu
		/// </summary>
		/// <param name="e"></param>
		private void _OnSortRows(AdvancedDataGrid.RowFilterSortArgs e)
		{
			// The setter stores the sort and filter and immediately reloads the current page,
			// which then calls _AfterLoad.
			DataLoader.RowFilter = e;
		}


		private void _GridVyber_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				OK();
		}

		private void _GridVyber_DoubleClick(object sender, EventArgs e)
		{
			// A double click counts only on a cell or row header, not on column headers or empty
			// grid space.
			if (GridVyber.HTI.Type == DataGrid.HitTestType.Cell || GridVyber.HTI.Type == DataGrid.HitTestType.RowHeader)
				OK();
		}

		private void _FilterBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			try
			{
				if (IsPressedEnter(e))
				{
					_ProcessData();
				}
			}
			catch (Exception ex)
			{
				Globals.CatchEx(ex);
			}
		}

		private void _BtnOK_Click(object sender, EventArgs e)
		{
			OK();
		}

		/// <summary>
		/// Moves one page back and reloads. The button is disabled on page 0 by _PovolTlacitka.
		/// </summary>
		private void _BtnVzad_Click(object sender, EventArgs e)
		{
			DataLoader.LoadNextPage(false);
		}

		private void _BtnVpred_Click(object sender, EventArgs e)
		{
			DataLoader.LoadNextPage(true);
		}
		#endregion EVENTHANDLERS

		/// <summary>
		/// Label of the OK button, read in InitializeComponent. Derived classes can change it.
		/// </summary>
		protected virtual string ButtonTextSelect
		{
			get
			{
				return "OK";
			}
		}

		/// <summary>
		/// Parses the scan, takes the WMS attribute for the configured Dimension, puts it into the
		/// filter box and filters with automatic selection.
		/// </summary>
		protected override void OnRetrievedBarCode(object sender, BarCodeScanner.BarCodeReaderEventArgs e)
		{
			if (_Nastaveni.AllowBarCodeRead)
			{
				Cache.BcParser.Parse(e.BarCode, e.CodeType);
				string val = Cache.BcParser.GetWMSattribute(_Nastaveni.Dimension, true);
				FilterBox.FilterValue = val;
				_ProcessData();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// From now on, load errors are reported via Globals.CatchEx instead of being thrown to
			// the caller.
			DataLoader.VisibleForm = true;
			base.Text = _Nastaveni.Nadpis;
			// The load message is the row range or count of the first load, for example " (1-50)",
			// appended to the title.
			if (!string.IsNullOrEmpty(DataLoader.LoadResults.Message))
			{
				base.Text += DataLoader.LoadResults.Message;
			}
		}

		protected override void LoadNewFormAfter()
		{
			base.LoadNewFormAfter();
			FilterBoxFocus();
		}

		/// <summary>
		/// A negative CurrentRowIndex means no row is current, so nothing happens. The row comes
		/// from the grid's DataView, so the grid's local sort and filter decide which data row is
		/// taken. Setting DialogResult closes the modal form.
		/// </summary>
		protected virtual void OK()
		{
			/* mohlo by se proklikavat nacitajici se data a i rucne generovane cisla - pokud se da Enter nez se neco fakt vybere - pad */
			try
			{
				if (GridVyber.CurrentRowIndex >= 0)
				{
					_SelectedRow = GridVyber.DView[GridVyber.CurrentRowIndex].Row;
					_Value = SelectedRow[0];
					DialogResult = DialogResult.OK; // ukonceni dialogoveho okna
				}
			}
			catch (Exception ex)
			{
				Globals.CatchEx(ex);
			}
		}

		private void _ProcessData()
		{
			ProcessData(true);
		}

		/// <summary>
		/// Applies the filter box condition to the grid. When autmaticky_vyber is true and the
		/// latest load has exactly one row, that row is accepted at once. Only FilterException is
		/// caught here; other exceptions go to the caller.
		/// </summary>
		public void ProcessData(bool autmaticky_vyber)
		{
			try
			{
				GridVyber.SetRowFilterColumn(FilterBox.SelectedColumnName, FilterBox.Operator, FilterBox.FilterValue, true);
				ProcessDataAfter();
				if (autmaticky_vyber && PocetRadku == 1)
					OK();
			}
			catch (AdvancedDataGrid.FilterException ex)
			{
				Globals.CatchEx(ex);
			}
		}

		public void DeleteRowFilter()
		{
			GridVyber.DeleteRowFilter();
		}

		protected void FilterBoxFocus()
		{
			if (FilterBox != null)
			{
				FilterBox.Focus();
			}
		}

		/// <summary>
		/// Hook run after each filter application. By default it puts focus back into the filter
		/// box.
		/// </summary>
		protected virtual void ProcessDataAfter()
		{
			FilterBoxFocus();
		}

		/// <summary>
		/// Empty by default. Receives copies of the config parameters and documents before each
		/// non-template load, and may replace them because both are passed by ref.
		/// </summary>
		protected virtual void BeforeRetrieve(ref UserDataParams par, ref UserDataDocuments documents)
		{
		}

		/// <summary>
		/// On success, rebuilds the title from Nadpis and the range and rebinds the grid. On
		/// failure, clears the grid.
		/// </summary>
		private void _AfterLoad(FSelectLoad sender, FSelectLoad.LoadResult e)
		{
			if (e.Success)
			{
				base.Text = _Nastaveni.Nadpis + e.Message;
				GridVyber.DView = e.Table.DefaultView;
				// Buttons are rebuilt only on page 0 and only when the need for arrows has changed
				// since the last build. Example: the first load fit one page, so
				// _IsMoreThenMaxRows is false. After the filter is cleared the page is not last,
				// _ShowArrows is true, the XOR is true and arrows are added.
				if (DataLoader.IsFirstPage && _IsMoreThenMaxRows ^ _ShowArrows)
				{
					_AddButtons(_Nastaveni.Buttons);
				}
				_PovolTlacitka();
			}
			else
				AdvancedDataGrid.SmazDataGrid(ref GridVyber);
		}

		/// <summary>
		/// The arrows stay null until _AddButtons first needs them, hence the null checks.
		/// </summary>
		private void _PovolTlacitka()
		{
			if (_BtnVzad != null)
				_BtnVzad.Enabled = !DataLoader.IsFirstPage;
			if (_BtnVpred != null)
				_BtnVpred.Enabled = !DataLoader.IsLastPage;
		}

		/// <summary>
		/// The arrows are created once and reused. The panel is cleared and refilled with back on
		/// the left and forward on the right. The aliases of OkNovyStorno share its value and land
		/// in the same case.
		/// </summary>
		private void _AddButtons(ButtonsEnum buttonsEnum)
		{
			if (_ShowArrows)
			{
				if (_BtnVpred == null)
				{
					_BtnVpred = new WmsButton("->");
					_BtnVpred.Click += new System.EventHandler(this._BtnVpred_Click);
				}
				if (_BtnVzad == null)
				{
					_BtnVzad = new WmsButton("<-");
					_BtnVzad.Click += new System.EventHandler(this._BtnVzad_Click);
				}
			}
			_PanelTlacitka.SmazControly();
			switch (buttonsEnum)
			{
				case ButtonsEnum.Ok:
					if (_ShowArrows)
						_PanelTlacitka.AddControls(new Control[] { _BtnVzad, _BtnOK, _BtnVpred });
					else
						_PanelTlacitka.AddControls(new Control[] { _BtnOK });
					break;
				case ButtonsEnum.OkStorno:
					if (_ShowArrows)
						_PanelTlacitka.AddControls(new Control[] { _BtnVzad, _BtnOK, _BtnStorno, _BtnVpred });
					else
						_PanelTlacitka.AddControls(new Control[] { _BtnOK, _BtnStorno });
					break;
				case ButtonsEnum.OkNovyStorno:
					if (_ShowArrows)
						_PanelTlacitka.AddControls(new Control[] { _BtnVzad, _BtnOK, _BtnNovy, _BtnStorno, _BtnVpred });
					else
						_PanelTlacitka.AddControls(new Control[] { _BtnOK, _BtnNovy, _BtnStorno });
					break;
			}
			// Records whether this build included arrows, for the comparison in _AfterLoad.
			_IsMoreThenMaxRows = _ShowArrows;
		}

		private void _FilterBox_OnColumnChanged(ref ColumnFilterControl.ColumnFilterArgs e)
		{
			if (GridVyber != null)
			{
				if (GridVyber.ColumnFilterItems.ContainsKey(e.ColName))
				{
					e.RelationOperator = GridVyber.ColumnFilterItems[e.ColName].Operator;
					e.FilterValue = GridVyber.ColumnFilterItems[e.ColName].FilterValue;
				}
			}
		}

		/// <summary>
		/// A column chooser plus a value box. Column 0 is never offered, and columns with an empty
		/// caption are skipped. _IndexTransform maps combo positions back to column indexes.
		/// Example: captions on columns 2 and 3 only give combo item 0 mapped to 2 and item 1
		/// mapped to 3.
		/// </summary>
		protected sealed class ColumnFilterControl : UserControl
		{
			private ComboBox _CbxColumns;
			private FilterBox _FilterBox;
			private DataColumnCollection _Columns;
			private bool _KeyPressEnabled = true;
			private System.ComponentModel.IContainer _Components = null;
			/// <summary>
			/// Combo item index mapped to DataColumnCollection index.
			/// </summary>
			private Dictionary<int, int> _IndexTransform = new Dictionary<int, int>();

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (_Components != null)
					{
						_Components.Dispose();
					}
				}
				base.Dispose(disposing);
			}

			private void InitializeComponent()
			{
				this._CbxColumns = new ComboBox();
				this._FilterBox = new FilterBox();
				SuspendLayout();
				// 
				// cbxColumns
				// 
				this._CbxColumns.Location = new System.Drawing.Point(0, 0);
				this._CbxColumns.Name = "cbxColumns";
				this._CbxColumns.Font = Others.ApplyFontScale(this._CbxColumns.Font);
				this._CbxColumns.Size = new Size(Width / 3, 40);
				this._CbxColumns.TabStop = false;
				this._CbxColumns.DropDownStyle = ComboBoxStyle.DropDownList;
				// 
				//_FilterBox
				// 
				this._FilterBox.Location = new Point(_CbxColumns.Width, 0);
				this._FilterBox.OnCalendarShowHide += _FilterBox_OnCalendarShowHide;
				this._FilterBox.Width = Width - _CbxColumns.Width;
				this._FilterBox.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
				this.Controls.Add(this._CbxColumns);
				this.Controls.Add(this._FilterBox);
				this.Name = "ColumnFilter";
				
				ResumeLayout(false);

			}

			private void _FilterBox_OnCalendarShowHide(object sender, EventArgs e)
			{
				// The calendar can change the box height, so the control is resized to the taller
				// of its two parts.
				this.Height = Math.Max(_CbxColumns.Height, _FilterBox.Height);
			}

			/// <summary>
			/// The combo gets one third of the width and the value box gets the rest. Example:
			/// Width 240 gives 80 and 160.
			/// </summary>
			protected override void OnResize(EventArgs e)
			{
				base.OnResize(e);
				int w = Width / 3;
				int h = Math.Max(_CbxColumns.Height, _FilterBox.Height);
				_CbxColumns.Size = new Size(w, h);
				_FilterBox.Location = new Point(_CbxColumns.Width, 0);
				_FilterBox.Size = new Size(Width - _CbxColumns.Width, h);
			}
			#region ctor
			public ColumnFilterControl(DataColumnCollection column_range)
				: this(column_range, null)
			{
			}

			/// <summary>
			/// filterValue is optional. When it is non-empty, it fills the value box after the
			/// first column has been selected.
			/// </summary>
			public ColumnFilterControl(DataColumnCollection column_range, string filterValue)
			{
				InitializeComponent();
				this.Height = Math.Max(_CbxColumns.Height, _FilterBox.Height);
				_Columns = column_range;
				//columns
				_CbxColumns.Items.Clear();
				// Starts at 1 because column 0 is the returned value column.
				for (int i = 1; i < _Columns.Count; ++i)
				{
					DataColumn column = column_range[i];
					if (!string.IsNullOrEmpty(column.Caption))
					{
						_CbxColumns.Items.Add(column.Caption);
						_IndexTransform[_CbxColumns.Items.Count - 1] = i;
					}
				}
				// The handler is attached before index 0 is selected, so the first column's data
				// type is set. Because that handler clears the value, the initial filterValue must
				// be assigned afterwards.
				_CbxColumns.SelectedIndexChanged += new EventHandler(_CbxColumns_SelectedIndexChanged);
				if (_CbxColumns.Items.Count > 0)
					_CbxColumns.SelectedIndex = 0;
				if (!string.IsNullOrEmpty(filterValue))
					FilterValue = filterValue;
				_FilterBox.KeyDown += new KeyEventHandler(_FilterBox_KeyDown);
			}
			#endregion ctor

			/// <summary>
			/// Enter is passed on as a KeyPress with '\r'. Up and Down move focus forward to the
			/// parent's next tab-stop control, wrapping around.
			/// </summary>
			void _FilterBox_KeyDown(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Enter)
					_RunKeyPress(new KeyPressEventArgs('\r'));
				if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
					Parent.SelectNextControl(this, true, true, false, true);
			}

			/// <summary>
			/// Hides Control.Focus and sends focus straight to the value box.
			/// </summary>
			new public void Focus()
			{
				_FilterBox.Focus();
			}

			/// <summary>
			/// Translates the combo position to the real column index through _IndexTransform.
			/// </summary>
			public int SelectedColumnIndex
			{
				get
				{
					return _IndexTransform[_CbxColumns.SelectedIndex];
				}
			}

			public string SelectedColumnName
			{
				get
				{
					return _Columns[SelectedColumnIndex].ColumnName;
				}
			}

			public FilterOperator Operator
			{
				get
				{
					return _FilterBox.Operator;
				}
				set
				{
					_FilterBox.Operator = value;
				}
			}

			public object FilterValue
			{
				get
				{
					return _FilterBox.Value;
				}
				set
				{
					_FilterBox.Value = value;
				}
			}

			/// <summary>
			/// The arguments go by ref so subscribers can replace the operator and value that are
			/// applied back afterwards.
			/// </summary>
			public delegate void ColumnFilterHandler(ref ColumnFilterArgs e);
			public event ColumnFilterHandler OnColumnChanged;
			public class ColumnFilterArgs : EventArgs
			{
				private string _Colname;
				public FilterOperator RelationOperator;
				public object FilterValue;

				public ColumnFilterArgs(string colName)
				{
					_Colname = colName;
				}

				public string ColName
				{
					get
					{
						return _Colname;
					}
				}
			}

			/// <summary>
			/// A column change sets the value box to that column's type and clears the value. A
			/// subscriber may then supply the column's stored condition; FSelect hands back the
			/// grid's existing filter for that column.
			/// </summary>
			private void _CbxColumns_SelectedIndexChanged(object sender, EventArgs e)
			{
				_FilterBox.SetFilterDataType(_Columns[SelectedColumnIndex].DataType);
				FilterValue = null;
				if (OnColumnChanged != null)
				{
					ColumnFilterArgs args = new ColumnFilterArgs(this.SelectedColumnName);
					args.RelationOperator = Operator;
					args.FilterValue = FilterValue;
					OnColumnChanged(ref args);
					Operator = args.RelationOperator;
					FilterValue = args.FilterValue;
				}
			}

			/// <summary>
			/// Hides Control.KeyPress with its own delegate, raised only from _RunKeyPress.
			/// </summary>
			public delegate void OnkeyPress(object sender, KeyPressEventArgs e);
			public event OnkeyPress KeyPress;

			private void _RunKeyPress(KeyPressEventArgs e)
			{
				// Raised only while a column is selected.
				if (_KeyPressEnabled && KeyPress != null && _CbxColumns.SelectedIndex >= 0)
				{
					KeyPress(this, e);
				}
			}

			protected override void OnGotFocus(EventArgs e)
			{
				_FilterBox.Focus();
			}
		}

		/// <summary>
		/// Shared static list of function and parameter pairs. The last entry counts as the current
		/// function when a browse template is looked up.
		/// </summary>
		internal static FunctionParamList ParametryFunkci = new FunctionParamList();
		internal class FunctionParamList : List<KeyValuePair<FunctionInfo, FunctionParams>>
		{
			/// <summary>
			/// Appends without checking for duplicates.
			/// </summary>
			public new void Add(FunctionInfo funkce, FunctionParams parametry)
			{
				base.Add(new KeyValuePair<FunctionInfo, FunctionParams>(funkce, parametry));
			}

			/// <summary>
			/// Removes every entry whose function number matches, not just the first one.
			/// </summary>
			public new void Remove(int funkce)
			{
				base.RemoveAll(bk => bk.Key.Funkce == funkce);
			}

			/// <summary>
			/// Builds keys from select_code. Example: code "x" with x_sablona=12 and
			/// x_sablona_poradac=0 falls back to "poradac". If that is 5, the result is an ad hoc
			/// request on report 5 for browse 12, with a filter taken from x_sablona_filtr or
			/// "filtr" when positive. A template without any report shows an error and returns
			/// false.
			/// </summary>
			public bool TryGetBrowseRequest(string select_code, out BrowseRequest request)
			{
				request = null;
				int sablona;
				if (_CurrentParam != null
					&& (sablona = _CurrentParam.GetInt32Value(select_code + "_sablona", 0)) > 0)
				{
					int report = _CurrentParam.GetInt32Value(select_code + "_sablona_poradac", 0);
					if (report == 0)
						report = _CurrentParam.GetInt32Value("poradac", 0);
					if (report > 0)
					{
						BrowseID browseid = new BrowseID();
						browseid.BrowseType = BrowseType.DefaultBrowse;
						browseid.BrowseNumber = sablona;
						request = new BrowseRequest(report, BrowseLookUp.AdHoc, browseid);
						int filtr = _CurrentParam.GetInt32Value(select_code + "_sablona_filtr", 0);
						if (filtr == 0)
							filtr = _CurrentParam.GetInt32Value("filtr", 0);
						if (filtr > 0)
							request.Filter = new BigFilter(filtr);
					}
					else
						Message.Error("Pro šablonu {0} není v konfiguraci funkce {1} definován pořadač.", _CurrentParam.GetStringValue(select_code + "_sablona_nazev", string.Empty), this[this.Count - 1].Key.Nazev);
				}
				return request != null;
			}

			/// <summary>
			/// Parameters of the last list entry, or null when the list is empty.
			/// </summary>
			private FunctionParams _CurrentParam
			{
				get
				{
					return this.Count > 0 ? this[this.Count - 1].Value : null;
				}
			}
		}

		/// <summary>
		/// Dialog options plus the run configuration. Constructors chain, each adding settings. The
		/// defaults are the "Výběr" title, Ok only, barcode off and no forced dialog.
		/// </summary>
		public class Config
		{
			private bool _AlwaysShowDialog;
			private bool _AllowBarCodeRead;
			private bool _OnlyBarCodeRead;
			private string _Nadpis;
			/// <summary>
			/// When non-empty, the first load is filtered to this value and the dialog enables
			/// barcode reading.
			/// </summary>
			public string Reference;
			private WMSTextBoxesEnum _Dimension;
			private ButtonsEnum _Buttons;
			internal XmlRunConfig ConfigXmlRun;

			public Config()
			{
				ConfigXmlRun = new XmlRunConfig();
				Nadpis = Message.GetMessage("Výběr");
				AlwaysShowDialog = false;
				_AllowBarCodeRead = false;
				_Buttons = ButtonsEnum.Ok;
				Dimension = WMSTextBoxesEnum.undefined;
			}

			public Config(string code)
				: this()
			{
				ConfigXmlRun.SetParams(code, null);
			}

			public Config(string code, ButtonsEnum buttons)
				: this(code)
			{
				Buttons = buttons;
			}

			public Config(string code, ButtonsEnum buttons, bool alwaysShowDialog, bool aktivniCtecka)
				: this(code, buttons)
			{
				AlwaysShowDialog = alwaysShowDialog;
				AllowBarCodeRead = aktivniCtecka;
			}

			public Config(string code, ButtonsEnum buttons, bool alwaysShowDialog, bool aktivniCtecka, string nadpis)
				: this(code, buttons, alwaysShowDialog, aktivniCtecka)
			{
				Nadpis = nadpis;
			}

			public Config(string code, ButtonsEnum buttons, UserDataParams userData)
				: this(code, buttons)
			{
				// Replaces the empty UserDataParams created by the chained constructor with
				// userData.
				ConfigXmlRun.SetParams(code, userData);
			}

			public Config(string code, ButtonsEnum buttons, UserDataParams userData, bool alwaysShowDialog, bool aktivniCtecka)
				: this(code, buttons, alwaysShowDialog, aktivniCtecka)
			{
				ConfigXmlRun.SetParams(code, userData);
			}

			public Config(string code, ButtonsEnum buttons, UserDataParams userData, bool alwaysShowDialog, bool aktivniCtecka, string nadpis)
				: this(code, buttons, alwaysShowDialog, aktivniCtecka, nadpis)
			{
				ConfigXmlRun.SetParams(code, userData);
			}

			public Config(string code, UserDataParams userdata)
				: this()
			{
				ConfigXmlRun.SetParams(code, userdata);
			}

			/// <summary>
			/// These parameters are copied into every config-based load.
			/// </summary>
			public void AddParameter(string name, object value)
			{
				this.ConfigXmlRun.UserDataParams.AddParameter(name, value);
			}

			public bool AllowBarCodeRead
			{
				get
				{
					return _AllowBarCodeRead;
				}
				set
				{
					_AllowBarCodeRead = value;
				}
			}

			public bool OnlyBarCodeRead
			{
				get
				{
					return _OnlyBarCodeRead;
				}
				set
				{
					_OnlyBarCodeRead = value;
				}
			}

			public bool AlwaysShowDialog
			{
				get
				{
					return _AlwaysShowDialog;
				}
				set
				{
					_AlwaysShowDialog = value;
				}
			}

			public string Nadpis
			{
				get
				{
					return _Nadpis;
				}
				set
				{
					_Nadpis = value;
				}
			}

			public WMSTextBoxesEnum Dimension
			{
				get
				{
					return _Dimension;
				}
				set
				{
					_Dimension = value;
				}
			}

			public ButtonsEnum Buttons
			{
				get
				{
					return _Buttons;
				}
				set
				{
					_Buttons = value;
				}
			}
		}

		/// <summary>
		/// StornoNew, ZalUvolnit and ZalUvolnitOdlozit are aliases with the same value as
		/// OkNovyStorno.
		/// </summary>
		public enum ButtonsEnum
		{
			Ok,
			OkStorno,
			OkNovyStorno,
			StornoNew = OkNovyStorno, ZalUvolnit = OkNovyStorno, ZalUvolnitOdlozit = OkNovyStorno
		};

		public class XmlRunConfig
		{
			private string _SQLcode;
			private UserDataParams _UserData;

			public string SQLcode
			{
				get
				{
					return _SQLcode;
				}
			}
			public UserDataParams UserDataParams
			{
				get
				{
					return _UserData;
				}
			}
			/// <summary>
			/// A null userdata is replaced by an empty UserDataParams.
			/// </summary>
			public void SetParams(string code, UserDataParams userdata)
			{
				_SQLcode = code;
				_UserData = userdata;
				if (this._UserData == null)
					this._UserData = new UserDataParams();
			}

			/// <summary>
			/// Copied for each load and handed to BeforeRetrieve together with the parameters.
			/// </summary>
			public UserDataDocuments Documents = new UserDataDocuments();
		}
		#region load_data
		/// <summary>
		/// Loads data in one of two modes. With a browse template it sends BrowseRequest with row
		/// bounds; otherwise it runs FSelectRetrieve with the SQL code and a "page" parameter. It
		/// keeps the current page, the grid's sort and filter, and the last result, which the
		/// paging properties read.
		/// </summary>
		protected class FSelectLoad
		{
			private XmlCommunicator.BrowseRequest _BrowseRequest;
			private bool _IsTemplateDefined;
			private LoadResult _LoadResult;
			private AdvancedDataGrid.RowFilterSortArgs _GridFilter;
			private DataLoadBefore _OnLoadBefore;
			/// <summary>
			/// zda se ma provadet akce na grafickem prostredi. Pretizeno natvrdo na true pokud po zavolani metody View je tato promenna VisibleForm == true prepsana na false
			/// </summary>
			public bool VisibleForm = false;
			private XmlRunConfig _Config = null;
			/// <summary>
			/// Zero-based page index. Page 0 counts as first.
			/// </summary>
			private int _ActualPage = 0;
			/// <summary>
			/// Added to the next config-based load only and then cleared.
			/// </summary>
			private List<KeyValuePair<string, object>> _OneTimeParams = new List<KeyValuePair<string, object>>();

			public delegate void AdHocFilterHandler();
			public event AdHocFilterHandler OnAdHocFilter;

			public BrowseRequest BrowseRequest
			{
				get
				{
					return this._BrowseRequest;
				}
			}

			public FSelectLoad(Config fSelectConfig, DataLoadBefore beforeLoadMethod)
			{
				VisibleForm = false;
				_ActualPage = 0;
				_OnLoadBefore = beforeLoadMethod;
				// In template mode _Config stays null. Without a template, _BrowseRequest is
				// whatever TryGetBrowseRequest returned.
				_IsTemplateDefined = ParametryFunkci.TryGetBrowseRequest(fSelectConfig.ConfigXmlRun.SQLcode, out _BrowseRequest);
				if (_IsTemplateDefined)
					this._BrowseRequest.IncludeColumnInfo = true;
				else
					this._Config = fSelectConfig.ConfigXmlRun;
			}


			public struct LoadResult
			{
				public DataTable Table;
				public int RowsCount;
				public string Message;
				public bool Success;
				public bool LastPage;
			}

			public LoadResult LoadResults
			{
				get
				{
					return this._LoadResult;
				}
			}

			public List<KeyValuePair<string, object>> OneTimeParams
			{
				get
				{
					return this._OneTimeParams;
				}
			}

			/// <summary>
			/// Set-only. Each assignment reloads the current page immediately.
			/// </summary>
			public AdvancedDataGrid.RowFilterSortArgs RowFilter
			{
				set
				{
					_GridFilter = value;
					_Load();
				}
			}

			public bool IsFirstPage
			{
				get
				{
					return (_ActualPage == 0);
				}
			}
			/// <summary>
			/// Taken from the last load. A failed load leaves it true.
			/// </summary>
			public bool IsLastPage
			{
				get
				{
					return this._LoadResult.LastPage;
				}
			}

			public event DataLoadAfter OnLoadAfter;

			/// <summary>
			/// Always starts at page 0. A reference filters on the key column, using equality by
			/// name in template mode or CompareOperator.Defined on column index 1 otherwise.
			/// Without a reference, all rows of page 0 are loaded.
			/// </summary>
			public LoadResult RetrieveAccordingReference(string reference)
			{
				SetFirstpage();
				if (!string.IsNullOrEmpty(reference))
				{
					if (_IsTemplateDefined)
					{
						// Zero bounds are sent for this probe request, whose response is used only
						// to read the name of column 1.
						_BrowseRequest.Bounds.LowerBound = 0;
						_BrowseRequest.Bounds.UpperBound = 0;
						BrowseResponse br = XML.ProcessBrowse(this._BrowseRequest);
						//mezi uzivatelema nejsou v sablone povinne definovany sloupce
						//a to dokonce i klicove sloupce
						//proto se vzdy zacina od 1 a pokud neni k dispozici sablona, tak se musi z configu natvrdo danej index klicovyho sloupce nacist
						string reference_name = br.Table.Columns[1].ColumnName;
						LoadResult res = this.Load(new UserDataRowFilterItem(reference_name, new CompareFilterCondition(CompareOperator.Equal, reference)), _ActualPage);
						return res;
					}
					else
					{
						UserDataRowFilterItem item = new UserDataRowFilterItem();
						item.ColumnIndex = 1;
						item.Condition = new CompareFilterCondition(CompareOperator.Defined, reference);
						return Load(item, 0);
					}
				}
				else
					return Load(null, _ActualPage);
			}

			public void SetFirstpage()
			{
				this._ActualPage = 0;
			}

			/// <summary>
			/// Raises OnAdHocFilter first. The finally block stores the result even when an
			/// exception escapes, so a failure leaves an empty table, RowsCount 0 and Success
			/// false.
			/// </summary>
			public LoadResult Load(UserDataRowFilterItem rowFilterItem, int page)
			{
				if (OnAdHocFilter != null)
				{
					OnAdHocFilter();
				}
				bool success = false;
				string loadmsg = string.Empty;
				bool lastpage = true;
				DataTable table = new DataTable();
				try
				{
					if (_IsTemplateDefined)
					{
						// Filters and sort order are rebuilt from scratch on every load, from the
						// argument and _GridFilter.
						_BrowseRequest.RowFilter = new RowFilter();
						_BrowseRequest.SortOrder = new XmlCommunicator.SortOrder();
						//pokud je stranka >= 0 pak se prochazi, jinak se nastavujou natvrdo dolni a horni meze na 0 - data se pouze filtruji
						if (page >= 0)
						{
							// Example: page 2 with MaximumRadkuKNacteni 50 gives bounds 101 to
							// 151.
							_BrowseRequest.Bounds.LowerBound = page * Cache.MaximumRadkuKNacteni + 1;
							_BrowseRequest.Bounds.UpperBound = _BrowseRequest.Bounds.LowerBound + Cache.MaximumRadkuKNacteni;
						}
						else
						{
							_BrowseRequest.Bounds.LowerBound = 0;
							_BrowseRequest.Bounds.UpperBound = 0;
						}
						//nastaveni pozadovanych filtru a razeni pokud je to pozadovano
						if (rowFilterItem != null && rowFilterItem.Condition != null)
							_BrowseRequest.RowFilter.RowFilterItems.Add(rowFilterItem);
						if (_GridFilter != null)
						{
							// Each grid column adds a filter when it has a value and a sort column
							// when a direction is set.
							foreach (Base.ColumnFilterItem cfi in _GridFilter.RowFilter.Values)
							{
								if (cfi.FilterValue != null)
								{
									RowFilterItem rfi = new RowFilterItem();
									rfi.ColumnName = cfi.ColumnName;
									rfi.Condition = XML.Convert2FilterCondition(cfi);
									_BrowseRequest.RowFilter.RowFilterItems.Add(rfi);
								}
								if (cfi.Sort != SortingDirection.None)
								{
									SortColumn sc = new SortColumn();
									sc.ColumnName = cfi.ColumnName;
									sc.Sort = cfi.Sort == SortingDirection.Asc ? SortDirection.Ascending : SortDirection.Descending;
									_BrowseRequest.SortOrder.BrowseSortColumns.Add(sc);
								}
							}
						}
						BrowseResponse br = XML.ProcessBrowse(this._BrowseRequest);
						if (br.AuditLog.STATE == XmlResult.ResultState.OK)
						{
							table = br.Table;
							// The count is capped at the page size for the range text, so page 2
							// shows " (101-150)". A count above the page size means more rows
							// exist, so lastpage is cleared.
							int realrowount = br.rowsInfo.RowCount > Cache.MaximumRadkuKNacteni ? Cache.MaximumRadkuKNacteni : br.rowsInfo.RowCount;
							loadmsg = " (" + _BrowseRequest.Bounds.LowerBound + "-" + (_BrowseRequest.Bounds.LowerBound + realrowount - 1) + ")";
							success = true;
							if (br.rowsInfo.RowCount > Cache.MaximumRadkuKNacteni)
								lastpage = false;
						}
						else
						{
							Message.DetailError(br.AuditLog.Messages.message, br.AuditLog.Messages.Detail);
						}
					}
					else // neni definovana sablona, bere se definice z configu
					{ // neni definovana sablona, bere se definice z configu
						FSelectRetrieve rtvs = new FSelectRetrieve(_Config.SQLcode);
						// pracuje se s kopiemi datovejch tabulek
						UserDataParams dtable = (UserDataParams)_Config.UserDataParams.Copy();
						UserDataDocuments dctable = (UserDataDocuments)_Config.Documents.Copy();
						// Called on every load, so changes made in BeforeRetrieve never persist in
						// the config itself.
						_OnLoadBefore(ref dtable, ref dctable); // event
						foreach (KeyValuePair<string, object> pair in _OneTimeParams)
						{
							dtable.AddParameter(pair);
						}
						_OneTimeParams.Clear(); // jen jednou se nastavuji parametry
						// Paging is done by the SQL side from this parameter.
						dtable.AddParameter("page", page);
						rtvs.UserData.Add(dtable);
						rtvs.UserData.Add(dctable);
						// The filter datastore is attached only when there is a reference
						// condition or grid state. Grid columns are added even without a value, so
						// their sort still gets through.
						if (rowFilterItem != null || _GridFilter != null)
						{ // default filter
							RowFilterDataStore dsRowFilter = new RowFilterDataStore();
							if (rowFilterItem != null && rowFilterItem.Condition != null)
								dsRowFilter.AddFilterItem(rowFilterItem, null);
							if (_GridFilter != null)
							{
								foreach (string column in _GridFilter.RowFilter.Keys)
								{
									dsRowFilter.AddFilterItem(_GridFilter.RowFilter[column]);
								}
							}
							rtvs.UserData.Add(dsRowFilter);
						}
						XmlResult xr = rtvs.Retrieve();
						if (rtvs.IsSuccess)
						{
							success = true;
							table = xr.OutputParams;
							if (!string.IsNullOrEmpty(xr.OuputParamsRowCount))
								loadmsg = " (" + xr.OuputParamsRowCount + ")";
							// A row count text ending in "..." marks that more rows exist.
							if (xr.OuputParamsRowCount.EndsWith("..."))
								lastpage = false;
						}
						else
						{
							// Not caught below. It propagates after finally has stored the empty
							// result.
							throw new FSilentException();
						}
					} // neni definovana sablona, bere se definice z configu
				}
				catch (XmlCommunicator.XmlCommunicator.UnsuccessfulXmlDataException ex)
				{
					// With the form shown, the error is reported and the empty result is returned.
					// Before that, it is thrown to the caller.
					if (VisibleForm) Globals.CatchEx(ex);
					else throw ex;
				}
				catch (XmlCommunicator.XmlConnector.XmlConnectorException ex)
				{
					if (VisibleForm) Globals.CatchEx(ex);
					else throw ex;
				}
				finally
				{
					_LoadResult = new LoadResult();
					_LoadResult.Success = success;
					_LoadResult.LastPage = lastpage;
					_LoadResult.Table = table;
					_LoadResult.RowsCount = table.Rows.Count;
					_LoadResult.Message = loadmsg;
				}
				return _LoadResult;
			}

			/// <summary>
			/// Reloads the current page without a reference filter and notifies OnLoadAfter. A
			/// negative page, reached by stepping back from page 0, skips the load.
			/// </summary>
			private void _Load()
			{
				if (_ActualPage >= 0)
				{
					LoadResult load_result = Load(null, _ActualPage);
					if (OnLoadAfter != null)
					{
						OnLoadAfter(this, load_result);
					}
				}
			}

			public void LoadNextPage(bool next)
			{
				if (next)
					++_ActualPage;
				else
					--_ActualPage;
				this._Load();
			}

			public delegate void DataLoadBefore(ref UserDataParams userDataParams, ref UserDataDocuments documents);
			public delegate void DataLoadAfter(FSelectLoad sender, LoadResult e);

		}
		/// <summary>
		/// Adds a numeric column index, used by the config-based filter datastore instead of a
		/// column name.
		/// </summary>
		protected class UserDataRowFilterItem : RowFilterItem
		{
			private int _ColumnIndex;
			public int ColumnIndex
			{
				get
				{
					return _ColumnIndex;
				}
				set
				{
					_ColumnIndex = value;
				}
			}

			public UserDataRowFilterItem()
			{
			}

			public UserDataRowFilterItem(string columnName, FilterCondition condition)
				: base(columnName, condition)
			{
			}
		}

		/// <summary>
		/// A table named "rowFilter" with one row per filter item: column index, operator, value,
		/// sort flag and value type name.
		/// </summary>
		private sealed class RowFilterDataStore : Datastore
		{
			public RowFilterDataStore()
			{
				TableName = "rowFilter";
				AddColumn("f_index", typeof(System.Int32));
				AddColumn("f_operator", typeof(string));
				AddColumn("f_value", typeof(object));
				AddColumn("sort", typeof(string));
				AddColumn("type", typeof(string));
			}
			public void AddFilterItem(ColumnFilterItem colInfo)
			{
				FilterCondition fitem = XML.Convert2FilterCondition(colInfo);
				// The sort direction is encoded as "A", "D" or an empty string.
				string sortitem = colInfo.Sort == SortingDirection.Asc ? "A" : colInfo.Sort == SortingDirection.Desc ? "D" : "";
				_AddFilterItem(colInfo.ColumnIndex, fitem, sortitem);
			}
			public void AddFilterItem(UserDataRowFilterItem item, string sort)
			{
				_AddFilterItem(item.ColumnIndex, item.Condition, sort);
			}

			/// <summary>
			/// f_index is written only for positive indexes. The operator and type name, for
			/// example "System.Int32", are written only when a value exists.
			/// </summary>
			private void _AddFilterItem(int columnIndex, FilterCondition condition, string sort)
			{
				int row = this.NewRowGetIndex();
				if (columnIndex > 0)
					SetItem(row, "f_index", columnIndex); 
				if (condition.FilterValue != null)
				{
					SetItem(row, "f_value", condition.FilterValue);
					SetItem(row, "type", condition.FilterValue.GetType().ToString());
					if (!string.IsNullOrEmpty(condition.GetCondition()))
						SetItem(row, "f_operator", condition.GetCondition());
				}
				if (!string.IsNullOrEmpty(sort))
				{
					SetItem(row, "sort", sort);
				}
			}

		}


		#endregion // load_data
		/// <summary>
		/// The message text passes through Base.Message.GetMessage before it reaches
		/// ApplicationException.
		/// </summary>
		public class SelectException : ApplicationException
		{
			public SelectException(string message)
				: base(Base.Message.GetMessage(message))
			{
			}
		}
	}
}
