/*
 * Check-out event description. On top of the base members, it exposes the XML description's flags
 * and version number as read, with no conversion or caching.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
	public class ObjectCheckOutLogDescription : DataLogBaseLogDescription
	{
		private readonly ObjectCheckOutXmlDescription _objectCheckOutXmlDescription;

		internal ObjectCheckOutLogDescription(ObjectCheckOutXmlDescription objectCheckOutXmlDescription, ServerConnection connection) : base(objectCheckOutXmlDescription, connection)
		{
			_objectCheckOutXmlDescription = objectCheckOutXmlDescription ?? throw new ArgumentNullException(nameof(objectCheckOutXmlDescription));
		}

		public Boolean MarkAsDeleted => _objectCheckOutXmlDescription.MarkAsDeleted;

		public Boolean CanSetSignaturesNotActual => _objectCheckOutXmlDescription.CanSetSignaturesNotActual;

		public Boolean CheckoutDeleted => _objectCheckOutXmlDescription.CheckoutDeleted;

		public Boolean UseLockVersion => _objectCheckOutXmlDescription.UseLockVersion;

		/// <summary>
		/// The Int32 is passed through as is; no range check is applied here.
		/// </summary>
		public Int32 Version => _objectCheckOutXmlDescription.Version;
	}
}
