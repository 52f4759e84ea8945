using System;
using System.Xml;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Files
{
	/// <summary>
	/// Встроенный просмотрщик файлов
	/// </summary>
	public class FilePreviewerAttribute : ClassObjectAttribute
	{
		private Guid _value;

		internal FilePreviewerAttribute()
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
			get { return Strings.Texts.FilePreviewerText; }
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

				// Values that are not a Guid are ignored silently, without an exception and
				// without marking a change.
				if ( value is Guid newValue )
				{
					if ( _value == newValue )
						return;

					_value = newValue;

					SetModified();
				}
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
			// Empty element or unparsable text both leave Guid.Empty.
			_value = Guid.Empty;
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if ( empty )
				return;

			// On a failed parse TryParse sets the out field to Guid.Empty.
			Guid.TryParse( reader.ReadContentAsString(), out _value );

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
			// Always written, so Guid.Empty is stored as all-zero text and reads back as
			// Guid.Empty.
			writer.WriteValue( _value.ToString() );
		}

		/// <summary=Клонировать атрибут>
		/// Создает копию указанного атрибута и всех его свойств
		/// </summary>
		/// <returns>
		/// Новый экземпляр класса, идентичный текущему.
		/// </returns>
		public override ClassObjectAttribute Clone()
		{
			return new FilePreviewerAttribute { _value = _value };
		}
	}
}
