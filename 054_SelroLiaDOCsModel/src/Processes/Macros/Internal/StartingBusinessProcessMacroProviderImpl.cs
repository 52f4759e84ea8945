/*
 * Internal concrete StartingBusinessProcessMacroProvider; its constructor passes the event context
 * to the base, which supplies every macro value.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class StartingBusinessProcessMacroProviderImpl : StartingBusinessProcessMacroProvider
    {
        public StartingBusinessProcessMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
