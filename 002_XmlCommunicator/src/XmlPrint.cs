/*
 * Builds a PRINT request. Report id, class, printer, target and copy count go into message
 * attributes, and the records are wrapped in a RECORDS element. All settings come from
 * XmlPrintArgs.
 */
using System.Xml;

namespace XmlCommunicator
{
	public class XmlPrint : XmlRequest
	{	
		private string _PrinterName = string.Empty;
		private Print _PrintTo = Print.Printer;
		private int _Copies = 1;
		private int _Sablona;
		
        private int _ClassID;
		
        public int Copies {
			get { return _Copies; }
			set { _Copies = value; }
		}
        
		public int ClassID {
			get { return _ClassID; }
			set { _ClassID = value; }
		}
		
		public int Sablona {
			get { return _Sablona; }
			set { _Sablona = value; }
		}
		
		public Print PrintTo {
			get { return _PrintTo; }
			set { _PrintTo = value; }
		}
		
		public string PrinterName {
			get { return _PrinterName; }
			set { _PrinterName = value; }
		}

		internal override string MessageName ()
		{
			return "PRINT";
		}
		
		internal override void WriteMessageAttributes (XmlWriter writer)
		{
			writer.WriteAttributeString ("CLASSID", _ClassID.ToString ());
			writer.WriteAttributeString ("reportId", _Sablona.ToString ());
			writer.WriteAttributeString ("printerName", _PrinterName);
			// Any value other than Printer is written as "file".
			writer.WriteAttributeString ("target", _PrintTo == Print.Printer ? "printer" : "file");
			writer.WriteAttributeString ("copies", _Copies.ToString ());
		}

		protected override void WriteRecords (XmlWriter writer)
		{
			// WriteFullEndElement writes an explicit closing tag, so RECORDS appears even when no
			// records exist.
			writer.WriteStartElement ("RECORDS");
			base.WriteRecords (writer);
			writer.WriteFullEndElement ();
		}
		
		public XmlPrint (XmlPrintArgs arg) {
			_Sablona = arg.Sablona;
			_ClassID = arg.ClassID;
			
			_PrinterName = arg.PrinterName;
			_PrintTo = arg.PrintTo;
			_Copies = arg.Copies;
			
			Records = arg.Records;
		}
	}
}
