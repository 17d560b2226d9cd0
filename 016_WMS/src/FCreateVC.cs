using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Base;
using Message = Base.Message;
using BarCodeScanner;

namespace WMS
{
	/// <summary>
	/// Ruční vytvoření výrobních čísel: collects as many serial numbers as the quantity asks for
	/// (the given text first, then scanned or typed ones) and sorts them by the stock of the
	/// item's position into those in stock and those extra.
	/// </summary>
	[DesignerCategory("Code")]
	public class FCreateVC : FBase
	{
		private TextBox _InputBox = new TextBox();
		private ListBox _List = new ListBox();
		private int _Pozadovano;

		public List<string> VyrobniCislaStavem = new List<string>();
		public List<string> VyrobniCislaNavic = new List<string>();
		/// <summary>
		/// Extra serial numbers the stock of the position doesn't hold either.
		/// </summary>
		public List<string> VyrobniCislaNavicNeevidovane = new List<string>();

		public FCreateVC()
			: base(true)
		{
			Text = Message.GetMessage("Ruční vytvoření výrobních čísel");
			_InputBox.Dock = DockStyle.Top;
			_InputBox.KeyDown += new KeyEventHandler(_InputBox_KeyDown);
			_List.Dock = DockStyle.Fill;
			_List.KeyDown += new KeyEventHandler(_List_KeyDown);
			WmsButton ok = new WmsButton("OK");
			ok.DialogResult = DialogResult.OK;
			WmsButton zpet = new WmsButton(Message.GetMessage("Zpět"));
			zpet.DialogResult = DialogResult.Cancel;
			ControlPanel panel = new ControlPanel();
			panel.AddControls(ok, zpet);
			Controls.Add(_List);
			Controls.Add(_InputBox);
			Controls.Add(panel);
		}

		/// <summary>
		/// Takes the serial numbers of the text ("EDIT:" list or one number), asks for the rest
		/// up to the quantity and checks them against the stock as kontrola says. Cancelling
		/// the dialog leaves no serial number.
		/// </summary>
		public void InitDialog(decimal mnozstvi, string vyrobniCislo, Globals.Rozpad dimenze, FFunction.KontrolaStavuVC kontrola)
		{
			_Pozadovano = (int)Math.Ceiling(mnozstvi);
			string text = vyrobniCislo.StartsWith("EDIT:") ? vyrobniCislo.Substring(5) : vyrobniCislo;
			foreach (string vc in text.Split(','))
				_Pridej(vc);
			if (_List.Items.Count < _Pozadovano && ShowDialog() != DialogResult.OK)
				_List.Items.Clear();

			List<string> stavem = null;
			if (kontrola != FFunction.KontrolaStavuVC.BezKontroly)
			{
				Retrieve r = new Retrieve("vyrobni_cislo_rozpad");
				r.AddParameter("zdroj", dimenze.Zdroj.IsNull ? 0 : dimenze.Zdroj.Value);
				r.AddParameter("misto", dimenze.Umisteni.IsNull ? 0 : dimenze.Umisteni.Value);
				stavem = new List<string>();
				foreach (DataRow row in r.RetrieveDT().Rows)
					stavem.Add(row[1].ToString());
			}
			foreach (string vc in _List.Items)
			{
				if (stavem == null || stavem.Contains(vc))
					VyrobniCislaStavem.Add(vc);
				else
				{
					VyrobniCislaNavic.Add(vc);
					VyrobniCislaNavicNeevidovane.Add(vc);
				}
			}
		}

		public DataTable VyrobniCislaDT
		{
			get
			{
				DataTable dt = new DataTable("serialNumbers");
				dt.Columns.Add("serial_number", typeof(string));
				foreach (string vc in _List.Items)
					dt.Rows.Add(vc);
				return dt;
			}
		}

		public string VyrobniCislaToString()
		{
			List<string> list = new List<string>();
			foreach (string vc in _List.Items)
				list.Add(vc);
			return string.Join(",", list.ToArray());
		}

		private void _Pridej(string vc)
		{
			vc = vc.Trim();
			if (vc.Length > 0 && !_List.Items.Contains(vc))
				_List.Items.Add(vc);
			Text = Message.GetMessage("Výrobní čísla {0}/{1}", _List.Items.Count, _Pozadovano);
		}

		protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
		{
			_Pridej(e.BarCode);
		}

		private void _InputBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Enter) return;
			_Pridej(_InputBox.Text);
			_InputBox.Text = string.Empty;
			// The dialog closes by itself once the quantity is reached.
			if (_List.Items.Count >= _Pozadovano)
				DialogResult = DialogResult.OK;
		}

		private void _List_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete && _List.SelectedIndex >= 0)
				_List.Items.RemoveAt(_List.SelectedIndex);
		}
	}
}
