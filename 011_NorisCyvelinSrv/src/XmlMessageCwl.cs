/*
 * Handles service-gate requests whose user data arrive as named datastores. Init loads them into a
 * dictionary keyed by table name, and the public insert_update and delete actions read from it.
 * insert_update takes an XML-serialized request from the first row of "params" and fills in the
 * first serial number. It runs the request through ServiceGateProcessor, then duplicates the
 * resulting record once for each remaining serial number. delete removes the listed records and
 * then queries each master table to report the ones still present. Database work runs in
 * transactions that are retried up to ten times on deadlock.
 */
using System;
using Noris.Srv;
using Noris.Srv.ServiceGate;
using System.Xml.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using Noris.Repo;
using System.Data;
using System.Collections.Generic;

namespace Noris.Cyvelin.Srv
{
	///  <summary>
	///  Třída zpracování dat evidencí
	///  </summary>
	internal class XmlMessageCwl : NrsCowley
	{
		/// <summary>
		/// Filled by _LoadDataStores during Init; insert_update and delete read it without a null
		/// check, so Init must run first.
		/// </summary>
		Dictionary<string, Datastore> _UserDataStores;

		///  <summary>
		///  Zpracování v tag INIT
		///  </summary>
		protected override void Init(NrsCowley.InitEventArgs e)
		{
			_LoadDataStores();
		}
		
		public void insert_update()
		{
			Datastore ds = null;

			if (_UserDataStores.ContainsKey("params"))
				ds = _UserDataStores["params"];

			if (ds != null && ds.Columns.Contains("message"))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(string));
				// Only row 0 of "params" is read; its message column holds an XML-serialized
				// string, which Deserialize turns back into the request text.
				StringReader reader = new StringReader(ds.Rows[0]["message"].ToString());
				ServiceGateProcessor procesor = new ServiceGateProcessor();

                string strXml = serializer.Deserialize(reader).ToString();


				// ResultSetClass is the class that NrsInstance.GetInstance uses later when
				// duplicating.
				if (ds.Columns.Contains("trida"))
					ResultSetClass = ds.GetItemInt32(0, "trida");


				#region Vkládání dle sériového čísla

				if (_UserDataStores.ContainsKey("serialNumbers") && _UserDataStores["serialNumbers"].Rows.Count > 0)
				{
					string serialNumber = _UserDataStores["serialNumbers"].GetItemString(0, "serial_number");

					// Only the first serial number goes into the request; with serials A, B and C
					// the request carries A, and B and C are made by duplication below.
					strXml = strXml.Replace("?serial_number?", serialNumber);
				}

				#endregion


				ResultSet.AddRange(_InsertUpdateOneRecord(procesor, strXml));


				if (ResultSet.Count > 0 && _UserDataStores.ContainsKey("serialNumbers"))
				{
					//Uložím si číslo subjketu pro založení nového
					int cisloSubjektu = ResultSet[0];

					//Řádek 0 je number. V XML je pole s povinnou hodnotou vyrobni_cislo. Takže s tímhle nemám obavinvou použít tuhle tabulku.
					for (int i = 1; i < _UserDataStores["serialNumbers"].Rows.Count; i++)
					{
						// Each serial gets its own transaction and up to ten attempts; a deadlock
						// retries, while other failures only warn and the loop moves to the next
						// serial.
						int attempts = 10;
						bool deadlock = true;

						while (deadlock && attempts > 0)
						{
							attempts--;
							deadlock = false;

							try
							{
								DbTransaction.Current.Begin();

								using (var instace = NrsInstance.GetInstance(ResultSetClass))
								{
									instace.Duplicate(cisloSubjektu);
									instace.DataContainer.SetItem(instace.Master, 0, "vyrobni_cislo", _UserDataStores["serialNumbers"].GetItemString(i, "serial_number"));
									instace.Update();
									ResultSet.AddWhenNotExists(instace.RecordNumber);
								}

								DbTransaction.Current.SetComplete();
							}
							catch (NrsException)
							{
								// Inside an outer transaction the error is rethrown to the caller
								// instead of being reduced to a warning.
								if (DbTransaction.Current.IsNested)
								{
									throw;
								}

								Message.Warning("Nepodařilo se uložit položku s výrobním číslem %0.", _UserDataStores["serialNumbers"].GetItemString(i, "serial_number"));
							}
							catch (Exception exc)
							{
								if (DbTransaction.Current.IsNested)
								{
									throw;
								}
								// A retry happens only while attempts remain, so after the tenth
								// failed attempt the item gets the warning instead.
								if ((Globals.IsDeadlock(exc) && attempts > 0))
								{
									// 10 - attempts numbers the attempt that just failed: the
									// first pass lowers attempts to 9, giving 1.
									Message.Info("Deadlock při %0. pokusu.", 10 - attempts);
									deadlock = true;
								}
								else
								{
									Message.Warning("Nepodařilo se uložit položku s výrobním číslem %0.", _UserDataStores["serialNumbers"].GetItemString(i, "serial_number"));
								}
							}
							finally
							{
								// End runs on every path, including each retry.
								DbTransaction.Current.End();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends one request and returns the SUBJECTID of every RECORD in a SUCCESS response; a
		/// FAIL response logs its DETAIL/TEXT and returns an empty array. Any non-deadlock error is
		/// warned about and rethrown.
		/// </summary>
		Int32Array _InsertUpdateOneRecord(ServiceGateProcessor procesor, string xmlIn)
		{
			Int32Array currentResultSet = new Int32Array();


			int attempts = 10;
			bool deadlock = true;
			while (deadlock && attempts > 0)
			{
				attempts--;
				deadlock = false;

				try
				{
					DbTransaction.Current.Begin();

                    XDocument xmlResponse = XDocument.Parse(procesor.ProcessRequest(xmlIn));
					// Other STATE values match no case and add nothing; a missing
					// INSERTUPDATERESULT element throws, which the catch reports and rethrows.
					switch (xmlResponse.Element("INSERTUPDATERESULT").Attribute("STATE").Value)
					{
						case "SUCCESS":
							currentResultSet.AddRange(xmlResponse.Element("INSERTUPDATERESULT").Descendants("RECORD").Select(rec => Convert.ToInt32(rec.Attribute("SUBJECTID").Value)));
							break;

						case "FAIL":
							{
								XElement textElement = xmlResponse.Root.Element("DETAIL")?.Element("TEXT");
								if (textElement != null && !string.IsNullOrEmpty(textElement.Value))
									Message.Error(textElement.Value.Trim());
								break;
							}
					}


					DbTransaction.Current.SetComplete();

				}
				catch (Exception exc)
				{
					// A nested transaction never retries here.
					if (!DbTransaction.Current.IsNested && Globals.IsDeadlock(exc) && attempts > 0)
					{
						Message.Info("Deadlock při %0. pokusu.", 10 - attempts);
						deadlock = true;
					}
					else
					{
						Message.Warning("Nepodařilo se uložit záznam: " + exc.Message);
						throw;
					}
				}
				finally
				{
					DbTransaction.Current.End();
				}
			}

			return currentResultSet;
		}

		public void delete()
		{
			if (_UserDataStores.ContainsKey("delete"))
			{
				var messageCont = new MessageContainer();

				foreach (DataRow row in _UserDataStores["delete"].Rows)
				{
					int classNumber = Datastore.GetItemInt32(row, "trida");
					int recordNumber = Datastore.GetItemInt32(row, "zaznam");

                    // Read before the delete so the failure message can still name the document.
                    var reference = SqlSelect.GetReference(recordNumber, classNumber);

					try
					{
						NrsInstance.Delete(classNumber, recordNumber);
					}
					catch (Noris.Srv.NrsException)
					{

					}
					finally
					{

                        // Success is judged by re-querying the master table, not by the ignored
                        // exception; a result other than 0 counts as the record still existing.
                        var idColumn = Classes.IsSubject(classNumber) ? "cislo_subjektu" : "cislo_nonsubjektu";

                        var sql = "SELECT " + idColumn + " FROM " + Classes.GetMasterTable(classNumber) + " WHERE " + idColumn + " = " + Format.ToSql(recordNumber);

                        var recordID = SqlSelect.GetInt32(sql, 0);

                        if (recordID != 0)
                            messageCont.Add("Doklad %0 se nepodařilo smazat", reference);
					}
				}

				// All failures are reported together in one warning after the loop.
				if (messageCont.Count > 0)
					Message.Warning(messageCont);
			}
		}

		void _LoadDataStores()
		{
			_UserDataStores = new Dictionary<string, Datastore>();
			//Načtení uživatelských dat
			if (ServiceGateInputUserData != null)
			{
				List<Datastore> dataStores = ServiceGateInputUserData.GetDatastores();
				if (dataStores.Count > 0)
				{
					foreach (Datastore item in dataStores)
					{
						// Keys are table names, so two datastores with the same name make Add
						// throw.
						_UserDataStores.Add(item.TableName, item);
					}
				}
			}
		}
	}
}
