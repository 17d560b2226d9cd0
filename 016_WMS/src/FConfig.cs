/*
 * Lets the user build a list of named web-service connections and writes them to client.config in
 * Cache.AppPath, along with the active connection and a close-after-logout flag. On the connection
 * tab the user enters a name and URL. Test checks the name, then asks XmlConnector.GetActiveServer
 * about the URL, and only a non-empty answer enables Add. Add stores the connection in
 * _Connections under its name and puts that name in the list box; adding and deleting keep the two
 * in step. Closing with OK writes the file when at least one connection is listed; with none
 * listed, the close is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml;
using System.IO;

using Base;
using XmlCommunicator;
using Globals = WMS.Globals;

namespace WMS
{
    public class FConfig : Form
    {
        #region GreenConnection

        /// <summary>
        /// Holds one connection. Domena stays null unless Windows authentication is checked and a
        /// domain was typed.
        /// </summary>
        private struct GreenConnection
        {
            private String _Nazev;
            public String Nazev { get { return _Nazev; } set { _Nazev = value; } }

            private String _URL;
            public String URL { get { return _URL; } set { _URL = value; } }

            private String _Domena;
            public String Domena { get { return _Domena; } set { _Domena = value; } }
        }

        #endregion

        private Label _LblUrlWs;
        private TextBox _TxtUrlWs;
        private Button _BtnOK;
        private Button _BtnStorno;
        private Button _BtnTest;
        private Label _LblTestOK;
        private Label _LblNazev;
        private TextBox _TxtNazev;
        private TabControl _TabControl;
        private TabPage _TabPageConfig;
        private CheckBox _CbxCloseAfterLogOut;
        private ListBox _ListBox;
        private ControlPanel _ButtonPanel;
        private TabPage _TabPageConnection;
        private Label _Label1;
        private ControlPanel _ButtonPanelCoonection;
        private Button _BtnAddConnection;
        private Label _Label2;
        private CheckBox _CheckBox;
        private Label _LblDomena;
        private TextBox _TxtDomena;

        /// <summary>
        /// Keys are the names shown in _ListBox, so a delete can find the entry from the item's
        /// text.
        /// </summary>
        private Dictionary<String, GreenConnection> _Connections = new Dictionary<String, GreenConnection>();

        private IContainer _Components = null;

        /// <summary>
        /// Vytvoří okno FConfig.
        /// </summary>
        public FConfig()
        {
            InitializeComponent();
            _ButtonPanel.AddControls(_BtnOK, _BtnStorno);
            _ButtonPanelCoonection.AddControls(_BtnTest, _BtnAddConnection);
            this.Icon = Properties.Resources.wms;
            // On Windows CE the form fills the screen; elsewhere it opens with a 400x500 client
            // area.
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                this.WindowState = FormWindowState.Maximized;
            }
            else
            {
                this.WindowState = FormWindowState.Normal;
                this.ClientSize = new Size(400, 500);
            }
            // Add starts disabled until a URL passes the test.
            _SetFalse();
        }

        /// <summary>OnLoad</summary>
        protected override void OnLoad(EventArgs e)
        {
            // Opens on the connection tab, because OK stays disabled until a connection has been
            // added.
            _TabControl.SelectedIndex = _TabControl.TabPages.IndexOf(this._TabPageConnection);
            base.OnLoad(e);
        }

        /// <summary>OnClosing</summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Only an OK close writes the file; Storno leaves any existing file untouched.
            if (this.DialogResult == DialogResult.OK)
            {
                if(_ListBox.Items.Count > 0)
                    _CreateConfigFile();
                else
                {
                    MessageForm.Open("Není definováno žádné připojení k aplikačnímu serveru");
                    // Cancelling the close keeps the dialog open, so the user can add a
                    // connection.
                    e.Cancel = true;
                }
            }
            base.OnClosing(e);
        }

        #region _BtnTest_Click(), _BtnAddConnection_Click()

        private void _BtnTest_Click(object sender, EventArgs e)
        {
            // The server is contacted only when the name is non-empty and not yet used.
            if (this._TestName())
                this._TestUrl();
        }

        private void _BtnAddConnection_Click(object sender, EventArgs e)
        {
            GreenConnection conn = new GreenConnection();
            conn.Nazev = this._TxtNazev.Text;
            conn.URL = this._TxtUrlWs.Text;
            // The domain is stored only when the checkbox is on and the box holds text.
            if (this._CheckBox.Checked && !String.IsNullOrEmpty(this._TxtDomena.Text))
            {
                conn.Domena = this._TxtDomena.Text;
            }

            // Dictionary.Add throws on a duplicate name, so the name is checked again here in
            // case it was edited after a passing test.
            if (this._Connections.ContainsKey(conn.Nazev))
            {
                MessageForm.Open("Již existuje připojení se stejným názvem.");
                return;
            }
            this._Connections.Add(conn.Nazev, conn);
            this._ListBox.Items.Add(conn.Nazev);
            // Resets the entry fields to their defaults for the next connection.
            this._TxtNazev.Text = @"Helios";
            this._TxtUrlWs.Text = @"http://<server>/Helios";
            // OK becomes usable as soon as the list has one entry.
            this._BtnOK.Enabled = (this._ListBox.Items.Count > 0);
        }
        #endregion _BtnTest_Click(), _BtnAddConnection_Click()

        #region _TxtNazev_KeyDown(), _TxtUrlWs_KeyDown, _TestUrl(), _TestName()

        private void _TxtNazev_KeyDown(object sender, KeyEventArgs e)
        {
            // On a valid name, Enter moves focus forward in tab order, wrapping at the end.
            if (e.KeyCode == Keys.Enter)
                if (this._TestName())
                    base.SelectNextControl(sender as Control, true, true, true, true);
        }

        private void _TxtUrlWs_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs only the URL test; the name is checked by the Test button, by Enter in
            // the name box and by the duplicate check in Add.
            if (e.KeyCode == Keys.Enter)
                this._TestUrl();
        }

        private void _TestUrl()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // A non-empty reply counts as success; an empty or null reply clears the OK label
                // and disables Add.
                String ActiveServer = XmlConnector.GetActiveServer(this._TxtUrlWs.Text);
                if (!String.IsNullOrEmpty(ActiveServer))
                {
                    this._LblTestOK.Visible = true;
                    this._BtnAddConnection.Enabled = true;
                    this._BtnAddConnection.Focus();
                }
                else
                {
                    _SetFalse();
                }
            }
            catch(Exception exc)
            {
                // On an exception the OK label and Add button keep whatever state they had before.
                Globals.CatchEx(exc);
            }
            finally
            {
                // Runs in finally, so the wait cursor is cleared even when the call throws.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns true only for a non-empty name not already in _Connections; otherwise it shows a
        /// message and returns false.
        /// </summary>
        private bool _TestName()
        {
            bool retval = false;
            if (String.IsNullOrEmpty(this._TxtNazev.Text))
                MessageForm.Open("Název připojení musí být zadán.");
            else
            {
                if (this._Connections.ContainsKey(this._TxtNazev.Text))
                    MessageForm.Open("Již existuje připojení se stejným názvem.");
                else
                    retval = true;
            }
            return retval;
        }

        #endregion _TxtNazev_KeyDown(), _TxtUrlWs_KeyDown, _TestUrl(), _TestName()

        /// <summary>
        /// Called at construction, after a failed test and on every URL edit, so a changed URL must
        /// be tested again before Add works.
        /// </summary>
        private void _SetFalse()
        {
            this._LblTestOK.Visible = false;
            this._BtnAddConnection.Enabled = false;
        }

        private void _CreateConfigFile()
        {
            #region vytvoři soubor client.config
            // The root element gets one connection element per entry, with an ID attribute and
            // UrlWs and Domain keys, followed by a settings element.
            XmlDocument doc = new XmlDocument();
            XmlElement configuration = doc.CreateElement("configuration");

            foreach (GreenConnection conn in this._Connections.Values)
            {
                XmlElement cfg = doc.CreateElement("connection");
                cfg.SetAttribute("ID", conn.Nazev);
                XmlElement key = doc.CreateElement("key");
                key.SetAttribute("name", "UrlWs");
                key.SetAttribute("value", conn.URL);
                cfg.AppendChild(key);
                key = doc.CreateElement("key");
                key.SetAttribute("name", "Domain");
                key.SetAttribute("value", conn.Domena);
                cfg.AppendChild(key);
                configuration.AppendChild(cfg);
            }

            // Uses the selected item, or the first when nothing is selected. OnClosing calls this
            // only with at least one item, so index 0 exists. Example: three items and none
            // selected gives the first name.
            int index = (this._ListBox.SelectedIndex  >= 0 ? this._ListBox.SelectedIndex : 0);
            XmlElement settings = doc.CreateElement("settings");
            XmlElement settingsKey = doc.CreateElement("key");
            settingsKey.SetAttribute("name", "ActiveConnection");

            settingsKey.SetAttribute("value", this._ListBox.Items[index].ToString());
            settings.AppendChild(settingsKey);

            settingsKey = doc.CreateElement("key");
            settingsKey.SetAttribute("name", "TerminateAfterLogOUT");
            settingsKey.SetAttribute("value", _CbxCloseAfterLogOut.Checked ? "true": "false");
            settings.AppendChild(settingsKey);

            configuration.AppendChild(settings);

            doc.AppendChild(configuration);
            // XmlDocument.Save overwrites an existing client.config; an exception from it is not
            // caught here and leaves OnClosing.
            doc.Save(Path.Combine(Cache.AppPath, @"client.config"));
            #endregion vytvoři soubor client.config
        }

        private void _TxtUrlWs_TextChanged(object sender, EventArgs e)
        {
            this._SetFalse();
        }

        private void _ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete or Backspace removes the selected connection from both the dictionary and the
            // list.
            if ((e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back) && this._ListBox.SelectedIndex >= 0)
            {
                String key = this._ListBox.Items[this._ListBox.SelectedIndex].ToString();
                if (_Connections.ContainsKey(key))
                    _Connections.Remove(key);
                // The key is read before RemoveAt, because removing the item changes
                // SelectedIndex.
                this._ListBox.Items.RemoveAt(this._ListBox.SelectedIndex);
                // Emptying the list disables OK again.
                this._BtnOK.Enabled = (this._ListBox.Items.Count > 0);
            }
        }

        private void _TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Focuses the name box whenever the user switches to the connection tab.
            if (this._TabControl.SelectedIndex == this._TabControl.TabPages.IndexOf(this._TabPageConnection))
                this._TxtNazev.Focus();
        }

        private void _CheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            // The domain box shows only with Windows authentication checked; text left in it while
            // hidden is ignored by Add.
            this._LblDomena.Visible = this._TxtDomena.Visible = this._CheckBox.Checked;
        }

        /// <summary>Dispose</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_Components != null))
            {
                _Components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent

        /// <summary>
        /// Builds the two tabs and wires the event handlers. The DialogResult values on OK and
        /// Storno let those buttons close the form, which leads into OnClosing.
        /// </summary>
        private void InitializeComponent()
        {
            this._LblUrlWs = new Label();
            this._TxtUrlWs = new TextBox();
            this._BtnOK = new Button();
            this._BtnStorno = new Button();
            this._BtnTest = new Button();
            this._LblTestOK = new Label();
            this._LblNazev = new Label();
            this._TxtNazev = new TextBox();
            this._TabControl = new TabControl();
            this._TabPageConfig = new TabPage();
            this._Label2 = new Label();
            this._Label1 = new Label();
            this._CbxCloseAfterLogOut = new CheckBox();
            this._ListBox = new ListBox();
            this._ButtonPanel = new ControlPanel();
            this._TabPageConnection = new TabPage();
            this._LblDomena = new Label();
            this._TxtDomena = new TextBox();
            this._CheckBox = new CheckBox();
            this._ButtonPanelCoonection = new ControlPanel();
            this._BtnAddConnection = new Button();
            this._TabControl.SuspendLayout();
            this._TabPageConfig.SuspendLayout();
            this._TabPageConnection.SuspendLayout();
            this.SuspendLayout();
            // 
            // _LblUrlWs
            // 
            this._LblUrlWs.Location = new Point(12, 57);
            this._LblUrlWs.Name = "lblUrlWs";
            this._LblUrlWs.Size = new Size(63, 20);
            this._LblUrlWs.Text = "URL WS";
            // 
            // _TxtUrlWs
            // 
            this._TxtUrlWs.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._TxtUrlWs.Location = new Point(12, 80);
            this._TxtUrlWs.Name = "txtUrlWs";
            this._TxtUrlWs.Size = new Size(234, 23);
            this._TxtUrlWs.TabIndex = 2;
            this._TxtUrlWs.Text = "http://<server>/Helios";
            this._TxtUrlWs.TextChanged += new EventHandler(this._TxtUrlWs_TextChanged);
            this._TxtUrlWs.KeyDown += new KeyEventHandler(this._TxtUrlWs_KeyDown);
            // 
            // _BtnOK
            // 
            this._BtnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._BtnOK.DialogResult = DialogResult.OK;
            this._BtnOK.Enabled = false;
            this._BtnOK.Location = new Point(3, 5);
            this._BtnOK.Name = "btnOK";
            this._BtnOK.Size = new Size(112, 27);
            this._BtnOK.TabIndex = 5;
            this._BtnOK.Text = "OK";
            // 
            // _BtnStorno
            // 
            this._BtnStorno.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._BtnStorno.DialogResult = DialogResult.Cancel;
            this._BtnStorno.Location = new Point(121, 5);
            this._BtnStorno.Name = "btnStorno";
            this._BtnStorno.Size = new Size(100, 27);
            this._BtnStorno.TabIndex = 6;
            this._BtnStorno.Text = "Storno";
            // 
            // _BtnTest
            // 
            this._BtnTest.Font = new Font("Tahoma", 12F, FontStyle.Bold);
            this._BtnTest.Location = new Point(12, 175);
            this._BtnTest.Name = "btnTest";
            this._BtnTest.Size = new Size(120, 30);
            this._BtnTest.TabIndex = 4;
            this._BtnTest.Text = "Test";
            this._BtnTest.Click += new EventHandler(this._BtnTest_Click);
            // 
            // _LblTestOK
            // 
            this._LblTestOK.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._LblTestOK.BackColor = Color.White;
            this._LblTestOK.Font = new Font("Tahoma", 12F, FontStyle.Bold);
            this._LblTestOK.ForeColor = Color.Green;
            this._LblTestOK.Location = new Point(80, 192);
            this._LblTestOK.Name = "lblTestOK";
            this._LblTestOK.Size = new Size(100, 22);
            this._LblTestOK.Text = "OK";
            this._LblTestOK.TextAlign = ContentAlignment.TopCenter;
            this._LblTestOK.Visible = false;
            // 
            // _LblNazev
            // 
            this._LblNazev.Location = new Point(12, 4);
            this._LblNazev.Name = "lblNazev";
            this._LblNazev.Size = new Size(100, 20);
            this._LblNazev.Text = "Název připojení";
            // 
            // _TxtNazev
            // 
            this._TxtNazev.Location = new Point(12, 25);
            this._TxtNazev.Name = "txtNazev";
            this._TxtNazev.Size = new Size(79, 23);
            this._TxtNazev.TabIndex = 1;
            this._TxtNazev.Text = "Helios";
            this._TxtNazev.KeyDown += new KeyEventHandler(this._TxtNazev_KeyDown);
            // 
            // _TabControl
            // 
            this._TabControl.Controls.Add(this._TabPageConfig);
            this._TabControl.Controls.Add(this._TabPageConnection);
            this._TabControl.Dock = DockStyle.Fill;
            this._TabControl.Location = new Point(0, 0);
            this._TabControl.Name = "tabControl1";
            this._TabControl.SelectedIndex = 0;
            this._TabControl.Size = new Size(257, 284);
            this._TabControl.TabIndex = 8;
            this._TabControl.SelectedIndexChanged += new EventHandler(this._TabControl_SelectedIndexChanged);
            // 
            // _TabPageConfig
            // 
            this._TabPageConfig.Controls.Add(this._Label2);
            this._TabPageConfig.Controls.Add(this._Label1);
            this._TabPageConfig.Controls.Add(this._CbxCloseAfterLogOut);
            this._TabPageConfig.Controls.Add(this._ListBox);
            this._TabPageConfig.Controls.Add(this._ButtonPanel);
            this._TabPageConfig.Location = new Point(4, 25);
            this._TabPageConfig.Name = "tabPageConfig";
            this._TabPageConfig.Size = new Size(249, 255);
            this._TabPageConfig.Text = "Config";
            // 
            // _Label2
            // 
            this._Label2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._Label2.Location = new Point(135, 36);
            this._Label2.Name = "label2";
            this._Label2.Size = new Size(100, 63);
            this._Label2.Text = "Ukončovat při odhlášení uživatele";
            // 
            // _Label1
            // 
            this._Label1.Location = new Point(3, 9);
            this._Label1.Name = "label1";
            this._Label1.Size = new Size(100, 20);
            this._Label1.Text = "Připojení";
            // 
            // _CbxCloseAfterLogOut
            // 
            this._CbxCloseAfterLogOut.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._CbxCloseAfterLogOut.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this._CbxCloseAfterLogOut.Location = new Point(112, 32);
            this._CbxCloseAfterLogOut.Name = "cbxCloseAfterLogOut";
            this._CbxCloseAfterLogOut.Size = new Size(31, 24);
            this._CbxCloseAfterLogOut.TabIndex = 11;
            // 
            // _ListBox
            // 
            this._ListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._ListBox.BackColor = Color.White;
            this._ListBox.Location = new Point(3, 32);
            this._ListBox.Name = "listBox1";
            this._ListBox.Size = new Size(103, 194);
            this._ListBox.TabIndex = 10;
            this._ListBox.KeyDown += new KeyEventHandler(this._ListBox_KeyDown);
            // 
            // _ButtonPanel
            // 
            this._ButtonPanel.Dock = DockStyle.Bottom;
            this._ButtonPanel.Location = new Point(0, 230);
            this._ButtonPanel.Name = "buttonPanel1";
            this._ButtonPanel.Size = new Size(249, 25);
            // 
            // _TabPageConnection
            // 
            this._TabPageConnection.Controls.Add(this._LblDomena);
            this._TabPageConnection.Controls.Add(this._TxtDomena);
            this._TabPageConnection.Controls.Add(this._CheckBox);
            this._TabPageConnection.Controls.Add(this._ButtonPanelCoonection);
            this._TabPageConnection.Controls.Add(this._TxtNazev);
            this._TabPageConnection.Controls.Add(this._LblNazev);
            this._TabPageConnection.Controls.Add(this._TxtUrlWs);
            this._TabPageConnection.Controls.Add(this._LblTestOK);
            this._TabPageConnection.Controls.Add(this._LblUrlWs);
            this._TabPageConnection.Location = new Point(4, 25);
            this._TabPageConnection.Name = "tabPageConnection";
            this._TabPageConnection.Size = new Size(249, 255);
            this._TabPageConnection.Text = "Nové připojení";
            // 
            // _LblDomena
            // 
            this._LblDomena.Location = new Point(12, 135);
            this._LblDomena.Name = "lblDomena";
            this._LblDomena.Size = new Size(63, 20);
            this._LblDomena.Text = "Doména";
            this._LblDomena.Visible = false;
            // 
            // _TxtDomena
            // 
            this._TxtDomena.Location = new Point(80, 132);
            this._TxtDomena.Name = "txtDomena";
            this._TxtDomena.Size = new Size(100, 23);
            this._TxtDomena.TabIndex = 8;
            this._TxtDomena.Visible = false;
            // 
            // _CheckBox
            // 
            this._CheckBox.Font = new Font("Tahoma", 8F, FontStyle.Regular);
            this._CheckBox.Location = new Point(12, 109);
            this._CheckBox.Name = "checkBox1";
            this._CheckBox.Size = new Size(149, 20);
            this._CheckBox.TabIndex = 6;
            this._CheckBox.Text = "Windows authentication";
            this._CheckBox.CheckStateChanged += new EventHandler(this._CheckBox_CheckStateChanged);
            // 
            // _ButtonPanelCoonection
            // 
            this._ButtonPanelCoonection.Dock = DockStyle.Bottom;
            this._ButtonPanelCoonection.Location = new Point(0, 230);
            this._ButtonPanelCoonection.Name = "buttonPanelCoonection";
            this._ButtonPanelCoonection.Size = new Size(249, 25);
            // 
            // _BtnAddConnection
            // 
            this._BtnAddConnection.Location = new Point(161, 175);
            this._BtnAddConnection.Name = "btnAddConnection";
            this._BtnAddConnection.Size = new Size(72, 20);
            this._BtnAddConnection.TabIndex = 3;
            this._BtnAddConnection.Text = "Přidat";
            this._BtnAddConnection.Click += new EventHandler(this._BtnAddConnection_Click);
            // 
            // FConfig
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(257, 284);
            this.Controls.Add(this._TabControl);
            this.ForeColor = Color.FromArgb(0, 0, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FConfig";
            this.Text = "WMS - client.config";
            this._TabControl.ResumeLayout(false);
            this._TabPageConfig.ResumeLayout(false);
            this._TabPageConnection.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
