/*
 * Seeds the legacy mapping for the city group: one group keyed by OldGroupsGuid.City_CRM, six
 * parameter rows tied to that group's PK, and one class row. Parameter and class rows are written
 * only when the inherited legacyParameters or legacyClasses reports Created.
 */
namespace SelroLia.DOCs.Converter.Legacy
{
	   using System;
	
	using SelroLia.Common;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Converter;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Converter.OldDatabaseMetods;
	
	internal class City : LegacyGroups
	{
		public City(DatabaseGateway database)
			: base(database)
		{
		}
		
		public City(DatabaseSession DestinationDatabaseSession)
			: base(DestinationDatabaseSession)
		{
		}
		
		#region Реализация LegacyGroups
		
		public override void CreateDefaults()
		{
			// City_CRM fills the first three constructor arguments and the group uses
			// SourceImport.auto; every parameter row below reads its PK, so the group must be
			// inserted first.
			LegacyGroup cityGroup = Insert(new LegacyGroup(OldGroupsGuid.City_CRM, OldGroupsGuid.City_CRM, OldGroupsGuid.City_CRM, 0, SourceImport.auto));
			
			if (legacyParameters.Created)
			{
				legacyParameters.Insert(OldGroupsGuid.City_CRM, new Guid("2E846EE7-E80D-4B18-B39F-D33E57A0B135"), new Guid("2E846EE7-E80D-4B18-B39F-D33E57A0B135"), OldGroupsGuid.City_CRM, cityGroup.PK, SourceImport.auto, 0);
				// This row and the next two map the first GUID to a separate second one; the first
				// row and the last two reuse the same GUID for both.
				legacyParameters.Insert(OldGroupsGuid.City_CRM, new Guid("889A1EB9-C34E-4B21-AD2E-4AA57D270C32"), new Guid("615379d1-8663-4617-85d2-268ecbdc85dc"), OldGroupsGuid.City_CRM, cityGroup.PK, SourceImport.auto, 0);
				legacyParameters.Insert(OldGroupsGuid.City_CRM, new Guid("DB17DC0F-9179-4260-B11F-0D561E475BDF"), new Guid("76726030-a14c-4e07-bc58-131c5a2cdcf3"), OldGroupsGuid.City_CRM, cityGroup.PK, SourceImport.auto, 0);
				legacyParameters.Insert(OldGroupsGuid.City_CRM, new Guid("A2A64938-E4EB-42C6-A336-96BAEE14DCA4"), new Guid("e848e17e-fc09-44c4-953b-6c657ff53770"), OldGroupsGuid.City_CRM, cityGroup.PK, SourceImport.auto, 0);
				legacyParameters.Insert(OldGroupsGuid.City_CRM, new Guid("9CD4FB1C-BCE2-43A4-8580-201D733CF5B1"), new Guid("9CD4FB1C-BCE2-43A4-8580-201D733CF5B1"), OldGroupsGuid.City_CRM, cityGroup.PK, SourceImport.auto, 0);
				legacyParameters.Insert(OldGroupsGuid.City_CRM, new Guid("AF99358B-1F4C-428F-B99B-53EF40656452"), new Guid("AF99358B-1F4C-428F-B99B-53EF40656452"), OldGroupsGuid.City_CRM, cityGroup.PK, SourceImport.auto, 0);
			}
			
			if (legacyClasses.Created)
			{
				// The class row switches to SourceImport.intoExisting while the group and its
				// parameters use auto, and passes City_CRM as both of its first two arguments.
				legacyClasses.Insert(OldGroupsGuid.City_CRM, OldGroupsGuid.City_CRM, new Guid("95507EA1-1327-4352-A154-28EBDE69FC04"), OldGroupsGuid.City_CRM, SourceImport.intoExisting, 1);
			}
		}
		#endregion Реализация LegacyGroups
	}
}
