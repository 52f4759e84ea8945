/*
 * Builds an unexecuted update that rewrites one reference-link row, matched by primary key, with
 * the link's guid, its parameter, group and class guids, its alias and its comment.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using Tables = SelroLia.DOCs.Data.ExtendedParameters.Tables;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using Fields = SelroLia.DOCs.Data.ExtendedParameters.Fields.ExtendedParameterRefLinks;
	internal static class ParameterAliasesUpdateQueries
	{
		internal static UpdateQueryBuilder BuildUpdateAliasQuery(DatabaseGateway database, ExtendedParameterReferenceLink referenceLink)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfExtendedParameterReferenceLinkIsNull(referenceLink);

			// The row is found by Key.Id, so a link still at 0 is rejected.
			// ReloadReferenceLinkKeys can fill such ids from the database by guid.
			if (referenceLink.Key.Id == 0)
				throw new System.InvalidOperationException("referenceLink.Key.Id = 0");

			var query = UpdateQueryBuilder.Create(Tables.ExtendedParameterRefLinks, database);
			query.Where.AddTerm(Fields.PK, "=", referenceLink.Key.Id);

			// The primary key itself is never written; only the guid columns and the two text
			// columns change.
			query.SetFieldValue(Fields.Guid, ValuesToEscapedConverter.EscapeGuid(query, referenceLink.Key.Guid));
			query.SetFieldValue(Fields.ParameterGuid, ValuesToEscapedConverter.EscapeGuid(query, referenceLink.ParameterKey.Guid));
			query.SetFieldValue(Fields.GroupGuid, ValuesToEscapedConverter.EscapeGuid(query, referenceLink.GroupKey.Guid));
			query.SetFieldValue(Fields.ClassGuid, ValuesToEscapedConverter.EscapeGuid(query, referenceLink.ClassKey.Guid));
			query.SetFieldValue(Fields.Alias, ValuesToEscapedConverter.EscapeString(query, referenceLink.Alias));
			query.SetFieldValue(Fields.Comment, ValuesToEscapedConverter.EscapeString(query, referenceLink.Comment));

			return query;
		}
	}
}
