/*
 * Link-creation event description. Each XML parameter is wrapped in a LogParameterValueLog, and
 * the list is built on the first read of ChildObject and cached.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Logging
{
	public class ObjectCreateLinkLogDescription : DataLogBaseLogDescription
	{
		private readonly ObjectCreateLinkXmlDescription _objectCreateLinkXmlDescription;

		private readonly Lazy<List<LogParameterValueLog>> _parameters;

		internal ObjectCreateLinkLogDescription(ObjectCreateLinkXmlDescription objectCreateLinkXmlDescription, ServerConnection connection) : base(objectCreateLinkXmlDescription, connection)
		{
			_objectCreateLinkXmlDescription = objectCreateLinkXmlDescription ?? throw new ArgumentNullException(nameof(objectCreateLinkXmlDescription));
			_parameters = new Lazy<List<LogParameterValueLog>>(CreateParameters);
		}

		public List<LogParameterValueLog> ChildObject => _parameters.Value;

		private List<LogParameterValueLog> CreateParameters()
		{
			// ConvertAll keeps the order and count. If Parameters is null, or an entry is null and
			// its wrapper throws, the first read fails and Lazy rethrows the same exception on
			// every later read.
			return _objectCreateLinkXmlDescription.Parameters.ConvertAll(x => new LogParameterValueLog(x));
		}
	}
}
