namespace SelroLia.DOCs.DatabaseObjects.Export
{
	/// <summary>
	/// Keys of the common dictionaries of an export file. ExportGateway imports this class with
	/// "using static"; none of its code reads a key yet, so the class holds none.
	/// </summary>
	internal static class CommonDictionaryKeys
	{
	}
}
