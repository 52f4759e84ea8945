/*
 * Routes gateway events to handlers registered per event type, in one static map guarded by a
 * reader-writer lock. Subscribe wraps each typed handler in casts so it can be stored against the
 * shared argument and context interfaces. Publish copies the handlers for the event's runtime type
 * under a read lock and runs them after the lock is released, so a handler can call Subscribe,
 * which takes the write lock. Checks registered separately decide CanPublish, which Publish itself
 * does not consult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	public static class GatewayEventBus
	{
		#region Fields

		private static readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

		private static readonly Dictionary<Type, List<Action<IGatewayEventArgs, IGatewayEventContext>>> _mapping = new Dictionary<Type, List<Action<IGatewayEventArgs, IGatewayEventContext>>>();

		private static readonly List<Func<Boolean>> _checks = new List<Func<Boolean>>();

		#endregion

		#region Methods

		public static void SubscribeCheck(Func<Boolean> check)
		{
			if (check == null)
			{
				throw new ArgumentNullException(nameof(check));
			}

			using (new WriteLockSlimHelper(_lock, 60000))
			{
				_checks.Add(check);
			}
		}

		public static void Subscribe<T, C>(Action<T, C> action)
			where T : IGatewayEventArgs
			where C : IGatewayEventContext
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			using (new WriteLockSlimHelper(_lock, 60000))
			{
				if (!_mapping.ContainsKey(typeof(T)))
				{
					_mapping[typeof(T)] = new List<Action<IGatewayEventArgs, IGatewayEventContext>>();
				}

				// The context cast throws if Publish passes a context of another type for this
				// event type. Handlers are called only for events whose runtime type is exactly T.
				_mapping[typeof(T)].Add((t, c) => action((T)t, (C)c));
			}
		}

		public static Boolean CanPublish()
		{
			// With no checks registered, publishing is allowed; otherwise a single check returning
			// true is enough.
			if (_checks.Count == 0)
			{
				return true;
			}

			return _checks.Any(c => c());
		}

		public static void Publish<T, C>(T @event, C context)
			where T : IGatewayEventArgs
			where C : IGatewayEventContext
		{
			var actions = GetActions(@event);

			foreach (var action in actions)
			{
				action(@event, context);
			}
		}

		private static ICollection<Action<IGatewayEventArgs, IGatewayEventContext>> GetActions<T>(T @event)
			where T : IGatewayEventArgs
		{
			using (new ReadLockSlimHelper(_lock, 60000))
			{

				// The presence test and the lookup below both use the runtime type of the event.
				if (!_mapping.ContainsKey(@event.GetType()))
				{
					return new List<Action<IGatewayEventArgs, IGatewayEventContext>>();
				}

				var actions = _mapping[@event.GetType()];
				var copyActions = new List<Action<IGatewayEventArgs, IGatewayEventContext>>(actions.Count);

				copyActions.AddRange(actions);

				return copyActions;
			}
		}

		/// <summary>
		/// Удалить всех подписчиков
		/// </summary>
		public static void ClearSubscriptions()
		{
			using (new WriteLockSlimHelper(_lock, 60000))
			{
				// Only handlers are removed; checks added by SubscribeCheck stay.
				_mapping.Clear();
			}
		}

		#endregion
	}
}
