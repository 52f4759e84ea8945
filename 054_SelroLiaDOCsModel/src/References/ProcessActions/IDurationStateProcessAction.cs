/*
 * Exposes a planned end time; because it has no access modifier, the interface is internal.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Structures;

namespace SelroLia.DOCs.Model.References.ProcessActions
{
	interface IDurationStateProcessAction
	{
		DateTimeParameter PlanEndTime { get; }
	}
}
