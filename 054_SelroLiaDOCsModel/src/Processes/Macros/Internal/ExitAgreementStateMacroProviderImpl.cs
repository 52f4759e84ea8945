/*
 * Internal concrete ExitAgreementStateMacroProvider whose single constructor forwards the event
 * context to the base class without adding members.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class ExitAgreementStateMacroProviderImpl : ExitAgreementStateMacroProvider
    {
        public ExitAgreementStateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
