/*
 * Prints a template over a list of records through the XML Tisk function, either directly or after
 * a modal dialog that lets the user set the printer and number of copies. The constructor stores
 * every setting in fields. `PrimyTisk` sends at once when a printer is known, and otherwise `Tisk`
 * builds the controls and shows the dialog. The edit boxes write back to the fields only on
 * Validated, and `_Tisk` reads the fields, not the boxes. Layout is recomputed on every resize
 * from the measured size of the character "0".
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using Base;
using BarCodeScanner;
using XmlCommunicator;
using Message = Base.Message;

namespace WMS {
    internal class FTisk : FBase {
        private int _Trida = 0;
        private int _CisloSablony = 0;
        private string _NazevSablony = "";
        private string _Tiskarna = "";
        private string _Transformace = "";
        /// <summary>
        /// Must be at least 1 when `_Tisk` runs; anything lower is rejected before sending.
        /// </summary>
        private int _PocetKopii = 0;
        private bool _Warning = false;

        private Panel _Panel;
        private AdvancedLabel _LabelSablona;
        private AdvancedLabel _LabelTiskarna;
        private TextBox _EditTiskarna;
        private AdvancedLabel _LabelPocetK;
        private TextBox _EditPocetK;
        private WmsButton _BtnOK;
        private WmsButton _BtnStorno;
        private ControlPanel _ButtonPanel;

        /// <summary>
        /// Passed whole to the server as the document list of the print request.
        /// </summary>
        private ArrayList _Records;

        /// <summary>
        /// Called only from `Tisk`, so on the direct path of `PrimyTisk` no controls exist.
        /// Controls are added here without positions, and `_ResizeControls` places them.
        /// </summary>
        private void InitializeComponent() {
            SuspendLayout();

            //Panel
            _Panel = new Panel();
            Controls.Add(_Panel);
            _Panel.SuspendLayout();
            _Panel.Dock = DockStyle.Fill;
            //label _LabelSablona
            _Panel.Controls.Add(_LabelSablona = new AdvancedLabel());
            _LabelSablona.Font = Others.ApplyFontScale(_LabelSablona.Font);
            _LabelSablona.TextAlignment = LabelTextAlignment.LeftTop;
            _LabelSablona.WordWrap = true;
            if (!string.IsNullOrEmpty(_NazevSablony))
                _LabelSablona.Text = Message.GetMessage("Tisk šablony {0}", _NazevSablony);
            else
                _LabelSablona.Text = Message.GetMessage("Tisk šablony číslo {0}", _CisloSablony);

            //label _LabelTiskarna
            _Panel.Controls.Add(_LabelTiskarna = new AdvancedLabel());
            _LabelTiskarna.Font = Others.ApplyFontScale(_LabelTiskarna.Font);
            _LabelTiskarna.TextAlignment = LabelTextAlignment.LeftCenter;
            _LabelTiskarna.Text = Message.GetMessage("Tiskárna");
            _LabelTiskarna.WordWrap = true;

            //edit _EditTiskarna
            _Panel.Controls.Add(_EditTiskarna = new TextBox());
            _EditTiskarna.Font = Others.ApplyFontScale(_EditTiskarna.Font);
            _EditTiskarna.Text = _Tiskarna;
            _EditTiskarna.KeyPress += _EditTiskarna_KeyPress;
            _EditTiskarna.Validated += _EditTiskarna_Validated;

            //label _LabelPocetK
            _Panel.Controls.Add(_LabelPocetK = new AdvancedLabel());
            _LabelPocetK.Font = Others.ApplyFontScale(_LabelPocetK.Font);
            _LabelPocetK.TextAlignment = LabelTextAlignment.LeftCenter;
            _LabelPocetK.Text = Message.GetMessage("Počet kopií");
            _LabelPocetK.WordWrap = true;
            
            //edit _EditPocetK
            _Panel.Controls.Add(_EditPocetK = new TextBox());
            _EditPocetK.Font = Others.ApplyFontScale(_EditPocetK.Font);
            _EditPocetK.Text = Convert.ToString(_PocetKopii);
            _EditPocetK.KeyPress += _EditPocetK_KeyPress;
            _EditPocetK.Validated += _EditPocetK_Validated;
            _EditPocetK.GotFocus += _EditPocetK_GotFocus;
            
            //Tlacitka
            _BtnOK = new WmsButton(Message.GetMessage("OK"));
            _BtnOK.Click += _BtnOK_Click;
            _BtnStorno = new WmsButton(Message.GetMessage("Storno"));
            _BtnStorno.Click += _BtnStorno_Click;

            //panel _ButtonPanel
            _Panel.Controls.Add(_ButtonPanel = new ControlPanel());
            _ButtonPanel.SuspendLayout();
            _ButtonPanel.Dock = DockStyle.Bottom;
            _ButtonPanel.AddControls(_BtnOK,_BtnStorno);
            _ButtonPanel.ResumeLayout(false);

            _Panel.ResumeLayout();

            Text = Message.GetMessage("Tisk");
            ResumeLayout(false);
        }

        /// <summary>
        /// Selecting the whole text on focus lets typing replace the current copy count.
        /// </summary>
        private void _EditPocetK_GotFocus(object sender, EventArgs e) {
            _EditPocetK.SelectionStart = 0;
            _EditPocetK.SelectionLength = _EditPocetK.Text.Length;
        }

        private void _EditTiskarna_Validated(object sender, EventArgs e) {
            _Tiskarna = (sender as TextBox).Text;
        }

        private void _EditPocetK_Validated(object sender, EventArgs e) {
            // Non-numeric text becomes 0 through the default, and `_Tisk` then rejects it.
            _PocetKopii = Others.ConvertToInt((sender as TextBox).Text, 0);
        }

        /// <summary>
        /// The `_ButtonPanel` check skips a resize that happens before InitializeComponent. `space`
        /// is half the height of "0"; for example, a height of 13 and a panel width of 240 give
        /// space 6, a label width of (240 - 18) / 3 = 74, an edit X of 6 + 74 + 6 = 86 and an edit
        /// width of 240 - 6 - 86 = 148.
        /// </summary>
        private void _ResizeControls() {
            if (_ButtonPanel != null) {
                Graphics graph = Others.CreateGraphicsFromForm(this);
                int widthSpace = 0;
                int heightRow = 0;
                int space = 0;
                using (Label label = new Label()) {
                    SizeF zeroMeasure = graph.MeasureString("0", Others.ApplyFontScale(label.Font));
                    widthSpace = Convert.ToInt32(Math.Ceiling(zeroMeasure.Width));
                    heightRow = Convert.ToInt32(Math.Ceiling(zeroMeasure.Height));
                    space = (heightRow / 2);
                }
                SuspendLayout();
                _LabelSablona.Location = new Point(space, space);
                _LabelSablona.Width = this._Panel.ClientSize.Width - 2 * space;

                _LabelTiskarna.Location = new Point(_LabelSablona.Location.X, _LabelSablona.Location.Y + _LabelSablona.Height + space);
                _LabelTiskarna.Width = (this._Panel.ClientSize.Width - 3 * space) / 3;

                _EditTiskarna.Location = new Point(_LabelTiskarna.Location.X + _LabelTiskarna.Width + space, _LabelTiskarna.Location.Y);
                _EditTiskarna.Width = _Panel.ClientSize.Width - space - _EditTiskarna.Location.X;

                // The copies row starts below the taller of the printer label and edit, so neither
                // overlaps.
                int maxHeight = Math.Max(_LabelTiskarna.Height, _EditTiskarna.Height);

                _LabelPocetK.Location = new Point(_LabelSablona.Location.X, _LabelTiskarna.Location.Y + maxHeight + space);
                _LabelPocetK.Width = _LabelTiskarna.Width;

                _EditPocetK.Location = new Point(_EditTiskarna.Location.X, _LabelPocetK.Location.Y);
                _EditPocetK.Width = _EditTiskarna.Width;


                ResumeLayout(false);
            }
        }

        private void _EditPocetK_KeyPress(object sender, KeyPressEventArgs e) {
            // Enter leads back to an empty printer field; otherwise it moves to OK.
            if (IsPressedEnter(e)) {
                if (string.IsNullOrEmpty(_Tiskarna)) _EditTiskarna.Focus();
                else _BtnOK.Focus();
            }
        }

        private void _EditTiskarna_KeyPress(object sender, KeyPressEventArgs e) {
            if (IsPressedEnter(e)) {
                _EditPocetK.Focus();
            }
        }

        private void _BtnOK_Click(object sender, EventArgs e) {
            if (_Tisk(true)) DialogResult = DialogResult.OK;
        }

        private void _BtnStorno_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// With dialog true, errors are shown and false is returned, so OK leaves the dialog open;
        /// with dialog false, they are rethrown to the caller of `PrimyTisk`. The `_EditPocetK`
        /// null check covers the direct path, where no controls exist.
        /// </summary>
        private bool _Tisk(bool dialog) {
            bool result = false;
            try {
                if (_PocetKopii < 1) {
                    if (dialog && _EditPocetK != null) { 
                        _EditPocetK.Focus();
                        _EditPocetK.SelectAll();
                    }
                    throw new FFunction.FFunctionException("Počet kopií musí být kladné číslo.");
                }
                XMLRunArgs xmlArgs = new XMLRunArgs((int)XMLFunctions.Tisk, (int)XMLVersions.Rev22264);
                xmlArgs.Parametry.Add("trida", _Trida);
                xmlArgs.Parametry.Add("transformace", _Transformace);
                xmlArgs.Parametry.Add("sablona", _CisloSablony);
                xmlArgs.Parametry.Add("tiskarna", _Tiskarna);
                xmlArgs.Parametry.Add("pocet_kopie", _PocetKopii);
                xmlArgs.Parametry.Add("warning", (_Warning ? "A" : "N"));
                // The warehouse comes from `Cache`, not from the constructor arguments.
                xmlArgs.Parametry.Add("sklad", Cache.Sklad);
                UserDataDocuments data = new UserDataDocuments();
                data.Add(_Records);
                xmlArgs.UserData.Add(data);

                UserDataArguments userData = new UserDataArguments();

                XmlResult xmlResult;
                result = XML.RunFunction(xmlArgs, out xmlResult);
            } catch (Exception e) {
                if (dialog) {
                    Globals.CatchEx(e);
                } else {
                    throw;
                }
            }
            return result;
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);

            // Forces one layout pass once the form is loaded and its size is known.
            OnResize(new EventArgs());
        }

        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            _ResizeControls();
        }

        protected override void LoadNewFormAfter() {
            base.LoadNewFormAfter();
            // Focus starts on whichever value is most likely missing: the printer when it is
            // empty, otherwise the copy count.
            if (string.IsNullOrEmpty(_Tiskarna)) _EditTiskarna.Focus();
            else _EditPocetK.Focus();
        }

        public FTisk(int trida, string transformace, int sablona, string nazevSablony, string tiskarna, int pocetKopii, ArrayList records, bool warning) :
            base(true) {
            this._Records = records;
            this._Trida = trida;
            this._Transformace = transformace;
            this._CisloSablony = sablona;
            this._NazevSablony = nazevSablony;
            this._Tiskarna = tiskarna;
            this._PocetKopii = pocetKopii;
            this._Warning = warning;
        }

        /// <summary>
        /// DialogResult becomes OK only after a successful print in `_BtnOK_Click`, so any close
        /// other than Cancel counts as printed here.
        /// </summary>
        public bool Tisk() {
            InitializeComponent();
            if (this.ShowDialog() == DialogResult.Cancel) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An empty printer falls back to the dialog; otherwise it prints without UI using the
        /// constructor values, and exceptions propagate.
        /// </summary>
        public bool PrimyTisk() {
            if (string.IsNullOrEmpty(_Tiskarna)) return this.Tisk();
            else return _Tisk(false);
        }

        protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e) {
            //Pokud je editTiskarna Focused, tak lze naskenovat
            if (_EditTiskarna.Focused) {
                _EditTiskarna.Text = e.BarCode;
                _EditTiskarna.SelectionStart = _EditTiskarna.Text.Length;
                _EditTiskarna.SelectAll();
            }
        }
    }
}
