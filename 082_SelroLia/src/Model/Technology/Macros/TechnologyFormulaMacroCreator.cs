/*
 * Provides one shared creator that turns formula text into TechnologyFormulaMacro instances; the
 * private constructor leaves Instance as the only one.
 */
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.Model.Technology.Macros
{
    public sealed class TechnologyFormulaMacroCreator : IFormulaMacroCreator
    {
        private TechnologyFormulaMacroCreator()
        {
        }

        public static TechnologyFormulaMacroCreator Instance { get; } = new TechnologyFormulaMacroCreator();

        public FormulaMacro CreateFormula(string formula)
        {
            return new TechnologyFormulaMacro(formula);
        }
    }
}
