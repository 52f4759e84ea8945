/*
 * Collects the ids of objects to export into a LinkedObjectsCollection keyed by group id: a
 * group's own objects or prototypes, the parents of given objects and their children. Simple
 * hierarchies read ParentId from the group's table, either through a recursive CTE or a one-level
 * query, sent in segments. Complex hierarchies need the HierarchyTable group and go through
 * ComplexHierarchyReferenceGateway.GetLinks. Every gateway and query sets EncryptionSupported only
 * when EncryptionMode is Decrypted. The class also holds export flags, the master-server hook that
 * runs before serialization, and an async path that prepares packets and external authors, then
 * writes the authors before the objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    public partial class ExportGateway : Gateway, IExportDataSettings
	{
        /// <summary>
        /// Adds the ids of the group's objects to newObjects under group.Key.Id; when
        /// includeObjects is false, only prototypes are collected, and only if IncludePrototypes is
        /// set.
        /// </summary>
        private void AppendObjects(LinkedObjectsCollection newObjects, ParameterGroup group, bool includeObjects)
        {
            // Neither objects nor prototypes are wanted, so no query is run.
            if (!includeObjects && !IncludePrototypes)
            {
                return;
            }

            ArgumentsValidator.ThrowIfParameterGroupIsNull(group, null);

            ReferenceGateway referenceGateway = new ReferenceGateway(this, group)
            {
                EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted,
            };

            SelectQueryBuilder query = SelectQueryBuilder.Create(group, "objects", Database)
                .AddField("objects", SystemFields.Id);

            // Fifteen minutes gives a timeout of 900 seconds.
            query.CommandTimeout = (int)TimeSpan.FromMinutes(15).TotalSeconds;
            query.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;

            // Groups with a private folder prototype export only objects outside private folders,
            // those whose PrivateFolderId is 0.
            if (group.PrivateFolderPrototypeId != 0)
            {
                query.Where.AddTerm(SystemFields.PrivateFolderId, OperationType.Equal, 0);
            }

            // Starts from the default load states; clearing them leaves Prototype as the only
            // state when objects are excluded.
            var states = new DataLoadSettings().States;
            if (!includeObjects)
            {
                states.Clear();
            }

            if (IncludePrototypes)
            {
                states.Add(ReferenceDataObject.States.Prototype);
            }

            // Adds access-rights, deleted and state filters for the "objects" alias, so only
            // objects the current rights allow and that are not deleted are read.
            referenceGateway.AddAdditionalTerms(group, "objects", query, query.Where,
                group.SupportsDesktop, AccessRightsMode.CheckRights, DeletedLoadSettings.NotLoad, states);

            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    int id = reader.GetInt32(0);

                    // The group's entry is created lazily, with no settings, on the first row
                    // read.
                    if (!newObjects.TryGetValue(group.Key.Id, out ReferenceLinkedObjects linked) || linked == null)
                    {
                        newObjects[group.Key.Id] = linked = new ReferenceLinkedObjects();
                    }

                    linked.Add(id);
                }
            }
        }

        /// <summary>
        /// Appends the parents of referenceObjects to the group's entry in newObjects, for all
        /// ancestors when recursive and one level otherwise.
        /// </summary>
        private void AppendParents(LinkedObjectsCollection newObjects, HashSet<int> referenceObjects, ParameterGroup group, ParameterGroupCollection groups, ExportDataSettings settings, bool recursive = true)
        {
            ArgumentsValidator.ThrowIfParameterGroupIsNull(group, null);

            switch (group.HierarchyType)
            {
                case ParameterGroupHierarchyType.Simple:
                    ReferenceGateway? gateway = null;

                    // Seeded with the given ids, so they are never appended as their own parents;
                    // it then grows with each parent appended.
                    HashSet<int> objects = new HashSet<int>(referenceObjects);

                    // The ids, as they are before any parent is appended, are sent in segments no
                    // larger than MaxValuesForLinksReader, so one query never exceeds the database's
                    // limit on listed values; newObjects may hold referenceObjects itself.
                    foreach (var referenceObjectsSegment in referenceObjects.ToArray().SplitBySegments(Database.Features.MaxValuesForLinksReader))
                    {
                        gateway ??= new ReferenceGateway(this, group)
                        {
                            EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted,
                        };

                        // The CTE walks up to every ancestor; the plain query returns only the
                        // direct parent.
                        var query = recursive
                                ? BuildSimpleHierarchyParentsQueryCTE(gateway, group, new HashSet<int>(referenceObjectsSegment))
                                : BuildSimpleHierarchyParentsQuery(gateway, group, referenceObjectsSegment.ToArray());

                        using (new DatabaseSession(Database))
                        using (var reader = query.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                reader.GetInt32(0);
                                // Column 1 is the ParentId of each returned row, which is the
                                // parent to append; the Id in column 0 is read but not used.
                                int objectId = reader.GetInt32(1);
                                // A parent is recorded as seen only when AppendParent reports it
                                // as newly added to the entry.
                                if (!objects.Contains(objectId) && AppendParent(objectId, newObjects, group, settings))
                                {
                                    objects.Add(objectId);
                                }
                            }
                        }

                        // When the settings load parents only, the given ids and their parents are
                        // marked as NotChangeObjects; this runs after each segment with the set
                        // built so far.
                        if (objects.Count > 0 && HasSettingsBySimpleParents(settings))
                        {
                            // The group's entry is created here when no parent has been
                            // appended yet.
                            if (!newObjects.TryGetValue(group.Key.Id, out ReferenceLinkedObjects linked) || linked == null)
                            {
                                newObjects[group.Key.Id] = linked = new ReferenceLinkedObjects(settings);
                            }

                            linked.NotChangeObjects ??= new HashSet<int>(objects.Count);
                            
                            linked.NotChangeObjects.AddRange(objects);
                        }
                    }

                    break;

                case ParameterGroupHierarchyType.Complex:
                    // A complex hierarchy stores its links in a separate HierarchyTable group, and
                    // export fails without one.
                    ParameterGroup actionGroup =
                        groups.FirstOrDefault(g => g.GroupType == ParameterGroupType.HierarchyTable)
                        ?? throw new ExportException();

                    var complexGateway = new ComplexHierarchyReferenceGateway(this, @group, actionGroup)
                    {
                        EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted,
                    };

                    // Each parent link found is appended; unlike the simple case, no
                    // NotChangeObjects are marked here.
                    var links = complexGateway.GetLinks(referenceObjects, ComplexHierarchyReferenceGateway.LinksRelation.Parents, recursive, false);

                    foreach (HierarchyLinkData link in links)
                    {
                        AppendParent(link.ParentId, newObjects, group, settings);
                    }

                    break;
            }
        }

        /// <summary>
        /// Builds a recursive query: the anchor selects the starting rows, the recursive step adds
        /// the row of each row's parent, and the outer query joins the group table back to those
        /// rows with rights and state filters applied.
        /// </summary>
        private SelectQueryBuilder BuildSimpleHierarchyParentsQueryCTE(ReferenceGateway gateway, ParameterGroup group, HashSet<int> objects)
        {
            string recursiveName = "Recursive";

            var query = SelectQueryBuilder.Create(Field(recursiveName), Database);
            query.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;
            query.CommandTimeout = (int)TimeSpan.FromMinutes(15).TotalSeconds;

            string recursiveAlias = gateway.Field(recursiveName);
            string mainAlias = gateway.Alias(group);

            const SystemFields id = SystemFields.Id;
            const SystemFields parentId = SystemFields.ParentId;

            SelectQueryBuilder first = SelectQueryBuilder.Create(group, Database).SetQueryName("8D8948AC-0F44-4BE8-9868-AD659A69E4EE").AddField(id).AddField(parentId);

            // Only in the settings-info, SpecifiedAndChildren and DependenciesWithStructure mode
            // does the anchor start from every row of the group; otherwise it is limited to the
            // given ids.
            if (!(IncludeSettingsInfo && ObjectsMode == ExportObjectsMode.SpecifiedAndChildren && LinkedObjectsMode == ExportLinkedObjectsMode.DependenciesWithStructure))
            {
                first.WithOneOfTerm(id, objects, LogicalOperatorType.And);

                // The negated term keeps only the topmost given objects. For example, with ids {5,
                // 7}, where 7's parent is 5 and 5's parent is 2, only row 5 seeds the walk, and
                // the recursion then adds row 2 and its ancestors.
                first.Where.AddOneOfTerm(parentId, objects).Not = true;
            }


            // The recursive step stops at rows whose ParentId is 0, so the walk ends at a root.
            SelectQueryBuilder second = SelectQueryBuilder
                                        .Create(recursiveName, recursiveName, Database, false, true).SetQueryName("DC6586C8-0BDB-49A5-8C0E-43CFE0ABD2C2")
                                        .AddField(mainAlias, id)
                                        .AddField(mainAlias, parentId)
                                        .WithTerm(mainAlias, parentId, OperationType.NotEqual, 0);

            // Joins a table row to each recursive row whose ParentId equals that row's Id, moving
            // one level up per iteration.
            second.AddJoin(group, mainAlias, JoinType.Inner).On.AddTermEquals(mainAlias, id, recursiveName, parentId);

            Union recursiveUnion = query
                                   .CreateRecursiveQuery(recursiveAlias)
                                   .AddField(id)
                                   .AddField(parentId)
                                   .RecursiveUnion;

            recursiveUnion.AddSelectQuery(first);
            recursiveUnion.AddSelectQuery(second);

            // The outer join matches on both Id and ParentId, so each CTE row maps to exactly its
            // table row, which then gets the rights and state filters.
            var joinTermBlock = query.AddJoin(group, mainAlias, JoinType.Inner).On.AddBlock(LogicalOperatorType.And);

            joinTermBlock.AddTermEquals(mainAlias, id, recursiveName, id);
            joinTermBlock.AddTermEquals(mainAlias, parentId, recursiveName, parentId);

            query.AddField(mainAlias, id).AddField(mainAlias, parentId);

            AddAdditionalTerms(group, gateway, query, mainAlias);

            return query;
        }

        /// <summary>
        /// Despite its name, parents holds the objects whose direct parents are wanted; each
        /// returned row has the object's Id and a non-zero ParentId that lies outside the set.
        /// </summary>
        private SelectQueryBuilder BuildSimpleHierarchyParentsQuery(ReferenceGateway referenceGateway, ParameterGroup group, IReadOnlyList<int> parents)
        {
            var query = SelectQueryBuilder.Create(group, "mg", Database)
                              .AddField("mg", SystemFields.Id)
                              .AddField("mg", SystemFields.ParentId)
                              .WithTerm("mg", SystemFields.ParentId, OperationType.NotEqual, 0);

            query.CommandTimeout = (int)TimeSpan.FromMinutes(15).TotalSeconds;
            query.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;

            if (!(IncludeSettingsInfo && ObjectsMode == ExportObjectsMode.SpecifiedAndChildren && LinkedObjectsMode == ExportLinkedObjectsMode.DependenciesWithStructure))
            {
                query.WithOneOfTerm("mg", SystemFields.Id, parents);

                query.Where.AddOneOfTerm("mg", SystemFields.ParentId, parents).Not = true;
            }

            AddAdditionalTerms(group, referenceGateway, query, "mg");

            return query;
        }

        /// <summary>
        /// Applies the default load states, plus Prototype when IncludePrototypes is set, with
        /// rights checking and deleted rows excluded, to the given alias.
        /// </summary>
        private void AddAdditionalTerms(ParameterGroup group, ReferenceGateway gateway, SelectQueryBuilder query, string alias)
        {
            var states = new DataLoadSettings().States;
            if (IncludePrototypes)
            {
                states.Add(ReferenceDataObject.States.Prototype);
            }

            gateway.AddAdditionalTerms(group, alias, query, query.Where,
                group.SupportsDesktop, AccessRightsMode.CheckRights, DeletedLoadSettings.NotLoad, states);
        }

        /// <summary>
        /// With settings, returns true only when LoadDirection has none of Children,
        /// BackwardReferencesObjects or ReferencesObjects; without settings it falls back to
        /// HasSettings.
        /// </summary>
        private bool HasSettingsBySimpleParents(ExportDataSettings? settings)
        {
            if (settings != null)
            {
                return !settings.LoadDirection.HasFlag(ExportSettingsLoadDirection.Children) &&
                       !settings.LoadDirection.HasFlag(ExportSettingsLoadDirection.BackwardReferencesObjects) &&
                       !settings.LoadDirection.HasFlag(ExportSettingsLoadDirection.ReferencesObjects);
            }
            return HasSettings;
        }

        /// <summary>
        /// Creates the group's entry with the given settings if it is missing, and passes on the
        /// result of Add, which callers treat as "newly added".
        /// </summary>
        private static bool AppendParent(int id, LinkedObjectsCollection newObjects, ParameterGroup group, ExportDataSettings? settings)
        {
            if (!newObjects.TryGetValue(group.Key.Id, out ReferenceLinkedObjects linked) || linked == null)
            {
                newObjects[group.Key.Id] = linked = new ReferenceLinkedObjects(settings);
            }

            return linked.Add(id);
        }

		/// <summary>
		/// Appends the children of referenceObjects, plus the children of ids already in the
		/// group's entry, as child ids of that entry.
		/// </summary>
		private void AppendChildren(LinkedObjectsCollection newObjects, HashSet<int> referenceObjects, ParameterGroup group, ParameterGroupCollection groups, ExportDataSettings? settings, bool recursive = true)
		{
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group, null);

			// The entry is made first because its current ids join the set whose children are
			// loaded.
			if (!newObjects.TryGetValue(group.Key.Id, out ReferenceLinkedObjects linked) || linked == null)
			{
				newObjects[group.Key.Id] = linked = new ReferenceLinkedObjects(settings);
			}

			referenceObjects = new HashSet<int>(referenceObjects.Select(r => r)
												.Concat(linked.Select(l => l)));

			switch (group.HierarchyType)
			{
				case ParameterGroupHierarchyType.Simple:
					var gateway = new ReferenceGateway(this, group)
					{
						EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted,
					};

					DataLoadSettings loadSettings = new DataLoadSettings(group);
					if (IncludePrototypes)
					{
						loadSettings.States.Add(ReferenceDataObject.States.Prototype);
					}

					// Children are loaded in pages of ExportStepSize in forced tree mode, with
					// prototypes too when IncludePrototypes is set.
					loadSettings.PageSize = ExportStepSize;
					loadSettings.TreeMode = DataLoadSettings.LoadTreeMode.Force;

					while (true)
					{
						// The last argument is 0 when recursive and 1 otherwise.
						List<ReferenceDataObject> children = gateway.GetReferenceData(loadSettings, referenceObjects, recursive ? 0 : 1);
						if (children.Count == 0)
						{
							break;
						}

						foreach (ReferenceDataObject child in children)
						{
							// Deleted children are skipped but still count toward the page size
							// and offset.
							if (child.Deleted)
							{
								continue;
							}

							linked.AddChild(child.Key.Id);
						}

						// A short page ends the loop. With a page size of 500 and 1,120 children,
						// pages of 500, 500 and 120 are read at offsets 0, 500 and 1000.
						if (children.Count < loadSettings.PageSize)
						{
							break;
						}

						loadSettings.Offset += children.Count;
					}

					break;

				case ParameterGroupHierarchyType.Complex:
					// As with parents, the complex case needs the HierarchyTable group; here each
					// link's ObjectId is added as a child.
					ParameterGroup actionGroup = groups.FirstOrDefault(g => g.GroupType == ParameterGroupType.HierarchyTable) ?? throw new ExportException();

					var complexGateway = new ComplexHierarchyReferenceGateway(this, group, actionGroup)
					{
						EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted,
					};

					var links = complexGateway.GetLinks(referenceObjects, ComplexHierarchyReferenceGateway.LinksRelation.Children, recursive, false);

					foreach (HierarchyLinkData link in links)
					{
						linked.AddChild(link.ObjectId);
					}

					break;
			}
		}

		/// <summary>
		/// Follows MasterGroupId upward until it reaches a Reference or HierarchyTable group and
		/// returns that group's id. A group that cannot be found raises ObjectNotFound, and a zero
		/// id left after the loop raises ExportException.
		/// </summary>
		private int GetReferenceGroup(int groupId)
		{
			while (true)
			{
				ParameterGroup group = GroupsGateway.GetParameterGroup(groupId, true) ?? throw Fault.Build(FaultType.ObjectNotFound, $"groupId = {groupId}");
				if (group.GroupType == ParameterGroupType.Reference
					|| group.GroupType == ParameterGroupType.HierarchyTable)
				{
					break;
				}

				groupId = group.MasterGroupId;
			}

			if (groupId == 0)
			{
				throw new ExportException(0, "Reference group not found");
			}

			return groupId;
		}

		public bool TransferMasterServer { get; protected set; }

		#region SendAuthors

		public SendAuthorsMode SendAuthors
		{
			get => _sendAuthors;
			// Keeps IncludeAuthors in step with the mode: it is true for every mode other than
			// None.
			protected set
			{
				_sendAuthors = value;
				IncludeAuthors = value != SendAuthorsMode.None;
			}
		}

		public bool IncludeAuthors { get; private set; }

		#endregion

		public bool SendVersionAndDates { get; protected set; }

		public bool SendMasterServer { get; protected set; }

		/// <summary>
		/// Отправить информацию о промежуточных версиях. Включить информацию о той, что создана на данном этапе и более поздних.
		/// </summary>
		public int SendWithStage { get; protected set; }

		public bool VerifyLockState { get; protected set; }

		/// <summary>
		/// Синхронизировать ссылки только на объекты из списка серверов источников и серверов, указанных в объектах.
		/// </summary>
		public bool UseMasterServerWhiteList { get; protected set; }


		public IReadOnlyCollection<SyncMasterServerReferenceMessage> MasterServerReferences { get; protected set; }
		#region Экспорт с передачей главенства;

		/// <summary>
		/// Обрабатывает экспорт при включенной передаче главенства.
		/// Устанавливает объектам справочника серверов главных данных тип и класс сервера главных данных.
		/// </summary>
		private void ExportWithTransferMasterServer(ref Action<ReferenceDataObject>? beforeSerialize)
		{
			// The group and class are looked up once, before export, and captured by the hook, so
			// each object it processes only compares ids.
			ParameterGroup masterServerGroup = GroupsGateway.GetParameterGroup(SystemParameterGroups.MasterDataServers, true, true, true, true) ?? throw Fault.Build(FaultType.ObjectNotFound, $"{nameof(SystemParameterGroups.MasterDataServers)}");
			int masterServersGroupId = masterServerGroup.Key.Id;

			ClassObject masterServerClass = ClassesCache.GetOrAdd(SystemObjects.MasterDataServerClass);

			// The hook is handed back through the ref parameter. It changes only objects of the
			// master data servers group, giving them the master data server system type and class
			// before they are serialized.
			beforeSerialize = obj =>
			{
				if (obj.GroupId == masterServersGroupId)
				{
					// обновим информацию в объектах
					// обновлять сам класс не придётся, т.к.
					// обработка идёт перед сериализацией
					obj.SystemType = SystemObjectType.MasterDataServer;
					obj.ClassId = masterServerClass.Key.Id;
				}
			};
		}
		#endregion

		#region boost impl.
		/// <summary>
		/// Walks the linked objects in sorted order, skipping empty entries. HierarchyTable groups
		/// go to PrepareLinks and exportable groups to PrepareObjectsAsync, which fill
		/// externalAuthors and dataCollection, then the external authors are written before the
		/// objects.
		/// </summary>
		private async ValueTask ExportWithExternalAuthorsAsync(TextDataWriter writer, SignatureGateway signatureGateway, Action<ReferenceDataObject>? beforeSerialize)
		{
			HashSet<int> externalAuthors = new HashSet<int>();

			List<ReferenceDataPacket> dataCollection = new List<ReferenceDataPacket>(LinkedObjects.Count);
			foreach (var item in GetSortedLinkedObjects())
			{
				if (item.Value.Count == 0)
				{
					continue;
				}

				// A group id with no matching group stops the export with
				// InvalidOperationException.
				ParameterGroup group = GroupsGateway.GetParameterGroup(item.Key, true) ?? throw new System.InvalidOperationException("referenceObjects");

				if (group.GroupType == ParameterGroupType.HierarchyTable)
				{
					PrepareLinks(item.Value, group, externalAuthors);
				}
				else if (CanExportObjectsGroup(group))
				{
					await PrepareObjectsAsync(writer, item, signatureGateway, externalAuthors, dataCollection);
				}
			}
			// Id 0 is removed before the count check, so a set holding only 0 writes no authors.
			externalAuthors.Remove(0);
			if (externalAuthors.Count > 0)
			{
				await WriteExternalAuthors(writer, signatureGateway, beforeSerialize, dataCollection, externalAuthors);
			}

			// Objects are written after the authors, in the order their packets were prepared.
			foreach (var targetValue in dataCollection)
			{
				await WriteObjectsAsync(writer, targetValue, beforeSerialize);
			}
		}
		#endregion
	}

}
