/*
 * Declares a parameterless callback type and two enums: the selection modes in ScriptNumbersRange
 * and the UpdateScript list, which names the update scripts in declared order. Neither enum sets
 * explicit values, so each member's integer is its position: ScriptNumbersRange runs 0 to 9, and
 * UpdateScript starts at 0 with CreateSupportsOrderColumn_35. Inserting or reordering members
 * shifts every later integer.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// A callback with no arguments and no result.
	/// </summary>
	public delegate void DelegateActionCallBack();

	/// <summary>
	/// Ten modes, All being 0, that pair a comparison (below, at, above, between, with either bound
	/// included or not) with script numbers.
	/// </summary>
	public enum ScriptNumbersRange
	{
		All,
		Less,
		LessOrEqual,
		Equal,
		GreaterOrEqual,
		Greater,
		InRange,
		InRangeIncludeMin,
		InRangeIncludeMax,
		InRangeIncludeBoth
	}

	/// <summary>
	/// The trailing numbers of the members rise in declared order, from 35 up through 137 and then
	/// 15032 to 15045; several members share a number.
	/// </summary>
	public enum UpdateScript
	{
		CreateSupportsOrderColumn_35,
		CreateListTypeColumn_36,
		CreateParameterListValuesTable_36,
		ReviewParametersTable_37,
		ReviewClassesTable_37,
		ReviewParameterGroupsTable_38,
		UpdateParametersTable_38,
		UpdateDesktopTable_38,
		UpdateChangelistObjectsTable_38,
		UpdateDialogTables_38,
		UpdateParameterGroupsTable_39,
		CreateSignatureTypes_39,
		CreateSignatures_39,
		AddSystemTypeField_40,
		UpdateAccessGroupsSystemTypes_40,
		FillSignatureTypes_40,
		UpdateFKAccessGroupCommandsAccessGroups_41,
		UpdateSignatureTypes_42,
		InsertSignatureTypes_42,
		UpdateFKAccessGroupCommandsAccessGroups_43,
		UpdateParameterGroups_44,
		UpdateSignature_45,
		UpdateCrossLinks_46,
		UpdateCrossLinks_47,
		UpdateCrossLinks_48,
		UpdateSettings_49,
		UpdateSignature_50,
		UpdateParameterGroups_51,
		UpdateChangelistObjects_52,
		ActivateLinks_53,
		ClearSettings_54,
		ClearDialogPagesData_55,
		UpdateParameterGroups_56,
		UpdateChangelistObjects_57,
		UpdateAccess_60,
		UpdateClassesTable_60,
		AddExportAccessCommand_64,
		CreateEventHandlersTable_65,
		UpdateEventHandlersTable_66,
		CreateUserEventsTable_67,
		UpdateEventHandlersTable_68,
		CreateParameterCalculations_69,
		UpdateParameters_69,
		UpdateEventsTable_70,
		UpdateChangelists_72,
		CreateInstalledConfigurations_73,
		UpdateParameterGroups_74,
		UpdateClasses_74,
		UpdateAccessRights_74,
		CreateSchemes_74,
		CreateStages_74,
		CreateSchemeStages_74,
		CreateSchemeStagesGraph_74,
		UpdateParameters_75,
		AddDisplayReferenceAccessCommand_77,
		AddSupportsStagesField_78,
		UpdateSupportsStagesField_78,
		UpdateParameterGroups_80,
		CreateLinkedClasses_82,
		AddClassIndexesTable_83,
		UpdateClassTables_83,
		UpdateClassesTable_86,
		UpdateNomenclatureClasses_86,
		DropClassLinkRules_87,
		UpdateParameterGroups_87,
		AddClassGroupSettingsTable_89,
		ConvertFileLinkSettings_90,
		DeleteParameterGroupXmlTag_90,
		UpdateAccessRightsTable_92,
		UpdateAccessGroups_94,
		AddCatalogs_97,
		AddCatalogFolders_97,
		AddCatalogFolderItems_97,
		UpdateClasses_101,
		UpdateFileTypeAttributes_106,
		DeleteClassParameters_106,
		AddFilterFolders_108,
		AddFilters_108,
		UpdateCatalogFolders_109,
		UpdateSearchFolders_109,
		AddWorkingPages_112,
		AddStartPageUsers_112,
		UpdateWorkingPages_113,
		UpdateCatalogFolders_116,
		UpdateClasses_117,
		UpdateClassesAndDialogs_118,
		AddUniqueIndexFields_119,
		UpdateParametersTable_120,
		UpdateStagesTable_123,
		FixNomenclatureHierarchyErrors_123,
		AddDialogPageUsers_126,
		UpdateDialogPages_126,
		UpdateDialogPages_127,
		UpdateParameterGroupsTable_129,
		UpdateParametersTable_129,
		UpdateParameterGroupsTable_130,
		CreateDropColumnObjectsProc_135,
		AlterGetDateTimeOffset_136,
		AddGetClassStages_137,
		AddGetClassUniqueIndexes_137,
		CreateJournalingTableNameColumn_15032,
		/// <summary>
		/// The order01 and order02 prefixes put these two members, which share the suffix 15033,
		/// into the order they are declared.
		/// </summary>
		order01DropJournalingTableNameColumn_15033,
		order02CreateLogDataTableNameColumn_15033,
		CreateLogDataColumn_15034,
		ConvertUserDescriptionType01_15045,
		ConvertUserDescriptionType02_15045,
		ConvertUserDescriptionType03_15045,
		ConvertUserDescriptionType04_15045,

		/// <summary>
		/// Count is one past the last member, so it equals the number of scripts listed: 108
		/// members precede it, giving Count the value 108.
		/// </summary>
		Count
	}
}
