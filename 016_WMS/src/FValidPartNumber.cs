using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Base;
using Message = Base.Message;
using BarCodeScanner;

namespace WMS
{
	/// <summary>
	/// Kontrola Part number: the scanned (or typed) part number, and for check type "S" also the
	/// producer, must be a pair listed for the goods ("part_numbers_producer").
	/// </summary>
	[DesignerCategory("Code")]
	internal class FValidPartNumber : FBase
	{
		private TextBox _EditProducer = new TextBox();
		private TextBox _EditPrNm = new TextBox();
		private Label _LabelError = new Label();
		private string _TypKontroly;
		/// <summary>
		/// Each entry is "PARTNUMBER&lt;TAB&gt;PRODUCER" in upper case.
		/// </summary>
		private List<string> _ListPrNm = new List<string>();

		private FValidPartNumber(int zbozi, string typKontroly, string info)
			: base(true)
		{
			_TypKontroly = typKontroly;
			Retrieve r = new Retrieve("part_numbers_producer");
			r.AddParameter("zdroj", zbozi);
			r.AddParameter("typ", typKontroly);
			foreach (DataRow row in r.RetrieveDT().Rows)
				_ListPrNm.Add(row["partnumber"].ToString().ToUpper() + "\t" + row["producer"].ToString().ToUpper());

			Text = Message.GetMessage("Kontrola Part number");
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.Dock = DockStyle.Fill;
			panel.FlowDirection = FlowDirection.TopDown;
			Label labZbozi = new Label();
			labZbozi.AutoSize = true;
			labZbozi.Font = new Font(labZbozi.Font, FontStyle.Bold);
			labZbozi.Text = info;
			panel.Controls.Add(labZbozi);
			// Only check type "S" asks for the producer.
			if (typKontroly == "S")
			{
				panel.Controls.Add(_NewLabel(Message.GetMessage("Výrobce")));
				panel.Controls.Add(_EditProducer);
			}
			panel.Controls.Add(_NewLabel(Message.GetMessage("Part number")));
			panel.Controls.Add(_EditPrNm);
			_LabelError.AutoSize = true;
			_LabelError.ForeColor = Color.Red;
			_LabelError.Visible = false;
			panel.Controls.Add(_LabelError);
			_EditProducer.Width = _EditPrNm.Width = 250;
			_EditProducer.KeyDown += _Edit_KeyDown;
			_EditPrNm.KeyDown += _Edit_KeyDown;
			Controls.Add(panel);
		}

		/// <summary>
		/// True when the user gave a listed pair, false when the dialog was left without one.
		/// </summary>
		public static bool SelectPartNumber(int zbozi, string typKontroly, string info)
		{
			using (FValidPartNumber f = new FValidPartNumber(zbozi, typKontroly, info))
				return f.ShowDialog() == DialogResult.OK;
		}

		private static Label _NewLabel(string text)
		{
			Label l = new Label();
			l.AutoSize = true;
			l.Text = text;
			return l;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (_TypKontroly == "S") _EditProducer.Focus();
			else _EditPrNm.Focus();
		}

		/// <summary>
		/// A scan fills the focused box and moves to the other one, then the pair is checked.
		/// </summary>
		protected override void OnRetrievedBarCode(object sender, BarCodeReaderEventArgs e)
		{
			if (_EditProducer.Focused)
			{
				_EditProducer.Text = e.BarCode;
				_EditPrNm.Focus();
			}
			else
			{
				_EditPrNm.Text = e.BarCode;
				if (_TypKontroly == "S") _EditProducer.Focus();
			}
			_Kontrola();
		}

		private void _Edit_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				_Kontrola();
		}

		/// <summary>
		/// Checks once both values are there (for type "A" the part number alone is enough).
		/// </summary>
		private void _Kontrola()
		{
			if (string.IsNullOrEmpty(_EditPrNm.Text) || (string.IsNullOrEmpty(_EditProducer.Text) && _TypKontroly == "S"))
				return;
			string vzor = _EditPrNm.Text.ToUpper() + "\t" + _EditProducer.Text.ToUpper();
			if (_ListPrNm.Contains(vzor))
			{
				DialogResult = DialogResult.OK;
				return;
			}
			_LabelError.Text = Message.GetMessage("Part number {0} není pro zboží evidován.", _EditPrNm.Text);
			_LabelError.Visible = true;
			_EditPrNm.Focus();
			_EditPrNm.SelectAll();
		}
	}
}
