/*
 * Declares two internal concrete providers for a user's decision branch, one for the branch and
 * one for the step before it. Both only pass the EventContext to the base constructor.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class UserMakeDecisionBranchMacroProviderImpl : UserMakeDecisionBranchMacroProvider
    {
        public UserMakeDecisionBranchMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
    /// <summary>
    /// Same constructor shape as above but based on BeforeUserMakeDecisionBranchMacroProvider.
    /// </summary>
    internal class BeforeUserMakeDecisionBranchMacroProviderImpl : BeforeUserMakeDecisionBranchMacroProvider
    {
        public BeforeUserMakeDecisionBranchMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
