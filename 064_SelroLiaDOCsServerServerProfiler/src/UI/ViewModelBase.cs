using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
	/// <summary>
	/// Base of the profiler's view models: tells the bindings which property changed.
	/// </summary>
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// False when the value is the one already stored.
		/// </summary>
		protected virtual bool SetPropertyValue<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			if (Equals(storage, value))
			{
				return false;
			}

			storage = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
