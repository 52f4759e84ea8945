using System;
using System.IO;
using System.Xml;
using DdxTablesInfoReader.Commons.Extensions;
using DdxTablesInfoReader.Commons.Helpers;
using DdxTablesInfoReader.Commons.Readers;
using DdxTablesInfoReader.Commons.Settings;
using DdxTablesInfoReader.Commons.Structure;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace DdxTablesInfoReader.Commons.Readers.Files
{
    /// <summary>
    /// Класс ридер файла с данными справочника.
    /// </summary>
    public abstract class DdxBaseReferenceObjectsReader : BaseStreamReader
    {
		/// <summary>
		/// Конструктор класса с указанием настроек предварительной обработки.
		/// </summary>
		/// <param name="settings">Настройки предварительной обработки.</param>
		public DdxBaseReferenceObjectsReader(DdxTablesInfoReaderSettings settings) : base(settings)
		{}

		#region Обработчики BaseStreamReader

		/// <inheritdoc/>
		public override void Process(DdxTablesInfo ddxTablesInfo, Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			ProcessXml(ddxTablesInfo, stream);
		}

		#endregion

		#region Методы

		/// <summary>
		/// Обработка xml-документа.
		/// </summary>
		/// <param name="ddxTablesInfo">Предварительно обработанные данные ddx-файлов.</param>
		/// <param name="stream">Поток xml-документа для обработки.</param>
		internal void ProcessXml(DdxTablesInfo ddxTablesInfo, Stream stream)
		{
			XmlDocument xDoc = new XmlDocument();
			xDoc.Load(stream);

			XmlNodeList referenceNodes = xDoc.SelectNodes("//SelroLiaDOCsDataExchangeFile/ReferenceObjects/Reference");

			foreach (XmlNode referenceNode in referenceNodes)
			{
				ProcessReferenceNode(ddxTablesInfo, referenceNode);
			}
		}

		/// <summary>
		/// Обработка информации о справочнике и его элементах.
		/// </summary>
		/// <param name="ddxTablesInfo">Предварительно обработанные данные ddx-файлов.</param>
		/// <param name="referenceNode">Информация о справочнике.</param>
		private void ProcessReferenceNode(DdxTablesInfo ddxTablesInfo, XmlNode referenceNode)
		{
			XmlNode uniqueIdentifierNode = referenceNode.SelectSingleNode(".//UniqueIdentifier");
			Guid referenceGuid = new Guid(uniqueIdentifierNode?.InnerText ?? Guid.Empty.ToString());

			XmlNodeList objectNodes = referenceNode.SelectNodes(".//Objects/ReferenceObject");

			foreach (XmlNode objectNode in objectNodes)
			{
				ProcessReferenceObjectNode(ddxTablesInfo, referenceGuid, objectNode);
			}
		}

		/// <summary>
		/// Обработка информации об элементе справочника.
		/// </summary>
		/// <param name="ddxTablesInfo">Предварительно обработанные данные ddx-файлов.</param>
		/// <param name="referenceGuid">Идентификатор справочника.</param>
		/// <param name="referenceObjectNode">Информация об элементе справочника.</param>
		private void ProcessReferenceObjectNode(DdxTablesInfo ddxTablesInfo, Guid referenceGuid, XmlNode referenceObjectNode)
		{
			ReferenceDataObject referenceObject = Deserializers.TryDeserialize<ReferenceDataObject>(referenceObjectNode.OuterXml);

			if (referenceObject == null)
			{
				return;
			}

			ddxTablesInfo.AddReferenceDataObject(referenceGuid, referenceObject);
		}

		#endregion
	}
}
