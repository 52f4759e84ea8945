/*
 * Read-only view over a session event's XML description that exposes its client address and
 * message. The wrapped description must be non-null and is kept for the whole life of the view.
 */
using SelroLia.DOCs.Data.Logging;

using System;

namespace SelroLia.DOCs.Model.Logging
{
    public class SessionEventBaseLogDescription 
	{
		private readonly SessionEventBaseXmlDescription _sessionEventBaseXmlDescription;

		internal SessionEventBaseLogDescription(SessionEventBaseXmlDescription sessionEventBaseXmlDescription)
		{
			_sessionEventBaseXmlDescription = sessionEventBaseXmlDescription ?? throw new ArgumentNullException(nameof(sessionEventBaseXmlDescription));
		}

		public string ClientAddress => _sessionEventBaseXmlDescription.ClientAddress;

		public string Message => _sessionEventBaseXmlDescription.Message;
	 }
}
