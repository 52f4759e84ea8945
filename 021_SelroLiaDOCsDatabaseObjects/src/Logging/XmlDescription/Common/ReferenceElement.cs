/*
 * Name-and-GUID XML element for a reference, adding nothing beyond the base attributes.
 */
using System;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common
{
	[Serializable]
	[DebuggerDisplay("ReferenceElement: Name={Name}; Guid={Guid}")]
	public sealed class ReferenceElement : GuidNameElement
	{
		public ReferenceElement()
		{
		}

		public ReferenceElement(String name, Guid guid) : base(name, guid)
		{
		}
	}
}
