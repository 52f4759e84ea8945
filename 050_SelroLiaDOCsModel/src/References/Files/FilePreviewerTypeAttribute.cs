using System;
using System.Xml;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Files
{
	/// <summary>
	/// Тип встроенного просмотрщика файлов
	/// </summary>
	public class FilePreviewerTypeAttribute : ClassObjectAttribute
	{
		private FileType.FilePreviewerTypes _value;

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
			get { return Strings.Texts.FilePreviewType; }
			set { throw new System.NotSupportedException(); }
		}

		/// <summary>
		/// Признак системного атрибута
		/// </summary>
		public override bool IsSystem
		{
			get { return true; }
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

				// Values that are not FilePreviewerTypes, including the underlying integer, are
				// ignored silently.
				if ( value is FileType.FilePreviewerTypes newValue )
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
			// Empty element or unknown name both leave NotSet.
			_value = FileType.FilePreviewerTypes.NotSet;
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if ( empty )
				return;

			// TryParse also accepts numeric text, including numbers with no named member.
			Enum.TryParse( reader.ReadContentAsString(), out _value );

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
			// Written by enum name, which ReadXml parses back.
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
			return new FilePreviewerTypeAttribute { _value = _value };
		}
	}
}
