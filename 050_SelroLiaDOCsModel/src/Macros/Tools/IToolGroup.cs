/*
 * Tool group contract with a name and an icon image.
 */
namespace SelroLia.DOCs.Model.Macros.Tools
{
	public interface IToolGroup
	{
		string Name { get; }

		IconImage Icon { get; }
	}
}
