/*
 * Four generic managers plug into WeakEventManagerExBase, for events whose callbacks take zero to
 * three arguments. Each manager stores three delegates: one builds the native event handler from
 * an IOnEvent, and two attach and detach that handler on a source. CreateList gives the base an
 * ActionEventSubscriberList for a source, and that list builds its handler once from itself. When
 * the source raises the event, the handler calls the list's OnEvent, which forwards the arguments
 * to Invocator.
 */
using System;
using SelroLia.DOCs.Common.WeakEvents;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers
{
	/// <summary>
	/// Zero-argument form. Subscribers are plain Action delegates, so the native handler's
	/// arguments never reach OnEvent.
	/// </summary>
	public class WeakEventManagerEx<TEventSource, TEvent> : WeakEventManagerExBase<TEventSource, Action> where TEventSource : class
	{
		/// <summary>
		/// Receives the subscriber list as IOnEvent and must return a TEvent delegate that calls
		/// back into it, for example x =&gt; x.OnEvent.
		/// </summary>
		private readonly Func<IOnEvent, TEvent> _handlerCreator;
		private readonly Action<TEventSource, TEvent> _subscribe;
		private readonly Action<TEventSource, TEvent> _unSubscribe;

		public WeakEventManagerEx(Func<IOnEvent, TEvent> handlerCreator, Action<TEventSource, TEvent> subscribe,
			Action<TEventSource, TEvent> unSubscribe)
		{
			_handlerCreator = handlerCreator;
			_subscribe = subscribe;
			_unSubscribe = unSubscribe;
		}

		/// <summary>
		/// Every list gets the same three delegates; only the handler differs, because it is bound
		/// to that list.
		/// </summary>
		protected override EventSubscriberList CreateList(TEventSource source)
		{
			return new ActionEventSubscriberList(source, _handlerCreator, _subscribe, _unSubscribe);
		}

		private class ActionEventSubscriberList : EventSubscriberList, IOnEvent
		{
			private readonly Action<TEventSource, TEvent> _subscribe;
			private readonly Action<TEventSource, TEvent> _unSubscribe;
			/// <summary>
			/// Kept so that UnSubscribe passes the same delegate instance that Subscribe attached,
			/// which lets event removal find it.
			/// </summary>
			private readonly TEvent _handler;

			public ActionEventSubscriberList(TEventSource source, Func<IOnEvent, TEvent> handlerCreator,
				Action<TEventSource, TEvent> subscribe, Action<TEventSource, TEvent> unSubscribe) : base(source)
			{
				_subscribe = subscribe;
				_unSubscribe = unSubscribe;
				_handler = handlerCreator(this);
			}

			protected override void Subscribe(TEventSource source)
			{
				_subscribe(source, _handler);
			}

			protected override void UnSubscribe(TEventSource source)
			{
				_unSubscribe(source, _handler);
			}

			/// <summary>
			/// Invocator comes from EventSubscriberList; when it is null the event is ignored.
			/// </summary>
			public void OnEvent()
			{
				Invocator?.Invoke();
			}
		}

		/// <summary>
		/// Lets handlerCreator target OnEvent without the private list type being visible to
		/// callers.
		/// </summary>
		public interface IOnEvent
		{
			void OnEvent();
		}
	}

	/// <summary>
	/// One-argument form. Subscribers are Action&lt;TArg&gt;, and the native handler must pass a
	/// single value to OnEvent.
	/// </summary>
	public class WeakEventManagerEx<TEventSource, TEvent, TArg> : WeakEventManagerExBase<TEventSource, Action<TArg>>
		where TEventSource : class
	{
		private readonly Func<IOnEvent, TEvent> _handlerCreator;
		private readonly Action<TEventSource, TEvent> _subscribe;
		private readonly Action<TEventSource, TEvent> _unSubscribe;

		public WeakEventManagerEx(Func<IOnEvent, TEvent> handlerCreator, Action<TEventSource, TEvent> subscribe,
			Action<TEventSource, TEvent> unSubscribe)
		{
			_handlerCreator = handlerCreator;
			_subscribe = subscribe;
			_unSubscribe = unSubscribe;
		}

		protected override EventSubscriberList CreateList(TEventSource source)
		{
			return new ActionEventSubscriberList(source, _handlerCreator, _subscribe, _unSubscribe);
		}

		/// <summary>
		/// Same per-source list as in the zero-argument form, but its OnEvent takes one value.
		/// </summary>
		private class ActionEventSubscriberList : EventSubscriberList, IOnEvent
		{
			private readonly Action<TEventSource, TEvent> _subscribe;
			private readonly Action<TEventSource, TEvent> _unSubscribe;
			private readonly TEvent _handler;

			public ActionEventSubscriberList(TEventSource source, Func<IOnEvent, TEvent> handlerCreator,
				Action<TEventSource, TEvent> subscribe, Action<TEventSource, TEvent> unSubscribe) : base(source)
			{
				_subscribe = subscribe;
				_unSubscribe = unSubscribe;
				_handler = handlerCreator(this);
			}

			protected override void Subscribe(TEventSource source)
			{
				_subscribe(source, _handler);
			}

			protected override void UnSubscribe(TEventSource source)
			{
				_unSubscribe(source, _handler);
			}

			/// <summary>
			/// Forwards arg unchanged to Invocator; nothing happens when Invocator is null.
			/// </summary>
			public void OnEvent(TArg arg)
			{
				Invocator?.Invoke(arg);
			}
		}

		public interface IOnEvent
		{
			void OnEvent(TArg arg);
		}
	}

	/// <summary>
	/// Two-argument form. NotifyPropertyChangedAdapter uses it with object and
	/// PropertyChangedEventArgs, so a PropertyChangedEventHandler can target OnEvent directly.
	/// </summary>
	public class WeakEventManagerEx<TEventSource, TEvent, TArg1, TArg2> : WeakEventManagerExBase<TEventSource, Action<TArg1, TArg2>>
		where TEventSource : class
	{
		private readonly Func<IOnEvent, TEvent> _handlerCreator;
		private readonly Action<TEventSource, TEvent> _subscribe;
		private readonly Action<TEventSource, TEvent> _unSubscribe;

		public WeakEventManagerEx(Func<IOnEvent, TEvent> handlerCreator, Action<TEventSource, TEvent> subscribe,
			Action<TEventSource, TEvent> unSubscribe)
		{
			_handlerCreator = handlerCreator;
			_subscribe = subscribe;
			_unSubscribe = unSubscribe;
		}

		protected override EventSubscriberList CreateList(TEventSource source)
		{
			return new ActionEventSubscriberList(source, _handlerCreator, _subscribe, _unSubscribe);
		}

		private class ActionEventSubscriberList : EventSubscriberList, IOnEvent
		{
			private readonly Action<TEventSource, TEvent> _subscribe;
			private readonly Action<TEventSource, TEvent> _unSubscribe;
			private readonly TEvent _handler;

			public ActionEventSubscriberList(TEventSource source, Func<IOnEvent, TEvent> handlerCreator,
				Action<TEventSource, TEvent> subscribe, Action<TEventSource, TEvent> unSubscribe) : base(source)
			{
				_subscribe = subscribe;
				_unSubscribe = unSubscribe;
				_handler = handlerCreator(this);
			}

			protected override void Subscribe(TEventSource source)
			{
				_subscribe(source, _handler);
			}

			protected override void UnSubscribe(TEventSource source)
			{
				_unSubscribe(source, _handler);
			}

			/// <summary>
			/// Sender and args reach subscribers in the order the native handler passed them.
			/// </summary>
			public void OnEvent(TArg1 arg1, TArg2 arg2)
			{
				Invocator?.Invoke(arg1, arg2);
			}
		}

		public interface IOnEvent
		{
			void OnEvent(TArg1 arg1, TArg2 arg2);
		}
	}

	/// <summary>
	/// Three-argument form, with the same structure and Action&lt;TArg1, TArg2, TArg3&gt;
	/// subscribers.
	/// </summary>
	public class WeakEventManagerEx<TEventSource, TEvent, TArg1, TArg2, TArg3> : WeakEventManagerExBase<TEventSource, Action<TArg1, TArg2, TArg3>>
		where TEventSource : class
	{
		private readonly Func<IOnEvent, TEvent> _handlerCreator;
		private readonly Action<TEventSource, TEvent> _subscribe;
		private readonly Action<TEventSource, TEvent> _unSubscribe;

		public WeakEventManagerEx(Func<IOnEvent, TEvent> handlerCreator, Action<TEventSource, TEvent> subscribe,
			Action<TEventSource, TEvent> unSubscribe)
		{
			_handlerCreator = handlerCreator;
			_subscribe = subscribe;
			_unSubscribe = unSubscribe;
		}

		protected override EventSubscriberList CreateList(TEventSource source)
		{
			return new ActionEventSubscriberList(source, _handlerCreator, _subscribe, _unSubscribe);
		}

		private class ActionEventSubscriberList : EventSubscriberList, IOnEvent
		{
			private readonly Action<TEventSource, TEvent> _subscribe;
			private readonly Action<TEventSource, TEvent> _unSubscribe;
			private readonly TEvent _handler;

			public ActionEventSubscriberList(TEventSource source, Func<IOnEvent, TEvent> handlerCreator,
				Action<TEventSource, TEvent> subscribe, Action<TEventSource, TEvent> unSubscribe) : base(source)
			{
				_subscribe = subscribe;
				_unSubscribe = unSubscribe;
				_handler = handlerCreator(this);
			}

			protected override void Subscribe(TEventSource source)
			{
				_subscribe(source, _handler);
			}

			protected override void UnSubscribe(TEventSource source)
			{
				_unSubscribe(source, _handler);
			}

			/// <summary>
			/// Forwards all three arguments in order to Invocator, and skips the call when
			/// Invocator is null.
			/// </summary>
			public void OnEvent(TArg1 arg1, TArg2 arg2, TArg3 arg3)
			{
				Invocator?.Invoke(arg1, arg2, arg3);
			}
		}

		/// <summary>
		/// The delegate that handlerCreator returns must be able to call this signature, passing
		/// values of these three types.
		/// </summary>
		public interface IOnEvent
		{
			void OnEvent(TArg1 arg1, TArg2 arg2, TArg3 arg3);
		}
	}
}
