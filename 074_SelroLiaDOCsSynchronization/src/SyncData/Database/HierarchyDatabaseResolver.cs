/*
 * Fills a hierarchy for the database target by passing each hierarchy entity, in collection order,
 * to the sync hierarchy resolver's Create method.
 */
using SelroLia.DOCs.Model.Entities;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

using System.Collections.Generic;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal sealed class HierarchyDatabaseResolver : HierarchyResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>
	{
		public HierarchyDatabaseResolver(DatabaseResolver resolver, SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group, FieldInfo propertyInfo)
			: base(resolver, group, propertyInfo)
		{
		}

		/// <summary>
		/// Nothing is collected here: all the work happens inside resolver.Create, so an empty
		/// collection makes no calls and the method always returns null.
		/// </summary>
		protected sealed override object Fill(SyncHierarchyResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> resolver, IReadOnlyCollection<HierarchyEntity> hierarchyEntities)
		{
			foreach (var entity in hierarchyEntities)
			{
				resolver.Create(entity);
			}

			return null;
		}
	}
}
