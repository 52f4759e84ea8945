/*
 * Event data carrying one text message, set only through the constructor and read-only afterwards.
 */
using System;

namespace SelroLia.DOCs.Model.References
{
	public class ProcessEventArgs : EventArgs
	{
		public ProcessEventArgs(string message)
		{
			Message = message;
		}

		#region Properties
		public string Message { get; private set; }
		#endregion
	}
}
