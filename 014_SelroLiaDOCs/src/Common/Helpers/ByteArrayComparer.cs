using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Compares byte arrays by their contents, not by reference (a key for dictionaries of byte
	/// arrays).
	/// </summary>
	public sealed class ByteArrayComparer : IEqualityComparer<byte[]>
	{
		public static ByteArrayComparer Instance { get; } = new ByteArrayComparer();

		private ByteArrayComparer()
		{
		}

		public bool Equals(byte[] x, byte[] y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (x == null || y == null || x.Length != y.Length)
				return false;

			for (int i = 0; i < x.Length; i++)
			{
				if (x[i] != y[i])
					return false;
			}
			return true;
		}

		public int GetHashCode(byte[] obj)
		{
			if (obj == null)
				return 0;

			unchecked
			{
				int hash = 17;
				foreach (byte b in obj)
					hash = hash * 31 + b;
				return hash;
			}
		}
	}
}
