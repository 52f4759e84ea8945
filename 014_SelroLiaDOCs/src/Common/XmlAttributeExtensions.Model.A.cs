using System;
using System.Globalization;
using System.Xml;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// The attribute forms the client model's IXmlSerializable settings use (050, 054).
	/// </summary>
	public static partial class XmlAttributeExtensions
	{
		/// <summary>
		/// The attribute as a boolean; null when the attribute is absent or empty.
		/// </summary>
		public static bool? GetNullableBoolAttribute(this XmlReader reader, string name)
		{
			var value = reader.GetAttribute(name);

			if (string.IsNullOrEmpty(value))
				return null;

			return bool.TryParse(value, out var result) ? result : XmlConvert.ToBoolean(value);
		}

		/// <summary>
		/// The attribute as an invariant integer; null when the attribute is absent, empty or not a
		/// number.
		/// </summary>
		public static int? GetNullableIntAttribute(this XmlReader reader, string name)
		{
			var value = reader.GetAttribute(name);

			if (string.IsNullOrEmpty(value))
				return null;

			return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : (int?)null;
		}

		/// <summary>
		/// The attribute as a member of T by name or number; null when the attribute is absent or
		/// names no member.
		/// </summary>
		public static T? GetNullableEnumAttribute<T>(this XmlReader reader, string name) where T : struct, Enum
		{
			var value = reader.GetAttribute(name);

			if (string.IsNullOrEmpty(value))
				return null;

			return Enum.TryParse<T>(value, true, out var result) ? result : (T?)null;
		}

		/// <summary>
		/// Writes the attribute; a null value writes nothing.
		/// </summary>
		public static void WriteAttribute<T>(this XmlWriter writer, string name, T value)
		{
			if (value != null)
				writer.WriteAttributeString(name, ToXmlString(value));
		}

		/// <summary>
		/// Writes the attribute unless it equals defaultValue (then only when writeDefault is set);
		/// a null value writes nothing.
		/// </summary>
		public static void WriteAttribute<T>(this XmlWriter writer, string name, T value, T defaultValue, bool writeDefault = false)
		{
			if (!writeDefault && Equals(value, defaultValue))
				return;

			writer.WriteAttribute(name, value);
		}

		/// <summary>
		/// Writes the attribute when value has one; a null value writes nothing.
		/// </summary>
		public static void WriteNullableIntAttribute(this XmlWriter writer, string name, int? value)
		{
			if (value.HasValue)
				writer.WriteAttributeString(name, value.Value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Writes an enum member by its name.
		/// </summary>
		public static void WriteEnumAttribute<T>(this XmlWriter writer, string name, T value) where T : struct, Enum
		{
			writer.WriteAttributeString(name, value.ToString());
		}

		private static string ToXmlString(object value)
		{
			switch (value)
			{
				case string s: return s;
				case bool b: return b.ToString();
				case DateTime d: return XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind);
				case Enum e: return e.ToString();
				case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
				default: return value.ToString();
			}
		}

		/// <summary>
		/// Writes a well-formed XML fragment (as ReadOuterXml returns it) into the current element.
		/// </summary>
		public static void WriteOuterXml(this XmlWriter writer, string outerXml)
		{
			if (string.IsNullOrEmpty(outerXml))
				return;

			using (var reader = XmlReader.Create(new System.IO.StringReader(outerXml), new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
			{
				reader.MoveToContent();
				while (!reader.EOF)
					writer.WriteNode(reader, true);
			}
		}
	}
}
