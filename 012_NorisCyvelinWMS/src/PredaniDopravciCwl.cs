/*
 * Hands selected shipments over to carriers through the Balikobot service, with an optional
 * expedition document per group. Init reads the warehouse into _sklad, which is used only for
 * label printing. PredaniDopravci loads the shipments and groups them by Balikobot account and
 * carrier, with finer grouping depending on the expedice_generovat mode. It passes each group to
 * _PredejZasilky, which runs one transaction per group. That method may create an expedition and
 * checks and links each shipment. It then posts the group's package ids as one order and writes
 * the returned order id and URLs back to the database. The remaining overrides fill the form's
 * code tables, validate its parameters and filter its relation picker.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Noris.Repo;
using static Noris.Repo.Classes;
using Noris.Srv;
using Noris.UI;
using Noris.UI.DataForm;
using static Noris.UI.Menu;
using Noris.Cyvelin.Srv;
using Noris.LCS.Base;
using Newtonsoft.Json;

namespace Noris.Cyvelin.WMS
{
	class PredaniDopravciCwl : NrsCowley
	{
		//variables

		private int _sklad;

		//protected functions

		protected override void Init(InitEventArgs e)
		{
			// In config mode no selection is required.
			if (!ConfigMode)
			{
				if ((RecordNumbers).Count < 1)
					Message.Error("GatWMS022290");
				//Cowley musi mit vstup (musi nekdo oznacit nejaka cisla）
			}

			#region Opatreni pro Service -> stejne pole a filter na nacitani dat
			// As a service, _sklad is taken from row 0 of any datastore named "params" that has a
			// "sklad" column, and a later one overwrites an earlier one. Otherwise it comes from
			// UserData. If no source supplies it, _sklad stays 0.
			if (ServiceGateInputUserData != null)
			{
				List<Datastore> dsBrowseData = ServiceGateInputUserData.GetDatastores();

				if (dsBrowseData.Count > 0)
				{
					foreach (Datastore ds in dsBrowseData)
					{

						if (ds.TableName.Equals("params"))
						{
							if (ds.Columns.Contains("sklad"))			_sklad = ds.GetItemInt32(0, "sklad");
						}
					}
				}

			}
			else
			{
				if (UserData.ContainsKey("sklad"))			_sklad = UserData.GetInt32("sklad");
			}

			#endregion
		}

		protected override void CheckParams(CheckParamsEventArgs e)
		{
			// The state and relation are required only when expeditions are generated, that is, in
			// any mode other than "N", which is also the default when the value is empty.
			if (Params.GetItemString(0, "expedice_generovat", "N") != "N")
			{
				if (Params.IsNull(0, "expedice_stav"))
					Message.Error("GatWMS022934");	// prázdný stav expedice
				if (Params.IsNull(0, "expedice_vztah"))
					Message.Error("GatWMS022935");	// prázdný vztah k zásilkám
			}
		}

		protected override void FormCodeTable(Object dataForm, CodeTableEventArgs e)
		{
			switch (e.ActualItem)
			{
				case "expedice_generovat":
					// These codes drive the grouping in PredaniDopravci and the expedition fields
					// set in _PredejZasilky.
					e.CodeTable.AddCodeTableItem("N", "Negenerovat", true);
					e.CodeTable.AddCodeTableItem("D", "Po dopravcích", true);
					e.CodeTable.AddCodeTableItem("S", "Po službách dopravců", true);
					e.CodeTable.AddCodeTableItem("P", "Po druzích přepravy", true);
					break;
				case "expedice_stav":
					EditStyles.GetCodeTable("stav_expedice_wms", out e.CodeTable);
					break;
				case "expedice_vztah":
					// Only relations 23582 and 23583 are offered. _PredejZasilky checks these same
					// two before linking a shipment.
					e.CodeTable.AddCodeTableItem(23582, "23582: " + Relations.GetName(23582, RelationSide.Master), true);
					e.CodeTable.AddCodeTableItem(23583, "23583: " + Relations.GetName(23583, RelationSide.Master), true);
					break;
				#region Solver
				// Printer, copy count and label items all get the printer list.
				default: //Tisky, pocet_kopii, pocet_stitku
					WmsGlobals.FillPrinters(e);
					break;
					#endregion

			}

		}

		protected override void ItemChangedAfter(ItemChangedEventArgs e)
		{
			int stavExpedice;
			switch (e.ActualItem)
			{
				case "expedice_stav":
					stavExpedice = e.ActualDs.GetItemInt32(0, e.ActualItem);
					// Each of states 10, 20, 30 and 40 sets the relation to 23582. Any other state
					// leaves the relation as it is.
					switch (stavExpedice)
					{
						case 10:
						case 20:
							e.ActualDs.SetItem(e.ActualRow, "expedice_vztah", 23582);
							break;
						case 30:
						case 40:
							e.ActualDs.SetItem(e.ActualRow, "expedice_vztah", 23582);
							break;
						default:
							break;
					}
					break;
			}
		}

		protected override void RelationFill(RelationFillEventArgs e)
        {
			switch (e.RelationData.RelationColumnName)
			{
				case "vyraz_pocet_kopii": // form cowley, not table
					// Limits the copy-count expression picker to Int32 expressions of the
					// expedition class, because its result is used as a number of copies.
					e.Omd.BrowseData.BigFilter.AddFilterAttribute(0, "lcs.sql_vyraz.datatype", "=", DataTypesEnum.dtInt32.ToString());
					e.Omd.BrowseData.BigFilter.AddFilterRelation(0, 22398, "lcs.sql_vyraz.trida", "=", C_EXPEDICE_WMS);
					break;
			}

			base.RelationFill(e);
        }

		//public functions

		public void PredaniDopravci()
		{
			string sql = @"SELECT cislo_subjektu, stav_zasilky, datum_uzavreni, druh_prepravy, wms_balikobot, bb_dopravce, bb_service_type, bb_package_id, bb_order_id
FROM lcs.wms_zasilka_22
WHERE cislo_subjektu in (" + Format.ToSql(RecordNumbers) + ")";
			Datastore ds = SqlSelect.CreateDatastore(sql);
			if (ds.Retrieve() > 0)
			{
				// Groups always split by account and carrier. Mode "S" adds service type, and "P"
				// adds service type and transport kind. For example, "P" gives
				// "wms_balikobot,bb_dopravce,bb_service_type,druh_prepravy", so modes "N" and "D"
				// share the base grouping.
				string grouping = "wms_balikobot,bb_dopravce";
				if (Params.GetItemString(0, "expedice_generovat", "N") == "S") grouping += ",bb_service_type";
				if (Params.GetItemString(0, "expedice_generovat", "N") == "P") grouping += ",bb_service_type,druh_prepravy";
				DsGroupVisitor visitor = new DsGroupVisitor(ds, _PredejZasilky, grouping, "datum_uzavreni");
				visitor.Grouping();
			}
		}

		private void _PredejZasilky(DsGroupVisitor.DsGroupEventArgs arg)
        {
			try
			{
				DbTransaction.Current.Begin();

				string mode = Params.GetItemString(0, "expedice_generovat", "N");

				// Account and carrier are grouping keys, so reading them from the group's first
				// row gives the value for the whole group.
				int zasilka = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "cislo_subjektu", 0);
				int wmsBalikobot = Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "wms_balikobot");
				if (wmsBalikobot == 0)
				{
					Message.ErrorWithContext(C_WMS_ZASILKA, 0, zasilka, "GatWMS022936", SqlSelect.GetReference(zasilka));
					//'Předání zásilky '+Reference+' na externí software: Bohužel u zásilky není vyplněn tisk.
				}
				string dopravce = Datastore.GetItemString(arg.View[arg.StartGroup].Row, "bb_dopravce", "");
				if (string.IsNullOrEmpty(dopravce))
				{
					Message.ErrorWithContext(C_WMS_ZASILKA, 0, zasilka, "GatWMS022937", SqlSelect.GetReference(zasilka));
					//'Předání zásilky '+Reference+' na externí software: Bohužel u zásilky není vyplněn převozník.
				}

				int exp = 0;
				// An expedition document is created once per group, and only in modes other than
				// "N".
				if (mode != "N")
				{
					using (INrsInstance an_instance = NrsInstance.GetInstance(C_EXPEDICE_WMS, 22352))
					{
						an_instance.Reset();
						//Expedice
						an_instance.DataContainer.SetItem(an_instance.Master, 0, "bb_dopravce", dopravce);
						int newState = Params.GetItemInt32(0, "expedice_stav");
						an_instance.DataContainer.SetItem(an_instance.Master, 0, "stav_expedice", newState);
						// States above in-preparation also record the handover date and the
						// current user as the one who handed over.
						if (newState > Pomocne.StavExpediceID_vpreparave)
						{
							an_instance.DataContainer.SetItem(an_instance.Master, 0, "datum_predani", Noris.LCS.Base.Globals.GetDate());
							an_instance.DataContainer.SetRelation(an_instance.Master, 0, "predal", gCache.UserNumber);
						}
						if (mode == "S") an_instance.DataContainer.SetItem(an_instance.Master, 0, "bb_service_type", Datastore.GetItemString(arg.View[arg.StartGroup].Row, "bb_service_type", ""));
						if (mode == "P")
						{
							an_instance.DataContainer.SetItem(an_instance.Master, 0, "bb_service_type", Datastore.GetItemString(arg.View[arg.StartGroup].Row, "bb_service_type", ""));
							an_instance.DataContainer.SetRelation(an_instance.Master, 0, "druh_prepravy", Datastore.GetItemInt32(arg.View[arg.StartGroup].Row, "druh_prepravy", 0));
						}
						an_instance.Update();
						// exp stays 0 in mode "N", which skips the relation linking and the
						// expedition update further down.
						exp = an_instance.RecordNumber;
						ResultSet.AddWhenNotExists(an_instance.RecordNumber);
					}
				}

				//do balikobotu
				//odeslat expedovane zasilky do balikobotu
				Int32Array zasilky = new Int32Array();
				// With "A", every shipment in the group is moved to the in-preparation state.
				bool prepravovat = Params.GetItemString(0, "oznacit_zasilky_predane", "N") == "A";
				var requestdata = new RequestPackageList();
				for (int i = arg.StartGroup; i <= arg.EndGroup; i++)
				{
					int zasilkaId = Datastore.GetItemInt32(arg.View[i].Row, "cislo_subjektu", 0);
					zasilky.Add(zasilkaId);
					using (INrsInstance inst = NrsInstance.GetInstance(C_WMS_ZASILKA))
					{
						inst.Retrieve(zasilkaId);
						// A shipment that already has a Balikobot order id raises an error before
						// it is added to the request.
						if (!inst.Master.IsNull(0, "bb_order_id"))
							Message.ErrorWithContext(inst.ClassNumber, inst.FolderNumber, zasilkaId, "GatWMS022938", inst.Master.GetItemString(0, "bb_order_id"));
						//Zasilka {0} je již evidována v aplikaci WMS Balikobot

						string package_id = inst.Master.GetItemString(0, "bb_package_id");
						if (string.IsNullOrEmpty(package_id)) Message.ErrorWithContext(inst.ClassNumber, inst.FolderNumber, zasilkaId, "GatWMS022939", Noris.Repo.Attributes.GetName(inst.ClassNumber, "lcs.wms_zasilka_22.bb_package_id"));
						requestdata.package_ids.Add(package_id);
						if (prepravovat)	inst.DataContainer.SetItem(inst.Master, 0, "stav_zasilky", Pomocne.StavZasilkaID_ve_stavuVpreparave);

						//Propojení na expedici
						if (exp > 0)
						{
							// A shipment already linked by either expedition relation raises an
							// error, so a shipment gets at most one link from this step.
							if (inst.MasterRelations.GetRelations(23582, RelationSide.Secondary, out Int32Array trash) > 0 ||
								inst.MasterRelations.GetRelations(23583, RelationSide.Secondary, out trash) > 0)
								Message.ErrorWithContext(inst.ClassNumber, inst.FolderNumber, zasilkaId, "GatWMS022940");// zasilka uz je propojena s dokladem expedice - kontola a odvoz
							int relCN = Params.GetItemInt32(0, "expedice_vztah");
							inst.MasterRelations.AddRelation(relCN, exp, RelationSide.Secondary);
						}
						// Shipments are saved before the remote call, and these changes persist
						// only if the transaction reaches SetComplete.
						inst.Update();
						Message.InfoWithContext(inst.ClassNumber, inst.FolderNumber, zasilkaId, "GatWMS023308");
						// 'Tato zásilka byla připravena k expedici.'
					}
				}

				string login = SqlSelect.GetAttributeString(C_WMS_BALIKOBOT, wmsBalikobot, "login", AttributeTypes.dtString);
				string password = SqlSelect.GetAttributeString(C_WMS_BALIKOBOT, wmsBalikobot, "heslo", AttributeTypes.dtString);

				string returnInfo;
				// The request holds only the package ids collected from every shipment in the
				// group.
				string jsonrequestdata = JsonConvert.SerializeObject(requestdata);
				Message.Info("GatWMS022941", requestdata.GetType().ToString(), jsonrequestdata.ToString());
				// The endpoint path is the carrier code followed by "/order", for example
				// "cp/order" for carrier "cp".
				returnInfo = BalikoBot.PostCommand(login, password, dopravce + "/order", jsonrequestdata);
				Message.Info("GatWMS022942", returnInfo.ToString());
				OrderResponse retMessage = JsonConvert.DeserializeObject<OrderResponse>(returnInfo);
				// A status that does not start with "2" is treated as an error. A 2xx status other
				// than 200 only warns, and processing continues.
				if (!retMessage.status.StartsWith("2"))
				{
					Message.Error("GatWMS022943", retMessage.status, retMessage.status_message);
				}
				else
				{
					if (retMessage.status != "200")
					{
						Message.Warning("GatWMS022944", retMessage.status, BalikobotResponse.GetReturnCodeText(retMessage.status));
					}
					// The same order id is written to every shipment of the group in one update.
					SqlSelect.ExecuteNonQuery("update lcs.wms_zasilka_22 set bb_order_id = " + Format.ToSql(retMessage.order_id) + " where cislo_subjektu in (" + Format.ToSql(zasilky) + ")");
					if (exp > 0)
					{
						string sql4 = @"update lcs.wms_expedice_22 set 
bb_order_id = " + Format.ToSql(retMessage.order_id) + @",
bb_file_url = " + Format.ToSql(retMessage.file_url) + @",
bb_handover_url = " + Format.ToSql(retMessage.handover_url) + @",
bb_labels_url = " + Format.ToSql(retMessage.labels_url) + @"
where cislo_subjektu = " + Format.ToSql(exp);
						SqlSelect.ExecuteNonQuery(sql4);

						//vytisknout

						if (!string.IsNullOrEmpty(retMessage.handover_url))
						{
							string printer = Params.GetItemString(0, "tiskarna", "");
							if (!string.IsNullOrEmpty(printer))
							{
								int copies = Params.GetItemInt32(0, "pocet_kopii", 1);
								int vyrazPocetKopii = Params.GetItemInt32(0, "vyraz_pocet_kopii", 0);
								// A chosen expression, evaluated for the new expedition, overrides
								// the copy count. A result of 0 or less prints nothing.
								if (vyrazPocetKopii > 0)
									copies = SqlSelect.GetInt32(SqlVyrazInst.GetSelectForSubject(vyrazPocetKopii, exp));

								if (copies > 0)
								{
									string wayBill = Message.GetMessage("GatWMS023278");	// Přepravní štítky
									UzavreniZasilkyCwl.TiskBbStitku(retMessage.handover_url, printer, copies, wayBill, _sklad);
								}
							}
						}
					}
				}
				// The transaction is committed only after the remote order has succeeded; a failed
				// print of the handover only warns.
				DbTransaction.Current.SetComplete();

			}
			catch (NrsException ex)
			{
				// Outside a nested transaction the failure of this group is swallowed, and
				// grouping continues with the next group.
				if (DbTransaction.Current.IsNested) throw;
			}
			finally
			{
				DbTransaction.Current.End();
			}
		}



	}
}
