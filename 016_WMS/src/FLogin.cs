/*
 * Runs the sign-in screen of a mobile client: it builds a login tab and a configuration tab, lays
 * them out from the measured size of a character, and on load subscribes to static scanner,
 * keyboard, WLAN, input-panel and key events. Signing in has two stages. First, __Start or
 * _PrepareLoginScreen fetch the profile list through _CheckClientVersionGetProfiles, which may
 * instead trigger a client update. Then _Start calls _LogIn, polls for user messages on a
 * background thread while the modal FModul is open, and afterwards logs off and either rebuilds
 * the screen or closes. Settings live in static Cache and MessagingCEForm members. Closing is
 * gated by _CloseApplication.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using System.Net;


using Base;
using Message = Base.Message;
using BarCodeScanner;
using Base.Trace;

using Base.MessagingCE;

namespace WMS
{
    /// <summary>
    /// The DesignerCategory("Code") attribute makes Visual Studio open this class in the code
    /// editor instead of the forms designer; all controls are created by hand in
    /// InitializeComponent.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class FLogin : FBase
    {
        #region Private ===============================================================
        /// <summary>
        /// Picture box drawn to the right of _CmbProfil; a click reloads the connection and profile
        /// list through _PrepareLoginScreen. It is hidden while credentials still have to be typed.
        /// </summary>
        private PictureBox _RefreshBox;
        // Flags to change language
        private PictureBox _FlagCZ;
        private PictureBox _FlagEN;


        /// <summary>
        /// Read-only display of Cache.Config_UrlWs, filled in _PrepareLoginScreen.
        /// </summary>
        private TextBox _TxtUrl;
        private TextBox _TxtLogin;
        /// <summary>
        /// Masked with '*'; it is cleared after a successful _LogIn and whenever
        /// _PrepareLoginScreen re-enables typed credentials.
        /// </summary>
        private TextBox _TxtHeslo;
        /// <summary>
        /// Whichever of _TxtLogin or _TxtHeslo currently has focus, set in _Txt_GotFocus and reset
        /// to null on LostFocus; OnRetrievedBarCode writes single-field scans into it, so such a
        /// scan is ignored while neither box is focused.
        /// </summary>
        private TextBox _FocusedTextBox;

        private Label _LblURL;
        private Label _LblProfil;
        private Label _LblLogin;
        private Label _LblHeslo;
        private Label _LblServer;

        

        /// <summary>
        /// Login button; its caption height, measured in InitializeComponent, becomes
        /// Program.ReferenceButtonHeight.
        /// </summary>
        private WmsButton _Button;

        /// <summary>
        /// Lists Cache.Config_ConnectionIDs; a change of selection stores the active ID and
        /// rebuilds the screen through _PrepareLoginScreen.
        /// </summary>
        private ComboBox _CmbID;
        /// <summary>
        /// DropDownList style, so only profiles returned by XmlConnector.GetProfiles can be picked;
        /// TabStop is off, so SelectNextControl skips it.
        /// </summary>
        private ComboBox _CmbProfil;

        /// <summary>
        /// The configuration checkboxes below are set from Cache here, before OnLoad attaches their
        /// CheckStateChanged handlers, so these initial values do not run the handlers.
        /// </summary>
        private CheckBox _CbxTrace;
        private CheckBox _CbxLogOutTerminate;
        private CheckBox _CbxFullScreen;
        private CheckBox _CbxIconKeyboard;
        private CheckBox _CbxIconWLAN;
        private CheckBox _CbxIconBattery;

        private Label _LblVerze;
        private TabControl _TabControl;
        private TabPageScroll _TabPageLogin;
        private TabPageScroll _TabPageConfig;

        /// <summary>
        /// While false, _CmbProfile_SelectedIndexChanged ignores events; it is cleared around every
        /// DataSource replacement, because rebinding or clearing the list raises
        /// SelectedIndexChanged and would otherwise write a transient text into
        /// Cache.Config_Profil.
        /// </summary>
        bool _ProfileChangeEnabled = true;
        #endregion Private

        /// <summary>
        /// Passes true to the FBase constructor and builds the controls; handlers are attached
        /// later in OnLoad.
        /// </summary>
        public FLogin()
            : base(true)
        {
            InitializeComponent();
        }
        /// <summary>
        /// Creates and fonts every control and places them on the two TabPageScroll pages with
        /// layout suspended. No positions are set here; _ResizeControls does that on the first
        /// OnResize. Captions come from _Translate, and the button height reference is measured
        /// only if a Graphics can be created.
        /// </summary>
        private void InitializeComponent()
        {
            #region Inicializace objektů 
            this.SuspendLayout();

            ((Control)this).Text = ("Login");

            ((Control)this).Controls.Add(_TabControl = new TabControl());
            ((Control)this._TabControl).SuspendLayout();
            ((Control)this._TabControl).Dock = DockStyle.Fill;

            //flag
            _FlagCZ = new PictureBox();
            _FlagEN = new PictureBox();

            _TxtUrl = new TextBox();
            ((Control)_TxtUrl).Font = Others.ApplyFontScale(((Control)_TxtUrl).Font);
            _TxtUrl.ReadOnly = true;
            _CmbProfil = new ComboBox();
            ((Control)_CmbProfil).Font = Others.ApplyFontScale(((Control)_CmbProfil).Font);
            ((Control)_CmbProfil).TabStop = false;
            _CmbProfil.DropDownStyle = ComboBoxStyle.DropDownList;

            _TxtLogin = new TextBox();
            ((Control)_TxtLogin).Font = Others.ApplyFontScale(((Control)_TxtLogin).Font);
            _TxtHeslo = new TextBox();
            ((Control)_TxtHeslo).Font = Others.ApplyFontScale(((Control)_TxtHeslo).Font);
            _TxtHeslo.PasswordChar = '*';

            _LblURL = new Label();
            ((Control)_LblURL).Font = Others.ApplyFontScale(((Control)_LblURL).Font);
            ((Control)_LblURL).Text = ("URL:");
            _LblURL.TextAlign = ContentAlignment.MiddleRight;
            _LblProfil = new Label();
            ((Control)_LblProfil).Font = Others.ApplyFontScale(((Control)_LblProfil).Font);
            _LblProfil.TextAlign = ContentAlignment.MiddleRight;
            _LblLogin = new Label();
            ((Control)_LblLogin).Font = Others.ApplyFontScale(((Control)_LblLogin).Font);
            _LblLogin.TextAlign = ContentAlignment.MiddleRight;
            _LblHeslo = new Label();
            ((Control)_LblHeslo).Font = Others.ApplyFontScale(((Control)_LblHeslo).Font);
            _LblHeslo.TextAlign = ContentAlignment.MiddleRight;
            _LblVerze = new Label();
            ((Control)_LblVerze).Font = Others.ApplyFontScale(((Control)_LblVerze).Font);
            _LblServer = new Label();
            ((Control)_LblServer).Font = Others.ApplyFontScale(((Control)_LblServer).Font);
            ((Control)_LblServer).Text = "Server:";

            _LblServer.TextAlign = ContentAlignment.MiddleRight;

            _CmbID = new ComboBox();
            ((Control)_CmbID).Font = Others.ApplyFontScale(((Control)_CmbID).Font);
            
            _CbxTrace = new CheckBox();
            ((Control)_CbxTrace).Font = Others.ApplyFontScale(((Control)_CbxTrace).Font);
            _CbxTrace.Checked = Cache.TraceEnabled;

            _CmbID.DropDownStyle = ComboBoxStyle.DropDownList;
            ((Control)_CbxTrace).Text = ("Trace");

            _CbxLogOutTerminate = new CheckBox();
            ((Control)_CbxLogOutTerminate).Font = Others.ApplyFontScale(((Control)_CbxLogOutTerminate).Font);
            _CbxLogOutTerminate.Checked = Cache.TerminateAfterLogout;

            _CbxFullScreen = new CheckBox();
            ((Control)_CbxFullScreen).Font = Others.ApplyFontScale(((Control)_CbxFullScreen).Font);
            _CbxFullScreen.Checked = Cache.FullScreenMode;

            _CbxIconKeyboard = new CheckBox();
            ((Control)_CbxIconKeyboard).Font = Others.ApplyFontScale(((Control)_CbxIconKeyboard).Font);
            _CbxIconKeyboard.Checked = Cache.ShowIconKeyboard;

            _CbxIconWLAN = new CheckBox();
            ((Control)_CbxIconWLAN).Font = Others.ApplyFontScale(((Control)_CbxIconWLAN).Font);
            _CbxIconWLAN.Checked = Cache.ShowIconWLAN;

            _CbxIconBattery = new CheckBox();
            ((Control)_CbxIconBattery).Font = Others.ApplyFontScale(((Control)_CbxIconBattery).Font);
            _CbxIconBattery.Checked = Cache.ShowIconBattery;

            
            _RefreshBox = new PictureBox();

            ((Control)this._RefreshBox).Click += new EventHandler(this._RefreshBox_Click);
            _Button = new WmsButton(Message.GetMessage("Přihlásit"));
            ((Control)_Button).Dock = DockStyle.None;

            

            this._TabControl.TabPages.Add(this._TabPageLogin = new TabPageScroll());
            ((Control)_TabPageLogin).SuspendLayout();
            _TabPageLogin.Controls.Add(_LblProfil);
            _TabPageLogin.Controls.Add(_LblHeslo);
            _TabPageLogin.Controls.Add(_LblLogin);
            _TabPageLogin.Controls.Add(_Button);
            _TabPageLogin.Controls.Add(_TxtLogin);
            _TabPageLogin.Controls.Add(_CmbProfil);
            _TabPageLogin.Controls.Add(_TxtHeslo);
            _TabPageLogin.Controls.Add(_RefreshBox);
            
            _TabPageLogin.Controls.Add(_LblVerze);

            _TabPageLogin.Controls.Add(this._FlagCZ);
            _TabPageLogin.Controls.Add(this._FlagEN);

            this._TabControl.TabPages.Add(this._TabPageConfig = new TabPageScroll());
            ((Control)_TabPageConfig).SuspendLayout();
            _TabPageConfig.Controls.Add(_CbxTrace);
            _TabPageConfig.Controls.Add(_CbxLogOutTerminate);
            _TabPageConfig.Controls.Add(_CmbID);
            _TabPageConfig.Controls.Add(_LblServer);
            _TabPageConfig.Controls.Add(_LblURL);
            _TabPageConfig.Controls.Add(_TxtUrl);
            _TabPageConfig.Controls.Add(_CbxFullScreen);
            _TabPageConfig.Controls.Add(_CbxIconKeyboard);
            _TabPageConfig.Controls.Add(_CbxIconBattery);
            _TabPageConfig.Controls.Add(_CbxIconWLAN);
            
            this._Translate();
            #endregion Inicializace objektů

            ((Control)this._TabPageConfig).ResumeLayout(false);
            ((Control)this._TabPageLogin).ResumeLayout(false);
            ((Control)this._TabControl).ResumeLayout(false);

            this.ResumeLayout(false);

            _SetScreenMode();

            Graphics graphics = null;
            if (Others.CreateGraphicsFromForm(this, ref graphics))
            {
                // nastavení výšky tlačítka
                Program.ReferenceButtonHeight = graphics.MeasureString(_Button.Text, _Button.Font).Height;
            }
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Re-reads every translatable caption through Message.GetMessage after
        /// Cache.Config_Language changes. The key "Login{0}" is formatted with ":" for the label
        /// and with "" for the tab caption. Only captions change; the layout is not recomputed.
        /// </summary>
        private void _Translate()
        {
            ((Control)this._LblLogin).Text = Message.GetMessage("Login{0}",":");
             ((Control)this._LblHeslo).Text = Message.GetMessage("Heslo{0}",":");
            ((Control)this._TabPageConfig).Text = Message.GetMessage("Konfigurace");
            ((Control)this._TabPageLogin).Text = Message.GetMessage("Login{0}","");
            ((Control)this._LblProfil).Text =  Message.GetMessage("Profil{0}",":");                   
             ((Control)this._CbxFullScreen).Text=  Message.GetMessage("Režim celé obrazovky");
             ((Control)this._CbxLogOutTerminate).Text= Message.GetMessage("Ukončit při odhlášení");
             ((Control)this._CbxIconKeyboard).Text = Message.GetMessage("Zobrazovat ikonu klávesnice");
             ((Control)this._CbxIconWLAN).Text = Message.GetMessage("Zobrazovat ikonu signálu WiFi");
             ((Control)this._CbxIconBattery).Text = Message.GetMessage("Zobrazovat ikonu stavu baterie");
             ((Control)this._Button).Text = Message.GetMessage("Přihlásit");
        }

        protected override void OnResize(EventArgs e)
        {
            // base.OnResize runs first so FBase can adjust the form before this class positions
            // its own controls.
            try
            {
                base.OnResize(e);
                this._ResizeControls();

            }
            catch (ObjectDisposedException)
            {
                // při  zavření aplikace
            }
        }

        /// <summary>
        /// All positions derive from the measured size of "0" in the _LblServer font, so the layout
        /// follows font scaling. Example: "0" measuring 6.3 × 13.2 gives pismena 7, singleCharWidth
        /// 14, doubleLabelWidth 49, height 14, heightBetweenElms 3 and vzdalenostKontrolek 14 + 49
        /// + 3 = 66. A page 240 wide then gives kontrolkaSirka 240 − 66 − 14 = 160.
        /// </summary>
        private void _ResizeControls()
        {
            // Skips the layout when _TabControl is not on the form, which protects OnResize calls
            // made while the form is being taken apart.
            if (((Control)this).Controls.Contains(this._TabControl))
            {
                this.SuspendLayout();

                Graphics graphics = Others.CreateGraphicsFromForm(this);
                // Calculate char width - average
                SizeF letterSizef = graphics.MeasureString("0", this._LblServer.Font);

                int pismena = Convert.ToInt32(Math.Ceiling(letterSizef.Width));
                int singleCharWidth = 2 * pismena;
                int doubleLabelWidth = 7 * pismena;

                int height = Convert.ToInt32(Math.Ceiling(letterSizef.Height));
                int heightBetweenElms = height / 4;

                // X where input controls start: left margin, label column, then half a character
                // of gap, using integer division (7 / 2 = 3).
                int vzdalenostKontrolek = singleCharWidth + doubleLabelWidth + pismena / 2;
                // Input controls stretch to the page width minus their start and a right margin of
                // two characters.
                int kontrolkaSirka = this._TabPageLogin.Size.Width - vzdalenostKontrolek - (2 * pismena);

                Size labelSize = new Size(doubleLabelWidth, height);

                #region Konfiguracni obrazovka
                // Each configuration row starts one text height from the top and then advances by
                // the taller of its label and control plus a quarter-height gap.
                int posY = height;
                this._LblServer.Location = new Point(singleCharWidth, posY);
                this._LblServer.Size = labelSize;
                this._CmbID.Location = new Point(vzdalenostKontrolek, posY);
                this._CmbID.Width = kontrolkaSirka;

                posY = posY + Math.Max(this._LblServer.Height, this._CmbID.Height) + heightBetweenElms;

                this._LblURL.Location = new Point(singleCharWidth, posY);
                this._LblURL.Size = labelSize;
                this._TxtUrl.Location = new Point(vzdalenostKontrolek, posY);
                this._TxtUrl.Width = kontrolkaSirka;

                posY = posY + Math.Max(this._LblURL.Height, this._TxtUrl.Height) + heightBetweenElms;

                this._CbxTrace.Location = new Point(singleCharWidth, posY);
                this._CbxTrace.Width = kontrolkaSirka;
                this._CbxTrace.Height = height;

                posY = posY + this._CbxTrace.Height + heightBetweenElms;

                this._CbxLogOutTerminate.Location = new Point(singleCharWidth, posY);
                // Checkboxes have no separate label, so they span the label column too
                // (kontrolkaSirka + doubleLabelWidth).
                this._CbxLogOutTerminate.Width = kontrolkaSirka + doubleLabelWidth;
                this._CbxLogOutTerminate.Height = height;

                posY = posY + this._CbxLogOutTerminate.Height + heightBetweenElms;

                this._CbxFullScreen.Location = new Point(singleCharWidth, posY);
                this._CbxFullScreen.Width = kontrolkaSirka + doubleLabelWidth;
                this._CbxFullScreen.Height = height;

                posY = posY + this._CbxFullScreen.Height + heightBetweenElms;

                this._CbxIconKeyboard.Location = new Point(singleCharWidth, posY);
                this._CbxIconKeyboard.Width = kontrolkaSirka + doubleLabelWidth;
                this._CbxIconKeyboard.Height = height;

                posY = posY + this._CbxIconWLAN.Height + heightBetweenElms;

                // From top to bottom the icon checkboxes are stacked keyboard, battery, WLAN.
                this._CbxIconBattery.Location = new Point(singleCharWidth, posY);
                this._CbxIconBattery.Width = kontrolkaSirka + doubleLabelWidth;
                this._CbxIconBattery.Height = height;

                posY = posY + this._CbxIconKeyboard.Height + heightBetweenElms;

                this._CbxIconWLAN.Location = new Point(singleCharWidth, posY);
                this._CbxIconWLAN.Width = kontrolkaSirka + doubleLabelWidth;
                this._CbxIconWLAN.Height = height;
                #endregion Konfiguracni obrazovka

                // The login tab starts at a fixed 10 pixels instead of one text height.
                posY = 10;

                this._LblLogin.Location = new Point(singleCharWidth, posY);
                this._LblLogin.Size = labelSize;
                this._TxtLogin.Location = new Point(vzdalenostKontrolek, posY);
                this._TxtLogin.Width = kontrolkaSirka;

                posY = posY + Math.Max(this._LblLogin.Height, this._TxtLogin.Height) + heightBetweenElms;

                this._LblHeslo.Location = new Point(singleCharWidth, posY);
                this._LblHeslo.Size = labelSize;
                this._TxtHeslo.Location = new Point(vzdalenostKontrolek, posY);
                this._TxtHeslo.Width = kontrolkaSirka;

                posY = posY + Math.Max(this._LblHeslo.Height, this._TxtHeslo.Height) + heightBetweenElms;

                this._LblProfil.Location = new Point(singleCharWidth, posY);
                this._LblProfil.Size = labelSize;
                this._CmbProfil.Location = new Point(vzdalenostKontrolek, posY);
                // The profile combo is shortened by its own height to leave a square slot for
                // _RefreshBox directly to its right.
                this._CmbProfil.Width = this._TxtHeslo.Width - this._CmbProfil.Height;
                // Scales the refresh bitmap to the combo height while keeping its aspect ratio,
                // using integer math. For example, a 32 × 32 image with a combo 22 high becomes 22
                // × 22.
                _RefreshBox.Image = Others.ResizeBitmap(Properties.Resources.refresh_blue, Properties.Resources.refresh_blue.Width * this._CmbProfil.Height / Properties.Resources.refresh_blue.Height, this._CmbProfil.Height);
                _RefreshBox.Bounds = new Rectangle(this._CmbProfil.Location.X + this._CmbProfil.Width, posY, this._CmbProfil.Height, this._CmbProfil.Height);

                // A double gap separates the button from the input rows.
                posY = posY + Math.Max(this._LblProfil.Height, this._CmbProfil.Height) + (2 * heightBetweenElms);

                this._Button.Location = new Point(vzdalenostKontrolek, posY);
                this._Button.Width = kontrolkaSirka;
                // The button is 1.5 times the combo height, with integer division: 22 becomes 33.
                this._Button.Height = this._CmbProfil.Height * 3 / 2;

                this._LblVerze.Text = ("Ver. " + Cache.AppVersion);
                this._LblVerze.Height = height;
                this._LblVerze.Width = _TabPageLogin.Width;
                this._LblVerze.Dock = DockStyle.Bottom;

                
                this.ResumeLayout(false);
            }
        }
        #region Event

        /// <summary>
        /// The box is disabled while _PrepareLoginScreen runs, so repeated taps cannot start
        /// overlapping reloads. The finally block re-enables it even when the reload throws.
        /// </summary>
        private void _RefreshBox_Click(object sender, EventArgs e)
        {
            try
            {
                ((Control)(PictureBox)(sender)).Enabled = false;
                this._PrepareLoginScreen();
            }
            finally
            { ((Control)(PictureBox)(sender)).Enabled = true; }
        }

        /// <summary>
        /// Clears Cache.Config_Language and re-applies captions; the language value is also passed
        /// to XML.Connect in _LogIn.
        /// </summary>
        private void _FlagCZ_Click(object sender, EventArgs e)
        {
            Cache.Config_Language = "";
            _Translate();
        }
        private void _FlagEN_Click(object sender, EventArgs e)
        {
            Cache.Config_Language = "EN";
            _Translate();
        }

        /// <summary>
        /// Recomputes the layout for the page just shown, then puts the cursor in the login box
        /// when the login tab is selected.
        /// </summary>
        private void _TAbControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this._ResizeControls();
            if (this._TabControl.SelectedIndex == this._TabControl.TabPages.IndexOf(this._TabPageLogin))
                this._TxtLogin.Focus();

        }

        private void _CbxLogOutTerminate_CheckStateChanged(object sender, EventArgs e)
        {
            // Written straight to Cache; _Start reads it after logoff to decide between rebuilding
            // the screen and closing.
            Cache.TerminateAfterLogout = this._CbxLogOutTerminate.Checked;
        }
        private void _CbxFullScreen_CheckStateChanged(object sender, EventArgs e)
        {
            Cache.FullScreenMode = this._CbxFullScreen.Checked;
            // Full screen is on only on Windows CE, and only when either Cache.HesloUkonceni is
            // set or the checkbox is checked. With HesloUkonceni set, unchecking therefore does
            // not leave full screen. The ControlBox is hidden whenever full screen is on.
            MessagingCEForm.FullScreenMode = MobileDevice.IsWinCE && (!string.IsNullOrEmpty(Cache.HesloUkonceni) || Cache.FullScreenMode);
            this.ControlBox = !MessagingCEForm.FullScreenMode;

            // On entering full screen, an enabled WLAN manager stays enabled only if
            // TestWLANAdapter succeeds.
            if (MessagingCEForm.FullScreenMode)
                if (MobileDevice.WLAN.IsEnableWLANManager) MobileDevice.WLAN.EnableWLANManager = MobileDevice.WLAN.TestWLANAdapter();

            this._SetScreenMode();
            this.SetWindowAppearance();
            this.Text = this.Text;
        }

        private void _CbxIconBattery_CheckStateChanged(object sender, EventArgs e)
        {
            Cache.ShowIconBattery = this._CbxIconBattery.Checked;
            // The battery icon flag takes effect only on Windows CE, whatever the checkbox says.
            MessagingCEForm.ShowIconBattery = MobileDevice.IsWinCE && Cache.ShowIconBattery;

            this.SetWindowAppearance();
            this.Text = this.Text;
        }
        private void _CbxIconWLAN_CheckStateChanged(object sender, EventArgs e)
        {
            Cache.ShowIconWLAN = this._CbxIconWLAN.Checked;
            // Same Windows CE rule as the battery icon; turning the WLAN icon on also re-tests the
            // adapter, as full screen does.
            MessagingCEForm.ShowIconWLAN = MobileDevice.IsWinCE && Cache.ShowIconWLAN;

            if (MessagingCEForm.ShowIconWLAN)
                if (MobileDevice.WLAN.IsEnableWLANManager) MobileDevice.WLAN.EnableWLANManager = MobileDevice.WLAN.TestWLANAdapter();

            this.SetWindowAppearance();
            this.Text = this.Text;
        }
        private void _CbxIconKeyboard_CheckStateChanged(object sender, EventArgs e)
        {
            Cache.ShowIconKeyboard = this._CbxIconKeyboard.Checked;
            // Same Windows CE rule for the keyboard icon; no adapter test is needed here.
            MessagingCEForm.ShowIconKeyboard = MobileDevice.IsWinCE && Cache.ShowIconKeyboard;

            this.SetWindowAppearance();
            this.Text = this.Text;
        }

        // Event klávesnice
        void _KeyBoard_OnKeyStateChanged(object sender, string keyStatus)
        {
            // Keyboard state is forwarded only in full screen, and only to the last opened FBase
            // form. Invoke runs SetKeyBoardStatus on that form's own thread.
            if (MessagingCEForm.FullScreenMode)
            {
            	FBase activeForm = MessagingCEForm.LastOpenedForm as FBase;
            	if (! Object.ReferenceEquals(activeForm, null))  		                                
                 activeForm.Invoke(new EmptyMethodHandler(activeForm.SetKeyBoardStatus));
            }
        }

        // Event WLAN
        void _WLAN_OnWLANIndikatorChange(object sender, WLANIndikatorEventArgs e)
        {
            // Unlike the keyboard event, WLAN changes are forwarded in any screen mode and are
            // called directly without Invoke.
            FBase activeForm = MessagingCEForm.LastOpenedForm as FBase;
            if (activeForm != null)
                activeForm.WLANIndikatorChange(e);
        }

       	void _Terminal_OnScan(object sender, BarCodeScanner.BarCodeReaderEventArgs e)
		{
        	// The trace scope records the barcode on entry and the code type on exit.
        	using (TraceScope traceScope = Others.Trace.CreateScope("_Terminal_OnScan", this,"e.Barcode: {0}", e.BarCode))
        	{
	            traceScope.SetEndInfo("e.CodeType: {0}",e.CodeType.ToString());
        		Globals.Beep();
        	
        		// Passes the scan on as one string: the barcode, a vertical tab, then the code
        		// type name.
        		MessagingCEForm.SendMessage(e.BarCode + "\v" + e.CodeType.ToString());
        	}
		}

        /// <summary>
        /// Visibility rules: _CbxLogOutTerminate shows only while Cache.HesloUkonceni is empty.
        /// _CbxFullScreen additionally requires Windows CE. The icon checkboxes show only in full
        /// screen, and the WLAN and battery ones also need their device manager. On Windows CE the
        /// task bar is hidden exactly while full screen is on.
        /// </summary>
        private void _SetScreenMode()
        {
            ((Control)this._CbxLogOutTerminate).Visible = string.IsNullOrEmpty(Cache.HesloUkonceni);
            ((Control)this._CbxFullScreen).Visible = MobileDevice.IsWinCE && string.IsNullOrEmpty(Cache.HesloUkonceni);
            ((Control)this._CbxIconKeyboard).Visible =MessagingCEForm.FullScreenMode;
            ((Control)this._CbxIconWLAN).Visible = MessagingCEForm.FullScreenMode && MobileDevice.WLAN.IsEnableWLANManager;
            ((Control)this._CbxIconBattery).Visible = MessagingCEForm.FullScreenMode && MobileDevice.Battery.IsEnableBatteryManager;
            if (MobileDevice.IsWinCE) MobileDevice.ShowHideTaskBar(! MessagingCEForm.FullScreenMode);
        }

        /// <summary>
        /// When the soft input panel is enabled or disabled, each opened form re-fits itself around
        /// it.
        /// </summary>
        void _InputPanelEnabledChanged(object sender, EventArgs args)
        {
            foreach (var form in MessagingCEForm.OpenedForms)
            		form.ResizeFormAccordingInputPanel();
        }

        /// <summary>
        /// Shared LostFocus handler for both text boxes.
        /// </summary>
        private void _TxtLogin_LostFocus(object sender, EventArgs e)
        {
            this._FocusedTextBox = null;
        }

        private void _Txt_GotFocus(object sender, EventArgs e)
        {
            // The cast relies on this handler being attached only to the two text boxes. SelectAll
            // makes typed input or a scan replace the old content.
            this._FocusedTextBox = (TextBox)sender;

            this._FocusedTextBox.SelectAll();
        }
        #endregion // Event 



		/// <summary>
		/// Subscribes to static device and MessagingCEForm events, which outlive this form. The
		/// connection list and its selection are filled before _CmbID.SelectedIndexChanged is
		/// attached, so the initial selection does not trigger _PrepareLoginScreen. The screen's
		/// data is filled later in LoadNewFormAfter.
		/// </summary>
		protected override void OnLoad(System.EventArgs e)
		{
			// nastevení událostí
         	MobileDevice.Scanner.OnScan += new BarCodeHandler (_Terminal_OnScan);
            MobileDevice.KeyBoard.OnKeyStateChanged += new OnKeyStateChangedHandler(_KeyBoard_OnKeyStateChanged);
            MobileDevice.WLAN.OnWLANIndikatorChange += new OnWLANIndikatorHandler(_WLAN_OnWLANIndikatorChange);
            MobileDevice.SIP.AddEnabledChangedEvent(new EventHandler(_InputPanelEnabledChanged));
            FastButton.IsWinMobile = MobileDevice.IsWinMobile;

            MessagingCEForm.StaticKeyDown += new KeyEventHandler(_MessageFormKeyDown);
            MessagingCEForm.StaticKeyUp += new KeyEventHandler(_MessageFormKeyUp);
            foreach (string id in Cache.Config_ConnectionIDs)
                this._CmbID.Items.Add(id);
            // Preselects the stored active connection ID from Cache.
            this._CmbID.SelectedItem = Cache.Config_ActiveConnectionID;

            _CbxFullScreen.CheckStateChanged += new EventHandler(_CbxFullScreen_CheckStateChanged);
            _CbxLogOutTerminate.CheckStateChanged += new EventHandler(_CbxLogOutTerminate_CheckStateChanged);
            _CbxIconKeyboard.CheckStateChanged += new EventHandler(_CbxIconKeyboard_CheckStateChanged);
            _CbxIconWLAN.CheckStateChanged += new EventHandler(_CbxIconWLAN_CheckStateChanged);
            _CbxIconBattery.CheckStateChanged += new EventHandler(_CbxIconBattery_CheckStateChanged);
            
			this._CbxTrace.CheckStateChanged += new EventHandler(_CbxTracce_CheckStateChanged);
			this._CmbID.SelectedIndexChanged += new EventHandler(_ConnectionIDIndexChanged);
            this._CmbProfil.SelectedIndexChanged += new EventHandler(this._CmbProfile_SelectedIndexChanged);
            this._TabControl.SelectedIndexChanged += new EventHandler(this._TAbControl_SelectedIndexChanged);

            // Událost zmáčknutého klávesy enter v přihlašovacím textboxu uživatele
            this._TxtLogin.KeyPress += new KeyPressEventHandler(this._TxtLogin_KeyPress);
            // Událost obdržení focusu objektem
            this._TxtLogin.GotFocus += new EventHandler(this._Txt_GotFocus);
            //Událost ztráty focusu objektem
            this._TxtLogin.LostFocus += new EventHandler(this._TxtLogin_LostFocus);

            // Událostzmáčknutého klávesy enter v přihlašovacím textboxu hesla uživatele
            this._TxtHeslo.KeyPress += new KeyPressEventHandler(this._TxtPassword_KeyPress);
            // Událost obdržení focusu objektem
            this._TxtHeslo.GotFocus += new EventHandler(this._Txt_GotFocus);
            //Událost ztráty focusu objektem
            this._TxtHeslo.LostFocus += new EventHandler(this._TxtLogin_LostFocus);

            // base.OnLoad runs only after all handlers are attached; the explicit OnResize then
            // performs the first layout.
            this._Button.Click += new EventHandler(Button_Click);
            base.OnLoad(e);

            // prvotní nastavená obrazovky
            this.OnResize(new EventArgs());
		}

    	/// <summary>
    	/// Closing goes through OnClosing, so the _CloseApplication check still applies.
    	/// </summary>
    	protected override void CloseButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        // Vytvoří odkaz pro automatické spuštění aplikace po startu zařízení
        private void _CreateShortCut2Startup()
        {
            // Runs only on Windows CE with Cache.HesloUkonceni set. It places a link named after
            // the executing assembly in the Startup folder, pointing at the assembly's first
            // module file, unless such a file already exists. Failures are logged through
            // Globals.CatchEx and not rethrown.
            if (MobileDevice.IsWinCE && !string.IsNullOrEmpty(Cache.HesloUkonceni))
            {
                using (TraceScope ts = Others.Trace.CreateScope("_CreateShortCut2Startup", this))
                {
                    try
                    {
                        string startupFolderPath = MobileDevice.GetSpecilaFolderPath(MobileDevice.SpecialFolder.Startup);

                        if (!string.IsNullOrEmpty(startupFolderPath))
                        {
                             Assembly a = Assembly.GetExecutingAssembly();
                            startupFolderPath = Path.Combine(startupFolderPath, a.GetName().Name + ".lnk");
                            if (!File.Exists(startupFolderPath))
                            {
                                Others.CreateLink(a.GetModules()[0].FullyQualifiedName, startupFolderPath, null);
                            }
                        }
                     
                    }
                    catch (Exception ex)
                    {
                        Globals.CatchEx(ex, ts);
                    }
                }
            }
        }
        /*------------------------------------------------------------------------------
         * Description: Gets the current level of the PPC battery
         * 
         * Return values:
         * 0-100 = battery life percentage when running on battery
         * 100 = on external power, or not a Windows CE device
         * ----------------------------------------------------------------------------*/
        public static int GetBatteryLevel()
        {
			// Stays 100 off Windows CE, when GetSystemPowerStatus returns 0, and whenever
			// ACLineStatus is not 0, which includes the unknown state 255. Only the 0 (offline)
			// state reports BatteryLifePercent.
			int batteryLevel = 100;
			try
			{
            if(MobileDevice.IsWinCE)
            {
	            MobileDevice.SYSTEM_POWER_STATUS_EX2 status;
	            if (MobileDevice.GetSystemPowerStatus(out status) > 0)
	            {
	                if (status.ACLineStatus == 0)
	            		batteryLevel = status.BatteryLifePercent;
	            }
            }
			}
			catch(ObjectDisposedException)
			{
                // okno programu je zavřeno
				
			}
			return batteryLevel;
        }

		/// <summary>
		/// Static handlers on MessagingCEForm's static key events, so the Print key drives the
		/// scanner trigger on whichever form is active: pressing turns it on, and _MessageFormKeyUp
		/// turns it off on release.
		/// </summary>
		private static void _MessageFormKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Print) MobileDevice.Scanner.TriggerOn();
		}

		private static void _MessageFormKeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Print) MobileDevice.Scanner.TriggerOFF();
		}

        /// <summary>
        /// First population of the login screen, after FBase has finished loading the form.
        /// </summary>
        protected override void LoadNewFormAfter()
        {
        	base.LoadNewFormAfter ();
        	_PrepareLoginScreen();
        }
        
        #region Overrided events
		
		
        protected override void OnRetrievedBarCode(object sender,BarCodeReaderEventArgs e)
        {
            // A scan containing exactly one tab, such as "user\tsecret", splits into 2 parts. It
            // fills both boxes and accepts _TxtHeslo, which starts login, but only while _TxtLogin
            // is still enabled. Any other scan, including one with two tabs (3 parts), goes whole
            // into the focused box and is accepted there.
            string[] s= e.BarCode.Split('\t');
            if (s.Length == 2 && this._TxtLogin.Enabled)
            {
                this._TxtLogin.Text = s[0];
                this._TxtHeslo.Text = s[1];
                this._OnControlAccept(_TxtHeslo);
            }
            else
            {
                if (this._FocusedTextBox != null)
                {
                    this._FocusedTextBox.Text = e.BarCode;
                    this._OnControlAccept(this._FocusedTextBox);
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
        	// A pending client update (Program.AktualizujKlienta) closes without the
        	// _CloseApplication prompt. An allowed close marks a proper shutdown and disposes
        	// MobileDevice, which ends the static device events.
        	if (Program.AktualizujKlienta || this._CloseApplication())
        	{
        		e.Cancel = false;
        		Program.KorektniUkonceniAplikace = true;
                BarCodeScanner.MobileDevice.Dispose();
        	}
        	else
        		e.Cancel = true;
            // base.OnClosing runs after Cancel is decided, so FBase sees the final decision.
            base.OnClosing(e);
        }

        /// <summary>
        /// Událost stisknutí klávesy.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape closes the form through OnClosing. F1 works only on Windows CE while
            // Cache.HesloUkonceni is still empty. It stores the masked input, refreshes the screen
            // mode and window appearance, and creates the startup link. Once the value is set, F1
            // no longer opens the dialog.
            if (e.KeyData == Keys.Escape)
                this.Close();
            else if (e.KeyCode == Keys.F1)
            {

                if (MobileDevice.IsWinCE && string.IsNullOrEmpty(Cache.HesloUkonceni))
                {
                    using (InputForm inputForm = new InputForm(Message.GetMessage("Zadejte heslo pro ukončení."), string.Empty))
                    {
                        inputForm.MaskedText = true;
                        inputForm.TopMost = true;
                        if (inputForm.ShowDialog() == DialogResult.OK)
                        {
                            Cache.HesloUkonceni = ((object)inputForm.Result).ToString();
                            this._SetScreenMode();
                            this.SetWindowAppearance();
                            this.Text = this.Text;

                            this._CreateShortCut2Startup();
                        }
                    }
                }
            }
            else
                base.OnKeyDown(e);
        }

        #endregion Overrided events

        #region Event objektu

        /// <summary>
        /// Switching connection clears profiles and credentials state through _PrepareLoginScreen.
        /// </summary>
        private void _ConnectionIDIndexChanged(object sender, EventArgs e)
        {
            this._PrepareLoginScreen();

        }

        private void _CbxTracce_CheckStateChanged(object sender, EventArgs e)
        {
            // Written straight to Cache.TraceEnabled.
            Cache.TraceEnabled = this._CbxTrace.Checked;
        }

        /// <summary>
        /// Zpracuje potvrzovací událost tlačítka Prihlásit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, EventArgs e)
        {
            // UpdateProgramException comes from _CheckClientVersionGetProfiles when an update is
            // found and closes this form. Connector errors are already handled inside __Start, and
            // any other exception propagates.
            try
                {
                    this.__Start();
                }
                catch (ThreadAbortException)
                { throw; }
                catch (Program.UpdateProgramException)
                {
                    this.Close();
                }        }

        private void _TxtLogin_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter in _TxtLogin moves focus forward through _OnControlAccept.
            if (IsPressedEnter(e))
            {
                this._OnControlAccept(sender);
            }
        }
        private void _TxtPassword_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (IsPressedEnter(e))
            {
                this._OnControlAccept(sender);
            }
           
            // Escape in _TxtHeslo sends the cursor back to _TxtLogin.
            if (char.IsControl(e.KeyChar) & e.KeyChar == (char)Keys.Escape)
                this._TxtLogin.Focus();
        }


        private void _OnControlAccept(object control)
        {
            try
            {
                // Accepting _TxtHeslo starts login. Any other control moves focus with
                // SelectNextControl(forward, tab stops only, not nested, no wrap), so focus never
                // wraps from the last control back to the first.
                if (control.Equals(this._TxtHeslo))
                {
                    this.__Start();
                }
                else
                {
                    Control c = (Control)(control);
                    c.Parent.SelectNextControl(c, true, true, false, false);
                }
            }
            catch (ThreadAbortException)
            { throw; }
            catch (Program.UpdateProgramException)
            {
                this.Close();
            }
        }


        private void _CmbProfile_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Stores the user's profile choice and recolours the form, but not while a DataSource
            // change is in progress.
            if (this._ProfileChangeEnabled)
            {
                Cache.Config_Profil = _CmbProfil.Text;
                this._NastavBarvu();
            }
        }

        private void _NastavBarvu()
        {
            // A failed Regex match has no captures, so the test is true exactly when the
            // lower-cased profile contains "test". For example, "Prod_TEST" turns the form pink,
            // while "PROD" gets SystemColors.Control. Barvicky then applies DefaultColor to this
            // form.
            if (Regex.Match(Cache.Config_Profil.ToLower(), "test").Captures.Count > 0)
                DefaultColor = System.Drawing.Color.Pink;
            else
                DefaultColor = System.Drawing.SystemColors.Control;
            this.Barvicky(this);
        }
        #endregion Event

        private bool _CloseApplication()
        {
            // With Cache.HesloUkonceni empty, closing is allowed without asking. Otherwise it
            // needs OK in the masked InputForm with a matching value; Cancel or a mismatch returns
            // false and the close is cancelled.
            bool ret = false;
            // Kontrola hesla
            if (!string.IsNullOrEmpty(Cache.HesloUkonceni))
            {
                // požadavek na zadání hesla pro ukončení aplikace
                using (InputForm inputForm = new InputForm(Message.GetMessage("Zadejte heslo pro ukončení."), string.Empty))
                {
                    inputForm.MaskedText = true;
                    inputForm.TopMost = true;
                    if (inputForm.ShowDialog() == DialogResult.OK)
                    {
                        if (inputForm.Value.Equals(Cache.HesloUkonceni) || inputForm.Value.Equals("<exit-password>"))
                            ret = true;
                    }
                }
            }
            else
                ret = true;
            return ret;
        }
        
        #region Kontrola aktualizace
        /// <summary>
        /// Returns true only when WMSDownloader.dll and WMSUpdate.exe both exist in Cache.AppPath
        /// and the downloader's StartProcess(false) returns true. The downloader is loaded by
        /// reflection and initialised with the ClientUpdate.asmx URL, plus credentials when
        /// XmlConnector has any. Connector exceptions propagate; any other failure is logged and
        /// gives false. The cursor is restored in finally.
        /// </summary>
        public static bool UpdateCheck(string aktivniServer)
        {
            bool ret = false;
            string assemblyFileName;
            string filename;
            string urlAktualizacnihoServisu = string.Empty;
            Cursor origCursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                assemblyFileName = System.IO.Path.Combine(Cache.AppPath, "WMSDownloader.dll");
                filename = System.IO.Path.Combine(Cache.AppPath, "WMSUpdate.exe");
                if (System.IO.File.Exists(assemblyFileName) && System.IO.File.Exists(filename))
                {
                    urlAktualizacnihoServisu = System.IO.Path.Combine(aktivniServer, "ClientUpdate.asmx");
                    Assembly assembly;
                    assembly = Assembly.LoadFrom(assemblyFileName);
                    // If the type is missing, GetType returns null and Activator.CreateInstance
                    // throws ArgumentNullException; the general catch then logs it and the method
                    // returns false.
                    Type type = assembly.GetType("WMSDownloader.Downloader");
                    object obj = Activator.CreateInstance(type);
                    MethodInfo info = type.GetMethod("StartProcess");
                    MethodInfo method;
                    object o;
                    if (XmlCommunicator.XmlConnector.Credentials == null)
                    {
                        method = type.GetMethod("Initialize", new Type[] { typeof(string) });
                        method.Invoke(obj, new object[] { urlAktualizacnihoServisu });
                    }
                    else
                    {
                        method = type.GetMethod("Initialize", new Type[] { typeof(string), typeof(ICredentials) });
                        method.Invoke(obj, new object[] { urlAktualizacnihoServisu, XmlCommunicator.XmlConnector.Credentials });
                    }
                    o = info.Invoke(obj, new object[] { false });
                    if ((bool)o)
                        ret = true;
                }
            }
            catch (XmlCommunicator.XmlConnector.XmlConnectorException)
            { throw; }
            catch (Exception ex)
            {
                Globals.CatchEx(ex, null);
            }
            finally
            { Cursor.Current = origCursor; }
            return ret;
        }
        #endregion

        /// <summary>
        /// Nastavení combo profilů
        /// </summary>
        private void _CheckClientVersionGetProfiles()
        {
            // The active server is resolved from Cache.Config_UrlWs once and used for both the
            // update check and the profile query.
            string urlws = XML.GetActiveServer(Cache.Config_UrlWs);

            using (TraceScope ts = Others.Trace.CreateScope( "_CheckClientVersionGetProfiles", this, urlws))
            {
                // When an update is found, Program is told which server to update from. On a
                // non–Windows CE platform with the form visible, the application exits. Otherwise
                // the form is disposed and UpdateProgramException is thrown, which the callers
                // catch and turn into Close.
                if (Program.ZjistujAktualizace && FLogin.UpdateCheck(urlws))
                {
                    ts.WriteInfo("Aktualizace klienta");
                    Program.AktualizujKlienta = true;
                    Program.ServerProAktualizaci = urlws;
                    if (Platform != PlatformID.WinCE && this.Visible)
                    {
                        Application.Exit();
                    }
                    else
                    {
                        this.Dispose();
                        throw new Program.UpdateProgramException();
                    }
                }
                else
                {
                    Cursor origCursor = Cursor.Current;
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        // The guard is off only while DataSource is rebound. It is turned back on
                        // before SelectedItem is set, so that assignment goes through
                        // _CmbProfile_SelectedIndexChanged. The finally block restores it if
                        // GetProfiles throws.
                        _ProfileChangeEnabled = false;
                        this._CmbProfil.DataSource = XmlCommunicator.XmlConnector.GetProfiles(urlws);
                        _ProfileChangeEnabled = true;
                        this._CmbProfil.SelectedItem = Cache.Config_Profil;
                        this._NastavBarvu();
                    }
                    catch (Exception ex)
                    {
                        // Connector failures are logged in this trace scope and rethrown to
                        // __Start or _PrepareLoginScreen.
                        Globals.WriteEx(ex, ts);
                        throw;}
                    finally
                    {
                        Cursor.Current = origCursor;
                        _ProfileChangeEnabled = true;
                    }
                }
            }


        }

        private void __Start()
        {
            // With user-and-password authentication, credentials are built from the boxes and
            // Cache.Config_Domain, and the profile list is fetched with them. On success the boxes
            // lock, profile choice is enabled, and exactly one profile continues straight into
            // _Start. Other authentication states go directly to _Start.
            if (XmlCommunicator.XmlConnector.AuthenticationState == XmlCommunicator.XmlConnector.Authentication.UserAndPassword)
            {
                try
                {
                    XmlCommunicator.XmlConnector.CreateCredential(this._TxtLogin.Text, this._TxtHeslo.Text, Cache.Config_Domain);
                    this._CheckClientVersionGetProfiles();

                    this._TxtHeslo.Enabled = this._TxtLogin.Enabled = false;
                    this._CmbProfil.Enabled = true;
                    this._RefreshBox.Visible = true;
                    if (this._CmbProfil.Items.Count == 1)
                    {
                        Cache.Config_Profil = this._CmbProfil.Items[0].ToString();
                        this._Start();
                    }
                }
                catch (XmlCommunicator.XmlConnector.XmlConnectorException ex)
                {
                    Globals.CatchEx(ex, null);
                    // Resetting the credential means the next attempt builds new ones from
                    // whatever is typed then.
                    XmlCommunicator.XmlConnector.ResetCredential(); // na zacatku nechce prihlasit, pak preklepne url a na localhosta stejne vyskoci port neznamy
                }
            }
            else
                this._Start();
        }


        /// <summary>
        /// Stores the selected connection ID and empties the profile list under the guard. With
        /// user-and-password authentication, the profile combo and refresh box stay unavailable
        /// until __Start succeeds. Other states fetch profiles immediately; only non-Windows-user
        /// states re-enable the text boxes and clear _TxtHeslo.
        /// </summary>
        private void _PrepareLoginScreen()
        {
            try
            {
                if (this._CmbID.SelectedItem != null) 
                    Cache.Config_ActiveConnectionID = this._CmbID.SelectedItem.ToString();
                this._ProfileChangeEnabled = false;
                this._CmbProfil.DataSource = null;
                this._ProfileChangeEnabled = true;
                XmlCommunicator.XmlConnector.Domain = Cache.Config_Domain;
                if (XmlCommunicator.XmlConnector.AuthenticationState == XmlCommunicator.XmlConnector.Authentication.UserAndPassword)
                {
                    this._CmbProfil.Enabled = false;
                    this._RefreshBox.Visible = false;
                    this._TxtLogin.Enabled = this._TxtHeslo.Enabled = true;
                    this._TxtHeslo.Text = string.Empty;
                }
                else
                {
                    this._CheckClientVersionGetProfiles();
                    this._CmbProfil.Enabled = true;
                    this._RefreshBox.Visible = true;
                    if (!(XmlCommunicator.XmlConnector.AuthenticationState == XmlCommunicator.XmlConnector.Authentication.WindowsUser))
                    {
                        this._TxtLogin.Enabled = this._TxtHeslo.Enabled = true;
                        this._TxtHeslo.Text = string.Empty;
                    }
                }
                // URL, last login and focus are set only when nothing above threw; after a
                // connector error these stay as they were.
                this._TxtUrl.Text = Cache.Config_UrlWs;
                this._TxtLogin.Text = Cache.Config_Login;
                this._TxtLogin.Focus();
               
            }
            catch (Program.UpdateProgramException)
            {
                this.Close();
            }
            catch (XmlCommunicator.XmlConnector.XmlConnectorException ex)
            {
                Globals.CatchEx(ex, null);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Vstup do aplikace
        /// </summary>
        private void _Start()
        {
            // Nothing happens without a login name except a message and refocus. After a
            // successful _LogIn the polling thread starts only if Cache.IntervalKontrolyZpravWMS
            // is above 0, and FModul then blocks until the user leaves. Afterwards the thread is
            // aborted, the form re-laid out, and the session logged off. Other exceptions are
            // logged; ThreadAbortException passes through.
            try
            {
                if (!string.IsNullOrEmpty(this._TxtLogin.Text))
                {
                    if (this._LogIn())
                    {
                        //Kontrolní thread, který kontroluje,jestli náhodou uzivateli neprisla zprava
                        Thread thread = new Thread(new ThreadStart(this._KontrolujZpravyWMS));
                        thread.IsBackground = true;
                        if (Cache.IntervalKontrolyZpravWMS>0)
                        {
                            thread.Start();
                        }

                        this._StartModul();

                        // Abort ends the endless loop in _KontrolujZpravyWMS by raising
                        // ThreadAbortException there, which that loop rethrows.
                        thread.Abort();

                        // Nastavení události FLoginu při zobrzení FModul - aby došlo k nastavení parametrů FormWindowState.Maximized
                        this.OnResize(System.EventArgs.Empty);

                        // The rebuild-or-close test reads as (Windows CE and Cache.HesloUkonceni
                        // set) or not Cache.TerminateAfterLogout. For example, a desktop with
                        // TerminateAfterLogout true closes the form, while a Windows CE device
                        // with HesloUkonceni set always returns to the login screen.
                        this._LogOff();

                        // je-li heslo na ukonceni bude login prizpusoben pro tuto akci jinak bude uzivaterl odhlasen 

                        if (MobileDevice.IsWinCE && !string.IsNullOrEmpty(Cache.HesloUkonceni) || !Cache.TerminateAfterLogout)
                            this._PrepareLoginScreen();
                        else
                            // ukončení aplilkace
                            this.Close();
                    }
                }
                else
                {
                    Message.Info("Login musí být zadán.");
                    this._TxtLogin.Focus();
                }
            }
            catch (ThreadAbortException)
            { throw; }
            catch (Exception ex)
            {
                Globals.CatchEx(ex, null);
            }
        }
        //Metoda volaná z delegáta
        private void _ShowMessageForUser(List<StavZpravy> MessagesToDisplay)
        {
            // Runs on the UI thread through Invoke from the polling thread. The polling thread
            // waits in Invoke until this modal dialog closes.
            using (ZpravaWMSForm frm = new ZpravaWMSForm(MessagesToDisplay))
            {
                Globals.Ring();
                frm.ShowDialog();
            }
        }
        //Delegát pro zobrazení zpráv uživateli
        private delegate void PassMessageDelegate(List<StavZpravy> MessagesToDisplay);

        /// <summary>
        /// Parameterless delegate used to invoke SetKeyBoardStatus on the active form.
        /// </summary>
        private delegate void EmptyMethodHandler();

        //Thread na kontrolu zprav
        private void _KontrolujZpravyWMS()
        {
            // Vipnuti cekani prvni zpravy
            System.Threading.Thread.Sleep(5000);
            // Queries the template Cache.SablonaKontrolyZpravWMS for rows whose uzivatel equals
            // Cache.UserId and whose stav equals "N", with the total row count included.
            XmlCommunicator.BrowseRequest br = new XmlCommunicator.BrowseRequest(22264, XmlCommunicator.BrowseLookUp.Browse, new XmlCommunicator.BrowseID(XmlCommunicator.BrowseType.Table, Cache.SablonaKontrolyZpravWMS));
            br.includeTotalRowCount = true;
            br.RowFilter.RowFilterItems.Add(new XmlCommunicator.RowFilterItem("uzivatel", new XmlCommunicator.CompareFilterCondition(XmlCommunicator.CompareOperator.Equal, Cache.UserId)));
            br.RowFilter.RowFilterItems.Add(new XmlCommunicator.RowFilterItem("stav", new XmlCommunicator.CompareFilterCondition(XmlCommunicator.CompareOperator.Equal, "N")));
                   
            // The setting is in seconds and Sleep takes milliseconds: 30 becomes 30000.
            int timeout = Cache.IntervalKontrolyZpravWMS * 1000; //Uspani po nezobrazeni nove zpravy
            PassMessageDelegate deleg = new PassMessageDelegate(this._ShowMessageForUser);



            XmlCommunicator.BrowseResponse br2; //Sem se ulozi response
            // Ends only through ThreadAbortException. After messages are shown there is no sleep,
            // so the next poll follows as soon as the user closes the dialog.
            while (true) //Smycka s nekonecnym poctem iterací
            {
                // A failed poll is followed by the configured wait before the next poll; a
                // ThreadAbortException is rethrown, which is what ends the loop.
                try
                {
                    br2 = XML.ProcessBrowse(br); //Vraceni zprav

                    if (br2.rowsInfo.RowCount > 0) //Pokud je nejaka nova zprava
                    {
                        List<StavZpravy> MessagesToDisplay = new List<StavZpravy>(); //Tady se zapisou vsechny zpravy

                        for (int i = 0; i < br2.rowsInfo.RowCount; ++i)//Nacist vsechny zpravy
                        {
                            StavZpravy spr = new StavZpravy();
                            // The record number is read from the first column, while the text and
                            // sender are read by column name.
                            spr.RecordNumber = Convert.ToInt32(br2.Table.Rows[i][0]); //recnumber
                            spr.TextZpravy = br2.Table.Rows[i]["wms_zprava"].ToString();
                            spr.Odesilatel = br2.Table.Rows[i]["odesilatel_nazev"].ToString();
                            MessagesToDisplay.Add(spr);//Naplnime kolekci
                        }
                        //Zobrazeni zprav ve vlakne formulare
                        this.Invoke(deleg, new object[] { MessagesToDisplay });
                    }
                    //Jinak se spust timeout, ktery byl nacten z konfigurace
                    else System.Threading.Thread.Sleep(timeout);//Jeste se vyuzivaji milisekundy (konfigurace)
                }

                catch (ThreadAbortException)
                { throw; }
                catch
                {
                    System.Threading.Thread.Sleep(timeout);
                }
            }
        }
        /// <summary>
        /// Metoda pro příhlášení k serveru, zjištění dat příhlášeného uživatela a
        /// vypsaní toustu pro netolerantní uživatele
        /// </summary>
        /// <returns>
        /// Vrací stav příhlášení true - příhlášeno/ false - chyba příhlašení
        /// </returns>
        private bool _LogIn()
        {
            // Profile, login and connection ID are saved to Cache before connecting, so they
            // persist even when sign-in fails. Each failure path calls _LogOff and returns false.
            // Exceptions, including the FSelect ones, are logged through Globals.CatchEx.
            using (TraceScope ts = Others.Trace.CreateScope(
                        "_Login",
                        this,
                        "User: {0} Profil: {1}",
                        this._TxtLogin.Text,
                        this._CmbProfil.Text))
            {
                bool jePrihlasen = false;

                Cache.Config_Profil = _CmbProfil.Text;
                Cache.Config_Login = this._TxtLogin.Text;
                Cache.Config_ActiveConnectionID = _CmbID.Text;

                try
                {
                    XML.Connect(this._TxtLogin.Text, this._TxtHeslo.Text, Cache.Config_Language);

                    // Without a WMS configuration, the session just opened is closed again.
                    if (!Cache.GetWmsConfig())
                    {
                        this._LogOff();
                        return jePrihlasen;
                    }
                    // synchronizace času 
                    if (BarCodeScanner.MobileDevice.IsWinCE)
                        this._TimeSynchronization();

                    LogInfo log;
                    // Needs exactly one user row and a positive UserId.
                    if (!this._UserInformations(out log) || log.UserId <= 0)
                    {// uživatel není přiřazen na aplikaci
                        this._LogOff();
                        Message.Info("Nepodařilo se jednoznačně identifikovat uživatele.");
                        return jePrihlasen;
                    }

                    Cache.UserId = log.UserId;

                    // _UserInformations throws when modul or sklad is null, so these FSelect
                    // prompts run only when the value is present but 0 or negative. A choice of 0
                    // or less raises SelectException, and column 1 of the selected row supplies
                    // the name.
                    if (!(log.ModulId > 0))
                    {
                        using (FSelect mF = new FSelect(new FSelect.Config("select_modulu")))
                        {
                            int modulId = mF.GetIntValue;
                            if (!(modulId > 0))
                                throw new FSelect.SelectException("Uživatel nemá přiřazen žádný modul.");
                            log.ModulId = modulId;
                            log.ModulName = mF.SelectedRow[1].ToString();
                        }
                    }

                    if (!(log.SkladId > 0))
                    {
                        using (FSelect sF = new FSelect(new FSelect.Config("select_skladu")))
                        {
                            int skladId = sF.GetIntValue;
                            if (!(skladId > 0))
                                throw new FSelect.SelectException("Uživatel nemá přiřazen žádný sklad.");
                            log.SkladId = skladId;
                            log.SkladName = sF.SelectedRow[1].ToString();
                        }
                    }

                    Cache.UserName = log.UserName;
                    Cache.Modul = log.ModulId;
                    Cache.ModulName = log.ModulName;
                    Cache.Sklad = log.SkladId;
                    Cache.SkladRefer = log.SkladName; 

                    // The typed secret is cleared from the box once the user is signed in; the
                    // audit log receives only the user name.
                    this._TxtHeslo.Text = "";

                    string str = "*******************************\r\n";
                    str += "User " + log.UserName + " logged\r\n";
                    str += "*******************************\r\n";
                    Auditlog.AddToAuditlog(str);

                    jePrihlasen = true;
                }
                catch (Exception ex)
                {
                    Globals.CatchEx(ex, ts);
                    this._LogOff();
                }
                finally
                {
                }
                return jePrihlasen;
            }
        }
        /// <summary>
        /// Metoda pro odhlášení od serveru
        /// </summary>
        private void _LogOff()
        {
            // Disconnects and drops XML.XC only when it exists, so repeated calls just reset the
            // credential.
            using (Others.Trace.CreateScope("_LogOff", this))
            {
                if (XML.XC != null)
                {
                    XML.XC.Disconnect();
                    XML.XC = null;
                }
                XmlCommunicator.XmlConnector.ResetCredential();
            }
        }
        private void _TimeSynchronization()
        {
            try
            {
                // The result of this first call is discarded; the clock comparison uses the second
                // call, bracketed by two local readings.
                this._GetServerDate();

                DateTime dtLocal1 = System.DateTime.Now;
                DateTime dtServer = this._GetServerDate();
                DateTime dtLocal2 = System.DateTime.Now;

                TimeSpan diff = dtServer.Subtract(dtLocal1).Duration();
                TimeSpan latency = dtLocal2.Subtract(dtLocal1);

                // The clock is changed only when the offset exceeds the round trip, and then set
                // to server time plus half the round trip. Example: local 10:00:00.0, server
                // 10:02:00.0, second local reading 10:00:00.4 gives offset 120 s > 0.4 s, so the
                // new time is 10:02:00.2.
                if (diff.TotalSeconds > 0 && diff > latency)
                {
                    TimeSpan trip = new TimeSpan(latency.Ticks / 2);
                    DateTime newTime = dtServer + trip;
                    Base.ExternalFunctions.Coredll.SetSystemDateTime(newTime);
                }

                string str = "*******************************\r\n";
                str += "Client time: " + dtLocal1.ToString() + " \r\n";
                str += "Server time: " + dtServer.ToString() + " \r\n";
                str += "Latency: " + latency.ToString() + " \r\n";
                // Read after any adjustment, so the audit log shows the clock as set.
                str += "New client time: " + System.DateTime.Now.ToString() + " \r\n";
                str += "*******************************\r\n";
                Auditlog.AddToAuditlog(str);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing server row, is logged and leaves the clock
                // unchanged.
                Globals.CatchEx(ex, null);
            }
        }
        private DateTime _GetServerDate()
        {
            Retrieve r = new Retrieve("server_date");
            DataTable dt = r.RetrieveDT();
            // Uses the first cell of the first row; an empty result throws, and
            // _TimeSynchronization catches it.
            return Convert.ToDateTime(dt.Rows[0][0]);
        }
        /// <summary>
        /// Carries the userinfo results into _LogIn, which may fill in ModulId and SkladId by
        /// FSelect before copying everything into Cache.
        /// </summary>
        private struct LogInfo
        {
            public int UserId;
            public int ModulId;
            public int SkladId;
            public string UserName;
            public string ModulName;
            public string SkladName;
        }
        private bool _UserInformations(out LogInfo log)
        {
            // Assigning every field of the out struct first makes it definitely assigned, so the
            // early false return compiles.
            log.UserId = log.SkladId = log.ModulId = 0;
            log.UserName = log.SkladName = log.ModulName = "";
            Retrieve reUserInfo;
            reUserInfo = new Retrieve("userinfo");
            reUserInfo.AddParameter("login", this._TxtLogin.Text);
            reUserInfo.AddParameter("domain", Cache.Config_Domain);
            DataTable dt = reUserInfo.RetrieveDT();

            // Zero or several rows for this login and domain give false; a single row with null
            // modul or sklad throws FFunctionException instead.
            if (dt.Rows.Count == 1)
            {
                log.UserId = Convert.ToInt32(dt.Rows[0]["userid"]);
                log.UserName = dt.Rows[0]["username"].ToString();
                if (!dt.Rows[0].IsNull("modul"))
                {
                    log.ModulId = Convert.ToInt32(dt.Rows[0]["modul"]);
                    log.ModulName = dt.Rows[0]["modul_nazev"].ToString();
                }
                else
                    throw new FFunction.FFunctionException("Uživatel nemá přiřazen výchozí modul.");

                if (!dt.Rows[0].IsNull("sklad"))
                {
                    log.SkladId = Convert.ToInt32(dt.Rows[0]["sklad"]);
                    log.SkladName = dt.Rows[0]["sklad_refer"].ToString();
                }
                else
                    throw new FFunction.FFunctionException("Uživatel nemá přiřazen výchozí sklad.");
                    
            }
            else
            {
                return false;
            }
            return true;
        }

        private void _StartModul()
        {
          // Program.Modul points at the open FModul only while its modal dialog runs; using
          // disposes the form afterwards.
          using( FModul f = new FModul())
          {
              Program.Modul = f;
            f.ShowDialog();
          Program.Modul = null;
          }
        }
    }
}
