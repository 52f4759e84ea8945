namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal static class CommonDictionaryKeys
	{
	}
}
