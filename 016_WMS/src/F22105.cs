/*
 * Builds a list of items from identifiers typed into a top text box or read from scanned barcodes,
 * looks each one up through an XML server function and shows the results newest-first in a grid
 * tab. Before the form loads, the "prevod_do_vyroby" or "meziskladovy_prevod" parameter can
 * require the user to pick a target, either `_Utvar` or `_Umisteni2`. If no `_Utvar` is set, the
 * first successful lookup fixes `_Sklad`, and every later lookup sends that value. Closing the
 * form opens a question loop whose send option passes the whole list to one of several XML
 * transfer functions in `_Realize`. The form title is rebuilt from the refer strings whenever a
 * target or source becomes known.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using BarCodeScanner;
using Base;
using XmlCommunicator;
using Message = Base.Message;

namespace WMS
{
	internal class F22105  : FFunction
	{
		private TextBox _InputBox;
		private Datastore _ItemTable;
		private GridTabPage _Page;
		/// <summary>
		/// Next value for the "id" key column; it starts at 1 and goes up on every inserted row,
		/// and is not reused after a row is removed.
		/// </summary>
		private int _ID = 1;
		/// <summary>
		/// Non-zero only after a selection in BeforeLoadFunction; a non-zero value stops `_Sklad`
		/// from being captured and selects the utvar branch in `_Realize`.
		/// </summary>
		private int _Utvar = 0;
		private string _UtvarRefer = "";
		/// <summary>
		/// Stays zero until the first successful lookup while `_Utvar` is zero; after that it is
		/// sent with each lookup and in the Master table.
		/// </summary>
		private int _Sklad = 0;
		private string _SkladRefer = "";
		private int _Umisteni2 = 0;
		private string _Umisteni2Refer = "";

		public F22105(FFunction.FunctionInfo fi, Hashtable param) : base(fi, param)
		{
		}

		/// <summary>
		/// An empty identifier is ignored without error; a duplicate is found by exact string
		/// comparison over every row and throws before any server call, and the caller reports it.
		/// </summary>
		private void _InsertItem(string identifikator)
		{
			if (!string.IsNullOrEmpty(identifikator))
			{
				foreach (DataRow r in _ItemTable.Rows)
					if ((string) r["identifikator"] == identifikator)
						throw new FFunctionException("Zadaný identifikátor {0} byl již jednou načten.", identifikator);
				
				_NactiPolozku(identifikator);
				_Page.RefreshView();
			}
		}

		private void _DeleteItem(int row)
		{
			string identifikator = _ItemTable.GetItemString(row, "identifikator", "");

			_ItemTable.Rows.RemoveAt(row);
		}

		protected override void AddControls()
		{
			_ItemTable = new Datastore();

			_ItemTable.TableName = "items";

			DataColumn column;
			column = _ItemTable.AddColumn("id", typeof (string));
			column = _ItemTable.AddColumn("radek", typeof (int)); column.Caption = "Ř";
			column = _ItemTable.AddColumn("pocet", typeof (decimal)); column.Caption = "Počet";
			column = _ItemTable.AddColumn("mj", typeof (string)); column.Caption = "MJ";
			column = _ItemTable.AddColumn("zdroj_refer", typeof (string)); column.Caption = "Zboží";
			column = _ItemTable.AddColumn("identifikator", typeof (string)); column.Caption = "Identifikátor";
			// The key on "id" is what lets `Rows.Find` in the grid handler locate a row by its id
			// value.
			_ItemTable.PrimaryKey = new[] {_ItemTable.Columns["id"]};

			_Page = new GridTabPage("Načtené položky", _ItemTable);

			_Page.DoubleClickEnterKeyDownEvent += _Page_DoubleClickEnterKeyDownEvent;

			TabControl.TabPages.Add(_Page);

			_InputBox = new TextBox();

			
			SuspendLayout();
			_InputBox.Dock = DockStyle.Top;
			Controls.Add(_InputBox);
			_InputBox.KeyPress += _InputBox_KeyPress;

			foreach (DataColumn dc in _ItemTable.Columns)
				dc.ReadOnly = false;


			ResumeLayout(false);
		}

		private void _Page_DoubleClickEnterKeyDownEvent(GridTabPage sender, int value)
		{
			int item = value;
			this._ItemTable.Rows.Remove(this._ItemTable.Rows.Find(item));
		}

		private void _InputBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter in the input box takes the same path as a scanned barcode.
			if (IsPressedEnter(e))
			{
				_UpdateGrid();
			}
		}

		protected override void BeforeLoadFunction()
		{
			// If both parameters are "A", only the production branch runs; if neither is, no
			// target is chosen and the transfer uses only the source taken from the first item.
			if (Params.GetStringValue("prevod_do_vyroby", "N") == "A")
			{
				FSelect.Config config = new FSelect.Config("vyrobni_utvar_iss", FSelect.ButtonsEnum.OkStorno, true, true, Message.GetMessage("Výběr cílového umístění"));

				using (var result = new FSelect(config))
				{
					_Utvar = result.GetIntValue;
					// Result column 2 holds the display text for this selection, while column 1 is
					// used for the umisteni2 selection below.
					_UtvarRefer = (result.SelectedRow != null) ? result.SelectedRow[2].ToString() : "";
				}

				// Throwing here keeps the function from loading when the selection was cancelled,
				// since `GetIntValue` is then zero.
				if (_Utvar == 0)
					throw new FFunctionException("Nebyl vybrán výrobní útvar.");
			}
			else if (Params.GetStringValue("meziskladovy_prevod", "N") == "A")
			{
				FSelect.Config config = new FSelect.Config("umisteni2", FSelect.ButtonsEnum.OkStorno, true, true, Message.GetMessage("Výběr cílového umístění"));

				using (var result = new FSelect(config))
				{
					_Umisteni2 = result.GetIntValue;
					_Umisteni2Refer = (result.SelectedRow != null) ? result.SelectedRow[1].ToString() : "";
				}

				if (_Umisteni2 == 0)
					throw new FFunctionException("Nebyl vybrán cílový sklad pro Meziskladový přesun.");
			}
			SetFormTitle();
		}

		protected override void LoadNewFormAfter()
		{
			base.LoadNewFormAfter();

			_InputBox.Focus();
		}

		/// <summary>
		/// The question repeats until an answer sets ok: -1 keeps the form open, -2 closes without
		/// sending, and -3 closes only if `_Realize` returns true. Any other button from
		/// `CloseMenuAddItems` leaves ok false and shows the question again.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			try
			{
				bool ok = false;

				while (!ok)
				{
					QuestionForm.Config config = new QuestionForm.Config();
					config.Popis = Message.GetMessage("Uzavření - {0}", Finfo.Nazev);
					config.Buttons.Add(Message.GetMessage("Ukončit"), -3);
					config.Buttons.Add(Message.GetMessage("Stornovat"), -2);
					config.Buttons.Add(Message.GetMessage("Zpět"), -1);
					CloseMenuAddItems(ref config.Buttons);

					int result = QuestionForm.Show(config);

					switch (result)
					{
						case -1:
							ok = true;
							e.Cancel = true;
							break;
						case -2:
							ok = true;
							e.Cancel = false;
							break;
						case -3:
							ok = _Realize();
							e.Cancel = false;
							break;
					}
				}
			}
			catch (Exception exception)
			{
				Globals.CatchEx(exception);
				// An exception during the dialog keeps the form open.
				e.Cancel = true;
			}
		}

		protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
		{
			Cache.BcParser.Parse(e.BarCode, e.CodeType);

			// Only the vyrobni_cislo attribute of the parsed barcode is used, and it goes through
			// the same path as typed input, so the duplicate check and error reporting apply to it
			// too.
			string vyrobni_cislo = Cache.BcParser.GetWMSattribute(WMSTextBoxesEnum.vyrobni_cislo, true);
			_InputBox.Text = vyrobni_cislo;
			_UpdateGrid();
		}

		private void _UpdateGrid()
		{
			string identifikator = _InputBox.Text.Trim();
			try
			{
				_InsertItem(identifikator);
				// The box is cleared only on success, so a rejected identifier stays visible for
				// correction.
				_InputBox.Text = "";
			}
			catch (Exception exception)
			{
				Globals.CatchEx(exception);
			}
			_InputBox.Focus();
		}

		protected override void SetFormTitle()
		{
			// `_UtvarRefer` takes precedence; otherwise, for example, name "N" with source "A" and
			// target "B" gives "N z A do B".
			string title = Finfo.Nazev;

			if (!string.IsNullOrEmpty(_UtvarRefer))
				title += " v rámci útvaru " + _UtvarRefer;
			else
			{
				if (!string.IsNullOrEmpty(_SkladRefer))
					title += " z " + _SkladRefer;
				if (!string.IsNullOrEmpty(_Umisteni2Refer))
					title += " do " + _Umisteni2Refer;
			}
			Text = title;
		}

		private void _NactiPolozku(string identifikator)
		{
			// Sends the identifier with the current `_Sklad` and `_Utvar`, and reads only the
			// first row of the output parameters; if `RunFunction` returns false, nothing is
			// added.
			XMLRunArgs xmlArgs = new XMLRunArgs((int) XMLFunctions.ZiskejInfoChybejiciPolozkaDleIdentifikatoru,
				(int) XMLVersions.Rev211);
			UserDataParams data = new UserDataParams();
			data.AddParameter("identifikator", identifikator);
			data.AddParameter("sklad", _Sklad);
			data.AddParameter("utvar", _Utvar);
			xmlArgs.UserData.Add(data);

			XmlResult result;
			if (XML.RunFunction(xmlArgs, out result))
			{
				DataTable message = result.OutputParams;

				// Zaznam

				if (_Utvar == 0 && _Sklad == 0)
				{
					_Sklad = Convert.ToInt32(message.Rows[0]["sklad"]);
					_SkladRefer = (string) message.Rows[0]["sklad_refer"];
					SetFormTitle();
				}

				DataRow newRow = _ItemTable.NewRow();
				newRow["id"] = _ID;
				_ID++;
				// Inserting at position 0 keeps the newest item on top; "radek" is the row count
				// after the insert, so the third item scanned gets 3 while sitting first in the
				// grid.
				_ItemTable.Rows.InsertAt(newRow, 0);
				_ItemTable.SetItem(0, "radek", _ItemTable.Rows.Count);
				_ItemTable.SetItem(0, "identifikator", identifikator);
				_ItemTable.SetItem(0, "zdroj_refer", message.Rows[0]["zdroj_refer"]);
				_ItemTable.SetItem(0, "pocet", message.Rows[0]["pocet"]);
				_ItemTable.SetItem(0, "mj", message.Rows[0]["mj"]);
			}
		}

		/// <summary>
		/// Returns true only when the final transfer call succeeds; a false result makes OnClosing
		/// ask again. Entries lists the identifiers in grid order, newest first.
		/// </summary>
		private bool _Realize()
		{
			bool result = false;
			try
			{
				// Detaily

				UserDataParams paramsEntries = new UserDataParams();
				paramsEntries.TableName = "Entries";
				paramsEntries.AddColumn("identifikator", typeof (string));
				
				foreach (DataRow dr in _ItemTable.Rows)
				{
					DataRow row = paramsEntries.NewRow();
					row["identifikator"] = dr["identifikator"];
					paramsEntries.Rows.Add(row);
				}

				// Master

				UserDataParams paramsMaster = new UserDataParams();
				paramsMaster.TableName = "Master";

				int functionCode;
				if (_Utvar == 0)
				{
					// With no `_Utvar` set, the parameter selects the inter-warehouse or plain
					// transfer function, and Master carries `_Sklad` and `_Umisteni2`, which stays
					// zero for a plain transfer.
					functionCode = Params.GetStringValue("meziskladovy_prevod", "N") == "A" ? (int)XMLFunctions.MeziskladovyPrevodDleIdentifikatoru : (int)XMLFunctions.PrevodDleIdentifikatoru;

					paramsMaster.AddColumn("sklad", typeof(int));
					paramsMaster.AddColumn("umisteni2", typeof(int));
					DataRow row = paramsMaster.NewRow();
					row["sklad"] = _Sklad;
					row["umisteni2"] = _Umisteni2;
					paramsMaster.Rows.Add(row);


					//Warning
					XMLRunArgs xmlArgsWarning = new XMLRunArgs((int) XMLFunctions.NavrhVydejuNaPrevodDoVyrobyInformace,
						(int) XMLVersions.Rev211);
					xmlArgsWarning.UserData.Add(paramsMaster);
					xmlArgsWarning.UserData.Add(paramsEntries);
					XmlResult resultWarning;
					// A non-empty warning message asks yes/no, and any answer other than 0 returns
					// false before the transfer is sent; if the warning call itself fails, the
					// transfer goes ahead.
					if (XML.RunFunction(xmlArgsWarning, out resultWarning))
					{
						DataTable message = resultWarning.OutputParams;
						string mess = message.Rows[0]["message"].ToString();
						if (!string.IsNullOrEmpty(mess))
						{
							if (QuestionForm.Show(Message.AnoNe, 0,
								 mess + "\r\n" +
								 Message.GetMessage(" Přejete si pokračovat?")) != 0)
							{
								return false;
							}
						}
					}

				}
				else
				{
					// The utvar branch sends only `_Utvar` in Master and skips the warning call.
					functionCode = (int) XMLFunctions.PrevodDoVyrobyDleIdentifikatoru;
					paramsMaster.AddColumn("utvar", typeof(int));
					DataRow row = paramsMaster.NewRow();
					row["utvar"] = _Utvar;
					paramsMaster.Rows.Add(row);
				}

				XMLRunArgs xmlArgs = new XMLRunArgs(functionCode, (int) XMLVersions.Rev211);
				xmlArgs.UserData.Add(paramsMaster);
				xmlArgs.UserData.Add(paramsEntries);
				XmlResult xmlResult;
				result = XML.RunFunction(xmlArgs, out xmlResult);
			}
			catch (Exception exception)
			{
				// Exceptions are reported here and leave result false, so the form stays open.
				Globals.CatchEx(exception);
			}
			return result;
		}
	}
}
