/*
 * The form takes a serial number and builds candidate masks by replacing each run of digits in it
 * with the same number of '#' characters, then offers them in a drop-down list. Enter in the list
 * and the OK button run the same check. The chosen text must hold exactly one run of '#', and the
 * pattern built from it must match the original serial number. Only then is the text stored in
 * Mask and the form closed. Storno closes through its Cancel dialog result without setting Mask,
 * and layout is redone on load and on every resize.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Text.RegularExpressions;
using System.Drawing;

namespace WMS
{
    /// <summary>
    /// Zobrazuje okno, na kterem může operátor potvrdit konkrétní podobu masky výrobního čísla.
    /// </summary>
    [System.ComponentModel.DesignerCategory("Code")]
    public class FMaskSelectVC : Base.FBase
    {
        /// <summary>
        /// obsahuje vybranou masku výrobního čísla
        /// </summary>
        public string Mask;
        Panel _Panel;
        ComboBox _ComboBox;
        Base.AdvancedLabel _Label;
        /// <summary>
        /// obsahuje jednotlivé varianty vypočtených výrobních čísel
        /// </summary>
        private ArrayList _MaskVariants = new ArrayList();
        Base.ControlPanel _ButtonPanel;
        Base.BaseButton _BtnStorno;
        protected Base.BaseButton BtnOK;
        private string _VyroniCislo;




        /// <summary>
        /// Inicializuje nový objekt.
        /// </summary>
        /// <param name="vyrobniCislo">Výrobní číslo, pro které se zobrazuje okno umožňující potvrzení konkrétní podoby masky.</param>
        public FMaskSelectVC(string vyrobniCislo)
            : base(true)
        {
            // The field is set before InitializeComponent because the label and window title are
            // built from it.
            _VyroniCislo = vyrobniCislo;
            InitializeComponent();
            // This has to come after InitializeComponent, because it binds the variants to
            // _ComboBox, which only exists from then on.
            _Rozkladani(_VyroniCislo);
        }


        #region Inicializace

        private void InitializeComponent()
        {
            this.SuspendLayout();

            _Panel = new Panel();
            this.Controls.Add(_Panel);
            _Panel.SuspendLayout();
            _Panel.Dock = DockStyle.Fill;

            _Panel.Controls.Add(_Label = new Base.AdvancedLabel());
            _Label.WordWrap = true;
            // pokud je to potreba, aplikuji se nastaveni scaling
            _Label.Font = Base.Others.ApplyFontScale(_Label.Font);
            _Label.TextAlignment = Base.LabelTextAlignment.TopCenter;
            _Label.Text = Base.Message.GetMessage("Výběr masky pro {0}", _VyroniCislo);

            _Panel.Controls.Add(_ComboBox = new ComboBox());
            _ComboBox.KeyDown += new KeyEventHandler(_ComboBox_KeyDown);
            _ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // pokud je to potreba, aplikuji se nastaveni scaling
            _ComboBox.Font = Base.Others.ApplyFontScale(_ComboBox.Font);

            _BtnStorno = new Base.BaseButton(Base.Message.GetMessage("Storno"));
            _BtnStorno.DialogResult = DialogResult.Cancel;

            BtnOK = new Base.BaseButton("OK");
            this.BtnOK.Click += new System.EventHandler(this._BtnOK_Click);

            _Panel.Controls.Add(_ButtonPanel = new Base.ControlPanel());
            _ButtonPanel.SuspendLayout();
            _ButtonPanel.Dock = DockStyle.Bottom;
            _ButtonPanel.AddControls(new Control[] { BtnOK, _BtnStorno });
            _ButtonPanel.ResumeLayout(false);

            _Panel.ResumeLayout();
            this.Text = _Label.Text;

            this.ResumeLayout(false);
        }

        /// <summary>
        /// Detekuje, zda uzivatel zmackl Enter. Pokud ano, testuje se platnost masky.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                this._CheckMask();
        }


        private void _BtnOK_Click(object sender, EventArgs e)
        {
            this._CheckMask();
        }

        #endregion


        #region Rozkladani vyrobniho cisla

        /// <summary>
        /// Na zaklade vyrobniho cisla vypocite jednotlive varianty masek
        /// </summary>
        /// <param name="vc">Vyrobni cislo</param>
        private void _Rozkladani(string vc)
        {
            string reg = "([0-9]+)";

            MatchCollection mc = Regex.Matches(vc, reg);

            // The loop walks the digit runs from last to first, so the first list entry masks the
            // rightmost number. A serial number with no digits leaves the list empty.
            for (int i = mc.Count - 1; i >= 0; i--)
            {
                // Example: "AB12-345" has runs "12" at index 2 and "345" at index 5. This gives
                // "AB12-###" first, then "AB##-345".
                string maska = vc.Substring(0, mc[i].Index) + "".PadRight(mc[i].Value.Length, '#') + vc.Substring(mc[i].Index + mc[i].Value.Length);
                _MaskVariants.Add(maska);
            }

            _ComboBox.DataSource = _MaskVariants;
        }

        private void _CheckMask()
        {
            if (string.IsNullOrEmpty(_ComboBox.Text))
            {
                Base.Message.Error("Není zadána maska.");
            }
            else
            {
                // The list can hold a mask with one '#' run per variant, but this rejects text
                // with zero runs or with two or more.
                MatchCollection m = Regex.Matches(_ComboBox.Text, "(#+)");
                // pokud zadana maska nema jednu mnozinu reprezentujici predstavu cisla, zobrazim chybu
                if (m.Count != 1)
                {
                    Base.Message.Error("Musí existovat právě jedna množina obsahující zástupný znak pro číslici #.");
                }
                else
                {
                    string prefix = "";
                    string cislice = "";
                    string sufix = "";

                    // Since there is exactly one run, the first and last '#' bound that run, and
                    // everything else splits into prefix and suffix.
                    int indexPrvnihoHasu = _ComboBox.Text.IndexOf('#');
                    int indexPoslednihoHasu = _ComboBox.Text.LastIndexOf('#');

                    if (indexPrvnihoHasu > 0)
                        prefix = _ComboBox.Text.Substring(0, indexPrvnihoHasu);
                    cislice = _ComboBox.Text.Substring(indexPrvnihoHasu, indexPoslednihoHasu - indexPrvnihoHasu + 1);
                    if (indexPoslednihoHasu < _ComboBox.Text.Length - 1)
                        sufix = _ComboBox.Text.Substring(indexPoslednihoHasu + 1);
                    // Example: "AB##-345" gives prefix "AB", digits "##" and suffix "-345", so the
                    // pattern is AB[0-9][0-9]-345, with the prefix and suffix escaped as literals.
                    string maska = Regex.Escape(prefix) + cislice.Replace("#", "[0-9]") + Regex.Escape(sufix);

                    // The pattern is not anchored, so it only has to match somewhere inside the
                    // serial number.
                    if (!Regex.IsMatch(_VyroniCislo, maska))
                    {
                        Base.Message.Error("Maska výrobního čísla není správně sestavena.");
                    }
                    else
                    {
                        this.Mask = _ComboBox.Text;
                        this.Close();
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Provadi pozicovani prvku pri nacteni okna (instalace na PDA).
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // This forces the first placement of the label and combo box once the window has
            // loaded.
            this.OnResize(new EventArgs());
        }

        /// <summary>
        /// Provadi pozicovani prvku pri pri zmene velikosti okna.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this._Resize();
        }


        private void _Resize()
        {
            // OnResize can fire before InitializeComponent has created the controls, and
            // _ButtonPanel is assigned after the label and combo box, so this guards all of them.
            if (_ButtonPanel != null)    // za behu konstruktoru
            {
                Graphics g = Base.Others.CreateGraphicsFromForm(this);
                int sirkaZnaku = 0;
                int vyskaZnaku = 0;
                int okrajovaMeze = 0;
                using (Label lb = new Label())
                {
                    // The margin is a quarter of the height of "0" in the scaled default label
                    // font. For example, a height of 13.2 rounds up to 14 and gives a margin of 3.
                    SizeF velikostTextu = g.MeasureString("0", Base.Others.ApplyFontScale(lb.Font));
                    sirkaZnaku = Convert.ToInt32(Math.Ceiling(velikostTextu.Width));
                    vyskaZnaku = Convert.ToInt32(Math.Ceiling(velikostTextu.Height));
                    okrajovaMeze = vyskaZnaku / 4;
                }
                this.SuspendLayout();

                _Label.Location = new Point(okrajovaMeze, okrajovaMeze);
                _Label.Width = _Panel.ClientSize.Width - 2 * okrajovaMeze;

                // The combo box is placed one margin below the label and given the same width.
                _ComboBox.Location = new Point(_Label.Location.X, _Label.Location.Y + _Label.Height + okrajovaMeze);
                _ComboBox.Width = _Label.Width;

                this.ResumeLayout();
            }
        }

        /// <summary>
        /// Messages passed to this form are ignored.
        /// </summary>
        public override void OnRetrieveMessage(string message)
        {
        }
    }
}
