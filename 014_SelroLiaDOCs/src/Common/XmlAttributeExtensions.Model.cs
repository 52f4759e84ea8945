using System;
using System.Xml;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Guid and string attributes, as the client model reads and writes them.
	/// </summary>
	public static partial class XmlAttributeExtensions
	{
		/// <summary>
		/// The attribute as a guid; Guid.Empty when the attribute is absent, empty or not a guid.
		/// </summary>
		public static Guid GetGuidAttribute(this XmlReader reader, string name)
		{
			return Guid.TryParse(reader.GetAttribute(name), out var result) ? result : Guid.Empty;
		}

		/// <summary>
		/// Writes the attribute when value is not null or empty, so it reads back as null.
		/// </summary>
		public static void WriteStringAttribute(this XmlWriter writer, string name, string value)
		{
			if (!string.IsNullOrEmpty(value))
				writer.WriteAttributeString(name, value);
		}
	}
}
