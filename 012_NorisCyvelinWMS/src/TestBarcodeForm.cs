/*
 * Shows what the scanner delivered: code type and text in read-only fields. The parts returned by
 * the barcode parser are rendered as an HTML table in the "gs1" control. All of this work happens
 * in the code_scanned event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Noris.Srv;
using Swift;

namespace Noris.Cyvelin.WMS
{
	[Serializable]
	public class TestBarcodeForm : WmsForm
	{
		public string Answer = "cancel";
		public TestBarcodeForm(int sklad, int uzivatel) : base(sklad, uzivatel)
		{
			MakePanels(false);

			Title = "Testování čárového kódu";

			// Without this flag the form would not receive the code_scanned events handled below.
			TriggerCodeScanned = true;

			// BODY

			var _UsrInfo = new Label("Testování čtečky čárového kódu") { Bold = true };
			Body.AddChildControl(_UsrInfo);
			Body.AddChildControl(new Label(""));

			var _inps = new Inputs(PositionType.Left);
			// Disabled inputs, so the fields only display scan results.
			var _inpCodeType = new Input("barcode_type", "Barcode Type:") { Enabled = false };
			_inps.AddChildControl(_inpCodeType);
			var _inpBarcode = new Input("barcode_text", "Barcode Text:") { Enabled = false };
			_inps.AddChildControl(_inpBarcode);
			Body.AddChildControl(_inps);

			var _htmlgs1 = new Html("gs1", "");
			Body.AddChildControl(_htmlgs1);
		}

		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			switch (udalost)
			{
				case SwiftEvent.code_scanned: //Nacetli jsme Barcode
					{
						//Zpracujeme načtení Barcode
						var _barcode = inputParams.GetItemString(0, "code_value", "");
						// Tab characters are shown as the two characters \t so they stay visible.
						// For example, "A<TAB>B" is displayed as A\tB.
						dic["barcode_text"].Text = _barcode.Replace("\t", @"\t");
						var _codeType = inputParams.GetItemString(0, "code_type", "");
						dic["barcode_type"].Text = _codeType;

                        //Chyba
                        if (_barcode == "chyba")
                            Message.Error("GatWMS023232");

						//Nastavení parsovacího labelu.
						var _Gs1 = (Html)dic["gs1"];
						// The table is cleared first so that a scan yielding no parts does not
						// leave the previous scan's table behind.
						_Gs1.Content = "";

						var _parsedCode = ParsovaniCarovehoKoduCwl.GetCodeParts(_codeType, _barcode, SwiftDimension.dim2, Sklad, Caller.Cowley);

                        //Parsovaní GS1 - pouze dimenzovaný
                        if (_parsedCode.Rows.Count > 0)
                        {
							var _ToShow = new StringBuilder();
							// Fragment conformance lets the writer emit a bare table element
							// without an XML declaration. WriteElementString escapes characters
							// such as < and & in the values.
							var _Settings = new XmlWriterSettings { Encoding = Encoding.UTF8, ConformanceLevel = ConformanceLevel.Fragment };
							using (var writer = XmlWriter.Create(_ToShow, _Settings))
							{
                                writer.WriteStartElement("table");

                                // One table row per parsed part. For example, partName "A" and
                                // value "1" give <tr><td>A:</td><td>1</td></tr>.
                                for (var _RowIndex = 0; _RowIndex < _parsedCode.Rows.Count; _RowIndex++)
                                {
                                    writer.WriteStartElement("tr");
                                    writer.WriteElementString("td", $"{_parsedCode.Rows[_RowIndex]["partName"]}:");
                                    writer.WriteElementString("td", $@"{_parsedCode.Rows[_RowIndex]["value"]}");
                                    writer.WriteEndElement();
                                }

								writer.WriteEndElement();
							}

							// The text is read only after the using block has disposed the writer,
							// which flushes its buffered output into the StringBuilder.
							_Gs1.Content = _ToShow.ToString();
						}
						break;
					}
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
			}
		}
	}
}
