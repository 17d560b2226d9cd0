using Noris.LCS.Base;

using Noris.LCS.PrimaryVATDocument;
using Noris.Srv;


namespace Noris.Cyvelin.CK
{
	public class DokladTerminaluInst : NrsInstance
	{
		#region Class: DokladTerminaluInst

		/// <summary>
		/// Reakce na reset formuláře.
		/// </summary>
		/// <param name="e">Informace o události Reset včetně charakteru operace.</param>
		protected override void ResetAfter(ResetEventArgs e)
		{
			// A document created or reset on the terminal form always starts in state "Z"; the
			// base reset is not called here, so this is the only default applied.
			Master.SetItem (0, "stav_dokladu", "Z");
		}

		/// <summary>
		/// Reakce na změnu dat ve formuláři.
		/// </summary>
		/// <param name="e">Informace o changeování s detailním popisem.</param>
		protected override void FormDataChanged(FormDataChangedEventArgs e)
		{
			base.FormDataChanged(e);
		}

		#endregion

	}

}
