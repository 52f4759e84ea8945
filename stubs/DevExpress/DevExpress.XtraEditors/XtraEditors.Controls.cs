// Stand-in for DevExpress.XtraEditors.Controls: editor buttons, list items and the event
// arguments the editors raise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Controls
{
	public enum ButtonPredefines
	{
		Glyph, Ellipsis, Combo, Delete, OK, Close, Plus, Minus, Undo, Redo, Up, Down, Left, Right,
		SpinUp, SpinDown, SpinLeft, SpinRight, Search, Clear, DropDown, Separator
	}

	public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

	public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }

	public enum CheckStyles { Standard, Radio, UserDefined }

	public enum ProgressViewStyle { Broken, Solid }

	public class EditorButtonImageOptions
	{
		public Image Image { get; set; }
	}

	/// <summary>
	/// A button of a ButtonEdit; its caption is its Kind's sign unless a caption or image is given.
	/// </summary>
	public class EditorButton
	{
		public EditorButton()
		{
		}

		public EditorButton(ButtonPredefines kind) => Kind = kind;

		/// <summary>
		/// Of these arguments, the four appearances, superTip and toolTipAnchor are dropped by this
		/// stub, whereas DevExpress keeps each of them on the button.
		/// </summary>
		public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
			EditorButtonImageOptions imageOptions, KeyShortcut shortcut, AppearanceObject appearance,
			AppearanceObject appearanceHovered, AppearanceObject appearancePressed, AppearanceObject appearanceDisabled,
			string toolTip, object tag, SuperToolTip superTip, ToolTipAnchor toolTipAnchor)
		{
			Kind = kind;
			Caption = caption;
			Width = width;
			Enabled = enabled;
			Visible = visible;
			IsLeft = isLeft;
			ImageOptions = imageOptions ?? new EditorButtonImageOptions();
			Shortcut = shortcut;
			ToolTip = toolTip;
			Tag = tag;
		}

		public ButtonPredefines Kind { get; set; }

		public string Caption { get; set; }

		public int Width { get; set; } = -1;

		public bool Enabled { get; set; } = true;

		public bool Visible { get; set; } = true;

		public bool IsLeft { get; set; }

		public EditorButtonImageOptions ImageOptions { get; set; } = new EditorButtonImageOptions();

		public KeyShortcut Shortcut { get; set; }

		public string ToolTip { get; set; }

		public object Tag { get; set; }

		internal int Index { get; set; }
	}

	public class EditorButtonCollection : CollectionBase
	{
		public event EventHandler Changed;

		public EditorButton this[int index] => (EditorButton)List[index];

		public int Add(EditorButton button) => List.Add(button);

		public void AddRange(EditorButton[] buttons)
		{
			foreach (var button in buttons)
				List.Add(button);
		}

		public int IndexOf(EditorButton button) => List.IndexOf(button);

		protected override void OnInsertComplete(int index, object value) => Changed?.Invoke(this, EventArgs.Empty);

		protected override void OnRemoveComplete(int index, object value) => Changed?.Invoke(this, EventArgs.Empty);

		protected override void OnClearComplete() => Changed?.Invoke(this, EventArgs.Empty);
	}

	public class ButtonPressedEventArgs : EventArgs
	{
		public ButtonPressedEventArgs(EditorButton button) => Button = button;

		public EditorButton Button { get; }
	}

	public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

	public class CustomDisplayTextEventArgs : EventArgs
	{
		public CustomDisplayTextEventArgs(object value, string displayText)
		{
			Value = value;
			DisplayText = displayText;
		}

		public object Value { get; }

		public string DisplayText { get; set; }
	}

	public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

	public class ChangingEventArgs : CancelEventArgs
	{
		public ChangingEventArgs(object oldValue, object newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public object OldValue { get; }

		public object NewValue { get; set; }
	}

	public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

	public class ComboBoxItem
	{
		public ComboBoxItem(object value) => Value = value;

		public object Value { get; set; }

		public override string ToString() => Value?.ToString() ?? string.Empty;
	}

	/// <summary>
	/// Items of a list editor; Changed tells the editor to show them again.
	/// </summary>
	public class ComboBoxItemCollection : CollectionBase
	{
		public event EventHandler Changed;

		public object this[int index]
		{
			get => List[index];
			set => List[index] = value;
		}

		public int Add(object item) => List.Add(item);

		public void AddRange(object[] items)
		{
			foreach (var item in items)
				List.Add(item);
		}

		public void AddRange(ICollection items)
		{
			foreach (var item in items)
				List.Add(item);
		}

		public void Insert(int index, object item) => List.Insert(index, item);

		/// <summary>
		/// Removes the item when the list holds it.
		/// </summary>
		public void Remove(object item)
		{
			if (List.Contains(item))
				List.Remove(item);
		}

		public bool Contains(object item) => List.Contains(item);

		public int IndexOf(object item) => List.IndexOf(item);

		/// <summary>
		/// BeginUpdate and EndUpdate do nothing here, so every change between them still raises
		/// Changed at once, whereas DevExpress holds the changes until EndUpdate.
		/// </summary>
		public void BeginUpdate()
		{
		}

		public void EndUpdate()
		{
		}

		protected override void OnInsertComplete(int index, object value) => Changed?.Invoke(this, EventArgs.Empty);

		protected override void OnRemoveComplete(int index, object value) => Changed?.Invoke(this, EventArgs.Empty);

		protected override void OnSetComplete(int index, object oldValue, object newValue) => Changed?.Invoke(this, EventArgs.Empty);

		protected override void OnClearComplete() => Changed?.Invoke(this, EventArgs.Empty);
	}

	public class RadioGroupItem
	{
		public RadioGroupItem()
		{
		}

		public RadioGroupItem(object value, string description)
		{
			Value = value;
			Description = description;
		}

		public object Value { get; set; }

		public string Description { get; set; }

		public bool Enabled { get; set; } = true;
	}

	public class RadioGroupItemCollection : CollectionBase
	{
		public event EventHandler Changed;

		public RadioGroupItem this[int index] => (RadioGroupItem)List[index];

		public int Add(RadioGroupItem item) => List.Add(item);

		public void AddRange(RadioGroupItem[] items)
		{
			foreach (var item in items)
				List.Add(item);
		}

		public int GetItemIndexByValue(object value)
		{
			for (int i = 0; i < Count; i++)
				if (Equals(this[i].Value, value))
					return i;
			return -1;
		}

		protected override void OnInsertComplete(int index, object value) => Changed?.Invoke(this, EventArgs.Empty);

		protected override void OnRemoveComplete(int index, object value) => Changed?.Invoke(this, EventArgs.Empty);

		protected override void OnClearComplete() => Changed?.Invoke(this, EventArgs.Empty);
	}
}
