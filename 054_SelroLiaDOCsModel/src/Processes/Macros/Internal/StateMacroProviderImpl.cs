/*
 * Declares three internal concrete providers: one for states in general and one each for entering
 * a plain state and an exception state. Each constructor only forwards the EventContext to its
 * base class.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class StateMacroProviderImpl : StateMacroProvider
    {
        public StateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
    /// <summary>
    /// Takes the same EventContext as StateMacroProviderImpl but derives from
    /// EnterPlainStateMacroProvider.
    /// </summary>
    internal class EnterPlainStateMacroProviderImpl : EnterPlainStateMacroProvider
    {
        public EnterPlainStateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
    internal class EnterExceptionStateMacroProviderImpl : EnterExceptionStateMacroProvider
    {
        public EnterExceptionStateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
