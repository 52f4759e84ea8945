using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.References.ResourcesUsed
{
	/// <summary>
	/// Метод, вызываемый при выполнении события <see cref="Project.ResourceLinkChanged"/>.
	/// </summary>
	/// <param name="resource">Вложенный ресурс проекта, к которому относится событие.</param>
	/// <param name="resourcesManager">Менеджер ресурсов.</param>
	public delegate void ResourceLinkChangedEventHandler(ProjectResourcesReferenceObject resource, ResourcesManager resourcesManager);
}
