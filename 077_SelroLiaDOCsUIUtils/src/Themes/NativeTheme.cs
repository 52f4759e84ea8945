/*
 * Wraps a DevExpress theme for display and comparison. A null theme stands for the default entry,
 * and brush lookups are passed on to ThemeContainer.
 */
using System.Windows;
using System.Windows.Media;

using DevExpress.Xpf.Core;

namespace SelroLia.DOCs.UI.Utils.Themes
{
	public sealed class NativeTheme
	{
		internal NativeTheme(Theme theme)
		{
			Theme = theme;
			IsDefault = theme == null;
			// Description holds the short theme name or "Default", while Name holds the full name
			// or the localized default text.
			Description = IsDefault ? DefaultName : theme.Name;
			Name = IsDefault ? SelroLia.DOCs.Resources.Strings.Texts.DefaultText : theme.FullName;
		}

		public Theme Theme { get; }
		public string Description { get; }
		public string Name { get; }
		public bool IsDefault { get; }

		public Brush GetThemeBrush(ThemeResourceBrushKey themeKey)
		{
			return ThemeContainer.Get(Theme).Brushes[themeKey];
		}

		public override int GetHashCode()
		{
			// Equality and hashing depend on Description alone, so two wrappers of the same theme
			// compare equal.
			return Description.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (!(obj is NativeTheme theme))
				return false;

			return theme.Description == Description;
		}

		public override string ToString()
		{
			return Description;
		}

		public static readonly string DefaultName = "Default";
	}
}
