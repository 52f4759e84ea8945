/*
 * Builds and fills collections whose type is only known at run time. Create instantiates T with
 * its parameterless constructor. It then calls the generic Append for T's item type by reflection.
 * Append routes the reader to the ValueReadAction overload that matches the collection's concrete
 * type.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Runtime.CompilerServices;
    using Common.Extensions;

    internal static class ListQueryReader
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T Create<T>(DbDataReader reader)
        {
            Type iListType = typeof(T);

            if (iListType.TryGetCollectionItemType(out Type itemType))
            {
                T result = (T)Activator.CreateInstance(iListType);
                // Reflection is needed because the item type exists only as a Type value here.
                // Append must stay public, because GetMethod with just a name finds public methods
                // only.
                typeof(ListQueryReader).GetMethod(nameof(Append)).MakeGenericMethod(itemType).Invoke(null, new object[] { result, reader });
                return result;
            }

            throw new NotSupportedException(iListType.FullName);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Append<T>(ICollection<T> source, DbDataReader reader)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // List and HashSet are tested first so that the overloads taking those exact parameter
            // types are used.
            if (source is List<T> sourceList)
            {
                ValueReadAction<T>.Instance.Read(sourceList, reader);
            }
            else if (source is HashSet<T> sourceHashSet)
            {
                ValueReadAction<T>.Instance.Read(sourceHashSet, reader);
            }
            else if (source is ICollection<T> sourceICollection)
            {
                ValueReadAction<T>.Instance.Read(sourceICollection, reader);
            }
            else
            {
                throw new NotSupportedException(source.GetType().FullName);
            }
        }
    }
}
