namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Value of a yes/no flag column (such as Activity) as it is stored and searched for.
	/// </summary>
	internal enum TriStateSearchValue
	{
		No = 0,
		Yes = 1
	}
}
