/*
 * Internal concrete BusinessProcessMacroProvider; its constructor passes the event context to the
 * base, which supplies all macro values.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class BusinessProcessMacroProviderImpl : BusinessProcessMacroProvider
    {
        public BusinessProcessMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
