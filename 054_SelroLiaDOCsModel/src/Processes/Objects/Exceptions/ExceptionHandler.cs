/*
 * Base type for exception handlers: each subclass reports its handler type, handles an exception
 * by creating a task and resolves the user's exit. The warning hook for a missing exception state
 * does nothing unless overridden. Static helpers let subclasses pick the users who receive the
 * task and read the objects or attachments of the active action behind the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Options;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	public abstract class ExceptionHandler
	{
		public abstract ExceptionHandlerType HandlerType { get; }

		public abstract void Handle(StateContextData contextData, ActiveActionExceptionData data);

		public abstract void Resolve(EventContext context, ExitUserStateContextData contextData, ActiveActionExceptionData data);

		public virtual void HandleWarningNoExceptionState(ExceptionWrapper wrapper, EventContextData data)
		{
		}

		/// <summary>
		/// Returns null, not an empty list, when the process is missing or the state is not an
		/// ExceptionObject, so callers must check for null.
		/// </summary>
		protected static IEnumerable<User> GetExecutors(StateContextData contextData, ActiveActionExceptionData data)
		{
			if (contextData.Process is null || !(contextData.State is ExceptionObject exceptionObjectState))
				return null;

			var executors = new List<User>();
			var context = new EventContext(exceptionObjectState, data.Data);
			foreach (var executor in context.GetToManyValue<UserReferenceObject>(exceptionObjectState, ExceptionObject.Relations.Executors))
			{
				// Each executor reference expands to users, through roles when UseRoles is set. A
				// user is kept only if its Guid is in RuntimeExecutors and it is not already
				// listed, so a user reached through several executors is added once.
				foreach (var user in contextData.Process.GetUsers(executor, exceptionObjectState.UseRoles))
				{
					if (data.RuntimeExecutors.Any(g => g == user.Guid) && !executors.Any(u => u == user))
						executors.Add(user);
				}
			}

			// With no matching user, the process owner becomes the single recipient.
			if (executors.Count == 0)
				executors.Add(contextData.Process.GetOwner());

			return executors;
		}

		/// <summary>
		/// Yields an empty list and a null activeActionData when the exception data does not come
		/// from a ProcessActionContextData with an active action.
		/// </summary>
		private static List<ObjectInfo> GetObjectsCore(ActiveActionExceptionData data, out ActiveActionData activeActionData)
		{
			var activeAction = (data.Data as ProcessActionContextData)?.ActiveAction;
			if (activeAction is null)
			{
				activeActionData = null;
				return new List<ObjectInfo>();
			}
			else
			{
				activeActionData = activeAction.GetData();
				return activeActionData.ObjectsList;
			}
		}

		protected static List<ObjectInfo> GetObjects(ActiveActionExceptionData data, out ActiveActionData activeActionData)
		{
			var objectInfoList = GetObjectsCore(data, out activeActionData);
			// Refresh is skipped for an empty list. The storage comes from the process reference,
			// or from a lookup on the context data when there is no process.
			if (objectInfoList.Count > 0)
			{
				var storage = data.Data.Process?.Reference.Storage ?? Events.ProcessesReferencesStorage.GetStorage(data.Data);
				ObjectInfo.RefreshData(objectInfoList, data.Connection, false, storage);
			}

			return objectInfoList;
		}

		protected static Tuple<Mail.ProcessObjectAttachment[], List<ObjectInfo>> GetAttachments(StateContextData contextData, ActiveActionExceptionData data, out ActiveActionData activeActionData)
		{
			var objectInfoList = GetObjectsCore(data, out activeActionData);
			// An empty object list short-circuits to an empty attachment array paired with that
			// list.
			if (objectInfoList.Count == 0)
				return Tuple.Create(new Mail.ProcessObjectAttachment[0], objectInfoList);

			// Here the storage is null when the process is null, because there is no lookup
			// fallback as in GetObjects.
			var storage = contextData.Process?.Reference.Storage;
			return Tuple.Create(ObjectInfo.GetAttachments(objectInfoList, data.Connection, storage), objectInfoList);
		}
	}
}
