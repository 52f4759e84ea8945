using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	internal static class ObjectIdsCacheReader
	{
		/// <summary>
		/// Object ids always come from the record id column (Id, where the record writer puts the object id), so every table passed here must
		/// have a sequence bound to that column.
		/// </summary>
		internal static readonly string FieldObjectId = SystemFields.Id.EnumToString();

		/// <summary>
		/// Generates a range of sequential identifiers of objects of the tables.
		/// For the method to work, you must have a valid sequence that was created
		/// associated with the column, which must be unique and retain the identifiers of objects.
		/// </summary>
		/// <param name="database">Source database for reading data.</param>
		/// <param name="tableName">Table name.</param>
		/// <param name="itemsToGenerate">Number of items generated at a time.</param>
		/// <returns>A range of sequential identifiers of objects of the tables.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="database"/>
		/// equals <see langword="null"/>.</exception>
		/// <exception cref="NotSupportedException">An attempt to generate identifiers
		/// in a database that does not support sequences.</exception>
		/// <exception cref="ArgumentOutOfRangeException">The <paramref name="itemsToGenerate"/>
		/// parameter is less than 1 or is larger than the maximum number of identifiers
		/// supported by the server at a time.</exception>
		public static IEnumerable<long> GenerateSequencedObjectIdsRange(DatabaseGateway database, string tableName, int itemsToGenerate)
			=> UniqueIdentifiersReader.GenerateUniqueIdsRange(database, tableName, FieldObjectId, itemsToGenerate);

		/// <summary>
		/// Returns the scalar from the query built below inside its own session, which is disposed
		/// before returning.
		/// </summary>
		internal static int ReadGroupMaxObjectId(DatabaseGateway database, ParameterGroup parameterGroup)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);

			using (database.CreateSession())
				return BuildGetMaxObjectIdQuery(database, parameterGroup).ExecuteInt();
		}

		private static SelectQueryBuilder BuildGetMaxObjectIdQuery(DatabaseGateway database, ParameterGroup parameterGroup)
		{
			// The single selected field applies the database's IncrementedMax function to the
			// object id column of the parameter table.
			return SelectQueryBuilder.Create(parameterGroup, database).AddField(database.SystemFunctions.IncrementedMax(FieldObjectId));
		}
	}
}
