using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Методы, добавляющие действия по созданию индексов, необходимых для работы многопоточного обновления кэша прав доступа.
    /// </summary>
    internal class AddActualizeAccessRightsCacheIndexesActions
    {
        /// <summary>
        /// Стандартные названия индексов <see cref="SystemTables.AccessRightsCache"/>.
        /// </summary>
        public class IndexNames
        {
            /// <summary>
            /// Кластерный индекс.
            /// </summary>
            public const string IX_AccessRightsCache_Clustered = "IX_AccessRightsCache_Clustered";
            /// <summary>
            /// Индекс по нужным для поиска полям.
            /// </summary>
            public const string IX_ARC_AccDir = "IX_ARC_AccDir";
            /// <summary>
            /// Индекс по нужным для поиска полям.
            /// </summary>
            public const string IX_ARC_CmdRefAccStg = "IX_ARC_CmdRefAccStg";
            /// <summary>
            /// Индекс по нужным для поиска полям.
            /// </summary>
            public const string IX_ARC_NA01 = "IX_ARC_NA01";
            /// <summary>
            /// Индекс по нужным для поиска полям.
            /// </summary>
            public const string IX_ARC_NA02 = "IX_ARC_NA02";
            /// <summary>
            /// Индекс по нужным для поиска полям.
            /// </summary>
            public const string IX_ARC_NA03 = "IX_ARC_NA03";
            /// <summary>
            /// Индекс по нужным для поиска полям.
            /// </summary>
            public const string IX_ARC_Optimize1 = "IX_ARC_Optimize1";
            /// <summary>
            /// Индекс по нужным для поиска полям.
            /// </summary>
            public const string IX_ARC_RefAccAuthFromRef = "IX_ARC_RefAccAuthFromRef";
            /// <summary>
            /// Индекс по нужным для поиска полям.
            /// </summary>
            public const string IX_ARC_RefAuth = "IX_ARC_RefAuth";
            /// <summary>
            /// Индекс по нужным для поиска полям.
            /// </summary>
            public const string IX_ARC_UsrCmdRefAcc = "IX_ARC_UsrCmdRefAcc";
            /// <summary>
            /// Индекс по нужным для поиска полям.
            /// </summary>
            public const string IX_ARC_UsrCmdRefStg = "IX_ARC_UsrCmdRefStg";
        }

        /// <summary>
        /// Метод, добавляющий действия по созданию необходимых для работы обновления кэша прав доступа индексов.
        /// </summary>
        /// <param name="actionGroup">Задача.</param>
        public static void Add(SetupActionGroup actionGroup, Boolean ignoreCreationErrors = false)
        {
            // Every delete below is queued before any create, so an old index with an overlapping
            // name or column set is gone before the new set is built. The name list covers earlier
            // index names that may still exist on a database being upgraded.
            SystemTables table = SystemTables.AccessRightsCache;
            String tableName = table.EnumToString();

            // The clustered index is dropped twice under two names, once marked unique and once
            // plain, so that either form that exists on the table is removed.
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccessRightsCache_Clustered", isUnique: true));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_ARC_RefAcc"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_ARC_CmdRefStg"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_ARC_CmdUsrRef"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_ARC_Stg"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccRightsCache_Author"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccRightsCache_Object"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccRightsCache_Reference"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccRightsCache_Stage"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccessRightsCache_Author"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccessRightsCache_Object"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccessRightsCache_Reference"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccessRightsCache_Stage"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccessRightsCache_RefId_Acc"));
            // This name is queued twice, with and without isUnique, so that both the unique and
            // the non-unique form are covered.
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccRightsCache_Clustered", isUnique: true));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccRightsCache_Clustered"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccessRightsCache_AccDir"));
            actionGroup.Add(new DeleteIndexAction(tableName, "IX_AccessRightsCache_RefId_AccessObjectId_AuthorId_FromRefId"));

            // The ignoreCreationErrors argument of this method is passed on to each index create.
            Add(actionGroup, IndexNames.IX_AccessRightsCache_Clustered, ignoreCreationErrors);
            Add(actionGroup, IndexNames.IX_ARC_AccDir, ignoreCreationErrors);
            Add(actionGroup, IndexNames.IX_ARC_CmdRefAccStg, ignoreCreationErrors);
            Add(actionGroup, IndexNames.IX_ARC_NA01, ignoreCreationErrors);
            Add(actionGroup, IndexNames.IX_ARC_NA02, ignoreCreationErrors);
            Add(actionGroup, IndexNames.IX_ARC_NA03, ignoreCreationErrors);
            Add(actionGroup, IndexNames.IX_ARC_Optimize1, ignoreCreationErrors);
            Add(actionGroup, IndexNames.IX_ARC_RefAccAuthFromRef, ignoreCreationErrors);
            Add(actionGroup, IndexNames.IX_ARC_RefAuth, ignoreCreationErrors);
            Add(actionGroup, IndexNames.IX_ARC_UsrCmdRefAcc, ignoreCreationErrors);
            Add(actionGroup, IndexNames.IX_ARC_UsrCmdRefStg, ignoreCreationErrors);
        }

        /// <summary>
        /// Метод, добавляющий действие по созданию индекса с заданным именем, необходимого для работы обновления кэша прав доступа.
        /// </summary>
        /// <param name="actionGroup">Задача.</param>
        /// <param name="indexName">Имя индекса.</param>
        /// <exception cref="ArgumentNullException">Если <paramref name="indexName"/> - <see langword="null"/> или пустая строка.</exception>
        public static void Add(SetupActionGroup actionGroup, String indexName, Boolean ignoreCreationErrors = false)
        {
            // The String.IsNullOrEmpty check already covers null. An empty name also throws
            // ArgumentNullException, not ArgumentException.
            if (indexName == null || String.IsNullOrEmpty(indexName))
                throw new ArgumentNullException(nameof(indexName));

            SystemTables table = SystemTables.AccessRightsCache;
            String tableName = table.EnumToString();

            // The index is dropped right before it is created, so running the group again rebuilds
            // the index instead of failing on an existing name.
            actionGroup.Add(new DeleteIndexAction(tableName, indexName));

            var createIndex = new AddIndexAction(table, indexName);
            createIndex.IgnoreErrors = ignoreCreationErrors;
            actionGroup.Add(createIndex);
        }
    }
}
