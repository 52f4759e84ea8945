/*
 * Finds, for each reference parameter group with a simple hierarchy, parent ids named by live
 * records that are not themselves live records of the same table, and reports them. Create selects
 * a platform-specific subclass by server type. Run checks the ParameterGroups system table and
 * loads existing tables and parameter groups into the context. For each group it then runs the
 * query from GetLostParentObjectsQuery and writes each lost parent, with its state, to the
 * informer and the logger. Any skipped group or found parent clears context.NoErrors.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

using Microsoft.Extensions.Logging;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    /// <summary>
    /// Класс библиотекарного теста для проверки иерархии обычных групп параметров.
    /// </summary>
    abstract class SimpleHierarchyDiagnostics : DatabaseDiagnostics
    {
        /// <summary>
        /// Инициализация класса библиотекарного теста для проверки иерархии обычных групп параметров.
        /// </summary>
        protected internal SimpleHierarchyDiagnostics() : base(DatabaseDiagnosticsTypes.SimpleHierarchyDiagnostics)
        {
        }

        /// <summary>
        /// Создание библиотекарного теста для проверки иерархии обычных групп параметров, в зависимости от типа сервера.
        /// </summary>
        /// <param name="serverType">Тип сервера.</param>
        /// <returns>Библиотекарный тест для проверки иерархии обычных групп параметров.</returns>
        /// <exception cref="PlatformNotSupportedException">platforms</exception>
        internal static SimpleHierarchyDiagnostics Create(DatabaseServerType serverType)
        {
            // Each supported server type returns its own subclass. Any other value reaches the
            // PlatformNotSupportedException below, whose text names the method, parameter and
            // value.
            switch (serverType)
            {
                case DatabaseServerType.SqlServer: return SqlServerSimpleHierarchyDiagnostics.Create();
                case DatabaseServerType.Oracle: return OracleSimpleHierarchyDiagnostics.Create();
                case DatabaseServerType.PostgreSql: return PostgreSqlSimpleHierarchyDiagnostics.Create();
            }
            throw new PlatformNotSupportedException(String.Format("method: \"{0}\"; variable: \"{1}\"; value: \"{2}\""
                , "Create"
                , "serverType", serverType));
        }

        /// <summary>
        /// Запуск библиотекарного теста для проверки иерархии обычных групп параметров.
        /// </summary>
        /// <param name="context">Контекст библиотекарного теста.</param>
        internal override void Run(DatabaseDiagnosticsContext context)
        {
            Boolean isExist;
            // The flag set by the helper for the ParameterGroups system table ends the run before
            // anything is loaded.
            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.ParameterGroups, out isExist);
            if (isExist)
            {
                return;
            }

            var informer = context.Informer;
            var logger = context.Logger;

            // Both loads run before the per-group loop below reads from the context.
            context.LoadExistentTables();
            context.LoadParameterGroups();

            // Получение необходимых групп параметров.
            DatabaseDiagnosticsContextHelper.GetParameterGroups(context, ParameterGroupType.Reference, ParameterGroupHierarchyType.Simple).Select(x =>
            {
                return new
                {
                    Id = Int32.Parse(x.Attribute(ParameterGroups.PK).Value),
                    TableName = x.Attribute(ParameterGroups.TableName).Value
                };
            }).ForEach(x =>
            {
                String tableName = x.TableName;
                // A missing table clears NoErrors and skips the group; the lambda's return moves
                // on to the next group.
                if (!DatabaseDiagnosticsContextHelper.IsTableExist(context, tableName))
                {
                    context.NoErrors = false;
                    DatabaseDiagnosticsInformingHelper.InformAboutSkippingBecauseOfNonexistentTable(context, x.Id, tableName);
                    return;
                }

                // Проверка целостности связей родителя и потомков в иерархии обычной группы параметров.
                var rows = DatabaseDiagnosticsHelper.GetSelectQueryResultData(GetLostParentObjectsQuery(context, tableName));

                String message = String.Format(Resources.InfoReferenceDiagnosticsBegin, tableName);
                // With all output on, the header is printed now. With OutputOnlyErrors it is
                // printed below, and only if parents were found.
                if (!context.Settings.OutputOnlyErrors)
                {
                    informer.WriteLine(message, System.Drawing.Color.Yellow);
                }
                logger.LogInformation(message);

                if (rows.Count > 0)
                {
                    context.NoErrors = false;

                    if (context.Settings.OutputOnlyErrors)
                    {
                        informer.WriteLine(message, System.Drawing.Color.Yellow);
                    }

                    DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorSimpleHierarchyDiagnosticsNoParent);
                    // One indented line per lost parent, showing its id.
                    rows.ForEach(y =>
                    {
                        // Вывод информации о несуществующем родителе в консоль.
                        String itemText = "            [ID: {0}]";
                        itemText = String.Format(itemText, y.GetValue(SystemFields.ParentId));

                        Boolean isNotActual;
                        // IsActualVersion and IsDeleted come from MAX over the joined rows, so
                        // they are empty when no row with the parent id exists. Any text
                        // Boolean.TryParse does not accept as True or False leaves the flag false.
                        if (!Boolean.TryParse(y.GetValue(SystemFields.IsActualVersion).ToString(), out isNotActual))
                        {
                            isNotActual = false;
                        }
                        Boolean isDeleted;
                        if (!Boolean.TryParse(y.GetValue(SystemFields.IsDeleted).ToString(), out isDeleted))
                        {
                            isDeleted = false;
                        }

                        // When a flag is set, a tab and the matching resource texts form a suffix;
                        // for example, both flags give tab, then ObjectIsNotActual, then
                        // ObjectIsDeleted. The suffix is written in yellow after the id text.
                        if (isNotActual || isDeleted)
                        {
                            String addRecordTypeString = '\t'.ToString();

                            if (isNotActual)
                            {
                                addRecordTypeString += Resources.ObjectIsNotActual;
                            }
                            if (isDeleted)
                            {
                                addRecordTypeString += Resources.ObjectIsDeleted;
                            }

                            // Вывод информации о типе объекта (объект не действителен, объект удалён, объект не действителен и удалён) в консоль.
                            informer.Write(itemText)
                                .WriteLine(addRecordTypeString, System.Drawing.Color.Yellow);

                            // The suffix is added to itemText too, so the log line matches what
                            // was shown.
                            itemText += addRecordTypeString;
                        }
                        else
                        {
                            informer.WriteLine(itemText);
                        }

                        // Добавление информации о несуществующем родителе в лог.
                        logger.LogInformation(itemText);
                        return;
                    });
                }

                message = String.Format(Resources.InfoReferenceDiagnosticsEnd, tableName);
                // The end line prints when all output is on or when parents were found, since the
                // header was printed then too. It is always logged.
                if (!context.Settings.OutputOnlyErrors | rows.Count > 0)
                {
                    informer.WriteLine(message, System.Drawing.Color.Green);
                }
                logger.LogInformation(message);
            });
        }

        /// <summary>
        /// Получение запроса для получения данных.
        /// </summary>
        /// <param name="context">Контекст библиотекарного теста.</param>
        /// <param name="tableName">Наименование таблицы.</param>
        /// <returns>Запрос для получения данных.</returns>
        private static SelectQueryBuilder GetLostParentObjectsQuery(DatabaseDiagnosticsContext context, String tableName)
        {
            DatabaseGateway dataServer = context.DatabaseInfo.Database;
            DatabaseNaming naming = dataServer.Naming;

            // Идентификаторы действительных и не удалённых объектов.
            var query = SelectQueryBuilder.Create(dataServer);
            // Inner query: IDs of rows that are not deleted and are the actual version, the set a
            // live parent must belong to.
            query.AddTable(tableName, tableName, false).AddField(SystemFields.ID);
            query.Where.AddTermEquals(tableName, SystemFields.IsDeleted, 0);
            query.Where.AddTermEquals(tableName, SystemFields.IsActualVersion, 1);

            // Родители, указанные у действительных и не удалённых объектов, которых нет среди действительных и не удалённых объектов.
            var parentQuery = SelectQueryBuilder.Create(dataServer);
            // parentQuery takes distinct ParentId values of live rows, leaving out 0 and any value
            // found in the inner set.
            parentQuery.Distinct = true;
            parentQuery.AddTable(tableName, tableName, false)
                       .AddField(SystemFields.ParentId);
            parentQuery.Where.AddTermEquals(tableName, SystemFields.IsDeleted, 0);
            parentQuery.Where.AddTermEquals(tableName, SystemFields.IsActualVersion, 1);
            parentQuery.Where.AddTerm(tableName, SystemFields.ParentId, OperationType.NotEqual, 0);
            // For example, live rows ID 1 with ParentId 0 and ID 2 with ParentId 5, where row 5 is
            // deleted, give only 5.
            parentQuery.Where.AddOneOfTerm(SystemFields.ParentId, query).Not = true;

            // Two fresh GUID strings alias the derived parent set and a second copy of the same
            // table, keeping the two apart in one statement.
            String parentAlias = Guid.NewGuid().ToString();
            String objectsAlias = Guid.NewGuid().ToString();
            String parentFieldName = naming.GetFieldName(parentAlias, SystemFields.ParentId);

            // Сведения о состоянии найденных родителей.
            var queryData = SelectQueryBuilder.Create(parentQuery, parentAlias, dataServer, false);
            // The outer query wraps parentQuery as a derived table and groups by parent id. MAX
            // over all joined rows with that ID gives one IsActualVersion and one IsDeleted per
            // parent, named after the fields so Run can read them with GetValue. For example,
            // parent 5 with a single row having IsActualVersion 1 and IsDeleted 1 yields 1 and 1.
            queryData.AddField(parentFieldName)
                     .AddField(String.Empty, dataServer.SystemFunctions.Max(naming.GetFieldName(objectsAlias, SystemFields.IsActualVersion)), SystemFields.IsActualVersion.ToString())
                     .AddField(String.Empty, dataServer.SystemFunctions.Max(naming.GetFieldName(objectsAlias, SystemFields.IsDeleted)), SystemFields.IsDeleted.ToString())
                     .AddGroup(parentFieldName);

            // The left outer join keeps parents that have no row at all; their MAX columns come
            // back null.
            queryData.AddJoin(tableName, objectsAlias, JoinType.LeftOuter, false).On.AddTermEquals(objectsAlias, SystemFields.ID, parentAlias, SystemFields.ParentId);

            return queryData;
        }
    }
}
