namespace SelroLia.DOCs.Synchronization.SyncData
{
	/// <summary>
	/// How values travel between the source and the target of a data-exchange run.
	/// </summary>
	public enum ExchangeDataMode
	{
		/// <summary>
		/// Values as strings in the invariant culture.
		/// </summary>
		StringInvariant
	}
}
