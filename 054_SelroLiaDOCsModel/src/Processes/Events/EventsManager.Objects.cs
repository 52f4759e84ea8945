/*
 * Attaches the list of next objects chosen on leaving a state to an active action. Register either
 * reads them from the current ExitStateContextData or takes them explicitly. On a system
 * connection, or from the context, they are set directly through SetObjects, optionally under the
 * per-process state lock. Otherwise a RegisterObjectsAction with null entries removed is queued
 * through WorkflowDispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public static partial class EventsManager
	{
		internal static class Objects
		{
			internal static void Register( bool useSync )
			{
				// Only exit contexts carry next objects; any other context type does nothing.
				ExitStateContextData data = EventsManager.EventContext.Data as ExitStateContextData;
				if( data == null )
				{
					return;
				}

				Set( data.Process, data.ActiveAction, data.NextObjects, useSync );
			}

			internal static void Register( ProcessReferenceObject process, ActiveActionReferenceObject activeAction, IEnumerable<ObjectInfo> nextObjects )
			{
				if( activeAction == null )
				{
					throw new ArgumentNullException( nameof( activeAction ) );
				}

				// A null or empty object list queues nothing.
				if( nextObjects.IsNullOrEmpty() )
				{
					return;
				}

				ServerConnection connection = activeAction.Reference.Connection;
				if( connection.IsSystem )
				{
					Set( process, activeAction, nextObjects, true );
					return;
				}

				RegisterObjectsAction action = new RegisterObjectsAction( new RegisterObjectsActionData( activeAction )
				{
					NextObjects = nextObjects.Where( oi => oi != null ).ToList()
				} );
				// A refused dispatcher registration throws instead of returning false.
				if( !WorkflowDispatcher.Register( connection, action, null ) )
				{
					throw new InvalidOperationException( Resources.Strings.Texts.FailedToCreateTaskException );
				}
			}

			internal static void Set( ProcessReferenceObject process, ActiveActionReferenceObject activeAction, IEnumerable<ObjectInfo> nextObjects, bool useSync = true )
			{
				// Missing process, active action or objects make this a no-op.
				if( process == null || activeAction == null || nextObjects.IsNullOrEmpty() )
				{
					return;
				}

				if( useSync )
				{
					// The lock is per process and active action, so the list write does not
					// interleave with other writes to the same active action.
					lock( ProcessStateLocker.GetLockObject( process, activeAction ) )
					{
						activeAction.SetObjects( nextObjects );
					}
				}
				else
				{
					activeAction.SetObjects( nextObjects );
				}
			}
		}
	}
}
