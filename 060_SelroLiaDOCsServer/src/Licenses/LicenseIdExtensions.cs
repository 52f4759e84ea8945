/*
 * Maps the application's LicenseId values to the protection-key feature ids
 * (ProtectionKeyLicenseID) that can grant them, in both directions. It also lists the server
 * feature ids that GuardantKeyInfo tries at login. A single static table of LicenseInfo rows holds
 * the mapping. GetLicenseId searches it from key id to license, and GetProtectionKeyLicenseIds
 * searches it from license to key ids. Both lookups scan the rows top to bottom and take the first
 * match, so row order decides the result if an id ever appears twice. The table and ServerLicenses
 * are built once for the class, and their arrays are handed out as they are, not copied.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Server.Licenses
{
	static class LicenseIdExtensions
	{
		/// <summary>
		/// One row of the table: a license and every key feature id that counts as that license.
		/// The readonly fields stop a row from being reassigned, but the elements of its array can
		/// still be changed.
		/// </summary>
		private class LicenseInfo
		{
			/// <summary>
			/// If two rows shared one LicenseId, GetProtectionKeyLicenseIds would only ever return
			/// the first row's ids.
			/// </summary>
			public readonly LicenseId LicenseId;
			/// <summary>
			/// Order inside this array has no effect on either lookup; GetLicenseId only asks
			/// whether the array contains an id.
			/// </summary>
			public readonly ProtectionKeyLicenseID[] ProtectionKeyLicenseIds;

			/// <summary>
			/// The params array is stored as passed. Each row in the table passes its ids inline,
			/// so each row gets its own fresh array.
			/// </summary>
			public LicenseInfo(LicenseId licenseId, params ProtectionKeyLicenseID[] haspLicenseIds)
			{
				LicenseId = licenseId;
				ProtectionKeyLicenseIds = haspLicenseIds;
			}
		}

		/// <summary>
		/// Searched top to bottom by both lookups. Many rows pair an id ending in 18 with one
		/// ending in 0, so either key feature maps back to the same license; other rows carry one
		/// id. A key feature id that appears in no row maps to LicenseId.NotDefined, so a new
		/// license must be added here before it can be recognised.
		/// </summary>
		private static readonly LicenseInfo[] _licenses =
		{
			new LicenseInfo(LicenseId.Client                                        , ProtectionKeyLicenseID.hliDOCsModuleClient18              ),
			new LicenseInfo(LicenseId.Editing                                       , ProtectionKeyLicenseID.hliDOCsModuleEditing18             ),
			new LicenseInfo(LicenseId.Chancellery                                   , ProtectionKeyLicenseID.hliDOCsModuleChancellery18         ),
			new LicenseInfo(LicenseId.Crm                                           , ProtectionKeyLicenseID.hliDOCsModuleCRM18                 ,
					                                                                  ProtectionKeyLicenseID.hliDOCsModuleCRM0                  ),
			new LicenseInfo(LicenseId.SelroLiaIntegration                              , ProtectionKeyLicenseID.hliDOCsSelroLiaIntegration18          ,
					                                                                  ProtectionKeyLicenseID.hliDOCsSelroLiaIntegration0           ),
			new LicenseInfo(LicenseId.Nomenclature                                  , ProtectionKeyLicenseID.hliDOCsModuleNomenclature18        ),
			new LicenseInfo(LicenseId.Materials                                     , ProtectionKeyLicenseID.hliDOCsModuleMaterials18           ),
			new LicenseInfo(LicenseId.ProjectManagement                             , ProtectionKeyLicenseID.hliDOCsModuleProjects18            ,
					                                                                  ProtectionKeyLicenseID.hliDOCsModuleProjects0             ),
			new LicenseInfo(LicenseId.Report                                        , ProtectionKeyLicenseID.hliDOCsModuleReport18              ),
			new LicenseInfo(LicenseId.Administration                                , ProtectionKeyLicenseID.hliDOCsModuleAdministration18      ,
					                                                                  ProtectionKeyLicenseID.hliDOCsModuleAdministration0       ),
			new LicenseInfo(LicenseId.Development                                   , ProtectionKeyLicenseID.hliDOCsModuleDevelopment18         ),
			new LicenseInfo(LicenseId.SetBasic                                      , ProtectionKeyLicenseID.hliDOCsSetBasic18                  ),
			new LicenseInfo(LicenseId.SetStandard                                   , ProtectionKeyLicenseID.hliDOCsSetStandard18               ,
					                                                                  ProtectionKeyLicenseID.hliDOCsSetStandard0                ),
			new LicenseInfo(LicenseId.SetEcmMinimal                                 , ProtectionKeyLicenseID.hliDOCsSetEcm18                    ),
			new LicenseInfo(LicenseId.SetProfessional                               , ProtectionKeyLicenseID.hliDOCsSetProfessional18           ,
					                                                                  ProtectionKeyLicenseID.hliDOCsSetProfessional0            ),
			new LicenseInfo(LicenseId.SetChancellery                                , ProtectionKeyLicenseID.hliDOCsSetChancellery18            ),
			new LicenseInfo(LicenseId.SetManager                                    , ProtectionKeyLicenseID.hliDOCsSetCrm18                    ),
			new LicenseInfo(LicenseId.SetProjectManager                             , ProtectionKeyLicenseID.hliDOCsSetProjectManager18         ,
					                                                                  ProtectionKeyLicenseID.hliDOCsSetProjectManager0          ),
			new LicenseInfo(LicenseId.SetAdministrator                              , ProtectionKeyLicenseID.hliDOCsSetAdministrator18          ,
					                                                                  ProtectionKeyLicenseID.hliDOCsSetAdministrator0           ),
			new LicenseInfo(LicenseId.SetDeveloper                                  , ProtectionKeyLicenseID.hliDOCsSetDeveloper18              ,
					                                                                  ProtectionKeyLicenseID.hliDOCsSetDeveloper0               ),
			new LicenseInfo(LicenseId.Technology                                    , ProtectionKeyLicenseID.hliDOCsModuleTechnology18          ),
			new LicenseInfo(LicenseId.SetTechnology                                 , ProtectionKeyLicenseID.hliDOCsSetTechnology18             ,
					                                                                  ProtectionKeyLicenseID.hliDOCsSetTechnology0              ),
			new LicenseInfo(LicenseId.Rationing                                     , ProtectionKeyLicenseID.hliDOCsModuleRationing18           ,
					                                                                  ProtectionKeyLicenseID.hliDOCsModuleRationing0            ),
			new LicenseInfo(LicenseId.RationingWelding                              , ProtectionKeyLicenseID.hliDOCsModuleRationingWelding18    ,
					                                                                  ProtectionKeyLicenseID.hliDOCsModuleRationingWelding0     ),
			new LicenseInfo(LicenseId.RationingCoating                              , ProtectionKeyLicenseID.hliDOCsModuleRationingCoating18    ,
					                                                                  ProtectionKeyLicenseID.hliDOCsModuleRationingCoating0     ),
			new LicenseInfo(LicenseId.RationingSet                                  , ProtectionKeyLicenseID.hliDOCsSetRationing18              ),
			new LicenseInfo(LicenseId.ProEIntegration                               , ProtectionKeyLicenseID.hliDOCsProEIntegration18           ,
					                                                                  ProtectionKeyLicenseID.hliDOCsProEIntegration0            ),
			new LicenseInfo(LicenseId.SolidWorksIntegration                         , ProtectionKeyLicenseID.hliDOCsSolidWorksIntegration18     ,
					                                                                  ProtectionKeyLicenseID.hliDOCsSolidWorksIntegration0      ),
			new LicenseInfo(LicenseId.DeltaDesignIntegration                        , ProtectionKeyLicenseID.hliDOCsDeltaDesignIntegration18    ,
					                                                                  ProtectionKeyLicenseID.hliDOCsDeltaDesignIntegration0     ),
			new LicenseInfo(LicenseId.InventorIntegration                           , ProtectionKeyLicenseID.hliDOCsInventorIntegration18       ,
					                                                                  ProtectionKeyLicenseID.hliDOCsInventorIntegration0        ),
			new LicenseInfo(LicenseId.AutoCADIntegration                            , ProtectionKeyLicenseID.hliDOCsAutoCADIntegration18        ,
															                          ProtectionKeyLicenseID.hliDOCsAutoCADIntegration0         ),
			new LicenseInfo(LicenseId.KompasIntegration                             , ProtectionKeyLicenseID.hliDOCsKompasIntegration18         ,
															                          ProtectionKeyLicenseID.hliDOCsKompasIntegration0          ),
			new LicenseInfo(LicenseId.NxIntegration                                 , ProtectionKeyLicenseID.hliDOCsNxIntegration18             ,
															                          ProtectionKeyLicenseID.hliDOCsNxIntegration0              ),
			new LicenseInfo(LicenseId.SolidEdgeIntegration                          , ProtectionKeyLicenseID.hliDOCsSolidEdgeIntegration18      ,
					                                                                  ProtectionKeyLicenseID.hliDOCsSolidEdgeIntegration0       ),
			new LicenseInfo(LicenseId.CatiaIntegration                              , ProtectionKeyLicenseID.hliDOCsCatiaIntegration18          ,
					                                                                  ProtectionKeyLicenseID.hliDOCsCatiaIntegration0           ),
			new LicenseInfo(LicenseId.SetOffice                                     , ProtectionKeyLicenseID.hliDOCsSetOffice18                 ,
															                          ProtectionKeyLicenseID.hliDOCsSetOffice0                  ),
			new LicenseInfo(LicenseId.Workflow                                      , ProtectionKeyLicenseID.hliDOCsModuleWorkflow18            ,
					                                                                  ProtectionKeyLicenseID.hliDOCsModuleWorkflow0             ),
			new LicenseInfo(LicenseId.SetCorporate                                  , ProtectionKeyLicenseID.hliDOCsSetCorporate0               ),
			new LicenseInfo(LicenseId.SetRequirementsManagement                     ,
                                                                                    ProtectionKeyLicenseID.hliDOCsSetRequirementsManagement18   ,
					                                                                ProtectionKeyLicenseID.hliDOCsSetRequirementsManagement0    ),
			new LicenseInfo(LicenseId.ModuleRequirementsManagement                  , ProtectionKeyLicenseID.hliDOCsModuleRequirementsManagement18,
                                                                                      ProtectionKeyLicenseID.hliDOCsModuleRequirementsManagement0),
			new LicenseInfo(LicenseId.StructuredDocumentsManagement                 , ProtectionKeyLicenseID.hliDOCsModuleStructuredDocuments18   ,
                                                                                      ProtectionKeyLicenseID.hliDOCsModuleStructuredDocuments0    ),
			new LicenseInfo(LicenseId.MetrologyModule                               , ProtectionKeyLicenseID.hliDOCsModuleMetrology_18,
                                                                                      ProtectionKeyLicenseID.hliDOCsModuleMetrology0              ),
			new LicenseInfo(LicenseId.MetrologySet                                  , ProtectionKeyLicenseID.hliDOCsSetMetrology_18,
                                                                                      ProtectionKeyLicenseID.hliDOCsSetMetrology0                 ),
			new LicenseInfo(LicenseId.MdmModule                                     , ProtectionKeyLicenseID.hliDOCsSetMdmBasic18,
                                                                                      ProtectionKeyLicenseID.hliDOCsSetMdmBasic0                  ),
			new LicenseInfo(LicenseId.MdmSet                                        , ProtectionKeyLicenseID.hliDOCsSetMdm18,
                                                                                      ProtectionKeyLicenseID.hliDOCsSetMdm0                       ),
			new LicenseInfo(LicenseId.ElectronicManuals                             , ProtectionKeyLicenseID.hliDOCsModulElectronicManuals18,
                                                                                      ProtectionKeyLicenseID.hliDOCsModulElectronicManuals0       ),
			new LicenseInfo(LicenseId.ElectronicManualsSet                          , ProtectionKeyLicenseID.hliDOCsSetElectronicManuals18,
                                                                                      ProtectionKeyLicenseID.hliDOCsSetElectronicManuals0         ),
            new LicenseInfo(LicenseId.RisksManagement                               , ProtectionKeyLicenseID.hliDOCsModuleRisksManagement18,
                                                                                      ProtectionKeyLicenseID.hliDOCsModuleRisksManagement0        ),
            new LicenseInfo(LicenseId.SetRisksManagement                            , ProtectionKeyLicenseID.hliDOCsSetRisksManagement18,
                                                                                      ProtectionKeyLicenseID.hliDOCsSetRisksManagement0           ),
            new LicenseInfo(LicenseId.KanbanBoards                                  , ProtectionKeyLicenseID.hliDOCsModuleKanbanBoards18,
                                                                                      ProtectionKeyLicenseID.hliDOCsModuleKanbanBoards0           ),
            new LicenseInfo(LicenseId.SetKanbanBoards                               , ProtectionKeyLicenseID.hliDOCsSetKanbanBoards18,
                                                                                      ProtectionKeyLicenseID.hliDOCsSetKanbanBoards0              ),
        };

		/// <summary>
		/// Linear scan for the first row whose array contains the id. Example: hliDOCsModuleCRM0 is
		/// found in the Crm row and gives LicenseId.Crm. hliDOCsServer18 appears only in
		/// ServerLicenses, not in any row, so it gives LicenseId.NotDefined.
		/// </summary>
		public static LicenseId GetLicenseId(this ProtectionKeyLicenseID haspLicenseId) => _licenses.FirstOrDefault(info => info.ProtectionKeyLicenseIds.Contains(haspLicenseId))?.LicenseId ?? LicenseId.NotDefined;

		/// <summary>
		/// Returns the row's own array, so a caller that writes into it changes the table for every
		/// later lookup.
		/// </summary>
		public static ProtectionKeyLicenseID[] GetProtectionKeyLicenseIds(this LicenseId licenseId)
		{
			// Matches on LicenseId; the first matching row wins.
			var info = _licenses.FirstOrDefault(item => item.LicenseId == licenseId);
			// For a license with no row, such as LicenseId.NotDefined, this returns a new
			// one-element array holding the enum's default value, not an empty array. A caller
			// looping over the result therefore still sees one element.
			return info?.ProtectionKeyLicenseIds ?? new ProtectionKeyLicenseID[1];
		}

		/// <summary>
		/// GuardantKeyInfo.LoginGuardantKey tries these in this order and stops at the first id
		/// whose login succeeds. Reordering changes which server license is chosen when a key holds
		/// more than one. The getter returns the same array instance on every call.
		/// </summary>
		public static ProtectionKeyLicenseID[] ServerLicenses { get; } =
		{
			ProtectionKeyLicenseID.hliDOCsServer18,
			ProtectionKeyLicenseID.hliDOCsServerStandard18,
			ProtectionKeyLicenseID.hliDOCsServerProfessional18,
			ProtectionKeyLicenseID.hliDOCsServerStandard0,
			ProtectionKeyLicenseID.hliDOCsServerProfessional0
		};
	}
}
