using System.Collections.Generic;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Internal
{
	/// <summary>
	/// Treats references as the same when they show the same parameter group (the same Id), so
	/// that objects of several instances of one reference are reloaded from the server in one
	/// request.
	/// </summary>
	internal sealed class ReferenceComparer : IEqualityComparer<Reference>
	{
		public static ReferenceComparer Instance { get; } = new ReferenceComparer();

		private ReferenceComparer()
		{
		}

		public bool Equals(Reference x, Reference y)
		{
			if (ReferenceEquals(x, y))
				return true;

			if (x is null || y is null)
				return false;

			return x.Id == y.Id;
		}

		public int GetHashCode(Reference obj) => obj?.Id ?? 0;
	}
}
