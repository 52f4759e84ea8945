/*
 * Provider for user decision branches. It adds no members and only applies UnregisterProperty to
 * the name "Solutions" on top of ExitUserStateMacroProvider.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	[UnregisterProperty("Solutions")]
	public abstract class UserMakeDecisionBranchMacroProvider : ExitUserStateMacroProvider
	{
		protected UserMakeDecisionBranchMacroProvider(EventContext context)
			: base(context)
		{
		}
	}

}
