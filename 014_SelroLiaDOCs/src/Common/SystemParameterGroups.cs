using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Guids of the system references (parameter groups) that the setup creates. The first commit
	/// holds no values for them; these are this build's own fixed identifiers, and the setup's
	/// system data uses the same ones.
	/// </summary>
	public static class SystemParameterGroups
	{
		public static readonly Guid Agreements = new Guid("76a972dd-c372-4454-bf28-7600cb7a8f99");
		public static readonly Guid ApplicabilityInProducts = new Guid("0a2b6112-1582-4dbb-b76d-2b618c973acc");
		public static readonly Guid ApplicabilityRecords = new Guid("ec9caa45-0060-4e8f-835d-2c23a1c30932");
		public static readonly Guid AutorunMacro = new Guid("3fed9e49-c173-4957-9ae0-f264c26999b7");
		public static readonly Guid Batches = new Guid("55657575-a534-4afe-9f1f-67d5c6408416");
		public static readonly Guid BomSections = new Guid("bc422473-bdd8-450b-a753-66c313e62d8f");
		public static readonly Guid CachingFileServers = new Guid("817ba02c-f174-4768-88be-e314f93389a6");
		public static readonly Guid Calendar = new Guid("20fa6f9a-12ec-4042-98ab-164c3cf4170d");
		public static readonly Guid Certificates = new Guid("946c24bc-7776-4421-b45c-d5929e7b6c8f");
		public static readonly Guid CharacteristicGroupObjects = new Guid("13541557-4209-446b-9c03-f7c256390355");
		public static readonly Guid CharacteristicObjects = new Guid("7e95755b-9ed5-4039-8624-0360d11c0809");
		public static readonly Guid Classifiers = new Guid("5c1fa9d9-8139-420b-9b21-64717de8e566");
		public static readonly Guid ClassifiersCodeElements = new Guid("eb676841-80ce-4d71-8032-77858e62827e");
		public static readonly Guid ConfigurationCriterias = new Guid("965a099a-df72-42a9-911a-be2dc363e5f4");
		public static readonly Guid Configurators = new Guid("4b05b8cf-bee8-44c6-8ae3-7e9a529c3ae2");
		public static readonly Guid Coordinate = new Guid("0527d39a-be83-4235-a314-6da94bed9b5d");
		public static readonly Guid CredentialBusinessProcess = new Guid("a8b6558b-3155-43e0-a6a7-b977f269b7d7");
		public static readonly Guid CredentialOwnerUsers = new Guid("8b6ecf15-24ed-4e98-bc9d-ebb4d23da08b");
		public static readonly Guid CredentialTargets = new Guid("869c9817-a22b-44de-902a-9d7c09f9105a");
		public static readonly Guid CredentialTargetsObjectsLink = new Guid("a07fd2c2-c381-42c8-8269-045c35e3979e");
		public static readonly Guid CredentialTenants = new Guid("1db9848f-b104-4384-8427-12f1f8dd6dc9");
		public static readonly Guid Credentials = new Guid("c97e437f-4bb3-4634-b949-f102f73c681c");
		public static readonly Guid DataModels = new Guid("fffae3dd-877b-4937-8cc9-8501fea3ec52");
		public static readonly Guid DependencyRemarks = new Guid("6e97ac70-7f48-4970-b674-c97fef462a72");
		public static readonly Guid DesignContexts = new Guid("fa6f785d-cf92-4b38-b67e-bfb95772172d");
		public static readonly Guid Documents = new Guid("5fa88fc4-1dfc-46f8-9b8c-8527e51fd5ed");
		public static readonly Guid FileServers = new Guid("ff838f3c-ea1c-4380-90c0-8aef6f3492f0");
		public static readonly Guid Files = new Guid("10dffe30-2eb5-442d-ad53-1aa89e1baab2");
		public static readonly Guid Folders = new Guid("4e7fede2-32e5-43d6-a1d2-08678f6cbb8a");
		public static readonly Guid GlobalParameters = new Guid("4b3cedf4-d60a-492f-badc-fac6e4bb67af");
		public static readonly Guid Icons = new Guid("a91a4d5b-baf4-4962-b252-666232072177");
		public static readonly Guid KnowledgeBase = new Guid("431e08c0-adcd-42a1-b8ac-bde405fe5f59");
		public static readonly Guid Libraries = new Guid("b77901f9-3a86-4de6-990a-8f05aaba0f86");
		public static readonly Guid LibraryElementsUsageRules = new Guid("0f9bbf27-71af-475d-82aa-dc1dd474cca5");
		public static readonly Guid Licenses = new Guid("23f13854-060a-4786-a2e0-5fa36dcdd13a");
		public static readonly Guid MacroRunHistoryReference = new Guid("7af52051-b7ea-428e-9080-fe8eceacca63");
		public static readonly Guid Macros = new Guid("ac001f1c-f27d-4902-a696-68afd4910c0b");
		public static readonly Guid MasterDataBindings = new Guid("534cfc6a-eb73-4459-b606-db3cd9f6a95a");
		public static readonly Guid MasterDataServers = new Guid("f3d52696-edc5-4b3a-82e2-4700cabb7a00");
		public static readonly Guid MasterDataTasks = new Guid("78145f79-ab09-4710-a66e-061bfab39253");
		public static readonly Guid Materials = new Guid("a1f00028-613c-4ee9-9fb2-a200253dab81");
		public static readonly Guid MaterialsMark = new Guid("ec571f85-8eab-49fc-b84b-9a7ec04ff4e9");
		public static readonly Guid MaterialsMarkPhysicalProperties = new Guid("7cf75590-7893-49d9-83c1-16b2a5d1bed7");
		public static readonly Guid MaterialsVisualProperties = new Guid("e1c16a22-d31b-4535-84d3-8fd603400b7c");
		public static readonly Guid Messages = new Guid("8b64c953-fcdc-402e-a9ef-85d6b0d16960");
		public static readonly Guid ModificationNotices = new Guid("e0473f31-bf4b-4629-96af-2e745f8eb0fc");
		public static readonly Guid NSIClassifier = new Guid("63998ab7-b918-4d27-bbde-edb017b9b56d");
		public static readonly Guid NavigationPanel = new Guid("607c2695-a09d-44de-b53f-a4f5048f0447");
		public static readonly Guid NomParametersSynchroReference = new Guid("06b4c10b-793f-4d16-936f-b7b06a55a8a9");
		public static readonly Guid Nomenclature = new Guid("585a4d14-5100-476e-a808-f9a41d3dd7c0");
		public static readonly Guid NomenclatureHierarchy = new Guid("18698157-9d86-4242-9887-98ae0b1503ac");
		public static readonly Guid NomenclatureHierarchyCoordinates = new Guid("80ec23de-2459-4c64-8314-0f18af227ce9");
		public static readonly Guid OfficeDocuments = new Guid("80de4196-2526-40a1-b884-ba87a7e7d1c3");
		public static readonly Guid OptionRecords = new Guid("bf932d5c-fc18-4ba7-aa25-b33f31981cad");
		public static readonly Guid OptionsSet = new Guid("26b42c43-f466-4fa9-b8ac-3ae51ad21fe0");
		public static readonly Guid OptionsSetProductsClassifierLink = new Guid("c54094c5-c7b3-473c-b544-9af433b3f89f");
		public static readonly Guid Orders = new Guid("8eaab4b4-7cc0-4a8c-ad16-0de1244cb1a1");
		public static readonly Guid OrdersPositions = new Guid("c1af04f9-90e9-4a49-9d7e-a29781cf8c3d");
		public static readonly Guid PhysicalStructure = new Guid("16d8b681-613d-4886-89f2-4aaecf8123f1");
		public static readonly Guid PlanningCategories = new Guid("41d3e8e9-c4f8-47be-81bc-7103a3887dc3");
		public static readonly Guid ProcedureDialogs = new Guid("c49ca31f-f62f-48c0-80eb-0d94383dc5bb");
		public static readonly Guid Procedures = new Guid("0aa47f00-2d02-4593-b518-255b7bbf01a9");
		public static readonly Guid Processes = new Guid("eb7c6560-be6a-4392-92d1-b3fc55587367");
		public static readonly Guid ProductCategories = new Guid("5466d963-6795-4e7d-96b7-71947116d94a");
		public static readonly Guid ProductDesignNumbers = new Guid("ff8da51f-3550-46a3-ac4a-7459d326aab3");
		public static readonly Guid ProductOptionValues = new Guid("178db719-3409-4774-8f6b-22b7eaca4bde");
		public static readonly Guid ProductOptionValuesToOptionLink = new Guid("bd3d3452-0146-4fdf-85a1-6c5709bf7199");
		public static readonly Guid ProductOptions = new Guid("9782842b-05ba-43e6-9e08-c74133fe66fe");
		public static readonly Guid ProductsClassifier = new Guid("5ba5c158-0005-4f6a-9dd7-972f51b30384");
		public static readonly Guid ProductsClassifierOptions = new Guid("79f90f0e-ed3c-477d-a29e-a5dab1f3173f");
		public static readonly Guid ProductsClassifierOptionsToOptionLink = new Guid("398ebdf4-0e73-49b5-9e71-ba641bb94206");
		public static readonly Guid ProductsClassifierOptionsToOptionValuesLink = new Guid("a6478e0b-6f10-4c36-b324-665b60a7a197");
		public static readonly Guid ProductsClassifierToProjectOptionValuesLink = new Guid("7d2adbf1-79b4-4dc4-bb27-b69824cabe57");
		public static readonly Guid ProductsInstances = new Guid("d86d4856-f285-438c-ba15-c049d9fcd92b");
		public static readonly Guid ProductsStructures = new Guid("968c28ef-f11a-4235-a79e-756045cd4742");
		public static readonly Guid ProjectManagement = new Guid("50ff73d9-a41f-40ec-8c85-adde124ae12b");
		public static readonly Guid ProjectManagementCommonParameters = new Guid("c03ea3fc-f22d-4750-ac19-abf24515cbc7");
		public static readonly Guid ProjectManagementControlPointParameters = new Guid("6fab97f8-5fe9-4028-bd24-e7953f489d53");
		public static readonly Guid ProjectOptionValueToProductOptionValueLink = new Guid("e3da3eda-95b8-4bba-9fc7-53d6d72735a9");
		public static readonly Guid ProjectOptionValues = new Guid("b045bd7b-48d6-446f-9e35-35676c80bba8");
		public static readonly Guid ProjectOptionValuesOptionsSetLink = new Guid("5e9a2b0a-5396-441b-bacb-9879c4137a4c");
		public static readonly Guid ProjectOptionValuesProjectOptionsLink = new Guid("1192edc3-f850-40df-bd60-ba17642c0daf");
		public static readonly Guid ProjectOptions = new Guid("e9ff3fbc-bcb2-4c70-af8b-b521c2fb09ce");
		public static readonly Guid ProjectOptionsProductOptionsLink = new Guid("d47b7d94-ae22-41a3-b435-83e6a67c0077");
		public static readonly Guid ProjectOptionsToOptionsSetLink = new Guid("4f3f6382-7ad1-4d89-9f43-7eebf943e8ee");
		public static readonly Guid ProjectResourceStylePlanningCategoryLink = new Guid("2c340ac7-c990-4ce1-aa28-2b454fa4da73");
		public static readonly Guid ProjectResourceStyles = new Guid("f55190b7-b9b9-4c82-a842-521ed665217f");
		public static readonly Guid ProjectStyles = new Guid("97c3c793-aaf2-4cd5-982f-0f03776e193c");
		public static readonly Guid Projects = new Guid("98f1713a-3ece-4f35-b607-11442670ca69");
		public static readonly Guid ProjectsDependencies = new Guid("64b460ed-9a8f-4893-a755-db6eff615ba9");
		public static readonly Guid RegistrationJournal = new Guid("10187509-d5cd-498e-9a21-36a4b46aac3d");
		public static readonly Guid Remarks = new Guid("b691d154-ae88-43cb-82d2-ca3986cbd93f");
		public static readonly Guid ReportGenerators = new Guid("e60b04e2-984e-4ce2-b658-a7f1f9144e56");
		public static readonly Guid Reports = new Guid("1741da11-b24b-423d-9176-6f6ba1c1b683");
		public static readonly Guid Resources = new Guid("42356442-4560-4d20-ad49-6f550cdd43cc");
		public static readonly Guid ResourcesUsed = new Guid("49955164-73ba-466b-81a8-3ec13b5a03af");
		public static readonly Guid ResourcesUsedPlanningCategoryLink = new Guid("9f1f5958-836f-430e-8f57-f1dc7a1d5bf7");
		public static readonly Guid RestrictiveLists = new Guid("6e9e2d2f-f9dd-4e3d-9e38-76cd5683b7f2");
		public static readonly Guid RevisionNamingRules = new Guid("7269879f-8fa0-4589-8889-fe8ee8f7f5b0");
		public static readonly Guid SchedulingPlans = new Guid("80727842-a7d8-4c30-b2d2-d7f5345a6a19");
		public static readonly Guid SchedulingTasks = new Guid("21ed32f8-fdc7-4611-b7a3-45e3c2adf045");
		public static readonly Guid SearchQueries = new Guid("c6a256ee-09a8-41f1-b166-3f6a936bc146");
		public static readonly Guid ServerDataTransfers = new Guid("025f4183-c3af-405a-93f9-094622b750ea");
		public static readonly Guid StandartPruducts = new Guid("2f8ad5d0-4b4e-4632-a2db-7dfd0c3df24d");
		public static readonly Guid StructureTypes = new Guid("0658fddd-9b96-4da9-ae79-d28996dc2004");
		public static readonly Guid StructureVariants = new Guid("718dd2e8-9e43-4d65-ad05-1540ef1d7495");
		public static readonly Guid Tasks = new Guid("c0b74375-4972-4e06-bf8a-1cb7ae53a2a7");
		public static readonly Guid TechnologicalParameters = new Guid("6b499c3f-be25-494f-ba9c-e6d0373961c9");
		public static readonly Guid TechnologicalProcesses = new Guid("7f427240-61c2-414e-9b3d-d839d79e36f4");
		public static readonly Guid TenantUsers = new Guid("abf60452-0629-4cc8-bba4-c3f18c89a5db");
		public static readonly Guid TypicalConfigurationSettings = new Guid("735b977f-4a10-4c32-b4c0-a25190faa0c3");
		public static readonly Guid Units = new Guid("44f4878b-f8cd-49df-8fd3-fe519031b7ce");
		public static readonly Guid UserDialogs = new Guid("31b162b7-89ac-4098-ad24-b724c35420bc");
		public static readonly Guid UserParameters = new Guid("0036eed1-603a-4adc-9795-39137ebba2ab");
		public static readonly Guid Users = new Guid("3fd390dd-56a3-4be1-a191-e03161cd8532");
		public static readonly Guid WebServices = new Guid("a721483a-b987-4ac7-bb85-9e375e9a077a");
		public static readonly Guid WorkTimeSchedule = new Guid("62adac50-2abb-48c8-af2b-fe4859ac530a");
		public static readonly Guid Workflow = new Guid("14d5d883-9078-40c2-9c8f-feddcda8d5ee");

		private static readonly HashSet<Guid> _all = new HashSet<Guid>(typeof(SystemParameterGroups)
			.GetFields(BindingFlags.Public | BindingFlags.Static)
			.Where(f => f.FieldType == typeof(Guid))
			.Select(f => (Guid)f.GetValue(null)));

		public static bool IsSystemParameterGroup(Guid guid)
		{
			return _all.Contains(guid);
		}
	}
}
