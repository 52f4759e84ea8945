/*
 * Binds the generic parameter macro provider to the technological parameters reference and passes
 * the context straight to the base constructor.
 */
using SelroLia.Model.Technology.Macros;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
    public class TechnologicalParameterMacroProvider : ParameterMacroProvider<TechnologicalParametersReference>
    {
        public TechnologicalParameterMacroProvider(TechnologicalParameterContext context)
            : base(context)
        {
        }
    }
}
