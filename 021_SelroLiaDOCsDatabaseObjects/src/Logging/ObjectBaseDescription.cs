/*
 * Common shape, with XML root "Object", for logged object descriptions: action, object Guid, name
 * and type as attributes, plus a text dump; subclasses fix Action in their constructors.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[Serializable]
	[XmlRoot("Object")]
	public abstract class ObjectBaseDescription : IInternalStateDump
	{
		[XmlAttribute("Action")]
		public string Action { get; set; }

		[XmlAttribute("Guid")]
		public Guid Guid { get; set; }

		[XmlAttribute("Name")]
		public string Name { get; set; }

		[XmlAttribute("Type")]
		public string Type { get; set; }

		public virtual string GetDump()
		{
			return $"Type: {GetType().Name};" + $"Action = {Action}; Name = {Name}; Guid = {Guid}; Type = {Type}";
		}
	}
}
