/*
 * Declares a project element type that adds nothing to its base class.
 */
using SelroLia.DOCs.Model.References.Scheme;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public class Subassembly : ProjectElement
	{
		internal Subassembly(ProjectManagementReference reference)
			: base(reference)
		{
		}
	}
}
