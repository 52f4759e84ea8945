/*
 * Project element lifecycle states; Plan is -1, so the zero default is Planning, not Plan.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Referencing.Projecting;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public enum ProjectElementState
	{
		Plan = -1,
		Planning = 0,
		Executing = 1,
		Completed = 2,
		Suspended = 3,
		Aborted = 4,
	}
}
