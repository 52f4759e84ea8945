/*
 * XML-serialized log description whose root element is named Object and which adds an optional
 * list of access-object descriptions to the base data.
 */
#nullable enable
namespace SelroLia.DOCs.Model.Logging
{
	using System.Collections.Generic;
	using System.Xml.Serialization;
	/// <summary>
	/// Внутренний класс
	/// </summary>
	[XmlRoot ("Object")]
	public class SetObjectAccessXmlDescription : DataLogBaseXmlDescription
	{
		internal SetObjectAccessXmlDescription()
		{
		}

		public List<AccessObjectXmlDescription>? AccessObjects { get; set; }
	}
}
