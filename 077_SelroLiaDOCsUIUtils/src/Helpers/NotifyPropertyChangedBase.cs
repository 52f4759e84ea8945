using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
	/// <summary>
	/// Base of the view models: PropertyChanged raised by SetPropertyValue when a value changes.
	/// </summary>
	public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Stores the value and raises PropertyChanged, unless it equals the stored one; returns
		/// whether it changed.
		/// </summary>
		protected bool SetPropertyValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
