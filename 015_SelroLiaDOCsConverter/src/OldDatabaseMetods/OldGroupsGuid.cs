using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.Legacy;

namespace SelroLia.DOCs.Converter.OldDatabaseMetods
{
	/// <summary>
	/// Guids of the old (DOCs 11) database's groups (ParPlaces.ObjID) that the import names, and the
	/// rules the import applies to them. The old database's system references carry the guids of
	/// the current system references (SystemParameterGroups); the other groups' guids are this
	/// build's own (version 5 UUIDs of the member's full name).
	/// </summary>
	public static class OldGroupsGuid
	{
		public static readonly Guid Accounts_CRM = new Guid("4f292dd2-bd9b-5c61-a7dd-aad44e5c1b06");
		public static readonly Guid Actions_CRM = new Guid("0414f60d-c994-540b-900c-129f3f67c999");
		public static readonly Guid Agreements_CRM = new Guid("9fabfdcf-b73d-59b1-b5b7-3c46a7f67e1d");
		public static readonly Guid Agreements_CRM_trial = new Guid("01a5258d-8d56-5f87-a3f6-c7abb64fb0c9");
		public static readonly Guid BuisinessProposal_CRM = new Guid("fac60493-d3fd-58db-8d6a-dc5013d8e4a2");
		public static readonly Guid ChangingNotice = new Guid("c2a69492-ad16-5253-bb5f-0e95b854eac0");
		public static readonly Guid City_CRM = new Guid("df924223-3d4f-5ca2-89ca-b103e8a3f958");
		public static readonly Guid ClassObjects = new Guid("195226d8-d3fc-5073-828d-ff7570538dd8");
		public static readonly Guid Companies_CRM = new Guid("883bfe76-f786-505b-a5e0-31f64c34b674");
		public static readonly Guid Contact_CRM = new Guid("0db6637a-3816-5a71-b6f1-8f6395c36459");
		public static readonly Guid Delivery_CRM = new Guid("a0718d89-0d35-55b8-93aa-dd692ac2bdda");
		public static readonly Guid DemoDisks_CRM = new Guid("ffc001eb-e23f-5d81-928a-f7c965d4d0bd");
		public static readonly Guid Distributors = new Guid("4c6a444e-35f9-55dc-9813-aa0e199da0c9");
		public static readonly Guid DocMainParams = new Guid("3eff9eb0-e734-5b58-aae0-ebe781636fc4");
		public static readonly Guid DocOfficeParams = new Guid("3bc3b4e1-6649-5c9b-8503-5ba4b98ba55f");
		public static readonly Guid DocOriginalValidity = new Guid("1b235837-f653-5f0f-b113-fe55ad6134c9");
		public static readonly Guid DocPaperPars = new Guid("05b7dd8b-eac4-5c0d-bc7a-ae53b998ed0f");
		public static readonly Guid DocSignatures = new Guid("8b731975-61d1-507f-9d54-880d1fbbd76d");
		public static readonly Guid DocTypes = new Guid("08fbf97b-ece2-50e5-8102-112cc971845d");
		public static readonly Guid DocVariant = new Guid("c5d56ff6-137a-5c93-a1f7-0624806ac403");
		public static readonly Guid Drafts = new Guid("c785b92f-2b5c-5efc-8553-8a698b38b811");
		public static readonly Guid FirmwareKeys_CRM = new Guid("5117936c-8d0a-57f8-ac96-8408072ff2c8");
		public static readonly Guid FirmwareProducts_CRM = new Guid("7b9ff4a1-c8d1-5e04-9233-e9525fff6d9e");
		public static readonly Guid GetDocLog = new Guid("f06e3ff6-f558-50c8-8103-2b40f291dd83");
		public static readonly Guid Holdings_CRM = new Guid("48af77bd-f74d-5c28-b4d3-18f228aea1d6");
		public static readonly Guid Information_CRM = new Guid("aa87d46f-a590-5860-9081-c0adc8fa2f6f");
		public static readonly Guid Information_Contact_CRM = new Guid("e44f8355-a009-5082-8c3d-4e1c04883ed8");
		public static readonly Guid Information_Holding_CRM = new Guid("79cece6e-9f4d-56a4-86a2-b5758c23d005");
		public static readonly Guid Information_Interest_CRM = new Guid("e01dc22a-d1bc-5160-a059-780fd02dfd6c");
		public static readonly Guid Information_Partner_CRM = new Guid("54287708-b7e6-5205-b246-93902f6d0258");
		public static readonly Guid Interests_CRM = new Guid("168d1ad8-350b-5eb7-8558-118673dfe2e0");
		public static readonly Guid Keys_CRM = new Guid("f2466aa6-dea1-5ece-8622-657253fab42d");
		public static readonly Guid MaterialNomenclature = new Guid("2ecdf7c7-4b32-507c-a00d-1a1e61b5ca2e");
		public static readonly Guid MessageInfo = new Guid("fc23a43c-0def-548e-aa1c-ff8c9674817a");
		public static readonly Guid NFCObjectType = new Guid("f24c7218-751c-55a3-8d2c-52e3db566cbb");
		public static readonly Guid NFCObjectTypeLink = new Guid("75b00473-ce69-5fa5-aae3-afc735ebb5f2");
		public static readonly Guid NFCRegLinkTable = new Guid("7e03b64b-ca97-54ae-af3b-22f467cda214");
		public static readonly Guid NFCRegTable_New = new Guid("d819c726-dc24-58c6-9bb9-7b250f75d8b6");
		public static readonly Guid Partners_CRM = new Guid("934d8ff8-d7a1-5356-bbe8-a138660f043c");
		public static readonly Guid Opportunity_CRM = new Guid("a02aefe9-71c0-5dbe-a7d6-307a276807b3");
		public static readonly Guid Posts = new Guid("6944a366-6391-5d54-91b6-9b156a711314");
		public static readonly Guid Productions = new Guid("7df7d59b-85a0-5bff-9063-c3acfff38817");
		public static readonly Guid RefrenceStatus = new Guid("ad0e38b0-c006-513f-a605-2578cdf29d93");
		public static readonly Guid ReplacedTP = new Guid("d7488404-2129-51aa-93f9-add04014a9c0");
		public static readonly Guid Sellers_CRM = new Guid("20f93c55-6734-5ba8-84e3-309690cc6131");
		public static readonly Guid Signatures = new Guid("66187db9-1449-5291-884b-e6e1c21a1b9a");
		public static readonly Guid StructuralUnits = new Guid("e89fb9df-1566-5c55-ac61-602a2e326ffe");
		public static readonly Guid TechnologicalConditions = new Guid("7bbf779a-0bef-5cf4-a3a3-6e7b62a0d808");
		public static readonly Guid TechnologicalEquipment = new Guid("fbe23793-54e7-5193-801a-366477795bc8");
		public static readonly Guid TechnologicalInstructions = new Guid("dd219816-23cb-5f06-9037-fb4c99cb10de");
		public static readonly Guid TechnologicalProcessingModes = new Guid("2c0a16bc-df31-507e-a479-558d81e16356");
		public static readonly Guid UnitsTypes = new Guid("e1cc1c85-cb90-501f-a9d6-b4656b659b1b");

		/// <summary>
		/// A system reference of the old database: its structure goes into the current system
		/// reference of the same guid (structural units into Users).
		/// </summary>
		public static bool IsSystemReference(Guid groupGuid)
		{
			return SystemParameterGroups.IsSystemParameterGroup(groupGuid) || groupGuid == StructuralUnits;
		}

		/// <summary>
		/// Links to a group that the import moves into another group point at that group.
		/// </summary>
		public static Guid RemapLink(Guid groupGuid)
		{
			if (groupGuid == StructuralUnits)
				return SystemParameterGroups.Users;
			return groupGuid;
		}

		/// <summary>
		/// Groups whose data the import never carries over: the document log and the status and
		/// signature tables, which the current database keeps by its own means.
		/// </summary>
		public static bool ExcludeFromImport(Guid groupGuid)
		{
			return groupGuid == GetDocLog || groupGuid == RefrenceStatus || groupGuid == Signatures;
		}

		/// <summary>
		/// A user reference may be turned into a list; system references and the document
		/// tables may not.
		/// </summary>
		public static bool ConvertibleToList(Guid groupGuid)
		{
			return !IsSystemReference(groupGuid) && groupGuid != DocMainParams && groupGuid != DocOfficeParams
				&& groupGuid != DocPaperPars && groupGuid != DocSignatures && groupGuid != MessageInfo;
		}

		/// <summary>
		/// How a group found under a parent is imported by default: into the existing system
		/// reference under a system reference, otherwise on its own.
		/// </summary>
		public static SourceImportRec DefaultImportType(Guid parentGuid)
		{
			return IsSystemReference(parentGuid) ? SourceImport.intoExisting : SourceImport.auto;
		}

		/// <summary>
		/// Objects of system references already exist in the destination: they are found through
		/// the legacy map, not created.
		/// </summary>
		public static bool FindObjectstTroughLegacy(Guid groupGuid)
		{
			return IsSystemReference(groupGuid);
		}

		/// <summary>
		/// Groups whose objects the default maps (LegacyObjects) name one by one.
		/// </summary>
		public static bool UseLegacyObjects(Guid groupGuid)
		{
			return groupGuid == UnitsTypes || groupGuid == DocTypes || groupGuid == RefrenceStatus;
		}

		/// <summary>
		/// Tables of typical designations: their classes are read from the table itself.
		/// </summary>
		public static bool IsSpecialTypeTable(Guid groupGuid, out string refTable)
		{
			refTable = null;
			if (groupGuid != DocTypes)
				return false;
			refTable = "DocTypes";
			return true;
		}

		/// <summary>
		/// Tables of the old database that have no primary key column of their own.
		/// </summary>
		public static bool IsTablesHasNoPKField(Guid groupGuid)
		{
			return groupGuid == NFCRegLinkTable || groupGuid == NFCObjectTypeLink;
		}

		/// <summary>
		/// The source column of a parameter in the select list of its table.
		/// </summary>
		public static string Concat(Guid parameterGuid, string fieldName, string tableAlias)
		{
			return string.Format("{0}.[{1}]", tableAlias, fieldName);
		}
	}

	/// <summary>
	/// Objects of the old database that the import names: the stage scheme it gives the imported
	/// stages (this build's own guid) and the old stages' and classes' guids.
	/// </summary>
	public static class OldObjectsGuid
	{
		public static readonly Guid DefaultOldStagesScheme = new Guid("f28be8af-7d6b-5e45-a05c-16d30186d388");

		/// <summary>
		/// The destination stage of an old stage: stages keep their guids.
		/// </summary>
		public static Guid CompareStageGuid(Guid oldStageGuid)
		{
			return oldStageGuid;
		}

		/// <summary>
		/// Classes that stand for the old database's node types (the source class is a group):
		/// they get a new id in the destination.
		/// </summary>
		public static bool IsNodeType(Guid sourceClassGuid)
		{
			return sourceClassGuid != Guid.Empty && SystemParameterGroups.IsSystemParameterGroup(sourceClassGuid);
		}
	}
}
