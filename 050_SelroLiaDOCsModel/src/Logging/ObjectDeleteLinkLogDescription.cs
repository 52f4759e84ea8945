/*
 * Link-deletion event description with the same members as DataLogBaseLogDescription. It does not
 * derive from it; it holds its own connection and XML description.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
	public class ObjectDeleteLinkLogDescription
	{
		private ServerConnection Connection { get; }

		private readonly ObjectDeleteLinkXmlDescription _objectDeleteLinkXmlDescription;

		internal ObjectDeleteLinkLogDescription(ObjectDeleteLinkXmlDescription objectDeleteLinkXmlDescription, ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			// Both arguments are checked here because no base constructor does it.
			_objectDeleteLinkXmlDescription = objectDeleteLinkXmlDescription ?? throw new ArgumentNullException(nameof(objectDeleteLinkXmlDescription));
		}

		public String Action => _objectDeleteLinkXmlDescription.Action;

		/// <summary>
		/// Resolved by GUID on every read. The result is null when the Users reference is missing
		/// or the found object is not a User.
		/// </summary>
		public References.Users.User User => Connection.References.Users?.Find(_objectDeleteLinkXmlDescription.User.Guid) as References.Users.User;

		public ReferenceObjectElement ReferenceObject => _objectDeleteLinkXmlDescription.ReferenceObject;

		public ReferenceElement Reference => _objectDeleteLinkXmlDescription.Reference;
	}
}
