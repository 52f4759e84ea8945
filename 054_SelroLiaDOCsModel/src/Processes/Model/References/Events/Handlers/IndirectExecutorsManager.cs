/*
 * Finds the users who execute a state whose executors come from another state of the same
 * procedure. The overload taking an ISupportIndirectExecutor finds the provider state by the guid
 * in its ExecutorProvider. If no such state exists, it reports the problem through
 * EventsManager.Exceptions. Otherwise it passes the provider to the overload taking a StateObject.
 * That overload reads executors for a WorkObject from the process data and falls back to
 * EventHandlerHelper when none are found, returning each user once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Authentication;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources;

using Strings = SelroLia.DOCs.Model.Processes.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	using SelroLia.DOCs.Model.Parameters;
	using SelroLia.DOCs.Model.Processes.Events;
	using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

	internal static class IndirectExecutorsManager
	{
		public static IEnumerable<User> GetExecutors( StateObject state, EventContext context )
		{
			if( state == null )
				throw new ArgumentNullException( nameof( state ) );

			if( context == null )
				throw new ArgumentNullException( nameof( context ) );

			List<User> executors = new List<User>();

			// Only a WorkObject can supply executors; any other provider state yields an empty
			// sequence.
			WorkObject workObject = state as WorkObject;

			if( workObject != null )
			{
				EventHandlerHelper.GetExecutorsFromProcessData( executors, workObject, context.Data.Process );

				// The helper-based lookup runs only when the process data produced no executors.
				if( executors.Count == 0 )
					executors.AddRange( EventHandlerHelper.GetExecutors( context, workObject, context.Data.Process ) );
			}

			// Distinct drops users that appear more than once.
			return executors.Distinct();
		}

		/// <summary>
		/// Returns list of executors for <see cref="StateObject"/> with <see cref="ExecutionModes.Indirect"/>.
		/// </summary>
		/// <param name="context"><see cref="EventContext"/>.</param>
		/// <param name="data"><see cref="EventContextData"/>.</param>
		/// <param name="state"><see cref="ISupportIndirectExecutor"/>.</param>
		/// <returns>List of <see cref="User"/>.</returns>
		public static IEnumerable<User> GetExecutors( EventContext context, StateContextData data, ISupportIndirectExecutor state )
		{
			if( context == null )
				throw new ArgumentNullException( nameof( context ) );

			if( data == null )
				throw new ArgumentNullException( nameof( data ) );

			if( state == null )
				throw new ArgumentNullException( nameof( state ) );

			Guid providerState = state.ExecutorProvider.Value;

			// The provider is searched for in the procedure that owns the state being handled.
			StateObject provider = data.State.OwnerProcedure.FindState( providerState );

			if( provider == null )
			{
				InvalidOperationException exception = new InvalidOperationException(
					string.Format( Strings.NoExecutorProviderStateExceptionFormat, providerState ) );

				// When the exception handler does not consume the error, it is thrown here; when
				// it does, the caller gets an empty result.
				if( !EventsManager.Exceptions.Throw( data, exception ) )
					throw exception;

				return Array.Empty<User>();
			}

			return GetExecutors( provider, context );
		}
	}
}
