/*
 * Link-update event description. ChildObject lists the changed parameters, each with old and new
 * value, wrapped as LogParameterUpdatedValueLog once, on the first read.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Logging
{
	public class ObjectUpdateLinkLogDescription : DataLogBaseLogDescription
	{
		private readonly ObjectUpdateLinkXmlDescription _objectUpdateLinkXmlDescription;

		private readonly Lazy<List<LogParameterUpdatedValueLog>> _parameters;

		internal ObjectUpdateLinkLogDescription(ObjectUpdateLinkXmlDescription objectUpdateLinkXmlDescription, ServerConnection connection) : base(objectUpdateLinkXmlDescription, connection)
		{
			_objectUpdateLinkXmlDescription = objectUpdateLinkXmlDescription ?? throw new ArgumentNullException(nameof(objectUpdateLinkXmlDescription));
			_parameters = new Lazy<List<LogParameterUpdatedValueLog>>(CreateParameters);
		}

		public List<LogParameterUpdatedValueLog> ChildObject => _parameters.Value;

		private List<LogParameterUpdatedValueLog> CreateParameters()
		{
			// Wrappers are created in XML order, and because Lazy caches the list, every read
			// returns the same instance.
			return _objectUpdateLinkXmlDescription.Parameters.ConvertAll(x => new LogParameterUpdatedValueLog(x));
		}
	}
}
