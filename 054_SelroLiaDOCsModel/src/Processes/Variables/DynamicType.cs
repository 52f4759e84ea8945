using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Objects;

namespace SelroLia.DOCs.Model.Processes.Variables
{
	/// <summary>
	/// Представляет собой динамический тип, то есть значение, в котором во время выполнения вычисляются как значение, так и тип.
	/// </summary>
	[Serializable]
	public class DynamicType : IXmlSerializable
	{
		/// <summary>
		/// Создаёт экземпляр класса DynamicType
		/// </summary>
		public DynamicType()
		{
		}

		/// <summary>
		/// Создаёт экземпляр класса DynamicType для указанного соединения с сервером
		/// </summary>
		/// <param name="connection">Объект подключения к серверу</param>
		public DynamicType(ServerConnection connection)
		{
			this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}

		/// <summary>
		/// Объект подключения к серверу
		/// </summary>
		[XmlIgnore]
		public ServerConnection Connection { get; private set; }

		/// <summary>
		/// Тип значения
		/// </summary>
		public Type Type { get; set; }

		/// <summary>
		/// Значение в виде типа, определяемого через свойство <see cref="Type"/>
		/// </summary>
		public object Value { get; set; }

		/// <summary>
		/// Значение для отображения пользователю
		/// </summary>
		public string DisplayValue { get; set; }

		/// <summary>
		/// Возвращает строковое представление типа и его значения
		/// </summary>
		/// <returns>Строковое представление типа и его значения</returns>
		public override string ToString()
		{
			return BaseVariablesHelper.GetTypeName(this.Type) + ": " + this.DisplayValue;
		}

		#region IXmlSerializable Members

		/// <summary>
		/// Схема XML
		/// </summary>
		/// <returns>Схема XML</returns>
		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Читает объект из переданного XML-документа
		/// </summary>
		/// <param name="reader">Объект, позволяющий осуществить чтение XML-документа</param>
		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// Reading requires a connection supplied through the reader; without one the read
			// stops here before any attribute is consumed.
			this.Connection = reader.GetConnection() ?? throw new ArgumentNullException(nameof(Connection));

			string typeName = reader.GetAttribute("Type");
			string displayValue = reader.GetAttribute("DisplayValue");
			// The element content is read before the type is resolved, so the element is consumed
			// even when the type lookup fails.
			string text = reader.ReadElementContentAsString();

			// An unresolvable type name leaves Type, Value and DisplayValue untouched, so the
			// object keeps whatever it held before and the read raises no error.
			Type type = Type.GetType(typeName);

			if (type == null)
			{
				return;
			}

			ProcessVariable.SerializationConverters.TryGetValue(type, out var typeConverter);

			this.Type = type;
			this.DisplayValue = displayValue;

			if (typeConverter != null)
			{
				var context = new ProcessTypeDescriptorContext(this.Connection);

				try
				{
					// Values are parsed with the invariant culture so that text written on one
					// machine reads back the same on another regardless of locale.
					this.Value = typeConverter.ConvertFrom(context, CultureInfo.InvariantCulture, text);
				}
				catch
				{
					// If the registered converter rejects the text, a plain ChangeType is tried
					// instead; an exception from that call is not caught.
					this.Value = Convert.ChangeType(text, this.Type);
				}
			}
			else
			{
				this.Value = Convert.ChangeType(text, this.Type);
			}
		}

		/// <summary>
		/// Записывает объект в XML-документ
		/// </summary>
		/// <param name="writer">Объект, позволяющий осуществить запись в XML-документ</param>
		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("DisplayValue", this.DisplayValue);
			// Type must be set before writing; a null Type throws here after DisplayValue has
			// already been written.
			writer.WriteAttributeString("Type", this.Type.GetTypeName());

			ProcessVariable.SerializationConverters.TryGetValue(this.Type, out var typeConverter);

			var context = new ProcessTypeDescriptorContext(this.Connection);

			if (typeConverter != null)
			{
				// The converter must use the same invariant culture and context as ReadXml so that
				// the written text can be parsed back.
				writer.WriteValue(typeConverter.ConvertTo(context, CultureInfo.InvariantCulture, this.Value, typeof(string)));
			}
			else if (this.Value is IConvertible convertible)
			{
				writer.WriteValue(convertible.ToString());
			}
			else if (this.Value != null)
			{
				writer.WriteValue(this.Value.ToString());
			}
		}

		#endregion
	}
}
