/*
 * Base for XML log elements that write a name and a GUID as attributes; the derived element types
 * add only constructors or extra attributes.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Helpers.XML;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common
{
	[Serializable]
	[DebuggerDisplay("GuidNameElement: Name={Name}; Guid={Guid}")]
	public abstract class GuidNameElement
	{
		protected GuidNameElement()
		{
			
		}

		protected GuidNameElement(String name, Guid guid)
		{
			// The name goes through XmlCleaner.RemoveInvalidXMLChars before it is stored, while
			// the parameterless constructor, which the XML deserializer needs, leaves the
			// properties unset.
			Name = XmlCleaner.RemoveInvalidXMLChars(name);
			Guid = guid;
		}

		#region Properties

		[XmlAttribute("Name")]
		public String Name { get; set; }

		[XmlAttribute("Guid")]
		public Guid Guid { get; set; }

		#endregion Properties

		#region Methods

		public override String ToString()
		{
			return String.Format("Name: '{0}'; Guid: {1}", Name, Guid);
		}

		#endregion Methods
	}
}
