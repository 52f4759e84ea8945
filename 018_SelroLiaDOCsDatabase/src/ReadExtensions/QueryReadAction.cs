/*
 * Chooses, once per result type T, how a query is turned into a T. The static constructor stores
 * that choice in Instance, and callers then invoke Get with the query.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System;
    using System.Collections.Generic;
    using Common.Extensions;
    using Data;

    internal abstract class QueryReadAction<T>
    {
        public static QueryReadAction<T> Instance { get; }

        static QueryReadAction()
        {
            Instance = Create();
        }

        private static QueryReadAction<T> Create()
        {
            Type iListType = typeof(T);

            // Collection types are checked first. List<> and HashSet<> get their dedicated
            // actions, built by reflection because only the item type is known as a Type. Any
            // other collection falls to ICollectionQueryReadAction.
            if (iListType.TryGetCollectionItemType(out Type itemType))
            {
                Type definition = iListType.IsGenericType ? iListType.GetGenericTypeDefinition() : null;

                if (definition == typeof(List<>))
                {
                    return (QueryReadAction<T>)Activator.CreateInstance(typeof(ListQueryReadAction<>).MakeGenericType(itemType));
                }

                if (definition == typeof(HashSet<>))
                {
                    return (QueryReadAction<T>)Activator.CreateInstance(typeof(HashSetQueryReadAction<>).MakeGenericType(itemType));
                }

                return new ICollectionQueryReadAction<T>();
            }

            if (iListType == typeof(DynamicDataSet))
            {
                return new DynamicDataSetQueryReadAction<T>();
            }

            if (iListType == typeof(DynamicDataTable))
            {
                return new DynamicDataTableQueryReadAction<T>();
            }

            // Types that IsSystemType accepts are read as one scalar. Anything left gets
            // ErrorQueryReadAction, so the failure surfaces when Get is called, not in this
            // constructor.
            if (iListType.IsSystemType())
            {
                return new ScalarQueryReadAction<T>();
            }

            return new ErrorQueryReadAction<T>();
        }

        public abstract T Get(Query query, bool inSeparateSession);
    }
}
