/*
 * Serializable pair of state and user identifiers written as XML attributes, with a parameterless
 * constructor for XML serialization.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	[Serializable]
	public class NextUserInfo
	{
		public NextUserInfo()
		{
		}

		public NextUserInfo( Guid state, Guid user )
		{
			State = state;
			User = user;
		}

		[XmlAttribute]
		public Guid State { get; set; }

		[XmlAttribute]
		public Guid User { get; set; }
	}
}
