using System.Xml;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Files
{
	/// <summary>
	/// Защищать просмотр
	/// </summary>
	public class ProtectedPreviewAttribute : ClassObjectAttribute
	{
		private bool _value;

		/// <summary>
		/// Признак системного атрибута
		/// </summary>
		public override bool IsSystem
		{
			get { return true; }
		}

		/// <summary>
		/// Признак того, что можно изменить подпись атрибута
		/// </summary>
		public override bool CanChangeCaption
		{
			get { return false; }
		}

		/// <summary>
		/// Подпись, отображаемая для атрибута
		/// </summary>
		public override string Caption
		{
			get { return Strings.Texts.ProtectedPreviewAttributeCaption; }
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

				// Null means false; a non-null non-bool value throws InvalidCastException.
				bool newValue = value != null && (bool)value;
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
			_value = false;
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if ( empty )
				return;

			// Non-boolean content throws XmlException instead of falling back to false.
			_value = reader.ReadContentAsBoolean();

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
			// False writes nothing, which ReadXml reads back as false from the empty element.
			if ( _value )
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
			return new ProtectedPreviewAttribute { _value = _value };
		}
	}
}
