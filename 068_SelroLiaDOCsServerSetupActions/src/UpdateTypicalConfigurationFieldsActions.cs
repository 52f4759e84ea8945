/*
 * Converts typical configuration settings records whose data field is still empty into a single
 * XML value. Run finds the settings parameter group and its parameters by guid, and returns
 * without changes if the group or any parameter is missing. It then reads the separate legacy
 * columns for each record. GetEditableStructureGuid and FillCategories parse the two XML columns
 * into a StructureConfigurationSettingsData, which is serialized and collected by record guid.
 * After the reader is closed, one UPDATE per record writes the XML and the default configurator
 * guid. The nested classes fix the XML shape of the stored value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие обновления значений полей типовой конфигурации.
	/// </summary>
	public class UpdateTypicalConfigurationFieldsActions : SetupAction
	{
		/// <summary>
		/// These are guids of parameters inside the settings group; _data is the field that
		/// receives the XML and _configuratorGuid is the field that receives the configurator guid.
		/// </summary>
		private static readonly Guid _data = new Guid("9e9b155a-c225-43a9-9aa8-370e039266ba");
		private static readonly Guid _configuratorGuid = new Guid("02815c68-3ca7-43ce-b165-6fe8293d47eb");
		private static readonly Guid _applyProduct = new Guid("83b4dae3-06f3-446e-9f29-ab4f0f7db5dd");
		private static readonly Guid _applyContext = new Guid("cde93b1d-6b67-4de5-8a79-7d60960b7c4f");
		private static readonly Guid _applyDate = new Guid("7d3172af-2e37-4c16-a132-17814e3fb5ec");
		private static readonly Guid _applyStructureTypes = new Guid("434c7e3d-0e9e-4ceb-8020-606bda55b696");
		private static readonly Guid _applySelectRevisionsTerms = new Guid("edcb3965-694c-4681-be9c-9cc2f28a3155");
		private static readonly Guid _applyCategories = new Guid("5b1d0c66-8b12-486a-8984-9023569db786");
		private static readonly Guid _product = new Guid("307565c2-0a08-4dfe-8663-dc5282e248a6");
		private static readonly Guid _designContext = new Guid("f286e4b8-2dc8-4d87-b158-d2df235ba55e");
		private static readonly Guid _date = new Guid("0a01ab45-7359-4349-b220-064e218bdeae");
		private static readonly Guid _structureTypes = new Guid("b733cd59-1cad-43fb-ad85-715e22008479");
		private static readonly Guid _categories = new Guid("d6a65232-c25e-4df0-98b5-651e05f9f7a7");
		private static readonly Guid _selectRevisionNamingRules = new Guid("5e49374e-a754-434f-b3dd-901ff83f89f4");
		private static readonly Guid _selectRevisionsObject = new Guid("33cadb90-c345-490f-ad57-2e8e079de9e3");
		/// <summary>
		/// This guid is written both into the XML and into the configurator field of every
		/// converted record.
		/// </summary>
		private static readonly Guid _defaultConfigurationGuid = new Guid("7db3493a89cf4783bb2f2234a7c27102");

		/// <summary>
		/// Создает новый экземпляр класса обновления значений полей типовой конфигурации.
		/// </summary>
		public UpdateTypicalConfigurationFieldsActions()
		{ }

		/// <summary>
		/// Выполнение обновления значений полей типовой конфигурации.
		/// </summary>
		/// <param name="session">Сессия.</param>
		protected override void Run(DatabaseSession session)
		{
			var pgGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			ParameterGroup pg = pgGateway.GetParameterGroup(SystemParameterGroups.TypicalConfigurationSettings);
			if (pg == null)
				return;

			ParameterInfo pDataGuid = pg.Parameters.Find(_data);
			ParameterInfo pConfigGuid = pg.Parameters.Find(_configuratorGuid);
			// Without the two target fields there is nowhere to write, so nothing is done.
			if (pDataGuid == null || pConfigGuid == null)
				return;

			ParameterInfo pApplyProduct = pg.Parameters.Find(_applyProduct);
			ParameterInfo pApplyContext = pg.Parameters.Find(_applyContext);
			ParameterInfo pApplyDate = pg.Parameters.Find(_applyDate);
			ParameterInfo pApplyStructureTypes = pg.Parameters.Find(_applyStructureTypes);
			ParameterInfo pApplySelectRevisionsTerms = pg.Parameters.Find(_applySelectRevisionsTerms);
			ParameterInfo pApplyCategories = pg.Parameters.Find(_applyCategories);
			ParameterInfo pProduct = pg.Parameters.Find(_product);
			ParameterInfo pDesignContext = pg.Parameters.Find(_designContext);
			ParameterInfo pDate = pg.Parameters.Find(_date);
			ParameterInfo pStructureTypes = pg.Parameters.Find(_structureTypes);
			ParameterInfo pCategories = pg.Parameters.Find(_categories);
			ParameterInfo pSelectRevisionNamingRules = pg.Parameters.Find(_selectRevisionNamingRules);
			ParameterInfo pSelectRevisionsObject = pg.Parameters.Find(_selectRevisionsObject);

			// All thirteen source parameters must exist; if any one is missing, the action ends
			// without changes.
			if (Enumerable.Any(new[] { pApplyProduct, pApplyContext, pApplyDate, pApplyStructureTypes, pApplySelectRevisionsTerms, pApplyCategories,
				pProduct, pDesignContext, pDate, pStructureTypes, pCategories, pSelectRevisionNamingRules, pSelectRevisionsObject }, p => p == null))
				return;

			// The reader ordinals below depend on this field order: 0 data, 1 record guid, 2 to 7
			// the apply flags, 8 product, 9 context, 10 date, 11 structure types XML and 12
			// categories XML. Adding or moving a field shifts them.
			var query = SelectQueryBuilder.Create(pg, Database)
				.AddField(pDataGuid)
				.AddField(SystemFields.Guid)
				.AddField(pApplyProduct)
				.AddField(pApplyContext)
				.AddField(pApplyDate)
				.AddField(pApplyStructureTypes)
				.AddField(pApplySelectRevisionsTerms)
				.AddField(pApplyCategories)
				.AddField(pProduct)
				.AddField(pDesignContext)
				.AddField(pDate)
				.AddField(pStructureTypes)
				.AddField(pCategories);

			// Entries are keyed by record guid; Dictionary.Add throws if two rows carry the same
			// guid.
			var values = new Dictionary<Guid, string>();

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					// Only rows with an empty data field are converted, so records that already
					// hold XML are left alone on a rerun.
					if (!reader.GetString(0).IsNotNullOrEmpty())
					{
						//Пока ключ не определен, сериализуем в строку и обновим строковое поле
						var data = new StructureConfigurationSettingsData
						{
							TypicalConfiguration = reader.GetGuid(1),
							ApplyProductFilter = reader.GetBoolean(2),
							ApplyDesignContext = reader.GetBoolean(3),
							ApplyDate = reader.GetBoolean(4),
							ApplyStructureTypes = reader.GetBoolean(5),
							ApplyTerms = reader.GetBoolean(6),
							ApplyCategoriesFilter = reader.GetBoolean(7),
							Product = reader.GetGuid(8),
							DesignContext = reader.GetGuid(9),
							StatusesDate = reader.GetString(10)
						};

						// Only one structure type guid is kept; an empty result leaves Value at
						// its default.
						var guid = GetEditableStructureGuid(reader.GetString(11));
						if (guid != Guid.Empty)
							data.ActiveStructureTypes.Value = guid;

						data.ConfiguratorGuid = _defaultConfigurationGuid;
						FillCategories(data, reader.GetString(12));

						string xml = XmlHelper.SerializeWithoutNamespace(data);
						values.Add(data.TypicalConfiguration, xml);
					}
				}
			}

			// Updates start only after the reader is disposed; each one matches the record by its
			// guid and writes escaped values.
			foreach (var pair in values)
			{
				var updateQuery = UpdateQueryBuilder.Create(pg.TableName, Database);
				updateQuery.SetFieldValue(pDataGuid, updateQuery.Escape(pair.Value))
					.SetFieldValue(pConfigGuid, updateQuery.Escape(_defaultConfigurationGuid))
					.WithTerm(SystemFields.Guid, OperationType.Equal, updateQuery.Escape(pair.Key))
					.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Copies category settings from XML into settingsData. Null or empty input keeps the
		/// constructor defaults, which are both show flags true and no categories. The root
		/// element's ShowEmptyCategories and ShowAllCategories attributes override the flags only
		/// when they parse as booleans. Example: a root with ShowAllCategories="false", one child
		/// with Guid G1 and one child without a Guid gives ShowAllCategories false,
		/// ShowEmptyCategories true and the list [G1].
		/// </summary>
		private void FillCategories(StructureConfigurationSettingsData settingsData, string xmlString)
		{
			if (xmlString.IsNullOrEmpty())
				return;

			var xmlDoc = new XmlDocument();
			// With no resolver set, external resources referenced by the XML are not loaded.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xmlString);
			var categories = xmlDoc.DocumentElement;

			bool show;
			if (Boolean.TryParse(categories.GetAttribute(nameof(settingsData.ShowEmptyCategories)), out show))
				settingsData.ShowEmptyCategories = show;

			bool showAll;
			if (Boolean.TryParse(categories.GetAttribute(nameof(settingsData.ShowAllCategories)), out showAll))
				settingsData.ShowAllCategories = showAll;

			foreach (var categoryNode in categories.ChildNodes)
			{
				Guid categoryGuid;
				// Children whose Guid attribute is missing or is not a valid guid are skipped.
				if (Guid.TryParse(((XmlNode)categoryNode).Attributes.GetNamedItem("Guid")?.Value, out categoryGuid))
				{
					settingsData.ProductCategories.Add(categoryGuid);
				}
			}
		}

		/// <summary>
		/// Returns the Guid attribute of the first child that counts as editable and has a valid
		/// guid. It returns Guid.Empty for empty input or when no child matches. Example: a child
		/// with Editable="false" and Guid A, followed by a child with no Editable attribute and
		/// Guid B, returns B.
		/// </summary>
		private static Guid GetEditableStructureGuid(string xmlString)
		{
			if (xmlString.IsNullOrEmpty())
				return Guid.Empty;
			
			var xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xmlString);
			var sts = xmlDoc.DocumentElement;

			foreach (var structureType in sts.ChildNodes)
			{
				bool editable;
				// A missing or unparsable Editable attribute counts as editable; only an explicit
				// false skips the child.
				if (!Boolean.TryParse(((XmlNode)structureType).Attributes.GetNamedItem("Editable")?.Value, out editable) || editable)
				{
					Guid guid;
					if (Guid.TryParse(((XmlNode)structureType).Attributes.GetNamedItem("Guid")?.Value, out guid))
						return guid;
				}
			}

			return Guid.Empty;
		}

		/// <summary>
		/// Класс, содержащий данные и способы сериализации типовой структуры.
		/// </summary>
		public class StructureConfigurationSettingsData
		{
			/// <summary>
			/// Создает новый экземпляр класса, содержащего данные и способы сериализации типовой структуры.
			/// </summary>
			public StructureConfigurationSettingsData()
			{
				// ActiveStructureTypes is never null after construction, so Run can set its Value
				// directly.
				ActiveStructureTypes = new ActiveStructureTypes();
				ShowEmptyCategories = true;
				ShowAllCategories = true;
				ProductCategories = new List<Guid>();
			}

			/// <summary>
			/// Глобальный уникальный идентификатор типовой структуры.
			/// </summary>
			[XmlElement]
			public Guid TypicalConfiguration { get; set; }

			/// <summary>
			/// Глобальный уникальный идентификатор конфигуратора, к которому относится типовая структура.
			/// </summary>
			[XmlElement]
			public Guid ConfiguratorGuid { get; set; }

			/// <summary>
			/// Применять фильтрацию по изделию.
			/// </summary>
			[XmlElement]
			public Boolean ApplyProductFilter { get; set; }

			/// <summary>
			/// Применять фильтрацию по контексту.
			/// </summary>
			[XmlElement]
			public Boolean ApplyDesignContext { get; set; }

			/// <summary>
			/// Применять фильтрацию по дате.
			/// </summary>
			[XmlElement]
			public Boolean ApplyDate { get; set; }

			/// <summary>
			/// Применять фильтрацию по спискам состояния.
			/// </summary>
			[XmlElement]
			public Boolean ApplyStructureTypes { get; set; }

			/// <summary>
			/// Применять правила выбора редакций.
			/// </summary>
			[XmlElement]
			public Boolean ApplyTerms { get; set; }

			/// <summary>
			/// Применять фильтр по категориям.
			/// </summary>
			[XmlElement]
			public Boolean ApplyCategoriesFilter { get; set; }

			/// <summary>
			/// Глобальный уникальный идентификатор текущего изделия.
			/// </summary>
			[XmlElement]
			public Guid Product { get; set; }

			/// <summary>
			/// Глобальный уникальный идентификатор контекста проектирования.
			/// </summary>
			[XmlElement]
			public Guid DesignContext { get; set; }

			/// <summary>
			/// Дата, к которой применяется фильтрация по спискам состояния.
			/// </summary>
			[XmlElement]
			public String StatusesDate { get; set; }

			/// <summary>
			/// Глобальный уникальный идентификатор текущей спецификации (списка состояния).
			/// </summary>
			[XmlElement("ActiveStructureTypeGuid")]
			public ActiveStructureTypes ActiveStructureTypes { get; set; }

			/// <summary>
			/// Отображать пустые категории.
			/// </summary>
			[XmlElement]
			public Boolean ShowEmptyCategories { set; get; }

			/// <summary>
			/// Отображать все категории.
			/// </summary>
			[XmlElement]
			public Boolean ShowAllCategories { set; get; }

			/// <summary>
			/// Глобальные уникальные идентификаторы категорий текущего изделия.
			/// </summary>
			[XmlElement]
			public List<Guid> ProductCategories { set; get; }
		}

		/// <summary>
		/// Wraps one guid so that the serializer writes it as the plain text of the
		/// ActiveStructureTypeGuid element. Only writing is supported.
		/// </summary>
		public class ActiveStructureTypes : IXmlSerializable
		{
			public Guid Value { get; set; }

			public XmlSchema GetSchema()
			{
				return null;
			}

			public void ReadXml(XmlReader reader)
			{
				// Reading is not supported, so XML containing this element cannot be deserialized
				// through this type.
				throw new NotSupportedException();
			}

			public void WriteXml(XmlWriter writer)
			{
				// Guid.ToString with no format gives the hyphenated 32-digit form.
				writer.WriteValue(Value.ToString());
			}
		}
	}
}
