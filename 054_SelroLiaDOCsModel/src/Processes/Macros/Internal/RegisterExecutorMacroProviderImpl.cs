/*
 * Internal concrete RegisterExecutorMacroProvider; the constructor hands the event context to the
 * base class and declares no other members.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class RegisterExecutorMacroProviderImpl : RegisterExecutorMacroProvider
    {
        public RegisterExecutorMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
