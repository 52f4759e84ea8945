/*
 * Read-only view over a failed-login event description. It adds the attempt's login data, host,
 * versions, configuration guid and client kind to the address and message of the base view. The
 * same object goes to the base and is also kept here as its derived type, so both layers read one
 * instance.
 */
using System;
using SelroLia.DOCs.Data.Logging;

namespace SelroLia.DOCs.Model.Logging
{
    public class SessionEventLoginFailedLogDescription : SessionEventBaseLogDescription
    {
		private readonly SessionEventLoginFailedXmlDescription _sessionEventLoginFailedXmlDescription;

		internal SessionEventLoginFailedLogDescription(SessionEventLoginFailedXmlDescription sessionEventLoginFailedXmlDescription) : base(sessionEventLoginFailedXmlDescription)
		{
			// The base constructor runs first and already throws on null, so this check only ever
			// sees a non-null argument.
			_sessionEventLoginFailedXmlDescription = sessionEventLoginFailedXmlDescription ?? throw new ArgumentNullException(nameof(sessionEventLoginFailedXmlDescription));
		}

		public bool WindowsAuthentication => _sessionEventLoginFailedXmlDescription.WindowsAuthentication;

		public string Login => _sessionEventLoginFailedXmlDescription.Login;

		public string Password => _sessionEventLoginFailedXmlDescription.Password;

		public string Host => _sessionEventLoginFailedXmlDescription.Host;

		public int ContractVersion => _sessionEventLoginFailedXmlDescription.ContractVersion;

		public string ClientVersion => _sessionEventLoginFailedXmlDescription.ClientVersion;

		public string Sid => _sessionEventLoginFailedXmlDescription.Sid;

		public Guid ConfigurationGuid => _sessionEventLoginFailedXmlDescription.ConfigurationGuid;

		public bool IsWebServer => _sessionEventLoginFailedXmlDescription.IsWebServer;
    }
}
