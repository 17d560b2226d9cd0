/*
 * Tests form controls in three parts. The second number field recalculates the sum shown in a
 * disabled result field. Three integer fields set the background colour and its hex label. Tail
 * buttons clear the number fields or block the handler with Thread.Sleep.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
	[Serializable]
	public class TestControlsForm : WmsForm
    {
		public TestControlsForm(int sklad, int uzivatel) : base(sklad, uzivatel)
		{
			MakePanels(false);

			Title = "Testování formuláře";

			Audio = @"test:d=4, o=5, b=125:16f, 16e, 16f, 16e, 16f, 16e, 8d";

            TriggerCodeScanned = true;
            //
            // BODY
            //

            var _inpsProtected = new Inputs(PositionType.Fixed, 60);
            // This field raises no input_changed, so the sum is recalculated only when input_3
            // changes, even though the handler also accepts input_2.
            var _inpFix2p = new Input("input_2", "Zadej 1. číslo (toto pole nevyvolává událost input_changed):") { Placeholder = "celé číslo", Text = "123", TriggerInputChanged = false, ClearButton = true };
            _inpsProtected.AddChildControl(_inpFix2p);
            var _inpFix3p = new Input("input_3", "Zadej 2. číslo:") { Placeholder = "celé číslo", TriggerInputChanged = true };
            _inpsProtected.AddChildControl(_inpFix3p);
            Body.AddChildControl(_inpsProtected);
            
			var _inpsFooter = new Inputs(PositionType.Left, 50);
            var _inpVysledek = new Input("input_4", "Výsledek (def. součet čísel)") { Placeholder = "musí být zadána obě čísla", Enabled = false };
			_inpsFooter.AddChildControl(_inpVysledek);
			Body.AddChildControl(_inpsFooter);

            // BgColor is set before the colour fields so they start from its components. LightBlue
            // is 173, 216, 230, and the label shows "#ADD8E6".
            BgColor = System.Drawing.Color.LightBlue;

            Body.AddChildControl(new Label(""));

            var _lbBgColor = new Label("Barva pozadí") { Bold = true, TextColor = System.Drawing.Color.White };
            Body.AddChildControl(_lbBgColor);

            var _inpsColor = new Inputs(PositionType.Fixed, 60);
            Body.AddChildControl(_inpsColor);
            var _inpRed = new Input("input_red", "Red") { Text = BgColor.R.ToString(), TriggerInputChanged=true, Type=InputType.Integer };
            _inpsColor.AddChildControl(_inpRed );
            var _inpGreen = new Input("input_green", "Green") { Text = BgColor.G.ToString(), TriggerInputChanged = true, Type = InputType.Integer };
            _inpsColor.AddChildControl(_inpGreen );
            var _inpBlue = new Input("input_blue", "Blue") { Text = BgColor.B.ToString(), TriggerInputChanged = true, SelectAll=false, Type = InputType.Integer };
            _inpsColor.AddChildControl(_inpBlue );

            Body.AddChildControl(new Label("rgb_value", $"#{BgColor.R:X2}{BgColor.G:X2}{BgColor.B:X2}"));

            var _butsBgColor = new Buttons(DirectionType.Horizontal);
            var _butSleep05 = new Button("BUT_sleep05", "Sleep 05");
            var _butSleep10 = new Button("BUT_sleep10", "Sleep 100");
            var _butClear = new Button("BUT_smazat", "Smazat");
            _butsBgColor.AddChildControl(_butSleep05);
            // Tail order is Sleep 05, Smazat, Sleep 100, which differs from declaration order.
            _butsBgColor.AddChildControl(_butClear);
            _butsBgColor.AddChildControl(_butSleep10);

            Tail.InsertChildControl(_butsBgColor);

            FocusedObject = _inpFix2p;
		}

		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
			switch (udalost)
			{
				case SwiftEvent.button_clicked:
					switch (objectId)
					{
                        case "BUT_smazat":
                            dic["input_2"].Text = "";
                            dic["input_3"].Text = "";
                            dic["input_4"].Text = "";
                            // After clearing, focus returns to the first number field.
                            FocusedObject = dic["input_2"];
                            break;
						case "BUT_sleep05":
							// Blocks the handling thread for 5000 ms, so nothing else in this
							// handler runs meanwhile.
							Thread.Sleep(5000);
							break;
						case "BUT_sleep10":
							// 100000 ms is 100 seconds; the warning appears only after the wait.
							Thread.Sleep(100000);
							Message.Warning("GatWMS023233");
							break;
						default:
							base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
							break;
					}

					break;
				case SwiftEvent.input_changed:
					switch (objectId)
					{
						case "input_2":
						case "input_3":
							var _scitanec1 = 0;
							var _scitanec2 = 0;

							var _inp2 = (Input)dic["input_2"];
							var _inp3 = (Input)dic["input_3"];

							var _vysledek = "";

							// Only FormatException is caught. Text too large for int, such as
							// "99999999999", raises OverflowException. A blank first field leaves
							// addend 0, but the result stays empty.
							if (!string.IsNullOrWhiteSpace(_inp2.Text))
							{
								try
								{
									_scitanec1 = Convert.ToInt32(_inp2.Text);
								}
								catch (FormatException)
								{
									Message.Error("GatWMS023234", _inp2.Text, _inp2.Label);
									
								}
							}

							// The second field is parsed, and a result written, only when both
							// fields are non-blank. For example, "12" and "30" give "42", while
							// "12" and blank give "".
							if (!string.IsNullOrWhiteSpace(_inp2.Text) && !string.IsNullOrWhiteSpace(_inp3.Text))
							{
								try
								{
									_scitanec2 = Convert.ToInt32(_inp3.Text);
								}
								catch (FormatException)
								{
                                    Message.Error("GatWMS023234", _inp3.Text, _inp3.Label);
								}

								_vysledek = $"{_scitanec1 + _scitanec2}";
							}

							dic["input_4"].Text = _vysledek;
							break;
						case "input_red":
						case "input_green":
						case "input_blue":
							var _red = (Input)dic["input_red"];
							var _green = (Input)dic["input_green"];
							var _blue = (Input)dic["input_blue"];

                            var _inps = new List<Input>();
                            _inps.Add(_red);
                            _inps.Add(_green);
                            _inps.Add(_blue);

                            // Each component is checked for the 0–255 range and for integer
                            // format.
                            foreach (var _inp in _inps)
                            {
                                try
                                {
                                    var _col = Convert.ToInt32(_inp.Text);
                                    if (_col < 0 || _col > 255) Message.Error("GatWMS023235", _inp.Label);
                                }
                                catch (FormatException)
                                {
                                    Message.Error("GatWMS023234", _inp.Text, _inp.Label);
                                }
                            }
                                
                            // The fields are parsed again here; invalid text has ended with a message above.
                            var _c = System.Drawing.Color.FromArgb(Convert.ToInt32(_red.Text), Convert.ToInt32(_green.Text), Convert.ToInt32(_blue.Text));
                            BgColor = _c;
                            var _lb = (Label)dic["rgb_value"];
                            // Components print as two-digit uppercase hex. For example, 255, 0,
                            // 128 gives "#FF0080".
                            _lb.Text = $"#{BgColor.R:X2}{BgColor.G:X2}{BgColor.B:X2}";

							break;
					}

					// Unlike the button branch, the base handler also runs after every
					// input_changed, including for the fields handled above.
					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
					break;
				default:
					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
					break;
			}
		}
	}
}
