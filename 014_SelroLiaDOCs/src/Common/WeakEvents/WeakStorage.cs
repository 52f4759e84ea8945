using System;

namespace SelroLia.DOCs.Common.WeakEvents
{
	/// <summary>
	/// A value held weakly: it does not keep the object alive. A null value counts as alive.
	/// </summary>
	public sealed class WeakStorage
	{
		private readonly WeakReference _reference;

		public WeakStorage(object value)
		{
			_reference = value == null ? null : new WeakReference(value);
		}

		/// <summary>
		/// The object, or null once it has been collected.
		/// </summary>
		public object Value => _reference?.Target;

		public bool IsAlive => _reference == null || _reference.IsAlive;
	}
}
