/*
 * Registers the default mapping rows for the StructuralUnits legacy group. It writes a group row,
 * then parameter rows and class rows that point at that group, then a second group row and a class
 * row keyed entirely by SystemParameterGroups.Users. CreateDefaults overrides the LegacyGroups
 * hook and does all its work through the inherited Insert method and the inherited
 * legacyParameters and legacyClasses members. The first group Insert must run before the parameter
 * rows, because its returned PK is passed to each of them. Parameter and class rows are written
 * only when the matching Created flag is true, while both group inserts and the final class row
 * run on every call.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.LegacyMetods;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Legacy
{
    /// <summary>
    /// Holds no state of its own; every row it writes goes through members of the LegacyGroups
    /// base.
    /// </summary>
    class LD_StructuralUnits : LegacyGroups
    {
        /// <summary>
        /// Both constructors only pass their argument to the base, one taking a DatabaseGateway and
        /// the other a DatabaseSession, and add no setup.
        /// </summary>
        public LD_StructuralUnits( DatabaseGateway database ) : base( database )
        {

        }

        public LD_StructuralUnits( DatabaseSession DestinationDatabaseSession ) : base( DestinationDatabaseSession )
        {
        }

        public override void CreateDefaults()
        {
            // The group is keyed by OldGroupsGuid.StructuralUnits, with
            // SystemParameterGroups.Users in both following slots, 0 as the integer and
            // intoExisting. The returned object is kept because its PK links each parameter row
            // below to this group.
            LegacyGroups.LegacyGroup groupStructuralUnits = this.Insert( new LegacyGroups.LegacyGroup( OldGroupsGuid.StructuralUnits, SystemParameterGroups.Users, SystemParameterGroups.Users, 0, SourceImport.intoExisting ) );

            // When legacyParameters.Created is false, this whole block is skipped, but the group
            // row above has still been inserted.
            if( this.legacyParameters.Created )
            {
                // Each row repeats the group key, then gives two GUIDs, a target group and the
                // parent PK. Here both GUID slots hold the same value; in the next two rows they
                // differ.
                legacyParameters.Insert( OldGroupsGuid.StructuralUnits, new Guid( "B9480BB1-A325-4E32-8F6B-C3FA41B6041A" ), new Guid( "B9480BB1-A325-4E32-8F6B-C3FA41B6041A" ), SystemParameterGroups.Users, groupStructuralUnits.PK, SourceImport.intoExisting, 0, 0 );
                legacyParameters.Insert( OldGroupsGuid.StructuralUnits, new Guid( "92E5EBFC-EBB2-4F3C-AF98-9B99ACC895A2" ), new Guid( "92E5EBFC-EBB2-4F3C-AF98-9B99ACC895A2" ), SystemParameterGroups.Users, groupStructuralUnits.PK, SourceImport.intoExisting, 0, 0 );
                legacyParameters.Insert( OldGroupsGuid.StructuralUnits, new Guid( "FD6E4472-B757-4575-817A-F789344FF6EA" ), new Guid( "beb2d7d1-07ef-40aa-b45b-23ef3d72e5aa" ), SystemParameterGroups.Users, groupStructuralUnits.PK, SourceImport.intoExisting, 0, 0 );
                legacyParameters.Insert( OldGroupsGuid.StructuralUnits, new Guid( "65D0341A-BE52-4CA2-9C69-822C3B0D5B22" ), new Guid( "1ff481a8-2d7f-4f41-a441-76e83728e420" ), SystemParameterGroups.Users, groupStructuralUnits.PK, SourceImport.intoExisting, 0, 0 );
                // This row's second GUID is the first GUID of the next row. That next row is the
                // only one here that names OldGroupsGuid.StructuralUnits as its target group
                // instead of Users and uses skipAndHide.
                legacyParameters.Insert( OldGroupsGuid.StructuralUnits, new Guid( "2F431461-1A9A-4C90-A15E-CEC10EC3520F" ), new Guid( "51E60134-DBE5-4BAC-8FDF-48674D2533FE" ), SystemParameterGroups.Users, groupStructuralUnits.PK, SourceImport.intoExisting, 0, 0 );
                legacyParameters.Insert( OldGroupsGuid.StructuralUnits, new Guid( "51E60134-DBE5-4BAC-8FDF-48674D2533FE" ), new Guid( "51E60134-DBE5-4BAC-8FDF-48674D2533FE" ), OldGroupsGuid.StructuralUnits, groupStructuralUnits.PK, SourceImport.skipAndHide, 0, 0 );
                legacyParameters.Insert( OldGroupsGuid.StructuralUnits, new Guid( "38082D5A-4936-4C42-A400-58491D39B6AD" ), new Guid( "c96c2bbf-8563-47c0-8842-a1e2cc42092a" ), SystemParameterGroups.Users, groupStructuralUnits.PK, SourceImport.intoExisting, 0, 0 );
                legacyParameters.Insert( OldGroupsGuid.StructuralUnits, new Guid( "948090C2-9091-431A-9009-DE5497E31CDC" ), new Guid( "d834e736-141a-42fa-b2d8-c14f58505686" ), SystemParameterGroups.Users, groupStructuralUnits.PK, SourceImport.intoExisting, 0, 0 );
            }

            // Class rows take no group PK, so they are tied to the group only by its key. They are
            // added only when legacyClasses.Created is true.
            if( this.legacyClasses.Created )
            {
                // The first three class rows use skipAndHide and the remaining nine use
                // intoExisting. Every one passes 0 as the final integer.
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "5DC9C6C0-42E4-4D93-A36B-13641771C57C" ), new Guid( "98BB7F5F-558E-46CC-8138-AF246C3361D0" ), SystemParameterGroups.Users, SourceImport.skipAndHide, 0 );
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "8C34B00D-D26B-4F7D-88AB-4E4A07595669" ), new Guid( "4F478787-120D-47E3-9CF0-C17143B847F5" ), SystemParameterGroups.Users, SourceImport.skipAndHide, 0 );
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "41CA5DDE-4B17-4144-B12F-447EACEFD7E8" ), new Guid( "9ed09a3b-8a54-403a-81a8-e9a182231da2" ), SystemParameterGroups.Users, SourceImport.skipAndHide, 0 );
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "75282FD7-64DF-4A5C-85D9-8F4F7E4A09DD" ), new Guid( "05aca34a-0e80-4e38-8367-7d7bcbf66e69" ), SystemParameterGroups.Users, SourceImport.intoExisting, 0 );
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "D91523F8-F699-492B-8EF0-431993A542E9" ), new Guid( "6f16140a-6baa-4a11-b612-597df1098094" ), SystemParameterGroups.Users, SourceImport.intoExisting, 0 );
                // This row and the next map two different first GUIDs onto the same d549ddf8
                // value. The 05aca34a and 6f16140a values further down are each shared by two rows
                // in the same way.
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "FF9DC267-033B-45B1-A91A-00357FFDC187" ), new Guid( "d549ddf8-a900-4b76-9838-8b395089bc5b" ), SystemParameterGroups.Users, SourceImport.intoExisting, 0 );
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "B0ED2CB4-7F16-423C-AC83-E29FE3741BE9" ), new Guid( "d549ddf8-a900-4b76-9838-8b395089bc5b" ), SystemParameterGroups.Users, SourceImport.intoExisting, 0 );
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "D284C3E2-64CF-44CF-B341-B949FF1B96E9" ), new Guid( "2c1edef0-8f15-4ffe-952d-98adeb74a4aa" ), SystemParameterGroups.Users, SourceImport.intoExisting, 0 );
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "37021D7D-0F0C-4385-A8A8-2EF6560D7B11" ), new Guid( "1dad31c3-e89e-403f-9454-ee70fc1347c7" ), SystemParameterGroups.Users, SourceImport.intoExisting, 0 );
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "24A85337-45C5-4205-90EF-199ABFC2A761" ), new Guid( "c71cc322-7cc0-4822-a625-d72f9428a40d" ), SystemParameterGroups.Users, SourceImport.intoExisting, 0 );
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "D9DEC135-A4F6-464C-8DA1-CAA7F47E8139" ), new Guid( "05aca34a-0e80-4e38-8367-7d7bcbf66e69" ), SystemParameterGroups.Users, SourceImport.intoExisting, 0 );
                legacyClasses.Insert( OldGroupsGuid.StructuralUnits, new Guid( "80A3F209-541C-4BE9-B079-AC579FED2EAE" ), new Guid( "6f16140a-6baa-4a11-b612-597df1098094" ), SystemParameterGroups.Users, SourceImport.intoExisting, 0 );
            }

            // A second group keyed by SystemParameterGroups.Users in all three slots. Its result
            // is discarded because no row below needs its PK.
            Insert( new LegacyGroups.LegacyGroup( SystemParameterGroups.Users, SystemParameterGroups.Users, SystemParameterGroups.Users, 0, SourceImport.intoExisting ) );

            // This call sits outside both Created checks, so this Users class row, with
            // skipAndHide and final value 1, is added on every call.
            this.legacyClasses.Insert( SystemParameterGroups.Users, SystemParameterGroups.Users, SystemParameterGroups.Users, SystemParameterGroups.Users, SourceImport.skipAndHide, 1 );
        }
    }
}
