/*
 * Translates in both directions between product-level LicenseId values and key feature
 * HASPLicenseID values, using one fixed table. Both lookups are linear scans that take the first
 * matching row, so a duplicate in either column would leave its later rows unreachable in that
 * direction. Values missing from the table map to LicenseId.None or HASPLicenseID.hliUndefined.
 */
using System.Linq;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Server.Connections
{
	#region Class HASPLicenseIDExtensions

	internal static class HASPLicenseIDExtensions
	{
		/// <summary>
		/// One row of the mapping table, pairing a product license with its key feature.
		/// </summary>
		class LicInfo
		{
			public LicenseId LicenseId;
			public HASPLicenseID HASPLicenseId;

			public LicInfo(LicenseId licenseId, HASPLicenseID haspLicenseId)
			{
				this.LicenseId = licenseId;
				this.HASPLicenseId = haspLicenseId;
			}
		}

		/// <summary>
		/// Row order only matters if a value repeats. hliDOCsServerProfessional15,
		/// hliDOCsServerStandard15 and hliDOCsSetAllInclusive15 have no row, so
		/// ConnectionManager.GetLicenseCount reaches them only as bundle additions, and
		/// GetLicenseId maps them to None.
		/// </summary>
		private static LicInfo[] _licenses = new LicInfo[]
				{
					new LicInfo(LicenseId.ClientOfSelroLiaDocs, HASPLicenseID.hliDOCsModuleClient15),
					new LicInfo(LicenseId.DocumentsEditing, HASPLicenseID.hliDOCsModuleEditing15),
					new LicInfo(LicenseId.Chancellery, HASPLicenseID.hliDOCsModuleChancellery15),
					new LicInfo(LicenseId.CRM, HASPLicenseID.hliDOCsModuleCRM15),
					new LicInfo(LicenseId.SelroLiaIntegration, HASPLicenseID.hliDOCsSelroLiaIntegration15),
					new LicInfo(LicenseId.ProductCataloging, HASPLicenseID.hliDOCsModuleNomenclature15),
					new LicInfo(LicenseId.ProductObjects, HASPLicenseID.hliDOCsModuleMaterials15),
					new LicInfo(LicenseId.Projects, HASPLicenseID.hliDOCsModuleProjects15),
					new LicInfo(LicenseId.Reports, HASPLicenseID.hliDOCsModuleReport15),
					new LicInfo(LicenseId.Administration, HASPLicenseID.hliDOCsModuleAdministration15),
					new LicInfo(LicenseId.PluginDevelopment, HASPLicenseID.hliDOCsModuleDevelopment15),
					new LicInfo(LicenseId.SelroLiaClient, HASPLicenseID.hliDOCsSetBasic15),
					new LicInfo(LicenseId.SelroLiaClientPro, HASPLicenseID.hliDOCsSetStandard15),
					new LicInfo(LicenseId.SelroLiaClientWithECM, HASPLicenseID.hliDOCsSetEcm15),
					new LicInfo(LicenseId.SelroLiaClientProWithECM, HASPLicenseID.hliDOCsSetProfessional15),
					new LicInfo(LicenseId.SelroLiaClientWithECMChancellery, HASPLicenseID.hliDOCsSetChancellery15),
					new LicInfo(LicenseId.SelroLiaClientWithCRM, HASPLicenseID.hliDOCsSetCrm15),
					new LicInfo(LicenseId.ProjectManagerWithECM, HASPLicenseID.hliDOCsSetProjectManager15),
					new LicInfo(LicenseId.ServerAndSelroLiaClient, HASPLicenseID.hliDOCsSetAdministrator15),
					new LicInfo(LicenseId.PluginDevelopmentKit, HASPLicenseID.hliDOCsSetDeveloper15),
					new LicInfo(LicenseId.ECM, HASPLicenseID.hliDOCsModuleTechnology15),
					new LicInfo(LicenseId.ECM_PLUS_CAD, HASPLicenseID.hliDOCsSetTechnology15),
					new LicInfo(LicenseId.Rationing, HASPLicenseID.hliDOCsModuleRationing15),
					new LicInfo(LicenseId.RationingOfWelding, HASPLicenseID.hliDOCsModuleRationingWelding15),
					new LicInfo(LicenseId.RationingOfCoating, HASPLicenseID.hliDOCsModuleRationingCoating15),
					new LicInfo(LicenseId.SelroLiaDocsRationing, HASPLicenseID.hliDOCsSetRationing15),
					new LicInfo(LicenseId.ProEIntegration, HASPLicenseID.hliDOCsProEIntegration15),
					new LicInfo(LicenseId.SolidWorksIntegration, HASPLicenseID.hliDOCsSolidWorksIntegration15),
					new LicInfo(LicenseId.InventorIntegration, HASPLicenseID.hliDOCsInventorIntegration15),
					new LicInfo(LicenseId.AutoCADIntegration, HASPLicenseID.hliDOCsAutoCADIntegration15),
					new LicInfo(LicenseId.KompasIntegration, HASPLicenseID.hliDOCsKompasIntegration15),
					new LicInfo(LicenseId.NxIntegration, HASPLicenseID.hliDOCsNxIntegration15),
					new LicInfo(LicenseId.OfficeIntegration, HASPLicenseID.hliDOCsSetOffice15),
					new LicInfo(LicenseId.Workflows, HASPLicenseID.hliDOCsModuleWorkflow15),
					new LicInfo(LicenseId.SelroLiaClientLite, HASPLicenseID.hliDOCsClientLite15),
					new LicInfo(LicenseId.SelroLiaDocsServerLite, HASPLicenseID.hliDOCsServerLite15),
				};

		/// <summary>
		/// Example: hliDOCsSetDeveloper15 yields PluginDevelopmentKit, and an unlisted feature
		/// yields LicenseId.None.
		/// </summary>
		public static LicenseId GetLicenseId(this HASPLicenseID haspLicenseId)
		{
			var found = _licenses.FirstOrDefault(info => info.HASPLicenseId == haspLicenseId);
			return found != null ? found.LicenseId : LicenseId.None;
		}

		/// <summary>
		/// Example: ServerAndSelroLiaClient yields hliDOCsSetAdministrator15, the id for which
		/// GetLicenseCount adds ServerStandard seats.
		/// </summary>
		public static HASPLicenseID GetHASPLicenseId(this LicenseId licenseId)
		{
			var found = _licenses.FirstOrDefault(info => info.LicenseId == licenseId);
			return found != null ? found.HASPLicenseId : HASPLicenseID.hliUndefined;
		}
	}

	#endregion
}
