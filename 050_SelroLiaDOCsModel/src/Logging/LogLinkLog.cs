/*
 * Adds the linked objects of a logged link to a parameter value entry. ParameterProperties copies
 * the XML list into a new List on its first read and returns that same list afterwards.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Logging
{
	public class LogLinkLog : LogParameterValueLog
	{
		private readonly LogLinkXml _logLinkXml;

		private readonly Lazy<List<LogLinkedObjectXml>> _linkedObjects;

		internal LogLinkLog(LogLinkXml logLinkXml) : base(logLinkXml)
		{
			_logLinkXml = logLinkXml ?? throw new ArgumentNullException(nameof(logLinkXml));
			// Changes made to the returned list do not affect the XML object's own list.
			_linkedObjects = new Lazy<List<LogLinkedObjectXml>>(CreateLinkedObjects);
		}

		public List<LogLinkedObjectXml> ParameterProperties => _linkedObjects.Value;

		private List<LogLinkedObjectXml> CreateLinkedObjects()
		{
			return new List<LogLinkedObjectXml>(_logLinkXml.LinkedObjects);
		}
	}
}
