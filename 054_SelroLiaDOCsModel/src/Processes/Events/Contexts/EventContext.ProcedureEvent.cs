namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
	using System;

	using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

	partial class EventContext
	{
		/// <summary>
		/// Raises an event of the procedure itself (start, pause, resume, finish...) with the
		/// handlers the procedure holds for it; the message tells why it failed.
		/// </summary>
		internal static (bool result, string message) RaiseProcedureEvent(ProcessEvent processEvent, EventContextData data)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));

			return new ProcessEventContext(data.Procedure, data, true).RaiseProcedureEvent(processEvent);
		}
	}
}
