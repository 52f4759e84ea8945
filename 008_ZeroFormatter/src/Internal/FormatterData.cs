/*
 * Describes one closed formatter type for a resolver and element type pair. It looks up that
 * type's constructor and members by name on first use and caches each result. Formatter calls the
 * static Default getter to get a shared instance.
 */
using System;
using System.Reflection;

namespace ZeroFormatter.Internal
{
    internal sealed class FormatterData
    {
        public readonly Type Type;
        public readonly TypeInfo TypeInfo;
        ConstructorInfo _ctor;
        MethodInfo _getDefault;
        MethodInfo _serialize;
        MethodInfo _deserialize;
        MethodInfo _noUseDirtyTracker;
        MethodInfo _getHintSize;

        public FormatterData(Type resolverType, Type elementType)
        {
            Type = TypeCache.FormatterType.MakeGenericType(resolverType, elementType);
            TypeInfo = Type.GetTypeInfo();
        }

        /// <summary>
        /// These caches have no locking, so concurrent first calls may each look the member up and
        /// store an equivalent value.
        /// </summary>
        public ConstructorInfo Ctor => _ctor ?? (_ctor = TypeInfo.GetConstructor(Type.EmptyTypes));

        public MethodInfo GetDefault => _getDefault ?? (_getDefault = TypeInfo.GetMethod("get_Default"));

        public MethodInfo Serialize => _serialize ?? (_serialize = TypeInfo.GetMethod("Serialize"));

        public MethodInfo Deserialize => _deserialize ?? (_deserialize = TypeInfo.GetMethod("Deserialize"));

        public MethodInfo NoUseDirtyTracker => _noUseDirtyTracker ?? (_noUseDirtyTracker = TypeInfo.GetMethod("get_NoUseDirtyTracker"));

        public MethodInfo GetHintSize => _getHintSize ?? (_getHintSize = TypeInfo.GetMethod("GetHintSize"));

        ZeroFormatter.Formatters.IFormatter _formatter;

        /// <summary>
        /// Invoked with a null target, so Default must be static. A result that does not implement
        /// IFormatter leaves null, and the next call tries again.
        /// </summary>
        public ZeroFormatter.Formatters.IFormatter Formatter => _formatter ?? (_formatter = GetDefault.Invoke(null, null) as ZeroFormatter.Formatters.IFormatter);
    }
}
