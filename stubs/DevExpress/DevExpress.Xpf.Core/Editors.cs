// Compile-only stand-in for DevExpress.Xpf.Editors: the password editor whose password binds.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors
{
	public class PasswordBoxEdit : ContentControl
	{
		public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
			nameof(Password), typeof(string), typeof(PasswordBoxEdit),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((PasswordBoxEdit)d).OnPasswordChanged()));

		private readonly PasswordBox _box = new PasswordBox();
		private bool _updating;

		public PasswordBoxEdit()
		{
			Content = _box;
			_box.PasswordChanged += (s, e) =>
			{
				_updating = true;
				Password = _box.Password;
				_updating = false;
			};
		}

		public string Password
		{
			get => (string)GetValue(PasswordProperty);
			set => SetValue(PasswordProperty, value);
		}

		private void OnPasswordChanged()
		{
			if (!_updating)
				_box.Password = Password ?? string.Empty;
		}
	}
}
