/*
 * Name-and-GUID XML element for a reference object, with optional LinkGuid and Version attributes.
 * It can be built from raw values or from a description object.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common
{
	[Serializable]
	[DebuggerDisplay("ReferenceObjectElement: Name={Name}; Guid={Guid}")]
	public sealed class ReferenceObjectElement : GuidNameElement
	{
		public ReferenceObjectElement()
		{
		}

		public ReferenceObjectElement(String name, Guid guid) : base(name, guid)
		{
		}

		public ReferenceObjectElement(String name, Guid guid, Guid linkGuid) : base(name, guid)
		{
			LinkGuid = linkGuid;
		}

		public ReferenceObjectElement(String name, Guid guid, Int32 version) : base(name, guid)
		{
			Version = version;
		}

		/// <summary>
		/// Only the description's own name and GUID are taken, and its Child list is ignored.
		/// </summary>
		public ReferenceObjectElement(ReferenceObjectDescription objectDescription)
			: this(objectDescription.ObjectDescription)
		{
		}

		public ReferenceObjectElement(ObjectGuidNameDescription objectDescription)
			: this(objectDescription.Name, objectDescription.Guid)
		{
		}

		#region Properties

		[XmlAttribute("LinkGuid")]
		public Guid LinkGuid { get; set; }

		[XmlAttribute("Version")]
		public Int32 Version { get; set; }

		#endregion Properties

		#region Properties XmlIgnore
		/// <summary>
		/// Follows XmlSerializer's {Property}Specified convention: LinkGuid is left out of the XML
		/// when it is Guid.Empty, and Version when it is 0, so the constructors that do not set
		/// them produce no such attributes.
		/// </summary>
		[XmlIgnore]
		public Boolean LinkGuidSpecified
		{
			get { return LinkGuid != Guid.Empty; }
		}

		[XmlIgnore]
		public Boolean VersionSpecified
		{
			get { return Version != 0; }
		}
		#endregion Properties XmlIgnore
	}
}
