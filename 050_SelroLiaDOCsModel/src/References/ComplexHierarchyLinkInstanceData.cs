using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References.ObjectsInstances;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Связь сложной иерархии вместе с экземплярами объектов, между которыми она создаётся
	/// (справочники с экземплярами объектов): экземпляр подключаемого объекта в исходной структуре
	/// и экземпляр родительского объекта.
	/// </summary>
	public class ComplexHierarchyLinkInstanceData
	{
		public ComplexHierarchyLinkInstanceData(ComplexHierarchyLink hierarchyLink)
			: this(hierarchyLink, null, null)
		{
		}

		public ComplexHierarchyLinkInstanceData(ComplexHierarchyLink hierarchyLink, ReferenceObjectInstance sourceStructureObjectInstance, ReferenceObjectInstance parentObjectInstance)
		{
			HierarchyLink = hierarchyLink ?? throw new ArgumentNullException(nameof(hierarchyLink));
			SourceStructureObjectInstance = sourceStructureObjectInstance;
			ParentObjectInstance = parentObjectInstance;
		}

		/// <summary>
		/// Связь.
		/// </summary>
		public ComplexHierarchyLink HierarchyLink { get; }

		/// <summary>
		/// Экземпляр подключаемого объекта в структуре, из которой он подключается.
		/// </summary>
		public ReferenceObjectInstance SourceStructureObjectInstance { get; }

		/// <summary>
		/// Экземпляр родительского объекта, к которому подключается объект.
		/// </summary>
		public ReferenceObjectInstance ParentObjectInstance { get; }

		/// <summary>
		/// Данные экземпляров для сохранения связи на сервере.
		/// </summary>
		internal HierarchyLinkInstanceData ToServerData()
		{
			return new HierarchyLinkInstanceData
			{
				SourceStructureObjectInstanceId = SourceStructureObjectInstance?.Id ?? 0,
				ParentObjectInstanceId = ParentObjectInstance?.Id ?? 0,
			};
		}
	}
}
