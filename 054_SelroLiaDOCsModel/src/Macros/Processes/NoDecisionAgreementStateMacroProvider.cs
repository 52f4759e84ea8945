/*
 * Marks the inherited Solution and Solutions properties with UnregisterProperty and adds no
 * members of its own beyond the pass-through constructor.
 */
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	[UnregisterProperty(nameof(Solution), nameof(Solutions))]
	public abstract class NoDecisionAgreementStateMacroProvider : ExitStateMacroProvider
	{
		protected NoDecisionAgreementStateMacroProvider(EventContext context)
			: base(context)
		{
		}
	}
}
