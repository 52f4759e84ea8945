/*
 * Provides formula creation and macro context creation to code editors.
 */
namespace SelroLia.DOCs.Model.Macros
{
	public interface ICodeEditProvider
	{
		IFormulaMacroCreator FormulaCreator { get; }
		IMacroContextCreator MacroContextCreator { get; }
	}
}
