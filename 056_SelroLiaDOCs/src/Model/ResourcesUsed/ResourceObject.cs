using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	/// <summary>
	/// Узел представления используемых ресурсов: ресурс (или группа использования) с его записями
	/// использования в элементе проекта; строится поставщиками узлов (IResourceObjectsProvider).
	/// </summary>
	public class ResourceObject
	{
		public ResourceObject(ResourcesManager resourcesManager, List<ResourcesUsedReferenceObject> resourcesUsedList,
			ProjectElement project = null, ProjectResourcesReferenceObject resource = null, ResourceObject parent = null,
			Guid ruNotLoadingFromCache = default(Guid))
		{
			ResourcesManager = resourcesManager;
			ResourcesUsed = resourcesUsedList ?? new List<ResourcesUsedReferenceObject>();
			Project = project;
			Parent = parent;
			RuNotLoadingFromCache = ruNotLoadingFromCache;

			// Без явного ресурса узел показывает ресурс своих записей (у узла группы использования его нет).
			Resource = resource ?? ResourcesUsed
				.Where(ru => !(ru is GroupUsedResourcesUsedReferenceObject))
				.Select(ru => resourcesManager?.GetResourceByRU(ru) ?? ru.Resource)
				.FirstOrDefault(r => r != null);
		}

		public ResourcesManager ResourcesManager { get; }

		public List<ResourcesUsedReferenceObject> ResourcesUsed { get; }

		public ProjectElement Project { get; }

		public ProjectResourcesReferenceObject Resource { get; }

		public ResourceObject Parent { get; }

		/// <summary>
		/// Запись использования, которую не берут из кэша менеджера ресурсов.
		/// </summary>
		public Guid RuNotLoadingFromCache { get; }

		public string Name { get; set; }

		public IconImage Icon { get; set; }

		public string IconKey { get; set; }

		public bool HasChildren { get; set; }

		/// <summary>
		/// Узел группы использования — тот, среди записей которого есть запись группы; иначе вид ресурса узла.
		/// </summary>
		public ResourceType ResourceType
		{
			get
			{
				if (ResourcesUsed.Any(ru => ru is GroupUsedResourcesUsedReferenceObject))
					return ResourceType.GroupUsed;

				return Resource is ExpendableResourcesReferenceObject ? ResourceType.Expendable : ResourceType.NonExpendable;
			}
		}

		/// <summary>
		/// Узел ресурса внутри группы использования.
		/// </summary>
		public bool IsGroupUsedChild => Parent?.ResourceType == ResourceType.GroupUsed;

		public IEnumerable<ResourcesUsedReferenceObject> GetGroupUsedResourcesUsed()
		{
			return ResourcesUsed.OfType<GroupUsedResourcesUsedReferenceObject>();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
