/*
 * Exposes registered process event handlers as named entry points for parameter groups such as
 * procedures, procedure states and state branches. Registering an item adds its handlers to a
 * dictionary keyed by name and drops the cached sorted list of names. Run looks up a name,
 * registers the event context with EventsManager and sets aside any pending ExceptionManager
 * exceptions. It then checks the context, loads state data and calls the handler. Failures are
 * wrapped, registered and either trapped per entry or rethrown, and the context is unregistered in
 * every case.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Transactions;
#endregion

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class ProcessSystemEventHandlerProvider : ISystemEventHandlerProvider, IEntryPointProvider
	{
		/// <summary>
		/// Keyed by each handler's Info.Text; a later handler with the same text replaces the
		/// earlier one.
		/// </summary>
		private readonly Dictionary<string, EntryPointData> _registeredEntryPoints = new Dictionary<string, EntryPointData>();

		private static readonly Guid _id = new Guid("75944103-9830-40F7-BCBD-45E9A88A279A");

		private static readonly Type _eventContextDataType = typeof(EventContextData);
		private static readonly Type _eventContextType = typeof(EventContext);

		private static readonly Guid[] _supportedParameterGroups = {
			ProceduresReference.ReferenceGuid,
			ProcedureReferenceObject.RelationKeys.ProcedureStates,
			StateObject.Groups.Branches
		};

		public Guid Guid => _id;

		public string HandlerName => Resources.Strings.Texts.ProcessesEventHandlersProviderName;

		#region Методы

		internal void RegisterEventHandler(ProcessSystemEventHandlerProviderItem handler)
		{
			if (handler == null)
				return;

			// Each handler carries its item's ExceptionTrapping setting, which Run later uses to
			// decide whether a failure is swallowed.
			foreach (EntryPointData entry in handler.GetHandlers().Select(h => new EntryPointData(h, handler.ExceptionTrapping)))
				_registeredEntryPoints[entry.Info.Text] = entry;

			// Forces GetEntryPoints to rebuild so the new names appear.
			_entryPoints = null;
		}

		#endregion Методы

		#region Реализация ISystemEventHandlerProvider

		public bool SupportsParameterGroup(Guid parameterGroupGuid) => _supportedParameterGroups.Contains(parameterGroupGuid);

		#endregion Реализация ISystemEventHandlerProvider

		#region Реализация IEntryPointProvider

		/// <summary>
		/// Null means the cache must be rebuilt from the dictionary keys.
		/// </summary>
		private EntryPoint[] _entryPoints;

		/// <summary>
		/// Keys are sorted with the default string comparer, so keys "b" and "a" yield entry points
		/// "a" then "b"; the array is reused until the next registration.
		/// </summary>
		public IEnumerable<IEntryPoint> GetEntryPoints() => _entryPoints ??= _registeredEntryPoints.Keys.OrderBy(s => s)
				.Select(s => new EntryPoint(s)).ToArray();

		public object Run(MacroContext context, string entryPoint, params object[] args)
		{
			EventContext eventContext = context as EventContext ?? throw new InvalidOperationException(context.GetType().FullName);

			// A null name is looked up as the empty string; an unknown name leaves info null and
			// leads to the no-entry-point exception inside the try.
			_registeredEntryPoints.TryGetValue(entryPoint ?? string.Empty, out var info);

			try
			{
				RegisterContext(eventContext);

				// Pending exceptions are set aside so the handler starts with an empty stack.
				Exception[] exceptions = ExceptionManager.ExtractExceptions();
				ExceptionManager.ClearExceptionStack();

				try
				{
					if (info?.Info != null)
					{
						if (CheckContext(context, info.Info.ContextType, info.Info.DataType, info.Info.ObjectType, false))
							throw new InvalidOperationException(nameof(CheckContext));

						LoadEventContextData(eventContext.Data);

						info.Info.Method(context);
					}
					else
						throw new InvalidOperationException(string.Format(Resources.Strings.Texts.EventsHandlerProvider_NoEntryPointExceptionFormat, entryPoint, HandlerName));
				}
				finally
				{
					// Runs before the outer catch, so the restored exceptions are also folded into
					// the composite exception built there.
					foreach (var exception in exceptions)
						ExceptionManager.RegisterException(exception);
				}
			}
			catch (MacroIgnoreException) { }
			catch (InvalidTrappingException) { throw; }
			catch (Exception exc)
			{
				// The composite holds the failure plus everything then on the stack; the stack is
				// cleared and left holding only the composite.
				exc = new Objects.Exceptions.SystemExceptions.CompositeException(Resources.Strings.Texts.HandlerExceptionText, exc, ExceptionManager.ExtractExceptions());
				ExceptionManager.ClearExceptionStack();
				ExceptionManager.RegisterException(exc);

				// A bare throw rethrows the original exception, not the composite; a trapper
				// returning true lets Run finish and return null.
				if (info == null || !info.Trapper(context, exc))
					throw;
			}
			finally
			{
				// Runs on success, on swallowed exceptions and on rethrow alike.
				UnregisterContext();
			}

			return null;
		}

		/// <summary>
		/// Only state context data with a non-null state is loaded. Load settings come from the
		/// state's reference parameter group and are adjusted for the state's class. System
		/// connections set static references before the load.
		/// </summary>
		private static void LoadEventContextData(EventContextData data)
		{
			if (!(data is StateContextData stateContextData))
				return;

			StateObject state = stateContextData.State;
			if (state == null)
				return;

			var loadSettings = new LoadSettings(state.Reference.ParameterGroup);
			StateReference.SetStateLoadSettings(loadSettings, state.Class);

			if (data.Connection.IsSystem)
				ProcessesReferencesStorage.SetStaticReferences(data, loadSettings);

			state.Load(loadSettings);
		}

		#endregion Реализация IEntryPointProvider

		#region Методы

		private static void RegisterContext(EventContext context)
		{
			if (context != null)
				EventsManager.Context.Register(context);
		}

		private static void UnregisterContext()
		{
			EventsManager.Context.Unregister();
		}

		#endregion Методы

		public override string ToString() => HandlerName;

		/// <summary>
		/// Checks run in order and the first failure decides. With throwException false the method
		/// returns false instead of throwing; for example, a Guid.Empty object type with valid
		/// types gives false.
		/// </summary>
		private static bool CheckContext(MacroContext context, Type contextType, Type dataType, Guid objectType, bool throwException = true)
		{
			Exception exception = null;

			if (context == null)
				exception = new ArgumentNullException(nameof(context));
			else if (contextType == null)
				exception = new ArgumentNullException(nameof(contextType));
			else if (!_eventContextType.IsAssignableFrom(contextType))
				exception = new ArgumentOutOfRangeException(nameof(contextType));
			else if (!_eventContextDataType.IsAssignableFrom(dataType))
				exception = new ArgumentOutOfRangeException(nameof(dataType));
			else if (objectType == Guid.Empty)
				exception = new ArgumentOutOfRangeException(nameof(objectType));
			else
			{
				// The runtime type of the context must match the expected context type.
				Type type = context.GetType();
				if (!contextType.IsAssignableFrom(type))
					exception = new InvalidContextType(context, type);
				else if (context.ReferenceObject == null)
					exception = new InvalidContextObjectException(context);
				else if (!context.ReferenceObject.Class.IsInherit(objectType))
					exception = new InvalidReferenceObjectType(context.ReferenceObject, objectType);
				else if (dataType != null)
				{
					if (((EventContext)context).Data == null)
						exception = new InvalidContextDataException(context);
					else if (!dataType.IsAssignableFrom(type))
						exception = new InvalidContextDataTypeException(context, dataType);
				}
			}

			if (exception != null)
			{
				if (throwException)
					throw exception;

				return false;
			}

			return true;
		}
	}
}
