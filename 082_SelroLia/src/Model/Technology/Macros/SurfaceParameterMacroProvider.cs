/*
 * Exposes the process surface parameter accessor to surface parameter macros under the name ТЭ_ТП,
 * taking it from the SurfaceParameterMacroContext passed to the constructor.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.Macros
{
    public class SurfaceParameterMacroProvider<TReference> : ParameterMacroProvider<TReference>
        where TReference : Reference
    {
        public SurfaceParameterMacroProvider(SurfaceParameterMacroContext<TReference> context)
            : base(context)
        {
        }

        public new SurfaceParameterMacroContext<TReference> Context
        {
            get { return base.Context as SurfaceParameterMacroContext<TReference>; }
        }

        /// <summary>
        /// Builds a new accessor on each access; it is null when the context has no concrete
        /// TechnologicalStep.
        /// </summary>
        public SurfaceParameterMacroContext<TReference>.TechnologicalProcessSurfaceParameterAccessor ТЭ_ТП
        {
            get { return Context.GetTechnologicalProcessSurfaceParameter(); }
        }
    }
}
