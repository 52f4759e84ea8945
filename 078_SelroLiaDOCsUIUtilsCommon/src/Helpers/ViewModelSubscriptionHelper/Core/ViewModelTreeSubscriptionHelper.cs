/*
 * Walks a tree of objects, subscribing to the property and collection change notifications that
 * the settings register for each object's types, and passes each change to the handlers registered
 * for the changed value's type. Subscribe starts at a root, and every property value change or
 * collection add or remove recursively subscribes the new values and unsubscribes the old ones.
 * Each child path extends the sender's shortest known path. Objects are tracked in a weak-keyed
 * dictionary along with the set of paths that reach them: only the first path subscribes adapters,
 * and teardown happens once one path or fewer remains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.WeakEvents;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Events;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core
{
	class ViewModelTreeSubscriptionHelper
	{
		private readonly SubscriptionSettings _settings;
		/// <summary>
		/// Keys are held weakly, so tracking does not by itself keep an object alive; the value
		/// records every path to the object and its last seen property and collection values.
		/// </summary>
		private readonly WeakKeyDictionary<object, SubscribedObjectInfo> _subscribedObjects = new WeakKeyDictionary<object, SubscribedObjectInfo>();

		#region SubscribedObjectInfo
		private class SubscribedObjectInfo
		{
			/// <summary>
			/// Paths whose IsAlive is false are purged before every read or write, so the counts
			/// and MainPath only reflect live paths.
			/// </summary>
			private readonly HashSet<PropertyPath> _paths = new HashSet<PropertyPath>();

			public readonly Dictionary<string, WeakStorage> ParameterValues = new Dictionary<string, WeakStorage>();
			/// <summary>
			/// Value-type property values are stored here as well as in ParameterValues; the
			/// old-value lookup checks this dictionary first so the old value stays available for
			/// the equality check.
			/// </summary>
			public readonly Dictionary<string, object> BoxedValues = new Dictionary<string, object>();
			public IDisposable CollectionSubscription;
			public List<WeakStorage> CollectionValues;

			private IEnumerable<PropertyPath> Paths { get { ClearDead(); return _paths; } }

			public int PathCount { get { ClearDead(); return _paths.Count; } }

			/// <summary>
			/// The shortest path by node count, or null when no live path is left; child paths are
			/// built from it.
			/// </summary>
			public PropertyPath MainPath => Paths.MinItem(x => x.Path.Count, null);

			public bool TryAdd(PropertyPath path)
			{
				ClearDead();
				return _paths.Add(path);
			}

			public void Remove(PropertyPath path)
			{
				ClearDead();
				_paths.Remove(path);
			}

			private void ClearDead()
			{
				_paths.RemoveWhere(x => !x.IsAlive);
			}
		}
		#endregion

		public ViewModelTreeSubscriptionHelper(SubscriptionSettings settings)
		{
			_settings = settings;
		}

		#region Subscribe
		public void Subscribe(object item)
		{
			SubscribeImpl(item, null, null);
		}

		private void SubscribeImpl(object item, PropertyPath path, ChangeInfoBase sourceEvent)
		{
			if (item == null)
			{
				return;
			}

			if (path == null)
			{
				path = new PropertyPath(new PathNode(PathNodeType.Root, null, item.GetType(), item));
			}

			if (sourceEvent == null)
			{
				sourceEvent = new PropertyChangeInfo<object>(new PropertyPath(new PathNode(PathNodeType.Root, null, item.GetType(), item)), null, item, item.GetType(), null);
			}

			// TryAdd fails when this exact path is already recorded, which stops the same path
			// from being processed twice.
			var info = _subscribedObjects.GetOrAdd(item, () => new SubscribedObjectInfo());
			if (!info.TryAdd(path))
			{
				return;
			}

			// The object is already subscribed through another path, so only the new path is
			// recorded.
			if (info.PathCount > 1)
				return;

			//Properties
			if (TryGetProperties(item, out var properties))
			{
				// Properties are grouped by adapter so each adapter gets one Subscribe call with
				// all of its properties, after every adapter has had its Handler set.
				var adapters = properties.Values
					.GroupBy(x => x.Item2)
					.ToDictionary(x => x.Key, x => x.Select(y => y.Item1).ToArray());

				adapters.ForEach(x =>
					{
						x.Key.Handler = PropertyChanged;
					});

				adapters.ForEach(x =>
					{
						x.Key.Subscribe(item, x.Value);
					});

				// Resetting each property's stored value to null makes the processing below treat
				// every current non-null value as a change from null.
				ProcessItemProperties(info, properties.Values.Select(x => x.Item1), false);
			}

			//Collections
			if (TryGetCollectionData(item, out var collectionInfo))
			{
				var subscription = _settings.CollectionAdapters[collectionInfo.AdapterType].Subscribe(item, Ncc_CollectionChanged);
				info.CollectionSubscription = subscription;
				info.CollectionValues = null;

				// With CollectionValues just cleared and both memory flags set, the snapshot is
				// empty, so every current item is reported as added and subscribed.
				Ncc_CollectionChanged(item, new CollectionChangedArgs(null, null, true, true), sourceEvent);
			}

			// An empty property name processes every registered property of the item.
			ProcessPropertyChange(item, string.Empty, false, sourceEvent);
		}

		private bool TryGetCollectionData(object item, out RegisteredCollectionTypeInfo info)
		{
			info = GetCollectionData(item);
			return info != null;
		}

		private RegisteredCollectionTypeInfo GetCollectionData(object item)
		{
			// The first type in matching order that has a registration wins.
			var possibleTypes = TypeHelper.GetTypesForMatching(item);
			foreach (var type in possibleTypes)
			{
				if (_settings.RegisteredCollections.TryGetValue(type, out var registeredType))
				{
					return registeredType;
				}
			}

			return null;
		}

		/// <summary>
		/// Registrations are merged across the item's matching types; when two types register the
		/// same name, the one found first is kept. A property is dropped if its adapter type has no
		/// adapter, or if that adapter can subscribe to none of the item's types. An empty result
		/// is reported as false with a null dictionary.
		/// </summary>
		private bool TryGetProperties(object item, out Dictionary<string, (PropertyData, IPropertyChangeAdapter)> properties)
		{
			properties = null;

			var possibleTypes = TypeHelper.GetTypesForMatching(item);

			foreach (var type in possibleTypes)
			{
				if (_settings.RegisteredProperties.TryGetValue(type, out var regProps))
				{
					if (properties == null)
					{
						properties = regProps.ToDictionary(x => x.Key, x => (x.Value, (IPropertyChangeAdapter)null));
						continue;
					}

					foreach (var kvp in regProps)
					{
						if (!properties.ContainsKey(kvp.Key))
						{
							properties.Add(kvp.Key, (kvp.Value, null));
						}
					}
				}
			}

			if (properties != null)
			{
				foreach (var name in properties.Keys.ToArray())
				{
					var data = properties[name].Item1;
					var adapter = _settings.PropertyAdapters.GetDictValueOrDefault(data.AdapterType);
					if (adapter == null)
					{
						properties.Remove(name);
						continue;
					}

					if (possibleTypes.All(x => !adapter.CanSubscribe(x)))
					{
						properties.Remove(name);
						continue;
					}

					properties[name] = (data, adapter);
				}
			}

			if (properties?.Count == 0)
				properties = null;

			return properties != null;
		}
		
		/// <summary>
		/// With removeValues the entries are deleted; otherwise they are reset to null so the next
		/// read sees null as the old value.
		/// </summary>
		private void ProcessItemProperties(SubscribedObjectInfo item, IEnumerable<PropertyData> properties, bool removeValues)
		{
			foreach (var data in properties)
			{
				item.BoxedValues.Remove(data.Name);
				if (removeValues)
					item.ParameterValues.Remove(data.Name);
				else
					item.ParameterValues[data.Name] = null;
			}
		}

		private void Ncc_CollectionChanged(object sender, CollectionChangedArgs e)
		{
			Ncc_CollectionChanged(sender, e, null);
		}

		/// <summary>
		/// When the memory flags are set, added and removed items are worked out by diffing the
		/// current contents against the last snapshot. For example, snapshot [a, b] and current [b,
		/// c] give added [c] and removed [a]. Except also drops duplicate items, so a value
		/// repeated in the list is reported once.
		/// </summary>
		private void Ncc_CollectionChanged(object sender, CollectionChangedArgs e, ChangeInfoBase sourceEvent)
		{
			var item = _subscribedObjects[sender];
			var senderPath = item.MainPath;

			var added = e.AddedItems;
			var removed = e.RemovedItems;
			var values = sender as IEnumerable;

			var curValues = values?.Cast<object>().ToList() ?? new List<object>();

			if (e.CalcAddedByMemory || e.CalcRemovedByMemory)
			{
				var tmp = item.CollectionValues?.Where(x => x.IsAlive).Select(x => x.Value) ?? new List<object>();

				if (e.CalcAddedByMemory)
				{
					added = curValues.Except(tmp).ToList();
				}
				if (e.CalcRemovedByMemory)
				{
					removed = tmp.Except(curValues).ToList();
				}
			}
			// The snapshot is replaced on every notification, so the next diff compares against
			// these contents.
			item.CollectionValues = curValues.Select(x => new WeakStorage(x)).ToList();

			var type = GetCollectionData(sender).ItemType;

			var args = new CollectionChangeInfo<object>(sourceEvent, senderPath, type, removed?.AsReadOnly(), added?.AsReadOnly());
			// Nested subscribe and unsubscribe calls below receive this change as their source
			// when there was none.
			if (sourceEvent == null)
			{
				sourceEvent = args;
			}

			RunCollectionChangeHandlers(args, type);

			// Removed items are unsubscribed before added items are subscribed, each under a
			// CollectionItem node appended to the collection's path.
			removed?.SkipNulls().ForEach(x => { UnSubscribeImpl(x, senderPath.AddNode(new PathNode(PathNodeType.CollectionItem, null, x.GetType(), x)), sourceEvent); });
			added?.SkipNulls().ForEach(x => { SubscribeImpl(x, senderPath.AddNode(new PathNode(PathNodeType.CollectionItem, null, x.GetType(), x)), sourceEvent); });
		}

		/// <summary>
		/// Handlers registered for the item type and for object both run. Distinct keeps a handler
		/// from running twice when the item type is object, and each handler runs only when its
		/// filter matches.
		/// </summary>
		private void RunCollectionChangeHandlers(CollectionChangeInfo<object> args, Type collectionItemType)
		{
			var handlers = _settings.CollectionHandlers.GetDictValueOrDefault(collectionItemType);
			if (handlers == null)
			{
				handlers = new List<Tuple<Filter.EventFilter, Action<CollectionChangeInfo<object>>>>();
			}
			var objectHandlers = _settings.CollectionHandlers.GetDictValueOrDefault(typeof(object)) ?? new List<Tuple<Filter.EventFilter, Action<CollectionChangeInfo<object>>>>();

			handlers.Concat(objectHandlers).Distinct().Where(x => x.Item1.IsMatch(args)).ForEach(x => x.Item2(args));

		}

		/// <summary>
		/// This is the callback given to property adapters; it reports a single property with no
		/// source event.
		/// </summary>
		private void PropertyChanged(object sender, string propertyName)
		{
			ProcessPropertyChange(sender, propertyName, false, null);
		}

		private void ProcessPropertyChange(object sender, string propertyName, bool setNull, ChangeInfoBase sourceEvent)
		{
			if (!TryGetProperties(sender, out var props))
			{
				return;
			}

			if (propertyName == string.Empty)
			{
				props.Values.Select(x => x.Item1).ForEach(x =>
				{
					ProcessPropertyChange(sender, x, setNull, sourceEvent);
				});
				return;
			}

			if (!props.TryGetValue(propertyName, out var data))
			{
				return;
			}

			ProcessPropertyChange(sender, data.Item1, setNull, sourceEvent);
		}

		/// <summary>
		/// Compares the property's current value with the stored one and stops if they are the
		/// same. Otherwise it stores the new value, dispatches a change event along the sender's
		/// main path, and then moves the subscription from the old value to the new one.
		/// </summary>
		private void ProcessPropertyChange(object sender, PropertyData data, bool setNull, ChangeInfoBase sourceEvent)
		{
			if (!_subscribedObjects.TryGetValue(sender, out var item))
			{
				return;
			}

			var senderPath = item.MainPath;

			// A stored value-type value wins; otherwise the weakly stored value is used, which is
			// null if it was never set, was reset, or was collected.
			var oldValue = item.BoxedValues.TryGetValue(data.Name, out var boxedOld) ? boxedOld : item.ParameterValues.GetDictValueOrDefault(data.Name)?.Value;

			var newValue = setNull ? null : data.Getter(sender);
			// References are compared by reference; boxed value types are compared by value.
			if (newValue == oldValue || (newValue != null && newValue.GetType().IsValueType && newValue.Equals(oldValue)))
			{
				return;
			}

			// The stored value is updated before the handlers run, so a handler that triggers a
			// nested change sees the new value as the old one.
			item.ParameterValues[data.Name] = new WeakStorage(newValue);
			if (newValue != null && newValue.GetType().IsValueType)
				item.BoxedValues[data.Name] = newValue;
			else
				item.BoxedValues.Remove(data.Name);

			var path = senderPath.AddNode(new PathNode(PathNodeType.Property, data.Name, data.PropertyType, newValue));

			var args = new PropertyChangeInfo<object>(path, oldValue, newValue, data.PropertyType, sourceEvent);

			if (sourceEvent == null)
			{
				sourceEvent = args;
			}

			var handlers = _settings.PropertyHandlers.GetDictValueOrDefault(data.PropertyType);
			if (handlers == null)
			{
				handlers = new List<Tuple<Filter.EventFilter, Action<PropertyChangeInfo<object>>>>();
			}
			var objectHandlers = _settings.PropertyHandlers.GetDictValueOrDefault(typeof(object)) ?? new List<Tuple<Filter.EventFilter, Action<PropertyChangeInfo<object>>>>();

			handlers.Concat(objectHandlers).Distinct().Where(x => x.Item1.IsMatch(args)).ForEach(x => x.Item2(args));

			// The old subtree is released before the new one is attached; if the same object is
			// reachable both ways, its path count only drops for the old path.
			UnSubscribeImpl(oldValue, path, sourceEvent);
			SubscribeImpl(newValue, path, sourceEvent);
		}
		#endregion

		#region UnSubscribe
		public void UnSubscribe(object item)
		{
			UnSubscribeImpl(item, null, null);
		}

		/// <summary>
		/// Mirrors SubscribeImpl in reverse. Adapters are unsubscribed, every property is reported
		/// as changing to null, and the collection subscription is disposed with all remembered
		/// items reported as removed. Finally the object is dropped from tracking.
		/// </summary>
		private void UnSubscribeImpl(object item, PropertyPath path, ChangeInfoBase sourceEvent)
		{
			if (item == null)
			{
				return;
			}

			if (path == null)
			{
				path = new PropertyPath(new PathNode(PathNodeType.Root, null, item.GetType(), item));
			}

			var info = _subscribedObjects.GetDictValueOrDefault(item);
			if (info == null)
			{
				return;
			}

			// Other paths still reach the object, so only this path is removed and the
			// subscriptions stay in place.
			if (info.PathCount > 1)
			{
				info.Remove(path);
				return;
			}

			if (sourceEvent == null)
			{
				sourceEvent = new PropertyChangeInfo<object>(new PropertyPath(new PathNode(PathNodeType.Root, null, item.GetType(), item)), null, item, item.GetType(), null);
			}

			//Properties
			if (TryGetProperties(item, out var properties))
			{
				properties.Values
					.GroupBy(x => x.Item2)
					.ToDictionary(x => x.Key, x => x.Select(y => y.Item1).ToArray())
					.ForEach(x =>
					{
						x.Key.Unsubscribe(item, x.Value);
					});

				// setNull reports each property's old value changing to null, so handlers see the
				// removal and child values are unsubscribed recursively.
				ProcessPropertyChange(item, String.Empty, true, sourceEvent);

				// Stored values are deleted outright, not reset, because the object is leaving
				// tracking.
				ProcessItemProperties(info, properties.Values.Select(x => x.Item1), true);
			}

			//Collections
			if (TryGetCollectionData(item, out var collectionInfo))
			{
				var subscription = info.CollectionSubscription;
				info.CollectionSubscription = null;
				// The subscription is disposed before removals are reported, so no further
				// collection notifications arrive during teardown.
				subscription.Dispose();

				// Both memory flags are off, so exactly the live items of the last snapshot are
				// reported as removed and unsubscribed.
				Ncc_CollectionChanged(item, new CollectionChangedArgs(null, info.CollectionValues?.Where(x => x.IsAlive).Select(x => x.Value).ToList(), false, false), sourceEvent);
				info.CollectionValues = null;
			}

			_subscribedObjects.Remove(item);
		}
		#endregion
	}
}
