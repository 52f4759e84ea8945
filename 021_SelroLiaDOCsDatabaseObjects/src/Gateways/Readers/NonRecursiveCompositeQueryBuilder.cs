/*
 * Wraps a main SELECT in a multi-statement anonymous block for SQL Server and PostgreSQL. The
 * constructor registers the main query as a block statement. When the main query returns rows, its
 * output is redirected into the results temp table from Names. It can then queue closing
 * statements that read that table and drop it. A platform initializer adjusts the builder last.
 * ReplaceMainQuery later swaps the main query in the statement list and keeps MainQuery and
 * ParentQuery in step. Instances come only from Create, which insists on an initializer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	[SuppressMessage("ReSharper", "CheckNamespace")]
	internal sealed partial class NonRecursiveCompositeQueryBuilder : AnonymousBlockQueryBuilder
	{
		/// <summary>
		/// Temp table names owned by this builder; ResultsTempTable is shared by the constructor's
		/// closing statements and by ReplaceMainQuery.
		/// </summary>
		public TemporaryQueryBlockNamesSet Names { get; }

		public CTEQueryBuilder DigitalStructureCte { get; set; }

		public SelectQueryBuilder DigitalStructureQuery { get; set; }

		/// <summary>
		/// Delegates to MainQuery, so after ReplaceMainQuery the answer follows the new main query.
		/// </summary>
		public override bool ReturnRecordset => MainQuery.ReturnRecordset;

		public SelectQueryBuilder ResultsQuery { get; set; }

		private NonRecursiveCompositeQueryBuilder(SelectQueryBuilder mainQuery, bool addFinallySelectFromMainQuery, TermBlock mainQueryTermBlock = null, string separator = null, BaseNonRecursiveQueryInitializer compositeQueryInitializer = null)
			: base(mainQuery.Database, true, separator, mainQuery, mainQueryTermBlock)
		{
			ArgumentsValidator.ThrowIfQueryIsNull(mainQuery, nameof(mainQuery));

			DatabaseGateway database = mainQuery.Database;

			this.Names = new TemporaryQueryBlockNamesSet(this, false);

			this.CreateContext();


			this.AddBlockQuery(this.MainQuery);

			if (this.ReturnRecordset)
			{
				// The main query now writes its rows into the results temp table instead of
				// returning them directly.
				this.MainQuery.IntoTable(this.Names.ResultsTempTable, true, false, false);

				// When false, nothing here reads or drops the results table; the initializer or
				// the caller has to handle it.
				if (addFinallySelectFromMainQuery)
				{
					this.ResultsQuery = SelectQueryBuilder.Create(this.Names.ResultsTempTable, this.Database);
					// Must come before ResultsQuery is queued, so the optional SQL Server index
					// statement is placed ahead of the final select.
					this.BeforeAddFinallySelectFromMainQuery(mainQuery, this.ResultsQuery);
					this.AddCloseBlockQuery(this.ResultsQuery);

					var dropTempTableQuery = new DropTableQueryBuilder(this.Names.ResultsTempTable, database);
					// Queued after the final select, so the table still exists while its rows are
					// read.
					this.AddCloseBlockQuery(dropTempTableQuery, false);
				}
			}

			// Runs after the standard statements are queued, so the initializer can see Names and
			// ResultsQuery.
			if (compositeQueryInitializer != null)
				compositeQueryInitializer.Apply(this);

			// The chained assignment disables parameter adding on both the main query and this
			// block.
			if (this.DatabaseServer == DatabaseServerType.PostgreSql)
				this.DisabledToAddParameters = mainQuery.DisabledToAddParameters = true;
		}

		/// <summary>
		/// Parameter order differs from the constructor (separator before term block); the call
		/// below maps them correctly. The constructor tolerates a null initializer, but this method
		/// rejects it.
		/// </summary>
		public static NonRecursiveCompositeQueryBuilder Create(SelectQueryBuilder mainQuery, bool addFinallySelectFromMainQuery, string separator = null, TermBlock mainQueryTermBlock = null, BaseNonRecursiveQueryInitializer queryInitializer = null)
		{
			if (queryInitializer == null)
				throw new ArgumentNullException(nameof(queryInitializer));

			ArgumentsValidator.ThrowIfQueryIsNull(mainQuery);

			var platform = mainQuery.Database.DatabaseServer;

			if (platform == DatabaseServerType.SqlServer || platform == DatabaseServerType.PostgreSql)
				return new NonRecursiveCompositeQueryBuilder(mainQuery, addFinallySelectFromMainQuery, mainQueryTermBlock, separator, compositeQueryInitializer: queryInitializer);

			throw new PlatformNotSupportedException(platform.EnumToString());
		}

		/// <summary>
		/// For a swap in place, the new query is inserted at the old index, which pushes the old
		/// one forward. Remove then deletes the old query, so the new one takes its slot. For
		/// moveToEndOfQuery, the new query and a drop are appended. Remove and RemoveAt then delete
		/// the old query and also the statement that had followed it. For example, [A, M, X] with M
		/// at index 1 becomes [A, X] and then [A].
		/// </summary>
		public void ReplaceMainQuery(SelectQueryBuilder newMainQuery, bool moveToEndOfQuery)
		{
			ArgumentsValidator.ThrowIfQueryIsNull(newMainQuery, nameof(newMainQuery));

			// Passing the current instance is rejected, because Remove(MainQuery) would then
			// delete the newly placed query.
			if (ReferenceEquals(this.MainQuery, newMainQuery))
				throw new InvalidOperationException($"{nameof(ReferenceEquals)}({nameof(this.MainQuery)}, {nameof(newMainQuery)})");

			int indexOfOldMainQuery = this.BlockQueries.IndexOf(this.MainQuery);

			try
			{
				if (moveToEndOfQuery)
				{
					this.AddCloseBlockQuery(newMainQuery);
					this.AddCloseBlockQuery(new DropTableQueryBuilder(this.Names.ResultsTempTable, newMainQuery.Database), false);
				}
				else
				{
					this.BlockQueries.Insert(indexOfOldMainQuery, newMainQuery);
				}
			}
			finally
			{
				this.BlockQueries.Remove(this.MainQuery);

				if (moveToEndOfQuery)
					this.BlockQueries.RemoveAt(indexOfOldMainQuery);

				newMainQuery.ParentQuery = this;
				this.MainQuery = newMainQuery;
			}
		}

		/// <summary>
		/// Only SQL Server gets the index. The statement is wrapped in a delegate, so OrderFields
		/// and Distinct are read when the delegate is invoked, not at this point.
		/// </summary>
		private void BeforeAddFinallySelectFromMainQuery(SelectQueryBuilder mainQuery, SelectQueryBuilder finallySelectFromMainQuery)
		{
			if (this.DatabaseServer != DatabaseServerType.SqlServer)
				return;

			var createTempResultClusteredIndexQuery = new DelegateQuery(this.Database, () =>
			{
				// An index is built only for an ordered DISTINCT main query. Otherwise the
				// statement becomes an empty raw query.
				if (mainQuery.OrderCount == 0 || !mainQuery.Distinct)
					return new RawQuery(this.Database, string.Empty, false);

				var platform = this.Database.DatabaseServer;
				CreateIndexQueryBuilder resultClusteredindex = CreateIndexQueryBuilder.Create(UniqueNaming.GenerateGlobalUniqueAlias(), this.Names.ResultsTempTable, mainQuery.Database);
				resultClusteredindex.Clustered = true;

				// Each order field may add an index column and also an ORDER BY entry on the final
				// select, as a side effect.
				mainQuery.OrderFields.ForEach(orderField => TryAddOrderByField(finallySelectFromMainQuery, orderField, platform, resultClusteredindex));

				// If no order field qualified, an empty statement is produced instead of an index
				// with no columns.
				return resultClusteredindex.FieldsCount > 0 ? resultClusteredindex : (Query)new RawQuery(this.Database, string.Empty, false);
			});

			this.AddCloseBlockQuery(createTempResultClusteredIndexQuery);
		}

		/// <summary>
		/// The name comes from the QueryField's explicit alias, else from its name, else from
		/// orderField.Name. The full-name test below still checks orderField.Name, so only fields
		/// passing it contribute.
		/// </summary>
		private static void TryAddOrderByField(SelectQueryBuilder finalSelect, OrderByField orderField, DatabaseServerType platform, CreateIndexQueryBuilder resultClusteredindex)
		{
			bool aliasExplicitlySpecified = false;
			string fieldName = orderField.Name;

			if (orderField.QueryField != null)
			{
				string queryFieldAlias = orderField.QueryField.Alias;

				aliasExplicitlySpecified = ! string.IsNullOrEmpty(queryFieldAlias);

				fieldName = aliasExplicitlySpecified ? queryFieldAlias : orderField.QueryField.Name;
			}

			bool canBeIndexed = CanBeIndexed(orderField, platform);

			if (CommonSqlExtensions.IsFullFieldName(platform, orderField.Name))
			{
				// An explicit alias is used as it stands. Otherwise the alias is extracted from
				// the resolved name.
				string fieldAlias = aliasExplicitlySpecified ? fieldName : fieldName.ExtractFieldAlias();

				// Index columns are always ASC, whatever the order direction. Explicit values,
				// checked after removing parentheses, are not indexed.
				if (canBeIndexed && ! CommonSqlExtensions.IsExplicitFieldValue(platform, fieldAlias.RemoveParentheses()))
					resultClusteredindex.AddField(fieldAlias, "ASC");

				// Stored procedure calls are skipped. ContainsOrderByField keeps the final select
				// free of duplicate ORDER BY entries.
				if (! orderField.Name.IsStoredProcedureCall() && ! finalSelect.ContainsOrderByField(fieldAlias, false))
					// ReSharper disable once ArgumentsStyleNamedExpression
					finalSelect.AddOrder(fieldAlias, null);
			}
		}

		/// <summary>
		/// A field read from a parameter is an index column only when the parameter allows it (no
		/// long text, binary or encrypted values); system columns and expressions always are.
		/// </summary>
		private static bool CanBeIndexed(OrderByField orderField, DatabaseServerType platform)
		{
			return orderField.ParameterInfo == null || orderField.ParameterInfo.CanBeIndexed;
		}
	}
}
