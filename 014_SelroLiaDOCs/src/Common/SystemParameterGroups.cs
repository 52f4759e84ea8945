/*
 * Holds the fixed Guid ids of the system parameter groups as public static readonly fields and
 * answers whether a given Guid is one of them. The lookup set is built by reflection over the
 * class's own public static Guid fields when the type is first used, so declaring a field is all
 * it takes to register an id. The set is filled once and only read afterwards, and the order of
 * the fields matters only in relation to that set, as noted where it is declared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Unique ids of the system references (parameter groups) that the server creates in every
	/// database and that code finds by id: Users, Files, Documents, Nomenclature and the others.
	/// Where the product's reference classes already name a reference's id (remarks and their
	/// dependencies, credentials, orders, restrictive lists...), the same id is used here.
	/// </summary>
	public static class SystemParameterGroups
	{
		/// <summary>
		/// Each id is parsed from its string by the Guid constructor while the type initializer
		/// runs. A malformed string would throw FormatException there, and callers would see it as
		/// a TypeInitializationException on their first use of any member of this class, including
		/// IsSystemParameterGroup.
		/// </summary>
		public static readonly Guid Agreements = new Guid("CC3D9F0A-C52D-5A84-91EB-2EB7912AAFD8");

		public static readonly Guid ApplicabilityInProducts = new Guid("632564AC-8002-5A09-910C-A3E12782CBFC");

		public static readonly Guid ApplicabilityRecords = new Guid("2FC4E96C-5327-5A9C-BFC7-123911610AE0");

		public static readonly Guid AutorunMacro = new Guid("40D50310-0233-57AD-A0F0-ADF76BCB0098");

		public static readonly Guid Batches = new Guid("FF0D484F-AD77-5812-8731-82B92CB97C25");

		public static readonly Guid BomSections = new Guid("012510C0-071A-5ED8-B7D1-44B45FC882A4");

		public static readonly Guid CachingFileServers = new Guid("56E36883-545B-5A93-832D-988C7BF90390");

		public static readonly Guid Calendar = new Guid("29FA5897-ADCD-5D40-8C02-EC759F00F067");

		public static readonly Guid Certificates = new Guid("0EE2532E-6936-57DA-ADC7-1CFE4FDEE5C7");

		public static readonly Guid CharacteristicGroupObjects = new Guid("B406B83E-DB78-5279-B421-BD156CAA3A38");

		public static readonly Guid CharacteristicObjects = new Guid("C5C97411-4F7C-51E5-BB5A-56361E6DF3C2");

		public static readonly Guid Classifiers = new Guid("C337187C-D51A-5764-8568-C5B9E07512E3");

		public static readonly Guid ClassifiersCodeElements = new Guid("EDC1C4BA-3C96-5E55-A9C7-1A21AADA3AB6");

		public static readonly Guid ConfigurationCriterias = new Guid("48990CD3-BCBD-531B-823A-0E1316E68EFB");

		public static readonly Guid Configurators = new Guid("42581D4C-60C7-559C-BF85-1B859B6467B6");

		public static readonly Guid Coordinate = new Guid("F15C33F4-1AA8-5C94-96ED-4FBD820D42BF");

		public static readonly Guid CredentialBusinessProcess = new Guid("EFDFA857-439A-5411-A8BF-582062FD28E4");

		public static readonly Guid CredentialOwnerUsers = new Guid("8849B150-4DD9-5B98-89C1-D916F6757738");

		public static readonly Guid CredentialTargets = new Guid("EBE1F5D5-5057-5AD1-9206-629D4F984D39");

		public static readonly Guid CredentialTargetsObjectsLink = new Guid("AFE54F35-BBA0-5F59-9FAA-AF8A8A80B103");

		public static readonly Guid CredentialTenants = new Guid("C4D72D74-D80A-5131-885C-E8FEC827DEF1");

		/// <summary>
		/// Some ids are written in lower-case hex. Guid parsing ignores case, so this value equals
		/// the same digits written in upper case, and lookups and comparisons do not depend on how
		/// the string is written here. Guid.ToString prints lower-case digits either way.
		/// </summary>
		public static readonly Guid Credentials = new Guid("56704d36-af57-4d74-8ca9-8dcde81806fc");

		public static readonly Guid DataModels = new Guid("2D756409-6922-5FD9-9492-20CE593B0B21");

		public static readonly Guid DependencyRemarks = new Guid("d615a9f7-f90c-425c-b92b-4bd9780db3d1");

		public static readonly Guid DesignContexts = new Guid("4DABE05B-3FC5-5136-B721-38D3EEBBFF17");

		/// <summary>
		/// Two fields holding the same value would both be accepted, and the set would keep a
		/// single entry. Nothing here reports such a duplicate, so a copied id line only shows up
		/// by reading the values.
		/// </summary>
		public static readonly Guid Documents = new Guid("4BCAD66F-D4AD-5DDF-BB05-42CBA5F813B5");

		public static readonly Guid FileServers = new Guid("1CC5FC85-72CA-532F-AD6E-ABFF2E031CB2");

		public static readonly Guid Files = new Guid("12048F84-B813-55EC-8F2E-418CA5C2CB7F");

		public static readonly Guid Folders = new Guid("5BC63CE8-493A-52C6-9405-5CEEB5A97B85");

		public static readonly Guid GlobalParameters = new Guid("BB9251C3-A77A-573B-93DA-1F60B5F54309");

		public static readonly Guid Icons = new Guid("3267AB86-F64A-5F4B-B174-416439BEF506");

		public static readonly Guid KnowledgeBase = new Guid("1ED21D65-19D3-5D43-986D-14D0459EF0C0");

		public static readonly Guid Libraries = new Guid("D03A3AE4-9D23-5B35-9307-6BA2696988DB");

		public static readonly Guid LibraryElementsUsageRules = new Guid("8ef1948c-b909-4e16-bbf3-c91d767b8551");

		public static readonly Guid Licenses = new Guid("3E8AC895-DFE7-5280-A38B-C9DE6D0849BD");

		public static readonly Guid MacroRunHistoryReference = new Guid("0BAA8DE6-9180-5ED1-9860-8AED6CDB3958");

		public static readonly Guid Macros = new Guid("B62DBEC0-49FF-5B94-B9FF-E43085D7516E");

		public static readonly Guid MasterDataBindings = new Guid("94271B79-EE37-5368-AA2C-EE5EDCA97978");

		public static readonly Guid MasterDataServers = new Guid("C8DBB22A-E7B9-507A-88CA-2833A52A685C");

		public static readonly Guid MasterDataTasks = new Guid("EAA048C8-A525-5671-BB8B-BC3F14249A87");

		public static readonly Guid Materials = new Guid("D0E82C3C-E42D-5804-8DBF-D0B6C1854501");

		public static readonly Guid MaterialsMark = new Guid("9309C096-D213-53A8-9C16-E1F7DE5D67F3");

		public static readonly Guid MaterialsMarkPhysicalProperties = new Guid("B2E89FAC-BCFB-55D2-B71C-908ADD0381CA");

		public static readonly Guid MaterialsVisualProperties = new Guid("340A21CA-4192-5DCD-8ECF-80CF59F8B9E5");

		public static readonly Guid Messages = new Guid("5B4133EC-DFA0-5A3F-88FD-F5161655B94B");

		public static readonly Guid ModificationNotices = new Guid("AEA48D30-8D6F-5D8C-8D8A-5A2A6E19D4D3");

		public static readonly Guid NSIClassifier = new Guid("5E3C169B-D25F-5CCA-9C52-3BB6E4200639");

		public static readonly Guid NavigationPanel = new Guid("2FB55C2F-0C6D-5475-A675-F1E583C8934A");

		/// <summary>
		/// A new group id is added by declaring another public static readonly Guid field.
		/// Reflection picks it up for IsSystemParameterGroup with no further registration, as long
		/// as it is declared above _all.
		/// </summary>
		public static readonly Guid NomParametersSynchroReference = new Guid("0CC624AE-B443-43F7-A8C2-89570AF75530");

		public static readonly Guid Nomenclature = new Guid("F366817C-228D-5550-9A69-A1EB0084F31C");

		public static readonly Guid NomenclatureHierarchy = new Guid("3C0F6525-B782-5707-81CF-A6685B97C931");

		public static readonly Guid NomenclatureHierarchyCoordinates = new Guid("3DBA5BA9-F32A-5F97-B1B4-22ECC3C99E77");

		public static readonly Guid OfficeDocuments = new Guid("3E98A7B9-41EB-5B50-95AA-690CA3BEB23C");

		public static readonly Guid OptionRecords = new Guid("3BD1F19C-9CBA-5C1D-BFC9-4CD490B19A63");

		public static readonly Guid OptionsSet = new Guid("C1726975-FACC-520C-958D-ED525CD619D5");

		public static readonly Guid OptionsSetProductsClassifierLink = new Guid("E25FF095-C984-51BA-A6F5-2F3BEE9F8E55");

		public static readonly Guid Orders = new Guid("55dc667d-20a2-495a-b587-57de425477aa");

		public static readonly Guid OrdersPositions = new Guid("7C98E911-1D6E-56B0-8C07-FAA6254443D5");

		public static readonly Guid PhysicalStructure = new Guid("fb3d1a16-cbd4-44f4-8e86-68e6deafcbd9");

		public static readonly Guid PlanningCategories = new Guid("35118503-e2a2-4c68-a095-b54446c0edb6");

		public static readonly Guid ProcedureDialogs = new Guid("EEA31B01-66DF-5BBA-BA07-558B2A3C62E3");

		public static readonly Guid Procedures = new Guid("2C79B552-9E4C-5C63-A309-904A377A23F7");

		public static readonly Guid Processes = new Guid("9EA97802-AEE0-58D7-BC62-10F46B2274D4");

		public static readonly Guid ProductCategories = new Guid("733A0945-CFC7-5F8A-AEED-8D938FF12E46");

		public static readonly Guid ProductDesignNumbers = new Guid("65E670B0-63D7-545C-B64E-06C2FA3BF94D");

		public static readonly Guid ProductOptionValues = new Guid("40995505-A7BF-56A5-93F1-8581706F1783");

		public static readonly Guid ProductOptionValuesToOptionLink = new Guid("F594FE03-3F38-5572-A619-2E6EB5240FE5");

		public static readonly Guid ProductOptions = new Guid("E8ED9FEA-9086-54A2-81B5-8B30A64810DC");

		public static readonly Guid ProductsClassifier = new Guid("4206F8DA-6F23-5E6E-81EE-206469DBD9D9");

		public static readonly Guid ProductsClassifierOptions = new Guid("7713E62C-6C77-5FAC-A728-E449CFD2762C");

		public static readonly Guid ProductsClassifierOptionsToOptionLink = new Guid("DCE998F2-5FDD-59CE-8BD0-970F1E94C8CE");

		public static readonly Guid ProductsClassifierOptionsToOptionValuesLink = new Guid("0A437FC7-8AA5-5359-8988-E36549174CD0");

		public static readonly Guid ProductsClassifierToProjectOptionValuesLink = new Guid("EF18F66C-0923-5D78-9195-5B197601B2C7");

		public static readonly Guid ProductsInstances = new Guid("b8245afd-eb33-4eb8-a39a-e2699617fbee");

		public static readonly Guid ProductsStructures = new Guid("EEC95010-8AA6-5CC3-A966-6C5BAFFBA05F");

		public static readonly Guid ProjectManagement = new Guid("86EF25D4-F431-4607-BE15-F52B551022FF");

		public static readonly Guid ProjectManagementCommonParameters = new Guid("799A11DF-0039-5C7C-A674-5314A9BF3B38");

		public static readonly Guid ProjectManagementControlPointParameters = new Guid("6DF99333-0130-5B3A-8AB3-BABF6F2B5BA3");

		public static readonly Guid ProjectOptionValueToProductOptionValueLink = new Guid("DFC11A42-FD8E-5F7C-86E1-CEB638CFE1D0");

		public static readonly Guid ProjectOptionValues = new Guid("017B16E6-185B-55A9-9F64-6DE14149A9B1");

		public static readonly Guid ProjectOptionValuesOptionsSetLink = new Guid("767CD29F-2C76-5830-95D2-FFBBAA9BEB52");

		public static readonly Guid ProjectOptionValuesProjectOptionsLink = new Guid("040AB093-77F4-50B8-8236-F5ADE4D3C485");

		public static readonly Guid ProjectOptions = new Guid("75B6EC51-0DF9-518F-B73E-6C1F2B70C74D");

		public static readonly Guid ProjectOptionsProductOptionsLink = new Guid("629E983F-A8D4-5887-9377-B7F4ACFB238C");

		public static readonly Guid ProjectOptionsToOptionsSetLink = new Guid("FA10D83F-B62E-500A-AFF7-09A694648D40");

		/// <summary>
		/// Fields are kept in ordinal order of their names, so upper-case letters sort before
		/// lower-case ones. That is why this name comes before ProjectResourceStyles. The order has
		/// no effect on the lookup, but it helps to find an existing name before adding one.
		/// </summary>
		public static readonly Guid ProjectResourceStylePlanningCategoryLink = new Guid("BEF233E6-E104-5C7D-B7BA-F00B07E2D5FF");

		public static readonly Guid ProjectResourceStyles = new Guid("0E0B809A-9751-5247-AA5D-B375C07E9411");

		public static readonly Guid ProjectStyles = new Guid("170DE354-37FC-5BEC-B066-6F03900B1A90");

		public static readonly Guid Projects = new Guid("90E3053C-A5FB-5C4B-B0D0-1BC4C75B0283");

		public static readonly Guid ProjectsDependencies = new Guid("8F672443-BC1D-5C29-9EC5-F9C303043949");

		public static readonly Guid RegistrationJournal = new Guid("95A1A8D7-876C-529C-BAC2-62BAA19FC2E5");

		public static readonly Guid Remarks = new Guid("a34c879d-2855-480e-8fd2-24e96f5db1c6");

		public static readonly Guid ReportGenerators = new Guid("6B73250D-FCFE-56D6-9E54-E0A0E62886B6");

		public static readonly Guid Reports = new Guid("AA5D0914-14C9-5065-BCDD-E219C9A08E18");

		public static readonly Guid Resources = new Guid("F71C0929-6FC8-5168-B336-E8C587CF433B");

		public static readonly Guid ResourcesUsed = new Guid("3459a8fb-6bca-47ca-971a-1572b684e92e");

		public static readonly Guid ResourcesUsedPlanningCategoryLink = new Guid("83F063A6-2A79-5439-8697-12EF59B4BA53");

		public static readonly Guid RestrictiveLists = new Guid("d270a090-9195-4b9d-ac6a-fe96e534e055");

		public static readonly Guid RevisionNamingRules = new Guid("06DE7C0C-603C-5AB9-8FA9-2E5855DF6FB4");

		public static readonly Guid SchedulingPlans = new Guid("7BB0D90D-A2CE-59A3-8422-EE9DF5540514");

		public static readonly Guid SchedulingTasks = new Guid("373093CF-C790-5893-B792-8AD3474AF7FF");

		public static readonly Guid SearchQueries = new Guid("25A040FA-87F6-505D-AD32-6555F8843EBF");

		public static readonly Guid ServerDataTransfers = new Guid("2A1C10CE-BB92-54A0-91F0-E332D06ADB24");

		public static readonly Guid StandartPruducts = new Guid("B704DB99-2665-5F39-BF45-F0DAFDB562C0");

		public static readonly Guid StructureTypes = new Guid("9C7BDD8C-6107-595D-87C5-5BE5FE0690A3");

		public static readonly Guid StructureVariants = new Guid("5F1E4FCF-05C9-5788-8707-BCAB0E17849D");

		public static readonly Guid Tasks = new Guid("A1F06906-B083-5221-8B61-F2FE73478D7C");

		public static readonly Guid TechnologicalParameters = new Guid("1D06B13D-B5E1-56E0-BE4E-53EFEA093F73");

		public static readonly Guid TechnologicalProcesses = new Guid("0868DBFF-5042-5460-AF56-504EB9E22B9A");

		public static readonly Guid TenantUsers = new Guid("F45DCE88-E431-5DF9-A812-235FE447CC5A");

		public static readonly Guid TypicalConfigurationSettings = new Guid("2888F294-F915-51A1-ACAA-F08906DE9E55");

		public static readonly Guid Units = new Guid("0D347E7E-8295-5990-9A37-9AB3479B6AEC");

		public static readonly Guid UserDialogs = new Guid("DAC5DE86-3A87-528B-A344-25238358FFB4");

		public static readonly Guid UserParameters = new Guid("1A78CC76-8DD0-4263-98E7-D6525813E89C"); // the group SystemObjects.UserParameters names

		/// <summary>
		/// Comparing a reference's id with one of these fields uses Guid equality, which compares
		/// the 16 bytes of the value, not any particular string form.
		/// </summary>
		public static readonly Guid Users = new Guid("B39DB670-4A9D-5447-B310-3DBBBD3DA769");

		public static readonly Guid WebServices = new Guid("0788D65F-E8BC-5E41-B02D-055EA7ED93BA");

		public static readonly Guid WorkTimeSchedule = new Guid("ae95aab2-269a-4f4a-bbc6-23cfada9d2c6");

		/// <summary>
		/// This is the last id field. New ids belong above _all, because static initializers run in
		/// the order the fields are written.
		/// </summary>
		public static readonly Guid Workflow = new Guid("C94FD0E5-58F1-5A13-8068-227D063BE138");

		/// <summary>
		/// Gathers every public static field of type Guid in this class, the readonly ones
		/// included, and reads each value with GetValue(null). This runs in the type initializer
		/// after the field initializers above it. A Guid field declared below this line would still
		/// hold its default value when read here, so its real id would be missing from the set.
		/// Fields of other types, non-public fields and properties are not collected, so an id
		/// exposed in any of those ways is not recognised.
		/// </summary>
		private static readonly HashSet<Guid> _all = new HashSet<Guid>(typeof(SystemParameterGroups)
			.GetFields(BindingFlags.Public | BindingFlags.Static)
			.Where(f => f.FieldType == typeof(Guid))
			.Select(f => (Guid)f.GetValue(null)));

		/// <summary>
		/// True only when the Guid equals one of the id fields declared in this class. Any other
		/// value, including a group created at run time, gives false.
		/// </summary>
		public static bool IsSystemParameterGroup(Guid guid)
		{
			// A hash lookup, so the cost does not grow with the number of ids. The set is never
			// changed after the type initializer fills it.
			return _all.Contains(guid);
		}
	}
}
