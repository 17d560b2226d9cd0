/*
 * Lets the user collect records into a selection list and returns their record numbers. The rows
 * come from the inherited grid `GridVyber` on the "K dispozici" tab and move into `_GridVybrano`
 * on the "Vybrané" tab. `GetDocuments` drives the flow. `SelectValueOrShowForm` preloads rows that
 * are already chosen, builds the tabbed layout, shows the dialog modally and turns Cancel into
 * `FFunction.FSilentException`. While the dialog is open, `BeforeRetrieve` passes the collected
 * record numbers into each reload, `OK` moves the selected rows across, and Enter or a
 * double-click removes a collected row. `OnItemSelectBefore` can veto each single move through
 * `ItemMovedArgs.MoveItem`.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.Collections.Generic;

using Base;
using static Base.Others;
using WMS;
using BarCodeScanner;
using Message = Base.Message;

namespace WMS
{
   /// <summary>
   /// The constructor only stores the config; all other state is read from it each time
   /// `SelectValueOrShowForm` runs.
   /// </summary>
   sealed class FMultiSelect : FSelect
   {
      /// <summary>
      /// Raised once per row before it is added or removed, with `MoveItem` preset to true; a
      /// handler that sets it to false leaves that row where it is.
      /// </summary>
      public event OnItemSelectedHandler OnItemSelectBefore;
      /// <summary>
      /// For additions it is raised only after the row was imported. For removals it is raised with
      /// a null `RowToMove` whenever the current row qualified for removal.
      /// </summary>
      public event OnItemSelectedHandler OnItemSelectAfter;

      /// <summary>
      /// Replaced by the collected record numbers only when `_CreateDocument` accepts a non-empty
      /// list; otherwise it stays empty.
      /// </summary>
      private ArrayList _Documents = new ArrayList();
      public ArrayList Documents { get { return _Documents; } }

      int _ClassNumber = 0;

      FCreateConfig _Nastaveni;

      TabControl _TabControl1;
      TabPage _TabVybrano;
      TabPage _TabVyber;
      WmsButton _BtnStorno;
      WmsButton _BtnOk;
      Base.ControlPanel _Tlacitka;
      Base.AdvancedDataGrid _GridVybrano;
      PictureBox _PictureBox1;

      /// <summary>
      /// Kept in a field so that `_Switch2Tabpage` detaches and reattaches the very same delegate
      /// instance.
      /// </summary>
      EventHandler TabpageChanged;

      FFunction.FunctionInfo _Fi;
      bool _MeziSkladovyPrevod { get { return _Fi.StdFunkce == WMSFunkce.MeziskladovyPrevod; } }

      public FMultiSelect(FCreateConfig cf)
         : base(cf)
      {
         _Nastaveni = cf;
      }

      /// <summary>
      /// Returns only after OK, because a cancelled dialog throws `FSilentException` out of this
      /// call.
      /// </summary>
      public ArrayList GetDocuments()
      {
         SelectValueOrShowForm();
         return Documents;
      }

      protected override void SelectValueOrShowForm()
      {
         // Must run before `InitializeComponent`, which moves whatever controls the base form has
         // already added onto the tabs.
         base.SelectValueOrShowForm();

         _ClassNumber = _Nastaveni.ClassNumber;
         _Fi = _Nastaveni.Fi;

         DataTable dt = null;
         // Rows are preloaded only when the run config already lists documents. Otherwise the
         // collected grid has no view until `_MoveSelectedRows` clones the available table's
         // schema.
         if (_Nastaveni.ConfigXmlRun.Documents.Rows.Count > 0)
         {
            DataLoader.OneTimeParams.Add(new KeyValuePair<string, object>("include", "A"));
            dt = (DataLoader.Load(null, 0).Table);
         }

         // Creates `_GridVybrano`, so the preloaded view can only be assigned after this call.
         InitializeComponent();

         if (dt != null)
         {
            _GridVybrano.DView = dt.DefaultView;
         }

         _Tlacitka.AddControls(new Button[] { _BtnOk, _BtnStorno });
         _GridVybrano.KeyDown += new KeyEventHandler(Vybrano_KeyDown);   // handlery
         _GridVybrano.DoubleClick += new System.EventHandler(Vybrano_DoubleClick);

         _PictureBox1.Image = Properties.Resources.CarKod_seda;

         // A title from the config wins. Otherwise the title is chosen by class number, and a
         // class number not listed leaves the title unchanged.
         if (string.IsNullOrEmpty(_Nastaveni.Nadpis))
         {
            switch (_Nastaveni.ClassNumber)
            {
               case 214:
                  this.Text = Message.GetMessage("Výběr smluv o zápujčce");
                  break;
               case 212:
                  this.Text = Message.GetMessage("Výběr rezervací");
                  break;
               case 1188:
                  this.Text = Message.GetMessage("Výběr výrobního příkazu");
                  break;
               case 802:
                  this.Text = Message.GetMessage("Výběr potvrzených objednávek");
                  break;
               case 213:
                  this.Text = Message.GetMessage("Výběr objednávek");
                  break;
            }
         }
         else this.Text = _Nastaveni.Nadpis;

         // With nothing preloaded, the form opens on the available tab; `_Switch2Tabpage` avoids
         // the reload that a user tab change would trigger.
         if (_GridVybrano.RecordNumbers().Count == 0) _Switch2Tabpage(_TabVyber);

         // Cancel comes from the Zrušit button, whose `DialogResult` is Cancel, or from closing
         // the window.
         if (ShowDialog() == DialogResult.Cancel)
            throw new FFunction.FSilentException();
      }

      #region Constructor, Destructor, Dispose

      /// <summary>
      /// Builds two tabs: the collected grid and the button panel on one, and all controls the base
      /// form had added on the other, except `FilterBox`, which stays on the form. The copy loop
      /// runs from the last index so that `RemoveAt` never shifts entries still to be read, and
      /// `pbCtrls` keeps the original order.
      /// </summary>
      private void InitializeComponent()
      {            
         TabpageChanged = _TabControl1_SelectedIndexChanged;

         _Tlacitka = new ControlPanel();
         this._TabControl1 = new System.Windows.Forms.TabControl();
         this._TabVybrano = new System.Windows.Forms.TabPage();
         this._PictureBox1 = new System.Windows.Forms.PictureBox();
         this._BtnStorno = new WmsButton(Message.GetMessage("Zrušit"));
         this._BtnOk = new WmsButton("OK");
         this._TabVyber = new System.Windows.Forms.TabPage();
         this._GridVybrano = new Base.AdvancedDataGrid();
         this._TabControl1.SuspendLayout();
         this._TabVybrano.SuspendLayout();
         this._TabVyber.SuspendLayout();
         this.SuspendLayout();

         //
         // _TabControl1
         // _TabVybrano, _TabVyber
         //         
         _TabControl1.Controls.Add(this._TabVybrano);
         _TabControl1.Controls.Add(this._TabVyber);
         _TabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
         _TabControl1.Location = new System.Drawing.Point(0, 0);
         _TabControl1.Name = "tabControl1";
         _TabControl1.SelectedIndex = _TabControl1.TabPages.IndexOf(_TabVybrano);
         _TabControl1.Size = new System.Drawing.Size(238, 269);
         _TabControl1.TabIndex = 0;
         _TabControl1.SelectedIndexChanged += TabpageChanged;

         // TabVybrano
         //         
         this._TabVybrano.Controls.Add(this._GridVybrano);
         this._TabVybrano.Controls.Add(this._Tlacitka);
         this._TabVybrano.Location = new System.Drawing.Point(4, 25);
         this._TabVybrano.Name = "tabPage1";
         this._TabVybrano.Size = new System.Drawing.Size(230, 240);
         this._TabVybrano.Text = Message.GetMessage("Vybrané");

         // _BtnStorno
         //
         this._BtnStorno.TabIndex = 3;
         this._BtnStorno.DialogResult = DialogResult.Cancel;

         //
         // _BtnOk
         //            
         this._BtnOk.TabIndex = 2;            
         this._BtnOk.Click += new System.EventHandler(this._BtnOk_Click);

         //
         // _TabVyber
         //            
         this._TabVyber.Text = Message.GetMessage("K dispozici");
      
         // _GridVybrano
         //                           
         this._GridVybrano.Name = "advancedDataGrid2";
         this._GridVybrano.TabIndex = 0;
         this._GridVybrano.Dock = System.Windows.Forms.DockStyle.Fill;         

         this._GridVybrano.BackColor = System.Drawing.Color.Cyan;

         System.Windows.Forms.Control[] pbCtrls = new Control[Controls.Count];
         for (int i = pbCtrls.Length - 1; i >= 0; i--)
         {
            pbCtrls[i] = Controls[i];
            Controls.RemoveAt(i);
         }

         // FCreateDocument
         // pridani kontrolek
         Controls.Add(_TabControl1);
         foreach (Control c in pbCtrls)
         {
            if (c.Equals(FilterBox))  // filtrbox je na formulari
               Controls.Add(FilterBox);
            else                        // ostatni na tabu
               this._TabVyber.Controls.Add(c);
         }

         ControlBox = true;

         this.Name = "FCreateDocument";
            
         this._TabControl1.ResumeLayout(false);
         this._TabVybrano.ResumeLayout(false);
         this._TabVyber.ResumeLayout(false); 
         this.ResumeLayout(false);               
      }
      #endregion Constructor, Destructor, Dispose

      /// <summary>
      /// Only user-driven tab changes reach this handler. Opening the available tab reloads it
      /// through `ProcessData(false)`; the other tab just refocuses the filter.
      /// </summary>
      void _TabControl1_SelectedIndexChanged(object sender, EventArgs e)
      {
         if (_TabControl1.SelectedIndex == _TabControl1.TabPages.IndexOf(_TabVyber))
            this.ProcessData(false);
         else FilterBoxFocus();
      }

      private void _BtnOk_Click(object sender, System.EventArgs e)
      {
         _CreateDocument();
      }

      private void Vybrano_KeyDown(object sender, KeyEventArgs e)
      {
         if (e.KeyCode == Keys.Enter)
            _RemoveItemfromList();
      }

      private void Vybrano_DoubleClick(object sender, EventArgs e)
      {
         // Hits on column headers or empty grid area are ignored; only a cell or a row header
         // removes the current row.
         if (_GridVybrano.HTI.Type == DataGrid.HitTestType.Cell || _GridVybrano.HTI.Type == DataGrid.HitTestType.RowHeader)
            _RemoveItemfromList();
      }

      /// <summary>
      /// Can run before `InitializeComponent` has created the collected grid, hence the null check.
      /// Once the grid exists, every retrieve receives the collected record numbers.
      /// </summary>
      protected override void BeforeRetrieve(ref UserDataParams par, ref UserDataDocuments documents)
      {
         if (_GridVybrano != null)
         {
            documents.Add(_GridVybrano.RecordNumbers());
            DataLoader.OneTimeParams.Add(new KeyValuePair<string, object>("include", "N")); // Ne dokladu + filtr
         }
      }
      /// <summary>
      /// If at least one row moved, the collected grid is redrawn, the filter is cleared and the
      /// collected tab is shown. The filter gets focus in every case, ready for the next entry.
      /// Exceptions go to `Globals.CatchEx` with the trace scope.
      /// </summary>
      protected override void OK()
      {
         using (Base.Trace.TraceScope ts = Base.Others.Trace.CreateScope("OK", this))
         {
            try
            {
               if (_MoveSelectedRows())
               {
                  _GridVybrano.RedrawWithFilter();
                  FilterBox.FilterValue = null;
                  if (!(_TabControl1.SelectedIndex == _TabControl1.TabPages.IndexOf(_TabVybrano)))
                     _Switch2Tabpage(_TabVybrano);
               }
               FilterBoxFocus();
            }
            catch (Exception ex)
            {
               Globals.CatchEx(ex, ts);
            }
         }
      }
      protected override string ButtonTextSelect
      {
         get
         {
            return Message.GetMessage("Vyber");
         }
      }
      /// <summary>
      /// When a load returns any count other than one row, the available tab is brought forward
      /// without firing another reload.
      /// </summary>
      protected override void ProcessDataAfter()
      {                     
         if (PocetRadku != 1 && _TabControl1.SelectedIndex != _TabControl1.TabPages.IndexOf(_TabVyber))
            _Switch2Tabpage(_TabVyber);

         base.ProcessDataAfter();
      }
      #region OnResize
      /// <summary>
      /// Event OnResize
      /// </summary>
      /// <param name="e">Argument </param>
      protected override void OnResize(EventArgs e)
      {
         base.OnResize(e);
         // `OnResize` can fire before `InitializeComponent` has run. Widths follow the form, less
         // a scaled margin of 5, or 10 for the grids; heights are kept.
         if (_TabControl1 != null)
         {
            _TabControl1.Size = new System.Drawing.Size(this.Size.Width - _TabControl1.Location.X - Mobile.Scale(5), _TabControl1.Size.Height);

            _TabVybrano.Size = new System.Drawing.Size(this.Size.Width - _TabVybrano.Location.X - Mobile.Scale(5), _TabVybrano.Size.Height);
            _TabVyber.Size = new System.Drawing.Size(this.Size.Width - _TabVyber.Location.X - Mobile.Scale(5), _TabVyber.Size.Height);
            GridVyber.Size = new System.Drawing.Size(this.Size.Width - GridVyber.Location.X - Mobile.Scale(5) - Mobile.Scale(5), GridVyber.Size.Height);

            _GridVybrano.Size = new System.Drawing.Size(this.Size.Width - _GridVybrano.Location.X - Mobile.Scale(5) - Mobile.Scale(5), _GridVybrano.Size.Height);
         }
      }
      #endregion OnResize

      protected override void OnKeyDown(KeyEventArgs e)
      {  // navigace mezi taby
         int index;

         if (e.Shift && e.KeyCode == Keys.Right)
         {
            e.Handled = true;
            // Shift+Right wraps around: with two tabs, index 1 becomes (1+1)%2 = 0. Setting
            // `SelectedIndex` here does fire `TabpageChanged`.
            index = (_TabControl1.SelectedIndex + 1) % _TabControl1.TabPages.Count;
            _TabControl1.SelectedIndex = index;
         }
         else if (e.Shift && e.KeyCode == Keys.Left)
         {
            e.Handled = true;
            // Shift+Left wraps around: index 0 becomes -1, which is mapped to Count-1, so 1 with
            // two tabs.
            index = _TabControl1.SelectedIndex - 1;
            index = index < 0 ? _TabControl1.TabPages.Count - 1 : index;
            _TabControl1.SelectedIndex = index;
         }
         
         // The base form still receives the key, with `Handled` already set for the two tab
         // shortcuts.
         base.OnKeyDown(e);
      }

      private void _RemoveItemfromList()
      {
         // Nothing happens without a current row or when its first column is DBNull. Without a
         // before-handler, the row is deleted unconditionally.
         if (_GridVybrano.CurrentRowIndex >= 0 && _GridVybrano.DView[_GridVybrano.CurrentRowIndex].Row[0] != System.DBNull.Value)
         {

            ItemMovedArgs ea;
            if (OnItemSelectBefore != null)
            {
               ea = new ItemMovedArgs(MoveDirection.Remove, 1, _GridVybrano.RecordNumbers(), _GridVybrano.DView[_GridVybrano.CurrentRowIndex].Row, _Nastaveni);
               OnItemSelectBefore(this, ref ea);
               if (ea.MoveItem)
               {
                  _GridVybrano.DView[_GridVybrano.CurrentRowIndex].Row.Delete();
               }
            }
            else
               _GridVybrano.DView[_GridVybrano.CurrentRowIndex].Row.Delete();

            if (OnItemSelectAfter != null)
            {
               ea = new ItemMovedArgs(MoveDirection.Remove, 1, _GridVybrano.RecordNumbers(), null, _Nastaveni);
               OnItemSelectAfter(this, ref ea);
            }
         }
      }

      #region _MoveSelectedRows
      /// <summary>
      /// Moves the selected available rows into the collected table and returns true if at least
      /// one row moved. Rows whose first column is DBNull, and rows whose record number is already
      /// collected, are skipped. `Count` in the args is the size of the whole selection, not the
      /// number of rows moved.
      /// </summary>
      private bool _MoveSelectedRows()
      {
         int count = 0;
         List<int> selectedIndexes = GridVyber.GetSelectedRowsIndexes;
         if (selectedIndexes.Count > 0 && _GridVybrano != null)
         {
            if (_GridVybrano.DView == null)
            {
               // Used when nothing was preloaded: the collected grid gets an empty copy of the
               // available table's columns.
               _GridVybrano.DView = GridVyber.DView.Table.Clone().DefaultView;
            }

            // rada se musi presouvt od konce, jinak se to nekde ztrati
            for (int r = selectedIndexes.Count - 1; r >= 0; r--)
            {
               // Indexes are walked from the end because each `Delete` can remove a row from the
               // source view and shift later positions. For example, with a selection of [2,5],
               // row 5 goes first, so index 2 still points at the same row.
               int row = selectedIndexes[r];
               if (GridVyber.DView[row].Row[0] != DBNull.Value)
               {
                  if (!_GridVybrano.RecordNumbers().Contains(GridVyber.DView[row].Row[0]))
                  {
                     bool MoveDocument = true;
                     if (OnItemSelectBefore != null)
                     {
                        ItemMovedArgs ea = new ItemMovedArgs(MoveDirection.Add, selectedIndexes.Count, _GridVybrano.RecordNumbers(), GridVyber.DView[row].Row, _Nastaveni);
                        OnItemSelectBefore(this, ref ea);
                        MoveDocument = ea.MoveItem;
                     }

                     if (MoveDocument)
                     {
                        _GridVybrano.DView.Table.ImportRow(GridVyber.DView[row].Row);
                        GridVyber.DView[row].Row.Delete();   // odstrani pouze z datove tabulky
                        count++;

                        if (OnItemSelectAfter != null)
                        {
                           // Hands the handler the last row of the collected view as `RowToMove`.
                           ItemMovedArgs ea = new ItemMovedArgs(MoveDirection.Add, selectedIndexes.Count, _GridVybrano.RecordNumbers(), _GridVybrano.DView[_GridVybrano.RowCount - 1].Row, _Nastaveni);
                           OnItemSelectAfter(this, ref ea);
                        }
                     }
                  }
               }
            }
         }
         return count > 0;
      }
      #endregion _MoveSelectedRows

      #region _Switch2Tabpage
      /// <summary>
      /// Changes the tab from code without running `_TabControl1_SelectedIndexChanged`, so no
      /// reload or refocus happens. A tab that is not in the control is ignored.
      /// </summary>
      private void _Switch2Tabpage(TabPage tab)
      {
         int ptab = _TabControl1.TabPages.IndexOf(tab);
         if (ptab > -1)
         {
            this._TabControl1.SelectedIndexChanged -= TabpageChanged;
            _TabControl1.SelectedIndex = ptab;
            this._TabControl1.SelectedIndexChanged += TabpageChanged;
         }
      }
      #endregion _Switch2Tabpage

      #region _CreateDocument
      /// <summary>
      /// prevezme vybrane doklady a pri neprazdnem vyberu zavre formular
      /// </summary>
      private void _CreateDocument()
      {
         try
         {
            _Documents = _GridVybrano.RecordNumbers();
            if (_Documents.Count > 0)
            {
               // Setting `DialogResult` on the modal form closes it, and `ShowDialog` then returns
               // OK.
               this.DialogResult = DialogResult.OK;
            }
            else Message.Error("Nebyl vybrán žádný doklad.");

         }
         catch (Exception e)
         {
            Globals.CatchEx(e, null);
         }
      }
      #endregion _CreateDocument

      #region ItemMovedDelegate
      public enum MoveDirection { Add, Remove };
      /// <summary>
      /// `ItemMovedArgs` is passed by ref so that handlers can set `MoveItem` or replace the args.
      /// </summary>
      public delegate void OnItemSelectedHandler(FMultiSelect sender, ref ItemMovedArgs e);
      public class ItemMovedArgs
      {
         MoveDirection _MoveDirection;
         int _Count;
         ArrayList _SourceItems;
         DataRow _RowToMove;
         FCreateConfig _Config;

         public bool MoveItem;

         public ItemMovedArgs(MoveDirection movetype, int count, ArrayList sourceItems, DataRow movedRow, FCreateConfig config)
         {
            _SourceItems = sourceItems;
            _MoveDirection = movetype;
            _Count = count;
            _RowToMove = movedRow;
            _Config = config;
            MoveItem = true;
         }

         /// <summary>
         /// smer pohybu
         /// </summary>
         public MoveDirection MoveDirection { get { return _MoveDirection; } }
         /// <summary>
         /// pocet radku celkem
         /// </summary>
         public int Count { get { return _Count; } }
         /// <summary>
         /// dataRow, na ktery to bude vykonavano
         /// </summary>
         public DataRow RowToMove { get { return _RowToMove; } }
         /// <summary>
         /// RecordNumbers Vybranych radek
         /// </summary>
         public ArrayList SourceItems { get { return _SourceItems; } }
         /// <summary>
         /// konfigurace vyberu
         /// </summary>
         public FCreateConfig Config { get { return _Config; } }
      }

      /// <summary>
      /// The three-argument constructor chains to the two-argument one with the fixed code
      /// "vyber_podkladu", then adds the "trida" parameter and stores the class number. The
      /// two-argument constructor leaves the class number at 0.
      /// </summary>
      public sealed class FCreateConfig : FSelect.Config
      {
         public FCreateConfig(FFunction.FunctionInfo fi, string code, int trida)
            : this(fi, "vyber_podkladu")
         {
            ConfigXmlRun.UserDataParams.AddParameter("trida", trida);
            _ClassNumber = trida;
         }

         int _ClassNumber;
         FFunction.FunctionInfo _Fi;

         int _Sklad2 = 0;

         public FCreateConfig(FFunction.FunctionInfo fi, string code)
            : base(code, new UserDataParams(fi.Funkce))
         {
            _Fi = fi;
            // Enables barcode reading and always-show-dialog; the read-only properties below
            // expose these base settings publicly.
            base.AllowBarCodeRead = base.AlwaysShowDialog = true;
         }

         public FSelect.ButtonsEnum Buttons { get { return base.Buttons; } }
         public bool AlwaysShowDialog { get { return base.AlwaysShowDialog; } }
         public bool AllowBarCodeRead { get { return base.AllowBarCodeRead; } }
         public int ClassNumber { get { return _ClassNumber; } }
         public FFunction.FunctionInfo Fi { get { return _Fi; } }

         public int Sklad2
         {
            get { return _Sklad2; }
            set
            {
               // The value is stored and sent as the "sklad2" parameter only for these three
               // functions; for any other function it is ignored and `Sklad2` stays 0.
               if (_Fi.StdFunkce == WMSFunkce.MeziskladovyPrevod || _Fi.StdFunkce == WMSFunkce.PresunPodlePlanu || _Fi.StdFunkce == WMSFunkce.PresunRucni)
               {
                  _Sklad2 = value;
                  ConfigXmlRun.UserDataParams.AddParameter("sklad2", _Sklad2);
               }
            }
         }
      }
      #endregion ItemMovedDelegate

   }
}
