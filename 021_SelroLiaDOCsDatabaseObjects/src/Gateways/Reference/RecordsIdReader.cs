using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    /// <summary>
    /// Builds single-table select queries over the system fields of stored objects and runs them
    /// through the gateway; every method passes the caller's encryption flag on to the query.
    /// </summary>
    internal static class RecordsIdReader
    {
        private static readonly string _equal = OperationTypeExtensions.GetOperation(OperationType.Equal);

        /// <summary>
        /// The object state value that marks a version as a partial object.
        /// </summary>
        private static readonly Int32 _objectStatePartial = 4;

        #region Методы

        internal static Int32 GetObjectIdActualByGuid(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, Guid objectGuid)
        {
            // The template returns only the first row, so without the version filter any version
            // of the object could come back; Version = 1 restricts the result to the actual
            // version.
            return BuildGetObjectIdQuery(database, group, encryptionSupported, objectGuid).
                WithTerm(SystemFields.Version, _equal, 1).
                ExecuteInt();
        }

        internal static List<Guid> GetObjectActualGuids(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, IEnumerable<Guid> objectGuids)
        {
            // The fields are replaced with the guid alone, so only guids of objects whose actual
            // version matches are returned; ClearTop lifts the template's single-row limit.
            return BuildGetObjectIdsQuery(database, group, encryptionSupported, objectGuids).
                ClearFields().
                ClearTop().
                AddField(SystemFields.ObjectGuid).
                WithTerm(SystemFields.Version, _equal, 1).
                ExecuteList<Guid>();
        }

        /// <summary>
        /// Возвращает идентификатор версии объекта по его глобальному идентификатору.
        /// </summary>
        /// <param name="objectGuid">Глобальный идентификатор объекта.</param>
        /// <param name="database">Шлюз базы данных.</param>
        /// <param name="group">Группа параметров.</param>
        /// <returns>Идентификатор версии объекта, если найден. Иначе <see langword="0"/>.</returns>
        internal static Int32 GetObjectIdByGuid(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, Guid objectGuid)
        {
            // No version filter is applied, so when several versions share the guid the first row
            // returned is used.
            return BuildGetObjectIdQuery(database, group, encryptionSupported, objectGuid).
                ExecuteInt();
        }

        /// <summary>
        /// Возвращает идентификаторы версий объектов по их глобальным идентификаторам.
        /// </summary>
        /// <param name="objectGuids">Глобальные идентификаторы объектов.</param>
        /// <param name="database">Шлюз базы данных.</param>
        /// <param name="group">Группа параметров.</param>
        /// <returns>Cловарь, ключом в котором является глобальный идентификатор объекта, a значением - идентификатор его версии.</returns>
        internal static IDictionary<Guid, Int32> GetObjectIdsByGuid(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, IList<Guid> objectGuids)
        {
            // ClearTop lifts the single-row limit from the template so every matching row is
            // returned; the id field added by the shared builder is cleared so the guid comes
            // first and the id second.
            var query = BuildGetObjectIdsQuery(database, group, encryptionSupported, objectGuids).
                ClearFields().
                ClearTop().
                AddField(SystemFields.ObjectGuid).
                AddField(SystemFields.Id);

            // Column 0 becomes the key and column 1 the value, matching the order of the two
            // AddField calls above.
            var result = query.ExecuteDictionary<Guid, Int32>(0, 1);
            return result;
        }

        /// <summary>
        /// Возвращает глобальный идентификатор объекта по номеру его версии.
        /// </summary>
        /// <param name="objectId">Номер версии объекта.</param>
        /// <param name="database">Шлюз базы данных.</param>
        /// <param name="group">Группа параметров.</param>
        /// <returns>Глобальный идентификатор объекта, если найден. Иначе <see cref="Guid.Empty"/>.</returns>
        internal static Guid GetObjectGuidById(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, Int32 objectId)
        {
            // With no match the scalar result is Guid.Empty, as the summary states.
            return BuildGetObjectGuidQuery(database, group, encryptionSupported, objectId).
                ExecuteScalar<Guid>();
        }

        /// <summary>
        /// Возвращает состояние (<see langword="true"/> - это частичный объект, <see langword="false"/> - обычный верисонируемый объект) 
        /// версии объекта по ее номеру.
        /// </summary>
        /// <param name="objectId">Номер версии.</param>
        /// <param name="database">Шлюз базы данных.</param>
        /// <param name="group">Группа параметров.</param>
        /// <returns>Состояние версии объекта.</returns>
        internal static Boolean GetIsObjectPartial(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, Int32 objectId)
        {
            // A single id is wrapped in a list so it goes through the same distinct-state check as
            // a group of ids.
            return GetIsObjectsPartial(database, group, encryptionSupported,new[] { objectId });
        }

        /// <summary> Возвращает состояние (<see langword="true"/> - это частичный объект, <see langword="false"/> - обычный верисонируемый объект).
        /// </summary>
        /// <param name="objectIds">Номера версий.</param>
        /// <param name="database">Шлюз базы данных.</param>
        /// <param name="group">Группа параметров.</param>
        /// <returns>Состояние версий объектов.</returns>
        internal static Boolean GetIsObjectsPartial(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, IEnumerable<Int32> objectIds)
        {
            // The query is distinct and has its row limit cleared, so the list holds each state
            // found among the ids once.
            List<Int32> states = BuildGetObjectStatesQuery(database, group, encryptionSupported, objectIds).
                ExecuteList<Int32>();

            // Only a single distinct state equal to the partial value counts as partial; no
            // matching rows, or a mix of partial and versioned states among the ids, both give
            // false.
            return (states.Count == 1) && (states[0] == _objectStatePartial); 
        }

        /// <summary>
        /// Получение Pk для объекта.
        /// </summary>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <param name="database">Подключение к базе.</param>
        /// <param name="group">Группа параметров.</param>
        internal static Int32 GetObjectPk(DatabaseGateway database, ParameterGroup group, Boolean encryptionSupported, Int32 objectId,
            Int32 objectVersion)
        {
            // The pk is found by the object id together with its version number; the template
            // limits the result to one row.
            return BuildGetObjectPkQuery(database, group, encryptionSupported, objectId).
                WithTerm(SystemFields.VersionNumber, _equal, objectVersion).
                ExecuteInt();
        }

        internal static IDictionary<Int32, Guid> GetObjectGuids(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, ICollection<Int32> objectIds)
        {
            Dictionary<Int32, Guid> result = new Dictionary<Int32, Guid>();

            // The ids are split into segments no longer than the database's MaxRowsPerInsert, so
            // each IN list stays within that limit; 2500 ids with a limit of 1000 run as three
            // queries of 1000, 1000 and 500.
            foreach (IReadOnlyList<Int32> batch in objectIds.SplitBySegments(database.Features.MaxRowsPerInsert))
            {
                SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(group, database).
                    AddField(SystemFields.Id).
                    AddField(SystemFields.ObjectGuid).
                    WithOneOfTerm(SystemFields.Id, batch);
                // Distinct collapses repeated rows for the same id, since Dictionary.Add throws on
                // a key that is already present.
                queryBuilder.Distinct = true;
                queryBuilder.EncryptionSupported = encryptionSupported;

                // A session is opened per batch and disposed before the next batch runs.
                using (DatabaseSession session = new DatabaseSession(database))
                {
                    using (var reader = queryBuilder.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The reader columns follow the AddField order: the id at 0, the guid
                            // at 1.
                            result.Add(reader.GetInt32(0), reader.GetGuid(1));
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        private static SelectQueryBuilder BuildGetObjectIdQuery(DatabaseGateway database, ParameterGroup group, 
            Boolean encryptionSupported, Guid objectGuid)
        {
            // Guid and id values are escaped by the gateway before they are placed into equality
            // terms.
            SelectQueryBuilder query = BuildGetObjectQueryTemplate(database, group, encryptionSupported).
                AddField(SystemFields.Id).
                WithTerm(SystemFields.ObjectGuid, _equal, database.Escape(objectGuid));

            return query;
        }

        private static SelectQueryBuilder BuildGetObjectIdsQuery(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, IEnumerable<Guid> objectGuids)
        {
            SelectQueryBuilder queryBuilder = BuildGetObjectQueryTemplate(database, group, encryptionSupported).
                AddField(SystemFields.Id).
                WithOneOfTerm(SystemFields.ObjectGuid, objectGuids);

            return queryBuilder;
        }

        private static SelectQueryBuilder BuildGetObjectGuidQuery(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, Int32 objectId)
        {
            SelectQueryBuilder query = BuildGetObjectQueryTemplate(database, group, encryptionSupported).
                AddField(SystemFields.ObjectGuid).
                WithTerm(SystemFields.Id, _equal, database.Escape(objectId));

            return query;
        }

        private static SelectQueryBuilder BuildGetObjectPkQuery(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, Int32 objectId)
        {
            SelectQueryBuilder query = BuildGetObjectQueryTemplate(database, group, encryptionSupported).
                AddField(SystemFields.Pk).
                WithTerm(SystemFields.Id, _equal, database.Escape(objectId));

            return query;
        }

        /// <summary>
        /// Получает один из вариантов состояния версий объекта.
        /// </summary>
        private static SelectQueryBuilder BuildGetObjectStatesQuery(DatabaseGateway database, ParameterGroup group,
            Boolean encryptionSupported, IEnumerable<Int32> objectIds)
        {
            // ClearTop lifts the template's first-row limit so that every distinct state among the
            // ids is read, not just one.
            SelectQueryBuilder query = BuildGetObjectQueryTemplate(database, group, encryptionSupported).
                ClearTop().
                Distinct(true).
                AddField(SystemFields.State).
                WithOneOfTerm(SystemFields.Id, objectIds);

            return query;
        }

        /// <summary>
        /// Создает шаблон запроса версии являющегося актуальной у заданного объекта.
        /// </summary>
        private static SelectQueryBuilder BuildGetObjectQueryTemplate(DatabaseGateway database, 
            ParameterGroup group, Boolean encryptionSupported)
        {
            // Every query built from this template starts limited to its first row; callers that
            // need all rows must call ClearTop.
            SelectQueryBuilder query = SelectQueryBuilder.Create(group, database).First();
            query.EncryptionSupported = encryptionSupported;
            return query;
        }
    }
}
