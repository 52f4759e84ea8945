/*
 * Seeds a fixed set of legacy group, parameter and class records for the material nomenclature.
 * Every record is built from hard-coded Guids and marked SourceImport.intoExisting. CreateDefaults
 * inserts one top-level group keyed by OldGroupsGuid.MaterialNomenclature, then four more groups
 * that pass that key in their third constructor slot. It reads the PK of each group that Insert
 * returns and stamps it on the parameter rows that follow that group. Parameter rows depend on
 * legacyParameters.Created and class rows on legacyClasses.Created, while the five groups are
 * inserted in every case.
 */
using System;

using SelroLia.DOCs.Converter.OldDatabaseEntities;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Units;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Overrides only CreateDefaults. The group Insert method and the legacyParameters and
    /// legacyClasses objects it writes through all come from the LegacyGroups base. The class
    /// declares no fields of its own, so all state lives in the base and in the database it was
    /// constructed with.
    /// </summary>
    class LegacyDefaults_NomenclatureMaterial : LegacyGroups
    {
        #region LegacyDefaults_NomenclatureMaterial(DatabaseGateway database)
        /// <summary>
        /// Builds the defaults writer on a DatabaseGateway. The argument goes straight to the
        /// matching LegacyGroups constructor and nothing else is set up here, so CreateDefaults
        /// relies entirely on what the base prepares from it.
        /// </summary>
        public LegacyDefaults_NomenclatureMaterial(DatabaseGateway database)
            : base(database)
        {
        }
        #endregion

        #region LegacyDefaults_NomenclatureMaterial(DatabaseSession DestinationDatabaseSession)
        /// <summary>
        /// Overload taking a DatabaseSession for the destination. Like the gateway overload, it
        /// only forwards its argument to the base constructor, and this class treats an object
        /// built either way the same.
        /// </summary>
        public LegacyDefaults_NomenclatureMaterial(DatabaseSession DestinationDatabaseSession)
            : base(DestinationDatabaseSession)
        {
        }
        #endregion
        #region CreateDefaults()
        /// <summary>
        /// Writes five groups in a fixed order, each followed by its own guarded parameter block,
        /// with the class block placed after the first group's parameters. With both Created flags
        /// true the method makes 5 group inserts, 103 parameter inserts (17 + 20 + 33 + 14 + 19)
        /// and 15 class inserts, 123 calls in all. With legacyParameters.Created false and
        /// legacyClasses.Created true it makes only the 5 group and 15 class inserts. There is no
        /// try/catch, so an exception from any Insert ends the method and the later rows are not
        /// written by this call.
        /// </summary>
        public override void CreateDefaults()
        {
            // The top-level group passes OldGroupsGuid.MaterialNomenclature first,
            // Common.SystemParameterGroups.Nomenclature in both the second and third slots, and 1
            // as the numeric argument; the four later groups pass 0 there. The returned
            // LegacyGroup is kept because its PK is stamped on the 17 parameter rows below, so
            // this insert has to run before them.
            LegacyGroup materialGroup = Insert(new LegacyGroup(OldGroupsGuid.MaterialNomenclature,
                Common.SystemParameterGroups.Nomenclature,
                Common.SystemParameterGroups.Nomenclature,
                1, SourceImport.intoExisting));

            // Parameter rows are written only when legacyParameters reports Created; otherwise the
            // group above still exists but gets no parameters from this method. materialGroup.PK
            // is read only inside this block, so the PK is not touched when the flag is false.
            if (legacyParameters.Created)
            {
                // All 17 rows of this block share one shape: owner key
                // OldGroupsGuid.MaterialNomenclature, the same parameter Guid in both id slots,
                // Common.SystemParameterGroups.Nomenclature fourth, the PK of materialGroup,
                // SourceImport.intoExisting and two trailing zeros. Only the parameter Guid
                // changes from row to row.
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("52B5111E-EC12-48F1-82C3-7CEC35C8C5EE"), new Guid("52B5111E-EC12-48F1-82C3-7CEC35C8C5EE"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                // Second row of the top-level block. The two trailing zeros are passed unchanged
                // on every parameter row in the method, so no parameter here gets a non-zero value
                // in those two slots.
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("46BC24E1-28C1-48B2-9970-8A4AC506F43B"), new Guid("46BC24E1-28C1-48B2-9970-8A4AC506F43B"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("1C3E2797-B129-49ED-B047-B932BD0EB8D7"), new Guid("1C3E2797-B129-49ED-B047-B932BD0EB8D7"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("A4F9BE48-D4D8-412B-A305-9C1E75D01A6D"), new Guid("A4F9BE48-D4D8-412B-A305-9C1E75D01A6D"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                // Rows in this block differ from those under the later groups in the fourth
                // argument. Here it is Common.SystemParameterGroups.Nomenclature, while under
                // group to group4 it repeats the owning group's own Guid. Moving a row between
                // blocks therefore means changing the first, fourth and PK arguments together.
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("115DF407-09CC-46F4-BD40-645812982784"), new Guid("115DF407-09CC-46F4-BD40-645812982784"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("6E1261C8-F72B-41B0-B2A8-A960155526CD"), new Guid("6E1261C8-F72B-41B0-B2A8-A960155526CD"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("512124C0-1006-4C2D-8C5A-E076E880117B"), new Guid("512124C0-1006-4C2D-8C5A-E076E880117B"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("EE134398-9B19-4A97-8C69-7C74C99D4F35"), new Guid("EE134398-9B19-4A97-8C69-7C74C99D4F35"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("07DA1FC8-084C-4F1D-8365-6B83742940C0"), new Guid("07DA1FC8-084C-4F1D-8365-6B83742940C0"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("897E29EA-984B-4D95-9A57-B77B48C359E8"), new Guid("897E29EA-984B-4D95-9A57-B77B48C359E8"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                // Eleventh of the 17 top-level rows. The rows are not sorted by Guid, and their
                // order in the list is the only order the calls follow.
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("EE3F6582-4077-4E3A-84EF-8A021C5A8F21"), new Guid("EE3F6582-4077-4E3A-84EF-8A021C5A8F21"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("E04EF34A-9245-478A-AB01-C35915195B31"), new Guid("E04EF34A-9245-478A-AB01-C35915195B31"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("32222A83-71A3-45F8-96F3-733860275D78"), new Guid("32222A83-71A3-45F8-96F3-733860275D78"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("62327A11-C0C5-4EF6-845C-CAF853644C62"), new Guid("62327A11-C0C5-4EF6-845C-CAF853644C62"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("53E2AE3C-194D-4669-891F-E187A0DA9CA4"), new Guid("53E2AE3C-194D-4669-891F-E187A0DA9CA4"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("8C088DDD-D40D-4CEB-8AE5-6B519CF39565"), new Guid("8C088DDD-D40D-4CEB-8AE5-6B519CF39565"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
                // Seventeenth and last parameter of the top-level group; a row appended here has
                // to keep materialGroup.PK. Nothing in this method checks Guids for repeats, so
                // that is left to legacyParameters.Insert.
                legacyParameters.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("A75C7727-FAE9-4133-B144-C0321264216D"), new Guid("A75C7727-FAE9-4133-B144-C0321264216D"),
                    Common.SystemParameterGroups.Nomenclature,
                    materialGroup.PK, SourceImport.intoExisting, 0, 0);
            }

            // Class rows have their own guard, legacyClasses.Created, separate from the parameter
            // flag, so either kind of block can be written without the other. This block runs
            // after materialGroup is inserted but does not use its PK.
            if (legacyClasses.Created)
            {
                // Class rows take the owner key, the same class Guid twice,
                // Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting and a
                // trailing integer. Unlike parameter rows, they carry no group PK and no pair of
                // zeros. The integer starts at 1 here.
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"), new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"),
                    Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 1);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"), new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"),
                    Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 2);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("108603E3-100B-484E-A892-0F5098801299"), new Guid("108603E3-100B-484E-A892-0F5098801299"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 3);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("65D2CC55-C9CE-4D6D-8265-F62FC0B0561F"), new Guid("65D2CC55-C9CE-4D6D-8265-F62FC0B0561F"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 4);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("DE5C5E71-A109-4AB9-BA99-15487A11811D"), new Guid("DE5C5E71-A109-4AB9-BA99-15487A11811D"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 5);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("FBB521F0-21B9-456B-924D-0DABE923C59E"), new Guid("FBB521F0-21B9-456B-924D-0DABE923C59E"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 6);
                // The trailing integer rises by one per call in list order, so this seventh call
                // passes 7. Reordering these lines without renumbering would break the one-to-one
                // match between a row's position and its number.
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("033897DB-04BC-46F4-9E5A-4DCD365275DC"), new Guid("033897DB-04BC-46F4-9E5A-4DCD365275DC"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 7);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("0A607BB6-4663-4936-A037-A9A858D6D4E0"), new Guid("0A607BB6-4663-4936-A037-A9A858D6D4E0"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 8);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("72AD4F80-164B-4CAE-BD15-04C28BCCB30B"), new Guid("72AD4F80-164B-4CAE-BD15-04C28BCCB30B"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 9);
                // Tenth class, numbered 10. Across the block the numbers run 1 through 15 with
                // none repeated and none skipped.
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("CB6C8FD4-945D-4163-A459-7132C54BDF16"), new Guid("CB6C8FD4-945D-4163-A459-7132C54BDF16"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 10);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("4FD2C529-FA56-4665-8A80-47A2FE20AF10"), new Guid("4FD2C529-FA56-4665-8A80-47A2FE20AF10"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 11);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("16B5BCF9-6C69-4252-B57C-3796F4BE2897"), new Guid("16B5BCF9-6C69-4252-B57C-3796F4BE2897"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 12);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("DCF47A2E-DB78-4212-A1C9-D0FF1F46DB5D"), new Guid("DCF47A2E-DB78-4212-A1C9-D0FF1F46DB5D"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 13);
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("7A4ED716-B8E0-4A1F-8325-FCF4A31988BE"), new Guid("7A4ED716-B8E0-4A1F-8325-FCF4A31988BE"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 14);
                // Last class row, numbered 15, which also equals the number of class calls in the
                // block. A further class would continue the sequence at 16.
                legacyClasses.Insert(OldGroupsGuid.MaterialNomenclature, new Guid("EB8A6E7D-EDA9-4DA8-9018-020E8B8F542E"), new Guid("EB8A6E7D-EDA9-4DA8-9018-020E8B8F542E"),
                            Common.SystemParameterGroups.Nomenclature, SourceImport.intoExisting, 15);
            }

            // First of four subgroups built the same way: the group's own Guid in the first two
            // slots, OldGroupsGuid.MaterialNomenclature third, 0 as the numeric argument, and
            // SourceImport.intoExisting. The result is held in the local group so its PK can go to
            // the 20 parameters below.
            LegacyGroup group = Insert(new LegacyGroup(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), OldGroupsGuid.MaterialNomenclature, 0,
                            SourceImport.intoExisting));

            // The flag is tested again before each block rather than once for the whole method.
            // Each subgroup block is skipped on its own if legacyParameters.Created is false at
            // that point, while the group insert just before it has already run.
            if (legacyParameters.Created)
            {
                // Subgroup parameter rows repeat the group Guid as both first and fourth argument
                // and take group.PK. The parameter Guid again appears twice, and the call ends
                // with SourceImport.intoExisting, 0, 0. All 20 rows in this block follow this
                // shape.
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("E7C4ABD8-E0F0-4D45-88AC-43A095B4E15F"),
                            new Guid("E7C4ABD8-E0F0-4D45-88AC-43A095B4E15F"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("487A477C-73CF-4F01-BFEC-925CF170E5C9"),
                            new Guid("487A477C-73CF-4F01-BFEC-925CF170E5C9"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("40409546-F1D2-4B87-BF46-875A7FAAB99B"),
                            new Guid("40409546-F1D2-4B87-BF46-875A7FAAB99B"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("36058D8A-FCF8-49F7-80CD-6855A44140B1"),
                            new Guid("36058D8A-FCF8-49F7-80CD-6855A44140B1"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                // Fifth row for group. SourceImport.intoExisting is passed on every insert in the
                // method (groups, parameters and classes alike), so nothing here is seeded with
                // another import mode.
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("74D8FDF9-DCFB-4378-90B0-101FB99CEB21"),
                            new Guid("74D8FDF9-DCFB-4378-90B0-101FB99CEB21"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("276C1AC8-2D52-4FB8-8A2C-2A6278D89168"),
                            new Guid("276C1AC8-2D52-4FB8-8A2C-2A6278D89168"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("3085C633-E0DB-4222-979F-99E9506EA2C2"),
                            new Guid("3085C633-E0DB-4222-979F-99E9506EA2C2"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("BD0E52F4-49AE-489D-9A7A-B9FC94B6BDA2"),
                            new Guid("BD0E52F4-49AE-489D-9A7A-B9FC94B6BDA2"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("93B90057-AA36-4D99-9F28-FE81D1A83BE9"),
                            new Guid("93B90057-AA36-4D99-9F28-FE81D1A83BE9"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("6777B732-2F8A-4FDF-B2F4-BE44C0D5409E"),
                            new Guid("6777B732-2F8A-4FDF-B2F4-BE44C0D5409E"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                // Eleventh of the 20 rows for group. As in every row here, the first and fourth
                // Guids have to match the one given to the group constructor above, or the row
                // would name a different owner than the PK it carries.
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("BAAE342B-CF4A-4841-9C76-DBE5FEB829AF"),
                            new Guid("BAAE342B-CF4A-4841-9C76-DBE5FEB829AF"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("B12E83D0-7184-4226-A6F6-31ECE2A66064"),
                            new Guid("B12E83D0-7184-4226-A6F6-31ECE2A66064"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("045FB867-C393-4E42-90F4-897914FA7E4E"),
                            new Guid("045FB867-C393-4E42-90F4-897914FA7E4E"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("88CCDA7A-B6C3-4E2B-9D95-5AB5F2C23EFD"),
                            new Guid("88CCDA7A-B6C3-4E2B-9D95-5AB5F2C23EFD"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("EFC80506-1674-477E-998E-DA88E823A318"),
                            new Guid("EFC80506-1674-477E-998E-DA88E823A318"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("C9400FFF-1C9F-47A4-B5C7-B8ABC8A0546F"),
                            new Guid("C9400FFF-1C9F-47A4-B5C7-B8ABC8A0546F"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("5CB317F1-B566-4ADD-8297-A0AE4A00CB06"),
                            new Guid("5CB317F1-B566-4ADD-8297-A0AE4A00CB06"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("954B1A42-F00F-4F7C-ABCB-D6FDB044E005"),
                            new Guid("954B1A42-F00F-4F7C-ABCB-D6FDB044E005"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("61BC7847-E94D-4FA8-8A42-CBA6390501AF"),
                            new Guid("61BC7847-E94D-4FA8-8A42-CBA6390501AF"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
                // Twentieth and last parameter of group. The next block switches to group2, so
                // rows added here must keep group.PK and not the PK of a later group.
                legacyParameters.Insert(new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), new Guid("7DDCE348-30C0-4351-8474-C87E0227E3D6"),
                            new Guid("7DDCE348-30C0-4351-8474-C87E0227E3D6"),
                            new Guid("5DA782DC-B28C-4E76-9114-B630323FD4D0"), group.PK, SourceImport.intoExisting, 0, 0);
            }

            // Second subgroup, with the same constructor shape as group but a different Guid. Its
            // result is kept in group2, and the block that follows is the largest in the method
            // with 33 parameter rows.
            LegacyGroup group2 = Insert(new LegacyGroup(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), OldGroupsGuid.MaterialNomenclature, 0,
                            SourceImport.intoExisting));

            // Guarded separately like the other blocks. When the flag is false none of the 33 rows
            // below is written, but group2 stays inserted.
            if (legacyParameters.Created)
            {
                // Each row of this block pairs the group2 Guid in the first and fourth slots with
                // group2.PK. To check any row, confirm that those three values belong to the same
                // group.
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("29C680F8-BD1D-4496-84DE-D143B4A8F3FB"),
                            new Guid("29C680F8-BD1D-4496-84DE-D143B4A8F3FB"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("E548FE1C-0ECF-4AA2-88D6-04096F204F83"),
                            new Guid("E548FE1C-0ECF-4AA2-88D6-04096F204F83"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("3CE28651-F277-482A-8101-DA75075B16F8"),
                            new Guid("3CE28651-F277-482A-8101-DA75075B16F8"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("CFE7C7E8-8924-4C24-9078-CA073CEB801C"),
                            new Guid("CFE7C7E8-8924-4C24-9078-CA073CEB801C"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("223B4DBC-5B6B-4DDB-8A17-AC97ACD3FC30"),
                            new Guid("223B4DBC-5B6B-4DDB-8A17-AC97ACD3FC30"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                // Sixth of 33 for group2. Each row carries four Guid arguments but only two
                // distinct values: the group Guid twice and the parameter Guid twice.
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("3E262503-59B6-4F1D-B22E-6F1FEF6408A7"),
                            new Guid("3E262503-59B6-4F1D-B22E-6F1FEF6408A7"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("2FFF0C82-CC78-41C9-B05D-B341599B92D4"),
                            new Guid("2FFF0C82-CC78-41C9-B05D-B341599B92D4"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("F83F226D-DEF2-4804-B031-00BEFE04C3FE"),
                            new Guid("F83F226D-DEF2-4804-B031-00BEFE04C3FE"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("099B98A0-908D-446D-A152-4DBE70B322FA"),
                            new Guid("099B98A0-908D-446D-A152-4DBE70B322FA"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("70540A46-FE47-4C02-B86A-215F19CF30AD"),
                            new Guid("70540A46-FE47-4C02-B86A-215F19CF30AD"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("78929D76-4915-4372-996B-D5990A14F4C2"),
                            new Guid("78929D76-4915-4372-996B-D5990A14F4C2"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("B0707C99-802A-45B6-AD26-EBDAAFE149FC"),
                            new Guid("B0707C99-802A-45B6-AD26-EBDAAFE149FC"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("C9655433-DCEE-4142-A6D0-656CC78D2646"),
                            new Guid("C9655433-DCEE-4142-A6D0-656CC78D2646"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("153F6938-A05D-4B28-8E87-2FAA8E2498B4"),
                            new Guid("153F6938-A05D-4B28-8E87-2FAA8E2498B4"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("7747E78A-4FCC-4FC5-BCFA-CD0ECA2D62E1"),
                            new Guid("7747E78A-4FCC-4FC5-BCFA-CD0ECA2D62E1"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("D308F448-0CA2-4FEB-8CEA-F65C1FDDBF56"),
                            new Guid("D308F448-0CA2-4FEB-8CEA-F65C1FDDBF56"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                // Seventeenth of 33, near the middle of the block. Row order only sets the order
                // of the Insert calls, because parameter rows pass no position number, unlike the
                // class rows earlier.
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("605FB8BA-D9F8-4EA4-8B46-D0225D848AF4"),
                            new Guid("605FB8BA-D9F8-4EA4-8B46-D0225D848AF4"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("28F9B50F-B5CD-4F84-9A82-B2279B40E7E4"),
                            new Guid("28F9B50F-B5CD-4F84-9A82-B2279B40E7E4"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("43183D7A-722B-4D53-AFDC-CE52EFE359D6"),
                            new Guid("43183D7A-722B-4D53-AFDC-CE52EFE359D6"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("DF7D3C5E-CA49-4ED6-998F-D26CE35D1B03"),
                            new Guid("DF7D3C5E-CA49-4ED6-998F-D26CE35D1B03"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("D9B7A899-1803-431D-BB8D-1CC62E45F188"),
                            new Guid("D9B7A899-1803-431D-BB8D-1CC62E45F188"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("A83ADC63-39D3-42BA-9071-C0EE346F5AB8"),
                            new Guid("A83ADC63-39D3-42BA-9071-C0EE346F5AB8"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("8AE30453-0442-409D-9490-EEDCD8E7248A"),
                            new Guid("8AE30453-0442-409D-9490-EEDCD8E7248A"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("56F3BA14-3198-48C7-AC29-4EF2841D1824"),
                            new Guid("56F3BA14-3198-48C7-AC29-4EF2841D1824"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                // Twenty-fifth of 33 for group2. A row copied from the top-level block would still
                // compile here but would carry Common.SystemParameterGroups.Nomenclature instead
                // of the group2 Guid in its fourth slot.
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("6E2B19FC-118A-452D-82B4-AFA8E24B7780"),
                            new Guid("6E2B19FC-118A-452D-82B4-AFA8E24B7780"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("ED88FE15-FB30-4072-B91E-5600560EB027"),
                            new Guid("ED88FE15-FB30-4072-B91E-5600560EB027"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("E924A4A4-71EA-4E78-A728-4D998DCBB5D5"),
                            new Guid("E924A4A4-71EA-4E78-A728-4D998DCBB5D5"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("082C3C58-3D01-4D75-A4D4-948C635E5307"),
                            new Guid("082C3C58-3D01-4D75-A4D4-948C635E5307"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("4E6E19AA-2F57-454A-9E21-21A02C33006C"),
                            new Guid("4E6E19AA-2F57-454A-9E21-21A02C33006C"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("DF66F2B4-E762-40EA-AE70-A506EE825DE8"),
                            new Guid("DF66F2B4-E762-40EA-AE70-A506EE825DE8"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("E1E73250-0AB4-445C-847C-1F3BA5324621"),
                            new Guid("E1E73250-0AB4-445C-847C-1F3BA5324621"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("1053E275-BA3A-4BD5-9742-3AF1EB53D8CB"),
                            new Guid("1053E275-BA3A-4BD5-9742-3AF1EB53D8CB"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
                // Thirty-third and last parameter of group2. When the flag holds throughout, the
                // running parameter total now stands at 17 + 20 + 33 = 70 inserts.
                legacyParameters.Insert(new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), new Guid("4438944A-746C-4F7F-96C8-C551742A4C6C"),
                            new Guid("4438944A-746C-4F7F-96C8-C551742A4C6C"),
                            new Guid("2DAE91FA-F153-438E-8B69-0C12F705D276"), group2.PK, SourceImport.intoExisting, 0, 0);
            }

            // Third subgroup, stored in group3 and built with the same constructor pattern. It
            // receives 14 parameters, the fewest of the five groups.
            LegacyGroup group3 = Insert(new LegacyGroup(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), OldGroupsGuid.MaterialNomenclature, 0,
                            SourceImport.intoExisting));

            // Again only the parameter rows depend on the flag, since group3 was inserted
            // unconditionally just above.
            if (legacyParameters.Created)
            {
                // Rows for group3 put the group3 Guid first and fourth and use group3.PK. The
                // local names differ only by a suffix, so a pasted row that kept group2.PK would
                // still compile while pointing at another group's record.
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("E3AF8F2A-1252-4230-B0E3-E308064ABE4C"),
                            new Guid("E3AF8F2A-1252-4230-B0E3-E308064ABE4C"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("5FBFE818-5FD3-4EC3-A930-54259317A1FE"),
                            new Guid("5FBFE818-5FD3-4EC3-A930-54259317A1FE"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("AB3367E3-41C5-40E5-80E0-916D6300A84F"),
                            new Guid("AB3367E3-41C5-40E5-80E0-916D6300A84F"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("6C5D9049-4800-475B-B31F-AC87B2C3DA3C"),
                            new Guid("6C5D9049-4800-475B-B31F-AC87B2C3DA3C"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("D9090794-AE39-48F9-86B5-8782B6B68089"),
                            new Guid("D9090794-AE39-48F9-86B5-8782B6B68089"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("FD750ABA-B608-43CC-A1D4-3D8F99184C29"),
                            new Guid("FD750ABA-B608-43CC-A1D4-3D8F99184C29"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                // Seventh of the 14 rows for group3. Like the others, it relies on group3 having
                // been inserted above, because the PK is read from the object that Insert
                // returned.
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("6182AF5F-A492-4E8A-A4E1-68080F42C385"),
                            new Guid("6182AF5F-A492-4E8A-A4E1-68080F42C385"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("29E2B0C6-FCAD-40B4-9EF2-A3C322C9D904"),
                            new Guid("29E2B0C6-FCAD-40B4-9EF2-A3C322C9D904"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("101ECBE2-C3BE-448B-B204-C458D4851DA9"),
                            new Guid("101ECBE2-C3BE-448B-B204-C458D4851DA9"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("6CBF4CD0-D5DA-4FC9-93EE-D3E7AC2232FF"),
                            new Guid("6CBF4CD0-D5DA-4FC9-93EE-D3E7AC2232FF"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("C57EC9DF-965E-4E66-88F8-995A0F66C4A2"),
                            new Guid("C57EC9DF-965E-4E66-88F8-995A0F66C4A2"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("72D4D820-E4BB-44EC-B9F2-58BB6AAF9BAF"),
                            new Guid("72D4D820-E4BB-44EC-B9F2-58BB6AAF9BAF"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("89C2A5A9-BFBE-489D-8C57-4F6A2DAD9F50"),
                            new Guid("89C2A5A9-BFBE-489D-8C57-4F6A2DAD9F50"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
                // Fourteenth and last row for group3, bringing the running parameter count to 84
                // when every guard has passed.
                legacyParameters.Insert(new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), new Guid("F2BB60D6-55A7-4A7B-BD25-4BC9A228D501"),
                            new Guid("F2BB60D6-55A7-4A7B-BD25-4BC9A228D501"),
                            new Guid("E5BA73EB-29A0-486B-8ACF-F1E054D53D46"), group3.PK, SourceImport.intoExisting, 0, 0);
            }

            // Fourth and last subgroup, kept in group4. It is inserted even when
            // legacyParameters.Created is false, and in that case this method gives it no
            // parameters.
            LegacyGroup group4 = Insert(new LegacyGroup(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), OldGroupsGuid.MaterialNomenclature, 0,
                            SourceImport.intoExisting));

            // Last parameter guard of the method; after this block, CreateDefaults returns.
            if (legacyParameters.Created)
            {
                // The 19 rows for group4 follow the subgroup shape: the group4 Guid in the first
                // and fourth places and group4.PK in the fifth.
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("D09EB7B7-ECE2-449C-93B2-C89624327296"),
                            new Guid("D09EB7B7-ECE2-449C-93B2-C89624327296"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("6CD39A0E-C406-4D80-9DC9-B251EFD5EB0D"),
                            new Guid("6CD39A0E-C406-4D80-9DC9-B251EFD5EB0D"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("D9A1A762-7746-423F-BC6D-87FC0A15331D"),
                            new Guid("D9A1A762-7746-423F-BC6D-87FC0A15331D"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("30EBEE58-9D27-4B9A-8741-D627189E3C2B"),
                            new Guid("30EBEE58-9D27-4B9A-8741-D627189E3C2B"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("4BA90B2B-1D1A-4565-9A98-A7BC61C64D3B"),
                            new Guid("4BA90B2B-1D1A-4565-9A98-A7BC61C64D3B"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("05FA2613-43AB-4D11-B14F-70A5F2A13EE9"),
                            new Guid("05FA2613-43AB-4D11-B14F-70A5F2A13EE9"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("8695C89A-3C2C-45CD-BDA1-0007AC52BDE4"),
                            new Guid("8695C89A-3C2C-45CD-BDA1-0007AC52BDE4"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("A9070F1F-B954-4CE2-A1FA-BE77808755F0"),
                            new Guid("A9070F1F-B954-4CE2-A1FA-BE77808755F0"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("1213CF90-6348-479F-87AA-EAD3F440E59C"),
                            new Guid("1213CF90-6348-479F-87AA-EAD3F440E59C"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                // Tenth of the 19 for group4. If Insert had returned null for group4, reading
                // group4.PK here would throw a NullReferenceException, but only inside this
                // guarded block.
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("B6844C22-32FD-4D84-AD10-857B049B82F7"),
                            new Guid("B6844C22-32FD-4D84-AD10-857B049B82F7"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("67D9811A-D17A-4610-95A2-34D3CCBE0888"),
                            new Guid("67D9811A-D17A-4610-95A2-34D3CCBE0888"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("F8E6665E-6370-4BB6-AA25-EC20A0FF756B"),
                            new Guid("F8E6665E-6370-4BB6-AA25-EC20A0FF756B"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("0811638E-EDF9-43C5-86BB-77D743513EFA"),
                            new Guid("0811638E-EDF9-43C5-86BB-77D743513EFA"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("291245B7-B4F5-41CB-A1D0-644FB9871428"),
                            new Guid("291245B7-B4F5-41CB-A1D0-644FB9871428"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("F6CD42C0-3EE5-4E8F-80F2-02B44D61DEBA"),
                            new Guid("F6CD42C0-3EE5-4E8F-80F2-02B44D61DEBA"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                // Sixteenth of 19. Every row in this block shares the same group4.PK, so all of
                // them point at the one record created above.
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("F562F89B-B9CD-461C-8FB5-09F28A36F241"),
                            new Guid("F562F89B-B9CD-461C-8FB5-09F28A36F241"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("9C84545B-972F-4D08-B6F7-5489418588A3"),
                            new Guid("9C84545B-972F-4D08-B6F7-5489418588A3"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("A867C362-FE61-4F46-A947-5E22EFB8FAB1"),
                            new Guid("A867C362-FE61-4F46-A947-5E22EFB8FAB1"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
                // Nineteenth and last parameter of group4 and the final call of the method; 17 +
                // 20 + 33 + 14 + 19 gives the 103 parameter inserts made when all guards pass.
                legacyParameters.Insert(new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), new Guid("EFDEC672-13CF-4C9B-9D4A-E900CA5C8A7D"),
                            new Guid("EFDEC672-13CF-4C9B-9D4A-E900CA5C8A7D"),
                            new Guid("E263F24F-574D-41FF-A9CE-A5B997EADADC"), group4.PK, SourceImport.intoExisting, 0, 0);
            }
        }
        #endregion
    }
}
