/*
 * Interface languages: Neutral is 0, RU is 1 and EN is 2.
 */
namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
	public enum Language
	{
		Neutral,
		RU,
		EN,
	}
}
