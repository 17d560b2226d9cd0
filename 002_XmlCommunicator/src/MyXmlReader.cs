/*
 * Turns an XML document that begins with an inline XML Schema into DataTable rows in one forward
 * pass over a single XmlTextReader. A constructor first scans the schema and builds an empty
 * column structure from the xs:element that carries the table name. Read then continues from the
 * same reader position, filling the public Row for each element named like the table.
 * ReadToDataTable runs that loop over a string, and Close releases everything and deletes the file
 * if one was opened by path.
 */
using System;
using System.Xml;
using System.Data;
using System.IO;
using System.Globalization;

namespace XmlCommunicator
{
	/// <summary>
	/// XmlReader pro serializaci do DataTable
	/// </summary>
	/// <remarks>
	/// Nepodporované typy
	///  xs:base64Binary
	/// </remarks>
	public class MyXmlReader
	{
		/// <summary>
		/// Shared by the schema scan and Read, so data rows are only found after the reader has
		/// passed the schema.
		/// </summary>
		private XmlTextReader _Xtr = null;
		private DataTable _DtStructure;
		private string _Url;
		/// <summary>
		/// Used twice: to find the schema xs:element that starts the column list, and as the
		/// element name of each data row.
		/// </summary>
		private string _TableName = "Table1";
		/// <summary>
		/// Holds the current record after Read returns true; each record gets a new DataRow, and
		/// Close sets it to null.
		/// </summary>
		public DataRow Row;

		public static DataTable ReadToDataTable(string xml, string TableName)
		{
		    try
		    {
		        XmlTextReader xtr = new XmlTextReader(new StringReader(xml));
		        xtr.XmlResolver = null;
		        MyXmlReader xreader = new MyXmlReader(xtr, TableName);
		        // The structure table never holds rows, so the copy starts with the columns only.
		        DataTable ResultTable = xreader._DtStructure.Copy();
		        while (xreader.Read())
		        {
		            // Only the values are added, because Row belongs to the structure table, not
		            // to ResultTable.
		            ResultTable.Rows.Add(xreader.Row.ItemArray);
		        }
		        return ResultTable;
		    }
		    catch (Exception ex)
		    {
		        throw new XmlCommunicator.UnsuccessfulXmlDataException("Chyba při parsování výstupního XML.", ex.Message,
		            ex);
		    }
		}

		/// <summary>
		/// Otevře XML soubor na zadané adrese. Soubor se při volání Close smaže.
		/// XmlSchema pro strukturu DataTable MUSÍ být na začátku XML.
		/// </summary>
		/// <param name="url">Adresa XML souboru.</param>
		public MyXmlReader(string url)
		{
			// Kept only so that Close can delete this file.
			_Url = url;
			_MyXmlReader(new XmlTextReader(url));
		}
		

		public MyXmlReader(XmlTextReader xtr)
		{
			_MyXmlReader(xtr);
		}


		public MyXmlReader(XmlTextReader xtr, string tableName)
		{
			_TableName = tableName;
			_MyXmlReader(xtr);
		}


		public void _MyXmlReader(XmlTextReader xtr)
		{
			_Xtr = xtr;

			//ZISK STRUKTURY DATATABULKY
			_DtStructure = new DataTable(_TableName);

			while (_Xtr.Read())
			{
				if (_Xtr.NodeType == XmlNodeType.Element && _Xtr.Name == "xs:element")
				{
					//zise zacatku XmlSchema
					_Xtr.MoveToAttribute("name");
					if (_Xtr.Value == _TableName)
					{
						// Every xs:element after the one naming the table becomes a column until
						// </xs:schema> is reached. Returning there leaves the reader just past the
						// schema, where Read continues.
						while (_Xtr.Read())
						{
							if (_Xtr.NodeType == XmlNodeType.EndElement && _Xtr.Name == "xs:schema")
								return;

							if (_Xtr.NodeType == XmlNodeType.Element && _Xtr.Name == "xs:element")
							{   //zisk informaci o sloupci

								string name = "";
								string type = "";
								string length = "";
								bool allowNull = false;

								_Xtr.MoveToAttribute("name");
								name = _ConvertString(_Xtr.Value);

								_Xtr.MoveToAttribute("msprop:AllowDBNullFromDB");
								// Only the exact text True makes the column nullable.
								allowNull = _Xtr.Value == "True";

								if (_Xtr.MoveToAttribute("type"))
								{
									type = _Xtr.Value;
								}
								else
								{
									// With no type attribute, the type is the base of the first
									// nested xs:restriction and the length is the first
									// xs:maxLength after it. For example, base xs:string with
									// maxLength 50 gives a string column with MaxLength 50.
									while (_Xtr.Read())
									{
										if (_Xtr.NodeType == XmlNodeType.Element && _Xtr.Name == "xs:restriction")
										{
											_Xtr.MoveToAttribute("base");
											type = _Xtr.Value;

											while (_Xtr.Read())
											{
												if (_Xtr.NodeType == XmlNodeType.Element && _Xtr.Name == "xs:maxLength")
												{
													_Xtr.MoveToAttribute("value");
													length = _Xtr.Value;
													break;
												}
											}
											break;
										}
									}
								}
								// Any other schema type, for example xs:boolean, becomes a string
								// column.
								switch (type)
								{
									case "xs:string":
										_DtStructure.Columns.Add(name, typeof (string));
										break;
									
									case "xs:decimal":
										_DtStructure.Columns.Add(name, typeof(decimal));
										break;

									case "xs:int":
										_DtStructure.Columns.Add(name, typeof(int));
										break;

									case "xs:dateTime":
										_DtStructure.Columns.Add(name, typeof(DateTime));
										break;

									default:
										_DtStructure.Columns.Add(name, typeof (string));
										break;
								}
								if (length.Length > 0)
									_DtStructure.Columns[name].MaxLength = Convert.ToInt32(length);

								_DtStructure.Columns[name].AllowDBNull = allowNull;
							}
						}
					}
				}
			}
			xtr.ResetState();
		}

		/// <summary>
		/// Z ctene hodnoty = string se vraci pozadovany datovy typ
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private object _GetValue(string name)
		{
			// Columns of int or any unlisted type get the raw text string.
			object val = _Xtr.Value;

			if (_DtStructure.Columns[name].DataType == typeof(DateTime))
			{
				val = DateTime.Parse(val.ToString());  
			}
			else if (_DtStructure.Columns[name].DataType == typeof(string))
			{
				val = _ConvertString(val.ToString());
			}
			else if(_DtStructure.Columns[name].DataType == typeof(decimal))
			{
				val = _ConvertToDecimal(val, (decimal)0);					
			}
			return val;
		}

		private string _ConvertString(string s)
		{
			return s.Replace("_x0020_", " ");
		}

		private decimal _ConvertToDecimal(object source, decimal def)
		{
			try
			{
				CultureInfo CIforDecimal = CultureInfo.InvariantCulture.Clone() as CultureInfo;
				CIforDecimal.NumberFormat.NumberDecimalSeparator = ".";
				// Commas become dots and are parsed with a dot separator, so "12,5" gives 12.5.
				// Unparsable text returns def.
				return Convert.ToDecimal(source.ToString().Replace(",", "."), CIforDecimal);
			}
			catch
			{
				return def;
			}
		}
		
		public bool Read()
		{
			while (_Xtr.Read())
			{
				// The end of input, not an element, ends the loop and gives false.
				if (_Xtr.NodeType == XmlNodeType.Element && _Xtr.Name == _TableName)
				{
					//nove DataRow
					string name = "";
					Row = _DtStructure.NewRow();

					while (_Xtr.Read())
					{
						// A node with the table name, normally its end element, closes the record
						// and returns it.
						if (_Xtr.Name == _TableName)
						{
							return true;						
						}

						//NodeType = Element: 
						//columnName
						if (_Xtr.NodeType == XmlNodeType.Element)
						{
							//clmnName
							name = _ConvertString(_Xtr.Name);
							
							// Each column element first gets null or its type's default (empty
							// string, 0, DateTime.MinValue). An empty element keeps that value,
							// while a following text node overwrites it.
							if (_DtStructure.Columns[name].AllowDBNull)
								Row[name] = DBNull.Value;
							else
							{
								if (_DtStructure.Columns[name].DataType == typeof(string))
									Row[name] = string.Empty;
								else if (_DtStructure.Columns[name].DataType == typeof(int))
									Row[name] = 0;
								else if (_DtStructure.Columns[name].DataType == typeof(decimal))
									Row[name] = (decimal)0;
								else if (_DtStructure.Columns[name].DataType == typeof(DateTime))
									Row[name] = DateTime.MinValue;
							}
						}

						//NodeType = Text: 
						//columnValue 
						if (_Xtr.NodeType == XmlNodeType.Text)
						{
							object val = _GetValue(name);

							// Text is converted before this check, so a text that fails to convert
							// throws even when it would not be stored.
							if (_Xtr.Value.Length > 0)
								Row[name] = val;
						}

					}
				}
			}
			return false;
		}


		public void Close()
		{
			_Xtr.Close();
			_Xtr = null;

			// Set only by the url constructor, so readers built from an XmlTextReader never delete
			// anything.
			if (!string.IsNullOrEmpty(_Url))
				System.IO.File.Delete(_Url);

			_DtStructure.Dispose();
			_DtStructure = null;
			Row = null;
		}
	}
}
