using System.Xml;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Files
{
	/// <summary>
	/// Атрибут "Расширение типа файлов".
	/// </summary>
	public class FileExtensionAttribute : ClassObjectAttribute
	{
		private string _value;

		internal FileExtensionAttribute()
		{
		}

		/// <summary>
		/// Признак того, что можно изменить подпись атрибута
		/// </summary>
		public override bool CanChangeCaption
		{
			get { return false; }
		}

		/// <summary>
		/// Признак системного атрибута
		/// </summary>
		public override bool IsSystem
		{
			get { return true; }
		}

		/// <summary>
		/// Подпись, отображаемая для атрибута
		/// </summary>
		public override string Caption
		{
			get { return Strings.Texts.FileExtension; }
			set { throw new System.NotSupportedException(); }
		}

		/// <summary>
		/// Значение атрибута.
		/// </summary>
		public override object Value
		{
			get { return _value; }
			set
			{
				if ( IsReadOnly )
					throw new System.NotSupportedException();

				// Any non-null value is stored as its ToString() text; null clears the extension.
				string newValue = value == null ? null : value.ToString();
				// Setting the same text again does not mark the attribute modified.
				if ( _value == newValue )
					return;

				_value = newValue;

				SetModified();
			}
		}

		/// <summary>
		/// Признак того, что можно удалить атрибут. <f>false</f> - нельзя.
		/// </summary>
		public override bool CanRemove
		{
			get { return false; }
		}

		/// <summary=Загрузить данные из XML>
		/// Вызывается для инициализации внутренних данных из XML
		/// </summary>
		/// <param name="reader">
		/// Объект для чтения XML.
		/// </param>
		protected override void ReadXml( XmlReader reader )
		{
			// Reset first so an empty element leaves the extension null rather than keeping an
			// earlier value.
			_value = null;
			bool empty = reader.IsEmptyElement;
			// IsEmptyElement must be read before ReadStartElement, which moves past the element.
			reader.ReadStartElement();
			if ( empty )
				return;

			_value = reader.ReadContentAsString();

			// An empty element has no end tag, so ReadEndElement is only reached for non-empty
			// content.
			reader.ReadEndElement();
		}

		/// <summary=Сохранить данные в XML>
		/// Вызывается для записи внутренних данных в XML
		/// </summary>
		/// <param name="writer">
		/// Объект для записи XML.
		/// </param>
		protected override void WriteXml( XmlWriter writer )
		{
			// Null and empty are both written as no content, so both read back as null.
			if ( string.IsNullOrEmpty( _value ) )
				return;

			writer.WriteValue( _value );
		}

		/// <summary=Клонировать атрибут>
		/// Создает копию указанного атрибута и всех его свойств
		/// </summary>
		/// <returns>
		/// Новый экземпляр класса, идентичный текущему.
		/// </returns>
		public override ClassObjectAttribute Clone()
		{
			return new FileExtensionAttribute { _value = _value };
		}
	}
}
