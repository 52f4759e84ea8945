using System.Windows;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
	/// <summary>
	/// An attached property that copies a bindable string into FrameworkElement.Name, because Name
	/// itself cannot be bound.
	/// </summary>
	public class BindableName
	{
		// Using a DependencyProperty as the backing store for Name.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty NameProperty =
			DependencyProperty.RegisterAttached("Name", typeof(string), typeof(BindableName),
				new UIPropertyMetadata(string.Empty, (d, e) =>
				{
					// Null is ignored. Every non-word character becomes "_", so "a-b c" becomes
					// "a_b_c"; a value that starts with a digit gets a leading "_".
					if (e.NewValue != null)
					{
						var frameworkElement = d as FrameworkElement;
						if (frameworkElement != null)
						{
							var name = _regex.Replace(e.NewValue.ToString(), "_");
							if (name.Length > 0 && char.IsDigit(name[0]))
								name = "_" + name;
							frameworkElement.Name = name;
						}
					}
				}));

		/// <summary>
		/// Declared after NameProperty, but it is only read inside the callback, which runs after
		/// type initialisation.
		/// </summary>
		private static readonly System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex(@"\W", System.Text.RegularExpressions.RegexOptions.Compiled);

		public static string GetName(DependencyObject obj)
		{
			return (string)obj.GetValue(NameProperty);
		}

		public static void SetName(DependencyObject obj, string value)
		{
			obj.SetValue(NameProperty, value);
		}
	}
}
