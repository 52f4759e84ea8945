/*
 * Internal concrete EnterAgreementStateMacroProvider with one constructor that hands the event
 * context unchanged to the base constructor.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class EnterAgreementStateMacroProviderImpl : EnterAgreementStateMacroProvider
    {
        public EnterAgreementStateMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
