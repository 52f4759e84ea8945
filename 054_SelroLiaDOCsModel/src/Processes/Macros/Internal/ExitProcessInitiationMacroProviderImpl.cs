/*
 * Internal concrete ExitProcessInitiationMacroProvider; it declares only a constructor passing the
 * EventContext to the base class unchanged.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class ExitProcessInitiationMacroProviderImpl : ExitProcessInitiationMacroProvider
    {
        public ExitProcessInitiationMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
