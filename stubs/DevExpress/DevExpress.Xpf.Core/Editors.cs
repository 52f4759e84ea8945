// Compile-only stand-in for DevExpress.Xpf.Editors: the password editor whose password binds, the
// button editor and its buttons, the look-up editor base and the in-place editor base.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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

	public class ButtonEdit : ContentControl
	{
		public bool IsReadOnly { get; set; }

		public FrameworkElement EditCore { get; set; }
	}

	public abstract class ButtonInfoBase : FrameworkContentElement
	{
		protected virtual void OnButtonClick(object sender, RoutedEventArgs e)
		{
		}

		protected abstract ButtonInfoBase CreateClone();

		protected virtual List<DependencyProperty> CreateCloneProperties() => new List<DependencyProperty>();
	}

	public class ButtonInfo : ButtonInfoBase
	{
		protected override ButtonInfoBase CreateClone() => new ButtonInfo();
	}

	public class LookUpEditBase : ComboBox
	{
		public IList SelectedItems { get; } = new ObservableCollection<object>();

		public object EditValue { get; set; }
	}

	public abstract class InplaceEditorBase : Control
	{
		/// <summary>
		/// Empty in this stub, unlike DevExpress, where it commits the editor's value.
		/// </summary>
		public virtual void CommitEditor()
		{
		}
	}
}
