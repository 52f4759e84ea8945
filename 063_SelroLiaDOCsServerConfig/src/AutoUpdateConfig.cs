/*
 * Holds the server's automatic update settings and moves them between data-contract or XML
 * serialization, the Windows registry and an IConfiguration store. The install account password is
 * held only as encrypted bytes in _password. The property setter encrypts and the getter decrypts.
 * Both Save overloads write the encrypted bytes as Base64, and both Load overloads turn the Base64
 * back into the same bytes without decrypting them. So a password written by Save comes back
 * unchanged through Load, and text that is not valid Base64 leaves no password at all.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

using Microsoft.Win32;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Configuration;
using SelroLia.DOCs.Common.Encryption;

namespace SelroLia.DOCs.ServerConfig
{
	[Serializable]
	[DataContract]
	public class AutoUpdateConfig
	{
		private const string _cryptoKey = "CRYPTO_KEY_PLACEHOLDER";
		/// <summary>
		/// Encrypted UTF-16 bytes of the install account password, or null when no password is set.
		/// </summary>
		private byte[] _password;

		public AutoUpdateConfig()
		{
			Enabled = false;
			PackagePath = string.Empty;
			InstallAccountUser = string.Empty;
			// ShowRequest starts as true, which matches the default of 1 that both Load overloads
			// use when the value is missing.
			ShowRequest = true;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("enabled")]
		public virtual bool Enabled { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute("packagePath")]
		public virtual string PackagePath { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute("user")]
		public virtual string InstallAccountUser { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute("password")]
		public virtual string InstallAccountPassword
		{
			get
			{
				// Null means no password, so the getter returns an empty string without creating a
				// decryptor.
				if (_password == null)
					return string.Empty;

				try
				{
					// Decrypts with a transform built from the class constant key and decodes the
					// result as UTF-16; bytes that fail to decode give an empty string instead of
					// an exception.
					using (ICryptoTransform cryptoTransform = RC2CryptoServiceProviderFactory.CreateDecryptor(_cryptoKey))
						return Encoding.Unicode.GetString(cryptoTransform.TransformFinalBlock(_password, 0, _password.Length));
				}
				catch (DecoderFallbackException)
				{
					return string.Empty;
				}
			}
			set
			{
				// Null and empty input are treated alike and both clear the stored password, so
				// the getter then returns an empty string.
				if (value == null || value.Length == 0)
				{
					_password = null;
					return;
				}

				using (ICryptoTransform cryptoTransform = RC2CryptoServiceProviderFactory.CreateEncryptor(_cryptoKey))
				{
					byte[] bytes = Encoding.Unicode.GetBytes(value);
					_password = cryptoTransform.TransformFinalBlock(bytes, 0, bytes.Length);
				}
			}
		}

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[XmlAttribute("request")]
		public virtual bool ShowRequest { get; set; }


		public void Save(RegistryKey key)
		{
			// The flags are stored as DWORD values 1 or 0, which lets Load cast them back to int.
			key.SetValue("Enabled", Enabled ? 1 : 0, RegistryValueKind.DWord);
			key.SetValue("PackagePath", PackagePath, RegistryValueKind.String);
			key.SetValue("ShowRequest", ShowRequest ? 1 : 0, RegistryValueKind.DWord);

			key.SetValue("InstallAccountUser", InstallAccountUser, RegistryValueKind.String);
			// Writes the still-encrypted bytes as Base64, with an empty string standing for no
			// password.
			key.SetValue("InstallAccountPassword", _password == null ? string.Empty : Convert.ToBase64String(_password));
		}

		public void Save(IConfiguration key)
		{
			key.SetValue("Enabled", Enabled ? 1 : 0);
			key.SetValue("PackagePath", PackagePath);
			key.SetValue("ShowRequest", ShowRequest ? 1 : 0);

			key.SetValue("InstallAccountUser", InstallAccountUser);
			key.SetValue("InstallAccountPassword", _password == null ? string.Empty : Convert.ToBase64String(_password));
		}

		public void Load(RegistryKey key)
		{
			// A null key leaves every property as it was.
			if (key == null)
				return;

			Enabled = ((int)key.GetValue("Enabled", 0)) != 0;
			PackagePath = (string)key.GetValue("PackagePath", string.Empty);
			// ShowRequest falls back to 1, so a missing value reads as true, while Enabled falls
			// back to 0 and reads as false.
			ShowRequest = ((int)key.GetValue("ShowRequest", 1)) != 0;

			InstallAccountUser = (string)key.GetValue("InstallAccountUser", string.Empty);

			object passwordObject = key.GetValue("InstallAccountPassword");
			// A missing or empty value means no password; the method returns here, after the other
			// properties are already set.
			if (passwordObject == null || passwordObject.ToString().Length == 0)
			{
				_password = null;
				return;
			}

			try
			{
				_password = Convert.FromBase64String(passwordObject.ToString());
			}
			catch (FormatException)
			{
				_password = null;
			}
		}

		public void Load(IConfiguration key)
		{
			if (key == null)
				return;

			// Uses the same value names and defaults as the registry overload, so either store
			// gives the same result for the same data.
			Enabled = key.GetValue("Enabled", 0) != 0;
			PackagePath = key.GetValue("PackagePath", string.Empty);
			ShowRequest = key.GetValue("ShowRequest", 1) != 0;

			InstallAccountUser = key.GetValue("InstallAccountUser", string.Empty);

			string passwordObject = key.GetValue("InstallAccountPassword", string.Empty);
			if (passwordObject == null || passwordObject.Length == 0)
			{
				_password = null;
				return;
			}

			try
			{
				_password = Convert.FromBase64String(passwordObject);
			}
			catch (FormatException)
			{
				_password = null;
			}
		}
	}
}
