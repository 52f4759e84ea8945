/*
 * Wraps a deserialized data-log XML description. It exposes the action, reference and reference
 * object directly, and resolves the acting user against the connection's Users reference by GUID.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
	public class DataLogBaseLogDescription
	{
		private ServerConnection Connection { get; }

		private readonly DataLogBaseXmlDescription _dataLogBaseXmlDescription;

		internal DataLogBaseLogDescription(DataLogBaseXmlDescription dataLogBaseXmlDescription, ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_dataLogBaseXmlDescription = dataLogBaseXmlDescription ?? throw new ArgumentNullException(nameof(dataLogBaseXmlDescription));
		}

		public String Action => _dataLogBaseXmlDescription.Action;

		/// <summary>
		/// Looked up on every read, with no caching. The result is null when the Users reference is
		/// null, or when Find returns null or an object that is not a User.
		/// </summary>
		public References.Users.User User => Connection.References.Users?.Find(_dataLogBaseXmlDescription.User.Guid) as References.Users.User;

		public ReferenceObjectElement ReferenceObject => _dataLogBaseXmlDescription.ReferenceObject;

		public ReferenceElement Reference => _dataLogBaseXmlDescription.Reference;
	}
}
