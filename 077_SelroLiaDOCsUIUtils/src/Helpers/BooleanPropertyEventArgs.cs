using System;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
	/// <summary>
	/// Contains arguments for event based on bool property change.
	/// </summary>
	public class BooleanPropertyEventArgs : EventArgs
	{
		/// <summary>
		///  Initializes an instance of the BooleanPropertyEventArgs class with new and old value.
		/// </summary>
		/// <param name="newValue">New value of the property.</param>
		/// <param name="oldValue">Old value of the property.</param>
		public BooleanPropertyEventArgs(bool newValue, bool oldValue)
		{
			this.NewValue = newValue;
			this.OldValue = oldValue;
		}

		/// <summary>
		/// Gets new value of the property.
		/// </summary>
		public bool NewValue { get; }

		/// <summary>
		/// Gets old value of the property.
		/// </summary>
		public bool OldValue { get; }
	}
}
