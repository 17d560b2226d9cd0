/*
 * Holds a browse's type and number and writes them as one browseId element with type and number
 * attributes. The parameterless constructor leaves the type at the enum's zero value and the
 * number at 0 until the properties are set.
 */
using System.Xml;

namespace XmlCommunicator
{
    public class BrowseID
    {
        private BrowseType _BrowseType;

        private int _BrowseNumber;

        internal string ClassElementName = "browseId";
        public BrowseID() { }
        public BrowseID(BrowseType type, int browsenumber)
        {
            _BrowseType = type;
            _BrowseNumber = browsenumber;
        }
        public int BrowseNumber
        {
            get { return _BrowseNumber; }
            set { _BrowseNumber = value; }
        }
        public BrowseType BrowseType
        {
            get { return _BrowseType; }
            set { _BrowseType = value; }
        }
        internal void Write(XmlWriter writer)
        {
            writer.WriteStartElement(ClassElementName);
            // Any BrowseType other than Template is written as "view".
            writer.WriteAttributeString("type", (_BrowseType == BrowseType.Template ? "template" : "view"));
            // XmlConvert gives culture-invariant digits.
            writer.WriteAttributeString("number", XmlConvert.ToString(BrowseNumber));
            writer.WriteEndElement();
        }

    }
}
