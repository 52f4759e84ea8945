namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
	/// <summary>
	/// Neutral is the zero value and so the default.
	/// </summary>
	public enum Language
	{
		Neutral,
		RU,
		EN,
		// The same languages under the names the macro object models of the plug-ins use.
		Ru = RU,
		Rus = RU,
		Russian = RU,
		English = EN,
	}
}
