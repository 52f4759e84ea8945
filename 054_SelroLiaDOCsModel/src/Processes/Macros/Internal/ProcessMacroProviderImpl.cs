/*
 * Internal concrete ProcessMacroProvider; its constructor forwards the event context to the base
 * class and adds nothing else.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class ProcessMacroProviderImpl : ProcessMacroProvider
    {
        public ProcessMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
