/*
 * Several WmsForm screens for trying out device features: vibration length, drawing a signature on
 * a canvas, taking photos, button rows with growing captions, nested forms, and a signature form
 * that returns its image to the caller. Constructors build controls into Body, Tail or tab pages,
 * and some of them pick the focused control. Forms that react to events override
 * ZpracujUdalostBody, which switches on the event or the control id and hands anything it does not
 * handle to the base implementation. TestFlowForm opens a copy of itself one level deeper and uses
 * FlowKey, output parameters and ZpracujUdalostComeBack to unwind the whole chain on request.
 * FPodpis reports its outcome through the "result" and "image" output parameters.
 */
using System;
using Swift;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Collections.Generic;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    /// <summary>
    /// Lets the user type a vibration length in milliseconds, apply it to Vibrate with a button,
    /// and raise info, warning and error test messages.
    /// </summary>
    [Serializable]
    public class TestVibrator : WmsForm
    {
        #region Konstruktor

        /// <summary>
        /// Kept as a field so the click handler can read the typed length directly instead of
        /// looking the control up in dic.
        /// </summary>
        private Input _input;

        public TestVibrator(int sklad, int uzivatel)
                            : base(sklad, uzivatel)
        {
            MakePanels(false);
            Title = "Testování vibrací";

            // The same 500 is given to Vibrate and shown as the input's initial text, so the field
            // and the starting value agree.
            int? vibrate = 500;
            this.Vibrate = vibrate;

            this.TriggerCodeScanned = false;

            Inputs inputs = new Inputs();
            this._input = new Swift.Input("input")
            {
                Label = "Délka vibrace",
                Placeholder = "time in ms (1-10000)",
                Text = vibrate.ToString()
            };
            inputs.AddChildControl(this._input);
            this.Body.AddChildControl(inputs);

            Buttons buttons_vibrace = new Buttons(DirectionType.horizontal);
            Button but_vc = new Button("BUT_vibrate", "Vibrate");
            buttons_vibrace.AddChildControl(but_vc);
            this.Body.AddChildControl(buttons_vibrace);

            Buttons buttons_hlaseni = new Buttons(DirectionType.horizontal);
            Button but_info = new Button("BUT_info", "Info");
            Button but_warning = new Button("BUT_warning", "Warning");
            Button but_error = new Button("BUT_error", "Error");
            buttons_hlaseni.AddChildControl(but_info);
            buttons_hlaseni.AddChildControl(but_warning);
            buttons_hlaseni.AddChildControl(but_error);
            // The three message buttons go into Tail, while the Vibrate button row stays in Body.
            this.Tail.InsertChildControl(buttons_hlaseni);

            this.FocusedObject = but_vc;

            #endregion Konstruktor
        }

        #region Zpracování událostí Body

        /// <summary>
        /// Prozpracuje událost pro jednotlivé objekty.
        /// </summary>
        /// <param name="closed">
        /// Nastaví se v případě, že modul skončil a není nutné se vracet zpět do předchozího modulu.
        /// Rovněž nastaveno na true, kdy nastavuji newForm a chci se hned přesunout do nového modulu.
        /// </param>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            switch (udalost)
            {
                case SwiftEvent.button_clicked:
                    switch (objectId)
                    {
                        case "BUT_vibrate":
                            // Starts at 0, so after a FormatException the value is still 0 and
                            // also falls below the range check that follows.
                            int _value = 0;

                            try
                            {
                                _value = Convert.ToInt32(this._input.Text);
                            }
                            catch (FormatException e)
                            {
                                Message.Error("GatWMS023234", this._input.Text, this._input.Label);
                            }
                            // Both bounds are inclusive: 1 and 10000 pass, while 0 or 10001 reach
                            // the range error.
                            if (_value < 1 || _value > 10000)
                                Message.Error("Zadaná hodnota je mimo povolený rozsah 1 - 10000");
                            // Vibrate takes the parsed number once the parse and range checks
                            // above have run.
                            Vibrate = _value;


                            break;

                        case "BUT_info":
                            // The Info button goes through Message.Warning with a text starting
                            // with "WMSINFO:", while Warning and Error use plain texts.
                            Message.Warning("WMSINFO:Test info vibrací.");
                            break;

                        case "BUT_warning":
                            Message.Warning("Test warning vibrací.");
                            break;

                        case "BUT_error":
                            Message.Error("Test error vibrací.");
                            break;

                        default:
                            base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                            break;
                    }
                    break;

                // Events other than button clicks, and unknown button ids, both fall through to
                // the base handler.
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }


        }

        #endregion Zpracování událostí Body
    }
    /// <summary>
    /// Shows a signature canvas on one tab and the captured image on a second tab, with two inputs
    /// that change the canvas width and height.
    /// </summary>
    [Serializable]
    public class TestSignature : WmsForm
    {
        #region Konstruktor

        /// <summary>
        /// Canvas, picture and size inputs are fields so the event handler can change them directly
        /// when a capture succeeds or is reset.
        /// </summary>
        private Canvas _podpis = new Canvas("podpis");
        private Picture _picture = new Picture("picture");

        private Input _width = new Input("input_width", "Width");
        private Input _height = new Input("input_height", "Height");

        public TestSignature(int sklad, int uzivatel)
                            : base(sklad, uzivatel)
        {
            this.Title = "Test podpisu";
            this.TriggerCodeScanned = false;
            this.MakePanels(true);

            TabPage _canvasPage = new TabPage("Canvas", true);
            this.TabControl.AddChildControl(_canvasPage);

            Inputs _inputs = new Inputs(PositionType.horizontal, 60);
            _canvasPage.AddChildControl(_inputs);

            // Each size input starts from the canvas's current nullable size and shows an empty
            // text while the size is null.
            this._width.Text = _podpis.Width.HasValue ? _podpis.Width.ToString() : "";
            // With input-change events enabled, edits to the size reach the input_width and
            // input_height cases of the handler.
            this._width.TriggerInputChanged = true;
            _inputs.AddChildControl(_width);

            this._height.Text = _podpis.Height.HasValue ? _podpis.Height.ToString() : "";
            this._height.TriggerInputChanged = true;
            _inputs.AddChildControl(_height);

            Label _result = new Label("");
            _canvasPage.AddChildControl(_result);

            _canvasPage.AddChildControl(_podpis);

            // The Result tab is added second, so it has index 1, which the handler selects after a
            // capture.
            TabPage _resultPage = new TabPage("Result", true);
            this.TabControl.AddChildControl(_resultPage);

            _resultPage.AddChildControl(_picture);
            #endregion Konstruktor
        }
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // The switch is on the control id only, so every event raised by the canvas goes
            // through Captured, whatever its kind.
            switch (objectId)
            {
                case "podpis":
                    Canvas podpis = (Canvas)dic["podpis"];
                    Image podpis_result;
                    // When Captured returns true, the image is converted to a byte array with
                    // ImageConverter, given to the picture, and the Result tab is shown.
                    if (podpis.Captured(udalost, inputParams, out podpis_result))
                    {
                        byte[] data = (byte[])new ImageConverter().ConvertTo(podpis_result, typeof(byte[]));

                        this._picture.Data = data;

                        this.TabControl.SelectedIndex = 1;
                    }
                    else
                    {
                        // Any canvas event that Captured does not accept clears the picture,
                        // resets the canvas size to null and empties both size inputs.
                        this._picture.Data = null;
                        this._podpis.Width = null;
                        this._podpis.Height = null;
                        this._width.Text = "";
                        this._height.Text = "";
                    }
                    break;
                case "input_width":
                    {
                        Input input = (Input)dic[objectId];
                        if (string.IsNullOrWhiteSpace(input.Text))
                        {
                            // A blank or whitespace text clears the width back to null rather than
                            // setting zero.
                            this._podpis.Width = null;
                        }
                        else
                        {
                            // Starts at -1, so an unparsable text such as "12a" leaves the canvas
                            // width unchanged; "0" passes the check and sets a width of 0.
                            int width = -1;
                            try
                            {
                                width = Convert.ToInt32(input.Text);
                            }
                            catch (FormatException e)
                            {
                                Message.Error("GatWMS023234", input.Text, input.Label);
                            }
                            if (width >= 0)
                                this._podpis.Width = width;
                        }
                        break;
                    }
                case "input_height":
                    {
                        Input input = (Input)dic[objectId];
                        if (string.IsNullOrWhiteSpace(input.Text))
                        {
                            this._podpis.Height = null;
                        }
                        else
                        {
                            // Mirrors the width case: blank clears the height, a parse failure
                            // keeps -1 and changes nothing, and any value from 0 up is applied.
                            int height = -1;
                            try
                            {
                                height = Convert.ToInt32(input.Text);
                            }
                            catch (FormatException e)
                            {
                                Message.Error("GatWMS023234", input.Text, input.Label);
                            }
                            if (height >= 0)
                                this._podpis.Height = height;
                        }
                        break;
                    }
                // An id of "Height" is consumed here without reaching the base handler.
                case "Height":
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }
        }
    }
    /// <summary>
    /// Shows a picture control and three buttons that request an image from the camera, from a
    /// file, or with no source given.
    /// </summary>
    [Serializable]
    public class TestPhoto : WmsForm
    {
        #region Konstruktor

        private Picture _picture = new Picture("picture");

        public TestPhoto(int sklad, int uzivatel)
                            : base(sklad, uzivatel)
        {

            this.MakePanels(false);
            Title = "Foto Test";
            TriggerCodeScanned = false;
            // AutoGetPicture is on only until the first event reaches ZpracujUdalostBody, which
            // turns it off.
            AutoGetPicture = true;
            
            this.Body.AddChildControl(this._picture);

            Buttons _noveButtons = new Buttons(DirectionType.horizontal);
            Button _cameraButton = new Button("BUT_camera", "Kamera") { Action = ButtonAction.getPicture, PictureSource = PictureSourceType.camera };
            Button _fileButton = new Button("BUT_file", "Soubor") { Action = ButtonAction.getPicture, PictureSource = PictureSourceType.file };
            // This button sets no PictureSource, unlike the camera and file buttons.
            Button _allButton = new Button("BUT_all", "Vše") { Action = ButtonAction.getPicture };

            _noveButtons.AddChildControl(_cameraButton);
            _noveButtons.AddChildControl(_fileButton);
            _noveButtons.AddChildControl(_allButton);

            this.Tail.InsertChildControl(_noveButtons);
            #endregion Konstruktor
        }

        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            AutoGetPicture = false;

            switch (udalost)
            {
                // Scan, click and picture events share one path: each reads the "picture" column
                // of row 0 as base64 text, and an empty default leaves the current image in place.
                case SwiftEvent.code_scanned:
                case SwiftEvent.button_clicked:
                case SwiftEvent.button_pictured:
                    string picture_in_base64 = inputParams.GetItemString(0, "picture", "");
                    if (!string.IsNullOrEmpty(picture_in_base64))
                    {
                        // The base64 text is decoded into a Bitmap, then re-encoded to bytes with
                        // ImageConverter before it is given to the picture control.
                        System.Drawing.Image picture = new Bitmap(new System.IO.MemoryStream(Convert.FromBase64String(picture_in_base64)));

                        byte[] data = (byte[])new ImageConverter().ConvertTo(picture, typeof(byte[]));

                        this._picture.Data = data;
                    }
                    
                    break;
                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;
            }

            }
    }
    /// <summary>
    /// Fills Body and Tail with rows of buttons whose count and caption length grow, to see how
    /// rows of different widths are laid out.
    /// </summary>
    [Serializable]
    public class TestButtonsForm : WmsForm
    {
        #region Konstruktor

        public TestButtonsForm(int sklad, int uzivatel)
        : base(sklad, uzivatel)
        {
            MakePanels(false);
            Title = "Testování tlačítek";
            this.TriggerCodeScanned = false;
            // Body row i holds i buttons with ids BUT_i_j, and each caption repeats "Testing" with
            // no space, so row 3 reads "Testing", "TestingTesting", "TestingTestingTesting".
            for (int i = 1; i <= 4; i++)
            {
                Buttons but = new Buttons(DirectionType.horizontal);
                string text = "Testing";

                for (int j = 1; j <= i; j++)
                {
                    Button button = new Button($"BUT_{i}_{j}", text);
                    but.AddChildControl(button);
                    text += "Testing";
                }
                this.Body.AddChildControl(but);
            }

            // Tail rows count down from 4 to 1 with ids TUB_i_j, and their captions grow with a
            // space, for example "Testing Testing".
            for (int i = 4; i >= 1; i--)
            {
                Buttons but = new Buttons(DirectionType.horizontal);
                string text = "Testing";

                for (int j = 1; j <= i; j++)
                {
                    Button button = new Button($"TUB_{i}_{j}", text);
                    but.AddChildControl(button);
                    text += " Testing";
                }
                this.Tail.InsertChildControl(but);
            }

        }
        #endregion Konstruktor
    }
    /// <summary>
    /// A form that can open a copy of itself one level deeper, shows its depth, and lets the user
    /// go back one level or close every level at once.
    /// </summary>
    [Serializable]
    public class TestFlowForm : WmsForm
    {
        #region Konstruktor

        /// <summary>
        /// Nesting depth; the first form is created with 0, and each BUT_next passes Level + 1 to
        /// the new form.
        /// </summary>
        public int Level;

        public TestFlowForm(int sklad, int uzivatel, int level)
                           : base(sklad, uzivatel)
        {
            MakePanels(false);

            this.Level = level;

            this.Title = "Test vnořených formulářů: " + this.Level;
            // This key is the one ZpracujUdalostComeBack matches when a nested TestFlowForm
            // returns.
            this.FlowKey = "TestFlowForm";

            StringBuilder poradi_sb = new StringBuilder();
            // Fragment conformance lets the writer produce a lone <p> element with no XML
            // declaration, written into the StringBuilder.
            XmlWriterSettings poradi_settings = new XmlWriterSettings()
            {
                Encoding = Encoding.UTF8,
                ConformanceLevel = ConformanceLevel.Fragment
            };

            // The using block disposes the writer, which flushes it into poradi_sb before ToString
            // reads the builder; for level 2 the result is <p
            // style="text-align:center;"><H2>Úroveň zanoření:</H2><H1>2</H1></p>.
            using (XmlWriter xml = XmlWriter.Create(poradi_sb, poradi_settings))
            {
                xml.WriteStartElement("p");
                xml.WriteAttributeString("style", "text-align:center;");

                xml.WriteElementString("H2", "Úroveň zanoření:");
                xml.WriteElementString("H1", this.Level.ToString());

                xml.WriteEndElement(); // </p>
            }

            Html poradi_html = new Html(poradi_sb.ToString());
            this.Body.AddChildControl(poradi_html);

            Inputs inputs = new Inputs(PositionType.vertical);

            // The starting text "4" matches the Lines = 4 given to the note input below.
            Input input1 = new Input("pocet_radku", "Počet řádků poznámky:")
            {
                Text = "4",
                TriggerInputChanged = true,
            };
            inputs.AddChildControl(input1);

            Swift.Input input2 = new Swift.Input("input", "Poznámka:")
            {
                Placeholder = "Sem je možné zapsat poznánku, kterou si bude formulář při návratu zpět pamatovat.",
                TriggerInputChanged = false,
                Multiline = true,
                Lines = 4
            };
            inputs.AddChildControl(input2);

            this.Body.AddChildControl(inputs);

            Buttons but = new Buttons(DirectionType.horizontal);
            // At level 0 the first button is captioned "Zavřít", otherwise "Předchozí"; both only
            // set closed in the handler.
            Button button1 = new Button("BUT_prev", this.Level > 0 ? "Předchozí" : "Zavřít");
            Button button2 = new Button("BUT_next", "Následující");
            Button button_close = new Button("BUT_cancel", "Zavřít vše");
            but.AddChildControl(button1);
            but.AddChildControl(button2);
            but.AddChildControl(button_close);

            this.Tail.InsertChildControl(but);

            this.TriggerCodeScanned = false;

            this.FocusedObject = button2;
        }

        #endregion Konstruktor

        #region Zpracování výsledků události pro komponenty Body

        /// <summary>
        /// Prozpracuje událost pro jednotlivé objekty.
        /// </summary>
        /// <param name="closed">
        /// Nastaví se v případě, že modul skončil a není nutné se vracet zpět do předchozího modulu.
        /// Rovněž nastaveno na true, kdy nastavuji newForm a chci se hned přesunout do nového modulu.
        /// </param>
        protected override void ZpracujUdalostBody(
                                                  ref bool closed, SwiftEvent udalost, string objectId,
                                                  Dictionary<string, Control> dic, Datastore inputParams,
                                                  ref SwiftKeyValueList outputParams, ref SwiftForm newForm
                                                  )
        {
            switch (udalost)
            {
                case SwiftEvent.input_changed:
                    switch (objectId)
                    {
                        case "pocet_radku":
                            // The typed line count is made non-negative, capped at 10 with a
                            // warning, and written back: "-15" becomes 15, then 10, then "10"; a
                            // failed parse writes "0"; blank text gives 0 lines and the text stays
                            // blank.
                            int pocet_radku = 0;
                            Swift.Input input = (Swift.Input)dic["pocet_radku"];
                            if (!string.IsNullOrWhiteSpace(input.Text))
                            {
                                try
                                {
                                    pocet_radku = Math.Abs(Convert.ToInt32(input.Text));
                                }
                                catch (FormatException e)
                                {
                                    Message.Error("GatWMS023234", input.Text, input.Label);
                                }
                                if (pocet_radku > 10)
                                {
                                    pocet_radku = 10;
                                    Message.Warning("GatWMS023236");
                                }
                                input.Text = pocet_radku.ToString();
                            }

                            Swift.Input input2 = (Swift.Input)dic["input"];
                            input2.Lines = pocet_radku;

                            // Focus moves to the next focusable control after this input, or stays
                            // where it was when GetNextFocusAble returns null.
                            this.FocusedObject = base.GetNextFocusAble(dic, objectId) ?? this.FocusedObject;
                            break;
                    }
                    break;
                case SwiftEvent.button_clicked:
                    // Every click starts by closing the form, and only BUT_next reverses it after
                    // setting newForm.
                    closed = true;

                    switch (objectId)
                    {
                        case "BUT_prev":
                            // closed je explicitně nastaveno na "true"
                            break;

                        case "BUT_next":
                            newForm = new TestFlowForm(this.Sklad, this.Uzivatel, this.Level + 1);
                            // protože nastavuji jako vrácení, že dále chci pracovat, jinak skončím.
                            closed = false;
                            break;

                        case "BUT_cancel":
                            // Along with closed = true, the close_all flag is what
                            // ZpracujUdalostComeBack of the parent level checks.
                            outputParams.Reset("close_all", true);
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


            // The current level is written after every event, including those handled by the base
            // implementation.
            outputParams.Reset("level", this.Level);
        }

        #endregion Zpracování výsledků události pro komponenty Body

        /// <summary>
        /// When a nested TestFlowForm returns, this level stays open unless the child's parameters
        /// carry close_all; in that case it copies the flag into its own FlowParams and closes as
        /// well.
        /// </summary>
        protected override void ZpracujUdalostComeBack(string flowKey, ref bool closed, Dictionary<string, Control> dic, SwiftKeyValueList inputParams, ref SwiftForm newForm)
        {
            switch (flowKey)
            {
                case "TestFlowForm":
                    closed = false;
                    if (inputParams.GetBoolean("close_all", false))
                    {
                        this.FlowParams.Reset("close_all", true);
                        closed = true;
                    }
                    break;

                default:
                    base.ZpracujUdalostComeBack(flowKey, ref closed, dic, inputParams, ref newForm);
                    break;
            }
        }
    }

    /// <summary>
    /// Shows a fixed-size signature canvas and returns the captured image to the caller, under the
    /// flow key and title the caller passes in.
    /// </summary>
    [Serializable]
    public class FPodpis : WmsForm
    {
        private Canvas _podpis;

        /// <summary>
        /// The caller's flowKey becomes this form's FlowKey, the same mechanism TestFlowForm relies
        /// on to recognise its returning children.
        /// </summary>
        public FPodpis(int sklad, int uzivatel, string flowKey, string title)
                          : base(sklad, uzivatel)
        {
            this.FlowKey = flowKey;
            this.Title = title;

            this.MakePanels(false);
            // A 600 × 400 canvas drawn in dark blue, which also receives the initial focus.
            this._podpis = new Canvas("podpis")
            {
                Width = 600,
                Height = 400,
                LineColor = Color.DarkBlue
            };
            this.Body.AddChildControl(this._podpis);
            this.FocusedObject = this._podpis;
        }

        #region Zpracování událostí Body

        /// <summary>
        /// Prozpracuje událost pro jednotlivé objekty.
        /// </summary>
        /// <param name="closed">
        /// Nastaví se v případě, že modul skončil a není nutné se vracet zpět do předchozího modulu.
        /// Rovněž nastaveno na true, kdy nastavuji newForm a chci se hned přesunout do nového modulu.
        /// </param>
        protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId, Dictionary<string, Control> dic, Datastore inputParams, ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
        {
            // The defaults are "still open" and "ko"; only a capture that Captured accepts stores
            // the image, sets "ok" and closes the form.
            closed = false;
            string result = "ko";
            switch (objectId)
            {
                case "podpis":
                    Canvas podpis = (Canvas)dic["podpis"];
                    Image podpis_result;
                    if (podpis.Captured(udalost, inputParams, out podpis_result))
                    {
                        outputParams.Reset("image", podpis_result);
                        result = "ok";
                        closed = true;
                    }
                    break;

                default:
                    base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams, ref outputParams, ref newForm);
                    break;

            }
            // "result" is written after every event, so a canvas event without a capture, or an
            // event left to the base handler, reports "ko".
            outputParams.Reset("result", result);
        }
        #endregion Zpracování událostí Body
    }
}
