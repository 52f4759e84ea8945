using System;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Common.WeakEvents
{
	/// <summary>
	/// Weak subscriptions of listeners (TDelegate) to an event of many sources. Each source gets
	/// one list (CreateList), which hooks its own handler onto the source while it has listeners
	/// and calls them through Invocator; the listeners are held weakly and the source does not
	/// keep the list's listeners alive, nor the manager the source.
	/// </summary>
	public abstract class WeakEventManagerExBase<TEventSource, TDelegate>
		where TEventSource : class
		where TDelegate : class
	{
		private readonly ConditionalWeakTable<TEventSource, EventSubscriberList> _lists = new ConditionalWeakTable<TEventSource, EventSubscriberList>();

		protected abstract EventSubscriberList CreateList(TEventSource source);

		public void SubscribeEvent(TEventSource source, TDelegate handler)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			EventSubscriberList list;
			lock (_lists)
				list = _lists.GetValue(source, CreateList);

			list.Add(source, handler);
		}

		public void UnSubscribeEvent(TEventSource source, TDelegate handler)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			EventSubscriberList list;
			lock (_lists)
			{
				if (!_lists.TryGetValue(source, out list))
					return;
			}

			list.Remove(source, handler);
		}

		/// <summary>
		/// The listeners of one source.
		/// </summary>
		protected abstract class EventSubscriberList
		{
			private readonly WeakDelegateList<TDelegate> _listeners = new WeakDelegateList<TDelegate>();
			private bool _subscribed;

			protected EventSubscriberList(TEventSource source)
			{
			}

			/// <summary>
			/// Calls every listener still alive; null when there is none.
			/// </summary>
			protected TDelegate Invocator => _listeners.GetInvocator();

			protected abstract void Subscribe(TEventSource source);

			protected abstract void UnSubscribe(TEventSource source);

			internal void Add(TEventSource source, TDelegate handler)
			{
				_listeners.Add(handler);
				lock (_listeners)
				{
					if (_subscribed)
						return;
					_subscribed = true;
				}

				Subscribe(source);
			}

			internal void Remove(TEventSource source, TDelegate handler)
			{
				_listeners.Remove(handler);
				lock (_listeners)
				{
					if (!_subscribed || _listeners.Count > 0)
						return;
					_subscribed = false;
				}

				UnSubscribe(source);
			}
		}
	}
}
