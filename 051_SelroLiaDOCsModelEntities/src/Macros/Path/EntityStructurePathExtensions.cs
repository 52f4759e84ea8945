/*
 * Appends an object element for an entity or hierarchy entity to a structure path. The return type
 * is the derived path type, so calls can be chained.
 */
using SelroLia.DOCs.Model.Macros.Path;

namespace SelroLia.DOCs.Model.Entities.Macros.Path
{
	public static class EntityStructurePathExtensions
	{
		public static TStructurePath AddObject<TStructurePath>(this TStructurePath path, Entity entity) where TStructurePath : EntityStructurePath
		{
			return path.Add(new EntityObjectPathElement(entity));
		}

		public static TStructurePath AddObject<TStructurePath>(this TStructurePath path, HierarchyEntity hierarchyEntity) where TStructurePath : EntityStructurePath
		{
			return path.Add(new EntityObjectPathElement(hierarchyEntity));
		}
	}
}
