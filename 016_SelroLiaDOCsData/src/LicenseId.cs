using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Product licence (module or set) as the server grants it to a session. The server maps each
	/// member to the codes on the protection key (LicenseIdExtensions); the numbers here are this
	/// product's own, numbered in that table's order; NotDefined is 0.
	/// </summary>
	[DataContract]
	public enum LicenseId
	{
		[EnumMember] NotDefined = 0,
		[EnumMember] Client = 1,
		[EnumMember] Editing = 2,
		[EnumMember] Chancellery = 3,
		[EnumMember] Crm = 4,
		[EnumMember] SelroLiaIntegration = 5,
		[EnumMember] Nomenclature = 6,
		[EnumMember] Materials = 7,
		[EnumMember] ProjectManagement = 8,
		[EnumMember] Report = 9,
		[EnumMember] Administration = 10,
		[EnumMember] Development = 11,
		[EnumMember] SetBasic = 12,
		[EnumMember] SetStandard = 13,
		[EnumMember] SetEcmMinimal = 14,
		[EnumMember] SetProfessional = 15,
		[EnumMember] SetChancellery = 16,
		[EnumMember] SetManager = 17,
		[EnumMember] SetProjectManager = 18,
		[EnumMember] SetAdministrator = 19,
		[EnumMember] SetDeveloper = 20,
		[EnumMember] Technology = 21,
		[EnumMember] SetTechnology = 22,
		[EnumMember] Rationing = 23,
		[EnumMember] RationingWelding = 24,
		[EnumMember] RationingCoating = 25,
		[EnumMember] RationingSet = 26,
		[EnumMember] ProEIntegration = 27,
		[EnumMember] SolidWorksIntegration = 28,
		[EnumMember] DeltaDesignIntegration = 29,
		[EnumMember] InventorIntegration = 30,
		[EnumMember] AutoCADIntegration = 31,
		[EnumMember] KompasIntegration = 32,
		[EnumMember] NxIntegration = 33,
		[EnumMember] SolidEdgeIntegration = 34,
		[EnumMember] CatiaIntegration = 35,
		[EnumMember] SetOffice = 36,
		[EnumMember] Workflow = 37,
		[EnumMember] SetCorporate = 38,
		[EnumMember] SetRequirementsManagement = 39,
		[EnumMember] ModuleRequirementsManagement = 40,
		[EnumMember] StructuredDocumentsManagement = 41,
		[EnumMember] MetrologyModule = 42,
		[EnumMember] MetrologySet = 43,
		[EnumMember] MdmModule = 44,
		[EnumMember] MdmSet = 45,
		[EnumMember] ElectronicManuals = 46,
		[EnumMember] ElectronicManualsSet = 47,
		[EnumMember] RisksManagement = 48,
		[EnumMember] SetRisksManagement = 49,
		[EnumMember] KanbanBoards = 50,
		[EnumMember] SetKanbanBoards = 51,
	}
}
