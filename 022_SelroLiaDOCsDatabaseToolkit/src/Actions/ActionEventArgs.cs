using System;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// Handlers for the stages of one action run, each given the same event args type.
	/// </summary>
	public delegate void ActionCompletedEventHandler(ActionEventArgs args);
	public delegate void ActionFailedEventHandler(ActionEventArgs args);
	public delegate void RunningActionEventHandler(ActionEventArgs args);

	public class ActionEventArgs : EventArgs
	{
		public ActionEventArgs(DatabaseAction action)
		{
			Action = action;
		}

		public DatabaseAction Action { get; private set; }
		public string[] Messages { get; set; }
		public int Counter { get; set; }
		public int TotalCount { get; set; }
	}
}
