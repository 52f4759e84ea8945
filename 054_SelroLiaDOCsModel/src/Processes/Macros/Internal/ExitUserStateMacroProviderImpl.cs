/*
 * Declares two internal concrete providers, one for the step before leaving a user state and one
 * for leaving it; each only passes the EventContext to its base class.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class BeforeExitUserStateMacroProviderImpl : BeforeExitUserStateMacroProvider
    {
        public BeforeExitUserStateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }

    internal class ExitUserStateMacroProviderImpl : ExitUserStateMacroProvider
    {
        public ExitUserStateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
