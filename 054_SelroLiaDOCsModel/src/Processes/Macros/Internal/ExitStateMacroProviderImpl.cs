/*
 * Declares five internal concrete macro providers for leaving process states and for agreement
 * states without a decision. Each one only hands its EventContext to the base constructor, so
 * every macro value a caller reads comes from the inherited base class.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class ExitStateMacroProviderImpl : ExitStateMacroProvider
    {
        public ExitStateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
    internal class ExitWaitStateMacroProviderImpl : ExitWaitStateMacroProvider
    {
        public ExitWaitStateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
    /// <summary>
    /// Derives from ExitWaitStateMacroProvider, the same base as ExitWaitStateMacroProviderImpl, so
    /// both classes expose the same members for a given context.
    /// </summary>
    internal class ExitWaitNotificationMacroProviderImpl : ExitWaitStateMacroProvider
    {
        public ExitWaitNotificationMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
    internal class ExitWorkStateMacroProviderImpl : ExitWorkStateMacroProvider
    {
        public ExitWorkStateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
    internal class NoDecisionAgreementStateMacroProviderImpl : NoDecisionAgreementStateMacroProvider
    {
        public NoDecisionAgreementStateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
