/*
 * Base class that builds and caches, per type, a closed generic XML serializer paired with the
 * resolver type found for that type.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using ZeroFormatter.Formatters;
using ZeroFormatter.Internal;

namespace ZeroFormatter.ServiceModel
{
    public abstract class XmlZeroFormatterSerializer : XmlObjectSerializer
    {
        protected IDataContractSurrogate _surrogate;

        private static readonly ConcurrentDictionary<Type, XmlZeroFormatterSerializer> _serializers =
            new ConcurrentDictionary<Type, XmlZeroFormatterSerializer>();

        internal static XmlZeroFormatterSerializer Create(Type type, IDataContractSurrogate dataContractSurrogate)
        {
            // The cache key is the type alone, so the surrogate given on the first call for a type
            // is kept for every later call; under concurrent first calls GetOrAdd may run the
            // factory more than once but keeps a single result.
            return _serializers.GetOrAdd(type, t =>
            {
                var resolverType = ObjectHelper.GetResolverType(t);

                var serializer = (XmlZeroFormatterSerializer)Activator.CreateInstance(
                    typeof(XmlZeroFormatterSerializer<,>).MakeGenericType(t, resolverType));

                serializer.SetSurrogate(dataContractSurrogate);

                return serializer;
            });
        }

        protected virtual void SetSurrogate(IDataContractSurrogate surrogate)
        {
            _surrogate = surrogate;
        }
    }
}
