/*
 * Picks the platform-specific initializer object that prepares non-recursive queries. Default and
 * check-link initializers exist for SQL Server and PostgreSQL. The digital structure initializer
 * is one type that also accepts Oracle. Any other platform throws PlatformNotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	[SuppressMessage("ReSharper", "CheckNamespace")]
	internal static class NonRecursiveQueryInitializersFactory
	{
		public static BaseNonRecursiveQueryInitializer GetDefaultInitializer(DatabaseServerType platform)
		{
			switch (platform)
			{
				case DatabaseServerType.SqlServer:
					// Returns the type's static Instance rather than constructing a new object.
					return BaseNonRecursiveQueryInitializerSqlServer.Instance;

				case DatabaseServerType.PostgreSql:
					return BaseNonRecursiveQueryInitializerPostgreSql.Instance;
			}

			throw new PlatformNotSupportedException(platform.EnumToString());
		}

		public static DigitalStructureQueryInitializer GetDigitalStructureInitializer(BaseReferenceDataReader reader, ParameterGroup parameterGroup, TermGroup externalDigitalStructureTermGroup = null)
		{
			// Reader and group are validated before the platform check, so null arguments fail
			// first.
			ArgumentsValidator.ThrowIfReaderIsNull<BaseReferenceDataReader, DynamicDataSet>(reader);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);

			var platform = reader.DatabaseServer;

			// The same type serves all three platforms and receives the optional external term
			// group unchanged.
			if (platform == DatabaseServerType.SqlServer || platform == DatabaseServerType.Oracle || platform == DatabaseServerType.PostgreSql)
				return new DigitalStructureQueryInitializer(reader, parameterGroup, externalDigitalStructureTermGroup);

			throw new PlatformNotSupportedException(platform.EnumToString());
		}

		public static BaseNonRecursiveQueryInitializer GetReferenceHierarchyCheckLinkInitializer(ComplexHierarchyReferenceGateway gateway, IReadOnlyCollection<int> parents, IReadOnlyCollection<int> children, int structureTypeId = 0)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			// Both collections must be non-null and non-empty. structureTypeId defaults to 0 and
			// is passed through unchanged.
			ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(parents, nameof(parents));
			ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(children, nameof(children));

			var platform = gateway.DatabaseServer;

			switch (platform)
			{
				case DatabaseServerType.SqlServer:
					return new CheckLinkQueryInitializerSqlServer(gateway, parents, children, structureTypeId);

				case DatabaseServerType.PostgreSql:
					return new CheckLinkQueryInitializerPostgreSql(gateway, parents, children, structureTypeId);
			}

			throw new PlatformNotSupportedException(platform.EnumToString());
		}
	}
}
