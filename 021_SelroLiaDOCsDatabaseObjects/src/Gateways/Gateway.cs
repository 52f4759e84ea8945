/*
 * Abstract base for data-access gateways. It holds the client session and database, and exposes
 * the session's user and view ids. It offers helpers that check whether a row exists by id/guid
 * key, resolve a record id from a guid, write binary field values, and collect all descendants of
 * tree records with one recursive query per id segment. The first constructor copies the session's
 * certificates onto the database. The second shares the parent gateway's database, session and
 * both providers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.DateTimeProviders;
using SelroLia.DOCs.DatabaseObjects.Gateways.EnvironmentProviders.EventGuidProvider;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public abstract class Gateway : DatabaseEntityNameCreator, IEncryption
	{
		#region Providers

		/// <summary>
		/// Settable, so another time or event-guid source can be plugged in; gateways built from a
		/// parent take the parent's instances.
		/// </summary>
		public IDateTimeProvider ObjectActionDateTimeProvider { get; set; } = new DefaultDateTimeProvider();
		public IEventGuidProvider EventGuidProvider { get; set; } = new DefaultEventGuidProvider();

		#endregion

		protected Gateway(DatabaseGateway database, ClientSessionData session)
			: base(database)
		{
			Session = session;
			if (session?.Certificates != null)
			{
				database.Certificates.Certificates = session.Certificates;

				// Common certificates are cleared only when the assignment left a non-null
				// certificate set on the database.
				if (database.Certificates.Certificates != null)
					DatabaseGatewayCertificates.ClearCommonCertificates();
			}
		}

		protected Gateway(Gateway parentGateway)
			: this(parentGateway.Database, parentGateway.Session)
		{
			ObjectActionDateTimeProvider = parentGateway.ObjectActionDateTimeProvider;
			EventGuidProvider            = parentGateway.EventGuidProvider;
		}

		/// <summary>
		/// Without a session both ids fall back to 0.
		/// </summary>
		public int ClientViewId => Session?.ClientViewId ?? 0;

		public int UserId => Session?.UserId ?? 0;

		public ClientSessionData Session { get; protected set; }

		protected static Logger GatewayLogger => NLogHelper.Log;

		public bool ExistsTableRow<TEnum1, TEnum2, TEnum3>(int intKey, TEnum1 tableName, TEnum2 idFieldName, TEnum3 guidFieldName)
			where TEnum1 : Enum
			where TEnum2 : Enum
			where TEnum3 : Enum
		{
			// The int id is wrapped with Guid.Empty, so the match rests on the id; the id written
			// back on success lands in this temporary key and is not seen by the caller.
			return ExistsTableRow(new GuidKey(intKey, Guid.Empty), tableName, idFieldName, guidFieldName);
		}

		public bool ExistsTableRow<TEnum1, TEnum2, TEnum3>(GuidKey key, TEnum1 tableName, TEnum2 idFieldName, TEnum3 guidFieldName)
			where TEnum1 : Enum
			where TEnum2 : Enum
			where TEnum3 : Enum
		{
			// A null or empty key returns false without querying the database.
			if (key is null || key.IsEmpty)
				return false;
			
			var id = SelectQueryBuilder.Create(tableName, Database)
				.AddField(idFieldName)
				.AddKeyTerm(key, idFieldName, guidFieldName)
				.ExecuteInt();

			// On a hit the found id is written back into the caller's key, so a key known only by
			// guid gets its Id filled in.
			if (id > 0)
			{
				key.Id = id;
				return true;
			}

			return false;
		}

		public static void SetBinaryFieldValue<TEnum>(FieldValuesQueryBuilder query, TEnum fieldName, byte[] value)
			where TEnum : Enum
		{
			// Null and empty differ: null leaves the field out of the update, while an empty array
			// is stored as null, clearing the field.
			if (value is null)
				return; // Not change prop

			if (value.Length == 0)
				value = null;

			query.SetFieldValue(fieldName, query.Escape(value));
		}

		public int GetRecordId<TEnum1, TEnum2, TEnum3>(TEnum1 table, TEnum2 idField, TEnum3 guidField, Guid guid)
			where TEnum1 : Enum
			where TEnum2 : Enum
			where TEnum3 : Enum
		{
			var query = SelectQueryBuilder.Create(table, Database)
				.AddField(idField);
			// Top 1 means only the first matching record's id is returned when several share the
			// guid.
			query.WithTerm(guidField, OperationType.Equal, query.Escape(guid));
			query.CommandTimeout = 300;
			query.Top            = 1;
			return query.ExecuteInt();
		}

		#region Children

		/// <summary>
		/// Retrieves all child references recursively
		/// </summary>
		/// <param name="group">Parameter group which is parent of references in requested tree</param>
		/// <param name="objectIds">Identifiers of references from which tree is built</param>
		/// <param name="deletedLoadSettings">The flag identifying whether or not to return a root reference information deleted from a data table.</param>
		/// <returns>List of real identifiers of found nodes</returns>
		internal HashSet<int> GetRecursionChildObjectIds(ParameterGroup group, IEnumerable<int> objectIds, DeletedLoadSettings deletedLoadSettings)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

			var hierarchyType = group.HierarchyType;

			// Only simple hierarchies are supported; any other type throws with the type's name as
			// message.
			if (hierarchyType != ParameterGroupHierarchyType.Simple)
				throw new InvalidOperationException(hierarchyType.EnumToString());

			var treeTableName = Field("Tree");

			var supportsDesktop = group.SupportsDesktop;

			// The group is validated before this check, so a null group throws even when no ids
			// are given.
			if (objectIds.IsNullOrEmpty())
				return new HashSet<int>();

			var resultIds = new HashSet<int>();

			// Ids are split to stay within the database's IN-list limit; e.g. 2500 ids with a
			// limit of 1000 give three queries, merged into one set.
			foreach (var idSegment in objectIds.SplitBySegments(Database.Features.MaxInListItemsCount))
			{
				var queryBuilder = SelectQueryBuilder.Create(treeTableName, Database)
					.AddField(SystemFields.Id)
					.AddOrder(SystemFields.Id);
				queryBuilder.EncryptionSupported = EncryptionSupported;

				// With it we're using WITH operator to reduce query time
				CTEQueryBuilder fetchChildItemsQuery = new CTEQueryBuilder(treeTableName, queryBuilder)
					.AddField(SystemFields.Id);

				var recursiveUnionTerms = fetchChildItemsQuery.RecursiveUnion;
				queryBuilder.AddRecursiveQuery(fetchChildItemsQuery);

				// The anchor picks rows owned by the given ids, so the roots themselves are not in
				// the result, only their descendants.
				var unionAnchor = recursiveUnionTerms.AddSelect(group, "Anchor")
					.SetQueryName("16A7BF16-F084-4676-95FD-A73922B5FD8D")
					.AddField("Anchor", SystemFields.Id)
					.WithOneOfTerm(SystemFields.OwnerObjectId, idSegment);

				var unionRecursive = recursiveUnionTerms.AddSelect(group, "Recursive")
					.SetQueryName("16A7BF16-F084-4676-95FD-A73922B5FD8D")
					.AddField("Recursive", SystemFields.Id);

				// Each recursion step adds rows whose owner id is already in the tree table,
				// descending one level at a time.
				unionRecursive.AddTemporaryTableJoin(treeTableName, treeTableName, JoinType.Inner)
					.On.AddTermEquals(treeTableName, SystemFields.Id, "Recursive", SystemFields.OwnerObjectId);

				// The same deleted-row and desktop filters go on both union parts, so filtered
				// rows and their subtrees are not reached.
				QueryTermsManager.AddAdditionalTerms(this, group, null, queryBuilder, unionAnchor.Where, supportsDesktop, AccessRightsMode.None, deletedLoadSettings, null);
				QueryTermsManager.AddAdditionalTerms(this, group, null, queryBuilder, unionRecursive.Where, supportsDesktop, AccessRightsMode.None, deletedLoadSettings, null);

				resultIds.AddRange(queryBuilder.Get<List<int>>());
			}

			return resultIds;
		}

		#endregion

		#region IEncryption

		/// <summary>
		/// The base gateway reports no encryption and ignores assignments; subclasses override it,
		/// and the value is passed to the tree query builder.
		/// </summary>
		public virtual bool EncryptionSupported
		{
			get => false;
			set { }
		}

		#endregion
	}
}
