using System.ComponentModel;
using System.Windows.Forms;
using Base;
using BarCodeScanner;

namespace WMS
{
	/// <summary>
	/// Text input of a WMS screen that also takes a scanned code. With onlyBarCode the text box
	/// is read-only and only a scan fills it; with autoConfirm a scan confirms the dialog at once.
	/// </summary>
	[DesignerCategory("Code")]
	public class WmsInputForm : InputForm
	{
		private readonly bool _AutoConfirm;

		public WmsInputForm(string label, bool onlyBarCode, bool autoConfirm, FFunction.WMSTextBoxesEnum box, bool showBoxName)
			: this(label, string.Empty, autoConfirm, box, showBoxName)
		{
			TextBox.ReadOnly = onlyBarCode;
		}

		public WmsInputForm(string label, string value, bool autoConfirm, FFunction.WMSTextBoxesEnum box, bool showBoxName)
			: base(showBoxName ? FFunction.WMSTextBoxName(box) + ": " + label : label, value)
		{
			_AutoConfirm = autoConfirm;
		}

		public override void OnRetrieveMessage(string message)
		{
			Value = message.Split('\v')[0];
			if (_AutoConfirm)
				DialogResult = DialogResult.OK;
		}
	}
}
