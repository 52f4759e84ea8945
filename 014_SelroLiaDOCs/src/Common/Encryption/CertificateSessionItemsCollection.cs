using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Encryption
{
	/// <summary>
	/// The certificates opened in a session, by certificate Guid. It travels from the client to
	/// the application server, which opens the symmetric keys of each certificate.
	/// </summary>
	[Serializable]
	[CollectionDataContract(ItemName = "Certificate", KeyName = "Guid", ValueName = "Item")]
	public class CertificateSessionItemsCollection : Dictionary<Guid, CertificateSessionItem>
	{
		public CertificateSessionItemsCollection()
		{
		}

		public CertificateSessionItemsCollection(IDictionary<Guid, CertificateSessionItem> items)
			: base(items)
		{
		}

		protected CertificateSessionItemsCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
