/*
 * Plain data carrier for one login attempt, passed between the login dialogs and
 * ConnectionParameterManager.
 */
using System;
using SelroLia.DOCs.Common;

namespace SelroLia.PdmFramework.Login
{
	internal class ConnectionParameters
	{
		public string ServerName;

        public string UserName;
        public string Password;
        /// <summary>
        /// True when Password holds the stored hash rather than typed text;
        /// ConnectionParameterManager.Save then stores it without hashing again.
        /// </summary>
        public bool   PasswordEncrypted;

        public bool RememberLogin;
        public bool RememberPassword;
		public bool AutoConnect;

		public Guid   ConfigurationKey;
        public string ConfigurationName;

        public string    ProxyAddress;
        public int       ProxyPort;
        /// <summary>
        /// Null corresponds to the "by default" entry in ConnectionSettingsWindow.
        /// </summary>
        public CommunicationMode?             Communication;
        public CompressionAlgorithm?          CompressionAlgorithm;
        public DataSerializerAlgorithm?       DataSerializerAlgorithm;

        public object OwnerWindow;
	}
}
