/*
 * Builds the database version of the parameter-hierarchy resolver, giving the base constructor a
 * default value worked out from the field's type.
 */
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

using System.Collections.Generic;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal sealed class ParameterHierarchyDatabaseResolver : ParameterHierarchyResolver<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>>
	{
		/// <summary>
		/// The default value is computed by a static helper because it is evaluated in the
		/// base-constructor call, where instance members cannot yet be used.
		/// </summary>
		public ParameterHierarchyDatabaseResolver(DatabaseResolver resolver, SyncResolverGroup<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> group, FieldInfo propertyInfo, PropertyResolverPerformer<TableInfo, FieldInfo, DatabaseObject, List<DatabaseObject>> propertyResolver)
			: base(resolver, group, propertyInfo, propertyResolver, GetDefaultValue(propertyInfo))
		{
		}

		private static object GetDefaultValue(FieldInfo propertyInfo)
		{
			// The field's declared type is first mapped to its language type, and ObjectHelper
			// then supplies the default for that type.
			return ObjectHelper.GetDefaultValue(propertyInfo.Type.GetLanguageType());
		}
	}
}
