/*
 * Plugs XML deserialization of ReferenceDataObject into the shared Deserializers table. The base
 * reader's TryDeserialize calls on each ReferenceObject node's OuterXml then reach the handler
 * here.
 */
using System.Xml.Serialization;
using DdxTablesInfoReader.Commons.Extensions;
using DdxTablesInfoReader.Commons.Helpers;
using DdxTablesInfoReader.Commons.Readers.Files;
using DdxTablesInfoReader.Commons.Settings;
using DdxTablesInfoReader.Commons.Structure;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace DdxTablesInfoReader.Readers.Files
{
    /// <summary>
    /// Класс-ридер файла с данными справочника.
    /// </summary>
    public class DdxReferenceObjectsReader : DdxBaseReferenceObjectsReader
    {
		#region Поля

		/// <summary>
		/// One XmlSerializer for ReferenceDataObject, shared by all instances, created on the first
		/// registration and reused afterwards.
		/// </summary>
		private static XmlSerializer _deserializer;

		#endregion

		/// <summary>
		/// Конструктор класса с указанием настроек предварительной обработки.
		/// </summary>
		/// <param name="settings">Настройки предварительной обработки.</param>
		public DdxReferenceObjectsReader(DdxTablesInfoReaderSettings settings) : base(settings)
        {			
			// Registering in the constructor puts the handler in place before Process runs. Each
			// new reader registers the same static method again.
			RegisterDeserializers();
		}

		#region Обработчики BaseReader

		/// <inheritdoc/>
		public override void RegisterDeserializers()
		{
			if (_deserializer == null)
			{
				_deserializer = new XmlSerializer(typeof(ReferenceDataObject));
			}

			Deserializers.RegisterDeserializer<ReferenceDataObject>(DeserializeReferenceDataObject);
		}

		#endregion

		#region Методы

		private static object DeserializeReferenceDataObject(string value)
		{
			// Empty text gives null. Otherwise StringsHelper turns the text into a stream, which
			// the shared serializer reads.
			return string.IsNullOrEmpty(value) 
				? (ReferenceDataObject)null
				: (ReferenceDataObject)_deserializer.Deserialize(StringsHelper.GenerateStreamFromString(value));
		}

		#endregion
	}
}
