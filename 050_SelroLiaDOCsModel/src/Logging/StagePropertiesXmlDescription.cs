/*
 * Internal stage element that adds nothing to GuidNameElement.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
	internal class StagePropertiesXmlDescription : GuidNameElement
	{
		internal StagePropertiesXmlDescription()
		{
		}
	}
}
