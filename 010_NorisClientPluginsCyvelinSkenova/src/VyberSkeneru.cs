/*
 * Lets the user pick a TWAIN source from a modal list of product names and writes the choice to
 * output key "VybraneZarizeni". OpenWindowVyberScan runs on the host's UI thread, opens the source
 * manager and lists every source. It also remembers the index matching input "VybraneZarizeni",
 * which Load then selects. OK or a double-click stores the selected name and closes; Storno closes
 * without writing. Closing releases the source manager and disposes the Twain32 instance and the
 * form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Noris.Clients.Common;
using Noris.Clients.Common.Extensibility;
using Noris.Srv;
using Saraff.Twain;

namespace Noris.ClientPlugins.Cyvelin.Skenovani
{
    class VyberSkeneru
    {
        delegate void _OpenWindowDelegate(XmlString xin, XmlString xout, IPluginHost _Host);
        private Noris.Clients.Common.Extensibility.IPluginHost _Host;
        private XmlString _vystup;
        private XmlString _vstup;
        private Form _form;

        private System.Windows.Forms.Button tlacitkoOK;
        private System.Windows.Forms.Button tlacitkoStorno;

        private Twain32 _twain = new Twain32();

        private string _vybranyScanner = string.Empty;

        private System.Windows.Forms.ListBox lbSeznamZarizeni;

        private System.Windows.Forms.Label label1;

        /// <summary>
        /// -1 means no match. The loop keeps the last match, so when names repeat the last one is
        /// preselected.
        /// </summary>
        private int _zarizeniIndex = -1;

        public void OpenWindowVyberScan(XmlString xin, XmlString xout, IPluginHost Host)
        {
            _Host = Host;
            _vystup = xout;
            _vstup = xin;

            // Off the host's UI thread, the method re-invokes itself there with the same arguments
            // and returns.
            if (_Host.Window.Invoker.InvokeRequired)
            {
                _Host.Window.Invoker.Invoke(new _OpenWindowDelegate(this.OpenWindowVyberScan), new object[] { xin, xout, _Host });
                return;
            }
            _form = (Form)_Host.Window.CreateWindow();
            this.InitializeComponent();

            _twain.Parent = _form;

            _form.FormClosing += new FormClosingEventHandler(vyberSkeneru_FormClosing);
            _form.Disposed += new EventHandler(vyberSkeneru_Disposed);
            _form.Load += new EventHandler(vyberSkeneru_Load);

            // A failure is shown, and the window still opens with whatever sources can be listed.
            try
            {
                _twain.OpenDSM();
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("{0}\n\n{1}", ex.Message, ex.StackTrace), "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            _vybranyScanner = _vstup["VybraneZarizeni"];

            for (int i = 0; i < _twain.SourcesCount; i++)
            {
                lbSeznamZarizeni.Items.Add(_twain.GetSourceProductName(i));

                if (_vybranyScanner == _twain.GetSourceProductName(i))//pokud jsme nechali odskenovat výběr vybereme to, co jsme vybrali minule
                {
                    _zarizeniIndex = i;
                }
            }

            // The form is disposed in FormClosing, not after this call.
            _form.ShowDialog();
        }
        private void InitializeComponent()
        {
            this.tlacitkoOK = new System.Windows.Forms.Button();
            this.tlacitkoStorno = new System.Windows.Forms.Button();
            this.lbSeznamZarizeni = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this._form.SuspendLayout();
            // 
            // tlacitkoOK
            // 
            this.tlacitkoOK.Location = new System.Drawing.Point(185, 214);
            this.tlacitkoOK.Name = "tlacitkoOK";
            this.tlacitkoOK.Size = new System.Drawing.Size(87, 26);
            this.tlacitkoOK.TabIndex = 0;
            this.tlacitkoOK.Text = "Ok";
            this.tlacitkoOK.UseVisualStyleBackColor = true;
            this.tlacitkoOK.Click += new EventHandler(tlacitkoOK_Click);
            // 
            // tlacitkoStorno
            // 
            this.tlacitkoStorno.Location = new System.Drawing.Point(278, 214);
            this.tlacitkoStorno.Name = "tlacitkoStorno";
            this.tlacitkoStorno.Size = new System.Drawing.Size(87, 26);
            this.tlacitkoStorno.TabIndex = 1;
            this.tlacitkoStorno.Text = "Storno";
            this.tlacitkoStorno.UseVisualStyleBackColor = true;
            this.tlacitkoStorno.Click += new EventHandler(tlacitkoStorno_Click);
            // 
            // lbSeznamZarizeni
            // 
            this.lbSeznamZarizeni.FormattingEnabled = true;
            this.lbSeznamZarizeni.Location = new System.Drawing.Point(12, 35);
            this.lbSeznamZarizeni.Name = "lbSeznamZarizeni";
            this.lbSeznamZarizeni.Size = new System.Drawing.Size(354, 173);
            this.lbSeznamZarizeni.TabIndex = 1;
            this.lbSeznamZarizeni.DoubleClick += new EventHandler(lbSeznamZarizeni_DoubleClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Dostupná zařízení";
            // 
            // formVyberSkener
            // 
            this._form.Icon = new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Cyvelin.Skenovani.Resources.IkonaOkna.ico"));
            this._form.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this._form.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this._form.ClientSize = new System.Drawing.Size(381, 249);
            this._form.Controls.Add(this.label1);
            this._form.Controls.Add(this.lbSeznamZarizeni);
            this._form.Controls.Add(this.tlacitkoStorno);
            this._form.Controls.Add(this.tlacitkoOK);
            this._form.Name = "formVyberSkener";
            this._form.Text = "Vyberte zařízení.";
            this._form.StartPosition = FormStartPosition.CenterScreen;
            this._form.ResumeLayout(false);
            this._form.PerformLayout();
        }
        private void vyberSkeneru_Load(object sender, EventArgs e)
        {
            if (_zarizeniIndex > -1)
            {
                lbSeznamZarizeni.SetSelected(_zarizeniIndex, true);
            }
        }
        void tlacitkoStorno_Click(object sender, EventArgs e)
        {
            _form.Close();
        }
        void tlacitkoOK_Click(object sender, EventArgs e)
        {
            // With no selection, or an empty item text, an error is shown and the form stays open.
            _vybranyScanner = lbSeznamZarizeni.SelectedItem == null ? null : lbSeznamZarizeni.GetItemText(lbSeznamZarizeni.SelectedItem);

            if (String.IsNullOrEmpty(_vybranyScanner))
            {
                MessageBox.Show("Není vybráno žádné zařízení", "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                // The key is added first, then given the chosen name.
                _vystup.AddXmlStr("VybraneZarizeni");
                _vystup["VybraneZarizeni"] = _vybranyScanner;
                _form.Close();
            }
        }

        /// <summary>
        /// Behaves exactly like OK, including the error when nothing is selected.
        /// </summary>
        private void lbSeznamZarizeni_DoubleClick(object sender, EventArgs e)
        {
            this.tlacitkoOK_Click(sender, e);
        }

        private void vyberSkeneru_Disposed(object sender, EventArgs e)
        {
            if (_twain == null) return;
            // Release the source if still active.
            ReleaseScanning();
        }

        /// <summary>
        /// _twain is set to null before the form is disposed, so the Disposed handler that Dispose
        /// raises returns at once.
        /// </summary>
        private void vyberSkeneru_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                ReleaseScanning();
            }
            catch { }

            if (_twain != null)
                ReleaseScanning();

            _twain.Dispose();
            _twain = null;

            _form.Dispose();
        }
        private void ReleaseScanning()
        {
            _twain.CloseDSM();
        }
    }
}
