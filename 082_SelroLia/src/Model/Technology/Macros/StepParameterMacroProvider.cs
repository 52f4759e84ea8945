/*
 * Exposes step parameter accessors to macros run against a technological step parameter,
 * forwarding each member to the StepParameterMacroContext passed to the base provider.
 */
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.Macros
{
    public class StepParameterMacroProvider : ParameterMacroProvider<TechnologicalStepParameterReference>
    {
        public StepParameterMacroProvider(StepParameterMacroContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Uses an as cast, so this is null if the base holds another context type; the constructor
        /// only accepts StepParameterMacroContext.
        /// </summary>
        public new StepParameterMacroContext Context
        {
            get { return base.Context as StepParameterMacroContext; }
        }

        /// <summary>
        /// ПараметрПр and ПарПр make the same call, and each access asks the context for the
        /// accessor again.
        /// </summary>
        public StepParameterMacroContext.StepParameterAccessor ПараметрПр
        {
            get { return Context.GetStepParameterAccessor(); }
        }

        public StepParameterMacroContext.StepParameterAccessor ПарПр
        {
            get { return Context.GetStepParameterAccessor(); }
        }

        public StepParameterMacroContext.SurfacesAccessor ТЭ
        {
            get { return Context.GetSurfaces(); }
        }
    }
}
