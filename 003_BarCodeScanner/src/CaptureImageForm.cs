/*
 * Modal camera dialog that shows a live preview, lets the user capture a still image, and then
 * either discard it or accept it with OK. Derived classes own the imager: they supply setup,
 * preview start and stop, capture and disposal. They report each shot through SetCapturedImage or
 * SetCapturedStream, which store the JPEG stream and switch the form to review mode. The caller
 * reads Picture after ShowDialog returns, and Escape cancels the dialog.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

namespace BarCodeScanner
{
    /// <summary>
    /// A generic base 'capture image' form.
    /// This class provides basic "preview", "capture confirm" functions.
    /// Actual imager is managed by derived class.
    /// </summary>
    internal abstract class CaptureImageForm : Form
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// True while live preview runs; it decides whether the capture button captures a shot or
        /// discards it.
        /// </summary>
        private bool isPreview;
        private Panel panel1;
        protected PictureBox pictureView;
        private Button btnOK;
        private Button btnCapture;
        private MemoryStream _PictureStream;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Acquire manual camera objects here
        /// </summary>
        protected abstract void InitImager();

        protected abstract void CaptureImage();

        protected abstract void StopPreview();

        protected abstract bool StartPreview();

        protected abstract void DisposeImager();


        /// <summary>
        /// The imager is released on every Dispose call, whether or not disposing is true, and
        /// before the designer components are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Release manual camera objects!
            DisposeImager();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Vizualni|
        private void InitializeComponent()
        {
            this.pictureView = new System.Windows.Forms.PictureBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCapture = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureView
            // 
            this.pictureView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureView.Location = new System.Drawing.Point(0, 0);
            this.pictureView.Name = "pictureView";
            this.pictureView.Size = new System.Drawing.Size(318, 295);
            this.pictureView.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(162, 0);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(153, 25);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            // 
            // btnCapture
            // 
            this.btnCapture.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.btnCapture.Location = new System.Drawing.Point(0, 0);
            this.btnCapture.Name = "btnCapture";
            this.btnCapture.Size = new System.Drawing.Size(134, 25);
            this.btnCapture.TabIndex = 3;
            this.btnCapture.Text = "ZACHYTIT";
            this.btnCapture.Click += new System.EventHandler(this.btnCapture_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnCapture);
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 270);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(318, 25);
            // 
            // CaptureImageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(318, 295);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pictureView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CaptureImageForm";
            this.Text = "Capture";
            this.TopMost = true;
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        /// 
        internal CaptureImageForm()
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // View size
            this.Location = new Point(0, 0);
            this.Size = Screen.PrimaryScreen.Bounds.Size;

            // Resize the panel (button bar) dynamically
            panel1.Resize += new EventHandler(panel1_Resize);

            // Must run before _StartPreviewScreen, because that method asks the imager to start
            // its preview.
            InitImager(); // Get imager handle to wait for it.

            _StartPreviewScreen();
        }

        private void _StartPreviewScreen()
        {
            // If preview fails to start, a placeholder image is shown, yet the form still enters
            // preview mode, so Capture stays clickable.
            if (!StartPreview())
                pictureView.Image = BarCodeScanner.Properties.Resources.viewNotAvailable;
            isPreview = true;
            btnOK.Enabled = false;
            // Clearing the stream means a discarded shot can no longer be returned through
            // Picture.
            _PictureStream = null;
            btnCapture.Text = "Zachytit";

        }

        /// <summary>
        /// Resize the panel (button bar) dynamically
        /// </summary>
        private void panel1_Resize(object sender, EventArgs e)
        {
            // Compute the width of each button
            if (panel1.Controls.Count > 0)
            {
                // Splits the width evenly and leaves 1-pixel gaps. For example, at width 318 with
                // two buttons, btnW = (318 - 2 + 1) / 2 = 158, so the buttons sit at x 1 and 160,
                // each 23 pixels high in a 25-pixel panel.
                int btnW = (panel1.Width - panel1.Controls.Count + 1) / panel1.Controls.Count;
                int left = 1;
                foreach (Control ctl in panel1.Controls)
                {
                    ctl.Size = new Size(btnW, panel1.Height - 2);
                    ctl.Location = new Point(left, 1);
                    left += btnW + 1;
                }
            }
        }

        /// <summary>
        /// Return captured image (JPG). Handle this after the dialog is closed.
        /// </summary>
        internal MemoryStream Picture { get { return _PictureStream; } }

        #region Event handlers
        private void btnCapture_Click(object sender, EventArgs e)
        {
            if (isPreview)
                CaptureImage();
            else
                _StartPreviewScreen();
        }
        #endregion




        protected void SetCapturedImage(Image image)
        {
            // Convert image to internal stream
            _PictureStream = new MemoryStream();
            // Encodes the image as JPEG into a new stream; the stream is left positioned after the
            // written data.
            image.Save(_PictureStream, System.Drawing.Imaging.ImageFormat.Jpeg);
            _SetVisibleData(image);
        }

        private void _SetVisibleData(Image image)
        {
            StopPreview();
            pictureView.Image = image;
            btnCapture.Text = "Zahodit";
            btnOK.Enabled = true;
            isPreview = false;
        }

        /// <summary>
        /// Takes the caller's stream as is, without re-encoding; the Bitmap built from it is used
        /// only for display.
        /// </summary>
        protected void SetCapturedStream(MemoryStream stream)
        {
            _PictureStream = stream;
            _SetVisibleData(new Bitmap(stream));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Setting DialogResult closes the modal dialog, and BarCodeReader.ImageRequest then
            // ignores Picture because the result is not OK.
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                this.DialogResult = DialogResult.Cancel;
            }
        }

    }
}
