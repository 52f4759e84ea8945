/*
 * Reads the stored state of reference objects that are about to get a new version and writes it
 * into their TempDataObject holders. One overload handles a single object; the other handles a
 * dictionary keyed by object id, split into chunks on Oracle. BuildObjectVersionQuery emits
 * columns in a fixed order, and the private ReadObjectVersionData overloads consume them by
 * position in that same order, so the two must change together. A differing master server id only
 * raises a flag during reading, and the access check runs after the reader is closed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	/// <summary>
	/// Считывает из бд данные, необходимые для создания версии
	/// </summary>
	internal static class ObjectVersionReader
	{
		/// <summary>
		/// Читает данные, необходимые для создания версии
		/// </summary>
		/// <param name="gateway">Шлюз ссылочных данных</param>
		/// <param name="data">Данные исходного объекта</param>
		public static void ReadObjectVersionData(ReferenceGateway gateway, TempDataObject data)
		{
			// The query takes an id list, so the single id is wrapped in a one-element array.
			var objectIds = new int[] { data.DataObject.Key.Id };

			// These three flags must be computed from the same group properties the query builder
			// uses, or the reader's column positions drift from the selected columns.
			var isSimpleHierarchy = gateway.Group.HierarchyType == ParameterGroupHierarchyType.Simple;
			var checkAccess = gateway.Group.IsAccessEnabled();
			var supportsClasses = gateway.Group.SupportsClasses;
			var needCheckMasterServerAccess = false;

			// SetTop(1) limits the result to one row, so only the first matching row is read.
			using (var reader = BuildObjectVersionQuery(gateway, supportsClasses, objectIds).SetTop(1).ExecuteReader())
			{
				if (reader.Read())
				{
					// This overload starts reading at column 1, skipping the Id column, because
					// the target object is already known.
					ReadObjectVersionData(reader, data, gateway, isSimpleHierarchy, checkAccess, supportsClasses, ref needCheckMasterServerAccess);
				}
				else
				{
					// A missing row means the object is absent or filtered out by the additional
					// terms, reported as ObjectNotFound with the single id.
					ThrowObjectNotFound(gateway, data.DataObject.Key.Id.ToString());
				}
			}

			if (needCheckMasterServerAccess)
			{
				ObjectAccessManager.ValidateChangeMasterServer(gateway, () => data.DataObject);
			}
		}

		/// <summary>
		/// Читает данные, необходимые для создания версий
		/// </summary>
		/// <param name="gateway">шлюз ссылочных данных</param>
		/// <param name="tempData">Данные исходных объектов</param>
		public static void ReadObjectVersionData(ReferenceGateway gateway, Dictionary<int, TempDataObject> tempData)
		{
			var database = gateway.Database;
			var group = gateway.Group;

			// On Oracle the id list is cut into chunks no larger than its IN-list limit; elsewhere
			// int.MaxValue keeps all ids in one chunk.
			var badChunkSize = database.DatabaseServer == DatabaseServerType.Oracle
				? database.Features.MaxInListItemsCount
				: int.MaxValue;

			// The set tracks ids still lacking a row, while the list gives a stable sequence for
			// chunking.
			var notProcessed = tempData.Keys.ToHashSet();
			var notProcessedList = new List<int>(notProcessed);

			var isSimpleHierarchy = group.HierarchyType == ParameterGroupHierarchyType.Simple;
			var checkAccess = group.IsAccessEnabled();
			var supportsClasses = group.SupportsClasses;
			var needCheckMasterServerAccess = false;

			foreach (var badChunk in notProcessedList.SplitBySegments(badChunkSize))
			{
				using var reader = BuildObjectVersionQuery(gateway, supportsClasses, badChunk).ExecuteReader();

				while (reader.Read())
				{
					if (TryReadObjectVersionData(reader, tempData, gateway, isSimpleHierarchy, checkAccess, supportsClasses, ref needCheckMasterServerAccess, out var objectId))
					{
						// Removing an id that is already gone does nothing, so a repeated row for
						// the same id only overwrites the earlier values.
						notProcessed.Remove(objectId);
					}
				}
			}

			if (notProcessed.Count > 0)
			{
				// Every id that got no row is listed, for example ids 4 and 9 give the text "4,
				// 9".
				ThrowObjectNotFound(gateway, string.Join(", ", notProcessed));
			}

			if (needCheckMasterServerAccess)
			{
				// Only the first object's DataObject is passed to the check, even when several
				// objects raised the flag.
				ObjectAccessManager.ValidateChangeMasterServer(gateway, () => tempData.Values.First().DataObject);
			}
		}

		private static void ThrowObjectNotFound(ReferenceGateway gateway, string id)
		{
			// The message has the form 'Caption':'id', for example 'Docs':'5', and the caption and
			// id are also passed as separate arguments.
			throw Fault.Build(FaultType.ObjectNotFound, '\'' + gateway.Group.Caption + "':'" + id + '\'', new[] { gateway.Group.Caption, id });
		}

		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		private static SelectQueryBuilder BuildObjectVersionQuery(ReferenceGateway gateway, bool supportsClasses, IEnumerable<int> objectIds)
		{
			var group = gateway.Group;

			var groupAlias = gateway.Alias(group);
			// The prefixed alias keeps the correlated subquery's table reference apart from the
			// outer one.
			var groupIncrementedAlias = "v_" + groupAlias;

			var query = SelectQueryBuilder.Create(group, groupAlias, gateway.Database);
			query.EncryptionSupported = gateway.EncryptionSupported;

			query
				.AddField(groupAlias, SystemFields.Id)
				.AddField(groupAlias, SystemFields.ClientViewId)
				.AddField(groupAlias, SystemFields.Version)
				.AddField(groupAlias, SystemFields.State);

			// ParentObjectId is added only when access checks are enabled, matching the nested
			// checkAccess branch in the reader.
			if (group.HierarchyType == ParameterGroupHierarchyType.Simple)
			{
				query
					.AddField(groupAlias, SystemFields.ParentId)
					.AddFieldIf(group.IsAccessEnabled(), groupAlias, SystemFields.ParentObjectId);
			}

			// NextVersion is selected only without desktop support, and the reader reads that
			// column under the same condition.
			if (!gateway.SupportsDesktop)
			{
				var incrementedGroup = SelectQueryBuilder.Create(group, groupIncrementedAlias, gateway.Database);
				incrementedGroup.EncryptionSupported = gateway.EncryptionSupported;

				// The subquery gives the incremented maximum Version among all rows with the
				// same object id. It is returned as NextVersion.
				var incrementedMax = gateway.SysFunc.IncrementedMax(gateway.Field(groupIncrementedAlias, SystemFields.Version));

				incrementedGroup
					.AddField(incrementedMax)
					.WithTerm(groupIncrementedAlias, SystemFields.Id, OperationType.Equal, groupAlias, SystemFields.Id);

				query
					.AddFieldQuery(incrementedGroup, "NextVersion");
			}

			if (supportsClasses)
			{
				query
					.AddField(groupAlias, SystemFields.ClassId);
			}

			// When the column is absent from the table, a constant 0 is selected in its place so
			// that every later column keeps its position and the reader reads 0.
			if (_columnsCache.CheckColumnExists(gateway.Database, gateway.Group.TableName, SystemFields.BehalfofOid, true))
			{
				query
					.AddField(groupAlias, SystemFields.BehalfofOid)
					.AddField(groupAlias, SystemFields.CredentialId);
			}
			else
			{
				query
					.AddValueField(0, query.Field(groupAlias, SystemFields.BehalfofOid), true)
					.AddValueField(0, query.Field(groupAlias, SystemFields.CredentialId), true);
			}

			// The same constant-0 substitution keeps MasterServerId at a fixed position for tables
			// without that column.
			if (_columnsCache.CheckColumnExists(gateway.Database, gateway.Group.TableName, SystemFields.MasterServerId, true))
			{
				query
					.AddField(groupAlias, SystemFields.MasterServerId);
			}
			else
			{
				query
					.AddValueField(0, query.Field(groupAlias, SystemFields.MasterServerId), true);
			}

			if (group.SupportsObjectsInstances)
			{
				query
					.AddField(groupAlias, SystemFields.IsStandaloneProduct);
			}

			query
				.WithOneOfTerm(groupAlias, SystemFields.Id, objectIds);

			// Extra filters from the gateway can exclude rows, which the callers then treat as
			// objects not found.
			gateway.AddAdditionalTerms(group, null, query, query.Where, gateway.SupportsDesktop);

			return query;
		}

		#region Чтение данных

		private static void ReadObjectVersionData(DbDataReader reader, TempDataObject data, ReferenceGateway gateway, bool isSimpleHierarchy, bool checkAccess, bool supportsClasses, ref bool needCheckMasterServerAccess)
		{
			// Index 1 skips the Id column, which this overload does not need.
			var i = 1;
			ReadObjectVersionData(reader, data, ref i, gateway, isSimpleHierarchy, checkAccess, supportsClasses, ref needCheckMasterServerAccess);
		}

		private static bool TryReadObjectVersionData(DbDataReader reader, Dictionary<int, TempDataObject> tempData, ReferenceGateway gateway, bool isSimpleHierarchy, bool checkAccess, bool supportsClasses, ref bool needCheckMasterServerAccess, out int objectId)
		{
			var i = 0;

			objectId = reader.GetInt32(i++);
			// A row whose id is not in the dictionary is skipped and reported as not processed.
			if (!tempData.TryGetValue(objectId, out var data))
			{
				return false;
			}

			ReadObjectVersionData(reader, data, ref i, gateway, isSimpleHierarchy, checkAccess, supportsClasses, ref needCheckMasterServerAccess);

			return true;
		}

		private static void ReadObjectVersionData(DbDataReader reader, TempDataObject data, ref int i, ReferenceGateway gateway, bool isSimpleHierarchy, bool checkAccess, bool supportsClasses, ref bool needCheckMasterServerAccess)
		{
			data.ClientViewId = reader.GetInt32(i++);
			data.Version = reader.GetInt32(i++);
			// The stored state goes into ObjectState, while the Unactual test below looks at the
			// state of the DataObject itself.
			data.ObjectState = (ReferenceDataObject.States)reader.GetInt32(i++);

			if (isSimpleHierarchy)
			{
				data.OldParentId = reader.GetInt32(i++);
				if (checkAccess)
				{
					data.AccessObjectId = reader.GetInt32(i++);
				}
			}

			if (!gateway.SupportsDesktop)
			{
				var nextVersion = reader.GetInt32(i++);
				// Unless the incoming object is marked Unactual, the version just read is replaced
				// by the incremented maximum, for example stored maximum 3 gives the new version
				// from IncrementedMax, and the object is flagged as the actual version.
				if (!data.DataObject.State.HasFlag(ReferenceDataObject.States.Unactual))
				{
					data.Version = nextVersion;
					data.DataObject.IsActualVersion = true;
				}
			}

			if (supportsClasses)
			{
				data.OldClassId = reader.GetInt32(i++);
			}

			data.DataObject.OnBehalfOf = reader.GetInt32(i++);
			data.DataObject.CredentialId = reader.GetInt32(i++);

			// Reading this column is unconditional because the query always supplies either the
			// real column or a constant 0.
			var masterServerId = reader.GetInt32(i++);
			if (data.DataObject.MasterServerId != masterServerId)
			{
				// The flag only turns on here and is never reset, so in a batch one differing
				// object is enough to trigger the later validation.
				needCheckMasterServerAccess = true;
			}

			if (gateway.Group.SupportsObjectsInstances)
			{
				// Any positive stored value counts as a standalone product.
				data.OldIsStandaloneProductValue = reader.GetInt32(i++) > 0;
			}
		}
		#endregion Чтение данных
	}
}
