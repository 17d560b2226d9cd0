using System;
using System.Data.SqlTypes;

using Base;

namespace WMS
{
	/// <summary>
	/// Value set for one rich box: subject key, shown text and check state.
	/// </summary>
	public struct RichBoxValues
	{
		public int Subject;
		public string TextValue;
		public System.Windows.Forms.CheckState CheckBoxState;

		public RichBoxValues(int subjekt, string textValue, System.Windows.Forms.CheckState checkboxstate)
		{
			this.Subject = subjekt;
			this.TextValue = textValue;
			this.CheckBoxState = checkboxstate;
		}

		public RichBoxValues(SubjectClass subjekt, System.Windows.Forms.CheckState checkboxstate)
		{
			// Reads Subjekt.Value, so the subject must not be null.
			this.Subject = subjekt.Subjekt.Value;
			this.TextValue = subjekt.Reference;
			this.CheckBoxState = checkboxstate;

		}
	}

	/// <summary>
	/// RichBoxDefaults - struktura výchozích hodnot pro řídící prvek WmsRichBoxTab
	/// </summary>
	#region public class RichBoxDefaults : Knihovna pro rozšíření RichBoxu funkcí tlačítek
	[System.ComponentModel.DesignerCategory("Code")]
	public class RichBoxDefaults
	{
		public RichBoxControlMode ControlMode = RichBoxControlMode.No;
		public RichBoxEditMode EditMode = RichBoxEditMode.Normal;
		public System.Drawing.Color NoteColor;
		public Int32 DefaultSubject = 0;
		public String DefaultTextValue = String.Empty;
		public System.Windows.Forms.CheckState DefaultCheckBoxState = System.Windows.Forms.CheckState.Unchecked;
		public String DefaultLabelValue = String.Empty;
		public String DefaultNoteValue = String.Empty;
		/// <summary>
		/// When false, Enter with an empty text is not validated.
		/// </summary>
		public bool ValidateEmptyTextOnEnter = false;
		public InputDataType DataType = InputDataType.Default;

		public RichBoxDefaults()
			: base()
		{
		} 
	}
	#endregion
}
