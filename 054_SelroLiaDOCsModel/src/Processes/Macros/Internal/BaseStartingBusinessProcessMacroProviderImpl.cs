/*
 * Concrete internal provider for the base starting-business-process macros; its constructor passes
 * the event context to the base class and adds nothing.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class BaseStartingBusinessProcessMacroProviderImpl : BaseStartingBusinessProcessMacroProvider
    {
        public BaseStartingBusinessProcessMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
