// Stand-in for DevExpress.XtraEditors: forms, labels, buttons and editors, each on the nearest
// plain Windows Forms control. An editor is a control holding one inner control (a TextBox, a
// ComboBox, a NumericUpDown, a DateTimePicker, a CheckBox, radio buttons or a ProgressBar) and
// the buttons of its Properties; it shows its Properties on that control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
	public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

	public class FormIconOptions
	{
		private readonly Form _form;

		internal FormIconOptions(Form form) => _form = form;

		public Icon Icon
		{
			get => _form.Icon;
			set { if (value != null) _form.Icon = value; }
		}

		public Image Image { get; set; }

		public bool ShowIcon
		{
			get => _form.ShowIcon;
			set => _form.ShowIcon = value;
		}
	}

	public class XtraForm : Form
	{
		public XtraForm() => IconOptions = new FormIconOptions(this);

		public FormIconOptions IconOptions { get; }

		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}

	public class XtraUserControl : UserControl
	{
		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}

	public class LabelControl : Label
	{
		public LabelControl()
		{
			Appearance.Changed += (sender, e) => Appearance.ApplyTo(this);
		}

		public AppearanceObject Appearance { get; } = new AppearanceObject();

		public AppearanceObject AppearanceHovered { get; } = new AppearanceObject();

		public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();

		public AppearanceObject AppearancePressed { get; } = new AppearanceObject();

		public bool AllowHtmlString { get; set; }

		public LabelAutoSizeMode AutoSizeMode { get; set; }

		public bool LineVisible { get; set; }

		/// <summary>
		/// With AllowHtmlString the text's tags (bold, colour, line breaks) are taken out: a plain
		/// label shows the text alone.
		/// </summary>
		public override string Text
		{
			get => base.Text;
			set => base.Text = AllowHtmlString && value != null ? Regex.Replace(value.Replace("<br>", Environment.NewLine), "<[^>]+>", string.Empty) : value;
		}
	}

	public class SimpleButtonImageOptions
	{
		public Image Image { get; set; }
	}

	public class SimpleButton : Button
	{
		/// <summary>
		/// Neither ImageOptions.Image nor Appearance reaches the button in this stub, whereas
		/// DevExpress draws the image and applies the font and colours.
		/// </summary>
		public SimpleButtonImageOptions ImageOptions { get; } = new SimpleButtonImageOptions();

		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}

	public class PanelControl : Panel, ISupportInitialize
	{
		public void BeginInit() => SuspendLayout();

		public void EndInit() => ResumeLayout();

		private BorderStyles _borderStyle;

		public new BorderStyles BorderStyle
		{
			get => _borderStyle;
			set
			{
				_borderStyle = value;
				base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
			}
		}

		public AppearanceObject Appearance { get; } = new AppearanceObject();
	}

	public class ListBoxControl : ListBox, ISupportInitialize
	{
		public AppearanceObject Appearance { get; } = new AppearanceObject();

		public bool ItemAutoHeight { get; set; }

		/// <summary>
		/// Scrolls the list so that the item is in view.
		/// </summary>
		public void MakeItemVisible(int index)
		{
			if (index < 0 || index >= Items.Count)
				return;
			int visible = Math.Max(1, ClientSize.Height / Math.Max(1, ItemHeight));
			if (index < TopIndex || index >= TopIndex + visible)
				TopIndex = Math.Max(0, index - visible + 1);
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}

	/// <summary>
	/// The base of the editors: a control that holds its inner control and shows its Properties.
	/// </summary>
	public abstract class BaseEdit : Control
	{
		private RepositoryItem _properties;
		private bool _updating;

		protected BaseEdit()
		{
			Size = new Size(100, 20);
		}

		public RepositoryItem Properties
		{
			get
			{
				if (_properties == null)
				{
					_properties = CreateRepositoryItem();
					_properties.Changed += OnPropertiesChanged;
				}
				return _properties;
			}
		}

		/// <summary>
		/// Edits with the given item's settings and events, as an editor in a grid cell does.
		/// </summary>
		internal void UseProperties(RepositoryItem item)
		{
			if (ReferenceEquals(_properties, item))
				return;
			if (_properties != null)
				_properties.Changed -= OnPropertiesChanged;
			_properties = item;
			_properties.Changed += OnPropertiesChanged;
			ApplyProperties();
		}

		private void OnPropertiesChanged(object sender, EventArgs e) => ApplyProperties();

		protected abstract RepositoryItem CreateRepositoryItem();

		/// <summary>
		/// Shows the Properties on the inner control.
		/// </summary>
		protected virtual void ApplyProperties()
		{
			Properties.Appearance.ApplyTo(this);
		}

		public abstract object EditValue { get; set; }

		private readonly ToolTip _toolTip = new ToolTip();
		private string _toolTipText;

		/// <summary>
		/// The hint shown over the editor while ShowToolTips is on.
		/// </summary>
		public string ToolTip
		{
			get => _toolTipText;
			set { _toolTipText = value; UpdateToolTip(); }
		}

		public bool ShowToolTips
		{
			get => _toolTip.Active;
			set { _toolTip.Active = value; UpdateToolTip(); }
		}

		private void UpdateToolTip()
		{
			_toolTip.SetToolTip(this, _toolTipText);
			if (InnerControl != null)
				_toolTip.SetToolTip(InnerControl, _toolTipText);
		}

		public event CustomDisplayTextEventHandler CustomDisplayText
		{
			add => Properties.CustomDisplayText += value;
			remove => Properties.CustomDisplayText -= value;
		}

		public event EventHandler EditValueChanged;

		/// <summary>
		/// No editor here calls OnEditValueChanging, so this event never fires in this stub,
		/// whereas in DevExpress it comes before each change of EditValue and can cancel it.
		/// </summary>
		public event ChangingEventHandler EditValueChanging;

		public bool IsModified { get; set; }

		public bool ReadOnly
		{
			get => Properties.ReadOnly;
			set => Properties.ReadOnly = value;
		}

		/// <summary>
		/// Only a TextBox inner control is selected, so a ComboBoxEdit's text is left as it is,
		/// unlike in DevExpress.
		/// </summary>
		public void SelectAll() => (InnerControl as TextBoxBase)?.SelectAll();

		protected abstract Control InnerControl { get; }

		/// <summary>
		/// Runs a change of the inner control made by the editor itself, without reporting it as
		/// the user's.
		/// </summary>
		protected void Silently(Action action)
		{
			bool updating = _updating;
			_updating = true;
			try
			{
				action();
			}
			finally
			{
				_updating = updating;
			}
		}

		protected bool Updating => _updating;

		protected void OnEditValueChanged()
		{
			IsModified = true;
			EditValueChanged?.Invoke(this, EventArgs.Empty);
			Properties.RaiseEditValueChanged(this);
		}

		protected bool OnEditValueChanging(object oldValue, object newValue)
		{
			if (EditValueChanging == null)
				return true;
			var e = new ChangingEventArgs(oldValue, newValue);
			EditValueChanging(this, e);
			return !e.Cancel;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			InnerControl?.Focus();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			base.OnEnabledChanged(e);
			ApplyProperties();
		}
	}

	/// <summary>
	/// A text editor: a TextBox, with the buttons of its Properties at its right.
	/// </summary>
	public class TextEdit : BaseEdit
	{
		private readonly Control _inner;
		private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel
		{
			Dock = DockStyle.Right, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
			WrapContents = false, Margin = Padding.Empty, Padding = Padding.Empty,
		};
		private string _text = string.Empty;

		public TextEdit()
		{
			_inner = CreateInnerControl();
			_inner.Dock = DockStyle.Fill;
			_inner.TextChanged += (sender, e) => OnInnerTextChanged();
			_inner.KeyDown += (sender, e) => OnKeyDown(e);
			_inner.KeyPress += (sender, e) => OnInnerKeyPress(e);
			Controls.Add(_inner);
			Controls.Add(_buttons);
			ApplyProperties();
		}

		protected virtual Control CreateInnerControl() => new TextBox();

		protected override Control InnerControl => _inner;

		protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemTextEdit();

		public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)base.Properties;

		protected virtual bool IsTextEditable => true;

		protected virtual void OnInnerKeyPress(KeyPressEventArgs e)
		{
			if (!IsTextEditable || Properties.ReadOnly)
				e.Handled = true;
		}

		protected virtual void OnInnerTextChanged()
		{
			if (_inner.Text == _text)
				return;
			_text = _inner.Text;
			base.OnTextChanged(EventArgs.Empty);
			if (!Updating)
				OnEditValueChanged();
		}

		public override string Text
		{
			get => _inner?.Text ?? string.Empty;
			set
			{
				if (_inner == null)
					return;
				_inner.Text = value ?? string.Empty;
			}
		}

		public override object EditValue
		{
			get => Text;
			set => Text = value?.ToString();
		}

		protected override void ApplyProperties()
		{
			if (_inner == null)
				return;
			base.ApplyProperties();
			if (_inner is TextBox box)
			{
				box.PasswordChar = Properties.PasswordChar;
				// MaxLength 0 means no limit in DevExpress; here it gives the TextBox's default
				// cap of 32767 characters.
				box.MaxLength = Properties.MaxLength > 0 ? Properties.MaxLength : 32767;
				box.ReadOnly = Properties.ReadOnly || !IsTextEditable;
			}
			UpdateButtons();
		}

		/// <summary>
		/// Shows a Windows Forms button for each visible editor button the inner control does not
		/// draw itself.
		/// </summary>
		private void UpdateButtons()
		{
			_buttons.Controls.Clear();
			if (!(base.Properties is RepositoryItemButtonEdit properties))
				return;
			for (int i = 0; i < properties.Buttons.Count; i++)
			{
				var editorButton = properties.Buttons[i];
				editorButton.Index = i;
				if (!editorButton.Visible || IsDrawnByInnerControl(editorButton.Kind))
					continue;
				var button = new Button
				{
					Text = editorButton.ImageOptions?.Image != null ? string.Empty : editorButton.Caption ?? KindText(editorButton.Kind),
					Image = editorButton.ImageOptions?.Image,
					Enabled = editorButton.Enabled && Enabled,
					Width = editorButton.Width > 0 ? editorButton.Width : 24,
					Height = Math.Max(18, ClientSize.Height),
					Margin = Padding.Empty,
					Tag = editorButton,
					TabStop = false,
				};
				button.Click += (sender, e) => PerformClick(editorButton);
				_buttons.Controls.Add(button);
			}
			_buttons.Visible = _buttons.Controls.Count > 0;
		}

		protected virtual bool IsDrawnByInnerControl(ButtonPredefines kind) => false;

		private static string KindText(ButtonPredefines kind)
		{
			switch (kind)
			{
				case ButtonPredefines.Ellipsis: return "...";
				case ButtonPredefines.Delete:
				case ButtonPredefines.Close:
				case ButtonPredefines.Clear: return "x";
				case ButtonPredefines.Plus: return "+";
				case ButtonPredefines.Minus: return "-";
				case ButtonPredefines.OK: return "OK";
				case ButtonPredefines.Combo:
				case ButtonPredefines.DropDown:
				case ButtonPredefines.Down:
				case ButtonPredefines.SpinDown: return "v";
				case ButtonPredefines.Up:
				case ButtonPredefines.SpinUp: return "^";
				case ButtonPredefines.Left:
				case ButtonPredefines.SpinLeft: return "<";
				case ButtonPredefines.Right:
				case ButtonPredefines.SpinRight: return ">";
				case ButtonPredefines.Search: return "?";
				default: return "*";
			}
		}

		/// <summary>
		/// Clicks the editor button as the user does.
		/// </summary>
		public void PerformClick(EditorButton button)
		{
			if (base.Properties is RepositoryItemButtonEdit properties)
				properties.RaiseButtonClick(this, button);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			foreach (Control button in _buttons.Controls)
				button.Height = Math.Max(18, ClientSize.Height);
		}
	}

	public class ButtonEdit : TextEdit
	{
		protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemButtonEdit();

		public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;

		protected override bool IsTextEditable => Properties.TextEditStyle == TextEditStyles.Standard;

		public event ButtonPressedEventHandler ButtonClick
		{
			add => Properties.ButtonClick += value;
			remove => Properties.ButtonClick -= value;
		}

		public event ButtonPressedEventHandler ButtonPressed
		{
			add => Properties.ButtonPressed += value;
			remove => Properties.ButtonPressed -= value;
		}
	}

	/// <summary>
	/// A list editor on a ComboBox (its own drop-down button is the Combo button); with
	/// DisableTextEditor the text can only be chosen from the list.
	/// </summary>
	public class ComboBoxEdit : ButtonEdit
	{
		private ComboBox Box => (ComboBox)InnerControl;

		public ComboBoxEdit()
		{
			Box.SelectedIndexChanged += (sender, e) =>
			{
				SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
				SelectedValueChanged?.Invoke(this, EventArgs.Empty);
			};
			Box.DropDown += (sender, e) =>
			{
				var args = new CancelEventArgs();
				QueryPopUp?.Invoke(this, args);
				if (args.Cancel)
					Box.DroppedDown = false;
			};
		}

		protected override Control CreateInnerControl() => new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };

		protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemComboBox();

		public new RepositoryItemComboBox Properties => (RepositoryItemComboBox)base.Properties;

		protected override bool IsDrawnByInnerControl(ButtonPredefines kind) => kind == ButtonPredefines.Combo || kind == ButtonPredefines.DropDown;

		public event EventHandler SelectedIndexChanged;

		public event EventHandler SelectedValueChanged;

		public event CancelEventHandler QueryPopUp;

		public int SelectedIndex
		{
			get => Box.SelectedIndex;
			set => Box.SelectedIndex = value < Box.Items.Count ? value : -1;
		}

		public object SelectedItem
		{
			get => Box.SelectedItem;
			set
			{
				int index = Properties.Items.IndexOf(value);
				if (index >= 0)
					Box.SelectedIndex = index;
				else
					Text = value?.ToString();
			}
		}

		public override object EditValue
		{
			get => Box.SelectedIndex >= 0 ? Box.SelectedItem : (string.IsNullOrEmpty(Text) ? null : Text);
			set => SelectedItem = value;
		}

		public void ShowPopup() => Box.DroppedDown = true;

		public void ClosePopup() => Box.DroppedDown = false;

		protected override void ApplyProperties()
		{
			if (InnerControl == null)
				return;
			base.ApplyProperties();
			var items = Properties.Items.Cast<object>().ToArray();
			if (!Box.Items.Cast<object>().SequenceEqual(items))
			{
				var selected = Box.SelectedItem;
				var text = Box.Text;
				Silently(() =>
				{
					Box.Items.Clear();
					Box.Items.AddRange(items);
					// The selected item stays selected; a value given before the items is selected
					// once an item equals it, as the editor's value picks its item.
					int index = selected == null ? Array.FindIndex(items, item => !string.IsNullOrEmpty(text) && item?.ToString() == text) : Array.IndexOf(items, selected);
					if (index >= 0)
						Box.SelectedIndex = index;
					else
						Box.Text = text;
				});
			}
			Box.MaxDropDownItems = Math.Max(1, Properties.DropDownRows);
		}

		protected override void OnInnerTextChanged()
		{
			base.OnInnerTextChanged();
		}
	}

	public class BaseSpinEdit : ButtonEdit
	{
	}

	/// <summary>
	/// A number editor on a NumericUpDown.
	/// </summary>
	public class SpinEdit : BaseSpinEdit
	{
		private NumericUpDown Box => (NumericUpDown)InnerControl;

		public SpinEdit()
		{
			Box.ValueChanged += (sender, e) =>
			{
				if (!Updating)
					OnEditValueChanged();
			};
		}

		protected override Control CreateInnerControl() => new NumericUpDown { Minimum = -1000000000000m, Maximum = 1000000000000m };

		protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemSpinEdit();

		public new RepositoryItemSpinEdit Properties => (RepositoryItemSpinEdit)base.Properties;

		protected override bool IsDrawnByInnerControl(ButtonPredefines kind) => kind == ButtonPredefines.Combo || kind == ButtonPredefines.SpinUp || kind == ButtonPredefines.SpinDown;

		public decimal Value
		{
			get => Box.Value;
			set => Box.Value = Math.Max(Box.Minimum, Math.Min(Box.Maximum, value));
		}

		public override object EditValue
		{
			get => Value;
			// Null gives 0 here, whereas a DevExpress SpinEdit can hold null and show no number.
			set => Value = value == null ? 0 : Convert.ToDecimal(value);
		}

		protected override void OnInnerTextChanged()
		{
		}

		protected override void ApplyProperties()
		{
			if (InnerControl == null)
				return;
			base.ApplyProperties();
			// With MinValue and MaxValue both 0 the range is plus or minus 1,000,000,000,000 here,
			// whereas DevExpress sets no limit.
			bool bounded = Properties.MinValue != 0 || Properties.MaxValue != 0;
			Box.Minimum = bounded ? Properties.MinValue : -1000000000000m;
			Box.Maximum = bounded ? Properties.MaxValue : 1000000000000m;
			// The decimal places come from the scale of Increment, unlike DevExpress, which shows
			// the value by its display format: Increment 0.25 has scale 2, so two places are
			// shown, while Increment 1 gives none even with IsFloatValue.
			Box.DecimalPlaces = Properties.IsFloatValue ? (decimal.GetBits(Properties.Increment)[3] >> 16) & 0xFF : 0;
			Box.Increment = Properties.Increment;
			Box.ReadOnly = Properties.ReadOnly;
		}
	}

	/// <summary>
	/// A date editor on a DateTimePicker.
	/// </summary>
	public class DateEdit : ButtonEdit
	{
		private DateTimePicker Box => (DateTimePicker)InnerControl;

		public DateEdit()
		{
			Box.ValueChanged += (sender, e) =>
			{
				if (!Updating)
					OnEditValueChanged();
			};
		}

		protected override Control CreateInnerControl() => new DateTimePicker { Format = DateTimePickerFormat.Short };

		protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemDateEdit();

		public new RepositoryItemDateEdit Properties => (RepositoryItemDateEdit)base.Properties;

		protected override bool IsDrawnByInnerControl(ButtonPredefines kind) => kind == ButtonPredefines.Combo || kind == ButtonPredefines.DropDown;

		public DateTime DateTime
		{
			get => Box.Value;
			set => Box.Value = value < Box.MinDate ? Box.MinDate : value > Box.MaxDate ? Box.MaxDate : value;
		}

		public override object EditValue
		{
			get => DateTime;
			// Anything but a DateTime, null included, gives today here, whereas a DevExpress
			// DateEdit holds null as an empty editor; dates outside the picker's MinDate to
			// MaxDate are moved to the nearer end.
			set => DateTime = value is DateTime date ? date : DateTime.Today;
		}

		protected override void OnInnerTextChanged()
		{
		}
	}

	/// <summary>
	/// A time editor on a DateTimePicker showing the time.
	/// </summary>
	public class TimeEdit : BaseSpinEdit
	{
		private DateTimePicker Box => (DateTimePicker)InnerControl;

		public TimeEdit()
		{
			Box.ValueChanged += (sender, e) =>
			{
				if (!Updating)
					OnEditValueChanged();
			};
		}

		protected override Control CreateInnerControl() => new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true };

		protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemTimeEdit();

		public new RepositoryItemTimeEdit Properties => (RepositoryItemTimeEdit)base.Properties;

		protected override bool IsDrawnByInnerControl(ButtonPredefines kind) => kind == ButtonPredefines.Combo || kind == ButtonPredefines.SpinUp || kind == ButtonPredefines.SpinDown;

		public DateTime Time
		{
			get => Box.Value;
			// Only the time of day is kept, on today's date, whereas DevExpress keeps the whole
			// DateTime given.
			set => Box.Value = DateTime.Today.Add(value.TimeOfDay);
		}

		public TimeSpan TimeOfDay
		{
			get => Box.Value.TimeOfDay;
			set => Box.Value = DateTime.Today.Add(value);
		}

		public override object EditValue
		{
			get => Time;
			set => Time = value is DateTime date ? date : DateTime.Today;
		}

		protected override void OnInnerTextChanged()
		{
		}
	}

	/// <summary>
	/// A check box; its caption is Properties.Caption.
	/// </summary>
	public class CheckEdit : BaseEdit
	{
		private readonly CheckBox _box = new CheckBox { Dock = DockStyle.Fill, AutoSize = false };

		public CheckEdit()
		{
			_box.CheckedChanged += (sender, e) =>
			{
				CheckedChanged?.Invoke(this, EventArgs.Empty);
				Properties.RaiseCheckedChanged(this);
				if (!Updating)
					OnEditValueChanged();
			};
			_box.CheckStateChanged += (sender, e) => CheckStateChanged?.Invoke(this, EventArgs.Empty);
			Controls.Add(_box);
			ApplyProperties();
		}

		protected override Control InnerControl => _box;

		protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckEdit();

		public new RepositoryItemCheckEdit Properties => (RepositoryItemCheckEdit)base.Properties;

		public event EventHandler CheckedChanged;

		public event EventHandler CheckStateChanged;

		public bool Checked
		{
			get => _box.Checked;
			set => _box.Checked = value;
		}

		public CheckState CheckState
		{
			get => _box.CheckState;
			set => _box.CheckState = value;
		}

		public override string Text
		{
			get => Properties.Caption ?? string.Empty;
			set => Properties.Caption = value;
		}

		public override object EditValue
		{
			get => Properties.AllowGrayed && _box.CheckState == CheckState.Indeterminate ? (object)null : _box.Checked;
			set
			{
				if (value == null)
					_box.CheckState = Properties.AllowGrayed ? CheckState.Indeterminate : CheckState.Unchecked;
				else
					_box.Checked = Convert.ToBoolean(value);
			}
		}

		protected override void ApplyProperties()
		{
			if (_box == null)
				return;
			base.ApplyProperties();
			_box.Text = Properties.Caption ?? string.Empty;
			_box.ThreeState = Properties.AllowGrayed;
			_box.AutoCheck = !Properties.ReadOnly;
		}
	}

	/// <summary>
	/// Radio buttons, one an item of Properties.Items, one above the other when there is room,
	/// else side by side.
	/// </summary>
	public class RadioGroup : BaseEdit
	{
		private readonly Panel _panel = new Panel { Dock = DockStyle.Fill };
		private int _selectedIndex = -1;

		public RadioGroup()
		{
			Controls.Add(_panel);
			ApplyProperties();
		}

		protected override Control InnerControl => _panel;

		protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemRadioGroup();

		public new RepositoryItemRadioGroup Properties => (RepositoryItemRadioGroup)base.Properties;

		public event EventHandler SelectedIndexChanged;

		public int SelectedIndex
		{
			get => _selectedIndex;
			set
			{
				if (value == _selectedIndex)
					return;
				_selectedIndex = value < Properties.Items.Count ? value : -1;
				Silently(() =>
				{
					for (int i = 0; i < _panel.Controls.Count; i++)
						((RadioButton)_panel.Controls[i]).Checked = i == _selectedIndex;
				});
				SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
				OnEditValueChanged();
			}
		}

		public override object EditValue
		{
			get => _selectedIndex >= 0 ? Properties.Items[_selectedIndex].Value : null;
			set => SelectedIndex = Properties.Items.GetItemIndexByValue(value);
		}

		protected override void ApplyProperties()
		{
			if (_panel == null)
				return;
			base.ApplyProperties();
			int count = Properties.Items.Count;
			if (_panel.Controls.Count != count)
			{
				_panel.Controls.Clear();
				for (int i = 0; i < count; i++)
				{
					int index = i;
					var button = new RadioButton { AutoSize = false };
					button.CheckedChanged += (sender, e) =>
					{
						if (!Updating && button.Checked)
							SelectedIndex = index;
					};
					_panel.Controls.Add(button);
				}
			}
			for (int i = 0; i < count; i++)
			{
				var button = (RadioButton)_panel.Controls[i];
				button.Text = Properties.Items[i].Description;
				button.Enabled = Properties.Items[i].Enabled && !Properties.ReadOnly;
				bool isSelected = i == _selectedIndex;
				Silently(() => button.Checked = isSelected);
			}
			Arrange();
		}

		private void Arrange()
		{
			int count = _panel.Controls.Count;
			if (count == 0)
				return;
			var size = _panel.ClientSize;
			bool vertical = Properties.Columns == 1 || (Properties.Columns == 0 && size.Height >= count * 20);
			for (int i = 0; i < count; i++)
			{
				var button = _panel.Controls[i];
				if (vertical)
					button.SetBounds(2, i * size.Height / count, size.Width - 4, size.Height / count);
				else
					button.SetBounds(2 + i * size.Width / count, 0, size.Width / count - 4, size.Height);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Arrange();
		}
	}

	/// <summary>
	/// A progress bar.
	/// </summary>
	public class ProgressBarControl : BaseEdit
	{
		private readonly ProgressBar _bar = new ProgressBar { Dock = DockStyle.Fill };

		public ProgressBarControl()
		{
			Controls.Add(_bar);
			ApplyProperties();
		}

		protected override Control InnerControl => _bar;

		protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemProgressBar();

		public new RepositoryItemProgressBar Properties => (RepositoryItemProgressBar)base.Properties;

		public int Position
		{
			get => _bar.Value;
			set
			{
				_bar.Value = Math.Max(_bar.Minimum, Math.Min(_bar.Maximum, value));
				OnEditValueChanged();
			}
		}

		public override object EditValue
		{
			get => Position;
			set => Position = Convert.ToInt32(value);
		}

		public bool ShowProgressInTaskBar { get; set; }

		public void Increment(int value) => Position += value;

		public void PerformStep() => Position += Properties.Step;

		protected override void ApplyProperties()
		{
			if (_bar == null)
				return;
			base.ApplyProperties();
			_bar.Minimum = Properties.Minimum;
			_bar.Maximum = Math.Max(Properties.Minimum, Properties.Maximum);
			// ShowTitle, PercentView, StartColor, EndColor and ProgressViewStyle are not shown by
			// this stub, whereas DevExpress draws the title and these colours.
			_bar.Step = Properties.Step;
		}
	}

	/// <summary>
	/// A message box as a form of its own (a label and the buttons asked for), so that it can be
	/// found among the open forms and answered.
	/// </summary>
	public class XtraMessageBoxForm : XtraForm
	{
		private readonly Label _label;

		public XtraMessageBoxForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			Text = caption ?? string.Empty;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			// The icon is kept only in the Icon property below and is not drawn beside the text,
			// as DevExpress does.
			Icon = icon;
			var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
			foreach (var result in Enumerable.Reverse(Results(buttons)))
			{
				var button = new Button { Text = result.ToString(), DialogResult = result };
				panel.Controls.Add(button);
				if (AcceptButton == null || result == DialogResult.OK || result == DialogResult.Yes)
					AcceptButton = button;
				if (result == DialogResult.Cancel || result == DialogResult.No)
					CancelButton = button;
			}
			_label = new Label { Text = text ?? string.Empty, Dock = DockStyle.Fill, Padding = new Padding(12), AutoSize = false };
			Controls.Add(_label);
			Controls.Add(panel);
			var measured = TextRenderer.MeasureText(_label.Text, Font, new Size(480, 0), TextFormatFlags.WordBreak);
			ClientSize = new Size(Math.Max(260, measured.Width + 40), Math.Min(600, measured.Height + 40 + panel.Height));
		}

		public new MessageBoxIcon Icon { get; }

		public string MessageText => _label.Text;

		private static DialogResult[] Results(MessageBoxButtons buttons)
		{
			switch (buttons)
			{
				case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
				case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
				case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
				case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
				case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
				default: return new[] { DialogResult.OK };
			}
		}
	}

	public static class XtraMessageBox
	{
		public static DialogResult Show(string text) => Show(null, text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);

		public static DialogResult Show(string text, string caption) => Show(null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);

		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) => Show(null, text, caption, buttons, MessageBoxIcon.None);

		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => Show(null, text, caption, buttons, icon);

		/// <summary>
		/// defaultButton is ignored in this stub, whereas DevExpress makes the button it names the
		/// default one.
		/// </summary>
		public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => Show(null, text, caption, buttons, icon);

		public static DialogResult Show(IWin32Window owner, string text) => Show(owner, text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);

		public static DialogResult Show(IWin32Window owner, string text, string caption) => Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);

		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons) => Show(owner, text, caption, buttons, MessageBoxIcon.None);

		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => Show(owner, text, caption, buttons, icon);

		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			using (var form = new XtraMessageBoxForm(text, caption, buttons, icon))
				return owner == null ? form.ShowDialog() : form.ShowDialog(owner);
		}
	}
}
