/*
 * Stores caller handlers for property and collection change notifications in the shared
 * SubscriptionSettings, grouped by the value or item type the handler asks for. When a filter is
 * given, each leaf property path in it is walked, and the view-model properties and collection
 * types it touches are registered up front through SubscriptionHelperTypeRegistrator. Handlers are
 * kept as object-typed actions. The nested WrappedEvent converts the object-typed change info back
 * to the requested type, and holds the callback either directly or inside a weak event. The walk
 * passes each node's element type on as the owner type for the next node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.Common.WeakEvents;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Filter;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters;
using WeakEvent = SelroLia.DOCs.Common.WeakEvents.WeakEvent;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Registrators
{
    internal class SubscriptionHelperHandlerRegistrator
    {
        private readonly SubscriptionSettings _settings;
        private readonly SubscriptionHelperTypeRegistrator _typeRegistrator;
        /// <summary>
        /// Chosen once per registrator; every handler added through this instance is wrapped with
        /// the same strong or weak mode.
        /// </summary>
        private readonly bool _useWeak;

        public SubscriptionHelperHandlerRegistrator(SubscriptionSettings settings, SubscriptionHelperTypeRegistrator typeRegistrator, bool useWeak)
        {
            _settings = settings;
            _typeRegistrator = typeRegistrator;
            _useWeak = useWeak;
        }

        public void AddPropertyHandler(Action<PropertyChangeInfo<object>> action, EventFilter filter)
        {
            // The non-generic overload files the handler under the typeof(object) key.
            AddPropertyHandler<object>(action, filter);
        }

        public void AddPropertyHandler<TProperty>(Action<PropertyChangeInfo<TProperty>> action, EventFilter filter)
        {
            // GetOrAdd creates the list on first use, so all handlers for the same TProperty share
            // one list; adding the same action twice appends two entries.
            var handlerList = _settings.PropertyHandlers.GetOrAdd(typeof(TProperty),
                () => new List<Tuple<EventFilter, Action<PropertyChangeInfo<object>>>>());

            var wrappedEvent = new WrappedEvent<PropertyChangeInfo<TProperty>, PropertyChangeInfo<object>>(action, _useWeak, x => x.ConvertTo<TProperty>());

            handlerList.Add(Tuple.Create(filter, new Action<PropertyChangeInfo<object>>(wrappedEvent.Invoke)));

            // A null filter still stores the handler but skips all type registration.
            if (filter is null)
                return;

            var propertyPathFilter = filter.GetFilter();

            // False here: element types along the path are not also tried as collections, unlike
            // the collection-handler case.
            RegisterFilter(propertyPathFilter, false);
        }

        public void AddCollectionHandler(Action<CollectionChangeInfo<object>> action, EventFilter filter)
        {
            AddCollectionHandler<object>(action, filter);
        }

        public void AddCollectionHandler<TItem>(Action<CollectionChangeInfo<TItem>> action, EventFilter filter)
        {
            var handlerList = _settings.CollectionHandlers.GetOrAdd(typeof(TItem),
                () => new List<Tuple<EventFilter, Action<CollectionChangeInfo<object>>>>());

            var wrapper = new WrappedEvent<CollectionChangeInfo<TItem>, CollectionChangeInfo<object>>(action, _useWeak, x => x.ConvertTo<TItem>());

            handlerList.Add(Tuple.Create(filter, new Action<CollectionChangeInfo<object>>(wrapper.Invoke)));

            if (filter is null)
                return;

            var propertyPathFilter = filter.GetFilter();

            // True here: after the walk, every node's element type is also offered to
            // TryRegisterCollection.
            RegisterFilter(propertyPathFilter, true);
        }

        /// <summary>
        /// Flattens composites depth first into their leaf paths; for example, composite(A,
        /// composite(B, C)) yields A, B, C. Any other filter kind yields nothing.
        /// </summary>
        private IEnumerable<FilterPropertyPath> GetPathsFromFilter(IPropertyPathFilter filter)
        {
            if (filter is PropertyPathCompositeFilter compositeFilter)
            {
                foreach (var f in compositeFilter.Filters)
                    foreach (var path in GetPathsFromFilter(f))
                        yield return path;
            }
            else if (filter is PropertyPathFilter pathFilter)
                yield return pathFilter.FilterPath;
        }

        private void RegisterFilter(IPropertyPathFilter filter, bool registerCollectionAtAll)
        {
            GetPathsFromFilter(filter).ForEach(x =>
                                               {
                                                   RegisterTypesForPath(x, registerCollectionAtAll);
                                               });
        }

        private void RegisterTypesForPath(FilterPropertyPath path, bool registerCollectionAtAll)
        {
            // Snapshots of the current property adapters and collection adapter keys are handed to
            // the path's own check before anything is registered.
            path.CheckTypes(_settings.PropertyAdapters.Values.ToArray(), _settings.CollectionAdapters.Keys.ToArray());
            // Holds the previous node's element type, which is the owner of the current node; it
            // is null before the first node.
            Type? type = null;
            foreach (var node in path.Path)
            {
                switch (node.NodeType)
                {
                    case PathNodeType.Root:
                        break;
                    case PathNodeType.Property:
                        // A property right after the root is registered on the root's element
                        // type, because that is what type holds at this point.
                        _typeRegistrator.RegisterPropertyInternal(node.PropertyName!, type, node.ElemenType);
                        break;
                    case PathNodeType.CollectionItem:
                        _typeRegistrator.TryRegisterCollection(type);
                        break;
                    case PathNodeType.Any:
                        // Any: every public instance property of the preceding type is registered,
                        // and the type itself is tried as a collection.
                        type.GetProperties(BindingFlags.Public | BindingFlags.Instance).ForEach(x =>
                                                                                                {
                                                                                                    _typeRegistrator.RegisterPropertyInternal(x.Name, x.DeclaringType, x.PropertyType);
                                                                                                });
                        _typeRegistrator.TryRegisterCollection(type);
                        break;
                    case PathNodeType.AnyWithChildren:
                        // Gathers the types reachable from the preceding type by following public
                        // property types and, where a collection adapter matches, the collection
                        // item type.
                        var allParentTypes = type!.FlattenManyUnique(vmType => vmType
                                                                              .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                                                              .Select(x => x.PropertyType)
                                                                              .Concat(_typeRegistrator.GetCollectionTypeData(vmType)?.ItemType)
                                                                              .SkipNulls()
                                                                              .ToArray(), x => x)
                                                   .ToArray();
                        allParentTypes.SelectMany(vmType => vmType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                                      .ToArray()
                                      .ForEach(x => { _typeRegistrator.RegisterPropertyInternal(x.Name, x.DeclaringType, x.PropertyType); });
                        allParentTypes.ForEach(_typeRegistrator.TryRegisterCollection);
                        break;
                    case PathNodeType.Repeat:
                        // Repeat recurses into the nested path with the same flag; that walk
                        // starts again with its own null owner.
                        RegisterTypesForPath(node.Path!, registerCollectionAtAll);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Advances the owner so the next node is registered against this node's element
                // type.
                type = node.ElemenType;
            }

            // Example: for Root(Vm) -> Items(ObservableCollection<X>) -> item(X), the types Vm,
            // ObservableCollection<X> and X are each tried; only those with a matching adapter get
            // recorded.
            if (registerCollectionAtAll)
                path.Path.Select(x => x.ElemenType)
                    .ToArray()
                    .ForEach(_typeRegistrator.TryRegisterCollection);
        }

        #region Nested type: WrappedEvent<TInArg,TExArg>

        private class WrappedEvent<TInArg, TExArg>
            where TInArg : ChangeInfoBase
            where TExArg : ChangeInfoBase
        {
            private readonly Action<TInArg>? _action;
            private readonly WeakEvent.IWeakEvent<Action<TInArg>>? _weak;
            private readonly Func<TExArg, TInArg?> _converter;

            public WrappedEvent(Action<TInArg> action, bool useWeak, Func<TExArg, TInArg?> converter)
            {
                if (useWeak)
                {
                    // In weak mode the action is kept only inside the weak event, and _action
                    // stays null.
                    var wevent = WeakEvent.Create<Action<TInArg>>();
                    wevent.Add(action);
                    _weak = wevent;
                    _action = null;
                }
                else
                {
                    _action = action;
                    _weak = null;
                }

                _converter = converter;
            }

            public void Invoke(TExArg arg)
            {
                var value = _converter(arg);
                // A null result from the converter suppresses the call entirely.
                if (value == null)
                    return;

                // The direct action wins; otherwise the weak event's raise delegate is used, and
                // nothing happens when that delegate is null.
                if (_action is { })
                    _action(value);
                else
                    _weak?.GetRaiseDelegate()?.Invoke(value);
            }
        }

        #endregion
    }
}
