using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Base;
using XmlCommunicator;

namespace WMS
{
	/// <summary>
	/// Tab page with a grid: RefreshView loads the rows of SelectArgs; the first column holds the
	/// record number that CurrentValue, SelectedValues and the double-click/Enter event hand on.
	/// </summary>
	[DesignerCategory("Code")]
	public class GridTabPage : WmsTabPage
	{
		public delegate void DoubleClickEnterKeyDownEventHandler(GridTabPage sender, int value);
		public event DoubleClickEnterKeyDownEventHandler DoubleClickEnterKeyDownEvent;

		private AdvancedDataGrid _Grid;

		public GridTabPage(string nazev, int tabSelectIndex)
		{
			Text = nazev;
			TabSelectIndex = tabSelectIndex;
			_Grid = new AdvancedDataGrid();
			_Grid.Dock = DockStyle.Fill;
			_Grid.DoubleClick += new EventHandler(_Grid_DoubleClick);
			_Grid.KeyDown += new KeyEventHandler(_Grid_KeyDown);
			Controls.Add(_Grid);
		}

		/// <summary>
		/// A page over a table the function fills itself; it has no select of its own.
		/// </summary>
		public GridTabPage(string nazev, DataTable table)
			: this(nazev, -1)
		{
			_Grid.DView = table.DefaultView;
		}

		public int PocetRadku
		{
			get { return _Grid.RowCount; }
		}

		/// <summary>
		/// Record number of the current row, 0 when there is none.
		/// </summary>
		public int CurrentValue
		{
			get
			{
				if (_Grid.DView == null || _Grid.CurrentRowIndex < 0 || _Grid.CurrentRowIndex >= _Grid.RowCount)
					return 0;
				return Others.ConvertToInt(_Grid.DView[_Grid.CurrentRowIndex].Row[0], 0);
			}
		}

		public List<int> SelectedValues
		{
			get
			{
				List<int> list = new List<int>();
				foreach (int i in _Grid.GetSelectedRowsIndexes)
					list.Add(Others.ConvertToInt(_Grid.DView[i].Row[0], 0));
				return list;
			}
		}

		/// <summary>
		/// Record numbers of all rows shown.
		/// </summary>
		public ArrayList GetValues()
		{
			return _Grid.RecordNumbers();
		}

		public override void RefreshView()
		{
			// A page without SelectArgs keeps the table it was given.
			if (SelectArgs == null)
			{
				_Grid.RedrawWithFilter();
				return;
			}
			XmlResult result;
			if (XML.RunFunction(SelectArgs, out result) && result.OutputParams != null)
				_Grid.DView = result.OutputParams.DefaultView;
			else
				ClearView();
		}

		public override void ClearView()
		{
			AdvancedDataGrid.SmazDataGrid(ref _Grid);
		}

		public override void FocusToFirst()
		{
			_Grid.Focus();
			if (_Grid.RowCount > 0)
			{
				// A grid on a tab not shown yet gets its window first: Mono sets no current row without one.
				if (!_Grid.IsHandleCreated) _Grid.Handle.ToInt32();
				_Grid.CurrentRowIndex = 0;
				_Grid.Select(0);
			}
		}

		/// <summary>Lets the grid select several rows at once (SelectedValues).</summary>
		public bool SelectMoreRows
		{
			get { return _Grid.MultiSelect; }
			set { _Grid.MultiSelect = value; }
		}

		public void AddButtons(params WmsButton[] tlacitka)
		{
			ControlPanel panControls = new ControlPanel();
			panControls.SuspendLayout();
			Controls.Add(panControls);
			panControls.AddControls(tlacitka);
			panControls.ResumeLayout(false);
		}

		private void _Grid_DoubleClick(object sender, EventArgs e)
		{
			if (_Grid.HTI.Type == DataGrid.HitTestType.Cell || _Grid.HTI.Type == DataGrid.HitTestType.RowHeader)
				_OnDoubleClickEnter();
		}

		private void _Grid_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				e.Handled = true;
				_OnDoubleClickEnter();
			}
		}

		private void _OnDoubleClickEnter()
		{
			if (DoubleClickEnterKeyDownEvent != null)
				DoubleClickEnterKeyDownEvent(this, CurrentValue);
		}
	}
}
