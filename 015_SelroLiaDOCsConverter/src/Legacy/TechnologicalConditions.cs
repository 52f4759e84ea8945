/*
 * Registers the default mapping rows for the TechnologicalConditions legacy group. The group is
 * keyed by OldGroupsGuid.TechnologicalConditions, with the fixed GUID
 * 94AF857B-0898-4EB8-95ED-37F94A4AE723 in the two following slots. The group Insert runs first,
 * and its PK is attached to each of the six parameter rows, which are written only when
 * legacyParameters.Created is true. The three class rows are written only when
 * legacyClasses.Created is true and carry no PK.
 */
using SelroLia.DOCs.Common;
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Converter.LegacyMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
    class TechnologicalConditions : LegacyGroups
    {
        /// <summary>
        /// Both constructors only forward their argument to the base class.
        /// </summary>
        public TechnologicalConditions( DatabaseGateway database )
            : base( database )
        {

        }

        public TechnologicalConditions( DatabaseSession DestinationDatabaseSession )
            : base( DestinationDatabaseSession )
        {

        }

        public override void CreateDefaults()
        {
            // Unlike the other Technological groups, the first key here is an OldGroupsGuid
            // constant rather than the same GUID repeated in all three slots.
            LegacyGroups.LegacyGroup TechnologicalConditionsGroup = this.Insert(new LegacyGroups.LegacyGroup(
                OldGroupsGuid.TechnologicalConditions, new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), 0, SourceImport.intoExisting));

            if (legacyParameters.Created)
            {
                legacyParameters.Insert(OldGroupsGuid.TechnologicalConditions, new Guid("023FE3B4-02BD-44AD-B284-CD3D585FD23B"), new Guid("023FE3B4-02BD-44AD-B284-CD3D585FD23B"),
                    new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), TechnologicalConditionsGroup.PK, SourceImport.intoExisting, 0, 0);
                // The second and third GUIDs differ, so this row pairs one id with a different
                // one.
                legacyParameters.Insert(OldGroupsGuid.TechnologicalConditions, new Guid("B5B2D6C6-CFC6-4095-88E7-4F9DF219187C"), new Guid("b477fc47-74ce-43dd-a0b0-24a5d16492bd"),
                    new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), TechnologicalConditionsGroup.PK, SourceImport.intoExisting, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.TechnologicalConditions, new Guid("9C1732F6-6436-4706-9934-B9D63C64C17D"), new Guid("9C1732F6-6436-4706-9934-B9D63C64C17D"),
                    new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), TechnologicalConditionsGroup.PK, SourceImport.intoExisting, 0, 0);
                // This row's first GUID equals the group's own 94AF857B value. It is also the only
                // row here whose target group is OldGroupsGuid.TechnologicalConditions rather than
                // 94AF857B.
                legacyParameters.Insert(OldGroupsGuid.TechnologicalConditions, new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), new Guid("A847E9FB-34BC-4172-B540-1EC030E48B5B"),
                    OldGroupsGuid.TechnologicalConditions, TechnologicalConditionsGroup.PK, SourceImport.intoExisting, 0, 0);
                // This row and the next use skipAndHide; the four rows above use intoExisting.
                legacyParameters.Insert(OldGroupsGuid.TechnologicalConditions, new Guid("EEB4C37B-849F-4398-BA0C-03194A2FABD6"), new Guid("EEB4C37B-849F-4398-BA0C-03194A2FABD6"),
                    new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), TechnologicalConditionsGroup.PK, SourceImport.skipAndHide, 0, 0);
                legacyParameters.Insert(OldGroupsGuid.TechnologicalConditions, new Guid("9E202668-C121-4EEC-9004-A440F8F29B3D"), new Guid("9E202668-C121-4EEC-9004-A440F8F29B3D"),
                    new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), TechnologicalConditionsGroup.PK, SourceImport.skipAndHide, 0, 0);
            }

            if (legacyClasses.Created)
            {
                // Class rows use intoExisting with final values 1 to 3, and the last two share the
                // 84d71eff target.
                legacyClasses.Insert(OldGroupsGuid.TechnologicalConditions, new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"), new Guid("47daefa1-f9ba-4783-9056-4c18d5441906"), new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), SourceImport.intoExisting, 1);
                legacyClasses.Insert(OldGroupsGuid.TechnologicalConditions, new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"), new Guid("84d71eff-23e0-45a6-86a2-ab5e6e27f31c"),
                    new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), SourceImport.intoExisting, 2);
                legacyClasses.Insert(OldGroupsGuid.TechnologicalConditions, new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"), new Guid("84d71eff-23e0-45a6-86a2-ab5e6e27f31c"),
                    new Guid("94AF857B-0898-4EB8-95ED-37F94A4AE723"), SourceImport.intoExisting, 3);
            }
        }
    }
}
