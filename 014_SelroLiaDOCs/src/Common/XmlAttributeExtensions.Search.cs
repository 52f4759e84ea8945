using System;
using System.Globalization;
using System.Xml;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Value-type attribute writing in the form the client model's search terms and rules call it
	/// (WriteStructAttribute), read back with GetBoolAttribute/GetIntAttribute and their nullable forms.
	/// </summary>
	public static partial class XmlAttributeExtensions
	{
		/// <summary>
		/// Writes the attribute unless it equals defaultValue (then only when writeDefault is set).
		/// Booleans are written as "True"/"False", numbers in the invariant culture, enums by name.
		/// </summary>
		public static void WriteStructAttribute<T>(this XmlWriter writer, string name, T value, T defaultValue, bool writeDefault = false) where T : struct
		{
			if (!writeDefault && value.Equals(defaultValue))
				return;

			writer.WriteAttributeString(name, StructToXmlString(value));
		}

		/// <summary>
		/// Writes the attribute when value has one; a null value writes nothing.
		/// </summary>
		public static void WriteStructAttribute<T>(this XmlWriter writer, string name, T? value) where T : struct
		{
			if (value.HasValue)
				writer.WriteAttributeString(name, StructToXmlString(value.Value));
		}

		private static string StructToXmlString(object value)
		{
			switch (value)
			{
				case DateTime d: return XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind);
				case Enum e: return e.ToString();
				case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
				default: return value.ToString();
			}
		}
	}
}
