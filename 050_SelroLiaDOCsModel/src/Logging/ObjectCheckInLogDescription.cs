/*
 * Check-in event description. To the base action, user, reference and object it adds the check-in
 * comment and the keep-checked-out flag, both read straight from the XML description.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
	public class ObjectCheckInLogDescription : DataLogBaseLogDescription
	{
		private readonly ObjectCheckInXmlDescription _objectCheckInXmlDescription;

		internal ObjectCheckInLogDescription(ObjectCheckInXmlDescription objectCheckInXmlDescription, ServerConnection connection) : base(objectCheckInXmlDescription, connection)
		{
			_objectCheckInXmlDescription = objectCheckInXmlDescription ?? throw new ArgumentNullException(nameof(objectCheckInXmlDescription));
		}

		public String CheckinComment => _objectCheckInXmlDescription.CheckinComment;

		public Boolean KeepCheckedOut => _objectCheckInXmlDescription.KeepCheckedOut;
	}
}
