namespace SelroLia.DOCs.Synchronization.SyncData
{
	/// <summary>
	/// Reading a table in packets.
	/// </summary>
	internal static class SearchHelper
	{
		/// <summary>
		/// The packets of packetSize rows that rowCount rows fill, the last one partly: 250 rows in
		/// packets of 100 are 3 packets.
		/// </summary>
		public static int GetPacketCount(int rowCount, int packetSize)
		{
			return rowCount <= 0 ? 0 : (rowCount + packetSize - 1) / packetSize;
		}
	}
}
