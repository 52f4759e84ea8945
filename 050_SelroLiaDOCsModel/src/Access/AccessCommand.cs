/*
 * Models one command-level access right as an immutable pair of a command identifier and an access
 * type; only code in the same assembly can create one. Identity rests on the identifier alone: Id
 * casts it to int, and equality and hashing compare only that value, ignoring the access type.
 * Name maps each identifier to a localized resource text, with several identifiers sharing one
 * text, and an unmapped identifier yields an empty string. ToString returns that name, so the
 * displayed text and equality can disagree.
 */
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
		/// Internal, so callers outside the assembly get instances from elsewhere. Neither argument
		/// is checked, so an identifier with no case below is accepted and later gets an empty
		/// name.
		/// </summary>
		internal AccessCommand(AccessCommandId commandId, AccessType type)
        {
            this.CommandId = commandId;
            this.Type = type;
        }

		#endregion

		#region Свойства

		/// <summary>
		/// Enum value behind Id, Name, equality and the hash code; both properties are get-only, so
		/// an instance never changes after construction.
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
				// Names are not unique. ObjectRead and AttributeRead both return the read text,
				// and ObjectDelete and ReferenceDelete share one delete text, so Name must not be
				// used as a key in place of Id.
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
                    case AccessCommandId.SystemEditCommonWorkingPages: return Texts.AccessCommandEditCommonWorkingPages;
                    case AccessCommandId.SystemEditPersonalWorkingPages: return Texts.AccessCommandEditPersonalWorkingPages;
                    case AccessCommandId.SystemEditCommonSearchConditions: return Texts.AccessCommandEditCommonSearchConditions;
                    case AccessCommandId.SystemEditPersonalSearchConditions: return Texts.AccessEditPersonalSearchConditions;
                    case AccessCommandId.SystemEditCommonFilters: return Texts.AccessEditCommonFilters;
                    case AccessCommandId.SystemEditPersonalFilters: return Texts.AccessEditPersonalFilters;
                    case AccessCommandId.SystemEditCommonViews: return Texts.AccessEditCommonViews;
                    case AccessCommandId.SystemEditPersonalViews: return Texts.AccessEditPersonalViews;
                    case AccessCommandId.SystemEditCommonCatalogs: return Texts.AccessEditCommonCatalogs;
                    case AccessCommandId.SystemEditPersonalCatalogs: return Texts.AccessEditPersonalCatalogs;
                    case AccessCommandId.SystemEditConfigurations: return Texts.AccessEditSystemConfigurations;
                    // The reference-level view and catalog commands reuse the system-level texts.
                    // For example, SystemEditCommonViews and ReferenceEditCommonViews display the
                    // same string while remaining unequal commands.
                    case AccessCommandId.ReferenceEditCommonViews: return Texts.AccessEditCommonViews;
                    case AccessCommandId.ReferenceEditPersonalViews: return Texts.AccessEditPersonalViews;
                    case AccessCommandId.ReferenceEditCommonCatalogs: return Texts.AccessEditCommonCatalogs;
                    case AccessCommandId.ReferenceEditPersonalCatalogs: return Texts.AccessEditPersonalCatalogs;
					case AccessCommandId.ReferenceExport: return Texts.AccessCommandReferenceExport;
                    case AccessCommandId.ReferenceTablePaste: return Texts.AccessCommandReferenceTablePaste;
                    case AccessCommandId.ReferenceVisible: return Texts.AccessCommandReferenceDisplay;
                    case AccessCommandId.LinkAdd: return Texts.AccessCommandLinkAdd;
                    case AccessCommandId.LinkRemove: return Texts.AccessCommandLinkRemove;
                    case AccessCommandId.ObjectChangeStage: return Texts.AccessCommandChangeStage;
                    case AccessCommandId.ObjectChangeSignature: return Texts.AccessAssignSignature;
                    case AccessCommandId.ObjectEditSaveSignature: return Texts.SaveSignatureAccess;
                    case AccessCommandId.ReferenceShowInCatalog: return Texts.AccessShowInReferenceCatalog;
                    case AccessCommandId.SystemEditEmailAccounts: return Texts.AccessEditMailAccounts;
                    case AccessCommandId.ObjectChangeClass: return Texts.AccessChangeClass;
                    case AccessCommandId.SystemEditCommonEventHandlers: return Texts.AccessEditCommonEventHandlers;
                    case AccessCommandId.SystemEditPersonalEventHandlers: return Texts.AccessEditPersonalEventHandlers;
                    case AccessCommandId.SystemDevelopmentCommonPrototypeLinearBusinessProcesses: return Texts.AccessDevelopmentCommonPrototypeLinearBusinessProcesses;
                    case AccessCommandId.ObjectMoving: return Texts.AccessObjectMoving;
                    case AccessCommandId.ObjectCreateDuplicate: return Texts.AccessCreateDuplicate;
                    case AccessCommandId.ObjectUnlockReferenceObject: return Texts.AccessUnlockReferenceObject;
                    case AccessCommandId.SystemManageServerTasks: return Texts.AccessCommandManageServerTasks;
                    case AccessCommandId.ObjectChangeOwner: return Texts.AccessObjectChangeOwner;
                    case AccessCommandId.SystemSecurityAdministrator: return Texts.SystemSecurityAdministrator;
                    case AccessCommandId.ObjectEditingRemarks: return Texts.EditingRemarks;
                    case AccessCommandId.ObjectChangeMasterServer: return Texts.ObjectChangeMasterServer;
                    case AccessCommandId.ObjectVersionDelete: return Texts.ObjectVersionDelete;
                    case AccessCommandId.ReferenceChangeWindowSettings: return Texts.ReferenceChangeWindowSettings;
                    case AccessCommandId.ObjectChangeOrderIndex: return Texts.ObjectChangeOrderIndex;
                    case AccessCommandId.ObjectCreateHierarchyLink: return Texts.ObjectCreateHierarchyLink;
                    case AccessCommandId.ObjectDeleteHierarchyLink: return Texts.ObjectDeleteHierarchyLink;
                    case AccessCommandId.ObjectChangeInstances: return Texts.ObjectChangeInstancesAccess;
                    // An identifier added to the enum without a case here does not throw. It falls
                    // through to an empty name.
                    default: return GetUnknownName();
                }
            }
		}

		/// <summary>
		/// Access type given at construction; it plays no part in Equals, GetHashCode or the
		/// operators.
		/// </summary>
		public AccessType Type { get; }

		#endregion

		#region Методы

		/// <summary>
		/// Single point that decides the text for identifiers the switch does not map; it currently
		/// gives an empty string.
		/// </summary>
		private string GetUnknownName()
		{
			return String.Empty;
		}

		#endregion

		#region Переопределенные методы
		public override bool Equals(object obj)
		{
			// A null argument or an object of another type makes the cast yield null, so the
			// result is false rather than an exception.
			AccessCommand command = obj as AccessCommand;
			if (command is null)
				return false;
			// Only identifiers are compared. Two commands with the same ObjectEdit identifier but
			// different access types are therefore equal.
			return command.CommandId == this.CommandId;
		}
		public override int GetHashCode()
		{
			// Uses the same value that Equals compares, so equal commands always hash alike.
			// Commands that differ only by access type land in the same hash bucket and count as
			// one key.
			return this.Id;
		}

		public static bool operator == (AccessCommand command1, AccessCommand command2)
		{
			// Resolves to the static object.Equals. It returns true when both references are the
			// same or both are null, and false when only one is null. Otherwise it calls the
			// overridden Equals, so comparing with null never throws.
			return Equals(command1, command2);
		}

		public static bool operator != (AccessCommand command1, AccessCommand command2)
		{
			// Defined as the negation of == so the two operators cannot disagree.
			return !(command1 == command2);
		}

		public override string ToString()
		{
			// May return an empty string for an unmapped identifier, so an empty display text does
			// not mean the command is missing.
			return this.Name;
		}

		#endregion
	}
}
