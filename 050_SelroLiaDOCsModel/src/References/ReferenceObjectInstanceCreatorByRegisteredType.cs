/*
 * Creates a ReferenceObject for a class when ReferenceManager supplies a special type for the
 * given Guid pair, by invoking that type's constructor that takes a single Reference. Lookups are
 * memoized per class Guid in concurrent collections. Classes with no special type are put in a
 * negative set and return null immediately on later calls, and constructors that are found are
 * cached. Null is returned for null inputs, for unregistered classes, and for types without a
 * matching constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Common.Collections;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;

namespace SelroLia.DOCs.Model.References
{
    class ReferenceObjectInstanceCreatorByRegisteredType : ReferenceObjectInstanceCreator
    {
        public override ReferenceObject CreateInstanceOfReferenceObject(Reference reference, ClassObject classObject, Guid parGuid)
        {
            if (reference is null || classObject is null)
            {
                return null;
            }

            // Both caches are keyed only by the class Guid, so parGuid matters only for the first
            // lookup of a class.
            var type = classObject.Guid;

            if (_unregisteredReferenceObjectTypes.Contains(type))
            {
                return null;
            }

            var specialReferenceObjectType = ReferenceManager.GetSpecialReferenceObjectType(parGuid, type);

            if (specialReferenceObjectType is null)
            {
                _unregisteredReferenceObjectTypes.Add(type);
            }
            else
            {
                var constructor = GetConstructorFromReferenceObjectType(specialReferenceObjectType, type);

                if (constructor != null)
                {
                    // The constructor receives only the reference; classObject and parGuid are not
                    // passed to it.
                    return constructor.Invoke(new object[] { reference }) as ReferenceObject;
                }
            }

            return null;
        }

        private ConstructorInfo GetConstructorFromReferenceObjectType(Type specialReferenceObjectType, Guid classObject)
        {
            if (specialReferenceObjectType is null)
            {
                return null;
            }

            if (!_referenceObjectTypesConstructors.TryGetValue(classObject, out var constructor))
            {
                // Searches public and non-public instance constructors and takes the first one
                // whose single parameter is Reference or a type derived from it.
                constructor = specialReferenceObjectType
                    .GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(constructorInfo =>
                    {
                        var parameterInfos = constructorInfo.GetParameters();
                        return parameterInfos.Length == 1 && typeof(Reference).IsAssignableFrom(parameterInfos[0].ParameterType);
                    })
                    .FirstOrDefault();

                if (constructor != null)
                {
                    // TryAdd lets concurrent first lookups race without throwing. A type with no
                    // matching constructor is not cached, so the search repeats on every call for
                    // it.
                    _referenceObjectTypesConstructors.TryAdd(classObject, constructor);
                }
            }

            return constructor;
        }

        /// <summary>
        /// Constructor cache keyed by class Guid.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConstructorInfo> _referenceObjectTypesConstructors = new ConcurrentDictionary<Guid, ConstructorInfo>();

        /// <summary>
        /// Class Guids already known to have no special type.
        /// </summary>
        private readonly ConcurrentHashSet<Guid> _unregisteredReferenceObjectTypes = new ConcurrentHashSet<Guid>();
    }
}
