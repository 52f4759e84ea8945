/*
 * Fills collections with values read from a DbDataReader by handing result sets to
 * ScalarReadAction<T>. Create and AppendNonGeneric learn the item type only at run time, so they
 * find it with TryGetCollectionItemType and invoke the generic Append through reflection. Append
 * then picks the List, HashSet or general ICollection path, each of which reads the current result
 * set and, when the SqlContext has MultipleResult set, every following one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.ORM
{
    internal static class ListDataReader
    {
        /// <summary>
        /// T needs a public parameterless constructor for Activator.CreateInstance and an item type
        /// that TryGetCollectionItemType can find, or NotSupportedException is thrown with the type
        /// name. Exceptions raised inside Append arrive wrapped in TargetInvocationException
        /// because of the reflective Invoke.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T Create<T>(DbDataReader reader, SqlContext context)
        {
            Type type = typeof(T);
            if (!type.TryGetCollectionItemType(out Type itemType))
            {
                throw new NotSupportedException(type.FullName);
            }

            T list = Activator.CreateInstance<T>();

            typeof(ListDataReader)
                .GetMethod(nameof(Append))
                .MakeGenericMethod(itemType)
                .Invoke(null, new object[] { list, reader, context });

            return list;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Append<T>(ICollection<T> source, DbDataReader reader, SqlContext context)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // The type tests pick the most specific path, so a List<T> or HashSet<T> reaches
            // ScalarReadAction<T>.Instance.Read with its concrete static type.
            if (source is List<T> list)
            {
                AppendList(list, reader, context);
                return;
            }

            if (source is HashSet<T> hashSet)
            {
                AppendHashSet(hashSet, reader, context);
                return;
            }

            if (source is ICollection<T> collection)
            {
                AppendCollection(collection, reader, context);
                return;
            }

            throw new NotSupportedException(source.GetType().FullName);
        }

        /// <summary>
        /// Same reflective route as Create, for an existing collection whose item type is known
        /// only from its run-time type; the object must also be an ICollection of that item type,
        /// or Invoke cannot bind the argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AppendNonGeneric(IEnumerable source, DbDataReader reader, SqlContext context)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            Type type = source.GetType();
            if (!type.TryGetCollectionItemType(out Type itemType))
            {
                throw new NotSupportedException(type.FullName);
            }

            typeof(ListDataReader)
                .GetMethod(nameof(Append))
                .MakeGenericMethod(itemType)
                .Invoke(null, new object[] { source, reader, context });
        }

        /// <summary>
        /// A null context or a false MultipleResult reads only the current result set.
        /// </summary>
        public static void AppendList<T>(List<T> source, DbDataReader reader, SqlContext context)
        {
            bool multipleResult = context?.MultipleResult == true;
            do ScalarReadAction<T>.Instance.Read(source, reader);
            while (multipleResult && reader.NextResult());
        }

        public static void AppendHashSet<T>(HashSet<T> source, DbDataReader reader, SqlContext context)
        {
            bool multipleResult = context?.MultipleResult == true;
            do ScalarReadAction<T>.Instance.Read(source, reader);
            while (multipleResult && reader.NextResult());
        }

        public static void AppendCollection<T>(ICollection<T> source, DbDataReader reader, SqlContext context)
        {
            bool multipleResult = context?.MultipleResult == true;
            do ScalarReadAction<T>.Instance.Read(source, reader);
            while (multipleResult && reader.NextResult());
        }
    }
}
