/*
 * Internal concrete DoBranchMacroProvider; the constructor passes the EventContext to the base,
 * which holds the branch-related macro values.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class DoBranchMacroProviderImpl : DoBranchMacroProvider
    {
        public DoBranchMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
