/*
 * Keeps one MacroContext per provider per thread in a static, lock-guarded map keyed by managed
 * thread ID, then by provider instance. Register stores the context for the calling or given
 * thread, Current and GetContext read it back or null, and Unregister removes it. A thread's inner
 * map is dropped once its last entry goes. The generic subclass adds only typed casts over these
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal class ContextProvider<T> : ContextProvider
		where T : MacroContext
	{
		#region Свойства закрытые

		internal new T Current => ( T )base.Current;

		#endregion

		#region Методы открытые

		internal T GetContext( Thread thread )
		{
			return ( T )GetContext( this, thread );
		}

		internal void Register( T context )
		{
			base.Register( context );
		}

		internal void Register( T context, Thread thread )
		{
			Register( this, context, thread );
		}

		internal new void Unregister()
		{
			base.Unregister();
		}

		internal void Unregister( Thread thread )
		{
			Unregister( this, thread );
		}

		#endregion
	}

	internal abstract class ContextProvider
	{
		#region Поля закрытые статические

		private static readonly Dictionary<int, Dictionary<ContextProvider, MacroContext>> _contexts =
			new Dictionary<int, Dictionary<ContextProvider, MacroContext>>();

		private static readonly Func<Thread> _defaultThread = () => Thread.CurrentThread;

		private static readonly object _lockContexts = new object();

		#endregion

		#region Свойства открытые

		internal MacroContext Current => GetContext( this, _defaultThread() );

		#endregion

		#region Методы защищенные статические

		protected static MacroContext GetContext( ContextProvider contextProvider, Thread thread )
		{
			if ( contextProvider == null )
				throw new ArgumentNullException( nameof( contextProvider ) );

			if ( thread == null )
				throw new ArgumentNullException( nameof( thread ) );

			lock ( _lockContexts )
			{
				// Null when the thread has no map or this provider has no entry in it.
				return _contexts.TryGetValue( thread.ManagedThreadId, out var dic ) && dic != null && dic.TryGetValue( contextProvider, out var context ) ? context : null;
			}
		}

		protected void Register( MacroContext context )
		{
			Register( this, context, _defaultThread() );
		}

		protected static void Register( ContextProvider contextProvider, MacroContext context, Thread thread )
		{
			lock ( _lockContexts )
			{
				// The inner map is created on a thread's first registration; registering again for
				// the same provider replaces the earlier context.
				if ( !_contexts.TryGetValue( thread.ManagedThreadId, out var dic ) || dic == null )
					_contexts[thread.ManagedThreadId] = dic = new Dictionary<ContextProvider, MacroContext>();

				dic[contextProvider] = context;
			}
		}

		protected void Unregister()
		{
			Unregister( this, _defaultThread() );
		}

		/// <summary>
		/// An unknown thread or provider is ignored.
		/// </summary>
		internal static void Unregister( ContextProvider contextProvider, Thread thread )
		{
			lock ( _lockContexts )
			{
				if ( _contexts.TryGetValue( thread.ManagedThreadId, out var dic ) && dic != null )
				{
					dic.Remove( contextProvider );
					// Removing the emptied inner map keeps the outer map from accumulating threads
					// that no longer hold contexts.
					if ( dic.Count == 0 )
					{
						_contexts.Remove( thread.ManagedThreadId );
					}
				}
			}
		}

		#endregion
	}
}
