/*
 * Shows a vertical menu of test buttons. Most buttons open a test form for the same warehouse and
 * user by returning it as newForm. The rest raise warnings, errors or an exception directly in the
 * handler. A return from the flow test keeps this menu open.
 */
using System;
using System.Collections.Generic;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
	[Serializable]
	public class FTest : WmsForm
	{
		public FTest(int sklad, int uzivatel) : base(sklad, uzivatel)
		{
			// Panels are created before Body is used below.
			MakePanels(false);
			//
			// BODY
			//
			var _buttons = new Buttons(DirectionType.Vertical);
			var _butbarcode = new Button("BUT_test_barcode", Message.GetMessage("GatWMS023199"));
			var _butForm = new Button("BUT_test_form", Message.GetMessage("GatWMS023200"));
			var _butSounds = new Button("BUT_test_sounds", Message.GetMessage("GatWMS023327"));
			var _butVibrator = new Button("BUT_test_vibrator", Message.GetMessage("Test vibrací"));
            var _butSignature = new Button("BUT_test_podpis", Message.GetMessage("GatWMS023328"));
            var _butPhoto = new Button("BUT_test_photo", Message.GetMessage("GatWMS023352"));
            var _butbutton = new Button("BUT_test_button", Message.GetMessage("GatWMS023201"));
			var _butFlow = new Button("BUT_test_flow", Message.GetMessage("GatWMS023202"));
			var _butBrowse = new Button("BUT_test_prehledu", Message.GetMessage("GatWMS023203"));
			var _butInfo = new Button("BUT_info", Message.GetMessage("GatWMS023204"));
			var _butWarning = new Button("BUT_warning", Message.GetMessage("GatWMS022711"));
			var _butError = new Button("BUT_sys_error", Message.GetMessage("GatWMS023205"));
			var _butError2 = new Button("BUT_apl_error", Message.GetMessage("GatWMS023206"));
			var _butExceptions = new Button("BUT_ruzne_chyby", Message.GetMessage("GatWMS023207"));
			var _butCriticalError = new Button("BUT_cricital_error", Message.GetMessage("Kritická chyba - odhlášení klienta"));
			// Display order follows these AddChildControl calls, not the declaration order above.
			// In particular, the mixed-errors button comes before the application error, which
			// comes before the system error.
			_buttons.AddChildControl(_butbarcode);
			_buttons.AddChildControl(_butForm);
			_buttons.AddChildControl(_butSounds);
			_buttons.AddChildControl(_butVibrator);
			_buttons.AddChildControl(_butSignature);
			_buttons.AddChildControl(_butPhoto);
			_buttons.AddChildControl(_butbutton);
			_buttons.AddChildControl(_butFlow);
			_buttons.AddChildControl(_butBrowse);

			_buttons.AddChildControl(_butInfo);
			_buttons.AddChildControl(_butWarning);
			_buttons.AddChildControl(_butExceptions);
			_buttons.AddChildControl(_butError2);
			_buttons.AddChildControl(_butError);
			_buttons.AddChildControl(_butCriticalError);
			Body.AddChildControl(_buttons);

			// Focus starts on the first added button, the barcode test.
			FocusedObject = _buttons.Controls[0];
		}

		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			// Only button_clicked is handled here. Every other event, and any unknown button id,
			// is passed to the base form.
			switch (udalost)
			{
				case SwiftEvent.button_clicked:
					switch (objectId)
					{
						case "BUT_test_barcode":
							newForm = new TestBarcodeForm(Sklad, Uzivatel);
							break;
						case "BUT_test_form":
							newForm = new TestControlsForm(Sklad, Uzivatel);
							break;
						case "BUT_test_sounds":
							newForm = new TestSounds(Sklad, Uzivatel);
							break;
						case "BUT_test_vibrator":
							newForm = new TestVibrator(Sklad, Uzivatel);
							break;
						case "BUT_test_podpis":
							newForm = new TestSignature(Sklad, Uzivatel);
							break;
						case "BUT_test_photo":
							newForm = new TestPhoto(Sklad, Uzivatel);
							break;
						case "BUT_test_button":
							newForm = new TestButtonsForm(Sklad, Uzivatel);
							break;
						case "BUT_test_flow":
							newForm = new TestFlowForm(Sklad, Uzivatel, 0);
							break;
						case "BUT_test_prehledu":
							newForm = new TestBrowse(Sklad, Uzivatel);
							break;
                            // The info button also goes through Message.Warning, with a single
                            // message.
                            case "BUT_info":
								Message.Warning("GatWMS023215");
                                break;
                            // Four warnings are raised in sequence from one click.
                            case "BUT_warning":
								Message.Warning("GatWMS023216");
								Message.Warning("GatWMS023217");
								Message.Warning("GatWMS023218");
								Message.Warning("GatWMS023219");
								break;
                            case "BUT_sys_error":
								Message.Warning("GatWMS023220");
								// The divisor is a variable rather than a literal, so the code
								// compiles and 8 / _nula throws DivideByZeroException at run time.
								// That exception leaves this handler after the warning has been
								// issued.
								var _nula = 0;
								var _podil = 8 / _nula;
								break;
							case "BUT_cricital_error":
								// This call passes literal text rather than a message key.
								Message.Error("CRITICAL ERROR: user logout");
								break;
							case "BUT_apl_error":
								Message.Warning("GatWMS023221");
								Message.Error("GatWMS023222");
								break;
                            case "BUT_ruzne_chyby":
                                // Each Message.Error is wrapped in an empty catch, so any
                                // exception it raises is swallowed and the following calls still
                                // run. The two warnings between the wraps are not wrapped.
                                try
                                {
									Message.Error("GatWMS023223");
                                }
                                catch
                                {
                                }
                                try
                                {
									Message.Error("GatWMS023224");
                                }
                                catch
                                {
                                }
								Message.Warning("GatWMS023225");
								Message.Warning("GatWMS023226");
                                try
                                {
									Message.Error("GatWMS023227");
                                }
                                catch
                                {
                                }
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

		#region Návraty ze subformů

		protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			switch (flowKey)
			{
				case "TestFlowForm":
					// Setting closed to false keeps this menu open when the flow test form
					// returns.
					closed = false;
					break;
				default:
					base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
					break;
			}
		}

		#endregion

		/// <summary>
		/// The title text is fetched from the message on every get. A set only stores into _title.
		/// </summary>
		public override string Title { get => Message.GetMessage("GatWMS023353"); set => _title = value; }
	}
}
