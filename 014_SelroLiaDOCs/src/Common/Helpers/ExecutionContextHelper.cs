/*
 * Builds nested chains of wrapper callbacks. Each provider receives a continuation and must call
 * it for the inner code to run. Make starts a chain, each Add nests a new provider inside the ones
 * before it, and Run passes the final action to the outermost provider. The non-generic builder
 * passes no value. The generic builder carries a value supplied by providers, and each
 * value-producing Add pairs the values so far with the new one in a Tuple. A provider that never
 * calls its continuation stops everything inside it.
 */
using System;

namespace SelroLia.DOCs.Common.Helpers
{
	public static class ExecutionContextHelper
	{
		private class ActionContextBuilder : IActionContextBuilder
		{
			/// <summary>
			/// Composed delegate for the whole chain built so far; calling it with an action runs
			/// every earlier provider around that action.
			/// </summary>
			private readonly Action<Action> _prevContext;

			public ActionContextBuilder(Action<Action> prevContext)
			{
				_prevContext = prevContext;
			}

			public IActionContextBuilder<TContext> Add<TContext>(Action<Action<TContext>> contextProvider)
			{
				// Earlier providers run first and call this one, which supplies the value to the
				// action. Example: Make(a).Add(b).Run(f) ends up calling a(() => b(f)).
				return new ActionContextBuilder<TContext>(action => _prevContext(() => contextProvider(action)));
			}

			public IActionContextBuilder<TContext> Add<TContextArg, TContext>(Action<TContextArg, Action<TContext>> contextProvider, TContextArg contextArg)
			{
				// contextArg is captured when Add is called, not when Run is called.
				return new ActionContextBuilder<TContext>(action => _prevContext(() => contextProvider(contextArg, action)));
			}

			public IActionContextBuilder Add(Action<Action> contextProvider)
			{
				return new ActionContextBuilder(action => _prevContext(() => contextProvider(action)));
			}

			public IActionContextBuilder Add<T>(Action<T, Action> contextProvider, T contextArg)
			{
				return new ActionContextBuilder(action => _prevContext(() => contextProvider(contextArg, action)));
			}

			/// <summary>
			/// Nothing executes before Run. Builders only hold a delegate, so each Run call
			/// executes the whole chain again.
			/// </summary>
			public void Run(Action action)
			{
				_prevContext(action);
			}
		}

		private class ActionContextBuilder<TContext> : IActionContextBuilder<TContext>
		{
			private readonly Action<Action<TContext>> _prevContext;

			public ActionContextBuilder(Action<Action<TContext>> prevContext)
			{
				_prevContext = prevContext;
			}

			public IActionContextBuilder<Tuple<TContext, T>> Add<T>(Action<Action<T>> contextProvider)
			{
				// The earlier value x and this provider's value y are passed on as Tuple.Create(x,
				// y). Three value-producing steps give Tuple<Tuple<A, B>, C>.
				return new ActionContextBuilder<Tuple<TContext, T>>(action => _prevContext(x => contextProvider(y => action(Tuple.Create(x, y)))));
			}

			public IActionContextBuilder<Tuple<TContext, T>> Add<TContextArg, T>(Action<TContextArg, Action<T>> contextProvider, TContextArg contextArg)
			{
				return new ActionContextBuilder<Tuple<TContext, T>>(action => _prevContext(x => contextProvider(contextArg, y => action(Tuple.Create(x, y)))));
			}

			public IActionContextBuilder<TContext> Add(Action<Action> contextProvider)
			{
				// This provider adds no value, so TContext stays the same and the earlier value x
				// is captured and passed through to the action.
				return new ActionContextBuilder<TContext>(action => _prevContext(x => contextProvider(() => action(x))));
			}

			public IActionContextBuilder<TContext> Add<T>(Action<T, Action> contextProvider, T contextArg)
			{
				return new ActionContextBuilder<TContext>(action => _prevContext(x => contextProvider(contextArg, () => action(x))));
			}

			public void Run(Action<TContext> action)
			{
				_prevContext(action);
			}
		}

		public interface IActionContextBuilder
		{
			IActionContextBuilder<TContext> Add<TContext>(Action<Action<TContext>> contextProvider);

			IActionContextBuilder<TContext> Add<TContextArg, TContext>(Action<TContextArg, Action<TContext>> contextProvider, TContextArg contextArg);

			IActionContextBuilder Add(Action<Action> contextProvider);

			IActionContextBuilder Add<TContextArg>(Action<TContextArg, Action> contextProvider, TContextArg contextArg);

			void Run(Action action);
		}

		public interface IActionContextBuilder<TContext>
		{
			IActionContextBuilder<Tuple<TContext, T>> Add<T>(Action<Action<T>> contextProvider);

			IActionContextBuilder<Tuple<TContext, T>> Add<TContextArg, T>(Action<TContextArg, Action<T>> contextProvider, TContextArg contextArg);

			IActionContextBuilder<TContext> Add(Action<Action> contextProvider);

			IActionContextBuilder<TContext> Add<TContextArg>(Action<TContextArg, Action> contextProvider, TContextArg contextArg);

			void Run(Action<TContext> action);
		}

		public static IActionContextBuilder Make(Action<Action> contextProvider)
		{
			return new ActionContextBuilder(contextProvider);
		}

		public static IActionContextBuilder Make<T>(Action<T, Action> contextProvider, T contextArg)
		{
			// Binds contextArg once so that the chain only deals with Action<Action>.
			return new ActionContextBuilder(action => contextProvider(contextArg, action));
		}

		public static IActionContextBuilder<TContext> Make<TContext>(Action<Action<TContext>> contextProvider)
		{
			return new ActionContextBuilder<TContext>(contextProvider);
		}

		public static IActionContextBuilder<TContext> Make<TContext, TArg>(Action<TArg, Action<TContext>> contextProvider, TArg contextArg)
		{
			return new ActionContextBuilder<TContext>(action => contextProvider(contextArg, action));
		}
	}
}
