/*
 * Builds a RUN request. After the CLASSID attribute come optional folder and function attributes,
 * then one attribute per parameter. Optional USERDATA tables with column definitions and typed row
 * values follow, then optional storedParams records. The constructor that takes XMLRunArgs copies
 * its settings, turning each subject id into a Record of the given class.
 */
using System;
using System.Data;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Xml;

namespace XmlCommunicator
{
	public sealed class XmlRun : XmlRequest
	{
		private int _FolderID;
		private int _ClassID;
		private List<DataTable> _Userdata;
		private string _FunctionName;
		private int _FunctionID;
		
		private List<Record> _StoredParams = new List<Record>();
		private Dictionary<string, object> _Params = new Dictionary<string, object>();
		
		public XmlRun ()
		{
			_Userdata = new List<DataTable> ();
		}

		public XmlRun (XMLRunArgs args) : this ()
		{
			this._ClassID = args.ClassID;
			this._FolderID = args.FolderID;
			this._FunctionID = args.FunctionID;
			this._FunctionName = args.FunctionName;
			// The dictionary and stored-params list are assigned, not copied, so later changes to
			// the args objects show up in this request.
			this._Params = args.Parametry;
			this._StoredParams = args.StoredParams;
        
			if (args.UserData.Count > 0)
				_Userdata.AddRange (args.UserData);
            
			// Subject ids become records of args.ClassID and are added before args.Records.
			foreach (int id in args.SubjectID) {
				this.Records.Add (new Record (args.ClassID, id));
			}
            
			if (args.Records.Count > 0)
				Records.AddRange (args.Records);
		}
		
		public int ClassID {
			get { return _ClassID; }
			set { _ClassID = value; }
		}
		
		public List<DataTable> USERDATA {
			get { return _Userdata; }
			set { _Userdata = value; }
		}
        
		
		public string FunctionName {
			get { return _FunctionName; }
			set { _FunctionName = value; }
		}
		
		public List<Record> StoredParams {
			get { return _StoredParams; }
			set { _StoredParams = value; }
		}
		
		public Dictionary<string, object> Params {
			get { return _Params; }
			set { _Params = value; }
		}
		
		public int FolderID {
			get { return _FolderID; }
			set { _FolderID = value; }
		}
		
		public int FunctionID {
			get { return _FunctionID; }
			set { _FunctionID = value; }
		}
		

		/// <summary>
		/// Every attribute must be written before the first child element, so the parameters come
		/// before USERDATA and storedParams; XmlWriter rejects attributes after child content.
		/// </summary>
		internal override void WriteMessageAttributes (XmlWriter writer)
		{
			writer.WriteAttributeString ("CLASSID", _ClassID.ToString ());
			if (_FolderID > 0)
				writer.WriteAttributeString ("FOLDERID", _FolderID.ToString ());
			if (_FunctionID > 0)
				writer.WriteAttributeString ("FUNCTIONID", _FunctionID.ToString ());
			if (! string.IsNullOrEmpty (_FunctionName))
				writer.WriteAttributeString ("FUNCTIONNAME", _FunctionName);
			
			if (_Params.Count > 0) {
				foreach (string key in Params.Keys) {
					 
					if (_Params [key] == null)
						continue;
					string payload = _Params [key].ToString ();
					// Only decimal values are normalised: under a culture that writes 3,5 the
					// attribute becomes 3.5. Other types keep their culture-dependent ToString.
					if (_Params [key].GetType () == typeof(decimal))
						payload = payload.Replace (",", ".");
					writer.WriteAttributeString (key, payload);
				}
			}
                        
			// USERDATA and Datastores are opened whenever the list is non-empty, even if every
			// table is null or empty and adds no Datastore.
			if (_Userdata.Count > 0) {
				writer.WriteStartElement ("USERDATA");
				writer.WriteStartElement ("Datastores");
				foreach (DataTable dt in _Userdata) {
					if (dt != null && dt.Rows.Count > 0) {
						writer.WriteStartElement ("Datastore");
						writer.WriteAttributeString ("TableName", dt.TableName);
                                            
						// column definitions
						writer.WriteStartElement ("Definition");
						writer.WriteStartElement ("Columns");
						foreach (DataColumn dc in dt.Columns) {
							writer.WriteStartElement ("Column");
							writer.WriteAttributeString ("Name", dc.ColumnName);
							writer.WriteAttributeString ("DataType", XmlCommunicator.XmlDataTypeName (dc.DataType));
							writer.WriteEndElement ();
						}
						writer.WriteFullEndElement (); // column
						writer.WriteFullEndElement (); // definition
	
						writer.WriteStartElement ("DataRows");
						foreach (DataRow dr in dt.Rows) {
							writer.WriteStartElement ("DataRow");
							foreach (DataColumn dc in dr.Table.Columns) {
								// Null cells produce no element, so a missing element stands for a
								// null value.
								if (dr.IsNull (dc.ColumnName)) {
									// dont write null columns at all
								} else {
									string xmlValue = "";
									if (dc.DataType == typeof(DateTime) ||
										(dc.DataType == typeof(object) && dr [dc.ColumnName].GetType () == typeof(DateTime))) {
										// Dates use a 24-hour, culture-independent format. Columns
										// typed object are checked against the runtime type of the
										// value.
										xmlValue = ((DateTime)dr [dc.ColumnName]).ToString ("yyyy-MM-dd HH:mm:ss");
									} else if (dc.DataType == typeof(decimal) ||
										(dc.DataType == typeof(object) && dr [dc.ColumnName].GetType () == typeof(decimal))) {
										xmlValue = ((decimal)dr [dc.ColumnName]).ToString ().Replace (",", ".");
									} else if (dc.DataType == typeof(System.Data.SqlTypes.SqlDateTime)) {
										xmlValue = ((System.Data.SqlTypes.SqlDateTime)dr [dc.ColumnName]).Value.ToString ("yyyy-MM-dd HH:mm:ss");
									} else if (dc.DataType == typeof(System.Data.SqlTypes.SqlDecimal)) {
										xmlValue = ((System.Data.SqlTypes.SqlDecimal)dr [dc.ColumnName]).Value.ToString ().Replace (",", ".");
									} else if (dc.DataType == typeof(byte[])) {
										xmlValue = Convert.ToBase64String ((byte[]) dr [dc.ColumnName]);
									} else {
										xmlValue = dr [dc.ColumnName].ToString ();
									}
									                              
									// The column name becomes the element name, so it must be a
									// valid XML name.
									writer.WriteStartElement (dc.ColumnName);
									writer.WriteString (CleanInvalidXmlChars (xmlValue));
									writer.WriteFullEndElement (); // column.ColumnName
								}
							}
							writer.WriteFullEndElement ();
						}
						writer.WriteFullEndElement (); // datarows
						writer.WriteFullEndElement ();
					}
				}
				writer.WriteFullEndElement (); // datasore(s)
				writer.WriteFullEndElement (); // userdata
			}
			
			// Each stored parameter record writes its own element inside storedParams.
			if (_StoredParams != null && _StoredParams.Count > 0) {
				writer.WriteStartElement ("storedParams");
				foreach (Record record in _StoredParams) {
					record.WriteRecord (writer);
				}
				writer.WriteFullEndElement ();
			}
		}
		
		internal override string MessageName ()
		{
			return "RUN";
		}
	}
	
}
