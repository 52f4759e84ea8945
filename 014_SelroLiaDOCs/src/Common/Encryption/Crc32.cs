using System.Text;

namespace SelroLia.DOCs.Common.Encryption
{
	/// <summary>
	/// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320, initial value and final XOR
	/// 0xFFFFFFFF) of the UTF-8 bytes of a string.
	/// </summary>
	public static class Crc32
	{
		private const uint Polynomial = 0xEDB88320u;
		private static readonly uint[] _table = CreateTable();

		public static uint Compute(string text) => Compute(Encoding.UTF8.GetBytes(text ?? string.Empty));

		public static uint Compute(byte[] data)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
				crc = (crc >> 8) ^ _table[(crc ^ b) & 0xFF];
			return crc ^ 0xFFFFFFFFu;
		}

		private static uint[] CreateTable()
		{
			var table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint entry = i;
				for (int j = 0; j < 8; j++)
					entry = (entry & 1) == 1 ? (entry >> 1) ^ Polynomial : entry >> 1;
				table[i] = entry;
			}
			return table;
		}
	}
}
