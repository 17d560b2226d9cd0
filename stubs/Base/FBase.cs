// Stands in for the client framework library Base: the base form of the client's windows.
using System;
using System.Drawing;
using System.Windows.Forms;
using BarCodeScanner;
using Base.MessagingCE;

namespace Base
{
    /// <summary>
    /// Base form: a main menu when asked for, the default icon and colour, and scanned codes (sent
    /// as "code\vtype" through MessagingCEForm) handed to OnRetrievedBarCode while reading is on.
    /// </summary>
    public class FBase : MessagingCEForm
    {
        public static Icon DefaultIcon;

        public static Color DefaultColor = SystemColors.Control;

        private readonly MainMenu _HlavniMenu;

        /// <summary>The form that was active when this one was made.</summary>
        public readonly Form Caller;

        /// <summary>Colour of this form instead of DefaultColor when set.</summary>
        public Color CustomColor = Color.Empty;

        /// <summary>Colour of the caption a device draws; the desktop window keeps its own caption.</summary>
        public Color CaptionBackColor = Color.Empty;

        /// <summary>Scanned codes reach OnRetrievedBarCode only while this is true.</summary>
        public bool ActiveReading;

        public FBase() : this(false, false) { }

        public FBase(bool activeReading) : this(activeReading, false) { }

        public FBase(bool activeReading, bool showMenu)
        {
            ActiveReading = activeReading;
            Caller = LastOpenedForm;
            if (showMenu)
            {
                _HlavniMenu = new MainMenu();
                MenuItem close = new MenuItem("X");
                close.Click += CloseButton_Click;
                _HlavniMenu.MenuItems.Add(close);
                Menu = _HlavniMenu;
            }
            if (DefaultIcon != null) Icon = DefaultIcon;
        }

        public MainMenu HlavniMenu
        {
            get { return _HlavniMenu; }
        }

        public static PlatformID Platform
        {
            get { return Environment.OSVersion.Platform; }
        }

        /// <summary>Splits "code\vtype" and hands it to OnRetrievedBarCode.</summary>
        public override void OnRetrieveMessage(string message)
        {
            if (!ActiveReading || message == null) return;
            string[] parts = message.Split('\v');
            BarCodeTypes type = BarCodeTypes.NONAME;
            if (parts.Length > 1 && Enum.IsDefined(typeof(BarCodeTypes), parts[1]))
                type = (BarCodeTypes)Enum.Parse(typeof(BarCodeTypes), parts[1]);
            OnRetrievedBarCode(this, new BarCodeReaderEventArgs(parts[0], type));
        }

        protected virtual void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
        {
        }

        protected virtual void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>Runs once the form is shown, after loading.</summary>
        protected virtual void LoadNewFormAfter()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            SetWindowAppearance();
            Barvicky(this);
            base.OnLoad(e);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            LoadNewFormAfter();
        }

        /// <summary>Colours the control and its children with DefaultColor (text boxes stay as they are).</summary>
        protected virtual void Barvicky(Control control)
        {
            if (!(control is TextBoxBase) && !(control is ListControl))
                control.BackColor = CustomColor.IsEmpty ? DefaultColor : CustomColor;
            foreach (Control c in control.Controls)
                Barvicky(c);
        }

        /// <summary>Caption and border as the full-screen setting asks.</summary>
        public void SetWindowAppearance()
        {
            ControlBox = !FullScreenMode;
            if (FullScreenMode)
            {
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
            }
            else if (FormBorderStyle == FormBorderStyle.None)
                FormBorderStyle = FormBorderStyle.Sizable;
        }

        /// <summary>Draws the keyboard state into the caption only on a device; the desktop shows its own.</summary>
        public void SetKeyBoardStatus()
        {
        }

        /// <summary>Shows the WLAN signal in the caption while the WLAN icon is on.</summary>
        public void WLANIndikatorChange(WLANIndikatorEventArgs e)
        {
            if (ShowIconWLAN) Text = Text.Split('|')[0].TrimEnd() + " | " + e.ToString();
        }

        protected static bool IsPressedEnter(KeyPressEventArgs e)
        {
            return e.KeyChar == (char)Keys.Enter;
        }
    }
}
