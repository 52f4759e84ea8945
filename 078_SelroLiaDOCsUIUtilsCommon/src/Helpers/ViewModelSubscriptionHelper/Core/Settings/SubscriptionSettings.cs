/*
 * Holds the shared mutable state of one subscription helper. It has adapter lookups keyed by type,
 * caches of collection and property metadata built by the type registrator, and handler lists
 * keyed by the handler's requested type. The fields are readonly references, but the registrators
 * fill and read the dictionaries themselves.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings
{
    internal sealed class SubscriptionSettings
    {
        /// <summary>
        /// Keys are matched against a view model's parent types. The registrators shown read
        /// PropertyAdapters only through Values, in dictionary order.
        /// </summary>
        public readonly Dictionary<Type, ICollectionChangedAdapter> CollectionAdapters = new Dictionary<Type, ICollectionChangedAdapter>();
        public readonly Dictionary<Type, IPropertyChangeAdapter> PropertyAdapters = new Dictionary<Type, IPropertyChangeAdapter>();
        public readonly Dictionary<Type, RegisteredCollectionTypeInfo> RegisteredCollections = new Dictionary<Type, RegisteredCollectionTypeInfo>();
        /// <summary>
        /// The outer key is the owning type and the inner key is the property name.
        /// </summary>
        public readonly Dictionary<Type, Dictionary<string, PropertyData>> RegisteredProperties = new Dictionary<Type, Dictionary<string, PropertyData>>();
        /// <summary>
        /// Each entry pairs an optional filter with an object-typed wrapper around the caller's
        /// typed handler.
        /// </summary>
        public readonly Dictionary<Type, List<Tuple<EventFilter, Action<PropertyChangeInfo<object>>>>> PropertyHandlers = new Dictionary<Type, List<Tuple<EventFilter, Action<PropertyChangeInfo<object>>>>>();
        public readonly Dictionary<Type, List<Tuple<EventFilter, Action<CollectionChangeInfo<object>>>>> CollectionHandlers = new Dictionary<Type, List<Tuple<EventFilter, Action<CollectionChangeInfo<object>>>>>();
    }
}
