/*
 * Moves applicability condition text from a column of each reference table into new records of the
 * applicability-in-products reference, one record per object. Run resolves that reference, its
 * gateway and its ObjectGuid and ApplicabilityConditions parameters into instance fields. The copy
 * step needs those fields, so they must be set before any copy runs. Each reference group that
 * supports configuration settings and has an existing table then goes to UpdateReferenceGroup.
 * That method either copies from the system column and drops it, or copies from the
 * nomenclature-style column, keeps it, and sets the group's configuration settings flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerResources.Strings;
using PrimaryKey = SelroLia.DOCs.Data.PrimaryKey;
using SelroLia.DOCs.ServerSetup.Actions.Log;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Конвертирует поле УсловияПрименимости на существующих справочниках в объекты основного контекста справочника УсловияПрименимости
    /// </summary>
    public sealed class ConvertApplicabilityConditionsFieldAction : SetupAction
    {
        /// <summary>
        /// Column names checked in each reference table; the system one takes priority.
        /// </summary>
        private static readonly string _applicabilityConditionsSystemField = "s_ApplicabilityConditions";
        private static readonly string _nomenclatureApplicabilityConditionsField = "ApplicabilityConditions";
        /// <summary>
        /// Class given to every created applicability record.
        /// </summary>
        private static Guid _conditionsClassGuid = new Guid("d0ab63c1-3629-403e-b559-098895bf618e");

        /// <summary>
        /// Filled in Run and used by every CopyApplicabilityConditions call.
        /// </summary>
        private ReferenceGateway _applicabilityReferenceGateway;
        private ParameterInfo _objectGuidParameter;
        private ParameterInfo _conditionsParameter;

        /// <summary>
        /// Произвести необходимые действия с базой данных
        /// </summary>
        /// <param name="session">Сеанс работы с базой данных</param>
        protected override void Run(DatabaseSession session)
        {
            var groupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
            // Without the applicability reference there is nowhere to copy to, so nothing is
            // converted.
            var applicabilityGroup = groupsGateway.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts, true);
            if (applicabilityGroup == null)
                return;

            // New applicability records are added through this gateway, bound to the applicability
            // group's id.
            _applicabilityReferenceGateway = new ReferenceGateway(session.Database, DefaultSession, ((PrimaryKey)applicabilityGroup.Key).Id);

            _objectGuidParameter = applicabilityGroup.Parameters.Find("ObjectGuid");
            _conditionsParameter = applicabilityGroup.Parameters.Find("ApplicabilityConditions");

            // Only reference groups already flagged as supporting configuration settings are
            // converted.
            var groups = from gr in groupsGateway.GetParameterGroups(ParameterGroupType.Reference, 0, false, true)
                         where gr.SupportsConfigurationSettings
                         select gr;

            foreach (var group in groups)
            {
                // A missing table is logged and skipped instead of failing the action.
                if (!TableExistCache.Instance.CheckTableExists(Database, group.TableName))
                {
                    ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(group,
                        nameof(ConvertApplicabilityConditionsFieldAction)));
                    continue;
                }

                UpdateReferenceGroup(session, groupsGateway, group);
            }
        }

        /// <summary>
        /// Обновить группу элементов справочника, переносит поля связанные с УсловияПрименимости в объекты основного контекста в справочнике УсловияПрименимости и удаляет их
        /// </summary>
        private void UpdateReferenceGroup(DatabaseSession session, ParameterGroupsGateway parameterGroupsGateway, ParameterGroup group)
        {
            // For complex hierarchies, the column checks, copy, drop and flag update below all use
            // the hierarchy group and its table.
            if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
            {
                group = parameterGroupsGateway.GetHierarchyGroup(group.Key.Id, false);
            }

            // If the system column exists, its values are copied and the column is dropped, and
            // the method returns, so the nomenclature column is not checked for that table.
            if (TableColumnsExistCache.Instance.CheckColumnExists(Database, group.TableName, _applicabilityConditionsSystemField, true))
            {
                CopyApplicabilityConditions(session, group, _applicabilityConditionsSystemField);
                RemoveApplicabilityConditionsField(session, group, _applicabilityConditionsSystemField);
                return;
            }

            // The nomenclature column is copied but kept, and the group is flagged as supporting
            // configuration settings instead.
            if (TableColumnsExistCache.Instance.CheckColumnExists(Database, group.TableName, _nomenclatureApplicabilityConditionsField, true))
            {
                CopyApplicabilityConditions(session, group, _nomenclatureApplicabilityConditionsField);
                SetSupportsConfigurationSettings(group);
            }
        }

        /// <summary>
        /// Скопировать условия применимости из поля в таблице в объекты основного контекста в таблице УсловияПрименимости
        /// </summary>
        /// <param name="session">Сеанс работы с базой данных</param>
        /// <param name="group">Параметры группы объектов справочника</param>
        /// <param name="applicabilityField">Имя поля с условиями применимости</param>
        private void CopyApplicabilityConditions(DatabaseSession session, ParameterGroup group, string applicabilityField)
        {
            var databaseServerType = session.Database.DatabaseServer;

            SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(session.Database.Naming.GetTableName(group.TableName), Database)
                .AddField(SystemFields.Guid).AddField(Field(applicabilityField));

            // On Oracle an empty string is stored as NULL, so a trimmed NULL check also excludes
            // values that are blank or only whitespace. Other servers exclude NULL and exactly
            // empty text, while whitespace-only text still passes.
            if (databaseServerType == DatabaseServerType.Oracle)
                selectQueryBuilder.WhenIsNotNull(session.Database.SystemFunctions.Trim(Field(applicabilityField)));
            else
                selectQueryBuilder.WhenIsNotNull(applicabilityField).WithTerm(applicabilityField, OperationType.NotEqual, session.Database.Escape(""));

            // Maps each row's guid to its conditions text.
            Dictionary<Guid, string> objectsDictionary = selectQueryBuilder.ExecuteDictionary<Guid, string>(0, 1, true);

            ReferenceDataObjectCollection referenceDataObjects =
                new ReferenceDataObjectCollection(objectsDictionary.Count);

            foreach (var objectEntry in objectsDictionary)
            {
                var referenceObject = new ReferenceDataObject();
                // Each record links back to its source object through ObjectGuid and holds the
                // copied text.
                referenceObject.Parameters.Add(new Parameter(_objectGuidParameter.Key.Id, objectEntry.Key));
                referenceObject.Parameters.Add(new Parameter(_conditionsParameter.Key.Id, objectEntry.Value));
                // The same class id is looked up from the cache for every record.
                referenceObject.ClassId = ((PrimaryKey)ClassesCache.GetOrAdd(_conditionsClassGuid).Key).Id;
                referenceObject.GroupId = ((PrimaryKey)_applicabilityReferenceGateway.Group.Key).Id;
                referenceDataObjects.Add(referenceObject);
            }

            // All records for one table are added in a single call.
            _applicabilityReferenceGateway.AddRecords(referenceDataObjects, null, null, true);
        }

        /// <summary>
        /// Удалить поле условия применимости в таблице
        /// </summary>
        /// <param name="session">Сеанс работы с базой данных</param>
        /// <param name="group">Параметры группы объектов справочника</param>
        /// <param name="applicabilityField">Имя поля с условиями применимости</param>
        private void RemoveApplicabilityConditionsField(DatabaseSession session, ParameterGroup group, string applicabilityField)
        {
            // The column name is passed through database naming before it is used in the
            // procedure, the drop and the cache.
            string fieldName = session.Database.Naming.GetFieldName(applicabilityField);
            var storedProcedure = new StoredProcedureBuilder(DatabaseObjects.StoredProcedures.DropColumnObjects, Database);
            storedProcedure.SetParameters(new[]
            {
                storedProcedure.Escape(group.TableName),
                storedProcedure.Escape(fieldName)
            });
            // Удаляем ограничения по умолчанию для поля. На MS SQL добавляются при создании поля справочника.
            if (Database.DatabaseServer != DatabaseServerType.PostgreSql)
                storedProcedure.ExecuteNonQuery(false, IsolationLevel.Unspecified);
            // Drops the column itself after the procedure has removed any dependent objects on
            // servers other than PostgreSQL.
            new DropFieldQueryBuilder(Table(group.TableName), Field(fieldName), Database)
                .ExecuteNonQuery(false, IsolationLevel.Unspecified);
            // Marks the column as absent so later existence checks in this run do not query the
            // database again and see it as gone.
            TableColumnsExistCache.Instance.SetColumnExists(session.Database, group.TableName, fieldName, false);
            // If the transaction rolls back, the column is back in the table, so the cached entry
            // is removed and the cache no longer reports it as absent.
            Database.AddAfterRollbackAction(() =>
            {
                TableColumnsExistCache.Instance.RemoveColumn(session.Database, group.TableName, fieldName);
            });
        }

        /// <summary>
        /// Обновить настройку на поддержку конфигурационных настроек в группе справочника
        /// </summary>
        /// <param name="hierarchyGroup">Иерархическая группа справочника</param>
        private void SetSupportsConfigurationSettings(ParameterGroup hierarchyGroup)
        {
            // Sets the flag on the ParameterGroups row of the group passed in, which for complex
            // references is the hierarchy group.
            UpdateQueryBuilder
                .Create<SystemTables>(SystemTables.ParameterGroups, Database)
                .SetFieldValue(ParameterGroups.SupportsConfigurationSettings, 1)
                .WithTerm(ParameterGroups.PK, "=", ((PrimaryKey)hierarchyGroup.Key).Id)
                .ExecuteNonQuery(false, IsolationLevel.Unspecified);
        }

        /// <summary>
        /// Следует ли отображать действие
        /// </summary>
        public override bool Visible => false;

        /// <summary>
        /// Комментарий действия
        /// </summary>
        public override string ActionComment => Texts.ConvertApplicabilityConditionsFieldAction;
    }
}
