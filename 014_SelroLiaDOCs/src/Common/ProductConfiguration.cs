namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Product settings kept in the registry.
	/// </summary>
	public static partial class ProductConfiguration
	{
		/// <summary>
		/// Language part of the product's registry keys ("Rus", "Eng", "Ger").
		/// </summary>
		public static string RegistryLanguageKeyName => "Rus";
	}
}
