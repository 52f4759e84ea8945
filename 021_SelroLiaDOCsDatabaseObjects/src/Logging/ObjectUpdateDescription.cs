/*
 * Describes an updated object for the log: Action is UPDATE, and each changed field is kept with
 * both its new and old value, alongside the links, as XML elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
// ReSharper disable VirtualMemberCallInConstructor

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	[Serializable]
	[XmlRoot("Object")]
	public class ObjectUpdateDescription : ObjectBaseDescription
	{
		public ObjectUpdateDescription ( ) 
		{
		 	Action = "UPDATE";
		}

		/// <summary>
		/// Chains to the parameterless constructor first, so Action is already UPDATE before type,
		/// name and Guid are set.
		/// </summary>
		public ObjectUpdateDescription ( string objectType, string objectName, Guid objectGuid ) : this()
		{
			Type = objectType;
			Name = objectName;
			Guid = objectGuid;
		}

		public override string GetDump()
		{
			var fromBaseDump = base.GetDump();
			var parameters = string.Join(Environment.NewLine, Parameters.Select(p => p.GetDump()));
			var links      = string.Join(Environment.NewLine, Links.     Select(p => p.GetDump()));
			var fromSelf   = $"Type: {GetType().Name};"
							 + $"Parameters: {parameters}"	 + $"Links: {links}"; 
			
			return $"{fromSelf}{Environment.NewLine}Base dump: {fromBaseDump}";
		}

		[XmlArray("Parameters")]
		[XmlArrayItem(ElementName = "Parameter")]
		public List<LogParameterUpdatedValue> Parameters { get; set; } = new List<LogParameterUpdatedValue>();

		[XmlArray("Links")]
		[XmlArrayItem(ElementName = "Link")]
		public List<LogLink> Links { get; set; } = new List<LogLink>();
	}
}
