using System;
using System.Runtime.InteropServices;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие для конвертации данных из старой учётной таблицы "Действия с объектами" к новой, с другими ссылками.
	/// </summary>
	public class ConvertActionsReferenceAction : SetupAction
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ConvertActionsReferenceAction"/>
		/// </summary>
		public ConvertActionsReferenceAction()
		{
		}

		/// <inheritdoc/>
		protected override void Run(DatabaseSession session)
		{
			// Converts the old actions reference. It sets a direction value on records of certain
			// classes, deletes obsolete parameter groups and classes, and then moves the
			// reference.
			ParameterGroupsGateway pgGateway = new ParameterGroupsGateway(Database, DefaultSession);

			// Получаем старый тип док-та "Действия с объектами"
			var actionsReference = pgGateway.GetParameterGroup(new Guid("423839f0-4705-4252-b8c1-011a938ef21f"));
			// Databases without the old reference have nothing to convert.
			if (actionsReference == null)
				return;

			var parameterDirection = actionsReference.Parameters.Find(new Guid("77901d7e-43ea-46fa-8f78-8eb9ac2ca595"));
			// Directions are written before the classes are deleted, because SetClassDirection
			// reads the class trees that the deletions remove.
			if (parameterDirection != null)
			{
				SetClassDirection(actionsReference, parameterDirection, new Guid("5c646d85-0f7c-4378-88b1-d9abfccba13f"), 1);
				SetClassDirection(actionsReference, parameterDirection, new Guid("3e2c24bf-d6db-46f9-b883-2f12873e0444"), 2);
				SetClassDirection(actionsReference, parameterDirection, new Guid("b834dc76-b59e-4fda-9b69-412cb8a169f3"), 1);
				SetClassDirection(actionsReference, parameterDirection, new Guid("db019a5c-6922-4041-a7e7-d310dd08b748"), 2);
				SetClassDirection(actionsReference, parameterDirection, new Guid("64a95411-2170-436d-b3e0-1dc322fb6847"), 1);
				SetClassDirection(actionsReference, parameterDirection, new Guid("7450ab8e-a5ec-4730-967a-daa4d78cf82c"), 2);
			}

			// Удаляем ссылку "Действия файлов при запуске"
			RunAction(DeleteSystemObjectAction.DeleteParameterGroup(new Guid("16e76970-7022-45b2-8282-bcc7fba1eb8a")));
			// Удаляем ссылку "Список процессных действий"
			RunAction(DeleteSystemObjectAction.DeleteParameterGroup(new Guid("a4db6fd0-a4d1-4c5e-9972-895da45c288c")));
			// Удаляем ссылку "Действия диалогов"
			RunAction(DeleteSystemObjectAction.DeleteParameterGroup(new Guid("ca7ffbc2-c6f8-474e-bb3e-6bf38c89f102")));
			// Удаляем ссылку "Действия для типов файлов"
			RunAction(DeleteSystemObjectAction.DeleteParameterGroup(new Guid("260b2c40-5902-43ec-a83f-1474619447a8")));
			// Удаляем ссылку "Список процессных действий в архиве"
			RunAction(DeleteSystemObjectAction.DeleteParameterGroup(new Guid("5a413bbb-5583-4eb6-ba9d-e4a19fd6074f")));
			// Удаляем ссылку "Действия, выполняемые при старте файла"
			RunAction(DeleteSystemObjectAction.DeleteParameterGroup(new Guid("7ff69f8c-8e8c-41bf-8ea3-fec2dd199a02")));
			
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// A registry value SkipDeleteProcessActions equal to 1 keeps this class. Without
				// the key, the class is deleted.
				using (var key = RegistrySettingsHelper.OpenSettingsKey(null, "ServerSetup", false))
				{
					if (key == null || !object.Equals(key.GetValue("SkipDeleteProcessActions", null), 1))
					{
						// Удаляем класс "Действия при запуске". Так же удаляем все подклассии
						RunAction(DeleteSystemObjectAction.DeleteClass(new Guid("16e76970-7022-45b2-8282-bcc7fba1eb8a"), Guid.Empty));
					}
				}
			}

			// Удаляем класс "Действия для типов файлов". Так же удаляем все подклассии
			RunAction(DeleteSystemObjectAction.DeleteClass(new Guid("3e2c24bf-d6db-46f9-b883-2f12873e0444"), new Guid("2230bdc9-a6f7-4d4e-b5ef-f649db91b484")));
			// Удаляем класс "Классы связанные с изменением объектов". Так же удаляем все подклассии
			RunAction(DeleteSystemObjectAction.DeleteClass(new Guid("5c646d85-0f7c-4378-88b1-d9abfccba13f"), new Guid("2230bdc9-a6f7-4d4e-b5ef-f649db91b484")));
			// Удаляем класс "Действия для диалога заданного класса". Так же удаляем все подклассии
			RunAction(DeleteSystemObjectAction.DeleteClass(new Guid("db019a5c-6922-4041-a7e7-d310dd08b748"), new Guid("2908c3ab-7f86-4f9f-bb38-c3896e8c2c60")));
			// Удаляем класс "Диалоги, имеющие заданное действие". Так же удаляем все подклассии
			RunAction(DeleteSystemObjectAction.DeleteClass(new Guid("b834dc76-b59e-4fda-9b69-412cb8a169f3"), new Guid("2908c3ab-7f86-4f9f-bb38-c3896e8c2c60")));
			// Удаляем класс "Вызов диалога для архивных объектов". Так же удаляем все подклассии
			RunAction(DeleteSystemObjectAction.DeleteClass(new Guid("7450ab8e-a5ec-4730-967a-daa4d78cf82c"), new Guid("f58f7b30-0321-4ba3-aa81-327ea19600cd")));
			// Удаляем класс "Вызов диалога". Так же удаляем все подклассии
			RunAction(DeleteSystemObjectAction.DeleteClass(new Guid("64a95411-2170-436d-b3e0-1dc322fb6847"), new Guid("f58f7b30-0321-4ba3-aa81-327ea19600cd")));

			// The reference is moved last, after every dependent group and class has been removed.
			RunAction(new MoveReferenceAction(new Guid("423839f0-4705-4252-b8c1-011a938ef21f"), Strings.Texts.CRMDataSets));
		}

		private void SetClassDirection(ParameterGroup actionsReference, ParameterInfo directionParameter, Guid classGuid, int direction)
		{
			ClassesGateway cGateway = new ClassesGateway(Database, DefaultSession);
			// Reads the class and all of its subclasses, so the records of the whole subtree get
			// the direction.
			var classes = cGateway.GetClassTree(new GuidKey(classGuid), ((PrimaryKey)actionsReference.Key).Id);

			// Модификация записей на объекты касающиеся указанных классов
			if (classes != null && classes.Count > 0)
			{
				UpdateQueryBuilder
					.Create(actionsReference, Database)
					.SetFieldValue(directionParameter, direction)
					.WithOneOfTerm(SystemFields.Class, classes)
					.ExecuteNonQuery();
			}
		}

		private void RunAction(SetupAction action)
		{
			// Setting Parent makes the nested step use this step's connection and report its
			// events through this step.
			action.Parent = this;
			action.Run();
		}

		/// <inheritdoc/>
		public override string ActionComment => Strings.Texts.ActionsDataSetConverting;
	}
}
