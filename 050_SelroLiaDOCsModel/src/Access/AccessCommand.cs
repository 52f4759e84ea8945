using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Access
{
    /// <summary>
    /// Представляет право доступа к команде.
    /// </summary>
    public class AccessCommand
    {
		#region Конструкторы

		/// <summary>
		/// The constructor does not validate commandId, so ids outside the listed cases are
		/// accepted and only show up as empty names.
		/// </summary>
		internal AccessCommand(AccessCommandId commandId, AccessType type)
        {
            this.CommandId = commandId;
            this.Type = type;
        }

		#endregion

		#region Свойства

		/// <summary>
		/// CommandId is the only identity of the permission; Id, Equals and GetHashCode all derive
		/// from it.
		/// </summary>
		internal AccessCommandId CommandId { get; }

		/// <summary>
		/// Идентификатор.
		/// </summary>
		public int Id => (int)this.CommandId;

		/// <summary>
		/// Имя.
		/// </summary>
		public string Name
        {
            get
            {
				// Names are not unique: ObjectRead and AttributeRead share one text, as do the
				// delete, change-access and "2" view and catalog variants, so Name cannot serve as
				// a key.
				switch (this.CommandId)
				{
                    case AccessCommandId.ObjectRead:
                    case AccessCommandId.AttributeRead: return Texts.AccessCommandObjectRead;
                    case AccessCommandId.ObjectDelete:
                    case AccessCommandId.ReferenceDelete: return Texts.AccessCommandDelete;
                    case AccessCommandId.ObjectEdit: return Texts.AccessCommandObjectEdit;
                    case AccessCommandId.ObjectCreateChildren: return Texts.AccessCommandObjectCreateChildren;
                    case AccessCommandId.ObjectPrint: return Texts.AccessCommandObjectPrint;
                    case AccessCommandId.ObjectChangeAccess:
                    case AccessCommandId.ReferenceChangeAccess: return Texts.AccessCommandChangeAccess;
                    case AccessCommandId.ObjectCopy: return Texts.AccessCommandObjectCopy;
                    case AccessCommandId.ObjectClearHistory: return Texts.AccessCommandObjectClearHistory;
                    case AccessCommandId.ObjectReadHistory: return Texts.AccessCommandObjectReadHistory;
                    case AccessCommandId.ReferenceChangeStructure: return Texts.AccessCommandReferenceChangeStructure;
                    case AccessCommandId.ReferenceChangeExtendedParameters: return Texts.AccessCommandReferenceChangeExtendedParameters;
                    case AccessCommandId.SystemCreateReference: return Texts.AccessCommandSystemCreateReference;
                    case AccessCommandId.EditCommonWorkingPages: return Texts.AccessCommandEditCommonWorkingPages;
                    case AccessCommandId.EditPersonalWorkingPages: return Texts.AccessCommandEditPersonalWorkingPages;
                    case AccessCommandId.EditCommonSearchConditions: return Texts.AccessCommandEditCommonSearchConditions;
                    case AccessCommandId.EditPersonalSearchConditions: return Texts.AccessEditPersonalSearchConditions;
                    case AccessCommandId.EditCommonFilters: return Texts.AccessEditCommonFilters;
                    case AccessCommandId.EditPersonalFilters: return Texts.AccessEditPersonalFilters;
                    case AccessCommandId.EditCommonViews: return Texts.AccessEditCommonViews;
                    case AccessCommandId.EditPersonalViews: return Texts.AccessEditPersonalViews;
                    case AccessCommandId.EditCommonCatalogs: return Texts.AccessEditCommonCatalogs;
                    case AccessCommandId.EditPersonalCatalogs: return Texts.AccessEditPersonalCatalogs;
                    case AccessCommandId.EditSystemConfigurations: return Texts.AccessEditSystemConfigurations;
                    case AccessCommandId.EditCommonViews2: return Texts.AccessEditCommonViews;
                    case AccessCommandId.EditPersonalViews2: return Texts.AccessEditPersonalViews;
                    case AccessCommandId.EditCommonCatalogs2: return Texts.AccessEditCommonCatalogs;
                    case AccessCommandId.EditPersonalCatalogs2: return Texts.AccessEditPersonalCatalogs;
					case AccessCommandId.ReferenceExport: return Texts.AccessCommandReferenceExport;
                    case AccessCommandId.ReferenceTablePaste: return Texts.AccessCommandReferenceTablePaste;
                    case AccessCommandId.ReferenceDisplay: return Texts.AccessCommandReferenceDisplay;
                    case AccessCommandId.LinkAdd: return Texts.AccessCommandLinkAdd;
                    case AccessCommandId.LinkRemove: return Texts.AccessCommandLinkRemove;
                    case AccessCommandId.ChangeStage: return Texts.AccessCommandChangeStage;
                    case AccessCommandId.AssignSignature: return Texts.AccessAssignSignature;
                    case AccessCommandId.SaveSignature: return Texts.SaveSignatureAccess;
                    case AccessCommandId.ShowInReferenceCatalog: return Texts.AccessShowInReferenceCatalog;
                    case AccessCommandId.EditMailAccounts: return Texts.AccessEditMailAccounts;
                    case AccessCommandId.ChangeClass: return Texts.AccessChangeClass;
                    case AccessCommandId.EditCommonEventHandlers: return Texts.AccessEditCommonEventHandlers;
                    case AccessCommandId.EditPersonalEventHandlers: return Texts.AccessEditPersonalEventHandlers;
                    case AccessCommandId.DevelopmentCommonPrototypeLinearBusinessProcesses: return Texts.AccessDevelopmentCommonPrototypeLinearBusinessProcesses;
                    case AccessCommandId.ObjectMoving: return Texts.AccessObjectMoving;
                    case AccessCommandId.CreateDuplicate: return Texts.AccessCreateDuplicate;
                    case AccessCommandId.UnlockReferenceObject: return Texts.AccessUnlockReferenceObject;
                    case AccessCommandId.ManageServerTasks: return Texts.AccessCommandManageServerTasks;
                    case AccessCommandId.ObjectChangeOwner: return Texts.AccessObjectChangeOwner;
                    case AccessCommandId.SecurityAdministrator: return Texts.SystemSecurityAdministrator;
                    case AccessCommandId.EditRemarks: return Texts.EditingRemarks;
                    case AccessCommandId.ChangeMasterServer: return Texts.ObjectChangeMasterServer;
                    case AccessCommandId.ObjectVersionDelete: return Texts.ObjectVersionDelete;
                    case AccessCommandId.ChangeWindowSettings: return Texts.ReferenceChangeWindowSettings;
                    case AccessCommandId.ChangeOrderIndex: return Texts.ObjectChangeOrderIndex;
                    case AccessCommandId.CreateHierarchyLink: return Texts.ObjectCreateHierarchyLink;
                    case AccessCommandId.DeleteHierarchyLink: return Texts.ObjectDeleteHierarchyLink;
                    case AccessCommandId.ChangeInstancesAccess: return Texts.ObjectChangeInstancesAccess;
                    // Any command id not listed here, including values added to the enum later,
                    // falls through to an empty name.
                    default: return GetUnknownName();
                }
            }
		}

		public AccessType Type { get; }

		#endregion

		#region Методы

		private string GetUnknownName()
		{
			return String.Empty;
		}

		#endregion

		#region Переопределенные методы
		/// <summary>
		/// Equality compares only CommandId and ignores Type, so two permissions on the same
		/// command with different access types are equal and collapse to one entry in hash-based
		/// sets or dictionary keys.
		/// </summary>
		public override bool Equals(object obj)
		{
			AccessCommand command = obj as AccessCommand;
			// The "is null" pattern does not call the overloaded == operator, so this check cannot
			// recurse back into Equals.
			if (command is null)
				return false;
			return command.CommandId == this.CommandId;
		}
		/// <summary>
		/// The hash is the numeric command id, which keeps it consistent with Equals because Id is
		/// derived from CommandId alone.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Id;
		}

		/// <summary>
		/// The static object.Equals returns true when both sides are null, false when only one is
		/// null, and otherwise calls the instance Equals, so this operator never throws on null
		/// operands.
		/// </summary>
		public static bool operator == (AccessCommand command1, AccessCommand command2)
		{
			return Equals(command1, command2);
		}

		public static bool operator != (AccessCommand command1, AccessCommand command2)
		{
			return !(command1 == command2);
		}

		/// <summary>
		/// An unknown command produces an empty string here, never null.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

		#endregion
	}
}
