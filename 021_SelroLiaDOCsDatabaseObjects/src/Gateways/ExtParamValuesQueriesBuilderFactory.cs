/*
 * Creates extended parameter value query builders by the exact builder type requested, passing
 * each one the gateway, reference id and values storage id. The second overload fills these
 * arguments from a builders context and then calls the first, so both share its checks and its
 * type dispatch.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;

    internal static class ExtParamValuesQueriesBuilderFactory
    {
        // создать построитель запросов по умолчанию
        public static T Build<T>(
            DatabaseGateway database,
            Int32 referenceId,
            Int32 valuesStorageId = 0,
            Int32 clientViewId = 0) where T : ExtParamValuesBaseQueriesBuilder
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            // Only zero is rejected; negative reference ids pass through to the builders.
            if (referenceId == 0)
            {
                throw new InvalidOperationException("referenceId = 0");
            }

            // The comparison is exact, so a type derived from one of these builders falls through
            // to NotSupportedException; when it matches, the as T cast cannot yield null.
            if (typeof(T) == typeof(ExtParamValuesInsertQueriesBuilder))
            {
                return new ExtParamValuesInsertQueriesBuilder(database, referenceId, valuesStorageId) as T;
            }
            else if (typeof(T) == typeof(ExtParamValuesUpdateQueriesBuilder))
            {
                return new ExtParamValuesUpdateQueriesBuilder(database, referenceId, valuesStorageId) as T;
            }
            else if (typeof(T) == typeof(ExtParamValuesDeleteQueriesBuilder))
            {
                return new ExtParamValuesDeleteQueriesBuilder(database, referenceId, valuesStorageId) as T;
            }
            else if (typeof(T) == typeof(ExtParamObjectDeleteQueriesBuilder))
            {
                return new ExtParamObjectDeleteQueriesBuilder(database, referenceId, valuesStorageId) as T;
            }
            else if (typeof(T) == typeof(ExtParamValuesUpdateVersionQueriesBuilder))
            {
                return new ExtParamValuesUpdateVersionQueriesBuilder(database, referenceId, valuesStorageId) as T;
            }
            else if (typeof(T) == typeof(ExtParamValuesCheckOutQueriesBuilder))
            {
                // Only the check-out builder receives clientViewId, and it takes it before
                // referenceId; the other builders are not given it.
                return new ExtParamValuesCheckOutQueriesBuilder(database, clientViewId, referenceId, valuesStorageId) as T;
            }
            else if (typeof(T) == typeof(ExtParamValuesUndoCheckOutQueriesBuilder))
            {
                return new ExtParamValuesUndoCheckOutQueriesBuilder(database, referenceId, valuesStorageId) as T;
            }
            else if (typeof(T) == typeof(LockObjectVersionExtParametersQueryBuilder))
            {
                return new LockObjectVersionExtParametersQueryBuilder(database, referenceId, valuesStorageId) as T;
            }

            throw new NotSupportedException(typeof(T).FullName);
        }

        // создать построитель запросов вставки/обновления/удаления со всеми параметрами конфигурации
        public static T Build<T>(BuildersContext context) where T : ExtParamValuesBaseQueriesBuilder
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // ParameterGroup supplies the reference id and storage, so it must be present;
            // Database is not checked here, but the first overload throws ArgumentNullException
            // when it is null.
            if (context.ParameterGroup == null)
            {
                throw new InvalidOperationException($"{nameof(context)}.ParameterGroup is null");
            }

            var database = context.Database;
            var referenceId = context.ParameterGroup.Key.Id;
            // Falls back to the default storage's id when the group has no storage or the storage
            // has no key; for example, a group without storage gets DefaultValuesStorage.Key.Id.
            var valuesStorageId = context.ParameterGroup.ExtendedParametersStorage?.Key?.Id ?? ExtendedParametersStorage.DefaultValuesStorage.Key.Id;
            // Without a reference gateway the client view id is 0, the same default the first
            // overload uses.
            var clientViewId = context.ReferenceGateway?.ClientViewId ?? 0;

            return Build<T>(database, referenceId, valuesStorageId, clientViewId);
        }
    }
}
