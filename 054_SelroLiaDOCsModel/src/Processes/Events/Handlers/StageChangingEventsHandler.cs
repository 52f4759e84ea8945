// Файл: StageChangingEventsHandler.cs
// Описание: Handler of events for the type of the state "Stage changing".

using System;
using System.Linq;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Stages;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	/// <summary>
	/// Handles entering and leaving a process state that moves reference objects to other stages.
	/// On entry it raises the plain-state enter event inside a macro exit scope. For each
	/// configured changed stage it then resolves the reference, object type, link path and target
	/// stage, preferring runtime parameter values over the stage's stored fields, and applies that
	/// stage to the active action's reference objects. On exit it updates local variables, next
	/// objects and comments, unregisters, and raises the exit event; only if that succeeds does it
	/// apply changes and follow transitions.
	/// </summary>
	internal sealed class StageChangingEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		/// <summary>
		/// Names under which the Enter and Exit delegates are registered.
		/// </summary>
		private const string _enterEventHandlerName = @"""Stage changing"" state ""Enter"" event handler";
		private const string _exitEventHandlerName = @"""Stage changing"" state ""Exit"" event handler";

		#region Overrides of ProcessEventHandlerProviderItem

		/// <summary>
		/// Binds Enter and Exit to the StageChanging state type key; Enter receives
		/// StateContextData and Exit receives ExitStateContextData.
		/// </summary>
		protected override void RegisterDelegates()
		{
			Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.StageChanging);
			Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.StageChanging);
		}

		#endregion

		public void Enter(EventContext context, StateContextData data)
		{
			Register();

			// When the enter event reports false, processing stops here: no stage is changed and
			// ExitBegin is not called.
			if (!context.ProvideMacroExit(() => ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterPlainStateEvent, context)))
				return;

			var state = (StageChangingObject) data.State;
			var activeActionData = data.ActiveAction.GetData();

			// A state with no changed stages is treated as invalid parameters; the exception is
			// thrown here only when EventsManager.Exceptions.Throw returns false, and either way
			// Enter ends without ExitBegin.
			if (!state.ExistChangedStages)
			{
				var exception = new InvalidParametersException();
				if (!EventsManager.Exceptions.Throw(data, exception))
					throw exception;
				return;
			}

			var referenceObjects = activeActionData.GetReferenceObjects();
			// With no reference objects the stage loop is skipped and the state goes straight to
			// ExitBegin.
			if (referenceObjects.Length > 0)
			{
				// Stages are applied in their configured order; the first non-null exception stops
				// the loop, so later stages are not applied.
				foreach (var stage in state.ChangedStages)
				{
					var exception = SetStage(context, stage, referenceObjects);
					if (exception != null)
					{
						if (!EventsManager.Exceptions.Throw(data, exception))
							throw exception;
						return;
					}
				}
			}

			context.ExitBegin(data);
		}

		/// <summary>
		/// Local variables, next objects and comments are updated and the handler unregistered
		/// before the exit event; if that event returns false, ApplyChanges and transitions are
		/// skipped.
		/// </summary>
		public void Exit(EventContext context, ExitStateContextData data)
		{
			UpdateLocalVariables();
			SetNextObjects();
			UpdateComments();
			Unregister();

			if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context))
				return;

			ApplyChanges(data);
			data.ActiveAction.GoTransitions(data);
		}

		#region Private methods

		/// <summary>
		/// Each setting comes from a runtime parameter when one exists for its field, otherwise
		/// from the stage's stored value.
		/// </summary>
		private static Exception SetStage(EventContext context, ChangingStageReferenceObject stage, IEnumerable<ReferenceObject> objects)
		{
			var link = string.Empty;
			bool flagLink = false;

			Guid referenceGuid;
			if (context.ExistParameterValue(stage, ChangingStageReferenceObject.FieldKeys.Reference))
			{
				// A reference taken from a parameter switches off the stored object type and the
				// link path entirely.
				flagLink = true;
				// A parameter value that is not a ReferenceInfo gives Guid.Empty.
				referenceGuid = ((context.GetParameterValue(stage, ChangingStageReferenceObject.FieldKeys.Reference) as ReferenceInfo)?.Guid) ?? Guid.Empty;
			}
			else
				referenceGuid = stage.ReferenceGuid;

			Guid objectType;
			// Example: reference given by parameter and no object type parameter gives objectType
			// Guid.Empty instead of stage.ObjectType.
			if (context.ExistParameterValue(stage, ChangingStageReferenceObject.FieldKeys.ObjectType))
				objectType = (context.GetParameterValue(stage, ChangingStageReferenceObject.FieldKeys.ObjectType) as ClassObject)?.Guid ?? Guid.Empty;
			else if (flagLink)
				objectType = Guid.Empty;
			else
				objectType = GetGuid(stage.ObjectType);

			ReferencePath path = null;
			if (!flagLink)
			{
				// A Link parameter that is not a ReferencePath leaves path null and link empty.
				if (context.ExistParameterValue(stage, ChangingStageReferenceObject.FieldKeys.Link))
					path = context.GetParameterValue(stage, ChangingStageReferenceObject.FieldKeys.Link) as ReferencePath;
				else
					link = stage.LinkPath.Value;
			}

			Guid stageGuid;
			if (context.ExistParameterValue(stage, ChangingStageReferenceObject.FieldKeys.Stage))
				stageGuid = (context.GetParameterValue(stage, ChangingStageReferenceObject.FieldKeys.Stage) as Stage)?.Guid ?? Guid.Empty;
			else
				stageGuid = stage.StageGuid;

			// Defaults: ignoreScheme false, comment null.
			var ignoreScheme = context.GetValue(stage, ChangingStageReferenceObject.FieldKeys.IgnoreScheme, false);
			var comment = context.GetValue<string>(stage, ChangingStageReferenceObject.FieldKeys.Comment, null);

			// With no usable stage, whether none is configured or the parameter is not a Stage,
			// nothing changes and no error is reported.
			if (stageGuid == Guid.Empty)
				return null;

			// Since && binds tighter than ||, the direct overload runs when the link string fails
			// to parse or yields a null path; the path overload runs when a path came from a
			// parameter or the link parsed.
			if (path == null && !ReferencePath.TryParse(link, context.Connection, out path) || path == null)
				ChangeStage(context.Connection, referenceGuid, objectType, stageGuid, objects, ignoreScheme, comment);
			else
				ChangeStage(context.Connection, referenceGuid, objectType, path, stageGuid, objects, ignoreScheme, comment);

			return null;
		}

		/// <summary>
		/// The stage is looked up once; if it is not found, nothing changes. Each matching object
		/// is changed on its own, by AutomaticChange when ignoreScheme is false or by Set when it
		/// is true.
		/// </summary>
		private static void ChangeStage(ServerConnection connection, Guid referenceGuid, Guid objectType, Guid stageGuid,
			IEnumerable<ReferenceObject> referenceObjects, bool ignoreScheme, string comment)
		{
			var stage = Stage.Find(connection, stageGuid);
			if (stage == null)
				return;

			foreach (var referenceObject in referenceObjects)
			{
				if (EventHandlerHelper.IsNotMatchObject(referenceGuid, objectType, referenceObject))
					continue;

				if (!ignoreScheme)
					stage.AutomaticChange(
						new[]
						{
							referenceObject
						}, comment);
				else
					stage.Set(
						new[]
						{
							referenceObject
						}, comment);
			}
		}

		/// <summary>
		/// For each matching source object, follows the path and changes the stage of the objects
		/// it points to rather than the source itself.
		/// </summary>
		private static void ChangeStage(ServerConnection connection, Guid referenceGuid, Guid objectType, ReferencePath path, Guid stageGuid,
			IEnumerable<ReferenceObject> referenceObjects, bool ignoreScheme, string comment)
		{
			foreach (ReferenceObject referenceObject in referenceObjects)
			{
				if (EventHandlerHelper.IsNotMatchObject(referenceGuid, objectType, referenceObject))
					continue;

				var value = ((DesktopObject) referenceObject).GetObjectValue(path);
				// Source objects whose path yields ObjectValue.Null are skipped.
				if (value == ObjectValue.Null)
					continue;

				var references = new List<ReferenceObject>();

				// A collection contributes every ReferenceObjectValue item it holds, and a single
				// object value contributes that object.
				if (value.IsCollection)
				{
					foreach (ReferenceObjectValue v in ((ListObjectValueCollection) value).Values.OfType<ReferenceObjectValue>())
						references.Add(v.Object);
				}

				if (value.IsObject)
					references.Add(((ReferenceObjectValue) value).Object);

				// Linked objects are passed with Guid.Empty for reference and object type, and the
				// stage is looked up again for each source object.
				ChangeStage(connection, Guid.Empty, Guid.Empty, stageGuid, references, ignoreScheme, comment);
			}
		}

		#endregion
	}
}
