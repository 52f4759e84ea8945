/*
 * WPF helpers: hide or show elements, grid columns and rows; find a combo box's edit box; measure
 * text in a control's font; and queue work on the dispatcher at a chosen priority.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public static class ControlExtensions
	{
		public static void SetVisibility(this UIElement element, bool isVisible)
		{
			// Hidden means Collapsed, so the element takes no layout space. The write is skipped
			// when the value is already equal.
			var visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;

			if (element.Visibility != visibility)
				element.Visibility = visibility;
		}

		public static void SetVisibility(this ColumnDefinition column, bool isVisible)
		{
			// Hides the column by capping MaxWidth at 0 and leaves Width alone. Showing lifts the
			// cap to infinity, which also replaces any MaxWidth set earlier.
			var maxWidth = isVisible ? double.PositiveInfinity : 0d;

			if (column.MaxWidth != maxWidth)
				column.MaxWidth = maxWidth;
		}

		public static void SetVisibility(this RowDefinition row, bool isVisible)
		{
			var maxHeight = isVisible ? double.PositiveInfinity : 0d;

			if (row.MaxHeight != maxHeight)
				row.MaxHeight = maxHeight;
		}

		public static TextBox GetEditableTextBox(this ComboBox comboBox)
		{
			// Returns null when the template has no part with that name or the part is not a
			// TextBox.
			return comboBox.Template.FindName("PART_EditableTextBox", comboBox) as TextBox;
		}

		public static FormattedText GetFormattedText(this TextBox textBox)
		{
			return textBox.GetFormattedText(textBox.Text);
		}

		public static FormattedText GetFormattedText(this Control control, string text)
		{
			// Uses the control's DPI, font and flow direction, and the current UI culture, so the
			// measured size matches the text as the control draws it.
			var pixelsPerDip = VisualTreeHelper.GetDpi(control).PixelsPerDip;

			return new FormattedText(text, CultureInfo.CurrentUICulture, control.FlowDirection,
				new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch), control.FontSize, control.Foreground, pixelsPerDip);
		}

		public static void FocusIdle(this UIElement control)
		{
			// Focus is queued at ApplicationIdle, so it runs after the work already pending on the
			// dispatcher.
			control.Dispatcher.BeginInvoke(new Action(() => control.Focus()), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		}

		public static void FocusIdle(this ContentElement control)
		{
			control.Dispatcher.BeginInvoke(new Action(() => control.Focus()), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		}

		public static void InvokeIdle(this System.Windows.Threading.DispatcherObject dispatcherObject, Action action)
		{
			// All three Invoke helpers queue work with BeginInvoke and never run it inline.
			// ApplicationIdle is the lowest of the three priorities, Normal is in the middle, and
			// Send is the highest.
			dispatcherObject.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		}

		public static void InvokeNormal(this System.Windows.Threading.DispatcherObject dispatcherObject, Action action)
		{
			dispatcherObject.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Normal);
		}

		public static void InvokeQuickly(this System.Windows.Threading.DispatcherObject dispatcherObject, Action action)
		{
			dispatcherObject.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Send);
		}

		public static void SetBestRenderOptions(this UIElement control)
		{
			if(control == null)
				throw new ArgumentNullException(nameof(control));

			// Nearest-neighbour scaling and aliased edges keep bitmaps and lines pixel-sharp
			// instead of smoothed.
			RenderOptions.SetBitmapScalingMode(control, BitmapScalingMode.NearestNeighbor);
			RenderOptions.SetClearTypeHint(control, ClearTypeHint.Auto);
			RenderOptions.SetEdgeMode(control, EdgeMode.Aliased);
		}
	}
}
