/*
 * Name-and-GUID XML element for an object class, built directly or from an
 * ObjectClassGuidNameDescription.
 */
using System;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common
{
	[Serializable]
	[DebuggerDisplay("ObjectClassElement: Name={Name}; Guid={Guid}")]
	public sealed class ObjectClassElement : GuidNameElement
	{
		public ObjectClassElement()
		{
		}

		public ObjectClassElement(String name, Guid guid) : base(name, guid)
		{
		}

		/// <summary>
		/// Copies the description's name and GUID through the base constructor, so the name is
		/// cleaned the same way.
		/// </summary>
		public ObjectClassElement(ObjectClassGuidNameDescription classGuidNameDescription)
			: this(classGuidNameDescription.Name, classGuidNameDescription.Guid)
		{
		}


	}
}
