/*
 * Builds a composite input row from an optional label, text box, check box and note label, chosen
 * by ControlMode flags in the RichBoxDefaults given to the constructor. When the text is empty and
 * a default text exists, the default is shown as an italic placeholder, and TextValue then reads
 * as empty. Enter or SetTextAndValidate runs _Validate, which asks Validating subscribers for a
 * result and subject, applies the MustBeType check, updates IsValidated (raising
 * ValidateStateChanged on change) and moves focus to the next unvalidated RichBox sibling. Any
 * text change clears validation, and the check box can be checked only once the value is
 * validated, after which it disables the text box. The constructor neither lays out nor fills the
 * parts; Reset applies the defaults and calls ResizeControls, which sizes everything from a
 * measured reference string and raises HeightChanged.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace WMS
{
	public class RichBox : UserControl
	{
		/// <summary>
		/// Sender is the RichBox itself, not the inner control; used by the GotFocus event below.
		/// </summary>
		public delegate void BoxEventHandler(RichBox sender, System.EventArgs arg);

		#region Enums

		#endregion

		#region Validating event stuff

		/// <summary>
		/// _Validate creates these args with Result true and Subject 0, so a handler that leaves
		/// Subject alone makes the stored subject 0.
		/// </summary>
		public class ValidatingEventArgs : System.ComponentModel.CancelEventArgs
		{
			public bool Result;
			/// <summary>
			/// _Validate reads this field, which hides the inherited CancelEventArgs.Cancel
			/// property.
			/// </summary>
			public bool Cancel;
			public int Subject;
			public object UserData;
			public ValidatingEventArgs( bool cancel, bool result, int subject,  object userData)
			{
				this.Result=result;
				this.Cancel=cancel;
				this.Subject = subject;
				this.UserData = userData;
			}
		}

		/// <summary>
		/// The args are passed by ref, so a handler may replace the object and _Validate reads
		/// whichever instance is left.
		/// </summary>
		public delegate void ValidatingEvent(RichBox sender, ref ValidatingEventArgs e);
		public event ValidatingEvent Validating;

		public class ValidateStateArgs : System.ComponentModel.CancelEventArgs
		{
			/// <summary>
			/// Raised only from the _IsValidated setter, and only when the value actually flips.
			/// </summary>
			public bool Validated;
			public ValidateStateArgs( bool newstate)
			{
				this.Validated = newstate;
			}
		}
		public delegate void ValidateStateChangedEvent(RichBox sender, ValidateStateArgs arg);
		public event ValidateStateChangedEvent ValidateStateChanged;

		/// <summary>
		/// Raised by ResizeControls only when the computed height differs from the previous Height.
		/// </summary>
		public delegate void HeightChangedEvent(RichBox sender);
		public event HeightChangedEvent HeightChanged;

		#endregion

		#region Event dictionary ...

		/// <summary>
		/// Raised when the inner text box gains focus, with this RichBox as sender.
		/// </summary>
		public event BoxEventHandler GotFocus;
		#endregion

		#region Events

		#endregion

		#region PROTECTED Properties

		/// <summary>
		/// focused box color
		/// </summary>
		private Color _ColorFocusedBox{
			get{
				return Color.GreenYellow;
			}
		}

		/// <summary>
		/// default text color
		/// </summary>
		private Color _ColorDefaultText{
			get{
				return SystemColors.GrayText;
			}
		}

		/// <summary>
		/// confirmed text color
		/// </summary>
		private Color _ColorConfirmedText{
			// Placeholder color used instead of _ColorDefaultText when EditMode includes
			// MustBeType.
			get{
				return Color.Red;
			}
		}

		/// <summary>
		/// normal text color
		/// </summary>
		private Color _ColorNormalText{
			get{
				return Color.Black;
			}
		}

		/// <summary>
		/// True while the text box shows _DefaultTextValue as a placeholder; TextValue then returns
		/// an empty string.
		/// </summary>
		bool _TextDefaulted = false;
		/// <summary>
		/// Backing field of _IsValidated; writing it directly skips ValidateStateChanged, which
		/// SetRichBoxValues relies on.
		/// </summary>
		bool __IsValidated = false;

		#endregion

		#region Members ...
		/// <summary>
		/// Measured in ResizeControls to give the width w and height h from which every size and
		/// margin is derived.
		/// </summary>
		const string _ReferentString = "0000000000";

		/// <summary>
		/// Text that replaces the placeholder when it is cleared: the last printable key typed, an
		/// empty string after a control key, or the whole value set through TextValue or
		/// SetRichBoxValues.
		/// </summary>
		string _LastPressedKey = "";
		int _Subject = 0;
		bool _Setable = true;
		Font _TextFont;
		/// <summary>
		/// AutoValidate captured in the constructor; _Validate disables AutoValidate while raising
		/// Validating and restores this value afterwards.
		/// </summary>
		AutoValidate _Validace;
		RichBoxControlMode _ControlMode = RichBoxControlMode.No;
		RichBoxEditMode _EditMode = RichBoxEditMode.Normal;
		Base.InputDataType _DataType = Base.InputDataType.Alphanumeric;
		int _DefaultSubject = 0;
		string _DefaultTextValue = string.Empty;
		string _DefaultLabelValue = string.Empty;
		string _DefaultNoteValue = string.Empty;
		CheckState _DefaultCheckBoxState = CheckState.Unchecked;
		bool _ValidateEmptyTextOnEnter;
		Label _Label;
		TextBox _TextBox;
		CheckBox _CheckBox;
		Label _Note;

		string _LabelValue;
		string _NoteValue;
		Color _NoteColor;
		#endregion

		#region Properties ...
		private bool _IsValidated
		{
			get
			{
				return this.__IsValidated;
			}
			set
			{
				bool _BeforeValue = this.__IsValidated;
				try
				{
					this.__IsValidated = value;
					// XOR makes the event fire only on a real change, false to true or true to
					// false. If a handler throws, the state is forced to false without raising the
					// event again.
					if(this.ValidateStateChanged != null && (_BeforeValue ^ value) )
						this.ValidateStateChanged(this, new ValidateStateArgs(value));
				}
				catch(Exception ex)
				{
					WMS.Globals.CatchEx(ex);
					this.__IsValidated = false;
				}
			}
		}

		/// <summary>
		/// is text validated
		/// </summary>
		public bool IsValidated
		{
			get
			{
				return this.__IsValidated;
			}
		}

		public int SubjectValue
		{
			get
			{
				return this._Subject;
			}
			set
			{
				this._Subject = value;
			}
		}

		/// <summary>
		/// Can be set nulls and another values
		/// If is false, this values is fixed
		/// </summary>
		public bool Setable
		{
			get
			{
				return this._Setable;
			}
			set
			{
				this._Setable = value;
			}
		}

		public string LabelValue
		{
			get
			{
				string value = string.Empty;
				if(this._Label != null)
					value = this._LabelValue;
				return value;
			}
			set
			{
				// Ignored when there is no label; ResizeControls pushes the stored value into the
				// label text while computing its height.
				if(this._Label != null)
				{
					this._LabelValue = value;
					ResizeControls();
				}
			}
		}

		public string TextValue
		{
			get
			{
				string value = string.Empty;
				// Empty when there is no text box or while the placeholder is shown, so callers
				// never see the default text as input.
				if(this._TextBox != null && !this._TextDefaulted)
					value = this._TextBox.Text;
				return value;
			}
			set
			{
				if(this._TextBox != null)
				{
					// Stored first so that, if the placeholder is showing, the TextChanged handler
					// restores this value instead of the last typed key; the assignment below also
					// clears validation through TextChanged whenever the text changes.
					this._LastPressedKey = value;
					this._TextBox.Text = value;
					// Covers the case where Text did not change and TextChanged did not fire.
					this._SetTexDefaulted();
				}
			}
		}

		public string NoteValue
		{
			get
			{
				string value = string.Empty;
				if(this._Note != null)
					value = this._NoteValue;
				return value;
			}
			set
			{
				if(this._Note != null)
				{
					this._NoteValue = value;
					ResizeControls();
				}
			}
		}

		public CheckState CheckBoxState
		{
			get
			{
				CheckState value = CheckState.Unchecked;
				// Unchecked when there is no check box; setting the state then does nothing.
				if(this._CheckBox != null)
					value = this._CheckBox.CheckState;
				return value;
			}
			set
			{
				if(this._CheckBox != null)
					this._CheckBox.CheckState = value;
			}
		}

		
		public WMS.RichBoxControlMode ControlMode
		{
			get
			{
				return this._ControlMode;
			}
		}

		public RichBoxEditMode EditMode
		{
			get
			{
				return _EditMode;
			}
		}

		public int DefaultSubject
		{
			get
			{
				return _DefaultSubject;
			}
		}

		public string DefaultTextValue
		{
			get
			{
				return _DefaultTextValue;
			}
		}

		#endregion

		#region Methods publics ...

		#region Constructors ...

		public RichBox( RichBoxDefaults defaults)
		{
			// TabStop becomes true only if _CreateTextBox adds a text box.
			this.TabStop = false;
			this._SetDefaults(defaults);
			this._CreateControls();
			this._Validace = base.AutoValidate;
		}

		/// <summary>
		/// Creates no parts and sets no defaults.
		/// </summary>
		public RichBox()
		{
		}
		#endregion

		public bool SetTextAndValidate(string code, object userData)
		{
			bool _Value = false;
			// Null or empty code returns false and leaves the box unchanged. On success focus
			// moves on as after Enter; on failure _Validate has already refocused the text box.
			if(!string.IsNullOrEmpty(code))
			{
				this.TextValue = code;
				if(!string.IsNullOrEmpty(this.TextValue))
					_Value = this._Validate(userData);
				if(_Value)
					this.SelectNextRichBoxControl();
			}
			return _Value;
		}

		public bool SetTextAndValidate(string code)
		{
			return this.SetTextAndValidate( code, null);
		}

		#region defaults
		private void _SetDefaults( RichBoxDefaults defaults)
		{
			this._ControlMode = defaults.ControlMode;
			this._EditMode = defaults.EditMode;
			this._DataType = defaults.DataType;
			this._DefaultSubject = defaults.DefaultSubject;
			this._DefaultLabelValue = defaults.DefaultLabelValue;
			this._DefaultTextValue = defaults.DefaultTextValue;
			this._DefaultNoteValue = defaults.DefaultNoteValue;
			this._DefaultCheckBoxState = defaults.DefaultCheckBoxState;
			this._NoteColor = defaults.NoteColor;
			this._ValidateEmptyTextOnEnter = defaults.ValidateEmptyTextOnEnter;
		}

		/// <summary>
		/// Replaces the stored defaults and reapplies them; GetRitchBoxDefaults returns a matching
		/// snapshot.
		/// </summary>
		public void Reset( RichBoxDefaults defaults)
		{
			this._SetDefaults( defaults);
			this.Reset();
		}

		/// <summary>
		/// Remake Rich textbox to defaults
		/// </summary>
		public void Reset()
		{
			this._Subject = this._DefaultSubject;
			this._IsValidated = false;
			// Validation is set before CheckBoxState so a Checked default passes the
			// CheckStateChanged test instead of being reverted with a message.
			if(this._DefaultCheckBoxState == CheckState.Checked)
				this._IsValidated = true;

			this._Subject = this._DefaultSubject;
			this._LabelValue = this._DefaultLabelValue;
			this._NoteValue = this._DefaultNoteValue;
			this.CheckBoxState = _DefaultCheckBoxState;
			this._TextDefaulted = false;
			// Setting TextValue can raise TextChanged, which clears validation again; that is why
			// a Checked default is re-validated further down.
			this.TextValue = string.Empty;

			if(this._TextBox != null)
			{
				// Restores the normal font and color over any placeholder styling, so the
				// _SetTexDefaulted call below has to reapply the placeholder.
				this._TextBox.Font = this._TextFont;
				this._TextBox.ForeColor = this._ColorNormalText;
			}
			
			// With a placeholder flagged, this clears it to the empty _LastPressedKey and then,
			// finding the text empty, shows the placeholder again in italics.
			this._SetTexDefaulted();
			if(this._DefaultCheckBoxState == CheckState.Checked)
			{
				this._IsValidated = true;
				this._TextBox.Font = this._TextFont;
			}
			// ReadOnly counts as validated so SelectNextRichBoxControl skips it; disabling the
			// text box also turns TabStop off through _TextBox_EnabledChanged.
			if((this._EditMode & RichBoxEditMode.ReadOnly) > 0)
			{
				this._IsValidated = true;
				if(this._TextBox != null)
				{
					this._TextBox.Enabled = false;
					this._TextBox.Font = this._TextFont;
					this._TextBox.ForeColor = this._ColorNormalText;
				}
				if(this._CheckBox != null)
					this._CheckBox.Enabled = false;
			}
			// Without a text box there is nothing to enter, so the box always counts as validated.
			if((this._ControlMode & RichBoxControlMode.TextBox) == 0)
				this._IsValidated = true;
				
			this.ResizeControls();
		}

		public RichBoxDefaults GetRitchBoxDefaults()
		{
			return new RichBoxDefaults()
			{
				ControlMode = this._ControlMode,
				EditMode = this._EditMode,
				DataType = this._DataType,
				DefaultSubject = this._DefaultSubject,
				DefaultLabelValue = this._DefaultLabelValue,
				DefaultTextValue = this._DefaultTextValue,
				DefaultNoteValue = this._DefaultNoteValue,
				DefaultCheckBoxState = this._DefaultCheckBoxState,
				NoteColor = this._NoteColor,
				ValidateEmptyTextOnEnter = this._ValidateEmptyTextOnEnter
			};
		}
		#endregion
		#region ValuesPreservation

		/// <summary>
		/// TextValue is empty while the placeholder is shown, so a snapshot never holds the default
		/// text.
		/// </summary>
		public RichBoxValues GetRichBoxValues()
		{
			return new RichBoxValues()
			{
				Subject = this._Subject,
				TextValue = this.TextValue,
				CheckBoxState = this.CheckBoxState
			};
		}

		public void SetRichBoxValues(RichBoxValues richBoxValues, bool validated)
		{
			if(this._TextBox != null)
			{
				this._Subject = richBoxValues.Subject;
				this._LastPressedKey = richBoxValues.TextValue;
				this._TextBox.Font = this._TextFont;
				this._TextBox.ForeColor = this._ColorNormalText;

				this.TextValue = richBoxValues.TextValue;
				// The backing field is set without an event so that a Checked state below passes
				// the CheckStateChanged test.
				if(validated)
					this.__IsValidated = true;

				// Checked is refused when the value is not validated; the check box then keeps its
				// current state.
				bool warning = richBoxValues.CheckBoxState == CheckState.Checked && ! this._IsValidated;
				if(!warning)
					this.CheckBoxState = richBoxValues.CheckBoxState;
				if(validated)
				{
					// Dropping the backing field back to false lets the property setter raise
					// ValidateStateChanged once with true.
					this.__IsValidated = false;
					this._IsValidated = true;
				}
				// Clearing the flag makes TextValue read the box text; an empty restored value
				// with a default text then reads back as the default text.
				if(validated)
					this._TextDefaulted = false;
			}
		}
		#endregion

		#region select control
		/// <summary>
		/// select richboxControl after this
		/// </summary>
		public void SelectNextRichBoxControl()
		{
			try
			{
				if(this.Parent != null)
				{
					int index = this.Parent.Controls.GetChildIndex( this);
					int total = this.Parent.Controls.Count;
					bool nextAct = false;
					// Walks the siblings after this one in Controls order, wrapping past the end
					// and stopping before this one. Example with total 5 and index 3: i runs 4 to
					// 7, giving cindex 4, 0, 1, 2.
					for( int i = index + 1; i < total + index; i++)
					{
						int cindex = (i + total) - ((i + total) / total) * total;
						Control c = this.Parent.Controls[cindex];
						Type ctype = c.GetType();
						// Only controls of exactly this runtime type that are not yet validated
						// are eligible.
						if (ctype == this.GetType() && ! ((RichBox)c).IsValidated)
						{
							c.Focus();
							nextAct = true;
							break;
						}
					}
					// When no sibling RichBox is left unvalidated, focus goes to the next tab stop
					// after the parent's last child.
					if(!nextAct)
						this._SelectNextTabControl( this.Parent.Controls[total - 1]);
				}
			}
			catch(ObjectDisposedException){}
		}

		/// <summary>
		/// Tries in turn: the next tab stop after control in its parent without wrapping; the first
		/// tab stop inside each other child of the grandparent; then the next tab stop after this
		/// control's parent in the grandparent. Returns whether any call moved focus.
		/// </summary>
		private bool _SelectNextTabControl( Control control)
		{
			bool value = false;
			if(control.Parent != null)
			{
				value = control.Parent.SelectNextControl(control, true, true, false, false);
				if(!value)
				{
					if(control.Parent.Parent != null)
					{
						foreach(Control c in control.Parent.Parent.Controls)
						{
							if(c != control.Parent)
							{
								value = c.SelectNextControl(null, true, true, false, false);
								if(value)
									break;
							}
						}
					}
					if(!value)
					{
						if(control.Parent.Parent != null)
							value = control.Parent.Parent.SelectNextControl(this.Parent, true, true, false, false);
					}
				}
			}
			return value;
		}
		#endregion select control

		#region creates
		private void _CreateControls()
		{
			// Parts are added in this order, each only if its ControlMode flag is set.
			this._CreateLabel();
			this._CreateTextBox();
			this._CreateCheckBox();
			this._CreateNote();
		}

		private void _CreateLabel()
		{
			if((this._ControlMode & RichBoxControlMode.Label) > 0)
			{
				this._Label = new Label();
				this._Label.TextAlign = ContentAlignment.TopRight;
				this._Label.Font = Base.Others.ApplyFontScale( this._Label.Font);
				this.Controls.Add( this._Label);
			}
		}

		private void _CreateTextBox()
		{
			if((this._ControlMode & RichBoxControlMode.TextBox) > 0)
			{
				this._TextBox = new TextBox();

				this._TextFont = Base.Others.ApplyFontScale( this._TextBox.Font);
				this._TextBox.Font = this._TextFont;
				this._TextBox.Visible = true;

				this._TextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this._TextBox_KeyDown);
				this._TextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this._TextBox_KeyPress);
				this._TextBox.GotFocus += new EventHandler(this._TextBox_GotFocus);
				this._TextBox.LostFocus += new EventHandler(this._TextBox_LostFocus);
				this._TextBox.TextChanged += new EventHandler(this._TextBox_TextChanged);
				this._TextBox.EnabledChanged += new EventHandler(this._TextBox_EnabledChanged);

				this.Controls.Add( this._TextBox);

				// Only a text box makes the whole control reachable by Tab.
				this.TabStop = true;
			}
		}

		private void _CreateCheckBox()
		{
			// A check box needs a text box and is never created in ReadOnly mode.
			if((this._ControlMode & RichBoxControlMode.CheckBox) > 0
				&& (this._ControlMode & RichBoxControlMode.TextBox) > 0
				&& (this._EditMode & RichBoxEditMode.ReadOnly) == 0)
			{
				this._CheckBox = new CheckBox();

				this._CheckBox.Text = null;
				// Tab skips the check box and goes from the text box to the next control.
				this._CheckBox.TabStop = false;
				
				this._CheckBox.Click += new EventHandler(this._CheckBox_Click);
				this._CheckBox.CheckStateChanged += new EventHandler(this._CheckBox_CheckStateChanged);
				this.Controls.Add( this._CheckBox);
			}
		}

		private void _CreateNote()
		{
			if((this._ControlMode & RichBoxControlMode.Note) > 0)
			{
				this._Note = new Label();
				this._Note.Font = Base.Others.ApplyFontScale( this._Note.Font);
				this._Note.ForeColor = this._NoteColor;

				this.Controls.Add( this._Note);
			}
		}
		#endregion creates

		#region resize controls
		public void ResizeControls()
		{
			this.SuspendLayout();

			Graphics g = Base.Others.CreateGraphicsFromForm(this);
			int w = 64;
			int h = 24;

			// constant of text margin
			int margin = 3;
			int verticalmargin = 3;
			int xmargin = 5;

			// Sizes derive from the reference string drawn in the scaled default label font.
			// Example: w 80 and h 16 give margin 3, verticalmargin 2 and xmargin 2.
			using(Label reflabel = new  Label())
			{
				SizeF size = g.MeasureString( RichBox._ReferentString, Base.Others.ApplyFontScale( reflabel.Font));
				w = System.Convert.ToInt32(Math.Ceiling( size.Width));
				h = System.Convert.ToInt32(Math.Ceiling( size.Height));
				margin = w/24;
				verticalmargin = h/8;
				xmargin = h/6;
			}
			
			int LabelWidth = 0;
			int TextWidth = 0;
			int CheckBoxWidth = 0;
			int NoteWidth = 0;
			int XInterval = 0;
			int XCheck = 0;

			if(this.Controls.Contains( this._Label))
			{
				LabelWidth = w;
			}
			if(this.Controls.Contains( this._CheckBox))
			{
				CheckBoxWidth = h;
				XCheck = xmargin;
			}
			if(this.Controls.Contains( this._Note) && !string.IsNullOrEmpty(this._NoteValue))
			{
				// The note takes 1.4w less the check box and its gap, and only when note text
				// exists; an empty note takes no room from the text box.
				NoteWidth = (w * 14/10 - CheckBoxWidth - XCheck);
			}
			if(this.Controls.Contains( this._TextBox))
			{
				XInterval = xmargin;
				// The text box takes what is left, clamped to 1.2w..3w. Example: Width 400, w 80,
				// h 16 with label and check box gives 400-6-80-16-2-2 = 294, clamped to 240.
				TextWidth = this.Width - 2 * margin - LabelWidth - CheckBoxWidth - NoteWidth - XInterval - XCheck;
				if(TextWidth < w * 12/10 ) TextWidth = w * 12/10;
				if(TextWidth > w * 3) TextWidth = w * 3;
			}

			if(this.Controls.Contains( this._Label))
			{
				this._Label.Location = new Point(margin, verticalmargin);
				this._Label.Width = LabelWidth;
				// height can be autoadjusted after
				this._Label.Height = this._GetLabelHeight( this._Label, this._LabelValue, h, g);
			}

			if(this.Controls.Contains( this._TextBox))
			{
				// Without a label the text box starts at the left margin.
				this._TextBox.Location = new Point( (this.Controls.Contains( this._Label) ? this._Label.Location.X + this._Label.Width : margin) + XInterval, 0);
				this._TextBox.Width = TextWidth;
			}

			if(this.Controls.Contains( this._CheckBox))
			{
				// The check box is an h by h square right of the text box, which exists whenever a
				// check box was created.
				this._CheckBox.Bounds = new Rectangle( this._TextBox.Location.X + this._TextBox.Width + XCheck, verticalmargin, CheckBoxWidth, CheckBoxWidth);
			}

			if(this.Controls.Contains( this._Note))
			{
				// The note starts after the rightmost of check box, text box or label and
				// stretches to the right edge.
				int Start = margin;
				if(this.Controls.Contains( this._CheckBox))
					Start = this._CheckBox.Location.X + this._CheckBox.Width;
				else if(this.Controls.Contains( this._TextBox))
					Start = this._TextBox.Location.X + this._TextBox.Width + XCheck;
				else if(this.Controls.Contains( this._Label))
					Start = this._Label.Location.X + this._Label.Width + XInterval;
				
				this._Note.Location = new Point(Start, verticalmargin);
				this._Note.Width = this.Width - Start;
				// height can be autoadjusted after
				this._Note.Height = this._GetLabelHeight( this._Note, this._NoteValue, h, g);
			}

			// adjust this height
			bool _HeightChange = false;
			// Height is the lowest bottom edge among label, text box and note, at least h, plus
			// verticalmargin below.
			int _Height = h;
			if(this.Controls.Contains( this._Label))
				_Height = Math.Max(_Height, this._Label.Location.Y + this._Label.Height);
			if(this.Controls.Contains( this._TextBox))
				_Height = Math.Max(_Height, this._TextBox.Location.Y + this._TextBox.Height);
			if(this.Controls.Contains( this._Note))
				_Height = Math.Max(_Height, this._Note.Location.Y + this._Note.Height);
			_Height += verticalmargin;
			_HeightChange = !(_Height == this.Height);
			this.Height = _Height;
			if(this.HeightChanged != null && _HeightChange)
				this.HeightChanged(this);

			g.Dispose();
			// No pending layout is applied now; all bounds were set explicitly above.
			this.ResumeLayout(false);
		}
		#endregion resize controls
		#endregion

		#region Methodes privates ...
		private bool _Validate( object userData)
		{
			bool cancel = false;
			bool value = true;
			int newsubject = this._Subject;
			try
			{
				// for event validate don't used base.AutoValidate
				this.AutoValidate = AutoValidate.Disable;
				if(this.Validating != null)
				{
					// With no subscribers the text passes and the subject is unchanged.
					RichBox.ValidatingEventArgs e = new RichBox.ValidatingEventArgs(false, value, 0, userData);
					this.Validating( this, ref e);
					newsubject = e.Subject;
					value = e.Result;
					cancel = e.Cancel;
				}

				if(value)
				{
					if((this._EditMode & RichBoxEditMode.MustBeType) > 0)
					{
						// MustBeType fails when the returned subject differs from the default
						// subject, or, with default subject 0, when Base.Others.CompareValues
						// finds the text not matching the default text for _DataType. Example:
						// default subject 5 and returned 7 fails whatever the text.
						if(newsubject != this._DefaultSubject || (this._DefaultSubject == 0 && !Base.Others.CompareValues( this._DataType, this._DefaultTextValue, this.TextValue)))
						{
							value = false;
							Base.Message.Error("{0}: zadaná hodnota({1} : {2}) se liší od výchozí hodnoty({3} : {4}).", new object[]{this._LabelValue, newsubject.ToString(), this.TextValue, this._DefaultSubject.ToString(), this._DefaultTextValue});
						}
					}
				}
				this._Subject = newsubject;
			}
			catch(Exception ex)
			{
				WMS.Globals.CatchEx(ex);
				// An exception in a handler or check resets the subject to 0 and fails validation.
				this._Subject = 0;
				value = false;
			}
			finally
			{
				// Restored in finally so even a throwing handler leaves AutoValidate as captured
				// in the constructor.
				this.AutoValidate = this._Validace;
			}
			this._IsValidated = value;
			// A passed validation turns an indeterminate check box into Checked, which disables
			// the text box through CheckStateChanged.
			if(this._IsValidated && this.CheckBoxState == CheckState.Indeterminate)
				this.CheckBoxState = CheckState.Checked;
			// On failure focus returns to the text box for correction.
			if(!this._IsValidated)
				this._TextBox.Focus();
			return this._IsValidated;
		}
		private bool _Validate()
		{
			return _Validate(null);
		}

		private void _SetTexDefaulted()
		{
			// Without a text box or a default text no placeholder is ever shown.
			if(this._TextBox != null && !string.IsNullOrEmpty(this._DefaultTextValue))
			{
				if(this._TextDefaulted)
				{
					// The flag is cleared before Text is set so the nested TextChanged call does
					// not enter this branch again.
					this._TextDefaulted = false;
					this._TextBox.Font = this._TextFont;
					this._TextBox.ForeColor = this._ColorNormalText;
					// Example: placeholder shown, user types 'a'; TextChanged sees placeholder
					// plus 'a', and this replaces it with just 'a' and puts the caret after it.
					this._TextBox.Text = this._LastPressedKey.ToString();
					this._TextBox.SelectionStart = this._TextBox.Text.Length;
				}
				if(string.IsNullOrEmpty(this._TextBox.Text))
				{
					this._TextBox.Font = new Font( this._TextBox.Font.Name, this._TextBox.Font.Size, this._TextBox.Font.Style | FontStyle.Italic);
					
					if((this._EditMode & RichBoxEditMode.MustBeType) > 0)
						this._TextBox.ForeColor = this._ColorConfirmedText;
					else
						this._TextBox.ForeColor = this._ColorDefaultText;
					this._TextBox.Text = this._DefaultTextValue;

					// Set only after Text is assigned, so the nested TextChanged sees a non-empty,
					// not yet flagged text and leaves the placeholder in place.
					this._TextDefaulted = true;
				}
			}
		}

		private void _OnKeyDown( KeyEventArgs e)
		{
			// Up and Down move to the previous or next tab stop among the parent's direct
			// children, wrapping at the ends.
			if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
			{
				if (this.Parent != null)
					this.Parent.SelectNextControl(this, (e.KeyCode == Keys.Down), true, false, true);
			}
		}
		
		/// <summary>
		/// Wraps each newline-separated line to the label width with Base.Format.TextWordWrap,
		/// measures the result and writes it into the label. Null or empty text gives defaultHeight
		/// and leaves the label text empty.
		/// </summary>
		private int _GetLabelHeight(Label label, string labelText, int defaultHeight, Graphics g)
		{
			int _Value = defaultHeight;
			if(labelText != null && labelText != string.Empty)
			{
				string[] _Box = labelText.Split('\n');
				for(int i = 0; i < _Box.Length; i++)
				{
					string _Line = _Box[i];
					Base.Format.TextWordWrap(ref _Line, g, label.Font, label.Width);
					_Box[i] = _Line;
				}
				labelText = string.Join("\n", _Box);

				SizeF size = g.MeasureString( labelText, label.Font);
				_Value = System.Convert.ToInt32(Math.Ceiling(size.Height));
			}
			label.Text = labelText;
			return _Value;
		}
		#endregion

		#region Others events handler for controls ...
		private void _TextBox_TextChanged(object sender, EventArgs e)
		{
			// Every edit, placeholder swaps included, invalidates the value.
			this._IsValidated = false;
			this._SetTexDefaulted();
		}

		private void _TextBox_GotFocus(object sender, EventArgs e)
		{
			this._TextBox.BackColor = this._ColorFocusedBox;
			// Real text is selected so typing replaces it; with a placeholder the caret goes to
			// the start.
			if(!this._TextDefaulted)
				this._TextBox.SelectAll();
			else
				this._TextBox.Select(0,0);
			if(this.GotFocus != null)
				this.GotFocus( this, new System.EventArgs());
		}

		private void _TextBox_LostFocus(object sender, EventArgs e)
		{
			// Color.Empty drops the highlight back to the default background.
			this._TextBox.BackColor = Color.Empty;
		}
		
		private void _TextBox_EnabledChanged(object sender, EventArgs e)
		{
			// Disabling the text box, through ReadOnly or a checked check box, also takes the
			// whole control out of Tab order.
			this.TabStop = ((TextBox)sender).Enabled;
		}

		private void _TextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Passes the key to this control's own KeyDown subscribers before handling arrows.
			base.OnKeyDown( e);
			this._OnKeyDown( e);
		}

		private void _TextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(char.IsControl(e.KeyChar))
			{
				if(e.KeyChar == (char)Keys.Return)
				{
					// Marked handled so the text box does not process Enter itself.
					e.Handled = true;
					// In this mode Enter on a shown placeholder turns it into real text equal to
					// the default; typed text is left as is.
					if((this._EditMode & RichBoxEditMode.CanBeOnlyDefaultOnEnterOutOfEditControl) > 0)
					{
						this._LastPressedKey = this._DefaultTextValue;
						this._SetTexDefaulted();
					}
					bool _ValidResult = false;
					// Empty text is accepted without raising Validating unless
					// ValidateEmptyTextOnEnter is set; IsValidated is not changed then.
					if(!string.IsNullOrEmpty(this.TextValue) || this._ValidateEmptyTextOnEnter)
						_ValidResult = this._Validate();
					else
						_ValidResult = true;

					if(_ValidResult)
						this.SelectNextRichBoxControl();
				}
				else
				{
					// Other control keys such as Backspace leave nothing to restore, so a cleared
					// placeholder comes back as the placeholder.
					this._LastPressedKey = "";
				}
			}
			else
			{
				// Remembered so TextChanged can swap a shown placeholder for just this character.
				this._LastPressedKey = e.KeyChar.ToString();
			}
		}

		private void _CheckBox_Click(object sender, EventArgs e)
		{
			CheckBox checkBox = (CheckBox)sender;
			// Unchecked, including a check refused by CheckStateChanged, sends focus back to the
			// text box; checked moves to the next tab stop after this control.
			if(!checkBox.Checked)
				this._TextBox.Focus();
			else
				this.Parent.SelectNextControl(this, true, true, false, false);
		}

		private void _CheckBox_CheckStateChanged(object sender, EventArgs e)
		{
			CheckBox cb = (CheckBox)sender;
			// Checked is also true for Indeterminate, so that state takes the same branch.
			if((this._EditMode & RichBoxEditMode.ReadOnly) == 0 && this._TextBox != null)
			{
				if(cb.Checked)
				{
					// Checking an unvalidated value is refused with a message and reverted; the
					// revert raises this handler again and re-enables the text box.
					if(!this._IsValidated)
					{
						Base.Message.Info("Nejprve potvrdte hodnotu v editačním poli!");
						cb.CheckState = CheckState.Unchecked;
					}
					else
						this._TextBox.Enabled = false;
				}
				else
					this._TextBox.Enabled = true;
			}
		}
		#endregion

		#region Nested private classes ...

		#endregion Nested private classes ...

		#region Others components ...

		/// <summary>
		/// see http://msdn2.microsoft.com/en-us/library/3b2f68d7.aspx
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the child parts, ignoring ones already disposed, and empties the collection
			// before base disposal.
			foreach(Control c in this.Controls)
			{
				try
				{
					c.Dispose();
				}
				catch(ObjectDisposedException){}
			}
			this.Controls.Clear();
			base.Dispose( disposing);
		}
		#endregion 
	}
}
