/*
 * Plain argument holder for XmlRun. The parameterless constructor creates every collection so they
 * start empty, sets SupressSuccessMsg to true and SupressWarningMsg to false. The second
 * constructor also fills FunctionID and ClassID.
 */
using System.Data;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace XmlCommunicator
{
	public class XMLRunArgs {
		
		public List< System.Data.DataTable> UserData;
		public string SelectName;
		public int FunctionID;
		public string FunctionName;
		public int ClassID;
		public int FolderID;
		public bool SupressSuccessMsg;
		public bool SupressWarningMsg;

		/// <summary>
		/// XmlRun turns each id here into a Record of ClassID.
		/// </summary>
		public List<int> SubjectID;
		/// <summary>
		/// Keys become attribute names of the RUN element; null values are skipped there.
		/// </summary>
		public Dictionary<string, object> Parametry;
    
		private List<Record> _records = new List<Record>();


		
		public List<Record> Records {
			get { return _records; }
			set { _records = value; }
		}

		public List<Record> StoredParams;
		
		public XMLRunArgs() {
			SupressSuccessMsg = true;
            SupressWarningMsg = false;
            Parametry = new Dictionary<string, object>();
            SubjectID = new List<int>();
			StoredParams = new List<Record>();
			UserData = new List< System.Data.DataTable>();
		}

		public XMLRunArgs(int functionID, int classnumber) : this() {
            FunctionID = functionID;
			ClassID = classnumber;
		}
	}
}
