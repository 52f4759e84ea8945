namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	/// <summary>
	/// Values of a hierarchy link's CheckStatus column. An ordinary link keeps the column's
	/// default, 0.
	/// </summary>
	public enum LinkCheckStatus
	{
		/// <summary>
		/// The link sits in the buffer of conditional prototype links; checks of real (not
		/// prototype) links leave it out.
		/// </summary>
		ConditionalPrototypeBuffer = 1,
	}
}
