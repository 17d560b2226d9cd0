/*
 * Hands shipments over for dispatch. The WMS document collects them as subordinate packages, each
 * added by typing or scanning a code and picking the matching shipment. CreateNewWmsDocument,
 * depending on parameters, asks for transport type, recipient and dispatch in that order, and each
 * later list is filtered by the earlier answers. Adding, removing and setting the transport type
 * each build new DokladWMSArgs carrying the document, function and package list and save them
 * through Globals.InsertUpdateDokladWMS. They then reload DokladWMSArgs and the view in a finally
 * block, so the screen shows the stored state even after an error. Finishing needs a transport
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Drawing;
using System.Windows.Forms;

using Base;
using Message = Base.Message;
using BarCodeScanner;

namespace WMS
{
	/// <summary>
	/// Předání zásilek k expedici
	/// </summary>
	/// <include file='Wms.xml' path='WMSDocs/Wms[@name="F22035"]/*' />
	internal class F22035 : FFunction
	{
		#region Atributy
		/// <summary>
		/// Info tab; it is refreshed after the transport type changes.
		/// </summary>
		private InfoTabPage _InfoPage;

		/// <summary>
		/// Tab listing the shipments on the document; its selected rows are what the remove button
		/// deletes.
		/// </summary>
		private GridTabPage _VybraneZasilky;
		private GridTabPage _PlanovaneZasilky;

		/// <summary>
		/// Box for typed or scanned codes, docked at the top of the form.
		/// </summary>
		private TextBox _InputBox;
		#endregion

		#region Konstruktory
		public F22035(FunctionInfo fi, Hashtable param)
			: base(fi, param)
		{
			
		}
		#endregion

		#region Metody
		protected override void AddControls()
		{
			// Each tab title comes from a parameter. The transport button is on unless its
			// parameter is other than "A", while the remove button appears only when its parameter
			// is "A".
			string tabTitle = Params.GetStringValue("zalozka_0", "Info");
			_InfoPage = new InfoTabPage(tabTitle, 0);
			_InfoPage.SuspendLayout();

			if (Params.GetStringValue("tl_nastaveni_druhu_prepravy", "A") == "A")
			{
				WmsButton btnSetDruhPrepravy = new WmsButton(Message.GetMessage("Nastavení Druhu přepravy"));
				btnSetDruhPrepravy.Click += new EventHandler(_BtnDruhPrepravy);
				_InfoPage.AddButtons(btnSetDruhPrepravy);
			}
			TabControl.TabPages.Add(_InfoPage);
			_InfoPage.ResumeLayout(false);

			tabTitle = Params.GetStringValue("zalozka_1", Message.GetMessage("Zásilky"));
			_VybraneZasilky = new GridTabPage(tabTitle, 1);
			_VybraneZasilky.SuspendLayout();

			if (Params.GetStringValue("tl_pridat_odebrat", "N") == "A")
			{
				WmsButton btnEditDoc = new WmsButton(Message.GetMessage("Odebrat"));
				btnEditDoc.Click += new EventHandler(_Btn_EditDoc_Click);

				_VybraneZasilky.AddButtons(btnEditDoc);
			}
			TabControl.TabPages.Add(_VybraneZasilky);
			_VybraneZasilky.ResumeLayout(false);

			tabTitle = Params.GetStringValue("zalozka_2", string.Empty);
			// The third tab is added only when its title parameter is non-empty.
			if (!string.IsNullOrEmpty(tabTitle))
			{
				GridTabPage netPage = new GridTabPage(tabTitle, 2);

				TabControl.TabPages.Add(netPage);
			}

			//! přidaní vstupu čteční box
			_InputBox = new TextBox();
			_InputBox.SuspendLayout();
			_InputBox.Font = Others.ApplyFontScale(_InputBox.Font);
			_InputBox.Dock = DockStyle.Top;
			_InputBox.Location = new Point(0, 0);
			_InputBox.KeyPress += new KeyPressEventHandler(_InputBox_KeyPress);
			Controls.Add(_InputBox);
			_InputBox.ResumeLayout(false);
		}

		

		protected override bool ShowStornoOnClosing()
		{
			return true;
		}

		private void _Btn_EditDoc_Click(object sender, EventArgs e)
		{
			try
			{
				// The new arguments carry only the document, function and package list taken from
				// the current document.
				Globals.DokladWMSArgs pars = new Globals.DokladWMSArgs();
				pars.DokladWMS = DokladWMSArgs.DokladWMS;
				pars.FunkceWMS = DokladWMSArgs.FunkceWMS;
				pars.PodrizenaBaleni = DokladWMSArgs.PodrizenaBaleni;

				List<int> ids = _VybraneZasilky.SelectedValues;
				
				// Nothing is removed without a selection or unless the user answers 0.
				if (ids.Count > 0 && QuestionForm.Show(Message.AnoNe, 0, 
					Message.GetMessage("Opravdu smazat označené položky?")) == 0)
				{
					foreach (var id in ids)
					{
						pars.PodrizenaBaleni.Remove(id);
					}
					//! Refresh kontejner pokud po remove nemám nikde ani jedné podřízené balení - Refresh zajistí založení zápisu na "" do tabulky položek
					if (pars.PodrizenaBaleni.Count == 0)
						pars.PodrizenaBaleni.AddRelation(0, "");

					int IDdoc;
					Globals.InsertUpdateDokladWMS(pars, out IDdoc);
				}
			}
			catch (Exception ex)
			{
				Globals.CatchEx(ex);
			}
			finally
			{
				// Runs whether or not the save succeeded, so the tab shows what is actually
				// stored.
				DokladWMSArgs.Refresh();

				//! Refresh aktuálně otevřeného pohledu
				RefreshTabPage(_VybraneZasilky);
			}
		}

		private void _BtnDruhPrepravy(object sender, EventArgs e)
		{
			if (_NastavDruhPrepravy())
				RefreshTabPage(_InfoPage);
		}

		protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
		{
			// Transport type is asked only when filtering by it is on and no implicit value is
			// configured; a 0 choice stops creation.
			if (Params.GetStringValue("filtrovat_druh_prepravy", "N") == "A" && Params.GetStringValue("implicitni_druh_prepravy", "N") == "N")
			{
				int druhPrepravy = _VyberDruhPrepravy();
				if (druhPrepravy == 0)
					throw new FFunctionException("Druh přepravy musí být zadán.");

				dokladArgs.DruhPrepravy = druhPrepravy;
			}

			// Recipient is asked under the same kind of rule, with the list narrowed by the
			// transport type chosen above.
			if (Params.GetStringValue("filtrovat_prijemce", "N") == "A" && Params.GetStringValue("implicitni_prijemce", "N") == "N")
			{
				int prijemce = _VyberPrijemce(dokladArgs);
				if (prijemce == 0)
					throw new FFunctionException("Nepodařilo se dohledat zásilku k předání.");

				dokladArgs.Prijemce = prijemce;
			}

			// Unless the nova_wms_expedice parameter allows a new dispatch, an existing one must
			// be picked; 0 stops creation.
			if (Params.GetStringValue("nova_wms_expedice", "N") == "N")
			{
				int expedice = _VyberExpedice(dokladArgs);
				if (expedice == 0)
					throw new FFunctionException("Nepodařilo se dohledat expedici k předání.");

				dokladArgs.Expedice = expedice;

				//! pokud není zadaná DruhPrepravy, ale je zadaná Expedice, tak ji přečtu z tabulky expedice
				if (Params.GetStringValue("filtrovat_druh_prepravy", "N") == "A")
				{
					// When filtering by transport type but none was chosen, the type is taken from
					// the picked dispatch, used only when exactly one row matches.
					if (dokladArgs.DruhPrepravy.IsNull || dokladArgs.DruhPrepravy.Value <= 0)
					{
						Retrieve ret = new Retrieve("wms_expedice_druh_prepravy");
						ret.AddParameter("cislo_subjektu", dokladArgs.Expedice);
						DataTable dt = ret.RetrieveDT();
						if (dt.Rows.Count == 1)
						{
							dokladArgs.DruhPrepravy = Convert.ToInt32(dt.Rows[0]["druh_prepravy"]);
						}
					}
				}
			}

			return Globals.InsertUpdateDokladWMS(dokladArgs);
		}



		/// <summary>
		/// výběr Druhu přepravy - dotaz na uživatele
		/// </summary>
		private int _VyberDruhPrepravy()
		{
			// Starts at 0 and takes the selector's integer value; callers treat 0 as no choice.
			int druhPrepravy = 0;
			var prms = new UserDataParams(Finfo.Funkce);
			var sc = new FSelect.Config("druh_prepravy", FSelect.ButtonsEnum.OkStorno, prms, true, true,
				Message.GetMessage("Výběr druhu přepravy"));
			using (FSelect fselect = new FSelect(sc))
			{
				druhPrepravy = fselect.GetIntValue;
			}

			return druhPrepravy;
		}

		/// <summary>
		/// výběr Příjemce - dotaz na uživatele
		/// </summary>
		private int _VyberPrijemce(Globals.DokladWMSArgs dokladArgs)
		{
			int prijemce = 0;
			var prms = new UserDataParams(Finfo.Funkce);
			// The recipient list is filtered by transport type only when that filter is on and a
			// positive type is set.
			if (Params.GetStringValue("filtrovat_druh_prepravy", "N") == "A" && !dokladArgs.DruhPrepravy.IsNull && dokladArgs.DruhPrepravy.Value > 0)
				prms.AddParameter("druh_prepravy", dokladArgs.DruhPrepravy.Value);

			var sc = new FSelect.Config("prijemce", FSelect.ButtonsEnum.OkStorno, prms, true, true,
				Message.GetMessage("Výběr příjemce"));
			using (FSelect fselect = new FSelect(sc))
			{
				prijemce = fselect.GetIntValue;
			}

			return prijemce;
		}

		/// <summary>
		/// výběr expedice (Adresáta) - dotaz na uživatele
		/// </summary>
		private int _VyberExpedice(Globals.DokladWMSArgs dokladArgs)
		{
			int expedice = 0;
			var prms = new UserDataParams(Finfo.Funkce);
			// The dispatch list is narrowed the same way as the recipient list.
			if (Params.GetStringValue("filtrovat_druh_prepravy", "N") == "A" && !dokladArgs.DruhPrepravy.IsNull && dokladArgs.DruhPrepravy.Value > 0)
				prms.AddParameter("druh_prepravy", dokladArgs.DruhPrepravy.Value);

			var sc = new FSelect.Config("wms_expedice", FSelect.ButtonsEnum.OkStorno, prms, true, true,
				Message.GetMessage("Výběr expedice"));
			using (FSelect fselect = new FSelect(sc))
			{
				expedice = fselect.GetIntValue;
			}

			return expedice;
		}

		/// <summary>
		/// výběr Zásilky - dotaz na uživatele
		/// </summary>
		/// <param name="cisloZasilky">Číslo vybrané zásilky</param>
		private int _VyberZasilky(Globals.DokladWMSArgs dokladArgs, string code, out string cisloZasilky)
		{
			int zasilka = 0;
			UserDataParams udp = new UserDataParams(Finfo.Funkce);
			// Each filter is added only for a positive value, and the transport type and recipient
			// filters also need their parameter set to "A".
			if (!dokladArgs.Expedice.IsNull && dokladArgs.Expedice.Value > 0)
				udp.AddParameter("expedice", dokladArgs.Expedice.Value);
			if (Params.GetStringValue("filtrovat_druh_prepravy", "N") == "A" && !dokladArgs.DruhPrepravy.IsNull && dokladArgs.DruhPrepravy.Value > 0)
				udp.AddParameter("druh_prepravy", dokladArgs.DruhPrepravy.Value);
			if (Params.GetStringValue("filtrovat_prijemce", "N") == "A" && !dokladArgs.Prijemce.IsNull && dokladArgs.Prijemce.Value > 0)
				udp.AddParameter("prijemce", dokladArgs.Prijemce.Value);

			FSelect.Config sc = new FSelect.Config("zasilky_pro_expedici", FSelect.ButtonsEnum.OkStorno, udp, false, true,
				Message.GetMessage("Výběr zásilky"));
			// The scanned or typed code is passed as the reference to look up in the shipment
			// list.
			sc.Reference = code;
			using (FSelect fselect = new FSelect(sc))
			{
				zasilka = fselect.GetIntValue;
				// Column 1 of the selected row is used as the shipment number in messages; a
				// cancel that leaves no selected row gives an empty number.
				cisloZasilky = (fselect.SelectedRow != null) ? fselect.SelectedRow[1].ToString() : "";
			}

			return zasilka;
		}

		/// <summary>
		/// Změna druhu přepravy v souvislosti s funkcí F22035.
		/// </summary>
		private bool _NastavDruhPrepravy()
		{
			bool result = false;
			try
			{
				Globals.DokladWMSArgs pars = new Globals.DokladWMSArgs();
				pars.DokladWMS = DokladWMSArgs.DokladWMS;
				pars.FunkceWMS = DokladWMSArgs.FunkceWMS;
				pars.PodrizenaBaleni = DokladWMSArgs.PodrizenaBaleni;

				// Returns true only when a positive type was chosen and the save reported success;
				// on cancel or error it returns false, and the title is refreshed either way.
				int druhPrepravy = _VyberDruhPrepravy();

				if (druhPrepravy > 0)
				{
					pars.DruhPrepravy = druhPrepravy;
					int IDdoc;
					result = Globals.InsertUpdateDokladWMS(pars, out IDdoc);
				}
			}
			catch (Exception ex)
			{
				Globals.CatchEx(ex);
			}
			finally
			{
				DokladWMSArgs.Refresh();
				SetFormTitle();
			}

			return result;
		}

		protected override bool RealizeCheck()
		{
			// Finishing is blocked while the transport type is null or 0.
			if (DokladWMSArgs.DruhPrepravy.IsNull || DokladWMSArgs.DruhPrepravy.Value == 0)
			{
				Message.Error("Druh přepravy musí být zadán.");
				return false;
			}
			else return true;
		}

		protected override void SetFormTitle()
		{
			// The title shows the function name followed by the transport type reference.
			this.Text = Finfo.Nazev + ": " + DokladWMSArgs.DruhPrepravyRefer;
		}
		#endregion

		#region Zachytnuti vstupu z inputBoxu
		/// <summary>
		/// odchytne co napsal do boxu a odešle
		/// </summary>
		private void _InputBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter in the box processes the typed text as CODE_128.
			if (IsPressedEnter(e))
				_ProcessBarcode(_InputBox.Text, BarCodeScanner.BarCodeTypes.CODE_128);
		}

		/// <summary>
		/// obdoba _InputBox_KeyPress pro čtečku čárového kódu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">parametry</param>
		protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
		{
			// Scanner input takes the same path as the input box, with the scanner's own code
			// type.
			this._ProcessBarcode(e.BarCode, e.CodeType);
		}

		/// <summary>
		/// Zpracování čárového kódu
		/// </summary>
		private bool _ProcessBarcode(string barcode, BarCodeScanner.BarCodeTypes codeType)
		{
			bool result = false;

			using (Base.Trace.TraceScope ts = Others.Trace.CreateScope("_ProcessBarcode", this))
			{
				try
				{
					#region Nahrani barcodu do WmsParser

					// The parsed value is shown back in the box without its prefix, matching the
					// form used on the label.
					Cache.BcParser.Parse(barcode, codeType);

					string textValue = Cache.BcParser.GetWMSattribute(WMSTextBoxesEnum.undefined, true);
					//! Zobrazuji bez prefixu - vstupuje se se stejným, který je i ve vizitce.
					if (_InputBox != null)
						_InputBox.Text = textValue;

					#endregion

					// An empty parsed value adds nothing; only the refresh below runs.
					if (!string.IsNullOrEmpty(textValue))
					{
						string cisloZasilky;
						int zasilka = _VyberZasilky(DokladWMSArgs, textValue, out cisloZasilky);

						if (zasilka > 0)
						{
							// A shipment already in the list is rejected, named by the number
							// taken from the selected row.
							if (DokladWMSArgs.PodrizenaBaleni.Contains(zasilka))
								throw new FFunctionException("Zásilka {0} již byla jednou přidána.", cisloZasilky);

							Globals.DokladWMSArgs pars = new Globals.DokladWMSArgs();
							pars.DokladWMS = DokladWMSArgs.DokladWMS;
							pars.FunkceWMS = DokladWMSArgs.FunkceWMS;
							pars.PodrizenaBaleni = DokladWMSArgs.PodrizenaBaleni;
							// The shipment is appended to the package list with empty text before
							// saving.
							pars.PodrizenaBaleni.AddRelation(zasilka, "");

							int IDdoc;
							result = Globals.InsertUpdateDokladWMS(pars, out IDdoc);
						}
						else
							throw new FFunctionException("Nebyl vybrán žádný doklad.");
					}
				}
				catch (Exception ex)
				{
					Globals.CatchEx(ex, ts);
				}
				finally//! Refresh dat
				{
					DokladWMSArgs.Refresh();

					//! Refresh aktuálně otevřeného pohledu
					RefreshVisibleTabPage();

					if (_InputBox != null)
					{
						// The box is cleared only after a successful save; otherwise the text
						// stays selected for correction, and focus returns for the next scan.
						if (result)
							_InputBox.Text = "";

						_InputBox.SelectAll();
						_InputBox.Focus();

					}
				}
			}

			return result;
		}
		#endregion
	}
}
