/*
 * Reads a web service reply element into typed results. The root STATE attribute gives the overall
 * state. Record IDs come from RECORD elements, the output parameter table from OUTPUTPARAMS, error
 * texts from DETAIL, and state, ID and texts from the first auditlog element.
 * Warning_Error_Message runs last because it reads those properties to build Messages. The string
 * constructor also keeps the raw text and parses it only when it is non-empty.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;
using System.Text.RegularExpressions;


namespace XmlCommunicator
{
	/// <summary>
	/// Třída obsluhuje výsledky z webové služby.
	/// </summary>
	
	public class XmlResult
	{

		#region Members

		/// <summary>
		/// Stays 0 when there is no auditlog element.
		/// </summary>
		private int _AuditlogID;
		/// <summary>
		/// Left at its default Success when there is no auditlog element or its state value is
		/// unknown. In that case Warning_Error_Message skips the auditlog texts.
		/// </summary>
		private AuditlogState _State;
		private ResultState _STATE;
		/// <summary>
		/// Stays null unless OUTPUTPARAMS holds a Datastore element.
		/// </summary>
		private DataTable _OutputParams;
		/// <summary>
		/// Filled once, at the end of parsing, by Warning_Error_Message.
		/// </summary>
		private hlaseni _Messages;
		private string _RawXML;

		/// <summary>
		/// Natypovaný výsledek pro message z auditlogu
		/// </summary>
		public struct hlaseni
		{
			/// <summary>
			/// detail
			/// </summary>
			public string Detail;
			/// <summary>
			/// hlášení z warning a error
			/// </summary>
			public string message;
			
		}


		#endregion
	
		#region Public Properties

		/// <summary>
		/// Texty z auditlogu k aplikační úrovni
		/// </summary>
		public string AuditlogTextApp
		{
			get { return _AuditlogTextApp; }
		}

		/// <summary>
		/// Texty z auditlogu k systémové úrovni
		/// </summary>
		public string AuditlogTextSys
		{
			get { return _AuditlogTextSys; }
		}

		/// <summary>
		/// ID auditlogu
		/// </summary>
		public int AuditlogID
		{
			get { return _AuditlogID; }
		}

		/// <summary>
		/// Stav auditlog
		/// </summary>
		public AuditlogState State
		{
			get { return _State; }
		}

		/// <summary>
		/// Stav výsledku
		/// </summary>
		public ResultState STATE
		{
			get { return _STATE; }
		}

		/// <summary>
		/// ID ovlivněných záznamů
		/// </summary>
		public ArrayList ResultedRecords
		{
			get { return _ResultedRecords; }
		}

		/// <summary>
		/// ID chybných záznamů
		/// </summary>
		public ArrayList Records
		{
			get { return _Records; }
		}

		/// <summary>
		/// Text o chybě k aplikační úrovni
		/// </summary>
		public string FailTextApp
		{
			get { return _FailTextApp; }
		}

		/// <summary>
		/// Text o chybě k systémové úrovni
		/// </summary>
		public string FailTextSys
		{
			get { return _FailTextSys; }
		}

		/// <summary>
		/// Kompletní text o chybě k aplikační úrovni
		/// </summary>
		public string FailTextAppDetail
		{
			get { return _FailTextAppDetail; }
		}

		/// <summary>
		/// Kompletní text o chybě k systémové úrovni
		/// </summary>
		public string FailTextSysDetail
		{
			get { return _FailTextSysDetail; }
		}

		/// <summary>
		/// Databázová tabulka s výstupními parametry klientské zprávy.
		/// </summary>
		public DataTable OutputParams
		{
			get { return _OutputParams; }
		}

		/// <summary>
		/// Vrací počet rádků v OutputParams
		/// </summary>
		public string OuputParamsRowCount
		{
			// The part of the Datastore TableName after '#', or empty when there is none.
			get { return _OuputParamsRowCount; }
		}
		/// <summary>
		/// Natypovaný výsledek - error, warning
		/// </summary>
		public hlaseni Messages
		{
			get { return _Messages; }
		}
		/// <summary>
		/// Vrací nepraskovaný xml
		/// </summary>
		public string RawXML
		{
			// Null when the result was built from an XmlElement.
			get { return _RawXML; }
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Starting from empty strings lets the parser append with += without null checks.
		/// </summary>
		private string _AuditlogTextApp = "";
		private string _AuditlogTextSys = "";
		/// <summary>
		/// Both lists hold SUBJECTID attribute strings. An element without that attribute adds an
		/// empty string.
		/// </summary>
		private ArrayList _ResultedRecords = new ArrayList();
		private ArrayList _Records = new ArrayList();
		private string _FailTextApp = "";
		private string _FailTextSys = "";
		private string _FailTextAppDetail = "";
		private string _FailTextSysDetail = "";
		private string _OuputParamsRowCount = string.Empty;

		#endregion

		#region Public Enumerations

		/// <summary>
		/// Stav auditlogu
		/// </summary>
		public enum AuditlogState
		{

			Success,
			SuccessWithWarning,
			SuccessWithError,
			Fail,
			/// <summary>
			/// Aliases share their targets' values, so Information and OK are 0, Warning is 1, and
			/// Error, XmlErrorState and ugNotOK are 3. Question follows ugNotOK and so gets 4.
			/// </summary>
			Information = Success, OK = Success, Warning = SuccessWithWarning, Error = Fail, XmlErrorState = Fail, ugNotOK = Fail, Question

		}
		
		/// <summary>
		/// Stav výsledku
		/// </summary>
		public enum ResultState
		{

			SUCCESS,
			FAIL,
			/// <summary>
			/// All aliases equal SUCCESS, so FAIL (1) is the only other value.
			/// </summary>
			OK = SUCCESS, DataOK = SUCCESS, RUN_OK = SUCCESS, Success = SUCCESS

		}

		#endregion

		#region Constructors

		/// <summary>
		/// Vytvoří výsledek webové služby.
		/// </summary>
		/// <param name="mainElement">Element, ze kterého se odečítají výsledky.</param>
		public XmlResult(XmlElement mainElement)
		{
			_XmlResult(mainElement);			
		}

		/// <summary>
		/// Vytvoří výsledek webové služby.
		/// </summary>
		/// <param name="xml">XML výstup vrácený webovou službou.</param>
		public XmlResult(string xml)
		{
			// For null or empty xml nothing is parsed: STATE stays SUCCESS and Messages keeps null
			// fields.
			_RawXML = xml;

			if (!string.IsNullOrEmpty(_RawXML))
			{
				XmlDocument xd = new XmlDocument();
				// No resolver, so external DTDs or entities in the reply are not fetched.
				xd.XmlResolver = null;
				xd.LoadXml(_RawXML);
				_XmlResult(xd.DocumentElement);
			}
		}
		#endregion

		#region Private Methods

		private void _XmlResult(XmlElement mainElement)
		{
			string attrLevel = "";
			string attrSeverity;
			XmlElement xe;
			XmlElement xeLevel;
			XmlNodeList xnlResultedRecords;

			// Only the exact text SUCCESS counts as success; a missing attribute reads as empty
			// and gives FAIL.
			switch (mainElement.GetAttribute("STATE"))
			{
				case "SUCCESS":
					_STATE = ResultState.SUCCESS;
					break;
				case "FAIL":
					_STATE = ResultState.FAIL;
					break;
				default:
					_STATE = ResultState.FAIL;
					break;
			}

			// Without RESULTEDRECORDS, every RECORD anywhere below a non-RUNRESULT root is taken,
			// including those inside DETAIL that also go into Records.
			xnlResultedRecords = mainElement.GetElementsByTagName("RESULTEDRECORDS");
			if (xnlResultedRecords.Count > 0)
			{
				xe = (XmlElement)xnlResultedRecords[0];
				foreach (XmlElement xeItem in xe.GetElementsByTagName("RECORD"))
					_ResultedRecords.Add(xeItem.GetAttribute("SUBJECTID"));
			}
			else if (mainElement.Name != "RUNRESULT")
			{
				foreach (XmlElement xeItem in mainElement.GetElementsByTagName("RECORD"))
					_ResultedRecords.Add(xeItem.GetAttribute("SUBJECTID"));
			}

			xnlResultedRecords = mainElement.GetElementsByTagName("OUTPUTPARAMS");
			if (xnlResultedRecords.Count > 0)
				_FillOutputParams(xnlResultedRecords);
			
			xnlResultedRecords = mainElement.GetElementsByTagName("DETAIL");
			if (xnlResultedRecords.Count > 0)
			{
				foreach (XmlElement xeItem in xnlResultedRecords)
				{
					xeLevel = (XmlElement)xeItem;
					attrLevel = xeLevel.GetAttribute("LEVEL");
					// LEVEL APPLICATION feeds the application text and any other LEVEL the system
					// text. Detail TEXT children are kept only for APPLICATION or SYSTEM.
					if (attrLevel == "APPLICATION")
						_FailTextApp += xeLevel.GetAttribute("errorMessage") + "\r\n";
					else
						_FailTextSys += xeLevel.GetAttribute("errorMessage") + "\r\n";
					foreach (XmlElement xeTexts in xeLevel.ChildNodes)
					{
						if (xeTexts.Name == "TEXT" && attrLevel == "APPLICATION")
							_FailTextAppDetail += xeTexts.InnerText + "\r\n";
						else if (xeTexts.Name == "TEXT" && attrLevel == "SYSTEM")
							_FailTextSysDetail += xeTexts.InnerText + "\r\n";
						if (xeTexts.Name == "RECORD")
							_Records.Add(xeTexts.GetAttribute("SUBJECTID"));
					}
				}
			}

			xnlResultedRecords = mainElement.GetElementsByTagName("auditlog");
			if (xnlResultedRecords.Count > 0)
			{
				// Only the first auditlog element is read.
				xe = (XmlElement)xnlResultedRecords[0];
				switch (xe.GetAttribute("state"))
				{
					case "success":
						_State = AuditlogState.Success;
						break;
					case "successWithWarning":
						_State = AuditlogState.SuccessWithWarning;
						break;
					case "successWithError":
						_State = AuditlogState.SuccessWithError;
						break;
					case "fail":
						_State = AuditlogState.Fail;
						break;
					case "failure":
						_State = AuditlogState.Fail;
						break;
				}
				_AuditlogID = Convert.ToInt32(xe.GetAttribute("id"));
				foreach (XmlElement xeEntry in xe.GetElementsByTagName("entry"))
				{
					xeLevel = (XmlElement)xeEntry;
					attrLevel = xeLevel.GetAttribute("level");
					attrSeverity = xeLevel.GetAttribute("severity");
					foreach (XmlNode xelText in xeLevel.ChildNodes)
					{
						// Each entry text is prefixed with its severity: severity error and text
						// Bad value give "(error) Bad value\r\n". Warning_Error_Message later
						// splits on these prefixes.
						if (xelText.Name == "text" && attrLevel == "application")
							_AuditlogTextApp += "(" + attrSeverity + ") " + xelText.InnerText + "\r\n";
						else if (xelText.Name == "text" && attrLevel == "system")
							_AuditlogTextSys += "(" + attrSeverity + ") " + xelText.InnerText + "\r\n";
					}

				}
			}
			// Must run after all the texts above are filled, since it reads them through this
			// object's properties.
			Warning_Error_Message(this, out _Messages);
		}



		private void _FillOutputParams(XmlNodeList xnl)
		{
		    try
		    {
		        if (xnl.Count > 0)
		        {
		            // Only the first OUTPUTPARAMS and its first Datastore are used.
		            XmlNodeList dataStore = ((XmlElement) xnl[0]).GetElementsByTagName("Datastore");
		            if (dataStore.Count > 0)
		            {
		                // For example, TableName "Orders#15" names the table Orders and sets the
		                // row count text to 15.
		                string[] tableNameItems = ((XmlElement) dataStore[0]).GetAttribute("TableName").Split('#');
		                this._OutputParams = new DataTable(tableNameItems[0]);
		                if (tableNameItems.Length > 1)
		                    _OuputParamsRowCount = tableNameItems[1];
		                XmlNodeList dataStoreDefinition = ((XmlElement) dataStore[0]).GetElementsByTagName("Definition");
		                if (dataStoreDefinition.Count > 0)
		                {
		                    XmlNodeList dataStoreDefinitionColumns =
		                        ((XmlElement) dataStoreDefinition[0]).GetElementsByTagName("Columns");
		                    if (dataStoreDefinitionColumns.Count > 0)
		                    {
		                        XmlNodeList dataStoreDefinitionColumn =
		                            ((XmlElement) dataStoreDefinitionColumns[0]).GetElementsByTagName(
		                                "Column");
		                        foreach (XmlElement dataStoreDefinitionColumnItem in dataStoreDefinitionColumn)
		                        {
		                            string colName = dataStoreDefinitionColumnItem.GetAttribute("Name");
		                            string colType = dataStoreDefinitionColumnItem.GetAttribute("DataType");
		                            // Every column needs both Name and DataType, otherwise the
		                            // whole parse fails.
		                            if (!String.IsNullOrEmpty(colName) && !String.IsNullOrEmpty(colType))
		                            {
		                                _OutputParams.Columns.Add(colName, XmlCommunicator.XmlDataTypeNameInverse(colType));
		                            }
		                            else
		                                throw new XmlCommunicator.UnsuccessfulXmlDataException(
		                                    "Chyba při zpracování výstupních parametrů XML zprávy.",
		                                    "Definice columnu neobsahuje název nebo datový typ.", null);
		                        }
		                    }
		                }
		                XmlNodeList dataStoreDataRows = ((XmlElement) dataStore[0]).GetElementsByTagName("DataRows");
		                if (dataStoreDataRows.Count > 0)
		                {
		                    XmlNodeList dataStoreDataRow =
		                        ((XmlElement) dataStoreDataRows[0]).GetElementsByTagName("DataRow");
		                    foreach (XmlElement dataStoreDataRowItem in dataStoreDataRow)
		                    {
		                        DataRow row = OutputParams.NewRow();
		                        foreach (DataColumn col in OutputParams.Columns)
		                        {
		                            // A cell is the first descendant element named like the
		                            // column. A missing cell or IsNull="True" leaves that column
		                            // at its default value.
		                            XmlNodeList rowCell = dataStoreDataRowItem.GetElementsByTagName(col.ColumnName);
		                            if (rowCell.Count > 0)
		                            {
		                                XmlElement rowCellItem = (XmlElement) rowCell[0];
		                                if (rowCellItem.GetAttribute("IsNull") != "True")
		                                {
		                                    if (col.DataType == typeof (byte[]))
		                                        row[col.ColumnName] = Convert.FromBase64String(rowCellItem.InnerText);
		                                    else
		                                        row[col.ColumnName] = Convert.ChangeType(rowCellItem.InnerText,
		                                                                                 col.DataType,
		                                                                                 System.Globalization.
		                                                                                     CultureInfo.
		                                                                                     InvariantCulture);
		                                }
		                            }
		                        }
		                        _OutputParams.Rows.Add(row);
		                    }
		                }
		                foreach (DataColumn col in _OutputParams.Columns)
		                {
		                    // Decoding comes after the rows because cells are looked up by the
		                    // encoded element names; for example, Order_x0020_Date becomes Order
		                    // Date.
		                    col.ColumnName = System.Xml.XmlConvert.DecodeName(col.ColumnName);
		                }
		            }
		        }
		    }
		    catch (Exception ex)
		    {
		        // Any failure, including a bad column or cell conversion, is rethrown with the
		        // original message and inner exception.
		        throw new XmlCommunicator.UnsuccessfulXmlDataException(
		            "Chyba při zpracování výstupních parametrů XML zprávy.", ex.Message, ex);
		    }
		}

		/// <summary>
		/// Ověří, zda chybová hláška (message, detail) obsahuje jiné než prázdné znaky
		/// </summary>
		/// <param name="message">Řetezec pro ověřeni</param>
		/// <returns></returns>
		public bool IsNotEmpty(string message)
		{
			if(string.IsNullOrEmpty(message))
				return false;
			Regex regexp;
			// True when the text holds at least one word character. For example, "\r\n" and " - "
			// give false and "ok" gives true.
			regexp = new Regex(@".*\w+.*");
			return regexp.IsMatch(message);
		}



		/// <summary>
		/// Vrací detail z auditlogu nebo z fail textu
		/// </summary>
		/// <param name="result"></param>
		/// <param name="msg"></param>
		private void Warning_Error_Message(XmlResult result, out hlaseni msg)
		{
			msg.message = msg.Detail = String.Empty;
			if(result.State != AuditlogState.Success)
			{
				// Only the application texts are scanned, for the severity prefixes added while
				// parsing entries.
				MatchCollection matches = Regex.Matches(result.AuditlogTextApp, @"(\(error\))|(\(info\))|(\(warning\))");

				if(matches.Count > 0)
				{
                    string todisplay = "";
				    string todisplay2 = "";

				    for (int i = 0;  i < matches.Count; i++)
					{
				        var m = matches[i];
				        // Each (error) or (warning) segment runs from after its prefix to the
				        // start of the next prefix or the end of the text. (info) prefixes only
				        // serve as boundaries. For example, "(warning) W1\r\n(error) E1\r\n" finds
				        // warning at 0 and error at 14, giving " W1\r\n" and " E1\r\n".
				        if (m.Value.Equals("(error)") || m.Value.Equals("(warning)"))
				        {
				            var l = m.Index + m.Value.Length; //cislo indexu
				            var next = i + 1 < matches.Count ? matches[i + 1].Index : result.AuditlogTextApp.Length; //konec textu (\n)
				            if (m.Value.Equals("(error)"))
				            {
				                todisplay = todisplay + result.AuditlogTextApp.Substring(l, next - l);

				            }
				            else
				            {
				                todisplay2 = todisplay2 + result.AuditlogTextApp.Substring(l, next - l);
				            }
                        }
				    }
					// Errors come first, so the example above gives " E1\r\n W1\r\n".
					msg.message = todisplay + todisplay2;
				}
				msg.Detail = result.AuditlogTextApp + "\r\n" + result.AuditlogTextSys;
			}
			// Used when the auditlog gave no word characters and the state is FAIL. The first
			// non-empty of FailTextApp, FailTextAppDetail, FailTextSys and FailTextSysDetail
			// becomes the message, and Detail is replaced by the detail texts.
			if (!result.IsNotEmpty(msg.message) && result.STATE == XmlResult.ResultState.FAIL)
			{
				if (result.IsNotEmpty(result.FailTextApp))
					msg.message = result.FailTextApp;
				else if (result.IsNotEmpty(result.FailTextAppDetail))
					msg.message = result.FailTextAppDetail;
				else if (result.IsNotEmpty(result.FailTextSys))
					msg.message = result.FailTextSys;
				else if (result.IsNotEmpty(result.FailTextSysDetail))
					msg.message = result.FailTextSysDetail;
				msg.Detail = result.FailTextAppDetail + "\r\n" + result.FailTextSysDetail;
				
			}
		}

		#endregion

	}

}
