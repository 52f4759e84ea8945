/*
 * Object-update event description with the same shape as the creation one. Parameters and links
 * are copied from the XML description into new lists, each on its first read, and then cached.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Logging
{
	public class ObjectUpdateLogDescription : DataLogBaseLogDescription
	{
		private readonly ObjectUpdateXmlDescription _objectUpdateXmlDescription;

		private readonly Lazy<List<LogParameterValueXml>> _parameters;

		private readonly Lazy<List<LogLinkXml>> _links;

		internal ObjectUpdateLogDescription(ObjectUpdateXmlDescription objectUpdateXmlDescription, ServerConnection connection) : base(objectUpdateXmlDescription, connection)
		{
			_objectUpdateXmlDescription = objectUpdateXmlDescription ?? throw new ArgumentNullException(nameof(objectUpdateXmlDescription));
			// Each factory runs at most once. If an XML list is null, the first read throws and
			// later reads rethrow the cached exception.
			_parameters = new Lazy<List<LogParameterValueXml>>(CreateParameters);
			_links = new Lazy<List<LogLinkXml>>(CreateLinks);
		}

		public List<LogParameterValueXml> Parameters => _parameters.Value;

		public List<LogLinkXml> Links => _links.Value;

		private List<LogParameterValueXml> CreateParameters()
		{
			return new List<LogParameterValueXml>(_objectUpdateXmlDescription.Parameters);
		}

		private List<LogLinkXml> CreateLinks()
		{
			return new List<LogLinkXml>(_objectUpdateXmlDescription.Links);
		}
	}
}
