/*
 * Name-and-GUID XML element for a user, such as the new owner in a change-owner log entry.
 */
using System;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common
{
	[Serializable]
	[DebuggerDisplay("UserElement: Name={Name}; Guid={Guid}")]
	public sealed class UserElement : GuidNameElement
	{
		public UserElement()
		{
		}

		public UserElement(String name, Guid guid) : base(name, guid)
		{
		}
	}
}
