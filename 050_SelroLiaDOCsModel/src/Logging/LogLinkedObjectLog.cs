/*
 * Read-only view of one linked object in a log entry: action, child reference name and GUID, and
 * child name and GUID. Each value is read straight from the wrapped XML element on every access.
 */
using System;

namespace SelroLia.DOCs.Model.Logging
{
	public class LogLinkedObjectLog
	{
		private readonly LogLinkedObjectXml _logLinkedObjectXml;

		internal LogLinkedObjectLog(LogLinkedObjectXml logLinkedObjectXml)
		{
			_logLinkedObjectXml = logLinkedObjectXml ?? throw new ArgumentNullException(nameof(logLinkedObjectXml));
		}

		public String Action => _logLinkedObjectXml.Action;

		public String ChildReference => _logLinkedObjectXml.ChildReference;

		public Guid ChildReferenceGuid => _logLinkedObjectXml.ChildReferenceGuid;

		public String ChildName => _logLinkedObjectXml.ChildName;

		public Guid ChildGuid => _logLinkedObjectXml.ChildGuid;
	}
}
