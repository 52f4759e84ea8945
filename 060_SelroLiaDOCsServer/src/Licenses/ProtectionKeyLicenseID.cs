/*
 * Numeric license identifiers stored as ushort, the type GetLicenseCount takes to name the license
 * it counts; many product names come in a variant ending in 0 and one ending in 18.
 */
namespace SelroLia.DOCs.Server.Licenses
{
	/// <summary>
	/// Declaration order is not value order, but every member has its own value, so a ushort maps
	/// back to at most one name, e.g. (ProtectionKeyLicenseID)1046 is hliDOCsServerStandard18. A
	/// number matching no member still casts without error, so only Enum.IsDefined tells whether it
	/// names one.
	/// </summary>
	enum ProtectionKeyLicenseID : ushort
	{
		/// <summary>
		/// Zero is the enum's default, so an unset field or default(ProtectionKeyLicenseID) reads
		/// as hliUndefined.
		/// </summary>
		hliUndefined = 0,
		hliDOCsAutoCADIntegration0 = 726,
		hliDOCsAutoCADIntegration18 = 1079,
		hliDOCsCatiaIntegration0 = 866,
		hliDOCsCatiaIntegration18 = 1091,
		hliDOCsClientLite0 = 778,
		hliDOCsDeltaDesignIntegration0 = 983,
		hliDOCsDeltaDesignIntegration18 = 1099,
		hliDOCsInventorIntegration0 = 725,
		hliDOCsInventorIntegration18 = 1078,
		hliDOCsKompasIntegration0 = 727,
		hliDOCsKompasIntegration18 = 1080,
		hliDOCsModuleAdministration0 = 719,
		hliDOCsModuleAdministration18 = 1072,
		hliDOCsModuleChancellery18 = 1065,
		hliDOCsModuleClient18 = 1064,
		hliDOCsModuleCRM0 = 716,
		hliDOCsModuleCRM18 = 1069,
		hliDOCsModuleDevelopment18 = 1073,
		hliDOCsModuleEditing18 = 1087,
		hliDOCsModuleMaterials18 = 1067,
		hliDOCsModuleMetrology_18 = 1097,
		hliDOCsModuleMetrology0 = 979,
		hliDOCsModuleNomenclature18 = 1066,
		hliDOCsModuleProjects0 = 715,
		hliDOCsModuleProjects18 = 1068,
		hliDOCsModuleRationing0 = 707,
		hliDOCsModuleRationing18 = 1060,
		hliDOCsModuleRationingCoating0 = 709,
		hliDOCsModuleRationingCoating18 = 1062,
		hliDOCsModuleRationingWelding0 = 708,
		hliDOCsModuleRationingWelding18 = 1061,
		hliDOCsModuleReport18 = 1071,
		hliDOCsModuleRequirementsManagement0 = 966,
		hliDOCsModuleRequirementsManagement18 = 1092,
		/// <summary>
		/// The RisksManagement values sit in a later range, 1224 to 1227, outside the 1044 to 1099
		/// block.
		/// </summary>
		hliDOCsModuleRisksManagement0 = 1224,
		hliDOCsModuleRisksManagement18 = 1226,
		hliDOCsModuleScheduling18 = 1086,
		hliDOCsModuleStructuredDocuments0 = 968,
		hliDOCsModuleStructuredDocuments18 = 1094,
		hliDOCsModuleTechnology18 = 1074,
		hliDOCsModuleViewer18 = 1063,
		hliDOCsModuleWorkflow0 = 717,
		hliDOCsModuleWorkflow18 = 1070,
		hliDOCsNxIntegration0 = 728,
		hliDOCsNxIntegration18 = 1081,
		/// <summary>
		/// Values 1044 through 1099 are each taken exactly once, all by members ending in 18; a new
		/// identifier must not reuse any of them.
		/// </summary>
		hliDOCsPlatformUnlim18 = 1044,
		hliDOCsProEIntegration0 = 723,
		hliDOCsProEIntegration18 = 1076,
		hliDOCsServer18 = 1045,
		hliDOCsServerLite0 = 777,
		hliDOCsServerProfessional0 = 694,
		hliDOCsServerProfessional18 = 1047,
		hliDOCsServerStandard0 = 693,
		hliDOCsServerStandard18 = 1046,
		hliDOCsSetAdministrator0 = 704,
		hliDOCsSetAdministrator18 = 1057,
		hliDOCsSetAllInclusive0 = 729,
		hliDOCsSetAllInclusive18 = 1083,
		hliDOCsSetBasic18 = 1088,
		hliDOCsSetChancellery18 = 1051,
		hliDOCsSetCorporate0 = 705,
		hliDOCsSetCorporate18 = 1058,
		hliDOCsSetCrm18 = 1090,
		hliDOCsSetDeveloper0 = 703,
		hliDOCsSetDeveloper18 = 1056,
		hliDOCsSetDirector18 = 1055,
		hliDOCsSetEcm18 = 1089,
		hliDOCsSetMetrology_18 = 1098,
		/// <summary>
		/// The Kanban members are grouped together out of name order, with their 0 and 18 variants
		/// interleaved across 1240 to 1243.
		/// </summary>
		hliDOCsModuleKanbanBoards0 = 1240,
		hliDOCsSetKanbanBoards0 = 1241,
		hliDOCsModuleKanbanBoards18 = 1242,
		hliDOCsSetKanbanBoards18 = 1243,
		/// <summary>
		/// The ElectronicManuals values skip 1230, between the set pair at 1228 and 1229 and the
		/// module pair at 1231 and 1232.
		/// </summary>
		hliDOCsSetElectronicManuals0 = 1228,
		hliDOCsSetElectronicManuals18 = 1229,
		hliDOCsModulElectronicManuals0 = 1231,
		hliDOCsModulElectronicManuals18 = 1232,
		hliDOCsSetManager18 = 1053,
		hliDOCsSetMdm0 = 977,
		hliDOCsSetMdm18 = 1096,
		hliDOCsSetMdmBasic0 = 975,
		hliDOCsSetMdmBasic18 = 1095,
		hliDOCsSetMetrology0 = 980,
		hliDOCsSetOffice0 = 699,
		hliDOCsSetOffice18 = 1052,
		hliDOCsSetProfessional0 = 697,
		hliDOCsSetProfessional18 = 1050,
		hliDOCsSetProjectManager0 = 701,
		hliDOCsSetProjectManager18 = 1054,
		hliDOCsSetRationing18 = 1084,
		hliDOCsSetRequirementsManagement0 = 967,
		hliDOCsSetRequirementsManagement18 = 1093,
		hliDOCsSetRisksManagement0 = 1225,
		hliDOCsSetRisksManagement18 = 1227,
		hliDOCsSetScheduling18 = 1085,
		hliDOCsSetStandard0 = 696,
		hliDOCsSetStandard18 = 1049,
		hliDOCsSetTechnology0 = 706,
		hliDOCsSetTechnology18 = 1059,
		hliDOCsSetViewer18 = 1048,
		hliDOCsSolidEdgeIntegration0 = 772,
		hliDOCsSolidEdgeIntegration18 = 1082,
		hliDOCsSolidWorksIntegration0 = 724,
		hliDOCsSolidWorksIntegration18 = 1077,
		hliDOCsSelroLiaIntegration0 = 722,
		hliDOCsSelroLiaIntegration18 = 1075,
	}
}
