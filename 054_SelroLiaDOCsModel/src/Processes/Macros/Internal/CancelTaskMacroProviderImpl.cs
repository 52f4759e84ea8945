/*
 * Internal concrete CancelTaskMacroProvider with a single constructor that forwards the
 * EventContext to the base class unchanged.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class CancelTaskMacroProviderImpl : CancelTaskMacroProvider
    {
        public CancelTaskMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
