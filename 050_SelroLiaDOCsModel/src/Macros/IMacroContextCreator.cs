/*
 * Creates a MacroContext for a given owner object.
 */
namespace SelroLia.DOCs.Model.Macros
{
	public interface IMacroContextCreator
	{
		MacroContext CreateContext(object owner);
	}
}
