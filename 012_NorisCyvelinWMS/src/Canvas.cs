/*
 * Describes a drawing canvas control. It writes itself as a Canvas element with optional size,
 * line colour and line width attributes, and turns a canvas event with its input parameters into
 * an image. Captured returns true only for the capture event, with a Bitmap decoded from the
 * base64 "picture" item. A reset returns false and no image, and any other event raises a warning
 * message.
 */
using System; 
using System.Xml;
using System.Drawing;
using System.IO;
using Noris.Srv;

namespace Noris.Cyvelin.WMS
{
    [Serializable]
    public class Canvas : WmsControl
    {
        public int? Width { get; set; }

        public int? Height { get; set; }

        public byte[] Data;

        public Color LineColor { get; set; }= Color.Empty;

        public int? LineWidth { get; set; }

        public Canvas(string id) { ID = id; }

        public Canvas(string id, byte[] data) { ID = id; Data = data; }

        public override string WriteToXmlName() { return "Canvas"; }

        public override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // The colour is written as #RRGGBB from its red, green and blue bytes, so alpha is
            // dropped; e.g. R=255, G=0, B=16 gives "#FF0010".
            if (LineColor != Color.Empty) writer.WriteAttributeString("LineColor", "#" + LineColor.R.ToString("X2") + LineColor.G.ToString("X2") + LineColor.B.ToString("X2"));
            if ( Width.HasValue ) writer.WriteAttributeString("Width", Width.ToString());
            if ( Height.HasValue ) writer.WriteAttributeString("Height", Height.ToString());
            if ( LineWidth.HasValue ) writer.WriteAttributeString("LineWidth" , LineWidth.ToString());
        }

        public bool Captured(WmsEvent udalost, Datastore inputParams, out Image image)
        {
            bool result = false;
            image = null;
            switch (udalost)
            {
                case (WmsEvent.canvas_reset):
                    break;
                case (WmsEvent.canvas_captured):
                    result = true;
                    string picture = inputParams.GetItemString(0, "picture","");
                    image = new Bitmap(new MemoryStream(Convert.FromBase64String(picture)));
                    break;
                default:
                    Message.Warning("GatWMS023252",udalost.ToString(), this.GetType().ToString());
                    break;
            }
            return result;
        }
    }
}
