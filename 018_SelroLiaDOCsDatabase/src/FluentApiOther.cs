using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Fluent extensions that set query options on SELECT, DELETE, UPDATE and JOIN builders. Each
	/// one returns the same builder it was given, so calls can be chained.
	/// </summary>
	public static class FluentApiOther
	{
		/// <summary>
		/// Добавляет к оператору SELECT параметр WITH (NOLOCK)
		/// См. описание параметра в документации Microsoft SQL Server
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
		public static T WithNoLock<T>(this T select) where T : SelectQueryBuilder
		{
			// The hint is applied only while SqlDatabaseGateway.EnabledHintNoLock is true. The
			// flag is read at the moment this call runs, not when the query executes.
			return select.WithHint(SqlDatabaseGateway.HintNoLock, () => SqlDatabaseGateway.EnabledHintNoLock);
		}

		/// <summary>
		/// Добавляет к оператору SELECT параметр WITH (NOLOCK), только если <paramref name="condition"/> истинно.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
		public static T WithNoLock<T>(this T select, bool condition) where T : SelectQueryBuilder
		{
			return condition ? select.WithNoLock() : select;
		}

		/// <summary>
		/// Добавляет к оператору SELECT параметр WITH
		/// </summary>
		public static T WithHints<T, TEnum>(this T select, params TEnum[] hints) where T : SelectQueryBuilder where TEnum : System.Enum
		{
			// The predicate always returns true. For MSSQL the built string therefore replaces any
			// hint already set, as long as the same text is not already in Hints.
			return select.WithHint(select.Database.DatabaseServer.BuildHintsString(hints), () => true);
		}

		/// <summary>
		/// Добавляет к оператору SELECT параметр WITH
		/// </summary>
		public static T WithHints<T>(this T select, params string[] hints) where T : SelectQueryBuilder
		{
			return select.WithHint(select.Database.DatabaseServer.BuildHintsString(hints), () => true);
		}

		/// <summary>
		/// Shared by all SELECT hint methods. It does nothing when a subquery is present or the
		/// server is not MSSQL. Hints is assigned, not appended, so the last distinct hint wins.
		/// </summary>
		private static T WithHint<T>(this T select, string hint, System.Func<bool> addHintPredicate) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

			// A select that wraps a subquery is returned unchanged, and no hint is set on it.
			if (select.SubQuery != null)
			{
				return select;
			}

			// Contains is a substring test on the current Hints text. A hint already contained in
			// the existing string is not written again.
			if (select.Database.DatabaseServer == DatabaseServerType.SqlServer && addHintPredicate() && !select.Hints.Contains(hint))
			{
				select.Hints = hint;
			}

			return select;
		}

		/// <summary>
		/// Очищает хинты к оператору SELECT
		/// </summary>
		public static T ClearHints<T>(this T select) where T : SelectQueryBuilder
		{
			// Calls WithHints with an empty params array and relies on BuildHintsString to produce
			// the cleared value. Like WithHint, it has no effect on subqueries or on servers other
			// than MSSQL.
			return select.WithHints();
		}

		/// <summary>
		/// Добавляет к оператору DELETE параметры запроса
		/// </summary>
		public static T DeleteWithHints<T, TEnum>(this T deleteQuery, params TEnum[] hints) where T : DeleteQueryBuilder where TEnum : System.Enum
		{
			FluentApiArgsValidator.ThrowsIfDeleteQueryIsNull(deleteQuery);

			// Unlike the SELECT path, this overwrites Hints for every server type. No MSSQL check
			// is made here; only BuildHintsString sees the server type.
			deleteQuery.Hints = deleteQuery.Database.DatabaseServer.BuildHintsString(hints);

			return deleteQuery;
		}

		/// <summary>
		/// Добавляет к оператору DELETE параметры запроса
		/// </summary>
		public static T DeleteWithHints<T>(this T deleteQuery, params string[] hints) where T : DeleteQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfDeleteQueryIsNull(deleteQuery);

			deleteQuery.Hints = deleteQuery.Database.DatabaseServer.BuildHintsString(hints);

			return deleteQuery;
		}

		/// <summary>
		/// Добавляет к оператору DELETE параметр WITH (ROWLOCK)
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
		public static T DeleteWithRowLock<T>(this T deleteQuery) where T : DeleteQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfDeleteQueryIsNull(deleteQuery);

			if (deleteQuery.Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				// Replaces any earlier DELETE hints, so calling RowLock and then HoldLock leaves
				// only HOLDLOCK. Use DeleteWithRowHoldLock to get both.
				deleteQuery.DeleteWithHints(SqlConsts.Hints.RowLock);
			}
			return deleteQuery;
		}

		/// <summary>
		/// Добавляет к оператору DELETE параметр WITH (HOLDLOCK)
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
		public static T DeleteWithHoldLock<T>(this T deleteQuery) where T : DeleteQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfDeleteQueryIsNull(deleteQuery);

			if (deleteQuery.Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				deleteQuery.DeleteWithHints(SqlConsts.Hints.HoldLock);
			}
			return deleteQuery;
		}

		/// <summary>
		/// Добавляет к оператору DELETE параметры WITH (ROWLOCK, HOLDLOCK)
		/// </summary>
		public static T DeleteWithRowHoldLock<T>(this T deleteQuery) where T : DeleteQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfDeleteQueryIsNull(deleteQuery);

			if (deleteQuery.Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				// Both hints are passed in a single call because each call overwrites Hints.
				deleteQuery.DeleteWithHints(SqlConsts.Hints.RowLock, SqlConsts.Hints.HoldLock);
			}
			return deleteQuery;
		}

		/// <summary>
		/// Очищает хинты к оператору DELETE
		/// </summary>
		public static T DeleteClearHints<T>(this T deleteQuery) where T : DeleteQueryBuilder
		{
			// An empty hint list is passed, so the cleared value comes from BuildHintsString.
			return deleteQuery.DeleteWithHints();
		}

		/// <summary>
		/// Добавляет к оператору UPDATE параметры запроса
		/// </summary>
		public static T UpdateWithHints<T, TEnum>(this T updateQuery, params TEnum[] hints) where T : UpdateQueryBuilder where TEnum : System.Enum
		{
			FluentApiArgsValidator.ThrowsIfUpdateQueryIsNull(updateQuery);

			updateQuery.Hints = updateQuery.Database.DatabaseServer.BuildHintsString(hints);

			return updateQuery;
		}

		/// <summary>
		/// Добавляет к оператору UPDATE параметры запроса
		/// </summary>
		public static T UpdateWithHints<T>(this T updateQuery, params string[] hints) where T : UpdateQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfUpdateQueryIsNull(updateQuery);

			// Overwrites any previous UPDATE hints regardless of server type.
			updateQuery.Hints = updateQuery.Database.DatabaseServer.BuildHintsString(hints);

			return updateQuery;
		}

		/// <summary>
		/// Добавляет к оператору UPDATE параметр WITH (NOLOCK)
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
		public static T UpdateWithNoLock<T>(this T updateQuery) where T : UpdateQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfUpdateQueryIsNull(updateQuery);

			if (updateQuery.Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				// Assigns the NOLOCK string directly. It does not check EnabledHintNoLock, unlike
				// the SELECT path.
				updateQuery.Hints = SqlDatabaseGateway.HintNoLock;
			}
			return updateQuery;
		}

		/// <summary>
		/// Добавляет к оператору UPDATE параметр WITH (ROWLOCK)
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
		public static T UpdateWithRowLock<T>(this T updateQuery) where T : UpdateQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfUpdateQueryIsNull(updateQuery);

			if (updateQuery.Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				updateQuery.UpdateWithHints(SqlConsts.Hints.RowLock);
			}
			return updateQuery;
		}

		/// <summary>
		/// Добавляет к оператору UPDATE параметр WITH (HOLDLOCK)
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
		public static T UpdateWithHoldLock<T>(this T updateQuery) where T : UpdateQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfUpdateQueryIsNull(updateQuery);

			if (updateQuery.Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				updateQuery.UpdateWithHints(SqlConsts.Hints.HoldLock);
			}
			return updateQuery;
		}

		/// <summary>
		/// Добавляет к оператору UPDATE параметры WITH (ROWLOCK, HOLDLOCK)
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
		public static T UpdateWithRowHoldLock<T>(this T updateQuery) where T : UpdateQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfUpdateQueryIsNull(updateQuery);

			if (updateQuery.Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				// Both hints go in one call because separate calls would overwrite each other.
				updateQuery.UpdateWithHints(SqlConsts.Hints.RowLock, SqlConsts.Hints.HoldLock);
			}
			return updateQuery;
		}

		/// <summary>
		/// Очищает хинты к оператору UPDATE
		/// </summary>
		public static T UpdateClearHints<T>(this T updateQuery) where T : UpdateQueryBuilder
		{
			return updateQuery.UpdateWithHints();
		}

		/// <summary>
		/// Добавляет к оператору JOIN параметры запроса
		/// </summary>
		public static T JoinWithHints<T, TEnum>(this T join, params TEnum[] hints) where T : Join where TEnum : System.Enum
		{
			FluentApiArgsValidator.ThrowsIfJoinIsNull(join);

			// The server type comes from the join's On condition, not from a query database.
			join.Hints = join.On.DatabaseServerType.BuildHintsString(hints);

			return join;
		}

		/// <summary>
		/// Добавляет к оператору JOIN параметры запроса
		/// </summary>
		public static T JoinWithHints<T>(this T join, params string[] hints) where T : Join
		{
			FluentApiArgsValidator.ThrowsIfJoinIsNull(join);

			join.Hints = join.On.DatabaseServerType.BuildHintsString(hints);

			return join;
		}

		/// <summary>
		/// Добавляет к оператору JOIN параметр WITH (NOLOCK)
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
		public static T JoinWithNoLock<T>(this T join) where T : Join
		{
			FluentApiArgsValidator.ThrowsIfJoinIsNull(join);

			if (join.On.DatabaseServerType == DatabaseServerType.SqlServer)
			{
				// Set directly without checking EnabledHintNoLock, and it replaces any existing
				// join hints.
				join.Hints = SqlDatabaseGateway.HintNoLock;
			}
			return join;
		}

		/// <summary>
		/// Очищает хинты к оператору JOIN
		/// </summary>
		public static T JoinClearHints<T>(this T join) where T : Join
		{
			return join.JoinWithHints();
		}

		/// <summary>
		/// Добавляет к оператору SELECT параметр SELECT DISTINCT [Table].[Column...]
		/// </summary>
		public static T Distinct<T>(this T select, bool isDistinct = true) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

			// When the builder does not support DISTINCT, the call is silently ignored and the
			// flag keeps its previous value.
			if (select.SupportsDistinct)
			{
				select.Distinct = isDistinct;
			}

			return select;
		}

		/// <summary>
		/// SELECT TOP 1 [Table].[Column...] FROM [Table]
		/// </summary>
		public static T First<T>(this T select) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

			select.Top = 1;
			return select;
		}

		/// <summary>
		/// SELECT TOP fetchRows... FROM [Table]
		/// </summary>
		public static T Take<T>(this T select, int fetchRows) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

			// fetchRows is stored as given, with no range check here.
			select.Top = fetchRows;
			return select;
		}

		/// <summary>
		/// Пропускает первые N строк (PERSISTED DATABASE)
		/// Применимо только для корневого уровня запроса. Не применимо к UNION и вложенным запросам.
		/// SELECT [Table].[Field1]
		///   , [Table].[Field2]
		///FROM [Table]
		///WHERE 1 = 1
		///ORDER BY [Table].[Field1] ASC
		///OFFSET 10 
		///FETCH NEXT 10 ROWS ONLY;
		/// </summary>
		public static T Skip<T>(this T select, int skipRows) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

			// skipRows is stored unchecked. The summary above limits this to the root query, with
			// no UNION and no subqueries.
			select.Offset = skipRows;

			return select;
		}

		/// <summary>
		/// Назначает название.
		/// Если в имени присутствует "%%AutoAlias%%", при выполнении запроса будет сгенерирован уникальный алиас.
		/// </summary>
		public static T SetQueryName<T>(this T query, string queryName) where T : Query
		{
			FluentApiArgsValidator.ThrowsIfQueryIsNull(query);

			// Every occurrence of the marker is replaced with one alias, generated once, at the
			// time this call runs. A null or empty name is stored as it is.
			if (!string.IsNullOrEmpty(queryName) && queryName.Contains("%%AutoAlias%%"))
			{
				query.QueryName = queryName.Replace("%%AutoAlias%%", UniqueNaming.GenerateGlobalUniqueAlias());
			}
			else
			{
				query.QueryName = queryName;
			}

			return query;
		}

		/// <summary>
		/// Назначает алиас для таблицы.
		/// Если в алиасе присутствует "%%AutoAlias%%", при выполнении запроса будет сгенерирован уникальный алиас.
		/// </summary>
		public static T SetTableAlias<T>(this T query, string tableAlias) where T : ChangingDataQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfQueryIsNull(query);

			if (!string.IsNullOrEmpty(tableAlias) && tableAlias.Contains("%%AutoAlias%%"))
			{
				// Same marker rule as SetQueryName. The resulting name is wrapped by query.Field
				// before it is stored.
				query.TableAlias = query.Field(tableAlias.Replace("%%AutoAlias%%", UniqueNaming.GenerateGlobalUniqueAlias()));
			}
			else
			{
				query.TableAlias = query.Field(tableAlias);
			}

			return query;
		}

		public static T WhereLogicalOperator<T>(this T query, LogicalOperatorType logicalOperatorType) where T : QueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfQueryIsNull(query);

			query.Where.LogicalOperator = logicalOperatorType;

			return query;
		}

		public static T GenerateUniqueTableAlias<T>(this T query) where T : ChangingDataQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfQueryIsNull(query);

			// Generates a new global alias on every call, replacing any alias set earlier.
			query.TableAlias = query.Field(UniqueNaming.GenerateGlobalUniqueAlias());

			return query;
		}

		public static T UnionAll<T>(this T query, bool unionAll) where T : SelectQueryBuilder
		{
			FluentApiArgsValidator.ThrowsIfQueryIsNull(query);

			query.All = unionAll;

			return query;
		}
	}
}
