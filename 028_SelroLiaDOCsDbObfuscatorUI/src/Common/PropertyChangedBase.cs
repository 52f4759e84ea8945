using System.ComponentModel;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
	/// <summary>
	/// Base of the tree's models: tells the bindings which property changed.
	/// </summary>
	public abstract class PropertyChangedBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
