/*
 * Shows a modal dialog that prints a label for one marked item, asking for a copy count, a
 * quantity and, optionally, whether to print the batch. Tisk builds the controls and then shows
 * the dialog. OK or Enter calls _TiskStitku, which reads the template and printer from the
 * function parameters. It then packs the item, quantity and batch flag into XML run arguments and
 * calls XML.RunFunction once per copy. Scanned barcodes fill the quantity box.
 */
namespace WMS
{
   using System;
   using System.Collections;
   using System.Diagnostics;
   using System.Drawing;
   using System.Windows.Forms;
   using Base;
   using Message = Base.Message;
   using BarCodeScanner;
   using Process = System.Diagnostics.Process;
   using Timer = System.Windows.Forms.Timer;
   using XmlCommunicator;

   internal class FTiskStitkuMT : FBase
   {
      private Label _LabelPocetK = null;
      private Label _LabelMnozstvi = null;
      private CheckBox _ChbTiskSarze = null;

      private TextBox _EditPocetK = null;
      private TextBox _EditMnozstvi = null;

      private WmsButton _BtnOK = null;
      private WmsButton _BtnStorno = null;

      /// <summary>
      /// Item identifier sent as the only entry of the document list passed to the print function.
      /// </summary>
      private int _OznPolozka;
      /// <summary>
      /// Supplies the default copy count, the label template and the printer name.
      /// </summary>
      private FunctionParams _Params;

      /// <summary>
      /// Decides whether the batch checkbox is shown at all, while _TiskSarzeChecked only sets its
      /// initial state.
      /// </summary>
      private bool _TiskSarze = false;
      private bool _TiskSarzeChecked = false;

      #region konstruktory

      /// <summary>
      /// Vytvori a inicializuje instanci <see cref="FTiskStitkuMT"/>.
      /// </summary>
      public FTiskStitkuMT(bool tiskSarze, bool tiskSarzeChecked, int oznPolozka, FunctionParams paramsFce) : base(true)
      {
         // The constructor only stores its arguments, so all control fields stay null until Tisk
         // calls InitializeComponent.
         _TiskSarzeChecked = tiskSarzeChecked;
         _TiskSarze = tiskSarze;
         _OznPolozka = oznPolozka;
         _Params = paramsFce;
      }

      #endregion konstruktory

      #region metody private

      /// <summary>
      /// Inicializuje komponenty formulare.
      /// </summary>
      /// <remarks>
      /// Metoda je volana z metody <see cref="Tisk"/>.
      /// </remarks>
      private void InitializeComponent()
      {
         AnchorStyles anchorStyles = AnchorStyles.Left |
                                     AnchorStyles.Right | AnchorStyles.Top;

         SuspendLayout();

         _LabelPocetK = new Label();
         _LabelPocetK.Font = Others.ApplyFontScale(_LabelPocetK.Font);
         _LabelPocetK.TextAlign = ContentAlignment.TopRight;
         _LabelPocetK.Text = Message.GetMessage("Počet kopií");

         _LabelMnozstvi = new Label();
         _LabelMnozstvi.Font = Others.ApplyFontScale(_LabelMnozstvi.Font);
         _LabelMnozstvi.TextAlign = ContentAlignment.TopRight;
         _LabelMnozstvi.Text = Message.GetMessage("Množství");

         _EditPocetK = new TextBox();
         _EditPocetK.Font = Others.ApplyFontScale(_EditPocetK.Font);
         _EditPocetK.Text = Convert.ToString(_Params.GetInt32Value("pocet_kopii_wms_polozka", 1));
         _EditPocetK.Anchor = anchorStyles;

         _EditMnozstvi = new TextBox();
         _EditMnozstvi.Font = Others.ApplyFontScale(_EditMnozstvi.Font);
         _EditMnozstvi.Anchor = anchorStyles;

         _ChbTiskSarze = new CheckBox();
         _ChbTiskSarze.Font = Others.ApplyFontScale(_ChbTiskSarze.Font);
         _ChbTiskSarze.Text = Message.GetMessage("Tisk šarže");
         _ChbTiskSarze.Visible = _TiskSarze;
         _ChbTiskSarze.Checked = _TiskSarzeChecked;
         _ChbTiskSarze.Anchor = anchorStyles;

         _BtnOK = new WmsButton(Message.GetMessage("OK"));
         _BtnOK.Click += new EventHandler(_BtnOK_Click);

         _BtnStorno = new WmsButton(Message.GetMessage("Storno"));
         _BtnStorno.Click += new EventHandler(_BtnStorno_Click);


         ControlPanel panel = new ControlPanel();
         panel.SuspendLayout();
         Controls.Add(panel);
         panel.AddControl(_BtnOK);
         panel.AddControl(_BtnStorno);
         panel.ResumeLayout(false);

         Controls.Add(_LabelPocetK);
         Controls.Add(_LabelMnozstvi);
         Controls.Add(_EditPocetK);
         Controls.Add(_EditMnozstvi);
         Controls.Add(_ChbTiskSarze);

         Name = "FTiskStitkuMT";
         Text = Message.GetMessage("Tisk štítku");

         _ResizeControls();

         ResumeLayout(false);

         _EditMnozstvi.Focus();
      }

      /// <summary>
      /// Upravi velikosti komponent dle velikosti formu.
      /// </summary>
      private void _ResizeControls()
      {
         // OnResize can run before InitializeComponent has created the controls, so layout is
         // skipped while any of them is null.
         if ((_LabelPocetK != null) && (_LabelMnozstvi != null) &&
             (_ChbTiskSarze != null) &&
             (_EditPocetK != null) && (_EditMnozstvi != null))
         {
            SuspendLayout();

            Graphics g = Base.Others.CreateGraphicsFromForm(this);
            SizeF sizeSign = g.MeasureString("0", _LabelPocetK.Font);

            // Margins come from the size of one digit. For a digit 8 px wide and a client width of
            // 240, labelWidth is 8 and controlWidth is 160 - 8 = 152. That gives controlPositionX
            // = 8 + 152 + 4 = 164 and controlSizeWidth = 240 - 164 - 16 = 60.
            Int32 labelAndControlMarginX = Convert.ToInt32(Math.Ceiling(sizeSign.Width));
            Int32 labelAndControlMarginY = Convert.ToInt32(Math.Ceiling(sizeSign.Height)) / 2;

            Int32 labelWidth = labelAndControlMarginX;
            Int32 controlWidth = ((2 * ClientRectangle.Size.Width) / 3) - labelWidth;
            Int32 controlHeigth = Convert.ToInt32(Math.Ceiling(sizeSign.Height));

            Int32 controlPositionX = labelWidth +
                                     controlWidth +
                                     (labelAndControlMarginX / 2);

            Int32 controlSizeWidth = ClientRectangle.Size.Width -
                                     controlPositionX -
                                     (2 * labelAndControlMarginX);

            Size labelAndControlSize = new Size(controlWidth, controlHeigth);


            // The first row starts one text height plus 10 pixels below the top of the client
            // area.
            Int32 top = controlHeigth + 10;

            _LabelPocetK.Location =
               new Point(labelWidth, top);
            _LabelPocetK.Size = labelAndControlSize;

            _EditPocetK.Location =
               new Point(controlPositionX, top);
            _EditPocetK.Width = controlSizeWidth;

            top += Math.Max(_LabelPocetK.Height, _EditPocetK.Height) +
                   labelAndControlMarginY;


            _LabelMnozstvi.Location =
               new Point(labelWidth, top);
            _LabelMnozstvi.Size = labelAndControlSize;

            _EditMnozstvi.Location =
               new Point(controlPositionX, top);
            _EditMnozstvi.Width = controlSizeWidth;

            top += Math.Max(_LabelMnozstvi.Height, _EditMnozstvi.Height) +
                   labelAndControlMarginY;



            _ChbTiskSarze.Location =
              new Point(labelWidth, top);
            // The checkbox has no label beside it, so it spans both the label column and the edit
            // column.
            _ChbTiskSarze.Width = controlSizeWidth + controlWidth;
            _ChbTiskSarze.Height = controlHeigth;

            ResumeLayout(false);
         }
      }

      /// <summary>
      /// Obsluha udalosti kliknuti na tlacitko (<see cref="_BtnOK"/>).
      /// </summary>
      /// <param name="sender">Odesilatel udalosti.</param>
      /// <param name="e">Argumenty udalosti.</param>
      private void _BtnOK_Click(object sender, EventArgs e)
      {
         _TiskStitku();
      }

      /// <summary>
      /// Obsluha udalosti kliknuti na tlacitko (<see cref="_BtnStorno"/>).
      /// </summary>
      /// <param name="sender">Odesilatel udalosti.</param>
      /// <param name="e">Argumenty udalosti.</param>
      private void _BtnStorno_Click(object sender, EventArgs e)
      {
         // Setting DialogResult closes the modal dialog, and Tisk then returns false.
         DialogResult = DialogResult.Cancel;
      }

      private bool _TiskStitku()
      {
         bool tisk = false;
         //Vsechny argumenty pro spusteni funkce
         //uklada do prazdne datove tabulky
         try
         {
            
            DataRecord sablona = _Params.GetRelationValue("sablona_wms_polozka");
            string tiskarna = _Params.GetStringValue("tiskarna_wms_polozka", string.Empty);
            // The copy count is parsed before the template is checked. Empty or non-numeric text
            // therefore throws and ends in the catch block even when no template is configured.
            int pocetKopii = Convert.ToInt32(_EditPocetK.Text);

            // A template subject of zero or less means no template is configured, so nothing is
            // sent and the method returns false.
            if (sablona.Subjekt > 0)
            {

               XMLRunArgs args = new XMLRunArgs(22874, 22264);
               args.Parametry.Add("trida", 22265);
               args.Parametry.Add("sablona", sablona.Subjekt);
               args.Parametry.Add("tiskarna", tiskarna);
               // Each call asks for one copy, because the copy count is realised by the loop
               // below.
               args.Parametry.Add("pocet_kopie", 1);
               args.Parametry.Add("sklad", Cache.Sklad);

               UserDataDocuments dataDokument = new UserDataDocuments();

               ArrayList oznacenePolozky = new ArrayList();
               oznacenePolozky.Add(_OznPolozka);

               dataDokument.Add(oznacenePolozky);
               args.UserData.Add(dataDokument);

               UserDataArguments dataArgumenty = new UserDataArguments();

               // The quantity must parse as a decimal, otherwise the exception skips every print
               // call.
               dataArgumenty.AddArguments("mnozstvi", Convert.ToDecimal(_EditMnozstvi.Text));
               if (_ChbTiskSarze.Checked)
                  dataArgumenty.AddArguments("tisk_sarze", "A");
               else
                  dataArgumenty.AddArguments("tisk_sarze", "N");

               args.UserData.Add(dataArgumenty);

               XmlResult xRes;

               // The returned flag reflects only the last call. A copy count of 0 or less makes no
               // call and leaves the result false.
               for (int i = 1; i <= pocetKopii; i++)
                  tisk = XML.RunFunction(args, out xRes);
            }
            else
               Message.Error("V konfiguraci funkce není definována šablona pro tisk štítků.");
         }
         catch (Exception ex)
         {
            // Parsing and print errors are handed to Globals.CatchEx, and the method returns false
            // unless a print call had already returned true.
            Globals.CatchEx(ex, null);
         }
         return tisk;
      }

      #endregion metody private

      #region metody protected

      /// <summary>
      /// Obsluha udalosti zmeny velikosti formulare.
      /// </summary>
      /// <param name="e">Argumenty udalosti.</param>
      protected override void OnResize(System.EventArgs e)
      {
         base.OnResize(e);
         _ResizeControls();
      }

      /// <summary>
      /// Obsluha udalosti stisku klavesnice pro celý formulář.
      /// </summary>
      /// <param name="e">Argumenty udalosti.</param>
      protected override void OnKeyDown(KeyEventArgs e)
      {
         // je stisknuta klavesa Return (Enter)
         if (e.KeyCode == Keys.Return)
         {
            // Enter prints exactly as OK does and is marked handled so the base form does not
            // process it again.
            _TiskStitku();
            e.Handled = true;
         }
         else
            base.OnKeyDown(e);
      }

      #endregion metody protected

      #region metody overridden from FBase

      protected override void LoadNewFormAfter()
      {
         base.LoadNewFormAfter();
         // Focus goes to the quantity box, the field a scanner or the user fills first.
         _EditMnozstvi.Focus();
      }


      protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
      {
         // A scanned barcode replaces the whole quantity text rather than appending to it.
         _EditMnozstvi.Text = e.BarCode;
      }

      public bool Tisk()
      {
         // Callers must use Tisk rather than ShowDialog directly, because the controls are only
         // created here.
         InitializeComponent();
         // Any result other than Cancel counts as success, including a dialog closed by other
         // means.
         if (ShowDialog() == DialogResult.Cancel)
         {
            return false;
         } 
         else
         {
            return true;
         }
      }

      #endregion metody overridden from FBase
   }
}
