/*
 * Edits one WMS item's planned quantity. The constructor takes the item's id from the parameter
 * table and builds a quantity box with OK and back buttons. OK accepts only text that passes
 * Others.KontrolaStrToDec, then sends the quantity as an update of the class 22265 record with
 * that id. The dialog closes with OK only when XML.InsertUpdate reports success; otherwise it
 * stays open.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Base;
using Message = Base.Message;

namespace WMS
{
	/// <summary>
	/// Editace položky: shows a WMS item (KEY_OS_WMS_POLOZKA) and changes its planned quantity.
	/// </summary>
	internal class FEditWmsEntry : FBase
	{
		private readonly int _Polozka;
		private readonly TextBox _Pocet = new TextBox();

		public FEditWmsEntry(FFunction.FunctionInfo fi, Hashtable ht)
			: base(true)
		{
			Text = fi.Nazev;
			_Polozka = Others.ConvertToInt(ht["KEY_OS_WMS_POLOZKA"], 0);
			Label l = new Label();
			l.Text = Message.GetMessage("Množství");
			l.Dock = DockStyle.Top;
			_Pocet.Dock = DockStyle.Top;
			WmsButton ok = new WmsButton("OK");
			ok.Click += new EventHandler(_Ok_Click);
			WmsButton zpet = new WmsButton(Message.GetMessage("Zpět"));
			zpet.DialogResult = DialogResult.Cancel;
			ControlPanel panel = new ControlPanel();
			panel.AddControls(ok, zpet);
			// Top-docked controls added later are placed higher, so the label, added after the
			// box, stands above it.
			Controls.Add(_Pocet);
			Controls.Add(l);
			Controls.Add(panel);
		}

		private void _Ok_Click(object sender, EventArgs e)
		{
			if (!Others.KontrolaStrToDec(_Pocet.Text))
			{
				Message.Warning("Zadaná hodnota není platné číslo.");
				return;
			}
			try
			{
				XmlCommunicator.Record r = new XmlCommunicator.Record((int)DataObjectType.ns22265, _Polozka);
				// Invariant culture sends the number with a dot separator whatever the device's
				// culture is, e.g. 2,5 typed goes out as "2.5".
				r.Attributes.Add(new XmlCommunicator.Attribute("pocet_plan", Others.ConvertToDecimal(_Pocet.Text).ToString(System.Globalization.CultureInfo.InvariantCulture), true));
				ArrayList zaznamy;
				if (XML.InsertUpdate(r, out zaznamy))
					DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				// The error is handed to the common handler and the dialog stays open for another
				// try.
				Globals.CatchEx(ex);
			}
		}
	}
}
