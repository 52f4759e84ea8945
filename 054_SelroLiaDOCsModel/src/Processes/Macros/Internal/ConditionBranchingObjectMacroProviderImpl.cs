/*
 * Internal concrete ConditionBranchingObjectMacroProvider; it declares only a constructor that
 * passes the event context through to the base class.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class ConditionBranchingObjectMacroProviderImpl : ConditionBranchingObjectMacroProvider
    {
        public ConditionBranchingObjectMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
