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

	public static class DXMessageBox
	{
		public static MessageBoxResult Show(string text) => MessageBox.Show(text);

		public static MessageBoxResult Show(string text, string caption) => MessageBox.Show(text, caption);

		public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon) => MessageBox.Show(text, caption, button, icon);

		public static MessageBoxResult Show(Window owner, string text) => MessageBox.Show(owner, text);

		public static MessageBoxResult Show(Window owner, string text, string caption) => MessageBox.Show(owner, text, caption);

		public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon) => MessageBox.Show(owner, text, caption, button, icon);
	}
}
