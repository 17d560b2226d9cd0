/*
 * Converts one record between DataTables and an XML RECORD element, in both directions. One master
 * row, its relations and optional slave entries with their own relations are held in four tables.
 * CreateXml writes them out as RECORD, RELATION, SLAVES and SLAVE elements by string
 * concatenation. FillInstance reads the same shape back. FillMaster must run before FillEntries,
 * because slave relations take their subject number from the SUBJECTID attribute on the element
 * that wraps SLAVES. The nested DataTable subclasses fix the column sets and produce the escaped
 * attribute strings.
 */
using System;
using System.Data;
using System.Security;
using System.Xml;
using System.Xml.Serialization;


public class NInstance
{
	/// <summary>
	/// Holds one row; the properties, AddAttribute and GetAtString all read or write Rows[0].
	/// </summary>
	public DataTableMst Master;
	public DataTable Entries;
	/// <summary>
	/// Rows filled from master XML get cislo_objektu 0. Rows in EntriesRelations get the ENTRYID of
	/// their slave, which is how CreateXml finds each slave's relations again.
	/// </summary>
	public DataTableRel MasterRelations;
	public DataTableRel EntriesRelations;
	
	public NInstance()
	{ }
	
	/// <summary>
	/// Creates Master with its typed columns and fills only five of them; CLASSNAME, FOLDERNAME and
	/// GUNID stay DBNull, so their properties return an empty string.
	/// </summary>
	public NInstance(int classID, int folderID, int subjectID, string name, string reference )
	{
		Master = new DataTableMst("Master");
		DataRow drMaster = Master.NewRow();
		drMaster["CLASSID"] = classID;
		drMaster["FOLDERID"] = folderID;
		drMaster["SUBJECTID"] = subjectID;
		drMaster["NAME"] = name;
		drMaster["REFERENCE"] = reference;
		Master.Rows.Add(drMaster);
	}


	/// <summary>
	/// The int properties cast the stored value directly, so they require Master to hold a row with
	/// those columns set; DBNull throws InvalidCastException.
	/// </summary>
	public int ClassID { get { return (int)Master.Rows[0]["CLASSID"]; } }
	public string ClassName { get { return Master.Rows[0]["CLASSNAME"].ToString(); } }
	public int FolderID { get { return (int)Master.Rows[0]["FOLDERID"]; } }
	public string FolderName { get { return Master.Rows[0]["FOLDERNAME"].ToString();  } }
	public int SubejctID { get { return (int)Master.Rows[0]["SUBJECTID"]; } }
	public string Reference { get { return Master.Rows[0]["REFERENCE"].ToString(); } }
	public string Name { get { return Master.Rows[0]["NAME"].ToString(); } }
	public string GUNID { get { return Master.Rows[0]["GUNID"].ToString(); } }
	
	/// <summary>
	/// Adds a missing column using the DataTable default type, string, and stores the value in the
	/// single master row. GetAtString then writes it as one more attribute of RECORD.
	/// </summary>
	public void AddAttribute(string name, object value)
	{
		if (!Master.Columns.Contains(name))
			Master.Columns.Add(name);
		Master.Rows[0][name] = value;
	}
	
	/// <summary>
	/// Builds the RECORD element by string concatenation; attribute values are XML-escaped as they
	/// are inserted.
	/// </summary>
	public string CreateXml(bool generateEntries)
	{
		string rv = "";
		string rels = "";
		string slaves = "";
		// Consecutive relation rows with the same RELID and ORIENTATION share one RELATION
		// element. The opening tag is written when a row differs from the row before it, and the
		// closing tag when it differs from the row after it. Rows (5,L),(5,L),(7,R) give one
		// RELATION 5 holding two RECORDs, then one RELATION 7 holding one RECORD.
		if (MasterRelations != null)
			for (int i = 0; i < MasterRelations.Rows.Count; i++)
			{
  				// A row without SUBJECTID has no target record, so it becomes an empty
  				// self-closing RELATION and takes no part in the grouping.
  				if (MasterRelations.Rows[i]["SUBJECTID"].ToString() == "")
					rels += "<RELATION " + MasterRelations.GetRelationAtString(i) + "/>";
				else
				{
					if (MasterRelations.Rows[i]["RELID"].ToString() != _previousValue(MasterRelations, i, "RELID") || MasterRelations.Rows[i]["ORIENTATION"].ToString() != _previousValue(MasterRelations, i, "ORIENTATION"))
						rels += "<RELATION " + MasterRelations.GetRelationAtString(i) + ">";
					rels += "<RECORD " + MasterRelations.GetRecordAtString(i) + "/>";
					if (MasterRelations.Rows[i]["RELID"].ToString() != _nextValue(MasterRelations, i, "RELID") || MasterRelations.Rows[i]["ORIENTATION"].ToString() != _nextValue(MasterRelations, i, "ORIENTATION"))
						rels += "</RELATION>";
				}
			}
		// Each Entries row becomes a SLAVE element whose attributes are all of its columns in
		// column order. EntriesRelations must not be null once Entries has rows.
		if (Entries != null && generateEntries)
			if (Entries.Rows.Count > 0)
			{
				slaves += "<SLAVES>";
				for (int row = 0; row < Entries.Rows.Count; row++)
				{
					slaves += "<SLAVE ";
					for (int c = 0; c < Entries.Columns.Count; c++)
						slaves += Entries.Columns[c].ColumnName + "=\"" + SecurityElement.Escape(Entries.Rows[row][c].ToString()) + "\" ";
					slaves += ">";
					// Selects the relation rows whose cislo_objektu equals this slave's ENTRYID,
					// then groups them the same way as the master relations.
					DataRow[] relationsOfEntry = EntriesRelations.Select("cislo_objektu=" + Entries.Rows[row]["ENTRYID"].ToString());
					for (int i = 0; i < relationsOfEntry.Length; i++)
					{
		  				if (relationsOfEntry[i]["SUBJECTID"].ToString() == "")
							slaves += "<RELATION " + EntriesRelations.GetRelationAtString(relationsOfEntry[i]) + "/>";
						else
						{
							if (relationsOfEntry[i]["RELID"].ToString() != _previousValue(relationsOfEntry, i, "RELID") || relationsOfEntry[i]["ORIENTATION"].ToString() != _previousValue(relationsOfEntry, i, "ORIENTATION"))
								slaves += "<RELATION " + EntriesRelations.GetRelationAtString(relationsOfEntry[i]) + ">";
							slaves += "<RECORD " + EntriesRelations.GetRecordAtString(relationsOfEntry[i]) + "/>";
							if (relationsOfEntry[i]["RELID"].ToString() != _nextValue(relationsOfEntry, i, "RELID") || relationsOfEntry[i]["ORIENTATION"].ToString() != _nextValue(relationsOfEntry, i, "ORIENTATION"))
								slaves += "</RELATION>";
						}
					}
					slaves += "</SLAVE>";
				}
				slaves += "</SLAVES>";
			}
        
		// Master attributes go on the outer RECORD, followed by relations and then slaves.
		rv = "<RECORD " + Master.GetAtString() + ">";
		rv += rels;
		rv += slaves;
		rv += "</RECORD>";
		return rv;
	}
	
	private string _previousValue(DataTable table, int idx, string name)
	{  return _previousValue( table.Select("1=1"), idx, name);	}
	
	/// <summary>
	/// At the first index drs[-1] throws, and the catch turns that into an empty string, so the
	/// first row always opens a group. The same catch also covers an unknown column name.
	/// </summary>
	private string _previousValue(DataRow[] drs, int idx, string name)
	{
		try
		{
			return drs[idx - 1][name].ToString();
		}
		catch
		{ return "";	}
	}
	
	private string _nextValue(DataTable table, int idx, string name)
	{ return _nextValue( table.Select("1=1"), idx, name);	}
	
	/// <summary>
	/// Past the last row the index throws and an empty string is returned, so the last row always
	/// closes its group.
	/// </summary>
	private string _nextValue(DataRow[] drs, int idx, string name)
	{
		try
		{
			return drs[idx + 1][name].ToString();
		}
		catch
		{ return "";	}
	}
	
	/// <summary>
	/// GetElementsByTagName searches the root's descendants, not the root itself, so the RECORD
	/// must be nested inside a wrapper element.
	/// </summary>
	public void FillInstance(string xmlString)
	{
		XmlDocument xd = new XmlDocument();
		xd.LoadXml(xmlString);
		XmlElement root = xd.DocumentElement;
		XmlElement xeRecord = (XmlElement)root.GetElementsByTagName("RECORD")[0];
		FillInstance(xeRecord);
	}
	
	
	public void FillInstance(XmlElement xeRecord)
	{
		FillMaster(xeRecord);
		// Only the first SLAVES element found anywhere below the record is read.
		if (xeRecord.GetElementsByTagName("SLAVES").Count > 0)
			FillEntries((XmlElement)xeRecord.GetElementsByTagName("SLAVES")[0]);
	}
	
	public void FillMaster(XmlElement xeRecord)
	{
		if (Master == null)
			Master = new DataTableMst("Master");
		_FillXMLAttributes(Master, xeRecord);
		if (MasterRelations == null)
			MasterRelations = new DataTableRel("MasterRelations");
		// A missing SUBJECTID becomes 0. Master relations always get object number 0.
		_FillXMLRelation(MasterRelations, xeRecord.ChildNodes, xeRecord.HasAttribute("SUBJECTID") ? int.Parse(xeRecord.GetAttribute("SUBJECTID")) : 0, 0);
	}
	
	public void FillEntries(XmlElement xeSlaves)
	{
		if (Entries == null)
			Entries = new DataTableEnt("Entries");
		foreach (XmlNode slave in xeSlaves.GetElementsByTagName("SLAVE"))
		{
			_FillXMLAttributes(Entries, (XmlElement)slave);
			if (EntriesRelations == null)
				EntriesRelations = new DataTableRel("EntriesRelations");
			// Unlike FillMaster, this requires a SUBJECTID attribute on the SLAVES parent and an
			// ENTRYID on every SLAVE, or it throws.
			_FillXMLRelation(EntriesRelations, slave.ChildNodes, int.Parse(xeSlaves.ParentNode.Attributes["SUBJECTID"].Value), int.Parse(slave.Attributes["ENTRYID"].Value));
		}
	}
	
	private void _FillXMLAttributes(DataTable dt, XmlElement xeRecord)
	{
		foreach (XmlAttribute x in xeRecord.Attributes)
			if (!dt.Columns.Contains(x.Name))
				dt.Columns.Add(x.Name);
		// Master is cleared so it keeps one row; other tables gain one row per call, one per
		// SLAVE.
		if (dt.Rows.Count > 0 && dt.TableName == "Master")
			dt.Rows.Clear();
		DataRow dr = dt.NewRow();
		foreach (XmlAttribute x in xeRecord.Attributes)
			dr[x.Name] = x.Value;
		dt.Rows.Add(dr);
	}
	
	/// <summary>
	/// Only direct children named RELATION are read, but every RECORD below each of them becomes
	/// one row.
	/// </summary>
	private void _FillXMLRelation(DataTableRel dtr , XmlNodeList xnRelations, int cisloSubj, int cisloObj)
	{
		foreach (XmlNode xnRelation in xnRelations)
		if (xnRelation.Name == "RELATION")
			foreach (XmlNode xnRecord in ((XmlElement)xnRelation).GetElementsByTagName("RECORD"))
			{
				DataRow dr = dtr.NewRow();
				dr["cislo_subjektu"] = cisloSubj;
				dr["cislo_objektu"] = cisloObj;
				// Relation attributes are set first and record attributes second, so a name
				// present on both keeps the record's value. Every attribute name must already be a
				// DataTableRel column, or the assignment throws.
				foreach (XmlAttribute xa in xnRelation.Attributes)
					dr[xa.Name] = xa.Value;
				foreach (XmlAttribute xa in xnRecord.Attributes)
					dr[xa.Name] = xa.Value;
				dtr.Rows.Add(dr);
			}
	}
	
	public class DataTableMst : DataTable
	{
		public DataTableMst(string tableName)
		{
			TableName =tableName;
			this.Columns.Add("CLASSID", typeof(int));
			this.Columns.Add("CLASSNAME", typeof(string));
			this.Columns.Add("FOLDERID", typeof(int));
			this.Columns.Add("FOLDERNAME", typeof(string));
			this.Columns.Add("SUBJECTID", typeof(int));
			this.Columns.Add("GUNID", typeof(string));
			this.Columns.Add("REFERENCE", typeof(string));
			this.Columns.Add("NAME", typeof(string));
		}
		
		/// <summary>
		/// Writes every column of row 0 as name="value" followed by a space, with values
		/// XML-escaped; the column order sets the attribute order.
		/// </summary>
		public string GetAtString()
		{
			string rv = "";
			for (int c = 0; c < Columns.Count; c++)
				rv += Columns[c].ColumnName + "=\"" + SecurityElement.Escape(Rows[0][c].ToString()) + "\" ";
			return rv;
		}
	}
	
	public class DataTableEnt : DataTable
	{
		public DataTableEnt(string tableName)
		{
			TableName = tableName;
			this.Columns.Add("ROW", typeof(int));
			this.Columns.Add("ENTRYID", typeof(int));
		}
		
		public string GetAtString(int row)
		{
			string rv = "";
			for (int c = 0; c < Columns.Count; c++)
				rv += Columns[c].ColumnName + "=\"" + SecurityElement.Escape(Rows[row][c].ToString()) + "\" ";
			return rv;
		}
	}
	
	public class DataTableRel : DataTable
	{
		/// <summary>
		/// cislo_subjektu and cislo_objektu are bookkeeping keys that neither attribute writer
		/// below outputs.
		/// </summary>
		public DataTableRel(string tableName)
		{
			TableName = tableName;
			this.Columns.Add("RELID", typeof(int));
			this.Columns.Add("ORIENTATION", typeof(string));
			this.Columns.Add("RELNAME", typeof(string));
			this.Columns.Add("TRANSFORMATION", typeof(string));
			this.Columns.Add("cislo_subjektu", typeof(int));
			this.Columns.Add("cislo_objektu", typeof(int));
			this.Columns.Add("CLASSID", typeof(int));
			this.Columns.Add("CLASSNAME", typeof(string));
			this.Columns.Add("SUBJECTID", typeof(int));
			this.Columns.Add("GUNID", typeof(string));
			this.Columns.Add("NAME", typeof(string));
			this.Columns.Add("REFERENCE", typeof(string));
			this.Columns.Add("FOLDERID", typeof(int));
			this.Columns.Add("FOLDERNAME", typeof(string));
			this.Columns.Add("TIMESTAMP", typeof(string));
			this.Columns.Add("datum_vzniku", typeof(string));
			this.Columns.Add("last_update", typeof(string));
		}
		
		public string GetRelationAtString(int row)
		{  	return GetRelationAtString(Rows[row]);	}
		
		/// <summary>
		/// Writes the four relation-level attributes, escaped, with no trailing space.
		/// </summary>
		public string GetRelationAtString(DataRow dr)
		{
  			return "RELID=\"" + SecurityElement.Escape(dr["RELID"].ToString()) + "\" ORIENTATION=\"" + SecurityElement.Escape(dr["ORIENTATION"].ToString()) + "\" RELNAME=\"" + SecurityElement.Escape(dr["RELNAME"].ToString()) + "\" TRANSFORMATION=\"" + SecurityElement.Escape(dr["TRANSFORMATION"].ToString()) + "\"";
  		}
		
  		public string GetRecordAtString(int row)
		{  	return GetRecordAtString(Rows[row]); }
		
	
  		public string GetRecordAtString(DataRow dr)
		{
  			// Writes the eleven record-level attributes taken from a relation row, escaped.
  			return "CLASSID=\"" + SecurityElement.Escape(dr["CLASSID"].ToString()) + "\" CLASSNAME=\"" + SecurityElement.Escape(dr["CLASSNAME"].ToString()) + "\" SUBJECTID=\"" + SecurityElement.Escape(dr["SUBJECTID"].ToString()) + "\" GUNID=\"" + SecurityElement.Escape(dr["GUNID"].ToString()) + "\" NAME=\"" + SecurityElement.Escape(dr["NAME"].ToString())
  				 + "\" REFERENCE=\"" + SecurityElement.Escape(dr["REFERENCE"].ToString()) + "\" FOLDERID=\"" + SecurityElement.Escape(dr["FOLDERID"].ToString()) + "\" FOLDERNAME=\"" + SecurityElement.Escape(dr["FOLDERNAME"].ToString()) + "\" TIMESTAMP=\"" + SecurityElement.Escape(dr["TIMESTAMP"].ToString())
  				 + "\" datum_vzniku=\"" + SecurityElement.Escape(dr["datum_vzniku"].ToString()) + "\" last_update=\"" + SecurityElement.Escape(dr["last_update"].ToString()) + "\"";
  		}
		
	}
}
