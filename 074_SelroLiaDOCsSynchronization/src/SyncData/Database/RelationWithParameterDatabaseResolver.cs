/*
 * Reads a field through a relation. The relation performer returns the related values, and the
 * first one is taken as an entity. A wrapped property resolver then reads the field from that
 * entity. When no related entity is found, both overloads return a default value for the field's
 * language type instead of calling the wrapped resolver.
 */
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Entities;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Performers;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal sealed class RelationWithParameterDatabaseResolver : PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>
	{
		private readonly RelationPerformer _performer;
		private readonly PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> _propertyResolver;
		/// <summary>
		/// Computed once in the constructor from the field's language type, and returned whenever
		/// the relation yields no entity.
		/// </summary>
		private readonly object _defaultValue;

		public RelationWithParameterDatabaseResolver(DatabaseResolver resolver, SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group, FieldInfo propertyInfo, SyncDataRelationInfo dataRelation, PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> propertyResolver)
			: base(resolver, group, propertyInfo)
		{
			this._performer = RelationPerformer.GetPerformer(dataRelation);
			this._propertyResolver = propertyResolver;
			this._defaultValue = ObjectHelper.GetDefaultValue(propertyInfo.Type.GetLanguageType());
		}

		public sealed override object GetValue(Entity entity, object associatedHierarchies = null, SyncDataReferenceInfo dataMasterReferenceInfo = null, string parentPath = null, object postData = null)
		{
			var values = this._performer.GetValues(entity, associatedHierarchies);
			// Only the first related value is used. A null result, an empty sequence, or a first
			// value that is not an Entity all lead to the default value.
			var relationEntity = values?.FirstOrDefault() as Entity;

			if (relationEntity == null)
				return this._defaultValue;

			// Only the master reference info and parent path are forwarded. The
			// associatedHierarchies argument belongs to the outer entity and is not passed on to
			// the related one.
			return this._propertyResolver.GetValue(relationEntity, dataMasterReferenceInfo: dataMasterReferenceInfo, parentPath: parentPath);
		}

		public sealed override object GetValue(HierarchyEntity hierarchyEntity)
		{
			var values = this._performer.GetValues(hierarchyEntity);
			var relationEntity = values?.FirstOrDefault() as Entity;

			if (relationEntity == null)
				return this._defaultValue;

			return this._propertyResolver.GetValue(relationEntity);
		}
	}
}
