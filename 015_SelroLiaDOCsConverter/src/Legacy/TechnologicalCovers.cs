/*
 * Registers the default mapping rows for a legacy group identified by the fixed GUID
 * C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75, which is repeated in every group slot. The group is
 * inserted first so its PK can be attached to the six parameter rows. Parameter rows and class
 * rows are each written only when their Created flag is true. Every parameter and class row here
 * uses SourceImport.auto.
 */
using SelroLia.DOCs.Common;
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Converter.LegacyMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
    class TechnologicalCovers : LegacyGroups
    {
        /// <summary>
        /// Both constructors only forward their argument to the base class.
        /// </summary>
        public TechnologicalCovers( DatabaseGateway database )
            : base( database )
        {

        }

        public TechnologicalCovers( DatabaseSession DestinationDatabaseSession )
            : base( DestinationDatabaseSession )
        {

        }

        public override void CreateDefaults()
        {
            // The PK of the returned group links each parameter row below to it.
            LegacyGroups.LegacyGroup TechnologicalCoversGroup = this.Insert(new LegacyGroups.LegacyGroup(
                new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), 0, SourceImport.intoExisting));

            if (legacyParameters.Created)
            {
                // In every parameter row the second and third GUIDs are equal, because strings
                // that differ only in letter case parse to the same Guid.
                legacyParameters.Insert(new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("46E51CE5-9E50-4558-8928-CBE16F101408"), new Guid("46E51CE5-9E50-4558-8928-CBE16F101408"),
                    new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), TechnologicalCoversGroup.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("64AC91C0-4B5E-441A-9352-F08A485C7276"), new Guid("64ac91c0-4b5e-441a-9352-f08a485c7276"),
                    new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), TechnologicalCoversGroup.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("58D3A095-8EAF-42DB-97EC-FB4EF5B2D691"), new Guid("58D3A095-8EAF-42DB-97EC-FB4EF5B2D691"),
                    new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), TechnologicalCoversGroup.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("1E6F15DD-EE3B-428F-9671-E68946D302CF"), new Guid("1E6F15DD-EE3B-428F-9671-E68946D302CF"),
                    new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), TechnologicalCoversGroup.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("520A8646-A57A-4B05-BFE4-F9A568D34755"), new Guid("520a8646-a57a-4b05-bfe4-f9a568d34755"),
                    new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), TechnologicalCoversGroup.PK, SourceImport.auto, 0, 0);
                legacyParameters.Insert(new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("722DE925-45A9-433F-A74D-22EE174C873D"), new Guid("722de925-45a9-433f-a74d-22ee174c873d"),
                    new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), TechnologicalCoversGroup.PK, SourceImport.auto, 0, 0);
            }

            // Each class row here maps to a distinct target, unlike the shared targets in the
            // other Technological groups. The final values are 1, 2 and 3.
            if (legacyClasses.Created)
            {
                legacyClasses.Insert(new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"), new Guid("4410969c-a4a8-44ef-8255-3cfc57381be1"), new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), SourceImport.auto, 1);
                legacyClasses.Insert(new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("8C34B00D-D26B-4F7D-88AB-4E4A07595669"), new Guid("8a04107b-6ed9-4832-bc9b-ca1ea38ca4a1"), new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), SourceImport.auto, 2);
                legacyClasses.Insert(new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"), new Guid("2a909161-0887-4302-a216-d845cff071a2"), new Guid("C2F8D2B9-3AD1-46F9-BF26-02CBD69B2E75"), SourceImport.auto, 3);
            }
        }
    }
}
