using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// How the display text of an object is built: the reference's own (global) format, a format of
	/// its own, or the format of the base type.
	/// </summary>
	public enum ObjectFormatType
	{
		Global = 0,
		Override = 1,
		Inherit = 2
	}

	/// <summary>
	/// The stored description of an object format: the kind, the composite format pattern and one
	/// entry per placeholder. Kept as XML in the ObjectFormat text of a reference or type; the
	/// server stores it as is.
	/// </summary>
	[XmlRoot("ObjectFormat")]
	public class ObjectFormatInfo : List<ObjectParameterFormatInfo>, ICloneable, IXmlSerializable
	{
		public ObjectFormatType Type { get; set; }

		public string Format { get; set; }

		public object Clone()
		{
			var clone = new ObjectFormatInfo { Type = Type, Format = Format };

			foreach (var item in this)
				clone.Add((ObjectParameterFormatInfo)item.Clone());

			return clone;
		}

		XmlSchema IXmlSerializable.GetSchema() => null;

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			Clear();

			if (Enum.TryParse(reader.GetAttribute(nameof(Type)), out ObjectFormatType type))
				Type = type;

			Format = reader.GetAttribute(nameof(Format)) ?? string.Empty;

			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			reader.ReadStartElement();

			while (reader.MoveToContent() == XmlNodeType.Element)
			{
				var item = new ObjectParameterFormatInfo
				{
					LinkId = reader.GetAttribute(nameof(ObjectParameterFormatInfo.LinkId)) ?? string.Empty,
					ParameterId = reader.GetAttribute(nameof(ObjectParameterFormatInfo.ParameterId)) ?? string.Empty,
					Format = reader.GetAttribute(nameof(ObjectParameterFormatInfo.Format)) ?? string.Empty,
				};

				Add(item);
				reader.Skip();
			}

			reader.ReadEndElement();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString(nameof(Type), Type.ToString());
			writer.WriteAttributeString(nameof(Format), Format ?? string.Empty);

			foreach (var item in this)
			{
				writer.WriteStartElement("Parameter");
				writer.WriteAttributeString(nameof(ObjectParameterFormatInfo.LinkId), item.LinkId ?? string.Empty);
				writer.WriteAttributeString(nameof(ObjectParameterFormatInfo.ParameterId), item.ParameterId ?? string.Empty);
				writer.WriteAttributeString(nameof(ObjectParameterFormatInfo.Format), item.Format ?? string.Empty);
				writer.WriteEndElement();
			}
		}
	}

	/// <summary>
	/// One placeholder of an object format: the parameter (by guid), the to-one link it is read
	/// through (by guid, empty for the object's own parameters) and its format.
	/// </summary>
	public class ObjectParameterFormatInfo : ICloneable
	{
		public string LinkId { get; set; } = string.Empty;

		public string ParameterId { get; set; } = string.Empty;

		public string Format { get; set; } = string.Empty;

		public object Clone() => MemberwiseClone();
	}
}
