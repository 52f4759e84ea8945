/*
 * Binds a delegate to Exception's non-public InternalPreserveStackTrace once, in the static
 * constructor, so PrepareForRethrow can keep an exception's existing stack trace before it is
 * thrown again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class ExceptionExtensions
	{
		private static readonly Action<Exception> _internalPreserveStackTrace;

		static ExceptionExtensions()
		{
			MethodInfo preserveStackTrace = typeof (Exception).GetMethod( "InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic );
			// If the runtime lacks that method, the static constructor throws, and every use of
			// the class then fails with TypeInitializationException.
			if (preserveStackTrace == null)
				throw new Exception();

			_internalPreserveStackTrace = preserveStackTrace.CreateDelegate<Action<Exception>>();
		}

		public static Exception PrepareForRethrow( this Exception exception )
		{
			_internalPreserveStackTrace( exception );
			return exception;
		}
	}
}
