/*
 * Moves the objects of one reference into another reference inside the database, using INSERT ...
 * SELECT and UPDATE statements built by query builders. It then carries over their hierarchy,
 * state parameters, process and resource links, executers and executer comments. The main copy
 * shifts each Id by an offset taken from the target's next free Id, keeps each ObjectGuid
 * unchanged and stores the class id negated; three updates then map those negative values onto
 * target classes. Every later step finds a copied object's new Id by joining old and new rows on
 * that shared ObjectGuid, so the main copy must run first, and executer rows must be copied before
 * their links and comments. The conversion stops early when the source reference is missing or
 * empty, or when the main copy inserts no rows.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    using System;
    using System.Linq;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.DatabaseObjects.Gateways;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.DatabaseObjects;
    using static SelroLia.DOCs.DatabaseObjects.Fields;
    using SelroLia.DOCs.DatabaseToolkit.Properties;

    /// <summary>
    /// Действие, преобразующее набор данных "Действия процесса" из версии 15.0 в формат версии 15.1.
    /// </summary>
    public class ConvertProcessActionsAction : SetupAction
    {
        /// <summary>
        /// Ключи параметров, типов и групп параметров из набора данных "Действия процесса".
        /// </summary>
        private static class Keys
        {
            // Справочник

            public static readonly Guid OldReference = new Guid("423839f0-4705-4252-b8c1-011a938ef21f"); // Действия процесса
            public static readonly Guid NewReference = new Guid("60e48c95-9d85-4a04-8bed-795bc65b61a4"); // Действия жизненного цикла

            // Виды

#pragma warning disable 1591
            public static readonly Guid OldBaseClass = new Guid("2caef7b0-9491-4370-b5ef-ebb136039dd3"); // Действие процесса
            /// <summary>
            /// Old and new keys come in pairs: each Old key is looked up in the old reference tree
            /// or class tree, and its New partner is looked up in the new one.
            /// </summary>
            public static readonly Guid NewBaseClass = new Guid("12403062-4e7e-4e59-b8a0-55821f1e4698"); // Действие

            /// <summary>
            /// The start and state pairs are matched by Guid in the class-tree lists to remap
            /// copied rows, and any other old class falls back to the new base class.
            /// </summary>
            public static readonly Guid OldStartClass = new Guid("40ac028f-0c8e-4cab-8d00-eb8356391672"); // Действие запуска процесса
            public static readonly Guid NewStartClass = new Guid("10a2f0f3-3947-4bcf-8bfd-b27dcf7d7d04"); // Действие запуска процесса

            public static readonly Guid OldStateClass = new Guid("54397b32-057e-4fba-9cf6-e1b13785b81f"); // Изменение состояния объекта
            public static readonly Guid NewStateClass = new Guid("ed731de4-2568-4148-94c8-a15634a0303b"); // Изменение состояния объекта
#pragma warning restore 1591

            // Группы параметров

            public static readonly Guid OldHierarchy = new Guid("7ff69f8c-8e8c-41bf-8ea3-fec2dd199a02"); // Иерархия
            /// <summary>
            /// Rows of this group link a child object to its parent, and both ids are remapped to
            /// the moved objects when the rows are copied.
            /// </summary>
            public static readonly Guid NewHierarchy = new Guid("19117145-9f58-4171-8953-eb0055f2f442"); // Иерархия

            // Параметры

            #region Группа "Действие процесса"

            public static readonly Guid OldBranchName = new Guid("d672fa61-d361-4cf6-9997-a02e79b28ade"); // Маршрут
            /// <summary>
            /// Branch name and branch code are copied from old hierarchy rows into the new
            /// hierarchy rows.
            /// </summary>
            public static readonly Guid NewBranchName = new Guid("7262c658-11ed-4c25-959a-6b536945efd9"); // Маршрут

            public static readonly Guid OldBranchGuid = new Guid("29d010ac-9afa-4393-89e6-692344f6604c"); // Код маршрута
            public static readonly Guid NewBranchGuid = new Guid("dc7e8cf0-8e5f-4869-b81b-f5f6c0716d6a"); // Код маршрута

            /// <summary>
            /// Name, start time and end time are copied by the main insert together with the system
            /// fields.
            /// </summary>
            public static readonly Guid OldName = new Guid("60c0c791-4721-4851-b077-3c1434bf5289"); // Имя процесса
            public static readonly Guid NewName = new Guid("9184d80e-7707-4c62-aed2-f2fdda779b57"); // Имя процесса

            public static readonly Guid OldStartTime = new Guid("7ad137a2-5c6f-4044-9c52-ede6049ff1c9"); // Время запуска процесса
            public static readonly Guid NewStartTime = new Guid("2b2321d5-c4bc-4a8a-8820-7c31d1b2564a"); // Время запуска процесса

            public static readonly Guid OldEndTime = new Guid("3a2b3d9f-3f96-4b0e-9d21-6487660f7181"); // Время завершения процесса
            public static readonly Guid NewEndTime = new Guid("eef93b06-8ec7-472f-acfc-cc1b2ee7a12f"); // Время завершения процесса
            #endregion Группа "Действие процесса"

            #region Группа "Состояние объекта"

            /// <summary>
            /// State rows share the Id of the object they belong to, so copying them only needs the
            /// object's new Id.
            /// </summary>
            public static readonly Guid OldStateParams = new Guid("ca7ffbc2-c6f8-474e-bb3e-6bf38c89f102"); // Группа "Состояние объекта"
            public static readonly Guid NewStateParams = new Guid("9cb2da09-f671-436d-9797-2e5d0eaf868e"); // Группа "Состояние объекта"

            public static readonly Guid OldStateName = new Guid("5545d203-8040-4d4d-9d4d-d1e5b0b66640"); // Имя состояния
            public static readonly Guid NewStateName = new Guid("abd8454a-98cd-4d77-9445-1c8ad62b0f04"); // Имя состояния

            public static readonly Guid OldStateGuid = new Guid("e60b4feb-055e-4a05-a21d-3ff0c25ec85c"); // Код состояния
            public static readonly Guid NewStateGuid = new Guid("9045a6ad-b3d6-4420-967a-29e7b69289f9"); // Код состояния
            #endregion Группа "Состояние объекта"

            #region Группы ссылок

            /// <summary>
            /// The process link is copied with its source and target swapped.
            /// </summary>
            public static readonly Guid OldProcessLink = new Guid("a4db6fd0-a4d1-4c5e-9972-895da45c288c");  // Процесс
            public static readonly Guid NewProcessLink = new Guid("56cf584b-7206-47d1-9aa8-81faf7484dc8");    // Процесс действия жизненного цикла

            /// <summary>
            /// Resource links are stored in the shared cross-link table, not in a table of their
            /// own.
            /// </summary>
            public static readonly Guid OldResourcesLink = new Guid("48b1ac8e-58a5-4b5a-bd2a-e103f5670a74"); // Связанные ресурсы
            public static readonly Guid NewResourcesLink = new Guid("87d5682a-8645-4d28-92c3-45f8c9ba7037"); // Связанные ресурсы
            #endregion Группы ссылок

            #region Группа "Исполнители"

            public static readonly Guid OldExecuters = new Guid("5a413bbb-5583-4eb6-ba9d-e4a19fd6074f"); // Исполнители
            public static readonly Guid NewExecuters = new Guid("3f93b7c3-fdf2-4411-b342-dba16f927576"); // Исполнители

            /// <summary>
            /// The executer name and the comments group have no old partner: the name is filled
            /// from the users table, and the comments group is built from the old executer rows.
            /// </summary>
            public static readonly Guid NewExecuterName = new Guid("d3189512-6c9f-427a-a154-c97b5395db9e"); // Имя исполнителя

            public static readonly Guid NewExecuterComments = new Guid("bb1db87b-54d1-4f13-bec8-efdc612b6c0d"); // Комментарии исполнителей

            public static readonly Guid OldExecuterLink = new Guid("260b2c40-5902-43ec-a83f-1474619447a8"); // Исполнитель
            public static readonly Guid NewExecuterLink = new Guid("07d428d2-a222-4b2f-b4b9-a936b437cc80"); // Исполнитель

            /// <summary>
            /// In the old data the comment is a column of the executer row, while in the new data
            /// it becomes a separate row in the comments group.
            /// </summary>
            public static readonly Guid OldExecuterComment = new Guid("de917c1c-adaa-4a8c-8599-9738fe011191"); // Комментарий
            public static readonly Guid NewExecuterComment = new Guid("339f97b6-742e-47f7-b7ee-7becc08143c8"); // Комментарий
            #endregion Группа "Исполнители"
        }

        /// <inheritdoc />
        public ConvertProcessActionsAction()
        { }

        /// <inheritdoc />
        protected override void Run(DatabaseSession session)
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            ClassesGateway classesGateway = new ClassesGateway(Database, DefaultSession);

            // The old tree is loaded with all slave links, whereas the new tree is loaded with
            // member links only; the groups for each later step are found in these trees with
            // Find.
            ParameterGroupCollection oldReferenceTree = parameterGroupsGateway.GetParameterGroupTree(
                new GuidKey(0, Keys.OldReference), ParameterGroupsGateway.IncludeSlaveLinks.All);

            // Если не существует или пусто старый справочник, ничего не делаем
            if (oldReferenceTree == null || oldReferenceTree.Count == 0)
                return;

            ParameterGroupCollection newReferenceTree = parameterGroupsGateway.GetParameterGroupTree(
                new GuidKey(0, Keys.NewReference), ParameterGroupsGateway.IncludeSlaveLinks.OnlyMemberLinks);

            ParameterGroup oldReference = oldReferenceTree.GetMasterGroup();
            // The class trees under each base class serve two purposes: their Id lists filter the
            // main copy, and their Guid-to-Id pairs drive the class remapping below.
            var oldBaseClassIds = classesGateway.GetClassTree(Keys.OldBaseClass, oldReference.Key.Id);
            ParameterGroup newReference = newReferenceTree.GetMasterGroup();
            var newBaseClassIds = classesGateway.GetClassTree(Keys.NewBaseClass, newReference.Key.Id);

            // Переносим все объекты из старого справочника в новый
            int startId = ReferenceGateway.GetNewObjectId(newReference, parameterGroupsGateway) - 1;
            // startId is one less than the target's next free Id, so old Id n becomes n + startId;
            // with a next free Id of 101, startId is 100 and old object 5 becomes 105. ClassId is
            // written negated (old class 7 becomes -7), so copied rows stay apart from real target
            // class ids until the updates below remap them. Only actual rows whose class lies in
            // the old base class tree are copied. If no rows are inserted, the method returns and
            // no dependent data is moved.
            if (
                InsertSelectQueryBuilder
                    .Create(Table(newReference), Table(oldReference), Database)
                    // Не на Field(SystemFields.Id) - +, т.к. будет неверно, если 0
                    .SetFieldValue(SystemFields.Id, startId.Equals(0) ? Field(SystemFields.Id) : Field(SystemFields.Id) + " + " + startId)
                    .SetFieldValue(SystemFields.ObjectGuid)
                    .SetFieldValue(SystemFields.IsDeleted)
                    .SetFieldValue(SystemFields.IsActual)
                    .SetFieldValue(SystemFields.ModifiedBy)
                    .SetFieldValue(SystemFields.Version)
                    .SetFieldValue(SystemFields.SubVersion)
                    .SetFieldValue(SystemFields.CreatedBy)
                    .SetFieldValue(SystemFields.ModifiedWhen)
                    .SetFieldValue(SystemFields.CreatedWhen)
                    .SetFieldValue(SystemFields.Owner)
                    .SetFieldValue(SystemFields.ClassId, "-" + Field(SystemFields.ClassId))
                    .SetFieldValue(SystemFields.SecurityObjectGuid)
                    .SetFieldValue(
                        newReference.Parameters.Find(Keys.NewName), oldReference.Parameters.Find(Keys.OldName))
                    .SetFieldValue(
                        newReference.Parameters.Find(Keys.NewStartTime), oldReference.Parameters.Find(Keys.OldStartTime))
                    .SetFieldValue(
                        newReference.Parameters.Find(Keys.NewEndTime), oldReference.Parameters.Find(Keys.OldEndTime))
                    .WithTerm(SystemFields.IsActual, "=", 1)
                    .WithOneOfTerm(SystemFields.ClassId, oldBaseClassIds.Select(k => k.Id))
                    .ExecuteNonQuery(false) == 0)
                return;

            // Переустанавливаем виды перенесённых объектов
            UpdateQueryBuilder.Create(newReference, Database)
                .SetFieldValue(SystemFields.ClassId, newBaseClassIds.Find(k => k.Guid == Keys.NewStartClass).Id)
                .WithTerm(SystemFields.ClassId, "=", "-" + oldBaseClassIds.Find(k => k.Guid == Keys.OldStartClass).Id)
                .ExecuteNonQuery(false);
            // Each remap finds the stored value "-" plus the old class Id and replaces it with the
            // Id of the matching new class.
            UpdateQueryBuilder.Create(newReference, Database)
                .SetFieldValue(SystemFields.ClassId, newBaseClassIds.Find(k => k.Guid == Keys.NewStateClass).Id)
                .WithTerm(SystemFields.ClassId, "=", "-" + oldBaseClassIds.Find(k => k.Guid == Keys.OldStateClass).Id)
                .ExecuteNonQuery(false);
            // This update must run after the two specific remaps. It turns every ClassId still
            // negative, meaning any other class from the old tree, into the new base class; if it
            // ran first, it would also catch the start and state rows.
            UpdateQueryBuilder.Create(newReference, Database)
                .SetFieldValue(SystemFields.ClassId, newBaseClassIds.Find(k => k.Guid == Keys.NewBaseClass).Id)
                .WithTerm(SystemFields.ClassId, "<", 0) // После переноса отрицательные значения (другие виды) надо исключить
                .ExecuteNonQuery(false);

            // Переносим иерархию между новыми действиями жизненного цикла
            ParameterGroup oldHierarchy = oldReferenceTree.Find(Keys.OldHierarchy);
            // When the old tree has no hierarchy group, nothing is copied, and the new hierarchy
            // group is looked up only inside this branch.
            if (oldHierarchy != null)
            {
                // Добавляем иерархию
                ParameterGroup newHierarchy = newReferenceTree.Find(Keys.NewHierarchy);
                var copyHierarchy =
                    InsertSelectQueryBuilder.Create(Table(newHierarchy), Table(oldHierarchy, "source"), Database);
                // Two joins with distinct suffixes resolve the child Id and the ParentId
                // separately. A row is copied only when both point to actual objects present in
                // both references. With offset 100, a row for old object 5 under old parent 2
                // becomes object 105 under parent 102.
                AddOldToNewIdJoin(copyHierarchy, SystemFields.Id, oldReference, newReference, "_child");
                AddOldToNewIdJoin(copyHierarchy, SystemFields.ParentId, oldReference, newReference, "_parent");
                // Each hierarchy row is keyed by its child's new Id, and its system fields and
                // branch values come from the source row. IsActual is set to 1 because only actual
                // source rows are selected.
                copyHierarchy
                    .SetFieldValue(SystemFields.Id, Field("new_child", SystemFields.Id))
                    .SetFieldValue(SystemFields.ObjectGuid, Field("source", SystemFields.ObjectGuid))
                    .SetFieldValue(SystemFields.IsDeleted, Field("source", SystemFields.IsDeleted))
                    .SetFieldValue(SystemFields.IsActual, "1")
                    .SetFieldValue(SystemFields.ModifiedBy, Field("source", SystemFields.ModifiedBy))
                    .SetFieldValue(SystemFields.Version, Field("source", SystemFields.Version))
                    .SetFieldValue(SystemFields.SubVersion, Field("source", SystemFields.SubVersion))
                    .SetFieldValue(SystemFields.ParentId, Field("new_parent", SystemFields.Id))
                    .SetFieldValue(SystemFields.SortOrder, Field("source", SystemFields.SortOrder))
                    .SetFieldValue(
                        newHierarchy.Parameters.Find(Keys.NewBranchGuid),
                        Field("source", oldHierarchy.Parameters.Find(Keys.OldBranchGuid)))
                    .SetFieldValue(
                        newHierarchy.Parameters.Find(Keys.NewBranchName),
                        Field("source", oldHierarchy.Parameters.Find(Keys.OldBranchName)))
                    .WithTerm("source", SystemFields.IsActual, "=", 1);
                copyHierarchy.ExecuteNonQuery(false);
            }

            // Переносим группу параметров "Состояние объекта"
            ParameterGroup oldStateParams = oldReferenceTree.Find(Keys.OldStateParams);
            if (oldStateParams != null)
            {
                ParameterGroup newStateParams = newReferenceTree.Find(Keys.NewStateParams);
                var copyStateParams = InsertSelectQueryBuilder.Create(
                    Table(newStateParams), Table(oldStateParams, "source"), Database);
                // A state row's Id is the object's Id, so this one join maps the source row
                // straight to the moved object's new Id.
                AddOldToNewIdJoin(copyStateParams, SystemFields.Id, oldReference, newReference);
                // IsDeleted, ModifiedBy, Version and SubVersion are taken from the moved object
                // (alias "new") rather than from the source state row, so they match that object.
                // Only the state name and code come from the source.
                copyStateParams
                    .SetFieldValue(SystemFields.Id, Field("new", SystemFields.Id))
                    .SetFieldValue(SystemFields.IsDeleted, Field("new", SystemFields.IsDeleted))
                    .SetFieldValue(SystemFields.IsActual, "1")
                    .SetFieldValue(SystemFields.ModifiedBy, Field("new", SystemFields.ModifiedBy))
                    .SetFieldValue(SystemFields.Version, Field("new", SystemFields.Version))
                    .SetFieldValue(SystemFields.SubVersion, Field("new", SystemFields.SubVersion))
                    .SetFieldValue(
                        newStateParams.Parameters.Find(Keys.NewStateName),
                        Field("source", oldStateParams.Parameters.Find(Keys.OldStateName)))
                    .SetFieldValue(
                        newStateParams.Parameters.Find(Keys.NewStateGuid),
                        Field("source", oldStateParams.Parameters.Find(Keys.OldStateGuid)))
                    .WithTerm("source", SystemFields.IsActual, "=", 1);
                copyStateParams.ExecuteNonQuery(false);
            }

            // Переносим связь "Процесс"
            ParameterGroup oldProcessLink = oldReferenceTree.Find(Keys.OldProcessLink);
            if (oldProcessLink != null)
            {
                ParameterGroup newProcessLink = newReferenceTree.Find(Keys.NewProcessLink);
                var copyProcessLink = InsertSelectQueryBuilder.Create(
                    Table(newProcessLink), Table(oldProcessLink, "source"), Database);
                // In the old link table the action is the link's target, so the join resolves
                // TargetId. The new row reverses the direction: the moved action becomes the
                // source and the old SourceId becomes the target, with class ids and versions
                // swapped to match. With offset 100, an old link from 12 to action 5 becomes a
                // link from 105 to 12, and SourceSubVersion comes from the moved object.
                AddOldToNewIdJoin(copyProcessLink, LinkSystemFields.TargetId, oldReference, newReference);
                copyProcessLink
                    .SetFieldValue(LinkSystemFields.SourceId, Field("new", SystemFields.Id))
                    .SetFieldValue(LinkSystemFields.TargetId, Field("source", LinkSystemFields.SourceId))
                    .SetFieldValue(LinkSystemFields.SourceClassId, Field("source", LinkSystemFields.TargetClassId))
                    .SetFieldValue(LinkSystemFields.TargetClassId, Field("source", LinkSystemFields.SourceClassId))
                    .SetFieldValue(LinkSystemFields.SourceVersion, Field("source", LinkSystemFields.TargetVersion))
                    .SetFieldValue(LinkSystemFields.SourceSubVersion, Field("new", SystemFields.SubVersion))
                    .SetFieldValue(LinkSystemFields.TargetVersion, Field("source", LinkSystemFields.SourceVersion));
                copyProcessLink.ExecuteNonQuery(false);
            }

            // Переносим связь "Ресурсы"
            ParameterGroup oldResourcesLink = oldReferenceTree.Find(Keys.OldResourcesLink);
            if (oldResourcesLink != null)
            {
                ParameterGroup newResourcesLink = newReferenceTree.Find(Keys.NewResourcesLink);
                // Resource links live in the shared cross-link table, so rows are read from and
                // written back to the same table. The filters select only rows of the old link
                // group whose source class is the old reference. The copies get the new link group
                // id, the new reference id as source class, and the moved object's Id as source.
                var copyResourcesLink = InsertSelectQueryBuilder.Create(
                    Table(SystemTables.CrossLinks), Table(SystemTables.CrossLinks, "source"), Database);
                AddOldToNewIdJoin(copyResourcesLink, CrossLinks.SourceId, oldReference, newReference);
                copyResourcesLink
                    .SetFieldValue(CrossLinks.LinkGroupId, newResourcesLink.Key.Id.ToString())
                    .SetFieldValue(CrossLinks.SourceClassId, newReference.Key.Id.ToString())
                    .SetFieldValue(CrossLinks.SourceId, Field("new", SystemFields.Id))
                    .SetFieldValue(CrossLinks.TargetClassId, Field("source", CrossLinks.TargetClassId))
                    .SetFieldValue(CrossLinks.TargetId, Field("source", CrossLinks.TargetId))
                    .SetFieldValue(CrossLinks.SourceVersion, Field("source", CrossLinks.SourceVersion))
                    .SetFieldValue(CrossLinks.SourceSubVersion, Field("source", CrossLinks.SourceSubVersion))
                    .SetFieldValue(CrossLinks.TargetVersion, Field("source", CrossLinks.TargetVersion))
                    .SetFieldValue(CrossLinks.TargetSubVersion, Field("source", CrossLinks.TargetSubVersion))
                    .SetFieldValue(CrossLinks.SecurityObjectGuid, Field("source", CrossLinks.SecurityObjectGuid))
                    .WithTerm("source", CrossLinks.LinkGroupId, "=", oldResourcesLink.Key.Id)
                    .WithTerm("source", CrossLinks.SourceClassId, "=", oldReference.Key.Id);
                copyResourcesLink.ExecuteNonQuery(false);
            }

            // Переносим группу "Исполнители"
            ParameterGroup oldExecuters = oldReferenceTree.Find(Keys.OldExecuters);
            if (oldExecuters != null)
            {
                ParameterGroup newExecuters = newReferenceTree.Find(Keys.NewExecuters);
                // newBaseClassIds is reused here for the class tree of the executers group, and
                // its first entry becomes the class of every copied executer.
                newBaseClassIds = classesGateway.GetClassTree(Guid.Empty, newExecuters.Key.Id);

                // Переносим "Исполнители"
                startId = ReferenceGateway.GetNewObjectId(newExecuters, parameterGroupsGateway) - 1;
                // Executer Ids are shifted by this group's own offset, without the zero check used
                // in the main copy. Each executer keeps its source ObjectGuid, which the link and
                // comment copies below use to find its new row. MasterObjectId is mapped to the
                // moved action's new Id, and ModifiedWhen is set to the current time.
                var copyExecuters = InsertSelectQueryBuilder.Create(Table(newExecuters), Table(oldExecuters, "source"), Database);
                AddOldToNewIdJoin(copyExecuters, SystemFields.MasterObjectId, oldReference, newReference);
                copyExecuters
                    .SetFieldValue(SystemFields.Id, Field("source", SystemFields.Id) + " + " + startId)
                    .SetFieldValue(SystemFields.ObjectGuid, Field("source", SystemFields.ObjectGuid))
                    .SetFieldValue(SystemFields.MasterObjectId, Field("new", SystemFields.Id))
                    .SetFieldValue(SystemFields.IsDeleted, Field("new", SystemFields.IsDeleted))
                    .SetFieldValue(SystemFields.IsActual, "1")
                    .SetFieldValue(SystemFields.ModifiedBy, Field("new", SystemFields.ModifiedBy))
                    .SetFieldValue(SystemFields.Version, Field("source", SystemFields.Version))
                    .SetFieldValue(SystemFields.SubVersion, Field("source", SystemFields.SubVersion))
                    .SetFieldValue(SystemFields.CreatedBy, Field("source", SystemFields.CreatedBy))
                    .SetFieldValue(SystemFields.ModifiedWhen, Database.Escape(DateTime.Now))
                    .SetFieldValue(SystemFields.CreatedWhen, Field("source", SystemFields.CreatedWhen))
                    .SetFieldValue(SystemFields.Owner, Field("source", SystemFields.Owner))
                    .SetFieldValue(SystemFields.ClassId, newBaseClassIds[0].Id.ToString()) // Id вида "Исполнитель"
                    .WithTerm("source", SystemFields.IsActual, "=", 1);
                copyExecuters.ExecuteNonQuery(false);

                // Группа "Исполнитель"
                ParameterGroup oldExecuterLink = oldReferenceTree.Find(Keys.OldExecuterLink);
                // The executer links and the name update run only when the old tree contains the
                // executer link group.
                if (oldExecuterLink != null)
                {
                    // Переносим
                    ParameterGroup newExecuterLink = newReferenceTree.Find(Keys.NewExecuterLink);
                    var copyExecuterLink =
                        InsertSelectQueryBuilder.Create(Table(newExecuterLink), Table(oldExecuterLink, "source"), Database);
                    // A link's SourceId points at an executer row, so the mapping goes through the
                    // old and new executer groups rather than the references. All other link
                    // fields are copied unchanged.
                    AddOldToNewIdJoin(copyExecuterLink, LinkSystemFields.SourceId, oldExecuters, newExecuters);
                    copyExecuterLink
                        .SetFieldValue(LinkSystemFields.SourceId, Field("new", SystemFields.Id))
                        .SetFieldValue(LinkSystemFields.TargetId, Field("source", LinkSystemFields.TargetId))
                        .SetFieldValue(LinkSystemFields.SourceClassId, Field("source", LinkSystemFields.SourceClassId))
                        .SetFieldValue(LinkSystemFields.TargetClassId, Field("source", LinkSystemFields.TargetClassId))
                        .SetFieldValue(LinkSystemFields.SourceVersion, Field("source", LinkSystemFields.SourceVersion))
                        .SetFieldValue(LinkSystemFields.SourceSubVersion, Field("source", LinkSystemFields.SourceSubVersion))
                        .SetFieldValue(LinkSystemFields.TargetVersion, Field("source", LinkSystemFields.TargetVersion));
                    copyExecuterLink.ExecuteNonQuery(false);

                    // Переопределяем имя исполнителя
                    ParameterGroup userParams = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true);
                    // This is a correlated subquery: for the current row of the new executers
                    // table, it selects the user Ids that the row's executer links point to.
                    var selectLinks = SelectQueryBuilder.Create(newExecuterLink, "link", Database)
                        .AddField("link", LinkSystemFields.TargetId)
                        .WithTerm("link", LinkSystemFields.SourceId, "=", Table(newExecuters), SystemFields.Id);
                    // The update reads the users table under alias u and sets an executer's name
                    // to the full name of an actual user whose Id appears in that executer's
                    // links.
                    var updateNames = UpdateQueryBuilder.Create(newExecuters, Database);
                    updateNames.FromTable = Table(userParams, "u");
                    updateNames
                        .SetFieldValue(
                            newExecuters.Parameters.Find(Keys.NewExecuterName),
                            Field("u", userParams.Parameters.Find(SystemObjects.UserFullName)))
                        .WithOneOfTerm("u", SystemFields.Id, selectLinks)
                        .WithTerm("u", SystemFields.IsActual, "=", "1");
                    updateNames.ExecuteNonQuery(false);
                }

                // Переносим комментарии исполнителей
                ParameterGroup newExecuterComments = newReferenceTree.Find(Keys.NewExecuterComments);
                // Comments are built from the old executer rows. Each comment row gets an Id
                // shifted by this group's offset, a fresh ObjectGuid, and the new executer as its
                // master.
                startId = ReferenceGateway.GetNewObjectId(newExecuterComments, parameterGroupsGateway) - 1;
                newBaseClassIds = classesGateway.GetClassTree(Guid.Empty, newExecuterComments.Key.Id);
                var copyExecuterComments =
                    InsertSelectQueryBuilder.Create(
                        Table(newExecuterComments), Table(oldExecuters, "source"), Database);
                // This join matches on ObjectGuid, which links each old executer row to its copy
                // only because the executer copy above kept the source ObjectGuid.
                copyExecuterComments.Select.AddJoin(newExecuters, "new").On
                    .AddTerm("new", SystemFields.ObjectGuid, "=", "source", SystemFields.ObjectGuid);
                // A comment row is produced only when both the source executer and the new
                // executer are actual and the old comment is not an empty string, so executers
                // without a comment get no entry.
                copyExecuterComments
                    .SetFieldValue(SystemFields.Id, Field("source", SystemFields.Id) + " + " + startId)
                    .SetFieldValue(SystemFields.ObjectGuid, SysFunc.NewGuid())
                    .SetFieldValue(SystemFields.MasterObjectId, Field("new", SystemFields.Id))
                    .SetFieldValue(SystemFields.IsDeleted, Field("new", SystemFields.IsDeleted))
                    .SetFieldValue(SystemFields.IsActual, "1")
                    .SetFieldValue(SystemFields.ModifiedBy, Field("new", SystemFields.ModifiedBy))
                    .SetFieldValue(SystemFields.Version, Field("source", SystemFields.Version))
                    .SetFieldValue(SystemFields.SubVersion, Field("source", SystemFields.SubVersion))
                    .SetFieldValue(SystemFields.CreatedBy, Field("source", SystemFields.CreatedBy))
                    .SetFieldValue(SystemFields.ModifiedWhen, Database.Escape(DateTime.Now))
                    .SetFieldValue(SystemFields.CreatedWhen, Field("source", SystemFields.CreatedWhen))
                    .SetFieldValue(SystemFields.Owner, Field("source", SystemFields.Owner))
                    .SetFieldValue(SystemFields.ClassId, newBaseClassIds[0].Id.ToString()) // Id вида "Комментарий"
                    .SetFieldValue(
                        newExecuterComments.Parameters.Find(Keys.NewExecuterComment),
                        Field("source", oldExecuters.Parameters.Find(Keys.OldExecuterComment)))
                    .WithTerm("source", SystemFields.IsActual, "=", 1)
                    .WithTerm("new", SystemFields.IsActual, "=", 1)
                    .WithTerm("source", oldExecuters.Parameters.Find(Keys.OldExecuterComment), "<>", Database.Escape(string.Empty));
                copyExecuterComments.ExecuteNonQuery(false);
            }
        }

        /// <summary>
        /// Resolves the old object Id held in oldIdField of the row aliased "source" to the moved
        /// object's new Id. It joins oldReference on its Id, then joins newReference on the
        /// matching ObjectGuid, and callers read the result as Field("new" + suffix, Id). The
        /// suffix lets one query map two fields, and TEnum accepts any of the field enums used
        /// here.
        /// </summary>
        private static void AddOldToNewIdJoin<TEnum>(
            InsertSelectQueryBuilder copyQuery, TEnum oldIdField, ParameterGroup oldReference,
            ParameterGroup newReference, string suffix = "") where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            copyQuery.Select.AddJoin(oldReference, "old" + suffix)
                .On.AddTerm("old" + suffix, SystemFields.Id, "=", "source", oldIdField);
            copyQuery.Select.AddJoin(newReference, "new" + suffix)
                .On.AddTerm("new" + suffix, SystemFields.ObjectGuid, "=", "old" + suffix, SystemFields.ObjectGuid);
            // These WHERE terms require both joined rows to be actual, so source rows that refer
            // to no actual object in both references are left out of the copy.
            copyQuery.Where.AddTerm("old" + suffix, SystemFields.IsActual, "=", 1);
            copyQuery.Where.AddTerm("new" + suffix, SystemFields.IsActual, "=", 1);
        }

        /// <inheritdoc />
        public override bool Visible
        {
            get { return true; }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // The action's display text comes from the resource string rather than from code.
            return Properties.Resources.ProcessActionsDataSetConverting;
        }
    }
}
