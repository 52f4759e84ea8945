/*
 * Keeps the session's certificate items in a serializable dictionary keyed by Guid. Lookups return
 * null instead of throwing, and the open check builds on that lookup.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Encryption
{
	/// <summary>
	/// Certificates opened in a session, by certificate Guid.
	/// </summary>
	[Serializable]
	[CollectionDataContract(ItemName = "Certificate", KeyName = "Guid", ValueName = "Item")]
	public class CertificateSessionItemsCollection : Dictionary<Guid, CertificateSessionItem>
	{
		public CertificateSessionItemsCollection()
		{
		}

		/// <summary>
		/// Dictionary implements ISerializable, so runtime serialization rebuilds this subclass
		/// through this constructor.
		/// </summary>
		protected CertificateSessionItemsCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public CertificateSessionItem GetCertificate(Guid certificateGuid)
		{
			return TryGetValue(certificateGuid, out CertificateSessionItem item) ? item : null;
		}

		public bool IsCertificateOpened(Guid certificateGuid, bool checkExpiration)
		{
			CertificateSessionItem item = GetCertificate(certificateGuid);
			// A missing item is never open. When checkExpiration is false, an expired item still
			// counts as open.
			return item != null && (!checkExpiration || !item.IsExpired());
		}
	}
}
