/*
 * Localized info with a language, a name and a settable key.
 */
namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
	public interface IInfoAttribute
	{
		#region Properties
		Language Language { get; }

		string Name { get; }

		string Key { get; set; }
		#endregion
	}
}
