/*
 * Builds an XML snapshot of the parameter groups and parameters declared in the DDX metadata of a
 * database's installable configuration references, then enriches it with rows read from the
 * ParameterGroups and Parameters tables. The snapshot has a Root with two children: a
 * ParameterGroups element holding one Item per group, and a Parameters element holding one child
 * per group, named by its table name, with an Item per field. The join steps copy matching
 * database columns onto these elements as PG_ or P_ prefixed attributes. The "unbound" methods
 * then pick out items that received no such attributes, meaning the database has no row with their
 * Guid. They can be given a structure that was already built, so the DDX files and the database
 * are not read twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using DdxTablesInfoReader.Commons.Settings;
using DdxTablesInfoReader.Commons.Structure;
using DdxTablesInfoReader.Readers.Files;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseToolkit;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Data
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	public static class Ddx
	{
		#region Constants

		/// <summary>
		/// Tag names for the document root and for each group or parameter entry.
		/// </summary>
		public const string RootTag = "Root";
		public const string ItemTag = "Item";

		/// <summary>
		/// Marks attributes copied from a matching ParameterGroups row.
		/// </summary>
		public const string PgPrefix = "PG_";
		/// <summary>
		/// Marks attributes copied from a matching Parameters row.
		/// </summary>
		public const string PPrefix = "P_";
		/// <summary>
		/// Marks group attributes that come from the DDX element because the group has no database
		/// row, for example Caption becomes NO_PG_Caption.
		/// </summary>
		public const string NoPgPrefix = "NO_PG_";

		private const string _ddxFileMask = "*.ddx";
		#endregion

		#region Methods

		/// <summary>
		/// Получить несвязанные группы параметров из БД 
		/// </summary>
		/// <param name="databaseInfo">Информация о БД</param>
		/// <returns>XDocument: Root->Item(T_ParameterGroups)</returns>
		public static XDocument GetUnboundInitialParameterGroups(DatabaseInfo databaseInfo)
		{
			// Builds the full structure and then filters it, so each call reads the DDX files
			// again and runs both queries again.
			return GetUnboundInitialParameterGroups(GetInitialParameterGroupsStructure(databaseInfo));
		}

		/// <summary>
		/// Получить несвязанные группы параметров из БД 
		/// </summary>
		/// <param name="initialParameterGroupsStructure">Структура,описывающая начальные группы параметров System DDX</param>
		/// <returns>XDocument: Root->Item(T_ParameterGroups)</returns>
		public static XDocument GetUnboundInitialParameterGroups(XDocument initialParameterGroupsStructure)
		{
			XDocument xDocument = new XDocument();
			XElement rootElement = new XElement(RootTag);
			// A group is unbound when none of its attributes starts with PG_, since the join adds
			// those only when a row with the same Guid exists. The kept Items already have a
			// parent, so Add places copies in the new root and leaves the source document
			// unchanged.
			initialParameterGroupsStructure.Root.Element(SystemTables.ParameterGroups).Elements(ItemTag)
				.Where(x => !x.Attributes().Where(y => y.Name.LocalName.StartsWith(PgPrefix)).Any())
				.ForEach(x =>
				{
					rootElement.Add(x);
				});
			xDocument.Add(rootElement);
			return xDocument;
		}

		/// <summary>
		/// Получить несвязанные параметры из БД 
		/// </summary>
		/// <param name="databaseInfo">Информация о БД</param>
		/// <returns>XDocument: Root->Item(T_Parameters)</returns>
		public static XDocument GetUnboundInitialParameters(DatabaseInfo databaseInfo)
		{
			return GetUnboundInitialParameters(GetInitialParameterGroupsStructure(databaseInfo));
		}

		/// <summary>
		/// Получить несвязанные параметры из БД 
		/// </summary>
		/// <param name="fullStructure">Структура,описывающая начальные группы параметров System DDX</param>
		/// <returns>XDocument: Root->Item(T_Parameters)</returns>
		public static XDocument GetUnboundInitialParameters(XDocument fullStructure)
		{
			XDocument xDocument = new XDocument();

			XElement rootElement = new XElement(RootTag);

			// Walks every per-group element under Parameters and then its Items. A parameter is
			// unbound when it has no P_ attributes.
			fullStructure.Root.Element(SystemTables.Parameters).Elements()
				.SelectMany(y => y.Elements(ItemTag), (y, x) => new { y, x })
				.Where(a => !a.x.Attributes().Where(z => z.Name.LocalName.StartsWith(PPrefix)).Any())
				.Select(a => a.x)
				.ForEach(x =>
				{
					// A fresh element receives the parameter's own attributes and then its group's
					// attributes, so each result row is self-contained.
					XElement parameterElement = new XElement(ItemTag);
					x.Attributes().ForEach(y =>
					{
						parameterElement.Add(y);
					});

					// If the parent group joined a database row, its PG_ attributes are copied as
					// they are and the flag records that.
					bool has = false;
					x.Parent.Attributes()
						.Where(y => y.Name.LocalName.StartsWith(PgPrefix))
						.ForEach(y =>
						{
							has = true;
							parameterElement.Add(y);
						});

					// If the group has no database row, its DDX attributes (Guid and Caption) are
					// copied under the NO_PG_ prefix instead.
					if (!has)
					{
						x.Parent.Attributes().ForEach(y =>
						{
							parameterElement.Add(new XAttribute(NoPgPrefix + y.Name.LocalName, y.Value));
						});
						// The per-group element carries no table-name attribute, so the table name
						// is taken from the element's own name.
						parameterElement.Add(new XAttribute(NoPgPrefix + ParameterGroups.TableName.EnumToString(), x.Parent.Name));
					}

					rootElement.Add(parameterElement);
				});

			xDocument.Add(rootElement);
			return xDocument;
		}

		/// <summary>
		/// Получить структуру, описывающую начальные группы параметров System DDX
		/// </summary>
		/// <returns> XDocument</returns>
		public static XDocument GetInitialParameterGroupsStructure(DatabaseInfo databaseInfo )
		{
			XDocument xDocument = new XDocument();
			XElement rootElement = new XElement(RootTag);

			XElement parameterGroupsElement = new XElement(SystemTables.ParameterGroups.EnumToString());
			XElement parametersElement = new XElement(SystemTables.Parameters.EnumToString());

			// Загружаем информацию о начальных группах параметров
			DdxTablesInfo ddxTablesInfo = new DdxTablesInfo();
			// The reader is set up for recursive structure reading. Its Process method is then fed
			// explicit streams for each reference file.
			DdxReferencesStructureReader ddxReferencesStructureReader = new DdxReferencesStructureReader(new DdxTablesInfoReaderSettings
			{
				DdxFolders = new List<string> { InstallationEnvironment.ConfigurationFilePath },
				DdxFilesMask = new List<string> { _ddxFileMask },
				ReadStructure = true,
				RecursiveLoad = true
			});

			// Для каждой ссылки (а точнее DDX метаданных связанной с данной ссылкой. Пришлось мудрить Т_Т...)
			foreach (var configurationReference in InstallationEnvironment.GetInstallableReferences(databaseInfo, true))
			{
				// Ищем DDX файлы 
				foreach (ServerSetup.Configuration.Configuration _ in configurationReference)
				{
					// The file is looked up next to the configuration file, using the reference's
					// FileName.
					string ddxFilePath = System.IO.Path.Combine(Path.GetDirectoryName(InstallationEnvironment.ConfigurationFilePath), configurationReference.FileName);
					FileInfo ddxFileInfo = new FileInfo(ddxFilePath);
					// An existing file is read and the loop continues. A missing file falls
					// through to the DdxException below, which names the file.
					if (ddxFileInfo.Exists)
					{
						// Поток для DDX файла
						Stream stream = new FileStream(ddxFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, false);
						// Поток для пакета
						Package package = null;

						// A packaged (zipped) DDX file holds its metadata in the part Content.ddx.
						// The plain file stream is disposed and replaced by that part's stream,
						// and the package is closed after reading.
						if (stream.IsPackageStream())
						{
							// Если DDX метаданные в сжатом пакете, то переоткрываем поток уже для нужного файла
							stream.Dispose();
							package = Package.Open(ddxFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
							var packedFile = PackUriHelper.CreatePartUri(new Uri("Content.ddx", UriKind.Relative));
							stream = package.GetPart(packedFile).GetStream();
						}

						//Вычитываем данные из ./ddx, если его нашли
						ddxReferencesStructureReader.Process(ddxTablesInfo, stream);

						package?.Close();
						stream.Dispose();
						continue;
					}

					// Не нашли файл метаданных...прям печально
					throw new DdxException(String.Format(Resources.ExceptionNoFile, ddxFileInfo.Name));
				}
			}

			// Each group from the DDX produces two elements: a flat Item under ParameterGroups,
			// and a per-group element under Parameters that holds its fields.
			ddxTablesInfo.ParameterGroups.ForEach(x =>
			{
				parameterGroupsElement.Add(new XElement(ItemTag,
					new XAttribute(ParameterGroups.Guid.EnumToString(), x.Guid),
					new XAttribute(ParameterGroups.TableName.EnumToString(), x.TableName),
					new XAttribute(ParameterGroups.Caption.EnumToString(), x.Caption)
				));

				XElement parameterGroupElement = new XElement(x.TableName, 
					new XAttribute(ParameterGroups.Guid.EnumToString(), x.Guid),
					new XAttribute(ParameterGroups.Caption.EnumToString(), x.Caption));

				// Fields without a Guid are skipped, so they never appear as parameters and cannot
				// be joined by Guid.
				x.Fields.Where(y => y.Guid != null)
					.ForEach(y =>
				{
					parameterGroupElement.Add(new XElement(ItemTag,
						new XAttribute(Parameters.Guid.EnumToString(), y.Guid),
						new XAttribute(Parameters.FieldName.EnumToString(), y.FieldName),
						new XAttribute(Parameters.Caption.EnumToString(), y.Caption)
					));
				});

				parametersElement.Add(parameterGroupElement);
			});

			rootElement.Add(parameterGroupsElement);
			rootElement.Add(parametersElement);

			xDocument.Add(rootElement);

			// The joins run after the elements are attached and add attributes in place, so the
			// returned document already contains the database data.
			JoinParameterGroupsFromParameterGroupsTable(databaseInfo, rootElement);
			JoinParametersFromParametersTable(databaseInfo, parametersElement);

			return xDocument;
		}

		/// <summary>
		/// Объединить группы параметров с данными из базы.
		/// </summary>
		/// <param name="databaseInfo">Информация о БД.</param>
		/// <param name="rootElement">Элемент XML в котором есть необходимые элементы.</param>
		private static void JoinParameterGroupsFromParameterGroupsTable(DatabaseInfo databaseInfo, XElement rootElement)
		{
			// Keys are lower-cased column names and values are canonical names. This lets
			// AddAttributesFromRecordToElement map a record's column name back to the attribute
			// name whatever its case.
			Dictionary<string, string> columns = new Dictionary<string, string>
			{
				{ParameterGroups.DefaultParameterID.EnumToString().ToLower(), ParameterGroups.DefaultParameterID.EnumToString()},
				{ParameterGroups.Guid.EnumToString().ToLower(), ParameterGroups.Guid.EnumToString()},
				{ParameterGroups.TableName.EnumToString().ToLower(), ParameterGroups.TableName.EnumToString()},
				{ParameterGroups.Caption.EnumToString().ToLower(), ParameterGroups.Caption.EnumToString()},
				{ParameterGroups.Comment.EnumToString().ToLower(), ParameterGroups.Comment.EnumToString() }
			};

			var q = Database.Select.SelectQueryBuilder.Create(SystemTables.ParameterGroups, databaseInfo.Database)
				.AddFields(columns.Values.ToArray());
			
			// The rows are read once and joined against both the flat group Items and the
			// per-group elements under Parameters.
			var records = DatabaseDiagnosticsHelper.GetSelectQueryResultData(q, false);

			// GroupJoin plus DefaultIfEmpty plus the non-null filter acts as an inner join on
			// Guid, so elements without a row get nothing. Guid.Parse throws on a malformed Guid
			// on either side. If two rows share a Guid, the second would add attribute names that
			// are already present, which XElement.Add rejects with an exception.
			rootElement.Element(SystemTables.ParameterGroups).Elements(ItemTag)
				.GroupJoin(records, a => Guid.Parse(a.Attribute(ParameterGroups.Guid).Value), b => Guid.Parse(b.GetValue(ParameterGroups.Guid).ToString()),
				(a, rt) => new { a, rt })
				.SelectMany(a => a.rt.DefaultIfEmpty(), (a, r) => new { a, r })
				.Where(a => a.r != null)
				.Select(a => new { a.a.a, a.r })
				.ForEach(x =>
				{
					AddAttributesFromRecordToElement(PgPrefix, x.a, x.r, columns);
				});

			// Группы параметров внутри элемента параметров
			rootElement.Element(SystemTables.Parameters).Elements()
				.GroupJoin(records, a => Guid.Parse(a.Attribute(ParameterGroups.Guid).Value), b => Guid.Parse(b.GetValue(ParameterGroups.Guid).ToString()),
				(a, rt) => new { a, rt })
				.SelectMany(a => a.rt.DefaultIfEmpty(), (a, r) => new { a, r })
				.Where(a => a.r != null)
				.Select(a => new { a.a.a, a.r })
				.ForEach(x =>
				{
					// Giving the per-group elements the same PG_ attributes is what lets
					// GetUnboundInitialParameters copy the group's database data onto each
					// parameter.
					AddAttributesFromRecordToElement(PgPrefix, x.a, x.r, columns);
				});
		}

		/// <summary>
		/// Объединить параметры с данными из базы.
		/// </summary>
		/// <param name="databaseInfo">Информация о БД.</param>
		/// <param name="parametersElement">>Элемент XML в котором есть необходимые элементы.</param>
		private static void JoinParametersFromParametersTable(DatabaseInfo databaseInfo, XElement parametersElement)
		{
			Dictionary<string, string> columns = new Dictionary<string, string>
			{
				{Parameters.GroupID.EnumToString().ToLower(), Parameters.GroupID.EnumToString()},
				{Parameters.Guid.EnumToString().ToLower(), Parameters.Guid.EnumToString()},
				{Parameters.Comment.EnumToString().ToLower(), Parameters.Comment.EnumToString()},
				{Parameters.FieldName.EnumToString().ToLower(), Parameters.FieldName.EnumToString()},
				{Parameters.Caption.EnumToString().ToLower(), Parameters.Caption.EnumToString()}
			};

			var q = Database.Select.SelectQueryBuilder.Create(SystemTables.Parameters, databaseInfo.Database)
				.AddFields(columns.Values.ToArray());
			
			var records = DatabaseDiagnosticsHelper.GetSelectQueryResultData(q, false);

			// Group and Item pairs are flattened before the join. The nested anonymous types mean
			// a.a.a.a unwraps back to the parameter Item element.
			parametersElement.Elements()
				.SelectMany(x => x.Elements(ItemTag), (x,a) => new {x,a})
				.GroupJoin(records, a => Guid.Parse(a.a.Attribute(Parameters.Guid).Value), b => Guid.Parse(b.GetValue(Parameters.Guid).ToString()),
				(a, rt) => new { a, rt })
				.SelectMany(a => a.rt.DefaultIfEmpty(), (a, r) => new { a, r })
				.Where(a => a.r != null)
				.Select(a => new { a.a.a.a, a.r })
				.ForEach(x =>
				{
					AddAttributesFromRecordToElement(PPrefix, x.a, x.r, columns);
				});
		}

		/// <summary>
		/// Добавить аттрибуты элементу
		/// </summary>
		/// <param name="attributesMapping">Словарь, где имя столбца данных записи, а также атрибут Xml элемента</param>
		/// <param name="record">Запись данных</param>
		/// <param name="element">Элемент Xml</param>
		private static void AddAttributesFromRecordToElement(string prefix, XElement element, IQueryResultRecord record, Dictionary<string, string> attributesMapping)
		{
			// Every field of the record becomes an attribute. For example, a column returned as
			// "GUID" is lower-cased to "guid" and mapped to "Guid", giving PG_Guid for a group. A
			// column name that is missing from the mapping throws KeyNotFoundException.
			for (int i = 0; i < record.FieldCount; i++)
			{
				element.Add(new XAttribute(prefix + attributesMapping[record.GetName(i).ToLower()],record[record.GetName(i)]));
			}
		}
		#endregion
	}
}
