/*
 * Tests sounds through the Audio property. The initial tune is both assigned to Audio and placed
 * in a multiline field, where it can be edited. Play assigns the field's text to Audio, and three
 * tail buttons assign the fixed names "Info", "Warning" and "Error". Other buttons and events go
 * to the base form.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
	[Serializable]
	public class TestSounds : WmsForm
	{
		private Input _input;
		public TestSounds(int sklad, int uzivatel) : base(sklad, uzivatel)
		{

			MakePanels(false);

			Title = "Testování zvuků";

			// Tune text in note notation. The same string fills the input below so it can be
			// changed and replayed.
			var _sound = "we-rock:d=4,o=6,b=140:32d#.5,32d.5,32d#.5,8f#.5,32g#.5,32f#.5,32f.5,32f#.5,8a#.5" +
						",16b5,16a#5,16a5,16a#5,16f6,16d#6,16d6,16d#6,16f6,16d#6,16d6,16d#6" +
						",8f#.6,8d#6,8f#6,32c#6,32d#6,16f6,8d#6,8c#6,8d#6,32c#6,32d#6,16f6,8d#6,8c#6,8d#6,32c#6,32d#6,16f6,8d#6,8c#6,8c6" +
						",4a#5,16f5,32d#5,16d5,16d#5,4f#5,16g#5,16f#5,16f5,16f#5,4a#5" +
						",16b5,16a#5,16a5,16a#5,16f6,16d#6,16d6,16d#6,16f6,16d#6,16d6,16d#6" +
						",4f#6,8d#6,8f#6,32c#6,32d#6,16f6,8d#6,8c#6,8d#6,32c#6,32d#6,16f6,8d#6,8c#6,8d#6,32c#6,32d#6,16f6,8d#6,8c#6,8c6" +
						",4a#5,8a#5,8b5,8c#6,8c#6,16d#6,16c#6,16b5,";
			Audio = _sound;
			// This form does not take code_scanned events.
			TriggerCodeScanned = false;
			var _inps = new Inputs(PositionType.Bottom);
			_input = new Input("input") { Placeholder = "Sem je možné zapsat poznánku, kterou si bude formulář při návratu zpět pamatovat.", Text = _sound, Multiline = true, Lines = 8 };
			_inps.AddChildControl(_input);
			Body.AddChildControl(_inps);
            
            var _butsSound = new Buttons(DirectionType.Horizontal);
            var _butSound = new Button("BUT_play", "Play");
            _butsSound.AddChildControl(_butSound);
            Body.AddChildControl(_butsSound);

			var _butsSounds2 = new Buttons(DirectionType.Horizontal);
			// The id "BUT_inf0" ends in a zero and must match the case label in the handler
			// exactly.
			var _butSound3 = new Button("BUT_inf0", "Info");
			var _butSound4 = new Button("BUT_warning", "Warning");
			var _butSound5 = new Button("BUT_error", "Error");
			_butsSounds2.AddChildControl(_butSound3);
			_butsSounds2.AddChildControl(_butSound4);
            _butsSounds2.AddChildControl(_butSound5);
			Tail.InsertChildControl(_butsSounds2);
            // Focus starts on the Info button in the tail.
            FocusedObject = _butSound3;
        }

		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			switch (udalost)
			{
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
			            case "BUT_play":
				            // Whatever text the field holds is assigned unchanged, including an
				            // empty string.
				            Audio = _input.Text;
				            break;
						case "BUT_inf0":
							// These three buttons pass plain names instead of tune notation.
							Audio = "Info";
							break;
						case "BUT_warning":
							Audio = "Warning";
							break;
						case "BUT_error":
							Audio = "Error";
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
		}
	}
}
