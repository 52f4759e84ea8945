using System;

namespace SelroLia.DOCs.Common.WeakEvents
{
	/// <summary>
	/// Events whose handlers are held weakly: a handler's object may be collected while it is
	/// still added, and is then no longer called.
	/// </summary>
	public static class WeakEvent
	{
		public interface IWeakEvent<TDelegate> where TDelegate : class
		{
			void Add(TDelegate handler);

			void Remove(TDelegate handler);

			/// <summary>
			/// A delegate calling the handlers still alive, or null when there is none.
			/// </summary>
			TDelegate GetRaiseDelegate();
		}

		public static IWeakEvent<TDelegate> Create<TDelegate>() where TDelegate : class
		{
			if (!typeof(Delegate).IsAssignableFrom(typeof(TDelegate)))
				throw new ArgumentException($"{typeof(TDelegate)} is not a delegate type");

			return new WeakEventImpl<TDelegate>();
		}

		private sealed class WeakEventImpl<TDelegate> : IWeakEvent<TDelegate> where TDelegate : class
		{
			private readonly WeakDelegateList<TDelegate> _handlers = new WeakDelegateList<TDelegate>();

			public void Add(TDelegate handler) => _handlers.Add(handler);

			public void Remove(TDelegate handler) => _handlers.Remove(handler);

			public TDelegate GetRaiseDelegate() => _handlers.GetInvocator();
		}
	}
}
