/*
 * Declares a task type that adds nothing to the inherited Task behaviour.
 */
using SelroLia.DOCs.Model.References.Scheme;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public class LaunchPosition : Task
	{
		internal LaunchPosition(ProjectManagementReference reference)
			: base(reference)
		{
		}
	}
}
