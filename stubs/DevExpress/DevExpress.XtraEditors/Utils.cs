// Stand-in for DevExpress.Utils (Windows Forms): appearance settings, kept as plain values; a
// label or editor applies the font and colours it is given.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
	public enum DefaultBoolean { True, False, Default }

	public enum VertAlignment { Default, Top, Center, Bottom }

	public enum HorzAlignment { Default, Near, Center, Far }

	public enum WordWrap { Default, NoWrap, Wrap }

	public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }

	public enum FormatType { None, Numeric, DateTime, Custom }

	public enum ToolTipAnchor { Default, Object, Cursor }

	public class SuperToolTip
	{
	}

	public class KeyShortcut
	{
		public KeyShortcut(Keys key) => Key = key;

		public Keys Key { get; }
	}

	public class FormatInfo
	{
		public FormatType FormatType { get; set; }

		public string FormatString { get; set; }
	}

	public class TextOptions
	{
		public VertAlignment VAlignment { get; set; }

		public HorzAlignment HAlignment { get; set; }

		public WordWrap WordWrap { get; set; }

		public Trimming Trimming { get; set; }
	}

	public class AppearanceOptions
	{
		public bool UseFont { get; set; }

		public bool UseTextOptions { get; set; }

		public bool UseBackColor { get; set; }

		public bool UseForeColor { get; set; }
	}

	/// <summary>
	/// Font and colours of a control; Changed tells its owner to apply them.
	/// </summary>
	public class AppearanceObject
	{
		private Font _font;
		private Color _backColor;
		private Color _foreColor;

		public event EventHandler Changed;

		public Font Font
		{
			get => _font;
			set { _font = value; Options.UseFont = value != null; OnChanged(); }
		}

		public Color BackColor
		{
			get => _backColor;
			set { _backColor = value; Options.UseBackColor = !value.IsEmpty; OnChanged(); }
		}

		public Color ForeColor
		{
			get => _foreColor;
			set { _foreColor = value; Options.UseForeColor = !value.IsEmpty; OnChanged(); }
		}

		public TextOptions TextOptions { get; } = new TextOptions();

		public Image Image { get; set; }

		public System.Drawing.Drawing2D.LinearGradientMode GradientMode { get; set; }

		public AppearanceOptions Options { get; } = new AppearanceOptions();

		/// <summary>
		/// Gives the control the font and colours set here.
		/// </summary>
		internal void ApplyTo(Control control)
		{
			if (_font != null)
				control.Font = _font;
			// A see-through colour only where the control can show one (plain editors cannot:
			// they keep their own background).
			if (!_backColor.IsEmpty && (_backColor.A == 255 || control is Label))
				control.BackColor = _backColor;
			if (!_foreColor.IsEmpty)
				control.ForeColor = _foreColor;
		}

		private void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
	}

	public class SerializableAppearanceObject : AppearanceObject
	{
	}
}
