/*
 * Reports, for each parameter group of table or one-to-many table type, records of that table
 * whose master row or its class row comes back empty from a left-joined select. Create picks a
 * platform-specific subclass by server type. Run first checks the ParameterGroups and Classes
 * system tables and loads parameter groups into the context. It then walks the selected groups one
 * by one, skipping any whose own table or master table is missing. For the others it runs the
 * query built by GetQuery, treats every returned row as a finding, and writes the results to the
 * informer and the logger.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;

using Microsoft.Extensions.Logging;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    /// <summary>
    /// Класс библиотекарного теста для проверки ссылочных полей типизированных таблиц.
    /// </summary>
    abstract class ReferencesTypedObjectsDiagnostics : DatabaseDiagnostics
    {
        /// <summary>
        /// Наименование поля с идентификатором объекта-владельца.
        /// </summary>
        private const string _masterId = "master_id";
        /// <summary>
        /// Наименование поля с уникальным идентификатором объекта-владельца.
        /// </summary>
        private const string _masterGuid = "master_guid";
        /// <summary>
        /// Наименование поля с идентификатором класса объекта-владельца.
        /// </summary>
        private const string _masterClassId = "master_class_id";
        /// <summary>
        /// Наименование поля с идентификатором класса ссылающегося объекта.
        /// </summary>
        private const string _classesId = "classes_id";

        /// <summary>
        /// Инициализация класса библиотекарного теста для проверки ссылочных полей типизированных таблиц.
        /// </summary>
        protected internal ReferencesTypedObjectsDiagnostics() : base(DatabaseDiagnosticsTypes.ReferencesTypedObjectsDiagnostics)
        {
        }

        /// <summary>
        /// Создание библиотекарного теста для проверки ссылочных полей типизированных таблиц, в зависимости от типа сервера.
        /// </summary>
        /// <param name="serverType">Тип сервера.</param>
        /// <returns>Библиотекарный тест для проверки ссылочных полей типизированных таблиц.</returns>
        /// <exception cref="PlatformNotSupportedException">platforms</exception>
        internal static ReferencesTypedObjectsDiagnostics Create(DatabaseServerType serverType)
        {
            // Each supported server type maps to its own subclass. Any other value falls through
            // to the PlatformNotSupportedException below, whose text names the method, the
            // parameter and the rejected value.
            switch (serverType)
            {
                case DatabaseServerType.SqlServer: return SqlServerReferencesTypedObjectsDiagnostics.Create();
                case DatabaseServerType.Oracle: return OracleReferencesTypedObjectsDiagnostics.Create();
                case DatabaseServerType.PostgreSql: return PostgreSqlReferencesTypedObjectsDiagnostics.Create();
            }
            throw new PlatformNotSupportedException(String.Format("method: \"{0}\"; variable: \"{1}\"; value: \"{2}\""
                , "Create"
                , "serverType", serverType));
        }

        /// <summary>
        /// Запуск библиотекарного теста для проверки ссылочных полей типизированных таблиц.
        /// </summary>
        /// <param name="context">Контекст библиотекарного теста.</param>
        internal override void Run(DatabaseDiagnosticsContext context)
        {
            Boolean isExist;
            // The flag set by the helper for the ParameterGroups system table ends the whole run
            // before any group is read.
            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.ParameterGroups, out isExist);
            if (isExist)
            {
                return;
            }
            // Classes is checked as well because GetQuery joins that table, and the same flag rule
            // applies.
            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.Classes, out isExist);
            if (isExist)
            {
                return;
            }

            // Called before the loop, which looks master groups up in context.ParameterGroups.
            context.LoadParameterGroups();

            var informer = context.Informer;
            var logger = context.Logger;

            // Получение необходимых групп параметров.
            DatabaseDiagnosticsContextHelper.GetParameterGroups(context, new ParameterGroupType[2] { ParameterGroupType.Table, ParameterGroupType.TableOneToMany }).ForEach(x =>
            {
                // Получение информации о группе параметров.
                Int32 parameterGroupId = Int32.Parse(x.Attribute(ParameterGroups.PK).Value);
                String tableName = x.Attribute(ParameterGroups.TableName).Value;
                // A group whose table is missing clears NoErrors and is skipped. The return here
                // only leaves the lambda, so the next group is still checked.
                if (!DatabaseDiagnosticsContextHelper.IsTableExist(context, tableName))
                {
                    context.NoErrors = false;
                    DatabaseDiagnosticsInformingHelper.InformAboutSkippingBecauseOfNonexistentTable(context, parameterGroupId, tableName);
                    return;
                }

                String message = String.Format(Resources.InfoParameterGroupDiagnosticsBegin, tableName);
                // isStartOutput records whether this group's yellow header has been written. With
                // OutputOnlyErrors it starts false, so the header is written later, and only once
                // a finding or skip for this group is reported.
                var isStartOutput = !context.Settings.OutputOnlyErrors;
                if (!context.Settings.OutputOnlyErrors)
                {
                    informer.WriteLine(message, System.Drawing.Color.Yellow);
                }
                logger.LogInformation(message);

                informer.ObjectNameForRunningNote = tableName;

                // Получение информации об объекте ссылки.
                Int32 masterGroupId = Int32.Parse(x.Attribute(ParameterGroups.MasterGroupID).Value);
                XElement masterGroup = null;
                // The master group's description is the Info element of its loaded document; an
                // unknown id leaves masterGroup null.
                if (context.ParameterGroups.TryGetValue(masterGroupId, out var parameterGroups))
                {
                    masterGroup = parameterGroups.Root.Element("Info");
                }
                // The select below joins the master table, so without a master group or its table
                // the group is reported and closed with its end message here.
                if (masterGroup == null || !DatabaseDiagnosticsContextHelper.IsTableExist(context, masterGroupId))
                {
                    context.NoErrors = false;

                    if (!isStartOutput)
                    {
                        informer.WriteLine(message, System.Drawing.Color.Yellow);
                    }

                    // A missing description is reported as an unbound group. Otherwise the master
                    // table name is read from it for the nonexistent-table notice, indented by
                    // four spaces under the header.
                    if (masterGroup == null)
                    {
                        DatabaseDiagnosticsInformingHelper.InformAboutSkippingBecauseOfUnboundParameterGroup(context, masterGroupId, "    ");
                    }
                    else
                    {
                        DatabaseDiagnosticsInformingHelper.InformAboutSkippingBecauseOfNonexistentTable(context, masterGroupId, masterGroup.Attribute(ParameterGroups.TableName).Value, "    ");
                    }

                    // This end message is written regardless of OutputOnlyErrors, because the
                    // header was already forced out above.
                    message = String.Format(Resources.InfoParameterGroupDiagnosticsEnd, tableName);
                    informer.WriteLine(message, System.Drawing.Color.Green);
                    logger.LogInformation(message);
                    return;
                }

                // Проверка ссылочных полей типизированной таблицы.
                Boolean isTableOneToMany = Int32.Parse(x.Attribute(ParameterGroups.Type).Value) == (Int32)ParameterGroupType.TableOneToMany;
                SelectQueryBuilder query = GetQuery(context, parameterGroupId, masterGroupId, isTableOneToMany);
                // Every row the query returns is a finding, so each one clears NoErrors.
                DatabaseDiagnosticsHelper.GetSelectQueryResultData(query).ForEach(a =>
                {
                    context.NoErrors = false;

                    // Вывод информации о не сохранённой ссылке.
                    var masterId = a[_masterId];
                    var classesId = a[_classesId];

                    // The top reference of the master group supplies the table name shown next to
                    // the master table in both error details.
                    var referenceLink = DatabaseDiagnosticsContextHelper.GetTopReference(context, masterGroupId);

                    // The header is written on the first finding only; setting isStartOutput also
                    // makes the end message print below.
                    if (!isStartOutput)
                    {
                        informer.WriteLine(message, System.Drawing.Color.Yellow);
                        isStartOutput = true;
                    }

                    // An empty master_id, DBNull or null, as the left join leaves it when no
                    // master row matches, is reported as a missing master with the record's own
                    // ID.
                    if (masterId is DBNull || masterId == null)
                    {
                        DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorReferencesTypedObjectsDiagnosticsNoMaster);
                        DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorReferencesTypedObjectsDiagnosticsNoMasterDetails
                            , a.GetValue(SystemFields.ID)
                            , masterGroup.Attribute(ParameterGroups.TableName).Value
                            , masterGroup.Attribute(ParameterGroups.TableName).Value
                            , referenceLink.Attribute(ParameterGroups.TableName).Value
                            , referenceLink.Attribute(ParameterGroups.TableName).Value
                            , Environment.NewLine);
                    }
                    else if (classesId is DBNull || classesId == null)
                    {
                        DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorReferencesTypedObjectsDiagnosticsNoClass);
                        DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorReferencesTypedObjectsDiagnosticsNoClassDetails
                            , a[_masterId]
                            , a[_masterGuid].ToString().ToUpper()
                            , a[_masterClassId]
                            , masterGroup.Attribute(ParameterGroups.TableName).Value
                            , masterGroup.Attribute(ParameterGroups.TableName).Value
                            , referenceLink.Attribute(ParameterGroups.TableName).Value
                            , referenceLink.Attribute(ParameterGroups.TableName).Value
                            , Environment.NewLine);
                    }
                    return;
                });

                message = String.Format(Resources.InfoParameterGroupDiagnosticsEnd, tableName);
                // The end message shows when all output is on or the header was printed for this
                // group, so with OutputOnlyErrors a group with no findings shows neither. It is
                // always logged.
                if (!context.Settings.OutputOnlyErrors | isStartOutput)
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
        /// <param name="parameterGroupId">Идентификатор группы параметров.</param>
        /// <param name="masterGroupId">Идентификатор группы параметров объекта-владельца.</param>
        /// <param name="isTableOneToMany">Является ли таблица, содержащая ссылки, осуществляющей ссылки по принципу "один — ко-многим".</param>
        /// <returns>Запрос для получения данных.</returns>
        private static SelectQueryBuilder GetQuery(DatabaseDiagnosticsContext context, Int32 parameterGroupId, Int32 masterGroupId, Boolean isTableOneToMany)
        {
            DatabaseNaming naming = context.DatabaseInfo.Database.Naming;

            String tableName = DatabaseDiagnosticsContextHelper.GetTableName(context, parameterGroupId);
            String masterTableName = DatabaseDiagnosticsContextHelper.GetTableName(context, masterGroupId);
            // The platform's null literal text is used as the right side of the IS terms below.
            String nullValueString = context.DatabaseInfo.Database.ValuesManager.NullValueString;

            // One-to-many rows point at their owner through MasterId, while other table rows share
            // their ID with it. For example, a one-to-many row with MasterId 42 joins master row
            // ID 42, and a plain table row with ID 42 joins that same master row.
            SystemFields objectField = isTableOneToMany ? SystemFields.MasterId : SystemFields.ID;

            var queryBuilder = SelectQueryBuilder.Create(naming.GetTableName(tableName), context.DatabaseInfo.Database);
            // The aliases master_id, master_guid, master_class_id and classes_id are the names Run
            // reads from each result row, so they must stay in step with the constants.
            queryBuilder.AddField(tableName, SystemFields.ID)
                        .AddField(masterTableName, SystemFields.ID, _masterId)
                        .AddField(masterTableName, SystemFields.ObjectGuid, _masterGuid)
                        .AddField(masterTableName, SystemFields.ClassID, _masterClassId)
                        .AddField(SystemTables.Classes, Classes.PK, _classesId);

            // The master row must be not deleted and the actual version.
            queryBuilder.Where.AddTermEquals(masterTableName, SystemFields.IsDeleted, 0);
            queryBuilder.Where.AddTermEquals(masterTableName, SystemFields.IsActualVersion, 1);
            // The OR block adds the finding condition: either the master ObjectID or the joined
            // class key is null. This sits alongside the two master conditions above.
            TermBlock termBlock = queryBuilder.Where.AddBlock(LogicalOperatorType.Or, String.Empty, String.Empty);
            termBlock.AddTerm(masterTableName, SystemFields.ObjectID, OperationType.Is, nullValueString);
            termBlock.AddTerm(SystemTables.Classes, Classes.PK, OperationType.Is, nullValueString, false);

            // Left outer joins keep records of the checked table even when no master or class row
            // matches, which is what leaves those columns null. The checked table's own actual and
            // not-deleted conditions sit in ON, not in WHERE.
            Join join = queryBuilder.AddJoin(naming.GetTableName(masterTableName), JoinType.LeftOuter);
            join.On.AddTermEquals(tableName, objectField, masterTableName, SystemFields.ID);
            join.On.AddTermEquals(tableName, SystemFields.IsActualVersion, 1);
            join.On.AddTermEquals(tableName, SystemFields.IsDeleted, 0);

            // Classes is joined through the master's ClassID, so a class id with no Classes row
            // yields a null classes_id.
            queryBuilder.AddJoin(naming.GetTableName(SystemTables.Classes), JoinType.LeftOuter).On.AddTermEquals(masterTableName, SystemFields.ClassID, SystemTables.Classes, Classes.PK);

            return queryBuilder;
        }
    }
}
