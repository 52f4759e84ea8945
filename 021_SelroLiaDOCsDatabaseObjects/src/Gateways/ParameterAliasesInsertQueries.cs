/*
 * Creates the empty multi-row insert builder for ExtendedParameterRefLinks; the alias insert batch
 * adds rows in the column order set here.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using static SelroLia.DOCs.Data.ExtendedParameters;
	using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
	using Reference;

	internal static class ParameterAliasesInsertQueries
	{
		/// <summary>
		/// Создает запрос на построение множественной вставки данных для добавления алиасов в таблицу РСС параметра.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <returns>Построитель множественной вставки данных.</returns>
		internal static InsertMultipleRowsQueryBuilder BuildAddAliasQuery(DatabaseGateway database)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			var extendedParameterAliasesTable = Tables.ExtendedParameterRefLinks.EnumToString();
			// When the table supports sequenced keys, the PK is the first column and the caller
			// supplies its value; otherwise the column is left out of the insert.
			var canGenerateSequence = PrimaryKeysGenerator.CanGenerateSequencedPrimaryKey(database, extendedParameterAliasesTable);
			var builder = new InsertMultipleRowsQueryBuilder((System.Enum) Tables.ExtendedParameterRefLinks, database, 9, 4);
			if (canGenerateSequence)
			{
				builder.AddField(ExtendedParameterRefLinks.PK);
			}
			// The order below matches the values in each AddRow call in
			// ParameterAliasesInsertBatches: guid, parameter guid, group guid, class guid, alias,
			// comment.
			builder.AddField(ExtendedParameterRefLinks.Guid);
			builder.AddField(ExtendedParameterRefLinks.ParameterGuid);
			builder.AddField(ExtendedParameterRefLinks.GroupGuid);
			builder.AddField(ExtendedParameterRefLinks.ClassGuid);
			builder.AddField(ExtendedParameterRefLinks.Alias);
			builder.AddField(ExtendedParameterRefLinks.Comment);
			return builder;
		}
	}
}
