// Файл: StateEventsHandler.cs
// Описание: Handler of events for the type of the state "State".

using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed partial class StateEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		/// <summary>
		/// Names under which the Enter and Exit delegates are registered.
		/// </summary>
		private static readonly string _enterEventHandlerName = @"State ""Enter"" event handler";
		private static readonly string _exitEventHandlerName = @"State ""Exit"" event handler";

		/// <summary>
		/// Binds Enter and Exit to the State type key; both take EventContextData, unlike the Stage
		/// changing and Standby handlers, which pass ExitStateContextData to Exit.
		/// </summary>
		protected override void RegisterDelegates()
		{
			Register<EventContext, EventContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.State);
			Register<EventContext, EventContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.State);
		}
	}
}
