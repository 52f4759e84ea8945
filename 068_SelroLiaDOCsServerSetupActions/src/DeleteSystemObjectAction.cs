/*
 * Forces removal of one system object, whose kind and identifiers come from the ForceDeleteInfo
 * given at construction. Run switches on ObjectType and takes one of two routes. Some kinds are
 * passed to a nested setup action, which has Parent set to this action and is run at once. The
 * other kinds are deleted directly through a gateway built from Database and DefaultSession. The
 * public properties read straight from the info, so each branch uses only the identifiers that
 * matter for its kind. The action is hidden.
 */
#region Usings

using System;

using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Configuration;
using Strings = SelroLia.DOCs.ServerResources.Strings;

#endregion

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие для принудительного удаления объекта из системы
	/// </summary>
	public class DeleteSystemObjectAction : SetupAction
	{
		#region Поля

		/// <summary>
		/// Set once by the constructor and read by every branch through the properties, so one
		/// instance always deletes the same object.
		/// </summary>
		private readonly ForceDeleteInfo _deleteInfo;

		#endregion

		#region Открытые конструкторы

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="deleteInfo">Информация о принудительно удаляемом объекте</param>
		public DeleteSystemObjectAction(ForceDeleteInfo deleteInfo)
		{
			_deleteInfo = deleteInfo;
		}

		#endregion

		#region Открытые статические методы

		/// <summary>
		/// The class is identified by classGuid. A non-empty newClassGuid makes DeleteClass move
		/// the class's objects into that class before it deletes anything.
		/// </summary>
		public static DeleteSystemObjectAction DeleteClass(Guid classGuid, Guid? newClassGuid)
		{
			return new DeleteSystemObjectAction(new ForceDeleteInfo()
			{
				ObjectType = DeleteObjectType.Class,
				Guid = classGuid,
				NewClassGuid = newClassGuid,
			});
		}

		/// <summary>
		/// Only GroupGuid is filled in, which is all DeleteParameterGroup reads; Guid keeps its
		/// default value.
		/// </summary>
		public static DeleteSystemObjectAction DeleteParameterGroup(Guid groupGuid)
		{
			return new DeleteSystemObjectAction(new ForceDeleteInfo()
			{
				ObjectType = DeleteObjectType.ParameterGroup,
				GroupGuid = groupGuid,
			});
		}

		#endregion

		#region Закрытые методы

		/// <summary>
		/// The session argument is not used; each branch works through Database and DefaultSession.
		/// Undefined throws ArgumentException, and a kind with no case throws
		/// ArgumentOutOfRangeException, so an unhandled kind fails instead of quietly doing
		/// nothing.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			switch (ObjectType)
			{
				case DeleteObjectType.Undefined:
					throw new ArgumentException(Strings.Texts.DeleteUndefinedObjectTypeException, nameof(ObjectType));

				case DeleteObjectType.Parameter:
					DeleteParameter();
					break;

				case DeleteObjectType.DialogGroup:
					DeleteDialogGroup();
					break;

				case DeleteObjectType.DialogPage:
					DeleteDialogPage();
					break;

				case DeleteObjectType.Dialog:
					DeleteDialog();
					break;

				case DeleteObjectType.Class:
					DeleteClass();
					break;

				case DeleteObjectType.ReferenceObject:
					DeleteReferenceObject();
					break;

				case DeleteObjectType.EventHandler:
					DeleteEventHandler();
					break;

				case DeleteObjectType.ClassGroupSettings:
					DeleteClassGroupSettings();
					break;

				case DeleteObjectType.SchemeStages:
					DeleteSchemeStages();
					break;

				case DeleteObjectType.ChildClassObject:
					DeleteChildClassObject();
					break;

				case DeleteObjectType.Event:
					DeleteEvent();
					break;

				case DeleteObjectType.ParameterGroup:
					DeleteParameterGroup();
					break;

				case DeleteObjectType.View:
					DeleteView();
					break;

				case DeleteObjectType.Catalog:
					DeleteCatalog();
					break;

				case DeleteObjectType.CatalogFolder:
					// CatalogFolder and CatalogFolderRecursive use the same nested action and
					// differ only in the recursive flag.
					DeleteCatalogFolder(false);
					break;

				case DeleteObjectType.CatalogFolderRecursive:
					DeleteCatalogFolder(true);
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(ObjectType), ObjectType, Strings.Texts.DeleteUnknownObjectTypeException);
			}
		}

		private void DeleteEvent()
		{
			// EventIdentifier is a string here; if it does not parse as a Guid, the method returns
			// without deleting anything and without raising an error.
			if (!Guid.TryParse(EventIdentifier, out var eventGuid))
				return;
			// The nested action is linked to this one through Parent and run at once, before
			// control returns to Run.
			var action = new DeleteEventAction(eventGuid, GroupGuid) {Parent = this};
			action.Run();
		}

		private void DeleteClassGroupSettings()
		{
			// The object's Guid, GroupGuid and SettingsGuid are passed in that order.
			var action = new DeleteClassGroupSettingsAction(Guid, GroupGuid, SettingsGuid) {Parent = this};
			action.Run();
		}

		private void DeleteParameterGroup()
		{
			var action = new DeleteParameterGroupAction(GroupGuid) {Parent = this};
			action.Run();
		}

		private void DeleteParameter()
		{
			// GroupGuid names the group and Guid names the parameter to remove from it.
			var action = new DeleteParametersFromGroupAction(GroupGuid, Guid) {Parent = this};
			action.Run();
		}

		private void DeleteDialogGroup()
		{
			var dialogsGateway = new DialogsGateway(Database, DefaultSession);
			// An id of 0 or less is treated as "not found", so a missing group is skipped without
			// an error.
			int groupId = dialogsGateway.GetDialogGroupId(Guid);
			if (groupId > 0)
			{
				dialogsGateway.DeleteDialogGroup(groupId);
			}
		}

		private void DeleteDialogPage()
		{
			var dialogsGateway = new DialogsGateway(Database, DefaultSession);
			int pageId = dialogsGateway.GetDialogPageId(Guid);
			if (pageId > 0)
			{
				// When GroupGuid is set, the page is only unlinked from that group and the page
				// itself is kept. When GroupGuid is empty, the page is deleted outright.
				if (GroupGuid != System.Guid.Empty)
				{
					int groupId = dialogsGateway.GetDialogGroupId(GroupGuid);
					dialogsGateway.RemovePageFromGroup(groupId, pageId);
				}
				else
				{
					dialogsGateway.DeleteDialogPage(pageId);
				}
			}
		}

		private void DeleteDialog()
		{
			var dialogsGateway = new DialogsGateway(Database, DefaultSession);
			// The dialog is deleted by its Guid directly, with no id lookup first.
			dialogsGateway.DeleteDialog(Guid);
		}

		private void DeleteClass()
		{
			var classesGateway = new ClassesGateway(Database, DefaultSession);

			GuidKey classKey = new GuidKey(Guid);

			// Objects are moved only when NewClassGuid has a non-empty value. If the move reports
			// failure, the method returns and the class is left untouched.
			if (NewClassGuid != null && NewClassGuid != System.Guid.Empty)
			{
				bool changed = classesGateway.ChangeObjectsClass(Guid, (System.Guid)NewClassGuid);
				if (!changed) // Не смогли изменить класс объектов в этом классе
				{
					return;
				}
			}

			// The rest runs only when CheckObjectExistence returns false. Objects are deleted
			// first, and the class record is removed only if DeleteObjects reports success.
			if (!classesGateway.CheckObjectExistence(classKey))
			{
				bool deleted = classesGateway.DeleteObjects(Guid);
				if (deleted) // Удалили все объекты из этого класса
				{
					classesGateway.DeleteClassObject(classKey);
				}
			}
		}

		private void DeleteChildClassObject()
		{
			var classesGateway = new ClassesGateway(Database, DefaultSession);
			classesGateway.DeleteChildClassObject(ClassObjectGuid, ChildClassObjectGuid);
		}

		private void DeleteReferenceObject()
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);

			// If no parameter group matches GroupGuid, the method returns, because the reference
			// gateway needs a loaded group.
			var parameterGroup = parameterGroupsGateway.GetParameterGroup(GroupGuid, true, true, true, true);
			if (parameterGroup is null)
				return;

			var referenceGateway = new ReferenceGateway(parameterGroupsGateway, parameterGroup);
			// The record id is looked up inside that group; an id of 0 or less means no record is
			// deleted.
			int objectId = referenceGateway.GetObjectIdByGuid(Guid);

			if (objectId > 0)
			{
				referenceGateway.DeleteRecord(objectId, false, false);
			}
		}

		private void DeleteEventHandler()
		{
			// EventIdentifier is passed on as a string, unlike DeleteEvent, which parses it first.
			var action = new DeleteEventHandlerAction(GroupGuid, EventIdentifier, Guid, EntryPoint) {Parent = this};
			action.Run();
		}

		private void DeleteSchemeStages()
		{
			var schemeStageGateway = new SchemeStageGateway(Database, DefaultSession);
			// The scheme is found by Guid, and its id is then used for the deletion.
			int schemeId = schemeStageGateway.GetSchemeId(Guid);
			schemeStageGateway.DeleteScheme(schemeId);
		}

		private void DeleteView()
		{
			var action = new DeleteViewAction(Guid) {Parent = this};
			action.Run();
		}

		private void DeleteCatalog()
		{
			var action = new DeleteCatalogAction(Guid) {Parent = this};
			action.Run();
		}

		private void DeleteCatalogFolder(bool recursive)
		{
			var action = new DeleteCatalogFolderAction(Guid, recursive) {Parent = this};
			action.Run();
		}

		#endregion

		#region Открытые свойства

		/// <summary>
		/// Имя библиотеки, в которой содержится обработчик события.
		/// </summary>
		public string EntryPoint => _deleteInfo.EntryPoint;

		/// <summary>
		/// Идентификатор события обработчика события
		/// </summary>
		public string EventIdentifier => _deleteInfo.EventIdentifier;

		/// <summary>
		/// Уникальный идентификатор группы в библиотеке или класса объектов, где находится объект
		/// </summary>
		public Guid GroupGuid => _deleteInfo.GroupGuid;

		/// <summary>
		/// Уникальный идентификатор объекта
		/// </summary>
		public Guid Guid => _deleteInfo.Guid;

		/// <summary>
		/// Уникальный идентификатор класса, в который перемещаются все объекты класса объектов,
		/// который будет удален 
		/// </summary>
		public Guid? NewClassGuid => _deleteInfo.NewClassGuid;

		/// <summary>
		/// Тип объекта, который будет удален из системы
		/// </summary>
		public DeleteObjectType ObjectType => _deleteInfo.ObjectType;

		/// <summary>
		/// Уникальный идентификатор класса объектов или группы параметров, для которой
		/// будет удалены настройки отображения 
		/// </summary>
		public Guid SettingsGuid => _deleteInfo.SettingsGuid;

		/// <summary>
		/// Уникальный идентификатор объекта класса, для которого будет удалена связь с дочерним объектом
		/// </summary>
		public Guid ClassObjectGuid => _deleteInfo.ClassObjectGuid;

		/// <summary>
		/// Уникальный идентификатор дочернего объекта класса, который будет удален из связи
		/// </summary>
		public Guid ChildClassObjectGuid => _deleteInfo.ChildClassObjectGuid;

		/// <inheritdoc/>
		public override bool Visible
		{
			// Hidden, so the action does not appear in the visible list of setup steps.
			get { return false; }
		}

		/// <inheritdoc />
		public override string ActionComment => Strings.Texts.DeleteSystemObjectAction;

		#endregion
	}
}
