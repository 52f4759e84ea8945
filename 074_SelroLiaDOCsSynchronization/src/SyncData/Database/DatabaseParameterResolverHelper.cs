/*
 * Reads the value that a sync parameter maps to for an entity or a hierarchy entity, and converts
 * it to the CLR type of the target database column. Both Get overloads look up the parameter by
 * property path on the reference info or hierarchy info. They return null when no parameter is
 * available for that path. Otherwise the value is fetched through SyncResolverHelper and converted
 * with DatabaseWriteHelper.GetPropertyValue.
 */
using System;

using SelroLia.DOCs.Model.Entities;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal static class DatabaseParameterResolverHelper
	{
		public static object Get(Entity entity, SyncDataReferenceInfo dataReferenceInfo,
			Type languageType, string propertyPath, object associatedHierarchies)
		{
			var dataParameter = dataReferenceInfo.GetAvailableDataParameterByKey(propertyPath, entity, false);
			if (dataParameter == null)
				return null;

			// A parameter that exists but resolves to null also returns null, because
			// GetPropertyValue passes null through unchanged.
			return GetNativeValue(entity, dataParameter, languageType, associatedHierarchies);
		}

		public static object Get(HierarchyEntity hierarchyEntity, SyncDataHierarchyInfo dataHierarchyInfo, Type languageType, string propertyPath)
		{
			var dataParameter = dataHierarchyInfo.GetAvailableDataParameterByKey(propertyPath, hierarchyEntity, false);
			if (dataParameter == null)
				return null;

			return GetNativeValue(hierarchyEntity, dataParameter, languageType);
		}

		private static object GetNativeValue(Entity entity, SyncDataParameterInfo dataParameter, Type languageType, object associatedHierarchies)
		{
			// Only the entity path forwards associatedHierarchies to the value lookup; the
			// hierarchy-entity path has no such argument.
			var value = SyncResolverHelper.GetValue(entity, dataParameter, associatedHierarchies, languageType);

			return DatabaseWriteHelper.GetPropertyValue(languageType, value);
		}

		private static object GetNativeValue(HierarchyEntity hierarchyEntity, SyncDataParameterInfo dataParameter, Type languageType)
		{
			var value = SyncResolverHelper.GetValue(hierarchyEntity, dataParameter, languageType);

			return DatabaseWriteHelper.GetPropertyValue(languageType, value);
		}
	}
}
