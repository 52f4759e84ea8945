/*
 * Base editor extension contract that exposes only a name.
 */
namespace SelroLia.DOCs.Model.Macros
{
	public interface ICodeEditBaseExtension
	{
		string Name { get; }
	}
}
