/*
 * Builds object path elements from entities. A plain entity passes its Guid, a default second
 * value and its text. A hierarchy entity passes its child's Guid and text, plus its own Guid.
 */
using System;

using SelroLia.DOCs.Model.Macros.Path;

namespace SelroLia.DOCs.Model.Entities.Macros.Path
{
	public class EntityObjectPathElement : ObjectPathElement
	{
		public EntityObjectPathElement(Entity entity) : base((entity ?? throw new ArgumentNullException(nameof(entity))).Guid, default, entity.ToString())
		{
		}

		public EntityObjectPathElement(HierarchyEntity hierarchyEntity) : base((hierarchyEntity ?? throw new ArgumentNullException(nameof(hierarchyEntity))).Child.Guid, hierarchyEntity.Guid, hierarchyEntity.Child.ToString())
		{
		}
	}
}
