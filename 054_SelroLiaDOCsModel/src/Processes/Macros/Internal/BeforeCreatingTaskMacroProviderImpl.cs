/*
 * Internal concrete BeforeCreatingTaskMacroProvider whose only member is a constructor that hands
 * the event context to the base constructor.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class BeforeCreatingTaskMacroProviderImpl : BeforeCreatingTaskMacroProvider
    {
        public BeforeCreatingTaskMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
