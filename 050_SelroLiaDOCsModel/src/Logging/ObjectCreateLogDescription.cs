/*
 * Object-creation event description. It exposes the created object's parameter values and links as
 * XML elements, and each list is copied from the description once, on its first read.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Logging
{
	public class ObjectCreateLogDescription : DataLogBaseLogDescription
	{
		private readonly ObjectCreateXmlDescription _objectCreateXmlDescription;

		private readonly Lazy<List<LogParameterValueXml>> _parameters;

		private readonly Lazy<List<LogLinkXml>> _links;

		internal ObjectCreateLogDescription(ObjectCreateXmlDescription objectCreateXmlDescription, ServerConnection connection) : base(objectCreateXmlDescription, connection)
		{
			_objectCreateXmlDescription = objectCreateXmlDescription ?? throw new ArgumentNullException(nameof(objectCreateXmlDescription));
			// The two Lazy fields are independent, so reading Parameters never builds the Links
			// copy and vice versa.
			_parameters = new Lazy<List<LogParameterValueXml>>(CreateParameters);
			_links = new Lazy<List<LogLinkXml>>(CreateLinks);
		}

		public List<LogParameterValueXml> Parameters => _parameters.Value;

		public List<LogLinkXml> Links => _links.Value;

		private List<LogParameterValueXml> CreateParameters()
		{
			// Shallow copy: the list is new, but it holds the same XML element objects.
			return new List<LogParameterValueXml>(_objectCreateXmlDescription.Parameters);
		}

		private List<LogLinkXml> CreateLinks()
		{
			return new List<LogLinkXml>(_objectCreateXmlDescription.Links);
		}
	}
}
