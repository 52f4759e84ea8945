using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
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
    /// Класс ридер файла справочника, содержащего структуру справочников.
    /// </summary>
    public abstract class DdxBaseReferencesStructureReader : BaseStreamReader
    {
		#region Конструкторы

		/// <summary>
		/// Конструктор класса с указанием настроек предварительной обработки.
		/// </summary>
		/// <param name="settings">Настройки предварительной обработки.</param>
		public DdxBaseReferencesStructureReader(DdxTablesInfoReaderSettings settings) : base(settings)
		{}

		#endregion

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

			XmlNodeList referenceNodes = xDoc.SelectNodes("//SelroLiaDOCsDataExchangeFile/References/Reference");

			if (referenceNodes.Count == 0)
			{
				return;
			}

			XmlNode schemaVersionNode = xDoc.SelectSingleNode("//SelroLiaDOCsDataExchangeFile/SchemaVersion");
			Int32 schemaVersion = Convert.ToInt32(schemaVersionNode?.InnerText ?? "13000");

			foreach (XmlNode referenceNode in referenceNodes)
			{
				ProcessReferenceNode(ddxTablesInfo, schemaVersion, referenceNode);
			}
		}

		/// <summary>
		/// Обработка инормации о наборе справочников.
		/// </summary>
		/// <param name="ddxTablesInfo">Предварительно обработанные данные ddx-файлов.</param>
		/// <param name="schemaVersion">Версия схемы редактора ddx-файлов.</param>
		/// <param name="referenceNode">Информация о наборе справочников.</param>
		private void ProcessReferenceNode(DdxTablesInfo ddxTablesInfo, Int32 schemaVersion, XmlNode referenceNode)
		{
			XmlNode parameterGroupNodes = referenceNode.SelectSingleNode(".//Structure/ParameterGroups");

			if (parameterGroupNodes != null)
			{
				ParameterGroupCollection parameterGroups = Deserializers.TryDeserialize<ParameterGroupCollection>(parameterGroupNodes.OuterXml);

				if (parameterGroups != null)
				{
					if (parameterGroups.Any())
					{
						foreach (ParameterGroup parameterGroup in parameterGroups)
						{
							SimpleParameterGroup simpleParameterGroup = SimpleParameterGroupsFactory.Build(parameterGroup, schemaVersion);
							ddxTablesInfo.AddParameterGroup(simpleParameterGroup);
						}
					}
				}
			}
		}

		#endregion
	}
}
