/*
 * Moves the link between nomenclature and constructor groups from the cross-link table into fields
 * on the tables themselves, then moves each nomenclature class's default-folder setting into that
 * class's attributes XML. The run first adds the new integer columns, then copies data into them
 * per constructor group. It then marks those groups as supporting nomenclature, rewrites the class
 * attributes, clears the group class cache and finally deletes the linked-objects parameter group.
 * The deletion has to come last, because both the cross-link update and the settings query filter
 * on that group's key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerSetup.Actions.Log;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Класс инкапсулирует действие конвертации ссылки от номенклатуры.
	/// </summary>
	public class ConvertNomenclatureLinkAction : SetupAction
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ConvertNomenclatureLinkAction"/>.
		/// </summary>
		public ConvertNomenclatureLinkAction()
		{
		}

		/// <summary>
		/// Выполняет конвертацию ссылки от номенклатуры.
		/// </summary>
		/// <param name="session">Сессия базы данных.</param>
		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			//
			// Проверка существования группы параметров Nomenclature.
			//
			ParameterGroup nomenclature = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Nomenclature, true);
			// Without a nomenclature group there is nothing to convert, so the action ends
			// quietly; a missing linked-objects group, by contrast, stops the action with an
			// exception.
			if (nomenclature == null)
			{
				return;
			}
			ParameterGroup linkedObjects = parameterGroupsGateway.GetParameterGroup(new Guid("DE0FD52A-FDE1-4729-89C8-C812911D2C54"), true);
			if (linkedObjects == null)
			{
				throw new NullReferenceException(nameof(linkedObjects));
			}

			//
			// Добавление полей ReferenceId и ReferenceVersionId в группу номенклатуры.
			//
			var alterQueryBuilder = new AlterFieldQueryBuilder(nomenclature.TableName, SystemFields.ReferenceId, ParameterTypeId.Int, session.Database);
			// With a default of "0", existing nomenclature rows get 0 in the new columns, and rows
			// that no constructor record points to keep that value.
			alterQueryBuilder.DefaultValue = 0.ToString();
            alterQueryBuilder.ExecuteNonQuery(false);

			alterQueryBuilder = new AlterFieldQueryBuilder(nomenclature.TableName, SystemFields.ReferenceVersionId, ParameterTypeId.Int, session.Database);
			alterQueryBuilder.DefaultValue = 0.ToString();
			alterQueryBuilder.ExecuteNonQuery(false);

			//
			// Получение классов группы номенклатуры и идентификаторов групп конструктора.
			//
			ClassesGateway classesGateway = new ClassesGateway(parameterGroupsGateway);
			List<ClassObject> classes = classesGateway.GetReferenceClasses(nomenclature.Key.Id, true, false).Classes;
			// Takes the distinct positive ReferenceId values of the nomenclature classes; these
			// are used as parameter group keys of the constructor groups, both in the loop and in
			// the SupportsNomenclature update.
			List<int> constructorGroupIds = classes.OfType<NomenclatureClassObject>().Where(c => c.ReferenceId > 0).Select(c => c.ReferenceId).Distinct().ToList();

			//
			// Заполнение поля ParentReferenceId в группах конструктора по таблице CrossLinks.
			// Заполнение поля ReferenceId в группе номенклатуры.
			//
			foreach (ParameterGroup constructorGroup in parameterGroupsGateway.GetParameterGroups(constructorGroupIds, false, true, true, false))
			{
				// A group without a table is logged and skipped, so its nomenclature rows keep
				// ReferenceId 0, but its key is still in constructorGroupIds and still gets
				// SupportsNomenclature below.
				if (!TableExistCache.Instance.CheckTableExists(Database, constructorGroup.TableName))
				{
					ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(constructorGroup, nameof(ConvertNomenclatureLinkAction)));
					continue;
				}

				alterQueryBuilder = new AlterFieldQueryBuilder(constructorGroup.TableName, SystemFields.ParentReferenceId, ParameterTypeId.Int, session.Database);
				alterQueryBuilder.DefaultValue = 0.ToString();
				alterQueryBuilder.ExecuteNonQuery(false);

				// Copies SubjectId into ParentReferenceId from the CrossLinks rows whose class
				// group is the linked-objects group and whose subject group is this constructor
				// group.
				var updateQueryBuilder = UpdateQueryBuilder.Create(constructorGroup, Database);
				updateQueryBuilder.FromTable = updateQueryBuilder.Table(SystemTables.CrossLinks, "cl");
				updateQueryBuilder.SetFieldValue(SystemFields.ParentReferenceId, updateQueryBuilder.Field("cl", "SubjectId"));
				updateQueryBuilder.Where.AddTerm("cl", "ClassGroupId", "=", linkedObjects.Key.Id);
				updateQueryBuilder.Where.AddTerm("cl", "SubjectGroupId", "=", constructorGroup.Key.Id);
				updateQueryBuilder.Where.AddTerm("cl", "ClassTypeGuid", "=", string.Empty, SystemFields.Id);
				updateQueryBuilder.ExecuteNonQuery(false);

				// This step reads ParentReferenceId, which the previous update has just filled, so
				// the two must run in this order. A nomenclature row whose Id equals a constructor
				// row's ParentReferenceId gets that row's Id and VersionId.
				updateQueryBuilder = UpdateQueryBuilder.Create(nomenclature, Database);
				updateQueryBuilder.FromTable = updateQueryBuilder.Table(constructorGroup.TableName, "ref");
				updateQueryBuilder.SetFieldValue(SystemFields.ReferenceId, updateQueryBuilder.Field("ref", SystemFields.Id));
				updateQueryBuilder.SetFieldValue(SystemFields.ReferenceVersionId, updateQueryBuilder.Field("ref", SystemFields.VersionId));
				updateQueryBuilder.Where.AddTerm(updateQueryBuilder.Table(nomenclature), SystemFields.Id, "=", "ref", SystemFields.ParentReferenceId);
				updateQueryBuilder.ExecuteNonQuery(false);
			}

			//
			// Установка признака поддержки номенклатуры в группах конструктора.
			//
			string field = Field("SupportsNomenclature");
			UpdateQueryBuilder classesGroupUpdateQueryBuilder = UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database);
			classesGroupUpdateQueryBuilder.SetFieldValue(field, 1);
			classesGroupUpdateQueryBuilder.Where.AddOneOfTerm(ParameterGroups.PK, constructorGroupIds);
			classesGroupUpdateQueryBuilder.ExecuteNonQuery(false);

			//
			// Перенос каталога по умолчанию из настроек групп классов в атрибуты классов.
			//
			Guid newObjectGuid = new Guid("B03E8129-63D1-4410-9ADD-ED6D17C744D0");

			// Reads ClassID (column 0) and Data (column 1) of the settings stored under the
			// linked-objects group with the given settings key; the XML in Data holds the
			// default-folder values.
			SelectQueryBuilder classesGroupSelectQueryBuilder = SelectQueryBuilder.Create(SystemTables.ClassGroupSettings, Database);
			classesGroupSelectQueryBuilder.AddField(Fields.ClassGroupSettings.ClassID);
			classesGroupSelectQueryBuilder.AddField(Fields.ClassGroupSettings.Data);
			classesGroupSelectQueryBuilder.Where.AddTerm(Fields.ClassGroupSettings.GroupID, "=", linkedObjects.Key.Id);
			classesGroupSelectQueryBuilder.Where.AddTerm(Fields.ClassGroupSettings.SettingsID, "=", classesGroupSelectQueryBuilder.Escape(newObjectGuid));

			XmlReaderSettings readerSettings = new XmlReaderSettings
			{
				IgnoreComments = true,
				IgnoreProcessingInstructions = true,
				IgnoreWhitespace = true
			};

			XmlWriterSettings writerSettings = new XmlWriterSettings
			{
				Encoding = System.Text.Encoding.UTF8,
				Indent = true,
				OmitXmlDeclaration = true
			};

			// The dictionary keeps references to the class objects, so the list can be cleared and
			// reused to collect only the classes whose attributes change. ToDictionary throws if
			// two classes share a Key.Id.
			var classesDictionary = classes.ToDictionary(c => c.Key.Id);
			classes.Clear();

			using (var dataReader = classesGroupSelectQueryBuilder.ExecuteReader())
			{
				while (dataReader.Read())
				{
					int classId = dataReader.GetInt32(0);
					// Settings rows whose class is not among the nomenclature classes are ignored.
					if (classesDictionary.TryGetValue(classId, out ClassObject classObject))
					{
						string settings = dataReader.GetString(1);
						if (settings.Length > 0)
						{
							try
							{
								//
								// Извлечение свойств каталога по умолчанию из настроек классов.
								//
								string defaultFolder = null;
								bool createUserSubfolder = false;

								using (StringReader stringReader = new StringReader(settings))
								using (XmlReader xmlReader = XmlReader.Create(stringReader, readerSettings))
								{
									// Only the root element is read; its two attributes are taken
									// only when the root is NomenclatureClassAdditionalSettings.
									// The comparison with bool.TrueString is case-sensitive, so
									// only "True" sets the flag.
									xmlReader.MoveToContent();

									if (xmlReader.Name == "NomenclatureClassAdditionalSettings")
									{
										defaultFolder = xmlReader.GetAttribute("DefaultFolder");
										createUserSubfolder = xmlReader.GetAttribute("CreateUserSubfolder") == bool.TrueString;
									}
								}

								// When neither value is present, continue moves on to the next
								// settings row without touching the class.
								if (string.IsNullOrEmpty(defaultFolder) && !createUserSubfolder)
								{
									continue;
								}

								//
								// Сохранение свойств каталога по умолчанию в атрибутах классов.
								//
								if (string.IsNullOrEmpty(classObject.Attributes) || classObject.Attributes == "<Attributes />")
								{
									// An empty or self-closed attributes value becomes
									// "<Attributes></Attributes>", where IndexOf gives 12 (the
									// length of "<Attributes>"), so the new element goes just
									// before the closing tag.
									classObject.Attributes = string.Format("<Attributes>{0}</Attributes>", string.Empty);
								}

								int insertIndex = classObject.Attributes.IndexOf("</Attributes>");
								if (insertIndex > 0)
								{
									StringBuilder xmlStringBuilder = new StringBuilder();
									// OmitXmlDeclaration stops an XML declaration from being
									// written into the middle of the attributes string.
									using (XmlWriter xmlWriter = XmlWriter.Create(xmlStringBuilder, writerSettings))
									{
										xmlWriter.WriteStartElement("DefaultNewObjectFolder");

										if (createUserSubfolder)
										{
											// For example, with folder "X" and the flag set, the
											// fragment is <DefaultNewObjectFolder
											// CreateUserSubfolder="True">X</DefaultNewObjectFolder>.
											xmlWriter.WriteAttributeString("CreateUserSubfolder", true.ToString());
										}

										if (!string.IsNullOrEmpty(defaultFolder))
										{
											xmlWriter.WriteValue(defaultFolder);
										}

										xmlWriter.WriteEndElement();
									}

									classObject.Attributes = classObject.Attributes.Insert(insertIndex, xmlStringBuilder.ToString());

									//
									// Накопление списка классов для обновления.
									//
									classes.Add(classObject);
								}
							}
							catch (Exception ex)
							{
								// A failure on one class is logged and the loop goes on with the
								// next row, so that class keeps its old attributes and is not
								// added to the update list.
								ActionLogger.Error(ex);
							}
						}
					}
				}
			}

			// Each changed class is written back in its own update, with the whole attributes
			// string escaped as a value.
			foreach (ClassObject classObject in classes)
			{
				UpdateQueryBuilder classesUpdateQueryBuilder = UpdateQueryBuilder.Create(SystemTables.Classes, Database);
				classesUpdateQueryBuilder.SetFieldValue(Classes.Attributes, classesUpdateQueryBuilder.Escape(classObject.Attributes));
				classesUpdateQueryBuilder.Where.AddTerm(Classes.PK, "=", classObject.Key.Id);
				classesUpdateQueryBuilder.ExecuteNonQuery(false);
			}

			// Cleared after the direct table writes, so the cache holds none of the class data
			// that was loaded before the change.
			GroupClassesCache.Clear();

			//
			// Удаление группы параметров LinkedObjects.
			//
			parameterGroupsGateway.DeleteParameterGroup(linkedObjects.Key.Id, true);
		}

		/// <summary>
		/// Возвращает значение, указывающее, видимо ли действие в списке действий.
		/// </summary>
		public override bool Visible { get { return false; } }

		/// <summary>
		/// Возвращает описание этого действия.
		/// </summary>
		public override string ActionComment
		{
			// The description text comes from the server resource strings; Visible returns false,
			// so the action does not appear in the action list.
			get { return ServerResources.Strings.Texts.ConvertNomenclatureLinkAction; }
		}
	}
}
