/*
 * Classifies access command identifiers. GetAccessType sorts each command into one of four access
 * kinds (reference, object, system or link), and turns object commands into linked-object access
 * when a link id is given. The other two methods single out four reference-level commands and map
 * them to their system-level counterparts. No state is shared; every method is a pure switch over
 * the enum.
 */
using System;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common
{
	public static class AccessCommandIdExtensions
	{
		/// <summary>
		/// True only for the four reference-level commands that edit common or personal views and
		/// catalogs, which are exactly the inputs TryGetSystemViewsOrCatalogsCommand remaps. Every
		/// other command gives false, the System* counterparts included.
		/// </summary>
		public static bool IsViewsOrCatalogsReferenceCommand(this AccessCommandId commandId)
		{
			switch (commandId)
			{
				// Команды доступа к справочнику интерфейсов
				case AccessCommandId.ReferenceEditCommonViews:
				case AccessCommandId.ReferenceEditPersonalViews:
				case AccessCommandId.ReferenceEditCommonCatalogs:
				case AccessCommandId.ReferenceEditPersonalCatalogs:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Maps each of those four commands to the System* command for the same kind of item, so
		/// common views go to common views and so on. Any other input is copied to the out value
		/// unchanged, and the method then returns false. For example, ObjectRead gives false with
		/// ObjectRead in the out value.
		/// </summary>
		public static bool TryGetSystemViewsOrCatalogsCommand(this AccessCommandId commandId, out AccessCommandId systemCommandId)
		{
			switch (commandId)
			{
				case AccessCommandId.ReferenceEditCommonViews:
					systemCommandId = AccessCommandId.SystemEditCommonViews;
					break;
				case AccessCommandId.ReferenceEditPersonalViews:
					systemCommandId = AccessCommandId.SystemEditPersonalViews;
					break;
				case AccessCommandId.ReferenceEditCommonCatalogs:
					systemCommandId = AccessCommandId.SystemEditCommonCatalogs;
					break;
				case AccessCommandId.ReferenceEditPersonalCatalogs:
					systemCommandId = AccessCommandId.SystemEditPersonalCatalogs;
					break;
				default:
					systemCommandId = commandId;
					break;
			}

			return systemCommandId != commandId;
		}

		/// <summary>
		/// The result is the access kind whose rights a command belongs to, and
		/// AccessTypeIdHelper.GetTableName turns it into a table name. A command missing from every
		/// case throws NotSupportedException carrying EnumToString of the command. A new
		/// AccessCommandId therefore needs a case here as well as a place in
		/// AccessCommandTypeExtensions.GetCommands.
		/// </summary>
		public static AccessTypeID GetAccessType(this AccessCommandId commandId, int linkId = 0)
		{
			AccessTypeID accessTypeID;

			switch (commandId)
			{
				// Команды доступа к справочнику.
				case AccessCommandId.ReferenceChangeStructure:
				case AccessCommandId.ReferenceChangeAccess:
				case AccessCommandId.ReferenceDelete:
				case AccessCommandId.ReferenceExport:
				case AccessCommandId.ReferenceTablePaste:
				case AccessCommandId.ReferenceVisible:
				case AccessCommandId.ReferenceShowInCatalog:
				case AccessCommandId.ReferenceChangeExtendedParameters:
				case AccessCommandId.ReferenceChangeWindowSettings:

				case AccessCommandId.ReferenceEditCommonViews:
				case AccessCommandId.ReferenceEditPersonalViews:
				case AccessCommandId.ReferenceEditCommonCatalogs:
				case AccessCommandId.ReferenceEditPersonalCatalogs:
					accessTypeID = AccessTypeID.Reference;
					break;


				// Команды доступа к объектам справочника.
				case AccessCommandId.ObjectRead:
				case AccessCommandId.ObjectEdit:
				case AccessCommandId.ObjectCreateChildren:
				case AccessCommandId.ObjectPrint:
				case AccessCommandId.ObjectChangeAccess:
				case AccessCommandId.ObjectCopy:
				case AccessCommandId.ObjectClearHistory:
				case AccessCommandId.ObjectReadHistory:
				case AccessCommandId.ObjectDelete:
				case AccessCommandId.ObjectChangeStage:
				case AccessCommandId.ObjectChangeSignature:
				case AccessCommandId.ObjectEditSaveSignature:
				case AccessCommandId.ObjectChangeClass:
				case AccessCommandId.ObjectMoving:
				case AccessCommandId.ObjectCreateDuplicate:
				case AccessCommandId.ObjectUnlockReferenceObject:
				case AccessCommandId.ObjectChangeOwner:
				case AccessCommandId.ObjectEditingRemarks:
				case AccessCommandId.ObjectVersionDelete:
				case AccessCommandId.ObjectChangeOrderIndex:
				case AccessCommandId.ObjectCreateHierarchyLink:
				case AccessCommandId.ObjectDeleteHierarchyLink:
				case AccessCommandId.ObjectChangeInstances:
				case AccessCommandId.FileConverter:
				case AccessCommandId.Replication:
				case AccessCommandId.ServerAdministration:
				case AccessCommandId.DeleteObjectPhysically:
				case AccessCommandId.Restore:
				case AccessCommandId.EditObjectHistory:
					accessTypeID = AccessTypeID.Object;
					break;


				// Права на действия с объектом неизвестного справочника.
				case AccessCommandId.SystemCreateReference:
				case AccessCommandId.SystemEditCommonWorkingPages:
				case AccessCommandId.SystemEditPersonalWorkingPages:
				case AccessCommandId.SystemEditCommonSearchConditions:
				case AccessCommandId.SystemEditPersonalSearchConditions:
				case AccessCommandId.SystemEditCommonFilters:
				case AccessCommandId.SystemEditPersonalFilters:
				case AccessCommandId.SystemEditCommonViews:
				case AccessCommandId.SystemEditPersonalViews:
				case AccessCommandId.SystemEditCommonCatalogs:
				case AccessCommandId.SystemEditPersonalCatalogs:
				case AccessCommandId.SystemEditConfigurations:
				case AccessCommandId.SystemEditEmailAccounts:
				case AccessCommandId.SystemEditCommonEventHandlers:
				case AccessCommandId.SystemEditPersonalEventHandlers:
				case AccessCommandId.SystemDevelopmentCommonPrototypeLinearBusinessProcesses:
				case AccessCommandId.SystemManageServerTasks:
				case AccessCommandId.SystemSecurityAdministrator:
				// ObjectChangeMasterServer is grouped with the system commands despite its prefix,
				// which matches its place in the System list of GetCommands.
				case AccessCommandId.ObjectChangeMasterServer:
					accessTypeID = AccessTypeID.System;
					break;

				// Команды доступа к связям.
				case AccessCommandId.LinkRead:
				case AccessCommandId.LinkAdd:
				case AccessCommandId.LinkRemove:
					accessTypeID = AccessTypeID.Link;
					break;

				default:
					throw new NotSupportedException(commandId.EnumToString());
			}

			// Only object commands change here. ObjectEdit with linkId 5 gives LinkedObjects,
			// while ObjectEdit with 0 or a negative id gives Object. ReferenceDelete with 5 stays
			// Reference.
			return linkId > 0 && accessTypeID == AccessTypeID.Object ? AccessTypeID.LinkedObjects : accessTypeID;
		}
	}
}
