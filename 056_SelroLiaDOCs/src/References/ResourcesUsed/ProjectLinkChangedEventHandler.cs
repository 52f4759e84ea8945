using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.References.ResourcesUsed
{
	/// <summary>
	/// Метод, вызываемый при выполнении события <see cref="Project.ProjectLinkChanged"/>.
	/// </summary>
	/// <param name="project">Проект, к которому относится событие.</param>
	public delegate void ProjectLinkChangedEventHandler(ProjectElement project);
}
