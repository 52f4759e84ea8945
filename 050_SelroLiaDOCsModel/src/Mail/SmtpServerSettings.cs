using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Encryption;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// The SMTP server DOCs mail is sent through to e-mail recipients, kept in the common settings
	/// of all users. The password is kept encrypted with the key the mail exchange decrypts it by.
	/// </summary>
	[XmlRoot(nameof(SmtpServerSettings))]
	public class SmtpServerSettings
	{
		/// <summary>
		/// The name the settings are kept under.
		/// </summary>
		internal const string SettingsName = nameof(SmtpServerSettings);

		public string ServerName { get; set; }

		public int Port { get; set; } = 25;

		public bool UseSSL { get; set; }

		public bool UseAuthentication { get; set; }

		public string AuthenticationType { get; set; }

		public string Login { get; set; }

		/// <summary>
		/// The encrypted password.
		/// </summary>
		public byte[] Password { get; set; }

		/// <summary>
		/// Mail is sent from the sending user's own e-mail address; otherwise from <see cref="EMail"/>.
		/// </summary>
		public bool UseDOCsEMail { get; set; } = true;

		public string EMail { get; set; }

		/// <summary>
		/// The key mail passwords are encrypted with (the one the mail exchange decrypts them by).
		/// </summary>
		internal static RC2 GetRC2()
		{
			return RC2CryptoServiceProviderFactory.CreateProvider(string.Empty);
		}

		internal Data.Mail.SmtpSettings ToServerSettings()
		{
			return new Data.Mail.SmtpSettings
			{
				ServerName = ServerName,
				Port = Port,
				UseSSL = UseSSL,
				UseAuthentication = UseAuthentication,
				AuthenticationAsIncomingMail = false,
				AuthenticationType = AuthenticationType ?? string.Empty,
				Login = Login,
				Password = Password,
			};
		}

		/// <summary>
		/// Null for empty data.
		/// </summary>
		internal static SmtpServerSettings Deserialize(string data)
		{
			if (string.IsNullOrWhiteSpace(data))
				return null;

			using (var reader = new StringReader(data))
				return (SmtpServerSettings)new XmlSerializer(typeof(SmtpServerSettings)).Deserialize(reader);
		}
	}
}
