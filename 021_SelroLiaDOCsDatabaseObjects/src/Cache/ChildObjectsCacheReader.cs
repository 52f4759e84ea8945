/*
 * Answers, for a batch of object ids in a hierarchical parameter group, whether each object has
 * children, and returns the answers as a two-column table. GetObjectsHasChildren validates its
 * input, loads the group and builds the has-children query through ReferenceChildObjectsInfo. It
 * then calls ReadChildObjectsInfoCache, which sets the query's connection and hands it to
 * ReadObjects. ReadObjects takes the shared per-view, per-group cache from ChildObjectsCache,
 * creating and fully loading it when absent, or rereads only requested and stale ids.
 * BuildChildObjectsInfoTable then reads each answer back from that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Tables;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.Model.Structure;
using ParameterGroupHierarchyType = SelroLia.DOCs.Data.ParameterGroupHierarchyType;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class ChildObjectsCacheReader
	{
		/// <summary>
		/// Format for the result table name; the group id fills the placeholder, so group 12 gives
		/// "HasChildrenInfoTable_12".
		/// </summary>
		private const string _aliasHasChildrenInfoTable = "HasChildrenInfoTable_{0}";

		/// <summary>
		/// Проверяет наличие дочерних объектов.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="sessionData">Настройки окружения клиента.</param>
		/// <param name="loadSettings">Настройки загрузки объектов.</param>
		/// <param name="groupId">Идентификатор группы параметров-ссылок.</param>
		/// <param name="objectIds">Идентификаторы объектов, для которых необходимо проверить наличие дочерних объектов.</param>
		/// <returns>Возвращает информацию о наличии дочерних объектов.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="database"/> равен <see langword="null"/>.
		/// <para>-или-</para>
		/// <paramref name="sessionData"/> равен <see langword="null"/>.
		/// <para>-или-</para>
		/// <paramref name="loadSettings"/> равен <see langword="null"/>.
		/// <para>-или-</para>
		/// <paramref name="objectIds"/> равен <see langword="null"/>.</exception>
		/// <exception cref="System.ArgumentException">
		/// <paramref name="objectIds"/> не содержит элементов.
		/// <para>-или-</para>
		/// <paramref name="groupId"/> равен 0.</exception>
		public static DynamicDataTable GetObjectsHasChildren(DatabaseGateway database, ClientSessionData sessionData, ObjectLoadSettings loadSettings, int groupId, List<int> objectIds)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);
			ArgumentsValidator.ThrowIfClientSessionDataIsNull(sessionData, null);
			ArgumentsValidator.ThrowIfLoadSettingsIsNull(loadSettings, null);
			ArgumentsValidator.ThrowIfGroupIdIsZero(groupId, null);
			ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(objectIds, nameof(objectIds));

			// Создание шлюза для параметров-ссылок
			ParameterGroupsGateway referencesGateway = new ParameterGroupsGateway(database, sessionData);

			// Загрузка свойств группы параметров-ссылок по идентификатору
			ParameterGroup parameterGroup = referencesGateway.GetParameterGroup(groupId, false, false, true);

			// A group that is found but has no hierarchy cannot have children, so it is rejected;
			// when the group is not found, the call goes on and the null group is passed to
			// BuildHasChildrenSelect.
			if (parameterGroup != null && parameterGroup.HierarchyType == ParameterGroupHierarchyType.None)
			{
				throw new InvalidOperationException("parameterGroup.HierarchyType == ParameterGroupHierarchyType.None");
			}

			using (ReferenceChildObjectsInfo childObjectsInfo = new ReferenceChildObjectsInfo(database, referencesGateway, sessionData.ClientViewId, groupId, true,
				Timeouts.DefaultTimeout, loadSettings))
			{
				// The query must be built before reading, since ReadChildObjectsInfoCache clones
				// childObjectsInfo.HasChildrenSelect and throws if the result is not a
				// SelectQueryBuilder.
				childObjectsInfo.BuildHasChildrenSelect(parameterGroup);

				// The ids are passed on, and because objectIds is never empty here, an existing
				// cache rereads them before the answers are taken.
				ClientReferenceChildsCache referenceCache = ReadChildObjectsInfoCache(childObjectsInfo, false, objectIds);

				// Only a temporary cache is disposed, after the table is built and even if
				// building throws; a cache of any other type stays alive for later calls.
				try
				{
					return BuildChildObjectsInfoTable(groupId, referenceCache, objectIds);
				}
				finally
				{
					(referenceCache as TempClientReferenceChildsCache)?.Dispose();
				}
			}
		}

		/// <summary>Чтение информации о дочерних объектах в таблицу кэша.</summary>
		/// <param name="childObjectsInfo">Информация о дочерних объектах справочника.</param>
		/// <param name="useNewConnection">
		///   <see langword="true"/> - если необходимо использовать для чтения данных новое подключение.
		/// </param>
		/// <param name="objectIDs">
		///   Идентификаторы объектов, информацию о которых необходимо дочитать в существующий кэш.
		/// </param>
		internal static ClientReferenceChildsCache ReadChildObjectsInfoCache(ReferenceChildObjectsInfo childObjectsInfo, bool useNewConnection, List<int> objectIDs = null)
		{
			if (childObjectsInfo == null)
			{
				throw new ArgumentNullException(nameof(childObjectsInfo));
			}

			// The connection assigned below is set on this clone rather than on
			// childObjectsInfo.HasChildrenSelect; a null or non-SelectQueryBuilder clone throws.
			SelectQueryBuilder select = (
				CloneHelper.Clone(childObjectsInfo.HasChildrenSelect, false)
				as SelectQueryBuilder) ?? throw new InvalidOperationException("HasChildrenSelect");

			// useNewConnection chooses DatabaseClone over the Database connection for this read.
			select.Database = useNewConnection ? childObjectsInfo.DatabaseClone : childObjectsInfo.Database;

			// The group is looked up again through childObjectsInfo's gateway; if that lookup
			// yields null, ReadObjects throws ArgumentNullException.
			return ReadObjects(
				childObjectsInfo.ParameterGroups.GetParameterGroup(childObjectsInfo.GroupId, false, false, true),
				select,
				childObjectsInfo.ClientViewId,
				childObjectsInfo.GroupId,
				childObjectsInfo.MaxLifeTimeSeconds,
				objectIDs);
		}

		#region Вспомогательные методы кеширования.

		/// <summary>Загрузка из базы и кэширование.</summary>
		internal static ClientReferenceChildsCache ReadObjects(
			ParameterGroup parameterGroup,
			SelectQueryBuilder selectHasChild,
			int clientViewId,
			int referenceId,
			int maxLifeTimeSeconds,
			List<int> objectIds = null)
		{
			if (parameterGroup == null)
			{
				throw new ArgumentNullException(nameof(parameterGroup));
			}

			if (selectHasChild == null)
			{
				throw new ArgumentNullException(nameof(selectHasChild));
			}

			// With the shared cache disabled, cache stays null, so every call creates a cache and
			// does a full load.
			var cache =
				ChildObjectsCache.Enabled ?
				ChildObjectsCache.GetReferenceCache(clientViewId, referenceId) :
				null;

			if (cache == null)
			{
				// The class and desktop flags come from context items on the query; a missing item
				// or a non-bool value counts as false.
				var supportsClassesInfo = selectHasChild.GetContextItem("SupportsClasses");
				var supportsDesktopInfo = selectHasChild.GetContextItem("SupportsDesktop");

				bool supportsClasses = supportsClassesInfo is bool classesValue && classesValue;
				bool supportsDesktop = supportsDesktopInfo is bool desktopValue && desktopValue;

				// This overload also receives the lifetime and both flags, used when the cache has
				// to be created.
				cache = ChildObjectsCache.GetReferenceCache(
					clientViewId,
					referenceId,
					maxLifeTimeSeconds,
					supportsClasses,
					supportsDesktop);

				// A new cache gets a full load (null id list), and the reader's own return value
				// is what the caller receives.
				return ChildObjectsCacheDbReader.ReadObjects(
					parameterGroup,
					selectHasChild,
					cache,
					null);
			}
			else if (objectIds?.Count > 0 || (!cache.IsValid || cache.IsAlive == false))
			{
				List<int> itemsNotActual = cache.ItemsNotActual.ToList();
				objectIds = objectIds ?? new List<int>(itemsNotActual.Count);
				// Requested and stale ids are merged, negative ids dropped and duplicates removed
				// by Union; objectIds [5, -2, 3] with stale [3, 7] gives [5, 3, 7], sorted next
				// into [3, 5, 7].
				objectIds = objectIds.Where(x => x >= 0).Union(itemsNotActual.Where(x => x >= 0)).ToList();
				objectIds.Sort((a, b) => a.CompareTo(b));

				// Partial reload into the existing cache; its return value is ignored and the
				// cache itself is returned.
				ChildObjectsCacheDbReader.ReadObjects(
					parameterGroup,
					selectHasChild,
					cache,
					objectIds);
			}

			return cache;
		}

		private static DynamicDataTable CreateChildObjectsInfoTable(int groupId, int capacity)
		{
			// RowCount is preset to capacity, so the table already has one row per requested id
			// before any value is written.
			var tableInfo = new DynamicDataTable(string.Format(_aliasHasChildrenInfoTable, groupId))
			{
				RowCount = capacity,
				Capacity = capacity
			};

			tableInfo.AddInt32Column(RootReadAction.GetSystemFieldName(SystemFields.Id));
			tableInfo.AddByteColumn("HasChildren");

			return tableInfo;
		}

		private static DynamicDataTable BuildChildObjectsInfoTable(int groupId, ClientReferenceChildsCache cache, List<int> objectIds)
		{
			var tableInfo = CreateChildObjectsInfoTable(groupId, objectIds.Count);
			// Columns are found by the same names CreateChildObjectsInfoTable used and cast to
			// their typed forms.
			var idColumn = (Int32DynamicDataColumn)tableInfo.Columns[tableInfo.IndexOf(RootReadAction.GetSystemFieldName(SystemFields.Id))];
			var hasChildrenColumn = (ByteDynamicDataColumn)tableInfo.Columns[tableInfo.IndexOf("HasChildren")];

			int row = 0;
			// Rows follow the order of objectIds, duplicates included; a zero id or one the cache
			// does not know yields ObjectChildInfo.None as a byte.
			foreach (int identifier in objectIds)
			{
				var objectId = identifier;
				byte haschildren = (byte)cache.GetObjectChildInfo(objectId);

				idColumn.SetValue(ref row, objectId);
				hasChildrenColumn.SetValue(ref row, haschildren);

				row++;
			}

			return tableInfo;
		}

		#endregion
	}
}
