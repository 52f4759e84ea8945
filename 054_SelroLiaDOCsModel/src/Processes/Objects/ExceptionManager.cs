/*
 * Keeps a per-thread stack of collected exceptions and a global map from exception type to
 * handler. A thread must call Allow before RegisterException has any effect. ExtractExceptions
 * then copies that thread's stack newest-first without emptying it, ClearExceptionStack empties
 * it, and Deny drops the thread's entry entirely. The thread map and the handler map each have
 * their own lock, so the two parts never block one another.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	public static class ExceptionManager
	{
		#region Поля закрытые статические

		/// <summary>
		/// Guards every read and write of the thread-to-stack map.
		/// </summary>
		private static readonly object _lockChangeExceptions = new object();

		private static readonly Dictionary<Thread, Stack<Exception>> _exceptions =
			new Dictionary<Thread, Stack<Exception>>();

		/// <summary>
		/// Guards only the handler map, separately from the lock on the thread map.
		/// </summary>
		private static readonly object _lockObject = new object();
		private static readonly Dictionary<Type, Exceptions.ExceptionHandler> _handlers = new Dictionary<Type, Exceptions.ExceptionHandler>();

		#endregion

		#region Свойства открытые статические

		/// <summary>
		/// True only when the current thread is registered and its stack holds at least one
		/// exception.
		/// </summary>
		public static bool HasExceptions => ExistThreadExceptions( Thread.CurrentThread );

		#endregion

		#region Методы открытые статические

		public static void Allow()
		{
			AddThread( Thread.CurrentThread );
		}

		public static void Deny()
		{
			RemoveThread( Thread.CurrentThread );
		}

		public static void RegisterException( Exception e )
		{
			RegisterThreadException( Thread.CurrentThread, e );
		}

		public static Exception[] ExtractExceptions()
		{
			// A thread that never called Allow, or has already called Deny, gets an empty array
			// rather than null.
			return ExtractThreadExceptions( Thread.CurrentThread ) ?? Array.Empty<Exception>();
		}

		public static void ClearExceptionStack()
		{
			ClearThreadExceptionStack( Thread.CurrentThread );
		}

		#endregion

		#region Методы приватные статические

		private static void ClearThreadExceptionStack( Thread thread )
		{
			if ( thread == null )
				return;

			lock ( _lockChangeExceptions )
			{
				if ( Exceptions.TryGetValue( thread, out var list ) )
				{
					list.Clear();
				}
			}
		}

		private static void RegisterThreadException( Thread thread, Exception e )
		{
			if ( thread == null || e == null )
				return;

			lock ( _lockChangeExceptions )
			{
				// Exceptions for a thread without an entry are dropped silently.
				if ( Exceptions.TryGetValue( thread, out var list ) )
				{
					list.Push( e );
				}
			}
		}

		private static Exception[] ExtractThreadExceptions( Thread thread )
		{
			if ( thread == null )
				return null;

			Exception[] result = null;

			lock ( _lockChangeExceptions )
			{
				if ( Exceptions.TryGetValue( thread, out var list ) )
				{
					var index = 0;
					// Enumerating a Stack yields the latest push first, so after pushing A then B
					// the array is [B, A]; the stack itself keeps both entries.
					result = new Exception[list.Count];
					foreach ( var exception in list )
					{
						result[index] = exception;
						index++;
					}
				}
			}

			return result;
		}

		private static bool ExistThreadExceptions( Thread thread )
		{
			if ( thread == null )
				return false;

			bool result;
			Stack<Exception> list;

			lock ( _lockChangeExceptions )
			{
				result = Exceptions.TryGetValue( thread, out list );
			}

			return result && !list.IsNullOrEmpty();
		}

		private static void AddThread( Thread thread )
		{
			if ( thread == null )
				return;

			lock ( _lockChangeExceptions )
			{
				// A second Allow keeps the existing stack and its contents instead of replacing
				// it.
				if ( !Exceptions.ContainsKey( thread ) )
				{
					Exceptions.Add( thread, new Stack<Exception>() );
				}
			}
		}

		private static void RemoveThread( Thread thread )
		{
			if ( thread == null )
				return;

			lock ( _lockChangeExceptions )
			{
				Exceptions.Remove( thread );
			}
		}

		#endregion

		private static Dictionary<Thread, Stack<Exception>> Exceptions => _exceptions;

		private static Dictionary<Type, Exceptions.ExceptionHandler> Handlers => _handlers;

		#region Методы открытые статические

		public static void RegisterExceptionHandler( Type exceptionType, Exceptions.ExceptionHandler handler )
		{
			if ( exceptionType == null )
				throw new ArgumentNullException( nameof( exceptionType ) );

			if ( handler == null )
				throw new ArgumentNullException( nameof( handler ) );

			lock ( _lockObject )
			{
				// Registering again for the same type replaces the earlier handler.
				if ( Handlers.ContainsKey( exceptionType ) )
				{
					Handlers[exceptionType] = handler;
				}
				else
				{
					Handlers.Add( exceptionType, handler );
				}
			}
		}

		public static Exceptions.ExceptionHandler GetExceptionHandler( Type exceptionType )
		{
			if ( exceptionType == null )
				return null;

			lock ( _lockObject )
			{
				// Lookup is by the exact type given; no base-type handler is looked up as a
				// fallback.
				return Handlers.TryGetValue( exceptionType, out var handler ) ? handler : null;
			}
		}

		#endregion
	}
}
