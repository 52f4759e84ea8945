/*
 * How day-based planning is calculated: Precision, the zero default, or FullRound; IProject
 * exposes the chosen mode.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Attributes;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public enum PlanInDaysCalculationMode
	{
		Precision = 0,
		FullRound = 1
	}
}
