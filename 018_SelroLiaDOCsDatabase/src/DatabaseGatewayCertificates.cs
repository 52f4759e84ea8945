/*
 * Resolves opened certificate session items by Guid, either from one database's own collection or
 * from a single process-wide shared collection. The static lookup checks the given database first
 * and then the shared collection, while the instance lookup checks only its own. The shared
 * collection is replaced or cleared through static setters.
 */
using System;

using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
	public class DatabaseGatewayCertificates : ICertificateSessionItems
	{
		#region Static
		public static CertificateSessionItemsCollection CertificatesCommon { get; private set; }

		public static void ClearCommonCertificates()
		{
			CertificatesCommon = null;
		}

		public static string GetCertificateKeyName(Guid certificateGuid, DatabaseGateway database = null)
		{
			CertificateSessionItem certificate = GetOpenedCertificate(certificateGuid, database);

			if (certificate != null)
				return Encryptor.GetKeyName(certificate.CertificateGuid, false);

			// Empty when neither collection holds the Guid.
			return string.Empty;
		}

		public static CertificateSessionItem GetOpenedCertificate(Guid certificateGuid, DatabaseGateway database)
		{
			CertificateSessionItem certificateSessionItem = null;
			if (database != null)
			{
				// A null collection yields a null result, which counts as not found.
				bool? result = database.Certificates.Certificates?.TryGetValue(certificateGuid, out certificateSessionItem);
				if (result ?? false)
				{
					return certificateSessionItem;
				}
			}

			if (CertificatesCommon?.TryGetValue(certificateGuid, out certificateSessionItem) ?? false)
			{
				return certificateSessionItem;
			}

			return null;
		}

		public static void SetCommonCertificates(CertificateSessionItemsCollection certificates)
		{
			CertificatesCommon = certificates;
		}
		#endregion
	
		/// <summary>
		/// The shared collection applies only while this instance has none.
		/// </summary>
		public CertificateSessionItemsCollection UsedCertificates => Certificates ?? CertificatesCommon;

		/// <summary>
		/// Unlike the static overload, this never falls back to CertificatesCommon.
		/// </summary>
		public CertificateSessionItem GetOpenedCertificate(Guid certificateGuid)
		{
			if (Certificates != null && Certificates.TryGetValue(certificateGuid, out CertificateSessionItem certificateSessionItem))
			{
				return certificateSessionItem;
			}

			return null;
		}

		public CertificateSessionItemsCollection Certificates;
	}
}
