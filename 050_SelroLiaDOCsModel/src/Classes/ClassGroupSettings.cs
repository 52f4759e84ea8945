/*
 * Base for settings that subclasses convert to and from a string, with inherit flag and connection
 * excluded from XML serialization.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.Model.Classes
{
	public abstract class ClassGroupSettings
	{
		protected ClassGroupSettings() { }

		[XmlIgnore]
		public bool IsInherit { get; internal set; }

		[XmlIgnore]
		public ServerConnection Connection { get; internal set; }

		public abstract String Serialize();

		public abstract void Deserialize(String data);
	}
}
