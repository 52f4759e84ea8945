using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Structure;
using System.Text.RegularExpressions;
using SelroLia.DOCs.Database.Caches;
using PrimaryKey = SelroLia.DOCs.Database.Structure.PrimaryKey;
using DataPrimaryKey = SelroLia.DOCs.Data.PrimaryKey;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Queues index, key and constraint queries for data group tables into batches. Nothing runs
	/// against the database here; callers execute the batches.
	/// </summary>
	internal static class ParameterGroupIndexesBuilder
	{
		/// <summary>
		/// The cache is a shared singleton. Column existence checks may reflect earlier lookups
		/// rather than a fresh read.
		/// </summary>
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		/// <summary>
		/// The same postfix is used when the ChangeLink changeset index is created, so its value
		/// also forms part of the index name.
		/// </summary>
		public const string IndexPostfixOptA94 = "OptA94";

		/// <summary>
		/// Создает в базе данных системные индексы для заданной группы параметров.
		/// </summary>
		/// <param name="databaseGateway">Текущее подключение к базе данных.</param>
		/// <param name="group">Группа параметров, для которой создаются индексы.</param>
		/// <param name="batch">Пакет запросов на создание индексов.</param>
		internal static void BuildSystemIndexes(DatabaseGateway databaseGateway, ParameterGroup group, Batch batch)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(databaseGateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);
			if (batch == null)
			{
				throw new ArgumentNullException("batch");
			}

			// Read once and used in two places: by the ObjAccess index for Complex and MasterLink
			// groups, and by the SQL Server optimization block at the end.
			bool isAccessEnabled = group.IsAccessEnabled();

			var builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectID, databaseGateway)
				.SetShowIndexExistsAssert(false);
			batch.AddQuery(builder);

			// Task groups get no ObjectType index. Every other group type does.
			if (group.GroupType != ParameterGroupType.HierarchyTable)
			{
				builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectType, databaseGateway)
					.SetShowIndexExistsAssert(false);
				batch.AddQuery(builder);
			}

			builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectVersion, databaseGateway)
				.SetShowIndexExistsAssert(false);
			batch.AddQuery(builder);

			builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectCreationTime, databaseGateway)
				.SetShowIndexExistsAssert(false);
			batch.AddQuery(builder);

			builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectViewID, databaseGateway)
				.SetShowIndexExistsAssert(false);
			batch.AddQuery(builder);

			builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectDeleted, databaseGateway)
				.SetShowIndexExistsAssert(false);
			batch.AddQuery(builder);

			builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectLastEditor, databaseGateway)
				.SetShowIndexExistsAssert(false);
			batch.AddQuery(builder);

			// An objects list's foreign key is its MasterId (BuildLinkForeingKeyQuery), which gets an
			// index of its own.
			if (group.GroupType == ParameterGroupType.TableOneToMany)
			{
				builder = CreateIndexQueryBuilder.Create(group, SystemFields.MasterId, databaseGateway)
					.SetShowIndexExistsAssert(false);
				batch.AddQuery(builder);
			}

			// MasterMaster groups are not involved here; only MasterLink gets the composite index
			// over Master, view and version.
			if (group.GroupType == ParameterGroupType.Link)
			{
				var masterViewVerIndex = CreateIndexQueryBuilder.CreateIndexTemplate(group, "MasterViewVer", databaseGateway).SetShowIndexExistsAssert(false)
					.AddFields(SystemFields.Master, SystemFields.ObjectViewID, SystemFields.ObjectVersion);

				batch.AddQuery(masterViewVerIndex);
			}

			if (group.GroupType == ParameterGroupType.HierarchyTable || group.GroupType == ParameterGroupType.Link)
			{
				builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectLastAuthor, databaseGateway);
				batch.AddQuery(builder);

				builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectLastChange, databaseGateway);
				batch.AddQuery(builder);

				builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectIteration, databaseGateway);
				batch.AddQuery(builder);

				builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectState, databaseGateway);
				batch.AddQuery(builder);

				if (group.SupportsClasses)
				{
					builder = CreateIndexQueryBuilder.Create(group, SystemFields.ClassId, databaseGateway);
					batch.AddQuery(builder);
				}

				if (group.SupportsOrder)
				{
					builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectOrder, databaseGateway);
					batch.AddQuery(builder);
				}

				if (group.SupportsSystemObjects)
				{
					builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectView, databaseGateway);
					batch.AddQuery(builder);
				}

				if (isAccessEnabled)
				{
					var accessIndex = CreateIndexQueryBuilder.CreateIndexTemplate(group, "ObjAccess", databaseGateway)
						.SetShowIndexExistsAssert(false)
						.AddFields(SystemFields.ObjectID, SystemFields.ObjectAccessID);

					batch.AddQuery(accessIndex);
				}
			}

			// ParentId is indexed for hierarchical groups and for every ChangeLink group, even a
			// ChangeLink group that is not hierarchical.
			if (group.HierarchyType == ParameterGroupHierarchyType.Complex || group.GroupType == ParameterGroupType.Link)
			{
				builder = CreateIndexQueryBuilder.Create(group, SystemFields.ParentId, databaseGateway);
				batch.AddQuery(builder);

				if (group.GroupType == ParameterGroupType.Link)
				{
					builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectChangeset, databaseGateway);
					batch.AddQuery(builder);

					var objectChangesetIndex = CreateIndexQueryBuilder.CreateIndexTemplate(group, "ObjVerPar", databaseGateway)
						.AddFields(SystemFields.ObjectID, SystemFields.ObjectVersion, SystemFields.ParentId);
					batch.AddQuery(objectChangesetIndex);

					// The OptA94 index is added only for ChangeLink groups with configuration
					// settings. It leads with ChangesetId.
					if (group.SupportsConfigurationSettings)
					{
						var changesetA94Index = CreateIndexQueryBuilder.CreateIndexTemplate(group, IndexPostfixOptA94, databaseGateway)
							.AddFields(SystemFields.ChangesetId, SystemFields.ParentId, SystemFields.ObjectID);
						batch.AddQuery(changesetA94Index);
					}
				}
			}

			if (group.GroupType == ParameterGroupType.HierarchyTable)
			{
				builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectClassificationCode, databaseGateway, "ASC");
				batch.AddQuery(builder);

				// A zero prototype id skips the LocationInFolder index. Any other value adds it.
				if (group.PrivateFolderPrototypeId != 0)
				{
					builder = CreateIndexQueryBuilder.Create(group, SystemFields.LocationInFolder, databaseGateway);
					batch.AddQuery(builder);
				}

				if (group.SupportsStages)
				{
					builder = CreateIndexQueryBuilder.Create(group, SystemFields.ObjectStage, databaseGateway);
					batch.AddQuery(builder);

					builder = CreateIndexQueryBuilder.Create(group, SystemFields.FileStage, databaseGateway);
					batch.AddQuery(builder);
				}

				AddLogicalObjectGuidIndex(databaseGateway, group, batch);
			}

			//Исключаем возможность создать составной индекс по полям,
			//среди которых присутствует объект типа BLOB (MSSQL не поддерживает при создании включать в составные индексы LOB-столбцы).
			if (group.GroupType != ParameterGroupType.Link && group.GroupType != ParameterGroupType.Reference)
			{
				// Этот индекс не должен быть уникальным (иначе сбой реорганизации журналов и сбой при внесениии изменений в старые представления).
				var objVerIndex = CreateIndexQueryBuilder.CreateIndexTemplate(group, "ObjVer", databaseGateway).AddFields(SystemFields.ObjectID, SystemFields.ObjectVersion);
				batch.AddQuery(objVerIndex);

				var objViewVerIndex = CreateIndexQueryBuilder.CreateUniqueTempate(group, "ObjViewVer", databaseGateway).AddFields(SystemFields.ObjectID, SystemFields.ObjectViewID, SystemFields.ObjectVersion);
				batch.AddQuery(objViewVerIndex);

				var objAverIndex = CreateIndexQueryBuilder.CreateIndexTemplate(group, "ObjAver", databaseGateway).SetShowIndexExistsAssert(false)
					.AddFields(SystemFields.ObjectID, SystemFields.ObjectCreationTime);

				batch.AddQuery(objAverIndex);

				if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
				{
					var parAverViewDel = CreateIndexQueryBuilder.CreateIndexTemplate(group, "ParAverViewDel", databaseGateway)
						.AddFields(SystemFields.ParentId, SystemFields.ObjectCreationTime, SystemFields.ObjectViewID, SystemFields.ObjectDeleted);
					batch.AddQuery(parAverViewDel);

					var parPkObj = CreateIndexQueryBuilder.CreateIndexTemplate(group, "ParPkObj", databaseGateway)
						.AddFields(SystemFields.ParentId, SystemFields.ObjectPrototypeID, SystemFields.ObjectID);
					batch.AddQuery(parPkObj);

					var sttParClsObjlist01Index = CreateIndexQueryBuilder.CreateIndexTemplate(group, "AverDelSttParCls", databaseGateway)
						.AddFields(SystemFields.ObjectCreationTime, SystemFields.ObjectDeleted,
						SystemFields.ObjectLastEditor, SystemFields.ParentId,
						SystemFields.ClassId);

					batch.AddQuery(sttParClsObjlist01Index);
				}
			}

			// User groups are excluded from the ObjVer and ObjViewVer indexes above. They get this
			// Group/Master/version/view index instead.
			if (group.GroupType == ParameterGroupType.Reference)
			{
				var masterGroupObjectVerIndex = CreateIndexQueryBuilder.CreateIndexTemplate(group, "MasterGroupObjectVer", databaseGateway, true).AddFields(SystemFields.Group, SystemFields.Master, SystemFields.ObjectVersion, SystemFields.ObjectViewID);
				batch.AddQuery(masterGroupObjectVerIndex);
			}

			// The access optimization indexes OptA3 and OptA4 are queued only for SQL Server, only
			// for Complex groups, and only when access is enabled. Every other combination stops
			// here.
			if (databaseGateway.DatabaseServer != DatabaseServerType.SqlServer
				|| group.GroupType != ParameterGroupType.HierarchyTable || !isAccessEnabled)
			{
				return;
			}

			var optA3IndexBuilder = CreateIndexQueryBuilder.CreateIndexTemplate(group, "OptA3", databaseGateway)
				.SetQueryName("BuildAccessDirectionOptimizationIndexes_OptA3")
				.SetShowIndexExistsAssert(false)
				.AddFields(SystemFields.ObjectCreationTime, SystemFields.ObjectDeleted, SystemFields.ObjectLastEditor);
			batch.AddQuery(optA3IndexBuilder);

			var optA4IndexBuilder = CreateIndexQueryBuilder.CreateIndexTemplate(group, "OptA4", databaseGateway)
				.SetQueryName("BuildAccessDirectionOptimizationIndexes_OptA4")
				.SetShowIndexExistsAssert(false)
				.AddFields(SystemFields.ObjectAccessID);
			batch.AddQuery(optA4IndexBuilder);

			// При мигратии функционально-ориентированных индекса в include-ориентированный,
			// между DropConstraintsOrIndexesForUpgradeHandler(вызывается в CreateParameterGroupsHandler)
			// и CreateParameterGroupsHandler нужно вызвать мигратор.
			if (databaseGateway.Features.IsSupported_IncludeInIndexes)
			{
				optA3IndexBuilder.AddIncludeFields(SystemFields.ObjectPrototypeID, SystemFields.ObjectID, SystemFields.ObjectAccessID);
				optA4IndexBuilder.AddIncludeFields(SystemFields.ObjectID);
				// Stage columns are included only for groups with stages, matching the ObjectStage
				// and FileStage indexes queued for Complex groups above.
				if (group.SupportsStages)
				{
					optA4IndexBuilder.AddIncludeFields(SystemFields.ObjectStage);
					optA4IndexBuilder.AddIncludeFields(SystemFields.FileStage);
				}
			}
		}

		internal static void AddLogicalObjectGuidIndex(DatabaseGateway databaseGateway, ParameterGroup group, Batch batch, SystemFields[] additionalFields = default(SystemFields[]))
		{
			// A null or empty array falls back to ObjectID plus MasterObjectID. So passing nothing
			// and passing exactly that pair produce the same index.
			if (additionalFields.IsNullOrEmpty())
			{
				//В группе по умолчанию колонка будет объединением Master + ObjectID, но не для компонентов группы-связи.
				additionalFields = new[] { SystemFields.ObjectID, SystemFields.MasterObjectID };
			}

			//Для обычной группы без поддержки ревизий не знаю как видоизменится индекс.
			//Лучше расписать конкретизные цифры и оставить старый индекс для них.
			if (!group.SupportsRevisions
				|| additionalFields.Any(x => x != SystemFields.ObjectID && x != SystemFields.MasterObjectID))
			{
				return;
			}

			var builder = CreateIndexQueryBuilder.Create(group, SystemFields.LogicalObjectGuid, databaseGateway, true);
			builder.ShowIndexExistsAssert = false;
			// The extra columns come after LogicalObjectGuid in the order given, so the leading
			// column is always LogicalObjectGuid.
			builder.AddFields(additionalFields.Select(x => x.EnumToString()));

			batch.AddQuery(builder);
		}

		internal static void RemoveOldLogicalObjectGuidIndex(DatabaseGateway databaseGateway, ParameterGroup group, Batch batch)
		{
			// Groups without revisions never receive a LogicalObjectGuid index from this class, so
			// there is nothing to drop for them.
			if (!group.SupportsRevisions)
			{
				return;
			}

			//Старый индекс есть только с поддержкой ревизий, для части группы, но без компонента Master.
			var logicalObjectGuidIndex = DbSystemObjectsNameFactory.GenerateIndexName(databaseGateway, group, SystemFields.LogicalObjectGuid.ToString(), true);
			var tableName = databaseGateway.Naming.GetTableName(group.TableName);
			var query = new DropIndexQueryBuilder(tableName, logicalObjectGuidIndex, true, databaseGateway);
			batch.AddQuery(query);
		}

		internal static void BuildSystemParameterIndex(DatabaseGateway databaseGateway, ParameterGroup group, SystemFields field, Batch batch)
		{
			if (databaseGateway == null)
				throw new ArgumentNullException("databaseGateway");
			if (group == null)
				throw new ArgumentNullException("group");
			if (batch == null)
				throw new ArgumentNullException("batch");

			var builder = CreateIndexQueryBuilder.CreateIndexTemplate(group, field.EnumToString(), databaseGateway);
			builder.ShowIndexExistsAssert = false;
			builder.AddField(field);
			batch.AddQuery(builder);
		}

		internal static void BuildParameterIndex(DatabaseGateway databaseGateway,
			ParameterGroup group,
			ParameterInfo parameter,
			List<Batch> batches)
		{
            if (databaseGateway == null)
                throw new ArgumentNullException("databaseGateway");
            if (group == null)
                throw new ArgumentNullException("group");
            if (parameter == null)
                throw new ArgumentNullException("parameter");
            if (batches == null)
                throw new ArgumentNullException("batches");

            // An index is queued only when the parameter is marked indexed and can be indexed.
            // Otherwise the batch list is left unchanged.
            if (parameter.IsIndexed && parameter.CanBeIndexed)
            {
                string systemParameterName = parameter.FieldName;
                var builder = CreateIndexQueryBuilder.CreateIndexTemplate(group, systemParameterName, databaseGateway, true);
                // The column name goes through the naming service. The index name, by contrast, is
                // built from the raw FieldName.
                builder.AddField(databaseGateway.Naming.GetFieldName(parameter.FieldName), "ASC", true, true);
                builder.ShowIndexExistsAssert = false;
                // The description identifies the group and parameter captions for the batch that
                // holds this single index.
                string batchDescription = $"'{group.Caption}'.BuildParameterIndex('{parameter.Caption}')";
                AddQueryToBatchesList(databaseGateway, batches, builder, batchDescription);
            }
		}

		internal static void DropParameterIndex(DatabaseGateway databaseGateway, ParameterGroup group,
			ParameterInfo parameter, List<Batch> batches)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(databaseGateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);
			ArgumentsValidator.ThrowIfParameterIsNull(parameter);
			if (batches == null)
			{
				throw new ArgumentNullException("batches");
			}

			// The name uses the same group, FieldName and flag as BuildParameterIndex. This keeps
			// the drop aimed at the index that method creates.
			var indexName = DbSystemObjectsNameFactory.GenerateIndexName(databaseGateway, group, parameter.FieldName, true);

			AddQueryToBatchesList(databaseGateway, batches,
				new DropIndexQueryBuilder(group.TableName, indexName, false, databaseGateway),
				String.Empty);
		}

		/// <summary>
		/// Создает на текущей таблице системные индексы
		/// </summary>
		/// <param name="databaseGateway">Текущее подключение к базе данных.</param>
		/// <param name="linkGroup">Группа данных, для которой создаются индексы.</param>
		/// <param name="batch">Пакет запросов на создание индексов.</param>
		internal static void BuildLinkSystemIndexes(DatabaseGateway databaseGateway, ParameterGroup linkGroup, Batch batch)
		{
			if (databaseGateway == null)
				throw new ArgumentNullException("databaseGateway");
            if (linkGroup == null)
                throw new ArgumentNullException(nameof(linkGroup));
            if (batch == null)
                throw new ArgumentNullException("batch");


            CreateIndexQueryBuilder builder = CreateIndexQueryBuilder.CreateIndexTemplate(linkGroup, LinkSystemFields.MasterID.EnumToString(), databaseGateway, true);
			builder.QueryName = "BuildLinkSystemIndexes_MasterID";
			builder.ShowIndexExistsAssert = false;
			builder.AddField(LinkSystemFields.MasterID);
			batch.AddQuery(builder);

			builder = CreateIndexQueryBuilder.CreateIndexTemplate(linkGroup, LinkSystemFields.SlaveID.EnumToString(), databaseGateway, true);
			builder.QueryName = "BuildLinkSystemIndexes_SlaveID";
			builder.ShowIndexExistsAssert = false;
			builder.AddField(LinkSystemFields.SlaveID);
			batch.AddQuery(builder);
		}

		/// <summary>
		/// Queues the composite indexes that serve link reads beyond the primary key, which leads
		/// with the master columns: reads from the slave side (slave id and version, then master id
		/// and version) and, for desktop links, reads of one master within client views. Only
		/// columns the link table is created with are used. Each index goes into its own batch of
		/// the list.
		/// </summary>
		internal static void BuildLinkOptimizationIndexes(DatabaseGateway databaseGateway, ParameterGroup linkGroup, List<Batch> batches)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(databaseGateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(linkGroup);
			if (batches == null)
				throw new ArgumentNullException(nameof(batches));

			var slaveIndex = CreateIndexQueryBuilder.CreateIndexTemplate(linkGroup, "SlaveVerMasterVer", databaseGateway)
				.SetQueryName("BuildLinkOptimizationIndexes_SlaveVerMasterVer")
				.SetShowIndexExistsAssert(false)
				.AddFields(LinkSystemFields.SlaveID, LinkSystemFields.SlaveVersion, LinkSystemFields.MasterID, LinkSystemFields.MasterVersion);
			AddQueryToBatchesList(databaseGateway, batches, slaveIndex, $"'{linkGroup.Caption}'.BuildLinkOptimizationIndexes(SlaveVerMasterVer)");

			if (linkGroup.SupportsDesktop)
			{
				var viewsIndex = CreateIndexQueryBuilder.CreateIndexTemplate(linkGroup, "MasterViews", databaseGateway)
					.SetQueryName("BuildLinkOptimizationIndexes_MasterViews")
					.SetShowIndexExistsAssert(false)
					.AddFields(LinkSystemFields.MasterID, LinkSystemFields.AddedClientViewID, LinkSystemFields.DeletedClientViewID);
				AddQueryToBatchesList(databaseGateway, batches, viewsIndex, $"'{linkGroup.Caption}'.BuildLinkOptimizationIndexes(MasterViews)");
			}
		}

		/// <summary>
		/// создает первичный ключ как системный кластерный индекс
		/// </summary>
		[DatabasePlatform(DatabaseEngine.AllSupported)]
		internal static void BuildLinkClusteredIndex(DatabaseGateway databaseGateway, ParameterGroup linkGroup, Batch batch)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(databaseGateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(linkGroup);

			if (batch == null)
			{
				throw new ArgumentNullException("batch");
			}

			string tableName = linkGroup.TableName;

			// An existing primary key is read from the live database while the batch is being
			// built. If one exists, a drop is queued before the create, because a table holds only
			// one primary key.
			PrimaryKey primaryKey = GetPrimaryKeysQueryBuilder.GetPrimaryKey(databaseGateway, tableName);
			if (primaryKey != null)
			{
				// Нужно удалить старый PK
				var dropQuery = new DeletePrimaryKeyQueryBuilder(primaryKey.TableName, primaryKey.KeyName, databaseGateway);
				batch.AddQuery(dropQuery);
			}

			// The base key always has these six columns, in this order. The optional version and
			// direction columns can only be appended after them.
			var keys = new List<string>
			{
				LinkSystemFields.MasterID.EnumToString(),
				LinkSystemFields.SlaveID.EnumToString(),
				LinkSystemFields.AddedClientViewID.EnumToString(),
				LinkSystemFields.DeletedClientViewID.EnumToString(),
				LinkSystemFields.CreatedChangelistID.EnumToString(),
				LinkSystemFields.DeletedChangelistID.EnumToString()
			};

			// Полный вариант
			if (linkGroup.SupportsDesktop || _columnsCache.CheckColumnExists(databaseGateway, tableName, LinkSystemFields.MasterVersion))
				keys.Add(LinkSystemFields.MasterVersion.EnumToString());
			if (linkGroup.SupportsDesktop || _columnsCache.CheckColumnExists(databaseGateway, tableName, LinkSystemFields.SlaveVersion))
				keys.Add(LinkSystemFields.SlaveVersion.EnumToString());
			if (linkGroup.IsAsymmetricLink || _columnsCache.CheckColumnExists(databaseGateway, tableName, LinkSystemFields.Direction))
				keys.Add(LinkSystemFields.Direction.EnumToString());

			// The key name depends on the server type and version, the table, and the group's
			// numeric key. As a result, rebuilding the same group on the same server produces the
			// same name.
			var primaryKeyName = DbSystemObjectsNameFactory.PrimaryKey(databaseGateway.DatabaseServer, databaseGateway.ServerVersion, tableName, ((DataPrimaryKey)linkGroup.Key).Id);
			//Добавляем новый PK. При этом старый сразу же удаляется
			var createQuery = CreatePrimaryKeyQueryBuilder.Create(databaseGateway, tableName, primaryKeyName, keys).SetQueryName("BuildLinkClusteredIndex");
			batch.AddQuery(createQuery);
		}

		/// <summary>
		///  создает внешний ключ между мастером и текущей группой
		/// </summary>
		internal static void BuildLinkForeingKey(DatabaseGateway databaseGateway, ParameterGroup masterGroup, ParameterGroup linkGroup, Batch batch)
		{
			if (batch == null)
			{
				throw new ArgumentNullException("batch");
			}

			CreateForeignKeyQueryBuilder foreignKeyQueryBuilder = BuildLinkForeingKeyQuery(databaseGateway, masterGroup, linkGroup);

			batch.AddQuery(foreignKeyQueryBuilder);
		}

		/// <summary>
		/// создает внешний ключ между мастером и текущей группой
		/// </summary>
		internal static CreateForeignKeyQueryBuilder BuildLinkForeingKeyQuery(DatabaseGateway databaseGateway, ParameterGroup masterGroup, ParameterGroup linkGroup)
		{
			if (databaseGateway == null)
				throw new ArgumentNullException("databaseGateway");
			if (masterGroup == null)
				throw new ArgumentNullException("masterGroup");
            if (linkGroup == null)
                throw new ArgumentNullException("linkGroup");

            // The master group must be the one this link group points to. A mismatch throws before
            // any name or query is built.
            if (linkGroup.MasterGroupId != ((DataPrimaryKey)masterGroup.Key).Id)
				throw new InvalidOperationException();

			string constraintName = DbSystemObjectsNameFactory.ForeignKey(databaseGateway.Schema, databaseGateway.DatabaseServer, databaseGateway.ServerVersion, linkGroup, linkGroup.MasterGroupId);
			// The name is built from the link group id and the master group id. For example, link
			// group 12 with master group 5 gives "BU_FK_12_5".
			string oldTriggerName = $"BU_FK_{((DataPrimaryKey)linkGroup.Key).Id}_{linkGroup.MasterGroupId}";

			string masterTableName = databaseGateway.Naming.GetTableName(masterGroup.TableName);
			string tableName = databaseGateway.Naming.GetTableName(linkGroup.TableName);

			var builder = new CreateForeignKeyQueryBuilder(masterTableName, tableName, databaseGateway)
			{
				Name = databaseGateway.Naming.GetConstraintName(constraintName),
				OldTriggerName = oldTriggerName
			};

			// In MasterLink groups the master object is referenced through the Master column. All
			// other groups reference it through ObjectID.
			var masterViewIdField = SystemFields.ObjectID;

			if (linkGroup.GroupType == ParameterGroupType.Link)
			{
				masterViewIdField = SystemFields.Master;
			}

			// Each pair is (master column, link column): ObjectID maps to ObjectID, or to Master
			// for MasterLink. View and version map to the same-named columns, so the master table
			// needs a key over all three.
			// An objects list's rows name their master by its Id (MasterId, as the records writer
			// fills it); the master's ObjectID, view and version are no key of its table.
			if (linkGroup.GroupType == ParameterGroupType.TableOneToMany)
			{
				builder.AddFields(SystemFields.Id, SystemFields.MasterId);
			}
			else
			{
				builder.AddFields(SystemFields.ObjectID, masterViewIdField);
				builder.AddFields(SystemFields.ObjectViewID, SystemFields.ObjectViewID);
				builder.AddFields(SystemFields.ObjectVersion, SystemFields.ObjectVersion);
			}

			//После выставления на одной из ревизий пункта Editable мастера на одиночную настройку мастер перестает быть обязателен в связи.
			//Попытка отменить по кнопке Отменить успехом не увенчалась. По идее, это не очень критично, т.к. в любом случае каждая ревизия имеет обязательность значений из мастера.
			//При установке ссылки приложение проверяет это обстоятельство.
			// Смотрим ParameterGroupIsMostCommon.
			builder.DeleteAction = ForeignKeyActionType.Cascade;

			// Deleting or changing a master row cascades to the link rows. The link rows therefore
			// never outlive or diverge from the master row they refer to.
			builder.UpdateAction = ForeignKeyActionType.Cascade;

			return builder;
		}

		/// <summary>
		/// Добавляет запрос в список batch'ей для выполнения в базе данных
		/// </summary>
		/// <param name="database">подключение к БД</param>
		/// <param name="batches">список запросов</param>
		/// <param name="query">добавляемый запрос</param>
		/// <param name="batchDescription">свойство Description у batch</param>
		private static void AddQueryToBatchesList(DatabaseGateway database, List<Batch> batches,
			Query query, string batchDescription)
		{
			// Each call creates a new batch with a single query. Every parameter index is created
			// or dropped in its own batch, under its own description.
			var batch = new Batch(database);
			batch.Description = batchDescription;
			batch.AddQuery(query);
			batches.Add(batch);
		}
	}
}
