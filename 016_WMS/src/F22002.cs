/*
 * Defines a value holder for a rich box entry (subject number, text and check-box state), a class
 * of defaults for that control, and the F22002 goods-issue function built on FSber. F22002
 * consists of overrides: they choose which input boxes and check boxes appear, lock the location
 * and goods boxes when the document already fixes them, ask for confirmation when collected items
 * differ from the document, and create the WMS document. Creation may first switch the warehouse,
 * then picks the source document or documents by source class in VyberPodkladu, links the order
 * and saves the arguments through Globals.InsertUpdateDokladWMS, returning its result.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;

using Base;

namespace WMS
{
	/// <summary>
	/// A value type, so each copy carries its own fields; both constructors fill all three fields,
	/// either from raw values or from a SubjectClass.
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

		/// <summary>
		/// Copies the subject's number and reference text, so subjekt must not be null.
		/// </summary>
		public RichBoxValues(SubjectClass subjekt, System.Windows.Forms.CheckState checkboxstate)
		{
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
		/// <summary>
		/// All fields are public and writable. They start as no control mode, normal edit mode,
		/// subject 0, empty texts, unchecked box, no empty-text check on Enter and the default data
		/// type, while NoteColor keeps the default Color value.
		/// </summary>
		public RichBoxControlMode ControlMode = RichBoxControlMode.No;
		public RichBoxEditMode EditMode = RichBoxEditMode.Normal;
		public System.Drawing.Color NoteColor;
		public Int32 DefaultSubject = 0;
		public String DefaultTextValue = String.Empty;
		public System.Windows.Forms.CheckState DefaultCheckBoxState = System.Windows.Forms.CheckState.Unchecked;
		public String DefaultLabelValue = String.Empty;
		public String DefaultNoteValue = String.Empty;
		public bool ValidateEmptyTextOnEnter = false;
		public InputDataType DataType = InputDataType.Default;

		public RichBoxDefaults()
			: base()
		{
		} 
	}
	#endregion

	/// <summary>
	/// Výdej zboží: issue of goods from the warehouse, with or without a source document; the
	/// collected items are compared with the document's items.
	/// </summary>
	internal class F22002 : FSber
	{
		public F22002(FunctionInfo fi, Hashtable ht)
			: base(fi, ht)
		{
		}

		/// <summary>
		/// The source class is read from the PAR_PODKLAD function parameter, with 211 as the
		/// fallback value; VyberPodkladu and CreateNewWmsDocument both branch on it.
		/// </summary>
		protected override int PodkladClassNumber
		{
			get { return Params.GetInt32Value(FFunction.PAR_PODKLAD, 211); }
		}

		protected override string GetTypPolozky()
		{
			return "O";
		}

		protected override Globals.TypMerneJednotky GetTypMerneJednotky()
		{
			// With a source document the document unit type is passed to GetParamMJ, otherwise the
			// basic unit type.
			return this.GetParamMJ(DokladSPodkladem ? Globals.TypMerneJednotky.Dokladova : Globals.TypMerneJednotky.Zakladni);
		}

		protected override void ShowCheckBox(object sender, ref FormTabPage.ShowCheckBoxEventArgs e)
		{
			// Only the first location and goods keys switch the check box on; every other key
			// leaves e.ShowCheckBox as it arrived.
			switch (e.Key)
			{
				case WMSTextBoxesEnum.umisteni1:
				case WMSTextBoxesEnum.zbozi:
					e.ShowCheckBox = true;
					break;
			}
		}

		protected override void ShowTextBox(FormTabPage sender, ref FormTabPage.ShowTextBoxEventArgs e)
		{
			// Defaults are loaded before the switch so the per-key settings below take precedence
			// over them.
			this.LoadDefaults(sender, e.Key, ref e.EditMode);
			switch (e.Key)
			{
				case WMSTextBoxesEnum.umisteni1:
					e.ShowBox = true;
					// When the document already holds a positive first location, the box is made
					// read-only and pre-filled with that location's reference and number, so the
					// user cannot pick another one.
					if (!DokladWMSArgs.Umisteni1.IsNull && 0 < DokladWMSArgs.Umisteni1.Value)
					{
						e.EditMode.ReadOnly = true;
						e.EditMode.DefaultText = DokladWMSArgs.Umisteni1Refer;
						e.EditMode.DefaulSubject = DokladWMSArgs.Umisteni1.Value;
					}
					break;
				case WMSTextBoxesEnum.sarze:
					// Batch and serial-number boxes appear only when the item's tracking flag
					// equals "A"; any other value hides them.
					e.ShowBox = sender.ZIA.SledovatVyrobniSarzi == "A";
					break;
				case WMSTextBoxesEnum.vyrobni_cislo:
					e.ShowBox = sender.ZIA.SledovatVyrobniCislo == "A";
					// An empty serial number is accepted when Enter is pressed.
					e.EditMode.ValidateEmptyTextOnEnter = false;
					break;
				case WMSTextBoxesEnum.zbozi:
					// A positive source on the document locks the goods box to that source in the
					// same way as the location above.
					if (!DokladWMSArgs.Zdroj.IsNull && DokladWMSArgs.Zdroj > 0)
					{
						e.EditMode.ReadOnly = true;
						e.EditMode.DefaultText = DokladWMSArgs.ZdrojRefer;
						e.EditMode.DefaulSubject = DokladWMSArgs.Zdroj.Value;
					}
					break;
			}
		}

		protected override bool RealizeCheck()
		{
			if (!JeVseVydano())
			{
				// Returning 0 from the question lets finishing go on; any other answer keeps the
				// function open by returning false.
				if (QuestionForm.Show(Message.AnoNe, 0,
						Message.GetMessage("Nalezen rozdíl mezi načtenými položkami a položkami dokladu!") + " " +
						Message.GetMessage("Opravdu ukončit {0}?", Finfo.Nazev)) != 0)
					return false;
			}
			return true;
		}

		protected override int CreateNewWmsDocument(Globals.DokladWMSArgs dokladArgs)
		{
			// The warehouse is switched first only when no source class is set (0) and all
			// warehouses are allowed; the source is picked and the order linked before the
			// arguments are saved.
			if (PodkladClassNumber == 0 && BratVsechnySklady)
				ZmenaSkladu(dokladArgs);
			this.VyberPodkladu(dokladArgs);
			this.UtvarZakazka2DokladWMS(dokladArgs);
			return Globals.InsertUpdateDokladWMS(dokladArgs);
		}

		/// <summary>
		/// Picks the source document(s) of the issue by the source class.
		/// </summary>
		protected virtual void VyberPodkladu(Globals.DokladWMSArgs dokladArgs)
		{
			// Classes 211 and 213 take one source document and, when all warehouses are allowed,
			// switch the warehouse to that source's one; 802 and 1188 take several sources; any
			// other class, including 0, picks none.
			switch (this.PodkladClassNumber)
			{
				case 211:
				case 213:
					this.VyberPodklad2DokladWMS(ref dokladArgs);
					if (BratVsechnySklady)
						ZmenaSkladuPodlePodkladu(dokladArgs.Podklad.Value);
					break;
				case 802:
				case 1188:
					this.VyberPodklady2DokladWMS(ref dokladArgs);
					break;
			}
		}
	}
}
