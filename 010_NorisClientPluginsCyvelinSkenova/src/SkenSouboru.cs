/*
 * Shows a modal scanning window on the host's UI thread, acquires pages from a TWAIN source and
 * saves them as one A4 PDF whose path is written back to the output XmlString. OpenWindowScan
 * builds the form, wires the Twain32 events, opens the source manager and preselects the source
 * whose product name matches input "VybraneZarizeni". Scanning starts from the button, or from the
 * form's Load handler when "SpustitScanAutomaticky" is "A". AcquireCompleted copies the images
 * into _scanImages, convertToPDF writes the file, and the form closes. Closing releases the source
 * manager and disposes the Twain32 instance, and the Shown and Disposed handlers test it for null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Noris.Srv;
using Noris.Clients.Common;
using Noris.Clients.Common.Extensibility;
using System.Collections.ObjectModel;
using Saraff.Twain;
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;

namespace Noris.ClientPlugins.Cyvelin.Skenovani
{
    class SkenSouboru
    {
        delegate void _OpenWindowDelegate(XmlString xin, XmlString xout, IPluginHost _Host);
        /// <summary>
        /// Full path of the saved PDF, built in convertToPDF and copied to output key
        /// "UlozenySoubor".
        /// </summary>
        private string UlozenySoubor = string.Empty;
        /// <summary>
        /// convertToPDF overwrites this from input key "Cesta" before reading it, so this initial
        /// value is not used for the saved path.
        /// </summary>
        private string Cesta = @"c:\temp";

        private Noris.Clients.Common.Extensibility.IPluginHost _Host;

        private XmlString _vystup;
        private XmlString _vstup;
        private System.Windows.Forms.Form _form;
        private System.Windows.Forms.Button vyberZarizeni;
        private System.Windows.Forms.Button skenovatObrazek;

        /// <summary>
        /// Images from the last acquisition. The list is cleared only when the new acquisition
        /// returned at least one image; otherwise the PDF is built from whatever it still holds,
        /// which is nothing for a fresh instance.
        /// </summary>
        private Collection<Image> _scanImages = new Collection<Image>();

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label textZarizeni;

        /// <summary>
        /// One TWAIN session per instance. FormClosing disposes it and sets it to null, and later
        /// handlers test for that.
        /// </summary>
        private Twain32 _twain = new Twain32();
        private string _vybraneZarizeni = string.Empty;
        /// <summary>
        /// Mirrors whether the DSOpen flag is set in the latest TWAIN state.
        /// </summary>
        private bool _isEnable = false;

        /// <summary>
        /// When "A", Load starts the scan and each error path closes the form.
        /// </summary>
        private string _spustitScanAutomaticky = string.Empty;


        public void OpenWindowScan(XmlString xin, XmlString xout, IPluginHost Host)
        {
            _Host = Host;
            _vystup = xout;
            _vstup = xin;

            // Read before the thread check, so a marshalled call reads it again on the UI thread.
            _spustitScanAutomaticky = _vstup["SpustitScanAutomaticky"];

            // Off the host's UI thread, the method re-invokes itself there with the same arguments
            // and returns; the re-entrant call does all the window work.
            if (_Host.Window.Invoker.InvokeRequired)
            {
                _Host.Window.Invoker.Invoke(new _OpenWindowDelegate(this.OpenWindowScan), new object[] { xin, xout, _Host });
                return;
            }
            // _form must be set here because InitializeComponent adds the controls to it.
            _form = (Form)_Host.Window.CreateWindow();

            this.InitializeComponent();

            // Makes the form the owner window of the TWAIN session.
            _twain.Parent = _form;
            _twain.AcquireCompleted += new EventHandler(_twain_AcquireCompleted);
            _twain.TwainStateChanged += new EventHandler<Twain32.TwainStateEventArgs>(_twain_TwainStateChanged);
            _twain.AcquireError += new EventHandler<Twain32.AcquireErrorEventArgs>(_twain_AcquireError);
            _twain.DeviceEvent += new EventHandler<Twain32.DeviceEventEventArgs>(_twain_DeviceEvent);

            _form.FormClosing += new FormClosingEventHandler(skenovatObrazek_FormClosing);
            _form.Disposed += new EventHandler(skenovatObrazek_Disposed);
            _form.Load += new EventHandler(skenovatObrazek_Load);

            // If the source manager fails to open, the error and stack trace are shown and the
            // method still goes on to the source loop and ShowDialog.
            try
            {
                _twain.OpenDSM();
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("{0}\n\n{1}", ex.Message, ex.StackTrace), "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                if (_spustitScanAutomaticky != null && _spustitScanAutomaticky == "A")
                {
                    _form.Close();
                }
            }


            _vybraneZarizeni = _vstup["VybraneZarizeni"];

            // The first source whose product name equals the requested one becomes current. With
            // no match, SourceIndex is left as the library set it, and the label reflects that.
            for (int i = 0; i < _twain.SourcesCount; i++)
            {
                string strDevice = _twain.GetSourceProductName(i);

                if (_vybraneZarizeni == strDevice)
                {
                    _twain.SourceIndex = i;//pokud jsme nechali odskenovat výběr vybereme to, co jsme vybrali minule
                    break;
                }
            }

            // Blocks until the form closes. The Dispose that follows raises Disposed, handled by
            // skenovatObrazek_Disposed.
            _form.ShowDialog();
            _form.Dispose();
        }
        /// <summary>
        /// Lays out the controls on the host-created form and wires Shown. The icon is loaded from
        /// an embedded resource by manifest name, so that name must match the resource in this
        /// assembly.
        /// </summary>
        private void InitializeComponent()
        {
            this.vyberZarizeni = new System.Windows.Forms.Button();
            this.skenovatObrazek = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textZarizeni = new System.Windows.Forms.Label();
            this._form.SuspendLayout();
            // 
            // vyberZarizeni
            // 
            this.vyberZarizeni.FlatStyle = FlatStyle.System;
            this.vyberZarizeni.Location = new System.Drawing.Point(13, 58);
            this.vyberZarizeni.Name = "vyberZarizeni";
            this.vyberZarizeni.Size = new System.Drawing.Size(136, 23);
            this.vyberZarizeni.TabIndex = 2;
            this.vyberZarizeni.Text = "Výběr zařízení";
            this.vyberZarizeni.UseVisualStyleBackColor = true;
            this.vyberZarizeni.Click += new EventHandler(vyberZarizeni_Click);
            // 
            // skenovatObrazek
            // 
            this.skenovatObrazek.Location = new System.Drawing.Point(159, 58);
            this.skenovatObrazek.Name = "skenovatObrazek";
            this.skenovatObrazek.Size = new System.Drawing.Size(136, 23);
            this.skenovatObrazek.TabIndex = 4;
            this.skenovatObrazek.Text = "Skenovat";
            this.skenovatObrazek.UseVisualStyleBackColor = true;
            this.skenovatObrazek.Click += new EventHandler(skenovatObrazek_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Vybrané zařízení";
            // 
            // textZarizeni
            // 
            this.textZarizeni.AutoSize = true;
            this.textZarizeni.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.textZarizeni.Location = new System.Drawing.Point(107, 31);
            this.textZarizeni.Name = "textZarizeni";
            this.textZarizeni.Size = new System.Drawing.Size(73, 13);
            this.textZarizeni.TabIndex = 6;
            this.textZarizeni.Text = "textZarizeni";
            // 
            // formSkenovani
            // 
            this._form.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this._form.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this._form.ClientSize = new System.Drawing.Size(380, 100);
            this._form.Controls.Add(this.textZarizeni);
            this._form.Controls.Add(this.label1);
            this._form.Controls.Add(this.skenovatObrazek);
            this._form.Controls.Add(this.vyberZarizeni);
            this._form.Icon = new System.Drawing.Icon(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Cyvelin.Skenovani.Resources.IkonaOkna.ico"));
            this._form.Name = "formSkenovani";
            this._form.Text = "Skenování dokumentů";
            this._form.StartPosition = FormStartPosition.CenterScreen;
            this._form.Shown += new EventHandler(formSkenovani_Shown);
            this._form.ResumeLayout(false);
            this._form.PerformLayout();
        }

        private void formSkenovani_Shown(object sender, EventArgs e)
        {
            // Under Mono, Shown comes even after Load has closed the window and released _twain.
            if (_twain == null) return;
            _doplnNazevAktZar();
        }
        /// <summary>
        /// SourceIndex -1 means no source is selected and shows "Není vybráno"; any other index
        /// shows that source's product name.
        /// </summary>
        private void _doplnNazevAktZar()
        {
            if (_twain.SourceIndex > -1)
            {
                textZarizeni.Text = _twain.GetSourceProductName(_twain.SourceIndex);
            }
            else
            {
                textZarizeni.Text = "Není vybráno";
            }
        }

        void vyberZarizeni_Click(object sender, EventArgs e)
        {
            try
            {
                // Closes any open data source before SelectSource shows the selection dialog. The
                // label is refreshed only when SelectSource returns true, so a cancelled dialog
                // leaves it unchanged.
                _twain.CloseDataSource();
                if (_twain.SelectSource())
                {
                    _doplnNazevAktZar();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                if (_spustitScanAutomaticky != null && _spustitScanAutomaticky == "A")
                {
                    _form.Close();
                }
            }
        }
        void skenovatObrazek_Click(object sender, EventArgs e)
        {
            try
            {
                // Missing resolutions become "", and a missing ZobrazUI becomes "A". The device's
                // own dialog is therefore shown unless the input asks otherwise.
                var param_RozliseniX = _vstup["RozliseniX"];
                var param_RozliseniY = _vstup["RozliseniY"];
                var param_ZobrazUI = _vstup["ZobrazUI"];
                var param_PodavacHorni = _vstup["PodavacHorni"];
                var param_OboustrannyScan = _vstup["OboustrannyScan"];
                var param_BarevnaHloubka = _vstup["BarevnaHloubka"];

                if (param_RozliseniX == null) param_RozliseniX = "";
                if (param_RozliseniY == null) param_RozliseniY = "";
                if (param_ZobrazUI == null) param_ZobrazUI = "A";

                // The source is opened before any capability is set, because capabilities are set
                // on an open source.
                _twain.OpenDataSource();
                if (param_ZobrazUI == "A")
                {
                    _twain.ShowUI = true;
                }
                else
                {
                    _twain.ShowUI = false;
                    // Resolution is applied only when both X and Y are given; for example "300"
                    // parses to 300f. Single.Parse uses the current culture, and a parse failure
                    // lands in the catch below.
                    if (!String.IsNullOrEmpty(param_RozliseniX) && !String.IsNullOrEmpty(param_RozliseniY))
                    {
                        _twain.Capabilities.XResolution.Set(Single.Parse(param_RozliseniX));
                        _twain.Capabilities.YResolution.Set(Single.Parse(param_RozliseniY));
                    }
                    // Feeder and duplex are switched on only for "A". Any other value leaves the
                    // device's current setting untouched rather than turning it off.
                    if (param_PodavacHorni != null && param_PodavacHorni == "A")
                    {
                        _twain.Capabilities.FeederEnabled.Set(true);
                    }
                    if (param_OboustrannyScan != null && param_OboustrannyScan == "A")
                    {
                        _twain.Capabilities.DuplexEnabled.Set(true);
                        _twain.Capabilities.Duplex.Set(TwDX.TwoPassDuplex);
                    }

                    if (param_BarevnaHloubka != null && param_BarevnaHloubka != "")
                    {
                        // "24" becomes 24 through Int32 and then UInt16; a non-numeric value
                        // throws into the catch below.
                        _twain.Capabilities.BitDepth.Set((UInt16)System.Convert.ToInt32(param_BarevnaHloubka));
                    }
                }

                try
                {
                    // The result arrives through AcquireCompleted or AcquireError.
                    _twain.Acquire();
                }
                finally
                {
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Zařízení není připraveno, nebo není dostupné." + ex.Message, "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                if (_spustitScanAutomaticky != null && _spustitScanAutomaticky == "A")
                {
                    _form.Close();
                }
            }
        }

        /// <summary>
        /// Shows the wait cursor, collects every acquired image and writes the PDF. The finally
        /// restores the cursor and closes the form after every completed acquisition, in every
        /// mode, even when conversion fails.
        /// </summary>
        private void _twain_AcquireCompleted(object sender, EventArgs e)
        {
            try
            {
                _form.Cursor = Cursors.WaitCursor;
                try
                {
                    if (_twain.ImageCount > 0)
                    {
                        _scanImages.Clear();
                        for (int i = 0; i < _twain.ImageCount; i++)
                        {
                            _scanImages.Add(_twain.GetImage(i));
                        }
                    }

                    convertToPDF();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    if (_spustitScanAutomaticky != null && _spustitScanAutomaticky == "A") _form.Close();
                }
            }
            finally
            {
                _form.Cursor = Cursors.Default;
                _form.Close();
            }
        }
        /// <summary>
        /// The last assignment decides the value: a state without the DSOpen bit gives false, and
        /// one with it gives true.
        /// </summary>
        private void _twain_TwainStateChanged(object sender, Twain32.TwainStateEventArgs e)
        {
            try
            {
                if ((e.TwainState & Twain32.TwainStateFlag.DSOpen) == 0 && _isEnable)
                {
                    _isEnable = false;
                }
                _isEnable = ((e.TwainState & Twain32.TwainStateFlag.DSOpen) != 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// Closes the form only in automatic mode. Otherwise no message is shown and the window
        /// stays open for another attempt.
        /// </summary>
        private void _twain_AcquireError(object sender, Twain32.AcquireErrorEventArgs e)
        {
            if (_spustitScanAutomaticky != null && _spustitScanAutomaticky == "A")
            {
                _form.Close();
            }
        }

        private void _twain_DeviceEvent(object sender, Twain32.DeviceEventEventArgs e)
        {
        }

        /// <summary>
        /// Adds one A4 page per image, in order. Each image is encoded to PNG in memory and drawn
        /// from the origin, stretched to the full page size, so its aspect ratio is not kept; A4
        /// gives about 595 by 842 points.
        /// </summary>
        private void convertToPDF()
        {
            PdfSharp.Pdf.PdfDocument document = new PdfDocument();
            document.Info.Title = "Skenovaný dokument";
            document.Info.Author = "Cyvelin s.r.o.";
            document.Info.Subject = "Skenování do HeG";
            document.Info.Keywords = "";


            for (int i = 0; i < _scanImages.Count; i++)
            {

                PdfPage page = document.AddPage();
                page.Size = PdfSharp.PageSize.A4;
                page.TrimMargins.Top = 5;
                page.TrimMargins.Right = 5;
                page.TrimMargins.Bottom = 5;
                page.TrimMargins.Left = 5;

                // Get an XGraphics object for drawing
                XGraphics gfx = XGraphics.FromPdfPage(page);

                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                _scanImages[i].Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                XImage ximg = PdfSharp.Drawing.XImage.FromStream(stream);
                gfx.DrawImage(ximg, 0, 0, System.Convert.ToInt32(page.Width.Point), System.Convert.ToInt32(page.Height.Point));
            }

            // Builds the file name from the local clock to the second (yyyyMMdd_HHmmss) and adds a
            // trailing backslash to the folder when it is missing. The output key is set before
            // Save runs, so it names the file even if saving fails.
            Cesta = _vstup["Cesta"];
            string jmenoSouboru = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
            if (!Cesta.EndsWith(@"\")) Cesta = Cesta + @"\";

            UlozenySoubor = Cesta + jmenoSouboru + ".pdf";
            _vystup.AddXmlStr("UlozenySoubor");
            _vystup["UlozenySoubor"] = UlozenySoubor;
            document.Save(UlozenySoubor);
            document.Close();
        }

        /// <summary>
        /// Runs when the form is disposed after ShowDialog. Once FormClosing has set _twain to
        /// null, it returns without releasing anything.
        /// </summary>
        private void skenovatObrazek_Disposed(object sender, EventArgs e)
        {
            if (_twain == null) return;
            // Release the source if still active.
            ReleaseScanning();
        }
        /// <summary>
        /// In automatic mode the scan starts before the form is first shown.
        /// </summary>
        private void skenovatObrazek_Load(object sender, EventArgs e)
        {
            var spustitScan = _vstup["SpustitScanAutomaticky"];

            if (spustitScan != null && spustitScan == "A")
            {
                this.skenovatObrazek_Click(skenovatObrazek, new EventArgs());
            }
        }

        /// <summary>
        /// Order matters: the DSM is closed before the Twain32 object is disposed and set to null;
        /// the form is disposed once ShowDialog has returned, which raises Disposed; that handler
        /// sees null and returns.
        /// </summary>
        private void skenovatObrazek_FormClosing(object sender, FormClosingEventArgs e)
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
        }
        /// <summary>
        /// Closes the TWAIN source manager; called from the closing and disposing handlers.
        /// </summary>
        private void ReleaseScanning()
        {
            _twain.CloseDSM();
        }

    }
}
