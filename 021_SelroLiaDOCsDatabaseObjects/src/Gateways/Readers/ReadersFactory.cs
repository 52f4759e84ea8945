/*
 * Chooses the reader for a master group. A plain list reader is used unless the filter contains a
 * recursive search field. In that case the group's hierarchy type, looked up through the parameter
 * group gateway, picks the simple or complex hierarchy reader.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public static class ReadersFactory
	{
		public static ReferenceObjectReader CreateReader(int masterGroupId, ObjectLoadSettings settings, SessionContext sessionContext)
		{
			if (sessionContext == null)
			{
				throw new ArgumentNullException(nameof(sessionContext));
			}

			ArgumentsValidator.ThrowIfGroupIdIsZero(masterGroupId, nameof(masterGroupId));

			// A null settings, filter or terms counts as no recursive search and falls through to
			// the list reader.
			if (!(settings?.Filter?.Terms?.HasAnyRecursiveSearchField() ?? false))
			{
				return CreateDefaultReader(masterGroupId, settings, sessionContext);
			}

			var parameterGroupsGateway = new ParameterGroupsGateway(sessionContext.Database, sessionContext.SessionData);
			var hierarchyType = parameterGroupsGateway.GetParameterGroup(masterGroupId, false, false, true).HierarchyType;

			switch (hierarchyType)
			{
				case ParameterGroupHierarchyType.Simple:
					return SimpleHierarchyReader.BuildForRecursiveSearch(masterGroupId, settings, sessionContext);
				case ParameterGroupHierarchyType.Complex:
					return ComplexHierarchyReader.BuildForRecursiveSearch(masterGroupId, settings, sessionContext);
				// Any other hierarchy type drops the recursive search path and uses the list
				// reader.
				default:
					return CreateDefaultReader(masterGroupId, settings, sessionContext);
			}
		}

		/// <summary>
		/// Repeats CreateReader's argument checks because it is also public and can be called
		/// directly.
		/// </summary>
		public static ReferenceObjectReader CreateDefaultReader(int masterGroupId, ObjectLoadSettings settings, SessionContext sessionContext)
		{
			if (sessionContext == null)
			{
				throw new ArgumentNullException(nameof(sessionContext));
			}

			ArgumentsValidator.ThrowIfGroupIdIsZero(masterGroupId, nameof(masterGroupId));

			return new ListReader(masterGroupId, settings, sessionContext);
		}
	}
}
