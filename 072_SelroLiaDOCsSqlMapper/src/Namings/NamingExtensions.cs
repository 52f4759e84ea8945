namespace SelroLia.DOCs.SqlMapper.Namings
{
	public static class NamingExtensions
	{
		/// <summary>
		/// Уже экранированное имя с псевдонимом: alias.name (без псевдонима - только имя).
		/// </summary>
		public static string GetRawNameWithAlias(this string alias, string escapedName) => Naming.GetRawNameWithAlias(alias, escapedName);
	}
}
