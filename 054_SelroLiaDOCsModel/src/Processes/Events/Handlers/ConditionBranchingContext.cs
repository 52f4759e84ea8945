/*
 * Event context for conditional branching that adds no members of its own and hands its reference
 * object and state data to EventContext.
 */
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;

using Expression = System.Linq.Expressions.Expression;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	/// <summary>
	/// Представляет контекст события для условных переходов.
	/// </summary>
	internal class ConditionBranchingContext : EventContext
	{
		/// <summary>
		/// Internal, so only code in this assembly can create one; both arguments go unchanged to
		/// the base constructor.
		/// </summary>
		internal ConditionBranchingContext(ReferenceObject ro, StateContextData data) : base(ro, data) { }
	}
}
