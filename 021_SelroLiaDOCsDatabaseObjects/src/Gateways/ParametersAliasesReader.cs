/*
 * Reads parameter reference links from the database and either attaches them to parameter info
 * objects or returns their keys. Full-row reads run the select from ParameterAliasesSelectQueries
 * inside a DatabaseSession and walk the DbDataReader. ReadParametersAlias turns each row into a
 * link, and AddParameterInfoAlias routes it to its parameter. The key readers build the id
 * template or the primary-key query and return plain lists or a guid-to-id map.
 * ReloadReferenceLinkKeys uses that map to fill in links whose id is still 0.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using Fields = SelroLia.DOCs.Data.ExtendedParameters.Fields.ExtendedParameterRefLinks;
	internal static class ParametersAliasesReader
	{
		internal static List<ExtendedParameterReferenceLink> ReadParametersAliasesTable(DatabaseGateway database)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			List<ExtendedParameterReferenceLink> references = new List<ExtendedParameterReferenceLink>();

			using (new DatabaseSession(database))
			{
				using (DbDataReader reader = ParameterAliasesSelectQueries.BuildSelectParameterAliasesQuery(database).ExecuteReader())
				{
					while (reader.Read())
						references.Add(ReadParametersAlias(reader));
				}
			}
			return references;
		}

		internal static void ReadParameterAliases(DatabaseGateway database, ExtendedParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

			using (new DatabaseSession(database))
			{
				// Found links are appended to parameterInfo.Aliases without clearing it, so
				// existing entries stay.
				using (DbDataReader reader = ParameterAliasesSelectQueries.BuildSelectParameterAliasesQuery(database, [parameterInfo.Key.Guid]).ExecuteReader())
				{
					while (reader.Read())
						AddParameterInfoAlias(parameterInfo, reader);
				}
			}
		}

		internal static List<int> ReadParameterAliasesPk(
			DatabaseGateway database,
			Guid parameterGuid,
			Guid? groupGuid = null,
			Guid? classGuid = null)
		{
			// An empty guid yields an empty list here instead of the exception the query builder
			// would raise.
			if(parameterGuid == Guid.Empty)
				return [];

			return ParameterAliasesSelectQueries.BuildSelectParameterAliasesPkQuery(database, parameterGuid, groupGuid, classGuid).Get<List<int>>(true);
		}

		internal static List<int> ReadParameterReferencesIds(
			DatabaseGateway database,
			Guid parameterGuid,
			Guid? groupGuid = null,
			Guid? classGuid = null
		)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterGuidIsEmtpy(parameterGuid);

			var query = ParameterAliasesSelectQueries.BuildSelectReferencesIdLinkQueryTemplate(database, parameterGuid, groupGuid, classGuid);

			var idField = query.Field("extParRefLinks", Fields.PK);
			query.AddField(idField);

			return query.Get<List<int>>(false);
		}

		internal static Dictionary<Guid, int> ReadParameterReferenceLinkIds(
			DatabaseGateway database,
			Guid parameterGuid,
			Guid? groupGuid = null,
			Guid? classGuid = null
		)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterGuidIsEmtpy(parameterGuid);

			var query = ParameterAliasesSelectQueries.BuildSelectReferencesIdLinkQueryTemplate(
				database,
				parameterGuid,
				groupGuid,
				classGuid,
				false
			);

			var guidField = query.Field("extParRefLinks", Fields.Guid);
			var idField = query.Field("extParRefLinks", Fields.PK);
			query
				.AddField(guidField)
				.AddField(idField);

			// Column 0 (Guid) becomes the key and column 1 (PK) the value, matching the order in
			// which the fields were added above.
			return query.ExecuteDictionary<Guid, int>(0, 1, true, false);
		}

		internal static void ReadParametersAliases(DatabaseGateway database, ParameterInfoCollection parameters)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParametersAreNull(parameters);

			// Keying by guid lets each row be routed to its parameter. A repeated guid keeps the
			// last item, and an item that is not an ExtendedParameterInfo makes the cast throw.
			var parametersDict = new Dictionary<Guid, ExtendedParameterInfo>(parameters.Count);
			parameters.ForEach(x => parametersDict[x.Key.Guid] = (ExtendedParameterInfo)x);

			using (new DatabaseSession(database))
			{
				using (DbDataReader reader = ParameterAliasesSelectQueries.BuildSelectParameterAliasesQuery(database, parametersDict.Keys).ExecuteReader())
				{
					// Rows whose parameter guid matches no key are skipped by the dictionary
					// overload of AddParameterInfoAlias.
					while (reader.Read())
						AddParameterInfoAlias(parametersDict, reader);
				}
			}
		}
		
		internal static void ReloadReferenceLinkKeys(DatabaseGateway database, ExtendedParameterInfo parameterInfo)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

			// A parameter with no aliases and no group link has nothing to reload.
			if (!parameterInfo.HasAnyAlias && !parameterInfo.IsLinkedToAnyGroup)
				return;

			// Only links with Id 0 are looked up. Their ids come from the guid-to-PK map of all
			// links of this parameter, unfiltered by group or class. A link whose guid is not
			// found keeps Id 0.
			var emptyLinks = parameterInfo.Aliases.FindAll(referenceLink => referenceLink.Key.Id == 0);
			if (emptyLinks.Count == 0)
				return;
			
			var result = ReadParameterReferenceLinkIds(database, parameterInfo.Key.Guid);
			foreach (var link in emptyLinks)
				if (result.TryGetValue(link.Key.Guid, out int id))
					link.Key.Id = id;
		}

		private static void AddParameterInfoAlias(Dictionary<Guid, ExtendedParameterInfo> cache, DbDataReader reader)
		{
			var parameterGuid = reader.GetGuid((int)Fields.ParameterGuid);
			if (!cache.TryGetValue(parameterGuid, out var parameterInfo))
				return;

			AddParameterInfoAlias(parameterInfo, reader);
		}

		private static void AddParameterInfoAlias(ExtendedParameterInfo parameter, DbDataReader reader)
		{
			parameter.Aliases.Add(ReadParametersAlias(reader));
		}

		private static ExtendedParameterReferenceLink ReadParametersAlias(DbDataReader reader)
		{
			var id = reader.GetInt32((int)Fields.PK);
			var guid = reader.GetGuid((int)Fields.Guid);
			var linkParameterGuid = reader.GetGuid((int)Fields.ParameterGuid);
			var linkGroupGuid = reader.GetGuid((int)Fields.GroupGuid);
			var linkClassGuid = reader.GetGuid((int)Fields.ClassGuid);
			var alias = reader.GetString((int)Fields.Alias);
			var comment =reader.GetString((int) Fields.Comment);

			var index = (int)Fields.Comment;
			var key = new GuidKey(id, guid);
			var parameterKey = new GuidKey(reader.GetInt32(++index), linkParameterGuid);
			var groupKey = new GuidKey(reader.GetInt32(++index), linkGroupGuid);
			// After the enum-ordered columns come the join's ids. With Comment at ordinal n, the
			// parameter id is read from n+1, the group id from n+2 and the class id from n+3,
			// where a database null gives 0.
			var classKey = new GuidKey(!reader.IsDBNull(++index) ? reader.GetInt32(index) : 0, linkClassGuid);

			return ExtendedParameterReferenceLink.Create(key, parameterKey, groupKey, classKey, alias, comment);
		}
	}
}
