/*
 * Event data for setup-action progress: the action that raised it, the message lines, and a
 * counter measured against a total.
 */
using System;

namespace SelroLia.DOCs.ServerSetup.Actions
{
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
