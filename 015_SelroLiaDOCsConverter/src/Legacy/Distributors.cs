/*
 * Registers two legacy groups, Distributors and Productions, together with their parameters, and
 * two classes for Distributors. CreateDefaults inserts each group first and keeps the returned
 * object so its PK can be passed to every parameter row of that group. Parameter rows depend on
 * legacyParameters.Created and class rows on legacyClasses.Created. These two checks are
 * independent here, so classes can be written even when parameters are not. The Productions group
 * itself is inserted after the Distributors block whatever the flags are.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Objects;
using SelroLia.DOCs.Converter.OldDatabaseMetods;

namespace SelroLia.DOCs.Converter.Legacy
{
    class Distributors : LegacyGroups
    {
        #region Конструкторы

        /// <summary>
        /// Both constructors only forward their argument to the base LegacyGroups constructor.
        /// </summary>
        public Distributors(DatabaseGateway database) : base(database) { }
        public Distributors(DatabaseSession DestinationDatabaseSession) : base(DestinationDatabaseSession) { }

        #endregion 


        #region Методы

        /// <summary>
        /// Перенос параметров группы.
        /// Создание собственных групп
        /// Создание собственных классов   
        /// </summary>
        public override void CreateDefaults()
        {
            #region 25-A Distributors

            // The first argument is the group's own GUID, but the second and third are
            // OldGroupsGuid.Companies_CRM rather than Distributors. In DemoDisks_CRM and DocTypes,
            // by contrast, the group GUID is repeated in all three places.
            LegacyGroup group = Insert(new LegacyGroup(OldGroupsGuid.Distributors, OldGroupsGuid.Companies_CRM, OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
            if (legacyParameters.Created)
            {
                #region 25-A-1 DistributorsParameters
                              
                // Of the 17 rows in this region, 13 use SourceImport.intoExisting and 4 use
                // SourceImport.auto. Ten rows pass a second GUID that differs from the first, and
                // all ten of those are intoExisting. Rows that repeat the same GUID use either
                // mode.
                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("D9A3E729-CEDE-4490-98B6-E8827C6442A6"),
                new Guid("D9A3E729-CEDE-4490-98B6-E8827C6442A6"), OldGroupsGuid.Companies_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);                
                   
                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("211DF60D-11F2-4679-9C7F-38D65F8031CC"),
                new Guid("e434c150-94e4-4cb6-a1de-9fc8b6408380"), OldGroupsGuid.Companies_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("FFFE8CD2-ED39-459C-AE9F-42779D5A139E"),
                new Guid("d830081c-f8fc-428c-b1bc-0cb9a664d84e"), OldGroupsGuid.Companies_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);

                // This row and the next pass an explicit GUID as the fourth argument. Every other
                // row in the region uses OldGroupsGuid.Companies_CRM or Information_CRM there.
                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("C7621E4D-B865-4BC9-B3A2-79A925B024C6"),
                new Guid("f94d0a71-9026-45dc-b8bf-29645003971d"), new Guid("17cc6f72-a8be-4f37-a369-c62414199e9e"),
                group.PK, SourceImport.intoExisting, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("D8297DC3-E39F-4786-88C8-18FCA2CB7210"),
                new Guid("d9fcd687-e31a-4b0d-bb83-60bcafaa9123"), new Guid("7dc61517-1e9b-4837-949e-77a707c7f0df"),
                group.PK, SourceImport.intoExisting, 0, 0);

                // This row and the next keep the same GUID in both positions and use
                // SourceImport.auto. The two Information_CRM rows further down that repeat their
                // GUID do the same.
                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("EACD6387-92C0-4FA1-9800-C12735F3D4A5"),
                new Guid("EACD6387-92C0-4FA1-9800-C12735F3D4A5"), OldGroupsGuid.Companies_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("E84D7D34-9F30-4C98-85F7-6DFCE7C7B5DC"),
                new Guid("E84D7D34-9F30-4C98-85F7-6DFCE7C7B5DC"), OldGroupsGuid.Companies_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("6A6214FB-5F8E-431B-B1A5-A05758BA9C4A"),
                new Guid("6A6214FB-5F8E-431B-B1A5-A05758BA9C4A"), OldGroupsGuid.Companies_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);
                                                                                                               
                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("01BC4E6F-1AEA-41CB-B0B7-43AE3CC7ED23"),
                new Guid("01BC4E6F-1AEA-41CB-B0B7-43AE3CC7ED23"), OldGroupsGuid.Companies_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);

                // From this row to the end of the region the fourth argument is
                // OldGroupsGuid.Information_CRM instead of Companies_CRM.
                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("AC4BDF3E-E215-4B3F-98EA-0BD842E571E5"),
                new Guid("3615e880-9d9d-46cf-9f68-831e0ef354d2"), OldGroupsGuid.Information_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("42647E5F-E527-4CF7-A403-C4E127B67828"),
                new Guid("5fa022b7-341a-4e37-8c9f-bfb3997c4206"), OldGroupsGuid.Information_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("B5739BF5-497D-4AA7-8C5A-E051A1F924EC"),
                new Guid("614e604f-7759-4988-88a4-84dd0e6df26b"), OldGroupsGuid.Information_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);
                              
                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("5D0CC662-1C42-4F1F-A02B-6C95FF1077AF"),
                new Guid("97ef9b89-063b-4788-ae7d-11ef5543a4a5"), OldGroupsGuid.Information_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("5D8B492E-09CF-4BCC-A0B0-74CAF0E51E12"),
                new Guid("5D8B492E-09CF-4BCC-A0B0-74CAF0E51E12"), OldGroupsGuid.Information_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("88B8EDB7-04CE-4F42-ABB6-72EBB1161A09"),
                new Guid("88B8EDB7-04CE-4F42-ABB6-72EBB1161A09"), OldGroupsGuid.Information_CRM,
                group.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("C2C428D0-9AB9-4B66-AA3C-DF2AD065B312"),
                new Guid("0f4a1439-7f2c-495d-940a-bb41937b0c23"), OldGroupsGuid.Information_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Distributors, new Guid("916E703A-1975-4380-98A3-896C44BCC641"),
                new Guid("20b7c2db-f55e-40ed-98ac-e89055522b24"), OldGroupsGuid.Information_CRM,
                group.PK, SourceImport.intoExisting, 0, 0);
                             
                #endregion
            }

            // This check is not nested in the parameter check, so these two class rows depend only
            // on legacyClasses.Created.
            if (legacyClasses.Created)
            {
                #region 1 DistributorsClasses
                
                // The last argument is 1 here and 2 in the next call, while the class inserts in
                // DemoDisks_CRM and DocTypes pass 0. In both calls the second GUID differs from
                // the third.
                legacyClasses.Insert(OldGroupsGuid.Distributors, new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C"), new Guid("d1bbc51b-53c8-4476-9fbb-e84ba34990a1"), OldGroupsGuid.Companies_CRM, SourceImport.auto, 1);

                legacyClasses.Insert(OldGroupsGuid.Distributors, new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8"), new Guid("c7d7a095-c403-49e9-96e2-512124e39ef7"), OldGroupsGuid.Companies_CRM, SourceImport.auto, 2);
               
                #endregion
            }

            #endregion

            #region 25-1 Productions

            // group1 is a separate variable so the rows below get the Productions group's PK
            // rather than the Distributors one. Its first two arguments are Productions and its
            // third is OldGroupsGuid.Companies_CRM.
            LegacyGroup group1 = Insert(new LegacyGroup(OldGroupsGuid.Productions, OldGroupsGuid.Productions, OldGroupsGuid.Companies_CRM, 0, SourceImport.auto));
            if (legacyParameters.Created)
            {
                #region 25-1 ProductionsParameters
                
                // All three Productions rows repeat one GUID, pass Productions as the fourth
                // argument, and use group1.PK with SourceImport.auto.
                legacyParameters.Insert(OldGroupsGuid.Productions, new Guid("239199D0-6C46-416B-BA0B-CCE1CCEF344F"), new Guid("239199D0-6C46-416B-BA0B-CCE1CCEF344F"), OldGroupsGuid.Productions, group1.PK, SourceImport.auto, 0, 0);
                
                legacyParameters.Insert(OldGroupsGuid.Productions, new Guid("1E82240D-AADF-4238-9199-6AAE7117A498"), new Guid("1E82240D-AADF-4238-9199-6AAE7117A498"), OldGroupsGuid.Productions, group1.PK, SourceImport.auto, 0, 0);

                legacyParameters.Insert(OldGroupsGuid.Productions, new Guid("EB6DDF16-42D0-4AEA-B66E-6516F1257379"), new Guid("EB6DDF16-42D0-4AEA-B66E-6516F1257379"), OldGroupsGuid.Productions, group1.PK, SourceImport.auto, 0, 0);

                #endregion
            }

            #endregion
        }

        #endregion
    }
}
