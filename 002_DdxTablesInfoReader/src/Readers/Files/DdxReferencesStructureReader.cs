/*
 * Supplies the ParameterGroupCollection deserializer that the base structure reader applies to the
 * XML of each Structure/ParameterGroups node. It is registered in the shared Deserializers table
 * when a reader is constructed.
 */
using DdxTablesInfoReader.Commons.Extensions;
using DdxTablesInfoReader.Commons.Helpers;
using DdxTablesInfoReader.Commons.Readers.Files;
using DdxTablesInfoReader.Commons.Settings;
using DdxTablesInfoReader.Commons.Structure;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Export;

namespace DdxTablesInfoReader.Readers.Files
{
    /// <summary>
    /// Класс-ридер файла структуры справочников.
    /// </summary>
    public class DdxReferencesStructureReader : DdxBaseReferencesStructureReader
    {
        /// <summary>
		/// Конструктор класса с указанием настроек предварительной обработки.
		/// </summary>
		/// <param name="settings">Настройки предварительной обработки.</param>
		public DdxReferencesStructureReader(DdxTablesInfoReaderSettings settings) : base(settings)
        {			
			RegisterDeserializers();
		}

        #region Обработчики BaseReader

        /// <inheritdoc/>
        public override void RegisterDeserializers()
        {
            // Replaces any earlier handler registered for ParameterGroupCollection.
            Deserializers.RegisterDeserializer<ParameterGroupCollection>(DeserializeParameterGroupCollection);
        }

        #endregion

        #region Методы

        private static object DeserializeParameterGroupCollection(string value)
        {
            // Empty text gives null. Otherwise the text is turned into a stream and read by the
            // serializer at index 1 of Serialization.Serializers, so no new serializer is built
            // here.
            return string.IsNullOrEmpty(value) 
                ? (ParameterGroupCollection)null
                : (ParameterGroupCollection)Serialization.Serializers[1].Deserialize(StringsHelper.GenerateStreamFromString(value));
        }

        #endregion
    }
}
