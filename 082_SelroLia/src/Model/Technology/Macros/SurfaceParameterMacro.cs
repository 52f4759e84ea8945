/*
 * Binds the generic parameter macro to the surface provider and context types for one reference
 * type, passing the context, expression and default value straight to the base macro.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.Macros
{
    public class SurfaceParameterMacro<TReference>
        : ParameterMacro<SurfaceParameterMacroProvider<TReference>, SurfaceParameterMacroContext<TReference>, TReference>
        where TReference : Reference
    {
        public SurfaceParameterMacro(SurfaceParameterMacroContext<TReference> context, string expression, string defaultValue)
            : base(context, expression, defaultValue)
        {
        }
    }
}
