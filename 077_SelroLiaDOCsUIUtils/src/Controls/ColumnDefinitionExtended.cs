/*
 * A grid column that can be hidden through Visible. While Visible is false, coercion forces Width
 * and MinWidth to zero, and the base values the caller set are kept. Turning Visible back on
 * re-coerces both, which brings those values back. Changing Visible re-coerces both sizes first,
 * then raises VisibleChanged.
 */
using System.Windows;
using System.Windows.Controls;
using SelroLia.DOCs.UI.Utils.Helpers;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public class ColumnDefinitionExtended : ColumnDefinition
	{
		public static DependencyProperty VisibleProperty = DependencyProperty.Register(
			"Visible",
			typeof(bool),
			typeof(ColumnDefinitionExtended),
			new PropertyMetadata(true, OnVisibleChanged));

		public bool Visible
		{
			get => (bool)GetValue(VisibleProperty);
			set => SetValue(VisibleProperty, value);
		}

		static ColumnDefinitionExtended()
		{
			// Overriding metadata attaches the coercion callbacks for this type and makes the
			// default width one star.
			WidthProperty.OverrideMetadata(
				typeof(ColumnDefinitionExtended),
				new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceWidth));

			MinWidthProperty.OverrideMetadata(
				typeof(ColumnDefinitionExtended),
				new FrameworkPropertyMetadata(0.0d, null, CoerceMinWidth));
		}
		public event BooleanPropertyEventHandler VisibleChanged;

		private void RaiseVisibleChanged(DependencyPropertyChangedEventArgs e)
		{
			VisibleChanged?.Invoke(this, new BooleanPropertyEventArgs((bool)e.NewValue, (bool)e.OldValue));
		}

		/// <summary>
		/// Static accessors for VisibleProperty, in the same form as attached-property accessors.
		/// </summary>
		public static void SetVisible(DependencyObject obj, bool nVisible)
		{
			obj.SetValue(VisibleProperty, nVisible);
		}

		public static bool GetVisible(DependencyObject obj)
		{
			return (bool)obj.GetValue(VisibleProperty);
		}

		/// <summary>
		/// Width and MinWidth do not depend on Visible, so they must be re-coerced by hand. This
		/// happens before the event, so handlers see the new sizes. For example, Width 2* with
		/// Visible false gives 0; setting Visible true again gives 2*.
		/// </summary>
		private static void OnVisibleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			obj.CoerceValue(WidthProperty);
			obj.CoerceValue(MinWidthProperty);

			((ColumnDefinitionExtended)obj).RaiseVisibleChanged(e);
		}

		private static object CoerceWidth(DependencyObject obj, object nValue)
		{
			if ( !((ColumnDefinitionExtended)obj).Visible )
			{
				return new GridLength(0);
			}

			return nValue;
		}

		private static object CoerceMinWidth(DependencyObject obj, object nValue)
		{
			if ( !((ColumnDefinitionExtended)obj).Visible )
			{
				return 0.0d;
			}

			return nValue;
		}
	}
}
