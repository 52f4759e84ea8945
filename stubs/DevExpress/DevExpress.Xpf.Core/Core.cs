// Compile-only stand-in for DevExpress.Xpf.Core: windows and message boxes on the plain WPF ones.
using System.Windows;

namespace DevExpress.Xpf.Core
{
	public class DXWindow : Window
	{
	}

	public class ThemedWindow : Window
	{
	}

	/// <summary>
	/// A DevExpress theme: its name and the assembly that holds it.
	/// </summary>
	public sealed class Theme
	{
		private static readonly System.Collections.Generic.List<Theme> _themes = new System.Collections.Generic.List<Theme>();

		private Theme(string name)
		{
			Name = name;
			AssemblyName = "DevExpress.Xpf.Themes." + name + ".v22.2, Culture=neutral";
			_themes.Add(this);
		}

		public string Name { get; }

		public string FullName => Name;

		public string AssemblyName { get; }

		public static Theme FindTheme(string name) => _themes.Find(x => x.Name == name);

		public static System.Collections.Generic.IReadOnlyList<Theme> Themes => _themes;

		public static readonly Theme DXStyle = new Theme(nameof(DXStyle));
		public static readonly Theme Office2019White = new Theme(nameof(Office2019White));
		public static readonly Theme Office2019DarkGray = new Theme(nameof(Office2019DarkGray));
		public static readonly Theme Office2019Colorful = new Theme(nameof(Office2019Colorful));
		public static readonly Theme Office2019Black = new Theme(nameof(Office2019Black));
		public static readonly Theme Office2010Black = new Theme(nameof(Office2010Black));
		public static readonly Theme Office2010Blue = new Theme(nameof(Office2010Blue));
		public static readonly Theme Office2010Silver = new Theme(nameof(Office2010Silver));
		public static readonly Theme VS2017Light = new Theme(nameof(VS2017Light));
		public static readonly Theme VS2017Dark = new Theme(nameof(VS2017Dark));
		public static readonly Theme VS2017Blue = new Theme(nameof(VS2017Blue));
		public static readonly Theme MetropolisDark = new Theme(nameof(MetropolisDark));
		public static readonly Theme MetropolisLight = new Theme(nameof(MetropolisLight));
	}

	/// <summary>
	/// The theme every window of the application takes.
	/// </summary>
	public static class ApplicationThemeHelper
	{
		/// <summary>
		/// A plain stored string in this stub, unlike DevExpress, where setting it restyles every
		/// window in that theme.
		/// </summary>
		public static string ApplicationThemeName { get; set; }
	}

	public static class DXMessageBox
	{
		public static MessageBoxResult Show(string text) => MessageBox.Show(text);

		public static MessageBoxResult Show(string text, string caption) => MessageBox.Show(text, caption);

		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon) => MessageBox.Show(text, caption, button, icon);

		public static MessageBoxResult Show(Window owner, string text) => MessageBox.Show(owner, text);

		public static MessageBoxResult Show(Window owner, string text, string caption) => MessageBox.Show(owner, text, caption);

		public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon) => MessageBox.Show(owner, text, caption, button, icon);
	}

	/// <summary>
	/// The theme of an element and its children (attached properties).
	/// </summary>
	public static class ThemeManager
	{
		/// <summary>
		/// Setting ThemeName only stores an inherited value here and loads no theme resources,
		/// unlike DevExpress, where it restyles the element and its children.
		/// </summary>
		public static readonly DependencyProperty ThemeNameProperty = DependencyProperty.RegisterAttached("ThemeName", typeof(string), typeof(ThemeManager),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(ThemeManager));

		public static readonly DependencyProperty TreeWalkerProperty = DependencyProperty.RegisterAttached("TreeWalker", typeof(ThemeTreeWalker), typeof(ThemeManager),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		public static string GetThemeName(DependencyObject obj) => (string)obj.GetValue(ThemeNameProperty);

		public static void SetThemeName(DependencyObject obj, string value) => obj.SetValue(ThemeNameProperty, value);

		public static void SetTheme(DependencyObject obj, Theme value) => obj.SetValue(ThemeProperty, value);
	}

	/// <summary>
	/// The theme an element is shown in.
	/// </summary>
	public class ThemeTreeWalker
	{
		public string ThemeName { get; set; }
	}

	public class DXWindowBackgroundPanel : System.Windows.Controls.ContentControl
	{
	}

	/// <summary>
	/// Lays its child out on whole pixels.
	/// </summary>
	public class MeasurePixelSnapper : System.Windows.Controls.Decorator
	{
	}

	public class DXTabItem : System.Windows.Controls.TabItem
	{
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(DXTabItem));
	}

	/// <summary>
	/// A tooltip of several items.
	/// </summary>
	public class SuperTip
	{
		public System.Collections.ObjectModel.ObservableCollection<SuperTipItem> Items { get; } = new System.Collections.ObjectModel.ObservableCollection<SuperTipItem>();
	}

	public class SuperTipItem : System.Windows.Controls.ContentControl
	{
	}
}

namespace DevExpress.Utils
{
	public enum DefaultBoolean { True, False, Default }
}
