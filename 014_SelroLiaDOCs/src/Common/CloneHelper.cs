using System;
using System.Collections;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Copies values for Clone methods. A value marked fixed for cloning (see IFixedForClone) is
    /// not changed after it is built, so it is shared instead of copied. Otherwise ICloneable
    /// values are cloned, arrays, lists and dictionaries are rebuilt as the same type with copied
    /// items, and anything else (strings, value types, other objects) is shared.
    /// </summary>
    public static class CloneHelper
    {
        public static object Clone(object source, bool fixedForCloning = false)
        {
            if (source == null || fixedForCloning)
                return source;

            if (source is string || source.GetType().IsValueType)
                return source;

            if (source is Array array)
            {
                Array copy = (Array)array.Clone();
                if (copy.Rank == 1)
                {
                    for (int i = copy.GetLowerBound(0); i <= copy.GetUpperBound(0); i++)
                        copy.SetValue(Clone(copy.GetValue(i), false), i);
                }
                return copy;
            }

            if (source is ICloneable cloneable)
                return cloneable.Clone();

            if (source is IDictionary dictionary && TryCreate(source.GetType(), out object newDictionary))
            {
                IDictionary result = (IDictionary)newDictionary;
                foreach (DictionaryEntry entry in dictionary)
                    result.Add(entry.Key, Clone(entry.Value, false));
                return result;
            }

            if (source is IList list && TryCreate(source.GetType(), out object newList))
            {
                IList result = (IList)newList;
                foreach (object item in list)
                    result.Add(Clone(item, false));
                return result;
            }

            return source;
        }

        private static bool TryCreate(Type type, out object instance)
        {
            instance = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
            return instance != null;
        }
    }
}
