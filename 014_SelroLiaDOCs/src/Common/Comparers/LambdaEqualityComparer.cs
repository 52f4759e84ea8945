using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Comparers
{
	/// <summary>
	/// Equality given by a function. Every item hashes alike, so set operations (Except,
	/// Distinct...) compare each pair through the function.
	/// </summary>
	public sealed class LambdaEqualityComparer<T> : IEqualityComparer<T>
	{
		private readonly Func<T, T, bool> _equals;

		public LambdaEqualityComparer(Func<T, T, bool> equals)
		{
			_equals = equals ?? throw new ArgumentNullException(nameof(equals));
		}

		public bool Equals(T x, T y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null)
				return false;
			return _equals(x, y);
		}

		public int GetHashCode(T obj) => 0;
	}
}
