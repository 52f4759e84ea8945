/*
 * Abstract base for a set of event handler delegates. A derived class adds typed delegates through
 * Register<TContext, TData> inside RegisterDelegates, which the base constructor calls;
 * ProcessSystemEventHandlerProvider then reads them via GetHandlers. The static helpers forward to
 * EventsManager and its sub-managers for registration, comments, variables, next objects and
 * executors. ExceptionTrapping defaults to false, so failures reach the caller.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Transactions;
#endregion

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	public abstract class ProcessSystemEventHandlerProviderItem
	{
		/// <summary>
		/// GetHandlers returns this same list rather than a copy.
		/// </summary>
		protected List<DelegateInfo> RegisteredDelegates { get; } = new List<DelegateInfo>();

		/// <summary>
		/// This virtual call runs before the derived constructor body, so anything that body sets
		/// is not yet available inside RegisterDelegates.
		/// </summary>
		internal ProcessSystemEventHandlerProviderItem()
		{
			RegisterDelegates();
		}

		protected void Register<TContext, TData>(DelegateInfo<TContext, TData>.Handler handler, string text,
			Guid objectType)
			where TContext : EventContext
			where TData : EventContextData
			=> RegisteredDelegates.Add(new DelegateInfo<TContext, TData>(handler, text, objectType));


		protected abstract void RegisterDelegates();


		/// <summary>
		/// Returning true makes the provider swallow the failure after registering it.
		/// </summary>
		public virtual bool ExceptionTrapping(MacroContext someContext, Exception exception) => false;


		public IEnumerable<DelegateInfo> GetHandlers() => RegisteredDelegates;


		/// <summary>
		/// Fails when EventsManager.Register returns false, or when any exception is on the
		/// ExceptionManager stack afterwards.
		/// </summary>
		protected static void Register()
		{
			if (!EventsManager.Register() || ExceptionManager.HasExceptions)
				throw new InvalidOperationException(Resources.Strings.Texts.StateHandlerRegistrationException);
		}


		protected static void Unregister(bool useSync = true) => EventsManager.Unregister(useSync);


		protected static void UnregisterState(bool useSync = true) => EventsManager.UnregisterState(useSync);


		protected static bool CheckExecuting() => EventsManager.CheckExecuting();
		protected static bool CheckExecuting(ActiveActionData activeActionData) => EventsManager.CheckExecuting(activeActionData);


		/// <summary>
		/// Does nothing unless the current event data is ExitStateContextData. With useSync set, it
		/// locks on an object obtained for that process and active action pair.
		/// </summary>
		protected static void UpdateComments(bool useSync = true)
		{
			if (!(EventsManager.EventContext.Data is ExitStateContextData exitStateContextData))
				return;

			if (useSync)
			{
				lock (ProcessStateLocker.GetLockObject(exitStateContextData.ProcessGuid, exitStateContextData.ActiveActionGuid))
					UpdateCommentsCore(exitStateContextData);
			}
			else
				UpdateCommentsCore(exitStateContextData);
		}


		private static void UpdateCommentsCore(ExitStateContextData data)
		{
			EventsManager.Comments.Register(data, true);
			EventsManager.ActiveActions.AddComments(data);
		}


		protected static void UpdateVariables() => EventsManager.Variables.Update();


		protected static void UpdateLocalVariables(bool useSync = true)
			=> EventsManager.Variables.UpdateLocal(useSync);


		/// <summary>
		/// The caller's value is replaced only when the update returns a non-null result.
		/// </summary>
		protected static void UpdateLocalVariables(ref ActiveActionData activeActionData, bool useSync = true)
		{
			ActiveActionData updatedActiveActionData = EventsManager.Variables.UpdateLocal(useSync);

			if (updatedActiveActionData != null)
				activeActionData = updatedActiveActionData;
		}


		/// <summary>
		/// Both change sets are captured before EndChangeVariables is called.
		/// </summary>
		protected static void ApplyChanges(ExitStateContextData data)
		{
			data.VariableChanges = data.SelectChanges();
			data.LocalVariableChanges = data.SelectLocalChanges();
			data.EndChangeVariables();
		}


		protected static void SetNextObjects(bool useSync = true) => EventsManager.Objects.Register(useSync);


		protected static void SetNextUsers() => EventsManager.PredefinedExecutors.Register();


		/// <summary>
		/// Parses the text after the last '^', or the whole string when there is none. Text that
		/// does not parse yields Guid.Empty, and a null argument fails on Split.
		/// </summary>
		protected static Guid GetGuid(string objectType)
		{
			Guid.TryParse(objectType.Split('^').LastOrDefault(), out Guid result);
			return result;
		}
	}
}
