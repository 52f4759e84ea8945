using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace SelroLia.DOCs.Common.Encryption
{
	/// <summary>
	/// A certificate opened in a client session. The certificate hash (the password of its keys)
	/// travels and is kept protected; Unprotect, given the certificate Guid text, returns a copy
	/// carrying the plain hash. An item opened for reading only cannot encrypt new values.
	/// </summary>
	[DataContract]
	public class CertificateSessionItem
	{
		public CertificateSessionItem()
		{
		}

		public CertificateSessionItem(Guid certificateGuid, string hash, bool readOnly)
		{
			CertificateGuid = certificateGuid;
			Hash = Protect(hash, certificateGuid.ToString());
			ReadOnly = readOnly;
			OpenedUtc = DateTime.UtcNow;
		}

		[DataMember(Order = 1)]
		public Guid CertificateGuid { get; set; }

		/// <summary>
		/// The protected hash; on an item returned by Unprotect the plain hash.
		/// </summary>
		[DataMember(Order = 2)]
		public string Hash { get; set; }

		[DataMember(Order = 3)]
		public bool ReadOnly { get; set; }

		[DataMember(Order = 4)]
		public DateTime OpenedUtc { get; set; }

		/// <summary>
		/// The certificate's name as the client shows it among the session's opened certificates.
		/// </summary>
		[DataMember(Order = 5)]
		public string Name { get; set; }

		public bool IsReadOnly() => ReadOnly;

		/// <summary>
		/// An opened certificate stays usable for four hours (Encryptor.CertificateItemLifeTime).
		/// </summary>
		public static readonly TimeSpan LifeTime = TimeSpan.FromHours(4);

		public bool IsExpired() => DateTime.UtcNow - OpenedUtc > LifeTime;

		/// <summary>
		/// A copy with the plain hash, or null when the hash can't be restored with this entropy.
		/// </summary>
		public CertificateSessionItem Unprotect(string entropy)
		{
			if (string.IsNullOrEmpty(Hash))
				return null;

			try
			{
				byte[] data = Convert.FromBase64String(Hash);
				using (Aes aes = CreateAes(entropy))
				using (ICryptoTransform decryptor = aes.CreateDecryptor())
				{
					string plain = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
					return new CertificateSessionItem { CertificateGuid = CertificateGuid, Hash = plain, ReadOnly = ReadOnly, OpenedUtc = OpenedUtc, Name = Name };
				}
			}
			catch (FormatException)
			{
				return null;
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		public static string Protect(string hash, string entropy)
		{
			byte[] data = Encoding.UTF8.GetBytes(hash ?? string.Empty);
			using (Aes aes = CreateAes(entropy))
			using (ICryptoTransform encryptor = aes.CreateEncryptor())
				return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
		}

		private static Aes CreateAes(string entropy)
		{
			byte[] salt = Encoding.UTF8.GetBytes("CertificateSessionItem");
			using (var derive = new Rfc2898DeriveBytes(entropy ?? string.Empty, salt, 1000))
			{
				Aes aes = Aes.Create();
				aes.Key = derive.GetBytes(32);
				aes.IV = derive.GetBytes(16);
				return aes;
			}
		}
	}
}
