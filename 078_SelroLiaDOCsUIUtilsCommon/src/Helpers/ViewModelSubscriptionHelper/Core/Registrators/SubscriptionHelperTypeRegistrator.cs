/*
 * Fills the shared SubscriptionSettings with collection and property metadata for view-model
 * types. A collection type is recorded once, with its item type and the adapter key found among
 * its parent types. A property is offered to the property adapters in turn until one accepts it
 * and reports its data through AddPropertyData.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;
using System.Linq;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Registrators
{
    internal class SubscriptionHelperTypeRegistrator
    {
        private readonly SubscriptionSettings _settings;

        public SubscriptionHelperTypeRegistrator(SubscriptionSettings settings)
        {
            _settings = settings;
        }

        internal RegisteredCollectionTypeInfo? GetCollectionTypeData(Type vmType)
        {
            // Takes the first parent type, in the order TypeHelper returns them, that has a
            // registered collection adapter.
            var adapterType = TypeHelper.GetAllParentTypes(vmType)
                                        .FirstOrDefault(x => _settings.CollectionAdapters.ContainsKey(x));
            if (adapterType is null)
                return null;

            // Prefers a constructed IEnumerable<T> interface, so List<int> gives int. Otherwise it
            // falls back to any interface inheriting non-generic IEnumerable, which has no generic
            // argument and so gives object.
            var genericEnumerable = vmType.GetInterfaces().FirstOrDefault(x => x.IsConstructedGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                                    ?? vmType.GetInterfaces().FirstOrDefault(x => x.IsInherit(typeof(System.Collections.IEnumerable)));
            if (genericEnumerable is null)
                return null;

            return new RegisteredCollectionTypeInfo(genericEnumerable.GetGenericArguments().FirstOrDefault() ?? typeof(object), adapterType);
        }

        public void TryRegisterCollection(Type vmType)
        {
            // The first registration is kept. Types without an adapter are not cached, so they are
            // checked again on every call.
            if (_settings.RegisteredCollections.ContainsKey(vmType))
                return;

            var collectionData = GetCollectionTypeData(vmType);
            if (collectionData == null)
                return;

            _settings.RegisteredCollections.Add(vmType, collectionData);
        }

        public void RegisterPropertyInternal(string propertyName, Type? vmType, Type propertyType)
        {
            var typeDict = _settings.RegisteredProperties.GetDictValueOrDefault(vmType);
            // A name already known for this owner stops early; otherwise the first adapter
            // returning true ends the loop, and if none accepts, nothing is stored.
            if (typeDict != null && typeDict.ContainsKey(propertyName))
                return;

            foreach (var adapter in _settings.PropertyAdapters.Values)
            {
                if (adapter.TryAddProperty(propertyName, vmType, propertyType, AddPropertyData))
                    break;
            }
        }

        private void AddPropertyData(PropertyData data)
        {
            // Keyed by the owner the adapter reports, which may differ from the requested vmType;
            // TryAdd keeps the first data for a name.
            _settings.RegisteredProperties.GetOrAdd(data.Owner, () => new Dictionary<string, PropertyData>()).TryAdd(data.Name, data);
        }
    }
}
