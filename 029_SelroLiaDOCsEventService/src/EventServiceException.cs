using System;

namespace SelroLia.DOCs.EventService
{
	/// <summary>
	/// An error of the event service itself: its start or stop failed, or the application server's
	/// ServerExchange link is not there yet.
	/// </summary>
	[Serializable]
	public class EventServiceException : Exception
	{
		public EventServiceException(string message)
			: base(message)
		{
		}
	}
}
