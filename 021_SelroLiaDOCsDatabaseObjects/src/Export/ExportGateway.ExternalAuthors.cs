/*
 * Gathers the ids of users that the exported data refers to and writes them as a separate block of
 * external-user objects, then writes each reference group's buffered packet. PrepareObjectsAsync
 * and PrepareLinks run first for every group. They add ids to one shared externalAuthors set and
 * packets to one shared dataCollection list. WriteExternalAuthors must run after all of them,
 * because it takes the users packet out of that list and strips the author ids from it. In a
 * simple hierarchy, ids are ordered by a level computed from a parents map read in one query.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	/// <summary>
	/// Представляет класс, обеспечивающую основные шаги выгрузки данных.
	/// </summary>
	public partial class ExportGateway : Gateway, IExportDataSettings
	{
		private async ValueTask WriteExternalAuthors(TextDataWriter writer, SignatureGateway signatureGateway, Action<ReferenceDataObject> beforeSerialize, List<ReferenceDataPacket> dataCollection,
			HashSet<int> externalAuthors)
		{
			// A missing users group stops the export with ObjectNotFound before anything is
			// written here.
			var usersGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true, true, true, true) ?? throw Fault.Build(FaultType.ObjectNotFound, "Users");
			var usersGroupId = usersGroup.Key.Id;

			// Ищем объекты из группы "Пользователи" среди всех объектов. Нам нужен объект с автором
			var dataIndex = dataCollection.FindIndex(d => d.MasterGroup.Key.Id == usersGroupId);

			// Не удаляем из выгрузки, а только убираем из упакованного пакета выгрузки
			// т.к. трансляция с упаковкой идет в отдельной задаче
			ReferenceDataPacket data = null;
			if (dataIndex >= 0)
			{
				data = dataCollection[dataIndex];
				// The users packet is taken out of dataCollection, so the caller's later loop over
				// that list does not write it again; it is written at the end of this method
				// instead.
				dataCollection.RemoveAt(dataIndex);

				// Users of the external-user class or any class derived from it, found in the
				// users packet, join the author set so they go into the authors block.
				FillExternalAuthors(usersGroupId, externalAuthors, data);
			}

			// Записываем объекты внешних пользователей
			if (externalAuthors.Count > 0)
			{
				// Если нам нужные объекты из мастер группы нет в кэше отправляемых данных, то тогда это внешние обведенные пользователи.
				// Нужно запихнуть в поток выгрузки эти объекты
				var externalUserClass = ClassesCache.GetOrAdd(SystemObjects.ExternalUserClass);
				// sidOnlyParameter is the id of the SIDOnly parameter in Shortened mode and 0 in
				// every other mode.
				var (settings, sidOnlyParameter) = CreateUsersSettings(usersGroup);

				var gateway = new AccessGateway(this);

				// The authors block gets its own linked-objects set, built from the author ids and
				// the users settings, and is written before the remaining users packet.
				var referenceData = new ReferenceLinkedObjects(externalAuthors, settings);
				InitializeLinkedObjectsCore(usersGroup.Key.Id, referenceData, gateway);

				await WriteObjectsAsync(writer, referenceData, signatureGateway, obj => BeforeSerializeExternalAuthor(obj, externalUserClass, sidOnlyParameter));
			}

			// Если пакета с основными данными не было, то выходим
			if (data == null)
				return;

			// Author ids are dropped from the packet's id list; if no id is left, the users packet
			// is not written at all.
			foreach (var externalAuthorId in externalAuthors)
				data.ObjectsIds.Remove(externalAuthorId);

			// Если в пакете осталось 0 записей, то ничего отправлять не нужно
			if (data.ObjectsIds.Count == 0)
				return;

			foreach (var id in externalAuthors)
			{
				data.ReferenceObjects.Remove(id);

				// Удаляем все данные по объекту
				foreach (var packet in data.Packets)
				{
					// Chunks come from consecutive slices of the id list, so the first range that
					// removes the id ends the search, whether or not a matching object was found
					// in its Objects.
					if (packet.Range.Remove(id))
					{
						// Удаляем из всех коллекций объектов, из обычной коллекции
						dataIndex = packet.Objects.FindIndex(obj => obj.Key.Id == id);
						if (dataIndex < 0)
							break;

						packet.Objects.RemoveAt(dataIndex);
						break;
					}
				}
			}

			// Записываем основные объекты
			await WriteObjectsAsync(writer, data, beforeSerialize);
		}

		/// <summary>
		/// Adds to externalAuthors the id of each object in the users packet whose class is the
		/// external-user class or a class derived from it at any depth.
		/// </summary>
		private void FillExternalAuthors(int usersGroupId, HashSet<int> externalAuthors, ReferenceDataPacket data)
		{
			// Далее ищем всех внешних пользователей, которые вошли в состав выгрузки
			// Это будут пользователи, принадлежащие классу Внешний пользователь и всех его
			// подклассов (наследников).
			// Именно их объекты и нужно добавлять в файл выгрузки. Объекты остальных пользователей
			// выгружать не нужно.
			var externalUsersClassId = ClassesCache.GetOrAdd(SystemObjects.ExternalUserClass).Key.Id;

			var classTree = _classesGateway.GetReferenceClasses(usersGroupId, true, false)
				.Classes
				.ToDictionary(c => c.Key.Id);

			var externalUserClassIds = new HashSet<int> { externalUsersClassId };

			var externalClassCount = 0;

			// The scan repeats until a pass moves no class, since the list order can put a
			// grandchild before its parent. Example: class 10 is external, 20 is based on 10, 30
			// on 20, listed as 30, 20: pass one adds 20, pass two adds 30, pass three moves
			// nothing and ends. An empty tree skips the loop.
			while (externalClassCount != classTree.Count)
			{
				externalClassCount = classTree.Count;

				// ToList copies the values because the dictionary shrinks inside the loop; a class
				// moved into the set is removed so it is not tested again.
				foreach (var pair in classTree.Values.ToList())
				{
					if (externalUserClassIds.Contains(pair.BaseClassId))
					{
						externalUserClassIds.Add(pair.Key.Id);
						classTree.Remove(pair.Key.Id);
					}
				}
			}

			// Затем ищем внешних пользователей в основных пакетах объектов
			foreach (var dataPacket in data.Packets)
				foreach (var dataObject in dataPacket.Objects)
					if (externalUserClassIds.Contains(dataObject.ClassId))
						externalAuthors.Add(dataObject.Key.Id);
		}

		/// <summary>
		/// Only Shortened mode fills the parameter list, from three user groups; other modes get
		/// settings with an empty parameter list and sidOnlyParameter 0.
		/// </summary>
		private (ExportDataSettings settings, int sidOnlyParameter) CreateUsersSettings(ParameterGroup usersGroup)
		{
			// Параметры, которые нужно выгружать для пользователей (на клиенте для этих пользователей не нужны подразделения, и другие атрибуты пользователей)
			var parameters = new Dictionary<Guid, int>(_usersParameters.Length + _userParameters.Length + _userPersonalParameters.Length);
			var sidOnlyParameter = 0;
			if (SendAuthors == SendAuthorsMode.Shortened)
			{
				var userParameters = GroupsGateway.GetParameterGroup(SystemObjects.UserParameters, true, true, true, true) ?? throw Fault.Build(FaultType.ObjectNotFound, "UserParameters");
				var userPersonalParameters = GroupsGateway.GetParameterGroup(SystemObjects.UserPersonalParameters, true, true, true, true) ?? throw Fault.Build(FaultType.ObjectNotFound, "UserPersonalParameters");

				FillParameters(usersGroup, _usersParameters, parameters);
				FillParameters(userParameters, _userParameters, parameters);
				FillParameters(userPersonalParameters, _userPersonalParameters, parameters);

				// TryGetValue leaves 0 when SIDOnly was not among the parameters found.
				parameters.TryGetValue(UsersFields.SIDOnly, out sidOnlyParameter);
			}

			return (new ExportDataSettings { Parameters = parameters.Values }, sidOnlyParameter);
		}

		/// <summary>
		/// Each author is sent as a built-in object of the external-user class whatever its own
		/// class. In Shortened mode its SIDOnly value becomes true, in Minimal mode all parameters
		/// are cleared, and other modes keep the loaded parameters.
		/// </summary>
		private void BeforeSerializeExternalAuthor(ReferenceDataObject dataObject, ClassObject externalUserClass, int sidOnlyParameter)
		{
			dataObject.SystemType = SystemObjectType.BuiltInObject;
			dataObject.ClassId = externalUserClass.Key.Id;

			if (SendAuthors == SendAuthorsMode.Shortened)
			{
				foreach (var parameter in dataObject.Parameters)
					if (parameter.ParameterId == sidOnlyParameter)
						parameter.Value = true;
			}
			else if (SendAuthors == SendAuthorsMode.Minimal)
			{
				dataObject.Parameters.Clear();
			}
		}

		/// <summary>
		/// Guids missing from the group are skipped; Add throws if the same guid is found again
		/// across calls, since all three arrays feed one dictionary.
		/// </summary>
		private static void FillParameters(ParameterGroup group, Guid[] parameterGuids, Dictionary<Guid, int> parameters)
		{
			foreach (var parameterGuid in parameterGuids)
			{
				var parameter = group.Parameters.Find(parameterGuid);
				if (parameter != null)
					parameters.Add(parameter.Key.Guid, parameter.Key.Id);
			}
		}

		/// <summary>
		/// Loads one group's objects in chunks of ExportStepSize and buffers them as one packet in
		/// dataCollection; the write action built for the author search is given the shared
		/// externalAuthors set.
		/// </summary>
		private async ValueTask PrepareObjectsAsync(TextDataWriter writer, KeyValuePair<int, ReferenceLinkedObjects> referenceObjects, SignatureGateway signatureGateway, HashSet<int> externalAuthors,
			List<ReferenceDataPacket> dataCollection)
		{
			var parameterGroups = referenceObjects.Value.ObjectsParameterGroupTree;
			var group = parameterGroups.GetMasterGroup() ?? throw new ArgumentNullException(nameof(ParameterGroupCollection.GetMasterGroup));

			var writeAction = ExportObjectWriteAction.CreateForSearchExternalAuthors(this, group, externalAuthors);

			// Signatures count when settings are absent or allow them, and at least one group in
			// the tree supports them.
			var hasSupportSignatures = (referenceObjects.Value.Settings?.IncludeSignatures ?? true) && parameterGroups.Any(g => g.SupportsSignature);
			// Only the first master-server reference for this group that has a filter is used, or
			// null if there is none.
			var masterServerReference = MasterServerReferences?.FirstOrDefault(r => r.Reference == group.Key.Guid && r.Filter != null);

			var loadSettings = CreateLoadSettings(group, parameterGroups);

			var referenceGateway = new ReferenceGateway(this, group);
			referenceGateway.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;
			var objectsIds = GetObjectIds(referenceObjects.Value, referenceGateway);

			var data = new ReferenceDataPacket(referenceObjects.Value, objectsIds);
			// The packet is listed before its chunks are loaded and each chunk is appended to it,
			// so its Packets follow the id order from GetObjectIds.
			dataCollection.Add(data);

			// ExportStepSize must be above zero for the offset to advance. Example: 2500 ids with
			// a step of 1000 give ranges of 1000, 1000 and 500 ids, the last from Math.Min(1000,
			// 2500 - 2000).
			for (var offset = 0; offset < objectsIds.Count; offset += ExportStepSize)
			{
				var offsetIds = objectsIds.GetRange(offset, Math.Min(ExportStepSize, objectsIds.Count - offset));

				FillLoadSettings(group, loadSettings, offsetIds);
				var dataObjects = referenceGateway.GetReferenceData(loadSettings);
				data.Packets.Add(new ReferenceDataRange(offsetIds, dataObjects));

				// No writer is passed for the part; the objects kept in the packet are what
				// WriteObjectsAsync writes later.
				await WriteObjectsPartAsync(null, group, referenceGateway, dataObjects, writeAction, signatureGateway, hasSupportSignatures, masterServerReference, offsetIds);
			}
		}

		/// <summary>
		/// When settings allow link export, adds the author and editor ids of the group's hierarchy
		/// links to the author set; a 0 id added here is removed later by
		/// ExportWithExternalAuthorsAsync.
		/// </summary>
		private void PrepareLinks(ReferenceLinkedObjects referenceObjects, ParameterGroup hierarchyGroup, HashSet<int> externalAuthors)
		{
			if (!CanExportBySettings(referenceObjects.Settings, ExportDataLinkType.Link, out _))
				return;

			var parameterGroup = GroupsGateway.GetParameterGroup(hierarchyGroup.MasterGroupId, true);
			var links = LoadLinks(referenceObjects, parameterGroup, hierarchyGroup);

			foreach (var link in links)
			{
				externalAuthors.Add(link.AuthorId);
				externalAuthors.Add(link.EditorId);
			}
		}

		private async ValueTask WriteObjectsAsync(TextDataWriter writer, ReferenceDataPacket data, Action<ReferenceDataObject> beforeSerialize)
		{
			var settings = data.ReferenceObjects.Settings;
			var changedObjects = data.ReferenceObjects.NotChangeObjects;

			var saveCounter = Counter;
			var group = data.MasterGroup;

			var writeAction = await ExportObjectWriteAction.CreateForPreparedObjectsAsync(this, group, writer, settings, beforeSerialize, changedObjects);

			WriteGroupHeader(writer, group, true);
			writer.WriteStartArray("Objects");

			foreach (var packet in data.Packets)
				await writeAction.ProcessAsync(this, group, writer, packet.Objects, packet.Range);

			writer.WriteEndArray();

			// The product-structure and link blocks follow the Objects array but come before
			// WriteEndObject, so they sit inside the group's entry.
			if (group.Key.Guid == SystemParameterGroups.ProductsStructures)
				WriteProductsStructuresObjects(writer, data.ObjectsIds);

			if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
				ExportLinks(writer, group, data.ReferenceObjects.ObjectsParameterGroupTree, settings);

			writer.WriteEndObject();

			// Counter is set to its value from before the write plus the packet's id count, so any
			// change made to it while writing is replaced.
			Counter = saveCounter + data.ObjectsIds.Count;

			await OutputAsync(writer);
		}

		/// <summary>
		/// Only simple hierarchies are reordered; other groups keep the enumeration order of the
		/// collection.
		/// </summary>
		private List<int> GetObjectIds(ReferenceLinkedObjects referenceObjects, ReferenceGateway referenceGateway)
		{
			var group = referenceGateway.Group;

			if (group.HierarchyType != ParameterGroupHierarchyType.Simple)
				return new List<int>(referenceObjects);

			return SortObjectIdsByLevel(referenceObjects, referenceGateway);
		}

		private List<int> SortObjectIdsByLevel(ReferenceLinkedObjects objectsIds, ReferenceGateway referenceGateway)
		{
			var parentsMap = ReadParentsMap(objectsIds, referenceGateway);

			var result = new List<ObjectParentInfo>(objectsIds.Count);

			foreach (var id in objectsIds)
			{
				// An id the parents query did not return is left out of the sort, as is one whose
				// nonzero parent was not returned; AddObjectsToResult appends both unsorted at the
				// end. On success the out argument links the parent's info into Parent.
				if (!parentsMap.TryGetValue(id, out var info))
					continue;

				if (info.ParentIdOrLevel != 0 && !parentsMap.TryGetValue(info.ParentIdOrLevel, out info.Parent))
					continue;

				result.Add(info);
			}

			foreach (var info in result)
			{
				var recursiveIdCheck = new HashSet<int>();
				// ParentIdOrLevel held the parent id until now and is reused for the level, the
				// number of ancestors reached through Parent. Example: root R with parent 0, C
				// under R and G under C give levels 0, 1 and 2.
				info.ParentIdOrLevel = 0;

				for (var parent = info.Parent; parent != null; parent = parent.Parent)
				{
					// A repeated id means the chain loops, and counting stops there; for A under B
					// under A, A gets level 2.
					if (!recursiveIdCheck.Add(parent.ObjectId))
						break;

					info.ParentIdOrLevel++;
				}
			}

			// Sort uses the comparison defined by ObjectParentInfo.
			result.Sort();

			var sortedIds = new List<int>(objectsIds.Count);

			foreach (var info in result)
				sortedIds.Add(info.ObjectId);

			if (result.Count != objectsIds.Count)
				return AddObjectsToResult(objectsIds, sortedIds);

			return sortedIds;
		}

		/// <summary>
		/// Appends to result, in place and in collection order, every id of objectsIds not already
		/// in it.
		/// </summary>
		private static List<int> AddObjectsToResult(ReferenceLinkedObjects objectsIds, List<int> result)
		{
			var knownIds = new HashSet<int>(objectsIds.Count);

			foreach (var id in result)
				knownIds.Add(id);

			foreach (var id in objectsIds)
				if (knownIds.Add(id))
					result.Add(id);

			return result;
		}

		private Dictionary<int, ObjectParentInfo> ReadParentsMap(ReferenceLinkedObjects objectsIds, ReferenceGateway referenceGateway)
		{
			// The reader runs inside a DatabaseSession that is disposed once reading ends.
			using (new DatabaseSession(Database))
			{
				using (var reader = BuildParentsMapQuery(objectsIds, referenceGateway).ExecuteReader())
				{
					var result = new Dictionary<int, ObjectParentInfo>(objectsIds.Count);
					// Column 2 is read only when the group supports order, matching the field
					// BuildParentsMapQuery adds; otherwise Order is 0. Add throws if the query
					// returns the same id twice.
					var needReadOrder = referenceGateway.Group.SupportsOrder;

					while (reader.Read())
					{
						var id = reader.GetInt32(0);

						result.Add(id, new ObjectParentInfo { ObjectId = id, ParentIdOrLevel = reader.GetInt32(1), Order = needReadOrder ? reader.GetInt32(2) : 0 });
					}

					return result;
				}
			}
		}

		/// <summary>
		/// The id filter applies when IncludeSettingsInfo is false, or when either mode is not All
		/// and fewer than 1000 ids are given, since &amp;&amp; binds before ||. Otherwise every row
		/// of the group is read, and only the collection's ids are looked up afterwards.
		/// </summary>
		private SelectQueryBuilder BuildParentsMapQuery(ReferenceLinkedObjects objectsIds, ReferenceGateway referenceGateway)
		{
			var group = referenceGateway.Group;

			var query = SelectQueryBuilder.Create(group, "mn", Database);
			query.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;

			// Fifteen minutes, passed as 900 seconds.
			query.CommandTimeout = (int) TimeSpan.FromMinutes(15).TotalSeconds;

			query.AddField("mn", SystemFields.Id);
			query.AddField("mn", SystemFields.ParentId);

			if (group.SupportsOrder)
				query.AddField("mn", SystemFields.Order);

			// В ReferenceGateway.GetReferenceObjectsParentHierarchyLinks уже выбрали все ссылки, но количество объектов могло быть больше
			// заданного, поэтому нужно дополнительно указать поиск в диапазоне
			if (IncludeSettingsInfo == false || (ObjectsMode != ExportObjectsMode.All || LinkedObjectsMode != ExportLinkedObjectsMode.All) && objectsIds.Count < 1000)
				query.Where.AddOneOfTerm("mn", SystemFields.Id, objectsIds);

			// По умолчанию, если не указать список, то повторить поведение LoadReferenceHierarchicalObjects
			var states = new DataLoadSettings().States;
			// Normal joins the default states, and Prototype is added when IncludePrototypes is
			// set; this query loads deleted rows and checks access rights.
			states.Add(ReferenceDataObject.States.Normal);

			if (IncludePrototypes)
				states.Add(ReferenceDataObject.States.Prototype);

			referenceGateway.AddAdditionalTerms(group, "mn", query, query.Where, group.SupportsDesktop, AccessRightsMode.CheckRights, DeletedLoadSettings.Load, states);


			return query;
		}

		/// <summary>
		/// Caches a folder's depth in the catalog tree, with -1 meaning not computed yet.
		/// </summary>
		private class CatalogFolderInfo
		{
			public delegate CatalogFolderInfo GetFolder(int id);

			public CatalogFolder Folder;

			public int Level = -1;

			public int GetLevel(GetFolder getFolder)
			{
				if (Level != -1)
					return Level;

				// A folder with ParentId 0 is level 0; any other is its parent's level plus one,
				// resolved through getFolder and stored. So root, A, B gives B level 2, and later
				// calls return at once.
				return Level = Folder.ParentId == 0 ? 0 : getFolder(Folder.ParentId).GetLevel(getFolder) + 1;
			}
		}
	}
}
