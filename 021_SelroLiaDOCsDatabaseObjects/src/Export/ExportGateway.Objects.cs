/*
 * Decides which parameter groups, classes and links take part in an export, and writes reference
 * objects to a TextDataWriter. ExportObjectsAsync opens the "ReferenceObjects" array and hands
 * each linked-object group to WriteObjectsAsync. WriteObjectsAsync loads that group's objects
 * either all at once through a callback or in ExportStepSize batches of ids. Each batch goes to
 * WriteObjectsPartAsync, which adds signatures, master-server marking and instance data before
 * writing. ExportExternalLinkedObjects writes only key records (id, guid, path) for objects of
 * external groups. The static helpers resolve per-link export settings and class filters, and
 * Counter is advanced once each group has been written.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Transactions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using static SelroLia.DOCs.Data.Settings;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging.ExportLog;
using SelroLia.DOCs.Resources;

using TextWriter = System.IO.TextWriter;
using SelroLia.DOCs.Database.Update;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    /// <summary>
	/// Экспорт
	/// </summary>
    public partial class ExportGateway : Gateway, IExportDataSettings
	{
        #region private
        /// <summary>
        /// Определяет можно ли экспортировать выбираемую группу<br/>
        /// Вспомогательная рекурсивная функция
        /// </summary>
        /// <param name="group">Проверяемая группа</param>
        /// <param name="masterGroupIds">HashSet ящик с GroupId (чтобы не рикурсировать)</param>
        /// <returns></returns>
        static bool CheckGroupCore(ParameterGroup group, HashSet<int> masterGroupIds, bool exportBySettings, bool withSlave)
        {
            // Non-link groups qualify only when their master group id is in the set. For link
            // groups this check is just the first of several.
            var result = masterGroupIds.Contains(group.MasterGroupId);
            if (group.GroupType != ParameterGroupType.Link)
            {
                return result;
            }
            // A link whose nonzero master is in the set qualifies at once. Otherwise its slave
            // group must be in the set, or the link is rejected.
            if (group.MasterGroupId != 0 && result)
            {
                // Если группа является link и MasterGroup удовлетворяет условию, то удовлетвояет сама
                return true;
            }
            if (group.SlaveGroupId == 0 || !masterGroupIds.Contains(group.SlaveGroupId))
            {
                return false;
            }

            // When the slave is in the set, a ManyToMany link qualifies whenever settings drive
            // the export. Otherwise it needs withSlave together with a SlaveOnly or MasterOnly
            // visibility. Example: a OneToMany link whose master is absent and whose slave is
            // present, with withSlave true, returns true for SlaveOnly and false for any other
            // visibility.
            var linkEntireModel = group.LinkType == LinkType.ManyToMany && exportBySettings;
            if (!linkEntireModel)
            {
                bool withSlaveLink = withSlave;
                if (withSlaveLink)
                {
                    var eLink = group.LinkVisibility;
                    withSlaveLink = eLink switch
                    {
                        LinkVisibility.SlaveOnly or LinkVisibility.MasterOnly => true,
                        _ => false,
                    };
                }
                linkEntireModel = withSlaveLink;
            }

            return linkEntireModel;
        }
		/// <summary>
		/// Загрузка объекта - определение аккаунта, на создание ссылок к объекту группы связей
		/// </summary>
		/// <param name="groups">Иерархия группы</param>
		/// <param name="groupId">Ид группы, удовлетворяющий условию</param>
		/// <param name="accessGateway"></param>
		static void InitializeLinkedObjectsAuthorAccessGroup(ParameterGroupCollection groups, int groupId, AccessGateway accessGateway)
		{
            // A tree without a master group is treated as an invalid linked group, and the error
            // reports the group id.
            var master = groups.GetMasterGroup() ?? throw new ExportException(ExportError.InvalidLinkedGroup, $"Linked object group not found. Group id = {groupId}");
			// Only positive ids are looked up. If the access group is not found, AuthorAccessGroup
			// keeps its current value.
			if (master.AuthorAccessGroupId > 0)
			{
                var accessGroup = accessGateway.GetGroup(new GuidKey() { Id = master.AuthorAccessGroupId });
                if (accessGroup != null)
				{
					master.AuthorAccessGroup = accessGroup.Key.Guid;
				}
			}
		}
        /// <summary>
        /// Проставляет список классов для экспорта
        /// </summary>
        /// <param name="referenceObjects">объекты данных</param>
        /// <param name="structureClassesSettings">Список классов-фильтров</param>
        static void CheckExportClasses(ReferenceLinkedObjects referenceObjects, IEnumerable<int> structureClassesSettings)
        {
            // The class collection is cloned first, so the removals below change only this
            // export's copy.
            referenceObjects.ReferenceClasses = referenceObjects.ReferenceClasses.Clone();
            var allClasses = referenceObjects.ReferenceClasses.Classes;

            // The kept set starts from the configured classes and then gains every base class
            // found up their inheritance chains.
            var actualClasses = structureClassesSettings.ToHashSet();
            foreach (var structureClass in structureClassesSettings)
            {
                FillExportClassses(structureClass, allClasses, actualClasses);
            }

            // Both lists are walked backwards so that RemoveAt does not shift elements that are
            // still to be checked.
            for (int i = allClasses.Count - 1; i >= 0; i--)
            {
                if (!actualClasses.Contains(allClasses[i].Key.Id))
                {
                    allClasses.RemoveAt(i);
                }
            }
            // Class group settings are filtered by the same kept set, so settings for a removed
            // class are dropped along with it.
            var classGroup = referenceObjects.ReferenceClasses.GroupSettings;
            for (int i = classGroup.Count - 1; i >= 0; i--)
            {
                if (!actualClasses.Contains(classGroup[i].ClassId))
                {
                    classGroup.RemoveAt(i);
                }
            }

        }

        /// <summary>
        /// Walks up the base-class chain and adds each ancestor id. The walk stops at a class
        /// missing from the list or one whose BaseClassId is not positive. Example: class 5 with
        /// base 3, and 3 with base 0, adds only 3.
        /// </summary>
        static void FillExportClassses(int classId, List<ClassObject> classes, HashSet<int> exportClasses)
        {
            var classObject = classes.FirstOrDefault(c => c.Key.Id == classId);
            if (classObject == null || classObject.BaseClassId <= 0)
            {
                return;
            }
            exportClasses.Add(classObject.BaseClassId);
            FillExportClassses(classObject.BaseClassId, classes, exportClasses);
        }
		private void ExportExternalLinkedObjects(TextDataWriter writer)
		{
            // Nothing is written, not even the array, when there are no external objects.
            if (ExternalLinkedObjects.Count == 0)
            {
                return;
            }

            using (new DatabaseSession(Database))
            {
                writer.WriteStartArray("ExternalLinkedObjects");
                foreach (var externalObject in ExternalLinkedObjects)
                {
                    // A missing group throws, and hierarchy tables are skipped without any output.
                    var externalGroup = GroupsGateway.GetParameterGroup(externalObject.Key, true)
                        ?? throw new InvalidOperationException("externalObjects");
                    if (externalGroup.GroupType == ParameterGroupType.HierarchyTable)
                    {
                        continue;
                    }
                    // Only the system Files group has its path column read. Every other group
                    // writes an empty Path.
                    var hasPath = externalGroup.Key.Guid == SystemParameterGroups.Files;

                    WriteGroupHeader(writer, externalGroup, true);
                    writer.WriteStartArray("Objects");
                    var referenceGateway = new ReferenceGateway(this, externalGroup)
                    {
                        EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
                    };

                    var tableName = externalGroup.TableName;
                    var query = SelectQueryBuilder.Create(externalGroup, tableName, Database);
                    query.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;
                    // Gives the query 15 minutes, which is 900 seconds.
                    query.CommandTimeout = (int)TimeSpan.FromMinutes(15).TotalSeconds;
                    // The order of the fields fixes the reader indexes used below: GroupId at 0,
                    // Guid at 1 and Path at 2.
                    query.AddField(tableName, SystemFields.GroupId);
                    query.AddField(tableName, SystemFields.Guid);
                    if (hasPath)
                    {
                        query.AddField(tableName, externalGroup.Parameters.Find(SystemFileReferenceFields.Path));
                    }

                    // The id list goes into the SQL only when settings info is off or there are
                    // fewer than 1000 ids. Otherwise all rows are read and the Contains check in
                    // the loop does the filtering.
                    if (!IncludeSettingsInfo || externalObject.Value.Count < 1000)
                    {
                        query.Where.AddOneOfTerm(tableName, SystemFields.GroupId, externalObject.Value);
                    }
                    // Deleted objects are added to the default load states, so keys of deleted
                    // objects are exported too.
                    var states = new DataLoadSettings().States;
                    states.Add(ReferenceDataObject.States.Deleted);
                    referenceGateway.AddAdditionalTerms(externalGroup, tableName, query, query.Where, externalGroup.SupportsDesktop, AccessRightsMode.Enabled, DeletedLoadSettings.Load, states);
                    using (var reader = query.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var groupId = reader.GetInt32(0);
                            if (!externalObject.Value.Contains(groupId))
                            {
                                continue;
                            }
                            var guid = reader.GetGuid(1);
                            var path = hasPath ? reader.GetString(2) : string.Empty;

                            writer.WriteStartObject("LinkKey");
                            writer.WriteAttribute("Id", groupId);
                            writer.WriteAttribute("Guid", guid);
                            writer.WriteAttribute("Path", path);
                            writer.WriteEndObject();

                        }
                    }
                    // Closes the Objects array and then one more object level, which pairs with
                    // the header written before the array.
                    writer.WriteEndArray(); writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
        }
		#region Export Action
		private void ExportByLoadDirection(LinkedObjectsCollection objects, ReferenceLinkedObjects referenceObjects, ParameterGroupCollection groups = null)
		{
			var settings = referenceObjects.Settings;
			// Returns without a database session when there are no settings, when the direction is
			// None, or when there are no reference objects.
			if (settings == null || settings.LoadDirection == ExportSettingsLoadDirection.None || referenceObjects.Count == 0)
			{
				return;
			}
            using (new DatabaseSession(Database))
            {
                // A caller that has no tree lets it be loaded from the settings' ReferenceId with
                // all child groups.
                if (groups == null)
                {
                    //объект данных, вокруг которого сконструированы настройки
                    groups = GroupsGateway.GetParameterGroupTree(settings.ReferenceId, LoadChildParameterGroupsMode.All, true);
                }
                var master = groups.GetMasterGroup() ?? throw new InvalidOperationException("GetMasterGroup");

                // AllParents takes precedence over Parents, and the last argument is true only for
                // the All variant. Children are handled the same way below.
                var loadParent = settings.LoadDirection.HasFlag(ExportSettingsLoadDirection.AllParents);
                if (settings.LoadDirection.HasFlag(ExportSettingsLoadDirection.AllParents))
                {
                    loadParent = true;
                }
                if (loadParent)
                {
                    AppendParents(objects, referenceObjects, master, groups, settings, true);
                }
                else if (settings.LoadDirection.HasFlag(ExportSettingsLoadDirection.Parents))
                {
                    AppendParents(objects, referenceObjects, master, groups, settings, false);
                }

                if (settings.LoadDirection.HasFlag(ExportSettingsLoadDirection.AllChildren))
                {
                    AppendChildren(objects, referenceObjects, master, groups, settings, true);
                }
                else if (settings.LoadDirection.HasFlag(ExportSettingsLoadDirection.Children))
                {
                    AppendChildren(objects, referenceObjects, master, groups, settings, false);
                }

                // Objects gathered under the master group's id are merged back into
                // referenceObjects, so the expansion by direction adds to the exported set.
                if (objects.TryGetValue(master.Key.Id, out var masterLinkedObject) && masterLinkedObject != null)
                {
                    referenceObjects.AddRange(masterLinkedObject);
                }
            }
		}
		/// <summary>
		/// Метод проверяет, может ли данный объект экспортироваться по настройкам связей
		/// </summary>
		/// <param name="settings">объект настроек(фильтра данных)</param>
		/// <param name="group">информация о группе ссылки</param>
		/// <param name="groups">информация обо ВСЕЙ группе ссылок</param>
		/// <param name="linkSettings"></param>
        static bool CanExportBySettings(ExportDataSettings settings, ParameterGroup group, ParameterGroupCollection groups, out ExportDataSettings linkSettings)
        {
            ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

            // With null settings everything may be exported and linkSettings stays null. With
            // settings, a link must be configured, unless IncludeAllLinks lets it through with
            // null linkSettings.
            if (settings != null)
            {
                // The direct lookup by group id comes first. For link groups that fail it, the
                // lookup then follows the chain of nested object lists.
                linkSettings = settings.FindLink(group.Key.Id);
                if (linkSettings == null && group.IsLink)
                {
                    linkSettings = FindLinkInObjectLists(settings, group, groups);
                }

                if (linkSettings == null && !settings.IncludeAllLinks)
                {
                    return false;
                }
            }
            else
            {
                linkSettings = null;
            }
            return true;
        }
        /// <summary>
        /// Works like the group overload, but looks the link up by link type.
        /// </summary>
        static bool CanExportBySettings(ExportDataSettings settings, ExportDataLinkType type, out ExportDataSettings linkSettings)
        {
            if (settings != null)
            {
                linkSettings = settings.FindLink(type);
                if (linkSettings == null && !settings.IncludeAllLinks)
                {
                    return false;
                }
            }
            else
            {
                linkSettings = null;
            }
            return true;
        }

        /// <summary>
        /// Проверка, настроена ли ссылка в дочернем спсике объектов
        /// </summary>
        static ExportDataSettings FindLinkInObjectLists(ExportDataSettings settings, ParameterGroup group, ParameterGroupCollection groups)
        {
            // Applies only when the link's master is a TableOneToMany group, that is, a nested
            // object list.
            var result = groups.Find(group.MasterGroupId); // Master_Object
            if (result == null || result.GroupType != ParameterGroupType.TableOneToMany)
            {
                return null;
            }
            
            // Collects the link, its master and every further TableOneToMany ancestor, then
            // reverses them so the descent starts at the outermost list. Example: link 10 with
            // master 7, whose master 4 is also a table, gives [4,7,10], and the result is
            // settings.FindLink(4).FindLink(7).FindLink(10). Any missing step returns null.
            var groupIds = new List<int>() { group.Key.Id, group.MasterGroupId };
            while (true)
            {
                result = groups.Find(result.MasterGroupId); // Master_Object_Object
                if (result == null || result.GroupType != ParameterGroupType.TableOneToMany)
                {
                    break;
                }
                groupIds.Add(result.Key.Id);
            }
            groupIds.Reverse();
            var link = settings;
            foreach (var id in groupIds)
            {
                link = link.FindLink(id);
                if (link == null)
                {
                    return null;
                }
            }
            return link;
        }
		#endregion
		#region Export Files/Objects
		/// <summary>
		/// Экспорт объекты
		/// </summary>
		/// <param name="writer">Куда выводить информацию</param>
		async ValueTask ExportObjectsAsync(TextDataWriter writer)
		{
			// A skip flag becomes true only when its system group is among the exportable linked
			// groups and has no objects. An absent group leaves its flag false, so the export goes
			// on.
			var skipExportMacros = false;
			var skipExportRevisionRules = false;
			var skipExportConfigurators = false;
			var skipExportCoordinate = false;
			if (IncludeMacros || IncludeRevisionNamingRules || IncludeConfigurators)
			{
				foreach (var linkedObj in LinkedObjects)
				{
                    var key = linkedObj.Key;
					if (!CanExportObjectsGroup(GroupsGateway.GetParameterGroup(key, true)))
						continue;
                    var masterGroup = linkedObj.Value.ParameterGroupTree.GetMasterGroup() ?? throw new InvalidOperationException("GetMasterGroup");
					if (masterGroup.Key.Guid == SystemParameterGroups.Macros)
					{
						skipExportMacros = linkedObj.Value.Count == 0;
					}
					if (masterGroup.Key.Guid == SystemParameterGroups.RevisionNamingRules)
					{
						skipExportRevisionRules = linkedObj.Value.Count == 0;
					}
					if (masterGroup.Key.Guid == SystemParameterGroups.Configurators)
					{
						skipExportConfigurators = linkedObj.Value.Count == 0;
					}
					if (masterGroup.Key.Guid == SystemParameterGroups.Coordinate)
					{
						skipExportCoordinate = linkedObj.Value.Count == 0;
					}
					
				}
			}
			// Returns before any output only when objects mode is None, prototypes are off and all
			// four system groups are present but empty.
			if (ObjectsMode == ExportObjectsMode.None && !IncludePrototypes && skipExportMacros && skipExportRevisionRules && skipExportConfigurators && skipExportCoordinate)
			{
				return;
			}

            var signatureGateway = new SignatureGateway(this);
            // ExportWithTransferMasterServer may assign this callback through ref, and it is then
            // passed to every group's write action.
            Action<ReferenceDataObject> beforeSerialize = null;
            writer.WriteStartArray("ReferenceObjects");
            if (TransferMasterServer)
			{
                ExportWithTransferMasterServer(ref beforeSerialize);
			}
			if (SendAuthors != SendAuthorsMode.All)
			{
                await ExportWithExternalAuthorsAsync(writer, signatureGateway, beforeSerialize);
            }
			else
			{
				// With all authors sent, groups are written in the order returned by
				// GetSortedLinkedObjects.
				foreach (var referenceObjects in GetSortedLinkedObjects())
				{
					await WriteObjectsAsync(writer, referenceObjects, signatureGateway, beforeSerialize);
				}
			}
            writer.WriteEndArray();
        }

		/// <summary>
		/// A group is written only if its group passes CanExportObjectsGroup and it has at least
		/// one object.
		/// </summary>
		bool CheckGroup(KeyValuePair<int, ReferenceLinkedObjects> referenceObjects)
		{
			if (!CanExportObjectsGroup(GroupsGateway.GetParameterGroup(referenceObjects.Key, true)))
				return false;
			if (referenceObjects.Value.Count == 0)
				return false;
			return true;

		}
		private async ValueTask WriteObjectsAsync(TextDataWriter writer, KeyValuePair<int, ReferenceLinkedObjects> referenceObjects, SignatureGateway signatureGateway, Action<ReferenceDataObject> beforeSerialize)
		{
            if (!CheckGroup(referenceObjects))
            {
                return;
            }

            await WriteObjectsAsync(writer, referenceObjects.Value, signatureGateway, beforeSerialize);

		}
		private async ValueTask WriteObjectsAsync(TextDataWriter writer, ReferenceLinkedObjects referenceObjects, SignatureGateway signatureGateway, Action<ReferenceDataObject> beforeSerialize)
		{
			var settings = referenceObjects.Settings;
			var structureSettings = referenceObjects.StructureSettings;
			// Prototype settings in the structure force the id-batch path below, even in All mode.
			var prototypesSettings = structureSettings != null && structureSettings.Prototypes != null;
			var notChangeObjects = referenceObjects.NotChangeObjects;
			// Counter is advanced through a local copy and written back only after the whole group
			// has been output.
			var saveCounter = Counter;

			var groups = referenceObjects.ObjectsParameterGroupTree;
            var group = groups.GetMasterGroup() ?? throw new InvalidOperationException("GetMasterGroup");

			var writeAction = await ExportObjectWriteAction.CreateAsync(this, group, writer, settings, beforeSerialize, notChangeObjects);

			// Signatures are read when settings are null or allow them, and only if some group in
			// the tree supports signatures.
			var hasSupportSignatures =
				(settings?.IncludeSignatures ?? true) &&
				groups.Any(g => g.SupportsSignature);

			// The first master-server reference for this group that has a filter is used, and null
			// disables the marking.
			var masterServerReference = MasterServerReferences?.FirstOrDefault(r => r.Reference == group.Key.Guid && r.Filter != null);

			WriteGroupHeader(writer, group, true);
			writer.WriteStartArray("Objects");

			var loadSettings = CreateLoadSettings(group, groups);

			var referenceGateway = new ReferenceGateway(this, group)
			{
				EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted
			};
			// All mode streams objects through a callback in ExportStepSize chunks and counts the
			// reference objects rather than the loaded rows.
			if (referenceObjects.ObjectsMode == ExportObjectsMode.All && !prototypesSettings)
			{
				saveCounter += referenceObjects.Count;

				await referenceGateway.LoadReferenceDataAsync(loadSettings, objects => 
					WriteObjectsPartAsync(writer, group, referenceGateway, objects, writeAction, signatureGateway, hasSupportSignatures, masterServerReference), ExportStepSize);
			}
			else
			{
				var objectsIds = GetObjectIds(referenceObjects, referenceGateway);
				saveCounter += objectsIds.Count;

				// Batches the ids by ExportStepSize. Example: 250 ids with a step of 100 give the
				// ranges 0–99, 100–199 and 200–249, where the last length is Math.Min(100, 50).
				for (int offset = 0; offset < objectsIds.Count; offset += ExportStepSize)
				{
					var range = objectsIds.GetRange(offset, Math.Min(ExportStepSize, objectsIds.Count - offset));

					FillLoadSettings(group, loadSettings, range);
					var dataObjects = referenceGateway.GetReferenceData(loadSettings);

					await WriteObjectsPartAsync(writer, group, referenceGateway, dataObjects, writeAction, signatureGateway, hasSupportSignatures, masterServerReference, range);
				}
			}
			writer.WriteEndArray();
			// Products-structures groups get an extra section after the Objects array, inside the
			// same group object.
			if (group.Key.Guid == SystemParameterGroups.ProductsStructures)
			{
				WriteProductsStructuresObjects(writer, referenceObjects);
			}

			// Links are exported only for groups with a Complex hierarchy.
			if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
			{
				ExportLinks(writer, group, groups, settings);
			}
			writer.WriteEndObject();
			Counter = saveCounter;
			// The writer is flushed through OutputAsync after each group.
			await OutputAsync(writer, false);
		}
        /// <summary>
        /// объекты из одной порции экспорта (не сразу всего экспорта)
        /// </summary>
        async Task WriteObjectsPartAsync(TextDataWriter writer, ParameterGroup group, ReferenceGateway referenceGateway, List<ReferenceDataObject> dataObjects,
	        ExportObjectWriteAction writeAction, SignatureGateway signatureGateway, bool hasSupportSignatures, SyncMasterServerReferenceMessage masterServerReference,
	        List<int> range = null)
        {
	        // Signatures are loaded into the batch before writing, so the write action sees them.
	        if (hasSupportSignatures)
	        {
		        signatureGateway.ReadObjectSignatures(group, dataObjects);
	        }
	        if (masterServerReference != null)
	        {
		        ApplyMasterServerFilter(group, referenceGateway, dataObjects, masterServerReference);
	        }

	        // Instance data is filled in through a cloned database session, which is disposed
	        // before the batch is written.
	        using (var session = Database.Clone())
	        {
		        if (group.IsObjectsInstancesImpl)
		        {
			        FillObjectsInstancesData(session, group, dataObjects);
		        }
	        }

	        // The optional range passes the batch's ids to the write action, and it is null in the
	        // All-mode callback path.
	        await writeAction.ProcessAsync(this, group, writer, dataObjects, range);

	        // Logging is optional and is skipped when LogContext is null.
	        LogContext?.AddObjects(group.Key.Id, dataObjects);
        }

		private void ApplyMasterServerFilter(ParameterGroup group, ReferenceGateway referenceGateway, List<ReferenceDataObject> dataObjects, SyncMasterServerReferenceMessage masterServerReference)
		{
			// The query combines the server filter's terms with an IsOneOf term on this batch's
			// ids, so only the current batch is checked.
			var settings = new DataLoadSettings(group)
			{
				SearchTerms = new TermGroup(TermGroupItemType.Default)
				{
					Items = new List<TermGroupItem>(1) { masterServerReference.Filter.Terms }
				}
			};

			var ids = new int[dataObjects.Count];
			for (var i = 0; i < dataObjects.Count; ++i)
			{
				ids[i] = dataObjects[i].Key.Id;
			}

			settings.SearchTerms.AddTerm(group.Key.Id, SystemFields.GroupId, OperationType.IsOneOf, ids);

			var existIds = referenceGateway.GetReferenceDataIds(settings);

			// In white-list mode the objects that match the filter are marked, and otherwise those
			// that do not match are marked. Example: for batch ids 1, 2 and 3 where only 2
			// matches, the white list marks 2, and otherwise 1 and 3 are marked.
			Func<int, bool> filterFunc = UseMasterServerWhiteList ?
				existIds.Contains :
				(id) => existIds.Contains(id) == false;

			foreach (var dataObject in dataObjects)
			{
				if (filterFunc(dataObject.Key.Id))
				{
					dataObject.SystemType = SystemObjectType.MasterServer;
				}
			}
		}
		#endregion
        #endregion
    }
}
