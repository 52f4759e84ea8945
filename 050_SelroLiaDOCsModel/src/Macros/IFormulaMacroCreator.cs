/*
 * Creates a FormulaMacro from a formula string.
 */
namespace SelroLia.DOCs.Model.Macros
{
	public interface IFormulaMacroCreator
	{
		FormulaMacro CreateFormula(string formula);
	}
}
