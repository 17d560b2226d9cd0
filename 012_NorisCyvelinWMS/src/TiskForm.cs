/*
 * Print dialog that asks for a printer and a copy count, prefilled from the caller, and prints the
 * given records with one template through WmsGlobals.TiskDokladu. A scanned code fills one of the
 * two fields, OK validates and prints, and every body event reports "ok" or "ko" under "result".
 * Tisk prints without any user input when the constructor values already suffice.
 */
using System;
using Swift;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Tiskový dialog pro WMS terminály s možností zadání tiskárny a počtu kopií
	/// </summary>
	[Serializable]
	public class TiskForm : WmsForm
    {
        private int _trida = 0;
		private string _tiskarna = "";
		private string _jazyk = "";
		private int _cisloSablony;
		private string _transformace = "";
        private int _pocetKopii;
		private bool _warning;
        private bool _hromadnyTisk;
        /// <summary>
        /// Records to print, handed unchanged to every print call along with the class,
        /// transformation and language.
        /// </summary>
        private Int32Array _records;

        public TiskForm(int sklad, int uzivatel, string flowKey, int trida, string transformace, int sablona, string tiskarna, string jazyk, int pocetKopii, Int32Array records, bool warning, bool hromadnyTisk) : base(sklad, uzivatel)
        {
			MakePanels(false);
			this.FlowKey = flowKey;
			this._records = records;
			this._trida = trida;
			this._transformace = transformace;
			_cisloSablony = sablona;
			base.Sklad = sklad;
			_tiskarna = tiskarna;
			_jazyk = jazyk;
			_pocetKopii = pocetKopii;
			_warning = warning;
            _hromadnyTisk = hromadnyTisk;
			TriggerCodeScanned = true;

			Title = Message.GetMessage("GatWMS022700");

			string tiskovaSablonaNazev = SqlSelect.GetName(sablona, 20);
			Label popisek = new Label(Message.GetMessage("GatWMS023250", tiskovaSablonaNazev));
			popisek.Bold = true;
			Body.AddChildControl(popisek);
			Body.AddChildControl(new Label(""));

			Inputs fields = new Inputs();
			Input inputPrinter = new Input("tiskarna", Message.GetMessage("GatWMS023241"));
			inputPrinter.Text = tiskarna;
			fields.AddChildControl(inputPrinter);

			Input inputCopyCount = new Input("pocet_kopii", Message.GetMessage("GatWMS022647"));
			inputCopyCount.Type = InputType.Integer;
			// A preset count of zero or less leaves the field empty for entry.
			if (pocetKopii > 0)
			{
				inputCopyCount.Text = pocetKopii.ToString();
				inputCopyCount.ClearButton = true;
			}
			fields.AddChildControl(inputCopyCount);

			Body.AddChildControl(fields);

			Buttons buttons = new Buttons();
			Button buttonOK = new Button("BUT_ok", Message.GetMessage("GatWMS023036"));
			buttons.AddChildControl(buttonOK);
			Button buttonCancel = new Button("BUT_cancel", Message.GetMessage("GatWMS023118"));
			buttons.AddChildControl(buttonCancel);
			Tail.InsertChildControl(buttons);

			// Focus starts on the printer field when no printer is preset, otherwise on the copy
			// count.
			FocusedObject = (string.IsNullOrWhiteSpace(tiskarna)) ? (Control)inputPrinter : (Control)inputCopyCount;
        }

		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, System.Collections.Generic.Dictionary<string, Control> dic, Noris.Srv.Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
			// Stays "ko" unless OK runs; "result" is added for every event, including scans and
			// cancel.
			string ok = "ko";
			switch (udalost)
			{
				case SwiftEvent.code_scanned:
					string codeValue = inputParams.GetItemString(0, "code_value");
					int tmpCopyCount = 0;
					try {
						tmpCopyCount = Convert.ToInt32(codeValue);
					}
					catch (System.FormatException) { }
					catch (System.OverflowException) { }
					// A scanned whole number from 1 to 9 becomes the copy count; anything else,
					// e.g. "12", "0" or text, becomes the printer name.
					if (tmpCopyCount > 0 && tmpCopyCount < 10)
					{
						dic["pocet_kopii"].Text = codeValue;
					}
					else
					{
						dic["tiskarna"].Text = codeValue;
					}
					break;
				case SwiftEvent.button_clicked:
					switch (objectId)
					{
						case "BUT_ok":
							_tiskarna = dic["tiskarna"].Text;
							// A non-numeric or too large copy count reports an error.
							try {
								_pocetKopii = Convert.ToInt32(dic["pocet_kopii"].Text);
							}
							catch (System.FormatException)
							{
								Message.Error("GatWMS022648");
							}
							catch (System.OverflowException)
							{
								Message.Error("GatWMS022648");
							}
							// A zero or negative copy count is reported with the same message as
							// unreadable input.
							if (_pocetKopii <= 0) Message.Error("GatWMS022648");
							if (string.IsNullOrWhiteSpace(_tiskarna))
							{
								Message.Error("GatWMS022986");
							}
							else
							{
								// Printing happens only with a non-blank printer name, using the
								// fields read just above.
								_Tisk(_records, _trida, _transformace, _cisloSablony, _pocetKopii, Sklad, _tiskarna, _jazyk, _warning, _hromadnyTisk);
							}
							ok = "ok";
							closed = true;
							break;
						case "BUT_cancel":
							closed = true;
							break;
						default:
							base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
							break;
					}
					break;
				default:
					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
					break;
			}
			outputParams.Add("result", ok);
        }
		/// <summary>
		/// Provede tisk formuláře, vrací true/false podle toho, zda byl tisk proveden
		/// </summary>
		public bool Tisk()
		{
			// Checks the constructor values: returns false when copies are not positive or the
			// printer is blank. A print exception is turned into two warnings and false instead of
			// propagating.
			bool result = false;
			if ((_pocetKopii > 0) && (!string.IsNullOrWhiteSpace(_tiskarna)))
			{
				try
				{
					_Tisk(_records, _trida, _transformace, _cisloSablony, _pocetKopii, Sklad, _tiskarna, _jazyk, _warning, _hromadnyTisk);
					result = true;
				}
				catch (Exception ex)
				{
					Message.Warning("GatWMS023251");
					Message.Warning(Message.BuildExceptionString(ex));
				}
			}
			return result;
		}

		private void _Tisk(Int32Array doklady, int trida, string transformace, int sablona, int pocetKopii, int sklad, string tiskarna, string jazyk, bool warning, bool hromadnyTisk)
		{
            // The template, printer, copy count, language, store, transformation and bulk flag all
            // go to the shared print routine.
            WmsGlobals.TiskDokladu(Caller.Cowley, doklady, sablona, tiskarna, pocetKopii, jazyk, warning, sklad, transformace, null, hromadnyTisk);
		}

    }
}
