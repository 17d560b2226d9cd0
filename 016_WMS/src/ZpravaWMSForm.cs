/*
 * Shows a list of messages one at a time, each with its sender and text, and lets the user confirm
 * or postpone each one. Either button stores the current message's record number in the matching
 * list and moves to the next message. After the last message the form closes. When closing, the
 * postponed numbers and the confirmed numbers are sent in separate XML function calls, each only
 * if its list is non-empty. StavZpravy carries the record number, text and sender of one message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Base;
using XmlCommunicator;

namespace WMS
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class ZpravaWMSForm : FBase
    {
        // Controls
        private ControlPanel _ButtonPanel;
        private TextBox _TextBox;
        private WmsButton _BtnOdlozit;
        private WmsButton _BtnPotvrdit;

        // Data
        private List<StavZpravy> _SeznamZprav;
        /// <summary>
        /// Index of the message on screen; it starts at -1 so the first advance shows index 0.
        /// </summary>
        private int _PoradiZpravy;
        /// <summary>
        /// Record number of the message on screen; the buttons read it.
        /// </summary>
        private int _AktualniZprava;
        private List<int> _Prectene;
        private List<int> _Potvrzene;

        /// <summary>
        /// With an empty input, the first advance finds -1 equal to Count - 1 and closes the form
        /// at once.
        /// </summary>
        public ZpravaWMSForm(IEnumerable<StavZpravy> WMSzpravy)
            : base(false)
        {
            this._Prectene = new List<int>();
            this._Potvrzene = new List<int>();

            // seznam, ktery urcuje co je nove a co uz bylo zobrazeno
            this._SeznamZprav = new List<StavZpravy>();
            this._SeznamZprav.AddRange(WMSzpravy);
            this._PoradiZpravy = -1;

            // Initialize everything :)
            this.InitializeComponent();

            this._ZobrazDalsiZpravu();
        }

        private void InitializeComponent()
        {
            this._ButtonPanel = new ControlPanel();
            this._ButtonPanel.SuspendLayout();
            this.SuspendLayout();

            // 
            // buttony
            // 
            this._BtnPotvrdit = new WmsButton("Potvrdit");
            this._BtnPotvrdit.Click += new EventHandler(this._BtnPotvrdit_Click);
            this._BtnOdlozit = new WmsButton("Odložit");
            this._BtnOdlozit.Click += new EventHandler(this._BtnOdlozit_Click);

            // 
            // ReadOnlyBox
            // 
            this._TextBox = new TextBox();
            this._TextBox.BackColor = Color.Black;
            this._TextBox.ForeColor = Color.FromArgb(0xAD, 0xFF, 0x2F);
            this._TextBox.Dock = DockStyle.Fill;
            this._TextBox.Multiline = true;
            this._TextBox.TabStop = false;
            this._TextBox.ReadOnly = true;
            this._TextBox.Font = new Font(_TextBox.Font.Name, (_TextBox.Font.Size * 1.2f), _TextBox.Font.Style);

            // 
            // _ButtonPanel
            // 
            this._ButtonPanel.Dock = DockStyle.Bottom;

            // 
            // ZpravaWMSForm
            // 
            this.Controls.Add(_TextBox);
            this.Controls.Add(_ButtonPanel);

            this._ButtonPanel.AddControls(new Control[] { _BtnOdlozit, _BtnPotvrdit });

            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ControlBox = false;

            this.ResumeLayout(false);
        }

        private void _BtnPotvrdit_Click(object sender, EventArgs e)
        {
            // A confirmed message is added only to the confirmed list, never also to the postponed
            // list.
            this._Potvrzene.Add(_AktualniZprava);
            this._ZobrazDalsiZpravu();
        }

        private void _BtnOdlozit_Click(object sender, EventArgs e)
        {
            this._Prectene.Add(_AktualniZprava);
            this._ZobrazDalsiZpravu();
        }

        // Odstrani posledni precteny/potvrzeny zaznam a zobrazi dalsi.
        private void _ZobrazDalsiZpravu()
        {
            // The form closes once the last index has been handled. For example, with 3 messages,
            // the click on the third finds index 2 equal to 2.
            if (this._PoradiZpravy == this._SeznamZprav.Count - 1)
            {
                this.Close();
                return;
            }

            this._PoradiZpravy++;
            this._AktualniZprava = this._SeznamZprav[this._PoradiZpravy].RecordNumber;

            StringBuilder txt = new StringBuilder();
            // A null sender, which the two-argument StavZpravy constructor leaves in place, is
            // formatted as empty text.
            txt.Append(String.Format("OD: {0}\r\n", this._SeznamZprav[this._PoradiZpravy].Odesilatel));
            txt.Append(this._SeznamZprav[this._PoradiZpravy].TextZpravy);

            this._TextBox.Text = txt.ToString();
            // The title shows the 1-based position, for example "WMS zpráva 2 / 3".
            this.Text = String.Format("WMS zpráva {0} / {1} ", this._PoradiZpravy + 1, this._SeznamZprav.Count);        
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                XMLRunArgs xmlArgs;
                XmlResult xmlResult;

                // The postponed and confirmed lists each go in their own call, with different
                // function numbers and the same folder.
                if (_Prectene.Count > 0)
                {
                    xmlArgs = new XMLRunArgs(22815, 22322);
                    xmlArgs.FolderID = 22264;
                    xmlArgs.SubjectID.AddRange(_Prectene);

                    bool report = XML.RunFunction(xmlArgs, out xmlResult);
                }

                if (_Potvrzene.Count > 0)
                {
                    xmlArgs = new XMLRunArgs(22816, 22322);
                    xmlArgs.FolderID = 22264;
                    xmlArgs.SubjectID.AddRange(_Potvrzene);

                    bool report = XML.RunFunction(xmlArgs, out xmlResult);
                }
            }
            catch (Exception ex)
            {
                // A failed send is reported, and the form still closes.
                Globals.CatchEx(ex);
            }
        }
    }
    
    public class StavZpravy
    {
        //uchovává informaci o id záznamu a o textu procedury
        private int _RecordNumber;
        private string _TextZpravy;
        private string _Odesilatel;

        public int RecordNumber
        {
            get { return this._RecordNumber; }
            set { this._RecordNumber = value; }
        }

        public string TextZpravy
        {
            get { return this._TextZpravy; }
            set { this._TextZpravy = value; }
        }

        public string Odesilatel
        {
            get { return this._Odesilatel; }
            set { this._Odesilatel = value; }
        }

        /// <summary>
        /// Only this constructor sets the sender to an empty string.
        /// </summary>
        public StavZpravy()
        {
            this._Odesilatel = String.Empty;
        }

        public StavZpravy(int record, string messageToDisplay)
        {
            this._RecordNumber = record;
            this._TextZpravy = messageToDisplay;
        }
    }
}
