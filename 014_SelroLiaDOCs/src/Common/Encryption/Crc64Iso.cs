using System.Text;

namespace SelroLia.DOCs.Common.Encryption
{
	/// <summary>
	/// CRC-64/ISO (ISO 3309, reflected polynomial 0xD800000000000000, initial value 0, no final
	/// XOR) of the UTF-8 bytes of a string.
	/// </summary>
	public static class Crc64Iso
	{
		private const ulong Polynomial = 0xD800000000000000ul;
		private static readonly ulong[] _table = CreateTable();

		public static ulong Compute(string text) => Compute(Encoding.UTF8.GetBytes(text ?? string.Empty));

		public static ulong Compute(byte[] data)
		{
			ulong crc = 0;
			foreach (byte b in data)
				crc = (crc >> 8) ^ _table[(crc ^ b) & 0xFF];
			return crc;
		}

		private static ulong[] CreateTable()
		{
			var table = new ulong[256];
			for (ulong i = 0; i < 256; i++)
			{
				ulong entry = i;
				for (int j = 0; j < 8; j++)
					entry = (entry & 1) == 1 ? (entry >> 1) ^ Polynomial : entry >> 1;
				table[i] = entry;
			}
			return table;
		}
	}
}
