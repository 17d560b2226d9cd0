/*
 * Collects the settings and records for one print request, which XmlPrint copies in its
 * constructor. Copies starts at 1, PrintTo at Printer and the record list empty.
 */
using System.Collections.Generic;

namespace XmlCommunicator
{
	public class XmlPrintArgs
	{
		private List<Record> _Records;
		protected int _ClassID;
        private Print _PrintTo;
        private string _PrinterName = string.Empty;
        private int _Copies = 1;
        private int _Sablona;
		
		public XmlPrintArgs() {
			Records = new List<Record>();
			PrintTo = Print.Printer;
		}
		
		public List<Record> Records {
			get { return _Records; }
			set { _Records = value; }
		}
		
		public int ClassID {
			get { return _ClassID; }
			set { _ClassID = value; }
		}
		
		public string PrinterName {
			get { return _PrinterName; }
			set { _PrinterName = value; }
		}
		
		public Print PrintTo {
			get { return _PrintTo; }
			set { _PrintTo = value; }
		}
		
		public int Copies {
			get { return _Copies; }
			set { _Copies = value; }
		}
		
		public int Sablona {
			get { return _Sablona; }
			set { _Sablona = value; }
		}

		/// <summary>
		/// Each call overwrites ClassID with the latest class number but keeps the records already
		/// added, so a mix of classes leaves ClassID set to the last one.
		/// </summary>
		public void AddRecords(int classNumber, IEnumerable<int> records) {
			_ClassID = classNumber;
			foreach (int id in records) {
				Records.Add(new Record(classNumber, id));
			}
		}
	}
	
}
