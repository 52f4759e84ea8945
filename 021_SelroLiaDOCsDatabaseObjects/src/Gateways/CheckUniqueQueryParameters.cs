/*
 * Checks one reference object against stored data for unique-index conflicts. Execute skips the
 * check when a conditionally checked index value is empty. Otherwise it adds one term per check
 * parameter to checkUniqueQuery, excludes the object's own row from the outer query, and attaches
 * checkUniqueQuery as an EXISTS subquery. The base class then reads the errors, and every hit is
 * attributed to this object's key.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using Index = SelroLia.DOCs.Data.Index;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Представляет параметры запроса на проверку уникальности объекта на основе запроса, в который будут включены отдельные объекты
	/// </summary>
	/// <remarks>
	/// Для проверки уникальности по конкретным параметрам используется подзапрос в секции EXISTS
	/// </remarks>
	internal sealed class CheckUniqueQueryParameters : CheckUniqueDataParameters
	{
		public CheckUniqueQueryParameters(DatabaseGateway database, ParameterGroup group, Index index, Object data)
			: base(database, group, index, data)
		{
		}

		#region CheckUniqueDataParameters

		public override List<UniqueIndexCheckError> Execute(SelectQueryBuilder query, SelectQueryBuilder checkUniqueQuery)
		{
			var errors = new List<UniqueIndexCheckError>();
			var objectData = (ReferenceDataObject)Data;

			// Only index parameters with CheckDefaultValue false are tested. If the object's value
			// for any of them is null or prints as empty, an empty list is returned and no query
			// runs.
			if (Index.Parameters.Exists(idx => !idx.CheckDefaultValue))
			{
				var canCheckUniqueness = true;

				foreach (var indexParam in Index.Parameters.Where(x => !x.CheckDefaultValue))
				{
					// A match needs a positive ParameterId and a resolved Parameter, so ids of
					// zero or below never block the check.
					bool hasCheckUniqueDataParameter = Parameters.Exists(x => x.ParameterId == indexParam.ParameterId && x.ParameterId > 0 && x.Parameter != null &&
						string.IsNullOrEmpty(objectData[x.Parameter.Key]?.Value?.ToString()));

					canCheckUniqueness = canCheckUniqueness && !hasCheckUniqueDataParameter;
				}

				if (!canCheckUniqueness)
					return errors;
			}

			var systemFunctions = Database.SystemFunctions;

			foreach (var checkUniqueDataParameter in Parameters)
			{
				// On Oracle, CLOB parameters bypass AddParameterTerm. The upper-cased column and
				// value go to the text-blob comparison, and the term requires a result of 0, which
				// makes the match case-insensitive.
				if (Database.DatabaseServer == DatabaseServerType.Oracle && checkUniqueDataParameter.Parameter.IsClob())
				{
					string value = checkUniqueDataParameter.GetClobValueFunc(checkUniqueQuery, objectData);

					// An empty CLOB value adds no term, so that parameter does not restrict the
					// match.
					if (value.IsEmpty())
					{
						continue;
					}

					string fieldName = systemFunctions.Upper(checkUniqueDataParameter.QueryFieldName);
					string upperValue = systemFunctions.Upper(value);

					checkUniqueQuery.WithTerm(systemFunctions.TextBlobCompare(fieldName, upperValue), OperationType.Equal, 0);
					continue;
				}

				var value1 = checkUniqueDataParameter.GetValueFunc(checkUniqueQuery, objectData);

				// The context holds the escaped literal plus delegates that report null or empty
				// values; AddParameterTerm turns it into a WHERE term of the subquery.
				var context = new CheckUniqueQueryParametersContext(Database, checkUniqueDataParameter, value1, p => p.ValueIsNullOrEmptyFunc(checkUniqueQuery, objectData), p => p.ValueIsNullFunc(checkUniqueQuery, objectData));
				AddParameterTerm(checkUniqueDataParameter, checkUniqueQuery.Where, context);
			}

			// A stored object (Id not 0) is excluded so it is not reported as its own duplicate;
			// with Id 0 no exclusion is added.
			if (objectData.Key.Id != 0)
			{
				query.WithTerm(Group, SystemFields.ObjectId, OperationType.NotEqual, objectData.Key.Id);
			}

			query.Where.AddOneOfExistsTerm(checkUniqueQuery);

			ReadErrors(errors, query);

			return errors;
		}

		public override string PrepareFieldAlias(ParameterGroup reference, string alias)
		{
			return alias;
		}

		public override SelectQueryBuilder PrepareCheckQuery(SelectQueryBuilder commonQuery, SelectQueryBuilder termQuery)
		{
			return termQuery;
		}

		#endregion

		#region CheckUniqueDataParameters implementation

		/// <summary>
		/// No key columns are located, because ReadKey below ignores both the reader and the
		/// ordinals.
		/// </summary>
		protected override int[] ReadKeyOrdinals(SelectQueryBuilder query, DbDataReader reader)
		{
			return null;
		}

		/// <summary>
		/// Each row read is attributed to the single checked object.
		/// </summary>
		protected override GuidKey ReadKey(DbDataReader reader, Int32[] keyOrdinals)
		{
			return ((ReferenceDataObject)Data).Key;
		}

		#endregion

		/// <summary>
		/// Unlike the table variant, field name and value pass through unchanged, and values are
		/// escaped literals rather than column references.
		/// </summary>
		private class CheckUniqueQueryParametersContext : CheckUniqueDataParametersContext<EscapedValue>
		{
			public CheckUniqueQueryParametersContext(DatabaseGateway database, CheckUniqueDataParameter checkUniqueDataParameter, EscapedValue value, Func<CheckUniqueDataParameter, bool> valueIsNullOrEmptyFunc, Func<CheckUniqueDataParameter, bool> valueIsNullFunc)
				: base(database, checkUniqueDataParameter, value, valueIsNullOrEmptyFunc, valueIsNullFunc)
			{
			}

			#region CheckUniqueDataParametersContext

			public override Boolean IsPacket
			{
				get { return false; }
			}

			public override Func<EscapedValue> EscapedEmptyStringIfNullFunc
			{
				get { return () => Database.Escape(Database.ValuesManager.BasicEmptyStringValue); }
			}

			public override String StringValue
			{
				// The explicit conversion yields the escaped form, while StringSearchValue returns
				// the unescaped SourceValue, or null when that is null.
				get { return (String)GetSearchValue(); }
			}

			public override String StringSearchValue
			{
				get { return GetSearchValue().SourceValue?.ToString(); }
			}

			protected override String GetParameterFieldName(String normalizedParameter)
			{
				return normalizedParameter;
			}

			protected override EscapedValue GetNormalizedValue(EscapedValue searchValue)
			{
				return searchValue;
			}

			#endregion
		}
	}
}
