/*
 * Empty abstract base for providers of condition branching events; it only passes the event
 * context on to StateMacroProvider.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public abstract class ConditionBranchingObjectMacroProvider : StateMacroProvider
    {
        protected ConditionBranchingObjectMacroProvider(EventContext context)
            : base(context)
        {

        }
    }
}
