/*
 * Keeps extended-parameter query builders in a BuildersContext under string keys made from the
 * builder type name and a reference id, and later runs their batches. The GetOrAdd overloads pass
 * a factory call to context.GetOrAdd. The TryGetOrAdd overloads do so only when the group or a
 * parameter needs extended values, and the TryGet overloads only look up. TryExecuteBuilders reads
 * each builder kind for an id back from the same context and executes its batch, so builders have
 * to be added before it is called.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    static class BuildersContextExtension
    {
        /// <summary>
        /// Both the key and the builder use the group's Key.Id as the reference id. The values
        /// storage id falls back to DefaultValuesStorage's key id when the group has no storage or
        /// that storage has no key. The result is cast with 'as', so a value of another type stored
        /// under the same key yields null.
        /// </summary>
        public static T GetOrAddQueriesBuilder<T>(this BuildersContext context, ParameterGroup parameterGroup, int clientViewId = 0) where T : ExtParamValuesBaseQueriesBuilder
        {
            if (context == null)
                throw new System.ArgumentNullException(nameof(context));
            if (parameterGroup == null)
                throw new System.ArgumentNullException(nameof(parameterGroup));

            string key = GetQueriesBuilderKey<T>(parameterGroup.Key.Id);
            return context.GetOrAdd(key, () => ExtParamValuesQueriesBuilderFactory.Build<T>(context.Database, parameterGroup.Key.Id, parameterGroup.ExtendedParametersStorage?.Key?.Id ?? ExtendedParametersStorage.DefaultValuesStorage.Key.Id, clientViewId)) as T;
        }

        /// <summary>
        /// This overload uses the same key scheme as the group overload, but the caller gives the
        /// storage id directly. Its default is 0 rather than the default storage's id.
        /// </summary>
        public static T GetOrAddQueriesBuilder<T>(this BuildersContext context, int referenceId, int valuesStorageId = 0, int clientViewId = 0) where T : ExtParamValuesBaseQueriesBuilder
        {
            if (context == null)
                throw new System.ArgumentNullException(nameof(context));

            string key = GetQueriesBuilderKey<T>(referenceId);
            return context.GetOrAdd(key, () => ExtParamValuesQueriesBuilderFactory.Build<T>(context.Database, referenceId, valuesStorageId, clientViewId)) as T;
        }

        public static T TryGetOrAddQueriesBuilder<T>(this BuildersContext context, IReadOnlyCollection<Parameter> parameters, int referenceId, int valuesStorageId = 0,  int clientViewId = 0) where T : ExtParamValuesBaseQueriesBuilder
        {
            if (context == null)
                throw new System.ArgumentNullException(nameof(context));
            if (parameters == null)
                throw new System.ArgumentNullException(nameof(parameters));

            // A builder is obtained when any parameter is extended or aliased according to
            // ParameterInfoCache, or when the context's own ParameterGroup supports extended
            // parameters. A null group on the context counts as not supporting them.
            if (parameters.FirstOrDefault(parameter => ParameterInfoCache.IsExtendedOrAliasedParameter(parameter.ParameterId)) != null || context.ParameterGroup?.SupportsExtendedParameters == true)
            {
                return context.GetOrAddQueriesBuilder<T>(referenceId, valuesStorageId, clientViewId);
            }
            // Returns null when nothing needs extended values, so callers must check the result.
            return default;
        }

        public static T TryGetOrAddQueriesBuilder<T>(this BuildersContext context, ParameterGroup parameterGroup, IReadOnlyCollection<Parameter> parameters, int clientViewId = 0) where T : ExtParamValuesBaseQueriesBuilder
        {
            if (parameterGroup == null)
                throw new System.ArgumentNullException(nameof(parameterGroup));
            if (parameters == null)
                throw new System.ArgumentNullException(nameof(parameters));

            // Unlike the overload above, this checks the group passed in rather than
            // context.ParameterGroup. The storage id falls back to the default values storage.
            if (parameterGroup.SupportsExtendedParameters || parameters.Any(parameter => ParameterInfoCache.IsExtendedOrAliasedParameter(parameter.ParameterId)))
            {
                return context.GetOrAddQueriesBuilder<T>(parameterGroup.Key.Id, parameterGroup.ExtendedParametersStorage?.Key?.Id ?? ExtendedParametersStorage.DefaultValuesStorage.Key.Id, clientViewId);
            }
            return default;
        }

        public static T TryGetOrAddQueriesBuilder<T>(this BuildersContext context, ParameterGroup parameterGroup, System.Func<IEnumerable<int>> getParameterIds, int clientViewId = 0) where T : ExtParamValuesBaseQueriesBuilder
        {
            if (parameterGroup == null)
                throw new System.ArgumentNullException(nameof(parameterGroup));
            if (getParameterIds == null)
                throw new System.ArgumentNullException(nameof(getParameterIds));

            // Because || short-circuits, getParameterIds is invoked only when the group does not
            // support extended parameters, so the id list is never produced when the group alone
            // decides.
            if (parameterGroup.SupportsExtendedParameters || getParameterIds().Any(ParameterInfoCache.IsExtendedOrAliasedParameter))
            {
                return context.GetOrAddQueriesBuilder<T>(parameterGroup.Key.Id, parameterGroup.ExtendedParametersStorage?.Key?.Id ?? ExtendedParametersStorage.DefaultValuesStorage.Key.Id, clientViewId);
            }
            return default;
        }

        public static T TryGetQueriesBuilder<T>(this BuildersContext context, int referenceId) where T : ExtParamValuesBaseQueriesBuilder
        {
            if (context == null)
                throw new System.ArgumentNullException(nameof(context));

            string key = GetQueriesBuilderKey<T>(referenceId);

            // Only looks up and creates nothing. A missing key and a value of another builder type
            // both return null.
            if (context.TryGetValue(key, out var value))
            {
                if (value is T queriesBuilder)
                    return queriesBuilder;
            }
            return default;
        }

        public static T TryGetQueriesBuilder<T>(this BuildersContext context, ParameterGroup parameterGroup) where T : ExtParamValuesBaseQueriesBuilder
        {
            if (parameterGroup == null)
                throw new System.ArgumentNullException(nameof(parameterGroup));

            // Uses the group's Key.Id, which matches the key the group overloads use when they
            // create the builder.
            return TryGetQueriesBuilder<T>(context, parameterGroup.Key.Id);
        }

        public static bool TryExecuteBuilder<T>(this BuildersContext context, int referenceId) where T : ExtParamValuesBaseQueriesBuilder
        {
            if (context == null)
                throw new System.ArgumentNullException(nameof(context));

            string key = GetQueriesBuilderKey<T>(referenceId);

            if (context.TryGetValue(key, out var value))
            {
                if (value is T queriesBuilder)
                {
                    // BuildBatch runs for every builder that is found, but Execute runs only for a
                    // non-empty batch. True therefore means statements were executed, and false
                    // covers both a missing builder and an empty batch.
                    var batch = queriesBuilder.BuildBatch();

                    if (!batch.IsEmpty)
                    {
                        batch.Execute();
                        return true;
                    }
                }
            }
            return false;
        }

        public static void TryExecuteBuilders(this BuildersContext context, IEnumerable<int> referenceIds)
        {
            ArgumentsValidator.ThrowIfContextIsNull(context);
            ArgumentsValidator.ThrowIfCollectionIsNull(referenceIds, nameof(referenceIds));

            // Each id is handled on its own by the single-id overload; an empty sequence does
            // nothing.
            foreach (var referenceId in referenceIds)
                TryExecuteBuilders(context, referenceId);
        }

        public static void TryExecuteBuilders(this BuildersContext context, int referenceId)
        {
            ArgumentsValidator.ThrowIfContextIsNull(context);
            ArgumentsValidator.ThrowIfGroupIdIsZero(referenceId, nameof(referenceId));

            // The seven builder kinds run in this fixed order: object deletes, value deletes,
            // value updates, version updates, inserts, check-outs, then version locks. A kind with
            // no stored builder or with an empty batch is skipped without error. Moving these
            // calls changes the order in which the batches execute.
            TryExecuteBuilder<ExtParamObjectDeleteQueriesBuilder>(context, referenceId);
            TryExecuteBuilder<ExtParamValuesDeleteQueriesBuilder>(context, referenceId);
            TryExecuteBuilder<ExtParamValuesUpdateQueriesBuilder>(context, referenceId);
            TryExecuteBuilder<ExtParamValuesUpdateVersionQueriesBuilder>(context, referenceId);
            TryExecuteBuilder<ExtParamValuesInsertQueriesBuilder>(context, referenceId);
            TryExecuteBuilder<ExtParamValuesCheckOutQueriesBuilder>(context, referenceId);
            TryExecuteBuilder<LockObjectVersionExtParametersQueryBuilder>(context, referenceId);
        }

        /// <summary>
        /// The key is the type name, an underscore, then the id. For example,
        /// ExtParamValuesInsertQueriesBuilder with id 42 gives
        /// "ExtParamValuesInsertQueriesBuilder_42", so different builder types for the same id get
        /// separate entries.
        /// </summary>
        public static string GetQueriesBuilderKey<T>(int referenceId) where T : ExtParamValuesBaseQueriesBuilder => $"{typeof(T).Name}_{referenceId}";
    }
}
