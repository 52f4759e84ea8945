/*
 * Internal concrete ProsessInitiationMacroProvider with a single constructor that passes the
 * EventContext to the base constructor unchanged.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class ProsessInitiationMacroProviderImpl : ProsessInitiationMacroProvider
    {
        public ProsessInitiationMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
