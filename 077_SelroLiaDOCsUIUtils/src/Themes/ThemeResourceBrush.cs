/*
 * Lets XAML choose a themed brush by key. The markup extension builds a MultiBinding over the
 * target's ThemeManager tree walker and its own Key, and the converter turns those two values into
 * a brush from ThemeContainer.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Data;
using System.Windows.Media;

using DevExpress.Xpf.Core;

namespace SelroLia.DOCs.UI.Utils.Themes
{
	public class ThemeResourceBrushConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Returns null until both bindings have resolved. A missing tree walker gives a null
			// theme name, which ThemeContainer maps to its fallback theme.
			if (values.Any(val => val == DependencyProperty.UnsetValue))
				return null;

			var themeName = (values[0] as ThemeTreeWalker)?.ThemeName;
			var resourceBrushKey = (ThemeResourceBrushKey)values[1];
			return ThemeContainer.Get(themeName).Brushes[resourceBrushKey];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public class ThemeResourceBrushExtension : MarkupExtension
	{
		private MultiBinding _resourceBinding;

		/// <summary>
		/// There is one converter per thread, created on first use and shared by every extension on
		/// that thread.
		/// </summary>
		[ThreadStatic]
		private static ThemeResourceBrushConverter _resourceConverter;
		private static ThemeResourceBrushConverter ResourceConverter
		{
			get { return _resourceConverter ?? (_resourceConverter = new ThemeResourceBrushConverter()); }
		}

		public ThemeResourceBrushExtension()
		{ }

		public ThemeResourceBrushExtension(ThemeResourceBrushKey key)
		{
			Key = key;
		}

		private MultiBinding ResourceBinding
		{
			get { return _resourceBinding ?? (_resourceBinding = CreateBinding()); }
		}

		public ThemeResourceBrushKey Key { get; set; }

		private MultiBinding CreateBinding()
		{
			return new MultiBinding()
			{
				Converter = ResourceConverter,
				Bindings =
				{
					new Binding()
					{
						Path = new PropertyPath(ThemeManager.TreeWalkerProperty),
						RelativeSource = new RelativeSource(RelativeSourceMode.Self)
					},
					new Binding("Key")
					{
						Source = this
					}
				}
			};
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			var provideValueTarget = serviceProvider as IProvideValueTarget;
			// Inside a Style Setter, the MultiBinding itself becomes the setter's value and is
			// applied to each element later. Elsewhere it is turned into a binding expression on
			// the target.
			if (provideValueTarget != null && provideValueTarget.TargetObject is Setter)
				return ResourceBinding;
			return ResourceBinding.ProvideValue(serviceProvider);
		}
	}
}
