using System.Collections.ObjectModel;

namespace SelroLia.DOCs.Common.Helpers
{
	public static partial class ObjectHelper
	{
		/// <summary>
		/// An empty read-only collection of T (one shared instance a type).
		/// </summary>
		public static ReadOnlyCollection<T> EmptyReadOnlyCollection<T>() => EmptyCollection<T>.Instance;

		private static class EmptyCollection<T>
		{
			public static readonly ReadOnlyCollection<T> Instance = new ReadOnlyCollection<T>(new T[0]);
		}
	}
}
