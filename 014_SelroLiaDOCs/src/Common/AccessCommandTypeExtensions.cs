/*
 * Lists the access commands that belong to each AccessCommandType. The Reference, Object, System
 * and Link lists hold the same commands that AccessCommandIdExtensions.GetAccessType sorts into
 * its groups of the same names, only in a different order. A command added to one method must also
 * be added to the other, or GetAccessType will throw for it or the two will disagree.
 */
namespace SelroLia.DOCs.Common
{
	public static class AccessCommandTypeExtensions
	{
		/// <summary>
		/// Builds a fresh array on every call for the four concrete types, so a caller can sort or
		/// change the result without affecting anyone else.
		/// </summary>
		public static AccessCommandId[] GetCommands(this AccessCommandType type)
		{
			switch (type)
			{
				case AccessCommandType.Object:
					return new[]
					{
						AccessCommandId.ObjectRead,
						AccessCommandId.ObjectDelete,
						AccessCommandId.ObjectEdit,
						AccessCommandId.ObjectCreateChildren,
						AccessCommandId.ObjectCopy,
						AccessCommandId.ObjectPrint,
						AccessCommandId.ObjectChangeAccess,
						AccessCommandId.ObjectClearHistory,
						AccessCommandId.ObjectReadHistory,
						AccessCommandId.ObjectChangeStage,
						AccessCommandId.ObjectChangeSignature,
						AccessCommandId.ObjectEditSaveSignature,
						AccessCommandId.ObjectChangeClass,
						AccessCommandId.ObjectMoving,
						AccessCommandId.ObjectCreateDuplicate,
						AccessCommandId.ObjectUnlockReferenceObject,
						AccessCommandId.ObjectChangeOwner,
						AccessCommandId.ObjectEditingRemarks,
						AccessCommandId.ObjectVersionDelete,
						AccessCommandId.ObjectChangeOrderIndex,
						AccessCommandId.ObjectCreateHierarchyLink,
						AccessCommandId.ObjectDeleteHierarchyLink,
						AccessCommandId.ObjectChangeInstances,
						AccessCommandId.FileConverter,
						AccessCommandId.Replication,
						AccessCommandId.ServerAdministration,
						AccessCommandId.DeleteObjectPhysically,
						AccessCommandId.Restore,
						AccessCommandId.EditObjectHistory
					};
				// Holds thirteen reference-level commands; the last four are the view and catalog
				// commands that TryGetSystemViewsOrCatalogsCommand maps to system commands.
				case AccessCommandType.Reference:
					return new[]
					{
						AccessCommandId.ReferenceChangeStructure,
						AccessCommandId.ReferenceChangeExtendedParameters,
						AccessCommandId.ReferenceDelete,
						AccessCommandId.ReferenceChangeAccess,
						AccessCommandId.ReferenceExport,
						AccessCommandId.ReferenceTablePaste,
						AccessCommandId.ReferenceVisible,
						AccessCommandId.ReferenceShowInCatalog,
						AccessCommandId.ReferenceChangeWindowSettings,
						AccessCommandId.ReferenceEditCommonViews,
						AccessCommandId.ReferenceEditPersonalViews,
						AccessCommandId.ReferenceEditCommonCatalogs,
						AccessCommandId.ReferenceEditPersonalCatalogs,
					};
				// Holds nineteen commands, including ObjectChangeMasterServer, which GetAccessType
				// also classifies as System.
				case AccessCommandType.System:
					return new[]
					{
						AccessCommandId.SystemCreateReference,
						AccessCommandId.SystemEditCommonWorkingPages,
						AccessCommandId.SystemEditPersonalWorkingPages,
						AccessCommandId.SystemEditCommonSearchConditions,
						AccessCommandId.SystemEditPersonalSearchConditions,
						AccessCommandId.SystemEditCommonFilters,
						AccessCommandId.SystemEditPersonalFilters,
						AccessCommandId.SystemEditCommonViews,
						AccessCommandId.SystemEditPersonalViews,
						AccessCommandId.SystemEditCommonCatalogs,
						AccessCommandId.SystemEditPersonalCatalogs,
						AccessCommandId.SystemEditConfigurations,
						AccessCommandId.SystemEditEmailAccounts,
						AccessCommandId.SystemEditCommonEventHandlers,
						AccessCommandId.SystemEditPersonalEventHandlers,
						AccessCommandId.SystemDevelopmentCommonPrototypeLinearBusinessProcesses,
						AccessCommandId.SystemManageServerTasks,
						AccessCommandId.SystemSecurityAdministrator,
						AccessCommandId.ObjectChangeMasterServer
					};
				case AccessCommandType.Link:
					return new[]
					{
						AccessCommandId.LinkRead,
						AccessCommandId.LinkAdd,
						AccessCommandId.LinkRemove
					};
				// All has no list of its own and shares the path of unknown values. Both get the
				// shared empty array, not the union of the four lists, so a caller wanting every
				// command must join the four results itself.
				case AccessCommandType.All:
				default:
					return System.Array.Empty<AccessCommandId>();
			}
		}
	}
}
