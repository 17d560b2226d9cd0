/*
 * Abstract base for info screens where the user picks one record (the subject) by typing, scanning
 * or choosing from a list, then sees tabbed detail pages for it and can print labels or run a
 * configured function on it. Inicializace can create a WMS document, reads configuration, builds
 * the panels through Finalizace, and then tries to resolve the subject from the incoming context.
 * Typed text, scanned codes and the "SelectValue" dialog result all pass through SelectValue and
 * end up in Subjekt, whose setter enables the print and function buttons. Running the function
 * walks through a chain of dialogs (soft checks, explicit parameter, explicit relation), each
 * returning through ZpracujUdalostComeBack under its flow key. _RunFunction fires only once no
 * further dialog is needed.
 */
using Noris.Repo;
using Noris.Srv;
using Swift;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Noris.Cyvelin.WMS
{
	/// <summary>
	/// Subclasses must supply GetClassNumber and may override PrepareSelect, ShowInputBox,
	/// ShowButtons, GetParameterName and GetFunkce to change how the subject is found and shown.
	/// </summary>
	[Serializable]
	public abstract class FInfo : FFunction
	{
		/// <summary>
		/// číslo dokladu WMS
		/// </summary>
		public int WmsDoklad = 0;

		int _subjekt = 0;
		/// <summary>
		/// The setter keeps the print and function buttons in step with the selection, so any value
		/// of 0 or less disables them. The null checks cover calls made before _GenerujTlacitka has
		/// created the buttons.
		/// </summary>
		protected int Subjekt
		{
			get => _subjekt;
			set
			{
				_subjekt = value;
				if (FunkceButton != null) FunkceButton.Enabled = (value > 0);
				if (_sablonaButton != null) _sablonaButton.Enabled = (value > 0);
			}
		}

		/// <summary>
		/// Appended to Title after ": " whenever it is not blank.
		/// </summary>
		protected string Reference = "";

		Input _input;
		int _sablona = 0;
		Button _sablonaButton;
		protected int Funkce = 0;
		protected Button FunkceButton;

		/// <summary>
		/// Filled once by ZpracujKontext in Inicializace. Used for the first selection attempt and
		/// passed into the explicit-relation select as user data.
		/// </summary>
		int _kontextSubjekt = 0;
		string _kontextRefer = "";

		protected SwiftDimension Dimension = SwiftDimension.Initial;
		protected Buttons Buttons = new Buttons(DirectionType.Vertical);
		/// <summary>
		/// Values collected by the explicit parameter and relation dialogs and read by
		/// _RunFunction. They are not reset between runs, so a later run reuses them unless a
		/// dialog overwrites them.
		/// </summary>
		string _explicitniParametr = "";
		int _explicitVzah = 0;

		protected abstract int GetClassNumber();

		public FInfo(int cislo, int sklad, int uzivatel, int modul, Dictionary<KontextKeys, object> kontext)
			: base(cislo, sklad, uzivatel, modul, kontext) {}

		/// <summary>
		/// metoda určuje, zda se zobrazí editační políčko
		/// false se používá v ser funkcích, které pracují s předdefinovaným subjektem
		/// </summary>
		protected virtual bool ShowInputBox() { return true; }

		/// <summary>
		/// metoda určuje, zda se zobrazí tlačítka Ok a Storno
		/// </summary>
		protected virtual bool ShowButtons() { return false; }

		/// <summary>
		/// Key under which FuserData publishes the subject, alongside the fixed "subjekt" key.
		/// </summary>
		protected virtual string GetParameterName() { return "subjekt"; }

		/// <summary>
		/// Reads funkce_RUN. 0 means no function button is created. Non-numeric text makes
		/// Convert.ToInt32 throw a FormatException.
		/// </summary>
		protected virtual int GetFunkce() { return Convert.ToInt32(GetParametr("funkce_RUN", "0")); }

		/// <summary>
		/// Returns a positive record number when the subject is resolved without user interaction.
		/// Otherwise it returns whatever selectForm.Value gives, and selectForm is the dialog to
		/// show under flow key "SelectValue". When PrepareSelect resolves the value, no SelectForm
		/// is built and selectForm stays null.
		/// </summary>
		protected int SelectValue(int kontextSubjekt, string kontextRefer, bool alwaysShowDialog, out SelectForm selectForm, out string reference)
		{
			selectForm = null;
			reference = "";

			SelectForm.Config cf = new SelectForm.Config()
			{
				Reference = kontextRefer,
				Subjekt = kontextSubjekt,
				AlwaysShowDialog = alwaysShowDialog,
				RowFilter = true,
				AllowBarCodeRead = true,
				OnlyBarCodeRead = GetParametr("podklad_pouze_skener", "N") == "A",
				Dimension = Dimension,
				Buttons = SelectForm.ButtonsEnum.OkStorno,
				UserData = FuserData(),
				Nadpis = GetParametr("select_podklad_label", Message.GetMessage("GatWMS022786")),
			};
			// Only the presence of select_podklad matters here. The select code used is always the
			// literal name "select_podklad".
			if (GetParametr("select_podklad", "") != "")
				cf.Code = "select_podklad";

			int value = PrepareSelect(cf, out reference);
			if (value == 0)
			{
				selectForm = new SelectForm(Sklad, Uzivatel, "SelectValue", cf) { Audio = "Warning" };
				// A context subject is accepted directly when it equals column 0 of the first row.
				// Example: kontextSubjekt 512 with row 0 holding 512 returns 512, with the
				// reference taken from column 1, and no dialog is shown.
				if (kontextSubjekt > 0 && selectForm.DataStore.RowCount() > 0 && selectForm.DataStore.GetItemInt32(0, 0, 0) == kontextSubjekt)
				{
					value = kontextSubjekt;
					reference = selectForm.DataStore.GetItemString(0, 1, "");
				}
				else value = selectForm.Value(out reference);
			}
			return value;
		}

		/// <summary>
		/// The default returns 0, meaning "not resolved", which forces the SelectForm path.
		/// Subclasses can return a record number and reference to skip the query.
		/// </summary>
		protected virtual int PrepareSelect(SelectForm.Config cf, out string reference)
		{
			reference = "";
			return 0;
		}
		
		/// <summary>
		/// Returns null when the subject was resolved or when no context was given, so the empty
		/// screen with its input box is shown. The select dialog is returned only when the context
		/// supplied a subject or reference that could not be resolved directly.
		/// </summary>
		protected override SwiftForm Inicializace()
		{
			SwiftForm inputForm = null;

			if(GetParametr("zakladat_wms_doklad", "N") == "A")
			{
				// Master relations must be set before Update. RecordNumber is read afterwards so
				// the new document number is known.
				using (INrsInstance instance = NrsInstance.GetInstance(22264, 22163))
				{
					instance.Reset();
					instance.DataContainer.SetRelation(instance.Master, 0, "wms_funkce", CisloFunkceWms);
					instance.DataContainer.SetRelation(instance.Master, 0, "operator", Uzivatel);
					instance.DataContainer.SetRelation(instance.Master, 0, "sklad", Sklad);
					instance.Update();
					WmsDoklad = instance.RecordNumber;
				}
			}

			// Dimension and Funkce must be set before Finalizace and SelectValue, because the
			// select config uses Dimension and _GenerujTlacitka checks Funkce.
			Dimension = GetDimension();
			Funkce = GetFunkce();

			ZpracujKontext(out _kontextSubjekt, out _kontextRefer);

			// Runs before SelectValue so the buttons already exist when the Subjekt setter enables
			// them.
			Finalizace();

			int value = SelectValue(_kontextSubjekt, _kontextRefer, false, out SelectForm selectForm, out string reference);
			if (value > 0)
			{
				Subjekt = value;
				Reference = reference;
			}
			else if(_kontextSubjekt > 0 || !string.IsNullOrWhiteSpace(_kontextRefer))
				inputForm = selectForm;

			ReLoadSelectedPage();

			return inputForm;
		}
		protected override void Finalizace()
		{
			MakePanels(true); //musi se dát před panel pro inputbox, aby byl pod nadpisem (logické - horní panel je pro statickejší věci)
			if (ShowInputBox())
			{
				Inputs inputs = new Inputs(PositionType.Top);
				_input = new Input("input_box") { TriggerInputChanged = true, ClearButton = true };
				inputs.AddChildControl(_input);
				Head.AddChildControl(inputs);
				FocusedObject = _input;
			}
			GenerujInfoZalozky(0, 3);
			_GenerujTlacitka();
		}

		/// <summary>
		/// Print and function buttons start disabled and are enabled only by the Subjekt setter.
		/// The panel is inserted into Tail only when at least one button was added.
		/// </summary>
		void _GenerujTlacitka()
		{
			if (ShowButtons())
			{
				Button button = new Button("BUT_ok", "OK");
				Buttons.AddChildControl(button);
				button = new Button("BUT_cancel", Message.GetMessage("GatWMS022829"));
				Buttons.AddChildControl(button);
			}

			// tisk etiket
			_sablona = Convert.ToInt32(GetParametr("sablona_info", "0"));
			if (_sablona > 0)
			{
				_sablonaButton = new Button("BUT_tisk", Message.GetMessage("GatWMS022700")) { Enabled = false };
				Buttons.AddChildControl(_sablonaButton);
			}

			// konfigurovatelná funkce
			if (Funkce > 0)
			{
				FunkceButton = new Button("BUT_funkce", Functions.GetInfo(Funkce).Name) { Enabled = false };
				Buttons.AddChildControl(FunkceButton);
			}

			if (Buttons.Controls.Count > 0)
				Tail.InsertChildControl(Buttons);
		}

		/// <summary>
		/// After any event that leaves the form open without opening a new form, the selected tab
		/// is reloaded so it reflects the current Subjekt.
		/// </summary>
		protected override void ZpracujUdalostBody(ref bool closed, SwiftEvent udalost, string objectId,
					   Dictionary<string, Control> dic, Datastore inputParams,
					   ref SwiftKeyValueList outputParams, ref SwiftForm newForm)
		{
			switch (udalost)
			{
				case SwiftEvent.form_closed:
					if (WmsDoklad > 0)
					{
						// Sets the WMS document created in Inicializace to state 'R' with today's
						// date as its realization date, and then lets the base class close the
						// form.
						string sql = "update lcs.wms_doklad_22 set stav = 'R', datum_realizace = " + Format.ToSql(Noris.LCS.Base.Globals.GetDate()) + " where cislo_nonsubjektu = " + Format.ToSql(WmsDoklad);
						SqlSelect.ExecuteNonQuery(sql);
					}

					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams,
											ref outputParams, ref newForm);
					break;
				case SwiftEvent.input_changed:
					switch (objectId)
					{
						case "input_box":
							string inputBoxText = _input.Text;
							// Empty text passes alwaysShowDialog = true, so clearing the box opens
							// the full list. Non-empty text is used as a reference filter with no
							// context subject.
							int vysledek = SelectValue(0, inputBoxText, string.IsNullOrEmpty(inputBoxText), out SelectForm selectForm, out string reference);

							if (vysledek > 0)
							{
								Subjekt = vysledek;
								Reference = reference;
							}
							else
								newForm = selectForm;
							break;
					}
					break;
				case SwiftEvent.code_scanned:
					{
						string sourceCode = inputParams.GetItemString(0, "code_value", "");
						string sourceCodeType = inputParams.GetItemString(0, "code_type", "");
						// The scanned code is reduced to a document number and echoed into the
						// input box. An empty result clears Subjekt to 0, which disables both
						// buttons.
						string cisloPodkladu = ParsovaniCarovehoKoduCwl.GetCodePart(sourceCodeType, sourceCode, Dimension, Sklad, Caller.Cowley);
						if (_input != null)
							_input.Text = cisloPodkladu;
						if (!string.IsNullOrWhiteSpace(cisloPodkladu))
						{
							int value = SelectValue(0, cisloPodkladu, false, out SelectForm selectForm, out string reference);

							if (value > 0)
							{
								Subjekt = value;
								Reference = reference;
							}
							else
								newForm = selectForm;
						}
						else
						{
							Subjekt = 0;
						}
					}
					break;
				case SwiftEvent.button_clicked:
					switch (objectId)
					{
						case "BUT_cancel":
							// OK and cancel both just close the form.
							closed = true;
							break;
						case "BUT_ok":
							closed = true;
							break;
						case "BUT_tisk":
							// zakazat opetovny tisk, kdyz je nastaven priznak
							if (GetParametr("print_repeat", "N") == "N")
								_sablonaButton.Enabled = false;

							int va = 0;
							// FuserData already carries the subject. "vyraz" is reset before each
							// lookup, so one list serves all three expression queries.
							KeyValueList userData = FuserData();
							userData.Reset("sablona", _sablona);
							string sa = GetParametr("tiskarna", "");
							// The printer comes from tiskarna. Only when that is blank is
							// tiskarna_vyraz evaluated through the sql_vyraz query, and the first
							// cell of the result is used.
							if (string.IsNullOrWhiteSpace(sa))
							{
								va = Convert.ToInt32(GetParametr("tiskarna_vyraz", "0"));
								if (va > 0)
								{
									userData.Reset("vyraz", va);
									Datastore dataArgs = GetDataCwl.GetDatastore(Caller.Cowley, "sql_vyraz", userData, null, null, out _);
									if (dataArgs.RowCount() > 0) sa = dataArgs.GetItemString(0, 0, "");
								}
							}

							string account = "";
							va = Convert.ToInt32(GetParametr("jazyk_vyraz", "0"));
							if (va > 0)
							{
								userData.Reset("vyraz", va);
								Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "sql_vyraz", userData, null, null, out _);
								if (ds.RowCount() > 0) account = ds.GetItemString(0, 0, "");
							}

							int pocetKopii = Convert.ToInt32(GetParametr("pocet_kopie", "1"));
							// Example: pocet_kopie "2" with pocet_kopie_vyraz "0" prints 2 copies.
							// If the expression is set but returns no rows, the count is 0.
							va = Convert.ToInt32(GetParametr("pocet_kopie_vyraz", "0"));
							if (va > 0)
							{
								pocetKopii = 0;
								userData.Reset("vyraz", va);
								Datastore ds = GetDataCwl.GetDatastore(Caller.Cowley, "sql_vyraz", userData, null, null, out _);
								if (ds.RowCount() > 0) pocetKopii = ds.GetItemInt32(0, 0, 0);
							}

							newForm = new TiskForm(
								Sklad,
								Uzivatel,
								"Tisk",
								GetClassNumber(),
								GetParametr("transformace_info", ""),
								_sablona,
								sa,
								account,
								pocetKopii,
								new Int32Array(Subjekt),
								false,
								false);
							break;
						case "BUT_funkce":
							#region spuštění funkce
							// Soft checks run first. The first message is shown now, and the index
							// stored as 1 lets the "MekkeKontroly" comeback continue from the
							// second row. Example: with 3 rows, row 0 is asked here, and rows 1
							// and 2 are asked on the next two "yes" answers before parameter
							// input.
							int readerClassId = GetClassNumber();
							int readerFolderId = SqlSelect.GetFolderNumber(readerClassId, Subjekt);
							Datastore mekkeKontroly = MekkeKontrolyPriUkonceniCwl.MekkeKontroly(readerClassId, readerFolderId, Subjekt, Funkce);
							if (mekkeKontroly.RowCount() > 0)
							{
								string messIdentif = mekkeKontroly.GetItemString(0, 0);
								string p1 = Message.GetMessage("GatWMS023354", SqlSelect.GetReference(Subjekt, readerClassId));
								string p3 = Message.GetMessage("GatWMS023355", Title);

								newForm = new QuestionForm(Sklad, Uzivatel, p1 + "\r\n" + Message.GetMessage(messIdentif) + "\r\n" + p3,
									"MekkeKontroly", false);
								FlowValues.Reset("MekkeKontrolyHlasky", mekkeKontroly.DefaultView.ToTable());
								FlowValues.Reset("MekkeKontrolyIndex", 1);
							}
							else
							{
								newForm = InputParametr();
							}

							// newForm stays null only when there are no soft checks and no
							// parameter or relation is configured, so the function runs at once.
							if (newForm == null) _RunFunction();
							#endregion
							break;
						default:
							base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams,
											ref outputParams, ref newForm);
							break;
					}
					break;
				default:
					base.ZpracujUdalostBody(ref closed, udalost, objectId, dic, inputParams,
											ref outputParams, ref newForm);
					break;
			}

			if (!closed && newForm == null) ReLoadSelectedPage();
		}

		/// <summary>
		/// An explicit parameter takes precedence. Its dialog returns under "ExplicitniParametr",
		/// whose comeback then asks for the relation. Without a parameter, the relation select is
		/// returned directly, and null comes back when neither is configured.
		/// </summary>
		protected SwiftForm InputParametr()
		{
			SwiftForm form = null;

			// input Params
			string explicitniParametr = GetParametr("funkce_explicitni_parametr", "");
			if (!string.IsNullOrEmpty(explicitniParametr))
			{
				string lbl = GetParametr("funkce_explicitni_parametr_label", Message.GetMessage("GatWMS023041"));
				bool pouzeSkener = GetParametr("funkce_explicitni_parametr_pouze_skener", "N") == "A";
				bool multiline = GetParametr("funkce_explicitni_parametr_multiline", "N") == "A";
				form = new WmsInputForm(Sklad, Uzivatel, "ExplicitniParametr", lbl, "", Message.GetMessage("GatWMS023042"),
					true, multiline, pouzeSkener);
			}

			// explicitní vztah
			else
				form = SelectExplicitniVztah("ExplicitniVztah");

			return form;
		}

		/// <summary>
		/// Returns null when funkce_explicitni_vztah is empty. Otherwise the select is built either
		/// from a template and folder (both reported through Message.Error when 0) or from a named
		/// select code.
		/// </summary>
		protected SwiftForm SelectExplicitniVztah(string flowKey)
		{
			SwiftForm form = null;

			// input Params
			string explicitniVztah = GetParametr("funkce_explicitni_vztah", "");
			if (!string.IsNullOrEmpty(explicitniVztah))
			{
				// nastaveni - select template
				SelectForm.Config cf = new SelectForm.Config()
				{
					AlwaysShowDialog = false,
					RowFilter = true,
					AllowBarCodeRead = true,
					OnlyBarCodeRead = GetParametr("funkce_explicitni_vztah_pouze_skener", "N") == "A",
					Dimension = SwiftDimension.Initial,
					Buttons = SelectForm.ButtonsEnum.OkStorno,
					UserData = FuserData()
				};

				string selValue = GetParametr("select_funkce_explicitni_vztah", "");
				if (string.IsNullOrEmpty(selValue))
				{
					int sablona = Convert.ToInt32(GetParametr("funkce_explicitni_vztah_sablona", "0"));
					if (sablona == 0) Message.Error(Message.GetMessage("GatWMS023043"));
					int poradac = Convert.ToInt32(GetParametr("funkce_explicitni_vztah_sablona_poradac", "0"));
					if (poradac == 0) Message.Error(Message.GetMessage("GatWMS023044"));

					cf.Template = sablona;
					cf.Folder = poradac;
					cf.Nadpis = BrowseTemplate.GetInfo(sablona).Name;
				}
				else
				{
					cf.Code = selValue;
					// cf.UserData is the list built by FuserData, so these Reset calls add the
					// current and context selection to what the select query receives.
					cf.UserData.Reset("subjekt", Subjekt);
					cf.UserData.Reset("kontext_subjekt", _kontextSubjekt);
					cf.UserData.Reset("kontext_reference", _kontextRefer);
					cf.Nadpis = GetParametr("select_funkce_explicitni_vztah_label", Message.GetMessage("GatWMS022752"));
				}

				form = new SelectForm(Sklad, Uzivatel, flowKey, cf);
			}

			return form;
		}

		/// <summary>
		/// Runs the configured function's action on the current subject, optionally pointing to a
		/// record whose position comes from funkce_RUN_param. The collected explicit parameter and
		/// relation are written into the first params row under their configured names. Afterwards
		/// the current tab is rebuilt.
		/// </summary>
		void _RunFunction()
		{
			// specifický záznam v výrazu
			int position = Convert.ToInt32(GetParametr("funkce_RUN_param", "0"));

			string action = Functions.GetInfo(Funkce).Action;
			int classNumber = GetClassNumber();
			using (INrsCowley cowley = NrsCowley.GetCowley(classNumber, action, SqlSelect.GetFolderNumber(classNumber, Subjekt), true))
			{
				cowley.UserData.Add("sklad", Sklad);
				cowley.UserData.Add("user", Uzivatel);
				if (position > 0) cowley.Initialize(new Int32Array(Subjekt), Caller.Cowley, new RecordId(1496, position));
				else cowley.Initialize(new Int32Array(Subjekt), Caller.Cowley);

				// pokud je definován explicitní parametr pro funkci, je ho nutné nacpat do volání
				string explicitniParametr = GetParametr("funkce_explicitni_parametr", "");
				if (!string.IsNullOrWhiteSpace(explicitniParametr))
				{
					// Reported through Message.Error when a parameter is configured but no value
					// was collected.
					if (string.IsNullOrEmpty(_explicitniParametr)) Message.Error(Message.GetMessage("GatWMS023045"));
					else
					{
						cowley.Params.SetItem<string>(0, explicitniParametr, _explicitniParametr);
					}
				}

				// pokud je definován explicitní vztah pro funkci, je ho nutné nacpat do volání
				string explicitniVztah = GetParametr("funkce_explicitni_vztah", "");
				if (!string.IsNullOrWhiteSpace(explicitniVztah))
				{
					if (_explicitVzah == 0) Message.Error(Message.GetMessage("GatWMS023045"));
					else cowley.Params.SetItem<int>(0, explicitniVztah, _explicitVzah);
				}

				cowley.ParamsOK = true;
				cowley.Run();

				// zakazat opetovne spusteni, kdyz je nastaven priznak
				if (GetParametr("function_repeat", "N") == "N")
					FunkceButton.Enabled = false;
			}

			// znovu se načte stránka...
			_RefreshInfoPage(TabControl.Controls[TabControl.SelectedIndex] as TabPage);
		}

		protected override void ZpracujUdalostComeBack(string flowKey,
						   ref bool closed, Dictionary<string, Control> dic,
						   SwiftKeyValueList inputParams, ref SwiftForm newForm)
		{
			switch (flowKey)
			{
				case "SelectValue":
					string filtrovanaReference = "";
					// filter_value defaults to Reference, so the input box shows either the text
					// the user filtered by or the chosen reference.
					if (!inputParams.GetBoolean("canceled", false))
					{
						Subjekt = inputParams.GetInt32("value", 0);
						Reference = inputParams.GetString("reference", "");
						filtrovanaReference = inputParams.GetString("filter_value", Reference);
					}
					else
					{
						// Cancelling clears the selection, which disables the buttons and empties
						// the input box.
						Subjekt = 0;
						filtrovanaReference = "";
						Reference = "";
					}

					if (_input != null)
						_input.Text = filtrovanaReference;

					break;
				case "Tisk":
					// The default is "ok", so only an explicit "ko" result re-enables the print
					// button for another try.
					if (inputParams.GetString("result", "ok") == "ko")
						_sablonaButton.Enabled = true;
					break;
				case "MekkeKontroly":
					switch (inputParams["answer"] as string)
					{
						case "yes":
							// The index points to the next check to ask. Once it reaches
							// Rows.Count, every check has been confirmed and parameter input
							// follows.
							int index = FlowValues.GetInt32("MekkeKontrolyIndex", 0);
							DataTable mekkeKontroly = (DataTable)FlowValues["MekkeKontrolyHlasky"];
							// další kontrola
							if (index < mekkeKontroly.Rows.Count)
							{
								int readerClassId = GetClassNumber();
								string hlaseni = mekkeKontroly.Rows[index][0].ToString();
								string p1 = Message.GetMessage("GatWMS023354", SqlSelect.GetReference(Subjekt, readerClassId));
								string p3 = Message.GetMessage("GatWMS023355", Title);
								
								newForm = new QuestionForm(Sklad, Uzivatel, p1 + "\r\n" + Message.GetMessage(hlaseni) + "\r\n" + p3,
									"MekkeKontroly", false);
								FlowValues.Reset("MekkeKontrolyIndex", index + 1);
							}
							else
							{
								newForm = InputParametr();
							}

							if (newForm == null) _RunFunction();
							break;
						case "no":
						case "cancel":
							// "no" and "cancel" keep the form open and abandon the function run.
							closed = false;
							break;
					}
					break;
				case "ExplicitniParametr":
					// Cancelling the parameter dialog abandons the run. Otherwise the value is
					// kept and the relation is asked next.
					if (!inputParams.GetBoolean("canceled", false))
					{
						_explicitniParametr = inputParams.GetString("value", "");
						newForm = SelectExplicitniVztah("ExplicitniVztah");

						if (newForm == null) _RunFunction();
					}
					break;
				case "ExplicitniVztah":
					if (!inputParams.GetBoolean("canceled", false))
					{
						// A cancelled relation dialog leaves _explicitVzah unchanged and does not
						// run the function.
						_explicitVzah = inputParams.GetInt32("value", 0);
						_RunFunction();
					}
					break;
				default:
					base.ZpracujUdalostComeBack(flowKey, ref closed, dic,
												inputParams, ref newForm);
					break;
			}

			if (!closed && newForm == null) ReLoadSelectedPage();
		}

		/// <summary>
		/// Copies every InfoKontext entry and then overrides Podklad with the current Subjekt, so a
		/// launched function receives the selected record.
		/// </summary>
		protected override void NastavKontext(WMSFunkce funkce, ref Dictionary<KontextKeys, object> kontext, Datastore inputParams)
		{
			foreach (KontextKeys key in InfoKontext.Keys)
			{
				kontext.Reset(key, InfoKontext[key]);
			}

			kontext.Reset(KontextKeys.Podklad, Subjekt);
		}

		/// <summary>
		/// Publishes the subject under both names. When GetParameterName returns "subjekt", the
		/// second Reset simply rewrites the same key.
		/// </summary>
		public override KeyValueList FuserData()
		{
			KeyValueList keyValueList = base.FuserData();
			keyValueList.Reset(GetParameterName(), Subjekt);
			keyValueList.Reset("subjekt", Subjekt); //pro kompatibilitu funkcí napsaných pro barcode
			return keyValueList;
		}

		/// <summary>
		/// Example: _title "Info" with Reference "R1" gives "Info: R1". A blank Reference leaves
		/// just "Info".
		/// </summary>
		public override string Title { get => _title + (string.IsNullOrWhiteSpace(Reference) ? "" : ": " + Reference); set => _title = value; }

		#region USER INTERFACE HELP

		/// <summary>
		/// Only refreshable pages are touched. They are always cleared but rebuilt only when
		/// Subjekt &gt; 0, so with no subject the page stays empty.
		/// </summary>
		void _RefreshInfoPage(TabPage tabPage)
		{
			if (tabPage != null && tabPage.Refreshable)
			{
				tabPage.Controls.Clear();
				if (Subjekt > 0)
				{
					RefreshInfoPage(tabPage);
				}
			}
		}

		protected int GetClassFromPodklad(int podklad)
		{
			// Looks up the class number of the folder that holds the given document header.
			return SqlSelect.GetInt32("SELECT p.cislo_tridy FROM lcs.sk_hlavicka sh JOIN lcs.poradace p on p.cislo_poradace = sh.cislo_poradace WHERE sh.cislo_subjektu = " + Format.ToSql(podklad));
		}

		/// <summary>
		/// Called after nearly every event. In scanner-only mode the input box is disabled and
		/// shows a placeholder hint before the tab is rebuilt.
		/// </summary>
		protected override void ReLoadSelectedPage()
		{
			if (_input != null)
			{
				if (GetParametr("podklad_pouze_skener", "N") == "A")
				{
					_input.Enabled = false;
					_input.Placeholder = Message.GetMessage("GatWMS023388");
				}
				else _input.Enabled = true;
			}

			_RefreshInfoPage(TabControl.Controls[TabControl.SelectedIndex] as TabPage);
		}

		#endregion

		protected override CloseDialog CloseDialogForm()
		{
			// Returns null, so this form supplies no close dialog of its own.
			return null;
		}
	}
}
