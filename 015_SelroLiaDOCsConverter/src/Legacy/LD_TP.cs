/*
 * Seeds the fixed legacy mapping rows for the old group id
 * OldDatabaseMetods.OldGroupsGuid.ReplacedTP and for 23 child groups that name it as parent.
 * CreateDefaults first inserts the root group row, then each child group row, and after each group
 * insert it adds parameter rows that carry the PK that Insert just returned. Parameter rows are
 * written only when legacyParameters.Created is true, and class rows only when
 * legacyClasses.Created is true; group rows are written either way. Each parameter row needs its
 * group's PK, so a group must be inserted before its parameters.
 */
namespace SelroLia.DOCs.Converter.Legacy
{
	using System;

	/// <summary>
	/// Declares no fields of its own. It passes its constructor arguments to the base class and
	/// overrides CreateDefaults, so every row goes through the inherited Insert, legacyParameters
	/// and legacyClasses members.
	/// </summary>
	internal class LD_TP : LegacyGroups
	{
		/// <summary>
		/// Hands the DatabaseGateway unchanged to the base constructor; constructing the object
		/// does not itself call CreateDefaults.
		/// </summary>
		public LD_TP(Database.DatabaseGateway database) : base(database) { }
		/// <summary>
		/// Same as the gateway overload, but it takes the destination DatabaseSession instead;
		/// again only the base constructor runs.
		/// </summary>
		public LD_TP(Database.DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

		/// <summary>
		/// Runs as one straight pass with no loops, lookups or existence checks, so the order of
		/// calls here is the order in which rows reach the inherited Insert methods, and a repeated
		/// call leaves it to those methods to decide what happens. Worked count: with both Created
		/// flags false, only the 24 group Insert calls run; with both true, 24 group, 198 parameter
		/// and 20 class Insert calls run.
		/// </summary>
		public override void CreateDefaults()
		{
			// The root group row passes the ReplacedTP id in all three constructor arguments and
			// no trailing number, unlike the child groups. The local ReplacedTP keeps the returned
			// row, and its PK binds every root parameter row, including one written later inside
			// group8's block.
			var ReplacedTP = Insert(new LegacyGroup(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, OldDatabaseMetods.OldGroupsGuid.ReplacedTP, OldDatabaseMetods.OldGroupsGuid.ReplacedTP));
			// Guards only the root parameter rows. The group insert above has no guard, so when
			// legacyParameters.Created is false the root group row still exists but it gets none
			// of the 23 rows that follow.
			if (legacyParameters.Created)
			{
				// Each root parameter call passes ReplacedTP first and fourth, the same literal id
				// second and third, and the root row's PK last. The row is therefore tied to its
				// group both by the old id and by the key that Insert returned.
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("F97E40EA-3C79-4013-B1EA-383A2F09454D"), new Guid("F97E40EA-3C79-4013-B1EA-383A2F09454D"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("E7866276-CB71-4DE1-BD71-0F59E17861F1"), new Guid("E7866276-CB71-4DE1-BD71-0F59E17861F1"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("0AD5572C-157B-4353-A391-4AFABCDC5393"), new Guid("0AD5572C-157B-4353-A391-4AFABCDC5393"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("A2960139-26B8-4F3C-A2C0-81B3BB7E239E"), new Guid("A2960139-26B8-4F3C-A2C0-81B3BB7E239E"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("F8D05FC2-1F3D-4050-8CD5-9FB7F62C3FEE"), new Guid("F8D05FC2-1F3D-4050-8CD5-9FB7F62C3FEE"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("2C1E4991-B5C0-4E89-8D6F-5A29AA8ADD97"), new Guid("2C1E4991-B5C0-4E89-8D6F-5A29AA8ADD97"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("8DD107D9-44AE-4089-B552-CB023FB40855"), new Guid("8DD107D9-44AE-4089-B552-CB023FB40855"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("19477E46-238A-491B-8382-C1A37524C7DA"), new Guid("19477E46-238A-491B-8382-C1A37524C7DA"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("172BEBEE-CAD2-45C6-AE27-F1432D22DECF"), new Guid("172BEBEE-CAD2-45C6-AE27-F1432D22DECF"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("0BF265A3-6A4E-45F7-9CC3-C6543ECBEB46"), new Guid("0BF265A3-6A4E-45F7-9CC3-C6543ECBEB46"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("90538055-3793-4507-B93C-2869DCEEFD45"), new Guid("90538055-3793-4507-B93C-2869DCEEFD45"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("0E051DAC-FAF6-458F-AA28-4E4259610C22"), new Guid("0E051DAC-FAF6-458F-AA28-4E4259610C22"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("6B47AE92-1BF7-49D9-8E19-871AC2BDA89B"), new Guid("6B47AE92-1BF7-49D9-8E19-871AC2BDA89B"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("A8349054-6F27-48F7-80B1-2C9A726AB6EA"), new Guid("A8349054-6F27-48F7-80B1-2C9A726AB6EA"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("23B84C7B-134E-440B-99FC-DC94D2126DC0"), new Guid("23B84C7B-134E-440B-99FC-DC94D2126DC0"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("9D093088-DA35-4560-B964-76271B789084"), new Guid("9D093088-DA35-4560-B964-76271B789084"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("7A5B8F1D-0647-4AAB-9282-D058C4B51442"), new Guid("7A5B8F1D-0647-4AAB-9282-D058C4B51442"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("F597C905-2DD5-4215-A23E-6B4944D61AC2"), new Guid("F597C905-2DD5-4215-A23E-6B4944D61AC2"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("39DE012F-3A1C-45E1-B7F2-6188E99DA968"), new Guid("39DE012F-3A1C-45E1-B7F2-6188E99DA968"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("38C53CEE-B737-4B68-BD6D-6E53575F5BB6"), new Guid("38C53CEE-B737-4B68-BD6D-6E53575F5BB6"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("071E2209-139D-43B9-BFAE-4784DC8A97A1"), new Guid("071E2209-139D-43B9-BFAE-4784DC8A97A1"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("F97E40EA-3C79-4013-B1EA-383A2F09454D"), new Guid("F97E40EA-3C79-4013-B1EA-383A2F09454D"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
				// The last row in this block differs only in passing SourceImport.auto explicitly;
				// the 22 calls above it pass no SourceImport argument.
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("02629345-F5D8-4E90-9750-1854AB56C1E2"), new Guid("02629345-F5D8-4E90-9750-1854AB56C1E2"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK, SourceImport.auto);
			}
			// This class guard is not nested inside the parameter guard. The root class row can
			// therefore be written even when legacyParameters.Created is false, whereas every
			// child group puts its class insert inside its parameter block.
			if (legacyClasses.Created)
			{
				// The root class call takes four arguments: ReplacedTP, a literal id twice, then
				// ReplacedTP again. It passes no PK, no SourceImport value and no trailing 0,
				// unlike the child-group class calls further down.
				legacyClasses.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("376D88A3-60EB-409E-AFCD-DA75231C05F4"), new Guid("376D88A3-60EB-409E-AFCD-DA75231C05F4"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP);
			}

			// First child group. Its own id fills the first two constructor arguments, ReplacedTP
			// is passed as the parent, and a trailing 1 appears here and on all 22 later child
			// groups. The result is kept in group1 because its PK is stamped on each row in the
			// block below.
			var group1 = Insert(new LegacyGroup(new Guid("AAC53133-7A59-4787-82C8-214979869704"), new Guid("AAC53133-7A59-4787-82C8-214979869704"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Group1's 7 parameter rows and its class row both sit inside this guard. When
			// legacyParameters.Created is false, the group row above is all that group1 receives.
			if (legacyParameters.Created)
			{
				// Child parameter rows follow the root pattern: the group's id first and fourth, a
				// literal id twice in the middle, and then the group's PK. Here that is group1.PK.
				legacyParameters.Insert(new Guid("AAC53133-7A59-4787-82C8-214979869704"), new Guid("2A5E17E6-A1E7-4B00-97C8-E23941D6DB14"), new Guid("2A5E17E6-A1E7-4B00-97C8-E23941D6DB14"), new Guid("AAC53133-7A59-4787-82C8-214979869704"), group1.PK);
				legacyParameters.Insert(new Guid("AAC53133-7A59-4787-82C8-214979869704"), new Guid("9CE62A95-6284-481C-B49C-BC93641E59B2"), new Guid("9CE62A95-6284-481C-B49C-BC93641E59B2"), new Guid("AAC53133-7A59-4787-82C8-214979869704"), group1.PK);
				legacyParameters.Insert(new Guid("AAC53133-7A59-4787-82C8-214979869704"), new Guid("120D628C-C31A-45D9-A82F-B65DC0E96691"), new Guid("120D628C-C31A-45D9-A82F-B65DC0E96691"), new Guid("AAC53133-7A59-4787-82C8-214979869704"), group1.PK);
				legacyParameters.Insert(new Guid("AAC53133-7A59-4787-82C8-214979869704"), new Guid("A103C4B2-D219-4FE4-BB93-D60571207396"), new Guid("A103C4B2-D219-4FE4-BB93-D60571207396"), new Guid("AAC53133-7A59-4787-82C8-214979869704"), group1.PK);
				legacyParameters.Insert(new Guid("AAC53133-7A59-4787-82C8-214979869704"), new Guid("896C2959-F268-4A66-914C-321948A91AFE"), new Guid("896C2959-F268-4A66-914C-321948A91AFE"), new Guid("AAC53133-7A59-4787-82C8-214979869704"), group1.PK);
				legacyParameters.Insert(new Guid("AAC53133-7A59-4787-82C8-214979869704"), new Guid("2A5E17E6-A1E7-4B00-97C8-E23941D6DB14"), new Guid("2A5E17E6-A1E7-4B00-97C8-E23941D6DB14"), new Guid("AAC53133-7A59-4787-82C8-214979869704"), group1.PK);
				legacyParameters.Insert(new Guid("AAC53133-7A59-4787-82C8-214979869704"), new Guid("9CE62A95-6284-481C-B49C-BC93641E59B2"), new Guid("9CE62A95-6284-481C-B49C-BC93641E59B2"), new Guid("AAC53133-7A59-4787-82C8-214979869704"), group1.PK);
				// Because this check is nested, a child's class row needs both flags to be true.
				// Example: with legacyClasses.Created true and legacyParameters.Created false, the
				// root still gets its class row from the unnested check, but group1 gets only its
				// group row.
				if (legacyClasses.Created)
				{
					// Child class calls pass the group id first, second and fourth, a lowercase
					// literal id third that differs for each group, and then SourceImport.auto and
					// 0. No group PK is passed to legacyClasses.Insert.
					legacyClasses.Insert(new Guid("AAC53133-7A59-4787-82C8-214979869704"), new Guid("AAC53133-7A59-4787-82C8-214979869704"), new Guid("b9c30a5b-77ff-4e0c-97b0-1defb7c53bef"), new Guid("AAC53133-7A59-4787-82C8-214979869704"), SourceImport.auto, 0);
				}
			}

			// Second child group, built like group1 with ReplacedTP as parent and the trailing 1;
			// group2 holds the returned row for the rows below.
			var group2 = Insert(new LegacyGroup(new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Covers 5 parameter rows and the class row for group2. Both are skipped together when
			// legacyParameters.Created is false.
			if (legacyParameters.Created)
			{
				// Every row in this block carries group2.PK, never group1.PK. Each block refers
				// only to its own group variable, so moving a block keeps its rows attached
				// correctly as long as the group insert stays first.
				legacyParameters.Insert(new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), new Guid("E05E8CF3-79C8-4054-B5C6-4B638D99EE7F"), new Guid("E05E8CF3-79C8-4054-B5C6-4B638D99EE7F"), new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), group2.PK);
				legacyParameters.Insert(new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), new Guid("CAE70B06-47A7-4C52-B1C4-06D622A064EA"), new Guid("CAE70B06-47A7-4C52-B1C4-06D622A064EA"), new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), group2.PK);
				legacyParameters.Insert(new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), new Guid("5866CEBB-2793-490F-A739-AC1CA07B602B"), new Guid("5866CEBB-2793-490F-A739-AC1CA07B602B"), new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), group2.PK);
				legacyParameters.Insert(new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), new Guid("F137F0FD-A098-46D4-BE1D-B8F25115F941"), new Guid("F137F0FD-A098-46D4-BE1D-B8F25115F941"), new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), group2.PK);
				legacyParameters.Insert(new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), new Guid("E05E8CF3-79C8-4054-B5C6-4B638D99EE7F"), new Guid("E05E8CF3-79C8-4054-B5C6-4B638D99EE7F"), new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), group2.PK);
				// Group2's class row is written only when both Created flags hold, the same
				// nesting as in group1.
				if (legacyClasses.Created)
				{
					// The third argument is group2's own lowercase literal; the first, second and
					// fourth repeat the group id.
					legacyClasses.Insert(new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), new Guid("3774f313-618e-48bc-902e-0a7dcc404c1d"), new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06"), SourceImport.auto, 0);
				}
			}

			// Third child group, with the largest child block: 24 parameter rows, some of which
			// use a different argument shape.
			var group3 = Insert(new LegacyGroup(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// If legacyParameters.Created is false, all 24 group3 rows and its class row are
			// skipped, and only the group3 group row remains.
			if (legacyParameters.Created)
			{
				// The first 17 rows of this block use the standard shape: the same literal twice
				// and then group3.PK, with no SourceImport argument.
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("E0A5E7C8-A184-4454-A806-35F701E78BEA"), new Guid("E0A5E7C8-A184-4454-A806-35F701E78BEA"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("9954B2C3-5AFF-4E69-9383-4DD4A37BBF3F"), new Guid("9954B2C3-5AFF-4E69-9383-4DD4A37BBF3F"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("236AE24D-A143-44CD-9333-567342A59C64"), new Guid("236AE24D-A143-44CD-9333-567342A59C64"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("DB3E2AEA-00FE-47D9-BDCF-F9697551F213"), new Guid("DB3E2AEA-00FE-47D9-BDCF-F9697551F213"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("B797936D-0514-4B46-A8DE-D9B7CE9B5172"), new Guid("B797936D-0514-4B46-A8DE-D9B7CE9B5172"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("BE36171C-45B1-4C20-AC97-A954E312B2B4"), new Guid("BE36171C-45B1-4C20-AC97-A954E312B2B4"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("66E06B57-D0A3-4E4E-9054-F216A478D862"), new Guid("66E06B57-D0A3-4E4E-9054-F216A478D862"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("6C0B431D-AE55-48D0-96AF-12E08CDC48D1"), new Guid("6C0B431D-AE55-48D0-96AF-12E08CDC48D1"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("2295A313-53EA-463D-99AA-67BEAB1D2408"), new Guid("2295A313-53EA-463D-99AA-67BEAB1D2408"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("0EE5B1F6-1BED-474A-9E50-2918DC189F82"), new Guid("0EE5B1F6-1BED-474A-9E50-2918DC189F82"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("56441446-05AB-4C4B-8663-A4FECDCAFFAA"), new Guid("56441446-05AB-4C4B-8663-A4FECDCAFFAA"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("B11CAD00-E7EB-4EB9-BD83-44FC42A19F48"), new Guid("B11CAD00-E7EB-4EB9-BD83-44FC42A19F48"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("3593ED2D-3857-4709-98FD-870258949C7F"), new Guid("3593ED2D-3857-4709-98FD-870258949C7F"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("D6229F3A-2EAF-414C-901A-CC9DAE73E3B5"), new Guid("D6229F3A-2EAF-414C-901A-CC9DAE73E3B5"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("02756FD5-9047-41E5-9EC6-504C60114B16"), new Guid("02756FD5-9047-41E5-9EC6-504C60114B16"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("CA761F77-7983-4794-9C77-4C009CE46C03"), new Guid("CA761F77-7983-4794-9C77-4C009CE46C03"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("1515EA1B-6DDC-4D83-9665-57D47D947B57"), new Guid("1515EA1B-6DDC-4D83-9665-57D47D947B57"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				// From here, three rows break the usual pattern. The second and third arguments
				// differ, the third argument is the same literal in all three rows, and each call
				// passes SourceImport.intoExisting and 0 explicitly. No other parameter call in
				// this method passes intoExisting or a trailing 0.
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("5D09B12A-4B65-4B4C-BEEB-DC73598D569A"), new Guid("3BF81D67-CC49-4607-AB0C-910D5E9A0903"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK, SourceImport.intoExisting, 0);
				// Shares its third argument with the rows just above and below it, so three
				// distinct second-argument ids lead to one value in that position.
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("09BB777A-154D-44E3-96C2-89633D3CA131"), new Guid("3BF81D67-CC49-4607-AB0C-910D5E9A0903"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK, SourceImport.intoExisting, 0);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("C0C26C8B-BDBF-4A36-A475-49E89A240575"), new Guid("3BF81D67-CC49-4607-AB0C-910D5E9A0903"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK, SourceImport.intoExisting, 0);
				// Back to the standard shape after the three intoExisting rows. The last four
				// group3 rows repeat their literal in second and third place and pass no
				// SourceImport value.
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("F0D0D4C6-628E-4311-92F7-C7ECF6E683F5"), new Guid("F0D0D4C6-628E-4311-92F7-C7ECF6E683F5"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("2F59C64C-7858-4A4A-9BCB-393E2F99AE78"), new Guid("2F59C64C-7858-4A4A-9BCB-393E2F99AE78"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("39506D96-8F9B-4FBA-9A31-083B0A37A828"), new Guid("39506D96-8F9B-4FBA-9A31-083B0A37A828"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				legacyParameters.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("86B14E5F-0DA5-48BF-90AB-EDD5357022CA"), new Guid("86B14E5F-0DA5-48BF-90AB-EDD5357022CA"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), group3.PK);
				// Group3's class row is still nested under both flags; the intoExisting rows above
				// do not change that.
				if (legacyClasses.Created)
				{
					// Class row for group3: the group id in three positions, its own lowercase
					// literal third, SourceImport.auto and 0.
					legacyClasses.Insert(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), new Guid("553fde7e-beb8-4194-9126-f500057a1a81"), new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"), SourceImport.auto, 0);
				}
			}

			// Fourth child group; group4 keeps the returned row so its PK can bind the 9 parameter
			// rows that follow.
			var group4 = Insert(new LegacyGroup(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// The parameter block for group4 holds 9 rows, all stamped with group4.PK, plus the
			// nested class row.
			if (legacyParameters.Created)
			{
				// Each group4 row carries the group id twice (first and fourth) and group4.PK, so
				// each row records its group in two forms.
				legacyParameters.Insert(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("63919D08-1C93-4298-A05F-28D214DA6435"), new Guid("63919D08-1C93-4298-A05F-28D214DA6435"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), group4.PK);
				legacyParameters.Insert(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("D2706429-7CFB-44C8-926A-9B4A2905C804"), new Guid("D2706429-7CFB-44C8-926A-9B4A2905C804"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), group4.PK);
				legacyParameters.Insert(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("B4234213-14A2-4B32-858D-465E6518360F"), new Guid("B4234213-14A2-4B32-858D-465E6518360F"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), group4.PK);
				legacyParameters.Insert(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("45E149D8-6586-4FED-B2C6-4601271AFBB7"), new Guid("45E149D8-6586-4FED-B2C6-4601271AFBB7"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), group4.PK);
				legacyParameters.Insert(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("E81A5732-2BF6-48F6-B332-F34A5BEE687C"), new Guid("E81A5732-2BF6-48F6-B332-F34A5BEE687C"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), group4.PK);
				legacyParameters.Insert(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("405AF75E-FBCA-4E73-9FBA-CCE770B15E1D"), new Guid("405AF75E-FBCA-4E73-9FBA-CCE770B15E1D"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), group4.PK);
				legacyParameters.Insert(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("4FE03AE6-98CA-41DE-86C8-4BF7FB77577F"), new Guid("4FE03AE6-98CA-41DE-86C8-4BF7FB77577F"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), group4.PK);
				legacyParameters.Insert(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("6018A8E0-9AC4-4288-9F95-0159EA0CCBB5"), new Guid("6018A8E0-9AC4-4288-9F95-0159EA0CCBB5"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), group4.PK);
				legacyParameters.Insert(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("0235B406-0029-49CA-A1D6-693617CEE10E"), new Guid("0235B406-0029-49CA-A1D6-693617CEE10E"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), group4.PK);
				// Group4's class row is written only when legacyClasses.Created and
				// legacyParameters.Created are both true.
				if (legacyClasses.Created)
				{
					// Uses group4's own third-position literal; the trailing SourceImport.auto and
					// 0 match every child class call.
					legacyClasses.Insert(new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), new Guid("d248d630-dfa6-4ecc-8be1-e3fb3e5b6423"), new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51"), SourceImport.auto, 0);
				}
			}

			// Fifth child group, again with ReplacedTP as parent and the trailing 1.
			var group5 = Insert(new LegacyGroup(new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Five parameter rows and one class row for group5 depend on this flag. With the flag
			// false, group5 keeps only the row inserted just above.
			if (legacyParameters.Created)
			{
				// Rows in this block bind to group5.PK. Inserting them before group5 exists would
				// leave no PK to pass, which is why the group insert comes first.
				legacyParameters.Insert(new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), new Guid("81597BB2-16DD-4912-A060-59053DC6DD8A"), new Guid("81597BB2-16DD-4912-A060-59053DC6DD8A"), new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), group5.PK);
				legacyParameters.Insert(new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), new Guid("FE546317-88D3-4160-BB87-CAA6224AAD74"), new Guid("FE546317-88D3-4160-BB87-CAA6224AAD74"), new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), group5.PK);
				legacyParameters.Insert(new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), new Guid("B481AEB3-4E9B-44C1-AB36-801BF55B4B81"), new Guid("B481AEB3-4E9B-44C1-AB36-801BF55B4B81"), new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), group5.PK);
				legacyParameters.Insert(new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), new Guid("74C62554-0CDB-4F05-AC71-64BD8E00B50D"), new Guid("74C62554-0CDB-4F05-AC71-64BD8E00B50D"), new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), group5.PK);
				legacyParameters.Insert(new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), new Guid("0EA0FB68-A5C0-4F88-BF10-4CE3CD5DC3A1"), new Guid("0EA0FB68-A5C0-4F88-BF10-4CE3CD5DC3A1"), new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), group5.PK);
				// Nested class check for group5, same as the groups before it.
				if (legacyClasses.Created)
				{
					// Group5's class row: its id three times, its own lowercase literal third,
					// then SourceImport.auto and 0.
					legacyClasses.Insert(new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), new Guid("671b0679-d731-4d4b-bfcf-95efd74c85a2"), new Guid("8E123453-2A1E-4B25-8328-1BF442085642"), SourceImport.auto, 0);
				}
			}

			// Sixth child group, inserted before group6's 4 parameter rows because they need
			// group6.PK.
			var group6 = Insert(new LegacyGroup(new Guid("B8820471-3F5C-430C-B963-889DD1446538"), new Guid("B8820471-3F5C-430C-B963-889DD1446538"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Covers group6's 4 parameter rows and its class row; neither is written when
			// legacyParameters.Created is false.
			if (legacyParameters.Created)
			{
				// Standard shape: group id, a literal twice, group id, group6.PK.
				legacyParameters.Insert(new Guid("B8820471-3F5C-430C-B963-889DD1446538"), new Guid("6D39529E-BB4D-4607-B539-274F45BFF8AD"), new Guid("6D39529E-BB4D-4607-B539-274F45BFF8AD"), new Guid("B8820471-3F5C-430C-B963-889DD1446538"), group6.PK);
				legacyParameters.Insert(new Guid("B8820471-3F5C-430C-B963-889DD1446538"), new Guid("990F6F06-0B93-46B2-91FA-B708C32062C4"), new Guid("990F6F06-0B93-46B2-91FA-B708C32062C4"), new Guid("B8820471-3F5C-430C-B963-889DD1446538"), group6.PK);
				legacyParameters.Insert(new Guid("B8820471-3F5C-430C-B963-889DD1446538"), new Guid("0638E3AC-8A14-4E94-9770-27B6C0AECF6F"), new Guid("0638E3AC-8A14-4E94-9770-27B6C0AECF6F"), new Guid("B8820471-3F5C-430C-B963-889DD1446538"), group6.PK);
				legacyParameters.Insert(new Guid("B8820471-3F5C-430C-B963-889DD1446538"), new Guid("DA90AE42-C311-4F61-A4F4-4DE28373FCFF"), new Guid("DA90AE42-C311-4F61-A4F4-4DE28373FCFF"), new Guid("B8820471-3F5C-430C-B963-889DD1446538"), group6.PK);
				// Class row for group6 only when both flags are true.
				if (legacyClasses.Created)
				{
					// Passes group6's own third-position literal plus SourceImport.auto and 0.
					legacyClasses.Insert(new Guid("B8820471-3F5C-430C-B963-889DD1446538"), new Guid("B8820471-3F5C-430C-B963-889DD1446538"), new Guid("f5db5bce-c9e0-492e-adc3-71723615aff6"), new Guid("B8820471-3F5C-430C-B963-889DD1446538"), SourceImport.auto, 0);
				}
			}

			// Seventh child group; group7 keeps the returned row for the 14 parameter rows that
			// follow.
			var group7 = Insert(new LegacyGroup(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Fourteen parameter rows and one class row for group7 sit under this guard, so all 15
			// are skipped when the flag is false.
			if (legacyParameters.Created)
			{
				// Each group7 row repeats its literal in second and third place and ends with
				// group7.PK; none passes a SourceImport value.
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("D59F3B07-4D9D-4D6D-AE85-4DEDDBACEC05"), new Guid("D59F3B07-4D9D-4D6D-AE85-4DEDDBACEC05"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("BBBE6D17-A55E-48E6-9C67-DF5086BF0F48"), new Guid("BBBE6D17-A55E-48E6-9C67-DF5086BF0F48"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("886186D3-63F7-4AFA-9C45-7A8229A842B0"), new Guid("886186D3-63F7-4AFA-9C45-7A8229A842B0"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("10E2CD66-82C0-4E51-9515-F1DBC1F4AA70"), new Guid("10E2CD66-82C0-4E51-9515-F1DBC1F4AA70"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("89DB9651-EBBA-44CE-8542-11C0977CD454"), new Guid("89DB9651-EBBA-44CE-8542-11C0977CD454"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("42C84845-6DC6-4108-8FD0-FBCACBD2F72E"), new Guid("42C84845-6DC6-4108-8FD0-FBCACBD2F72E"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("30485D2E-15FD-4CB6-8214-0F0B930F3D39"), new Guid("30485D2E-15FD-4CB6-8214-0F0B930F3D39"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("88C7A84B-16B7-4440-993D-F53A0A270251"), new Guid("88C7A84B-16B7-4440-993D-F53A0A270251"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("54D2BB2B-3D6E-4876-84E9-2BB42701E7A9"), new Guid("54D2BB2B-3D6E-4876-84E9-2BB42701E7A9"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("A7D55DC7-5C92-43FC-885F-1C03F9ACBF09"), new Guid("A7D55DC7-5C92-43FC-885F-1C03F9ACBF09"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("C6D821EC-91EC-4A7E-90E8-AC06BEEA2B67"), new Guid("C6D821EC-91EC-4A7E-90E8-AC06BEEA2B67"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("28BCF151-8316-40F1-99EC-B57D68364357"), new Guid("28BCF151-8316-40F1-99EC-B57D68364357"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("8829E27A-0279-49DC-89CC-6B4C34CEB63F"), new Guid("8829E27A-0279-49DC-89CC-6B4C34CEB63F"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				legacyParameters.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("5F867E47-0596-4B96-847F-5F7237BB8D59"), new Guid("5F867E47-0596-4B96-847F-5F7237BB8D59"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), group7.PK);
				// Group7's class row requires legacyClasses.Created as well as the enclosing
				// legacyParameters.Created.
				if (legacyClasses.Created)
				{
					// Group7's class row: its id in first, second and fourth place, its own
					// literal third, SourceImport.auto and 0.
					legacyClasses.Insert(new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), new Guid("b5b0f65d-2040-4a32-866a-bb7f30fe17cf"), new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56"), SourceImport.auto, 0);
				}
			}

			// Eighth child group. Its block has 15 of its own parameter rows, one root row, and no
			// class insert.
			var group8 = Insert(new LegacyGroup(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// This guard covers group8's rows and one extra row bound to the root group. Unlike
			// most groups, it contains no legacyClasses check, so group8 never gets a class row
			// from this method.
			if (legacyParameters.Created)
			{
				// Rows here carry the group8 id and group8.PK, in the same shape as the other
				// child blocks.
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("C0D3D63B-E1AA-422E-ABB7-27C8AB0E0B3E"), new Guid("C0D3D63B-E1AA-422E-ABB7-27C8AB0E0B3E"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("E346DE3A-98DE-42E1-BC77-F697A333C4B0"), new Guid("E346DE3A-98DE-42E1-BC77-F697A333C4B0"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("79F472B9-F8C2-4314-A70D-CEB20122BDA5"), new Guid("79F472B9-F8C2-4314-A70D-CEB20122BDA5"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("DA2A1461-14D1-4F9C-834C-1CC379173941"), new Guid("DA2A1461-14D1-4F9C-834C-1CC379173941"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("CB55EA46-5BF6-4B0B-878A-21E7C5B9C8AA"), new Guid("CB55EA46-5BF6-4B0B-878A-21E7C5B9C8AA"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("81F8FCBB-2742-4C9E-8F68-4CF68F4F1CB7"), new Guid("81F8FCBB-2742-4C9E-8F68-4CF68F4F1CB7"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("D871F52E-3F3A-4F7B-9184-ACCD102A0236"), new Guid("D871F52E-3F3A-4F7B-9184-ACCD102A0236"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("77919834-5604-407E-AB94-D5E78C85C841"), new Guid("77919834-5604-407E-AB94-D5E78C85C841"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("2795F050-7A95-406A-90B3-071257008CEE"), new Guid("2795F050-7A95-406A-90B3-071257008CEE"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("F447667A-7C5F-42DB-91AF-B46742511554"), new Guid("F447667A-7C5F-42DB-91AF-B46742511554"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("37924B0F-631E-494B-87B5-D2BEC270D001"), new Guid("37924B0F-631E-494B-87B5-D2BEC270D001"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("84392848-7197-4AA0-94E7-CB04FAF033EA"), new Guid("84392848-7197-4AA0-94E7-CB04FAF033EA"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("F9B31ED8-2A45-4056-A4E2-17120236AF79"), new Guid("F9B31ED8-2A45-4056-A4E2-17120236AF79"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("055753B2-A1E0-4DC4-87C8-60A56D369C77"), new Guid("055753B2-A1E0-4DC4-87C8-60A56D369C77"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				legacyParameters.Insert(new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), new Guid("4A46B8C1-78B0-4DAD-B524-2849E56F015A"), new Guid("4A46B8C1-78B0-4DAD-B524-2849E56F015A"), new Guid("ADAB9952-A2B1-4869-BACF-DD9B9E230F52"), group8.PK);
				// This row uses ReplacedTP as first and fourth argument and ReplacedTP.PK, the
				// local kept from the root insert, so it is stored against the root group even
				// though it sits in group8's block. It is written only when
				// legacyParameters.Created is true, after all of group8's rows.
				legacyParameters.Insert(OldDatabaseMetods.OldGroupsGuid.ReplacedTP, new Guid("13CB03D0-7181-4FCA-AB44-E7F6E15FA615"), new Guid("13CB03D0-7181-4FCA-AB44-E7F6E15FA615"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, ReplacedTP.PK);
			}

			// Ninth child group, with the smallest parameter block: two rows and no class insert.
			var group9 = Insert(new LegacyGroup(new Guid("8D72E87E-F846-4DB9-A293-2939B883BFDD"), new Guid("8D72E87E-F846-4DB9-A293-2939B883BFDD"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Only two group9 rows are guarded here; there is no nested legacyClasses check, so
			// legacyClasses.Created has no effect on group9.
			if (legacyParameters.Created)
			{
				// Both group9 rows bind to group9.PK and repeat their literal in second and third
				// place.
				legacyParameters.Insert(new Guid("8D72E87E-F846-4DB9-A293-2939B883BFDD"), new Guid("0F73E727-25C0-4903-8FBB-A13E9A5C6637"), new Guid("0F73E727-25C0-4903-8FBB-A13E9A5C6637"), new Guid("8D72E87E-F846-4DB9-A293-2939B883BFDD"), group9.PK);
				legacyParameters.Insert(new Guid("8D72E87E-F846-4DB9-A293-2939B883BFDD"), new Guid("E1AC32DA-84D2-4FE3-85E3-6854177FB6CE"), new Guid("E1AC32DA-84D2-4FE3-85E3-6854177FB6CE"), new Guid("8D72E87E-F846-4DB9-A293-2939B883BFDD"), group9.PK);
			}

			// Tenth child group; like group9, its block has no class insert.
			var group10 = Insert(new LegacyGroup(new Guid("E806CB9C-B56F-4F7C-AE7C-AC0892424F50"), new Guid("E806CB9C-B56F-4F7C-AE7C-AC0892424F50"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Guards 4 parameter rows for group10. With the flag false, group10 keeps only its
			// group row; with it true, it still gets no class row.
			if (legacyParameters.Created)
			{
				// Standard shape: group10 id, a literal twice, group10 id, group10.PK.
				legacyParameters.Insert(new Guid("E806CB9C-B56F-4F7C-AE7C-AC0892424F50"), new Guid("5A66C597-2F9E-4458-9463-775ED92AC42B"), new Guid("5A66C597-2F9E-4458-9463-775ED92AC42B"), new Guid("E806CB9C-B56F-4F7C-AE7C-AC0892424F50"), group10.PK);
				legacyParameters.Insert(new Guid("E806CB9C-B56F-4F7C-AE7C-AC0892424F50"), new Guid("CEF06344-365B-44BE-997D-8F0777055B90"), new Guid("CEF06344-365B-44BE-997D-8F0777055B90"), new Guid("E806CB9C-B56F-4F7C-AE7C-AC0892424F50"), group10.PK);
				legacyParameters.Insert(new Guid("E806CB9C-B56F-4F7C-AE7C-AC0892424F50"), new Guid("97A10E99-42A4-4BA3-92E4-B90CDD2E62FF"), new Guid("97A10E99-42A4-4BA3-92E4-B90CDD2E62FF"), new Guid("E806CB9C-B56F-4F7C-AE7C-AC0892424F50"), group10.PK);
				legacyParameters.Insert(new Guid("E806CB9C-B56F-4F7C-AE7C-AC0892424F50"), new Guid("F7E6D6D9-2528-4991-B95C-01BDAC756E86"), new Guid("F7E6D6D9-2528-4991-B95C-01BDAC756E86"), new Guid("E806CB9C-B56F-4F7C-AE7C-AC0892424F50"), group10.PK);
			}

			// Eleventh child group; group11 keeps the returned row for 4 parameter rows and a
			// class row.
			var group11 = Insert(new LegacyGroup(new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Group11's 4 rows and its nested class row are skipped together when
			// legacyParameters.Created is false.
			if (legacyParameters.Created)
			{
				// The first three group11 rows use distinct literals, each repeated in second and
				// third place.
				legacyParameters.Insert(new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), new Guid("19DE7AFE-3990-4077-BDF4-31099593B34B"), new Guid("19DE7AFE-3990-4077-BDF4-31099593B34B"), new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), group11.PK);
				legacyParameters.Insert(new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), new Guid("29E3AFB5-7934-467F-BD40-91D281261C63"), new Guid("29E3AFB5-7934-467F-BD40-91D281261C63"), new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), group11.PK);
				legacyParameters.Insert(new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), new Guid("C6808385-5C2A-4632-BEB9-528CAF44EACF"), new Guid("C6808385-5C2A-4632-BEB9-528CAF44EACF"), new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), group11.PK);
				// In this row the literal passed second and third is the group11 id itself, so the
				// same id fills all four id positions, followed by group11.PK.
				legacyParameters.Insert(new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), group11.PK);
				// Class row for group11, written only when both Created flags are true.
				if (legacyClasses.Created)
				{
					// Group11's class row: the group id three times, its own lowercase literal
					// third, SourceImport.auto and 0.
					legacyClasses.Insert(new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), new Guid("4e9f9c80-e96f-4419-89ef-4fbaad0f1364"), new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A"), SourceImport.auto, 0);
				}
			}

			// Twelfth child group, followed by 12 parameter rows bound to group12.PK.
			var group12 = Insert(new LegacyGroup(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Twelve rows plus the class row depend on this flag; the group12 row above does not.
			if (legacyParameters.Created)
			{
				// Every group12 row uses the standard shape and passes no SourceImport value.
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("F420257D-40A2-4D24-84C5-F40285393F9E"), new Guid("F420257D-40A2-4D24-84C5-F40285393F9E"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("5332F051-1A41-4555-84B9-E086E24099E3"), new Guid("5332F051-1A41-4555-84B9-E086E24099E3"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("96BA3751-0EF6-4AAC-BED7-B8D07754C165"), new Guid("96BA3751-0EF6-4AAC-BED7-B8D07754C165"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("F02F4F92-7A65-4718-B111-7D62436A056F"), new Guid("F02F4F92-7A65-4718-B111-7D62436A056F"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("CC24B4C1-CC8B-4FDA-AF75-B5FF474175A0"), new Guid("CC24B4C1-CC8B-4FDA-AF75-B5FF474175A0"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("A046E6AB-2074-4C19-A38F-95B6B52A4B4D"), new Guid("A046E6AB-2074-4C19-A38F-95B6B52A4B4D"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("8B3DF295-E816-459F-9D86-9D605614FCF2"), new Guid("8B3DF295-E816-459F-9D86-9D605614FCF2"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("92292B7C-865D-4A8E-BC3C-2FE43601E8FA"), new Guid("92292B7C-865D-4A8E-BC3C-2FE43601E8FA"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("22CEADFF-2D01-4FF3-B60A-DBC0FE93789A"), new Guid("22CEADFF-2D01-4FF3-B60A-DBC0FE93789A"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("BFCF4156-28B5-46F0-A96F-7309CF6AAC14"), new Guid("BFCF4156-28B5-46F0-A96F-7309CF6AAC14"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("AE4FE715-8331-4115-A4D0-3AFE1AE3EC17"), new Guid("AE4FE715-8331-4115-A4D0-3AFE1AE3EC17"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				legacyParameters.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("D74D7C87-38DE-4C96-A5EC-DC438B31E892"), new Guid("D74D7C87-38DE-4C96-A5EC-DC438B31E892"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), group12.PK);
				// Nested class check for group12, requiring both flags.
				if (legacyClasses.Created)
				{
					// Passes group12's own third-position literal, then SourceImport.auto and 0.
					legacyClasses.Insert(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), new Guid("e5750071-e3ea-4a0f-8fd9-79c9ae8e7282"), new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"), SourceImport.auto, 0);
				}
			}

			// Thirteenth child group; group13 keeps the row whose PK the 9 rows below carry.
			var group13 = Insert(new LegacyGroup(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Nine parameter rows and a class row for group13 sit under this guard.
			if (legacyParameters.Created)
			{
				// Each row ends with group13.PK, so group13 must be inserted before this block.
				legacyParameters.Insert(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("81E4363D-E363-422B-8C98-C15011654F4B"), new Guid("81E4363D-E363-422B-8C98-C15011654F4B"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), group13.PK);
				legacyParameters.Insert(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("5943CFDA-C73B-4B94-B721-DA428FE4546F"), new Guid("5943CFDA-C73B-4B94-B721-DA428FE4546F"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), group13.PK);
				legacyParameters.Insert(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("0B205A08-C6DB-4369-B84D-629C076FEA75"), new Guid("0B205A08-C6DB-4369-B84D-629C076FEA75"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), group13.PK);
				legacyParameters.Insert(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("32A422A7-1F87-4FD3-B995-D6BE762B7B92"), new Guid("32A422A7-1F87-4FD3-B995-D6BE762B7B92"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), group13.PK);
				legacyParameters.Insert(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("7BDA05B4-C088-4156-A6AD-CA185102BFA3"), new Guid("7BDA05B4-C088-4156-A6AD-CA185102BFA3"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), group13.PK);
				legacyParameters.Insert(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("D6563EE1-EBA9-4C83-AF35-67E81D52A860"), new Guid("D6563EE1-EBA9-4C83-AF35-67E81D52A860"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), group13.PK);
				legacyParameters.Insert(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("BFB9B583-4ADC-49FB-AE82-BC6AF0E4D6B5"), new Guid("BFB9B583-4ADC-49FB-AE82-BC6AF0E4D6B5"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), group13.PK);
				legacyParameters.Insert(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("D47646A1-CB57-472B-A61F-F81D4F537C48"), new Guid("D47646A1-CB57-472B-A61F-F81D4F537C48"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), group13.PK);
				legacyParameters.Insert(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("6FD31CC5-DF41-4ED8-82F6-18A1B1B93EA4"), new Guid("6FD31CC5-DF41-4ED8-82F6-18A1B1B93EA4"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), group13.PK);
				// Group13's class row is written only when legacyClasses.Created is also true.
				if (legacyClasses.Created)
				{
					// Class row for group13 with its own lowercase literal in third place.
					legacyClasses.Insert(new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), new Guid("80254e36-136a-46af-b3fb-89db80776782"), new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E"), SourceImport.auto, 0);
				}
			}

			// Fourteenth child group; its block has 4 parameter rows and a class row.
			var group14 = Insert(new LegacyGroup(new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// When legacyParameters.Created is false, group14's 4 rows and its class row are both
			// skipped.
			if (legacyParameters.Created)
			{
				// Standard shape, ending with group14.PK.
				legacyParameters.Insert(new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), new Guid("99F6BF0F-60AD-4185-ACE6-4404C7520C65"), new Guid("99F6BF0F-60AD-4185-ACE6-4404C7520C65"), new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), group14.PK);
				legacyParameters.Insert(new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), new Guid("4309A53D-E863-454D-B2A1-64CC68C2C513"), new Guid("4309A53D-E863-454D-B2A1-64CC68C2C513"), new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), group14.PK);
				legacyParameters.Insert(new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), new Guid("0311E8D1-AAE4-4A5C-A3CB-3DC8325B9050"), new Guid("0311E8D1-AAE4-4A5C-A3CB-3DC8325B9050"), new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), group14.PK);
				legacyParameters.Insert(new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), new Guid("1A663FCD-119A-46FC-9B97-0576D1A7C50B"), new Guid("1A663FCD-119A-46FC-9B97-0576D1A7C50B"), new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), group14.PK);
				// Class check nested for group14, as in the other groups that have a class row.
				if (legacyClasses.Created)
				{
					// Group14's class row: its id three times, its literal third,
					// SourceImport.auto and 0.
					legacyClasses.Insert(new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), new Guid("64b947c6-9574-4775-b948-9044cfe2cb4a"), new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E"), SourceImport.auto, 0);
				}
			}

			// Fifteenth child group, followed by 10 parameter rows.
			var group15 = Insert(new LegacyGroup(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Ten rows and one class row for group15 depend on this flag.
			if (legacyParameters.Created)
			{
				// All ten group15 rows repeat their literal in second and third place and carry
				// group15.PK.
				legacyParameters.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("672CDBFD-000D-4114-AE04-E805393A134A"), new Guid("672CDBFD-000D-4114-AE04-E805393A134A"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), group15.PK);
				legacyParameters.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("9FC8620C-E8F2-4A31-A4DD-7207135DE7B7"), new Guid("9FC8620C-E8F2-4A31-A4DD-7207135DE7B7"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), group15.PK);
				legacyParameters.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("692798DF-F911-4D43-AA9F-59A292F65F32"), new Guid("692798DF-F911-4D43-AA9F-59A292F65F32"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), group15.PK);
				legacyParameters.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("2BE7265A-4A39-4012-A314-0B1136C20AEF"), new Guid("2BE7265A-4A39-4012-A314-0B1136C20AEF"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), group15.PK);
				legacyParameters.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("988F3C95-15D8-4077-9063-7556509AF435"), new Guid("988F3C95-15D8-4077-9063-7556509AF435"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), group15.PK);
				legacyParameters.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("3E9EF0D1-0B7D-4AED-A5FB-537B79188251"), new Guid("3E9EF0D1-0B7D-4AED-A5FB-537B79188251"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), group15.PK);
				legacyParameters.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("4B249E65-B5B2-43AD-B3F3-B92B57D469A4"), new Guid("4B249E65-B5B2-43AD-B3F3-B92B57D469A4"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), group15.PK);
				legacyParameters.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("5889F68E-0832-452C-87FF-9C365F8F46C7"), new Guid("5889F68E-0832-452C-87FF-9C365F8F46C7"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), group15.PK);
				legacyParameters.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("F7C90AD8-F1D7-42A8-B3E1-600174927425"), new Guid("F7C90AD8-F1D7-42A8-B3E1-600174927425"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), group15.PK);
				legacyParameters.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("C041A2A6-0FD8-45D0-A1AD-7A65843EF5D2"), new Guid("C041A2A6-0FD8-45D0-A1AD-7A65843EF5D2"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), group15.PK);
				// Group15's class row needs both Created flags.
				if (legacyClasses.Created)
				{
					// Passes group15's own lowercase literal third, followed by SourceImport.auto
					// and 0.
					legacyClasses.Insert(new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), new Guid("3a63845a-c581-4ade-a3f2-fcfa690d23e4"), new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC"), SourceImport.auto, 0);
				}
			}

			// Sixteenth child group; group16.PK binds the 8 rows below.
			var group16 = Insert(new LegacyGroup(new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Eight parameter rows and the class row for group16 are written only when this flag
			// is true.
			if (legacyParameters.Created)
			{
				// Standard shape, with no SourceImport argument.
				legacyParameters.Insert(new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("1A41ED49-CED8-487A-8B23-B5EAA08A21FC"), new Guid("1A41ED49-CED8-487A-8B23-B5EAA08A21FC"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), group16.PK);
				legacyParameters.Insert(new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("DF9D0B1B-9EB4-4F12-92E1-FA4694954CA0"), new Guid("DF9D0B1B-9EB4-4F12-92E1-FA4694954CA0"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), group16.PK);
				legacyParameters.Insert(new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("CDE55915-24C5-43D2-ABE4-C83A39882A9D"), new Guid("CDE55915-24C5-43D2-ABE4-C83A39882A9D"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), group16.PK);
				legacyParameters.Insert(new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("13C6F93E-87E4-4A21-8D18-B35FA6E33409"), new Guid("13C6F93E-87E4-4A21-8D18-B35FA6E33409"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), group16.PK);
				legacyParameters.Insert(new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("281E729B-F56C-4029-82F2-F493CE5413CB"), new Guid("281E729B-F56C-4029-82F2-F493CE5413CB"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), group16.PK);
				legacyParameters.Insert(new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("6D0C3A77-58CB-4A26-B4A5-B7C2C29495EA"), new Guid("6D0C3A77-58CB-4A26-B4A5-B7C2C29495EA"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), group16.PK);
				legacyParameters.Insert(new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("6AE51693-AE87-4454-B1D2-6DC0D12094FD"), new Guid("6AE51693-AE87-4454-B1D2-6DC0D12094FD"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), group16.PK);
				legacyParameters.Insert(new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("657ECBCA-1314-4062-B3AD-A433A9133A6F"), new Guid("657ECBCA-1314-4062-B3AD-A433A9133A6F"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), group16.PK);
				// Nested class check for group16.
				if (legacyClasses.Created)
				{
					// Class row for group16 with its own third-position literal.
					legacyClasses.Insert(new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), new Guid("cdb5aa6d-e5c1-4471-ae5e-2aaa1ac2c07f"), new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38"), SourceImport.auto, 0);
				}
			}

			// Seventeenth child group, with 4 parameter rows and a class row.
			var group17 = Insert(new LegacyGroup(new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Group17's rows and class row are skipped when legacyParameters.Created is false; the
			// group row remains.
			if (legacyParameters.Created)
			{
				// Each row carries the group17 id twice and group17.PK.
				legacyParameters.Insert(new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), new Guid("7F03A63E-E195-4705-887F-791307DBCF6F"), new Guid("7F03A63E-E195-4705-887F-791307DBCF6F"), new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), group17.PK);
				legacyParameters.Insert(new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), new Guid("CB058FD7-DD16-419A-AE05-7147EBE75D17"), new Guid("CB058FD7-DD16-419A-AE05-7147EBE75D17"), new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), group17.PK);
				legacyParameters.Insert(new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), new Guid("D16F4790-B4AC-4934-A458-EBEA57B74384"), new Guid("D16F4790-B4AC-4934-A458-EBEA57B74384"), new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), group17.PK);
				legacyParameters.Insert(new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), new Guid("78F8A3EA-4E99-4F20-BC99-3C0083E894F3"), new Guid("78F8A3EA-4E99-4F20-BC99-3C0083E894F3"), new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), group17.PK);
				// Group17's class row is written only when both flags are true.
				if (legacyClasses.Created)
				{
					// Group17's class row: its id three times, its literal third,
					// SourceImport.auto and 0.
					legacyClasses.Insert(new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), new Guid("effe239a-ccb4-4428-afd8-127c67bf200d"), new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058"), SourceImport.auto, 0);
				}
			}

			// Eighteenth child group; its block has 9 parameter rows and no class insert, the
			// fourth child block without one.
			var group18 = Insert(new LegacyGroup(new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Only parameter rows are guarded here; legacyClasses.Created has no effect on
			// group18.
			if (legacyParameters.Created)
			{
				// All nine group18 rows use the standard shape with group18.PK.
				legacyParameters.Insert(new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), new Guid("3A71D45F-2F6B-4409-B60B-4E5309B2D153"), new Guid("3A71D45F-2F6B-4409-B60B-4E5309B2D153"), new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), group18.PK);
				legacyParameters.Insert(new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), new Guid("BAA095C6-E5BF-49E8-B94D-F9344F81A6F4"), new Guid("BAA095C6-E5BF-49E8-B94D-F9344F81A6F4"), new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), group18.PK);
				legacyParameters.Insert(new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), new Guid("815E4D52-A58E-487F-BA08-7E3C6FD5EE15"), new Guid("815E4D52-A58E-487F-BA08-7E3C6FD5EE15"), new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), group18.PK);
				legacyParameters.Insert(new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), new Guid("196B5788-C52C-446F-A7F7-392E42E6C02F"), new Guid("196B5788-C52C-446F-A7F7-392E42E6C02F"), new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), group18.PK);
				legacyParameters.Insert(new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), new Guid("7C500140-6E79-4D74-B627-E90E36A193FF"), new Guid("7C500140-6E79-4D74-B627-E90E36A193FF"), new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), group18.PK);
				legacyParameters.Insert(new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), new Guid("7234CDA8-4F02-4213-B118-B35795971227"), new Guid("7234CDA8-4F02-4213-B118-B35795971227"), new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), group18.PK);
				legacyParameters.Insert(new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), new Guid("DCC61C9C-0F5C-4D75-9AD0-72CE26FB4BB7"), new Guid("DCC61C9C-0F5C-4D75-9AD0-72CE26FB4BB7"), new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), group18.PK);
				legacyParameters.Insert(new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), new Guid("191FB9A8-4F8D-4473-BE98-D1F25A6561C6"), new Guid("191FB9A8-4F8D-4473-BE98-D1F25A6561C6"), new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), group18.PK);
				legacyParameters.Insert(new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), new Guid("61B8A949-9293-4EEF-BD84-DE3137C83671"), new Guid("61B8A949-9293-4EEF-BD84-DE3137C83671"), new Guid("B5547096-EF3D-4C33-B065-297047077CC6"), group18.PK);
			}

			// Nineteenth child group, with 5 parameter rows and a class row.
			var group19 = Insert(new LegacyGroup(new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Five rows and one class row for group19 depend on this flag.
			if (legacyParameters.Created)
			{
				// Standard shape, ending with group19.PK.
				legacyParameters.Insert(new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), new Guid("0257E21A-385C-44DF-A933-29CE6E7071CB"), new Guid("0257E21A-385C-44DF-A933-29CE6E7071CB"), new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), group19.PK);
				legacyParameters.Insert(new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), new Guid("58BA5720-9747-4DC5-B6BC-E842534F0774"), new Guid("58BA5720-9747-4DC5-B6BC-E842534F0774"), new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), group19.PK);
				legacyParameters.Insert(new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), new Guid("DFC0C695-08D6-4289-886D-8DB76826EE1F"), new Guid("DFC0C695-08D6-4289-886D-8DB76826EE1F"), new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), group19.PK);
				legacyParameters.Insert(new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), new Guid("C6EC57D4-8544-4AD2-A353-252FED6F449F"), new Guid("C6EC57D4-8544-4AD2-A353-252FED6F449F"), new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), group19.PK);
				legacyParameters.Insert(new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), new Guid("936E9428-A8ED-4120-9511-E847A3A5F4A6"), new Guid("936E9428-A8ED-4120-9511-E847A3A5F4A6"), new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), group19.PK);
				// Nested class check for group19, as in the other groups that have a class row.
				if (legacyClasses.Created)
				{
					// Passes group19's own lowercase literal third, followed by SourceImport.auto
					// and 0.
					legacyClasses.Insert(new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), new Guid("b9561561-3bc4-49f8-8867-e38ee1329cca"), new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73"), SourceImport.auto, 0);
				}
			}

			// Twentieth child group; group20.PK binds the 4 rows below.
			var group20 = Insert(new LegacyGroup(new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Group20's 4 rows and its class row are written only when legacyParameters.Created is
			// true.
			if (legacyParameters.Created)
			{
				// Each row repeats its literal in second and third place and carries group20.PK.
				legacyParameters.Insert(new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), new Guid("6557DD36-369C-4F96-9818-1EB4E23E6374"), new Guid("6557DD36-369C-4F96-9818-1EB4E23E6374"), new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), group20.PK);
				legacyParameters.Insert(new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), new Guid("6FA3E184-98D6-4700-8908-CB74EC5ADFF1"), new Guid("6FA3E184-98D6-4700-8908-CB74EC5ADFF1"), new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), group20.PK);
				legacyParameters.Insert(new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), new Guid("5639C383-C3FF-491B-AFA6-9028E213DF28"), new Guid("5639C383-C3FF-491B-AFA6-9028E213DF28"), new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), group20.PK);
				legacyParameters.Insert(new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), new Guid("34DF6533-4DBB-4176-A513-D43264463693"), new Guid("34DF6533-4DBB-4176-A513-D43264463693"), new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), group20.PK);
				// Group20's class row also needs legacyClasses.Created.
				if (legacyClasses.Created)
				{
					// Class row for group20 with its own third-position literal.
					legacyClasses.Insert(new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), new Guid("5a85ff73-85c7-46bb-990f-6acb266cbe93"), new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454"), SourceImport.auto, 0);
				}
			}

			// Twenty-first child group, with 4 parameter rows and a class row.
			var group21 = Insert(new LegacyGroup(new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Guards group21's rows; the group row above is written regardless of the flag.
			if (legacyParameters.Created)
			{
				// Standard shape, ending with group21.PK.
				legacyParameters.Insert(new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), new Guid("095693C6-E8DF-4E4C-81C5-7C3696B5F96E"), new Guid("095693C6-E8DF-4E4C-81C5-7C3696B5F96E"), new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), group21.PK);
				legacyParameters.Insert(new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), new Guid("86CB2138-C2FE-4967-845B-CA3A5110C59D"), new Guid("86CB2138-C2FE-4967-845B-CA3A5110C59D"), new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), group21.PK);
				legacyParameters.Insert(new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), new Guid("09A02C07-07B5-4187-8739-5EDFB87B3C8B"), new Guid("09A02C07-07B5-4187-8739-5EDFB87B3C8B"), new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), group21.PK);
				legacyParameters.Insert(new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), new Guid("0D1C7D48-89CC-409D-81C3-B34292B95F85"), new Guid("0D1C7D48-89CC-409D-81C3-B34292B95F85"), new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), group21.PK);
				// Nested class check for group21.
				if (legacyClasses.Created)
				{
					// Group21's class row: its id three times, its literal third,
					// SourceImport.auto and 0.
					legacyClasses.Insert(new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), new Guid("468a679d-f1e7-468b-a363-1fe155623e7d"), new Guid("228E191B-8B65-491A-B9CD-26B8D079F873"), SourceImport.auto, 0);
				}
			}

			// Twenty-second child group, followed by 8 parameter rows.
			var group22 = Insert(new LegacyGroup(new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Eight rows and one class row for group22 depend on this flag.
			if (legacyParameters.Created)
			{
				// All group22 rows carry group22.PK and pass no SourceImport value.
				legacyParameters.Insert(new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("A6B81A99-286D-4F8B-9BC1-18C290434495"), new Guid("A6B81A99-286D-4F8B-9BC1-18C290434495"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), group22.PK);
				legacyParameters.Insert(new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("7035EAA4-45DC-4B30-8CB8-8BE61CAF8A69"), new Guid("7035EAA4-45DC-4B30-8CB8-8BE61CAF8A69"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), group22.PK);
				legacyParameters.Insert(new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("C858A0FB-F0CF-43C7-9F07-B30FDB697A31"), new Guid("C858A0FB-F0CF-43C7-9F07-B30FDB697A31"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), group22.PK);
				legacyParameters.Insert(new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("401FC38F-4817-4DDB-9944-14A12CD2B8E7"), new Guid("401FC38F-4817-4DDB-9944-14A12CD2B8E7"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), group22.PK);
				legacyParameters.Insert(new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("E771C976-4E62-45A5-A9F3-A5CEF9BC24CA"), new Guid("E771C976-4E62-45A5-A9F3-A5CEF9BC24CA"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), group22.PK);
				legacyParameters.Insert(new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("2B51AE96-236F-4889-884C-737BEC658633"), new Guid("2B51AE96-236F-4889-884C-737BEC658633"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), group22.PK);
				legacyParameters.Insert(new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("8FCE34F3-3654-43F4-A447-1396C56A591A"), new Guid("8FCE34F3-3654-43F4-A447-1396C56A591A"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), group22.PK);
				legacyParameters.Insert(new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("65C325C9-7F54-4AFF-8088-D287C277D417"), new Guid("65C325C9-7F54-4AFF-8088-D287C277D417"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), group22.PK);
				// Group22's class row needs both Created flags.
				if (legacyClasses.Created)
				{
					// Passes group22's own lowercase literal third, followed by SourceImport.auto
					// and 0.
					legacyClasses.Insert(new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), new Guid("aae28957-040f-4e81-b469-72ce02e930c3"), new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF"), SourceImport.auto, 0);
				}
			}

			// Last child group; after its block CreateDefaults returns without further checks or
			// calls.
			var group23 = Insert(new LegacyGroup(new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), OldDatabaseMetods.OldGroupsGuid.ReplacedTP, 1));
			// Group23's 4 rows and its class row are the last writes in this method, and only when
			// this flag is true.
			if (legacyParameters.Created)
			{
				// Standard shape, ending with group23.PK.
				legacyParameters.Insert(new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), new Guid("9F4F0CFF-6FB3-48BE-870F-5E1F99F47E9D"), new Guid("9F4F0CFF-6FB3-48BE-870F-5E1F99F47E9D"), new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), group23.PK);
				legacyParameters.Insert(new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), new Guid("67AE6403-2F77-469D-85FF-71C2B1D032F1"), new Guid("67AE6403-2F77-469D-85FF-71C2B1D032F1"), new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), group23.PK);
				legacyParameters.Insert(new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), new Guid("44785E99-06B4-463D-A70B-BBAD9D588AC3"), new Guid("44785E99-06B4-463D-A70B-BBAD9D588AC3"), new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), group23.PK);
				legacyParameters.Insert(new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), new Guid("4D73EEA9-6424-4F3C-8F2E-A4288485A9BB"), new Guid("4D73EEA9-6424-4F3C-8F2E-A4288485A9BB"), new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), group23.PK);
				// Final nested class check, same rule as the earlier groups.
				if (legacyClasses.Created)
				{
					// Group23's class row, the last Insert call when both flags are true; its
					// third argument is its own lowercase literal.
					legacyClasses.Insert(new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), new Guid("20d63842-0c69-47dd-a559-8f5c6ba0030a"), new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99"), SourceImport.auto, 0);
				}
			}
		}
	}
}
