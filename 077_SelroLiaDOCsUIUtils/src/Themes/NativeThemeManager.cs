/*
 * Lists the available DevExpress themes as NativeTheme wrappers, and reads, sets and inherits
 * theme names on WPF elements. Themes is built on first access and backs every lookup by
 * Description or Name. SetTheme and the element getters find a theme by walking up from an element
 * to the first ancestor that has a theme name. Brush lookups go to the shared ThemeContainer
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using DevExpress.Xpf.Core;

using SelroLia.DOCs.UI.Utils.Helpers;

using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.UI.Utils.Themes
{
	public class NativeThemeManager : DependencyObject
	{
		public static ReadOnlyCollection<NativeTheme> Themes
		{
			get
			{
				if (_themes == null)
				{
					var themes = DevExpressAvailableThemeManager.AllowedThemes.ToList().OrderBy(t => t.FullName).ToList();
					// The null entry becomes the default NativeTheme, so it comes first, ahead of
					// the themes sorted by full name.
					themes.Insert(0, null);
					_themes = themes.Select(t => new NativeTheme(t)).ToList().AsReadOnly();
				}
				return _themes;
			}
		}

		public static ReadOnlyCollection<string> ThemeFullNames
		{
			get
			{
				if (_themeFullNames == null)
				{
					_themeFullNames = Themes.Select(p => p.Name).ToList().AsReadOnly();
				}
				return _themeFullNames;
			}
		}

		public static void SetTheme(DependencyObject element, string name)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			// An unknown or null name falls back to the default. The default then means the
			// nearest ancestor's theme, or "DXStyle" when no ancestor has one.
			if (!IsSupportingTheme(name))
				name = NativeTheme.DefaultName;

			if (name == NativeTheme.DefaultName)
			{
				// The search starts at the parent, so a theme name already set on the element
				// itself is not counted.
				name = InspectThemeName(VisualTreeHelper.GetParent(element));

				if (name == null)
					name = "DXStyle";
			}

			// The name is written only when it changes, so repeated calls with the same name leave
			// the property alone.
			if (ThemeManager.GetThemeName(element) != name)
				ThemeManager.SetThemeName(element, name);
		}

		public static void InheritTheme(DependencyObject element, DependencyObject parentElement)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			if (parentElement == null)
				throw new ArgumentNullException("parentElement");

			var name = ThemeManager.GetThemeName(parentElement);

			ThemeManager.SetThemeName(element, name);
		}

		public static bool IsSupportingTheme(string name)
		{
			if (name == null)
				return false;

			return Themes.FirstOrDefault(t => t.Description == name) != null;
		}

		public static string GetDefaultThemeName()
		{
			return NativeTheme.DefaultName;
		}

		public static string GetThemeFullName(string name)
		{
			if (name == null)
				return null;

			return GetTheme(name)?.Name;
		}

		public static string GetThemeName(string fullName)
		{
			// Does the reverse of GetThemeFullName: it maps a full Name back to its Description,
			// or returns null when nothing matches.
			return Themes.FirstOrDefault(t => t.Name == fullName)?.Description;
		}

		public static string GetThemeName(DependencyObject element)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			return InspectThemeName(element);
		}

		public static NativeTheme GetTheme(DependencyObject element)
		{
			return GetTheme(element, out _);
		}

		public static NativeTheme GetTheme(string name)
		{
			if (name == null)
				return null;

			return Themes.FirstOrDefault(t => t.Description == name);
		}

		private static string InspectThemeName(DependencyObject element)
		{
			return InspectThemeName(element, out _);
		}

		private static string InspectThemeName(DependencyObject element, out DependencyObject themeElement)
		{
			themeElement = null;
			while (element != null)
			{
				var name = ThemeManager.GetThemeName(element);
				if (name != null)
				{
					themeElement = element;
					return name;
				}

				// When there is no visual parent, the logical parent is used instead, so elements
				// outside the visual tree can still find an inherited theme. The walk returns null
				// once it passes the root.
				element = VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
			}
			return null;
		}

		private static NativeTheme GetTheme(DependencyObject element, out DependencyObject themeElement)
		{
			if (element == null)
				throw new ArgumentNullException("element");

			var themeName = InspectThemeName(element, out themeElement);
			if (themeName != null)
				return Themes.FirstOrDefault(t => t.Description == themeName);

			return null;
		}

		public static Brush GetThemeBrush(Theme theme, ThemeResourceBrushKey themeKey)
		{
			return ThemeContainer.Get(theme).Brushes[themeKey];
		}

		public static Brush GetThemeBrush(string themeName, ThemeResourceBrushKey themeKey)
		{
			return ThemeContainer.Get(themeName).Brushes[themeKey];
		}

		#region Static

		private static ReadOnlyCollection<NativeTheme> _themes;
		private static ReadOnlyCollection<string> _themeFullNames;

		#endregion Static
	}
}
