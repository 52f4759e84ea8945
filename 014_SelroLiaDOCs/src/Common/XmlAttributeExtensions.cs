using System.Xml;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Typed attribute reading and writing for IXmlSerializable implementations.
	/// </summary>
	public static partial class XmlAttributeExtensions
	{
		/// <summary>
		/// The attribute as a boolean ("True"/"true"/"1" or "False"/"false"/"0"); defaultValue when
		/// the attribute is absent or empty.
		/// </summary>
		public static bool GetBoolAttribute(this XmlReader reader, string name, bool defaultValue = false)
		{
			var value = reader.GetAttribute(name);

			if (string.IsNullOrEmpty(value))
				return defaultValue;

			return bool.TryParse(value, out var result) ? result : XmlConvert.ToBoolean(value);
		}

		/// <summary>
		/// The attribute as an invariant integer; defaultValue when the attribute is absent, empty
		/// or not a number.
		/// </summary>
		public static int GetIntAttribute(this XmlReader reader, string name, int defaultValue = 0)
		{
			var value = reader.GetAttribute(name);

			if (string.IsNullOrEmpty(value))
				return defaultValue;

			return int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
		}

		/// <summary>
		/// Writes the attribute when value has one; a null value writes nothing.
		/// </summary>
		public static void WriteNullableBoolAttribute(this XmlWriter writer, string name, bool? value)
		{
			if (value.HasValue)
				writer.WriteAttributeString(name, value.Value.ToString());
		}
	}
}
