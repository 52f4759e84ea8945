using System.Collections.Generic;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Path
{
	/// <summary>
	/// Reads the special links that path steps share between value and match calculation.
	/// </summary>
	internal static class PathCalculation
	{
		/// <summary>
		/// In a complex hierarchy the applicability is held by the hierarchy row the entity was
		/// reached through, otherwise by the entity; null when none was loaded.
		/// </summary>
		public static IReadOnlyList<Entity> GetApplicability(Entity entity, HierarchyEntity hierarchyEntity)
		{
			BaseEntity owner = hierarchyEntity is not null && hierarchyEntity.ReferenceGroup.HierarchyType == ReferenceHierarchyType.Complex
				? hierarchyEntity
				: entity;

			if (owner is null)
				return null;

			return owner.TryGetApplicabilityEntities(out var entities) ? entities : null;
		}

		public static Entity GetStartProduct(Entity entity)
		{
			return entity is not null && entity.TryGetStartProductEntity(out var product) ? product : null;
		}

		public static Entity GetEndProduct(Entity entity)
		{
			return entity is not null && entity.TryGetEndProductEntity(out var product) ? product : null;
		}
	}
}
