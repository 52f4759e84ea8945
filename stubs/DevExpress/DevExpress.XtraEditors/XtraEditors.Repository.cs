// Stand-in for DevExpress.XtraEditors.Repository: the settings of each editor. An editor shows
// them on its inner Windows Forms control (Changed tells it to); a grid column's item chooses the
// kind of cell the grid shows.
using System;
using System.ComponentModel;
using System.Drawing;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
	public class RepositoryItem : Component, ISupportInitialize
	{
		private bool _readOnly;
		private string _nullText;

		/// <summary>
		/// A setting the editor shows changed.
		/// </summary>
		internal event EventHandler Changed;

		public RepositoryItem()
		{
			Appearance.Changed += (sender, e) => OnChanged();
		}

		public string Name { get; set; }

		public AppearanceObject Appearance { get; } = new AppearanceObject();

		/// <summary>
		/// Only Appearance is hooked to Changed and applied by the editors of this stub, whereas
		/// DevExpress also uses AppearanceFocused, AppearanceDisabled and AppearanceReadOnly in
		/// those states.
		/// </summary>
		public AppearanceObject AppearanceFocused { get; } = new AppearanceObject();

		public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();

		public AppearanceObject AppearanceReadOnly { get; } = new AppearanceObject();

		public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();

		public bool ReadOnly
		{
			get => _readOnly;
			set { _readOnly = value; OnChanged(); }
		}

		public string NullText
		{
			get => _nullText;
			set { _nullText = value; OnChanged(); }
		}

		public bool AutoHeight { get; set; } = true;

		public bool AutoWidth { get; set; }

		public BorderStyles BorderStyle { get; set; }

		public DefaultBoolean AllowHtmlDraw { get; set; }

		public DefaultBoolean AllowNullInput { get; set; }

		public FormatInfo DisplayFormat { get; } = new FormatInfo();

		public FormatInfo EditFormat { get; } = new FormatInfo();

		public event EventHandler EditValueChanged;

		public event CustomDisplayTextEventHandler CustomDisplayText;

		internal void RaiseEditValueChanged(object sender) => EditValueChanged?.Invoke(sender, EventArgs.Empty);

		/// <summary>
		/// The text a value is shown with: its own text unless a CustomDisplayText handler gives another.
		/// </summary>
		internal string GetDisplayText(object sender, object value)
		{
			// DisplayFormat is not applied here: a value shows its plain ToString text, whereas
			// DevExpress formats it by DisplayFormat first.
			var text = value?.ToString() ?? string.Empty;
			if (CustomDisplayText == null)
				return text;
			var e = new CustomDisplayTextEventArgs(value, text);
			CustomDisplayText(sender, e);
			return e.DisplayText;
		}

		protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

		public virtual void BeginInit()
		{
		}

		public virtual void EndInit() => OnChanged();
	}

	public class RepositoryItemTextEdit : RepositoryItem
	{
		private char _passwordChar;
		private int _maxLength;

		public char PasswordChar
		{
			get => _passwordChar;
			set { _passwordChar = value; OnChanged(); }
		}

		public bool UseSystemPasswordChar { get; set; }

		public int MaxLength
		{
			get => _maxLength;
			set { _maxLength = value; OnChanged(); }
		}

		/// <summary>
		/// No editor of this stub reads Mask, so input is not masked as it is in DevExpress.
		/// </summary>
		public MaskProperties Mask { get; } = new MaskProperties();

		public bool HideSelection { get; set; } = true;
	}

	public class RepositoryItemButtonEdit : RepositoryItemTextEdit
	{
		private TextEditStyles _textEditStyle;

		public RepositoryItemButtonEdit()
		{
			Buttons.Changed += (sender, e) => OnChanged();
		}

		/// <summary>
		/// The button an editor gets when none is given.
		/// </summary>
		protected virtual ButtonPredefines DefaultButtonKind => ButtonPredefines.Ellipsis;

		/// <summary>
		/// Settings made through BeginInit/EndInit give all their buttons; an editor left with none
		/// gets its default one.
		/// </summary>
		public override void EndInit()
		{
			if (Buttons.Count == 0)
				Buttons.Add(new EditorButton(DefaultButtonKind));
			base.EndInit();
		}

		public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

		public TextEditStyles TextEditStyle
		{
			get => _textEditStyle;
			set { _textEditStyle = value; OnChanged(); }
		}

		public event ButtonPressedEventHandler ButtonClick;

		public event ButtonPressedEventHandler ButtonPressed;

		/// <summary>
		/// Both events fire together on a click here, whereas in DevExpress ButtonPressed comes
		/// when the button is pressed down and ButtonClick when it is clicked.
		/// </summary>
		internal void RaiseButtonClick(object sender, EditorButton button)
		{
			ButtonPressed?.Invoke(sender, new ButtonPressedEventArgs(button));
			ButtonClick?.Invoke(sender, new ButtonPressedEventArgs(button));
		}
	}

	public class RepositoryItemComboBox : RepositoryItemButtonEdit
	{
		public RepositoryItemComboBox()
		{
			Items.Changed += (sender, e) => OnChanged();
		}

		protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.Combo;

		public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();

		public int DropDownRows { get; set; } = 7;

		public int DropDownItemHeight { get; set; }

		public bool PopupSizeable { get; set; }

		/// <summary>
		/// Sorted is kept, but the items are shown in the order they were given.
		/// </summary>
		public bool Sorted { get; set; }
	}

	public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
	{
		protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.SpinUp;

		private decimal _minValue;
		private decimal _maxValue;
		private bool _isFloatValue = true;

		public decimal MinValue
		{
			get => _minValue;
			set { _minValue = value; OnChanged(); }
		}

		public decimal MaxValue
		{
			get => _maxValue;
			set { _maxValue = value; OnChanged(); }
		}

		public bool IsFloatValue
		{
			get => _isFloatValue;
			set { _isFloatValue = value; OnChanged(); }
		}

		public decimal Increment { get; set; } = 1;
	}

	public class RepositoryItemTimeEdit : RepositoryItemButtonEdit
	{
		protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.SpinUp;

	}

	public class RepositoryItemDateEdit : RepositoryItemButtonEdit
	{
		protected override ButtonPredefines DefaultButtonKind => ButtonPredefines.Combo;

		public RepositoryItemTimeEdit CalendarTimeProperties { get; } = new RepositoryItemTimeEdit();

		public bool ShowWeekNumbers { get; set; }
	}

	public class RepositoryItemCheckEdit : RepositoryItem
	{
		private string _caption;

		public string Caption
		{
			get => _caption;
			set { _caption = value; OnChanged(); }
		}

		public CheckStyles CheckStyle { get; set; }

		public bool AllowGrayed { get; set; }

		public HorzAlignment GlyphAlignment { get; set; }

		public event EventHandler CheckedChanged;

		internal void RaiseCheckedChanged(object sender) => CheckedChanged?.Invoke(sender, EventArgs.Empty);
	}

	public class RepositoryItemRadioGroup : RepositoryItem
	{
		public RepositoryItemRadioGroup()
		{
			Items.Changed += (sender, e) => OnChanged();
		}

		public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();

		public int Columns { get; set; }
	}

	public class RepositoryItemProgressBar : RepositoryItem
	{
		private int _maximum = 100;
		private int _minimum;

		public int Maximum
		{
			get => _maximum;
			set { _maximum = value; OnChanged(); }
		}

		public int Minimum
		{
			get => _minimum;
			set { _minimum = value; OnChanged(); }
		}

		public int Step { get; set; } = 10;

		public bool ShowTitle { get; set; }

		public bool PercentView { get; set; } = true;

		public ProgressViewStyle ProgressViewStyle { get; set; }

		public Color StartColor { get; set; }

		public Color EndColor { get; set; }
	}
}

namespace DevExpress.XtraEditors.Mask
{
	public enum MaskType { None, Numeric, DateTime, DateTimeAdvancingCaret, RegEx, Regular, Simple, Custom }

	public class MaskProperties
	{
		public string EditMask { get; set; }

		public MaskType MaskType { get; set; }

		public bool UseMaskAsDisplayFormat { get; set; }
	}
}
