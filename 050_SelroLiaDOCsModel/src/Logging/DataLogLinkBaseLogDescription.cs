/*
 * Extends the base data-log description with the child object of a link event. The XML child
 * element is wrapped in a ReferenceObjectElementLog that is built once, on the first read of
 * ChildObject.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
	public class DataLogLinkBaseLogDescription : DataLogBaseLogDescription
	{
		private readonly DataLogLinkBaseXmlDescription _dataLogLinkBaseXmlDescription;

		private readonly Lazy<ReferenceObjectElementLog> _childObject;

		internal DataLogLinkBaseLogDescription(DataLogLinkBaseXmlDescription dataLogLinkBaseXmlDescription, ServerConnection connection) : base(dataLogLinkBaseXmlDescription, connection)
		{
			_dataLogLinkBaseXmlDescription = dataLogLinkBaseXmlDescription ?? throw new ArgumentNullException(nameof(dataLogLinkBaseXmlDescription));
			// Lazy uses its default thread-safe mode, so concurrent first reads share a single
			// wrapper instance.
			_childObject = new Lazy<ReferenceObjectElementLog>(CreateChildObject);
		}

		public ReferenceObjectElementLog ChildObject => _childObject.Value;

		private ReferenceObjectElementLog CreateChildObject()
		{
			return new ReferenceObjectElementLog(_dataLogLinkBaseXmlDescription.ChildObject);
		}
	}
}
